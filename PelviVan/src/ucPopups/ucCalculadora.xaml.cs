using System.Windows;
using System.Windows.Controls;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucCalculadora.xaml
    /// </summary>
    public partial class ucCalculadora : UserControl
    {
        /// <summary>
        /// The caller reads txtResultado after the dialog closes; Cancelar empties it, which the
        /// caller takes as no quantity.
        /// </summary>
        public ucCalculadora(string CodigoArticulo)
        {
            InitializeComponent();
            txtMensaje.Text = "Cantidad del artículo " + CodigoArticulo;
        }

        private void btnNumero_Click(object sender, RoutedEventArgs e)
        {
            // The keys take no focus, so typing goes on in txtResultado after the keys' digits.
            txtResultado.Text += (sender as Button).Content.ToString();
            txtResultado.CaretIndex = txtResultado.Text.Length;
        }

        private void btnBorrar_Click(object sender, RoutedEventArgs e)
        {
            if (txtResultado.Text != "")
                txtResultado.Text = txtResultado.Text.Substring(0, txtResultado.Text.Length - 1);
            txtResultado.CaretIndex = txtResultado.Text.Length;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Click runs before the button's CloseDialogCommand.
            txtResultado.Text = "";
        }
    }
}
