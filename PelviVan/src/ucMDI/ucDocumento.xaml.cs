/*
 * Runs one sales document screen. Items arrive by barcode or text search, by classification
 * buttons, by manual entry or as generic lines. Each of those paths sends the line through
 * clsArticulo.obtenerCantidad, stores the returned folio in varFolioDocumento and reloads grid and
 * totals through LlenarDesglose. Customer, price list, discount type and extra fields travel in
 * the 20-slot _SessionValoresDocumento array and in CodigoCliente and SucursalCliente, which
 * DatosClienteSeleccionado keeps in step with the database. CobrarDocumento saves the header,
 * records payments or uploads, prints, resets to the counter customer and then synchronizes tables
 * in the background.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using System.Globalization;
using System.Threading;
using PelviVan.controllers;
using DrasaLor.clsSelvenix;
using MaterialDesignThemes.Wpf;
using PelviVan.models;
using System.Linq;
using PelviVan.ucPopups;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Threading;
using PelviVan.clsSelvenix;
using PelviVan.winDialogos;

namespace PelviVan.ucMDI
{
    public partial class ucDocumento : UserControl
    {
        //Se llaman las clases a usar
        clsDocumentoVenta DocumentoVenta = new clsDocumentoVenta();
        /// <summary>
        /// Last article table returned by clsArticulo.manualWay. Every add, edit and repricing path
        /// overwrites it and then passes it to obtenerCantidad, so AgregarManual sends whatever
        /// buscarManual left here. The code treats a table with no columns as an article that was
        /// not found.
        /// </summary>
        DataTable result = new DataTable();
        /// <summary>
        /// Separate from the instance that agregarArticuloGenerico shows in the dialog. Here only
        /// its txtDescripcionAvanzada text is read, as the complementary description in the scan,
        /// button and manual add paths.
        /// </summary>
        ucArticuloGenerico UcArticuloGenerico = new ucArticuloGenerico();
        /// <summary>
        /// Reads the formatted lines of a folio for the grid in LlenarDesglose.
        /// </summary>
        clsDocumentos Documentos = new clsDocumentos();
        /// <summary>
        /// Configuration helper used for the DesglosarPrecio setting, both when the combo loads and
        /// when its selection changes.
        /// </summary>
        clsConfiguracion ConfiguracionController = new clsConfiguracion();
        string ConfiguracionDesglosar = "";
        /// <summary>
        /// Data access shared by configuration reads, customer lookups, document header queries and
        /// folio lookups; several handlers create their own local instance instead.
        /// </summary>
        clsAccesoDatos Acceso = new clsAccesoDatos();

        /// <summary>
        /// Grid lines for the current folio as formatted text columns. LlenarDesglose fills it,
        /// sets it to null when that load throws, and the export button hands it to
        /// ExportarDesgloseExcel.
        /// </summary>
        DataTable Tabla = new DataTable();
        /// <summary>
        /// Folio received by the constructor; later folio changes go only to varFolioDocumento, so
        /// this keeps the folio the screen was opened with.
        /// </summary>
        public string FolioDoc = "";
        /// <summary>
        /// Static, so it holds the snackbar of whichever ucDocumento instance last showed a message
        /// through MostrarSnackBar.
        /// </summary>
        public static MaterialDesignThemes.Wpf.Snackbar Snackbar;
        /// <summary>
        /// Shared target for the out messages of many calls; each call overwrites it, so it holds
        /// only the most recent message.
        /// </summary>
        string Error;
        /// <summary>
        /// Customer code and branch sent with every obtenerCantidad and guardarDesglose call.
        /// DatosClienteSeleccionado clears both before its lookup and refills them only when the
        /// customer row exists, so an unknown customer leaves them empty and RevisarCliente then
        /// falls back to the counter customer.
        /// </summary>
        string CodigoCliente;
        string SucursalCliente;
        /// <summary>
        /// Barcode and description of the article last found by BuscarCodigo. The manual, generic,
        /// edit and repricing paths also pass these two fields, so they carry the values of the
        /// last scanned article, not of the line being sent.
        /// </summary>
        string CodigoBarras;
        string Descripcion;
        /// <summary>
        /// Printer settings are static and shared by every open document screen.
        /// UserControl_GotFocus reloads them from the configuration, and CobrarDocumento uses them
        /// for reprinting and for the cash drawer.
        /// </summary>
        private static string _nombreImpresora = "";
        private static string _NumeroCopias = "1";
        private static string _AbrirCajon = "";
        private static string _ImpresoraCajon = "";
        /// <summary>
        /// Document values that the customer dialog and the hidden ucSeleccionaCliente instances
        /// are built from. Slots in use: 1 customer code, 2 branch, 3 preferred price list, 4
        /// seller, 5 route, 8 set to "true", 10 discount type, 11 observations, 12 to 16 the five
        /// extra fields. DatosClienteSeleccionado replaces it with a fresh array when it falls back
        /// to the counter customer. cargarClienteSeleccionado points it at
        /// App.SessionValoresDocumento.
        /// </summary>
        private string[] _SessionValoresDocumento = new string[20];
        /// <summary>
        /// Print-label flag passed to every obtenerCantidad call; Configuraciones sets it from
        /// configuration and the checkbox handler updates it.
        /// </summary>
        private bool CheckImprimir = false;
        clsCobro Cobros = new clsCobro();
        /// <summary>
        /// Name of the print format file, without extension, that btnEditarFormatoImpresion_Click
        /// opens.
        /// </summary>
        String _FormatoImpresion = "";


        /// <summary>
        /// Order matters here. The culture is set first so every Convert, Parse and format call
        /// reads numbers as es-MX, with a point as decimal separator. CargarSoloFichas needs the
        /// tab control created by InitializeComponent. Configuraciones must run before
        /// LlenarDesglose, which copies cmbTipoDescuento.Text into slot 10 and may then replace the
        /// combo text with the document's own discount type.
        /// </summary>
        public ucDocumento(string Folio, string NombreDocumento)
        {
            //Se configura el idioma para que todas las funciones sigan la misma configuracion de idioma 
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX");


            InitializeComponent();

            //Carga los botones de los articulos agrupados
            CargarSoloFichas();


            //Colocando el folio de documento dentro de la caja
            varFolioDocumento.Text = Folio;
            FolioDoc = Folio;

            //Colocando el nombre de la validacion
            varNombreValidacion.Text = DocumentoVenta.NombreValidacion();

            //Se Colocan por default 0 los dias de credito
            VarDiasCredito.Text = "0";


            // Focus is queued at Background priority so it runs once the control is loaded and
            // laid out; calling Focus directly here would run before the text box is in the
            // window.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
            new Action(() => txtBuscarArticulo.Focus()));

            Configuraciones();

            result = new DataTable();
            // With a folio, the existing lines, the document's customer and its totals are loaded.
            // Without one, the counter customer from configuration is shown, and no grid is bound
            // until the first line returns a folio.
            if (Folio != "") LlenarDesglose(out Error, Folio, NombreDocumento);
            else DatosClienteSeleccionado("", "", "");

        }


        //Boton de busqueda del articulo
        private async void BtnBuscarArticulo_Click(object sender, RoutedEventArgs e)
        {
            await BuscarCodigo();
        }

        //Funcion para buscar el codigo de barrras o la descripcion
        private async Task BuscarCodigo()
        {
            // Input may carry a quantity prefix. "3*ABC" adds 3 of ABC. "*ABC" searches ABC with
            // quantity 1 and sets calc. Text without an asterisk is searched as typed, with
            // quantity 1. Only the first two parts are read, so "3*A*B" searches A. The prefix
            // goes through int.Parse, so a prefix such as "1.5" throws.
            string codigoArticulo = txtBuscarArticulo.Text;
            int cantidad = 1;
            bool calc = false;
            clsArticulo ClsArticulo = new clsArticulo();
            if (codigoArticulo.Contains("*"))
            {
                String[] codigoData = codigoArticulo.Split(new char[] { '*' });
                if (codigoData != null && codigoData.Length > 0)
                {
                    if (!string.IsNullOrEmpty(codigoData[0]))
                    {
                        cantidad = int.Parse(codigoData[0]);
                        codigoArticulo = codigoData[1];
                    }
                    else
                    {
                        codigoArticulo = codigoData[1];
                        calc = true;
                    }
                }

            }


            // manualWay resolves the typed text to an article table. A table with columns counts
            // as found, and its first row's Codigo replaces the typed text, so a barcode or
            // description search continues with the catalog code.
            result = await ClsArticulo.manualWay(codigoArticulo, "");
            if (result.Columns.Count > 0)
            {
                //Se colocal el codigo obtenido en la busqueda del manual way
                codigoArticulo = result.Rows[0]["Codigo"].ToString();
                List<string> data = new List<string>();


                //Cargando los precios de los articulos dependiendo el cliente seleccionado
                var Precio = "PrecioVentaPieza";
                // RevisarCliente reloads the counter customer when no customer is set and returns
                // the price list shown in PrecioAsignado, which replaces the initial value of
                // Precio.
                RevisarCliente(out Error, out Precio);


                //Abrir mensaje informativo selecciona cliente
                if (Error != "")
                {
                    MessageBox.Show(Error);
                    await SeleccionarCliente();
                    return;
                }
                //Se busca el cliente con el cual se desea el precio
                ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);

                clsAccesoDatos Acceso = new clsAccesoDatos();
                // Both lookups key on the resolved catalog code, escaped by EscaparSql. Their
                // results go into the shared CodigoBarras and Descripcion fields that later add
                // paths reuse.
                CodigoBarras = Acceso.DatoTablas("SELECT CodigoBarras FROM [Tabla]Articulos WHERE Codigo='" + EscaparSql(codigoArticulo) + "'");

                Descripcion = Acceso.DatoTablas("SELECT Descripcion FROM [Tabla]Articulos WHERE Codigo ='" + EscaparSql(codigoArticulo) + "'");

                //Variables para la base de datos.
                string Estado = "Capturando";

                // The general and both historic price lists read the PrecioVentaPieza column. Any
                // other list name is used directly as a column of the article row, so it must
                // match a column returned by manualWay.
                if (Precio == "General" || Precio == "Historico" || Precio == "Historico+costo") Precio = "PrecioVentaPieza";

                // The price text is parsed with the es-MX culture set in the constructor. It is
                // then converted from the article's CodigoMoneda to MXN before it is sent as the
                // unit value.
                decimal ValorUnitario = Convert.ToDecimal(result.Rows[0][Precio].ToString());
                //Se envias el precio a convertir a la Moneda local.
                ValorUnitario = ClsArticulo.ConversionMonedas(ValorUnitario, result.Rows[0]["CodigoMoneda"].ToString(), "MXN");


                // New lines pass an empty first argument and false as the last one, while the edit
                // and repricing paths pass the row Id and true. The current folio goes in twice.
                // On a new sale it is empty, and the folio returned in data[1] is written back
                // below so the next line lands on the same document.
                data = await ClsArticulo.obtenerCantidad("",
                                                                    "Venta",
                                                                    varFolioDocumento.Text,
                                                                    "",
                                                                    varNombreValidacion.Text,
                                                                    "",
                                                                    "",
                                                                    VarDiasCredito.Text,
                                                                    "",
                                                                    App.SessionTipoMoneda,
                                                                    App.SessionTipoCambio,
                                                                    "",
                                                                    CodigoCliente,
                                                                    SucursalCliente,
                                                                    SeleccionCliente.TxtObservaciones.Text,
                                                                    "",
                                                                    "",
                                                                    "",
                                                                    SeleccionCliente.txtAdicional1.Text,
                                                                    SeleccionCliente.txtAdicional2.Text,
                                                                    SeleccionCliente.txtAdicional3.Text,
                                                                    SeleccionCliente.txtAdicional4.Text,
                                                                    SeleccionCliente.txtAdicional5.Text,
                                                                    Estado,
                                                                    "",
                                                                    SeleccionCliente.txtVendedor.Text,
                                                                    SeleccionCliente.cmbRuta.Text,
                                                                    cmbTipoDescuento.Text,
                                                                    Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked),
                                                                    Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked),
                                                                    UcArticuloGenerico.txtDescripcionAvanzada.Text,
                                                                    cantidad,
                                                                    Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked),
                                                                    PrecioAsignado.Text,
                                                                    CheckImprimir,
                                                                    CodigoBarras,
                                                                    Descripcion,
                                                                    result,
                                                                    codigoArticulo,
                                                                    0,
                                                                    false,
                                                                    "0",
                                                                    ValorUnitario,
                                                                    varFolioDocumento.Text,
                                                                    false
                                                                    ); ;

                // Slot 0 decides what happens. "" and the negative-inventory notice both keep the
                // line and reload the grid. "No hay suficientes Existencias" leaves the document
                // and the folio unchanged. Any other text leaves the screen as it was.
                //Colocar en el texto de folio de documento
                //¿Marca errores?, -> Muestra algun mensaje y resetea la caja del articulo, sino -> recalcula desglose
                if (data[0] == "") //Sin errores.
                {
                    varFolioDocumento.Text = data[1];
                    LlenarDesglose(out Error, data[1], "Venta");
                }
                else if (data[0] == "El inventario se afectó en negativo")
                {
                    // The warning is awaited first; after that the folio and grid are refreshed
                    // exactly as on success.
                    ucPopupAviso Popup = new ucPopupAviso("El inventario se afectó en negativo");
                    await MaterialDesignThemes.Wpf.DialogHost.Show(Popup, "DocumentoDialog");
                    varFolioDocumento.Text = data[1];
                    LlenarDesglose(out Error, data[1], "Venta");
                }
                //Muestra que faltan existencias.
                else if (data[0] == "No hay suficientes Existencias")
                {
                    ucPopupAviso Popup = new ucPopupAviso("No hay suficientes Existencias");
                    await MaterialDesignThemes.Wpf.DialogHost.Show(Popup, "DocumentoDialog");
                }

                // Whatever the outcome, the box keeps the resolved code, focused and fully
                // selected, so the next scan replaces it instead of appending to it.
                txtBuscarArticulo.Focus();
                txtBuscarArticulo.Text = codigoArticulo;
                txtBuscarArticulo.SelectAll();
            }
            else
            {
                // Nothing found: the box is emptied and refocused for the next scan, and no line
                // is sent.
                txtBuscarArticulo.Text = "";
                txtBuscarArticulo.Focus();
            }
        }

        /// <summary>
        /// Reads the label-print flag, counter customer and branch, print format, discount type and
        /// copy count into fields, session values and controls. ImprimirEtiqueta must be empty or
        /// text that Convert.ToBoolean accepts, such as "True" or "false"; any other text throws
        /// out of the constructor.
        /// </summary>
        private void Configuraciones()
        {
            var auxResult = Acceso.DatoTablas("SELECT Valor FROM  [Tabla]Configuraciones WHERE Dato='ImprimirEtiqueta'");

            //carga la configuracion de la base de datos para el check de imprimir etiqueta
            if (auxResult == null || auxResult == "")
            {
                CheckImprimir = false;
            }
            else
            {
                ImprimirEtiqueta_Check.IsChecked = Convert.ToBoolean(auxResult);
                CheckImprimir = Convert.ToBoolean(auxResult);
            }

            //carga la configuracion del cliente default
            App.SessionClientePredefinido = Acceso.DatoTablas("SELECT Valor FROM  [Tabla]Configuraciones WHERE Dato='ClienteMostrador'");
            txtDefaultUser.Text = App.SessionClientePredefinido;
            App.SessionSucursalPredefinida = Acceso.DatoTablas("SELECT Valor FROM  [Tabla]Configuraciones WHERE Dato='SucursalMostrador'");
            txtDefaultSucursal.Text = App.SessionSucursalPredefinida;

            clsConfiguracion Configuracion = new clsConfiguracion();
            string Formato = Configuracion.obtenerConfiguracionNoBoleana("FormatoImpresion", "Venta");
            txtFormatoImpresion.Text = Formato;
            _FormatoImpresion = txtFormatoImpresion.Text;
            // Slot 10 takes the configured discount type when there is one and that value is put
            // in the combo. Otherwise the combo's current text becomes slot 10, so the slot is set
            // either way.
            _SessionValoresDocumento[10] = Configuracion.obtenerConfiguracionNoBoleana("TipoDescuento", "");
            if (_SessionValoresDocumento[10] != "")
                cmbTipoDescuento.Text = _SessionValoresDocumento[10];
            else
                _SessionValoresDocumento[10] = cmbTipoDescuento.Text;
            String ErrorConfiguracion;
            // The copy count comes from the general configuration store, defaulting to "1", and is
            // mirrored in cmbNumeroCopias. UserControl_GotFocus reads it again each time focus
            // enters the control.
            clsAccesoDatosGeneral AccesoGeneral = new clsAccesoDatosGeneral();
            AccesoGeneral.DireccionBD = @"C:\Selvenix\PelviVan";
            AccesoGeneral.Aplicacion = "WPF";
            _NumeroCopias = AccesoGeneral.DatoConfiguracion(out ErrorConfiguracion, "CopiasDocumentos", "1");
            cmbNumeroCopias.Text = _NumeroCopias;
        }

        /// <summary>
        /// Falls back to the counter customer only when CodigoCliente is empty. Error comes back
        /// empty, and the price list is whatever PrecioAsignado shows after that step.
        /// </summary>
        private void RevisarCliente(out string Error, out string PrecioPreferente)
        {
            //Si el codigo de cliente esta vacio
            if (CodigoCliente == "") DatosClienteSeleccionado("", "", "");
            Error = "";
            PrecioPreferente = PrecioAsignado.Text;
        }

        private void btnEditarFormatoImpresion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string DireccionBD = @"C:\Selvenix\PelviVan";
                // Builds the path of the format file under the data folder's impresiones
                // subfolder, so format Ticket gives ...\impresiones\Ticket.txt, and opens it with
                // its associated program. A missing file or a failed start shows the snackbar
                // instead.
                string aux = String.Format("{0}\\impresiones\\{1}.txt", DireccionBD, _FormatoImpresion);
                System.Diagnostics.Process.Start(aux);
            }
            catch
            {
                MostrarSnackBar("No se encontro el archivo: " + _FormatoImpresion);
            }


        }

        //Carga el cliente prediterminado y sus valores
        private void CargarClientePredeterminado(out string Error)
        {
            //Guardando el cliente dafult (Mostrador) y sucursal en la session en caso de que no lleguen valores por el documento

            if ((App.SessionCodigoClienteDocumento == "0" || App.SessionCodigoClienteDocumento == "") && _SessionValoresDocumento[1] != null)
            {
                // A session customer code of "0" or empty means no customer is chosen. In that
                // case slots 1 and 2 supply the customer and branch, provided slot 1 has been set.
                App.SessionCodigoClienteDocumento = _SessionValoresDocumento[1];
                App.SessionSucursalClienteDocumento = _SessionValoresDocumento[2];
            }

            // The fields take the session values even when those are "0" or empty; the lookup
            // below runs only for a real code.
            CodigoCliente = App.SessionCodigoClienteDocumento;
            SucursalCliente = App.SessionSucursalClienteDocumento;

            //Comprobando que la varaible de seccion CodigoClienteDocumento este diferente de 0 y que no este vacia 
            if (App.SessionCodigoClienteDocumento != "0" && App.SessionCodigoClienteDocumento != "")
            {
                //Seleccionnado el cliente con todos los datos relacionados a las tablas.
                DataTable tabla = Acceso.RegistroConsultado(out Error, "SELECT * FROM [Tabla]clientes C LEFT JOIN [Tabla]clientesdireccion D ON D.CodigoCliente = C.Codigo WHERE Codigo = '" + EscaparSql(CodigoCliente) + "' AND Sucursal = '" + EscaparSql(SucursalCliente) + "' ");

                // A missing row or column throws inside this block and becomes an Error message
                // carrying the code and the exception text. With no row at all, Rows[0] fails
                // first.
                try
                {
                    ClienteSeleccionado.Text = CodigoCliente + " | " + tabla.Rows[0]["NombreEmpresa"].ToString() + " ";
                    DomicilioSeleccionado.Text = tabla.Rows[0]["Calle"].ToString() + " " + tabla.Rows[0]["NoInterior"].ToString() + " " + tabla.Rows[0]["NoExterior"].ToString();
                    PrecioAsignado.Text = tabla.Rows[0]["PrecioPreferente"].ToString();

                    ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);
                    SeleccionCliente.cmbRuta.SelectedValue = tabla.Rows[0]["CodigoRuta"].ToString(); ;
                    SeleccionCliente.cmbPrecioPreferente.SelectedValue = tabla.Rows[0]["PrecioPreferente"].ToString();


                    SeleccionCliente.txtVendedor.Text = tabla.Rows[0]["CodigoVendedor"].ToString();


                    // The dialog name is cleared only when every value above was read without an
                    // exception.
                    App.SessionNombreDialogo = "";
                    Error = "";

                }
                catch (Exception e)
                {
                    Error = "Revisa el codigo del cliente Ventas de Mostrador. 'CargarClientePredeterminado' " + CodigoCliente + " " + e.Message;
                }
            }
            else
            {
                Error = "Revisa el codigo del cliente Ventas de Mostrador. 'CargarClientePredeterminado' " + CodigoCliente + " ";
            }
        }

        //Cargar cliente seleccionado
        private async void cargarClienteSeleccionado()
        {

            // Acts only when App reports that the last dialog ended with Aceptar and was the
            // customer dialog. It is async void, and Button_Click calls it without awaiting it.
            if (App.SessionBotonDialogo == "Aceptar")
            {
                if (App.SessionNombreDialogo == "SeleccionaCliente") //Se selecciona cliente
                {
                    //Se comprueba que el precio Preferente haya cambiado
                    var precioPreferente = App.SessionValoresDocumento[3];

                    string precioAsigado = PrecioAsignado.Text;
                    // Repricing is offered only when the list changed and the grid has lines.
                    // Declining keeps the old line prices, but the new list is still applied to
                    // the document further down.
                    if (precioPreferente != precioAsigado && gridDesglose.Items.Count > 0)
                    {
                        ucPopupPregunta preguntaPrecio = new ucPopupPregunta("Se ha cambiado el precio preferente, ¿Deseas cambiar el precio de los articulos al precio asigado?");
                        await MaterialDesignThemes.Wpf.DialogHost.Show(preguntaPrecio, "DocumentoDialog");
                        if (App.SessionBotonDialogo == "Aceptar")
                        {
                            clsDocumentoVenta DocumentoVenta = new clsDocumentoVenta();
                            foreach (var row in gridDesglose.Items)
                            {

                                clsArticulo ClsArticulo = new clsArticulo();
                                // Each line's article is looked up again by code so its price can
                                // be read from the newly chosen list column. The general and
                                // historic lists map to PrecioVentaPieza, as in BuscarCodigo.
                                result = await ClsArticulo.manualWay((row as DataRowView)["CodigoArticulo"].ToString(), "");


                                string precio = (precioPreferente == "General" || precioPreferente == "Historico" || precioPreferente == "Historico+costo") ? result.Rows[0]["PrecioVentaPieza"].ToString() : result.Rows[0][precioPreferente].ToString();
                                var idDesglose = (row as System.Data.DataRowView)["Id"].ToString();
                                var codigo = (row as DataRowView)["CodigoArticulo"].ToString();
                                // The price text is split at the point and rebuilt as integer plus
                                // fraction: "12.5" gives 12 + 0.5, and "12" first becomes "12.00".
                                // A thousands separator in the integer part makes Convert.ToInt32
                                // throw.
                                if (!precio.Contains(".")) precio += ".00";
                                string[] sPrecio = precio.Replace(" ", "").Split('.');
                                float precioAux = Convert.ToInt32(sPrecio[0]);
                                precioAux += float.Parse("0." + sPrecio[1]);

                                ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);

                                List<string> documentoResult = new List<string>();


                                // Called with the row Id and true, so the existing line is
                                // rewritten with its own quantity, description and discount and
                                // the new unit price. Result blocks this handler until the call
                                // finishes.
                                documentoResult = ClsArticulo.obtenerCantidad(idDesglose,
                                                                             "Venta",
                                                                             varFolioDocumento.Text,
                                                                             "",
                                                                             varNombreValidacion.Text,
                                                                             "",
                                                                             "",
                                                                             VarDiasCredito.Text,
                                                                             "",
                                                                             App.SessionTipoMoneda,
                                                                             App.SessionTipoCambio,
                                                                             "",
                                                                             CodigoCliente,
                                                                             SucursalCliente,
                                                                             SeleccionCliente.TxtObservaciones.Text,
                                                                             "",
                                                                             "",
                                                                             "",
                                                                             SeleccionCliente.txtAdicional1.Text,
                                                                             SeleccionCliente.txtAdicional2.Text,
                                                                             SeleccionCliente.txtAdicional3.Text,
                                                                             SeleccionCliente.txtAdicional4.Text,
                                                                             SeleccionCliente.txtAdicional5.Text,
                                                                             "",
                                                                             "",
                                                                            SeleccionCliente.txtVendedor.Text,
                                                                            SeleccionCliente.cmbRuta.Text,
                                                                            cmbTipoDescuento.Text,
                                                                            Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked),
                                                                            Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked),
                                                                             (row as DataRowView)["DescripcionComplementaria"].ToString(),
                                                                             Convert.ToDecimal((row as DataRowView)["Cantidad"]),
                                                                             Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked),
                                                                              PrecioAsignado.Text,
                                                                             CheckImprimir,
                                                                             CodigoBarras,
                                                                             Descripcion,
                                                                             result,
                                                                             codigo,
                                                                             0,
                                                                             false,
                                                                            (row as DataRowView)["Descuento"].ToString(),
                                                                            Convert.ToDecimal(precioAux),
                                                                              varFolioDocumento.Text,
                                                                              true).Result;

                                // Only success and the negative-inventory notice reload the grid.
                                // Any other message for a line is not shown, and the loop goes on
                                // with the next line.
                                if (documentoResult[0] == "" || documentoResult[0] == "El inventario se afectó en negativo")
                                {
                                    varFolioDocumento.Text = documentoResult[1];

                                    LlenarDesglose(out Error, documentoResult[1], "Venta");
                                }
                            }
                        }

                    }



                    // The new list is stored back. This control's array is then pointed at the
                    // session array, so from here both names refer to the same 20 slots, and
                    // DatosClienteSeleccionado reloads the customer from slots 1 to 3.
                    App.SessionValoresDocumento[3] = precioPreferente;

                    _SessionValoresDocumento = App.SessionValoresDocumento;
                    //Cargando y llenando el combo box de clientes
                    DatosClienteSeleccionado(_SessionValoresDocumento[1], _SessionValoresDocumento[2], _SessionValoresDocumento[3]);

                    //Guardar el desglose.

                    if (varFolioDocumento.Text != "")
                    {
                        // With a folio, the header is saved in "Guardar" mode, so the document
                        // stores the new customer, branch, price list and dialog values at once.
                        // Without a folio, the choice waits for the first line to create the
                        // document.
                        clsDocumentoVenta DocVenta = new clsDocumentoVenta();

                        //Devuelve los valores de las configuraciones.
                        ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);

                        //Variables para la base de datos.
                        string Estado = "Capturando";
                        DocVenta.guardarDesglose(out Error,
                                                    "",
                                                    "Venta",
                                                    varFolioDocumento.Text,
                                                    VarFolioAleatorio.Text,
                                                    varNombreValidacion.Text,
                                                    "",
                                                    "",
                                                    VarDiasCredito.Text,
                                                    "",
                                                    App.SessionTipoMoneda,
                                                    App.SessionTipoCambio,
                                                    "",
                                                    CodigoCliente,
                                                    SucursalCliente,
                                                    SeleccionCliente.TxtObservaciones.Text,
                                                    "",
                                                    "",
                                                    "",
                                                    SeleccionCliente.txtAdicional1.Text,
                                                    SeleccionCliente.txtAdicional2.Text,
                                                    SeleccionCliente.txtAdicional3.Text,
                                                    SeleccionCliente.txtAdicional4.Text,
                                                    SeleccionCliente.txtAdicional5.Text,
                                                    Estado,
                                                    "",
                                                    SeleccionCliente.txtVendedor.Text,
                                                    SeleccionCliente.cmbRuta.Text,
                                                    cmbTipoDescuento.Text,
                                                    Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked),
                                                    Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked),
                                                    "",
                                                    0M,
                                                    Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked),
                                                    PrecioAsignado.Text,
                                                    null,
                                                    "",
                                                    0,
                                                    false,
                                                    "0",
                                                    0M, "","Guardar"
                                                    );
                    }
                }
                else if(App.SessionNombreDialogo == "CalculadorachipBotonArticulo")
                {
                }
                
            }

        }

        //Carga el cliente seleccionado
        private void DatosClienteSeleccionado(string cCodigo, string cSucursal, string cPrecioPreferente)
        {
            //Si el codigo del cliente es nuloo en blanco, usar el Mostrador como cliente por defecto
            if (cCodigo == "")
            {
                // An empty code selects the counter customer and branch from configuration and
                // discards the previous document values by starting a fresh 20-slot array. The
                // branch argument is ignored in that case.
                cCodigo = Acceso.DatoTablas("SELECT Valor FROM  [Tabla]Configuraciones WHERE Dato='ClienteMostrador'");
                cSucursal = Acceso.DatoTablas("SELECT Valor FROM  [Tabla]Configuraciones WHERE Dato='SucursalMostrador'");
                _SessionValoresDocumento = new string [20];
            }

            // One joined row supplies the customer's name, street and numbers, preferred price
            // list and credit days; the row has to match both code and branch.
            DataTable tabla = Acceso.RegistroConsultado(out Error, "SELECT * FROM [Tabla]clientes C LEFT JOIN [Tabla]clientesdireccion D ON D.CodigoCliente = C.Codigo WHERE Codigo = '" + EscaparSql(cCodigo) + "' AND Sucursal = '" + EscaparSql(cSucursal) + "' ");

            // Cleared before the lookup, so a missing customer leaves the document with no code,
            // and RevisarCliente falls back to the counter customer on the next scan.
            CodigoCliente = "";
            SucursalCliente = "";
            // Any exception in this block, such as a column missing from the joined row, is
            // swallowed and leaves the fields as far as they got.
            try
            {
                if (tabla.Rows.Count == 0)
                    MessageBox.Show(@"No se encontraron los datos del cliente especificado. " + cCodigo);
                else
                {
                    CodigoCliente = cCodigo;
                    SucursalCliente = cSucursal;
                    ClienteSeleccionado.Text = CodigoCliente+" | " +tabla.Rows[0]["NombreEmpresa"].ToString() + " ";
                    DomicilioSeleccionado.Text = tabla.Rows[0]["Calle"].ToString() + " " + tabla.Rows[0]["NoInterior"].ToString() + " " + tabla.Rows[0]["NoExterior"].ToString();

                    // A price list passed in wins over the customer's stored PrecioPreferente.
                    // LlenarDesglose and cargarClienteSeleccionado pass one, so a saved document
                    // keeps its own list even after the customer's default changes. The counter
                    // fallback passes none and takes the stored one.
                    if (cPrecioPreferente == "") PrecioAsignado.Text = tabla.Rows[0]["PrecioPreferente"].ToString(); else PrecioAsignado.Text = cPrecioPreferente;


                    // Slots 1 to 3 and 8 are refreshed from what was just loaded, so the next
                    // ucSeleccionaCliente built from the array starts with this customer.
                    _SessionValoresDocumento[1] = CodigoCliente;
                    _SessionValoresDocumento[2] = SucursalCliente;
                    _SessionValoresDocumento[3] = PrecioAsignado.Text;
                    _SessionValoresDocumento[8] = "true";


                    VarDiasCredito.Text = tabla.Rows[0]["DiasCredito"].ToString();

                }
            }
            catch { }
        }

        //Inicializar los valores de Cliente y Sucursal
        private void InicializarValoresDeCliente()
        {
            // Ponemos en valor 0 para indicar que no hay ningun cliente seleccionado
            App.SessionCodigoClienteDocumento = "0";
            App.SessionSucursalClienteDocumento = "";
            App.SessionPrecioClienteDocumento = "";
            // The screen shows "0" as the customer text, matching the session's marker for no
            // customer selected.
            ClienteSeleccionado.Text = App.SessionCodigoClienteDocumento;
            DomicilioSeleccionado.Text = App.SessionSucursalClienteDocumento;
            PrecioAsignado.Text = App.SessionPrecioClienteDocumento;
        }


        //Llenando el desglose con los datos de Documento Venta
        private void LlenarDesglose(out string Error, string Folio, string NombreDocumento)
        {
            // Error is the out parameter here. Each query below writes into it, so the header
            // query's message replaces the lines query's message before the check further down.
            Error = "";
            if (Folio != "")
            {
                
                try

                {
                    // The DecimalesCantidad setting for sales sets the decimals of every numeric
                    // column. With "2", FORMAT(Cantidad,'N2') turns 1234.5 into text such as
                    // "1,234.50". The grid therefore holds formatted strings, and code reading its
                    // cells parses them back.
                    string decimalesCantidad= EscaparSql(Acceso.DatoConfiguracion("DecimalesCantidad", "", "Referencia = 'Venta'"));
                    Tabla = Documentos.SeleccionarDes(out Error, "Id, CodigoArticulo, Descripcion, DescripcionComplementaria, FORMAT(Cantidad,'N"+ decimalesCantidad + "') AS Cantidad,FORMAT(ValorUnitario, 'N" + decimalesCantidad + "') AS ValorUnitario , FORMAT(Descuento,'N" + decimalesCantidad + "') AS  Descuento, FORMAT(Total,'N" + decimalesCantidad + "') AS  Total", "DesgloseVenta", " FolioDocumento = '" + EscaparSql(Folio) + "'");

                    // A folio with no header row throws at Rows[0], and the catch then leaves
                    // Tabla null and reports the error.
                    DataTable Datos = Acceso.RegistroConsultado(out Error, "SELECT * FROM [Tabla]documentoventa WHERE Folio = '" + EscaparSql(Folio) + "'");
                    // The document header restores customer, branch, price list, seller, route,
                    // observations and extra fields into their slots. The combo follows the stored
                    // discount type only when one was saved.
                    _SessionValoresDocumento[1] = Datos.Rows[0]["ReceptorFacturacion"].ToString();
                    _SessionValoresDocumento[2] = Datos.Rows[0]["SucursalFacturacion"].ToString();
                    _SessionValoresDocumento[3] = Datos.Rows[0]["PrecioPreferente"].ToString();
                    _SessionValoresDocumento[4] = Datos.Rows[0]["Vendedor"].ToString();
                    _SessionValoresDocumento[5] = Datos.Rows[0]["Ruta"].ToString();
                    _SessionValoresDocumento[8] = "true";
                    _SessionValoresDocumento[10] = cmbTipoDescuento.Text;
                    if (Datos.Rows[0]["TipoDescuento"].ToString() != "")
                        cmbTipoDescuento.Text = Datos.Rows[0]["TipoDescuento"].ToString();
                    _SessionValoresDocumento[11] = Datos.Rows[0]["Observaciones"].ToString();
                    _SessionValoresDocumento[12] = Datos.Rows[0]["Adicional1"].ToString();
                    _SessionValoresDocumento[13] = Datos.Rows[0]["Adicional2"].ToString();
                    _SessionValoresDocumento[14] = Datos.Rows[0]["Adicional3"].ToString();
                    _SessionValoresDocumento[15] = Datos.Rows[0]["Adicional4"].ToString();
                    _SessionValoresDocumento[16] = Datos.Rows[0]["Adicional5"].ToString();

                    // The customer is reloaded with the document's own price list, so the list
                    // shown is the one saved with the document.
                    DatosClienteSeleccionado(_SessionValoresDocumento[1], 
                        _SessionValoresDocumento[2],
                        _SessionValoresDocumento[3]);
                }

                catch (Exception Ex)
                {
                    Tabla = null;
                    Error = Ex.Message;
                }

                // On any error the prefix is added, and the grid and totals are left as they were
                // rather than cleared.
                if (Error != "")
                {
                    Error = "No existe el Folio de documento para cargar lista de articulos. 'LlenarDesglose'" + Error;
                }
                else
                {
                    try
                    {
                        // Font family and size come from configuration, with 18 when the size is
                        // empty. Both share one try, so a failure building the font family also
                        // skips the size, and any failure keeps the current font.
                        string style = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato='EstiloFuente'");
                        gridDesglose.FontFamily = new FontFamily(style);
                        string size = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato='TamañoFuente'");
                        if (size == "")
                            size = "18";
                        double fontsize = double.Parse(size);
                        gridDesglose.FontSize = fontsize;
                    }
                    catch
                    {

                    }
                    // Binding the fresh DataView replaces the grid contents. The totals are then
                    // reread from the document header, not summed from the grid.
                    gridDesglose.ItemsSource = Tabla.DefaultView;
                    ActualizarTotales();
                }


            }
            else Error = "No existe el Folio de documento para cargar lista de articulos. 'LlenarDesglose'";
        }

        //Actualizando los totales de impresion.
        private void ActualizarTotales()
        {
            // Totals come from the stored document header for the current folio, and the article
            // count from its own query. Amounts are shown with two decimals, so 1234.5 appears as
            // "1234.50".
            var model = new clsWpfModelo();
            DataTable documento = new DataTable();
            documento = model.obtenerDocumento("venta", varFolioDocumento.Text);
            var cantidad = model.obtenerCantidadArticuloPorDocumento("venta", varFolioDocumento.Text);
            if (documento.Rows.Count > 0)
            {
                TotalTxt.Text = string.Format("{0:0.00}", Convert.ToDouble(documento.Rows[0]["Total"].ToString()));
                SubtotalTxt.Text = string.Format("{0:0.00}", Convert.ToDouble(documento.Rows[0]["Importe"].ToString()));
                DescuentoTxt.Text = string.Format("{0:0.00}", Convert.ToDouble(documento.Rows[0]["DescuentoIndividual"].ToString()));
                numeroArticulosTxt.Text = cantidad;
                // FolioAleatorio is copied only while the box is empty, so the first value loaded
                // for the screen stays there; CobrarDocumento passes it to guardarDesglose.
                if (VarFolioAleatorio.Text == "")
                    VarFolioAleatorio.Text = documento.Rows[0]["FolioAleatorio"].ToString();
            }

            else
            {
                // With no header row for the folio, zero amounts are shown and the article count
                // is left unchanged.
                TotalTxt.Text = " 0.00";
                SubtotalTxt.Text = " 0.00";
                DescuentoTxt.Text = " 0.00";
            }
        }

        //Combo de desgloe de precio

        //Cargar opciones desglosar
        private void CargarOpcionesDesglosar(object sender, RoutedEventArgs e)
        {
            // Offers the empty option plus Desglosar and Aumentar and preselects the stored
            // DesglosarPrecio value for sales. A stored value outside these three leaves nothing
            // selected.
            List<string> itemsList = new List<string>();
            itemsList.Add("");
            itemsList.Add("Desglosar");
            itemsList.Add("Aumentar");

            ComboBox comboBox = sender as ComboBox;
            comboBox.ItemsSource = itemsList;
            ConfiguracionDesglosar = ConfiguracionController.obtenerConfiguracionNoBoleana("DesglosarPrecio", "Venta");
            comboBox.SelectedItem = ConfiguracionDesglosar;
        }

        //Al seleccionar opcion desglosar
        private void AlSeleccionarOpcionDesglosar(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            // Each selection change is written straight to the DesglosarPrecio setting.
            // SelectedValue is read without a null check, so this expects a selected item.
            var respuestaActualizacion = ConfiguracionController.actualizarConfiguracionNoBoleana(comboBox.SelectedValue.ToString(), "DesglosarPrecio", "Venta");
        }

        //Cambiando el modo de captura
        private void cmbModoCaptura_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected item's Content is compared as text. "Lector de codigos" shows the scan
            // button and hides the manual price panel, "Captura Manual" does the reverse, and any
            // other content changes nothing.
            var item = (sender as ComboBox).SelectedItem as ComboBoxItem;
            string modo = item.Content as string;

            if (modo == "Lector de codigos")
            {
                staPrecios.Visibility = Visibility.Hidden;
                btnAgregarArticuloManual.Visibility = Visibility.Hidden;
                txtBuscarArticuloManual.Visibility = Visibility.Hidden;
                btnBuscarArticulo.Visibility = Visibility.Visible;
            }
            else if (modo == "Captura Manual")
            {
                staPrecios.Visibility = Visibility.Visible;
                btnAgregarArticuloManual.Visibility = Visibility.Visible;
                txtBuscarArticuloManual.Visibility = Visibility.Visible;
                btnBuscarArticulo.Visibility = Visibility.Hidden;
            }

        }

        //Checkbox para imprimir etiqueta
        private void CheckBox_ImprimirEtiqueta(object sender, System.EventArgs e)
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            // CheckImprimir feeds every later obtenerCantidad call at once, and the choice is
            // saved for the current user under the reference Desglose.
            CheckImprimir = Convert.ToBoolean(ImprimirEtiqueta_Check.IsChecked);

            //Se guarda la configuracion de imprimiretiqueta
            Acceso.GuardarenUsuarioyReferenciaConfiguraciones("ImprimirEtiqueta", Convert.ToString(ImprimirEtiqueta_Check.IsChecked), "", App.SessionUsuario, "Desglose");
        }

        //Checkbox para mostrar clasificaciones
        private void CheckBox_MostrarClasificaciones(object sender, System.EventArgs e)
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            // Only the setting is saved. The classification tabs are built by CargarSoloFichas,
            // which runs from the constructor, so a change shows when a new ucDocumento is
            // created.
            Boolean MostrarClasificaciones = Convert.ToBoolean(MostrarClasificaciones_Check.IsChecked);



            //Se guarda la configuracion de las clasificaciones
            Acceso.GuardarenUsuarioyReferenciaConfiguraciones("MostrarClasificaciones", Convert.ToString(MostrarClasificaciones_Check.IsChecked), "", App.SessionUsuario, "");
        }

        private void colDerecha_Loaded(object sender, RoutedEventArgs e)
        {
            // Measured once at load: the tab control is capped at the right column's width and at
            // the combined height of two rows. Later resizes do not update these caps here.
            tabGruposArticulos.MaxWidth = colDerecha.ActualWidth;
            tabGruposArticulos.MaxHeight = fil1.ActualHeight + fil2.ActualHeight;
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches on the clicked button's Name, so the button names must match these
            // strings exactly.
            string NombreControl = (sender as Button).Name;
            if (NombreControl == "btnGuardar")
            {
                string ErrorResultante = "";
                if (varFolioDocumento.Text != "")
                {

                    // Saving through this button goes through the full charge with printing, the
                    // same path as F8.
                    await CobrarDocumento();
                }
                else ErrorResultante = "No hay un documento activo para imprimir";
                if (ErrorResultante != "")
                {
                    ucPopupAviso Popup = new ucPopupAviso(ErrorResultante);
                    await MaterialDesignThemes.Wpf.DialogHost.Show(Popup, "DocumentoDialog");
                }
            }
            else if (NombreControl == "btnCliente")
            {
                // The customer dialog works on _SessionValoresDocumento. After it closes,
                // cargarClienteSeleccionado applies the choice without being awaited.
                ucSeleccionaCliente Popup = new ucSeleccionaCliente(_SessionValoresDocumento);
                await MaterialDesignThemes.Wpf.DialogHostEx.ShowDialog(this, Popup);
                cargarClienteSeleccionado();
            }
            else if (NombreControl == "btnExportar")
            {
                // Exports the table from the last successful LlenarDesglose; after a failed load
                // that table is null.
                ExportarDesgloseExcel(Tabla);
            }
        }

        private async Task SeleccionarCliente()
        {
            // Only opens the customer dialog. It does not apply the result the way Button_Click
            // does through cargarClienteSeleccionado.
            ucSeleccionaCliente Popup = new ucSeleccionaCliente(_SessionValoresDocumento);
            await MaterialDesignThemes.Wpf.DialogHost.Show(Popup, "DocumentoDialog");
        }

        //Exportar destalogrado a excel
        public void ExportarDesgloseExcel(DataTable Desglose)
        {

            // Uses Excel through COM interop. Headers go in row 1 and each data row goes one row
            // lower, so the first table row (rowIndex 1) lands in Excel row 2. AutoFit runs after
            // every row, and the workbook is left open and visible for the user to save.
            if (Desglose.Rows.Count > 0)
            {
                Microsoft.Office.Interop.Excel.Application excel = new Microsoft.Office.Interop.Excel.Application();
                excel.Application.Workbooks.Add(true);
                int colIndex = 0;

                foreach (DataColumn dc in Desglose.Columns)
                {
                    colIndex++;  // Se excel las columnas comienzan en 1
                    excel.Cells[1, colIndex] = dc.ColumnName;
                }
                int rowIndex = 0;
                foreach (DataRow row in Desglose.Rows)
                {
                    rowIndex++; // Se the rows in excel start with 1, and the first one is just the headers
                    colIndex = 0;
                    foreach (DataColumn col in Desglose.Columns)
                    {
                        colIndex++;  // Se excel las columnas comienzan en 1
                        excel.Cells[rowIndex + 1, colIndex] = row[col.ColumnName];
                    }
                    excel.Columns.AutoFit();
                }
                excel.Visible = true;
            }
            else
            {
                MessageBox.Show("No hay elementos en la Venta para Exportar.");
            }

        }

        //Eventos para la captura del lector de codigo
        private void DialogHost_DialogClosing(object sender, DialogClosingEventArgs eventArgs)
        {
            //Eventos para enfocar en el textBox.
            txtBuscarArticulo.Focus(); //Establece el enfoque en el cuadro de texto.
            txtBuscarArticulo.SelectAll(); //Selecciona todo el texto del cuadro de texto.
        }

        private void CargarSoloFichas()
        {
            // Classification tabs are added only when MostrarClasificaciones reads "True" or
            // "true". Each tab starts empty and gets its buttons the first time it is selected.
            var model = new clsWpfModelo();
            string MostrarClasificaciones = Acceso.DatoConfiguracion("MostrarClasificaciones");
            if (MostrarClasificaciones == "True" || MostrarClasificaciones == "true")
            {
                string[] Data;
                model.ListarClasificaciones(out Error, out Data);
                for (int x = 0; x < Data.Length; x++)
                {
                    AgregaSoloFicha(Data[x]);
                }
            }
        }

        private void AgregaSoloFicha(string TituloFicha)
        {
            // Content null marks the tab as not yet loaded for
            // tabGruposArticulos_SelectionChanged.
            TabItem NuevaFicha = new TabItem
            {
                Header = TituloFicha,
                Content = null
            };
            tabGruposArticulos.Items.Add(NuevaFicha);
        }

        //Cargar contenido de fichas
        private void tabGruposArticulos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Loads buttons lazily. The first time a tab is selected, its header text builds a
            // ucBotonesArticulos whose left and right click events are wired here; later
            // selections reuse that content.
            if (((sender as TabControl).SelectedItem as TabItem).Content == null)
            {
                var auxHeader = ((sender as TabControl).SelectedItem as TabItem).Header;
                var header = auxHeader as string;
                ucBotonesArticulos BotonesArticulos = new ucBotonesArticulos(header);
                BotonesArticulos.eveBotonArticulo_Click += chipBotonArticulo_Click;
                BotonesArticulos.eveBotonDerechoArticulo_Click += chipBotonArticulo_MouseRightButtonDown;
                ((sender as TabControl).SelectedItem as TabItem).Content = BotonesArticulos;
            }
        }

        //generar popup de calculadora
        private void chipBotonArticulo_MouseRightButtonDown(object sender, RoutedEventArgs e)
        {
            // The dialog name is set before opening, so code checking App.SessionNombreDialogo can
            // tell the calculator from the customer dialog. Show is not awaited, so the panel
            // collapses right after the calculator opens unless the toggle keeps it expanded.
            App.SessionNombreDialogo = "CalculadorachipBotonArticulo";
            ucCalculadora Calculadora = new ucCalculadora(App.SessionCodigoArticulo);
            DialogHost.Show(Calculadora, "DocumentoDialog");
            if (tglMostrarBotonesArticulos.IsChecked == false) expBotonesArticulos.IsExpanded = false;
        }

        private void tglMostrarBotonesArticulos_Click(object sender, RoutedEventArgs e)
        {
            // Checking the toggle expands the panel. Unchecking does not collapse it; that happens
            // on the next article click.
            if (tglMostrarBotonesArticulos.IsChecked == true) expBotonesArticulos.IsExpanded = true;
        }


        //Metodos de api para generar documento
        private async void buscarManual()
        {
            // Enter in the manual code box resolves the article and puts its catalog code back in
            // the box. It then fills txtPrecio with the final price for the customer's preferred
            // price list and moves focus to quantity. An article that is not found returns early
            // and leaves result as the table without columns, which AgregarManual still sends.
            clsArticulo ClsArticulo = new clsArticulo();
            ArticulosModel ArticuloModelo = new ArticulosModel();
            result = await ClsArticulo.manualWay(txtBuscarArticuloManual.Text, "");
            if (result.Columns.Count == 0) return;
            clsCliente Cliente = new clsCliente();
            txtBuscarArticuloManual.Text = result.Rows[0]["Codigo"].ToString();
            txtPrecio.Text = ArticuloModelo.obtenerPrecioFinal(result, Cliente.getPrecioPreferente(CodigoCliente), CodigoCliente).ToString();
            txtCantidad.Focus();
        }

        private void AgregarManual(object sender, RoutedEventArgs e)
        {

            // Empty quantity or price is taken as zero. Each value gets ".00" when it has no point
            // and is split into integer and fraction, so "2" becomes 2.00 and "1.25" becomes 1 +
            // 0.25. A comma in the integer part makes Convert.ToInt32 throw.
            if (txtCantidad.Text == "") txtCantidad.Text = "0";
            if (txtPrecio.Text == "") txtPrecio.Text = "0";

            if (txtCantidad.Text.Contains(".") == false)
            {
                txtCantidad.Text += ".00";
            }
            if (txtPrecio.Text.Contains(".") == false)
            {
                txtPrecio.Text += ".00";
            }
            String[] sCantidad = txtCantidad.Text.Replace(" ", "").Split('.');
            String[] sPrecio = txtPrecio.Text.Replace(" ", "").Split('.');

            decimal Cantidad = Convert.ToInt32(sCantidad[0]);
            Cantidad += Convert.ToDecimal("0." + sCantidad[1]);

            decimal Precio = Convert.ToInt32(sPrecio[0]);
            Precio += Convert.ToDecimal("0." + sPrecio[1]);

            // The code is whatever the box holds, so adding without a prior Enter sends the typed
            // text together with the previous lookup's table.
            var codigo = txtBuscarArticuloManual.Text;
            var descuento = txtDescuento.Text == "" ? "0" : txtDescuento.Text;

            string Precios = "PrecioVentaPieza";
            ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);
            if (SeleccionCliente.cmbPrecioPreferente.Text.Contains("Precio")) Precios = SeleccionCliente.cmbPrecioPreferente.Text;

            List<string> data = new List<string>();
            clsArticulo ClsArticulo = new clsArticulo();
            if (Precios == "General") Precios = "PrecioVentaPieza";
            // Adds a new line with the typed quantity, discount and unit price, and Result waits
            // synchronously for it. Only an empty message refreshes the grid. Any other message,
            // including the negative-inventory notice, is not shown, and the fields are reset
            // either way.
            data = ClsArticulo.obtenerCantidad("",
                                                "Venta",
                                                varFolioDocumento.Text,
                                                "",
                                                varNombreValidacion.Text,
                                                "",
                                                "",
                                                VarDiasCredito.Text,
                                                "",
                                                App.SessionTipoMoneda,
                                                App.SessionTipoCambio,
                                                "",
                                                CodigoCliente,
                                                SucursalCliente,
                                                SeleccionCliente.TxtObservaciones.Text,
                                                "",
                                                "",
                                                "",
                                                SeleccionCliente.txtAdicional1.Text,
                                                SeleccionCliente.txtAdicional2.Text,
                                                SeleccionCliente.txtAdicional3.Text,
                                                SeleccionCliente.txtAdicional4.Text,
                                                SeleccionCliente.txtAdicional5.Text,
                                                "",
                                                "",
                                                SeleccionCliente.txtVendedor.Text,
                                                SeleccionCliente.cmbRuta.Text,
                                                cmbTipoDescuento.Text,
                                                Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked),
                                                Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked),
                                                UcArticuloGenerico.txtDescripcionAvanzada.Text,
                                                Cantidad,
                                                Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked),
                                                PrecioAsignado.Text,
                                                CheckImprimir,
                                                CodigoBarras,
                                                Descripcion,
                                                result,
                                                codigo, 0,
                                                false, descuento, Precio,
                                                varFolioDocumento.Text,
                                              false
                                                ).Result; ;

            //Colocar en el texto de folio de documento
            //¿Marca errores?, -> Muestra algun mensaje y resetea la caja del articulo, sino -> recalcula desglose
            if (data[0] == "") //Sin errores.
            {
                varFolioDocumento.Text = data[1];
                LlenarDesglose(out Error, data[1], "Venta");
            }
            resetCamposManual();
        }

        private async void chipBotonArticulo_Click(object sender, RoutedEventArgs e)
        {
            // The sender is the article code string raised by the button. The panel collapses
            // unless the toggle keeps it open.
            if (tglMostrarBotonesArticulos.IsChecked == false) expBotonesArticulos.IsExpanded = false;
            //Cargando los precios de los articulos dependiendo el cliente seleccionado
            var Precio = "PrecioVentaPieza";
            RevisarCliente(out Error, out Precio);
            int cantidad = 1;
            bool calc = false;
            string codigoArticulo = (sender as string);

            clsArticulo ClsArticulo = new clsArticulo();
            // No column check follows, so the code from the button is expected to resolve. The
            // first row supplies the catalog code, the description and the price.
            result = await ClsArticulo.manualWay(codigoArticulo, "");


            //Se colocal el codigo obtenido en la busqueda del manual way
            codigoArticulo = result.Rows[0]["Codigo"].ToString();

            //Se busca el cliente con el cual se desea el precio
            ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);
            // The hidden dialog's price combo overrides the list when its text contains "Precio",
            // and only General maps to PrecioVentaPieza. Unlike BuscarCodigo, the price is taken
            // straight from the article row without currency conversion.
            if (SeleccionCliente.cmbPrecioPreferente.Text.Contains("Precio")) Precio = SeleccionCliente.cmbPrecioPreferente.Text;
            if (Precio == "General") Precio = "PrecioVentaPieza";

            List<string> data = new List<string>();

            // Quantity is fixed at 1 per click, and the description comes from the article row
            // instead of the Descripcion field.
            data = await ClsArticulo.obtenerCantidad("",
                                                                "Venta",
                                                                varFolioDocumento.Text,
                                                                "",
                                                                varNombreValidacion.Text,
                                                                "",
                                                                "",
                                                                VarDiasCredito.Text,
                                                                "",
                                                                App.SessionTipoMoneda,
                                                                App.SessionTipoCambio,
                                                                "",
                                                                CodigoCliente,
                                                                SucursalCliente,
                                                                SeleccionCliente.TxtObservaciones.Text,
                                                                "",
                                                                "",
                                                                "",
                                                                SeleccionCliente.txtAdicional1.Text,
                                                                SeleccionCliente.txtAdicional2.Text,
                                                                SeleccionCliente.txtAdicional3.Text,
                                                                SeleccionCliente.txtAdicional4.Text,
                                                                SeleccionCliente.txtAdicional5.Text,
                                                                "",
                                                                "",
                                                                SeleccionCliente.txtVendedor.Text,
                                                                SeleccionCliente.cmbRuta.Text,
                                                                cmbTipoDescuento.Text,
                                                                Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked),
                                                                Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked),
                                                                UcArticuloGenerico.txtDescripcionAvanzada.Text,
                                                                cantidad,
                                                                Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked),
                                                                PrecioAsignado.Text,
                                                                CheckImprimir,
                                                                CodigoBarras,
                                                                result.Rows[0]["Descripcion"].ToString(),
                                                                result,
                                                                codigoArticulo,
                                                                0,
                                                                false,
                                                                "0",
                                                                Convert.ToDecimal(result.Rows[0][Precio].ToString()),
                                                                varFolioDocumento.Text,
                                                                false
                                                                ); ;

            //Colocar en el texto de folio de documento
            //¿Marca errores?, -> Muestra algun mensaje y resetea la caja del articulo, sino -> recalcula desglose
            if (data[0] == "") //Sin errores.
            {
                varFolioDocumento.Text = data[1];

                LlenarDesglose(out Error, data[1], "Venta");
            }
            else if (data[0] == "El inventario se afectó en negativo")
            {
                ucPopupAviso Popup = new ucPopupAviso("El inventario se afectó en negativo");
                await MaterialDesignThemes.Wpf.DialogHost.Show(Popup, "DocumentoDialog");


                //Colocar en el texto de folio de documento
                varFolioDocumento.Text = data[1];

                LlenarDesglose(out Error, data[1], "Venta");
            }
            //Muestra que faltan existencias.
            else if (data[0] == "No hay suficientes Existencias")
            {
                ucPopupAviso Popup = new ucPopupAviso("No hay suficientes Existencias");
                await MaterialDesignThemes.Wpf.DialogHost.Show(Popup, "DocumentoDialog");
            }
            // Focus returns to the scan box whatever the outcome, so scanning can continue after a
            // button click.
            txtBuscarArticulo.Focus();
        }

        private void resetCamposManual()
        {
            // Clears the four manual fields and returns focus to the code box for the next
            // article.
            txtBuscarArticuloManual.Text = "";
            txtCantidad.Text = "";
            txtPrecio.Text = "";
            txtDescuento.Text = "";
            txtBuscarArticuloManual.Focus();
        }

        private void txtBuscarArticuloManual_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the lookup and is marked handled so it goes no further. buscarManual is
            // async void and is not awaited.
            if (e.Key == Key.Return)
            {
                buscarManual();
                e.Handled = true;
            }
        }

        private void txtPrecio_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter in the price box adds the line using the current manual fields.
            if (e.Key == Key.Return)
            {
                AgregarManual(sender, e);
            }
        }

        private async void btnDescuentoGeneral_Click(object sender, RoutedEventArgs e)
        {
            // The discount is read from a static getter on ucDescuentoGeneral after the dialog
            // closes, and empty means none was entered. Convert.ToInt32 takes whole numbers only,
            // so "10" works and "10.5" throws.
            ucDescuentoGeneral PopDescuentoGeneral = new ucDescuentoGeneral();
            await MaterialDesignThemes.Wpf.DialogHost.Show(PopDescuentoGeneral, "DocumentoDialog");
            var descuentoGeneral = ucDescuentoGeneral.getDescuentoGeneral();
            if (descuentoGeneral != "") actualizarDescuentoGeneral(Convert.ToInt32(descuentoGeneral));

        }

        private void actualizarDescuentoGeneral(int descuentoGeneral)
        {
            List<string> data = new List<string>();
            clsDocumentoVenta DocumentoVenta = new clsDocumentoVenta();

            // The grid's bound table, with its formatted text columns, is sent together with the
            // discount. After resetDesglose ItemsSource is null and there is nothing to discount.
            var view = gridDesglose.ItemsSource as DataView;
            if (view == null) return;
            var tableDocumento = view.Table;
            // The general discount is applied with App.SessionCodigoCliente rather than the
            // CodigoCliente field, and the grid is then reloaded from the database.
            data = DocumentoVenta.actualizarDatosDeDesglose(tableDocumento, varFolioDocumento.Text, App.SessionCodigoCliente, descuentoGeneral);
            LlenarDesglose(out Error, varFolioDocumento.Text, "venta");
        }

        private async void agregarArticuloGenerico(object sender, RoutedEventArgs e)
        {
            List<string> data = new List<string>();
            clsDocumentoVenta DocumentoVenta = new clsDocumentoVenta();
            // The dialog returns description, quantity, price and discount in that order; an empty
            // list means nothing was entered.
            ucArticuloGenerico articuloGenerico = new ucArticuloGenerico();
            await MaterialDesignThemes.Wpf.DialogHost.Show(articuloGenerico, "DocumentoDialog");
            data = articuloGenerico.obtenerArticulo();
            if (data.Count != 0)
            {
                clsArticulo ClsArticulo = new clsArticulo();
                // The generic line is stored under the article that manualWay returns for the code
                // "/". Its catalog code goes into the line, while the description comes from the
                // dialog.
                result = await ClsArticulo.manualWay("/", "");
                if (!data[1].ToString().Contains("."))
                {
                    data[1] = data[1] + ".00";
                }
                if (!data[2].ToString().Contains("."))
                {
                    data[2] = data[2] + ".00";
                }
                String[] sCantidad = data[1].ToString().Replace(" ", "").Split('.');
                String[] sPrecio = data[2].ToString().Replace(" ", "").Split('.');

                // Quantity and price are rebuilt from integer and fraction parts. Only the price
                // accepts an empty integer part, so ".5" gives 0.5; an empty integer part in the
                // quantity makes Convert.ToInt32 throw.
                decimal Cantidad = Convert.ToInt32(sCantidad[0]);
                Cantidad += Convert.ToDecimal("0." + sCantidad[1]);

                float precio = sPrecio[0] != "" ? Convert.ToInt32(sPrecio[0]) : 0;
                precio += float.Parse("0." + sPrecio[1]);
                var codigo = result.Rows[0]["Codigo"].ToString();
                var descripcionComplementaria = data[0];
                var descuento = data[3] == "" ? "0" : data[3];
                ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);



                List<string> documentoResult = new List<string>();
                documentoResult = await ClsArticulo.obtenerCantidad("",
                                                             "Venta",
                                                               varFolioDocumento.Text,
                                                               "",
                                                               varNombreValidacion.Text,
                                                               "",
                                                               "",
                                                                VarDiasCredito.Text,
                                                               "",
                                                               App.SessionTipoMoneda,
                                                               App.SessionTipoCambio,
                                                               "",
                                                               CodigoCliente,
                                                               SucursalCliente,
                                                              SeleccionCliente.TxtObservaciones.Text,
                                                               "",
                                                              "",
                                                                "",
                                                              SeleccionCliente.txtAdicional1.Text,
                                                              SeleccionCliente.txtAdicional2.Text,
                                                              SeleccionCliente.txtAdicional3.Text,
                                                              SeleccionCliente.txtAdicional4.Text,
                                                              SeleccionCliente.txtAdicional5.Text,
                                                                "",
                                                                "",
                                                              SeleccionCliente.txtVendedor.Text,
                                                              SeleccionCliente.cmbRuta.Text,
                                                              cmbTipoDescuento.Text,
                                                              Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked),
                                                              Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked),
                                                                descripcionComplementaria,
                                                                Cantidad,
                                                                Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked),
                                                                 PrecioAsignado.Text,
                                                              CheckImprimir,
                                                              CodigoBarras,
                                                              Descripcion,
                                                              result,
                                                              codigo,
                                                              0,
                                                              false,
                                                              descuento, Convert.ToDecimal(precio),
                                                                varFolioDocumento.Text,
                                                                false
                                                                );

                // Only an empty message refreshes. Other results, including the negative-inventory
                // notice, leave the grid unchanged and show no message.
                if (documentoResult[0] == "")
                {
                    varFolioDocumento.Text = documentoResult[1];

                    LlenarDesglose(out Error, documentoResult[1], "Venta");
                }
            }
        }

        private async void editarArticulo(object sender, RoutedEventArgs e)
        {
            await EdicionArticulo();
        }

        private async Task EdicionArticulo()
        {
            List<string> data = new List<string>();
            // Edits the first selected line. The dialog is built from the grid row, and its answer
            // uses the same four-value list as the generic dialog.
            if (gridDesglose.SelectedItem != null)
            {
                DataRowView row = (DataRowView)gridDesglose.SelectedItems[0];
                clsDocumentoVenta DocumentoVenta = new clsDocumentoVenta();
                ucEditarArticulo editarArticulo = new ucEditarArticulo(row);
                await MaterialDesignThemes.Wpf.DialogHost.Show(editarArticulo, "DocumentoDialog");
                data = editarArticulo.obtenerArticulo();
                if (data.Count != 0)
                {
                    clsArticulo ClsArticulo = new clsArticulo();
                    // The article is looked up again so the line is sent with its current catalog
                    // data. The row's Id and the final true tell obtenerCantidad to rewrite that
                    // line instead of adding one.
                    result = await ClsArticulo.manualWay(row["CodigoArticulo"].ToString(), "");
                    var idDesglose = row["Id"].ToString();
                    var codigo = row["CodigoArticulo"].ToString();
                    if (!data[1].ToString().Contains(".")) data[1] += ".00";                    
                    if (!data[2].ToString().Contains(".")) data[2] += ".00";
                    
                    String[] sCantidad = data[1].ToString().Replace(" ", "").Split('.');
                    String[] sPrecio = data[2].ToString().Replace(" ", "").Split('.');

                    var descripcionComplementaria = data[0];

                    decimal Cantidad = Convert.ToInt32(sCantidad[0]);
                    Cantidad += Convert.ToDecimal("0." + sCantidad[1]);

                    // The price goes through a float before Convert.ToDecimal, which keeps at most
                    // 7 significant digits: 99.99 stays 99.99, but 123456.78 becomes 123456.8.
                    float precio = sPrecio[0] != "" ? Convert.ToInt32(sPrecio[0]) : 0;
                    precio += float.Parse("0." + sPrecio[1]);
                    var descuento = data[3] == "" ? "0" : data[3];
                    ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);

                    List<string> documentoResult = new List<string>();
                    documentoResult = ClsArticulo.obtenerCantidad(idDesglose,
                                                                 "Venta",
                                                                 varFolioDocumento.Text,
                                                                "",
                                                                varNombreValidacion.Text,
                                                                "",
                                                                "",
                                                                VarDiasCredito.Text,
                                                                "",
                                                                App.SessionTipoMoneda,
                                                                App.SessionTipoCambio,
                                                                "",
                                                                CodigoCliente,
                                                                SucursalCliente,
                                                                SeleccionCliente.TxtObservaciones.Text,
                                                                "",
                                                                "",
                                                                "",
                                                                  SeleccionCliente.txtAdicional1.Text,
                                                                  SeleccionCliente.txtAdicional2.Text,
                                                                  SeleccionCliente.txtAdicional3.Text,
                                                                  SeleccionCliente.txtAdicional4.Text,
                                                                  SeleccionCliente.txtAdicional5.Text,
                                                                "",
                                                                "",
                                                                SeleccionCliente.txtVendedor.Text,
                                                                SeleccionCliente.cmbRuta.Text,
                                                                cmbTipoDescuento.Text,
                                                                Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked),
                                                                Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked),
                                                                descripcionComplementaria,
                                                                Cantidad,
                                                                Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked),
                                                                 PrecioAsignado.Text,
                                                               CheckImprimir,
                                                                CodigoBarras,
                                                                Descripcion,
                                                                result,
                                                                codigo,
                                                                0,
                                                                false,
                                                                descuento, Convert.ToDecimal(precio),
                                                                varFolioDocumento.Text,
                                                                true
                                                                ).Result;

                    // Success and the negative-inventory notice reload the grid; any other message
                    // leaves the grid unchanged and is not shown.
                    if (documentoResult[0] == "" || documentoResult[0] == "El inventario se afectó en negativo")
                    {
                        varFolioDocumento.Text = documentoResult[1];
                        LlenarDesglose(out Error, documentoResult[1], "Venta");
                    }
                }
            }
            else
            {
                // Without a selected row the user only gets a message and nothing is edited.
                MessageBox.Show("Seleccione un articulo para  .");
            }
        }

        private void eliminarArticulo(object sender, RoutedEventArgs e)
        {
            if (gridDesglose.SelectedItem != null)
            {
                // Deletes the first selected line by its Id within the current folio. An empty
                // result from eliminarDesglose means success and triggers a reload.
                DataRowView row = (DataRowView)gridDesglose.SelectedItems[0];

                clsDocumentoVenta DocumentoVenta = new clsDocumentoVenta();
                string idDesglose = row["Id"].ToString();
                // This local string hides the result field inside this method.
                string result = "";
                result = DocumentoVenta.eliminarDesglose(idDesglose, varFolioDocumento.Text);
                if (result == "")
                {
                    LlenarDesglose(out Error, varFolioDocumento.Text, "Venta");
                }
                else
                {
                    MessageBox.Show("Error eliminando el articulo");
                }
            }
            else
            {
                MessageBox.Show("Seleccione un articulo para Eliminar.");
            }
        }

        private async void btnCobrar_Click(object sender, RoutedEventArgs e)
        {
            await CobrarDocumento();
        }


        private async Task GuardarPDF(string Folio, string Copias)
        {
            clsWpfModelo WM = new clsWpfModelo();
            // The PDF is produced on a thread-pool thread and writes the shared Error field, which
            // is read after the await, back on the UI thread.
            await Task.Run(delegate () { WM.GuardarPDF(out Error, Folio, "Venta", Copias, false); });
            if (Error != "") MostrarSnackBar(Error);
        }
        /// <summary>
        /// Returns the code of the customer currently assigned to the document; it is empty when
        /// the last customer lookup failed.
        /// </summary>
        public string ObtenerCodigoCliente()
        {
            return CodigoCliente;
        }

        private async Task CobrarDocumento(bool Imprimir = true)
        {
            clsCobro Cobros = new clsCobro();
            clsWpfModelo WM = new clsWpfModelo();
            // Payment creation is read per user, with the user passed as a query parameter. "1"
            // opens the payment dialog and records payments; any other value only asks whether to
            // send the document and then uploads it. An error from Helper.revisarCaja blocks only
            // users with payments enabled.
            var configCobro = Acceso.DatoTablas("SELECT CobrosCrear FROM usuarios WHERE usuario = @Usuario AND CodigoEmpresa = '[Tabla]'", "", clsConsultasParametros.Parametros("@Usuario", App.SessionCurrentUser));
            Helper.revisarCaja(out Error);

            if (Error != "" && configCobro == "1")
            {
                MostrarSnackBar(Error);
                return;
            }

            // With an empty grid the charge does not start. The user may instead reprint through
            // ImprimirPDF on the configured printer with one copy, and the method returns either
            // way.
            if (gridDesglose.Items.Count == 0)
            {
                ucPopupPregunta popupPregunta = new ucPopupPregunta("No hay articulos en este documento, ¿Deseas reimprimir el ultimo documento generado?");
                await MaterialDesignThemes.Wpf.DialogHostEx.ShowDialog(this, popupPregunta);
                if (App.SessionBotonDialogo == "Aceptar")
                    WM.ImprimirPDF(_nombreImpresora, "Venta", "1");
                return;
            }


            if (configCobro == "1")
            {
                //obtener todos los datos
                ucCobro.ObtenerCodigoCliente(CodigoCliente);
                ucCobro cobro = new ucCobro(Helper.stringToDouble(TotalTxt.Text), "Cobros");
                await MaterialDesignThemes.Wpf.DialogHost.Show(cobro, "DocumentoDialog");
            }
            else
            {
                ucPopupPregunta enviar = new ucPopupPregunta("¿Quieres enviar el documento?");
                await MaterialDesignThemes.Wpf.DialogHost.Show(enviar, "DocumentoDialog");
            }

            //Seleccionar todos los articulos del desglose para el cobro.
            gridDesglose.SelectAll();
            // App.SessionBotonDialogo comes from whichever dialog was just shown. Any answer other
            // than Aceptar skips saving, payment and printing, but the sync below still runs.
            if (App.SessionBotonDialogo == "Aceptar")
            {
                clsDocumentoVenta DocVenta = new clsDocumentoVenta();

                //Devuelve los valores de las configuraciones.
                ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);

                // The header is saved first, in "Guardar" mode with the current customer, branch
                // and dialog values, so the document is complete before payments or upload.
                DocVenta.guardarDesglose(out Error,
                                        "",
                                        "Venta",
                                        varFolioDocumento.Text,
                                        VarFolioAleatorio.Text,
                                        varNombreValidacion.Text,
                                        "",
                                        "",
                                        VarDiasCredito.Text,
                                        "",
                                        App.SessionTipoMoneda,
                                        App.SessionTipoCambio,
                                        "",
                                        CodigoCliente,
                                        SucursalCliente,
                                        SeleccionCliente.TxtObservaciones.Text,
                                        "",
                                        "",
                                        "",
                                        SeleccionCliente.txtAdicional1.Text,
                                        SeleccionCliente.txtAdicional2.Text,
                                        SeleccionCliente.txtAdicional3.Text,
                                        SeleccionCliente.txtAdicional4.Text,
                                        SeleccionCliente.txtAdicional5.Text,
                                        "",
                                        "",
                                        SeleccionCliente.txtVendedor.Text,
                                        SeleccionCliente.cmbRuta.Text,
                                        cmbTipoDescuento.Text,
                                        Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked),
                                        Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked),
                                        "",
                                        0M,
                                        Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked),
                                        PrecioAsignado.Text,
                                        null,
                                        "",
                                        0,
                                        false,
                                        "0",
                                        0M,
                                        "",
                                        "Guardar"
                                        );


                try
                {
                    // Payment slots are recorded in the order 3, 2, 1, and only those with an
                    // amount above zero. Only slot 1 passes the balance; the others send "0". For
                    // example, slot 3 empty, slot 2 "200" and slot 1 "300" give two cobrarNotas
                    // calls, slot 2 first.
                    if (configCobro == "1")
                    {
                        var folio = ucCobro.obtenerFolio();
                        var ImporteAbono = ucCobro.obtenerTotal3() == "" ? 0 : Helper.stringToDouble(ucCobro.obtenerTotal3());
                        // The payment folio is stored in App.SessionValor02Dialogo.
                        App.SessionValor02Dialogo = folio;
                        if (ImporteAbono > 0)
                        {
                            Cobros.cobrarNotas(gridDesglose.SelectedItems,
                                            ucCobro.obtenerTipoCobro3(),
                                            ucCobro.obtenerTotal3(),
                                            "0",
                                            ucCobro.obtenerObservaciones(),
                                            ucCobro.obtenerDateTime(),
                                            varFolioDocumento.Text);
                        }

                        ImporteAbono = ucCobro.obtenerTotal2() == "" ? 0 : Helper.stringToDouble(ucCobro.obtenerTotal2());
                        if (ImporteAbono > 0)
                        {
                            Cobros.cobrarNotas(gridDesglose.SelectedItems,
                                        ucCobro.obtenerTipoCobro2(),
                                        ucCobro.obtenerTotal2(),
                                        "0",
                                        ucCobro.obtenerObservaciones(),
                                        ucCobro.obtenerDateTime(),
                                        varFolioDocumento.Text);
                        }
                        ImporteAbono = ucCobro.obtenerTotal() == "" ? 0 : Helper.stringToDouble(ucCobro.obtenerTotal());
                        if (ImporteAbono > 0)
                        {
                            Cobros.cobrarNotas(gridDesglose.SelectedItems,
                                        ucCobro.obtenerTipoCobro(),
                                        ucCobro.obtenerTotal(),
                                        ucCobro.obtenerSaldo(),
                                        ucCobro.obtenerObservaciones(),
                                        ucCobro.obtenerDateTime(),
                                        varFolioDocumento.Text);
                        }
                        // The drawer call gets the AbrirCajon and ImpresoraCajon values that
                        // UserControl_GotFocus loaded, and the document state is changed
                        // afterwards.
                        WM.AbrirCajon(_AbrirCajon, _ImpresoraCajon);

                        DocVenta.CambiarEstadoDocumento("venta", varFolioDocumento.Text, "");
                    }
                    else
                    {
                        // Without payments, the document is found again by its FolioAleatorio
                        // after the upload, so varFolioDocumento takes whatever folio the row has
                        // once SubirDatos has run. That state change uses the FolioAleatorio
                        // value.
                        var codigoAleatorio = Acceso.DatoTablas("SELECT FolioAleatorio FROM [Tabla]documentoventa WHERE Folio = '" + EscaparSql(varFolioDocumento.Text) + "'");


                        clsSincronizar Sincro = new clsSincronizar();

                        Sincro.SubirDatos(out Error, false);
                        varFolioDocumento.Text = Acceso.DatoTablas("SELECT Folio From [Tabla]documentoventa WHERE FolioAleatorio = '" + EscaparSql(codigoAleatorio) + "'");

                        DocVenta.CambiarEstadoDocumento("venta", codigoAleatorio, "");

                    }
                    // The state change runs again with the current folio in both branches, and
                    // printing uses that same folio.
                    DocVenta.CambiarEstadoDocumento("venta", varFolioDocumento.Text, "");

                    if (Imprimir)
                    {
                        try
                        {
                            // Text-mode printing uses the configured copy count. Its errors go to
                            // the snackbar, while exceptions are only written to the console so
                            // the reset below still runs.
                            WM.ImpresionModoTexto(out Error, varFolioDocumento.Text, "Venta", _NumeroCopias, Imprimir);
                            if (Error == "")
                                MostrarSnackBar("Se envio la venta a la impresora");
                            else
                                MostrarSnackBar(Error);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                            
                        }
                 
                    }

                    // The screen and the counter client are reset only when everything above ran
                    // without throwing. An exception is shown and leaves the lines, the folio and
                    // the client on screen.
                    resetDesglose();
                    DatosClienteSeleccionado("", "", "");
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    MostrarSnackBar(ex.Message);
                }

            }
            else txtBuscarArticulo.Focus();

            //Busqueda en el servidor por posibles cambios de esta seccion.
            try
            {
                string[] Tablas;
                // Sync runs whether or not the document was confirmed. Users without payments sync
                // only articles and sales documents; users with payments also sync customers and
                // the payment and cancellation tables.
                if (configCobro != "1")
                {
                    Tablas = new string[] { "Articulos", "DocumentoVenta" };
                }
                else
                {
                    Tablas = new string[] { "Articulos", "Clientes", "CobroCancelado", "CobroNuevo", "DocumentoVenta", "VentaCancelada" };
                }
                clsSincronizar Sincro = new clsSincronizar();
                String Error = "";
                // Upload and sync run on a thread-pool thread with a local Error that hides the
                // field. An upload error is shown from that thread, and any exception from the
                // task is swallowed.
                await Task.Run(() =>
                {


                    Sincro.SubirDatos(out Error, false);
                    if (Error != "") MessageBox.Show(Error);
                    Sincro.SincronizarDatos(out Error, Tablas);

                    if (Error == "")
                        Error = "Sincronizacion terminada correctamente.";

                });
            }

            catch
            {
            }
        }

        private void MostrarSnackBar(string Mensaje)
        {
            // Each message is queued on this control's snackbar. The DataContext is replaced by a
            // wrapper of the same queue, and the static Snackbar is pointed at this control's
            // snackbar.
            DocumentoSnackbar.MessageQueue.Enqueue(Mensaje);
            DataContext = new clsMostrarSnackBar(DocumentoSnackbar.MessageQueue);
            Snackbar = DocumentoSnackbar;
        }

        //Resetear el calculo del desglose
        private void resetDesglose()
        {
            //Limpiar las cajas de texto
            txtBuscarArticulo.Text = "";
            // Empties the search box, totals, count and folio and unbinds the grid, so the next
            // line sent starts a new document.
            TotalTxt.Text = "$ 0.00";
            SubtotalTxt.Text = "$ 0.00";
            DescuentoTxt.Text = "$ 0.00";
            numeroArticulosTxt.Text = "0";
            varFolioDocumento.Text = "";
            //Remover el ItemsSource del Datagrid
            gridDesglose.ItemsSource = null;
            txtBuscarArticulo.Focus();
        }


        private void txtCantidad_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox aux = (sender as TextBox);
            // Checks the sender's name because this handler reacts only for the quantity box;
            // Enter there adds the line.
            if (aux.Name == "txtCantidad")
            {
                if (e.Key == Key.Return)
                {
                    AgregarManual(sender, e);
                }
            }
        }

        private async void Comando_KeyPress(object sender, KeyEventArgs e)
        {
            // Ctrl+G and F6 charge without printing, while Ctrl+P and F8 charge and print.
            // Imprimir controls only the text-mode print step.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                //Controles dependiendo de la tecla;
                switch (e.Key)
                {
                    //Cobrar
                    case Key.G:
                        await CobrarDocumento(false);
                        break;

                    //Cobrar e imprimir
                    case Key.P:
                        await CobrarDocumento();
                        break;

                }
            }
            else if (e.Key == Key.F6)
            {
                //Guardar.
                await CobrarDocumento(false);
            }
            else if (e.Key == Key.F8)
            {
                //Guardar e imprimir.
                await CobrarDocumento();
            }
        }

        private void txtDefaultUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();

            // Every text change is saved at once, so typing "123" writes "1", "12" and "123" in
            // turn; the session counter customer follows the box.
            Acceso.GuardarenConfiguraciones("ClienteMostrador", txtDefaultUser.Text, "", App.SessionUsuario);
            App.SessionClientePredefinido = txtDefaultUser.Text;
        }

        private async void gridDesglose_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            await EdicionArticulo();
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            //comprobar impresora existente
            String ErrorConfiguracion;
            // GotFocus bubbles in WPF, so this runs whenever focus moves to any element inside the
            // control. Each time, it rereads the printer, copy and cash-drawer settings and marks
            // Documento as the active window.
            clsAccesoDatosGeneral AccesoGeneral = new clsAccesoDatosGeneral();
            AccesoGeneral.DireccionBD = @"C:\Selvenix\PelviVan";
            AccesoGeneral.Aplicacion = "WPF";
            App.SessionNombreVentana = "Documento";
            _nombreImpresora = AccesoGeneral.DatoConfiguracion(out ErrorConfiguracion, "ImpresoraDocumentos", "Ticket");
            _NumeroCopias = AccesoGeneral.DatoConfiguracion(out ErrorConfiguracion, "CopiasDocumentos", "1");
            _AbrirCajon = AccesoGeneral.DatoConfiguracion(out ErrorConfiguracion, "AbrirCajon", "No");
            _ImpresoraCajon = AccesoGeneral.DatoConfiguracion(out ErrorConfiguracion, "ImpresoraCajon");
            cmbNumeroCopias.Text = _NumeroCopias;

            // Mirrors the printer name into the first application window when that window is a
            // winMaster; any failure there is ignored.
            try
            {
                ((winMaster)System.Windows.Application.Current.Windows[0]).cmbImpresoras.Text = _nombreImpresora;


            }
            catch { }
                

        }

        private void cmbNumeroCopias_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            String ErrorConfiguracion;
            clsAccesoDatosGeneral AccesoGeneral = new clsAccesoDatosGeneral();
            AccesoGeneral.DireccionBD = @"C:\Selvenix\PelviVan";
            AccesoGeneral.Aplicacion = "WPF";
            
            try
            {
                // Saves the chosen copy count to the general configuration. An empty or non-text
                // item saves nothing, and errors are ignored.
                var item = (sender as ComboBox).SelectedItem as ComboBoxItem;
                _NumeroCopias = item.Content as string;
                if ( _NumeroCopias != "" && _NumeroCopias !=null)
                    AccesoGeneral.RegistroModificado(out ErrorConfiguracion,"UPDATE configuraciones SET Valor='" + EscaparSql(_NumeroCopias) + "' WHERE Dato='CopiasDocumentos'");
            }
            catch { }
        }

        private void txtDefaultSucursal_TextChanged(object sender, TextChangedEventArgs e)
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            // Saved on every change like the customer box, but App.SessionSucursalPredefinida is
            // not updated here.
            Acceso.GuardarenConfiguraciones("SucursalMostrador", txtDefaultSucursal.Text, "", App.SessionUsuario);
        }

        private void cmbTipoDescuento_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Slot 10 follows the chosen discount type, so the next dialog and document load see
            // it. A selection without text content is ignored.
            try { _SessionValoresDocumento[10] = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content as string; } catch { }
        }

        //Escapa las comillas simples de los valores que se pegan en las consultas
        private static string EscaparSql(string valor)
        {
            // Null becomes empty and each single quote is doubled, so it's becomes it''s and stays
            // inside the quoted SQL literal it is pasted into.
            return (valor ?? "").Replace("'", "''");
        }
    }
}
