/*
 * Holds inventory-related values as public get/set properties with no logic; the only validation
 * is the Required attribute on VarIdInventario.
 */
using System.Web.Mvc;
using System.ComponentModel.DataAnnotations;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Under MVC validation, a posted model with VarIdInventario missing or empty makes the model
    /// state invalid.
    /// </summary>
    public class Inventario
    {
        //DESCRIPCION--------------
        [Required]
        public string VarIdInventario { get; set; }
        public string Documento { get; set; }
        public string Folio { get; set; }
        public string FolioMostrado { get; set; }
        public string Descripcion { get; set; }
        public string Estado { get; set; }
        public string FechaCreacion { get; set; }
        public string UsuarioCreacion { get; set; }
        public string FechaModificacion { get; set; }
        public string UsuarioModificacion { get; set; }
        public int Id { get; set; }
        public string CodigoBarras { get; set; }
        public string CodigoSeries { get; set; }
        public string FolioInventario { get; set; }
        public string CodigoArticulo { get; set; }
        /// <summary>
        /// Existencias, Conteo and Diferencia are strings, so any arithmetic on them needs parsing
        /// first, and a blank value needs handling.
        /// </summary>
        public string Existencias { get; set; }
        public string Conteo { get; set; }
        public string Diferencia { get; set; }
        public string DescripcionMultiple { get; set; }
        public string Listas { get; set; }
        public string IdDesglose { get; set; }
        public string Tipo { get; set; }
        /// <summary>
        /// Datos is an array, so it can receive repeated form fields of the same name through MVC
        /// model binding.
        /// </summary>
        public string[] Datos { get; set; }
        public bool AgregarPreferido { get; set; }
        public string CantidadSeries { get; set; }
        public string FechaCaducidad { get; set; }
        /// <summary>
        /// Alto, Largo, Ancho and Peso are strings, so no numeric type or range is enforced here.
        /// </summary>
        public string Alto { get; set; }
        public string Largo { get; set; }
        public string Ancho { get; set; }
        public string Peso { get; set; }
        public string Dato01 { get; set; }
        public string Dato02 { get; set; }
        public string Dato03 { get; set; }
        public string Dato04 { get; set; }
        public string Dato05 { get; set; }
        public string IdDesgloseSerie { get; set; }
        public bool AgregarSeries { get; set; }
        public bool DesglosarSeries { get; set; }
        public string TipoCapturaSerie { get; set; }
        public bool PesoEspecifico { get; set; }
        public string InicioConsecutivo { get; set; }
        public string DigitosConsecutivo { get; set; }
        public string DigitoConcatenacion { get; set; }
        public string Ubicacion { get; set; }
        public bool InventarioArticulos { get; set; }
        public bool InventarioSeries { get; set; }
        public string TipoImpresion { get; set; }
        public string FormatoImpresion { get; set; }
        public string DesglosarPrecios { get; set; }
        public string Timbrado { get; set; }
        public string Tecnicos { get; set; }
        /// <summary>
        /// These two are ints, while nearly every other value here is a string.
        /// </summary>
        public int DecimalesCantidades { get; set; }
        public int DecimalesDinero { get; set; }
        public string CamposListadoSeries { get; set; }
        public string PreferidoConteo { get; set; }
        /// <summary>
        /// Campo, Criterio and Valor repeat as two numbered triples; Buscar and Mostrar follow as
        /// separate strings.
        /// </summary>
        public string Campo1 { get; set; }
        public string Criterio1 { get; set; }
        public string Valor1 { get; set; }
        public string Campo2 { get; set; }
        public string Criterio2 { get; set; }
        public string Valor2 { get; set; }
        public string Buscar { get; set; }
        public string Mostrar { get; set; }
    }
}
