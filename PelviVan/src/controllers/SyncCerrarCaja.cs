/*
 * Uploads each closed cash box to one of two web service clients, chosen by
 * App.SessionNombreServidor. For every box from obtenerCajasCerradas(syncTime), its own row and
 * its amount rows are packed as one XML DataSet, Base64-encoded and sent as "cerrarcorte". The
 * decoded answer is stored against the box's folio. init also counts accepted uploads to decide
 * whether local data may be cleared, while CajasCerradas only uploads. Both continue past a failed
 * box and return the last error text, or an empty string when there was nothing to report.
 */
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using PelviVan.models;
using PelviVan.wsopravy;
using System.Data;
using System.IO;
using PelviVan.wsopravypro;
using System.Windows;
using System;
namespace PelviVan.controllers
{
    class SyncCerrarCaja : SyncDocuments
    {
        #region Variables
        /// <summary>
        /// Supplies the list of closed boxes, the single box row by folio, and whether any box is
        /// still active.
        /// </summary>
        private CorteCajaModel CajaModel;
        /// <summary>
        /// Supplies each box's amount rows, stores the server's answer for a folio, and clears
        /// local data.
        /// </summary>
        private CorteMontosModel CorteModel;
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion
        public SyncCerrarCaja()
        {
            CajaModel = new CorteCajaModel();
            CorteModel = new CorteMontosModel();
        }
        

