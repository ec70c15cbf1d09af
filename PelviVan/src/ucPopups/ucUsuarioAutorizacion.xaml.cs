using DrasaLor.clsSelvenix;
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Pide usuario y contraseña de quien autoriza una accion para la que el usuario en sesion no tiene
    /// permiso. Deja App.SessionBotonDialogo en "Aceptar" solo si ese usuario tiene el permiso.
    /// Con AutenticacionObligatoria no se puede cancelar.
    /// </summary>
    public partial class ucUsuarioAutorizacion : UserControl
    {
        string NombrePermiso, ValorPermitido, ValorNoPermitido;

        public ucUsuarioAutorizacion(string Mensaje, string NombrePermiso, bool AutenticacionObligatoria, string ValorPermitido, string ValorNoPermitido)
        {
            InitializeComponent();
            this.NombrePermiso = NombrePermiso;
            this.ValorPermitido = ValorPermitido;
            this.ValorNoPermitido = ValorNoPermitido;
            txtMensaje.Text = Mensaje;
            if (AutenticacionObligatoria) btnCancelar.Visibility = Visibility.Collapsed;
            App.SessionBotonDialogo = "Cancelar";
            txtUsuario.Focus();
        }

        //Valida la contraseña y el permiso del usuario que autoriza
        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            string Error;
            clsAutorizacion Autorizacion = new clsAutorizacion();
            if (!Autorizacion.ValidarUsuario(out Error, txtUsuario.Text.Trim(), txtContrasena.Password))
            {
                txtError.Text = Error != "" ? Error : "Usuario o contraseña incorrectos.";
                return;
            }
            if (!new clsSelvenix.clsWpfModelo().tienePermiso(NombrePermiso, ValorPermitido, ValorNoPermitido, txtUsuario.Text.Trim()))
            {
                txtError.Text = "El usuario " + txtUsuario.Text.Trim() + " no tiene el permiso " + NombrePermiso + ".";
                return;
            }
            App.SessionBotonDialogo = "Aceptar";
            DialogHost.CloseDialogCommand.Execute(null, this);
        }
    }
}
