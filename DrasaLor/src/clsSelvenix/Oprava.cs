/*
 * Plain data classes with no behaviour of their own, used as models for an ASP.NET MVC
 * application. They are filled by the framework's model binder or by calling code and then read
 * back. Documentos is one wide, flat, mutable model, and its two lists hold row objects of types
 * DatosGrilla and DatosValidacion. ResponseModel, ListadoDocumentos and Envio are small result and
 * message shapes. The classes do no validation, computation or cross-checking between properties,
 * so any rule linking two values has to be enforced by whoever fills them.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Has only the implicit parameterless constructor and public get/set auto-properties, so the
    /// MVC model binder can create and fill it from form or query values. Any value not posted
    /// keeps its default: null for strings, arrays and lists, false for bools and 0 for numbers.
    /// Most amounts, dates and counts are typed as string and are stored exactly as received. No
    /// Required or Range attribute appears, so an empty or malformed entry is not rejected here.
    /// </summary>
    public class Documentos
    {
        public string Documento { get; set; }

        public string MetodoPago { get; set; }

        public string BuscarDocumento { get; set; }

        public string TipoDocumento { get; set; }

        public string Buscar { get; set; }

        public string Folio { get; set; }

        public string Serie { get; set; }

        public string  SerieEscrita { get; set; }

        public string FolioServicio { get; set; }

        public string FolioMostrado { get; set; }

        public string FolioAleatorio { get; set; }

        public string FolioRecurrente { get; set; }

        public string FolioUnicoDocumentos { get; set; }

        public string FolioCotizacion { get; set; }

        public string FolioVentaCompra { get; set; }
        public string FolioDevolucion { get; set; }
        public string FolioFactura { get; set; }
        public string FolioCredito { get; set; }
        public string FolioSalidaEntrada { get; set; }
        public string FolioNomina { get; set; }
        public string NombreValidacion { get; set; }
        /// <summary>
        /// Dates are held as text in whatever format the sender used. Comparing or sorting them
        /// needs an explicit parse with a known culture, because two strings for the same day can
        /// differ.
        /// </summary>
        public string FechaDocumento { get; set; }
        public string FechaPrometido { get; set; }
        public string FechaEntregado { get; set; }
        public string FechaVencimiento { get; set; }
        public string FechaNotificacion { get; set; }
        public string CondicionPago { get; set; }
        /// <summary>
        /// Although these values look numeric, they are strings, so a value such as "30" must be
        /// parsed before arithmetic. An empty string and null both stay distinct from zero.
        /// </summary>
        public string DiasCredito { get; set; }
        public string CodigoPromocion { get; set; }
        public string CodigoMoneda { get; set; }
        public string TipoCambio { get; set; }
        public string ReceptorFacturacion { get; set; }

        public string SucursalFacturacion { get; set; }

        public string CodigoRemitente { get; set; }
        public string NombreEmpresaRemitente { get; set; }
        public string SucursalRemitente { get; set; }
        public string RazonSocialRemitente { get; set; }
        public string DireccionRemitente { get; set; }
        public string CodigoDestinatario { get; set; }
        public string NombreEmpresaDestinatario { get; set; }
        public string SucursalDestinatario { get; set; }
        public string RazonSocialDestinatario { get; set; }
        public string DireccionDestinatario { get; set; }
        public string Observaciones { get; set; }
        public string CorreoEnvio { get; set; }
        public string CodigoEquipo { get; set; }
        public string VarCodigoEquipo { get; set; }
        /// <summary>
        /// These two arrays are independent properties and nothing here keeps their lengths equal,
        /// so code that pairs them by index must check both bounds.
        /// </summary>
        public string[] DatosEquipo { get; set; }
        public string[] CamposDatosEquipo { get; set; }

        /// <summary>
        /// DataType.MultilineText only changes how EditorFor renders the field, as a textarea
        /// instead of a single-line input. It does not trim, limit or alter the stored text.
        /// </summary>
        [DataType(DataType.MultilineText)]
        public string DescripcionFallo { get; set; }
        public string SubImporte { get; set; }
        public string DescuentoGeneral { get; set; }

        public string TipoDescuento { get; set; }
        public string DescuentoIndividual { get; set; }
        public string Importe { get; set; }
        public string ImpuestosTrasladados { get; set; }
        public string ImpuestosRetenidos { get; set; }
        public string Total { get; set; }
        public string Abonos { get; set; }
        public string Devoluciones { get; set; }
        public string Intereses { get; set; }
        public string Saldo { get; set; }
        public string TotalLetra { get; set; }
        public string Adicional1 { get; set; }
        public string Adicional2 { get; set; }
        public string Adicional3 { get; set; }
        public string Adicional4 { get; set; }
        public string Adicional5 { get; set; }
        public string Estado { get; set; }
        public string FechaCreacion { get; set; }
        public string UsuarioCreacion { get; set; }

        public string FechaModificacion { get; set; }
        public string UsuarioModificacion { get; set; }
        public string DigitoConcatenacion { get; set; }
        public string VarNombreValidacion { get; set; }
        public string SeEntregaA { get; set; }
        public string TipoComprobante { get; set; }
        public string TipoRelacion { get; set; }
        public string UUIDRelacionado { get; set; }
        public string AsuntoEnvio { get; set; }
        public string NombreArchivoEnvio { get; set; }
        [DataType(DataType.MultilineText)]
        public string MensajeEnvio { get; set; }
        /// <summary>
        /// Defaults to false when the field is absent from the posted data.
        /// </summary>
        public bool GuardarMensaje { get; set; }
        public string ClaveUnidad { get; set; }
        public string Datos { get; set; }
        public string NoIdentificacion { get; set; }
        public string ClaveProdServicio { get; set; }
        public string IdsSeries { get; set; }
        public string Ruta { get; set; }
        public string Id { get; set; }
        public string FolioDocumento { get; set; }
        public string NumeroArticulo { get; set; }
        public string CodigoArticulo { get; set; }
        public string Cantidad { get; set; }
        public string UnidadMedida { get; set; }
        public bool VentaPorCaja { get; set; }
        public string DescripcionDes { get; set; }
        
        [DataType(DataType.MultilineText)]
        public string DescripcionComplementaria { get; set; }
        /// <summary>
        /// Unlike most money values in this class, this one is a decimal. A posted value the binder
        /// cannot convert leaves a model-state error and the property keeps 0 instead of holding
        /// the raw text.
        /// </summary>
        public decimal ValorUnitario { get; set; }
        public string Descuento { get; set; }
        public string TipoDescuentoDes { get; set; }
        public string SubImporteDes { get; set; }
        public string DescuentosDes { get; set; }
        public string ImporteDes { get; set; }
        public string ImpuestosTrasladadosDes { get; set; }
        public string ImpuestosRetenidosDes { get; set; }
        public string TotalDes { get; set; }
        public string FechaReferencia { get; set; }
        public string Actualizados { get; set; }
        public string Validados { get; set; }
        public string Costo { get; set; }
        public string Tecnico { get; set; }
        public string EstadoDes { get; set; }
        public string FechaCreacionDes { get; set; }
        public string UsuarioCreacionDes { get; set; }
        public string FechaModificacionDes { get; set; }
        public string UsuarioModificacionDes { get; set; }
        public string Categoria { get; set; }
        public string MotivoDescuento { get; set; }
        public string UsoDelCfdi { get; set; }
        public string PrecioPreferente { get; set; }
        /// <summary>
        /// The Display name only supplies label text for helpers such as LabelFor. The binding key
        /// stays the property name, so renaming the property breaks posted forms even if the label
        /// is unchanged.
        /// </summary>
        [Display(Name = "No crear venta al hacer factura")]
        public bool NoCrearVentaAlFacturar { get; set; }
        public string TipoOperacion { get; set; }
        public string ClavePedimento { get; set; }
        public string CertificadoOrigen { get; set; }
        public string NumCertificadoOrigen { get; set; }
        public string Incoterm { get; set; }
        public string SubDivision { get; set; }
        public string NumExportadorConfiable { get; set; }
        public string ObservacionesCE { get; set; }
        public string MotivoTraslado { get; set; }
        public string TipoCambioUSD { get; set; }
        public string TotalUSD { get; set; }
        public string RegistroFiscal { get; set; }
        public string ResidenciaFiscal { get; set; }
        public string FraccionArancelaria { get; set; }
        public string CantidadAduana { get; set; }
        public string UnidadAduana { get; set; }
        public string ValorUnitarioAduana { get; set; }
        public string ValorDolares { get; set; }
        public string NoIdentificacionDescripcion { get; set; }
        public string Marca { get; set; }
        public string Modelo { get; set; }
        public string SubModelo { get; set; }
        public string NumeroSerie { get; set; }
        public string NoAutorizacion { get; set; }
        public string FechaAutorizacion { get; set; }
        public string Leyenda { get; set; }
        public string CodigoArticuloSer { get; set; }
        public string CantidadSer { get; set; }
        public string FechaCaducidad { get; set; }
        public string Alto { get; set; }
        public string Largo { get; set; }
        public string Ancho { get; set; }
        public string Peso { get; set; }
        public string Dato01 { get; set; }
        public string Dato02 { get; set; }
        public string Dato03 { get; set; }
        public string Dato04 { get; set; }
        public string Dato05 { get; set; }
        public bool CapturaPorCodigo { get; set; }
        public string ConteoVenta { get; set; }
        public string CodigoVenta { get; set; }
        public string CodigoP { get; set; }
        public string CodigoC { get; set; }
        public string NombreEmpresa { get; set; }
        public string RazonSocial { get; set; }
        public string Domicilio { get; set; }
        public string Moneda { get; set; }
        public string Vendedor { get; set; }
        public string Rutas { get; set; }
        public string Cuenta { get; set; }
        public string Ubicacion { get; set; }
        public bool InventarioArticulos { get; set; }
        public bool InventarioSeries { get; set; }
        public string TipoImpresion { get; set; }
        public string FormatoImpresion { get; set; }
        public bool AgregarSeries { get; set; }
        public string DesglosarPrecios { get; set; }
        public string Timbrado { get; set; }
        public string Tecnicos { get; set; }
        public bool DesglosarSeries { get; set; }
        public string TipoCapturaSerie { get; set; }
        public bool PesoEspecifico { get; set; }
        /// <summary>
        /// These two counts are ints, but DecimalesCostos below is a string, so each one needs
        /// different handling when it is used for rounding.
        /// </summary>
        public int DecimalesCantidades { get; set; }
        public int DecimalesDinero { get; set; }
        public string InicioConsecutivo { get; set; }
        public string DigitosConsecutivo { get; set; }
        public string Complemento { get; set; }
        public bool Acumular { get; set; }
        public string VerificarExistencias { get; set; }
        public bool RedondearPrecios { get; set; }
        public bool MDC { get; set; }
        public string CamposListadoSeries { get; set; }
        public bool ActualizarPrecios { get; set; }
        public string SerieVenta { get; set; }
        public bool ActivarSerieVenta { get; set; }
        public bool RedondearCostos { get; set; }
        /// <summary>
        /// Kept as text, so rounding code must parse it. For example, "2" becomes 2 decimals only
        /// after conversion, and an empty value gives no number at all.
        /// </summary>
        public string DecimalesCostos { get; set; }
        public string CamposEquipos { get; set; }
        public string CamposAutocompletarDesglose { get; set; }
        public bool VerificarCantidades { get; set; }
        /// <summary>
        /// These Display names set only the visible labels. For example, ImprimirFactura shows as
        /// "Imprimir" while the separate Imprimir property further down is a different field with
        /// its own binding key.
        /// </summary>
        [Display(Name = "Imprimir")]
        public bool ImprimirFactura { get; set; }
        [Display(Name = "Nueva captura")]
        public bool NuevaFactura { get; set; }
        [Display(Name = "Enviar")]
        public bool EnviarFactura { get; set; }
        [Display(Name = "Capturar Preferido")]
        public bool Preferido { get; set; }
        [Display(Name = "Preferido")]
        public bool DesglosePreferido { get; set; }
        [Display(Name = "Recalcular total de nota al selecciona precio")]
        public bool CambiarPrecioDesglose { get; set; }
        public bool Pagare { get; set; }
        public bool MostrarEspacioDesglose { get; set; }
        public string Titulo { get; set; }
        [DataType(DataType.MultilineText)]
        public string Opcional1 { get; set; }
        [DataType(DataType.MultilineText)]
        public string Opcional2 { get; set; }
        [DataType(DataType.MultilineText)]
        public string Opcional3 { get; set; }
        [DataType(DataType.MultilineText)]
        public string Opcional4 { get; set; }
        [DataType(DataType.MultilineText)]
        public string Opcional5 { get; set; }
        public string FolioAbonar { get; set; }
        public string FechaAbono { get; set; }
        public string NotaCredito { get; set; }
        public string Referencia { get; set; }
        public string BancoAbono { get; set; }
        public string FormaPago { get; set; }
        public string FolioUnicoDocumentosRelacionado { get; set; }
        public string FolioAleatorioRelacionado { get; set; }
        public string FolioRelacionado { get; set; }
        public string RazonSocialRelacionado { get; set; }
        public string SucursalRelacionado { get; set; }
        public string FechaDocumentoRelacionado { get; set; }
        public string TotalRelacionado { get; set; }
        public string TipoCosto { get; set; }
        /// <summary>
        /// The model binder fills this property only from a multipart/form-data post with a file
        /// field of the same name. Otherwise it stays null, so callers must null-check it before
        /// reading the stream, which belongs to the current request.
        /// </summary>
        public HttpPostedFileBase ImportarXml { get; set; }
        /// <summary>
        /// The list is not initialised, so it is null unless assigned or bound. The binder fills it
        /// from indexed field names such as userList[0].CodigoSerie, so the lowercase property name
        /// is part of the form contract.
        /// </summary>
        public List<DatosGrilla> userList { get; set; }
        /// <summary>
        /// Bound the same way as userList, with keys such as ListaValidacion[0].Escaneados, and
        /// also null until assigned.
        /// </summary>
        public List<DatosValidacion> ListaValidacion { get; set; }
        public string FolioAbono { get; set; }
        public string FolioCaja { get; set; }
        public string FechaPago { get; set; }
        public string Tipo { get; set; }
        public string FolioCreditoPago { get; set; }
        public string CodigoMonedaPago { get; set; }
        public string TipoCambioPago { get; set; }
        public string FormatoPago { get; set; }
        public string AbonoTotalPago { get; set; }
        public string ReferenciaPago { get; set; }
        public string FechaAplicacionPago { get; set; }
        public string FolioOperacionBanco { get; set; }
        public string Banco { get; set; }
        public bool Imprimir { get; set; }
        public string Mensaje { get; set; }
        public string FiltrarPor { get; set; }
        public string Factura { get; set; }
        public string NumeroOperacion { get; set; }
        public string  TipoCadPago { get; set; }
        public string CertPago { get; set; }
        public string CadPago { get; set; }
        public string SelloPago { get; set; }
        public string CodigoClienteProveedor { get; set; }
        public string SucursalClienteProveedor { get; set; }
        public string Series { get; set; }
        public string TipoNota { get; set; }
        public string Consultar { get; set; }
        /// <summary>
        /// These permission values are plain strings with no fixed set of allowed values here, so
        /// checks against them depend on the exact text the caller writes, including case.
        /// </summary>
        public string Crear { get; set; }
        public string Modificar { get; set; }
        public string Cancelar { get; set; }
        public string MensajePermisos { get; set; }
        public string ValidacionPermisos { get; set; }
        public string EstadoPermisos { get; set; }



    }

    /// <summary>
    /// Row type for the userList property of Documentos. Id is an int, so a non-numeric posted Id
    /// fails binding and leaves 0, while the size and stock values are text.
    /// </summary>
    public class DatosGrilla
    {
        public int Id { get; set; }
        public string CodigoSerie { get; set; }
        public string Seleccionar { get; set; }
        public string Alto { get; set; }
        public string Largo { get; set; }
        public string Ancho { get; set; }
        public string ExistenciasPiezas { get; set; }
        public string Superficie { get; set; }
        public string Placas { get; set; }
        /// <summary>
        /// The only bool in the row, so an unposted value reads as false rather than null and
        /// cannot be told apart from an explicit false.
        /// </summary>
        public bool Marcar { get; set; }
        public string Caducidad { get; set; }
    }

    /// <summary>
    /// Row type for ListaValidacion. Pedidos, Escaneados and Faltan are independent strings, and
    /// Faltan is not derived from the others: with Pedidos "5" and Escaneados "3", Faltan holds
    /// whatever was set, not "2", unless the caller computes it.
    /// </summary>
    public class DatosValidacion
    {
        public int Id { get; set; }
        public string CodigoSerie { get; set; }
        public string CodigoArticulo { get; set; }
        public string CodigoBarras { get; set; }
        public string Descripcion { get; set; }
        public string ValorUnitario { get; set; }
        public string Pedidos { get; set; }
        public string Escaneados { get; set; }
        public string Faltan { get; set; }
    }

    /// <summary>
    /// Several property names here are lowercase and others are PascalCase. A serializer that keeps
    /// names as written exposes them with this exact casing, so clients reading keys like respuesta
    /// or redirect depend on it.
    /// </summary>
    public class ResponseModel
    {
        public bool respuesta { get; set; }
        public string FolioGrupo { get; set; }
        public string redirect { get; set; }
        public string DireccionCobros { get; set; }
        public string error { get; set; }
        public string FolioVentaCompra { get; set; }
        public string Tipo { get; set; }
        public string FormatoImpresion { get; set; }
        public string FormatoImpresionCobro { get; set; }
        public bool ImprimirFactura { get; set; }
    }

    /// <summary>
    /// A result shape with PascalCase names. Its Respuesta and Error correspond to respuesta and
    /// error in ResponseModel, but as serialized keys they do not match because of the case
    /// difference.
    /// </summary>
    public class ListadoDocumentos
    {
        public bool Respuesta { get; set; }
        public string Direccion { get; set; }
        public string Error { get; set; }
        public string Folio { get; set; }
        public string Documento { get; set; }
        public string Estado { get; set; }
    }

    /// <summary>
    /// Message fields are plain strings and Incluir defaults to false, so an inclusion is off
    /// unless it is explicitly set or posted.
    /// </summary>
    public class Envio
    {
        public string Para { get; set; }
        public string Asunto { get; set; }
        public string NombreArchivo { get; set; }
        public string Mensaje { get; set; }
        public bool Incluir { get; set; }
        public string Estado { get; set; }
    }
}
