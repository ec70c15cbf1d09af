/*
 * Uploads client fingerprint records one at a time and adopts the identifiers the server assigns.
 * Each Id in the given table is re-read from ClientesHuellas, written as XML under a
 * ClientesHuellas table and encoded with serializarBase64. It is then sent through SubirDatos to
 * the wsopravy or wsopravypro client chosen by App.SessionNombreServidor. The decoded reply
 * carries the new Id and Mascara separated by ';'.
 */
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using PelviVan.models;
using PelviVan.wsopravy;
using PelviVan.wsopravypro;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows;
using System;
namespace PelviVan.controllers
{
    class SyncHuellasClientes : SyncDocuments
    {
        #region Variables
        private HuellasModelo huellasModelo;
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        public SyncHuellasClientes()
        {
            huellasModelo = new HuellasModelo();
        }

        /// <summary>
        /// Sends each ClientesHuellas row whose Id is in huellas, one request per row. On success,
        /// the local Id and Mascara are replaced by the server's values. The first failed query or
        /// upload stops the loop, and its message is returned.
        /// </summary>
        public string SubirHuellas(DataTable huellas)
        {
            clsAccesoDatos ad = new clsAccesoDatos();
            string _error = "";

            try
            {
                // _error is also the out argument of the row query, so a query error does not skip
                // that row's upload. It ends the loop after the row, keeping the query message
                // unless an upload failure replaces it.
                for (int i = 0; i < huellas.Rows.Count && _error == ""; i++)
                {
                    DataTable dtbHuella = new DataTable();
                    // The Id is concatenated without quotes, so it is read as a numeric literal.
                    dtbHuella = ad.RegistroConsultado(out _error, "SELECT * FROM [Tabla]ClientesHuellas WHERE Id = " + huellas.Rows[i]["Id"].ToString() + ";");

                    DataSet ds = new DataSet();
                    ds.Tables.Add(dtbHuella);
                    ds.Tables[0].TableName = "ClientesHuellas";

                    StringWriter XML = new StringWriter();
                    ds.WriteXml(XML);
                    string serializado = XML.ToString();

                    serializado = serializarBase64(serializado);
                    string response = "";
                    string Respuesta = "";
                    string tabla = "clienteshuellas";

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

                        if (!Respuesta.Contains("Error") && !Respuesta.Contains("error"))
                        {
                            // The expected reply is "newId;mascara", e.g. "845;12.5", parsed with
                            // the invariant culture. If either part fails to parse, the row is
                            // left unchanged and _error stays empty, so the loop goes on.
                            string[] res = Respuesta.Split(';');
                            long nuevoId;
                            decimal mascara;
                            // A reply with no ';', including an empty one, makes res[1] throw; the
                            // catch below turns that into an error that stops the loop.
                            if (long.TryParse(res[0].Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out nuevoId) &&
                                decimal.TryParse(res[1].Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out mascara))
                            {
                                // The WHERE clause uses the first column of the re-read row. If
                                // that query returned no rows, Rows[0] throws and the catch below
                                // records an error.
                                ad.RegistroModificado("UPDATE [Tabla]ClientesHuellas SET Id = " + nuevoId.ToString(CultureInfo.InvariantCulture) + ", Mascara = " + mascara.ToString(CultureInfo.InvariantCulture) + " WHERE Id = " + dtbHuella.Rows[0][0].ToString(), "", "");
                            }
                        }
                        else
                            _error = Respuesta;
                    }
                    catch (Exception ex)
                    {
                        string _logError = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, serializado, this.app);

                        Respuesta = "Error al sincronizar cobros, intente de nuevo " + _logError;
                        _error = Respuesta;
                        App.SessionCargandoDatos = "";

                    }
                }
            }
            catch (Exception ex) {
                _error = ex.Message;
            }
            return _error;
        }
    }
}