        /// <summary>
        /// Each closed box since syncTime is sent as one Base64 XML DataSet holding its cortecaja
        /// row and cortemontos rows. On success the answer is stored with actuliazarCorteMontos.
        /// Only the last error message is returned.
        /// </summary>
        public string init()
        {
            clsAccesoDatos ad = new clsAccesoDatos();
            
            // With no closed boxes the loop never runs, so subidas and the row count are both 0
            // and the cleanup check at the end can still pass.
            DataTable dtbCorteCaja = CajaModel.obtenerCajasCerradas(syncTime);
            string mensajeError = "";
            string serializado = "";
            string response = "";
            string folio ="";
            // Counts only the answers accepted by the success check, so it can be compared against
            // the total number of boxes.
            int subidas = 0;

            for (int i = 0; i < dtbCorteCaja.Rows.Count; i++)
            {
                logger.Info("Obteniendo obteniendo corte montos {0}", dtbCorteCaja.Rows[i]["Folio"].ToString());
                DataTable dtbCorteMontos = CorteModel.obtenerCorteMonto(dtbCorteCaja.Rows[i]["Folio"].ToString());
                // The box row is fetched again by folio, so the uploaded cortecaja table holds
                // that query's columns rather than those of the list row.
                DataTable dtbCaja = CajaModel.obtenerCajaFolio(dtbCorteCaja.Rows[i]["Folio"].ToString());

                // Only the amounts are checked for rows, so an empty dtbCaja would still be sent
                // as an empty cortecaja table.
                if (dtbCorteMontos.Rows.Count > 0)
                {
                    try
                    {
                        DataSet ds = new DataSet();
                        // A DataTable can belong to only one DataSet. If it already does, Add
                        // throws and the row is reported through the catch.
                        ds.Tables.Add(dtbCaja);
                        // These table names become the element names in the XML written below.
                        ds.Tables[0].TableName = "cortecaja";
                        ds.Tables.Add(dtbCorteMontos);
                        ds.Tables[1].TableName = "cortemontos";

                        // WriteXml writes both tables inside one root element, so the server
                        // receives the box and its amounts in a single payload.
                        StringWriter XML = new StringWriter();
                        ds.WriteXml(XML);
                        serializado = XML.ToString();
                        serializado = serializarBase64(serializado);
                        folio = dtbCorteCaja.Rows[i]["Folio"].ToString();
                        string respuesta = "";

                        // Both clients are built for every box. Only the one chosen by the server
                        // name below makes the call.
                        wsopravy.selvenix wsSelvenix = new wsopravy.selvenix();
                        wsopravypro.selvenix wsSelvenixPro = new wsopravypro.selvenix();

                        if (App.SessionNombreServidor == "opravymx")
                            respuesta = wsSelvenix.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "cerrarcorte", serializado, "", app);
                        else
                            respuesta = wsSelvenixPro.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "cerrarcorte", serializado, "", app);

                        // The answer is decoded before it is checked, so the server's text, not
                        // the raw Base64, is what gets stored or reported.
                        response = deserializarBase64(respuesta);
                        // Any non-empty answer without "Error" or "error" counts as success and is passed
                        // whole to actuliazarCorteMontos.
                        if (response != "" && !response.Contains("Error") && !response.Contains("error"))
                        {
                            CorteModel.actuliazarCorteMontos(folio, response);
                            subidas++;
                        }
                        else
                            mensajeError = response != "" ? response : "Error al sincronizar cierre de caja, intente de nuevo";

                    }
                    catch
                    {
                        // Any failure in building or sending replaces mensajeError with this
                        // result, and the box's amounts are not updated.
                        string _logError = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, serializado, this.app);
                        // If the failure happened before serializado was reassigned for this box,
                        // the payload checked here is the previous box's, or empty for the first
                        // box.
                        mensajeError = _logError;
                        
                    }
                }
                else
                {
                    // Boxes without amounts are never sent and are only reported.
                    mensajeError = "Error: Esta caja no tiene corte montos "+dtbCorteCaja.Rows[i]["Folio"].ToString();
                    logger.Info("Esta caja no tiene corte montos {0}", dtbCorteCaja.Rows[i]["Folio"].ToString());
                }
            }

            // BorrarDatos runs only when no box is active and every upload above
            // succeeded.
            if (subidas == dtbCorteCaja.Rows.Count && !CajaModel.CajasActivas())
                CorteModel.BorrarDatos();

            // An empty result means every box with amounts was accepted, or there were no closed
            // boxes. It can also hide earlier failures when the last box raised no error.
            return mensajeError;
        }

        /// <summary>
        /// Same upload as init, but it never calls BorrarDatos.
        /// </summary>
        public string CajasCerradas()
        {
            clsAccesoDatos ad = new clsAccesoDatos();

            // Uses the same syncTime-based selection as init, so calling both methods uploads the
            // same boxes twice.
            DataTable dtbCorteCaja = CajaModel.obtenerCajasCerradas(syncTime);
            string mensajeError = "";
            string serializado = "";
            string response = "";
            // Unlike init, there is no counter of successful uploads, because no cleanup step
            // depends on one.
            string folio = "";

            for (int i = 0; i < dtbCorteCaja.Rows.Count; i++)
            {
                logger.Info("Obteniendo obteniendo corte montos {0}", dtbCorteCaja.Rows[i]["Folio"].ToString());
                DataTable dtbCorteMontos = CorteModel.obtenerCorteMonto(dtbCorteCaja.Rows[i]["Folio"].ToString());
                DataTable dtbCaja = CajaModel.obtenerCajaFolio(dtbCorteCaja.Rows[i]["Folio"].ToString());

                if (dtbCorteMontos.Rows.Count > 0)
                {
                    try
                    {
                        DataSet ds = new DataSet();
                        // Both tables are newly returned by the models for each box before they
                        // are added, matching the single-DataSet rule noted in init.
                        ds.Tables.Add(dtbCaja);
                        ds.Tables[0].TableName = "cortecaja";
                        ds.Tables.Add(dtbCorteMontos);
                        ds.Tables[1].TableName = "cortemontos";

                        StringWriter XML = new StringWriter();
                        ds.WriteXml(XML);
                        serializado = XML.ToString();
                        serializado = serializarBase64(serializado);
                        folio = dtbCorteCaja.Rows[i]["Folio"].ToString();
                        string respuesta = "";

                        wsopravy.selvenix wsSelvenix = new wsopravy.selvenix();
                        wsopravypro.selvenix wsSelvenixPro = new wsopravypro.selvenix();

                        if (App.SessionNombreServidor == "opravymx")
                            respuesta = wsSelvenix.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "cerrarcorte", serializado, "", app);
                        else
                            respuesta = wsSelvenixPro.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "cerrarcorte", serializado, "", app);

                        response = deserializarBase64(respuesta);
                        // Same acceptance rule as init. A non-empty answer without "Error" or
                        // "error" is stored whole.
                        if (response != "" && !response.Contains("Error") && !response.Contains("error"))
                        {
                            CorteModel.actuliazarCorteMontos(folio, response);
                        }
                        else
                            mensajeError = response != "" ? response : "Error al sincronizar cierre de caja, intente de nuevo";

                    }
                    catch
                    {
                        string _logError = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, serializado, this.app);
                        // A failed build or send replaces any earlier message, and the box's
                        // amounts are left untouched.
                        mensajeError = _logError;
                    }
                }
                else
                {
                    // The box is reported but not sent, and the loop moves on to the next folio.
                    mensajeError = "Error: Esta caja no tiene corte montos " + dtbCorteCaja.Rows[i]["Folio"].ToString();
                    logger.Info("Esta caja no tiene corte montos {0}", dtbCorteCaja.Rows[i]["Folio"].ToString());
                }
            }

            // Returns only the last message set in the loop, so earlier errors are overwritten by
            // later ones.
            return mensajeError;
        }
    }
}
