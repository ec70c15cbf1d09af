/*
 * Manages employee records in the nominaempleados table of a company's database: listing, lookup,
 * validation, saving, soft deletion and an integrated daily salary figure. Every query is built as
 * a SQL string in the shared Instruccion field and run through the clsAccesoDatos instance
 * Funcion, with text values passed through TextoSeguro first. Guardar calls ComprobarDatos before
 * it writes anything and stops on the first error message. Eliminar renames a record's Codigo with
 * an x_x prefix rather than removing it, and the duplicate checks and new-code generation skip any
 * Codigo containing x_x. CalcularSDI multiplies a base salary by a factor chosen by seniority and
 * a stored FactorNomina setting, then truncates the result with Truncate.
 */
using System;
using System.Data;
using System.Web;
using System.Data.Sql;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Drawing.Imaging;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime;
using ThoughtWorks.QRCode;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Security.Cryptography;
using Microsoft.Reporting.WebForms;
using Ionic.Zip;
using DrasaLor.clsSelvenix;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// The class derives from Page but is used here only as a holder of data methods that share the
    /// fields below.
    /// </summary>
    public class clsEmpleados : System.Web.UI.Page
    {
        /// <summary>
        /// One data-access object serves every method of an instance, so all queries go through the
        /// same Funcion.
        /// </summary>
        private clsAccesoDatos Funcion = new clsAccesoDatos();
        /// <summary>
        /// This is a shared scratch buffer for SQL text. Each method overwrites it before use, so
        /// its value never carries over from one call to the next.
        /// </summary>
        string Instruccion;
        
        /// <summary>
        /// The listing runs only when the user holds the EmpleadosConsultar permission for the
        /// company. Otherwise it returns null and leaves Error empty, so callers must check for
        /// null as well as for an error message.
        /// </summary>
        public DataTable Listar(out string Error, string Condicion, int Limite, string OrdenarPor = "COdigo", string TipoOrden = "DESC", string Filtros = "", string Buscar = "", string Paginacion = "1", string CodigoEmpresa = "", string UsuarioCreacion = "")
        {
            Error = "";
            clsAutorizacion ValidarPermiso = new clsAutorizacion();
            clsCatalogos Catalogo = new clsCatalogos();

            // ValidaPermiso is treated as granting access only when it returns the exact string
            // "1". Any other value denies the listing.
            string Autorizado = ValidarPermiso.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "EmpleadosConsultar", CodigoEmpresa);
            if (Autorizado == "1")
            {
                string CondicionInicial = Condicion;
                // CondicionListado replaces Condicion with a filter built from Filtros and Buscar.
                // The caller's original condition is saved first so it can be merged back in
                // afterwards.
                Catalogo.CondicionListado(out Condicion, Filtros, Buscar, "");
                if (Condicion == "")
                {
                    Condicion = CondicionInicial;
                }
                else
                {
                    // When both exist, they are joined with AND. For example, a built filter A and
                    // a caller condition B become "A AND B". If only one exists, that one is used
                    // alone.
                    if (CondicionInicial != "") Condicion = Condicion + " AND " + CondicionInicial;
                }
                Instruccion = "SELECT Codigo,RazonSocial,Rfc, Departamento,Estado FROM [Tabla]nominaempleados";

                if (Condicion != "")
                {
                    Instruccion = Instruccion + " WHERE " + Condicion;
                }

                // OrdenarPor and TipoOrden are appended verbatim. The ORDER BY must be in place
                // before PaginacionListado wraps the statement, so that every page follows the
                // same order.
                Instruccion = Instruccion + " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";
                Instruccion = Catalogo.PaginacionListado(Instruccion, Limite, Paginacion);

                try
                {
                    return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
                }
                catch (Exception exc)
                {
                    // Only the message of the original exception is carried into the new one.
                    throw new Exception(exc.Message);
                }
                finally { }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Each check first sets Error to its message and then returns if the check fails, so the
        /// first failing rule's message is what the caller sees. Error is cleared only when every
        /// check passes.
        /// </summary>
        protected void ComprobarDatos(out string Error, string Id, string Curp, string Rfc, string TipoRegimen, string PeriodicidadPago, string NumEmpleado, string Clabe, string Accion, string Estado, string TipoContrato, string RegistroPatronal, string NumSeguridadSocial, string FechaInicioRelLaboral, string RiesgoPuesto, string SalarioDiarioIntegrado, string CodigoEmpresa)
        {
            // Rfc must be exactly 13 characters and Curp exactly 18. A 12-character Rfc fails
            // here.
            Error = "Los campos marcados con * son obligatorios.";
            if (Curp == "" || PeriodicidadPago == "" || TipoRegimen == "" || NumEmpleado == "")
            {
                return;
            }
            Error = "El campo CURP debe ser de 18 caracteres.";
            if (Curp.Length != 18)
            {
                return;
            }
            Error = "El campo RFC es incorrecto.";
            if (Rfc.Length != 13)
            {
                return;
            }            
            Error = "El campo Estado es obligatorio.";
            if (Estado == "")
            {
                return;
            }
            Error = "Si el tipo de contrato es del 01 al 08, estos datos deben existir: Registro patronal, Numero de seguridad social, Inicio de relaciones laborales, Riesgo de puesto, Salario diario integrado.";
            // The five labour fields are required only for contract types "01" through "08". Any
            // other type, including an empty one, skips this check.
            if (TipoContrato == "01" || TipoContrato == "02" || TipoContrato == "03" || TipoContrato == "04" || TipoContrato == "05" || TipoContrato == "06" || TipoContrato == "07" || TipoContrato == "08")
            {
                if(RegistroPatronal == "" || NumSeguridadSocial == "" || FechaInicioRelLaboral == "" || RiesgoPuesto == "" || SalarioDiarioIntegrado == "")
                {
                    return;
                }
            }

            string Resultado;
            // When adding, any live employee with the same NumEmpleado is a duplicate. Renamed
            // deleted rows (Codigo containing x_x) and rows whose Estado is Eliminado are ignored.
            if (Accion == "Agregar")
            {
                Resultado = Funcion.DatoTablas("SELECT NumEmpleado FROM [Tabla]nominaempleados WHERE  NumEmpleado='" + TextoSeguro(NumEmpleado) + "' AND Estado <>'Eliminado' AND Codigo NOT LIKE '%x_x%' ", CodigoEmpresa);
                Error = "Ya existe un empleado registrado con ese número.";
                if (Resultado != "")
                {
                    return;
                }
            }
            if (Accion == "Modificar")
            {
                // When modifying, the record being edited is excluded by its Codigo, so saving an
                // employee with its own unchanged number does not count as a duplicate.
                Resultado = Funcion.DatoTablas("SELECT NumEmpleado FROM [Tabla]nominaempleados WHERE  NumEmpleado='" + TextoSeguro(NumEmpleado) + "' AND Codigo <> '" + TextoSeguro(Id) + "' AND Estado <>'Eliminado' AND Codigo NOT LIKE '%x_x%' ", CodigoEmpresa);
                Error = "Ya existe un empleado registrado con ese número.";
                if (Resultado != "")
                {
                    return;
                }
            }

            // Reaching this point means every rule passed. The empty string is the success signal
            // that Guardar tests.
            Error = "";
        }
        /// <summary>
        /// If no row matches, Rows[0] throws. The catch then puts the exception message in Error
        /// and returns null.
        /// </summary>
        public DataRow Seleccionar(out string Error, string Codigo, string CodigoEmpresa)
        {
            Instruccion = "SELECT * FROM [Tabla]nominaempleados WHERE Codigo='" + TextoSeguro(Codigo) + "'";
            try
            {
                Error = "";
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
            }
            catch (Exception exc)
            {
                Error = exc.Message;
                return null;
            }
        }
        /// <summary>
        /// Buscar is expected to hold the id before the first dot, for example "12.Name" gives the
        /// id "12". Datos is null whenever no id is found or no row matches.
        /// </summary>
        public void SeleccionarEmpleado(string Buscar, out DataRow Datos, out string IdEmpleado, string CodigoEmpresa)
        {
            DataTable Tabla = new DataTable();
            ObtenerId(out string Error, out IdEmpleado, Buscar);
            // The placeholder text "Buscar empleado por nombre" contains no dot, so ObtenerId
            // returns it whole as the id. That is why it is rejected here alongside "0".
            if (IdEmpleado != "0" && IdEmpleado != "Buscar empleado por nombre")
            {
                Instruccion =string.Format("SELECT * FROM [Tabla]nominaempleados WHERE Codigo='{0}'",TextoSeguro(IdEmpleado));
                Tabla = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
                Datos = (Tabla != null && Tabla.Rows.Count > 0) ? Tabla.Rows[0] : null;
            }
            else
            {
                Datos = null;
            }
        }
        /// <summary>
        /// The id is everything before the first dot. Input with no dot yields the whole string,
        /// and empty input yields "0".
        /// </summary>
        protected void ObtenerId(out string Error, out string IdEmpleado, string CadenaTexto)
        {
            IdEmpleado = "";
            Error = "";
            try
            {
                // A null CadenaTexto throws at Split. The catch stores the exception message, and
                // IdEmpleado then falls back to "0" below.
                string[] Valores = CadenaTexto.Split('.');
                IdEmpleado = Valores[0];
            }

            catch (Exception exc)
            {
                Error = exc.Message;
            }

            if (IdEmpleado == "")
                IdEmpleado = "0";
        }
        /// <summary>
        /// An empty or null Codigo means insert; anything else means update of that Codigo. The
        /// method returns the code saved, or the unchanged input Codigo when validation fails, so a
        /// failed insert returns an empty code.
        /// </summary>
        public string Guardar(out string Error, string CodigoMostrado, string Codigo, string NumEmpleado, string FechaInicioRelLaboral, string RegistroPatronal, string CURP, string TipoRegimen, string NumSeguridadSocial, string Departamento, string Puesto, string TipoContrato, string TipoJornada, string PeriodicidadPago, string SalarioBaseCotApor, string RiesgoPuesto, string SalarioDiarioIntegrado, string Rfc, string RazonSocial, string Calle, string NoExterior, string NoInterior, string Colonia, string Localidad, string Referencia, string Municipio, string EntidadFederativa, string Pais, string CodigoPostal, string Telefono, string Celular, string Correo, string Adicional1, string Adicional2, string Adicional3, string Adicional4, string Adicional5, string CLABE, string Estado, string FechaCreacion, string UsuarioCreacion, string FechaModificacion, string UsuarioModificacion, string Sindicalizado, string Banco, string CodigoEmpresa)
        {
            clsFolios Folio = new clsFolios();
            // Both date parameters are overwritten with the current date from Funcion, so the
            // values passed in are never stored.
            string FechaAux = Funcion.FechaActual();
            FechaModificacion = FechaAux;
            FechaCreacion = FechaAux;
            string Accion = "Modificar";
            if (Codigo == "" || Codigo == null)
                Accion = "Agregar";

            try
            {
                // A start date that FechaFormateada cannot handle becomes empty. With contract
                // types "01" to "08", that empty date then fails the required-field check in
                // ComprobarDatos.
                FechaInicioRelLaboral = Funcion.FechaFormateada(FechaInicioRelLaboral);
            }
            catch
            {
                FechaInicioRelLaboral = "";
            }

            // Validation must run before the new code is generated, so a rejected insert never
            // takes a number from Consecutivo.
            ComprobarDatos(out Error, Codigo, CURP, Rfc, TipoRegimen, PeriodicidadPago, NumEmpleado, CLABE, Accion, Estado, TipoContrato, RegistroPatronal, NumSeguridadSocial, FechaInicioRelLaboral, RiesgoPuesto, SalarioDiarioIntegrado.ToString(), CodigoEmpresa);
            if (Error != "")
                return Codigo;

            if (Codigo == "" || Codigo == null)
            {
                // The next Codigo comes from Consecutivo over nominaempleados. The filter excludes
                // x_x codes so renamed deleted rows do not affect the sequence.
                Codigo = Folio.Consecutivo("nominaempleados", "Codigo", "Codigo", "", "", " Codigo NOT LIKE '%x_x%'", "", "");
                // New employees always start as Activo, whatever Estado was passed in.
                Estado = "Activo";
                Instruccion = "INSERT INTO [Tabla]nominaempleados " +
                        "(Codigo,NumEmpleado,FechaInicioRelLaboral,RegistroPatronal,CURP,TipoRegimen,NumSeguridadSocial,Departamento,Puesto,TipoContrato,TipoJornada,PeriodicidadPago,SalarioBaseCotApor,RiesgoPuesto,SalarioDiarioIntegrado,Rfc,RazonSocial,Calle,NoExterior,NoInterior,Colonia,Localidad,Referencia,Municipio,EntidadFederativa,Pais,CodigoPostal,Telefono,Celular,Correo,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,CLABE,Estado,FechaCreacion,UsuarioCreacion,FechaModificacion,UsuarioModificacion,Sindicalizado, Banco) " +
                        "VALUES ('" + TextoSeguro(Codigo) + "'," +
                        "'" + TextoSeguro(NumEmpleado) + "'," +
                        "'" + TextoSeguro(FechaInicioRelLaboral) + "'," +
                        "'" + TextoSeguro(RegistroPatronal) + "'," +
                        "'" + TextoSeguro(CURP) + "'," +
                        "'" + TextoSeguro(TipoRegimen) + "'," +
                        "'" + TextoSeguro(NumSeguridadSocial) + "'," +
                        "'" + TextoSeguro(Departamento) + "'," +
                        "'" + TextoSeguro(Puesto) + "'," +
                        "'" + TextoSeguro(TipoContrato) + "'," +
                        "'" + TextoSeguro(TipoJornada) + "'," +
                        "'" + TextoSeguro(PeriodicidadPago) + "'," +
                        "'" + TextoSeguro(SalarioBaseCotApor) + "'," +
                        "'" + TextoSeguro(RiesgoPuesto) + "'," +
                        "'" + TextoSeguro(SalarioDiarioIntegrado) + "'," +
                        "'" + TextoSeguro(Rfc) + "'," +
                        "'" + TextoSeguro(RazonSocial) + "'," +
                        "'" + TextoSeguro(Calle) + "'," +
                        "'" + TextoSeguro(NoExterior) + "'," +
                        "'" + TextoSeguro(NoInterior) + "'," +
                        "'" + TextoSeguro(Colonia) + "'," +
                        "'" + TextoSeguro(Localidad) + "'," +
                        "'" + TextoSeguro(Referencia) + "'," +
                        "'" + TextoSeguro(Municipio) + "'," +
                        "'" + TextoSeguro(EntidadFederativa) + "'," +
                        "'" + TextoSeguro(Pais) + "'," +
                        "'" + TextoSeguro(CodigoPostal) + "'," +
                        "'" + TextoSeguro(Telefono) + "'," +
                        "'" + TextoSeguro(Celular) + "'," +
                        "'" + TextoSeguro(Correo) + "'," +
                        "'" + TextoSeguro(Adicional1) + "'," +
                        "'" + TextoSeguro(Adicional2) + "'," +
                        "'" + TextoSeguro(Adicional3) + "'," +
                        "'" + TextoSeguro(Adicional4) + "'," +
                        "'" + TextoSeguro(Adicional5) + "'," +
                        "'" + TextoSeguro(CLABE) + "'," +
                        "'" + TextoSeguro(Estado) + "'," +
                        "'" + TextoSeguro(FechaCreacion) + "'," +
                        "'" + TextoSeguro(UsuarioCreacion) + "'," +
                        "'" + TextoSeguro(FechaModificacion) + "'," +
                        "'" + TextoSeguro(UsuarioCreacion) + "'," +
                        "'" + TextoSeguro(Sindicalizado) + "'," +
                        "'" + TextoSeguro(Banco) + "')";
                Funcion.RegistroModificado(Instruccion,"","");
                // A non-empty RegistroPatronal from an insert is also stored in the configuration
                // under the name RegistroPatronal. Updates do not store it.
                if(RegistroPatronal != "") Funcion.GuardarenConfiguraciones("RegistroPatronal", RegistroPatronal, "", "", "");
            }
            else
            {
                // The update leaves Estado, FechaCreacion and UsuarioCreacion unchanged, so an
                // edit cannot reactivate a deleted record or change who created it.
                Instruccion = "UPDATE [Tabla]nominaempleados SET " +
                        "NumEmpleado='" + TextoSeguro(NumEmpleado) + "'" +
                        ",FechaInicioRelLaboral='" + TextoSeguro(FechaInicioRelLaboral) + "'" +
                        ",RegistroPatronal='" + TextoSeguro(RegistroPatronal) + "'" +
                        ",CURP='" + TextoSeguro(CURP) + "'" +
                        ",TipoRegimen='" + TextoSeguro(TipoRegimen) + "'" +
                        ",NumSeguridadSocial='" + TextoSeguro(NumSeguridadSocial) + "'" +
                        ",Departamento='" + TextoSeguro(Departamento) + "'" +
                        ",Puesto='" + TextoSeguro(Puesto) + "'" +
                        ",TipoContrato='" + TextoSeguro(TipoContrato) + "'" +
                        ",TipoJornada='" + TextoSeguro(TipoJornada) + "'" +
                        ",PeriodicidadPago='" + TextoSeguro(PeriodicidadPago) + "'" +
                        ",SalarioBaseCotApor='" + TextoSeguro(SalarioBaseCotApor) + "'" +
                        ",RiesgoPuesto='" + TextoSeguro(RiesgoPuesto) + "'" +
                        ",SalarioDiarioIntegrado='" + TextoSeguro(SalarioDiarioIntegrado) + "'" +
                        ",Rfc='" + TextoSeguro(Rfc) + "'" +
                        ",RazonSocial='" + TextoSeguro(RazonSocial) + "'" +
                        ",Calle='" + TextoSeguro(Calle) + "'" +
                        ",NoExterior='" + TextoSeguro(NoExterior) + "'" +
                        ",NoInterior='" + TextoSeguro(NoInterior) + "'" +
                        ",Colonia='" + TextoSeguro(Colonia) + "'" +
                        ",Localidad='" + TextoSeguro(Localidad) + "'" +
                        ",Referencia='" + TextoSeguro(Referencia) + "'" +
                        ",Municipio='" + TextoSeguro(Municipio) + "'" +
                        ",EntidadFederativa='" + TextoSeguro(EntidadFederativa) + "'" +
                        ",Pais='" + TextoSeguro(Pais) + "'" +
                        ",CodigoPostal='" + TextoSeguro(CodigoPostal) + "'" +
                        ",Telefono='" + TextoSeguro(Telefono) + "'" +
                        ",Celular='" + TextoSeguro(Celular) + "'" +
                        ",Correo='" + TextoSeguro(Correo) + "'" +
                        ",Adicional1='" + TextoSeguro(Adicional1) + "'" +
                        ",Adicional2='" + TextoSeguro(Adicional2) + "'" +
                        ",Adicional3='" + TextoSeguro(Adicional3) + "'" +
                        ",Adicional4='" + TextoSeguro(Adicional4) + "'" +
                        ",Adicional5='" + TextoSeguro(Adicional5) + "'" +
                        ",CLABE='" + TextoSeguro(CLABE) + "'" +
                        ",FechaModificacion='" + TextoSeguro(FechaModificacion) + "'" +
                        ",UsuarioModificacion='" + TextoSeguro(UsuarioCreacion) + "'" +
                        ",Sindicalizado='" + TextoSeguro(Sindicalizado) + "'" +
                        ",Banco='" + TextoSeguro(Banco) + "' " +
                        "WHERE Codigo='" + TextoSeguro(Codigo) + "'";
                Funcion.RegistroModificado(Instruccion, "", "");
            }

            return Codigo;
        }
        /// <summary>
        /// Deletion is a rename plus a status change. The row stays in the table, but its Codigo
        /// becomes "x_x" + random text + old code, which frees the old code and keeps the row out
        /// of the duplicate checks.
        /// </summary>
        public void Eliminar(string Codigo, string CodigoEmpresa)
        {
            string CodigoAux = "";
            clsFolios Folio = new clsFolios();
            string Aleatorio = "";
            // A random value of length argument 1 is requested for the company. Its text goes
            // between the x_x prefix and the old code.
            Folio.CodigoAleatorio(out Aleatorio, 1, CodigoEmpresa);
            CodigoAux = "x_x" + Aleatorio + Codigo;
            // Payroll documents that point to the old code are repointed first. After the employee
            // row is renamed, the old code matches nothing, so this update must run before it.
            Instruccion = "UPDATE [Tabla]documentonomina SET ReceptorFacturacion = '" + TextoSeguro(CodigoAux) + "' WHERE ReceptorFacturacion = '" + TextoSeguro(Codigo) + "'";

            Funcion.RegistroModificado(Instruccion, "", "");

            // Both the status and the code change in one statement, so a row is never left marked
            // Eliminado under its old code.
            Instruccion = "UPDATE [Tabla]NominaEmpleados SET Estado = 'Eliminado', Codigo = '" + TextoSeguro(CodigoAux) + "' WHERE Codigo = '" + TextoSeguro(Codigo) + "'";

            try
            {
                Funcion.RegistroModificado(Instruccion,"articulos","");
            }
            catch (Exception exc)
            {
                throw new Exception(exc.Message);
            }
        }
        /// <summary>
        /// Campos and Condicion are placed into the statement as given. A Limite of zero or less
        /// returns every matching row.
        /// </summary>
        public DataTable ListadoAutocompletar(string Campos, string Condicion, int Limite, string CodigoEmpresa)
        {
            string Error = "";

            // TOP is added only for a positive Limite. For example, 10 yields "SELECT TOP 10 ...".
            if (Limite > 0)
                Instruccion = "SELECT TOP " + Limite + " " + Campos + " FROM [Tabla]nominaempleados ";
            else
                Instruccion = "SELECT " + Campos + " FROM [Tabla]nominaempleados ";
            
            if (Condicion != "")
                Instruccion = Instruccion + " WHERE " + Condicion;

            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception exc)
            {
                throw new Exception(exc.Message);
            }
        }

        /// <summary>
        /// SDI is an empty string when the start date or the salary is missing. Otherwise it is the
        /// salary times the integration factor, truncated to two decimals.
        /// </summary>
        public void CalcularSDI(out string SDI, string FechaInicioRel, string SalarioBase, string CodigoEmpresa)
        {
            clsAccesoDatos SQL = new clsAccesoDatos();
            SDI = "";
            int Antiguedad = 0;
            double SalarioIntegrado = 0;
            double FactorIntegracion = 0;
            double Salario = 0;
            DateTime FechaInicio = SQL.Fecha();
            
            if(FechaInicioRel == "" || SalarioBase == "")
            {
                return;
            }

            // DatoTablas is given the name FactorNomina for the company. An empty result defaults
            // to "15", and only "15", "20", "25" and "30" select a table below.
            string FactorNomina = SQL.DatoTablas("FactorNomina", CodigoEmpresa);
            if (FactorNomina == "") FactorNomina = "15";

            if (SalarioBase != "")
            {
                Salario = Convert.ToDouble(SalarioBase);
            }
            if(FechaInicioRel != "")
            {
                FechaInicio = Convert.ToDateTime(FechaInicioRel);
            }

            // Seniority is a difference of calendar years only. A start in December of one year
            // with today in January of the next gives 1.
            Antiguedad = SQL.Fecha().Year - FechaInicio.Year;
            // A zero-year difference is raised to 1, so employees in their first calendar year use
            // the first row of each table.
            if(Antiguedad == 0)
            {
                Antiguedad = 1;
            }

            // Each table matches 1, 2, 3 and 4 years singly and then bands of five up to 34 years.
            // Seniority above 34 or below 1, or a FactorNomina outside the four tables, leaves the
            // factor at 0, which makes SDI "0".
            if(FactorNomina == "15")
            {
                if (Antiguedad == 1) { FactorIntegracion = 1.0452; }
                else if (Antiguedad == 2) { FactorIntegracion = 1.0465; }
                else if (Antiguedad == 3) { FactorIntegracion = 1.0479; }
                else if (Antiguedad == 4) { FactorIntegracion = 1.0493; }
                else if (Antiguedad >= 5 && Antiguedad <= 9) { FactorIntegracion = 1.0506; }
                else if (Antiguedad >= 10 && Antiguedad <= 14) { FactorIntegracion = 1.0520; }
                else if (Antiguedad >= 15 && Antiguedad <= 19) { FactorIntegracion = 1.0534; }
                else if (Antiguedad >= 20 && Antiguedad <= 24) { FactorIntegracion = 1.0547; }
                else if (Antiguedad >= 25 && Antiguedad <= 29) { FactorIntegracion = 1.0561; }
                else if (Antiguedad >= 30 && Antiguedad <= 34) { FactorIntegracion = 1.0575; }
            }
            if (FactorNomina == "20")
            {
                if (Antiguedad == 1) { FactorIntegracion = 1.0589; }
                else if (Antiguedad == 2) { FactorIntegracion = 1.0602; }
                else if (Antiguedad == 3) { FactorIntegracion = 1.0616; }
                else if (Antiguedad == 4) { FactorIntegracion = 1.0630; }
                else if (Antiguedad >= 5 && Antiguedad <= 9) { FactorIntegracion = 1.0643; }
                else if (Antiguedad >= 10 && Antiguedad <= 14) { FactorIntegracion = 1.0657; }
                else if (Antiguedad >= 15 && Antiguedad <= 19) { FactorIntegracion = 1.0671; }
                else if (Antiguedad >= 20 && Antiguedad <= 24) { FactorIntegracion = 1.0684; }
                else if (Antiguedad >= 25 && Antiguedad <= 29) { FactorIntegracion = 1.0698; }
                else if (Antiguedad >= 30 && Antiguedad <= 34) { FactorIntegracion = 1.0712; }
            }
            if (FactorNomina == "25")
            {
                if (Antiguedad == 1) { FactorIntegracion = 1.0726; }
                else if (Antiguedad == 2) { FactorIntegracion = 1.0739; }
                else if (Antiguedad == 3) { FactorIntegracion = 1.0753; }
                else if (Antiguedad == 4) { FactorIntegracion = 1.0767; }
                else if (Antiguedad >= 5 && Antiguedad <= 9) { FactorIntegracion = 1.0780; }
                else if (Antiguedad >= 10 && Antiguedad <= 14) { FactorIntegracion = 1.0794; }
                else if (Antiguedad >= 15 && Antiguedad <= 19) { FactorIntegracion = 1.0808; }
                else if (Antiguedad >= 20 && Antiguedad <= 24) { FactorIntegracion = 1.0821; }
                else if (Antiguedad >= 25 && Antiguedad <= 29) { FactorIntegracion = 1.0835; }
                else if (Antiguedad >= 30 && Antiguedad <= 34) { FactorIntegracion = 1.0849; }
            }
            if (FactorNomina == "30")
            {
                if (Antiguedad == 1) { FactorIntegracion = 1.0863; }
                else if (Antiguedad == 2) { FactorIntegracion = 1.0876; }
                else if (Antiguedad == 3) { FactorIntegracion = 1.0890; }
                else if (Antiguedad == 4) { FactorIntegracion = 1.0904; }
                else if (Antiguedad >= 5 && Antiguedad <= 9) { FactorIntegracion = 1.0917; }
                else if (Antiguedad >= 10 && Antiguedad <= 14) { FactorIntegracion = 1.0931; }
                else if (Antiguedad >= 15 && Antiguedad <= 19) { FactorIntegracion = 1.0945; }
                else if (Antiguedad >= 20 && Antiguedad <= 24) { FactorIntegracion = 1.0958; }
                else if (Antiguedad >= 25 && Antiguedad <= 29) { FactorIntegracion = 1.0972; }
                else if (Antiguedad >= 30 && Antiguedad <= 34) { FactorIntegracion = 1.0986; }
            }

            // For example, a salary of 250 with FactorNomina "20" and 2 years uses 1.0602, giving
            // 265.05.
            SalarioIntegrado = Salario * FactorIntegracion;
            // The product is truncated, not rounded. A result of 261.625 becomes "261.62".
            SDI = Truncate(Convert.ToDecimal(SalarioIntegrado), 2).ToString();
        }
        /// <summary>
        /// The method cuts the decimal text of value to at most length digits without rounding. A
        /// value with no decimal part is returned unchanged.
        /// </summary>
        private decimal Truncate(decimal value, int length)
        {
            // The split is on '.', so the decimal part is found only when value.ToString() uses a
            // dot as its separator.
            string[] Decimales = value.ToString().Split('.');
            if (Decimales.Length < 2)
                return value;
            // For 104.5200 with length 2, the pieces are "104" and "5200", and the result is
            // 104.52. A shorter fraction such as "5" is kept whole.
            if(Decimales[1].Length >= length)
                return Convert.ToDecimal(Decimales[0] + "." + Decimales[1].Substring(0, length));
            else
                return Convert.ToDecimal(Decimales[0] + "." + Decimales[1].Substring(0, Decimales[1].Length));
        }
        /// <summary>
        /// Each single quote is doubled so the value stays inside its quoted SQL literal. For
        /// example, O'Neil becomes O''Neil. Null passes through as null.
        /// </summary>
        private string TextoSeguro(string Valor)
        {
            return Valor == null ? null : Valor.Replace("'", "''");
        }
    }
}
