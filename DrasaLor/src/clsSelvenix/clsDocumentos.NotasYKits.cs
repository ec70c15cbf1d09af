/*
 * Builds SQL text for sales and purchase documents and item kits, and runs it through the shared
 * Funcion data-access object. Listing methods join a document table with its customer or supplier
 * tables and format dates and amounts in the query itself. Folio-related methods change a
 * document's folio in every table that refers to it, or rebuild its lines, taxes and totals
 * through CalcularImportes and GuardarTotales. Each method composes its statement in the shared
 * Instruccion field just before running it. Values placed inside quotes pass through Literal
 * first, while table-name parts such as Documento are concatenated as given.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using System.Web.SessionState;
using System.Net.Mail;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;
using SW.Tools;
using Ionic.Zip;

namespace DrasaLor.clsSelvenix
{
    public partial class clsDocumentos : System.Web.UI.Page
    {
        /// <summary>
        /// Every query and update in these methods goes through this object, either as DatoTablas
        /// for a single value, RegistroConsultado for a DataTable, or RegistroModificado for
        /// statements that change data.
        /// </summary>
        clsAccesoDatos Funcion = new clsAccesoDatos();
        /// <summary>
        /// Inside DesglosarVenta and CambiarFolio, a parameter named Folio hides this field, so
        /// Folio there means the string argument.
        /// </summary>
        clsFolios Folio = new clsFolios();
        clsArticulos ClsArticulos = new clsArticulos();
        clsCatalogos ClsCatalogos = new clsCatalogos();

        clsprueba c = new clsprueba();


        /// <summary>
        /// Turns a comma-separated field list into a select-list fragment that starts with a comma.
        /// Fields whose name contains "Fecha" become dates, and amount fields become two-decimal
        /// text with an alias. For example, "C.Fecha,Total,Nombre" becomes ", FORMAT(C.Fecha,
        /// 'yyyy-MM-dd')  AS Fecha, FORMAT(Total,'F2','es-MX')  AS Total,Nombre".
        /// </summary>
        public string FormatoFecha(out String Error, String Campos)
        {
            String Formato = "";
            Error = "";
            String aux = "";

            if (Campos != "")
            {
                String[] Lista = Campos.Split(',');

                for (Int32 i = 0; i < Lista.Length; i++)
                {
                    // Date names are tested first, so a field whose name contains both "Fecha" and
                    // an amount word is formatted as a date.
                    if (Lista[i].Contains("Fecha"))
                    {
                        if (PelviVan.App.SessionAplicacion == "MVC")
                            aux = " FORMAT(" + Lista[i] + ", 'yyyy-MM-dd') ";
                        else
                            aux = " FORMAT(" + Lista[i] + ", 'yyyy-MM-dd') ";

                        // The alias is the text after the first dot, so the formatted column keeps
                        // its plain name in the result set rather than an expression name.
                        if (Lista[i].Contains('.'))
                        {
                            String[] Campo = Lista[i].Split('.');
                            aux += " AS " + Campo[1] + ",";
                        }
                        else if (aux != "" && aux != null)
                            aux += " AS " + Lista[i] + ",";
                    }
                    else if (Lista[i].Contains("Total") || Lista[i].Contains("Abono") || Lista[i].Contains("Saldo") || Lista[i].Contains("Costo")
                        || Lista[i].Contains("Precio") || Lista[i].Contains("Existencias") || Lista[i].Contains("InventarioInicial") )
                    {
                        // SQL Server FORMAT with 'F2' and 'es-MX' returns text with two decimals
                        // in Mexican Spanish number style, so these columns come back as strings
                        // rather than numbers.
                        if (PelviVan.App.SessionAplicacion == "MVC")
                            aux = "FORMAT(" + Lista[i] + ",'F2','es-MX') ";
                        else
                            aux = " FORMAT(" + Lista[i] + ",'F2','es-MX') ";

                        if (Lista[i].Contains('.'))
                        {
                            String[] Campo = Lista[i].Split('.');
                            aux += " AS " + Campo[1] + ",";
                        }
                        else if (aux != "" && aux != null)
                            aux += " AS " + Lista[i] + ",";
                    }
                    else if (Lista[i] != null && Lista[i] != " " && Lista[i] != "")
                        aux = Lista[i] + ",";

                    if (aux != null && aux != " " && aux != "")
                        Formato += aux;
                }

               
                // This drops the final comma and adds the leading one. When nothing was collected,
                // Substring(0, -1) throws and the catch leaves Formato empty.
                try
                {
                    Formato = "," + Formato.Substring(0, Formato.Length - 1);
                }
                catch
                {
                }
            }

            
            return Formato;
        }

        /// <summary>
        /// Lists documents from documento+Documento joined to their receiver and the receiver's
        /// branch address. For "Venta" the joins use clientes and clientesdireccion on
        /// Codigocliente; for anything else they use proveedores and proveedoresdireccion.
        /// </summary>
        public DataTable ListarFacturarNotas(string Condicion, Int32 Limite, String OrdenarPor, String TipoOrden = "DESC", String Documento = "factura", String Campos = "", String Buscar = "", String Filtros = "", String CodigoEmpresa = "")
        {
            String Error = "";
            String Campo = "";
            String Proveedor = "proveedores";
            String Receptores = "proveedor";

            if (Documento == "Venta")
            {
                Proveedor = "clientes";
                Receptores = "cliente";
            }

            // Extra columns come from the configuration entry with Referencia 'FacturarVenta' and
            // an empty Usuario. They follow the caller's Campos, so Campos must end in a way that
            // lets this text be appended.
            Campo = Funcion.DatoConfiguracion("Campos", "", " Referencia = 'FacturarVenta' AND Usuario = '' ", "");

            String CondicionAux = Condicion;
            // CondicionListado replaces Condicion with a filter built from Filtros and Buscar. The
            // caller's condition is saved first and then joined with AND to any filter produced.
            ClsCatalogos.CondicionListado(out Condicion, Filtros, Buscar, "");

            if (Condicion == "")
                Condicion = CondicionAux;
            else
                Condicion = CondicionAux + " AND (" + Condicion + ")";

            // Total, Abonos and Saldo are always added as two-decimal es-MX text, in addition to
            // any columns from Campos and the configuration.
            Instruccion = "SELECT " + Campos + Campo + ", FORMAT(C.Total, 'F2', 'es-MX') AS Total,FORMAT(C.Abonos, 'F2', 'es-MX') AS Abonos, FORMAT(C.Saldo, 'F2', 'es-MX') AS Saldo  FROM [Tabla]documento" + Documento + " C " +
                "INNER JOIN [Tabla]" + Proveedor + " P ON P.Codigo = C.ReceptorFacturacion " +
                "LEFT JOIN [Tabla]" + Proveedor + "direccion  O ON O.Codigo" + Receptores + " = P.Codigo AND O.Sucursal = C.SucursalFacturacion  ";

            if (Condicion != "")
            {
                Instruccion += " WHERE " + Condicion;
            }

            if (OrdenarPor != null && OrdenarPor != "")
                Instruccion += " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";

            if (Limite > 0)
            {
                // TOP is inserted by rewriting the SELECT keyword. For example, Limite 50 gives
                // "SELECT TOP 50 ...". A value of 0 or less returns all rows.
                Instruccion = Instruccion.Replace("SELECT", "SELECT TOP " + Limite);
            }

            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception Ex)
            {
                // Only the message is kept, so callers get a plain Exception without the original
                // type or stack.
                throw new Exception(Ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit between quotes in SQL text. For example,
        /// O'Brien becomes O''Brien. A null input stays null, which adds nothing when concatenated.
        /// </summary>
        private static String Literal(String Valor)
        {
            return Valor == null ? null : Valor.Replace("'", "''");
        }

        /// <summary>
        /// Switches a sale's line prices between the "Aumentar" and "Desglosar" modes. The current
        /// mode is read from documentoventa.DesglosarPrecio. Lines and totals are recalculated only
        /// when the mode changes, and then the new mode is stored.
        /// </summary>
        public void DesglosarVenta(String Folio, String Accion, String DesglosarDescuento = "", String CodigoEmpresa = "")
        {
            String Error = "";
            String FolioSql = Literal(Folio);
            String AccionSql = Literal(Accion);
            String Desglose = Funcion.DatoTablas("SELECT DesglosarPrecio FROM [Tabla]documentoventa WHERE Folio='" + FolioSql + "'", CodigoEmpresa);

            String DescuentoEn = Funcion.DatoTablas("SELECT TipoDescuento FROM [Tabla]documentoventa WHERE Folio='" + FolioSql + "'", CodigoEmpresa);

            // Blank or single-space means no mode has been stored yet, so whatever Accion is given
            // is applied and recorded.
            if (Desglose == "" || Desglose == " ")
            {
                // Only the exact text "true" selects the discount-aware calculation.
                if (DesglosarDescuento == "true")
                    CalcularImportesDescuento(out Error, "desgloseventa", "FolioDocumento", Folio, Accion, "venta", "", "", DescuentoEn, "");
                else
                    CalcularImportes(out Error, "desgloseventa", "FolioDocumento", Folio, Accion, "venta", "", "", DescuentoEn, "");

                // Totals are saved after the line amounts are recalculated, because they are built
                // from those lines. The mode is written last.
                GuardarTotales(out Error, "venta", "Folio", Folio, "");
                Funcion.RegistroModificado("UPDATE [Tabla]documentoventa SET DesglosarPrecio='" + AccionSql + "' WHERE Folio='" + FolioSql + "'", "", "");
            }
            else if (Desglose == "Aumentar")
            {
                // The stored mode already matches the request, so nothing is recalculated.
                if (Accion == "Aumentar")
                {
                }
                else if (Accion == "Desglosar")
                {
                    // Line taxes are zeroed before recalculating. On this switch, the calculation
                    // without discount passes "Porcentaje" instead of the stored TipoDescuento.
                    Funcion.RegistroModificado("UPDATE [Tabla]desgloseventa SET ImpuestosTrasladados=0, ImpuestosRetenidos=0 WHERE FolioDocumento='" + FolioSql + "'", "", "");
                    if (DesglosarDescuento == "true")
                        CalcularImportesDescuento(out Error, "desgloseventa", "FolioDocumento", Folio, Accion, "venta", "", "", DescuentoEn, "");
                    else
                        CalcularImportes(out Error, "desgloseventa", "FolioDocumento", Folio, Accion, "venta", "", "", "Porcentaje", "");

                    GuardarTotales(out Error, "venta", "Folio", Folio, "");
                    Funcion.RegistroModificado("UPDATE [Tabla]documentoventa SET DesglosarPrecio='" + AccionSql + "' WHERE Folio='" + FolioSql + "'", "", "");
                }
            }
            else if (Desglose == "Desglosar")
            {
                if (Accion == "Aumentar")
                {
                    if (DesglosarDescuento == "true")
                        CalcularImportesDescuento(out Error, "desgloseventa", "FolioDocumento", Folio, Accion, "venta", "", "", DescuentoEn, "");
                    else
                        CalcularImportes(out Error, "desgloseventa", "FolioDocumento", Folio, Accion, "venta", "", "", "Porcentaje", "");

                    GuardarTotales(out Error, "venta", "Folio", Folio, "");
                    Funcion.RegistroModificado("UPDATE [Tabla]documentoventa SET DesglosarPrecio='" + AccionSql + "' WHERE Folio='" + FolioSql + "'", "", "");
                }
                else if (Accion == "Desglosar")
                {

                }
            }
        }

        /// <summary>
        /// Returns "Facturado" when an invoice folio is found, and otherwise returns whatever
        /// DatoTablas gave back. For "Venta" it reads the sale's own FolioFactura. For
        /// "FacturaCliente" it looks for any sale already linked to that invoice folio. Exceptions
        /// are swallowed, leaving Estado unchanged.
        /// </summary>
        public string VerificarFacturados(String Documento, String Folio, String CodigoEmpresa)
        {
            String Estado = "";
            try
            {
               
                if (Documento == "Venta")
                    Instruccion = "SELECT FolioFactura FROM [Tabla]documento" + Documento + " WHERE Folio='" + Literal(Folio) + "'";

                else if (Documento == "FacturaCliente")
                    Instruccion = "SELECT FolioFactura FROM [Tabla]documentoventa WHERE FolioFactura='" + Literal(Folio) + "'";

                Estado = Funcion.DatoTablas(Instruccion, CodigoEmpresa);

                if (Estado != "")
                    Estado = "Facturado";

            }
            catch (Exception)
            {

            }

            return Estado;
        }

        /// <summary>
        /// Gives a document the folio SerieAsignado+FolioAsignado and moves every reference to the
        /// old folio onto it. The out values start as the current ones, so when the call is refused
        /// the caller gets back its own unchanged serie and folio.
        /// </summary>
        public void CambiarFolio(out String Error, out String SerieNueva, out String FolioNuevo, out String FolioCompletoNuevo, string FolioActual, string SerieAsignado, string FolioAsignado, string Documento, String SerieActual, String Folio, String CodigoEmpresa)
        {
            Error = ""; SerieNueva = SerieActual; FolioNuevo = Folio; FolioCompletoNuevo = FolioActual; ;
            // Spaces are removed from the serie before it is joined to the folio. For example, "A
            // " and "120" become "A120".
            SerieAsignado = SerieAsignado.Replace(" ", "");
            DataTable Tabla;
            String FolioAsignadoSql = Literal(SerieAsignado + FolioAsignado);
            String FolioActualSql = Literal(FolioActual);
            Tabla = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]Documento" + Documento + " WHERE Folio = '" + FolioAsignadoSql + "' ", CodigoEmpresa);
            // When the new folio already exists, nothing is updated and only Error is set.
            if (Tabla.Rows.Count > 0)
                Error = "Ya existe un documento con ese Folio";
            else
            {
                SerieNueva = SerieAsignado; FolioNuevo = FolioAsignado; FolioCompletoNuevo = SerieAsignado + FolioAsignado; ;
                // Each table is updated by its own call in the order shown. Names that include
                // Documento follow the document type, for example DesgloseVenta. CfdiEmitidos,
                // Cobros, DocumentoVenta.FolioFactura, the Exterior tables and
                // ImpuestosLocalesEmitidos are fixed names.
                Instruccion = "UPDATE [Tabla]Documento" + Documento + " SET Folio = '" + FolioAsignadoSql + "', FolioFactura = '" + FolioAsignadoSql + "' WHERE Folio = '" + FolioActualSql + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]Desglose" + Documento + " SET FolioDocumento = '" + FolioAsignadoSql + "' WHERE FolioDocumento = '" + FolioActualSql + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]Impuestos" + Documento + " SET FolioDocumento = '" + FolioAsignadoSql + "' WHERE FolioDocumento = '" + FolioActualSql + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]Series" + Documento + " SET FolioDocumento = '" + FolioAsignadoSql + "' WHERE FolioDocumento = '" + FolioActualSql + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]CfdiEmitidos SET FolioFactura = '" + FolioAsignadoSql + "' WHERE FolioFactura = '" + FolioActualSql + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]Cobros SET FolioFactura = '" + FolioAsignadoSql + "' WHERE FolioFactura = '" + FolioActualSql + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]DocumentoVenta SET FolioFactura = '" + FolioAsignadoSql + "' WHERE FolioFactura = '" + FolioActualSql + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]ExteriorComplemento SET FolioDocumento = '" + FolioAsignadoSql + "' WHERE FolioDocumento = '" + FolioActualSql + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]ExteriorDescripciones SET FolioDocumento = '" + FolioAsignadoSql + "' WHERE FolioDocumento = '" + FolioActualSql + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]ExteriorMercancias SET FolioDocumento = '" + FolioAsignadoSql + "' WHERE FolioDocumento = '" + FolioActualSql + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]ImpuestosLocalesEmitidos SET FolioDocumento = '" + FolioAsignadoSql + "' WHERE FolioDocumento = '" + FolioActualSql + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]Maquinaria" + Documento + " SET FolioDocumento = '" + FolioAsignadoSql + "' WHERE FolioDocumento = '" + FolioActualSql + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]Validaciones" + Documento + " SET FolioDocumento = '" + FolioAsignadoSql + "' WHERE FolioDocumento = '" + FolioActualSql + "'";
                Funcion.RegistroModificado(Instruccion, "", "");
            }
        }

        /// <summary>
        /// Rebuilds a document's line amounts and totals. Clearing DesglosarPrecio first returns
        /// the document to the unset state that DesglosarVenta treats as "apply the requested
        /// mode".
        /// </summary>
        public void RecalcularDesglose(String FolioDocumento, String Documento, String CodigoEmpresa)
        {
            String Error = "";

            Funcion.RegistroModificado("UPDATE [Tabla]Documento" + Documento + " SET DesglosarPrecio='' WHERE Folio = '" + Literal(FolioDocumento) + "'", "", "");

            String FolioDocumentoSql = Literal(FolioDocumento);

            // The header and the non-deleted lines are read before the UPDATE below. The loop
            // therefore takes each line's NumeroArticulo, CodigoArticulo and TipoDescuento from
            // this snapshot.
            DataTable Datos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]Documento" + Documento + " WHERE Folio = '" + FolioDocumentoSql + "'", CodigoEmpresa);

            DataTable TablaPartidas = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]Desglose" + Documento + " WHERE FolioDocumento = '" + FolioDocumentoSql + "' AND Estado <> 'Eliminado'", CodigoEmpresa);

            // Scales ValorUnitario by the factor shown and zeroes both tax columns on every line
            // of the folio before the lines are recalculated one at a time.
            Instruccion = "UPDATE [Tabla]Desglose" + Documento + " SET ValorUnitario = ValorUnitario*1.16, ImpuestosTrasladados=0,ImpuestosRetenidos=0 WHERE FolioDocumento = '" + FolioDocumentoSql + "'";
            Funcion.RegistroModificado(Instruccion, "", "");

            for (int i = 0; i < TablaPartidas.Rows.Count; i++)
            {
                CalcularImportes(out Error, "desglose" + Documento, "FolioDocumento", FolioDocumento, "", Documento, TablaPartidas.Rows[i]["NumeroArticulo"].ToString(), TablaPartidas.Rows[i]["CodigoArticulo"].ToString(), TablaPartidas.Rows[i]["TipoDescuento"].ToString(), "");
                // Totals are saved after each line, using the currency of the header's first row.
                // A document with lines but no header row makes Rows[0] throw.
                GuardarTotales(out Error, "" + Documento + "", "Folio", FolioDocumento, Datos.Rows[0]["CodigoMoneda"].ToString());
            }
            // The rows deleted are always in impuestosventa, whatever Documento is.
            Instruccion = "Delete FROM [Tabla]impuestosventa WHERE FolioDocumento='" + FolioDocumentoSql + "'";
            Funcion.RegistroModificado(Instruccion, "", "");

        }

        /// <summary>
        /// Keeps an address list within 100 characters. Longer text is cut to its first 100
        /// characters, split on ';', and joined again with ';' after each piece. The cut can fall
        /// in the middle of an address. Correo must not be null, since its Length is read directly.
        /// </summary>
        public String RecalcularCorreo(String Correo)
        {
            String CorreoF = "";
            if (Correo.Length > 100)
            {
                Correo = Correo.Substring(0, 100);
                String[] Correos = Correo.Split(';');

                for (int i = 0; i < Correos.Length; i++)
                {

                    if (i < Correos.Length)
                        CorreoF += Correos[i] + ";";
                    else
                        CorreoF += Correos[i];
                }
            }
            else
                CorreoF = Correo;

            return CorreoF;
        }

        /// <summary>
        /// Adds one component row to a kit. Cantidad is stored from the text as given, and any
        /// exception is swallowed.
        /// </summary>
        public void AgregarKit(String CodigoPadre, String CodigoHijo, String Cantidad)
        {
            try
            {
                Instruccion = "INSERT INTO [Tabla]articuloskits (CodigoArticuloPadre,CodigoArticuloHijo,Cantidad) VALUES ('" + Literal(CodigoPadre) + "','" + Literal(CodigoHijo) + "','" + Literal(Cantidad) + "')";
                Funcion.RegistroModificado(Instruccion, "", "");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Lists a kit's components with their descriptions. Because of the inner join, components
        /// without a matching row in articulos are left out. Returns null if the query throws.
        /// </summary>
        public DataTable ListarKit(String CodigoPadre, String CodigoEmpresa)
        {
            String Error = "";
            DataTable Datos = null;
            try
            {
                Instruccion = "SELECT k.Id,k.CodigoArticuloHijo, a.Descripcion,k.Cantidad FROM [Tabla]articuloskits k INNER JOIN [Tabla]articulos a " +
                    " ON k.CodigoArticuloHijo=a.Codigo WHERE k.CodigoArticuloPadre='" + Literal(CodigoPadre) + "'";
                Datos = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception)
            {

            }
            return Datos;
        }

        /// <summary>
        /// Reads a single kit row by Id, with the same columns as ListarKit. It starts from an
        /// empty DataTable, so a query that throws still returns a table rather than null.
        /// </summary>
        public DataTable SeleccionarKit(String Id, String CodigoEmpresa)
        {
            String Error = "";
            DataTable Datos = new DataTable();
            try
            {
                Instruccion = "SELECT k.Id,k.CodigoArticuloHijo, a.Descripcion,k.Cantidad FROM [Tabla]articuloskits k INNER JOIN [Tabla]articulos a " +
                    " ON k.CodigoArticuloHijo=a.Codigo WHERE k.Id='" + Literal(Id) + "'";
                Datos = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception)
            {

            }
            return Datos;
        }

        /// <summary>
        /// Deletes one kit row by its Id, and any exception is swallowed.
        /// </summary>
        public void EliminarKit(String Id)
        {
            try
            {
                Instruccion = "DELETE FROM [Tabla]articuloskits WHERE Id='" + Literal(Id) + "'";
                Funcion.RegistroModificado(Instruccion, "", "");
            }
            catch (Exception)
            {

            }
        }

    }
}
