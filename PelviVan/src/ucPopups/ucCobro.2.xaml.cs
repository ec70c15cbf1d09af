/*
 * Collects a charge or payment in up to three amounts (txtTotal, txtTotal2, txtTotal3), each with
 * a type code taken from a combo tag, and keeps the remaining balance in txtSaldo. When a balance
 * is left on credit for a client other than "cobranza", accepting checks the client's exercised
 * credit, limit and overdue credit against the user's permission flags, and it can write a new
 * exercised credit. Users whose flags are not all "1" must verify first. They can use a DPFP
 * fingerprint, which is matched against the client's active prints and then against user prints,
 * or a typed user and password whose AprobacionCreditos is "1". procesarIcono picks a state in
 * procesoIcono, and procesoBoton, on its own thread, applies that state to the UI through the
 * Dispatcher. Results are kept in static fields that the caller reads through the obtener methods,
 * so ObtenerCodigoCliente must be called before constructing the control, and these values carry
 * over between instances.
 */
#pragma warning disable 1591

using System;
using System.Windows;

namespace PelviVan.ucPopups {
    
    
    /// <summary>
    /// ucCobro
    /// </summary>
    public partial class ucCobro : System.Windows.Controls.UserControl, DPFP.Capture.EventHandler, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// The last balance computed by txtTotal_KeyUp. It starts at 0, so procesarIcono asks for
        /// no verification until an amount has been typed.
        /// </summary>
        private double cambioSaldo = 0;

        /// <summary>
        /// Set by OnReaderConnect and OnReaderDisconnect. The fingerprint states 2 and 6 in
        /// procesarIcono require it to be true.
        /// </summary>
        private bool lectorConectado = false;

        private DrasaLor.clsSelvenix.clsFolios Folios;

        /// <summary>
        /// Scratch buffers that Process reuses for each stored print it compares.
        /// </summary>
        private byte[] ByteAHuella;

        private DPFP.Template HuellaAuxiliar;

        private DPFP.Verification.Verification Ver;

        #region Barrita de arriba
        private PelviVan.clsSelvenix.clsAccesoDatos ad;
        private PelviVan.clsSelvenix.clsAccesoDatosGeneral Ad;
        private PelviVan.clsSelvenix.clsWpfModelo modelo;

        /// <summary>
        /// tabla holds the client's active prints in column 0. tabla2 holds user prints, with the
        /// print, user name and stored password in columns 0, 1 and 2.
        /// </summary>
        private System.Data.DataTable tabla;
        private System.Data.DataTable tabla2;

        /// <summary>
        /// True while a verification is pending. In that state btnAceptar_Click reruns
        /// procesarIcono instead of accepting, and a successful match sets it back to false.
        /// </summary>
        private bool estaVerificando = false;
        /// <summary>
        /// Static, and true only after CaptarHuellas has loaded both print tables. Process ignores
        /// matching while it is false.
        /// </summary>
        private static bool huellas;

        #endregion
        private System.Data.DataTable Cliente;
        /// <summary>
        /// The current user's permission flags. After a successful password check this is replaced
        /// with the approving user's flags, which then govern the credit checks.
        /// </summary>
        private System.Data.DataTable PermisoUsuario;

        private double CreditoEjercido = 0;

        private double LimiteCredito = 0;

        /// <summary>
        /// Set to true on accept when a positive balance is left on credit.
        /// </summary>
        public bool SaldoSync = false;
        #region variables determinar iconos
        /*
        Validacion:              0
        Necesario:               1
        ProcesoHuellasCliente:   2
        Verificado:              3
        Incorrecto:              4
        ProcesoContraseña:       5
        ProcesoHuellasPermisos:  6
        CorrectoPermisos:        7
         */
        #endregion
        private int procesoIcono = 0;
        /// <summary>
        /// Filled when a user fingerprint matches. procesoBoton state 7 copies them into the User
        /// and Pass fields.
        /// </summary>
        private string user = "";
        private string pass = "";

        #region Variables a traer
        /// <summary>
        /// These are defaults and are overwritten by the three type combo boxes. Being static, a
        /// changed type survives into the next dialog.
        /// </summary>
        private static string _tipoCobro = "01";
        private static string _tipoCobro2 = "08";
        private static string _tipoCobro3 = "28";
        /// <summary>
        /// Snapshots copied from the text boxes on accept, for the caller to read after the dialog
        /// closes.
        /// </summary>
        private static string _total = "";
        private static string _total2 = "";
        private static string _total3 = "";
        private static string _saldo = "";
        private static string _referencia = "";
        private static string _observaciones = "";
        private static string _dateTime = "";
        private static string _folio = "";

