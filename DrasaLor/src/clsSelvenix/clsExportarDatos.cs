/*
 * Reads company data through clsAccesoDatos, reshapes it with generated T-SQL, and hands it back
 * as DataSets, XML, a password-protected zip streamed to the current HTTP response, or
 * pipe-delimited text. Exportar returns one table, or a document header with its related line, tax
 * and catalog tables, filtered by folio. ExportarParaGARROBEX maps the whole database into a fixed
 * set of renamed tables with help from CrearInstruccionSelect and SelectDesglose, then writes the
 * zip and ends the response. Every query result is added to a DataSet under a fixed table name,
 * and the order of the adds sets the order of tables in the XML. The Error out parameter is
 * overwritten by each query, so it ends up holding what the most recent call reported.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Derives from Page, yet every member reaches the request through HttpContext.Current rather
    /// than through the page's own Response. The class holds no fields, so each method creates its
    /// own data access objects and keeps no state between calls.
    /// </summary>
    public class clsExportarDatos : System.Web.UI.Page
    {
        /// <summary>
        /// Doubles every single quote so the value can sit between quotes in a T-SQL literal, and
        /// turns null into an empty string. For example, it's becomes it''s, and the server reads
        /// '...it''s...' back as it's. Every folio and id that this class places between quotes
        /// goes through here.
        /// </summary>
        private static string SqlTexto(string Valor)
        {
            return (Valor ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Accepts only non-empty names made entirely of letters, digits and underscores;
        /// char.IsLetterOrDigit also accepts non-ASCII letters. For example, "documentoventa"
        /// passes, while "documento venta" (space), "clientes-2" (hyphen) and "" fail.
        /// </summary>
        private static bool NombreTablaValido(string Nombre)
        {
            if (string.IsNullOrEmpty(Nombre))
                return false;
            foreach (char c in Nombre)
                if (!char.IsLetterOrDigit(c) && c != '_')
                    return false;
            return true;
        }

        /// <summary>
        /// On success, dtsExpo holds the tables and NombreArchivo holds the suggested XML file
        /// name. When the table name is rejected, or a document is requested without a folio,
        /// dtsExpo stays null, NombreArchivo stays "" and Error holds the reason, so callers must
        /// check Error or test for null before using the DataSet.
        /// </summary>
        public void Exportar(out string Error, out DataSet dtsExpo, out string NombreArchivo, string Tabla, string Folio = "", string Condicion = "", string CodigoEmpresa = "")
        {
            dtsExpo = null;
            string sql = "";
            // Here the company code is glued straight onto the table name instead of being left as
            // the [Tabla] marker that the other methods pass along. For example, CodigoEmpresa
            // "E01" with Tabla "clientes" gives "SELECT * FROM E01clientes".
            string pp = CodigoEmpresa;

            Error = "";
            NombreArchivo = "";

            // This check runs before any SQL is built, because Tabla is concatenated into table
            // names without quotes. When it fails, the method returns before any data access
            // object is created.
            if (!NombreTablaValido(Tabla))
            {
                Error = "Nombre de tabla no valido";
                return;
            }
            
            clsAccesoDatos acceso = new clsAccesoDatos();
            DataSet dts = new DataSet();
            DataTable dttTabla = new DataTable();
            HttpContext context = HttpContext.Current;

            // Builds the generic query. With no folio, the whole table is read; otherwise one
            // record is selected by key. Only the final else branch below runs this text; the
            // Reportes and documento branches build their own.
            if (Folio == "")
                sql = "SELECT * FROM " + pp + Tabla;
            else
            {
                // Reportes rows are keyed by the Codigo column, while every other table is
                // filtered on Folio.
                if (Tabla == "Reportes")
                    sql = "SELECT * FROM " + pp + Tabla + " WHERE Codigo='" + SqlTexto(Folio) + "' ";
                else
                    sql = "SELECT * FROM " + pp + Tabla + " WHERE Folio='" + SqlTexto(Folio) + "' ";
            }

            // Condicion is raw SQL appended as is, joined with WHERE when no folio filter exists
            // and with AND otherwise. For example, Folio "" with Condicion "Estado='Activo'" gives
            // "SELECT * FROM E01clientes WHERE Estado='Activo'". It must be a complete boolean
            // expression with no leading keyword. It affects only the generic branch, because
            // Condicion is cleared right after.
            if (Condicion != "")
                sql = sql + (Folio == "" ? " WHERE " : " AND ") + Condicion;

            //**Tablas Independientes
            Condicion = "";
            // A report exports as two tables: its header, selected by Codigo, and its fields from
            // reportescampos, selected by CodigoReporte. With an empty folio, the header query
            // compares Codigo with '' and the fields query has no WHERE clause, so it returns all
            // report fields.
            if (Tabla == "Reportes")
            {
                sql = "SELECT * FROM " + pp + Tabla + " WHERE Codigo='" + SqlTexto(Folio) + "' ";
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = Tabla;
                dts.Tables.Add(dttTabla);

                // Condicion is rebuilt here as a WHERE clause on CodigoReporte, and only when a
                // folio was given.
                if (Folio != "")
                    Condicion = " WHERE CodigoReporte='" + SqlTexto(Folio) + "' ";
                sql = "SELECT * FROM " + pp + "reportescampos" + Condicion;
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = "reportescampos";
                dts.Tables.Add(dttTabla);
            }
            else if (Tabla.Contains("documento"))
            {
                if (Folio == "")
                {
                    Error = "Debes indicar un FOLIO para exportar el documento";
                    return;
                }

                // The header table is always named "documento" in the DataSet, whatever its source
                // table, so the tables exported for different document kinds share the same names.
                sql = "SELECT * FROM " + pp + Tabla + " WHERE Folio='" + SqlTexto(Folio) + "' ";
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = "documento";
                dts.Tables.Add(dttTabla);

                // Removing the word leaves the document-kind suffix that names the related tables.
                // For example, "documentoventa" becomes "venta", so the queries below read
                // E01desgloseventa, E01impuestosventa and so on. The shortened Tabla also feeds
                // NombreArchivo at the end.
                Tabla = Tabla.Replace("documento", "");
                // Every related table links to the header through FolioDocumento, so this one
                // WHERE clause is reused by each query below.
                Condicion = " WHERE FolioDocumento='" + SqlTexto(Folio) + "' ";
                sql = "SELECT * FROM " + pp + "desglose" + Tabla + Condicion;
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = "desglose";
                dts.Tables.Add(dttTabla);

                sql = "SELECT * FROM " + pp + "impuestos" + Tabla + Condicion;
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = "impuestosdocumento";
                dts.Tables.Add(dttTabla);

                sql = "SELECT * FROM " + pp + "listarevision" + Tabla + Condicion;
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = "listarevision";
                dts.Tables.Add(dttTabla);

                sql = "SELECT * FROM " + pp + "maquinaria" + Tabla + Condicion;
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = "maquinariadocumento";
                dts.Tables.Add(dttTabla);

                sql = "SELECT * FROM " + pp + "series" + Tabla + Condicion;
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = "seriesdocumento";
                dts.Tables.Add(dttTabla);

                sql = "SELECT * FROM " + pp + "validaciones" + Tabla + Condicion;
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = "validaciones";
                dts.Tables.Add(dttTabla);


                // Inner joins bring in the catalog rows referenced by the document lines. An
                // article that appears on three lines comes back three times, once per line, each
                // row carrying both the catalog and the line columns.
                sql = "SELECT * FROM " + pp + "articulos INNER JOIN " + pp + "desglose" + Tabla + " des ON Codigo=des.CodigoArticulo " + Condicion;
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = "articulos";
                dts.Tables.Add(dttTabla);

                // Machinery catalog rows are joined through the document's own machinery table on
                // CodigoMaquinaria, so only machines listed on this document are returned.
                sql = "SELECT * FROM " + pp + "maquinaria s  INNER JOIN " + pp + "maquinaria" + Tabla + " des ON s.Codigo=des.CodigoMaquinaria " + Condicion;
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = "maquinaria";
                dts.Tables.Add(dttTabla);

                // Returns the equivalence rows of every article on the document's lines, matched
                // on CodigoArticulo.
                sql = "SELECT * FROM " + pp + "articulosequivalentes a INNER JOIN " + pp + "desglose" + Tabla + " des ON a.CodigoArticulo=des.CodigoArticulo " + Condicion;
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = "articulosequivalentes";
                dts.Tables.Add(dttTabla);

                // Goes one step further than the previous query: it returns the article catalog
                // rows of the equivalents themselves, reached through CodigoArticuloEquivalente
                // and limited to articles that appear on the document's lines.
                sql = "SELECT * FROM " + pp + "articulos a INNER JOIN " + pp + "articulosequivalentes ae ON a.Codigo = ae.CodigoArticuloEquivalente INNER JOIN " + pp + "desglose" + Tabla + " des ON a.Codigo=des.CodigoArticulo  " + Condicion;
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = "artequivalentes";
                dts.Tables.Add(dttTabla);

                // Returns the tax assignments of the articles on the document; the next query
                // joins through these same assignments to fetch the tax catalog rows themselves.
                sql = "SELECT * FROM " + pp + "articulosimpuestos a INNER JOIN " + pp + "desglose" + Tabla + " des ON a.CodigoArticulo=des.CodigoArticulo " + Condicion;
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = "articulosimpuestos";
                dts.Tables.Add(dttTabla);

                sql = "SELECT * FROM " + pp + "impuestos INNER JOIN " + pp + "articulosimpuestos ai ON Codigo=ai.CodigoImpuesto INNER JOIN " + pp + "desglose" + Tabla + " des ON ai.CodigoArticulo=des.CodigoArticulo " + Condicion;
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = "impuestos";
                dts.Tables.Add(dttTabla);

                // Series catalog rows must match on both article code and series code, because a
                // series code alone is matched together with its article here.
                sql = "SELECT * FROM " + pp + "series s  INNER JOIN " + pp + "series" + Tabla + " des ON s.CodigoArticulo=des.CodigoArticulo AND s.CodigoSerie=des.CodigoSerie " + Condicion;
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = "series";
                dts.Tables.Add(dttTabla);
            }
            else
            {
                // Generic path: runs the query built above, with its optional folio and Condicion
                // filters, and exports a single table named after the source table.
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = Tabla;
                dts.Tables.Add(dttTabla);
            }

            dtsExpo = dts;
            // Combines the possibly shortened table name with the folio. For example,
            // "documentoventa" with folio "A100" gives "ventaA100.xml", and "clientes" with no
            // folio gives "clientes.xml".
            NombreArchivo = Tabla +Folio+ ".xml";
        }

        /// <summary>
        /// Lists the database tables matching a name pattern, loads each one whole into a DataSet,
        /// and serializes it to XML with its schema in a memory buffer.
        /// </summary>
        public void ExportarTodo (out string Error, string CodigoEmpresa)
        {
            clsAccesoDatos acceso = new clsAccesoDatos();
            clsAccesoDatosGeneral accesoGeneral = new clsAccesoDatosGeneral();
            string sql = "";
            Error = "";
            DataSet dtsExpo = new DataSet();
            DataTable dttTabla = new DataTable();
            DataTable dtbTablas = new DataTable();
            Byte[] marryBytes = null;

            // The [Tabla] marker sits inside the LIKE pattern and is passed along with
            // CodigoEmpresa to RegistroConsultado. CAST to VARCHAR(50) cuts longer table names to
            // 50 characters.
            sql = "SELECT CAST(table_name AS VARCHAR(50)) AS NombreTabla FROM INFORMATION_SCHEMA.TABLES WHERE table_name LIKE '%[Tabla]%'";
            dtbTablas = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);

            //crea dataset
            for (int x = 0; x < dtbTablas.Rows.Count; x++)
            {
                // Each listed table is read in full with SELECT *, and its DataTable takes the
                // table's name, so the DataSet mirrors the source table names one to one.
                sql = "SELECT * FROM " + dtbTablas.Rows[x]["NombreTabla"].ToString();
                dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
                dttTabla.TableName = dtbTablas.Rows[x]["NombreTabla"].ToString();
                dtsExpo.Tables.Add(dttTabla);
            }

            // The value stored is the local time zone's UTC offset in ticks, not a point in time.
            // For example, an offset of minus six hours is stored as −216,000,000,000, because one
            // hour is 36,000,000,000 ticks.
            dtsExpo.ExtendedProperties.Add("FechaCreacion", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Ticks);

            //crea memory stream a partir del dataset
            MemoryStream umemStream = new MemoryStream();
            // WriteSchema puts the XSD ahead of the data, so a later ReadXml can restore column
            // types instead of reading every value as a string.
            dtsExpo.WriteXml(umemStream, XmlWriteMode.WriteSchema);
            umemStream.Capacity++; //dummy value to force array grow and extend sentinel
            // GetBuffer hands back the whole internal array, whose size is the stream's capacity
            // rather than its Length. After the capacity change above, the array is longer than
            // the XML, and the bytes past Length are zero.
            marryBytes = umemStream.GetBuffer();//get generated array of bytes
            umemStream.Close();

            // The "d" format uses the current culture's short date pattern, so the name changes
            // with the server culture and can contain separators such as '/'.
            string pn = CodigoEmpresa + "_" + DateTime.Now.ToString("d") + ".zip";
        }

        /// <summary>
        /// Builds a DataSet of fixed, renamed tables from the company's data, writes it as UTF-8
        /// XML with schema into a zip entry protected by the company's certificate password, and
        /// streams the zip as the response. It needs a live HttpContext, and it ends the response,
        /// so nothing after the call runs.
        /// </summary>
        public void ExportarParaGARROBEX (out string Error, string CodigoEmpresa, string IdEmpresa)
        {
            clsAccesoDatos acceso = new clsAccesoDatos();
            clsAccesoDatosGeneral accesoGeneral = new clsAccesoDatosGeneral();
            string sql = "";
            string sqlU = "", sqlD = "", CasePais = "", CaseFormaPago = "", NombreDocumento = "", Tabla = "";
            string Campos, CamposE;
            string SqlD = "", SqlI = "";
            Error = "";
            DataSet dtsExpo = new DataSet();
            DataTable dttTabla = new DataTable();
            HttpContext context = HttpContext.Current;
            Byte[] ArchivoBytes = null;

            #region Generar Dataset
            #region Catalogo(s)
            #region Unidades Medida
            // Maps free-text units to unit codes by substring. The WHEN clauses are tested in
            // order and the first match wins, so longer words come before their abbreviations. For
            // example, 'CENTIMETRO' hits '%CENTIM%' and becomes 'CMT' before the later '%METRO%'
            // test can make it 'MTR'. Text matching nothing becomes 'ZZ'.
            sqlU = "(CASE WHEN UPPER(UnidadMedida) LIKE '%PIEZA%' THEN 'H87' WHEN UPPER(UnidadMedida) LIKE '%PZ%' THEN 'H87' WHEN UPPER(UnidadMedida) LIKE '%KILOG%' THEN 'KGM' WHEN UPPER(UnidadMedida) LIKE '%KG%' THEN 'KGM' WHEN UPPER(UnidadMedida) LIKE '%MT2%' THEN 'MTK' WHEN UPPER(UnidadMedida) LIKE '%M2%' THEN 'MTK' WHEN UPPER(UnidadMedida) LIKE '%HORA%' THEN 'HUR' WHEN UPPER(UnidadMedida) LIKE '%HR%' THEN 'HUR' WHEN UPPER(UnidadMedida) LIKE '%TONE%' THEN 'TNE' WHEN UPPER(UnidadMedida) LIKE '%TON%' THEN 'TNE' WHEN UPPER(UnidadMedida) LIKE '%MILIG%' THEN 'MGM' WHEN UPPER(UnidadMedida) LIKE '%MG%' THEN 'MGM' WHEN UPPER(UnidadMedida) LIKE '%KILOM%' THEN 'KMT' WHEN UPPER(UnidadMedida) LIKE '%KM%' THEN 'KMT' WHEN UPPER(UnidadMedida) LIKE '%CENTIM%' THEN 'CMT' WHEN UPPER(UnidadMedida) LIKE '%CM%' THEN 'CMT' WHEN UPPER(UnidadMedida) LIKE '%MILIM%' THEN 'MMT' WHEN UPPER(UnidadMedida) LIKE '%MM%' THEN 'MMT' WHEN UPPER(UnidadMedida) LIKE '%MILIL%' THEN 'MLT' WHEN UPPER(UnidadMedida) LIKE '%ML%' THEN 'MLT' WHEN UPPER(UnidadMedida) LIKE '%SEGU%' THEN 'SEC' WHEN UPPER(UnidadMedida) LIKE '%SEG%' THEN 'SEC' WHEN UPPER(UnidadMedida) LIKE '%MINU%' THEN 'MIN' WHEN UPPER(UnidadMedida) LIKE '%MIN%' THEN 'MIN' WHEN UPPER(UnidadMedida) LIKE '%APLICA%' THEN 'ZZ' WHEN UPPER(UnidadMedida) LIKE '%NA%' THEN 'ZZ' WHEN UPPER(UnidadMedida) LIKE '%ACTIVI%' THEN 'ACT' WHEN UPPER(UnidadMedida) LIKE '%ACT%' THEN 'ACT' WHEN UPPER(UnidadMedida) LIKE '%METRO%' THEN 'MTR' WHEN UPPER(UnidadMedida) LIKE '%MT%' THEN 'MTR' WHEN UPPER(UnidadMedida) LIKE '%LITRO%' THEN 'LTR' WHEN UPPER(UnidadMedida) LIKE '%LT%' THEN 'LTR' ELSE 'ZZ' END)";
            // Mirrors sqlU clause for clause with the same patterns in the same order, so a unit's
            // code and its description always come from the same branch. Any change to one CASE
            // has to be repeated in the other.
            sqlD = "(CASE WHEN UPPER(UnidadMedida) LIKE '%PIEZA%' THEN 'Pieza' WHEN UPPER(UnidadMedida) LIKE '%PZ%' THEN 'Pieza' WHEN UPPER(UnidadMedida) LIKE '%KILOG%' THEN 'Kilogramo' WHEN UPPER(UnidadMedida) LIKE '%KG%' THEN 'Kilogramo' WHEN UPPER(UnidadMedida) LIKE '%MT2%' THEN 'Metro cuadrado' WHEN UPPER(UnidadMedida) LIKE '%M2%' THEN 'Metro cuadrado' WHEN UPPER(UnidadMedida) LIKE '%HORA%' THEN 'Hora' WHEN UPPER(UnidadMedida) LIKE '%HR%' THEN 'Hora' WHEN UPPER(UnidadMedida) LIKE '%TONE%' THEN 'Tonelada' WHEN UPPER(UnidadMedida) LIKE '%TON%' THEN 'Tonelada' WHEN UPPER(UnidadMedida) LIKE '%MILIG%' THEN 'Miligramo' WHEN UPPER(UnidadMedida) LIKE '%MG%' THEN 'Miligramo' WHEN UPPER(UnidadMedida) LIKE '%KILOM%' THEN 'Kilometro' WHEN UPPER(UnidadMedida) LIKE '%KM%' THEN 'Kilometro' WHEN UPPER(UnidadMedida) LIKE '%CENTIM%' THEN 'Centimetro' WHEN UPPER(UnidadMedida) LIKE '%CM%' THEN 'Centimetro' WHEN UPPER(UnidadMedida) LIKE '%MILIM%' THEN 'Milimetro' WHEN UPPER(UnidadMedida) LIKE '%MM%' THEN 'Milimetro' WHEN UPPER(UnidadMedida) LIKE '%MILIL%' THEN 'Mililitro' WHEN UPPER(UnidadMedida) LIKE '%ML%' THEN 'Mililitro' WHEN UPPER(UnidadMedida) LIKE '%SEGU%' THEN 'Segundo' WHEN UPPER(UnidadMedida) LIKE '%SEG%' THEN 'Segundo' WHEN UPPER(UnidadMedida) LIKE '%MINU%' THEN 'Minuto' WHEN UPPER(UnidadMedida) LIKE '%MIN%' THEN 'Minuto' WHEN UPPER(UnidadMedida) LIKE '%APLICA%' THEN 'No Aplica' WHEN UPPER(UnidadMedida) LIKE '%NA%' THEN 'No Aplica' WHEN UPPER(UnidadMedida) LIKE '%ACTIVI%' THEN 'Actividad' WHEN UPPER(UnidadMedida) LIKE '%ACT%' THEN 'Actividad' WHEN UPPER(UnidadMedida) LIKE '%METRO%' THEN 'Metro' WHEN UPPER(UnidadMedida) LIKE '%MT%' THEN 'Metro' WHEN UPPER(UnidadMedida) LIKE '%LITRO%' THEN 'Litro' WHEN UPPER(UnidadMedida) LIKE '%LT%' THEN 'Litro' ELSE 'No Aplica' END)";
            #endregion

            //Articulos
            sql = "SELECT Id AS Codigo,CodigoBarras,Descripcion,'' AS DescripcionExtensa," + sqlU + " AS UnidadMedidaPieza,UltimoCosto AS UltimoCostoPieza,CostoPromedio AS CostoPromedioPieza,Precio1 AS PrecioVentaPieza,0 AS VentaPorCaja,1 AS PiezasPorCaja," + sqlU + " AS UnidadMedidaCaja,UltimoCosto AS UltimoCostoCaja,CostoPromedio AS CostoPromedioCaja,Precio1 AS PrecioVentaCaja,'MXN' AS CodigoMoneda,Categoria,Grupo,'' AS Clasificacion,'' AS AreaImpresion,0 AS VentaPorFraccion,0 AS VentaPorPesada,Existencias,ExistenciasOptimas AS ExistenciasMinimas,ExistenciasOptimas,Existencias AS InventarioInicial,0 AS InventarioInicialBloqueado,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,Contenido,Acumulado,PuntoReorden,0 AS PorcentajeAumento,0 ASVentasUltimaSemana,Estado,FechaModificacion AS FechaCreacion,'' AS UsuarioCreacion,FechaModificacion,'' AS UsuarioModificacion,0 AS AgregarSeries,'01010101' AS ClaveProdServ,'No existe en el catalogo' AS ClaveProdServDescripcion," + sqlD + " AS UnidadMedidaPiezaDescripcion," + sqlD + " AS UnidadMedidaCajaDescripcion FROM [Tabla]articulos";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "articulos";
            dtsExpo.Tables.Add(dttTabla);


            //ArticulosImpuestos
            sql = "SELECT '' AS Id,Id AS CodigoArticulo,'IVA '+STR(TasaIva, 2, 0) AS CodigoImpuesto FROM [Tabla]articulos WHERE TasaIva>=0 " +
                "UNION " +
                "SELECT '' AS Id,Id AS CodigoArticulo,'IEPS '+STR(TasaIeps, 2, 0) AS CodigoImpuesto FROM [Tabla]articulos WHERE TasaIeps>0 " +  
                "UNION "+
                "SELECT '' AS Id,Id AS CodigoArticulo,'IVA RET '+STR(TasaRetenido, 2, 4) AS CodigoImpuesto FROM [Tabla]articulos WHERE TasaRetenido>0 "+    
                "UNION " +
                "SELECT '' AS Id,Id AS CodigoArticulo,'ISR '+STR(TasaIsr, 2, 0) AS CodigoImpuesto FROM [Tabla]articulos WHERE TasaIsr>0 ";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "articulosimpuestos";
            dtsExpo.Tables.Add(dttTabla);

            //Clientes
            sql = "SELECT Id AS Codigo,'' AS CodigoAleatorio,NombreEmpresa,Telefono,Telefono AS Celular,Correo,'' AS PrecioPreferente,'' AS ListaPreferente,'PUE' AS MetodoDePago,DiasCredito,LimiteCredito,0 AS NotificarActividad,0 AS NotificarFinanzas,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,'Activo' AS Estado,FechaModificacion AS FechaCreacion,'' AS UsuarioCreacion,FechaModificacion,'' AS UsuarioModificacion FROM [Tabla]clientes";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "clientes";
            dtsExpo.Tables.Add(dttTabla);

            // Country text becomes a three-letter code, first match wins. For example, 'ESPAÑA'
            // gives 'ESP', 'ESTADOS UNIDOS' matches only '%EST%' and gives 'USA', and anything
            // unmatched, such as 'MEXICO', gives 'MEX'.
            CasePais = "(CASE WHEN UPPER(Pais) LIKE '%ESP%' THEN 'ESP' WHEN UPPER(Pais) LIKE '%CAN%' THEN 'CAN' WHEN UPPER(Pais) LIKE '%USA%' THEN 'USA' WHEN UPPER(Pais) LIKE '%EST%' THEN 'USA' ELSE 'MEX' END)";
            // Each client gets exactly one address row, labelled 'MATRIZ', with fixed values for
            // payment form '99', currency, CFDI use and bank. The source Codigo column is moved
            // into CuentaContable.
            sql = "SELECT '' AS Id,'MATRIZ' AS Sucursal,Id AS CodigoCliente,Rfc,RazonSocial,Calle,NoExterior,NoInterior,Colonia,'' AS Localidad,Referencia,Municipio,Estado AS EntidadFederativa," + CasePais + " AS Pais,CodigoPostal,Telefono,'' AS Celular,Correo,Vendedor AS CodigoVendedor,Ruta AS CodigoRuta,'' AS DiaVisita,'99' AS FormaPago,NumCtaPago,'MXN' AS CodigoMoneda,Codigo AS CuentaContable,'' AS Estado,FechaModificacion AS FechaCreacion,'' AS UsuarioCreacion,FechaModificacion,'' AS UsuarioModificacion,'' AS NumRegIdTrib,'P01' AS UsoCFDI,'1' AS CodigoBanco FROM [Tabla]clientes";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "clientesdireccion";
            dtsExpo.Tables.Add(dttTabla);

            //Proveedores
            sql = "SELECT Id AS Codigo,'' AS CodigoAleatorio,NombreEmpresa,Telefono,Telefono AS Celular,Correo,'' AS PrecioPreferente,'' AS ListaPreferente,'PUE' AS MetodoDePago,DiasCredito,LimiteCredito,0 AS NotificarActividad,0 AS NotificarFinanzas,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,'Activo' AS Estado,FechaModificacion AS FechaCreacion,'' AS UsuarioCreacion,FechaModificacion,'' AS UsuarioModificacion FROM [Tabla]proveedores";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "proveedores";
            dtsExpo.Tables.Add(dttTabla);

            CasePais = "(CASE WHEN UPPER(Pais) LIKE '%ESP%' THEN 'ESP' WHEN UPPER(Pais) LIKE '%CAN%' THEN 'CAN' WHEN UPPER(Pais) LIKE '%USA%' THEN 'USA' WHEN UPPER(Pais) LIKE '%EST%' THEN 'USA' ELSE 'MEX' END)";
            // Supplier addresses match the client address layout, except that NumCtaPago is always
            // blank and the link column is CodigoProveedor.
            sql = "SELECT '' AS Id,'MATRIZ' AS Sucursal,Id AS CodigoProveedor,Rfc,RazonSocial,Calle,NoExterior,NoInterior,Colonia,'' AS Localidad,Referencia,Municipio,Estado AS EntidadFederativa," + CasePais + " AS Pais,CodigoPostal,Telefono,'' AS Celular,Correo,Vendedor AS CodigoVendedor,Ruta AS CodigoRuta,'' AS DiaVisita,'99' AS FormaPago,'' AS NumCtaPago,'MXN' AS CodigoMoneda,Codigo AS CuentaContable,'' AS Estado,FechaModificacion AS FechaCreacion,'' AS UsuarioCreacion,FechaModificacion,'' AS UsuarioModificacion,'' AS NumRegIdTrib,'P01' AS UsoCFDI,'1' AS CodigoBanco FROM [Tabla]proveedores";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "proveedoresdireccion";
            dtsExpo.Tables.Add(dttTabla);

            //NominaEmpleados
            Tabla = "empleados";
            Campos = "IdEmpresa,TipoRegimen,FechaModificacion,TipoRegimenC";
            CamposE = "Id AS Codigo,Estado AS EntidadFederativa";
            CrearInstruccionSelect(out SqlD, Tabla, Campos, CamposE, "CLABE", CodigoEmpresa);
            // The extra columns are appended after the generated list, so they land at the end of
            // the row.
            sql = "SELECT " + SqlD + ",'' AS Banco,TipoRegimenC AS TipoRegimen FROM [Tabla]" + Tabla;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "nominaempleados";
            dtsExpo.Tables.Add(dttTabla);

            //DocumentoFacturaCliente
            sqlD = "(SELECT TOP 1 c.Id FROM [Tabla]clientes c WHERE c.Rfc=d.RfcReceptor)";
            // Invoices fill both Folio and FolioFactura with Serie+Folio; under the default SQL
            // Server setting, a NULL Serie or Folio makes the whole value NULL. Importe is
            // computed as SubTotal minus Descuento, and several fields with no source become
            // blanks or zeros.
            sql = "SELECT Serie+Folio AS Folio,'' AS FolioAleatorio,Id AS FolioRecurrente,'' AS FolioUnicoDocumentos,'' AS FolioCotizacion,'' AS FolioVentaCompra,'' AS FolioDevolucion,Serie+Folio AS FolioFactura,'' AS FolioCredito,'' AS FolioSalidaEntrada,'' AS FolioNomina,'' AS FolioAsociado,'' AS NombreValidacion,Fecha AS FechaDocumento,Fecha AS FechaPrometido,Fecha AS FechaEntregado,Fecha AS FechaVencimiento,Fecha AS FechaIntereses,Fecha AS FechaNotificacion,CondicionesDePago AS CondicionPago,0 AS DiasCredito,'' AS CodigoPromocion,Moneda AS CodigoMoneda,TipoCambio,'Desglosar' AS DesglosarPrecio," + sqlD + " AS ReceptorFacturacion,'MATRIZ' AS SucursalFacturacion,'' AS CodigoRemitente,'' AS SucursalRemitente,'' AS CodigoDestinatario,'' AS SucursalDestinatario,'' AS Observaciones,CorreoEnvio,'' AS CodigoEquipo,'' AS DescripcionFallo,SubTotal AS SubImporte,Descuento AS DescuentoGeneral,TipoDescuento,0 AS DescuentoIndividual,(SubTotal-Descuento) AS Importe,TotalImpuestosTrasladados AS ImpuestosTrasladados,TotalImpuestosRetenidos AS ImpuestosRetenidos,Total,0 AS Abonos,0 AS Devoluciones,0 AS Intereses,0 AS Saldo,'' AS TotalLetra,CampoAdicional1 AS Adicional1,CampoAdicional2 AS Adicional2,CampoAdicional3 AS Adicional3,CampoAdicional4 AS Adicional4,CampoAdicional5 AS Adicional5,'' AS Ubicacion,EstadoDocumento AS Estado,Fecha AS FechaCreacion,'' AS UsuarioCreacion,Fecha AS FechaModificacion,'' AS UsuarioModificacion FROM [Tabla]documentofactura d";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "documentofacturacliente";
            dtsExpo.Tables.Add(dttTabla);

            //DocumentoCreditoCliente
            sqlD = "(SELECT TOP 1 c.Id FROM [Tabla]clientes c WHERE c.Rfc=d.RfcReceptor)";
            // Credit notes use the invoice layout, but the combined folio goes into FolioCredito
            // and FolioFactura is left blank.
            sql = "SELECT Serie+Folio AS Folio,'' AS FolioAleatorio,Id AS FolioRecurrente,'' AS FolioUnicoDocumentos,'' AS FolioCotizacion,'' AS FolioVentaCompra,'' AS FolioDevolucion,'' AS FolioFactura,Serie+Folio AS FolioCredito,'' AS FolioSalidaEntrada,'' AS FolioNomina,'' AS FolioAsociado,'' AS NombreValidacion,Fecha AS FechaDocumento,Fecha AS FechaPrometido,Fecha AS FechaEntregado,Fecha AS FechaVencimiento,Fecha AS FechaIntereses,Fecha AS FechaNotificacion,CondicionesDePago AS CondicionPago,0 AS DiasCredito,'' AS CodigoPromocion,Moneda AS CodigoMoneda,TipoCambio,'Desglosar' AS DesglosarPrecio," + sqlD + " AS ReceptorFacturacion,'MATRIZ' AS SucursalFacturacion,'' AS CodigoRemitente,'' AS SucursalRemitente,'' AS CodigoDestinatario,'' AS SucursalDestinatario,'' AS Observaciones,CorreoEnvio,'' AS CodigoEquipo,'' AS DescripcionFallo,SubTotal AS SubImporte,Descuento AS DescuentoGeneral,TipoDescuento,0 AS DescuentoIndividual,(SubTotal-Descuento) AS Importe,TotalImpuestosTrasladados AS ImpuestosTrasladados,TotalImpuestosRetenidos AS ImpuestosRetenidos,Total,0 AS Abonos,0 AS Devoluciones,0 AS Intereses,0 AS Saldo,'' AS TotalLetra,CampoAdicional1 AS Adicional1,CampoAdicional2 AS Adicional2,CampoAdicional3 AS Adicional3,CampoAdicional4 AS Adicional4,CampoAdicional5 AS Adicional5,'' AS Ubicacion,EstadoDocumento AS Estado,Fecha AS FechaCreacion,'' AS UsuarioCreacion,Fecha AS FechaModificacion,'' AS UsuarioModificacion FROM [Tabla]documentocredito d";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "documentocreditocliente";
            dtsExpo.Tables.Add(dttTabla);

            //DocumentoNomina
            sql = "SELECT Serie+Folio AS Folio,'' AS FolioAleatorio,Id AS FolioRecurrente,'' AS FolioUnicoDocumentos,'' AS FolioCotizacion,'' AS FolioVentaCompra,'' AS FolioDevolucion,'' AS FolioFactura,'' AS FolioCredito,'' AS FolioSalidaEntrada,Serie+Folio AS FolioNomina,'' AS FolioAsociado,'' AS NombreValidacion,Fecha AS FechaDocumento,Fecha AS FechaPrometido,Fecha AS FechaEntregado,Fecha AS FechaVencimiento,Fecha AS FechaIntereses,Fecha AS FechaNotificacion,CondicionesDePago AS CondicionPago,0 AS DiasCredito,'' AS CodigoPromocion,Moneda AS CodigoMoneda,TipoCambio,'Desglosar' AS DesglosarPrecio,IdReceptor AS ReceptorFacturacion,'MATRIZ' AS SucursalFacturacion,'' AS CodigoRemitente,'' AS SucursalRemitente,'' AS CodigoDestinatario,'' AS SucursalDestinatario,'' AS Observaciones,CorreoEnvio,'' AS CodigoEquipo,'' AS DescripcionFallo,SubTotal AS SubImporte,Descuento AS DescuentoGeneral,TipoDescuento,0 AS DescuentoIndividual,(SubTotal-Descuento) AS Importe,TotalImpuestosTrasladados AS ImpuestosTrasladados,TotalImpuestosRetenidos AS ImpuestosRetenidos,Total,0 AS Abonos,0 AS Devoluciones,0 AS Intereses,0 AS Saldo,TotalLetra,CampoAdicional1 AS Adicional1,CampoAdicional2 AS Adicional2,CampoAdicional3 AS Adicional3,CampoAdicional4 AS Adicional4,CampoAdicional5 AS Adicional5,'' AS Ubicacion,EstadoDocumento AS Estado,Fecha AS FechaCreacion,'' AS UsuarioCreacion,Fecha AS FechaModificacion,'' AS UsuarioModificacion FROM [Tabla]documentonomina d";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "documentonomina";
            dtsExpo.Tables.Add(dttTabla);

            //CfdiEmitidos
            sql = "SELECT '' AS Id,Serie+Folio AS FolioFactura,'' AS FolioCredito,'' AS FolioNomina,ArchivoXml AS CfdiXml,AcuseCancelacion AS AcuseXml,Version,Serie,Folio,Fecha AS FechaTimbrado,MetodoDePago AS FormaDePago,UUID,MotivoDescuento,'PUE' AS MetodoDePago,'I' AS TipoDeComprobante,'' AS NoAutorizacion,Fecha AS FechaAutorizacion,'' AS Leyenda,FolioFiscalOrig AS FolioFiscalOriginal,SerieFolioFiscalOrig AS SerieFolioFiscalOriginal,FechaFolioFiscalOrig AS FechaFolioFiscalOriginal,MontoFolioFiscalOrig AS MontoFolioFiscalOriginal,Sello,NoCertificado,Certificado,CondicionesDePago,LEFT(LugarExpedicion,15) AS LugarExpedicion,'' AS Confirmacion,'' AS TipoDeRelacion,'' AS UUIDRelacionado,LEFT(RegimenFiscal,15) AS RegimenFiscal,'' AS ResidenciaFiscal,NumRegIdTribReceptor AS NumRegIdTrib,'I01' AS UsoCFDI,'' AS TipoFactor,'' AS TasaOCuota,'' AS NumeroPedimento,'' AS NumeroCuentaPredial,Complemento,'' AS SelloSAT,'' AS NoCertificadoSAT,TotalRetencionLocal,TotalTrasladoLocal FROM [Tabla]documentofactura " +
                "UNION " +
                "SELECT '' AS Id,'' AS FolioFactura,Serie+Folio AS FolioCredito,'' AS FolioNomina,ArchivoXml AS CfdiXml,AcuseCancelacion AS AcuseXml,Version,Serie,Folio,Fecha AS FechaTimbrado,MetodoDePago AS FormaDePago,UUID,MotivoDescuento,'PUE' AS MetodoDePago,'E' AS TipoDeComprobante,'' AS NoAutorizacion,Fecha AS FechaAutorizacion,'' AS Leyenda,FolioFiscalOrig AS FolioFiscalOriginal,SerieFolioFiscalOrig AS SerieFolioFiscalOriginal,FechaFolioFiscalOrig AS FechaFolioFiscalOriginal,MontoFolioFiscalOrig AS MontoFolioFiscalOriginal,Sello,NoCertificado,Certificado,CondicionesDePago,LEFT(LugarExpedicion,15) AS LugarExpedicion,'' AS Confirmacion,'' AS TipoDeRelacion,'' AS UUIDRelacionado,LEFT(RegimenFiscal,15) AS RegimenFiscal,'' AS ResidenciaFiscal,NumRegIdTribReceptor AS NumRegIdTrib,'I01' AS UsoCFDI,'' AS TipoFactor,'' AS TasaOCuota,'' AS NumeroPedimento,'' AS NumeroCuentaPredial,Complemento,'' AS SelloSAT,'' AS NoCertificadoSAT,TotalRetencionLocal,TotalTrasladoLocal FROM [Tabla]documentocredito " +
                "UNION " +
                "SELECT '' AS Id,'' AS FolioFactura,'' AS FolioCredito,Serie+Folio AS FolioNomina,CfdiXml,AcuseXml,Version,Serie,Folio,FechaTimbrado,MetodoDePago AS FormaDePago,UUID,MotivoDescuento,'PUE' AS MetodoDePago,'N' AS TipoDeComprobante,'' AS NoAutorizacion,FechaTimbrado AS FechaAutorizacion,'' AS Leyenda,FolioFiscalOrig AS FolioFiscalOriginal,SerieFolioFiscalOrig AS SerieFolioFiscalOriginal,FechaFolioFiscalOrig AS FechaFolioFiscalOriginal,MontoFolioFiscalOrig AS MontoFolioFiscalOriginal,Sello,NoCertificado,Certificado,CondicionesDePago,LEFT(LugarExpedicion,15) AS LugarExpedicion,'' AS Confirmacion,'' AS TipoDeRelacion,'' AS UUIDRelacionado,LEFT(RegimenFiscal,15) AS RegimenFiscal,'' AS ResidenciaFiscal,'' AS NumRegIdTrib,'I01' AS UsoCFDI,'' AS TipoFactor,'' AS TasaOCuota,'' AS NumeroPedimento,'' AS NumeroCuentaPredial,'' AS Complemento,SelloSAT,NoCertificadoSAT,0 AS TotalRetencionLocal,0 AS TotalTrasladoLocal FROM [Tabla]documentonomina";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "cfdiemitidos";
            dtsExpo.Tables.Add(dttTabla);

            //DocumentoCompra
            sql = "SELECT Folio,'' AS FolioAleatorio,Id AS FolioRecurrente,'' AS FolioUnicoDocumentos,'' AS FolioCotizacion,Folio AS FolioVentaCompra,'' AS FolioDevolucion,'' AS FolioFactura,'' AS FolioCredito,'' AS FolioSalidaEntrada,'' AS FolioNomina,'' AS FolioAsociado,'' AS NombreValidacion,FechaDocumento,FechaDocumento AS FechaPrometido,FechaDocumento AS FechaEntregado,FechaVencimiento,FechaVencimiento AS FechaIntereses,FechaVencimiento AS FechaNotificacion,CondicionPago,DiasCredito,'' AS CodigoPromocion,'MXN' AS CodigoMoneda,TipoCambio,DesglosarPrecio,IdReceptor AS ReceptorFacturacion,'MATRIZ' AS SucursalFacturacion,'' AS CodigoRemitente,'' AS SucursalRemitente,'' AS CodigoDestinatario,'' AS SucursalDestinatario,Observaciones,'' AS CorreoEnvio,'' AS CodigoEquipo,'' AS DescripcionFallo,SubImporte,Descuentos AS DescuentoGeneral,TipoDescuento,0 AS DescuentoIndividual,Importe,(IepsTotal+IvaTotal) AS ImpuestosTrasladados,(RetencionTotal+IsrTotal) AS ImpuestosRetenidos,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,(Adicional5+' '+NombreEmpresaReceptor) AS Adicional5,EstadoDocumento AS Estado,'' AS Ubicacion,FechaDocumento AS FechaCreacion,Usuario AS UsuarioCreacion,FechaDocumento AS FechaModificacion,Usuario AS UsuarioModificacion FROM [Tabla]documentocompra";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "documentocompra";
            dtsExpo.Tables.Add(dttTabla);

            //DocumentoCotizacion 
            sql = "SELECT Folio,'' AS FolioAleatorio,Id AS FolioRecurrente,'' AS FolioUnicoDocumentos,Folio AS FolioCotizacion,'' AS FolioVentaCompra,'' AS FolioDevolucion,'' AS FolioFactura,'' AS FolioCredito,'' AS FolioSalidaEntrada,'' AS FolioNomina,'' AS FolioAsociado,'2 - Cotizacion' AS NombreValidacion,FechaDocumento,FechaDocumento AS FechaPrometido,FechaDocumento AS FechaEntregado,FechaVencimiento,FechaVencimiento AS FechaIntereses,FechaVencimiento AS FechaNotificacion,CondicionPago,DiasCredito,'' AS CodigoPromocion,'MXN' AS CodigoMoneda,TipoCambio,DesglosarPrecio,IdReceptor AS ReceptorFacturacion,'MATRIZ' AS SucursalFacturacion,'' AS CodigoRemitente,'' AS SucursalRemitente,'' AS CodigoDestinatario,'' AS SucursalDestinatario,Observaciones,'' AS CorreoEnvio,'' AS CodigoEquipo,'' AS DescripcionFallo,SubImporte,Descuentos AS DescuentoGeneral,TipoDescuento,0 AS DescuentoIndividual,Importe,(IepsTotal+IvaTotal) AS ImpuestosTrasladados,(RetencionTotal+IsrTotal) AS ImpuestosRetenidos,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,(Adicional5+' '+NombreEmpresaReceptor) AS Adicional5,EstadoDocumento AS Estado,'' AS Ubicacion,FechaDocumento AS FechaCreacion,Usuario AS UsuarioCreacion,FechaDocumento AS FechaModificacion,Usuario AS UsuarioModificacion FROM [Tabla]documentocotizacion";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "documentocotizacion";
            dtsExpo.Tables.Add(dttTabla);

            //DocumentoDevolucion
            sql = "SELECT Folio,'' AS FolioAleatorio,Id AS FolioRecurrente,'' AS FolioUnicoDocumentos,'' AS FolioCotizacion,'' AS FolioVentaCompra,Folio AS FolioDevolucion,'' AS FolioFactura,'' AS FolioCredito,'' AS FolioSalidaEntrada,'' AS FolioNomina,'' AS FolioAsociado,'' AS NombreValidacion,FechaDocumento,FechaDocumento AS FechaPrometido,FechaDocumento AS FechaEntregado,FechaVencimiento,FechaVencimiento AS FechaIntereses,FechaVencimiento AS FechaNotificacion,CondicionPago,DiasCredito,'' AS CodigoPromocion,'MXN' AS CodigoMoneda,TipoCambio,DesglosarPrecio,IdReceptor AS ReceptorFacturacion,'MATRIZ' AS SucursalFacturacion,'' AS CodigoRemitente,'' AS SucursalRemitente,'' AS CodigoDestinatario,'' AS SucursalDestinatario,Observaciones,'' AS CorreoEnvio,'' AS CodigoEquipo,'' AS DescripcionFallo,SubImporte,Descuentos AS DescuentoGeneral,TipoDescuento,0 AS DescuentoIndividual,Importe,(IepsTotal+IvaTotal) AS ImpuestosTrasladados,(RetencionTotal+IsrTotal) AS ImpuestosRetenidos,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,(Adicional5+' '+NombreEmpresaReceptor) AS Adicional5,EstadoDocumento AS Estado,'' AS Ubicacion,FechaDocumento AS FechaCreacion,Usuario AS UsuarioCreacion,FechaDocumento AS FechaModificacion,Usuario AS UsuarioModificacion FROM [Tabla]documentodevolucion";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "documentodevolucion";
            dtsExpo.Tables.Add(dttTabla);

            //DocumentoEntrada
            sql = "SELECT Folio,'' AS FolioAleatorio,Id AS FolioRecurrente,'' AS FolioUnicoDocumentos,'' AS FolioCotizacion,'' AS FolioVentaCompra,'' AS FolioDevolucion,'' AS FolioFactura,'' AS FolioCredito,Folio AS FolioSalidaEntrada,'' AS FolioNomina,'' AS FolioAsociado,'' AS NombreValidacion,FechaDocumento,FechaDocumento AS FechaPrometido,FechaDocumento AS FechaEntregado,FechaVencimiento,FechaVencimiento AS FechaIntereses,FechaVencimiento AS FechaNotificacion,CondicionPago,DiasCredito,'' AS CodigoPromocion,'MXN' AS CodigoMoneda,TipoCambio,DesglosarPrecio,IdReceptor AS ReceptorFacturacion,'MATRIZ' AS SucursalFacturacion,'' AS CodigoRemitente,'' AS SucursalRemitente,'' AS CodigoDestinatario,'' AS SucursalDestinatario,Observaciones,'' AS CorreoEnvio,'' AS CodigoEquipo,'' AS DescripcionFallo,SubImporte,Descuentos AS DescuentoGeneral,TipoDescuento,0 AS DescuentoIndividual,Importe,(IepsTotal+IvaTotal) AS ImpuestosTrasladados,(RetencionTotal+IsrTotal) AS ImpuestosRetenidos,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,(Adicional5+' '+NombreEmpresaReceptor) AS Adicional5,EstadoDocumento AS Estado,'' AS Ubicacion,FechaDocumento AS FechaCreacion,Usuario AS UsuarioCreacion,FechaDocumento AS FechaModificacion,Usuario AS UsuarioModificacion FROM [Tabla]documentoentrada";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "documentoentrada";
            dtsExpo.Tables.Add(dttTabla);

            //DocumentoPedido
            sql = "SELECT Folio,'' AS FolioAleatorio,Id AS FolioRecurrente,'' AS FolioUnicoDocumentos,'' AS FolioCotizacion,'' AS FolioVentaCompra,'' AS FolioDevolucion,'' AS FolioFactura,'' AS FolioCredito,'' AS FolioSalidaEntrada,'' AS FolioNomina,'' AS FolioAsociado,'Servicio' AS NombreValidacion,FechaDocumento,FechaDocumento AS FechaPrometido,FechaDocumento AS FechaEntregado,FechaVencimiento,FechaVencimiento AS FechaIntereses,FechaVencimiento AS FechaNotificacion,CondicionPago,DiasCredito,'' AS CodigoPromocion,'MXN' AS CodigoMoneda,TipoCambio,DesglosarPrecio,IdReceptor AS ReceptorFacturacion,'MATRIZ' AS SucursalFacturacion,'' AS CodigoRemitente,'' AS SucursalRemitente,'' AS CodigoDestinatario,'' AS SucursalDestinatario,Observaciones,'' AS CorreoEnvio,'' AS CodigoEquipo,'' AS DescripcionFallo,SubImporte,Descuentos AS DescuentoGeneral,TipoDescuento,0 AS DescuentoIndividual,Importe,(IepsTotal+IvaTotal) AS ImpuestosTrasladados,(RetencionTotal+IsrTotal) AS ImpuestosRetenidos,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,(Adicional5+' '+NombreEmpresaReceptor) AS Adicional5,EstadoDocumento AS Estado,'' AS Ubicacion,FechaDocumento AS FechaCreacion,Usuario AS UsuarioCreacion,FechaDocumento AS FechaModificacion,Usuario AS UsuarioModificacion FROM [Tabla]documentopedido";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "documentopedido";
            dtsExpo.Tables.Add(dttTabla);

            //DocumentoRechazo
            sql = "SELECT Folio,'' AS FolioAleatorio,Id AS FolioRecurrente,'' AS FolioUnicoDocumentos,'' AS FolioCotizacion,'' AS FolioVentaCompra,Folio AS FolioDevolucion,'' AS FolioFactura,'' AS FolioCredito,'' AS FolioSalidaEntrada,'' AS FolioNomina,'' AS FolioAsociado,'' AS NombreValidacion,FechaDocumento,FechaDocumento AS FechaPrometido,FechaDocumento AS FechaEntregado,FechaVencimiento,FechaVencimiento AS FechaIntereses,FechaVencimiento AS FechaNotificacion,CondicionPago,DiasCredito,'' AS CodigoPromocion,'MXN' AS CodigoMoneda,TipoCambio,DesglosarPrecio,IdReceptor AS ReceptorFacturacion,'MATRIZ' AS SucursalFacturacion,'' AS CodigoRemitente,'' AS SucursalRemitente,'' AS CodigoDestinatario,'' AS SucursalDestinatario,Observaciones,'' AS CorreoEnvio,'' AS CodigoEquipo,'' AS DescripcionFallo,SubImporte,Descuentos AS DescuentoGeneral,TipoDescuento,0 AS DescuentoIndividual,Importe,(IepsTotal+IvaTotal) AS ImpuestosTrasladados,(RetencionTotal+IsrTotal) AS ImpuestosRetenidos,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,(Adicional5+' '+NombreEmpresaReceptor) AS Adicional5,EstadoDocumento AS Estado,'' AS Ubicacion,FechaDocumento AS FechaCreacion,Usuario AS UsuarioCreacion,FechaDocumento AS FechaModificacion,Usuario AS UsuarioModificacion FROM [Tabla]documentorechazo";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "documentorechazo";
            dtsExpo.Tables.Add(dttTabla);

            //DocumentoSalida
            sql = "SELECT Folio,'' AS FolioAleatorio,Id AS FolioRecurrente,'' AS FolioUnicoDocumentos,'' AS FolioCotizacion,'' AS FolioVentaCompra,'' AS FolioDevolucion,'' AS FolioFactura,'' AS FolioCredito,Folio AS FolioSalidaEntrada,'' AS FolioNomina,'' AS FolioAsociado,'' AS NombreValidacion,FechaDocumento,FechaDocumento AS FechaPrometido,FechaDocumento AS FechaEntregado,FechaVencimiento,FechaVencimiento AS FechaIntereses,FechaVencimiento AS FechaNotificacion,CondicionPago,DiasCredito,'' AS CodigoPromocion,'MXN' AS CodigoMoneda,TipoCambio,DesglosarPrecio,IdReceptor AS ReceptorFacturacion,'MATRIZ' AS SucursalFacturacion,'' AS CodigoRemitente,'' AS SucursalRemitente,'' AS CodigoDestinatario,'' AS SucursalDestinatario,Observaciones,'' AS CorreoEnvio,'' AS CodigoEquipo,'' AS DescripcionFallo,SubImporte,Descuentos AS DescuentoGeneral,TipoDescuento,0 AS DescuentoIndividual,Importe,(IepsTotal+IvaTotal) AS ImpuestosTrasladados,(RetencionTotal+IsrTotal) AS ImpuestosRetenidos,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,(Adicional5+' '+NombreEmpresaReceptor) AS Adicional5,EstadoDocumento AS Estado,'' AS Ubicacion,FechaDocumento AS FechaCreacion,Usuario AS UsuarioCreacion,FechaDocumento AS FechaModificacion,Usuario AS UsuarioModificacion FROM [Tabla]documentosalida";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "documentosalida";
            dtsExpo.Tables.Add(dttTabla);

            //DocumentoVenta
            sql = "SELECT Folio,'' AS FolioAleatorio,Id AS FolioRecurrente,'' AS FolioUnicoDocumentos,'' AS FolioCotizacion,Folio AS FolioVentaCompra,'' AS FolioDevolucion,Grupo AS FolioFactura,'' AS FolioCredito,'' AS FolioSalidaEntrada,'' AS FolioNomina,'' AS FolioAsociado,'' AS NombreValidacion,FechaDocumento,FechaDocumento AS FechaPrometido,FechaDocumento AS FechaEntregado,FechaVencimiento,FechaVencimiento AS FechaIntereses,FechaVencimiento AS FechaNotificacion,CondicionPago,DiasCredito,'' AS CodigoPromocion,'MXN' AS CodigoMoneda,TipoCambio,DesglosarPrecio,IdReceptor AS ReceptorFacturacion,'MATRIZ' AS SucursalFacturacion,'' AS CodigoRemitente,'' AS SucursalRemitente,'' AS CodigoDestinatario,'' AS SucursalDestinatario,Observaciones,'' AS CorreoEnvio,'' AS CodigoEquipo,'' AS DescripcionFallo,SubImporte,Descuentos AS DescuentoGeneral,TipoDescuento,0 AS DescuentoIndividual,Importe,(IepsTotal+IvaTotal) AS ImpuestosTrasladados,(RetencionTotal+IsrTotal) AS ImpuestosRetenidos,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,(Adicional5+' '+NombreEmpresaReceptor) AS Adicional5,EstadoDocumento AS Estado,'' AS Ubicacion,FechaDocumento AS FechaCreacion,Usuario AS UsuarioCreacion,FechaDocumento AS FechaModificacion,Usuario AS UsuarioModificacion FROM [Tabla]documentoventa";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "documentoventa";
            dtsExpo.Tables.Add(dttTabla);

            //Cobros
            CaseFormaPago = "(CASE WHEN Efectivo>0 THEN '01' WHEN Tarjeta>0 THEN '04' WHEN Cheque>0 THEN '02' WHEN Deposito>0 THEN '03' ELSE '99' END)";
            // Receipts are tagged 'Ingreso', the exchange rate is fixed at 1, and the source
            // IdCuenta becomes FolioVentaCompra.
            sql = "SELECT Folio,Fecha,Fecha AS FechaAplicacion,Observaciones AS Referencia,Cambio,AbonoTotal," + CaseFormaPago + " AS FormatoPago,'MXN' AS CodigoMoneda,1 AS TipoCambio,Observaciones,AbonoTotalLetra,IdCredito AS FolioCredito,IdCaja AS FolioCaja,'' AS FolioOperacionBanco,'Ingreso' AS TipoAbono,IdCuenta AS FolioVentaCompra,'Activo' AS Estado,Fecha AS FechaCreacion,Usuario AS UsuarioCreacion,Fecha AS FechaModificacion,Usuario AS UsuarioModificacion FROM [Tabla]cobros";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "cobros";
            dtsExpo.Tables.Add(dttTabla);

            //Pagos
            sql = "SELECT Folio,Fecha,Fecha AS FechaAplicacion,Observaciones AS Referencia,Cambio,AbonoTotal,"+CaseFormaPago+ " AS FormatoPago,'MXN' AS CodigoMoneda,1 AS TipoCambio,Observaciones,AbonoTotalLetra,IdCredito AS FolioCredito,IdCaja AS FolioCaja,'' AS FolioOperacionBanco,'Egreso' AS TipoAbono,IdCuenta AS FolioVentaCompra,'Activo' AS Estado,Fecha AS FechaCreacion,Usuario AS UsuarioCreacion,Fecha AS FechaModificacion,Usuario AS UsuarioModificacion FROM [Tabla]pagos";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "pagos";
            dtsExpo.Tables.Add(dttTabla);
            #endregion Catalogo(s)

            #region Complementos de Nomina
            //NominaCompensacionSaldosAFavor|Finalizdo
            Tabla = "compensacionsaldosafavor";
            Campos = "";
            CamposE = "IdDocumento AS FolioDocumento";
            CrearInstruccionSelect(out SqlD, Tabla, Campos, CamposE, "RemanenteSalFav", CodigoEmpresa);
            sql = "SELECT " + SqlD + " FROM [Tabla]" + Tabla;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "nominacompensacionsaldosafavor";
            dtsExpo.Tables.Add(dttTabla);

            //ExteriorComplemento|Finalizado
            Tabla = "complementocomercioexterior";
            Campos = "";
            CamposE = "IdDocumento AS FolioDocumento";
            CrearInstruccionSelect(out SqlD, Tabla, Campos, CamposE, "", CodigoEmpresa);
            sql = "SELECT " + SqlD + ",'' AS UsuarioCreacion,GETDATE() AS FechaCreacion,GETDATE() AS FechaModificacion,'' AS UsuarioModificacion FROM [Tabla]" + Tabla;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "exteriorcomplemento";
            dtsExpo.Tables.Add(dttTabla);

            //ComplementoDonatarias|Finalizado
            Tabla = "complementodonatarias";
            Campos = "";
            CamposE = "";   
            CrearInstruccionSelect(out SqlD, Tabla, Campos, CamposE, "", CodigoEmpresa);
            sql = "SELECT " + SqlD + " FROM [Tabla]" + Tabla;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "complementodonatarias";
            dtsExpo.Tables.Add(dttTabla);

            //CorteCaja
            sql = "SELECT Id AS Folio,FechaApertura,UsuarioApertura,SaldoInicial,CajaChica,Gastos,FechaCierre,UsuarioCierre,TipoCambio,Moneda1000,Moneda500,Moneda200,Moneda100,Moneda50,Moneda20,Moneda10,Moneda5,Moneda2,Moneda1,Moneda,EstadoCaja AS Estado,FechaCierre AS FechaCreacion,'' AS UsuarioCreacion,FechaCierre AS FechaModificacion,'' AS UsuarioModificacion FROM [Tabla]cortecaja";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "cortecaja";
            dtsExpo.Tables.Add(dttTabla);

            //CorteMontos
            sql = "SELECT '' AS Id,Id AS FolioCorte,'MXN' AS CodigoMoneda,1 AS TipoCambio,'Efectivo' AS FormatoMonto,EfectivoRegistrado AS MontoRegistrado,EfectivoContado AS MontoContado FROM [Tabla]cortecaja "+
                "UNION " +
                "SELECT '' AS Id,Id AS FolioCorte,'MXN' AS CodigoMoneda,1 AS TipoCambio,'Vale' AS FormatoMonto,ValeRegistrado AS MontoRegistrado,ValeContado AS MontoContado FROM [Tabla]cortecaja " +
                "UNION " +
                "SELECT '' AS Id,Id AS FolioCorte,'MXN' AS CodigoMoneda,1 AS TipoCambio,'Tarjeta' AS FormatoMonto,TarjetaRegistrado AS MontoRegistrado,TarjetaContado AS MontoContado FROM [Tabla]cortecaja " +
                "UNION " +
                "SELECT '' AS Id,Id AS FolioCorte,'MXN' AS CodigoMoneda,1 AS TipoCambio,'Cheque' AS FormatoMonto,ChequeRegistrado AS MontoRegistrado,ChequeContado AS MontoContado FROM [Tabla]cortecaja " +
                "UNION " +
                "SELECT '' AS Id,Id AS FolioCorte,'MXN' AS CodigoMoneda,1 AS TipoCambio,'Deposito' AS FormatoMonto,DepositoRegistrado AS MontoRegistrado,DepositoContado AS MontoContado FROM [Tabla]cortecaja";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "cortemontos";
            dtsExpo.Tables.Add(dttTabla);

            //ExteriorDescripciones|Finalizado
            sql = "SELECT '' AS Id,IdDocumento AS FolioDocumento,'' AS NumeroArticulo,'' AS CodigoArticulo,NoIdentificacion,Marca,Modelo,SubModelo,NumeroSerie FROM [Tabla]descripcioncomercioexterior";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "exteriordescripciones";
            dtsExpo.Tables.Add(dttTabla);

            //NominaAccionesTitulos|Finalizado
            Tabla = "desgloseaccionestitulos";
            Campos = "";
            CamposE = "IdDocumento AS FolioDocumento";
            CrearInstruccionSelect(out SqlD,Tabla,Campos,CamposE, "PrecioAlOtorgarse", CodigoEmpresa);
            sql = "SELECT " + SqlD + " FROM [Tabla]" + Tabla;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "nominaaccionestitulos";
            dtsExpo.Tables.Add(dttTabla);

            //NominaComplemento|Finalizado
            Tabla = "desglosecomplementonomina";
            Campos = "Antiguedad,TipoRegimen";
            CamposE = "IdDocumento AS FolioDocumento,AntiguedadT AS Antiguedad,TipoRegimenC AS TipoRegimen";
            CrearInstruccionSelect(out SqlD, Tabla, Campos, CamposE, "DeduccionesTotalExento", CodigoEmpresa);
            sql = "SELECT " + SqlD + " FROM [Tabla]" + Tabla;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "nominacomplemento";
            dtsExpo.Tables.Add(dttTabla);
            #endregion Complementos de Nomina

            #region Catalogo de Desglose
            // This region reads detail and tax tables for each document kind, interleaved with
            // payroll tables in source-table name order. The four trailing arguments are SQL text
            // inserted verbatim: here Actualizados and Costo name source columns, while "0" and
            // "''" become literals.
            NombreDocumento = "compra";
            SelectDesglose(out SqlD, out SqlI, NombreDocumento, "Actualizados", "0", "Costo", "''");    
            sql = SqlD;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "desglose"+NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            sql = SqlI;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "impuestos" + NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            NombreDocumento = "cotizacion";
            SelectDesglose(out SqlD, out SqlI, NombreDocumento, "Actualizados", "0", "Costo", "''");
            sql = SqlD;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "desglose" + NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            sql = SqlI;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "impuestos" + NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            // Credit-note lines get literal zeros for Actualizados and Costo. Their output names
            // gain the suffix "cliente" to match documentocreditocliente.
            NombreDocumento = "credito";
            SelectDesglose(out SqlD, out SqlI, NombreDocumento, "0", "0", "0", "''");
            sql = SqlD;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "desglose" + NombreDocumento+"cliente";
            dtsExpo.Tables.Add(dttTabla);

            sql = SqlI;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "impuestos" + NombreDocumento+"cliente";
            dtsExpo.Tables.Add(dttTabla);

            //NominaDeduccion|Finalizado
            Tabla = "desglosededuccion";
            Campos = "";
            CamposE = "IdDocumento AS FolioDocumento";
            CrearInstruccionSelect(out SqlD, Tabla, Campos, CamposE, "ImporteExento", CodigoEmpresa);
            sql = "SELECT " + SqlD + " FROM [Tabla]" + Tabla;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "nominadeduccion";
            dtsExpo.Tables.Add(dttTabla);

            // Returns use the same arguments as purchases: the source Actualizados and Costo
            // columns, a literal 0 for Validados, and a blank status.
            NombreDocumento = "devolucion";
            SelectDesglose(out SqlD, out SqlI, NombreDocumento, "Actualizados", "0", "Costo", "''");
            sql = SqlD;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "desglose" + NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            sql = SqlI;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "impuestos" + NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            // Entries use the same arguments and naming as purchases.
            NombreDocumento = "entrada";
            SelectDesglose(out SqlD, out SqlI, NombreDocumento, "Actualizados", "0", "Costo", "''");
            sql = SqlD;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "desglose" + NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            sql = SqlI;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "impuestos" + NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            // Invoice lines, like credit-note lines, get literal zeros and the "cliente" suffix,
            // matching documentofacturacliente.
            NombreDocumento = "factura";
            SelectDesglose(out SqlD, out SqlI, NombreDocumento, "0", "0", "0", "''");
            sql = SqlD;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "desglose" + NombreDocumento + "cliente";
            dtsExpo.Tables.Add(dttTabla);

            sql = SqlI;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "impuestos" + NombreDocumento + "cliente";
            dtsExpo.Tables.Add(dttTabla);

            //NominaHorasExtra|Finalizado
            Tabla = "desglosehorasextra";
            Campos = "";
            CamposE = "IdDocumento AS FolioDocumento";
            CrearInstruccionSelect(out SqlD, Tabla, Campos, CamposE, "ImportePagado", CodigoEmpresa);
            sql = "SELECT " + SqlD + " FROM [Tabla]" + Tabla;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "nominahorasextra";
            dtsExpo.Tables.Add(dttTabla);

            //NominaIncapacidad|Finalizado
            Tabla = "desgloseincapacidad";
            Campos = "";
            CamposE = "IdDocumento AS FolioDocumento";
            CrearInstruccionSelect(out SqlD, Tabla, Campos, CamposE, "Descuento", CodigoEmpresa);
            sql = "SELECT " + SqlD + " FROM [Tabla]" + Tabla;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "nominaincapacidad";
            dtsExpo.Tables.Add(dttTabla);

            //NominaOtroPago|Finalizado
            Tabla = "desgloseotropago";
            Campos = "";
            CamposE = "IdDocumento AS FolioDocumento";
            CrearInstruccionSelect(out SqlD, Tabla, Campos, CamposE, "Periodico", CodigoEmpresa);
            sql = "SELECT " + SqlD + " FROM [Tabla]" + Tabla;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "nominaotropago";
            dtsExpo.Tables.Add(dttTabla);

            // Orders pass the literal 'Servicio' as Estado, so every order line is exported with
            // that status.
            NombreDocumento = "pedido";
            SelectDesglose(out SqlD, out SqlI, NombreDocumento, "Actualizados", "0", "Costo", "'Servicio'");
            sql = SqlD;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "desglose" + NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            sql = SqlI;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "impuestos" + NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            //NominaPercepcion|Finalizado 
            Tabla = "desglosepercepcion";
            Campos = "";
            CamposE = "IdDocumento AS FolioDocumento";
            CrearInstruccionSelect(out SqlD, Tabla, Campos, CamposE, "ImporteExento", CodigoEmpresa);
            sql = "SELECT " + SqlD + " FROM [Tabla]" + Tabla;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "nominapercepcion";
            dtsExpo.Tables.Add(dttTabla);

            // Rejections use the same arguments as purchases.
            NombreDocumento = "rechazo";
            SelectDesglose(out SqlD, out SqlI, NombreDocumento, "Actualizados", "0", "Costo", "''");
            sql = SqlD;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "desglose" + NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            sql = SqlI;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "impuestos" + NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            // Exits use the same arguments as purchases.
            NombreDocumento = "salida";
            SelectDesglose(out SqlD, out SqlI, NombreDocumento, "Actualizados", "0", "Costo", "''");
            sql = SqlD;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "desglose" + NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            sql = SqlI;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "impuestos" + NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            //NominaSubcontratacion|Finalizado
            Tabla = "desglosesubcontratacion";
            Campos = "";
            CamposE = "IdDocumento AS FolioDocumento";
            CrearInstruccionSelect(out SqlD, Tabla, Campos, CamposE, "PorcentajeTiempo", CodigoEmpresa);
            sql = "SELECT " + SqlD + " FROM [Tabla]" + Tabla;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "nominasubcontratacion";
            dtsExpo.Tables.Add(dttTabla);

            // For sales, Validados is filled from the detail row's own Id column instead of a
            // literal.
            NombreDocumento = "venta";
            SelectDesglose(out SqlD, out SqlI , NombreDocumento, "Actualizados","Id","Costo","''");
            sql = SqlD;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "desglose" + NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            sql = SqlI;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "impuestos" + NombreDocumento;
            dtsExpo.Tables.Add(dttTabla);

            //NominaJubilacionPensionRetiro|Finalizado
            Tabla = "jubilacionpensionretiro";
            Campos = "";
            CamposE = "IdDocumento AS FolioDocumento";
            CrearInstruccionSelect(out SqlD, Tabla, Campos, CamposE, "IngresoNoAcumulable", CodigoEmpresa);
            sql = "SELECT " + SqlD + " FROM [Tabla]" + Tabla;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "nominajubilacionpensionretiro";
            dtsExpo.Tables.Add(dttTabla);

            //ExteriorMercancias|Finalizado 
            Tabla = "mercanciacomercioexterior";
            Campos = "FolioAux";
            CamposE = "IdDocumento AS FolioDocumento";
            CrearInstruccionSelect(out SqlD, Tabla, Campos, CamposE, "", CodigoEmpresa);
            sql = "SELECT " + SqlD + ",GETDATE() AS FechaCreacion,'' AS UsuarioCreacion,GETDATE() AS FechaModificacion,'' AS UsuarioModificacion FROM [Tabla]" + Tabla;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "exteriormercancias";
            dtsExpo.Tables.Add(dttTabla);

            //NominaSeparacionIndemnizacion|Finalizado 
            Tabla = "separacionindemnizacion";
            Campos = "";
            CamposE = "IdDocumento AS FolioDocumento";
            CrearInstruccionSelect(out SqlD, Tabla, Campos, CamposE, "IngresoNoAcumulable", CodigoEmpresa);
            sql = "SELECT " + SqlD + " FROM [Tabla]" + Tabla;
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "nominaseparacionindemnizacion";
            dtsExpo.Tables.Add(dttTabla);
            #endregion

            #region Catalogo(s) de Desgloseventa
            //DesgloseEntrega
            sql = "SELECT '' AS Id,IdDesgloseVenta AS FolioDocumento,0 AS NumeroArticulo,'' AS CodigoArticulo,Cambio,Devolucion,Entrega,Sugerido,Danado,Caducado,Promocion,Total,0 AS kit FROM [Tabla]desgloseentrega";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "desgloseventaentrega";
            dtsExpo.Tables.Add(dttTabla);

            //Kits
            sql = "SELECT * FROM [Tabla]kits";
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            dttTabla.TableName = "kits";
            dtsExpo.Tables.Add(dttTabla);
            #endregion
            #endregion

            // Stores the same UTC-offset tick value as in ExportarTodo, under the same property
            // name.
            dtsExpo.ExtendedProperties.Add("FechaCreacion", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Ticks);

            //crea memory stream a partir del dataset
            MemoryStream memStream = new MemoryStream();
            // Serializes every table added above, with its schema, in the order the tables were
            // added.
            dtsExpo.WriteXml(memStream, XmlWriteMode.WriteSchema);
            memStream.Capacity++; //dummy value to force array grow and extend sentinel

            // The bytes are decoded as UTF-8 into a string and encoded again, so ArchivoBytes
            // holds exactly the written XML text. ToArray copies only the bytes up to Length, so
            // the capacity change above does not add trailing bytes here.
            Encoding miCodificacion = Encoding.GetEncoding("utf-8");
            string TextoXml = miCodificacion.GetString(memStream.ToArray());

            ArchivoBytes  = System.Text.Encoding.UTF8.GetBytes(TextoXml); //get generated array of bytes
            memStream.Close();

            // As in ExportarTodo, the name follows the current culture's short date pattern.
            string pn = CodigoEmpresa + "_" + DateTime.Now.ToString("d") + ".zip";

            // Clearing the content and headers first makes sure nothing the page buffered earlier
            // ends up mixed into the zip bytes.
            context.Response.Clear();
            context.Response.ClearContent();
            context.Response.ClearHeaders();
            context.Response.ContentType = "application/zip";
            // Marks the response as inline with the generated name, so the client gets the zip
            // under that name.
            context.Response.AddHeader("Content-Disposition", "inline; filename=" + pn);
            // With buffering off, the zip is sent to the client while it is being written, instead
            // of being held in memory until the end.
            context.Response.BufferOutput = false;

            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                // The archive password is the company's ContrasenaCertificado column, read through
                // the general data access without the [Tabla] marker. IdEmpresa is quoted through
                // SqlTexto. This call also overwrites Error.
                zip.Password = accesoGeneral.DatoTablas(out Error, "SELECT ContrasenaCertificado FROM Empresas WHERE Id='" + SqlTexto(IdEmpresa) + "'");

                // The whole export travels as a single entry, respaldo.xml.
                zip.AddEntry("respaldo.xml", ArchivoBytes);
                context.Response.Cache.SetCacheability(HttpCacheability.Private);
                // Saving straight into the output stream sends the compressed, password-protected
                // bytes to the client.
                zip.Save(context.Response.OutputStream);
            }

           context.Response.Flush();
           // In classic ASP.NET, Response.End aborts the thread with a ThreadAbortException. No
           // code after it runs, and a caller's catch block will see that exception.
           context.Response.End();
        }

        /// <summary>
        /// Builds two queries over desglose&lt;NombreDocumento&gt;: one for the lines and one for
        /// their taxes. Actualizados, Validados, Costo and Estado are pasted in as SQL expressions,
        /// so a column name reads that column and a quoted literal yields a constant.
        /// </summary>
        protected void SelectDesglose(out string InstruccionDesglose, out string InstruccionImpuestos, string NombreDocumento, string Actualizados, string Validados, string Costo, string Estado)
        {
            InstruccionDesglose = "";
            InstruccionImpuestos = "";

            // Identical to sqlU in ExportarParaGARROBEX; the two must be kept in step so line
            // units and article units map to the same codes.
            string Sat = "(CASE WHEN UPPER(UnidadMedida) LIKE '%PIEZA%' THEN 'H87' WHEN UPPER(UnidadMedida) LIKE '%PZ%' THEN 'H87' WHEN UPPER(UnidadMedida) LIKE '%KILOG%' THEN 'KGM' WHEN UPPER(UnidadMedida) LIKE '%KG%' THEN 'KGM' WHEN UPPER(UnidadMedida) LIKE '%MT2%' THEN 'MTK' WHEN UPPER(UnidadMedida) LIKE '%M2%' THEN 'MTK' WHEN UPPER(UnidadMedida) LIKE '%HORA%' THEN 'HUR' WHEN UPPER(UnidadMedida) LIKE '%HR%' THEN 'HUR' WHEN UPPER(UnidadMedida) LIKE '%TONE%' THEN 'TNE' WHEN UPPER(UnidadMedida) LIKE '%TON%' THEN 'TNE' WHEN UPPER(UnidadMedida) LIKE '%MILIG%' THEN 'MGM' WHEN UPPER(UnidadMedida) LIKE '%MG%' THEN 'MGM' WHEN UPPER(UnidadMedida) LIKE '%KILOM%' THEN 'KMT' WHEN UPPER(UnidadMedida) LIKE '%KM%' THEN 'KMT' WHEN UPPER(UnidadMedida) LIKE '%CENTIM%' THEN 'CMT' WHEN UPPER(UnidadMedida) LIKE '%CM%' THEN 'CMT' WHEN UPPER(UnidadMedida) LIKE '%MILIM%' THEN 'MMT' WHEN UPPER(UnidadMedida) LIKE '%MM%' THEN 'MMT' WHEN UPPER(UnidadMedida) LIKE '%MILIL%' THEN 'MLT' WHEN UPPER(UnidadMedida) LIKE '%ML%' THEN 'MLT' WHEN UPPER(UnidadMedida) LIKE '%SEGU%' THEN 'SEC' WHEN UPPER(UnidadMedida) LIKE '%SEG%' THEN 'SEC' WHEN UPPER(UnidadMedida) LIKE '%MINU%' THEN 'MIN' WHEN UPPER(UnidadMedida) LIKE '%MIN%' THEN 'MIN' WHEN UPPER(UnidadMedida) LIKE '%APLICA%' THEN 'ZZ' WHEN UPPER(UnidadMedida) LIKE '%NA%' THEN 'ZZ' WHEN UPPER(UnidadMedida) LIKE '%ACTIVI%' THEN 'ACT' WHEN UPPER(UnidadMedida) LIKE '%ACT%' THEN 'ACT' WHEN UPPER(UnidadMedida) LIKE '%METRO%' THEN 'MTR' WHEN UPPER(UnidadMedida) LIKE '%MT%' THEN 'MTR' WHEN UPPER(UnidadMedida) LIKE '%LITRO%' THEN 'LTR' WHEN UPPER(UnidadMedida) LIKE '%LT%' THEN 'LTR' ELSE 'ZZ' END)";
            // Reads the discount type from the matching document header. It is correlated through
            // the alias des, which the line query below assigns to the detail table.
            string TipoDescuento = "(SELECT TOP 1 d.TipoDescuento FROM [Tabla]documento" + NombreDocumento + " d WHERE des.IdDocumento=d.Id)";

            // Folio and article ids are cast to varchar so they match the text keys of the target
            // layout. The date columns are filled with the export time.
            InstruccionDesglose = "SELECT '' AS Id,CAST(IdDocumento AS varchar) AS FolioDocumento,0 AS NumeroArticulo,CAST(IdArticulo AS varchar) AS CodigoArticulo,Cantidad,UnidadMedida,0 AS VentaPorCaja,Descripcion AS DescripcionComplementaria,ValorUnitario,Descuento," + TipoDescuento + " AS TipoDescuento,SubImporte,Descuentos,Importe,(IepsTotal+IvaTotal) AS ImpuestosTrasladados,(RetencionTotal+IsrTotal) AS ImpuestosRetenidos,Total,GETDATE() AS FechaReferencia,"+Actualizados+" AS Actualizados,"+Validados+" AS Validados,"+Costo+" AS Costo,'' AS Tecnico,"+Estado+" AS Estado,GETDATE() AS FechaCreacion,'' AS UsuarioCreacion,GETDATE() AS FechaModificacion,'' AS UsuarioModificacion,0 AS kit,'01010101' AS ClaveProdServ," + Sat + " AS ClaveUnidad FROM [Tabla]desglose"+NombreDocumento+" des";

            // Like articulosimpuestos, but per document line, with the line's Importe as the base
            // of every tax. IVA is kept at a zero rate, the other taxes only when positive, and
            // UNION removes identical rows.
            InstruccionImpuestos = "SELECT '' AS Id,IdDocumento AS FolioDocumento,0 AS NumeroArticulo,IdArticulo AS CodigoArticulo,'IVA '+STR(Iva, 2, 0) AS CodigoImpuesto,Importe AS Base,IvaTotal AS Importe FROM [Tabla]desglose" + NombreDocumento + " WHERE Iva>=0 " +
                "UNION " +
                "SELECT '' AS Id,IdDocumento AS FolioDocumento,0 AS NumeroArticulo,IdArticulo AS CodigoArticulo,'IEPS '+STR(Ieps, 2, 0) AS CodigoImpuesto,Importe AS Base,IepsTotal AS Importe FROM [Tabla]desglose" + NombreDocumento + " WHERE Ieps>0 " +
                "UNION " +
                "SELECT '' AS Id,IdDocumento AS FolioDocumento,0 AS NumeroArticulo,IdArticulo AS CodigoArticulo,'IVA RET '+STR(Retencion, 2, 4) AS CodigoImpuesto,Importe AS Base,RetencionTotal AS Importe FROM [Tabla]desglose" + NombreDocumento + " WHERE Retencion>0 " +
                "UNION " +
                "SELECT '' AS Id,IdDocumento AS FolioDocumento,0 AS NumeroArticulo,IdArticulo AS CodigoArticulo,'ISR '+STR(Isr, 2, 0) AS CodigoImpuesto,Importe AS Base,IsrTotal AS Importe FROM [Tabla]desglose" + NombreDocumento + " WHERE Isr>0 ";
        }

        /// <summary>
        /// Returns a comma-separated column list for NombreTabla in table order. Names in
        /// CamposExcluidos are skipped; a CamposReemplazo entry whose first word is a column name
        /// replaces that column; and five audit columns follow the marker column. For example,
        /// columns Id, IdDocumento, Descuento and Dias, with replacement "IdDocumento AS
        /// FolioDocumento" and marker "Descuento", give "Id,IdDocumento AS
        /// FolioDocumento,Descuento,'' AS Estado,...,Dias".
        /// </summary>
        protected void CrearInstruccionSelect(out string CamposDestino, string NombreTabla, string CamposExcluidos, string CamposReemplazo, string CampoPosicionRegistroActividad, string CodigoEmpresa)
        {
            clsAccesoDatos acceso = new clsAccesoDatos();
            DataTable dtbPT;
            string ErrorConsulta = "", Column;
            // The query reads the entire table only to learn its columns; the rows themselves are
            // not used.
            dtbPT = acceso.RegistroConsultado(out ErrorConsulta, "SELECT * FROM [Tabla]" + NombreTabla, CodigoEmpresa);

            // The lists are split on commas with no trimming, so "Antiguedad, TipoRegimen" would
            // look for a column named " TipoRegimen". An empty list becomes one empty entry, which
            // matches no column.
            string[] Excluidos = CamposExcluidos.Split(new char[] { ',' });
            string[] Reemplazo = CamposReemplazo.Split(new char[] { ',' });

            CamposDestino = "";
            foreach (DataColumn c in dtbPT.Columns)
            {
                // Exclusion compares the original column name exactly and with case, before any
                // replacement is considered.
                bool Add = true;
                foreach (string Exc in Excluidos)
                    if (c.ColumnName == Exc)
                        Add = false;

                if (Add)
                {
                    Column = c.ColumnName;

                    // Only the text before the first space is compared. "AntiguedadT AS
                    // Antiguedad" therefore matches the column AntiguedadT, and the first matching
                    // entry wins.
                    foreach (string Ree in Reemplazo)
                    {
                        if (Ree.Split(' ')[0] == c.ColumnName)
                        {
                            Column = Ree;
                            break;
                        }
                    }

                    if (CamposDestino != "")
                        CamposDestino = CamposDestino + "," + Column;
                    else
                        CamposDestino = Column;
                    // The test uses the text after replacement, so the marker must name a column
                    // that was not replaced. An empty marker never matches, so no audit columns
                    // are added.
                    if (Column == CampoPosicionRegistroActividad)
                        CamposDestino = CamposDestino + ",'' AS Estado,GETDATE() AS FechaCreacion,'' AS UsuarioCreacion,GETDATE() AS FechaModificacion,'' AS UsuarioModificacion";
                }
            }
        }

        #region Exportacion por Bloques
        /// <summary>
        /// Builds the file name by removing the concatenated RFC and company code from the table
        /// name. For example, NombreTabla "XYZE01articulos" with Rfc "XYZ" and CodigoEmpresa "E01"
        /// gives "E01_articulos_" followed by the short date and ".zip".
        /// </summary>
        public void ExportarTablas(out string Error, string NombreTabla, string Limite1, string Limite2, string CodigoEmpresa, string Rfc)
        {
            clsAccesoDatos acceso = new clsAccesoDatos();
            clsAccesoDatosGeneral accesoGeneral = new clsAccesoDatosGeneral();
            string sql = "";
            Error = "";
            DataSet dtsExpo = new DataSet();
            DataTable dttTabla = new DataTable();

            dtsExpo.ExtendedProperties.Add("FechaCreacion", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Ticks);
            Byte[] marryBytes = null;

            string pn = CodigoEmpresa + "_" + NombreTabla.Replace(Rfc + CodigoEmpresa, "") + "_" + DateTime.Now.ToString("d") + ".zip";
        }
        #endregion Exportacion por Bloques

        #region Etiquetas de Impresion
        /// <summary>
        /// Produces pipe-delimited text in memory: a header line, one line per purchase detail,
        /// then one line per series, with the stream positioned at its start. Documento values
        /// other than "Compra" run no query and leave the tables empty.
        /// </summary>
        public void EtiquetasDocumento(out string Error, out MemoryStream StreamTxt, string Documento, string FolioDocumento, string CodigoEmpresa)
        {
            clsAccesoDatos acceso = new clsAccesoDatos();
            DataTable dtbdes = new DataTable();
            DataTable dtbSerie = new DataTable();
            MemoryStream MsTxt = new MemoryStream();  
            // The writer is deliberately left undisposed, because disposing a StreamWriter also
            // closes MsTxt, and the stream is returned to the caller.
            StreamWriter wtrTxt = new StreamWriter(MsTxt, Encoding.UTF8);
            Error = "";
            StreamTxt = null;

            string Linea = "";
            if (Documento == "Compra")
            {
                // Only active lines of the given purchase folio are read, each joined to its
                // article catalog row. Lines whose article code has no catalog row are left out by
                // the inner join.
                dtbdes = acceso.RegistroConsultado(out Error, "SELECT d.FolioDocumento,d.NumeroArticulo,d.CodigoArticulo,d.Cantidad,d.UnidadMedida,d.VentaPorCaja,d.DescripcionComplementaria,d.ValorUnitario,d.Descuento,d.TipoDescuento,d.SubImporte,d.Descuentos,d.Importe,d.ImpuestosTrasladados,d.ImpuestosRetenidos,d.Total, d.FechaReferencia, d.Actualizados, d.Validados, d.Costo, d.Tecnico, d.kit, a.Codigo, a.CodigoBarras, a.Descripcion, a.DescripcionExtensa, a.UnidadMedidaPieza, a.UltimoCostoPieza, a.CostoPromedioPieza, a.PrecioVentaPieza, a.VentaPorCaja, a.PiezasPorCaja, a.UnidadMedidaCaja, a.UltimoCostoCaja, a.CostoPromedioCaja, a.PrecioVentaCaja, a.CodigoMoneda, a.Categoria, a.Grupo, a.Clasificacion, a.AreaImpresion, a.VentaPorFraccion, a.VentaPorPesada, a.Existencias, a.ExistenciasMinimas, a.ExistenciasOptimas, a.InventarioInicial, a.InventarioInicialBloqueado, a.Adicional1, a.Adicional2, a.Adicional3, a.Adicional4, a.Adicional5, a.Contenido, a.Acumulado, a.PuntoReorden, a.PorcentajeAumento, a.VentasUltimaSemana, a.Estado FROM [Tabla]desglosecompra d INNER JOIN [Tabla]articulos a ON a.Codigo=d.CodigoArticulo WHERE d.FolioDocumento='" + SqlTexto(FolioDocumento) + "' AND d.Estado='Activo'", CodigoEmpresa);
                // Active series rows of the same folio are joined to the series catalog on
                // CodigoSerie alone. The second call overwrites Error from the first.
                dtbSerie = acceso.RegistroConsultado(out Error, "SELECT c.FolioDocumento,c.NumeroArticulo,c.CodigoArticulo,c.CodigoSerie,c.Cantidad,c.Actualizados,c.Validados,c.ValorUnitario,c.Descuento,c.TipoDescuento,c.SubImporte,c.Descuentos,c.Importe,c.ImpuestosTrasladados,c.ImpuestosRetenidos,c.Total,c.Abonos,c.Devoluciones,c.Intereses,c.Saldo,c.TotalLetra,s.FechaCaducidad,s.Alto,s.Largo,s.Ancho,s.Superficie,s.Volumen,s.Peso,s.Dato01,s.Dato02,s.Dato03,s.Dato04,s.Dato05,s.ExistenciasPiezas,s.ExistenciasCajas,s.Estado FROM [Tabla]seriescompra c INNER JOIN [Tabla]series s ON c.CodigoSerie = s.CodigoSerie  WHERE c.FolioDocumento='" + SqlTexto(FolioDocumento) + "' AND c.Estado='Activo'", CodigoEmpresa);
            }

            // Detail column names come first. The series names get an "a" suffix, so shared names
            // such as FolioDocumento stay distinct as FolioDocumentoa.
            foreach (DataColumn d in dtbdes.Columns)
                Linea += d.ColumnName + "|";
            foreach (DataColumn d in dtbSerie.Columns)
                Linea += d.ColumnName + "a|";
            // With no columns at all, Linea is empty and Substring(0, -1) throws; the catch keeps
            // that case from failing, and an empty header line is written.
            try
            {
                Linea = Linea.Substring(0, Linea.Length - 1);   
            }
            catch { }

            wtrTxt.WriteLine(Linea);
            Linea = "";

            // Each detail row lists its values in column order; the trailing separator is then
            // trimmed.
            foreach (DataRow dr in dtbdes.Rows)
            {
                for (int x = 0; x <= dtbdes.Columns.Count - 1; x++)
                    Linea += dr[x].ToString() + "|";
                Linea = Linea.Substring(0, Linea.Length - 1);
                wtrTxt.WriteLine(Linea);
                Linea = "";
            }

            Linea = "";
            // Series rows are padded with one empty field per detail column, so their values line
            // up under the "a" headers. For example, with 3 detail and 2 series columns, the
            // header is "A|B|C|Xa|Ya", a detail row is "1|2|3" and a series row is "|||x|y".
            foreach (DataRow dr in dtbSerie.Rows)
            {
                for (int x = 0; x <= dtbdes.Columns.Count - 1; x++)
                    Linea += "|";
                for (int x = 0; x <= dtbSerie.Columns.Count - 1; x++)
                    Linea += dr[x].ToString() + "|";
                Linea = Linea.Substring(0, Linea.Length - 1);
                wtrTxt.WriteLine(Linea);
                Linea = "";
            }

            // Flushing pushes the buffered text into MsTxt, and rewinding lets the caller read it
            // from the start.
            wtrTxt.Flush();
            MsTxt.Seek(0, SeekOrigin.Begin);
            StreamTxt = MsTxt;
        }
             
        #endregion

        /// <summary>
        /// Releases a COM reference. ReleaseComObject throws for objects that are not COM objects,
        /// and the catch absorbs that. The finally block forces a full garbage collection on every
        /// call, whether or not the release worked.
        /// </summary>
        private void releaseObject(object obj)
        {
            try
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception)
            {
                obj = null;
            }
            finally
            {
                GC.Collect();
            }
        }

        #region ExportarDataSet
        /// <summary>
        /// Exporta el catalogo
        /// </summary>
        public DataSet ExportarXML(out string Error, string Catalogo, string CodigoEmpresa)
        {
            // A single query is chosen by Catalogo, and its result is returned as one table named
            // after the catalog. For any other Catalogo value, sql stays "" and that empty text is
            // what gets sent.
            clsAccesoDatos acceso = new clsAccesoDatos();
            DataTable dttTabla = new DataTable();
            DataSet dts = new DataSet();
            string sql = "";

            Error = "";

            if (Catalogo == "Articulos")
            {
                // Each article carries its tax codes folded into one column: FOR XML PATH('')
                // concatenates ';'-prefixed codes in order, and STUFF removes the first ';'. For
                // example, 'IEPS  8' and 'IVA 16' become 'IEPS  8;IVA 16'. In LIKE, '_' matches
                // any single character, so '%x_x%' excludes codes such as 'AxyxB'.
                sql = "SELECT Codigo,CodigoBarras,Descripcion,DescripcionExtensa,UnidadMedidaPieza,UltimoCostoPieza,CostoPromedioPieza,PrecioVentaPieza,VentaPorCaja,PiezasPorCaja,UnidadMedidaCaja,UltimoCostoCaja,CostoPromedioCaja,PrecioVentaCaja,CodigoMoneda,Categoria,Grupo,Clasificacion,AreaImpresion,VentaPorFraccion,VentaPorPesada,Existencias,ExistenciasMinimas,ExistenciasOptimas,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,Contenido,Acumulado,PuntoReorden,PorcentajeAumento,VentasUltimaSemana,AgregarSeries,ClaveProdServ,UnidadMedidaPiezaDescripcion,UnidadMedidaCajaDescripcion,Precio1,Precio2,Precio3,Precio4,Precio5,Porcentaje1,Porcentaje2,Porcentaje3,Porcentaje4,Porcentaje5,(SELECT STUFF((SELECT CAST(';' AS varchar(MAX)) + CodigoImpuesto FROM [Tabla]articulosimpuestos WHERE CodigoArticulo = Codigo ORDER BY CodigoImpuesto FOR XML PATH('')), 1, 1, '')) AS Impuesto FROM [Tabla]articulos WHERE Codigo NOT LIKE '%x_x%'";
            }
            else if (Catalogo == "Clientes")
            {
                // The inner join returns one row per client address and drops clients that have no
                // address row. Columns that exist in both tables are qualified with c or d.
                sql = "SELECT Codigo,NombreEmpresa,c.Telefono,c.Celular,c.Correo,PrecioPreferente,ListaPreferente,MetodoDePago,DiasCredito,LimiteCredito,NotificarActividad,NotificarFinanzas,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,Sucursal,Rfc,RazonSocial,Calle,NoExterior,NoInterior,Colonia,Localidad,Referencia,Municipio,EntidadFederativa,Pais,CodigoPostal,d.Telefono,d.Celular,d.Correo ,CodigoVendedor,CodigoRuta,DiaVisita,FormaPago,CodigoMoneda,CuentaContable,NumRegIdTrib,UsoCFDI,CodigoBanco FROM [Tabla]clientes c INNER JOIN [Tabla]clientesdireccion d ON c.Codigo=d.CodigoCliente WHERE Codigo NOT LIKE '%x_x%'";
            }
            else if (Catalogo == "Proveedores")
            {
                // Suppliers mirror the client query, joined on CodigoProveedor with the same
                // filter on codes.
                sql = "SELECT Codigo,NombreEmpresa,c.Telefono,c.Celular,c.Correo,PrecioPreferente,ListaPreferente,MetodoDePago,DiasCredito,LimiteCredito,NotificarActividad,NotificarFinanzas,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,Sucursal,Rfc,RazonSocial,Calle,NoExterior,NoInterior,Colonia,Localidad,Referencia,Municipio,EntidadFederativa,Pais,CodigoPostal,d.Telefono,d.Celular,d.Correo ,CodigoVendedor,CodigoRuta,DiaVisita,FormaPago,CodigoMoneda,CuentaContable,NumRegIdTrib,UsoCFDI,CodigoBanco FROM [Tabla]proveedores c INNER JOIN [Tabla]proveedoresdireccion d ON c.Codigo=d.CodigoProveedor WHERE Codigo NOT LIKE '%x_x%'";
            }
            dttTabla = acceso.RegistroConsultado(out Error, sql, CodigoEmpresa);
            // The table name is the Catalogo value itself, so callers read the result as, for
            // example, Tables["Clientes"].
            dttTabla.TableName = Catalogo;
            dts.Tables.Add(dttTabla);
            return dts;
        }
        #endregion ExportarDataSet
    }
}
