/*
 * Reads the amount rows of one register session by FolioCorte, renames that folio, and deletes
 * records that already carry final folios across several tables. Every method builds SQL text
 * whose quoted values pass through Escapar and runs it on the single clsAccesoDatos created in the
 * constructor. The data layer reports failure as a non-empty error string.
 */
using NLog;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using System.Data;

namespace PelviVan.models
{
    /// <summary>
    /// Amounts per register session, linked to cortecaja through FolioCorte.
    /// </summary>
    class CorteMontosModel
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private const string tabla = "CorteMontos";
        private clsAccesoDatos ad;

        public CorteMontosModel()
        {
            ad = new clsAccesoDatos();
        }

        /// <summary>
        /// Despite the parameter name, the value is matched against FolioCorte, so pass a session
        /// folio. On error the message is logged and the data layer's table is still returned.
        /// </summary>
        public DataTable obtenerCorteMonto(string folioDocumento)
        {
            string sql = string.Format("SELECT * FROM [Tabla]{0} WHERE FolioCorte = '{1}'", tabla, Escapar(folioDocumento));

            string error = "";
            DataTable regsitros = ad.RegistroConsultado(out error, sql);

            if (error != "")
                logger.Error(error, "Error obteniendo los registro a sincronizar Documento {0}", tabla);

            return regsitros;
        }

        /// <summary>
        /// Success is judged only by an empty error string from RegistroModificado. Call this with
        /// the same folios given to the cortecaja rename so the amounts stay linked to their
        /// session.
        /// </summary>
        public bool actuliazarCorteMontos(string oldFolio, string newFolio)
        {
            // Along with the folio, FechaModificacion is stamped with the current date, without a
            // time part.
            string sql = "UPDATE [Tabla]CorteMontos SET FolioCorte = '" + Escapar(newFolio) + "', FechaModificacion = CONVERT(date, GETDATE()) WHERE FolioCorte = '" + Escapar(oldFolio) + "'";

            string error = ad.RegistroModificado(sql, "", "");

            if (error == "")
            {
                logger.Info("Actualizado correctamente el FolioCorte, FolioCorteViejo {0} FolioCorteNuevo {1}", oldFolio, newFolio);
                return true;
            }
            else
            {
                logger.Error("Error actualizando el FolioCorte, FolioCorteViejo {0} FolioCorteNuevo {1}", oldFolio, newFolio);
                return false;
            }

        }

        /// <summary>
        /// Removes records that already carry final folios. Sales are deleted only when Saldo is 0,
        /// but their items and taxes are deleted by folio alone. Each delete runs even if the
        /// previous one failed.
        /// </summary>
        public void BorrarDatos()
        {
            string sql = "DELETE FROM [Tabla]documentoventa WHERE Saldo = 0 AND Folio NOT LIKE '%TMP%'";
            ad.RegistroModificado(sql, "", "");

            sql = "DELETE FROM [Tabla]desgloseventa WHERE FolioDocumento NOT LIKE '%TMP%'";
            ad.RegistroModificado(sql, "", "");

            sql = "DELETE FROM [Tabla]impuestosventa WHERE FolioDocumento NOT LIKE '%TMP%'";
            ad.RegistroModificado(sql, "", "");

            // Collections and payments are kept if any one of their three folios is still TMP. For
            // example, a collection with a final Folio and sale but a TMP FolioCaja survives.
            sql = "DELETE FROM [Tabla]cobros WHERE Folio NOT LIKE '%TMP%' AND FolioVentaCompra NOT LIKE '%TMP%' AND FolioCaja NOT LIKE '%TMP%'";
            ad.RegistroModificado(sql, "", "");

            sql = "DELETE FROM [Tabla]pagos WHERE Folio NOT LIKE '%TMP%' AND FolioVentaCompra NOT LIKE '%TMP%' AND FolioCaja NOT LIKE '%TMP%'";
            ad.RegistroModificado(sql, "", "");

            // TMP sessions and their amounts are kept, because only final folios match here.
            sql = "DELETE FROM [Tabla]cortecaja WHERE Folio NOT LIKE '%TMP%' ";
            ad.RegistroModificado(sql, "", "");

            sql = "DELETE FROM [Tabla]cortemontos WHERE FolioCorte NOT LIKE '%TMP%'";
            ad.RegistroModificado(sql, "", "");
        }

        /// <summary>
        /// Escapes each value placed inside a '...' literal. For example, T'1 is written as T''1,
        /// and null stays null.
        /// </summary>
        private static string Escapar(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
    }
}
