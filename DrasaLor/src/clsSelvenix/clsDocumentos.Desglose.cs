/*
 * Maintains the line items ("desglose") of sales, purchase, inventory and invoice documents, and
 * the stock figures those lines affect. InsertarDesglose is the main path: it reads the article,
 * checks stock, resolves the state and units, then inserts, merges or edits a line in the desglose
 * table named after the document. It then moves article stock by the quantity not yet applied and
 * recalculates line amounts and document totals. ComprobarArticulosDesglose validates a line
 * before saving, ActualizarDatosImportados applies stock and series movements for a whole imported
 * document, EliminarSeries hands series stock back when lines are removed, and the remaining
 * methods read or write single rows. Every method builds its SQL in the shared Instruccion field,
 * so each one overwrites it before executing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DrasaLor.clsSelvenix
{
    public partial class clsDocumentos : System.Web.UI.Page
    {
        //DESGLOSE...
        public string InsertarDesglose(out string Error, out string FolioRegistrado, string Documento, string Id, string FolioDocumento, int NumeroArticulo, string CodigoArticulo, decimal Cantidad, string UnidadMedida, int VentaPorCaja, string DescripcionComplementaria, decimal ValorUnitario, decimal Descuento, string TipoDescuento, decimal SubImporte, decimal Descuentos, decimal Importe, decimal ImpuestosTrasladados, decimal ImpuestosRetenidos, decimal Total, string FechaReferencia, decimal Actualizados, decimal Validados, decimal Costo, string Tecnico, string Estado, string ActualizarInventario, string DesglosarPrecio, string MonedaDocumento, string TipoCambioDocumento, string ClaveProdServ, string ClaveUnidad, string Acumular, string NoIdentificacion, string Fecha = "", string FormatoFecha = "", string Verificar = "", string Complemento = "", string FraccionArencelaria = "", string CantidadAduana = "", string UnidadAduana = "", string ValorUnitarioAduana = "", string ValorDolares = "", string DesglosarDescuentos = "", bool Preferido = false, string CodigoEmpresa = "", string UsuarioCreacion = "")
        {
            string IdRegistrado = "";
            FolioRegistrado = "";
            string NoArticulo;
            // Almacen defaults to "1", so stock is updated unless the validation state found later
            // says otherwise through its AfectaInventario column.
            string Almacen = "1";//INVENTARIO
            string PrecioVentaCiva = "";
            string PrecioVentaSiva = "";
            string SegundaUnidad = "";
            string Inventario = "";
            string IdEstado = "";
            string Advertencia = "";
            decimal Exis = 0;

            // Article row read by code. It supplies default unit and product keys, pieces per box,
            // average cost, stock and category, and is read again after saving for current stock.
            DataRow rowsArticulo = ClsArticulos.Seleccionar(CodigoArticulo, "", "*", "Codigo", "", "");
            Error = "";

            string[] estado;
            DataRow rowsEstado = null;

            // Both date parameters are overwritten here, so every timestamp written by this call
            // is the current time in this format, whatever the caller passed.
            FormatoFecha = "yyyy-MM-dd HH:mm:ss";
            Fecha = Funcion.FechaActual();

            string DesgloceNumeroId = "";
            // With an empty unit key, the article's piece unit key and description replace both
            // unit values, so a passed description is replaced as well.
            if (ClaveUnidad == "" || ClaveUnidad == null)
            {
                ClaveUnidad = rowsArticulo["UnidadMedidaPieza"].ToString();
                UnidadMedida = rowsArticulo["UnidadMedidaPiezaDescripcion"].ToString();
            }
            if (ClaveProdServ == "" || ClaveProdServ == null)
                ClaveProdServ = rowsArticulo["ClaveProdServ"].ToString();
            // Acumular must be text that Convert.ToBoolean accepts ("true" or "false", any case);
            // other text throws here, outside any try. When true, ComprobarExistente is given the
            // article, description, unit price and folio, and a non-empty Id it returns turns the
            // save into an addition to that line.
            if (Convert.ToBoolean(Acumular))
            {
                DesgloceNumeroId = ComprobarExistente(out Error, Documento, CodigoArticulo, DescripcionComplementaria, ValorUnitario, FolioDocumento, CodigoEmpresa);
            }

            try
            {
                // Box sales are stored in pieces: 3 boxes of an article with 12 pieces per box
                // become Cantidad 36, the figure used for the stock check and the saved line.
                if (VentaPorCaja == 1)
                    Cantidad = Cantidad * Convert.ToDecimal(rowsArticulo["PiezasPorCaja"].ToString());
                // The caller's Costo is replaced by the article's average piece cost. A failure
                // anywhere in this block leaves later values at their defaults; Inventario then
                // stays empty, which skips both the stock check and the stock update.
                Costo = Convert.ToDecimal(rowsArticulo["CostoPromedioPieza"].ToString());
                // An empty Verificar falls back to the Verificar_Existencias setting. "1" only
                // warns on short stock and "2" refuses the line.
                if (Verificar == "")
                    Verificar = Funcion.DatoConfiguracion("Verificar_Existencias", "", "", "");
                try
                {
                    Exis = Convert.ToDecimal(rowsArticulo["Existencias"].ToString());

                }
                catch
                {
                    Exis = 0;
                }
                Inventario = rowsArticulo["Categoria"].ToString();
            }
            catch
            {
            }

            // Only outgoing documents are checked against stock, and only for articles in category
            // Producto.
            if ((Documento == "Venta" || Documento == "Salida" || Documento == "FacturaCliente") && Inventario == "Producto")
            {
                if (Verificar == "1")
                {
                    // Example: with stock 5, Cantidad 8 and Verificar "1", the line is saved but
                    // the warning is prefixed to the returned Error.
                    if (Exis < Cantidad)
                        Advertencia = "El inventario se afectó en negativo";
                }
                else if (Verificar == "2")
                {
                    if (Exis < Cantidad)
                    {
                        Error = "No hay suficientes Existencias";
                        // Verificar "2" stops before anything is written, and the method returns
                        // the error text instead of a line Id.
                        return Error;
                    }
                }
            }

            // For document types outside this list a validation state decides whether stock is
            // touched. The "cfdi" test is case-sensitive.
            if (Documento != "CreditoCliente" && Documento != "FacturaCliente" && Documento != "FacturaProveedor" && !Documento.Contains("cfdi") && Documento != "Entrada" && Documento != "Salida" && Documento != "Rechazo" && Documento != "Devolucion")
            {
                // When no state is given, the document's default state marked Cobranza or Final is
                // looked up.
                if (Estado == "" || Estado == null)
                    IdEstado = Funcion.DatoTablas("SELECT Id FROM [Tabla]configuracionesvalidacion WHERE Documento = '" + Documento + "' AND (Predeterminado = 'Cobranza' OR Predeterminado = 'Final')", CodigoEmpresa);
                else if (Estado.Contains("-"))
                {
                    // A state passed as "Id - Name" is reduced to its Id: "7 - Cerrado" gives "7".
                    estado = Estado.Split('-');
                    IdEstado = estado[0];
                    IdEstado = IdEstado.Replace(" ", "");
                }
                else if (!Estado.Contains("-"))
                    IdEstado = Estado;

                // If ComprobarExistente left the negative-stock message in Error, it is kept as a
                // warning here, because the state lookup below overwrites Error.
                if (Error == "El inventario se afectó en negativo")
                    Advertencia = Error;

                rowsEstado = ClsCatalogos.Seleccionar(out Error, IdEstado, "configuracionesValidacion", "Id", "*", "", "");
                try
                {
                    // The state's AfectaInventario replaces the default "1". If the row or column
                    // is missing, the default stays.
                    Almacen = rowsEstado["AfectaInventario"].ToString();
                }
                catch
                {
                }
            }

            // The CONCEPTOFACTURA code is exempt from the article unit fallback.
            if ((UnidadMedida == "" || UnidadMedida == null) && CodigoArticulo != "CONCEPTOFACTURA")
            {
                UnidadMedida = rowsArticulo["UnidadMedidaPiezaDescripcion"].ToString();
                ClaveUnidad = rowsArticulo["UnidadMedidaPieza"].ToString();
            }
            try
            {
                // A unit passed as "key-description" is split: "H87-Pieza" gives ClaveUnidad "H87"
                // and UnidadMedida "Pieza". A null unit throws here and the catch ignores it.
                if (UnidadMedida.Contains('-'))
                {
                    string[] unidad = UnidadMedida.Split('-');
                    UnidadMedida = unidad[1];
                    ClaveUnidad = unidad[0];
                }
            }
            catch
            {

            }

            //GUARDAR
            if (Id == null || Id == "")
            {
                // New line with nothing to merge: NumeroArticulo is the next consecutive number
                // within this folio. Text values go through parameters, while numbers and dates
                // are written into the statement itself.
                if (DesgloceNumeroId == "")
                {
                    //CALCULO NUMERO DE ARTICULO
                    NoArticulo = Folio.Consecutivo("Desglose" + Documento, "NumeroArticulo", "NumeroArticulo", "", "", "FolioDocumento='" + FolioDocumento + "'", "", "");
                    Instruccion = "INSERT INTO [Tabla]desglose" + Documento + " (FolioDocumento, NumeroArticulo, CodigoArticulo, Cantidad, UnidadMedida, VentaPorCaja, DescripcionComplementaria, ValorUnitario, Descuento,TipoDescuento, SubImporte, Descuentos, Importe, ImpuestosTrasladados, ImpuestosRetenidos, Total, FechaReferencia, Actualizados, Validados, Costo, Tecnico, Estado, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion, ClaveProdServ, ClaveUnidad, NoIdentificacion " + PrecioVentaSiva + ") VALUES(@FolioDocumento, " + NoArticulo + ", @CodigoArticulo, " + Cantidad + ", @UnidadMedida, " + VentaPorCaja + ", @DescripcionComplementaria, " + ValorUnitario + ", " + Descuento + ", @TipoDescuento, " + SubImporte + ", " + Descuentos + ", " + Importe + ", " + ImpuestosTrasladados + ", " + ImpuestosRetenidos + ", " + Total + ", '" + Convert.ToDateTime(Fecha).ToString(FormatoFecha) + "', " + Actualizados + ", " + Validados + ", " + Costo + ", @Tecnico, 'Activo', '" + Convert.ToDateTime(Fecha).ToString(FormatoFecha) + "', @Usuario, '" + Convert.ToDateTime(Fecha).ToString(FormatoFecha) + "', @Usuario, @ClaveProdServ, @ClaveUnidad, @NoIdentificacion" + SegundaUnidad + ")";
                }
                else
                {
                    // Merge into an existing line: its NumeroArticulo is read so the inventory and
                    // amount steps address that line. The new quantity is added to the stored one,
                    // while price and cost are replaced.
                    NoArticulo = Funcion.DatoTablas("SELECT NumeroArticulo FROM [Tabla]desglose" + Documento + " WHERE Id = " + DesgloceNumeroId, CodigoEmpresa);
                    Instruccion = "UPDATE [Tabla]desglose" + Documento + " SET Cantidad= Cantidad +" + Cantidad + ", ValorUnitario=" + ValorUnitario + ", Costo=" + Costo + ",FechaModificacion='" + Convert.ToDateTime(Fecha).ToString(FormatoFecha) + "', UsuarioModificacion=@Usuario" + PrecioVentaCiva + " WHERE Id = '" + DesgloceNumeroId + "'";
                }
            }
            else
            {
                // Edit by Id: quantity and unit are left unchanged. The stored NumeroArticulo is
                // read back for the steps that follow.
                IdRegistrado = Id;
                Instruccion = "UPDATE [Tabla]desglose" + Documento + " SET  DescripcionComplementaria=@DescripcionComplementaria, ValorUnitario=" + ValorUnitario + ", Descuento='" + Descuento + "', TipoDescuento=@TipoDescuento, NoIdentificacion=@NoIdentificacion, ClaveProdServ = @ClaveProdServ, FechaModificacion='" + Convert.ToDateTime(Fecha).ToString(FormatoFecha) + "', UsuarioModificacion=@Usuario" + PrecioVentaCiva + " WHERE Id = @Id";
                DataTable TablaDatos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]desglose" + Documento + "  WHERE Id = @Id", CodigoEmpresa, clsConsultasParametros.Parametros("@Id", Id));
                // An Id with no matching row throws here, outside any try.
                NoArticulo = TablaDatos.Rows[0]["NumeroArticulo"].ToString();
            }

            try
            {

                string ExistenciaActual = "";
                string ExistenciaActualPrefer = "";
                string NuevaCantidad = "";
                //INICIO

                //CREAR REGISTRO
                SqlParameter[] Parametros = clsConsultasParametros.Parametros("@FolioDocumento", FolioDocumento, "@CodigoArticulo", CodigoArticulo, "@UnidadMedida", UnidadMedida,
                    "@DescripcionComplementaria", DescripcionComplementaria, "@TipoDescuento", TipoDescuento, "@Tecnico", Tecnico, "@Usuario", UsuarioCreacion,
                    "@ClaveProdServ", ClaveProdServ, "@ClaveUnidad", ClaveUnidad, "@NoIdentificacion", NoIdentificacion, "@Id", Id);
                // New and merged lines take the value returned by RegistroModificado as the
                // registered Id; edits keep the Id that was passed in.
                if (IdRegistrado == "")
                    IdRegistrado = Funcion.RegistroModificado(Instruccion, "desglose" + Documento, "", Parametros);
                else
                    Funcion.RegistroModificado(Instruccion, "desglose" + Documento, "", Parametros);

                // Reading stock and writing foreign-trade rows share this try. A failure in either
                // sets the stock values to "0" and processing continues.
                try
                {

                    ExistenciaActual = rowsArticulo["Existencias"].ToString();

                    if (Preferido && (Documento == "Venta" || Documento == "Compra"))
                    {
                        ExistenciaActualPrefer = rowsArticulo["ExistenciasPreferido"].ToString();
                        NuevaCantidad = Convert.ToString(Cantidad);
                    }


                    // Foreign-trade goods are stored only for new lines, not for edits. When a
                    // dollar value is given, the complement's TotalUSD is reset to the sum over
                    // all goods of the folio.
                    if (Complemento == "ComercioExterior")
                    {
                        if (Id == null || Id == "")
                        {
                            Instruccion = "INSERT INTO [Tabla]exteriormercancias (FolioDocumento, NoIdentificacion, FraccionArancelaria,CantidadAduana,UnidadAduana,ValorUnitarioAduana,ValorDolares, UsuarioCreacion,FechaCreacion) VALUES (@FolioDocumento,@NoIdentificacion,@FraccionArancelaria,@CantidadAduana,@UnidadAduana,@ValorUnitarioAduana,@ValorDolares,@Usuario,'" + Funcion.FechaActual() + "')";
                            Funcion.RegistroModificado(Instruccion, "", "", clsConsultasParametros.Parametros("@FolioDocumento", FolioDocumento, "@NoIdentificacion", NoIdentificacion,
                                "@FraccionArancelaria", FraccionArencelaria, "@CantidadAduana", CantidadAduana, "@UnidadAduana", UnidadAduana,
                                "@ValorUnitarioAduana", ValorUnitarioAduana, "@ValorDolares", ValorDolares, "@Usuario", UsuarioCreacion));

                            if (ValorDolares != "")
                            {
                                string SumUsd = Funcion.DatoTablas("SELECT SUM(ValorDolares) FROM [Tabla]exteriormercancias WHERE FolioDocumento=@FolioDocumento", CodigoEmpresa, clsConsultasParametros.Parametros("@FolioDocumento", FolioDocumento));
                                Instruccion = "UPDATE [Tabla]exteriorcomplemento SET TotalUSD = " + SumUsd + " WHERE FolioDocumento=@FolioDocumento";
                                Funcion.RegistroModificado(Instruccion, "", "", clsConsultasParametros.Parametros("@FolioDocumento", FolioDocumento));
                            }
                        }
                    }
                }
                catch
                {
                    ExistenciaActual = "0";
                    ExistenciaActualPrefer = "0";
                }


                // Stock moves only when the caller asks for it ("true" or "True"), the state
                // allows it (Almacen "1") and the article is a Producto.
                if ((ActualizarInventario == "true" || ActualizarInventario == "True") && Almacen == "1" && Inventario == "Producto")//ID DE INVENTARIOS
                {
                    string Sig = "-=";

                    // Incoming document types add to stock; all others subtract.
                    if (Documento == "Devolucion" || Documento == "Entrada" || Documento == "FacturaProveedor" || Documento == "Requisicion" || Documento == "Compra" || Documento == "CreditoCliente")
                        Sig = "+=";

                    // Only the sign is kept ("+=" becomes "+", "-=" becomes "-"), because it is
                    // used inside the SET expression.
                    Sig = Sig.Replace("=", "");
                    // The change is Cantidad minus Actualizados for this line, so only quantity
                    // not yet applied moves stock: a line of 10 with Actualizados 4 moves 6.
                    Instruccion = "UPDATE [Tabla]articulos SET Existencias = (SELECT Existencias FROM [Tabla]articulos WHERE Codigo = @CodigoArticulo) " + Sig + "(SELECT(Cantidad - Actualizados) FROM [Tabla]desglose" + Documento + " WHERE CodigoArticulo = @CodigoArticulo AND NumeroArticulo = '" + NoArticulo + "' AND FolioDocumento = @FolioDocumento)" + "WHERE Codigo = @CodigoArticulo";
                    Funcion.RegistroModificado(Instruccion, "", "", clsConsultasParametros.Parametros("@CodigoArticulo", CodigoArticulo, "@FolioDocumento", FolioDocumento));

                    // Setting Actualizados to Cantidad after the stock update keeps a later save
                    // of the same line from applying its quantity twice. Swapping these two steps
                    // would move zero.
                    Instruccion = "UPDATE [Tabla]desglose" + Documento + " SET Actualizados = Cantidad WHERE CodigoArticulo = @CodigoArticulo AND NumeroArticulo = '" + NoArticulo + "' AND FolioDocumento = @FolioDocumento";
                    Funcion.RegistroModificado(Instruccion, "", "", clsConsultasParametros.Parametros("@CodigoArticulo", CodigoArticulo, "@FolioDocumento", FolioDocumento));
                }

                // cobrocfdi lines skip the amount and total recalculation.
                if (Documento != "cobrocfdi")
                {
                    // DesglosarDescuentos "true" selects the discount breakdown calculation; any
                    // other value uses the regular one. Both work on line NoArticulo of this
                    // folio.
                    if (DesglosarDescuentos == "true")
                        CalcularImportesDescuento(out Error, "desglose" + Documento, "FolioDocumento", FolioDocumento, DesglosarPrecio, Documento, NoArticulo, CodigoArticulo, TipoDescuento, "");
                    else
                        CalcularImportesVenta(out Error, "desglose" + Documento, "FolioDocumento", FolioDocumento, DesglosarPrecio, Documento, NoArticulo, CodigoArticulo, TipoDescuento, "");

                    // Traslado documents keep their header totals untouched.
                    if (Documento != "Traslado")
                        GuardarTotales(out Error, Documento, "Folio", FolioDocumento, MonedaDocumento);

                }


                //FIN
                FolioRegistrado = IdRegistrado;
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
            }

            // Any stock warning is prepended to the error. On success, Error holds only the
            // warning plus whatever text the last helper call left.
            Error = Advertencia + Error;
            // Returns the line Id. FolioRegistrado gets the same value only when every step after
            // the stock check completed without an exception.
            return IdRegistrado;
        }

        public string ComprobarArticulosDesglose(string ClaveUnidad, string Descuento, string TipoDescuento, string Cantidad, string Importe, string ValorUnitario, string ClaveProdServ, string UsuarioCreacion)
        {
            clsAccesoDatosGeneral Funciones = new clsAccesoDatosGeneral();
            string ErrorGuardar = "";
            string Error = "";

            //SEPARAR CLAVE DE UNIDAD
            try
            {
                // Only the key before '-' is checked: "H87-Pieza" is checked as "H87". A null unit
                // throws inside the try and is then reported as missing below.
                if (ClaveUnidad.Contains('-'))
                {
                    string[] unidad = ClaveUnidad.Split('-');
                    ClaveUnidad = unidad[0];
                }
            }
            catch
            {

            }
            if (ClaveUnidad == "" || ClaveUnidad == null)
                ErrorGuardar += "Selecciona la unidad de medida.";
            else
            {
                //reviso que clave unidad exista en la base de datos de catalogo
                string consulta = Funciones.DatoTablas(out Error, "SELECT Codigo FROM CatalogosSAT WHERE NombreCatalogo='c_ClaveUnidad' AND Codigo=@Codigo", clsConsultasParametros.Parametros("@Codigo", ClaveUnidad));
                // The lookup returns the code itself when it exists in the c_ClaveUnidad catalog.
                // Any other result, including none, is reported.
                if (ClaveUnidad != consulta)
                    ErrorGuardar += "Verifique la clave de unidad de medida.";
            }

            // The product and service key is optional and is checked against the catalog only when
            // given.
            if (ClaveProdServ != "")
            {
                string consulta = Funciones.DatoTablas(out Error, "SELECT Codigo FROM CatalogosSAT WHERE NombreCatalogo='claveprodserv' AND Codigo=@Codigo", clsConsultasParametros.Parametros("@Codigo", ClaveProdServ));
                if (ClaveProdServ != consulta)
                    ErrorGuardar += "Verifique la clave de productos y servicios.";
            }

            // Percentage discounts must be below 100. Any other type counts as an amount that must
            // be below unit price times quantity: 50 × 2 allows discounts under 100.
            if (TipoDescuento == "Porcentaje")
            {
                if (Convert.ToDouble(Descuento) >= 100)
                    ErrorGuardar += "El descuento tiene que ser menor a 100%.";
            }
            else
            {
                if (Convert.ToDouble(Descuento) >= (Convert.ToDouble(ValorUnitario) * Convert.ToDouble(Cantidad)))
                    ErrorGuardar += "El descuento tiene que ser menor al importe.";
            }

            // The quantity and unit price checks append their messages independently, so one call
            // can report several problems.
            if (Convert.ToDouble(Cantidad) <= 0)
                ErrorGuardar += "La cantidad tiene que ser mayor a cero.";

            if (Convert.ToDouble(ValorUnitario) <= 0)
                ErrorGuardar += "El Valor unitario tiene que ser mayor a cero.";

            return ErrorGuardar;
        }

        //TERMINAS...

        public string ActualizarDatosImportados(out string Error, string Documento, string FolioDocumento, string DescripcionMovimiento, string ActualizarInventario, string NombreValidacion, string FechaPrometido, string FechaEntregado, string CondicionPago, int DiasCredito, string CodigoEmpresa, string UsuarioCreacion)
        {
            // Applies the stock effect of a whole imported document and its series. Documento is
            // the lowercase table suffix, such as "venta" or "compra". The returned Error holds
            // the last value set by a helper call, or the exception message.
            string Codigo;
            string ConsecutivoFolioUnico;
            string ConsecutivoFolioSecundario = "";
            Error = "";

            try
            {
                if (ActualizarInventario == "true")
                {
                    // Sig defaults to "+". Outgoing types subtract when lines are added or
                    // modified and add otherwise; incoming types subtract only on Eliminar. Types
                    // in neither list always add.
                    string Sig="+", Existencias="Pieza";

                    if (Documento == "cotizacion" || Documento == "venta" || Documento == "salida" || Documento == "rechazo")
                    {
                        if (DescripcionMovimiento == "Agregar" || DescripcionMovimiento == "Modificar")
                            Sig = "-";
                    }
                    else if (Documento == "requisicion" || Documento == "compra" || Documento == "entrada" || Documento == "devolucion")
                    {
                        if (DescripcionMovimiento == "Eliminar")
                            Sig = "-";
                    }

                    DataTable Registros = new DataTable();
                    // Produces one row per article. Quantities are summed in pieces, with box
                    // lines multiplied by PiezasPorCaja, and ExistenciasActuales is current stock
                    // plus or minus that sum: stock 20, two lines of 1 box at 6 per box and Sig
                    // "-" give 8. FolioDocumento is written unquoted into the statement, so it
                    // must be numeric text.
                    Instruccion = "SELECT d.Estado, d.NombreValidacion,des.CodigoArticulo, a.Existencias, SUM(CASE WHEN des.VentaPorCaja = 0 THEN des.Cantidad ELSE des.Cantidad*a.PiezasPorCaja END) AS Cantidad, a.Existencias" + Sig + "SUM(CASE WHEN des.VentaPorCaja = 0 THEN des.Cantidad ELSE des.Cantidad*a.PiezasPorCaja END) AS ExistenciasActuales, 'Activo' FROM [Tabla]documento" + Documento + " d INNER JOIN [Tabla]desglose" + Documento + " des ON d.Folio=des.FolioDocumento INNER JOIN [Tabla]articulos a ON des.CodigoArticulo=a.Codigo WHERE d.Folio=" + FolioDocumento + " GROUP BY d.Estado, d.NombreValidacion, des.CodigoArticulo, a.Existencias";
                    Registros = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);

                    // Each article gets a movement record with its before, quantity and after
                    // figures, and VerificarInventarioInicial then runs for it.
                    foreach (DataRow Registro1 in Registros.Rows)
                    {
                        ClsArticulos.GuardarInventarioMovimientos(out Error, "", FolioDocumento, "desglose" + Documento, Registro1["Estado"].ToString(), Registro1["NombreValidacion"].ToString(), Funcion.FechaActual(), DescripcionMovimiento, Registro1["CodigoArticulo"].ToString(), Registro1["Existencias"].ToString(), Registro1["Cantidad"].ToString(), Registro1["ExistenciasActuales"].ToString(), "Activo", Funcion.FechaActual(), UsuarioCreacion, Funcion.FechaActual(), UsuarioCreacion, "", "", "", false);
                        ClsArticulos.VerificarInventarioInicial(Registro1["CodigoArticulo"].ToString(), "");
                    }

                    // Stock in the articles table then changes, with the same sign, for every
                    // article that has a movement on this folio.
                    Instruccion = "UPDATE a SET a.Existencias " + Sig + "= Cantidad FROM [Tabla]articulos a INNER JOIN [Tabla]inventariomovimientos i ON a.Codigo = i.CodigoArticulo WHERE i.FolioDocumento IN (" + FolioDocumento + ")";
                    Funcion.RegistroModificado(Instruccion, "", "");

                    // Actualizados is set to Cantidad on every line of the folio, marking its
                    // quantity as applied.
                    Instruccion = "UPDATE des SET des.Actualizados = des.Cantidad FROM [Tabla]articulos a INNER JOIN [Tabla]desglose" + Documento + " des ON a.Codigo = des.CodigoArticulo WHERE des.FolioDocumento =" + FolioDocumento + "";
                    Funcion.RegistroModificado(Instruccion, "", "");

                    //SERIES
                    Instruccion = "SELECT s.CodigoSerie, des.VentaPorCaja, des.UnidadMedida, s.CodigoArticulo, a.PiezasPorCaja FROM [Tabla]series" + Documento + " s INNER JOIN [Tabla]articulos a ON s.CodigoArticulo=a.Codigo INNER JOIN [Tabla]desglose" + Documento + " des ON s.FolioDocumento=des.FolioDocumento AND s.NumeroArticulo=des.NumeroArticulo AND s.CodigoSerie=des.CodigoSerie WHERE s.FolioDocumento=" + FolioDocumento + " ";
                    // Series of the folio are matched to their lines by folio, line number and
                    // series code. Each one is updated in boxes when its line was sold by box,
                    // otherwise in pieces.
                    Registros = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
                    foreach (DataRow Registro in Registros.Rows)
                    {
                        Existencias = "Pieza";
                        if (Registro["VentaPorCaja"].ToString() == "1")
                            Existencias = "Caja";

                        ClsArticulos.ActualizarInventariosSeries(out Error, Registro["CodigoSerie"].ToString(), "true", Registro["UnidadMedida"].ToString(), "series" + Documento, Registro["CodigoArticulo"].ToString(), null, null, null, null, Existencias, Registro["PiezasPorCaja"].ToString(), "", CodigoEmpresa);
                    }
                }

                // PONER FOLIO A DOCUMENTOS
                Codigo = Folio.CodigoAleatorio(out Codigo, 8,CodigoEmpresa);

                // A random code and the next unique folio are drawn. The secondary folio column is
                // chosen by type: cotizacion/requisicion use FolioCotizacion, venta/compra
                // FolioVentaCompra, devolucion/rechazo FolioDevolucion, entrada/salida
                // FolioSalidaEntrada.
                ConsecutivoFolioUnico = Folio.ConsecutivoFolio("documento" + Documento, "FolioUnicoDocumentos", "", "", "", "");

                if (Documento == "cotizacion" || Documento == "requisicion")
                    ConsecutivoFolioSecundario = "FolioCotizacion";
                else if (Documento == "venta" || Documento == "compra")
                    ConsecutivoFolioSecundario = "FolioVentaCompra";
                else if (Documento == "devolucion" || Documento == "rechazo")
                    ConsecutivoFolioSecundario = "FolioDevolucion";
                else if (Documento == "entrada" || Documento == "salida")
                    ConsecutivoFolioSecundario = "FolioSalidaEntrada";
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
            }

            return Error;
        }

        /// <summary>
        /// Returns up to Limite rows of the given columns from the documento table named by the
        /// Tabla suffix, filtered by Condicion when one is given. Limite must be positive for the
        /// SELECT to be built here. Exceptions are rethrown carrying only their message.
        /// </summary>
        public DataTable ListadoAutocompletar(string Campos, string Tabla = "", string Condicion = "", int Limite = 20, string CodigoEmpresa = "")
        {
            string Error = "";

            if (Limite > 0)
                Instruccion = "SELECT TOP " + Limite + " " + Campos + " FROM [Tabla]documento" + Tabla;
            if (Condicion != "")
                Instruccion = Instruccion + " WHERE " + Condicion;

            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message);
            }
        }
        //Metodo para guardar la descripción de los conceptos que estaran en las facturas
        public string InsertarDescripciones(string FolioDocumento, string CodigoArticulo, string NumeroArticulo, string NoIdentificacion, string Marca, string Modelo, string SubModelo, string NoSerie)
        {
            // Inserts one foreign-trade description row with every value passed as a parameter.
            // Returns "" or the exception message.
            string Error = "";
            try

            {
                Instruccion = "INSERT INTO [Tabla]exteriordescripciones (FolioDocumento,CodigoArticulo,NumeroArticulo,NoIdentificacion,Marca,Modelo,SubModelo,NumeroSerie) VALUES (@FolioDocumento,@CodigoArticulo,@NumeroArticulo,@NoIdentificacion,@Marca,@Modelo,@SubModelo,@NumeroSerie)";
                Funcion.RegistroModificado(Instruccion, "", "", clsConsultasParametros.Parametros("@FolioDocumento", FolioDocumento, "@CodigoArticulo", CodigoArticulo, "@NumeroArticulo", NumeroArticulo,
                    "@NoIdentificacion", NoIdentificacion, "@Marca", Marca, "@Modelo", Modelo, "@SubModelo", SubModelo, "@NumeroSerie", NoSerie));
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
            }

            return Error;
        }

        //Consulta los datos del documento junto con los del cliente o proveedor
        public DataRow DatosDocumento(out string Error, string Campos, string Folio, string Doc = "", string CodigoEmpresa = "")
        {
            // Purchase-side types join suppliers, and sales-side types join clients, each with the
            // address of the billing branch. FacturaCliente and CreditoCliente also join the
            // issued CFDI through FolioFactura or FolioCredito and expose its MetodoDePago as
            // MetPago. Doc must be one of the listed types for a query to be built here.
            if (Doc == "Compra" || Doc == "Entrada" || Doc == "Rechazo" || Doc == "Requisicion")
                Instruccion = "SELECT " + Campos + " FROM [Tabla]documento" + Doc + " c LEFT JOIN [Tabla]proveedores p on ReceptorFacturacion=Codigo LEFT JOIN [Tabla]proveedoresdireccion d on p.Codigo=d.CodigoProveedor AND c.SucursalFacturacion=d.Sucursal WHERE c.Folio=@Folio";

            else if (Doc == "Venta" || Doc == "Cotizacion" || Doc == "Devolucion" || Doc == "CobroCfdi" || Doc == "Salida")
                Instruccion = "SELECT " + Campos + " FROM [Tabla]documento" + Doc + " c LEFT JOIN [Tabla]clientes p on ReceptorFacturacion=Codigo LEFT JOIN [Tabla]clientesdireccion d on p.Codigo=d.Codigocliente AND c.SucursalFacturacion=d.Sucursal WHERE c.Folio=@Folio";
            else if (Doc == "FacturaCliente")
                Instruccion = "SELECT  " + Campos + ", F.* , F.MetodoDePago AS MetPago  FROM [Tabla]documentoFacturaCliente c LEFT JOIN [Tabla]clientes p on ReceptorFacturacion=Codigo LEFT JOIN [Tabla]clientesdireccion d on p.Codigo=d.Codigocliente AND c.SucursalFacturacion=d.Sucursal LEFT JOIN [Tabla]cfdiemitidos F ON F.FolioFactura =  C.Folio WHERE c.Folio=@Folio";
            else if (Doc == "CreditoCliente")
                Instruccion = "SELECT  " + Campos + ", F.* , F.MetodoDePago AS MetPago  FROM [Tabla]documentoCreditoCliente c LEFT JOIN [Tabla]clientes p on ReceptorFacturacion=Codigo LEFT JOIN [Tabla]clientesdireccion d on p.Codigo=d.Codigocliente AND c.SucursalFacturacion=d.Sucursal LEFT JOIN [Tabla]cfdiemitidos F ON F.FolioCredito =  C.Folio WHERE c.Folio=@Folio";
            try
            {
                // Only the first row is returned. A folio with no row throws on Rows[0], and the
                // catch returns null with the message in Error.
                Error = "";
                //A traves de este traemos los datos que procesamos anteriormente y accedemos a la base de datos y los presentamos mediante este "DataRow"
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa, clsConsultasParametros.Parametros("@Folio", Folio)).Rows[0];
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
                return null;
            }
        }

        public DataRow DatosRemDes(out string Error, string Campos, string Folio, string Doc = "", string Tabla = "remitente", string CodigoEmpresa = "")
        {
            // The client is joined through the column named Codigo plus Tabla, so the default
            // "remitente" joins on Codigoremitente.
            Instruccion = "SELECT " + Campos + " FROM [Tabla]documento" + Doc + " c INNER JOIN [Tabla]clientes p on Codigo" + Tabla + "=p.Codigo LEFT JOIN [Tabla]clientesdireccion d on p.Codigo=d.Codigocliente WHERE c.Folio=@Folio";

            try
            {
                // As in DatosDocumento, the result is the first row, or null with the error
                // message when there is none.
                Error = "";
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa, clsConsultasParametros.Parametros("@Folio", Folio)).Rows[0];
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
                return null;
            }
        }

        // Metodo para editar superficies en catalogo de trabajos
        public string ModificarSuperficie(out string Error, string id, string Superficie, string Tabla = "")
        {
            // Writes Superficie as the Cantidad of the row with this Id in the table named by
            // Tabla. Returns "" or the exception message.
            Instruccion = "UPDATE [Tabla]" + Tabla + " SET Cantidad='" + Superficie + "' WHERE Id = '" + id + "'";
            Error = "";
            try
            {
                Funcion.RegistroModificado(Instruccion, "", "");
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
            }

            return Error;
        }

        //Metodo para eliminar series
        public string EliminarSeries(out string Error, string IdDesglose, string Tabla, string FolioDocumento, string CodigoArticulo, string NumeroArticulo, bool ActualizarInventario, string CodigoEmpresa = "")
        {
            // Marks the active series of one document line as deleted and returns their applied
            // quantities to the series master. There is no try, so database errors reach the
            // caller.
            clsFolios Folio = new clsFolios();
            Error = "";

            string CodigoEliminar;
            string OperadorMatematico = "-=";

            // Removing series from sales documents puts pieces back (+=); all other tables
            // subtract them.
            if (Tabla == "Venta" || Tabla == "FacturaCliente")
                OperadorMatematico = "+=";

            DataRow rowsArticulo = ClsArticulos.Seleccionar(CodigoArticulo, "", "*", "Codigo", "", "");
            DataTable rowsSeries = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]series" + Tabla + " WHERE  FolioDocumento = '" + FolioDocumento + "' AND Estado = 'Activo' AND CodigoArticulo='" + CodigoArticulo + "' AND NumeroArticulo ='" + NumeroArticulo + "'", CodigoEmpresa);

            // With ActualizarInventario false, nothing is changed, not even the series state.
            if (ActualizarInventario == true)
            {
                for (var i = 0; i < rowsSeries.Rows.Count; i++)
                {
                    // The master series row with the same article and code changes by the
                    // Actualizados of the document series row, which is the quantity already
                    // applied to stock.
                    Instruccion = "UPDATE S SET S.ExistenciasPiezas " + OperadorMatematico + " C.Actualizados  FROM [Tabla]series" + Tabla + " C INNER JOIN [Tabla]Series S ON S.CodigoArticulo = c.CodigoArticulo AND S.CodigoSerie = C.CodigoSerie  WHERE C.Id = '" + rowsSeries.Rows[i]["Id"].ToString() + "' ";
                    Funcion.RegistroModificado(Instruccion, "", "");

                    if (rowsArticulo["VentaPorCaja"].ToString() == "1")
                    {
                        // Box counts are recomputed only when pieces per box is set and not zero:
                        // 25 pieces at 12 per box give 2 boxes.
                        if (rowsArticulo["PiezasPorCaja"].ToString() != "" && rowsArticulo["PiezasPorCaja"].ToString() != "0.0000")
                        {
                            Instruccion = "UPDATE [Tabla]series SET ExistenciasCajas =FLOOR(ExistenciasPiezas/" + rowsArticulo["PiezasPorCaja"].ToString() + ") WHERE CodigoArticulo = '" + rowsArticulo["Codigo"].ToString() + "' AND CodigoSerie = '" + rowsSeries.Rows[i]["CodigoSerie"].ToString() + "' ";
                            Funcion.RegistroModificado(Instruccion, "", "");
                        }
                    }

                    //RESTRICCION PARA QUE LOS CODIGOS DE SERIE ELIMINADOS NO SE REPITAN
                    if (Tabla == "Compra")
                    {
                        // Purchase series are renamed to "x_x_" plus a random code, which frees
                        // the original code. The master series gets the same new code and state
                        // only when its pieces are exactly zero.
                        Folio.CodigoAleatorio(out CodigoEliminar, 5, CodigoEmpresa);
                        CodigoEliminar = "x_x_" + CodigoEliminar;
                        Instruccion = "UPDATE C SET C.Estado = 'Eliminado', C.CodigoSerie = '" + CodigoEliminar + "' FROM [Tabla]Series" + Tabla + " C WHERE Id = '" + rowsSeries.Rows[i]["Id"].ToString() + "' ";
                        Funcion.RegistroModificado(Instruccion, "", "");

                        // The master series is looked up by the original code still held in
                        // rowsSeries. If none exists, Rows[0] throws to the caller.
                        DataRow rowsSeries1 = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]series  WHERE CodigoSerie = '" + rowsSeries.Rows[i]["CodigoSerie"].ToString() + "'", CodigoEmpresa).Rows[0];
                        if (rowsSeries1["ExistenciasPiezas"].ToString() == "0.0000")
                            Funcion.RegistroModificado("UPDATE [Tabla]series SET CodigoSerie = '" + CodigoEliminar + "', Estado = 'Eliminado' WHERE CodigoSerie = '" + rowsSeries1["CodigoSerie"].ToString() + "' ", "", "");
                    }
                    else
                    {
                        // Other tables only mark the document series as deleted and keep its code.
                        Instruccion = "UPDATE C SET C.Estado = 'Eliminado' FROM [Tabla]Series" + Tabla + " C WHERE Id = '" + rowsSeries.Rows[i]["Id"].ToString() + "' ";
                        Funcion.RegistroModificado(Instruccion, "", "");
                    }
                }
            }

            // Error holds the message from the series lookup, not from the updates that followed
            // it.
            return Error;
        }
    }
}
