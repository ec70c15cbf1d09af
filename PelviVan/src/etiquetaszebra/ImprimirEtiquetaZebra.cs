/*
 * Printer-language labels are built from one shared layout file. FormatoEtiqueta reads
 * impresiones\<Formato>.txt, fills DATO fields from the article tables and converts centimeter and
 * tenth-of-millimeter measures to dots. ImprimirEtiquetaZebra turns each row into an EPL command
 * string and ImprimirEtiquetaZPL into a ZPL one, both drawing images with
 * clsImpresora.RasterMonocromo. The finished text is returned to the caller; nothing here sends it
 * to a printer.
 */
using PelviVan.clsSelvenix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Xml;

namespace PelviVan.etiquetaszebra
{
    /// <summary>
    /// A label source that renders itself, given how many copies of each label to print.
    /// </summary>
    public interface IZebraCommand
    {
        string ToZebraInstruction(string Copias);
    }

    // Etiqueta en lenguaje EPL para impresoras Zebra, armada con el formato impresiones\<Formato>.txt
    class ImprimirEtiquetaZebra : IZebraCommand
    {
        private string Codigo, CantidadEtiquetas, Formato, CodigoBarras;

        public ImprimirEtiquetaZebra(string Codigo, string CantidadEtiquetas, string Formato, string CodigoBarras)
        {
            this.Codigo = Codigo;
            this.CantidadEtiquetas = CantidadEtiquetas;
            this.Formato = Formato;
            this.CodigoBarras = CodigoBarras;
        }

        public string ToZebraInstruction(string Copias)
        {
            // N clears the EPL image buffer before the new label is drawn.
            StringBuilder Etiqueta = new StringBuilder("\nN\n");
            foreach (string[] Dato in FormatoEtiqueta.Elementos(Formato, Codigo, CodigoBarras))
            {
                if (Dato[0] == "CONFIGURACION")
                {
                    // q sets the label width and Q the form length with a 24-dot gap; a measure of
                    // 500 gives 500 / 10 * 8 = 400 dots.
                    Etiqueta.Append("q" + FormatoEtiqueta.PuntosMilimetros(Dato[1]) + "\n");
                    Etiqueta.Append("Q" + FormatoEtiqueta.PuntosMilimetros(Dato[2]) + ",24\n");
                }
                else if (Dato[0] == "TEXTO")
                {
                    // Fuentes EPL de 203 dpi: 1 = 12 puntos de alto, 2 = 16, 3 = 20, 4 = 24, 5 = 48.
                    int Alto = FormatoEtiqueta.AltoLetra(Dato);
                    int[] Altos = { 12, 16, 20, 24, 48 };
                    int Fuente = 1;
                    for (int i = 0; i < Altos.Length; i++)
                        if (Altos[i] <= Alto) Fuente = i + 1;
                    // Backslashes and quotes are escaped so the text stays inside the EPL quoted
                    // field.
                    Etiqueta.Append("A" + FormatoEtiqueta.Puntos(Dato[1]) + "," + FormatoEtiqueta.Puntos(Dato[2]) + ",0," + Fuente + ",1,1,N,\"" +
                        Dato[4].Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"\n");
                }
                else if (Dato[0] == "CODIGOBARRAS")
                {
                    // Field 5 is the bar module and field 6 the height; the module is held at no
                    // less than 1 dot so a small measure still prints.
                    int Modulo = Math.Max(1, FormatoEtiqueta.Puntos(Dato[5]));
                    Etiqueta.Append("B" + FormatoEtiqueta.Puntos(Dato[1]) + "," + FormatoEtiqueta.Puntos(Dato[2]) + ",0,1," + Modulo + "," + Modulo + "," +
                        FormatoEtiqueta.Puntos(Dato[6]) + ",B,\"" + Dato[4].Replace("\"", "\\\"") + "\"\n");
                }
                else if (Dato[0] == "IMAGEN")
                {
                    int AnchoBytes, Alto;
                    byte[] Imagen = clsImpresora.RasterMonocromo("C:\\Selvenix\\PelviVan\\" + Dato[4], 0, out AnchoBytes, out Alto);
                    // En EPL el bit 0 es el punto negro.
                    StringBuilder Datos = new StringBuilder();
                    foreach (byte Octeto in Imagen)
                        Datos.Append((char)(byte)~Octeto);
                    Etiqueta.Append("GW" + FormatoEtiqueta.Puntos(Dato[1]) + "," + FormatoEtiqueta.Puntos(Dato[2]) + "," + AnchoBytes + "," + Alto + "," + Datos + "\n");
                }
            }
            // P takes the number of label sets, then the copies of each.
            Etiqueta.Append("P" + CantidadEtiquetas + "," + Copias + "\n");
            return Etiqueta.ToString();
        }
    }

