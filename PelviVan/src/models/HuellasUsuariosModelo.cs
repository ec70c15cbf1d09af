/*
 * Fetches usuarioshuellas rows created or modified since the UltimaSincronizacion setting, using
 * clsAccesoDatosGeneral rather than clsAccesoDatos.
 */
using NLog;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using System.Data;

namespace PelviVan.models
{
    class HuellasUsuariosModelo
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private clsAccesoDatosGeneral ad;

        public HuellasUsuariosModelo()
        {
            ad = new clsAccesoDatosGeneral();
        }

        public DataTable ObtenerHuellas()
        {
            var error = "";
            DataTable rsCliente = new DataTable();
            // Aplicacion and DireccionBD are set before every query, so both DatoConfiguracion and
            // RegistroConsultado run with them in place.
            ad.Aplicacion = "WPF";
            ad.DireccionBD = "C:\\Selvenix\\PelviVan";
            // Unlike the other models, the table name carries no [Tabla] prefix. error is
            // overwritten by each call.
            var query = "SELECT * FROM usuarioshuellas WHERE FechaCreacion >= '" + ad.DatoConfiguracion(out error,"UltimaSincronizacion", "") + "' OR " +
                "FechaModificacion >= '" +  ad.DatoConfiguracion(out error, "UltimaSincronizacion", "")  + "';";

            rsCliente = ad.RegistroConsultado(out error, query);
            return rsCliente;
        }

    }
}
