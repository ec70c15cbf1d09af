/*
 * Text and images are turned into a byte array and handed to SendBytesToPrinter. That method opens
 * the named printer, starts a RAW document with one page and writes every byte in a single call.
 * It then closes the page, the document and the printer in reverse order. Images go through
 * RasterMonocromo, which the label builders also use, and are wrapped in ESC/POS paper-feed and
 * raster commands. Any winspool failure becomes an Exception carrying the Win32 error code.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace PelviVan.clsSelvenix
{
    /// <summary>
    /// Envio directo (RAW) de texto, comandos ESC/POS e imagenes a una impresora de Windows por su
    /// nombre, a traves del administrador de impresion (winspool). El texto se manda en Latin-1, asi
    /// cada caracter de control como "\x1Bp\x00\x0f\x96" llega como el mismo byte.
    /// </summary>
    class clsImpresora
    {
        /// <summary>
        /// Sequential Unicode layout for StartDocPrinter level 1; pOutputFile is never set here, so
        /// it is passed as a null pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DOCINFO
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string pDocName;
            [MarshalAs(UnmanagedType.LPWStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPWStr)] public string pDataType;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool OpenPrinter(string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFO di);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

        // Manda el texto tal cual a la impresora.
        public static void SendStringToPrinter(string printerName, string rawData)
        {
            // A null string becomes an empty job, and characters above U+00FF have no Latin-1
            // byte, so the encoder's fallback replaces them.
            SendBytesToPrinter(printerName, Encoding.GetEncoding(28591).GetBytes(rawData ?? ""));
        }

        // Imprime la imagen en blanco y negro (GS v 0 de ESC/POS), avanzando y puntos hacia abajo y
        // recorriendola x puntos a la derecha.
        public static void SendImageToPrinter(string printerName, int y, int x, string imagePath)
        {
            int AnchoBytes, Alto;
            byte[] Imagen = RasterMonocromo(imagePath, x, out AnchoBytes, out Alto);
            // The buffer holds one 3-byte ESC J feed per 255 dots of y, rounded up, then the
            // 8-byte GS v 0 header and the raster. For y = 600 that is 3 feeds of 255, 255 and 90
            // dots; for y of 0 or less there are none.
            byte[] Comando = new byte[(y + 254) / 255 * 3 + 8 + Imagen.Length];
            int Pos = 0;
            for (int Avance = y; Avance > 0; Avance -= 255)
            {
                Comando[Pos++] = 0x1B; Comando[Pos++] = 0x4A; Comando[Pos++] = (byte)Math.Min(Avance, 255);
            }
            // Width in bytes and height in dots are each sent low byte first, so AnchoBytes 48 and
            // Alto 300 give 48, 0, 44, 1.
            byte[] Encabezado = { 0x1D, 0x76, 0x30, 0x00, (byte)(AnchoBytes % 256), (byte)(AnchoBytes / 256), (byte)(Alto % 256), (byte)(Alto / 256) };
            Array.Copy(Encabezado, 0, Comando, Pos, 8);
            Array.Copy(Imagen, 0, Comando, Pos + 8, Imagen.Length);
            SendBytesToPrinter(printerName, Comando);
        }

        // Renglones de la imagen a 1 bit por punto (1 = negro), con Margen puntos en blanco a la izquierda.
        internal static byte[] RasterMonocromo(string RutaImagen, int Margen, out int AnchoBytes, out int Alto)
        {
            using (Bitmap Imagen = new Bitmap(RutaImagen))
            {
                // The margin plus image width is rounded up to whole bytes: a 10-dot margin and a
                // 100-pixel image give 110 bits, so 14 bytes per row, with the spare bits left
                // white.
                AnchoBytes = (Margen + Imagen.Width + 7) / 8;
                Alto = Imagen.Height;
                byte[] Datos = new byte[AnchoBytes * Alto];
                for (int Renglon = 0; Renglon < Imagen.Height; Renglon++)
                {
                    for (int Columna = 0; Columna < Imagen.Width; Columna++)
                    {
                        Color Punto = Imagen.GetPixel(Columna, Renglon);
                        // Only mostly opaque, dark pixels print; transparent areas stay white
                        // whatever their color.
                        if (Punto.A > 127 && Punto.GetBrightness() < 0.5f)
                        {
                            int Bit = Margen + Columna;
                            // Bits run most significant first, so dot 13 lands in byte 1 of the
                            // row with mask 0x04.
                            Datos[Renglon * AnchoBytes + Bit / 8] |= (byte)(0x80 >> (Bit % 8));
                        }
                    }
                }
                return Datos;
            }
        }

        private static void SendBytesToPrinter(string printerName, byte[] Datos)
        {
            IntPtr hPrinter;
            if (!OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
                throw new Exception("No se pudo abrir la impresora " + printerName + " (" + Marshal.GetLastWin32Error() + ")");
            try
            {
                DOCINFO Documento = new DOCINFO { pDocName = "PelviVan", pDataType = "RAW" };
                if (!StartDocPrinter(hPrinter, 1, Documento))
                    throw new Exception("No se pudo iniciar la impresion en " + printerName + " (" + Marshal.GetLastWin32Error() + ")");
                try
                {
                    int Escritos;
                    StartPagePrinter(hPrinter);
                    // The page is closed before the result is checked, and a partial write counts
                    // as a failure just like a false return.
                    bool Correcto = WritePrinter(hPrinter, Datos, Datos.Length, out Escritos);
                    EndPagePrinter(hPrinter);
                    if (!Correcto || Escritos != Datos.Length)
                        throw new Exception("No se enviaron todos los datos a " + printerName + " (" + Marshal.GetLastWin32Error() + ")");
                }
                finally
                {
                    // The nested finally blocks end the document whenever StartDocPrinter
                    // succeeded and close the handle whenever OpenPrinter succeeded, even if a
                    // later step throws.
                    EndDocPrinter(hPrinter);
                }
            }
            finally
            {
                ClosePrinter(hPrinter);
            }
        }
    }
}
