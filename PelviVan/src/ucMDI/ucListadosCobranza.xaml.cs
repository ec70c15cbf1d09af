/*
 * Shows sales documents with their balances as a paged, searchable grid, filtered by whether the
 * balance is pending, settled or either. Selecting rows sums their balance and checks that they
 * share one client. Collecting opens a payment dialog, posts up to three payments, optionally
 * prints a receipt, reloads the grid and starts a background upload and sync. Pagina, LimitePagina
 * and OffSet are string state read by LlenarListado. ElementosSeleccionados, saldo and puedoCobrar
 * are set on selection and read by CobrarDocumento and ImprimirLocal. The inicio flag keeps the
 * paging handlers idle until the constructor finishes.
 */
using Google.Apis.Upload;
using MaterialDesignThemes.Wpf;
using DrasaLor.clsSelvenix;
using NLog;
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelviVan.clsSelvenix;
using PelviVan.controllers;
using PelviVan.models;
using PelviVan.ucPopups;

namespace PelviVan.ucMDI
{
    /// <summary>
    /// Interaction logic for ucListadosCobranza.xaml
    /// </summary>
    public partial class ucListadosCobranza : UserControl
    {
        /// <summary>
        /// Filled through out parameters by revisarCaja and ImpresionModoTexto in CobrarDocumento;
        /// the later check on it reads whichever call wrote last.
        /// </summary>
        private string Error;
        private const string _nombreListado = "cobranza";
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only costo and saldo are accumulated per selected row; all five are reset together on
        /// every selection change.
        /// </summary>
        private double costo = 0, saldo = 0, subtotal = 0, descuento = 0, cantidad = 0;
        /// <summary>
        /// Holds the folios from column 2 of the selected rows, in selection order. It is null
        /// until the first selection change, which is why CobrarDocumento and ImprimirLocal test
        /// it.
        /// </summary>
        private string[] ElementosSeleccionados;
        /// <summary>
        /// True only when every selected row has the same value in column 4.
        /// </summary>
        private bool puedoCobrar = false;
        /// <summary>
        /// Posts the payments for the grid's selected items in CobrarDocumento.
        /// </summary>
        private PelviVan.controllers.clsCobro Cobros;
        public static Snackbar Snackbar;
        DrasaLor.clsSelvenix.clsDocumentos Documento = new DrasaLor.clsSelvenix.clsDocumentos();
        ConfiguracionModel Configuracion = new ConfiguracionModel();
        DrasaLor.clsSelvenix.clsAccesoDatos ad;
        /// <summary>
        /// The page number is 1-based; OffSet = (Pagina - 1) * LimitePagina, for example page "3"
        /// with limit "25" gives offset 50.
        /// </summary>
        string Pagina = "1";
        string LimitePagina = "25";
        string OffSet = "0";
        /// <summary>
        /// Set at the end of the constructor so that page-size and page-number events raised during
        /// setup do not reload or clamp.
        /// </summary>
        bool inicio = false;


        /// <summary>
        /// These settings are static, so every instance of the control shares them. Configuraciones
        /// and UserControl_GotFocus fill them, and the payment and printing code reads them.
        /// </summary>
        private static string _FormatoImpresion = "";
        private static string _nombreImpresora = "";
        private static string _NumeroCopias = "";
        private static string _AbrirCajon = "";
        private static string _ImpresoraCajon = "";

        public ucListadosCobranza()
        {
            InitializeComponent();
            
            FiltroCombo.Text = Configuracion.obtenerConfiguracionNoBoleana("FiltrarPor", "Venta");
            // The saved "FiltrarPor" value, defaulting to "Venta", is mapped to a balance
            // condition. filtroNotas returns an empty condition for any name it does not
            // recognise.
            LlenarListado("", filtroNotas(Configuracion.obtenerConfiguracionNoBoleana("FiltrarPor", "Venta")));
            // Focus is queued at Background priority so it runs after the control has finished
            // loading rather than during construction.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => txtBuscarElemento.Focus()));
            Cobros = new PelviVan.controllers.clsCobro();
            ad = new DrasaLor.clsSelvenix.clsAccesoDatos();

            // Loads the receipt format name into the text box and into the static field that
            // btnEditarFormatoImpresion_Click uses.
            Configuraciones();
            inicio = true;
        }

