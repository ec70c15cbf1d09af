/*
 * Queries and rewrites rows of the Cobros table, and of pagos for one rename. Its list queries
 * classify cobros by whether their folio, the folio of the linked sale and the cash-box folio
 * contain the text TMP. Those queries join Cobros to documentoventa on FolioVentaCompra and to
 * desgloseventa on the sale folio, and split the cobros by whether the sale has breakdown rows.
 * The folio methods each rewrite one column from an old value to a new one and report success as a
 * bool, where an empty string from RegistroModificado counts as success.
 */
using NLog;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using System;
using System.Data;

namespace PelviVan.models
{
    internal class CobroModel
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private const string tabla = "Cobros";
        private const string camposSeleccionados = "Folio";
        private string error;
        private clsAccesoDatos ad;

        public CobroModel()
        {
            ad = new clsAccesoDatos();
        }

        public string folioConsecutivo()
        {
            string sql = string.Format("SELECT MAX({0}) FROM [Tabla]{1}", camposSeleccionados, tabla);
            DataTable registros = ad.RegistroConsultado(out error, sql);

            if (registros.Rows.Count == 0)
            {
                return "1";
            }

            return "";
        }

        public bool actualizarAbonoTotalGrupo(string folio)
        {

            // Every row in the group gets the same total. Two rows with FolioGrupo G and
            // abonoTotal 100 and 50 both end up with abonoTotalGrupo 150. The folio fills both the
            // subquery filter and the outer filter.
            string sql = string.Format("UPDATE [Tabla]{0} SET abonoTotalGrupo = (SELECT SUM(abonoTotal) FROM [Tabla]{0} WHERE FolioGrupo = '{1}') WHERE FolioGrupo = '{1}'", tabla, Escapar(folio));

            string error = ad.RegistroModificado(sql, "", "");

            if (error == "")
            {
                logger.Info("Actualizacion correcta del Abono total grupo con Folio {0}", folio);
                return true;
            }
            else
            {
                logger.Error("Error actualizando el abono total grupo Folio {0}", folio);
                return false;
            }
        }

        public bool actualizarFolio(string oldFolio, string newFolio)
        {

            string sql = "UPDATE [Tabla]Cobros SET Folio='" + Escapar(newFolio) + "' WHERE Folio='" + Escapar(oldFolio) + "'";

            string error = ad.RegistroModificado(sql, "", "");

            if (error == "")
            {
                logger.Info("Actualizado correctamente el Folio del Cobro, folioViejo {0} Folionuevo {1}", oldFolio, newFolio);
                return true;
            }
            else
            {
                logger.Error("Error actualizando el Folio del Cobro, folioViejo {0} Folionuevo {1}", oldFolio, newFolio);
                return false;
            }
        }

        public bool ActualizarFolioPago(string oldFolio, string newFolio)
        {

            // In pagos, both Folio and FolioGrupo take the new folio, but rows are matched on
            // Folio alone.
            string sql = "UPDATE [Tabla]pagos SET Folio='" + Escapar(newFolio) + "', FolioGrupo='" + Escapar(newFolio) + "' WHERE Folio='" + Escapar(oldFolio) + "'";

            string error = ad.RegistroModificado(sql, "", "");

            if (error == "")
            {
                logger.Info("Actualizado correctamente el Folio del Pago, folioViejo {0} Folionuevo {1}", oldFolio, newFolio);
                return true;
            }
            else
            {
                logger.Error("Error actualizando el Folio del Pago, folioViejo {0} Folionuevo {1}", oldFolio, newFolio);
                return false;
            }
        }

        public bool ActualizarFolioVentaCompra(string oldFolio, string newFolio)
        {
            // Unlike the other folio updates in this class, this one writes no log entry for
            // either outcome.
            string sql = "UPDATE [Tabla]Cobros SET FolioVentaCompra='" + Escapar(newFolio) + "' WHERE FolioVentaCompra='" + Escapar(oldFolio) + "'";
            string error = ad.RegistroModificado(sql, "", "");
            if (error == "")
                return true;
            else
                return false;
        }

        public bool actualizarFolioGrupo(string oldFolio, string newFolio)
        {

            string sql = "UPDATE [Tabla]Cobros SET FolioGrupo = '" + Escapar(newFolio) + "' WHERE FolioGrupo = '" + Escapar(oldFolio) + "'";

            string error = ad.RegistroModificado(sql, "", "");

            if (error == "")
            {
                logger.Info("Actualizado correctamente el FolioGrupo del Cobro, folioViejo {0} Folionuevo {1}", oldFolio, newFolio);
                return true;
            }
            else
            {
                logger.Error("Error actualizando el FolioGRupo  del Cobro, folioViejo {0} Folionuevo {1}", oldFolio, newFolio);
                return false;
            };
        }

