/*
 * Asks a question in a popup and records the answer in App.SessionBotonDialogo, which becomes
 * "Aceptar" only when the accept button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucPopupPregunta.xaml
    /// </summary>
    public partial class ucPopupPregunta : System.Windows.Controls.UserControl
    {
        public ucPopupPregunta(string Mensaje)
        {
            InitializeComponent();
            btnAceptar.Focus();
            txtMensaje.Text = Mensaje;
            // Reset on each new popup so that an earlier answer never carries over.
            App.SessionBotonDialogo = "Cancelar";
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            App.SessionBotonDialogo = "Aceptar";
        }
    }
}
