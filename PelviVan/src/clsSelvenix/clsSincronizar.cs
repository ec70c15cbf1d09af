/*
 * Pulls rows from the server into local tables, pushes local sales, register and fingerprint data
 * up, and logs any run that takes more than a minute. SincronizarDatos walks a list of table names
 * and builds a SQL condition for each one. The condition uses either a shared marker, read from
 * the local Configuraciones table and moved back two hours, or the local MAX of each table's
 * creation and modification dates. ActualizarTabla and ActualizarTablaGeneral pass that condition
 * to a new SyncConfiguracion. SubirDatos runs its upload steps in a fixed chain and stops at the
 * first step that fails. Each public method clears App.SessionCargandoDatos and hands its start
 * time to RevisarTiempoSincronizacion.
 */
using DrasaLor.clsSelvenix;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;

namespace PelviVan.clsSelvenix
{
    /// <summary>
    /// Holds no instance state. Every method creates its own data-access and sync objects, so an
    /// instance can be created for a single call and then dropped.
    /// </summary>
    class clsSincronizar
    {
        /// <summary>
        /// Shared by all instances. It records slow runs at Info level and failures of
        /// DescargarArticulos at Error level.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Downloads each named table, or the default list when tablas is null. On return, Error is
        /// empty only if every table succeeded; otherwise it holds "message + name.err " entries
        /// joined end to end.
        /// </summary>
        public void SincronizarDatos(out string Error, string[] tablas = null)
        {
            // Taken before the marker is read, so the logged duration covers the whole method.
            DateTime HorarioInicioSincronizacion = DateTime.Now;

            clsAccesoDatos Acceso = new clsAccesoDatos();
            Error = "";
            string Errores = "";
            App.SessionCargandoDatos = "Sincronizando - descarga de datos ";
            // An empty result means no marker has been stored yet; the next line replaces it with
            // the earliest default.
            string UltimaSincronizacion = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato ='UltimaSincronizacion'", "");

            //Se resta dos horas para evitar la desinformación de fechas por la zona horario
            if (UltimaSincronizacion == "") { UltimaSincronizacion = "1900-01-01 00:00"; }
            // Normalises the stored text so Convert.ToDateTime can read it. Parsing happens
            // outside the per-table try, so unreadable text makes the whole method throw before
            // any table is touched.
            UltimaSincronizacion = Acceso.FechaFormateada(UltimaSincronizacion);
            DateTime TiempoSincronizacionFechaHora = Convert.ToDateTime(UltimaSincronizacion);
            // Worked example: a marker of 10:30 becomes 08:30 on the same day, and a marker of
            // 01:00 becomes 23:00 on the previous day.
            TiempoSincronizacionFechaHora = TiempoSincronizacionFechaHora.AddMinutes(-120);
            UltimaSincronizacion = Acceso.FechaFormateada(TiempoSincronizacionFechaHora.ToString());

            string[] Tablas;

            // An empty array skips the loop entirely. Errores then stays empty, so the server time
            // is still fetched and saved as the new marker.
            if (tablas == null)
            {
                // Articulos must come before ArticulosImpuestos because the Articulos branch also
                // downloads ArticulosImpuestos. The Cobro and Gasto entries map to the Cobros and
                // Pagos tables. Impuestos and Moneda match no branch below, so they make no call.
                Tablas = new string[19] { "Articulos", "ArticulosImpuestos", "Clientes", "ClientesDireccion", "Impuestos", "Moneda",
                                        "ConfiguracionesValidacion", "usuarios", "DocumentoVenta", "Configuraciones",
                "VentaCancelada", "CobroCancelado", "CobroNuevo", "clienteshuellas", "usuarioshuellas", "series", "promociones" ,"GastoCancelado",
                "GastoNuevo"};
            }
            else
            {
                // The caller's names are compared with ==, which is case-sensitive. A name that
                // differs only in case, such as "articulos", matches no branch and is skipped
                // without an error.
                Tablas = tablas;
            }

            // Each table runs inside its own try, so an exception in one table is recorded and the
            // loop moves on to the next.
            foreach (string Nombre in Tablas)
            {
                try
                {

                // These defaults stay in force when the local table is empty. MAX then returns
                // DBNull, Convert.ToDateTime throws, and the empty catch keeps the 1900 dates and
                // the Activo filter. A first load therefore fetches only active rows, while later
                // loads fetch every state so that deactivations also arrive.
                string FechaCreacion = "1900-01-01 00:00:00";
                string FechaModificacion = "1900-01-01 00:00:00";
                string MExistencias = "1900-01-01 00:00:00";
                string FiltroEstado = "Estado = 'Activo' AND ";

                if (Nombre == "Articulos")
                {
                    // Each of the three columns is the newest local value of a different date.
                    // Each one becomes a separate watermark for the requests below.
                    DataTable Tabla = Acceso.RegistroConsultado(out Error, "SELECT MAX(FechaCreacion) Creacion, MAX(FechaModificacion) Modificacion, MAX(FechaModificacionExistencias) MExistencias FROM [Tabla]" + Nombre);
                    try
                    {
                        FechaCreacion = Convert.ToDateTime(Tabla.Rows[0]["Creacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        FechaModificacion = Convert.ToDateTime(Tabla.Rows[0]["Modificacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        MExistencias = Convert.ToDateTime(Tabla.Rows[0]["MExistencias"]).ToString("yyyy-MM-dd HH:mm:ss");
                        // The filter is cleared only after all three parses succeed. If the third
                        // parse fails, the first two dates are kept but the Activo filter stays
                        // on.
                        FiltroEstado = "";
                    }
                    catch { }

                    // Cuts the shared marker back to midnight, so every later table in the same
                    // run uses the start of that day. Example: 08:30 becomes 00:00. A caller that
                    // passes only "usuarios" skips this step and gets the two-hours-earlier time
                    // instead.
                    UltimaSincronizacion = Convert.ToDateTime(UltimaSincronizacion).ToString("yyyy-MM-dd 00:00:00");
                    // Fetches rows that are newer than the local maximum of either date. The
                    // comparison is strict, so rows stamped exactly at the local maximum are not
                    // fetched again.
                    ActualizarTabla(out Error, "Articulos", App.SessionCodigoEmpresa, FiltroEstado + "(FechaModificacion >'" + FechaModificacion + "' OR FechaCreacion>'" + FechaCreacion + "') ORDER BY Estado DESC, FechaModificacion ASC ", "*");
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }

                    // A second pass for stock changes only. It sets ArtExis to true, always
                    // restricts to active rows, and uses the stock-change watermark instead of the
                    // general dates.
                    ActualizarTabla(out Error, "Articulos", App.SessionCodigoEmpresa, "Estado = 'Activo' AND (FechaModificacionExistencias >'" + MExistencias + "') ORDER BY FechaModificacionExistencias ", "*", true, true);
                    if (Error != "") { Errores = Errores + Error + "Articulos.err "; }

                    // Filters ArticulosImpuestos by the Articulos watermarks, not by dates read
                    // from ArticulosImpuestos itself.
                    ActualizarTabla(out Error, "ArticulosImpuestos", App.SessionCodigoEmpresa, FiltroEstado + " (FechaModificacion>'" + FechaModificacion + "' OR FechaCreacion>'" + FechaCreacion + "') ORDER BY FechaModificacion ", "*");
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                else if (Nombre == "ArticulosImpuestos")
                {
                    ///No hacer nada aqui ya que ya se actualizaron los ArticulosImpuestos en la anterior consulta
                    UltimaSincronizacion = Convert.ToDateTime(UltimaSincronizacion).ToString("yyyy-MM-dd 00:00:00");
                }
                else if (Nombre == "clienteshuellas")
                {
                    UltimaSincronizacion = Convert.ToDateTime(UltimaSincronizacion).ToString("yyyy-MM-dd 00:00:00");
                    // Passes an empty condition, so the choice of rows is left entirely to
                    // SincronizarTablas.
                    ActualizarTabla(out Error, Nombre, App.SessionCodigoEmpresa, "");
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                else if (Nombre == "usuarioshuellas")
                {
                    UltimaSincronizacion = Convert.ToDateTime(UltimaSincronizacion).ToString("yyyy-MM-dd 00:00:00");
                    // Goes through the General variant, which sends no company code.
                    ActualizarTablaGeneral(out Error, Nombre, "");
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                else if (Nombre == "Clientes")
                {
                    // For Clientes, the third column is the newest credit-change date. It is
                    // stored in MExistencias and added to the condition as a third OR.
                    DataTable Tabla = Acceso.RegistroConsultado(out Error, "SELECT MAX(FechaCreacion) Creacion, MAX(FechaModificacion) Modificacion, MAX(FechaModificacionCredito) MExistencias FROM [Tabla]" + Nombre);
                    try
                    {
                        FechaCreacion = Convert.ToDateTime(Tabla.Rows[0]["Creacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        FechaModificacion = Convert.ToDateTime(Tabla.Rows[0]["Modificacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        MExistencias = Convert.ToDateTime(Tabla.Rows[0]["MExistencias"]).ToString("yyyy-MM-dd HH:mm:ss");
                        FiltroEstado = "";
                    }
                    catch { }
                    UltimaSincronizacion = Convert.ToDateTime(UltimaSincronizacion).ToString("yyyy-MM-dd 00:00:00");
                    ActualizarTabla(out Error, Nombre, App.SessionCodigoEmpresa, FiltroEstado + "(FechaModificacion > '" + FechaModificacion + "' OR FechaModificacionCredito > '" + MExistencias + "' OR FechaCreacion>'" + FechaCreacion + "') ORDER BY Estado DESC, FechaModificacion ASC ", "*");
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                else if (Nombre == "ClientesDireccion")
                {
                    // All three columns read MAX(FechaModificacion), so only the modification date
                    // takes part in this condition. It uses >=, so rows stamped exactly at the
                    // local maximum are fetched again.
                    DataTable Tabla = Acceso.RegistroConsultado(out Error, "SELECT MAX(FechaModificacion) Creacion, MAX(FechaModificacion) Modificacion, MAX(FechaModificacion) MExistencias FROM [Tabla]" + Nombre);
                    try
                    {
                        FechaCreacion = Convert.ToDateTime(Tabla.Rows[0]["Creacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        FechaModificacion = Convert.ToDateTime(Tabla.Rows[0]["Modificacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        MExistencias = Convert.ToDateTime(Tabla.Rows[0]["MExistencias"]).ToString("yyyy-MM-dd HH:mm:ss");
                        FiltroEstado = "";
                    }
                    catch { }
                    UltimaSincronizacion = Convert.ToDateTime(UltimaSincronizacion).ToString("yyyy-MM-dd 00:00:00");
                    ActualizarTabla(out Error, Nombre, App.SessionCodigoEmpresa, " WHERE FechaModificacion >='" + FechaModificacion + "'");
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                else if (Nombre == "usuarios")
                {
                    // Uses the shared marker rather than a local maximum. Rows marked Eliminado
                    // are left out.
                    ActualizarTabla(out Error, Nombre, App.SessionCodigoEmpresa, " WHERE FechaModificacion >='" + UltimaSincronizacion + "' AND Estado<>'Eliminado'");
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                else if (Nombre == "Configuraciones")
                {
                    ActualizarTabla(out Error, Nombre, App.SessionCodigoEmpresa, " WHERE FechaModificacion >='" + UltimaSincronizacion + "' AND Estado<>'Eliminado'");
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                else if (Nombre == "ConfiguracionesValidacion")
                {
                    // Same watermark scheme as Articulos. The third column is read but does not
                    // appear in this condition.
                    DataTable Tabla = Acceso.RegistroConsultado(out Error, "SELECT MAX(FechaCreacion) Creacion, MAX(FechaModificacion) Modificacion, MAX(FechaModificacion) MExistencias FROM [Tabla]" + Nombre);
                    try
                    {
                        FechaCreacion = Convert.ToDateTime(Tabla.Rows[0]["Creacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        FechaModificacion = Convert.ToDateTime(Tabla.Rows[0]["Modificacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        MExistencias = Convert.ToDateTime(Tabla.Rows[0]["MExistencias"]).ToString("yyyy-MM-dd HH:mm:ss");
                        FiltroEstado = "";
                    }
                    catch { }
                    UltimaSincronizacion = Convert.ToDateTime(UltimaSincronizacion).ToString("yyyy-MM-dd 00:00:00");
                    ActualizarTabla(out Error, Nombre, App.SessionCodigoEmpresa, FiltroEstado + "(FechaModificacion >'" + FechaModificacion + "' OR FechaCreacion>'" + FechaCreacion + "') ORDER BY Estado DESC, FechaModificacion ASC ", "*");
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                else if (Nombre == "DocumentoVenta")
                {
                    // Splits documents into two requests. This one takes rows changed or paid
                    // since the marker that are not canceled; VentaCancelada takes the canceled
                    // ones.
                    ActualizarTabla(out Error, Nombre, App.SessionCodigoEmpresa, " WHERE (FechaModificacion >='" + UltimaSincronizacion + "' OR FechaAbono >='" + UltimaSincronizacion + "') AND Estado<>'Cancelado'");
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                else if (Nombre == "VentaCancelada")
                {
                    // The canceled documents go to the same DocumentoVenta table, with Actualizar
                    // set to false, unlike the non-canceled pass.
                    ActualizarTabla(out Error, "DocumentoVenta", App.SessionCodigoEmpresa, " WHERE (FechaModificacion >='" + UltimaSincronizacion + "' OR FechaAbono >='" + UltimaSincronizacion + "') AND Estado='Cancelado'", "*", false);
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                else if (Nombre == "CobroCancelado")
                {
                    // Canceled payments are not limited to the current register folio, while new
                    // payments below are.
                    ActualizarTabla(out Error, "Cobros", App.SessionCodigoEmpresa, " WHERE FechaModificacion >='" + UltimaSincronizacion + "' AND Estado='Cancelado'", "*", false);
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                else if (Nombre == "CobroNuevo")
                {
                    // Uses the creation date, so payments that already existed but were only
                    // modified after the marker are not picked up here.
                    ActualizarTabla(out Error, "Cobros", App.SessionCodigoEmpresa, " WHERE FechaCreacion >='" + UltimaSincronizacion + "' AND Estado<>'Cancelado' AND FolioCaja='" + App.SessionFolioCaja + "'");
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                else if (Nombre == "series")
                {
                    // Uses its own locals, so the Articulos and default dates above do not apply
                    // to series.
                    string FechaCreacionSeries = "1900-01-01 00:00:00";
                    string FechaModificacionSeries = "1900-01-01 00:00:00";
                    DataTable Tabla = Acceso.RegistroConsultado(out Error, "SELECT MAX(FechaCreacion) Creacion, MAX(FechaModificacion) Modificacion FROM [Tabla]series");
                    try
                    {
                        FechaCreacionSeries = Convert.ToDateTime(Tabla.Rows[0]["Creacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        FechaModificacionSeries = Convert.ToDateTime(Tabla.Rows[0]["Modificacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    catch { }
                    // Always restricts to active rows, whatever the watermark parse gave. Codes
                    // that match the LIKE pattern are left out.
                    ActualizarTabla(out Error, "series", App.SessionCodigoEmpresa, " (FechaModificacion >='" + FechaModificacionSeries + "' OR FechaCreacion>='" + FechaCreacionSeries + "') AND Estado='Activo' AND CodigoArticulo NOT LIKE 'x_x%' ");
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                else if (Nombre == "promociones")
                {
                    DataTable Tabla = Acceso.RegistroConsultado(out Error, "SELECT MAX(FechaCreacion) Creacion, MAX(FechaModificacion) Modificacion, MAX(FechaModificacion) MExistencias FROM [Tabla]" + Nombre);
                    try
                    {
                        FechaCreacion = Convert.ToDateTime(Tabla.Rows[0]["Creacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        FechaModificacion = Convert.ToDateTime(Tabla.Rows[0]["Modificacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        MExistencias = Convert.ToDateTime(Tabla.Rows[0]["MExistencias"]).ToString("yyyy-MM-dd HH:mm:ss");
                        FiltroEstado = "";
                    }
                    catch { }
                    // Uses strict > comparisons, and the default Activo filter applies only when
                    // the local table yields no dates.
                    ActualizarTabla(out Error, "promociones", App.SessionCodigoEmpresa, FiltroEstado + "(FechaModificacion > '" + FechaModificacion + "' OR FechaCreacion > '" + FechaCreacion + "') ");
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }

                    // Has no date condition, so the full filtered set of article–promotion links
                    // is requested every time promociones is synced.
                    ActualizarTabla(out Error, "articulospromociones", App.SessionCodigoEmpresa, " CodigoArticulo NOT LIKE 'x_x%' AND CodigoPromocion NOT LIKE 'x_x%'");
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                else if (Nombre == "GastoCancelado")
                {
                    // Covers only the current register's canceled Gasto and Retiro rows in Pagos,
                    // with Actualizar set to false.
                    ActualizarTabla(out Error, "Pagos", App.SessionCodigoEmpresa, " WHERE FechaModificacion >='" + UltimaSincronizacion + "' AND Estado='Cancelado' AND FolioCaja='" + App.SessionFolioCaja + "' AND (TipoAbono='Gasto' OR TipoAbono='Retiro')", "*", false);
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                else if (Nombre == "GastoNuevo")
                {
                    // Takes new, non-canceled Gasto and Retiro rows for the current register,
                    // created since the marker.
                    ActualizarTabla(out Error, "Pagos", App.SessionCodigoEmpresa, " WHERE FechaCreacion >='" + UltimaSincronizacion + "' AND Estado<>'Cancelado' AND FolioCaja='" + App.SessionFolioCaja + "' AND (TipoAbono='Gasto' OR TipoAbono='Retiro')");
                    if (Error != "") { Errores = Errores + Error + Nombre + ".err "; }
                }
                }
                catch (Exception ex)
                {
                    // In this entry the table name comes before the exception message, unlike the
                    // per-call entries, where the message comes first.
                    Errores = Errores + Nombre + ".err " + ex.Message;
                    App.SessionCargandoDatos = "";
                }
                // Runs after every table, so the status text set before the loop is cleared after
                // the first table and stays empty for the rest of the loop.
                App.SessionCargandoDatos = "";
            }

            // Error takes the entries gathered from every table and from the catch. The marker
            // only moves forward when it is empty.
            Error = Errores;
            if (Error == "")
            {
                // The new marker comes from the server's reply, not from the local clock.
                var XML = "";
                var XMLT = "";
                try
                {
                    // Asks the web service for "FechaActual" using the session credentials. The
                    // reply is expected as Base64 text.
                    XMLT = Acceso.wsDescargaXml(out Error, "FechaActual", "", App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, "", "", "");
                    // Text that is not valid Base64 throws a FormatException. The empty catch
                    // swallows it and the stored marker stays unchanged.
                    byte[] b = System.Convert.FromBase64String(XMLT);
                    System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
                    XML = encoding.GetString(b);
                    // A decoded reply containing "Error:" is not saved, so the next run starts
                    // from the previous marker again.
                    if (!XML.Contains("Error:"))
                        Acceso.GuardarenConfiguraciones("UltimaSincronizacion", XML);
                }
                catch { }
            }
            // Logs the run under the comma-joined table names, but only when it took more than 60
            // seconds.
            RevisarTiempoSincronizacion(HorarioInicioSincronizacion, string.Join(", ", Tablas));
        }

        /// <summary>
        /// Creates a new SyncConfiguracion(false) on every call, so nothing carries over between
        /// calls. Condicion is passed unchanged; callers in this class send it both with and
        /// without a leading WHERE.
        /// </summary>
        private void ActualizarTabla(out string Error, string Tabla, string CodigoEmpresa, string Condicion, string SeleccionCampos = "*", bool Actualizar = true, bool ArtExis = false)
        {
            // Error is assigned before the call because it is an out parameter; SincronizarTablas
            // then sets it again.
            Error = "";
            controllers.SyncConfiguracion sync = new controllers.SyncConfiguracion(false);
            sync.SincronizarTablas(out Error, Tabla, CodigoEmpresa, Condicion, SeleccionCampos, Actualizar, ArtExis);
        }

        /// <summary>
        /// Same as ActualizarTabla but without the company code, for tables that
        /// SincronizarTablasGeneral handles.
        /// </summary>
        private void ActualizarTablaGeneral(out string Error, string Tabla, string Condicion, string SeleccionCampos = "*", bool Actualizar = true)
        {
            Error = "";
            controllers.SyncConfiguracion sync = new controllers.SyncConfiguracion(false);
            sync.SincronizarTablasGeneral(out Error, Tabla, Condicion, SeleccionCampos, Actualizar);
        }

        /// <summary>
        /// Uploads in a fixed order: register opening, paid sales, sales, payments, optional
        /// register closing, closed registers, client fingerprints, user fingerprints, then
        /// entries. Each step runs only if every earlier step succeeded. On failure, Error holds a
        /// step prefix plus the reply; on success it stays empty.
        /// </summary>
        public void SubirDatos(out string Error, bool CajaCerrada)
        {
            DateTime HorarioInicioSincronizacion = DateTime.Now;

            clsAccesoDatos Acceso = new clsAccesoDatos();
            controllers.SyncVentas SyncVentas = new controllers.SyncVentas();
            controllers.SyncEntradas SyncEntradas = new controllers.SyncEntradas();
            controllers.SyncConfiguracion SyncConfiguracionUS = new controllers.SyncConfiguracion(true);
            controllers.SyncConfiguracion SyncConfiguracionD = new controllers.SyncConfiguracion(false);
            controllers.clsConfiguracion Config = new controllers.clsConfiguracion();
            controllers.SyncCobros SyncCobros = new controllers.SyncCobros();
            controllers.SyncAbrirCaja SyncAbrirCaja = new controllers.SyncAbrirCaja();
            controllers.SyncCerrarCaja SyncCerrarCaja = new controllers.SyncCerrarCaja();
            models.CobroModel mCobro = new models.CobroModel();
            models.CorteCajaModel mCerrarCaja = new models.CorteCajaModel();
            DataTable dtHuellas = new DataTable();
            models.HuellasModelo mHuellas = new models.HuellasModelo();
            controllers.SyncHuellasClientes SyncHuellas = new controllers.SyncHuellasClientes();
            controllers.SyncHuellasUsuarios SyncHuellasUs = new controllers.SyncHuellasUsuarios();
            models.HuellasUsuariosModelo mHuellasUsuarios = new models.HuellasUsuariosModelo();
            DataTable dtHuellasUsuarios = new DataTable();

            Error = "";
            string rCaja = "";
            string rVentaAbonada = "";
            string rVentas = "";
            string rCobro = "";
            string rPago = "";
            string rCerrarCaja = "";
            string rCajasCerradas = "";

            //subir apertura de caja
            bool Bandera = SyncAbrirCaja.RevisarCaja();
            // If RevisarCaja reports false, the local register is closed and nothing is uploaded.
            // The user must open a new register before sync can run.
            if (!Bandera)
            {
                mCerrarCaja.CerrarCaja();
                Error = "Esta caja se cerró en GARROBEX web, para poder sincronizar debe abrir una caja nueva.";
                App.SessionCargandoDatos = "";
                RevisarTiempoSincronizacion(HorarioInicioSincronizacion, "SubirDatos");
            }
            else
            {
                // Failure is detected by the case-sensitive substring "Error", so any reply
                // containing that word stops the chain.
                rCaja = SyncAbrirCaja.init();
                if (rCaja.Contains("Error"))
                {
                    Error = "Subir Caja-" + rCaja;
                    RevisarTiempoSincronizacion(HorarioInicioSincronizacion, "SubirDatos");
                }
                else
                {
                    // Paid sales are uploaded before new sales.
                    rVentaAbonada = SyncVentas.VentasAbonadas();
                    if (rVentaAbonada.Contains("Error"))
                    {
                        Error = "Subir Abonadas-" + rVentaAbonada;
                        App.SessionCargandoDatos = "";
                        RevisarTiempoSincronizacion(HorarioInicioSincronizacion, "SubirDatos");
                    }
                    else
                    {
                        rVentas = SyncVentas.init();
                        if (rVentas.Contains("Error"))
                        {
                            Error = "Subir Ventas-" + rVentas;
                            App.SessionCargandoDatos = "";
                            RevisarTiempoSincronizacion(HorarioInicioSincronizacion, "SubirDatos");
                        }
                        else
                        {
                            rCobro = SyncCobros.init();
                            if (rCobro.Contains("Error"))
                            {
                                Error = "Subir Cobros-" + rCobro;
                                App.SessionCargandoDatos = "";
                                RevisarTiempoSincronizacion(HorarioInicioSincronizacion, "SubirDatos");
                            }
                            else
                            {
                                rPago = SyncCobros.SubirPagos();
                                if (rPago.Contains("Error"))
                                {
                                    Error = "Subir Pagos-" + rPago;
                                    App.SessionCargandoDatos = "";
                                    RevisarTiempoSincronizacion(HorarioInicioSincronizacion, "SubirDatos");
                                }
                                else
                                {
                                    // The closing upload runs only when the caller says the
                                    // register is closed. If it fails, the method returns at once;
                                    // if it succeeds or is skipped, the closed-registers step
                                    // below still runs.
                                    if (CajaCerrada)
                                    {
                                        rCerrarCaja = SyncCerrarCaja.init();
                                        if (rCerrarCaja.Contains("Error"))
                                        {
                                            Error = "Subir CerrarCaja-" + rCerrarCaja;
                                            App.SessionCargandoDatos = "";
                                            RevisarTiempoSincronizacion(HorarioInicioSincronizacion, "SubirDatos");
                                            return;
                                        }
                                    }
                                    rCajasCerradas = SyncCerrarCaja.CajasCerradas();
                                    if (rCajasCerradas.Contains("Error"))
                                    {
                                        Error = "Subir CajaCerrada-" + rCajasCerradas;
                                        App.SessionCargandoDatos = "";
                                        RevisarTiempoSincronizacion(HorarioInicioSincronizacion, "SubirDatos");
                                    }
                                    else
                                    {
                                        dtHuellas = mHuellas.ObtenerHuellas();
                                        string Huellas = "";
                                        Huellas = SyncHuellas.SubirHuellas(dtHuellas);
                                        // The fingerprint steps treat any non-empty reply as a
                                        // failure instead of looking for the word "Error".
                                        if (Huellas != "")
                                        {
                                            Error = "Subir Huellas-" + Huellas;
                                            App.SessionCargandoDatos = "";
                                            RevisarTiempoSincronizacion(HorarioInicioSincronizacion, "SubirDatos");
                                        }
                                        else
                                        {
                                            dtHuellasUsuarios = mHuellasUsuarios.ObtenerHuellas();
                                            string Huellasform = "";
                                            Huellasform = SyncHuellasUs.SubirHuellas(dtHuellasUsuarios);
                                            if (Huellasform != "")
                                            {
                                                // The user-fingerprint reply becomes the error text
                                                // as is, with no step prefix.
                                                Error = Huellasform;
                                                App.SessionCargandoDatos = "";
                                                RevisarTiempoSincronizacion(HorarioInicioSincronizacion, "SubirDatos");
                                            }
                                            else
                                            {
                                                // rPago is reused here to hold the result of the
                                                // entries upload.
                                                rPago = SyncEntradas.init();
                                                if (rPago.Contains("Error"))
                                                {
                                                    Error = "Subir Entradas-" + rPago;
                                                    App.SessionCargandoDatos = "";
                                                    RevisarTiempoSincronizacion(HorarioInicioSincronizacion, "SubirDatos");
                                                }
                                                else
                                                {
                                                    // The only path that reaches the end of the chain;
                                                    // Error stays empty here.
                                                    App.SessionCargandoDatos = "";
                                                    RevisarTiempoSincronizacion(HorarioInicioSincronizacion, "SubirDatos");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reloads every payment for the current register folio, canceled ones first with
        /// Actualizar set to false, then the rest. Errors stay local: the caller gets no result,
        /// and only the duration log remains.
        /// </summary>
        public void SincronizarCobros()
        {
            DateTime HorarioInicioSincronizacion = DateTime.Now;

            clsAccesoDatos Acceso = new clsAccesoDatos();
            string Error = "";
            App.SessionCargandoDatos = "Sincronizando - descarga de datos ";
            try
            {
                // The second call overwrites Error, so only the last call's message would be kept
                // in the local variable.
                ActualizarTabla(out Error, "Cobros", App.SessionCodigoEmpresa, " WHERE FolioCaja ='" + App.SessionFolioCaja + "' AND Estado='Cancelado'", "*", false);
                ActualizarTabla(out Error, "Cobros", App.SessionCodigoEmpresa, " WHERE Estado<>'Cancelado' AND FolioCaja='" + App.SessionFolioCaja + "'");
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                App.SessionCargandoDatos = "";
            }
            App.SessionCargandoDatos = "";

            RevisarTiempoSincronizacion(HorarioInicioSincronizacion, "Cobros");
        }

        /// <summary>
        /// Being async void, this cannot be awaited by the caller. Exceptions thrown inside
        /// Task.Run are caught by the try around the await and logged. The watermark query runs on
        /// the caller's thread before the task starts.
        /// </summary>
        public async void DescargarArticulos(string modo = "")
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            string Error = "";
            App.SessionCargandoDatos = "Sincronizando - descarga de datos ";
            string Creacion = "1900-01-01 00:00:00";
            string Modificacion = "1900-01-01 00:00:00";
            string MExistencias = "1900-01-01 00:00:00";
            string FiltroEstado = "Estado = 'Activo' AND ";

            clsAccesoDatos AD = new clsAccesoDatos();
            // Same three watermarks as the Articulos branch of SincronizarDatos. An empty local
            // table leaves the 1900 dates and the Activo filter in place.
            DataTable Tabla = AD.RegistroConsultado(out Error, "SELECT MAX(FechaCreacion) Creacion, MAX(FechaModificacion) Modificacion, MAX(FechaModificacionExistencias) MExistencias FROM [Tabla]articulos");
            try
            {
                Creacion = Convert.ToDateTime(Tabla.Rows[0]["Creacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                Modificacion = Convert.ToDateTime(Tabla.Rows[0]["Modificacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                MExistencias = Convert.ToDateTime(Tabla.Rows[0]["MExistencias"]).ToString("yyyy-MM-dd HH:mm:ss");
                FiltroEstado = "";
            }
            catch { }

            try
            {
            // The lambda captures Error, the date strings and FiltroEstado, and changes them on
            // the background thread.
            await Task.Run(() =>
            {
                // Timed from inside the task, so the watermark query above is not part of the
                // logged duration.
                DateTime HorarioInicioSincronizacion = DateTime.Now;

                // The "tab" mode runs only the stock pass; any other value also downloads
                // articles, taxes and series.
                if (modo == "tab")
                {
                    // Unlike SincronizarDatos, the stock pass here takes FiltroEstado, so once
                    // dates have been read it fetches stock changes in every state.
                    ActualizarTabla(out Error, "Articulos", App.SessionCodigoEmpresa, FiltroEstado + "(FechaModificacionExistencias >'" + MExistencias + "') ORDER BY FechaModificacionExistencias ", "*", true, true);
                    if (Error != "") { Error = Error + "Articulos.err "; }
                }
                else
                {
                    ActualizarTabla(out Error, "Articulos", App.SessionCodigoEmpresa, FiltroEstado + "(FechaModificacionExistencias >'" + MExistencias + "') ORDER BY FechaModificacionExistencias ", "*", true, true);
                    if (Error != "") { Error = Error + "Articulos.err "; }

                    // Always restricts to active rows, whatever FiltroEstado holds.
                    ActualizarTabla(out Error, "Articulos", App.SessionCodigoEmpresa, " Estado = 'Activo' AND (FechaModificacion >'" + Modificacion + "' OR FechaCreacion>'" + Creacion + "') ORDER BY Estado DESC, FechaModificacion ASC ", "*");
                    if (Error != "") { Error = Error + "Articulos.err "; }

                    ActualizarTabla(out Error, "ArticulosImpuestos", App.SessionCodigoEmpresa, FiltroEstado + " (FechaModificacion>'" + Modificacion + "' OR FechaCreacion>'" + Creacion + "') ORDER BY FechaModificacion ", "*");
                    if (Error != "") { Error = Error + "ArticulosImpuestos.err "; }

                    Tabla = AD.RegistroConsultado(out Error, "SELECT MAX(FechaCreacion) Creacion, MAX(FechaModificacion) Modificacion FROM [Tabla]series");
                    try
                    {
                        // Resetting to the defaults before parsing means a failed series query
                        // cannot leave the article dates in place as the series watermarks.
                        Creacion = "1900-01-01 00:00:00";
                        Modificacion = "1900-01-01 00:00:00";
                        Creacion = Convert.ToDateTime(Tabla.Rows[0]["Creacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        Modificacion = Convert.ToDateTime(Tabla.Rows[0]["Modificacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        FiltroEstado = "";
                    }
                    catch { }
                    // This pass has no Estado filter and no LIKE exclusion, unlike the series
                    // branch of SincronizarDatos.
                    ActualizarTabla(out Error, "series", App.SessionCodigoEmpresa, " FechaModificacion >='" + Modificacion + "' OR FechaCreacion>='" + Creacion + "' ORDER BY Estado DESC, FechaModificacion ASC ");
                    if (Error != "") { Error = Error + "Series.err "; }
                }
                App.SessionCargandoDatos = "";
                RevisarTiempoSincronizacion(HorarioInicioSincronizacion, "Articulos");
            });
            }
            catch (Exception ex)
            {
                logger.Error("Sincronizacion Articulos: " + ex.Message);
                App.SessionCargandoDatos = "";
            }
        }

        /// <summary>
        /// Measures the time from the given start to now, and logs at Info level only when that
        /// exceeds 60 seconds. Example: 75.2 seconds is logged, while exactly 60.0 seconds is not.
        /// </summary>
        private void RevisarTiempoSincronizacion(DateTime HorarioInicioSincronizacion, string TablasSincronizadas)
        {
            TimeSpan DuracionSincronizacion = DateTime.Now - HorarioInicioSincronizacion;
            double TiempoSincronizandoSegundos = DuracionSincronizacion.TotalSeconds;

            if (TiempoSincronizandoSegundos > 60)
                logger.Info("Sincronizacion: " + HorarioInicioSincronizacion.ToString() +
                    " --- Duracion en segundos: " + TiempoSincronizandoSegundos +
                    " --- " + TablasSincronizadas);
        }
    }
}
