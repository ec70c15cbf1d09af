/*
 * Reads cash-box rows from CorteCaja, checks for open boxes, closes the box, and renames a box
 * folio across cortecaja, cortemontos, cobros and pagos. The active box is identified by
 * App.SessionFolioCaja. CerrarCaja and actualizarFolio send each statement through its own
 * RegistroModificado call, so a failure part way leaves the earlier statements applied.
 */
using NLog;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using System.Data;

namespace PelviVan.models
{
    class CorteCajaModel
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private const string tabla = "CorteCaja";
        private const string camposSeleccionados = @"Folio, Estado, SaldoInicial, CajaChica, UsuarioApertura, FechaApertura, SaldoInicial ";
        private clsAccesoDatos ad;
        /// <summary>
        /// Shared out target for the methods that don't declare their own error local.
        /// </summary>
        string error = "";

        public CorteCajaModel()
        {
            ad = new clsAccesoDatos();
        }

        public DataTable obtenerCaja(string folio)
        {
            string sql = string.Format("SELECT {0} FROM [Tabla]{1} WHERE Folio = '{2}'", camposSeleccionados, tabla, Escapar(folio));

            DataTable registros = ad.RegistroConsultado(out error, sql);

            return registros;
        }
        /// <summary>
        /// Unlike obtenerCaja, returns every column of the matching row.
        /// </summary>
        public DataTable obtenerCajaFolio(string Folio)
        {
            string query = "SELECT * FROM [Tabla]cortecaja WHERE Folio = '" + Escapar(Folio) + "'";
            return ad.RegistroConsultado(out error, query);
        }
        public DataTable obtenerCajas()
        {
            string error = "";
            string queryCortecaja = "SELECT Folio, Estado, SaldoInicial, CajaChica, UsuarioApertura, FechaApertura, SaldoInicial  FROM [Tabla]CorteCaja WHERE Folio LIKE '%TMP%'";
            DataTable listaCajas = new DataTable();
            listaCajas = ad.RegistroConsultado(out error, queryCortecaja);
            return listaCajas;
        }

        public bool CajasActivas()
        {
            bool activas = false;
            // Any row whose Estado differs from Cerrada counts as active, so a single open box
            // makes this return true.
            string queryCajasActivas = "SELECT * FROM [Tabla]cortecaja WHERE Estado<>'Cerrada'";
            DataTable regCajasActivas = new DataTable();
            regCajasActivas = ad.RegistroConsultado(out error, queryCajasActivas);
            if (regCajasActivas.Rows.Count > 0)
                activas = true;
            return activas;
        }
        public string obtenerCajaActiva()
        {
            // Returns the session folio when a cortecaja row with it exists. Otherwise it returns
            // whatever DatoTablas gives for no match.
            string queryCajaActivas = "SELECT Folio FROM [Tabla]cortecaja WHERE Folio='" + Escapar(App.SessionFolioCaja) + "'";
            string Folio = ad.DatoTablas(queryCajaActivas, "");
            return Folio;
        }

        public void CerrarCaja()
        {
            string queryCerrarCaja = "";
            // Removes every cortecaja and cortemontos row and every cobro whose folio lacks TMP.
            // It then blanks FolioCaja on the cobros that remain, which are the TMP ones. The
            // results of all four statements are ignored.
            queryCerrarCaja = "DELETE FROM [Tabla]cortecaja ";
            ad.RegistroModificado(queryCerrarCaja, "", "");
            queryCerrarCaja = "DELETE FROM [Tabla]cortemontos ";
            ad.RegistroModificado(queryCerrarCaja, "", "");
            queryCerrarCaja = "DELETE FROM [Tabla]cobros WHERE Folio NOT LIKE '%TMP%'";
            ad.RegistroModificado(queryCerrarCaja, "", "");
            queryCerrarCaja = "UPDATE [Tabla]cobros SET FolioCaja=''";
            ad.RegistroModificado(queryCerrarCaja, "", "");
        }

        public DataTable obtenerCajasCerradas(string date)
        {
            string error = "";
            string query = "SELECT * FROM [Tabla]" + tabla + " WHERE Estado='" + "Cerrada" + "'";
            DataTable registrosDataTable = new DataTable();
            registrosDataTable = ad.RegistroConsultado(out error, query);
            return registrosDataTable;
        }

        public bool actualizarFolio(string oldFolio, string newFolio)
        {
            string fechaActual = ad.FechaActual();
            // The new folio is applied to the box itself, to its cortemontos rows through
            // FolioCorte, and to the cobros and pagos that reference it through FolioCaja.
            string query = "UPDATE [Tabla]CorteCaja SET Folio='" + Escapar(newFolio) + "' WHERE Folio='" + Escapar(oldFolio) + "'";
            string msgError = ad.RegistroModificado(query, "", "");

            query= "UPDATE [Tabla]cortemontos SET FolioCorte='" + Escapar(newFolio) + "' WHERE FolioCorte='" + Escapar(oldFolio) + "'";
            msgError = ad.RegistroModificado(query, "", "");

            query = "UPDATE [Tabla]cobros SET FolioCaja='" + Escapar(newFolio) + "' WHERE FolioCaja='" + Escapar(oldFolio) + "'";
            msgError = ad.RegistroModificado(query, "", "");

            query = "UPDATE [Tabla]pagos SET FolioCaja='" + Escapar(newFolio) + "' WHERE FolioCaja='" + Escapar(oldFolio) + "'";
            msgError = ad.RegistroModificado(query, "", "");

            // msgError is overwritten by each statement, so the returned bool and the log entry
            // reflect only the last update, the one on pagos.
            if (msgError == "")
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
