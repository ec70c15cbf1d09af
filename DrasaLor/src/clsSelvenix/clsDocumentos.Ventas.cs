/*
 * Copies a source document and its child rows into another document type, applies pending
 * quantities to stock, checks whether a sale still has stock to apply, and cancels documents.
 * CrearVenta gets the folios from AsignarFolios and looks for a target document that already
 * points back to the source. If there is none, InsertarDatos copies the header, active lines,
 * active series and taxes with INSERT…SELECT statements. In both cases CrearVenta then writes the
 * target folio into the source row. RevisarActualizarInventario moves each line's pending quantity
 * into article and series stock, then marks that quantity as applied so a later run does not apply
 * it twice. Cancelar checks for blockers, removes related collections or payments when the user
 * has permission, cancels stamped CFDI documents, and then hands off to Cancelacion.
 */
using Microsoft.Reporting.WebForms;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DrasaLor.clsSelvenix
{
    public partial class clsDocumentos : System.Web.UI.Page
    {
        /// <summary>
        /// Copies the row with Folio = FolioDocumentoInicial from documento+Documento into
        /// documento+DocumentosFinal under the new folio FolioActual. It then copies that
        /// document's desglose, series and impuestos rows in that order, each re-keyed to
        /// FolioActual. Table names are built by concatenation, and only the folio, user,
        /// validation and service values go in as parameters. Instruccion is reassigned before each
        /// of the four executions.
        /// </summary>
        public void InsertarDatos(out string Error, string DocumentosFinal, string Documento, string FolioActual, string EstadoFinal, string Usuario, string ValidacionFinal, string FolioDocumentoInicial, string Folio, string CodigoEmpresa)
        {
            string validacion = "";
            clsFolios clsFolios = new clsFolios();
            string dateFormat = Funcion.DatoConfiguracion("formatoFecha", "", "", "");
            string Servicio = "";
            string FechaEntregado = "1900-01-01";

            // With no validation given, this reads the validation whose Predeterminado is
            // 'Cobranza' for the target document type, formatted as "Id - Validacion". It is
            // stored in NombreValidacion.
            if (ValidacionFinal == "")
                validacion = Funcion.DatoTablas("SELECT CONCAT(Id,' - ' , Validacion) FROM [Tabla]configuracionesvalidacion WHERE Documento = '" + DocumentosFinal + "' AND Predeterminado = 'Cobranza'", CodigoEmpresa);
            else
                validacion = ValidacionFinal;

            // Only Venta targets get a new FolioServicio consecutive, built by
            // clsFolios.Consecutivo from the existing non-empty FolioServicio values. For any
            // other non-Devolucion target, @Servicio is inserted as an empty string.
            if (DocumentosFinal == "Venta")
              Servicio = clsFolios.Consecutivo("documento" + DocumentosFinal, "FolioServicio", "FechaCreacion", "", "", " FolioServicio IS NOT NULL AND FolioServicio <> '' ","","");
            

            Error = "";
            // This is a substring test on the passed-in ValidacionFinal, not on the looked-up
            // validacion. Any text containing the character 5 stamps today as the delivery date;
            // otherwise the 1900-01-01 default is kept.
            if (ValidacionFinal.Contains("5"))
                FechaEntregado = Funcion.FechaActual();

            // The Devolucion branch writes the new folio into FolioDevolucion, keeps the source's
            // FolioVentaCompra and FechaEntregado, and has no FolioServicio column. The other
            // branch writes the new folio into FolioVentaCompra, keeps FolioDevolucion, sets
            // FechaEntregado from the local value formatted with the configured dateFormat, and
            // adds FolioServicio. Both branches set Estado to '' and stamp FechaDocumento,
            // creation and modification with FechaActual.
            if (DocumentosFinal == "Devolucion")
                Instruccion = "INSERT INTO [Tabla]documento" + DocumentosFinal + " (Folio,FolioAleatorio,FolioRecurrente,FolioUnicoDocumentos,FolioCotizacion,FolioVentaCompra,FolioDevolucion,FolioFactura,FolioCredito,FolioSalidaEntrada,FolioNomina,NombreValidacion,FechaDocumento,FechaPrometido,FechaEntregado,FechaVencimiento,FechaNotificacion,CondicionPago,DiasCredito,CodigoPromocion,CodigoMoneda,TipoCambio,DesglosarPrecio,ReceptorFacturacion,SucursalFacturacion,CodigoRemitente,SucursalRemitente,CodigoDestinatario,SucursalDestinatario,Observaciones,CorreoEnvio,CodigoEquipo,DescripcionFallo,SubImporte,DescuentoGeneral,TipoDescuento,DescuentoIndividual,Importe,ImpuestosTrasladados,ImpuestosRetenidos,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,Estado,FechaCreacion,UsuarioCreacion,FechaModificacion,UsuarioModificacion)" +
                "SELECT @FolioActual,FolioAleatorio,FolioRecurrente,FolioUnicoDocumentos,FolioCotizacion,FolioVentaCompra,@FolioActual,FolioFactura,FolioCredito,FolioSalidaEntrada,FolioNomina,@Validacion,'" + Funcion.FechaActual() + "',FechaPrometido,FechaEntregado,FechaVencimiento,FechaNotificacion,CondicionPago,DiasCredito,CodigoPromocion,CodigoMoneda,TipoCambio,DesglosarPrecio,ReceptorFacturacion,SucursalFacturacion,CodigoRemitente,SucursalRemitente,CodigoDestinatario,SucursalDestinatario,Observaciones,CorreoEnvio,CodigoEquipo,DescripcionFallo,SubImporte,DescuentoGeneral,TipoDescuento,DescuentoIndividual,Importe,ImpuestosTrasladados,ImpuestosRetenidos,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,'','" + Funcion.FechaActual() + "',@Usuario,'" + Funcion.FechaActual() + "',@Usuario" +
                "FROM [Tabla]documento" + Documento + " WHERE Folio=@FolioDocumentoInicial ";
            else
                Instruccion = "INSERT INTO [Tabla]documento" + DocumentosFinal + " (Folio,FolioAleatorio,FolioRecurrente,FolioUnicoDocumentos,FolioCotizacion,FolioVentaCompra,FolioDevolucion,FolioFactura,FolioCredito,FolioSalidaEntrada,FolioNomina,NombreValidacion,FechaDocumento,FechaPrometido,FechaEntregado,FechaVencimiento,FechaNotificacion,CondicionPago,DiasCredito,CodigoPromocion,CodigoMoneda,TipoCambio,DesglosarPrecio,ReceptorFacturacion,SucursalFacturacion,CodigoRemitente,SucursalRemitente,CodigoDestinatario,SucursalDestinatario,Observaciones,CorreoEnvio,CodigoEquipo,DescripcionFallo,SubImporte,DescuentoGeneral,TipoDescuento,DescuentoIndividual,Importe,ImpuestosTrasladados,ImpuestosRetenidos,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,Estado,FechaCreacion,UsuarioCreacion,FechaModificacion,UsuarioModificacion, FolioServicio)" +
                "SELECT @FolioActual,FolioAleatorio,FolioRecurrente,FolioUnicoDocumentos,FolioCotizacion,@FolioActual,FolioDevolucion,FolioFactura,FolioCredito,FolioSalidaEntrada,FolioNomina,@Validacion,'" + Funcion.FechaActual() + "',FechaPrometido,'" + Convert.ToDateTime(FechaEntregado).ToString(dateFormat) + "',FechaVencimiento,FechaNotificacion,CondicionPago,DiasCredito,CodigoPromocion,CodigoMoneda,TipoCambio,DesglosarPrecio,ReceptorFacturacion,SucursalFacturacion,CodigoRemitente,SucursalRemitente,CodigoDestinatario,SucursalDestinatario,Observaciones,CorreoEnvio,CodigoEquipo,DescripcionFallo,SubImporte,DescuentoGeneral,TipoDescuento,DescuentoIndividual,Importe,ImpuestosTrasladados,ImpuestosRetenidos,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,'','" + Funcion.FechaActual() + "',@Usuario,'" + Funcion.FechaActual() + "',@Usuario,@Servicio" +
                "FROM [Tabla]documento" + Documento + " WHERE Folio=@FolioDocumentoInicial ";
            // The header insert is the only one of the four that passes the target table name as
            // the second argument. Extra parameters such as @Servicio are supplied even in the
            // Devolucion branch, which does not reference them.
            Funcion.RegistroModificado(Instruccion, "documento" + DocumentosFinal , "", clsConsultasParametros.Parametros("@FolioActual", FolioActual, "@Validacion", validacion, "@Usuario", Usuario, "@Servicio", Servicio, "@FolioDocumentoInicial", FolioDocumentoInicial));


            // Only lines with Estado 'Activo' are copied. Actualizados and Validados are carried
            // over, so quantities already applied to stock on the source stay applied on the copy.
            // For example, a line with Cantidad 10 and Actualizados 10 leaves nothing pending for
            // RevisarActualizarInventario on the new document.
            Instruccion = "INSERT INTO [Tabla]desglose" + DocumentosFinal + "  (FolioDocumento, NumeroArticulo, CodigoArticulo, Cantidad, UnidadMedida, VentaPorCaja, DescripcionComplementaria, ValorUnitario, Descuento,TipoDescuento, SubImporte, Descuentos, Importe, ImpuestosTrasladados, ImpuestosRetenidos, Total, FechaReferencia, Actualizados, Validados, Costo, Tecnico, Estado, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion, ClaveProdServ, ClaveUnidad, NoIdentificacion) " +
            "SELECT  @FolioActual, NumeroArticulo, CodigoArticulo, Cantidad, UnidadMedida, VentaPorCaja, DescripcionComplementaria, ValorUnitario, Descuento,TipoDescuento, SubImporte, Descuentos, Importe, ImpuestosTrasladados, ImpuestosRetenidos, Total,'" + Funcion.FechaActual() + "', Actualizados, Validados, Costo, Tecnico, Estado, '" + Funcion.FechaActual() + "', @Usuario, '" + Funcion.FechaActual() + "', @Usuario, ClaveProdServ, ClaveUnidad, NoIdentificacion FROM [Tabla]desglose" + Documento + " WHERE FolioDocumento=@FolioDocumentoInicial AND Estado = 'Activo' ";
            Funcion.RegistroModificado(Instruccion, "", "", clsConsultasParametros.Parametros("@FolioActual", FolioActual, "@Usuario", Usuario, "@FolioDocumentoInicial", FolioDocumentoInicial));

            // Active series rows are copied with their counters. Unlike the header and lines,
            // UsuarioCreacion and UsuarioModificacion come from the source rows instead of
            // @Usuario, while both dates are reset to now.
            Instruccion = "INSERT INTO [Tabla]series" + DocumentosFinal + "  (FolioDocumento,NumeroArticulo,CodigoArticulo,CodigoSerie,Cantidad,Actualizados,Validados,ValorUnitario,Descuento,TipoDescuento,SubImporte,Descuentos,Importe, ImpuestosTrasladados,ImpuestosRetenidos,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra,Estado,FechaCreacion,UsuarioCreacion,FechaModificacion,UsuarioModificacion) " +
            "SELECT  @FolioActual, NumeroArticulo,CodigoArticulo,CodigoSerie,Cantidad,Actualizados,Validados,ValorUnitario,Descuento,TipoDescuento,SubImporte,Descuentos,Importe, ImpuestosTrasladados, ImpuestosRetenidos,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra,Estado,'" + Funcion.FechaActual() + "',UsuarioCreacion,'" + Funcion.FechaActual() + "',UsuarioModificacion  FROM [Tabla]series" + Documento + " WHERE FolioDocumento = @FolioDocumentoInicial AND Estado = 'Activo' ";
            Funcion.RegistroModificado(Instruccion, "", "", clsConsultasParametros.Parametros("@FolioActual", FolioActual, "@FolioDocumentoInicial", FolioDocumentoInicial));

            // Every tax row of the source folio is copied. There is no Estado filter here, unlike
            // the line and series inserts above.
            Instruccion = "INSERT INTO [Tabla]impuestos" + DocumentosFinal + " (FolioDocumento,NumeroArticulo,CodigoArticulo,CodigoImpuesto,Base,Importe ) SELECT  @FolioActual,NumeroArticulo,CodigoArticulo,CodigoImpuesto,Base,Importe FROM [Tabla]impuestos" + Documento + " WHERE FolioDocumento = @FolioDocumentoInicial";
            Funcion.RegistroModificado(Instruccion, "", "", clsConsultasParametros.Parametros("@FolioActual", FolioActual, "@FolioDocumentoInicial", FolioDocumentoInicial));
        }

        /// <summary>
        /// Returns the folio of the target document linked to the source FolioRegistrado, creating
        /// the target first if it does not exist yet. The optional folio arguments only serve as
        /// inputs to AsignarFolios, which overwrites them through its out parameters, including
        /// Tabla and FolioDocumento.
        /// </summary>
        public string CrearVenta(out string Error, string Documento, string Folio, string DocumentoAnterior, string Estado, string ValidacionFinal, string FolioRegistrado, string FolioRelacionado, string DocumentoRelacionado,
            string FolioAleatorio = "", string FolioUnicoDocumento = "", string FolioCotizacion = "", string FolioVentaCompra = "", string FolioDevolucion = "", string FolioFactura = "", string Tabla = "", string FolioDocumento = "",
            string FolioMostrado = "", string FolioCredito = "", string FolioEntradaSalida = "", string FolioServicio = "", string CodigoEmpresa = "", string Usuario ="")
        {
            Error = "" ;

            DataTable DatosVenta = null;

            // AsignarFolios supplies Tabla, the table searched below, and FolioDocumento, the
            // folio a new document will receive. Its Error is replaced by the lookup that follows.
            AsignarFolios(out Error, out FolioAleatorio, out FolioUnicoDocumento, out FolioCotizacion, out FolioVentaCompra, out FolioDevolucion, out FolioFactura, out FolioCredito,
                out Tabla, out FolioDocumento, out FolioMostrado, out FolioEntradaSalida, out ValidacionFinal, out FolioServicio, Folio, Documento, FolioAleatorio, FolioCotizacion,
                FolioVentaCompra, FolioDevolucion, FolioFactura, FolioCredito, FolioUnicoDocumento, FolioEntradaSalida, ValidacionFinal, FolioServicio, "", "");

            // Searches documento+Tabla for a row whose column named by FolioRelacionado equals
            // FolioRegistrado. That column name is concatenated into the SQL, so it must be a real
            // column of that table.
            DatosVenta = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]documento" + Tabla + " WHERE " + FolioRelacionado + " = @FolioRegistrado ", CodigoEmpresa, clsConsultasParametros.Parametros("@FolioRegistrado", FolioRegistrado));
            // When no linked document exists, this copies DocumentoAnterior's row FolioRegistrado
            // into Documento under FolioDocumento. When one exists, its folio is reused, so
            // calling CrearVenta again for the same source does not insert a duplicate.
            if (DatosVenta.Rows.Count == 0)
                InsertarDatos(out Error, Documento, DocumentoAnterior, FolioDocumento, Estado, Usuario, ValidacionFinal, FolioRegistrado, FolioDocumento, CodigoEmpresa);
            else
            {
                FolioDocumento = DatosVenta.Rows[0]["Folio"].ToString();
            }
            // Runs in both cases and writes the target folio into the source row's
            // DocumentoRelacionado column. This keeps the back-link in place even when the target
            // document was found instead of created.
            Instruccion = "UPDATE [Tabla]documento" + DocumentoAnterior + " SET " + DocumentoRelacionado + "=@FolioDocumento WHERE Folio=@FolioRegistrado ";
            Funcion.RegistroModificado(Instruccion, "", "", clsConsultasParametros.Parametros("@FolioRegistrado", FolioRegistrado, "@FolioDocumento", FolioDocumento));

            return FolioDocumento;
        }

        /// <summary>
        /// Applies each line's unapplied quantity to article stock and series stock, logs an
        /// inventory movement per line, and records the applied amount in Actualizados. Exceptions
        /// thrown inside the try end up as the message in Error, but updates already executed
        /// before the failure stay in place. drEstadoFinal is loaded from configuracionesvalidacion
        /// when the caller passes null.
        /// </summary>
        public void RevisarActualizarInventario(out string Error, string Documento, string EstadoFinal, string Folio, DataRow drEstadoFinal, string CondicionExtra = "",
            string CodigoEmpresa="", string Usuario = "")
        {
            if (drEstadoFinal == null)
                drEstadoFinal = ClsCatalogos.Seleccionar(out Error, EstadoFinal, "configuracionesvalidacion", "Id", "*", "", "");


            Error = "";
            // The pending total is the sum of Cantidad minus the sum of Actualizados over lines
            // not marked 'Eliminado'. For example, lines of 5/0 and 3/3 give 5, so the update
            // runs. A value that Convert.ToDecimal cannot parse throws inside the try below.
            Instruccion = "SELECT SUM(Cantidad)- SUM(Actualizados) AS Actualizar   FROM [Tabla]desglose" + Documento + " WHERE FolioDocumento = @Folio AND Estado  <> 'Eliminado' ";
            string Actualizar = Funcion.DatoTablas(Instruccion, CodigoEmpresa, clsConsultasParametros.Parametros("@Folio", Folio));
            try
            {
                

                DataTable dtSeries = null;
                if (Convert.ToDecimal(Actualizar) > 0)
                {
                    // Sale-type documents subtract from stock. Devolucion, entrada,
                    // facturaproveedor and Compra add to it. The comparison is exact and
                    // case-sensitive, so any other spelling subtracts.
                    string signo = "-=";
                    if (Documento == "Devolucion" || Documento == "entrada" || Documento == "facturaproveedor" || Documento == "Compra") signo = "+=";

                    // Selects active lines joined to their article and skips articles in the
                    // Servicio category. CondicionExtra is appended verbatim, so it must start
                    // with AND. This filter is stricter than the 'Eliminado' exclusion used for
                    // the pending total.
                    DataTable dtArticulo = Funcion.RegistroConsultado(out Error, "SELECT  D.*, A.Existencias,A.Categoria FROM [Tabla]desglose" + Documento + " D INNER JOIN [Tabla]articulos A ON A.Codigo = D.CodigoArticulo WHERE FolioDocumento = @Folio AND D.Estado = 'Activo'  AND A.Categoria <> 'Servicio' " + CondicionExtra, CodigoEmpresa, clsConsultasParametros.Parametros("@Folio", Folio));

                    for (int i = 0; i < dtArticulo.Rows.Count; i++)
                    {
                        // When Validados is positive, the delta is Validados − Actualizados;
                        // otherwise it is Cantidad − Actualizados. For example, Cantidad 10,
                        // Validados 6, Actualizados 2 with "-=" lowers Existencias by 4 and sets
                        // Actualizados to 6. A later run with Validados 10 then moves the
                        // remaining 4.
                        if (Convert.ToDecimal(dtArticulo.Rows[i]["Validados"].ToString()) > 0)
                            Instruccion = "UPDATE a SET a.Existencias " + signo + " Validados-Actualizados FROM [Tabla]articulos a INNER JOIN [Tabla]desglose" + Documento + " d ON a.Codigo = d.CodigoArticulo WHERE d.Id IN ('" + dtArticulo.Rows[i]["Id"].ToString() + "')";
                        else
                            Instruccion = "UPDATE a SET a.Existencias " + signo + " Cantidad-Actualizados FROM [Tabla]articulos a INNER JOIN [Tabla]desglose" + Documento + " d ON a.Codigo = d.CodigoArticulo WHERE d.Id IN ('" + dtArticulo.Rows[i]["Id"].ToString() + "')";
                        // The stock update has to run before Actualizados is changed below. The
                        // delta reads Actualizados, so reversing the two steps would make it zero
                        // and leave stock untouched.
                        Funcion.RegistroModificado(Instruccion, "", "");


                        // Records what was just applied, using the same Validados/Cantidad choice
                        // as the stock update. A rerun then computes a zero delta for this line.
                        if (Convert.ToDecimal(dtArticulo.Rows[i]["Validados"].ToString()) > 0)
                            Instruccion = "UPDATE d SET d.Actualizados = d.Validados FROM  [Tabla]desglose" + Documento + " d WHERE d.Id IN ('" + dtArticulo.Rows[i]["Id"].ToString() + "')";
                        else
                            Instruccion = "UPDATE d SET d.Actualizados = d.Cantidad FROM  [Tabla]desglose" + Documento + " d WHERE d.Id IN ('" + dtArticulo.Rows[i]["Id"].ToString() + "')";
                        Funcion.RegistroModificado(Instruccion, "", "");


                        // The article is read again after the update so the movement log gets the
                        // new stock. The before value comes from dtArticulo, which was queried
                        // before the loop started.
                        DataRow drArticulos = ClsArticulos.Seleccionar(dtArticulo.Rows[i]["CodigoArticulo"].ToString(), "", "*", "Codigo", "", "");

                        // The movement records Cantidad, the line's full quantity, together with
                        // the before and after stock. The description joins EstadoFinal with the
                        // validation name from drEstadoFinal.
                        ClsArticulos.GuardarInventarioMovimientos(out Error, "", Folio, "desglose" + Documento, EstadoFinal + " - " + drEstadoFinal["Validacion"].ToString()
                                  , drEstadoFinal["ValidacionRequerida"].ToString(), Funcion.FechaActual(), "Agregar", dtArticulo.Rows[i]["CodigoArticulo"].ToString(),
                                  dtArticulo.Rows[i]["Existencias"].ToString(), dtArticulo.Rows[i]["Cantidad"].ToString(), drArticulos["Existencias"].ToString(),
                                  "Activo", Funcion.FechaActual(), Usuario, Funcion.FechaActual(), Usuario, "", "", "", false);

                        ClsArticulos.VerificarInventarioInicial(dtArticulo.Rows[i]["CodigoArticulo"].ToString(), "");
                    }

                    // Series rows are processed only inside this pending > 0 block. No Categoria
                    // filter or CondicionExtra is applied to them.
                    dtSeries = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]series" + Documento + " S INNER JOIN [Tabla]articulos A ON A.Codigo = S.CodigoArticulo WHERE FolioDocumento = @Folio AND S.Estado = 'Activo'", CodigoEmpresa, clsConsultasParametros.Parametros("@Folio", Folio));
                    for (int i = 0; i < dtSeries.Rows.Count; i++)
                    {
                        // VentaPorCaja "1" marks a box-sold series. It is used only to decide
                        // whether ExistenciasCajas is recalculated afterwards.
                        string Categoria = "Pieza";
                        if (dtSeries.Rows[i]["VentaPorCaja"].ToString() == "1") Categoria = "Caja";

                        // Adjusts ExistenciasPiezas in the Series master table by the document
                        // series row's Cantidad − Actualizados, using the same sign as the article
                        // stock.
                        Instruccion = "UPDATE S SET S.ExistenciasPiezas " + signo + " C.Cantidad - C.Actualizados FROM [Tabla]series" + Documento + " C INNER JOIN [Tabla]Series S ON S.CodigoArticulo = c.CodigoArticulo AND S.CodigoSerie = C.CodigoSerie "
                        + " WHERE S.CodigoArticulo = '" + dtSeries.Rows[i]["CodigoArticulo"].ToString() + "' AND S.CodigoSerie = '" + dtSeries.Rows[i]["CodigoSerie"].ToString() + "' AND C.FolioDocumento = @Folio ";
                        Funcion.RegistroModificado(Instruccion, "", "", clsConsultasParametros.Parametros("@Folio", Folio));

                        // For InventarioSeries documents, Actualizados is not set to Cantidad. The
                        // series delta is therefore not marked as applied for that document type.
                        if (Documento != "InventarioSeries")
                        {
                            Instruccion = "UPDATE C SET C.Actualizados = C.Cantidad "
                               + " FROM [Tabla]series" + Documento + " C INNER JOIN [Tabla]Series S ON S.CodigoArticulo = c.CodigoArticulo AND S.CodigoSerie = C.CodigoSerie "
                               + " WHERE S.CodigoArticulo = '" + dtSeries.Rows[i]["CodigoArticulo"].ToString() + "' AND S.CodigoSerie = '" + dtSeries.Rows[i]["CodigoSerie"].ToString() + "' AND C.FolioDocumento = @Folio ";
                            Funcion.RegistroModificado(Instruccion, "", "", clsConsultasParametros.Parametros("@Folio", Folio));
                        }
                        if (Categoria == "Caja")
                        {
                            // Skips an empty PiezasPorCaja and its four-decimal zero text, which
                            // avoids dividing by zero. For example, 25 pieces at 12 per box gives
                            // FLOOR(25/12) = 2 boxes.
                            if (dtSeries.Rows[i]["PiezasPorCaja"].ToString() != "" && dtSeries.Rows[i]["PiezasPorCaja"].ToString() != "0.0000")
                            {
                                Instruccion = "UPDATE [Tabla]series SET ExistenciasCajas =FLOOR(ExistenciasPiezas/" + dtSeries.Rows[i]["PiezasPorCaja"].ToString() + ") "
                                + " WHERE CodigoArticulo = '" + dtSeries.Rows[i]["CodigoArticulo"].ToString() + "' AND CodigoSerie = '" + dtSeries.Rows[i]["CodigoSerie"].ToString() + "' ";
                                Funcion.RegistroModificado(Instruccion, "", "");
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { Error = ex.Message; }
        }
        /// <summary>
        /// Returns true when the sale has at least one non-deleted line of category Producto whose
        /// cantidad exceeds actualizados, meaning stock is not fully applied. Any result other than
        /// the exact text "0" returns true. It uses its own local clsAccesoDatos instance.
        /// </summary>
        public bool RestringirCobranza(string FolioDocumento, string CodigoEmpresa)
        {
            clsAccesoDatos Funcion = new clsAccesoDatos();
            Instruccion = "SELECT CASE WHEN COUNT(Id) = '' THEN 0 ELSE COUNT(Id) END FROM [Tabla]desgloseventa D INNER JOIN [Tabla]Articulos A ON A.Codigo = D.CodigoArticulo WHERE D.Estado  <> 'Eliminado' AND cantidad>actualizados AND Categoria = 'Producto' AND FolioDocumento =@FolioDocumento ";
            if (Funcion.DatoTablas(Instruccion, CodigoEmpresa, clsConsultasParametros.Parametros("@FolioDocumento", FolioDocumento)) == "0")
                return false;
            else
                return true;
        }
        /// <summary>
        /// Cancels a document. First it checks blockers and removes active collections or payments
        /// for Venta or Compra. Then it cancels the CFDI if the document is stamped, and only when
        /// Error is empty at the end does it call Cancelacion. An "LP-" prefix is removed from
        /// Documento so the base table name is used.
        /// </summary>
        public void Cancelar(out string Error, string FolioDocumento, string Documento, bool EliminarRelacion, string CodigoEmpresa, string Usuario)
        {
            clsTimbrado Timbrado = new clsTimbrado();
            clsAutorizacion ClsAutorizacion = new clsAutorizacion();
            clsFinanzas ClsFinanzas = new clsFinanzas();

            Error = "";
            string Autorizacion = "";
            string Mensaje = "";

            if (Documento.Contains("LP-")) Documento = Documento.Replace("LP-", "");

            DataRow drDocumento = ClsCatalogos.Seleccionar(out Error, FolioDocumento, "documento" + Documento, "Folio", "*", "", "");


            // A Venta that already has a FolioFactura cannot be cancelled. Active Cobros need the
            // CobrosCancelar permission, which must return "1", before any of them is removed.
            // Without it, nothing is changed.
            if (Documento != "FacturaCliente" && Documento != "CobroCfdi")
            {
                if (Documento == "Venta")
                {
                    if (drDocumento["FolioFactura"].ToString() != "")
                    {
                        Error = "El documento no se puede cancelar por que tiene una factura relacionada";
                        return;
                    }

                    DataTable Dtcobros = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]Cobros WHERE FolioVentaCompra = @FolioDocumento AND Estado <> 'Cancelado'", CodigoEmpresa, clsConsultasParametros.Parametros("@FolioDocumento", FolioDocumento));

                    if (Dtcobros.Rows.Count > 0)
                    {
                        Autorizacion = ClsAutorizacion.ValidaPermiso(Usuario, CodigoEmpresa, "CobrosCancelar", CodigoEmpresa);
                        if (Autorizacion != "1")
                        {
                            Mensaje = "No tiene permisos para Cancelar los cobros relacionado a la " + Documento + ". No se canceló el documento.";
                            Error = Mensaje;
                            return;
                        }
                        for (int i = 0; i < Dtcobros.Rows.Count; i++)
                        {
                            // Each active collection is removed through ClsFinanzas.Eliminar. Its
                            // Error overwrites the previous one, so only the last iteration's
                            // result remains.
                            ClsFinanzas.Eliminar(out Error, Dtcobros.Rows[i]["Folio"].ToString(), "Cobros", "Folio", "", "");

                            string AbonoTotalGrupo = "";
                            // Recalculates the group total without the removed collection. For
                            // example, a group of 100, 50 and 30 becomes 130 after cancelling the
                            // 50. The amount and its text form are written to every non-cancelled
                            // row of the group. An empty or null sum leaves the group unchanged.
                            AbonoTotalGrupo = Funcion.DatoTablas("SELECT SUM(AbonoTotal) AS AbonoTotal FROM [Tabla]Cobros WHERE FolioGrupo = '" + Dtcobros.Rows[i]["FolioGrupo"].ToString() + "' AND Folio <> '" + Dtcobros.Rows[i]["Folio"].ToString() + "' AND Estado <>  'Cancelado'", CodigoEmpresa);
                            if (AbonoTotalGrupo != "" && AbonoTotalGrupo != null)
                            {
                                Funcion.RegistroModificado("UPDATE [Tabla]Cobros SET AbonoTotalGrupo = '" + AbonoTotalGrupo + "', AbonoTotalGrupoLetra = '" + Funcion.CantidadEnLetra(Convert.ToDouble(AbonoTotalGrupo), "") + "' WHERE FolioGrupo = '" + Dtcobros.Rows[i]["FolioGrupo"].ToString() + "' AND Estado <>  'Cancelado'", "", "");
                            }
                        }
                    }
                }
                else if (Documento == "Compra")
                {
                    // Same flow as for Venta, applied to Pagos with the PagosCancelar permission
                    // for Compra documents. Compra has no check for a related invoice.
                    DataTable Dtpagos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]Pagos WHERE FolioVentaCompra = @FolioDocumento AND Estado <> 'Cancelado'", CodigoEmpresa, clsConsultasParametros.Parametros("@FolioDocumento", FolioDocumento));

                    if (Dtpagos.Rows.Count > 0)
                    {
                        Autorizacion = ClsAutorizacion.ValidaPermiso(Usuario, CodigoEmpresa, "PagosCancelar", CodigoEmpresa);
                        if (Autorizacion != "1")
                        {
                            Mensaje = "No tiene permisos para Cancelar los pagos relacionado a la " + Documento + ". No se canceló el documento.";
                            Error = Mensaje;
                            return;
                        }
                        for (int i = 0; i < Dtpagos.Rows.Count; i++)
                        {
                            ClsFinanzas.Eliminar(out Error, Dtpagos.Rows[i]["Folio"].ToString(), "Pagos", "Folio", "", "");

                            string AbonoTotalGrupo = "";
                            AbonoTotalGrupo = Funcion.DatoTablas("SELECT SUM(AbonoTotal) AS AbonoTotal FROM [Tabla]Pagos WHERE FolioGrupo = '" + Dtpagos.Rows[i]["FolioGrupo"].ToString() + "' AND Folio <> '" + Dtpagos.Rows[i]["Folio"].ToString() + "' AND Estado <>  'Cancelado'", CodigoEmpresa);
                            if (AbonoTotalGrupo != "" && AbonoTotalGrupo != null)
                            {
                                Funcion.RegistroModificado("UPDATE [Tabla]Pagos SET AbonoTotalGrupo = '" + AbonoTotalGrupo + "', AbonoTotalGrupoLetra = '" + Funcion.CantidadEnLetra(Convert.ToDouble(AbonoTotalGrupo), "") + "' WHERE FolioGrupo = '" + Dtpagos.Rows[i]["FolioGrupo"].ToString() + "' AND Estado <>  'Cancelado'", "", "");
                            }
                        }
                    }
                }
            }
           

            // Only documents in state Timbrado or Prueba go through CancelaCFDI. If it succeeds,
            // Estado becomes 'Cancelado' here, and only Timbrado documents get the cancellation
            // acknowledgment through EnviarAcuse.
            if (Documento == "CobroCfdi" || Documento == "CreditoCliente")
            {
                if (drDocumento["Estado"].ToString() == "Timbrado" || drDocumento["Estado"].ToString() == "Prueba")
                {
                    Timbrado.CancelaCFDI(out Error, FolioDocumento, Documento, "", "");
                    if (Error == "")
                        Funcion.RegistroModificado("UPDATE [Tabla]documento" + Documento + " SET Estado = 'Cancelado' WHERE Folio = @FolioDocumento", "", "", clsConsultasParametros.Parametros("@FolioDocumento", FolioDocumento));
                    if (Error == "" && drDocumento["Estado"].ToString() == "Timbrado")
                    {
                        clsImprimirCFDI clsImprimirCFDI = new clsImprimirCFDI();
                        clsImprimirCFDI.EnviarAcuse(out Error, FolioDocumento, Documento, "acusecancelacion", "", "NO", "", "", "", "", "");
                    }
                }
              
            }
            else
            {
                // Looks for non-cancelled payment complements tied, through active cobros and the
                // sale, to the invoice whose folio is FolioDocumento. If any are found, the
                // document is refused.
                DataTable dtfacturapago = Funcion.RegistroConsultado(out Error, @"SELECT F.FolioCobrocfdi FROM [Tabla]cobroscfdi F INNER JOIN [Tabla]cobros C ON C.FOLIO = F.FolioCobro  INNER JOIN [Tabla]documentoventa V ON V.Folio = c.FolioVentaCompra  LEFT JOIN [Tabla]documentofacturacliente I ON I.Folio = V.FolioFactura  LEFT JOIN [Tabla]cfdiemitidos O ON O.FolioFactura = I.Folio INNER JOIN [Tabla]documentocobrocfdi D ON D.Folio = f.FolioCobrocfdi AND D.Estado <> 'Cancelado'  WHERE I.Folio = @FolioDocumento AND C.Estado <> 'Cancelado'", CodigoEmpresa, clsConsultasParametros.Parametros("@FolioDocumento", FolioDocumento));
                if (dtfacturapago.Rows.Count == 0)
                {
                    if (drDocumento["Estado"].ToString() == "Timbrado" || drDocumento["Estado"].ToString() == "Prueba")
                    {
                        // CancelaCFDI runs only for Timbrado or Prueba documents. This branch does
                        // not change Estado itself.
                        Timbrado.CancelaCFDI(out Error, FolioDocumento, Documento, "", "");
                        if (Error == "" && drDocumento["Estado"].ToString() == "Timbrado")
                        {
                            clsImprimirCFDI clsImprimirCFDI = new clsImprimirCFDI();
                        }
                    }
                }
                else
                    Error = "No se puede cancelar facturas con complemento de pagos emitidos";
            }

            // This particular error text is treated as no error, so Cancelacion still runs.
            if (Error.Contains("No se puede implementar el método o la operación.")) Error = "";
            // Cancelacion receives the Estado read at the start, before any update in this method.
            // A CobroCfdi that was just cancelled therefore still passes Timbrado or Prueba.
            if (Error == "")
                Cancelacion(out Error, drDocumento["Estado"].ToString(), Documento, FolioDocumento, EliminarRelacion, CodigoEmpresa, Usuario);
        }

        /// <summary>
        /// Only clears Error. Every call returns an empty Error, whatever the arguments.
        /// </summary>
        public void Comprobarcfdi(out string Error, string FolioDocumento, string Documento)
        {
            Error = "";
        }
    }
}
