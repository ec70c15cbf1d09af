/*
 * Returns the Codigo of every row in the Rutas table as a list of strings.
 */
using NLog;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using System.Collections.Generic;
using System.Data;

namespace PelviVan.models
{
    class RutasModel
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private const string tabla = "Rutas";
        private const string camposSeleccionados = "Codigo";
        private string error;
        private clsAccesoDatos ad;

        public RutasModel()
        {
            ad = new clsAccesoDatos();
        }

        public List<string> obtenerRutas()
        {

            // An empty table gives an empty list.
            List<string> rutas = new List<string>();

            string sql = string.Format("SELECT {0} FROM [Tabla]{1}", camposSeleccionados, tabla);

            DataTable registros = ad.RegistroConsultado(out error, sql);

            if (registros.Rows.Count >= 0)
            {
                for (int i = 0; i < registros.Rows.Count; i++)
                {
                    // camposSeleccionados names the single selected column, so it also serves as
                    // the column key here. Codes keep the row order of the result, and a null code
                    // becomes an empty string.
                    string ruta = registros.Rows[i][camposSeleccionados].ToString();
                    rutas.Add(ruta);
                }
            }
            else
            {
                rutas.Add("");
            }

            return rutas;
        }
    }
}
