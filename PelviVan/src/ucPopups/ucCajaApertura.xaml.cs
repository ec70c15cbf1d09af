/*
 * Opens the cash register. The constructor first checks for a register that is still open and, if
 * one is found, locks the form so a second one cannot be opened. contarEfectivo adds up the cash
 * counted by denomination into the opening balance and switches back from the count panel, while
 * hide_btns shows the count panel. Accepting creates the register, stores its folio in
 * App.SessionFolioCaja and closes the surrounding DialogHost.
 */
using DrasaLor.clsSelvenix;
using PelviVan.controllers;
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucCajaApertura.xaml
    /// </summary>
    public partial class ucCajaApertura : UserControl
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public ucCajaApertura()
        {
            InitializeComponent();
            // Una caja que no esta 'Cerrada' sigue abierta, y revisarCaja la deja en
            // App.SessionFolioCaja: no se abre otra.
            string Error;
            Helper.revisarCaja(out Error);
            // Only an empty Error disables the form. Any non-empty Error leaves btnAceptar
            // enabled, and txtMensaje is not changed.
            if (Error == "")
            {
                txtMensaje.Text = "La caja " + App.SessionFolioCaja + " ya esta abierta.";
                btnAceptar.IsEnabled = false;
            }
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                clsCorteCaja CorteCaja = new clsCorteCaja();
                // Agregar regresa el folio de la caja nueva ("TMP" + consecutivo en WPF).
                App.SessionFolioCaja = CorteCaja.Agregar(Helper.stringToDouble(txtSaldoInicial.Text), Helper.stringToDouble(txtCajaChica.Text), App.SessionCurrentUser);
                logger.Info("Caja abierta Folio {0}", App.SessionFolioCaja);
                // Closing runs only after a successful Agregar. On an exception the dialog stays
                // open and the message is shown in txtMensaje, so the user can retry.
                DialogHost.CloseDialogCommand.Execute(null, this);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error abriendo la caja");
                txtMensaje.Text = ex.Message;
            }
        }

        /// <summary>
        /// Suma el efectivo contado por denominacion y lo deja como saldo inicial.
        /// </summary>
        private void contarEfectivo(object sender, RoutedEventArgs e)
        {
            // Each count is multiplied by its face value, and txtcen50 counts halves. For example,
            // 2 in txt500, 3 in txt20 and 4 in txtcen50 give 1000 + 60 + 2 = 1062.
            double total = Helper.stringToDouble(txt1000.Text) * 1000 + Helper.stringToDouble(txt500.Text) * 500
                         + Helper.stringToDouble(txt200.Text) * 200 + Helper.stringToDouble(txt100.Text) * 100
                         + Helper.stringToDouble(txt50.Text) * 50 + Helper.stringToDouble(txt20.Text) * 20
                         + Helper.stringToDouble(txt10.Text) * 10 + Helper.stringToDouble(txt5.Text) * 5
                         + Helper.stringToDouble(txt2.Text) * 2 + Helper.stringToDouble(txt1.Text)
                         + Helper.stringToDouble(txtcen50.Text) * 0.5;

            txtSaldoInicial.Text = total.ToString();

            // Here the buttons and the opening panel come back and the count panel is collapsed,
            // which undoes hide_btns.
            btnAceptar.Visibility = Visibility.Visible;
            btnCancelar.Visibility = Visibility.Visible;
            PnlTabulador.Visibility = Visibility.Collapsed;
            PnlApertura.Visibility = Visibility.Visible;
        }

        private void hide_btns(object sender, RoutedEventArgs e)
        {
            btnAceptar.Visibility = Visibility.Hidden;
            btnCancelar.Visibility = Visibility.Hidden;
            PnlApertura.Visibility = Visibility.Collapsed;
            PnlTabulador.Visibility = Visibility.Visible;
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            txt.SelectAll();
        }

        private void txt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement uiElement = e.OriginalSource as UIElement;
            if (e.Key == Key.Return)
            {
                // Enter pasa al siguiente campo, como Tab.
                e.Handled = true;
                uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }
}
