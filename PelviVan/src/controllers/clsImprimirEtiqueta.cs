/*
 * Prints product labels on TSC or Zebra label printers. ImprimirEtiqueta drives a TSC printer
 * directly through clsImpresionTSC calls. ImprimirEtiquetaArticulos picks a TSC helper, a Zebra
 * command object or a ZPL string builder according to Modo, and sends the result to the named
 * printer.
 */
using PelviVan.etiquetastsc;
using PelviVan.etiquetaszebra;
using PelviVan.utils;

namespace PelviVan.controllers
{
    class clsImprimirEtiqueta
    {
        public void ImprimirEtiqueta(string Codigo, string Descripcion, string Pesada, string Pesadakg, string CantidadEtiquetas, string Impresora)
        {
            // The port must be opened before setup and drawing and closed after printlabel;
            // clearbuffer empties the image buffer so nothing left from a previous job is printed.
            clsImpresionTSC.openport(Impresora);
            clsImpresionTSC.setup("50", "25", "4", "8", "0", "2", "0");
            clsImpresionTSC.clearbuffer();
            // The barcode encodes the product code with the weight appended, e.g. "1234" and
            // "00500" give "123400500".
            clsImpresionTSC.barcode("180", "0", "128", "100", "1", "0", "2", "2", Codigo + Pesada);
            clsImpresionTSC.printerfont("10", "130", "3", "0", "1", "1", Descripcion);
            clsImpresionTSC.printerfont("95", "158", "3", "0", "2", "2", Pesadakg + " KG");
            // The logo is read from a fixed local path, downloaded to printer memory as LOGO.BMP,
            // then placed with a raw PUTBMP command.
            clsImpresionTSC.downloadpcx(@"C:\Selvenix\PelviVan\LOGO.BMP", "LOGO.BMP");
            clsImpresionTSC.sendcommand(@"PUTBMP 1,10,""LOGO.BMP""");

            clsImpresionTSC.printlabel("1", CantidadEtiquetas);
            clsImpresionTSC.closeport();
        }

        public void ImprimirEtiquetaArticulos(string Codigo, string CodigoBarras, string Descripcion, string Precio, string CantidadEtiquetas, string Impresora, string Formato, string Modo)
        {
            if (Impresora == "" || Impresora == null)
                return;

            // Modo selects the printer language; any value other than "EcLine", "Zebra" or
            // "ZebraZPL" prints nothing.
            if (Modo == "EcLine")
            {
                etiquetastsc.ImprimirEtiquetaTSC imp = new etiquetastsc.ImprimirEtiquetaTSC();
                imp.ImprimirEtiquetaTsc(Codigo, CantidadEtiquetas, Formato, Impresora, CodigoBarras);
            }
            else if (Modo == "Zebra") 
            {
                this.EtiquetaZebra(new etiquetaszebra.ImprimirEtiquetaZebra(Codigo, CantidadEtiquetas, Formato, CodigoBarras), Impresora);
            }
            else if (Modo == "ZebraZPL")
            {
                ImprimirEtiquetaZPL imp = new etiquetaszebra.ImprimirEtiquetaZPL();
                string etiquetaImprimir = imp.ImprimirEtiquetaZpl(Codigo, CantidadEtiquetas, Formato, Impresora, CodigoBarras);
                ZebraPrinter zebraPrinter = new ZebraPrinter(Impresora);
                zebraPrinter.Print(etiquetaImprimir);
            }
        }

        private void EtiquetaZebra(IZebraCommand command, string Impresora)
        {
            string ZPLString = command.ToZebraInstruction("1");
            ZebraPrinter zebraPrinter = new ZebraPrinter(Impresora);
            zebraPrinter.Print(ZPLString);
        }

        private void EtiquetaTSC(string Codigo, string CantidadEtiquetas, string Formato, string Impresora)
        {

        }
    }
}
