/*
 * Pushes locally recorded cobros and pagos to the remote web service and renames their local
 * folios to the ones the server assigns. For each record, both methods re-read the full row by
 * folio and wrap it in a DataSet table named after the remote table. They write it as XML, encode
 * it with serializarBase64 and call SubirDatos on the wsopravy or wsopravypro client chosen by
 * App.SessionNombreServidor. A reply free of "Error" and "error" is the new folio; anything else
 * becomes the returned error text.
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
    class SyncCobros : SyncDocuments
    {
        /// <summary>
        /// Used for the folio updates; init reads its list of cobros through a separate CobroModel
        /// instance.
        /// </summary>
        private CobroModel cobroModel;
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        public SyncCobros() {
            cobroModel = new CobroModel();
        }

        public string init()
        {
            #region Constructors
            clsAccesoDatos ad = new clsAccesoDatos();
            CobroModel cm = new CobroModel();
            #endregion
            #region Variables
            DataTable dtbCobros = new DataTable();
            string _error = "";
            #endregion
            try
            {
                // ConsultarCobros decides which cobros are pending; only its Folio column is used
                // here.
                dtbCobros = cm.ConsultarCobros();

                for (int i = 0; i < dtbCobros.Rows.Count; i++)
                {

                    #region Obtiene datos legacie
                    // _error is also the out argument of each per-row query, so a failure message
                    // from one row is overwritten by the next row's query result. The returned
                    // text therefore reflects the last rows processed and does not show whether
                    // earlier rows synced.
                    DataTable dtbCobros1 = new DataTable();
                    // Single quotes in the folio are doubled so the value stays inside the SQL
                    // string literal.
                    dtbCobros1 = ad.RegistroConsultado(out _error, "SELECT * FROM [Tabla]cobros WHERE Folio='" + dtbCobros.Rows[i]["Folio"].ToString().Replace("'", "''") + "'");

                    DataSet ds = new DataSet();
                    ds.Tables.Add(dtbCobros1);
                    // The table name becomes the XML element name written for each row, inside the
                    // DataSet's default NewDataSet root.
                    ds.Tables[0].TableName = "cobros";

                    StringWriter XML = new StringWriter();
                    ds.WriteXml(XML);
                    string serializado = XML.ToString();

                    serializado = serializarBase64(serializado);
                    string folioAntiguo = dtbCobros.Rows[i]["Folio"].ToString();
                    #endregion

                    #region Sincronizar cobros
                    string tabla = "cobros";
                    string response = "";
                    string Respuesta = "";

                    try
                    {
                        if (App.SessionNombreServidor == "opravymx")
                        {
                            wsopravy.selvenix ws = new wsopravy.selvenix();
                            response = ws.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, tabla, serializado, "", app);
                        }
                        else
                        {
                            wsopravypro.selvenix ws = new wsopravypro.selvenix();
                            response = ws.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, tabla, serializado, "", app);
                        }
                        Respuesta = deserializarBase64(response);
                    }
                    catch (Exception ex)
                    {
                        // On a transport or decoding failure the encoded payload is handed to
                        // VerificarDatosSubidaBajada, whose text is appended to the message, and
                        // App.SessionCargandoDatos is cleared.
                        string _logError = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, serializado, this.app);

                        Respuesta = "Error al sincronizar cobros, intente de nuevo " + _logError;
                        App.SessionCargandoDatos = "";

                    }
                    #endregion
                    // Any non-empty answer without "Error" or "error" is taken whole as the new folio.
                    if (Respuesta != "" && !Respuesta.Contains("Error") && !Respuesta.Contains("error"))
                    {
                        logger.Info("Folio viejo {0}, folio nuevo {1}", folioAntiguo, Respuesta);
                        // actualizarFolio and actualizarFolioGrupo are both called with the old
                        // and new folio, in that order, only after the server accepts the cobro.
                        cobroModel.actualizarFolio(folioAntiguo, Respuesta);
                        cobroModel.actualizarFolioGrupo(folioAntiguo, Respuesta);
                    }
                    else
                        _error = Respuesta != "" ? Respuesta : "Error al sincronizar cobros, intente de nuevo";
                    
                }
            }
            catch (Exception ex) {
                // An exception outside the per-row upload, such as in ConsultarCobros or the XML
                // write, ends the loop and its message is returned.
                _error = ex.Message;
            }
            
            return _error;
        }

        public string SubirPagos()
        {
            #region Constructors
            clsAccesoDatos ad = new clsAccesoDatos();
            #endregion
            #region Variables
            DataTable dtbPagos = new DataTable();
            string _error = "";
            #endregion
            try
            {
                // Pending pagos are those whose folio contains "TMP"; cancelled ones are excluded.
                string Cadena = @"SELECT * FROM [Tabla]pagos WHERE Folio LIKE '%TMP%' AND Estado <> 'Cancelado'";
                dtbPagos = ad.RegistroConsultado(out _error, Cadena);

                for (int i = 0; i < dtbPagos.Rows.Count; i++)
                {
                    #region Obtiene datos legacie
                    DataTable dtbPagos1 = new DataTable();
                    dtbPagos1 = ad.RegistroConsultado(out _error, "SELECT * FROM [Tabla]pagos WHERE Folio='" + dtbPagos.Rows[i]["Folio"].ToString().Replace("'", "''") + "'");

                    DataSet ds = new DataSet();
                    ds.Tables.Add(dtbPagos1);
                    ds.Tables[0].TableName = "pagos";

                    StringWriter XML = new StringWriter();
                    ds.WriteXml(XML);
                    string serializado = XML.ToString();

                    serializado = serializarBase64(serializado);
                    string folioAntiguo = dtbPagos.Rows[i]["Folio"].ToString();
                    #endregion

                    #region Sincronizar pagos
                    string tabla = "pagos";
                    string response = "";
                    string Respuesta = "";

                    try
                    {
                        if (App.SessionNombreServidor == "opravymx")
                        {
                            wsopravy.selvenix ws = new wsopravy.selvenix();
                            response = ws.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, tabla, serializado, "", app);
                        }
                        else
                        {
                            wsopravypro.selvenix ws = new wsopravypro.selvenix();
                            response = ws.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, tabla, serializado, "", app);
                        }
                        Respuesta = deserializarBase64(response);
                    }
                    catch (System.Exception ex) 
                    {
                        string _logError = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, serializado, this.app);

                        Respuesta = "Error al sincronizar pagos, intente de nuevo " + _logError;
                        App.SessionCargandoDatos = "";

                    }
                    #endregion

                    // Same acceptance rule as init: a non-empty reply without "Error" or "error"
                    // is taken as the new pago folio.
                    if (Respuesta != "" && !Respuesta.Contains("Error") && !Respuesta.Contains("error"))
                    {
                        cobroModel.ActualizarFolioPago(folioAntiguo, Respuesta);
                    }
                    else
                        _error = Respuesta != "" ? Respuesta : "Error al sincronizar pagos, intente de nuevo";
                }
            }
            catch (System.Exception ex)
            {
                _error = ex.Message;
            }
            
            return _error;
        }
    }
}
