// Stand-in for Microsoft ReportViewer's LocalReport (Microsoft.Reporting.WebForms), the RDLC renderer the
// business library prints its documents with. The renderer is not rebuilt: the report definition (ReportPath or
// LoadReportDefinition) must be there, but its layout is not read. Render writes a plain document of the bound
// data sources, each as its name, its column names and its rows, in the format asked for: "PDF" (a PDF of text
// lines), "Excel" (an Excel 2003 XML workbook, one sheet a data source) or "Word" (an RTF document).
// deviceInfo (page size, margins) is not read.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Microsoft.Reporting.WebForms
{
    public class LocalReport
    {
        private string Definicion;

        public string ReportPath { get; set; }

        public Collection<ReportDataSource> DataSources { get; } = new Collection<ReportDataSource>();

        public void LoadReportDefinition(Stream report)
        {
            using (StreamReader lector = new StreamReader(report))
                Definicion = lector.ReadToEnd();
        }

        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            // The definition is read from ReportPath only once and then kept. A definition given
            // to LoadReportDefinition is kept even if ReportPath is set afterwards, so a later
            // change of ReportPath has no effect here. In ReportViewer, setting ReportPath or
            // loading a definition replaces the one given before.
            if (Definicion == null)
            {
                if (string.IsNullOrEmpty(ReportPath))
                    throw new InvalidOperationException("No se ha indicado la definición del informe.");
                Definicion = File.ReadAllText(ReportPath);
            }
            streams = new string[0];
            // Warnings are always empty here, and nothing in the definition is checked.
            // ReportViewer returns the warnings that processing and rendering the report produce.
            warnings = new Warning[0];
            switch (format.ToUpperInvariant())
            {
                case "PDF":
                    mimeType = "application/pdf";
                    encoding = "us-ascii";
                    fileNameExtension = "pdf";
                    return DocumentoPdf();
                case "EXCEL":
                    mimeType = "application/vnd.ms-excel";
                    encoding = "utf-8";
                    fileNameExtension = "xls";
                    return LibroExcel();
                case "WORD":
                    mimeType = "application/msword";
                    encoding = "us-ascii";
                    fileNameExtension = "doc";
                    return DocumentoRtf();
                default:
                    throw new ArgumentException("Formato de salida no disponible: " + format, nameof(format));
            }
        }

        // Each data source: its name, then a line of column names and a line a row, columns joined by " | ".
        private IEnumerable<string> Lineas()
        {
            foreach (ReportDataSource fuente in DataSources)
            {
                DataTable tabla = fuente.Value;
                yield return fuente.Name;
                if (tabla == null)
                    continue;
                yield return string.Join(" | ", tabla.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                foreach (DataRow fila in tabla.Rows)
                    yield return string.Join(" | ", fila.ItemArray.Select(v => Convert.ToString(v)));
                yield return "";
            }
        }

        private byte[] DocumentoPdf()
        {
            // Lines longer than 110 characters go on in the next line; 60 lines to a Letter page.
            List<string> lineas = new List<string>();
            foreach (string linea in Lineas())
            {
                int inicio = 0;
                do
                {
                    lineas.Add(linea.Substring(inicio, Math.Min(110, linea.Length - inicio)));
                    inicio += 110;
                } while (inicio < linea.Length);
            }
            List<List<string>> paginas = new List<List<string>>();
            for (int i = 0; i < lineas.Count || paginas.Count == 0; i += 60)
                paginas.Add(lineas.Skip(i).Take(60).ToList());

            List<string> objetos = new List<string>();
            objetos.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objetos.Add("<< /Type /Pages /Kids [" + string.Join(" ", paginas.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + paginas.Count + " >>");
            objetos.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>");
            for (int i = 0; i < paginas.Count; i++)
            {
                StringBuilder contenido = new StringBuilder("BT /F1 9 Tf 11 TL 36 756 Td\n");
                foreach (string linea in paginas[i])
                    contenido.Append(TextoPdf(linea)).Append(" '\n");
                contenido.Append("ET");
                objetos.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                objetos.Add("<< /Length " + contenido.Length + " >>\nstream\n" + contenido + "\nendstream");
            }

            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> posiciones = new List<int>();
            for (int i = 0; i < objetos.Count; i++)
            {
                posiciones.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objetos[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objetos.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int posicion in posiciones)
                pdf.Append(posicion.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objetos.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        // A PDF string: Latin-1 letters as octal escapes (WinAnsi agrees with Latin-1 there), others as '?'.
        private static string TextoPdf(string texto)
        {
            StringBuilder salida = new StringBuilder("(");
            foreach (char c in texto)
            {
                if (c == '(' || c == ')' || c == '\\')
                    salida.Append('\\').Append(c);
                else if (c >= 32 && c < 127)
                    salida.Append(c);
                else if (c >= 160 && c < 256)
                    salida.Append('\\').Append(Convert.ToString(c, 8));
                else
                    salida.Append('?');
            }
            return salida.Append(')').ToString();
        }

        private const string ss = "urn:schemas-microsoft-com:office:spreadsheet";

        private byte[] LibroExcel()
        {
            MemoryStream salida = new MemoryStream();
            using (XmlWriter xml = XmlWriter.Create(salida, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
            {
                xml.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                xml.WriteStartElement("Workbook", ss);
                xml.WriteAttributeString("xmlns", "ss", null, ss);
                int numero = 0;
                foreach (ReportDataSource fuente in DataSources)
                {
                    numero++;
                    string hoja = (fuente.Name ?? "").Length > 0 ? fuente.Name : "Hoja" + numero;
                    xml.WriteStartElement("Worksheet", ss);
                    xml.WriteAttributeString("Name", ss, hoja.Length > 31 ? hoja.Substring(0, 31) : hoja);
                    xml.WriteStartElement("Table", ss);
                    DataTable tabla = fuente.Value;
                    if (tabla != null)
                    {
                        FilaExcel(xml, tabla.Columns.Cast<DataColumn>().Select(c => (object)c.ColumnName));
                        foreach (DataRow fila in tabla.Rows)
                            FilaExcel(xml, fila.ItemArray);
                    }
                    xml.WriteEndElement();
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
            return salida.ToArray();
        }

        private static void FilaExcel(XmlWriter xml, IEnumerable<object> valores)
        {
            xml.WriteStartElement("Row", ss);
            foreach (object valor in valores)
            {
                bool numero = valor is int || valor is long || valor is short || valor is decimal || valor is double || valor is float;
                xml.WriteStartElement("Cell", ss);
                xml.WriteStartElement("Data", ss);
                xml.WriteAttributeString("Type", ss, numero ? "Number" : "String");
                xml.WriteString(Convert.ToString(valor, System.Globalization.CultureInfo.InvariantCulture));
                xml.WriteEndElement();
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        private byte[] DocumentoRtf()
        {
            StringBuilder rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Courier New;}}\f0\fs18" + "\n");
            foreach (string linea in Lineas())
            {
                foreach (char c in linea)
                {
                    if (c == '\\' || c == '{' || c == '}')
                        rtf.Append('\\').Append(c);
                    else if (c >= 32 && c < 127)
                        rtf.Append(c);
                    else
                        rtf.Append(@"\u").Append((int)(short)c).Append('?');
                }
                rtf.Append(@"\par" + "\n");
            }
            rtf.Append('}');
            return Encoding.ASCII.GetBytes(rtf.ToString());
        }
    }
}
