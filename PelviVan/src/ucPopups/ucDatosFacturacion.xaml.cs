/*
 * Shows the recipient data of one external billing document, identified by series, id and listing
 * name, and lets the user stamp it. The constructor queries the data once through clsTimbradoArcos
 * and binds it to the grid. Stamping passes the same three keys to Timbrar, and the dialog closes
 * only when no error comes back.
 */
using MaterialDesignThemes.Wpf;
using PelviVan.clsSelvenix;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Datos del receptor de un documento de la facturacion externa y su timbrado.
    /// </summary>
    public partial class ucDatosFacturacion : UserControl
    {
        clsTimbradoArcos TA = new clsTimbradoArcos();
        string Serie, IdDocumento, NombreListado;

        public ucDatosFacturacion(string Serie, string IdDocumento, string NombreListado)
        {
            InitializeComponent();
            this.Serie = Serie;
            this.IdDocumento = IdDocumento;
            this.NombreListado = NombreListado;

            string Error;
            txtTitulo.Text = NombreListado + " " + Serie + IdDocumento;
            DataTable Datos = TA.DatosFacturacion(out Error, Serie, IdDocumento, NombreListado);
            gridDatos.ItemsSource = Datos.DefaultView;
            if (Error != "")
                txtMensaje.Text = Error;
            else if (Datos.Rows.Count == 0)
                txtMensaje.Text = "No se encontro el documento " + Serie + IdDocumento + ".";
            // An empty error string means success. For example, a query with no error and zero
            // rows shows the not-found message and leaves stamping disabled.
            btnTimbrar.IsEnabled = Error == "" && Datos.Rows.Count > 0;
        }

        //Timbra y cierra; si hay error lo muestra y el dialogo sigue abierto
        private void btnTimbrar_Click(object sender, RoutedEventArgs e)
        {
            string Error;
            TA.Timbrar(out Error, Serie, IdDocumento, NombreListado);
            if (Error == "")
                DialogHost.CloseDialogCommand.Execute(null, this);
            else
                txtMensaje.Text = Error;
        }
    }
}
