/*
 * Records a payment complement (CFDI cobro), spreads its amount over the invoices it pays, and
 * checks documents, articles and payment requests before they are processed. ProcesarFacturaPagos
 * writes the complement header, one detail line and the CFDI row. It then walks the FacturasAbonar
 * rows in order, writing a cobros row per invoice, lowering the sale's balance and writing a
 * cobroscfdi row. Afterwards it groups the cobros, recomputes the invoice totals through
 * ActualizarDatosFactura and InstruccionesDatosFactura, and stamps the complement. Every statement
 * is built in the shared Instruccion field and run by RegistroModificado, and a non-empty error
 * stops the sequence. The three Comprobar methods return accumulated message text, where an empty
 * string means nothing was flagged.
 */
using System;
using System.Web;
using System.Data;
using System.Web.UI;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Web.UI.WebControls;
using ThoughtWorks.QRCode.Codec;
using Chilkat;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Xml.Schema;
using DrasaLor.clsSelvenix;

namespace DrasaLor.clsSelvenix
{
    public partial class clsServicioTimbrado : Page
    {
        #region COBROS CFDI

        /// <summary>
        /// Expects dtsFactura to hold the tables DocumentoCobroCfdi, DesgloseCobrocfdi,
        /// CfdiEmitidosCobros and Complemento, each with a row 0, plus FacturasAbonar with one row
        /// per invoice to pay. Error is empty on success. On failure it holds the failing step's
        /// name followed by the message, and the method returns at that step without running the
        /// later ones.
        /// </summary>
        protected void ProcesarFacturaPagos(out string Error, out string Folio, out string Documento, DataSet dtsFactura, string CodigoEmpresa)
        {
            Error = "";
            // The complement's folio is Serie followed by Folio, so Serie "P" and Folio "15" give
            // "P15". It is set before the try block so the caller gets it even when a later step
            // fails, and it is the key that links every row written below.
            Folio = dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["Serie"].ToString() + dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["Folio"].ToString();
            Documento = "CobroCfdi";
            // Estado is read here and handed to TimbrarDocumento at the end. The header insert
            // also writes the same column from the same row.
            string Estado = dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["Estado"].ToString();
            string Listado = "cobrocfdi";
            // One timestamp serves as FechaCreacion, Fecha, FechaAplicacion and FechaReferencia
            // for every row written in this call, so all rows of one payment share the same time.
            string FechaCreacion = Fecha().ToString("yyyy-MM-dd HH:mm:ss");
            string Secuencia = "";

            try
            {
                //DOCUMENTO COBROCFDI
                string FolioAleatorio = CodigoAleatorio(out Secuencia, 8);
                // FolioAleatorio comes from CodigoAleatorio with a length argument of 8, and
                // FolioUnico is the next value from Consecutivo over documentocobrocfdi. Both go
                // only into the header row.
                string FolioUnico = Consecutivo("documentocobrocfdi", "FolioUnicoDocumentos", "FolioUnicoDocumentos");
                // Every header value comes from row 0 of DocumentoCobroCfdi and passes through
                // TextoSQL. The combined Folio is written both as Folio and as FolioFactura.
                this.Instruccion = "INSERT INTO [Tabla]documentocobrocfdi (" +
                "Folio," +
                "FolioAleatorio," +
                "FolioFactura," +
                "FolioUnicoDocumentos," +
                "FechaDocumento," +
                "CodigoMoneda," +
                "TipoCambio," +
                "DesglosarPrecio," +
                "ReceptorFacturacion," +
                "SucursalFacturacion," +
                "Observaciones," +
                "CorreoEnvio," +
                "SubImporte," +
                "TipoDescuento," +
                "DescuentoIndividual," +
                "Importe," +
                "ImpuestosTrasladados," +
                "ImpuestosRetenidos," +
                "Total," +
                "Adicional1," +
                "Adicional2," +
                "Adicional3," +
                "Adicional4," +
                "Adicional5," +
                "Estado," +
                "FechaCreacion," +
                "UsuarioCreacion" +
                ") VALUES (" +
                //-----------------
                "'" + TextoSQL(Folio) + "'," +
                "'" + FolioAleatorio + "'," +
                "'" + TextoSQL(Folio) + "'," +
                "'" + FolioUnico + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["FechaDocumento"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["CodigoMoneda"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["TipoCambio"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["DesglosarPrecio"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["ReceptorFacturacion"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["SucursalFacturacion"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["Observaciones"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["CorreoEnvio"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["SubImporte"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["TipoDescuento"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["DescuentoIndividual"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["Importe"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["ImpuestosTrasladados"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["ImpuestosRetenidos"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["Total"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["Adicional1"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["Adicional2"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["Adicional3"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["Adicional4"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["Adicional5"].ToString()) + "'," +
                "'" + TextoSQL(dtsFactura.Tables["DocumentoCobroCfdi"].Rows[0]["Estado"].ToString()) + "'," +
                "'" + FechaCreacion + "'," +
                "'" + this.UsuarioAutenticado + "'" +
                ")";
                // RegistroModificado reports through its out parameter. A non-empty value is
                // prefixed with the table name so the caller can tell which insert stopped the
                // process.
                RegistroModificado(out Error, this.Instruccion);
                if (Error != "") { Error = "documentocobrocfdi " + Error; return; }
                //-------------------------------------------------------------------------------

                //DESGLOCE COBRO
                this.Instruccion = "INSERT INTO [Tabla]desglosecobrocfdi (" +
                "FolioDocumento," +
                "NumeroArticulo," +
                "CodigoArticulo," +
                "Cantidad," +
                "ClaveUnidad," +
                "ClaveProdServ," +
                "NoIdentificacion," +
                "DescripcionComplementaria," +
                "ValorUnitario," +
                "Descuento," +
                "TipoDescuento," +
                "SubImporte," +
                "Descuentos," +
                "Importe," +
                "ImpuestosTrasladados," +
                "ImpuestosRetenidos," +
                "Total," +
                "FechaReferencia," +
                "Estado," +
                "FechaCreacion," +
                "UsuarioCreacion" +
                ") VALUES (" +
                //----------------------
                "'" + Folio + "'," +
                "'1'," +
                "'" + dtsFactura.Tables["DesgloseCobrocfdi"].Rows[0]["CodigoArticulo"].ToString() + "'," +
                "'" + dtsFactura.Tables["DesgloseCobrocfdi"].Rows[0]["Cantidad"].ToString() + "'," +
                "'" + dtsFactura.Tables["DesgloseCobrocfdi"].Rows[0]["ClaveUnidad"].ToString() + "'," +
                "'" + dtsFactura.Tables["DesgloseCobrocfdi"].Rows[0]["ClaveProdServ"].ToString() + "'," +
                "'" + dtsFactura.Tables["DesgloseCobrocfdi"].Rows[0]["NoIdentificacion"].ToString() + "'," +
                "'" + dtsFactura.Tables["DesgloseCobrocfdi"].Rows[0]["DescripcionComplementaria"].ToString() + "'," +
                "'" + dtsFactura.Tables["DesgloseCobrocfdi"].Rows[0]["ValorUnitario"].ToString() + "'," +
                "'" + dtsFactura.Tables["DesgloseCobrocfdi"].Rows[0]["Descuento"].ToString() + "'," +
                "'" + dtsFactura.Tables["DesgloseCobrocfdi"].Rows[0]["TipoDescuento"].ToString() + "'," +
                "'" + dtsFactura.Tables["DesgloseCobrocfdi"].Rows[0]["SubImporte"].ToString() + "'," +
                "'" + dtsFactura.Tables["DesgloseCobrocfdi"].Rows[0]["Descuentos"].ToString() + "'," +
                "'" + dtsFactura.Tables["DesgloseCobrocfdi"].Rows[0]["Importe"].ToString() + "'," +
                "'" + dtsFactura.Tables["DesgloseCobrocfdi"].Rows[0]["ImpuestosTrasladados"].ToString() + "'," +
                "'" + dtsFactura.Tables["DesgloseCobrocfdi"].Rows[0]["ImpuestosRetenidos"].ToString() + "'," +
                "'" + dtsFactura.Tables["DesgloseCobrocfdi"].Rows[0]["Total"].ToString() + "'," +
                "'" + FechaCreacion + "'," +
                "'Activo'," +
                "'" + FechaCreacion + "'," +
                "'" + this.UsuarioAutenticado + "'" +
                ")";
                // The statement above stores only row 0 of DesgloseCobrocfdi, with NumeroArticulo
                // fixed at 1 and Estado fixed at Activo. Any further rows in that table are not
                // written.
                RegistroModificado(out Error, this.Instruccion);
                if (Error != "") { Error = "desglosecobrocfdi  " + Error; return; }
                //-------------------------------------------------------------------------------

                //CFDI
                string CodigoPostal = DatoTablas("SELECT CodigoPostal FROM empresas WHERE Codigo='" + TextoSQL(CodigoEmpresa) + "'");
                // Two lookups on the same company row. CodigoPostal becomes LugarExpedicion in the
                // CFDI row below, and RegimenFiscal is copied as is.
                string RegimenFiscal = DatoTablas("SELECT RegimenFiscal FROM empresas WHERE Codigo='" + TextoSQL(CodigoEmpresa) + "'");
                // The CFDI row is keyed by the combined Folio in FolioFactura. Its own Serie and
                // Folio columns are taken separately from CfdiEmitidosCobros.
                this.Instruccion = "INSERT INTO [Tabla]cfdiemitidoscobros (" +
                "FolioFactura," +
                "Version," +
                "Serie," +
                "Folio," +
                "FormaDePago," +
                "MetodoDePago," +
                "TipoDeComprobante," +
                "LugarExpedicion," +
                "RegimenFiscal," +
                "UsoCFDI," +
                "Complemento" +
                ") VALUES (" +
                // -----------------------
                "'" + Folio + "'," +
                "'" + dtsFactura.Tables["CfdiEmitidosCobros"].Rows[0]["Version"].ToString() + "'," +
                "'" + dtsFactura.Tables["CfdiEmitidosCobros"].Rows[0]["Serie"].ToString() + "'," +
                "'" + dtsFactura.Tables["CfdiEmitidosCobros"].Rows[0]["Folio"].ToString() + "'," +
                "'" + dtsFactura.Tables["CfdiEmitidosCobros"].Rows[0]["FormaDePago"].ToString() + "'," +
                "'" + dtsFactura.Tables["CfdiEmitidosCobros"].Rows[0]["MetodoDePago"].ToString() + "'," +
                "'" + dtsFactura.Tables["CfdiEmitidosCobros"].Rows[0]["TipoDeComprobante"].ToString() + "'," +
                "'" + CodigoPostal + "'," +
                "'" + RegimenFiscal + "'," +
                "'" + dtsFactura.Tables["CfdiEmitidosCobros"].Rows[0]["UsoCFDI"].ToString() + "'," +
                "'" + dtsFactura.Tables["CfdiEmitidosCobros"].Rows[0]["Complemento"].ToString() + "'" +
                ")";
                RegistroModificado(out Error, this.Instruccion);
                if (Error != "") { Error = "cfdiemitidoscobros " + Error; return; }
                //-------------------------------------------------------------------------------

                double Monto = System.Convert.ToDouble(dtsFactura.Tables["Complemento"].Rows[0]["Monto"].ToString());
                // Monto, parsed from Complemento row 0, is the amount still left to distribute.
                // Each pass subtracts that invoice's Adelanto from it.
                string FolioCobroInicial = "";
                string FolioCobroRecorrido = "";
                string Folios = "";
                string FolioDocumentoFactura = "";
                string MontoEnLetra;
                string MontoGrupoEnLetra = "";
                // MontoAcumulado is the sum of all Adelanto values. MontoCambio stays 0 except on
                // the last invoice, and Concepto is written as TipoAbono on every cobros row.
                double MontoAcumulado = 0;
                double MontoCambio = 0;
                double Adelanto = 0;
                string Concepto = "Ingreso";

                //COBROS Y RELACIONAR ANTICIPO A FACTURAS
                for (int Inicio = 0; Inicio < dtsFactura.Tables["FacturasAbonar"].Rows.Count; Inicio++)
                {
                    // An invoice whose Saldo fits within the remaining Monto is paid in full;
                    // otherwise it takes whatever is left. With Monto 1000 and saldos 600 and 700,
                    // the first pays 600 (Monto 400) and the second pays 400 (Monto 0). Once Monto
                    // reaches 0, any later invoices still get rows, with Adelanto 0.
                    if (System.Convert.ToDouble(dtsFactura.Tables["FacturasAbonar"].Rows[Inicio]["Saldo"]) <= Monto)
                    {
                        Adelanto = System.Convert.ToDouble(dtsFactura.Tables["FacturasAbonar"].Rows[Inicio]["Saldo"]);
                        MontoCambio = 0;
                        
                    }
                    else
                    {
                        Adelanto = Monto;
                    }

                    // Only the last invoice records change: what remains after its Adelanto, never
                    // below zero. With Monto 1000 and saldos 300 and 200, the last row gets
                    // Adelanto 200 and MontoCambio 500.
                    if (Inicio == dtsFactura.Tables["FacturasAbonar"].Rows.Count - 1)
                    {
                        MontoCambio = Monto - Adelanto;
                        if (MontoCambio < 0)
                        {
                            MontoCambio = 0;
                        }
                    }

                    // Each invoice gets its own cobros folio. The first one is kept as
                    // FolioCobroInicial and written as FolioGrupo on every row, which ties all
                    // cobros of this payment together.
                    FolioCobroRecorrido = Consecutivo("cobros", "Folio", "FechaCreacion");
                    if (FolioCobroInicial == "")
                    {
                        FolioCobroInicial = FolioCobroRecorrido;
                    }

                    //Convertir el monto del abono en letra
                    MontoEnLetra = CantidadEnLetra(Adelanto, dtsFactura.Tables["FacturasAbonar"].Rows[Inicio]["CodigoMoneda"].ToString());
                    // MontoGrupoEnLetra is rebuilt on each pass, so after the loop it spells the
                    // whole distributed total, in the currency of the last invoice row.
                    MontoAcumulado = MontoAcumulado + Adelanto;
                    MontoGrupoEnLetra = CantidadEnLetra(MontoAcumulado, dtsFactura.Tables["FacturasAbonar"].Rows[Inicio]["CodigoMoneda"].ToString());


                    //COBROS	------------------------------------------------
                    this.Instruccion = "INSERT INTO [Tabla]cobros (" +
                    "Folio," +
                    "Fecha," +
                    "FechaAplicacion," +
                    "Cambio," +
                    "AbonoTotal," +
                    "FormatoPago," +
                    "CodigoMoneda," +
                    "TipoCambio," +
                    "Observaciones," +
                    "AbonoTotalLetra," +
                    "TipoAbono," +
                    "FolioVentaCompra," +
                    "FolioGrupo," +
                    "FolioFactura," +
                    "Estado," +
                    "FechaCreacion," +
                    "UsuarioCreacion" +
                    ") VALUES (" +
                    "'" + FolioCobroRecorrido + "'," +
                    "'" + FechaCreacion + "'," +
                    "'" + FechaCreacion + "'," +
                    "'" + MontoCambio + "'," +
                    "'" + Adelanto + "'," +
                    "'" + dtsFactura.Tables["Complemento"].Rows[0]["FormaDePago"].ToString() + "'," +
                    "'" + dtsFactura.Tables["Complemento"].Rows[0]["CodigoMoneda"].ToString() + "'," +
                    "'" + dtsFactura.Tables["Complemento"].Rows[0]["TipoCambio"].ToString() + "'," +
                    "'" + TextoSQL(dtsFactura.Tables["Complemento"].Rows[0]["Observaciones"].ToString()) + "'," +
                    "'" + MontoEnLetra + "'," +
                    "'" + Concepto + "'," +
                    "'" + dtsFactura.Tables["FacturasAbonar"].Rows[Inicio]["FolioVentaCompra"].ToString() + "'," +
                    "'" + FolioCobroInicial + "'," +
                    "'" + dtsFactura.Tables["FacturasAbonar"].Rows[Inicio]["Folio"].ToString() + "'," +
                    "'Activo'," +
                    "'" + FechaCreacion + "'," +
                    "'" + this.UsuarioAutenticado + "'" +
                    ")";
                    // Cambio and AbonoTotal are doubles turned into text by concatenation.
                    // FormatoPago, currency, exchange rate and observations all come from
                    // Complemento row 0.
                    RegistroModificado(out Error, this.Instruccion);
                    if (Error != "") { Error = "cobros " + Error; return; }
                    //-------------------------------------------------------------------------------


                    //DOCUMENTO VENTA
                    this.Instruccion = "UPDATE [Tabla]documentoventa SET " +
                    "Saldo=Saldo-" + Adelanto + ", " +
                    "Abonos=Abonos+" + Adelanto + " " +
                    "WHERE Folio='" + dtsFactura.Tables["FacturasAbonar"].Rows[Inicio]["FolioVentaCompra"].ToString() + "'";
                    // The sale named in FolioVentaCompra is changed relative to its stored values,
                    // Saldo down and Abonos up by Adelanto, rather than overwritten with the
                    // dataset's Saldo.
                    RegistroModificado(out Error, this.Instruccion);
                    if (Error != "") { Error = "documentoventa " + Error; return; }
                    //-------------------------------------------------------------------------------

                    Monto = Monto - Adelanto;
                    // Rounding to two decimals after each subtraction keeps floating-point residue
                    // from carrying into the next invoice's Saldo comparison.
                    Monto = Math.Round(Monto, 2);

                    // Both lists gather quoted values with a trailing comma, for example
                    // 'C10','C11', which is trimmed after the loop and used in SQL IN lists and
                    // folio comparisons.
                    Folios = Folios + "'" + FolioCobroRecorrido + "',";
                    FolioDocumentoFactura = FolioDocumentoFactura + "'" + dtsFactura.Tables["FacturasAbonar"].Rows[Inicio]["Folio"].ToString() + "',";



                    //COBROS CFDi FACTURAS
                    string Secuencia2 = Consecutivo("cobroscfdi", "Folio", "Folio");
                    // Bank codes, operation number and the payment chain, certificate and seal
                    // fields are written as empty strings, and the version is fixed at 1.0.
                    string CodigoBancoOrdenante = "";
                    string CodigoBancoBeneficiario = "";
                    string Version = "1.0";
                    string NumOperacion = "";
                    string TipoCadPago = "";
                    string CertPago = "";
                    string CadPago = "";
                    string SelloPago = "";
                    string IdDocumento = dtsFactura.Tables["FacturasAbonar"].Rows[Inicio]["UUID"].ToString();
                    // The installment number is the count of cobroscfdi rows already linked to
                    // this invoice plus one: 1 for a first payment, 3 for a third. This invoice's
                    // own row is inserted only after this query, so it is not counted.
                    string NumParcialidad = DatoTablas("SELECT COUNT(Folio) + 1 FROM [Tabla]cobroscfdi WHERE FolioDocumentoRelacionado='" + dtsFactura.Tables["FacturasAbonar"].Rows[Inicio]["Folio"].ToString() + "'");
                    // ImpSaldoAnt is the invoice Saldo as sent in the dataset, not re-read from
                    // the database. ImpSaldoInsoluto is that value minus the amount paid: Saldo
                    // 600 with Adelanto 400 gives 200.
                    string ImpSaldoAnt = dtsFactura.Tables["FacturasAbonar"].Rows[Inicio]["Saldo"].ToString();
                    string ImpPagado = Adelanto.ToString();                                                                   //Cuanto se le esta abonando
                    string ImpSaldoInsoluto = (System.Convert.ToDouble(ImpSaldoAnt) - Adelanto).ToString();             //Nuevo Total
                    string FolioDocumentoRelacionado = dtsFactura.Tables["FacturasAbonar"].Rows[Inicio]["Folio"].ToString();
                    // FolioCobrocfdi links the row to the complement's combined Folio, and
                    // FolioCobro links it to the cobros row written in this same pass.
                    this.Instruccion = "INSERT INTO [Tabla]cobroscfdi (" +
                    "Folio," +
                    "FolioCobrocfdi," +
                    "FolioCobro," +
                    "CodigoBancoOrdenante," +
                    "CodigoBancoBeneficiario," +
                    "version," +
                    "NumOperacion," +
                    "TipoCadPago," +
                    "CertPago," +
                    "CadPago," +
                    "SelloPago," +
                    "IdDocumento," +
                    "NumParcialidad," +
                    "ImpSaldoAnt," +
                    "ImpPagado," +
                    "ImpSaldoInsoluto," +
                    "FolioDocumentoRelacionado" +
                    ") VALUES (" +
                    "'" + Secuencia2 + "'," +
                    "'" + Folio + "'," +
                    "'" + FolioCobroRecorrido + "'," +
                    "'" + CodigoBancoOrdenante + "'," +
                    "'" + CodigoBancoBeneficiario + "'," +
                    "'" + Version + "'," +
                    "'" + NumOperacion + "'," +
                    "'" + TipoCadPago + "'," +
                    "'" + CertPago + "'," +
                    "'" + CadPago + "'," +
                    "'" + SelloPago + "'," +
                    "'" + IdDocumento + "'," +
                    "'" + NumParcialidad + "'," +
                    "'" + ImpSaldoAnt + "'," +
                    "'" + ImpPagado + "'," +
                    "'" + ImpSaldoInsoluto + "'," +
                    "'" + FolioDocumentoRelacionado + "'" +
                    ")";
                    RegistroModificado(out Error, this.Instruccion);
                    if (Error != "") { Error = "cobroscfdi " + Error; return; }
                    //-------------------------------------------------------------------------------
                }

                //ACTUALIZAR EL MONTO DE COBROS
                try
                {
                    // Drops the trailing comma. With no invoices the string is empty, Substring
                    // throws, and the empty catch leaves it empty.
                    Folios = Folios.Substring(0, Folios.Length - 1);
                }
                catch { }
                // Every cobros row created in this call gets the same group total and its amount
                // in words.
                this.Instruccion = "UPDATE [Tabla]cobros SET " +
                "AbonoTotalGrupo='" + MontoAcumulado + "'," +
                "AbonoTotalGrupoLetra='" + MontoGrupoEnLetra + "' " +
                "WHERE Folio IN (" + Folios + ")";
                RegistroModificado(out Error, this.Instruccion);
                if (Error != "") { Error = "actualizarcobros " + Error; return; }
                //-------------------------------------------------------------------------------

                try
                {
                    FolioDocumentoFactura = FolioDocumentoFactura.Substring(0, FolioDocumentoFactura.Length - 1);
                }
                catch { }
                // Recomputes Abonos and Saldo of each paid invoice from its sales. This call
                // reports no error back, so Error keeps the empty value from the previous step.
                ActualizarDatosFactura(FolioDocumentoFactura);


                // TIMBRAR FACTURA
                Error = " Error al timbrar el complemento";
                // Stamping uses the combined Folio, the listing name cobrocfdi and the Estado read
                // at the start. Its out error becomes this method's result.
                TimbrarDocumento(out Error, Folio, Listado, Estado, CodigoEmpresa);
            }
            catch (Exception Problema)
            {
                // Any exception, such as a missing table or row, or a non-numeric Monto or Saldo,
                // ends up here as its message.
                Error = Problema.Message;
            }
        }

        /// <summary>
        /// Runs the generated statements in order and stops at the first one whose Respuesta is
        /// non-empty. Because the sequence is produced lazily, the remaining statements are never
        /// built.
        /// </summary>
        public void ActualizarDatosFactura(string Folios)
        {
            string Respuesta = "";
            foreach (string Instruccion in InstruccionesDatosFactura(Folios))
            {
                RegistroModificado(out Respuesta, Instruccion);
                if (Respuesta != "") return;
            }
        }

        //Instrucciones que recalculan abonos y saldo de cada factura de la lista (folios entre comillas, separados por coma)
        internal static System.Collections.Generic.IEnumerable<string> InstruccionesDatosFactura(string Folios)
        {
            // Each element must already carry its quotes, such as 'F1', because it is pasted
            // straight after the equals sign. An input of 'F1','F2' yields four statements, two
            // per folio.
            string[] Lista = Folios.Split(',');
            for (int Recorrido = 0; Recorrido < Lista.Length; Recorrido++)
            {
                // Sets the invoice's Abonos to the sum of Abonos over every documentoventa row
                // whose FolioFactura is this invoice.
                yield return "UPDATE F SET F.Abonos =  (SELECT SUM(V.Abonos)" +
                    " FROM [Tabla]documentofacturacliente F INNER JOIN [Tabla]documentoventa V ON F.Folio = V.FolioFactura WHERE F.Folio=" + Lista[Recorrido] +
                    " GROUP BY V.FolioFactura) FROM [Tabla]documentofacturacliente F INNER JOIN [Tabla]documentoventa V ON F.Folio = V.FolioFactura WHERE F.Folio =" + Lista[Recorrido];

                // Must run after the Abonos update so it reads the new value. Total 1000 with sale
                // abonos of 300 and 200 gives Abonos 500 and Saldo 500.
                yield return "UPDATE F SET F.Saldo = F.Total- F.Abonos FROM [Tabla]documentofacturacliente F INNER JOIN [Tabla]documentoventa V ON F.Folio = V.FolioFactura WHERE F.Folio=" + Lista[Recorrido];
            }
        }
        #endregion

        #region COMPROBAR DOCUMENTO
        /// <summary>
        /// Returns an empty string when nothing is flagged; otherwise it returns the names of
        /// missing fields and messages appended one after another. A folio that already exists in
        /// documento plus Listado returns at once with only that message.
        /// </summary>
        protected string ComprobarDocumento(string CodigoReceptor, string Serie, string Folio, string Fecha, string FormaDePago, string RfcReceptor, string RazonSocialReceptor, string CorreoEnvio, int Conceptos, string TipoTimbrado, string MetodoDePago, string Listado, string UsoCFDI, string CodigoMoneda, string Sucursal, string NombreEmpresaReceptor, string TipoDescuento, string SubImporte, string DescuentoIndividual, string ImpuestosRetenidos, string ImpuestosTrasladados, string Total, string TipoRelacion, string UUID)
        {
            string Respuesta = "";
            Respuesta = DatoTablas("SELECT Folio FROM [Tabla]documento" + Listado + " WHERE  Folio='" + Serie + Folio + "'");

            if (Respuesta != "")
                return "El folio del documento ya existe. ";
            else
            {
                if (CodigoReceptor == "")
                    Respuesta = Respuesta + "CodigoReceptor ";
                // An empty code is flagged above, and this adds a second message when the code is
                // longer than 15 characters.
                if (CodigoReceptor.Length > 15)
                    Respuesta = Respuesta + "CodigoReceptor debe tener máximo 15 caracteres ";
              
                if (Sucursal == "")
                    Respuesta = Respuesta + "Sucursal ";
                if (UsoCFDI == "")
                    Respuesta = Respuesta + "UsoCFDI ";
                if (Fecha == "")
                    Respuesta = Respuesta + "FechaDocumento ";

                try
                {
                    // Flags a date more than 72 hours before FechaActual: 49 hours earlier passes,
                    // 73 fails. Future dates give negative hours and pass. An unparseable date
                    // adds nothing here, and an empty one was already flagged above.
                    DateTime FechaRecibida = System.Convert.ToDateTime(Fecha);
                    DateTime FechaActual = System.Convert.ToDateTime(this.FechaActual());
                    TimeSpan Diferencia = FechaActual - FechaRecibida;
                    double Horas = Diferencia.TotalHours;

                    if (Horas > 72)
                        Respuesta = Respuesta + "La Fecha debe ser menor a 72 horas.";
                }
                catch { }

                if (FormaDePago == "")
                    Respuesta = Respuesta + "FormaDePago ";
                if (MetodoDePago == "")
                    Respuesta = Respuesta + "MetodoDePago ";
                if (CodigoMoneda == "")
                    Respuesta = Respuesta + "CodigoMoneda ";
                // Only lengths 12 and 13 pass; the content is not checked.
                if (RfcReceptor.Length < 12 || RfcReceptor.Length > 13)
                    Respuesta = Respuesta + "RfcReceptor ";
                if (RazonSocialReceptor == "")
                    Respuesta = Respuesta + "RazonSocialReceptor ";
                if (NombreEmpresaReceptor == "")
                    Respuesta = Respuesta + "NombreEmpresaReceptor ";
                if (Conceptos == 0)
                    Respuesta = Respuesta + "No hay Articulos o Servicios Indicados en este documento.";

                // UUID is required only when a relation type is given.
                if (TipoRelacion != "")
                    if (UUID == "")
                        Respuesta = Respuesta + "UUID ";

                // SubImporte and Total must parse and be above zero, and a value that does not
                // parse adds just the field name. The discount and tax fields are flagged only
                // when negative, and a value that does not parse is passed over.
                try
                {
                    if (System.Convert.ToDouble(SubImporte) <= 0)
                        Respuesta = Respuesta + "SubImporte No puede ser cero o negativo ";
                }
                catch
                {
                    Respuesta = Respuesta + "SubImporte ";
                }
                try
                {
                    if (System.Convert.ToDouble(DescuentoIndividual) < 0)
                        Respuesta = Respuesta + "DescuentoIndividual No puede ser  negativo ";
                }
                catch { }
                try
                {
                    if (System.Convert.ToDouble(ImpuestosRetenidos) < 0)
                        Respuesta = Respuesta + "ImpuestosRetenidos No puede ser  negativo ";
                }
                catch { }
                try
                {
                    if (System.Convert.ToDouble(ImpuestosTrasladados) < 0)
                        Respuesta = Respuesta + "ImpuestosTrasladados No puede ser  negativo ";
                }
                catch { }
                try
                {
                    if (System.Convert.ToDouble(Total) <= 0)
                        Respuesta = Respuesta + "Total No puede ser cero o negativo ";
                }
                catch
                {
                    Respuesta = Respuesta + "Total ";
                }
                
                return Respuesta;
            }
        }

        /// <summary>
        /// Same accumulating pattern as ComprobarDocumento, for one article line. The five text
        /// fields must be non-empty, and Cantidad, ValorUnitario and SubImporte must parse and be
        /// above zero.
        /// </summary>
        protected string ComprobarArticulos(string CodigoArticulo, string Cantidad, string ClaveProdServ, string ClaveUnidad, string Descripcion, string ValorUnitario, string Descuento, string TipoDescuento, string SubImporte, string Descuentos, string ImpuestosTrasladados, string ImpuestosRetenidos, string Total, string Ieps, string Iva, string Retencion, string Isr, string IepsTotal, string IvaTotal, string RetencionTotal, string IsrTotal)
        {
            string Respuesta = "";
            if (CodigoArticulo == "")
                Respuesta = Respuesta + "CodigoArticulo ";
            if (ClaveProdServ == "")
                Respuesta = Respuesta + "ClaveProdServ ";
            if (ClaveUnidad == "")
                Respuesta = Respuesta + "ClaveUnidad ";
            if (Descripcion == "")
                Respuesta = Respuesta + "Descripcion ";
            if (TipoDescuento == "")
                Respuesta = Respuesta + "TipoDescuento ";
            //---------------------------------------------
            try
            {
                if (System.Convert.ToDouble(Cantidad) <= 0)
                    Respuesta = Respuesta + "Cantidad No puede ser cero o negativo ";
            }
            catch
            {
                Respuesta = Respuesta + "Cantidad ";
            }
            try
            {
                if (System.Convert.ToDouble(ValorUnitario) <= 0)
                    Respuesta = Respuesta + "ValorUnitario No puede ser cero o negativo ";
            }
            catch
            {
                Respuesta = Respuesta + "ValorUnitario ";
            }

            //---------------------------------------------
            try
            {
                // Discounts, taxes and the per-tax totals are flagged only when negative, and a
                // value that does not parse adds nothing.
                if (System.Convert.ToDouble(Descuento) < 0)
                    Respuesta = Respuesta + "Descuento No puede ser  negativo ";
            }
            catch { }


            try
            {
                if (System.Convert.ToDouble(SubImporte) <= 0)
                    Respuesta = Respuesta + "SubImporte No puede ser cero o negativo ";
            }
            catch
            {
                Respuesta = Respuesta + "SubImporte ";
            }
            //---------------------------------------------
            try
            {
                if (System.Convert.ToDouble(Descuentos) < 0)
                    Respuesta = Respuesta + "Descuentos No puede ser  negativo ";
            }
            catch { }


            try
            {
                if (System.Convert.ToDouble(ImpuestosTrasladados) < 0)
                    Respuesta = Respuesta + "ImpuestosTrasladados No puede ser negativo ";
            }
            catch { }


            try
            {
                if (System.Convert.ToDouble(ImpuestosRetenidos) < 0)
                    Respuesta = Respuesta + "ImpuestosRetenidos No puede ser  negativo ";
            }
            catch { }

            try
            {
                // Unlike the document check, an article Total of zero passes; only negative or
                // unparseable values are flagged.
                if (System.Convert.ToDouble(Total) < 0)
                    Respuesta = Respuesta + "Total No puede ser  negativo ";
            }
            catch
            {
                Respuesta = Respuesta + "Total ";
            }
            //---------------------------------------------
            try
            {
                if (System.Convert.ToDouble(IepsTotal) < 0)
                    Respuesta = Respuesta + "IepsTotal No puede ser  negativo ";
            }
            catch { }
            try
            {
                if (System.Convert.ToDouble(IvaTotal) < 0)
                    Respuesta = Respuesta + "IvaTotal No puede ser  negativo ";
            }
            catch { }
            try
            {
                if (System.Convert.ToDouble(RetencionTotal) < 0)
                    Respuesta = Respuesta + "RetencionTotal No puede ser  negativo ";
            }
            catch { }
            try
            {
                if (System.Convert.ToDouble(IsrTotal) < 0)
                    Respuesta = Respuesta + "IsrTotal No puede ser  negativo ";
            }
            catch { }
            return Respuesta;
        }


        /// <summary>
        /// Checks a payment request against its target invoices. A folio already present in
        /// documentocobrocfdi, or an empty FoliosFactura table, returns at once with a single
        /// message. Otherwise the messages from every row and field are accumulated, and an empty
        /// result means no problem was found.
        /// </summary>
        protected string ComprobarPagos(string Folio, string Serie, string FechaDocumento, string FormaDePago, string Monto, DataTable FoliosFactura)
        {
            string Respuesta = "";
            Respuesta = DatoTablas("SELECT Folio FROM [Tabla]documentocobrocfdi WHERE Folio='" + TextoSQL(Serie + Folio) + "'");

            if (Respuesta != "")
                return "El Folio del documento ya existe. ";
            else if (FoliosFactura.Rows.Count == 0)
                return "Debe indicar a qué factura se abonará el complemento de pago. ";
            else
            {
                for (int Recorrido = 0; Recorrido < FoliosFactura.Rows.Count; Recorrido++)
                {
                    // The per-row messages repeat for each offending invoice, and most of them end
                    // with that invoice's folio in parentheses.
                    if (FoliosFactura.Rows[Recorrido]["FolioRecibido"].ToString() == "")
                        Respuesta = Respuesta + "Compruebe los folios de las facturas a las que se abonará el complemento de pago. ";

                    // Each row is compared with row 0, so all invoices end up required to share
                    // one receptor.
                    if (FoliosFactura.Rows[0]["ReceptorFacturacion"].ToString() != FoliosFactura.Rows[Recorrido]["ReceptorFacturacion"].ToString())
                        Respuesta = Respuesta + "Las facturas a las que se abonará el complemento de pagos tienen que ser al mismo receptor. (" + FoliosFactura.Rows[Recorrido]["Folio"].ToString() + ")";

                    if (FoliosFactura.Rows[Recorrido]["Estado"].ToString() == "Cancelado") Respuesta = Respuesta + "Las facturas a las que se abonará el complemento de pagos no deben estar canceladas. (" + FoliosFactura.Rows[Recorrido]["Folio"].ToString() + ")";
                    // Saldo is converted outside any try block, so a non-numeric Saldo throws out
                    // of this method instead of adding a message.
                    if (System.Convert.ToDouble(FoliosFactura.Rows[Recorrido]["Saldo"].ToString()) == 0) Respuesta = Respuesta + "Las facturas a las que se abonará el complemento de pagos no deben estar saldadas. (" + FoliosFactura.Rows[Recorrido]["Folio"].ToString() + ")";
                    // Only invoices issued with FormaDePago 99 and MetodoDePago PPD may receive a
                    // payment complement.
                    if (FoliosFactura.Rows[Recorrido]["FormaDePago"].ToString() != "99") Respuesta = Respuesta + "La Forma de pago de las facturas que se abonarán debe ser 99 - Por definir. (" + FoliosFactura.Rows[Recorrido]["Folio"].ToString() + ")";
                    if (FoliosFactura.Rows[Recorrido]["MetodoDePago"].ToString() != "PPD") Respuesta = Respuesta + "La Forma de pago de las facturas que se abonarán debe ser PPD - Pago en parcialdades o diferido. (" + FoliosFactura.Rows[Recorrido]["Folio"].ToString() + ")";



                }

                if (FechaDocumento == "")
                    Respuesta = Respuesta + "FechaDocumento ";

                // Same 72-hour window as ComprobarDocumento, measured against FechaActual. An
                // unparseable date adds nothing.
                try
                {
                    DateTime FechaRecibida = System.Convert.ToDateTime(FechaDocumento);
                    DateTime FechaActual = System.Convert.ToDateTime(this.FechaActual());
                    TimeSpan Diferencia = FechaActual - FechaRecibida;
                    double Horas = Diferencia.TotalHours;

                    if (Horas > 72)
                        Respuesta = Respuesta + "La Fecha debe ser menor a 72 horas.";
                }
                catch { }

                if (FormaDePago == "")
                    Respuesta = Respuesta + "FormaDePago ";
                // Monto must parse and be above zero; a value that does not parse adds Monto with
                // no trailing space.
                try
                {
                    if (System.Convert.ToDouble(Monto) <= 0)
                        Respuesta = Respuesta + "Monto no puede ser cero o negativo ";
                }
                catch
                {
                    Respuesta = Respuesta + "Monto";
                }
                return Respuesta;
            }
        }
        #endregion




    }
}
