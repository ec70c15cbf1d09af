/*
 * Shows one article as a chip whose content is the description, keeps the code in Tag and
 * "code|description" in the tooltip, and loads an image from the imgarticulos folder at the
 * application's site of origin, named after the code. Either mouse click reads the code back from
 * the tooltip, stores it in App.SessionCodigoArticulo and raises the matching event, so listeners
 * can use either the event sender or that session value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace PelviVan.ucMDI
{
    /// <summary>
    /// Botón de artículo.
    /// </summary>
    public partial class ucBotonArticulo : UserControl
    {
        public ucBotonArticulo(string Codigo, string Descripcion)
        {
            InitializeComponent();
            LlenarBoton(Codigo, Descripcion);
        }

        private void LlenarBoton(string Codigo, string Descripcion)
        {
            // ↓ Cada chip va a tener su propio codigo en la etiqueta
            chipBotonArticulo.Tag = Codigo;
            chipBotonArticulo.Content = Descripcion;
            // The click handlers recover the code from this tooltip text, so its
            // "code|description" layout must stay as built here.
            chipBotonArticulo.ToolTip = Codigo + "|" + Descripcion;

            try
            {
                // Extensions are tried in the order jpg, png, gif; the next one is attempted only
                // when building the image throws, and if all three throw the chip has no image.
                Uri uriSource = new Uri("pack://siteoforigin:,,,/imgarticulos/" + Codigo + ".jpg", UriKind.RelativeOrAbsolute);

                imgBotonArticulo.Source = new BitmapImage(uriSource);
            }
            catch
            {
                try
                {
                    Uri uriSource = new Uri("pack://siteoforigin:,,,/imgarticulos/" + Codigo + ".png", UriKind.RelativeOrAbsolute);

                    imgBotonArticulo.Source = new BitmapImage(uriSource);
                }
                catch
                {
                    try
                    {
                        Uri uriSource = new Uri("pack://siteoforigin:,,,/imgarticulos/" + Codigo + ".gif", UriKind.RelativeOrAbsolute);

                        imgBotonArticulo.Source = new BitmapImage(uriSource);
                    }

                    catch
                    {
                    }
                }   
            }
        }


        /// <summary>
        /// Evento botón izquierdo cilck y sacar el tag o codigo.
        /// </summary>
        public event RoutedEventHandler eveBotonArticulo_Click;
        private void chipBotonArticulo_Click(object sender, RoutedEventArgs e)
        {
            // The code is the text before the first '|', so it matches Tag only while the code
            // itself holds no '|'.
            string[] Valores = chipBotonArticulo.ToolTip.ToString().Split('|');
            App.SessionCodigoArticulo = Valores[0];
            // The code string is passed as sender, which ucBotonesArticulos reads back with "as
            // string".
            eveBotonArticulo_Click?.Invoke(Valores[0], new RoutedEventArgs());
        }


        /// <summary>
        /// Evento botón derecho Click.
        /// </summary>
        public event RoutedEventHandler eveBotonDerechoArticulo_Click;
        private void chipBotonArticulo_MouseRightButtonDown(object sender, RoutedEventArgs e)
        {
            string[] Valores = chipBotonArticulo.ToolTip.ToString().Split('|');
            App.SessionCodigoArticulo = Valores[0];
            // Unlike the left click, the sender here is the control, so listeners must read the
            // code from App.SessionCodigoArticulo.
            eveBotonDerechoArticulo_Click?.Invoke(this, new RoutedEventArgs());   
        }
    }
}
