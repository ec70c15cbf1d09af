/*
 * Reads and writes suppliers and their addresses in the proveedores and proveedoresdireccion
 * tables by building SQL text and running it through one shared clsAccesoDatos instance. Every
 * method writes its statement into the shared Instruccion field before running it, so calls on one
 * instance must not overlap. String values go through Escapar, while numbers, some ids and
 * caller-supplied conditions, column lists and ordering are inserted as given. Guardar and
 * ActualizarProveedor validate through ComprobarDatos first; GuardarProveedor and
 * ActualizarProveedor take new codes from clsFolios when none is given. Save methods report
 * failures through an out Error string, while most listing methods rethrow.
 */
using DrasaLor;
using System;
using System.Web;
using System.Web.SessionState;
using System.Data;
using System.Data.OleDb;
using System.Web.Security;
using System.Web.UI;
namespace DrasaLor.clsSelvenix
{
    public class clsProveedores : System.Web.UI.Page
    {
        /// <summary>
        /// Every method runs its statement through this instance, using whatever text is in
        /// Instruccion at that moment.
        /// </summary>
        clsAccesoDatos Funcion = new clsAccesoDatos();
        /// <summary>
        /// Holds the statement most recently built by any method. Guardar also passes it, with
        /// apostrophes removed, to the activity log.
        /// </summary>
        private string Instruccion;

        /// <summary>
        /// Works the same way as clsRegistroActividades.Escapar: D'Leon becomes D''Leon, and null
        /// stays null, which concatenates as empty text.
        /// </summary>
        private string Escapar(string Texto)
        {
            return Texto == null ? null : Texto.Replace("'", "''");
        }

        /// <summary>
        /// Gives GuardarProveedor a new code when none is supplied or the supplied one is already
        /// taken.
        /// </summary>
        clsFolios Folio = new clsFolios();
        /// <summary>
        /// Used only by Guardar, after a successful write.
        /// </summary>
        clsRegistroActividades RActividades = new clsRegistroActividades();

