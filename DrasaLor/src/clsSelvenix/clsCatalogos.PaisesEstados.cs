/*
 * Backs the page's catalog screens with four public services. One reorders taxes by calculation
 * order inside a transaction. One builds nine dashboard figures, gated by two permissions. Two
 * return fixed in-memory lists: countries, and the states of a chosen country. The two database
 * methods build SQL text by concatenation, and every caller-supplied or row-derived value goes
 * through Texto first so embedded single quotes stay inside their literals. Both talk to the
 * database through the shared Funcion member, and ReOrdenarImpuestos writes each statement into
 * the shared Instruccion member before issuing it. The list methods touch no database, and each
 * returns a fresh DataTable whose first row is blank.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Data.SqlClient;
using System.Transactions;


namespace DrasaLor.clsSelvenix
{
    public partial class clsCatalogos : Page
    {
        /// <summary>
        /// Doubles each single quote so a value can sit between quotes in a SQL literal; for
        /// example O'Brien becomes O''Brien. A null input returns null, and C# string concatenation
        /// then renders it as an empty literal ''.
        /// </summary>
        private static string Texto(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Gives the tax codigo the calculation order orden and shifts every tax that already sat
        /// at that order or later. It reads the affected rows, deletes them, writes the target tax,
        /// then re-inserts the others. The steps run in one transaction, so when a statement or a
        /// sequence call fails partway through, the deleted rows come back.
        /// </summary>
        public void ReOrdenarImpuestos(string orden, string codigo, string Nombre ,string TipoImpuesto ,string Monto ,string TipoAplicacion ,string Estado, string CodigoEmpresa, string UsuarioCreacion)
        {
            string Mensaje = "";
            // Supplies the new calculation order of each displaced tax when it is re-inserted
            // after the target tax has been written.
            clsFolios folios = new clsFolios();
            // Index in Respuesta of the row whose Codigo equals codigo. It stays -1 when the
            // target tax was not at or after the requested order, and in that case every read row
            // is re-inserted.
            int actual =-1;
            // The reorder runs in one transaction: if any step after the DELETE fails, the
            // deleted taxes come back.
            using (TransactionScope Transaccion = new TransactionScope())
            {
                // Consultamos la tabla de impuestos en busca de codigos con ordenes mayores o igual al requerido
                Instruccion = "SELECT * FROM [Tabla]Impuestos WHERE OrdenCalculo >='" + Texto(orden) + "' order by OrdenCalculo";
                // Rows come back sorted by OrdenCalculo ascending. They are re-inserted in this
                // same order below, so it decides which displaced tax asks Consecutivo for a value
                // first.
                DataTable Respuesta = Funcion.RegistroConsultado(out Mensaje, Instruccion, CodigoEmpresa);
                int num = Respuesta.Rows.Count;
                // With no rows at or after the requested order there is nothing to delete or move,
                // so only the target tax is written and the re-insert loop does not run.
                if (num > 0)
                {
                    // The delete uses the same condition as the read above, so the rows removed
                    // are the ones whose data Respuesta holds for re-insertion.
                    Instruccion = "DELETE FROM [Tabla]Impuestos WHERE OrdenCalculo >='" + Texto(orden) + "'";
                    // A null result from RegistroModificado counts as failure. Returning here
                    // leaves the scope without calling Complete, so disposing the scope undoes the
                    // work done inside it.
                    if (Funcion.RegistroModificado(Instruccion,"","") == null) return;
                }
                // Finds the target among the read rows so it is not re-inserted a second time with
                // its old data. If the same Codigo occurred more than once, the last match wins
                // and only that row is skipped.
                for (int i = 0; i < num; i++)
                {
                    if(Respuesta.Rows[i]["Codigo"].ToString()==codigo)
                    {
                        actual = i;
                    }
                }

                // This existence check runs after the delete. A target tax that was among the
                // deleted rows is no longer found, so it is written with INSERT and gets a new
                // creation date and UsuarioCreacion. Only a tax that sat before the requested
                // order still exists, and it gets an UPDATE that keeps its creation fields.
                Instruccion = "SELECT Codigo FROM [Tabla]impuestos WHERE Codigo='" + Texto(codigo) + "'";
                DataTable Consulta = Funcion.RegistroConsultado(out Mensaje, Instruccion, CodigoEmpresa);
                // Example: taxes A, B and C sit at orders 1, 2 and 3, and C is moved to order 2.
                // The read returns B and C, and both are deleted. actual becomes 1, C is not found
                // and is inserted at order 2, and then B is re-inserted with the next value from
                // Consecutivo.
                if (Consulta.Rows.Count == 0)
                    Instruccion = "INSERT INTO [Tabla]Impuestos (Codigo, NombreImpuesto, TipoImpuesto, Monto, TipoAplicacion, OrdenCalculo, Estado, Fechacreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion) Values('" + Texto(codigo) + "','" + Texto(Nombre) + "','" + Texto(TipoImpuesto) + "','" + Texto(Monto) + "','" + Texto(TipoAplicacion) + "','" + Texto(orden) + "','" + Texto(Estado) + "', '" + Funcion.FechaActual() + "','" + Texto(UsuarioCreacion) + "','" + Funcion.FechaActual() + "','" + Texto(UsuarioCreacion) + "')";
                else
                    Instruccion = "UPDATE [Tabla]impuestos SET NombreImpuesto='" + Texto(Nombre) + "', TipoImpuesto='" + Texto(TipoImpuesto) + "', Monto='" + Texto(Monto) + "', TipoAplicacion='" + Texto(TipoAplicacion) + "', OrdenCalculo='" + Texto(orden) + "', Estado='" + Texto(Estado) + "', FechaModificacion='" + Funcion.FechaActual() + "', UsuarioModificacion='" + Texto(UsuarioCreacion) + "' WHERE Codigo='" + Texto(codigo) + "'";
                // The target is written before any displaced tax comes back, so it already sits at
                // orden when the re-inserts run. A failure here returns before any of them are
                // re-inserted, and the scope undoes the delete.
                if (Funcion.RegistroModificado(Instruccion, "", "") == null) return;
                if(num > 0)
                {
                    // Rows are re-inserted in the order they were read, skipping only the target
                    // row at index actual.
                    for(int i=0;i<num;i++)
                    {
                        if (i != actual)
                        {
                            // Each displaced tax takes the value Consecutivo returns at this
                            // moment, not its old OrdenCalculo; the old value in the read row is
                            // not reused.
                            string Orden = folios.Consecutivo("Impuestos", "OrdenCalculo", "OrdenCalculo", "", "", "", "","");
                            // Name, type, amount, application, state and the original
                            // UsuarioCreacion are copied from the read row. Fechacreacion is
                            // replaced with the current date, and UsuarioModificacion becomes the
                            // caller.
                            Instruccion = "INSERT INTO [Tabla]Impuestos (Codigo, NombreImpuesto, TipoImpuesto, Monto, TipoAplicacion, OrdenCalculo, Estado, Fechacreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion) Values('" + Texto(Respuesta.Rows[i]["Codigo"].ToString()) + "','" + Texto(Respuesta.Rows[i]["NombreImpuesto"].ToString()) + "','" + Texto(Respuesta.Rows[i]["TipoImpuesto"].ToString()) + "','" + Texto(Respuesta.Rows[i]["Monto"].ToString()) + "','" + Texto(Respuesta.Rows[i]["TipoAplicacion"].ToString()) + "','" + Texto(Orden) + "','" + Texto(Respuesta.Rows[i]["Estado"].ToString()) + "', '" + Funcion.FechaActual() + "','" + Texto(Respuesta.Rows[i]["UsuarioCreacion"].ToString()) + "','" + Funcion.FechaActual() + "','" + Texto(UsuarioCreacion) + "')";
                            if (Funcion.RegistroModificado(Instruccion, "", "") == null) return;
                        }
                    }
                }
                // Reached only when every statement succeeded. Any early return above skips it, so
                // nothing done inside the scope is committed.
                Transaccion.Complete();
            }
        }

        /// <summary>
        /// Fills nine dashboard strings for the company: totals of invoices with Estado 'Timbrado',
        /// and counts of articles and clients created, each over the last week, month and year.
        /// Every value is empty when the caller lacks either permission.
        /// </summary>
        public void DatosIniciales(out string FacturasAnio, out string FacturaSemana, out string FacturaMes, out string ArticulosSemana, out string ArticulosMes, out string ArticulosAnio, out string ClienteSemana, out string ClienteMes, out string ClienteAnio, string CodigoEmpresa, string UsuarioCreacion)
        {
             string Mensaje = "";
            // A new authorization checker is created per call. Both checks below pass
            // CodigoEmpresa both as the company and as the last argument.
            clsAutorizacion Auto = new clsAutorizacion();

            string Seguridad = Auto.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "EmpresasModificar", CodigoEmpresa);
            string SegAdvert = Auto.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "ConfiguracionesAvanzadas", CodigoEmpresa);
            // Both permissions must come back exactly as the string "1". Any other value,
            // including null, sends the method to the branch that blanks every output.
            if (Seguridad=="1" && SegAdvert =="1")
            {
                FacturasAnio = "";
                FacturaSemana ="";
                FacturaMes ="";
                ArticulosSemana ="";
                ArticulosMes ="";
                ArticulosAnio = "";
                ClienteSemana = "";
                ClienteMes = "";
                ClienteAnio = "";
                // One round trip returns a single row of nine scalar subqueries. Each window runs
                // from one week, month or year before GETDATE() up to now, and BETWEEN includes
                // both ends. The windows are therefore rolling and overlapping, not calendar
                // periods. Totals use FORMAT with 'n' and the es-MX culture, which groups digits
                // with commas and shows two decimals.
                DataTable Dato = Funcion.RegistroConsultado(out Mensaje, "SELECT (SELECT FORMAT(SUM(Total), 'n', 'es-MX')  FROM [Tabla]documentofacturacliente WHERE Estado = 'Timbrado' AND FechaDocumento BETWEEN DATEADD(WEEK, -1, GETDATE()) AND GETDATE()) AS FSEMANA, (SELECT FORMAT(SUM(Total), 'n', 'es-MX') FROM [Tabla]documentofacturacliente WHERE Estado = 'Timbrado' AND FechaDocumento BETWEEN DATEADD(MONTH, -1, GETDATE()) AND GETDATE()) AS FMES, (SELECT FORMAT(SUM(Total), 'n', 'es-MX') FROM [Tabla]documentofacturacliente WHERE Estado = 'Timbrado' AND FechaDocumento BETWEEN DATEADD(YEAR, -1, GETDATE()) AND GETDATE()) AS FANIO, (SELECT COUNT(Codigo) FROM [Tabla]articulos WHERE FechaCreacion BETWEEN DATEADD(WEEK, -1, GETDATE()) AND GETDATE()) AS ASEMANA, (SELECT COUNT(Codigo) FROM [Tabla]articulos WHERE FechaCreacion BETWEEN DATEADD(MONTH, -1, GETDATE()) AND GETDATE()) AS AMES, (SELECT COUNT(Codigo) FROM [Tabla]articulos WHERE FechaCreacion BETWEEN DATEADD(YEAR, -1, GETDATE()) AND GETDATE()) AS AANIO, (SELECT COUNT(Codigo) FROM [Tabla]clientes WHERE FechaCreacion BETWEEN DATEADD(WEEK, -1, GETDATE()) AND GETDATE()) AS CSEMANA, (SELECT COUNT(Codigo) FROM [Tabla]clientes WHERE FechaCreacion BETWEEN DATEADD(MONTH, -1, GETDATE()) AND GETDATE()) AS CMES, (SELECT COUNT(Codigo) FROM [Tabla]clientes WHERE FechaCreacion BETWEEN DATEADD(YEAR, -1, GETDATE()) AND GETDATE()) AS CANIO ", CodigoEmpresa);
                // The ' $' prefix is added here in code, so an invoice total of 1234567.5 comes
                // out as ' $1,234,567.50'. When no invoice falls in a window, SUM gives NULL and
                // FORMAT passes it through. DBNull converts to an empty string, so the value
                // becomes just ' $'.
                FacturasAnio = " $" + Dato.Rows[0]["FANIO"].ToString();
                FacturaSemana =" $" + Dato.Rows[0]["FSEMANA"].ToString();
                FacturaMes =" $" + Dato.Rows[0]["FMES"].ToString();
                // Counts carry no formatting. COUNT returns 0 rather than NULL for an empty
                // window, so these read '0' when nothing was created.
                ArticulosSemana = Dato.Rows[0]["ASEMANA"].ToString();
                ArticulosMes = Dato.Rows[0]["AMES"].ToString();
                ArticulosAnio = Dato.Rows[0]["AANIO"].ToString();
                ClienteSemana = Dato.Rows[0]["CSEMANA"].ToString();
                ClienteMes = Dato.Rows[0]["CMES"].ToString();
                ClienteAnio = Dato.Rows[0]["CANIO"].ToString();
            }
            else
            {
                // Without both permissions no query runs and every figure is an empty string with
                // no prefix. A denied request therefore yields '' where a window without invoices
                // yields ' $'.
                FacturasAnio = "";
                FacturaSemana = "";
                FacturaMes = "";
                ArticulosSemana = "";
                ArticulosMes = "";
                ArticulosAnio = "";
                ClienteSemana = "";
                ClienteMes = "";
                ClienteAnio = "";
            }
        }
        /// <summary>
        /// Returns a one-column table of three-letter country codes for a selector. MEX, USA and
        /// ESP come first, and the remaining codes follow in a fixed order.
        /// </summary>
        public DataTable SeleccionarPais()
        {

            DataTable DT = new DataTable();
            DT.Columns.Add("Codigo", typeof(string));
            // The blank first row gives the selector an empty choice. Because it is row 0, any
            // code that picks rows by position has to count it.
            DT.Rows.Add("");
            DT.Rows.Add(new string[] { "MEX" });
            DT.Rows.Add(new string[] { "USA" });
            DT.Rows.Add(new string[] { "ESP" });
            DT.Rows.Add(new string[] { "AFG" });
            DT.Rows.Add(new string[] { "ALA" });
            DT.Rows.Add(new string[] { "ALB" });
            DT.Rows.Add(new string[] { "DEU" });
            DT.Rows.Add(new string[] { "ATA" });
            DT.Rows.Add(new string[] { "ATG" });
            DT.Rows.Add(new string[] { "SAU" });
            DT.Rows.Add(new string[] { "DZA" });
            DT.Rows.Add(new string[] { "ARG" });
            DT.Rows.Add(new string[] { "ARM" });
            DT.Rows.Add(new string[] { "ABW" });
            DT.Rows.Add(new string[] { "AUS" });
            DT.Rows.Add(new string[] { "AUT" });
            DT.Rows.Add(new string[] { "AZE" });
            DT.Rows.Add(new string[] { "BHS" });
            DT.Rows.Add(new string[] { "BGD" });
            DT.Rows.Add(new string[] { "BRB" });
            DT.Rows.Add(new string[] { "BHR" });
            DT.Rows.Add(new string[] { "BEL" });
            DT.Rows.Add(new string[] { "BLZ" });
            DT.Rows.Add(new string[] { "BEN" });
            DT.Rows.Add(new string[] { "BMU" });
            DT.Rows.Add(new string[] { "BLR" });
            DT.Rows.Add(new string[] { "MMR" });
            DT.Rows.Add(new string[] { "BOL" });
            DT.Rows.Add(new string[] { "BIH" });
            DT.Rows.Add(new string[] { "BWA" });
            DT.Rows.Add(new string[] { "BRA" });
            DT.Rows.Add(new string[] { "BRN" });
            DT.Rows.Add(new string[] { "AIA" });
            DT.Rows.Add(new string[] { "BGR" });
            DT.Rows.Add(new string[] { "BFA" });
            DT.Rows.Add(new string[] { "BDI" });
            DT.Rows.Add(new string[] { "BTN" });
            DT.Rows.Add(new string[] { "CPV" });
            DT.Rows.Add(new string[] { "KHM" });
            DT.Rows.Add(new string[] { "CMR" });
            DT.Rows.Add(new string[] { "CAN" });
            DT.Rows.Add(new string[] { "QAT" });
            DT.Rows.Add(new string[] { "BES" });
            DT.Rows.Add(new string[] { "TCD" });
            DT.Rows.Add(new string[] { "CHL" });
            DT.Rows.Add(new string[] { "CHN" });
            DT.Rows.Add(new string[] { "CYP" });
            DT.Rows.Add(new string[] { "COL" });
            DT.Rows.Add(new string[] { "COM" });
            DT.Rows.Add(new string[] { "PRK" });
            DT.Rows.Add(new string[] { "KOR" });
            DT.Rows.Add(new string[] { "CIV" });
            DT.Rows.Add(new string[] { "CRI" });
            DT.Rows.Add(new string[] { "HRV" });
            DT.Rows.Add(new string[] { "CUB" });
            DT.Rows.Add(new string[] { "CUW" });
            DT.Rows.Add(new string[] { "DNK" });
            DT.Rows.Add(new string[] { "DMA" });
            DT.Rows.Add(new string[] { "ECU" });
            DT.Rows.Add(new string[] { "EGY" });
            DT.Rows.Add(new string[] { "SLV" });
            DT.Rows.Add(new string[] { "ARE" });
            DT.Rows.Add(new string[] { "ERI" });
            DT.Rows.Add(new string[] { "SVK" });
            DT.Rows.Add(new string[] { "SVN" });
            DT.Rows.Add(new string[] { "ESP" });
            DT.Rows.Add(new string[] { "EST" });
            DT.Rows.Add(new string[] { "ETH" });
            DT.Rows.Add(new string[] { "PHL" });
            DT.Rows.Add(new string[] { "FIN" });
            DT.Rows.Add(new string[] { "FJI" });
            DT.Rows.Add(new string[] { "FRA" });
            DT.Rows.Add(new string[] { "GAB" });
            DT.Rows.Add(new string[] { "GMB" });
            DT.Rows.Add(new string[] { "GEO" });
            DT.Rows.Add(new string[] { "GHA" });
            DT.Rows.Add(new string[] { "GIB" });
            DT.Rows.Add(new string[] { "GRC" });
            DT.Rows.Add(new string[] { "GRL" });
            DT.Rows.Add(new string[] { "GLP" });
            DT.Rows.Add(new string[] { "GUM" });
            DT.Rows.Add(new string[] { "GTM" });
            DT.Rows.Add(new string[] { "GUF" });
            DT.Rows.Add(new string[] { "GGY" });
            DT.Rows.Add(new string[] { "GIN" });
            DT.Rows.Add(new string[] { "GNB" });
            DT.Rows.Add(new string[] { "GNQ" });
            DT.Rows.Add(new string[] { "GUY" });
            DT.Rows.Add(new string[] { "HTI" });
            DT.Rows.Add(new string[] { "HND" });
            DT.Rows.Add(new string[] { "GRD" });
            DT.Rows.Add(new string[] { "HKG" });
            DT.Rows.Add(new string[] { "HUN" });
            DT.Rows.Add(new string[] { "IND" });
            DT.Rows.Add(new string[] { "IDN" });
            DT.Rows.Add(new string[] { "IRQ" });
            DT.Rows.Add(new string[] { "IRN" });
            DT.Rows.Add(new string[] { "IRL" });
            DT.Rows.Add(new string[] { "BVT" });
            DT.Rows.Add(new string[] { "IMN" });
            DT.Rows.Add(new string[] { "CXR" });
            DT.Rows.Add(new string[] { "NFK" });
            DT.Rows.Add(new string[] { "ISL" });
            DT.Rows.Add(new string[] { "CYM" });
            DT.Rows.Add(new string[] { "CCK" });
            DT.Rows.Add(new string[] { "COK" });
            DT.Rows.Add(new string[] { "FRO" });
            DT.Rows.Add(new string[] { "SGS" });
            DT.Rows.Add(new string[] { "HMD" });
            DT.Rows.Add(new string[] { "FLK" });
            DT.Rows.Add(new string[] { "MNP" });
            DT.Rows.Add(new string[] { "MHL" });
            DT.Rows.Add(new string[] { "PCN" });
            DT.Rows.Add(new string[] { "SLB" });
            DT.Rows.Add(new string[] { "TCA" });
            DT.Rows.Add(new string[] { "UMI" });
            DT.Rows.Add(new string[] { "VGB" });
            DT.Rows.Add(new string[] { "AND" });
            DT.Rows.Add(new string[] { "VIR" });
            DT.Rows.Add(new string[] { "ISR" });
            DT.Rows.Add(new string[] { "ITA" });
            DT.Rows.Add(new string[] { "JAM" });
            DT.Rows.Add(new string[] { "JPN" });
            DT.Rows.Add(new string[] { "JEY" });
            DT.Rows.Add(new string[] { "JOR" });
            DT.Rows.Add(new string[] { "KAZ" });
            DT.Rows.Add(new string[] { "KEN" });
            DT.Rows.Add(new string[] { "KGZ" });
            DT.Rows.Add(new string[] { "KIR" });
            DT.Rows.Add(new string[] { "KWT" });
            DT.Rows.Add(new string[] { "LAO" });
            DT.Rows.Add(new string[] { "LSO" });
            DT.Rows.Add(new string[] { "LVA" });
            DT.Rows.Add(new string[] { "LBN" });
            DT.Rows.Add(new string[] { "LBR" });
            DT.Rows.Add(new string[] { "LBY" });
            DT.Rows.Add(new string[] { "LIE" });
            DT.Rows.Add(new string[] { "LTU" });
            DT.Rows.Add(new string[] { "LUX" });
            DT.Rows.Add(new string[] { "MAC" });
            DT.Rows.Add(new string[] { "MDG" });
            DT.Rows.Add(new string[] { "MYS" });
            DT.Rows.Add(new string[] { "MWI" });
            DT.Rows.Add(new string[] { "MDV" });
            DT.Rows.Add(new string[] { "MLI" });
            DT.Rows.Add(new string[] { "MLT" });
            DT.Rows.Add(new string[] { "MAR" });
            DT.Rows.Add(new string[] { "MTQ" });
            DT.Rows.Add(new string[] { "MUS" });
            DT.Rows.Add(new string[] { "MRT" });
            DT.Rows.Add(new string[] { "MYT" });
            DT.Rows.Add(new string[] { "FSM" });
            DT.Rows.Add(new string[] { "MDA" });
            DT.Rows.Add(new string[] { "MCO" });
            DT.Rows.Add(new string[] { "MNG" });
            DT.Rows.Add(new string[] { "MNE" });
            DT.Rows.Add(new string[] { "MSR" });
            DT.Rows.Add(new string[] { "MOZ" });
            DT.Rows.Add(new string[] { "NAM" });
            DT.Rows.Add(new string[] { "NRU" });
            DT.Rows.Add(new string[] { "NPL" });
            DT.Rows.Add(new string[] { "NIC" });
            DT.Rows.Add(new string[] { "NER" });
            DT.Rows.Add(new string[] { "NGA" });
            DT.Rows.Add(new string[] { "NIU" });
            DT.Rows.Add(new string[] { "NOR" });
            DT.Rows.Add(new string[] { "NCL" });
            DT.Rows.Add(new string[] { "NZL" });
            DT.Rows.Add(new string[] { "OMN" });
            DT.Rows.Add(new string[] { "NLD" });
            DT.Rows.Add(new string[] { "PAK" });
            DT.Rows.Add(new string[] { "PLW" });
            DT.Rows.Add(new string[] { "PSE" });
            DT.Rows.Add(new string[] { "PAN" });
            DT.Rows.Add(new string[] { "PNG" });
            DT.Rows.Add(new string[] { "PRY" });
            DT.Rows.Add(new string[] { "PER" });
            DT.Rows.Add(new string[] { "PYF" });
            DT.Rows.Add(new string[] { "POL" });
            DT.Rows.Add(new string[] { "PRT" });
            DT.Rows.Add(new string[] { "PRI" });
            DT.Rows.Add(new string[] { "GBR" });
            DT.Rows.Add(new string[] { "CAF" });
            DT.Rows.Add(new string[] { "CZE" });
            DT.Rows.Add(new string[] { "MKD" });
            DT.Rows.Add(new string[] { "COG" });
            DT.Rows.Add(new string[] { "COD" });
            DT.Rows.Add(new string[] { "DOM" });
            DT.Rows.Add(new string[] { "REU" });
            DT.Rows.Add(new string[] { "RWA" });
            DT.Rows.Add(new string[] { "ROU" });
            DT.Rows.Add(new string[] { "RUS" });
            DT.Rows.Add(new string[] { "ESH" });
            DT.Rows.Add(new string[] { "WSM" });
            DT.Rows.Add(new string[] { "ASM" });
            DT.Rows.Add(new string[] { "BLM" });
            DT.Rows.Add(new string[] { "KNA" });
            DT.Rows.Add(new string[] { "SMR" });
            DT.Rows.Add(new string[] { "MAF" });
            DT.Rows.Add(new string[] { "SPM" });
            DT.Rows.Add(new string[] { "VCT" });
            DT.Rows.Add(new string[] { "SHN" });
            DT.Rows.Add(new string[] { "LCA" });
            DT.Rows.Add(new string[] { "STP" });
            DT.Rows.Add(new string[] { "SEN" });
            DT.Rows.Add(new string[] { "SRB" });
            DT.Rows.Add(new string[] { "SYC" });
            DT.Rows.Add(new string[] { "SLE" });
            DT.Rows.Add(new string[] { "SGP" });
            DT.Rows.Add(new string[] { "SXM" });
            DT.Rows.Add(new string[] { "SYR" });
            DT.Rows.Add(new string[] { "SOM" });
            DT.Rows.Add(new string[] { "LKA" });
            DT.Rows.Add(new string[] { "SWZ" });
            DT.Rows.Add(new string[] { "ZAF" });
            DT.Rows.Add(new string[] { "SDN" });
            DT.Rows.Add(new string[] { "SSD" });
            DT.Rows.Add(new string[] { "SWE" });
            DT.Rows.Add(new string[] { "CHE" });
            DT.Rows.Add(new string[] { "SUR" });
            DT.Rows.Add(new string[] { "SJM" });
            DT.Rows.Add(new string[] { "THA" });
            DT.Rows.Add(new string[] { "TWN" });
            DT.Rows.Add(new string[] { "TZA" });
            DT.Rows.Add(new string[] { "TJK" });
            DT.Rows.Add(new string[] { "IOT" });
            DT.Rows.Add(new string[] { "ATF" });
            DT.Rows.Add(new string[] { "TLS" });
            DT.Rows.Add(new string[] { "TGO" });
            DT.Rows.Add(new string[] { "TKL" });
            DT.Rows.Add(new string[] { "TON" });
            DT.Rows.Add(new string[] { "TTO" });
            DT.Rows.Add(new string[] { "TUN" });
            DT.Rows.Add(new string[] { "TKM" });
            DT.Rows.Add(new string[] { "TUR" });
            DT.Rows.Add(new string[] { "TUV" });
            DT.Rows.Add(new string[] { "UKR" });
            DT.Rows.Add(new string[] { "UGA" });
            DT.Rows.Add(new string[] { "URY" });
            DT.Rows.Add(new string[] { "UZB" });
            DT.Rows.Add(new string[] { "VUT" });
            DT.Rows.Add(new string[] { "VAT" });
            DT.Rows.Add(new string[] { "VEN" });
            DT.Rows.Add(new string[] { "VNM" });
            DT.Rows.Add(new string[] { "WLF" });
            DT.Rows.Add(new string[] { "AGO" });
            DT.Rows.Add(new string[] { "YEM" });
            DT.Rows.Add(new string[] { "DJI" });
            DT.Rows.Add(new string[] { "ZMB" });
            DT.Rows.Add(new string[] { "ZWE" });
            DT.Rows.Add(new string[] { "ZZZ" });
            // A new table is built on every call, so a caller may change the returned rows without
            // affecting later calls.
            return DT;
        }

        /// <summary>
        /// Returns Codigo and Nombre pairs for the states of a country, with Spanish display names.
        /// Pais is matched by exact, case-sensitive string comparison.
        /// </summary>
        public DataTable SeleccionarEstados(string Pais)
        {

            DataTable DT = new DataTable();
            DT.Columns.Add("Codigo", typeof(string));
            DT.Columns.Add("Nombre", typeof(string));
            // Row 0 is always this blank pair. An unrecognized country, a null Pais or an empty
            // string still returns a one-row table, never an empty one.
            DT.Rows.Add("", "");
            // Mexico is accepted under four spellings, so a caller can pass either the code or a
            // stored name. Other spellings, such as 'mexico' in lower case or 'MÉXICO', fall
            // through to the blank-only result. The 32 Mexican entries use three-letter codes.
            if (Pais == "MEX" || Pais=="MEXICO" || Pais =="México" || Pais =="Mexico")
            {
                DT.Rows.Add(new string[] { "AGU", "Aguascalientes" });
                DT.Rows.Add(new string[] { "BCN", "Baja California" });
                DT.Rows.Add(new string[] { "BCS", "Baja California Sur" });
                DT.Rows.Add(new string[] { "CAM", "Campeche" });
                DT.Rows.Add(new string[] { "CHP", "Chiapas" });
                DT.Rows.Add(new string[] { "CHH", "Chihuahua" });
                DT.Rows.Add(new string[] { "COA", "Coahuila" });
                DT.Rows.Add(new string[] { "COL", "Colima" });
                DT.Rows.Add(new string[] { "DIF", "Ciudad de México" });
                DT.Rows.Add(new string[] { "DUR", "Durango" });
                DT.Rows.Add(new string[] { "GUA", "Guanajuato" });
                DT.Rows.Add(new string[] { "GRO", "Guerrero" });
                DT.Rows.Add(new string[] { "HID", "Hidalgo" });
                DT.Rows.Add(new string[] { "JAL", "Jalisco" });
                DT.Rows.Add(new string[] { "MEX", "México" });
                DT.Rows.Add(new string[] { "MIC", "Michoacán" });
                DT.Rows.Add(new string[] { "MOR", "Morelos" });
                DT.Rows.Add(new string[] { "NAY", "Nayarit" });
                DT.Rows.Add(new string[] { "NLE", "Nuevo León" });
                DT.Rows.Add(new string[] { "OAX", "Oaxaca" });
                DT.Rows.Add(new string[] { "PUE", "Puebla" });
                DT.Rows.Add(new string[] { "QUE", "Querétaro" });
                DT.Rows.Add(new string[] { "ROO", "Quintana Roo" });
                DT.Rows.Add(new string[] { "SLP", "San Luis Potosí" });
                DT.Rows.Add(new string[] { "SIN", "Sinaloa" });
                DT.Rows.Add(new string[] { "SON", "Sonora" });
                DT.Rows.Add(new string[] { "TAB", "Tabasco" });
                DT.Rows.Add(new string[] { "TAM", "Tamaulipas" });
                DT.Rows.Add(new string[] { "TLA", "Tlaxcala" });
                DT.Rows.Add(new string[] { "VER", "Veracruz" });
                DT.Rows.Add(new string[] { "YUC", "Yucatán" });
                DT.Rows.Add(new string[] { "ZAC", "Zacatecas" });
            }
            else if (Pais =="USA")
            {
                // USA matches only its code. These 50 entries use two-letter codes, unlike the
                // three-letter Mexican ones, so any check on state code length has to allow both.
                DT.Rows.Add(new string[] { "AL", "Alabama" });
                DT.Rows.Add(new string[] { "AK", "Alaska" });
                DT.Rows.Add(new string[] { "AZ", "Arizona" });
                DT.Rows.Add(new string[] { "AR", "Arkansas" });
                DT.Rows.Add(new string[] { "CA", "California" });
                DT.Rows.Add(new string[] { "NC", "Carolina del Norte" });
                DT.Rows.Add(new string[] { "SC", "Carolina del Sur" });
                DT.Rows.Add(new string[] { "CO", "Colorado" });
                DT.Rows.Add(new string[] { "CT", "Connecticut" });
                DT.Rows.Add(new string[] { "ND", "Dakota del Norte" });
                DT.Rows.Add(new string[] { "SD", "Dakota del Sur" });
                DT.Rows.Add(new string[] { "DE", "Delaware" });
                DT.Rows.Add(new string[] { "FL", "Florida" });
                DT.Rows.Add(new string[] { "GA", "Georgia" });
                DT.Rows.Add(new string[] { "HI", "Hawái" });
                DT.Rows.Add(new string[] { "ID", "Idaho" });
                DT.Rows.Add(new string[] { "IL", "Illinois" });
                DT.Rows.Add(new string[] { "IN", "Indiana" });
                DT.Rows.Add(new string[] { "IA", "Iowa" });
                DT.Rows.Add(new string[] { "KS", "Kansas" });
                DT.Rows.Add(new string[] { "KY", "Kentucky" });
                DT.Rows.Add(new string[] { "LA", "Luisiana" });
                DT.Rows.Add(new string[] { "ME", "Maine" });
                DT.Rows.Add(new string[] { "MD", "Maryland" });
                DT.Rows.Add(new string[] { "MA", "Massachusetts" });
                DT.Rows.Add(new string[] { "MI", "Míchigan" });
                DT.Rows.Add(new string[] { "MN", "Minnesota" });
                DT.Rows.Add(new string[] { "MS", "Misisipi" });
                DT.Rows.Add(new string[] { "MO", "Misuri" });
                DT.Rows.Add(new string[] { "MT", "Montana" });
                DT.Rows.Add(new string[] { "NE", "Nebraska" });
                DT.Rows.Add(new string[] { "NV", "Nevada" });
                DT.Rows.Add(new string[] { "NJ", "Nueva Jersey" });
                DT.Rows.Add(new string[] { "NY", "Nueva York" });
                DT.Rows.Add(new string[] { "NH", "Nuevo Hampshire" });
                DT.Rows.Add(new string[] { "NM", "Nuevo México" });
                DT.Rows.Add(new string[] { "OH", "Ohio" });
                DT.Rows.Add(new string[] { "OK", "Oklahoma" });
                DT.Rows.Add(new string[] { "OR", "Oregón" });
                DT.Rows.Add(new string[] { "PA", "Pensilvania" });
                DT.Rows.Add(new string[] { "RI", "Rhode Island" });
                DT.Rows.Add(new string[] { "TN", "Tennessee" });
                DT.Rows.Add(new string[] { "TX", "Texas" });
                DT.Rows.Add(new string[] { "UT", "Utah" });
                DT.Rows.Add(new string[] { "VT", "Vermont" });
                DT.Rows.Add(new string[] { "VA", "Virginia" });
                DT.Rows.Add(new string[] { "WV", "Virginia Occidental" });
                DT.Rows.Add(new string[] { "WA", "Washington" });
                DT.Rows.Add(new string[] { "WI", "Wisconsin" });
                DT.Rows.Add(new string[] { "WY", "Wyoming" });
            }
            else if (Pais =="CAN")
            {
                // CAN also matches only its code, and its 13 entries use two-letter codes like the
                // USA list.
                DT.Rows.Add(new string[] { "ON", "Ontario" });
                DT.Rows.Add(new string[] { "QC", "Quebec" });
                DT.Rows.Add(new string[] { "NS", "Nueva Escocia" });
                DT.Rows.Add(new string[] { "NB", "Nuevo Brunswick" });
                DT.Rows.Add(new string[] { "MB", "Manitoba" });
                DT.Rows.Add(new string[] { "BC", "Columbia Británica" });
                DT.Rows.Add(new string[] { "PE", "Isla del Príncipe Eduardo" });
                DT.Rows.Add(new string[] { "SK", "Saskatchewan" });
                DT.Rows.Add(new string[] { "AB", "Alberta" });
                DT.Rows.Add(new string[] { "NL", "Terranova y Labrador" });
                DT.Rows.Add(new string[] { "NT", "Territorios del Noroeste" });
                DT.Rows.Add(new string[] { "YT", "Yukón" });
                DT.Rows.Add(new string[] { "UN", "Nunavut" });
            }
            return DT;
        }
    }
}
