/*
 * Reads pending sale documents, renames a document's folio and reads its balance in
 * DocumentoVenta. Each method builds one SQL statement, and values placed in quotes pass through
 * Escapar.
 */
using NLog;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using System.Data;

namespace PelviVan.models
{
    class DocumentoVentaModel
    {
        private const string tabla = "DocumentoVenta";
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private clsAccesoDatos ad;
        private string error = "";


        public DocumentoVentaModel()
        {
            ad = new clsAccesoDatos();
        }

        public DataTable getUpdateData(string date)
        {
            string error = "";
            // Selects documents whose folio still contains TMP and whose Estado is not Capturando,
            // oldest FechaCreacion first.
            string queryDocumentos = "SELECT * FROM [Tabla]documentoventa WHERE Folio LIKE'%TMP%' AND Estado<>'Capturando' ORDER BY FechaCreacion ASC";
            DataTable Documentos = ad.RegistroConsultado(out error, queryDocumentos);
            if (error != "")
                logger.Error(error, "Error obteniendo los registro a sincronizar Documento {0}", tabla);
            return Documentos;
        }

        public bool actualizarDocumentoFolio(string oldFolio, string newFolio)
        {
            // Folio and FolioVentaCompra both receive the new folio, and rows are matched on Folio
            // only.
            string sql = "UPDATE [Tabla]DocumentoVenta SET Folio='" + Escapar(newFolio) + "', FolioVentaCompra='" + Escapar(newFolio) + "' WHERE Folio='" + Escapar(oldFolio) + "'";

            string error = ad.RegistroModificado(sql, "", "");

            if (error == "")
            {

                logger.Info("Actualizado correctamente el Folio, folioViejo {0} Folionuevo {1}", oldFolio, newFolio);

                return true;
            }
            else
            {
                logger.Error("Error actualizando el Folio, folioViejo {0} Folionuevo {1}", oldFolio, newFolio);

                return false;
            }

        }

        public double obtenerSaldo(string folio)
        {
            string sql = string.Format("SELECT Saldo FROM [Tabla]{0} WHERE Folio = '{1}'", tabla, Escapar(folio));

            DataTable regs = ad.RegistroConsultado(out error, sql);

            if (regs.Rows.Count > 0)
            {
                return System.Convert.ToDouble(regs.Rows[0]["Saldo"]);
            }
            else
            {
                logger.Error("Error obteniendo el saldo Folio documentoVenta {0}", folio);
                return 0;
            }
        }

        /// <summary>
        /// Doubles single quotes, e.g. a'b becomes a''b, and leaves null as null.
        /// </summary>
        private static string Escapar(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
    }
}