        /// <summary>
        /// VarCodigo chooses the mode. Empty or null means insert; anything else updates the row
        /// whose Codigo equals VarCodigo, so Codigo itself can be renamed. The method returns the
        /// code it stored and puts any failure message in Error instead of throwing.
        /// </summary>
        public string GuardarProveedor(out string Error, string Codigo, string CodigoAleatorio, string NombreEmpresa, string Telefono, string Celular, string Correo, 
            string PrecioPreferente, string ListaPreferente, string MetodoDePago, int DiasCredito, decimal LimiteCredito,
            int NotificarActividad, int NotificarFinanzas, string Adicional1, string Adicional2, string Adicional3, string Adicional4, string Adicional5, 
            string Estado, string FechaCreacion, string UsuarioCreacion, string FechaModificacion, string UsuarioModificacion, string VarCodigo, string CodigoEmpresa)
        {
            Error = "";
            // This pattern is used with DateTime.ToString for both date columns in the INSERT and
            // the UPDATE.
            String formatoFecha = Funcion.DatoConfiguracion("formatoFecha", "");

            // Caller-supplied dates are ignored. Both are set to the current time from FechaActual
            // and later reparsed by Convert.ToDateTime, so that text must parse under the current
            // culture.
            FechaModificacion = Funcion.FechaActual();
            FechaCreacion = FechaModificacion;
            // Valor is what the method returns. In update mode it stays the caller's Codigo.
            string Valor = "";
            Valor = Codigo;
            if (VarCodigo == "" || VarCodigo == null)
            {
                // With no code given, the next folio for proveedores.Codigo is taken.
                if (Codigo == "" || Codigo == null)
                    Codigo = Folio.ConsecutivoFolio("proveedores", "Codigo");
                // A non-empty result means the code already exists. A fresh consecutive is then
                // requested with a condition excluding codes that match LIKE '%x_x%'; in LIKE, _
                // matches any one character.
                string CodigoReg = Funcion.DatoTablas("SELECT Codigo FROM [Tabla]proveedores WHERE Codigo='" + Escapar(Codigo) + "'", CodigoEmpresa);
                if (CodigoReg != "")
                    Codigo = Folio.Consecutivo("Proveedores", "Codigo", "Codigo", "", "", " Codigo NOT LIKE '%x_x%' ");
                // Valor picks up the final code so the caller learns whether it was generated or
                // replaced.
                Valor = Codigo;

                // Estado is always written as 'Activo', whatever the Estado argument holds.
                // UsuarioCreacion fills both user columns. LimiteCredito is turned into text with
                // the current culture's decimal separator.
                Instruccion = "INSERT INTO [Tabla]proveedores (Codigo,CodigoAleatorio,NombreEmpresa,Telefono,Celular,Correo,PrecioPreferente,ListaPreferente,MetodoDePago,DiasCredito,LimiteCredito,NotificarActividad,NotificarFinanzas,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,Estado,FechaCreacion,UsuarioCreacion,FechaModificacion,UsuarioModificacion)" +
                "VALUES ('" + Escapar(Codigo) + "','" + Escapar(CodigoAleatorio) + "','" + Escapar(NombreEmpresa) + "','" + Escapar(Telefono) + "','" + Escapar(Celular) + "','" + Escapar(Correo) + "','" + Escapar(PrecioPreferente) + "','" + Escapar(ListaPreferente) + "','" + Escapar(MetodoDePago) + "','" + DiasCredito + "','" + LimiteCredito + "','" + NotificarActividad + "','" + NotificarFinanzas + "','" + Escapar(Adicional1) + "','" + Escapar(Adicional2) + "','" + Escapar(Adicional3) + "','" + Escapar(Adicional4) + "','" + Escapar(Adicional5) + "','" + "Activo" + "','" + Convert.ToDateTime(FechaCreacion).ToString(formatoFecha) + "','" + Escapar(UsuarioCreacion) + "','" + Convert.ToDateTime(FechaModificacion).ToString(formatoFecha) + "','" + Escapar(UsuarioCreacion) + "')";
            }
            else
            {
                // The WHERE uses the old code in VarCodigo. The creation columns are left alone,
                // and UsuarioModificacion receives the UsuarioCreacion argument.
                Instruccion = " UPDATE [Tabla]proveedores SET Codigo='" + Escapar(Codigo) + "',CodigoAleatorio='" + Escapar(CodigoAleatorio) + "',NombreEmpresa='" + Escapar(NombreEmpresa) + "',Telefono='" + Escapar(Telefono) + "', Celular='" + Escapar(Celular) + "',Correo='" + Escapar(Correo) + "',PrecioPreferente='" + Escapar(PrecioPreferente) + "',ListaPreferente='" + Escapar(ListaPreferente) + "',MetodoDePago='" + Escapar(MetodoDePago) + "',DiasCredito='" + DiasCredito + "',LimiteCredito='" + LimiteCredito + "',NotificarActividad='" + NotificarActividad + "',NotificarFinanzas='" + NotificarFinanzas + "',Adicional1='" + Escapar(Adicional1) + "',Adicional2='" + Escapar(Adicional2) + "',Adicional3='" + Escapar(Adicional3) + "',Adicional4='" + Escapar(Adicional4) + "',Adicional5='" + Escapar(Adicional5) + "',Estado='" + Escapar(Estado) + "',FechaModificacion='" + Convert.ToDateTime(FechaModificacion).ToString(formatoFecha) + "',UsuarioModificacion='" + Escapar(UsuarioCreacion) + "' WHERE Codigo = '" + Escapar(VarCodigo) + "'";
            }

            try
            {
                // The write must run before the fallback query below, so that the query can see a
                // newly inserted row.
                Funcion.RegistroModificado(Instruccion, "proveedores");
                // Codigo can still be empty here, for example in update mode. The first Codigo in
                // descending order is then returned instead.
                if (Codigo == "" || Codigo == null)
                    Valor = Funcion.DatoTablas("SELECT TOP 1 Codigo FROM [Tabla]proveedores ORDER BY Codigo DESC", CodigoEmpresa);
            }
            catch (Exception e)
            {
                // Errors are reported here, not thrown, and Valor is still returned, so callers
                // must check Error before trusting the code.
                Error = e.Message;
            }
            return Valor;
        }

