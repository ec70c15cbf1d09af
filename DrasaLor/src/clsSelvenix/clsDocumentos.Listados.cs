/*
 * Removes sales and purchase detail lines and undoes their stock effect, reads and lists documents
 * with SQL text built by concatenation, and moves documents between validation states.
 * EliminarArticulo reads the detail row first, marks it, and adjusts article stock. It then logs
 * the movement and hands off to series removal, EliminarImpuestos and GuardarTotales. Listar and
 * ListarDocumentos merge the caller's condition with filter and search conditions, read
 * per-document column lists from configuration, and run the query through Funcion. GuardarEstado
 * either relabels a document or builds a new Venta or Compra from a Cotizacion or Requisicion.
 * Most methods write their SQL into the shared member Instruccion, so each call overwrites the
 * text left by the previous one.
 */
using Ionic.Zip;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;
using ThoughtWorks.QRCode.Codec;

namespace DrasaLor.clsSelvenix
{
    public partial class clsDocumentos : System.Web.UI.Page
    {
        #region Eliminar documentos
        /// <summary>
        /// Deletes one detail line (IdDesglose) of a document, or on cancellation only stamps it.
        /// Stock is reversed when both the caller flag and the validation's AfectaInventario allow
        /// it. Compra lines also roll back purchase costs and associations, and then series, taxes
        /// and totals are refreshed. Error is reassigned by the later calls, so on return it holds
        /// the result of GuardarTotales.
        /// </summary>
        public void EliminarArticulo(out string Error, string Tabla, string Documento, string IdDesglose, string FolioDocumento,
            Boolean InventarioSeries, Boolean InventarioArticulos, string DesglosePrecio, string NombreValidacion, string Moneda,
            Boolean Cancelacion = false, Boolean Preferido = false, string CodigoEmpresa = "", string Usuario = "")
        {
            Error = "";

            // The Tabla argument is replaced by Documento, so from here on both names give the
            // same table suffix.
            Tabla = Documento;
            // Stock is adjusted by default ("1") unless a validation configuration below says
            // otherwise.
            string inventarioArticulos = "1";
            string sumarPreferido = "";
            string campoPreferido = "";
            if (NombreValidacion != "" && NombreValidacion != null)
            {
                // Invoices, credit notes, cfdi documents, Entrada, Salida, Rechazo and Devolucion
                // skip the validation lookup and keep the default "1".
                if (Documento != "CreditoCliente" && Documento != "FacturaCliente" && Documento != "FacturaProveedor" && !Documento.Contains("cfdi") && Documento != "Entrada"
                    && Documento != "Salida" && Documento != "Rechazo" && Documento != "Devolucion")
                {
                    // NombreValidacion is stored as "Id - Label". The text before the first
                    // hyphen, untrimmed, is used as the configuracionesValidacion Id.
                    string[] nombre = NombreValidacion.Split('-');
                    DataRow RowConfiguracion = ClsCatalogos.Seleccionar(out Error, nombre[0], "configuracionesValidacion", "Id", "*", "", "");
                    inventarioArticulos = RowConfiguracion["AfectaInventario"].ToString();
                }
            }

            //Obtenemos el desglose del documento.
            DataRow drDesglose = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]desglose" + Documento + " WHERE Id = " + IdDesglose, CodigoEmpresa).Rows[0];

            // drDesglose was read before this update, so it still holds the pre-deletion
            // Actualizados used for the movement log. Normal deletion sets Estado to 'Eliminado'.
            // Cancellation leaves Estado as it is and only records the modification date and user.
            if (!Cancelacion)
            {
                //Eliminamos el partida del desglose                    
                Funcion.RegistroModificado("UPDATE [Tabla]desglose" + Tabla + " SET Estado = 'Eliminado', FechaModificacion = '" + Funcion.FechaActual() + "', UsuarioModificacion = '" + Usuario + "' WHERE Id = '" + IdDesglose + "' ");
            }
            else
                Funcion.RegistroModificado("UPDATE [Tabla]desglose" + Tabla + " SET FechaModificacion = '" + Funcion.FechaActual() + "', UsuarioModificacion = '" + Usuario + "' WHERE Id = '" + IdDesglose + "' ");

