/*
 * Holds one article's values as public get/set properties with no logic or validation of its own.
 * Besides the article's own data it carries purchase-cost figures, tax lists, five price tiers,
 * permission strings and a list of currency items for a drop-down.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using System.ComponentModel.DataAnnotations;

namespace DrasaLor.clsSelvenix
{
    public class Articulos
    {
        /// <summary>
        /// Option items for an MVC drop-down list; each SelectListItem carries its own text, value
        /// and selected flag.
        /// </summary>
        public IEnumerable<SelectListItem> ListaMonedas { get; set; }
        //DESCRIPCION--------------
        public string Codigo { get; set; }
        public string VarCodigo { get; set; }
        public string CodigoBarras { get; set; }
        public string Descripcion { get; set; }
        /// <summary>
        /// MultilineText makes MVC editor templates render this as a textarea instead of a
        /// single-line input; Clasificacion below carries the same hint.
        /// </summary>
        [DataType(DataType.MultilineText)]
        public string DescripcionExtensa { get; set; }
        /// <summary>
        /// Pieza and Caja fields form parallel sets, each with a unit, a last cost, an average cost
        /// and a sale price.
        /// </summary>
        public string UnidadMedidaPieza { get; set; }
        public decimal UltimoCostoPieza { get; set; }
        public decimal CostoPromedioPieza { get; set; }
        public decimal PrecioVentaPieza { get; set; }
        public bool VentaPorCaja { get; set; }
        public decimal PiezasPorCaja { get; set; }
        public string UnidadMedidaCaja { get; set; }
        public decimal UltimoCostoCaja { get; set; }
        public decimal CostoPromedioCaja { get; set; }
        public decimal PrecioVentaCaja { get; set; }
        public string CodigoMoneda { get; set; }
        public string Categoria { get; set; }
        public string Grupo { get; set; }
        [DataType(DataType.MultilineText)]
        public string Clasificacion { get; set; }
        public string AreaImpresion { get; set; }
        public bool VentaPorFraccion { get; set; }
        public bool VentaPorPesada { get; set; }
        public decimal Existencias { get; set; }
        public decimal ExistenciasMinimas { get; set; }
        public decimal ExistenciasOptimas { get; set; }
        public decimal InventarioInicial { get; set; }
        /// <summary>
        /// An int, not a bool, so it can hold values other than 0 and 1.
        /// </summary>
        public int InventarioInicialBloqueado { get; set; }
        public string Adicional1 { get; set; }
        public string Adicional2 { get; set; }
        public string Adicional3 { get; set; }
        public string Adicional4 { get; set; }
        public string Adicional5 { get; set; }
        public int Contenido { get; set; }
        public bool Acumulado { get; set; }
        public decimal PuntoReorden { get; set; }
        public decimal PorcentajeAumento { get; set; }
        public decimal VentasUltimaSemana { get; set; }
        public string Estado { get; set; }
        /// <summary>
        /// Creation and modification dates are strings, so their format is set by whoever fills
        /// them, not by this type.
        /// </summary>
        public string FechaCreacion { get; set; }
        public string UsuarioCreacion { get; set; }
        public string FechaModificacion { get; set; }
        public string UsuarioModificacion { get; set; }
        public int Id { get; set; }
        public string FolioCompra { get; set; }
        public int NoArticulo { get; set; }
        public string CodigoArticulo { get; set; }
        /// <summary>
        /// The Anterior, Compra and Actual fields come in matching Pieza and Caja sets of inventory
        /// and cost.
        /// </summary>
        public decimal InventarioAnteriorPieza { get; set; }
        public decimal CostoAnteriorPieza { get; set; }
        public decimal CantidadCompraPieza { get; set; }
        public decimal CostoCompraPieza { get; set; }
        public decimal InventarioActualPieza { get; set; }
        public decimal CostoActualPieza { get; set; }
        public decimal InventarioAnteriorCaja { get; set; }
        public decimal CostoAnteriorCaja { get; set; }
        public decimal CantidadCompraCaja { get; set; }
        public decimal CostoCompraCaja { get; set; }
        public decimal InventarioActualCaja { get; set; }
        public decimal CostoActualCaja { get; set; }
        /// <summary>
        /// Arrays bind from repeated form fields of the same name under MVC model binding;
        /// ImpuestosTrasladados and ImpuestosRetenidos sit beside the single strings Trasladados
        /// and Retenidos.
        /// </summary>
        public string[] TxtCantidad { get; set; }
        public string[] TxtPlacas { get; set; }
        public string[] ImpuestosTrasladados { get; set; }
        public string[] ImpuestosRetenidos { get; set; }
        public string Retenidos { get; set; }
        public string Trasladados { get; set; }
        public string CampoCategoria { get; set; }
        public string CampoUnidadMedidaPieza { get; set; }
        public string CampoUnidadMedidaCaja { get; set; }
        public string CampoMoneda { get; set; }
        public bool AgregarSerie { get; set; }
        public string ClaveProdServ { get; set; }
        public string ClaveProdServDescripcion { get; set; }
        public string UnidadMedidaPiezaDescripcion { get; set; }
        public string UnidadMedidaCajaDescripcion { get; set; }
        /// <summary>
        /// Precio values are decimal while Porcentaje1 to Porcentaje5 are int, so those percentages
        /// hold whole numbers only.
        /// </summary>
        public decimal Precio1 { get; set; }
        public decimal Precio2 { get; set; }
        public decimal Precio3 { get; set; }
        public decimal Precio4 { get; set; }
        public decimal Precio5 { get; set; }
        public int Porcentaje1 { get; set; }
        public int Porcentaje2 { get; set; }
        public int Porcentaje3 { get; set; }
        public int Porcentaje4 { get; set; }
        public int Porcentaje5 { get; set; }
        public string CantidadRedondeo { get; set; }
        public string FolioDocumento { get; set; }
        public string NombreArchivo { get; set; }
        public string Documento { get; set; }
        /// <summary>
        /// Permission values are strings rather than bools, so their meaning depends on the text
        /// stored in them.
        /// </summary>
        public string ArticuloCrear { get; set; }
        public string ArticuloConsultar { get; set; }
        public string ArticuloModificar { get; set; }
        public string ArticuloEliminar { get; set; }
        public string ArticuloRemoto { get; set; }
        public string Descuento { get; set; }
        public string PermisoDescuento { get; set; }
        public string PermisoPrecio { get; set; }

        /// <summary>
        /// Typed as object, so it accepts any value and needs a cast or type check before use.
        /// </summary>
        public object NoIdentificacion { get; set; }
        public string MostrarCostos { get; set; }
        public string ClaveProdServicio { get; set; }
    }
}
