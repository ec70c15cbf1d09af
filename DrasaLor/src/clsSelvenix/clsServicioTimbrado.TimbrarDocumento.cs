/*
 * Builds a CFDI 3.3 XML invoice for one stored document of one company, seals it, and sends it for
 * stamping. The stored document is named by folio, table suffix and company code. All the rows it
 * needs are first loaded into one DataSet under fixed table names, chosen by document kind and by
 * the complement type in the Cfdi row. The certificate and the seal are then derived from the
 * issuer row, and the XML tree is built node by node from those tables. The serialized bytes go to
 * Timbrado, and on success ActualizarDocumento receives the stamped stream.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.Reporting.WebForms;
using System.Web.Services;
using System.Data;
using System.Drawing;
using System.Xml;
using Image = System.Drawing.Image;
using Rectangle = System.Drawing.Rectangle;
using Ionic.Zip;

namespace DrasaLor.clsSelvenix
{
    public partial class clsServicioTimbrado : System.Web.UI.Page
    {
        /// <summary>
        /// Error is the only way most failures are reported. The method returns as soon as a step
        /// leaves it non-empty. Missing rows read through Rows[0], or values that fail to convert
        /// outside the complement block, throw instead and are not turned into Error. TipoTimbrado
        /// is only passed through to Timbrado and ActualizarDocumento.
        /// </summary>
        public void TimbrarDocumento(out string Error, string FolioDocumento, string NombreDocumento, string TipoTimbrado, string CodigoEmpresa)
        {
            // NoCertificado and SelloCert come from Sello, ClaveCertificado from
            // CrearCertificados, and selloDig from SelloDig. These values end up as the
            // NoCertificado, Certificado and Sello attributes of the root node.
            string NoCertificado, ClaveCertificado, selloDig, SelloCert;
            // buffer and buffer1 are filled by CrearCertificados from the issuer row and then
            // handed to Sello; buffer1 is also handed to SelloDig. buffer2 is assigned only once,
            // near the end, with the serialized XML.
            byte[] buffer = null;
            byte[] buffer1 = null;
            byte[] buffer2;

            // uso names the cfdiemitidos column that links a CFDI row to this folio. It stays
            // FolioFactura unless the document is a credit note, in which case it becomes
            // FolioCredito.
            string uso = "FolioFactura";
            SqlDataAdapter AdaptadorCFDI = new SqlDataAdapter();
            SqlDataAdapter AdaptadorRelCFDI = new SqlDataAdapter();
            SqlDataAdapter AdaptadorConceptos = new SqlDataAdapter();
            // Every adapter fills a named table in dsT, and all later code reads them by these
            // names: Documento, Cfdi, CfdiRelacionados, Emisor, Receptor, the tax tables, and the
            // complement tables.
            DataSet dsT = new DataSet();
            // Table names are assembled from the company code, a fixed word and the document name.
            // For example, CodigoEmpresa "E1" with NombreDocumento "FacturaCliente" reads
            // E1documentoFacturaCliente. Only the folio value is passed as a parameter.
            SqlDataAdapter AdaptadorFactura = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "documento" + NombreDocumento + " WHERE Folio=@Folio", ConexionBD());
            AdaptadorFactura.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            // The comparison is exact, so only these two spellings select the cobro tables. Any
            // other casing falls through to the cfdiemitidos branch.
            if (NombreDocumento == "cobrocfdi" || NombreDocumento == "CobroCfdi")
            {
                AdaptadorCFDI = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "cfdiemitidoscobros WHERE FolioFactura=@Folio", ConexionBD());
                // Same rows as AdaptadorCFDI, restricted to a non-empty UUIDRelacionado. Only the
                // row count and the first row's value are used later, when the CfdiRelacionados
                // node is built.
                AdaptadorRelCFDI = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "cfdiemitidoscobros WHERE FolioFactura=@Folio AND UUIDRelacionado !=  ''", ConexionBD());
            }
            else
            {
                if (NombreDocumento == "CreditoCliente" || NombreDocumento == "creditocliente")
                    uso = "FolioCredito";

                // For a credit note the cfdiemitidos row is matched on FolioCredito, and for every
                // other document on FolioFactura.
                AdaptadorCFDI = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "cfdiemitidos WHERE " + uso + "=@Folio", ConexionBD());
                AdaptadorRelCFDI = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "cfdiemitidos WHERE " + uso + "=@Folio AND UUIDRelacionado !=  ''", ConexionBD());
            }
            AdaptadorCFDI.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            AdaptadorRelCFDI.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);

            SqlDataAdapter AdaptadorEmpresa = new SqlDataAdapter("SELECT * FROM empresas WHERE Codigo = @Codigo", ConexionBD());
            AdaptadorEmpresa.SelectCommand.Parameters.AddWithValue("@Codigo", CodigoEmpresa);
            // The INNER JOIN to clientes means a document whose receiver code has no client row
            // yields no Receptor row, and the Rows[0] reads further down then throw. The LEFT JOIN
            // to clientesdireccion keeps the row when no address matches the billing branch,
            // leaving those columns null.
            SqlDataAdapter AdaptadorCliente = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "documento" + NombreDocumento + " F INNER JOIN  " + CodigoEmpresa + "clientes C ON F.ReceptorFacturacion = C.Codigo LEFT JOIN " + CodigoEmpresa + "clientesdireccion D ON D.CodigoCliente = C.Codigo AND F.SucursalFacturacion = D.Sucursal WHERE Folio = @Folio", ConexionBD());
            AdaptadorCliente.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            SqlDataAdapter AdaptadorRetenciones = null;
            SqlDataAdapter AdaptadorRetenciones2 = null;
            SqlDataAdapter AdaptadorTraslados = null;
            // Cobro documents never get the Retenciones, ImpRet or Traslados tables. The
            // document-level tax block reads them whenever the complement type is not pagos, so a
            // cobro document is expected to carry the Pagos complement.
            if (NombreDocumento != "cobrocfdi" && NombreDocumento != "CobroCfdi")
            {
                // Amounts are rounded per row before summing, one row per SAT tax code. For
                // example, two retained rows of 10.004 and 5.006 under the same code give 10.00 +
                // 5.01 = 15.01.
                AdaptadorRetenciones = new SqlDataAdapter("SELECT SUM(ROUND(id.Importe,2)) AS Importe, i.CodigoSAT AS Impuesto FROM " + CodigoEmpresa + "Impuestos" + NombreDocumento + " id INNER JOIN " + CodigoEmpresa + "impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento=@Folio AND i.TipoImpuesto='Retenido' GROUP BY i.CodigoSAT", ConexionBD());
                // This uses the same join, filter and grouping as AdaptadorRetenciones but without
                // the sum, so ImpRet always has the same row count as Retenciones. That count is
                // the guard for the document-level Retenciones node.
                AdaptadorRetenciones2 = new SqlDataAdapter("SELECT i.CodigoSAT FROM " + CodigoEmpresa + "Impuestos" + NombreDocumento + " id INNER JOIN " + CodigoEmpresa + "impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento=@Folio AND i.TipoImpuesto='Retenido' GROUP BY i.CodigoSAT", ConexionBD());
                // Exempt transfers are excluded here, so the document-level Traslados lists only
                // taxed groups. Rows that share code, factor type and rate collapse into one, with
                // their rounded amounts added together.
                AdaptadorTraslados = new SqlDataAdapter("SELECT SUM(ROUND(id.Importe,2)) AS Importe, i.CodigoSAT AS Impuesto, i.TipoAplicacion AS TipoFactor, i.Monto AS TasaOCuota FROM " + CodigoEmpresa + "Impuestos" + NombreDocumento + " id INNER JOIN " + CodigoEmpresa + "impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento=@Folio AND i.TipoImpuesto='Trasladado' AND i.TipoAplicacion<>'Exento' GROUP BY i.CodigoSAT,i.TipoAplicacion,i.Monto", ConexionBD());
                AdaptadorRetenciones.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
                AdaptadorRetenciones2.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
                AdaptadorTraslados.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            }


            // Each adapter was given its own ConexionBD() connection. Fill opens a closed
            // connection and closes it again, so the order of these calls matters only for
            // readability. All tables must exist before the Cfdi row is inspected.
            AdaptadorFactura.Fill(dsT, "Documento");
            AdaptadorCFDI.Fill(dsT, "Cfdi");
            AdaptadorRelCFDI.Fill(dsT, "CfdiRelacionados");
            AdaptadorEmpresa.Fill(dsT, "Emisor");
            AdaptadorCliente.Fill(dsT, "Receptor");
            if (NombreDocumento != "cobrocfdi" && NombreDocumento != "CobroCfdi")
            {
                AdaptadorRetenciones.Fill(dsT, "Retenciones");
                AdaptadorRetenciones2.Fill(dsT, "ImpRet");
                AdaptadorTraslados.Fill(dsT, "Traslados");
            }


            // The complement type comes from the first Cfdi row. If no cfdiemitidos row matched
            // the folio, Rows[0] throws here before any error message is set.
            string TipoComprobante = dsT.Tables["Cfdi"].Rows[0]["Complemento"].ToString();
            // Only "Pagos" is folded to lowercase. Other complement values keep their stored
            // spelling, which is why later tests name two spellings.
            if (TipoComprobante == "Pagos") TipoComprobante = "pagos";

            if (TipoComprobante == "pagos")
            {
                // Payment documents take their concepts from the breakdown alone. CodigoBarras and
                // Descripcion are returned as empty literals, and no Id column is selected.
                AdaptadorConceptos = new SqlDataAdapter("SELECT d.ClaveProdServ,'' AS CodigoBarras,d.Cantidad,d.ClaveUnidad,d.UnidadMedida,'' AS Descripcion,d.DescripcionComplementaria,d.ValorUnitario,d.Importe,d.SubImporte,D.Descuentos, D.NumeroArticulo, D.CodigoArticulo FROM " + CodigoEmpresa + "desglose" + NombreDocumento + " d WHERE d.FolioDocumento=@Folio AND d.Estado='Activo'", ConexionBD());
            }
            else
            {
                // The INNER JOIN to articulos drops breakdown lines whose article code has no
                // article row. Inactive lines are always skipped. The Id column selected here is
                // what the Educacion lookup uses inside the concept loop.
                AdaptadorConceptos = new SqlDataAdapter("SELECT d.Id,d.ClaveProdServ,a.CodigoBarras,d.Cantidad,d.ClaveUnidad,d.UnidadMedida,a.Descripcion,d.DescripcionComplementaria,d.ValorUnitario,d.Importe,d.SubImporte,D.Descuentos, D.NumeroArticulo, D.CodigoArticulo  FROM " + CodigoEmpresa + "desglose" + NombreDocumento + " d INNER JOIN " + CodigoEmpresa + "articulos a ON d.CodigoArticulo=a.Codigo WHERE d.FolioDocumento=@Folio AND d.Estado='Activo'", ConexionBD());
            }
            AdaptadorConceptos.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            AdaptadorConceptos.Fill(dsT, "Conceptos");

            // A document with no active, matched lines stops here, before any certificate or seal
            // work is done.
            if (dsT.Tables["Conceptos"].Rows.Count == 0)
            {
                Error = "Este documento no tiene articulos";
                return;
            }

            if (TipoComprobante == "pagos" || TipoComprobante == "Pagos")
            {
                // The payment attributes are read from the first Pagos row only. A payment folio
                // with no cobroscfdi rows therefore throws when the bank codes are read.
                SqlDataAdapter AdaptadorPagos = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "cobroscfdi F INNER JOIN " + CodigoEmpresa + "cobros C ON F.FolioCobro = C.Folio WHERE FolioCobrocfdi = @Folio", ConexionBD());
                // Each row becomes one DoctoRelacionado. The rows follow cobro to sale, then to
                // invoice, then to the invoice's emitted CFDI. Because the last two links are LEFT
                // JOINs, a sale without an invoice or without an emitted CFDI still appears, with
                // empty identifiers, series and currency.
                SqlDataAdapter AdaptadorRelacionado = new SqlDataAdapter("SELECT IdDocumento, O.Serie, O.Folio, I.CodigoMoneda, I.TipoCambio, O.MetodoDePago, NumParcialidad, ImpSaldoAnt, ImpPagado, ImpSaldoInsoluto  FROM " + CodigoEmpresa + "cobroscfdi F INNER JOIN " + CodigoEmpresa + "cobros C ON C.FOLIO = F.FolioCobro " +
                    " INNER JOIN " + CodigoEmpresa + "documentoventa V ON V.Folio = c.FolioVentaCompra " +
                    " LEFT JOIN " + CodigoEmpresa + "documentofacturacliente I ON I.Folio = V.FolioFactura " +
                    " LEFT JOIN " + CodigoEmpresa + "cfdiemitidos O ON O.FolioFactura = I.Folio " +
                    " WHERE FolioCobrocfdi = @Folio", ConexionBD());
                AdaptadorPagos.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
                AdaptadorRelacionado.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
                AdaptadorPagos.Fill(dsT, "Pagos");
                AdaptadorRelacionado.Fill(dsT, "DoctoRelacionado");
                // Both lookups run the same Bancos query with different codes. Either may return
                // no rows, and the Pago node tests both counts before reading them.
                SqlDataAdapter AdaptadorOrdenante = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "Bancos WHERE Codigo = @Codigo", ConexionBD());
                SqlDataAdapter AdaptadorBeneficiario = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "Bancos WHERE Codigo = @Codigo", ConexionBD());
                AdaptadorOrdenante.SelectCommand.Parameters.AddWithValue("@Codigo", dsT.Tables["Pagos"].Rows[0]["CodigoBancoOrdenante"].ToString());
                AdaptadorBeneficiario.SelectCommand.Parameters.AddWithValue("@Codigo", dsT.Tables["Pagos"].Rows[0]["CodigoBancoBeneficiario"].ToString());
                AdaptadorOrdenante.Fill(dsT, "Ordenante");
                AdaptadorBeneficiario.Fill(dsT, "Beneficiario");
            }

            if (TipoComprobante == "donatarias" || TipoComprobante == "Donatarias")
            {
                SqlDataAdapter AdaptadorDonatarias = new SqlDataAdapter("SELECT FolioFactura,NoAutorizacion,FechaAutorizacion,Leyenda FROM " + CodigoEmpresa + "cfdiemitidos WHERE FolioFactura= @Folio", ConexionBD());
                AdaptadorDonatarias.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
                AdaptadorDonatarias.Fill(dsT, "Donatarias");
            }

            // Only rows with a positive total go into the local retention and transfer lists. The
            // full table supplies the two totals on the ImpuestosLocales node.
            if (TipoComprobante == "impuestoslocales" || TipoComprobante == "ImpuestoLocal")
            {
                SqlDataAdapter AdaptadorImpuestoLocal = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "impuestoslocalesemitidos WHERE FolioDocumento=@Folio", ConexionBD());
                SqlDataAdapter AdaptadorRetLocales = new SqlDataAdapter("SELECT RetencionLocal,RetencionLocalTotal,NomImpLocal  FROM " + CodigoEmpresa + "impuestoslocalesemitidos WHERE FolioDocumento=@Folio AND RetencionLocalTotal>0", ConexionBD());
                SqlDataAdapter AdaptadorTrasLocales = new SqlDataAdapter("SELECT TrasladoLocal,TrasladoLocalTotal,NomImpLocal  FROM " + CodigoEmpresa + "impuestoslocalesemitidos WHERE FolioDocumento=@Folio AND TrasladoLocalTotal>0", ConexionBD());
                AdaptadorImpuestoLocal.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
                AdaptadorRetLocales.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
                AdaptadorTrasLocales.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
                AdaptadorImpuestoLocal.Fill(dsT, "ImpuestosLocales");
                AdaptadorRetLocales.Fill(dsT, "RetencionesLocales");
                AdaptadorTrasLocales.Fill(dsT, "TrasladosLocales");
            }

            if (TipoComprobante == "comercioexterior" || TipoComprobante == "ComercioExterior")
            {
                SqlDataAdapter AdaptadorComercioExterior = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "complementocomercioexterior WHERE FolioDocumento=@Folio", ConexionBD());
                // The destination row is returned only when at least one destination field is
                // non-empty. A NULL column does not satisfy <> '', so an all-null destination also
                // yields no row and no Destinatario node.
                SqlDataAdapter AdaptadorDestinarioCE = new SqlDataAdapter("SELECT RfcDestinatario,RazonSocialDestinatario,CalleDestinatario,NoExteriorDestinatario,NoInteriorDestinatario,ColoniaDestinatario,LocalidadDestinatario,ReferenciaDestinatario,MunicipioDestinatario,EstadoDestinatario,PaisDestinatario,CodigoPostalDestinatario,TelefonoDestinatario,CurpDestinatario,NumRegIdTribDestinatario FROM " + CodigoEmpresa + "Documento" + NombreDocumento + " WHERE (RfcDestinatario <> '' OR RazonSocialDestinatario <> '' OR CalleDestinatario <> '' OR NoExteriorDestinatario <> '' OR NoInteriorDestinatario <> '' OR ColoniaDestinatario <> '' OR LocalidadDestinatario <> '' OR ReferenciaDestinatario <> '' OR MunicipioDestinatario <> '' OR EstadoDestinatario <> '' OR  PaisDestinatario <> '' OR CodigoPostalDestinatario <> '' OR TelefonoDestinatario <> '' OR CurpDestinatario <> '' OR NumRegIdTribDestinatario <> '') AND FolioDocumento=@Folio", ConexionBD());
                SqlDataAdapter AdaptadorMercancia = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "mercanciacomercioexterior WHERE FolioDocumento=@Folio", ConexionBD());
                AdaptadorComercioExterior.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
                AdaptadorDestinarioCE.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
                AdaptadorMercancia.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
                AdaptadorComercioExterior.Fill(dsT, "ComercioExterior");
                AdaptadorDestinarioCE.Fill(dsT, "DestinatarioCE");
                AdaptadorMercancia.Fill(dsT, "Mercancias");
            }

            // The certificate material is derived from the Emisor row. On failure the method
            // returns before any signing or XML work.
            CrearCertificados(out Error, dsT.Tables["Emisor"], out buffer, out buffer1, out ClaveCertificado);
            if (Error != "") return;

            // Sello's Error is not tested here. CadenaOriginal and SelloDig take no error output,
            // so the check after SelloDig still sees Sello's result.
            Sello(out Error, out NoCertificado, out SelloCert, ClaveCertificado, buffer, buffer1);

            // FechaDocumento becomes the Fecha attribute. A null value makes Convert.ToDateTime
            // throw, and that exception is not caught here.
            DateTime FechaProg = Convert.ToDateTime(dsT.Tables["Documento"].Rows[0]["FechaDocumento"]);
            DateTime FechaActual1 = Convert.ToDateTime(FechaActual());
            // The original string is built from dsT before the XML exists, and SelloDig signs that
            // string. The values written into the XML below must agree with what CadenaOriginal
            // reads for the Sello attribute to correspond to the document.
            string Cadena = CadenaOriginal(dsT, TipoComprobante, NoCertificado, FolioDocumento, NombreDocumento);
            SelloDig(out selloDig, Cadena, ClaveCertificado, buffer1);

            if (Error != "") return;

            string Emisor = dsT.Tables["Emisor"].Rows[0]["Rfc"].ToString().Trim();
            string Serie = dsT.Tables["Cfdi"].Rows[0]["Serie"].ToString().Trim();
            string Folio = "0000000000" + dsT.Tables["Cfdi"].Rows[0]["Folio"].ToString().Trim();
            Folio = Folio.Substring(Folio.Length - 10, 10);
            // The custom format gives a four-digit year, two-digit month and day, a literal T, and
            // 24-hour time with seconds, with no fraction or offset.
            string Fecha = FechaProg.ToString("yyyy-MM-ddTHH:mm:ss");

            // Every cfdi element below is created in this namespace and given the cfdi prefix.
            // Complement elements use their own namespace and prefix.
            string noNameSpaceVersion33 = "http://www.sat.gob.mx/cfd/3";
            string prefijo = "cfdi";

            // declara el archivo como un documento XML
            XmlDocument n;
            n = new XmlDocument();

            // indica que el archivo tendra codificacion UTF-8
            XmlDeclaration documento = n.CreateXmlDeclaration("1.0", "UTF-8", "");

            // hace root o document element el documento
            XmlElement root = n.DocumentElement;
            // On a new XmlDocument, DocumentElement is null, so InsertBefore with a null reference
            // node appends the declaration as the first child. The Comprobante node is appended
            // after it only at the end of the method.
            n.InsertBefore(documento, root);

            // crea el cfdi v3 con los namespaces
            XmlNode Comprobante = n.CreateNode(XmlNodeType.Element, "Comprobante", noNameSpaceVersion33);
            // schemaLocation pairs the CFDI namespace with its XSD location as one space-separated
            // value.
            AgregaAtributo("S", "C", ref n, ref Comprobante, "xsi:schemaLocation", "http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd", noNameSpaceVersion33);

            // The prefix is assigned after creation so the element serializes as cfdi:Comprobante
            // in the namespace it was created with.
            Comprobante.Prefix = prefijo;

            AgregaAtributo("S", "C", ref n, ref Comprobante, "xmlns:cfdi", "http://www.sat.gob.mx/cfd/3", "");
            AgregaAtributo("S", "C", ref n, ref Comprobante, "xmlns:xs", "http://www.w3.org/2001/XMLSchema", "");
            AgregaAtributo("S", "C", ref n, ref Comprobante, "xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance", "");
            // These namespace declarations are added only when the complement type matches the
            // lowercase spelling exactly.
            if (TipoComprobante == "comercioexterior") AgregaAtributo("S", "C", ref n, ref Comprobante, "xmlns:cce11", "http://www.sat.gob.mx/ComercioExterior11", "");
            if (TipoComprobante == "donatarias") AgregaAtributo("S", "C", ref n, ref Comprobante, "xmlns:donat", "http://www.sat.gob.mx/donat", "");
            if (TipoComprobante == "impuestoslocales") AgregaAtributo("S", "C", ref n, ref Comprobante, "xmlns:implocal", "http://www.sat.gob.mx/implocal", "");
            if (TipoComprobante == "pagos") AgregaAtributo("S", "C", ref n, ref Comprobante, "xmlns:pago10", "http://www.sat.gob.mx/Pagos", "");
            if (TipoComprobante == "iedu") AgregaAtributo("S", "C", ref n, ref Comprobante, "xmlns:iedu", "http://www.sat.gob.mx/iedu", "");

            // ValorFolio is the folio with the series text removed. For example, Folio "A123" with
            // Serie "A" gives "123". Every occurrence is removed, wherever it appears. If Replace
            // throws, for instance because Serie is empty, the raw folio is used instead.
            string ValorFolio = "";
            try
            {
                ValorFolio = dsT.Tables["Cfdi"].Rows[0]["Folio"].ToString().Replace(dsT.Tables["Cfdi"].Rows[0]["Serie"].ToString(), "");
            }
            catch
            {
                ValorFolio = dsT.Tables["Cfdi"].Rows[0]["Folio"].ToString();
            }
            AgregaAtributo("S", "N", ref n, ref Comprobante, "Version", dsT.Tables["Cfdi"].Rows[0]["Version"].ToString(), "");
            AgregaAtributo("N", "C", ref n, ref Comprobante, "Serie", dsT.Tables["Cfdi"].Rows[0]["Serie"].ToString(), "");
            AgregaAtributo("N", "C", ref n, ref Comprobante, "Folio", ValorFolio, "");
            AgregaAtributo("S", "D", ref n, ref Comprobante, "Fecha", Fecha, "");
            AgregaAtributo("S", "C", ref n, ref Comprobante, "Sello", selloDig, "");
            // Payment documents omit FormaPago, CondicionesDePago, Descuento, TipoCambio and
            // MetodoPago. Every other type writes them from the Cfdi and Documento rows.
            if (TipoComprobante != "pagos") AgregaAtributo("N", "C", ref n, ref Comprobante, "FormaPago", dsT.Tables["Cfdi"].Rows[0]["FormaDePago"].ToString(), "");
            AgregaAtributo("S", "N", ref n, ref Comprobante, "NoCertificado", NoCertificado, "");
            AgregaAtributo("S", "C", ref n, ref Comprobante, "Certificado", SelloCert, "");
            if (TipoComprobante != "pagos") AgregaAtributo("N", "C", ref n, ref Comprobante, "CondicionesDePago", dsT.Tables["Cfdi"].Rows[0]["CondicionesDePago"].ToString(), "");
            // The format code passed for SubTotal changes to "$0" only for a payment whose
            // currency is XXX. Every other case uses "$".
            if (TipoComprobante == "pagos" && dsT.Tables["Documento"].Rows[0]["CodigoMoneda"].ToString()=="XXX")
                AgregaAtributo("S", "$0", ref n, ref Comprobante, "SubTotal", dsT.Tables["Documento"].Rows[0]["SubImporte"].ToString(), "");
            else
                AgregaAtributo("S", "$", ref n, ref Comprobante, "SubTotal", dsT.Tables["Documento"].Rows[0]["SubImporte"].ToString(), "");
            if (TipoComprobante != "pagos") AgregaAtributo("N", "$", ref n, ref Comprobante, "Descuento", dsT.Tables["Documento"].Rows[0]["DescuentoIndividual"].ToString(), "");
            AgregaAtributo("S", "C", ref n, ref Comprobante, "Moneda", dsT.Tables["Documento"].Rows[0]["CodigoMoneda"].ToString(), "");
            if (TipoComprobante != "pagos")
            {
                // For MXN the exchange rate is always the literal 1, whatever the TipoCambio
                // column holds. For any other currency the stored rate is written with the "$4"
                // code.
                if (dsT.Tables["Documento"].Rows[0]["CodigoMoneda"].ToString() == "MXN")
                    AgregaAtributo("N", "N", ref n, ref Comprobante, "TipoCambio", "1", "");
                else
                    AgregaAtributo("N", "$4", ref n, ref Comprobante, "TipoCambio", dsT.Tables["Documento"].Rows[0]["TipoCambio"].ToString(), "");
            }
            AgregaAtributo("S", "$", ref n, ref Comprobante, "Total", dsT.Tables["Documento"].Rows[0]["Total"].ToString(), "");
            AgregaAtributo("S", "C", ref n, ref Comprobante, "TipoDeComprobante", dsT.Tables["Cfdi"].Rows[0]["TipoDeComprobante"].ToString(), "");
            if (TipoComprobante != "pagos") AgregaAtributo("N", "C", ref n, ref Comprobante, "MetodoPago", dsT.Tables["Cfdi"].Rows[0]["MetodoDePago"].ToString(), "");
            AgregaAtributo("S", "C", ref n, ref Comprobante, "LugarExpedicion", dsT.Tables["Cfdi"].Rows[0]["LugarExpedicion"].ToString(), "");
            AgregaAtributo("N", "C", ref n, ref Comprobante, "Confirmacion", dsT.Tables["Cfdi"].Rows[0]["Confirmacion"].ToString(), "");

            // The related-CFDI block appears only when the cfdi row has a non-empty
            // UUIDRelacionado. TipoRelacion comes from the first Cfdi row.
            if (dsT.Tables["CfdiRelacionados"].Rows.Count > 0)
            {
                XmlNode CfdiRelacionados = n.CreateNode(XmlNodeType.Element, "CfdiRelacionados", noNameSpaceVersion33);
                CfdiRelacionados.Prefix = prefijo;

                AgregaAtributo("S", "C", ref n, ref CfdiRelacionados, "TipoRelacion", dsT.Tables["Cfdi"].Rows[0]["TipoDeRelacion"].ToString(), "");

                // Several UUIDs are stored in one field separated by '|'. For example, "U1|U2"
                // yields two CfdiRelacionado children, and a trailing '|' yields an extra child
                // with an empty value.
                string[] valores = dsT.Tables["CfdiRelacionados"].Rows[0]["UUIDRelacionado"].ToString().Split('|');
                for (int i = 0; i < valores.Length; i++)
                {
                    XmlNode CfdiRelacionado = n.CreateNode(XmlNodeType.Element, "CfdiRelacionado", noNameSpaceVersion33);
                    CfdiRelacionado.Prefix = prefijo;
                    AgregaAtributo("N", "C", ref n, ref CfdiRelacionado, "UUID", valores[i], "");
                    CfdiRelacionados.AppendChild(CfdiRelacionado);
                }
                Comprobante.AppendChild(CfdiRelacionados);
            }

            // Issuer data comes from the empresas row for CodigoEmpresa, the same row
            // CrearCertificados received.
            XmlNode emisor = n.CreateNode(XmlNodeType.Element, "Emisor", noNameSpaceVersion33);
            emisor.Prefix = prefijo;
            AgregaAtributo("S", "C", ref n, ref emisor, "Rfc", dsT.Tables["Emisor"].Rows[0]["Rfc"].ToString(), "");
            AgregaAtributo("N", "C", ref n, ref emisor, "Nombre", dsT.Tables["Emisor"].Rows[0]["RazonSocial"].ToString(), "");
            AgregaAtributo("S", "C", ref n, ref emisor, "RegimenFiscal", dsT.Tables["Emisor"].Rows[0]["RegimenFiscal"].ToString(), "");
            Comprobante.AppendChild(emisor);

            XmlNode receptor = n.CreateNode(XmlNodeType.Element, "Receptor", noNameSpaceVersion33);
            receptor.Prefix = prefijo;
            AgregaAtributo("S", "C", ref n, ref receptor, "Rfc", dsT.Tables["Receptor"].Rows[0]["Rfc"].ToString(), "");
            AgregaAtributo("N", "C", ref n, ref receptor, "Nombre", dsT.Tables["Receptor"].Rows[0]["RazonSocial"].ToString(), "");
            // ResidenciaFiscal is written only for the literal receiver RFC XEXX010101000, in
            // upper or lower case. It takes the country from the client's address join, so it is
            // empty when no address row matched.
            if (dsT.Tables["Receptor"].Rows[0]["Rfc"].ToString() == "XEXX010101000" || dsT.Tables["Receptor"].Rows[0]["Rfc"].ToString() == "xexx010101000")
                AgregaAtributo("N", "C", ref n, ref receptor, "ResidenciaFiscal", dsT.Tables["Receptor"].Rows[0]["Pais"].ToString(), "");
            // NumRegIdTrib is added to the receiver only for the lowercase comercioexterior
            // spelling. The complement's own Receptor node reads the same column.
            if (TipoComprobante == "comercioexterior") AgregaAtributo("N", "C", ref n, ref receptor, "NumRegIdTrib", dsT.Tables["Receptor"].Rows[0]["NumRegIdTrib"].ToString(), "");
            AgregaAtributo("S", "C", ref n, ref receptor, "UsoCFDI", dsT.Tables["Cfdi"].Rows[0]["UsoCFDI"].ToString(), "");
            Comprobante.AppendChild(receptor);

            XmlNode conceptos = n.CreateNode(XmlNodeType.Element, "Conceptos", noNameSpaceVersion33);
            conceptos.Prefix = prefijo;

            // One Concepto node is built per row of the Conceptos table, in query order. Each node
            // is appended to Conceptos only after its taxes and any education complement are
            // attached.
            for (int i = 0; i <= dsT.Tables["Conceptos"].Rows.Count - 1; i++)
            {
                XmlNode concepto = n.CreateNode(XmlNodeType.Element, "Concepto", noNameSpaceVersion33);
                concepto.Prefix = prefijo;
                AgregaAtributo("S", "C", ref n, ref concepto, "ClaveProdServ", dsT.Tables["Conceptos"].Rows[i]["ClaveProdServ"].ToString(), "");
                // NoIdentificacion is taken from the article's barcode, which is always empty for
                // payment concepts.
                if (TipoComprobante != "pagos") AgregaAtributo("N", "C", ref n, ref concepto, "NoIdentificacion", dsT.Tables["Conceptos"].Rows[i]["CodigoBarras"].ToString(), "");
                AgregaAtributo("S", "N", ref n, ref concepto, "Cantidad", dsT.Tables["Conceptos"].Rows[i]["Cantidad"].ToString(), "");
                AgregaAtributo("S", "C", ref n, ref concepto, "ClaveUnidad", dsT.Tables["Conceptos"].Rows[i]["ClaveUnidad"].ToString(), "");
                if (TipoComprobante != "pagos") AgregaAtributo("N", "C", ref n, ref concepto, "Unidad", dsT.Tables["Conceptos"].Rows[i]["UnidadMedida"].ToString(), "");
                // The article description and the complementary text are joined with no separator.
                // For example, "Tornillo" plus " 3/8" gives "Tornillo 3/8". For payments only the
                // complementary text remains.
                AgregaAtributo("S", "C", ref n, ref concepto, "Descripcion", dsT.Tables["Conceptos"].Rows[i]["Descripcion"].ToString() + dsT.Tables["Conceptos"].Rows[i]["DescripcionComplementaria"].ToString(), "");
                AgregaAtributo("S", "$", ref n, ref concepto, "ValorUnitario", dsT.Tables["Conceptos"].Rows[i]["ValorUnitario"].ToString(), "");
                // The concept's Importe attribute is taken from the SubImporte column, not from
                // the Importe column.
                AgregaAtributo("S", "$", ref n, ref concepto, "Importe", dsT.Tables["Conceptos"].Rows[i]["SubImporte"].ToString(), "");
                if (TipoComprobante != "pagos") AgregaAtributo("N", "$", ref n, ref concepto, "Descuento", dsT.Tables["Conceptos"].Rows[i]["Descuentos"].ToString(), "");

                if (TipoComprobante != "pagos")
                {
                    DataTable TrasCon = new DataTable();
                    DataTable RetCon = new DataTable();
                    // Taxes are matched to a concept by folio, line number and article code. Each
                    // value has its single quotes doubled before being embedded, so O'Brien
                    // becomes O''Brien. Each of these calls also reassigns Error, and the value
                    // Timbrado sets later is the one that is tested.
                    TrasCon = RegistroConsultado(out Error, "SELECT id.Base, id.Importe, i.CodigoSAT AS Impuesto, i.TipoAplicacion AS TipoFactor, i.Monto AS TasaOCuota FROM [Tabla]Impuestos" + NombreDocumento + " id INNER JOIN [Tabla]impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento='" + FolioDocumento.Replace("'", "''") + "' AND NumeroArticulo='" + dsT.Tables["Conceptos"].Rows[i]["NumeroArticulo"].ToString().Replace("'", "''") + "' AND CodigoArticulo='" + dsT.Tables["Conceptos"].Rows[i]["CodigoArticulo"].ToString().Replace("'", "''") + "' AND i.TipoImpuesto='Trasladado'");
                    RetCon = RegistroConsultado(out Error, "SELECT id.Base, id.Importe, i.CodigoSAT AS Impuesto, i.TipoAplicacion AS TipoFactor, i.Monto AS TasaOCuota FROM [Tabla]Impuestos" + NombreDocumento + " id INNER JOIN [Tabla]impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento='" + FolioDocumento.Replace("'", "''") + "' AND NumeroArticulo='" + dsT.Tables["Conceptos"].Rows[i]["NumeroArticulo"].ToString().Replace("'", "''") + "' AND CodigoArticulo='" + dsT.Tables["Conceptos"].Rows[i]["CodigoArticulo"].ToString().Replace("'", "''") + "'  AND i.TipoImpuesto='Retenido'");

                    // A concept with neither transfers nor retentions gets no Impuestos child at
                    // all.
                    if (TrasCon.Rows.Count > 0 || RetCon.Rows.Count > 0)
                    {
                        XmlNode impuestosConcepto = n.CreateNode(XmlNodeType.Element, "Impuestos", noNameSpaceVersion33);
                        impuestosConcepto.Prefix = prefijo;

                        // Inside a concept, Traslados is appended before Retenciones. At the
                        // document level the order is reversed, and the append order is the
                        // element order in the output.
                        if (TrasCon.Rows.Count > 0)
                        {
                            XmlNode trasladosConcepto = n.CreateNode(XmlNodeType.Element, "Traslados", noNameSpaceVersion33);
                            trasladosConcepto.Prefix = prefijo;

                            for (int it = 0; it < TrasCon.Rows.Count; it++)
                            {
                                XmlNode trasladoConcepto = n.CreateNode(XmlNodeType.Element, "Traslado", noNameSpaceVersion33);
                                trasladoConcepto.Prefix = prefijo;
                                AgregaAtributo("S", "$", ref n, ref trasladoConcepto, "Base", TrasCon.Rows[it]["Base"].ToString(), "");
                                AgregaAtributo("S", "C", ref n, ref trasladoConcepto, "Impuesto", TrasCon.Rows[it]["Impuesto"].ToString(), "");
                                AgregaAtributo("S", "C", ref n, ref trasladoConcepto, "TipoFactor", TrasCon.Rows[it]["TipoFactor"].ToString(), "");
                                // An exempt transfer carries only Base, Impuesto and TipoFactor.
                                // TasaOCuota and Importe are written only for other factor types.
                                if(TrasCon.Rows[it]["TipoFactor"].ToString()!="Exento")
                                {
                                    // TasaOCuota converts the stored Monto, together with the
                                    // factor type, into the value written under the "$6" code.
                                    AgregaAtributo("S", "$6", ref n, ref trasladoConcepto, "TasaOCuota", TasaOCuota(TrasCon.Rows[it]["TasaOCuota"].ToString(), TrasCon.Rows[it]["TipoFactor"].ToString()), "");
                                    AgregaAtributo("S", "$", ref n, ref trasladoConcepto, "Importe", TrasCon.Rows[it]["Importe"].ToString(), "");
                                }
                                trasladosConcepto.AppendChild(trasladoConcepto);
                            }
                            impuestosConcepto.AppendChild(trasladosConcepto);
                        }

                        if (RetCon.Rows.Count > 0)
                        {
                            XmlNode retencionesConcepto = n.CreateNode(XmlNodeType.Element, "Retenciones", noNameSpaceVersion33);
                            retencionesConcepto.Prefix = prefijo;

                            for (int ir = 0; ir < RetCon.Rows.Count; ir++)
                            {
                                XmlNode retencionConcepto = n.CreateNode(XmlNodeType.Element, "Retencion", noNameSpaceVersion33);
                                retencionConcepto.Prefix = prefijo;
                                AgregaAtributo("S", "$", ref n, ref retencionConcepto, "Base", RetCon.Rows[ir]["Base"].ToString(), "");
                                AgregaAtributo("S", "C", ref n, ref retencionConcepto, "Impuesto", RetCon.Rows[ir]["Impuesto"].ToString(), "");
                                AgregaAtributo("S", "C", ref n, ref retencionConcepto, "TipoFactor", RetCon.Rows[ir]["TipoFactor"].ToString(), "");
                                // Retentions follow the same rule as transfers: an exempt row
                                // omits TasaOCuota and Importe.
                                if (RetCon.Rows[ir]["TipoFactor"].ToString() != "Exento")
                                {
                                    AgregaAtributo("S", "$6", ref n, ref retencionConcepto, "TasaOCuota", TasaOCuota(RetCon.Rows[ir]["TasaOCuota"].ToString(), RetCon.Rows[ir]["TipoFactor"].ToString()), "");
                                
                                    AgregaAtributo("S", "$", ref n, ref retencionConcepto, "Importe", RetCon.Rows[ir]["Importe"].ToString(), "");
                                }
                                retencionesConcepto.AppendChild(retencionConcepto);
                            }
                            impuestosConcepto.AppendChild(retencionesConcepto);
                        }
                        concepto.AppendChild(impuestosConcepto);
                    }
                }

                // This test uses the exact spelling Educacion, and only the first
                // ComplementoEducacion row for the line's Id is used. Lines without such a row get
                // no ComplementoConcepto.
                if (TipoComprobante == "Educacion")
                {
                    DataTable edu = new DataTable();
                    string ns2 = "http://www.sat.gob.mx/iedu";
                    string prefijo2 = "iedu";

                    edu = RegistroConsultado(out Error, "SELECT * FROM [Tabla]ComplementoEducacion WHERE IdDesglose=" + dsT.Tables["Conceptos"].Rows[i]["Id"].ToString());
                    if (edu.Rows.Count > 0)
                    {
                        XmlNode complementoConcepto = n.CreateNode(XmlNodeType.Element, "ComplementoConcepto", noNameSpaceVersion33);
                        complementoConcepto.Prefix = prefijo;
                        // The instEducativas element lives in the iedu namespace under its own
                        // prefix, nested inside a cfdi:ComplementoConcepto.
                        XmlNode EduConcepto = n.CreateNode(XmlNodeType.Element, "instEducativas", ns2);
                        EduConcepto.Prefix = prefijo2;
                        AgregaAtributo("S", "N", ref n, ref EduConcepto, "version", "1.0", "");
                        AgregaAtributo("S", "C", ref n, ref EduConcepto, "nombreAlumno", edu.Rows[0]["NombreAlumno"].ToString(), "");
                        AgregaAtributo("S", "C", ref n, ref EduConcepto, "CURP", edu.Rows[0]["CURP"].ToString(), "");
                        AgregaAtributo("S", "C", ref n, ref EduConcepto, "nivelEducativo", edu.Rows[0]["NivelEducativo"].ToString(), "");
                        AgregaAtributo("S", "C", ref n, ref EduConcepto, "autRVOE", edu.Rows[0]["AutRVOE"].ToString(), "");
                        AgregaAtributo("N", "C", ref n, ref EduConcepto, "rfcPago", edu.Rows[0]["RfcPago"].ToString(), "");
                        complementoConcepto.AppendChild(EduConcepto);
                    
                        concepto.AppendChild(complementoConcepto);
                    }
                }
                conceptos.AppendChild(concepto);

            }

            Comprobante.AppendChild(conceptos);

            // The document-level Impuestos node is appended for every non-payment type, even when
            // no totals or children end up on it.
            if (TipoComprobante != "pagos")
            {

                XmlNode impuestos = n.CreateNode(XmlNodeType.Element, "Impuestos", noNameSpaceVersion33);
                impuestos.Prefix = prefijo;

                // TotalImpuestosRetenidos is copied from the document's stored ImpuestosRetenidos
                // rather than summed from the Retenciones rows listed below.
                if (dsT.Tables["Retenciones"].Rows.Count > 0) AgregaAtributo("S", "$", ref n, ref impuestos, "TotalImpuestosRetenidos", dsT.Tables["Documento"].Rows[0]["ImpuestosRetenidos"].ToString(), "");
                if (dsT.Tables["Traslados"].Rows.Count > 0)
                {
                    // Even when taxed transfer groups exist, TotalImpuestosTrasladados is written
                    // only if ExisteGravado returns exactly "Gravado".
                    string Grav = ExisteGravado(FolioDocumento, NombreDocumento);
                    if (Grav == "Gravado") AgregaAtributo("S", "$", ref n, ref impuestos, "TotalImpuestosTrasladados", dsT.Tables["Documento"].Rows[0]["ImpuestosTrasladados"].ToString(), "");
                }

                // The guard counts ImpRet while the loop walks Retenciones. Both come from the
                // same filter and grouping, so their row counts match.
                if (dsT.Tables["ImpRet"].Rows.Count > 0)
                {
                    XmlNode retenciones = n.CreateNode(XmlNodeType.Element, "Retenciones", noNameSpaceVersion33);
                    retenciones.Prefix = prefijo;

                    for (int i = 0; i <= dsT.Tables["Retenciones"].Rows.Count - 1; i++)
                    {
                        XmlNode retencion = n.CreateNode(XmlNodeType.Element, "Retencion", noNameSpaceVersion33);
                        retencion.Prefix = prefijo;
                        AgregaAtributo("S", "C", ref n, ref retencion, "Impuesto", dsT.Tables["Retenciones"].Rows[i]["Impuesto"].ToString(), "");
                        AgregaAtributo("S", "$", ref n, ref retencion, "Importe", dsT.Tables["Retenciones"].Rows[i]["Importe"].ToString(), "");
                        retenciones.AppendChild(retencion);
                    }
                    impuestos.AppendChild(retenciones);
                }
                if (dsT.Tables["Traslados"].Rows.Count > 0)
                {
                    XmlNode traslados = n.CreateNode(XmlNodeType.Element, "Traslados", noNameSpaceVersion33);
                    traslados.Prefix = prefijo;

                    // Each group from the Traslados query becomes one Traslado. Exempt groups
                    // never reach this loop, so every entry gets a TasaOCuota and an Importe.
                    for (int i = 0; i <= dsT.Tables["Traslados"].Rows.Count - 1; i++)
                    {
                        XmlNode traslado = n.CreateNode(XmlNodeType.Element, "Traslado", noNameSpaceVersion33);
                        traslado.Prefix = prefijo;
                        AgregaAtributo("S", "C", ref n, ref traslado, "Impuesto", dsT.Tables["Traslados"].Rows[i]["Impuesto"].ToString(), "");
                        AgregaAtributo("S", "C", ref n, ref traslado, "TipoFactor", dsT.Tables["Traslados"].Rows[i]["TipoFactor"].ToString(), "");
                        AgregaAtributo("S", "$6", ref n, ref traslado, "TasaOCuota", TasaOCuota(dsT.Tables["Traslados"].Rows[i]["TasaOCuota"].ToString(), dsT.Tables["Traslados"].Rows[i]["TipoFactor"].ToString()), "");
                        AgregaAtributo("S", "$", ref n, ref traslado, "Importe", dsT.Tables["Traslados"].Rows[i]["Importe"].ToString(), "");
                        traslados.AppendChild(traslado);
                    }
                    impuestos.AppendChild(traslados);
                }
                Comprobante.AppendChild(impuestos);
            }
            // The Complemento node is created before the type branches. Each branch adds its
            // children, and the node is appended to Comprobante after the block.
            XmlNode complemento = n.CreateNode(XmlNodeType.Element, "Complemento", noNameSpaceVersion33);
            complemento.Prefix = prefijo;

            // Any exception raised while building a complement becomes an Error message, and the
            // method returns before stamping.
            if (TipoComprobante != "")
            {
                try
                {
                    if (TipoComprobante == "pagos" || TipoComprobante == "Pagos")
                    {
                        string ns = "http://www.sat.gob.mx/Pagos";
                        string prefijo2 = "pago10";
                        // Monto is the sum of AbonoTotal over every cobro linked to this payment
                        // folio. The other Pago attributes come from the first Pagos row only.
                        string monto = DatoTablas("SELECT SUM(AbonoTotal) AS AbonoTotal FROM [Tabla]cobroscfdi F INNER JOIN [Tabla]cobros C ON F.FolioCobro = C.Folio WHERE  FolioCobrocfdi = '" + FolioDocumento.Replace("'", "''") + "' ");

                        XmlNode pagos = n.CreateNode(XmlNodeType.Element, "Pagos", ns);
                        pagos.Prefix = prefijo2;
                        AgregaAtributo("S", "N", ref n, ref pagos, "Version", dsT.Tables["Pagos"].Rows[0]["Version"].ToString(), "");

                        XmlNode pago = n.CreateNode(XmlNodeType.Element, "Pago", ns);
                        pago.Prefix = prefijo2;

                        // FechaPago uses the same format as Fecha. A value that cannot be
                        // converted throws and is caught by the complement handler.
                        DateTime FechaHora = Convert.ToDateTime(dsT.Tables["Pagos"].Rows[0]["Fecha"].ToString());
                        AgregaAtributo("S", "D", ref n, ref pago, "FechaPago", FechaHora.ToString("yyyy-MM-ddTHH:mm:ss"), "");
                        AgregaAtributo("S", "C", ref n, ref pago, "FormaDePagoP", dsT.Tables["Pagos"].Rows[0]["FormatoPago"].ToString(), "");
                        AgregaAtributo("S", "C", ref n, ref pago, "MonedaP", dsT.Tables["Pagos"].Rows[0]["CodigoMoneda"].ToString(), "");
                        // TipoCambioP is written only when the payment currency is neither MXN nor
                        // XXX.
                        if (dsT.Tables["Pagos"].Rows[0]["CodigoMoneda"].ToString() != "MXN" && dsT.Tables["Pagos"].Rows[0]["CodigoMoneda"].ToString() != "XXX") AgregaAtributo("N", "$6", ref n, ref pago, "TipoCambioP", dsT.Tables["Pagos"].Rows[0]["TipoCambio"].ToString(), "");
                        AgregaAtributo("S", "$", ref n, ref pago, "Monto", monto, "");
                        AgregaAtributo("N", "C", ref n, ref pago, "NumOperacion", dsT.Tables["Pagos"].Rows[0]["NumOperacion"].ToString(), "");
                        // The ordering and beneficiary bank attributes are added only when the
                        // matching Bancos row was found.
                        if (dsT.Tables["Ordenante"].Rows.Count > 0)
                        {
                            AgregaAtributo("N", "C", ref n, ref pago, "RfcEmisorCtaOrd", dsT.Tables["Ordenante"].Rows[0]["RFC"].ToString(), "");
                            AgregaAtributo("N", "C", ref n, ref pago, "NomBancoOrdExt", dsT.Tables["Ordenante"].Rows[0]["NombreBanco"].ToString(), "");
                            AgregaAtributo("N", "C", ref n, ref pago, "CtaOrdenante", dsT.Tables["Ordenante"].Rows[0]["NumeroCuenta"].ToString(), "");
                        }
                        if (dsT.Tables["Beneficiario"].Rows.Count > 0)
                        {
                            AgregaAtributo("N", "C", ref n, ref pago, "RfcEmisorCtaBen", dsT.Tables["Beneficiario"].Rows[0]["RFC"].ToString(), "");
                            AgregaAtributo("N", "C", ref n, ref pago, "CtaBeneficiario", dsT.Tables["Beneficiario"].Rows[0]["NumeroCuenta"].ToString(), "");
                        }

                        AgregaAtributo("N", "C", ref n, ref pago, "TipoCadPago", dsT.Tables["Pagos"].Rows[0]["TipoCadPago"].ToString(), "");
                        AgregaAtributo("N", "C", ref n, ref pago, "CertPago", dsT.Tables["Pagos"].Rows[0]["CertPago"].ToString(), "");
                        AgregaAtributo("N", "C", ref n, ref pago, "CadPago", dsT.Tables["Pagos"].Rows[0]["CadPago"].ToString(), "");
                        AgregaAtributo("N", "C", ref n, ref pago, "SelloPago", dsT.Tables["Pagos"].Rows[0]["SelloPago"].ToString(), "");
                        XmlNode doctoR;

                        // One DoctoRelacionado is added per row of the relation query, so a
                        // payment folio that covers several cobros lists each one.
                        for (int iR = 0; iR < dsT.Tables["DoctoRelacionado"].Rows.Count; iR++)
                        {
                            doctoR = n.CreateNode(XmlNodeType.Element, "DoctoRelacionado", ns);
                            doctoR.Prefix = prefijo2;

                            AgregaAtributo("S", "C", ref n, ref doctoR, "IdDocumento", dsT.Tables["DoctoRelacionado"].Rows[iR]["IdDocumento"].ToString(), "");
                            AgregaAtributo("N", "C", ref n, ref doctoR, "Serie", dsT.Tables["DoctoRelacionado"].Rows[iR]["Serie"].ToString(), "");
                            try
                            {
                                // The related folio has its series text stripped the same way as
                                // the root Folio, with the raw folio used if Replace throws.
                                AgregaAtributo("N", "C", ref n, ref doctoR, "Folio", dsT.Tables["DoctoRelacionado"].Rows[iR]["Folio"].ToString().Replace(dsT.Tables["DoctoRelacionado"].Rows[iR]["Serie"].ToString(), ""), "");
                            }
                            catch
                            {
                                AgregaAtributo("N", "C", ref n, ref doctoR, "Folio", dsT.Tables["DoctoRelacionado"].Rows[iR]["Folio"].ToString(), "");
                            }

                            AgregaAtributo("S", "C", ref n, ref doctoR, "MonedaDR", dsT.Tables["DoctoRelacionado"].Rows[iR]["CodigoMoneda"].ToString(), "");
                            // TipoCambioDR is omitted when the related document's currency is MXN.
                            // Unlike the Pago node, it is not omitted for XXX.
                            if (dsT.Tables["DoctoRelacionado"].Rows[iR]["CodigoMoneda"].ToString() != "MXN") AgregaAtributo("N", "$6", ref n, ref doctoR, "TipoCambioDR", dsT.Tables["DoctoRelacionado"].Rows[iR]["TipoCambio"].ToString(), "");
                            AgregaAtributo("S", "C", ref n, ref doctoR, "MetodoDePagoDR", dsT.Tables["DoctoRelacionado"].Rows[iR]["MetodoDePago"].ToString(), "");
                            AgregaAtributo("N", "N", ref n, ref doctoR, "NumParcialidad", dsT.Tables["DoctoRelacionado"].Rows[iR]["NumParcialidad"].ToString(), "");
                            AgregaAtributo("N", "$", ref n, ref doctoR, "ImpSaldoAnt", dsT.Tables["DoctoRelacionado"].Rows[iR]["ImpSaldoAnt"].ToString(), "");
                            AgregaAtributo("N", "$", ref n, ref doctoR, "ImpPagado", dsT.Tables["DoctoRelacionado"].Rows[iR]["ImpPagado"].ToString(), "");
                            AgregaAtributo("S", "$", ref n, ref doctoR, "ImpSaldoInsoluto", dsT.Tables["DoctoRelacionado"].Rows[iR]["ImpSaldoInsoluto"].ToString(), "");

                            pago.AppendChild(doctoR);
                        }
                        pagos.AppendChild(pago);
                        complemento.AppendChild(pagos);
                    }
                    if (TipoComprobante == "donatarias" || TipoComprobante == "Donatarias")
                    {
                        string ns = "http://www.sat.gob.mx/donat";
                        string prefijo2 = "donat";
                        string version = "1.1";
                        XmlNode donatarias = n.CreateNode(XmlNodeType.Element, "Donatarias", ns);
                        donatarias.Prefix = prefijo2;
                        // The authorization data is read from the Cfdi row. A date that cannot be
                        // converted throws into the complement handler, and the method returns
                        // with that message.
                        DateTime FechaAutorizacion = Convert.ToDateTime(dsT.Tables["Cfdi"].Rows[0]["FechaAutorizacion"].ToString());

                        AgregaAtributo("S", "N", ref n, ref donatarias, "version", version, "");
                        AgregaAtributo("S", "C", ref n, ref donatarias, "noAutorizacion", dsT.Tables["Cfdi"].Rows[0]["NoAutorizacion"].ToString(), "");
                        // Only the date part of the authorization date is written, as four-digit
                        // year, month and day.
                        AgregaAtributo("S", "D", ref n, ref donatarias, "fechaAutorizacion", FechaAutorizacion.ToString("yyyy-MM-dd"), "");
                        AgregaAtributo("S", "C", ref n, ref donatarias, "leyenda", dsT.Tables["Cfdi"].Rows[0]["Leyenda"].ToString(), "");

                        complemento.AppendChild(donatarias);
                    }

                    if (TipoComprobante == "impuestoslocales" || TipoComprobante == "ImpuestoLocal")
                    {
                        string ns = "http://www.sat.gob.mx/implocal";
                        string prefijo2 = "implocal";

                        XmlNode impuestosLocales = n.CreateNode(XmlNodeType.Element, "ImpuestosLocales", ns);
                        impuestosLocales.Prefix = prefijo2;
                        AgregaAtributo("S", "N", ref n, ref impuestosLocales, "version", "1.0", "");
                        // The two totals come from the first impuestoslocalesemitidos row. If the
                        // folio has no such row, Rows[0] throws and the complement handler reports
                        // it.
                        AgregaAtributo("S", "$", ref n, ref impuestosLocales, "TotaldeTraslados", dsT.Tables["ImpuestosLocales"].Rows[0]["TrasladoLocalTotal"].ToString(), "");
                        AgregaAtributo("S", "$", ref n, ref impuestosLocales, "TotaldeRetenciones", dsT.Tables["ImpuestosLocales"].Rows[0]["RetencionLocalTotal"].ToString(), "");

                        for (int i = 0; i < dsT.Tables["RetencionesLocales"].Rows.Count; i++)
                        {
                            XmlNode retenLocal = n.CreateNode(XmlNodeType.Element, "RetencionesLocales", ns);
                            retenLocal.Prefix = prefijo2;
                            AgregaAtributo("S", "$", ref n, ref retenLocal, "TasadeRetencion", dsT.Tables["RetencionesLocales"].Rows[i]["RetencionLocal"].ToString(), "");
                            AgregaAtributo("S", "$", ref n, ref retenLocal, "Importe", dsT.Tables["RetencionesLocales"].Rows[i]["RetencionLocalTotal"].ToString(), "");
                            AgregaAtributo("S", "C", ref n, ref retenLocal, "ImpLocRetenido", dsT.Tables["RetencionesLocales"].Rows[i]["NomImpLocal"].ToString(), "");
                            impuestosLocales.AppendChild(retenLocal);
                        }
                        complemento.AppendChild(impuestosLocales);

                        // The transfer entries are appended to the same impuestosLocales node that
                        // was already attached above, so they appear after the retention entries
                        // in the output.
                        for (int i = 0; i < dsT.Tables["TrasladosLocales"].Rows.Count; i++)
                        {
                            XmlNode trasladoLocal = n.CreateNode(XmlNodeType.Element, "TrasladosLocales", ns);
                            trasladoLocal.Prefix = prefijo2;
                            AgregaAtributo("S", "$", ref n, ref trasladoLocal, "TasadeTraslado", dsT.Tables["TrasladosLocales"].Rows[i]["TrasladoLocal"].ToString(), "");
                            AgregaAtributo("S", "$", ref n, ref trasladoLocal, "Importe", dsT.Tables["TrasladosLocales"].Rows[i]["TrasladoLocalTotal"].ToString(), "");
                            AgregaAtributo("S", "C", ref n, ref trasladoLocal, "ImpLocTraslado", dsT.Tables["TrasladosLocales"].Rows[i]["NomImpLocal"].ToString(), "");
                            impuestosLocales.AppendChild(trasladoLocal);
                        }
                        complemento.AppendChild(impuestosLocales);
                        complemento.AppendChild(impuestosLocales);
                    }

                    if (TipoComprobante == "comercioexterior" || TipoComprobante == "ComercioExterior")
                    {
                        XmlNode comercioExt, emisorCE, dom, propietario, receptorCE, destinario, domDestinacion, mercancias, mercancia, descripcion;
                        string ns = "http://www.sat.gob.mx/ComercioExterior11";
                        string prefijo2 = "cce11";
                        
                        try
                        {
                            complemento = n.CreateNode(XmlNodeType.Element, "Complemento", noNameSpaceVersion33);

                            complemento.Prefix = prefijo;

                            comercioExt = n.CreateNode(XmlNodeType.Element, "ComercioExterior", ns);
                            comercioExt.Prefix = prefijo2;
                            AgregaAtributo("S", "N", ref n, ref comercioExt, "Version", dsT.Tables["ComercioExterior"].Rows[0]["Version"].ToString(), "");
                            // MotivoTraslado is written only when the CFDI type is exactly "T".
                            if (dsT.Tables["Cfdi"].Rows[0]["TipoDeComprobante"].ToString() == "T") AgregaAtributo("N", "C", ref n, ref comercioExt, "MotivoTraslado", dsT.Tables["ComercioExterior"].Rows[0]["MotivoTraslado"].ToString(), "");
                            AgregaAtributo("S", "C", ref n, ref comercioExt, "TipoOperacion", dsT.Tables["ComercioExterior"].Rows[0]["TipoOperacion"].ToString(), "");

                            // When TipoOperacion is "2", the customs, certificate, Incoterm and
                            // USD attributes are all left out.
                            if (dsT.Tables["ComercioExterior"].Rows[0]["TipoOperacion"].ToString() != "2")
                            {
                                AgregaAtributo("N", "C", ref n, ref comercioExt, "ClaveDePedimento", dsT.Tables["ComercioExterior"].Rows[0]["ClaveDePedimento"].ToString(), "");
                                AgregaAtributo("N", "N", ref n, ref comercioExt, "CertificadoOrigen", dsT.Tables["ComercioExterior"].Rows[0]["CertificadoOrigen"].ToString(), "");
                                // NumCertificadoOrigen is written only when CertificadoOrigen is
                                // something other than "0".
                                if (dsT.Tables["ComercioExterior"].Rows[0]["CertificadoOrigen"].ToString() != "0")
                                    AgregaAtributo("N", "C", ref n, ref comercioExt, "NumCertificadoOrigen", dsT.Tables["ComercioExterior"].Rows[0]["NumCertificadoOrigen"].ToString(), "");

                                AgregaAtributo("N", "C", ref n, ref comercioExt, "NumeroExportadorConfiable", dsT.Tables["ComercioExterior"].Rows[0]["NumeroExportadorConfiable"].ToString(), "");
                                AgregaAtributo("N", "C", ref n, ref comercioExt, "Incoterm", dsT.Tables["ComercioExterior"].Rows[0]["Incoterm"].ToString(), "");
                                AgregaAtributo("N", "C", ref n, ref comercioExt, "Subdivision", dsT.Tables["ComercioExterior"].Rows[0]["SubDivision"].ToString(), "");
                            }
                            AgregaAtributo("N", "C", ref n, ref comercioExt, "Observaciones", dsT.Tables["ComercioExterior"].Rows[0]["Observaciones"].ToString(), "");
                            if (dsT.Tables["ComercioExterior"].Rows[0]["TipoOperacion"].ToString() != "2")
                            {
                                AgregaAtributo("N", "$", ref n, ref comercioExt, "TipoCambioUSD", dsT.Tables["ComercioExterior"].Rows[0]["TipoCambioUSD"].ToString(), "");
                                AgregaAtributo("N", "$", ref n, ref comercioExt, "TotalUSD", dsT.Tables["ComercioExterior"].Rows[0]["TotalUSD"].ToString(), "");
                            }
                            complemento.AppendChild(comercioExt);
                            // The complement's issuer node carries the CURP and the full address
                            // from the same empresas row used for the cfdi Emisor.
                            emisorCE = n.CreateNode(XmlNodeType.Element, "Emisor", ns);
                            emisorCE.Prefix = prefijo2;
                            AgregaAtributo("N", "C", ref n, ref emisorCE, "Curp", dsT.Tables["Emisor"].Rows[0]["Curp"].ToString(), "");
                            dom = n.CreateNode(XmlNodeType.Element, "Domicilio", ns);
                            dom.Prefix = prefijo2;
                            AgregaAtributo("N", "C", ref n, ref dom, "Calle", dsT.Tables["Emisor"].Rows[0]["Calle"].ToString(), "");
                            AgregaAtributo("N", "C", ref n, ref dom, "NumeroExterior", dsT.Tables["Emisor"].Rows[0]["NoExterior"].ToString(), "");
                            AgregaAtributo("N", "C", ref n, ref dom, "NumeroInterior", dsT.Tables["Emisor"].Rows[0]["NoInterior"].ToString(), "");
                            AgregaAtributo("N", "C", ref n, ref dom, "Colonia", dsT.Tables["Emisor"].Rows[0]["Colonia"].ToString(), "");
                            AgregaAtributo("N", "C", ref n, ref dom, "Localidad", dsT.Tables["Emisor"].Rows[0]["Localidad"].ToString(), "");
                            AgregaAtributo("N", "C", ref n, ref dom, "Referencia", dsT.Tables["Emisor"].Rows[0]["Referencia"].ToString(), "");
                            AgregaAtributo("N", "C", ref n, ref dom, "Municipio", dsT.Tables["Emisor"].Rows[0]["Municipio"].ToString(), "");
                            AgregaAtributo("N", "C", ref n, ref dom, "Estado", dsT.Tables["Emisor"].Rows[0]["Estado"].ToString(), "");
                            AgregaAtributo("N", "C", ref n, ref dom, "Pais", dsT.Tables["Emisor"].Rows[0]["Pais"].ToString(), "");
                            AgregaAtributo("N", "C", ref n, ref dom, "CodigoPostal", dsT.Tables["Emisor"].Rows[0]["CodigoPostal"].ToString(), "");
                            emisorCE.AppendChild(dom);
                            comercioExt.AppendChild(emisorCE);

                            DataTable resInfo = new DataTable();
                            resInfo = RegistroConsultado(out Error, "");
                            if (dsT.Tables["ComercioExterior"].Rows[0]["ClaveDePedimento"].ToString() == "A1" && resInfo.Rows.Count > 0)
                            {
                                if (resInfo.Rows[0]["NumRegIdTribPropietario"].ToString() != "" && resInfo.Rows[0]["ResidenciaFiscalPropietario"].ToString() != "")
                                {
                                    propietario = n.CreateNode(XmlNodeType.Element, "Propietario", ns);
                                    propietario.Prefix = prefijo2;
                                    AgregaAtributo("S", "C", ref n, ref propietario, "NumRegIdTrib", resInfo.Rows[0]["NumRegIdTribPropietario"].ToString(), "");
                                    AgregaAtributo("S", "C", ref n, ref propietario, "ResidenciaFiscal", resInfo.Rows[0]["ResidenciaFiscalPropietario"].ToString(), "");
                                    comercioExt.AppendChild(propietario);
                                }
                            }

                            // The complement receiver's tax ID comes from the same Receptor column
                            // that the cfdi receiver uses.
                            receptorCE = n.CreateNode(XmlNodeType.Element, "Receptor", ns);
                            receptorCE.Prefix = prefijo2;
                            AgregaAtributo("S", "C", ref n, ref receptorCE, "NumRegIdTrib", dsT.Tables["Receptor"].Rows[0]["NumRegIdTrib"].ToString(), "");
                            comercioExt.AppendChild(receptorCE);

                            // The Destinatario node exists only when the filtered destination
                            // query returned a row.
                            if (dsT.Tables["DestinatarioCE"].Rows.Count > 0)
                            {
                                destinario = n.CreateNode(XmlNodeType.Element, "Destinatario", ns);
                                destinario.Prefix = prefijo2;
                                AgregaAtributo("N", "C", ref n, ref destinario, "NumRegIdTrib", dsT.Tables["DestinatarioCE"].Rows[0]["NumRegIdTribDestinatario"].ToString(), "");
                                AgregaAtributo("N", "C", ref n, ref destinario, "Nombre", dsT.Tables["DestinatarioCE"].Rows[0]["RazonSocialDestinatario"].ToString(), "");
                                domDestinacion = n.CreateNode(XmlNodeType.Element, "Domicilio", ns);
                                domDestinacion.Prefix = prefijo2;
                                AgregaAtributo("N", "C", ref n, ref domDestinacion, "Calle", dsT.Tables["DestinatarioCE"].Rows[0]["CalleDestinatario"].ToString(), "");
                                AgregaAtributo("N", "C", ref n, ref domDestinacion, "NumeroExterior", dsT.Tables["DestinatarioCE"].Rows[0]["NoExteriorDestinatario"].ToString(), "");
                                AgregaAtributo("N", "C", ref n, ref domDestinacion, "NumeroInterior", dsT.Tables["DestinatarioCE"].Rows[0]["NoInteriorDestinatario"].ToString(), "");
                                AgregaAtributo("N", "C", ref n, ref domDestinacion, "Colonia", dsT.Tables["DestinatarioCE"].Rows[0]["ColoniaDestinatario"].ToString(), "");
                                AgregaAtributo("N", "C", ref n, ref domDestinacion, "Localidad", dsT.Tables["DestinatarioCE"].Rows[0]["LocalidadDestinatario"].ToString(), "");
                                AgregaAtributo("N", "C", ref n, ref domDestinacion, "Referencia", dsT.Tables["DestinatarioCE"].Rows[0]["ReferenciaDestinatario"].ToString(), "");
                                AgregaAtributo("N", "C", ref n, ref domDestinacion, "Municipio", dsT.Tables["DestinatarioCE"].Rows[0]["MunicipioDestinatario"].ToString(), "");
                                AgregaAtributo("N", "C", ref n, ref domDestinacion, "Estado", dsT.Tables["DestinatarioCE"].Rows[0]["EstadoDestinatario"].ToString(), "");
                                AgregaAtributo("N", "C", ref n, ref domDestinacion, "Pais", dsT.Tables["DestinatarioCE"].Rows[0]["PaisDestinatario"].ToString(), "");
                                AgregaAtributo("N", "C", ref n, ref domDestinacion, "CodigoPostal", dsT.Tables["DestinatarioCE"].Rows[0]["CodigoPostalDestinatario"].ToString(), "");
                                destinario.AppendChild(domDestinacion);
                                comercioExt.AppendChild(destinario);
                            }

                            mercancias = n.CreateNode(XmlNodeType.Element, "Mercancias", ns);
                            mercancias.Prefix = prefijo2;

                            // One Mercancia is written per complement goods row, and
                            // NoIdentificacion is always written.
                            for (int i = 0; i <= dsT.Tables["Mercancias"].Rows.Count - 1; i++)
                            {
                                mercancia = n.CreateNode(XmlNodeType.Element, "Mercancia", ns);
                                mercancia.Prefix = prefijo2;
                                AgregaAtributo("S", "C", ref n, ref mercancia, "NoIdentificacion", dsT.Tables["Mercancias"].Rows[i]["NoIdentificacion"].ToString(), "");
                                AgregaAtributo("N", "C", ref n, ref mercancia, "FraccionArancelaria", dsT.Tables["Mercancias"].Rows[i]["FraccionArancelaria"].ToString(), "");
                                AgregaAtributo("N", "$3", ref n, ref mercancia, "CantidadAduana", dsT.Tables["Mercancias"].Rows[i]["CantidadAduana"].ToString(), "");
                                AgregaAtributo("N", "C", ref n, ref mercancia, "UnidadAduana", dsT.Tables["Mercancias"].Rows[i]["UnidadAduana"].ToString(), "");
                                AgregaAtributo("N", "$", ref n, ref mercancia, "ValorUnitarioAduana", dsT.Tables["Mercancias"].Rows[i]["ValorUnitarioAduana"].ToString(), "");
                                AgregaAtributo("S", "$", ref n, ref mercancia, "ValorDolares", dsT.Tables["Mercancias"].Rows[i]["ValorDolares"].ToString(), "");
                                mercancias.AppendChild(mercancia);
                                DataTable Desc = new DataTable();
                                // The specific descriptions for each good are matched on folio and
                                // NoIdentificacion, with single quotes doubled as in the tax
                                // lookups.
                                Desc = RegistroConsultado(out Error, "SELECT * FROM [Tabla]descripcioncomercioexterior WHERE FolioDocumento='" + FolioDocumento.Replace("'", "''") + "' AND NoIdentificacion='" + dsT.Tables["Mercancias"].Rows[i]["NoIdentificacion"].ToString().Replace("'", "''") + "'");
                                for (int id = 0; id < Desc.Rows.Count; id++)
                                {
                                    descripcion = n.CreateNode(XmlNodeType.Element, "DescripcionesEspecificas", ns);
                                    descripcion.Prefix = prefijo2;
                                    AgregaAtributo("S", "C", ref n, ref descripcion, "Marca", Desc.Rows[id]["Marca"].ToString(), "");
                                    AgregaAtributo("N", "C", ref n, ref descripcion, "Modelo", Desc.Rows[id]["Modelo"].ToString(), "");
                                    AgregaAtributo("N", "C", ref n, ref descripcion, "SubModelo", Desc.Rows[id]["SubModelo"].ToString(), "");
                                    AgregaAtributo("N", "C", ref n, ref descripcion, "NumeroSerie", Desc.Rows[id]["NumeroSerie"].ToString(), "");

                                    mercancia.AppendChild(descripcion);
                                }
                            }
                            comercioExt.AppendChild(mercancias);
                            Comprobante.AppendChild(complemento);
                        }
                        catch (Exception ex)
                        {
                            // A failure inside the comercio exterior block returns with this
                            // message, before stamping.
                            Error = "Error al generar el complemento: " + ex.Message;
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Error = "Error al generar el complemento: " + ex.Message;
                    return;
                }
            }
            Comprobante.AppendChild(complemento);
            // agrega todos los nodos al documento
            n.AppendChild(Comprobante);

            // OuterXml serializes the declaration and the whole tree without indentation. The
            // bytes are UTF-8, matching the declared encoding.
            buffer2 = System.Text.Encoding.UTF8.GetBytes(n.OuterXml);

            // The issuer RFC and TipoTimbrado go with the XML bytes. Timbrado returns the stamped
            // result as a MemoryStream and sets Error.
            Timbrado(out Error, out MemoryStream xs, buffer2, dsT.Tables["Emisor"].Rows[0]["Rfc"].ToString(), TipoTimbrado);

            // ActualizarDocumento runs only after a stamping call that left Error empty. It
            // receives the folio, the stamped stream, the stamping type and the document name.
            if (Error != "") return;

            ActualizarDocumento(FolioDocumento, xs, TipoTimbrado, NombreDocumento);
        }
    }
}
