/*
 * Shows the result of an SQL statement typed in the search box in a grid, one page at a time, and
 * lists the database tables when the box is empty. Text containing UPDATE, INSERT INTO or DELETE
 * is run as a modifying statement. Any other text must contain ORDER BY: it is run once to count
 * the rows for the page total, then again with an OFFSET/FETCH clause for the current page. The
 * page number, page size and last result are fields shared by the handlers. The navigation buttons
 * only rewrite txtNumPag, and its TextChanged handler does the reloading. Selecting a row prepares
 * a SELECT on the table named in its third cell, and double-clicking runs it.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Data.SqlClient;
using System.Windows.Controls;
using NLog;
using System.Runtime.CompilerServices;

namespace PelviVan.ucMDI
{
    /// <summary>
    /// Interaction logic for ucListadoBD.xaml
    /// </summary>
    public partial class ucListadoBD : System.Windows.Controls.UserControl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Print settings are static, so every instance shares them; Configuraciones fills them and
        /// the static getters below read them.
        /// </summary>
        private static String _ModoImpresion = "";
        private static String _CantidadEtiquetas = "";
        private static String _FormatoImpresion = "";
        private static String _nombreImpresora = "";
        /// <summary>
        /// Holds the last page loaded into the grid; the selection handler searches its column
        /// names.
        /// </summary>
        private System.Data.DataTable bdAuxiliar = new System.Data.DataTable();
        /// <summary>
        /// Has one row per selected grid item, with four columns: the first cell, the second cell,
        /// the third cell and the table-name value.
        /// </summary>
        private String[,] ElementosSeleccionados;
        private String InstruccionTablaSeleccionada;
        /// <summary>
        /// True when the current result has a column whose name contains table_name; it only
        /// chooses which cell supplies NombreTabla.
        /// </summary>
        private Boolean hayPrecio = true;
        /// <summary>
        /// Paging state is kept as strings and converted on every use; Pagina is 1-based.
        /// </summary>
        private String Pagina = "1";
        private String LimitePagina = "250";
        private String OffSet = "0";
        /// <summary>
        /// Stays false until the constructor's first load ends, so paging handlers that fire before
        /// then do nothing.
        /// </summary>
        Boolean inicio = false;

        public ucListadoBD()
        {
            // Culture is set on this thread before InitializeComponent, so the Convert calls in
            // this control parse and format with es-MX rules.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-MX");
            InitializeComponent();
            // Empty text makes LlenarListado list the tables from INFORMATION_SCHEMA.
            LlenarListado("");
            inicio = true;
        }

        private void Configuraciones()
        {
            String Mensaje;
            // Reads three print settings by key into the text box and combos, then copies them
            // into the static fields; the returned messages are not checked.
            DrasaLor.clsSelvenix.clsAccesoDatosGeneral accesoDatosGeneral = new DrasaLor.clsSelvenix.clsAccesoDatosGeneral
            {
                DireccionBD = @"C:\Selvenix\PelviVan",
                Aplicacion = "WPF"
            };
            txtFormatoImpresion.Text = accesoDatosGeneral.DatoConfiguracion(out Mensaje, "FormatoImpresionCodigos", "codigos0001");
            cmbModoImpresion.Text = accesoDatosGeneral.DatoConfiguracion(out Mensaje, "ModoImpresionCodigos", "EcLine");
            cmbCantidadEtiquetas.Text = accesoDatosGeneral.DatoConfiguracion(out Mensaje, "CantidadEtiquetasCodigos", "1");

            _FormatoImpresion = txtFormatoImpresion.Text;
            _ModoImpresion = cmbModoImpresion.Text;
            _CantidadEtiquetas = cmbCantidadEtiquetas.Text;
            App.SessionNombreVentana = "ListadoBD";
            _nombreImpresora = accesoDatosGeneral.DatoConfiguracion(out Mensaje, "ImpresoraEtiquetas", "Etiquetas");
            // Casts the first application window to winMaster to set its printer combo; any
            // failure here, such as a different first window, is swallowed.
            try
            {
                ((winMaster)System.Windows.Application.Current.Windows[0]).cmbImpresoras.Text = _nombreImpresora;
            }
            catch
            {

            }
        }

        /// <summary>
        /// These getters return the values last loaded by Configuraciones, and empty strings before
        /// any instance has gained focus.
        /// </summary>
        public static String obtenerFormatoImpresion()
        {
            return _FormatoImpresion;
        }

        public static String obtenerModoImpresion()
        {
            return _ModoImpresion;
        }

        public static String obtenerCantidadEtiquetas()
        {
            return _CantidadEtiquetas;
        }

        private void LlenarListado(String TextoBusqueda = "")
        {
            DrasaLor.clsSelvenix.clsAccesoDatos accesoDatos = new DrasaLor.clsSelvenix.clsAccesoDatos();
            // Matching is case-sensitive. Matching text is sent as a modifying statement and the
            // grid is left unchanged; the result only decides which message appears.
            if (TextoBusqueda.Contains("UPDATE ") || TextoBusqueda.Contains("INSERT INTO ") || TextoBusqueda.Contains("DELETE"))
            {
                if (accesoDatos.RegistroModificado(TextoBusqueda, "", "") == null)
                {
                    MessageBox.Show("Hubo algun problema");
                }
                else
                {
                    MessageBox.Show("Terminado.");
                }
            }
            else
            {
                String Mensaje = "";
                System.Data.DataTable registros = new System.Data.DataTable();
                if (Pagina == "")
                    Pagina = "1";
                // Turns the 1-based page into rows to skip: page 3 with 250 per page gives OFFSET
                // 500.
                OffSet = Convert.ToString((Convert.ToInt32(Pagina) - 1) * Convert.ToInt32(LimitePagina));
                // SQL Server only accepts OFFSET/FETCH after ORDER BY, which is why statements
                // without it are refused below.
                String CondicionesPaginado = " OFFSET " + OffSet + " ROWS FETCH NEXT " + LimitePagina + " ROWS ONLY";
                if(TextoBusqueda=="")
                    TextoBusqueda = "SELECT * FROM INFORMATION_SCHEMA.TABLES ORDER BY table_name";
                if (!TextoBusqueda.Contains("ORDER BY"))
                {
                    System.Windows.MessageBox.Show("Falta ORDER BY");
                }
                else
                {
                    // The first run fetches every row only to count them.
                    registros = accesoDatos.RegistroConsultado(out Mensaje, TextoBusqueda);
                    if (Mensaje != "")
                    {
                        System.Windows.MessageBox.Show(Mensaje);
                    }
                    else
                    {
                        double NumRegistros = registros.Rows.Count;
                        // Page total is floor(rows / limit) + 1. For example, 499 rows at 250 per
                        // page gives 2, while exactly 500 gives 3, the last page being empty; 0
                        // rows gives 1.
                        lbDivPag.Content = Convert.ToString((Convert.ToInt16(Math.Floor(NumRegistros / Convert.ToDouble(LimitePagina)))) + 1);
                        // The second run appends the paging clause so only the current page is
                        // fetched.
                        registros = accesoDatos.RegistroConsultado(out Mensaje, TextoBusqueda + CondicionesPaginado);
                        if (Mensaje == "" && registros!=null)
                        {
                            bdAuxiliar = registros;
                            gridBD.ItemsSource = registros.DefaultView;
                        }
                        else
                        {
                            logger.Error("Problemas filtrando {0}, filtros {1}, campos {2}", TextoBusqueda, "", "");
                            MessageBox.Show("No se puede cargar la lista, revise las configuraciones. ");
                        }
                    }
                }
            }
        }

        private void btnBuscarElemento_Click(object sender, RoutedEventArgs e)
        {
            LlenarListado(txtBuscarElemento.Text);
            // If the current page now exceeds the total, rewriting txtNumPag pulls it back; that
            // fires txtNumPag_TextChanged, which reloads again.
            if (Pagina != "" && Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString()))
            {
                txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));
            }
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // Waits for the configuration popup to close, then reloads with empty text, which
            // returns to the table list.
            ucPopups.ucConfiguracionListados conf = new ucPopups.ucConfiguracionListados("Articulos");
            await MaterialDesignThemes.Wpf.DialogHost.Show(conf, "RootDialog");
            LlenarListado();
        }

        private void btnEditarFormatoImpresion_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Imprimir(object sender, RoutedEventArgs e)
        {

        }

        private void gridListadoBD_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Rebuilt on every selection change, sized to the number of selected items.
            ElementosSeleccionados = new String[gridBD.SelectedItems.Count, 4];
            int indiceTabla=-1;
            // Finds the first column whose name contains table_name (case-sensitive), as in the
            // default INFORMATION_SCHEMA listing.
            for (int cnt=0;cnt< bdAuxiliar.Columns.Count;cnt++)
            {
                if (bdAuxiliar.Columns[cnt].ColumnName.Contains("table_name"))
                {
                    indiceTabla = cnt;
                    break;
                }
            }
            hayPrecio = indiceTabla == -1 ? false : true;
            for (int cnt = 0; cnt < gridBD.SelectedItems.Count; cnt++)
            {
                DataRowView drv = (DataRowView)gridBD.SelectedItems[cnt];
                String ID = Convert.ToString(drv.Row.ItemArray[0]);
                // Rows with fewer columns leave Codigo and Nombre empty.
                String Codigo = drv.Row.ItemArray.Length > 1 ? Convert.ToString(drv.Row.ItemArray[1]) : "";
                String Nombre = drv.Row.ItemArray.Length > 2 ? Convert.ToString(drv.Row.ItemArray[2]) : "";
                // Without a table_name column, the first cell is used as the table name.
                String NombreTabla = Convert.ToString(drv.Row.ItemArray[hayPrecio?indiceTabla:0]);
                ElementosSeleccionados[cnt, 0] = ID;
                ElementosSeleccionados[cnt, 1] = Codigo;
                ElementosSeleccionados[cnt, 2] = Nombre;
                ElementosSeleccionados[cnt, 3] = NombreTabla;
                // Uses the third cell, which in the default listing is TABLE_NAME. The constant
                // Fila column satisfies the ORDER BY rule. Each pass overwrites the statement, so
                // only the last selected item's statement is kept.
                InstruccionTablaSeleccionada = "SELECT 0 Fila,* FROM " + Nombre.Replace("E0001","[Tabla]") + " ORDER BY Fila DESC";
            }
        }

        private void txtFormatoImpresion_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void cmbModoImpresion_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void cmbCantidadEtiquetas_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// GotFocus bubbles, so the settings are reloaded whenever this control or any child gains
        /// focus.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            Configuraciones();
        }

        private void cmbLimitePag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (inicio)
            {
                // Expects ComboBoxItem entries whose Content is a numeric page size.
                ComboBoxItem seleccionado = (ComboBoxItem)(cmbLimitePag.SelectedItem);
                LimitePagina = seleccionado.Content.ToString();
                LlenarListado(txtBuscarElemento.Text);
                if (Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString()))
                {
                    txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));
                }
            }
        }

        private void txtNumPag_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (inicio)
            {
                // Non-empty text that is not a positive short is ignored and the previous page is
                // kept. Empty text is stored but does not trigger a reload.
                if (txtNumPag.Text != "" && (!short.TryParse(txtNumPag.Text, out short numPag) || numPag < 1))
                    return;
                Pagina = txtNumPag.Text;
                if (Pagina != "")
                    LlenarListado(txtBuscarElemento.Text);
                // Writing the total back re-enters this handler, which then loads that last page.
                if (Pagina != "" && Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString()))
                {
                    txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));
                }
            }
        }

        private void btn_Sig_Click(object sender, RoutedEventArgs e)
        {
            // Next and previous only edit txtNumPag; its TextChanged handler reloads.
            if (Convert.ToInt16(Pagina) < Convert.ToInt16(lbDivPag.Content.ToString()))
            {
                txtNumPag.Text = Convert.ToString(Convert.ToInt16(Pagina) + 1);

            }
        }

        private void btn_Ret_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToInt16(Pagina) > 1)
            {
                txtNumPag.Text = Convert.ToString(Convert.ToInt16(Pagina) - 1);
            }
        }

        private void btn_Ultima_Pag_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to the page total computed by the last load.
            txtNumPag.Text = lbDivPag.Content.ToString();
        }

        private void btn_Primer_Pag_Click(object sender, RoutedEventArgs e)
        {
            txtNumPag.Text = "1";
        }

        private void gridBD_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Runs the statement prepared by the last selection and shows it in the search box.
            // With nothing selected yet, empty text reloads the table list.
            txtBuscarElemento.Text = InstruccionTablaSeleccionada;
            LlenarListado(InstruccionTablaSeleccionada ?? "");

        }
    }
}