        private void Configuraciones()
        {
            clsConfiguracion configuraciones = new clsConfiguracion();
            
            string formatoImpresion = configuraciones.obtenerConfiguracionNoBoleana("FormatoImpresion", "Cobros");
            txtFormatoImpresion.Text = formatoImpresion;
            _FormatoImpresion = txtFormatoImpresion.Text;
        }

        private void btnEditarFormatoImpresion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The template is impresiones\<format>.txt; Process.Start opens it with the
                // program associated with .txt files, and any failure, such as a missing file,
                // lands in the catch.
                string file = $@"{@"C:\Selvenix\PelviVan"}\impresiones\{_FormatoImpresion}.txt";
                Process.Start(file);
            }
            catch
            {
                MostrarSnackBar("No se encontro el archivo: " + _FormatoImpresion);
            }
        }

        #region Listado

        private string filtroNotas(string FiltroPor = "Todos")
        {
            string filtroEstado = "";
            if (FiltroPor == "Todos")
                filtroEstado = "C.Saldo >= 0";
            else if (FiltroPor == "Liquidados")
                filtroEstado = "C.Saldo = 0";
            else if (FiltroPor == "Pendientes")
                filtroEstado = "C.Saldo > 0";
            return filtroEstado;
        }

        // Function to load data tables to view
        private void LlenarListado(string TextoBusqueda = "", string filtroSaldo = "")
        {
            string Error = "";
            string Filtro = Configuracion.obtenerConfiguracionNoBoleana("Filtros", "Cobros");
            string Campos = Configuracion.obtenerConfiguracionNoBoleana("Campos", "Cobros");
            DrasaLor.clsSelvenix.clsDocumentos Docum = new DrasaLor.clsSelvenix.clsDocumentos();
            DrasaLor.clsSelvenix.clsAccesoDatos a = new DrasaLor.clsSelvenix.clsAccesoDatos();
            string Registros = a.DatoTablas("SELECT COUNT(*) FROM [Tabla]documentoVenta C LEFT JOIN [Tabla]clientes P ON P.Codigo = C.ReceptorFacturacion LEFT JOIN [Tabla]clientesdireccion  O  ON O.Codigocliente = P.Codigo  AND C.SucursalFacturacion = O.Sucursal LEFT JOIN [Tabla]documentoFacturaCliente E ON E.Folio = C.FolioFactura  AND E.Estado <> 'Cancelado'LEFT JOIN [Tabla]Cfdiemitidos S ON S.FolioFactura = E.Folio WHERE " + filtroSaldo + " AND C.Estado <> 'Cancelado' AND C.NombreValidacion LIKE '%5%' AND (C.NombreValidacion  LIKE '%5%' OR  C.NombreValidacion  LIKE '%%')", "");
            // The page label is floor(rows / limit) + 1, so 60 rows at 25 per page gives
            // floor(2.4) + 1 = 3, and 0 rows gives 1.
            lbDivPag.Content = Convert.ToString(Convert.ToInt16(Math.Floor(Convert.ToDouble(Registros) / Convert.ToDouble(LimitePagina))+1));

            // Empty, non-numeric or below-1 page text falls back to "1", so the offset is never
            // negative.
            if (!short.TryParse(Pagina, out short numPagina) || numPagina < 1)
                Pagina = "1";

            OffSet = Convert.ToString((Convert.ToInt32(Pagina) - 1) * Convert.ToInt32(LimitePagina));
            // The OFFSET ... FETCH NEXT clause is appended after "DESC" in the sort argument, so
            // rows are paged newest first by C.FechaCreacion.
            string Limitador = " OFFSET " + OffSet + " ROWS FETCH NEXT " + LimitePagina + " ROWS ONLY";

            DataTable TablaDatos = Docum.Listar(out Error, filtroSaldo + " AND C.Estado <> 'Cancelado' AND C.NombreValidacion LIKE '%5%'", 0, "C.FechaCreacion", "DESC " + Limitador, "Venta", ",C.FechaCreacion AS FechaCreacion, C.Total, C.Abonos AS Abonos, C.Saldo AS Saldo ", "E.FolioFactura AS Factura,", "LEFT JOIN [Tabla]documentoFacturaCliente E ON E.Folio = C.FolioFactura  AND E.Estado <> 'Cancelado' LEFT JOIN [Tabla]Cfdiemitidos S ON S.FolioFactura = E.Folio", " AND (C.NombreValidacion  LIKE '%5%' OR  C.NombreValidacion  LIKE '%%') ", Filtro, TextoBusqueda, "CobrosConsultar", "Cobros", "[Tabla]documentofacturaCliente F  LEFT JOIN [Tabla]cfdiemitidos E ON E.FolioFactura = F.Folio ", "Todas", "1", App.SessionCodigo, App.SessionCurrentUser);
            logger.Info("Cobros filtrado por {0}, filtros {1}, campos {2}", TextoBusqueda, Filtro, Campos);
            try
            {
                // If Listar returned null, reading DefaultView throws here and the message box
                // shows instead of a grid.
                gridCobros.ItemsSource = TablaDatos.DefaultView;
            }
            catch (Exception e)
            {
                MessageBox.Show("No se puede cargar la lista, revise las configuraciones. " + e.Message);
            }
        }

        #endregion

        #region Eventos

        private void btnBuscarElemento_Click(object sender, RoutedEventArgs e)
        {
            // The search re-reads the saved filter rather than the combo box, which
            // FiltroCombo_SelectionChanged keeps in step by saving each choice.
            LlenarListado(txtBuscarElemento.Text, filtroNotas(Configuracion.obtenerConfiguracionNoBoleana("FiltrarPor", "Venta")));
        }

        private async void btnAccion_Click(object sender, RoutedEventArgs e)
        {
            await CobrarDocumento();
        }

        /// <summary>
        /// Collecting needs a selection with a positive total balance, and rows from only one
        /// client. revisarCaja must then return an empty error, otherwise the message is shown and
        /// nothing is posted.
        /// </summary>
        private async Task CobrarDocumento()
        {
            if (ElementosSeleccionados != null && saldo > 0)
            {
                if (puedoCobrar)
                {
                    controllers.Helper.revisarCaja(out Error);
                    if (Error != "")
                    {
                        MessageBox.Show(Error);
                        return;
                    }

                    DataTable datosCliente = new DataTable();
                    string error = "";
                    string sqlBusqueda = "SELECT ReceptorFacturacion FROM [Tabla]documentoventa WHERE Folio = '" + ElementosSeleccionados[0].Replace("'", "''") + "';";
                    datosCliente = ad.RegistroConsultado(out error, sqlBusqueda);

                    ucCobro.ObtenerCodigoCliente(_nombreListado);

                    ucCobro cobro = new ucCobro(saldo, "Cobros");
                    // Waits until the dialog closes; the results are then read through ucCobro's
                    // static accessors.
                    await DialogHost.Show(cobro, "DocumentoDialog");

                    if (ucCobro.SePresionoAceptar())
                    {
                        clsWpfModelo WM = new clsWpfModelo();

                        // Up to three payments are read in the order 3, 2, 1. A blank amount
                        // counts as 0, and only amounts above 0 are posted. Only the last one
                        // passes ucCobro.obtenerSaldo(); the other two pass "0".
                        double ImporteAbono = ucCobro.obtenerTotal3() == "" ? 0 : controllers.Helper.stringToDouble(ucCobro.obtenerTotal3());
                        string folio = ucCobro.obtenerFolio();

                        App.SessionValor02Dialogo = folio;
                        // Uses the drawer settings loaded in UserControl_GotFocus.
                        WM.AbrirCajon(_AbrirCajon, _ImpresoraCajon);
                        if (ImporteAbono > 0)
                        {
                            string folio3 = Cobros.cobrarNotas(gridCobros.SelectedItems, ucCobro.obtenerTipoCobro3(), ucCobro.obtenerTotal3(), "0", ucCobro.obtenerObservaciones(), ucCobro.obtenerDateTime());

                        }
                        ImporteAbono = ucCobro.obtenerTotal2() == "" ? 0 : controllers.Helper.stringToDouble(ucCobro.obtenerTotal2());
                        if (ImporteAbono > 0)
                        {
                            string folio2 = Cobros.cobrarNotas(gridCobros.SelectedItems, ucCobro.obtenerTipoCobro2(), ucCobro.obtenerTotal2(), "0", ucCobro.obtenerObservaciones(), ucCobro.obtenerDateTime());

                        }
                        ImporteAbono = ucCobro.obtenerTotal() == "" ? 0 : controllers.Helper.stringToDouble(ucCobro.obtenerTotal());
                        if (ImporteAbono > 0)
                        {
                            string folio1 = Cobros.cobrarNotas(gridCobros.SelectedItems, ucCobro.obtenerTipoCobro(), ucCobro.obtenerTotal(), ucCobro.obtenerSaldo(), ucCobro.obtenerObservaciones(), ucCobro.obtenerDateTime());

                        }

                        // Printing waits 1500 ms on the calling thread before sending the receipt
                        // for the dialog's folio.
                        if (Configuracion.obtenerConfiguracionCheckbox("ImprimirComprobante", "Cobros"))
                        {
                            //Imprimir comprobante
                            Thread.Sleep(1500);
                            WM.ImpresionModoTexto(out Error, folio, "Cobros", _NumeroCopias, true);
                        }

                        if (Error == "")
                            MostrarSnackBar("Se envio el documento a la impresora");
                        else
                            MostrarSnackBar(Error);

                        // Reloads with the same search text so the new balances appear.
                        LlenarListado(txtBuscarElemento.Text, filtroNotas(Configuracion.obtenerConfiguracionNoBoleana("FiltrarPor", "Venta")));

                        SincronizarDatos();
                    }
                }
                else
                {
                    MessageBox.Show("Solo puedes cobrar notas del mismo cliente");
                }
            }
            else
            {
                // A zero total balance is reported as an already settled note; any other case is
                // reported as no selection.
                string msj = "";
                if (saldo == 0)
                    msj = "La nota ya esta saldada";
                else
                    msj = "Ningun elemento seleccionado";

                ucPopupAviso aviso = new ucPopupAviso(msj);
                await DialogHost.Show(aviso, "DocumentoDialog");
            }
        }

        /// <summary>
        /// Queues the message, rebinds DataContext to the snackbar's queue and publishes this
        /// snackbar through the static Snackbar field.
        /// </summary>
        private void MostrarSnackBar(string Mensaje)
        {
            DocumentoSnackbar.MessageQueue.Enqueue(Mensaje);
            DataContext = new winDialogos.clsMostrarSnackBar(DocumentoSnackbar.MessageQueue);
            Snackbar = DocumentoSnackbar;
        }

        private void gridListado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // reset values
            costo = 0;
            subtotal = 0;
            descuento = 0;
            cantidad = 0;
            saldo = 0;

            string documentoClave = "";
            // Check if a  row is seleccionado
            ElementosSeleccionados = new string[gridCobros.SelectedItems.Count];
            // Values are read by position, using the grid's column count, so the grid columns must
            // line up with the row's ItemArray. costo is taken from the third-to-last column and
            // saldo from the last.
            int columnCount = gridCobros.Columns.Count;

            if (gridCobros.SelectedItems.Count > 0)
            {
                for (int i = 0; i < gridCobros.SelectedItems.Count; i++)
                {
                    DataRowView fila = (DataRowView)gridCobros.SelectedItems[i];
                    string _folio = Convert.ToString(fila.Row.ItemArray[2]);

                    costo += controllers.Helper.stringToDouble(fila.Row.ItemArray[columnCount - 3].ToString());
                    saldo += controllers.Helper.stringToDouble(fila.Row.ItemArray[columnCount - 1].ToString());

                    if (documentoClave == "")
                    {
                        documentoClave = fila.Row.ItemArray[4].ToString();
                    }
                    // The first row sets the key, and a mismatch makes the flag false for good
                    // because (i == 0 || false) stays false. For example, keys A, A, B give true,
                    // true, false.
                    puedoCobrar = (i == 0 || puedoCobrar) && documentoClave == fila.Row.ItemArray[4].ToString();

                    ElementosSeleccionados[i] = _folio;
                }

                // Only the summed balance carries data; subtotal, descuento and cantidad are
                // passed as their reset zeros.
                actualizarCostos(saldo, subtotal, descuento, cantidad);
            }
        }

        /// <summary>
        /// Shows the balance on the action button and subtotal and descuento in the two info boxes.
        /// </summary>
        private void actualizarCostos(double saldo, double subtotal, double descuento, double articulosCantidad)
        {
            btnAccion.Text = string.Format("$ {0}", saldo.ToString());
            txtInfo01.Text = string.Format("$ {0}", subtotal.ToString());
            txtInfo02.Text = string.Format("$ {0}", descuento.ToString());
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            ucConfiguracionListados conf = new ucConfiguracionListados("Cobros");
            await DialogHost.Show(conf, "RootDialog");
        }

        private async void UserControl_KeyDown(object sender, KeyEventArgs e)
        {

        }

        #endregion

        #region Pantalla
        /// <summary>
        /// Re-reads the printer, copy, drawer and drawer-printer settings every time the control
        /// gets focus. The defaults are "Ticket", "1", "No" and empty.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            string Error = "";

            DrasaLor.clsSelvenix.clsAccesoDatosGeneral ad = new DrasaLor.clsSelvenix.clsAccesoDatosGeneral();
            ad.DireccionBD = @"C:\Selvenix\PelviVan";
            ad.Aplicacion = "WPF";

            App.SessionNombreVentana = "Documento";
            _nombreImpresora = ad.DatoConfiguracion(out Error, "ImpresoraDocumentos", "Ticket");
            _NumeroCopias = ad.DatoConfiguracion(out Error, "CopiasDocumentos", "1");
            _AbrirCajon = ad.DatoConfiguracion(out Error, "AbrirCajon", "No");
            _ImpresoraCajon = ad.DatoConfiguracion(out Error, "ImpresoraCajon", "");

            cmbNumeroCopias.Text = _NumeroCopias;

            try
            {
                // Assumes the first application window is winMaster; if the cast or the assignment
                // fails, the exception is swallowed.
                winMaster win = (winMaster)Application.Current.Windows[0];
                win.cmbImpresoras.Text = _nombreImpresora;
            }
            catch
            {

            }
        }

        #endregion

        #region Teclado

        private async void gridCobros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            await CobrarDocumento();
        }

        private async void gridCobros_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+P prints the selection and Ctrl+G does nothing; without Ctrl, F8 or Enter
            // starts collecting.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.P:
                    {
                            ImprimirLocal();
                            break;
                    }
                    case Key.G:
                    {
                            break;
                    }
                }
            }
            else
            {
                if (e.Key == Key.F8)
                {
                    await CobrarDocumento();
                }
                else if (e.Key == Key.Return)
                {
                    await CobrarDocumento();
                }
            }
        }

        #endregion

        private void Imprimir_Click(object sender, RoutedEventArgs e)
        {
            ImprimirLocal();
        }

        /// <summary>
        /// Prints each selected folio as a "Venta" document with one copy and shows one snackbar
        /// message per document.
        /// </summary>
        private void ImprimirLocal()
        {
            if (ElementosSeleccionados != null)
            {
                clsWpfModelo WM = new clsWpfModelo();
                string Error;

                int i = 0;
                while (i < ElementosSeleccionados.Length)
                {
                    WM.ImprimirDocumentoLocal(out Error, ElementosSeleccionados[i], "Venta", "1", true);

                    if (Error == "")
                        MostrarSnackBar("Se envio el documento a la impresora");
                    else
                        MostrarSnackBar(Error);
                    i++;
                }
            }
        }

        private void cmbNumeroCopias_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string Error;

            DrasaLor.clsSelvenix.clsAccesoDatosGeneral ad = new DrasaLor.clsSelvenix.clsAccesoDatosGeneral();
            ad.DireccionBD = @"C:\Selvenix\PelviVan";
            ad.Aplicacion = "WPF";

            try
            {
                // The copy count is the selected ComboBoxItem's content. An empty or null value is
                // not saved, and any exception, such as a selected item that is not a
                // ComboBoxItem, is ignored.
                _NumeroCopias = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content as string;
                if (_NumeroCopias != "" && _NumeroCopias != null)
                    ad.RegistroModificado(out Error, "UPDATE configuraciones SET Valor='" + _NumeroCopias.Replace("'", "''") + "' WHERE Dato='CopiasDocumentos'");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs only when App.SessionCargandoDatos is empty. It uploads and then syncs on a
        /// thread-pool thread, and the final message goes back through Dispatcher.Invoke because
        /// the snackbar belongs to the UI thread.
        /// </summary>
        private async Task SincronizarDatos()
        {
            if (App.SessionCargandoDatos == "")
            {
                await Task.Run(() =>
                {
                    string Error;
                        
                        clsSelvenix.clsSincronizar Sincronizar = new clsSelvenix.clsSincronizar();
                        Sincronizar.SubirDatos(out Error, false);
                        if (Error != "")
                            MessageBox.Show(Error);

                        Sincronizar.SincronizarDatos(out Error);
                        // An empty error from the sync is replaced with the success text, so the
                        // snackbar always shows something.
                        if (Error == "")
                            Error = "Sincronizacion terminada correctamente.";

                        Dispatcher.Invoke(() =>
                        {
                            MostrarSnackBar(Error);
                        });
                });
            }
            else
                MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos.");

        }

        private void FiltroCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The item's ToString text may hold more than its label, so Contains picks the name.
            // Text that matches none of the names is passed on unchanged, and filtroNotas turns it
            // into an empty condition.
            string FiltroPor = FiltroCombo.SelectedItem.ToString();
            if (FiltroPor.Contains("Pendientes"))
                FiltroPor = "Pendientes";
            else if (FiltroPor.Contains("Liquidados"))
                FiltroPor = "Liquidados";
            else if (FiltroPor.Contains("Todos"))
                FiltroPor = "Todos";

            LlenarListado(txtBuscarElemento.Text, filtroNotas(FiltroPor));
            // Saves the choice so that later reloads, which re-read "FiltrarPor", use the same
            // filter.
            Configuracion.editarConfiguracionNoBoleana(FiltroPor, "FiltrarPor", "Venta");
        }
        #region Paginacion
        /// <summary>
        /// After reloading with the new page size, a current page beyond the new page count is
        /// clamped. Setting txtNumPag.Text fires txtNumPag_TextChanged, which reloads again.
        /// </summary>
        private void cmbLimitePag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (inicio == true)
            {
                ComboBoxItem ItemLimite = (ComboBoxItem)cmbLimitePag.SelectedItem;
                LimitePagina = ItemLimite.Content.ToString();
                LlenarListado(txtBuscarElemento.Text, filtroNotas(Configuracion.obtenerConfiguracionNoBoleana("FiltrarPor", "Venta")));
                if (Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString()))
                {
                    txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));
                }
            }
        }

        private void txtNumPag_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (inicio == true)
            {
                // LlenarListado resets non-numeric text to "1", so the Int16 parse in the clamp
                // below reads a valid number.
                Pagina = txtNumPag.Text;

                if (Pagina != "")
                    LlenarListado(txtBuscarElemento.Text, filtroNotas(Configuracion.obtenerConfiguracionNoBoleana("FiltrarPor", "Venta")));

                if (Pagina != "" && Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString()))
                {
                    txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));
                }
            }
        }

        /// <summary>
        /// The next, previous, first and last buttons only change txtNumPag.Text, and its
        /// TextChanged handler reloads the grid.
        /// </summary>
        private void btn_Sig_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToInt16(Pagina) < Convert.ToInt16(lbDivPag.Content.ToString()))
            {
                txtNumPag.Text = Convert.ToString(Convert.ToInt16(Pagina) + 1);
            }
        }

        private void btn_Ret_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToInt16(Pagina) > 1)
            {
                txtNumPag.Text = Convert.ToString(Convert.ToInt16(Pagina) - 1);
            }
        }

        private void btn_Ultima_Pag_Click(object sender, RoutedEventArgs e)
        {
            txtNumPag.Text = lbDivPag.Content.ToString();
        }

        private void btn_Primer_Pag_Click(object sender, RoutedEventArgs e)
        {
            txtNumPag.Text = "1";
        }

        #endregion
    }
}