        /// <summary>
        /// Id 0 inserts a new address; any other Id updates that row, with Id placed unquoted in
        /// the WHERE. RegistroFiscal is stored in NumRegIdTrib and UsoCfdi in UsoCFDI. The method
        /// returns the error text, which is "" on success.
        /// </summary>
        public string GuardarDireccion(out string Error, int Id, string Sucursal, string CodigoProveedor, string Rfc, string RazonSocial, string Calle, string NoExterior, string NoInterior, 
            string Colonia, string Localidad, string Referencia, string Municipio, string EntidadFederativa, string Pais, string CodigoPostal, string Telefono, string Celular, 
            string Correo, string CodigoVendedor, string CodigoRuta, string DiaVisita, string FormaPago, string NumCtaPago, string CodigoMoneda, string CuentaContable, 
            string FechaCreacion, string UsuarioCreacion, string FechaModificacion, string UsuarioModificacion, string RegistroFiscal, string UsoCfdi, string CodigoBanco)
        {
            // As in GuardarProveedor, the passed dates are replaced by the current time before
            // being formatted.
            FechaModificacion = Funcion.FechaActual();
            FechaCreacion = FechaModificacion;
            String formatoFecha = Funcion.DatoConfiguracion("formatoFecha", "");
            Error = "";
            // The insert writes UsuarioCreacion into both user columns. The update leaves the
            // creation columns untouched and writes UsuarioCreacion as UsuarioModificacion.
            if (Id == 0)
                Instruccion = "INSERT INTO [Tabla]proveedoresdireccion (Sucursal,CodigoProveedor,Rfc,RazonSocial,Calle,NoExterior,NoInterior,Colonia,Localidad, Referencia,Municipio,EntidadFederativa,Pais,CodigoPostal,Telefono,Celular,Correo,CodigoVendedor,CodigoRuta,DiaVisita,FormaPago,NumCtaPago,CodigoMoneda,CuentaContable,FechaCreacion,UsuarioCreacion,FechaModificacion,UsuarioModificacion, NumRegIdTrib, UsoCFDI, CodigoBanco )" +
                    "VALUES('" + Escapar(Sucursal) + "','" + Escapar(CodigoProveedor) + "','" + Escapar(Rfc) + "','" + Escapar(RazonSocial) + "','" + Escapar(Calle) + "','" + Escapar(NoExterior) + "','" + Escapar(NoInterior) + "','" + Escapar(Colonia) + "','" + Escapar(Localidad) + "','" + Escapar(Referencia) + "','" + Escapar(Municipio) + "','" + Escapar(EntidadFederativa) + "','" + Escapar(Pais) + "','" + Escapar(CodigoPostal) + "','" + 
                    Escapar(Telefono) + "','" + Escapar(Celular) + "','" + Escapar(Correo) + "','" + Escapar(CodigoVendedor) + "','" + Escapar(CodigoRuta) + "','" + Escapar(DiaVisita) + "','" + Escapar(FormaPago) + "','" + Escapar(NumCtaPago) + "','" + Escapar(CodigoMoneda) + "','" + Escapar(CuentaContable) + "','" + Convert.ToDateTime(FechaCreacion).ToString(formatoFecha) + "','" + Escapar(UsuarioCreacion) + "','" + Convert.ToDateTime(FechaModificacion).ToString(formatoFecha) + "','" + Escapar(UsuarioCreacion) + "','" + Escapar(RegistroFiscal) + "','" + Escapar(UsoCfdi) + "','" + Escapar(CodigoBanco) + "')";
            else
            Instruccion = Instruccion = " UPDATE [Tabla]proveedoresdireccion SET Sucursal='" + Escapar(Sucursal) + "',CodigoProveedor='" + Escapar(CodigoProveedor) + "',Rfc='" + Escapar(Rfc) + "',RazonSocial='" + Escapar(RazonSocial) + "',Calle='" + Escapar(Calle) +
                    "',NoExterior='" + Escapar(NoExterior) + "',NoInterior='" + Escapar(NoInterior) +
                    "',Colonia='" + Escapar(Colonia) + "',Localidad='" + Escapar(Localidad) + "',Referencia='" + Escapar(Referencia) + "',Municipio='" + Escapar(Municipio) + "',EntidadFederativa='" + Escapar(EntidadFederativa) + "',Pais='" + Escapar(Pais) + "',CodigoPostal='" + Escapar(CodigoPostal) + 
                    "',Telefono='" + Escapar(Telefono) + "',Celular='" + Escapar(Celular) + "',Correo='" + Escapar(Correo) + "',CodigoVendedor='" + Escapar(CodigoVendedor) + "',CodigoRuta='" + Escapar(CodigoRuta) + "',DiaVisita='" + Escapar(DiaVisita) + "',FormaPago='" + Escapar(FormaPago) + 
                    "',NumCtaPago='" + Escapar(NumCtaPago) + "',CodigoMoneda='" + Escapar(CodigoMoneda) + "',CuentaContable='" + Escapar(CuentaContable) + 
                    "',UsuarioModificacion='" + Escapar(UsuarioCreacion) + 
                    "',FechaModificacion='" + Convert.ToDateTime(FechaModificacion).ToString(formatoFecha) + "', NumRegIdTrib='" + Escapar(RegistroFiscal) + "', UsoCFDI='" + Escapar(UsoCfdi) + "', CodigoBanco='" + Escapar(CodigoBanco) + "' WHERE Id = " + Id;            

            try
            {
                Funcion.RegistroModificado(Instruccion, "proveedoresdireccion");
            }
            catch (Exception e)
            {
                // The same message is both stored in Error and returned, so callers may use either
                // one.
                Error = e.Message;
            }
            return Error;
        }