        private double recivedTotal;

        /// <summary>
        /// Cleared by loadValores and set only by a completed accept, so closing any other way
        /// reports false.
        /// </summary>
        private static bool _continuar = false;

        /// <summary>
        /// Static and set through ObtenerCodigoCliente. The value "cobranza" skips both the credit
        /// rules and verification.
        /// </summary>
        private static string CodigoCliente = "";
        /// <summary>
        /// Set only by a client fingerprint match. While it is false, typing and focus changes keep
        /// rerunning procesarIcono.
        /// </summary>
        private bool verificado = false;
        private bool verificadoCliente = false;
        private bool verificadoUsuario = false;
        #endregion
        private string _TipoMovimiento;

        private DPFP.Capture.Capture Capturer;
        private DPFP.Verification.Verification ver;

        public ucCobro(double saldo, string TipoMovimiento = "Cobros")
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-MX");

            InitializeComponent();
            this.recivedTotal = saldo;
            this._TipoMovimiento = TipoMovimiento;
            Folios = new DrasaLor.clsSelvenix.clsFolios();
            // Reserves the next consecutive folio for the movement type, with a "TMP" prefix under
            // the WPF application, and shows it in labelFolio.
            _folio = Folios.Consecutivo(_TipoMovimiento, "Folio", "FechaCreacion", "", "", "", "", "");
            if (App.SessionAplicacion == "WPF")
                _folio = "TMP" + _folio;

            HuellaAuxiliar = new DPFP.Template();
            ByteAHuella = new byte[0];

            modelo = new PelviVan.clsSelvenix.clsWpfModelo();

