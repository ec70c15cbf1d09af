/*
 * Reads and writes values of the Configuraciones table keyed by Dato, Referencia and Usuario,
 * where Referencia and Usuario default to empty strings. Checkbox settings are stored as text and
 * turned into bool by parseConfiguracionValor, while other settings come back as raw strings. Two
 * date-filtered queries split changed rows into general ones with an empty Usuario and per-user
 * ones.
 */
using NLog;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using System;
using System.Data;
using System.Windows;

namespace PelviVan.models
{
    class ConfiguracionModel
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private const string tabla = "Configuraciones";
        private const string referenciaDefault = "";
        private const string usuarioDefault = "";
        private const string camposSeleccionados = "*";
        private string error;
        private clsAccesoDatos ad;

        public ConfiguracionModel()
        {
            ad = new clsAccesoDatos();
        }

        /// <summary>
        /// returnCampos goes into the SELECT list as given, and defaults to every column.
        /// </summary>
        public DataTable findByAttributes(string returnCampos = camposSeleccionados) {
            string sql = String.Format("SELECT {0} FROM [Tabla]{1}", returnCampos, tabla);

            return ad.RegistroConsultado(out error, sql);

        }

        public bool obtenerConfiguracionCheckbox(string dato, string referencia = referenciaDefault, string usuario = usuarioDefault) {

            string sql = string.Format("SELECT Valor FROM [Tabla]{0} WHERE Dato = '{1}' AND Referencia = '{2}' AND Usuario = '{3}'", tabla, Escapar(dato), Escapar(referencia), Escapar(usuario));

            DataTable registros = ad.RegistroConsultado(out error, sql);

            // A missing setting reads as false, the same as a stored false. Only a null table is
            // logged.
            if (registros != null) {
                if (registros.Rows.Count > 0)
                    return parseConfiguracionValor(registros.Rows[0]["Valor"].ToString());
                else
                    return false;
            }

            logger.Error("No se pudo encontrar la configuracion dato {0}, referencia {1}, usuario {2}", dato, referencia, usuario);
            return false;
        }

        public bool editarConfiguracionCheckbox(string valor, string dato, string referencia = referenciaDefault, string usuario = usuarioDefault) {

            string sql = string.Format("UPDATE [Tabla]{0} SET Valor='{1}' WHERE Dato='{2}' AND Referencia='{3}' AND Usuario='{4}'", tabla, Escapar(valor), Escapar(dato), Escapar(referencia), Escapar(usuario));
            string error = ad.RegistroModificado(sql, "", "");

            // On failure the opposite of the requested value is returned. Asking to save 1 and
            // failing gives false.
            if (error == "")
            {
                return parseConfiguracionValor(valor);
            }
            else
            {
                return !parseConfiguracionValor(valor);
            }
        }

        /// <summary>
        /// Strings longer than one character go to bool.Parse, so True or false work and anything
        /// else throws FormatException. One-character strings go through Int16, so 0 gives false
        /// and 7 gives true. An empty string throws FormatException.
        /// </summary>
        private bool parseConfiguracionValor(string valor) {
            if (valor.Length > 1)
            {
                return bool.Parse(valor);
            }
            else
            {
                return Convert.ToBoolean(Convert.ToInt16(valor));
            }
        }

        public string obtenerConfiguracionNoBoleana(string dato, string referencia = referenciaDefault, string usuario = usuarioDefault)
        {

            string sql = string.Format("SELECT Valor FROM [Tabla]{0} WHERE Dato = '{1}' AND Referencia = '{2}' AND Usuario = '{3}'", tabla, Escapar(dato), Escapar(referencia), Escapar(usuario));

            DataTable registros = ad.RegistroConsultado(out error, sql);

            if (registros != null)
            {
                // When no setting matches, Rows[0] throws. That case is caught, logged and
                // returned as an empty string.
                try
                {
                    return registros.Rows[0]["Valor"].ToString();
                }
                catch
                {
                    logger.Error("No se pudo encontrar la configuracion no dato {0}, referencia {1}, usuario {2}", dato, referencia, usuario);
                    return "";
                }
                
            }

            logger.Error("No se pudo encontrar la configuracion no dato {0}, referencia {1}, usuario {2}", dato, referencia, usuario);
            return "";
        }

        public string editarConfiguracionNoBoleana(string valor, string dato, string referencia = referenciaDefault, string usuario = usuarioDefault)
        {

            string sql = string.Format("UPDATE [Tabla]{0} SET Valor='{1}' WHERE Dato='{2}' AND Referencia='{3}' AND Usuario='{4}'", tabla, Escapar(valor), Escapar(dato), Escapar(referencia), Escapar(usuario));
            string error = ad.RegistroModificado(sql, "", "");

            // Failure also returns an empty string, so a successfully saved empty value looks the
            // same to the caller.
            if (error == "")
            {
                return valor;
            }
            else
            {
                return "";
            }
        }

        public DataTable obtenerConfiguracionGeneral(string date)
        {
            // The strict greater-than comparison excludes rows modified at exactly the given
            // moment. Only rows with an empty Usuario, meaning general settings, are returned.
            string sql = string.Format("SELECT * FROM [Tabla]{0} WHERE FechaModificacion > '{1}' AND Usuario = ''", tabla, Escapar(date));

            string error = "";
            DataTable registros = ad.RegistroConsultado(out error, sql);

            if (error != "")
                logger.Error(error, "Error obteniendo los datos de {0} Generales", tabla);

            return registros;
        }

        public DataTable obtenerConfiguracionUsuarios(string date)
        {
            // Same date filter as obtenerConfiguracionGeneral but keeps only rows with a non-empty
            // Usuario. The two queries together cover every changed row whose Usuario is not null.
            string sql = string.Format("SELECT * FROM [Tabla]{0} WHERE FechaModificacion > '{1}' AND Usuario != ''", tabla, Escapar(date));

            string error = "";
            DataTable registros = ad.RegistroConsultado(out error, sql);

            if (error != "")
                logger.Error(error, "Error obteniendo los datos de {0} Usuario", tabla);

            return registros;
        }

        private static string Escapar(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

    }
}
