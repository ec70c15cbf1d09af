using DrasaLor.clsSelvenix;
using System;
using System.Data.SqlClient;
using System.Windows;

namespace PelviVan
{
    /// <summary>
    /// Inicio del programa: prepara la base general, valida al usuario y abre winMaster.
    /// </summary>
    public partial class winInicioSesion : Window
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private clsAccesoDatosGeneral Ad;

        public winInicioSesion()
        {
            InitializeComponent();
            // Antes de cualquier clsAccesoDatos: solo "WPF" ejecuta las consultas locales, y la
            // carpeta es la de las bases de datos (clsAccesoDatos.ConexionBD).
            App.SessionAplicacion = "WPF";
            App.SessionDireccionBD = @"C:\Selvenix\Selvenix GARROBEX";
            Ad = new clsAccesoDatosGeneral();
            Ad.Aplicacion = "WPF";
            Ad.DireccionBD = @"C:\Selvenix\PelviVan";
            string Error = "";
            try
            {
                // Crea la base general si no existe y la lleva a la ultima version.
                Ad.VerificarDBG();
                clsActualizacionesGeneral Actualizaciones = new clsActualizacionesGeneral();
                Actualizaciones.Verificar(out Error);
                if (Error == "") txtUsuario.Text = Ad.DatoConfiguracion(out Error, "UsuarioReciente") ?? "";
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }
            if (Error != "")
            {
                logger.Error("Error verificando la base general {0}", Error);
                txtMensaje.Text = Error;
            }
            if (txtUsuario.Text != "") txtContrasena.Focus(); else txtUsuario.Focus();
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            string Error = "";
            clsAutorizacion Autorizacion = new clsAutorizacion();
            if (!Autorizacion.ValidarUsuario(out Error, txtUsuario.Text, txtContrasena.Password))
            {
                // ValidarUsuario deja Error vacio cuando solo la contraseña no coincide.
                txtMensaje.Text = Error != "" ? Error : "Usuario o contraseña incorrectos";
                return;
            }

            App.SessionUsuario = txtUsuario.Text;
            App.SessionCurrentUser = txtUsuario.Text;
            App.SessionContrasenaUsuario = txtContrasena.Password;
            GuardarUsuarioReciente(txtUsuario.Text);

            // winMaster debe quedar como Application.Current.Windows[0] para las demas pantallas.
            winMaster Master = new winMaster();
            Master.Show();
            Close();
        }

        /// <summary>
        /// El renglon 'UsuarioReciente' lo crea clsActualizacionesGeneral.
        /// </summary>
        private void GuardarUsuarioReciente(string Usuario)
        {
            string Error;
            SqlCommand Cmd = new SqlCommand("UPDATE configuraciones SET Valor=@Usuario WHERE Dato='UsuarioReciente'");
            Cmd.Parameters.AddWithValue("@Usuario", Usuario);
            Ad.RegistroConsultado(out Error, Cmd);
            if (Error != "") logger.Error("Error guardando el usuario reciente {0}", Error);
        }
    }
}
