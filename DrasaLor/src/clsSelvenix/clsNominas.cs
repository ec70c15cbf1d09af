using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// None of the methods use page state. Each one builds SQL text and runs it through
    /// clsAccesoDatos, and most report problems through an out string Error, where an empty string
    /// means success.
    /// </summary>
    public class clsNominas : System.Web.UI.Page
    {
        /// <summary>
        /// Shared data-access object for methods that do not create their own. Several methods
        /// declare a local Acceso that hides this field for their whole body.
        /// </summary>
        private clsAccesoDatos Acceso = new clsAccesoDatos();

        /// <summary>
        /// Holds the SQL statement currently being built. Each method that uses it assigns a new
        /// statement before running it, including methods that call each other, such as
        /// PercepcionesAnteriores calling AgregarPercepciones.
        /// </summary>
        private string Instruccion;

        #region Validaciones
        /// <summary>
        /// Realiza ciertas comprobaciones antes del timbrado
        /// </summary>
        /// <param name="Error"></param>
        /// <param name="Fecha"></param>
        /// <param name="Estado"></param>
        /// <param name="CorreoEnvio"></param>
        /// <param name="LugarExpedicion"></param>
        /// <param name="RfcEmisor"></param>
        /// <param name="RazonSocialEmisor"></param>
        /// <param name="PaisEmisor"></param>
        /// <param name="RegimenFiscal"></param>
        /// <param name="FechaPago"></param>
        /// <param name="FechaInicialPago"></param>
        /// <param name="FechaFinalPago"></param>
        /// <param name="PeriodicidadPago"></param>
        /// <param name="Accion"> Nuevo o Modificar</param>
        protected void ComprobarDatos(out string Error, string Fecha, string Estado, string CorreoEnvio, string LugarExpedicion, string RfcEmisor, string RazonSocialEmisor, string PaisEmisor, string RegimenFiscal, string FechaPago, string FechaInicialPago, string FechaFinalPago, string PeriodicidadPago, string Accion)
        {

            // Each check first loads its message into Error and then returns if the check fails.
            // The first failing check therefore decides the message, and Error is cleared at the
            // end only when every check passed. The required dates are tested before anything
            // else.
            Error = "Estos campos son obligatorios: Serie, Folio, Fecha, Fecha de Pago, Fecha Inicial de Pago, Fecha Final de Pago,  Periodicidad de Pago.";
            if (Fecha == "" || FechaPago == "" || FechaInicialPago == "" || FechaFinalPago == "" || PeriodicidadPago == "")
                return;

            // Only the length is tested, so any five-character value passes. In GuardarNuevo this
            // value is the company's postal code read from the empresas row.
            Error = "Lugar de expedición debe ser el codigo postal del emisor.";
            if (LugarExpedicion.Length != 5)
                return;

            // An empty address skips the format test, so a blank recipient e-mail is accepted.
            // GuardarNuevo always passes "" here.
            Error = "El Correo de quien recibe el documento esta ingresado de forma incorrecta.";
            if (CorreoEnvio != "")
                if (!Acceso.CorreoValido(CorreoEnvio))
                    return;

            // These emitter fields come from the company row that GuardarNuevo loads, so an
            // incomplete company record stops document creation at this point.
            Error = "Falta alguno de los datos de su Empresa, verifíquelo en el catálogo de empresas.";
            if (RegimenFiscal == "" || RfcEmisor == "" || RazonSocialEmisor == "" || PaisEmisor == "")
                return;

            // Only edits check the state. Estado containing "Timbrado" anywhere, or exactly
            // "Cancelado", blocks the edit. GuardarNuevo passes Accion "Nuevo" and Estado "", so
            // creation never reaches this test. Estado must not be null when Accion is
            // "Modificar".
            if (Accion == "Modificar")
            {
                Error = "No puedes modificar un documento Timbrado o Cancelado.";
                if (Estado == "Cancelado" || Estado.Contains("Timbrado"))
                    return;
            }



            Error = "";
        }
        /// <summary>
        /// Unlike ComprobarDatos, this collects every missing field into one message instead of
        /// stopping at the first. Each label ends with " -". FechaDocumento is compared only with
        /// "", not with null. Example: if Serie and Folio are missing, the result is "Verifíque los
        /// siguientes datos: Serie -Folio -".
        /// </summary>
        public void ComprobarInicio(out string Error, string FechaDocumento, string Serie, string Folio, string TipoNomina, string Periodicidad, string FechaInicial, string FechaFinal, string FechaPago)
        {
            Error = "";

            if (FechaDocumento == "")
                Error += "Fecha de documento -";
            if (Serie == "" || Serie == null)
                Error += "Serie -";
            if (Folio == "" || Folio == null)
                Error += "Folio -";
            if (TipoNomina == "" || TipoNomina == null)
                Error += "Tipo de nómina -";
            if (Periodicidad == "" || Periodicidad == null)
                Error += "Periodicidad -";
            if (FechaPago == "" || FechaPago == null)
                Error += "Fecha de pago -";
            if (FechaInicial == "" || FechaInicial == null)
                Error += "Fecha inicial -";
            if (FechaFinal == "" || FechaFinal == null)
                Error += "Fecha final -";

            // The heading is added only when something was missing, so an empty Error still means
            // every field was supplied.
            if (Error != "")
                Error = "Verifíque los siguientes datos: " + Error;




        }
        #endregion

        /// <summary>
        /// Revisa que los datos de la empresa emisora esten correctos
        /// </summary>
        /// <param name="CodigoEmpresa"></param>
        /// <returns></returns>
        public string ComprobarDatosEmisor(string CodigoEmpresa)
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            DataTable tabla = new DataTable();
            string Error = "";
            string Datos = "";
            try
            {
                // The company code must exist. The Rows[0] reads below sit outside the try, so an
                // empty result raises an exception to the caller instead of producing a message.
                tabla = Acceso.RegistroConsultado(out Error, "SELECT RegimenFiscal, Rfc, Curp, CodigoPostal FROM empresas WHERE Codigo='" + CodigoEmpresa + "'", CodigoEmpresa);
            }
            catch (Exception e)
            {
                Error = e.Message;
            }

            if (Error == "")
            {
                // Error holds the heading while Datos collects the missing pieces. The heading is
                // returned only when Datos is not empty.
                Error = "Faltan los siguientes datos del emisor: ";
                // A blank postal code is reported because GuardarNuevo uses this same column as
                // LugarExpedicion.
                if (tabla.Rows[0]["CodigoPostal"].ToString() == "") //Revisamos que el CP sea el del emisor
                    Datos += "Lugar de expedicion (Codigo Postal)";
                // A CURP is required only when the RFC is exactly 13 characters long. RFCs of any
                // other length skip this test.
                if (tabla.Rows[0]["Rfc"].ToString().Length == 13)
                {
                    if (tabla.Rows[0]["Curp"].ToString() == "")
                        Datos += " CURP";
                }
                // The regime must be exactly one of the listed codes. An empty value or any code
                // outside the list adds the catalog message.
                if (tabla.Rows[0]["RegimenFiscal"].ToString() != "601" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "603" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "605" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "606" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "607" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "608" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "609" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "610" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "611" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "612" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "614" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "615" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "616" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "620" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "621" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "622" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "623" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "624" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "628" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "629" &&
                    tabla.Rows[0]["RegimenFiscal"].ToString() != "630")
                    Datos += " Régimen fiscal del emisor debe estar en el catálogo";

            }

            // Example: with only the postal code blank, the result is "Faltan los siguientes datos
            // del emisor: Lugar de expedicion (Codigo Postal)". When nothing is missing, the
            // result is "".
            if (Datos != "")
                Error += Datos;
            else
                Error = "";

            return Error;
        }

        /// <summary>
        /// Revisa los datos del empleado
        /// </summary>
        /// <param name="Error"></param>
        /// <param name="CodigoEmpleado"></param>
        /// <param name="Antiguedad"></param>
        /// <param name="CodigoEmpresa"></param>
        public void ComprobarDatosReceptor(out string Error, string CodigoEmpleado, string Antiguedad, string CodigoEmpresa)
        {
            clsEmpleados empleado = new clsEmpleados();
            DataRow DatoEmpleado = null;
            string Datos = "";
            Error = "";
            // The Error from the employee lookup decides whether any field checks run. If the
            // lookup fails, its message is what the caller receives.
            DatoEmpleado = empleado.Seleccionar(out Error, CodigoEmpleado, CodigoEmpresa);

            if (Error == "")
            {
                // The message starts with the employee's name so that IniciarNominas can
                // concatenate the results from many employees into one readable list.
                Error = DatoEmpleado["RazonSocial"].ToString() + ": ";

                if (DatoEmpleado["NumEmpleado"].ToString() == "")
                    Datos += "Numero de empleado, ";
                if (DatoEmpleado["CURP"].ToString() == "")
                    Datos += "CURP, ";
                if (DatoEmpleado["Rfc"].ToString() == "")
                    Datos += "RFC, ";

                // Contract types 01 to 08 require the employer registration, social security and
                // labor-relation fields, plus the seniority computed by the caller. Types 09, 10
                // and 99 skip this block.
                if (DatoEmpleado["TipoContrato"].ToString() == "01" ||
                    DatoEmpleado["TipoContrato"].ToString() == "02" ||
                    DatoEmpleado["TipoContrato"].ToString() == "03" ||
                    DatoEmpleado["TipoContrato"].ToString() == "04" ||
                    DatoEmpleado["TipoContrato"].ToString() == "05" ||
                    DatoEmpleado["TipoContrato"].ToString() == "06" ||
                    DatoEmpleado["TipoContrato"].ToString() == "07" ||
                    DatoEmpleado["TipoContrato"].ToString() == "08")
                {
                    if (DatoEmpleado["RegistroPatronal"].ToString() == "")
                        Datos += "Registro Patronal, ";
                    if (DatoEmpleado["NumSeguridadSocial"].ToString() == "")
                        Datos += "Numero de seguridad social, ";
                    if (DatoEmpleado["FechaInicioRelLaboral"].ToString() == "")
                        Datos += "Inicio de relaciones laborales, ";
                    if (DatoEmpleado["RiesgoPuesto"].ToString() == "")
                        Datos += "Riesgo de puesto, ";
                    if (DatoEmpleado["SalarioDiarioIntegrado"].ToString() == "")
                        Datos += "Salario diario integrado, ";
                    if (DatoEmpleado["EntidadFederativa"].ToString() == "")
                        Datos += "Estado, ";
                    // Antiguedad comes from CalcularAntiguedad and is empty when the employee's
                    // start date is blank, so a missing start date surfaces here as a missing
                    // seniority.
                    if (Antiguedad == "")
                        Datos += "Antigüedad, ";
                }
                // The regime, workday and contract checks below accept only the listed codes. An
                // empty column fails each of them.
                if (DatoEmpleado["TipoRegimen"].ToString() != "02" &&
                    DatoEmpleado["TipoRegimen"].ToString() != "03" &&
                    DatoEmpleado["TipoRegimen"].ToString() != "04" &&
                    DatoEmpleado["TipoRegimen"].ToString() != "05" &&
                    DatoEmpleado["TipoRegimen"].ToString() != "06" &&
                    DatoEmpleado["TipoRegimen"].ToString() != "07" &&
                    DatoEmpleado["TipoRegimen"].ToString() != "08" &&
                    DatoEmpleado["TipoRegimen"].ToString() != "09" &&
                    DatoEmpleado["TipoRegimen"].ToString() != "10" &&
                    DatoEmpleado["TipoRegimen"].ToString() != "11" &&
                    DatoEmpleado["TipoRegimen"].ToString() != "99")
                    Datos += "Tipo de Regimen";

                if (DatoEmpleado["TipoJornada"].ToString() != "01" &&
                    DatoEmpleado["TipoJornada"].ToString() != "02" &&
                    DatoEmpleado["TipoJornada"].ToString() != "03" &&
                    DatoEmpleado["TipoJornada"].ToString() != "04" &&
                    DatoEmpleado["TipoJornada"].ToString() != "05" &&
                    DatoEmpleado["TipoJornada"].ToString() != "06" &&
                    DatoEmpleado["TipoJornada"].ToString() != "07" &&
                    DatoEmpleado["TipoJornada"].ToString() != "08" &&
                    DatoEmpleado["TipoJornada"].ToString() != "99")
                    Datos += "Tipo de Jornada";

                if (DatoEmpleado["TipoContrato"].ToString() != "01" &&
                    DatoEmpleado["TipoContrato"].ToString() != "02" &&
                    DatoEmpleado["TipoContrato"].ToString() != "03" &&
                    DatoEmpleado["TipoContrato"].ToString() != "04" &&
                    DatoEmpleado["TipoContrato"].ToString() != "05" &&
                    DatoEmpleado["TipoContrato"].ToString() != "06" &&
                    DatoEmpleado["TipoContrato"].ToString() != "07" &&
                    DatoEmpleado["TipoContrato"].ToString() != "08" &&
                    DatoEmpleado["TipoContrato"].ToString() != "09" &&
                    DatoEmpleado["TipoContrato"].ToString() != "10" &&
                    DatoEmpleado["TipoContrato"].ToString() != "99")
                    Datos += "Tipo de Contrato";
            }

            // As in ComprobarDatosEmisor, the name prefix is dropped and Error becomes "" when
            // nothing was added to Datos.
            if (Datos != "")
                Error += Datos;
            else
                Error = "";
        }

        /// <summary>
        /// Guardar un registro en la tabla de documento
        /// </summary>
        public void GuardarNuevo(out string Error, string FolioDocumento, string Serie, string Fecha, string CodigoReceptor, string Grupo, string FechaPago, string FechaInicialPago, string FechaFinalPago, string PeriodicidadPago, string TipoNomina, string CodigoEmpresa, string UsuarioCreacion)
        {
            clsEmpresas empresa = new clsEmpresas();
            clsEmpleados empleado = new clsEmpleados();
            DataTable Tabla = new DataTable();
            DataRow DatoEmpleado = null;
            // The lookup's Error is overwritten on the next line. DatoEmpleado is used below
            // without a null test, so the employee code and company must resolve to a row.
            DatoEmpleado = empleado.Seleccionar(out Error, CodigoReceptor, CodigoEmpresa);

            Error = "";
            // One creation timestamp is written to every row inserted below, so all rows of one
            // document share the same FechaCreacion.
            string FechaGuardar = Acceso.FechaActual();

            // These fixed values go into cfdiemitidos and documentonomina for every payroll
            // document. Per document, only the folio, Serie, LugarExpedicion and RegimenFiscal
            // vary.
            string MetodoPago = "PUE";
            string TipoDeComprobante = "N";
            string FormaPago = "99";
            string Moneda = "MXN";
            string UsoCfdi = "P01";
            string CodigoEmisor = CodigoEmpresa; //Aqui pones el codigoEmisor si tienes varios
            // CodigoEmisor equals CodigoEmpresa, so the company row is selected with the same code
            // passed twice. The code later reads Rows[0] for postal code, RFC, name, country,
            // regime and CURP.
            Tabla = empresa.Seleccionar(CodigoEmisor, CodigoEmpresa);

            string LugarExpedicion = Tabla.Rows[0]["CodigoPostal"].ToString();
            string VersionComplemento = "1.2";
            string FechaInicioRelLaboral = "";
            string Antiguedad = "";
            string CorreoEnvio = "";
            // NumDiasPagados is kept as text because it can hold the literal "15.2" as well as a
            // whole day count.
            string NumDiasPagados = "0";

            bool FactorQuincenal = false;
            int NumeroDias = 0;
            string ClaveProdServ = "84111505";
            string Descripcion = "Pago de nómina";
            string ClaveUnidadServ = "ACT"; //Esta la deje fija porque es la unica que ocupo
            string CantidadServ = "1";

            // All four dates are re-rendered in the configured "formatoFecha" format so that
            // stored dates share one layout. Convert.ToDateTime throws on text it cannot parse,
            // and that exception is not caught here.
            string DateFormat = Acceso.DatoConfiguracion("formatoFecha", "", "", "");
            FechaPago = Convert.ToDateTime(FechaPago).ToString(DateFormat);
            FechaInicialPago = Convert.ToDateTime(FechaInicialPago).ToString(DateFormat);
            FechaFinalPago = Convert.ToDateTime(FechaFinalPago).ToString(DateFormat);
            Fecha = Convert.ToDateTime(Fecha).ToString(DateFormat);

            //--------------------Calcular antigüedad y fecha de inicio--------------//
            try
            {
                // A missing or unparsable start date throws inside this try. The document is still
                // saved, with FechaInicioRelLaboral and Antiguedad left empty.
                FechaInicioRelLaboral = Acceso.FechaFormateada(DatoEmpleado["FechaInicioRelLaboral"].ToString());
                Antiguedad = CalcularAntiguedad(FechaInicioRelLaboral, FechaFinalPago);
            }
            catch (Exception)
            {
            }

            // For periodicity "04", a per-user FactorNomina setting under the Nominas reference
            // can force the paid days to the literal "15.2". Without that setting, and for every
            // other periodicity, the count is the inclusive number of days in the period.
            if (PeriodicidadPago == "04")
            {
                string factorNomina = Acceso.DatoConfiguracion("FactorNomina", "", "Usuario='" + UsuarioCreacion + "' AND Referencia='Nominas'", "");
                if (factorNomina == "15.2") FactorQuincenal = true;
                else FactorQuincenal = false;

                if (FactorQuincenal)
                    NumDiasPagados = "15.2";
                else
                {
                    // The count includes both ends of the period. Example: a period from the 1st
                    // to the 15th gives a difference of 14 days, plus 1, so NumDiasPagados is
                    // "15".
                    NumeroDias = (Convert.ToDateTime(FechaFinalPago) - Convert.ToDateTime(FechaInicialPago)).Days + 1;
                    NumDiasPagados = NumeroDias.ToString();
                }
            }
            else
            {
                NumeroDias = (Convert.ToDateTime(FechaFinalPago) - Convert.ToDateTime(FechaInicialPago)).Days + 1;
                NumDiasPagados = NumeroDias.ToString();
            }


            //--------------------Termina--------------//

            ComprobarDatos(out Error, Fecha, "", CorreoEnvio, LugarExpedicion, Tabla.Rows[0]["Rfc"].ToString(), Tabla.Rows[0]["RazonSocial"].ToString(), Tabla.Rows[0]["Pais"].ToString(), Tabla.Rows[0]["RegimenFiscal"].ToString(), FechaPago, FechaInicialPago, FechaFinalPago, PeriodicidadPago, "Nuevo");

            // A validation failure returns before any insert, so no partial document exists for
            // this employee.
            if (Error != "")
                return;

            try
            {
                // Fecha, already rendered with DateFormat, is passed through FechaFormateada once
                // more for storage.
                Fecha = Acceso.FechaFormateada(Fecha);
                // The preset message makes an exception below report "Error al crear el
                // documento." followed by the exception text. On a normal run, the calls at the
                // end replace it.
                Error = "Error al crear el documento.";
                // The header stores the same folio in Folio and FolioNomina and the batch number
                // in FolioUnicoDocumentos. Estado '' marks the document as pending, which is what
                // TimbrarNominas, IniciarNominas and CalcularImportes test for.
                Instruccion = "INSERT INTO [Tabla]documentonomina (Folio,FolioNomina,FolioUnicoDocumentos,FechaDocumento,CodigoMoneda,ReceptorFacturacion,CorreoEnvio,FechaCreacion,UsuarioCreacion,Estado) VALUES ('" + FolioDocumento + "','" + FolioDocumento + "','" + Grupo + "','" + Fecha + "','" + Moneda + "','" + CodigoReceptor + "','" + CorreoEnvio + "','" + FechaGuardar + "','" + UsuarioCreacion + "','' )";
                Acceso.RegistroModificado(Instruccion, "documentonomina");

                // The cfdiemitidos row is keyed by FolioNomina equal to the folio. Listings and
                // updates elsewhere join documentonomina.Folio to cfdiemitidos.FolioNomina, so
                // both rows must carry the same folio.
                Instruccion = "INSERT INTO [Tabla]cfdiemitidos (FolioNomina, Version, Serie, Folio, FormaDePago,MetodoDePago,TipoDeComprobante,UsoCFDI,LugarExpedicion,RegimenFiscal,Complemento)" +
                            "VALUES ('" + FolioDocumento + "','3.3','" + Serie + "','" + FolioDocumento + "','" + FormaPago + "','" + MetodoPago + "','" + TipoDeComprobante + "','" + UsoCfdi + "','" + LugarExpedicion + "','" + Tabla.Rows[0]["RegimenFiscal"].ToString() + "','Nomina' )";
                Acceso.RegistroModificado(Instruccion, "cfdiemitidos");

                // The employee's registration, bank, position, contract and salary data are copied
                // into the complement at creation. Later changes to the employee do not reach this
                // row, except the dates and seniority that ActualizarDocumento rewrites.
                Instruccion = "INSERT INTO [Tabla]nominacomplemento " +
                               "(FolioDocumento,Version,FechaPago,FechaInicialPago,FechaFinalPago,NumDiasPagados,FechaInicioRelLaboral,Antiguedad,RegistroPatronal,NumEmpleado,CURP,TipoRegimen,NumSeguridadSocial,Departamento,CLABE,Banco,Puesto,TipoContrato,TipoJornada,PeriodicidadPago,SalarioBaseCotApor,RiesgoPuesto,SalarioDiarioIntegrado,TipoNomina,ClaveEntidadFederativa,CurpEmisor,Sindicalizado,FechaCreacion,UsuarioCreacion,Estado) " +
                                        " VALUES ('" + FolioDocumento + "','" + VersionComplemento + "','" + FechaPago + "','" + FechaInicialPago + "','" + FechaFinalPago + "','" + NumDiasPagados + "','" + FechaInicioRelLaboral + "','" + Antiguedad + "','" + DatoEmpleado["RegistroPatronal"] + "','" + DatoEmpleado["NumEmpleado"] + "','" + DatoEmpleado["CURP"] + "','" + DatoEmpleado["TipoRegimen"] + "','" + DatoEmpleado["NumSeguridadSocial"] + "','" + DatoEmpleado["Departamento"] + "','" + DatoEmpleado["CLABE"] + "','" + DatoEmpleado["Banco"] + "','" + DatoEmpleado["Puesto"] + "','" + DatoEmpleado["TipoContrato"] + "','" + DatoEmpleado["TipoJornada"] + "','" + PeriodicidadPago + "','" + DatoEmpleado["SalarioBaseCotApor"] + "','" + DatoEmpleado["RiesgoPuesto"] + "','" + DatoEmpleado["SalarioDiarioIntegrado"] + "','" + TipoNomina + "','" + DatoEmpleado["EntidadFederativa"] + "','" + Tabla.Rows[0]["Curp"].ToString() + "','" + DatoEmpleado["Sindicalizado"] + "','" + FechaGuardar + "','" + UsuarioCreacion + "','Activo' )";
                Acceso.RegistroModificado(Instruccion, "nominacomplemento");

                // The single breakdown line starts without amounts. CalcularImportes fills in
                // SubImporte, Importe, ValorUnitario and Total.
                Instruccion = "INSERT INTO [Tabla]nominadesglose (FolioDocumento, ClaveProdServ, Cantidad,ClaveUnidad,Descripcion,FechaCreacion,UsuarioCreacion,Estado)" +
                              "VALUES ('" + FolioDocumento + "','" + ClaveProdServ + "','" + CantidadServ + "','" + ClaveUnidadServ + "','" + Descripcion + "','" + FechaGuardar + "','" + UsuarioCreacion + "','Activo')";
                Acceso.RegistroModificado(Instruccion, "nominadesglose");
                // Periodic lines are copied first and totalled second, because CalcularImportes
                // sums whatever child rows exist at that moment. Error ends up holding only the
                // result of CalcularImportes.
                Error = "Error al crear el documento percepciones anteriores";
                PercepcionesAnteriores(out Error, DatoEmpleado["Codigo"].ToString(), FolioDocumento, CodigoEmpresa, UsuarioCreacion);
                CalcularImportes(out Error, FolioDocumento, CodigoEmpresa);
            }
            catch (Exception e)
            {
                // Only exceptions from the inserts reach this point. PercepcionesAnteriores and
                // CalcularImportes catch their own exceptions.
                Error += " " + e.Message;
            }


        }

        /// <summary>
        /// Actualiza los campos generales de todos los docuementos del grupo
        /// </summary>
        public void ActualizarDocumento(out string Error, string FechaDocumento, string Serie, string TipoNomina, string Periodicidad, string FechaPago, string FechaInicialPago, string FechaFinalPago, string Grupo, string CodigoEmpresa, string UsuarioCreacion)
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            clsFolios Folios = new clsFolios();
            DataTable tabla = new DataTable();
            string Query = "";
            string NuevoFolio = "";
            string FechaInicioRelLaboral = "";
            string Antiguedad = "";
            string NumDiasPagados = "0";
            int NumeroDias = 0;
            bool FactorQuincenal = false;
            string FechaInicioEmpleado = "";
            Error = "";

            // The dates get the same normalization as in GuardarNuevo, so updated rows match the
            // format of newly created ones.
            string DateFormat = Acceso.DatoConfiguracion("formatoFecha", "", "", "");
            FechaPago = Convert.ToDateTime(FechaPago).ToString(DateFormat);
            FechaInicialPago = Convert.ToDateTime(FechaInicialPago).ToString(DateFormat);
            FechaFinalPago = Convert.ToDateTime(FechaFinalPago).ToString(DateFormat);
            FechaDocumento = Convert.ToDateTime(FechaDocumento).ToString(DateFormat);
            try
            {
                // The query loads every document of the batch in numeric folio order. The folio is
                // ordered by the integer left after removing the series text, so "A9" sorts before
                // "A10". The series of the first row decides which branch runs below, and an empty
                // batch throws at Rows[0], which the outer catch reports.
                tabla = Acceso.RegistroConsultado(out Error, "SELECT c.Serie,d.FolioNomina,d.ReceptorFacturacion FROM [Tabla]documentonomina d INNER JOIN [Tabla]cfdiemitidos c ON d.Folio=c.FolioNomina WHERE FolioUnicoDocumentos='" + Grupo + "' ORDER BY CAST(REPLACE(d.Folio, c.Serie, '') AS INTEGER) ASC", CodigoEmpresa);
                // When the series is unchanged, each document keeps its folio and only its dates,
                // type, periodicity and seniority are rewritten.
                if (tabla.Rows[0]["Serie"].ToString() == Serie)
                {
                    for (int i = 0; i < tabla.Rows.Count; i++)
                    {
                        try
                        {
                            // Seniority is recomputed from the employee's current start date up to
                            // the new final pay date, because moving the period changes the number
                            // of weeks.
                            FechaInicioEmpleado = Acceso.DatoTablas("SELECT FechaInicioRelLaboral FROM [Tabla]nominaempleados WHERE Codigo='" + tabla.Rows[i]["ReceptorFacturacion"] + "'", CodigoEmpresa);
                            FechaInicioRelLaboral = Acceso.FechaFormateada(FechaInicioEmpleado);
                            Antiguedad = CalcularAntiguedad(FechaInicioRelLaboral, FechaFinalPago);

                        }
                        catch (Exception)
                        {

                        }

                        if (Periodicidad == "04")
                        {
                            string factorNomina = Acceso.DatoConfiguracion("FactorNomina", "", "Usuario='" + UsuarioCreacion + "' AND Referencia='Nominas'", "");
                            if (factorNomina == "15.2") FactorQuincenal = true;
                            else FactorQuincenal = false;

                            if (FactorQuincenal)
                                NumDiasPagados = "15.2";
                            else
                            {
                                NumeroDias = (Convert.ToDateTime(FechaFinalPago) - Convert.ToDateTime(FechaInicialPago)).Days + 1;
                                NumDiasPagados = NumeroDias.ToString();
                            }
                        }
                        else
                        {
                            NumeroDias = (Convert.ToDateTime(FechaFinalPago) - Convert.ToDateTime(FechaInicialPago)).Days + 1;
                            NumDiasPagados = NumeroDias.ToString();
                        }
                        // The complement is matched by the document's current FolioNomina. These
                        // columns are the only batch-wide fields stored in nominacomplemento.
                        Query = "UPDATE [Tabla]nominacomplemento SET TipoNomina='" + TipoNomina + "', PeriodicidadPago='" + Periodicidad + "', FechaPago='" + FechaPago + "',FechaInicialPago='" + FechaInicialPago + "',FechaFinalPago='" + FechaFinalPago + "', Antiguedad='" + Antiguedad + "' WHERE FolioDocumento='" + tabla.Rows[i]["FolioNomina"] + "'";
                        Acceso.RegistroModificado(Query);

                        Query = "UPDATE [Tabla]documentonomina SET FechaDocumento='" + FechaDocumento + "' WHERE FolioNomina='" + tabla.Rows[i]["FolioNomina"] + "'";
                        Acceso.RegistroModificado(Query);
                    }
                }
                else
                {
                    // When the series changes, every document receives a fresh consecutive number
                    // for the new series, in the same ascending order as the query.
                    for (int i = 0; i < tabla.Rows.Count; i++)
                    {
                        NuevoFolio = Folios.ConsecutivoFolio("documentonomina", "Folio", "", Serie);

                        try
                        {
                            FechaInicioEmpleado = Acceso.DatoTablas("SELECT FechaInicioRelLaboral FROM [Tabla]nominaempleados WHERE Codigo='" + tabla.Rows[i]["ReceptorFacturacion"] + "'", CodigoEmpresa);
                            FechaInicioRelLaboral = Acceso.FechaFormateada(FechaInicioEmpleado);
                            Antiguedad = CalcularAntiguedad(FechaInicioRelLaboral, FechaFinalPago);

                        }
                        catch (Exception)
                        {

                        }
                        if (Periodicidad == "04")
                        {
                            string factorNomina = Acceso.DatoConfiguracion("FactorNomina", "", "Usuario='" + UsuarioCreacion + "' AND Referencia='Nominas'", "");
                            if (factorNomina == "15.2") FactorQuincenal = true;
                            else FactorQuincenal = false;

                            if (FactorQuincenal)
                                NumDiasPagados = "15.2";
                            else
                            {
                                NumeroDias = (Convert.ToDateTime(FechaFinalPago) - Convert.ToDateTime(FechaInicialPago)).Days + 1;
                                NumDiasPagados = NumeroDias.ToString();
                            }
                        }
                        else
                        {
                            NumeroDias = (Convert.ToDateTime(FechaFinalPago) - Convert.ToDateTime(FechaInicialPago)).Days + 1;
                            NumDiasPagados = NumeroDias.ToString();
                        }

                        // The complement is updated while its key is still the old folio from
                        // tabla, before the header and the cfdiemitidos row are renamed.
                        Query = "UPDATE [Tabla]nominacomplemento SET TipoNomina='" + TipoNomina + "', PeriodicidadPago='" + Periodicidad + "', FechaPago='" + FechaPago + "',FechaInicialPago='" + FechaInicialPago + "',FechaFinalPago='" + FechaFinalPago + "', Antiguedad='" + Antiguedad + "' WHERE FolioDocumento='" + tabla.Rows[i]["FolioNomina"] + "'";
                        Acceso.RegistroModificado(Query);

                        // The new folio is the series text followed by the consecutive number, and
                        // it is written to both Folio and FolioNomina. The WHERE clause still uses
                        // the old value read into tabla.
                        Query = "UPDATE [Tabla]documentonomina SET FechaDocumento='" + FechaDocumento + "', Folio='" + Serie + NuevoFolio + "', FolioNomina='" + Serie + NuevoFolio + "' WHERE FolioNomina='" + tabla.Rows[i]["FolioNomina"] + "'";
                        Acceso.RegistroModificado(Query);

                        // cfdiemitidos is renamed to the same value so that the d.Folio =
                        // c.FolioNomina join keeps matching the header.
                        Query = "UPDATE [Tabla]cfdiemitidos SET FolioNomina='" + Serie + NuevoFolio + "', Serie='" + Serie + "', Folio='" + Serie + NuevoFolio + "' WHERE FolioNomina='" + tabla.Rows[i]["FolioNomina"] + "'";
                        Acceso.RegistroModificado(Query);
                    }
                }

            }
            catch (Exception e)
            {
                // An exception ends the loop. Documents already processed keep their changes,
                // because each statement runs on its own.
                Error = e.Message;
            }
        }

        /// <summary>
        /// Lanza el proceso para todas las nóminas
        /// </summary>
        public void TimbrarNominas(out string Error, string Grupo, string Serie, string TipoTimbrado, string CodigoEmpresa)
        {
            clsTimbradoNomina Timbrado = new clsTimbradoNomina();
            clsAccesoDatos Acceso = new clsAccesoDatos();
            DataTable tabla = new DataTable();
            Error = "";
            string Error2 = "";

            try
            {
                // Only pending documents (Estado '') of the batch are stamped, in numeric folio
                // order, so stamping follows the folio sequence.
                tabla = Acceso.RegistroConsultado(out Error, "SELECT d.FolioNomina,d.ReceptorFacturacion FROM [Tabla]documentonomina d INNER JOIN [Tabla]cfdiemitidos c ON d.Folio=c.FolioNomina WHERE FolioUnicoDocumentos='" + Grupo + "' AND Estado='' GROUP BY d.ReceptorFacturacion,c.Serie,d.FolioNomina,d.Folio ORDER BY CAST(REPLACE(d.Folio, c.Serie, '') AS INTEGER) ASC", CodigoEmpresa);
                for (int i = 0; i < tabla.Rows.Count; i++)
                {
                    // Each document is stamped separately, and a failure does not stop the loop.
                    // Error2 is reset by every call.
                    Timbrado.TimbrarDocumento(out Error2, tabla.Rows[i]["FolioNomina"].ToString(), TipoTimbrado, CodigoEmpresa);
                    if (Error2 != "")
                    {
                        // Failures are collected with the employee's name in front. Example: two
                        // failures produce "Name1: msg1Name2: msg2", with no separator between
                        // entries.
                        string Empleado = Acceso.DatoTablas("SELECT RazonSocial FROM [Tabla]nominaempleados WHERE Codigo='" + tabla.Rows[i]["ReceptorFacturacion"].ToString() + "'", CodigoEmpresa);
                        Error += Empleado + ": " + Error2;
                    }
                }
            }
            catch (Exception e)
            {
                Error += " " + e.Message;
            }
        }

        /// <summary>
        /// Agregar Percepciones
        /// </summary>
        public void AgregarPercepciones(out string Error, string Tipo, string FolioDocumento, string Estado, string Periodico, string TipoPercepcion, string Clave, string Concepto, string ImporteGravado, string ImporteExento, string UsuarioCreacion)
        {
            Error = "";

            // The validation runs first. On any message, nothing is inserted.
            ComprobarPercepciones(out Error, Estado, Tipo, TipoPercepcion, Clave, Concepto, ImporteGravado, ImporteExento, FolioDocumento);
            if (Error != "") return;

            // "True", "true" and "1" become 1, and anything else becomes 0. Lines stored with 1
            // are the ones PercepcionesAnteriores copies into the employee's next document.
            string Periodicidad = "0";
            if (Periodico == "True" || Periodico == "true" || Periodico == "1")
                Periodicidad = "1";

            try
            {
                // The table name is "nomina" plus Tipo, so Tipo "percepcion" writes to
                // nominapercepcion and "deduccion" to nominadeduccion. Single quotes in Clave and
                // Concepto are doubled, and the flag is written as a bare 0 or 1.
                Instruccion = "INSERT INTO [Tabla]nomina" + Tipo + " (FolioDocumento, Periodico, TipoPercepcion,Clave, Concepto, ImporteGravado, ImporteExento,Estado,FechaCreacion,UsuarioCreacion)" +
                              "VALUES ('" + FolioDocumento + "'," + Periodicidad + ",'" + TipoPercepcion + "','" + Clave.Replace("'", "''") + "','" + Concepto.Replace("'", "''") + "','" + ImporteGravado + "','" + ImporteExento + "','Activo','" + Acceso.FechaActual() + "','" + UsuarioCreacion + "')";
                Acceso.RegistroModificado(Instruccion);

            }
            catch (Exception e)
            {
                Error = "Agregar " + Tipo + " " + e.Message;
            }
        }

        /// <summary>
        /// Hace la primera comprobación de percepciones antes de procesarlas
        /// </summary>
        protected void ComprobarPercepciones(out string Error, string Estado, string Tipo, string TipoPercepcion, string Clave, string Concepto, string ImporteGravado, string ImporteExento, string FolioDocumento)
        {
            // This follows the same preset-message pattern as ComprobarDatos: the first failing
            // check returns with its message still in Error.
            Error = "No puedes modificar un documento TIMBRADO O CANCELADO";
            if (Estado.Contains("Timbrado") || Estado == "Cancelado")
                return;

            Error = "No has seleccionado un empleado para agregarle " + Tipo + "es";
            if (FolioDocumento == "")
                return;

            // The required-field test applies only to these two Tipo values. Any other Tipo goes
            // straight to the Clave length check.
            if (Tipo == "percepcion" || Tipo == "deduccion")
            {
                Error = "Estos datos de " + Tipo + " son obligatorios: Periodico, Tipo, Clave, Concepto, Importe, Excento";
                if (TipoPercepcion == "" || Clave == "" || Concepto == "" || ImporteGravado == "" || ImporteExento == "")
                    return;
            }

            // A null Clave throws on Length and is caught. The method then returns with the length
            // message still in Error, so a null key is reported as too short.
            try
            {
                Error = "La Clave debe tener almenos 3 caracteres.";
                if (Clave.Length < 3)
                    return;
            }
            catch (Exception)
            {
                return;
            }



            Error = "";
        }

        /// <summary>
        /// Agregar Acciones o Titulos
        /// </summary>
        public void AgregarAcciones(out string Error, string FolioDocumento, string Estado, string ValorMercado, string PrecioAlOtorgarse, string UsuarioCreacion)
        {
            Error = "";
            // Only the document state is checked. ValorMercado and PrecioAlOtorgarse are written
            // without quotes, so they must be numeric text; otherwise the database rejects the
            // statement and the message comes back with the "Agregar acciones o titulos" prefix.
            if (Estado.Contains("Timbrado") || Estado == "Cancelado")
            {
                Error = "No puedes modificar un documento TIMBRADO O CANCELADO";
                return;
            }
            try
            {
                Instruccion = "INSERT INTO [Tabla]nominaaccionestitulos (FolioDocumento,ValorMercado,PrecioAlOtorgarse,Estado,FechaCreacion,Usuariocreacion)" +
                              "VALUES ('" + FolioDocumento + "'," + ValorMercado + "," + PrecioAlOtorgarse + ",'Activo','" + Acceso.FechaActual() + "','" + UsuarioCreacion + "')";
                Acceso.RegistroModificado(Instruccion);

            }
            catch (Exception e)
            {
                Error = "Agregar acciones o titulos " + e.Message;
            }



        }

        /// <summary>
        /// Agregar Horas Extras
        /// </summary>
        public void AgregarHorasExtras(out string Error, string FolioDocumento, string Estado, string Dias, string TipoHoras, string HorasExtras, string ImportePago, string UsuarioCreacion)
        {
            Error = "";

            // The checks cover state, folio and required fields, and all four values must be
            // non-empty before the insert runs.
            ComprobarHorasExtras(out Error, Estado, Dias, TipoHoras, HorasExtras, ImportePago, FolioDocumento);
            if (Error != "") return;

            try
            {
                // Dias, HorasExtras and ImportePago are written unquoted as numbers, while
                // TipoHoras is quoted text.
                Instruccion = "INSERT INTO [Tabla]nominahorasextra (FolioDocumento,Dias,TipoHoras,HorasExtras,ImportePagado,Estado,FechaCreacion,Usuariocreacion)" +
                              "VALUES ('" + FolioDocumento + "'," + Dias + ",'" + TipoHoras + "'," + HorasExtras + "," + ImportePago + ",'Activo','" + Acceso.FechaActual() + "','" + UsuarioCreacion + "')";
                Acceso.RegistroModificado(Instruccion);

            }
            catch (Exception e)
            {
                Error = "Agregar horas extra " + e.Message;
            }



        }

        /// <summary>
        /// Hace la primera comprobación de hora extra antes de procesarlas
        /// </summary>
        protected void ComprobarHorasExtras(out string Error, string Estado, string Dias, string TipoHoras, string HorasExtras, string ImportePago, string FolioDocumento)
        {
            Error = "No puedes modificar un documento TIMBRADO O CANCELADO";
            if (Estado.Contains("Timbrado") || Estado == "Cancelado")
                return;

            Error = "No has seleccionado un empleado para agregarle horas extra";
            if (FolioDocumento == "")
                return;

            Error = "Estos datos de horas extras son obligatorios: Dias, Tipo, H. Extras, Importe";
            if (Dias == "" || TipoHoras == "" || HorasExtras == "" || ImportePago == "")
                return;

            Error = "";
        }

        /// <summary>
        /// Agregar Incapacidad
        /// </summary>
        public void AgregarIncapacidad(out string Error, string FolioDocumento, string Estado, string DiasIncapacidad, string TipoIncapacidad, string Descuento, string UsuarioCreacion)
        {
            Error = "";
            // The same three-step validation applies here as for overtime.
            ComprobarIncapacidad(out Error, Estado, DiasIncapacidad, TipoIncapacidad, Descuento, FolioDocumento);
            if (Error != "") return;
            try
            {
                // All incapacity values are written quoted, so the database converts them to the
                // column types.
                Instruccion = "INSERT INTO [Tabla]nominaincapacidad (FolioDocumento,DiasIncapacidad,TipoIncapacidad,Descuento,Estado,FechaCreacion,Usuariocreacion)" +
                              "VALUES ('" + FolioDocumento + "','" + DiasIncapacidad + "','" + TipoIncapacidad + "','" + Descuento + "','Activo','" + Acceso.FechaActual() + "','" + UsuarioCreacion + "')";
                Acceso.RegistroModificado(Instruccion);

            }
            catch (Exception e)
            {
                Error = "Agregar incapacidad " + e.Message;
            }



        }

        /// <summary>
        /// Hace la primera comprobación de incapacidades antes de procesarlas
        /// </summary>
        protected void ComprobarIncapacidad(out string Error, string Estado, string DiasIncapacidad, string TipoIncapacidad, string Descuento, string FolioDocumento)
        {
            Error = "No puedes modificar un documento TIMBRADO O CANCELADO";
            if (Estado.Contains("Timbrado") || Estado == "Cancelado")
                return;

            Error = "No has seleccionado un empleado para agregarle incapacidades";
            if (FolioDocumento == "")
                return;

            Error = "Estos datos incapacidad son obligatorios: Dias, Tipo, Descuento";
            if (DiasIncapacidad == "" || TipoIncapacidad == "" || Descuento == "")
                return;

            Error = "";
        }
        /// <summary>
        /// Agregar otros pagos
        /// </summary>
        public void AgregarOtrosPagos(out string Error, string FolioDocumento, string Estado, string Periodico, string Tipo, string Clave, string Concepto, string Importe, string UsuarioCreacion)
        {
            Error = "";
            // Apart from the state, no field is validated. Importe is written unquoted and must be
            // numeric text.
            if (Estado.Contains("Timbrado") || Estado == "Cancelado")
            {
                Error = "No puedes modificar un documento TIMBRADO O CANCELADO";
            }
            else
            {
                try
                {
                    string Periodicidad = "0";
                    if (Periodico == "True" || Periodico == "true" || Periodico == "1")
                        Periodicidad = "1";

                    // Rows with TipoOtroPago "002" are tied to SubsidioCausado on the complement:
                    // EliminarPercepciones resets it when such a row is removed, and
                    // PercepcionesAnteriores copies it along with the row.
                    Instruccion = "INSERT INTO [Tabla]nominaotropago (FolioDocumento,TipoOtroPago,Clave,Concepto,Importe,Periodico,Estado,FechaCreacion,Usuariocreacion)" +
                                                "VALUES ('" + FolioDocumento + "','" + Tipo + "','" + Clave.Replace("'", "''") + "','" + Concepto.Replace("'", "''") + "'," + Importe + "," + Periodicidad + ",'Activo','" + Acceso.FechaActual() + "','" + UsuarioCreacion + "')";
                    Acceso.RegistroModificado(Instruccion);

                }
                catch (Exception e)
                {
                    Error = "Agregar otros pagos " + e.Message;
                }
            }
        }

        /// <summary>
        /// Agregar saldo a favor
        /// </summary>
        public void AgregarSaldoAFavor(out string Error, string FolioDocumento, string Estado, string SaldoAFavor, string Año, string Remanente, string UsuarioCreacion)
        {
            Error = "";
            if (Estado.Contains("Timbrado") || Estado == "Cancelado")
            {
                Error = "No puedes modificar un documento TIMBRADO O CANCELADO";
            }
            else
            {
                try
                {
                    // SaldoAFavor and Remanente are written unquoted as numbers, while Año is
                    // quoted and goes into the Anio column.
                    Instruccion = "INSERT INTO [Tabla]nominacompensacionsaldosafavor (FolioDocumento,SaldoAFavor,Anio,RemanenteSalFav,Estado,FechaCreacion,Usuariocreacion)" +
                                                "VALUES ('" + FolioDocumento + "'," + SaldoAFavor + ",'" + Año + "'," + Remanente + ",'Activo','" + Acceso.FechaActual() + "','" + UsuarioCreacion + "')";
                    Acceso.RegistroModificado(Instruccion);
                }
                catch (Exception e)
                {
                    Error = "Agregar compensacion saldo a favor " + e.Message;
                }
            }
        }

        /// <summary>
        /// Agregar subsidio causado
        /// </summary>
        public void AgregarSubsidioCausado(out string Error, string FolioDocumento, string Estado, string Subsidio)
        {
            Error = "";
            if (Estado.Contains("Timbrado") || Estado == "Cancelado")
            {
                Error = "No puedes modificar un documento TIMBRADO O CANCELADO";
            }
            else
            {
                if (Subsidio == "")
                    Error = "Este dato es obligatorio";

                if (FolioDocumento == "")
                    Error = "No has seleccionado un empleado para agregarle subsidio";
                try
                {

                    // The subsidy is stored on the complement row, not in a child table.
                    // ListarDesgloses reads it back under Tipo "Subsidioalempleo", and the value
                    // is written as a bare number.
                    Instruccion = "UPDATE [Tabla]nominacomplemento SET SubsidioCausado =" + Subsidio + " WHERE FolioDocumento='" + FolioDocumento + "'";
                    Acceso.RegistroModificado(Instruccion);
                }
                catch (Exception e)
                {
                    Error = "Agregar subsidio cusado " + e.Message;
                }
            }
        }

        /// <summary>
        /// Agregar jubilación, pensión y retiro
        /// </summary>
        public void AgregarJubilaciones(out string Error, string FolioDocumento, string Estado, string TotalUnaExhibicion, string TotalParcialidad, string MontoDiario, string Acumulable, string NoAcumulable, string UsuarioCreacion)
        {
            Error = "";
            if (Estado.Contains("Timbrado") || Estado == "Cancelado")
            {
                Error = "No puedes modificar un documento TIMBRADO O CANCELADO";
            }
            else
            {
                try
                {
                    // All five amounts are written unquoted. CalcularImportes later adds
                    // TotalUnaExhibicion, IngresoAcumulable and IngresoNoAcumulable into the
                    // document's perceptions.
                    Instruccion = "INSERT INTO [Tabla]nominajubilacionpensionretiro (FolioDocumento,TotalUnaExhibicion,TotalParcialidad,MontoDiario,IngresoAcumulable,IngresoNoAcumulable,Estado,FechaCreacion,Usuariocreacion)" +
                                                "VALUES ('" + FolioDocumento + "'," + TotalUnaExhibicion + "," + TotalParcialidad + "," + MontoDiario + "," + Acumulable + "," + NoAcumulable + ",'Activo','" + Acceso.FechaActual() + "','" + UsuarioCreacion + "')";
                    Acceso.RegistroModificado(Instruccion);
                }
                catch (Exception e)
                {
                    Error = "Agregar jubilacion, pension, retiro " + e.Message;
                }
            }
        }

        /// <summary>
        /// Agregar separación e indemnización
        /// </summary>
        public void AgregarSeparacion(out string Error, string FolioDocumento, string Estado, string TotalPagado, string AñosServicio, string UltimoSueldo, string Acumulable, string NoAcumulable, string UsuarioCreacion)
        {
            Error = "";
            if (Estado.Contains("Timbrado") || Estado == "Cancelado")
            {
                Error = "No puedes modificar un documento TIMBRADO O CANCELADO";
            }
            else
            {
                try
                {
                    // Years of service and salary are numeric like the amounts. CalcularImportes
                    // counts TotalPagado from this table as part of the perceptions.
                    Instruccion = "INSERT INTO [Tabla]nominaseparacionindemnizacion (FolioDocumento,TotalPagado,NumAniosServicio,UltimoSueldoMensOrd,IngresoAcumulable,IngresoNoAcumulable,Estado,FechaCreacion,Usuariocreacion)" +
                                                "VALUES ('" + FolioDocumento + "'," + TotalPagado + "," + AñosServicio + "," + UltimoSueldo + "," + Acumulable + "," + NoAcumulable + ",'Activo','" + Acceso.FechaActual() + "','" + UsuarioCreacion + "')";
                    Acceso.RegistroModificado(Instruccion);

                }
                catch (Exception e)
                {
                    Error = "Agregar Separacion, indemnizacion " + e.Message;
                }
            }
        }

        /// <summary>
        /// Realizar el Listado de prefacturas
        /// </summary>
        public DataTable Listar(out string Error, string Condicion, int Limite, string OrdenarPor = "Folio", string TipoOrden = "DESC", string Accion = "Listar", string Filtros = "", string Buscar = "", string CodigoEmpresa = "", string UsuarioCreacion = "")
        {
            Error = "";
            string LCondicion;
            clsAccesoDatos Acceso = new clsAccesoDatos();
            clsAutorizacion Autorizacion = new clsAutorizacion();
            clsCatalogos Catalogos = new clsCatalogos();
            clsDocumentos Documento = new clsDocumentos();
            // The user must hold "NominasConsultar" in this company, meaning ValidaPermiso returns
            // "1". Any other answer skips the query, and the method returns null.
            string ValidaPermiso = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "NominasConsultar", CodigoEmpresa);
            // Validar si el usuario tiene el permiso para editar y eliminar
            if (ValidaPermiso == "1")
            {
                // CondicionListado replaces Condicion with the filter built from Filtros and
                // Buscar. The caller's original condition, saved in Condicion2, is then joined
                // with AND. Example: a filter X and a caller condition Y give "X AND Y".
                string Condicion2 = Condicion;
                Catalogos.CondicionListado(out Condicion, Filtros, Buscar, "");// genera la condicion de acuerdo a los filtos y lo que se busca
                if (Condicion == "")
                    Condicion = Condicion2;
                else if (Condicion2 != "")
                    Condicion = Condicion + " AND " + Condicion2;
                try
                {
                    // With no condition at all, the list hides cancelled documents and documents
                    // of deleted employees.
                    if (Condicion == "")
                        Condicion = "N.Estado<>'Cancelado' AND E.Estado <>'Eliminado'  ";// formar la instruccion para seleccionar los registros
                    // The middle of the column list comes from the "Campos" setting for Nominas,
                    // with date columns reformatted by FormatoFecha. Conditions and ordering must
                    // use the aliases N, E and C that the FROM clause defines.
                    LCondicion = Acceso.DatoConfiguracion("Campos", "", "Usuario='' AND Referencia='Nominas'", "");
                    LCondicion = Documento.FormatoFecha(out Error, LCondicion);
                    LCondicion = "SELECT FolioUnicoDocumentos AS Grupo, 'Nominas' AS Nominas,  N.Folio " + LCondicion + ",N.Estado, FORMAT(Total,'F2','es-MX') AS Total FROM [Tabla]documentonomina N INNER JOIN [Tabla]nominaempleados E ON E.Codigo = N.Receptorfacturacion INNER JOIN [Tabla]cfdiemitidos C  ON N.Folio=C.FolioNomina ";
                    if (Condicion != "")
                    {
                        LCondicion = LCondicion + " WHERE " + Condicion;// agragar la condicion
                    }
                    
                    // Numeric folio ordering is applied only when the condition already contains
                    // the x_x exclusion. Folios renamed by EliminarNomina would not cast to an
                    // integer after the series is removed.
                    if (OrdenarPor == "N.Folio" && Condicion.Contains("NOT LIKE '%x_x%'"))//Quiere decir que no es el listado de cancelados o eliminados
                    {
                        OrdenarPor = "CAST(REPLACE(" + OrdenarPor + ", c.Serie, '') AS INTEGER)";
                    }
                    LCondicion = LCondicion + " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";// ordenar
                    if (Limite > 0)
                    {
                        // "TOP n" is inserted by replacing the text "SELECT". A Limite of zero or
                        // less returns every matching row.
                        LCondicion = LCondicion.Replace("SELECT", "SELECT TOP " + Limite);// seleccionar 100 o n cantidad de registros
                    }
                    return Acceso.RegistroConsultado(out Error, LCondicion, CodigoEmpresa);
                }
                catch (Exception ex)
                {
                    // The exception is rethrown carrying only the original message.
                    throw new Exception(ex.Message);
                }
                finally
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Seleccionar Desgloses
        /// </summary>
        public DataTable ListarDesgloses(out string Error, string FolioDocumento, string Tipo, string CodigoEmpresa)
        {
            DataTable Tabla = null;
            Error = "";
            // An empty folio returns null without querying.
            if (FolioDocumento != "")
            {
                try
                {
                    // Each Tipo selects one child table and renames its columns for display. The
                    // Seccion column echoes Tipo, and rows marked Eliminado are left out.
                    // Deductions expose ImporteGravado under the name Importe, which is the amount
                    // CalcularImportes sums for them.
                    if (Tipo == "Percepciones")
                    {
                        Instruccion = "SELECT Id,'" + Tipo + "' AS Seccion, TipoPercepcion AS Tipo, Concepto, Clave, ImporteGravado AS Gravado, ImporteExento AS Excento FROM [Tabla]nominapercepcion " +
                                   "WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado'";
                    }
                    else if (Tipo == "Deducciones")
                    {
                        Instruccion = "SELECT Id,'" + Tipo + "' AS Seccion, TipoPercepcion AS Tipo, Concepto, Clave, ImporteGravado AS Importe FROM [Tabla]nominadeduccion " +
                                   "WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado' ";
                    }
                    else if (Tipo == "Otrospagos")
                    {
                        Instruccion = "SELECT Id,'" + Tipo + "' AS Seccion, TipoOtroPago AS Tipo, Concepto, Clave, Importe FROM [Tabla]nominaotropago " +
                                    "WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado' ";
                    }
                    else if (Tipo == "AccionesoTitulos")
                    {
                        Instruccion = "SELECT Id,'" + Tipo + "' AS Seccion, ValorMercado AS ValorDeMercado, PrecioAlOtorgarse AS PrecioAlOtorgarse FROM [Tabla]nominaaccionestitulos " +
                                    "WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado' ";
                    }
                    else if (Tipo == "Separacion")
                    {
                        Instruccion = "SELECT Id,'" + Tipo + "' AS Seccion, TotalPagado AS Totalpagado, NumAniosServicio AS AñosDeServicio, UltimoSueldoMensOrd AS UltimoSueldoOrdinario, IngresoAcumulable AS Acumulable, IngresoNoAcumulable AS NoAcumulable FROM [Tabla]nominaseparacionindemnizacion " +
                                    "WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado' ";
                    }
                    else if (Tipo == "Compensaciones")
                    {
                        Instruccion = "SELECT Id,'" + Tipo + "' AS Seccion, SaldoAFavor AS SaldoAFavor, Anio AS Año, RemanenteSalFav AS RemanenteSaldoAFavor FROM [Tabla]nominacompensacionsaldosafavor " +
                                    "WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado' ";
                    }
                    else if (Tipo == "Incapacidades")
                    {
                        Instruccion = "SELECT Id,'" + Tipo + "' AS Seccion, DiasIncapacidad AS Dias, TipoIncapacidad AS Tipo, Descuento AS Importe FROM [Tabla]nominaincapacidad " +
                                    "WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado' ";
                    }
                    else if (Tipo == "HorasExtra")
                    {
                        Instruccion = "SELECT Id,'" + Tipo + "' AS Seccion, Dias, TipoHoras AS Tipo, HorasExtras AS HorasExtras, ImportePagado AS Importe FROM [Tabla]nominahorasextra " +
                                    "WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado' ";
                    }
                    else if (Tipo == "Jubilacion")
                    {
                        Instruccion = "SELECT Id,'" + Tipo + "' AS Seccion, TotalUnaExhibicion AS TotalUnaExhibicion, TotalParcialidad AS TotalParcialidad, MontoDiario AS MontoDiario, IngresoAcumulable AS Acumulable, IngresoNoAcumulable AS NoAcumulable FROM [Tabla]nominajubilacionpensionretiro " +
                                    "WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado' ";
                    }
                    else if (Tipo == "Subsidioalempleo")
                    {
                        // The subsidy section returns the folio itself as Id, which is why
                        // EliminarPercepciones receives a folio rather than a number for this
                        // Tipo.
                        Instruccion = "SELECT FolioDocumento AS Id,'" + Tipo + "' AS Seccion, SubsidioCausado FROM [Tabla]nominacomplemento " +
                                    "WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado' ";
                    }

                    Tabla = Acceso.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                }
            }
            return Tabla;
        }

        /// <summary>
        /// Realiza la eliminacion de las percepciones seleccionadas
        /// </summary>
        public void EliminarPercepciones(out string Error, string Tipo, string Id, string Estado, string CodigoEmpresa)
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            // Removal is a soft delete that sets Estado to 'Eliminado'. Stamped or cancelled
            // documents are refused first.
            Error = "No puedes modificar un documento Timbrado o Cancelado.";
            if (Estado == "Cancelado" || Estado.Contains("Timbrado"))
                return;
            Error = "";

            try
            {
                long IdNumerico;
                // Id is placed unquoted after "Id=", so it must parse as a long for every section
                // except the subsidy, whose Id is a folio written quoted with its quotes doubled.
                if (Tipo != "Subsidioalempleo" && !long.TryParse(Id, out IdNumerico))
                {
                    Error = "El identificador no es válido.";
                    return;
                }
                if (Tipo == "Percepciones")
                {
                    Instruccion = "UPDATE [Tabla]nominapercepcion SET Estado='Eliminado' WHERE Id=" + Id;
                }
                else if (Tipo == "Deducciones")
                {
                    Instruccion = "UPDATE [Tabla]nominadeduccion SET Estado='Eliminado' WHERE Id=" + Id;
                }
                else if (Tipo == "Otrospagos")
                {
                    Instruccion = "UPDATE [Tabla]nominaotropago SET Estado='Eliminado' WHERE Id=" + Id;
                    // For other payments of type "002", the subsidy on the complement is reset to
                    // 0. This is read before the single update at the end marks the row deleted,
                    // so the lookups still find it.
                    string tipologico = Acceso.DatoTablas("SELECT TipoOtroPago FROM [Tabla]nominaotropago WHERE Id=" + Id, CodigoEmpresa);
                    if (tipologico == "002")
                    {
                        string FolioDocumento = Acceso.DatoTablas("SELECT FolioDocumento FROM [Tabla]nominaotropago WHERE Id=" + Id, CodigoEmpresa);
                        Acceso.RegistroModificado("UPDATE [Tabla]nominacomplemento SET SubsidioCausado='0' WHERE FolioDocumento='" + FolioDocumento + "'");
                    }
                }
                else if (Tipo == "AccionesoTitulos")
                {
                    Instruccion = "UPDATE [Tabla]nominaaccionestitulos SET Estado='Eliminado' WHERE Id=" + Id;
                }
                else if (Tipo == "Separacion")
                {
                    Instruccion = "UPDATE [Tabla]nominaseparacionindemnizacion SET Estado='Eliminado' WHERE Id=" + Id;
                }
                else if (Tipo == "Compensaciones")
                {
                    Instruccion = "UPDATE [Tabla]nominacompensacionsaldosafavor SET Estado='Eliminado' WHERE Id=" + Id;
                }
                else if (Tipo == "Incapacidades")
                {
                    Instruccion = "UPDATE [Tabla]nominaincapacidad SET Estado='Eliminado' WHERE Id=" + Id;
                }
                else if (Tipo == "HorasExtra")
                {
                    Instruccion = "UPDATE [Tabla]nominahorasextra SET Estado='Eliminado' WHERE Id=" + Id;
                }
                else if (Tipo == "Jubilacion")
                {
                    Instruccion = "UPDATE [Tabla]nominajubilacionpensionretiro SET Estado='Eliminado' WHERE Id=" + Id;
                }
                else if (Tipo == "Subsidioalempleo")
                {
                    // Removing the subsidy sets SubsidioCausado to '0' instead of changing any
                    // Estado.
                    Instruccion = "UPDATE [Tabla]nominacomplemento SET SubsidioCausado='0' WHERE FolioDocumento='" + Id.Replace("'", "''") + "'";
                }

                // This single execution runs whichever statement the matching branch built.
                Acceso.RegistroModificado(Instruccion);

            }
            catch (Exception e)
            {
                Error = e.Message;
            }

        }

        /// <summary>
        /// Obtiene la fecha máxima del documento y comprueba con el ultimo grupo. Si son iguales crea los documentos de lo contrario genera un error
        /// </summary>
        public void IniciarNominas(out string Error, out string Grupo, string Fecha, string FolioDocumento, string Serie, string PeriodicidadPago, string FechaPago, string FechaInicialPago, string FechaFinalPago, string TipoNomina, string CodigoEmpresa, string UsuarioCreacion)
        {
            clsFolios Folios = new clsFolios();
            DataTable Tabla = new DataTable();
            DataTable dt = new DataTable();
            Error = "";
            string Error2 = "";
            // The next batch number is taken from the consecutive of FolioUnicoDocumentos and
            // handed back through out Grupo, even when later checks stop the batch.
            Grupo = Folios.Consecutivo("documentonomina", "FolioUnicoDocumentos","Folio", "", "", "", "", ""); //El consecutivo de grupo
            int FolioNumerico = Convert.ToInt32(Grupo) - 1; // Le restamos 1 al grupo
            string Validar = "";
            string FolioNuevo = "";

            // The dates are normalized once here, and GuardarNuevo normalizes them again for each
            // employee.
            string DateFormat = Acceso.DatoConfiguracion("formatoFecha", "", "", "");
            FechaPago = Convert.ToDateTime(FechaPago).ToString(DateFormat);
            FechaInicialPago = Convert.ToDateTime(FechaInicialPago).ToString(DateFormat);
            FechaFinalPago = Convert.ToDateTime(FechaFinalPago).ToString(DateFormat);
            Fecha = Convert.ToDateTime(Fecha).ToString(DateFormat);

            // Any pending document, in any batch of this company, blocks a new batch.
            dt = Acceso.RegistroConsultado(out Error, "SELECT Folio FROM [Tabla]documentonomina WHERE Estado='' ", CodigoEmpresa);
            if (dt.Rows.Count > 0)
                Error = "Existen nominas pendientes de timbrar, primero tiene que timbrarlas o cancelarlas";

            if (Error == "")
            {
                // The company is checked before the employees, and its message is returned as it
                // stands.
                Error = ComprobarDatosEmisor(CodigoEmpresa);

                if (Error != "") return;

                // All employees not marked deleted are loaded, ordered by NumEmpleado as an
                // integer. This order decides which employee gets which folio below.
                Tabla = Acceso.RegistroConsultado(out Error, "SELECT * FROM [Tabla]nominaempleados WHERE Estado<>'Eliminado' ORDER BY CAST(NumEmpleado AS INTEGER) ASC", CodigoEmpresa);
                string Antiguedad = "";
                for (int i = 0; i < Tabla.Rows.Count; i++)
                {
                    // Seniority is computed here only so that ComprobarDatosReceptor can tell
                    // whether it is present. An empty start date yields "", which is reported as
                    // missing for contract types 01 to 08.
                    Antiguedad = CalcularAntiguedad(Tabla.Rows[i]["FechaInicioRelLaboral"].ToString(), FechaFinalPago);
                    ComprobarDatosReceptor(out Error2, Tabla.Rows[i]["Codigo"].ToString(), Antiguedad, CodigoEmpresa);
                    Error += Error2;

                }

                // Documents are created only when every employee passes. Otherwise none are
                // created and the combined message lists every employee's missing data.
                if (Error == "")
                {
                    FolioNuevo = FolioDocumento;
                    for (int i = 0; i < Tabla.Rows.Count; i++)
                    {
                        // The first employee gets FolioDocumento if that folio is free, otherwise
                        // the next consecutive. Each later employee finds the previous folio
                        // already inserted and takes a new consecutive. Example: FolioDocumento
                        // 100 free gives 100 first, then the consecutives after it.
                        Validar = Acceso.DatoTablas("SELECT Folio FROM [Tabla]documentonomina WHERE Folio='" + FolioNuevo + "'", CodigoEmpresa);
                        if (Validar == FolioNuevo)
                            FolioNuevo = Folios.Consecutivo("documentonomina", "Folio","FechaCreacion");
                        else
                            FolioNuevo = FolioDocumento;

                        // A failure for one employee is appended to Error, and the loop continues
                        // with the next employee.
                        GuardarNuevo(out Error2, FolioNuevo, Serie, Fecha, Tabla.Rows[i]["Codigo"].ToString(), Grupo, FechaPago, FechaInicialPago, FechaFinalPago, PeriodicidadPago, TipoNomina, CodigoEmpresa, UsuarioCreacion);
                        Error += Error2;
                    }
                }
                else
                {
                    Error = "Faltan los siguientes datos: " + Error;
                }
            }
            else
            {
                return;
            }


        }

        /// <summary>
        /// Eliminar una nomina
        /// </summary>
        public void EliminarNomina(out string Error, string FolioDocumento, string CodigoEmpresa, string UsuarioCreacion)
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            clsFolios Folios = new clsFolios();
            Error = "";
            try
            {
                string Fecha = Acceso.FechaActual();
                string codigoUnico = "";
                // The folio is renamed to "x_x" plus a random code plus "_" plus the old folio.
                // The rows stay in the database, the original folio becomes free for reuse, and
                // listings can exclude them by the x_x prefix.
                Folios.CodigoAleatorio(out codigoUnico, 2, CodigoEmpresa);
                codigoUnico = "x_x" + codigoUnico + "_" + FolioDocumento;

                // Every statement matches rows by the old folio, so the header and the child
                // tables can be renamed in any order.
                Instruccion = "UPDATE [Tabla]documentonomina SET Estado='Eliminado', Folio = '" + codigoUnico + "', FolioNomina = '" + codigoUnico + "'  WHERE Folio='" + FolioDocumento + "'";

                // Statements run one at a time, so an exception stops the sequence and leaves the
                // earlier changes in place.
                Acceso.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]nominadesglose SET Estado='Eliminado', FolioDocumento = '" + codigoUnico + "'  WHERE FolioDocumento='" + FolioDocumento + "'";

                Acceso.RegistroModificado(Instruccion);

                // The cfdiemitidos row is deleted outright rather than renamed.
                Instruccion = "DELETE FROM [Tabla]cfdiemitidos WHERE FolioNomina='" + FolioDocumento + "'";

                Acceso.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]nominapercepcion SET Estado='Eliminado', FolioDocumento = '" + codigoUnico + "'  WHERE FolioDocumento='" + FolioDocumento + "'";

                Acceso.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]nominadeduccion SET Estado='Eliminado', FolioDocumento = '" + codigoUnico + "'   WHERE FolioDocumento='" + FolioDocumento + "'";

                Acceso.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]nominaotropago SET Estado='Eliminado', FolioDocumento = '" + codigoUnico + "'  WHERE FolioDocumento='" + FolioDocumento + "'";

                Acceso.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]nominahorasextra SET Estado='Eliminado', FolioDocumento = '" + codigoUnico + "'   WHERE FolioDocumento='" + FolioDocumento + "'";

                Acceso.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]nominaaccionestitulos SET Estado='Eliminado', FolioDocumento = '" + codigoUnico + "'   WHERE FolioDocumento='" + FolioDocumento + "'";

                Acceso.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]nominacompensacionsaldosafavor SET Estado='Eliminado', FolioDocumento = '" + codigoUnico + "'  WHERE FolioDocumento='" + FolioDocumento + "'";

                Acceso.RegistroModificado(Instruccion);

                // The complement is renamed too, so totals queries that join on the folio no
                // longer find this document.
                Instruccion = "UPDATE [Tabla]nominacomplemento SET Estado='Eliminado', FolioDocumento = '" + codigoUnico + "' WHERE FolioDocumento='" + FolioDocumento + "'";

                Acceso.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]nominaincapacidad SET Estado='Eliminado', FolioDocumento = '" + codigoUnico + "' WHERE FolioDocumento='" + FolioDocumento + "'";

                Acceso.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]nominajubilacionpensionretiro SET Estado='Eliminado', FolioDocumento = '" + codigoUnico + "'  WHERE FolioDocumento='" + FolioDocumento + "'";

                Acceso.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]nominaseparacionindemnizacion SET Estado='Eliminado', FolioDocumento = '" + codigoUnico + "' WHERE FolioDocumento='" + FolioDocumento + "'";

                Acceso.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]nominasubcontratacion SET Estado='Eliminado', FolioDocumento = '" + codigoUnico + "' WHERE FolioDocumento='" + FolioDocumento + "'";


                Acceso.RegistroModificado(Instruccion);

                Error = "";
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
        }

        /// <summary>
        /// Cambia el estado de eliminado a activo o viceversa
        /// </summary>
        /// <param name="Error"></param>
        /// <param name="FolioDocumento"></param>
        /// <param name="Estado"></param>
        public void CambiarEstado(out string Error, string FolioDocumento, string Estado)
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            Error = "";
            try
            {
                // The state toggles between pending ('') and 'Eliminado'. Any other state is left
                // unchanged. Unlike EliminarNomina, the folio is not renamed, so it stays taken.
                if (Estado == "")
                {
                    Instruccion = "UPDATE [Tabla]documentonomina SET Estado='Eliminado' WHERE Folio='" + FolioDocumento + "'";
                    Acceso.RegistroModificado(Instruccion);

                }
                else if (Estado == "Eliminado")
                {
                    Instruccion = "UPDATE [Tabla]documentonomina SET Estado='' WHERE Folio='" + FolioDocumento + "'";
                    Acceso.RegistroModificado(Instruccion);

                }

            }
            catch (Exception e)
            {
                Error = e.Message;
            }
        }

        /// <summary>
        /// Selecciona el documento seleccionado con sus detalles
        /// </summary>
        /// <param name="drDocumento">Se regresa con el registro del documento</param>
        /// <param name="drDesgloseComplemento">Se regresa con el registro del complemento de nómina</param>
        public void SeleccionarDocumento(out string Error, string FolioDocumento, string NombreDocumento, out DataRow drDocumento, out DataRow drDesgloseComplemento, string CodigoEmpresa)
        {
            Error = "";
            drDocumento = null;
            drDesgloseComplemento = null;
            try
            {
                // The table name is "documento" plus NombreDocumento. Rows[0] throws when no row
                // matches, and that is reported with the " seleccionarDocumento" suffix.
                Instruccion = "SELECT * FROM [Tabla]documento" + NombreDocumento + " WHERE Folio='" + FolioDocumento + "'";
                drDocumento = Acceso.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];

                Instruccion = "SELECT * FROM [Tabla]nominacomplemento WHERE FolioDocumento='" + FolioDocumento + "'";
                drDesgloseComplemento = Acceso.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
            }
            catch (Exception ex)
            {
                Error = ex.Message + " seleccionarDocumento";
            }
        }

        /// <summary>
        /// Hacer las operaciones del desglose (Percepciones,Deducciones,Otros Pagos)
        /// </summary>
        public void CalcularImportes(out string Error, string FolioDocumento, string CodigoEmpresa)
        {
            Error = "";
            try
            {
                // Retirement totals add the one-time amount and both income columns for each
                // active row.
                string totalJubila = Acceso.DatoTablas("SELECT SUM(TotalUnaExhibicion + IngresoNoAcumulable + IngresoAcumulable) FROM [Tabla]nominajubilacionpensionretiro WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado'", CodigoEmpresa);
                string totalSeperacion = Acceso.DatoTablas("SELECT SUM(TotalPagado) FROM [Tabla]nominaseparacionindemnizacion WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado'", CodigoEmpresa);
                // Salary totals exclude the perception types listed here. The taxable and exempt
                // totals below still include every perception.
                string totalSueldos = Acceso.DatoTablas("SELECT SUM(ImporteGravado + ImporteExento) FROM [Tabla]nominapercepcion WHERE" +
                    " (TipoPercepcion <> '022' AND TipoPercepcion <> '023' AND TipoPercepcion <> '025' AND TipoPercepcion <> '039' AND TipoPercepcion <> '044')" +
                    " AND FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado'", CodigoEmpresa);
                string totalGravado = Acceso.DatoTablas("SELECT SUM(ImporteGravado) FROM [Tabla]nominapercepcion WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado'", CodigoEmpresa);
                string totalExcento = Acceso.DatoTablas("SELECT SUM(ImporteExento) FROM [Tabla]nominapercepcion WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado'", CodigoEmpresa);
                // Deductions keep their amount in ImporteGravado. Type "002" is counted as
                // retained taxes and every other type as other deductions.
                string TotalOtrasDeducciones = Acceso.DatoTablas("SELECT SUM(ImporteGravado) FROM [Tabla]nominadeduccion WHERE TipoPercepcion<>'002' AND FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado'", CodigoEmpresa);
                string TotalImpuestosRetenidos = Acceso.DatoTablas("SELECT SUM(ImporteGravado) FROM [Tabla]nominadeduccion WHERE TipoPercepcion='002' AND FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado'", CodigoEmpresa);

                if (totalJubila == "")
                    totalJubila = "0";
                if (totalSeperacion == "")
                    totalSeperacion = "0";
                if (totalSueldos == "")
                    totalSueldos = "0";
                if (totalGravado == "")
                    totalGravado = "0";
                if (totalExcento == "")
                    totalExcento = "0";
                if (TotalOtrasDeducciones == "")
                    TotalOtrasDeducciones = "0";
                if (TotalImpuestosRetenidos == "")
                    TotalImpuestosRetenidos = "0";

                // Example: salaries 1000, no separation or retirement, other payments 50, other
                // deductions 100 and retained taxes 150. This gives perceptions 1000, subtotal
                // 1050, deductions 250 and total 800.
                double totalpercepciones = Convert.ToDouble(totalSueldos) + Convert.ToDouble(totalSeperacion) + Convert.ToDouble(totalJubila);
                double totaldeducciones = Convert.ToDouble(TotalOtrasDeducciones) + Convert.ToDouble(TotalImpuestosRetenidos);

                string totalOtrosPagos = Acceso.DatoTablas("SELECT SUM(Importe) FROM [Tabla]nominaotropago WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado'", CodigoEmpresa);
                if (totalOtrosPagos == "")
                    totalOtrosPagos = "0";

                double SubTotal = totalpercepciones + Convert.ToDouble(totalOtrosPagos);

                //Actualizar desglose del comprobante
                Instruccion = "UPDATE [Tabla]nominadesglose SET SubImporte=" + SubTotal + ",Importe=" + SubTotal + ",ValorUnitario=" + SubTotal + ",Total=" + SubTotal + " WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado'";
                Acceso.RegistroModificado(Instruccion, "[Tabla]nominadesglose");

                //Actualizar el complemento
                double Descuento = totaldeducciones;
                double Total = totalpercepciones + Convert.ToDouble(totalOtrosPagos) - totaldeducciones;
                // The complement stores every partial total so that CalcularTotales and
                // CalcularTotalesGenerales can read them without summing the child tables again.
                Instruccion = "UPDATE [Tabla]nominacomplemento SET TotalPercepciones=" + totalpercepciones + ",TotalDeducciones=" + totaldeducciones + ",TotalOtrosPagos=" + totalOtrosPagos +
                              ",TotalImpuestosRetenidos=" + TotalImpuestosRetenidos + ",TotalSeparacionIndemnizacion=" + totalSeperacion +
                              ",TotalJubilacionPensionRetiro=" + totalJubila + ",TotalGravado=" + totalGravado + ",TotalExento=" + totalExcento +
                              ",TotalOtrasDeducciones=" + TotalOtrasDeducciones + ",TotalSueldos= " + totalSueldos + " WHERE FolioDocumento='" + FolioDocumento + "' AND Estado<>'Eliminado'";
                Acceso.RegistroModificado(Instruccion, "[Tabla]nominacomplemento");

                //Actualizar el documento general
                Instruccion = "UPDATE [Tabla]documentonomina SET SubImporte=" + SubTotal + ", DescuentoIndividual=" + Descuento + ", Total=" + Total + ",TotalLetra='" + Acceso.CantidadEnLetra(Total) + "' WHERE Folio='" + FolioDocumento + "' AND Estado=''";
                Acceso.RegistroModificado(Instruccion, "[Tabla]documentonomina");
            }
            catch (Exception ex)
            {
                Error = ex.Message + " calcular importes";
            }
        }

        /// <summary>
        /// Calcular los totales para cada grupo
        /// </summary>
        /// <param name="Error"></param>
        /// <param name="FolioDocumento"></param>
        /// <param name="CodigoEmpresa"></param>
        /// <returns></returns>
        public DataTable CalcularTotales(out string Error, string FolioDocumento,  string CodigoEmpresa)
        {
            Error = "";
            try
            {
                // The query returns one row per matching document, joining the header and
                // complement columns of that folio.
                Instruccion = "SELECT d.*,c.* FROM [Tabla]documentonomina d INNER JOIN [Tabla]nominacomplemento c ON d.Folio=c.FolioDocumento WHERE c.FolioDocumento='" + FolioDocumento + "' AND c.Estado<>'Eliminado'";
                return Acceso.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                Error = ex.Message + " calcular totales";
                return null;
            }
        }

        /// <summary>
        /// Calcular los totales para cada grupo
        /// </summary>
        /// <param name="Error"></param>
        /// <param name="Grupo"></param>
        /// <param name="CodigoEmpresa"></param>
        /// <returns></returns>
        public DataTable CalcularTotalesGenerales(out string Error, string Grupo, string CodigoEmpresa)
        {
            Error = "";
            try
            {
                // With a group, it sums that batch's documents that are neither deleted nor
                // cancelled. Without one, it sums every pending document.
                if (Grupo != "")
                {
                    Instruccion = "SELECT SUM(c.TotalPercepciones) AS TotalPercepciones, SUM(c.TotalDeducciones) AS TotalDeducciones, " +
                        "SUM(c.TotalOtrosPagos) AS TotalOtrosPagos, SUM(d.Total) AS Total FROM [Tabla]documentonomina d INNER JOIN [Tabla]nominacomplemento c " +
                        "ON d.Folio=c.FolioDocumento WHERE FolioUnicoDocumentos='" + Grupo + "' AND d.Estado<>'Eliminado' AND d.Estado<>'Cancelado'";
                }
                else
                {
                    Instruccion = "SELECT SUM(c.TotalPercepciones) AS TotalPercepciones, SUM(c.TotalDeducciones) AS TotalDeducciones, SUM(c.TotalOtrosPagos) AS TotalOtrosPagos, SUM(d.Total) AS Total " +
                    "FROM [Tabla]documentonomina d INNER JOIN [Tabla]nominacomplemento c ON d.Folio=c.FolioDocumento WHERE d.Estado=''";
                }
                return Acceso.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                Error = ex.Message + " calcular totales";
                return null;
            }
        }

        /// <summary>
        /// Agrega las percepciones con periodicidad
        /// </summary>
        public void PercepcionesAnteriores(out string Error, string CodigoReceptor, string FolioNuevo, string CodigoEmpresa, string UsuarioCreacion)
        {
            DataTable Tabla = new DataTable();
            DataTable Tabla2 = new DataTable();            
            DataTable Desgloses = new DataTable();
            DataTable TablaOtro = new DataTable();
            string Folio = "";
            Error = "";
            try
            {
                // The source is the employee's newest document by FechaDocumento whose Estado is
                // not '', 'Cancelado' or 'Eliminado'. The new document, still pending, is
                // therefore never its own source.
                Instruccion = "SELECT TOP 1 Folio FROM [Tabla]documentonomina WHERE ReceptorFacturacion='" + CodigoReceptor + "' AND Estado<>'' AND Estado<>'Cancelado'" + 
                    " AND Estado <>'Eliminado'  ORDER BY FechaDocumento DESC ";
                Folio = Acceso.DatoTablas(Instruccion, CodigoEmpresa);

                int Contador = 0;
                string NoFolios = "";
                // If the chosen document has no active perceptions, it is excluded and the next
                // older one is loaded, for at most three attempts. After the third miss, the last
                // folio loaded is used without being counted.
                for (int i = 0; i < 3; i++)
                {
                    Contador = Convert.ToInt32(Acceso.DatoTablas("SELECT Count(Periodico) FROM [Tabla]nominapercepcion WHERE FolioDocumento='" + Folio + "' AND Estado<>'Eliminado'", CodigoEmpresa));
                    if (Contador <= 0)
                    {
                        NoFolios = NoFolios + " AND Folio<>'" + Folio + "'";
                        Instruccion = "SELECT TOP 1 Folio FROM [Tabla]documentonomina WHERE ReceptorFacturacion='" + CodigoReceptor + "' AND Estado<>'' AND Estado<>'Cancelado'" + 
                            " AND Estado <>'Eliminado' " + NoFolios + "  ORDER BY FechaDocumento DESC ";
                        Folio = Acceso.DatoTablas(Instruccion, CodigoEmpresa);
                    }
                    else
                    {
                        break;
                    }
                }


                
                // Perceptions, deductions and other payments are read from the chosen folio in Id
                // order, so copies keep their original sequence.
                Instruccion = "SELECT * FROM [Tabla]nominapercepcion WHERE FolioDocumento='" + Folio + "' AND Estado<>'Eliminado' ORDER BY Id ASC";
                Tabla = Acceso.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);


                Instruccion = "SELECT * FROM [Tabla]nominadeduccion WHERE FolioDocumento='" + Folio + "' AND Estado<>'Eliminado' ORDER BY Id ASC";
                Tabla2 = Acceso.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);

                Instruccion = "SELECT * FROM [Tabla]nominaotropago WHERE FolioDocumento='" + Folio + "' AND Estado<>'Eliminado' ORDER BY Id ASC";
                TablaOtro = Acceso.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);

                for (int i = 0; i < Tabla.Rows.Count; i++)
                {
                    // Only periodic perceptions other than type "017" are copied. Estado "" is
                    // passed so the state check passes, but ComprobarPercepciones still runs, so a
                    // line whose Clave is shorter than 3 characters is not copied.
                    if (Tabla.Rows[i]["Periodico"].ToString() == "1" && Tabla.Rows[i]["TipoPercepcion"].ToString() != "017")
                    {
                        AgregarPercepciones(out Error, "percepcion", FolioNuevo, "", Tabla.Rows[i]["Periodico"].ToString(),Tabla.Rows[i]["TipoPercepcion"].ToString(),
                            Tabla.Rows[i]["Clave"].ToString(), Tabla.Rows[i]["Concepto"].ToString(), Tabla.Rows[i]["ImporteGravado"].ToString(),
                            Tabla.Rows[i]["ImporteExento"].ToString(), UsuarioCreacion);

                        // Share-grant rows are read from the old folio each time, and the row at
                        // the same index as the perception being copied is carried over when one
                        // exists.
                        Instruccion = "SELECT * FROM [Tabla]nominaaccionestitulos WHERE FolioDocumento='" + Folio + "'";
                        Desgloses = Acceso.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);

                        if (Desgloses.Rows.Count > i)
                            AgregarAcciones(out Error, FolioNuevo, "", Desgloses.Rows[i]["ValorMercado"].ToString(), Desgloses.Rows[i]["PrecioAlOtorgarse"].ToString(), UsuarioCreacion);
                    }
                }

                for (int i = 0; i < Tabla2.Rows.Count; i++)
                {
                    if (Tabla2.Rows[i]["Periodico"].ToString() == "1")
                        AgregarPercepciones(out Error, "deduccion", FolioNuevo, "", Tabla2.Rows[i]["Periodico"].ToString(), Tabla2.Rows[i]["TipoPercepcion"].ToString(),
                            Tabla2.Rows[i]["Clave"].ToString(), Tabla2.Rows[i]["Concepto"].ToString(), Tabla2.Rows[i]["ImporteGravado"].ToString(), 
                            Tabla2.Rows[i]["ImporteExento"].ToString(), UsuarioCreacion);
                }

                for (int i = 0; i < TablaOtro.Rows.Count; i++)
                {
                    if (TablaOtro.Rows[i]["Periodico"].ToString() == "1")
                    {
                        AgregarOtrosPagos(out Error, FolioNuevo, "", TablaOtro.Rows[i]["Periodico"].ToString(), TablaOtro.Rows[i]["TipoOtroPago"].ToString(), 
                            TablaOtro.Rows[i]["Clave"].ToString(), TablaOtro.Rows[i]["Concepto"].ToString(), TablaOtro.Rows[i]["Importe"].ToString(), UsuarioCreacion);

                        // A periodic "002" payment also carries the old complement's
                        // SubsidioCausado into the new complement.
                        if (TablaOtro.Rows[i]["TipoOtroPago"].ToString() == "002")
                        {
                            string Subsidio = Acceso.DatoTablas("SELECT SubsidioCausado FROM [Tabla]nominacomplemento WHERE FolioDocumento='" + Folio + "'", CodigoEmpresa);
                            Instruccion = "UPDATE [Tabla]nominacomplemento SET SubsidioCausado=" + Subsidio + " WHERE FolioDocumento='" + FolioNuevo + "'";
                            Acceso.RegistroModificado(Instruccion);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }

        }

        /// <summary>
        /// Cancelar nomina
        /// </summary>
        public void Cancelar(out string Error, string FolioDocumento, string Documento, string CodigoEmpresa)
        {            
            Error = "";
            string Estado = Acceso.DatoTablas("SELECT Estado FROM [Tabla]documentonomina WHERE Folio='" + FolioDocumento + "'", CodigoEmpresa);
            // Only a stamped document is cancelled through CancelaCFDI, and its state becomes
            // 'Cancelado' only when that call returns no error.
            if (Estado.Contains("Timbrado"))
            {
                clsTimbradoNomina Timbrar = new clsTimbradoNomina();                
                Timbrar.CancelaCFDI(out Error, FolioDocumento, "", "");
                if (Error == "")
                {
                    Instruccion = "UPDATE [Tabla]documentonomina SET Estado='Cancelado' WHERE Folio='" + FolioDocumento + "'";
                    Acceso.RegistroModificado(Instruccion);
                }
                if (Error != "") return;
            }
            else if (Estado == "Cancelado")
            {
                Error = "Este documento ya estaba cancelado";
            }
            else// se elimina si no esta timbrado
            {

                // A document that is neither stamped nor cancelled is renamed and marked deleted
                // as in EliminarNomina, but only its header row is touched here.
                clsFolios Folios = new clsFolios();
                string codigoUnico = "";
                Folios.CodigoAleatorio(out codigoUnico, 2, CodigoEmpresa);
                codigoUnico = "x_x" + codigoUnico + "_" + FolioDocumento;
                Instruccion = "UPDATE [Tabla]documentonomina SET Estado='Eliminado', Folio = '" + codigoUnico + "', FolioNomina = '" + codigoUnico + "'  WHERE Folio='" + FolioDocumento + "'";
                Acceso.RegistroModificado(Instruccion);
            }

        }


        /// <summary>
        /// Realizar separador de tablas(Paginador)
        /// </summary>
        public DataTable ListadoAutocompletar(string Campos, string Tabla = "", string Condicion = "", int Limite = 20, string CodigoEmpresa = "")
        {
            string Error = "";
            clsAccesoDatos Acceso = new clsAccesoDatos();
            // se genera la instruccion
            if (Limite > 0)
                Instruccion = "SELECT TOP " + Limite + " " + Campos + " FROM [Tabla]" + Tabla;



            if (Condicion != "") Instruccion = Instruccion + " WHERE " + Condicion;

            try
            {


                return Acceso.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);//  ejecutar la instruccion y la regresa como datatable
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        #region Referentes a NominasDocumento

        /// <summary>
        /// Comprueba el estado de un documento en específico.
        /// </summary>
        /// <param name="Folio"></param>
        /// <returns></returns>
        public string EstadoDocumento(string Folio, string CodigoEmpresa)
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            // The method returns whatever DatoTablas returns for that folio's Estado column.
            return Acceso.DatoTablas("SELECT Estado FROM [Tabla]documentonomina WHERE Folio='" + Folio + "'", CodigoEmpresa);
        }

        /// <summary>
        /// Genera las fechas necesarias para la nueva prefactura
        /// </summary>
        public void NuevaFecha(string Periodicidad, out string FechaPago, out string FechaInicial, out string FechaFinal)
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            DataTable ds = new DataTable();
            FechaPago = "";
            FechaInicial = "";
            FechaFinal = "";

            // The query takes the most recently created stamped or test document. With no such
            // document, all three outputs stay "".
            ds = SeleccionarUltimoDocumento("d.Estado='Timbrado' OR d.Estado='Prueba'");

            if (ds.Rows.Count > 0)
            {
                DateTime FFinal = Convert.ToDateTime(ds.Rows[0]["FechaFinalPago"]);
                DateTime FPago = Convert.ToDateTime(ds.Rows[0]["FechaPago"]);
                // The new period always starts the day after the previous final pay date.
                DateTime FIncio = FFinal.AddDays(1);
                // FHoy starts as today. A periodicity not handled below leaves the final date as
                // today and the pay date as the previous one.
                DateTime FHoy = Convert.ToDateTime(Acceso.FechaActual());



                if (Periodicidad == "01")//Diario
                {
                    FHoy = FFinal.AddDays(1);
                    FPago = FPago.AddDays(1);
                }
                else if (Periodicidad == "02")//Semanal
                {
                    FHoy = FFinal.AddDays(7);
                    FPago = FPago.AddDays(7);
                }
                else if (Periodicidad == "03")//Catorcenal
                {
                    FHoy = FFinal.AddDays(14);
                    FPago = FPago.AddDays(14);
                }
                else if (Periodicidad == "04")//Quincenal
                {
                    // For "04", a start on the 16th runs to the last day of that month, found as
                    // the first of the month plus one month minus one day, and pay falls on that
                    // day too. Any other start adds 15 days to both the end and the pay dates.
                    if (FIncio.Day == 16)
                    {
                        DateTime Fecha15 = Convert.ToDateTime(FIncio.Year + "-" + FIncio.Month + "-1");
                        Fecha15 = Fecha15.AddMonths(1).AddDays(-1);
                        FHoy = Fecha15;
                        FPago = Fecha15;
                    }
                    else
                    {
                        FHoy = FFinal.AddDays(15);
                        FPago = FPago.AddDays(15);
                    }

                }
                else if (Periodicidad == "05")//Mensual
                {
                    FHoy = FFinal.AddMonths(1);
                    FPago = FPago.AddMonths(1);
                }
                else if (Periodicidad == "06")//bimestral
                {
                    FHoy = FFinal.AddMonths(2);
                    FPago = FPago.AddMonths(2);
                }

                // The outputs use dd/MM/yyyy regardless of the configured formatoFecha.
                FechaPago = FPago.ToString("dd/MM/yyyy");
                FechaInicial = FIncio.ToString("dd/MM/yyyy");
                FechaFinal = FHoy.ToString("dd/MM/yyyy");



            }
        }

        /// <summary>
        /// Se utiliza para llenar el cliente en caso de que ya existan prefacturas
        /// </summary>
        public void SeleccionarNombreEmpleado(out string Error, string Folio, string CodigoEmpresa)
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            Error = "";
            string Nombre = "";
            string Codigo = "";
            try
            {
                // The folio leads to the employee code, and the code leads to the name.
                Codigo = Acceso.DatoTablas("SELECT ReceptorFacturacion FROM [Tabla]documentonomina WHERE Folio='" + Folio + "'", CodigoEmpresa);
                Nombre = Acceso.DatoTablas("SELECT RazonSocial FROM [Tabla]nominaempleados WHERE Codigo='" + Codigo + "'", CodigoEmpresa);
            }
            catch (Exception e)
            {
                Error = "Error :" + e.Message;
            }
            // The out Error ends up holding the employee's name, or "" when none is found, so
            // callers read the name from it.
            Error = Nombre;
        }

        /// <summary>
        /// Se utiliza en el lote de nominas para borrar.
        /// </summary>
        public void BorrarNominas(string FolioNomina)
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            // The text is placed inside IN (...) as it stands, so callers pass a list of quoted
            // folios such as 'A1','A2'. These are hard deletes across the header and every child
            // table.
            Acceso.RegistroModificado("DELETE FROM [Tabla]documentonomina WHERE FolioNomina IN (" + FolioNomina + ")");
            Acceso.RegistroModificado("DELETE FROM [Tabla]cfdiemitidos WHERE FolioNomina IN (" + FolioNomina + ")");
            Acceso.RegistroModificado("DELETE FROM [Tabla]nominacomplemento WHERE FolioDocumento IN (" + FolioNomina + ")");
            Acceso.RegistroModificado("DELETE FROM [Tabla]nominadesglose WHERE FolioDocumento IN (" + FolioNomina + ")");
            Acceso.RegistroModificado("DELETE FROM [Tabla]nominacomplemento WHERE FolioDocumento IN (" + FolioNomina + ")");
            Acceso.RegistroModificado("DELETE FROM [Tabla]nominaaccionestitulos WHERE FolioDocumento IN (" + FolioNomina + ")");
            Acceso.RegistroModificado("DELETE FROM [Tabla]nominacompensacionsaldosafavor WHERE FolioDocumento IN (" + FolioNomina + ")");
            Acceso.RegistroModificado("DELETE FROM [Tabla]nominahorasextra WHERE FolioDocumento IN (" + FolioNomina + ")");
            Acceso.RegistroModificado("DELETE FROM [Tabla]nominaincapacidad WHERE FolioDocumento IN (" + FolioNomina + ")");
            Acceso.RegistroModificado("DELETE FROM [Tabla]nominajubilacionpensionretiro WHERE FolioDocumento IN (" + FolioNomina + ")");
            Acceso.RegistroModificado("DELETE FROM [Tabla]nominaotropago WHERE FolioDocumento IN (" + FolioNomina + ")");
            Acceso.RegistroModificado("DELETE FROM [Tabla]nominapercepcion WHERE FolioDocumento IN (" + FolioNomina + ")");
            Acceso.RegistroModificado("DELETE FROM [Tabla]nominaseparacionindemnizacion WHERE FolioDocumento IN (" + FolioNomina + ")");
            Acceso.RegistroModificado("DELETE FROM [Tabla]nominasubcontratacion WHERE FolioDocumento IN (" + FolioNomina + ")");
        }
        #endregion

        /// <summary>
        /// Returns seniority as an ISO 8601 duration counted in whole weeks, because formatoP is
        /// set to "Semanal". An empty start date, or the placeholder start value tested below,
        /// returns "".
        /// </summary>
        public string CalcularAntiguedad(string FechaInicioRel, string FechaFinPago)
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            string Antiguedad = "";
            string formatoP = "Semanal";

            if (FechaInicioRel == "" || FechaInicioRel.Contains("1900-01-01"))
            {
                Antiguedad = "";
                return Antiguedad;
            }
            DateTime FechaInicio = Convert.ToDateTime(FechaInicioRel);
            DateTime FechaFin = Convert.ToDateTime(FechaFinPago);
            if (formatoP == "Semanal" || formatoP == "Semanas")
            {
                // The count includes both ends and then truncates to whole weeks. Example: an end
                // date 13 days after the start gives DiasT 14 and "P2W", while 12 days after gives
                // DiasT 13 and "P1W".
                TimeSpan Ts = FechaFin - FechaInicio;
                int DiasT = Ts.Days + 1;
                Antiguedad = "P" + Convert.ToString((DiasT / 7)) + "W";
                return Antiguedad;
            }
            else if (formatoP == "Años")
            {
                int Anios = 0;
                int Meses = 0;
                int Dias = 0;
                DateTime FInicio = FechaInicio.AddYears(1);
                DateTime FUltimo = FechaInicio;

                do
                {
                    if (FInicio <= FechaFin)
                    {
                        Anios++;
                        FUltimo = FInicio;
                        FInicio = FInicio.AddYears(1);
                    }
                } while (FInicio <= FechaFin);

                FInicio = FUltimo.AddMonths(1);

                do
                {
                    if (FInicio <= FechaFin)
                    {
                        Meses++;
                        FUltimo = FInicio;
                        FInicio = FInicio.AddMonths(1);
                    }
                } while (FInicio <= FechaFin);
                FInicio = FUltimo;

                do
                {
                    if (FInicio <= FechaFin)
                    {
                        Dias++;
                        FUltimo = FInicio;
                        FInicio = FInicio.AddDays(1);
                    }
                } while (FInicio <= FechaFin);

                string Y = Anios + "Y";
                string M = Meses + "M";
                string D = Dias + "D";
                if (Anios == 0)
                    Y = "";
                if (Meses == 0)
                    M = "";
                if (Dias == 0)
                    D = "";
                Antiguedad = "P" + Y + M + D;
                return Antiguedad;
            }
            else
            {
                return Antiguedad = "";
            }
        }

        /// <summary>
        /// Optencion de la Cadena Original.
        /// </summary>
        /// <param name="FolioDocumento"></param>
        /// <param name="CodigoEmpresa"></param>
        /// <returns></returns>
        public string CadenaCalculada(string FolioDocumento, string CodigoEmpresa)
        {
            string Error = "";
            clsTimbradoNomina Cadena = new clsTimbradoNomina();

            string CadenaOriginal = "";

            DataRow Documentos;
            DataTable Desglose;

            DataSet ds = new DataSet();
            // Here FolioDocumento is used as the numeric Id of the header and as an unquoted
            // FolioDocumento value in every child query.
            Documentos = Acceso.RegistroConsultado(out Error, "SELECT * FROM [Tabla]documentonomina WHERE Id=" + FolioDocumento, CodigoEmpresa).Rows[0];

            Desglose = Acceso.RegistroConsultado(out Error, "SELECT * FROM [Tabla]nominadesglose WHERE FolioDocumento=" + FolioDocumento, CodigoEmpresa);

            // Each adapter gets its own connection from ConexionBD. SqlDataAdapter.Fill opens a
            // closed connection and closes it again after filling.
            SqlDataAdapter mySqlCommand1 = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM [Tabla]documentonomina WHERE Id=" + FolioDocumento, Acceso.ConexionBD());
            SqlDataAdapter mySqlCommand2 = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM [Tabla]nominadesglose WHERE FolioDocumento=" + FolioDocumento, Acceso.ConexionBD());
            SqlDataAdapter mySqlCommand3 = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM [Tabla]nominacomplemento WHERE FolioDocumento=" + FolioDocumento, Acceso.ConexionBD());
            SqlDataAdapter mySqlCommand4 = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM [Tabla]nominapercepcion WHERE FolioDocumento=" + FolioDocumento, Acceso.ConexionBD());
            SqlDataAdapter mySqlCommand5 = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM [Tabla]nominadeduccion WHERE FolioDocumento=" + FolioDocumento, Acceso.ConexionBD());
            SqlDataAdapter mySqlCommand6 = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM [Tabla]nominaincapacidad WHERE FolioDocumento=" + FolioDocumento, Acceso.ConexionBD());
            SqlDataAdapter mySqlCommand7 = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM [Tabla]nominahorasextra WHERE FolioDocumento=" + FolioDocumento, Acceso.ConexionBD());
            SqlDataAdapter mySqlCommand8 = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM [Tabla]nominasubcontratacion WHERE FolioDocumento=" + FolioDocumento, Acceso.ConexionBD());
            SqlDataAdapter mySqlCommand9 = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM [Tabla]nominaaccionestitulos WHERE FolioDocumento=" + FolioDocumento, Acceso.ConexionBD());
            SqlDataAdapter mySqlCommand10 = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM [Tabla]nominaotropago WHERE FolioDocumento=" + FolioDocumento, Acceso.ConexionBD());
            SqlDataAdapter mySqlCommand11 = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM [Tabla]nominajubilacionpensionretiro WHERE FolioDocumento=" + FolioDocumento, Acceso.ConexionBD());
            SqlDataAdapter mySqlCommand12 = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM [Tabla]nominaseparacionindemnizacion WHERE FolioDocumento=" + FolioDocumento, Acceso.ConexionBD());
            SqlDataAdapter mySqlCommand13 = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM [Tabla]nominacompensacionsaldosafavor WHERE FolioDocumento=" + FolioDocumento, Acceso.ConexionBD());
            // The EntidadSNCF table gets rows only when the complement has a positive
            // MontoRecursoPropio.
            SqlDataAdapter mySqlCommand14 = new System.Data.SqlClient.SqlDataAdapter("SELECT OrigenRecurso,MontoRecursoPropio FROM [Tabla]nominacomplemento WHERE MontoRecursoPropio>0 AND FolioDocumento=" + FolioDocumento, Acceso.ConexionBD());

            // The names given to Fill become the DataTable names inside ds, which is the set
            // CadenaOriginal receives.
            mySqlCommand1.Fill(ds, "Documento");
            mySqlCommand2.Fill(ds, "Desglose");
            mySqlCommand3.Fill(ds, "Nomina");
            mySqlCommand4.Fill(ds, "Percepcion");
            mySqlCommand5.Fill(ds, "Deduccion");
            mySqlCommand6.Fill(ds, "Incapacidad");
            mySqlCommand7.Fill(ds, "HorasExtra");
            mySqlCommand8.Fill(ds, "SubContratacion");
            mySqlCommand9.Fill(ds, "AccionesOTitulos");
            mySqlCommand10.Fill(ds, "OtroPago");
            mySqlCommand11.Fill(ds, "JubilacionPensionRetiro");
            mySqlCommand12.Fill(ds, "SeparacionIndemnizacion");
            mySqlCommand13.Fill(ds, "CompensacionSaldosAFavor");
            mySqlCommand14.Fill(ds, "EntidadSNCF");

            CadenaOriginal = Cadena.CadenaOriginal(ds, "");

            return CadenaOriginal;
        }

        // es el grupo mas reciente si esta en activo
        public string UltimoGrupo(string CodigoEmpresa)
        {

            clsAccesoDatos Acceso = new clsAccesoDatos();
            string Error = "";
            DataTable ds = new DataTable();

            // The latest batch is the one holding the highest numeric folio across all documents.
            // When none exists, "0" is used.
            string UltimoGrupo = Acceso.DatoTablas("SELECT TOP 1 FolioUnicoDocumentos FROM [Tabla]documentonomina d INNER JOIN [Tabla]cfdiemitidos c ON d.Folio=c.FolioNomina ORDER BY CAST(REPLACE(d.Folio, c.Serie, '') AS INTEGER) DESC", CodigoEmpresa);
            if (UltimoGrupo == "")
                UltimoGrupo = "0";

            ds = Acceso.RegistroConsultado(out Error, "SELECT * FROM [Tabla]documentonomina WHERE FolioUnicoDocumentos='" + UltimoGrupo + "'", CodigoEmpresa);
            for (int i = 0; i < ds.Rows.Count; i++)
            {
                // The batch is returned only if one of its documents has Estado exactly "Activo".
                // Otherwise the method returns "0".
                if (ds.Rows[i]["Estado"].ToString() == "Activo")
                    return ds.Rows[i]["FolioUnicoDocumentos"].ToString();
            }

            return "0";
        }

        /// <summary>
        /// Selecciona el utltimo documento de los 2(oficial y de prueba) que esten timbrados
        /// </summary>
        public DataTable SeleccionarUltimoDocumento(string Condiciones = "", string CodigoEmpresa = "")
        {
            string Error = "";
            clsAccesoDatos Acceso = new clsAccesoDatos();
            DataTable TablaDoc = new DataTable();
            // The conditions get the WHERE keyword added, and the newest row by FechaCreacion is
            // returned. Exceptions are swallowed, so a failed query yields an empty table.
            if (Condiciones != "")
                Condiciones = "WHERE " + Condiciones;


            Instruccion = "SELECT TOP 1 d.Folio, d.FolioUnicoDocumentos, d.FechaDocumento, f.Serie," +
                          "c.TipoNomina,c.PeriodicidadPago,c.FechaPago,c.FechaInicialPago,c.FechaFinalPago " +
                           "FROM [Tabla]documentonomina d  INNER JOIN [Tabla]cfdiemitidos f " +
                          "ON d.Folio=f.FolioNomina INNER JOIN [Tabla]nominacomplemento c ON d.Folio=c.FolioDocumento " +
                          Condiciones + " ORDER BY d.FechaCreacion DESC";
            try
            {
                TablaDoc = Acceso.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception)
            {

            }

            return TablaDoc;

        }

        /// <summary>
        /// Seleccionar la percepcion por su ID 
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public void SeleccionarPercepciones(string Id, string Tipo, out DataTable Tabla, string CodigoEmpresa)
        {
            string Error = "";
            // The table is "nomina" plus Tipo, and Id is placed unquoted, so it must be numeric.
            Tabla = Acceso.RegistroConsultado(out Error, "SELECT * FROM [Tabla]nomina" + Tipo + " WHERE Id=" + Id, CodigoEmpresa);
        }

        /// <summary>
        /// Seleccionar subsidio
        /// </summary>
        /// <param name="FolioDocumento"></param>
        /// <returns></returns>
        public string SeleccionarSubsidio(string FolioDocumento, string CodigoEmpresa)
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            string Subsidio = "0";
            try
            {
                // An exception gives "0". Otherwise the method returns whatever DatoTablas returns
                // for the complement.
                Subsidio = Acceso.DatoTablas("SELECT SubsidioCausado FROM [Tabla]nominacomplemento WHERE FolioDocumento='" + FolioDocumento + "'", CodigoEmpresa);
            }
            catch (Exception err)
            {
                err.ToString();
                Subsidio = "0";
            }
            return Subsidio;
        }

        /// <summary>
        /// Seleccionar la percepcion por su ID para editar clave y concepto
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public DataTable SeleccionarPorId(string Id, string Tipo, string CodigoEmpresa)
        {
            string Error = "";
            DataTable Tabla = new DataTable();
            Tabla = null;
            // Only Clave and Concepto are read, for editing. Tipo and Id are used as in
            // SeleccionarPercepciones.
            Tabla = Acceso.RegistroConsultado(out Error, "SELECT Clave,Concepto FROM [Tabla]nomina" + Tipo + " WHERE Id=" + Id, CodigoEmpresa);


            return Tabla;
        }

        /// <summary>
        /// Obtiene las percepciones mediante una comparación
        /// </summary>
        public DataTable AgregarPercepcionClave(out string Error, string Clave, string Tipo, string FolioDocumento,  string CodigoEmpresa)
        {
            Error = "";
            // The employee of the given document is found first. The method then lists every line
            // with this Clave from any of that employee's documents, newest Id first.
            string CodigoEmpleado = Acceso.DatoTablas("SELECT ReceptorFacturacion FROM [Tabla]documentonomina WHERE Folio='" + FolioDocumento + "'", CodigoEmpresa);
            DataTable Tabla = Acceso.RegistroConsultado(out Error, "SELECT d.* FROM [Tabla]nomina" + Tipo + " d INNER JOIN [Tabla]documentonomina n ON d.FolioDocumento=n.Folio " +
                               "WHERE d.Clave='" + Clave + "' AND n.ReceptorFacturacion='" + CodigoEmpleado + "' ORDER BY Id DESC", CodigoEmpresa);

            return Tabla;
        }

        /// <summary>
        /// Obtiene el grupo disponible
        /// </summary>
        public string ObtenerGrupo()
        {
            clsFolios Folios = new clsFolios();
            // The next batch number comes from clsFolios, the same source IniciarNominas uses.
            string Grupo = Folios.Consecutivo("documentonomina", "FolioUnicoDocumentos","Id");
            return Grupo;
        }

        /// <summary>
        /// Obtiene los datos del grupo en especifico
        /// </summary>
        public void ConsultarGrupo(string FolioDocumento, out string serie, out string FolioInicial, out string FolioFinal, string CodigoEmpresa)
        {
            string Error;
            clsAccesoDatos Acceso = new clsAccesoDatos();
            DataTable Tabla = new DataTable();

            // The document must exist, because Rows[0] is read directly. The first and last folios
            // of its batch are then taken by numeric order, skipping deleted documents.
            Tabla = Acceso.RegistroConsultado(out Error, "SELECT * FROM [Tabla]documentonomina d INNER JOIN [Tabla]cfdiemitidos c ON d.Folio=c.FolioNomina WHERE d.Folio='" + FolioDocumento + "'", CodigoEmpresa);
            serie = Tabla.Rows[0]["Serie"].ToString();
            FolioInicial = Acceso.DatoTablas("SELECT TOP 1 d.Folio FROM [Tabla]documentonomina d INNER JOIN [Tabla]cfdiemitidos c ON d.Folio=c.FolioNomina WHERE d.FolioUnicoDocumentos='" +
                                             Tabla.Rows[0]["FolioUnicoDocumentos"] + "'  AND d.Estado<>'Eliminado'  ORDER BY CAST(REPLACE(d.Folio, c.Serie, '') AS INTEGER) ASC", CodigoEmpresa);
            FolioFinal = Acceso.DatoTablas("SELECT TOP 1 d.Folio FROM [Tabla]documentonomina d INNER JOIN [Tabla]cfdiemitidos c ON d.Folio=c.FolioNomina WHERE d.FolioUnicoDocumentos='" +
                                             Tabla.Rows[0]["FolioUnicoDocumentos"] + "'  AND d.Estado<>'Eliminado'  ORDER BY CAST(REPLACE(d.Folio, c.Serie, '') AS INTEGER) DESC", CodigoEmpresa);




        }

        /// <summary>
        /// Avisa del pendiente que hay. 
        /// </summary>
        /// <param name="Error"></param>
        public void ComprobarPendientes(out string Error, string Grupo, string CodigoEmpresa)
        {
            Error = "";
            // Pending documents are those with Estado '' in this batch. COUNT always returns a
            // number, so Convert.ToInt32 receives digits.
            string Pendiente = Acceso.DatoTablas("SELECT COUNT(DISTINCT Folio) FROM [Tabla]documentonomina WHERE Estado='' AND FolioUnicoDocumentos='" + Grupo + "'", CodigoEmpresa);

            if (Convert.ToInt32(Pendiente) > 0)
                Error = "Existen nominas pendientes de timbrar, primero tiene que timbrarlas o cancelarlas";
        }

        /// <summary>
        /// Obtiene el estado del grupo
        /// </summary>
        /// <param name="Grupo"></param>
        /// <returns></returns>
        public bool PermitirGuardar(string Grupo, string CodigoEmpresa)
        {
            string Error = "";
            DataTable Tabla = new DataTable();
            // A batch accepts changes only while none of its documents is stamped or marked
            // "Prueba". An empty batch returns true.
            Tabla = Acceso.RegistroConsultado(out Error, "SELECT Estado FROM [Tabla]documentonomina WHERE FolioUnicoDocumentos = '" + Grupo + "'", CodigoEmpresa);

            for (int i = 0; i < Tabla.Rows.Count; i++)
            {
                if (Tabla.Rows[i]["Estado"].ToString().Contains("Timbrado") || Tabla.Rows[i]["Estado"].ToString() == "Prueba")
                    return false;
            }

            return true;
        }
    }
}
