/*
 * Runs the payment dialog for a sale or a supplier payment: the user splits the amount owed among
 * a cash field and two other tender fields, the remaining balance is recalculated on every edit,
 * and on accept the results are copied into static fields that callers read through the static
 * getters after the dialog closes. For movements other than "Pagos" it loads the customer's credit
 * figures and the current user's permission row, warns or blocks when credit rules apply, and can
 * require approval by a fingerprint through the DPFP capture callbacks or by a typed user name and
 * password. Approval progress is kept in procesoIcono, which a worker thread hands to procesoBoton
 * to update the icon, message and controls on the UI dispatcher. ObtenerCodigoCliente must be
 * called before the constructor, because the constructor reads the static customer code.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using PelviVan.controllers;

namespace PelviVan.ucPopups
{
    public partial class ucCobro : UserControl, DPFP.Capture.EventHandler
    {
        /// <summary>
        /// True from construction until accept or cancel finishes; read from outside through
        /// ObtenerStatusCobro.
        /// </summary>
        public static bool cobrando = false;
        /// <summary>
        /// Default tender tags for the three amount fields, replaced by the Tag of the item chosen
        /// in each combo box; being static, a choice carries over to later dialogs until changed
        /// again.
        /// </summary>
        private static string _tipoCobro = "01";
        private static string _tipoCobro2 = "08";
        private static string _tipoCobro3 = "28";
        /// <summary>
        /// Snapshot of the text boxes taken only when accept passes every check; static so the
        /// caller can read it after this control is gone.
        /// </summary>
        private static string _total = "";
        private static string _total2 = "";
        private static string _total3 = "";
        private static string _saldo = "";
        private static string _referencia = "";
        private static string _tipoabono = "";
        private static string _observaciones = "";
        private static string _dateTime = "";
        private static string _folio = "";
        /// <summary>
        /// Reset to false by loadValores and set to true only on a successful accept, so
        /// SePresionoAceptar tells the caller whether the payment was confirmed.
        /// </summary>
        private static bool _continuar = false;
        /// <summary>
        /// Set through ObtenerCodigoCliente; the value "cobranza" skips the customer lookup, the
        /// credit checks and the approval icon.
        /// </summary>
        private static string CodigoCliente = "";
        private static string cambio = "";
        /// <summary>
        /// Points granted by the last accepted payment; reset to zero on every accept before
        /// promotions are applied.
        /// </summary>
        private static decimal puntos = 0m;
        /// <summary>
        /// True only when both fingerprint queries ran without an exception; Process refuses to
        /// match while it is false.
        /// </summary>
        private static bool huellas;

        private DrasaLor.clsSelvenix.clsFolios Folios;
        private byte[] ByteAHuella;
        /// <summary>
        /// One template object reused for every stored fingerprint; it is deserialized again before
        /// each comparison.
        /// </summary>
        private DPFP.Template HuellaAuxiliar;
        private clsAccesoDatos ad;
        private clsAccesoDatosGeneral Ad;
        private clsWpfModelo modelo;
        /// <summary>
        /// tabla holds the customer's active fingerprints in column 0; tabla2 holds user
        /// fingerprints, user names and encrypted passwords in columns 0, 1 and 2, read by position
        /// in Process.
        /// </summary>
        private DataTable tabla;
        private DataTable tabla2;
        private DataTable Cliente;
        /// <summary>
        /// Permission row that the credit checks on accept read; after a password approval it is
        /// replaced by the approving user's row.
        /// </summary>
        private DataTable PermisoUsuario;
        /// <summary>
        /// Set to true when an accepted payment leaves a positive balance that was added to the
        /// customer's exercised credit.
        /// </summary>
        public bool SaldoSync;
        /// <summary>
        /// Amount owed. For "Pagos" CalcularSaldo overwrites it with the sum of the three fields,
        /// so the balance there is always zero.
        /// </summary>
        private double recivedTotal;
        private string _TipoMovimiento;
        private DataTable DatosCliente;
        private DPFP.Capture.Capture Capturer;
        private DPFP.Verification.Verification ver;
        /// <summary>
        /// Numeric copy of the last calculated balance; a positive value is what makes
        /// procesarIcono ask for credit approval.
        /// </summary>
        private double cambioSaldo = 0d;
        /// <summary>
        /// Becomes true once a digit is typed into the cash field; from then on, edits to the other
        /// fields no longer auto-fill cash.
        /// </summary>
        private bool EfectivoModificado = false;
        private bool lectorConectado = false;
        /// <summary>
        /// While true, pressing accept re-evaluates the approval state instead of completing the
        /// payment.
        /// </summary>
        private bool estaVerificando = false;
        /// <summary>
        /// Re-entrancy guard for TextChanged. It starts true so the values written during
        /// construction do not trigger a recalculation before the controls are ready.
        /// </summary>
        private bool CalculandoTotales = true;
        private double CreditoEjercido = 0d;
        private double LimiteCredito = 0d;
        private bool UsarPuntos = false;
        /// <summary>
        /// Set when the accept button gets focus, so the next arrow keypress handled by
        /// TabuladorArribaAbajo is ignored once.
        /// </summary>
        private bool FocoEnAceptar = false;
        /// <summary>
        /// The keypad handlers use these two fields: MontoSeleccionado names the field that last
        /// got focus, and MontoModificado decides whether a button replaces that field's text or
        /// builds on it.
        /// </summary>
        private bool MontoModificado = false;
        private string MontoSeleccionado = "";
        private bool verificado = false;
        /// <summary>
        /// Display code that procesoBoton switches on; mensajeIcono is the text it shows for codes
        /// 4, 5 and 6.
        /// </summary>
        private int procesoIcono = 0;
        private string mensajeIcono = "";
        /// <summary>
        /// Credentials taken from a matched user fingerprint and written into the login boxes by
        /// display code 7.
        /// </summary>
        private string user = "";
        private string pass = "";

        public ucCobro(double saldo, string TipoMovimiento = "Cobros")
        {
            cobrando = true;
            // Fixes the thread culture so every Convert.ToDecimal and ToString in this control
            // parses and formats amounts with the es-MX rules.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX");
            InitializeComponent();
            recivedTotal = saldo;
            _TipoMovimiento = TipoMovimiento;
            Folios = new DrasaLor.clsSelvenix.clsFolios();
            // The constructor reserves a folio only for display; in a WPF session the folio gets a
            // TMP prefix.
            _folio = Folios.Consecutivo(_TipoMovimiento, "Folio", "FechaCreacion", "", "", "", "", "");
            if (App.SessionAplicacion == "WPF")
                _folio = "TMP" + _folio;
            ad = new clsAccesoDatos();
            Ad = new clsAccesoDatosGeneral();
            // Supplier payments skip fingerprints, customer data and permissions, so Cliente stays
            // null and ValidarCreditos returns at once.
            if (TipoMovimiento != "Pagos")
            {
                HuellaAuxiliar = new DPFP.Template();
                ByteAHuella = new byte[0];
                modelo = new clsWpfModelo();
                huellas = false;
                CaptarHuellas(CodigoCliente);
                // LlenarTablaCliente also fills CreditoEjercido and LimiteCredito, which
                // ValidarCreditos and the accept checks need later.
                Cliente = LlenarTablaCliente(CodigoCliente);
                PermisoUsuario = PermisosUsuario("");
            }
            // Runs while CalculandoTotales is still true, so writing the total into the cash field
            // does not recalculate.
            loadValores();
            string error = "";
            if (CodigoCliente != "cobranza" && TipoMovimiento != "Pagos")
            {
                DatosCliente = new DataTable();
                // Expects exactly one customer row. An empty Puntos value is replaced by "0" so
                // the later decimal conversions of the points do not fail.
                DatosCliente = ad.RegistroConsultado(out error, "SELECT * FROM [Tabla]clientes WHERE codigo = '" + Sql(CodigoCliente) + "'");
                if (DatosCliente.Rows[0]["Puntos"].ToString() == "")
                    DatosCliente.Rows[0]["Puntos"] = "0";
            }
            // From here on, user edits recalculate the balance. ValidarCreditos only shows
            // warnings and never blocks.
            CalculandoTotales = false;
            ValidarCreditos();
        }

        /// <summary>
        /// Doubles each single quote so the value fits inside a quoted SQL literal, for example
        /// O'Neil becomes O''Neil; null becomes an empty string.
        /// </summary>
        private static string Sql(string valor)
        {
            return valor == null ? "" : valor.Replace("'", "''");
        }

        /// <summary>
        /// Collects every rule that applies into one newline-separated bottom message without
        /// blocking anything. For example, with CreditoEjercido 500, balance 300 and limit 700, 800
        /// &gt; 700 adds the limit line and 500 &gt; 0 adds the pending-note line.
        /// </summary>
        private void ValidarCreditos()
        {
            if (Cliente == null)
                return;
            string mensaje = "";
            if (Cliente.Rows[0]["Estado"].ToString() != "Activo")
            {
                if (mensaje != "") mensaje += "\n";
                mensaje += "El cliente esta suspendido o eliminado.";
            }
            if (CreditoEjercido + Convert.ToDouble(txtSaldo.Text) > LimiteCredito)
            {
                if (mensaje != "") mensaje += "\n";
                mensaje += "El cliente excede su limite de credito con esta nota.";
            }
            if (Convert.ToDouble(Cliente.Rows[0]["CreditoVencido"].ToString()) > 0d)
            {
                if (mensaje != "") mensaje += "\n";
                mensaje += "El cliente tiene una nota vencida.";
            }
            if (CreditoEjercido > 0d)
            {
                if (mensaje != "") mensaje += "\n";
                mensaje += "El cliente tiene una nota pendiente.";
            }
            if (mensaje != "")
                MensajeAbajo(mensaje);
        }

        /// <summary>
        /// Date and time come from the data layer's clock rather than the local clock; each picker
        /// keeps only its own part.
        /// </summary>
        private void loadValores()
        {
            clsAccesoDatos datos = new clsAccesoDatos();
            DateTime fecha = datos.Fecha();
            fechaCobroDatepicker.SelectedDate = Convert.ToDateTime(fecha.ToString("dd-MM-yyyy"));
            horaTimePicker.SelectedTime = Convert.ToDateTime(fecha.ToString("HH:mm:ss"));
            txtTotal.Text = recivedTotal.ToString();
            // The bill-button toggle starts from the stored configuration, with its current state
            // as the fallback.
            tglMostrarBotonesBilletes.IsChecked = Convert.ToBoolean(datos.DatoConfiguracion("MostrarBotonesBilletes", tglMostrarBotonesBilletes.IsChecked.ToString(), ""));
            string tipo = "Cobro";
            // Supplier payments allow cash only and show the reference and payment-type inputs.
            if (_TipoMovimiento == "Pagos")
            {
                txtTotal2.IsEnabled = false;
                txtTotal3.IsEnabled = false;
                txtReferencia.Visibility = Visibility.Visible;
                cmbTipoAbono.Visibility = Visibility.Visible;
                tipo = "Pago";
            }
            labelFolio.Content = "Folio del " + tipo + ": " + _folio;
            txtTotal.Focus();
            // Defaults the dialog result to "Cancelar", so closing the dialog any way other than a
            // successful accept reads as a cancel.
            App.SessionBotonDialogo = "Cancelar";
            _continuar = false;
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            // Passing "txtTotal" makes CalcularSaldo leave the cash field as typed, so the balance
            // reflects exactly what the user entered.
            CalcularSaldo("txtTotal");
            // The predefined customer must pay in full; any positive balance stops the accept
            // here.
            if (App.SessionClientePredefinido == CodigoCliente && Convert.ToDecimal(txtSaldo.Text) > 0m)
            {
                MensajeAbajo("No se puede generar la venta, el cobro para este cliente se debe pagar en su totalidad.");
                txtTotal.Focus();
                return;
            }

            // If approval is still pending, this branch is skipped and procesarIcono runs instead.
            if (!estaVerificando)
            {
                decimal efectivo = txtTotal.Text == "" ? 0m : Helper.stringToDecimal(txtTotal.Text);
                decimal monto2 = txtTotal2.Text == "" ? 0m : Helper.stringToDecimal(txtTotal2.Text);
                decimal monto3 = txtTotal3.Text == "" ? 0m : Helper.stringToDecimal(txtTotal3.Text);
                // The two non-cash tenders may not exceed the total. Example: total 100, field two
                // 80 and field three 30 give -10, which is rejected.
                decimal restante = Convert.ToDecimal(recivedTotal) - monto2 - monto3;
                if (restante < 0m || efectivo < 0m || monto2 < 0m || monto3 < 0m)
                {
                    MensajeAbajo("La cantidad de vale o tarjeta es mayor al saldo, corrigela");
                    txtTotal3.Focus();
                    return;
                }

                if (efectivo > 0m && _TipoMovimiento != "Pagos")
                {
                    // The cash-control result is split on "|": "Maximo" blocks the accept, and
                    // "Aviso" shows the amount from the second part and runs the cancel command.
                    string controlEfectivo = Helper.control_Efectivo();
                    string[] partes = controlEfectivo.Split('|');
                    if (partes[0] == "Maximo")
                    {
                        MensajeAbajo("Se ha alcanzado el maximo de efectivo en caja, realice un retiro para poder continuar");
                        return;
                    }
                    if (partes[0] == "Aviso")
                    {
                        MensajeAbajo("Se ha superado la cantidad de " + partes[1] + " en caja, realice un retiro para continuar");
                        btnCancelar.Command.Execute(null);
                    }
                }

                // Cash beyond the total is change, not collected money. Example: total 100 paid
                // with 150 cash records 100 as collected.
                decimal cobrado = efectivo + monto2 + monto3;
                cobrado = cobrado > Convert.ToDecimal(recivedTotal) ? Convert.ToDecimal(recivedTotal) : cobrado;
                DateTime fecha = Convert.ToDateTime(fechaCobroDatepicker.SelectedDate.ToString());
                DateTime hora = Convert.ToDateTime(horaTimePicker.SelectedTime.ToString());
                // Adds the hour, minute and second from the time picker to the date from the date
                // picker; the result is stored as yyyy-MM-dd HH:mm:ss and NuevoCreditoEjercido
                // uses it.
                DateTime fechaHora = fecha.AddHours(hora.Hour);
                fechaHora = fechaHora.AddMinutes(hora.Minute);
                fechaHora = fechaHora.AddSeconds(hora.Second);
                _dateTime = fechaHora.ToString("yyyy-MM-dd HH:mm:ss");

                // Credit rules apply only to a real customer on a sale or collection.
                if (CodigoCliente != "cobranza" && _TipoMovimiento != "Pagos")
                {
                    if (Cliente == null)
                    {
                        MensajeAbajo("No se pudo leer el crédito del cliente.");
                        return;
                    }
                    // The first note of this customer that still has a balance is quoted in the
                    // messages as the related note.
                    string consultaNota = "SELECT TOP 1 Folio FROM [Tabla]documentoventa WHERE ReceptorFacturacion = '" + Sql(CodigoCliente) + "' AND Saldo > 0";
                    string notaRelacionada = ad.DatoTablas(consultaNota, "");
                    string permisoLimite = PermisoUsuario.Rows[0]["LimiteCredito"].ToString();
                    string permisoVencida = PermisoUsuario.Rows[0]["NotaVencida"].ToString();
                    string permisoPendiente = PermisoUsuario.Rows[0]["NotaPendiente"].ToString();

                    // Permission codes "0" and "4" block the accept when the balance is positive;
                    // the first rule that matches returns and later rules are not checked.
                    if (CreditoEjercido + Convert.ToDouble(txtSaldo.Text) > LimiteCredito && (permisoLimite == "0" || permisoLimite == "4") && Convert.ToDecimal(txtSaldo.Text) > 0m)
                    {
                        MensajeAbajo("No se puede generar la venta al cliente por las siguientes razones:\n- Excede el limite de crédito. \n Nota relacionada: " + notaRelacionada);
                        return;
                    }
                    if (Convert.ToDouble(Cliente.Rows[0]["CreditoVencido"].ToString()) > 0d && (permisoVencida == "0" || permisoVencida == "4") && Convert.ToDecimal(txtSaldo.Text) > 0m)
                    {
                        MensajeAbajo("No se puede generar la venta al cliente por las siguientes razones:\n- Tiene una Nota vencida.\n Nota relacionada: " + notaRelacionada);
                        return;
                    }
                    if ((permisoPendiente == "0" || permisoPendiente == "4") && CreditoEjercido > 0d && Convert.ToDecimal(txtSaldo.Text) > 0m)
                    {
                        MensajeAbajo("No se puede generar la venta al cliente por las siguientes razones:\n- Tiene una Nota pendiente.\n Nota relacionada: " + notaRelacionada);
                        return;
                    }

                    // Codes "2" and "3" only warn: every matching rule goes into one message and
                    // the accept continues.
                    string avisos = "";
                    if ((permisoPendiente == "2" || permisoPendiente == "3") && CreditoEjercido > 0d)
                        avisos += "\n - Nota Pendiente";
                    if ((permisoLimite == "2" || permisoLimite == "3") && CreditoEjercido + Convert.ToDouble(txtSaldo.Text) > LimiteCredito)
                        avisos += "\n - Limite Credito";
                    if ((permisoVencida == "2" || permisoVencida == "3") && Convert.ToDouble(Cliente.Rows[0]["CreditoVencido"].ToString()) > 0d)
                        avisos += "\n - Nota Vencida";
                    if (avisos != "")
                        MensajeAbajo("El Cliente tiene:" + avisos);

                    // Stores the new absolute exercised credit. Math.Max keeps an overpayment from
                    // lowering it, so 500 plus a balance of -20 stays 500.
                    NuevoCreditoEjercido(CreditoEjercido + Math.Max(0d, Convert.ToDouble(txtSaldo.Text)), CodigoCliente);
                    if (Convert.ToDouble(txtSaldo.Text) > 0d)
                        SaldoSync = true;
                }

                // These values become visible to the caller through the static getters only after
                // every check above has passed.
                _total = txtTotal.Text;
                _total2 = txtTotal2.Text;
                _total3 = txtTotal3.Text;
                _saldo = txtSaldo.Text;
                _observaciones = txtObservaciones.Text;
                _referencia = txtReferencia.Text;
                _tipoabono = cmbTipoAbono.Text;
                _continuar = true;

                // The balance is captured before points are added so that the change can be worked
                // out afterwards.
                double saldoFinal = Convert.ToDouble(_saldo);
                DataTable promociones = new DataTable();
                string error = "";
                promociones = ad.RegistroConsultado(out error, "SELECT * FROM [Tabla]promociones WHERE TipoPromocion = 'Puntos' ORDER BY prioridad DESC");
                puntos = 0m;
                UsarPuntos = false;
                // Points are granted only when the payment is fully covered, a points promotion
                // exists and the customer is not the predefined one.
                if (promociones.Rows.Count > 0 && Convert.ToDecimal(_saldo) <= 0m && App.SessionClientePredefinido != CodigoCliente)
                {
                    string montoPuntos = "";
                    // A negative balance is change, so points are based on cash minus change.
                    // Example: cash 120 and balance -20 give 100.
                    if (Convert.ToDecimal(_saldo) < 0m)
                        montoPuntos = Convert.ToString(Convert.ToDecimal(_total) + Convert.ToDecimal(_saldo));
                    else
                        montoPuntos = _total;
                    // Because of ORDER BY prioridad DESC, AgregarPuntos uses row 0, the promotion
                    // with the highest priority.
                    AgregarPuntos(montoPuntos, promociones);
                }

                // Reports the collected amount and the "Aceptar" result to the caller through
                // session values, then closes the host dialog.
                App.SessionValor01Dialogo = cobrado.ToString();
                App.SessionBotonDialogo = "Aceptar";
                btnCancelar.Focus();
                DialogHost.CloseDialogCommand.Execute(this, this);

                clsConfiguracion configuracion = new clsConfiguracion();
                // Change is the negated balance, so a balance of -20 gives "20"; the "Cambio: "
                // prefix is added only when the balance is below 1 and MostrarCambio is enabled.
                if (saldoFinal < 1d && configuracion.obtenerConfiguracionCheckbox("MostrarCambio", "", ""))
                    cambio = "Cambio: " + Convert.ToString(saldoFinal * -1d);
                else
                    cambio = Convert.ToString(saldoFinal * -1d);
            }
            else
            {
                procesarIcono();
            }
            // The reader is stopped and disposed in both branches, and the payment is marked as no
            // longer in progress.
            Stop();
            End();
            cobrando = false;
        }

        /// <summary>
        /// A focus arriving with both credentials filled, including those filled by a fingerprint
        /// match, starts the password check; otherwise the icon is refreshed unless approval is
        /// already done.
        /// </summary>
        private void btnAceptar_GotFocus(object sender, RoutedEventArgs e)
        {
            FocoEnAceptar = true;
            if (App.SessionClientePredefinido == CodigoCliente && Convert.ToDecimal(txtSaldo.Text) > 0m)
                return;
            if (User.Text != "" && Pass.Password != "")
            {
                verificacionUsuario();
                Pass.Focus();
            }
            else if (!verificado)
            {
                procesarIcono();
            }
        }

        private void MensajeAbajo(string Mensaje)
        {
            txtMensaje.Text = Mensaje;
            draMensajes.IsBottomDrawerOpen = true;
        }

        /// <summary>
        /// The points expire 365 days after the current date, formatted with the configured
        /// FormatoFecha.
        /// </summary>
        private void AgregarPuntos(string efectivo, DataTable promociones)
        {
            string caducidad = ad.FechaActual();
            DateTime fechaCaducidad = Convert.ToDateTime(caducidad);
            fechaCaducidad = fechaCaducidad.AddDays(365d);
            caducidad = fechaCaducidad.ToString(ad.DatoConfiguracion("FormatoFecha", "", ""));
            string montoOtorgado = promociones.Rows[0]["MontoOtorgado"].ToString();
            string tipoAplicacion = promociones.Rows[0]["TipoAplicacion"].ToString();
            string factorAumento = promociones.Rows[0]["FactorAumento"].ToString();
            decimal puntosOtorgados = 0m;
            // "Porcentaje" grants a share of the amount, any other type grants a fixed amount.
            // Example: MontoOtorgado 5 on 200 gives 10 points, and FactorAumento 2 makes it 20; a
            // factor of zero or less is ignored.
            if (tipoAplicacion == "Porcentaje")
            {
                puntosOtorgados = Convert.ToDecimal(montoOtorgado) / 100m;
                puntosOtorgados *= Convert.ToDecimal(efectivo);
            }
            else
            {
                puntosOtorgados = Convert.ToDecimal(montoOtorgado);
            }
            if (Convert.ToDecimal(factorAumento) > 0m)
                puntosOtorgados *= Convert.ToDecimal(factorAumento);
            // The points are added to the stored total through a subquery rather than replacing
            // it.
            ad.RegistroModificado("UPDATE [Tabla]clientes SET Puntos = ((SELECT Puntos FROM [Tabla]clientes WHERE Codigo = '" + Sql(CodigoCliente) + "') + " + puntosOtorgados.ToString() + "), FechaCaducidadPuntos = '" + Sql(caducidad) + "' WHERE Codigo = '" + Sql(CodigoCliente) + "'", "", "");
            puntos = puntosOtorgados;
        }

        /// <summary>
        /// Any failure, such as no matching row or a non-numeric credit value, returns null;
        /// callers treat null as unreadable credit.
        /// </summary>
        private DataTable LlenarTablaCliente(string codigo)
        {
            try
            {
                string error = "";
                string consulta = "SELECT * FROM [Tabla]Clientes WHERE Codigo = '" + Sql(codigo) + "';";
                DataTable clientes = ad.RegistroConsultado(out error, consulta);
                CreditoEjercido = Convert.ToDouble(clientes.Rows[0]["CreditoEjercido"].ToString());
                LimiteCredito = Convert.ToDouble(clientes.Rows[0]["LimiteCredito"].ToString());
                return clientes;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// An empty user name means the user of the current session.
        /// </summary>
        private DataTable PermisosUsuario(string user = "")
        {
            if (user == "")
                user = App.SessionCurrentUser;
            string error = "";
            string consulta = "SELECT NotaPendiente, NotaVencida, LimiteCredito, EstatusSuspendido, AprobacionCreditos FROM usuarios WHERE Usuario  = '" + Sql(user) + "' AND CodigoEmpresa = '[Tabla]';";
            return ad.RegistroConsultado(out error, consulta);
        }

        /// <summary>
        /// Returns true when no rule needs approval. The rules are checked in order and the first
        /// match sets mensajeIcono. The first two rules read a fresh row for the session user, and
        /// the last two read the PermisoUsuario field.
        /// </summary>
        private bool verificarpermisosUsuarios()
        {
            DataTable permisos = PermisosUsuario("");
            string consulta = "SELECT TOP 1 Folio FROM [Tabla]documentoventa WHERE ReceptorFacturacion = '" + Sql(CodigoCliente) + "' AND Saldo > 0";
            string nota = ad.DatoTablas(consulta, "");
            if (permisos.Rows[0]["AprobacionCreditos"].ToString() != "1")
            {
                mensajeIcono = "Sin Permiso 'AprobacionCreditos'";
            }
            else if ((permisos.Rows[0]["NotaPendiente"].ToString() == "0" || permisos.Rows[0]["NotaPendiente"].ToString() == "4") && CreditoEjercido > 0d && Convert.ToDecimal(txtSaldo.Text) > 0m)
            {
                mensajeIcono = "Nota Pendiente " + nota;
            }
            else if ((PermisoUsuario.Rows[0]["LimiteCredito"].ToString() == "2" || PermisoUsuario.Rows[0]["LimiteCredito"].ToString() == "3") && CreditoEjercido + Convert.ToDouble(txtSaldo.Text) > LimiteCredito)
            {
                mensajeIcono = "Excede limite credito: $ " + (CreditoEjercido + Convert.ToDouble(txtSaldo.Text));
            }
            else if ((PermisoUsuario.Rows[0]["NotaVencida"].ToString() == "2" || PermisoUsuario.Rows[0]["NotaVencida"].ToString() == "3") && Convert.ToDouble(Cliente.Rows[0]["CreditoVencido"].ToString()) > 0d)
            {
                mensajeIcono = "Notas Vencidas por: $ " + Cliente.Rows[0]["CreditoVencido"].ToString();
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overwrites the credit with an absolute value and stamps it with _dateTime, so it must
        /// run after btnAceptar has set that field.
        /// </summary>
        private void NuevoCreditoEjercido(double credito, string codigo)
        {
            try
            {
                string consulta = "UPDATE [Tabla]clientes SET CreditoEjercido = " + Convert.ToString(credito) + ", FechaModificacionCredito = '" + Sql(_dateTime) + "' WHERE Codigo = '" + Sql(codigo) + "'";
                ad.RegistroModificado(consulta, "", "");
            }
            catch
            {
                MensajeAbajo("No se pudo actualizar CreditoEjercido");
            }
        }

        /// <summary>
        /// Must be called before a dialog is built, since the constructor loads the customer from
        /// this value.
        /// </summary>
        public static void ObtenerCodigoCliente(string codigo)
        {
            CodigoCliente = codigo;
        }

        public static bool ObtenerStatusCobro()
        {
            return cobrando;
        }

        public static string obtenerTipoCobro()
        {
            return _tipoCobro;
        }

        public static decimal obtenerPuntos()
        {
            return puntos;
        }

        public static string obtenerTipoCobro2()
        {
            return _tipoCobro2;
        }

        public static string obtenerTipoCobro3()
        {
            return _tipoCobro3;
        }

        /// <summary>
        /// These getters return values captured at the last successful accept; they keep those
        /// values across dialogs until the next accept replaces them.
        /// </summary>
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

        public static string obtenerTipoAbono()
        {
            return _tipoabono;
        }

        public static string obtenerDateTime()
        {
            return _dateTime;
        }

        public static string obtenerCambio()
        {
            return cambio;
        }

        /// <summary>
        /// Each call reserves a new consecutive folio and overwrites the one shown by the open
        /// dialog.
        /// </summary>
        public static string obtenerFolio(string TipoMovimiento = "Cobros")
        {
            DrasaLor.clsSelvenix.clsFolios folios = new DrasaLor.clsSelvenix.clsFolios();
            _folio = folios.Consecutivo(TipoMovimiento, "Folio", "FechaCreacion", "", "", "", "", "");
            if (App.SessionAplicacion == "WPF")
                _folio = "TMP" + _folio;
            return _folio;
        }

        public static bool SePresionoAceptar()
        {
            return _continuar;
        }

        /// <summary>
        /// Selects the whole text and clears MontoModificado, so the next keypad digit replaces the
        /// amount instead of appending to it.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox caja = sender as TextBox;
            caja.SelectAll();
            MontoModificado = false;
            MontoSeleccionado = caja.Name;
        }

        /// <summary>
        /// Up moves from cash to field two to field three, Down moves back and then to the accept
        /// button, and Return moves to the next element.
        /// </summary>
        private void TabuladorArribaAbajo(object sender, KeyEventArgs e)
        {
            if (FocoEnAceptar)
            {
                FocoEnAceptar = false;
                return;
            }
            TextBox caja = sender as TextBox;
            if (e.Key == Key.Up)
            {
                if (caja.Name == "txtTotal") txtTotal2.Focus();
                else if (caja.Name == "txtTotal2") txtTotal3.Focus();
            }
            else if (e.Key == Key.Down)
            {
                if (caja.Name == "txtTotal3") txtTotal2.Focus();
                else if (caja.Name == "txtTotal2") txtTotal.Focus();
                else if (caja.Name == "txtTotal") btnAceptar.Focus();
            }
            else if (e.Key == Key.Return)
            {
                Tabulador(sender, e);
            }
        }

        private void txtTotal_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox caja = sender as TextBox;
            // Guards against null arguments, since other handlers call this method directly.
            if (caja == null || e == null)
                return;
            // Only digit keys in the cash field stop the automatic cash fill; the period on the
            // main keyboard is not counted by esTeclaNumerica.
            if (caja.Name == "txtTotal" && esTeclaNumerica(e.Key))
                EfectivoModificado = true;
        }

        private void Tabulador(object sender, KeyEventArgs e)
        {
            UIElement elemento = e.OriginalSource as UIElement;
            if (e.Key == Key.Return)
            {
                // Marking the key as handled stops Return from also reaching the focused control
                // after focus moves on.
                e.Handled = true;
                elemento.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Example: total 100 with field two at 30 and cash never typed gives cash 70 and balance
        /// 0. Typing 120 in cash with nothing else gives balance -20, which is change.
        /// </summary>
        private void CalcularSaldo(string txtName)
        {
            CalculandoTotales = true;
            decimal efectivo = Convert.ToDecimal(txtTotal.Text == "" ? 0d : Helper.stringToDouble(txtTotal.Text));
            decimal monto2 = Convert.ToDecimal(txtTotal2.Text == "" ? 0d : Helper.stringToDouble(txtTotal2.Text));
            decimal monto3 = Convert.ToDecimal(txtTotal3.Text == "" ? 0d : Helper.stringToDouble(txtTotal3.Text));
            if (_TipoMovimiento == "Pagos")
                recivedTotal = Convert.ToDouble(efectivo + monto2 + monto3);
            // The cash field is auto-filled with the remainder, floored at zero, only when cash
            // was never typed, the edit came from another field and this is not a supplier
            // payment.
            if (!EfectivoModificado && txtName != "txtTotal" && _TipoMovimiento != "Pagos")
            {
                decimal restante = Convert.ToDecimal(recivedTotal) - monto2 - monto3;
                if (restante < 0m)
                    restante = 0m;
                // Writing here fires TextChanged, but CalculandoTotales is true, so no second
                // calculation starts.
                txtTotal.Text = restante.ToString();
                efectivo = restante;
            }
            decimal saldo = Convert.ToDecimal(recivedTotal) - efectivo - monto2 - monto3;
            txtSaldo.Text = saldo.ToString();
            cambioSaldo = Convert.ToDouble(saldo);
            // The icon is re-evaluated only while it is visible and approval has not yet been
            // given.
            if (!verificado && Icon.IsVisible)
                procesarIcono();
            CalculandoTotales = false;
        }

        public static bool esTeclaNumerica(Key Tecla)
        {
            return (Tecla >= Key.D0 && Tecla <= Key.D9)
                || (Tecla >= Key.NumPad0 && Tecla <= Key.NumPad9)
                || Tecla == Key.Decimal;
        }

        private void txtTotal3_KeyDown(object sender, KeyEventArgs e)
        {
            // When paying with points, the third field is clamped first to the customer's
            // available points and then to the total.
            if (UsarPuntos)
            {
                if (txtTotal3 == null || txtTotal3.Text == "")
                    txtTotal3.Text = "0";
                if (Convert.ToDecimal(txtTotal3.Text) > Convert.ToDecimal(DatosCliente.Rows[0]["Puntos"].ToString()))
                    txtTotal3.Text = Convert.ToDecimal(DatosCliente.Rows[0]["Puntos"].ToString()).ToString("0.00");
                if (txtTotal3.Text != null && Convert.ToDecimal(txtTotal3.Text) > Convert.ToDecimal(recivedTotal))
                    txtTotal3.Text = Convert.ToString(recivedTotal);
            }
            txtTotal_KeyDown(sender, e);
        }

        private void txtTotal_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores text changes made by the code itself while totals are being calculated.
            if (CalculandoTotales)
                return;
            TextBox caja = sender as TextBox;
            CalcularSaldo(caja.Name);
            MontoModificado = true;
        }

        private void tipoCobroComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            _tipoCobro = ((ComboBoxItem)combo.SelectedItem).Tag.ToString();
        }

        /// <summary>
        /// Tag "100" with the text "Puntos" fills the third field with every available point. The
        /// predefined customer is refused; otherwise the amount is clamped to the total and cash
        /// becomes the remainder. Example: total 100 and 150 points give 100 points and cash 0.
        /// </summary>
        private void tipoCobro3ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            _tipoCobro3 = ((ComboBoxItem)combo.SelectedItem).Tag.ToString();
            if (_tipoCobro3 == "100" && ((ComboBoxItem)combo.SelectedItem).Content.ToString() == "Puntos")
            {
                txtTotal3.Text = Convert.ToDecimal(DatosCliente.Rows[0]["Puntos"].ToString()).ToString("0.00");
                if (App.SessionClientePredefinido == CodigoCliente)
                {
                    MensajeAbajo("No se pueden usar puntos con el cliente Predefinido");
                    UsarPuntos = false;
                    if (txtTotal != null)
                        txtTotal.Text = Convert.ToString(recivedTotal - (Helper.stringToDouble(txtTotal2.Text) + Helper.stringToDouble(txtTotal3.Text)));
                }
                else
                {
                    UsarPuntos = true;
                    if (txtTotal3.Text != null && Convert.ToDecimal(txtTotal3.Text) > Convert.ToDecimal(recivedTotal))
                        txtTotal3.Text = Convert.ToString(recivedTotal);
                    string restante = Convert.ToString(Convert.ToDecimal(recivedTotal) - (Convert.ToDecimal(txtTotal3.Text) + Helper.stringToDecimal(txtTotal2.Text)));
                    if (Convert.ToDecimal(restante) <= 0m)
                        restante = "0";
                    txtTotal.Text = restante;
                    txtTotal_KeyDown(null, null);
                    // Using points can require fingerprint approval, so the icon state is
                    // recalculated.
                    procesarIcono();
                }
            }
            else
            {
                // Any other tender turns points off, and cash becomes the total minus the other
                // two fields.
                UsarPuntos = false;
                if (txtTotal != null)
                    txtTotal.Text = Convert.ToString(recivedTotal - (Helper.stringToDouble(txtTotal2.Text) + Helper.stringToDouble(txtTotal3.Text)));
            }
        }

        private void tipoCobro2ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            _tipoCobro2 = ((ComboBoxItem)combo.SelectedItem).Tag.ToString();
        }

        /// <summary>
        /// Loads the customer's active fingerprints, then the users' fingerprints; huellas becomes
        /// true only if both loads succeed, and any exception text is shown at the bottom.
        /// </summary>
        private void CaptarHuellas(string Codigo)
        {
            try
            {
                string error = "";
                string consulta = "SELECT Huella FROM [Tabla]ClientesHuellas WHERE CodigoCliente = '" + Sql(Codigo) + "' AND Estado = 'Activo';";
                tabla = ad.RegistroConsultado(out error, consulta);
                verificacionUsuariosHuellas();
                huellas = true;
            }
            catch (Exception ex)
            {
                huellas = false;
                MensajeAbajo(ex.ToString());
            }
        }

        private void verificacionUsuariosHuellas()
        {
            string error = "";
            // Joins user fingerprints with credentials for the session company; the column order
            // is relied on by Process.
            string consulta = "SELECT usuarioshuellas.Huella, usuarios.Usuario, usuarios.Contrasena FROM usuarioshuellas INNER JOIN usuarios ON usuarioshuellas.NombreUsuario = usuarios.Usuario AND usuarios.CodigoEmpresa = '" + Sql(App.SessionCodigoEmpresa) + "'";
            Ad.Aplicacion = "WPF";
            Ad.DireccionBD = "C:\\Selvenix\\PelviVan";
            tabla2 = Ad.RegistroConsultado(out error, consulta);
        }

        /// <summary>
        /// DPFP capture callback for a finished sample.
        /// </summary>
        public void OnComplete(object Capture, string ReaderSerialNumber, DPFP.Sample Sample)
        {
            Process(Sample);
        }

        /// <summary>
        /// Stops capturing but leaves the capturer to be replaced by the next Init.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Stop();
            cobrando = false;
        }

        /// <summary>
        /// Any exception from the reader is discarded so that a missing device does not break the
        /// dialog.
        /// </summary>
        protected void Start()
        {
            if (Capturer != null)
            {
                try
                {
                    Capturer.StartCapture();
                }
                catch
                {
                }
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
                catch
                {
                }
            }
        }

        /// <summary>
        /// Disposes the capturer but keeps the reference; Init calls this before creating a new
        /// one.
        /// </summary>
        protected void End()
        {
            if (Capturer != null)
            {
                try
                {
                    Capturer.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Creates a fresh capturer and verifier and registers this control for the reader
        /// callbacks that update lectorConectado and deliver samples.
        /// </summary>
        protected virtual void Init()
        {
            try
            {
                End();
                Capturer = new DPFP.Capture.Capture();
                ver = new DPFP.Verification.Verification();
                if (Capturer != null)
                    Capturer.EventHandler = this;
            }
            catch
            {
                MensajeAbajo("Can't initiate capture operation!");
            }
        }

        /// <summary>
        /// Tries the customer's fingerprints first (a match gives code 3 and sets verificado), then
        /// the users' fingerprints (a match loads that user's credentials and gives code 7), and
        /// gives code 4 when nothing matches. The single thread is started at most once.
        /// </summary>
        private void Process(DPFP.Sample Sample)
        {
            string huella = "";
            DPFP.FeatureSet caracteristicas = ExtractFeatures(Sample, DPFP.Processing.DataPurpose.Verification);
            if (caracteristicas != null && huellas)
            {
                Thread hilo = new Thread(new ThreadStart(procesoBoton));
                DPFP.Verification.Verification.Result resultado = new DPFP.Verification.Verification.Result();
                for (int i = 0; i < tabla.Rows.Count; i++)
                {
                    huella = tabla.Rows[i][0].ToString();
                    ByteAHuella = modelo.DeserializarByte(huella);
                    HuellaAuxiliar.DeSerialize(ByteAHuella);
                    ver.Verify(caracteristicas, HuellaAuxiliar, ref resultado);
                    if (resultado.Verified)
                    {
                        estaVerificando = false;
                        procesoIcono = 3;
                        hilo.Start();
                        verificado = true;
                        break;
                    }
                }
                if (!resultado.Verified)
                {
                    for (int i = 0; i < tabla2.Rows.Count; i++)
                    {
                        huella = tabla2.Rows[i][0].ToString();
                        ByteAHuella = modelo.DeserializarByte(huella);
                        HuellaAuxiliar.DeSerialize(ByteAHuella);
                        ver.Verify(caracteristicas, HuellaAuxiliar, ref resultado);
                        if (resultado.Verified)
                        {
                            user = tabla2.Rows[i][1].ToString();
                            pass = ad.DesEncriptar(tabla2.Rows[i][2].ToString());
                            estaVerificando = false;
                            procesoIcono = 7;
                            hilo.Start();
                            break;
                        }
                    }
                    if (!resultado.Verified)
                    {
                        procesoIcono = 4;
                        hilo.Start();
                    }
                }
            }
            else
            {
                // Also reached when the sample quality was not good enough to extract features.
                MensajeAbajo("No hay huellas de cliente registradas");
            }
        }

        /// <summary>
        /// Returns the feature set only when extraction reports Good feedback; any other quality
        /// returns null.
        /// </summary>
        internal static DPFP.FeatureSet ExtractFeatures(DPFP.Sample Sample, DPFP.Processing.DataPurpose Purpose)
        {
            DPFP.Processing.FeatureExtraction extractor = new DPFP.Processing.FeatureExtraction();
            DPFP.Capture.CaptureFeedback retroalimentacion = DPFP.Capture.CaptureFeedback.None;
            DPFP.FeatureSet caracteristicas = new DPFP.FeatureSet();
            extractor.CreateFeatureSet(Sample, Purpose, ref retroalimentacion, ref caracteristicas);
            if (retroalimentacion == DPFP.Capture.CaptureFeedback.Good)
                return caracteristicas;
            return null;
        }

        /// <summary>
        /// The password is checked against the general users table and the AprobacionCreditos
        /// permission against the company table. Success gives code 3 and replaces PermisoUsuario
        /// with the approver's row, so the later accept checks use that user's permissions.
        /// </summary>
        private void verificacionUsuario()
        {
            string errorGeneral = "";
            string errorEmpresa = "";
            string usuario = User.Text;
            string contrasena = Pass.Password;
            DataTable usuarios = new DataTable();
            DataTable permisos = new DataTable();
            Ad.Aplicacion = "WPF";
            Ad.DireccionBD = "C:\\Selvenix\\PelviVan";
            usuarios = Ad.RegistroConsultado(out errorGeneral, "SELECT Usuario, Contrasena FROM usuarios WHERE Usuario = '" + Sql(usuario) + "';");
            permisos = ad.RegistroConsultado(out errorEmpresa, "SELECT AprobacionCreditos FROM usuarios WHERE Usuario = '" + Sql(usuario) + "' AND CodigoEmpresa = '[Tabla]';");
            // If either query reports an error, the method does nothing and the icon is left
            // unchanged.
            if (errorEmpresa == "" && errorGeneral == "")
            {
                Thread hilo = new Thread(new ThreadStart(procesoBoton));
                try
                {
                    if (contrasena == ad.DesEncriptar(usuarios.Rows[0][1].ToString()) && permisos.Rows[0][0].ToString() == "1")
                    {
                        estaVerificando = false;
                        procesoIcono = 3;
                        PermisoUsuario = PermisosUsuario(usuario);
                        hilo.Start();
                    }
                    else
                    {
                        procesoIcono = 4;
                        mensajeIcono = "Sin Permiso 'AprobacionCreditos'";
                        hilo.Start();
                    }
                }
                catch
                {
                    procesoIcono = 4;
                    mensajeIcono = "Sin Permiso 'AprobacionCreditos'";
                    hilo.Start();
                }
            }
        }

        /// <summary>
        /// Chooses a display code in order. A positive balance with customer fingerprints and a
        /// connected reader gives 2 if permitted and 6 if not. A positive balance without
        /// permission otherwise gives 5 and checks any typed credentials. Points with
        /// AprobarCreditoHuella "1" give 2, 6 or 5 depending on permission and reader. Anything
        /// else gives 0 and clears the pending approval.
        /// </summary>
        private void procesarIcono()
        {
            if (CodigoCliente == "cobranza")
                return;
            // Each evaluation re-creates the capturer and restarts capture.
            Init();
            Start();
            string error = "";
            string consulta = "SELECT AprobarCreditoHuella FROM [Tabla]Clientes WHERE Codigo = '" + Sql(CodigoCliente) + "';";
            DataTable aprobacion = ad.RegistroConsultado(out error, consulta);
            Thread hilo = new Thread(new ThreadStart(procesoBoton));
            // Every call to verificarpermisosUsuarios rewrites mensajeIcono, so the message shown
            // comes from the last condition evaluated.
            if (cambioSaldo > 0d && tabla.Rows.Count > 0 && lectorConectado && verificarpermisosUsuarios())
            {
                estaVerificando = true;
                procesoIcono = 2;
                hilo.Start();
            }
            else if (cambioSaldo > 0d && tabla.Rows.Count > 0 && lectorConectado && !verificarpermisosUsuarios())
            {
                estaVerificando = true;
                procesoIcono = 6;
                hilo.Start();
            }
            else if (cambioSaldo > 0d && !verificarpermisosUsuarios())
            {
                estaVerificando = true;
                procesoIcono = 5;
                hilo.Start();
                if (User.Text != "" && Pass.Password != "")
                    verificacionUsuario();
            }
            else if (UsarPuntos && verificarpermisosUsuarios() && lectorConectado && aprobacion.Rows[0]["AprobarCreditoHuella"].ToString() == "1")
            {
                estaVerificando = true;
                procesoIcono = 2;
                hilo.Start();
            }
            else if (UsarPuntos && !verificarpermisosUsuarios() && lectorConectado && aprobacion.Rows[0]["AprobarCreditoHuella"].ToString() == "1")
            {
                estaVerificando = true;
                procesoIcono = 6;
                hilo.Start();
            }
            else if (UsarPuntos && !verificarpermisosUsuarios() && !lectorConectado && aprobacion.Rows[0]["AprobarCreditoHuella"].ToString() == "1")
            {
                estaVerificando = true;
                procesoIcono = 5;
                hilo.Start();
            }
            else if (UsarPuntos && verificarpermisosUsuarios() && !lectorConectado && aprobacion.Rows[0]["AprobarCreditoHuella"].ToString() == "1")
            {
                estaVerificando = true;
                procesoIcono = 5;
                hilo.Start();
            }
            else
            {
                estaVerificando = false;
                procesoIcono = 0;
                hilo.Start();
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
        /// Runs on a worker thread, so every change to the controls goes through Dispatcher.Invoke.
        /// Code 0 hides the approval controls, 2 asks for a fingerprint, 3 shows success, 4 shows
        /// the denial text, 5 shows the login boxes, 6 shows both the fingerprint and the login
        /// boxes, and 7 fills in matched credentials and focuses accept.
        /// </summary>
        private void procesoBoton()
        {
            switch (procesoIcono)
            {
                case 0:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Icon.Visibility = Visibility.Hidden;
                        btnAceptar.IsEnabled = true;
                        labelMsg.Content = "";
                        User.Visibility = Visibility.Hidden;
                        // Shrinking the login boxes to a height of 2 keeps them in the layout
                        // without showing them.
                        Pass.Height = 2d;
                        User.Height = 2d;
                    }));
                    break;
                case 1:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Icon.Kind = PackIconKind.Fingerprint;
                        Icon.Visibility = Visibility.Visible;
                        btnAceptar.IsEnabled = false;
                        labelMsg.Content = "Verificación Requerida";
                        Icon.ToolTip = "Verificación Requerida";
                    }));
                    break;
                case 2:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Icon.Visibility = Visibility.Visible;
                        Icon.Kind = PackIconKind.Fingerprint;
                        btnAceptar.IsEnabled = true;
                        labelMsg.Content = "Verificación Requerida";
                        Icon.ToolTip = "Verificación Requerida";
                    }));
                    break;
                case 3:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Icon.Kind = PackIconKind.ShieldCheck;
                        btnAceptar.IsEnabled = true;
                        labelMsg.Content = "Verificación Correcta";
                        Icon.ToolTip = "Usuario Verificado";
                    }));
                    break;
                case 4:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Icon.Visibility = Visibility.Visible;
                        Icon.Kind = PackIconKind.AccountRemove;
                        labelMsg.Content = mensajeIcono;
                        Icon.ToolTip = "Verificación Denegada";
                    }));
                    break;
                case 5:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        User.Visibility = Visibility.Visible;
                        Pass.Visibility = Visibility.Visible;
                        User.Height = 40d;
                        Pass.Height = 40d;
                        labelMsg.Content = mensajeIcono;
                        if (User.Text == "")
                            User.Text = user;
                        User.Focus();
                    }));
                    break;
                case 6:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Icon.Kind = PackIconKind.Fingerprint;
                        Icon.Visibility = Visibility.Visible;
                        User.Visibility = Visibility.Visible;
                        Pass.Visibility = Visibility.Visible;
                        User.Height = 40d;
                        Pass.Height = 40d;
                        labelMsg.Content = mensajeIcono;
                        Icon.ToolTip = mensajeIcono;
                        User.Focus();
                    }));
                    break;
                case 7:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        User.Text = user;
                        Pass.Password = pass;
                        // Moving focus to accept starts btnAceptar_GotFocus, which runs the
                        // password check with these credentials.
                        btnAceptar.Focus();
                    }));
                    break;
                default:
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Icon.Visibility = Visibility.Hidden;
                        btnAceptar.IsEnabled = true;
                        labelMsg.Content = "";
                    }));
                    break;
            }
        }

        /// <summary>
        /// Leaving an amount field re-evaluates approval, except for the predefined customer with
        /// an unpaid balance.
        /// </summary>
        private void txtTotal_LostFocus(object sender, RoutedEventArgs e)
        {
            if (App.SessionClientePredefinido == CodigoCliente && Convert.ToDecimal(txtSaldo.Text) > 0m)
                return;
            procesarIcono();
        }

        /// <summary>
        /// Bill buttons add their Tag value to the selected field. If the field was not edited
        /// since it got focus, the count starts from zero: 50 followed by a press of 100 gives 100,
        /// while an edited 50 gives 150.
        /// </summary>
        private void gridOperadores_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button)
            {
                Button boton = (Button)e.OriginalSource;
                int valor = 0;
                bool esNumero = false;
                string texto = "";
                esNumero = int.TryParse(boton.Tag.ToString(), out valor);
                if (MontoSeleccionado == "txtTotal") texto = txtTotal.Text;
                else if (MontoSeleccionado == "txtTotal2") texto = txtTotal2.Text;
                else if (MontoSeleccionado == "txtTotal3") texto = txtTotal3.Text;
                if (esNumero)
                {
                    decimal monto = 0m;
                    if (MontoModificado && texto != "")
                        monto = Helper.stringToDecimal(texto);
                    monto += valor;
                    texto = monto.ToString();
                }
                if (MontoSeleccionado == "txtTotal") txtTotal.Text = texto;
                else if (MontoSeleccionado == "txtTotal2") txtTotal2.Text = texto;
                else if (MontoSeleccionado == "txtTotal3") txtTotal3.Text = texto;
            }
        }

        /// <summary>
        /// The first digit after focus replaces the text and later digits append, because the
        /// TextChanged that follows sets MontoModificado. For example, "100" then 5 then 0 gives
        /// "50". A second "." is ignored and "C" clears the field.
        /// </summary>
        private void gridDigitos_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button)
            {
                Button boton = (Button)e.OriginalSource;
                int valor = 0;
                bool esNumero = false;
                string texto = "";
                esNumero = int.TryParse(boton.Tag.ToString(), out valor);
                if (MontoSeleccionado == "txtTotal") texto = txtTotal.Text;
                else if (MontoSeleccionado == "txtTotal2") texto = txtTotal2.Text;
                else if (MontoSeleccionado == "txtTotal3") texto = txtTotal3.Text;
                if (esNumero)
                {
                    if (!MontoModificado)
                        texto = "";
                    texto += boton.Tag.ToString();
                }
                else if (boton.Tag.ToString() == ".")
                {
                    if (texto.IndexOf(".") >= 0)
                        return;
                    texto += ".";
                }
                else if (boton.Tag.ToString() == "C")
                {
                    texto = "";
                }
                if (MontoSeleccionado == "txtTotal") txtTotal.Text = texto;
                else if (MontoSeleccionado == "txtTotal2") txtTotal2.Text = texto;
                else if (MontoSeleccionado == "txtTotal3") txtTotal3.Text = texto;
            }
        }

        /// <summary>
        /// Saves the toggle state so the next dialog opens with the same bill-button setting.
        /// </summary>
        private void tglMostrarBotonesBilletes_Checked(object sender, RoutedEventArgs e)
        {
            ad.GuardarenConfiguraciones("MostrarBotonesBilletes", tglMostrarBotonesBilletes.IsChecked.ToString(), "", "", "");
        }

        private void cmbTipoAbono_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            _tipoabono = ((ComboBoxItem)combo.SelectedItem).Tag.ToString();
        }

        /// <summary>
        /// Sends focus to the cash field when the control receives focus.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTotal.Focus();
        }
    }
}
