/*
 * Finds active articles whose code or barcode matches a value, and reads a sale price from the
 * first row of such a result, using a price column named by the caller. Both methods share one
 * data-access object created in the constructor.
 */
using NLog;
using System;
using System.Data;

namespace PelviVan.models
{
    class ArticulosModel
    {
        private const string tabla = "articulos";

        DrasaLor.clsSelvenix.clsAccesoDatos ad;
        string error = "";
        string camposSeleccionados = "*";
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ArticulosModel()
        {
            ad = new DrasaLor.clsSelvenix.clsAccesoDatos();
        }

        public DataTable findByAttributes(string codigo)
        {
            // Single quotes are doubled so that a value like O'Neil becomes O''Neil inside the
            // literal. A null codigo interpolates as empty, giving Codigo = ''.
            string condicionPersonalizada = $"AND (Codigo = '{codigo?.Replace("'", "''")}' OR CodigoBarras = '{codigo?.Replace("'", "''")}')";

            string consulta = $"SELECT {camposSeleccionados} FROM [Tabla]{tabla} WHERE Estado='Activo' {condicionPersonalizada}";

            return ad.RegistroConsultado(out error, consulta);
        }

        /// <summary>
        /// Only row 0 of Articulo is read, so the table must hold at least one row or the indexer
        /// throws.
        /// </summary>
        public decimal obtenerPrecioFinal(DataTable Articulo, string precioPreferente, string codigoCliente)
        {
            logger.Info("Codigo {0}, PrecioPreferente {1}, CodigoCliente {2}", Articulo.Rows[0]["PrecioVentaPieza"].ToString(), precioPreferente, codigoCliente);

            // not available just at the moment
            if (precioPreferente.IndexOf("Historico") > 0)
            {
                return 0;
            }
            else if (precioPreferente == "VENTA")
            {
                // "VENTA" is an alias for the PrecioVentaPieza column.
                return Convert.ToDecimal(Articulo.Rows[0]["PrecioVentaPieza"].ToString());
            }
            else
            {
                // Any other value is taken as a column name of the row, so it must match a column
                // or the lookup throws.
                return Convert.ToDecimal(Articulo.Rows[0][precioPreferente].ToString());
            }
        }
    }
}