    // Etiqueta en lenguaje ZPL, armada con el mismo formato de impresiones\<Formato>.txt
    class ImprimirEtiquetaZPL
    {
        public string ImprimirEtiquetaZpl(string Codigo, string CantidadEtiquetas, string FormatoImpresion, string Impresora, string codigoBarras = "")
        {
            StringBuilder Etiqueta = new StringBuilder("^XA\n");
            foreach (string[] Dato in FormatoEtiqueta.Elementos(FormatoImpresion, Codigo, codigoBarras))
            {
                if (Dato[0] == "CONFIGURACION")
                {
                    // ^PW and ^LL use the same CONFIGURACION measures as EPL's q and Q.
                    Etiqueta.Append("^PW" + FormatoEtiqueta.PuntosMilimetros(Dato[1]) + "\n");
                    Etiqueta.Append("^LL" + FormatoEtiqueta.PuntosMilimetros(Dato[2]) + "\n");
                }
                else if (Dato[0] == "TEXTO")
                {
                    int Alto = FormatoEtiqueta.AltoLetra(Dato);
                    // ^A0N uses the scalable font with height and width both set to AltoLetra.
                    Etiqueta.Append("^FO" + FormatoEtiqueta.Puntos(Dato[1]) + "," + FormatoEtiqueta.Puntos(Dato[2]) + "^A0N," + Alto + "," + Alto + "^FD" + Dato[4] + "^FS\n");
                }
                else if (Dato[0] == "CODIGOBARRAS")
                {
                    int Modulo = Math.Max(1, FormatoEtiqueta.Puntos(Dato[5]));
                    // Prints Code 128 at the given height, with the human-readable line below, no
                    // line above and no check digit.
                    Etiqueta.Append("^FO" + FormatoEtiqueta.Puntos(Dato[1]) + "," + FormatoEtiqueta.Puntos(Dato[2]) + "^BY" + Modulo + "^BCN," +
                        FormatoEtiqueta.Puntos(Dato[6]) + ",Y,N,N^FD" + Dato[4] + "^FS\n");
                }
                else if (Dato[0] == "IMAGEN")
                {
                    int AnchoBytes, Alto;
                    byte[] Imagen = clsImpresora.RasterMonocromo("C:\\Selvenix\\PelviVan\\" + Dato[4], 0, out AnchoBytes, out Alto);
                    // ^GFA sends ASCII hex: the byte count twice, then the bytes per row. ZPL
                    // prints a set bit black, so unlike EPL the raster is not inverted, and
                    // BitConverter's dashes are stripped from the hex.
                    Etiqueta.Append("^FO" + FormatoEtiqueta.Puntos(Dato[1]) + "," + FormatoEtiqueta.Puntos(Dato[2]) + "^GFA," + Imagen.Length + "," + Imagen.Length + "," +
                        AnchoBytes + "," + BitConverter.ToString(Imagen).Replace("-", "") + "^FS\n");
                }
            }
            // ^PQ gives the quantity; this builder has no separate copy count.
            Etiqueta.Append("^PQ" + CantidadEtiquetas + "\n^XZ\n");
            return Etiqueta.ToString();
        }
    }

