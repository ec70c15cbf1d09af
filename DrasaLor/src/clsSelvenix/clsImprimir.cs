/*
 * Gathers the data behind printed business documents and turns it into RDLC report output, emails
 * or zip archives. DatosReporte does the central work: it loads the company row, then branches on
 * the document kind to fill one DataSet with per-company tables, parsed CFDI XML and a QR image,
 * and finally adds print settings and catalog descriptions. CrearLocalReport binds every table of
 * that DataSet to a LocalReport by table name, and CrearPDF, CrearWORD and CrearXLS render it to a
 * MemoryStream. MostrarPDF, DescargarPDF, EnviarDocumento, DescargarZip and DescargarXLS chain
 * these steps, and apart from GeneraCBBQR the public methods report failure through an out Error
 * string, where empty means no error was recorded.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Drawing;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using Ionic.Zip;
using Microsoft.Reporting.WebForms;
using ThoughtWorks.QRCode.Codec;
using DrasaLor;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// A Page subclass, which gives DatosReporte the inherited Response; the other methods reach
    /// the response through HttpContext.Current instead. Its fields are filled from the
    /// PelviVan.App session values each time an instance is created, so one instance reflects the
    /// session that was current when it was built.
    /// </summary>
    public class clsImprimir : System.Web.UI.Page
    {
        /// <summary>
        /// Returns what a caller needs to bind a report itself: the mapped path under impresiones
        /// for TipoImpresion, taken as given with no extension added, and the DataSet from
        /// DatosReporte. Error starts empty and is then replaced by whatever DatosReporte reports,
        /// so it carries only data-loading failures; the path is not checked for existence.
        /// </summary>
        public void Reporte(out string Error, out string RutaRDLC, out DataSet Datos, string Registro, string Documento,
                            string TipoImpresion, string CodigoEmpresa)
        {
            Error = "";
            RutaRDLC = HttpContext.Current.Server.MapPath("impresiones\\" + TipoImpresion);
            Datos = DatosReporte(out Error, Registro, Documento, TipoImpresion, CodigoEmpresa);
        }

        /// <summary>
        /// Builds a LocalReport ready to render. It fixes the .rdlc path, loads the data with
        /// DatosReporte and registers each DataTable as a ReportDataSource under the table's own
        /// name, so table names such as dtsDocumento or dtsDesglose must match the dataset names in
        /// the .rdlc. If DatosReporte reports an error, an empty LocalReport with no path is
        /// returned together with that Error, and callers check Error before rendering.
        /// </summary>
        public LocalReport CrearLocalReport(out string Error, string Registro, string Documento,
                                            string TipoImpresion, string CodigoEmpresa)
        {
            Error = "";
            string RutaReporte = "";
            try
            {
                // The path joins the fixed install folder, the impresiones folder and the format
                // name plus .rdlc, so TipoImpresion "Factura" points at Factura.rdlc in that
                // folder.
                RutaReporte = string.Format("{0}\\impresiones\\{1}.rdlc", "C:\\Selvenix\\Selvenix GARROBEX", TipoImpresion);
            }
            catch (Exception)
            {
                try
                {
                    RutaReporte = HttpContext.Current.Server.MapPath("..\\impresiones\\" + TipoImpresion + ".rdlc");
                }
                catch
                {
                    try
                    {
                        RutaReporte = HttpContext.Current.Server.MapPath("\\impresiones\\" + TipoImpresion + ".rdlc");
                    }
                    catch
                    {
                        RutaReporte = "..\\..\\impresiones\\" + TipoImpresion + ".rdlc";
                    }
                }
            }

            LocalReport Reporte = new LocalReport();
            DataSet Datos = new DataSet();
            // The full .rdlc path, not the bare format name, goes to DatosReporte as its
            // TipoImpresion; DatosReporte only tests that argument with
            // Contains("acusecancelacion"), so a path whose file name holds that text still
            // selects the acuse branch.
            Datos = DatosReporte(out Error, Registro, Documento, RutaReporte, CodigoEmpresa);
            if (Error != "")
                return Reporte;
            // ReportPath is set only after the data loaded without error, so the early return
            // above hands back a report with neither a path nor data sources.
            Reporte.ReportPath = RutaReporte;
            // One data source per table, keyed by TableName. A table the .rdlc does not reference
            // is simply not used by the report, while a dataset the .rdlc expects but the DataSet
            // lacks makes rendering fail later in CrearPDF and its siblings.
            foreach (DataTable Tabla in Datos.Tables)
                Reporte.DataSources.Add(new ReportDataSource(Tabla.TableName, Tabla));

            return Reporte;
        }

        /// <summary>
        /// Collects every table a print layout may need for one document. Registro is the folio or
        /// Id, Documento picks the branch, TipoImpresion only matters for the acuse check, and
        /// CodigoEmpresa is prefixed to table names. The company row comes first as dtsEmpresa; one
        /// branch then adds the document tables, after which dtsConfigImpresion and catalog
        /// descriptions are merged in. Early returns happen for the acuse branch and for CFDI
        /// folios that are not found; on the normal path Error is reset to empty near the end, so a
        /// caller sees only those early messages or an exception.
        /// </summary>
        public DataSet DatosReporte(out string Error, string Registro, string Documento, string TipoImpresion, string CodigoEmpresa)
        {
            // Every query below fills this one DataSet; each Fill call names its table, creating
            // it on first use, and those names are what CrearLocalReport hands to the report.
            DataSet dsGalritra = new DataSet();

            Error = "";
            // The connection string used by every SqlDataAdapter here; each adapter opens and
            // closes its own connection during Fill.
            string c = Funcion.ConexionBD();

            //Se pasa el valor de configuración ClasificacionEquipos para saber si agregar o no los campos de equipos a los documentos
            string ClasificacionEquipos = Funcion.DatoConfiguracion("ClasificacionEquipos", "", "", "");
            // The configuration value is injected as a constant column, so every dtsEmpresa row
            // carries ClasificacionEquipos beside the empresas columns for the layout to test. The
            // empresas table is not prefixed with CodigoEmpresa, unlike the document tables below,
            // so one table serves all companies and the WHERE picks the row.
            string strScriptEmpresa = "SELECT *, '" + ClasificacionEquipos + "' AS ClasificacionEquipos FROM empresas WHERE Codigo='"+ CodigoEmpresa + "'";
            // Both arms of each Aplicacion test in this method run the same query into the same
            // table name, so the loaded data does not depend on whether Aplicacion is MVC.
            if (Aplicacion == "MVC")
            {
                SqlDataAdapter sqlAdaptadorEmpresa = new SqlDataAdapter(strScriptEmpresa, c);
                // A company code with no empresas row leaves dtsEmpresa empty, and every later
                // step that reads its Rows[0] then throws or, inside a try, is skipped.
                sqlAdaptadorEmpresa.Fill(dsGalritra, "dtsEmpresa");
            }
            else
            {
                SqlDataAdapter sqlAdaptadorEmpresa = new SqlDataAdapter(strScriptEmpresa, c);
                sqlAdaptadorEmpresa.Fill(dsGalritra, "dtsEmpresa");
            }




            // Under WPF the logo comes from a file in DireccionBD named from the session Codigo,
            // e.g. Codigo "E01" reads E01logotipo.png; a read failure clears the logotipo cell
            // instead of stopping the print.
            if (Aplicacion == "WPF")
            {
                try
                {
                    byte[] arrImagen = File.ReadAllBytes(DireccionBD + "\\" + Codigo + "logotipo.png");
                    dsGalritra.Tables["dtsEmpresa"].Rows[0]["logotipo"] = arrImagen;
                }
                catch
                {
                    dsGalritra.Tables["dtsEmpresa"].Rows[0]["logotipo"] = null;
                }
            }

            // Cancellation acknowledgements bypass the normal document tables: the stored AcuseXml
            // is parsed into its own DataSet, a Cliente table with receptor data is appended, and
            // that DataSet is returned as the whole result, so it carries neither dtsEmpresa nor
            // dtsConfigImpresion.
            if (TipoImpresion.Contains("acusecancelacion"))
            {
                DataTable dtDatos = new DataTable();
                DataSet dsAcuse = new DataSet();
                try
                {
                    // The folio column depends on the document kind, and CobroCfdi reads
                    // cfdiemitidoscobros instead of cfdiemitidos. These queries use the [Tabla]
                    // token and pass CodigoEmpresa separately to Funcion rather than prefixing the
                    // table name inline. A Documento outside these four leaves dtDatos empty, so
                    // the Rows[0] read below throws and the catch records the message.
                    if (Documento == "FacturaCliente")
                        dtDatos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidos WHERE FolioFactura='" + Registro + "'", CodigoEmpresa);
                    else if (Documento == "CreditoCliente")
                        dtDatos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidos WHERE FolioCredito='" + Registro + "'", CodigoEmpresa);
                    else if (Documento == "DocumentoNomina")
                        dtDatos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidos WHERE FolioNomina='" + Registro + "'", CodigoEmpresa);
                    else if (Documento == "CobroCfdi")
                        dtDatos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidoscobros WHERE FolioFactura='" + Registro + "'", CodigoEmpresa);

                    // Rows[0] assumes the folio exists and has an acknowledgement; a missing row
                    // or a DBNull AcuseXml throws here and ends in the catch with that exception's
                    // message as Error.
                    byte[] buffer = (byte[])dtDatos.Rows[0]["AcuseXml"];
                    System.IO.MemoryStream reader = new System.IO.MemoryStream(buffer);
                    dsAcuse.Clear();
                    dsAcuse.Dispose();
                    // ReadXml infers tables and columns from the acknowledgement's elements and
                    // attributes, so the table names the .rdlc sees in this branch come from the
                    // XML itself.
                    dsAcuse.ReadXml(reader);
                    reader.Dispose();
                    reader.Close();

                    // Cliente is built by hand with four string columns; Serie receives the folio
                    // passed in and Folio stays empty, so a layout printing both shows the folio
                    // under Serie.
                    dsAcuse.Tables.Add("Cliente");
                    dsAcuse.Tables["Cliente"].Columns.Add("RazonSocialReceptor", typeof(System.String));
                    dsAcuse.Tables["Cliente"].Columns.Add("RfcReceptor", typeof(System.String));

                    dsAcuse.Tables["Cliente"].Columns.Add("Serie", typeof(System.String));
                    dsAcuse.Tables["Cliente"].Columns.Add("Folio", typeof(System.String));

                    // Both values come from the document's own header table, named documento plus
                    // Documento, e.g. documentoFacturaCliente, and they key the address lookup
                    // that follows.
                    string SucursalFacturacion = Funcion.DatoTablas("SELECT SucursalFacturacion FROM [Tabla]documento" + Documento + " WHERE Folio='" + Registro + "'", CodigoEmpresa);
                    string ReceptorFacturacion = Funcion.DatoTablas("SELECT ReceptorFacturacion FROM [Tabla]documento" + Documento + " WHERE Folio='" + Registro + "'", CodigoEmpresa);
                    // RazonSocial and Rfc come from the address row matching both the branch and
                    // the client code; no match leaves dtDatos empty and the Rows[0] read throws
                    // into the catch.
                    dtDatos = Funcion.RegistroConsultado(out Error, "SELECT RazonSocial,Rfc FROM [Tabla]clientesdireccion WHERE Sucursal='" + SucursalFacturacion + "' AND CodigoCliente='" + ReceptorFacturacion + "'", CodigoEmpresa);

                    DataTable dtCliente = dsAcuse.Tables["Cliente"];
                    DataRow drCliente = dtCliente.NewRow();

                    drCliente["RazonSocialReceptor"] = dtDatos.Rows[0]["RazonSocial"].ToString();
                    drCliente["RfcReceptor"] = dtDatos.Rows[0]["Rfc"].ToString();
                    drCliente["Serie"] = Registro;
                    drCliente["Folio"] = "";
                    dtCliente.Rows.Add(drCliente);
                    // This return skips the configuration and catalog steps at the end of the
                    // method; Error here holds what the last RegistroConsultado call left in it.
                    return dsAcuse;
                }
                catch (Exception ex)
                {
                    // The method then continues with dsGalritra and the shared tail: the
                    // configuration query writes Error again and the catalog step resets it to
                    // empty before the return.
                    Error = ex.Message;
                }

            }

            else if (Documento == "Compra" || Documento == "Rechazo")
            {
                // Purchase and rejection headers join the provider and its billing address.
                // TelCliente and CelCliente join the provider's and the address's numbers with a
                // space, e.g. "A" and "B" give "A B"; under SQL Server's default settings a NULL
                // on either side makes the whole value NULL.
                string strScriptclientes = "SELECT (P.Telefono + ' ' + D.Telefono) AS TelCliente, (P.Celular + ' ' + D.Celular) AS CelCliente,* FROM " + CodigoEmpresa + "documento" + Documento + " C INNER JOIN " + CodigoEmpresa + "proveedores P ON P.Codigo = C.ReceptorFacturacion LEFT JOIN " + CodigoEmpresa + "proveedoresdireccion D ON D.Sucursal = C.SucursalFacturacion AND D.Codigoproveedor = P.Codigo   WHERE Folio='" + Registro + "' ";

                //  Impresion de proveedores.
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdapterClientes = new SqlDataAdapter(strScriptclientes, c);
                    sqlAdapterClientes.Fill(dsGalritra, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter sqlAdapterClientes = new SqlDataAdapter(strScriptclientes, c);
                    sqlAdapterClientes.Fill(dsGalritra, "dtsDocumento");
                }

                // Line items always come from desglosecompra and seriescompra, for Rechazo as well
                // as Compra. Only Activo lines are kept; the series joins are LEFT joins, so a
                // line without series appears once with a NULL CodigoSerie, while a line with
                // several series appears once per series.
                string strScripDesglose = "SELECT D.Cantidad, E.Cantidad AS Piezas, A.Descripcion, D.ValorUnitario," +
                                     "D.SubImporte, D.Total, Peso, Alto, Ancho, Largo, Superficie, D.NumeroArticulo AS NoArticulo, " +
                                     "E.CodigoSerie, A.CodigoBarras, D.CodigoArticulo, D.DescripcionComplementaria" +
                                     "    FROM   " + CodigoEmpresa + "desglosecompra D INNER JOIN " + CodigoEmpresa + "articulos A ON D.CodigoArticulo = A.Codigo " +
                                     " LEFT JOIN " + CodigoEmpresa + "seriescompra E ON E.CodigoArticulo = D.CodigoArticulo " +
                                     "AND E.NumeroArticulo = D.NumeroArticulo AND D.FolioDocumento = E.FolioDocumento " +
                                     " LEFT JOIN " + CodigoEmpresa + "series S ON S.CodigoArticulo = E.CodigoArticulo " +
                                     "AND S.CodigoSerie = E.CodigoSerie " +
                                     " WHERE D.Estado = 'Activo' AND D.FolioDocumento = '" + Registro + "' ";  // Impresion de Compras, dataTableDesglose de compra a imprimir.

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScripDesglose, c);
                    sqlAdapter.Fill(dsGalritra, "dtsDesglose");
                }
                else
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScripDesglose, c);
                    sqlAdapter.Fill(dsGalritra, "dtsDesglose");
                }

                // Related purchases: the compra is joined to its active associations and to each
                // associated compra O. The INNER JOIN to proveedores on O.ReceptorFacturacion
                // drops rows where no associated compra was found, so a compra without
                // associations yields an empty dtsCostosRelacionados rather than a row of NULLs.
                // DISTINCT removes rows that repeat in every selected column.
                string strScriptCostoR = "SELECT DISTINCT a.FolioAsociado,O.FechaDocumento, P.NombreEmpresa,o.Total, O.TipoCambio, A.TotalAAsociar, a.Tipo " +
                                             " FROM " + CodigoEmpresa + "documentocompra C LEFT JOIN " + CodigoEmpresa + "Asociacionescompra A" +
                                             " ON C.Folio = A.FolioDocumento AND A.Estado = 'Activo' " +
                                             " LEFT JOIN " + CodigoEmpresa + "documentocompra O" +
                                             " ON O.Folio = A.FolioAsociado AND A.Estado = 'Activo' " +
                                             " INNER JOIN " + CodigoEmpresa + "proveedores P ON P.Codigo = O.ReceptorFacturacion " +
                                             " WHERE C.Estado != 'Cancelado' AND C.Folio = '" + Registro + "'";

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScriptCostoR, c);
                    sqlAdapter.Fill(dsGalritra, "dtsCostosRelacionados"); //Asociada compras
                }
                else
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScriptCostoR, c);
                    sqlAdapter.Fill(dsGalritra, "dtsCostosRelacionados");
                }

                // Per-line cost breakdown. CostoMaterial converts the unit value with the
                // document's exchange rate, e.g. TipoCambio 20 and ValorUnitario 5 give 100.
                // N.Costo lands in CostoGeneral or CostoParticular by association type, the other
                // column getting '0'. CostoFinal multiplies current stock by current piece cost,
                // e.g. 3 pieces at 12.5 give 37.5. The INNER JOIN to articuloscostos keeps only
                // lines with a cost row for this purchase, and GROUP BY folds identical rows
                // together.
                string strScriptCostoD = "SELECT  D.CodigoArticulo, A.Descripcion, C.TipoCambio, D.ValorUnitario,c.TipoCambio*d.ValorUnitario AS CostoMaterial, " +
                                             " CASE WHEN N.Tipo = 'General' THEN N.Costo ELSE '0' END AS CostoGeneral, " +
                                             " CASE WHEN N.Tipo = 'Particular' THEN N.Costo ELSE '0' END AS CostoParticular, " +
                                             " T.CostoActualPieza AS CostoEnBodega,T.InventarioActualPieza, A.Existencias,T.InventarioActualPieza * T.CostoActualPieza AS CostoFinal, CantidadCompraPieza" +
                                             " FROM  " + CodigoEmpresa + "desglosecompra D INNER JOIN " + CodigoEmpresa + "articulos A ON D.CodigoArticulo = A.Codigo" +
                                             " INNER JOIN " + CodigoEmpresa + "documentocompra C ON C.Folio = D.FolioDocumento " +
                                             " LEFT JOIN " + CodigoEmpresa + "Asociacionescompra N ON N.FolioDocumento = C.Folio AND N.Estado = 'Activo' AND N.CodigoArticulo = D.CodigoArticulo AND N.NumeroArticulo = D.NumeroArticulo " +
                                             " INNER JOIN " + CodigoEmpresa + "articuloscostos T ON T.CodigoArticulo = D.CodigoArticulo AND T.NoArticulo = D.NumeroArticulo AND T.FolioCompra = D.FolioDocumento " +
                                             " WHERE D.Estado = 'Activo' AND D.FolioDocumento = '" + Registro + "' GROUP BY D.CodigoArticulo, A.Descripcion, C.TipoCambio, D.ValorUnitario,N.Costo,N.Tipo,T.CostoActualPieza, A.Existencias, T.InventarioActualPieza,CantidadCompraPieza ";

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScriptCostoD, c);
                    sqlAdapter.Fill(dsGalritra, "dtsCostosDocumento");
                }
                else
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScriptCostoD, c);
                    sqlAdapter.Fill(dsGalritra, "dtsCostosDocumento");
                }
            }
            else if (Documento == "solicitud")
            {
                // Registro is an Id here and goes into the query without quotes, so it must be
                // numeric text. The quotation header and its lines, matched through IdDocumento,
                // fill dtsDocumento and dtsDesglose.
                string strScript = "SELECT * FROM " + CodigoEmpresa + "documentocotizacion WHERE Id=" + Registro;

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript, c);
                    sqlAdapter.Fill(dsGalritra, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript, c);
                    sqlAdapter.Fill(dsGalritra, "dtsDocumento");
                }

                string strScript2 = "SELECT * FROM " + CodigoEmpresa + "desglosecotizacion WHERE IdDocumento=" + Registro;

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript2, Funcion.ConexionBD());
                    sqlAdapter.Fill(dsGalritra, "dtsDesglose");
                }
                else
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript2, Funcion.ConexionBD());
                    sqlAdapter.Fill(dsGalritra, "dtsDesglose");
                }
            }
            else if (Documento == "maquinariacotizacion")
            {
                // Registro is the Id of a row in the table named by CodigoEmpresa plus Documento;
                // that row supplies IdDocumento and IdDesglose, which locate the quotation header
                // and its lines. DatoTablas receives an already prefixed table name here rather
                // than the [Tabla] token.
                string IdDocumento = Funcion.DatoTablas("SELECT IdDocumento FROM " + CodigoEmpresa + Documento + " WHERE Id=" + Registro, CodigoEmpresa);

                string strScript = "SELECT * FROM " + CodigoEmpresa + "documentocotizacion WHERE Id=" + IdDocumento;

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript, c);
                    sqlAdapter.Fill(dsGalritra, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript, c);
                    sqlAdapter.Fill(dsGalritra, "dtsDocumento");
                }

                string IdDesglose = Funcion.DatoTablas("SELECT IdDesglose FROM " + CodigoEmpresa + Documento + " WHERE Id=" + Registro, CodigoEmpresa);

                // IdDesglose is matched against desglosecotizacion.IdDocumento, so the lines
                // loaded are those of the quotation whose Id equals IdDesglose.
                string strScript2 = "SELECT * FROM " + CodigoEmpresa + "desglosecotizacion WHERE IdDocumento=" + IdDesglose;

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript2, Funcion.ConexionBD());
                    sqlAdapter.Fill(dsGalritra, "dtsDesglose");
                }
                else
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript2, Funcion.ConexionBD());
                    sqlAdapter.Fill(dsGalritra, "dtsDesglose");
                }

                // The machinery row itself becomes dtsMaquinaria, so the layout can print it
                // beside the quotation it points to.
                string strScript3 = "SELECT * FROM " + CodigoEmpresa + Documento + " WHERE Id=" + Registro;

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript3, Funcion.ConexionBD());
                    sqlAdapter.Fill(dsGalritra, "dtsMaquinaria");
                }
                else
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript3, Funcion.ConexionBD());
                    sqlAdapter.Fill(dsGalritra, "dtsMaquinaria");
                }
            }
            else if (Documento == "maquinariaservicio")
            {
                // Same three-step lookup as the maquinariacotizacion branch, but the header comes
                // from documentoservicio.
                string IdDocumento = Funcion.DatoTablas("SELECT IdDocumento FROM " + CodigoEmpresa + Documento + " WHERE Id=" + Registro, CodigoEmpresa);

                string strScript = "SELECT * FROM " + CodigoEmpresa + "documentoservicio WHERE Id=" + IdDocumento;

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript, c);
                    sqlAdapter.Fill(dsGalritra, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript, c);
                    sqlAdapter.Fill(dsGalritra, "dtsDocumento");
                }

                string IdDesglose = Funcion.DatoTablas("SELECT IdDesglose FROM " + CodigoEmpresa + Documento + " WHERE Id=" + Registro, CodigoEmpresa);

                // Unlike the quotation variant, the line table is matched on its own Id, so only
                // lines whose Id equals IdDesglose are loaded.
                string strScript2 = "SELECT * FROM " + CodigoEmpresa + "desgloseservicio WHERE Id=" + IdDesglose;

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript2, Funcion.ConexionBD());
                    sqlAdapter.Fill(dsGalritra, "dtsDesglose");
                }
                else
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript2, Funcion.ConexionBD());
                    sqlAdapter.Fill(dsGalritra, "dtsDesglose");
                }

                string strScript3 = "SELECT * FROM " + CodigoEmpresa + Documento + " WHERE Id=" + Registro;

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript3, Funcion.ConexionBD());
                    sqlAdapter.Fill(dsGalritra, "dtsMaquinaria");
                }
                else
                {
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(strScript3, Funcion.ConexionBD());
                    sqlAdapter.Fill(dsGalritra, "dtsMaquinaria");
                }
            }
            else if (Documento == "Venta" || Documento == "Cotizacion" || Documento == "Salida" || Documento == "Devolucion")
            {
                DataTable dtSaldoLetra = Funcion.RegistroConsultado(out Error, "SELECT * FROM " + CodigoEmpresa + "documento" + Documento + " WHERE Folio = '" + Registro + "' ", CodigoEmpresa);
                string SaldoLetra = Funcion.CantidadEnLetra(Convert.ToDouble(dtSaldoLetra.Rows[0]["Saldo"]), dtSaldoLetra.Rows[0]["CodigoMoneda"].ToString());

                // The spelled balance is embedded as a literal SaldoLetra column so the report can
                // print it with the header fields; D.Colonia is aliased ColoniaDireccion so the
                // address's value stays reachable apart from any Colonia column of the other
                // joined tables.
                string strScriptDocumento = "SELECT '"+ SaldoLetra + "' AS SaldoLetra, (P.Telefono + ' ' + D.Telefono) AS TelCliente, (P.Celular + ' ' + D.Celular) AS CelCliente,D.Colonia as ColoniaDireccion, * FROM " + CodigoEmpresa + "documento" + 
                    Documento + " C INNER JOIN " + CodigoEmpresa + "clientes P ON P.Codigo = C.ReceptorFacturacion LEFT JOIN " + CodigoEmpresa + 
                    "clientesdireccion D ON D.Sucursal = C.SucursalFacturacion AND d.CodigoCliente = P.Codigo  WHERE Folio='" + Registro + "' ";

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    sqlAdaptadorDocumento.Fill(dsGalritra, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    sqlAdaptadorDocumento.Fill(dsGalritra, "dtsDocumento");
                }

                // Taxes come from the impuestos table of the same document kind, e.g.
                // impuestosVenta, keyed by FolioDocumento.
                string strScriptImpuestos = "SELECT * FROM " + CodigoEmpresa + "impuestos" + Documento + " WHERE FolioDocumento = '" + Registro + "'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorImpuestos = new SqlDataAdapter(strScriptImpuestos, Funcion.ConexionBD());
                    sqlAdaptadorImpuestos.Fill(dsGalritra, "dtsImpuestos");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorImpuestos = new SqlDataAdapter(strScriptImpuestos, Funcion.ConexionBD());
                    sqlAdaptadorImpuestos.Fill(dsGalritra, "dtsImpuestos");
                }

                // Lines in the Eliminado state are left out. NoArticulo is taken from the series
                // row, so it is NULL for lines without an active series; the per-kind series
                // table, e.g. seriesVenta, supplies CodigoSerie and the shared series table joins
                // to it.
                string strScriptDesglose = "SELECT E.NumeroArticulo AS NoArticulo, * FROM " + CodigoEmpresa + "desglose" + Documento + " V LEFT JOIN " + CodigoEmpresa + "articulos A ON A.Codigo = V.CodigoArticulo " +
                    "LEFT JOIN " + CodigoEmpresa + "series" + Documento + " E ON E.CodigoArticulo = V.CodigoArticulo " +
                    "AND E.Estado = 'Activo' AND V.FolioDocumento = E.FolioDocumento AND V.NumeroArticulo = E.NumeroArticulo " +
                    "LEFT JOIN " + CodigoEmpresa + "series S ON S.CodigoArticulo = E.CodigoArticulo " +
                    "AND S.CodigoSerie = E.CodigoSerie   WHERE V.FolioDocumento = '" + Registro + "' AND V.Estado <> 'Eliminado'";

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorDesglose = new SqlDataAdapter(strScriptDesglose, Funcion.ConexionBD());
                    sqlAdaptadorDesglose.Fill(dsGalritra, "dtsDesglose");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorDesglose = new SqlDataAdapter(strScriptDesglose, Funcion.ConexionBD());
                    sqlAdaptadorDesglose.Fill(dsGalritra, "dtsDesglose");
                }

                // The equipment code is read from the document header; when no equipos row matches
                // it, dtsEquipos stays empty and the CamposEquipos assignment below throws into
                // its empty catch.
                string CodigoEquipo = Funcion.DatoTablas("SELECT CodigoEquipo FROM [Tabla]documento" + Documento + " WHERE Folio='" + Registro + "'", CodigoEmpresa);

                // CamposEquipos starts as an empty constant column so the configuration value can
                // be written into the first row afterwards.
                string strScriptEquipos = "SELECT *, '' AS CamposEquipos FROM " + CodigoEmpresa + "equipos WHERE Codigo='" + CodigoEquipo + "'";

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorEquipos = new SqlDataAdapter(strScriptEquipos, Funcion.ConexionBD());
                    sqlAdaptadorEquipos.Fill(dsGalritra, "dtsEquipos");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorEquipos = new SqlDataAdapter(strScriptEquipos, Funcion.ConexionBD());
                    sqlAdaptadorEquipos.Fill(dsGalritra, "dtsEquipos");
                }

                try
                {
                    dsGalritra.Tables["dtsEquipos"].Rows[0]["CamposEquipos"] = Funcion.DatoConfiguracion("CamposEquipos", "", "", "");
                }
                catch { }
            } else if (Documento == "Entrada")
            {
                // Entrada uses the provider joins of the purchase branch for its header but the
                // per-kind impuestos and desglose tables of the sales branch.
                string strScriptDocumento = "SELECT (P.Telefono + ' ' + D.Telefono) AS TelCliente, (P.Celular + ' ' + D.Celular) AS CelCliente,* FROM " + CodigoEmpresa + "documento" + Documento + " C INNER JOIN " + CodigoEmpresa + "proveedores P ON P.Codigo = C.ReceptorFacturacion LEFT JOIN " + CodigoEmpresa + "proveedoresdireccion D ON D.Sucursal = C.SucursalFacturacion AND D.Codigoproveedor = P.Codigo   WHERE Folio='" + Registro + "' ";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    sqlAdaptadorDocumento.Fill(dsGalritra, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    sqlAdaptadorDocumento.Fill(dsGalritra, "dtsDocumento");
                }

                string strScriptImpuestos = "SELECT * FROM " + CodigoEmpresa + "impuestos" + Documento + " WHERE FolioDocumento = '" + Registro + "'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorImpuestos = new SqlDataAdapter(strScriptImpuestos, Funcion.ConexionBD());
                    sqlAdaptadorImpuestos.Fill(dsGalritra, "dtsImpuestos");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorImpuestos = new SqlDataAdapter(strScriptImpuestos, Funcion.ConexionBD());
                    sqlAdaptadorImpuestos.Fill(dsGalritra, "dtsImpuestos");
                }

                string strScriptDesglose = "SELECT E.NumeroArticulo AS NoArticulo, * FROM " + CodigoEmpresa + "desglose" + Documento + " V LEFT JOIN " + CodigoEmpresa + "articulos A ON A.Codigo = V.CodigoArticulo " +
                    "LEFT JOIN " + CodigoEmpresa + "series" + Documento + " E ON E.CodigoArticulo = V.CodigoArticulo " +
                    "AND E.Estado = 'Activo' AND V.FolioDocumento = E.FolioDocumento AND V.NumeroArticulo = E.NumeroArticulo " +
                    "LEFT JOIN " + CodigoEmpresa + "series S ON S.CodigoArticulo = E.CodigoArticulo " +
                    "AND S.CodigoSerie = E.CodigoSerie   WHERE V.FolioDocumento = '" + Registro + "' AND V.Estado <> 'Eliminado'";

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorDesglose = new SqlDataAdapter(strScriptDesglose, Funcion.ConexionBD());
                    sqlAdaptadorDesglose.Fill(dsGalritra, "dtsDesglose");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorDesglose = new SqlDataAdapter(strScriptDesglose, Funcion.ConexionBD());
                    sqlAdaptadorDesglose.Fill(dsGalritra, "dtsDesglose");
                }
            }
            else if (Documento == "Inventario")
            {
                // The inventory header table has no documento prefix: its name is CodigoEmpresa
                // followed by Inventario.
                string strScriptDocumento = "SELECT * FROM " + CodigoEmpresa + Documento + " WHERE Folio = '" + Registro + "'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    sqlAdaptadorDocumento.Fill(dsGalritra, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    sqlAdaptadorDocumento.Fill(dsGalritra, "dtsDocumento");
                }

                // Inventory lines carry Existencia, Conteo and Diferencia; series are LEFT joined,
                // so lines without series still print once, and lines with several active series
                // print once per series.
                string strScriptDesglose = " SELECT D.CodigoArticulo, A.CodigoBarras, A.Descripcion, Existencia, Conteo, Diferencia, CodigoSerie, Cantidad " +
                    "  FROM " + CodigoEmpresa + "inventariodesglose D LEFT JOIN " + CodigoEmpresa + "inventarioseries S ON S.CodigoArticulo = D.CodigoArticulo " +
                    "AND D.FolioInventario = S.FolioInventario AND S.Estado = 'Activo' INNER JOIN " + CodigoEmpresa + "articulos A ON A.Codigo = D.CodigoArticulo " +
                    " WHERE D.FolioInventario = '" + Registro + "' AND D.Estado = 'Activo'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorDesglose = new SqlDataAdapter(strScriptDesglose, Funcion.ConexionBD());
                    sqlAdaptadorDesglose.Fill(dsGalritra, "dtsDesglose");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorDesglose = new SqlDataAdapter(strScriptDesglose, Funcion.ConexionBD());
                    sqlAdaptadorDesglose.Fill(dsGalritra, "dtsDesglose");
                }
            }
            else if (Documento == "Cobros")
            {
                // Cobros groups payments by FolioGrupo: every non-cancelled payment row whose
                // group folio is Registro becomes one dtsDocumento row, joined to the sale it pays
                // and to that sale's client and address.
                string DocumentVenta = "Venta";
                string strScriptDocumento = "SELECT (e.Telefono + ' ' + dir.Telefono) AS TelCliente, (e.Celular + ' ' + dir.Celular) AS CelCliente,* " +
                    "FROM " + CodigoEmpresa + Documento + " c INNER JOIN " + CodigoEmpresa + "documento" + DocumentVenta + " d ON c.FolioVentaCompra=d.Folio " +
                    "INNER JOIN " + CodigoEmpresa + "clientes e ON e.Codigo = d.ReceptorFacturacion LEFT JOIN " + CodigoEmpresa + "clientesdireccion dir ON dir.CodigoCliente=e.Codigo AND dir.Sucursal = d.SucursalFacturacion WHERE c.FolioGrupo='" + Registro + "' AND C.Estado <> 'Cancelado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    if (sqlAdaptadorDocumento == null)
                    {
                        DocumentVenta = "venta";    // Para adaptar el formato de comprobantes de wpf
                        strScriptDocumento = "SELECT (e.Telefono + ' ' + dir.Telefono) AS TelCliente, (e.Celular + ' ' + dir.Celular) AS CelCliente,* " +
                       "FROM " + CodigoEmpresa + Documento + " c INNER JOIN " + CodigoEmpresa + "documento" + DocumentVenta + " d ON c.FolioFactura=d.Folio " +
                        "INNER JOIN " + CodigoEmpresa + "clientes e ON e.Codigo = d.ReceptorFacturacion LEFT JOIN " + CodigoEmpresa + "clientesdireccion dir ON dir.CodigoCliente=e.Codigo AND dir.Sucursal = d.SucursalFacturacion WHERE c.FolioGrupo='" + Registro + "'";
                        sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    }
                    sqlAdaptadorDocumento.Fill(dsGalritra, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    if (sqlAdaptadorDocumento == null)
                    {
                        DocumentVenta = "venta";    // Para adaptar el formato de comprobantes de wpf
                        strScriptDocumento = "SELECT (e.Telefono + ' ' + dir.Telefono) AS TelCliente, (e.Celular + ' ' + dir.Celular) AS CelCliente,* " +
                       "FROM " + CodigoEmpresa + Documento + " c INNER JOIN " + CodigoEmpresa + "documento" + DocumentVenta + " d ON c.FolioFactura=d.Folio " +
                        "INNER JOIN " + CodigoEmpresa + "clientes e ON e.Codigo = d.ReceptorFacturacion LEFT JOIN " + CodigoEmpresa + "clientesdireccion dir ON dir.CodigoCliente=e.Codigo AND dir.Sucursal = d.SucursalFacturacion WHERE c.FolioGrupo='" + Registro + "'";
                        sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    }
                    sqlAdaptadorDocumento.Fill(dsGalritra, "dtsDocumento");
                }
            }
            else if (Documento == "CobroCfdi")
            {
                // Se manda imprimir el comprobande de cobro de venta
                string strScriptCobros = "SELECT * FROM " + CodigoEmpresa + "cobroscfdi cc INNER JOIN " + CodigoEmpresa + "cfdiemitidoscobros ce ON cc.FolioCobroCfdi=ce.FolioFactura WHERE ce.FolioFactura ='" + Registro + "'";
                // dtsCfdi holds the payment's CFDI record joined with its cobroscfdi data; an
                // unknown folio makes the method return at once with an error message and without
                // the configuration table.
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorClientes = new SqlDataAdapter(strScriptCobros, c);
                    sqlAdaptadorClientes.Fill(dsGalritra, "dtsCfdi");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorClientes = new SqlDataAdapter(strScriptCobros, c);
                    sqlAdaptadorClientes.Fill(dsGalritra, "dtsCfdi");
                }

                if (dsGalritra.Tables["dtsCfdi"].Rows.Count == 0)
                {
                    Error = "Folio de documento no encontrado";
                    return dsGalritra;
                }
                DataSet dsDatosCFDI = new DataSet();
                // When stamped XML is stored, its tables, named after the XML elements such as
                // Comprobante, Emisor and Receptor, are copied into the result; a DBNull cell adds
                // nothing further. The copy is not wrapped in try here, so an element name that
                // clashes with a table already in dsGalritra throws out of the method.
                if (dsGalritra.Tables["dtsCfdi"].Rows[0]["CfdiXml"] != System.DBNull.Value)
                {
                    byte[] buffer = (byte[])dsGalritra.Tables["dtsCfdi"].Rows[0]["CfdiXml"];
                    System.IO.MemoryStream reader = new System.IO.MemoryStream(buffer);
                    dsDatosCFDI.Clear();
                    dsDatosCFDI.ReadXml(reader);
                    reader.Dispose();
                    reader.Close();
                    // Copy is needed because a DataTable can belong to only one DataSet, and
                    // adding the parsed table itself would throw.
                    foreach (DataTable Tabla in dsDatosCFDI.Tables)
                        dsGalritra.Tables.Add(Tabla.Copy());
                    clsImprimirCFDI ClassImprimirCFDI = new clsImprimirCFDI();
                    Image i;

                    // The QR is built from the Emisor and Receptor Rfc, the Comprobante Total and
                    // the stored UUID, so all four tables need a first row; the image is stored as
                    // bytes in a new CBBQR column of Comprobante row 0.
                    GeneraCBBQR(out i, dsGalritra.Tables["Emisor"].Rows[0]["Rfc"].ToString(), dsGalritra.Tables["Receptor"].Rows[0]["Rfc"].ToString(), dsGalritra.Tables["Comprobante"].Rows[0]["Total"].ToString(), dsGalritra.Tables["dtsCfdi"].Rows[0]["UUID"].ToString());
                    dsGalritra.Tables["Comprobante"].Columns.Add("CBBQR", typeof(System.Byte[]));
                    dsGalritra.Tables["Comprobante"].Rows[0]["CBBQR"] = ClassImprimirCFDI.ImageToByte(out Error, i);
                    i.Dispose();
                }
            }
            else if (Documento == "Pagos")
            {
                // Supplier payments mirror Cobros but use LEFT joins throughout, so a payment
                // whose purchase or provider is missing still prints with NULL provider fields.
                string DocumentCompra = "Compra";
                string strScriptDocumento = "SELECT (e.Telefono + ' ' + dir.Telefono) AS TelCliente, (e.Celular + ' ' + dir.Celular) AS CelCliente,* " +
                    "FROM " + CodigoEmpresa + Documento + " c LEFT JOIN " + CodigoEmpresa + "documento" + DocumentCompra +
                    " d ON c.FolioVentaCompra=d.Folio LEFT JOIN " + CodigoEmpresa + "proveedores e ON e.Codigo = d.ReceptorFacturacion LEFT JOIN " +
                    CodigoEmpresa + "proveedoresdireccion dir ON dir.CodigoProveedor=e.Codigo AND dir.Sucursal = d.SucursalFacturacion" +
                    " WHERE c.FolioGrupo='" + Registro + "' AND C.Estado <> 'Cancelado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    sqlAdaptadorDocumento.Fill(dsGalritra, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    sqlAdaptadorDocumento.Fill(dsGalritra, "dtsDocumento");
                }
            }
            else if (Documento == "FacturaCliente" || Documento == "CreditoCliente")
            {
                // Invoice and credit-note header with the client and billing address; it must
                // return a row, since the remitente and destinatario queries below read
                // dtsDocumento row 0.
                string strScriptDocumento = "SELECT (P.Telefono + ' ' + D.Telefono) AS TelCliente, (P.Celular + ' ' + D.Celular) AS CelCliente,* FROM " + CodigoEmpresa + "documento" + Documento + " C " +
                                            "INNER JOIN " + CodigoEmpresa + "clientes P ON P.Codigo = C.ReceptorFacturacion " +
                                            "LEFT JOIN " + CodigoEmpresa + "clientesdireccion D ON D.CodigoCliente=P.Codigo AND D.Sucursal = C.SucursalFacturacion " +
                                            " WHERE Folio='" + Registro + "' ";

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    sqlAdaptadorDocumento.Fill(dsGalritra, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    sqlAdaptadorDocumento.Fill(dsGalritra, "dtsDocumento");
                }

                // Se obtiene la informacion del remitente
                string strScriptRemitente = "SELECT (P.Telefono + ' ' + D.Telefono) AS TelCliente, (P.Celular + ' ' + D.Celular) AS CelCliente, * FROM " + CodigoEmpresa + "clientes P " +
                    " LEFT JOIN " + CodigoEmpresa + "clientesdireccion D ON D.CodigoCliente=P.Codigo " +
                    "WHERE P.Codigo='" + dsGalritra.Tables["dtsDocumento"].Rows[0]["CodigoRemitente"].ToString() + "' AND D.Sucursal='" +
                    dsGalritra.Tables["dtsDocumento"].Rows[0]["SucursalRemitente"].ToString() + "'";

                // Remitente and destinatario are looked up by the client code and branch stored on
                // the header. The Sucursal test sits in WHERE, so a client with no address for
                // that branch yields no row; for version 3.2 documents the step near the end fills
                // such empty tables with a placeholder.
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorRemitente = new SqlDataAdapter(strScriptRemitente, c);
                    sqlAdaptadorRemitente.Fill(dsGalritra, "dtsRemitente");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorRemitente = new SqlDataAdapter(strScriptRemitente, c);
                    sqlAdaptadorRemitente.Fill(dsGalritra, "dtsRemitente");
                }

                // Se obtiene la información del destinatario
                string strScriptDestinatario = "SELECT (P.Telefono + ' ' + D.Telefono) AS TelCliente, (P.Celular + ' ' + D.Celular) AS CelCliente, * FROM " + CodigoEmpresa + "clientes P " + 
                    " LEFT JOIN " + CodigoEmpresa +"clientesdireccion D ON D.CodigoCliente=P.Codigo WHERE P.Codigo='" + dsGalritra.Tables["dtsDocumento"].Rows[0]["CodigoDestinatario"].ToString() + "' AND D.Sucursal='" + dsGalritra.Tables["dtsDocumento"].Rows[0]["SucursalDestinatario"].ToString() + "'";
                // Same lookup for the destinatario, using CodigoDestinatario and
                // SucursalDestinatario, feeding dtsDestinatario.
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorDestinatario = new SqlDataAdapter(strScriptDestinatario, c);
                    sqlAdaptadorDestinatario.Fill(dsGalritra, "dtsDestinatario");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorDestinatario = new SqlDataAdapter(strScriptDestinatario, c);
                    sqlAdaptadorDestinatario.Fill(dsGalritra, "dtsDestinatario");
                }

                string strScriptImpuestos = "SELECT * FROM " + CodigoEmpresa + "impuestos" + Documento + " WHERE FolioDocumento = '" + Registro + "'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorImpuestos = new SqlDataAdapter(strScriptImpuestos, Funcion.ConexionBD());
                    sqlAdaptadorImpuestos.Fill(dsGalritra, "dtsImpuestos");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorImpuestos = new SqlDataAdapter(strScriptImpuestos, Funcion.ConexionBD());
                    sqlAdaptadorImpuestos.Fill(dsGalritra, "dtsImpuestos");
                }

                // Local taxes come from one shared impuestoslocalesemitidos table rather than a
                // per-kind one, still keyed by FolioDocumento.
                string strScriptImpuestosLocales = "SELECT * FROM " + CodigoEmpresa + "impuestoslocalesemitidos WHERE FolioDocumento = '" + Registro + "'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorImpuestosLocales = new SqlDataAdapter(strScriptImpuestosLocales, Funcion.ConexionBD());
                    sqlAdaptadorImpuestosLocales.Fill(dsGalritra, "dtsImpuestosLocales");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorImpuestosLocales = new SqlDataAdapter(strScriptImpuestosLocales, Funcion.ConexionBD());
                    sqlAdaptadorImpuestosLocales.Fill(dsGalritra, "dtsImpuestosLocales");
                }

                // ClaveProdServ is exposed as ClaveSAT, and lines whose Estado is empty or Activo
                // are kept, which differs from the Eliminado exclusion used by the sales branch.
                string strScriptDesglose = "SELECT E.NumeroArticulo AS NoArticulo,V.ClaveProdServ AS ClaveSAT, * FROM " + CodigoEmpresa + "desglose" + Documento + " V LEFT JOIN " + CodigoEmpresa + "articulos A ON A.Codigo = V.CodigoArticulo " +
                    "LEFT JOIN " + CodigoEmpresa + "series" + Documento + " E ON E.CodigoArticulo = V.CodigoArticulo " +
                    "AND E.Estado = 'Activo' AND V.FolioDocumento = E.FolioDocumento AND V.NumeroArticulo = E.NumeroArticulo " +
                    "LEFT JOIN " + CodigoEmpresa + "series S ON S.CodigoArticulo = E.CodigoArticulo " +
                    "AND S.CodigoSerie = E.CodigoSerie   WHERE V.FolioDocumento = '" + Registro + "' AND (V.Estado = '' OR V.Estado = 'Activo')";

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorDesglose = new SqlDataAdapter(strScriptDesglose, Funcion.ConexionBD());
                    sqlAdaptadorDesglose.Fill(dsGalritra, "dtsDesglose");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorDesglose = new SqlDataAdapter(strScriptDesglose, Funcion.ConexionBD());
                    sqlAdaptadorDesglose.Fill(dsGalritra, "dtsDesglose");
                }

                // Se manda imprimir el comprobande del documento (Factura o carta porte)
                string strScriptCFDI = "";
                // Credit notes are stored in cfdiemitidos under FolioCredito, invoices under
                // FolioFactura.
                if (Documento == "CreditoCliente")
                    strScriptCFDI = "SELECT * FROM " + CodigoEmpresa + "cfdiemitidos WHERE FolioCredito='" + Registro + "'";
                else
                    strScriptCFDI = "SELECT * FROM " + CodigoEmpresa + "cfdiemitidos WHERE FolioFactura='" + Registro + "'";

                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorClientes = new SqlDataAdapter(strScriptCFDI, c);
                    sqlAdaptadorClientes.Fill(dsGalritra, "dtsCfdi");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorClientes = new SqlDataAdapter(strScriptCFDI, c);
                    sqlAdaptadorClientes.Fill(dsGalritra, "dtsCfdi");
                }

                // No CFDI record means no stamped document: the method returns at once with this
                // message, before the configuration and catalog steps.
                if (dsGalritra.Tables["dtsCfdi"].Rows.Count == 0)
                {
                    Error = "Folio de documento no encontrado";
                    return dsGalritra;
                }
                DataSet dsDatosCFDI = new DataSet();
                if (dsGalritra.Tables["dtsCfdi"].Rows[0]["CfdiXml"] != System.DBNull.Value)
                {
                    byte[] buffer = (byte[])dsGalritra.Tables["dtsCfdi"].Rows[0]["CfdiXml"];
                    System.IO.MemoryStream reader = new System.IO.MemoryStream(buffer);
                    dsDatosCFDI.Clear();
                    dsDatosCFDI.ReadXml(reader);
                    reader.Dispose();
                    reader.Close();
                    // Each XML table is copied in; a name already present in dsGalritra makes Add
                    // throw, and the empty catch drops that XML table so the existing one is kept.
                    foreach (DataTable Tabla in dsDatosCFDI.Tables)
                    {
                        try
                        {
                            dsGalritra.Tables.Add(Tabla.Copy());
                        }
                        catch
                        { }
                    }

                    // For version 3.2 records the stamp seal and SAT certificate number are copied
                    // from the XML's TimbreFiscalDigital into dtsCfdi. The next try adds empty
                    // Complemento and TimbreFiscalDigital tables; when they already came from the
                    // XML, Add throws a duplicate-name error that is ignored, and because both
                    // adds share one try, an existing Complemento also skips the second add.
                    if (dsGalritra.Tables["dtsCfdi"].Rows[0]["Version"].ToString() == "3.2")
                    {
                        try
                        {
                            dsGalritra.Tables["dtsCfdi"].Rows[0]["SelloSat"] = dsGalritra.Tables["TimbreFiscalDigital"].Rows[0]["SelloSat"];
                            dsGalritra.Tables["dtsCfdi"].Rows[0]["NoCertificadoSAT"] = dsGalritra.Tables["TimbreFiscalDigital"].Rows[0]["NoCertificadoSAT"];
                        }
                        catch { }
                        try
                        {
                            dsGalritra.Tables.Add("Complemento");
                            dsGalritra.Tables.Add("TimbreFiscalDigital");
                        }
                        catch { }
                    }
                    clsImprimirCFDI ClassImprimirCFDI = new clsImprimirCFDI();
                    Image i;

                    GeneraCBBQR(out i, dsGalritra.Tables["Emisor"].Rows[0]["Rfc"].ToString(), dsGalritra.Tables["Receptor"].Rows[0]["Rfc"].ToString(), dsGalritra.Tables["Comprobante"].Rows[0]["Total"].ToString(), dsGalritra.Tables["dtsCfdi"].Rows[0]["UUID"].ToString());
                    dsGalritra.Tables["Comprobante"].Columns.Add("CBBQR", typeof(System.Byte[]));
                    dsGalritra.Tables["Comprobante"].Rows[0]["CBBQR"] = ClassImprimirCFDI.ImageToByte(out Error, i);
                    i.Dispose();
                }
                else
                {
                    // Without stored XML, empty tables with the XML's names are added so each
                    // dataset the layout may bind still gets a source, only without rows.
                    dsGalritra.Tables.Add("Comprobante"); dsGalritra.Tables.Add("Emisor"); dsGalritra.Tables.Add("Receptor"); dsGalritra.Tables.Add("Conceptos"); dsGalritra.Tables.Add("Concepto"); dsGalritra.Tables.Add("Impuestos"); dsGalritra.Tables.Add("Traslados"); dsGalritra.Tables.Add("Traslado"); dsGalritra.Tables.Add("Complemento"); dsGalritra.Tables.Add("TimbreFiscalDigital");
                }
            }
            else if (Documento == "CorteCaja")
            {
                // Cash cuts use CorteCaja and CorteMontos as table names, without the dts prefix
                // of the other branches; CorteMontos rows are matched through FolioCorte.
                string strScriptCorteCaja = "SELECT * FROM " + CodigoEmpresa + "cortecaja WHERE Folio = '" + Registro + "'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorCorteCaja = new SqlDataAdapter(strScriptCorteCaja, c);
                    sqlAdaptadorCorteCaja.Fill(dsGalritra, "CorteCaja");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorCorteCaja = new SqlDataAdapter(strScriptCorteCaja, c);
                    sqlAdaptadorCorteCaja.Fill(dsGalritra, "CorteCaja");
                }

                string strScriptCorteMontos = "SELECT * FROM " + CodigoEmpresa + "CorteMontos WHERE FolioCorte = '" + Registro + "'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorCorteMontos = new SqlDataAdapter(strScriptCorteMontos, c);
                    sqlAdaptadorCorteMontos.Fill(dsGalritra, "CorteMontos");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorCorteMontos = new SqlDataAdapter(strScriptCorteMontos, c);
                    sqlAdaptadorCorteMontos.Fill(dsGalritra, "CorteMontos");
                }
            } else if (Documento == "Nominas")
            {
                // Payroll loads the header, the CFDI record and one table per payroll section;
                // each section query drops rows in the Eliminado state, and an empty section
                // leaves an empty table rather than a missing one.
                string strScriptDocumento = "SELECT * FROM " + CodigoEmpresa + "documentonomina WHERE Folio='" + Registro + "'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    sqlAdaptadorDocumento.Fill(dsGalritra, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorDocumento = new SqlDataAdapter(strScriptDocumento, c);
                    sqlAdaptadorDocumento.Fill(dsGalritra, "dtsDocumento");
                }

                string strScriptCFDI = "SELECT * FROM " + CodigoEmpresa + "cfdiemitidos WHERE FolioNomina='" + Registro + "'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorClientes = new SqlDataAdapter(strScriptCFDI, c);
                    sqlAdaptadorClientes.Fill(dsGalritra, "dtsCfdi");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorClientes = new SqlDataAdapter(strScriptCFDI, c);
                    sqlAdaptadorClientes.Fill(dsGalritra, "dtsCfdi");
                }

                string strScriptDesglose = "SELECT * FROM " + CodigoEmpresa + "nominadesglose WHERE FolioDocumento='" + Registro + "' AND Estado<>'Eliminado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorConcepto = new SqlDataAdapter(strScriptDesglose, c);
                    sqlAdaptadorConcepto.Fill(dsGalritra, "dtsConcepto");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorConcepto = new SqlDataAdapter(strScriptDesglose, c);
                    sqlAdaptadorConcepto.Fill(dsGalritra, "dtsConcepto");
                }

                string strScriptPercepciones = "SELECT * FROM " + CodigoEmpresa + "nominapercepcion WHERE FolioDocumento='" + Registro + "' AND Estado<>'Eliminado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorPercepcion = new SqlDataAdapter(strScriptPercepciones, c);
                    sqlAdaptadorPercepcion.Fill(dsGalritra, "dtsPercepcion");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorPercepcion = new SqlDataAdapter(strScriptPercepciones, c);
                    sqlAdaptadorPercepcion.Fill(dsGalritra, "dtsPercepcion");
                }

                string strScriptDeducciones = "SELECT * FROM " + CodigoEmpresa + "nominadeduccion WHERE FolioDocumento='" + Registro + "' AND Estado<>'Eliminado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorDeduccion = new SqlDataAdapter(strScriptDeducciones, c);
                    sqlAdaptadorDeduccion.Fill(dsGalritra, "dtsDeduccion");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorDeduccion = new SqlDataAdapter(strScriptDeducciones, c);
                    sqlAdaptadorDeduccion.Fill(dsGalritra, "dtsDeduccion");
                }

                string strScriptHorasExtra = "SELECT * FROM " + CodigoEmpresa + "nominaHorasExtra WHERE FolioDocumento='" + Registro + "' AND Estado<>'Eliminado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorHorasExtra = new SqlDataAdapter(strScriptHorasExtra, c);
                    sqlAdaptadorHorasExtra.Fill(dsGalritra, "dtsHorasExtra");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorHorasExtra = new SqlDataAdapter(strScriptHorasExtra, c);
                    sqlAdaptadorHorasExtra.Fill(dsGalritra, "dtsHorasExtra");
                }

                string strScriptIncapacidad = "SELECT * FROM " + CodigoEmpresa + "nominaIncapacidad WHERE FolioDocumento='" + Registro + "' AND Estado<>'Eliminado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorIncapacidad = new SqlDataAdapter(strScriptIncapacidad, c);
                    sqlAdaptadorIncapacidad.Fill(dsGalritra, "dtsIncapacidad");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorIncapacidad = new SqlDataAdapter(strScriptIncapacidad, c);
                    sqlAdaptadorIncapacidad.Fill(dsGalritra, "dtsIncapacidad");
                }

                string strScriptComplemento = "SELECT * FROM " + CodigoEmpresa + "nominaComplemento WHERE FolioDocumento='" + Registro + "' AND Estado<>'Eliminado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorComplemento = new SqlDataAdapter(strScriptComplemento, c);
                    sqlAdaptadorComplemento.Fill(dsGalritra, "dtsComplemento");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorComplemento = new SqlDataAdapter(strScriptComplemento, c);
                    sqlAdaptadorComplemento.Fill(dsGalritra, "dtsComplemento");
                }

                string strScriptAcciones = "SELECT * FROM " + CodigoEmpresa + "nominaaccionestitulos WHERE FolioDocumento='" + Registro + "' AND Estado<>'Eliminado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorAcciones = new SqlDataAdapter(strScriptAcciones, c);
                    sqlAdaptadorAcciones.Fill(dsGalritra, "dtsAcciones");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorAcciones = new SqlDataAdapter(strScriptAcciones, c);
                    sqlAdaptadorAcciones.Fill(dsGalritra, "dtsAcciones");
                }

                string strScriptJubilacion = "SELECT * FROM " + CodigoEmpresa + "nominajubilacionpensionretiro WHERE FolioDocumento='" + Registro + "' AND Estado<>'Eliminado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorJubilacion = new SqlDataAdapter(strScriptJubilacion, c);
                    sqlAdaptadorJubilacion.Fill(dsGalritra, "dtsJubilacion");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorJubilacion = new SqlDataAdapter(strScriptJubilacion, c);
                    sqlAdaptadorJubilacion.Fill(dsGalritra, "dtsJubilacion");
                }

                string strScriptSeparacion = "SELECT * FROM " + CodigoEmpresa + "nominaseparacionindemnizacion WHERE FolioDocumento='" + Registro + "' AND Estado<>'Eliminado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorSeparacion = new SqlDataAdapter(strScriptSeparacion, c);
                    sqlAdaptadorSeparacion.Fill(dsGalritra, "dtsSeparacion");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorSeparacion = new SqlDataAdapter(strScriptSeparacion, c);
                    sqlAdaptadorSeparacion.Fill(dsGalritra, "dtsSeparacion");
                }

                string strScriptOtroPago = "SELECT * FROM " + CodigoEmpresa + "nominaotropago WHERE FolioDocumento='" + Registro + "' AND Estado<>'Eliminado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorOtrosPagos = new SqlDataAdapter(strScriptOtroPago, c);
                    sqlAdaptadorOtrosPagos.Fill(dsGalritra, "dtsOtrosPagos");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorOtrosPagos = new SqlDataAdapter(strScriptOtroPago, c);
                    sqlAdaptadorOtrosPagos.Fill(dsGalritra, "dtsOtrosPagos");
                }

                string strScriptSaldoFavor = "SELECT * FROM " + CodigoEmpresa + "nominacompensacionsaldosafavor WHERE FolioDocumento='" + Registro + "' AND Estado<>'Eliminado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorSaldoFavor = new SqlDataAdapter(strScriptSaldoFavor, c);
                    sqlAdaptadorSaldoFavor.Fill(dsGalritra, "dtsSaldoFavor");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorSaldoFavor = new SqlDataAdapter(strScriptSaldoFavor, c);
                    sqlAdaptadorSaldoFavor.Fill(dsGalritra, "dtsSaldoFavor");
                }

                string strScriptSubContratacion = "SELECT * FROM " + CodigoEmpresa + "nominasubcontratacion WHERE FolioDocumento='" + Registro + "' AND Estado<>'Eliminado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorSubContratacion = new SqlDataAdapter(strScriptSubContratacion, c);
                    sqlAdaptadorSubContratacion.Fill(dsGalritra, "dtsSubContratacion");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorSubContratacion = new SqlDataAdapter(strScriptSubContratacion, c);
                    sqlAdaptadorSubContratacion.Fill(dsGalritra, "dtsSubContratacion");
                }

                // The employee is looked up by the header's ReceptorFacturacion and named
                // dtsReceptor, so the header must have a row.
                string strScriptEmpleados = "SELECT * FROM " + CodigoEmpresa + "nominaempleados WHERE Codigo='" + dsGalritra.Tables["dtsDocumento"].Rows[0]["ReceptorFacturacion"].ToString() + "'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter sqlAdaptadorSubContratacion = new SqlDataAdapter(strScriptEmpleados, c);
                    sqlAdaptadorSubContratacion.Fill(dsGalritra, "dtsReceptor");
                }
                else
                {
                    SqlDataAdapter sqlAdaptadorSubContratacion = new SqlDataAdapter(strScriptEmpleados, c);
                    sqlAdaptadorSubContratacion.Fill(dsGalritra, "dtsReceptor");
                }

                clsImprimirCFDI ClassImprimirCFDI = new clsImprimirCFDI();
                Image i;

                // For payroll the QR takes the emitter Rfc from dtsEmpresa and the total from the
                // header rather than from parsed XML, and CBBQR is added to dtsCfdi; dtsEmpresa,
                // dtsReceptor, dtsDocumento and dtsCfdi each need a first row or this line throws.
                GeneraCBBQR(out i, dsGalritra.Tables["dtsEmpresa"].Rows[0]["Rfc"].ToString(), dsGalritra.Tables["dtsReceptor"].Rows[0]["Rfc"].ToString(), dsGalritra.Tables["dtsDocumento"].Rows[0]["Total"].ToString(), dsGalritra.Tables["dtsCfdi"].Rows[0]["UUID"].ToString());
                dsGalritra.Tables["dtsCfdi"].Columns.Add("CBBQR", typeof(System.Byte[]));
                dsGalritra.Tables["dtsCfdi"].Rows[0]["CBBQR"] = ClassImprimirCFDI.ImageToByte(out Error, i);
                i.Dispose();
            }
            DataTable dtConfiguracion = new DataTable();
            // Print settings for this document kind are configuraciones rows with Descripcion
            // Impresion, Referencia equal to Documento and a Dato containing Impresion. This call
            // overwrites any Error left by the branch above.
            dtConfiguracion = Funcion.RegistroConsultado(out Error, "SELECT Dato,Valor FROM [Tabla]configuraciones WHERE Descripcion='Impresion' AND Referencia='" + Documento + "' AND Dato LIKE'%Impresion%'", CodigoEmpresa);

            // dtsConfigImpresion is a single-row table of eight text columns; a setting with no
            // configuration row stays DBNull, and when a Dato appears twice the later row wins
            // because the loop overwrites the cell.
            DataTable dtConfigImpresion = new DataTable("dtsConfigImpresion");
            dtConfigImpresion.Columns.Add("ImpresionPagare");
            dtConfigImpresion.Columns.Add("ImpresionMostrarEspacioDesglose");
            dtConfigImpresion.Columns.Add("ImpresionTitulo");
            dtConfigImpresion.Columns.Add("ImpresionOpcional1");
            dtConfigImpresion.Columns.Add("ImpresionOpcional2");
            dtConfigImpresion.Columns.Add("ImpresionOpcional3");
            dtConfigImpresion.Columns.Add("ImpresionOpcional4");
            dtConfigImpresion.Columns.Add("ImpresionOpcional5");

            DataRow dr = dtConfigImpresion.NewRow();

            // Only the eight known Dato names are copied; other matches of the LIKE filter, such
            // as a Dato named ImpresionOtro, are read but ignored.
            for (int i = 0; i < dtConfiguracion.Rows.Count; i++)
            {
                if (dtConfiguracion.Rows[i]["Dato"].ToString() == "ImpresionPagare")
                    dr["ImpresionPagare"] = dtConfiguracion.Rows[i]["Valor"].ToString();
                if (dtConfiguracion.Rows[i]["Dato"].ToString() == "ImpresionMostrarEspacioDesglose")
                    dr["ImpresionMostrarEspacioDesglose"] = dtConfiguracion.Rows[i]["Valor"].ToString();
                if (dtConfiguracion.Rows[i]["Dato"].ToString() == "ImpresionTitulo")
                    dr["ImpresionTitulo"] = dtConfiguracion.Rows[i]["Valor"].ToString();
                if (dtConfiguracion.Rows[i]["Dato"].ToString() == "ImpresionOpcional1")
                    dr["ImpresionOpcional1"] = dtConfiguracion.Rows[i]["Valor"].ToString();
                if (dtConfiguracion.Rows[i]["Dato"].ToString() == "ImpresionOpcional2")
                    dr["ImpresionOpcional2"] = dtConfiguracion.Rows[i]["Valor"].ToString();
                if (dtConfiguracion.Rows[i]["Dato"].ToString() == "ImpresionOpcional3")
                    dr["ImpresionOpcional3"] = dtConfiguracion.Rows[i]["Valor"].ToString();
                if (dtConfiguracion.Rows[i]["Dato"].ToString() == "ImpresionOpcional4")
                    dr["ImpresionOpcional4"] = dtConfiguracion.Rows[i]["Valor"].ToString();
                if (dtConfiguracion.Rows[i]["Dato"].ToString() == "ImpresionOpcional5")
                    dr["ImpresionOpcional5"] = dtConfiguracion.Rows[i]["Valor"].ToString();
            }

            dtConfigImpresion.Rows.Add(dr);
            dsGalritra.Tables.Add(dtConfigImpresion);

            // Catalog descriptions are fetched through a separate clsAccesoDatosGeneral that
            // receives this instance's Aplicacion; these queries name CatalogosSAT directly with
            // no company prefix or [Tabla] token. Each variable starts empty and is set only if
            // its lookup line runs without throwing.
            clsAccesoDatosGeneral FuncionGeneral = new clsAccesoDatosGeneral();
            string RegimenFiscal = "", MetodoPago = "", FormaPago = "", UsoCFDI = "", Pais = "", EntidadFederativa = "", Municipio = "", Localidad = "";
            FuncionGeneral.Aplicacion = Aplicacion;

            // Se obtiene la informacion de la direccion de la Empresa
            try
            {
                // Each lookup sits in its own try because the source table or column exists only
                // for some branches: Tables[...] returns null for a missing name and the member
                // access then throws, so a missing source just leaves that description empty.
                RegimenFiscal = FuncionGeneral.DatoTablas(out Error, "SELECT Descripcion FROM CatalogosSAT WHERE NombreCatalogo='c_RegimenFiscal' AND Codigo='" + dsGalritra.Tables["dtsEmpresa"].Rows[0]["RegimenFiscal"].ToString() + "'");
            }
            catch { }
            // Se obtiene la informacion de la direccion del Documento
            try
            {
                // dtsCFDI differs in case from the dtsCfdi created above; the DataSet table
                // indexer matches names without regard to case when only one table fits, so it
                // resolves to that table.
                MetodoPago = FuncionGeneral.DatoTablas(out Error, "SELECT Descripcion FROM CatalogosSAT WHERE NombreCatalogo='c_MetodoPago' AND Codigo='" + dsGalritra.Tables["dtsCFDI"].Rows[0]["MetodoDePago"].ToString() + "'");
            }
            catch { }
            try
            {
                FormaPago = FuncionGeneral.DatoTablas(out Error, "SELECT Descripcion FROM CatalogosSAT WHERE NombreCatalogo='c_FormaPago' AND Codigo='" + dsGalritra.Tables["dtsCFDI"].Rows[0]["FormaDePago"].ToString() + "'");
            }
            catch { }
            try
            {
                UsoCFDI = FuncionGeneral.DatoTablas(out Error, "SELECT Descripcion FROM CatalogosSAT WHERE NombreCatalogo='c_UsoCFDI' AND Codigo='" + dsGalritra.Tables["dtsCFDI"].Rows[0]["UsoCFDI"].ToString() + "'");
            }
            catch { }
            try
            {
                // Address codes come from the dtsDocumento header; the municipality and locality
                // lookups also filter by the state and municipality keys read from the same row.
                Pais = FuncionGeneral.DatoTablas(out Error, "SELECT DescripcionPais FROM CatalogosSAT WHERE NombreCatalogo='c_CodigoPostal' AND ClavePais='" + dsGalritra.Tables["dtsDocumento"].Rows[0]["Pais"].ToString() + "'");
            }
            catch { }
            try
            {
                EntidadFederativa = FuncionGeneral.DatoTablas(out Error, "SELECT DescripcionEstado FROM CatalogosSAT WHERE NombreCatalogo='c_CodigoPostal' AND ClaveEstado='" + dsGalritra.Tables["dtsDocumento"].Rows[0]["EntidadFederativa"].ToString() + "'");
            }
            catch { }
            try
            {
                Municipio = FuncionGeneral.DatoTablas(out Error, "SELECT DescripcionMunicipio FROM CatalogosSAT WHERE NombreCatalogo='c_CodigoPostal' AND ClaveMunicipio='" + dsGalritra.Tables["dtsDocumento"].Rows[0]["Municipio"].ToString() + "' AND ClaveEstado='" + dsGalritra.Tables["dtsDocumento"].Rows[0]["EntidadFederativa"].ToString() + "'");
            }
            catch { }
            try
            {
                Localidad = FuncionGeneral.DatoTablas(out Error, "SELECT DescripcionLocalidad FROM CatalogosSAT WHERE NombreCatalogo='c_CodigoPostal' AND ClaveLocalidad='" + dsGalritra.Tables["dtsDocumento"].Rows[0]["Localidad"].ToString() + "' " +
                    "AND ClaveEstado='" + dsGalritra.Tables["dtsDocumento"].Rows[0]["EntidadFederativa"].ToString() + "' AND ClaveMunicipio='" + dsGalritra.Tables["dtsDocumento"].Rows[0]["Municipio"].ToString() + "'");
            }
            catch { }

            // All lookups finish before any field is rewritten, because the Municipio and
            // Localidad queries read EntidadFederativa and Municipio from the same row; rewriting
            // first would put "code - description" into their WHERE clauses. Error is cleared
            // here, so lookup failures do not surface to the caller.
            Error = "";
            try
            {
                // Each field becomes code, dash, description, e.g. code A1 with description Desc
                // becomes "A1 - Desc". Only the literal "Error" is treated as a failed lookup; an
                // empty description still gets appended, giving "A1 - ".
                if (RegimenFiscal != "Error")
                    dsGalritra.Tables["dtsEmpresa"].Rows[0]["RegimenFiscal"] = dsGalritra.Tables["dtsEmpresa"].Rows[0]["RegimenFiscal"] + " - " + RegimenFiscal;
            }
            catch { }

            try
            {
                // MetodoPago was found from the CFDI record's code but is appended to the header's
                // MetodoDePago here and to dtsCFDI's below; when the header has no such column the
                // exception is swallowed.
                if (MetodoPago != "Error")
                    dsGalritra.Tables["dtsDocumento"].Rows[0]["MetodoDePago"] = dsGalritra.Tables["dtsDocumento"].Rows[0]["MetodoDePago"] + " - " + MetodoPago;
            }
            catch { }
            try
            {
                // The header column is FormaPago while the CFDI record's is FormaDePago; both
                // receive the same description.
                if (FormaPago != "Error")
                    dsGalritra.Tables["dtsDocumento"].Rows[0]["FormaPago"] = dsGalritra.Tables["dtsDocumento"].Rows[0]["FormaPago"] + " - " + FormaPago;
            }
            catch { }
            try
            {
                if (UsoCFDI != "Error")
                    dsGalritra.Tables["dtsDocumento"].Rows[0]["UsoCFDI"] = dsGalritra.Tables["dtsDocumento"].Rows[0]["UsoCFDI"] + " - " + UsoCFDI;
            }
            catch { }
            try
            {
                if (Pais != "Error")
                    dsGalritra.Tables["dtsDocumento"].Rows[0]["Pais"] = dsGalritra.Tables["dtsDocumento"].Rows[0]["Pais"] + " - " + Pais;
            }
            catch { }
            try
            {
                if (EntidadFederativa != "Error")
                    dsGalritra.Tables["dtsDocumento"].Rows[0]["EntidadFederativa"] = dsGalritra.Tables["dtsDocumento"].Rows[0]["EntidadFederativa"] + " - " + EntidadFederativa;
            }
            catch { }
            try
            {
                if (Municipio != "Error")
                    dsGalritra.Tables["dtsDocumento"].Rows[0]["Municipio"] = dsGalritra.Tables["dtsDocumento"].Rows[0]["Municipio"] + " - " + Municipio;
            }
            catch { }
            try
            {
                if (Localidad != "Error")
                    dsGalritra.Tables["dtsDocumento"].Rows[0]["Localidad"] = dsGalritra.Tables["dtsDocumento"].Rows[0]["Localidad"] + " - " + Localidad;
            }
            catch { }





            // The same descriptions are appended to the CFDI record, so layouts that print from
            // dtsCFDI also see the combined text. RegimenFiscal here is the description found from
            // dtsEmpresa's code, appended to the CFDI record's own RegimenFiscal.
            try
            {
                if (MetodoPago != "Error")
                    dsGalritra.Tables["dtsCFDI"].Rows[0]["MetodoDePago"] = dsGalritra.Tables["dtsCFDI"].Rows[0]["MetodoDePago"] + " - " + MetodoPago;
            }
            catch { }
            try
            {
                if (RegimenFiscal != "Error")
                    dsGalritra.Tables["dtsCFDI"].Rows[0]["RegimenFiscal"] = dsGalritra.Tables["dtsCFDI"].Rows[0]["RegimenFiscal"] + " - " + RegimenFiscal;
            }
            catch { }
            try
            {
                if (UsoCFDI != "Error")
                    dsGalritra.Tables["dtsCFDI"].Rows[0]["UsoCFDI"] = dsGalritra.Tables["dtsCFDI"].Rows[0]["UsoCFDI"] + " - " + UsoCFDI;
            }
            catch { }
            try
            {
                if (FormaPago != "Error")
                    dsGalritra.Tables["dtsCFDI"].Rows[0]["FormaDePago"] = dsGalritra.Tables["dtsCFDI"].Rows[0]["FormaDePago"] + " - " + FormaPago;
            }
            catch { }




            // Remitente and destinatario addresses get the same code-plus-description treatment,
            // one table after the other, each doing all four lookups before any of its fields is
            // rewritten. For branches without these tables every inner try fails quietly.
            try
            {
                try
                {
                    Pais = FuncionGeneral.DatoTablas(out Error, "SELECT DescripcionPais FROM CatalogosSAT WHERE NombreCatalogo='c_CodigoPostal' AND ClavePais='" + dsGalritra.Tables["dtsRemitente"].Rows[0]["Pais"].ToString() + "'");
                }
                catch { }
                try
                {
                    EntidadFederativa = FuncionGeneral.DatoTablas(out Error, "SELECT DescripcionEstado FROM CatalogosSAT WHERE NombreCatalogo='c_CodigoPostal' AND ClaveEstado='" + dsGalritra.Tables["dtsRemitente"].Rows[0]["EntidadFederativa"].ToString() + "'");
                }
                catch { }
                try
                {
                    Municipio = FuncionGeneral.DatoTablas(out Error, "SELECT DescripcionMunicipio FROM CatalogosSAT WHERE NombreCatalogo='c_CodigoPostal' AND ClaveMunicipio='" + dsGalritra.Tables["dtsRemitente"].Rows[0]["Municipio"].ToString() + "' AND ClaveEstado='" + dsGalritra.Tables["dtsRemitente"].Rows[0]["EntidadFederativa"].ToString() + "'");
                }
                catch { }
                try
                {
                    Localidad = FuncionGeneral.DatoTablas(out Error, "SELECT DescripcionLocalidad FROM CatalogosSAT WHERE NombreCatalogo='c_CodigoPostal' AND ClaveLocalidad='" + dsGalritra.Tables["dtsRemitente"].Rows[0]["Localidad"].ToString() + "' " +
                        "AND ClaveEstado='" + dsGalritra.Tables["dtsRemitente"].Rows[0]["EntidadFederativa"].ToString() + "' AND ClaveMunicipio='" + dsGalritra.Tables["dtsRemitente"].Rows[0]["Municipio"].ToString() + "'");
                }
                catch { }
                // Reset again so the remitente lookups leave no message behind.
                Error = "";
                try
                {
                    if (Pais != "Error")
                        dsGalritra.Tables["dtsRemitente"].Rows[0]["Pais"] = dsGalritra.Tables["dtsRemitente"].Rows[0]["Pais"] + " - " + Pais;
                }
                catch { }
                try
                {
                    if (EntidadFederativa != "Error")
                        dsGalritra.Tables["dtsRemitente"].Rows[0]["EntidadFederativa"] = dsGalritra.Tables["dtsRemitente"].Rows[0]["EntidadFederativa"] + " - " + EntidadFederativa;
                }
                catch { }
                try
                {
                    if (Municipio != "Error")
                        dsGalritra.Tables["dtsRemitente"].Rows[0]["Municipio"] = dsGalritra.Tables["dtsRemitente"].Rows[0]["Municipio"] + " - " + Municipio;
                }
                catch { }
                try
                {
                    if (Localidad != "Error")
                        dsGalritra.Tables["dtsRemitente"].Rows[0]["Localidad"] = dsGalritra.Tables["dtsRemitente"].Rows[0]["Localidad"] + " - " + Localidad;
                }
                catch { }

                // The same four variables are reused for the destinatario, filled from its own
                // codes.
                try
                {
                    Pais = FuncionGeneral.DatoTablas(out Error, "SELECT DescripcionPais FROM CatalogosSAT WHERE NombreCatalogo='c_CodigoPostal' AND ClavePais='" + dsGalritra.Tables["dtsDestinatario"].Rows[0]["Pais"].ToString() + "'");
                }
                catch { }
                try
                {
                    EntidadFederativa = FuncionGeneral.DatoTablas(out Error, "SELECT DescripcionEstado FROM CatalogosSAT WHERE NombreCatalogo='c_CodigoPostal' AND ClaveEstado='" + dsGalritra.Tables["dtsDestinatario"].Rows[0]["EntidadFederativa"].ToString() + "'");
                }
                catch { }
                try
                {
                    Municipio = FuncionGeneral.DatoTablas(out Error, "SELECT DescripcionMunicipio FROM CatalogosSAT WHERE NombreCatalogo='c_CodigoPostal' AND ClaveMunicipio='" + dsGalritra.Tables["dtsDestinatario"].Rows[0]["Municipio"].ToString() + "' AND ClaveEstado='" + dsGalritra.Tables["dtsDestinatario"].Rows[0]["EntidadFederativa"].ToString() + "'");
                }
                catch { }
                try
                {
                    Localidad = FuncionGeneral.DatoTablas(out Error, "SELECT DescripcionLocalidad FROM CatalogosSAT WHERE NombreCatalogo='c_CodigoPostal' AND ClaveLocalidad='" + dsGalritra.Tables["dtsDestinatario"].Rows[0]["Localidad"].ToString() + "' " +
                        "AND ClaveEstado='" + dsGalritra.Tables["dtsDestinatario"].Rows[0]["EntidadFederativa"].ToString() + "' AND ClaveMunicipio='" + dsGalritra.Tables["dtsDestinatario"].Rows[0]["Municipio"].ToString() + "'");
                }
                catch { }
                Error = "";
                try
                {
                    if (Pais != "Error")
                        dsGalritra.Tables["dtsDestinatario"].Rows[0]["Pais"] = dsGalritra.Tables["dtsDestinatario"].Rows[0]["Pais"] + " - " + Pais;
                }
                catch { }
                try
                {
                    if (EntidadFederativa != "Error")
                        dsGalritra.Tables["dtsDestinatario"].Rows[0]["EntidadFederativa"] = dsGalritra.Tables["dtsDestinatario"].Rows[0]["EntidadFederativa"] + " - " + EntidadFederativa;
                }
                catch { }
                try
                {
                    if (Municipio != "Error")
                        dsGalritra.Tables["dtsDestinatario"].Rows[0]["Municipio"] = dsGalritra.Tables["dtsDestinatario"].Rows[0]["Municipio"] + " - " + Municipio;
                }
                catch { }
                try
                {
                    if (Localidad != "Error")
                        dsGalritra.Tables["dtsDestinatario"].Rows[0]["Localidad"] = dsGalritra.Tables["dtsDestinatario"].Rows[0]["Localidad"] + " - " + Localidad;
                }
                catch { }
            }
            catch { }

            try
            {
                // For version 3.2 comprobantes, an empty remitente or destinatario table gets one
                // placeholder row: Localidad from the header's DescripcionFallo, Calle CONOCIDO
                // and Pais MEX - MEXICO, already in the code-dash-description form the step above
                // produces. This runs after the catalog step, so the placeholder is not passed
                // through it; missing tables or columns end in the empty catch.
                if (dsGalritra.Tables["Comprobante"].Rows[0]["Version"].ToString() == "3.2")
                {
                    System.Data.DataRow drRemit = null;
                    if (dsGalritra.Tables["dtsRemitente"].Rows.Count == 0)
                    {
                        drRemit = dsGalritra.Tables["dtsRemitente"].NewRow();
                        drRemit["Localidad"] = dsGalritra.Tables["dtsDocumento"].Rows[0]["DescripcionFallo"].ToString();
                        drRemit["Calle"] = "CONOCIDO";
                        drRemit["Pais"] = "MEX - MEXICO";
                        dsGalritra.Tables["dtsRemitente"].Rows.Add(drRemit);
                    }
                    if (dsGalritra.Tables["dtsDestinatario"].Rows.Count == 0)
                    {
                        drRemit = dsGalritra.Tables["dtsDestinatario"].NewRow();
                        drRemit["Localidad"] = dsGalritra.Tables["dtsDocumento"].Rows[0]["DescripcionFallo"].ToString();
                        drRemit["Calle"] = "CONOCIDO";
                        drRemit["Pais"] = "MEX - MEXICO";
                        dsGalritra.Tables["dtsDestinatario"].Rows.Add(drRemit);
                    }
                }
            }
            catch (Exception ex)
            { }
            try
            {
                byte[] arrImagen = (byte[])dsGalritra.Tables["dtsEmpresa"].Rows[0]["Logotipo"];
                System.IO.MemoryStream ms = new System.IO.MemoryStream(arrImagen.Length);
                Bitmap bm = new Bitmap(ms);
                using (System.IO.MemoryStream mStream = new System.IO.MemoryStream())
                {
                    Response.Clear();
                    Response.ContentType = "image/png";
                    bm.Save(mStream, System.Drawing.Imaging.ImageFormat.Png);
                    bm = null;
                    mStream.WriteTo(Response.OutputStream);
                    Response.End();
                }
            }
            catch (Exception ex)
            { }

            // Returned to CrearLocalReport or Reporte; on this path Error has already been reset
            // to empty.
            return dsGalritra;
        }

        public void GeneraCBBQR(out Image Imagen, string RFCemisor, string RFCreceptor, string Total, string UUID)
        {
            try
            {
                // The total is written with ten integer digits and six decimals, e.g. "1234.5"
                // becomes 0000001234.500000, giving the tt field a fixed width; both parsing and
                // formatting follow the current culture.
                Total = string.Format("{0:0000000000.000000}", Convert.ToDouble(Total));
                string strCBBQR = "?re=" + RFCemisor + "&rr=" + RFCreceptor + "&tt=" + Total + "&id=" + UUID;

                // Byte mode with UTF-8 text, error correction level M, nine pixels per module and
                // a fixed version 7, so the symbol has the same number of modules for every
                // document.
                QRCodeEncoder Qr = new QRCodeEncoder();
                Qr.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
                Qr.QRCodeScale = 9;
                Qr.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
                Qr.QRCodeVersion = 7;
                Imagen = Qr.Encode(strCBBQR, System.Text.Encoding.UTF8);
            }
            catch
            {
                Imagen = null;
            }
        }

        /// <summary>
        /// Renders a document straight into the current HTTP response as an inline PDF named
        /// Documento.pdf. Each step stops at the first non-empty Error, so nothing is written to
        /// the response when building or rendering fails.
        /// </summary>
        public void MostrarPDF(out string Error, string Registro, string Documento, string TipoImpresion, string CodigoEmpresa)
        {
            Microsoft.Reporting.WebForms.LocalReport Reporte = new Microsoft.Reporting.WebForms.LocalReport();
            Reporte = CrearLocalReport(out Error, Registro, Documento, TipoImpresion, CodigoEmpresa);
            if (Error != "")
                return;

            MemoryStream PdfStream = new MemoryStream();
            PdfStream = CrearPDF(out Error, Reporte);
            if (Error != "")
                return;
            try
            {
                HttpContext HTTPContext = HttpContext.Current;
                // Headers and buffered content are cleared so only the PDF bytes go out.
                // Response.End ends the request by raising ThreadAbortException in classic
                // ASP.NET; that exception also passes through the catch below before the runtime
                // raises it again.
                HTTPContext.Response.Clear();
                HTTPContext.Response.ClearContent();
                HTTPContext.Response.ClearHeaders();
                HTTPContext.Response.ContentType = "Application/pdf";
                HTTPContext.Response.AppendHeader("content-disposition", "inline; filename=Documento.pdf");
                HTTPContext.Response.BinaryWrite(PdfStream.ToArray());
                HTTPContext.Response.Flush();
                HTTPContext.Response.End();
            }
            catch (Exception ex)
            {
                Error = "Crear Pdf: " + ex.Message + ex.InnerException;
            }
        }

        /// <summary>
        /// Sends an already built report to the browser as a download; the attachment disposition
        /// makes the browser save it rather than show it, and an empty NombreDocumento becomes
        /// Documento, giving Documento.pdf. This overload takes a LocalReport, while the other
        /// DescargarPDF builds one and returns a stream.
        /// </summary>
        public void DescargarPDF(out string Error, Microsoft.Reporting.WebForms.LocalReport rptDocumento, string NombreDocumento = "")
        {
            MemoryStream PdfStream = new MemoryStream();
            PdfStream = CrearPDF(out Error, rptDocumento);
            if (Error != "")
                return;
            try
            {
                if (NombreDocumento == "")
                    NombreDocumento = "Documento";
                HttpContext HTTPContext = HttpContext.Current;
                HTTPContext.Response.Clear();
                HTTPContext.Response.ClearContent();
                HTTPContext.Response.ClearHeaders();
                HTTPContext.Response.ContentType = "Application/pdf";
                HTTPContext.Response.AppendHeader("content-disposition", "attachment; filename=" + NombreDocumento + ".pdf");
                HTTPContext.Response.BinaryWrite(PdfStream.ToArray());
                HTTPContext.Response.Flush();
                HTTPContext.Response.End();
            }
            catch (Exception ex)
            {
                Error = "Crear Pdf: " + ex.Message + ex.InnerException;
            }
        }

        /// <summary>
        /// Renders the report with the Word renderer into a new MemoryStream. On failure it returns
        /// null and puts the message, followed by any inner exception text, into Error; a null
        /// InnerException adds nothing to the string.
        /// </summary>
        protected MemoryStream CrearWORD(out string Error, Microsoft.Reporting.WebForms.LocalReport rptDocumento)
        {
            string reportType = "Word";
            string mimeType;
            string fileNameExtension;
            string encoding;
            string[] streams;
            Microsoft.Reporting.WebForms.Warning[] warnings;
            Error = "";
            string deviceInfo =
            "<DeviceInfo>" +
            "  <OutputFormat>PDF</OutputFormat>" +
            "  <HumanReadablePDF>True</HumanReadablePDF>" +
            "</DeviceInfo>";


            try
            {
                MemoryStream memStreamDoc = new MemoryStream();
                byte[] renderedBytes = rptDocumento.Render(
                reportType,
                deviceInfo,
                    out mimeType,
                out encoding,
                out fileNameExtension,
                out streams,
                out warnings);
                memStreamDoc = new MemoryStream(renderedBytes);
                return memStreamDoc;

            }
            catch (Exception ex)
            {
                Error = "Crear docs: " + ex.Message + ex.InnerException;
                return null;
            }
        }

        /// <summary>
        /// Builds a list-style report from the Reportes catalog row for CodigoReporte and renders
        /// it as Excel, Word or PDF. The row's Archivo names the layout passed to
        /// clsReportes.CrearLocalReport with all filter, sort and group arguments, and Categoria
        /// and Nombre form the file name, e.g. Ventas and Diario give "Ventas - Diario.xls". A
        /// TipoArchivo other than the three exact values returns the empty stream with an empty
        /// NombreArchivo.
        /// </summary>
        public MemoryStream DescargarXLS(out string Error, out string NombreArchivo, string CodigoReporte, string IdCondicionFecha, string FechaInicio,
            string FechaFin, string IdCondicion1, string Criterio1, string Valor1, string IdCondicion2, string Criterio2,
            string Valor2, string IdValor, string Valor3, string OrdenarPor, string FormaOrdenar, string AgruparPor,
            string Documento, string TipoArchivo, string CodigoEmpresa, string UsuarioCreacion)
        {
            MemoryStream FICHERO = new MemoryStream();
            LocalReport Reporte = new LocalReport();

            clsReportes Func = new clsReportes();
            clsCatalogos Catalogos = new clsCatalogos();

            Error = "";
            NombreArchivo = "";

            DataRow drowRep = Catalogos.Seleccionar(out Error, CodigoReporte, "Reportes", "Codigo", "*", "", "");

            Reporte = Func.CrearLocalReport(CodigoReporte, IdCondicionFecha, FechaInicio, FechaFin, IdCondicion1, Criterio1, Valor1, IdCondicion2, Criterio2, Valor2, IdValor,
                Valor3, OrdenarPor, FormaOrdenar, AgruparPor, drowRep["Archivo"].ToString(), CodigoEmpresa, UsuarioCreacion);
            // Error at this point still holds the result of Catalogos.Seleccionar, because
            // clsReportes.CrearLocalReport as called here has no Error output.
            if (Error != "")
                return FICHERO;

            if (TipoArchivo == "Excel")
            {
                FICHERO = CrearXLS(out Error, Reporte);
                NombreArchivo = drowRep["Categoria"].ToString() + " - " + drowRep["Nombre"].ToString() + ".xls";
            }
            else if (TipoArchivo == "Word")
            {
                FICHERO = CrearWORD(out Error, Reporte);
                NombreArchivo = drowRep["Categoria"].ToString() + " - " + drowRep["Nombre"].ToString() + ".doc";
            }
            else if (TipoArchivo == "PDF")
            {
                FICHERO = CrearPDF(out Error, Reporte);
                NombreArchivo = drowRep["Categoria"].ToString() + " - " + drowRep["Nombre"].ToString() + ".pdf";
            }
            if (Error != "")
                return FICHERO;

            return FICHERO;
        }

        /// <summary>
        /// Sends a plain-text message to each address in a semicolon-separated list through the
        /// SMTP account chosen by Funcion, on port 587 with SSL. Error starts with the missing-data
        /// message so the early return reports it; inside the loop it is set before each step, so
        /// an exception leaves the name of the failing step followed by the exception message, and
        /// a completed send sets it back to empty.
        /// </summary>
        public void EnviarMensaje(out string Error, string emailPara, string emailAsunto, string emailCuerpo,
                                string CorreoContacto)
        {
            Error = "Faltaron datos por llenar. El correo NO fue enviado.";
            if (emailPara == "" || emailAsunto == "")
                return;

            System.Net.Mail.MailMessage EmailEnviar = new System.Net.Mail.MailMessage();
            System.Net.Mail.SmtpClient ServidorCorreo = new System.Net.Mail.SmtpClient();
            try
            {
                string CorreoEnvia = "";
                // Splitting on ';' yields empty entries for doubled or trailing separators, e.g.
                // "a@x;;b@x;" gives four entries, two of them empty; the check below skips those.
                String[] direccionesPara = emailPara.Split(Convert.ToChar(";"));
                CorreoEnvia = CorreoContacto;
                string servidorSMTP;
                string emailSmtpUsername;
                string emailSmtpPassword;

                for (int i = 0; i < direccionesPara.Length; i++)
                {
                    if (direccionesPara[i] != "" && direccionesPara[i] != null)
                    {
                        // When the recipient equals the contact address and that address contains
                        // hotmail, the From address has the text hotmail turned into hotmaill;
                        // CorreoEnvia keeps that changed value for the rest of the loop.
                        if (direccionesPara[i] == CorreoContacto)
                            if (CorreoContacto.Contains("hotmail"))
                                CorreoEnvia = CorreoEnvia.Replace("hotmail", "hotmaill");
                        Error = "Error al llenar informacion. El correo NO fue enviado.";
                        // The server entry is picked and split into host, user and password on
                        // every pass; the same SmtpClient and MailMessage objects are reused
                        // across passes.
                        string strSMTP = Funcion.SeleccionarServidorCorrero();
                        Funcion.ServidorCorreo2(strSMTP, out servidorSMTP, out emailSmtpUsername, out emailSmtpPassword);
                        Error = "Una direccion de correo electronico esta mal escrita, verifiquela.";
                        String[] direccionesPara2 = emailPara.Split(Convert.ToChar(";"));
                        EmailEnviar.To.Add(direccionesPara[i]);
                        Error = "Error al agregar datos al correo. El correo NO fue enviado.";
                        EmailEnviar.From = new System.Net.Mail.MailAddress(CorreoEnvia, "Selvenix Taller T12", System.Text.Encoding.UTF8);
                        EmailEnviar.Subject = emailAsunto;
                        EmailEnviar.SubjectEncoding = System.Text.Encoding.UTF8;
                        EmailEnviar.Body = emailCuerpo;
                        EmailEnviar.BodyEncoding = System.Text.Encoding.UTF8;
                        EmailEnviar.IsBodyHtml = false;
                        Error = "Error en las propiedades de conexion. El correo NO fue enviado.";
                        ServidorCorreo.Credentials = new System.Net.NetworkCredential(emailSmtpUsername,
                            emailSmtpPassword);
                        ServidorCorreo.Port = 587;
                        ServidorCorreo.Host = servidorSMTP;
                        ServidorCorreo.EnableSsl = true;
                        Error = "Error al enviar el correo. El correo NO fue enviado.";
                        ServidorCorreo.Send(EmailEnviar);
                        Error = "";
                    }
                }
            }
            catch (Exception e)
            {
                Error += " " + e.Message;
            }
        }

        /// <summary>
        /// Renders a document once and emails it as a PDF, plus the stored CFDI XML for
        /// FacturaCliente, CreditoCliente, Nominas and CobroCfdi, to each semicolon-separated
        /// recipient as a separate message. The sender comes from the company or the user record
        /// depending on the CorreoRemitente setting, and the SMTP values passed in are used only
        /// when all five are filled.
        /// </summary>
        public void EnviarDocumento(out string Error, string Registro, string Documento, string TipoImpresion,
                                    string emailPara, string emailAsunto, string NombrePDF, string emailCuerpo, string emailSmtpCorreo,
                                    string emailSmtpHost, string emailSmtpUsername, string emailSmtpPassword,
                                    string emailSmtpPuerto, string emailSmtpSsl, string CodigoEmpresa, string UsuarioCreacion,
                                    string IdUsuario, string RazonSocial)
        {
            if (emailPara == "" || emailAsunto == "" || NombrePDF == "")
            {
                Error = "Faltaron datos por llenar. El correo NO fue enviado.";
                return;
            }
            LocalReport Reporte = new LocalReport();
            Reporte = CrearLocalReport(out Error, Registro, Documento, TipoImpresion, CodigoEmpresa);
            if (Error != "")
                return;

            System.Net.Mail.MailMessage EmailEnviar = new System.Net.Mail.MailMessage();
            System.Net.Mail.SmtpClient ServidorCorreo = new System.Net.Mail.SmtpClient();
            MemoryStream PdfStream = new MemoryStream();
            MemoryStream Xml_Stream = new MemoryStream();

            DataTable dtEnviar = new DataTable();

            // An empty or null setting falls back to Empresa, so only an explicit other value
            // switches the sender to the user's own address, found by user name and Id.
            string OrigenCorreo = Funcion.DatoConfiguracion("CorreoRemitente", "", "", "");
            if (OrigenCorreo == "" || OrigenCorreo == null)
                OrigenCorreo = "Empresa";
            string CorreoEnvia = "";
            if (OrigenCorreo == "Empresa")
                CorreoEnvia = Funcion.DatoTablas("SELECT Correo FROM empresas WHERE Codigo='" + CodigoEmpresa + "'", CodigoEmpresa);
            else
                CorreoEnvia = Funcion.DatoTablas("SELECT Correo FROM usuarios WHERE Usuario='" + UsuarioCreacion + "' AND Id = '" + IdUsuario + "'", CodigoEmpresa);

            // The server entry is chosen once, before the loop, and reused for every pass that
            // needs the fallback settings.
            string strSMTP = Funcion.SeleccionarServidorCorrero();
            try
            {
                string CorreoRemitente = "";
                String[] direccionesPara = emailPara.Split(Convert.ToChar(";"));
                CorreoRemitente = CorreoEnvia;

                for (int i = 0; i < direccionesPara.Length; i++)
                {
                    if (direccionesPara[i] != "" && direccionesPara[i] != null)
                    {
                        // A new PDF stream is rendered on every pass instead of reusing the one
                        // attached to the previous message; a render failure returns at once with
                        // its Error.
                        PdfStream = CrearPDF(out Error, Reporte);
                        if (Error != "")
                            return;

                        if (Documento == "FacturaCliente" || Documento == "CreditoCliente" || Documento == "Nominas" || Documento == "CobroCfdi")
                        {
                            // The XML's Error is discarded, so a document without stored XML still
                            // gets mailed: CrearXml then returns null and the XML attachment below
                            // fails inside its own try.
                            Xml_Stream = CrearXml(out Error, Registro, Documento, "Cfdi", CodigoEmpresa);
                            Error = "";
                        }
                        if (direccionesPara[i] == CorreoEnvia)
                            if (CorreoEnvia.Contains("hotmail"))
                                CorreoRemitente = CorreoRemitente.Replace("hotmail", "hotmaill");
                        Error = "Error al llenar informacion. El correo NO fue enviado.";
                        // If any of host, sender, user, password or port is empty, host, user,
                        // password, port 587 and SSL on all come from the selected server entry
                        // together, rather than mixing supplied and fallback values.
                        if (emailSmtpHost == "" || emailSmtpCorreo == "" || emailSmtpUsername == "" || emailSmtpPassword == "" || emailSmtpPuerto == "")
                        {
                            Funcion.ServidorCorreo2(strSMTP, out emailSmtpHost, out emailSmtpUsername, out emailSmtpPassword);
                            emailSmtpPuerto = "587";
                            emailSmtpSsl = "true";
                        }
                        // The footer names CorreoEnvia, which may list several addresses; after
                        // this line only the first of them is kept, e.g. "a@x;b@x" becomes "a@x".
                        emailCuerpo += "\r\n\r\n Cualquier aclaración o comentario, a la direccion de correo: " + CorreoEnvia + "\r\n\r\n Se anexan archivo PDF con la información del documento. \r\n\r\n";
                        String[] varCorreo = CorreoEnvia.Split(Convert.ToChar(";"));
                        CorreoEnvia = varCorreo[0];
                        Error = "Una direccion de correo electronico esta mal escrita, verifiquela.";
                        String[] direccionesPara2 = emailPara.Split(Convert.ToChar(";"));
                        EmailEnviar.To.Add(direccionesPara[i]);
                        Error = "Error al agregar datos al correo. El correo NO fue enviado.";
                        EmailEnviar.From = new System.Net.Mail.MailAddress(CorreoRemitente, RazonSocial, System.Text.Encoding.UTF8);
                        EmailEnviar.Subject = emailAsunto;
                        EmailEnviar.SubjectEncoding = System.Text.Encoding.UTF8;
                        EmailEnviar.Body = emailCuerpo;
                        EmailEnviar.BodyEncoding = System.Text.Encoding.UTF8;
                        EmailEnviar.IsBodyHtml = false;
                        Error = "Error al agregar archivo adjunto. El correo NO fue enviado.";
                        // NombrePDF is trimmed and used as the attachment name; the XML attachment
                        // uses the same name with every "pdf" replaced by "xml", e.g. Factura.pdf
                        // becomes Factura.xml.
                        System.Net.Mail.Attachment AdjuntarArchivo = new System.Net.Mail.Attachment(PdfStream, NombrePDF.Trim());
                        EmailEnviar.Attachments.Add(AdjuntarArchivo);
                        if (Documento == "FacturaCliente" || Documento == "CreditoCliente" || Documento == "Nominas" || Documento == "CobroCfdi")
                        {
                            try
                            {
                                Error = "Error al agregar archivo adjunto. El correo NO fue enviado.";
                                // Attachment throws on a null stream, and the empty catch turns
                                // that into a message sent with the PDF only.
                                System.Net.Mail.Attachment AdjuntarXml = new System.Net.Mail.Attachment(Xml_Stream, NombrePDF.Trim().Replace("pdf", "xml"));
                                EmailEnviar.Attachments.Add(AdjuntarXml);
                            }
                            catch (Exception ex)
                            { }
                        }
                        
                        Error = "Error en las propiedades de conexion. El correo NO fue enviado.";
                        ServidorCorreo.Credentials = new System.Net.NetworkCredential(emailSmtpUsername,
                            emailSmtpPassword);
                        // Convert.ToInt16 accepts ports up to 32767; a larger or non-numeric value
                        // throws, and the catch appends that message to the connection-properties
                        // Error. emailSmtpSsl must parse as a Boolean such as true or false.
                        ServidorCorreo.Port = Convert.ToInt16(emailSmtpPuerto);
                        ServidorCorreo.Host = emailSmtpHost;
                        ServidorCorreo.EnableSsl = Convert.ToBoolean(emailSmtpSsl);
                        Error = "Error al enviar el correo. El correo NO fue enviado.";
                        ServidorCorreo.Send(EmailEnviar);
                        Error = "";
                        // Attachments and recipients are cleared after each send so the next pass
                        // sends one message to one address with its own attachments.
                        EmailEnviar.Attachments.Clear();
                        EmailEnviar.To.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                Error += " " + e.Message;
            }
        }

        /// <summary>
        /// Renders the report to PDF bytes with the default device settings and wraps them in a new
        /// MemoryStream positioned at the start. Returns null with the message in Error on failure,
        /// for instance when CrearLocalReport returned a report without a path.
        /// </summary>
        public MemoryStream CrearPDF(out string Error, Microsoft.Reporting.WebForms.LocalReport rptDocumento)
        {
            string reportType = "PDF";
            string encoding;
            string fileNameExtension;
            Error = "";
            Microsoft.Reporting.WebForms.Warning[] warnings;

            try
            {
                string mimeType;
                string[] streams;
                MemoryStream memStreamDoc = new MemoryStream();
                byte[] renderedBytes = rptDocumento.Render(reportType,
                    "", //No necesitamos modificar los margenes
                    out mimeType,
                    out encoding,
                    out fileNameExtension,
                    out streams,
                    out warnings);
                memStreamDoc = new MemoryStream(renderedBytes);
                return memStreamDoc;
            }
            catch (Exception ex)
            {
                Error = "Crear Pdf: " + ex.Message + ex.InnerException;
                return null;
            }
        }

        /// <summary>
        /// Returns the stored CFDI or acuse XML of a document as a stream over the bytes read by
        /// clsDocumentos.SeleccionarDocumento. TipoXml must be Cfdi or Acuse; any other value gives
        /// an empty stream. A missing row or a DBNull cell makes the cast throw, and the catch
        /// returns null with its own message, replacing whatever SeleccionarDocumento put in Error.
        /// </summary>
        public MemoryStream CrearXml(out string Error, string Registro, string NombreDocumento, string TipoXml, string CodigoEmpresa)
        {
            try
            {
                clsDocumentos Func = new clsDocumentos();
                DataRow drDocumento;
                Func.SeleccionarDocumento(out Error, Registro, NombreDocumento, out drDocumento, CodigoEmpresa);
                MemoryStream XmlStream = new MemoryStream();
                if (TipoXml == "Cfdi")
                    XmlStream = new MemoryStream((System.Byte[])drDocumento["CfdiXml"]);
                else if (TipoXml == "Acuse")
                    XmlStream = new MemoryStream((System.Byte[])drDocumento["AcuseXml"]);
                return XmlStream;
            }
            catch
            {
                Error = "No se pudo crear el XML. (Correo NO enviado)";
                return null;
            }
        }

        /// <summary>
        /// Same as CrearPDF with the Excel renderer; failure returns null and an Error starting
        /// with Crear xls.
        /// </summary>
        public MemoryStream CrearXLS(out string Error, Microsoft.Reporting.WebForms.LocalReport rptDocumento)
        {
            string reportType = "Excel";
            string encoding;
            string fileNameExtension;
            Microsoft.Reporting.WebForms.Warning[] warnings;
            Error = "";
            try
            {
                string mimeType;
                string[] streams;
                MemoryStream memStreamDoc = new MemoryStream();
                byte[] renderedBytes = rptDocumento.Render(reportType,
                    "", //No necesitamos modificar los margenes
                    out mimeType,
                    out encoding,
                    out fileNameExtension,
                    out streams,
                    out warnings);
                memStreamDoc = new MemoryStream(renderedBytes);
                return memStreamDoc;
            }
            catch (Exception ex)
            {
                Error = "Crear xls: " + ex.Message + ex.InnerException;
                return null;
            }
        }

        /// <summary>
        /// Builds the report and renders it in the format named by Tipo, which must be exactly PDF,
        /// WORD or EXCEL; anything else returns the empty stream created at the start. Rendering
        /// runs even when CrearLocalReport reported an error, and the renderer's own Error then
        /// replaces that message.
        /// </summary>
        public MemoryStream DescargarPDF(out string Error, string Registro, string Documento, string TipoImpresion, string Tipo, string CodigoEmpresa)
        {
            clsAccesoDatos Funcion = new clsAccesoDatos();
            MemoryStream Stream = new MemoryStream();
            LocalReport Reporte = new LocalReport();

            Error = "";
            Reporte = CrearLocalReport(out Error, Registro, Documento, TipoImpresion, CodigoEmpresa);
            if (Tipo == "PDF")
                Stream = CrearPDF(out Error, Reporte);

            if (Tipo == "WORD")
                Stream = CrearWORD(out Error, Reporte);

            if (Tipo == "EXCEL")
                Stream = CrearXLS(out Error, Reporte);
            return Stream;
        }

        /// <summary>
        /// Bundles a PDF and the stored CFDI XML for several folios into one zip. Registro holds
        /// folios separated by commas, e.g. "A1,A2" gives PDF_Factura_A1.pdf, XML_Factura_A1.xml,
        /// PDF_Factura_A2.pdf and XML_Factura_A2.xml; entries are not trimmed, so a space after a
        /// comma becomes part of the folio. Error is overwritten by every call, so on return it
        /// reflects only the last XML lookup.
        /// </summary>
        public MemoryStream DescargarZip(out string Error, string Registro, string Documento, string TipoImpresion, string CodigoEmpresa)
        {
            clsAccesoDatos Funcion = new clsAccesoDatos();
            MemoryStream Stream = new MemoryStream();
            MemoryStream Stream2 = new MemoryStream();
            MemoryStream salidaZip = new MemoryStream();
            LocalReport Reporte = new LocalReport();
            Error = "";

            string[] Registros = Registro.Split(',');
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                for (int i = 0; i < Registros.Length; i++)
                {
                    Reporte = CrearLocalReport(out Error, Registros[i], Documento, TipoImpresion, CodigoEmpresa);
                    Stream = CrearPDF(out Error, Reporte);
                    zip.AddEntry("PDF_Factura_" + Registros[i] + ".pdf", Stream);

                    Stream2 = CrearXml(out Error, Registros[i], Documento, "Cfdi", CodigoEmpresa);
                    zip.AddEntry("XML_Factura_" + Registros[i] + ".xml", Stream2);
                }
                // The entries' streams are read while the archive is saved, so saving has to
                // happen inside the using block while they are still open.
                zip.Save(salidaZip);
            }
            return salidaZip;
        }

        /// <summary>
        /// Zips pre-stored files listed in TablaArchivos: each row needs non-null ArchivoPDF and
        /// ArchivoXML bytes and contributes two entries named by NombrePDF and NombreXML, while
        /// rows missing either file are skipped. A null TablaArchivos, the default, throws inside
        /// the try and ends as Error.
        /// </summary>
        public void DescargaArchivo(out string Error, string Folios, string Documento, string FormatoImpresion, string NombreZIP, DataTable TablaArchivos = null, string CodigoEmpresa = "")
        {
            MemoryStream PDF = new MemoryStream();
            PDF = DescargarPDF(out Error, Folios, Documento, FormatoImpresion, "PDF", CodigoEmpresa);  // crea el stream del pdf
            Error = "";
            try
            {
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                {
                    for (int i = 0; i < TablaArchivos.Rows.Count; i++)
                    {
                        if(TablaArchivos.Rows[i]["ArchivoPDF"] != DBNull.Value && TablaArchivos.Rows[i]["ArchivoXML"] != DBNull.Value)
                        {
                            System.IO.MemoryStream strmDocUni = new MemoryStream();
                            strmDocUni = new MemoryStream((System.Byte[])TablaArchivos.Rows[i]["ArchivoPDF"]);
                            System.IO.MemoryStream strmDocUni2 = new MemoryStream();
                            strmDocUni2 = new MemoryStream((System.Byte[])TablaArchivos.Rows[i]["ArchivoXML"]);
                            zip.AddEntry(TablaArchivos.Rows[i]["NombrePDF"].ToString(), strmDocUni);
                            zip.AddEntry(TablaArchivos.Rows[i]["NombreXML"].ToString(), strmDocUni2);
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }
        }

        /// <summary>
        /// These values are copied from the PelviVan.App session when the instance is created;
        /// later session changes do not reach an existing instance.
        /// </summary>
        public string Codigo = PelviVan.App.SessionCodigo;
        public string Sucursal = PelviVan.App.SessionSucursal;
        public string Usuario = PelviVan.App.SessionCurrentUser;
        public string NombreBD = PelviVan.App.SessionNombreBD;
        /// <summary>
        /// Aplicacion selects the WPF logo-file step in DatosReporte and is handed to
        /// clsAccesoDatosGeneral for the catalog lookups.
        /// </summary>
        public string Aplicacion = PelviVan.App.SessionAplicacion;
        /// <summary>
        /// DireccionBD and Codigo form the folder and the file-name prefix of the WPF logo file.
        /// </summary>
        public string DireccionBD = PelviVan.App.SessionDireccionBD;
        /// <summary>
        /// The data-access helper behind the connection string, configuration values, single-value
        /// queries, amounts in words and mail server selection used across this class.
        /// </summary>
        private clsAccesoDatos Funcion = new clsAccesoDatos();

        public clsImprimir()
        {

        }

    }
}
