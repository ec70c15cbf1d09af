/*
 * Reads and renames the breakdown rows of a sale in DesgloseVenta, matched by FolioDocumento.
 * Values go through Escapar, and the rename reports success as a bool based on the error string
 * from RegistroModificado.
 */
using NLog;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using System.Data;

namespace PelviVan.models
{
    internal class DesgloseVentaModel
    {
        private const string tabla = "DesgloseVenta";
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private clsAccesoDatos ad;

        public DesgloseVentaModel()
        {
            ad = new clsAccesoDatos();
        }

        public DataTable obtenerDesglose(string folioDocumento)
        {
            string sql = string.Format("SELECT * FROM [Tabla]{0} WHERE FolioDocumento = '{1}'", tabla, Escapar(folioDocumento));

            string error = "";
            DataTable registros = ad.RegistroConsultado(out error, sql);

            // On error the failure is logged and the table from RegistroConsultado is still
            // returned.
            if (error != "")
                logger.Error(error, "Error obteniendo los registro a sincronizar Documento {0}", tabla);

            return registros;
        }

        public bool actualizarDesgloseVenta(string oldFolio, string newFolio)
        {

            // Every breakdown row of the old document moves to the new folio in a single
            // statement. The result is true only when RegistroModificado returns an empty string.
            string sql = "UPDATE [Tabla]DesgloseVenta SET FolioDocumento='" + Escapar(newFolio) + "' WHERE FolioDocumento='" + Escapar(oldFolio) + "'";

            string error = ad.RegistroModificado(sql, "", "");

            if (error == "")
            {
                logger.Info("Actualizado correctamente el Folio, FolioDocumentoViejo {0} FolioDocumentoNuevo {1}", oldFolio, newFolio);
                return true;
            }
            else
            {
                logger.Error("Error actualizando el Folio, FolioDocumentoViejo {0} FolioDocumentoNuevo {1}", oldFolio, newFolio);
                return false;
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