    // Lectura del formato de etiquetas, con las mismas reglas que ImprimirEtiquetaTSC:
    // CONFIGURACION;ancho;alto  e  IMAGEN|TEXTO|CODIGOBARRAS;izquierda;arriba;DATO|CAPTURA;valor;...
    static class FormatoEtiqueta
    {
        // Regresa cada renglon separado por ';' con el valor final en la posicion 4.
        public static List<string[]> Elementos(string Formato, string Codigo, string CodigoBarras)
        {
            List<string[]> Lista = new List<string[]>();
            string Ruta = $"C:\\Selvenix\\PelviVan\\impresiones\\{Formato}.txt";
            // The file is read with the system's default ANSI code page.
            using (StreamReader strConfig = new StreamReader(Ruta, Encoding.Default))
            {
                while (!strConfig.EndOfStream)
                {
                    string[] strDatos = strConfig.ReadLine().Split(';');
                    for (int i = 0; i < strDatos.Length; i++)
                        strDatos[i] = strDatos[i].Trim();

                    // A drawing row with fewer than four fields throws here; rows of any other
                    // kind, blank lines included, are skipped.
                    if (strDatos[0] == "IMAGEN" || strDatos[0] == "TEXTO" || strDatos[0] == "CODIGOBARRAS")
                    {
                        if (strDatos[3] == "DATO")
                            strDatos[4] = ValorDato(strDatos[4], Codigo, CodigoBarras ?? "");
                        if (strDatos[0] == "TEXTO" && strDatos.Length > 7)
                        {
                            try
                            {
                                // With an eighth field, a numeric TEXTO value is formatted by it,
                                // for example {0:N2}; values or formats that fail to parse keep
                                // the text unchanged.
                                strDatos[4] = string.Format(strDatos[7], Convert.ToDouble(strDatos[4]));
                            }
                            catch
                            { }
                        }
                        Lista.Add(strDatos);
                    }
                    else if (strDatos[0] == "CONFIGURACION")
                        Lista.Add(strDatos);
                }
            }
            return Lista;
        }

        // El campo del articulo; con un codigo de serie ("Serie" en el codigo de barras) se busca en el servidor.
        private static string ValorDato(string Campo, string Codigo, string CodigoBarras)
        {
            DrasaLor.clsSelvenix.clsAccesoDatos Acceso = new DrasaLor.clsSelvenix.clsAccesoDatos();
            string Error = "";
            try
            {
                // A barcode containing "Serie" is a serial code: the word is stripped and the
                // field is looked up on the server through the article-series join.
                if (CodigoBarras.Contains("Serie"))
                {
                    string Respuesta = Acceso.wsDescargaXml(out Error, "DescargarTabla", "", App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo,
                        "articulos AS articulos LEFT JOIN [Tabla]series AS series ON articulos.Codigo = series.CodigoArticulo",
                        "articulos.Codigo = '" + Codigo?.Replace("'", "''") + "' AND series.CodigoSerie = '" + CodigoBarras.Replace("Serie", "").Replace("'", "''") + "'", Campo);
                    DataSet ds = new DataSet();
                    // The reply is base64 of UTF-8 XML, and the first cell of the first table is
                    // the value.
                    ds.ReadXml(new XmlTextReader(new StringReader(Encoding.UTF8.GetString(Convert.FromBase64String(Respuesta)))));
                    return ds.Tables[0].Rows[0][0].ToString();
                }
                return DrasaLor.clsSelvenix.clsConsultasParametros.Dato(out Error, "SELECT " + Campo + " FROM [Tabla]articulos WHERE Codigo=@Codigo", new SqlParameter("@Codigo", Codigo ?? ""));
            }
            catch
            {
                // Any failure, including an empty reply or no matching row, prints an empty value
                // instead of stopping the label.
                return "";
            }
        }

        // Centimetros del formato a puntos de 203 dpi, como en ImprimirEtiquetaTSC.
        public static int Puntos(string Centimetros)
        {
            // One dot is 0.0125 cm (8 dots per millimeter), so "2.5" gives 200 dots; halves round
            // to even, and the number is parsed with the current culture.
            return Convert.ToInt32(Convert.ToDouble(Centimetros) / 0.0125);
        }

        // Medidas de CONFIGURACION (decimas de milimetro) a puntos de 203 dpi.
        public static int PuntosMilimetros(string Medida)
        {
            return Convert.ToInt32(Convert.ToDouble(Medida) / 10 * 8);
        }

        // Espaciado mas tamaño de letra, igual que la altura que recibe windowsfont.
        public static int AltoLetra(string[] Dato)
        {
            // Fields 5 and 6 must be integers; 4 and 20 give a height of 24.
            return Convert.ToInt32(Dato[5]) + Convert.ToInt32(Dato[6]);
        }
    }
}
