/*
 * Lists pending stock work and acts on the rows a user picks from those lists. Three queries
 * return sale lines ready to deliver, sale lines whose stock must be ordered, and purchase lines
 * still awaiting receipt. Each query is SQL text built from a fixed base, an optional filter from
 * clsCatalogos and a checked ORDER BY. The action methods take id strings from those lists. They
 * update line quantities, create or undo requisitions linked to sale lines, book received stock,
 * write an audit row through ValidacionesDocumento and then ask clsDocumentos to recheck inventory
 * or document state. Every statement runs through the single clsAccesoDatos instance.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DrasaLor.clsSelvenix
{
    public class clsPendientes : System.Web.UI.Page
    {
        /// <summary>
        /// Holds the SQL text of the statement being built. Every method rebuilds it before use,
        /// and VerificarValidados and ValidacionesDocumento overwrite it, so no method may rely on
        /// its value after calling them.
        /// </summary>
        String Instruccion;
        clsAccesoDatos Funcion = new clsAccesoDatos();
        /// <summary>
        /// Doubles each apostrophe so the value can sit inside a single-quoted SQL literal; null
        /// becomes an empty string. For example O'Neil becomes O''Neil.
        /// </summary>
        private static String Texto(String Valor)
        {
            return Valor == null ? "" : Valor.Replace("'", "''");
        }
        /// <summary>
        /// Normalises a comma-separated id list by parsing each trimmed part as a 64-bit integer
        /// and writing it back in invariant form, so " 12, 7" becomes "12,7". An empty part, a
        /// non-numeric part or a value past Int64 range throws, and a null list throws too.
        /// </summary>
        private static String ListaIds(String Ids)
        {
            return String.Join(",", Ids.Split(',').Select(Id => Int64.Parse(Id.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
        }
        /// <summary>
        /// Ordenar must contain only letters, digits, underscore, dot or square brackets; anything
        /// else yields no ORDER BY at all. Direction is DESC or ASC matched case-insensitively
        /// after trimming, otherwise it is left blank and the database default order applies. For
        /// example ("art.Descripcion", " desc ") gives " ORDER BY art.Descripcion DESC ". A null
        /// Ordenar would make Regex.IsMatch throw, which is why callers test for null first.
        /// </summary>
        private static String OrdenListado(String Ordenar, String TipoOrdenamiento)
        {
            if (!Regex.IsMatch(Ordenar, @"^[A-Za-z0-9_.\[\]]+$"))
                return "";
            String Direccion = "";
            if (String.Equals((TipoOrdenamiento ?? "").Trim(), "DESC", StringComparison.OrdinalIgnoreCase))
                Direccion = "DESC";
            else if (String.Equals((TipoOrdenamiento ?? "").Trim(), "ASC", StringComparison.OrdinalIgnoreCase))
                Direccion = "ASC";
            return " ORDER BY " + Ordenar + " " + Direccion + " ";
        }
        /// <summary>
        /// Returns sale lines that stock can already cover. A row qualifies when its document's
        /// NombreValidacion contains 3 or 4, the line is not deleted, the document is not
        /// cancelled, the article is a Producto, Actualizados is below Cantidad and Existencias is
        /// at least the remaining quantity. Entregar is Cantidad minus Actualizados.
        /// </summary>
        public DataTable ArticulosParaEntregar(out String Error, String Buscar, String Filtros, String Ordenar, String TipoOrdenamiento,String CodigoEmpresa)
        {
            Error = "";
            clsCatalogos catalogos = new clsCatalogos();

            String Condicion = "";
            // Builds the WHERE fragment from the caller's filters and search text. An empty or
            // null result adds no condition.
            catalogos.CondicionListado(out Condicion, Filtros, Buscar, "");

            // The configured extra columns are pasted between the Descripcion alias and ",
            // Cantidad", so the stored value must be empty or start with a comma.
            String Columna = Funcion.DatoConfiguracion("Campos", "", " Referencia = 'ParaEntregar' AND Usuario = '' ", "");

            Instruccion = "SELECT des.Id AS Id,Folio, FolioServicio,des.CodigoArticulo AS CodigoArticulo, CONCAT(art.Descripcion,' ',des.DescripcionComplementaria) AS Descripcion" + Columna + ", Cantidad, Cantidad-Actualizados AS Entregar, Existencias FROM [Tabla]documentoVenta doc INNER JOIN [Tabla]desgloseVenta des ON doc.Folio = des.FolioDocumento AND des.Estado <> 'Eliminado' AND doc.Estado <> 'Cancelado'INNER JOIN [Tabla]articulos art ON des.CodigoArticulo = art.Codigo AND Existencias >= (des.Cantidad-des.Actualizados) AND art.Categoria = 'Producto' WHERE (doc.NombreValidacion LIKE '%3%' OR doc.NombreValidacion LIKE '%4%') AND Actualizados < Cantidad";

            if (Condicion != "" && Condicion != null)
            {
                Instruccion += " AND (" + Condicion + ")";
            }

            if (Ordenar != "" && Ordenar != null)
                Instruccion += OrdenListado(Ordenar, TipoOrdenamiento);

            // A query exception is turned into its message in Error and a null table, so callers
            // must test for null before reading rows.
            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception Ex) 
            { 
                Error = Ex.Message; 
                return null;
            }
        }
        /// <summary>
        /// Returns sale lines whose stock falls short. Pedir = Cantidad − Actualizados − Validados
        /// − Existencias − quantity still open on requisition lines not yet tied to a purchase
        /// (FolioVentaCompra empty). For example 10 − 2 − 0 − 3 − 1 = 4. A line is kept only while
        /// Existencias is below its quantity and the open requisitions plus open purchases
        /// (validation containing 9, not fully updated) for the same article stay below the line's
        /// quantity.
        /// </summary>
        public DataTable ArticulosParaPedir(out String Error, String Buscar, String Filtros, String Ordenar, String TipoOrdenamiento, String CodigoEmpresa)
        {
            Error = "";
            clsCatalogos catalogos = new clsCatalogos();

            String Condicion = "";
            catalogos.CondicionListado(out Condicion, Filtros, Buscar, "");

            String Columna = Funcion.DatoConfiguracion("Campos", "", " Referencia = 'ParaPedir' AND Usuario = '' ", "");

            // The base text ends with a space, so the condition appended below can start directly
            // with AND.
            Instruccion = "SELECT des.Id AS Id,Folio, FolioServicio,des.CodigoArticulo AS CodigoArticulo, CONCAT(art.Descripcion, ' ', des.DescripcionComplementaria) AS Descripcion" + Columna + ", des.Cantidad,  des.Cantidad - des.Actualizados - des.Validados - ISNULL(Existencias, 0) - ISNULL((SELECT SUM(Cantidad) - SUM(Validados) - SUM(Actualizados) FROM [Tabla]desgloserequisicion D INNER JOIN [Tabla]DocumentoRequisicion I ON I.Folio = D.FolioDocumento  WHERE D.CodigoArticulo = des.CodigoArticulo AND D.Estado <> 'Eliminado' AND I.Estado <> 'Cancelado' AND FolioVentaCompra = ''),0) AS Pedir, Existencias  FROM [Tabla]documentoVenta doc  INNER JOIN [Tabla]desgloseVenta des  ON(doc.NombreValidacion LIKE '%3%' OR doc.NombreValidacion LIKE '%4%') AND des.Actualizados < des.Cantidad  AND doc.Folio = des.FolioDocumento  AND des.Estado <> 'Eliminado' AND doc.Estado <> 'Cancelado'  LEFT JOIN [Tabla]articulos art  ON des.CodigoArticulo = art.Codigo AND art.Categoria = 'Producto' AND art.Estado <> 'Eliminado'  WHERE Art.Existencias < des.Cantidad AND((  ISNULL((SELECT SUM(D.Cantidad) - SUM(D.Actualizados) - SUM(Validados) FROM [Tabla]desgloserequisicion D INNER JOIN [Tabla]DocumentoRequisicion I ON I.Folio = D.FolioDocumento  WHERE D.CodigoArticulo = des.CodigoArticulo AND D.Estado <> 'Eliminado' AND I.Estado <> 'Cancelado' AND FolioVentaCompra = ''), 0)  + ISNULL((SELECT SUM(D.Cantidad) - SUM(D.Actualizados) - SUM(Validados) FROM [Tabla]desglosecompra D INNER JOIN [Tabla]DocumentoCompra I ON I.Folio = D.FolioDocumento  WHERE D.CodigoArticulo = des.CodigoArticulo AND D.Estado <> 'Eliminado' AND I.Estado <> 'Cancelado' AND NombreValidacion LIKE '%9%' AND Actualizados < Cantidad),0))  < des.Cantidad) ";

            if (Condicion != "" && Condicion != null)
            {
                Instruccion += "AND (" + Condicion + ")";
            }

            if (Ordenar != "" && Ordenar != null)
                Instruccion += OrdenListado(Ordenar, TipoOrdenamiento);
            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception Ex) 
            { 
                Error = Ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Returns purchase lines whose document validation contains 9 or 10 and that still have
        /// Validados below Cantidad. Pedidos is Cantidad minus Validados.
        /// </summary>
        public DataTable ArticulosParaRecibir(out String Error, String Buscar, String Filtros, String Ordenar, String TipoOrdenamiento,String CodigoEmpresa)
        {
            Error = "";
            clsCatalogos catalogos = new clsCatalogos();
            // In this query Folio is an alias of D.FolioDocumento and FolioServicio is a constant
            // empty string, so sorting by either is redirected to the real column.
            if(Ordenar == "Folio" || Ordenar == "FolioServicio")
            Ordenar = "FolioDocumento";
            String Condicion = "";
            catalogos.CondicionListado(out Condicion, Filtros, Buscar, "");

            String Columna = Funcion.DatoConfiguracion("Campos", "", " Referencia = 'ParaRecibir' AND Usuario = '' ", "");

            Instruccion = "  SELECT  D.Id,D.FolioDocumento AS Folio,'' AS FolioServicio, d.CodigoArticulo,CONCAT(A.Descripcion, ' ', D.DescripcionComplementaria) AS Descripcion, D.Cantidad,\tD.Cantidad - D.Validados AS Pedidos, NombreEmpresa AS Proveedor, FechaReferencia  FROM [Tabla]DesgloseCompra D INNER JOIN [Tabla]DocumentoCompra C  ON D.FolioDocumento = C.Folio INNER JOIN [Tabla]articulos A  ON A.Codigo = D.CodigoArticulo INNER JOIN [Tabla]proveedores L  ON L.Codigo = C.ReceptorFacturacion LEFT JOIN [Tabla]proveedoresdireccion R  ON R.Sucursal = C.SucursalFacturacion AND R.CodigoProveedor = L.Codigo  WHERE C.Estado <> 'Eliminado' AND D.Estado <> 'Cancelado' AND(NombreValidacion LIKE '%9%' OR NombreValidacion LIKE '%10%') AND Validados < Cantidad ";
            if (Condicion != "" && Condicion != null)
            {
                Instruccion += "AND (" + Condicion + ")";
            }


            if (Ordenar != "" && Ordenar != null)
                Instruccion += OrdenListado(Ordenar, TipoOrdenamiento);


            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception Ex) 
            { 
                Error = Ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Marks selected sale lines as delivered to NombreEmpresaReceptor. IdsDesgloses is a
        /// comma-separated list of DesgloseVenta ids that ends with a comma. Error is set to the
        /// user message before each guard, so an early return leaves that message in place.
        /// </summary>
        public void GuardarSalida(out String Error,
            String NombreEmpresaReceptor, 
            String IdsDesgloses,
            String CodigoEmpresa,
            String UsuarioCreacion)
        {
            Error = "";
            string TipoCuenta = "salida";
            DataTable dt = new DataTable();
            clsDocumentos Documento = new clsDocumentos();
            clsFolios folio = new clsFolios();
            String Folio = folio.Consecutivo("desglosesalida", "Folio", "Folio", "", "", "", "", "");
            String Fecha = Funcion.FechaActual();

            Error = "Indica a quien entregas la mercancia";
            if (NombreEmpresaReceptor == "" || NombreEmpresaReceptor == null)
                return;

            Error = "Debes marcar al menos un articulo";
            if (IdsDesgloses == "0" || IdsDesgloses == "")
                return;

             // Drops the trailing comma before normalising, so "15,16," becomes "15,16".
             IdsDesgloses = ListaIds(IdsDesgloses.Substring(0, IdsDesgloses.Length - 1));

            // Groups the chosen lines by article and computes the shortfall SUM(Cantidad) −
            // Existencias, clipped at 0. Example: two lines of one article asking 3 and 4 with
            // stock 5 give 2, which blocks the whole delivery.
            Instruccion = "SELECT CASE WHEN (SUM(des.Cantidad)-art.Existencias) > 0 THEN (SUM(des.Cantidad)-art.Existencias) ELSE 0 END AS Cantidad FROM [Tabla]desgloseVenta des INNER JOIN [Tabla]articulos art ON art.Codigo = des.CodigoArticulo WHERE des.Id IN (" + IdsDesgloses + ") GROUP BY des.CodigoArticulo, art.Existencias";
            dt = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            Error = "";
            foreach (DataRow row in dt.Rows)
            {
                // Relies on the quantity column printing with four decimals; any value other than
                // "0.0000" means at least one article lacks stock.
                if (row["Cantidad"].ToString() != "0.0000")
                    Error = "Las existencias no alcanzan a cubrir todas las entregas, verifique las casillas marcadas";
            }

            if (Error == "")
            {
                string[] arrayIds = IdsDesgloses.Split(',');
                for (int intContador = 0; intContador < arrayIds.Count(); intContador++)
                {
                    // Sets Validados to the full quantity before the line is reread, so the
                    // Validados value passed to the audit row is the updated one.
                    Funcion.RegistroModificado("UPDATE [Tabla]DesgloseVenta SET Validados  = Cantidad   WHERE Id = '" + arrayIds[intContador] + "' ", "", "");
                    // Rows[0] throws if the line is deleted or missing, which stops the loop
                    // partway with the earlier lines already updated.
                    DataTable Desglose = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]DocumentoVenta  D INNER JOIN [Tabla]DesgloseVenta C ON D.Folio = C.FolioDocumento AND C.Estado <> 'Eliminado' WHERE Id = " + arrayIds[intContador], CodigoEmpresa);
                    ValidacionesDocumento(out Error,
                        "Venta",
                        Desglose.Rows[0]["FolioDocumento"].ToString(),
                        Desglose.Rows[0]["NombreValidacion"].ToString(),
                        Desglose.Rows[0]["Estado"].ToString(),
                        Desglose.Rows[0]["NumeroArticulo"].ToString(),
                        Desglose.Rows[0]["CodigoArticulo"].ToString(),
                        NombreEmpresaReceptor,
                        Desglose.Rows[0]["Validados"].ToString(), 
                        UsuarioCreacion);

                    string[] NombreValidacion = Desglose.Rows[0]["NombreValidacion"].ToString().Split('-');
                    string Inventario = NombreValidacion[0].Replace(" ", "");
                    Documento.RevisarActualizarInventario(out Error, "Venta", Inventario, Desglose.Rows[0]["Folio"].ToString(), null, " AND Validados > 0 AND Actualizados <> Validados ", "", "");
                }
            }
        }
        /// <summary>
        /// Creates one requisition for the chosen provider and adds one line per selected sale
        /// line, linking each pair in VentaRequisicion. Ids has the form
        /// "IdDesgloseVenta-Cantidad," repeated; empty entries such as the one after a trailing
        /// comma are skipped.
        /// </summary>
        public void GuardarPedido(out String Error,
            String NombreEmpresaReceptor,
            String Ids, 
            String CodigoEmpresa,
            String UsuarioCreacion)
        {
            string TipoCuenta = "pedido";
            clsFolios folio = new clsFolios();
            clsDocumentos Documento = new clsDocumentos();
            clsProveedores Proveedores = new clsProveedores();
            clsCatalogos catalogos = new clsCatalogos();
            clsArticulos Articulos = new clsArticulos();
            DataRow DataRow = null;
            DataRow DtArticuloVenta = null;
            String Fecha = Funcion.FechaActual();
            String Folio = "";
            String Direccion = "";
            // Looks up the default Requisicion validation whose Predeterminado is 'Solicitud',
            // returned as "Id - Validacion".
            String ValidacionPredeterminada = Funcion.DatoTablas("SELECT CONCAT(Id,' - ' , Validacion) FROM [Tabla]configuracionesvalidacion WHERE Documento = 'Requisicion' AND Predeterminado = 'Solicitud'", CodigoEmpresa);

            Error = "Indica el proveedor a quien solicitas la mercancia.";
            if (NombreEmpresaReceptor == "" || NombreEmpresaReceptor == null)
                return;

            // The receptor text can carry a branch as "Proveedor.Sucursal-Rest". For
            // "Prov.2-Centro" the provider is "Prov" and the branch is "2". Without a dash after
            // the dot the branch stays empty.
            if (NombreEmpresaReceptor.Contains('.'))
            {
                string[] arrayProvDir = NombreEmpresaReceptor.Split('.');
                NombreEmpresaReceptor = arrayProvDir[0];
                if (arrayProvDir[1] != "")
                {
                    if(arrayProvDir[1].Contains("-"))
                    {
                        string[] ArrayDireccion = arrayProvDir[1].Split('-');
                        Direccion = ArrayDireccion[0];
                    }
                }
            }
            // Any exception here, including indexing a missing row, is reported as an unregistered
            // provider.
            try
            {
                DataRow = Proveedores.SeleccionarProvDir(out Error, NombreEmpresaReceptor, " AND d.Sucursal = '" + Texto(Direccion) + "'", CodigoEmpresa);
                String Codigo = DataRow["Codigo"].ToString();
            }
            catch
            {
                Error = "El proveedor que selecciono no esta registrado";
                return;
            }

            // The new requisition takes credit days, currency, exchange rate, code, branch and
            // email from the provider row, uses today's date for both dates, and returns its
            // number through Folio.
            Documento.InsertarDocumento(out Error,
                out Folio,
                "Requisicion",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                ValidacionPredeterminada,
                Fecha,
                Fecha,
                "",
                "",
                "",
                "",
                DataRow["DiasCredito"].ToString(),
                "",
                DataRow["CodigoMoneda"].ToString(),
                DataRow["TipoCambio"].ToString(),
                "",
                DataRow["Codigo"].ToString(),
                Direccion,
                "",
                "",
                "",
                "",
                "",
                DataRow["Correo"].ToString(),
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                puntos: 0);
            
            if (Error != "")
                return;

            String InventarioArticulos = Funcion.DatoConfiguracion("InventarioArticulos","", "  Usuario = '' AND Referencia='' ", "");
            String DesglosarPrecio = Funcion.DatoConfiguracion("DesglosarPrecio", "", " Referencia='Requisicion' AND Usuario = ''", "");

            string[] arrayIds = Ids.Split(',');

            for (int intContador = 0; intContador < arrayIds.Length; intContador++)
            {
                if (arrayIds[intContador] != "")
                {
                    string[] Ids_Articulos = arrayIds[intContador].Split('-');

                    DataRow DataRowDesgloseVenta = catalogos.Seleccionar(out Error, Ids_Articulos[0], "DesgloseVenta", "Id", "*", "", "");
                    DataRow DtArticulo = Articulos.Seleccionar(DataRowDesgloseVenta["CodigoArticulo"].ToString(), "", "*", "Codigo", "", "");
                    
                    // Rereads the new requisition header on each pass to pass its NombreValidacion
                    // to the line insert.
                    DataRow DataRowCotizacion = catalogos.Seleccionar(out Error, Folio, "DocumentoRequisicion", "Folio", "*", "", "");

                    string IdDesgloseRequisicion = "";
                    // The requested quantity comes from the text after the dash. Description,
                    // unit, price and tax keys are copied from the sale line, and the cost comes
                    // from the article's UltimoCostoPieza.
                    Documento.InsertarDesglose(out Error,
                        out IdDesgloseRequisicion,
                        "Requisicion",
                        "",
                        Folio,
                        0,
                        DataRowDesgloseVenta["CodigoArticulo"].ToString(),
                        Convert.ToDecimal(Ids_Articulos[1]),
                        DataRowDesgloseVenta["UnidadMedida"].ToString(),
                        Convert.ToInt32(DataRowDesgloseVenta["VentaPorCaja"].ToString()),
                        DataRowDesgloseVenta["DescripcionComplementaria"].ToString(),
                        Convert.ToDecimal(DataRowDesgloseVenta["ValorUnitario"].ToString()),
                        0,
                        "",
                        0,
                        0,
                        0,
                        0,
                        0,
                        0,
                        "",
                        0,
                        0,
                        Convert.ToDecimal(DtArticulo["UltimoCostoPieza"].ToString()),
                        "",
                        DataRowCotizacion["NombreValidacion"].ToString(),
                        InventarioArticulos,
                        "",
                        DataRow["CodigoMoneda"].ToString(),
                        DataRow["TipoCambio"].ToString(),
                        DataRowDesgloseVenta["ClaveProdServ"].ToString(),
                        DataRowDesgloseVenta["ClaveUnidad"].ToString(),
                        "false",
                        DataRowDesgloseVenta["NoIdentificacion"].ToString(),
                        "",
                        "",
                        "",
                        "",
                        "",
                        "",
                        "",
                        "",
                        "",
                        "",
                        false,
                        "",
                        "");

                    // Records which sale line produced which requisition line. OcultarPedido later
                    // marks these rows Eliminado.
                    Instruccion = "INSERT INTO [Tabla]VentaRequisicion (IdDesgloseVenta, IdDesgloseRequisicion, Estado, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion)" +
                            " VALUES " +
                            " ('" + Texto(Ids_Articulos[0]) + "','" + Texto(IdDesgloseRequisicion) + "','Activo','" + Fecha + "','" + Texto(UsuarioCreacion) + "','" + Fecha + "','" + Texto(UsuarioCreacion) + "')";
                    Funcion.RegistroModificado(Instruccion, "", "");
                }
            }
        }
        /// <summary>
        /// Removes requisition lines by id and cancels a requisition once it has no active lines
        /// left. The user must hold the RequisicionesCancelar permission for that cancel. Error
        /// always ends empty.
        /// </summary>
        public void OcultarPedido(out String Error,  String IdDesglose, String CodigoEmpresa, string UsuarioCreacion)
        {
            // Turns "5,9" into "5','9", which the query wraps as IN ('5','9').
            IdDesglose = Texto(IdDesglose).Replace(",","','");
            clsDocumentos Documento = new clsDocumentos();
            clsAutorizacion Autorizacion = new clsAutorizacion();
            Error = "No se pudo completar la accion.";

            DataTable dt = Funcion.RegistroConsultado(out Error, "SELECT D.NombreValidacion,D.CodigoMoneda, De.* FROM [Tabla]DesgloseRequisicion De INNER JOIN [Tabla]DocumentoRequisicion D ON D.Folio = De.FolioDocumento WHERE Id  IN ('" + IdDesglose + "')", CodigoEmpresa);

            for (int intContador = 0; intContador < dt.Rows.Count; intContador++)
            {
                // Deactivates the sale-to-requisition link before the line is deleted, so the sale
                // line shows up again as needing an order.
                Instruccion = "UPDATE [Tabla]VentaRequisicion SET Estado = 'Eliminado', UsuarioModificacion = '" + Texto(UsuarioCreacion) + "', FechaModificacion = '" + Funcion.FechaActual() + "' WHERE IdDesgloseRequisicion IN ('" + Texto(dt.Rows[intContador]["Id"].ToString()) + "')";
                Funcion.RegistroModificado(Instruccion, "", "");
                Documento.EliminarArticulo(out Error,
                    "Requisicion",
                    "Requisicion",
                    dt.Rows[intContador]["Id"].ToString(),
                    dt.Rows[intContador]["FolioDocumento"].ToString(),
                    false,
                    false,
                    "",
                    dt.Rows[intContador]["NombreValidacion"].ToString(),
                    dt.Rows[intContador]["CodigoMoneda"].ToString(),
                    false,
                    false,
                    "",
                    "");

                // Counts the lines still active on the same requisition after the deletion. Zero
                // triggers the cancel check.
                DataTable dtt = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]desgloseRequisicion WHERE FolioDocumento = '" + Texto(dt.Rows[intContador]["FolioDocumento"].ToString()) + "' AND Estado  <> 'Eliminado'", CodigoEmpresa);

                if (dtt.Rows.Count == 0)
                {
                    if (Autorizacion.ValidaPermiso(UsuarioCreacion, CodigoEmpresa, "RequisicionesCancelar", CodigoEmpresa) == "1")
                    Documento.Cancelar(out Error, dt.Rows[intContador]["FolioDocumento"].ToString(), "Requisicion", false, CodigoEmpresa, UsuarioCreacion);
                }
               
            }
            Error = "";
        }
        /// <summary>
        /// Books received goods. Each column of IdsDesgloses is one item: row 0 is a
        /// comma-separated list of desgloseentrada ids, row 2 the received quantity and row 3 the
        /// text "True" when the item is ticked. Error is cleared only if at least one item is
        /// processed.
        /// </summary>
        public void GuardarEntrada(out String Error,
            String NombreEmpresaReceptor,
            String [,] IdsDesgloses)
        {
            string TipoCuenta = "entrada";
            clsFolios folio = new clsFolios();
            String Folio = folio.Consecutivo("desgloseentrada", "Folio", "Id", "", "", "", "", "");
            String Fecha = Funcion.FechaActual();

            Error = "Indica el proveedor a quien solicitas la mercancia.";
            if (NombreEmpresaReceptor == "")
                return;

            Error = "No se pudo completar, o no eligio ningun articulo: Guardar Articulos";

            for (int intContador = 0; intContador < IdsDesgloses.GetLength(1); intContador++)
            {
                if (IdsDesgloses[2, intContador] != "" && IdsDesgloses[3, intContador] == "True")
                {
                    // The quantity must start with a digit; an empty or signed value is skipped.
                    if (Char.IsNumber(IdsDesgloses[2, intContador], 0))
                    {
                        String IdsEntrada = ListaIds(IdsDesgloses[0, intContador]);
                        // Copies each source entry row into a new row under the new Folio with
                        // Documento 'entrada'. Cantidad and Actualizados are both set to the
                        // received quantity, so the new rows count as already applied.
                        Instruccion = "INSERT INTO [Tabla]desgloseentrada (Folio, IdDesglose, Documento, NombreEmpresaReceptor, IdArticulo, Cantidad, UnidadMedida, NoIdentificacion, Descripcion, ValorUnitario, Descuento, Ieps, Iva, Retencion, Isr, SubImporte, Descuentos, Importe, IepsTotal, IvaTotal, RetencionTotal, IsrTotal, Total, FechaReferencia, Actualizados, Costo, Tecnico, Categoria) SELECT '" + Texto(Folio) + "', Id, '" + TipoCuenta + "', '" + Texto(NombreEmpresaReceptor) + "', IdArticulo, '" + Texto(IdsDesgloses[2, intContador]) + "', UnidadMedida, NoIdentificacion, Descripcion, ValorUnitario, Descuento, Ieps, Iva, Retencion, Isr, SubImporte, Descuentos, Importe, IepsTotal, IvaTotal, RetencionTotal, IsrTotal, Total, FechaReferencia, '" + Texto(IdsDesgloses[2, intContador]) + "', Costo, Tecnico, Categoria FROM [Tabla]desgloseentrada WHERE Id IN (" + IdsEntrada + ")";
                        Funcion.RegistroModificado(Instruccion, "", "");

                        // Adds the received quantity once to every article referenced by the
                        // listed entry rows.
                        Instruccion = "UPDATE a SET a.Existencias += '" + Texto(IdsDesgloses[2, intContador]) + "' FROM [Tabla]articulos a WHERE a.Id IN (SELECT d.IdArticulo FROM [Tabla]desgloseentrada d WHERE d.Id IN (" + IdsEntrada + "))";
                        Funcion.RegistroModificado(Instruccion, "", "");

                        // Marks the source rows fully applied so they are not received twice.
                        Instruccion = "UPDATE [Tabla]desgloseentrada SET Actualizados = Cantidad WHERE Id IN (" + IdsEntrada + ")";
                        Funcion.RegistroModificado(Instruccion, "", "");



                        Error = "";
                    }
                }
            }
        }
        //*Generar Compra
        public string GenerarDocumentoCompra(out String Error, 
            String Ids, 
            String NombreEmpresaReceptor,
            String CodigoEmpresa,
            string UsuarioCreacion)
        {
            Error = "";
            string Folio = "";
            string TipoCuenta = "";
            string Direccion = "";
            clsProveedores Proveedores = new clsProveedores();
            clsDocumentos Documento = new clsDocumentos();
            clsArticulos Articulos = new clsArticulos();
            clsCatalogos catalogos = new clsCatalogos();
            Error = "Indica el proveedor a quien solicitas la mercancia.";
            if (NombreEmpresaReceptor == "" || NombreEmpresaReceptor == null)
                return Folio;

            if (NombreEmpresaReceptor.Contains('.'))
            {
                string[] arrayProvDir = NombreEmpresaReceptor.Split('.');
                NombreEmpresaReceptor = arrayProvDir[0];
                if (arrayProvDir[1] != "")
                {
                    if (arrayProvDir[1].Contains("-"))
                    {
                        string[] ArrayDireccion = arrayProvDir[1].Split('-');
                        Direccion = ArrayDireccion[0];
                    }
                }
            }

            DataRow Proveedor;
            try
            {
                Proveedor = Proveedores.SeleccionarProvDir(out Error, NombreEmpresaReceptor, " AND d.Sucursal = '" + Texto(Direccion) + "'", CodigoEmpresa);
                String Codigo = Proveedor["Codigo"].ToString();
            }
            catch
            {
                Error = "El proveedor que selecciono no esta registrado";
                return Folio;
            }

            bool InventarioArticulos = false;
            String ConfInventarioArticulos = Funcion.DatoConfiguracion("InventarioArticulos", "", "  Usuario = '' AND Referencia='' ", "");
            // A non-empty setting must be "True" or "False", since Convert.ToBoolean throws on
            // other text.
            if (ConfInventarioArticulos != "")
                InventarioArticulos = Convert.ToBoolean(ConfInventarioArticulos);

            String PrecioPreferente = Proveedor["PrecioPreferente"].ToString();


            string[] arrayIds = Ids.Split(',');

            // Stops when the provider lookup itself reported an error.
            if (Error != "")
                return Folio;

            string[] arrayIdDesgloseCompra = Ids.Split(',');
            for (int intContadorGlobal = 0; intContadorGlobal < arrayIdDesgloseCompra.Count(); intContadorGlobal++)
            {
                string[] Ids_Cantidad = arrayIdDesgloseCompra[intContadorGlobal].Split('-');
                String IdCompra = ListaIds(Ids_Cantidad[0]);
                // The quantity is read with a dot as decimal separator, so "2.5" works in any
                // culture while "2,5" is read with the comma as a group separator.
                String CantidadValidada = Decimal.Parse(Ids_Cantidad[1], NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                // The line is read before Validados is raised, so the audit row gets the quantity
                // text rather than a total.
                DataTable Desglose = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]DocumentoCompra  D INNER JOIN [Tabla]DesgloseCompra C ON D.Folio = C.FolioDocumento AND C.Estado <> 'Eliminado' WHERE Id = " + IdCompra, CodigoEmpresa);
                Funcion.RegistroModificado("UPDATE [Tabla]DesgloseCompra SET Validados  += " + CantidadValidada + "   WHERE Id = '" + IdCompra + "' ", "", "");

                ValidacionesDocumento(out Error,
                "Compra",
                Desglose.Rows[0]["FolioDocumento"].ToString(),
                Desglose.Rows[0]["NombreValidacion"].ToString(),
                Desglose.Rows[0]["Estado"].ToString(),
                Desglose.Rows[0]["NumeroArticulo"].ToString(),
                Desglose.Rows[0]["CodigoArticulo"].ToString(),
                "",
                Ids_Cantidad[1],
                UsuarioCreacion);

                VerificarValidados(Desglose.Rows[0]["Folio"].ToString(), "Compra", CodigoEmpresa);
            }

            return Folio;
        }

        /// <summary>
        /// Decides what follows a validation. When no quantity is left to validate it saves state
        /// "8" on the document. Otherwise it asks for an inventory recheck at stage "9", always as
        /// a Compra document. Documento picks the table, so "Compra" reads DesgloseCompra. Query
        /// failures are swallowed and then nothing happens.
        /// </summary>
        public void VerificarValidados(String Folio,String Documento, String CodigoEmpresa)
        {
            clsDocumentos documentos = new clsDocumentos();
            String ErrorInterno = "";
            DataTable dt = null;
            Instruccion = "SELECT SUM(Cantidad)- SUM(Validados) AS Cantidad FROM [Tabla]Desglose" + Documento + " WHERE FolioDocumento = '" + Texto(Folio) + "' AND Estado <> 'Eliminado' ";
            try { dt = Funcion.RegistroConsultado(out ErrorInterno, Instruccion, CodigoEmpresa); }catch{}
            if (dt != null)
                if (dt.Rows[0]["Cantidad"].ToString() == "0.0000")
                    documentos.GuardarEstado(out ErrorInterno, Folio, Documento, "8", "", "", "");
                else
                    documentos.RevisarActualizarInventario(out ErrorInterno, "Compra", "9", Folio, null, " AND Validados > 0 AND Actualizados <> Validados ", "", "");
        }
        /// <summary>
        /// Writes one audit row into the Validaciones table for the given document type, for
        /// example ValidacionesVenta. Every text value passes through Texto, and a failed insert is
        /// ignored, so Error is always empty.
        /// </summary>
        public void ValidacionesDocumento(out String Error, String Documento, String FolioDocumento, String NombreValidacion, String Estado, String NoArticulo, String CodigoArticulo, String PersonaRecibe, string Cantidad, String UsuarioCreacion)
        {
            String Fecha = Funcion.FechaActual();

            Instruccion = "INSERT INTO [Tabla]Validaciones" + Documento + " (FolioDocumento,NombreValidacion,Estado,FechaCreacion,UsuarioCreacion,FechaModificacion,UsuarioModificacion,NoArticulo,CodigoArticulo,PersonaRecibe,Cantidad)" +
                                    " VALUES " +
                                    " ('" + Texto(FolioDocumento) + "','" + Texto(NombreValidacion) + "','" + Texto(Estado) + "','" + Fecha + "','" + Texto(UsuarioCreacion) + "','" + Fecha + "','" + Texto(UsuarioCreacion) + "','" + Texto(NoArticulo) + "','" + Texto(CodigoArticulo) + "','" + Texto(PersonaRecibe) + "','" + Texto(Cantidad) + "')";

            try { Funcion.RegistroModificado(Instruccion, "", ""); } catch { }
            
            Error = "";
        }
            
    }
}
