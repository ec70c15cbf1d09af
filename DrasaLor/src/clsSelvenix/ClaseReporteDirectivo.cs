/*
 * Plain data holders for a report request and for coded conditions, with no logic in either class,
 * so every value, dates included, is an unchecked string.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace DrasaLor.clsSelvenix
{
    public class Reporte
    {
        public string Codigo { get; set; }

        public string VarSeccion { get; set; }

        public string Fecha { get; set; }

        public string FechaInicial { get; set; }

        public string FechaFinal { get; set; }

        /// <summary>
        /// Condition, criterion and value form the first filter set, and the second set below
        /// repeats this layout.
        /// </summary>
        public string Condicion1 { get; set; }

        public string Criterio1 { get; set; }

        public string Valor1 { get; set; }

        public string Condicion2 { get; set; }

        public string Criterio2 { get; set; }

        public string Valor2 { get; set; }

        public string Variable { get; set; }

        public string TextoVariable { get; set; }

        public string Orden { get; set; }

        public string TipoOrden { get; set; }

        public string Grupo { get; set; }

        /// <summary>
        /// MultilineText only tells display and editor templates to render a text area, and it adds
        /// no validation.
        /// </summary>
        [DataType(DataType.MultilineText)]
        public string Campos { get; set; }

        public string PermisoAcceso { get; set; }

        public string UsuarioAcceso { get; set; }
    }
    /// <summary>
    /// Pairs a code with its description.
    /// </summary>
    public class Condiciones
    {
        public string Codigo { get; set; }

        public string Descripcion { get; set; }

    }
}
