/*
 * Runs the cash-register closing popup. It loads the open register named by App.SessionFolioCaja,
 * works out the expected amount per payment method, lets the user count cash by denomination and
 * enter counted amounts, then saves the close. The constructor calls traerPagos, which fills the
 * Registrado boxes and the shared Gastos and totalContado fields. btnAceptar_Click runs traerPagos
 * again just before saving, so the saved figures reflect the data after a sync. contarEfectivo and
 * hide_btns switch between the denomination panel and the closing panel, and a successful save
 * prints the close, uploads and syncs data, and clears App.SessionFolioCaja.
 */
using DrasaLor.clsSelvenix;
using PelviVan.models;
using System;
using System.Data;
using System.Data.SqlClient;
using PelviVan.clsSelvenix;
using PelviVan.controllers;
using MaterialDesignThemes.Wpf;
using PelviVan.ucPopups;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucCajaCierre.xaml
    /// </summary>
    public partial class ucCajaCierre : UserControl
    {
        public ucCajaCierre()
        {
            InitializeComponent();
            // The three helpers must exist before traerPagos runs, since it reads through
            // CorteCaja and ad.
            Catalogos = new clsCatalogos();
            CorteCaja = new DrasaLor.clsSelvenix.clsCorteCaja();
            ad = new DrasaLor.clsSelvenix.clsAccesoDatos();
            // traerPagos is async void, so the constructor does not wait for it when it first has
            // to show the opening popup.
            traerPagos();
        }
        #region Variables publicas
        /// <summary>
        /// Source of the per-method amounts (DatosFormaPago) and of the save itself (Modificar).
        /// </summary>
        clsCorteCaja CorteCaja;
        DrasaLor.clsSelvenix.clsCatalogos Catalogos;
        /// <summary>
        /// Runs the raw statements here: the expense sum, and the FolioTMP reset after a successful
        /// close.
        /// </summary>
        DrasaLor.clsSelvenix.clsAccesoDatos ad;
        string Valor0 = "";
        string Valor = "";
        DrasaLor.clsSelvenix.clsArticulos Art = new clsArticulos();
        /// <summary>
        /// Expense total for the current folio. traerPagos sets it and btnAceptar_Click saves it as
        /// GastosEfectuados. It falls back to 0 when the sum cannot be converted.
        /// </summary>
        double Gastos;
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Reads the register row (Estado, SaldoInicial, CajaChica) for a folio.
        /// </summary>
        CorteCajaModel model = new CorteCajaModel();
        /// <summary>
        /// Copy count handed to the text-mode print of the close.
        /// </summary>
        private static string _NumeroCopias = "1";
        /// <summary>
        /// Sum of the seven counted boxes as of the last traerPagos run that found payment rows. It
        /// is sent to Modificar as the counted total.
        /// </summary>
        double totalContado = 0;
        #endregion
        /// <summary>
        /// Reloads the expected per-method totals for the current folio. It stops early, leaving
        /// every box untouched, when the register cannot be read or its Estado is Cerrada. The
        /// method only awaits when no folio is open; otherwise it runs to its end synchronously
        /// inside the caller.
        /// </summary>
        private async void traerPagos()
        {
            if (App.SessionFolioCaja == "")
            {
                // Execution resumes after the opening popup closes, and everything below reads
                // App.SessionFolioCaja as it stands at that point.
                ucCajaApertura Caja = new ucCajaApertura();
                await DialogHost.Show(Caja, "RootDialog");
            }
            double efectivo = 0;double transferencia = 0;double targetaCredito = 0;double targetaDebito = 0;double vales = 0;double chequeNominativo = 0;double MonederoElectronico = 0;
            // Reset on every call, so a run that finds no payment rows leaves 0 rather than a
            // stale count.
            totalContado = 0;

            DataTable drDatosCorte = model.obtenerCaja(App.SessionFolioCaja);
            if (drDatosCorte == null) {logger.Error("Error obteniendo la caja, regresa vacia Folio {0}", App.SessionFolioCaja); return; }
            // The empty catch means a missing first row or Estado column is not treated as a
            // closed register, and loading carries on.
            try
            {
                if (drDatosCorte.Rows[0]["Estado"].ToString() == "Cerrada")
                {
                    logger.Error("La caja que intentas cerrar ya esta cerrada Folio {0}", App.SessionFolioCaja);
                    return;                   
                }
            }
            catch
            {
            }
            //Obtiene el total de gastos que le realiza a la caja que se hizo 
            string GastosSrt = ad.DatoTablas("SELECT SUM(AbonoTotal) AS Gastos FROM [Tabla]Pagos WHERE FolioCaja = '" + (App.SessionFolioCaja ?? "").Replace("'", "''") + "' AND Estado <> 'Cancelado'", "");
            // If the returned text cannot be converted, Gastos becomes 0 and txtGastos keeps its
            // previous text.
            try
            {
                Gastos = Convert.ToDouble(GastosSrt);
                txtGastos.Text = Gastos.ToString();
            }
            catch
            {
                Gastos = 0;
            }
            // SaldoInicial and CajaChica each default to 0 when the row or the value cannot be
            // read or converted.
            double saldoInicial = 0;
            try
            {
                saldoInicial = Convert.ToDouble(drDatosCorte.Rows[0]["SaldoInicial"].ToString());
            }
            catch
            {
            }
            double CajaChica = 0;
            try
            {
                CajaChica = Convert.ToDouble(drDatosCorte.Rows[0]["CajaChica"].ToString());
            }
            catch
            {
            }
            //Obtiene los montos de cada caja basados en las cajas que se abrieron
            DataTable drDatosMontos = CorteCaja.DatosFormaPago(App.SessionFolioCaja, App.SessionCodigoEmpresa);
            // With no payment rows nothing is displayed. The Registrado boxes keep their previous
            // text and totalContado stays 0.
            if (drDatosMontos.Rows.Count > 0)
            {
                // The cash figure is adjusted once for the whole shift, and column "01" of every
                // row is added to it below. Example: 1500 in that column, Gastos 200, SaldoInicial
                // 500, CajaChica 100 gives 1500 - 200 + 500 + 100 = 1900.
                efectivo = - Gastos + saldoInicial + CajaChica;
                // Every method adds up the named column across every returned row.
                for (int i = 0; i < drDatosMontos.Rows.Count; i++)
                {
                    efectivo += Convert.ToDouble(drDatosMontos.Rows[i]["01"].ToString());
                    targetaDebito += Convert.ToDouble(drDatosMontos.Rows[i]["28"]);
                    vales += Convert.ToDouble(drDatosMontos.Rows[i]["08"]);
                    chequeNominativo += Convert.ToDouble(drDatosMontos.Rows[i]["02"]);
                    transferencia += Convert.ToDouble(drDatosMontos.Rows[i]["03"]);
                    targetaCredito += Convert.ToDouble(drDatosMontos.Rows[i]["04"]);
                    MonederoElectronico += Convert.ToDouble(drDatosMontos.Rows[i]["05"]);
                }

                // Sums the counted boxes, not the expected amounts just computed.
                totalContado = controllers.Helper.stringToDouble(txtEfectivo.Text) + controllers.Helper.stringToDouble(txtTarjetaCredito.Text) + controllers.Helper.stringToDouble(txtVale.Text) + controllers.Helper.stringToDouble(txtCheque.Text) + controllers.Helper.stringToDouble(txtTransferencia.Text) + controllers.Helper.stringToDouble(txtTarjetaDebito.Text) + controllers.Helper.stringToDouble(txtMonederoElectronico.Text);
                // The expected amounts go into the Registrado boxes as text.
                // obtenerTotalRegistrado and btnAceptar_Click read them back from there, so
                // anything typed into those boxes afterwards is what gets saved.
                this.txtEfectivoRegistrado.Text = efectivo.ToString();
                this.txtTarjetaCreditoRegistrado.Text = targetaCredito.ToString();
                this.txtValeRegistrado.Text = vales.ToString();
                this.txtChequeRegistrado.Text = chequeNominativo.ToString();
                this.txtTransferenciaRegistrado.Text = transferencia.ToString();
                this.txtTarjetaDebitoRegistrado.Text = targetaDebito.ToString();
                this.txtMonederoElectronicoRegistrado.Text = MonederoElectronico.ToString();
            }

           
        }

        /// <summary>
        /// Saves the close, but only when App.SessionCargandoDatos is empty; otherwise it shows
        /// that text with a wait message. The order matters: payments are synced first, then
        /// traerPagos refreshes Gastos, totalContado and the Registrado boxes, and only then are
        /// those values passed to Modificar.
        /// </summary>
        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            if (App.SessionCargandoDatos == "")
            {
                clsSelvenix.clsSincronizar s = new clsSelvenix.clsSincronizar();
                s.SincronizarCobros();
                // With a folio open, traerPagos never reaches its await, so it finishes before
                // Modificar runs. With no folio it would return at the popup, and Modificar would
                // see the earlier values.
                traerPagos();
                //Modifica la caja
                string result = CorteCaja.Modificar(App.SessionFolioCaja,//Folio Caja
                                                        Gastos,//GastosEfectuados
                                                        null,//FechaCierre
                                                        App.SessionCurrentUser,//UsuarioCierre
                                                        controllers.Helper.stringToDouble(App.SessionTipoCambio),//TipoCambio
                                                        controllers.Helper.stringToDouble(txt1000.Text),//Denominaciones
                                                        controllers.Helper.stringToDouble(txt500.Text),
                                                        controllers.Helper.stringToDouble(txt200.Text),
                                                        controllers.Helper.stringToDouble(txt100.Text),
                                                        controllers.Helper.stringToDouble(txt50.Text),
                                                        controllers.Helper.stringToDouble(txt20.Text),
                                                        controllers.Helper.stringToDouble(txt10.Text),
                                                        controllers.Helper.stringToDouble(txt5.Text),
                                                        controllers.Helper.stringToDouble(txt2.Text),
                                                        controllers.Helper.stringToDouble(txt1.Text),
                                                        controllers.Helper.stringToDouble(txtcen50.Text),
                                                        App.SessionTipoMoneda,//MonedaBase
                                                        controllers.Helper.stringToDouble(txtEfectivoRegistrado.Text),//EfectivoTemporal
                                                        controllers.Helper.stringToDouble(txtEfectivo.Text),//Efectivo
                                                        controllers.Helper.stringToDouble(txtChequeRegistrado.Text),//ChequeNominativoTemporal
                                                        controllers.Helper.stringToDouble(txtCheque.Text),//ChequeNominativo
                                                        controllers.Helper.stringToDouble(txtTransferenciaRegistrado.Text),//TransferenciaElectronicaTemporal
                                                        controllers.Helper.stringToDouble(txtTransferencia.Text),//TransferenciaElectronica
                                                        controllers.Helper.stringToDouble(txtTarjetaCreditoRegistrado.Text),//TarjetaCreditoTemporal
                                                        controllers.Helper.stringToDouble(txtTarjetaCredito.Text),//TarjetaCredito
                                                        controllers.Helper.stringToDouble(txtMonederoElectronicoRegistrado.Text),
                                                        controllers.Helper.stringToDouble(txtMonederoElectronico.Text),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        controllers.Helper.stringToDouble(txtValeRegistrado.Text),//ValesTemporal
                                                        controllers.Helper.stringToDouble(txtVale.Text),//Vales
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        controllers.Helper.stringToDouble(txtTarjetaDebitoRegistrado.Text),
                                                        controllers.Helper.stringToDouble(txtTarjetaDebito.Text),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        Convert.ToDouble(0),
                                                        obtenerTotalRegistrado(),
                                                        totalContado,
                                                        App.SessionCurrentUser,
                                                        this.txtAdicional1.Text,
                                                        this.txtAdicional2.Text,
                                                        this.txtAdicional3.Text,
                                                        this.txtAdicional4.Text,
                                                        this.txtAdicional5.Text
                                                        );
                // An empty string from Modificar means success. Any other value is the error text,
                // which is logged and shown.
                if (result == "")
                {                  
                    // Clears the FolioTMP setting once the close has been stored.
                    ad.RegistroModificado("UPDATE [Tabla]configuraciones SET Valor='' WHERE Dato='FolioTMP'", "", "");
                    clsWpfModelo mC = new clsWpfModelo();
                    string adv;
                    // Prints the close for this folio before the folio is cleared further down, so
                    // the print still knows which register it refers to.
                    mC.ImpresionModoTexto(out adv, App.SessionFolioCaja, "CorteCaja", _NumeroCopias,true);

                    string resultadoS = "";
                    // Upload runs first, then a full sync. A non-empty result string from either
                    // step is shown to the user but does not stop the next step.
                    s.SubirDatos(out resultadoS, true);
                    if (resultadoS != "")
                        MessageBox.Show(resultadoS);
                    s.SincronizarDatos(out resultadoS, null);
                    if (resultadoS != "")
                        MessageBox.Show(resultadoS);
                    // An empty folio means no open register, so the next traerPagos call shows the
                    // opening popup first.
                    App.SessionFolioCaja = "";
                }
                else
                {
                    logger.Error(result,"Error haciendo el corte de la caja Folio {0}", App.SessionFolioCaja);
                    MessageBox.Show(result);
                }
            }
            else
                MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos.");
        }
        /// <summary>
        /// Adds the seven Registrado boxes as currently typed, each parsed through stringToDouble.
        /// The sum goes to Modificar as the expected total alongside totalContado.
        /// </summary>
        private double obtenerTotalRegistrado()
        {
            return controllers.Helper.stringToDouble(txtEfectivoRegistrado.Text)                    + controllers.Helper.stringToDouble(txtTarjetaCreditoRegistrado.Text)
                 + controllers.Helper.stringToDouble(txtValeRegistrado.Text)                    + controllers.Helper.stringToDouble(txtChequeRegistrado.Text)
                 + controllers.Helper.stringToDouble(txtTransferenciaRegistrado.Text)   + controllers.Helper.stringToDouble(txtTarjetaDebitoRegistrado.Text)
                 + controllers.Helper.stringToDouble(txtMonederoElectronicoRegistrado.Text);
        }
        /// <summary>
        /// Converts denomination counts into the counted cash amount. Example: 2 in txt500, 3 in
        /// txt20 and 1 in txtcen50 give 1000 + 60 + 0.5 = 1060.5; with 1000 registered, the
        /// difference is 60.5. It then swaps the denomination panel for the closing panel and shows
        /// the Aceptar and Cancelar buttons.
        /// </summary>
        private void contarEfectivo(object sender, RoutedEventArgs e)
        {

            double importe1000 = controllers.Helper.stringToDouble(txt1000.Text) * 1000;
            double importe500 = controllers.Helper.stringToDouble(txt500.Text) * 500;
            double importe200 = controllers.Helper.stringToDouble(txt200.Text) * 200;
            double importe100 = controllers.Helper.stringToDouble(txt100.Text) * 100;
            double importe50 = controllers.Helper.stringToDouble(txt50.Text) * 50;
            double importe20 = controllers.Helper.stringToDouble(txt20.Text) * 20;
            double importe10 = controllers.Helper.stringToDouble(txt10.Text) * 10;
            double importe5 = controllers.Helper.stringToDouble(txt5.Text) * 5;
            double importe2 = controllers.Helper.stringToDouble(txt2.Text) * 2;
            double importe1 = controllers.Helper.stringToDouble(txt1.Text) * 1;
            double importeCen50 = controllers.Helper.stringToDouble(txtcen50.Text) * 0.5;

            double total = importe1000 + importe500 + importe200 + importe100 + importe50 + importe20 + importe10 + importe5 + importe2 + importe1 + importeCen50;

            double dif = txtEfectivoRegistrado.Text != "" ? total - Convert.ToDouble(txtEfectivoRegistrado.Text) : total;

            // Writing the total into txtEfectivo makes it the counted cash that totalContado and
            // Modificar later read.
            txtEfectivo.Text = total.ToString();
            txtEfectivoDiferencia.Text = dif.ToString();

            btnAceptar.Visibility = Visibility.Visible;
            btnCancelar.Visibility = Visibility.Visible;
            PnlTabulador.Visibility = Visibility.Collapsed;
            PnlCorte.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Each of these KeyUp handlers recomputes one method's Diferencia from its counted box and
        /// its Registrado box through obtenerDiferencia. This keeps the difference current while
        /// the user types in the box the handler is attached to.
        /// </summary>
        private void txtEfectivoRegistrado_KeyUp(object sender, KeyEventArgs e)
        {
            txtEfectivoDiferencia.Text = controllers.Helper.obtenerDiferencia(controllers.Helper.stringToDouble(txtEfectivo.Text), controllers.Helper.stringToDouble(txtEfectivoRegistrado.Text)).ToString();
        }
        /// <summary>
        /// Same difference update, for credit card.
        /// </summary>
        private void txtTarjetaCreditoRegistrado_KeyUp(object sender, KeyEventArgs e)
        {
            txtTarjetaCreditoDiferencia.Text = controllers.Helper.obtenerDiferencia(controllers.Helper.stringToDouble(txtTarjetaCredito.Text), controllers.Helper.stringToDouble(txtTarjetaCreditoRegistrado.Text)).ToString();
        }
        /// <summary>
        /// Same difference update, for vouchers.
        /// </summary>
        private void txtValeRegistrado_KeyUp(object sender, KeyEventArgs e)
        {
            txtValeDiferencia.Text = controllers.Helper.obtenerDiferencia(controllers.Helper.stringToDouble(txtVale.Text), controllers.Helper.stringToDouble(txtValeRegistrado.Text)).ToString();
        }
        /// <summary>
        /// Same difference update, for cheques.
        /// </summary>
        private void txtChequeRegistrado_KeyUp(object sender, KeyEventArgs e)
        {
            txtChequeDiferencia.Text = controllers.Helper.obtenerDiferencia(controllers.Helper.stringToDouble(txtCheque.Text), controllers.Helper.stringToDouble(txtChequeRegistrado.Text)).ToString();
        }
        /// <summary>
        /// Same difference update, for transfers.
        /// </summary>
        private void txtTransferenciaRegistrado_KeyUp(object sender, KeyEventArgs e)
        {
            txtTransferenciaDiferencia.Text = controllers.Helper.obtenerDiferencia(controllers.Helper.stringToDouble(txtTransferencia.Text), controllers.Helper.stringToDouble(txtTransferenciaRegistrado.Text)).ToString();
        }

        /// <summary>
        /// Reverses the panel switch in contarEfectivo. Both buttons become Hidden, so they keep
        /// their layout space, and the denomination panel is shown again.
        /// </summary>
        private void hide_btns(object sender, RoutedEventArgs e)
        {
            btnAceptar.Visibility = Visibility.Hidden;
            btnCancelar.Visibility = Visibility.Hidden;
            PnlCorte.Visibility = Visibility.Collapsed;
            PnlTabulador.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same difference update, for debit card.
        /// </summary>
        private void txtTarjetaDebitoRegistrado_KeyUp(object sender, KeyEventArgs e)
        {
            txtTarjetaDebitoDiferencia.Text = controllers.Helper.obtenerDiferencia(controllers.Helper.stringToDouble(txtTarjetaDebito.Text), controllers.Helper.stringToDouble(txtTarjetaDebitoRegistrado.Text)).ToString();
        }
        /// <summary>
        /// Selecting the whole content on focus lets typing replace the current value instead of
        /// appending to it.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            txt.SelectAll();
        }
        
        /// <summary>
        /// Enter moves focus to the next control, so the user can walk through the boxes with the
        /// keyboard. Marking the event handled stops the Enter key from being processed any
        /// further.
        /// </summary>
        private void txt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement uiElement = e.OriginalSource as UIElement;
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Same difference update, for the electronic wallet, using its counted and Registrado
        /// boxes.
        /// </summary>
        private void txtMonederoElectronico_KeyUp(object sender, KeyEventArgs e)
        {
            txtMonederoElectronicoDiferencia.Text = controllers.Helper.obtenerDiferencia(controllers.Helper.stringToDouble(txtMonederoElectronico.Text), controllers.Helper.stringToDouble(txtMonederoElectronicoRegistrado.Text)).ToString();
        }
    }
}