            huellas = false;
            ad = new PelviVan.clsSelvenix.clsAccesoDatos();
            Ad = new PelviVan.clsSelvenix.clsAccesoDatosGeneral();
            // Both of these read the static CodigoCliente, so it must already hold the client
            // before the constructor runs.
            CaptarHuellas(CodigoCliente);
            Cliente = LlenarTablaCliente(CodigoCliente);
            PermisoUsuario = PermisosUsuario();
            loadValores();
        }
        private void loadValores()
        {
            PelviVan.clsSelvenix.clsAccesoDatos ac = new PelviVan.clsSelvenix.clsAccesoDatos();
            DateTime hoy = ac.Fecha();
            // The date comes from ac.Fecha, not the local clock. The date part goes to the date
            // picker and the time part to the time picker.
            fechaCobroDatepicker.SelectedDate = Convert.ToDateTime(hoy.ToString("dd-MM-yyyy"));
            horaTimePicker.SelectedTime = Convert.ToDateTime(hoy.ToString("HH:mm:ss"));
            txtTotal.Text = recivedTotal.ToString();
            string txtMsg = "Cobro";

            // In Pagos mode only the first amount can be edited, and txtTotal_KeyUp then makes
            // recivedTotal follow the sum, so the balance stays at 0.
            if (_TipoMovimiento == "Pagos")
            {
                txtTotal2.IsEnabled = false;
                txtTotal3.IsEnabled = false;
                txtReferencia.Visibility = System.Windows.Visibility.Visible;
                txtMsg = "Pago";
            }
            labelFolio.Content = "Folio del "+ txtMsg + ": " + _folio;
            txtTotal.Focus();
            // The defaults make closing without accepting read as a cancel.
            App.SessionBotonDialogo = "Cancelar";
            _continuar = false;
        }
        private void btnAceptar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The predefined client must pay in full, so any positive balance blocks the accept.
            if (App.SessionClientePredefinido == CodigoCliente && Convert.ToDecimal(txtSaldo.Text) > 0)
            {
                System.Windows.MessageBox.Show("No se puede generar la venta, el cobro para este cliente se debe pagar en su totalidad.");
            }
            else if (!estaVerificando)
            {
                decimal total = txtTotal.Text == "" ? 0 : controllers.Helper.stringToDecimal(txtTotal.Text);
                decimal total2 = txtTotal2.Text == "" ? 0 : controllers.Helper.stringToDecimal(txtTotal2.Text);
                decimal total3 = txtTotal3.Text == "" ? 0 : controllers.Helper.stringToDecimal(txtTotal3.Text);

                // Only the second and third amounts are checked against the total, and cash is
                // left out so it can exceed the total. For example, with a total of 1000, 200 and
                // 100 leave 700 and pass, while 800 and 300 give -100 and are rejected.
                decimal saldo = Convert.ToDecimal(recivedTotal) - total2 - total3;

                if (saldo < 0 || total < 0 || total2 < 0 || total3 < 0)
                    System.Windows.MessageBox.Show("La cantidad de vale o tarjeta es mayor al saldo, corrigela");
                else
                {

                    decimal cobrado = total + total2 + total3;

                    // The reported amount is capped at the total. For example, 900 + 200 + 100 =
                    // 1200 against a total of 1000 reports 1000.
                    cobrado = cobrado > Convert.ToDecimal(recivedTotal) ? Convert.ToDecimal(recivedTotal) : cobrado;
                    DateTime Fecha = Convert.ToDateTime(fechaCobroDatepicker.SelectedDate.ToString());
                    DateTime Hora = Convert.ToDateTime(horaTimePicker.SelectedTime.ToString());
                    // Combines the picked date at midnight with the picked hour, minute and
                    // second, formatted as yyyy-MM-dd HH:mm:ss. This is also written as
                    // FechaModificacionCredito.
                    _dateTime = Fecha.AddHours(Hora.Hour).AddMinutes(Hora.Minute).AddSeconds(Hora.Second).ToString("yyyy-MM-dd HH:mm:ss");

                    if (CodigoCliente != "cobranza" && _TipoMovimiento != "Pagos")
                    {
                        // A flag of "0" blocks the sale when its condition holds and the balance
                        // is positive. For example, exercised credit 500 plus balance 700 = 1200,
                        // which is over a limit of 1000 and blocks the sale.
                        if ((CreditoEjercido + Convert.ToDouble(txtSaldo.Text)) > LimiteCredito && (PermisoUsuario.Rows[0]["LimiteCredito"].ToString() == "0") && Convert.ToDecimal(txtSaldo.Text) > 0)
                        {
                            System.Windows.MessageBox.Show("No se puede generar la venta al cliente por las siguientes razones:\n- Tiene una Nota pendiente.\n- Tiene una Nota vencida.\n- Excede el limite de crédito.\n- Esta suspendido.");
                            return;
                        }
                        else
                        {
                            if (Convert.ToDouble(Cliente.Rows[0]["CreditoVencido"].ToString()) > 0 && (PermisoUsuario.Rows[0]["NotaVencida"].ToString() == "0") && Convert.ToDecimal(txtSaldo.Text) > 0)
                            {
                                System.Windows.MessageBox.Show("No se puede generar la venta al cliente por las siguientes razones:\n- Tiene una Nota pendiente.\n- Tiene una Nota vencida.\n- Excede el limite de crédito.\n- Esta suspendido.");
                                return;
                            }
                            else
                            {
                                if (PermisoUsuario.Rows[0]["NotaPendiente"].ToString() == "0" && CreditoEjercido > 0 && Convert.ToDecimal(txtSaldo.Text) > 0)
                                {
                                    System.Windows.MessageBox.Show("No se puede generar la venta al cliente por las siguientes razones:\n- Tiene una Nota pendiente.\n- Tiene una Nota vencida.\n- Excede el limite de crédito.\n- Esta suspendido.");
                                    return;
                                }
                                else
                                {
                                    // A flag of "2" lets the sale through but lists each condition
                                    // that holds in a single message.
                                    string msgDialog = "";
                                    if (PermisoUsuario.Rows[0]["NotaPendiente"].ToString() == "2" && CreditoEjercido > 0) msgDialog += "\n - Nota Pendiente";
                                    if (PermisoUsuario.Rows[0]["LimiteCredito"].ToString() == "2" && (CreditoEjercido + Convert.ToDouble(txtSaldo.Text)) > LimiteCredito) msgDialog += "\n - Limite Credito";
                                    if (PermisoUsuario.Rows[0]["NotaVencida"].ToString() == "2" && Convert.ToDouble(Cliente.Rows[0]["CreditoVencido"].ToString()) > 0) msgDialog += "\n - Nota Vencida";

                                    if (msgDialog != "")
                                    {
                                        System.Windows.MessageBox.Show("El Cliente tiene:" + msgDialog);
                                    }

                                    // Writes the exercised credit plus the balance, with a
                                    // negative balance clamped to 0. For example, 500 + 700 gives
                                    // 1200, while 500 with a balance of -50 stays 500.
                                    NuevoCreditoEjercido((CreditoEjercido + Math.Max(0d, Convert.ToDouble(txtSaldo.Text))), CodigoCliente);
                                }
                            }
                        }
                        if (Convert.ToDouble(txtSaldo.Text) > 0)
                            this.SaldoSync = true;
                    }

                    // These are copied only after every credit check has passed, so a blocked sale
                    // leaves the previous statics in place.
                    _total = txtTotal.Text;
                    _total2 = txtTotal2.Text;
                    _total3 = txtTotal3.Text;
                    _saldo = txtSaldo.Text;
                    _observaciones = txtObservaciones.Text;
                    _referencia = txtReferencia.Text;
                    _continuar = true;

                    double saldo2 = Convert.ToDouble(_saldo);

                    // Reader capture is stopped before closing. SessionBotonDialogo is set to
                    // "Aceptar" before the command bound to btnCancelar runs, so the caller can
                    // tell an accept from a cancel.
                    Stop();
                    App.SessionValor01Dialogo = cobrado.ToString();
                    App.SessionBotonDialogo = "Aceptar";
                    btnCancelar.Command.Execute(null);

                }
            }
            else
            {
                // Reached while a verification is pending. It re-evaluates the state instead of
                // accepting.
                procesarIcono();
            }
        }

        /// <summary>
        /// Consulta el cliente y obtiene su credito ejercido y su limite de credito
        /// </summary>
        private System.Data.DataTable LlenarTablaCliente(string codigo)
        {
            // On any exception, for example no matching row, this returns null and leaves
            // CreditoEjercido and LimiteCredito unchanged.
            try
            {
                string Error = "";
                // Single quotes in the code are doubled inside the literal. The other queries here
                // do the same for their values.
                string Consulta = "SELECT * FROM [Tabla]Clientes WHERE Codigo = '" + (codigo ?? "").Replace("'", "''") + "';";
                System.Data.DataTable dtConsulta = ad.RegistroConsultado(out Error, Consulta);
                CreditoEjercido = Convert.ToDouble(dtConsulta.Rows[0]["CreditoEjercido"].ToString());
                LimiteCredito = Convert.ToDouble(dtConsulta.Rows[0]["LimiteCredito"].ToString());
                return dtConsulta;
            }
            catch
            {
            }
            return null;

        }
        /// <summary>
        /// consulta los permisos del usuario indicado o del usuario actual
        /// </summary>
        private System.Data.DataTable PermisosUsuario(string user = "")
        {
            // An empty name means the session user. The Error from the query is not checked.
            if (user == "") user = App.SessionCurrentUser;
            string Error = "";
            string Consulta = "SELECT NotaPendiente, NotaVencida, LimiteCredito, EstatusSuspendido FROM usuarios WHERE Usuario  = '" + (user ?? "").Replace("'", "''") + "' AND CodigoEmpresa = '[Tabla]';";
            System.Data.DataTable dtConsulta = ad.RegistroConsultado(out Error, Consulta);
            return dtConsulta;
        }
        private bool verificarpermisosUsuarios()
        {
            System.Data.DataTable consultaUsuario = PermisosUsuario();

            // Returns true only when all four flags are "1". Any "0" or "2" makes procesarIcono
            // require verification.
            if (consultaUsuario.Rows[0]["NotaPendiente"].ToString() == "1"
                && consultaUsuario.Rows[0]["NotaVencida"].ToString() == "1"
                && consultaUsuario.Rows[0]["LimiteCredito"].ToString() == "1"
                && consultaUsuario.Rows[0]["EstatusSuspendido"].ToString() == "1")
                return true;
            else
                return false;
        }
        /// <summary>
        /// A failed update only shows a message, and the accept still completes.
        /// </summary>
        private void NuevoCreditoEjercido(double credito, string codigo)
        {
            try
            {
                string Update = "UPDATE [Tabla]clientes SET CreditoEjercido = " + Convert.ToString(credito) + ", FechaModificacionCredito = '" + _dateTime + "' WHERE Codigo = '" + (codigo ?? "").Replace("'", "''") + "'";
                ad.RegistroModificado(Update);
            }
            catch
            {
                System.Windows.MessageBox.Show("No se pudo actualizar CreditoEjercido");
            }
        }

        #region Obtener variables de ucCobro

        /// <summary>
        /// Must be called before the constructor, because loading prints and client data uses this
        /// value.
        /// </summary>
        public static void ObtenerCodigoCliente(string codigo)
        {
            CodigoCliente = codigo;
        }
        public static string obtenerTipoCobro()
        {
            return _tipoCobro;
        }
        public static string obtenerTipoCobro2()
        {
            return _tipoCobro2;
        }
        public static string obtenerTipoCobro3()
        {
            return _tipoCobro3;
        }
        public static string obtenerTotal()
        {
            return _total;
        }
        public static string obtenerTotal2()
        {
            return _total2;
        }
        public static string obtenerTotal3()
        {
            return _total3;
        }
        public static string obtenerSaldo()
        {
            return _saldo;
        }
        public static string obtenerObservaciones()
        {
            return _observaciones;
        }
        public static string obtenerReferencia()
        {
            return _referencia;
        }
        public static string obtenerDateTime()
        {
            return _dateTime;
        }

        /// <summary>
        /// Reserves a fresh "Cobros" consecutive on every call and overwrites _folio, whatever
        /// movement type the dialog was built with.
        /// </summary>
        public static string obtenerFolio()
        {
            DrasaLor.clsSelvenix.clsFolios fol = new DrasaLor.clsSelvenix.clsFolios();
            _folio = fol.Consecutivo("Cobros", "Folio", "FechaCreacion", "", "", "", "", "");
            if (App.SessionAplicacion == "WPF")
                _folio = "TMP" + _folio;
            return _folio;
        }

        public static bool SePresionoAceptar()
        {
            return _continuar;
        }
        #endregion

        #region textbox selectall
        /// <summary>
        /// Selecciona todo el contenido de un textbox cuando recibe el foco
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txt_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            var txt = sender as System.Windows.Controls.TextBox;
            txt.SelectAll();
        }
        #endregion

        #region Navegador de controles por enter
        /// <summary>
        /// Abilita el salto de foco con la tecla enter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tabulador(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var uiElement = e.OriginalSource as System.Windows.UIElement;
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                e.Handled = true;
                uiElement.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            }
        }
        #endregion

        /// <summary>
        /// Recalcula el saldo con los importes capturados
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtTotal_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Empty boxes count as 0. For example, a total of 1000 with 300, 200 and 100 gives a
            // balance of 400, and an overpayment gives a negative balance.
            decimal total = Convert.ToDecimal(txtTotal.Text == "" ? 0 : controllers.Helper.stringToDouble(txtTotal.Text));
            decimal total2 = Convert.ToDecimal(txtTotal2.Text == "" ? 0 : controllers.Helper.stringToDouble(txtTotal2.Text));
            decimal total3 = Convert.ToDecimal(txtTotal3.Text == "" ? 0 : controllers.Helper.stringToDouble(txtTotal3.Text));

            if (_TipoMovimiento == "Pagos")
                this.recivedTotal = Convert.ToDouble(total + total2 + total3);

            decimal saldo = Convert.ToDecimal(recivedTotal) - total - total2 - total3;
            txtSaldo.Text = saldo.ToString();
            cambioSaldo = Convert.ToDouble(saldo);
            // The verification state is re-evaluated only while no fingerprint has matched and the
            // icon is showing.
            if (!verificado && Icon.IsVisible)
            {
                procesarIcono();
            }
        }
        private void tipoCobroComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var combobox = sender as System.Windows.Controls.ComboBox;
            // Each item's Tag holds the type code that the caller reads through obtenerTipoCobro.
            _tipoCobro = ((System.Windows.Controls.ComboBoxItem)combobox.SelectedItem).Tag.ToString();
        }

        private void tipoCobro3ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var combobox = sender as System.Windows.Controls.ComboBox;
            _tipoCobro3 = ((System.Windows.Controls.ComboBoxItem)combobox.SelectedItem).Tag.ToString();
        }

        private void tipoCobro2ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var combobox = sender as System.Windows.Controls.ComboBox;
            _tipoCobro2 = ((System.Windows.Controls.ComboBoxItem)combobox.SelectedItem).Tag.ToString();
        }


        /// <summary>
        /// Inicia el llenado de la tabla de huellas y la captura de las mismas
        /// </summary>
        /// <param name="Codigo"></param>
        private void CaptarHuellas(string Codigo)
        {
            // huellas becomes true only if both the client prints and the user prints load.
            // Otherwise it stays false and the exception text is shown.
            try
            {
                string Error = "";
                string Consulta = "SELECT Huella FROM [Tabla]ClientesHuellas WHERE CodigoCliente = '" + (Codigo ?? "").Replace("'", "''") + "' AND Estado = 'Activo';";
                tabla = ad.RegistroConsultado(out Error, Consulta);
                verificacionUsuariosHuellas();
                huellas = true;
            }
            catch (Exception err)
            {
                huellas = false;
                System.Windows.MessageBox.Show(err.ToString());
            }
        }
        private void verificacionUsuariosHuellas()
        {
            string Error = "";
            // Takes the prints of every user of the session company, together with the user name
            // and the stored password.
            string Consulta = "SELECT usuarioshuellas.Huella, usuarios.Usuario, usuarios.Contrasena FROM usuarioshuellas INNER JOIN usuarios ON usuarioshuellas.NombreUsuario = usuarios.Usuario AND usuarios.CodigoEmpresa = '" + App.SessionCodigoEmpresa + "'";
            Ad.Aplicacion = "WPF"; Ad.DireccionBD = @"C:\Selvenix\PelviVan";
            tabla2 = Ad.RegistroConsultado(out Error, Consulta);
        }
        #region eventos de la biblioteca de huella
        /// <summary>
        /// Called by the DPFP capture once a sample is complete, so Process runs outside the UI
        /// thread.
        /// </summary>
        public void OnComplete(object Capture, string ReaderSerialNumber, DPFP.Sample Sample)
        {
            Process(Sample);
        }


        #region cancelar atoclosedialog
        private void btnCancelar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Stop();
        }
        #endregion
        #region Metodos de la libreria
        /// <summary>
        /// Start and Stop do nothing before Init has created Capturer, and they swallow any capture
        /// error.
        /// </summary>
        protected void Start()
        {
            if (Capturer != null)
            {
                try
                {
                    Capturer.StartCapture();
                }
                catch { }
            }
        }
        protected void Stop()
        {
            if (Capturer != null)
            {
                try
                {
                    Capturer.StopCapture();
                }
                catch { }
            }
        }
        /// <summary>
        /// Registering this control as the event handler is what routes OnComplete and the reader
        /// connect and disconnect events here.
        /// </summary>
        protected virtual void Init()
        {
            try
            {
                Capturer = new DPFP.Capture.Capture();			// Create a capture operation.
                ver = new DPFP.Verification.Verification();

                if (Capturer != null)
                    Capturer.EventHandler = this;					// Subscribe for capturing events.



            }
            catch
            {
                System.Windows.MessageBox.Show("Can't initiate capture operation!");
            }
        }
        private void Process(DPFP.Sample Sample)
        {
            string CadenaHuella = "";

            // Procesar la muestra y crear un conjunto de características para verificación
            DPFP.FeatureSet features = ExtractFeatures(Sample, DPFP.Processing.DataPurpose.Verification);

            // A sample of poor quality and prints that were never loaded both lead to the same
            // message in the else branch.
            if (features != null && huellas)
            {
                // One thread is made per sample. Each path below starts it at most once, because a
                // match breaks out of its loop.
                System.Threading.Thread proceso = new System.Threading.Thread(procesoBoton);
                DPFP.Verification.Verification.Result result = new DPFP.Verification.Verification.Result();

                // Client prints are tried first. A match sets state 3 and marks the operation as
                // verified.
                for (int i = 0; i < tabla.Rows.Count; i++)
                {
                    CadenaHuella = "";
                    CadenaHuella = tabla.Rows[i][0].ToString();
                    ByteAHuella = modelo.DeserializarByte(CadenaHuella);
                    HuellaAuxiliar.DeSerialize(ByteAHuella);
                    ver.Verify(features, HuellaAuxiliar, ref result);

                    if (result.Verified)
                    {
                        estaVerificando = false;
                        procesoIcono = 3;
                        proceso.Start();
                        verificado = true;
                        verificadoCliente = true;
                        break;
                    }
                }
                // If no client print matches, user prints are tried. A match stores the user's
                // name and decrypted password, and state 7 fills the form and focuses btnAceptar,
                // so btnAceptar_GotFocus runs the password check with those values.
                if (!result.Verified)
                {
                    for (int i = 0; i < tabla2.Rows.Count; i++)
                    {
                        CadenaHuella = "";
                        CadenaHuella = tabla2.Rows[i][0].ToString();
                        ByteAHuella = modelo.DeserializarByte(CadenaHuella);
                        HuellaAuxiliar.DeSerialize(ByteAHuella);
                        ver.Verify(features, HuellaAuxiliar, ref result);

                        if (result.Verified)
                        {
                            user = tabla2.Rows[i][1].ToString();
                            pass = ad.DesEncriptar(tabla2.Rows[i][2].ToString());
                            estaVerificando = false;
                            procesoIcono = 7;
                            proceso.Start();
                            verificadoUsuario = true;
                            break;
                        }
                    }
                    // When neither set matches, state 4 shows the rejection.
                    if (!result.Verified)
                    {
                        procesoIcono = 4;
                        proceso.Start();
                    }
                }

            }
            else
            {
                System.Windows.MessageBox.Show("No hay huellas de cliente registradas");
            }
        }
        protected DPFP.FeatureSet ExtractFeatures(DPFP.Sample Sample, DPFP.Processing.DataPurpose Purpose)
        {
            DPFP.Processing.FeatureExtraction Extractor = new DPFP.Processing.FeatureExtraction(); // Create a feature extractor
            DPFP.Capture.CaptureFeedback feedback = DPFP.Capture.CaptureFeedback.None;
            DPFP.FeatureSet features = new DPFP.FeatureSet();
            Extractor.CreateFeatureSet(Sample, Purpose, ref feedback, ref features);
            // Features are returned only when the extractor reports Good feedback. Otherwise the
            // result is null.
            if (feedback == DPFP.Capture.CaptureFeedback.Good)
                return features;
            else
                return null;
        }
        #endregion

        /// <summary>
        /// Passes only when the typed password equals the decrypted stored one and
        /// AprobacionCreditos is "1".
        /// </summary>
        private void verificacionUsuario()
        {

            string Error = "";
            string Error2 = "";
            string user = User.Text;
            string pass = Pass.Password;
            string userSql = (user ?? "").Replace("'", "''");
            System.Data.DataTable consultaPass = new System.Data.DataTable();
            System.Data.DataTable consultaUser = new System.Data.DataTable();

            Ad.Aplicacion = "WPF";
            Ad.DireccionBD = @"C:\Selvenix\PelviVan";
            consultaPass = Ad.RegistroConsultado(out Error, "SELECT Usuario, Contrasena FROM usuarios WHERE Usuario = '" + userSql + "';");
            consultaUser = ad.RegistroConsultado(out Error2, "SELECT AprobacionCreditos FROM usuarios WHERE Usuario = '" + userSql + "' AND CodigoEmpresa = '[Tabla]';");

            // If either query reports an error, nothing changes, not even the icon.
            if (Error2 == "" && Error == "")
            {
                System.Threading.Thread proceso = new System.Threading.Thread(procesoBoton);
                try
                {
                    if (pass == ad.DesEncriptar(consultaPass.Rows[0][1].ToString()) && consultaUser.Rows[0][0].ToString() == "1")
                    {
                        estaVerificando = false;
                        verificadoUsuario = true;
                        procesoIcono = 3;
                        // From here on, the credit checks in btnAceptar_Click use the approving
                        // user's flags instead of the session user's.
                        PermisoUsuario = PermisosUsuario(user);
                        proceso.Start();
                    }
                    else
                    {
                        procesoIcono = 4;
                        proceso.Start();
                    }
                }
                catch
                {
                    procesoIcono = 4;
                    proceso.Start();
                }
            }
        }
        #endregion
        #region funciones para el boton de veryficacion
        /// <summary>
        /// Focusing the accept button starts verification. Typed credentials are checked by
        /// password, and otherwise the state is re-evaluated.
        /// </summary>
        private void btnAceptar_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (App.SessionClientePredefinido == CodigoCliente && Convert.ToDecimal(txtSaldo.Text) > 0)
            {
            }
            else if (User.Text != "" && Pass.Password != "")
            {
                verificacionUsuario();
                Pass.Focus();
            }
            else if (!verificado)
            {
                procesarIcono();
            }

        }
        /// <summary>
        /// DEtermina cual debe ser el comportamiento del icono
        /// </summary>
        private void procesarIcono()
        {
            // The "cobranza" client never needs verification, so nothing changes for it.
            if (CodigoCliente != "cobranza")
            {
                // The capture is created on the first call and restarted on every call, so the
                // reader keeps listening while verification may be needed.
                if (Capturer == null)
                    Init();
                Start();
                System.Threading.Thread proceso = new System.Threading.Thread(procesoBoton);
                // The branches are tried in order. With a balance, client prints, a connected
                // reader and full permissions the state is 2, and without full permissions it is
                // 6. A balance without full permissions but with no reader or no client prints
                // gives state 5, the password fields. Anything else clears the icon with state 0.
                if (cambioSaldo > 0 && tabla.Rows.Count > 0 && lectorConectado && verificarpermisosUsuarios())
                {
                    estaVerificando = true;
                    procesoIcono = 2;
                    proceso.Start();


                }
                else if (cambioSaldo > 0 && tabla.Rows.Count > 0 && lectorConectado && !verificarpermisosUsuarios())
                {
                    estaVerificando = true;
                    procesoIcono = 6;
                    proceso.Start();

                }
                else if (cambioSaldo > 0 && !verificarpermisosUsuarios())
                {
                    estaVerificando = true;
                    procesoIcono = 5;
                    proceso.Start();
                    if (User.Text != "" && Pass.Password != "")
                        verificacionUsuario();
                }
                else
                {
                    estaVerificando = false;
                    procesoIcono = 0;
                    proceso.Start();

                }
            }

        }
        public void OnFingerGone(object Capture, string ReaderSerialNumber)
        {
        }

        public void OnFingerTouch(object Capture, string ReaderSerialNumber)
        {
        }

        public void OnReaderConnect(object Capture, string ReaderSerialNumber)
        {

            lectorConectado = true;

        }

        public void OnReaderDisconnect(object Capture, string ReaderSerialNumber)
        {
            lectorConectado = false;
        }

        public void OnSampleQuality(object Capture, string ReaderSerialNumber, DPFP.Capture.CaptureFeedback CaptureFeedback)
        {
        }
        /// <summary>
        /// Inicia un hilo que determina cual debe de ser el comportamiento del icono y 
        /// cambia las visivilidades de los campos de usuario y contraseña
        /// </summary>
        private void procesoBoton()
        {
            switch (procesoIcono)
            {
                case 0:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // State 0 hides the icon and squeezes User and Pass to a height of 2.
                        Icon.Visibility = Visibility.Hidden;
                        btnAceptar.IsEnabled = true;
                        labelMsg.Content = "";
                        User.Visibility = Visibility.Hidden;
                        Pass.Height = 2;
                        User.Height = 2;

                    }
                ));

                    break;
                case 1:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Icon.Kind = MaterialDesignThemes.Wpf.PackIconKind.FingerprintOff;
                        Icon.Visibility = Visibility.Visible;
                        btnAceptar.IsEnabled = false;
                        labelMsg.Content = "Verificación Requerida";
                        Icon.ToolTip = "Verificación Requerida";

                    }
                     ));
                    break;
                case 2:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Icon.Visibility = Visibility.Visible;
                        Icon.Kind = MaterialDesignThemes.Wpf.PackIconKind.FingerprintOff;
                        btnAceptar.IsEnabled = true;
                        labelMsg.Content = "Verificación Requerida";
                        Icon.ToolTip = "Verificación Requerida";

                    }
                 ));
                    break;
                case 3:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // State 3 only changes the icon and the message, and it leaves the icon
                        // visible as it was.
                        Icon.Kind = MaterialDesignThemes.Wpf.PackIconKind.Check;
                        btnAceptar.IsEnabled = true;
                        labelMsg.Content = "Verificación Correcta";
                        Icon.ToolTip = "Usuario Verificado";

                    }
                    ));
                    break;
                case 4:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // State 4 does not touch btnAceptar.IsEnabled, so the button keeps its
                        // previous state.
                        Icon.Visibility = Visibility.Visible;
                        Icon.Kind = MaterialDesignThemes.Wpf.PackIconKind.CloseThick;
                        labelMsg.Content = "Verificación incorrecta, intente de nuevo.";
                        Icon.ToolTip = "Verificación Denegada";

                    }
                    ));
                    break;
                case 5:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        User.Visibility = Visibility.Visible;
                        Pass.Visibility = Visibility.Visible;
                        User.Height = 40;
                        Pass.Height = 40;
                        labelMsg.Content = "Verificación Necesaria";
                        User.Focus();
                    }
                    ));
                    break;
                case 6:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Icon.Kind = MaterialDesignThemes.Wpf.PackIconKind.FingerprintOff;
                        Icon.Visibility = Visibility.Visible;
                        User.Visibility = Visibility.Visible;
                        Pass.Visibility = Visibility.Visible;
                        User.Height = 40;
                        Pass.Height = 40;
                        labelMsg.Content = "Verificación Necesaria";
                        User.Focus();
                    }
                    ));
                    break;
                case 7:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // State 7 puts the matched credentials in the fields, and focusing
                        // btnAceptar starts the password check.
                        User.Text = user;
                        Pass.Password = pass;
                        btnAceptar.Focus();
                    }
                        ));
                    break;
                default:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Icon.Visibility = Visibility.Hidden;
                        btnAceptar.IsEnabled = true;
                        labelMsg.Content = "";
                    }
                ));
                    break;
            }
        }
        #endregion
        private void txtTotal_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Leaving the first amount applies the same full-payment rule as accepting. Otherwise
            // it re-evaluates the verification state.
            if (App.SessionClientePredefinido == CodigoCliente && Convert.ToDecimal(txtSaldo.Text) > 0)
            {
                System.Windows.MessageBox.Show("No se puede generar la venta, el cobro para este cliente se debe pagar en su totalidad.");
            }
            else
            {
                procesarIcono();
            }
        }
    }
}


#pragma warning restore 1591
