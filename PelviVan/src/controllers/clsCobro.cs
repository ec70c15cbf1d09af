/*
 * Applies a received amount of money to one or more selected sale notes. cobrarNotas walks the
 * selected rows in order, asks DocumentoVentaModel for each note's balance, records an abono
 * through clsFinanzas for the part the money still covers, and subtracts it from what remains. The
 * payment group and a second dialog value come from App session fields that must be set before the
 * call, and after the loop the group total is recomputed through CobroModel.
 */
using PelviVan.models;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using DrasaLor.clsSelvenix;

namespace PelviVan.controllers
{
    class clsCobro
    {
        private CobroModel model;
        private const string tipoDeCobro = "Cobro";
        clsFinanzas Finanzas;
        DocumentoVentaModel DocumentoVentaModel;

        public clsCobro()
        {
            model = new CobroModel();
            Finanzas = new clsFinanzas();
            DocumentoVentaModel = new DocumentoVentaModel();
        }

        /// <summary>
        /// Registra el abono de cada nota seleccionada hasta agotar el monto recibido. El grupo es
        /// App.SessionValor02Dialogo, el folio del pago que RegistrarAbono guarda en FolioGrupo.
        /// Regresa el folio de la ultima nota cobrada.
        /// </summary>
        public string cobrarNotas(IList selected, string tipoCobro, string efectivoTotal, string saldo
            , string observaciones, string horaYFecha, string folioConsecutivo = "")
        {

            List<string> data = new List<string>();
            List<string> newData = new List<string>();
            string Error = "";
            double montoRecibido;
            string receptorFacturacion = "";
            string folioCobro = "";
            double montoARestar = 0;
            montoRecibido = System.Convert.ToDouble(efectivoTotal);

            foreach (DataRowView articulo in selected)
            {
                // Rows from a list of notes carry ReceptorFacturacion and Folio; rows without them
                // fall back to the session client and folioConsecutivo, so every such row refers
                // to the same note.
                receptorFacturacion = articulo.Row.Table.Columns.Contains("ReceptorFacturacion")
                    ? articulo["ReceptorFacturacion"].ToString() : App.SessionCodigoCliente;
                folioCobro = articulo.Row.Table.Columns.Contains("Folio") 
                    ? articulo["Folio"].ToString() : folioConsecutivo;
                double saldoIndividual = DocumentoVentaModel.obtenerSaldo(folioCobro);

                // Notes with no balance, and every note after the money runs out, get no abono.
                if(montoRecibido > 0 && saldoIndividual > 0)
                { 
                    // Each abono is the smaller of what remains and the balance, e.g. 300 received
                    // over balances of 200 and 150 records 200 and then 100.
                    montoARestar = montoRecibido >= saldoIndividual ? saldoIndividual : montoRecibido;
                    // The change goes on the last note only; rows without Folio are the lines of one note.
                    bool esUltimaNota = !articulo.Row.Table.Columns.Contains("Folio") || selected.IndexOf(articulo) == selected.Count - 1;
                    // E.g. 500 received for a single note with balance 350 records an abono of 350
                    // with change 150; a partial payment always records change 0.
                    double cambio = esUltimaNota && montoRecibido >= saldoIndividual ? montoRecibido - saldoIndividual : 0;

                Finanzas.RegistrarAbono(out Error, "Cobros", "", horaYFecha, horaYFecha
            , receptorFacturacion, cambio.ToString(), montoARestar.ToString(), tipoCobro, App.SessionTipoMoneda, App.SessionTipoCambio, observaciones,
                    "", "", App.SessionFolioCaja, "", "Abono", folioCobro, "Venta", "Activo", App.SessionValor02Dialogo,
                    "", App.SessionValor01Dialogo, "", "", App.SessionCurrentUser, "", App.SessionCurrentUser);

                    if (!string.IsNullOrEmpty(Error))
                    {
                        Helper.logger.Debug("Error registrando el abono Folio {0}: {1}", folioCobro, Error);
                        MessageBox.Show(Error);
                        // A failed abono is shown and ends the loop, while the group total below
                        // is still recomputed for the abonos already stored.
                        break;
                    }

                        // Subtracting the full balance can leave montoRecibido negative after a
                        // partial payment, e.g. 100 left against 150 gives -50, and the check
                        // above then skips the remaining notes.
                        montoRecibido -= saldoIndividual;
                }
                

                
            }
            if (!model.actualizarAbonoTotalGrupo(App.SessionValor02Dialogo))            
            {
                Helper.logger.Debug("Error actualizando el abono total de grupo Folio Consecutivo {0}", App.SessionValor02Dialogo);
                MessageBox.Show("Error actualizando el abono total grupo");
            }
            // The folio returned is that of the last row visited, even when that row got no abono.
            return folioCobro;
        }
    }
}
