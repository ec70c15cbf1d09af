/*
 * Turns one or more sales documents into a customer invoice and maintains the local-tax and
 * complement data attached to invoices, building SQL text that runs through Funcion and the
 * catalog helpers. FacturarServicios creates the invoice header and copies each sales line and its
 * serials into the invoice. It then breaks the sales down again and links them to the invoice
 * through FolioFactura, renaming the partial records if anything throws. ComprobarRfc and
 * ComprobarSaldos check the same comma-separated folio list. Local taxes flow from
 * InsertarComplemento to AgregarImpuestoLocal, which inserts a row and calls
 * CalcularImpuestosLocales; EliminarImpuestoLocal deletes a row and runs the same recompute. The
 * methods share the Instruccion field, so each assigns it before executing.
 */
using System;
using System.Web.UI;
using System.Data;
using DrasaLor.clsSelvenix;
using Ionic.Zip;
using Microsoft.Reporting.WebForms;
using System.Runtime.InteropServices;
using System.Web;
using System.Net.Mail;
using System.Xml.Serialization;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using Ionic.Zlib;
using Ionic.Crc;
namespace DrasaLor.clsSelvenix
{
    public partial class clsDocumentos : System.Web.UI.Page
    {
        /// <summary>
        /// Funcion para facturar un servicio, se obtienen todos los valores necesarios para el insert de los registros de la factura
        /// y se hace el desglose del servicio
        /// </summary>
        public void FacturarServicios(out string Error, out string FolioFinal, string Ids, string Global, string Serie, string Folio, string CodigoEmpresa, string UsuarioCreacion)
        {
            // FolioFinal stays empty when ComprobarDatos fails or the general-public customer is
            // missing, because those paths return before the final assignment. After any other
            // path, including a caught exception, it is set to Serie plus FolioFinalTmp.
            FolioFinal = "";
            string FolioFinalAux = "";
            string FolioFinalTmp = "";
            // Starts as Desglosar for the header insert, and both header branches pass it
            // unchanged. The line loop overwrites it later for each sale, so the header always
            // gets Desglosar.
            string DesglosarPrecioCFDI = "Desglosar";
            clsFolios nFolio = new clsFolios();
            Error = ""; //Obtenemos todos los folios
            // Ids may arrive quoted or unquoted: quotes are stripped, the list is split on commas
            // and then rejoined with ',' so that wrapping it in ('...') gives an IN list. For
            // example 'V1','V2' becomes V1','V2, and the queries read IN ('V1','V2'). Spaces are
            // not trimmed, so "V1, V2" keeps a leading space on the second folio.
            string[] Folios = Ids.Replace("'", "").Split(',');
            string IdsSql = string.Join("','", Folios);
            // Becomes "false" as soon as any sales line has an empty or zero Descuento and never
            // returns to "true". One undiscounted line therefore sets it for every later line and
            // for DesglosarVenta.
            string DatosFactura = "true";
            //Comprobamos que se enviaron los datos necesarios para la factura
            ComprobarDatos(out Error, IdsSql, CodigoEmpresa, UsuarioCreacion);
            if (Error != "") return;

            try
            {

                string FacturaLibre = "False";

                // One timestamp taken here serves as the date of every invoice line.
                string Fecha = Funcion.FechaActual();

                // Without a series, the one on the most recent (highest Id) emitted CFDI linked to
                // a customer invoice is reused. Invoice folios renamed with the x_x marker by the
                // failure path below are skipped.
                if (Serie == "" || Serie == null)
                    Serie = Funcion.DatoTablas("SELECT TOP 1 C.Serie FROM [Tabla]documentofacturacliente D INNER JOIN [Tabla]cfdiemitidos C ON D.Folio = C.FolioFactura AND D.Folio NOT LIKE '%x_x%' ORDER BY Id DESC", CodigoEmpresa);

                // Without a folio, the next consecutive number for invoices of this series is
                // requested from clsFolios, again ignoring x_x-marked folios.
                if (Folio == "" || Folio == null)
                    Folio = nFolio.Consecutivo("documentoFacturaCliente D INNER JOIN [Tabla]CfdiEmitidos C ON D.Folio = C.FolioFactura ", " D.Folio ", "D.FechaCreacion", "", "", " C.Serie = '" + Serie + "' AND D.Folio NOT LIKE '%x_x%'", "", "");

                string SqlIns = "";
                string FoliosIns = "";

                // Spaces are removed from the series before it is prefixed to folios and written
                // into the header.
                Serie = Serie.Replace(" ", "");

                System.Data.DataRow orden = null;
                System.Data.DataTable dt = new System.Data.DataTable();
                dt = null;

                string TipoCambio = "";
                string FormaPago = "";
                // Counts how many of the selected sales still have a positive Saldo; it is used
                // only to decide the payment form below.
                int VentasConSaldo = 0;

                //Si el desgloce no es global obtenemos datos del cliente
                if (Global == "")
                {
                    // Non-global invoice: the header takes customer, address, currency and payment
                    // data from the first row of this query, ordered by ReceptorFacturacion and
                    // then by Folio descending. With sales V1 and V2 for the same receptor, V2
                    // supplies the header fields.
                    Instruccion = "SELECT d.*,N.FormaPago,N.UsoCFDI,c.MetodoDePago FROM [Tabla]documentoventa d LEFT JOIN [Tabla]clientes c ON d.ReceptorFacturacion = c.Codigo LEFT JOIN [Tabla]clientesdireccion N on N.Sucursal = d.SucursalFacturacion  AND N.CodigoCliente = C.Codigo WHERE d.Folio IN ('" + IdsSql + "') ORDER BY ReceptorFacturacion, d.Folio DESC";
                    // Rows[0] throws when none of the folios is found, and that exception lands in
                    // the outer catch. No header exists yet, so nothing is renamed there.
                    orden = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
                    FormaPago = orden["FormaPago"].ToString();
                    // When the address payment form is 99, each sale's Saldo is read; if none is
                    // above zero, the form becomes 01. For example, three sales with Saldo 0, 0, 0
                    // give 01, while 0, 15.50, 0 keeps 99. A Saldo that cannot be converted to a
                    // number throws into the outer catch.
                    if (FormaPago == "99")
                    {
                        for (int i2 = 0; i2 < Folios.Length; i2++)
                        {
                            string Saldo2 = Funcion.DatoTablas("SELECT Saldo FROM [Tabla]documentoventa WHERE Folio='" + Folios[i2] + "'", CodigoEmpresa);
                            if (Convert.ToDouble(Saldo2) > 0)
                                VentasConSaldo++;
                        }
                        if (VentasConSaldo == 0)
                            FormaPago = "01";
                    }
                    //Insertamos el encabezado de la factura
                    InsertarDocumento(out Error, out FolioFinalTmp, "FacturaCliente", "", "", "", "", "", Folios[0], "", "", "", "", "", Serie + Folio, "", "", "", "", "", "", "", orden["DiasCredito"].ToString(), "", orden["CodigoMoneda"].ToString(),
                        orden["TipoCambio"].ToString(), DesglosarPrecioCFDI, orden["ReceptorFacturacion"].ToString(), orden["SucursalFacturacion"].ToString(), orden["CodigoRemitente"].ToString(), orden["SucursalRemitente"].ToString(), orden["CodigoDestinatario"].ToString(),
                        orden["SucursalDestinatario"].ToString(), orden["Observaciones"].ToString(), orden["CorreoEnvio"].ToString(), orden["CodigoEquipo"].ToString(), orden["DescripcionFallo"].ToString(), "", "", orden["TipoDescuento"].ToString(),
                        orden["DescuentoIndividual"].ToString(), "0", "0", "0", "0", "0", "", "0", "", "", "", "", "", "", "", "", "", Serie, "", "I", orden["UsoCFDI"].ToString(), FormaPago, orden["MetodoDePago"].ToString(),
                        "", "", "", orden["FolioServicio"].ToString(), orden["Vendedor"].ToString(), orden["Ruta"].ToString(), "", "", "", "", "", 0);
                    // Every invoice line is later written with this exchange rate from the sale;
                    // the global branch fixes it at 1.
                    TipoCambio = orden["TipoCambio"].ToString();

                }
                else
                {
                    // Global invoice: the header goes to a catch-all customer found by name
                    // patterns, with exchange rate 1 and no remitter, recipient, equipment or
                    // sale-specific fields.
                    TipoCambio = "1";
                    Instruccion = "SELECT * FROM [Tabla]clientes c INNER JOIN [Tabla]clientesdireccion N on C.Codigo = N.CodigoCliente  WHERE c.NombreEmpresa LIKE '%Ventas de Mostrador%' OR c.NombreEmpresa LIKE '%Publico General%' OR c.NombreEmpresa LIKE '%Ventas a Mostrador%' OR c.NombreEmpresa LIKE '%Publico en General%' OR c.NombreEmpresa LIKE '%Cliente de Mostrador%'  ";

                    // Rows[0] on an empty result throws, and this catch turns that into null. The
                    // missing-customer case then produces a readable message instead of reaching
                    // the outer catch.
                    try
                    {
                        orden = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
                    }
                    catch
                    {
                        orden = null;
                    }
                    if (orden == null)
                    {
                        Error = "Debe registrar el usuario de Ventas de Mostrador";

                        // This return comes before any header is inserted, so nothing needs
                        // undoing and FolioFinal stays empty.
                        return;
                    }

                    // Where the other branch passes Serie plus Folio, this one passes Folio alone,
                    // and it fills a further folio position the other leaves empty. The discount
                    // type is fixed as Dinero. The FolioFinalTmp that InsertarDocumento returns is
                    // the folio used with Serie for every later lookup.
                    InsertarDocumento(out Error, out FolioFinalTmp, "FacturaCliente", "", "", "", "", "", Folios[0], "", Folio, "", "", "", Folio, "", "", "", "", "", "", "", orden["DiasCredito"].ToString(), "", orden["CodigoMoneda"].ToString(),
                        "1.0000", DesglosarPrecioCFDI, orden["Codigo"].ToString(), orden["Sucursal"].ToString(), "", "", "", "", "", orden["Correo"].ToString(), "", "", "", "", "Dinero",
                        "0", "0", "0", "0", "0", "0", "", "0", "", "", "", "", "", "", "", "", "", Serie, "", "I", orden["UsoCFDI"].ToString(), orden["FormaPago"].ToString(), orden["MetodoDePago"].ToString(),
                        "", "", "", "", "", "", "", "", "", "", "", 0);

                }
                //Recalculamos los valores unitarios de cada documento
                for (int i = 0; i < Folios.Length; i++)
                    RecalcularValorUnitario(Folios[i], "venta");

                // Unit values of every sale are recalculated first so the lines read here carry
                // the updated ValorUnitario. Only lines not marked Eliminado are taken, each
                // joined to its sale to get that sale's DesglosarPrecio.
                Instruccion = "SELECT E.*,DesglosarPrecio FROM [Tabla]desgloseventa E INNER JOIN [Tabla]documentoventa D ON D.Folio = E.FolioDocumento WHERE E.FolioDocumento IN ('" + IdsSql + "') AND E.Estado <> 'Eliminado'";
                // Lines come in whatever order the database returns; the loop below treats each
                // change of FolioDocumento as a new sale.
                System.Data.DataTable dt2 = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
                SqlIns = "0";
                // Holds the FolioDocumento whose breakdown mode is currently loaded, so
                // ImpuestosVenta is queried once per run of consecutive lines from the same sale.
                string p = "";


                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    if (dt2.Rows[i]["Descuento"].ToString() == "" || Convert.ToDouble(dt2.Rows[i]["Descuento"]) == 0)
                        DatosFactura = "false";

                    //De cada servicios(FolioDocumento) checamos la forma de desglose que tenga cada uno
                    if (p == "" || p != dt2.Rows[i]["FolioDocumento"].ToString())
                    {
                        p = dt2.Rows[i]["FolioDocumento"].ToString();
                        try
                        {
                            // A sale with rows in ImpuestosVenta becomes Aumentar when its
                            // DesglosarPrecio is Aumentar or Desglosar, and Desglosar otherwise. A
                            // sale with no tax rows, or a failed lookup, always uses Desglosar.
                            // For example, a sale marked Desglosar that has tax rows is copied as
                            // Aumentar, while the same sale without tax rows stays Desglosar.
                            dt = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]ImpuestosVenta WHERE FolioDocumento IN ('" + p + "')", CodigoEmpresa);
                            if (dt.Rows.Count > 0)
                            {
                                if (dt2.Rows[i]["DesglosarPrecio"].ToString() == "Aumentar" || dt2.Rows[i]["DesglosarPrecio"].ToString() == "Desglosar")
                                    DesglosarPrecioCFDI = "Aumentar";
                                else
                                    DesglosarPrecioCFDI = "Desglosar";
                            }
                            else
                                DesglosarPrecioCFDI = "Desglosar";
                        }
                        catch
                        {
                            DesglosarPrecioCFDI = "Desglosar";
                        }
                    }

                    if (DatosFactura == "true")
                    {
                        if (orden["DesglosarPrecio"].ToString() == "")
                            DatosFactura = "true";
                    }

                    // A line without ClaveUnidad takes the article's UnidadMediadPieza. The value
                    // is written only into the in-memory row so it can be passed to the invoice
                    // line; the sales table is not changed.
                    if (dt2.Rows[i]["ClaveUnidad"].ToString() == "")
                        dt2.Rows[i]["ClaveUnidad"] = Funcion.DatoTablas("SELECT UnidadMediadPieza FROM [Tabla]articulos WHERE Codigo='" + dt2.Rows[i]["CodigoArticulo"].ToString() + "'", CodigoEmpresa);

                    //Insertamos el desglose de la factura
                    FoliosIns = InsertarDesglose(out Error, out FolioFinalAux, "FacturaCliente", "", Serie + FolioFinalTmp, i, dt2.Rows[i]["CodigoArticulo"].ToString(), Convert.ToDecimal(dt2.Rows[i]["Cantidad"].ToString()), dt2.Rows[i]["UnidadMedida"].ToString(),
                        Convert.ToInt32(dt2.Rows[i]["VentaPorCaja"].ToString()), dt2.Rows[i]["DescripcionComplementaria"].ToString(), Convert.ToDecimal(dt2.Rows[i]["ValorUnitario"].ToString()), Convert.ToDecimal(dt2.Rows[i]["Descuento"].ToString()),
                        dt2.Rows[i]["TipoDescuento"].ToString(), 0, 0, 0, 0, 0, 0, Fecha, 0, Convert.ToDecimal(dt2.Rows[i]["Validados"].ToString()), Convert.ToDecimal(dt2.Rows[i]["Costo"].ToString()), dt2.Rows[i]["Tecnico"].ToString(), "Activo",
                        "False", DesglosarPrecioCFDI, orden["CodigoMoneda"].ToString(), TipoCambio, dt2.Rows[i]["ClaveProdServ"].ToString(), dt2.Rows[i]["ClaveUnidad"].ToString(), FacturaLibre, dt2.Rows[i]["NoIdentificacion"].ToString(), "", "", "0", "", "", "", "", "",
                        "", DatosFactura,false,"","");




                    SqlIns = SqlIns + ",'" + FoliosIns + "'";
                    DataTable SeriesDesglose = new DataTable();
                    // FoliosIns is the Id of the invoice line just created by InsertarDesglose,
                    // which receives the loop index, the sale line's quantities and prices, and
                    // the header folio Serie plus FolioFinalTmp. Its NumeroArticulo is read back
                    // because the copied serials must point at the invoice line number, not the
                    // sale line number.
                    string NumeroArticuloFactura = Funcion.DatoTablas("SELECT NumeroArticulo FROM [Tabla]desglosefacturacliente WHERE Id=" + FoliosIns, CodigoEmpresa);
                    //Ahora insertamos la relación de cada desglose con la serie
                    SeriesDesglose = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]Seriesventa WHERE FolioDocumento ='" + dt2.Rows[i]["FolioDocumento"].ToString() + "' AND NumeroArticulo='" + dt2.Rows[i]["NumeroArticulo"].ToString() + "' AND Estado<> 'Eliminado'", CodigoEmpresa);
                    // Each serial registered on the matching sale line (same FolioDocumento and
                    // NumeroArticulo, not Eliminado) is saved again for the invoice under
                    // NumeroArticuloFactura. Its amounts are copied from the sale serial, except a
                    // fixed 0.0000 in the position after Cantidad.
                    for (int j = 0; j < SeriesDesglose.Rows.Count; j++)
                    {
                        clsArticulos Art = new clsArticulos();
                        Art.GuardarSerieDocumento(out Error, "", Serie + FolioFinalTmp, NumeroArticuloFactura, SeriesDesglose.Rows[j]["CodigoArticulo"].ToString(), SeriesDesglose.Rows[j]["CodigoSerie"].ToString(), SeriesDesglose.Rows[j]["Cantidad"].ToString()
                            , "0.0000", SeriesDesglose.Rows[j]["Validados"].ToString(), SeriesDesglose.Rows[j]["ValorUnitario"].ToString(), SeriesDesglose.Rows[j]["Descuento"].ToString(), SeriesDesglose.Rows[j]["TipoDescuento"].ToString()
                            , SeriesDesglose.Rows[j]["SubImporte"].ToString(), SeriesDesglose.Rows[j]["Descuentos"].ToString(), SeriesDesglose.Rows[j]["Importe"].ToString(), SeriesDesglose.Rows[j]["ImpuestosTrasladados"].ToString()
                            , SeriesDesglose.Rows[j]["ImpuestosRetenidos"].ToString(), SeriesDesglose.Rows[j]["Total"].ToString(), SeriesDesglose.Rows[j]["Abonos"].ToString(), SeriesDesglose.Rows[j]["Devoluciones"].ToString(),
                            SeriesDesglose.Rows[j]["Intereses"].ToString(), SeriesDesglose.Rows[j]["Saldo"].ToString(), SeriesDesglose.Rows[j]["TotalLetra"].ToString(), "Activo", "FacturaCliente", "", "", "", "");
                    }
                }

