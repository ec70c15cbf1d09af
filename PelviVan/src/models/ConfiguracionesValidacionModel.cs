/*
 * Looks up the validation configured for Venta documents whose Predeterminado is Cobranza and
 * formats it as Id and Validacion joined by " - ".
 */
using NLog;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using System.Data;

namespace PelviVan.models
{
    internal class ConfiguracionesValidacionModel
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private static string tabla = "ConfiguracionesValidacion";
        private const string documentoDefault = "Venta";
        private const string predeterminadoDefault = "Cobranza";
        private const string camposSeleccionados = "Id, Validacion";
        private string error;
        private clsAccesoDatos ad;

        public ConfiguracionesValidacionModel()
        {
            ad = new clsAccesoDatos();
        }

        public string obtenerConfiguracionValidacion()
        {
            string sql = string.Format("SELECT {0} FROM [Tabla]{1} WHERE Documento='{2}' AND Predeterminado='{3}'", camposSeleccionados, tabla, documentoDefault, predeterminadoDefault);

            DataTable registrosB = ad.RegistroConsultado(out error, sql);

            if (registrosB.Rows.Count > 0)
            {
                // Only the first matching row is used. Id 3 with Validacion X gives "3 - X". No
                // matching row gives an empty string and an error log entry.
                return registrosB.Rows[0]["Id"] + " - " + registrosB.Rows[0]["Validacion"].ToString();
            }
            else
            {
                logger.Error("Error obteniendo la configuracion validacion");
                return "";
            }
        }
    }
}
