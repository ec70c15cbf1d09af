/*
 * Maintains several catalogs (currencies, routes, taxes, commissions, validation states and
 * promotions) by building SQL text through string concatenation and passing it to
 * Funcion.RegistroConsultado for reads or Funcion.RegistroModificado for writes. Each Insertar
 * method first looks up the catalog row with SeleccionarTipoCambio, then inserts when no Id was
 * given and no row exists, and otherwise updates. These methods return failures as an error string
 * rather than throwing them, while Listar rethrows. Eliminar hands off to
 * ReemplazarCodigoEliminado, which rewrites the code in dependent tables to a prefixed random
 * replacement and, for most catalogs, renames the catalog row and marks it Eliminado. Every method
 * writes the shared Instruccion field before running it, so concurrent calls on one instance would
 * overwrite each other's statement.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using System.Net.Mail;
using Ionic.Zip;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace DrasaLor.clsSelvenix
{
    public partial class clsCatalogos : System.Web.UI.Page
    {
        /// <summary>
        /// Holds the SQL text of the statement being built or run; each method overwrites it, so
        /// after a call it holds that call's last statement.
        /// </summary>
        string Instruccion;
       
        /// <summary>
        /// Builds SELECT Campos FROM [Tabla]Tabla, an optional WHERE Condicion and an ORDER BY,
        /// then adds TOP when Limite is positive. For example, Listar("Codigo,Nombre", "Rutas", "",
        /// 10) yields "SELECT TOP 10  Codigo,Nombre FROM [Tabla]Rutas ORDER BY Codigo DESC ".
        /// </summary>
        public DataTable Listar(string Campos, string Tabla, string Condicion, int Limite, string OrdenarPor = "Codigo", string TipoOrden = "DESC", string CodigoEmpresa = "")
        {
            string sError = "";

            // Campos, Tabla and Condicion go into the text unchanged, so callers must pass ready
            // SQL fragments; Condicion is given without the WHERE keyword.
            Instruccion = ("SELECT " + Campos + " FROM [Tabla]" + Tabla);

            // Only an empty string skips the filter, so a null Condicion still appends " WHERE "
            // with nothing after it.
            if (Condicion != "")
            {
                Instruccion = (Instruccion + (" WHERE " + Condicion));
            }

            // The ORDER BY is always present; the defaults sort by Codigo descending.
            Instruccion = (Instruccion + (" ORDER BY " + OrdenarPor + " " + TipoOrden + " "));

            if (Limite > 0)
            {
                // String.Replace changes every "SELECT" in the text, including one inside a
                // subquery in Condicion, so a subquery would also get TOP n.
                Instruccion = Instruccion.Replace("SELECT", ("SELECT TOP " + Limite + " "));
            }

            try
            {
                // The result table from the data layer is returned as it comes.
                return Funcion.RegistroConsultado(out sError, Instruccion, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                // Only the message survives: the new Exception carries neither the original
                // exception type nor its stack trace.
                throw new Exception(ex.Message);
            }
            finally
            {
            }

        }
        /// <summary>
        /// Inserts or updates a row of the Moneda table keyed by Codigo. An Id with an unknown
        /// Codigo still takes the UPDATE branch, which then matches no row. Success is signalled by
        /// an empty string.
        /// </summary>
        public string InsertarMonedas(out string Error, string Id, string Codigo, string TipoCambio, string FechaCreacion, string UsuarioCreacion, string FechaModificacion, string Estado, string CodigoEmpresa)
        {
            // A null result means either no row with this Codigo or a failed query; the two cases
            // are not told apart here.
            DataRow Dr = SeleccionarTipoCambio(out Error, Codigo, "Moneda");
            // Clears any lookup message so that the returned text reflects only the write that
            // follows.
            Error = "";
            // INSERT only when the caller passed no Id and no row with this Codigo exists; either
            // condition failing leads to an UPDATE by Codigo.
            if ((Id == null || Id == "") && Dr == null)
            {
                // FechaCreacion and UsuarioCreacion come from the caller, while FechaModificacion
                // is taken from Funcion.FechaActual() at insert time.
                Instruccion = "INSERT INTO [Tabla]Moneda (Codigo, TipoCambio, Estado, FechaCreacion, UsuarioCreacion, FechaModificacion) VALUES('" + Texto(Codigo) + "', '" + Texto(TipoCambio) + "', '" + Texto(Estado) + "' , '" + Texto(FechaCreacion) + "', '" + Texto(UsuarioCreacion) + "', '" + Funcion.FechaActual() + "')";
            }
            else
            {
                // The caller's UsuarioCreacion is recorded as UsuarioModificacion; Codigo is only
                // matched and never changed here.
                Instruccion = " UPDATE [Tabla]Moneda SET TipoCambio='" + Texto(TipoCambio) + "',Estado='" + Texto(Estado) + "',FechaModificacion=' ', UsuarioModificacion='" + Texto(UsuarioCreacion) + "' WHERE Codigo = '" + Texto(Codigo) + "'";
            }
            try
            {
                // Any exception from the write is turned into the returned message below rather
                // than propagating.
                Funcion.RegistroModificado(Instruccion, "", "");
            }
            catch (Exception ex)
            {
                // The same message is both the out Error and the return value.
                Error = ex.Message;
            }
            finally
            {
            }
            return Error;
        }
        /// <summary>
        /// Upserts a route by Codigo with the same rule as currencies: insert only when no Id is
        /// given and no row has the code. DiaVisita is stored in the DiasVisita column, and no
        /// audit columns are written.
        /// </summary>
        public string InsertarRutas(out string Error, string Id, string Codigo, string Nombre, string DiaVisita)
        {
            DataRow Dr = SeleccionarTipoCambio(out Error, Codigo, "Rutas");
            Error = "";
            if ((Id == null || Id == "") && Dr == null)
            {
                // The route insert fills only Codigo, Nombre and DiasVisita.
                Instruccion = "INSERT INTO [Tabla]Rutas (Codigo, Nombre, DiasVisita) VALUES('" + Texto(Codigo) + "', '" + Texto(Nombre) + "', '" + Texto(DiaVisita) + "')";
            }
            else
            {
                Instruccion = " UPDATE [Tabla]Rutas SET Nombre='" + Texto(Nombre) + "',DiasVisita='" + Texto(DiaVisita) + "' WHERE Codigo = '" + Texto(Codigo) + "'";
            }
            try
            {
                Funcion.RegistroModificado(Instruccion, "", "");
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }
            finally
            {
            }
            return Error;
        }
        /// <summary>
        /// Upserts a tax by Codigo, first translating the tax name in CodigoSAT to a code. The
        /// value of Orden is stored in the Ordencalculo column.
        /// </summary>
        public string Insertarimpuestos(out string Error, string Id, string Codigo, string NombreImpuesto, string TipoImpuesto, string Monto, string TipoAplicacion, string Orden, string Estado, string CodigoSAT, string UsuarioCreacion)
        {
            DataRow Dr = SeleccionarTipoCambio(out Error, Codigo, "Impuestos");
            Error = "";
            // The mapping is "IVA" to "002", "IEPS" to "003" and "ISR" to "001"; any other value,
            // for example "002" already, is stored unchanged.
            if (CodigoSAT == "IVA")
                CodigoSAT = "002";
            else if (CodigoSAT == "IEPS")
                CodigoSAT = "003";
            else if (CodigoSAT == "ISR")
                CodigoSAT = "001";
            if ((Id == null || Id == "") && Dr == null)
            {
                // Both creation and modification stamps are set from separate
                // Funcion.FechaActual() calls, and UsuarioCreacion fills both user columns.
                Instruccion = "INSERT INTO [Tabla]Impuestos (Codigo, NombreImpuesto, TipoImpuesto, Monto, TipoAplicacion, Estado, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion, Ordencalculo,CodigoSAT) VALUES('" + Texto(Codigo) + "', '" + Texto(NombreImpuesto) + "', '" + Texto(TipoImpuesto) + "', '" + Texto(Monto) + "', '" + Texto(TipoAplicacion) + "', '" + Texto(Estado) + "', '" + Funcion.FechaActual() + "', '" + Texto(UsuarioCreacion) + "', '" + Funcion.FechaActual() + "', '" + Texto(UsuarioCreacion) + "','" + Texto(Orden) + "','" + Texto(CodigoSAT) + "')";
            }
            else
            {
                // The update rewrites every descriptive column including the translated CodigoSAT,
                // and stamps the modification date and user.
                Instruccion = "UPDATE [Tabla]Impuestos SET NombreImpuesto='" + Texto(NombreImpuesto) + "',TipoImpuesto='" + Texto(TipoImpuesto) + "',Monto='" + Texto(Monto) + "',TipoAplicacion='" + Texto(TipoAplicacion) + "',Estado='" + Texto(Estado) + "', FechaModificacion='" + Funcion.FechaActual() + "',UsuarioModificacion='" + Texto(UsuarioCreacion) + "', OrdenCalculo='" + Texto(Orden) + "', CodigoSAT='" + Texto(CodigoSAT) + "' WHERE Codigo = '" + Texto(Codigo) + "'";
            }

            try
            {
                Funcion.RegistroModificado(Instruccion, "", "");
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }
            finally
            {
            }
            return Error;
        }
        /// <summary>
        /// Upserts a commission by Codigo using the Id and lookup rule shared by the other Insertar
        /// methods, writing creation and modification audit columns on insert.
        /// </summary>
        public string InsertarComisiones(out string Error, string Id, string Codigo, string Monto, string TipoAplicacion, string VentaRequerida, string TipoVenta, string Estado, string UsuarioCreacion)
        {
            DataRow Dr = SeleccionarTipoCambio(out Error, Codigo, "Comisiones");
            Error = "";
            if ((Id == null || Id == "") && Dr == null)
            {
                Instruccion = "INSERT INTO [Tabla]Comisiones (Codigo, Monto, TipoAplicacion, VentaRequerida, TipoVenta, Estado, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion) VALUES('" + Texto(Codigo) + "', '" + Texto(Monto) + "', '" + Texto(TipoAplicacion) + "', '" + Texto(VentaRequerida) + "', '" + Texto(TipoVenta) + "', '" + Texto(Estado) + "', '" + Funcion.FechaActual() + "', '" + Texto(UsuarioCreacion) + "', '" + Funcion.FechaActual() + "', '" + Texto(UsuarioCreacion) + "')";
            }
            else
            {
                Instruccion = "UPDATE [Tabla]Comisiones SET Monto='" + Texto(Monto) + "',TipoAplicacion='" + Texto(TipoAplicacion) + "',VentaRequerida='" + Texto(VentaRequerida) + "',TipoVenta='" + Texto(TipoVenta) + "',Estado='" + Texto(Estado) + "', FechaModificacion='" + Funcion.FechaActual() + "',UsuarioModificacion='" + Texto(UsuarioCreacion) + "' WHERE Codigo = '" + Texto(Codigo) + "'";
            }
            try
            {
                Funcion.RegistroModificado(Instruccion, "", "");
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }
            finally
            {
            }
            return Error;
        }
        /// <summary>
        /// Upserts a validation state in configuracionesvalidacion keyed by Id rather than Codigo.
        /// Insertion happens whenever the lookup by Id returns no row, with no separate Id check.
        /// </summary>
        public string InsertarEstados(out string Error, string Id, string Documento, string Validacion, string ValidacionRequerida, string AfectaInventario, string Orden)
        {
            // The fourth argument switches the lookup column from Codigo to Id.
            DataRow Dr = SeleccionarTipoCambio(out Error, Id, "configuracionesvalidacion", "Id");
            Error = "";
            if (Dr == null)
            {
                Instruccion = "INSERT INTO [Tabla]configuracionesvalidacion (Documento, Validacion, ValidacionRequerida, AfectaInventario, Orden) VALUES('" + Texto(Documento) + "', '" + Texto(Validacion) + "', '" + Texto(ValidacionRequerida) + "', '" + Texto(AfectaInventario) + "', '" + Texto(Orden) + "')";
            }
            else
            {
                // A changed Validacion name is first propagated through ReemplazarCodigoEliminado
                // with Accion "Actualizar", which rewrites the old name in documento and
                // validaciones tables suffixed with Documento and in configuracionesvalidacion,
                // before this row's own UPDATE runs.
                if (Dr["Validacion"].ToString() != Validacion)
                    ReemplazarCodigoEliminado(Dr["Validacion"].ToString(), "NombreValidacion", "Estados", Validacion, "Actualizar", Documento);
                // The row is matched by Id, so Documento and Orden can also change here.
                Instruccion = "UPDATE [Tabla]configuracionesvalidacion SET Documento='" + Texto(Documento) + "',Validacion='" + Texto(Validacion) + "',ValidacionRequerida='" + Texto(ValidacionRequerida) + "',AfectaInventario='" + Texto(AfectaInventario) + "',Orden='" + Texto(Orden) + "' WHERE Id = '" + Texto(Id) + "'";
            }

            try
            {
                Funcion.RegistroModificado(Instruccion, "", "");
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }
            finally
            {
            }
            return Error;
        }
        /// <summary>
        /// Upserts a promotion by Codigo after normalising inputs: Prioridad defaults to "6" and
        /// both validity dates are reformatted with the configured FormatoFecha. Numeric arguments
        /// are written into the SQL without quotes.
        /// </summary>
        public string InsertarPromocion(out string Error, string Id, string Codigo, string TipoPromocion, decimal MontoOtorgado, string TipoAplicacion, decimal VentaRequerida, string FormaVenta, string TipoVenta, int Acumulable, string Prioridad, string AplicaPara, string Vigencia, string InicioVigencia, string FinVigencia, string DiaSemana, int DiaMes, string Estado, string FechaCreacion, string UsuarioCreacion, string FechaModificacion, string UsuarioModificacion)
        {
            // Prioridad is written unquoted, so it must be numeric text; null is replaced with 6.
            if (Prioridad == null)
                Prioridad = "6";
            // Date conversion happens before the try block, so text that Convert.ToDateTime cannot
            // parse throws a FormatException to the caller instead of being returned as Error. A
            // null date stays null.
            string sFormatoFecha = Funcion.DatoConfiguracion("FormatoFecha");
            if (InicioVigencia != null)
                InicioVigencia = Convert.ToDateTime(InicioVigencia).ToString(sFormatoFecha);
            if (FinVigencia != null)
                FinVigencia = Convert.ToDateTime(FinVigencia).ToString(sFormatoFecha);
            DataRow Dr = SeleccionarTipoCambio(out Error, Codigo, "Promociones");
            Error = "";
            if ((Id == null || Id == "") && Dr == null)
            {
                // MontoOtorgado, VentaRequerida, Acumulable, Prioridad and DiaMes go in without
                // quotes, using their ToString text, which follows the thread culture's decimal
                // separator for decimals.
                Instruccion = "INSERT INTO [Tabla]Promociones (Codigo, TipoPromocion, MontoOtorgado, TipoAplicacion, VentaRequerida, FormaVenta, TipoVenta, Acumulable, Prioridad, AplicaPara, Vigencia, InicioVigencia, FinVigencia, DiaSemana, DiaMes, Estado, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion) VALUES('" + Texto(Codigo) + "', '" + Texto(TipoPromocion) + "', " + MontoOtorgado + ", '" + Texto(TipoAplicacion) + "', " + VentaRequerida + ", '" + Texto(FormaVenta) + "', '" + Texto(TipoVenta) + "', " + Acumulable + ", " + Prioridad + ", '" + Texto(AplicaPara) + "', '" + Texto(Vigencia) + "', '" + Texto(InicioVigencia) + "', '" + Texto(FinVigencia) + "', '" + Texto(DiaSemana) + "', " + DiaMes + ", '" + Texto(Estado) + "', '" + Funcion.FechaActual() + "', '" + Texto(UsuarioCreacion) + "', '" + Funcion.FechaActual() + "', '" + Texto(UsuarioCreacion) + "')";
            }
            else
            {
                // Here DiaMes is quoted, unlike in the INSERT, and UsuarioCreacion again fills
                // UsuarioModificacion.
                Instruccion = " UPDATE [Tabla]Promociones SET TipoPromocion='" + Texto(TipoPromocion) + "',MontoOtorgado=" + MontoOtorgado + ",TipoAplicacion='" + Texto(TipoAplicacion) + "',VentaRequerida=" + VentaRequerida + ",FormaVenta='" + Texto(FormaVenta) + "',TipoVenta='" + Texto(TipoVenta) + "',Acumulable=" + Acumulable + ",Prioridad=" + Prioridad + ",AplicaPara='" + Texto(AplicaPara) + "',Vigencia='" + Texto(Vigencia) + "',InicioVigencia='" + Texto(InicioVigencia) + "',FinVigencia='" + Texto(FinVigencia) + "',DiaSemana='" + Texto(DiaSemana) + "',DiaMes='" + DiaMes + "',Estado='" + Texto(Estado) + "',FechaModificacion='" + Funcion.FechaActual() + "',UsuarioModificacion='" + Texto(UsuarioCreacion) + "' WHERE Codigo = '" + Texto(Codigo) + "'";
            }

            try
            {
                Funcion.RegistroModificado(Instruccion, "", "");
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }
            finally
            {
            }
            return Error;
        }
        /// <summary>
        /// Returns the first row of SELECT * FROM [Tabla]formulario WHERE Llave='Codigo', and is
        /// used by the Insertar methods and by Eliminar to look up a row.
        /// </summary>
        public DataRow SeleccionarTipoCambio(out string Error, string Codigo, string formulario, string Llave = "Codigo", string CodigoEmpresa = "")
        {
            Instruccion = "SELECT * FROM [Tabla]" + formulario + " WHERE " + Llave + "='" + Texto(Codigo) + "'";
            try
            {
                // Error is passed on as the out argument, so the data layer's message replaces
                // this empty value.
                Error = "";
                // With no matching row, Rows[0] throws, and the catch turns that into a null
                // return carrying the exception message.
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Works like SeleccionarTipoCambio but lets the caller choose columns and add text. The
        /// key filter is added only when both Llave and Codigo are non-empty.
        /// </summary>
        public DataRow Seleccionar(out string Error, string Codigo, string Tabla, string Llave = "Codigo", string Campos = "*", string Condicion = "", string CodigoEmpresa = "")
        {
            Instruccion = "SELECT " + Campos + " FROM [Tabla]" + Tabla;
            if (Llave != "" && Codigo != "") Instruccion += " WHERE " + Llave + "='" + Texto(Codigo) + "' ";
            // Condicion is appended with no space or keyword, so it must begin with its own " AND
            // ..." after a key filter, or " WHERE ..." without one.
            if (Condicion != "") Instruccion += Condicion;
            try
            {
                Error = "";
                // Only the first row is returned; an empty result or a failure gives null, with
                // the message in Error.
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Returns the whole result table instead of one row, and returns null on failure.
        /// </summary>
        public DataTable ListarDatos(out string Error, string Codigo, string Tabla, string Llave = "Codigo", string Campos = "*", string Condicion = "", string CodigoEmpresa = "")
        {
            // Table names containing "Empresas" are used as given, without the [Tabla] prefix.
            if (!Tabla.Contains("Empresas"))
                Tabla = "[Tabla]" + Tabla;
            Instruccion = "SELECT " + Campos + " FROM " + Tabla;
            // Codigo goes inside IN ('...') without passing through Texto, so several codes can be
            // matched by passing "A','B", which yields IN ('A','B').
            if (Llave != "" && Codigo != "") Instruccion += " WHERE " + Llave + " IN ('" + Codigo + "')";
            if (Condicion != "") Instruccion += Condicion;
            try
            {
                Error = "";
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return null;
            }

        }
        /// <summary>
        /// Re-points every reference to Codigo in the dependent tables of the catalog named by
        /// Tabla. With Accion "Eliminar", the replacement is generated and the catalog row itself
        /// is renamed; with any other Accion, the caller's CodigoRemplazo is used and the catalog
        /// row is left alone. An unrecognised Tabla does nothing. Exceptions are not caught here.
        /// </summary>
        public void ReemplazarCodigoEliminado(string Codigo, string CampoReferencia, string Tabla, string CodigoRemplazo = "", string Accion = "Eliminar", string Documento = "", string CodigoEmpresa = "", string UsuarioCreacion = "")
        {
            clsFolios Folio = new clsFolios();
            if (Accion == "Eliminar")
            {
                string CadenaAleatoria = "";
                Folio.CodigoAleatorio(out CadenaAleatoria, 2, CodigoEmpresa);
                // For example, if CodigoAleatorio returned "K7" for Codigo "USD", the replacement
                // would be "x_xK7USD".
                CodigoRemplazo = "x_x" + CadenaAleatoria + Codigo;
            }
            // Both codes pass through Texto once, after the prefix is built, and every statement
            // below uses these values.
            Codigo = Texto(Codigo);
            CodigoRemplazo = Texto(CodigoRemplazo);
            // Each Tabla value selects its own fixed list of dependent tables.
            if (Tabla == "Monedas")
            {
                // The statements run one by one in this order; an exception from any of them skips
                // the rest and reaches the caller.
                Instruccion = "UPDATE [Tabla]articulos SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]clientesdireccion SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]proveedoresdireccion SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]cobros SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]pagos SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]cortemontos SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentocotizacion SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentoventa SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentodevolucion SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentosalida SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentofacturacliente SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentocreditocliente SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentorequisicion SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentocompra SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentorechazo SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentoentrada SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentofacturaproveedor SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentocreditoproveedor SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");
                // The catalog row is renamed last, after the references, and only for deletion;
                // the Moneda table is keyed by Codigo whatever CampoReferencia is.
                if (Accion == "Eliminar")
                {
                    Instruccion = "UPDATE [Tabla]Moneda SET Codigo = '" + CodigoRemplazo + "', Estado = 'Eliminado' WHERE Codigo = '" + Codigo + "'";
                    Funcion.RegistroModificado(Instruccion, "", "");
                }
            }
            else if (Tabla == "Rutas")
            {
                // Routes are referenced only from the client and supplier address tables.
                Instruccion = "UPDATE [Tabla]clientesdireccion SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]proveedoresdireccion SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                if (Accion == "Eliminar")
                {
                    // The route row gets the replacement code and is marked Eliminado.
                    Instruccion = "UPDATE [Tabla]rutas SET Codigo = '" + CodigoRemplazo + "',Estado = 'Eliminado' WHERE Codigo = '" + Codigo + "'";
                    Funcion.RegistroModificado(Instruccion, "", "");
                }
            }
            else if (Tabla == "Promociones")
            {
                // Promotions are referenced from the article and client promotion tables and from
                // every document table.
                Instruccion = "UPDATE [Tabla]articulospromociones SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]clientespromociones SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentocotizacion SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentoventa SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentodevolucion SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentosalida SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentofacturacliente SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentocreditocliente SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentorequisicion  SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentocompra SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentorechazo SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentoentrada  SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentofacturaproveedor SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]documentocreditoproveedor SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");
                if (Accion == "Eliminar")
                {
                    // The promotion row is renamed and marked Eliminado, matching by Codigo.
                    Instruccion = "UPDATE [Tabla]Promociones SET Codigo = '" + CodigoRemplazo + "',Estado = 'Eliminado' WHERE Codigo = '" + Codigo + "'";
                    Funcion.RegistroModificado(Instruccion, "", "");
                }

            }
            else if (Tabla == "Impuestos")
            {
                // Taxes are referenced from one tax detail table per document type, plus articles
                // and maintenance.
                Instruccion = "UPDATE [Tabla]impuestoscotizacion SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]impuestosventa SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]impuestosdevolucion SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]impuestossalida SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]impuestosfacturacliente SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]impuestoscreditocliente SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]impuestosrequisicion SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]impuestoscompra SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]impuestosrechazo SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]impuestosentrada SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]impuestosfacturaproveedor SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]impuestoscreditoproveedor SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]articulosimpuestos SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]impuestosmantenimiento SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                // The impuestos catalog is rewritten through CampoReferencia for any Accion, and
                // its Estado column is not set.
                Instruccion = "UPDATE [Tabla]impuestos SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

            }
            else if (Tabla == "Comisiones")
            {
                // Only article commissions reference a commission code.
                Instruccion = "UPDATE [Tabla]articuloscomisiones SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                Funcion.RegistroModificado(Instruccion, "", "");
                if (Accion == "Eliminar")
                {
                    // Deletion renames the commission through CampoReferencia and leaves Estado
                    // unchanged.
                    Instruccion = "UPDATE [Tabla]comisiones SET " + CampoReferencia + " = '" + CodigoRemplazo + "' WHERE " + CampoReferencia + " = '" + Codigo + "'";
                    Funcion.RegistroModificado(Instruccion, "", "");
                }
            }
            else if (Tabla == "Estados" || Tabla == "configuracionesvalidacion")
            {

                // The rename uses REPLACE with LIKE '%Codigo%', so it also changes longer names
                // that contain the code; for example, renaming "Pago" to "Cobro" turns
                // "PagoParcial" into "CobroParcial". The table name is "documento" followed by
                // Documento.
                Instruccion = "UPDATE [Tabla]documento" + Documento + " SET " + CampoReferencia + " = REPLACE(" + CampoReferencia + ",'" + Codigo + "','" + CodigoRemplazo + "') WHERE " + CampoReferencia + " LIKE '%" + Codigo + "%'";
                Funcion.RegistroModificado(Instruccion, "", "");

                // The same substring rename is applied to the validaciones table suffixed with
                // Documento.
                Instruccion = "UPDATE [Tabla]validaciones" + Documento + " SET " + CampoReferencia + " = REPLACE(" + CampoReferencia + ",'" + Codigo + "','" + CodigoRemplazo + "') WHERE " + CampoReferencia + " LIKE '%" + Codigo + "%'";
                Funcion.RegistroModificado(Instruccion, "", "");

                if (Accion == "Eliminar")
                {
                    // Deletion matches the configuration row by Codigo, renames it, marks it
                    // Eliminado and records the user and date.
                    Instruccion = "UPDATE [Tabla]configuracionesvalidacion SET Codigo= '" + CodigoRemplazo + "', Estado = 'Eliminado', UsuarioModificacion ='" + UsuarioCreacion + "', FechaModificacion ='" + Funcion.FechaActual() + "' WHERE Codigo= '" + Codigo + "'";
                    Funcion.RegistroModificado(Instruccion, "", "");
                }
                else
                    Instruccion = "UPDATE [Tabla]configuracionesvalidacion SET Validacion= '" + CodigoRemplazo + "', UsuarioModificacion ='" + UsuarioCreacion + "', FechaModificacion ='" + Funcion.FechaActual() + "' WHERE Validacion= '" + Codigo + "' AND Documento = '" + Documento + "' ";
                // Runs the statement chosen just above; in the rename case this is the UPDATE
                // matching by Validacion within the given Documento.
                Funcion.RegistroModificado(Instruccion, "", "");
            }

        }
        /// <summary>
        /// Deletes by delegating to ReemplazarCodigoEliminado with Accion "Eliminar" and an empty
        /// replacement, so a replacement code is generated. Tabla names both the lookup table and
        /// the branch chosen there, and Llave applies only to the lookup.
        /// </summary>
        public string Eliminar(out string Error, string Codigo, string Tabla, string CampoReferencia, string Documento, string Llave = "Codigo")
        {
            DataRow Dr = SeleccionarTipoCambio(out Error, Codigo, Tabla, Llave);
            // Any message from the lookup is cleared, so only a failure during replacement is
            // reported.
            Error = "";
            try
            {
                // CodigoEmpresa and UsuarioCreacion keep their empty defaults, so for validation
                // states the deletion stamps an empty modifying user.
                ReemplazarCodigoEliminado(Codigo, CampoReferencia, Tabla, "", "Eliminar", Documento);
            }
            catch (Exception ex)
            {
                // Any exception from the replacement statements becomes the returned message.
                Error = ex.Message;
            }
            return Error;
        }

    }

}
