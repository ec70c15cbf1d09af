/*
 * Stores and moves business documents kept in tables named documento<kind>, whose lines live in
 * desglose<kind>. Each step builds SQL text in the shared Instruccion field and runs it through
 * the clsAccesoDatos helper held in Funcion. Guardar validates a header with ComprobarDatos,
 * inserts or updates it, and passes state changes to GuardarEstado, which can copy a cotizacion
 * and its lines into a new servicio; Cancelar undoes stock movements and those links.
 * CrearCobranza and FacturarServicios copy records between factura and servicio, and line-level
 * methods adjust stock, purchase costs and the actualizarprecios cost history before
 * GuardarTotales re-sums a header from its lines. Many methods report failure through an out Error
 * string instead of throwing.
 */
using System;
using System.Data;

using System.Web;
using System.Web.UI;

namespace DrasaLor.clsSelvenix
{

    /// <summary>
    /// Derives from Page, but the members shown use only the data helpers. Every method writes its
    /// SQL into the single Instruccion field. Calls on one instance therefore must not interleave,
    /// and a nested call, such as Guardar calling GuardarEstado, replaces the text the caller had
    /// built.
    /// </summary>
    public class clsServicios : Page
    {
        /// <summary>
        /// Data-access helper shared by all methods. The code uses DatoTablas for single values
        /// read as text, RegistroConsultado for DataTables, and RegistroModificado to run
        /// statements; when it is given a table name, its result is treated as the new record's Id.
        /// </summary>
        clsAccesoDatos Funcion = new clsAccesoDatos();
        /// <summary>
        /// Holds the SQL text of the current step. Each method overwrites it before every query, so
        /// its value is only meaningful right after it is assigned.
        /// </summary>
        string Instruccion;
        public clsServicios()
        {
        }
        #region Cordenado
        /// <summary>
        /// Checks run one after another, and each failure overwrites Error, so when several rules
        /// fail only the last message is returned; an empty Error means the header may be saved.
        /// The COBRANZA lock applies only when the permission lookup returns "0" or "Error", the
        /// stored state is Cobranza, and the document has a FolioServicio. A cotizacion already in
        /// Servicio, Previa or Cobranza cannot change state, and any other kind cannot move back to
        /// Cotizacion or Solicitud.
        /// </summary>
        protected void ComprobarDatos(out string Error, string FechaPrometido, string NombreEmpresaReceptor, string PaisReceptor, string EstadoDocumento, string EstadoDocumentoAnterior,
                                      string Documento, string FolioServicio, string CodigoEmpresa, string UsuarioCreacion, string IdEmpresa)
        {
            Error = "";
            if (FechaPrometido == "") Error = "Debes indicar la fecha Prometido";
            if (NombreEmpresaReceptor == "") Error = "Debes indicar al menos el nombre del contacto";
            if (PaisReceptor == "") Error = "Debes indicar el pais";
            clsAutorizacion aut = new clsAutorizacion();
            string permiso = aut.ValidaPermiso(UsuarioCreacion, IdEmpresa, "VentasModificar", CodigoEmpresa);
            if ((permiso == "0" || permiso == "Error") && EstadoDocumentoAnterior == "Cobranza" && FolioServicio != "")
                Error = "No tienes permisos para modificar un documento COBRANZA";
            // A stored Cancelado state blocks every change, whatever state is requested, and
            // overrides any earlier message.
            if (EstadoDocumentoAnterior == "Cancelado") Error = "No puede cambiar el estado de un documento que ya fue cancelado";
            if (Documento == "cotizacion" && (EstadoDocumentoAnterior == "Servicio" || EstadoDocumentoAnterior == "Previa" || EstadoDocumentoAnterior == "Cobranza"))
                Error = "Este documento no puede ser convertido a " + EstadoDocumento + ", ya que se encuentra en estado " + EstadoDocumentoAnterior + ".";
            if (Documento != "cotizacion" && (EstadoDocumento == "Cotizacion" || EstadoDocumento == "Solicitud"))
                Error = "Este documento no puede ser convertido a cotizacion, recomendamos que lo cancele.";
        }
        /// <summary>
        /// Doubles each single quote so a value containing an apostrophe can sit inside the quoted
        /// SQL literals built later; for example ab'c becomes ab''c. A null value passes through
        /// unchanged.
        /// </summary>
        private string Texto(string Valor)
        {
            return Valor == null ? Valor : Valor.Replace("'", "''");
        }
        #endregion
        #region funciones de informacion y datos
        /// <summary>
        /// Saves a document header and returns its Id: the given Id for an update, the new record's
        /// Id for an insert, or an empty string when cancellation or validation fails. An empty
        /// Folio means a new record; otherwise the row with that Id is updated and the requested
        /// state is applied through GuardarEstado. FolioActual and FechaActual report the folio and
        /// date actually stored. FolioServicio reports the folio that links a servicio to its
        /// cotizacion twin.
        /// </summary>
        public string Guardar
                      (out string Error, string Id, string Grupo, string Folio, string Documento,
                      string FechaDocumento, string TipoDocumento, string FechaPrometido, string PorcentajeIntereses, string CondicionPago, string DiasCredito,
                      string TipoDescuento, string PrecioPreferente, string EstadoDocumento, string DesglosarPrecio, string Vendedor, string Ruta, string Usuario, string Observaciones,
                      string IdReceptor, string CodigoReceptor, string NombreEmpresaReceptor, string RfcReceptor, string RazonSocialReceptor, string CalleReceptor, string NoExteriorReceptor,
                      string NoInteriorReceptor, string ColoniaReceptor, string LocalidadReceptor, string ReferenciaReceptor, string MunicipioReceptor, string EstadoReceptor, string PaisReceptor,
                      string CodigoPostalReceptor, string TelefonoReceptor, string CelularReceptor, string CorreoReceptor, string NumCtaPago, string IdEquipo,
                      string Dato01, string Dato02, string Dato03, string Dato04, string Dato05, string Dato06, string Dato07, string Dato08, string Dato09, string Dato10,
                      string Dato11, string Dato12, string Dato13, string Dato14, string Dato15, string DescripcionFallo, string SubImporte, string Descuentos, string Importe,
                      string IepsTotal, string IvaTotal, string RetencionTotal, string IsrTotal, string Total, string Saldo,
                      string Adicional1, string Adicional2, string Adicional3, string Adicional4, string Adicional5, bool ActualizarInventario,
                      out string FolioActual, out string FechaActual, out string FolioServicio, string CodigoEmpresa, string UsuarioCreacion, string IdEmpresa)
        {
            FolioActual = ""; FechaActual = "";

            // The stored FolioServicio feeds the COBRANZA permission rule in ComprobarDatos. It is
            // also the out value unless a new link is created further down.
            Instruccion = "SELECT FolioServicio FROM [Tabla]documento" + Documento + " WHERE Id=" + Id;
            FolioServicio = Funcion.DatoTablas(Instruccion, CodigoEmpresa);

            // A solicitud is stored in the cotizacion tables, and a compra keeps no Documento type
            // value. Every later statement uses these remapped values.
            if (Documento == "solicitud") Documento = "cotizacion";
            if (Documento == "compra") TipoDocumento = "";

            Instruccion = "SELECT EstadoDocumento FROM [Tabla]documento" + Documento + " WHERE Id=" + Id;
            // This is the state saved before this call. ComprobarDatos judges the transition
            // against it, not against the requested EstadoDocumento.
            string EstadoDocumentoAnterior = Funcion.DatoTablas(Instruccion, CodigoEmpresa);

            //VALIDACION DE CANCELADO
            if (EstadoDocumento == "Cancelado")
            {
                // Cancelar runs before validation and writes to the database itself. On success
                // the method goes on and also saves the other header fields, but the GuardarEstado
                // call is skipped for Cancelado. If ComprobarDatos then fails, the cancellation
                // already written stays.
                Cancelar(out Error, Id, Documento, CodigoEmpresa);
                if (Error != "") return "";
            }

            //COMPROBAR QUE SE HAN INDICADO LOS DATOS MÍNIMOS PEDIDOS
            ComprobarDatos(out Error, FechaPrometido, NombreEmpresaReceptor, PaisReceptor, EstadoDocumento, EstadoDocumentoAnterior, Documento, FolioServicio, CodigoEmpresa, UsuarioCreacion, IdEmpresa);
            // Any validation message ends the save before this method writes anything to the
            // header.
            if (Error != "") return "";
            else
            {
                // Free-text header fields go through Texto before they are spliced into the quoted
                // values of the INSERT or UPDATE below.
                CondicionPago = Texto(CondicionPago); Vendedor = Texto(Vendedor); Ruta = Texto(Ruta); Usuario = Texto(Usuario); Observaciones = Texto(Observaciones);
                CodigoReceptor = Texto(CodigoReceptor); NombreEmpresaReceptor = Texto(NombreEmpresaReceptor); RfcReceptor = Texto(RfcReceptor); RazonSocialReceptor = Texto(RazonSocialReceptor);
                CalleReceptor = Texto(CalleReceptor); NoExteriorReceptor = Texto(NoExteriorReceptor); NoInteriorReceptor = Texto(NoInteriorReceptor); ColoniaReceptor = Texto(ColoniaReceptor);
                LocalidadReceptor = Texto(LocalidadReceptor); ReferenciaReceptor = Texto(ReferenciaReceptor); MunicipioReceptor = Texto(MunicipioReceptor); EstadoReceptor = Texto(EstadoReceptor);
                PaisReceptor = Texto(PaisReceptor); CodigoPostalReceptor = Texto(CodigoPostalReceptor); TelefonoReceptor = Texto(TelefonoReceptor); CelularReceptor = Texto(CelularReceptor);
                CorreoReceptor = Texto(CorreoReceptor); NumCtaPago = Texto(NumCtaPago); DescripcionFallo = Texto(DescripcionFallo);
                Dato01 = Texto(Dato01); Dato02 = Texto(Dato02); Dato03 = Texto(Dato03); Dato04 = Texto(Dato04); Dato05 = Texto(Dato05); Dato06 = Texto(Dato06); Dato07 = Texto(Dato07); Dato08 = Texto(Dato08);
                Dato09 = Texto(Dato09); Dato10 = Texto(Dato10); Dato11 = Texto(Dato11); Dato12 = Texto(Dato12); Dato13 = Texto(Dato13); Dato14 = Texto(Dato14); Dato15 = Texto(Dato15);
                Adicional1 = Texto(Adicional1); Adicional2 = Texto(Adicional2); Adicional3 = Texto(Adicional3); Adicional4 = Texto(Adicional4); Adicional5 = Texto(Adicional5);
                //GUARDAR LA CABECERA DEL DOCUMENTO
                string RegistroActual = Id;
                string FechaVencimiento = "";
                string FechaIntereses = "";
                string TotalLetra = "";
                // An empty Total becomes 0 so the amount-in-words conversion on the insert path
                // has a number to parse.
                if (Total == "") Total = "0";
                // These are the out values for the update path. The insert path replaces both with
                // the generated folio and the current date.
                FolioActual = Folio; FechaActual = FechaDocumento;
                try
                {
                    // An empty Folio selects the insert path.
                    if (Folio == "")
                    {
                        //CREAR UN NUEVO REGISTRO
                        clsFolios Folios = new clsFolios();
                        // Each risky step first sets Error to its own label, and Error is cleared
                        // only after the INSERT. If a conversion throws, the catch appends the
                        // exception message to the label of the step that failed, for example
                        // "Error FechaVence." when DiasCredito is not numeric.
                        Error = "Error al crear folio.";
                        // The folio comes from clsFolios for the documento<kind> table. The
                        // FechaDocumento passed in is replaced by the current date from Funcion.
                        FolioActual = Folios.Consecutivo("documento" + Documento, "Folio", "Id", "", "", "", "", "");
                        FechaDocumento = Funcion.FechaActual();
                        FechaActual = FechaDocumento;
                        Error = "Error FechaVence.";
                        // The due date is the document date plus DiasCredito days, and the
                        // interest date is one day later. With DiasCredito 30, a document of day D
                        // gets FechaVencimiento D+30 and FechaIntereses D+31. Both are formatted
                        // with the FormatoFecha configuration value.
                        DateTime FechaVence = Convert.ToDateTime(FechaDocumento);
                        FechaVence = FechaVence.AddDays(Convert.ToDouble(DiasCredito));
                        Error = "Error FechaVencimiento.";
                        FechaVencimiento = FechaVence.ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", ""));
                        FechaIntereses = FechaVence.AddDays(1).ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", ""));
                        // FechaPrometido is normalised here, and the INSERT converts it again with
                        // Convert.ToDateTime, so it must be parseable.
                        FechaPrometido = Funcion.FechaFormateada(FechaPrometido);
                        Error = "Error TotalLetra.";
                        // TotalLetra holds Total written out in words, computed from the defaulted
                        // Total above.
                        TotalLetra = Funcion.CantidadEnLetra(Convert.ToDouble(Total), "");
                        Error = "Error Insertar registro.";
                        // Columns and values are listed in the same order, and the Documento
                        // column receives TipoDocumento. The four dates are reformatted with
                        // FormatoFecha once more. Every value is quoted, so numeric columns
                        // receive text that the database converts.
                        Instruccion = "INSERT INTO [Tabla]documento" + Documento + " (Folio,Documento,FechaDocumento,FechaPrometido,FechaVencimiento,FechaIntereses," +
                                      "PorcentajeIntereses,CondicionPago,DiasCredito,TipoDescuento,PrecioPreferente,EstadoDocumento,DesglosarPrecio,Vendedor,Ruta,Usuario,Observaciones," +
                                      "IdReceptor,CodigoReceptor,NombreEmpresaReceptor,RfcReceptor,RazonSocialReceptor,CalleReceptor,NoExteriorReceptor,NoInteriorReceptor,ColoniaReceptor," +
                                      "LocalidadReceptor,ReferenciaReceptor,MunicipioReceptor,EstadoReceptor,PaisReceptor,CodigoPostalReceptor,TelefonoReceptor,CelularReceptor,CorreoReceptor,NumCtaPago,IdEquipo," +
                                      "Dato01,Dato02,Dato03,Dato04,Dato05,Dato06,Dato07,Dato08,Dato09,Dato10,Dato11,Dato12,Dato13,Dato14,Dato15,DescripcionFallo," +
                                      "SubImporte,Descuentos,Importe,IepsTotal,IvaTotal,RetencionTotal,IsrTotal,Total,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5) VALUES (" +
                                      "'" + FolioActual + "','" + TipoDocumento + "','" + Convert.ToDateTime(FechaDocumento).ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", "")) + "'," +
                                      "'" + Convert.ToDateTime(FechaPrometido).ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", "")) + "'," +
                                      "'" + Convert.ToDateTime(FechaVencimiento).ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", "")) + "'," +
                                      "'" + Convert.ToDateTime(FechaIntereses).ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", "")) + "'," +
                                      "'" + PorcentajeIntereses + "','" + CondicionPago + "','" + DiasCredito + "','" + TipoDescuento + "','" + PrecioPreferente + "'," +
                                      "'" + EstadoDocumento + "','" + DesglosarPrecio + "','" + Vendedor + "','" + Ruta + "','" + Usuario + "','" + Observaciones + "'," +
                                      "'" + IdReceptor + "','" + CodigoReceptor + "','" + NombreEmpresaReceptor + "','" + RfcReceptor + "','" + RazonSocialReceptor + "'," +
                                      "'" + CalleReceptor + "','" + NoExteriorReceptor + "','" + NoInteriorReceptor + "','" + ColoniaReceptor + "','" + LocalidadReceptor + "'," +
                                      "'" + ReferenciaReceptor + "','" + MunicipioReceptor + "','" + EstadoReceptor + "','" + PaisReceptor + "','" +
                                      "" + CodigoPostalReceptor + "','" + TelefonoReceptor + "','" + CelularReceptor + "','" + CorreoReceptor + "','" + NumCtaPago + "','" + IdEquipo + "'," +
                                      "'" + Dato01 + "','" + Dato02 + "','" + Dato03 + "','" + Dato04 + "','" + Dato05 + "','" + Dato06 + "','" + Dato07 + "','" + Dato08 + "','" + Dato09 + "','" + Dato10 + "'," +
                                      "'" + Dato11 + "','" + Dato12 + "','" + Dato13 + "','" + Dato14 + "','" + Dato15 + "','" + DescripcionFallo + "'," +
                                      "'" + SubImporte + "','" + Descuentos + "','" + Importe + "','" + IepsTotal + "','" + IvaTotal + "','" +
                                      RetencionTotal + "','" + IsrTotal + "','" + Total + "','" + Saldo + "','" + TotalLetra + "','" + Adicional1 + "','" + Adicional2 + "','" + Adicional3 + "','" + Adicional4 + "','" + Adicional5 + "')";
                        // RegistroModificado with the table name gives the new row's Id. That Id
                        // becomes the return value and the key for the linking steps below.
                        RegistroActual = Funcion.RegistroModificado(Instruccion, "documento" + Documento);
                        Error = "";
                        // A new servicio created as type servicio gets a twin cotizacion: same
                        // header data, Grupo pointing at the new servicio, and its own cotizacion
                        // folio, which is written into FolioServicio of both records. Cancelar
                        // relies on this Grupo link to refuse cancelling the cotizacion while the
                        // servicio is still active.
                        if (Documento == "servicio" && TipoDocumento == "servicio")
                        {
                            // The cotizacion gets its own consecutive number from the
                            // documentocotizacion table, independent of the servicio folio.
                            string FolioCotizacion = Folios.Consecutivo("documentocotizacion", "Folio", "Id", "", "", "", "", "");

                            // Unlike the first INSERT, the dates here are the strings already
                            // formatted above, and RegistroActual is placed unquoted as Grupo.
                            Instruccion = "INSERT INTO [Tabla]documentocotizacion (Grupo,Folio,Documento,FechaDocumento,FechaPrometido,FechaVencimiento,FechaIntereses," +
                                           "PorcentajeIntereses,CondicionPago,DiasCredito,TipoDescuento,PrecioPreferente,EstadoDocumento,DesglosarPrecio,Vendedor,Ruta,Usuario,Observaciones," +
                                           "IdReceptor,CodigoReceptor,NombreEmpresaReceptor,RfcReceptor,RazonSocialReceptor,CalleReceptor,NoExteriorReceptor,NoInteriorReceptor,ColoniaReceptor," +
                                           "LocalidadReceptor,ReferenciaReceptor,MunicipioReceptor,EstadoReceptor,PaisReceptor,CodigoPostalReceptor,TelefonoReceptor,CelularReceptor,CorreoReceptor,NumCtaPago,IdEquipo,Dato01,Dato02,Dato03,Dato04,Dato05,Dato06,Dato07,Dato08,Dato09,Dato10," +
                                           "Dato11,Dato12,Dato13,Dato14,Dato15,DescripcionFallo,SubImporte,Descuentos,Importe,IepsTotal,IvaTotal,RetencionTotal,IsrTotal,Total,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,FolioServicio) VALUES (" +
                                            RegistroActual + ",'" + FolioCotizacion + "','" + TipoDocumento + "','" + FechaDocumento + "','" + FechaPrometido + "','" + FechaVencimiento + "','" + FechaIntereses + "'," +
                                          "'" + PorcentajeIntereses + "','" + CondicionPago + "','" + DiasCredito + "','" + TipoDescuento + "','" + PrecioPreferente + "'," +
                                          "'" + EstadoDocumento + "','" + DesglosarPrecio + "','" + Vendedor + "','" + Ruta + "','" + Usuario + "','" + Observaciones + "'," +
                                          "'" + IdReceptor + "','" + CodigoReceptor + "','" + NombreEmpresaReceptor + "','" + RfcReceptor + "','" + RazonSocialReceptor + "'," +
                                          "'" + CalleReceptor + "','" + NoExteriorReceptor + "','" + NoInteriorReceptor + "','" + ColoniaReceptor + "','" + LocalidadReceptor + "'," +
                                          "'" + ReferenciaReceptor + "','" + MunicipioReceptor + "','" + EstadoReceptor + "','" + PaisReceptor + "','" +
                                          "" + CodigoPostalReceptor + "','" + TelefonoReceptor + "','" + CelularReceptor + "','" + CorreoReceptor + "','" + NumCtaPago + "','" + IdEquipo + "'," +
                                          "'" + Dato01 + "','" + Dato02 + "','" + Dato03 + "','" + Dato04 + "','" + Dato05 + "','" + Dato06 + "','" + Dato07 + "','" + Dato08 + "','" + Dato09 + "','" + Dato10 + "'," +
                                          "'" + Dato11 + "','" + Dato12 + "','" + Dato13 + "','" + Dato14 + "','" + Dato15 + "','" + DescripcionFallo + "'," +
                                          "'" + SubImporte + "','" + Descuentos + "','" + Importe + "','" + IepsTotal + "','" + IvaTotal + "','" +
                                          RetencionTotal + "','" + IsrTotal + "','" + Total + "','" + Saldo + "','" + TotalLetra + "','" + Adicional1 + "','" + Adicional2 + "','" + Adicional3 + "','" + Adicional4 + "','" + Adicional5 + "', '" + FolioCotizacion + "')";
                            Funcion.RegistroModificado(Instruccion);

                            // Writes the same cotizacion folio back to the servicio, so both
                            // records share one FolioServicio value; that value is also returned.
                            Instruccion = "UPDATE [Tabla]documentoservicio SET FolioServicio='" + FolioCotizacion + "' WHERE Id=" + RegistroActual;
                            Funcion.RegistroModificado(Instruccion);

                            FolioServicio = FolioCotizacion;
                        }
                        else if (Documento == "cotizacion" && TipoDocumento == "servicio")
                        {
                            // A new cotizacion of type servicio links to itself: its FolioServicio
                            // is set to its own folio.
                            Instruccion = "UPDATE [Tabla]documentocotizacion SET FolioServicio='" + FolioActual + "' WHERE Id=" + RegistroActual;
                            Funcion.RegistroModificado(Instruccion);
                            FolioServicio = FolioActual;
                        }
                    }
                    else
                    {
                        // On the update path FechaPrometido must already be a parseable date
                        // string. The due and interest dates are recalculated from the given
                        // FechaDocumento and DiasCredito in the same way as on the insert path.
                        DateTime FechaPrometido1 = Convert.ToDateTime(FechaPrometido);

                        ////ACTUALIZAR LOS DATOS DE EL REGISTRO
                        DateTime FechaVence = Convert.ToDateTime(FechaDocumento);
                        FechaVence = FechaVence.AddDays(Convert.ToDouble(DiasCredito));
                        FechaVencimiento = FechaVence.ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", ""));
                        FechaIntereses = FechaVence.AddDays(1).ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", ""));
                        FechaPrometido = FechaPrometido1.ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", ""));
                        FechaDocumento = Funcion.FechaFormateada(FechaDocumento);
                        // The UPDATE rewrites only the descriptive and receiver fields.
                        // EstadoDocumento, the folio and the amount columns are not written here:
                        // the state goes through GuardarEstado, and amounts are written by the
                        // totals methods.
                        Instruccion = "UPDATE [Tabla]documento" + Documento + " SET Documento='" + TipoDocumento + "',FechaDocumento='" + FechaDocumento + "',FechaPrometido='" + FechaPrometido + "'," +
                                      "FechaVencimiento='" + FechaVencimiento + "',FechaIntereses='" + FechaIntereses + "',PorcentajeIntereses='" + PorcentajeIntereses + "',CondicionPago='" + CondicionPago + "'," +
                                      "DiasCredito='" + DiasCredito + "',TipoDescuento='" + TipoDescuento + "',PrecioPreferente='" + PrecioPreferente + "',DesglosarPrecio='" + DesglosarPrecio + "'," +
                                      "Vendedor='" + Vendedor + "',Ruta='" + Ruta + "',Usuario='" + Usuario + "',Observaciones='" + Observaciones + "',IdReceptor='" + IdReceptor + "'," +
                                      "CodigoReceptor='" + CodigoReceptor + "',NombreEmpresaReceptor='" + NombreEmpresaReceptor + "',RfcReceptor='" + RfcReceptor + "'," +
                                      "RazonSocialReceptor='" + RazonSocialReceptor + "',CalleReceptor='" + CalleReceptor + "',NoExteriorReceptor='" + NoExteriorReceptor + "'," +
                                      "NoInteriorReceptor='" + NoInteriorReceptor + "',ColoniaReceptor='" + ColoniaReceptor + "',LocalidadReceptor='" + LocalidadReceptor + "'," +
                                      "ReferenciaReceptor='" + ReferenciaReceptor + "',MunicipioReceptor='" + MunicipioReceptor + "',EstadoReceptor='" + EstadoReceptor + "'," +
                                      "PaisReceptor='" + PaisReceptor + "',CodigoPostalReceptor='" + CodigoPostalReceptor + "'," +
                                      "TelefonoReceptor='" + TelefonoReceptor + "',CelularReceptor='" + CelularReceptor + "',CorreoReceptor='" + CorreoReceptor + "',NumCtaPago='" + NumCtaPago + "'," +
                                      "IdEquipo='" + IdEquipo + "',Dato01='" + Dato01 + "',Dato02='" + Dato02 + "',Dato03='" + Dato03 + "',Dato04='" + Dato04 + "',Dato05='" + Dato05 + "'," +
                                      "Dato06='" + Dato06 + "',Dato07='" + Dato07 + "',Dato08='" + Dato08 + "',Dato09='" + Dato09 + "',Dato10='" + Dato10 + "'," +
                                      "Dato11='" + Dato11 + "',Dato12='" + Dato12 + "',Dato13='" + Dato13 + "',Dato14='" + Dato14 + "',Dato15='" + Dato15 + "'," +
                                      "DescripcionFallo='" + DescripcionFallo + "',Adicional1='" + Adicional1 + "',Adicional2='" + Adicional2 + "'," +
                                      "Adicional3='" + Adicional3 + "',Adicional4='" + Adicional4 + "',Adicional5='" + Adicional5 + "' WHERE Id=" + Id;
                        Funcion.RegistroModificado(Instruccion);
                        // State changes go through GuardarEstado so its transition rules and the
                        // cotizacion-to-servicio conversion apply. Cancelado is excluded because
                        // Cancelar already set it. A GuardarEstado message lands in Error while
                        // RegistroActual is still returned.
                        if (EstadoDocumento != "Cancelado") GuardarEstado(out Error, Id, Documento, EstadoDocumento, Usuario);
                    }
                }
                catch (Exception e)
                {
                    // The label set before the failing step is kept and the exception message is
                    // appended. The Id is still returned, so callers must test Error rather than
                    // the return value.
                    Error = Error + " " + e.Message;
                }

                return RegistroActual;
            }
        }
        /// <summary>
        /// Inserts or updates one equipment usage row in the table named by Documento. It then
        /// copies the final odometer and hour-meter readings onto the maquinaria record matched by
        /// CodigoMaquinaria. Returns the row Id, new or given; errors are reported only through
        /// Error.
        /// </summary>
        public string GuardarAdicional(out string Error, string Id, string IdDocumento, string IdDesglose, string CodigoMaquinaria,
                                    string FechaSalida, string FechaLlegada, string FechaTermino, string FechaEntrada, string Tecnico,
                                    string KilometrajeInicial, string KilometrajeFinal, string KilometrosRecorridos,
                                    string HorometrajeInicial, string HorometrajeFinal, string HorasLaboradas,
                                    string Adicional1, string Adicional2, string Adicional3, string Adicional4, string Adicional5, string Documento, string Cantidad)
        {
            Error = "";
            string RegistroActual = Id;
            try
            {
                // An empty or "0" Id means a new row; any other value is treated as an existing
                // row Id.
                if (RegistroActual == "" || RegistroActual == "0")
                {
                    // Kilometre and hour fields are spliced unquoted, so each must be numeric
                    // text. An empty value makes the statement fail, and the message ends up in
                    // Error.
                    Instruccion = "INSERT INTO [Tabla]" + Documento + " (IdDocumento, IdDesglose, CodigoMaquinaria, FechaSalida, FechaLlegada, FechaTermino, FechaEntrada, Tecnico, KilometrajeInicial, KilometrajeFinal, KilometrosRecorridos, "
                                   + "HorometrajeInicial, HorometrajeFinal, HorasLaboradas, Adicional1, Adicional2, Adicional3, Adicional4, Adicional5, Cantidad) VALUES  "
                                   + "('" + IdDocumento + "','" + IdDesglose + "','" + CodigoMaquinaria + "','" + FechaSalida + "','" + FechaLlegada + "','" + FechaTermino + "','" + FechaEntrada + "','" + Tecnico + "',"
                                   + "" + KilometrajeInicial + "," + KilometrajeFinal + "," + KilometrosRecorridos + "," + HorometrajeInicial + "," + HorometrajeFinal + "," + HorasLaboradas + ","
                                   + "'" + Adicional1 + "','" + Adicional2 + "','" + Adicional3 + "','" + Adicional4 + "','" + Adicional5 + "','" + Cantidad + "')";
                    RegistroActual = Funcion.RegistroModificado(Instruccion, Documento);
                    Id = RegistroActual;
                    // The machine's Kilometraje is overwritten with KilometrajeFinal only when
                    // some distance was recorded; a blank or "0" KilometrosRecorridos leaves it
                    // unchanged. Horometraje follows the same rule with HorasLaboradas.
                    if (KilometrosRecorridos != "" && KilometrosRecorridos != "0")
                    {
                        Instruccion = "UPDATE [Tabla]maquinaria SET Kilometraje = " + KilometrajeFinal + " WHERE Codigo = '" + CodigoMaquinaria + "' ";
                        Funcion.RegistroModificado(Instruccion, Documento);
                    }
                    if (HorasLaboradas != "" && HorasLaboradas != "0")
                    {
                        Instruccion = "UPDATE [Tabla]maquinaria SET Horometraje = " + HorometrajeFinal + " WHERE Codigo = '" + CodigoMaquinaria + "' ";
                        Funcion.RegistroModificado(Instruccion, Documento);
                    }
                }
                else
                {

                    // The update leaves IdDocumento, IdDesglose and the Adicional fields as
                    // stored. Only quantity, machine, dates, technician and readings change.
                    Instruccion = "UPDATE [Tabla]" + Documento + " SET Cantidad='" + Cantidad + "', CodigoMaquinaria='" + CodigoMaquinaria + "',FechaSalida='" + FechaSalida + "', FechaLlegada='" + FechaLlegada + "', "
                                                       + "FechaTermino='" + FechaTermino + "', FechaEntrada='" + FechaEntrada + "',Tecnico='" + Tecnico + "', KilometrajeInicial=" + KilometrajeInicial + ", "
                                                       + "KilometrajeFinal=" + KilometrajeFinal + ", KilometrosRecorridos=" + KilometrosRecorridos + ", HorometrajeInicial=" + HorometrajeInicial + ", "
                                                       + "HorometrajeFinal=" + HorometrajeFinal + ",HorasLaboradas= " + HorasLaboradas + " WHERE Id = " + Id;
                    Funcion.RegistroModificado(Instruccion, Documento);

                    // The readings are passed on just as in the insert branch, so editing a row
                    // can move the machine's counters to the edited final values.
                    if (KilometrosRecorridos != "" && KilometrosRecorridos != "0")
                    {
                        Instruccion = "UPDATE [Tabla]maquinaria SET Kilometraje = " + KilometrajeFinal + " WHERE Codigo = '" + CodigoMaquinaria + "' ";
                        Funcion.RegistroModificado(Instruccion, Documento);
                    }
                    if (HorasLaboradas != "" && HorasLaboradas != "0")
                    {
                        Instruccion = "UPDATE [Tabla]maquinaria SET Horometraje = " + HorometrajeFinal + " WHERE Codigo = '" + CodigoMaquinaria + "' ";
                        Funcion.RegistroModificado(Instruccion, Documento);
                    }
                }
            }
            catch (Exception e)
            {
                Error = e.Message;
            }

            return RegistroActual;
        }
        /// <summary>
        /// Turns a stamped factura into a receivable: a new servicio in state Cobranza whose Grupo
        /// holds the factura Id, with the factura's lines copied as service lines. Error is preset
        /// to each refusal message before its check. An early return therefore leaves that message,
        /// and success leaves Error empty.
        /// </summary>
        public void CrearCobranza(out string Error, string Id, string Usuario, string CodigoEmpresa)
        {
            string RegistroActual = "";
            try
            {

                Error = "Ya existe una cuenta por cobrar de esta factura";
                // Any servicio already grouped under this factura means the receivable exists, so
                // the method returns with the first message.
                string IdServicio = Funcion.DatoTablas("SELECT TOP 1 Id FROM [Tabla]documentoservicio s WHERE s.Grupo = " + Id, CodigoEmpresa);
                if (IdServicio != "")
                    return;

                Error = "No puedes crear una cuenta por cobrar de una factura sin timbrar";
                // The factura must be in state Timbrado. Otherwise the lookup returns empty and
                // the second message is kept.
                IdServicio = Funcion.DatoTablas("SELECT Id FROM [Tabla]documentofactura f WHERE f.EstadoDocumento='Timbrado' AND f.Id = " + Id, CodigoEmpresa);
                if (IdServicio == "")
                    return;

                Error = "";
                clsFolios Folios = new clsFolios();
                string Folio = Folios.Consecutivo("documentoservicio", "Folio", "Id", "", "", "", "", "");

                // Credit days come from the receiving client. A missing value becomes "0" so the
                // DATEADD expressions below still receive a number.
                string DiasCredito = Funcion.DatoTablas("SELECT DiasCredito FROM [Tabla]clientes c INNER JOIN [Tabla]documentofactura f ON c.Id = f.IdReceptor WHERE f.Id = " + Id, CodigoEmpresa);
                if (DiasCredito == "") DiasCredito = "0";

                // INSERT ... SELECT copies the header straight from documentofactura. Both dates
                // come from Fecha, the due date is Fecha plus DiasCredito, and the interest date
                // is one day later. Importe is Subtotal minus Descuento, IvaTotal takes
                // TotalImpuestosTrasladados, and IsrTotal takes TotalImpuestosRetenidos. Total and
                // Saldo both take Total, so the whole amount starts unpaid. FolioFactura records
                // Serie joined to Folio.
                Instruccion = "INSERT INTO [Tabla]documentoservicio (Grupo,Folio,Documento,FechaDocumento,FechaPrometido,FechaVencimiento,FechaIntereses," +
                                      "PorcentajeIntereses,CondicionPago,DiasCredito,TipoDescuento,PrecioPreferente,EstadoDocumento,DesglosarPrecio,Vendedor,Ruta,Usuario,Observaciones," +
                                      "IdReceptor,CodigoReceptor,NombreEmpresaReceptor,RfcReceptor,RazonSocialReceptor,CalleReceptor,NoExteriorReceptor,NoInteriorReceptor,ColoniaReceptor," +
                                      "LocalidadReceptor,ReferenciaReceptor,MunicipioReceptor,EstadoReceptor,PaisReceptor,CodigoPostalReceptor,TelefonoReceptor,CelularReceptor,CorreoReceptor,NumCtaPago," +
                                      "SubImporte,Descuentos,Importe,IepsTotal,IvaTotal,RetencionTotal,IsrTotal,Total,Saldo,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,FolioFactura ) " +
                                      "SELECT '" + Id + "', '" + Folio + "','', Fecha, Fecha, DATEADD(day," + DiasCredito + ",Fecha), DATEADD(day," + DiasCredito + "+1,Fecha), '0'," +
                                      "CondicionesDePago,'" + DiasCredito + "',TipoDescuento,PrecioPreferente,'Cobranza','Aumentar','','','" + Usuario + "',CampoAdicional1, " +
                                      "IdReceptor,CodigoReceptor,NombreEmpresaReceptor,RfcReceptor,RazonSocialReceptor,CalleReceptor,NoExteriorReceptor,NoInteriorReceptor,ColoniaReceptor,LocalidadReceptor, " +
                                      "ReferenciaReceptor,MunicipioReceptor,EstadoReceptor,PaisReceptor,CodigoPostalReceptor,TelefonoReceptor,'',CorreoEnvio," +
                                      "NumCtaPago,Subtotal,Descuento,Subtotal-Descuento,0,TotalImpuestosTrasladados,0,TotalImpuestosRetenidos,Total,Total,TotalLetra,CampoAdicional1,CampoAdicional2,CampoAdicional3,CampoAdicional4,CampoAdicional5,(Serie + Folio)" +
                                      "FROM [Tabla]documentofactura WHERE Id = " + Id;
                RegistroActual = Funcion.RegistroModificado(Instruccion, "documentoservicio");

                // Lines are copied with their amounts unchanged and tagged with Categoria
                // Servicio, with Tecnico, Marca and Linea left blank. The receivable's lines
                // therefore match the factura.
                Instruccion = "INSERT INTO [Tabla]desgloseservicio (IdDocumento,IdArticulo,Cantidad,UnidadMedida,NoIdentificacion,Descripcion,ValorUnitario," +
                              "Descuento,Ieps,Iva,Retencion,Isr,SubImporte,Descuentos,Importe,IepsTotal,IvaTotal,RetencionTotal,IsrTotal,Total,FechaReferencia," +
                              "Costo,Tecnico,Categoria,Marca,Linea) " +
                              "SELECT '" + RegistroActual + "', IdArticulo, Cantidad, UnidadMedida, NoIdentificacion, Descripcion, ValorUnitario," +
                                      "Descuento,Ieps,Iva,Retencion,Isr,SubImporte,Descuentos,Importe,IepsTotal,IvaTotal,RetencionTotal,IsrTotal,Total,FechaReferencia," +
                                      "Costo,'','Servicio','','' FROM [Tabla]desglosefactura WHERE IdDocumento =" + Id;
                Funcion.RegistroModificado(Instruccion);
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
        }
        /// <summary>
        /// Creates one factura from the comma-separated service Ids in Ids and returns its Id in
        /// IdRegistrado. Header data comes from a single service: the one with the lowest
        /// IdReceptor and, within that receiver, the highest Id. Every line of all listed services
        /// is copied. The services are then stamped with the factura Id and folio, and taxes and
        /// totals are recomputed through clsDocumentos. There is no catch, so failures propagate to
        /// the caller.
        /// </summary>
        public void FacturarServicios(out string Error, out string IdRegistrado, string Ids, string DesglosarPrecio, string CodigoEmpresa)
        {
            //CLASE FOLIOS
            IdRegistrado = "";
            clsFolios Folios = new clsFolios();
            // Serie and the next folio within that serie come from clsFolios. Payment form,
            // exchange rate and currency come from configuration defaults, not from the services.
            string Serie = Folios.SerieDocumento("documentofactura", CodigoEmpresa);
            string Folio = Folios.Consecutivo("documentofactura", "Folio", "", " AND Serie = '" + Serie + "' ", "", "", "", "");
            string FormaDePago = Funcion.DatoConfiguracion("FormaDePagoPredeterminada", "", "", "");
            string TipoCambio = Funcion.DatoConfiguracion("TipoCambioPredeterminado", "", "", "");
            string Moneda = Funcion.DatoConfiguracion("MonedaPredeterminada", "", "", "");

            //ORDENAR EL FUNCIONAMIENTO POR CLIENTE
            Instruccion = "SELECT d.Id AS IdServicio, MetodoDePago, c.NumCtaPago AS NumCtaPago,TipoDescuento, Localidad, Celular FROM [Tabla]documentoservicio d LEFT JOIN [Tabla]clientes c ON d.IdReceptor = c.Id WHERE d.Id IN(" + Ids + ") ORDER BY IdReceptor, d.Id DESC";

            // An empty selection yields no row, and Rows[0] then throws.
            DataRow DatosServicio = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
            string IdServicio = DatosServicio["IdServicio"].ToString();
            string MetodoDePago = DatosServicio["MetodoDePago"].ToString();
            string NumCtaPago = DatosServicio["NumCtaPago"].ToString();
            string TipoDescuento = DatosServicio["TipoDescuento"].ToString();
            // Localidad is read from the client record through the LEFT JOIN and replaces the
            // service's own receiver locality in the factura header.
            string Localidad = DatosServicio["Localidad"].ToString();
            string Celular = DatosServicio["Celular"].ToString();

            //CONCEPTOS DEL EMISOR
            DatosServicio = Funcion.DatosEmpresa("").Rows[0];



            //CABECERA DE LA FACTURA CON CONCEPTOS: TIPO FACTURA, CONDICION DE PAGO, TIPO CAMBIO, MONEDA, METODO DE PAGO, NUMERO DE CUENTA, EMISOR (ID, RFC, RZ EMISOR, ...), RECEPTOR (ID, RFC, RZ RECEPTOR, ...)
            Instruccion = "INSERT INTO [Tabla]documentofactura (TipoDescuento,PrecioPreferente,CorreoEnvio,CampoAdicional1,CampoAdicional2,CampoAdicional3,CampoAdicional4,CampoAdicional5,Version,Serie,Folio,Fecha,FormaDePago,CondicionesDePago,TipoCambio,Moneda,MetodoDePago,TipoDeComprobante,IdEmisor,RfcEmisor,RazonSocialEmisor,CalleEmisor,NoExteriorEmisor,NoInteriorEmisor,ColoniaEmisor,LocalidadEmisor,ReferenciaEmisor,MunicipioEmisor,EstadoEmisor,PaisEmisor,CodigoPostalEmisor,TelefonoEmisor,PaisExpedidoEn,TipoReceptor,IdReceptor,RfcReceptor,CodigoReceptor,NombreEmpresaReceptor,RazonSocialReceptor,CalleReceptor,NoExteriorReceptor,NoInteriorReceptor,ColoniaReceptor,LocalidadReceptor,ReferenciaReceptor,MunicipioReceptor,EstadoReceptor,PaisReceptor,CodigoPostalReceptor,TelefonoReceptor,TipoDestinatario,PaisDestinatario,LugarExpedicion,NumCtaPago,RegimenFiscal) SELECT TipoDescuento, PrecioPreferente, CorreoReceptor, Adicional1, Adicional2, Adicional3, Adicional4, Adicional5, '3.2','" + Serie + "','" + Folio + "','" + Funcion.FechaActual() + "','" + FormaDePago + "',CondicionPago,'" + TipoCambio + "','" + Moneda + "','" + MetodoDePago + "','ingreso',"
                + "'" + DatosServicio["Id"] + "','" + DatosServicio["Rfc"] + "','" + DatosServicio["RazonSocial"] + "','" + DatosServicio["Calle"] + "','" + DatosServicio["NoExterior"] + "','" + DatosServicio["NoInterior"] + "',"
                + "'" + DatosServicio["Colonia"] + "','" + DatosServicio["Localidad"] + "','" + DatosServicio["Referencia"] + "','" + DatosServicio["Municipio"] + "','" + DatosServicio["Estado"] + "','" + DatosServicio["Pais"] + "','" + DatosServicio["CodigoPostal"] + "','" + DatosServicio["Telefono"] + "','" + DatosServicio["Pais"] + "',"
                + "'Cliente',IdReceptor,RfcReceptor,CodigoReceptor,NombreEmpresaReceptor,RazonSocialReceptor,CalleReceptor,NoExteriorReceptor,NoInteriorReceptor,ColoniaReceptor,'" + Localidad + "',ReferenciaReceptor,MunicipioReceptor,EstadoReceptor,PaisReceptor,CodigoPostalReceptor,TelefonoReceptor,'Destinatario',PaisReceptor,'" + DatosServicio["Localidad"] + "' + ', ' + '" + DatosServicio["Estado"] + "','" + NumCtaPago + "','" + DatosServicio["RegimenFiscal"] + "'"
                + "FROM [Tabla]documentoservicio WHERE Id = " + IdServicio;
            // The header INSERT above takes receiver fields from the chosen service and issuer
            // fields from DatosEmpresa, with Version 3.2 and TipoDeComprobante ingreso.
            // LugarExpedicion is built as the issuer's Localidad, a comma, then Estado. The Id
            // returned here is the factura key for the next steps.
            IdRegistrado = Funcion.RegistroModificado(Instruccion, "documentofactura");

            //CONCEPTOS DEL RECEPTOR
            //INSERTAR CONCEPTOS QUE SE FACTURAN
            Instruccion = "INSERT INTO [Tabla]desglosefactura (IdDocumento,IdArticulo,Cantidad,UnidadMedida,NoIdentificacion,Descripcion,ValorUnitario,PrecioPublico,Descuento,Ieps,"
                          + "Iva,Retencion,Isr,SubImporte,Descuentos,Importe,IepsTotal,IvaTotal,RetencionTotal,IsrTotal,Total,FechaReferencia,Actualizados,Costo) "
                          + "SELECT '" + IdRegistrado + "', IdArticulo, Cantidad, UnidadMedida, NoIdentificacion, Descripcion, ValorUnitario,ValorUnitario,Descuento,Ieps,Iva,Retencion,"
                          + "Isr,SubImporte,Descuentos,Importe,IepsTotal,IvaTotal,RetencionTotal,IsrTotal,Total,'" + Funcion.FechaActual() + "',Actualizados,Costo FROM [Tabla]desgloseservicio WHERE IdDocumento IN(" + Ids + ")";
            // Lines from every listed service are copied with PrecioPublico equal to ValorUnitario
            // and FechaReferencia set to the current date.
            Funcion.RegistroModificado(Instruccion, "");

            //ACTUALIZAR SERVICIOS PARA SABER QUE FUERON FACTURADOS
            Instruccion = "UPDATE [Tabla]documentoservicio SET Grupo=" + IdRegistrado + ",FolioFactura =  '" + Serie + Folio + "' WHERE Id IN(" + Ids + ")";
            // Setting Grupo and FolioFactura on each service marks it as invoiced and points it to
            // the new factura.
            Funcion.RegistroModificado(Instruccion);

            //CALCULAR LOS TOTALES DE CADA ARTICULO
            Ids = "0";

            Instruccion = "SELECT Id FROM [Tabla]desglosefactura WHERE IdDocumento = " + IdRegistrado + " AND ((Ieps>0 AND IepsTotal=0) OR (Iva>0 AND IvaTotal=0) OR (Retencion>0 AND RetencionTotal=0) OR (Isr>0 AND IsrTotal=0))";
            foreach (DataRow Registro in Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows)
            {
                Ids += "," + Registro["Id"];
            }

            clsDocumentos Documentos = new clsDocumentos();
            // Recalculation is limited to those lines, passed with CampoReferencia Id. The
            // following GuardarTotales call on clsDocumentos then writes the header totals of the
            // new factura.
            Documentos.CalcularImportes(out Error, "desglosefactura", "Id", Ids, DesglosarPrecio, TipoDescuento);
            //GUARDAR TOTALES (Subtotal, Descuento, Importe, IEPS, IVA, Retenciones, Isr, Total) del documento
            Documentos.GuardarTotales(out Error, "factura", "IdDocumento", IdRegistrado, Moneda);
        }
        /// <summary>
        /// Fills dtDocumento with the header rows for Id. For cobros and pagos, Id is a payment row
        /// Id, and the result joins that payment to its servicio or compra account. A failing query
        /// leaves dtDocumento null with the message in Error.
        /// </summary>
        public void SeleccionarDocumento(out string Error, string Id, string Documento, out DataTable dtDocumento, string CodigoEmpresa)
        {
            Error = "";
            dtDocumento = null;
            if (Documento == "solicitud") Documento = "cotizacion";
            if (Documento == "cobros")
                Instruccion = "SELECT * FROM [Tabla]documentoservicio ds INNER JOIN [Tabla]cobros c ON ds.Id=c.IdCuenta WHERE c.Id=" + Id;
            else if (Documento == "pagos")
                Instruccion = "SELECT * FROM [Tabla]documentocompra dc INNER JOIN [Tabla]pagos p ON dc.Id=p.IdCuenta WHERE p.Id=" + Id;
            else
                Instruccion = "SELECT * FROM [Tabla]documento" + Documento + " WHERE Id=" + Id;
            try
            {
                dtDocumento = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
        }
        /// <summary>
        /// Returns one line row from desglose&lt;kind&gt;. A missing Id makes Rows[0] throw, which
        /// is caught, leaving dtArticulo null and the message in Error.
        /// </summary>
        public void SeleccionarArticuloDesglose(out string Error, string Id, string Documento, out DataRow dtArticulo, string CodigoEmpresa)
        {
            Error = "";
            dtArticulo = null;
            if (Documento == "solicitud") Documento = "cotizacion";
            Instruccion = "SELECT * FROM [Tabla]desglose" + Documento + " WHERE Id=" + Id;
            try
            {
                dtArticulo = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
        }
        /// <summary>
        /// Generic single-row read by id from any table name. Returns null with the message in
        /// Error when the row is missing or the query fails.
        /// </summary>
        public DataRow Seleccionar(out string Error, string Id, string Tabla, string CodigoEmpresa)
        {
            Instruccion = "SELECT * FROM [Tabla]" + Tabla + " WHERE id=" + Id;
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
        /// Cancels a document and undoes its stock effects. Purchases subtract what they had added
        /// to Existencias, and other kinds give back what they had taken. The exception is a
        /// Cobranza document, which skips the stock step, and a servicio in Cobranza only steps
        /// back to Previa. A servicio also zeroes linked desgloseentrada quantities and, unless in
        /// Cobranza, releases any cotizacion grouped under it. Refusals leave their message in
        /// Error and change nothing.
        /// </summary>
        public void Cancelar(out string Error, string Id, string Documento, string CodigoEmpresa)
        {
            Error = "";
            try
            {
                if (Documento == "solicitud") Documento = "cotizacion";
                // Grupo is the link to the servicio created from a cotizacion; "0" means none.
                Instruccion = "SELECT Grupo FROM [Tabla]documento" + Documento + " WHERE Id=" + Id;
                string IdGrupo = Funcion.DatoTablas(Instruccion, CodigoEmpresa);

                Instruccion = "SELECT EstadoDocumento FROM [Tabla]documento" + Documento + " WHERE Id=" + Id;
                string EstadoDocumento = Funcion.DatoTablas(Instruccion, CodigoEmpresa);

                if (EstadoDocumento == "Cancelado")
                {
                    Error = "No puede cancelar un documento que ya fue cancelado";
                    return;
                }
                // A cotizacion already converted cannot be cancelled directly. Cancelling its
                // servicio resets the cotizacion's Grupo to 0 at the end of this method, after
                // which it can be cancelled.
                if (Documento == "cotizacion" && IdGrupo != "0")
                {
                    Error = "Debe cancelar el servicio para poder cancelar la cotizacion.";
                    return;
                }
                if (Documento == "compra")
                {
                    // Actualizados is summed per article, so an article on several purchase lines
                    // gets one subtraction: lines with Actualizados 3 and 2 give Existencias -= 5.
                    Instruccion = "SELECT IdArticulo, SUM(Actualizados) AS Actualizados FROM [Tabla]desglosecompra WHERE IdDocumento =" + Id + " GROUP BY IdArticulo";
                    DataTable dtCompras = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
                    int DocCount = dtCompras.Rows.Count;

                    if (DocCount != 0)
                    {
                        for (int i = 0; i < DocCount; i++)
                        {
                            string IdArticulo = Convert.ToString(dtCompras.Rows[i]["IdArticulo"]);
                            string Actualizados = Convert.ToString(dtCompras.Rows[i]["Actualizados"]);

                            Instruccion = "UPDATE [Tabla]Articulos SET Existencias -= " + Actualizados + " WHERE Id = " + IdArticulo;
                            Funcion.RegistroModificado(Instruccion, "Articulos");
                        }
                    }
                }
                else if (EstadoDocumento != "Cobranza")
                {
                    // A single joined UPDATE returns each line's Actualizados to its article.
                    // Documents in Cobranza are excluded for every kind.
                    Instruccion = "UPDATE a SET a.Existencias += d.Actualizados FROM [Tabla]articulos a INNER JOIN [Tabla]desglose" + Documento + " d ON a.Id = d.IdArticulo WHERE d.IdDocumento=" + Id;
                    Funcion.RegistroModificado(Instruccion);
                }
                // Built for every kind but run only for a servicio: entry lines tied to the
                // servicio's lines get Cantidad 0.
                Instruccion = "UPDATE [Tabla]desgloseentrada SET Cantidad = 0 FROM [Tabla]desgloseentrada den "
                            + "INNER JOIN  [Tabla]desgloseservicio des ON den.IdDesglose = des.Id WHERE des.IdDocumento = " + Id;
                if (Documento == "servicio") Funcion.RegistroModificado(Instruccion);

                // A servicio in Cobranza goes back to Previa instead of Cancelado; every other
                // case is marked Cancelado.
                if (EstadoDocumento == "Cobranza" && Documento == "servicio")
                {
                    Instruccion = "UPDATE [Tabla]documento" + Documento + " SET EstadoDocumento='Previa' WHERE Id=" + Id;
                }
                else
                    Instruccion = "UPDATE [Tabla]documento" + Documento + " SET EstadoDocumento='Cancelado' WHERE Id=" + Id;
                Funcion.RegistroModificado(Instruccion);

                if (Documento == "servicio" && EstadoDocumento != "Cobranza")
                {
                    // Releases any cotizacion pointing at this servicio so it can be edited or
                    // cancelled again. A servicio coming from Cobranza keeps the link, because it
                    // was only moved back to Previa.
                    Instruccion = "UPDATE [Tabla]documentocotizacion SET Grupo=0, EstadoDocumento='Cotizacion' WHERE Grupo=" + Id;
                    Funcion.RegistroModificado(Instruccion);
                }
            }
            catch (Exception e)
            {
                Error = e.Message;

            }
        }
        /// <summary>
        /// Applies a requested state after repeating ComprobarDatos's state rules against the
        /// stored state. Moving a cotizacion to any state other than Solicitud or Cotizacion copies
        /// it and its lines into a new servicio, linked through Grupo; the cotizacion then also
        /// takes the requested state. Previa and Cobranza stamp FechaEntregado with the current
        /// date. Refusals set Error and write nothing.
        /// </summary>
        public void GuardarEstado(out string Error, string Id, string Documento, string EstadoDocumento, string Usuario = "", string CodigoEmpresa = "")
        {
            Error = "";
            if (Documento == "solicitud") Documento = "cotizacion";
            Instruccion = "SELECT EstadoDocumento FROM [Tabla]documento" + Documento + " WHERE Id=" + Id;
            string EstadoAnterior = Funcion.DatoTablas(Instruccion, CodigoEmpresa);

            // Unlike ComprobarDatos, these checks are chained with else, so the first failing rule
            // wins and nothing is written.
            if (EstadoAnterior == "Cancelado")
                Error = "No puede cambiar el estado de un documento que ya fue cancelado";
            else if (Documento == "cotizacion" && (EstadoAnterior == "Servicio" || EstadoAnterior == "Previa" || EstadoAnterior == "Cobranza"))
                Error = "Este documento no puede ser convertido a " + EstadoDocumento + ", ya que se encuentra en estado " + EstadoAnterior + ".";
            else if (Documento != "cotizacion" && (EstadoDocumento == "Cotizacion" || EstadoDocumento == "Solicitud"))
                Error = "Este documento no puede ser convertido a cotizacion, recomendamos que lo cancele.";
            else
            {
                //COMPROBAR QUE LOS SERVICIOS TENGAN TECNICO ASIGNADO
                Instruccion = "SELECT COUNT(Tecnico) FROM [Tabla]desgloseservicio WHERE IdDocumento = " + Id + " AND Categoria = 'Servicio' GROUP BY Tecnico ORDER BY Tecnico DESC";
                // The first count, grouped by Tecnico, decides whether the technician rule runs at
                // all; an empty or "0" result skips it. The second count finds Servicio lines
                // whose Tecnico is an empty string.
                string ConteoTecnicos = Funcion.DatoTablas(Instruccion, CodigoEmpresa);
                if (ConteoTecnicos != "" && ConteoTecnicos != "0")
                {
                    Instruccion = "SELECT COUNT(Tecnico) FROM [Tabla]desgloseservicio WHERE IdDocumento = " + Id + " AND Categoria = 'Servicio' AND Tecnico = ''";
                    string SinTecnico = Funcion.DatoTablas(Instruccion, CodigoEmpresa);
                    // Only a servicio moving to Cobranza is blocked by unassigned Servicio lines;
                    // other transitions pass.
                    if (SinTecnico != "" && SinTecnico != "0" && EstadoDocumento == "Cobranza" && Documento == "servicio")
                    {
                        Error = "Es necesario asignar un Tecnico antes de pasar el servicio a cobranza.";
                        return;
                    }
                }

                clsAccesoDatos AccesoDatos = new clsAccesoDatos();
                // With RestricionCobranza set to the exact text "true", a cotizacion cannot go
                // straight to Cobranza.
                if (AccesoDatos.DatoConfiguracion("RestricionCobranza", "", "", "") == "true" && Documento == "cotizacion" && EstadoDocumento == "Cobranza")
                {
                    Error = "Este documento no puede ser convertido a cobranza, es necesario entregar las piezas en servicio.";
                }
                else
                {
                    //CONVERTIR LA COTIZACION EN SERVICIO
                    if (Documento == "cotizacion" && EstadoDocumento != "Solicitud" && EstadoDocumento != "Cotizacion")
                    {
                        // Any requested state except Solicitud and Cotizacion, for example
                        // Servicio or Previa, creates the servicio. Error is preset so a folio
                        // failure carries this label, and it is cleared once the folio is
                        // obtained.
                        clsFolios Folios = new clsFolios();
                        Error = "Error al crear folio.";
                        string FolioNuevo = Folios.Consecutivo("documentoservicio", "Folio", "Id", "", "", "", "", "");
                        Error = "";
                        // The text is inserted unquoted, so without Previa the SELECT copies the
                        // cotizacion's own FechaEntregado column. With Previa it becomes the
                        // current date as a quoted literal.
                        string FechaEntregado = "FechaEntregado";
                        if (EstadoDocumento == "Previa") FechaEntregado = "'" + Funcion.FechaActual() + "'";

                        // The new servicio copies the cotizacion header, with Documento fixed to
                        // servicio, the current date as FechaDocumento, the requested state and
                        // the calling Usuario. FolioServicio is copied, so both records keep the
                        // same link value.
                        Instruccion = "INSERT INTO [Tabla]documentoservicio (Folio,Documento,FechaDocumento,FechaPrometido,FechaEntregado,FechaVencimiento,FechaIntereses," +
                                      "PorcentajeIntereses,CondicionPago,DiasCredito,TipoDescuento,PrecioPreferente,EstadoDocumento,DesglosarPrecio,Vendedor,Ruta,Usuario,Observaciones," +
                                      "IdReceptor,CodigoReceptor,NombreEmpresaReceptor,RfcReceptor,RazonSocialReceptor,CalleReceptor,NoExteriorReceptor,NoInteriorReceptor,ColoniaReceptor," +
                                      "LocalidadReceptor,ReferenciaReceptor,MunicipioReceptor,EstadoReceptor,PaisReceptor,CodigoPostalReceptor,TelefonoReceptor,CelularReceptor,CorreoReceptor,NumCtaPago,IdEquipo," +
                                      "Dato01,Dato02,Dato03,Dato04,Dato05,Dato06,Dato07,Dato08,Dato09,Dato10,Dato11,Dato12,Dato13,Dato14,Dato15,DescripcionFallo," +
                                      "SubImporte,Descuentos,Importe,IepsTotal,IvaTotal,RetencionTotal,IsrTotal,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra," +
                                      "Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,FolioServicio) " +
                                      "SELECT '" + FolioNuevo + "','servicio','" + Funcion.FechaActual() + "',FechaPrometido," + FechaEntregado + ",FechaVencimiento,FechaIntereses," +
                                      "PorcentajeIntereses,CondicionPago,DiasCredito,TipoDescuento,PrecioPreferente,'" + EstadoDocumento + "',DesglosarPrecio,Vendedor,Ruta,'" + Usuario + "',Observaciones," +
                                      "IdReceptor,CodigoReceptor,NombreEmpresaReceptor,RfcReceptor,RazonSocialReceptor,CalleReceptor,NoExteriorReceptor,NoInteriorReceptor,ColoniaReceptor," +
                                      "LocalidadReceptor,ReferenciaReceptor,MunicipioReceptor,EstadoReceptor,PaisReceptor,CodigoPostalReceptor,TelefonoReceptor,CelularReceptor,CorreoReceptor,NumCtaPago,IdEquipo," +
                                      "Dato01,Dato02,Dato03,Dato04,Dato05,Dato06,Dato07,Dato08,Dato09,Dato10,Dato11,Dato12,Dato13,Dato14,Dato15,DescripcionFallo," +
                                      "SubImporte,Descuentos,Importe,IepsTotal,IvaTotal,RetencionTotal,IsrTotal,Total,Abonos,Devoluciones,Intereses,Saldo,TotalLetra," +
                                      "Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,FolioServicio FROM [Tabla]documentocotizacion WHERE Id=" + Id;
                        string IdServicio = Funcion.RegistroModificado(Instruccion, "documentoservicio");

                        // Lines are copied with FechaReferencia reset to the current date and
                        // Actualizados kept, so stock already moved on the cotizacion lines
                        // carries over to the servicio lines.
                        Instruccion = "INSERT INTO [Tabla]desgloseservicio (IdDocumento,IdArticulo,Cantidad,UnidadMedida,NoIdentificacion,Descripcion,ValorUnitario," +
                                      "Descuento,Ieps,Iva,Retencion,Isr,SubImporte,Descuentos,Importe,IepsTotal,IvaTotal,RetencionTotal,IsrTotal,Total,FechaReferencia," +
                                      "Actualizados,Costo,Tecnico,Categoria,Marca,Linea,DescripcionExtensa) " +
                                      "SELECT '" + IdServicio + "', IdArticulo, Cantidad, UnidadMedida, NoIdentificacion, Descripcion, ValorUnitario," +
                                      "Descuento,Ieps,Iva,Retencion,Isr,SubImporte,Descuentos,Importe,IepsTotal,IvaTotal,RetencionTotal,IsrTotal,Total,'" + Funcion.FechaActual() + "'," +
                                      "Actualizados,Costo,Tecnico,Categoria,Marca,Linea,DescripcionExtensa FROM [Tabla]desglosecotizacion WHERE IdDocumento=" + Id;
                        Funcion.RegistroModificado(Instruccion);

                        // Grupo on the cotizacion now holds the servicio Id, which Cancelar
                        // checks.
                        Instruccion = "UPDATE [Tabla]documento" + Documento + " SET Grupo=" + IdServicio + " WHERE Id=" + Id;
                        Funcion.RegistroModificado(Instruccion);
                    }

                    // For a non-cotizacion document moving to Cobranza under RestricionCobranza,
                    // the move is refused when RestringirCobranza finds product lines with
                    // Cantidad above Actualizados.
                    if (AccesoDatos.DatoConfiguracion("RestricionCobranza", "", "", "") == "true" && Documento != "cotizacion" && EstadoDocumento == "Cobranza"
                        && RestringirCobranza(Id, CodigoEmpresa))
                    {
                        Error = "Debes entregar las piezas para poder pasar a cobranza este servicio.";
                        return;
                    }

                    // FechaEntregado is stamped together with the state when moving to Previa or
                    // Cobranza.
                    string CampoEntregado = "";
                    if (EstadoDocumento == "Previa" || EstadoDocumento == "Cobranza") CampoEntregado = " ,FechaEntregado = '" + Funcion.FechaActual() + "'";
                    // For a converted cotizacion this sets the cotizacion's own state to the
                    // requested one. ComprobarDatos and GuardarEstado later read that state to
                    // block further changes.
                    Instruccion = "UPDATE [Tabla]documento" + Documento + " SET EstadoDocumento='" + EstadoDocumento + "'" + CampoEntregado + " WHERE Id=" + Id;
                    Funcion.RegistroModificado(Instruccion);

                    if (EstadoAnterior == "Previa" && EstadoDocumento == "Servicio")
                    {
                        // Stepping back from Previa to Servicio clears the delivery date by
                        // writing a fixed placeholder timestamp. Only a servicio gets here,
                        // because a cotizacion already in Previa was refused above.
                        Instruccion = "UPDATE [Tabla]documentoservicio SET FechaEntregado = '1900-01-01 00:00:00.000' WHERE Id = " + Id;
                        Funcion.RegistroModificado(Instruccion);
                    }
                }
            }
        }

        /// <summary>
        /// For a compra line with a real article (CodigoArticulo not "0"), recalculates the
        /// article's purchase costs. It sets a weighted CostoPromedio, sets UltimoCosto to the new
        /// ValorUnitario, optionally rescales sale prices, and adds an entry to the
        /// actualizarprecios history, which EliminarArticulo uses to undo it. IdRegistrado stays
        /// empty, and for other document kinds only the history lookup runs. Any exception ends the
        /// method with its message in Error.
        /// </summary>
        public void AgregarArticulo(out string Error, out string IdRegistrado, string Documento, string IdDocumento, string CodigoArticulo, string Cantidad, string UnidadMedida,
                                    string NoIdentificacion, string Descripcion, string ValorUnitario, string Descuento, string Ieps, string Iva, string Retencion, string Isr,
                                    string Costo, string Tecnico, string Categoria, string DesglosePrecio, string TipoDescuento, string EstadoDocumento, string Marca, string Linea, bool ActualizarInventario, string Tipo, string CodigoArticulo2 = "", string PrecioPreferente = "", string CodigoEmpresa = "")
        {
            IdRegistrado = "";
            Error = "";
            try
            {
                //VERIFICAR SI SE PUEDEN CORREGIR LOS PRECIOS
                Instruccion = "SELECT actualizarprecios FROM [Tabla]articulos WHERE Id = " + CodigoArticulo;
                // ActPrec is the article's cost history text: entries of the form id:cost
                // separated by semicolons.
                string ActPrec = Funcion.DatoTablas(Instruccion, CodigoEmpresa);
                if (Documento == "compra" && CodigoArticulo != "0")
                {
                    Instruccion = "SELECT * FROM [Tabla]articuloscostos WHERE CodigoArticulo = '" + CodigoArticulo + "' AND Estado <> 'Eliminado' ";
                    // The first non-deleted articuloscostos row supplies CostoCompraPieza, the
                    // cost before this purchase. A missing row makes Rows[0] throw.
                    DataTable costosArticulo = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);

                    Instruccion = "SELECT Existencias FROM [Tabla]articulos WHERE Codigo = '" + CodigoArticulo + "' ";
                    double Existencias = Convert.ToDouble(Funcion.DatoTablas(Instruccion, CodigoEmpresa));

                    // Weighted average of the old stock at the old cost and the purchased quantity
                    // at ValorUnitario: cost 10 with 5 in stock plus 5 bought at 16 gives
                    // (50+80)/10 = 13.
                    string nuevoPromedio = this.CalcularPromedio(Convert.ToDouble(costosArticulo.Rows[0]["CostoCompraPieza"].ToString()), Existencias, Convert.ToDouble(ValorUnitario), Convert.ToDouble(Cantidad));

                    //VERIFICA SI CAMBIO EL PRECIO UNITARIO
                    clsAccesoDatos AccesoDatos = new clsAccesoDatos();
                    string query2 = "";
                    // Sale prices are rescaled only when ActualizarPrecios is "true" and the
                    // purchase cost differs from CostoCompraPieza.
                    if (AccesoDatos.DatoConfiguracion("ActualizarPrecios", "", "", "") == "true" && (Convert.ToDouble(costosArticulo.Rows[0]["CostoCompraPieza"].ToString()) != Convert.ToDouble(ValorUnitario)))
                    {
                        Instruccion = "SELECT Precio1, Precio2, Precio3, Precio4, Precio5 FROM [Tabla]articulos WHERE Codigo ='" + CodigoArticulo + "'";
                        DataTable dtPrecios = AccesoDatos.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
                        //NUEVO PRECIO
                        for (int j = 0; j < 5; j++)
                        {

                            try
                            {
                                // Each positive price keeps its ratio to cost: price 15 at old
                                // cost 10 and new cost 12 becomes 18. Zero prices stay as they
                                // are, and a value that fails conversion is set to "0".
                                if (Convert.ToDouble(dtPrecios.Rows[0][j]) > 0)
                                    dtPrecios.Rows[0][j] = calcularNuevoPrecio(Convert.ToDouble(dtPrecios.Rows[0][j]), Convert.ToDouble(costosArticulo.Rows[0]["CostoCompraPieza"].ToString()), Convert.ToDouble(ValorUnitario));

                            }
                            catch { dtPrecios.Rows[0][j] = "0"; }
                        }

                        // query2 is a SET fragment ending in a comma, placed at the front of the
                        // article UPDATE below. It stays empty when prices are not rescaled.
                        query2 = "Precio1=" + dtPrecios.Rows[0][0].ToString() + ",Precio2=" + dtPrecios.Rows[0][1].ToString() + ",Precio3=" + dtPrecios.Rows[0][2].ToString() +
                                                ",Precio4=" + dtPrecios.Rows[0][3].ToString() + ",Precio5=" + dtPrecios.Rows[0][4].ToString() + ",";
                    }

                    clsFolios Folios = new clsFolios();

                    // The new history entry pairs one less than the value Folios.Consecutivo
                    // returns for the desglose table with the cost before this purchase. An
                    // existing history is trimmed and extended by CadenaActualizarPrecios; an
                    // empty one starts as ;id:cost;.
                    if (ActPrec != "")
                    {
                       // ;4:12;5;12.3;6;23;7:23.45;  CADENA
                       // ;4:12;5:44;6:16;  CADENA

                        ActPrec = CadenaActualizarPrecios(
                                                ((Convert.ToInt32(Folios.Consecutivo("desglose" + Documento, "id", "Id", "", "", "", "", ""))) - 1)
                                                + ":" + Convert.ToDouble(costosArticulo.Rows[0]["CostoCompraPieza"].ToString()),
                                                ActPrec);


                    }
                    else
                        ActPrec = ";" + ((Convert.ToInt32(Folios.Consecutivo("desglose" + Documento, "id", "Id", "", "", "", "", ""))) - 1) + ":" + Convert.ToDouble(costosArticulo.Rows[0]["CostoCompraPieza"].ToString()) + ";";
                    //ACTUALIZA COSTO
                    Instruccion = "UPDATE [Tabla]articulos SET " + query2 + "UltimoCosto=" + ValorUnitario + ",CostoPromedio=" + nuevoPromedio + ", actualizarprecios= '" + ActPrec + "' WHERE Id =" + CodigoArticulo;
                    // One UPDATE, keyed by article Id, writes any new prices, UltimoCosto as the
                    // purchase ValorUnitario, the averaged CostoPromedio and the new history.
                    Funcion.RegistroModificado(Instruccion);
                }
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
        }
        #region Eliminar Articulo
        /// <summary>
        /// Deletes one document line by Id, reverses its stock effect and re-sums the header. For a
        /// compra it also tries to roll back the cost change the line caused, using the last entry
        /// of the article's actualizarprecios history. The permission and Cancelado rules mirror
        /// ComprobarDatos but use the EstadoDocumento passed in.
        /// </summary>
        public void EliminarArticulo(out string Error, string Documento, string IdDocumento, string Id, string EstadoDocumento, string CodigoEmpresa, string UsuarioCreacion, string IdEmpresa)
        {
            Instruccion = "SELECT FolioServicio FROM [Tabla]documento" + Documento + " WHERE Id=" + IdDocumento;
            string FolioRef = Funcion.DatoTablas(Instruccion, CodigoEmpresa);
            clsAutorizacion aut = new clsAutorizacion();
            string permiso = aut.ValidaPermiso(UsuarioCreacion, IdEmpresa, "VentasModificar", CodigoEmpresa);
            // A missing or refused VentasModificar permission blocks edits only on a Cobranza
            // document that has a FolioServicio. A Cancelado document can never be edited.
            if ((permiso == "0" || permiso == "Error") && EstadoDocumento == "Cobranza" && FolioRef != "")
                Error = "No tienes permisos para modificar un documento COBRANZA";
                else if (EstadoDocumento == "Cancelado")
                Error = "No puedes modificar un documento CANCELADO";
            else
            {
                Error = "";
                if (Documento == "solicitud") Documento = "cotizacion";
                // The purchase branch is taken when either the passed state is Compra or the table
                // kind is compra.
                if (EstadoDocumento == "Compra" || Documento == "compra")
                {
                    clsAccesoDatos AccesoDatos = new clsAccesoDatos();
                    ////CORREGIR PRECIOS
                    Instruccion = @"SELECT a.Id, a.CostoPromedio, d.costo, a.Existencias, d.Cantidad, d.ValorUnitario, d.IdArticulo, a.UltimoCosto FROM [Tabla]desglosecompra d
                                        INNER JOIN [Tabla]articulos a ON a.Id = d.IdArticulo WHERE d.Id = " + Id;
                    DataTable datosToReajust = new DataTable();
                    // Columns by position: 0 article Id, 1 CostoPromedio, 2 line costo, 3
                    // Existencias, 4 Cantidad, 5 ValorUnitario, 6 IdArticulo, 7 UltimoCosto. The
                    // code below reads them by index, so this column order must stay.
                    datosToReajust = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
                    if (datosToReajust.Rows.Count != 0)
                    {
                        //CONSULTA ANTERIORES PARA AGREGAR EL ULTIMO
                        Instruccion = "SELECT actualizarprecios FROM [Tabla]articulos WHERE Id =" + datosToReajust.Rows[0][6].ToString();
                        string Cadena = Funcion.DatoTablas(Instruccion, CodigoEmpresa);
                        string ValorCompraCostNuevo = "";
                        string ValorCompraCost = "";
                        string valorLim = "";
                        string query2 = "";
                        // The rollback happens only when this line's Id is the newest history
                        // entry. In that case the stored cost becomes UltimoCosto again and the
                        // history loses that entry. Deleting an older purchase line leaves costs
                        // unchanged.
                        if (ConsultaCadenaActualizarPrecios(out ValorCompraCost, Id, Cadena, out valorLim))
                        {
                            ValorCompraCostNuevo = ValorCompraCost;
                            Cadena = valorLim;
                            if (AccesoDatos.DatoConfiguracion("ActualizarPrecios", "", "", "") == "true")
                            {

                                Instruccion = "SELECT Precio1, Precio2, Precio3, Precio4, Precio5 FROM [Tabla]articulos WHERE Id =" + datosToReajust.Rows[0][6].ToString();
                                DataTable dtPrecios = AccesoDatos.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
                                //NUEVO PRECIO
                                for (int j = 0; j < 5; j++)
                                {

                                    try
                                    {
                                        // Prices are scaled back by the ratio of the restored cost
                                        // to the current UltimoCosto: price 18 with UltimoCosto 12
                                        // and restored cost 10 becomes 15.
                                        if (Convert.ToDouble(dtPrecios.Rows[0][j]) > 0)
                                            dtPrecios.Rows[0][j] = CalcularUltimoPrecio(Convert.ToDouble(dtPrecios.Rows[0][j]), Convert.ToDouble(datosToReajust.Rows[0][7]), Convert.ToDouble(ValorCompraCostNuevo));



                                    }
                                    catch { dtPrecios.Rows[0][j] = "0"; }
                                }

                                query2 = "Precio1=" + dtPrecios.Rows[0][0].ToString() + ",Precio2=" + dtPrecios.Rows[0][1].ToString() + ",Precio3=" + dtPrecios.Rows[0][2].ToString() +
                                                        ",Precio4=" + dtPrecios.Rows[0][3].ToString() + ",Precio5=" + dtPrecios.Rows[0][4].ToString() + ",";

                            }

                            // CostoPromedio is restored from the deleted line's costo column, not
                            // recomputed.
                            Instruccion = " UPDATE [Tabla]articulos SET " + query2 +" actualizarprecios ='" + Cadena + "', UltimoCosto = '" + ValorCompraCostNuevo + "', CostoPromedio = '" + datosToReajust.Rows[0][2].ToString() + "' WHERE Id = " + datosToReajust.Rows[0][6].ToString();
                            Funcion.RegistroModificado(Instruccion);

                        }


                    }




                    // Purchases remove the line's Actualizados from Existencias; the else branch
                    // adds it back for other kinds.
                    Instruccion = "UPDATE a SET a.Existencias -= d.Actualizados FROM [Tabla]articulos a INNER JOIN [Tabla]desglose" + Documento + " d ON a.Id = d.IdArticulo WHERE d.Id=" + Id;
                }

                else
                {
                    Instruccion = "UPDATE a SET a.Existencias += d.Actualizados FROM [Tabla]articulos a INNER JOIN [Tabla]desglose" + Documento + " d ON a.Id = d.IdArticulo WHERE d.Id=" + Id;

                }
                Funcion.RegistroModificado(Instruccion);
                // The stock UPDATE runs before the DELETE because it joins on the line row being
                // removed.
                Instruccion = "DELETE FROM [Tabla]desglose" + Documento + " WHERE Id=" + Id;
                Funcion.RegistroModificado(Instruccion);
                // Header totals are re-summed from the remaining lines; the line amounts
                // themselves are not recalculated.
                GuardarTotales(out Error, Documento, "IdDocumento", IdDocumento, CodigoEmpresa);

            }
        }
        #endregion
        /// <summary>
        /// Returns three lists for one document: Producto lines, all other lines, and, for servicio
        /// and cotizacion only, the attached maquinaria rows with the machine description. An empty
        /// IdDocumento returns all three as null with no error. Other kinds leave dtAdicionales
        /// null.
        /// </summary>
        public void ListarArticulos(out string Error, string IdDocumento, string Documento, out DataTable dtArticulos, out DataTable dtServicios, out DataTable dtAdicionales, string CodigoEmpresa)
        {
            dtArticulos = null;
            dtServicios = null;
            dtAdicionales = null;
            Error = "";
            if (IdDocumento != "")
            {
                try
                {
                    if (Documento == "solicitud") Documento = "cotizacion";
                    Instruccion = "SELECT Id,IdDocumento,Linea,NoIdentificacion,Descripcion,Cantidad,ValorUnitario,SubImporte,Descuentos,Importe FROM [Tabla]"
                                + "desglose" + Documento + " WHERE Categoria='Producto' AND IdDocumento=" + IdDocumento;
                    dtArticulos = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);

                    Instruccion = "SELECT Id,IdDocumento,Linea,NoIdentificacion,Descripcion,Cantidad,ValorUnitario,SubImporte,Descuentos,Importe FROM [Tabla]desglose" + Documento + " WHERE Categoria<>'Producto' AND IdDocumento=" + IdDocumento;
                    dtServicios = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);

                    if (Documento == "servicio" || Documento == "cotizacion")
                    {
                        // The LEFT JOIN keeps machine rows that have no matching line, giving them
                        // a null DescripcionDesg.
                        Instruccion = "SELECT D.Id AS IdD,A.Id,M.Descripcion, A.Cantidad, D.Descripcion AS DescripcionDesg "
                                     + "FROM [Tabla]maquinaria" + Documento + " A INNER JOIN [Tabla]maquinaria M "
                                     + "ON A.CodigoMaquinaria = M.Codigo "
                                     + "LEFT JOIN [Tabla]desglose" + Documento + " D ON D.Id = A.IdDesglose "
                                     + "WHERE A.IdDocumento = " + IdDocumento;
                        dtAdicionales = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);

                    }


                }
                catch (Exception e)
                {
                    Error = e.Message;
                }
            }
        }
        /// <summary>
        /// Lists a client's documents in the given table that still have a balance and are not
        /// cancelled, with Saldo exposed as Informacion. IdCliente "0" returns an empty table
        /// without querying. Query errors are rethrown as a new Exception that carries only the
        /// message.
        /// </summary>
        public DataTable ListarNotasCredito(string IdCliente, string Tabla, string CodigoEmpresa)
        {
            string Error = "";
            DataTable Documentos = new DataTable();
            if (IdCliente != "0")
            {
                Instruccion = "SELECT Id,Saldo AS Informacion FROM [Tabla]" + Tabla + " WHERE IdReceptor=" + IdCliente + " AND Saldo>0 AND EstadoDocumento<>'Cancelado'";
                try
                {
                    return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
            }
            else return Documentos;
        }
        /// <summary>
        /// Builds a document list query from a caller-supplied WHERE fragment, a state filter, an
        /// ordering and an optional row limit. Condicion and OrdenarPor are inserted as SQL text,
        /// so they must be valid fragments.
        /// </summary>
        public void ListarServicios(out string Error, out DataTable dtServicios, string Condicion, Int16 Limite, string Documento, string OrdenarPor,
                                    string TipoOrden = "ASC", string EstadoDocumento = "Todos", string CodigoEmpresa = "")
        {

            dtServicios = null;
            Error = "";
            try
            {

                // Nombre maps to the receiver name column; any other value is used as the ORDER BY
                // expression.
                if (OrdenarPor == "Nombre")
                {
                    OrdenarPor = " ORDER BY NombreEmpresaReceptor " + TipoOrden + " ";
                }
                else
                {
                    OrdenarPor = " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";
                }



                Instruccion = Funcion.DatoConfiguracion("CamposListadoDocumentos", "", "", "");
                // Extra columns from the CamposListadoDocumentos setting follow Documento directly
                // in the select list. That setting must therefore be empty or begin with a comma.
                Instruccion = "SELECT Id, CodigoReceptor AS Codigo, EstadoDocumento, NombreEmpresaReceptor AS Contacto, Dato01, Dato02, Vendedor, Documento " + Instruccion + " FROM [Tabla]documento" + Documento + " ";

                string EstadoDoc;
                if (EstadoDocumento == "Todos Servicios" || EstadoDocumento == "Todas Cotizaciones") EstadoDoc = "";
                else if (EstadoDocumento == "En Taller") EstadoDoc = "EstadoDocumento IN ('Servicio','Previa')";
                else EstadoDoc = "EstadoDocumento='" + EstadoDocumento + "'";

                if (EstadoDoc != "")
                {
                    // The state filter is ANDed onto the caller's condition, or becomes the whole
                    // condition when the caller gave none.
                    if (Condicion != "") Condicion = Condicion + " AND " + EstadoDoc;
                    else Condicion = EstadoDoc;
                }

                if (Condicion != "")
                {
                    Instruccion = Instruccion + " WHERE " + Condicion;
                }

                Instruccion += OrdenarPor;

                // OFFSET ... FETCH requires an ORDER BY, which is always appended above. For
                // example, Limite 50 keeps the first 50 rows of that ordering.
                if (Limite > 0)
                {
                    Instruccion = Instruccion + " OFFSET 0 ROWS FETCH NEXT " + Limite + " ROWS ONLY";
                }

                dtServicios = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
        }
        /// <summary>
        /// Recomputes the amounts of every line where CampoReferencia equals Folio. It runs a chain
        /// of UPDATEs in which each step reads columns written by earlier ones, so the order must
        /// stay. Desglosar means ValorUnitario includes taxes and is first reduced to a net price.
        /// An empty DesglosePrecio zeroes every tax total.
        /// </summary>
        public void CalcularImportes(out string Error, string NombreTabla, string CampoReferencia, string Folio, string DesglosePrecio, string TipoDescuento = "Porcentaje")
        {
            try
            {
                Error = "";
                if (DesglosePrecio == "Desglosar")
                {
                    // Each positive rate is divided out in turn from the already reduced price:
                    // 116 with Iva 16 becomes 116/1.16 = 100. With two rates set, the second
                    // division applies to the result of the first.
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario/((Iva/100)+1) WHERE Iva>0 AND " + CampoReferencia + "=" + Folio;
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario/((Ieps/100)+1) WHERE Ieps>0 AND " + CampoReferencia + "=" + Folio;
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario/((Retencion/100)+1) WHERE Retencion>0 AND " + CampoReferencia + "=" + Folio;
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario/((Isr/100)+1) WHERE Isr>0 AND " + CampoReferencia + "=" + Folio;
                    Funcion.RegistroModificado(Instruccion);
                    // Rounding to two decimals happens once, after all rates are removed.
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ROUND(ValorUnitario,2) WHERE " + CampoReferencia + "=" + Folio;
                    Funcion.RegistroModificado(Instruccion);
                }
                // SubImporte is Cantidad times ValorUnitario rounded to cents; for example 3 ×
                // 33.33 = 99.99.
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET SubImporte=ROUND(Cantidad*ValorUnitario,2) WHERE " + CampoReferencia + "=" + Folio;
                Funcion.RegistroModificado(Instruccion);
                // Porcentaje treats Descuento as a percentage of SubImporte, so 10 on 200 gives
                // 20. Any other TipoDescuento treats Descuento as a fixed amount.
                if (TipoDescuento == "Porcentaje")
                {
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Descuentos=ROUND((SubImporte*Descuento)/100,2) WHERE " + CampoReferencia + "=" + Folio;
                    Funcion.RegistroModificado(Instruccion);
                }
                else
                {
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Descuentos=ROUND(Descuento,2) WHERE " + CampoReferencia + "=" + Folio;
                    Funcion.RegistroModificado(Instruccion);
                }
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Importe=SubImporte-Descuentos WHERE " + CampoReferencia + "=" + Folio;
                Funcion.RegistroModificado(Instruccion);
                if (DesglosePrecio == "")
                {
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET IepsTotal=0,RetencionTotal=0,IsrTotal=0 WHERE " + CampoReferencia + "=" + Folio;
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET IvaTotal=0 WHERE " + CampoReferencia + "=" + Folio;
                    Funcion.RegistroModificado(Instruccion);
                }
                else
                {
                    // IEPS, retention and ISR are percentages of Importe. IVA is computed
                    // afterwards on Importe plus IepsTotal, so the IEPS update must run first.
                    // Importe 100 with Ieps 8 and Iva 16 gives IepsTotal 8 and IvaTotal 17.28.
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET IepsTotal=ROUND((Importe*Ieps)/100,2),RetencionTotal=ROUND((Importe*Retencion)/100,2),IsrTotal=ROUND((Importe*Isr)/100,2) WHERE " + CampoReferencia + "=" + Folio;
                    Funcion.RegistroModificado(Instruccion);
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET IvaTotal=ROUND(((Importe+IepsTotal)*Iva)/100,2) WHERE " + CampoReferencia + "=" + Folio;
                    Funcion.RegistroModificado(Instruccion);
                }
                // Continuing that example with no retentions, Total = 100 + 8 + 17.28 = 125.28.
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Total=Importe + IepsTotal + IvaTotal - RetencionTotal - IsrTotal WHERE " + CampoReferencia + "=" + Folio;
                Funcion.RegistroModificado(Instruccion);
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
        }
        /// <summary>
        /// Sums the line amounts of one document into a single row. With no matching lines SUM
        /// yields NULL, so the row holds DBNull values, which GuardarTotales detects through an
        /// empty Total string. Returns null with Error set if the query fails.
        /// </summary>
        public DataTable CalcularTotales(out string Error, string NombreTabla, string CampoReferencia, string Folio, string CodigoEmpresa)
        {
            Error = "";
            Instruccion = "SELECT SUM(SubImporte) AS SubImporte,SUM(Descuentos) AS Descuentos,SUM(Importe) AS Importe,SUM(IepsTotal+IvaTotal) AS ImpuestosTrasladados,SUM(RetencionTotal+IsrTotal) AS ImpuestosRetenidos,SUM(IepsTotal) AS IepsTotal,SUM(IvaTotal) AS IvaTotal,SUM(RetencionTotal) AS RetencionTotal,SUM(IsrTotal) AS IsrTotal,SUM(Total) AS Total,SUM(Cantidad) AS Articulos FROM [Tabla]" + NombreTabla + " WHERE " + CampoReferencia + "=" + Folio;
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
        /// Copies the sums of desglose&lt;kind&gt; onto the documento&lt;kind&gt; header and
        /// refreshes TotalLetra. Saldo is the new Total minus the stored Abonos and Devoluciones
        /// plus Intereses. For example, Total 500, Abonos 200, Devoluciones 0 and Intereses 10 give
        /// Saldo 310.
        /// </summary>
        protected void GuardarTotales(out string Error, string Documento, string CampoReferencia, string Id, string CodigoEmpresa)
        {
            DataTable Totales = CalcularTotales(out Error, "desglose" + Documento, CampoReferencia, Id, CodigoEmpresa);
            // With no lines left, all amounts become 0 and Saldo keeps only the payment
            // adjustments, for example -200 after a payment of 200.
            if (Totales.Rows[0]["Total"].ToString() == "")
            {
                string TotalLetra = Funcion.CantidadEnLetra(0, "");
                Instruccion = "UPDATE [Tabla]documento" + Documento + " SET SubImporte=0, Descuentos=0, Importe=0, IepsTotal=0, IvaTotal=0, RetencionTotal=0, IsrTotal=0, Total=0, Saldo= 0 - Abonos - Devoluciones + Intereses, TotalLetra='" + TotalLetra + "' WHERE Id=" + Id;
                Funcion.RegistroModificado(Instruccion, CodigoEmpresa);
            }
            else
            {
                // The sums are spliced unquoted, so they appear as the text form of the DataRow
                // values.
                string TotalLetra = Funcion.CantidadEnLetra(Convert.ToDouble(Totales.Rows[0]["Total"]), "");
                Instruccion = "UPDATE [Tabla]documento" + Documento + " SET SubImporte=" + Totales.Rows[0]["SubImporte"] + ", Descuentos=" + Totales.Rows[0]["Descuentos"] + ", Importe=" + Totales.Rows[0]["Importe"] + ", IepsTotal=" + Totales.Rows[0]["IepsTotal"] + ", IvaTotal=" + Totales.Rows[0]["IvaTotal"] + ", RetencionTotal=" + Totales.Rows[0]["RetencionTotal"] + ", IsrTotal=" + Totales.Rows[0]["IsrTotal"] + ", Total=" + Totales.Rows[0]["Total"] + ", Saldo=" + Totales.Rows[0]["Total"] + " - Abonos - Devoluciones + Intereses, TotalLetra='" + TotalLetra + "' WHERE Id=" + Id;
                Funcion.RegistroModificado(Instruccion);
            }
        }
        /// <summary>
        /// Generic document listing with fixed Id and receiver name columns, plus any columns from
        /// CamposListadoDocumentos. By default the newest Ids come first. Condicion, OrdenarPor and
        /// TipoOrden are inserted as SQL text, and errors are rethrown with only the message.
        /// </summary>
        public DataTable Listar(string Condicion, Int16 Limite, string Documento, string OrdenarPor = "Id", string TipoOrden = "DESC", string CodigoEmpresa = "")
        {
            string Error = "";
            Instruccion = Funcion.DatoConfiguracion("CamposListadoDocumentos", "", "", "");
            Instruccion = "SELECT Id,RazonSocialReceptor AS Empresa " + Instruccion + " FROM [Tabla]documento" + Documento;
            if (Condicion != "")
            {
                Instruccion = Instruccion + " WHERE " + Condicion;
            }
            Instruccion = Instruccion + " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";
            if (Limite > 0)
            {
                Instruccion = Instruccion + " OFFSET 0 ROWS FETCH NEXT " + Limite + " ROWS ONLY";
            }
            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
            }
        }
        /// <summary>
        /// Weighted average cost after adding Cantidad units at NuevoCost to Exist units at
        /// UltCost. When combined stock is zero or negative, or the average is not positive, the
        /// new cost is returned instead. The result is unrounded text.
        /// </summary>
        public string CalcularPromedio(double UltCost, double Exist, double NuevoCost, double Cantidad)
        {
            if ((Exist + Cantidad) > 0)
            {
                double NewCost = ((UltCost * Exist) + (NuevoCost * Cantidad)) / (Exist + Cantidad);
                if (NewCost > 0) return NewCost.ToString();
                else return NuevoCost.ToString();
            }
            else return NuevoCost.ToString();
        }
        /// <summary>
        /// The reverse of CalcularPromedio: removes CantArt units at CostArt from stock valued at
        /// CostProm. An average of 13 over 10 units, less 5 units at 16, gives (130-80)/5 = 10,
        /// rounded to two decimals. When no stock would remain or the result is not positive,
        /// CostProm is returned unchanged.
        /// </summary>
        public string CalcularCosto(double CostProm, double Exist, double CostArt, double CantArt)
        {
            if ((Exist - CantArt) > 0)
            {
                double NewCost = ((CostProm * Exist) - (CostArt * CantArt)) / (Exist - CantArt);
                if (NewCost > 0) return Math.Round(NewCost, 2).ToString();
                else return CostProm.ToString();
            }
            else return CostProm.ToString();
        }
        /// <summary>
        /// Clamps negative quantities to 0 and returns other values unchanged.
        /// </summary>
        public double comprobarCantidad(double Cantidad)
        {
            if (Cantidad < 0) return 0;
            else return Cantidad;
        }
        /// <summary>
        /// Deletes one maquinaria row by Id; maquinariasolicitud rows are kept in
        /// maquinariacotizacion. Error is always empty, and failures are rethrown with only the
        /// message.
        /// </summary>
        public void EliminarAdicionales(out string Error, string Id, string Tabla)
        {
            Error = "";
            string el = "";
            if (Tabla == "maquinariasolicitud") el = "maquinariacotizacion";
            else el = Tabla;
            Instruccion = "DELETE FROM [Tabla]" + el + " WHERE Id = " + Id;
            try { Funcion.RegistroModificado(Instruccion, Tabla); }
            catch(Exception e) { throw new Exception(e.Message); }

        }
        /// <summary>
        /// Deletes a serial row from desglose&lt;Tabla&gt;series and moves series stock the
        /// opposite way from GuardarSerie. For servicio, Existencias gets the quantity back. For
        /// any other table, such as compra, the quantity is removed.
        /// </summary>
        public void EliminarSeries(out string Error, string Id, string Tabla, string Existencias, string CodigoSerie)
        {
            Error = "";
            Instruccion = "DELETE FROM [Tabla]desglose" + Tabla + "series WHERE Id = " + Id;
            try
            {
                Funcion.RegistroModificado(Instruccion, Tabla);

                if (Tabla == "servicio") Instruccion = "UPDATE [Tabla]series SET Existencias += " + Existencias + " WHERE CodigoSerie = '" + CodigoSerie + "' ";
                else Instruccion = "UPDATE [Tabla]series SET Existencias -= " + Existencias + " WHERE CodigoSerie = '" + CodigoSerie + "' ";
                Funcion.RegistroModificado(Instruccion, Tabla);
            }
            catch (Exception e) { throw new Exception(e.Message); }

        }
        /// <summary>
        /// Returns true when the servicio still has product lines whose Cantidad exceeds
        /// Actualizados; GuardarEstado then refuses the move to Cobranza. Any result other than the
        /// text "0", including an empty one, counts as restricted.
        /// </summary>
        public bool RestringirCobranza(string id, string CodigoEmpresa)
        {
            // This local helper shadows the shared Funcion field for this query only.
            clsAccesoDatos Funcion = new clsAccesoDatos();
            Instruccion = "SELECT CASE WHEN COUNT(Id) = '' THEN 0 ELSE COUNT(Id) END "
                            + "FROM [Tabla]desgloseservicio WHERE cantidad>actualizados AND Categoria = 'Producto' "
                            + "AND IdDocumento =" + id;
            if (Funcion.DatoTablas(Instruccion, CodigoEmpresa) == "0")
                return false;
            else return true;
        }
        /// <summary>
        /// Keeps the price-to-cost ratio when cost moves from UltimoCosto to NuevoCosto: 15 at cost
        /// 10, with a new cost of 12, gives 18. A negative result falls back to the old price
        /// rounded to whole units; otherwise the result is unrounded text.
        /// </summary>
        public string calcularNuevoPrecio(double Precio, double UltimoCosto, double NuevoCosto)
        {
            double Operacion = ((Precio / UltimoCosto) * NuevoCosto);
            if (Operacion < 0) return Math.Round(Precio, 0).ToString();
            else return Operacion.ToString();
        }
        /// <summary>
        /// The same ratio rule, used when undoing a purchase: the price is scaled from CostoActual
        /// back to UltimoCosto, so 18 at 12 going back to 10 gives 15.
        /// </summary>
        public string CalcularUltimoPrecio(double Precio, double CostoActual, double UltimoCosto)
        {
            double Operacion = ((Precio / CostoActual) * UltimoCosto);
            if (Operacion < 0) return Math.Round(Precio, 0).ToString();
            else return Operacion.ToString();
        }
        /// <summary>
        /// Appends valor to the history text while keeping at most four earlier entries. Only split
        /// positions 6 down to 0 are read; positions past the end throw and are skipped by the
        /// empty catch. Example: ";4:12;5:44;6:16;" plus "7:20" gives ";4:12;5:44;6:16;7:20;". With
        /// five entries already stored the oldest is dropped, so the history holds at most five.
        /// </summary>
        private string CadenaActualizarPrecios(string valor, string cadena)
        {
            string[] x = cadena.Split(';');
            string valorC = "";
            int valores = 0;

            for (int w = 6; w >= 0; w--)
            {
                try
                {
                    if(x[w] != "")
                    { 
                        // Prepending while walking backwards keeps the entries in their stored
                        // order. The doubled semicolons this creates are collapsed when the result
                        // is returned.
                        valorC = ";" + x[w] + ";" + valorC;
                        valores++;
                    }
                    if (valores == 4)                    
                        w = -1;                     
                }
                catch { }
            }

            // The new entry always goes last, which is why ConsultaCadenaActualizarPrecios looks
            // only at the last entry.
            valorC = valorC + ";" + valor + ";";
            return valorC.Replace(";;", ";");

        }
        /// <summary>
        /// Looks for id in the newest history entry only, the last non-empty piece. On a match,
        /// valor receives its cost and nuevaCadena is the history without that entry; otherwise
        /// valor stays "0". For example, ";4:12;5:44;6:16;" with id 6 returns true, valor 16 and
        /// ";4:12;5:44;". Empty input returns false and leaves the text unchanged.
        /// </summary>
        private bool ConsultaCadenaActualizarPrecios(out string valor, string id, string cadena, out string nuevaCadena)
        {


            //;4:12;5;12.3;6;23;7:23.45; 

            valor = "0";
            nuevaCadena = cadena;
            if (cadena != "")
            {
                string[] x = cadena.Split(';');
                string valorC = "";
                int valores = 0;
                bool Encontrado = false;

                for (int w = 6; w >= 0; w--)
                {
                    try
                    {
                        if (x[w] != "")
                        {
                            string[] y = x[w].Split(':');
                            valores++;

                            // valores counts non-empty pieces from the end, so only the first
                            // piece met can match.
                            if (valores == 1 && y[0] == id)
                            {

                                valor = y[1];
                                // Blanking the matched piece leaves an empty ;; slot in valorC,
                                // which the replacements below remove.
                                x[w] = "";
                                Encontrado = true;
                            }

                            valorC = ";" + x[w] + ";" + valorC;


                        }

                        // Walking stops after four non-empty pieces, so older entries are dropped
                        // from nuevaCadena.
                        if (valores == 4)
                            w = -1;

                    }
                    catch { }
                }

                // If the removed entry was the only one, valorC is just ";;" and the history
                // becomes empty.
                if (valorC == ";;")
                    nuevaCadena = "";
                else
                    nuevaCadena = valorC.Replace(";;", ";");

                // A second pass is needed because Replace handles non-overlapping pairs.
                // ";4:12;;5:44;;;" becomes ";4:12;5:44;;" after the first pass and ";4:12;5:44;"
                // after this one.
                nuevaCadena = nuevaCadena.Replace(";;", ";");
                return Encontrado;




            }
            else
            {
                return false;
            }





        }
        /// <summary>
        /// Records a serial number on a document line in desglose&lt;Documento&gt;series and
        /// updates the series master. For a compra, a new barcode and serial pair is created with
        /// Existencias equal to Cantidad. A pair that is already registered has its data and
        /// Existencias overwritten. For other kinds, Existencias is reduced by Cantidad. Returns
        /// what RegistroModificado gives for the line insert, or empty when validation fails.
        /// </summary>
        public string GuardarSerie(out string Error, string Id, string IdDesglose, string IdCobro, string CodigoBarras, string CodigoSerie, string Dato01, string Dato02,
                                   string Dato03, string Dato04, string Dato05, string Cantidad, string ValorUnitario, string Descuento, string Ieps, string Iva,
                                   string Retencion, string Isr, string Subimporte, string Descuentos, string Importe, string IepsTotal, string IvaTotal, string RetencionTotal,
                                   string IsrTotal, string Total, string Abonos, string Saldo, string FechaRegistro, string FechaCaducidad, string UsuarioRegistro, string Documento, string CodigoEmpresa)
        {

            Error = "";
            string RegistroActual = "";
            string Estado;
            // Validation also sets Estado: Registrado when the barcode and serial pair already
            // exists in series, Nuevo otherwise.
            ComprobarDatosSeries(out Error, out Estado, CodigoBarras, CodigoSerie, CodigoEmpresa);

            if (Error != "") return "";
            else
            {
                try
                {

                    // Both dates go through Convert.ToDateTime and FormatoFecha, so an empty or
                    // unparseable date throws and Error receives the message.
                    Instruccion = "INSERT INTO [Tabla]desglose" + Documento + "series (IdDesglose, IdCobro, CodigoBarras, CodigoSerie, Dato01, Dato02,Dato03,Dato04,Dato05,Cantidad, ValorUnitario, Descuento, Ieps,Iva, Retencion, Isr, "
                                   + "SubImporte,Descuentos, Importe, IepsTotal, IvaTotal, RetencionTotal, IsrTotal, Total, Abonos, Saldo, FechaRegistro, UsuarioRegistro, FechaCaducidad) "
                                   + " VALUES ('" + IdDesglose + "','" + IdCobro + "','" + CodigoBarras + "','" + CodigoSerie + "','" + Dato01 + "','" + Dato02 + "','" + Dato03 + "','" + Dato04 + "','" + Dato05 + "','"
                                      + Cantidad + "','" + ValorUnitario + "','" + Descuento + "','" + Ieps + "','" + Iva + "','" + Retencion + "','" + Isr + "','" + Subimporte + "','" + Descuentos + "','" + Importe + "','" + IepsTotal + "','"
                                         + IvaTotal + "','" + RetencionTotal + "','" + IsrTotal + "','" + Total + "','" + Abonos + "','" + Saldo + "','" + Convert.ToDateTime(FechaRegistro).ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", "")) + "','" + UsuarioRegistro
                                         + "','" + Convert.ToDateTime(FechaCaducidad).ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", "")) + "')";
                    RegistroActual = Funcion.RegistroModificado(Instruccion);

                    if (Documento == "compra")
                    {
                        if (Estado == "Nuevo")
                        {
                            Instruccion = "INSERT INTO [Tabla]series (CodigoBarras,CodigoSerie,Dato01,Dato02,Dato03,Dato04,Dato05,Existencias) VALUES  " +
                                      "('" + CodigoBarras + "','" + CodigoSerie + "','" + Dato01 + "','" + Dato02 + "','" + Dato03 + "','" + Dato04 + "','" + Dato05 + "','" + Cantidad + "')";
                        }
                        else
                        {
                            // This update targets the series row given by the Id argument.
                            // Existencias is set to Cantidad, not added to it.
                            Instruccion = "UPDATE [Tabla]series SET CodigoBarras = '" + CodigoBarras + "', CodigoSerie= '" + CodigoSerie + "', Dato01='" + Dato01 + "',Dato02='" + Dato02 + "',Dato03='" + Dato03 + "'," +
                                                                        "Dato04='" + Dato04 + "',Dato05='" + Dato05 + "',Existencias=" + Cantidad + " WHERE Id = " + Id;

                        }
                    }
                    else
                        Instruccion = "UPDATE [Tabla]series SET Existencias -=" + Cantidad + " WHERE Id = " + Id;

                    Funcion.RegistroModificado(Instruccion);

                }
                catch (Exception e)
                {
                    Error = Error + " " + e.Message;
                }
                return RegistroActual;
            }
        }
        /// <summary>
        /// An empty CodigoSerie sets Error. The lookup still runs, and finding the pair changes
        /// Estado to Registrado whether or not Error was set.
        /// </summary>
        protected void ComprobarDatosSeries(out string Error, out string Estado, string CodigoBarras, string CodigoSerie, string CodigoEmpresa)
        {
            Error = "";
            string EstadoS;
            Estado = "Nuevo";
            if (CodigoSerie == "") Error = "Debe indicar un numero de serie";
            EstadoS = Funcion.DatoTablas("SELECT Id FROM [Tabla]series WHERE CodigoBarras = '" + CodigoBarras + "' AND CodigoSerie ='" + CodigoSerie + "' ",CodigoEmpresa);
            if (EstadoS != "") {
                
                Estado = "Registrado";
            }



        }
        /// <summary>
        /// Lists serial movements as a UNION of purchase lines and service lines, each joined
        /// through its desglose line to the document header. Purchase quantities go in the fifth
        /// column and service quantities in the sixth. Condicion, the ordering and the optional row
        /// limit are appended as SQL text, and errors are rethrown with only the message.
        /// </summary>
        public DataTable ListarSeries(string Condicion, Int16 Limite, string Documento, string OrdenarPor = "DCS.FechaRegistro", string TipoOrden = "DESC", string CodigoEmpresa = "")
        {
            string Error = "";
            Instruccion = Funcion.DatoConfiguracion("CamposListadoSeries", "", "", "");
            Instruccion = "SELECT DC.Descripcion, DCS.CodigoSerie, C.FechaDocumento,DCS.FechaRegistro, DCS.Cantidad AS Compra, 0.00 "
                                          + "FROM [Tabla]documentocompra C INNER JOIN [Tabla]desglosecompra DC ON C.Id = DC.IdDocumento "
                                          + "INNER JOIN [Tabla]desglosecompraseries DCS ON DCS.IdDesglose = DC.Id "
                                          + "UNION SELECT DC.Descripcion, DCS.CodigoSerie, C.FechaDocumento,DCS.FechaRegistro, 0.00, DCS.Cantidad AS Servicio FROM [Tabla]documentoservicio C INNER JOIN [Tabla]desgloseservicio DC ON C.Id = DC.IdDocumento "
                                          + "INNER JOIN [Tabla]desgloseservicioseries DCS ON DCS.IdDesglose = DC.Id ";

            if (Condicion != "")
            {
                Instruccion = Instruccion + " WHERE " + Condicion;
            }
            Instruccion = Instruccion + " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";
            if (Limite > 0)
            {
                Instruccion = Instruccion + " OFFSET 0 ROWS FETCH NEXT " + Limite + " ROWS ONLY";
            }
            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
            }
        }
        #endregion
    }
}
