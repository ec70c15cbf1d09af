/*
 * Reads or writes one caller-named column of a customer's clientesDireccion row, selected by
 * CodigoCliente. Values are quoted after Escapar, and a failed update is both logged and shown to
 * the user before an empty string is returned.
 */
using NLog;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using System.Data;
using System.Windows;

namespace PelviVan.models
{
    class ClientesDireccionModel
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private const string tabla = "clientesDireccion";
        private const string camposSeleccionados = "*";
        private string error;
        private clsAccesoDatos ad;

        public ClientesDireccionModel()
        {
            ad = new clsAccesoDatos();
        }

        /// <summary>
        /// campoParaBuscar is used twice: as the SELECT list and as the column key read from the
        /// first row, so it must be one plain column name. When no row matches, the result is an
        /// empty string.
        /// </summary>
        public string buscarClienteDireccionAttr(string codigoCliente, string campoParaBuscar)
        {
            string sql = string.Format("SELECT {0} FROM [Tabla]{1} WHERE CodigoCliente = '{2}'", campoParaBuscar, tabla, Escapar(codigoCliente));

            DataTable registros = ad.RegistroConsultado(out error, sql);

            if (registros.Rows.Count > 0)
            {
                string valor = registros.Rows[0][campoParaBuscar].ToString();
                return valor;
            }
            return "";
        }


        public string cambiarClienteDireccion(string codigoCliente, string campoParaActualizar, string valor)
        {
            // The column name goes into the statement as given. Only the value and the customer
            // code pass through Escapar.
            string sql = string.Format("UPDATE [Tabla]{0} SET {1} = '{2}' WHERE CodigoCliente = '{3}'", tabla, campoParaActualizar, Escapar(valor), Escapar(codigoCliente));

            string error = ad.RegistroModificado(sql, "", "");

            // Failure is logged at debug level and also shown in a modal MessageBox before the
            // empty string is returned. Callers cannot tell a failure from a successful update to
            // an empty value.
            if (error == "")
            {
                return valor;
            }
            else
            {
                logger.Debug("Error actuliazado {0}, Valor {1}, CodigoCliente {2}", campoParaActualizar, valor, codigoCliente);
                MessageBox.Show("Error actualizando " + campoParaActualizar);
                return "";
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
