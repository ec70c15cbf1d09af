/*
 * Reads and updates rows of the clientes table by customer code. It builds SQL text with
 * string.Format and sends it through the clsAccesoDatos created for each instance. Every text
 * value placed inside quotes first passes through Escapar. An empty error string from the data
 * layer is read as success.
 */
using NLog;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using System;
using System.Data;

namespace PelviVan.models
{
    class ClienteModelo
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private const string tabla = "clientes";
        private const string camposSeleccionados = "*";
        /// <summary>
        /// Filled by the out parameter of RegistroConsultado and shared by buscarCliente and
        /// obtenerPrecioPreferente, so it holds the error text of the most recent query.
        /// </summary>
        private string error;
        private clsAccesoDatos ad;

        public ClienteModelo()
        {
            ad = new clsAccesoDatos();
        }

        public DataTable buscarCliente(string codigo)
        {
            DataTable registros = new DataTable();

            string condiciones = string.Format("Codigo = '{0}'", Escapar(codigo));
            string sql = string.Format("SELECT {0} FROM [Tabla]{1} WHERE {2}", camposSeleccionados, tabla, condiciones);
            registros = ad.RegistroConsultado(out error, sql);
            // The table is returned even when an error was reported, so callers receive whatever
            // RegistroConsultado handed back and must not take a non-empty table as proof of
            // success.
            if (error != "")
            {
                logger.Error(error, "Error obteniendo al cliente Codgio {0}", codigo);
            }

            return registros;
        }

        public string cambiarPrecioPreferente(string codigoCliente, string pPreferente)
        {
            string sql = string.Format("UPDATE [Tabla]{0} SET PrecioPreferente = '{1}' WHERE Codigo = '{2}'", tabla, Escapar(pPreferente), Escapar(codigoCliente));

            string error = ad.RegistroModificado(sql, "", "");

            // On success the caller gets back the value it passed in. On failure it gets an empty
            // string, which looks the same as a successful update to an empty price.
            if (error == "")
            {
                return pPreferente;
            }
            else
            {
                logger.Debug("Error actulizando el PrecioPreferente, CodigoCliente {0}, PrecioPreferente {1}", codigoCliente, pPreferente);
                return "";
            }

        }

        public string obtenerPrecioPreferente(string codigoCliente)
        {
            string sql = string.Format("SELECT PrecioPreferente FROM [Tabla]{0} WHERE Codigo = '{1}'", tabla, Escapar(codigoCliente));

            DataTable registros = ad.RegistroConsultado(out error, sql);

            // The error field is not checked first. With no matching customer, Rows[0] throws
            // IndexOutOfRangeException.
            return registros.Rows[0]["PrecioPreferente"].ToString();
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its SQL literal, e.g. a'b becomes
        /// a''b. Null passes through unchanged, and string.Format then renders it as empty text.
        /// </summary>
        private static string Escapar(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
    }
}
