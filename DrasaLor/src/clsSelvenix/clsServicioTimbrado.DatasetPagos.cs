/*
 * Turns a semicolon-separated text of "Key:Value" fields into a DataSet of six string-only tables:
 * DocumentoCobroCfdi, DesgloseCobrocfdi, CfdiEmitidosCobros, FacturasAbonar, Complemento and
 * cobrocfdi. CrearDatasetPagos first declares the full schema and creates one detached row per
 * table, except FacturasAbonar. It then parses the text into those rows, attaches them, and fills
 * one FacturasAbonar row per listed folio from database lookups made through RegistroConsultado
 * and DatoTablas. Next it resets the header amounts and asks ComprobarPagos to check the data,
 * returning early with a message in Error if anything is reported. Otherwise it overwrites several
 * header and CfdiEmitidosCobros columns with fixed or looked-up values before returning the
 * DataSet.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Data;
using System.Net.Mail;
using System.Xml.Serialization;
using Ionic.Zip;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Data.Odbc;
using System.Web.UI;
using Microsoft.Reporting.WebForms;

namespace DrasaLor.clsSelvenix
{
public partial class clsServicioTimbrado : System.Web.UI.Page
{
    /// <summary>
    /// The DataSet is returned on every path, so callers must inspect Error rather than the return
    /// value. Error starts empty and is overwritten by each invoice lookup. It is replaced by a
    /// "missing or incorrect data" message only when ComprobarPagos returns a non-empty string.
    /// </summary>
    private DataSet CrearDatasetPagos(out string Error, string Pago)
    {
        DataSet ds = new DataSet();
        Error = "";
        // Header table. Its column names double as the keys matched in the parsing loop. A key
        // listed in a condition below with no column of that name here makes the indexed
        // assignment throw, so keys and columns must be renamed together.
        ds.Tables.Add("DocumentoCobroCfdi");
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Folio", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Serie", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FolioAleatorio", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FolioRecurrente", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FolioUnicoDocumentos", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FolioCotizacion", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FolioVentaCompra", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FolioDevolucion", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FolioFactura", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FolioCredito", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FolioSalidaEntrada", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FolioNomina", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FolioAsociado", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("NombreValidacion", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FechaDocumento", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FechaPrometido", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FechaEntregado", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FechaVencimiento", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FechaIntereses", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FechaNotificacion", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("CondicionPago", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("DiasCredito", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("CodigoPromocion", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("CodigoMoneda", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("TipoCambio", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("DesglosarPrecio", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("ReceptorFacturacion", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("SucursalFacturacion", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("CodigoRemitente", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("SucursalRemitente", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("CodigoDestinatario", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("SucursalDestinatario", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Observaciones", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("CorreoEnvio", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("CodigoEquipo", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("DescripcionFallo", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("SubImporte", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("DescuentoGeneral", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("TipoDescuento", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("DescuentoIndividual", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Importe", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("ImpuestosTrasladados", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("ImpuestosRetenidos", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Total", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Abonos", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Devoluciones", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Intereses", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Saldo", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("TotalLetra", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Adicional1", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Adicional2", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Adicional3", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Adicional4", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Adicional5", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Ubicacion", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("Estado", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FechaCreacion", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("UsuarioCreacion", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("FechaModificacion", typeof(string));
        ds.Tables["DocumentoCobroCfdi"].Columns.Add("UsuarioModificacion", typeof(string));
        // Concept-line table. Nothing from Pago is written here; its single row is filled with
        // constants after parsing.
        ds.Tables.Add("DesgloseCobrocfdi");
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("FolioDocumento", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("NumeroArticulo", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("CodigoArticulo", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("Cantidad", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("UnidadMedida", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("VentaPorCaja", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("DescripcionComplementaria", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("ValorUnitario", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("Descuento", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("TipoDescuento", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("SubImporte", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("Descuentos", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("Importe", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("ImpuestosTrasladados", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("ImpuestosRetenidos", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("Total", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("FechaReferencia", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("Actualizados", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("Validados", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("Costo", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("Tecnico", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("Estado", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("FechaCreacion", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("UsuarioCreacion", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("FechaModificacion", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("UsuarioModificacion", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("kit", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("ClaveProdServ", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("ClaveUnidad", typeof(string));
        ds.Tables["DesgloseCobrocfdi"].Columns.Add("NoIdentificacion", typeof(string));
        // CfdiEmitidosCobros table. Folio, FolioFactura, FolioCredito and FolioNomina are both
        // header keys and keys of this table, so one input field sets both rows.
        ds.Tables.Add("CfdiEmitidosCobros");
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("FolioFactura", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("FolioCredito", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("FolioNomina", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("CfdiXml", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("AcuseXml", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("Version", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("Serie", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("Folio", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("FechaTimbrado", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("FormaDePago", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("UUID", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("MotivoDescuento", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("MetodoDePago", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("TipoDeComprobante", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("NoAutorizacion", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("FechaAutorizacion", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("Leyenda", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("FolioFiscalOriginal", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("SerieFolioFiscalOriginal", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("FechaFolioFiscalOriginal", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("MontoFolioFiscalOriginal", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("Sello", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("NoCertificado", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("Certificado", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("CondicionesDePago", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("LugarExpedicion", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("Confirmacion", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("TipoDeRelacion", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("UUIDRelacionado", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("RegimenFiscal", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("ResidenciaFiscal", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("NumRegIdTrib", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("UsoCFDI", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("TipoFactor", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("TasaOCuota", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("NumeroPedimento", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("NumeroCuentaPredial", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("Complemento", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("SelloSAT", typeof(string));
        ds.Tables["CfdiEmitidosCobros"].Columns.Add("NoCertificadoSAT", typeof(string));
        // One row per folio listed under the FolioFacturaPago key. Apart from FolioRecibido, its
        // columns are filled only by the database lookups further down.
        ds.Tables.Add("FacturasAbonar");
        ds.Tables["FacturasAbonar"].Columns.Add("FolioRecibido", typeof(string));
        ds.Tables["FacturasAbonar"].Columns.Add("Folio", typeof(string));
        ds.Tables["FacturasAbonar"].Columns.Add("FolioVentaCompra", typeof(string));
        ds.Tables["FacturasAbonar"].Columns.Add("UUID", typeof(string));
        ds.Tables["FacturasAbonar"].Columns.Add("ReceptorFacturacion", typeof(string));
        ds.Tables["FacturasAbonar"].Columns.Add("SucursalFacturacion", typeof(string));
        ds.Tables["FacturasAbonar"].Columns.Add("FechaDocumento", typeof(string));
        ds.Tables["FacturasAbonar"].Columns.Add("Saldo", typeof(string));
        ds.Tables["FacturasAbonar"].Columns.Add("Abonos", typeof(string));
        ds.Tables["FacturasAbonar"].Columns.Add("CorreoEnvio", typeof(string));
        ds.Tables["FacturasAbonar"].Columns.Add("Estado", typeof(string));
        ds.Tables["FacturasAbonar"].Columns.Add("CodigoMoneda", typeof(string));
        ds.Tables["FacturasAbonar"].Columns.Add("MetodoDePago", typeof(string));
        ds.Tables["FacturasAbonar"].Columns.Add("FormaDePago", typeof(string));
        // Complemento table. CodigoMoneda, TipoCambio and Observaciones are also header keys, so
        // each of those fields lands in both this row and the header row.
        ds.Tables.Add("Complemento");
        ds.Tables["Complemento"].Columns.Add("FormaDePago", typeof(string));
        ds.Tables["Complemento"].Columns.Add("Monto", typeof(string));
        ds.Tables["Complemento"].Columns.Add("CodigoMoneda", typeof(string));
        ds.Tables["Complemento"].Columns.Add("TipoCambio", typeof(string));
        ds.Tables["Complemento"].Columns.Add("Observaciones", typeof(string));
        // Of these columns, only TipoCadPago, CertPago, CadPago and SelloPago receive values in
        // this method; the rest stay DBNull.
        ds.Tables.Add("cobrocfdi");
        ds.Tables["cobrocfdi"].Columns.Add("Folio", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("FolioCobrocfdi", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("FolioCobro", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("CodigoBancoOrdenante", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("CodigoBancoBeneficiario", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("version", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("NumOperacion", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("TipoCadPago", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("CertPago", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("CadPago", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("SelloPago", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("IdDocumento", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("NumParcialidad", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("ImpSaldoAnt", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("ImpPagado", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("ImpSaldoInsoluto", typeof(string));
        ds.Tables["cobrocfdi"].Columns.Add("FolioDocumentoRelacionado", typeof(string));
        // NewRow gives each row its table's schema but leaves it detached until Rows.Add after the
        // loop, so parsing can fill columns freely. FacturasAbonar gets no row here because it can
        // receive any number of rows.
        DataTable Documento = ds.Tables["DocumentoCobroCfdi"];
        DataRow row = Documento.NewRow();
        DataTable Desglose = ds.Tables["DesgloseCobrocfdi"];
        DataRow row2 = Desglose.NewRow();
        DataTable CfdiEmitidos = ds.Tables["CfdiEmitidosCobros"];
        DataRow row3 = CfdiEmitidos.NewRow();
        DataTable FacturasAbonar = ds.Tables["FacturasAbonar"];
        DataTable Complemento = ds.Tables["Complemento"];
        DataRow row4 = Complemento.NewRow();
        DataTable cobrocfdi = ds.Tables["cobrocfdi"];
        DataRow row5 = cobrocfdi.NewRow();

        // Each ';' piece is split on ':' into a key and a value. Spaces are stripped from the key
        // only, and the value is kept as is. Unknown keys are ignored, and a repeated key
        // overwrites the earlier value. Example: "Folio:15; Serie:A" yields the key "Folio" with
        // value "15", then the key "Serie" (from " Serie") with value "A".
        string[] campos = Pago.Split(';');
        for (int i = 0; i < campos.Length; i++)
        {
            string[] campo = campos[i].Split(':');
            // Header keys. Each key is checked against all four blocks in turn, so a key such as
            // FolioFactura or CodigoMoneda can fill several rows in one pass.
            if (campo[0].Replace(" ", "") == "Folio" || campo[0].Replace(" ", "") == "FolioAleatorio" || campo[0].Replace(" ", "") == "FolioRecurrente" || campo[0].Replace(" ", "") == "FolioUnicoDocumentos" || campo[0].Replace(" ", "") == "FolioCotizacion" || campo[0].Replace(" ", "") == "FolioVentaCompra" || campo[0].Replace(" ", "") == "FolioDevolucion" || campo[0].Replace(" ", "") == "FolioFactura" || campo[0].Replace(" ", "") == "FolioCredito" || campo[0].Replace(" ", "") == "FolioSalidaEntrada" || campo[0].Replace(" ", "") == "FolioNomina" || campo[0].Replace(" ", "") == "FolioAsociado" || campo[0].Replace(" ", "") == "NombreValidacion" || campo[0].Replace(" ", "") == "FechaDocumento" || campo[0].Replace(" ", "") == "FechaPrometido" || campo[0].Replace(" ", "") == "FechaEntregado" || campo[0].Replace(" ", "") == "FechaVencimiento" || campo[0].Replace(" ", "") == "FechaIntereses" || campo[0].Replace(" ", "") == "FechaNotificacion" || campo[0].Replace(" ", "") == "CondicionPago" || campo[0].Replace(" ", "") == "DiasCredito" || campo[0].Replace(" ", "") == "CodigoPromocion" || campo[0].Replace(" ", "") == "CodigoMoneda" || campo[0].Replace(" ", "") == "TipoCambio" || campo[0].Replace(" ", "") == "DesglosarPrecio" || campo[0].Replace(" ", "") == "ReceptorFacturacion" || campo[0].Replace(" ", "") == "SucursalFacturacion" || campo[0].Replace(" ", "") == "CodigoRemitente" || campo[0].Replace(" ", "") == "SucursalRemitente" || campo[0].Replace(" ", "") == "CodigoDestinatario" || campo[0].Replace(" ", "") == "SucursalDestinatario" || campo[0].Replace(" ", "") == "Observaciones" || campo[0].Replace(" ", "") == "CorreoEnvio" || campo[0].Replace(" ", "") == "CodigoEquipo" || campo[0].Replace(" ", "") == "DescripcionFallo" || campo[0].Replace(" ", "") == "SubImporte" || campo[0].Replace(" ", "") == "DescuentoGeneral" || campo[0].Replace(" ", "") == "TipoDescuento" || campo[0].Replace(" ", "") == "DescuentoIndividual" || campo[0].Replace(" ", "") == "Importe" || campo[0].Replace(" ", "") == "ImpuestosTrasladados" || campo[0].Replace(" ", "") == "ImpuestosRetenidos" || campo[0].Replace(" ", "") == "Total" || campo[0].Replace(" ", "") == "Abonos" || campo[0].Replace(" ", "") == "Devoluciones" || campo[0].Replace(" ", "") == "Intereses" || campo[0].Replace(" ", "") == "Saldo" || campo[0].Replace(" ", "") == "TotalLetra" || campo[0].Replace(" ", "") == "Adicional1" || campo[0].Replace(" ", "") == "Adicional2" || campo[0].Replace(" ", "") == "Adicional3" || campo[0].Replace(" ", "") == "Adicional4" || campo[0].Replace(" ", "") == "Adicional5" || campo[0].Replace(" ", "") == "Ubicacion" || campo[0].Replace(" ", "") == "Estado")
            {
                // Values of date keys may contain ':' themselves and are split into extra pieces,
                // so pieces 1..n are joined back with ':'. Example: "FechaDocumento:A:B:C" splits
                // into four pieces and is stored as "A:B:C". Other keys keep only campo[1], so
                // "Observaciones:a:b" stores just "a".
                if (campo[0].Replace(" ", "").Contains("Fecha"))
                {
                    string fecha = "";
                    for (int x = 1; x < campo.Length; x++)
                    {
                        if (x == campo.Length - 1)
                            fecha += campo[x];
                        else
                            fecha += campo[x] + ":";
                    }
                    row[campo[0].Replace(" ", "")] = fecha;
                }
                else if (campo[0].Replace(" ", "") == "CorreoEnvio" && i + 1 < campos.Length && campos[i + 1].Contains("@"))
                {
                    row[campo[0].Replace(" ", "")] = campo[1] + ";" + campos[i + 1];
                }
                else
                    row[campo[0].Replace(" ", "")] = campo[1];
            }

            // These four fields go only to the cobrocfdi row.
            if (campo[0].Replace(" ", "") == "TipoCadPago" || campo[0].Replace(" ", "") == "CertPago" || campo[0].Replace(" ", "") == "CadPago" || campo[0].Replace(" ", "") == "SelloPago")
                row5[campo[0].Replace(" ", "")] = campo[1];

            // FormaDePago and Monto exist only in this row; they are later passed to
            // ComprobarPagos, and FormaDePago is also copied to CfdiEmitidosCobros.
            if (campo[0].Replace(" ", "") == "FormaDePago" || campo[0].Replace(" ", "") == "Monto" || campo[0].Replace(" ", "") == "CodigoMoneda" || campo[0].Replace(" ", "") == "TipoCambio" || campo[0].Replace(" ", "") == "Observaciones")
                row4[campo[0].Replace(" ", "")] = campo[1];

            // Keys of CfdiEmitidosCobros. Keys containing "Fecha" are rejoined on ':' exactly as
            // in the header block above.
            if (campo[0].Replace(" ", "") == "FolioFactura" || campo[0].Replace(" ", "") == "FolioCredito" || campo[0].Replace(" ", "") == "FolioNomina" || campo[0].Replace(" ", "") == "CfdiXml" || campo[0].Replace(" ", "") == "AcuseXml" || campo[0].Replace(" ", "") == "Version" || campo[0].Replace(" ", "") == "Serie" || campo[0].Replace(" ", "") == "Folio" || campo[0].Replace(" ", "") == "FechaTimbrado" || campo[0].Replace(" ", "") == "UUID" || campo[0].Replace(" ", "") == "MotivoDescuento" || campo[0].Replace(" ", "") == "MetodoDePago" || campo[0].Replace(" ", "") == "TipoDeComprobante" || campo[0].Replace(" ", "") == "NoAutorizacion" || campo[0].Replace(" ", "") == "FechaAutorizacion" || campo[0].Replace(" ", "") == "Leyenda" || campo[0].Replace(" ", "") == "FolioFiscalOriginal" || campo[0].Replace(" ", "") == "SerieFolioFiscalOriginal" || campo[0].Replace(" ", "") == "FechaFolioFiscalOriginal" || campo[0].Replace(" ", "") == "MontoFolioFiscalOriginal" || campo[0].Replace(" ", "") == "Sello" || campo[0].Replace(" ", "") == "NoCertificado" || campo[0].Replace(" ", "") == "Certificado" || campo[0].Replace(" ", "") == "CondicionesDePago" || campo[0].Replace(" ", "") == "LugarExpedicion" || campo[0].Replace(" ", "") == "Confirmacion" || campo[0].Replace(" ", "") == "TipoDeRelacion" || campo[0].Replace(" ", "") == "UUIDRelacionado" || campo[0].Replace(" ", "") == "RegimenFiscal" || campo[0].Replace(" ", "") == "ResidenciaFiscal" || campo[0].Replace(" ", "") == "NumRegIdTrib" || campo[0].Replace(" ", "") == "UsoCFDI" || campo[0].Replace(" ", "") == "TipoFactor" || campo[0].Replace(" ", "") == "TasaOCuota" || campo[0].Replace(" ", "") == "NumeroPedimento" || campo[0].Replace(" ", "") == "NumeroCuentaPredial" || campo[0].Replace(" ", "") == "Complemento" || campo[0].Replace(" ", "") == "SelloSAT" || campo[0].Replace(" ", "") == "NoCertificadoSAT")
            {
                if (campo[0].Replace(" ", "").Contains("Fecha"))
                {
                    string fecha = "";
                    for (int x = 1; x < campo.Length; x++)
                    {
                        if (x == campo.Length - 1)
                            fecha += campo[x];
                        else
                            fecha += campo[x] + ":";
                    }
                    row3[campo[0].Replace(" ", "")] = fecha;
                }
                else
                {
                    row3[campo[0].Replace(" ", "")] = campo[1];
                    // Serie is not in the header key list, so the header's Serie is set only by
                    // this copy. ComprobarPagos and the final FolioFactura value both read it from
                    // the header.
                    if (campo[0].Replace(" ", "") == "Serie")
                        row[campo[0].Replace(" ", "")] = campo[1];
                }
            }
            // The value is a '|' separated list of folios, and each one becomes a new
            // FacturasAbonar row. Example: "FolioFacturaPago:F1|F2" adds two rows with
            // FolioRecibido "F1" and "F2". A repeated key appends further rows instead of
            // replacing earlier ones.
            if (campo[0].Replace(" ", "") == "FolioFacturaPago")
            {
                string[] campo1 = campo[1].Split('|');
                for (int i1 = 0; i1 < campo1.Length; i1++)
                {
                    DataRow row1 = FacturasAbonar.NewRow();
                    row1["FolioRecibido"] = campo1[i1];
                    FacturasAbonar.Rows.Add(row1);
                }
            }
        }

        // The four parsed rows are attached only now, after all fields are set, so each of these
        // tables holds exactly one row and the Rows[0] reads below refer to it.
        Documento.Rows.Add(row);
        CfdiEmitidos.Rows.Add(row3);
        Complemento.Rows.Add(row4);
        cobrocfdi.Rows.Add(row5);

        // The concept line is entirely fixed: quantity "1", article number "1", fixed code
        // strings, and every amount "0".
        row2["ClaveProdServ"] = "84111506";
        row2["Cantidad"] = "1";
        row2["ClaveUnidad"] = "ACT";
        row2["DescripcionComplementaria"] = "Pago";
        row2["SubImporte"] = "0";
        row2["Importe"] = "0";
        row2["Total"] = "0";
        row2["CodigoArticulo"] = "CONCEPTOFACTURA";
        row2["NumeroArticulo"] = "1";
        row2["Descuentos"] = "0";
        row2["ImpuestosRetenidos"] = "0";
        row2["ImpuestosTrasladados"] = "0";
        row2["ValorUnitario"] = "0";
        row2["Descuento"] = "0";
        row2["Actualizados"] = "0";
        row2["Costo"] = "0";

        Desglose.Rows.Add(row2);

        // Each listed folio is looked up with a join of documentofacturacliente and cfdiemitidos,
        // and the first result row is copied in. Single quotes in the folio are doubled before it
        // is placed in the query text. When nothing matches, the row keeps only FolioRecibido.
        // Error is reassigned on every call, so it ends up holding the result of the last lookup.
        DataTable dtFacturas = new DataTable();
        for (int i = 0; i < ds.Tables["FacturasAbonar"].Rows.Count; i++)
        {
            dtFacturas = RegistroConsultado(out Error, "SELECT f.Folio,FolioVentaCompra,ReceptorFacturacion,SucursalFacturacion,FechaDocumento,Saldo,Abonos,Estado,CorreoEnvio,CodigoMoneda,MetodoDePago,FormaDePago FROM [Tabla]documentofacturacliente f JOIN [Tabla]cfdiemitidos c ON f.Folio=c.FolioFactura WHERE f.Folio='" + ds.Tables["FacturasAbonar"].Rows[i]["FolioRecibido"].ToString().Replace("'", "''") + "'");
            if (dtFacturas.Rows.Count > 0)
            {
                ds.Tables["FacturasAbonar"].Rows[i]["Folio"] = dtFacturas.Rows[0]["Folio"].ToString();
                ds.Tables["FacturasAbonar"].Rows[i]["FolioVentaCompra"] = dtFacturas.Rows[0]["FolioVentaCompra"].ToString();
                ds.Tables["FacturasAbonar"].Rows[i]["ReceptorFacturacion"] = dtFacturas.Rows[0]["ReceptorFacturacion"].ToString();
                ds.Tables["FacturasAbonar"].Rows[i]["SucursalFacturacion"] = dtFacturas.Rows[0]["SucursalFacturacion"].ToString();
                ds.Tables["FacturasAbonar"].Rows[i]["FechaDocumento"] = dtFacturas.Rows[0]["FechaDocumento"].ToString();
                ds.Tables["FacturasAbonar"].Rows[i]["Saldo"] = dtFacturas.Rows[0]["Saldo"].ToString();
                ds.Tables["FacturasAbonar"].Rows[i]["Abonos"] = dtFacturas.Rows[0]["Abonos"].ToString();
                ds.Tables["FacturasAbonar"].Rows[i]["Estado"] = dtFacturas.Rows[0]["Estado"].ToString();
                // UUID is fetched by a separate query keyed on the Folio returned by the join, not
                // on the folio text from the input.
                ds.Tables["FacturasAbonar"].Rows[i]["UUID"] = DatoTablas("SELECT UUID FROM [Tabla]cfdiemitidos WHERE FolioFactura='" + dtFacturas.Rows[0]["Folio"].ToString().Replace("'", "''") + "'");
                ds.Tables["FacturasAbonar"].Rows[i]["CodigoMoneda"] = dtFacturas.Rows[0]["CodigoMoneda"].ToString();
                ds.Tables["FacturasAbonar"].Rows[i]["MetodoDePago"] = dtFacturas.Rows[0]["MetodoDePago"].ToString();
                ds.Tables["FacturasAbonar"].Rows[i]["FormaDePago"] = dtFacturas.Rows[0]["FormaDePago"].ToString();
            }
        }

        // The header takes receptor, branch and mail from the first FacturasAbonar row, so Pago
        // must list at least one folio; with none, Rows[0] throws. Any amounts parsed from Pago
        // are then reset to "0".
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["ReceptorFacturacion"] = ds.Tables["FacturasAbonar"].Rows[0]["ReceptorFacturacion"].ToString();
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["SucursalFacturacion"] = ds.Tables["FacturasAbonar"].Rows[0]["SucursalFacturacion"].ToString();
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["CorreoEnvio"] = ds.Tables["FacturasAbonar"].Rows[0]["CorreoEnvio"].ToString();
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["SubImporte"] = "0";
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["DescuentoIndividual"] = "0";
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["Importe"] = "0";
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["ImpuestosTrasladados"] = "0";
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["ImpuestosRetenidos"] = "0";
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["Total"] = "0";

        // ComprobarPagos receives the header Folio, Serie and FechaDocumento, the complement's
        // FormaDePago and Monto, and the whole FacturasAbonar table. A non-empty return lists the
        // problems it found.
        string pagos = ComprobarPagos(ds.Tables["DocumentoCobroCfdi"].Rows[0]["Folio"].ToString(), ds.Tables["DocumentoCobroCfdi"].Rows[0]["Serie"].ToString(), ds.Tables["DocumentoCobroCfdi"].Rows[0]["FechaDocumento"].ToString(), ds.Tables["Complemento"].Rows[0]["FormaDePago"].ToString(), ds.Tables["Complemento"].Rows[0]["Monto"].ToString(), ds.Tables["FacturasAbonar"]);

        // On this early return, every table already holds its parsed and looked-up data. However,
        // the fixed CfdiEmitidosCobros values and the second header lookup below have not been
        // applied.
        if (pagos != "")
        {
            Error = "Los siguientes datos faltan o están incorrectos: " + pagos;
            return ds;
        }

        // Reloads the first invoice directly from documentofacturacliente. Error1 keeps this
        // call's message apart, so Error is left as it was. Rows[0] below requires this query to
        // return a row.
        DataTable dtFactura = new DataTable();
        string Error1 = "";
        dtFactura = RegistroConsultado(out Error1, "SELECT * FROM [Tabla]documentofacturacliente WHERE Folio='" + ds.Tables["FacturasAbonar"].Rows[0]["Folio"].ToString().Replace("'", "''") + "'");

        // CodigoMoneda is forced to a fixed value whatever Pago supplied. Receptor, branch and
        // mail are replaced with values from this second lookup, superseding those copied from
        // FacturasAbonar above.
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["CodigoMoneda"] = "XXX";
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["SubImporte"] = "0";
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["Importe"] = "0";
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["ReceptorFacturacion"] = dtFactura.Rows[0]["ReceptorFacturacion"].ToString();
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["SucursalFacturacion"] = dtFactura.Rows[0]["SucursalFacturacion"].ToString();
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["CorreoEnvio"] = dtFactura.Rows[0]["CorreoEnvio"].ToString();
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["DescuentoIndividual"] = "0";
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["ImpuestosTrasladados"] = "0";
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["ImpuestosRetenidos"] = "0";
        ds.Tables["DocumentoCobroCfdi"].Rows[0]["Total"] = "0";
        // FolioFactura is the plain text concatenation of header Serie and Folio. For example,
        // Serie "A" and Folio "15" give "A15", and an empty Serie gives "15". This replaces any
        // FolioFactura parsed from Pago.
        ds.Tables["CfdiEmitidosCobros"].Rows[0]["FolioFactura"] = ds.Tables["DocumentoCobroCfdi"].Rows[0]["Serie"].ToString() + ds.Tables["DocumentoCobroCfdi"].Rows[0]["Folio"].ToString();
        // These fixed values overwrite any Version, Complemento, MetodoDePago, TipoDeComprobante
        // or UsoCFDI parsed from Pago. FormaDePago is copied from the Complemento row, so it
        // matches the form that was validated.
        ds.Tables["CfdiEmitidosCobros"].Rows[0]["Version"] = "3.3";
        ds.Tables["CfdiEmitidosCobros"].Rows[0]["Serie"] = ds.Tables["DocumentoCobroCfdi"].Rows[0]["Serie"];
        ds.Tables["CfdiEmitidosCobros"].Rows[0]["Folio"] = ds.Tables["DocumentoCobroCfdi"].Rows[0]["Folio"];
        ds.Tables["CfdiEmitidosCobros"].Rows[0]["Complemento"] = "pagos";
        ds.Tables["CfdiEmitidosCobros"].Rows[0]["FormaDePago"] = ds.Tables["Complemento"].Rows[0]["FormaDePago"].ToString();
        ds.Tables["CfdiEmitidosCobros"].Rows[0]["MetodoDePago"] = "PUE";
        ds.Tables["CfdiEmitidosCobros"].Rows[0]["TipoDeComprobante"] = "P";
        ds.Tables["CfdiEmitidosCobros"].Rows[0]["UsoCFDI"] = "P01";

        // This success path also returns Error as the last invoice lookup left it.
        return ds;
    }
}
}
