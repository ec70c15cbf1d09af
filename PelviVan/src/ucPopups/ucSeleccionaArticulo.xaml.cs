using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DrasaLor.clsSelvenix;
using NLog;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucSeleccionaArticulo.xaml
    /// </summary>
    public partial class ucSeleccionaArticulo : UserControl
    {
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        public ucSeleccionaArticulo(string CodigoArticulo)
        {
            InitializeComponent();
            txtMensaje.Text = "No se encontró el artículo " + CodigoArticulo + ", selecciona uno de la lista.";
            // "//" typed in the sale's search only opens this list, so it starts with every article.
            txtBuscarElemento.Text = CodigoArticulo == "//" ? "" : CodigoArticulo;
            // Any close that does not go through ArticuloSeleccionado reads as a cancel.
            App.SessionBotonDialogo = "Cancelar";
            BuscarElemento();
        }

        //Busca los artículos activos por código, código de barras o descripción
        private void BuscarElemento()
        {
            string Error = "";
            DataTable Articulos = clsConsultasParametros.Consultar(out Error, "SELECT TOP 50 Codigo, CodigoBarras, Descripcion FROM [Tabla]articulos " +
                "WHERE Estado = 'Activo' AND Codigo NOT LIKE '%x_x%' AND (Codigo LIKE @Buscar OR CodigoBarras LIKE @Buscar OR Descripcion LIKE @Buscar) ORDER BY Descripcion",
                new SqlParameter("@Buscar", "%" + txtBuscarElemento.Text + "%"));
            if (Error == "")
            {
                gridArticulos.ItemsSource = Articulos.DefaultView;
                // The first row is preselected so pressing Return in the list picks it straight away.
                gridArticulos.SelectedIndex = 0;
                gridArticulos.Focus();
            }
            else
            {
                logger.Error("Error buscando el articulo textobusqueda {0}: {1}", txtBuscarElemento.Text, Error);
            }
        }

        private void ArticuloSeleccionado()
        {
            DataRowView articulo = gridArticulos.SelectedItem as DataRowView;
            if (articulo == null)
            {
                MessageBox.Show("No seleccionaste artículo.");
                return;
            }
            App.SessionValor01Dialogo = articulo["Codigo"].ToString();
            App.SessionBotonDialogo = "Aceptar";
            MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute(null, this);
        }

        private void btnBuscarElemento_Click(object sender, RoutedEventArgs e)
        {
            BuscarElemento();
        }

        private void txtBuscarElemento_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) BuscarElemento();
        }

        private void gridArticulos_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Handled, so the grid does not also move to the next row.
                e.Handled = true;
                ArticuloSeleccionado();
            }
        }

        private void gridArticulos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject originalSource = (DependencyObject)e.OriginalSource;

            // Walks up the visual tree so that double-clicking a header or the scrollbar does not
            // pick an article.
            while ((originalSource != null) && !(originalSource is DataGridRow))
            {
                originalSource = System.Windows.Media.VisualTreeHelper.GetParent(originalSource);
            }

            if (originalSource == null) return;

            ArticuloSeleccionado();
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            ArticuloSeleccionado();
        }
    }
}
