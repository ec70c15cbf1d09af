/*
 * Shows a paged, searchable list of articles in a grid and opens label-printing dialogs for the
 * rows the user selects. The constructor downloads articles, then fills the grid through
 * LlenarListado, which every search, page-size and page-number handler calls again. Paging state
 * lives in string fields. Changes to txtNumPag go through txtNumPag_TextChanged, so the navigation
 * buttons only set that text. Print settings are read from the configuration store when the
 * control gets focus, written back when their controls change, and kept in static fields that
 * other code reads through the static getters.
 */
namespace PelviVan.ucMDI
{
    using DrasaLor.clsSelvenix;
    using PelviVan.clsSelvenix;
    using PelviVan.ucPopups;
    using PelviVan.models;
    using System;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;

    using MaterialDesignThemes.Wpf;
    using System.Diagnostics;
    using NLog;
    using PelviVan.controllers;

    /// <summary>
    /// Lógica de interacción para ucListadoArticulos.xaml
    /// </summary>
    public partial class ucListadoArticulos : UserControl
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static, so every instance and the static getters share the last values read or chosen.
        /// </summary>
        private static string _ModoImpresion = "";
        private static string _CantidadEtiquetas = "";
        private static string _FormatoImpresion = "";
        private static string _nombreImpresora = "";

        /// <summary>
        /// One row per selected grid item, with columns brand, code, model and price, rebuilt on
        /// each selection change.
        /// </summary>
        private string[,] ElementosSeleccionados;

        /// <summary>
        /// The last page loaded by LlenarListado, used only to find the price column by name.
        /// </summary>
        DataTable articulosAuxiliar = new DataTable();

        private ConfiguracionModel Configuracion;
        /// <summary>
        /// False when the loaded table has no column whose name contains "Precio". Button_Imprimir
        /// then opens the document dialog instead of per-item labels.
        /// </summary>
        private bool hayPrecio = true;

        /// <summary>
        /// Page number, page size and row offset are kept as strings and converted on every use.
        /// </summary>
        string Pagina = "1";
        string LimitePagina= "25";
        string OffSet = "0";

        /// <summary>
        /// Set only after the first load, so the page-size and page-number handlers do nothing
        /// while the constructor runs.
        /// </summary>
        bool inicio = false;
        public ucListadoArticulos()
        {
            InitializeComponent();
            Configuracion = new ConfiguracionModel();
            clsSincronizar s = new clsSincronizar();
            // Runs before the first LlenarListado, so the first query sees the downloaded
            // articles.
            s.DescargarArticulos("tab");

            LlenarListado("");
            inicio = true;

        }

        /// <summary>
        /// Loads the three print settings and the label printer name, each with a default if the
        /// setting is absent. Setting the controls' Text fires their change handlers, which write
        /// the same values back.
        /// </summary>
        private void Configuraciones()
        {
            string ErrNum = "";
            clsAccesoDatosGeneral datos = new clsAccesoDatosGeneral();
            datos.DireccionBD = "C:\\Selvenix\\PelviVan";
            datos.Aplicacion = "WPF";

            txtFormatoImpresion.Text = datos.DatoConfiguracion(out ErrNum, "FormatoImpresionCodigos", "codigos0001");
            cmbModoImpresion.Text = datos.DatoConfiguracion(out ErrNum, "ModoImpresionCodigos", "EcLine");
            cmbCantidadEtiquetas.Text = datos.DatoConfiguracion(out ErrNum, "CantidadEtiquetasCodigos", "1");

            _FormatoImpresion = txtFormatoImpresion.Text;
            _ModoImpresion = cmbModoImpresion.Text;
            _CantidadEtiquetas = cmbCantidadEtiquetas.Text;

            App.SessionNombreVentana = "ListadoArticulos";

            _nombreImpresora = datos.DatoConfiguracion(out ErrNum, "ImpresoraEtiquetas", "Etiquetas");

            // Assumes the first open window is winMaster; any exception from the cast or the
            // access is swallowed.
            try
            {
                ((winMaster)Application.Current.Windows[0]).cmbImpresoras.Text = _nombreImpresora;
            }
            catch
            {

            }
        }

        public static string obtenerFormatoImpresion()
        {
            return _FormatoImpresion;
        }

        public static string obtenerModoImpresion()
        {
            return _ModoImpresion;
        }

        public static string obtenerCantidadEtiquetas()
        {
            return _CantidadEtiquetas;
        }

