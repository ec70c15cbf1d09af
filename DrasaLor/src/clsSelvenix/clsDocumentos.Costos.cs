/*
 * Handles the stock and cost side of purchase and sales documents. It deletes one serial line from
 * a document and reverses its stock effect. It spreads the total of one purchase as an extra
 * per-piece cost over the lines of another purchase, and it can remove that spread again. It also
 * recomputes per-piece last and average cost, and recomputes line amounts, taxes and header
 * totals. Every step builds SQL text, often held in the shared Instruccion field, and passes it to
 * Funcion.RegistroModificado or Funcion.RegistroConsultado. Cost rows in articuloscostos are only
 * touched when the ActualizarPrecios setting is true, and each such change is followed by
 * ClsArticulos.CalcularCostos.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using Microsoft.Reporting.WebForms;
using System.Drawing;    // Bitmap, Graphics, PointF, etc


/// <summary>
/// Descripción breve de clsDocumentos
/// </summary>
/// 

namespace DrasaLor.clsSelvenix
{
    public partial class clsDocumentos : System.Web.UI.Page
    {
        /// <summary>
        /// Reverses one serial line, whose Id in the series table for Tabla is Codigo. It puts back
        /// or takes away stock, marks the line Eliminado, and then recomputes the line amounts and
        /// the document totals. It returns an empty string on success, "Tabla no válida" for a bad
        /// table name, or the message of any exception.
        /// </summary>
        public string Eliminar(out string Error, string Codigo, string Tabla, string FolioDocumento, string Llave = "Codigo", string Tipo = "Articulo", string Documento = "Compra", bool ActualizarInventario = true, bool InventarioArticulos = true,  string DesglosePrecio="", string Moneda="", string CodigoEmpresa="", string UsuarioCreacion="")
        {
            clsFolios folio = new clsFolios();
            // Removing a line from an outgoing document (Venta, Salida, Rechazo, FacturaCliente,
            // CreditoCliente, Cotizacion) returns its pieces to stock, so opera becomes "+=". Any
            // other table, such as Compra, takes them away with "-=". For example, deleting a
            // Compra line with Actualizados 5 lowers ExistenciasPiezas by 5, while deleting a
            // Venta line raises it by 5.
            string opera = "-=";
            if (Tabla == "Venta" || Tabla == "Salida" || Tabla == "Rechazo" || Tabla == "FacturaCliente" || Tabla == "CreditoCliente"||Tabla=="Cotizacion") opera = "+=";
            string instruccion = "";
            Error = "";
            string FormatoFecha = Funcion.DatoConfiguracion("formatoFecha", "");
            string FechaActual = Funcion.FechaActual();
            System.Data.DataRow Desglose = null;
            System.Data.DataRow Desglose2 =null;
            // This call runs before the Tabla check, so it executes even when the method then
            // returns "Tabla no válida"; the Error it sets is overwritten by later calls.
            SeleccionarArticuloDesglose(out Error, Codigo, Documento, out Desglose, CodigoEmpresa);
            // Tabla is concatenated into table names, so only letters, digits and underscore are
            // accepted. Anything else sets Error and returns the same message before any query
            // runs.
            if (!System.Text.RegularExpressions.Regex.IsMatch(Tabla, "^[A-Za-z0-9_]+$")) return Error = "Tabla no válida";
            // Doubling single quotes lets Codigo sit inside the quoted literals below. No other
            // argument gets this treatment.
            Codigo = Codigo.Replace("'", "''");
           
            try
            {
                // Rows[0] throws when no series line has this Id. The catch below then returns the
                // exception message before any update has run.
                System.Data.DataRow seleccionar = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]series" + Tabla + " WHERE Id = '"+Codigo+"'",CodigoEmpresa).Rows[0];
                // The article row is read before any stock update, so Desglose2["Existencias"] is
                // the quantity before the deletion. That value is logged as the before quantity in
                // the movement record further down.
                Desglose2 = ClsArticulos.Seleccionar(seleccionar["CodigoArticulo"].ToString(), "", "*", "Codigo", "", "");
                string CodigoSerieAleatorio = "";
                if (ActualizarInventario)
                {
                    // Matches the line to its master series row by article and serial code, then
                    // applies opera with the line's Actualizados count.
                    instruccion = "UPDATE S SET S.ExistenciasPiezas " + opera + " C.Actualizados  FROM [Tabla]series" + Tabla + " C INNER JOIN [Tabla]Series S ON S.CodigoArticulo = c.CodigoArticulo AND S.CodigoSerie = C.CodigoSerie  WHERE C.Id = '" + Codigo + "' ";
                    Funcion.RegistroModificado(instruccion);
                    // For articles sold by the box, the box count of this serial is recomputed
                    // from pieces after the piece update above.
                    if (Desglose2["VentaPorCaja"].ToString() == "1")
                    {
                        // An empty PiezasPorCaja, or the exact text "0.0000", skips the division.
                        // For example, 25 pieces at 12 per box gives FLOOR(25/12) = 2 boxes.
                        if (Desglose2["PiezasPorCaja"].ToString() != "" && Desglose2["PiezasPorCaja"].ToString() != "0.0000")
                        {
                            instruccion = "UPDATE [Tabla]series SET ExistenciasCajas =FLOOR(ExistenciasPiezas/" + Desglose2["PiezasPorCaja"].ToString() + ") WHERE CodigoArticulo = '" + Desglose2["Codigo"].ToString() + "' AND CodigoSerie = '" + seleccionar["CodigoSerie"].ToString() + "' ";
                            Funcion.RegistroModificado(instruccion);
                        }
                    }
                    if (InventarioArticulos)
                    {
                        // Always subtracts the line's Cantidad and Actualizados from the matching
                        // desglose row (same article and NumeroArticulo), whatever the value of
                        // opera.
                        instruccion = "UPDATE D  SET D.Cantidad -= C.Cantidad , D.Actualizados -=  C.Actualizados  FROM [Tabla]series" + Tabla + " C INNER JOIN [Tabla]desglose" + Tabla + " D ON D.CodigoArticulo = C.CodigoArticulo  AND  C.NumeroArticulo = D.NumeroArticulo  WHERE C.Id = '" + Codigo + "' ";
                        Funcion.RegistroModificado(instruccion);
                        // The article-level stock moves by the line's Actualizados in the same
                        // direction as the serial stock above.
                        instruccion = "UPDATE [Tabla]articulos SET Existencias " + opera + " '" + seleccionar["Actualizados"].ToString() + "'  WHERE Codigo ='" + seleccionar["CodigoArticulo"].ToString() + "'";
                        Funcion.RegistroModificado(instruccion);

                        // Re-read after the update, so its Existencias is the after value.
                        // Together with Desglose2 (before) and Actualizados (change), the movement
                        // log records before, change and after.
                        System.Data.DataRow ArticulosCostos = ClsArticulos.Seleccionar(seleccionar["CodigoArticulo"].ToString(), "", "*", "Codigo", "", "");
                        ClsArticulos.GuardarInventarioMovimientos(out Error, "", seleccionar["FolioDocumento"].ToString(), "desglose" + Documento, "Activo", "", Convert.ToDateTime(FechaActual).ToString(FormatoFecha), "Eliminar", seleccionar["CodigoArticulo"].ToString(), Desglose2["Existencias"].ToString(), seleccionar["Actualizados"].ToString(), ArticulosCostos["Existencias"].ToString(), "Activo", Convert.ToDateTime(FechaActual).ToString(FormatoFecha), UsuarioCreacion, Convert.ToDateTime(FechaActual).ToString(FormatoFecha), UsuarioCreacion);
                        ClsArticulos.VerificarInventarioInicial(seleccionar["CodigoArticulo"].ToString(),"");

                    }
                }
                // Only purchases rename the deleted line's serial code to "x_x_" plus a
                // 5-character random code. After that, lookups by the original serial code no
                // longer find this line.
                if (Tabla == "Compra")
                {
                    folio.CodigoAleatorio(out CodigoSerieAleatorio, 5,CodigoEmpresa);
                    CodigoSerieAleatorio = "x_x_" + CodigoSerieAleatorio;
                    instruccion = "UPDATE C SET C.Estado = 'Eliminado', C.CodigoSerie = '"+CodigoSerieAleatorio+"' FROM [Tabla]Series" + Tabla + " C WHERE Id = '" + Codigo + "' ";
                    Funcion.RegistroModificado(instruccion);
                    // Looks up the master series row by the original serial code; Rows[0] throws
                    // when none exists. If its piece stock is now exactly the text "0.0000", the
                    // master row is renamed to the same random code and marked Eliminado as well.
                    System.Data.DataRow Eliminado = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]series  WHERE CodigoSerie = '" + seleccionar["CodigoSerie"].ToString() + "'",CodigoEmpresa).Rows[0];
                    if (Eliminado["ExistenciasPiezas"].ToString() == "0.0000") Funcion.RegistroModificado("UPDATE [Tabla]series SET CodigoSerie = '" + CodigoSerieAleatorio + "', Estado = 'Eliminado' WHERE CodigoSerie = '" + Eliminado["CodigoSerie"].ToString() + "' ");
                    // Only the exact strings "true" or "True" enable the cost update; any other
                    // value leaves articuloscostos untouched.
                    string VerificarActualizacion = Funcion.DatoConfiguracion("ActualizarPrecios", "", " Referencia='' AND Usuario = ''");//Parametro que indica si se desea que los costos se actualicen
                    if (VerificarActualizacion == "true" || VerificarActualizacion=="True")
                    {
                        // Lowers the purchased piece count on the cost row of this purchase line,
                        // found by article, folio and NoArticulo. CalcularCostos then recomputes
                        // from the reduced count.
                        instruccion = "UPDATE [Tabla]articuloscostos SET CantidadCompraPieza-=(" + seleccionar["Actualizados"].ToString() + "), FechaModificacion='" + Funcion.FechaActual() + "', UsuarioModificacion='" + UsuarioCreacion + "' WHERE CodigoArticulo='" + seleccionar["CodigoArticulo"].ToString() + "' AND FolioCompra='" + seleccionar["FolioDocumento"].ToString() + "' AND NoArticulo = '" + seleccionar["NumeroArticulo"].ToString() + "' ";
                        Funcion.RegistroModificado(instruccion);
                        ClsArticulos.CalcularCostos(out Error, "", seleccionar["CodigoArticulo"].ToString(), seleccionar["FolioDocumento"].ToString(), seleccionar["NumeroArticulo"].ToString(), "", "");
                    }
                }
                else {

                    // Tables other than Compra only have their line flagged; their serial code
                    // stays as it was.
                    instruccion = "UPDATE C SET C.Estado = 'Eliminado' FROM [Tabla]Series" + Tabla + " C WHERE Id = '" + Codigo + "' ";
                    Funcion.RegistroModificado(instruccion);
                }

                // The line amounts are recomputed first and the header totals second, because the
                // header totals are built from the lines. Error values set by these two calls are
                // cleared by the return below.
                CalcularImportes(out Error, "desglose" + Tabla, "FolioDocumento", seleccionar["FolioDocumento"].ToString(), DesglosePrecio, Tabla, seleccionar["NumeroArticulo"].ToString(), seleccionar["CodigoArticulo"].ToString(), seleccionar["TipoDescuento"].ToString(),"");
                GuardarTotales(out Error, Tabla, "Folio", seleccionar["FolioDocumento"].ToString(), Moneda);
            }
            catch (Exception Ex)
            {
                // Updates that ran before the exception stay applied; only the message is
                // returned.
                return Ex.Message;
            }

            return Error = "";
        }

        /*---------------------------------ASOCIACIONES DE COSTOS POR DOCUMENTOS (COMPRA) -------------------------------------------*/
        public string AsociarCosto(out string Error, string FolioDocumentoARelacionar, string FolioDocumento, string FolioUnicoDocumentos, string Documentos)
       {
            // Links two documents by writing FolioDocumento into the FolioAsociado column of the
            // document whose Folio is FolioDocumentoARelacionar, in the documento table named by
            // Documentos. It returns an empty string, or the exception message if the update
            // throws.
            Error = "";
            Instruccion = "UPDATE [Tabla]Documento" + Documentos + " SET FolioAsociado = '" + FolioDocumento + "' WHERE Folio = '" + FolioDocumentoARelacionar + "'";
            try
            {
                Funcion.RegistroModificado(Instruccion);
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
            }
            return Error;
        }

        /// <summary>
        /// Spreads the Total of purchase Folio evenly per piece over the active lines of purchase
        /// FolioDocumentoAsociado. Each line's share is stored in Asociacionescompra, and the
        /// line's Costo moves by the change from its previous share, so running it again does not
        /// accumulate. For the "Particular" type, only the desglose Ids in IdDesglose take part.
        /// </summary>
        public string CalcularCosto(out string Error, string FolioDocumentoAsociado, string DesglosePrecio, string Folio, string TipoCosto,string IdDesglose="",string CodigoEmpresa="")
        {
            decimal Costo = 0;
            decimal CambioDocumentos2 = 0;
            decimal CostoPagar = 0;
            string IdAsociacion = "";
            string CostoAsociado = "0.00";
            Error = "";
            string WhereIdDP = "";
            string Prueba = "";
            if (TipoCosto == "Particular")
            {
              
                try
                {
                    // IdDesglose is expected as a comma-terminated list such as "12,15,", and the
                    // trailing comma is dropped here. If the list is empty, Substring(0, -1)
                    // throws, and the catch rebuilds the list from the lines already associated
                    // with Folio.
                    IdDesglose = IdDesglose.Substring(0, IdDesglose.Length - 1);
                    WhereIdDP = " AND D.Id IN (" + IdDesglose + ") ";
                }
                catch
                {
                    DataTable TablaFacturasAsociadas = Funcion.RegistroConsultado(out Error, "SELECT d.Id AS IdDesglose ,c.* FROM [Tabla]desglosecompra D LEFT JOIN [Tabla]Asociacionescompra C ON C.CodigoArticulo = D.CodigoArticulo AND C.NumeroArticulo = D.NumeroArticulo AND C.FolioDocumento = D.FolioDocumento  AND C.Estado = 'Activo' WHERE FolioAsociado = '" + Folio + "' AND D.Estado = 'Activo'", CodigoEmpresa);
                    for (int j = 0; j < TablaFacturasAsociadas.Rows.Count; j++)
                    {
                        IdDesglose = IdDesglose + TablaFacturasAsociadas.Rows[j]["IdDesglose"].ToString() + ",";
                    }
                    // When no associated lines are found, nothing is changed and the method
                    // returns the Error left by the query.
                    if (IdDesglose.Length == 0) return Error;
                    IdDesglose = IdDesglose.Substring(0, IdDesglose.Length - 1);
                    WhereIdDP = " AND D.Id IN (" + IdDesglose + ") ";
                }
            }
            //Documento al que se  le quiere a asignar los costos extras
            DataRow DocumentoAsociado = Funcion.RegistroConsultado(out Error, "SELECT FolioDocumento, CodigoMoneda,TipoCambio, SUM(Cantidad) AS TotalCan FROM [Tabla]documentocompra C INNER JOIN [Tabla]desglosecompra D ON D.FolioDocumento = C.Folio WHERE Folio = '" + FolioDocumentoAsociado + "' AND D.Estado = 'Activo' " + WhereIdDP + " GROUP BY FolioDocumento, TipoCambio, CodigoMoneda",CodigoEmpresa).Rows[0];
            // Folio is the expense document; its Total is the amount to spread.
            DataTable Documento = Funcion.RegistroConsultado(out Error, "SELECT Folio, CodigoMoneda,TipoCambio,SubImporte, Total FROM [Tabla]documentocompra WHERE Folio = '" + Folio + "' ",CodigoEmpresa);
            // The inner join to active articuloscostos rows skips lines that have no cost row. The
            // left join brings in the existing association of the same type with Folio, giving
            // IdAsociacion and the previous share CostoAsociado, or null when there is none.
            DataTable Desglose = Funcion.RegistroConsultado(out Error, "SELECT D.Id, D.FolioDocumento,A.Id AS IdAsociacion, a.FolioAsociado,D.CodigoArticulo,D.NumeroArticulo,D.Costo,C.Id AS IdCostos, C.CostoCompraPieza, A.Costo AS CostoAsociado, D.Id, U.CodigoMoneda  FROM [Tabla]desglosecompra D INNER JOIN  [Tabla]articuloscostos C  ON D.FolioDocumento = C.FolioCompra AND D.CodigoArticulo = C.CodigoArticulo AND D.NumeroArticulo = C.NoArticulo AND D.Estado = 'Activo' AND C.Estado = 'Activo'  LEFT JOIN [Tabla]Asociacionescompra A  ON D.FolioDocumento = A.FolioDocumento AND D.CodigoArticulo = A.CodigoArticulo AND D.NumeroArticulo = A.NumeroArticulo AND A.Estado = 'Activo' AND A.Tipo = '" + TipoCosto + "' AND A.FolioAsociado = '" + Folio + "'  INNER JOIN [Tabla]articulos U ON U.Codigo = D.CodigoArticulo  WHERE D.FolioDocumento = '" + FolioDocumentoAsociado + "' " + WhereIdDP,CodigoEmpresa);
            DataRow det = Seleccionar(out Error, out Prueba, "*", "DocumentoCompra", "Folio = '" + Folio + "'", "Individual", "", "");
            decimal RCambioDocumentoAsociado = 0;
            for (int i = 0; i < Desglose.Rows.Count; i++)
            {
              
                //Costo a repartir de un documento al otro entre la cantidad de piezas
                CambioDocumentos2 = Convert.ToDecimal(Documento.Rows[0]["Total"].ToString()) / Convert.ToDecimal(DocumentoAsociado["TotalCan"].ToString());

                // Costo restarts from the full Total on every pass. It goes to RevisarMoneda
                // together with the per-piece share, for example Total 300 over TotalCan 60 gives
                // 5, plus Folio's currency and rate and the line article's currency. The adjusted
                // share and total come back through out parameters.
                Costo = Convert.ToDecimal(Documento.Rows[0]["Total"].ToString());
              
                RevisarMoneda(out Error, out RCambioDocumentoAsociado, out Costo, det["CodigoMoneda"].ToString(), det["TipoCambio"].ToString(), Desglose.Rows[i]["CodigoMoneda"].ToString(), CambioDocumentos2, Costo,CodigoEmpresa);
                CambioDocumentos2 = RCambioDocumentoAsociado;
                // A null CostoAsociado becomes "0.00" so that the SQL arithmetic below stays
                // valid.
                CostoPagar = Costo;
                try
                {
                    IdAsociacion = Desglose.Rows[i]["IdAsociacion"].ToString();
                    CostoAsociado = Desglose.Rows[i]["CostoAsociado"].ToString();
                    if (CostoAsociado == "") CostoAsociado = "0.00";
                }
                catch
                {
                    // A blank Id makes GuardarAsociaciones insert a new association instead of
                    // updating one.
                    IdAsociacion = "";
                }
                // TotalAAsociar stores the whole amount and Costo stores the per-piece share.
                // CostoAsociado was read before this save, so it still holds the old share.
                GuardarAsociaciones(out Error, IdAsociacion, Desglose.Rows[i]["FolioDocumento"].ToString(), Documento.Rows[0]["Folio"].ToString(), Desglose.Rows[i]["NumeroArticulo"].ToString(), Desglose.Rows[i]["CodigoArticulo"].ToString(), Convert.ToString(CostoPagar), Convert.ToString(CambioDocumentos2), "Activo", TipoCosto,"","","","");

                // Adds the new share and removes the old one. For example, an old share of 4 and a
                // new share of 5 raise Costo by 1, and a first run with an old share of 0.00 adds
                // the full 5.
                Funcion.RegistroModificado(" UPDATE [Tabla]desglosecompra SET Costo += (-" + CostoAsociado + "+" + CambioDocumentos2 + ") WHERE Id = " + Desglose.Rows[i]["Id"].ToString());
                string VerificarActualizacion = Funcion.DatoConfiguracion("ActualizarPrecios", "", " Referencia='' AND Usuario = ''");//Parametro que indica si se desea que los costos se actualicen
                if (VerificarActualizacion == "true" || VerificarActualizacion == "True")
                {
                    // The same delta is applied to the purchase line's cost row, and then that
                    // article's costs are recomputed.
                    Funcion.RegistroModificado(" UPDATE [Tabla]articuloscostos SET CostoCompraPieza += (-" + CostoAsociado + "+" + CambioDocumentos2 + ") WHERE CodigoArticulo = '" + Desglose.Rows[i]["CodigoArticulo"].ToString() + "' AND NoArticulo = " + Desglose.Rows[i]["NumeroArticulo"].ToString() + " AND FolioCompra = '" + Desglose.Rows[i]["FolioDocumento"].ToString() + "' ");
                    ClsArticulos.CalcularCostos(out Error, "", Desglose.Rows[i]["CodigoArticulo"].ToString(), Desglose.Rows[i]["FolioDocumento"].ToString(), Desglose.Rows[i]["NumeroArticulo"].ToString(), "", "");
                }
            }
            return Error;
        }

        /// <summary>
        /// Inserts or updates one Asociacionescompra row. Both dates are always set to the current
        /// date, so the date arguments are ignored, and UsuarioModificacion is set equal to
        /// UsuarioCreacion.
        /// </summary>
        public string GuardarAsociaciones(out string Error,string Id, string FolioDocumento,string FolioAsociado, string NumeroArticulo,string CodigoArticulo, string TotalAAsociar , string Costo, string Estado,string Tipo,string FechaCreacion="",string UsuarioCreacion="",string FechaModificacion="",string UsuarioModificacion="")
        {
            FechaCreacion = Funcion.FechaActual();
            FechaModificacion = FechaCreacion;
            UsuarioModificacion = UsuarioCreacion;
            Error = "";
            // An empty or null Id inserts a new row. Otherwise the row with that Id is updated,
            // and the Id is placed unquoted in the statement, so it must be numeric.
            if (Id == "" || Id==null)
            {
                Instruccion = "INSERT INTO [Tabla]Asociacionescompra  (FolioDocumento,FolioAsociado,NumeroArticulo,CodigoArticulo, TotalAAsociar, Costo, Estado,Tipo, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion)  VALUES ('" + FolioDocumento + "','" + FolioAsociado + "','" + NumeroArticulo + "','" + CodigoArticulo + "','" + TotalAAsociar + "','" + Costo + "','" + Estado + "','"+Tipo+"','"+FechaCreacion+"','"+UsuarioCreacion+"','"+FechaModificacion+"','"+UsuarioModificacion+"') ";
                }
            else
            {
                Instruccion = "UPDATE [Tabla]Asociacionescompra SET FolioDocumento = '" + FolioDocumento + "',FolioAsociado = '" + FolioAsociado + "',NumeroArticulo = '" + NumeroArticulo + "',CodigoArticulo = '" + CodigoArticulo + "', TotalAAsociar ='" + TotalAAsociar + "',Costo='" + Costo + "',Tipo='"+Tipo+"', Estado ='" + Estado + "', FechaModificacion ='" + FechaModificacion + "', UsuarioModificacion ='" + UsuarioModificacion + "' WHERE Id = " + Id;
            }
            // Exceptions from the statement are caught with no action, so the returned Error is
            // always empty.
            try
            {
                Funcion.RegistroModificado(Instruccion);
            }
            catch 
            {

            }
            return Error;
        }
        /// <summary>
        /// SI SE ELIMIAN LOS ARTICULOS DE UN DOCUMENTO SE INDAGAR LOS DOCUMENTOS QUE ESTABAN ASOCIADAS PARA RECALCULAR SUS COSTOS
        /// </summary>
        /// <returns></returns>
        public string VerificarGastosRelacionados(out string Error,string Documento,string FolioDocumento,string IdDesglose,string DesglosePrecio,string CodigoEmpresa)
        {
             // Applies only to purchases. For each document whose total was spread over
             // FolioDocumento, it runs CalcularCosto again so the per-piece share is spread over
             // the lines that remain. CodigoEmpresa is not passed on; CalcularCosto receives an
             // empty one.
             Error = "";
            if (Documento == "Compra")
            {
                // If there is no active "Particular" association, only the "General" ones are
                // recalculated. Otherwise every active association of any type is recalculated,
                // and DISTINCT makes each FolioAsociado and Tipo pair run once.
                DataTable AsociacionParticular = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]Asociacionescompra WHERE FolioDocumento = '" + FolioDocumento + "' AND Estado = 'Activo' AND Tipo = 'Particular'",CodigoEmpresa);
                if (AsociacionParticular.Rows.Count == 0)
                {
                    DataTable AsociacionGeneral = Funcion.RegistroConsultado(out Error, "SELECT DISTINCT FolioAsociado, Tipo FROM [Tabla]Asociacionescompra WHERE FolioDocumento = '" + FolioDocumento + "' AND Estado = 'Activo' AND Tipo = 'General'",CodigoEmpresa);
                    for (int a = 0; a < AsociacionGeneral.Rows.Count; a++)
                    {
                        // For example, a General association with expense folio F1 runs
                        // CalcularCosto(FolioDocumento, DesglosePrecio, "F1", "General",
                        // IdDesglose).
                        CalcularCosto(out Error, FolioDocumento, DesglosePrecio, AsociacionGeneral.Rows[a]["FolioAsociado"].ToString(), AsociacionGeneral.Rows[a]["Tipo"].ToString(), IdDesglose, "");
                    }
                }
                else
                {
                    DataTable AsociacionP = Funcion.RegistroConsultado(out Error, "SELECT DISTINCT FolioAsociado, Tipo FROM [Tabla]Asociacionescompra WHERE FolioDocumento = '" + FolioDocumento + "' AND Estado = 'Activo' ",CodigoEmpresa);
                    for (int b = 0; b < AsociacionP.Rows.Count; b++)
                    {
                        CalcularCosto(out Error, FolioDocumento, DesglosePrecio, AsociacionP.Rows[b]["FolioAsociado"].ToString(), AsociacionP.Rows[b]["Tipo"].ToString(), IdDesglose, "");
                    }
                }
            }
            return Error;
        }

        public string RevisarAsociacion(out string Error,string Documento,string Folio,string CodigoEmpresa)
        {
            // Error is always empty here. The result is the FolioAsociado of a document that is
            // not cancelled, as returned by Funcion.DatoTablas.
            Error = "";
            string FolioDocumentoAsociado = "";
                Instruccion = "SELECT FolioAsociado FROM [Tabla]documento"+Documento+" WHERE Folio = '"+Folio+"' AND Estado != 'Cancelado'";
                FolioDocumentoAsociado = Funcion.DatoTablas( Instruccion,CodigoEmpresa);
            return FolioDocumentoAsociado;
        }

        public string EliminarAsociaciones(out string Error, string FolioDocumento, string FolioAsociado, string Documento,string CodigoEmpresa)
        {
            // Undoes what CalcularCosto added for the pair FolioDocumento and FolioAsociado. Each
            // line's stored share is subtracted, the associations are marked deleted, and the link
            // on the expense document is cleared.
            Error = "";
                // Matches associations of any Tipo. The inner join to articuloscostos means lines
                // without a cost row are not selected and keep their cost.
                Instruccion = "SELECT D.FolioDocumento,D.NumeroArticulo,D.CodigoArticulo,d.Id AS IdDesglose,D.Costo AS CostoDesglose,C.Id AS IdCostoCompra, C.CostoCompraPieza as CostoCompraAcumulado,A.Id AS IdDocumento, A.Costo as CostoDocumento  FROM [Tabla]desglosecompra D INNER JOIN [Tabla]Asociacionescompra A ON D.FolioDocumento = A.FolioDocumento AND D.NumeroArticulo = A.NumeroArticulo AND D.CodigoArticulo = A.CodigoArticulo  INNER JOIN [Tabla]articuloscostos C ON C.FolioCompra = D.FolioDocumento AND C.NoArticulo = D.NumeroArticulo AND C.CodigoArticulo = D.CodigoArticulo  WHERE A.FolioAsociado = '" + FolioAsociado + "' AND A.FolioDocumento = '" + FolioDocumento + "' AND A.Estado = 'Activo' AND  D.Estado = 'Activo'";
                
            
            DataTable Desglose = Funcion.RegistroConsultado(out Error, Instruccion,CodigoEmpresa);
            for (int i = 0; i < Desglose.Rows.Count; i++)
            {
                // CostoDocumento is the per-piece share saved by CalcularCosto, so subtracting it
                // restores the earlier cost. For example, a line cost of 105 with a share of 5
                // returns to 100.
                Funcion.RegistroModificado("UPDATE [Tabla]desglose" + Documento + " SET Costo-=" + Desglose.Rows[i]["CostoDocumento"].ToString() + " WHERE Id = " + Desglose.Rows[i]["IdDesglose"].ToString());
                string VerificarActualizacion = Funcion.DatoConfiguracion("ActualizarPrecios", "", " Referencia='' AND Usuario = ''");//Parametro que indica si se desea que los costos se actualicen
                if (VerificarActualizacion == "true" || VerificarActualizacion == "True")
                {
                    // The same share is removed from the line's cost row, followed by a
                    // recalculation of that article's costs.
                    Funcion.RegistroModificado("UPDATE [Tabla]articuloscostos  SET CostoCompraPieza-=" + Desglose.Rows[i]["CostoDocumento"].ToString() + " WHERE Id = " + Desglose.Rows[i]["IdCostoCompra"].ToString());
                    ClsArticulos.CalcularCostos(out Error, "", Desglose.Rows[i]["CodigoArticulo"].ToString(), Desglose.Rows[i]["FolioDocumento"].ToString(), Desglose.Rows[i]["NumeroArticulo"].ToString(), "", "");

                }
            }
            // Runs after the loop. Because the query above only reads active associations, a
            // second call finds nothing and subtracts nothing more.
            Funcion.RegistroModificado("UPDATE [Tabla]asociacionescompra SET Estado = 'Eliminado' WHERE FolioAsociado = '" + FolioAsociado + "' AND FolioDocumento = '" + FolioDocumento + "' ");
            // Clears FolioAsociado on the document whose Folio equals FolioAsociado, in the table
            // for Documento.
            Funcion.RegistroModificado("UPDATE [Tabla]documento" + Documento + " SET FolioAsociado = '' WHERE Folio='" + FolioAsociado + "'");
            return Error;
        }

        /*-------------------------------------------FIN ASOCIACIONES DE COSTOS POR DOCUMENTOS (COMPRA) -------------------------------*/
        /*-------------------------------------------CALCULO DE COSTOS -------------------------------*/
        public void RecalcularCostosArticulos(decimal CostoxDivisa, string Codigo, string IdDesglose, string Documento)
        {
            // Computes the last and weighted-average per-piece cost for one desglose line and
            // writes both to Articulos. It then inserts or updates the matching ArticulosCostos
            // row. The stored Existencias is taken as the stock before this line's quantity is
            // added.
            clsCatalogos Catalogo = new clsCatalogos();
            string Error = "";
            DataRow ArticulosInventarios = null;
            DataRow Desglose = null;
            double InventarioAnterior = 0, CostoAnterior = 0, CantidadComprada = 0, CostoComprado = 0, InventarioActual = 0, CostoActual=0,CostoPromedio=0;
         
            string FolioDocumento = "",NumeroArticulo="",CodigoArticulo="",InventarioAnteriorxPieza="",CostoAnteriorxPieza="",CantidadCompradaxPieza="",CostoCompradoxPieza="",InventarioActualxPieza="",CostoActualxPieza="";
            DataRow ArticulosCosto;
            try
            {
                ArticulosInventarios = Catalogo.Seleccionar(out Error, Codigo, "articulos", "Codigo", "Existencias, UltimoCostoPieza", "", "");
                InventarioAnterior = Convert.ToDouble(ArticulosInventarios["Existencias"].ToString());
                CostoAnterior = Convert.ToDouble(ArticulosInventarios["UltimoCostoPieza"].ToString());
                Desglose = Catalogo.Seleccionar(out Error, IdDesglose, "Desglose" + Documento, "Id", "FolioDocumento, NumeroArticulo, CodigoArticulo, ValorUnitario, Cantidad, Costo", "", "");
                CantidadComprada = Convert.ToDouble(Desglose["Cantidad"].ToString());
                CostoComprado = Convert.ToDouble(Desglose["Costo"].ToString()); //Se utiliza el desglose por que depende de cuando se actualiza o crea el registro
                InventarioActual = InventarioAnterior + CantidadComprada;
                // Last cost is (ValorUnitario + CostoxDivisa) / Cantidad. For example, (100 + 20)
                // / 4 = 30. A zero Cantidad does not throw in double arithmetic; it yields
                // infinity or NaN.
                CostoActual = ((Convert.ToDouble(Desglose["ValorUnitario"].ToString()))+Convert.ToDouble(CostoxDivisa)) / CantidadComprada;
                // Weighted average: 10 pieces at 8 plus 5 at 11 gives (80 + 55) / 15 = 9. Zero
                // stock and zero quantity give NaN.
                CostoPromedio = (InventarioAnterior*CostoAnterior+(CantidadComprada*CostoComprado))/InventarioActual;
                Funcion.RegistroModificado("UPDATE [Tabla]Articulos SET UltimoCostoPieza ='" + CostoActual + "', CostoPromedioPieza='" + CostoPromedio + "' WHERE Codigo='" + Codigo + "'");

            }
            catch (Exception Ex)
            {
                // Execution continues after a failure. If it happened before Desglose was read,
                // Desglose is still null and the reads below throw to the caller.
                Error = Ex.Message;
            }
            FolioDocumento = "";
            NumeroArticulo = "";
            CodigoArticulo = "";
            InventarioAnteriorxPieza = "";
            CostoAnteriorxPieza = "";
            CantidadCompradaxPieza = "";
            CostoCompradoxPieza = "";
            InventarioActualxPieza = "";
            CostoActualxPieza = "";
            
         
            FolioDocumento = Desglose["FolioDocumento"].ToString();
            NumeroArticulo = Desglose["NumeroArticulo"].ToString();
            CodigoArticulo = Desglose["CodigoArticulo"].ToString();
            InventarioAnteriorxPieza = InventarioAnterior.ToString();
            CostoAnteriorxPieza = CostoAnterior.ToString();
            CantidadCompradaxPieza = CantidadComprada.ToString();
            CostoCompradoxPieza = CostoComprado.ToString();
            InventarioActualxPieza = InventarioActual.ToString();
            // The ArticulosCostos row gets the weighted average CostoPromedio as CostoActualPieza,
            // while Articulos.UltimoCostoPieza received CostoActual.
            CostoActualxPieza = CostoPromedio.ToString();
            // Finds the cost row by FolioCompra, NoArticulo and CodigoArticulo. A null result
            // inserts a new row; otherwise the row with the same three keys is updated.
            ArticulosCosto = Catalogo.Seleccionar(out Error, FolioDocumento, "ArticulosCostos", "Foliocompra", "FolioCompra", "AND NoArticulo=" + NumeroArticulo + " AND CodigoArticulo='" + CodigoArticulo + "'", "");
            if (ArticulosCosto == null)
            {
                //INSERT
                Instruccion = "INSERT INTO [Tabla]ArticulosCostos (FolioCompra, NoArticulo, CodigoArticulo, InventarioAnteriorPieza, CostoAnteriorPieza, CantidadCompraPieza, CostoCompraPieza, InventarioActualPieza, CostoActualPieza)VALUES('" + FolioDocumento + "','" + NumeroArticulo + "','" + CodigoArticulo + "','" + InventarioAnteriorxPieza + "','" + CostoAnteriorxPieza + "','" + CantidadCompradaxPieza + "','" + CostoCompradoxPieza + "','" + InventarioActualxPieza + "','" + CostoActualxPieza + "')";
            }
            else
            {
                //UPDATE
                Instruccion = "UPDATE [Tabla]ArticulosCostos SET InventarioAnteriorPieza='" + InventarioAnteriorxPieza + "', CostoAnteriorPieza='" + CostoAnteriorxPieza + "', CantidadCompraPieza='" + CantidadCompradaxPieza + "' , CostoCompraPieza='" + CostoCompradoxPieza + "' , InventarioActualPieza='" + InventarioActualxPieza + "', CostoActualPieza='" + CostoActualxPieza + "' WHERE FolioCompra='" + FolioDocumento + "' AND NoArticulo='" + NumeroArticulo + "' AND CodigoArticulo='" + CodigoArticulo + "'";
            }
            try
            {
                // A failure here is kept only in the local Error, and the method returns nothing.
                Funcion.RegistroModificado(Instruccion);
            }
              catch (Exception Ex)
            {
                Error = Ex.Message;

            }
        }

        /*-------------------------------------------CALCULO DE COSTOS-------------------------------*/
        /// <summary>
        /// CAPITUTLO PARA UTILIZAR FUNCION EN DOCUMENTOS
        /// </summary>
        /// <returns></returns>
        public string CalcularTotal(string Tabla, string Folio, string TipoDescuento, string DesglosarPrecio, string CodigoArticulo = "", string NumeroArticulo = "")
        {
            // Recomputes one line, chosen by folio, article and NumeroArticulo, in a fixed order:
            // SubImporte, Descuentos, Importe, taxes, Total. Each step reads the column written by
            // the step before it. For example, Cantidad 3 at ValorUnitario 50 gives SubImporte
            // 150, a 10 percent discount gives 15, and Importe is 135.
            string Error = "";

            decimal Impuestostraslados;
            Impuestostraslados = 0;
            decimal Impuestosretenidos;
            Impuestosretenidos = 0;

            Instruccion = "UPDATE  [Tabla]" + Tabla + " SET SubImporte=(Cantidad*ValorUnitario) WHERE FolioDocumento='" + Folio.Replace("'", "''") + "' AND CodigoArticulo='" + CodigoArticulo + "' AND NumeroArticulo='" + NumeroArticulo + "'";
            Funcion.RegistroModificado(Instruccion);

            if (TipoDescuento == "Porcentaje")
            {
                Instruccion = "UPDATE [Tabla]" + Tabla + " SET Descuentos=((SubImporte*Descuento)/100) WHERE FolioDocumento='" + Folio.Replace("'", "''") + "' AND CodigoArticulo='" + CodigoArticulo + "' AND NumeroArticulo='" + NumeroArticulo + "'";
                Funcion.RegistroModificado(Instruccion);
            }
            else
            {
                // Any TipoDescuento other than "Porcentaje" treats Descuento as a fixed amount.
                Instruccion = "UPDATE [Tabla]" + Tabla + " SET Descuentos=Descuento WHERE FolioDocumento='" + Folio.Replace("'", "''") + "' AND CodigoArticulo='" + CodigoArticulo + "' AND NumeroArticulo='" + NumeroArticulo + "'";
                Funcion.RegistroModificado(Instruccion);
            }
            Instruccion = "UPDATE [Tabla]" + Tabla + " SET Importe=SubImporte-Descuentos WHERE FolioDocumento='" + Folio.Replace("'", "''") + "' AND CodigoArticulo='" + CodigoArticulo + "' AND NumeroArticulo='" + NumeroArticulo + "'";
            Funcion.RegistroModificado(Instruccion);

            // Runs after Importe is written, because the percentage taxes are taken from it. No
            // Documento argument is passed, so taxes come from the Compra desglose whatever Tabla
            // is.
            CalcularImpuestos(out Error, out Impuestostraslados, out Impuestosretenidos, CodigoArticulo, Folio);
            Instruccion = "UPDATE [Tabla]" + Tabla + " SET ImpuestosRetenidos=" + Impuestosretenidos + ", ImpuestosTrasladados=" + Impuestostraslados + " WHERE FolioDocumento='" + Folio.Replace("'", "''") + "' AND CodigoArticulo='" + CodigoArticulo + "' AND NumeroArticulo='" + NumeroArticulo + "'";
            Funcion.RegistroModificado(Instruccion);

           // Total is set to Importe alone; the line's taxes are stored in their own columns but
           // not added here.
           Instruccion = "UPDATE [Tabla]" + Tabla + " SET Total=Importe WHERE FolioDocumento='" + Folio.Replace("'", "''") + "' AND CodigoArticulo='" + CodigoArticulo + "' AND NumeroArticulo='" + NumeroArticulo + "'";
            Funcion.RegistroModificado(Instruccion);

            return "";
        }
        /// <summary>
        /// Writes the header totals of the row whose Folio equals FolioDocumento, placed unquoted
        /// in the statement. A DesglosarPrecio of a single space zeroes both taxes. "Desglosar"
        /// takes both taxes out of Importe, and "Aumentar" sets Total to Importe plus both taxes.
        /// For example, Importe 135 with trasladados 21.6 and retenidos 0 gives 156.6.
        /// </summary>
        public string ModificarTotales(string Tabla,string FolioDocumento,string SubImporte,string Importe,string Descuento,string Total,string trasladados,string retenidos,string DesglosarPrecio="",string CodigoEmpresa="")
        {
            try
            {
                if(DesglosarPrecio==" "){
                    retenidos="0";
                    trasladados="0";
                }
                Instruccion = "UPDATE  [Tabla]" + Tabla + " SET SubImporte=" + SubImporte + ", Importe=" + Importe + ", DescuentoGeneral=" + Descuento + ", Total=" + Total + ", ImpuestosTrasladados='" + trasladados + "', ImpuestosRetenidos='" + retenidos + "' WHERE Folio=" + FolioDocumento;
                Funcion.RegistroModificado(Instruccion);
                if (DesglosarPrecio == "Desglosar")
                {
                    Instruccion = "UPDATE [Tabla]" + Tabla + " SET Importe=Importe - ImpuestosTrasladados - ImpuestosRetenidos WHERE Folio=" + FolioDocumento;
                    Funcion.RegistroModificado(Instruccion);
                }
                if (DesglosarPrecio == "Aumentar")
                {
                    Instruccion = "UPDATE [Tabla]" + Tabla + " SET Total=Importe + ImpuestosTrasladados + ImpuestosRetenidos WHERE Folio=" + FolioDocumento;
                    Funcion.RegistroModificado(Instruccion);
                }
            }
            catch (Exception Ex)
            {
                return Ex.Message;
            }
            return "";
        }
        public System.Data.DataTable SeleccionarTotales(out string Error, string Campos = "*", string Tabla = "", string Condicion = "",string CodigoEmpresa="")
        {
            // Campos, Tabla and Condicion go into the statement as given; an empty Condicion
            // leaves a bare WHERE. On an exception the method returns null with the message in
            // Error.
            Instruccion = "SELECT " + Campos + " FROM [Tabla]" + Tabla + " WHERE " + Condicion;
            try
            {
                Error = "";
                return Funcion.RegistroConsultado(out Error, Instruccion,CodigoEmpresa);
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
                return null;
            }
        }

        public void CalcularImpuestos(out string Error,out decimal trasladados,out decimal retenidos, string CodigoArticulo = "", string FolioDocumento = "", string Documento="Compra",string CodigoEmpresa="")
        {
            // Adds up the taxes configured for one article of a document. Each tax is a Retenido
            // or Trasladado type, applied either as a percentage of the line Importe or as a fixed
            // Dinero amount. Each computed tax is recorded through GuardarImpuestoCompra.
            clsCatalogos funcion = new clsCatalogos();
            trasladados = 0;
            retenidos = 0;
            try
            {
                Error = "";
                // Only the first returned desglose row of the article is used. With no rows,
                // Rows[0] throws and the catch keeps the totals at zero.
                DataTable desglose = SeleccionarDes(out Error, "C.Importe, C.Cantidad", "Desglose"+Documento, "CodigoArticulo='" + CodigoArticulo + "' AND FolioDocumento='" + FolioDocumento + "'","");
                Instruccion = "SELECT I.Monto,IA.CodigoImpuesto, I.TipoImpuesto, I.TipoAplicacion FROM [Tabla]Articulos A INNER JOIN [Tabla]ArticulosImpuestos IA ON A.Codigo=IA.CodigoArticulo INNER JOIN [Tabla]Impuestos I ON IA.CodigoImpuesto=I.Codigo WHERE IA.CodigoArticulo='" + CodigoArticulo + "'";
                DataTable Impuestos = Funcion.RegistroConsultado(out Error, Instruccion,CodigoEmpresa);
                // Tax records are saved under the highest NumeroArticulo in the document, not
                // under the line being taxed.
                DataRow Datos = funcion.Seleccionar(out Error, FolioDocumento, "desglose"+Documento, "FolioDocumento", "MAX(NumeroArticulo) AS NumeroArticulo");
                string NumeroArticulo = Datos["NumeroArticulo"].ToString();
                for (int i = 0; i < Impuestos.Rows.Count; i++)
                {

                    // Tax types other than Retenido or Trasladado, and application types other
                    // than Porcentaje or Dinero, add nothing.
                    if (Impuestos.Rows[i]["TipoImpuesto"].ToString() == "Retenido")
                    {
                        if (Impuestos.Rows[i]["TipoAplicacion"].ToString() == "Porcentaje")
                        {
                            // For example, a rate of 10 on Importe 135 gives 13.5.
                            decimal retenidos2 = (Convert.ToDecimal(Impuestos.Rows[i]["Monto"].ToString()) / 100) * Convert.ToDecimal(desglose.Rows[0]["Importe"].ToString());
                            retenidos = retenidos + retenidos2;
                            GuardarImpuestoCompra(out Error, Impuestos.Rows[i]["CodigoImpuesto"].ToString(), CodigoArticulo, FolioDocumento, NumeroArticulo, desglose.Rows[0]["Importe"].ToString(), retenidos2.ToString(),Documento,"");
                        }
                        if (Impuestos.Rows[i]["TipoAplicacion"].ToString() == "Dinero")
                        {
                            // A Dinero tax adds its Monto once, whatever the quantity.
                            decimal retencion = (Convert.ToDecimal(Impuestos.Rows[i]["Monto"].ToString()));
                            retenidos = retenidos + retencion;
                            GuardarImpuestoCompra(out Error, Impuestos.Rows[i]["CodigoImpuesto"].ToString(), CodigoArticulo, FolioDocumento, NumeroArticulo, desglose.Rows[0]["Importe"].ToString(), retencion.ToString(),Documento,"");
                        }
                    }
                    if (Impuestos.Rows[i]["TipoImpuesto"].ToString() == "Trasladado")
                    {
                        if (Impuestos.Rows[i]["TipoAplicacion"].ToString() == "Porcentaje")
                        {
                            // For example, 16 percent on Importe 135 gives 21.6.
                            decimal trasladados2 = (Convert.ToDecimal(Impuestos.Rows[i]["Monto"].ToString()) / 100) * Convert.ToDecimal(desglose.Rows[0]["Importe"].ToString());
                            trasladados = trasladados + trasladados2;
                            GuardarImpuestoCompra(out Error, Impuestos.Rows[i]["CodigoImpuesto"].ToString(), CodigoArticulo, FolioDocumento, NumeroArticulo, desglose.Rows[0]["Importe"].ToString(), trasladados2.ToString(),Documento,"");
                        }
                        if (Impuestos.Rows[i]["TipoAplicacion"].ToString() == "Dinero")
                        {
                            decimal trasladado = (Convert.ToDecimal(Impuestos.Rows[i]["Monto"].ToString()));
                            trasladados = trasladados + trasladado;
                            GuardarImpuestoCompra(out Error, Impuestos.Rows[i]["CodigoImpuesto"].ToString(), CodigoArticulo, FolioDocumento, NumeroArticulo, desglose.Rows[0]["Importe"].ToString(), trasladado.ToString(),Documento,"");
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // A failure partway through leaves trasladados and retenidos at the sums reached
                // before it.
                Error = Ex.Message;
            }
        }
    }
}
