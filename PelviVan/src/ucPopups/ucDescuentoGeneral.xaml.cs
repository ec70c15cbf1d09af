/*
 * Popup that collects a general discount as text. Accepting copies the text box into a static
 * field, which getDescuentoGeneral returns to callers after the popup closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucDescuentoGeneral.xaml
    /// </summary>
    public partial class ucDescuentoGeneral : UserControl
    {

        /// <summary>
        /// Static and shared by all instances; it stays "" until an accept occurs.
        /// </summary>
        private static string _descuentoGeneral = "";

        public ucDescuentoGeneral()
        {
            InitializeComponent();
        }

        private void aceptar_btn(object sender, RoutedEventArgs e)
        {
            _descuentoGeneral = txtDescuento.Text;
        }
        public static string getDescuentoGeneral()
        {
            return _descuentoGeneral;
        }

        private void txt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement element = e.OriginalSource as UIElement;
            if (e.Key == Key.Return)
            {
                // Marked handled so that Enter only moves focus to the next control.
                e.Handled = true;
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }
}
