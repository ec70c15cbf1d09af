/*
 * Lets the user pick the client of a sales document and edit the document's header values,
 * exchanging them with the caller through the shared string array App.SessionValoresDocumento,
 * whose slots each hold one field. The constructor stores that array, loads the route list and the
 * client, applies stored configurations and finally copies the array into the controls, and each
 * step reads or fills slots the next one relies on. Typing in the search box fills a client list,
 * and picking an active client reloads its code, seller, route and preferred price. Accept writes
 * the controls back into the array, saves three settings and sets the App.Session dialog fields
 * with the button "Aceptar"; if Accept never runs, "Cancelar" stays set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using PelviVan.controllers;
using NLog;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Interaction logic for ucSeleccionaCliente.xaml
    /// </summary>
    public partial class ucSeleccionaCliente : UserControl
    {
        /// <summary>
        /// Client code and branch of the document; start as slots 1 and 2 and are replaced when
        /// another client is picked in ClienteSeleccionado.
        /// </summary>
        string CodigoCliente;
        string SucursalCliente;
        /// <summary>
        /// Preferred price read from slot 3 and handed back as App.SessionPrecio on Accept.
        /// </summary>
        string oldValuePPreferente;
        /// <summary>
        /// Selected index of CmbVerificarExistencias as text, set by cmbVerificaExistencias_Change
        /// and saved as Verificar_Existencias on Accept.
        /// </summary>
        string ValVerExistencias;
        bool ValCaptura;
        /// <summary>
        /// Checkbox states copied back into slots 7 and 8 on Accept; ValAcumularVenta starts from
        /// configuration, and both change in CheckBoxClic, ValInventarioArticulos also when the
        /// validation changes.
        /// </summary>
        bool ValAcumularVenta;
        bool ValInventarioArticulos;
        clsConfiguracion ConfiguracionController = new clsConfiguracion();
        clsClienteDireccion ClienteDireccion = new clsClienteDireccion();
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        public ucSeleccionaCliente(string[] _SessionValoresDocumento)
        {
            InitializeComponent();
            // Stored first because every later step in the constructor reads or writes this same
            // array through App.SessionValoresDocumento.
            App.SessionValoresDocumento = _SessionValoresDocumento;

            CodigoCliente = _SessionValoresDocumento[1];
            SucursalCliente = _SessionValoresDocumento[2];

            // Slot 19 empty, null or "0" makes the validation name editable; any other value
            // leaves the combo's enabled state untouched here.
            if (_SessionValoresDocumento[19] == null || _SessionValoresDocumento[19] == "0" || _SessionValoresDocumento[19] == "")
            {
                CmbNombreValidacion.IsEnabled = true;
            }

            // False means first load: the route list is filled and values already in the document
            // are kept rather than replaced by the client's defaults.
            SeleccionarCliente(CodigoCliente, SucursalCliente, false);

            ConfiguracionesCheckYCmbBox();
            // The inventory checkbox is read-only for the user; its value follows the chosen
            // validation through CmbNombreValidacion_SelectionChanged.
            InventarioArticulos__Invetario__Checkbox.IsEnabled = false;
            txtBuscarElemento.Focus();

            // Runs last so the array, now holding client defaults and configuration values,
            // decides what the controls show.
            LlenarValoresDocumento();

            // Default result; only btnAceptar_Click switches it to "Aceptar", so closing the
            // dialog any other way reads as a cancel.
            App.SessionBotonDialogo = "Cancelar";
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal, e.g.
        /// O'Hara becomes O''Hara; null is returned as null.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Commits the dialog: saves the three user settings, publishes the chosen client and price
        /// in the App.Session dialog fields and overwrites slots 1 to 18 with the current control
        /// values.
        /// </summary>
        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            clsAccesoDatos objDAl = new clsAccesoDatos();
            clsConfiguracion objDAlc = new clsConfiguracion();

            objDAl.GuardarenUsuarioyReferenciaConfiguraciones("CapturarPreferido", Convert.ToString(CapturarPreferido___Compra__Checkbox.IsChecked), "", "", "Compra");
            objDAl.GuardarenUsuarioyReferenciaConfiguraciones("Acumular", Convert.ToString(Acumular__Venta__Checkbox.IsChecked), "", "", "Venta");
            // ValVerExistencias is the combo's selected index as text ("0", "1" or "2"), the same
            // coding ConfiguracionesCheckYCmbBox reads back from Verificar_Existencias.
            objDAl.GuardarenUsuarioyReferenciaConfiguraciones("Verificar_Existencias", ValVerExistencias, "", "", "");

            App.SessionValor01Dialogo = CodigoCliente;
            App.SessionValor02Dialogo = SucursalCliente;
            App.SessionPrecio = oldValuePPreferente;
            App.SessionNombreDialogo = "SeleccionaCliente";
            App.SessionBotonDialogo = "Aceptar";

            App.SessionValoresDocumento[1] = CodigoCliente;
            App.SessionValoresDocumento[2] = SucursalCliente;
            App.SessionValoresDocumento[3] = cmbPrecioPreferente.Text;
            App.SessionValoresDocumento[4] = txtVendedor.Text;
            App.SessionValoresDocumento[5] = cmbRuta.Text;
            // Slot 6 is taken straight from the checkbox, while slots 7 and 8 come from the fields
            // kept in sync by the event handlers.
            App.SessionValoresDocumento[6] = CapturarPreferido___Compra__Checkbox.IsChecked.ToString();
            App.SessionValoresDocumento[7] = ValAcumularVenta.ToString();
            App.SessionValoresDocumento[8] = ValInventarioArticulos.ToString();            
            App.SessionValoresDocumento[9] = CmbVerificarExistencias.Text;
            // The discount type is read fresh from configuration rather than from any control.
            App.SessionValoresDocumento[10] = objDAlc.obtenerConfiguracionNoBoleana("TipoDescuento", "", "");
            App.SessionValoresDocumento[11] = TxtObservaciones.Text;
            App.SessionValoresDocumento[12] = txtAdicional1.Text;
            App.SessionValoresDocumento[13] = txtAdicional2.Text;
            App.SessionValoresDocumento[14] = txtAdicional3.Text;
            App.SessionValoresDocumento[15] = txtAdicional4.Text;
            App.SessionValoresDocumento[16] = txtAdicional5.Text;
            // Date and time pickers are joined with a space; the check below may replace the whole
            // value.
            App.SessionValoresDocumento[17] = dpFechaPrometido.Text + " " + dpHoraPrometido.Text;

            DateTime fechaActual = objDAl.Fecha();

            // A missing or unreadable promised date, or one earlier than the date returned by
            // objDAl.Fecha(), is replaced by that value.
            DateTime fechaPrometido;
            if (!DateTime.TryParse(dpFechaPrometido.Text, out fechaPrometido) || DateTime.Compare(fechaPrometido, fechaActual) < 0)
            {
                App.SessionValoresDocumento[17] = fechaActual.ToString();
            }

            // The validation name is the text of the combo, e.g. the default "5 - Cobranza".
            App.SessionValoresDocumento[18] = CmbNombreValidacion.Text;

        }

        /// <summary>
        /// Copies slots 1 to 18 into the fields and controls, so reopening the dialog shows the
        /// values from the last Accept; slot 10 has no control and is skipped.
        /// </summary>
        private void LlenarValoresDocumento()
        {

            // Any exception, e.g. Convert.ToBoolean on an empty string, is swallowed and stops the
            // remaining assignments, including FillComboBox and the validation name.
            try
            {
                CodigoCliente = App.SessionValoresDocumento[1];
                SucursalCliente = App.SessionValoresDocumento[2];
                oldValuePPreferente = App.SessionValoresDocumento[3];
                txtVendedor.Text = App.SessionValoresDocumento[4];
                cmbRuta.Text = App.SessionValoresDocumento[5];
                // Checkbox
                CapturarPreferido___Compra__Checkbox.IsChecked = Convert.ToBoolean(App.SessionValoresDocumento[6]);
                Acumular__Venta__Checkbox.IsChecked = Convert.ToBoolean(App.SessionValoresDocumento[7]);
                InventarioArticulos__Invetario__Checkbox.IsChecked = Convert.ToBoolean(App.SessionValoresDocumento[8]);
                // Combobox
                CmbVerificarExistencias.Text = App.SessionValoresDocumento[9];
                TxtObservaciones.Text = App.SessionValoresDocumento[11];
                txtAdicional1.Text = App.SessionValoresDocumento[12];
                txtAdicional2.Text = App.SessionValoresDocumento[13];
                txtAdicional3.Text = App.SessionValoresDocumento[14];
                txtAdicional4.Text = App.SessionValoresDocumento[15];
                txtAdicional5.Text = App.SessionValoresDocumento[16];
                // Slot 17 holds a combined date and time, so it is parsed twice and split into the
                // two pickers.
                dpFechaPrometido.Text = Convert.ToDateTime(App.SessionValoresDocumento[17]).ToString("dd-MM-yyyy");
                dpHoraPrometido.Text = Convert.ToDateTime(App.SessionValoresDocumento[17]).ToString("HH:mm:ss");
                FillComboBox();
                CmbNombreValidacion.Text = App.SessionValoresDocumento[18];
            }
            catch
            {

            }

        }

        /// <summary>
        /// Fills cmbPrecioPreferente with the entries "Precio" plus a number, limited by the
        /// current user's lower and upper price limits from the usuarios table, and then selects
        /// the document's price from slot 3.
        /// </summary>
        private void FillComboBox()
        {
            clsAccesoDatos data = new clsAccesoDatos();
            string priceLimiteInferior = "";
            string priceLimiteSuperior = "";
            string[] splitPriceMin = null;
            string[] splitPriceMax = null;
            int priceMin = 0;
            int priceMax = 0;

            try
            {
                
                priceLimiteInferior = data.DatoTablas("SELECT LimiteInferiorPrecio FROM usuarios WHERE Usuario = '" + EscaparSql(App.SessionCurrentUser) + "' AND CodigoEmpresa = '[Tabla]'", "");
                priceLimiteSuperior = data.DatoTablas("SELECT LimiteSuperiorPrecio FROM usuarios WHERE Usuario = '" + EscaparSql(App.SessionCurrentUser) + "' AND CodigoEmpresa = '[Tabla]'", "");
                // A limit such as "Precio3" split on 'o' gives ["Preci", "3"], so element 1 is the
                // limit number; an empty limit becomes "Venta", which counts as no limit.
                if (priceLimiteInferior.Contains("Precio"))
                {
                    splitPriceMin = priceLimiteInferior.Split('o');
                } else if (priceLimiteInferior == "")
                {
                    priceLimiteInferior = "Venta";
                }
                if (priceLimiteSuperior.Contains("Precio"))
                {
                    splitPriceMax = priceLimiteSuperior.Split('o');
                } else if (priceLimiteSuperior == "")
                {
                    priceLimiteSuperior = "Venta";
                }

                // Branches are tried in order; no limit on either side gives Precio1 to Precio5.
                // Example: lower "Precio2" and upper empty fall to the third branch and give
                // Precio2 to Precio5.
                if ((splitPriceMin == null && splitPriceMax == null) || (priceLimiteInferior.Contains("Venta") && priceLimiteSuperior.Contains("Venta"))) 
                {
                    
                    priceMin = 1;
                    priceMax = 5;
                } 
                else if ((splitPriceMin == null && splitPriceMax != null) || (priceLimiteInferior.Contains("Venta") && !priceLimiteSuperior.Contains("Venta")))
                {
                    priceMin = 1;
                    priceMax = Convert.ToInt16(splitPriceMax[1]);
                    
                }
                else if ((splitPriceMin != null && splitPriceMax == null) || (!priceLimiteInferior.Contains("Venta") && priceLimiteSuperior.Contains("Venta")))
                {
                    priceMin = Convert.ToInt16(splitPriceMin[1]);
                    priceMax = 5;
                } 
                else if ((splitPriceMin != null && splitPriceMax != null) || (!priceLimiteInferior.Contains("Venta") && !priceLimiteSuperior.Contains("Venta")))
                {
                    priceMin = Convert.ToInt16(splitPriceMin[1]);
                    priceMax = Convert.ToInt16(splitPriceMax[1]);
                }

                // Items are added on every call, so the combo already has to be empty when this
                // runs.
                for (int i = priceMin; i <= priceMax; i++)
                {
                    cmbPrecioPreferente.Items.Add("Precio" + i.ToString());
                }

                cmbPrecioPreferente.SelectedItem = App.SessionValoresDocumento[3];
            }
            catch (Exception ex)
            {
                // Failures such as a limit whose number is not numeric are shown to the user and
                // leave the combo with whatever items were added.
                MessageBox.Show("Error: " + ex);
            } 



        }

        /// <summary>
        /// Loads one client by code and branch and shows its code, company name and street in
        /// txtDatosCliente; with CambiarCliente true the client's price, seller and route replace
        /// the controls, otherwise the document's own values win.
        /// </summary>
        private void SeleccionarCliente(string CodigoCliente, string SucursalCliente, bool CambiarCliente)
        {
            try
            {                
                string ErrLog = "";
                DataTable listaClientes = new DataTable();                

                // The route list is filled only on first load, so picking another client does not
                // add the routes again.
                if (!CambiarCliente)
                {
                    clsWpfModelo objRuta = new clsWpfModelo();
                    objRuta.Listados(out ErrLog, out listaClientes, "ruta", "", 0);

                    if (ErrLog == "")
                    {
                        try
                        {
                            foreach (DataRow row in listaClientes.Rows)
                            {
                                cmbRuta.Items.Add(row["Codigo"].ToString());
                            }
                        }
                        catch
                        {                            
                        }
                    }
                }
                clsAccesoDatos objDAl = new clsAccesoDatos();
                // The LEFT JOIN with the address table can return several rows; only the first row
                // is used below.
                listaClientes = objDAl.RegistroConsultado(out ErrLog, "SELECT * FROM [Tabla]clientes C LEFT JOIN [Tabla]clientesdireccion D ON D.CodigoCliente = C.Codigo WHERE Codigo = '" + EscaparSql(CodigoCliente) + "' AND Sucursal = '" + EscaparSql(SucursalCliente) + "' ");
                
                if (ErrLog == "" && listaClientes.Rows.Count > 0)
                {

                    txtDatosCliente.Text = listaClientes.Rows[0]["Codigo"].ToString() + "\r\n" + listaClientes.Rows[0]["NombreEmpresa"].ToString() + "\r\n" + listaClientes.Rows[0]["Calle"].ToString() + " " + listaClientes.Rows[0]["NoInterior"].ToString();
                    // The parameters share the fields' names, so this assignment changes the
                    // parameter, not the field; App.SessionCodigoCliente receives the code.
                    CodigoCliente = listaClientes.Rows[0]["Codigo"].ToString();
                    App.SessionCodigoCliente = CodigoCliente;
                    if (CambiarCliente)
                    {
                        cmbPrecioPreferente.Text = listaClientes.Rows[0]["PrecioPreferente"].ToString();
                        txtVendedor.Text = listaClientes.Rows[0]["CodigoVendedor"].ToString();
                        cmbRuta.Text = listaClientes.Rows[0]["CodigoRuta"].ToString();
                    }
                    else
                    {
                        // Fallback chain for the seller: slot 4 null takes the client's
                        // CodigoVendedor, and if that is empty the session user is used, e.g. null
                        // and "" end as App.SessionUsuario.
                        if (App.SessionValoresDocumento[4] == null) App.SessionValoresDocumento[4] = listaClientes.Rows[0]["CodigoVendedor"].ToString();
                        if (App.SessionValoresDocumento[4] == "") App.SessionValoresDocumento[4] = App.SessionUsuario;
                        if (App.SessionValoresDocumento[5] == null) App.SessionValoresDocumento[5] = listaClientes.Rows[0]["CodigoRuta"].ToString();
                        cmbPrecioPreferente.Text = App.SessionValoresDocumento[3];
                        txtVendedor.Text = App.SessionValoresDocumento[4];
                        cmbRuta.Text = App.SessionValoresDocumento[5];
                    }

                    // Guarantees a seller in the box even when the client row has none after a
                    // client change.
                    if (txtVendedor.Text == "") txtVendedor.Text = App.SessionUsuario;

                } 
                
            }
            catch(Exception ex)
            {
                // Errors are only logged, so the dialog opens with empty client data instead of
                // failing.
                logger.Error(ex, "Error cargando al cliente Codigo {0}", CodigoCliente);
            }

        }

        private void loadRutas(object sender, RoutedEventArgs e)
        {

        }

        private void cargarRuta(string Ruta)
        {
            try
            {
                cmbRuta.Text = Ruta;
            }
            catch
            {

            }

        }
        private void ruta_change(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cargarVendedor()
        {
            txtVendedor.Text = ClienteDireccion.buscarClienteDireccionAttr(CodigoCliente, "CodigoVendedor");
        }
        
        /// <summary>
        /// When the seller box loses focus the typed value goes through
        /// ClienteDireccion.cambiarClienteDireccion for the current client, and the box shows
        /// whatever that call returns.
        /// </summary>
        private void lostFocus(object sender, RoutedEventArgs e)
        {
            txtVendedor.Text = ClienteDireccion.cambiarClienteDireccion(CodigoCliente, "CodigoVendedor" , txtVendedor.Text);
        }

        private void loadPpreferenteCombobox(object sender, RoutedEventArgs e)
        {
           
        }
                
        private void cargarPrecioPreferente(string pPrefetente)
        {
            
        }

        private void cmbPrecioPreferente_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Reads the capture, accumulate and inventory flags and the stock check option from the
        /// Configuraciones table, treating missing values as "false", and pushes them into the
        /// checkboxes and slots 7, 8 and 9.
        /// </summary>
        public void ConfiguracionesCheckYCmbBox()
        {
            clsAccesoDatos data = new clsAccesoDatos();
            string Capturar = data.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato='CapturarPreferido' AND Referencia ='Compra'", "");
            string AcumularVenta = data.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato='Acumular' AND Referencia = 'Venta' AND Usuario =''", "");
            string InventarioArticulos = data.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato='InventarioArticulos' AND Referencia='Venta' AND Usuario=''", "");
            if(Capturar == "" || Capturar == null)
            {                
                Capturar = "false";
            }
            if (AcumularVenta == "" || AcumularVenta == null)
            {
                AcumularVenta = "false";
            }
            if (InventarioArticulos == "" || InventarioArticulos == null)
            {
                InventarioArticulos = "false";
            }

            CapturarPreferido___Compra__Checkbox.IsChecked = Convert.ToBoolean(Capturar);
            Acumular__Venta__Checkbox.IsChecked = Convert.ToBoolean(AcumularVenta);
            ValAcumularVenta = Convert.ToBoolean(AcumularVenta);
            // Slot 7 is always overwritten by configuration, while slot 8 keeps a value the
            // document already has and takes the configuration only when null.
            App.SessionValoresDocumento[7] = AcumularVenta;
            if (App.SessionValoresDocumento[8] == null) App.SessionValoresDocumento[8] = InventarioArticulos;            
            InventarioArticulos__Invetario__Checkbox.IsChecked = Convert.ToBoolean(App.SessionValoresDocumento[8]);

            string tipoDescuento = data.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato = 'TipoDescuento' AND Usuario='" + EscaparSql(App.SessionUsuario) + "'", "");
            string opcion = data.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato = 'Verificar_Existencias'", "");
            // Option "2" maps to "No Permitir", "0" to "No Verificar" and anything else, including
            // an empty value, to "Solo Notificar"; the same order as the items in
            // cmbVerificaExistencias.
            if (opcion == "2") App.SessionValoresDocumento[9] = "No Permitir";
            else if (opcion == "0") App.SessionValoresDocumento[9] = "No Verificar";
            else App.SessionValoresDocumento[9] = "Solo Notificar";

            if (tipoDescuento == "" || tipoDescuento == null)
            {                
                tipoDescuento = "Porcentaje";
            }
            try
            {
                // A value that is not a number, such as an empty one, makes Convert.ToInt32 throw
                // and falls back to index 0.
                CmbVerificarExistencias.SelectedIndex = Convert.ToInt32(opcion);
            }
            catch
            {
                CmbVerificarExistencias.SelectedIndex = 0;
            }


        }

        /// <summary>
        /// The list order fixes the index coding used by Verificar_Existencias: 0 No Verificar, 1
        /// Solo Notificar, 2 No Permitir.
        /// </summary>
        private void cmbVerificaExistencias(object sender, RoutedEventArgs e)
        {
            List<string> items = new List<string>();
            items.Add("No Verificar");
            items.Add("Solo Notificar");
            items.Add("No Permitir");

            var Combo = sender as ComboBox;
            Combo.ItemsSource = items;
        }

        /// <summary>
        /// Copies the three checkboxes into the fields that Accept writes back; an unset checkbox
        /// counts as false.
        /// </summary>
        private void CheckBoxClic(object sender, EventArgs e)
        {
            clsAccesoDatos data = new clsAccesoDatos();
            ValCaptura = Convert.ToBoolean(CapturarPreferido___Compra__Checkbox.IsChecked);
            ValAcumularVenta = Convert.ToBoolean(Acumular__Venta__Checkbox.IsChecked);
            ValInventarioArticulos = Convert.ToBoolean(InventarioArticulos__Invetario__Checkbox.IsChecked);
        }

        /// <summary>
        /// Runs the "autocompletarclientes" listing with the search text, shows the result in
        /// lstListaClientes with its first row selected and moves focus there so Enter or a double
        /// click can pick a client.
        /// </summary>
        private void BuscarElemento()
        {
            DataTable resultadoConsulta = new DataTable();
            string ErrLog = "";
            clsWpfModelo objListar = new clsWpfModelo();
            objListar.Listados(out ErrLog, out resultadoConsulta, "autocompletarclientes", txtBuscarElemento.Text, 20);
            if (ErrLog == "")
            {
                try
                {
                    lstListaClientes.ItemsSource = resultadoConsulta.DefaultView;
                    lstListaClientes.SelectedIndex = 0;
                    // A new search resets the result to cancel until Accept is pressed again.
                    App.SessionBotonDialogo = "Cancelar";

                    lstListaClientes.Visibility = Visibility.Visible;
                    lstListaClientes.Focus();
                }
                catch
                {
                }
            }
            else
            {
                logger.Error("Error buscando al cliente textobusqueda {0}", txtBuscarElemento);
            }
        }
        private void btnBuscarElemento_Click(object sender, RoutedEventArgs e)
        {
            BuscarElemento();
        }

        private void lstListaClientes_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element; only a double click inside a row
            // reaches a ListViewItem, while empty space ends at null and is ignored.
            DependencyObject originalSource = (DependencyObject)e.OriginalSource;

            while ((originalSource != null) && !(originalSource is ListViewItem))
            {
                originalSource = System.Windows.Media.VisualTreeHelper.GetParent(originalSource);
            }

            if (originalSource == null) return;


            ClienteSeleccionado();


        }

        private void lstListaClientes_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // If the return key is pressed human readable
            if (e.Key == System.Windows.Input.Key.Return) ClienteSeleccionado();

        }

        /// <summary>
        /// Accepts the highlighted row only when its status, column 3 of the listing, is "Activo";
        /// columns 0 and 1 give the new client code and branch.
        /// </summary>
        private void ClienteSeleccionado()
        {
            // The selected client
            DataRowView cliente = (DataRowView)lstListaClientes.SelectedItem;
            string status = "";
            try
            {
                // With nothing selected the cast yields null and reading Row throws, which is
                // turned into the "no client selected" message.
                status = cliente.Row.ItemArray[3].ToString();
            }
            catch
            {
                MessageBox.Show("No seleccionaste cliente.");
                return;
            }

            if (status == "Activo")
            {
                CodigoCliente = cliente.Row.ItemArray[0].ToString();
                SucursalCliente = cliente.Row.ItemArray[1].ToString();

                SeleccionarCliente(CodigoCliente, SucursalCliente, true);
                DataTable listaClientes = new DataTable();
                // An empty view replaces the results before the list is hidden, and focus goes to
                // the price combo as the next field to edit.
                lstListaClientes.ItemsSource = listaClientes.DefaultView;
                lstListaClientes.Visibility = Visibility.Collapsed;
                cmbPrecioPreferente.Focus();
            } else
            {
                MessageBox.Show("Este cliente esta inactivo o suspendido");
            }

        }
        private void txtBuscarElemento_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // If the return key is pressed human readable
            if (e.Key == System.Windows.Input.Key.Return) BuscarElemento();
        }

        /// <summary>
        /// Selecting all text on focus lets typing replace the previous value.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtSender = sender as TextBox;
            txtSender.SelectAll();
        }

        /// <summary>
        /// Fills the validation names and selects slot 18, defaulting it to "5 - Cobranza" when
        /// null; setting SelectedItem raises SelectionChanged, which updates the inventory
        /// checkbox.
        /// </summary>
        private void CmbNombreValidacion_Loaded(object sender, RoutedEventArgs e)
        {
            controllers.clsDocumentoVenta objDocVenta = new clsDocumentoVenta();
            List<string> items = objDocVenta.obtenerValidaciones();

            var Combo = sender as ComboBox;
            Combo.ItemsSource = items;

            if (App.SessionValoresDocumento[18] == null) App.SessionValoresDocumento[18] = "5 - Cobranza";
            CmbNombreValidacion.SelectedItem = App.SessionValoresDocumento[18];
        }
        /// <summary>
        /// The chosen validation decides, through clsDocumentoVenta.AfectaInventario, whether the
        /// document affects stock, and both the field and the disabled checkbox follow it.
        /// </summary>
        private void CmbNombreValidacion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedVal = sender as ComboBox;
            controllers.clsDocumentoVenta objDocVenta = new clsDocumentoVenta();
            string validacion = selectedVal.SelectedItem.ToString();
            ValInventarioArticulos = objDocVenta.AfectaInventario(validacion);
            InventarioArticulos__Invetario__Checkbox.IsChecked = ValInventarioArticulos;


        }

        private void cmbVerificaExistencias_Change(object sender, SelectionChangedEventArgs e)
        {
        
            ValVerExistencias = CmbVerificarExistencias.SelectedIndex.ToString();
        }
    }
}