        /// <summary>
        /// Counts matching rows to set the page total in lbDivPag, then loads one page through
        /// clsArticulo.Listar. On success it stores the table and binds the grid. Otherwise it logs
        /// the error and shows a message.
        /// </summary>
        private void LlenarListado(string TextoBusqueda = "")
        {
            clsAccesoDatos datos = new clsAccesoDatos();
            
            clsArticulo articulo = new clsArticulo();

            string ErrNum = "";
            DataTable res = new DataTable();
            string Filtros = Configuracion.obtenerConfiguracionNoBoleana("Filtros", "Articulos");
            string Campos = Helper.dosDecimalesParser(Configuracion.obtenerConfiguracionNoBoleana("Campos", "Articulos"));

            // Single quotes are doubled so the search text stays inside the SQL string literal of
            // the count query.
            string busquedaSegura = (TextoBusqueda ?? "").Replace("'", "''");
            string numReg = datos.DatoTablas("SELECT COUNT(*) FROM [Tabla]" + "articulos" + " WHERE Codigo LIKE '%" + busquedaSegura + "%'");
            // Page total is floor(count / limit) + 1. For 60 rows at 25 this gives 3. For exactly
            // 50 rows it also gives 3, and for 0 rows it gives 1.
            lbDivPag.Content = Convert.ToString(Convert.ToInt16(Math.Floor(Convert.ToDouble(numReg)/Convert.ToDouble(LimitePagina)) + 1));

            // An empty page number is treated as page 1 here without changing the text box.
            if (Pagina == "") Pagina = "1";
            // Offset is (page - 1) * limit; page 3 at 25 per page skips 50 rows.
            OffSet = Convert.ToString(((Convert.ToInt32(Pagina) - 1) * Convert.ToInt32(LimitePagina)));
            string limits = " OFFSET " + OffSet + " ROWS FETCH NEXT " + LimitePagina + " ROWS ONLY";

            // In SQL LIKE the underscore matches any one character, so this excludes codes
            // containing "x", any character, then "x".
            res = articulo.Listar(out ErrNum, " Codigo NOT LIKE '%x_x%' ", 0, "Descripcion", "ASC", Filtros, TextoBusqueda, "1", "", App.SessionCodigo, App.SessionCurrentUser,limits );

            if (ErrNum == "" && res !=  null)
            {
                articulosAuxiliar = res;
                logger.Info("Filtrado por {0}, filtros {1}, campos {2}", TextoBusqueda, Filtros, Campos);
                gridArticulos.ItemsSource = res.DefaultView;
            }
            else
            {
                logger.Error("Problemas filtrando {0}, filtros {1}, campos {2}",TextoBusqueda, Filtros, Campos);
                MessageBox.Show("No se puede cargar la lista, revise las configuraciones. ");
            }
        }

