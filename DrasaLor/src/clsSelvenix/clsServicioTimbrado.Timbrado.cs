/*
 * Builds the pipe-delimited original string of a CFDI, sends an XML invoice to the SW stamping
 * service, and stores the stamped result in the database. CadenaOriginal walks the Cfdi,
 * Documento, Emisor, Receptor, Conceptos and tax tables of a DataSet in a fixed order, and passes
 * each value through AgregaDatoCO. For some concepts and complements it also runs its own queries.
 * Timbrado picks the provider and endpoint, then returns the stamped XML as a MemoryStream or an
 * error text. ActualizarDocumento must get that stamped stream, since it reads the
 * TimbreFiscalDigital node from it, and stores the seals, UUID, raw XML and new status. Values
 * quoted inside SQL text here go through EscaparSql.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using SW.Services.Authentication;
using SW.Services.Stamp;
using SW.Services.Cancelation;

namespace DrasaLor.clsSelvenix {
    public partial class clsServicioTimbrado : System.Web.UI.Page {

        #region Cadena original      
        /// <summary>
        /// Returns the original string for one document, starting with "||" and closed by a final
        /// "|". The sequence of AgregaDatoCO calls sets the field order, so moving or adding a call
        /// changes the string. The Complemento text switches groups of fields on or off.
        /// Comparisons are case-sensitive, so "pagos", "Educacion" and "comercioexterior" must
        /// match exactly. NombreDocumento is spliced into the tax table name and FolioDocumento
        /// filters the tax and payment queries.
        /// </summary>
        private string CadenaOriginal(DataSet dtsFactura, string Complemento, string NoCertificado, string FolioDocumento, string NombreDocumento) {

            // The CFDI date comes from Documento.FechaDocumento and is later written in
            // yyyy-MM-ddTHH:mm:ss form without a zone.
            DateTime _Fecha = Convert.ToDateTime(dtsFactura.Tables["Documento"].Rows[0]["FechaDocumento"]);
            DateTime _fechaactual = Convert.ToDateTime(FechaActual());
            string _Error = "";
            string Folio = "";

            try {
                // Strips the series prefix from the folio: Folio "A123" with Serie "A" gives
                // "123". Replace removes every occurrence, so "A1A" gives "1". When Serie is
                // empty, String.Replace throws ArgumentException and the catch keeps the whole
                // folio.
                Folio = dtsFactura.Tables["Cfdi"].Rows[0]["Folio"].ToString().Replace(dtsFactura.Tables["Cfdi"].Rows[0]["Serie"].ToString(), ""); ;
            } catch {
                Folio = dtsFactura.Tables["Cfdi"].Rows[0]["Folio"].ToString();
            }

            // Every field is appended to this string through AgregaDatoCO, which receives it by
            // reference.
            string _cadena = "||";

            // CFDI            
            AgregaDatoCO(ref _cadena, "S", "N", "Version", dtsFactura.Tables["Cfdi"].Rows[0]["Version"].ToString(), "0");
            // Throughout, the second argument is "S" or "N" and the third is a code such as C, N,
            // D, $, $0, $4 or $6. AgregaDatoCO interprets both, and the last argument differs
            // between "0" and "" per field.
            AgregaDatoCO(ref _cadena, "N", "C", "Serie", dtsFactura.Tables["Cfdi"].Rows[0]["Serie"].ToString(), "");
            AgregaDatoCO(ref _cadena, "N", "C", "Folio", Folio, "");
            AgregaDatoCO(ref _cadena, "S", "D", "Fecha", _Fecha.ToString("yyyy-MM-ddTHH:mm:ss"), "");
            // Payment receipts (Complemento "pagos") skip FormaDePago, CondicionesDePago,
            // Descuento, TipoCambio and MetodoDePago at this level.
            if (Complemento != "pagos") AgregaDatoCO(ref _cadena, "N", "C", "FormaDePago", dtsFactura.Tables["Cfdi"].Rows[0]["FormaDePago"].ToString(), "");
            AgregaDatoCO(ref _cadena, "S", "C", "NoCertificado", NoCertificado, "");            
            if (Complemento != "pagos") AgregaDatoCO(ref _cadena, "N", "C", "CondicionesDePago", dtsFactura.Tables["Cfdi"].Rows[0]["CondicionesDePago"].ToString(), "");

            // Only a payment receipt in currency XXX writes SubTotal with the "$0" code; every
            // other case uses "$".
            if (Complemento == "pagos" && dtsFactura.Tables["Documento"].Rows[0]["CodigoMoneda"].ToString() == "XXX") AgregaDatoCO(ref _cadena, "S", "$0", "SubTotal", dtsFactura.Tables["Documento"].Rows[0]["SubImporte"].ToString(), "0");
            else AgregaDatoCO(ref _cadena, "S", "$", "SubTotal", dtsFactura.Tables["Documento"].Rows[0]["SubImporte"].ToString(), "0");
            if (Complemento != "pagos") AgregaDatoCO(ref _cadena, "N", "$", "Descuento", dtsFactura.Tables["Documento"].Rows[0]["Descuentoindividual"].ToString(), "0");


            AgregaDatoCO(ref _cadena, "S", "C", "Moneda", dtsFactura.Tables["Documento"].Rows[0]["CodigoMoneda"].ToString(), "");
            if (Complemento != "pagos") {
                // For MXN the exchange rate is not read from the row; the literal "1" is written
                // with the plain N code. Other currencies use the stored TipoCambio with the "$4"
                // code.
                if (dtsFactura.Tables["Documento"].Rows[0]["CodigoMoneda"].ToString() == "MXN") AgregaDatoCO(ref _cadena, "N", "N", "TipoCambio", "1", "0");
                else AgregaDatoCO(ref _cadena, "N", "$4", "TipoCambio", dtsFactura.Tables["Documento"].Rows[0]["TipoCambio"].ToString(), "0");
            }

            AgregaDatoCO(ref _cadena, "S", "$", "Total", dtsFactura.Tables["Documento"].Rows[0]["Total"].ToString(), "0");
            AgregaDatoCO(ref _cadena, "S", "C", "TipoDeComprobante", dtsFactura.Tables["Cfdi"].Rows[0]["TipoDeComprobante"].ToString(), "");

            if (Complemento != "pagos") AgregaDatoCO(ref _cadena, "N", "C", "MetodoDePago", dtsFactura.Tables["Cfdi"].Rows[0]["MetodoDePago"].ToString(), "");

            AgregaDatoCO(ref _cadena, "S", "C", "LugarExpedicion", dtsFactura.Tables["Cfdi"].Rows[0]["LugarExpedicion"].ToString(), "");
            AgregaDatoCO(ref _cadena, "N", "C", "Confirmacion", dtsFactura.Tables["Cfdi"].Rows[0]["Confirmacion"].ToString(), "");
      
            // Only the first CfdiRelacionados row is read. Its UUIDRelacionado holds several UUIDs
            // joined by '|': "u1|u2" yields one TipoRelacion followed by two UUID entries.
            if (dtsFactura.Tables["CfdiRelacionados"].Rows.Count > 0) {
                AgregaDatoCO(ref _cadena, "S", "C", "TipoRelacion", dtsFactura.Tables["CfdiRelacionados"].Rows[0]["TipoDeRelacion"].ToString(), "");
                string[] s = dtsFactura.Tables["CfdiRelacionados"].Rows[0]["UUIDRelacionado"].ToString().Split('|');
                for (int i = 0; i < s.Length; i++)
                    AgregaDatoCO(ref _cadena, "N", "C", "UUID", s[i], "");
            }

            // Emisor                        
            AgregaDatoCO(ref _cadena, "S", "C", "Rfc", dtsFactura.Tables["Emisor"].Rows[0]["Rfc"].ToString(), "");
            AgregaDatoCO(ref _cadena, "N", "C", "Nombre", dtsFactura.Tables["Emisor"].Rows[0]["RazonSocial"].ToString(), "");
            AgregaDatoCO(ref _cadena, "S", "C", "RegimenFiscal", dtsFactura.Tables["Emisor"].Rows[0]["RegimenFiscal"].ToString(), "");

            // Receptor            
            AgregaDatoCO(ref _cadena, "S", "C", "Rfc", dtsFactura.Tables["Receptor"].Rows[0]["Rfc"].ToString(), "");
            AgregaDatoCO(ref _cadena, "N", "C", "Nombre", dtsFactura.Tables["Receptor"].Rows[0]["RazonSocial"].ToString(), "");
            // The generic foreign RFC, checked in upper and lower case only, adds ResidenciaFiscal
            // taken from the receiver's Pais column.
            if (dtsFactura.Tables["Receptor"].Rows[0]["Rfc"].ToString() == "XEXX010101000" || dtsFactura.Tables["Receptor"].Rows[0]["Rfc"].ToString() == "xexx010101000")
                AgregaDatoCO(ref _cadena, "N", "C", "ResidenciaFiscal", dtsFactura.Tables["Receptor"].Rows[0]["Pais"].ToString(), "");
            // NumRegIdTrib is added only for the exact lowercase text "comercioexterior".
            if (Complemento == "comercioexterior")AgregaDatoCO(ref _cadena, "N", "C", "NumRegIdTrib", dtsFactura.Tables["Cfdi"].Rows[0]["NumRegIdTrib"].ToString(), "");
            AgregaDatoCO(ref _cadena, "S", "C", "UsoCFDI", dtsFactura.Tables["Cfdi"].Rows[0]["UsoCfdi"].ToString(), "");

            // Conceptos
            for (int i = 0; i < dtsFactura.Tables["Conceptos"].Rows.Count; i++) {
                // One block per Conceptos row, in row order. Each block holds its own taxes and,
                // for Educacion, its complement.
                AgregaDatoCO(ref _cadena, "S", "C", "ClaveProdserv", dtsFactura.Tables["Conceptos"].Rows[i]["ClaveProdServ"].ToString(), "");
                if (Complemento != "pagos")AgregaDatoCO(ref _cadena, "N", "C", "NoIdentificacion", dtsFactura.Tables["Conceptos"].Rows[i]["CodigoBarras"].ToString(), "");
                AgregaDatoCO(ref _cadena, "S", "N", "Cantidad", dtsFactura.Tables["Conceptos"].Rows[i]["Cantidad"].ToString(), "0");
                AgregaDatoCO(ref _cadena, "S", "C", "ClaveUnidad", dtsFactura.Tables["Conceptos"].Rows[i]["ClaveUnidad"].ToString(), "");
                if (Complemento != "pagos")AgregaDatoCO(ref _cadena, "N", "C", "Unidad", dtsFactura.Tables["Conceptos"].Rows[i]["UnidadMedida"].ToString(), "");
                // Descripcion and DescripcionComplementaria are joined with no separator, so
                // "Servicio" and " mensual" give "Servicio mensual" only if the second text starts
                // with a space.
                AgregaDatoCO(ref _cadena, "S", "C", "Descripcion", dtsFactura.Tables["Conceptos"].Rows[i]["Descripcion"].ToString() + dtsFactura.Tables["Conceptos"].Rows[i]["DescripcionComplementaria"].ToString(), "");
                AgregaDatoCO(ref _cadena, "S", "$", "ValorUnitario", dtsFactura.Tables["Conceptos"].Rows[i]["ValorUnitario"].ToString(), "0");
                AgregaDatoCO(ref _cadena, "S", "$", "Importe", dtsFactura.Tables["Conceptos"].Rows[i]["SubImporte"].ToString(), "0");
                if (Complemento != "pagos") AgregaDatoCO(ref _cadena, "N", "$", "Descuento", dtsFactura.Tables["Conceptos"].Rows[i]["Descuentos"].ToString(), "0");
                // Impuestos/Traslados - Impuestos/Retenidos
                if (Complemento != "pagos") {
                    DataTable _Traslados = new DataTable();
                    DataTable _Retenidos = new DataTable();

                    // Runs two queries per concept, one for transferred and one for withheld
                    // taxes. Each joins the document's tax lines to the tax catalogue and matches
                    // folio, article number and article code. Rows come back in whatever order the
                    // database returns them.
                    _Traslados = RegistroConsultado(out _Error, "SELECT id.Base, id.Importe, i.CodigoSAT AS Impuesto, i.TipoAplicacion AS TipoFactor, i.Monto AS TasaOCuota FROM [Tabla]Impuestos" + NombreDocumento + " id " +
                                                  "INNER JOIN [Tabla]impuestos i ON id.CodigoImpuesto=i.Codigo " +
                                                  "WHERE id.FolioDocumento='" + EscaparSql(FolioDocumento) + "' AND NumeroArticulo='" + EscaparSql(dtsFactura.Tables["Conceptos"].Rows[i]["NumeroArticulo"].ToString()) + "' AND CodigoArticulo='" + EscaparSql(dtsFactura.Tables["Conceptos"].Rows[i]["CodigoArticulo"].ToString()) + "' AND i.TipoImpuesto='Trasladado'");
                    _Retenidos = RegistroConsultado(out _Error, "SELECT id.Base, id.Importe, i.CodigoSAT AS Impuesto, i.TipoAplicacion AS TipoFactor, i.Monto AS TasaOCuota FROM [Tabla]Impuestos" + NombreDocumento + " id " +
                                                  "INNER JOIN [Tabla]impuestos i ON id.CodigoImpuesto=i.Codigo " +
                                                  "WHERE id.FolioDocumento='" + EscaparSql(FolioDocumento) + "' AND NumeroArticulo='" + EscaparSql(dtsFactura.Tables["Conceptos"].Rows[i]["NumeroArticulo"].ToString()) + "' AND CodigoArticulo='" + EscaparSql(dtsFactura.Tables["Conceptos"].Rows[i]["CodigoArticulo"].ToString()) + "'  AND i.TipoImpuesto='Retenido'");

                    // Transferred taxes are written before withheld ones, each as Base, Impuesto,
                    // TipoFactor and, unless exempt, TasaOCuota and Importe.
                    for (int j = 0; j < _Traslados.Rows.Count; j++) {
                        AgregaDatoCO(ref _cadena, "S", "$", "Base", _Traslados.Rows[j]["Base"].ToString(), "0");
                        AgregaDatoCO(ref _cadena, "S", "C", "Impuesto", _Traslados.Rows[j]["Impuesto"].ToString(), "");
                        AgregaDatoCO(ref _cadena, "S", "C", "TipoFactor", _Traslados.Rows[j]["TipoFactor"].ToString(), "");
                        // An "Exento" factor omits both TasaOCuota and Importe. Any other factor
                        // has its rate converted by TasaOCuota according to the factor type, then
                        // written with the "$6" code.
                        if (_Traslados.Rows[j]["TipoFactor"].ToString() != "Exento") {
                            AgregaDatoCO(ref _cadena, "S", "$6", "TasaOCuota", TasaOCuota(_Traslados.Rows[j]["TasaOCuota"].ToString(), _Traslados.Rows[j]["TipoFactor"].ToString()), "0");
                            AgregaDatoCO(ref _cadena, "S", "$", "Importe", _Traslados.Rows[j]["Importe"].ToString(), "0");
                        }
                    }

                    for (int j = 0; j < _Retenidos.Rows.Count; j++) {
                        AgregaDatoCO(ref _cadena, "S", "$", "Base", _Retenidos.Rows[j]["Base"].ToString(), "0");
                        AgregaDatoCO(ref _cadena, "S", "C", "Impuesto", _Retenidos.Rows[j]["Impuesto"].ToString(), "");
                        AgregaDatoCO(ref _cadena, "S", "C", "TipoFactor", _Retenidos.Rows[j]["TipoFactor"].ToString(), "");
                        if (_Retenidos.Rows[j]["TipoFactor"].ToString() != "Exento") {
                            AgregaDatoCO(ref _cadena, "S", "$6", "TasaOCuota", TasaOCuota(_Retenidos.Rows[j]["TasaOCuota"].ToString(), _Retenidos.Rows[j]["TipoFactor"].ToString()), "0");
                            AgregaDatoCO(ref _cadena, "S", "$", "Importe", _Retenidos.Rows[j]["Importe"].ToString(), "0");
                        }
                    }
                    // Runs only for the exact text "Educacion" and only outside pagos. It looks up
                    // the concept's row by its numeric Id, which is appended to the query
                    // unquoted.
                    if (Complemento == "Educacion") {
                        DataTable _Educacion = new DataTable();
                        _Educacion = RegistroConsultado(out _Error, "SELECT * FROM [Tabla]ComplementoEducacion WHERE IdDesglose=" + dtsFactura.Tables["Conceptos"].Rows[i]["Id"].ToString());
                        // Only the first matching row is used. With no row, nothing of the
                        // complement is written for that concept.
                        if (_Educacion.Rows.Count > 0) {
                            // The complement version is fixed at "1.0" here, not read from data.
                            AgregaDatoCO(ref _cadena, "S", "N", "Version", "1.0", "0");
                            AgregaDatoCO(ref _cadena, "S", "C", "NombreAlumno", _Educacion.Rows[0]["NombreAlumno"].ToString(), "0");
                            AgregaDatoCO(ref _cadena, "S", "C", "CURP", _Educacion.Rows[0]["CURP"].ToString(), "0");
                            AgregaDatoCO(ref _cadena, "S", "C", "NivelEducativo", _Educacion.Rows[0]["NivelEducativo"].ToString(), "0");
                            AgregaDatoCO(ref _cadena, "S", "C", "AutRVOE", _Educacion.Rows[0]["AutRVOE"].ToString(), "0");
                            AgregaDatoCO(ref _cadena, "N", "C", "RfcPago", _Educacion.Rows[0]["RfcPago"].ToString(), "0");
                        }
                    }
                }

            }
            // Impuestos
            if (Complemento != "pagos") {
                // At document level withheld taxes come first, as Impuesto and Importe pairs,
                // followed by one TotalImpuestosRetenidos. This is the reverse of the per-concept
                // order.
                for (int i = 0; i < dtsFactura.Tables["Retenciones"].Rows.Count; i++) {
                    AgregaDatoCO(ref _cadena, "S", "C", "Impuesto", dtsFactura.Tables["Retenciones"].Rows[i]["Impuesto"].ToString(), "0");
                    AgregaDatoCO(ref _cadena, "S", "$", "Importe", dtsFactura.Tables["Retenciones"].Rows[i]["Importe"].ToString(), "");
                }
                // The total is written only when at least one withholding row exists. Its value
                // comes from Documento.ImpuestosRetenidos, not from summing the rows above.
                if (dtsFactura.Tables["Retenciones"].Rows.Count > 0) AgregaDatoCO(ref _cadena, "S", "$", "TotalImpuestosRetenidos", dtsFactura.Tables["Documento"].Rows[0]["ImpuestosRetenidos"].ToString(), "");

                // Si es necesario agregar los comprobantes traslados
                for (int i = 0; i < dtsFactura.Tables["Traslados"].Rows.Count; i++) {
                    AgregaDatoCO(ref _cadena, "S", "C", "Impuesto", dtsFactura.Tables["Traslados"].Rows[i]["Impuesto"].ToString(), "0");
                    AgregaDatoCO(ref _cadena, "S", "C", "Tipofactor", dtsFactura.Tables["Traslados"].Rows[i]["TipoFactor"].ToString(), "");
                    AgregaDatoCO(ref _cadena, "S", "$6", "Tasaocuota", TasaOCuota(dtsFactura.Tables["Traslados"].Rows[i]["TasaOCuota"].ToString(), dtsFactura.Tables["Traslados"].Rows[i]["TipoFactor"].ToString()), "");
                    AgregaDatoCO(ref _cadena, "S", "$", "Importe", dtsFactura.Tables["Traslados"].Rows[i]["Importe"].ToString(), "");
                }
                if (dtsFactura.Tables["Traslados"].Rows.Count > 0) {
                    AgregaDatoCO(ref _cadena, "S", "$", "TotalImpuestosTrasladados", dtsFactura.Tables["Documento"].Rows[0]["ImpuestosTrasladados"].ToString(), "");
                }
            }
            #region Complementos
            // Si es necesario agregar los complementos
            if (Complemento !="") {
                // The payment complement reads only the first Pagos row. Monto is not taken from
                // that row: it is the database sum of AbonoTotal over all collections linked to
                // FolioDocumento.
                if (Complemento == "pagos") {
                    // DatoTablas returns a string, which is handed unchanged to the Monto field
                    // below.
                    string sAbonoTotal = DatoTablas("SELECT SUM(AbonoTotal) AS AbonoTotal FROM [Tabla]cobroscfdi F INNER JOIN [Tabla]cobros C ON F.FolioCobro = C.Folio WHERE  FolioCobrocfdi = '" + EscaparSql(FolioDocumento) + "' ");
                    AgregaDatoCO(ref _cadena, "S", "N", "Version", dtsFactura.Tables["Pagos"].Rows[0]["Version"].ToString(), "0");
                    DateTime _FechaPago = Convert.ToDateTime(dtsFactura.Tables["Pagos"].Rows[0]["Fecha"].ToString());
                    AgregaDatoCO(ref _cadena, "S", "D", "FechaPago", _FechaPago.ToString("yyyy-MM-ddTHH:mm:ss"), "0");
                    AgregaDatoCO(ref _cadena, "S", "C", "FormaDePagoP", dtsFactura.Tables["Pagos"].Rows[0]["FormatoPago"].ToString(), "0");
                    AgregaDatoCO(ref _cadena, "S", "C", "MonedaP", dtsFactura.Tables["Pagos"].Rows[0]["CodigoMoneda"].ToString(), "0");
                    // TipoCambioP is written only when the payment currency is neither MXN nor
                    // XXX.
                    if (dtsFactura.Tables["Pagos"].Rows[0]["CodigoMoneda"].ToString() != "MXN" && dtsFactura.Tables["Pagos"].Rows[0]["CodigoMoneda"].ToString() != "XXX")
                        AgregaDatoCO(ref _cadena, "N", "$6", "TipoCambioP", dtsFactura.Tables["Pagos"].Rows[0]["TipoCambio"].ToString(), "0");
                    AgregaDatoCO(ref _cadena, "S", "$", "Monto", sAbonoTotal, "0");
                    AgregaDatoCO(ref _cadena, "N", "C", "NumOperacion", dtsFactura.Tables["Pagos"].Rows[0]["NumOperacion"].ToString(), "0");

                    // Ordenante and Beneficiario are optional. Each contributes its first row only
                    // when the table has rows.
                    if (dtsFactura.Tables["Ordenante"].Rows.Count > 0) {
                        AgregaDatoCO(ref _cadena, "N", "C", "RfcEmisorCtaOrd", dtsFactura.Tables["Ordenante"].Rows[0]["RFC"].ToString(), "0");
                        AgregaDatoCO(ref _cadena, "N", "C", "NomBancoOrdExt", dtsFactura.Tables["Ordenante"].Rows[0]["NombreBanco"].ToString(), "0");
                        AgregaDatoCO(ref _cadena, "N", "C", "CtaOrdenante", dtsFactura.Tables["Ordenante"].Rows[0]["NumeroCuenta"].ToString(), "0");
                    }
                    if (dtsFactura.Tables["Beneficiario"].Rows.Count > 0) {
                        AgregaDatoCO(ref _cadena, "N", "C", "RfcEmisorCtaBen", dtsFactura.Tables["Beneficiario"].Rows[0]["RFC"].ToString(), "0");
                        AgregaDatoCO(ref _cadena, "N", "C", "CtaBeneficiario", dtsFactura.Tables["Beneficiario"].Rows[0]["NumeroCuenta"].ToString(), "0");
                    }

                    AgregaDatoCO(ref _cadena, "N", "C", "TipoCadPago", dtsFactura.Tables["Pagos"].Rows[0]["TipoCadPago"].ToString(), "0");
                    AgregaDatoCO(ref _cadena, "N", "C", "CertPago", dtsFactura.Tables["Pagos"].Rows[0]["CertPago"].ToString(), "0");
                    AgregaDatoCO(ref _cadena, "N", "C", "CadPago", dtsFactura.Tables["Pagos"].Rows[0]["CadPago"].ToString(), "0");
                    AgregaDatoCO(ref _cadena, "N", "C", "SelloPago", dtsFactura.Tables["Pagos"].Rows[0]["SelloPago"].ToString(), "0");

                    // Writes one block per related document, in row order.
                    for (int i = 0; i < dtsFactura.Tables["DoctoRelacionado"].Rows.Count; i++) {
                        AgregaDatoCO(ref _cadena, "S", "N", "IdDocumento", dtsFactura.Tables["DoctoRelacionado"].Rows[i]["IdDocumento"].ToString(), "0");
                        AgregaDatoCO(ref _cadena, "N", "C", "Serie", dtsFactura.Tables["DoctoRelacionado"].Rows[i]["Serie"].ToString(), "0");
                        try {
                            // Here the series is replaced by a single space, not removed. Folio
                            // "A123" with Serie "A" yields " 123", and an empty Serie falls to the
                            // catch, which writes the folio unchanged.
                            AgregaDatoCO(ref _cadena, "N", "C", "Folio", dtsFactura.Tables["DoctoRelacionado"].Rows[i]["Folio"].ToString().Replace(dtsFactura.Tables["DoctoRelacionado"].Rows[i]["Serie"].ToString()," "), "0");
                        } catch {
                            AgregaDatoCO(ref _cadena, "N", "C", "Folio", dtsFactura.Tables["DoctoRelacionado"].Rows[i]["Folio"].ToString(), "0");
                        }
                        AgregaDatoCO(ref _cadena, "S", "C", "MonedaDR", dtsFactura.Tables["DoctoRelacionado"].Rows[i]["CodigoMoneda"].ToString(), "0");
                        // TipoCambioDR is skipped only for MXN, unlike TipoCambioP, which is also
                        // skipped for XXX.
                        if (dtsFactura.Tables["DoctoRelacionado"].Rows[i]["CodigoMoneda"].ToString() != "MXN") AgregaDatoCO(ref _cadena, "N", "$6", "TipoCambioDR", dtsFactura.Tables["DoctoRelacionado"].Rows[i]["TipoCambio"].ToString(), "0");
                        AgregaDatoCO(ref _cadena, "S", "C", "MetodoDePagoDR", dtsFactura.Tables["DoctoRelacionado"].Rows[i]["MetodoDePago"].ToString(), "0");
                        AgregaDatoCO(ref _cadena, "N", "N", "NumParcialidad", dtsFactura.Tables["DoctoRelacionado"].Rows[i]["NumParcialidad"].ToString(), "0");
                        AgregaDatoCO(ref _cadena, "N", "$", "ImpSaldoAnt", dtsFactura.Tables["DoctoRelacionado"].Rows[i]["ImpSaldoAnt"].ToString(), "0");
                        AgregaDatoCO(ref _cadena, "N", "$", "ImpPagado", dtsFactura.Tables["DoctoRelacionado"].Rows[i]["ImpPagado"].ToString(), "0");
                        AgregaDatoCO(ref _cadena, "S", "$", "ImpSaldoInsoluto", dtsFactura.Tables["DoctoRelacionado"].Rows[i]["ImpSaldoInsoluto"].ToString(), "0");
                    }
                }
                if (Complemento == "Donatarias") {
                    // The authorization date is written date-only (yyyy-MM-dd), and the complement
                    // version is fixed at "1.1".
                    DateTime _FechaAutoDona = Convert.ToDateTime(dtsFactura.Tables["Cfdi"].Rows[0]["FechaAutorizacion"]);
                    string _VersionDona = "1.1";
                    AgregaDatoCO(ref _cadena, "S", "N", "Version", _VersionDona, "0");
                    AgregaDatoCO(ref _cadena, "S", "C", "NoAutorizacion", dtsFactura.Tables["Cfdi"].Rows[0]["NoAutorizacion"].ToString(), "0");
                    AgregaDatoCO(ref _cadena, "S", "D", "FechaAutorizacion", _FechaAutoDona.ToString("yyyy-MM-dd"), "0");
                    AgregaDatoCO(ref _cadena, "S", "C", "Leyenda", dtsFactura.Tables["Cfdi"].Rows[0]["leyenda"].ToString(), "0");
                }
                // The local-tax totals come from the first ImpuestosLocales row. They are followed
                // by each local withholding and then each local transfer, three fields per row.
                if (Complemento == "ImpuestoLocal") {
                    AgregaDatoCO(ref _cadena, "S", "N", "Version", "1.0", "0");
                    AgregaDatoCO(ref _cadena, "S", "$", "TotaldeRetenciones", dtsFactura.Tables["ImpuestosLocales"].Rows[0]["RetencionLocalTotal"].ToString(), "0");
                    AgregaDatoCO(ref _cadena, "S", "$", "TotaldeTraslados", dtsFactura.Tables["ImpuestosLocales"].Rows[0]["TrasladoLocalTotal"].ToString(), "0");
                    for (int i = 0; i < dtsFactura.Tables["RetencionesLocales"].Rows.Count; i++) {
                        AgregaDatoCO(ref _cadena, "S", "C", "ImpLocRetenido", dtsFactura.Tables["RetencionesLocales"].Rows[i]["NomImpLocal"].ToString(), "0");
                        AgregaDatoCO(ref _cadena, "S", "$", "TasadeRetencion", dtsFactura.Tables["RetencionesLocales"].Rows[i]["RetencionLocal"].ToString(), "0");
                        AgregaDatoCO(ref _cadena, "S", "$", "Importe", dtsFactura.Tables["RetencionesLocales"].Rows[i]["RetencionLocalTotal"].ToString(), "0");
                    }
                    for (int i = 0; i < dtsFactura.Tables["TrasladosLocales"].Rows.Count; i++) {
                        AgregaDatoCO(ref _cadena, "S", "C", "ImpLocTrasladado", dtsFactura.Tables["TrasladosLocales"].Rows[i]["NomImpLocal"].ToString(), "0");
                        AgregaDatoCO(ref _cadena, "S", "$", "TasadeTraslado", dtsFactura.Tables["TrasladosLocales"].Rows[i]["TrasladoLocal"].ToString(), "0");
                        AgregaDatoCO(ref _cadena, "S", "$", "Importe", dtsFactura.Tables["TrasladosLocales"].Rows[i]["TrasladoLocalTotal"].ToString(), "0");
                    }
                }
                if (Complemento == "iedu") {

                }
                if (Complemento == "ComercioExterior") {
                }
            }
            #endregion
            // Closes the string with the trailing pipe of the original-string format.
            _cadena += "|";
            return _cadena;
        }

        #endregion Cadena original             

        #region Timbrado
        /// <summary>
        /// Stamps an XML invoice and returns the stamped XML as a stream. Success leaves Error
        /// empty and XmlTimbrado set. A service error sets Error and leaves XmlTimbrado null. Any
        /// provider other than SW, or an unexpected status, leaves both empty, so callers must
        /// check XmlTimbrado for null as well as Error.
        /// </summary>
        public void Timbrado(out string Error, out MemoryStream XmlTimbrado, byte[] XmlOriginal, string RfcEmisor, string TipoTimbrado) {

            // The provider name decides the path; only "SW" has any effect here.
            string sProveedorTimbrado = ProveedordeTimbrado();
            Error = "";
            XmlTimbrado = null;
            if (sProveedorTimbrado == "Defacture") {
            }
            if (sProveedorTimbrado == "SW") {

                #region Ejemplo servicio SW
                Byte[] ArchivoTimbrado;
                // "Prueba" targets the SW test endpoint with fixed test credentials. Any other
                // value uses the production endpoint, with user and password read from the
                // UsuarioSW and ContrasenaSW app settings.
                if (TipoTimbrado == "Prueba") {
                    try {
                        //Seguridad
                        SW.Services.Authentication.Authentication _servicio = new SW.Services.Authentication.Authentication("http://services.test.sw.com.mx", "demo", "123456789");
                        // Requests an authentication token before the stamp client is created.
                        SW.Services.Authentication.AuthResponse _token = _servicio.GetToken();
                        //Timbrado
                        SW.Services.Stamp.Stamp _Stamp = new SW.Services.Stamp.Stamp("http://services.test.sw.com.mx", "demo", "123456789");
                        // The input bytes are decoded as UTF-8, so XmlOriginal must hold UTF-8
                        // text for the service to get the right characters.
                        string _XmlOriginal = System.Text.Encoding.UTF8.GetString(XmlOriginal);
                        SW.Services.Stamp.StampResponseV4 _XmlTimbrado = _Stamp.TimbrarV4(_XmlOriginal, false);
                        // On success the stamped CFDI text is re-encoded as UTF-8 and wrapped in a
                        // new MemoryStream positioned at 0.
                        if (_XmlTimbrado.status == "success") {
                            ArchivoTimbrado = System.Text.Encoding.UTF8.GetBytes(_XmlTimbrado.data.cfdi);
                            System.IO.MemoryStream _msArchivoTimbrado = new System.IO.MemoryStream(ArchivoTimbrado);
                            XmlTimbrado = _msArchivoTimbrado;
                            Error = "";
                        } else if (_XmlTimbrado.status == "error") {
                            // Error 307 means the document was already stamped. Its messageDetail
                            // is returned as the stamped XML, and Error stays empty from its
                            // initial value, so the caller treats it like a success.
                            if (_XmlTimbrado.message.Contains("307. El comprobante contiene un timbre previo.")) {
                                ArchivoTimbrado = System.Text.Encoding.UTF8.GetBytes(_XmlTimbrado.messageDetail);
                                System.IO.MemoryStream _msArchivoTimbrado = new System.IO.MemoryStream(ArchivoTimbrado);
                                XmlTimbrado = _msArchivoTimbrado;
                            } else Error = _XmlTimbrado.message + " \n" + _XmlTimbrado.messageDetail;
                        }
                    } catch (Exception ex) {
                        // Exceptions from authentication, stamping or encoding are turned into an
                        // "Error: " text instead of propagating.
                        XmlTimbrado = null;
                        Error = "Error: " + ex.Message;
                        return;
                    }

                } else {
                    try {
                        //Seguridad
                        SW.Services.Authentication.Authentication _servicio = new SW.Services.Authentication.Authentication("http://services.sw.com.mx", System.Configuration.ConfigurationManager.AppSettings["UsuarioSW"], System.Configuration.ConfigurationManager.AppSettings["ContrasenaSW"]);
                        SW.Services.Authentication.AuthResponse _token = _servicio.GetToken();
                        //Timbrado
                        SW.Services.Stamp.Stamp _Stamp = new SW.Services.Stamp.Stamp("http://services.sw.com.mx", System.Configuration.ConfigurationManager.AppSettings["UsuarioSW"], System.Configuration.ConfigurationManager.AppSettings["ContrasenaSW"]);
                        // Same flow as the test branch, against the production endpoint.
                        string _XmlOriginal = System.Text.Encoding.UTF8.GetString(XmlOriginal);
                        SW.Services.Stamp.StampResponseV4 _XmlTimbrado = _Stamp.TimbrarV4(_XmlOriginal, false);
                        if (_XmlTimbrado.status == "success") {
                            ArchivoTimbrado = System.Text.Encoding.UTF8.GetBytes(_XmlTimbrado.data.cfdi);
                            System.IO.MemoryStream _msArchivoTimbrado = new System.IO.MemoryStream(ArchivoTimbrado);
                            XmlTimbrado = _msArchivoTimbrado;
                            Error = "";
                        } else if (_XmlTimbrado.status == "error") {
                            // As in the test branch, an already-stamped response returns its
                            // messageDetail as the XML.
                            if (_XmlTimbrado.message.Contains("307. El comprobante contiene un timbre previo.")) {
                                ArchivoTimbrado = System.Text.Encoding.UTF8.GetBytes(_XmlTimbrado.messageDetail);
                                System.IO.MemoryStream _msArchivoTimbrado = new System.IO.MemoryStream(ArchivoTimbrado);
                                XmlTimbrado = _msArchivoTimbrado;
                            } else Error = _XmlTimbrado.message + " \n" + _XmlTimbrado.messageDetail;
                        }
                    } catch (Exception ex) {
                        // Exceptions are reported through Error rather than thrown.
                        XmlTimbrado = null;
                        Error = "Error: " + ex.Message;
                        return;
                    }
                }
                #endregion
            }
        }
        #endregion Timbrado

        #region ActualizarDocumento
        /// <summary>
        /// Stores a stamped CFDI against its document in three statements: seal and certificate
        /// data, then the raw XML, then the document status. CobroCfdi documents write to the
        /// cfdiemitidosCobros table, and CreditoCliente documents match on FolioCredito instead of
        /// FolioFactura.
        /// </summary>
        public void ActualizarDocumento(string IdDocumento, MemoryStream ArchivoXml, string TipoTimbrado, string NombreDocumento) {
            string _Error = "";
            string _SufijoTabla ="";
            string _Tipo = "FolioFactura";
            // Only these two spellings are recognized; other casings fall back to the plain table
            // or the FolioFactura column.
            if (NombreDocumento == "CobroCfdi" || NombreDocumento == "cobrocfdi") _SufijoTabla = "Cobros";
            if (NombreDocumento == "CreditoCliente" || NombreDocumento == "creditocliente") _Tipo = "FolioCredito";
            try {

                DataSet dtsArchivo = new DataSet();
                // Copies the whole stream into a byte array for the binary update. The position is
                // reset before reading and again afterwards, because Read advances it and ReadXml
                // must start at the beginning.
                Byte[] _ArchivoDB= new Byte[ArchivoXml.Length];
                ArchivoXml.Position = 0;
                ArchivoXml.Read(_ArchivoDB, 0, (int)ArchivoXml.Length);
                ArchivoXml.Position = 0;
                // ReadXml infers tables from element names, so the stamped XML must contain
                // Comprobante and TimbreFiscalDigital elements. If either is missing, the lookups
                // below throw.
                dtsArchivo.ReadXml(ArchivoXml);

                // Every value is trimmed before storage, and only the first row of each table is
                // read.
                string _Sello = dtsArchivo.Tables["Comprobante"].Rows[0]["sello"].ToString().Trim();
                string _SelloSAT = dtsArchivo.Tables["TimbreFiscalDigital"].Rows[0]["selloSAT"].ToString().Trim();
                string _NoCertificado = dtsArchivo.Tables["Comprobante"].Rows[0]["noCertificado"].ToString().Trim();
                string _NoCertificadoSAT = dtsArchivo.Tables["TimbreFiscalDigital"].Rows[0]["noCertificadoSAT"].ToString().Trim();
                string _Certificado = dtsArchivo.Tables["Comprobante"].Rows[0]["certificado"].ToString().Trim();               
                string _UUID = dtsArchivo.Tables["TimbreFiscalDigital"].Rows[0]["UUID"].ToString().Trim();               
                string _fecha = dtsArchivo.Tables["TimbreFiscalDigital"].Rows[0]["FechaTimbrado"].ToString().Trim();
                // Updates the emitted-CFDI row matched by the folio column chosen above. The table
                // suffix is spliced in unquoted, and each quoted value passes through EscaparSql.
                RegistroModificado(out _Error, "UPDATE [Tabla]cfdiemitidos" + _SufijoTabla + " SET " +
                   "Sello='" + EscaparSql(_Sello) + "'," +
                   "SelloSAT='" + EscaparSql(_SelloSAT) + "'," +
                   "NoCertificado='" + EscaparSql(_NoCertificado) + "'," +
                   "NoCertificadoSAT='" + EscaparSql(_NoCertificadoSAT) + "'," +
                   "Certificado='" + EscaparSql(_Certificado) + "'," +
                   "UUID='" + EscaparSql(_UUID) + "', " +
                   "FechaTimbrado='" + EscaparSql(_fecha) + "' " +
                   "WHERE " + _Tipo + "='" + EscaparSql(IdDocumento) + "'", "");
                // The XML bytes go in as the @Datos parameter rather than as SQL text.
                InsertarArchivo(out _Error, "UPDATE [Tabla]cfdiemitidos" + _SufijoTabla + " SET CfdiXml=@Datos WHERE " + _Tipo + "='" + EscaparSql(IdDocumento) + "'", _ArchivoDB);
        
                // The status is set to the TipoTimbrado text on the documento table named by
                // NombreDocumento, matched by Folio.
                RegistroModificado(out _Error, "UPDATE [Tabla]documento" + NombreDocumento + " SET Estado='" + EscaparSql(TipoTimbrado) + "' WHERE Folio='" + EscaparSql(IdDocumento) + "'", "");
            } catch {
                throw;
            }
        }
        #endregion ActualizarDocumento

        /// <summary>
        /// Doubles every single quote so the value fits inside a quoted SQL literal: O'Neil becomes
        /// O''Neil. A null input returns null, and callers concatenate that as an empty piece of
        /// text.
        /// </summary>
        private static string EscaparSql(string valor) {
            return valor == null ? null : valor.Replace("'", "''");
        }
    }
}
