/*
 * Builds and runs SQL for document sub-tables (taxes, expenses, breakdown lines, serials),
 * converts prices between currencies, decodes scanned barcodes and maps document actions to
 * permission keys. Statements are built by concatenation into the shared Instruccion field and
 * then run through Funcion with the company code. Free-text values go through EscaparTexto, and
 * table-name suffixes go through SufijoTabla. A scan is handled by AgregarEntrega. It calls
 * BuscarEnCodigo to find the code in a document's breakdown and CantidadEnCodigoBarras to split
 * out an embedded quantity. LlenarGrillasTemporales then adds the result to the accepted or
 * rejected grid. Every method overwrites Instruccion, so its value after a call reflects only the
 * last statement built.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Hosting;
using System.Security.Cryptography;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security.AccessControl;
using Ionic.Zip;
using System.Web.Mvc;
using Microsoft.Reporting.WebForms;
using ThoughtWorks.QRCode.Codec;
using Chilkat;


namespace DrasaLor.clsSelvenix
{
    public partial class clsDocumentos: System.Web.UI.Page
    {
        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal, turning O'Brien
        /// into O''Brien. Null is returned as null, and string concatenation then turns it into an
        /// empty literal.
        /// </summary>
        private static String EscaparTexto(String Valor)
        {
            return Valor == null ? null : Valor.Replace("'", "''");
        }

        /// <summary>
        /// Checks a value that is appended to a table name, such as [Tabla]Impuestos + Documento.
        /// Only letters, digits and underscores pass, so "Compra" is returned unchanged while
        /// "Compra x" throws ArgumentException. Null passes through and adds nothing to the name.
        /// Char.IsLetterOrDigit also accepts non-ASCII letters.
        /// </summary>
        private static String SufijoTabla(String Valor)
        {
            if (Valor != null && !Valor.All(c => Char.IsLetterOrDigit(c) || c == '_'))
                throw new ArgumentException("Documento no valido", "Documento");
            return Valor;
        }

        /// <summary>
        /// Stores one tax line for an article of a document in the Impuestos + Documento table. It
        /// first selects any row with the same folio, tax code and article code. It builds an
        /// INSERT only when that query returns no rows, and all amounts are written as quoted text.
        /// </summary>
        public void GuardarImpuestoCompra(out String Error, String CodigoImpuesto = "", String CodigoArticulo = "", String FolioDocumento = "", String NumeroArticulo = "", String Importe = "", String Total = "",
            String Documento = "Compra", String CodigoEmpresa = "")
        {
            Error = "";
            // Checked before any query because it becomes part of the table name and cannot be
            // quoted like the other values.
            Documento = SufijoTabla(Documento);

            Instruccion = "SELECT * FROM [Tabla]Impuestos" + Documento + " WHERE FolioDocumento='" + EscaparTexto(FolioDocumento) + "' AND CodigoImpuesto='" + EscaparTexto(CodigoImpuesto) + "' AND CodigoArticulo='" + EscaparTexto(CodigoArticulo) + "'";
            DataTable dt = new DataTable();
            // Error is filled by this lookup and is replaced below only if the write throws.
            dt = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);

            if (dt.Rows.Count == 0)
                Instruccion = "INSERT INTO [Tabla]Impuestos" + Documento + " (FolioDocumento, NumeroArticulo, CodigoArticulo, CodigoImpuesto, Importe, Total) VALUES(" +
                    "'" + EscaparTexto(FolioDocumento) + "','" + EscaparTexto(NumeroArticulo) + "','" + EscaparTexto(CodigoArticulo) + "','" + EscaparTexto(CodigoImpuesto) + "', '" + EscaparTexto(Importe) + "', '" + EscaparTexto(Total) + "' )";

            try
            {
                Funcion.RegistroModificado(Instruccion);
                return;
            }
            catch (Exception ex)
            {
                // The exception message replaces any Error text left by the lookup.
                Error = ex.Message;
                return;
            }
        }

        /// <summary>
        /// Returns one row per tax name with the summed amount of a document's taxes, joined to the
        /// tax catalogue on CodigoImpuesto and ordered by tax type. Each Importe is rounded to 2
        /// decimals before summing. SQL Server FORMAT then applies 'N' + Decimales, so with
        /// Decimales "2" a sum of 1234.5 comes back as text like 1,234.50. On an exception it
        /// returns null with the message in Error.
        /// </summary>
        public DataTable ListarImpuestos(out String Error, String FolioDocumento, String Decimales, String Documento = "Compra",
            String CodigoEmpresa = "")
        {
            Error = "";
            Documento = SufijoTabla(Documento);
            Instruccion = "SELECT NombreImpuesto, FORMAT(Sum(ROUND(ID.Importe,2)), 'N" + EscaparTexto(Decimales) + "') AS Total FROM [Tabla]impuestos" + Documento + " ID " +
                 "INNER JOIN [Tabla]Impuestos I ON  ID.CodigoImpuesto=I.Codigo " +
                "WHERE FolioDocumento='" + EscaparTexto(FolioDocumento) + "'  GROUP BY I.NombreImpuesto, I.TipoImpuesto  ORDER BY I.TipoImpuesto ASC ";
            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns a single row with the sum of TotalAAsociar over the active Asociacionescompra
        /// rows for the folio, formatted with two decimals. The table name is fixed, so Documento
        /// does not change the query. When no rows match, SQL SUM yields NULL and the formatted
        /// column is NULL as well.
        /// </summary>
        public DataTable ListarGastos(out String Error, String FolioDocumento, String Decimales, String Documento = "Compra",
            String CodigoEmpresa = "")
        {
            Error = "";
            Instruccion = "SELECT FORMAT(Sum(TotalAAsociar), 'N2') AS GastosAsociados FROM [Tabla]Asociacionescompra C WHERE FolioDocumento='" + EscaparTexto(FolioDocumento) + "' AND Estado = 'Activo'";
            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Lists the documents of type Documento whose FolioAsociado points at the given folio,
        /// with the supplier name from Proveedores matched on ReceptorFacturacion. SUBTOTAL is
        /// Total times TipoCambio, so a total of 100 at 17.5 gives 1750. Returns null on an
        /// exception, with Error set.
        /// </summary>
        public DataTable ListadoGastos(out String Error, String FolioDocumento, String Documento = "Compra",
            String CodigoEmpresa = "")
        {
            Error = "";
            Documento = SufijoTabla(Documento);
            Instruccion = "SELECT FOLIO, C.FechaCreacion as FECHA,d.NombreEmpresa AS DESCRIPCION, C.Total as MONTO, TipoCambio as TC,C.Total* TipoCambio as SUBTOTAL  FROM [Tabla]documento" + Documento + " C " +
                "INNER JOIN [Tabla]Proveedores D ON d.Codigo=c.ReceptorFacturacion  " +
                "WHERE FolioAsociado = '" + EscaparTexto(FolioDocumento) + "' ";
            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return null;
            }
        }

        public void Importar()
        {
        }

        /// <summary>
        /// Converts a unit value and a document total from the article's currency to the document's
        /// currency using rows of the moneda table. When both codes are equal, or no rate row links
        /// the two, the inputs come back unchanged. Error holds the message from the last lookup
        /// made.
        /// </summary>
        public void RevisarMoneda(out String Error, out decimal Total, out decimal TotalDocumento, String MonedaDocumento, String TipoCambio,
            String MonedaArticulo, decimal ValorUnitario, decimal TotalD, String CodigoEmpresa)
        {

            Error = "";
            Total = 0;
            TotalDocumento = 0;

            String MonedaArticuloaux = MonedaArticulo;
            String MonedaDocumentoaux = MonedaDocumento;

            if (MonedaDocumento != MonedaArticulo)
            {
                // The loop runs at most twice: first it looks for the direct rate, then for the
                // reverse pair.
                Boolean seguir = true;
                do
                {
                    // On the first pass this reads rows whose Codigo is the article currency.
                    // After the swap it reads rows whose Codigo is the document currency.
                    DataTable dt = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]moneda WHERE Codigo = '" + EscaparTexto(MonedaArticuloaux) + "'", CodigoEmpresa);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Only a row whose MonedaTipoCambio equals the other currency counts. If
                        // several rows match, the last one processed sets the result.
                        if (dt.Rows[i]["MonedaTipoCambio"].ToString() == MonedaDocumentoaux)
                        {
                            if (MonedaArticuloaux == MonedaArticulo)
                            {
                                // When the direct rate is found on the first pass, both values are
                                // divided by the stored TipoCambio, so 100 at a rate of 20 gives
                                // 5. A stored rate of zero makes the decimal division throw
                                // DivideByZeroException.
                                Total = ValorUnitario / Convert.ToDecimal(dt.Rows[i]["TipoCambio"].ToString());
                                TotalDocumento = TotalD / Convert.ToDecimal(dt.Rows[i]["TipoCambio"].ToString());
                            }

                            else if (MonedaArticuloaux == MonedaDocumento)
                            {
                                // When the reverse pair is found on the second pass, both values
                                // are multiplied by the TipoCambio argument rather than by the
                                // stored rate, so 5 at 20 gives 100. That argument must parse as a
                                // decimal.
                                Total = ValorUnitario * Convert.ToDecimal(TipoCambio);
                                TotalDocumento = TotalD * Convert.ToDecimal(TipoCambio);
                            }
                        }
                    }

                    // Zero serves as the not-found marker, so a ValorUnitario of 0 also sends the
                    // loop into its second pass. Only Total is tested; TotalDocumento follows
                    // whatever branch Total took.
                    if (Total == 0)
                    {
                        if (MonedaArticuloaux == MonedaArticulo)
                        {
                            // Swapping the pair makes the next query look for a rate defined from
                            // the document currency to the article currency.
                            MonedaArticuloaux = MonedaDocumento;
                            MonedaDocumentoaux = MonedaArticulo;
                            seguir = true;
                        }
                        else
                            seguir = false;
                    }
                    else
                        seguir = false;

                } while (seguir);
            }
            // No conversion applied, so the unconverted values are returned.
            if (Total == 0)
            {
                Total = ValorUnitario;
                TotalDocumento = TotalD;
            }
        }

        /// <summary>
        /// Checks that a scanned serial code belongs to the given article. Error stays empty when
        /// an active serial with stock above zero matches both the code and the article.
        /// Funcion.DatoTablas returning the empty string is taken as no row found.
        /// </summary>
        public void RevisarCodigoEscaneado(out String Error, String FolioDocumento, 
             String Documento, String CodigoArticulo, String NumeroArticulo, String CodigoEscaneado, String CodigoEmpresa)
        {
            clsArticulos articulo = new clsArticulos();
            DataRow drArticulo = null;
            String Series = "";
            String Codigo = "";
            Error = "";

            Series = Funcion.DatoTablas("SELECT * FROM [Tabla]series WHERE CodigoSerie = '" + EscaparTexto(CodigoEscaneado) + "' AND CodigoArticulo = '" + EscaparTexto(CodigoArticulo) + "' AND ExistenciasPiezas > 0 AND Estado = 'Activo'", CodigoEmpresa);
            if (Series != "")
            {
            }
            else
            {
                // The second lookup drops the article condition. This separates a serial that
                // belongs to another article from a code with no active, in-stock serial at all.
                Codigo = Funcion.DatoTablas("SELECT * FROM [Tabla]series WHERE CodigoSerie = '" + EscaparTexto(CodigoEscaneado) + "' AND ExistenciasPiezas > 0 AND Estado = 'Activo'", CodigoEmpresa);
                if (Codigo != "")
                    Error = "Este Codigo no corresponde con el articulo agregado al desglose";
                else
                    Error = "No existe una serie agregada con este codigo";
            }
        }

        public void InsertarDesglosePorCodigo(out String Error, String CodigoEscaneado, String FolioDocumento)
        {
            Error = "";
        }

        /// <summary>
        /// Handles one scan against a document's breakdown and returns the grids of accepted and
        /// rejected scans. D.ListaValidacion supplies the rows already collected, so counts
        /// accumulate across calls. D.CodigoArticulo is the scanned text, D.Folio and D.Documento
        /// select the document, and D.Cantidad is an explicit quantity. TablaIncorrectos always has
        /// the columns Codigo and Escaneados, while TablaCorrectos stays null when the scanned text
        /// is empty.
        /// </summary>
        public void AgregarEntrega(out DataTable TablaCorrectos, out DataTable TablaIncorrectos, 
            Documentos D)
        {
            // This local Funcion hides the class member inside this method. The helper methods
            // called below still use the member.
            clsAccesoDatos Funcion = new clsAccesoDatos();
            DataTable dtsolicitado = null;
            DataTable dtgeneral = null;
            DataTable dtEscaneado = null;
            TablaCorrectos = null;
            String TablaExtra = "";
            TablaIncorrectos = new DataTable();
            TablaIncorrectos.Columns.Add(new DataColumn("Codigo"));
            TablaIncorrectos.Columns.Add(new DataColumn("Escaneados"));
            Decimal Total = 0;
            String Escaneados;
            String CodigoArticulo,CodigoBarras;
            String BuscarEn = "";
            String Error = "";
            var dtArticulos = new DataTable();

            // Column order must match the positional Rows.Add calls here and in
            // LlenarGrillasTemporales.
            dtArticulos.Columns.Add(new DataColumn("Id"));
            dtArticulos.Columns.Add(new DataColumn("CodigoSerie"));
            dtArticulos.Columns.Add(new DataColumn("CodigoArticulo"));
            dtArticulos.Columns.Add(new DataColumn("CodigoBarras"));
            dtArticulos.Columns.Add(new DataColumn("Descripcion"));
            dtArticulos.Columns.Add(new DataColumn("ValorUnitario"));
            dtArticulos.Columns.Add(new DataColumn("Pedidos"));
            dtArticulos.Columns.Add(new DataColumn("Escaneados"));
            dtArticulos.Columns.Add(new DataColumn("Faltan"));

            if (D.ListaValidacion.Count > 0)
            {
                foreach(DatosValidacion Validacion in D.ListaValidacion)
                {
                    dtArticulos.Rows.Add( Validacion.Id,  Validacion.CodigoSerie,  Validacion.CodigoArticulo,  Validacion.CodigoBarras,  Validacion.Descripcion,  Validacion.ValorUnitario,  Validacion.Pedidos,  Validacion.Escaneados,  Validacion.Faltan);
                }
            }

            // Lookups go from the most specific match to the least: serial code, then whole
            // barcode, then a barcode carrying an embedded quantity.
            if (D.CodigoArticulo != "")
            {
                // CodigoEmpresa is not passed, so these lookups use BuscarEnCodigo's default of
                // "".
                dtsolicitado = BuscarEnCodigo(out Error, "CodigoSeries", D.CodigoArticulo, D.Folio,D.Documento);
                if (dtsolicitado.Rows.Count == 0)
                {
                    dtsolicitado = BuscarEnCodigo(out Error, "CodigoArticulo", D.CodigoArticulo, D.Folio, D.Documento);
                    if (dtsolicitado.Rows.Count == 0)
                    {
                        // Neither a serial nor a whole barcode matched. The scan is split into
                        // code and quantity according to the CantidadEnCodigoBarras setting, and
                        // the extracted code is looked up as a barcode.
                        CantidadEnCodigoBarras(out Error, out Escaneados, out CodigoBarras, D.CodigoArticulo, D.Cantidad);
                        dtsolicitado = BuscarEnCodigo(out Error, "CodigoArticulo", CodigoBarras, D.Folio, D.Documento);
                        if (dtsolicitado.Rows.Count > 0)
                        {
                            // The extracted code fills both the code and the serial arguments, and
                            // the decoded quantity is the count added. The id column name
                            // IdDesglose + Documento matches the alias produced by the
                            // CodigoArticulo query.
                            dtArticulos = LlenarGrillasTemporales(out TablaExtra, out Total, dtsolicitado.Rows[0]["IdDesglose" + D.Documento].ToString(),
                                        CodigoBarras, CodigoBarras, dtsolicitado.Rows[0]["Descripcion"].ToString(), dtsolicitado.Rows[0]["ValorUnitario"].ToString(),
                                        dtsolicitado.Rows[0]["Cantidad"].ToString(), Escaneados, "Correctos", dtArticulos, null);
                            // A non-empty TablaExtra means the code was already in the grid but
                            // its count was refused, so the scan is also recorded as rejected.
                            if (TablaExtra != "")
                            {
                                TablaIncorrectos = LlenarGrillasTemporales(out TablaExtra, out Total, "", D.CodigoArticulo,
                                                CodigoBarras, dtsolicitado.Rows[0]["ValorUnitario"].ToString(), "", "", Escaneados, "Incorrectos",
                                                null, TablaIncorrectos);
                            }
                        }
                        else
                            TablaIncorrectos = LlenarGrillasTemporales(out TablaExtra, out Total, "", D.CodigoArticulo,
                                                D.CodigoArticulo, "", "", "","", "Incorrectos",
                                                null, TablaIncorrectos);
                    }
                    else
                    {
                        // The barcode matched a breakdown line. This second query checks whether
                        // that line also has serial rows in the document; if it does, the barcode
                        // scan goes to the rejected grid.
                        dtEscaneado = BuscarEnCodigo(out Error, "VerificarCodigoSeries", D.CodigoArticulo,D.Folio,D.Documento);
                        if (dtEscaneado.Rows.Count == 0)
                        {
                            // Without an explicit quantity, nothing is added for this scan.
                            if (D.Cantidad != "")
                            {
                                // Decoding here only supplies CodigoBarras; the count added is
                                // D.Cantidad.
                                CantidadEnCodigoBarras(out Error, out Escaneados, out CodigoBarras, D.CodigoArticulo, D.Cantidad);
                                dtArticulos = LlenarGrillasTemporales(out TablaExtra, out Total, dtsolicitado.Rows[0]["IdDesglose" + D.Documento].ToString(),
                                            D.CodigoArticulo, CodigoBarras, dtsolicitado.Rows[0]["Descripcion"].ToString(), dtsolicitado.Rows[0]["ValorUnitario"].ToString(),
                                            dtsolicitado.Rows[0]["Cantidad"].ToString(), D.Cantidad, "Correctos", dtArticulos, null);
                                if (TablaExtra != "")
                                {
                                    TablaIncorrectos = LlenarGrillasTemporales(out TablaExtra, out Total, "", D.CodigoArticulo,
                                                    CodigoBarras, dtsolicitado.Rows[0]["ValorUnitario"].ToString(), "", "", Escaneados, "Incorrectos",
                                                    null, TablaIncorrectos);
                                }
                            }
                        }
                        else
                        {
                            // The barcode belongs to a line with serials, so it is recorded as
                            // rejected with a count of "0".
                            TablaIncorrectos = LlenarGrillasTemporales(out TablaExtra, out Total, "", D.CodigoArticulo,
                                                    D.CodigoArticulo, "", "", "", "", "Incorrectos",
                                                    null, TablaIncorrectos);
                        }
                    }

                }
                else
                {
                   // The serial matched on the first lookup. The scan is still decoded so that an
                   // embedded quantity can be used.
                   CantidadEnCodigoBarras(out Error, out Escaneados, out CodigoBarras, D.CodigoArticulo, D.Cantidad);
                   // With no embedded quantity, the count is read from the Cantidad1 column of the
                   // serial query's result.
                   if (Escaneados == "0")
                        Escaneados = dtsolicitado.Rows[0]["Cantidad1"].ToString();

                    
                    // Here the decoded code is passed as Codigo and the scanned text as Serie. The
                    // row id comes from the IdDesgloseServicio alias of the CodigoSeries query.
                    dtArticulos = LlenarGrillasTemporales(out TablaExtra, out Total, dtsolicitado.Rows[0]["IdDesgloseServicio"].ToString(), CodigoBarras, 
                        D.CodigoArticulo, dtsolicitado.Rows[0]["Descripcion"].ToString(), 
                        dtsolicitado.Rows[0]["ValorUnitario"].ToString(), dtsolicitado.Rows[0]["Cantidad"].ToString(), Escaneados, "Correctos", dtArticulos, null);


                    if (TablaExtra != "")
                    {
                        TablaIncorrectos = LlenarGrillasTemporales(out TablaExtra, out Total, "", D.CodigoArticulo, CodigoBarras, "", "", "", Escaneados,
                            "Incorrectos", null, TablaIncorrectos);
                    }
                }

                // Every row's Escaneados and ValorUnitario must parse as decimals here; an empty
                // value makes Convert.ToDecimal throw FormatException.
                for(int i=0; i < dtArticulos.Rows.Count;i++)
                {
                    Total = Total + (Convert.ToDecimal(dtArticulos.Rows[i]["Escaneados"].ToString()) * Convert.ToDecimal(dtArticulos.Rows[i]["ValorUnitario"].ToString()));
                }

                // RegresarTabla returns the same instance it receives, so TablaCorrectos is
                // dtArticulos itself.
                TablaCorrectos = RegresarTabla(dtArticulos);
            }
        }

        protected DataTable RegresarTabla(DataTable Tabla)
        {
            return Tabla;
        }

        /// <summary>
        /// Adds a scanned count to the accepted grid or appends a row to the rejected grid,
        /// depending on Grilla. For "Correctos", every row whose CodigoSerie or CodigoArticulo
        /// equals Codigo is updated. If no row matches, a new row is added with Faltan set to
        /// Pedido minus Escaneados, so both must parse as decimals. TablaExtra comes back "1" when
        /// a matching row refused the count, and Total is always 0.
        /// </summary>
        public DataTable LlenarGrillasTemporales(out String TablaExtra, out Decimal Total,
            String Id, String Codigo, String Serie, String Descripcion, String ValorUnitario, String Pedido, String Escaneados, String Grilla,
            DataTable dtArtculosCorrectos, DataTable dtArtculosIncorrectos)
        {
            clsAccesoDatos Funcion = new clsAccesoDatos();
            String Encontrado = "";
            TablaExtra = "";
            // When this setting is "true", counts beyond the pending quantity are still accepted
            // and Faltan can go negative.
            String PermitirMas = Funcion.DatoConfiguracion("ModificarCantDesglose", "", "","");
            Total = 0;
            if (Grilla == "Correctos")
            {
                for (int cont = 0; cont < dtArtculosCorrectos.Rows.Count; cont++)
                {
                    if (dtArtculosCorrectos.Rows[cont]["CodigoSerie"].ToString() == Codigo || dtArtculosCorrectos.Rows[cont]["CodigoArticulo"].ToString() == Codigo)
                    {
                        TablaExtra = "1";
                        // Take Pedidos 10 and Escaneados 7. A scan of 2 gives Escaneados 9 and
                        // Faltan 1. A scan of 5 exceeds the 3 still pending and is refused unless
                        // PermitirMas is "true".
                        if (dtArtculosCorrectos.Rows[cont]["Faltan"].ToString() != "0.0000" && ((Convert.ToDecimal(Escaneados)) <= (Convert.ToDecimal(dtArtculosCorrectos.Rows[cont]["Pedidos"].ToString()) - Convert.ToDecimal(dtArtculosCorrectos.Rows[cont]["Escaneados"].ToString()))))
                        {
                            TablaExtra = "";
                            dtArtculosCorrectos.Rows[cont]["Escaneados"] = Convert.ToDecimal(dtArtculosCorrectos.Rows[cont]["Escaneados"].ToString()) + Convert.ToDecimal(Escaneados);
                            dtArtculosCorrectos.Rows[cont]["Faltan"] = Convert.ToDecimal(dtArtculosCorrectos.Rows[cont]["Pedidos"].ToString()) - Convert.ToDecimal(dtArtculosCorrectos.Rows[cont]["Escaneados"].ToString());
                        }
                        else if (PermitirMas == "true")
                        {
                            TablaExtra = "";
                            dtArtculosCorrectos.Rows[cont]["Escaneados"] = Convert.ToDecimal(dtArtculosCorrectos.Rows[cont]["Escaneados"].ToString()) + Convert.ToDecimal(Escaneados);
                            dtArtculosCorrectos.Rows[cont]["Faltan"] = Convert.ToDecimal(dtArtculosCorrectos.Rows[cont]["Pedidos"].ToString()) - Convert.ToDecimal(dtArtculosCorrectos.Rows[cont]["Escaneados"].ToString()); 
                        }
                        Encontrado = "1";
                    }
                }
                if (Encontrado == "")
                {
                    // Values are placed by position into Id, CodigoSerie, CodigoArticulo,
                    // CodigoBarras and so on. Codigo therefore fills both CodigoSerie and
                    // CodigoBarras, and Serie fills CodigoArticulo.
                    dtArtculosCorrectos.Rows.Add(Id,Codigo,Serie,Codigo,Descripcion, ValorUnitario, Pedido, Escaneados,Convert.ToDecimal(Pedido) - Convert.ToDecimal(Escaneados));
                }
                    return dtArtculosCorrectos;
            }
            else
            {
                // Any Grilla other than "Correctos" uses dtArtculosIncorrectos, which needs the
                // Codigo and Escaneados columns. An empty count is stored as "0".
                if (Escaneados == "")
                    Escaneados = "0";
                dtArtculosIncorrectos.Rows.Add(Codigo, Escaneados);
                return dtArtculosIncorrectos;
            }
        }

        /// <summary>
        /// Finds the breakdown lines of a document that match a scanned code, in one of three modes
        /// chosen by BuscarEn. "CodigoSeries" matches the serial code through the serials table and
        /// aliases the line id as IdDesgloseServicio. "CodigoArticulo" matches the article barcode.
        /// "VerificarCodigoSeries" matches the barcode and also requires a serial row through an
        /// INNER JOIN. The last two modes alias the line id as IdDesglose + Documento.
        /// </summary>
        public DataTable BuscarEnCodigo(out String Error,String BuscarEn, String Codigo, String Folio, String Documento, String CondicionExtra="", String CodigoEmpresa="")
        {
            Error = "";
            Documento = SufijoTabla(Documento);
            // Mode names are compared exactly, including case, and callers must pass one of the
            // three.
            if(BuscarEn == "CodigoSeries")
            {
                Instruccion = "SELECT D.Id AS IdDesgloseServicio, * FROM [Tabla]documento" + Documento + " S INNER JOIN [Tabla]desglose" + Documento + " D ON D.FolioDocumento = S.Folio " +
                    "INNER JOIN [Tabla]articulos A ON A.Codigo =  D.CodigoArticulo " +
                    "LEFT JOIN [Tabla]series"+Documento+" E ON E.FolioDocumento = d.FolioDocumento AND D.CodigoArticulo = E.CodigoArticulo AND D.NumeroArticulo =  E.NumeroArticulo AND  D.Estado = 'Activo'  " +
                    "WHERE E.CodigoSerie = '" + EscaparTexto(Codigo) + "' " +"AND D.FolioDocumento='" + EscaparTexto(Folio) + "'";
            }
            else if(BuscarEn == "CodigoArticulo")
            {
                Instruccion = "SELECT "+ " D.Id AS IdDesglose"+Documento+",* FROM [Tabla]documento" + Documento + " S INNER JOIN [Tabla]desglose" + Documento + " D ON D.FolioDocumento = S.Folio "+ " INNER JOIN [Tabla]articulos A ON A.Codigo =  D.CodigoArticulo AND D.Estado ='Activo' " +
                    "WHERE A.CodigoBarras = '" + EscaparTexto(Codigo) + "' AND D.FolioDocumento='" + EscaparTexto(Folio) + "'";
            }
            else if(BuscarEn == "VerificarCodigoSeries")
            {

                // CondicionExtra is appended verbatim without escaping, so it must be a complete
                // SQL fragment, for example one starting with AND.
                Instruccion = "SELECT D.Id AS IdDesglose"+ Documento + ", * FROM [Tabla]documento" + Documento + " S INNER JOIN [Tabla]desglose" + Documento + " D ON D.FolioDocumento = S.Folio " +
                    "INNER JOIN [Tabla]articulos A ON A.Codigo =  D.CodigoArticulo " +
                    "INNER JOIN [Tabla]series" + Documento+" E ON E.FolioDocumento = d.FolioDocumento AND D.CodigoArticulo = E.CodigoArticulo AND D.NumeroArticulo =  E.NumeroArticulo AND  D.Estado = 'Activo'  " +
                    "WHERE A.CodigoBarras = '" + EscaparTexto(Codigo) + "' " +"AND D.FolioDocumento='" + EscaparTexto(Folio) + "' " + CondicionExtra;
            }
            try
            {
               return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);

            }
            catch(Exception ex)
            {
                // Rethrown as a new Exception carrying only the message, so the original exception
                // type and stack trace are not kept.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Splits a scanned barcode into an article code and a quantity, following the
        /// CantidadEnCodigoBarras setting "0" to "4" and the configured digit counts. All three
        /// length settings go through Convert.ToInt32 before the mode is checked, so each must be
        /// numeric text even in modes that ignore it. Quantities are normalised with
        /// Convert.ToDecimal, which uses the current culture. The "." joined in modes 3 and 4 is
        /// therefore read as the decimal point only where that culture uses it. Any other mode
        /// leaves Codigo empty and Cantidad "0", and Error is never set.
        /// </summary>
        public void CantidadEnCodigoBarras(out String Error, out String Cantidad, out String Codigo, String CodigoEscaneado, String CantidadEspecificada)
        {
            Error = "";
            Cantidad = "0";
            Codigo = "";
            String CantidadEnCodigoBarra = Funcion.DatoConfiguracion("CantidadEnCodigoBarras","","","");
            int NoCaracteresCodigoEscaneado = CodigoEscaneado.Length;
            String NoCaracteresCodigoBarras = Funcion.DatoConfiguracion("NoCaracteresCodigoBarras", "", "","");
            Int32 NoCaracteresCodigoBarra = Convert.ToInt32(NoCaracteresCodigoBarras);
            String NoCaracteresCantidadEnteros = Funcion.DatoConfiguracion("NoCaracteresCantidadEnteros","","","");
            Int32 NoCaracteresCantidadEntero = Convert.ToInt32(NoCaracteresCantidadEnteros);
            String NoCaracteresCantidadDecimale = Funcion.DatoConfiguracion("NoCaracteresCantidadDecimales", "", "","");
            Int32 NoCaracteresCantidadDecimal = Convert.ToInt32(NoCaracteresCantidadDecimale);

            // Mode 0 means no quantity in the barcode: the whole scan is the code and the quantity
            // is 0.
            if (CantidadEnCodigoBarra == "0")
            {
                Cantidad = "0";
                Codigo = CodigoEscaneado;
                Cantidad = Convert.ToString(Convert.ToDecimal(Cantidad));
            }
            else if (CantidadEnCodigoBarra == "1")
            {
                // Mode 1 puts the code first and the quantity after it. With a code length of 6,
                // "12345600025" gives code "123456" and quantity 25. A scan shorter than 6 makes
                // Substring throw ArgumentOutOfRangeException. A scan of exactly 6 leaves an empty
                // quantity that Convert.ToDecimal rejects.
                Codigo = CodigoEscaneado.Substring(0, NoCaracteresCodigoBarra);
                Cantidad = CodigoEscaneado.Substring(NoCaracteresCodigoBarra, NoCaracteresCodigoEscaneado - NoCaracteresCodigoBarra);
                Cantidad = Convert.ToString(Convert.ToDecimal(Cantidad));
            }
            else if (CantidadEnCodigoBarra == "2")
            {
                // Mode 2 puts the quantity first and the code in the last N characters, so
                // "00025123456" with N 6 gives code "123456" and quantity 25.
                Codigo = CodigoEscaneado.Substring(NoCaracteresCodigoEscaneado - NoCaracteresCodigoBarra, NoCaracteresCodigoBarra);
                Cantidad = CodigoEscaneado.Substring(0, NoCaracteresCodigoEscaneado - NoCaracteresCodigoBarra);
                Cantidad = Convert.ToString(Convert.ToDecimal(Cantidad));
            }
            else if (CantidadEnCodigoBarra == "3")
            {
                // Mode 3 has the code, then a fixed number of integer digits, then decimal digits.
                // With a code length of 6, 3 integer and 2 decimal digits, "12345600125" gives
                // code "123456" and quantity 1.25. A scan too short for the integer part keeps
                // quantity 0. One long enough for the integers but not the decimals yields a whole
                // number.
                Codigo = CodigoEscaneado.Substring(0, NoCaracteresCodigoBarra);
                if(!(NoCaracteresCodigoEscaneado < (NoCaracteresCodigoBarra + NoCaracteresCantidadEntero)))
                    Cantidad = CodigoEscaneado.Substring(NoCaracteresCodigoBarra, NoCaracteresCantidadEntero);
                if (!(NoCaracteresCodigoEscaneado < (NoCaracteresCodigoBarra + NoCaracteresCantidadEntero + NoCaracteresCantidadDecimal)))
                    Cantidad = Cantidad+ "." + CodigoEscaneado.Substring(NoCaracteresCodigoBarra + NoCaracteresCantidadEntero, NoCaracteresCantidadDecimal);
                Cantidad = Convert.ToString(Convert.ToDecimal(Cantidad));
            }
            else if(CantidadEnCodigoBarra == "4")
            {
                // In mode 4 the quantity's integer digits end the part before a dot, and the code
                // is whatever precedes them. With 3 integer digits, "123456001.5" gives code
                // "123456" and quantity 1.5. Without a dot, "123456001" gives quantity 1.
                if(CodigoEscaneado.Contains("."))
                {
                    String[] Array = CodigoEscaneado.Split('.');
                    Cantidad = Array[0].Substring(Array[0].Length-NoCaracteresCantidadEntero,NoCaracteresCantidadEntero);
                    Cantidad = Cantidad + "." + Array[1];
                    Codigo = Array[0].Substring(0, Array[0].Length-NoCaracteresCantidadEntero);
                }
                else
                { 
                    Cantidad = CodigoEscaneado.Substring(NoCaracteresCodigoEscaneado -  NoCaracteresCantidadEntero, NoCaracteresCantidadEntero);
                    Codigo = CodigoEscaneado.Substring(0, NoCaracteresCodigoEscaneado - NoCaracteresCantidadEntero);
                }
                Cantidad = Convert.ToString(Convert.ToDecimal(Cantidad));
            }

        }

        /// <summary>
        /// Translates a document type and an action into a permission key, for example Compra with
        /// Crear becomes ComprasCrear. It returns what Autorizacion.ValidaPermiso gives for the
        /// user and company. A combination with no mapping returns "" without any lookup.
        /// </summary>
        public String PermisosDocumentos(out String ErrorPermisos, String Documento, String Tipo, String Descuento = "", String CodigoEmpresa = "", String UsuarioCreacion="")
        {
            clsAutorizacion Autorizacion = new clsAutorizacion();
            String Es = "";
            ErrorPermisos = "";

            if (Tipo == "Crear")
            {
                // In the Crear branch, the Descuento and Precio documents map to the
                // DescuentoVentasModificar and PrecioVentasModificar keys rather than to a Crear
                // key.
                if (Documento == "FacturaCliente")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "FacturasCrear", CodigoEmpresa);
                else if (Documento == "CreditoCliente")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "CreditosCrear", CodigoEmpresa);
                else if (Documento == "Devolucion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "DevolucionesCrear", CodigoEmpresa);
                else if (Documento == "Compra")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "ComprasCrear", CodigoEmpresa);
                else if (Documento == "Venta")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "VentasCrear", CodigoEmpresa);
                else if (Documento == "Cotizacion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "CotizacionesCrear", CodigoEmpresa);
                else if (Documento == "Cobro")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "CobrosCrear", CodigoEmpresa);
                else if (Documento == "Requisicion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "RequisicionesCrear", CodigoEmpresa);
                else if (Documento == "Rechazo")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "RechazosCrear", CodigoEmpresa);
                else if (Documento == "Pago")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "PagosCrear", CodigoEmpresa);
                else if (Documento == "Entrada")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "EntradasCrear", CodigoEmpresa);
                else if (Documento == "Salida")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "SalidasCrear", CodigoEmpresa);
                else if (Documento == "Descuento")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "DescuentoVentasModificar", CodigoEmpresa);
                else if (Documento == "Precio")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "PrecioVentasModificar", CodigoEmpresa);
            }
            else if (Tipo == "Consultar")
            {
                if (Documento == "FacturaCliente")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "FacturasConsultar", CodigoEmpresa);
                else if (Documento == "CreditoCliente")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "CreditosConsultar", CodigoEmpresa);
                else if (Documento == "Devolucion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "DevolucionesConsultar", CodigoEmpresa);
                else if (Documento == "Compra")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "ComprasConsultar", CodigoEmpresa);
                else if (Documento == "Venta")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "VentasConsultar", CodigoEmpresa);
                else if (Documento == "Cotizacion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "CotizacionesConsultar", CodigoEmpresa);
                else if (Documento == "Requisicion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "RequisicionesConsultar", CodigoEmpresa);
                else if (Documento == "Rechazo")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "RechazosConsultar", CodigoEmpresa);
                else if (Documento == "Entrada")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "EntradasConsultar", CodigoEmpresa);
                else if (Documento == "Salida")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "SalidasConsultar", CodigoEmpresa);
            }
            else if (Tipo == "Modificar")
            {
                // For Modificar, Salida, Entrada, Devolucion and Rechazo return "1" without a
                // lookup.
                if (Documento == "FacturaCliente")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "FacturasModificar", CodigoEmpresa);
                else if (Documento == "CreditoCliente")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "CreditosModificar", CodigoEmpresa);
                else if (Documento == "Compra")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "ComprasModificar", CodigoEmpresa);
                else if (Documento == "Venta")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "VentasModificar", CodigoEmpresa);
                else if (Documento == "Cotizacion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "CotizacionesModificar", CodigoEmpresa);
                else if (Documento == "Requisicion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "RequisicionesModificar", CodigoEmpresa);
                else if (Documento == "Salida")
                    Es = "1";
                else if (Documento == "Entrada")
                    Es = "1";
                else if (Documento == "Devolucion")
                    Es = "1";
                else if (Documento == "Rechazo")
                    Es = "1";
            }
            else if (Tipo == "Remoto")
            {
                if (Documento == "FacturaCliente")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "FacturasRemoto", CodigoEmpresa);
                else if (Documento == "CreditoCliente")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "CreditosRemoto", CodigoEmpresa);
                else if (Documento == "Devolucion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "DevolucionesRemoto", CodigoEmpresa);
                else if (Documento == "Compra")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "ComprasRemoto", CodigoEmpresa);
                else if (Documento == "Venta")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "VentasRemoto", CodigoEmpresa);
                else if (Documento == "Cotizacion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "CotizacionesRemoto", CodigoEmpresa);
                else if (Documento == "Requisicion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "RequisicionesRemoto", CodigoEmpresa);
                else if (Documento == "Rechazo")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "RechazosRemoto", CodigoEmpresa);
                else if (Documento == "Entrada")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "EntradasRemoto", CodigoEmpresa);
                else if (Documento == "Salida")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "SalidasRemoto", CodigoEmpresa);
            }
            else if (Tipo == "Cancelar")
            {
                if (Documento == "FacturaCliente")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "FacturasCancelar", CodigoEmpresa);
                else if (Documento == "CreditoCliente")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "CreditosCancelar", CodigoEmpresa);
                else if (Documento == "Devolucion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "DevolucionesCancelar", CodigoEmpresa);
                else if (Documento == "Compra")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "ComprasCancelar", CodigoEmpresa);
                else if (Documento == "Venta")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "VentasCancelar", CodigoEmpresa);
                else if (Documento == "Cotizacion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "CotizacionesCancelar", CodigoEmpresa);
                else if (Documento == "Requisicion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "RequisicionesCancelar", CodigoEmpresa);
                else if (Documento == "Rechazo")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "RechazosCancelar", CodigoEmpresa);
            }
            else if (Tipo == "Validacion")
            {
                // Validacion and Estado are mapped only for Cotizacion, Venta, Requisicion and
                // Compra.
                if (Documento == "Cotizacion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "CotizacionesValidacion", CodigoEmpresa);
                else if (Documento == "Venta")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "VentasValidacion", CodigoEmpresa);
                else if (Documento == "Requisicion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "RequisicionesValidacion", CodigoEmpresa);
                else if (Documento == "Compra")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "ComprasValidacion", CodigoEmpresa);
            }
            else if (Tipo == "Estado")
            {
                if (Documento == "Cotizacion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "CotizacionesEstado", CodigoEmpresa);
                else if (Documento == "Venta")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "VentasEstado", CodigoEmpresa);
                else if (Documento == "Requisicion")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "RequisicionesEstado", CodigoEmpresa);
                else if (Documento == "Compra")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "ComprasEstado", CodigoEmpresa);
            }
            else if (Tipo == "NotaPendiente")
            {
                // The NotaPendiente, NotaVencida, LimiteCredito and EstatusSuspendido checks
                // ignore Documento. They are the only branches that fill ErrorPermisos, and they
                // do so whenever the result is not "1".
                Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "NotaPendiente", CodigoEmpresa);
                if ( Es != "1")
                    ErrorPermisos = " Tiene una Nota pendiente. ";
            }
            else if (Tipo == "NotaVencida")
            {
                Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "NotaVencida", CodigoEmpresa);
                if ( Es != "1")
                    ErrorPermisos = " Tiene una Nota vencida. ";
            }
            else if (Tipo == "LimiteCredito")
            {
                Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "LimiteCredito", CodigoEmpresa);
                if ( Es != "1")
                    ErrorPermisos = " Excede el limite de credito. ";
            }
            else if(Tipo == "EstatusSuspendido")
            {
                Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "EstatusSuspendido", CodigoEmpresa);
                if (Es != "1")
                    ErrorPermisos = " Esta suspendido. ";
            }
            else
            { 
                // Other Tipo values are checked on Tipo itself for Precio and Descuento, or on
                // Documento for "Caja"; anything else returns "".
                if (Tipo == "Precio")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "PrecioVentasModificar", CodigoEmpresa);
                else if (Tipo == "Descuento")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "DescuentoVentasModificar", CodigoEmpresa);
                else if (Documento == "Caja")
                    Es = Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "Caja", CodigoEmpresa);
            }
            return Es;
        }

    }
}
