/*
 * Loads and saves the ConsultaFacturacion setting for each billing listing chosen in the combo
 * box, using the selected item's caption as the reference key. Choosing a listing reads its stored
 * query into the text box, and Guardar writes the trimmed text back under that same reference.
 */
using DrasaLor.clsSelvenix;
using PelviVan.controllers;
using System.Windows;
using System.Windows.Controls;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Consulta de cada listado de la facturacion externa (ConsultaFacturacion, con el listado como referencia).
    /// </summary>
    public partial class ucConfigurarBusquedasFacturacion : UserControl
    {
        clsConfiguracion Configuracion = new clsConfiguracion();
        /// <summary>
        /// Assumes a ComboBoxItem is selected; the constructor makes sure of this by selecting
        /// index 0.
        /// </summary>
        string Listado => ((ComboBoxItem)cmbListado.SelectedItem).Content.ToString();

        public ucConfigurarBusquedasFacturacion()
        {
            InitializeComponent();
            cmbListado.SelectedIndex = 0;
        }

        private void cmbListado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtConsulta.Text = Configuracion.obtenerConfiguracionNoBoleana("ConsultaFacturacion", Listado);
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            clsAccesoDatos ad = new clsAccesoDatos();
            ad.GuardarenUsuarioyReferenciaConfiguraciones("ConsultaFacturacion", txtConsulta.Text.Trim(), "", "", Listado);
        }
    }
}
