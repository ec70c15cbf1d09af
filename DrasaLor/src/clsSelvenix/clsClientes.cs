/*
 * Builds SQL text for the customer table and its address table, runs it through the data-access
 * helper, and returns codes, ids, rows or tables to the caller. The save methods choose between
 * INSERT and UPDATE by whether an identifier argument is empty, and three of them first pass
 * through ComprobarDatos, which checks required fields and duplicates. Every method writes its
 * statement into the shared Instruccion field before running it. ClienteEliminar does not delete
 * rows: it renames references with an "x_x" prefix and sets Estado to 'Eliminado', and the listing
 * joins filter out addresses whose Sucursal matches that marker. Save methods report failures
 * through an out string, while the listing and delete methods rethrow them.
 */
using System;
using System.Data;
using System.Web.UI;
using Ionic.Zip;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Each instance creates its own data, folio and activity-log helpers, and all methods share
    /// the Instruccion field for the SQL they build, so a later call on the same instance replaces
    /// the statement of an earlier one.
    /// </summary>
    public class clsClientes : System.Web.UI.Page
    {
        /// <summary>
        /// Data-access helper behind every query here: it reads configuration values and the
        /// current date, returns single values (DatoTablas), runs statements (RegistroModificado)
        /// and returns result tables (RegistroConsultado).
        /// </summary>
        private clsAccesoDatos Funcion = new clsAccesoDatos();
        /// <summary>
        /// Supplies the next consecutive customer code in GuardarCliente; ActualizarCliente
        /// declares a local of the same name that hides this field.
        /// </summary>
        private clsFolios Folio = new clsFolios();
        /// <summary>
        /// Activity log written only by Guardar, after its statement has run.
        /// </summary>
        private clsRegistroActividades RActividades = new clsRegistroActividades();
        /// <summary>
        /// Holds the SQL text of the most recent call; each method overwrites it before executing,
        /// so its content only matters within a single call.
        /// </summary>
        private string Instruccion;

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' literal; for example it's
        /// becomes it''s. Null is returned unchanged, and concatenation then turns it into empty
        /// text inside the quotes.
        /// </summary>
        private static string EscaparSql(string Valor)
        {
            return Valor == null ? Valor : Valor.Replace("'", "''");
        }

        #region FUNCIONES PARA SISTEMA SELVENIX

        /// <summary>
        /// Inserts a customer when VarCodigo is empty and otherwise updates the row whose Codigo
        /// equals VarCodigo, which lets an update rename the code itself. It returns the code that
        /// was written (Referencia); failures while running the statement come back in Error, not
        /// as exceptions.
        /// </summary>
        public string GuardarCliente( out string Error, string Codigo
            , string CodigoAleatorio, string NombreEmpresa, string Telefono
            , string Celular, string Correo, string PrecioPreferente
            , string ListaPreferente, string CondicionPago, int DiasCredito
            , decimal LimiteCredito, int NotificarActividad, int NotificarFinanzas
            ,string Adicional1, string Adicional2, string Adicional3, string Adicional4
            , string Adicional5, string Estado, string FechaCreacion, string UsuarioCreacion
            , string FechaModificacion, string UsuarioModificacion, string VarCodigo = "", string CodigoEmpresa = "")
        {
            Error = "";
            // Date format read from configuration; both dates are rendered with it so the text
            // matches what the database expects.
            string FormatoFecha = Funcion.DatoConfiguracion("formatoFecha", "", "", "");
            // The current date from the helper replaces whatever dates the caller passed, and
            // creation and modification dates share that value.
            FechaModificacion = Funcion.FechaActual();
            FechaCreacion = FechaModificacion;
            string Referencia = "";
            Referencia = Codigo;

            // Agregar el registro.
            if (VarCodigo == "" || VarCodigo == null)
            {
                // Obtener el Consecutivo Actual de Clientes.
                if (Codigo == "" || Codigo == null)
                    Codigo = Folio.ConsecutivoFolio("clientes", "Codigo", "", "", "", "");

                // Comprobar que no exista un Codigo igual.
                string CodigoActual = Funcion.DatoTablas("SELECT Codigo FROM [Tabla]clientes WHERE Codigo='" + EscaparSql(Codigo) + "'", CodigoEmpresa);
                // DatoTablas returns empty text when no row matches. A non-empty result means the
                // code is already taken, so a new consecutive folio is drawn in its place.
                if (CodigoActual != "")
                    Codigo = Folio.ConsecutivoFolio("clientes", "Codigo", "", "", "", "");

                // Keeps the return value in step with a code that was generated or replaced above.
                Referencia = Codigo;

                // Column and value lists match by position: 23 columns, 23 values. Estado is
                // always written as 'Activo' here. The numeric arguments are quoted as text, and
                // LimiteCredito is rendered with the current culture's decimal format.
                // Convert.ToDateTime runs while this string is built, outside the try, so an
                // unparseable date throws to the caller instead of landing in Error.
                Instruccion = "INSERT INTO [Tabla]clientes (Codigo,CodigoAleatorio,NombreEmpresa,Telefono,Celular,Correo,PrecioPreferente,ListaPreferente,MetodoDePago,DiasCredito,"
                    + "LimiteCredito,NotificarActividad,NotificarFinanzas,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,Estado,FechaCreacion,UsuarioCreacion,FechaModificacion,UsuarioModificacion)"
                    + "VALUES ('" + EscaparSql(Codigo) + "','" + EscaparSql(CodigoAleatorio) + "','" + EscaparSql(NombreEmpresa) + "','" + EscaparSql(Telefono) + "','" + EscaparSql(Celular) + "','" + EscaparSql(Correo) + "','" + EscaparSql(PrecioPreferente) + "','" + EscaparSql(ListaPreferente) + "','"
                    + EscaparSql(CondicionPago) + "','" + DiasCredito + "','" + LimiteCredito + "','" + NotificarActividad + "','" + NotificarFinanzas + "','"
                    + EscaparSql(Adicional1) + "','" + EscaparSql(Adicional2) + "','" + EscaparSql(Adicional3) + "','" + EscaparSql(Adicional4) + "','" + EscaparSql(Adicional5) + "','Activo','" + Convert.ToDateTime(FechaCreacion).ToString(FormatoFecha) + "','" 
                    + EscaparSql(UsuarioCreacion) + "','" + Convert.ToDateTime(FechaModificacion).ToString(FormatoFecha) + "','" + EscaparSql(UsuarioCreacion) + "')";
            }
            //Modificar el Registro.
            else
            {
                 // The WHERE uses VarCodigo, the code the row has now, while SET writes the new
                 // Codigo. Creation date and creation user are left untouched; Estado comes from
                 // the argument.
                 Instruccion = " UPDATE [Tabla]clientes SET Codigo='" + EscaparSql(Codigo) + "',CodigoAleatorio='" + EscaparSql(CodigoAleatorio) + "',NombreEmpresa='" + EscaparSql(NombreEmpresa) + "',Telefono='" + EscaparSql(Telefono)
                    + "', Celular='" + EscaparSql(Celular) + "',Correo='" + EscaparSql(Correo) + "',PrecioPreferente='" + EscaparSql(PrecioPreferente) + "',ListaPreferente='" + EscaparSql(ListaPreferente) + "',MetodoDePago='" + EscaparSql(CondicionPago)
                    + "',DiasCredito='" + DiasCredito + "',LimiteCredito='" + LimiteCredito + "',NotificarActividad='" + NotificarActividad + "',NotificarFinanzas='" + NotificarFinanzas
                    + "',Adicional1='" + EscaparSql(Adicional1) + "',Adicional2='" + EscaparSql(Adicional2) + "',Adicional3='" + EscaparSql(Adicional3) + "',Adicional4='" + EscaparSql(Adicional4) + "',Adicional5='" + EscaparSql(Adicional5)
                    + "',Estado='" + EscaparSql(Estado) + "',FechaModificacion='" + Convert.ToDateTime(FechaModificacion).ToString(FormatoFecha) + "',UsuarioModificacion='" + EscaparSql(UsuarioCreacion) + "' WHERE Codigo = '" + EscaparSql(VarCodigo) + "'";
            }

            // Only the execution and the follow-up lookup are guarded; an exception becomes Error
            // and Referencia is still returned.
            try
            {
                // Runs the statement built above, the INSERT or the UPDATE.
                Funcion.RegistroModificado(Instruccion, "clientes");

                // Obtener el ultimo consecutivo.
                if (Codigo == "" || Codigo == null)
                    Referencia = Funcion.DatoTablas("SELECT TOP 1 Codigo FROM [Tabla]clientes ORDER BY Codigo DESC", CodigoEmpresa);
            }
            catch (Exception ex) { Error = ex.Message; }

            // Callers should check Error before trusting this code, because it is returned even
            // when the statement failed.
            return Referencia;
        }

        /// <summary>
        /// Inserts an address when Id is 0 and otherwise updates the address with that numeric Id.
        /// RegistroFiscal is stored in NumRegIdTrib and UsoCfdi in UsoCFDI. The UPDATE branch keeps
        /// the creation columns and sets only the modification user and date. The method returns
        /// the error text, which is empty on success.
        /// </summary>
        public string GuardarDireccion(out string Error, int Id, string Sucursal, string CodigoCliente,
            string Rfc, string RazonSocial, string Calle, string NoExterior, string NoInterior,
            string Colonia, string Localidad, string Referencia, string Municipio, string EntidadFederativa,
            string Pais, string CodigoPostal, string Telefono, string Celular, string Correo, string CodigoVendedor, string CodigoRuta,
            string DiaVisita, string FormaPago, string NumCtaPago, string CodigoMoneda,string CuentaContable,
            string FechaCreacion, string UsuarioCreacion, string FechaModificacion, string UsuarioModificacion, string RegistroFiscal, string UsoCfdi, string CodigoBanco) {
            // As in GuardarCliente, both dates are replaced by the helper's current date before
            // formatting.
            FechaModificacion = Funcion.FechaActual();
            FechaCreacion = FechaModificacion;
            //Obtener el formato de fecha.
            string FormatoFecha = Funcion.DatoConfiguracion("formatoFecha", "", "", "");
            Error = "";

            // Agregar la direccion.
            if (Id == 0)
            {
                // The 31 columns and 31 values are matched by position, so a new column needs its
                // value added at the same place. UsuarioCreacion fills both user columns.
                Instruccion = "INSERT INTO [Tabla]clientesdireccion (Sucursal,CodigoCliente,Rfc,RazonSocial,Calle,NoExterior,NoInterior"
                        + ",Colonia,Localidad, Referencia,Municipio,EntidadFederativa,Pais,CodigoPostal,Telefono,Celular,Correo,CodigoVendedor,CodigoRuta,DiaVisita,"
                        + "FormaPago,NumCtaPago,CodigoMoneda,CuentaContable,FechaCreacion,UsuarioCreacion,FechaModificacion,UsuarioModificacion, NumRegIdTrib, UsoCFDI, CodigoBanco )"
                        + "VALUES('" + EscaparSql(Sucursal) + "','" + EscaparSql(CodigoCliente) + "','" + EscaparSql(Rfc) + "','" + EscaparSql(RazonSocial) + "','" + EscaparSql(Calle) + "','" + EscaparSql(NoExterior) + "','" + EscaparSql(NoInterior) + "','"
                        + EscaparSql(Colonia) + "','" + EscaparSql(Localidad) + "','" + EscaparSql(Referencia) + "','" + EscaparSql(Municipio) + "','" + EscaparSql(EntidadFederativa) + "','"+EscaparSql(Pais)+"','" + EscaparSql(CodigoPostal) + "','" + EscaparSql(Telefono) + "','" + EscaparSql(Celular) + "','"
                        + EscaparSql(Correo) + "','" + EscaparSql(CodigoVendedor) + "','" + EscaparSql(CodigoRuta) + "','" + EscaparSql(DiaVisita) + "','" + EscaparSql(FormaPago) + "','" + EscaparSql(NumCtaPago) + "','" + EscaparSql(CodigoMoneda) + "','"
                        + EscaparSql(CuentaContable) + "','" + Convert.ToDateTime(FechaCreacion).ToString(FormatoFecha) + "','" + EscaparSql(UsuarioCreacion) + "','" + Convert.ToDateTime(FechaModificacion).ToString(FormatoFecha) + "','" 
                        + EscaparSql(UsuarioCreacion) + "','" + EscaparSql(RegistroFiscal) + "','" + EscaparSql(UsoCfdi) + "','" + EscaparSql(CodigoBanco) + "')";
            }
            // Modificar la direccion.
            else
                Instruccion = " UPDATE [Tabla]clientesdireccion SET Sucursal='" + EscaparSql(Sucursal) + "',CodigoCliente='" + EscaparSql(CodigoCliente)
                        + "',Rfc='" + EscaparSql(Rfc) + "',RazonSocial='" + EscaparSql(RazonSocial) + "',Calle='" + EscaparSql(Calle) + "',NoExterior='" + EscaparSql(NoExterior) + "',NoInterior='" + EscaparSql(NoInterior)
                        + "',Colonia='" + EscaparSql(Colonia) + "',Localidad='" + EscaparSql(Localidad) + "',Referencia='" + EscaparSql(Referencia) + "',Municipio='" + EscaparSql(Municipio)
                        + "',EntidadFederativa='" + EscaparSql(EntidadFederativa) + "',Pais='" + EscaparSql(Pais) + "',CodigoPostal='" + EscaparSql(CodigoPostal) + "',Telefono='" + EscaparSql(Telefono) + "',Celular='" + EscaparSql(Celular)
                        + "',Correo='" + EscaparSql(Correo) + "',CodigoVendedor='" + EscaparSql(CodigoVendedor) + "',CodigoRuta='" + EscaparSql(CodigoRuta) + "',DiaVisita='" + EscaparSql(DiaVisita) + "',FormaPago='" + EscaparSql(FormaPago)
                        + "',NumCtaPago='" + EscaparSql(NumCtaPago) + "',CodigoMoneda='" + EscaparSql(CodigoMoneda) + "',CuentaContable='" +EscaparSql(CuentaContable) + "',UsuarioModificacion='" + EscaparSql(UsuarioCreacion) + "',FechaModificacion='" + Convert.ToDateTime(FechaModificacion).ToString(FormatoFecha) + "'"
                        + ", NumRegIdTrib='" + EscaparSql(RegistroFiscal) + "', UsoCFDI='" + EscaparSql(UsoCfdi) + "', CodigoBanco='" + EscaparSql(CodigoBanco) + "'"
                        + " WHERE Id = "+Id+"";
            
            // Exceptions from the INSERT or the UPDATE become the returned Error text. Because Id
            // is an int, the UPDATE places it unquoted in the WHERE.
            try { Funcion.RegistroModificado(Instruccion, "clientesdireccion"); }
            catch (Exception ex) { Error = ex.Message; }

            // An empty string means the statement ran without an exception.
            return Error;
        }

        /// <summary>
        /// Condicion must be a complete SQL predicate without the WHERE keyword, and
        /// OrdenarPor/TipoOrden are placed as given after ORDER BY. A Limite of 0 or less returns
        /// every matching address.
        /// </summary>
        public DataTable ListarDirecciones(string Condicion, int Limite,string OrdenarPor = "Id", string TipoOrden = "DESC", string CodigoEmpresa = "")
        {
            string Error = "";
            Instruccion = "SELECT * " 
                 + " FROM [Tabla]clientesdireccion";

            // Agregar las condiciones a la consulta.
            if (Condicion != "")
            {
                // An empty Condicion skips the WHERE, so every address row is read.
                Instruccion = Instruccion + " WHERE " + Condicion;
            }

            // Ordenar y Limitar la consulta.
            Instruccion = Instruccion + " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";
            if (Limite > 0)// Colocar el limite de consulta.
            {
                // string.Replace changes every occurrence in the finished text, so a SELECT inside
                // Condicion would also get the TOP clause. With Limite 20 the query starts "SELECT
                // TOP 20  * ".
                Instruccion = Instruccion.Replace("SELECT", "SELECT TOP " + Limite + " ");
            }

            // The helper's out Error is not passed back. An exception is rethrown as a plain
            // Exception carrying only the message.
            try { return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa); }
            catch (Exception ex) { throw new Exception(ex.Message); }
            finally { }
        }


        /// <summary>
        /// Validation chain: before each check Error is preset to that check's message, and the
        /// method returns as soon as the check fails, so the first failing rule decides the
        /// message. Reaching the end clears Error, which callers treat as valid.
        /// </summary>
        protected void ComprobarDatos(out string Error, string Id, string Codigo, string NombreEmpresa, string Rfc, string RazonSocial, string Pais, string Accion, string CodigoEmpresa)
        {
            // Required fields are compared only with empty text; a null value does not count as
            // missing here.
            Error = "Los campos marcados con * son obligatorios.";
            if (NombreEmpresa == "" || RazonSocial=="" || Pais == "")
                return;

            Error = "El campo RFC es incorrecto.";
            // RFCs longer than 13 characters are rejected, and shorter ones pass without any
            // format check. A null Rfc throws on Length before any duplicate lookup.
            if (Rfc.Length > 13)
                return;

            string Existe = "";
            // On add, three separate lookups reject a duplicate code, RFC or business name, in
            // that order. Any non-empty result counts as a match.
            if (Accion == "Agregar")
            {
                Existe = Funcion.DatoTablas("SELECT Codigo FROM [Tabla]clientes WHERE Codigo ='" + EscaparSql(Codigo) + "' ", CodigoEmpresa);
                Error = "Ya existe un cliente registrado con ese Código.";
                if (Existe != "")
                    return;

                // An empty Rfc is compared like any other value, so it matches an existing
                // customer whose Rfc is also empty.
                string RfcExiste = Funcion.DatoTablas("SELECT TOP 1 Rfc FROM [Tabla]clientes WHERE Rfc = '" + EscaparSql(Rfc) + "'", CodigoEmpresa);
                Error = "Ya existe un cliente registrado con ese RFC";
                if (RfcExiste != "")
                    return;

                string RazonSocialExiste = Funcion.DatoTablas("SELECT TOP 1 RazonSocial FROM [Tabla]clientes WHERE RazonSocial = '" + EscaparSql(RazonSocial) + "'", CodigoEmpresa);
                Error = "Ya existe una cliente registrado con esa Razon Social";
                if (RazonSocialExiste != "")
                    return;
            }

            // On modify, only the code is checked, and only against rows that also share the same
            // name and business name but have a different Id. Accion values other than "Agregar"
            // and "Modificar" skip all duplicate checks.
            if (Accion == "Modificar")
            {
                // The ''<>'code' term makes the whole condition false when Codigo is empty. For
                // example, Codigo "" gives '' <> '', which matches no row, so the check passes. Id
                // is compared as quoted text.
                Existe = Funcion.DatoTablas("SELECT Codigo FROM [Tabla]clientes WHERE ''<>'" + EscaparSql(Codigo) + "' AND Codigo='" + EscaparSql(Codigo) + "' AND NombreEmpresa='" + EscaparSql(NombreEmpresa) + "' AND RazonSocial='" + EscaparSql(RazonSocial) + "' AND Id <> '" + EscaparSql(Id) + "'", CodigoEmpresa);
                Error = "Ya existe un cliente registrado con ese Código.";
                if (Existe != "")
                    return;
            }

            Error = "";
        }

        /// <summary>
        /// Returns a page of customers joined with their addresses, or null with a message when the
        /// user lacks the "ClientesConsultar" permission. The caller's Condicion and the
        /// Filtros/Buscar search are combined into one WHERE, and Catalogos applies the paging.
        /// </summary>
        public DataTable Listar(out string Error,string Condicion, int Limite, string OrdenarPor = "Codigo",
            string TipoOrden = "DESC", string Filtros = "", string Buscar = "",
            string Paginacion = "1", string CodigoEmpresa = "", string UsuarioCreacion = "")
        {
            Error = "";
            clsAccesoDatos AccesoDatos = new clsAccesoDatos();
            // Supplies the permission check used below.
            clsAutorizacion Autorizacion = new clsAutorizacion();
            // Builds the search condition and wraps the finished query for paging.
            clsCatalogos Catalogos = new clsCatalogos();

            // Validar permisos de ver.
            string PermisoVer = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "ClientesConsultar", CodigoEmpresa);
            // Only the exact text "1" grants access; any other answer falls through to the null
            // return.
            if (PermisoVer == "1")
            {
                #region Comprobar Condiciones.
                // Saves the caller's condition, because CondicionListado overwrites Condicion
                // through its out parameter.
                string CondicionStr = Condicion;

                Catalogos.CondicionListado(out Condicion, Filtros, Buscar, "");


                // Merge example: caller "C.Estado='Activo'" plus search "NombreEmpresa LIKE '%a%'"
                // gives "C.Estado='Activo' AND (NombreEmpresa LIKE '%a%')". With no caller
                // condition, only the parenthesised search remains.
                if (Condicion == "")
                    Condicion = CondicionStr;
                else
                    Condicion = (string.IsNullOrEmpty(CondicionStr) ? "" : CondicionStr + " AND ") + "(" + Condicion + ")";
                #endregion

                // The column list comes from configuration and is spliced between CodigoAleatorio
                // and C.Estado, so the stored text must be empty or start with a comma.
                Instruccion = Funcion.DatoConfiguracion("Campos", "", " Referencia = 'Clientes' AND Usuario = '' ", "");

                // The LEFT JOIN keeps customers without addresses and repeats a customer once per
                // address. The Sucursal filter sits in the ON clause, so renamed addresses drop
                // out while their customer still appears with null address columns. In LIKE the
                // underscore matches any single character, so '%x_x%' matches any x, one
                // character, x sequence.
                Instruccion = "SELECT Codigo, CodigoAleatorio"+ Instruccion 
                    +", C.Estado FROM [Tabla]Clientes C LEFT JOIN [Tabla]ClientesDireccion D ON D.CodigoCliente = C.Codigo "+
                    "AND D.Sucursal NOT LIKE '%x_x%' ";

                // Agregar las condiciones a la consulta.
                if (Condicion != "")
                {
                    // Unqualified names in Condicion must not be ambiguous between C and D, since
                    // both tables are in scope.
                    Instruccion = Instruccion + " WHERE " + Condicion;
                }

                // Ordenar y Limitar la consulta.
                Instruccion = Instruccion + " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";
                // The ORDER BY is added before paging because PaginacionListado receives the
                // complete statement.
                Instruccion = Catalogos.PaginacionListado(Instruccion, Limite, Paginacion);

                // Failures are rethrown with only the message, as in ListarDirecciones.
                try { return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa); }
                catch (Exception ex) { throw new Exception(ex.Message); }
                finally { }
            }
            // Reached only when the permission check fails; callers must handle the null table.
            Error = "No tiene permisos para Consultar Clientes";
            return null;
        }

        public DataRow Seleccionar(out string Error, string Id, string CodigoEmpresa)
        {
            Instruccion = "SELECT * FROM [Tabla]clientes WHERE Codigo=@Codigo";

            try
            {
                Error = "";
                // Only the first row is returned, even if several share the code.
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa, clsConsultasParametros.Parametros("@Codigo", Id)).Rows[0];
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// IdDir is appended as-is after the WHERE, so callers pass an extra clause beginning with
        /// " AND ", or empty text. Only customers with Estado 'Activo' qualify. Address and
        /// currency columns are null when the customer has no matching address, and without ORDER
        /// BY the first of several address rows is whichever the database returns first.
        /// </summary>
        public DataRow SeleccionarClienDir(out string Error, string Id, string IdDir, string CodigoEmpresa)
        {
            Instruccion = "SELECT P.ListaPreferente, P.Codigo, D.NumCtaPago"
                + ", D.Correo AS CorreoDireccion,P.Correo, D.Sucursal, P.CodigoAleatorio, D.RazonSocial, P.NombreEmpresa, D.Calle, D.NoExterior, D.NoInterior, P.MetodoDePago, P.DiasCredito, D.CodigoMoneda, M.TipoCambio"
                + ", D.FormaPago, D.UsoCFDI, P.Adicional1, P.Adicional2, P.Adicional3, P.Adicional4, P.Adicional5, P.PrecioPreferente, CodigoVendedor, CodigoRuta "
                + "FROM [Tabla]Clientes P LEFT JOIN [Tabla]clientesdireccion D ON P.Codigo = D.CodigoCliente "
                + "LEFT JOIN [Tabla]moneda M ON D.CodigoMoneda = M.Codigo "
                + " WHERE P.Codigo=@Codigo and P.Estado='Activo'" + IdDir;
            try
            {
                Error = "";
                // An empty result makes Rows[0] throw, which the catch reports as Error with a
                // null row.
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa, clsConsultasParametros.Parametros("@Codigo", Id)).Rows[0];
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Full save with validation and an activity log. Codigo "" or "0" gets a consecutive from
        /// the Id column. Id "" means add; anything else, including "0", means modify the row with
        /// that numeric Id. On a validation failure the incoming Id comes back unchanged with the
        /// message in Error.
        /// </summary>
        public string Guardar(out string Error, string Id, string Codigo, string NombreEmpresa, string Rfc,
            string RazonSocial, string Calle, string NoExterior, string NoInterior, string Colonia,

            string Localidad, string Referencia, string Municipio, string Estado, string Pais,
            string CodigoPostal, string Telefono, string Celular, string Correo,

            string PrecioPreferente, string CondicionPago, string DiasCredito, string LimiteCredito,
            string Vendedor, string Ruta, string NumCtaPago, string Adicional1, string Adicional2, string Adicional3, string Adicional4, string Adicional5,
            string MetodoDePago, string CodigoEmpresa, string UsuarioCreacion)
        {
            // A local folio helper; the consecutive here is based on the Id column, unlike
            // GuardarCliente, which uses the Codigo column.
            clsFolios Func = new clsFolios();

            // Obtener el Codigo.
            if (Codigo == "" || Codigo == "0")
                Codigo = Func.Consecutivo("clientes", "Id", "Id", "", "", "", "", "");



            // Comprobar que los campos cumplan con algunas condiciones.
            string Accion = "Modificar";
            // Guardar treats only empty text as new, while ActualizarClienteCFDI and
            // ActualizarCliente also treat "0" as new.
            if (Id == "") Accion = "Agregar";
            // Runs before any write; the generated code is the one checked for duplicates.
            ComprobarDatos(out Error, Id, Codigo, NombreEmpresa, Rfc, RazonSocial, Pais, Accion, CodigoEmpresa);
            if (Error != "") return Id;

            // Agregar el registro.
            if (Id == "")
            {
                // 29 columns and 29 values are matched by position. FechaModificacion takes the
                // helper's date text directly, without the FormatoFecha formatting used in
                // GuardarCliente, and the numeric fields are written as escaped text.
                Instruccion = "INSERT INTO [Tabla]clientes (Codigo, NombreEmpresa, Rfc, RazonSocial, Calle, "
                    + "NoExterior, NoInterior, Colonia, Localidad, Referencia, Municipio, Estado, Pais, CodigoPostal, "
                    + "Telefono, Celular, Correo, PrecioPreferente, MetodoDePago, DiasCredito, LimiteCredito, "
                    + "Vendedor, Ruta, NumCtaPago,Adicional1, Adicional2, Adicional3, Adicional4,  Adicional5, FechaModificacion,CondicionPago) "
                    + "VALUES ('" + EscaparSql(Codigo) + "','" + EscaparSql(NombreEmpresa) + "','" + EscaparSql(Rfc) + "','" + EscaparSql(RazonSocial) + "','" + EscaparSql(Calle)
                    + "','" + EscaparSql(NoExterior) + "','" + EscaparSql(NoInterior) + "','" + EscaparSql(Colonia) + "','" + EscaparSql(Localidad) + "','" + EscaparSql(Referencia)
                    + "','" + EscaparSql(Municipio) + "','" + EscaparSql(Estado) + "','" + EscaparSql(Pais) + "','" + EscaparSql(CodigoPostal) + "','" + EscaparSql(Telefono)
                    + "','" + EscaparSql(Celular) + "','" + EscaparSql(Correo) + "','" + EscaparSql(PrecioPreferente) + "','" + EscaparSql(MetodoDePago) + "','" + EscaparSql(DiasCredito)
                    + "','" + EscaparSql(LimiteCredito) + "','" + EscaparSql(Vendedor) + "','" + EscaparSql(Ruta) + "','" + EscaparSql(NumCtaPago) + "','" + EscaparSql(Adicional1) + "','" + EscaparSql(Adicional2) + "','" + EscaparSql(Adicional3) + "','" + EscaparSql(Adicional4) + "','" + EscaparSql(Adicional5)
                    + "','" + Funcion.FechaActual() + "','" + EscaparSql(CondicionPago) + "')";
            }
            // Modificar el registro.
            else
            {
                // Id is placed unquoted in the WHERE, so it must be numeric text.
                Instruccion = "UPDATE [Tabla]clientes SET Codigo='" + EscaparSql(Codigo) + "',NombreEmpresa='" + EscaparSql(NombreEmpresa)
                    + "',Rfc='" + EscaparSql(Rfc) + "',RazonSocial='" + EscaparSql(RazonSocial) + "',Calle='" + EscaparSql(Calle) + "',NoExterior='" + EscaparSql(NoExterior)
                    + "',NoInterior='" + EscaparSql(NoInterior) + "',Colonia='" + EscaparSql(Colonia) + "',Localidad='" + EscaparSql(Localidad) + "',Referencia='" + EscaparSql(Referencia) + "',Municipio='" + EscaparSql(Municipio)
                    + "',Estado='" + EscaparSql(Estado) + "',Pais='" + EscaparSql(Pais) + "',CodigoPostal='" + EscaparSql(CodigoPostal) + "',Telefono='" + EscaparSql(Telefono) + "',Celular='" + EscaparSql(Celular) + "',Correo='" + EscaparSql(Correo) + "',PrecioPreferente='" + EscaparSql(PrecioPreferente)
                    + "',MetodoDePago='" + EscaparSql(MetodoDePago) + "',DiasCredito='" + EscaparSql(DiasCredito) + "',LimiteCredito='" + EscaparSql(LimiteCredito)
                    + "',Vendedor='" + EscaparSql(Vendedor) + "',Ruta='" + EscaparSql(Ruta) + "',NumCtaPago='" + EscaparSql(NumCtaPago) + "',Adicional1='" + EscaparSql(Adicional1) + "',Adicional2='" + EscaparSql(Adicional2) + "',Adicional3='" + EscaparSql(Adicional3) + "',Adicional4='" + EscaparSql(Adicional4) + "',Adicional5='" + EscaparSql(Adicional5)
                    + "',FechaModificacion='" + Funcion.FechaActual() + "',CondicionPago='" + EscaparSql(CondicionPago) + "' WHERE Id=" + Id;
            }

            try
            {
                // Whatever the helper returns replaces Id; that value is both logged and returned.
                Id = Funcion.RegistroModificado(Instruccion, "clientes", CodigoEmpresa);
                // Logs the statement with all apostrophes removed; for example Codigo='12' is
                // stored as Codigo=12.
                RActividades.Agregar(Id, "Clientes", Accion, UsuarioCreacion, Instruccion.Replace("'", ""));
            }
            catch (Exception ex) { Error = ex.Message; }

            return Id;
        }

        /// <summary>
        /// Physically deletes the customer row by Id, unlike ClienteEliminar, which only renames
        /// and marks rows. Id is spliced unquoted, and failures are rethrown with only the message.
        /// </summary>
        public void Eliminar(string Id)
        {
            Instruccion = "DELETE FROM [Tabla]clientes WHERE Id = " + Id;

            try { Funcion.RegistroModificado(Instruccion, "clientes"); }
            catch (Exception ex) { throw new Exception(ex.Message); }
        }

        /// <summary>
        /// Same validation as Guardar but without code generation or an activity log. Codigo is
        /// written exactly as passed. Id "" or "0" inserts; any other value updates that row. The
        /// result is the helper's return value, or the incoming Id when validation fails.
        /// </summary>
        public string ActualizarClienteCFDI(out string Error, string Id, string Codigo
            , string NombreEmpresa, string Rfc, string RazonSocial
            , string Calle, string NoExterior, string NoInterior, string Colonia
            , string Localidad, string Municipio, string Estado, string Pais
            , string CodigoPostal
            , string Telefono, string Celular, string Correo, string PrecioPreferente, string MetodoDePago
            , string NumCtaPago, string CodigoEmpresa)
        {
            #region Guardar el cliente y si tiene direccion los datos.
            // Comprobar que los campos cumplan con algunas condiciones.
            string Accion = "Modificar";
            // Both empty text and "0" select the add path and its duplicate checks.
            if (Id == "" || Id == "0") Accion = "Agregar";
            ComprobarDatos(out Error, Id, Codigo, NombreEmpresa, Rfc, RazonSocial, Pais, Accion, CodigoEmpresa);
            // A validation message stops the save before any statement is built.
            if (Error != "") return Id;

            // Agregar el registro.
            if (Id == "" || Id == "0")
            {
                // 20 columns and 20 values matched by position; the date is written as the
                // helper's unformatted text.
                Instruccion = "INSERT INTO [Tabla]clientes (Codigo, NombreEmpresa, Rfc, RazonSocial, Calle, "
                    + "NoExterior, NoInterior, Colonia, Localidad, Municipio, Estado, Pais, CodigoPostal, "
                    + "Telefono, Celular, Correo, PrecioPreferente, MetodoDePago, NumCtaPago, FechaModificacion) "
                    + "VALUES ('" + EscaparSql(Codigo) + "','" + EscaparSql(NombreEmpresa) + "','" + EscaparSql(Rfc) + "','" + EscaparSql(RazonSocial) + "','" + EscaparSql(Calle) + "','" + EscaparSql(NoExterior) + "','" + EscaparSql(NoInterior) + "','" + EscaparSql(Colonia) + "','" + EscaparSql(Localidad) + "','" + EscaparSql(Municipio) + "','" + EscaparSql(Estado) + "','" + EscaparSql(Pais) + "','" + EscaparSql(CodigoPostal) + "','" + EscaparSql(Telefono) + "','" + EscaparSql(Celular) + "','" + EscaparSql(Correo) + "','" + EscaparSql(PrecioPreferente) + "','" + EscaparSql(MetodoDePago) + "','" + EscaparSql(NumCtaPago) + "','" + Funcion.FechaActual() + "')";

            }
            // Modificar el registro.
            else
            {
                // The update touches only the columns listed here; credit, price list and the
                // additional fields keep their stored values.
                Instruccion = "UPDATE [Tabla]clientes SET Rfc='" + EscaparSql(Rfc) + "',RazonSocial='" + EscaparSql(RazonSocial) + "',Calle = '" + EscaparSql(Calle) + "',NoExterior = '" + EscaparSql(NoExterior) + "', NoInterior = '" + EscaparSql(NoInterior) + "',Colonia = '" + EscaparSql(Colonia) + "',Localidad = '" + EscaparSql(Localidad) + "', Codigo = '" + EscaparSql(Codigo) + "',Celular = '" + EscaparSql(Celular) + "',Municipio = '" + EscaparSql(Municipio) + "',NombreEmpresa = '" + EscaparSql(NombreEmpresa) + "',Estado = '" + EscaparSql(Estado) + "', Pais = '" + EscaparSql(Pais) + "',CodigoPostal = '" + EscaparSql(CodigoPostal) + "',Telefono = '" + EscaparSql(Telefono) + "', Correo = '" + EscaparSql(Correo) + "',PrecioPreferente = '" + EscaparSql(PrecioPreferente) + "',MetodoDePago = '" + EscaparSql(MetodoDePago) + "',NumCtaPago = '" + EscaparSql(NumCtaPago) + "',FechaModificacion = '" + Funcion.FechaActual() + "' WHERE Id=" + Id;

            }

            // Execution errors become Error, and Id may already have been replaced when this
            // happens.
            try
            {
                // The returned Id is whatever RegistroModificado gives back for this statement.
                Id = Funcion.RegistroModificado(Instruccion, "clientes");

            }
            catch (Exception ex) { Error = ex.Message; }
            #endregion

            // Callers should check Error first, because Id is returned in every case.
            return Id;
        }


        /// <summary>
        /// CodigoAsignado receives Codigo as passed in, before any code generation below. On update
        /// the method also copies the mobile number into documentoservicio. It returns the caller's
        /// Id for existing rows and the helper's return value for new ones.
        /// </summary>
        public string ActualizarCliente(out string Error, out string CodigoAsignado, string Id, string Codigo 
            , string NombreEmpresa, string Rfc, string RazonSocial, string Calle
            , string NoExterior, string NoInterior, string Colonia, string Municipio, string Estado, string Pais
            , string CodigoPostal, string Telefono, string Celular, string Correo
            , string CondicionPago, string NumCtaPago, string DiasCreditos, string vendedor = "", string ruta = "", string CodigoEmpresa = "")
        {
            // Keeps the original Id so it can be restored at the end.
            string DuplicadoId = "";
            // This local hides the class field of the same name within this method.
            clsFolios Folio = new clsFolios();
            CodigoAsignado = Codigo;
            // Comprobar que los campos cumplan con algunas condiciones.
            string Accion = "Modificar";
            // Empty text or "0" selects the add path.
            if (Id == "" || Id == "0") Accion = "Agregar";
            // Validation uses the code as received, before the generation below.
            ComprobarDatos(out Error, Id, Codigo, NombreEmpresa, Rfc, RazonSocial, Pais, Accion, CodigoEmpresa);
            if (Error != "") return Id;

            // RegistroModificado later overwrites Id, so the caller's value is kept here.
            DuplicadoId = Id;

            // A missing code becomes a fresh consecutive for new rows and the row's own Id for
            // existing ones. For example, Id "57" with Codigo "" gives Codigo "57".
            if (Codigo == "" || Codigo == "0")
            {
                if (Id == "" || Id == "0")
                    Codigo = Folio.Consecutivo("clientes", "Id", "Id", "", "", "", "", "");
                else
                    Codigo = Id;
            }
            

            // Agregar el registro.
            if (Id == "" || Id == "0")
            {
                // PrecioPreferente is always 'Precio1' on insert. DiasCreditos is stored in the
                // DiasCredito column. There are 22 columns and 22 values, matched by position.
                Instruccion = "INSERT INTO [Tabla]clientes (Codigo, NombreEmpresa, Rfc, RazonSocial, Calle, "
                    + "NoExterior, NoInterior, Colonia, Municipio, Estado, Pais, CodigoPostal, "
                    + "Telefono, Celular, Correo, PrecioPreferente,NumCtaPago, CondicionPago, FechaModificacion, Vendedor, Ruta, DiasCredito) "
                    + "VALUES ('" + EscaparSql(Codigo) + "','" + EscaparSql(NombreEmpresa) + "','" + EscaparSql(Rfc) + "','" + EscaparSql(RazonSocial) + "','" + EscaparSql(Calle) + "','" + EscaparSql(NoExterior) + "','" + EscaparSql(NoInterior) + "','" + EscaparSql(Colonia) + "','" + EscaparSql(Municipio)
                    + "','" + EscaparSql(Estado) + "','" + EscaparSql(Pais) + "','" + EscaparSql(CodigoPostal) + "','" + EscaparSql(Telefono) + "','" + EscaparSql(Celular) + "','" + EscaparSql(Correo) + "','Precio1','" + EscaparSql(NumCtaPago) + "','" + EscaparSql(CondicionPago) + "','" + Funcion.FechaActual() + "','" + EscaparSql(vendedor) + "','" + EscaparSql(ruta) + "','" + EscaparSql(DiasCreditos) + "')";
            }
            // Modificar el registro.
            else
            {
                // Modificar la actualizacion de los clientes.
                Instruccion = "UPDATE [Tabla]documentoservicio SET CelularReceptor= ' " + EscaparSql(Celular) + " ' WHERE IdReceptor= " + Id;
                // Runs before the customer update and outside the try, so a failure here throws to
                // the caller and the customer row is not updated. The mobile number is stored with
                // one space on each side, as the literal puts spaces inside the quotes.
                Funcion.RegistroModificado(Instruccion, "documentoservicio");

                // The UPDATE does not set PrecioPreferente, so the stored price list stays as it
                // was.
                Instruccion = "UPDATE [Tabla]clientes SET Rfc='" + EscaparSql(Rfc) + "',RazonSocial='" 
                    + EscaparSql(RazonSocial) + "',Calle = '" + EscaparSql(Calle) + "',NoExterior = '" + EscaparSql(NoExterior) + "', NoInterior = '" 
                    + EscaparSql(NoInterior) + "',Colonia = '" + EscaparSql(Colonia) + "', Codigo = '" + EscaparSql(Codigo) 
                    + "',Celular = '" + EscaparSql(Celular) + "',DiasCredito = '" + EscaparSql(DiasCreditos) + "',Municipio = '" + EscaparSql(Municipio)
                    + "',NombreEmpresa = '" + EscaparSql(NombreEmpresa) + "',Estado = '" + EscaparSql(Estado) + "', Pais = '" 
                    + EscaparSql(Pais) + "',CodigoPostal = '" + EscaparSql(CodigoPostal) + "',Telefono = '" + EscaparSql(Telefono) + "', Correo = '"
                    + EscaparSql(Correo) + "',NumCtaPago = '" + EscaparSql(NumCtaPago) + "',CondicionPago = '" + EscaparSql(CondicionPago) 
                    + "', FechaModificacion = '" + Funcion.FechaActual() + "', Vendedor= '" + EscaparSql(vendedor) + "', Ruta= '" + EscaparSql(ruta) + "' WHERE Id=" + Id;

            }

            try
            {
                // For inserts, this return value becomes the method's result.
                Id = Funcion.RegistroModificado(Instruccion, "clientes");
            }
            catch (Exception ex) { Error = ex.Message; }

            // Mandar el mensaje de clientes duplicados.
            if (DuplicadoId != "" && DuplicadoId != "0") Id = DuplicadoId;
            // With the restore above, an update returns the caller's Id, while an insert returns
            // the helper's value.
            return Id;
        }

        // Listado de clientes con los filtros especificados para autocompletar.
        public DataTable ListadoAutocompletar(string Campos, string Condicion, int Limite, string CodigoEmpresa)
        {
            // Receives the helper's out error, which this method does not return.
            string Error = "";
            // Campos is a raw column list that may use the aliases c and e. The two branches join
            // addresses differently: with a limit, only addresses whose Estado is 'Activo';
            // without one, addresses whose Sucursal does not match the x_x pattern.
            if (Limite > 0)
                Instruccion = "SELECT TOP " + Limite + " "+ Campos +" FROM [Tabla]clientes c LEFT JOIN [Tabla]clientesdireccion e ON c.codigo=e.codigoCliente AND E.Estado = 'Activo' ";
            else
                Instruccion = "SELECT " + Campos + " FROM [Tabla]clientes  c LEFT JOIN [Tabla]clientesdireccion e ON c.codigo=e.codigoCliente AND E.Sucursal NOT LIKE '%x_x%'  ";

            // Condicion is appended as-is after WHERE.
            if (Condicion != "")
                Instruccion = Instruccion + " WHERE " + Condicion;    
            // Failures are rethrown with only the message.
            try { return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa); }
            catch (Exception ex) { throw new Exception(ex.Message); }
        }


        // Listado de clientes con los filtros especificados para autocompletar.
        public DataTable ListadoAutocompletarFactura(string Campos, string Condicion, int Limite, string CodigoEmpresa)
        {
            // Receives the helper's out error, which is not returned.
            string Error = "";
            // Reads the customer table alone, without the address join, so each customer appears
            // at most once.
            if (Limite > 0)
                Instruccion = "SELECT TOP " + Limite + " " + Campos + " FROM [Tabla]clientes ";
            else
                Instruccion = "SELECT " + Campos + " FROM [Tabla]clientes ";

            // As above, a raw predicate without the WHERE keyword.
            if (Condicion != "")
                Instruccion = Instruccion + " WHERE " + Condicion;
            // Errors are rethrown with only the message.
            try { return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa); }
            catch (Exception ex) { throw new Exception(ex.Message); }
        }


        /// <summary>
        /// Takes the text before the first '.' as the customer Id. For example, "42.Company" gives
        /// Id 42. If no row has that Id, Rows[0] throws to the caller.
        /// </summary>
        public void SeleccionarCliente(string Buscar, out DataRow Datos, out string IdCliente, string CodigoEmpresa)
        {
            DataTable dTable = new DataTable();
            string Error;

            // An empty Buscar yields Id "0".
            ObtenerId(out Error, out IdCliente, Buscar);

            // The Id is inserted unquoted, so Buscar must start with a number for the query to
            // run.
            Instruccion = string.Format("SELECT * FROM [Tabla]clientes WHERE Id={0}", IdCliente);
            // The helper's out Error is not checked; an empty table fails at the next line.
            dTable = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);

            // Only the first row is kept.
            Datos = dTable.Rows[0];
        }

        /// <summary>
        /// Parses the customer Id from text shaped like "Id.description". Errors are caught, and an
        /// empty result becomes "0".
        /// </summary>
        protected void ObtenerId(out string Error, out string IdCliente, string CadenaTexto)
        {
            IdCliente = "";
            Error = "";

            try
            {
                // Split on a non-null string always returns at least one element, so index 0
                // exists. A null CadenaTexto throws here and is caught below.
                string[] strId = CadenaTexto.Split('.');

                IdCliente = strId[0];
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }

            // For example, "" splits to [""], which becomes "0".
            if (IdCliente == "")
                IdCliente = "0";
        }

        /// <summary>
        /// Reads "equipo.cliente" text, or a customer code when TipoBusqueda is set, then loads the
        /// customer row by Id. As in SeleccionarCliente, a missing row throws at Rows[0].
        /// </summary>
        public void SeleccionarClienteEquipo(string Buscar, out DataRow Datos, out string IdCliente,
            out string IdEquipo, string TipoBusqueda = "", string CodigoEmpresa = "")
        {
            DataTable dTable = new DataTable();
            string Error;

            // Calls the three-output overload without CodigoEmpresa, so the code lookup there uses
            // its default.
            ObtenerId(out Error, out IdEquipo, out IdCliente, Buscar, TipoBusqueda);

            // IdCliente is "0" when parsing failed, which makes the next line throw unless a row
            // has Id 0.
            Instruccion = string.Format("SELECT * FROM [Tabla]clientes WHERE Id={0}", IdCliente);
            dTable = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);

            // Only the first row is returned.
            Datos = dTable.Rows[0];
        }

        /// <summary>
        /// With an empty TipoBusqueda the text is "equipo.cliente": "7.42" gives IdEquipo 7 and
        /// IdCliente 42. Text without a dot, such as "7", sets IdEquipo to 7 and then fails at
        /// index 1, so Error holds the message and IdCliente becomes "0". Otherwise the text is a
        /// customer code, looked up to its Id, and IdEquipo is "0".
        /// </summary>
        public void ObtenerId(out string Error, out string IdEquipo, out string IdCliente, string CadenaTexto, 
            string TipoBusqueda = "", string CodigoEmpresa = "")
        {
            IdEquipo = "";
            IdCliente = "";
            Error = "";

            try
            {
                if (TipoBusqueda == "")
                {
                    string[] strId = CadenaTexto.Split('.');

                    IdEquipo = strId[0];
                    IdCliente = strId[1];
                }
                else
                {
                    IdEquipo = "0";
                    IdCliente = Funcion.DatoTablas("SELECT Id FROM [Tabla]clientes WHERE Codigo = '" + EscaparSql(CadenaTexto) + "' ", CodigoEmpresa);
                }
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }

            // An empty lookup result or a failed parse both end as "0".
            if (IdCliente == "")
                IdCliente = "0";

            // Same default for the equipment Id.
            if (IdEquipo == "")
                IdEquipo = "0";
        }


        /// <summary>
        /// Soft-deletes a customer, a supplier or one of their addresses. The target value is
        /// replaced by a marker, "x_x" plus a generated prefix plus the old value, in the document
        /// tables, then in the owner row and its addresses, and those rows get Estado 'Eliminado'.
        /// Campo is the owner-table column to match, CampoReferencia the column in the document
        /// tables, and Tabla picks the branch by substring.
        /// </summary>
        public void ClienteEliminar(string Campo, string valor, string Tabla, string CampoReferencia = "ReceptorFacturacion", string CodigoEmpresa="")
        {
            string NombreEliminado = "";
            string CampoCliente = "";
            string ListaId = "";
            DataTable dtDir = null;
            clsFolios Folios = new clsFolios();
            string CaracterInicial = "";
            string NumAleatorio = "";
            string CondicionAgregada = "";
            string CondicionDir = "";

            // Fills CaracterInicial, which becomes part of the marker.
            Folios.CodigoAleatorio(out CaracterInicial, 2, CodigoEmpresa);

            #region Si trae la palabra Dirección (se modifica con el No Aleatorio)
            // Address mode: valor is an address Id. It is resolved to that address's Sucursal, and
            // the owner code narrows every later update to that owner.
            if (Tabla.Contains("Direccion"))
            {
                // Seleccionar el numero de cliente.(Para eliminar toda la tabla.)
                string TablaDir = Tabla.Replace("Direccion", "");

                // "ClientesDireccion" gives "Cliente", and any other address table gives
                // "Proveedor", which forms column names such as CodigoCliente.
                if (TablaDir == "Clientes") TablaDir = "Cliente"; else TablaDir = "Proveedor";

                ListaId = valor;

                string ErrorDir;
                // The whole of valor is placed in one quoted item of the IN list, so it should be
                // a single Id. With ORDER BY Id DESC the highest matching Id comes first. No row
                // makes the next line throw.
                dtDir = Funcion.RegistroConsultado(out ErrorDir, "SELECT * FROM [Tabla]" + Tabla + " WHERE Id IN ('" + valor + "') ORDER BY Id DESC", CodigoEmpresa);

                // From here on, valor holds the Sucursal name rather than the Id.
                valor = dtDir.Rows[0]["Sucursal"].ToString();

                // Used only on the owner-table update, which address mode does not run.
                CondicionDir = " AND Codigo" + TablaDir + " = '" + dtDir.Rows[0]["Codigo" + TablaDir].ToString() + "'";
                // The document filter always uses the ReceptorFacturacion column, whatever
                // CampoReferencia is.
                CondicionAgregada = " AND ReceptorFacturacion = '" + dtDir.Rows[0]["Codigo" + TablaDir].ToString() + "'";
            }
            #endregion
            // For example, valor "CLIENTE-12345" with prefix "AB" gives "x_xABCLIENTE-12345",
            // which is cut to 15 characters: "x_xABCLIENTE-12".
            NombreEliminado = "x_x" + CaracterInicial + valor;
            // After truncation, two long values that share their first characters can map to the
            // same marker.
            if (NombreEliminado.Length > 15) NombreEliminado = NombreEliminado.Substring(0, 15);
            #region Modificar a "x_x" las tablas de Clientes y Proveedores.
            // Contains also matches "ClientesDireccion", so address mode renames the sales
            // documents too, limited by CondicionAgregada. These updates run before the try and
            // before the owner rows change, so a failure here propagates directly.
            if (Tabla.Contains( "Clientes"))
            {
                // Each statement replaces every occurrence of the old value in CampoReferencia for
                // one document table.
                Instruccion = "UPDATE [Tabla]documentoCotizacion SET " + CampoReferencia + " = '" + NombreEliminado
                    + "' WHERE " + CampoReferencia + " = '" + valor + "'" + CondicionAgregada;
                Funcion.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]documentocotizacion SET " + CampoReferencia + " = '" + NombreEliminado
                   + "' WHERE " + CampoReferencia + " = '" + valor + "'" + CondicionAgregada;
                Funcion.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]documentoventa SET " + CampoReferencia + " = '" + NombreEliminado
                    + "' WHERE " + CampoReferencia + " = '" + valor + "'" + CondicionAgregada;
                Funcion.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]documentodevolucion SET " + CampoReferencia + " = '" + NombreEliminado
                    + "' WHERE " + CampoReferencia + " = '" + valor + "'" + CondicionAgregada;
                Funcion.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]documentosalida SET " + CampoReferencia + " = '" + NombreEliminado
                    + "' WHERE " + CampoReferencia + " = '" + valor + "'" + CondicionAgregada;
                Funcion.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]documentofacturacliente SET " + CampoReferencia + " = '" + NombreEliminado
                    + "' WHERE " + CampoReferencia + " = '" + valor + "'" + CondicionAgregada;
                Funcion.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]documentocreditocliente SET " + CampoReferencia + " = '" + NombreEliminado
                    + "' WHERE " + CampoReferencia + " = '" + valor + "'" + CondicionAgregada;
                Funcion.RegistroModificado(Instruccion);

                // The column that links addresses to their customer, used in the updates below.
                CampoCliente = "CodigoCliente";
            }
            else if (Tabla.Contains("Proveedores"))
            {
                // The supplier branch renames the purchasing documents in the same way.
                Instruccion = "UPDATE [Tabla]documentorequisicion SET " + CampoReferencia + " = '" + NombreEliminado
                    + "' WHERE " + CampoReferencia + " = '" + valor + "'" + CondicionAgregada;
                Funcion.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]documentocompra SET " + CampoReferencia + " = '" + NombreEliminado
                    + "' WHERE " + CampoReferencia + " = '" + valor + "'" + CondicionAgregada;
                Funcion.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]documentorechazo SET " + CampoReferencia + " = '" + NombreEliminado
                    + "' WHERE " + CampoReferencia + " = '" + valor + "'" + CondicionAgregada;
                Funcion.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]documentoentrada SET " + CampoReferencia + " = '" + NombreEliminado
                    + "' WHERE " + CampoReferencia + " = '" + valor + "'" + CondicionAgregada;
                Funcion.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]documentofacturaproveedor SET " + CampoReferencia + " = '" + NombreEliminado
                    + "' WHERE " + CampoReferencia + " = '" + valor + "'" + CondicionAgregada;
                Funcion.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]documentocreditoproveedor SET " + CampoReferencia + " = '" + NombreEliminado
                    + "' WHERE " + CampoReferencia + " = '" + valor + "'" + CondicionAgregada;
                Funcion.RegistroModificado(Instruccion);

                // The column that links addresses to their supplier.
                CampoCliente = "CodigoProveedor";
            }
            #endregion
            // Any failure in the owner or address update is rethrown with only the message.
            try
            {
                #region Eliminar clientes/Proveedores y sus direccciones. (Solo Hace el UPDATE)
                // Owner mode: renames the owner row, then every address that points to it, so the
                // listings' x_x filter hides them. CondicionDir is empty in this mode.
                if (!Tabla.Contains( "Direccion"))
                {

                    Instruccion = "UPDATE [Tabla]" + Tabla + " SET Estado = 'Eliminado', Codigo = '" + NombreEliminado + "' WHERE " + Campo + " = '" + valor + "'" + CondicionDir;
                    Funcion.RegistroModificado(Instruccion);

                    // The address table name is Tabla plus "direccion", for example "Clientes"
                    // becomes "Clientesdireccion". Addresses are matched by the old owner code and
                    // repointed to the marker.
                    Instruccion = "UPDATE [Tabla]" + Tabla + "direccion SET Estado = 'Eliminado', " + CampoCliente + " = '"
                             + NombreEliminado + "' WHERE " + CampoCliente + " = '" + valor + "'";

                    Funcion.RegistroModificado(Instruccion, "articulos");
                }
                // Eliminar Dirección clientes/Proveedores. (Solo Hace el UPDATE)
                else
                {
                    // Address mode: renames the one Sucursal under the owner read earlier.
                    // CampoCliente is filled only when Tabla also contains "Clientes" or
                    // "Proveedores".
                    Instruccion = "UPDATE [Tabla]" + Tabla + " SET Estado = 'Eliminado', Sucursal = '" + NombreEliminado
                                + "' WHERE Sucursal = '" + valor + "' AND " + CampoCliente + " = '" + dtDir.Rows[0][CampoCliente].ToString() + "' ";

                    Funcion.RegistroModificado(Instruccion, "articulos");
                }
                #endregion
            }
            catch (Exception ex) { throw new Exception(ex.Message); }
        }
        #endregion
    }
}