                //Recalculamos la forma en que se muestra el desglose
                for (int i = 0; i < Folios.Length; i++)
                {
                    // Saldo is read before DesglosarVenta runs so that a sale that had a zero
                    // balance can be put back to exactly 0 afterwards.
                    string saldo = Funcion.DatoTablas("SELECT Saldo FROM [Tabla]documentoventa WHERE Folio='" + Folios[i] + "'", CodigoEmpresa);
                    // The mode is read again from the sale itself: Aumentar or Desglosar map to
                    // Aumentar, and anything else, including an empty value, maps to Desglosar.
                    // Unlike in the line loop, tax rows are not consulted here.
                    DesglosarPrecioCFDI = Funcion.DatoTablas("SELECT DesglosarPrecio FROM [Tabla]documentoventa  WHERE Folio='" + Folios[i] + "'", CodigoEmpresa);
                    if (DesglosarPrecioCFDI == "Aumentar" || DesglosarPrecioCFDI == "Desglosar")
                        DesglosarPrecioCFDI = "Aumentar";
                    else
                        DesglosarPrecioCFDI = "Desglosar";

                    // DesglosarVenta reprocesses the sale with that mode and with the final
                    // DatosFactura value left by the line loop.
                    DesglosarVenta(Folios[i], DesglosarPrecioCFDI, DatosFactura,"");
                    // Only sales whose balance was zero beforehand are forced back to 0; a sale
                    // with a positive balance keeps whatever DesglosarVenta left.
                    if (Convert.ToDouble(saldo) == 0)
                        Funcion.RegistroModificado("UPDATE [Tabla]documentoventa SET Saldo = 0 WHERE Folio='" + Folios[i] + "'", "", "");

                }
                //Actualizamos el id de la factura
                Instruccion = "UPDATE [Tabla]documentoventa SET FolioFactura='" + Serie + FolioFinalTmp + "' WHERE Folio IN('" + IdsSql + "')";
                // Every selected sale is linked to the new invoice through FolioFactura; the
                // failure path below clears this link again.
                Funcion.RegistroModificado(Instruccion, "", "");
                clsFinanzas Finanzas = new clsFinanzas();
                // ActualizarDatosFactura runs last, once the lines, serials and sale links exist.
                Finanzas.ActualizarDatosFactura(Serie + FolioFinalTmp);
            }
            catch (Exception e)
            {
                //Si marca algún error en la factura eliminamos el desglose y el encabezado
                if (FolioFinalTmp != "")
                {
                    string Folio4 = "";
                    // On failure after the header exists, the invoice, its lines and its tax rows
                    // are moved to the folio x_x + random code + _ + FolioFinalTmp, and the sales
                    // are unlinked. For example, FolioFinalTmp 120 with a code such as AB gives
                    // x_xAB_120. The Serie and Folio lookups at the top of this method skip such
                    // folios through their NOT LIKE '%x_x%' filters.
                    nFolio.CodigoAleatorio(out Folio4, 2, CodigoEmpresa);
                    Folio4 = "x_x" + Folio4 + "_" + FolioFinalTmp;

                    Instruccion = "UPDATE [Tabla]documentofacturacliente SET Folio = '" + Folio4 + "', FolioFactura = '" + Folio4 + "' WHERE FOLIO ='" + Serie + FolioFinalTmp + "'";
                    Funcion.RegistroModificado(Instruccion, "", "");

                    Instruccion = "UPDATE [Tabla]desglosefacturacliente SET  FolioDocumento = '" + Folio4 + "' WHERE FolioDocumento ='" + Serie + FolioFinalTmp + "'";
                    Funcion.RegistroModificado(Instruccion, "", "");

                    Instruccion = "UPDATE [Tabla]impuestosfacturacliente SET FolioDocumento='" + Folio4 + "' WHERE FolioDocumento='" + Serie + FolioFinalTmp + "'";
                    Funcion.RegistroModificado(Instruccion, "", "");

                    Instruccion = "UPDATE [Tabla]documentoventa SET FolioFactura='' WHERE Folio IN('" + IdsSql + "')";
                    Funcion.RegistroModificado(Instruccion, "", "");
                }
                // The message is returned through Error, and FolioFinal is still filled below with
                // the folio of the failed invoice.
                Error = "Error al crear la factura: " + e.Message;

            }

            // Reached after success and after a caught exception alike.
            FolioFinal = Serie + FolioFinalTmp;

        }

        /// <summary>
        /// Returns true only when every folio's Rfc equals the first folio's, comparing the value
        /// DatoTablas returns for each; a list with one folio always passes. For example, V1 and V2
        /// whose receivers share an Rfc give true, while adding V3 with another Rfc returns false
        /// when the loop reaches V3.
        /// </summary>
        public bool ComprobarRfc(string Ids, string CodigoEmpresa)
        {
            string[] Folios = Ids.Replace("'", "").Split(',');
            for (int j = 0; j < Folios.Length; j++)
            {

                if (Funcion.DatoTablas("SELECT Rfc FROM  [Tabla]documentoventa v INNER JOIN [Tabla]clientesdireccion c ON v.ReceptorFacturacion = c.CodigoCliente WHERE Folio='" + Folios[0] + "'", CodigoEmpresa) != Funcion.DatoTablas("SELECT Rfc FROM  [Tabla]documentoventa v INNER JOIN [Tabla]clientesdireccion c ON v.ReceptorFacturacion = c.CodigoCliente WHERE Folio='" + Folios[j] + "'", CodigoEmpresa))
                {
                    return false;
                }
            }
            return true;
        }


        public bool ComprobarSaldos(string Ids, string CodigoEmpresa)
        {
            string[] Folios = Ids.Replace("'", "").Split(',');
            for (int j = 0; j < Folios.Length; j++)
            {

                if (Convert.ToDouble(Funcion.DatoTablas("SELECT Saldo FROM [Tabla]documentoVenta WHERE Folio='" + Folios[j] + "'", CodigoEmpresa)) > 0)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Applies one document's local taxes to its stored Total as Total minus
        /// RetencionLocalTotal plus TrasladoLocalTotal; for example, 1160 − 116 + 20 = 1064. The
        /// document table is documento + Documento, joined to TablaImpuestosLocales on
        /// FolioDocumento. Each call adjusts whatever Total is currently stored, so Total must have
        /// been recomputed first. A database failure comes back in Error instead of being thrown.
        /// </summary>
        public void RevisarImpuestosLocales(out string Error, string Documento, string TablaImpuestosLocales, string FolioDocumento)
        {
            Error = "";
            Instruccion = "UPDATE D SET Total =Total-RetencionLocalTotal+TrasladoLocalTotal FROM [Tabla]documento" + Documento + " D INNER JOIN [Tabla]" + TablaImpuestosLocales + " E  ON E.FolioDocumento =  D.Folio WHERE Folio = '" + FolioDocumento + "'";

            try
            {
                Funcion.RegistroModificado(Instruccion, "", "");
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }
        }

        /// <summary>
        /// Stores one complement on an invoice, chosen by Complemento: Donatarias, ImpuestoLocal or
        /// ComercioExterior. Any other value does nothing and leaves Error empty. Any exception,
        /// such as an unparseable FechaAutorizacion, is returned as its message in Error.
        /// </summary>
        public void InsertarComplemento(out string Error, string Complemento, string Folio, string Documento, string TablaCfdi, string NoAutorizacion,
            string FechaAutorizacion, string Leyenda, string NombreImpuesto, string TipoImpuesto, string TipoOperacion, string ClaveDePedimento,
            string CertificadoOrigen, string NumCertificadoOrigen, string NumeroExportadorConfiable, string Incoterm, string Subdivision,
            string Observaciones, string TipoCambioUSD, string TotalUSD, string NumRegIdTribPropietario, string ResidenciaFiscalPropietario,
             string MotivoTraslado, string CodigoEmpresa, string Usuario)
        {
            // Used as the creation and modification date of the exterior complement and passed on
            // to AgregarImpuestoLocal.
            string Fecha = Funcion.FechaActual();
            string FormatoFecha = "yyyy-MM-dd";
            Error = "";
            try
            {
                if (Complemento == "Donatarias")
                {
                    // The authorization data goes onto the invoice's CFDI row in TablaCfdi, with
                    // the date normalized to yyyy-MM-dd. The same three values are then saved
                    // through GuardarenConfiguraciones.
                    Instruccion = "UPDATE [Tabla]" + TablaCfdi + " SET NoAutorizacion ='" + EscaparTexto(NoAutorizacion) + "', FechaAutorizacion='" + Convert.ToDateTime(FechaAutorizacion).ToString(FormatoFecha) + "', Leyenda = '" + EscaparTexto(Leyenda) + "' WHERE FolioFactura = '" + EscaparTexto(Folio) + "' ";
                    Funcion.RegistroModificado(Instruccion, "", "");

                    Funcion.GuardarenConfiguraciones("NoAutorizacion", NoAutorizacion, "", "", "");
                    Funcion.GuardarenConfiguraciones("FechaAutorizacion", Convert.ToDateTime(FechaAutorizacion).ToString(FormatoFecha), "", "", "");
                    Funcion.GuardarenConfiguraciones("Leyenda", Leyenda, "", "", "");
                }
                else if (Complemento == "ImpuestoLocal")
                {
                    // NombreImpuesto is matched against Impuestos.Codigo inside
                    // AgregarImpuestoLocal, and the Error it sets replaces this method's.
                    AgregarImpuestoLocal(out Error, NombreImpuesto, Folio, Documento, TipoImpuesto, Fecha, Usuario);
                }
                else if (Complemento == "ComercioExterior")
                {
                    // Blank numeric fields become 0 before being written, so a TipoCambioUSD of ""
                    // is stored as 0.
                    if (CertificadoOrigen == "")
                        CertificadoOrigen = "0";

                    if (TipoCambioUSD == "")
                        TipoCambioUSD = "0";

                    if (TotalUSD == "")
                        TotalUSD = "0";

                    // There is one exterior complement row per FolioDocumento: if none exists, a
                    // row is inserted with Version 1.1; otherwise the existing row is updated by
                    // Id.
                    string Id = Funcion.DatoTablas("SELECT Id FROM [Tabla]exteriorcomplemento WHERE FolioDocumento='" + Folio + "'", CodigoEmpresa);
                    if (Id == "")
                    {
                        Instruccion = "INSERT INTO [Tabla]exteriorcomplemento(FolioDocumento,Version,TipoOperacion,ClaveDePedimento,CertificadoOrigen,NumCertificadoOrigen,NumeroExportadorConfiable,Incoterm,Subdivision,Observaciones,TipoCambioUSD,TotalUSD,NumRegIdTribPropietario,ResidenciaFiscalPropietario,MotivoTraslado,UsuarioCreacion,FechaCreacion,FechaModificacion,UsuarioModificacion) VALUES " +
                                    "('" + EscaparTexto(Folio) + "','1.1','" + EscaparTexto(TipoOperacion) + "','" + EscaparTexto(ClaveDePedimento) + "','" + EscaparTexto(CertificadoOrigen) + "','" + EscaparTexto(NumCertificadoOrigen) + "','" + EscaparTexto(NumeroExportadorConfiable) + "','" + EscaparTexto(Incoterm) + "','" + EscaparTexto(Subdivision) + "','" + EscaparTexto(Observaciones) + "','" + EscaparTexto(TipoCambioUSD) + "','" + EscaparTexto(TotalUSD) + "','" + EscaparTexto(NumRegIdTribPropietario) + "','" + EscaparTexto(ResidenciaFiscalPropietario) + "','" + EscaparTexto(MotivoTraslado) + "','" + EscaparTexto(Usuario) + "','" + Fecha + "','" + Fecha + "','" + EscaparTexto(Usuario) + "') ";
                    }
                    else
                    {
                        Instruccion = "UPDATE [Tabla]exteriorcomplemento SET TipoOperacion='" + EscaparTexto(TipoOperacion) + "',ClaveDePedimento='" + EscaparTexto(ClaveDePedimento) + "',CertificadoOrigen='" + EscaparTexto(CertificadoOrigen) +
                         "',NumCertificadoOrigen='" + EscaparTexto(NumCertificadoOrigen) + "',NumeroExportadorConfiable='" + EscaparTexto(NumeroExportadorConfiable) + "',Incoterm='" + EscaparTexto(Incoterm) + "',SubDivision='" + EscaparTexto(Subdivision) + "',Observaciones='" + EscaparTexto(Observaciones) + "'," +
                         "TipoCambioUSD='" + EscaparTexto(TipoCambioUSD) + "',NumRegIdTribPropietario='" + EscaparTexto(NumRegIdTribPropietario) + "',ResidenciaFiscalPropietario='" + EscaparTexto(ResidenciaFiscalPropietario) + "',MotivoTraslado='" + EscaparTexto(MotivoTraslado) + "',FechaModificacion='" + Fecha + "',UsuarioModificacion='" + EscaparTexto(Usuario) + "' WHERE Id=" + Id;
                    }

                    // Runs the statement built by either branch; a database failure comes back
                    // through the catch as Error.
                    Funcion.RegistroModificado(Instruccion, "", "");

                }


            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }

        }

        /// <summary>
        /// Adds or refreshes one local tax on a document, then recomputes every local-tax total and
        /// the document Total. The rate comes from Impuestos looked up by Codigo, and its amount is
        /// SubImporte × Monto / 100; for SubImporte 1000 and Monto 4 that is 40. Error keeps the
        /// message of the last catalog call.
        /// </summary>
        public void CalcularImpuestoLocal(out string Error, string NombreImpuesto, string FolioDocumento, string Documento, string TipoImpuesto, string FechaActual, string Usuario)
        {
            Error = "";
            clsCatalogos Catalogos = new clsCatalogos();
            System.Data.DataRow orden = null;
            System.Data.DataRow Registro = null;
            /*Obtenemos la tabla de de todos los registros de los impuestos locales existentes en la factura calculada*/
            System.Data.DataTable Impuestos = Catalogos.ListarDatos(out Error, FolioDocumento, "impuestoslocalesemitidos", "FolioDocumento", "*", "", "");
            /*Obtenemos registro de la factura calculada*/
            System.Data.DataRow Documentos = Catalogos.Seleccionar(out Error, FolioDocumento, "documento" + Documento, "Folio", "*", "", "");

            /*Si el impuesto local a agregar no es nulo o vacio*/
            if (NombreImpuesto != "" && NombreImpuesto != null)
            {
                Registro = Catalogos.Seleccionar(out Error, NombreImpuesto, "Impuestos", "Codigo", "*", "", "");

                // orden is the existing local-tax row of this name whose column named "Total"
                // followed by TipoImpuesto equals the catalog Monto.
                orden = Catalogos.Seleccionar(out Error, FolioDocumento, "impuestoslocalesemitidos", "FolioDocumento", "", " AND NomImpLocal = '" + NombreImpuesto + "' AND Total" + TipoImpuesto + " = '" + Registro["Monto"].ToString() + "'","");

                string NomImpLocal = "0";
                string NomImpLocaTraslado = "0";
                string RetencionLocal = "0";
                string TrasladoLocal = "0";
                decimal RetencionLocalTotal = 0;
                decimal TrasladoLocalTotal = 0;

                // Only Retenido and Trasladado fill a rate; any other TipoImpuesto leaves both
                // rates and both totals at 0.
                if (TipoImpuesto == "Retenido")
                {
                    NomImpLocal = Registro["NombreImpuesto"].ToString();
                    RetencionLocal = Registro["Monto"].ToString();
                    RetencionLocalTotal = (Convert.ToDecimal(Documentos["SubImporte"].ToString()) * Convert.ToDecimal(RetencionLocal)) / 100;
                }
                else if (TipoImpuesto == "Trasladado")
                {
                    NomImpLocaTraslado = NombreImpuesto;
                    TrasladoLocal = Registro["Monto"].ToString();
                    TrasladoLocalTotal = (Convert.ToDecimal(Documentos["SubImporte"].ToString()) * Convert.ToDecimal(TrasladoLocal)) / 100;
                }

                /*Si el impuesto ya esta agregado, actualiza el registro de la tabla impuestoslocalesemitidos, en caso de no existir lo inserta*/
                try
                {
                   
                    // When no matching row was found, orden is null and this access throws, so the
                    // catch inserts a new row. The catch, not the if, is the insert path.
                    if (orden["Id"].ToString() != null)
                    {
                        Instruccion = "UPDATE [Tabla]impuestoslocalesemitidos SET RetencionLocalTotal ='" + RetencionLocal + "',TrasladoLocalTotal='" + TrasladoLocal + "',FechaModificacion='" + FechaActual + "',UsuarioModificacion='" + Usuario + "' WHERE Id = " + orden["Id"].ToString();
                        Funcion.RegistroModificado(Instruccion, "", "");
                    }
                
                }
                catch
                {
                    Instruccion = "INSERT INTO [Tabla]impuestoslocalesemitidos (FolioDocumento,NomImpLocal,RetencionLocal,TrasladoLocal,RetencionLocalTotal,TrasladoLocalTotal,UsuarioCreacion,FechaCreacion,FechaModificacion,UsuarioModificacion) VALUES " +
                    "('" + FolioDocumento + "','" + Registro["NombreImpuesto"].ToString() + "','" + RetencionLocal + "','" + TrasladoLocal + "','" + RetencionLocalTotal + "','" + TrasladoLocalTotal + "','" + Usuario + "','" + FechaActual + "','" + FechaActual + "','" + Usuario + "') ";
                    Funcion.RegistroModificado(Instruccion, "", "");
                }
                // The list is reloaded so the check below sees a row that was just inserted.
                Impuestos = Catalogos.ListarDatos(out Error, FolioDocumento, "impuestoslocalesemitidos", "FolioDocumento", "*", "", "");
            }
            /*Si existe registros y el impuesto local es igual  al registro existente se actualizan y se calcula el total, si el impuesto local a
              agregar no existe entonces solo se actualizan y se calcula el total*/
            if (Impuestos.Rows.Count > 0)
            {
                // Recomputes both totals for all local-tax rows of the invoice from its current
                // SubImporte, leaving a total at 0 when its rate is not positive, and then applies
                // them to Total. Both statements address documentofacturacliente whatever
                // Documento is.
                Funcion.RegistroModificado("UPDATE I SET RetencionLocalTotal =  CASE WHEN  (RetencionLocal > 0) THEN (D.SubImporte*RetencionLocal)/100 ELSE 0 END, TrasladoLocalTotal =  CASE WHEN  (TrasladoLocal > 0) THEN (D.SubImporte*TrasladoLocal)/100 ELSE 0 END  FROM [Tabla]impuestoslocalesemitidos I INNER JOIN [Tabla]documentofacturacliente D ON D.Folio = I.FolioDocumento WHERE I.FolioDocumento = '" + FolioDocumento + "'", "", "");
                Funcion.RegistroModificado("UPDATE D SET D.Total = Total - I.RetencionLocalTotal + I.TrasladoLocalTotal FROM [Tabla]impuestoslocalesemitidos I  INNER JOIN [Tabla]documentofacturacliente D ON D.Folio = I.FolioDocumento WHERE D.Folio = '" + FolioDocumento + "' ", "", "");
            }
        }

        /// <summary>
        /// Inserts a new local-tax row for the document, then hands over to
        /// CalcularImpuestosLocales to recompute totals. NombreImpuesto is matched against
        /// Impuestos.Codigo here, and the catalog's NombreImpuesto is what gets stored and passed
        /// on. The row is always inserted, so adding the same tax twice gives two rows. Nothing
        /// happens when NombreImpuesto is empty or null.
        /// </summary>
        public void AgregarImpuestoLocal(out string Error, string NombreImpuesto, string FolioDocumento, string Documento, string TipoImpuesto, string FechaActual, string Usuario)
        {
            Error = "";
            clsCatalogos Catalogos = new clsCatalogos();
            System.Data.DataRow Registro = null;

            /*Obtenemos registro de la factura calculada*/
            System.Data.DataRow Documentos = Catalogos.Seleccionar(out Error, FolioDocumento, "documento" + Documento, "Folio", "*", "", "");

            /*Si el impuesto local a agregar no es nulo o vacio*/
            if (NombreImpuesto != "" && NombreImpuesto != null)
            {
               
                Registro = Catalogos.Seleccionar(out Error, NombreImpuesto, "Impuestos", "Codigo", "*", "", "");

                string NomImpLocal = "0";
                string NomImpLocaTraslado = "0";
                string RetencionLocal = "0";
                string TrasladoLocal = "0";
                decimal RetencionLocalTotal = 0;
                decimal TrasladoLocalTotal = 0;

                // Retenido fills only the retention rate and total, and Trasladado only the
                // transfer ones. For SubImporte 2500 and Monto 1.5 the total is 2500 × 1.5 / 100 =
                // 37.5; any other value stores zeros.
                if (TipoImpuesto == "Retenido")
                {
                    NomImpLocal = Registro["NombreImpuesto"].ToString();
                    RetencionLocal = Registro["Monto"].ToString();
                    RetencionLocalTotal = (Convert.ToDecimal(Documentos["SubImporte"].ToString()) * Convert.ToDecimal(RetencionLocal)) / 100;
                }
                else if (TipoImpuesto == "Trasladado")
                {
                    NomImpLocaTraslado = NombreImpuesto;
                    TrasladoLocal = Registro["Monto"].ToString();
                    TrasladoLocalTotal = (Convert.ToDecimal(Documentos["SubImporte"].ToString()) * Convert.ToDecimal(TrasladoLocal)) / 100;
                }

                Instruccion = "INSERT INTO [Tabla]impuestoslocalesemitidos (FolioDocumento,NomImpLocal,RetencionLocal,TrasladoLocal,RetencionLocalTotal,TrasladoLocalTotal,UsuarioCreacion,FechaCreacion,FechaModificacion,UsuarioModificacion) VALUES " +
                   "('" + FolioDocumento + "','" + Registro["NombreImpuesto"].ToString() + "','" + RetencionLocal + "','" + TrasladoLocal + "','" + RetencionLocalTotal + "','" + TrasladoLocalTotal + "','" + Usuario + "','" + FechaActual + "','" + FechaActual + "','" + Usuario + "') ";
                Funcion.RegistroModificado(Instruccion, "", "");

                // The catalog name, not the Codigo received, is passed on because
                // CalcularImpuestosLocales looks taxes up by NombreImpuesto.
                CalcularImpuestosLocales(FolioDocumento,Documento, Registro["NombreImpuesto"].ToString(),TipoImpuesto);
            }
        }

        /// <summary>
        /// Recomputes a document after its local taxes change. GuardarTotales runs first; then each
        /// local-tax total is set to SubImporte × rate / 100, rounded to two decimals; then Total
        /// is lowered by retentions and raised by transfers; finally TotalLetra is rewritten from
        /// the new Total. When no local-tax rows remain, only GuardarTotales runs. Helper errors
        /// collect in Error2 and are not returned.
        /// </summary>
        protected void CalcularImpuestosLocales(string FolioDocumento, string Documento, string NombreImpuesto, string TipoImpuesto)
        {
            string Error2= "";
            clsCatalogos Catalogos = new clsCatalogos();
            System.Data.DataRow orden = null;
            System.Data.DataRow Registro = null;
            /*Obtenemos la tabla de de todos los registros de los impuestos locales existentes en la factura calculada*/
            System.Data.DataTable Impuestos = Catalogos.ListarDatos(out Error2, FolioDocumento, "impuestoslocalesemitidos", "FolioDocumento", "*", "", "");
            /*Obtenemos registro de la factura calculada*/
            System.Data.DataRow Documentos = Catalogos.Seleccionar(out Error2, FolioDocumento, "documento" + Documento, "Folio", "*", "", "");

            /*Si el impuesto local a agregar no es nulo o vacio*/
            if (NombreImpuesto != "" && NombreImpuesto != null)
            {
                // The catalog is searched by NombreImpuesto here, matching the name that
                // AgregarImpuestoLocal and EliminarImpuestoLocal pass in.
                Registro = Catalogos.Seleccionar(out Error2, NombreImpuesto, "Impuestos", "NombreImpuesto", "*", "", "");
                if (TipoImpuesto == "Retenido")
                    orden = Catalogos.Seleccionar(out Error2, FolioDocumento, "impuestoslocalesemitidos", "FolioDocumento", "*", " AND NomImpLocal = '" + NombreImpuesto + "' AND RetencionLocal = '" + Registro["Monto"].ToString() + "'", "");
                else
                    orden = Catalogos.Seleccionar(out Error2, FolioDocumento, "impuestoslocalesemitidos", "FolioDocumento", "", " AND NomImpLocal = '" + NombreImpuesto + "' AND TrasladoLocal = '" + Registro["Monto"].ToString() + "'", "");


                string NomImpLocal = "0";
                string NomImpLocaTraslado = "0";
                string RetencionLocal = "0";
                string TrasladoLocal = "0";
                decimal RetencionLocalTotal = 0;
                decimal TrasladoLocalTotal = 0;

                if (TipoImpuesto == "Retenido")
                {
                    NomImpLocal = Registro["NombreImpuesto"].ToString();
                    RetencionLocal = Registro["Monto"].ToString();
                    RetencionLocalTotal = (Convert.ToDecimal(Documentos["SubImporte"].ToString()) * Convert.ToDecimal(RetencionLocal)) / 100;
                }
                else if (TipoImpuesto == "Trasladado")
                {
                    NomImpLocaTraslado = NombreImpuesto;
                    TrasladoLocal = Registro["Monto"].ToString();
                    TrasladoLocalTotal = (Convert.ToDecimal(Documentos["SubImporte"].ToString()) * Convert.ToDecimal(TrasladoLocal)) / 100;
                }

                Impuestos = Catalogos.ListarDatos(out Error2, FolioDocumento, "impuestoslocalesemitidos", "FolioDocumento", "*", "", "");

            }
            /*Si existen registros se recalculan los totales de los impuestos locales y el total del documento*/
            if (Impuestos.Rows.Count > 0)
            {


                // GuardarTotales runs before the local-tax adjustments, so the subtractions and
                // additions in the loop below start from the Total it stores.
                GuardarTotales(out Error2, Documento, "Folio", FolioDocumento, "");

                // Rounding happens per row: SubImporte 1234.56 at rate 10 gives 123.456, stored as
                // 123.46.
                Funcion.RegistroModificado("UPDATE I SET RetencionLocalTotal =  CASE WHEN  (RetencionLocal > 0) THEN ROUND((D.SubImporte*RetencionLocal)/100,2) ELSE 0 END, TrasladoLocalTotal =  CASE WHEN  (TrasladoLocal > 0) THEN ROUND((D.SubImporte*TrasladoLocal)/100,2) ELSE 0 END  FROM [Tabla]impuestoslocalesemitidos I INNER JOIN [Tabla]documentofacturacliente D ON D.Folio = I.FolioDocumento WHERE I.FolioDocumento = '" + FolioDocumento + "'", "", "");

                Impuestos = Catalogos.ListarDatos(out Error2, FolioDocumento, "impuestoslocalesemitidos", "FolioDocumento", "*", "", "");

                // Each local-tax row adjusts Total separately with its own values. With Total
                // 1160, a retention row of 116 and a transfer row of 20, Total goes to 1044 and
                // then to 1064.
                for (int i = 0; i < Impuestos.Rows.Count; i++)
                {
                    Funcion.RegistroModificado("UPDATE D SET D.Total = Total - " + Impuestos.Rows[i]["RetencionLocalTotal"].ToString() + " + " + Impuestos.Rows[i]["TrasladoLocalTotal"].ToString() + " FROM [Tabla]impuestoslocalesemitidos I  INNER JOIN [Tabla]documentofacturacliente D ON D.Folio = I.FolioDocumento WHERE D.Folio = '" + Impuestos.Rows[i]["FolioDocumento"].ToString() + "' ", "", "");

                    // The document is read back after each adjustment so that TotalLetra is
                    // spelled out by CantidadEnLetra from the Total just written, in the
                    // document's currency.
                    System.Data.DataRow Documento2 = Catalogos.Seleccionar(out Error2, Impuestos.Rows[i]["FolioDocumento"].ToString(), "documento" + Documento, "Folio", "*", "", "");
                    string TotalEnLetra = Funcion.CantidadEnLetra(Convert.ToDouble(Documento2["Total"].ToString()), Documento2["CodigoMoneda"].ToString());
                    Funcion.RegistroModificado("UPDATE D SET D.TotalLetra = '" + TotalEnLetra + "' FROM [Tabla]impuestoslocalesemitidos I  INNER JOIN [Tabla]documentofacturacliente D ON D.Folio = I.FolioDocumento WHERE D.Folio = '" + Impuestos.Rows[i]["FolioDocumento"].ToString() + "' ", "", "");
                }
            }
            else
                GuardarTotales(out Error2, Documento, "Folio", FolioDocumento, "");

        }

        /// <summary>
        /// Deletes one local-tax row by Id and recomputes its invoice. FolioDocumento, the tax name
        /// and the TipoImpuesto of the active Impuestos entry are read before the delete, because
        /// the row is gone afterwards. The recompute always treats the document as FacturaCliente.
        /// </summary>
        public void EliminarImpuestoLocal(string Id, string CodigoEmpresa)
        {
            clsAccesoDatos DatosAcceso = new clsAccesoDatos();
            string FolioDocumento = DatosAcceso.DatoTablas("SELECT FolioDocumento FROM [Tabla]impuestoslocalesemitidos WHERE Id='" + EscaparTexto(Id) + "'", CodigoEmpresa);
            string NomImpLocal = DatosAcceso.DatoTablas("SELECT NomImpLocal FROM [Tabla]impuestoslocalesemitidos WHERE Id='" + EscaparTexto(Id) + "'", CodigoEmpresa);
            string TipoImpuesto = DatosAcceso.DatoTablas("SELECT TipoImpuesto FROM [Tabla]impuestos WHERE NombreImpuesto='" + NomImpLocal + "' AND Estado='Activo'", CodigoEmpresa);
            string Codigo = DatosAcceso.DatoTablas("SELECT Codigo FROM [Tabla]impuestos WHERE NombreImpuesto='" + NomImpLocal + "' AND Estado='Activo'", CodigoEmpresa);
            string Documento = "FacturaCliente";

            // The delete runs before the recompute so that CalcularImpuestosLocales no longer
            // lists this row. If it was the last one, only GuardarTotales runs.
            Instruccion = "DELETE FROM [Tabla]impuestoslocalesemitidos WHERE Id='" + EscaparTexto(Id) + "'";
            DatosAcceso.RegistroModificado(Instruccion, "", "");
             CalcularImpuestosLocales(FolioDocumento, Documento, NomImpLocal,TipoImpuesto);



        }



        public void InsertarComplementoEnDesglose(out string Error, string FolioDocumento, string NoIdentificacion, string FraccionArancelaria,
           string CantidadAduana, string UnidadAduana, string ValorUnitarioAduana, string ValorDolares)
        {
            Error = "";
            Instruccion = "";
            try
            {

                Funcion.RegistroModificado(Instruccion, "", "");
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }

        }

    }
}
