/*
 * Popup that edits two text settings of a named listing, "Filtros" and "Campos", through
 * clsConfiguracion. The constructor loads both values into the text boxes for the listing name it
 * receives. Accepting writes the boxes back under the same keys and then closes the dialog. The
 * listing name is kept from construction so that the load and the save address the same settings.
 */
using Google.Apis.Drive.v3;
using PelviVan.controllers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucConfiguracionListados.xaml
    /// </summary>
    public partial class ucConfiguracionListados : UserControl
    {
        #region Variables
        //Clases
        clsConfiguracion Configuracion;
        private String _nombreListado;
        /// <summary>
        /// Static, so the values returned by the last save are shared by every instance of this
        /// popup and persist after it closes.
        /// </summary>
        static String _filtros;
        static String _campos;
        #endregion

        public ucConfiguracionListados(String nombreListado)
        {
            InitializeComponent();
            Configuracion = new clsConfiguracion();
            _nombreListado = nombreListado;
            obtenerConfiguracionesArticulo(nombreListado);
        }
        private void obtenerConfiguracionesArticulo(String nombreListado)
        {
            txtCamposParaFiltrar.Text = Configuracion.obtenerConfiguracionNoBoleana("Filtros", nombreListado, "");
            txtCamposParaMostrar.Text = Configuracion.obtenerConfiguracionNoBoleana("Campos", nombreListado, "");
        }
        /// <summary>
        /// Aceptar los cambios hechos en el UID
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            //Se guarda el dato '
            _filtros = Configuracion.actualizarConfiguracionNoBoleana(txtCamposParaFiltrar.Text, "Filtros", _nombreListado, "");
            _campos = Configuracion.actualizarConfiguracionNoBoleana(txtCamposParaMostrar.Text, "Campos", _nombreListado, "");

            // The Command is assigned inside Click so that this same click closes the dialog,
            // because ButtonBase raises Click before it runs its Command.
            btnAceptar.Command = MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand;
        }
    }
}
