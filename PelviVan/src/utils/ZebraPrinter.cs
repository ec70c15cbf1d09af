using PelviVan.clsSelvenix;

namespace PelviVan.utils
{
    /// <summary>
    /// Impresora Zebra instalada en Windows: recibe el texto EPL o ZPL de la etiqueta sin cambios.
    /// </summary>
    class ZebraPrinter
    {
        private string Impresora;

        public ZebraPrinter(string NombreImpresora)
        {
            Impresora = NombreImpresora;
        }

        public void Print(string Etiqueta)
        {
            clsImpresora.SendStringToPrinter(Impresora, Etiqueta);
        }
    }
}
