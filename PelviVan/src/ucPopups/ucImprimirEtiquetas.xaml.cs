/*
 * Popup that previews and prints article labels. The constructor turns the selected rows (code,
 * barcode, description, price) into a grid, formats each price as currency and looks up each
 * article's label count. The count is the only editable column. Accepting walks the grid rows,
 * reads the five cell texts back into ArticulosImprimir and sends each row to clsImprimirEtiqueta.
 * Each print uses the printer name kept from construction and the format and mode taken from
 * ucListadoArticulos.
 */
using System;
using System.Configuration.Assemblies;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Google.Apis.Download;
using Google.Apis.Drive.v3;
using PelviVan.controllers;
using PelviVan.ucMDI;
using System.Windows.Automation.Peers;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using System.Data;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucImprimirEtiquetas.xaml
    /// </summary>
    public partial class ucImprimirEtiquetas : UserControl
    {
        /// <summary>
        /// Filled by Aceptar with one row per grid item and five columns in grid column order.
        /// </summary>
        string[,] ArticulosImprimir;
        String _nombreImpresora;

        public ucImprimirEtiquetas(String[,] ElementosSeleccionados, String NombreImpresora)
        {
            // The connection gets its location, application, code and database name from the
            // session before DatoTablas is called in the loop.
            clsAccesoDatos con = new clsAccesoDatos();
            con.DireccionBD = "C:\\Selvenix\\PelviVan";
            con.Aplicacion = "WPF";
            con.Codigo = App.SessionCodigo;
            con.NombreBD = App.SessionNombreBD;

            InitializeComponent();
            DataTable Articulos = new DataTable();
            Articulos.Columns.Add("Codigo").ReadOnly = true;
            Articulos.Columns.Add("CodigoBarras").ReadOnly = true;
            Articulos.Columns.Add("Descripcion").ReadOnly = true;
            Articulos.Columns.Add("Precio").ReadOnly = true;
            Articulos.Columns.Add("Cantidad");

            String C = "";
            String P = "";
            // Length counts every cell, so dividing by 4 gives the row count; for example, 3
            // selected rows × 4 columns = 12 cells, giving 3 iterations.
            for (int i = 0; i < ElementosSeleccionados.Length / 4; i++)
            {

                // The queried column is whatever name ucListadoArticulos.obtenerCantidadEtiquetas
                // returns, so C becomes that column's value for this article code.
                C = con.DatoTablas("SELECT " + ucListadoArticulos.obtenerCantidadEtiquetas() + " FROM [Tabla]articulos WHERE Codigo='" + ElementosSeleccionados[i, 0].Replace("'", "''") + "'", "");
                P = ElementosSeleccionados[i, 3];
                // Converted with the current culture and shown as currency, for example 12.5
                // becomes "$12.50" under en-US; this formatted text is what later reaches the
                // printer.
                P = string.Format("{0:C}", Convert.ToDouble(P));
                Articulos.Rows.Add(ElementosSeleccionados[i, 0].ToString(), ElementosSeleccionados[i, 1].ToString(), ElementosSeleccionados[i, 2].ToString(), P, C);
            }
            gridArticulosImprimir.ItemsSource = Articulos.DefaultView;
            _nombreImpresora = NombreImpresora;
        }

        /// <summary>
        /// Values are read from the displayed cells, so quantities edited in the dialog are the
        /// ones printed.
        /// </summary>
        private void Aceptar(object sender, RoutedEventArgs e)
        {
                DataTable Articulos = new DataTable();
                Articulos.Columns.Add("Codigo");
                Articulos.Columns.Add("CodigoBarras");
                Articulos.Columns.Add("Descripcion");
                Articulos.Columns.Add("Precio");
                Articulos.Columns.Add("Cantidad");

                String codigo = "", codBarra = "", descripcion = "", precio = "", cantidad = "";
                int j = 0;
                //Aquí se guardarán los datos para la etiqueta

                ArticulosImprimir = new string[gridArticulosImprimir.Items.Count, 5];

                clsImprimirEtiqueta impEtiq = new clsImprimirEtiqueta();



                foreach (var item in gridArticulosImprimir.Items)
                {
                    // A layout pass followed by scrolling each item into view lets the virtualized
                    // grid create its row container; ContainerFromItem gives null for rows that
                    // were never realized.
                    gridArticulosImprimir.UpdateLayout();
                    gridArticulosImprimir.ScrollIntoView(item);
                    DataGridRow row = (DataGridRow)gridArticulosImprimir.ItemContainerGenerator.ContainerFromItem(item);

                    //Por cada columna
                    for (int i = 0; i < 5; i++)
                    {
                        // All five cells are reread on each pass, but only the one matching i is
                        // stored.
                        codigo = ((TextBlock)gridArticulosImprimir.Columns[0].GetCellContent(row)).Text;
                        codBarra = ((TextBlock)gridArticulosImprimir.Columns[1].GetCellContent(row)).Text;
                        descripcion = ((TextBlock)gridArticulosImprimir.Columns[2].GetCellContent(row)).Text;
                        precio = ((TextBlock)gridArticulosImprimir.Columns[3].GetCellContent(row)).Text;
                        cantidad = ((TextBlock)gridArticulosImprimir.Columns[4].GetCellContent(row)).Text;

                        if (i == 0)
                        {
                            ArticulosImprimir[j, i] = codigo;
                        }
                        else if (i == 1)
                        {
                            ArticulosImprimir[j, i] = codBarra;
                        }
                        else if (i == 2)
                        {
                            ArticulosImprimir[j, i] = descripcion;
                        }
                        else if (i == 3)
                        {
                            ArticulosImprimir[j, i] = precio;
                        }
                        else
                        {
                            ArticulosImprimir[j, i] = cantidad;
                        }
                    }
                    // j tracks the array row and advances once per grid item.
                    j++;

                    // A decimal quantity prints its whole part; rows below one or not numeric are
                    // skipped, and the rows after them are still printed. Click runs before
                    // CloseDialogCommand, so the grid is still shown here.
                    decimal cantidadNum;
                    if (decimal.TryParse(cantidad, out cantidadNum) && cantidadNum >= 1)
                        impEtiq.ImprimirEtiquetaArticulos(codigo, codBarra, descripcion, precio, Math.Truncate(cantidadNum).ToString(), _nombreImpresora, ucListadoArticulos.obtenerFormatoImpresion(), ucListadoArticulos.obtenerModoImpresion());
                }

        }

        private void gridArticulosImprimir_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
