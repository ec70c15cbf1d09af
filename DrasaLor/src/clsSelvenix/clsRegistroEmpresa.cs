/*
 * Registers companies and their users in the database: it validates sign-up data, builds INSERT
 * and UPDATE statements as text, stores uploaded files, generates sequential codes and mails
 * access data back to a user. Text values are placed inside quoted SQL literals after Escapar
 * doubles any single quote, while numeric arguments and table or column names are concatenated
 * exactly as given. Two data-access classes are used: clsAccesoDatosGeneral, whose calls report
 * problems through an out Error string, and clsAccesoDatos, whose calls take an extra company
 * code. Across the class an empty Error string means success, and a lookup returning the text
 * "Error" is read as no matching row. New codes come from Consecutivo, which reads the last
 * existing code, advances it with CalcularNumeracion and repeats until RepetidoEmpresa finds it
 * free.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Data;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Derives from System.Web.UI.Page, yet the methods shown only talk to the database and the
    /// mail server and hand back strings; the fields below are shared by every method that does not
    /// declare a local of the same name.
    /// </summary>
    public class clsRegistroEmpresa: System.Web.UI.Page
    {
        /// <summary>
        /// General-connection accessor used by GuardarUsuario; ComprobarDatos, AgregarEmpresa2 and
        /// RecuperarContrasena each create a local BDprincipal that hides this field.
        /// </summary>
        clsAccesoDatosGeneral BDprincipal = new clsAccesoDatosGeneral();
        string ProveedorTimbrado = "SW";
        /// <summary>
        /// Company-scoped accessor used by the public ComprobarDatos, RegistrarEmpresa and
        /// RecuperarContrasena; AgregarEmpresa and the code generators declare a local Consulta
        /// instead, which in AgregarEmpresa is of the general accessor type.
        /// </summary>
        clsAccesoDatos Consulta = new clsAccesoDatos();
        /// <summary>
        /// Holds the SQL last built by AgregarEmpresa, GuardarUsuario or RegistrarEmpresa, so each
        /// of them must assign it before executing; Consecutivo, ConsecutivoInterno and Repetido
        /// use locals of the same name.
        /// </summary>
        private string Instruccion;

        /// <summary>
        /// Doubles every single quote so a value can sit inside a quoted SQL literal, e.g. O'Brien
        /// becomes O''Brien. Null stays null, and concatenating null into a statement yields the
        /// empty literal ''.
        /// </summary>
        private static string Escapar(string Valor)
        {
            return Valor == null ? null : Valor.Replace("'", "''");
        }

        #region  CON CODIGOS DE TIMBRADO

        /// <summary>
        /// Validates a self-service sign-up and, when every check passes, creates the company and
        /// its first user through AgregarEmpresa2. Returns the first failing message in the order
        /// written, or whatever AgregarEmpresa2 returns; an empty string means the chain reported
        /// no error. RFC must not be null, because its Length is read.
        /// </summary>
        public string ComprobarDatos(string RFC, string RazonSocial, string Curp, string Sucursal, string Calle, string NoExterior, string NoInterior, string Colonia, string Municipio, string Localidad, string Referencia,
            string Estado, string Pais, string CodigoPostal, string Telefono, bool CFDI, string NombreContacto, string TelefonoContacto, string CelularContacto, string CorreoElectronico, string ConfirmarCorreoElectronico,
            byte[] CertificadoDigital, string Contrasena, byte[] ClavePrivada, byte[] CedulaFiscal, byte[] CBB, byte[] Logotipo, string FechaAprobacion, string NumeroAprobacion, string CadenaAprobacion, bool Acepto,
            string RegimenFiscal, string Usuario, string ContrasenaUsuario, string ConfirmarContrasena)
        {
            string _ServicioContratado = "";
            string RFCRepetido, NombreUsuarioRepetido, NombreBD, Error;
            clsAccesoDatosGeneral BDprincipal = new clsAccesoDatosGeneral();
            // NombreBD comes from configuration and is stored on the new company row.
            NombreBD = BDprincipal.DatoConfiguracion(out Error, "NombreBD");
            // Both duplicate lookups run before any field check, so they execute even for input
            // that is then rejected; DatoTablas yields the text "Error" when no row matches, which
            // is why the later checks compare against that word.
            RFCRepetido = BDprincipal.DatoTablas(out Error, "SELECT NombreBD FROM empresas WHERE Rfc='" + Escapar(RFC) + "' AND Sucursal='" + Escapar(Sucursal) + "'");
            NombreUsuarioRepetido = BDprincipal.DatoTablas(out Error, "SELECT NombreBD FROM empresas E INNER JOIN usuarios U ON E.Id=U.IdEmpresa WHERE Usuario='" + Escapar(Usuario) + "'");

            // Checks run in this order and the first failure is returned: RFC length of 12 or 13
            // characters, required fields non-empty, user credentials present and matching, e-mail
            // well formed and confirmed, terms accepted.
            if (RFC.Length < 12 || RFC.Length > 13) return "El RFC esta capturado de forma incorrecta.";
            else if (RazonSocial == "" || Sucursal == "" || Calle == "" || Municipio == "" || Estado == "" || Pais == "" || CodigoPostal == "" || NombreContacto == "" || CorreoElectronico == "") return "Los campos indicados con * son obligatorios.";
            else if (Usuario == "" || ContrasenaUsuario == "") return "Los datos de Usuario y Contraseña deben ser indicados.";
            else if (ContrasenaUsuario != ConfirmarContrasena) return "Las contraseñas de usuario no coinciden.";
            else if (!Consulta.CorreoValido(CorreoElectronico)) return "El correo electrónico no esta bien escrito.";
            else if (CorreoElectronico != ConfirmarCorreoElectronico) return "Los correos electrónicos indicados no coinciden.";
            else if (!Acepto) return "Debes aceptar los términos de uso.";
            else
            {
                // The service code set here later decides in AgregarEmpresa2 which files are
                // stored: a code containing CFDI stores certificate and private key, one
                // containing CBB stores the tax certificate and the barcode image.
                if (CFDI)
                {
                    _ServicioContratado = "T12A_CFDI";
                    // The byte arrays are read through Length, so CertificadoDigital and
                    // ClavePrivada must be non-null when CFDI is true; an empty array counts as
                    // missing.
                    if (CertificadoDigital.Length == 0 || Contrasena == "" || ClavePrivada.Length == 0 || RegimenFiscal == "") return "Indica cual Certificado Digital y Clave Privada usarás, así como su contraseña y Regimen Fiscal en que tributa.";
                }
                else
                {
                    _ServicioContratado = "T12A_CBB";
                    if (FechaAprobacion == "" || NumeroAprobacion == "" || CadenaAprobacion == "") return "Indica todos los datos necesarios para la factura con código de barras bidimensional.(Fecha, Número y Cadena de Aprobación).";
                }
                // Any value other than "Error" means a row was found, so an existing RFC and
                // branch pair, or an existing user name, blocks the registration; the RFC message
                // wins when both collide.
                if (RFCRepetido != "Error") return "Esta empresa ya fue registrada previamente, revise el RFC y Nombre de Sucursal ingresados.";
                else if (NombreUsuarioRepetido != "Error") return "Este usuario ya fue registrado previamente, revise el Nombre de Usuario ingresado.";
                else
                {
                    // Both passwords pass through Consulta.Encriptar here, so AgregarEmpresa2
                    // writes them already encrypted.
                    Error = AgregarEmpresa2(RFC, RazonSocial, Curp, Sucursal, Calle, NoExterior, NoInterior, Colonia, Municipio, Localidad,
                        Referencia, Estado, Pais, CodigoPostal, Telefono, NombreContacto, TelefonoContacto, CelularContacto, CorreoElectronico,
                        CertificadoDigital, Consulta.Encriptar(Contrasena), ClavePrivada, CedulaFiscal, CBB, Logotipo, FechaAprobacion, NumeroAprobacion,
                        NombreBD, CadenaAprobacion, Acepto, _ServicioContratado, RegimenFiscal, Usuario, Consulta.Encriptar(ContrasenaUsuario));
                    return Error;
                }
            }
        }
        #endregion

        #region CON ClAVES O CODIGOS INTERNOS
        /// <summary>
        /// Sets Error to an empty string when Usuario is free and to a fixed message when a user
        /// with that name exists. When Codigo is non-empty the search is limited to users whose
        /// CodigoEmpresa equals CodigoEmpresaExterno; otherwise a user of any company counts.
        /// </summary>
        protected void ComprobarDatos(out string Error, string NombreContacto, string NombreComercial, string Codigo, string Telefono, string Correo, string servicioContratado, string Usuario, string Contrasena, string ContrasenaConfirmacion, string CodigoEmpresaExterno)
        {
            clsAccesoDatosGeneral Consulta = new clsAccesoDatosGeneral();
            string UsuarioRepetido="";
            if (Codigo != "")
                UsuarioRepetido = Consulta.DatoTablas(out Error, "SELECT Usuario FROM usuarios WHERE  Usuario='" + Escapar(Usuario) + "' AND CodigoEmpresa ='" + Escapar(CodigoEmpresaExterno) + "'");
            else
                UsuarioRepetido = Consulta.DatoTablas(out Error, "SELECT Usuario FROM usuarios WHERE  Usuario='" + Escapar(Usuario) + "'");

            // The message is set first and cleared only when the lookup found nothing (empty or
            // the "Error" sentinel), so a lookup failure reported as "Error" reads as the name
            // being free, and the lookup's own error text is overwritten either way.
            Error = "Ese nombre de usuario no esta disponible.";
            if (UsuarioRepetido != "" && UsuarioRepetido != "Error") return;
            Error = "";
        }

        /// <summary>
        /// Inserts a row in empresas after confirming Usuario is free; returns the availability
        /// message or the database error text, and an empty string on success.
        /// </summary>
        public string AgregarEmpresa(out string Error, string Codigo, string CodigoEmpresaPadre, string NombreComercial, string NombreContacto, string Telefono, string Correo, string Activo,
            string NombreBD, string ServicioContratado, string FechaCorte, string FolioCorte, string FolioCorteCreditos, string FolioCorteNominas,
            string PrecioPeriodo, string IntervaloCorte, string PrecioCFDI, string ConceptoCobro, string FechaRegistro, string FechaProximoCorte, string FechaMostrarCorte, string SeFactura, 
            string UsuariosContratados, string UsuariosDisponibles, string Estado, string FechaCreacion, string UsuarioCreacion, 
            string FechaModificacion, string UsuarioModificacion, string Usuario, string Contrasena, string CodigoEmpresaExterno)
        {
            clsAccesoDatosGeneral Consulta = new clsAccesoDatosGeneral();
            // Contrasena is encrypted before the availability check.
            Contrasena = Consulta.Encriptar(Contrasena);
            string Respuesta;
            // The configured date format is used to re-render every date argument; any error from
            // reading it is discarded by the immediate reset of Error.
            string _Format = Consulta.DatoConfiguracion(out Error, "formatoFecha"); Error = "";

            // A non-empty Codigo scopes the user-name check to CodigoEmpresaExterno, as
            // ComprobarDatos describes.
            ComprobarDatos(out Error, NombreComercial, NombreComercial, Codigo, Telefono, Correo, ServicioContratado, Usuario, Contrasena, Contrasena, CodigoEmpresaExterno);

            if (Error != "")
                return Error;
            else
            {
                // Text values are quoted and escaped, but Activo, FolioCorte, FolioCorteCreditos,
                // FolioCorteNominas, PrecioPeriodo, IntervaloCorte, PrecioCFDI, SeFactura,
                // UsuariosContratados and UsuariosDisponibles go in unquoted, so callers must pass
                // them as numeric SQL literals. Each date goes through Convert.ToDateTime, which
                // throws FormatException on text it cannot parse, then ToString(_Format).
                Instruccion = "INSERT INTO empresas (Codigo,CodigoEmpresaPadre,NombreComercial,NombreContacto,Telefono,Correo,Activo,NombreBD,ServicioContratado,FechaCorte,FolioCorte,FolioCorteCreditos,FolioCorteNominas," +
                    "PrecioPeriodo,IntervaloCorte,PrecioCFDI,ConceptoCobro, FechaRegistro,FechaProximoCorte,FechaMostrarCorte,SeFactura,UsuariosContratados,UsuariosDisponibles,Estado,FechaCreacion,UsuarioCreacion," +
                    "FechaModificacion,UsuarioModificacion) VALUES (" +
                    "'" + Escapar(Codigo) + "','" + Escapar(CodigoEmpresaPadre) + "','" + Escapar(NombreComercial) + "','" + Escapar(NombreContacto) + "','" + Escapar(Telefono) + "','" + Escapar(Correo) + "'," + Activo + ",'" + Escapar(NombreBD) + "','" + Escapar(ServicioContratado) + "'," +
                    "'" + Convert.ToDateTime(FechaCorte).ToString(_Format) + "'," + FolioCorte + "," + FolioCorteCreditos + "," + FolioCorteNominas + "," + PrecioPeriodo + "," + IntervaloCorte + "," + PrecioCFDI + ",'" + Escapar(ConceptoCobro) + "'," +
                    "'" + Convert.ToDateTime(FechaRegistro).ToString(_Format) + "','" + Convert.ToDateTime(FechaProximoCorte).ToString(_Format) + "','" + Convert.ToDateTime(FechaMostrarCorte).ToString(_Format) + "'," + SeFactura + "," + UsuariosContratados + "," + UsuariosDisponibles + ",'" + Escapar(Estado) + "'," +
                    "'" + Convert.ToDateTime(FechaCreacion).ToString(_Format) + "','" + Escapar(UsuarioCreacion) + "','" + Convert.ToDateTime(FechaModificacion).ToString(_Format) + "','" + Escapar(UsuarioModificacion) + "')";
                // Either branch returns Error, so the caller sees the database error text or an
                // empty string.
                Respuesta = Consulta.RegistroModificado(out Error, Instruccion, "empresas");
                if (Error != "")
                    return Error;
                return Error;
            }
        }

        /// <summary>
        /// Creates or updates a user row keyed by user name, choosing by whether IdUsuario already
        /// exists. Returns an empty string on success, otherwise the availability message, the
        /// database error or an exception message.
        /// </summary>
        public string GuardarUsuario(out string Error, string IdUsuario, string Usuario, string Contrasena, string CodigoEmpresa, string Estado, string FechaCreacion, string UsuarioCreacion, string FechaModificacion,
            string UsuarioModificacion,string CodigoEmpresaExterno)
        {
            // Both date arguments are replaced by the current date from FechaActual, so values
            // passed by the caller are not stored.
            string _Format = BDprincipal.DatoConfiguracion(out Error, "formatoFecha"); Error = "";
            // Encrypting here means the later non-empty check on Contrasena tests the encrypted
            // text.
            Contrasena = BDprincipal.Encriptar(Contrasena);
            FechaModificacion = BDprincipal.FechaActual(); FechaCreacion = FechaModificacion;
            // Reuses the availability check as an existence test for IdUsuario: an empty Error
            // means no such user within CodigoEmpresaExterno (or anywhere when that code is
            // empty), so IdUsuario is cleared and the insert path runs; a message means the user
            // exists and the update path runs. Example: IdUsuario "ana" absent gives "", so "ana"
            // is inserted as Usuario.
            ComprobarDatos(out Error, "", "", CodigoEmpresaExterno, "", "", "", IdUsuario, Contrasena, Contrasena,CodigoEmpresaExterno);
            if (Error=="") IdUsuario = "";

            if (IdUsuario == "")
            {
                // On insert the new name must be free under the same scope; otherwise the
                // availability message is returned and nothing is written.
                ComprobarDatos(out Error, "", "", CodigoEmpresaExterno, "", "", "", Usuario, Contrasena, Contrasena,CodigoEmpresaExterno);
                if (Error != "") return Error;
                Instruccion = "INSERT INTO usuarios (Usuario,Contrasena,CodigoEmpresa,Estado,FechaCreacion,UsuarioCreacion," +
                    "FechaModificacion,UsuarioModificacion) VALUES ('" + Escapar(Usuario) + "','" + Escapar(Contrasena) + "','" + Escapar(CodigoEmpresa) + "','" + Escapar(Estado) + "','" + Convert.ToDateTime(FechaCreacion).ToString(_Format) + "','" + Escapar(UsuarioCreacion) + "'," +
                    "'" + Convert.ToDateTime(FechaModificacion).ToString(_Format) + "','" + Escapar(UsuarioModificacion) + "')";

                IdUsuario = Usuario;
            }
            else
            {
                Error = "";
                // Only a rename triggers this check, and it passes an empty Codigo, so the new
                // name must be unused across all companies, not just this one.
                if (IdUsuario != Usuario && IdUsuario != "" && IdUsuario != null) ComprobarDatos(out Error, "", "", "", "", "", "", Usuario, Contrasena, Contrasena,CodigoEmpresaExterno);
                if (Error == "")
                    Instruccion = "UPDATE usuarios SET Usuario='" + Escapar(Usuario) + "',CodigoEmpresa='" + Escapar(CodigoEmpresa) + "',Estado='" + Escapar(Estado) + "',FechaModificacion='" + Convert.ToDateTime(FechaModificacion).ToString(_Format) + "'," +
                        "UsuarioModificacion='" + Escapar(UsuarioModificacion) + "' WHERE Usuario ='" + Escapar(IdUsuario) + "'";
                else
                {
                    return Error;
                }
                // The password update runs before the main UPDATE and is keyed on the old name
                // IdUsuario; after a rename no row would carry that name any more. Its error is
                // overwritten by the main statement below.
                if (Contrasena != "" && Contrasena != null) BDprincipal.RegistroModificado(out Error, "UPDATE usuarios SET Contrasena='" + Escapar(Contrasena) + "' WHERE Usuario = '" + Escapar(IdUsuario) + "'", "");
            }
            // Exceptions from executing the statement are turned into their message instead of
            // propagating.
            try
            {
                BDprincipal.RegistroModificado(out Error, Instruccion, "usuarios");
            }
            catch (Exception error)
            {
                Error = error.Message;
            }
            return Error;
        }
        #endregion

        /// <summary>
        /// Inserts a company when CodigoRegistrado is null, empty or "0", otherwise updates the row
        /// whose Codigo matches Codigo, then stores any uploaded files. Returns the company code:
        /// the new or given Codigo on insert, the passed CodigoRegistrado on update.
        /// </summary>
        public string RegistrarEmpresa(out string Error, string Codigo, string NombreComercial, string Sucursal, string Telefono, string Celular, string Correo,
            string Rfc, string Curp, string RazonSocial, string RegimenFiscal, string Calle, string NoExterior, string NoInterior, string Colonia,
            string Localidad, string Referencia, string Municipio, string EntidadFederativa, string Pais, string CodigoPostal, string ContrasenaCertificado,
            string CalleExpedidoEn, string NoExteriorExpedidoEn, string NoInteriorExpedidoEn, string ColoniaExpedidoEn, string LocalidadExpedidoEn, string ReferenciaExpedidoEn,
            string MunicipioExpedidoEn, string EstadoExpedidoEn, string PaisExpedidoEn, string CodigoPostalExpedidoEn, string Estado,
            string FechaCreacion, string UsuarioCreacion, string FechaModificacion, string UsuarioModificacion, 
            byte[] SubirLogotipo, byte[] SubirCertificadoDigital, byte[] SubirClavePrivada, string CodigoRegistrado = "", string CodigoBanco="")
        {

            clsAccesoDatosGeneral ConsultaGeneral = new clsAccesoDatosGeneral();
            string FragmentoContrasena = "";
            // A missing Codigo is generated by Consecutivo over empresas.Codigo, e.g. "0001" for
            // an empty table.
            if (Codigo == null || Codigo == "") Codigo = Consecutivo("empresas", "Codigo", "");
            // Null leaves the certificate password column untouched on update, because
            // FragmentoContrasena stays empty.
            if (ContrasenaCertificado != null)
            {
                ContrasenaCertificado = Consulta.Encriptar(ContrasenaCertificado);
                // The fragment closes the CodigoBanco literal and opens a new assignment that the
                // quote before WHERE then closes: CodigoBanco='B1',ContrasenaCertificado='xyz'
                // WHERE Codigo = ... With an empty fragment that same quote closes CodigoBanco.
                FragmentoContrasena = "',ContrasenaCertificado='" + Escapar(ContrasenaCertificado);
            }
            Error = "";

            if (CodigoRegistrado == null || CodigoRegistrado == "" || CodigoRegistrado == "0")
            {
                // Dates and user fields go in as the caller's text after escaping, without the
                // date-format conversion used in AgregarEmpresa and GuardarUsuario; a null
                // ContrasenaCertificado becomes an empty literal.
                Instruccion = "INSERT INTO empresas (Codigo,NombreComercial,Sucursal,Telefono,Celular,Correo,"+
                    "Rfc,Curp,RazonSocial,RegimenFiscal,Calle,NoExterior,NoInterior,Colonia,Localidad,Referencia,Municipio,"+
                    "EntidadFederativa,Pais, CodigoPostal,ContrasenaCertificado,CalleExpedidoEn,NoExteriorExpedidoEn,NoInteriorExpedidoEn,ColoniaExpedidoEn,LocalidadExpedidoEn,ReferenciaExpedidoEn,"+
                    "MunicipioExpedidoEn,EstadoExpedidoEn, PaisExpedidoEn,CodigoPostalExpedidoEn,Estado,FechaCreacion,UsuarioCreacion,"+
                    "FechaModificacion,UsuarioModificacion, CodigoBanco)  VALUES('" + Escapar(Codigo) + "','" + Escapar(NombreComercial) + "','" + Escapar(Sucursal) + "','" + Escapar(Telefono) + "','" + Escapar(Celular) + "','" + Escapar(Correo) + "','" + Escapar(Rfc) + "','" + Escapar(Curp) + "','" +
                    Escapar(RazonSocial) + "','" + Escapar(RegimenFiscal) + "','" + Escapar(Calle) + "','" + Escapar(NoExterior) + "','" + Escapar(NoInterior) + "','" + Escapar(Colonia) + "','" + Escapar(Localidad) + "','" + Escapar(Referencia) + "','" + Escapar(Municipio) + "','" + Escapar(EntidadFederativa) + "','" +
                    Escapar(Pais) + "','" + Escapar(CodigoPostal) + "','" + Escapar(ContrasenaCertificado) + "','" + Escapar(CalleExpedidoEn) + "','" + Escapar(NoExteriorExpedidoEn) + "','" + Escapar(NoInteriorExpedidoEn) + "','" + Escapar(ColoniaExpedidoEn) + "','" + Escapar(LocalidadExpedidoEn) + "','" + Escapar(ReferenciaExpedidoEn) + "','" +
                    Escapar(MunicipioExpedidoEn) + "','" + Escapar(EstadoExpedidoEn) + "','" + Escapar(PaisExpedidoEn) + "','" + Escapar(CodigoPostalExpedidoEn) + "','" + Escapar(Estado) +  "','" + Escapar(FechaCreacion) + "','" + Escapar(UsuarioCreacion) + "','" +
                    Escapar(FechaModificacion) + "','" + Escapar(UsuarioModificacion) + "','" + Escapar(CodigoBanco) + "')";
            }
            else
            {
                // The update is keyed on Codigo, so Codigo must hold the existing company's code
                // even though CodigoRegistrado selected this branch.
                Instruccion = "UPDATE empresas SET NombreComercial='" + Escapar(NombreComercial) + "',Sucursal='" + Escapar(Sucursal) + "',Telefono='" + Escapar(Telefono) + "',Celular='" + Escapar(Celular) + "',Correo='" + Escapar(Correo) + "',Rfc='" + Escapar(Rfc) + "'," +
                    "Curp='" + Escapar(Curp) + "',RazonSocial='" + Escapar(RazonSocial) + "',RegimenFiscal='" + Escapar(RegimenFiscal) + "',Calle='" + Escapar(Calle) + "',NoExterior='" + Escapar(NoExterior) + "',NoInterior='" + Escapar(NoInterior) + "',Colonia='" + Escapar(Colonia) + "',Localidad='" + Escapar(Localidad) + "'," +
                    "Referencia='" + Escapar(Referencia) + "',Municipio='" + Escapar(Municipio) + "',EntidadFederativa='" + Escapar(EntidadFederativa) + "',Pais='" + Escapar(Pais) + "',CodigoPostal='" + Escapar(CodigoPostal) + "'," +
                    "CalleExpedidoEn='" + Escapar(CalleExpedidoEn) + "',NoExteriorExpedidoEn='" + Escapar(NoExteriorExpedidoEn) + "',NoInteriorExpedidoEn='" + Escapar(NoInteriorExpedidoEn) + "',ColoniaExpedidoEn='" + Escapar(ColoniaExpedidoEn) + "',LocalidadExpedidoEn='" + Escapar(LocalidadExpedidoEn) + "'," +
                    "ReferenciaExpedidoEn='" + Escapar(ReferenciaExpedidoEn) + "',MunicipioExpedidoEn='" + Escapar(MunicipioExpedidoEn) + "',EstadoExpedidoEn='" + Escapar(EstadoExpedidoEn) + "',PaisExpedidoEn='" + Escapar(PaisExpedidoEn) + "',CodigoPostalExpedidoEn='" + Escapar(CodigoPostalExpedidoEn) + "'," +
                    "Estado='" + Escapar(Estado) + "',FechaCreacion='" + Escapar(FechaCreacion) + "',UsuarioCreacion='" + Escapar(UsuarioCreacion) + "',FechaModificacion='" + Escapar(FechaModificacion) + "',CodigoBanco='" + Escapar(CodigoBanco) + FragmentoContrasena +
                    "' WHERE Codigo = '" + Escapar(Codigo) + "'";
            }
            try
            {
                Consulta.RegistroModificado(Instruccion, "empresas", "");

                // Only a newly inserted company gets a first user copied from a template.
                if (CodigoRegistrado == "" || CodigoRegistrado == "0" || CodigoRegistrado == null)
                {
                    CodigoRegistrado = Codigo;

                    // The template is the earliest-created user in the table. Its row is then
                    // duplicated with INSERT ... SELECT, keeping its name, schedule and permission
                    // columns but assigning CodigoRegistrado and the current dates; the WHERE also
                    // requires Id=1, so nothing is copied when that earliest user has another Id.
                    string UsuarioBase = Consulta.DatoTablas("SELECT Top 1 Usuario FROM usuarios ORDER BY FechaCreacion ASC", "");// Asigna el usuario con el cual se va basar para agregar los permisos completos
                                                                                                                                  //Agregar usuario de la empresa
                    Consulta.RegistroModificado("INSERT INTO usuarios (Usuario,CodigoEmpresa,Nombre,Correo,Telefono,Celular,ImagenPerfil,HoraIniDomingoA,HoraFinDomingoA,HoraIniDomingoB,HoraFinDomingoB,HoraIniLunesA,HoraFinLunesA,HoraIniLunesB,HoraFinLunesB,HoraIniMartesA,HoraFinMartesA,HoraIniMartesB,HoraFinMartesB,HoraIniMiercolesA,HoraFinMiercolesA,HoraIniMiercolesB,HoraFinMiercolesB,HoraIniJuevesA,HoraFinJuevesA,HoraIniJuevesB,HoraFinJuevesB,HoraIniViernesA,HoraFinViernesA,HoraIniViernesB,HoraFinViernesB,HoraIniSabadoA,HoraFinSabadoA,HoraIniSabadoB,HoraFinSabadoB,ConfiguracionesBasicas,ConfiguracionesAvanzadas,ClientesCrear,ClientesConsultar,ClientesModificar,ClientesEliminar,ClientesRemoto,ProveedoresCrear,ProveedoresConsultar,ProveedoresModificar,ProveedoresEliminar,ProveedoresRemoto,ArticulosCrear,ArticulosConsultar,ArticulosModificar,ArticulosEliminar,ArticulosRemoto,CotizacionesCrear,CotizacionesConsultar,CotizacionesModificar,CotizacionesCancelar,CotizacionesRemoto,CotizacionesValidacion,CotizacionesEstado,VentasCrear,VentasConsultar,VentasModificar,VentasCancelar,VentasRemoto,VentasValidacion,VentasEstado,FacturasCrear,FacturasConsultar,FacturasModificar,FacturasCancelar,FacturasRemoto,CreditosCrear,CreditosConsultar,CreditosModificar,CreditosCancelar,CreditosRemoto,DevolucionesCrear,DevolucionesConsultar,DevolucionesCancelar,DevolucionesRemoto,CobrosCrear,CobrosConsultar,CobrosCancelar,CobrosRemoto,RequisicionesCrear,RequisicionesConsultar,RequisicionesModificar,RequisicionesCancelar,RequisicionesRemoto,RequisicionesValidacion,RequisicionesEstado,ComprasCrear,ComprasConsultar,ComprasModificar,ComprasCancelar,ComprasRemoto,ComprasValidacion,ComprasEstado,RechazosCrear,RechazosConsultar,RechazosCancelar,RechazosRemoto,PagosCrear,PagosConsultar,PagosCancelar,PagosRemoto,ReportesModificar,ReportesRemoto,UsuariosCrear,UsuariosConsultar,UsuariosModificar,UsuariosEliminar,EmpresasModificar,EntradasCrear,EntradasConsultar,EntradasRemoto,SalidasCrear,SalidasConsultar,SalidasRemoto,PrecioVentasModificar,DescuentoVentasModificar,NominasCrear,NominasConsultar,NominasCancelar,EmpleadosCrear,EmpleadosConsultar,EmpleadosModificar,EmpleadosEliminar,DiasCreditoModificar,ActualizarInventarioModificar,DatosSubir,DatosBajar,BancosCrear,BancosConsultar,BancosModificar,BancosEliminar,MaquinariaCrear,MaquinariaConsultar,MaquinariaModificar,MaquinariaEliminar,MantenimientoCrear,MantenimientoConsultar,MantenimientoModificar,MantenimientoEliminar,CargarCombustibleCrear,CargarCombustibleConsultar,CargarCombustibleModificar,CargarCombustibleEliminar,PromocionCrear,PromocionConsultar,PromocionModificar,PromocionEliminar,PaquetesModificar,InventariosModificar,PermitirAutenticarse,Estado,FechaCreacion,UsuarioCreacion,FechaModificacion,UsuarioModificacion) "
                        + "SELECT Usuario,'" + Escapar(CodigoRegistrado) + "',Nombre,Correo,Telefono,Celular,ImagenPerfil,HoraIniDomingoA,HoraFinDomingoA,HoraIniDomingoB,HoraFinDomingoB,HoraIniLunesA,HoraFinLunesA,HoraIniLunesB,HoraFinLunesB,HoraIniMartesA,HoraFinMartesA,HoraIniMartesB,HoraFinMartesB,HoraIniMiercolesA,HoraFinMiercolesA,HoraIniMiercolesB,HoraFinMiercolesB,HoraIniJuevesA,HoraFinJuevesA,HoraIniJuevesB,HoraFinJuevesB,HoraIniViernesA,HoraFinViernesA,HoraIniViernesB,HoraFinViernesB,HoraIniSabadoA,HoraFinSabadoA,HoraIniSabadoB,HoraFinSabadoB,ConfiguracionesBasicas,ConfiguracionesAvanzadas,ClientesCrear,ClientesConsultar,ClientesModificar,ClientesEliminar,ClientesRemoto,ProveedoresCrear,ProveedoresConsultar,ProveedoresModificar,ProveedoresEliminar,ProveedoresRemoto,ArticulosCrear,ArticulosConsultar,ArticulosModificar,ArticulosEliminar,ArticulosRemoto,CotizacionesCrear,CotizacionesConsultar,CotizacionesModificar,CotizacionesCancelar,CotizacionesRemoto,CotizacionesValidacion,CotizacionesEstado,VentasCrear,VentasConsultar,VentasModificar,VentasCancelar,VentasRemoto,VentasValidacion,VentasEstado,FacturasCrear,FacturasConsultar,FacturasModificar,FacturasCancelar,FacturasRemoto,CreditosCrear,CreditosConsultar,CreditosModificar,CreditosCancelar,CreditosRemoto,DevolucionesCrear,DevolucionesConsultar,DevolucionesCancelar,DevolucionesRemoto,CobrosCrear,CobrosConsultar,CobrosCancelar,CobrosRemoto,RequisicionesCrear,RequisicionesConsultar,RequisicionesModificar,RequisicionesCancelar,RequisicionesRemoto,RequisicionesValidacion,RequisicionesEstado,ComprasCrear,ComprasConsultar,ComprasModificar,ComprasCancelar,ComprasRemoto,ComprasValidacion,ComprasEstado,RechazosCrear,RechazosConsultar,RechazosCancelar,RechazosRemoto,PagosCrear,PagosConsultar,PagosCancelar,PagosRemoto,ReportesModificar,ReportesRemoto,UsuariosCrear,UsuariosConsultar,UsuariosModificar,UsuariosEliminar,EmpresasModificar,EntradasCrear,EntradasConsultar,EntradasRemoto,SalidasCrear,SalidasConsultar,SalidasRemoto,PrecioVentasModificar,DescuentoVentasModificar,NominasCrear,NominasConsultar,NominasCancelar,EmpleadosCrear,EmpleadosConsultar,EmpleadosModificar,EmpleadosEliminar,DiasCreditoModificar,ActualizarInventarioModificar,DatosSubir,DatosBajar,BancosCrear,BancosConsultar,BancosModificar,BancosEliminar,MaquinariaCrear,MaquinariaConsultar,MaquinariaModificar,MaquinariaEliminar,MantenimientoCrear,MantenimientoConsultar,MantenimientoModificar,MantenimientoEliminar,CargarCombustibleCrear,CargarCombustibleConsultar,CargarCombustibleModificar,CargarCombustibleEliminar,PromocionCrear,PromocionConsultar,PromocionModificar,PromocionEliminar,PaquetesModificar,InventariosModificar,PermitirAutenticarse,Estado,'" + Consulta.FechaActual() + "','" + Escapar(UsuarioCreacion) + "','" + Consulta.FechaActual() +  "','" + Escapar(UsuarioModificacion) + "' "
                        + "FROM usuarios WHERE Id=1 AND Usuario='" + Escapar(UsuarioBase) + "' ", "","");
                }

                // The logo is resized with RedimensionarImagen before storage; each file goes in
                // through the @Datos parameter rather than as SQL text, in its own UPDATE keyed on
                // Codigo.
                if (SubirLogotipo != null)
                {
                    SubirLogotipo = ConsultaGeneral.RedimensionarImagen(SubirLogotipo, 0, 100);
                    Consulta.InsertarArchivo("UPDATE empresas SET Logotipo = @Datos WHERE Codigo = '" + Escapar(Codigo) + "'", SubirLogotipo,"");
                    if (Error != "")
                    {
                        Error = "Error al guardar Logotipo: " + Error;
                        return Error;
                    }
                }
                // Certificate and private key bytes are stored as received.
                if (SubirCertificadoDigital != null)
                {
                    Consulta.InsertarArchivo("UPDATE empresas SET CertificadoDigital = @Datos WHERE Codigo = '" + Escapar(Codigo) + "'", SubirCertificadoDigital,"");
                    if (Error != "")
                    {
                        Error = "Error al guardar Certificado Digital: " + Error;
                        return Error;
                    }
                }
                if (SubirClavePrivada != null)
                {
                    Consulta.InsertarArchivo("UPDATE empresas SET ClavePrivada = @Datos WHERE Codigo = '" + Escapar(Codigo) + "'", SubirClavePrivada,"");
                    if (Error != "")
                    {
                        Error = "Error al guardar Clave Privada: " + Error;
                        return Error;
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions propagate unchanged after earlier statements have already run, so a
                // failure midway can leave the company without its user or files.
                throw;
            }
            return CodigoRegistrado;
        }

        /// <summary>
        /// Maps a plan code to "price,label" text, e.g. "AM" gives "0.00,Administracion
        /// Multiempresa"; any other code, null included, gives an empty string.
        /// </summary>
        public string DefinirServicio(string ServicioContratado)
        {
            string ServicioContratadoDefinido = "";
            if (ServicioContratado == "F") ServicioContratadoDefinido = "0.00,Facturacion";                                                                   // Selvenix F
            else if (ServicioContratado == "FM") ServicioContratadoDefinido = "0.00,Facturaccion Multiempresa";                                                    // Selvenix FM
            else if (ServicioContratado == "A") ServicioContratadoDefinido = "0.00,Administracion";                                                                   // Selvenix A
            else if (ServicioContratado == "AM") ServicioContratadoDefinido = "0.00,Administracion Multiempresa";                                                    // Selvenix AM
            else if (ServicioContratado == "S") ServicioContratadoDefinido = "0.00,Servicios";                                                                   // Selvenix S
            else if (ServicioContratado == "SM") ServicioContratadoDefinido = "0.00,Servicios Multiempresa";                                                    // Selvenix SM
            return ServicioContratadoDefinido;
        }

        /// <summary>
        /// Generates the next code for NombreTabla.NombreCampo: reads the value on the row with the
        /// highest Codigo, advances it with CalcularNumeracion until RepetidoEmpresa finds no row
        /// holding it, then left-pads to four characters. An empty table, an exception or the
        /// "Error" sentinel gives "0001".
        /// </summary>
        public string Consecutivo(string NombreTabla, string NombreCampo, string Tabla = "")
        {
            clsAccesoDatos Consulta = new clsAccesoDatos();
            clsAccesoDatosGeneral ConsultaGeneral = new clsAccesoDatosGeneral();
            // Ordering is always by Codigo, whatever NombreCampo names; NombreTabla and
            // NombreCampo are concatenated unescaped and must be valid identifiers.
            string Instruccion = "SELECT TOP 1 " + NombreCampo + " FROM " + NombreTabla + " ORDER BY Codigo DESC";
            string Numeracion;
            try
            {
                string Error;
                Numeracion = ConsultaGeneral.DatoTablas(out Error, Instruccion);
            }
            catch
            {
                Numeracion = "";
            }
            if (Numeracion == "" || Numeracion == "Error")
                return "0001";
            else
            {
                // Example: last code "0009" becomes "0010"; if "0010" already exists the loop
                // advances to "0011".
                do
                {
                    Numeracion = CalcularNumeracion(Numeracion);
                } while (RepetidoEmpresa(NombreTabla, NombreCampo, Numeracion));
                // Padding only tops up to four characters; "12345" is returned as is, and a
                // prefixed result such as "E12" becomes "0E12".
                if (Numeracion.Length == 1)
                    Numeracion = "000" + Numeracion;
                else if (Numeracion.Length == 2)
                    Numeracion = "00" + Numeracion;
                else if (Numeracion.Length == 3)
                    Numeracion = "0" + Numeracion;
                return Numeracion;
            }
        }
        /// <summary>
        /// Same generation, but the last value is read through the company-scoped accessor for
        /// CodigoEmpresa, an empty result gives "E0001", and the duplicate test still uses
        /// RepetidoEmpresa on the general connection.
        /// </summary>
        public string ConsecutivoInterno(string NombreTabla, string NombreCampo, string Tabla = "",string CodigoEmpresa="")
        {
            clsAccesoDatos Consulta = new clsAccesoDatos();
            string Instruccion = "SELECT TOP 1 " + NombreCampo + " FROM " + NombreTabla + " ORDER BY Codigo DESC";
            string Numeracion;
            try
            {
                Numeracion = Consulta.DatoTablas(Instruccion, CodigoEmpresa);
            }
            catch
            {
                Numeracion = "";
            }
            if (Numeracion == "" || Numeracion == "Error")
                return "E0001";
            else
            {
                do
                {
                    Numeracion = CalcularNumeracion(Numeracion);
                } while (RepetidoEmpresa(NombreTabla, NombreCampo, Numeracion));
                if (Numeracion.Length == 1)
                    Numeracion = "000" + Numeracion;
                else if (Numeracion.Length == 2)
                    Numeracion = "00" + Numeracion;
                else if (Numeracion.Length == 3)
                    Numeracion = "0" + Numeracion;
                return Numeracion;
            }
        }
        /// <summary>
        /// True when Tabla has at least one row whose Campo equals Valor, searched through the
        /// company-scoped accessor for CodigoEmpresa. Only Valor is escaped; Tabla and Campo are
        /// inserted as written.
        /// </summary>
        public bool Repetido(string Tabla, string Campo, string Valor, string Serie = "", string CodigoEmpresa = "")
        {
            DataTable Datos = new DataTable();
            string Instruccion;            
            string Error = "";
            clsAccesoDatos Consulta = new clsAccesoDatos();
            Instruccion = "SELECT TOP 1 " + Campo + " FROM " + Tabla + " WHERE " + Campo + "='" + Escapar(Valor) + "' ";
            Datos=Consulta.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            if (Datos.Rows.Count > 0)
            {                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test through the general accessor; Consecutivo and ConsecutivoInterno loop on it to
        /// skip codes already taken.
        /// </summary>
        public bool RepetidoEmpresa(string Tabla, string Campo, string Valor, string Serie = "")
        {
            DataTable Datos = new DataTable();
            string Instruccion, Error;
            clsAccesoDatosGeneral Consulta = new clsAccesoDatosGeneral();
            Instruccion = "SELECT TOP 1 " + Campo + " FROM " + Tabla + " WHERE " + Campo + "='" + Escapar(Valor) + "' ";
            Datos = Consulta.RegistroConsultado(out Error, Instruccion);
            if (Datos.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Increments the first run of digits in a code while keeping its prefix. Phase 0 collects
        /// leading non-digits and zeros into CEROS, phase 1 collects digits from the first non-zero
        /// one into DATO, and phase 2 begins at the next non-digit, after which everything is
        /// dropped. The number becomes DATO+1; if it gains a digit, one character is cut from the
        /// end of CEROS.
        /// </summary>
        private string CalcularNumeracion(string Numeracion)
        {
            byte Fase = 0;
            string DATO = "";
            string CEROS = "";
            string NuevoDATO = "";
            // Example "E0099": 'E' and '0' go to CEROS ("E0"), "99" to DATO; 99+1=100 is longer,
            // so CEROS becomes "E" and the result is "E100". Example "A12B7": CEROS "A", DATO
            // "12", 'B' starts phase 2 and the 7 is ignored, giving "A13".
            for (int CONTADOR = 0; CONTADOR <= Numeracion.Length - 1; CONTADOR++)
            {
                if (char.IsDigit(Numeracion, CONTADOR) && Fase != 2)
                {
                    if (Numeracion.Substring(CONTADOR, 1) == "0" && Fase == 0)
                    {
                        CEROS += Numeracion.Substring(CONTADOR, 1);
                    }
                    else
                    {
                        DATO += Numeracion.Substring(CONTADOR, 1);
                        Fase = 1;
                    }
                }
                else
                {
                    if (Fase == 1)
                    {
                        Fase = 2;
                    }
                    else if (Fase == 0)
                    {
                        CEROS += Numeracion.Substring(CONTADOR, 1);
                    }
                }
            }
            // With no non-zero digit, e.g. "0000" or "ABC", the result is "1", which Consecutivo
            // pads to "0001".
            if (DATO != "")
            {
                // Convert.ToUInt32 throws OverflowException when DATO exceeds 4294967295.
                NuevoDATO = Convert.ToString(Convert.ToUInt32(DATO) + 1);
                if (NuevoDATO.Length > DATO.Length)
                {
                    if (CEROS != "")
                    {
                        CEROS = CEROS.Substring(0, CEROS.Length - 1);
                    }
                }

                return CEROS + NuevoDATO;
            }
            else
                return "1";
        }

        #region Toda la facturación

        /// <summary>
        /// Inserts the company row, stores the uploaded files that match the contracted service,
        /// then inserts its first user with IdEmpresa set to the new row's Id. Returns the
        /// user-insert error if any, otherwise the concatenated file errors, empty when every step
        /// reported none.
        /// </summary>
        protected string AgregarEmpresa2(string RFC, string RazonSocial, string Curp, string Sucursal, string Calle, string NoExterior, string NoInterior, string Colonia,
            string Municipio, string Localidad, string Referencia, string Estado, string Pais, string CodigoPostal, string Telefono,
            string NombreContacto, string TelefonoContacto, string CelularContacto, string CorreoElectronico, byte[] CertificadoDigital, string Contrasena, byte[] ClavePrivada, 
            byte[] CedulaFiscal, byte[] CBB, byte[] Logotipo, string FechaAprobacion, string NumeroAprobacion, string NombreBD, string CadenaAprobacion, 
            bool Acepto, string ServicioContratado, string RegimenFiscal, string Usuario, string ContrasenaUsuario)
        {
            clsAccesoDatosGeneral BDprincipal = new clsAccesoDatosGeneral();
            string Instruccion, Id, ErrorArchivos = "";
            // Activo is fixed at 1 and FechaCorte at the current date; Contrasena arrives already
            // encrypted from ComprobarDatos.
            string DatoEmpresa = "(Rfc,RazonSocial,Curp,Sucursal,Calle,NoExterior,NoInterior,Colonia,Localidad,Referencia,Municipio,Estado,Pais,CodigoPostal,Telefono,NombreContacto,TelefonoContacto,CelularContacto,CorreoContacto,"
                                + "ContrasenaCertificado,CadenaAprobacion,FechaAprobacion,NumeroAprobacion,Activo,NombreBD,ServicioContratado,FechaCorte,RegimenFiscal)"
                                + " VALUES ('" + Escapar(RFC) + "','" + Escapar(RazonSocial) + "','" + Escapar(Curp) + "','" + Escapar(Sucursal) + "','" + Escapar(Calle) + "','" + Escapar(NoExterior) + "','" + Escapar(NoInterior) + "','" + Escapar(Colonia) + "','" + Escapar(Localidad) + "','" + Escapar(Referencia) + "','" + Escapar(Municipio) + "','" + Escapar(Estado) + "','" + Escapar(Pais)
                                + "','" + Escapar(CodigoPostal) + "','" + Escapar(Telefono) + "','" + Escapar(NombreContacto) + "','" + Escapar(TelefonoContacto) + "','" + Escapar(CelularContacto) + "','" + Escapar(CorreoElectronico)
                                + "','" + Escapar(Contrasena) + "','" + Escapar(CadenaAprobacion) + "','" + Escapar(FechaAprobacion) + "','" + Escapar(NumeroAprobacion) + "'"
                                + ",1,'" + Escapar(NombreBD) + "','" + Escapar(ServicioContratado) + "','" + BDprincipal.FechaActual() + "','" + Escapar(RegimenFiscal) + "')";

            Instruccion = "INSERT INTO empresas " + DatoEmpresa;
            // The value returned by RegistroModificado is spliced as the numeric Id into every
            // later WHERE and into IdEmpresa, so it must be the new row's identity.
            Id = BDprincipal.RegistroModificado(out string Error, Instruccion, "empresas");
            // Returning here skips the files and the user, so the company gets no user.
            if (Error != "")
            {
                return Error;
            }
            else
            {
                // Contains is used, so "T12A_CFDI" takes this branch and "T12A_CBB" the next; a
                // code with neither stores only the logo.
                if (ServicioContratado.Contains("CFDI"))
                {
                    BDprincipal.InsertarArchivo(out Error, "UPDATE empresas SET CertificadoDigital=@Datos WHERE Id=" + Id, CertificadoDigital);
                    // File errors accumulate instead of stopping, so the user is still created
                    // when an upload fails.
                    ErrorArchivos += Error;
                    BDprincipal.InsertarArchivo(out Error, "UPDATE empresas SET ClavePrivada=@Datos WHERE Id=" + Id, ClavePrivada);
                    ErrorArchivos += Error;
                }
                else if (ServicioContratado.Contains("CBB"))
                {
                    BDprincipal.InsertarArchivo(out Error, "UPDATE empresas SET CedulaFiscal=@Datos WHERE Id=" + Id, CedulaFiscal);
                    ErrorArchivos += Error;
                    BDprincipal.InsertarArchivo(out Error, "UPDATE empresas SET CodigoBidimensional=@Datos WHERE Id=" + Id, CBB);
                    ErrorArchivos += Error;
                }
                BDprincipal.InsertarArchivo(out Error, "UPDATE empresas SET Logotipo=@Datos WHERE Id=" + Id, Logotipo);
                ErrorArchivos += Error;
                // The user's Telefono column takes TelefonoContacto, and the trailing run of 1
                // values grants each listed permission and sets Activo.
                DatoEmpresa = "(IdEmpresa,Usuario,Nombre,Correo,Contrasena,Calle,NoExterior,NoInterior,Colonia,Localidad,Referencia,Municipio,Estado,Pais,"
                    + "CodigoPostal,Telefono,ConfiguracionesConsultar,ConfiguracionesModificar,"
                    + "ClientesCrear,ClientesConsultar,ClientesModificar,ClientesEliminar,"
                    + "ArticulosCrear,ArticulosConsultar,ArticulosModificar,ArticulosEliminar,"
                    + "FacturasCrear,FacturasConsultar,FacturasCancelar,"
                    + "VentasCrear,VentasConsultar,VentasModificar,VentasCancelar,"
                    + "DevolucionesCrear,DevolucionesConsultar,DevolucionesCancelar,"
                    + "CobrosCrear,CobrosConsultar,CobrosCancelar,"
                    + "ReportesConsultar,"
                    + "PedidosCrear,PedidosConsultar,PedidosModificar,PedidosCancelar,"
                    + "UsuariosConsultar,UsuariosModificar,EmpresasModificar,PrecioVentasModificar,DescuentoVentasModificar,Activo) "
                    + "VALUES (" + Id + ",'" + Escapar(Usuario) + "','" + Escapar(NombreContacto) + "','" + Escapar(CorreoElectronico) + "','" + Escapar(ContrasenaUsuario)
                    + "','" + Escapar(Calle) + "','" + Escapar(NoExterior) + "','" + Escapar(NoInterior) + "','" + Escapar(Colonia) + "','" + Escapar(Localidad) + "','" + Escapar(Referencia) + "','" + Escapar(Municipio) + "','" + Escapar(Estado) + "','" + Escapar(Pais) + "','" + Escapar(CodigoPostal) + "','" + Escapar(TelefonoContacto) + "',1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1)";
                Instruccion = "INSERT INTO usuarios " + DatoEmpresa;
                BDprincipal.RegistroModificado(out Error, Instruccion, "");
                // A user-insert error replaces any file errors in the result.
                if (Error != "") return Error;
                return ErrorArchivos;
            }
        }

        /// <summary>
        /// Looks up the user by RFC and user name and, if found, mails the stored access data,
        /// including the password after DesEncriptar, as plain text. Returns the not-registered
        /// message, an empty string on success, or the send error text.
        /// </summary>
        public string RecuperarContrasena(string RFC, string Usuario, string Correo="")
        {
            clsAccesoDatosGeneral BDprincipal = new clsAccesoDatosGeneral();
            DataTable Datos05 = new DataTable();
            string Error;
            Datos05 = BDprincipal.RegistroConsultado(out Error, "SELECT * FROM empresas e INNER JOIN usuarios u ON e.Id=u.IdEmpresa WHERE Rfc='" + Escapar(RFC) + "' AND Usuario='" + Escapar(Usuario) + "'");
            if (Datos05.Rows.Count == 0)
                return "Este RFC o Usuario no estan registrados.";
            else
            {
                // Without an explicit address the Correo column of the first joined row is used,
                // with a space appended.
                if (Correo=="") Correo = Datos05.Rows[0]["Correo"].ToString() + " ";
                string Remitente = "cfdi@facturacion.example";
                string Destinatario = Correo;
                string Asunto = "Datos de Acceso Selvenix Facturacion Electrónica ";
                string Mensaje = "Estimado(a): " + Datos05.Rows[0]["Nombre"].ToString() + "\r\n\r\nSus datos de acceso son:\r\n\r\nRFC: " + Datos05.Rows[0]["Rfc"].ToString()
                    + "\r\nUsuario: " + Datos05.Rows[0]["Usuario"].ToString() + "\r\nContraseña: " + Consulta.DesEncriptar(Datos05.Rows[0]["Contrasena"].ToString())
                    + "\r\n\r\n\r\nGracias por usar nuestro servicio.";
                string Servidor = "localhost";
                string Usuario2 = "cfdi@facturacion.example";
                string Contrasena = "CONTRASENA_SMTP";

                Error = "";
                var Mail = new System.Net.Mail.MailMessage();
                Mail.To.Add(Destinatario); // Destinatario                   
                Mail.From = new System.Net.Mail.MailAddress(Remitente, "Selvenix Factura Electronica", System.Text.Encoding.UTF8); // Remitente que se mostrara en el correo
                Mail.Subject = Asunto; // Asunto del correo
                Mail.SubjectEncoding = System.Text.Encoding.UTF8;
                Mail.Body = Mensaje; // Mensaje del correo                
                Mail.BodyEncoding = System.Text.Encoding.UTF8;
                Mail.IsBodyHtml = false;

                var SMTP = new System.Net.Mail.SmtpClient();
                SMTP.Credentials = new System.Net.NetworkCredential(Usuario2, Contrasena); // Correo que envía los correos
                // With port 587 and EnableSsl set, SmtpClient upgrades the session through
                // STARTTLS before sending.
                SMTP.Port = 587; // Puerto local que se utilizará para enviar los correos
                SMTP.Host = Servidor; // Servidor SMTP que enviará los correos
                SMTP.EnableSsl = true; //cifra la conexión

                try
                {
                    // Any exception from the first send becomes "Enviar por Correo: " plus its
                    // message.
                    SMTP.Send(Mail);
                }
                catch (Exception error)
                {
                    Error = "Enviar por Correo: " + error.Message;
                }

                // When that message mentions "remitente" the mail is sent once more after From is
                // reset; a second failure returns "Reenviando. " plus the SmtpException message,
                // while other exception types propagate.
                if (Error.Contains("remitente"))
                {
                    try
                    {
                        Error = "Reenviando. ";
                        Mail.From = new System.Net.Mail.MailAddress("cfdi@facturacion.example", "Selvenix Factura Electronica", System.Text.Encoding.UTF8); // Remitente que se mostrara en el correo
                        SMTP.Send(Mail);
                        Error = "";
                    }
                    catch (System.Net.Mail.SmtpException error)
                    {
                        Error = Error + error.Message;
                    }
                }
                return Error;
            }
        }
        #endregion

    }
}