        private void btnBuscarElemento_Click(object sender, RoutedEventArgs e)
        {
            LlenarListado(txtBuscarElemento.Text );
            // If the new search yields fewer pages than the current one, setting txtNumPag reloads
            // through its TextChanged handler at the last page.
            if (Pagina != "" && Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString()))
            {
                txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));
            }
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            ucConfiguracionListados Conf = new ucConfiguracionListados("Articulos");
            // Awaits the dialog's closing so the reload picks up the changed listing
            // configuration.
            await DialogHost.Show(Conf, "RootDialog");
            LlenarListado("");
        }

        private void btnEditarFormatoImpresion_Click(object sender, RoutedEventArgs e)
        {
            // The format name becomes a file name under the fixed impresiones folder, opened with
            // Process.Start.
            string dir = $"C:\\Selvenix\\PelviVan\\impresiones\\{_FormatoImpresion}.txt";
            Process.Start(dir);
        }

        private async void Button_Imprimir(object sender, RoutedEventArgs e)
        {
            string PrimerCodigo = "code";

            try
            {
                PrimerCodigo = ElementosSeleccionados[0, 1];
            }
            catch { }

            // PrimerCodigo keeps "code" when nothing is selected, because indexing a null or zero-row
            // array throws and the error is caught. Per-item labels therefore need at least one
            // selected row and a price column; otherwise the document dialog opens.
            if (ElementosSeleccionados != null && PrimerCodigo != "code" && hayPrecio)
            {
                ucImprimirEtiquetas Imprimir = new ucImprimirEtiquetas(ElementosSeleccionados, _nombreImpresora);
                await DialogHost.Show(Imprimir, "RootDialog");
            }
            else
            {
                ucImprimirEtiquetasDocumento EtiquetasDocumento = new ucImprimirEtiquetasDocumento(_nombreImpresora, cmbCantidadEtiquetas.Text);
                await DialogHost.Show(EtiquetasDocumento, "RootDialog");
            }

        }

        private void gridListadoArticulos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Sized to the current selection; an empty selection gives a zero-row array, which
            // Button_Imprimir treats as no selection.
            ElementosSeleccionados = new string[gridArticulos.SelectedItems.Count, 4];

            int indicePrecio = -1;

            // Finds the first column whose name contains "Precio"; only that first match is used.
            for (int i = 0; i < articulosAuxiliar.Columns.Count; i++)
            {
                if (articulosAuxiliar.Columns[i].ColumnName.Contains("Precio"))
                {
                    indicePrecio = i;
                    break;
                }
            }

            hayPrecio = indicePrecio == -1 ? false : true;

            for (int i = 0; i < gridArticulos.SelectedItems.Count; i++)
            {
                var rowView = (DataRowView)gridArticulos.SelectedItems[i];
                // Brand, code and model are read by position 0, 1 and 2 of the row, not by column
                // name.
                string marca = Convert.ToString(rowView.Row.ItemArray[0]);
                string codigo = Convert.ToString(rowView.Row.ItemArray[1]);
                string modelo = Convert.ToString(rowView.Row.ItemArray[2]);
                // Without a price column, column 0 fills the price slot; hayPrecio false keeps
                // this array from being used for per-item labels.
                string precio = Convert.ToString(rowView.Row.ItemArray[hayPrecio ? indicePrecio : 0]);
                
                ElementosSeleccionados[i, 0] = marca;
                ElementosSeleccionados[i, 1] = codigo;
                ElementosSeleccionados[i, 2] = modelo;
                ElementosSeleccionados[i, 3] = precio;
            }

        }

        /// <summary>
        /// Persists the format on every text change, including each keystroke and the load in
        /// Configuraciones. Errors from the update and the returned ErrNum are ignored.
        /// </summary>
        private void txtFormatoImpresion_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string ErrNum;

                string FormatoImpresion = txtFormatoImpresion.Text;

                clsAccesoDatosGeneral datos = new clsAccesoDatosGeneral();
                datos.DireccionBD = "C:\\Selvenix\\PelviVan";
                datos.Aplicacion = "WPF";

                datos.RegistroModificado(out ErrNum, "UPDATE configuraciones SET Valor='" + (FormatoImpresion ?? "").Replace("'", "''") + "' WHERE Dato='FormatoImpresionCodigos'");

                _FormatoImpresion = FormatoImpresion;
            }
            catch { }
        }

        private void cmbModoImpresion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string ErrNum;

                // Throws if nothing is selected or the item is not a ComboBoxItem. The exception
                // is caught, so neither the database nor the static field changes.
                string ModoImpresion = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content as string;

                clsAccesoDatosGeneral datos = new clsAccesoDatosGeneral();
                datos.DireccionBD = "C:\\Selvenix\\PelviVan";
                datos.Aplicacion = "WPF";

                datos.RegistroModificado(out ErrNum, "UPDATE configuraciones SET Valor='" + ModoImpresion + "' WHERE Dato='ModoImpresionCodigos'");

                _ModoImpresion = ModoImpresion;
            }
            catch { }
        }

        private void cmbCantidadEtiquetas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string ErrNum;

                // Same selected-item handling as the print mode: a null or non-ComboBoxItem
                // selection leaves the stored quantity unchanged.
                string CantidadEtiquetas = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content as string;

                clsAccesoDatosGeneral datos = new clsAccesoDatosGeneral();
                datos.DireccionBD = "C:\\Selvenix\\PelviVan";
                datos.Aplicacion = "WPF";

                datos.RegistroModificado(out ErrNum, "UPDATE configuraciones SET Valor='" + CantidadEtiquetas + "' WHERE Dato='CantidadEtiquetasCodigos'");

                _CantidadEtiquetas = CantidadEtiquetas;
            }
            catch { }
        }

        /// <summary>
        /// Reloads settings and the printer name each time focus enters the control.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            Configuraciones();
        }

        private void cmbLimitePag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (inicio)
            {

                ComboBoxItem cbi = (ComboBoxItem)cmbLimitePag.SelectedItem;
                LimitePagina = cbi.Content.ToString();
                LlenarListado(txtBuscarElemento.Text);
                // Keeps the page number within the new page total after the page size changes.
                if (Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString()))
                {
                    txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));
                }
            }
        }

        private void txtNumPag_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (inicio)
            {

                // Ignores text that is not a short number of at least 1; empty text is accepted
                // but does not reload.
                if (txtNumPag.Text != "" && (!short.TryParse(txtNumPag.Text, out short paginaNumero) || paginaNumero < 1)) return;

                Pagina = txtNumPag.Text;

                if (Pagina != "") LlenarListado(txtBuscarElemento.Text);

                // Writing the clamped value to txtNumPag re-enters this handler once with a valid
                // page, which loads that page.
                if (Pagina != "" && Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString()))
                {
                    txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));
                }
            }
        }

        private void btn_Sig_Click(object sender, RoutedEventArgs e)
        {
            // Moves forward only while below the page total; the text change performs the load.
            if(Convert.ToInt16(Pagina) < Convert.ToInt16(lbDivPag.Content.ToString()))
            {
                txtNumPag.Text = Convert.ToString(Convert.ToInt16(Pagina) + 1);
            }
        }

        private void btn_Ret_Click(object sender, RoutedEventArgs e)
        {
            // Stops at page 1; the text change performs the load.
            if(Convert.ToInt16(Pagina)>1)
            {
                txtNumPag.Text = Convert.ToString(Convert.ToInt16(Pagina) - 1);
            }
        }

        private void btn_Ultima_Pag_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to the page total computed by the last LlenarListado.
            txtNumPag.Text = lbDivPag.Content.ToString();
        }

        private void btn_Primer_Pag_Click(object sender, RoutedEventArgs e)
        {
            txtNumPag.Text = "1";
        }
    }
}
