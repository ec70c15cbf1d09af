/*
 * Lets the user find a document by folio, open its line breakdown, and print article labels for
 * the lines they check. A folio search fills GridDocumento through the DescargarTabla web service.
 * Picking a row downloads that document's breakdown and series, which are kept in TablaDesglose
 * and DesgloseSeries. Checking rows and opening the series grid builds TablaSeries from
 * DesgloseSeries. Quantity edits there are written back to DesgloseSeries and then re-total the
 * breakdown. The print button walks the checked breakdown rows and sends either one label job per
 * series or one job per line. valorCombo and filtroDocumento come from the document type combo and
 * shape the table names and columns of every query.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PelviVan.controllers;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucImprimirEtiquetasDocumento.xaml
    /// </summary>
    public partial class ucImprimirEtiquetasDocumento : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Sends every label job for this popup.
        /// </summary>
        clsImprimirEtiqueta Imprimir = new clsImprimirEtiqueta();
        models.ConfiguracionModel Configuracion;
        /// <summary>
        /// Series rows for the checked breakdown lines, as shown and edited in GridSeries. The
        /// print pass uses it to decide whether a line prints per series. It is emptied when a
        /// document is picked and rebuilt by llenarSeries.
        /// </summary>
        private DataTable TablaSeries = new DataTable();
        /// <summary>
        /// Read from configuration for the chosen document type and placed right after C.Folio in
        /// the column list. When not empty it must therefore start with a comma for the list to
        /// stay valid.
        /// </summary>
        private string filtroDocumento;
        /// <summary>
        /// Selected document type text, appended to the table prefixes documento, desglose and
        /// series.
        /// </summary>
        private string valorCombo;
        /// <summary>
        /// When "1", every line and series quantity is forced to 1 on loading, so each series
        /// yields one label.
        /// </summary>
        string CantidadEtiquetas;
        string Impresora;
        /// <summary>
        /// Every series row downloaded for the selected document, or null when it has none; edited
        /// series quantities are written back here.
        /// </summary>
        DataTable DesgloseSeries;
        /// <summary>
        /// Same table that GridDesglose is bound to; CambioCantidad rewrites its Cantidad column
        /// from series totals.
        /// </summary>
        DataTable TablaDesglose;

        /// <summary>
        /// NombreImpresora is the printer that every label goes to, and Cantidad selects the
        /// quantity mode kept in CantidadEtiquetas.
        /// </summary>
        public ucImprimirEtiquetasDocumento(string NombreImpresora,string Cantidad)
        {
            Configuracion = new models.ConfiguracionModel();
            InitializeComponent();
            Impresora = NombreImpresora;
            CantidadEtiquetas = Cantidad;
            txtBuscarElemento.Focus();
        }

        /// <summary>
        /// Prints labels for every checked row of GridDesglose, reading cells by position: 1 code,
        /// 3 description, 4 price, 5 quantity, 6 barcode. A row whose code appears in TablaSeries
        /// prints one job per matching series row. Each such job uses the series code plus "Serie"
        /// as the barcode and the series quantity. Any other row prints once with its own barcode
        /// and quantity. Quantities are rounded down with Math.Floor, so 2.75 becomes "2", and a
        /// job is sent only when the result is above 0.
        /// </summary>
        private void Button_PrintCrew_Click(object sender, RoutedEventArgs e)
        {

            GridSeries.Visibility = Visibility.Visible;
            DataTable TablaTemporal = new DataTable();
            TablaTemporal.Columns.Add("Codigo");
            TablaTemporal.Columns.Add("CodigoBarras");
            TablaTemporal.Columns.Add("Descripcion");
            TablaTemporal.Columns.Add("Precio");
            TablaTemporal.Columns.Add("Cantidad");
            string Codigo = "";
            string Descripcion = "";
            string Precio = "";
            string Cantidad = "";
            string CodigoBarras = "";
            DataTable Tabla = new DataTable();
            Tabla = ((DataView)(GridDesglose.ItemsSource)).ToTable();
            int z = 0;
            // The column shown first holds the row checkboxes.
            DataGridColumn column = (from c in GridDesglose.Columns.OfType<DataGridColumn>() where c.DisplayIndex == 0 select c).FirstOrDefault();
            foreach (var item in GridDesglose.Items)
            {
                // Rows whose first cell has no CheckBox content are skipped.
                var c = column.GetCellContent(item) as CheckBox;
                if (c != null && c.IsChecked == true)
                {
                    DataGridRow dgr = (DataGridRow)GridDesglose.ItemContainerGenerator.ContainerFromItem(item);
                    // Series mode applies when TablaSeries holds at least one row with this
                    // article code.
                    if (TablaSeries.Rows.Cast<DataRow>().Any(r => r["CodigoArticulo"].ToString() == ((TextBlock)GridDesglose.Columns[1].GetCellContent(dgr)).Text))
                    {
                        Codigo = ((TextBlock)GridDesglose.Columns[1].GetCellContent(dgr)).Text;
                        // Every series row with this code is printed, not only the first one.
                        for (int i = 0; i < TablaSeries.Rows.Count; i++)
                        {
                            if (Codigo == TablaSeries.Rows[i]["CodigoArticulo"].ToString())
                            {
                                CodigoBarras = TablaSeries.Rows[i]["CodigoSerie"].ToString();
                                Precio = ((TextBlock)GridDesglose.Columns[4].GetCellContent(dgr)).Text;
                                Cantidad = TablaSeries.Rows[i]["Cantidad"].ToString();
                                decimal cant = Convert.ToDecimal(Cantidad);
                                Cantidad = Convert.ToString(Math.Floor(cant));
                                Descripcion = ((TextBlock)GridDesglose.Columns[3].GetCellContent(dgr)).Text;
                                // The series code gets this fixed suffix before it is used as the
                                // barcode.
                                CodigoBarras += "Serie";
                                // Series with a quantity of zero or less print nothing.
                                if (Convert.ToInt16(Cantidad) > 0)
                                    Imprimir.ImprimirEtiquetaArticulos(Codigo, CodigoBarras, Descripcion, Precio, Cantidad, Impresora, ucMDI.ucListadoArticulos.obtenerFormatoImpresion(), ucMDI.ucListadoArticulos.obtenerModoImpresion());
                            }
                        }
                    }
                    else
                    {
                        Codigo = ((TextBlock)GridDesglose.Columns[1].GetCellContent(dgr)).Text;
                        Descripcion = ((TextBlock)GridDesglose.Columns[3].GetCellContent(dgr)).Text;
                        Precio = ((TextBlock)GridDesglose.Columns[4].GetCellContent(dgr)).Text;
                        Cantidad = ((TextBlock)GridDesglose.Columns[5].GetCellContent(dgr)).Text;
                        decimal cant = Convert.ToDecimal(Cantidad);
                        Cantidad = Convert.ToString(Math.Floor(cant));
                        CodigoBarras = ((TextBlock)GridDesglose.Columns[6].GetCellContent(dgr)).Text;
                        if (Convert.ToInt16(Cantidad) > 0)
                            Imprimir.ImprimirEtiquetaArticulos(Codigo, CodigoBarras, Descripcion, Precio, Cantidad, Impresora, ucMDI.ucListadoArticulos.obtenerFormatoImpresion(), ucMDI.ucListadoArticulos.obtenerModoImpresion());
                    }
                }
                z++;
            }
        }

        

        private void btnBuscarDocumento_Click(object sender, RoutedEventArgs e)
        {
            buscarDocumento();
        }

        /// <summary>
        /// Looks up documents whose folio contains the search text and binds the result to
        /// GridDocumento. It first hides the breakdown and series grids and disables printing until
        /// a document is picked again. Single quotes in the text are doubled before going into the
        /// LIKE pattern, so O'Neil becomes O''Neil. Any exception is caught, and GridDocumento then
        /// keeps its previous source.
        /// </summary>
        private void buscarDocumento()
        {
            GridDesglose.Visibility = Visibility.Hidden;
            GridSeries.Visibility = Visibility.Hidden;
            GridDocumento.Visibility = Visibility.Visible;
            btnAceptar.IsEnabled = false;
            btnSeries.Visibility = Visibility.Collapsed;
            DrasaLor.clsSelvenix.clsAccesoDatos AccesoDatos = new DrasaLor.clsSelvenix.clsAccesoDatos();
            string ComprobarConexion = "";
            string Datos = "";

            string documentos;
            string where;
            string column;

            // Joins the document table with its billing client, that client's address for the
            // billing branch, and the equipment. [Tabla] stays literal in the text sent.
            documentos = "documento" + valorCombo + " C " +
            "LEFT JOIN [Tabla]clientes P ON P.Codigo = C.ReceptorFacturacion " +
            "LEFT JOIN [Tabla]clientesdireccion  O ON O.Codigocliente = P.Codigo  AND C.SucursalFacturacion = O.Sucursal " +
            "LEFT JOIN [Tabla]equipos E ON E.Codigo = C.CodigoEquipo";

            where = "C.Folio LIKE '%" + txtBuscarElemento.Text.Replace("'", "''") + "%'";

            // Total is formatted with two decimals in the es-MX culture.
            column = "C.Folio" + filtroDocumento + ", FORMAT(C.Total,'F2','es-MX') AS Total, C.Estado";

            try
            {

                // The session server name picks which of the two web service clients is called;
                // both take the same arguments.
                if (App.SessionNombreServidor == "opravymx")
                {
                    var llamarWS = new wsopravy.selvenix();
                    Datos = llamarWS.DescargarTabla(App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, documentos, where, column, "wpf");
                }
                else
                {
                    var llamarWS = new wsopravypro.selvenix();
                    Datos = llamarWS.DescargarTabla(App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, documentos, where, column, "wpf");
                }

                DataSet ds = new DataSet();

                // The reply is base64 of UTF-8 XML. It is decoded and read into a DataSet whose
                // first table holds the found documents.
                var resultado = System.Convert.FromBase64String(Datos);
                var xml = System.Text.Encoding.GetEncoding("utf-8").GetString(resultado);
                ds.ReadXml(new System.Xml.XmlTextReader(new System.IO.StringReader(xml)));
                GridDocumento.ItemsSource = ds.Tables[0].DefaultView;
            }
            catch (Exception ex)
            {
                ComprobarConexion = "Error al buscar el documento" + ex;
            }



        }

        /// <summary>
        /// Stores the chosen type and its configured extra columns, then repeats the search only
        /// when there is search text. txtBuscarElemento is null-checked so the handler does nothing
        /// while that field is not yet set.
        /// </summary>
        private void cmbTipoDocumento_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = (ComboBoxItem)cmbTipoDocumento.SelectedItem;
            string value = item.Content.ToString();
            valorCombo = value;
            this.filtroDocumento = Configuracion.obtenerConfiguracionNoBoleana("Campos", value, "");
            if (txtBuscarElemento != null && txtBuscarElemento.Text != "")
                buscarDocumento();
        }

        /// <summary>
        /// Loads the picked folio's active breakdown lines and its series with two service calls,
        /// both filtered by the same folio. Both XML replies are read into one DataSet: table 0 is
        /// the breakdown, and table 1, when present, holds the series. On success the view switches
        /// from the document list to the breakdown and printing is enabled.
        /// </summary>
        private void GridDocumento_Selected(object sender, RoutedEventArgs e)
        {
            if (GridDocumento.SelectedItem != null)
            {
                DataRowView drv = (DataRowView)GridDocumento.SelectedItems[0];
                DrasaLor.clsSelvenix.clsAccesoDatos Datos = new DrasaLor.clsSelvenix.clsAccesoDatos();
                string ComprobarConexion = "";

                string desglose;
                string where;
                string where2;
                string column;
                string column2;
                string desgloseserie;
                DataSet ds = new DataSet();
                // Lines are joined to the articles table to get their barcode and description.
                desglose = "desglose" + valorCombo + " AS des, [Tabla]articulos as art";
                where = "des.FolioDocumento = '" + drv["Folio"].ToString().Replace("'", "''") + "' AND des.Estado = 'Activo' AND art.Codigo = des.CodigoArticulo";
                column = "des.CodigoArticulo AS Codigo, des.NumeroArticulo AS 'NumeroArticulo',art.CodigoBarras AS 'CodigoBarras', art.Descripcion AS 'Descripcion', des.Cantidad AS Cantidad, des.ValorUnitario AS Precio,des.subImporte AS 'Sub-Importe', des.Importe AS Importe";
                desgloseserie = "series" + valorCombo;
                where2 = "FolioDocumento = '" + drv["Folio"].ToString().Replace("'", "''") + "'";
                column2 = "CodigoArticulo, NumeroArticulo, CodigoSerie, Cantidad";

                try
                {
                string Datos1;
                string Datos2;
               

                if (App.SessionNombreServidor == "opravymx")
                    {
                    var llamarWS = new wsopravy.selvenix();
                    Datos1 = llamarWS.DescargarTabla(App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, desglose, where, column, "wpf");
                    Datos2 = llamarWS.DescargarTabla(App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, desgloseserie, where2, column2, "wpf");
                    }
                else{
                    var llamarWS = new wsopravypro.selvenix();
                    Datos1 = llamarWS.DescargarTabla(App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, desglose, where, column, "wpf");
                    Datos2 = llamarWS.DescargarTabla(App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, desgloseserie, where2, column2, "wpf");
                }

                    var resultado = System.Convert.FromBase64String(Datos1);
                    var resultado2 = System.Convert.FromBase64String(Datos2);
                    var xmlDesglose = System.Text.Encoding.GetEncoding("utf-8").GetString(resultado);
                    var xmlSeries = System.Text.Encoding.GetEncoding("utf-8").GetString(resultado2);

                    ds.ReadXml(new System.Xml.XmlTextReader(new System.IO.StringReader(xmlDesglose)));
                    ds.ReadXml(new System.Xml.XmlTextReader(new System.IO.StringReader(xmlSeries)));

                    // Only Cantidad and NumeroArticulo stay editable in the breakdown grid.
                    ds.Tables[0].Columns["Codigo"].ReadOnly = true;
                    ds.Tables[0].Columns["CodigoBarras"].ReadOnly = true;
                    ds.Tables[0].Columns["Descripcion"].ReadOnly = true;
                    ds.Tables[0].Columns["Precio"].ReadOnly = true;
                    ds.Tables[0].Columns["Sub-Importe"].ReadOnly = true;
                    ds.Tables[0].Columns["Importe"].ReadOnly = true;

                    // In single-label mode every line starts at quantity 1.
                    if (CantidadEtiquetas == "1")
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            ds.Tables[0].Rows[i]["Cantidad"] = "1";
                        }
                    }

                    // Series chosen for an earlier document are discarded.
                    TablaSeries = new DataTable();
                    if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
                    {
                        DesgloseSeries = ds.Tables[1];
                        // In single-label mode every series counts as one label. Each line then
                        // takes the number of series rows with the same code and article number,
                        // so a line with 3 matching series goes from 1 to 3. Lines with no
                        // matching series keep 1.
                        if (CantidadEtiquetas == "1")
                        {
                            for (int i = 0; i < DesgloseSeries.Rows.Count; i++)
                            {
                                DesgloseSeries.Rows[i]["Cantidad"] = "1";
                            }
                            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                            {
                                decimal cant;
                                cant = 0;

                                for (int z = 0; z < DesgloseSeries.Rows.Count; z++)
                                {
                                    if (ds.Tables[0].Rows[i]["Codigo"].ToString() == DesgloseSeries.Rows[z]["CodigoArticulo"].ToString() && ds.Tables[0].Rows[i]["NumeroArticulo"].ToString() == DesgloseSeries.Rows[z]["NumeroArticulo"].ToString())
                                    {
                                        cant += Convert.ToInt32(DesgloseSeries.Rows[z]["Cantidad"].ToString());
                                    }
                                }
                                if (cant != 0)
                                    ds.Tables[0].Rows[i]["Cantidad"] = Convert.ToString(cant);
                            }
                        }
                        // The series button is only offered when the document has series rows.
                        btnSeries.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btnSeries.Visibility = Visibility.Collapsed;
                        DesgloseSeries = null;
                    }

                    // GridDesglose and TablaDesglose share the same table, so changes made by
                    // CambioCantidad appear in the grid.
                    GridDesglose.ItemsSource = ds.Tables[0].DefaultView;
                    TablaDesglose = ds.Tables[0];
                }
                catch (Exception ex)
                {
                    // On failure the view stays on the document list and printing stays disabled.
                    MessageBox.Show("Error al cargar el desglose del documento: " + ex.Message);
                    return;
                    
                }


                btnAceptar.IsEnabled = true;
                GridDesglose.Visibility = Visibility.Visible;
                GridDocumento.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Copies the header checkbox state to every row checkbox, then rebuilds the series list
        /// for the new selection. Each item is scrolled into view after a layout pass so that its
        /// row exists and GetCellContent can return its CheckBox. Rows that still have none are
        /// skipped.
        /// </summary>
        private void CheckUnCheckAll(object sender, RoutedEventArgs e)
        {
            CheckBox headerCheckBox = sender as CheckBox;
            // El id 0 de la columna es el id con el que se va a identificar el checkbox del encabezado.

            DataGridColumn column = (from c in GridDesglose.Columns.OfType<DataGridColumn>() where c.DisplayIndex == 0 select c).FirstOrDefault();

            if (headerCheckBox != null && column != null && GridDesglose?.Items != null)
            {
                // Obtiene los items relacionados con el id 0 de la columna, osea el id de los checboxcolumn.
                foreach (var item in GridDesglose.Items)
                {
                    GridDesglose.UpdateLayout();
                    GridDesglose.ScrollIntoView(item);


                    var checkbox = column.GetCellContent(item) as CheckBox;
                    if (checkbox == null) continue;
                    checkbox.IsChecked = headerCheckBox.IsChecked;
                }
                llenarSeries();
            }
        }

        /// <summary>
        /// Toggles the CheckBox in the clicked cell with a single click and marks the event handled
        /// so the grid does not also process it; a null state becomes checked. It then selects and
        /// focuses the clicked row. An item not found in Items (index -1) selects the last row
        /// instead.
        /// </summary>
        private void cell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            CheckBox c = FindVisualChild<CheckBox>(cell);
            if (c != null)
            {
                if (c.IsChecked != null && c.IsChecked.Value)
                {
                    c.IsChecked = false;
                }
                else
                {
                    c.IsChecked = true;
                }
                e.Handled = true;
            }

            var dependencyObject = cell.DataContext;
            var index = GridDesglose.Items.IndexOf(cell.DataContext);

            if (index == -1)
                index = GridDesglose.Items.Count - 1;

            GridDesglose.SelectedIndex = index;
            cell.Focus();

        }
        /// <summary>
        /// Depth-first search of the visual tree for the first descendant of type T. Each child is
        /// tested before its own descendants, and null is returned when none matches.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject obj)
            where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                    return (T)child;
                else
                {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Toggles the series grid. Hiding it first copies the grid's current rows into TablaSeries
        /// so they are used when printing. Showing it rebuilds the list from the checked rows and
        /// DesgloseSeries, so quantity edits survive only because CellEditEnding already wrote them
        /// there.
        /// </summary>
        private void Series_Click(object sender, RoutedEventArgs e)
        {
            if (GridSeries.Visibility == Visibility.Visible)
            {
                TablaSeries = ((DataView)(GridSeries.ItemsSource)).ToTable();
                GridSeries.Visibility = Visibility.Hidden;
            }
            else
            {
                GridSeries.Visibility = Visibility.Visible;
                llenarSeries();
            }



        }

        /// <summary>
        /// Builds the series table for every checked breakdown row by matching DesgloseSeries on
        /// both article code and article number. The result is bound to GridSeries and stored as
        /// TablaSeries. Rows without a generated container are skipped. With no series downloaded,
        /// or no row checked, the table is empty but keeps its columns.
        /// </summary>
        private void llenarSeries()
        {
            DataTable Tabla = new DataTable();

            Tabla.Columns.Add("CodigoArticulo");
            Tabla.Columns.Add("NumeroArticulo");
            Tabla.Columns.Add("CodigoSerie");
            Tabla.Columns.Add("Cantidad");
            DataGridColumn column = (from c in GridDesglose.Columns.OfType<DataGridColumn>() where c.DisplayIndex == 0 select c).FirstOrDefault();
            string Codigo = "";
            string NumeroArticulo = "";
            foreach (var item in GridDesglose.Items)
            {
                var c = column.GetCellContent(item) as CheckBox;

                DataGridRow dgr = (DataGridRow)GridDesglose.ItemContainerGenerator.ContainerFromItem(item);

                if (dgr == null)
                    continue;
                // Breakdown cell 1 is the article code and cell 2 the article number.
                Codigo = ((TextBlock)GridDesglose.Columns[1].GetCellContent(dgr)).Text;
                NumeroArticulo = ((TextBlock)GridDesglose.Columns[2].GetCellContent(dgr)).Text;
                
                if (Codigo != "" && c != null && c.IsChecked == true && DesgloseSeries != null)
                {
                    for(int i= 0; i< DesgloseSeries.Rows.Count;i++)
                    {
                        if (DesgloseSeries.Rows[i]["CodigoArticulo"].ToString() == Codigo && DesgloseSeries.Rows[i]["NumeroArticulo"].ToString() == NumeroArticulo)
                        {
                            DataRow Registro = Tabla.NewRow();
                            Registro["CodigoArticulo"] = DesgloseSeries.Rows[i]["CodigoArticulo"].ToString();
                            Registro["CodigoSerie"] = DesgloseSeries.Rows[i]["CodigoSerie"].ToString();
                            Registro["NumeroArticulo"] = DesgloseSeries.Rows[i]["NumeroArticulo"].ToString();
                            Registro["Cantidad"] = DesgloseSeries.Rows[i]["Cantidad"].ToString();
                            Tabla.Rows.Add(Registro);
                        }
                            
                    }
                }
            }
            // Only the series Cantidad stays editable.
            Tabla.Columns["CodigoArticulo"].ReadOnly = true;
            Tabla.Columns["CodigoSerie"].ReadOnly = true;
            Tabla.Columns["NumeroArticulo"].ReadOnly = true;

            GridSeries.ItemsSource = Tabla.DefaultView;
            TablaSeries = Tabla;
        }

        /// <summary>
        /// Handles edits in the series grid. An edit outside the first column must parse as a whole
        /// number, or the editor text is reset to the stored value and nothing changes. A valid
        /// number is stored in TablaSeries and copied to the first DesgloseSeries row with the same
        /// series code, and then the breakdown quantities are re-totalled. An edit in the first
        /// column rebuilds the series list instead.
        /// </summary>
        private void GridSeries_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            //Obtiene la fila en la que se encuentra.
            var row = e.Row.GetIndex();
            var col = e.Column.DisplayIndex;
            string Codigo = "";
            if (GridSeries.Visibility == Visibility.Visible && col != 0)
            {
                // The edit is not yet committed here, so the copy still holds the old value until
                // it is set below.
                TablaSeries = ((DataView)(GridSeries.ItemsSource)).ToTable();

                int CantidadValor;
                if (!int.TryParse(((TextBox)e.EditingElement).Text, out CantidadValor))
                {
                    ((TextBox)e.EditingElement).Text = TablaSeries.Rows[row][col].ToString();
                    return;
                }
                TablaSeries.Rows[row][col] = CantidadValor.ToString();
                for (int i = 0; i < DesgloseSeries.Rows.Count; i++)
                {
                    if (DesgloseSeries.Rows[i]["CodigoSerie"].ToString() == TablaSeries.Rows[row]["CodigoSerie"].ToString())
                    {
                        DesgloseSeries.Rows[i]["Cantidad"] = CantidadValor.ToString();
                        break;
                    }
                }
                CambioCantidad();
            }
            else if (col == 0)
            {
                llenarSeries();
            }
        }

        /// <summary>
        /// Sets each breakdown line's Cantidad to the sum of the TablaSeries quantities with the
        /// same article code, so series quantities 2 and 3 give 5. Matching is on code only, so
        /// lines sharing a code get the same total, and a line with no series in TablaSeries
        /// becomes 0. Rebinding the grid afterwards shows the new values.
        /// </summary>
        private void CambioCantidad()
        {
            string Codigo = "";
            decimal Cantidad;
            Cantidad = 0;

            for (int i = 0; i < TablaDesglose.Rows.Count; i++)
            {
                Cantidad = 0;
                Codigo = TablaDesglose.Rows[i]["Codigo"].ToString();
                for (int j = 0; j < TablaSeries.Rows.Count; j++)
                {
                    if (Codigo == TablaSeries.Rows[j]["CodigoArticulo"].ToString())
                    {
                        Cantidad += Convert.ToDecimal(TablaSeries.Rows[j]["Cantidad"].ToString());
                    }
                }
                TablaDesglose.Rows[i]["Cantidad"] = Cantidad.ToString();
            }
            GridDesglose.ItemsSource = TablaDesglose.DefaultView;

        }

    }
}
