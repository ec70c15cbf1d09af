/*
 * init uploads each pending inventory entry on its own. The header row is copied into a one-row
 * table, and its detail and tax rows are fetched by the old folio. The three tables are turned
 * into base64 XML with the helpers inherited from SyncDocuments. They are sent through
 * wsDescargaXml with the SubirDatos action and the session credentials. The reply decides between
 * renaming the folio locally and recording an error.
 */
using DrasaLor.clsSelvenix;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace PelviVan.controllers
{
    /// <summary>
    /// Sube al servidor las entradas de inventario con folio temporal (TMP), cada una con su
    /// desglose e impuestos, y les pone el folio que regresa el servidor. Como SyncVentas, una
    /// entrada que falla no detiene las demas y se regresa el ultimo error.
    /// </summary>
    class SyncEntradas : SyncDocuments
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public string init()
        {
            clsAccesoDatos ad = new clsAccesoDatos();
            string resultado = "";
            string Error;
            // Only temporary folios that are no longer being captured are picked, oldest first; a
            // query error ends the run before anything is sent.
            DataTable entradas = clsConsultasParametros.Consultar(out Error, "SELECT * FROM [Tabla]documentoentrada WHERE Folio LIKE '%TMP%' AND Estado <> 'Capturando' ORDER BY FechaCreacion");
            if (Error != "")
                return "Error obteniendo las entradas " + Error;

            foreach (DataRow row in entradas.Rows)
            {
                string folioViejo = row["Folio"].ToString();
                // Clone copies only the schema, so ImportRow gives a table holding just this
                // entry's header.
                DataTable documentoentrada = entradas.Clone();
                documentoentrada.ImportRow(row);
                documentoentrada.TableName = "documentoentrada";
                DataTable desgloseentrada = clsConsultasParametros.Consultar(out Error, "SELECT * FROM [Tabla]desgloseentrada WHERE FolioDocumento = @Folio", new SqlParameter("@Folio", folioViejo));
                desgloseentrada.TableName = "desgloseentrada";
                DataTable impuestos = clsConsultasParametros.Consultar(out Error, "SELECT * FROM [Tabla]impuestosentrada WHERE FolioDocumento = @Folio", new SqlParameter("@Folio", folioViejo));
                impuestos.TableName = "impuestos";

                string subir = serializarBase64(datasetToXml(new List<DataTable> { documentoentrada, desgloseentrada, impuestos }));
                string xml;
                try
                {
                    xml = deserializarBase64(ad.wsDescargaXml(out Error, "SubirDatos", "", App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "documentoentrada", "", subir));
                    // A service error is raised so that it takes the same path as a thrown
                    // exception.
                    if (Error != "") throw new Exception(Error);
                }
                catch (Exception E)
                {
                    logger.Error(E, "Error subiendo la entrada {0}", folioViejo);
                    // The fallback text always contains "Error", so the entry is reported below
                    // and keeps its TMP folio for the next run.
                    xml = "Error al sincronizar documentoentrada, intente de nuevo " + ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, subir, this.app);
                    App.SessionCargandoDatos = "";
                }

                // Cualquier respuesta no vacia sin "Error" es el folio nuevo de la entrada.
                if (xml != "" && !(xml.Contains("Error") || xml.Contains("error")))
                {
                    logger.Info("Entrada folio viejo {0}, folio nuevo {1}", folioViejo, xml);
                    // One batch moves the old folio to the new one in the header, including
                    // FolioSalidaEntrada, and in the detail and tax rows, so all three stay
                    // linked.
                    clsConsultasParametros.Modificar("UPDATE [Tabla]documentoentrada SET Folio = @Nuevo, FolioSalidaEntrada = @Nuevo WHERE Folio = @Viejo; " +
                        "UPDATE [Tabla]desgloseentrada SET FolioDocumento = @Nuevo WHERE FolioDocumento = @Viejo; " +
                        "UPDATE [Tabla]impuestosentrada SET FolioDocumento = @Nuevo WHERE FolioDocumento = @Viejo",
                        new SqlParameter("@Nuevo", xml), new SqlParameter("@Viejo", folioViejo));
                }
                else
                    resultado = xml != "" ? xml : "Error al sincronizar documentoentrada, intente de nuevo";
            }
            return resultado;
        }
    }
}
