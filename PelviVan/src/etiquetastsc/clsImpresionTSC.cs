/*
 * P/Invoke bindings to the TSC label library's exports, each bound by EntryPoint to the export of
 * the same name. Each returns its int result unchecked, and with no CharSet given, string
 * arguments are marshalled as ANSI character pointers.
 */
using System.Runtime.InteropServices;

namespace PelviVan.etiquetastsc
{
    /// <summary>
    /// Funciones de la libreria TSCLIB.dll que instala el controlador de las impresoras de
    /// etiquetas TSC; la libreria debe estar junto al programa o en la ruta del sistema.
    /// </summary>
    class clsImpresionTSC
    {
        [DllImport("TSCLIB.dll", EntryPoint = "openport")]
        public static extern int openport(string printer);

        [DllImport("TSCLIB.dll", EntryPoint = "setup")]
        public static extern int setup(string width, string height, string speed, string density, string sensor, string vertical, string offset);

        [DllImport("TSCLIB.dll", EntryPoint = "clearbuffer")]
        public static extern int clearbuffer();

        [DllImport("TSCLIB.dll", EntryPoint = "barcode")]
        public static extern int barcode(string x, string y, string type, string height, string readable, string rotation, string narrow, string wide, string code);

        [DllImport("TSCLIB.dll", EntryPoint = "printerfont")]
        public static extern int printerfont(string x, string y, string fonttype, string rotation, string xmul, string ymul, string text);

        [DllImport("TSCLIB.dll", EntryPoint = "windowsfont")]
        public static extern int windowsfont(int x, int y, int fontheight, int rotation, int fontstyle, int fontunderline, string szFaceName, string content);

        [DllImport("TSCLIB.dll", EntryPoint = "downloadpcx")]
        public static extern int downloadpcx(string filename, string image_name);

        [DllImport("TSCLIB.dll", EntryPoint = "sendcommand")]
        public static extern int sendcommand(string printercommand);

        [DllImport("TSCLIB.dll", EntryPoint = "printlabel")]
        public static extern int printlabel(string set, string copy);

        [DllImport("TSCLIB.dll", EntryPoint = "closeport")]
        public static extern int closeport();
    }
}
