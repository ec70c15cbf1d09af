/*
 * Shows a paged grid of documents of the kind picked in FiltroCombo, read through TA.Listado. From
 * the selected row it opens the billing-data dialog, opens a PDF or cancels a CFDI. Filter,
 * search, page-size and navigation handlers each set Pagina, LimitePagina or NombreListado and
 * then call LlenarListado, which runs the query, refreshes NoPaginas through an out parameter and
 * hands the table to CargarListado. The shared Error field carries the message back from every TA
 * call, and an empty string means success. Cancelling runs tienePermiso first and goes ahead only
 * when App.SessionBotonDialogo ends up as "Aceptar".
 */
using MaterialDesignThemes.Wpf;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using PelviVan.ucPopups;
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PelviVan.ucMDI
{
    public partial class ucFacturacionExterna : UserControl
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        models.ConfiguracionModel Config = new models.ConfiguracionModel();
        clsAccesoDatos AD = new clsAccesoDatos();
        clsTimbradoArcos TA = new clsTimbradoArcos();
        DataTable Tabla = new DataTable();
        clsWpfModelo WM = new clsWpfModelo();

        //paginacion
        int Pagina = 1;
        /// <summary>
        /// Rows requested per page; cmbLimitePag replaces it and sends the view back to page 1.
        /// </summary>
        int LimitePagina = 250;
        /// <summary>
        /// Page count returned by TA.Listado on each load; it is the upper bound for the navigation
        /// handlers.
        /// </summary>
        int NoPaginas = 1;
        string Error = "";

        /// <summary>
        /// Keeps the page-number and page-size handlers from querying while the constructor is
        /// still running.
        /// </summary>
        bool EstaIniciando = true;
        /// <summary>
        /// Document kind sent to TA. "Factura", "Ticket" and "Devolucion" are handled as not yet
        /// stamped and go to the billing form; any other kind is handled as a stamped CFDI for PDF
        /// or cancellation.
        /// </summary>
        string NombreListado = "Ticket";
        public ucFacturacionExterna()
        {
            InitializeComponent();

            string Ruta = @"C:\Selvenix\PelviVan\Facturas\comprimidos";
            if (!Directory.Exists(Ruta))
                Directory.CreateDirectory(Ruta);

            // Sets the current UI thread to Mexican Spanish, so numbers and dates are formatted
            // and parsed that way from here on.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-MX");

            // The flag is cleared before SelectedIndex is set, so any handler that selection
            // raises is not skipped.
            EstaIniciando = false;
            FiltroCombo.SelectedIndex = 0;
        }

        void CargarListado(DataTable DatosListado)
        {
            try
            {
                // When the number shown differs from Pagina, writing it raises
                // txtNumPag_TextChanged, which parses it back and requests that same page once
                // more.
                txtNumPag.Text = Pagina.ToString();
                lbDivPag.Content = NoPaginas;
                gridListado.ItemsSource = DatosListado.DefaultView;
            }
            catch (Exception ex) {
                MessageBox.Show("No se puede cargar la lista, revise las configuraciones. " + ex.Message);
                logger.Error(ex,"Error CargarListado "+NombreListado);
            }
        }

        void LlenarListado() {
            // Returns the page for Pagina and LimitePagina, filtered by the search box text, and
            // overwrites Error and NoPaginas.
            Tabla = TA.Listado(out Error, out NoPaginas, NombreListado, txtBuscarElemento.Text, Pagina, LimitePagina);
            if(Error == "")
            CargarListado(Tabla);
            else
            {
                // On error the grid keeps the rows it already had and only the popup reports the
                // problem.
                ucPopupAviso Popup = new ucPopupAviso(Error);
                DialogHost.Show(Popup, "RootDialog");
            }
        }

        private async void Configuracion_Click(object sender, RoutedEventArgs e)
        {
            ucConfiguracionExterno conf = new ucConfiguracionExterno();
            await DialogHost.Show(conf, "RootDialog");
        }

        private void FiltroCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If nothing is selected, Combo is null and the exception is swallowed, so
            // NombreListado keeps its last value and the current kind is reloaded.
            ComboBoxItem Combo = (ComboBoxItem)FiltroCombo.SelectedItem;
            try
            {
                if (Combo.Content != null)
                    NombreListado = Combo.Content.ToString() ;
            }
            catch
            {
            }
            Pagina = 1;
            LlenarListado();
        }

        private void btnBuscarElemento_Click(object sender, RoutedEventArgs e)
        {
            Pagina = 1;
            LlenarListado();
        }

        private void txtNumPag_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (EstaIniciando == false)
            {
                try
                {
                    // Reset first so that text that fails to parse falls back to page 1. For
                    // example "abc" loads page 1, while "0" or "7" with NoPaginas at 5 load
                    // nothing.
                    Pagina = 1;
                    // Throws on non-numeric input or on values outside the Int16 range; the empty
                    // catch swallows it.
                    Pagina = Convert.ToInt16(txtNumPag.Text);
                }

                catch { }
                if (Pagina < 1)
                    return;
                if (Pagina > NoPaginas)
                    return;
                LlenarListado();
            }
        }

        private void cmbLimitePag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EstaIniciando == false)
            {
                // A non-numeric item, or one out of Int16 range, is ignored and leaves the limit
                // and page unchanged.
                ComboBoxItem Combo = (ComboBoxItem)cmbLimitePag.SelectedItem;
                try
                {
                    string NumeroSelecciondo = Combo.Content.ToString();
                    LimitePagina = Convert.ToInt16(NumeroSelecciondo);
                    Pagina = 1;
                    LlenarListado();
                }
                catch
                {
                }
            }
        }

        private void btn_Sig_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last page reported by the most recent load.
            if (Pagina < NoPaginas)
            {
                Pagina++;
                LlenarListado();
            }
        }

        private void btn_Ret_Click(object sender, RoutedEventArgs e)
        {
            if (Pagina > 1)
            {
                Pagina--;
                LlenarListado();
            }
        }

        private void btn_Ultima_Pag_Click(object sender, RoutedEventArgs e)
        {
            // Uses NoPaginas from the previous query, so the count can change once this page is
            // loaded.
            Pagina = NoPaginas;
            LlenarListado();
        }

        private void btn_Primer_Pag_Click(object sender, RoutedEventArgs e)
        {
            Pagina = 1;
            LlenarListado();
        }

        private void ImprimirFactura_Click(object sender, RoutedEventArgs e)
        {
            // Same routing as Button_Click and the grid double-click, so every entry point treats
            // each kind alike.
            if (NombreListado == "Factura" || NombreListado == "Ticket" || NombreListado == "Devolucion")
                enviarFacturacion();
            else
                abrirPDF();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (NombreListado == "Factura" || NombreListado == "Ticket" || NombreListado == "Devolucion")
                enviarFacturacion();
            else
                abrirPDF();
        }

        private async void Querys_Click(object sender, RoutedEventArgs e)
        {
            ucConfigurarBusquedasFacturacion conf = new ucConfigurarBusquedasFacturacion();
            await DialogHost.Show(conf, "RootDialog");
        }

        async void enviarFacturacion()
        {
            // Needs exactly one row, because Serie and IdDocumento identify a single document.
            if (gridListado.SelectedItems.Count == 1)
            {
                try
                {
                    DataRowView registro = (DataRowView)gridListado.SelectedItem;
                    string SerieRegistro = registro["Serie"].ToString();
                    string IdRegistro = registro["IdDocumento"].ToString();

                    ucDatosFacturacion conf = new ucDatosFacturacion(SerieRegistro, IdRegistro, NombreListado);
                    await DialogHost.Show(conf, "RootDialog");
                    // Reloads after the dialog closes so that changes made in the form show in the
                    // grid.
                    LlenarListado();
                }
                catch (Exception ex)
                {
                    // Fails when the current query has no Serie or IdDocumento column.
                    MessageBox.Show("Revisa que existan los campos: [Serie],[IdDocumento] - " + ex.Message);
                }
            }
            else if (gridListado.SelectedItems.Count == 0)
            {
                MessageBox.Show("Se debe seleccionar un registro para poder acceder al formulario");
            }
            else if (gridListado.SelectedItems.Count > 1)
            {
                MessageBox.Show("No se puede seleccionar mas de un registro");
            }
        }

        private void gridListado_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
			DependencyObject source = e.OriginalSource as DependencyObject;
			
			// Climbs the visual tree from the clicked element, so double-clicks on headers,
			// scrollbars or empty space reach null and do nothing.
			while (source != null && !(source is DataGridCell))
			{
				source = VisualTreeHelper.GetParent(source);
			}

			if (source == null)
				return;

			if (NombreListado == "Factura" || NombreListado == "Ticket" || NombreListado == "Devolucion" )
                enviarFacturacion();
            else
                abrirPDF();
        }

        void abrirPDF()
        {
            if (gridListado.SelectedItems.Count == 1)
            {
                try
                {
                    DataRowView registro = (DataRowView)gridListado.SelectedItem;
                    string SerieRegistro = registro["Serie"].ToString();
                    string IdRegistro = registro["IdDocumento"].ToString();
                    // Reports failure only through Error. On success the list is reloaded so that
                    // any change to the row's state is shown.
                    TA.abrirPDF(out Error, SerieRegistro, IdRegistro, NombreListado);
                    if (Error != "")
                        MessageBox.Show(Error);
                    else
                        LlenarListado();
                }
                catch
                {
                    MessageBox.Show("Revisa que existan los campos: [Serie],[IdDocumento]");
                }
            }
            else if (gridListado.SelectedItems.Count == 0)
            {
                MessageBox.Show("Se debe seleccionar un registro para mostrar un CFDI");
            }
            else if (gridListado.SelectedItems.Count > 1)
            {
                MessageBox.Show("No se puede seleccionar mas de un registro");
            }
        }

        private void CancelarCFDI_Click(object sender, RoutedEventArgs e)
        {
            // Kinds that are not yet stamped have nothing to cancel at the stamping side.
            if (NombreListado == "Factura" || NombreListado == "Ticket" || NombreListado == "Devolucion")
                MessageBox.Show("No se puede cancelar un documento que no esta timbrado.");
            else
                CancelarCFDI();
        }

        async void CancelarCFDI() {
            if (gridListado.SelectedItems.Count == 1)
            {
                try
                {
                    DataRowView registro = (DataRowView)gridListado.SelectedItem;
                    string SerieRegistro = registro["Serie"].ToString();
                    string IdRegistro = registro["IdDocumento"].ToString();
                    string NombrePermiso = "FacturasCancelar";
                    // Credit notes are checked against their own cancel permission. Every other
                    // stamped kind uses the invoice one.
                    if (NombreListado == "Nota de Credito")
                        NombrePermiso = "CreditosCancelar";

                    // Waits for the permission check. The value left in App.SessionBotonDialogo
                    // afterwards decides whether cancellation goes ahead.
                    await tienePermiso(
                    SerieRegistro+IdRegistro+" - Este folio se cancelará.",
                    NombrePermiso,
                    false
                    );
                    if (App.SessionBotonDialogo == "Aceptar")
                    {
                        // Cancels by series, id and kind, then reloads on success so the grid
                        // shows the new state.
                        TA.cancelacfdi(out Error, SerieRegistro, IdRegistro, NombreListado);
                        if (Error != "")
                            MessageBox.Show(Error);
                        else
                            LlenarListado();
                    }
                }
                catch
                {
                    MessageBox.Show("Revisa que existan los campos: [Serie],[IdDocumento]");
                }
            }
            else if (gridListado.SelectedItems.Count == 0)
            {
                MessageBox.Show("Se debe seleccionar un registro para poder cancelar un CFDI");
            }
            else if (gridListado.SelectedItems.Count > 1)
            {
                MessageBox.Show("No se puede seleccionar mas de un registro");
            }
        }

        /// <summary>
        /// When the current user holds NombrePermiso with ValorPermitido, this sets
        /// App.SessionBotonDialogo to "Aceptar" at once. Otherwise it shows ucUsuarioAutorizacion
        /// in the control's dialog host and waits for it to close, so the caller reads the outcome
        /// from App.SessionBotonDialogo and not from a return value.
        /// </summary>
        private async Task tienePermiso(string Mensaje, string NombrePermiso, bool AutenticacionObligatoria = false, string ValorPermitido = "1", string ValorNoPermitido = "")
        {
            if (!WM.tienePermiso(NombrePermiso, ValorPermitido, ValorNoPermitido))
            {
                ucUsuarioAutorizacion Popup = new ucUsuarioAutorizacion(Mensaje, NombrePermiso, AutenticacionObligatoria, ValorPermitido, ValorNoPermitido);
                var result = await DialogHostEx.ShowDialog(this, Popup);

            } else
                App.SessionBotonDialogo = "Aceptar";
        }
    }
}
