/*
 * Fetches ClientesHuellas rows created or modified at or after the UltimaSincronizacion value read
 * from configuration.
 */
using NLog;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using System.Data;

namespace PelviVan.models
{
    class HuellasModelo
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private clsAccesoDatos ad;
        private string error;

        public HuellasModelo()
        {
            ad = new clsAccesoDatos();
        }

        public DataTable ObtenerHuellas()
        {
            DataTable rsCliente = new DataTable();
            // The configuration value is read twice, once for each condition, and placed inside
            // quotes exactly as read.
            var query = "SELECT * FROM [Tabla]ClientesHuellas WHERE FechaCreacion >= '" + ad.DatoConfiguracion("UltimaSincronizacion", "", "") + "' OR " +
                "FechaModificacion >= '" + ad.DatoConfiguracion("UltimaSincronizacion", "", "") + "';";

            rsCliente = ad.RegistroConsultado(out error, query);
            return rsCliente;
        }

    }
}
