/*
 * Popup that edits one line of an article list, preloading description, quantity, price and
 * discount from the given row. The constructor reads the current user's price-limit column names,
 * and FillComboBox then offers the article's nonzero prices that fall between those columns. On
 * accept the price is checked against the limit columns' values. Only if it passes are the four
 * fields appended to the static list that obtenerArticulo returns, and closing resets that list.
 */
using DrasaLor.clsSelvenix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucEditarArticulo.xaml
    /// </summary>
    public partial class ucEditarArticulo : UserControl
    {

        /// <summary>
        /// Static, so every instance and obtenerArticulo share one list; each constructor replaces
        /// it with an empty one.
        /// </summary>
        static List<String> _data;

        private clsAccesoDatos ad;
        private String codigo = "";
        DataTable Articulos;
        DataTable Limites;
        /// <summary>
        /// These hold column names of the article price table, read from the user's row, not price
        /// values.
        /// </summary>
        String LimiteInferior = "";
        String LimiteSuperior = "";
        /// <summary>
        /// Set to true when the user has no limit column on that side; the matching check in
        /// btnAceptar_Click is then skipped.
        /// </summary>
        Boolean flagInferior = false;
        Boolean flagSuperior = false;


        public ucEditarArticulo(DataRowView row)
        {
            InitializeComponent();
            txtDescripcionAvanzada.Text = row["DescripcionComplementaria"].ToString();
            txtCantidad.Text = row["Cantidad"].ToString();
            txtPrecio.Text = row["ValorUnitario"].ToString();
            txtDescuento.Text = row["Descuento"].ToString();
            codigo = row["CodigoArticulo"].ToString();
            _data = new List<String>();

            try
            {
                String Error;

                ad = new clsAccesoDatos();

                Limites = ad.RegistroConsultado(out Error, "SELECT LimiteInferiorPrecio, LimiteSuperiorPrecio " +
                                                 "FROM usuarios " +
                                                 "WHERE usuario = " + "'" + App.SessionCurrentUser.Replace("'", "''") + "'" + " " +
                                                 "AND CodigoEmpresa = " + "'[Tabla]'" + ";");

                // Only the first returned row is used; with no rows this throws, the empty catch
                // swallows it and the price list stays unfilled.
                LimiteSuperior = Limites.Rows[0]["LimiteSuperiorPrecio"].ToString();
                LimiteInferior = Limites.Rows[0]["LimiteInferiorPrecio"].ToString();

                FillComboBox();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Guardar los cambios en la lista Data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // Text containing "Precio" is cut before its first '('; if there is no '(',
                // Substring throws and the catch reports that the price could not be validated.
                if (txtPrecio.Text.Contains("Precio"))
                    txtPrecio.Text = txtPrecio.Text.Substring(0, txtPrecio.Text.IndexOf('('));
                if (flagInferior == false)
                {
                    // Example: with LimiteInferior set to "Precio2" holding 20, typing 15 rejects
                    // the save; a limit value of 0 means no lower bound.
                    if (Convert.ToDouble(txtPrecio.Text.Trim()) < Convert.ToDouble(Articulos.Rows[0][LimiteInferior].ToString()) && Convert.ToDouble(Articulos.Rows[0][LimiteInferior].ToString()) != 0)
                    {
                        MessageBox.Show("El precio es menor al limite permitido por el usuario");
                        return;
                    }
                }
                if (flagSuperior == false)
                {
                    if (Convert.ToDecimal(txtPrecio.Text.Trim()) > Convert.ToDecimal(Articulos.Rows[0][LimiteSuperior].ToString()) && Convert.ToDecimal(Articulos.Rows[0][LimiteSuperior].ToString()) != 0)
                    {
                        MessageBox.Show("El precio es mayor al limite permitido por el usuario");
                        return;
                    }
                }
            }
            catch
            {
                MessageBox.Show("No se pudo validar el precio");
                return;
            }

            // Callers of obtenerArticulo rely on this order: description, quantity, price,
            // discount.
            _data.Add(txtDescripcionAvanzada.Text);
            _data.Add(txtCantidad.Text);
            _data.Add(txtPrecio.Text);
            _data.Add(txtDescuento.Text);
            MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute(null, null);
        }

        /// <summary>
        /// Obtener la nueva lista de los datos de la cadena
        /// </summary>
        /// <returns></returns>
        public List<String> obtenerArticulo()
        {
            return _data;
        }
        /// <summary>
        /// Clickear los text boxes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {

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

        private void button_close(object sender, RoutedEventArgs e)
        {
            // Replacing the list means a dialog closed this way leaves obtenerArticulo returning
            // an empty list.
            _data = new List<string>();
        }

        private void FillComboBox()
        {
            try
            {
                string sqlSentence;
                String Error;

                sqlSentence = "SELECT Precio1, Precio2, Precio3, Precio4, Precio5, PrecioVentaPieza " +
                                    " FROM [Tabla]articulos " +
                                    " WHERE codigo = " + "'" + codigo.Replace("'", "''") + "'" + ";";

                Articulos = ad.RegistroConsultado(out Error, sqlSentence);
                // Example with limits Precio2 and Precio4 and prices 10, 20, 30, 40, 50, 0: the
                // box gets 20, 30 and 40; Precio1 and Precio5 fall outside the limits and
                // PrecioVentaPieza is "0".
                for (int i = 0; i < Articulos.Columns.Count; i++)
                {
                    // A missing limit is filled with the current column for this pass only, so the
                    // comparison on that side compares a value with itself and holds.
                    if(LimiteInferior == "")
                    {
                        LimiteInferior = Articulos.Columns[i].ColumnName;
                        flagInferior = true;
                    }
                    if(LimiteSuperior == "")
                    {
                        LimiteSuperior = Articulos.Columns[i].ColumnName;
                        flagSuperior = true;
                    }
                    if ((Convert.ToDecimal(Articulos.Rows[0][i].ToString()) >= Convert.ToDecimal(Articulos.Rows[0][LimiteInferior].ToString()) &&
                    Convert.ToDecimal(Articulos.Rows[0][i].ToString()) <= Convert.ToDecimal(Articulos.Rows[0][LimiteSuperior].ToString())) && Articulos.Rows[0][i].ToString() != "0")
                    {
                        txtPrecio.Items.Add(Articulos.Rows[0][i].ToString().Trim());
                    }
                    // Reset so that the next column is again compared with itself; the flags stay
                    // true after the loop.
                    if (flagInferior) LimiteInferior = "";
                    if (flagSuperior) LimiteSuperior = "";
                }
            }
            catch
            {

            }
        }
    }
}
