/*
 * Shows a loading popup with the given message and enables its accept button once the progress bar
 * has loaded.
 */
using MaterialDesignThemes.Wpf;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucPopupCargando.xaml
    /// </summary>
    public partial class ucPopupCargando : System.Windows.Controls.UserControl
    {
        public ucPopupCargando(string Mensaje)
        {
            InitializeComponent();
            txtMensaje.Text = Mensaje;
        }
        
       
        private async Task CargandoDatosEmpresa()
        {
            
        }

        /// <summary>
        /// The button stays disabled until the progress bar's Loaded event fires.
        /// </summary>
        private async void barAvance_Loaded(object sender, RoutedEventArgs e)
        {
            btnAceptar.IsEnabled = true;
        }
    }
}
