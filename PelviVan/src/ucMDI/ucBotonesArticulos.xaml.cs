using System;
using System.Windows;
using System.Windows.Controls;

namespace PelviVan.ucMDI
{
    /// <summary>
    /// Panel de botones de artículos.
    /// </summary>
    public partial class ucBotonesArticulos : UserControl
    {
        private String Error;

        public ucBotonesArticulos(string CategoriaSeleccionada)
        {
            InitializeComponent();

            ListarBotonesArticulos(CategoriaSeleccionada);
        }

        /// <summary>
        /// Método llenar la lista de artículos.
        /// </summary>
        private void ListarBotonesArticulos(string CategoriaSeleccionada)
        {
            var WM = new clsSelvenix.clsWpfModelo();

            string[] CodigosArticulos;
            string[] DescripcionArticulos;

            WM.ListarCodigosArticulos(out Error, out CodigosArticulos, out DescripcionArticulos, CategoriaSeleccionada);

            // Descriptions are read with the code's index, so DescripcionArticulos must be at
            // least as long as CodigosArticulos. Buttons appear in the order the codes are
            // returned.
            for (int i = 0; i < CodigosArticulos.Length; i++)
            {
                CrearBoton(CodigosArticulos[i], DescripcionArticulos[i]);
            }
        }

        private void CrearBoton(string Codigo, string Descripcion)
        {
            // A button that fails to build is left out without stopping the rest.
            try
            {
                var Boton = new ucBotonArticulo(Codigo, Descripcion);

                // ↓ Declaración de la escucha evento click artículos.
                Boton.eveBotonArticulo_Click += chipBotonArticulo_Click;

                // ↓ Declaración de la escucha evento click derecho artículos.
                Boton.eveBotonDerechoArticulo_Click += chipBotonArticulo_MouseRightButtonDown;

                panBotonesArticulos.Children.Add(Boton);
            }
            catch
            {
            }
        }



        /// <summary>
        /// Evento botón izquierdo cilck y sacar el tag o codigo.
        /// </summary>
        public event RoutedEventHandler eveBotonArticulo_Click;
        private void chipBotonArticulo_Click(object sender, RoutedEventArgs e)
        {
            // ↓ extraer valores del sender.
            string Valores = sender as string;

            // ↑ mandar a escuchar evento
            eveBotonArticulo_Click?.Invoke(Valores, new RoutedEventArgs());
        }


        /// <summary>
        /// Evento botón derecho Click.
        /// </summary>
        public event RoutedEventHandler eveBotonDerechoArticulo_Click;
        private void chipBotonArticulo_MouseRightButtonDown(object sender, RoutedEventArgs e)
        {
            // Listeners get this panel as sender, not the button, and take the code from
            // App.SessionCodigoArticulo.
            eveBotonDerechoArticulo_Click?.Invoke(this, new RoutedEventArgs());
        }
    }
}