        public DataTable obtenerCobros()
        {

            string error = "";
            // Keeps cobros whose own folio and whose sale folio both still contain TMP while the
            // sale's FolioCaja does not. The sale must also have at least one desgloseventa row.
            // DISTINCT removes the repeats that the join creates when a sale has several breakdown
            // rows.
            string queryCobros = "SELECT DISTINCT c.* FROM [Tabla]Cobros c " +
                                 "INNER JOIN [Tabla]documentoventa v ON c.FolioVentaCompra=v.Folio " +
                                 "INNER JOIN [Tabla]desgloseventa d ON v.Folio=d.FolioDocumento " +
                          "WHERE c.Folio LIKE '%TMP%' AND v.Folio LIKE '%TMP%' AND v.FolioCaja NOT LIKE '%TMP%' ";
            DataTable listaCobros = ad.RegistroConsultado(out error, queryCobros);
            if (error != "")
                logger.Error(error, "Error obteniendo los cobros");
            return listaCobros;

        }

        public DataTable obtenerCobranza()
        {
            string error = "";
            // The LEFT JOIN with d.Id IS NULL keeps only cobros whose sale has no desgloseventa
            // rows, and the sale folio must no longer contain TMP. GROUP BY c.Folio returns one
            // row per cobro folio.
            string queryCobranza = "SELECT c.* FROM [Tabla]Cobros c " +
                                   "INNER JOIN [Tabla]documentoventa v ON c.FolioVentaCompra=v.Folio " +
                                 " LEFT JOIN [Tabla]desgloseventa d ON v.Folio=d.FolioDocumento " +
                                 "WHERE c.Folio LIKE '%TMP%' AND v.Folio NOT LIKE '%TMP%' AND d.Id IS NULL GROUP BY c.Folio";
            DataTable listaCobranza = ad.RegistroConsultado(out error, queryCobranza);
            if (error != "")
                logger.Error(error, "Error obteniendo el listado de cobranza");
            return listaCobranza;
        }

        public DataTable obtenerCobrosSubidos()
        {
            string error = "";
            // Same shape as obtenerCobranza, but the INNER JOIN with d.Id IS NOT NULL keeps only
            // cobros whose sale has breakdown rows. GROUP BY again gives one row per cobro folio.
            string queryCobrosSubidos = "SELECT c.* FROM [Tabla]Cobros c " +
                                        "INNER JOIN [Tabla]documentoventa v ON c.FolioVentaCompra=v.Folio " +
                                        "INNER JOIN [Tabla]desgloseventa d ON v.Folio=d.FolioDocumento " +
                                        "WHERE c.Folio LIKE '%TMP%' AND v.Folio NOT LIKE '%TMP%' AND d.Id IS NOT NULL GROUP BY c.Folio";
            DataTable listaCobrosSubidos = ad.RegistroConsultado(out error, queryCobrosSubidos);
            if (error != "")
                logger.Error(error, "Error obteniendo el listado de cobros subidos");
            return listaCobrosSubidos;
        }

        public DataTable ConsultarCobros()
        {
            DataTable pTablaOrigen = new DataTable();
            try
            {
                // Before querying, TMP cash-box folios on cobros are replaced with the session
                // folio, but only when that folio is non-empty and free of TMP. This must run
                // first so those rows pass the FolioCaja filter below. Any exception here,
                // including a null session folio, is swallowed and the query still runs.
                if (!App.SessionFolioCaja.ToString().Contains("TMP") && App.SessionFolioCaja.ToString() != "")
                    ad.RegistroModificado("UPDATE [Tabla]cobros SET FolioCaja='" + Escapar(App.SessionFolioCaja) + "' WHERE FolioCaja LIKE '%TMP%'", "", "");
            }
            catch { }
            // Selects cobros whose own folio still contains TMP while both their sale folio and
            // their cash-box folio do not.
            string query = "SELECT * FROM [Tabla]cobros WHERE Folio LIKE '%TMP%' AND FolioVentaCompra NOT LIKE '%TMP%' AND FolioCaja NOT LIKE '%TMP%'";
            string error = "";
            // If the query throws, the empty DataTable created at the top is returned.
            try
            {
                pTablaOrigen = ad.RegistroConsultado(out error, query);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return pTablaOrigen;
        }

        /// <summary>
        /// For each row, overwrites FolioVentaCompra with the value currently stored for that row's
        /// Folio, using one query per row through a separate clsAccesoDatos. The table passed in is
        /// changed in place and returned, and it must have Folio and FolioVentaCompra columns.
        /// </summary>
        public DataTable ActualizarConsulta(DataTable Tabla)
        {
            clsAccesoDatos clsADL = new clsAccesoDatos();
            for (int i = 0; i < Tabla.Rows.Count; i++)
                Tabla.Rows[i]["FolioVentaCompra"] = clsADL.DatoTablas("SELECT FolioVentaCompra FROM [Tabla]cobros WHERE Folio='" + Escapar(Tabla.Rows[i]["Folio"].ToString()) + "'", "");
            return Tabla;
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
