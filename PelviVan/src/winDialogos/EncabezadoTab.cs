using System.Windows.Controls;

namespace PelviVan.winDialogos
{
    /// <summary>
    /// Encabezado de una ficha de winMaster: la plantilla 'ficha' muestra el Titulo y
    /// entrega TabItemObj al boton que cierra la ficha.
    /// </summary>
    public class EncabezadoTab
    {
        public string Titulo { get; set; }
        public TabItem TabItemObj { get; set; }
    }
}
