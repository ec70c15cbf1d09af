using DrasaLor.clsSelvenix;
using System.Windows;
using System.Windows.Controls;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Tipo de timbrado y serie de facturas que usa clsTimbradoArcos al timbrar desde la facturacion externa.
    /// </summary>
    public partial class ucConfiguracionExterno : UserControl
    {
        clsAccesoDatos ad = new clsAccesoDatos();

        public ucConfiguracionExterno()
        {
            InitializeComponent();
            cmbTipoTimbrado.Text = ad.DatoConfiguracion("TipoTimbrado", "Timbrado");
            txtSerie.Text = ad.DatoConfiguracion("SerieFacturacion", "");
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            ad.GuardarenConfiguraciones("TipoTimbrado", cmbTipoTimbrado.Text);
            ad.GuardarenConfiguraciones("SerieFacturacion", txtSerie.Text.Trim());
        }
    }
}
