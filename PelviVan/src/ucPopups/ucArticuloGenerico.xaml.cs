using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucArticuloGenerico.xaml
    /// </summary>
    public partial class ucArticuloGenerico : UserControl
    {
        /// <summary>
        /// Empty until Aceptar; then description, quantity, price, discount. Cancelar leaves it
        /// empty, which the caller reads as no article.
        /// </summary>
        private List<String> _data = new List<String>();

        public ucArticuloGenerico()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Guardar los datos en la lista Data
        /// </summary>
        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            string Cantidad, Precio, Descuento = "";

            // The caller splits quantity and price on '.', so they go back as invariant numbers:
            // ".5" becomes "0.5". An empty discount stays empty and counts as 0 there.
            if (!Numero(txtCantidad.Text, out Cantidad) || !Numero(txtPrecio.Text, out Precio)
                || (txtDescuento.Text.Trim() != "" && !Numero(txtDescuento.Text, out Descuento)))
            {
                MessageBox.Show("Captura la cantidad, el precio y el descuento con números.");
                return;
            }

            _data = new List<String> { txtDescripcionAvanzada.Text, Cantidad, Precio, Descuento };
            MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute(null, this);
        }

        private static bool Numero(string Texto, out string Valor)
        {
            decimal Cifra;
            bool Valido = decimal.TryParse(Texto.Trim(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out Cifra);
            Valor = Cifra.ToString(CultureInfo.InvariantCulture);
            return Valido;
        }

        /// <summary>
        /// Obtener la lista de los datos del artículo
        /// </summary>
        public List<String> obtenerArticulo()
        {
            return _data;
        }

        private void txt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement element = e.OriginalSource as UIElement;
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }
}
