/*
 * Cancels, reads and numbers sales, purchase and fiscal documents by building SQL text and passing
 * it to the Funcion helpers. Every statement is first stored in the shared Instruccion member
 * before it runs. Cancelacion walks the active detail lines of a document and then cancels it,
 * cancelling or unlinking the related sale or return; depending on the document's state it also
 * renames the folio with an "x_x" prefix in every table that refers to it. Seleccionar,
 * DatosDocumentos, SeleccionarMod, SeleccionarDes and SeleccionarSeries are read helpers that
 * catch errors in their final query step and report them through Error with a null result.
 * InsertDatosCfdi inserts or updates one fiscal data row, AsignarFolios works out every folio,
 * validation name and service folio for a document being saved, and ComprobarDatos checks the
 * lines of a sale one by one.
 */
using System;
using System.Data;

namespace DrasaLor.clsSelvenix
{
    public partial class clsDocumentos : System.Web.UI.Page
    {           //********* PROCESOS DE DOCUMENTOS   ***************

        /// <summary>
        /// Cancels one document, identified by its type name in Documento and its folio. Estado is
        /// the document's current state as the caller knows it. For FacturaCliente and
        /// CreditoCliente, Timbrado or Prueba keeps the folio; for CobroCfdi only Timbrado does.
        /// When EliminarDocRelacionados is true the linked sale or return is cancelled too;
        /// otherwise the link is only cleared. Error ends with whatever the last helper that
        /// reports through it wrote.
        /// </summary>
        public void Cancelacion(out String Error, String Estado, String Documento, string FolioDocumento, Boolean EliminarDocRelacionados, string CodigoEmpresa, string Usuario)
        {
            Error = "";
            string Folios = "";
            clsFolios Folio = new clsFolios();
            // The header row is read from "documento"+Documento by Folio. The line loop and the
            // FacturaCliente and CreditoCliente branches index it directly, so the document must
            // exist.
            DataRow Registro = ClsCatalogos.Seleccionar(out Error, FolioDocumento, "documento" + Documento, "Folio");
            // Only detail lines still marked Activo are fetched, so lines already removed are not
            // handed to EliminarArticulo again.
            DataTable Tabla = ClsCatalogos.ListarDatos(out Error, FolioDocumento, "desglose" + Documento, "FolioDocumento", "*", " AND Estado = 'Activo'");

            //Documentos regresan el inventario ya si se cancelan los documentos previos a Facturas
            if (Documento != "CobroCfdi")
            {
                // This loop runs before any state change or renaming, so the lines are still found
                // under the original folio. CobroCfdi is excluded from it.
                for (int i = 0; i < Tabla.Rows.Count; i++)
                {
                    EliminarArticulo(out Error, Documento, Documento, Tabla.Rows[i]["Id"].ToString(), FolioDocumento, true, true, "", Registro["NombreValidacion"].ToString(), Registro["CodigoMoneda"].ToString());
                }
            }

            //Se cancelan las facturas cambiando la instrucción del Estado
            if (Documento == "FacturaCliente")
            {
                // Linked cancel path: taken only when the caller asks for related documents and
                // the invoice header names a sale folio. The sale lines get only a modification
                // stamp, while the sale header is cancelled and its series rows are marked
                // Eliminado.
                if (EliminarDocRelacionados && Registro["FolioVentaCompra"].ToString() != "")
                {
                    
                    //En caso de que la factura este relacionado a una venta este también se desvincula de la venta y acontinuación se cancelan ambás.
                    Funcion.RegistroModificado("UPDATE [Tabla]desgloseventa SET FechaModificacion = '" + Funcion.FechaActual() + "', UsuarioModificacion = '" + Usuario + "' WHERE FolioDocumento = '" + Registro["FolioVentaCompra"].ToString() + "' ");

                    // The sale is found through the invoice's FolioVentaCompra, so invoice and
                    // sale both end up cancelled.
                    Instruccion = "UPDATE [Tabla]documentoventa SET Estado = 'Cancelado', FechaModificacion = '" + Funcion.FechaActual() + "', UsuarioModificacion = '" + Usuario + "' WHERE Folio='" + Registro["FolioVentaCompra"].ToString() + "'";
                    Funcion.RegistroModificado(Instruccion);

                    //En caso de tenerlas se eliminan Series que genere Factura para no generar problemas en la generacion de folio
                    Instruccion = "UPDATE C SET C.Estado = 'Eliminado', FechaModificacion = '" + Funcion.FechaActual() + "', UsuarioModificacion = '" + Usuario + "' FROM [Tabla]Seriesventa C  WHERE FolioDocumento = '" + Registro["FolioVentaCompra"].ToString() + "' ";
                    Funcion.RegistroModificado(Instruccion);
                }
                else
                {
                    if (Registro["FolioVentaCompra"].ToString() != "")   //Si la factura se relaciona a una venta se le quita el flofar, factfolio y esatdo a la venta
                    {
                        // Unlinking path: the sale is found by its FolioFactura pointing at this
                        // invoice, and both its FolioFactura and Estado are blanked. Then the
                        // invoice's own FolioVentaCompra is blanked, so neither side points at the
                        // other before the invoice is cancelled.
                        Instruccion = "UPDATE [Tabla]documentoventa SET FolioFactura = '', Estado='' WHERE FolioFactura = '" + FolioDocumento + "' ";
                        Funcion.RegistroModificado(Instruccion);
                        Instruccion = "UPDATE [Tabla]documento" + Documento + " SET FolioVentaCompra = '' WHERE Folio = '" + FolioDocumento + "' ";
                        Funcion.RegistroModificado(Instruccion);
                    }
                }
                //Se cancela la Factura, se cambia el folio, factfolio y foliommov
                Instruccion = "UPDATE [Tabla]documento" + Documento + " SET Estado = 'Cancelado', FechaModificacion = '" + Funcion.FechaActual() + "', UsuarioModificacion = '" + Usuario + "' WHERE Folio='" + FolioDocumento + "'";
                // The cancel update runs before any renaming because it matches on the original
                // folio. After the renaming below, no row would match FolioDocumento.
                Funcion.RegistroModificado(Instruccion);

                // Stamped (Timbrado) or test (Prueba) invoices keep their folio, and any other
                // state frees it by renaming. Example: folio F100 with random code AB becomes
                // x_xAB_F100, and that value replaces Folio and FolioFactura on the header and on
                // the emitted CFDI row.
                if (Estado != "Timbrado" && Estado != "Prueba")
                {
                    Folio.CodigoAleatorio(out Folios, 2, CodigoEmpresa); //Folios Aleatorios 
                    Folios = "x_x" + Folios + "_" + FolioDocumento;

                    // From here on, every table that stores the invoice folio is rewritten from
                    // the old value to the new one. Each statement matches the old folio, so a
                    // table left out would keep rows under a folio that no longer has a header.
                    Instruccion = "UPDATE [Tabla]documentofacturacliente SET Folio = '" + Folios + "', FolioFactura = '" + Folios + "' WHERE FOLIO ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]cfdiemitidos SET Folio = '" + Folios + "', FolioFactura = '" + Folios + "' WHERE FOLIO ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]desglosefacturacliente SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]impuestosfacturacliente SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    // Inventory movements are re-pointed as well, so they stay attached to the
                    // cancelled invoice under its new folio.
                    Instruccion = "UPDATE [Tabla]inventariomovimientos SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]seriesfacturacliente SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]maquinariafacturacliente SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]impuestoslocalesemitidos SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]exteriormercancias SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]exteriordescripciones SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]exteriorcomplemento SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);


                    // When the sale was cancelled together with the invoice, its FolioFactura
                    // still holds the old folio, so it is moved to the renamed one. In the
                    // unlinking path it was already blanked and this step is skipped.
                    if (EliminarDocRelacionados && Registro["FolioVentaCompra"].ToString() != "")
                    {
                        Instruccion = "UPDATE [Tabla]documentoVenta SET FolioFactura = '" + Folios + "' WHERE FolioFactura ='" + FolioDocumento + "'";
                        Funcion.RegistroModificado(Instruccion);
                    }
                }
            }
            else if (Documento == "CreditoCliente")
            {
                // Same pattern as the invoice branch, with the return (Devolucion) in place of the
                // sale. The return lines get a modification stamp, the return header is cancelled
                // and its series rows are marked Eliminado.
                if (EliminarDocRelacionados && Registro["FolioDevolucion"].ToString() != "")
                {
                    //En caso de que el Crédito este relacionado a una devollucion este tambien se desvincula de la devolucion y acontinuación se cancelan ambás.
                    Funcion.RegistroModificado("UPDATE [Tabla]desgloseDevolucion SET FechaModificacion = '" + Funcion.FechaActual() + "', UsuarioModificacion = '" + Usuario + "' WHERE FolioDocumento = '" + Registro["FolioDevolucion"].ToString() + "' ");

                    Instruccion = "UPDATE [Tabla]documentoDevolucion SET Estado = 'Cancelado', FechaModificacion = '" + Funcion.FechaActual() + "', UsuarioModificacion = '" + Usuario + "' WHERE Folio='" + Registro["FolioDevolucion"].ToString() + "'";
                    Funcion.RegistroModificado(Instruccion);
                    //En caso de tenerlas se eliminan Series que genere Credito_Cliente para no generar problemas en la generacion de folio
                    Instruccion = "UPDATE C SET C.Estado = 'Eliminado', FechaModificacion = '" + Funcion.FechaActual() + "', UsuarioModificacion = '" + Usuario + "' FROM [Tabla]SeriesDevolucion C  WHERE FolioDocumento = '" + Registro["FolioDevolucion"].ToString() + "' ";
                    Funcion.RegistroModificado(Instruccion);
                }
                else
                {
                    if (Registro["FolioDevolucion"].ToString() != "")  //Si el Credito se relaciona a una Devolución se le quita el foliodev a la Devolución
                    {
                        // Unlinking clears the return's FolioCredito and the credit note's
                        // FolioDevolucion, locating the return by the folio stored in the header.
                        Instruccion = "UPDATE [Tabla]documentoDevolucion SET FolioCredito = '' WHERE Folio = '" + Registro["FolioDevolucion"].ToString() + "' ";
                        Funcion.RegistroModificado(Instruccion);
                        Instruccion = "UPDATE [Tabla]documento" + Documento + " SET FolioDevolucion = '' WHERE Folio = '" + FolioDocumento + "' ";
                        Funcion.RegistroModificado(Instruccion);
                    }
                }
                //Se cancela la Nota de Credito, se cambia el folio, factfolio y foliommov
                Instruccion = "UPDATE [Tabla]documento" + Documento + " SET Estado = 'Cancelado', FechaModificacion = '" + Funcion.FechaActual() + "', UsuarioModificacion = '" + Usuario + "' WHERE Folio='" + FolioDocumento + "'";
                // Cancelled before renaming for the same reason as the invoice: the WHERE clause
                // matches the original folio.
                Funcion.RegistroModificado(Instruccion);

                // Only credit notes that are neither stamped nor test are renamed. The table list
                // differs from the invoice branch: it has no foreign-trade tables and no sale to
                // re-point.
                if (Estado != "Timbrado" && Estado != "Prueba")
                {
                    Folio.CodigoAleatorio(out Folios, 2, CodigoEmpresa); //Folios Aleatorios 
                    Folios = "x_x" + Folios + "_" + FolioDocumento;

                    Instruccion = "UPDATE [Tabla]documentocreditocliente SET Folio = '" + Folios + "', FolioCredito = '" + Folios + "' WHERE FOLIO ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]cfdiemitidos SET Folio = '" + Folios + "', FolioCredito = '" + Folios + "' WHERE FOLIO ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]desglosecreditocliente SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]impuestoscreditocliente SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]inventariomovimientos SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]seriescreditocliente SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]maquinariacreditocliente SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]impuestoslocalesemitidos SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                }
            }
            else if (Documento == "CobroCfdi")
            {
                // Payment complements are checked only against Timbrado. A stamped one is left
                // untouched by this method, with neither its state nor its folio changed; any
                // other state is renamed and cancelled.
                if (Estado != "Timbrado")
                {
                    Folio.CodigoAleatorio(out Folios, 2, CodigoEmpresa); //Folios Aleatorios 
                    Folios = "x_x" + Folios + "_" + FolioDocumento;

                    // Estado and the new folio are set in one statement here, since this branch
                    // has no separate cancel update.
                    Instruccion = "UPDATE [Tabla]documentocobrocfdi SET Folio = '" + Folios + "', FolioFactura = '" + Folios + "', Estado = 'Cancelado' WHERE Folio ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    // The payment CFDI row is matched on FolioFactura rather than Folio, and
                    // cobroscfdi is matched on its FolioCobroCfdi column.
                    Instruccion = "UPDATE [Tabla]cfdiemitidoscobros SET Folio = '" + Folios + "', FolioFactura = '" + Folios + "' WHERE FolioFactura ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]desglosecobrocfdi SET  FolioDocumento = '" + Folios + "' WHERE FolioDocumento ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]cobroscfdi SET  FolioCobroCfdi = '" + Folios + "' WHERE FolioCobrocfdi ='" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                }
            }
            else//Documentos que no sean Factura o Nota de Crédito se cambia el Estado a Cancelado con su respectivo MovimientoInventario
            {
                Folio.CodigoAleatorio(out Folios, 2, CodigoEmpresa); //Folios Aleatorios 
                Folios = "x_x" + Folios + "_" + FolioDocumento;

                // Every other document type is cancelled by state only, and its stored folio is
                // kept as it was.
                Instruccion = "UPDATE [Tabla]documento" + Documento + " SET Estado = 'Cancelado', FechaModificacion = '" + Funcion.FechaActual() + "', UsuarioModificacion = '" + Usuario + "' WHERE Folio='" + FolioDocumento + "'";
                Funcion.RegistroModificado(Instruccion);
            }
        }
        /// <summary>
        /// Returns the first row of a SELECT and, for fiscal documents, also fills Series with a
        /// comma-terminated list of series. Tabla names either a plain table or one of six document
        /// types matched with exact case (Compra, Venta, FacturaCliente, FacturaProveedor,
        /// cobrocfdi, pagocfdi). The document types are read with the customer or supplier and the
        /// billing address joined in. Condicion is required, since WHERE is always appended.
        /// </summary>
        public DataRow Seleccionar(out string Error, out string Series, string Campos = "*", string Tabla = "", string Condicion = "", string Tipo = "Individual", string BuscarSerie = "", string CodigoEmpresa = "")
        {
            DataTable Dt = null;
            DataTable DtSeries = null;
            Series = "";
            if (Tabla == "Compra" || Tabla == "Venta" || Tabla == "FacturaCliente" || Tabla == "FacturaProveedor" || Tabla == "cobrocfdi" || Tabla == "pagocfdi")
            {
                // Rfc starts at "_" as a marker meaning no row has been seen yet; an empty Moneda
                // means the same for currency.
                string Rfc = "_";
                string Moneda = "";
                decimal Total = 0;
                string TablaCompleta = "Documento" + Tabla + " D INNER JOIN [Tabla]clientes P ON P.Codigo = D.ReceptorFacturacion  LEFT JOIN [Tabla]clientesdireccion R ON R.Sucursal = D.SucursalFacturacion AND R.CodigoCliente = P.Codigo ";
                string InnerJoin = " INNER JOIN [Tabla]cfdiemitidos E ON E.FolioFactura = D.Folio ";
                string catalogo = "cliente";

                // Purchase-side types swap in the supplier tables and the received-CFDI table; all
                // other document types keep the customer side.
                if (Tabla == "Compra" || Tabla == "FacturaProveedor" || Tabla == "pagocfdi")
                {
                    TablaCompleta = "Documento" + Tabla + " D INNER JOIN [Tabla]proveedores P ON P.Codigo = D.ReceptorFacturacion  LEFT JOIN [Tabla]proveedoresdireccion R ON R.Sucursal = D.SucursalFacturacion  AND R.CodigoProveedor = P.Codigo ";
                    InnerJoin = " INNER JOIN [Tabla]cfdirecibidos E ON E.FolioFactura = D.Folio ";
                    catalogo = "proveedor";
                }
                // Fiscal types need the CFDI join and always collect series, overriding whatever
                // BuscarSerie was passed.
                if (Tabla == "FacturaCliente" || Tabla == "FacturaProveedor" || Tabla == "cobrocfdi" || Tabla == "pagocfdi")
                {
                    TablaCompleta = TablaCompleta + InnerJoin;
                    BuscarSerie = "1";
                }
                // Multiple mode merges several documents into one total. Every matching document
                // must share the same Rfc and the same currency; otherwise an error message is set
                // and a null row is returned.
                if (Tipo == "Multiple")
                {
                    Dt = DatosDocumentos(out Error, "Saldo, D.CodigoMoneda, TipoCambio, Rfc ", TablaCompleta, Condicion, CodigoEmpresa);
                    for (int i = 0; i < Dt.Rows.Count; i++)
                    {
                        if (Rfc == "_")
                            Rfc = Dt.Rows[i]["Rfc"].ToString();
                        else if (Rfc != Dt.Rows[i]["Rfc"].ToString())
                        {
                            Error = "Solo puedes seleccionar notas de un solo " + catalogo + ".";
                            return null;
                        }
                        if (Moneda == "")
                            Moneda = Dt.Rows[i]["CodigoMoneda"].ToString();
                        else if (Moneda != Dt.Rows[i]["CodigoMoneda"].ToString())
                        {
                            Error = "Verifique la selección: debe ser la mismo tipo de moneda en todos los documentos";
                            return null;
                        }
                        // Saldo is summed as decimal. Example: balances 100 and 250.50 give
                        // 350.50.
                        Total = Total + Convert.ToDecimal(Dt.Rows[i]["Saldo"].ToString());
                    }
                    // The total becomes a literal column, so Campos must be a single alias here.
                    // Campos SaldoTotal yields SELECT 350.50 AS SaldoTotal, which is the only
                    // column the final query returns.
                    Campos = Total + " AS " + Campos;
                }

                Instruccion = "SELECT " + Campos + " FROM [Tabla]" + TablaCompleta + " WHERE " + Condicion;
                // Series collection runs the statement an extra time and reads the Serie column
                // from every row, so the selected columns must include Serie. Three rows A, B and
                // C give "A,B,C,".
                if (BuscarSerie == "1")
                {
                    DtSeries = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
                    for (int i = 0; i < DtSeries.Rows.Count; i++)
                    {
                        Series = Series + DtSeries.Rows[i]["Serie"].ToString() + ",";
                    }
                }
            }
            else
                Instruccion = "SELECT " + Campos + " FROM [Tabla]" + Tabla + " WHERE " + Condicion;

            // The statement runs again to return its first row. An empty result throws inside the
            // try, so the caller gets null with the exception text in Error.
            try
            {
                Error = "";
                Dt = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
                return Dt.Rows[0];
            }
            catch (Exception e)
            {
                Error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Runs a SELECT over the given column list and FROM text, adding WHERE only for a
        /// non-empty condition. It returns the whole table, or null with the message in Error when
        /// the query throws. Seleccionar uses it to load balances in Multiple mode.
        /// </summary>
        public DataTable DatosDocumentos(out string Error, string Campos, string Tablas, string Condicion = "", string CodigoEmpresa = "")
        {
            Error = "";
            Instruccion = "SELECT " + Campos + " FROM [Tabla]" + Tablas;
            if (Condicion != "")
                Instruccion = Instruccion + " WHERE " + Condicion;
            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception e)
            {
                Error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Reads one detail line by Id from "desglose"+Tabla with its article joined. Id is
        /// inserted unquoted, so it must be numeric text. An empty result yields null with the
        /// exception message in Error.
        /// </summary>
        public DataRow SeleccionarMod(out string Error, string Campos = "*", string Tabla = "", string Id = "", string CodigoEmpresa = "")
        {
            Instruccion = "SELECT " + Campos + " FROM [Tabla]desglose" + Tabla + " c LEFT JOIN  [Tabla]articulos a on c.CodigoArticulo = a.Codigo WHERE Id=" + Id;
            try
            {
                Error = "";
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
            }
            catch (Exception e)
            {
                Error = e.Message;
                return null;
            }
        }
        /// <summary>
        /// Unlike SeleccionarMod, Tabla here is the full detail table name. Lines marked Eliminado
        /// are excluded, and Condicion is joined with "and", so it must not be empty.
        /// </summary>
        public DataTable SeleccionarDes(out string Error, string Campos = "*", string Tabla = "", string Condicion = "", string CodigoEmpresa = "")
        {
            Instruccion = "SELECT " + Campos + " FROM [Tabla]" + Tabla + " c LEFT JOIN [Tabla]articulos a ON c.CodigoArticulo = a.Codigo WHERE c.Estado !='Eliminado' and " + Condicion;
            try
            {
                Error = "";
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception e)
            {
                Error = e.Message;
                return null;
            }
        }
        /// <summary>
        /// Lists series joined to a detail table, matching each series' CodigoArticulo to the
        /// detail line's Id rather than to an article code. Condicion is required.
        /// </summary>
        public DataTable SeleccionarSeries(out string Error, string Campos = "*", string Tabla = "", string Condicion = "", string CodigoEmpresa = "")
        {
            Instruccion = "Select " + Campos + "  FROM [Tabla]series s INNER JOIN [Tabla]" + Tabla + " d ON s.CodigoArticulo=d.Id WHERE " + Condicion;
            try
            {
                Error = "";
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception e)
            {
                Error = e.Message;
                return null;
            }
        }
        /// <summary>
        /// Writes one CFDI data row into the table named by Documento: an empty or null Id inserts
        /// a new row, and any other Id updates that row. Every value is written as quoted text. The
        /// insert pairs its column list with its value list by position, so a column added to one
        /// list must go in the other at the same place. Returns what RegistroModificado returns, or
        /// an empty string with Error set when it throws.
        /// </summary>
        public string InsertDatosCfdi(out String Error, String Documento, string Id, string FolioFactura, string FolioCredito, string FolioNomina,
                       string CfdiXml, string AcuseXml, string Version, string Serie, string Folio, string FechaTimbrado, string FormaDePago, string UUID, string MotivoDescuento, string MetodoDePago, string TipoDeComprobante, string NoAutorizacion, string FechaAutorizacion, string Leyenda, string FolioFiscalOriginal, string SerieFolioFiscalOriginal, string FechaFolioFiscalOriginal, string MontoFolioFiscalOriginal, string Sello, string NoCertificado, string Certificado, string CondicionesDePago, string LugarExpedicion, string Confirmacion, string TipoDeRelacion, string UUIDRelacionado, string RegimenFiscal, string ResidenciaFiscal, string NumRegIdTrib, string UsoCFDI, string TipoFactor, string TasaOCuota, string NumeroPedimento, string NumeroCuentaPredial, string Complemento)
        {
            string Res = "";
            Error = "";
            if (Id == "" || Id == null)
                Instruccion = "INSERT INTO [Tabla]" + Documento + "(" + "FolioFactura,FolioCredito,FolioNomina" + ",Version" + ",Serie" + ",Folio" + ",FechaTimbrado" + ",FormaDePago" + ",UUID" + ",MotivoDescuento" + ",MetodoDePago" + ",TipoDeComprobante" + ",NoAutorizacion " + ",FechaAutorizacion" + ",Leyenda" + ",FolioFiscalOriginal" + ",SerieFolioFiscalOriginal" + ",FechaFolioFiscalOriginal" + ",MontoFolioFiscalOriginal" + ",Sello" + ",NoCertificado" + ",Certificado" + ",CondicionesDePago " + ",LugarExpedicion" + ",Confirmacion" + ",TipoDeRelacion" + ",UUIDRelacionado" + ",RegimenFiscal" + ",ResidenciaFiscal" + ",NumRegIdTrib" + ",UsoCFDI" + ",TipoFactor" + ",TasaOCuota" + ",NumeroPedimento" + ",NumeroCuentaPredial" + ", Complemento" + ") VALUES (" + "'" + FolioFactura + "', " + "'" + FolioCredito + "', " + "'" + FolioNomina + "', " + "'" + Version + "', " + "'" + Serie + "', " + "'" + Folio + "', " + "'" + FechaTimbrado + "', " + "'" + FormaDePago + "', " + "'" + UUID + "', " + "'" + MotivoDescuento + "', " + "'" + MetodoDePago + "', " + "'" + TipoDeComprobante + "', " + "'" + NoAutorizacion + "', " + "'" + FechaAutorizacion + "', " + "'" + Leyenda + "', " + "'" + FolioFiscalOriginal + "', " + "'" + SerieFolioFiscalOriginal + "', " + "'" + FechaFolioFiscalOriginal + "', " + "'" + MontoFolioFiscalOriginal + "', " + "'" + Sello + "', " + "'" + NoCertificado + "', " + "'" + Certificado + "', " + "'" + CondicionesDePago + "', " + "'" + LugarExpedicion + "', " + "'" + Confirmacion + "', " + "'" + TipoDeRelacion + "', " + "'" + UUIDRelacionado + "', " + "'" + RegimenFiscal + "', " + "'" + ResidenciaFiscal + "', " + "'" + NumRegIdTrib + "', " + "'" + UsoCFDI + "', " + "'" + TipoFactor + "', " + "'" + TasaOCuota + "', " + "'" + NumeroPedimento + "', " + "'" + NumeroCuentaPredial + "', " + "'" + Complemento + "'" + ")";
            else
                Instruccion = "UPDATE [Tabla]" + Documento + " SET " + "FolioFactura='" + FolioFactura + "', " + "FolioCredito='" + FolioCredito + "', " + "FolioNomina='" + FolioNomina + "'" + ",Version " + " ='" + Version + "'" + ",Serie  " + " ='" + Serie + "'" + ",Folio  " + " ='" + Folio + "'" + ",FechaTimbrado  " + " ='" + FechaTimbrado + "'" + ",FormaDePago " + " ='" + FormaDePago + "'" + ",UUID   " + " ='" + UUID + "'" + ",MotivoDescuento " + " ='" + MotivoDescuento + "'" + ",MetodoDePago " + " ='" + MetodoDePago + "'" + ",TipoDeComprobante " + " ='" + TipoDeComprobante + "'" + ",NoAutorizacion  " + " ='" + NoAutorizacion + "'" + ",FechaAutorizacion " + " ='" + FechaAutorizacion + "'" + ",Leyenda    " + " ='" + Leyenda + "'" + ",FolioFiscalOriginal  " + " ='" + FolioFiscalOriginal + "'" + ",SerieFolioFiscalOriginal" + "='" + SerieFolioFiscalOriginal + "'" + ",FechaFolioFiscalOriginal " + " ='" + FechaFolioFiscalOriginal + "'" + ",MontoFolioFiscalOriginal " + " ='" + MontoFolioFiscalOriginal + "'" + ",Sello  " + " ='" + Sello + "'" + ",NoCertificado" + "='" + NoCertificado + "'" + ",Certificado" + "='" + Certificado + "'" + ",CondicionesDePago" + "='" + CondicionesDePago + "'" + ",LugarExpedicion  " + " ='" + LugarExpedicion + "'" + ",Confirmacion   " + " ='" + Confirmacion + "'" + ",TipoDeRelacion " + " ='" + TipoDeRelacion + "'" + ",UUIDRelacionado " + " ='" + UUIDRelacionado + "'" + ",RegimenFiscal  " + " ='" + RegimenFiscal + "'" + ",ResidenciaFiscal " + " ='" + ResidenciaFiscal + "'" + ",NumRegIdTrib   " + " ='" + NumRegIdTrib + "'" + ",UsoCFDI" + " ='" + UsoCFDI + "'" + ",TipoFactor " + " ='" + TipoFactor + "'" + ",TasaOCuota   " + " ='" + TasaOCuota + "'" + ",NumeroPedimento " + " ='" + NumeroPedimento + "'" + ",NumeroCuentaPredial " + " ='" + NumeroCuentaPredial + "'" + ",Complemento " + " ='" + Complemento + "'" + " WHERE Id = " + Id;
            try
            {
                Res = Funcion.RegistroModificado(Instruccion, Documento, "");
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
            return Res;
        }
        /// <summary>
        /// Works out every folio a document needs before it is saved. Each out value starts from
        /// its matching input (FolioCot, FolioVC and so on), and only the folio belonging to
        /// Documento is replaced by the document's own folio. Tabla reports the Venta or Devolucion
        /// family for some types and stays empty for the rest. Names are matched with exact case,
        /// so cobrocfdi and Pagocfdi must arrive spelled that way.
        /// </summary>
        public void AsignarFolios(out String Error, out String FolioAleotorio, out String FolioUnicoDocumentos, out String FolioCotizacion, out String FolioVentaCompra, out String FolioDevolucion, out String FolioFactura, out String FolioCredito, out String Tabla, out string FolioDocumento, out string FolioMostrado, out string FolioEntradaSalida, out string NombreValidacion, out string FolioServicio, String Folio, String Documento, string FolioA, string FolioCot, string FolioVC, string FolioDev, string FolioFact, string FolioCred, string FolioUnico, string FolioEntSal, string NombreVal, string FolioServ, string FolioM = "", string CodigoEmpresa = "")
        {
            clsFolios Folio2 = new clsFolios();
            // FolioM is a fallback used only when Folio is empty or null.
            if (FolioM != "" && (Folio == "" || Folio == null))
                Folio = FolioM;

            string Fr, Fv;

            // A given folio marks an existing document and is used as both the stored and the
            // shown folio; otherwise a new consecutive is generated.
            if (Folio != "" && Folio != null)
            {
                FolioDocumento = Folio;
                FolioMostrado = Folio;
            }
            else
            {
                // For sales, the configured series decides which folios count. With
                // ActivarSerieVenta True and a series set, only folios containing the series and
                // not renamed by Cancelacion count; with a series but not active, only folios
                // without it; with no series, all folios. Other types use a consecutive that skips
                // folios renamed with x_x.
                string Serie = Funcion.DatoConfiguracion("SerieVenta");
                string Serie2 = Funcion.DatoConfiguracion("ActivarSerieVenta");
                if (Documento == "Venta")
                {
                    // Solo se utiliza mientras en el formulario de nuevo aparece el folio = TMP
                    if (Serie2 == "True" && Serie != "")
                        FolioDocumento = Folio2.Consecutivo("documento" + Documento, "Folio", "FechaCreacion", "", "", "Folio  LIKE '%" + Serie + "%' AND Folio NOT LIKE '%x_x%'");
                    else if (Serie != "")
                        FolioDocumento = Folio2.Consecutivo("documento" + Documento, "Folio", "FechaCreacion", "", "", "Folio NOT LIKE '%" + Serie + "%'");
                    else
                        FolioDocumento = Folio2.Consecutivo("documento" + Documento, "Folio", "FechaCreacion");
                    // Only the WPF session adds the TMP prefix, so other callers get the bare
                    // consecutive.
                    if (PelviVan.App.SessionAplicacion == "WPF")
                        FolioDocumento = "TMP" + FolioDocumento;

                }
                else
                    FolioDocumento = Folio2.Consecutivo("documento" + Documento, "Folio", "Folio", "", "", " Folio NOT LIKE '%x_x%' ");

                FolioMostrado = FolioDocumento;
            }
            // Spaces are stripped only from Folio, which is used later in the service-folio
            // duplicate check. FolioDocumento and FolioMostrado keep the text as it arrived.
            if (Folio != null)
                Folio = Folio.Replace(" ", "");
            Fr = ""; Fv = "";
            // NombreValidacion is reset here, so it stays empty for types other than Cotizacion,
            // Venta, Requisicion and Compra.
            FolioCotizacion = FolioCot; FolioVentaCompra = FolioVC; FolioDevolucion = FolioDev; FolioFactura = FolioFact; FolioCredito = FolioCred; FolioEntradaSalida = FolioEntSal; NombreValidacion = ""; FolioServicio = FolioServ;
            Error = ""; Tabla = "";
            // se asigan los datos.
            if (FolioA != "")
                FolioAleotorio = FolioA;
            else
                Folio2.CodigoAleatorio(out FolioAleotorio, 8, CodigoEmpresa);

            // Only the folio output that belongs to the type is overwritten. The invoice types
            // also copy FolioVC again, which equals what was already copied above.
            if (Documento == "Cotizacion" || Documento == "Requisicion")
                FolioCotizacion = FolioDocumento;
            else if (Documento == "Venta" || Documento == "Compra")
            {
                FolioVentaCompra = FolioDocumento;
                Tabla = "Venta";
            }
            else if (Documento == "Devolucion" || Documento == "Rechazo")
            {
                FolioDevolucion = FolioDocumento;
                Tabla = "Devolucion";
            }
            else if (Documento == "Salida" || Documento == "Entrada")
                FolioEntradaSalida = FolioDocumento;
            else if (Documento == "FacturaCliente" || Documento == "FacturaProveedor" || Documento == "cobrocfdi" || Documento == "Pagocfdi")
            {
                FolioVentaCompra = FolioVC;
                FolioFactura = FolioDocumento;
                if (Documento == "FacturaCliente" || Documento == "cobrocfdi")
                    Tabla = "Venta";
                else if (Documento == "FacturaProveedor" || Documento == "Pagocfdi")
                    Tabla = "Devolucion";
            }
            else if (Documento == "CreditoCliente" || Documento == "CreditoProveedor")
                FolioCredito = FolioDocumento;




            // Shared numbering: Compra and Requisicion draw from one sequence, and Venta and
            // Cotizacion from another, by taking the consecutive of both tables and keeping the
            // larger. Example: Fr 41 and Fv 39 give 41; on a tie Fv is kept. Both values must be
            // integer text, since Convert.ToInt32 throws otherwise and nothing here catches it.
            // Other types number from their own table alone, and a given FolioUnico is kept as it
            // is.
            if (FolioUnico == "" || FolioUnico == null)
            {
                if (Documento == "Compra" || Documento == "Requisicion" || Documento == "Venta" || Documento == "Cotizacion") //Se generará un folio unico entre documentorequisicion y documentoCompra, Se compara con FolioCompra y FolioRequisicion y se le da el mayor
                {
                    if (Documento == "Compra" || Documento == "Requisicion")
                    {
                        Fr = Folio2.Consecutivo("documentorequisicion", "FolioUnicoDocumentos", "FolioUnicoDocumentos");
                        Fv = Folio2.Consecutivo("documentoCompra", "FolioUnicoDocumentos", "FolioUnicoDocumentos");
                    }
                    else
                    {
                        // Sales and quotes pass the unique folio cast to INT, while purchases and
                        // requisitions pass the raw column.
                        Fv = Folio2.Consecutivo("documentoVenta", "FolioUnicoDocumentos", "CAST(FolioUnicoDocumentos AS INT)");
                        Fr = Folio2.Consecutivo("documentoCotizacion", "FolioUnicoDocumentos", "CAST(FolioUnicoDocumentos AS INT)");
                    }
                    if (Convert.ToInt32(Fr) > Convert.ToInt32(Fv))
                        FolioUnicoDocumentos = Fr;
                    else
                        FolioUnicoDocumentos = Fv;
                }
                else
                    FolioUnicoDocumentos = Folio2.Consecutivo("documento" + Documento, "FolioUnicoDocumentos", "FolioUnicoDocumentos");
            }
            else
                FolioUnicoDocumentos = FolioUnico;



            // Validation names have the form "Id - Validacion", for example "3 - Cobranza". An
            // empty name loads the default: for Requisicion and Cotizacion, the row whose
            // Predeterminado equals the document name; for Venta and Compra, the row marked
            // Cobranza. A name without a hyphen is looked up by Validacion to get that form, and
            // one with a hyphen is taken as already in it.
            if (Documento == "Cotizacion" || Documento == "Venta" || Documento == "Requisicion" || Documento == "Compra")
            {
                if (NombreVal == ""||NombreVal == null)
                {
                    if (Documento == "Requisicion") // si viene folio, el documento es viejo y se guarda normal (si se quiere agregar otro tipo para mostrar que se use la misma estructura que abajo)
                        NombreValidacion = Funcion.DatoTablas("SELECT CONCAT(Id,' - ' , Validacion) FROM [Tabla]configuracionesvalidacion WHERE Documento = 'Requisicion' AND Predeterminado = '" + Documento + "'", CodigoEmpresa);
                    else if (Documento == "Cotizacion")
                        NombreValidacion = Funcion.DatoTablas("SELECT CONCAT(Id,' - ' , Validacion) FROM [Tabla]configuracionesvalidacion WHERE Documento = 'Cotizacion' AND Predeterminado = '" + Documento + "'", CodigoEmpresa);
                    else
                        NombreValidacion = Funcion.DatoTablas("SELECT CONCAT(Id,' - ' , Validacion) FROM [Tabla]configuracionesvalidacion WHERE Documento = '" + Documento + "' AND Predeterminado = 'Cobranza'", CodigoEmpresa); // Si es del tipo Venta buscará la validacion de Cobranza
                }
                else if (!NombreVal.Contains("-"))// Puede que no venga de una configuracionvalidacion, sino la búsqueda sea por chekc 06-10-12
                    NombreValidacion = Funcion.DatoTablas("SELECT CONCAT(Id,' - ' , Validacion) FROM [Tabla]configuracionesvalidacion WHERE Documento = '" + Documento + "' AND Validacion  = '" + NombreVal + "'", CodigoEmpresa);
                else
                    NombreValidacion = NombreVal;
            }

            // Sales need a service folio unless they use the default Cobranza validation. The Id
            // is the part of NombreValidacion before the first hyphen, with spaces removed: "5 -
            // Taller" gives 5, and if the default Id is 3 the service-folio rules apply.
            if (Documento == "Venta")
            {
                try
                {
                    DataTable Dt6;
                    Dt6 = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]configuracionesvalidacion WHERE Documento = 'Venta' AND Predeterminado= 'Cobranza'", CodigoEmpresa);
                    string[] Data = NombreValidacion.Split('-');
                    Data[0] = Data[0].Replace(" ", "");
                    string val = Data[0];
                    if (val != Dt6.Rows[0]["Id"].ToString())
                    {
                        // The automatic value is the next consecutive among sales that already
                        // have a service folio. It is used only when the caller gave none.
                        string FolioServicioAuto = Folio2.Consecutivo("documento" + Documento, "FolioServicio", "FechaCreacion", "", "", " FolioServicio IS NOT NULL AND FolioServicio <> '' ");
                        if (FolioServ != "" && FolioServ != null)
                        { // ComprobarFolioServicio
                            String ComprobacionFolioServicio;
                            // A service folio supplied by the caller must not belong to any other
                            // sale; quotes inside it are doubled for the SQL literal. On a clash,
                            // Error names the other sale, and FolioServicio still holds the
                            // caller's value copied earlier.
                            ComprobacionFolioServicio = Funcion.DatoTablas("SELECT Folio FROM [Tabla]DocumentoVenta WHERE FolioServicio = '" + FolioServ.Replace("'", "''") + "' AND Folio <> '" + Folio + "' ", CodigoEmpresa);
                            if (ComprobacionFolioServicio != "" && ComprobacionFolioServicio != null)
                            {
                                Error = "El Folio de servicio ya exite en el Folio de Venta " + ComprobacionFolioServicio;
                            }
                            else
                                FolioServicio = FolioServ;
                        }
                        else
                            FolioServicio = FolioServicioAuto;


                    }
                    else
                    {
                        // Sales using the default validation keep whatever service folio was
                        // passed in, even an empty one.
                        FolioServicio = FolioServ;
                    }
                }
                catch (Exception e)
                {
                    // A missing default Cobranza row makes Rows[0] throw; the message ends up in
                    // Error rather than escaping the method.
                    Error = e.Message;
                }
            }
        }

        //***** Versión CONT *****
        public void ComprobarDatos(out string Error, string FolioDocumento, string CodigoEmpresa, string UsuarioCreacion)
        {
            // Checks each non-deleted sale line of the folio with ComprobarArticulosDesglose,
            // passing the unit key, discount and its type, quantity, amount, unit value and
            // product/service key as text. The first non-empty message stops the loop by moving i
            // to the end, so Error holds only that first problem. With no lines, Error keeps what
            // the query returned.
            Error = "";
            Instruccion = "SELECT * FROM [Tabla]DesgloseVenta WHERE FolioDocumento IN ('" + FolioDocumento + "') AND Estado  <> 'Eliminado'";
            DataTable Tabla = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            for (int i = 0; i < Tabla.Rows.Count; i++)
            {
                Error = ComprobarArticulosDesglose(Tabla.Rows[i]["ClaveUnidad"].ToString(), Tabla.Rows[i]["Descuento"].ToString(), Tabla.Rows[i]["TipoDescuento"].ToString(), Tabla.Rows[i]["Cantidad"].ToString(), Tabla.Rows[i]["Importe"].ToString(), Tabla.Rows[i]["ValorUnitario"].ToString(), Tabla.Rows[i]["ClaveProdServ"].ToString(), UsuarioCreacion);
                if (Error != "") i = Tabla.Rows.Count;
            }
        }
    }
}
