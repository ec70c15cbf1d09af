/*
 * Uploads locally stored records to one of two web services, chosen by App.SessionNombreServidor,
 * and writes server-assigned keys back into the local database. The base class reads the last sync
 * time once at construction and supplies UTF-8/Base64 helpers plus DataSet-to-XML conversion for
 * the subclasses. SyncHuellasUsuarios sends fingerprint rows one by one and takes a new Id and
 * Mascara from each reply. SyncVentas sends each changed sale with its breakdown and taxes,
 * re-keys four local tables with the folio the server returns, and resends sales paid since the
 * last sync day. Each method returns an empty string on success, otherwise an error text.
 */
using NLog;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using PelviVan.models;
using PelviVan.wsopravy;
using PelviVan.wsopravypro;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace PelviVan.controllers
{
    class SyncDocuments
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read once from the UltimaSincronizacion configuration value; SyncVentas.init passes it
        /// to getUpdateData to choose which sales to upload.
        /// </summary>
        protected string syncTime;
        private clsAccesoDatos ad;
        private clsConfiguracion Conf;
        /// <summary>
        /// Sent as the last argument of every SubirDatos and VerificarDatosSubidaBajada call.
        /// </summary>
        public string app = "wpf";
       
        public SyncDocuments()
        {
            Conf = new clsConfiguracion();
            ad = new clsAccesoDatos();
            syncTime = Conf.obtenerConfiguracionNoBoleana("UltimaSincronizacion","","");
        }

        /// <summary>
        /// Encodes the text as UTF-8 bytes, then as Base64. For example, "ab" becomes bytes 0x61
        /// 0x62 and then "YWI=". Any exception is logged and an empty string is returned.
        /// </summary>
        public string serializarBase64(string Objeto)
        {
            string serializacion = "";
            try
            {
                byte[] plainTextBytes = new byte[Objeto.Length];
                plainTextBytes = System.Text.Encoding.UTF8.GetBytes(Objeto);
                serializacion = System.Convert.ToBase64String(plainTextBytes);
            }
            catch (Exception E)
            {
                logger.Error(E, "Error serializando el dataset de las tablas");
            }
            return serializacion;
        }

        /// <summary>
        /// Reverses serializarBase64. Text that is not valid Base64 makes FromBase64String throw;
        /// the error is logged and an empty string is returned, so callers receive "" instead of a
        /// reply.
        /// </summary>
        public string deserializarBase64(string encodedString)
        {
            string Deserializado = "";
            try
            {
                byte[] base64EncodedBytes = System.Convert.FromBase64String(encodedString);
                Deserializado = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch (Exception E)
            {
                logger.Error(E, "Error desserealizando el Folio nuevo");
            }
            return Deserializado;
        }
        /// <summary>
        /// Convierte un conjunto de tablas en un xml que despues sera subido a la base pro
        /// </summary>
        public String datasetToXml(List<DataTable> tables){
            // A DataTable can belong to only one DataSet, so a table that is already in another
            // set makes Add throw.
            DataSet datSet = new DataSet();

            foreach (DataTable Tabla in tables)
            {
                datSet.Tables.Add(Tabla);
            }

            // GetXml writes the data without a schema; the prepended declaration labels the
            // payload as UTF-8 before it is Base64-encoded.
            return "<?xml version='1.0' encoding='UTF-8'?>\r\n" + datSet.GetXml();
        }
    }

    /// <summary>
    /// Uploads user fingerprint records and renumbers them locally with the keys the server sends
    /// back.
    /// </summary>
    class SyncHuellasUsuarios : SyncDocuments
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private HuellasUsuariosModelo  huellasUsuariosModelo;
        

        public SyncHuellasUsuarios(){
            huellasUsuariosModelo = new HuellasUsuariosModelo();
        }

        /// <summary>
        /// Only the Id column of each incoming row is used; the full record is re-read from the
        /// local database before it is sent. The loop ends as soon as resultado is non-empty,
        /// whether a query failed or the server reported an error, so the rows after the first
        /// failure are not sent.
        /// </summary>
        public string SubirHuellas(DataTable huellas)
        {

            clsAccesoDatosGeneral adG = new clsAccesoDatosGeneral();
            clsAccesoDatos ad = new clsAccesoDatos();
            string resultado = "";

            // The connection must be configured with the application and database folder before
            // the first query runs.
            adG.Aplicacion = "WPF";
            adG.DireccionBD = @"C:\Selvenix\PelviVan";
            
            try
            {
                for (int i = 0; i < huellas.Rows.Count && resultado == ""; i++)
                {
                    DataTable Tabla = new DataTable();

                    // This query writes its error text into resultado, which the loop condition
                    // checks. A failure therefore ends the loop after this row.
                    Tabla = adG.RegistroConsultado(out resultado, "SELECT * FROM usuarioshuellas WHERE Id = " + huellas.Rows[i]["Id"].ToString() + ";");

                    DataSet datSet = new DataSet();
                    datSet.Tables.Add(Tabla);
                    // The table name becomes the element name in the XML that the service
                    // receives, and it matches the tabla argument.
                    datSet.Tables[0].TableName = "usuarioshuellas";

                    StringWriter sw = new StringWriter();
                    datSet.WriteXml(sw);

                    string mensaje = sw.ToString();
                    mensaje = serializarBase64(mensaje);

                    string resultadoServidor = "";
                    string xml = "";
                    string tabla = "usuarioshuellas";

                    try
                    {
                        // "opravymx" selects the wsopravy proxy and any other value selects
                        // wsopravypro; both receive the same arguments.
                        if (App.SessionNombreServidor == "opravymx")
                        {
                            wsopravy.selvenix selvenix = new wsopravy.selvenix();
                            resultadoServidor = selvenix.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, tabla, mensaje, "", this.app);
                        } 
                        else
                        {
                            wsopravypro.selvenix opravypro = new wsopravypro.selvenix();
                            resultadoServidor = opravypro.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, tabla, mensaje, "", this.app);
                        }

                        xml = deserializarBase64(resultadoServidor);

                        // Any reply containing "Error" or "error" is returned as the result. Any
                        // other reply is expected to be "newId;newMask".
                        if (!(xml.Contains("Error") || xml.Contains("error")))
                        {
                            string[] info = xml.Split(';');
                            long idNuevo;
                            long mascaraNueva;
                            long idActual;
                            // All three parses must succeed; otherwise the local row is left as it
                            // is and the loop goes on. idActual comes from the first column of the
                            // re-read row.
                            if (info.Length >= 2
                                && long.TryParse(info[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out idNuevo)
                                && long.TryParse(info[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out mascaraNueva)
                                && long.TryParse(Tabla.Rows[0][0].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out idActual))
                            {
                                // Trace: the local row has Id 12 and the reply is "57;1023", so
                                // the statement becomes UPDATE usuarioshuellas SET Id = 57,
                                // Mascara = 1023 WHERE Id = 12. Invariant formatting keeps the
                                // numbers free of group separators.
                                adG.RegistroModificado(out resultado, "UPDATE usuarioshuellas SET Id = " + idNuevo.ToString(CultureInfo.InvariantCulture) + ", Mascara = " + mascaraNueva.ToString(CultureInfo.InvariantCulture) + " WHERE Id = " + idActual.ToString(CultureInfo.InvariantCulture), "");
                            }
                        }
                        else
                            resultado = xml;

                    }
                    catch (Exception E)
                    {
                        // When the call throws, the same payload is checked by
                        // VerificarDatosSubidaBajada and its diagnosis is appended to the returned
                        // message. SessionCargandoDatos is also cleared.
                        string diagnostico = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, mensaje, this.app);
                        xml = "Error al sincronizar cobros, intente de nuevo " + diagnostico;
                        resultado = xml;
                        App.SessionCargandoDatos = "";
                    }

                }
            }
            catch (Exception E)
            {
                // Any other failure, including one from the local queries, returns only the
                // exception message.
                resultado = E.Message;
            }

            return resultado;
        }
    }

    /// <summary>
    /// Uploads sale documents together with their breakdown and tax rows, then keeps the local
    /// records in step with the folios the server assigns.
    /// </summary>
    class SyncVentas : SyncDocuments
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private DocumentoVentaModel DocVenta;
        private DesgloseVentaModel DesVenta;
        private ImpuestosVentaModel ImpVenta;
        private CobroModel Cobros;
        
        public SyncVentas()
        {
            DocVenta = new DocumentoVentaModel();
            DesVenta = new DesgloseVentaModel();
            ImpVenta = new ImpuestosVentaModel();
            Cobros = new CobroModel();
        }

        /// <summary>
        /// Processes every sale changed since syncTime and does not stop on a failure. resultado is
        /// only assigned on errors and is never reset, so it returns the last error seen, or an
        /// empty string when every document was accepted. Documents without breakdown rows are
        /// skipped and reported.
        /// </summary>
        public String init()
        {
            clsAccesoDatos ad = new clsAccesoDatos();
            var dt = DocVenta.getUpdateData(syncTime);
            
            string resultado = "";
            string xml = "";
            string resultadoServidor = "";
            
            foreach (DataRow row in dt.Rows) {

                logger.Info("Obteniendo el desglose y impuestos {0}", row["folio"]);

                var desgloseventa = DesVenta.obtenerDesglose(row["Folio"].ToString());
                var impuestos = ImpVenta.ObtenerImpuestos(row["Folio"].ToString());

                List<DataTable> tablas = new List<DataTable>();
                if (desgloseventa.Rows.Count > 0)
                {
                    // Clone copies only the schema, and ImportRow adds a copy of the row. The
                    // single-row table is therefore not attached to dt or its DataSet and can be
                    // added to a new one.
                    DataTable documentoventa = dt.Clone();
                    documentoventa.Clear();
                    documentoventa.ImportRow(row);
                    documentoventa.TableName = "documentoventa";
                    desgloseventa.TableName = "desgloseventa";
                    impuestos.TableName = "impuestos";

                    tablas.Add(documentoventa);
                    tablas.Add(desgloseventa);
                    tablas.Add(impuestos);

                    // The payload holds three tables: the document row, its breakdown and its
                    // taxes. It is Base64-encoded before it is sent.
                    String subir = datasetToXml(tablas);
                    string folioViejo = row["folio"].ToString();

                    try
                    {
                        if (App.SessionNombreServidor == "opravymx")
                        {
                            wsopravy.selvenix selvenix = new wsopravy.selvenix();
                            subir = serializarBase64(subir);
                            resultadoServidor = selvenix.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "documentoventa", subir, "", this.app);
                        }
                        else
                        {
                            wsopravypro.selvenix opravypro = new wsopravypro.selvenix();
                            subir = serializarBase64(subir);
                            resultadoServidor = opravypro.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "documentoventa", subir, "", this.app);
                        }
                        xml = deserializarBase64(resultadoServidor);
                    }
                    catch (Exception E)
                    {
                        string diagnostico = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, subir, this.app);
                        xml = "Error al sincronizar documentoventa, intente de nuevo " + diagnostico;
                        App.SessionCargandoDatos = "";
                    }

                    // Actualizar los datos del txn por el que regreso el servidor
                    if (xml != "" && !(xml.Contains("Error") || xml.Contains("error")))
                    {
                        logger.Info("Folio viejo {0}, folio nuevo {1}", folioViejo, xml);
                        // The document, breakdown, taxes and payments are all renamed, so the
                        // related rows still share one folio.
                        DocVenta.actualizarDocumentoFolio(folioViejo,xml);
                        DesVenta.actualizarDesgloseVenta(folioViejo,xml);
                        ImpVenta.actualizarImpuestos(folioViejo,xml);
                        Cobros.ActualizarFolioVentaCompra(folioViejo, xml);
                    }
                    else
                        resultado = xml != "" ? xml : "Error al sincronizar documentoventa, intente de nuevo";

                } else {
                    resultado = "Este documento no tiene desglose folio " + row["folio"].ToString();
                    logger.Info("Este documento no tiene desglose folio {0}", row["folio"].ToString());
                } 
                
            }
            return resultado;
        }


        /// <summary>
        /// Resends documentoventa rows paid on or after the last sync day under the "actualizardoc"
        /// table name. It returns "" when no sync date is stored or no row qualifies, and otherwise
        /// stops at the first error.
        /// </summary>
        public String VentasAbonadas() {
            clsAccesoDatos ad = new clsAccesoDatos();

            DataTable ventasAbonadas = new DataTable();
            string resultado = "";
            string xml = "";
            string resultadoServidor = "";
            string fechaSincronizacion = "";
            // The date is read from the table at call time, not taken from the syncTime field set
            // by the constructor.
            fechaSincronizacion = ad.DatoTablas(@"SELECT Valor FROM [Tabla]Configuraciones WHERE Dato ='UltimaSincronizacion'", "");

            if (fechaSincronizacion == "")
                return "";

            fechaSincronizacion = ad.FechaFormateada(fechaSincronizacion);
            // Only the text before the first space is kept, and " 00:00" is added. The filter
            // therefore starts at midnight of the last sync day, whatever time the sync happened.
            string[] Fechas = fechaSincronizacion.Split(' ');

            #region "1.-Ventas abonadas"
            // Folios containing "TMP" are excluded from the resend.
            ventasAbonadas = ad.RegistroConsultado(out resultado, @"SELECT Folio FROM [Tabla]documentoventa WHERE Folio NOT LIKE '%TMP%' AND FechaAbono >'" + Fechas[0] + " 00:00'");

            if (ventasAbonadas.Rows.Count == 0)
                return "";

            for (int i = 0; i < ventasAbonadas.Rows.Count && resultado == ""; i++)
            {

                DataSet datSet = new DataSet();
                DataTable Tabla = new DataTable();
                // The folio is taken from the earlier query; each document is sent as its own
                // single-table payload.
                Tabla = ad.RegistroConsultado(out resultado, "SELECT * FROM [Tabla]documentoventa WHERE Folio='" + ventasAbonadas.Rows[i]["Folio"].ToString() + "'");


                datSet.Tables.Add(Tabla);
                datSet.Tables[0].TableName = "documentoventa";

                StringWriter sw = new StringWriter();
                datSet.WriteXml(sw);

                string mensaje = sw.ToString();
                mensaje = serializarBase64(mensaje);


                try
                {
                    if (App.SessionNombreServidor == "opravymx")
                    {
                        wsopravy.selvenix selvenix = new wsopravy.selvenix();
                        resultadoServidor = selvenix.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "actualizardoc", mensaje, "", this.app);
                    }
                    else
                    {
                        wsopravypro.selvenix opravypro = new wsopravypro.selvenix();
                        resultadoServidor = opravypro.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "actualizardoc", mensaje, "", this.app);
                    }

                    xml = deserializarBase64(resultadoServidor);

                    // Only a reply containing "Error" with a capital E is treated as a failure
                    // here; any other reply text is ignored.
                    if (xml.Contains("Error"))
                        resultado = xml;

                }
                catch (Exception E)
                {
                    // A transport failure gets the same diagnosis as in the other uploads, and
                    // SessionCargandoDatos is cleared.
                    string diagnostico = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, mensaje, this.app);
                    xml = "Error al sincronizar documentoventa, intente de nuevo " + diagnostico;
                    resultado = xml;
                    App.SessionCargandoDatos = "";

                }

            }


            return resultado;

            #endregion

        }

        
    }

}
