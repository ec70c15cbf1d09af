/*
 * Builds and runs SQL text for the Usuarios table: inserting and updating user records with
 * weekday schedules and permission flags, listing, selecting one row, renaming, and a soft delete
 * that only changes the Estado column. Every statement is put together by string concatenation.
 * Text values go through SqlTexto so they fit inside a quoted literal, and a column name goes
 * through SqlCampo so it becomes a bracketed identifier; the finished text is then passed to
 * clsAccesoDatos or clsAccesoDatosGeneral to run. The Instruccion field keeps the most recent
 * statement built on the instance, which Guardar copies into the activity log and ConsultaSQL
 * returns. GuardarUsuario and Guardar choose between INSERT and UPDATE from the Id they receive,
 * and both hand back the Id of the affected row.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;


namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Every data method writes its statement into the shared Instruccion field before running it,
    /// so on one instance the field only ever holds the statement of the latest call, and
    /// ConsultaSQL reads it from there.
    /// </summary>
    public class clsUsuarios : System.Web.UI.Page
    {
        /// <summary>
        /// Last SQL statement built by this instance. Every method except ComprobarDatos and
        /// ConsultaSQL assigns it; Guardar logs it and ConsultaSQL returns it. It stays null until
        /// one of those methods has run.
        /// </summary>
        private string Instruccion;
        /// <summary>
        /// Shared data-access helper used by CambiarNombreUsuario, GuardarUsuario, ComprobarDatos
        /// and Eliminar for the current date, configuration values, lookups and execution; the
        /// other methods create their own local access objects instead.
        /// </summary>
        private clsAccesoDatos Funcion = new clsAccesoDatos();
        /// <summary>
        /// Activity logger, used only by Guardar after its insert or update to record the action
        /// together with the statement text.
        /// </summary>
        private clsRegistroActividades RActividades = new clsRegistroActividades();

        /// <summary>
        /// Makes a value usable inside a single-quoted SQL literal by doubling each single quote,
        /// so O'Neil becomes O''Neil and the quote no longer ends the literal. A null argument is
        /// returned as null; when that null is concatenated into the statement, C# treats it as an
        /// empty string, so the column ends up with ''.
        /// </summary>
        private static string SqlTexto(string Valor)
        {
            return Valor == null ? Valor : Valor.Replace("'", "''");
        }

        /// <summary>
        /// Turns a column name into a bracketed identifier and doubles any closing bracket inside
        /// it: Id becomes [Id] and a]b becomes [a]]b]. A null name becomes the empty identifier [],
        /// so the caller must pass a real column name for the query to make sense.
        /// </summary>
        private static string SqlCampo(string Valor)
        {
            return "[" + (Valor ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Renames a user in place by matching the current name, not an Id. Error is always set to
        /// an empty string, and the value returned by RegistroModificado is not used.
        /// </summary>
        public void CambiarNombreUsuario(out string Error, string Usuario, string NuevoUsuario)
        {
            Error = "";
            // The WHERE clause has no CodigoEmpresa filter, so every row whose Usuario equals the
            // old name is renamed, whatever company it belongs to.
            Instruccion = "UPDATE Usuarios SET Usuario = '" + SqlTexto(NuevoUsuario) + "' WHERE Usuario = '" + SqlTexto(Usuario) + "'";
            // The two empty strings are passed in the table and company positions that other calls
            // fill with "usuarios" and a company code.
            this.Funcion.RegistroModificado(Instruccion, "", "");
        }

        /// <summary>
        /// Saves a user row with its contact data, two time ranges (A and B) for each weekday, the
        /// nullable permission flags, the status and audit fields, and an optional profile image.
        /// An Id of "" or "0" leads to an INSERT; any other Id leads to an UPDATE of that row. The
        /// method returns the row's Id. On insert that Id comes from the data layer, so a caller
        /// that started with "0" must use the returned value.
        /// </summary>
        public string GuardarUsuario(out string Error, string Id, string Usuario, string CodigoEmpresa, string Nombre, string Correo,
            string Telefono, string Celular, byte[] ImagePerfil,
            string HoraIniDomingoA, string HoraFinDomingoA, string HoraIniDomingoB, string HoraFinDomingoB,
            string HoraIniLunesA, string HoraFinLunesA, string HoraIniLunesB, string HoraFinLunesB,
            string HoraIniMartesA, string HoraFinMartesA, string HoraIniMartesB, string HoraFinMartesB,
            string HoraIniMiercolesA, string HoraFinMiercolesA, string HoraIniMiercolesB, string HoraFinMiercolesB,
            string HoraIniJuevesA, string HoraFinJuevesA, string HoraIniJuevesB, string HoraFinJuevesB,
            string HoraIniViernesA, string HoraFinViernesA, string HoraIniViernesB, string HoraFinViernesB,
            string HoraIniSabadoA, string HoraFinSabadoA, string HoraIniSabadoB, string HoraFinSabadoB,

            int? ConfiguracionesBasicas, int? ConfiguracionesAvanzadas,
            int? ClientesCrear, int? ClientesConsultar, int? ClientesModificar, int? ClientesEliminar, int? ClientesRemoto,
            int? ProveedoresCrear, int? ProveedoresConsultar, int? ProveedoresModificar, int? ProveedoresEliminar, int? ProveedoresRemoto,
            int? ArticulosCrear, int? ArticulosConsultar, int? ArticulosModificar, int? ArticulosEliminar, int? ArticulosRemoto,
            int? CotizacionesCrear, int? CotizacionesConsultar, int? CotizacionesModificar, int? CotizacionesCancelar, int? CotizacionesRemoto, int? CotizacionesValidacion, int? CotizacionesEstado,
            int? VentasCrear, int? VentasConsultar, int? VentasModificar, int? VentasCancelar, int? VentasRemoto, int? VentasValidacion, int? VentasEstado,
            int? FacturasCrear, int? FacturasConsultar, int? FacturasModificar, int? FacturasCancelar, int? FacturasRemoto,
            int? CreditosCrear, int? CreditosConsultar, int? CreditosModificar, int? CreditosCancelar, int? CreditosRemoto,
            int? DevolucionesCrear, int? DevolucionesConsultar, int? DevolucionesCancelar, int? DevolucionesRemoto,
            int? CobrosCrear, int? CobrosConsultar, int? CobrosCancelar, int? CobrosRemoto,
            int? RequisicionesCrear, int? RequisicionesConsultar, int? RequisicionesModificar, int? RequisicionesCancelar, int? RequisicionesRemoto, int? RequisicionesValidacion, int? RequisicionesEstado,
            int? ComprasCrear, int? ComprasConsultar, int? ComprasModificar, int? ComprasCancelar, int? ComprasRemoto, int? ComprasValidacion, int? ComprasEstado,
            int? RechazosCrear, int? RechazosConsultar, int? RechazosCancelar, int? RechazosRemoto,
            int? PagosCrear, int? PagosConsultar, int? PagosCancelar, int? PagosRemoto,
            int? ReportesModificar, int? ReportesRemoto,
            int? UsuariosCrear, int? UsuariosConsultar, int? UsuariosModificar, int? UsuariosEliminar,
            int? EmpresasModificar,
            int? EntradasCrear, int? EntradasConsultar, int? EntradasRemoto, int? SalidasCrear, int? SalidasConsultar, int? SalidasRemoto,
            int? PrecioVentasModificar, int? DescuentoVentasModificar,
            int? NominasCrear, int? NominasConsultar, int? NominasCancelar,
            int? EmpleadosCrear, int? EmpleadosConsultar, int? EmpleadosModificar, int? EmpleadosEliminar,
            int? DiasCreditoModificar, int? ActualizarInventarioModificar, int? DatosSubir, int? DatosBajar,

            int? BancosCrear, int? BancosConsultar, int? BancosModificar, int? BancosEliminar,            
            int? MaquinariaCrear, int? MaquinariaConsultar, int? MaquinariaModificar, int? MaquinariaEliminar,
            int? MantenimientoCrear, int? MantenimientoConsultar, int? MantenimientoModificar, int? MantenimientoEliminar,
            int? CargarCombustibleCrear, int? CargarCombustibleConsultar, int? CargarCombustibleModificar, int? CargarCombustibleEliminar,
            int? PromocionCrear, int? PromocionConsultar, int? PromocionModificar, int? PromocionEliminar,
            int? PaquetesModificar, int? InventariosModificar, int? PermitirAutenticarse,
            string Estado, string FechaCreacion, string UsuarioCreacion, string FechaModificacion, string UsuarioModificacion,
            string Caja, int NotaPendiente, int NotaVencida, int LimiteCredito, int? EstatusSuspendido,  int ReportesPermisos, int MostrarCostos = 0)
        {
            // Error is first cleared here and then written again by ComprobarDatos, by the image
            // step, or by the catch block.
            Error = "";
            // The caller's Id is copied before ComprobarDatos overwrites the Id parameter through
            // its out argument. From then on only vId decides between insert and update and names
            // the row to change.
            string vId = Id;
            // Date format string read from configuration. Both FechaCreacion and FechaModificacion
            // are written with it, so the stored date text follows that setting.
            string vFormatoFecha = Funcion.DatoConfiguracion("formatoFecha", "", "", "");

            // Both audit dates are replaced with the current date from the data layer, so whatever
            // dates the caller passed are ignored.
            string vFechaActual = Funcion.FechaActual();
            FechaModificacion = vFechaActual;
            FechaCreacion = vFechaActual;

            // Looks up a user with this name in the same company and clears Error. Its out value
            // replaces the Id parameter, which is why vId was saved on the line above.
            ComprobarDatos(out Error, out Id, Usuario, CodigoEmpresa);
            // An empty Id and "0" both mean a new user. The same test is repeated inside the try
            // block to choose how the result of the statement is used.
            if (vId == "" || vId == "0")
            {
                // The column list and the VALUES list must stay in the same order, because values
                // are matched to columns by position. Text values go through SqlTexto, but the
                // nullable permission flags are concatenated directly; a null int? prints as an
                // empty string, so that column receives ''. Every value, numbers included, is
                // wrapped in quotes. The Convert.ToDateTime calls run here, before the try block,
                // so a date that cannot be parsed throws straight to the caller.
                Instruccion = "INSERT INTO " +
                "     usuarios ( Usuario,CodigoEmpresa,Nombre,Correo,Telefono,Celular," +
                "HoraIniDomingoA,HoraFinDomingoA,HoraIniDomingoB,HoraFinDomingoB," +
                "HoraIniLunesA,HoraFinLunesA,HoraIniLunesB,HoraFinLunesB," +
                "HoraIniMartesA, HoraFinMartesA,HoraIniMartesB,HoraFinMartesB," +
                "HoraIniMiercolesA,HoraFinMiercolesA,HoraIniMiercolesB,HoraFinMiercolesB," +
                "HoraIniJuevesA,HoraFinJuevesA,HoraIniJuevesB,HoraFinJuevesB," +
                "HoraIniViernesA,HoraFinViernesA,HoraIniViernesB,HoraFinViernesB," +
                "HoraIniSabadoA,HoraFinSabadoA,HoraIniSabadoB,HoraFinSabadoB," +
                "ConfiguracionesBasicas,ConfiguracionesAvanzadas," +
                "ClientesCrear,ClientesConsultar,ClientesModificar,ClientesEliminar,ClientesRemoto,ProveedoresCrear,ProveedoresConsultar," +
                "ProveedoresModificar,ProveedoresEliminar,ProveedoresRemoto,ArticulosCrear,ArticulosConsultar,ArticulosModificar,ArticulosEliminar,ArticulosRemoto," +
                "CotizacionesCrear,CotizacionesConsultar,CotizacionesModificar,CotizacionesCancelar,CotizacionesRemoto,CotizacionesValidacion,CotizacionesEstado," +
                "VentasCrear,VentasConsultar,VentasModificar,VentasCancelar,VentasRemoto,VentasValidacion,VentasEstado," +
                "FacturasCrear,FacturasConsultar,FacturasModificar,FacturasCancelar,FacturasRemoto," +
                "CreditosCrear,CreditosConsultar,CreditosModificar,CreditosCancelar,CreditosRemoto," +
                "DevolucionesCrear,DevolucionesConsultar,DevolucionesCancelar,DevolucionesRemoto," +
                "CobrosCrear,CobrosConsultar,CobrosCancelar,CobrosRemoto," +
                "RequisicionesCrear,RequisicionesConsultar,RequisicionesModificar,RequisicionesCancelar,RequisicionesRemoto,RequisicionesValidacion,RequisicionesEstado," +
                "ComprasCrear,ComprasConsultar,ComprasModificar,ComprasCancelar,ComprasRemoto,ComprasValidacion,ComprasEstado," +
                "RechazosCrear,RechazosConsultar,RechazosCancelar,RechazosRemoto,PagosCrear,PagosConsultar,PagosCancelar,PagosRemoto,ReportesModificar,ReportesRemoto," +
                "UsuariosCrear,UsuariosConsultar,UsuariosModificar,UsuariosEliminar,EmpresasModificar,EntradasCrear," +
                "EntradasConsultar,EntradasRemoto,SalidasCrear,SalidasConsultar,SalidasRemoto,PrecioVentasModificar,DescuentoVentasModificar," +
                "NominasCrear,NominasConsultar,NominasCancelar,EmpleadosCrear,EmpleadosConsultar,EmpleadosModificar,EmpleadosEliminar,DiasCreditoModificar,ActualizarInventarioModificar," +
                "DatosSubir, DatosBajar," +
                "BancosCrear,BancosConsultar,BancosModificar,BancosEliminar,MaquinariaCrear,MaquinariaConsultar,MaquinariaModificar,MaquinariaEliminar," +
                "MantenimientoCrear,MantenimientoConsultar,MantenimientoModificar,MantenimientoEliminar,CargarCombustibleCrear, CargarCombustibleConsultar,CargarCombustibleModificar, CargarCombustibleEliminar, " +
                "PromocionCrear, PromocionConsultar, PromocionModificar, PromocionEliminar, PaquetesModificar, InventariosModificar, PermitirAutenticarse," +
                "Estado, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion,MostrarCostos,Caja,NotaPendiente,NotaVencida,LimiteCredito,EstatusSuspendido,ReportesPermisos) " +
                "VALUES ('" +
                SqlTexto(Usuario) + "','" + SqlTexto(CodigoEmpresa) + "','" + SqlTexto(Nombre) + "','" + SqlTexto(Correo) + "','" + SqlTexto(Telefono) + "','" + SqlTexto(Celular) + "','"
                + SqlTexto(HoraIniDomingoA) + "','" + SqlTexto(HoraFinDomingoA) + "','" + SqlTexto(HoraIniDomingoB) + "','" + SqlTexto(HoraFinDomingoB) + "','"
                + SqlTexto(HoraIniLunesA) + "','" + SqlTexto(HoraFinLunesA) + "','" + SqlTexto(HoraIniLunesB) + "','" + SqlTexto(HoraFinLunesB) + "','"
                + SqlTexto(HoraIniMartesA) + "','" + SqlTexto(HoraFinMartesA) + "','" + SqlTexto(HoraIniMartesB) + "','" + SqlTexto(HoraFinMartesB) + "','"
                + SqlTexto(HoraIniMiercolesA) + "','" + SqlTexto(HoraFinMiercolesA) + "','" + SqlTexto(HoraIniMiercolesB) + "','" + SqlTexto(HoraFinMiercolesB) + "','"
                + SqlTexto(HoraIniJuevesA) + "','" + SqlTexto(HoraFinJuevesA) + "','" + SqlTexto(HoraIniJuevesB) + "','" + SqlTexto(HoraFinJuevesB) + "','"
                + SqlTexto(HoraIniViernesA) + "','" + SqlTexto(HoraFinViernesA) + "','" + SqlTexto(HoraIniViernesB) + "','" + SqlTexto(HoraFinViernesB) + "','"
                + SqlTexto(HoraIniSabadoA) + "','" + SqlTexto(HoraFinSabadoA) + "','" + SqlTexto(HoraIniSabadoB) + "','" + SqlTexto(HoraFinSabadoB) + "','"
                + ConfiguracionesBasicas + "','" + ConfiguracionesAvanzadas + "','"
                + ClientesCrear + "','" + ClientesConsultar + "','" + ClientesModificar + "','" + ClientesEliminar + "','" + ClientesRemoto + "','"
                + ProveedoresCrear + "','" + ProveedoresConsultar + "','" + ProveedoresModificar + "','" + ProveedoresEliminar + "','" + ProveedoresRemoto + "','"
                + ArticulosCrear + "','" + ArticulosConsultar + "','" + ArticulosModificar + "','" + ArticulosEliminar + "','" + ArticulosRemoto + "','"
                + CotizacionesCrear + "','" + CotizacionesConsultar + "','" + CotizacionesModificar + "','" + CotizacionesCancelar + "','" + CotizacionesRemoto + "','" + CotizacionesValidacion + "','" + CotizacionesEstado + "','"
                + VentasCrear + "','" + VentasConsultar + "','" + VentasModificar + "','" + VentasCancelar + "','" + VentasRemoto + "','" + VentasValidacion + "','" + VentasEstado + "','"
                + FacturasCrear + "','" + FacturasConsultar + "','" + FacturasModificar + "','" + FacturasCancelar + "','" + FacturasRemoto + "','"
                + CreditosCrear + "','" + CreditosConsultar + "','" + CreditosModificar + "','" + CreditosCancelar + "','" + CreditosRemoto + "','"
                + DevolucionesCrear + "','" + DevolucionesConsultar + "','" + DevolucionesCancelar + "','" + DevolucionesRemoto + "','"
                + CobrosCrear + "','" + CobrosConsultar + "','" + CobrosCancelar + "','" + CobrosRemoto + "','"
                + RequisicionesCrear + "','" + RequisicionesConsultar + "','" + RequisicionesModificar + "','" + RequisicionesCancelar + "','" + RequisicionesRemoto + "','" + RequisicionesValidacion + "','" + RequisicionesEstado + "','"
                + ComprasCrear + "','" + ComprasConsultar + "','" + ComprasModificar + "','" + ComprasCancelar + "','" + ComprasRemoto + "','" + ComprasValidacion + "','" + ComprasEstado + "','"
                + RechazosCrear + "','" + RechazosConsultar + "','" + RechazosCancelar + "','" + RechazosRemoto + "','" + PagosCrear + "','" + PagosConsultar + "','" + PagosCancelar + "','" + PagosRemoto + "','" + ReportesModificar + "','" + ReportesRemoto + "','"
                + UsuariosCrear + "','" + UsuariosConsultar + "','" + UsuariosModificar + "','" + UsuariosEliminar + "','" + EmpresasModificar + "','" + EntradasCrear + "','"
                + EntradasConsultar + "','" + EntradasRemoto + "','" + SalidasCrear + "','" + SalidasConsultar + "','" + SalidasRemoto + "','" + PrecioVentasModificar + "','" + DescuentoVentasModificar + "','"
                + NominasCrear + "','" + NominasConsultar + "','" + NominasCancelar + "','" + EmpleadosCrear + "','" + EmpleadosConsultar + "','" + EmpleadosModificar + "','" + EmpleadosEliminar + "','" + DiasCreditoModificar + "','" + ActualizarInventarioModificar + "','"
                + DatosSubir + "','" + DatosBajar + "','"
                + BancosCrear + "','" + BancosConsultar + "','" + BancosModificar + "','" + BancosEliminar + "','" + MaquinariaCrear + "','" + MaquinariaConsultar + "','" + MaquinariaModificar + "','" + MaquinariaEliminar + "','"
                + MantenimientoCrear + "','" + MantenimientoConsultar + "','" + MantenimientoModificar + "','" + MantenimientoEliminar + "','" + CargarCombustibleCrear + "','" +  CargarCombustibleConsultar + "','" + CargarCombustibleModificar + "','" + CargarCombustibleEliminar + "','"
                + PromocionCrear + "','" + PromocionConsultar + "','" + PromocionModificar + "','" + PromocionEliminar + "','" + PaquetesModificar + "','" + InventariosModificar + "','" + PermitirAutenticarse + "','"
                + SqlTexto(Estado) +  "','" + Convert.ToDateTime(FechaCreacion).ToString(vFormatoFecha) + "','" + SqlTexto(UsuarioCreacion) + "','" + Convert.ToDateTime(FechaModificacion).ToString(vFormatoFecha) + "','"
                + SqlTexto(UsuarioModificacion) + "','" + MostrarCostos + "','" + SqlTexto(Caja) + "','" + NotaPendiente + "','" + NotaVencida + "','" + LimiteCredito + "','" + EstatusSuspendido + "','" + ReportesPermisos + "')";
            }
            else
            {
                // The UPDATE writes the same fields as the INSERT except FechaCreacion and
                // UsuarioCreacion, which keep their stored values, and the image, which is written
                // in a separate statement. The row is chosen by the Id the caller passed in, kept
                // in vId.
                Instruccion = "UPDATE usuarios SET " +
                "Usuario='"+SqlTexto(Usuario)+"',CodigoEmpresa='"+SqlTexto(CodigoEmpresa)+"',Nombre='"+SqlTexto(Nombre)+"',Correo='"+SqlTexto(Correo)+"',Telefono='"+SqlTexto(Telefono)+"',Celular='"+SqlTexto(Celular)+"'," +
                "HoraIniDomingoA='"+SqlTexto(HoraIniDomingoA)+"',HoraFinDomingoA='"+SqlTexto(HoraFinDomingoA)+"',HoraIniDomingoB='"+SqlTexto(HoraIniDomingoB)+"',HoraFinDomingoB='"+SqlTexto(HoraFinDomingoB)+"'," +
                "HoraIniLunesA='"+SqlTexto(HoraIniLunesA)+"',HoraFinLunesA='"+SqlTexto(HoraFinLunesA)+"',HoraIniLunesB='"+SqlTexto(HoraIniLunesB)+"',HoraFinLunesB='"+SqlTexto(HoraFinLunesB)+"'," +
                "HoraIniMartesA='"+SqlTexto(HoraIniMartesA)+"', HoraFinMartesA='"+SqlTexto(HoraFinMartesA)+"',HoraIniMartesB='"+SqlTexto(HoraIniMartesB)+"',HoraFinMartesB='"+SqlTexto(HoraFinMartesB)+"'," +
                "HoraIniMiercolesA='"+SqlTexto(HoraIniMiercolesA)+"',HoraFinMiercolesA='"+SqlTexto(HoraFinMiercolesA)+"',HoraIniMiercolesB='"+SqlTexto(HoraIniMiercolesB)+"',HoraFinMiercolesB='"+SqlTexto(HoraFinMiercolesB)+"'," +
                "HoraIniJuevesA='"+SqlTexto(HoraIniJuevesA)+"',HoraFinJuevesA='"+SqlTexto(HoraFinJuevesA)+"',HoraIniJuevesB='"+SqlTexto(HoraIniJuevesB)+"',HoraFinJuevesB='"+SqlTexto(HoraFinJuevesB)+"'," +
                "HoraIniViernesA='"+SqlTexto(HoraIniViernesA)+"',HoraFinViernesA='"+SqlTexto(HoraFinViernesA)+"',HoraIniViernesB='"+SqlTexto(HoraIniViernesB)+"',HoraFinViernesB='"+SqlTexto(HoraFinViernesB)+"'," +
                "HoraIniSabadoA='"+SqlTexto(HoraIniSabadoA)+"',HoraFinSabadoA='"+SqlTexto(HoraFinSabadoA)+"',HoraIniSabadoB='"+SqlTexto(HoraIniSabadoB)+"',HoraFinSabadoB='"+SqlTexto(HoraFinSabadoB)+"'," +
                "ConfiguracionesBasicas='"+ConfiguracionesBasicas+"',ConfiguracionesAvanzadas='"+ConfiguracionesAvanzadas+"'," +
                "ClientesCrear='"+ClientesCrear+"',ClientesConsultar='"+ClientesConsultar+"',ClientesModificar='"+ClientesModificar+"',ClientesEliminar='"+ClientesEliminar+"',ClientesRemoto='"+ClientesRemoto+"',ProveedoresCrear='"+ProveedoresCrear+"',ProveedoresConsultar='"+ProveedoresConsultar+"'," +
                "ProveedoresModificar='"+ProveedoresModificar+"',ProveedoresEliminar='"+ProveedoresEliminar+"',ProveedoresRemoto='"+ProveedoresRemoto+"',ArticulosCrear='"+ArticulosCrear+"',ArticulosConsultar='"+ArticulosConsultar+"',ArticulosModificar='"+ArticulosModificar+"',ArticulosEliminar='"+ArticulosEliminar+"',ArticulosRemoto='"+ArticulosRemoto+"'," +
                "CotizacionesCrear='"+CotizacionesCrear+"',CotizacionesConsultar='"+CotizacionesConsultar+"',CotizacionesModificar='"+CotizacionesModificar+"',CotizacionesCancelar='"+CotizacionesCancelar+"',CotizacionesRemoto='"+CotizacionesRemoto+"',CotizacionesValidacion='"+CotizacionesValidacion+"',CotizacionesEstado='"+CotizacionesEstado+"'," +
                "VentasCrear='"+VentasCrear+"',VentasConsultar='"+VentasConsultar+"',VentasModificar='"+VentasModificar+"',VentasCancelar='"+VentasCancelar+"',VentasRemoto='"+VentasRemoto+"',VentasValidacion='"+VentasValidacion+"',VentasEstado='"+VentasEstado+"'," +
                "FacturasCrear='"+FacturasCrear+"',FacturasConsultar='"+FacturasConsultar+"',FacturasModificar='"+FacturasModificar+"',FacturasCancelar='"+FacturasCancelar+"',FacturasRemoto='"+FacturasRemoto+"'," +
                "CreditosCrear='"+CreditosCrear+"',CreditosConsultar='"+CreditosConsultar+"',CreditosModificar='"+CreditosModificar+"',CreditosCancelar='"+CreditosCancelar+"',CreditosRemoto='"+CreditosRemoto+"'," +
                "DevolucionesCrear='"+DevolucionesCrear+"',DevolucionesConsultar='"+DevolucionesConsultar+"',DevolucionesCancelar='"+DevolucionesCancelar+"',DevolucionesRemoto='"+DevolucionesRemoto+"'," +
                "CobrosCrear='"+CobrosCrear+"',CobrosConsultar='"+CobrosConsultar+"',CobrosCancelar='"+CobrosCancelar+"',CobrosRemoto='"+CobrosRemoto+"'," +
                "RequisicionesCrear='"+RequisicionesCrear+"',RequisicionesConsultar='"+RequisicionesConsultar+"',RequisicionesModificar='"+RequisicionesModificar+"',RequisicionesCancelar='"+RequisicionesCancelar+"',RequisicionesRemoto='"+RequisicionesRemoto+"',RequisicionesValidacion='"+RequisicionesValidacion+"',RequisicionesEstado='"+RequisicionesEstado+"'," +
                "ComprasCrear='"+ComprasCrear+"',ComprasConsultar='"+ComprasConsultar+"',ComprasModificar='"+ComprasModificar+"',ComprasCancelar='"+ComprasCancelar+"',ComprasRemoto='"+ComprasRemoto+"',ComprasValidacion='"+ComprasValidacion+"',ComprasEstado='"+ComprasEstado+"'," +
                "RechazosCrear='"+RechazosCrear+"',RechazosConsultar='"+RechazosConsultar+"',RechazosCancelar='"+RechazosCancelar+"',RechazosRemoto='"+RechazosRemoto+"',PagosCrear='"+PagosCrear+"',PagosConsultar='"+PagosConsultar+"',PagosCancelar='"+PagosCancelar+"',PagosRemoto='"+PagosRemoto+"',ReportesModificar='"+ReportesModificar+"',ReportesRemoto='"+ReportesRemoto+"'," +
                "UsuariosCrear='"+UsuariosCrear+"',UsuariosConsultar='"+UsuariosConsultar+"',UsuariosModificar='"+UsuariosModificar+"',UsuariosEliminar='"+UsuariosEliminar+"',EmpresasModificar='"+EmpresasModificar+"',EntradasCrear='"+EntradasCrear+"'," +
                "EntradasConsultar='"+EntradasConsultar+"',EntradasRemoto='"+EntradasRemoto+"',SalidasCrear='"+SalidasCrear+"',SalidasConsultar='"+SalidasConsultar+"',SalidasRemoto='"+SalidasRemoto+"',PrecioVentasModificar='"+PrecioVentasModificar+"',DescuentoVentasModificar='"+DescuentoVentasModificar+"'," +
                "NominasCrear='"+NominasCrear+"',NominasConsultar='"+NominasConsultar+"',NominasCancelar='"+NominasCancelar+"',EmpleadosCrear='"+EmpleadosCrear+"',EmpleadosConsultar='"+EmpleadosConsultar+"',EmpleadosModificar='"+EmpleadosModificar+"',EmpleadosEliminar='"+EmpleadosEliminar+"',DiasCreditoModificar='"+DiasCreditoModificar+"',ActualizarInventarioModificar='"+ActualizarInventarioModificar+"'," +
                "DatosSubir='"+DatosSubir+"',DatosBajar='"+DatosBajar+"'," +
                "BancosCrear='"+BancosCrear+"',BancosConsultar='"+BancosConsultar+"',BancosModificar='"+BancosModificar+"',BancosEliminar='"+BancosEliminar+"',MaquinariaCrear='"+MaquinariaCrear+"',MaquinariaConsultar='"+MaquinariaConsultar+"',MaquinariaModificar='"+MaquinariaModificar+"',MaquinariaEliminar='"+MaquinariaEliminar+"'," +
                "MantenimientoCrear='"+MantenimientoCrear+"',MantenimientoConsultar='"+MantenimientoConsultar+"',MantenimientoModificar='"+MantenimientoModificar+"',MantenimientoEliminar='"+MantenimientoEliminar+"',CargarCombustibleCrear='"+CargarCombustibleCrear+"',CargarCombustibleConsultar='"+CargarCombustibleConsultar+"',CargarCombustibleModificar='"+CargarCombustibleModificar+"',CargarCombustibleEliminar='"+CargarCombustibleEliminar+"'," +
                "PromocionCrear='"+PromocionCrear+"',PromocionConsultar='"+PromocionConsultar+"',PromocionModificar='"+PromocionModificar+"',PromocionEliminar='"+PromocionEliminar+"',PaquetesModificar='"+PaquetesModificar+"',InventariosModificar='"+InventariosModificar+"',PermitirAutenticarse='"+PermitirAutenticarse+"'," +
                "Estado='"+SqlTexto(Estado)+"',FechaModificacion='" + Convert.ToDateTime(FechaModificacion).ToString(vFormatoFecha) + "',UsuarioModificacion='"+SqlTexto(UsuarioModificacion)+"',MostrarCostos='"+MostrarCostos+"',Caja='"+SqlTexto(Caja)+"',NotaPendiente='"+NotaPendiente+"',NotaVencida='"+NotaVencida+"',LimiteCredito='"+LimiteCredito+"',EstatusSuspendido='"+EstatusSuspendido+"',ReportesPermisos='"+ReportesPermisos+"' WHERE Id = '" + SqlTexto(vId) + "'";
            }
            // Only running the statement and storing the image are inside this try. Building the
            // statement, date parsing included, happens before it.
            try
            {
                // For a new row, the value returned by RegistroModificado becomes vId. That value
                // is then used to find the row for the image update and is returned to the caller.
                if (vId == "" || vId == "0")
                {
                    vId = Funcion.RegistroModificado(Instruccion, "usuarios", "");
                }
                else
                {
                    // For an update, the return value is ignored and vId keeps the caller's Id.
                    Funcion.RegistroModificado(Instruccion, "usuarios", "");
                }

                // The image is a byte array and cannot be concatenated into SQL text, so it is
                // stored in a second statement that passes it as the @Datos parameter. When
                // ImagePerfil is null this step is skipped, and on an update the stored image
                // stays as it was.
                if (ImagePerfil != null)
                {
                    Funcion.InsertarArchivo("UPDATE usuarios SET ImagePerfil = @Datos WHERE Id = '" + SqlTexto(vId) + "'", ImagePerfil, CodigoEmpresa);
                    // If Error is not empty at this point, a prefix is added to the message, and
                    // the method returns that message in place of the Id.
                    if (Error != "")
                    {
                        Error = "Error al guardar Logotipo: " + Error;
                        return Error;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from either statement is turned into the Error text. vId is still
                // returned, so on a failed insert the caller gets the original "" or "0" and must
                // check Error.
                Error = ex.Message;
            }
            
            return vId;
        }


        /// <summary>
        /// Returns a table with the main columns of Usuarios, optionally filtered, sorted and
        /// limited. Condicion, OrdenarPor and TipoOrden are pasted into the statement as they are,
        /// so the caller must pass valid SQL fragments; the defaults give ORDER BY Id DESC.
        /// CodigoEmpresa is passed only to the data layer call and does not filter the rows here.
        /// </summary>
        public DataTable Listar(string Condicion, int Limite, string OrdenarPor = "Id", string TipoOrden = "DESC", string CodigoEmpresa = "")
        {
            clsAccesoDatos Connection = new clsAccesoDatos();
            Instruccion = "SELECT Id,Usuario,CodigoEmpresa,Nombre,Correo,Telefono,Celular, Estado FROM Usuarios";
            // An empty Condicion means no WHERE clause, and every row in the table is eligible.
            if (Condicion != "")
            {
                Instruccion += " WHERE " + Condicion;
            }
            // ORDER BY is always added. Example: OrdenarPor "Nombre" and TipoOrden "ASC" give "
            // ORDER BY Nombre ASC ".
            Instruccion += " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";
            // A Limite of zero or less means no row limit.
            if (Limite > 0)
            {
                // The limit is added by text replacement. With Limite 10 the statement starts
                // "SELECT TOP 10  Id,Usuario,...", with two spaces after the number, which SQL
                // accepts.
                Instruccion = Instruccion.Replace("SELECT", "SELECT TOP " + Limite + " ");
            }
            try
            {
                string Error;
                // The Error text from the query is received but not checked or returned; the
                // caller only sees the table.
                return Connection.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                // Only the message survives in the new Exception; the original exception type and
                // stack trace are lost.
                throw new Exception(ex.Message);
            }
            finally
            {

            }
        }

        /// <summary>
        /// Checks whether a user with this name exists in the given company. IdUsuario receives the
        /// value that DatoTablas returns for the query, which selects the Usuario column, or stays
        /// empty when nothing is found. Error is always empty when the method returns.
        /// </summary>
        public void ComprobarDatos(out string Error, out string IdUsuario, string Usuario, string CodigoEmpresa)
        {
            clsAccesoDatos Connection = new clsAccesoDatos();
            clsAccesoDatosGeneral AccesoDatosGeneral = new clsAccesoDatosGeneral();
            DataTable dtTable = new DataTable();

            IdUsuario = "";

            // Both the company code and the name go through SqlTexto. The company code is also
            // passed as the second argument of DatoTablas.
            string vConsultaIdUsuario = Funcion.DatoTablas("SELECT Usuario FROM Usuarios WHERE CodigoEmpresa = '" + SqlTexto(CodigoEmpresa) + "' AND Usuario = '" + SqlTexto(Usuario) + "' ", CodigoEmpresa);
            // An empty result means no match, so IdUsuario keeps the empty string it was given
            // above.
            if (vConsultaIdUsuario != "")
                IdUsuario = vConsultaIdUsuario;

            Error = "";

            return;

        }



        /// <summary>
        /// Returns the first row of usuarios where the column named by Campo equals the given
        /// value. When Campo is exactly "Id" the query runs through clsAccesoDatos with the company
        /// code; for any other column it runs through clsAccesoDatosGeneral without one. If no row
        /// matches, Rows[0] throws; the catch block turns that into an Error message and a null
        /// return, so callers must check for null.
        /// </summary>
        public DataRow Seleccionar(out string Error, string Campo, string Id, string CodigoEmpresa)
        {
            clsAccesoDatosGeneral AccesoDatosGeneral = new clsAccesoDatosGeneral();
            clsAccesoDatos AccesoDatos = new clsAccesoDatos();
            // This first statement is built again, identically, in each branch below. Campo
            // becomes a bracketed identifier and the value becomes a quoted literal.
            Instruccion = "SELECT * FROM usuarios WHERE " + SqlCampo(Campo) + "='" + SqlTexto(Id) + "'";
            try
            {
                Error = "";
                // The comparison is case-sensitive, so a Campo of "id" takes the
                // clsAccesoDatosGeneral branch.
                if (Campo == "Id"){
                    Instruccion = "SELECT * FROM usuarios WHERE " + SqlCampo(Campo) + "='" + SqlTexto(Id) + "'";
                    // The out Error of the query is stored directly in the caller's Error.
                    return AccesoDatos.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
                }
                else{
                    Instruccion = "SELECT * FROM usuarios WHERE " + SqlCampo(Campo) + "='" + SqlTexto(Id)+"'";
                    return AccesoDatosGeneral.RegistroConsultado(out Error, Instruccion).Rows[0];
                }
            }
            catch (Exception ex)
            {
                // Error gets the message of any exception, including the one thrown for an empty
                // result, and null is returned in place of a row.
                Error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Updates the address, contact, password and permission columns of one user, chosen by Id.
        /// The permission values are plain ints and are written without quotes. The password column
        /// changes only when a new password is given, and the new value is first encrypted.
        /// </summary>
        public string Modificar(string Id, string IdEmpresa, string Usuario, string Nombre, string Correo,
            string ContrasenaActual, string NuevaContraseña, string ConfirmarContrasena,
            string Calle, string NoExterior, string NoInterior, string Colonia, string Localidad,
            string Referencia, string Municipio, string Estado, string Pais, string CodigoPostal, string Telefono,
            int ConfiguracionesConsultar, int ConfiguracionesModificar,
            int ClientesCrear, int ClientesConsultar, int ClientesModificar, int ClientesEliminar,
            int ProveedoresCrear, int ProveedoresConsultar, int ProveedoresModificar, int ProveedoresEliminar,
            int ArticulosCrear, int ArticulosConsultar, int ArticulosModificar, int ArticulosEliminar,
            int PedidosCrear, int PedidosConsultar, int PedidosModificar, int PedidosCancelar,
            int CotizacionesCrear, int CotizacionesConsultar, int CotizacionesModificar, int CotizacionesCancelar,
            int VentasCrear, int VentasConsultar, int VentasModificar, int VentasCancelar,
            int FacturasCrear, int FacturasConsultar, int FacturasCancelar,
            int CreditosCrear, int CreditosConsultar, int CreditosCancelar,
            int DevolucionesCrear, int DevolucionesConsultar, int DevolucionesCancelar,
            int CobrosCrear, int CobrosConsultar, int CobrosCancelar,
            int ComprasCrear, int ComprasConsultar, int ComprasModificar, int ComprasCancelar,
            int RechazosCrear, int RechazosConsultar, int RechazosCancelar,
            int ReportesConsultar, int PagosCrear, int PagosConsultar, int PagosCancelar, int Activo,
            int UsuariosConsultar, int UsuariosModificar, int UsuariosEliminar, int EmpresasModificar,
            int EntradasCrear, int EntradasConsultar,
            int SalidasCrear, int SalidasConsultar)
        {
            string Accion = "Modificar";
            string Error;
            string vContrasena = "";
            //Sin contraseña nueva se conserva la guardada
            string vContrasenaActual = (NuevaContraseña == "" || NuevaContraseña == null) ? "" : new clsAccesoDatos().Encriptar(NuevaContraseña);
            clsAccesoDatosGeneral AccesoDatosGeneral = new clsAccesoDatosGeneral();
            if (vContrasena == "")
            {
                // When vContrasenaActual is empty, the statement sets Contrasena = Contrasena, so
                // the stored password is kept. Otherwise the encrypted text is written inside
                // quotes without going through SqlTexto. Text fields are escaped, and the row is
                // matched by Id.
                Instruccion = "UPDATE Usuarios SET IdEmpresa = '" + SqlTexto(IdEmpresa) + "'," +
                "Usuario = '" + SqlTexto(Usuario) + "'," +
                "Nombre = '" + SqlTexto(Nombre) + "'," +
                "Correo = '" + SqlTexto(Correo) + "'," +
                "Contrasena = " + (vContrasenaActual == "" ? "Contrasena" : "'" + vContrasenaActual + "'") + "," +
                "Calle = '" + SqlTexto(Calle) + "'," +
                "NoExterior = '" + SqlTexto(NoExterior) + "'," +
                "NoInterior = '" + SqlTexto(NoInterior) + "'," +
                "Colonia = '" + SqlTexto(Colonia) + "'," +
                "Localidad = '" + SqlTexto(Localidad) + "'," +
                "Referencia = '" + SqlTexto(Referencia) + "'," +
                "Municipio = '" + SqlTexto(Municipio) + "'," +
                "Estado = '" + SqlTexto(Estado) + "'," +
                "Pais = '" + SqlTexto(Pais) + "'," +
                "CodigoPostal = '" + SqlTexto(CodigoPostal) + "'," +
                "Telefono = '" + SqlTexto(Telefono) + "'," +
                "ConfiguracionesConsultar = " + ConfiguracionesConsultar + "," +
                "ConfiguracionesModificar = " + ConfiguracionesModificar + "," +
                "ClientesCrear = " + ClientesCrear + "," +
                "ClientesConsultar = " + ClientesConsultar + "," +
                "ClientesModificar = " + ClientesModificar + "," +
                "ClientesEliminar = " + ClientesEliminar + "," +
                "ProveedoresCrear = " + ProveedoresCrear + "," +
                "ProveedoresConsultar =" + ProveedoresConsultar + "," +
                "ProveedoresModificar = " + ProveedoresModificar + "," +
                "ProveedoresEliminar = " + ProveedoresEliminar + "," +
                "ArticulosCrear = " + ArticulosCrear + "," +
                "ArticulosConsultar = " + ArticulosConsultar + "," +
                "ArticulosModificar = " + ArticulosModificar + "," +
                "ArticulosEliminar = " + ArticulosEliminar + "," +
                "PedidosCrear = " + PedidosCrear + "," +
                "PedidosConsultar = " + PedidosConsultar + "," +
                "PedidosModificar = " + PedidosModificar + "," +
                "PedidosCancelar = " + PedidosCancelar + "," +
                "CotizacionesCrear = " + CotizacionesCrear + "," +
                "CotizacionesConsultar = " + CotizacionesConsultar + "," +
                "CotizacionesModificar = " + CotizacionesModificar + "," +
                "CotizacionesCancelar = " + CotizacionesCancelar + "," +
                "VentasCrear = " + VentasCrear + "," +
                "VentasConsultar = " + VentasConsultar + "," +
                "VentasModificar =" + VentasModificar + "," +
                "VentasCancelar = " + VentasCancelar + "," +
                "FacturasCrear = " + FacturasCrear + "," +
                "FacturasConsultar = " + FacturasConsultar + "," +
                "FacturasCancelar = " + FacturasCancelar + "," +
                "CreditosCrear = " + CreditosCrear + "," +
                "CreditosConsultar = " + CreditosConsultar + "," +
                "CreditosCancelar = " + CreditosCancelar + "," +
                "DevolucionesCrear = " + DevolucionesCrear + ", " +
                "DevolucionesConsultar = " + DevolucionesConsultar + "," +
                "DevolucionesCancelar = " + DevolucionesCancelar + "," +
                "CobrosCrear = " + CobrosCrear + "," +
                "CobrosConsultar = " + CobrosConsultar + "," +
                "CobrosCancelar = " + CobrosCancelar + "," +
                "ComprasCrear = " + ComprasCrear + "," +
                "ComprasConsultar = " + ComprasConsultar + "," +
                "ComprasModificar =" + ComprasModificar + "," +
                "ComprasCancelar = " + ComprasCancelar + "," +
                "RechazosCrear = " + RechazosCrear + "," +
                "RechazosConsultar = " + RechazosConsultar + "," +
                "RechazosCancelar = " + RechazosCancelar + "," +
                "PagosCrear = " + PagosCrear + "," +
                "PagosConsultar = " + PagosConsultar + "," +
                "PagosCancelar = " + PagosCancelar + "," +
                "Activo = " + Activo + "," +
                "UsuariosConsultar = " + UsuariosConsultar + "," +
                "UsuariosModificar = " + UsuariosModificar + "," +
                "UsuariosEliminar = " + UsuariosEliminar + "," +
                "EmpresasModificar = " + EmpresasModificar + "," +
                "EntradasCrear = " + EntradasCrear + "," +
                "EntradasConsultar = " + EntradasConsultar + "," +
                "SalidasCrear = " + SalidasCrear + "," +
                "SalidasConsultar = " + SalidasConsultar +
                " WHERE Id = '" + SqlTexto(Id) + "'";
                try
                {
                    // The value returned by the data layer is assigned back to the Id parameter,
                    // and the out Error from that call is not checked.
                    Id = AccesoDatosGeneral.RegistroModificado(out Error, Instruccion, "usuarios");
                }
                catch (Exception ex)
                {
                    // Any exception is thrown again as a plain Exception that carries only the
                    // original message.
                    throw new Exception(ex.Message);
                }
                finally
                {
                }
                return vContrasena;
            }
            else
            {
                return vContrasena;
            }
        }


        /// <summary>
        /// Inserts a new user when Id is "0" or updates the user with that Id, then records the
        /// action in the activity log with UsuarioCreacion as the actor. Returns the row's Id; for
        /// an insert this is the value returned by the data layer. Error holds the data layer's
        /// message, or the logger's message if logging throws.
        /// </summary>
        public string Guardar(out string Error, string Id, string IdEmpresa, string Usuario, string Nombre, string Correo,
            string ContrasenaActual, string ContraseñaNueva, string ConfirmarContrasena,
            string Calle, string NoExterior, string NoInterior, string Colonia, string Localidad,
            string Referencia, string Municipio, string Estado, string Pais, string CodigoPostal, string Telefono,
            int ConfiguracionesConsultar, int ConfiguracionesModificar,
            int ClientesCrear, int ClientesConsultar, int ClientesModificar, int ClientesEliminar,
            int ProveedoresCrear, int ProveedoresConsultar, int ProveedoresModificar, int ProveedoresEliminar,
            int ArticulosCrear, int ArticulosConsultar, int ArticulosModificar, int ArticulosEliminar,
            int PedidosCrear, int PedidosConsultar, int PedidosModificar, int PedidosCancelar,
            int CotizacionesCrear, int CotizacionesConsultar, int CotizacionesModificar, int CotizacionesCancelar,
            int VentasCrear, int VentasConsultar, int VentasModificar, int VentasCancelar,
            int FacturasCrear, int FacturasConsultar, int FacturasCancelar,
            int CreditosCrear, int CreditosConsultar, int CreditosCancelar,
            int DevolucionesCrear, int DevolucionesConsultar, int DevolucionesCancelar,
            int CobrosCrear, int CobrosConsultar, int CobrosCancelar,
            int ComprasCrear, int ComprasConsultar, int ComprasModificar, int ComprasCancelar,
            int RechazosCrear, int RechazosConsultar, int RechazosCancelar,
            int PagosCrear, int PagosConsultar, int PagosCancelar,
            int ReportesConsultar, int Activo,
            int UsuariosConsultar, int UsuariosModificar, int UsuariosEliminar, int EmpresasModificar,
            int EntradasCrear, int EntradasConsultar,
            int SalidasCrear, int SalidasConsultar,
            int DescuentoVentasModificar, int PrecioVentasModificar, string UsuarioCreacion)
        {
            //Sin contraseña nueva se conserva la guardada
            string vContrasena = (ContraseñaNueva == "" || ContraseñaNueva == null) ? "" : new clsAccesoDatos().Encriptar(ContraseñaNueva);
            // Label for the activity log: "Agregar" for an Id of "0", "Modificar" for any other
            // Id. Only the exact string "0" counts as new here, so an empty Id goes down the
            // update path.
            string Accion = "Modificar";
            if (Id == "0")
                Accion = "Agregar";
            Error = "";

            if (Error != "")
                return Id;

            // A new data-access object is created for each call, and both the insert and the
            // update run through it with the "usuarios" table name.
            clsAccesoDatosGeneral AccesoDatosGeneral = new clsAccesoDatosGeneral();

            if (Id == "0")
            {


                // The columns and values must stay in the same order. Text fields are escaped and
                // quoted, while the permission ints are written without quotes. The password is
                // vContrasena, which is either the encrypted text or empty.
                Instruccion = "INSERT INTO Usuarios (IdEmpresa, Usuario, Nombre, Correo, Contrasena, Calle, NoExterior," +
                    "NoInterior, Colonia, Localidad, Referencia, Municipio, " +
                    " Estado, Pais, CodigoPostal, Telefono, ConfiguracionesConsultar, ConfiguracionesModificar," +
                    "ClientesCrear, ClientesConsultar, ClientesModificar, ClientesEliminar," +
                    "ProveedoresCrear, ProveedoresConsultar, ProveedoresModificar, ProveedoresEliminar," +

                    "ArticulosCrear, ArticulosConsultar, ArticulosModificar, ArticulosEliminar," +

                    "PedidosCrear, PedidosConsultar, PedidosModificar, PedidosCancelar, CotizacionesCrear," +
                    "CotizacionesConsultar, CotizacionesModificar, CotizacionesCancelar," +
                    "VentasCrear, VentasConsultar, VentasModificar, VentasCancelar, FacturasCrear," +
                    "FacturasConsultar, FacturasCancelar," +
                    "CreditosCrear, CreditosConsultar, CreditosCancelar, DevolucionesCrear," +
                    "DevolucionesConsultar,  DevolucionesCancelar, CobrosCrear,  CobrosConsultar, " +
                    "CobrosCancelar,  ComprasCrear, ComprasConsultar, ComprasModificar, ComprasCancelar, " +
                    "RechazosCrear, RechazosConsultar, RechazosCancelar, PagosCrear, PagosConsultar, " +
                    "PagosCancelar, ReportesConsultar, Activo, UsuariosConsultar, UsuariosModificar, " +
                    "UsuariosEliminar, EmpresasModificar, " +
                    "EntradasCrear, EntradasConsultar, SalidasCrear, SalidasConsultar, DescuentoVentasModificar, " +
                    "PrecioVentasModificar)" +

                    "VALUES ('" + SqlTexto(IdEmpresa) + "','" + SqlTexto(Usuario) + "','" + SqlTexto(Nombre) + "','" + SqlTexto(Correo) + "','"
                    + vContrasena + "','" + SqlTexto(Calle) + "','" + SqlTexto(NoExterior) + "','" + SqlTexto(NoInterior) + "','"
                    + SqlTexto(Colonia) + "','" + SqlTexto(Localidad) + "','" + SqlTexto(Referencia) + "','" + SqlTexto(Municipio) + "','"
                    + SqlTexto(Estado) + "','" + SqlTexto(Pais) + "','" + SqlTexto(CodigoPostal) + "','" + SqlTexto(Telefono) + "',"
                    + ConfiguracionesConsultar + "," + ConfiguracionesModificar + ","
                    + ClientesCrear + "," + ClientesConsultar + "," + ClientesModificar + "," + ClientesEliminar + ","
                    + ProveedoresCrear + "," + ProveedoresConsultar + "," + ProveedoresModificar + "," + ProveedoresEliminar + ","

                    + ArticulosCrear + "," + ArticulosConsultar + "," + ArticulosModificar + "," + ArticulosEliminar + "," +

                    PedidosCrear + "," + PedidosConsultar + "," + PedidosModificar + "," + PedidosCancelar + ","
                    + CotizacionesCrear + "," + CotizacionesConsultar + "," + CotizacionesModificar + "," +
                    CotizacionesCancelar + "," + VentasCrear + "," + VentasConsultar + "," + VentasModificar + "," +
                    VentasCancelar + "," + FacturasCrear + "," + FacturasConsultar + "," + FacturasCancelar + "," +
                    CreditosCrear + "," + CreditosConsultar + "," + CreditosCancelar + "," + DevolucionesCrear + "," +
                   DevolucionesConsultar + "," + DevolucionesCancelar + "," + CobrosCrear + "," + CobrosConsultar + "," +
                    CobrosCancelar + "," + ComprasCrear + "," + ComprasConsultar + "," + ComprasModificar + "," +
                    ComprasCancelar + "," + RechazosCrear + "," + RechazosConsultar + "," + RechazosCancelar + "," +
                    PagosCrear + "," + PagosConsultar + "," + PagosCancelar + "," + ReportesConsultar + "," + Activo + "," +
                    UsuariosConsultar + "," + UsuariosModificar + "," + UsuariosEliminar + "," + EmpresasModificar + "," +
                   EntradasCrear + "," + EntradasConsultar + "," + SalidasCrear + "," + SalidasConsultar + "," +
                    DescuentoVentasModificar + "," + PrecioVentasModificar +
                    ")";
                // The value returned by the data layer replaces Id, so the log entry and the
                // return value refer to the new row.
                Id = AccesoDatosGeneral.RegistroModificado(out Error, Instruccion, "usuarios");
            }
            else
            {
                // Uses the same password rule as Modificar: if vContrasena is empty, Contrasena is
                // set to itself. Compared with the INSERT, this statement also sets
                // DescuentoVentasModificar and PrecioVentasModificar, and the row is matched by
                // the escaped Id.
                Instruccion = "UPDATE Usuarios SET IdEmpresa = '" + IdEmpresa + "'," +
                    "Usuario = '" + Usuario + "'," +
                    "Nombre = '" + Nombre + "'," +
                    "Correo = '" + Correo + "'," +
                    "Contrasena = " + (vContrasena == "" ? "Contrasena" : "'" + vContrasena + "'") + "," +
                    "Calle = '" + Calle + "'," +
                    "NoExterior = '" + NoExterior + "'," +
                    "NoInterior = '" + NoInterior + "'," +
                    "Colonia = '" + Colonia + "'," +
                    "Localidad = '" + Localidad + "'," +
                    "Referencia = '" + Referencia + "'," +
                    "Municipio = '" + Municipio + "'," +
                    "Estado = '" + Estado + "'," +
                    "Pais = '" + Pais + "'," +
                    "CodigoPostal = '" + CodigoPostal + "'," +
                    "Telefono = '" + Telefono + "'," +
                    "ConfiguracionesConsultar = " + ConfiguracionesConsultar + "," +
                    "ConfiguracionesModificar = " + ConfiguracionesModificar + "," +
                    "ClientesCrear = " + ClientesCrear + "," +
                    "ClientesConsultar = " + ClientesConsultar + "," +
                    "ClientesModificar = " + ClientesModificar + "," +
                    "ClientesEliminar = " + ClientesEliminar + "," +
                    "ProveedoresCrear = " + ProveedoresCrear + "," +
                    "ProveedoresConsultar =" + ProveedoresConsultar + "," +
                    "ProveedoresModificar = " + ProveedoresModificar + "," +
                    "ProveedoresEliminar = " + ProveedoresEliminar + "," +

                    "ArticulosCrear = " + ArticulosCrear + "," +
                    "ArticulosConsultar = " + ArticulosConsultar + "," +
                    "ArticulosModificar = " + ArticulosModificar + "," +
                    "ArticulosEliminar = " + ArticulosEliminar + "," +
                    "PedidosCrear = " + PedidosCrear + "," +
                    "PedidosConsultar = " + PedidosConsultar + "," +
                    "PedidosModificar = " + PedidosModificar + "," +
                    "PedidosCancelar = " + PedidosCancelar + "," +
                    "CotizacionesCrear = " + CotizacionesCrear + "," +
                    "CotizacionesConsultar = " + CotizacionesConsultar + "," +
                    "CotizacionesModificar = " + CotizacionesModificar + "," +
                    "CotizacionesCancelar = " + CotizacionesCancelar + "," +
                    "VentasCrear = " + VentasCrear + "," +
                    "VentasConsultar = " + VentasConsultar + "," +
                    "VentasModificar =" + VentasModificar + "," +
                    "VentasCancelar = " + VentasCancelar + "," +
                    "FacturasCrear = " + FacturasCrear + "," +
                    "FacturasConsultar = " + FacturasConsultar + "," +
                    "FacturasCancelar = " + FacturasCancelar + "," +
                    "CreditosCrear = " + CreditosCrear + "," +
                    "CreditosConsultar = " + CreditosConsultar + "," +
                    "CreditosCancelar = " + CreditosCancelar + "," +
                    "DevolucionesCrear = " + DevolucionesCrear + "," +
                    "DevolucionesConsultar = " + DevolucionesConsultar + "," +
                    "DevolucionesCancelar = " + DevolucionesCancelar + "," +
                    "CobrosCrear = " + CobrosCrear + "," +
                    "CobrosConsultar = " + CobrosConsultar + "," +
                    "CobrosCancelar = " + CobrosCancelar + "," +
                    "ComprasCrear = " + ComprasCrear + "," +
                    "ComprasConsultar = " + ComprasConsultar + "," +
                    "ComprasModificar =" + ComprasModificar + "," +
                    "ComprasCancelar = " + ComprasCancelar + "," +
                    "RechazosCrear = " + RechazosCrear + "," +
                    "RechazosConsultar = " + RechazosConsultar + "," +
                    "RechazosCancelar = " + RechazosCancelar + "," +
                    "PagosCrear = " + PagosCrear + "," +
                    "PagosConsultar = " + PagosConsultar + "," +
                    "PagosCancelar = " + PagosCancelar + "," +
                    "ReportesConsultar = " + ReportesConsultar + "," +
                    "Activo = " + Activo + "," +
                    "UsuariosConsultar = " + UsuariosConsultar + "," +
                    "UsuariosModificar = " + UsuariosModificar + "," +
                    "UsuariosEliminar = " + UsuariosEliminar + "," +
                    "EmpresasModificar = " + EmpresasModificar + "," +
                    "EntradasCrear = " + EntradasCrear + "," +
                    "EntradasConsultar = " + EntradasConsultar + "," +
                    "SalidasCrear = " + SalidasCrear + "," +
                    "SalidasConsultar = " + SalidasConsultar + " , " +
                    "DescuentoVentasModificar= " + DescuentoVentasModificar + ", " +
                    "PrecioVentasModificar=" + PrecioVentasModificar +
                    " WHERE Id = '" + SqlTexto(Id) + "'";

                // Error receives the data layer's message, and Id keeps the caller's value.
                AccesoDatosGeneral.RegistroModificado(out Error, Instruccion, "usuarios");
            }
            // Logging happens whether or not the statement reported an error. A logging exception
            // replaces Error with its own message, but the Id is still returned.
            try
            {
                // The log receives the Id, the table name, the action label, the acting user and
                // the statement with all single quotes removed. This is the same text ConsultaSQL
                // would return.
                RActividades.Agregar(Id, "Usuarios", Accion, UsuarioCreacion, Instruccion.Replace("'", "")); 
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }           
            return Id;


        }

        /// <summary>
        /// Soft-deletes a user by changing Estado instead of removing the row. It first reads the
        /// row by Id, then finds the rows with the same user name whose Estado is 'Activo'. If
        /// exactly one such row exists, every row with that name is set to 'Inactivo'; after that,
        /// the row with this Id is set to 'Eliminado' and its audit fields are filled. Example:
        /// user "ana" has a single active row, Id 7; all "ana" rows become Inactivo and then row 7
        /// becomes Eliminado. If "ana" has two active rows, only the Id row changes.
        /// </summary>
        public void Eliminar(string Id , string CodigoEmpresa,string UsuarioCreacion)
        {
            clsAccesoDatosGeneral AccesoDatos = new clsAccesoDatosGeneral();
            string vError;
            // The current date is inserted as returned, without the formatoFecha formatting that
            // GuardarUsuario applies.
            string vFechaActual = Funcion.FechaActual();
            // Both lookups write into the same vError and neither result is checked. The user name
            // for the next query comes from the first row of this result.
            DataTable vRecibidos = Funcion.RegistroConsultado(out vError, "SELECT * FROM usuarios WHERE Id = '" + SqlTexto(Id) + "'", CodigoEmpresa);
            DataTable vActivos = Funcion.RegistroConsultado(out vError, "SELECT * FROM usuarios WHERE Usuario = '" + SqlTexto(vRecibidos.Rows[0]["Usuario"].ToString()) + "' AND Estado = 'Activo'", CodigoEmpresa);


            try
            {
                // The name-wide Inactivo update runs only when exactly one active row exists. It
                // has to run before the Eliminado update, which then overwrites the Id row; the
                // other order would leave that row Inactivo.
                if (vActivos.Rows.Count == 1)
                {
                    // The WHERE clause matches only on the user name, with no company filter, so
                    // rows with that name in every company are set to Inactivo.
                    Instruccion = "UPDATE Usuarios SET Estado = 'Inactivo' WHERE Usuario = '" + SqlTexto(vRecibidos.Rows[0]["Usuario"].ToString()) + "'";
                    // This step runs through clsAccesoDatosGeneral, while the Eliminado step below
                    // runs through the shared Funcion helper.
                    AccesoDatos.RegistroModificado(out vError, Instruccion, "usuarios");     
                }
                // The acting user is stored in UsuarioModificacion, and the row is matched by the
                // escaped Id.
                Instruccion = "UPDATE Usuarios SET Estado = 'Eliminado', UsuarioModificacion = '" + SqlTexto(UsuarioCreacion) + "', FechaModificacion = '" + vFechaActual + "' WHERE Id = '" + SqlTexto(Id) + "'";
                Funcion.RegistroModificado(Instruccion, "", "");
            }
            catch (Exception ex)
            {
                // Any exception is thrown again as a plain Exception carrying only the message.
                throw new Exception(ex.Message);
               
            }
            finally
            {
            }
        }

        /// <summary>
        /// Returns the statement most recently built on this instance with every single quote
        /// removed, which is the same form Guardar sends to the activity log. It must be called
        /// after a method that sets Instruccion; before that the field is null and Replace throws a
        /// NullReferenceException.
        /// </summary>
        public string ConsultaSQL()
        {
            return Instruccion.Replace("'", "");
        }
    }
}
