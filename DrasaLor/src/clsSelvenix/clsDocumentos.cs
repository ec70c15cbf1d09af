/*
 * Saves document headers and line items to tables whose names are built from the text in
 * Documento, such as [Tabla]documento plus that suffix. GuardarDocumento writes a whole header
 * from values joined into the SQL text. Guardar loads the emitter's company row, runs
 * ComprobarDatos to validate the data and possibly pick a new folio, then inserts or updates with
 * parameters and copies Serie+Folio onto the documentoservicio rows grouped under the document.
 * AgregarArticulo inserts one line item and can adjust stock, CalculoRapidoImportes works out a
 * line amount with its taxes and passes it to RevisarCredito, and CalcularImportesVenta recomputes
 * a stored line's amounts in SQL. Methods that build SQL put it in the shared field Instruccion
 * just before running it, so that field holds only the most recent statement. Results come back
 * through an out string Error, where empty means success.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;

namespace DrasaLor.clsSelvenix
{
    public partial class clsDocumentos : System.Web.UI.Page
    {
        // Definición de Variables
        string Instruccion;
        #region Selvenix

        #region SelvenixFacturacion

        /// <summary>
        /// Writes one header row to [Tabla]documento plus Documento. When VarFolio is empty or null
        /// it inserts; otherwise it updates the row whose Folio equals VarFolio, so Folio can carry
        /// a new value for that row. Every value is placed inside single quotes in the SQL text.
        /// Each date string is parsed with Convert.ToDateTime and rewritten with the configured
        /// pattern. The update leaves FechaCreacion and UsuarioCreacion untouched. The return value
        /// is the same text placed in Error: empty on success, otherwise the exception message.
        /// </summary>
        public string GuardarDocumento(out string Error, string Folio, string FolioAleatorio, string FolioRecurrente, string FolioUnicoDocumentos, string FolioCotizacion, string FolioVentaCompra, string FolioDevolucion, string FolioFactura, string FolioCredito, string FolioSalidaEntrada,
                string FolioNomina, string NombreValidacion, string FechaDocumento, string FechaPrometido, string FechaEntregado, string FechaVencimiento, string FechaNotificacion,
                string CondicionPago, string DiasCredito, string CodigoPromocion, string CodigoMoneda, string TipoCambio,
                string DesglosarPrecio, string ReceptorFacturacion, string SucursalFacturacion, string CodigoRemitente,
                string SucursalRemitente, string CodigoDestinatario, string SucursalDestinatario, string Observaciones, string CorreoEnvio, string CodigoEquipo, string DescripcionFallo, string SubImporte,
                string DescuentoGeneral, string TipoDescuento, string DescuentoIndividual, string Importe, string ImpuestosTrasladados,
                string ImpuestosRetenidos, string Total, string Abonos, string Devoluciones, string Intereses,
                string Saldo, string TotalLetra, string Adicional1, string Adicional2, string Adicional3, string Adicional4, string Adicional5, string Estado, string FechaCreacion, string UsuarioCreacion, string FechaModificacion, string UsuarioModificacion, string Documento, string VarFolio, string Vendedor)
        {
            // Starts empty so a statement that runs without an exception reports success.
            Error = "";
            // The pattern read under the key formatoFecha formats every date written below, in
            // both the insert and the update text.
            string formatoFecha = Funcion.DatoConfiguracion("formatoFecha", "", "", "");
            // Convert.ToDateTime("") throws a FormatException, so an empty delivery or
            // notification date becomes a fixed default date. The other date arguments get no
            // default and must parse, or the method throws before reaching the try block.
            if (FechaEntregado == null || FechaEntregado == "") FechaEntregado = "1900/01/01";
            if (FechaNotificacion == null || FechaNotificacion == "") FechaNotificacion = "1900/01/01";
            // VarFolio chooses the mode and, in the update, is the WHERE key, matched against the
            // stored Folio rather than an Id.
            if (VarFolio == "" || VarFolio == null)
                Instruccion = "INSERT INTO [Tabla]documento" + Documento + " (Folio,FolioAleatorio,FolioRecurrente,FolioUnicoDocumentos,FolioCotizacion,FolioVentaCompra,FolioDevolucion,FolioFactura,FolioCredito,FolioSalidaEntrada,FolioNomina,NombreValidacion,FechaDocumento,FechaPrometido,FechaEntregado,FechaVencimiento,FechaNotificacion," +
                    "CondicionPago,DiasCredito,CodigoPromocion,CodigoMoneda,TipoCambio,DesglosarPrecio,ReceptorFacturacion,SucursalFacturacion,CodigoRemitente,SucursalRemitente,CodigoDestinatario,SucursalDestinatario,Observaciones,CorreoEnvio,CodigoEquipo,DescripcionFallo,SubImporte," +
                    "DescuentoGeneral,TipoDescuento,DescuentoIndividual,Importe,ImpuestosTrasladados,ImpuestosRetenidos,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,Estado,FechaCreacion,UsuarioCreacion,FechaModificacion,UsuarioModificacion,Vendedor) VALUES ('" +
                    Folio + "','" + FolioAleatorio + "','" + FolioRecurrente + "','" + FolioUnicoDocumentos + "','" + FolioCotizacion + "','" + FolioVentaCompra + "','" + FolioDevolucion + "','" + FolioFactura + "','" + FolioCredito + "','" + FolioSalidaEntrada + "','" +
                    FolioNomina + "','" + NombreValidacion + "','" + Convert.ToDateTime(FechaDocumento).ToString(formatoFecha) + "','" + Convert.ToDateTime(FechaPrometido).ToString(formatoFecha) +
                    "','" + Convert.ToDateTime(FechaEntregado).ToString(formatoFecha) + "','" + Convert.ToDateTime(FechaVencimiento).ToString(formatoFecha) + "','" + Convert.ToDateTime(FechaNotificacion).ToString(formatoFecha) + "','" +
                    CondicionPago + "','" + DiasCredito + "','" + CodigoPromocion + "','" + CodigoMoneda + "','" + TipoCambio + "','" + DesglosarPrecio + "','" + ReceptorFacturacion + "','" + SucursalFacturacion + "','" + CodigoRemitente + "','" +
                    SucursalRemitente + "','" + CodigoDestinatario + "','" + SucursalDestinatario + "','" + Observaciones + "','" + CorreoEnvio + "','" + CodigoEquipo + "','" + DescripcionFallo + "','" + SubImporte + "','" +
                    DescuentoGeneral + "','" + TipoDescuento + "','" + DescuentoIndividual + "','" + Importe + "','" + ImpuestosTrasladados + "','" + ImpuestosRetenidos + "','" + Total + "','" + Abonos + "','" + Devoluciones + "','" +
                    Intereses + "','" + Saldo + "','" + TotalLetra + "','" + Adicional1 + "','" + Adicional2 + "','" + Adicional3 + "','" + Adicional4 + "','" + Adicional5 + "','" + Estado + "','" + Convert.ToDateTime(FechaCreacion).ToString(formatoFecha) + "','" + UsuarioCreacion + "','" + Convert.ToDateTime(FechaModificacion).ToString(formatoFecha) + "','" + UsuarioModificacion + "','" + Vendedor + "')";
            else
                Instruccion = "UPDATE [Tabla]documento" + Documento + " SET  Folio='" + Folio + "',FolioAleatorio='" + FolioAleatorio + "',FolioRecurrente=' " + FolioRecurrente + "',FolioUnicoDocumentos=' " +
                    FolioUnicoDocumentos + "',FolioCotizacion=' " + FolioCotizacion + "',FolioVentaCompra=' " + FolioVentaCompra + "',FolioDevolucion=' " + FolioDevolucion + "',FolioFactura=' " + FolioFactura + "',FolioCredito=' " + FolioCredito + "',FolioSalidaEntrada=' " + FolioSalidaEntrada + "',FolioNomina=' " + FolioNomina + "',NombreValidacion=' " + NombreValidacion + "',FechaDocumento=' " +
                    Convert.ToDateTime(FechaDocumento).ToString(formatoFecha) + "',FechaPrometido=' " + Convert.ToDateTime(FechaPrometido).ToString(formatoFecha) + "',FechaEntregado=' " + Convert.ToDateTime(FechaEntregado).ToString(formatoFecha) + "',FechaVencimiento=' " +
                    Convert.ToDateTime(FechaVencimiento).ToString(formatoFecha) + "',FechaNotificacion=' " + Convert.ToDateTime(FechaNotificacion).ToString(formatoFecha) + "',CondicionPago=' " + CondicionPago + "',DiasCredito=' " + DiasCredito +
                    "',CodigoPromocion=' " + CodigoPromocion + "',CodigoMoneda=' " + CodigoMoneda + "',TipoCambio=' " + TipoCambio + "',DesglosarPrecio=' " + DesglosarPrecio + "',ReceptorFacturacion=' " + ReceptorFacturacion +
                    "',SucursalFacturacion=' " + SucursalFacturacion + "',CodigoRemitente=' " + CodigoRemitente + "',SucursalRemitente=' " + SucursalRemitente + "',CodigoDestinatario=' " + CodigoDestinatario +
                    "',SucursalDestinatario=' " + SucursalDestinatario + "',Observaciones=' " + Observaciones + "',CorreoEnvio=' " + CorreoEnvio +  "',CodigoEquipo=' " + CodigoEquipo + "',DescripcionFallo=' " + DescripcionFallo +
                    "',SubImporte=' " + SubImporte + "',DescuentoGeneral=' " +  DescuentoGeneral + "',TipoDescuento=' " + TipoDescuento + "',DescuentoIndividual=' " + DescuentoIndividual +
                    "',Importe=' " + Importe + "',ImpuestosTrasladados=' " + ImpuestosTrasladados + "',ImpuestosRetenidos=' " + ImpuestosRetenidos + "',Total=' " + Total +
                    "',Abonos=' " + Abonos + "',Devoluciones=' " + Devoluciones + "',Intereses=' " + Intereses + "',Saldo=' " + Saldo + "',TotalLetra=' " + TotalLetra +
                    "',Adicional1=' " + Adicional1 + "',Adicional2=' " + Adicional2 + "',Adicional3=' " + Adicional3 + "',Adicional4=' " + Adicional4 + "',Adicional5=' " + Adicional5 +
                    "',Estado=' " + Estado + "',FechaModificacion=' " + Convert.ToDateTime(FechaModificacion).ToString(formatoFecha) + "',UsuarioModificacion=' " + UsuarioModificacion + "',Vendedor=' " + Vendedor + "' WHERE Folio = '" + VarFolio + "' ";

            // Only the call below is guarded. Date parsing errors above escape to the caller.
            try
            {
                // The statement is run with empty second and third arguments; its return value is
                // not used here.
                Funcion.RegistroModificado(Instruccion, "", "");
            }
            catch (Exception ex)
            {
                // The caller sees the message both here and in the return value.
                Error = ex.Message;
            }
            return Error;
        }

        #endregion

        #region OpraFacturaVenta

        /// <summary>
        /// Metodo para comprobar los datos del documento Universal. (Factura, presupuesto, Orden de compra con retencion, OPM...)
        /// </summary>
        /// <param name="Error"></param>
        /// <param name="Serie"></param>
        /// <param name="Folio"></param>
        /// <param name="Fecha"></param>
        /// <param name="FormaDePago"></param>
        /// <param name="TipoCambio"></param>
        /// <param name="Moneda"></param>
        /// <param name="MetodoDePago"></param>
        /// <param name="NumCtaPago"></param>
        /// <param name="EstadoDocumento"></param>
        /// <param name="RfcReceptor"></param>
        /// <param name="PaisReceptor"></param>
        /// <param name="CorreoEnvio"></param>
        /// <param name="LugarExpedicion"></param>
        /// <param name="Documento"></param>
        protected void ComprobarDatos(out string Error, out string FolioNuevo, string Id, string Serie, string Folio, string Fecha,
            string FormaDePago, string TipoCambio, string Moneda, string MetodoDePago, string NumCtaPago, string EstadoDocumento, string RfcReceptor, string PaisReceptor,
             string CorreoEnvio, string LugarExpedicion, string Documento, string IdEmisor, string RfcEmisor, string RazonSocialEmisor,
            string CalleEmisor, string MunicipioEmisor, string EstadoEmisor, string PaisEmisor, string CodigoPostalEmisor, string PaisExpedidoEn, string RegimenFiscal,string CodigoEmpresa)
        {
            // FolioNuevo starts as the caller's folio and changes only in the new-document branch.
            // Error is set before each check, so an early return leaves the message of the check
            // that failed. Only reaching the end clears it.
            FolioNuevo = Folio;
            Error = "Estos campos son obligatorios: Serie, Folio, Fecha, Forma de Pago, Tipo de Cambio, Moneda, Lugar de Expedicion.";
            // Fields are compared only with the empty string, so the check depends on callers
            // passing empty text for a missing value.
            if (Serie == "" || Folio == "" || Fecha == "" || FormaDePago == "" || TipoCambio == "" || Moneda == "" || LugarExpedicion == "") return;
            Error = "El Correo de quien recibe el documento esta ingresado de forma incorrecta.";
            // The email address is optional. It is validated only when given.
            if (CorreoEnvio != "") if (Funcion.CorreoValido(CorreoEnvio) == false) return;
            Error = "Falta alguno de los datos de su Empresa, verifíquelo en el catálogo de empresas.";
            // These values come from the company catalog row loaded by Guardar. All must be
            // non-empty before a document can be saved.
            if (RegimenFiscal == "" || RfcEmisor == "" || RazonSocialEmisor == "" || CalleEmisor == "" || CalleEmisor == "" || MunicipioEmisor == "" ||
                  EstadoEmisor == "" || PaisEmisor == "" || CodigoPostalEmisor == "" || PaisExpedidoEn == "") return;
            Error = "El RFC de su cliente esta incorrectamente capturado o falta indicar el Pais";
            // The receptor RFC must be 12 or 13 characters long. For example, a 13-character value
            // passes and an 11-character one fails. A country is also required.
            if (RfcReceptor.Length < 12 || RfcReceptor.Length > 13 || PaisReceptor == "") return;
            Error = "El método de pago fue indicado mediante un movimiento bancario, debes indicar los últimos cuatro dígitos de la cuenta bancaria usada para pagar este comprobante fiscal.";
            // Any payment method other than the three exact, case-sensitive names listed needs
            // NumCtaPago. For example, "Transferencia" with an empty NumCtaPago fails here.
            if (MetodoDePago != "Efectivo" && MetodoDePago != "NA" && MetodoDePago != "No identificado") if (NumCtaPago == "") return;
            Error = "No puedes modificar un documento Timbrado o Cancelado.";
            // Documents in either final state are locked against changes.
            if (EstadoDocumento == "Cancelado" || EstadoDocumento == "Timbrado") return;
            // An empty Id means the document is new and has no row yet.
            if (Id == "")
            {
                // Looks for an existing row with the same emitter, series and folio. IdEmisor is
                // placed without quotes, so it must be numeric text for the SQL to parse.
                Instruccion = "SELECT Folio FROM [Tabla]documento" + Documento + " WHERE IdEmisor="+ IdEmisor + " AND Serie='" + Serie + "' AND Folio='" + Folio + "'";
                // A clash on a new document is not an error. The folio is replaced by a
                // consecutive one, and the method still reaches the end and clears Error.
                if (Funcion.DatoTablas(Instruccion, CodigoEmpresa) != "")
                {
                    clsFolios ClaseFolios = new clsFolios();
                    // The consecutive folio is requested for the same document table, using its
                    // Folio and Id columns. Its result is what Guardar then saves.
                    FolioNuevo = ClaseFolios.Consecutivo("documento" + Documento, "Folio", "Id", "", "", "", "", "");
                }
            }
            else
            {
                // For an existing document a duplicate folio is an error. The Id != filter
                // excludes the row being edited, so saving it with its own folio unchanged passes.
                Error = "El folio " + Folio + " ya existe.";
                Instruccion = "SELECT Folio FROM [Tabla]documento" + Documento + " WHERE IdEmisor=" + IdEmisor +" AND Serie='" + Serie + "' AND Folio='" + Folio + "' AND Id != " + Id;
                // Returning here keeps the "ya existe" message in Error.
                if (Funcion.DatoTablas(Instruccion, CodigoEmpresa) != "") return;
            }
            // Reaching this line means every check passed.
            Error = "";
        }

        /// <summary>
        /// Metodo que crea o actualiza un documento
        /// </summary>
        /// <param name="Error"></param>
        /// <param name="IdRegistrado"></param>
        /// <param name="FolioRegistrado"></param>
        /// <param name="Id"></param>
        /// <param name="Grupo"></param>
        /// <param name="TipoDescuento"></param>
        /// <param name="PrecioPreferente"></param>
        /// <param name="CorreoEnvio"></param>
        /// <param name="CampoAdicional1"></param>
        /// <param name="CampoAdicional2"></param>
        /// <param name="CampoAdicional3"></param>
        /// <param name="CampoAdicional4"></param>
        /// <param name="CampoAdicional5"></param>
        /// <param name="Serie"></param>
        /// <param name="Folio"></param>
        /// <param name="Fecha"></param>
        /// <param name="FormaDePago"></param>
        /// <param name="CondicionesDePago"></param>
        /// <param name="MotivoDescuento"></param>
        /// <param name="TipoCambio"></param>
        /// <param name="Moneda"></param>
        /// <param name="MetodoDePago"></param>
        /// <param name="TipoDeComprobante"></param>
        /// <param name="IdEmisor"></param>
        /// <param name="Documento"></param>
        /// <param name="EstadoDocumento"></param>
        /// <param name="TipoReceptor"></param>
        /// <param name="IdReceptor"></param>
        /// <param name="RfcReceptor"></param>
        /// <param name="CodigoReceptor"></param>
        /// <param name="NombreEmpresaReceptor"></param>
        /// <param name="RazonSocialReceptor"></param>
        /// <param name="CalleReceptor"></param>
        /// <param name="NoExteriorReceptor"></param>
        /// <param name="NoInteriorReceptor"></param>
        /// <param name="ColoniaReceptor"></param>
        /// <param name="LocalidadReceptor"></param>
        /// <param name="ReferenciaReceptor"></param>
        /// <param name="MunicipioReceptor"></param>
        /// <param name="EstadoReceptor"></param>
        /// <param name="PaisReceptor"></param>
        /// <param name="CodigoPostalReceptor"></param>
        /// <param name="TelefonoReceptor"></param>
        /// <param name="TipoDestinatario"></param>
        /// <param name="RfcDestinatario"></param>
        /// <param name="CodigoDestinatario"></param>
        /// <param name="NombreEmpresaDestinatario"></param>
        /// <param name="RazonSocialDestinatario"></param>
        /// <param name="CalleDestinatario"></param>
        /// <param name="NoExteriorDestinatario"></param>
        /// <param name="NoInteriorDestinatario"></param>
        /// <param name="ColoniaDestinatario"></param>
        /// <param name="LocalidadDestinatario"></param>
        /// <param name="ReferenciaDestinatario"></param>
        /// <param name="MunicipioDestinatario"></param>
        /// <param name="EstadoDestinatario"></param>
        /// <param name="PaisDestinatario"></param>
        /// <param name="CodigoPostalDestinatario"></param>
        /// <param name="TelefonoDestinatario"></param>
        /// <param name="LugarExpedicion"></param>
        /// <param name="NumCtaPago"></param>
        public void Guardar(out string Error, out string IdRegistrado, out string FolioRegistrado, string Id, string Grupo, string TipoDescuento, string PrecioPreferente,
            string CorreoEnvio, string CampoAdicional1, string CampoAdicional2, string CampoAdicional3, string CampoAdicional4,
              string CampoAdicional5, string Serie, string Folio, string Fecha, string FormaDePago, string CondicionesDePago,
             string MotivoDescuento, string TipoCambio, string Moneda, string MetodoDePago, string TipoDeComprobante, string IdEmisor,
             string Documento, string EstadoDocumento, string TipoReceptor, string IdReceptor, string RfcReceptor, string CodigoReceptor, string NombreEmpresaReceptor, string RazonSocialReceptor,
             string CalleReceptor, string NoExteriorReceptor, string NoInteriorReceptor, string ColoniaReceptor, string LocalidadReceptor, string ReferenciaReceptor,
             string MunicipioReceptor, string EstadoReceptor, string PaisReceptor, string CodigoPostalReceptor, string TelefonoReceptor, string TipoDestinatario,
             string RfcDestinatario, string CodigoDestinatario, string NombreEmpresaDestinatario, string RazonSocialDestinatario, string CalleDestinatario, string NoExteriorDestinatario,
             string NoInteriorDestinatario, string ColoniaDestinatario, string LocalidadDestinatario, string ReferenciaDestinatario,
             string MunicipioDestinatario, string EstadoDestinatario, string PaisDestinatario, string CodigoPostalDestinatario, string TelefonoDestinatario,
             string LugarExpedicion, string NumCtaPago, string DesglosarPrecio,string CodigoEmpresa)
        {
            // The emitter's data comes from the company catalog, not from the caller. Rows[0]
            // requires at least one row for IdEmisor, or an exception is thrown before validation
            // and outside the try.
            clsEmpresas ClaseEmpresas = new clsEmpresas();
            DataRow DR = ClaseEmpresas.Seleccionar(IdEmisor, CodigoEmpresa).Rows[0];
            // The out values start as the inputs, so a failed validation returns them unchanged.
            IdRegistrado = Id;
            FolioRegistrado = Folio;
            // Folio is both passed in and received as the out folio. If ComprobarDatos assigns a
            // consecutive folio, Folio holds it from here on. The company's Pais is passed both as
            // the emitter country and as PaisExpedidoEn, and the parameters below repeat that.
            ComprobarDatos(out Error, out Folio, Id, Serie, Folio, Fecha, FormaDePago, TipoCambio, Moneda, MetodoDePago, NumCtaPago, EstadoDocumento, RfcReceptor, PaisReceptor, CorreoEnvio,
                LugarExpedicion, Documento, IdEmisor, DR["Rfc"].ToString(), DR["RazonSocial"].ToString(), DR["Calle"].ToString(),
                DR["Municipio"].ToString(), DR["Estado"].ToString(), DR["Pais"].ToString(), DR["CodigoPostal"].ToString(),
                DR["Pais"].ToString(), DR["RegimenFiscal"].ToString(), CodigoEmpresa);
            // Validation failed, so nothing is written and Error holds the validation message.
            if (Error != "") return;
            try
            {
                // The date is reformatted before it becomes the @Fecha parameter.
                Fecha = Funcion.FechaFormateada(Fecha);
                // One parameter array serves both the insert and the update. @Id is included even
                // for a new document, whose insert text does not use it. Emitter values are read
                // from the company row DR.
                SqlParameter[] Parametros = clsConsultasParametros.Parametros("@TipoDescuento", TipoDescuento, "@PrecioPreferente", PrecioPreferente, "@CorreoEnvio", CorreoEnvio, "@CampoAdicional1", CampoAdicional1,
                        "@CampoAdicional2", CampoAdicional2, "@CampoAdicional3", CampoAdicional3, "@CampoAdicional4", CampoAdicional4, "@CampoAdicional5", CampoAdicional5,
                        "@Serie", Serie, "@Folio", Folio, "@Fecha", Fecha, "@FormaDePago", FormaDePago,
                        "@CondicionesDePago", CondicionesDePago, "@MotivoDescuento", MotivoDescuento, "@TipoCambio", TipoCambio, "@Moneda", Moneda,
                        "@MetodoDePago", MetodoDePago, "@TipoDeComprobante", TipoDeComprobante, "@IdEmisor", IdEmisor, "@RfcEmisor", DR["Rfc"],
                        "@RazonSocialEmisor", DR["RazonSocial"], "@CalleEmisor", DR["Calle"], "@NoExteriorEmisor", DR["NoExterior"], "@NoInteriorEmisor", DR["NoInterior"],
                        "@ColoniaEmisor", DR["Colonia"], "@LocalidadEmisor", DR["Localidad"], "@ReferenciaEmisor", DR["Referencia"], "@MunicipioEmisor", DR["Municipio"],
                        "@EstadoEmisor", DR["Estado"], "@PaisEmisor", DR["Pais"], "@CodigoPostalEmisor", DR["CodigoPostal"], "@TelefonoEmisor", DR["Telefono"],
                        "@PaisExpedidoEn", DR["Pais"], "@TipoReceptor", TipoReceptor, "@IdReceptor", IdReceptor, "@RfcReceptor", RfcReceptor,
                        "@CodigoReceptor", CodigoReceptor, "@NombreEmpresaReceptor", NombreEmpresaReceptor, "@RazonSocialReceptor", RazonSocialReceptor, "@CalleReceptor", CalleReceptor,
                        "@NoExteriorReceptor", NoExteriorReceptor, "@NoInteriorReceptor", NoInteriorReceptor, "@ColoniaReceptor", ColoniaReceptor, "@LocalidadReceptor", LocalidadReceptor,
                        "@ReferenciaReceptor", ReferenciaReceptor, "@MunicipioReceptor", MunicipioReceptor, "@EstadoReceptor", EstadoReceptor, "@PaisReceptor", PaisReceptor,
                        "@CodigoPostalReceptor", CodigoPostalReceptor, "@TelefonoReceptor", TelefonoReceptor, "@TipoDestinatario", TipoDestinatario, "@RfcDestinatario", RfcDestinatario,
                        "@NombreEmpresaDestinatario", NombreEmpresaDestinatario, "@RazonSocialDestinatario", RazonSocialDestinatario, "@CalleDestinatario", CalleDestinatario, "@NoExteriorDestinatario", NoExteriorDestinatario,
                        "@NoInteriorDestinatario", NoInteriorDestinatario, "@ColoniaDestinatario", ColoniaDestinatario, "@CodigoDestinatario", CodigoDestinatario, "@LocalidadDestinatario", LocalidadDestinatario,
                        "@ReferenciaDestinatario", ReferenciaDestinatario, "@MunicipioDestinatario", MunicipioDestinatario, "@EstadoDestinatario", EstadoDestinatario, "@PaisDestinatario", PaisDestinatario,
                        "@CodigoPostalDestinatario", CodigoPostalDestinatario, "@TelefonoDestinatario", TelefonoDestinatario, "@LugarExpedicion", LugarExpedicion, "@NumCtaPago", NumCtaPago,
                        "@RegimenFiscal", DR["RegimenFiscal"], "@DesglosarPrecio", DesglosarPrecio, "@Id", Id);
                // An empty Id means insert; otherwise the row with that Id is updated.
                if (Id == "")
                {
                    // Preset so that if an exception occurs, the catch prefixes its message with
                    // this text.
                    Error = "Error al crear el documento.";
                    // The column list and the VALUES list are in the same order, including
                    // @CodigoDestinatario after the Colonia field. Both must be changed together.
                    // Version is written as a fixed literal in both insert and update.
                    Instruccion = "INSERT INTO [Tabla]documento" + Documento + " (TipoDescuento,PrecioPreferente,CorreoEnvio,CampoAdicional1,CampoAdicional2,CampoAdicional3,CampoAdicional4,CampoAdicional5," +
                    "Version,Serie,Folio,Fecha,FormaDePago,CondicionesDePago,MotivoDescuento,TipoCambio,Moneda,MetodoDePago,TipoDeComprobante,IdEmisor," +
                    "RfcEmisor,RazonSocialEmisor,CalleEmisor,NoExteriorEmisor,NoInteriorEmisor,ColoniaEmisor,LocalidadEmisor,ReferenciaEmisor,MunicipioEmisor,EstadoEmisor,PaisEmisor,CodigoPostalEmisor,TelefonoEmisor,PaisExpedidoEn,TipoReceptor,IdReceptor," +
                   "RfcReceptor,CodigoReceptor,NombreEmpresaReceptor,RazonSocialReceptor,CalleReceptor,NoExteriorReceptor,NoInteriorReceptor,ColoniaReceptor,LocalidadReceptor,ReferenciaReceptor,MunicipioReceptor,EstadoReceptor,PaisReceptor,CodigoPostalReceptor,TelefonoReceptor," +
                   "TipoDestinatario,RfcDestinatario,NombreEmpresaDestinatario,RazonSocialDestinatario,CalleDestinatario,NoExteriorDestinatario,NoInteriorDestinatario,ColoniaDestinatario,CodigoDestinatario,LocalidadDestinatario,ReferenciaDestinatario,MunicipioDestinatario,EstadoDestinatario,PaisDestinatario,CodigoPostalDestinatario,TelefonoDestinatario,LugarExpedicion,NumCtaPago,RegimenFiscal,DesglosarPrecio) VALUES (" +
                   "@TipoDescuento," +
                   "@PrecioPreferente," +
                   "@CorreoEnvio," +
                   "@CampoAdicional1," +
                   "@CampoAdicional2," +
                   "@CampoAdicional3," +
                   "@CampoAdicional4," +
                   "@CampoAdicional5," +
                   "'3.2'," +
                   "@Serie," +
                   "@Folio," +
                   "@Fecha," +
                   "@FormaDePago," +
                   "@CondicionesDePago," +
                   "@MotivoDescuento," +
                   "@TipoCambio," +
                   "@Moneda," +
                   "@MetodoDePago," +
                   "@TipoDeComprobante," +
                   "@IdEmisor," +
                   "@RfcEmisor," +
                   "@RazonSocialEmisor," +
                   "@CalleEmisor," +
                   "@NoExteriorEmisor," +
                   "@NoInteriorEmisor," +
                   "@ColoniaEmisor," +
                   "@LocalidadEmisor," +
                   "@ReferenciaEmisor," +
                   "@MunicipioEmisor," +
                   "@EstadoEmisor," +
                   "@PaisEmisor," +
                   "@CodigoPostalEmisor," +
                   "@TelefonoEmisor," +
                   "@PaisExpedidoEn," +
                   "@TipoReceptor," +
                   "@IdReceptor," +
                   "@RfcReceptor," +
                   "@CodigoReceptor," +
                   "@NombreEmpresaReceptor," +
                   "@RazonSocialReceptor," +
                   "@CalleReceptor," +
                   "@NoExteriorReceptor," +
                   "@NoInteriorReceptor," +
                   "@ColoniaReceptor," +
                   "@LocalidadReceptor," +
                   "@ReferenciaReceptor," +
                   "@MunicipioReceptor," +
                   "@EstadoReceptor," +
                   "@PaisReceptor," +
                   "@CodigoPostalReceptor," +
                   "@TelefonoReceptor," +
                   "@TipoDestinatario," +
                   "@RfcDestinatario," +
                   "@NombreEmpresaDestinatario," +
                   "@RazonSocialDestinatario," +
                   "@CalleDestinatario," +
                   "@NoExteriorDestinatario," +
                   "@NoInteriorDestinatario," +
                   "@ColoniaDestinatario," +
                   "@CodigoDestinatario," +
                   "@LocalidadDestinatario," +
                   "@ReferenciaDestinatario," +
                   "@MunicipioDestinatario," +
                   "@EstadoDestinatario," +
                   "@PaisDestinatario," +
                   "@CodigoPostalDestinatario," +
                   "@TelefonoDestinatario," +
                   "@LugarExpedicion," +
                   "@NumCtaPago," +
                   "@RegimenFiscal," +
                   "@DesglosarPrecio)";
                    // The table name is passed here, and the returned value is kept as
                    // IdRegistrado. The documentoservicio update below relies on it as the new
                    // document's Id.
                    IdRegistrado = Funcion.RegistroModificado(Instruccion, "documento" + Documento, "", Parametros);
                    // Reports the folio actually saved, which may be the consecutive one chosen
                    // during validation.
                    FolioRegistrado = Folio;
                    Error = "";
                }
                else
                {
                    // Preset for the same purpose as in the insert branch.
                    Error = "Error al actualizar el documento.";
                    // Every header column is overwritten from the parameters, so values the caller
                    // leaves empty replace stored ones.
                    Instruccion = "UPDATE [Tabla]documento" + Documento + " SET TipoDescuento=@TipoDescuento,PrecioPreferente=@PrecioPreferente,CorreoEnvio=@CorreoEnvio,CampoAdicional1=@CampoAdicional1,CampoAdicional2=@CampoAdicional2,CampoAdicional3=@CampoAdicional3,CampoAdicional4=@CampoAdicional4,CampoAdicional5=@CampoAdicional5,"
                    + "Version='3.2',Serie=@Serie,Folio=@Folio,Fecha=@Fecha,FormaDePago=@FormaDePago,"
                    + "CondicionesDePago=@CondicionesDePago,MotivoDescuento=@MotivoDescuento,TipoCambio=@TipoCambio,Moneda=@Moneda,"
                    + "MetodoDePago=@MetodoDePago,TipoDeComprobante=@TipoDeComprobante,IdEmisor=@IdEmisor,RfcEmisor=@RfcEmisor,"
                    + "RazonSocialEmisor=@RazonSocialEmisor,CalleEmisor=@CalleEmisor,NoExteriorEmisor=@NoExteriorEmisor,"
                    + "NoInteriorEmisor=@NoInteriorEmisor,ColoniaEmisor=@ColoniaEmisor,LocalidadEmisor=@LocalidadEmisor,"
                    + "ReferenciaEmisor=@ReferenciaEmisor,MunicipioEmisor=@MunicipioEmisor,"
                    + "EstadoEmisor=@EstadoEmisor,PaisEmisor=@PaisEmisor,CodigoPostalEmisor=@CodigoPostalEmisor,"
                    + "TelefonoEmisor=@TelefonoEmisor,PaisExpedidoEn=@PaisExpedidoEn,"
                    + "TipoReceptor=@TipoReceptor,IdReceptor=@IdReceptor,RfcReceptor=@RfcReceptor,CodigoReceptor=@CodigoReceptor,"
                    + "NombreEmpresaReceptor=@NombreEmpresaReceptor,RazonSocialReceptor=@RazonSocialReceptor,CalleReceptor=@CalleReceptor,"
                    + "NoExteriorReceptor=@NoExteriorReceptor,NoInteriorReceptor=@NoInteriorReceptor,"
                    + "ColoniaReceptor=@ColoniaReceptor,LocalidadReceptor=@LocalidadReceptor,"
                    + "ReferenciaReceptor=@ReferenciaReceptor,MunicipioReceptor=@MunicipioReceptor,EstadoReceptor=@EstadoReceptor,"
                    + "PaisReceptor=@PaisReceptor,CodigoPostalReceptor=@CodigoPostalReceptor,TelefonoReceptor=@TelefonoReceptor,"
                    + "TipoDestinatario=@TipoDestinatario,RfcDestinatario=@RfcDestinatario,"
                    + "NombreEmpresaDestinatario=@NombreEmpresaDestinatario,RazonSocialDestinatario=@RazonSocialDestinatario,CalleDestinatario=@CalleDestinatario,"
                    + "NoExteriorDestinatario=@NoExteriorDestinatario,NoInteriorDestinatario=@NoInteriorDestinatario,"
                    + "ColoniaDestinatario=@ColoniaDestinatario,CodigoDestinatario=@CodigoDestinatario,LocalidadDestinatario=@LocalidadDestinatario,"
                    + " ReferenciaDestinatario=@ReferenciaDestinatario,"
                    + " MunicipioDestinatario=@MunicipioDestinatario,EstadoDestinatario=@EstadoDestinatario,"
                    + "PaisDestinatario=@PaisDestinatario,CodigoPostalDestinatario=@CodigoPostalDestinatario,TelefonoDestinatario=@TelefonoDestinatario, LugarExpedicion=@LugarExpedicion,"
                    + "NumCtaPago=@NumCtaPago,RegimenFiscal=@RegimenFiscal,DesglosarPrecio=@DesglosarPrecio WHERE Id=@Id";
                    // The return value is ignored, so IdRegistrado stays equal to the incoming Id.
                    Funcion.RegistroModificado(Instruccion, "", "", Parametros);
                    // Cleared before the documentoservicio step. An exception there still yields a
                    // message, without the preset prefix.
                    Error = "";
                }

                // Serie and Folio are joined without a separator. For example, "A" and "105" give
                // "A105". The result is stored as FolioFactura on every documentoservicio row
                // whose Grupo equals the document Id. In the new-document branch the Id is
                // IdRegistrado, placed directly in the SQL text.
                if (Id != "")
                    Funcion.RegistroModificado("UPDATE [Tabla]documentoservicio SET FolioFactura = @SerieFolio WHERE Grupo = @Id", "", "", clsConsultasParametros.Parametros("@SerieFolio", Serie + Folio, "@Id", Id));
                else
                    Funcion.RegistroModificado("UPDATE [Tabla]documentoservicio SET FolioFactura = @SerieFolio WHERE Grupo = " + IdRegistrado, "", "", clsConsultasParametros.Parametros("@SerieFolio", Serie + Folio));
            }
            catch (Exception ex)
            {
                // Appends the exception message to the preset text of the step that failed.
                Error = Error + " " + ex.Message;
            }
        }

        /// <summary>
        /// Metodo que guarda un articulo en desglose (Conceptos) de un documento universal
        /// </summary>
        /// <param name="Error"></param>
        /// <param name="Documento"></param>
        /// <param name="IdDocumento"></param>
        /// <param name="EstadoDocumento"></param>
        /// <param name="ActualizarInventario"></param>
        /// <param name="IdArticulo"></param>
        /// <param name="Cantidad"></param>
        /// <param name="NoIdentificacion"></param>
        /// <param name="Descripcion"></param>
        /// <param name="ValorUnitario"></param>
        /// <param name="Descuento"></param>
        /// <param name="Ieps"></param>
        /// <param name="Iva"></param>
        /// <param name="Retencion"></param>
        /// <param name="Isr"></param>
        /// <param name="CostoPromedio"></param>
        /// <param name="PrecioPublico"></param>
        public void AgregarArticulo(out string Error, string Documento, string IdDocumento, string EstadoDocumento, string ActualizarInventario, string IdArticulo,
            string Cantidad, string UnidadMedida, string NoIdentificacion, string Descripcion, string ValorUnitario, string Descuento,
            string Ieps, string Iva, string Retencion, string Isr, string CostoPromedio, string PrecioPublico, string DesglosarPrecio, string TipoDescuento)
        {
            // Line items of a document in either final state cannot be added.
            Error = "No puedes modificar un documento TIMBRADO O CANCELADO";
            if (EstadoDocumento == "Timbrado" || EstadoDocumento == "Cancelado") return;
            Error = "";
            // Receives the new line's Id, used below to find exactly that row when adjusting
            // stock.
            string Id = "";
            try
            {
                // Inserts one line into [Tabla]desglose plus Documento, so Documento selects both
                // the header table suffix and the line table suffix.
                Instruccion = "INSERT INTO [Tabla]desglose" + Documento + " (IdArticulo,IdDocumento,Cantidad,UnidadMedida,NoIdentificacion,Descripcion,ValorUnitario,PrecioPublico,Descuento,Ieps,Iva,Retencion,Isr) VALUES " +
                    "(@IdArticulo,@IdDocumento,@Cantidad,@UnidadMedida,@NoIdentificacion,@Descripcion,@ValorUnitario,@PrecioPublico,@Descuento,@Ieps,@Iva,@Retencion,@Isr)";
                // The returned value is placed in the IN list below, so it must be the new row's
                // Id.
                Id = Funcion.RegistroModificado(Instruccion, "desglose" + Documento, "", clsConsultasParametros.Parametros("@IdArticulo", IdArticulo, "@IdDocumento", IdDocumento, "@Cantidad", Cantidad,
                    "@UnidadMedida", UnidadMedida, "@NoIdentificacion", NoIdentificacion, "@Descripcion", Descripcion, "@ValorUnitario", ValorUnitario, "@PrecioPublico", PrecioPublico,
                    "@Descuento", Descuento, "@Ieps", Ieps, "@Iva", Iva, "@Retencion", Retencion, "@Isr", Isr));

                // Only the exact lowercase text "true" triggers the stock change. "True" does not.
                if (ActualizarInventario == "true")
                {
                    // Stock is reduced by default. Documento "credito" adds it back instead. For
                    // example, Existencias 10 and Cantidad 3 become 7, or 13 for credito.
                    string Simbolo = "-=";
                    if (Documento == "credito") Simbolo = "+=";
                    // Joins the article to the just-inserted line, so the quantity used is the
                    // stored Cantidad of that line. If this update fails, the line remains
                    // inserted and Error holds the message.
                    Instruccion = "UPDATE a SET a.Existencias "+ Simbolo + " Cantidad FROM [Tabla]articulos a INNER JOIN [Tabla]desglose" + Documento + " d ON a.Id = d.IdArticulo WHERE d.Id IN (" + Id + ")";
                    Funcion.RegistroModificado(Instruccion, "", "");
                }
            }
            catch (Exception ex)
            {
                // A failure in either statement ends up here. Any stock change not yet made is
                // skipped.
                Error = ex.Message;
            }
        }

        /// <summary>
        /// Metodo que hace un cálculo rapido de los importes de un concepto
        /// </summary>
        /// <param name="Error"></param>
        /// <param name="Cantidad"></param>
        /// <param name="ValorUnitario"></param>
        /// <param name="Descuento"></param>
        /// <param name="CodigoArticulo"></param>
        /// <param name="DesglosePrecios"></param>
        /// <param name="Documento"></param>
        /// <param name="FolioDocumento"></param>
        public void CalculoRapidoImportes(out string Error, decimal Cantidad, decimal ValorUnitario, string CodigoArticulo, string TipoDescuento, decimal Descuento, string DesglosePrecios, string Documento, string FolioDocumento, string CodigoEmpresa, string UsuarioCreacion)
        {
            // Base amount before discount and taxes.
            decimal SubImporte = Cantidad * ValorUnitario;
            //Descuentos
            if (TipoDescuento == "Porcentaje")
                SubImporte = SubImporte - ((SubImporte * Descuento) / 100);
            else
                SubImporte = SubImporte - Descuento;
            // Running total. It stays equal to the discounted base when prices are not increased
            // by taxes.
            decimal Calculado = SubImporte;
            // Loads the article's taxes with an extra Calculado column starting at 0, ordered by
            // OrdenCalculo, so earlier taxes are computed before later ones read them. A query
            // failure ends the method with its message.
            DataTable Impuestos = Funcion.RegistroConsultado(out Error, "SELECT *,0 AS Calculado FROM [Tabla]articulosimpuestos A INNER JOIN [Tabla]impuestos I ON A.CodigoImpuesto = I.Codigo WHERE CodigoArticulo =@CodigoArticulo ORDER BY OrdenCalculo ASC",CodigoEmpresa, clsConsultasParametros.Parametros("@CodigoArticulo", CodigoArticulo));
            if (Error != "") return;
            //Aumentar desglose
            if (DesglosePrecios == "Aumentar")
            {
                // For each tax with a non-zero OrdenCalculo, Acumulable takes the Calculado of a
                // tax whose Acumulable column equals this tax's OrdenCalculo. If several match,
                // the last one wins. A match not yet computed still holds 0.
                for (int Contador1 = 0; Contador1 < Impuestos.Rows.Count; Contador1++)
                {
                    decimal Acumulable = 0;
                    if (Impuestos.Rows[Contador1]["OrdenCalculo"].ToString() != "0")
                    {
                        for (int Contador2 = 0; Contador2 < Impuestos.Rows.Count; Contador2++)
                        {
                            if (Impuestos.Rows[Contador2]["Acumulable"].ToString() == Impuestos.Rows[Contador1]["OrdenCalculo"].ToString())
                            {
                                Acumulable = Convert.ToDecimal(Impuestos.Rows[Contador2]["Calculado"].ToString());
                            }
                        }
                    }
                    // Monto is a percent of the base plus the accumulated tax. For example, tax A
                    // at 8 on 108 gives 8.64. Tax B with OrdenCalculo 1, where A's Acumulable is
                    // 1, at 16 gives (108 + 8.64) × 16 / 100 = 18.6624.
                    Impuestos.Rows[Contador1]["Calculado"] = (SubImporte + Acumulable) * Convert.ToDecimal(Impuestos.Rows[Contador1]["Monto"].ToString()) / 100;
                }
                // "Trasladado" taxes add to the total and all others subtract. The example gives
                // 108 + 8.64 + 18.6624 = 135.3024, without rounding.
                for (int Contador1 = 0; Contador1 < Impuestos.Rows.Count; Contador1++)
                {
                    if (Impuestos.Rows[Contador1]["TipoImpuesto"].ToString() == "Trasladado") Calculado = Calculado + Convert.ToDecimal(Impuestos.Rows[Contador1]["Calculado"].ToString());
                    else Calculado = Calculado - Convert.ToDecimal(Impuestos.Rows[Contador1]["Calculado"].ToString());
                }
            }
            // The unrounded total is checked by RevisarCredito against this document and folio.
            // Its Error becomes this method's result.
            RevisarCredito(out Error, "", "", Documento, FolioDocumento, Calculado, CodigoEmpresa, UsuarioCreacion);
            if (Error != "") return;
            Error = "";
        }

        /// <summary>
        /// Recomputes the stored amounts of one line, found by Folio, NumeroArticulo and
        /// CodigoArticulo in the named table. It runs a chain of single-column updates, each
        /// reading the column set by the one before: SubImporte, then Descuentos, then Importe,
        /// then Total. NombreTabla and CampoReferencia are placed directly in the SQL text.
        /// </summary>
        public void CalcularImportesVenta(out string Error, string NombreTabla, string CampoReferencia, string Folio, string DesglosePrecio, string Documento, string NumeroArticulo = "", string CodigoArticulo = "", string TipoDescuento = "Porcentaje", string CodigoEmpresa = "")
        {
            Error = "";
            // Wraps an expression in a SQL rounding to 2 decimals. For example, Cantidad 3 ×
            // ValorUnitario 19.999 = 59.997 is stored as 60.00.
            string PreDecimalRedondear = "ROUND(";
            string PostDecimalRedondear = ",2)";
            try
            {
                // Rows marked Eliminado are ignored. If no row matches, Datos.Rows[0] inside Llave
                // throws, and the catch reports it in Error.
                DataTable Datos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]" + NombreTabla + " WHERE " + CampoReferencia + " = @Folio AND NumeroArticulo = @NumeroArticulo AND CodigoArticulo =  @CodigoArticulo AND Estado != 'Eliminado'", CodigoEmpresa,
                    clsConsultasParametros.Parametros("@Folio", Folio, "@NumeroArticulo", NumeroArticulo, "@CodigoArticulo", CodigoArticulo));
                //El concepto leído, como parámetros de cada instrucción que lo modifica
                SqlParameter[] Llave() => clsConsultasParametros.Parametros("@Folio", Folio, "@CodigoArticulo", Datos.Rows[0]["CodigoArticulo"], "@NumeroArticulo", Datos.Rows[0]["NumeroArticulo"]);
                // SubImporte must be written first, because the discount update reads it from the
                // row.
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET SubImporte=" + PreDecimalRedondear + "Cantidad*ValorUnitario" + PostDecimalRedondear +
                    " WHERE " + CampoReferencia + " = @Folio AND CodigoArticulo = @CodigoArticulo AND NumeroArticulo = @NumeroArticulo ";
                Funcion.RegistroModificado(Instruccion, "", "", Llave());
                //Calculos
                if (TipoDescuento == "Porcentaje")
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Descuentos=" + PreDecimalRedondear + "((SubImporte*Descuento)/100)" + PostDecimalRedondear +
                    " WHERE " + CampoReferencia + " = @Folio AND CodigoArticulo = @CodigoArticulo AND NumeroArticulo = @NumeroArticulo ";
                else
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Descuentos=Descuento" +
                    " WHERE " + CampoReferencia + " = @Folio AND CodigoArticulo = @CodigoArticulo AND NumeroArticulo = @NumeroArticulo ";
                // With a percent discount, SubImporte 60.00 and Descuento 10 give Descuentos 6.00.
                // Otherwise Descuento is copied as an amount.
                Funcion.RegistroModificado(Instruccion, "", "", Llave());
                Funcion.RegistroModificado(Instruccion, "", "", Llave());
                // Reads the Descuentos just written. For example, 60.00 − 6.00 gives Importe
                // 54.00.
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Importe=SubImporte-Descuentos" +
                    " WHERE " + CampoReferencia + " = @Folio AND CodigoArticulo = @CodigoArticulo AND NumeroArticulo = @NumeroArticulo ";
                Funcion.RegistroModificado(Instruccion, "", "", Llave());
                // Total equals Importe here. No taxes are added in this method.
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Total=Importe" +
                    " WHERE " + CampoReferencia + " = @Folio AND CodigoArticulo = @CodigoArticulo AND NumeroArticulo = @NumeroArticulo ";
                Funcion.RegistroModificado(Instruccion, "", "", Llave());
            }
            catch (Exception Ex)
            {
                // Replaces any earlier text in Error with the exception message.
                Error = Ex.Message;
            }
        }
        #endregion
        #endregion
    }
}