        /// <summary>
        /// Condicion, OrdenarPor and TipoOrden are inserted as written, so callers pass SQL
        /// fragments. With defaults and Limite 10 the query ends with "ORDER BY Id DESC LIMIT 10";
        /// a Limite of 0 or less returns every row.
        /// </summary>
        public DataTable ListarDirecciones(string Condicion, int Limite, string OrdenarPor = "Id", string TipoOrden = "DESC", string CodigoEmpresa = "")
        {
            string Error = "";

            Instruccion = "SELECT *  FROM [Tabla]proveedoresdireccion";
            // An empty Condicion means no WHERE clause, so every address is returned.
            if (Condicion != "")
            {
                Instruccion += " WHERE " + Condicion;
            }
            Instruccion += " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";
            if (Limite > 0)
            {
                Instruccion += " LIMIT " + Limite;
            }

            try
            {
             return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception e)
            {
                // Only the message survives the rethrow, and the Error filled by
                // RegistroConsultado is discarded.
                throw new Exception(e.Message);
            }
            finally
            {
              
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order. Each one sets Error to its own message before testing,
        /// so the message left behind belongs to the first check that fails, and Error is cleared
        /// only when all pass. For example, NombreEmpresa "ACME", RazonSocial "ACME SA", Pais "MX"
        /// and a 14-character Rfc leave "El campo RFC es incorrecto.".
        /// </summary>
        protected void ComprobarDatos(out string Error, string Id, string Codigo, string NombreEmpresa, string Rfc, string RazonSocial, string Pais, string Accion, 
            string CodigoEmpresa)
        {
            string Resultados = "";
            Error = "Los campos marcados con * son obligatorios.";

            bool Entrar = true;

            // Only the empty string counts as missing; a null value passes this check.
            if (NombreEmpresa == "" || RazonSocial == "" || Pais == "")
            {
                Entrar = false;
            }

            if (Entrar == true)
            {
                Error = "El campo RFC es incorrecto.";
                // Only a maximum of 13 characters is enforced, and a null Rfc throws here.
                if (Rfc.Length > 13)
                {
                    Entrar = false;
                }
            }

            if (Entrar == true)
            {
                if (Accion == "Agregar")
                {
                    // The ''<>'code' test makes the query match nothing when Codigo is empty, so
                    // an empty code never counts as a duplicate.
                    Resultados = Funcion.DatoTablas("SELECT Codigo FROM [Tabla]proveedores WHERE ''<>'" + Escapar(Codigo) + "' AND Codigo='" + Escapar(Codigo) + "'", CodigoEmpresa);
                    Error = "Ya existe un proveedor registrado con ese Código.";
                    if (Resultados != "")
                    {
                        Entrar = false;
                    }
                }
            }

            if (Entrar == true)
            {
                if (Accion == "Modificar")
                {
                    // Leaving out the row's own Id lets an edit keep its current code without
                    // being flagged as a duplicate.
                    Resultados = Funcion.DatoTablas("SELECT Codigo FROM [Tabla]proveedores WHERE ''<>'" + Escapar(Codigo) + "' AND Codigo='" + Escapar(Codigo) + "' AND Id <> '" + Escapar(Id) + "'", CodigoEmpresa);
                    Error = "Ya existe un proveedor registrado con ese Código.";
                    if (Resultados != "")
                    {
                        Entrar = false;
                    }
                }
            }


            // Error becomes empty only here, which is how Guardar and ActualizarProveedor tell
            // success from failure.
            if (Entrar == true)
                Error = "";
        }
        

        /// <summary>
        /// The ProveedoresConsultar permission is checked for UsuarioCreacion in CodigoEmpresa. Any
        /// result other than "1" returns null with Error still empty. Otherwise the method builds a
        /// filtered, ordered and paged listing.
        /// </summary>
        public DataTable Listar(out string Error, string Condicion, int Limite, string OrdenarPor = "Codigo", string TipoOrden = "DESC", string Filtros = "", string Buscar = "",
           string Paginacion = "1", string CodigoEmpresa = "", string UsuarioCreacion = "")
        {
            Error = "";
            clsAccesoDatos Datos = new clsAccesoDatos();
            clsAutorizacion Autorizacion = new clsAutorizacion();
            clsCatalogos Catalogo = new clsCatalogos();
            string Validar = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "ProveedoresConsultar", CodigoEmpresa);
            if (Validar == "1")
            {
                string CondicionOld = Condicion;
                // Condicion is replaced by whatever CondicionListado builds from Filtros and
                // Buscar. The caller's original condition is kept in CondicionOld and merged
                // below: "C.Estado='Activo'" plus "X" gives "C.Estado='Activo' AND (X)".
                Catalogo.CondicionListado(out Condicion, Filtros, Buscar, "");
                if (Condicion == "")
                    Condicion = CondicionOld;
                else
                    Condicion = (string.IsNullOrEmpty(CondicionOld) ? "" : CondicionOld + " AND ") + "(" + Condicion + ")";

                // Instruccion briefly holds a configured column list for Proveedores with an empty
                // Usuario. It is spliced between CodigoAleatorio and ",C.Estado", so it must be
                // empty or start with a comma.
                Instruccion = Funcion.DatoConfiguracion("Campos", "", " Referencia = 'Proveedores' AND Usuario = '' ", "");

                // A supplier with several joined addresses appears once per address. Addresses
                // whose Sucursal matches '%x_x%' are left out of the join.
                Instruccion = "SELECT Codigo,CodigoAleatorio" + Instruccion + ",C.Estado FROM [Tabla]proveedores C LEFT JOIN [Tabla]ProveedoresDireccion D ON D.CodigoProveedor = C.Codigo AND D.Sucursal NOT LIKE '%x_x%'";
                if (Condicion != "")
                {
                    Instruccion += " WHERE " + Condicion;
                }
                Instruccion += " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";
 
                // The finished query, already ordered, is rewritten for the page given by
                // Paginacion with Limite rows.
                Instruccion = Catalogo.PaginacionListado(Instruccion,  Limite, Paginacion);

                try
                {
                    return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Id is matched against the Codigo column, not Id. When no row matches, Rows[0] throws,
        /// the catch puts the message in Error, and the method returns null.
        /// </summary>
        public DataRow Seleccionar(out string Error, string Id, string CodigoEmpresa)
        {
            Instruccion = "SELECT * FROM [Tabla]proveedores WHERE Codigo='" + Escapar(Id) + "'";

            try
            {
                Error = "";
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
            }
            catch (Exception e)
            {
                Error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// IdDir is appended after the active-supplier filter as written, so it must be empty or
        /// start with AND, for example " AND D.Id = 5". Only the first row is returned, and an
        /// inactive or unknown supplier yields null with the message in Error.
        /// </summary>
        public DataRow SeleccionarProvDir(out string Error, string Id, string IdDir, string CodigoEmpresa)
        {
            Instruccion = "SELECT P.Codigo,D.Id, D.NumCtaPago, D.Correo, P.PrecioPreferente, CodigoAleatorio,D.RazonSocial, NombreEmpresa,Calle, NoExterior, NoInterior,MetodoDePago,DiasCredito, CodigoMoneda, M.TipoCambio, D.FormaPago FROM [Tabla]proveedores P LEFT JOIN [Tabla]proveedoresdireccion D ON P.Codigo = D.CodigoProveedor LEFT JOIN [Tabla]moneda M ON D.CodigoMoneda = M.Codigo" +
                "  WHERE P.Codigo='" + Escapar(Id) + "' and P.Estado='Activo' " + IdDir;
            try
            {
                Error = "";
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
            }
            catch (Exception e)
            {
                Error = e.Message;
                return null;
            }
        }
       

        /// <summary>
        /// Campos is a raw column list that can use the aliases c for suppliers and e for
        /// addresses. With Limite above 0 the query takes TOP n rows and joins only active
        /// addresses; otherwise it returns all rows and joins every address.
        /// </summary>
        public DataTable ListadoAutocompletar(string Campos, string Condicion, int Limite, string CodigoEmpresa)
        {
            string Error = "";
            if (Limite > 0)
                Instruccion = "SELECT TOP " + Limite + " " + Campos + " FROM [Tabla]proveedores c LEFT JOIN [Tabla]proveedoresdireccion e ON c.codigo=e.codigoProveedor AND E.Estado = 'Activo'";
            else
                Instruccion = "SELECT " + Campos + " FROM [Tabla]proveedores  c LEFT JOIN [Tabla]proveedoresdireccion e ON c.codigo=e.codigoproveedor ";

            if (Condicion != "")
                Instruccion = Instruccion + " WHERE " + Condicion;
           
            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// The supplier Id is resolved through ObtenerId and then its row is read. An unresolved
        /// search becomes Id 0; if no row matches, Rows[0] throws to the caller, because nothing is
        /// caught here. Both Error values are discarded.
        /// </summary>
        public void SeleccionarProveedor(string Buscar, out DataRow Datos, string TipoBusqueda = "", string CodigoEmpresa = "")
        {
            DataTable TablaDatos = new DataTable();
            string Error;
            string IdProveedor;
            ObtenerId(out Error, out IdProveedor, Buscar, TipoBusqueda, CodigoEmpresa);

            Instruccion = string.Format("SELECT * FROM [Tabla]proveedores WHERE Id={0}", IdProveedor);
            TablaDatos = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);

            Datos = TablaDatos.Rows[0];
        }

        /// <summary>
        /// An empty Id means insert; otherwise the update places Id unquoted in its WHERE.
        /// Validation runs first, and on failure the Id comes back unchanged with nothing written.
        /// </summary>
        public string Guardar(out string Error, string Id, string Codigo, string NombreEmpresa, string Rfc, string RazonSocial, string Calle, string NoExterior, string NoInterior, string Colonia,
            string Localidad, string Referencia, string Municipio, string Estado, string Pais, string CodigoPostal, string Telefono, string Celular, string Correo,
            string PrecioPreferente, string CondicionPago, string DiasCredito, string LimiteCredito, string Vendedor, string Ruta, string NumCtaPago,
            string Adicional1, string Adicional2, string Adicional3, string Adicional4, string Adicional5, string MetodoDePago, string CodigoEmpresa, string UsuarioCreacion)
        {
            string tipo = "Modificar";
            if (Id == "") tipo = "Agregar";

            ComprobarDatos(out Error, Id, Codigo, NombreEmpresa, Rfc, RazonSocial, Pais, tipo, CodigoEmpresa);

            if (Error != "")
                return Id;
            else
            {
                if (Id == "")
                {
                    Instruccion = "INSERT INTO [Tabla]proveedores (Codigo, NombreEmpresa, Rfc, RazonSocial, Calle, NoExterior, NoInterior, Colonia, Localidad, Referencia, "
                    + "Municipio, Estado, Pais, CodigoPostal, Telefono, Celular, Correo, "
                    + "PrecioPreferente, CondicionPago, DiasCredito, LimiteCredito, Vendedor, Ruta, NumCtaPago," +
                    "Adicional1, Adicional2, Adicional3, Adicional4,  Adicional5, FechaModificacion, MetodoDePago)" +
                    " VALUES ('" + Escapar(Codigo) + "','" + Escapar(NombreEmpresa) + "','" + Escapar(Rfc) + "','" + Escapar(RazonSocial) + "','" + Escapar(Calle) + "','" + Escapar(NoExterior) + "',"
                    + "'" + Escapar(NoInterior) + "','" + Escapar(Colonia) + "','" + Escapar(Localidad) + "','" + Escapar(Referencia) + "',"
                    + "'" + Escapar(Municipio) + "','" + Escapar(Estado) + "','" + Escapar(Pais) + "','" + Escapar(CodigoPostal) + "','" + Escapar(Telefono) + "','" + Escapar(Celular) + "',"
                    + "'" + Escapar(Correo) + "','" + Escapar(PrecioPreferente) + "','" + Escapar(CondicionPago) + "','" + Escapar(DiasCredito) + "',"
                    + "'" + Escapar(LimiteCredito) + "','" + Escapar(Vendedor) + "','" + Escapar(Ruta) + "','" + Escapar(NumCtaPago) + "'"
                    + ",'" + Escapar(Adicional1) + "','" + Escapar(Adicional2) + "','" + Escapar(Adicional3) + "','" + Escapar(Adicional4) + "',"
                    + "'" + Escapar(Adicional5) + "','" + Funcion.FechaActual() + "','" + Escapar(MetodoDePago) + "')";
                }
                else
                {
                    Instruccion = "UPDATE [Tabla]proveedores SET Codigo='" + Escapar(Codigo) + "'"
                         + ",NombreEmpresa='" + Escapar(NombreEmpresa) + "',Rfc='" + Escapar(Rfc) + "',RazonSocial='" + Escapar(RazonSocial) + "',Calle='" + Escapar(Calle) + "',NoExterior='" + Escapar(NoExterior) + "',"
                         + "NoInterior='" + Escapar(NoInterior) + "',Colonia='" + Escapar(Colonia) + "',Localidad='" + Escapar(Localidad) + "',Referencia='" + Escapar(Referencia) + "',Municipio='" + Escapar(Municipio) + "',"
                         + "Estado='" + Escapar(Estado) + "',Pais='" + Escapar(Pais) + "',CodigoPostal='" + Escapar(CodigoPostal) + "',Telefono='" + Escapar(Telefono) + "',Celular='" + Escapar(Celular) + "',Correo='" + Escapar(Correo) + "',"
                         + "PrecioPreferente='" + Escapar(PrecioPreferente) + "',CondicionPago='" + Escapar(CondicionPago) + "',DiasCredito='" + Escapar(DiasCredito) + "',LimiteCredito='" + Escapar(LimiteCredito) + "',Vendedor='" + Escapar(Vendedor) + "',"
                         + "Ruta='" + Escapar(Ruta) + "',NumCtaPago='" + Escapar(NumCtaPago) + "',Adicional1='" + Escapar(Adicional1) + "',Adicional2='" + Escapar(Adicional2) + "',Adicional3='" + Escapar(Adicional3) + "',"
                         + "Adicional4='" + Escapar(Adicional4) + "',Adicional5='" + Escapar(Adicional5) + "',FechaModificacion='" + Funcion.FechaActual() + "',MetodoDePago='" + Escapar(MetodoDePago) + "'"
                         + " WHERE Id=" + Id;
                }
                try
                {
                    // Id is replaced by RegistroModificado's result, and that value is both logged
                    // and returned.
                    Id = Funcion.RegistroModificado(Instruccion, "proveedores");
                    // The log reference is the SQL text with every apostrophe removed. If logging
                    // throws, Error is set even though the supplier row was already written.
                    RActividades.Agregar(Id, "Proveedores", tipo, UsuarioCreacion, Instruccion.Replace("'", ""));
                }
                catch (Exception e)
                {
                    Error = e.Message;
                }

                return Id;
            }
        }

        /// <summary>
        /// Deletes by Id with no validation or activity log. Any failure is rethrown with only its
        /// message.
        /// </summary>
        public void Eliminar(string Id)
        {
            Instruccion = "DELETE FROM [Tabla]proveedores WHERE Id = '" + Escapar(Id) + "'";

            try
            {
                Funcion.RegistroModificado(Instruccion, "proveedores");
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// An Id of "" or "0" means insert. A Codigo of "" or "0" is filled from a new Id
        /// consecutive on insert, or from the Id itself on update: Id "25" with Codigo "" stores
        /// Codigo "25". Inserts always set PrecioPreferente to 'Precio1'.
        /// </summary>
        public string ActualizarProveedor(out string Error, string Id, string Codigo, string NombreEmpresa, string Rfc, string RazonSocial, string Calle, string NoExterior, string NoInterior, string Colonia,
              string Municipio, string Estado, string Pais, string CodigoPostal, string Telefono, string Celular, string Correo, string NumCtaPago, string CodigoEmpresa)
        {
            // This local Folio hides the class field of the same name within this method.
            clsFolios Folio = new clsFolios();
            string Valor = "";
            string tipo = "Modificar";
            if (Id == "" || Id == "0") tipo = "Agregar";

            ComprobarDatos(out Error, Id, Codigo, NombreEmpresa, Rfc, RazonSocial, Pais, tipo,CodigoEmpresa);

            if (Error != "")
                return Id;
            else
            {
                Valor = Id;
                if (Codigo == "" || Codigo == "0")
                {
                    if(Id == "" || Id == "0")
                        Codigo = Folio.Consecutivo("proveedores", "Id", "Id");
                    else
                        Codigo = Id;
                }

                if (Id == "" || Id == "0")
                {
                    Instruccion = "INSERT INTO [Tabla]proveedores (Codigo, NombreEmpresa, Rfc, RazonSocial, Calle, NoExterior, NoInterior, Colonia, Municipio, Estado, Pais, CodigoPostal, Telefono, Celular, Correo, PrecioPreferente,NumCtaPago, FechaModificacion)" +
                        " VALUES ('" + Escapar(Codigo) + "','" + Escapar(NombreEmpresa) + "','" + Escapar(Rfc) + "','" + Escapar(RazonSocial) + "','" + Escapar(Calle) + "','" + Escapar(NoExterior) + "','" + Escapar(NoInterior) + "','" + Escapar(Colonia) + "','" + Escapar(Municipio) + "','" + Escapar(Estado) + "'" +
                        ",'" + Escapar(Pais) + "','" + Escapar(CodigoPostal) + "','" + Escapar(Telefono) + "','" + Escapar(Celular) + "','" + Escapar(Correo) + "','Precio1','" + Escapar(NumCtaPago) + "','" + Funcion.FechaActual() + "')";
                }
                else
                {
                    Instruccion = "UPDATE [Tabla]proveedores SET Rfc='" + Escapar(Rfc) + "',RazonSocial='" + Escapar(RazonSocial) + "',Calle = '" + Escapar(Calle) + "',NoExterior = '" + Escapar(NoExterior) + "', NoInterior = '" + Escapar(NoInterior) + "',Colonia = '" + Escapar(Colonia) + "'" +
                        ", Codigo = '" + Escapar(Codigo) + "',Celular = '" + Escapar(Celular) + "',Municipio = '" + Escapar(Municipio) + "',NombreEmpresa = '" + Escapar(NombreEmpresa) + "',Estado = '" + Escapar(Estado) + "'" +
                        ", Pais = '" + Escapar(Pais) + "',CodigoPostal = '" + Escapar(CodigoPostal) + "',Telefono = '" + Escapar(Telefono) + "', Correo = '" + Escapar(Correo) + "',NumCtaPago = '" + Escapar(NumCtaPago) + "',FechaModificacion = '" + Funcion.FechaActual() + "' WHERE Id=" + Id;
                }
                try
                {
                    Id = Funcion.RegistroModificado(Instruccion, "proveedores");
                }
                catch (Exception e)
                {
                    Error = e.Message;
                }

                // On update the caller's Id is returned; on insert the method returns
                // RegistroModificado's result instead.
                if (Valor != "" && Valor != "0")
                    Id = Valor;
                return Id;
            }
        }

        /// <summary>
        /// With no TipoBusqueda, CadenaTexto is split on dots and the second piece becomes the Id:
        /// "ACME.17" gives "17", and "a.b.c" gives "b". Text with no dot, or null text, throws
        /// inside the try and fills Error. With a TipoBusqueda, the Id is looked up by Codigo
        /// instead.
        /// </summary>
        public void ObtenerId(out string Error, out string IdProveedor, string CadenaTexto, string TipoBusqueda = "", string CodigoEmpresa = "")
        {
            IdProveedor = "";
            Error = "";
            try
            {
                if (TipoBusqueda == "")
                {
                    string[] buscar;
                    buscar = CadenaTexto.Split('.');
                    IdProveedor = buscar[0]; //no se ocupa
                    IdProveedor = buscar[1];
                }
                else
                {
                    IdProveedor = Funcion.DatoTablas("SELECT Id FROM [Tabla]proveedores WHERE Codigo = '" + Escapar(CadenaTexto) + "' ", CodigoEmpresa);
                }
            }
            catch (Exception e)
            {
                Error = e.Message;
            }

            // Any failure or missing match leaves "0", so callers always receive a number they can
            // place in WHERE Id=.
            if (IdProveedor == "") IdProveedor = "0";
        }
    }
    class clsprueba
    {
    }
}
