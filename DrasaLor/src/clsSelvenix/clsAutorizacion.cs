/*
 * Checks user credentials and per-user permission columns against the Usuarios table, and issues a
 * forms-authentication cookie when the check passes. IniciarSesion relies on ValidarUsuario, which
 * compares the value from LlenarSession with the encrypted input password. IniciarSesionTicket
 * splits a semicolon-separated ticket, applies DesEncriptar twice to each used part and then
 * follows the same path. InicioSesionRemoto builds such a ticket and picks a target page from the
 * company's contracted service. The permission methods return the selected column's value as text,
 * which Listar in clsBancos compares with "1".
 */
namespace DrasaLor.clsSelvenix
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;

    public class clsAutorizacion : Page
    {
        /// <summary>
        /// Doubles each single quote so the value stays one literal when placed between quotes in
        /// SQL text. Null stays null, and string concatenation then turns it into an empty string.
        /// </summary>
        private static string TextoSql(string valor)
        {
            return (valor == null) ? null : valor.Replace("'", "''");
        }

        public string Confirmar(string Usuario, string Contrasena, string IdEmpresa, string Permiso)
        {
            clsAccesoDatosGeneral general = new clsAccesoDatosGeneral();
            clsAccesoDatos datos = new clsAccesoDatos();
            // The password is encrypted before the query, so Contrasena is matched against the
            // encrypted form, as ValidarUsuario also does.
            Contrasena = datos.Encriptar(Contrasena);
            // Permiso names the column that is read and is placed as is. IdEmpresa is appended
            // without quotes, so it must be numeric text.
            return general.DatoTablas(out string _, "SELECT " + Permiso + " FROM Usuarios WHERE Usuario = '" + TextoSql(Usuario) + " 'AND Contrasena = '" + TextoSql(Contrasena) + "' AND IdEmpresa = " + IdEmpresa);
        }

        public string ValidaPermiso(string Usuario, string IdEmpresa, string Permiso, string CodigoEmpresa = "")
        {
            // The IdEmpresa argument is overwritten with CodigoEmpresa, so only CodigoEmpresa
            // affects the filter. Users whose Estado is not 'Activo' never match.
            IdEmpresa = CodigoEmpresa;
            clsAccesoDatos datos = new clsAccesoDatos();
            return datos.DatoTablas("SELECT " + Permiso + " FROM Usuarios WHERE Usuario = '" + TextoSql(Usuario) + "' AND CodigoEmpresa = '" + TextoSql(IdEmpresa) + "' AND Estado = 'Activo'", CodigoEmpresa);
        }

        public string PermisoReportes(string Usuario, string IdReporte, string CodigoEmpresa)
        {
            clsAccesoDatos datos = new clsAccesoDatos();
            // Bandera adds the number of matching rows to the report's NivelSeguridad. For
            // example, NivelSeguridad 2 with one matching row gives 3. A user matches only when
            // UsuarioAcceso contains ';name;', so the stored list needs a semicolon before and
            // after every name.
            return datos.DatoTablas("SELECT (COUNT(NivelSeguridad) + (SELECT NivelSeguridad FROM [Tabla]reportes WHERE Id = '" + TextoSql(IdReporte) + "')) AS Bandera FROM [Tabla]reportes WHERE UsuarioAcceso LIKE '%;" + TextoSql(Usuario) + ";%' AND Id = '" + TextoSql(IdReporte) + "'", CodigoEmpresa);
        }

        public void IniciarSesion(out string Error, out HttpCookie Cookie, string Usuario, string Contrasena)
        {
            Error = "";
            Cookie = null;
            if (this.ValidarUsuario(out Error, Usuario, Contrasena))
            {
                // The ticket has version 1, lasts 30 minutes from now, is not persistent and has
                // empty user data. The cookie takes the configured forms cookie name and path, so
                // forms authentication reads it as its own.
                FormsAuthenticationTicket ticket = new FormsAuthenticationTicket(1, Usuario, DateTime.Now, DateTime.Now.AddMinutes(30.0), false, "");
                string str = FormsAuthentication.Encrypt(ticket);
                Cookie = new HttpCookie(FormsAuthentication.FormsCookieName, str)
                {
                    Path = FormsAuthentication.FormsCookiePath
                };
            }
            else if (Error == "")
            {
                // Reached when ValidarUsuario returned false without a message, for example on a
                // password mismatch.
                Error = "Usuario o contraseña incorrectos.";
            }
        }

        public void IniciarSesionTicket(out string Error, out HttpCookie Cookie, string TicketSesion)
        {
            Error = "";
            Cookie = null;
            string contrasena;
            string usuario;
            clsAccesoDatos datos = new clsAccesoDatos();
            // Expected layout is password;RFC;user, each part encrypted twice as
            // InicioSesionRemoto builds it. The middle part is not read here.
            string[] strArray = TicketSesion.Split(new char[] { ';' });
            // A ticket with fewer than three parts throws on the array index here and lands in the
            // same catch as a decryption failure.
            try
            {
                contrasena = datos.DesEncriptar(strArray[0]);
                usuario = datos.DesEncriptar(strArray[2]);
                contrasena = datos.DesEncriptar(contrasena);
                usuario = datos.DesEncriptar(usuario);
            }
            catch
            {
                Error = "Ticket de autenticacion incorrecto.";
                return;
            }
            this.IniciarSesion(out Error, out Cookie, usuario, contrasena);
        }

        public void InicioSesionRemoto(out string Error, out string URLsesion, string Usuario, string Contrasena)
        {
            Error = "";
            URLsesion = "";
            clsAccesoDatos datos = new clsAccesoDatos();
            DataTable table = new DataTable();
            try
            {
                // DatosEmpresa must return at least one row with RFC and ServicioContratado. An
                // empty table makes Rows[0] throw, which is reported as an unregistered user.
                table = datos.DatosEmpresa(Usuario);
                string str = table.Rows[0]["RFC"].ToString();
                string sorce = table.Rows[0]["ServicioContratado"].ToString();
                Contrasena = datos.Encriptar(Contrasena);
                str = datos.Encriptar(str);
                Usuario = datos.Encriptar(Usuario);
                // Each value ends up encrypted twice, once on the lines above and again here,
                // which matches the double DesEncriptar in IniciarSesionTicket.
                string str5 = datos.Encriptar(Contrasena) + ";" + datos.Encriptar(str) + ";" + datos.Encriptar(Usuario);
                // The markers are tested in this order with Contains, so a service text holding
                // several of them takes the first match. Text with none of them gets the local
                // ticket page.
                if (sorce.Contains("GARROBEX"))
                {
                    URLsesion = "~/sesion/InicioSesionTk?TicketSesion=" + str5;
                }
                else if (sorce.Contains("G12"))
                {
                    URLsesion = "http://g.portal.example/g12_0/index.aspx?TicketSesion=" + str5;
                }
                else if (sorce.Contains("T12"))
                {
                    URLsesion = "http://portal.example/t12_1/index.aspx?TicketSesion=" + str5;
                }
                else
                {
                    URLsesion = "~/sesion/InicioSesionTk?TicketSesion=" + str5;
                }
            }
            catch (Exception)
            {
                Error = "Usuario no registrado. ";
            }
        }

        public bool ValidarUsuario(out string Error, string Usuario, string Contrasena)
        {
            clsAccesoDatos datos = new clsAccesoDatos();
            string str = null;
            clsAccesoDatosGeneral general = new clsAccesoDatosGeneral();
            Error = "";
            // Only the first row's Estado is checked. An unknown user makes Rows[0] throw, the
            // empty catch swallows it, and validation goes on to the input checks.
            DataTable table = general.RegistroConsultado(out Error, "SELECT * FROM Usuarios WHERE Usuario = '" + TextoSql(Usuario) + "'");
            try
            {
                if (table.Rows[0]["Estado"].ToString() != "Activo")
                {
                    Error = "El Usuario esta inactivo contacte al administrador del sistema";
                    return false;
                }
            }
            catch
            {
            }
            // The empty-name and empty-password checks run after the Estado lookup, so an empty
            // name still sends the query first.
            if ((Usuario == null) || (Usuario.Length == 0))
            {
                Error = "Debes ingresar el nombre de Usuario correctamente";
                return false;
            }
            if ((Contrasena == null) || (Contrasena.Length == 0))
            {
                Error = "Debes ingresar la Contraseña correctamente";
                return false;
            }
            try
            {
                // LlenarSession supplies the value that is compared with the encrypted password.
                // Both sides are trimmed, and the comparison below ignores case.
                str = datos.LlenarSession(Usuario);
                str = str.Trim();
                Contrasena = datos.Encriptar(Contrasena.Trim());
            }
            catch (Exception exception)
            {
                Error = "Problemas para validar el usuario " + exception.Message;
            }
            // If LlenarSession threw or returned null, str stays null and the result is false,
            // with any message set in the catch. Otherwise the result is true only on a
            // case-insensitive match.
            if (str == null)
            {
                return false;
            }
            return (string.Compare(str, Contrasena, true) == 0);
        }
    }
}