            //Obtenemos la series del documento
            DataTable drSeries = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]series" + Tabla + " WHERE FolioDocumento = '" + FolioDocumento + "'" +
                " AND CodigoArticulo = '" + drDesglose["CodigoArticulo"].ToString() + "' AND Estado = 'Activo' AND NumeroArticulo = '" + drDesglose["NumeroArticulo"].ToString() + "' ", CodigoEmpresa);

            // Both conditions must hold: the caller's InventarioArticulos flag and the
            // validation-level value "1".
            if (InventarioArticulos && inventarioArticulos == "1")
            {
                // The defaults of "0" mean that a failed article lookup logs zero as the stock
                // before the change.
                string existenciasActual = "0";
                string existenciasPrefActual = "0";
                string cantidadPreferido = "0";
                DataRow drArticulo = null;
                try
                {
                    // This captures stock before the update. Any exception, such as a missing
                    // article row, falls to the catch, which resets both stock values but keeps
                    // cantidadPreferido as read.
                    drArticulo = ClsArticulos.Seleccionar(drDesglose["CodigoArticulo"].ToString(), "", "*", "Codigo", "", "");
                    existenciasActual = drArticulo["Existencias"].ToString();
                    // Preferred stock is tracked only when Preferido is set and the document is a
                    // Venta or Compra.
                    if (Preferido && (Documento == "Venta" || Documento == "Compra"))
                    {
                        existenciasPrefActual = drArticulo["ExistenciasPreferido"].ToString();
                        cantidadPreferido = drDesglose["ActualizadosPreferido"].ToString();
                    }
                }
                catch
                {
                    existenciasActual = "0";
                    existenciasPrefActual = "0";
                }

                //Actualizamos el inventario de articulos
                string inventarioDisponible = "+=";
                // Deleting a line undoes what the document did to stock. The default "+=" adds
                // back stock removed by outgoing documents. CreditoCliente, Compra, Devolucion,
                // Entrada and FacturaProveedor added stock, so their lines subtract it again.
                if (Tabla == "CreditoCliente" || Tabla == "Compra" || Tabla == "Devolucion" || Tabla == "Entrada" || Tabla == "FacturaProveedor")
                    inventarioDisponible = "-=";
                if (Preferido && (Documento == "Venta" || Documento == "Compra"))
                {
                    // These fragments extend both updates below. ExistenciasPreferido moves by the
                    // line's ActualizadosPreferido, and the detail's ActualizadosPreferido is
                    // reset to CantidadPreferido.
                    sumarPreferido = ", a.ExistenciasPreferido " + inventarioDisponible + " ActualizadosPreferido ";
                    campoPreferido = ", d.ActualizadosPreferido =  d.CantidadPreferido ";
                }

                // // NO Tocar estas consultas. Afecta directamente al inventario. 
                if (PelviVan.App.SessionAplicacion == "MVC")
                    Instruccion = "UPDATE a SET a.Existencias " + inventarioDisponible + " Actualizados " + sumarPreferido +
                        "FROM [Tabla]articulos a INNER JOIN [Tabla]desglose" + Tabla + " d ON a.Codigo = d.CodigoArticulo WHERE d.Id IN (" + IdDesglose + ")";
                else
                {
                    // The non-MVC path strips '=' to get a plain '+' or '-' and writes the change
                    // as subquery arithmetic. It uses (Cantidad - Actualizados) of the detail
                    // matched by code, article number and folio. Example: a Venta line with
                    // Cantidad 10 and Actualizados 4 gives Existencias + 6. The subquery expects
                    // exactly one matching detail row.
                    inventarioDisponible = inventarioDisponible.Replace("=", "");
                    Instruccion = "UPDATE [Tabla]articulos SET Existencias = (SELECT Existencias FROM [Tabla]articulos " +
                        "WHERE Codigo = '" + drDesglose["CodigoArticulo"].ToString() + "') " + inventarioDisponible +
                        "(SELECT(Cantidad - Actualizados) FROM [Tabla]desglose" + Documento + " WHERE CodigoArticulo = '" + drDesglose["CodigoArticulo"].ToString() + "' " +
                        "AND NumeroArticulo = '" + drDesglose["NumeroArticulo"].ToString() + "' AND FolioDocumento = '" + FolioDocumento + "') WHERE Codigo = '" +
                        drDesglose["CodigoArticulo"].ToString() + "'";
                }

                // In MVC mode the join by detail Id moves Existencias by the line's Actualizados.
                // Example: a Compra line with Actualizados 5 lowers Existencias by 5.
                Funcion.RegistroModificado(Instruccion);

                // After the stock change, a positive Actualizados is raised to Cantidad (4 of 10
                // becomes 10), while 0 or a negative value is left unchanged.
                if (PelviVan.App.SessionAplicacion == "MVC")
                    Instruccion = "UPDATE d SET d.Actualizados =  CASE WHEN  (d.Actualizados > 0) THEN d.Cantidad ELSE d.Actualizados END " + campoPreferido +
                        " FROM  [Tabla]desglose" + Tabla + " d WHERE d.Id =" + IdDesglose;
                else
                    Instruccion = "UPDATE [Tabla]desglose" + Tabla + " SET Actualizados =  CASE WHEN  (Actualizados > 0) THEN Cantidad ELSE Actualizados END " +
                        "WHERE Id =" + IdDesglose;
                // The MVC form also applies the preferred-quantity reset from campoPreferido. The
                // non-MVC form does not.
                Funcion.RegistroModificado(Instruccion);

                // The article is read again after the update to get the stock after the change for
                // the movement record.
                DataRow drArticuloActual = ClsArticulos.Seleccionar(drDesglose["CodigoArticulo"].ToString(), "", "*", "Codigo", "", "");

                // If the read fails, the empty catch leaves these at "0".
                string existenciaActual = "0";
                string existenciaPrefActual = "0";
                try
                {
                    existenciaActual = drArticuloActual["Existencias"].ToString();
                    existenciaPrefActual = drArticuloActual["ExistenciasPreferido"].ToString();
                }
                catch
                {
                }

                // The series state is empty for a normal deletion and "Cancelado" for a
                // cancellation, and it is passed into the movement record.
                string estadoSeries = "";
                if (Cancelacion)
                {
                    estadoSeries = "Cancelado";
                }

                //Guardamos los movimientos de los articulos.
                if (PelviVan.App.SessionAplicacion == "MVC")
                {
                    if (Convert.ToDouble(drDesglose["Actualizados"].ToString()) > 0)
                    {
                        // The record holds stock before the change, the quantity moved, stock
                        // after it, and the preferred counterparts, under action "Eliminar".
                        ClsArticulos.GuardarInventarioMovimientos(out Error, "", FolioDocumento,
                            "desglose" + Tabla, estadoSeries, "", Funcion.FechaActual(), "Eliminar", drDesglose["CodigoArticulo"].ToString(),
                            existenciasActual, drDesglose["Actualizados"].ToString(), existenciaActual, "Activo", Funcion.FechaActual(), Usuario,
                            Funcion.FechaActual(), Usuario, existenciasPrefActual, cantidadPreferido, existenciaPrefActual, Preferido);

                        ClsArticulos.VerificarInventarioInicial(drDesglose["CodigoArticulo"].ToString(), "");
                    }
                }
            }

            // The cost rollback for Compra runs whether or not stock was adjusted above.
            if (Documento == "Compra")
            {
                //Action Actualizar Costos                        
                string ActualizarPrecios = Funcion.DatoConfiguracion("ActualizarPrecios", "", " Referencia='' AND Usuario = ''", "");
                // Only the exact strings "true" or "True" enable cost updates; other casings skip
                // them.
                if (ActualizarPrecios == "true" || ActualizarPrecios == "True")
                {
                    //// NO Tocar esta consulta. Altera los precios de los articulos. 
                    Funcion.RegistroModificado("UPDATE C SET C.CantidadCompraPieza -= D.Cantidad, C.CostoCompraPieza = 0, C.Estado = 'Eliminado', FechaModificacion='" + Funcion.FechaActual() +
                        "', UsuarioModificacion='" + Usuario + "' FROM [Tabla]desglosecompra D" +
                        " INNER JOIN [Tabla]articuloscostos C ON C.CodigoArticulo = D.CodigoArticulo AND D.NumeroArticulo = C.NoArticulo AND D.FolioDocumento = C.FolioCompra  " +
                        "WHERE D.Id = " + IdDesglose, "", "");
                    // The statement above cuts CantidadCompraPieza by the line quantity, zeroes
                    // CostoCompraPieza and marks the cost rows of this purchase line Eliminado.
                    // Costs for the article are then recalculated.
                    ClsArticulos.CalcularCostos(out Error, "", drDesglose["CodigoArticulo"].ToString(), drDesglose["FolioDocumento"].ToString(), drDesglose["NumeroArticulo"].ToString(), "", "");
                }
                // Purchase associations for the same folio, code and article number are marked
                // Eliminado even when ActualizarPrecios is off.
                Funcion.RegistroModificado("UPDATE [Tabla]asociacionescompra SET Estado = 'Eliminado' WHERE FolioDocumento = '" + drDesglose["FolioDocumento"].ToString() + "' AND CodigoArticulo = '" + drDesglose["CodigoArticulo"].ToString() + "' AND NumeroArticulo = '" + drDesglose["NumeroArticulo"].ToString() + "'");
            }

            //Verificamos que el documento tenga series y eliminamos las series
            if (drSeries.Rows.Count > 0)
            {
                // Series are removed only when active series were found for this line's code and
                // article number in the query above.
                EliminarSeries(out Error, IdDesglose, Tabla, FolioDocumento, drDesglose["CodigoArticulo"].ToString(), drDesglose["NumeroArticulo"].ToString(), InventarioSeries, "");
            }

            //Eliminamos los impuestos de la partida añadida.
            EliminarImpuestos(out Error, Documento, IdDesglose, FolioDocumento, drDesglose["CodigoArticulo"].ToString(), drDesglose["NumeroArticulo"].ToString());

            //Actualizamos los totales del documento.
            GuardarTotales(out Error, Tabla, "Folio", FolioDocumento, Moneda);
        }

        /// <summary>
        /// Deletes the foreign-trade goods and description rows for one NoIdentificacion of a
        /// folio, then recomputes the complement's TotalUSD.
        /// </summary>
        public void EliminarDatoComercionExteriorDesglose(string FolioDocumento, string NoIdentificacion, string CodigoEmpresa)
        {
            // ValorDolares is read before the delete. An empty result skips the total
            // recalculation at the end.
            string ValorDolaresMercancia = Funcion.DatoTablas("SELECT ValorDolares FROM [Tabla]exteriormercancias WHERE FolioDocumento = '" +
                FolioDocumento + "' AND NoIdentificacion = '" + NoIdentificacion + "'", CodigoEmpresa);

            Instruccion = "DELETE FROM [Tabla]exteriormercancias WHERE FolioDocumento = '" + FolioDocumento + "' AND NoIdentificacion = '" + NoIdentificacion + "'";
            // Exceptions from either delete are swallowed. If the first delete fails, the second
            // is not attempted.
            try
            {
                var res1 = Funcion.RegistroModificado(Instruccion);
                Instruccion = "DELETE FROM [Tabla]exteriordescripciones WHERE FolioDocumento  = '" + FolioDocumento + "' AND NoIdentificacion = '" + NoIdentificacion + "'";
                var res2 = Funcion.RegistroModificado(Instruccion);
            }
            catch
            {
            }
            if (ValorDolaresMercancia != "")
            {
                // TotalUSD is recomputed from the remaining goods. Example: rows of 100 and 50
                // with the 50 removed give 100. An empty result, as when no goods remain, becomes
                // "0" so the UPDATE stays valid.
                string NuevoTotalUsd = Funcion.DatoTablas("SELECT SUM(ValorDolares) FROM [Tabla]exteriormercancias WHERE FolioDocumento='" + FolioDocumento + "'", CodigoEmpresa);
                if (NuevoTotalUsd == "") NuevoTotalUsd = "0";
                // The sum is inserted unquoted as a numeric literal.
                Instruccion = "UPDATE [Tabla]exteriorcomplemento SET TotalUSD = " + NuevoTotalUsd + " WHERE FolioDocumento='" + FolioDocumento + "'";
                Funcion.RegistroModificado(Instruccion);
            }
        }

        /// <summary>
        /// Deletes one foreign-trade description by its Id and swallows any error.
        /// </summary>
        public void EmilinarDecripciones(string Id)
        {
            try
            {
                Instruccion = "DELETE FROM [Tabla]exteriordescripciones WHERE Id = '" + Id + "'";
                Funcion.RegistroModificado(Instruccion);
            }
            catch
            {
            }
        }
        //Eliminar Impuestos de la partida que se añadio:
        public void EliminarImpuestos(out string Error, string Documento, string IdDesglose, string FolioDocumento, string CodigoArticulo, string NumeroArticulo)
        {
            // Error stays "" because failures are swallowed by the catch.
            Error = "";
            try
            {
                // Tax rows are matched by folio, article code and article number, not by detail
                // Id.
                Funcion.RegistroModificado("DELETE FROM [Tabla]impuestos" + Documento + "  WHERE FolioDocumento = '" + FolioDocumento + "' AND " +
                    "CodigoArticulo = '" + CodigoArticulo + "' AND NumeroArticulo = '" + NumeroArticulo + "' ");
            }
            catch
            {
            }
        }

        #endregion Eliminar documentos

        #region documentos
        /// <summary>
        /// Loads a single document row for FacturaCliente, CreditoCliente, CobroCfdi or Nominas
        /// into drDocumento.
        /// </summary>
        public void SeleccionarDocumento(out string Error, string Id, string Documento, out DataRow drDocumento, string CodigoEmpresa)
        {
            Error = "";
            drDocumento = null;
            // Doubling single quotes keeps a quote inside Id within the SQL string literal.
            if (Id != null) Id = Id.Replace("'", "''");
            // Invoices join cfdiemitidos on FolioFactura and credit notes on FolioCredito. Both
            // join the client, and the address is a LEFT JOIN, so a missing branch address still
            // returns the row.
            if (Documento == "FacturaCliente") Instruccion = "SELECT * FROM  [Tabla]documento" + Documento + " F " +
                    "INNER JOIN [Tabla]cfdiemitidos E ON E.FolioFactura = F.Folio INNER JOIN [Tabla]clientes C ON C.Codigo = F.ReceptorFacturacion " +
                    "LEFT JOIN [Tabla]clientesdireccion I ON I.Sucursal = F.SucursalFacturacion " +
                    " WHERE F.Folio='" + Id + "' ";
            else if (Documento == "CreditoCliente") Instruccion = "SELECT * FROM  [Tabla]documento" + Documento + " F " +
                    "INNER JOIN [Tabla]cfdiemitidos E ON E.FolioCredito = F.Folio INNER JOIN [Tabla]clientes C ON C.Codigo = F.ReceptorFacturacion " +
                    "LEFT JOIN [Tabla]clientesdireccion I ON I.Sucursal = F.SucursalFacturacion " +
                    " WHERE F.Folio='" + Id + "' ";
            else if (Documento == "CobroCfdi") Instruccion = "SELECT * FROM [Tabla]cfdiemitidoscobros WHERE FolioFactura='" + Id + "'";
            else if (Documento == "Nominas") Instruccion = "SELECT * FROM [Tabla]cfdiemitidos WHERE FolioNomina='" + Id + "'";

            try
            {
                // Rows[0] throws when nothing matches. The catch puts the exception message in
                // Error and drDocumento stays null.
                drDocumento = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
            }
            catch (System.Exception ex)
            {
                Error = ex.Message;
            }
        }

        /// <summary>
        /// Returns the listing for a document type, or null when the permission check fails or the
        /// query throws. Because of the finally block, Error ends as the SQL text on every path
        /// that reaches the query.
        /// </summary>
        public DataTable Listar(out string Error, string Condicion, int Limite, string OrdenarPor, string TipoOrden = "DESC",
            string Documento = "factura", string Campos = "", string Campos2 = "", string Tabla2 = "", string Documento2 = "",
            string Filtros = "", string Buscar = "", string Permiso = "", string Tipo = "",
            string Tabla3 = "", string FiltroExtra = "", string Paginacion = "1", string CodigoEmpresa = "", string Usuario = "")
        {
            string Configuracion = "";
            string condicionTabla = "proveedores";
            string condicionDireccion = "proveedor";
            Error = "";
            string Params = "";
            string CamposFormato;


            string ValidacionPermisos = "";
            clsAutorizacion CAutorizacion = new clsAutorizacion();
            // A permission is checked only when Permiso is given. With Permiso empty, both
            // branches below grant access ("1").
            if (Permiso != "")
            {
                ValidacionPermisos = CAutorizacion.ValidaPermiso(Usuario, CodigoEmpresa, Permiso, CodigoEmpresa);
            }
            else
            {
                if (Documento == "CobroCfdi")
                    ValidacionPermisos = "1";
                else
                    ValidacionPermisos = "1";
            }

            if (ValidacionPermisos == "1")
            {

                // This preset is overwritten later, by FormatoFecha and then by the query text.
                Error = "Error con condiciones";
                string Cond = Condicion;
                // The caller's condition is saved in Cond, and Condicion is rebuilt from Filtros
                // and Buscar.
                ClsCatalogos.CondicionListado(out Condicion, Filtros, Buscar, "");
                if (Condicion == "")
                    Condicion = Cond;
                else
                {
                    // A caller condition containing GROUP must stay last. Example: Cond
                    // "Estado='Activo' GROUP BY C.Folio" with filter "X=1" gives "(X=1) AND
                    // Estado='Activo' GROUP BY C.Folio".
                    if (Cond.Contains("GROUP"))
                        Condicion = "(" + Condicion + ")" + " AND " + Cond;
                    else
                        Condicion = Cond + " AND (" + Condicion + ")";
                }


                // Sale-side documents join clientes and clientesdireccion on CodigoCliente. The
                // rest keep proveedores on CodigoProveedor.
                if (Documento == "Venta" || Documento == "Cotizacion" || Documento == "Devolucion" || Documento == "FacturaCliente" || Documento == "CobroCfdi" || Documento == "CreditoCliente" || Documento == "Salida")
                {
                    condicionTabla = "clientes";
                    condicionDireccion = "cliente";
                }

                try
                {
                    Configuracion = "Campos";
                }
                catch
                {
                    Funcion.LlenarSession("");
                    Configuracion = "Campos";
                }

                // The column list is a global setting (Usuario = ''), keyed by Tipo when given,
                // otherwise by Documento.
                if (Tipo != "")
                    CamposFormato = Funcion.DatoConfiguracion(Configuracion, "", " Referencia = '" + Tipo + "' AND Usuario = '' ");
                else
                    CamposFormato = Funcion.DatoConfiguracion(Configuracion, "", " Referencia = '" + Documento + "' AND Usuario = '' ");
                // When the condition ends in a GROUP clause, the raw configured column text is
                // appended right after it.
                if (Condicion.Contains("GROUP"))                    
                    Condicion += CamposFormato;
                // The SELECT uses the list as rewritten by FormatoFecha, not the raw text.
                CamposFormato = FormatoFecha(out Error, CamposFormato);



                // Generic listing: Campos2 goes before Folio, then a column named after the
                // document holds its name (for example 'Venta' AS Venta), plus the equipment join
                // and Tabla2 joins. Paging comes from PaginacionListado with Limite and
                // Paginacion.
                if (Tipo == "")
                {
                    Instruccion = "SELECT " + Campos2 + "C.Folio, '" + Documento + "' AS " + Documento + CamposFormato + Campos +
                    " FROM [Tabla]documento" + Documento + " C LEFT JOIN [Tabla]" + condicionTabla + " P ON P.Codigo = C.ReceptorFacturacion " +
                     "LEFT JOIN [Tabla]" + condicionTabla + "direccion  O ON O.Codigo" + condicionDireccion + " = P.Codigo  AND C.SucursalFacturacion = O.Sucursal "
                     + " LEFT JOIN [Tabla]equipos E ON E.Codigo = C.CodigoEquipo " + Tabla2 ;
                    if (Condicion != "")
                    {
                        Instruccion += " WHERE " + Condicion + Documento2;
                    }
                    Instruccion += " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";
                    Instruccion = ClsCatalogos.PaginacionListado(Instruccion, Limite, Paginacion);
                }
                else
                {
                    // With Tipo set, the columns are fixed: FechaCreacion as yyyy-MM-dd, and
                    // Total, Abonos and Saldo as es-MX formatted strings. The MVC variant adds
                    // DISTINCT.
                    if (PelviVan.App.SessionAplicacion == "MVC")
                    {
                        Instruccion = " SELECT DISTINCT C.Folio AS Folio, '" + Documento + "' AS " + Documento + CamposFormato + ", FORMAT(C.FechaCreacion, 'yyyy-MM-dd') AS FechaCreacion, " +
                            " FORMAT(C.Total, 'N', 'es-MX') AS Total, FORMAT(C.Abonos, 'N', 'es-MX') AS Abonos, FORMAT(C.Saldo, 'N', 'es-MX')  AS Saldo " +
                             " FROM [Tabla]documento" + Documento + " C LEFT JOIN [Tabla]" + condicionTabla + " P ON P.Codigo = C.ReceptorFacturacion" +
                             " LEFT JOIN [Tabla]" + condicionTabla + "direccion  O  ON O.Codigo" + condicionDireccion + " = P.Codigo  AND C.SucursalFacturacion = O.Sucursal "
                             + Tabla2 + " ";
                        if (FiltroExtra == "SIN Facturar")
                            Instruccion = " SELECT DISTINCT C.Folio AS Folio, '" + Documento + "' AS " + Documento + CamposFormato + ", FORMAT(C.FechaCreacion, 'yyyy-MM-dd') FechaCreacion, " +
                                 " FORMAT(C.Total, 'N', 'es-MX') AS Total, FORMAT(C.Abonos, 'N', 'es-MX') AS Abonos, FORMAT(C.Saldo, 'N', 'es-MX') AS Saldo " +
                                " FROM [Tabla]documento" + Documento + " C LEFT JOIN [Tabla]" + condicionTabla + " P ON P.Codigo = C.ReceptorFacturacion" +
                                " LEFT JOIN [Tabla]" + condicionTabla + "direccion  O  ON O.Codigo" + condicionDireccion + " = P.Codigo  AND C.SucursalFacturacion = O.Sucursal "
                                + Tabla2 + " ";
                       
                    }
                    else
                    {

                        Instruccion = " SELECT C.Folio AS Folio, '" + Documento + "' AS " + Documento + CamposFormato + ", FORMAT(C.FechaCreacion, 'yyyy-MM-dd') AS FechaCreacion, " +
                              " FORMAT(C.Total, 'N', 'es-MX') AS Total, FORMAT(C.Abonos, 'N', 'es-MX') AS Abonos, FORMAT(C.Saldo, 'N', 'es-MX') AS Saldo " +
                               " FROM [Tabla]documento" + Documento + " C LEFT JOIN [Tabla]" + condicionTabla + " P ON P.Codigo = C.ReceptorFacturacion" +
                               " LEFT JOIN [Tabla]" + condicionTabla + "direccion  O  ON O.Codigo" + condicionDireccion + " = P.Codigo  AND C.SucursalFacturacion = O.Sucursal "
                                + Tabla2 + " ";
                        if (FiltroExtra == "SIN Facturar")
                            Instruccion = " SELECT C.Folio AS Folio, '" + Documento + "' AS " + Documento + CamposFormato + ", FORMAT(C.FechaCreacion, 'yyyy-MM-dd') AS FechaCreacion, " +
                                " FORMAT(C.Total, 'N', 'es-MX') AS Total, FORMAT(C.Abonos, 'N', 'es-MX') AS Abonos, FORMAT(C.Saldo, 'N', 'es-MX') AS Saldo " +
                                " FROM [Tabla]documento" + Documento + " C LEFT JOIN [Tabla]" + condicionTabla + " P ON P.Codigo = C.ReceptorFacturacion" +
                                " LEFT JOIN [Tabla]" + condicionTabla + "direccion  O  ON O.Codigo" + condicionDireccion + " = P.Codigo  AND C.SucursalFacturacion = O.Sucursal "
                                + Tabla2 + " ";
                    }

                    if (Condicion != "")
                    {
                        Instruccion += " WHERE " + Condicion + Documento2;
                    }

                    // Unlike the generic branch, ORDER BY is added only when OrdenarPor is
                    // non-empty.
                    if (OrdenarPor != "" && OrdenarPor != null)
                        Instruccion += " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";


                    // Limite applies only to DISTINCT queries (the MVC variant). Example: Limite
                    // 50 gives "SELECT DISTINCT TOP 50". The non-MVC Tipo listing is returned
                    // unlimited.
                    if (Limite > 0)
                    {
                        if (Instruccion.Contains("DISTINCT"))
                            Instruccion = Instruccion.Replace("SELECT DISTINCT", "SELECT DISTINCT TOP " + Limite);
                    }
                }

                Error = Instruccion;
                try
                {
                    Error = Instruccion;
                    // Funcion's own error text goes into Params. It is combined with the query in
                    // the catch, then replaced by the finally block.
                    return Funcion.RegistroConsultado(out Params, Instruccion, CodigoEmpresa);
                }
                catch (System.Exception)
                {
                    Error = Params + Instruccion;
                    return null;
                }
                finally
                {
                    Error = Instruccion;
                }
            }

            // Reached only when the permission check did not return "1". Error is still "" here.
            return null;
        }

        /// <summary>
        /// Returns fixed text and sets Error to a fixed message.
        /// </summary>
        public string ListarErrores(out string Error)
        {
            Error = "El error con out";
            return "Error de funcion ";
        }


        /// <summary>
        /// Runs SELECT Campos FROM the table named by Documento, with an optional WHERE. Failures
        /// are rethrown as a new exception carrying the same message.
        /// </summary>
        public DataTable ListarValidacion(string Condicion, int Limite, string Documento, string Campos, string CodigoEmpresa)
        {
            string Error = "";
            Instruccion = "SELECT " + Campos + " FROM [Tabla]" + Documento;
            if (Condicion != "") Instruccion += " WHERE " + Condicion;

            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
            finally
            {

            }
        }


        //Listado normal de documentos (utilizado especificamente en el modulo de clientes, para validar si tiene documentos en otros procesos)
        public DataTable ListarDocumentos(string Condicion, int Limite, string OrdenarPor, string Documento, string Campos = "*", string Filtros = "", string Buscar = "",
            string TipoOrdenamiento = "ASC", string CodigoEmpresa = "")
        {
            // The caller's condition comes first and the filter and search condition is ANDed in
            // parentheses after it. There is no GROUP handling here.
            string Error = "";
            string condicion = Condicion;

            ClsCatalogos.CondicionListado(out Condicion, Filtros, Buscar, "");
            if (Condicion == "")
                Condicion = condicion;
            else
                Condicion = condicion + " AND (" + Condicion + ")";

            // Columns come from configuration keyed "LP-" plus the document, for example
            // "LP-Venta".
            string FormatoFecha = Funcion.DatoConfiguracion("Campos", "", " Referencia = 'LP-" + Documento + "' AND Usuario = '' ");

            // this. is required because the local string FormatoFecha hides the method of the same
            // name.
            FormatoFecha = this.FormatoFecha(out Error, FormatoFecha);

            // Queries are built only for Venta and Cotizacion (client joins) and for Compra and
            // Requisicion (supplier joins). Campos defaults to "*".
            if (Documento == "Venta" || Documento == "Cotizacion")
                Instruccion = "SELECT " + Campos + FormatoFecha + ", D.NombreValidacion,FORMAT(D.Total,'F2','es-MX') AS Total, D.Estado FROM [Tabla]documento" + Documento + " D INNER JOIN [Tabla]clientes C ON C.Codigo =  D.ReceptorFacturacion " +
                                "LEFT JOIN [Tabla]clientesdireccion I ON I.CodigoCliente = C.Codigo  AND D.SucursalFacturacion = I.Sucursal " +
                                "LEFT JOIN [Tabla]equipos E ON E.Codigo = D.CodigoEquipo ";
            else if (Documento == "Compra" || Documento == "Requisicion")
                Instruccion = "SELECT " + Campos + FormatoFecha + ", D.NombreValidacion,FORMAT(D.Total,'F2','es-MX') AS Total, D.Estado FROM [Tabla]documento" + Documento + " D INNER JOIN [Tabla]Proveedores C ON C.Codigo =  D.ReceptorFacturacion " +
                                "LEFT JOIN [Tabla]Proveedoresdireccion I ON I.CodigoProveedor = C.Codigo  AND D.SucursalFacturacion = I.Sucursal " +
                                "LEFT JOIN [Tabla]equipos E ON E.Codigo = D.CodigoEquipo ";

            if (Condicion != "")
                Instruccion += " WHERE " + Condicion;

            if (Limite > 0)
            {
                // Every "SELECT" in the text gets TOP. Example: Limite 20 gives "SELECT TOP 20 *,
                // ...".
                Instruccion = Instruccion.Replace("SELECT", "SELECT TOP " + Limite);
            }

            if (OrdenarPor != "" && OrdenarPor != null)
                Instruccion += " ORDER BY " + OrdenarPor + " " + TipoOrdenamiento;
            
            try
            {
                // Any exception is turned into a null return.
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch
            {
                return null;
            }
            finally
            {
            }
        }
        #endregion documentos
        public void ComprobarDatosDocumentos(out string Error)
        {
            Error = "";
            try
            {
            }
            catch (System.Exception err)
            {
                Error = err.Message;
            }
        }

        //Guardar estado de los documentos
        public void GuardarEstado(out string Error, string Folio, string Documento, string EstadoFinal, string Usuario = "", string CodigoEmpresa = "", string UsuarioCreacion = "")
        {
            // Moves document Folio to the validation whose Id is EstadoFinal. If that validation
            // belongs to the same document type, the document is relabelled in place. Cotizacion
            // to Venta and Requisicion to Compra create a new document instead. Other cross-type
            // combinations only set Estado.
            Error = "";
            string Campos;
            string FormatoFechaDefault = Funcion.DatoConfiguracion("formatoFecha", "", "");
            // RowDocumento supplies the current state. RowValidacion is the target state's
            // configuration row.
            DataRow RowDocumento = ClsCatalogos.Seleccionar(out Error, Folio, "documento" + Documento, "Folio", "*", "", "");

            DataRow RowValidacion = ClsCatalogos.Seleccionar(out Error, EstadoFinal, "configuracionesvalidacion", "Id", "*");

            // Both settings are global, read with an empty user and reference.
            string InventarioArticulos = Funcion.DatoConfiguracion("InventarioArticulos", "", " Usuario = '' AND Referencia='' ");
            string RestriccionCobranza = Funcion.DatoConfiguracion("RestriccionCobranza", "", " Usuario = '' AND Referencia='' ");

            // The current state is stored as "Id - Label", and the Id is extracted with spaces
            // removed. Example: "4 - Cobranza" gives "4" for comparison with EstadoFinal.
            string[] nombre = RowDocumento["NombreValidacion"].ToString().Split('-');
            string nombreValidacion = nombre[0].Replace(" ", "");

            // Moving into a Venta Cobranza state runs a credit check first. Any Error returns
            // before anything is written.
            if (RowValidacion["Documento"].ToString() == "Venta" && RowValidacion["Predeterminado"].ToString() == "Cobranza")
            {
                RevisarCredito(out Error, "", "", Documento, Folio, 0, CodigoEmpresa, UsuarioCreacion);
                if (Error != "")
                    return;
            }


            // A missing InventarioArticulos setting counts as enabled.
            if (InventarioArticulos == "")
                InventarioArticulos = "True";

            // If the target equals the current state, nothing is changed.
            if (EstadoFinal != nombreValidacion)
            {
                if (Documento == RowValidacion["Documento"].ToString())
                {
                    //Validar restricciones en cotizaciones
                    if (RestriccionCobranza == "True" && Documento != "cotizacion" && RowValidacion["Predeterminado"].ToString() == "Cobranza")
                        if (RestringirCobranza(Folio, CodigoEmpresa))
                        {
                            // When cobranza restrictions are on and RestringirCobranza reports
                            // pending parts, the move is refused.
                            Error = "Debes entregar las piezas para poder pasar a cobranza este servicio.";
                            return;
                        }


                    // Entering a Cobranza state on a Venta or Compra also stamps FechaEntregado.
                    string campos = "";
                    if (Documento == "Venta" && RowValidacion["Predeterminado"].ToString() == "Cobranza")
                        campos = ", FechaEntregado = '" + Funcion.FechaActual() + "'";
                    else if (Documento == "Compra" && RowValidacion["Predeterminado"].ToString() == "Cobranza")
                        campos = ", FechaEntregado = '" + Funcion.FechaActual() + "'";

                    // The label is written as "EstadoFinal - Validacion", which is the format
                    // parsed above.
                    Instruccion = "UPDATE [Tabla]Documento" + Documento + " SET NombreValidacion = '" + EstadoFinal + " - " + RowValidacion["Validacion"].ToString() + "',UsuarioModificacion = '" + Usuario +
                        "', FechaModificacion = '" + Funcion.FechaActual() + "' " + campos + " WHERE Folio = '" + Folio + "' ";
                    Funcion.RegistroModificado(Instruccion);


                    // Stock is revised only when the validation has AfectaInventario "1" and the
                    // global setting is "true" or "True".
                    if (RowValidacion["AfectaInventario"].ToString() == "1")
                    {
                        if (InventarioArticulos == "true" || InventarioArticulos == "True")
                        {
                            RevisarActualizarInventario(out Error, Documento, EstadoFinal, Folio, RowValidacion);
                        }
                    }
                }
                else
                {
                    // A Venta cannot move to a Cotizacion state, and a Compra cannot move to a
                    // Requisicion state.
                    if (Documento == "Venta" && RowValidacion["Documento"].ToString() == "Cotizacion")
                    {
                        Error = "Verifique los estatus finales";
                        return;
                    }
                    if (Documento == "Compra" && RowValidacion["Documento"].ToString() == "Requisicion")
                    {
                        Error = "Verifique los estatus finales";
                        return;
                    }

                    // Conversion path: a Cotizacion going to a Venta state, or a Requisicion going
                    // to a Compra state, produces a new document.
                    if ((RowValidacion["Documento"].ToString() == "Venta" && Documento == "Cotizacion") ||
                        (RowValidacion["Documento"].ToString() == "Compra" && Documento == "Requisicion"))
                    {
                        if (RestriccionCobranza == "True" && Documento == "Cotizacion" && RowValidacion["Predeterminado"].ToString() == "Cobranza")
                        {
                            Error = "Este documento no puede ser convertido a cobranza, es necesario entregar las piezas en servicio.";
                            return;
                        }


                        clsFolios CD = new clsFolios();
                        string folio;


                        Error = "Error al crear folio.";
                        if (RowValidacion["Documento"].ToString() == "Venta")
                        {

                            // The Venta folio depends on SerieVenta. With ActivarSerieVenta
                            // "True", the consecutive is drawn from folios containing the series.
                            // If the series is set but inactive, it is drawn from folios without
                            // it. With no series, it is drawn from all folios.
                            string serieVenta = Funcion.DatoConfiguracion("SerieVenta");
                            string ActivarSerieVenta = Funcion.DatoConfiguracion("ActivarSerieVenta");

                            if (ActivarSerieVenta == "True" && serieVenta != "")
                                folio = CD.Consecutivo("documentoVenta", "Folio", "FechaCreacion", "", "",
                                    "Folio" + " " + " LIKE '%" + serieVenta + "%' AND Folio NOT LIKE '%x_x%'", "", "");
                            else if (serieVenta != "")
                                folio = CD.Consecutivo("documentoVenta", "Folio", "FechaCreacion", "", "",
                                    "Folio" + " NOT LIKE '%" + serieVenta + "%'", "", "");
                            else
                                folio = CD.Consecutivo("documentoVenta", "Folio", "FechaCreacion", "", "", "", "", "");
                        }
                        else
                            folio = CD.Consecutivo("documentoCompra", "Folio", "FechaCreacion", "", "", "", "", "");

                        // Error is cleared once the folio is obtained, before InsertarDatos
                        // reports through it.
                        Error = "";


                        Campos = "FechaEntregado";
                        // The new document is created under the new folio with the combined label,
                        // with the source Folio passed in.
                        InsertarDatos(out Error, RowValidacion["Documento"].ToString(), Documento, folio, EstadoFinal,
                            Usuario, EstadoFinal + " - " + RowValidacion["Validacion"].ToString(), Folio, Folio, CodigoEmpresa);
                        // Modifica el estatus inicial "cotizacion".
                        if (RowValidacion["Documento"].ToString() == "Venta" || RowValidacion["Documento"].ToString() == "Compra")
                        {

                            // The source document is linked to the new one through
                            // FolioVentaCompra.
                            Instruccion = " UPDATE [Tabla]documento" + Documento + " SET "
                                + "  FolioVentaCompra='" + folio + "',  UsuarioModificacion='" + Usuario + "'," +
                                "  FechaModificacion='" + Funcion.FechaActual() + "'  WHERE Folio='" + Folio + "' ";
                            Funcion.RegistroModificado(Instruccion);
                        }

                        if (RowValidacion["AfectaInventario"].ToString() == "1")
                        {
                            if (InventarioArticulos == "true" || InventarioArticulos == "True")
                            {
                                // Stock is revised against the new document and its folio, not the
                                // source.
                                RevisarActualizarInventario(out Error, RowValidacion["Documento"].ToString(), EstadoFinal, folio, RowValidacion);
                            }
                        }
                    }
                    else
                    {
                        // Other cross-type moves write EstadoFinal to the Estado column and leave
                        // NombreValidacion untouched.
                        Instruccion = "UPDATE [Tabla]documento" + Documento + " SET Estado='" + EstadoFinal + "'WHERE Folio='" + Folio + "' ";
                        Funcion.RegistroModificado(Instruccion);
                    }


                }
            }
        }
    }
}
