/*
 * Static helpers shared by the controllers. They parse money strings that may carry a "$" sign,
 * find the open cash register and store it in App.SessionFolioCaja, check cash on hand against
 * configured limits, and build a SELECT column list that formats price and percentage fields to
 * two decimals. The database helpers each work through a fresh clsAccesoDatos taken from the ad
 * property. control_Efectivo reuses stringToDecimal to read its configured limits.
 */
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using PelviVan.models;
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace PelviVan.controllers
{
    class Helper
    {
        /// <summary>
        /// Expression-bodied property: every use of ad creates a new clsAccesoDatos, so no
        /// connection or state is shared between calls.
        /// </summary>
        private static clsAccesoDatos ad => new clsAccesoDatos();
        public static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public static double stringToDouble(string cantidad)
        {
            //string de la forma $ cantidad a formato entendido por double.
            cantidad = Helper.removerSignoDolar(cantidad);
            Regex isNumber = new Regex(@"-?\d+(?:\.\d+)?");
            if (isNumber.IsMatch(cantidad))
            {
                try
                {
                    return Convert.ToDouble(cantidad);
                }
                catch
                {
                    return 0;
                }
            }
            else
                return 0;
        }

        public static decimal stringToDecimal(string cantidad)
        {
            //string de la forma $ cantidad a formato entendido por Decimal.
            cantidad = Helper.removerSignoDolar(cantidad);
            Regex isNumber = new Regex(@"-?\d+(?:\.\d+)?");

            // Same rule as stringToDouble: text with no digit and text that fails conversion both
            // give 0, so callers cannot tell a real "0" from unparseable text.
            if (isNumber.IsMatch(cantidad))
            {
                try
                {
                    return Convert.ToDecimal(cantidad);
                }
                catch
                {
                    return Decimal.Zero;
                }
            }
            else
                return Decimal.Zero;
        }

        /// <summary>
        /// Order matters: the result is cantidad1 minus cantidad2, e.g. (10, 3) gives 7.
        /// </summary>
        public static double obtenerDiferencia(double cantidad1, double cantidad2)
        {
            return cantidad1 - cantidad2;
        }

        /// <summary>
        /// Sets App.SessionFolioCaja to the folio of the first row whose state is not 'Cerrada'. On
        /// a query error, or when no register is open, Error gets the user message and the session
        /// folio keeps its previous value.
        /// </summary>
        public static void revisarCaja(out string Error)
        {
            Error = "";
            string Cadena = string.Format(@"SELECT FOLIO FROM [Tabla]{0} WHERE Estado != '{1}'", "CorteCaja","Cerrada");
            
            DataTable dtbCaja = new DataTable();
            dtbCaja = ad.RegistroConsultado(out Error, Cadena);
            
            if (Error == "" && dtbCaja.Rows.Count > 0)
            {
                // The query selects FOLIO but this reads "Folio"; DataTable column lookup falls
                // back to a case-insensitive match.
                App.SessionFolioCaja = dtbCaja.Rows[0]["Folio"].ToString();
                logger.Info("Caja seleccionada {0}", App.SessionFolioCaja);
            }
            else
            {
                logger.Info("Caja seleccionada {0}", App.SessionFolioCaja);
                Error = "Debes abrir Caja/Turno para realizar esta accion.";
            }
        }

        /// <summary>
        /// Efectivo en las cajas abiertas (saldo inicial, caja chica y cobros en efectivo "01",
        /// menos gastos y retiros) contra los limites EfectivoMaximo y EfectivoAviso de la
        /// configuracion. Regresa "Maximo|limite", "Aviso|limite" o "Normal|efectivo"; un limite
        /// vacio o 0 no se revisa.
        /// </summary>
        public static string control_Efectivo()
        {
            string Error = "";
            string Cadena = "SELECT ISNULL(SUM(C.SaldoInicial + C.CajaChica), 0) " +
                "+ (SELECT ISNULL(SUM(AbonoTotal), 0) FROM [Tabla]cobros WHERE FormatoPago = '01' AND Estado <> 'Cancelado' AND FolioCaja IN (SELECT Folio FROM [Tabla]cortecaja WHERE Estado <> 'Cerrada')) " +
                "- (SELECT ISNULL(SUM(AbonoTotal), 0) FROM [Tabla]pagos WHERE Estado <> 'Cancelado' AND FolioCaja IN (SELECT Folio FROM [Tabla]cortecaja WHERE Estado <> 'Cerrada')) " +
                "FROM [Tabla]cortecaja C WHERE C.Estado <> 'Cerrada'";
            // The outer SUM has no GROUP BY, so the query yields one row even with no open
            // registers, with every term turned into 0 by ISNULL.
            DataTable dtbEfectivo = ad.RegistroConsultado(out Error, Cadena);
            if (Error != "" || dtbEfectivo.Rows.Count == 0)
            {
                logger.Error("Error obteniendo el efectivo en caja {0}", Error);
                return "Error|" + Error;
            }
            decimal Efectivo = Convert.ToDecimal(dtbEfectivo.Rows[0][0]);
            decimal Maximo = stringToDecimal(ad.DatoConfiguracion("EfectivoMaximo", "0"));
            decimal Aviso = stringToDecimal(ad.DatoConfiguracion("EfectivoAviso", "0"));

            // Maximo is checked first, so it wins when both limits are passed: with Efectivo 2500,
            // Maximo 2000 and Aviso 1000 the result is "Maximo|2000"; with Efectivo 1500 it is
            // "Aviso|1000".
            if (Maximo > 0 && Efectivo >= Maximo)
                return "Maximo|" + Maximo;
            if (Aviso > 0 && Efectivo >= Aviso)
                return "Aviso|" + Aviso;
            return "Normal|" + Efectivo;
        }

        public static string removerSignoDolar(string stringToParse)
        {
            // Removes every "$", not only a leading one, then trims, e.g. " $1,200 " becomes
            // "1,200".
            return stringToParse.Replace("$", "").Trim();
        }

        /// <summary>
        /// Convierte  los campos decimal en string formateados cuando se consulta
        /// en la base de datos.
        /// </summary>
        public static string dosDecimalesParser(string campos) {
            string[] arr = { 
                                       "UltimoCostoCaja",
                                       "CostoPromedioCaja",
                                       "CostoPromedioCaja",
                                       "Precio1",
                                       "Precio2",
                                       "Precio3",
                                       "Precio4",
                                       "Precio5",
                                       "Porcentaje1a",
                                       "Porcentaje2a",
                                       "Porcentaje3a",
                                       "Porcentaje4a",
                                       "Porcentaje5a",
                                       "Porcentaje1",
                                       "Porcentaje2",
                                       "Porcentaje3",
                                       "Porcentaje4",
                                       "Porcentaje5"
                                   };

            // Fields are split on commas without trimming, so " Precio1" with a leading space does
            // not match the list and is passed through unformatted.
            string[] listaCampos = campos.Split(',');
            string cadenaRequest = "";

            foreach (string campo in listaCampos) {
                if (arr.Contains(campo))
                {
                    // Example: "Codigo,Precio1" gives "Codigo,FORMAT(" % .2f", Precio1) AS
                    // Precio1"; the alias keeps the column name unchanged for readers of the
                    // result.
                    cadenaRequest += string.Format("FORMAT(\" % .2f\", {0}) AS {0},", campo);
                }
                else {
                    cadenaRequest += string.Format("{0},", campo);
                }
            }

            // An empty input yields a single empty field, so after the trailing comma is trimmed
            // the result is an empty string.
            return cadenaRequest.TrimEnd(',');
        }
    }
}
