/*
 * Prints labels on a TSC printer from a layout text file named after FormatoImpresion. Each
 * semicolon-separated line is a command: CONFIGURACION opens the port and sets the label size,
 * while IMAGEN, TEXTO and CODIGOBARRAS place an element whose value is a fixed text, a captured
 * text or a column read for the article. For serial labels the column is fetched through a web
 * service chosen by server name and returned as base64 XML; otherwise it is read from the local
 * articulos table. After the whole file is read the label is printed once with CantidadEtiquetas
 * copies and the port is always closed.
 */
using PelviVan.controllers;
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using PelviVan.wsopravy;
using PelviVan.wsopravypro;

namespace PelviVan.etiquetastsc
{
    class ImprimirEtiquetaTSC
    {
        // Función del componente que realiza la impresión de etiquetas,
        // Requiere que se le envíen como parámetro el codigo del artículo, la cantidad a imprimir,
        // el formato de impresión, la impresora y opcionalmente el código de barras o serie
        public void ImprimirEtiquetaTsc(string Codigo, string CantidadEtiquetas, string FormatoImpresion,
            string Impresora, string codigoBarras = "")
        {
            int Left, Top, Width, Height;
            // Positions, barcode sizes and label size are scaled from file values: dividing by
            // 0.0125 multiplies by 80 and dividing by 10 shrinks tenfold, e.g. a Left of 1.5 gives
            // 120 and a label width of 500 gives 50; Convert.ToInt16 rounds the result.
            double MedPixel = 0.0125, MedPixelInv = 10;
            string Valor = "";
            string Error = "";

            bool esCodigoSerie;
            // Text containing Serie marks a serial label; what remains after removing Serie is the
            // serial code used in the lookup.
            if (codigoBarras.Contains("Serie"))
                esCodigoSerie = true;
            else
                esCodigoSerie = false;

            // A missing layout file makes the StreamReader throw, and the finally below still
            // calls closeport.
            string Ruta = $"C:\\Selvenix\\PelviVan\\impresiones\\{FormatoImpresion}.txt";

            // Llamamos al componente de acceso a datos nuevo
            DrasaLor.clsSelvenix.clsAccesoDatos Acceso = new DrasaLor.clsSelvenix.clsAccesoDatos();
            DataTable dt = new DataTable();
            // Connection settings used only by the local lookup in the non-serial branch.
            Acceso.DireccionBD = "C:\\Selvenix\\PelviVan";
            Acceso.Aplicacion = "WPF";
            Acceso.Codigo = App.SessionCodigo;
            Acceso.NombreBD = App.SessionNombreBD;
            
            string instruccion = "";

            // Leer las columnas del txt y guardarlas en un strema reader 
            try
            {
            using (StreamReader strConfig = new StreamReader(Ruta, Encoding.Default))
            {
                while (!strConfig.EndOfStream)
                {
                    string[] strDatos = strConfig.ReadLine().Split(';');

                    // Port opening, setup and buffer clearing happen only when this line is read;
                    // their failures are swallowed so reading continues.
                    if (strDatos[0].Trim() == "CONFIGURACION")
                    {
                        Width = Convert.ToInt16(Convert.ToDouble(strDatos[1].Trim()) / MedPixelInv);
                        Height = Convert.ToInt16(Convert.ToDouble(strDatos[2].Trim()) / MedPixelInv);

                        try
                        {
                            clsImpresionTSC.openport(Impresora);
                            clsImpresionTSC.setup(Width.ToString(), Height.ToString(), "4", "8", "0", "2", "0");
                            clsImpresionTSC.clearbuffer();
                        }
                        catch
                        { }
                    }
                    else if (strDatos[0].Trim() == "IMAGEN" || strDatos[0].Trim() == "TEXTO" || strDatos[0].Trim() == "CODIGOBARRAS")
                    {
                        // Fields 1 and 2 are the position; field 3 selects the value source, DATO,
                        // CAPTURA or anything else, and field 4 holds either the column to read or
                        // the literal text.
                        Left = Convert.ToInt16(Convert.ToDouble(strDatos[1].Trim()) / MedPixel);
                        Top = Convert.ToInt16(Convert.ToDouble(strDatos[2].Trim()) / MedPixel);

                        if (strDatos[3].Trim() == "DATO")
                        {
                            if (esCodigoSerie)
                            {
                                try
                                {
                                    // Server name opravymx picks the wsopravy service and any
                                    // other name the wsopravypro one; both get the same join,
                                    // filter and column.
                                    if (App.SessionNombreServidor == "opravymx")
                                    {
                                        wsopravy.selvenix Selvenix = new wsopravy.selvenix();
                                        instruccion = Selvenix.DescargarTabla(App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo,
                                            "articulos AS articulos LEFT JOIN [Tabla]series AS series ON articulos.Codigo = series.CodigoArticulo",
                                            "articulos.Codigo = '" + Codigo?.Replace("'", "''") + "' AND series.CodigoSerie = '" + codigoBarras.Replace("Serie", "").Replace("'", "''") + "'",
                                            strDatos[4].Trim()
                                            , "wpf");
                                    }

                                    else
                                    {
                                        wsopravypro.selvenix Selvenix = new wsopravypro.selvenix();
                                        instruccion = Selvenix.DescargarTabla(App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo,
                                            "articulos AS articulos LEFT JOIN [Tabla]series AS series ON articulos.Codigo = series.CodigoArticulo",
                                            "articulos.Codigo = '" + Codigo?.Replace("'", "''") + "' AND series.CodigoSerie = '" + codigoBarras.Replace("Serie", "").Replace("'", "''") + "'",
                                            strDatos[4].Trim()
                                            , "wpf");
                                    }

                                    // The service answer is base64 of UTF-8 XML; it is decoded and
                                    // loaded into a DataSet and the first cell of the first table
                                    // is the value. Any failure leaves Valor empty and only sets
                                    // the local Error.
                                    DataSet ds = new DataSet();
                                    //Decodificar el arreglo string devuelto por el webService
                                    byte[] arrayTexto = Convert.FromBase64String(instruccion);
                                    //Recuperar caracteres 
                                    Encoding codificacion = Encoding.GetEncoding("utf-8");
                                    string charactBuscarPictures = codificacion.GetString(arrayTexto);
                                    // Recuperar el archivo en string
                                    ds.ReadXml(new XmlTextReader(new StringReader(charactBuscarPictures)));

                                    Valor = ds.Tables[0].Rows[0][0].ToString();
                                }
                                catch (Exception ex)
                                {
                                    Error = "Error al buscar el documento" + ex;
                                    Valor = "";
                                }
                            }
                            else
                            {
                                // Buscamos y actualizamos el valor que se mostrará en la impresión.

                                dt = Acceso.RegistroConsultado(out Error, "SELECT " + strDatos[4].Trim() + " FROM [Tabla]articulos WHERE Codigo='" + Codigo?.Replace("'", "''") + "'");

                                // Uses the first column of the first row; a code with no article
                                // row throws here, which is not caught in the loop, so the finally
                                // closes the port without printing.
                                Valor = dt.Rows[0][0].ToString();
                            }
                        }
                        else if (strDatos[3].Trim() == "CAPTURA")
                        {
                            // CAPTURA and any other source both take field 4 as the literal value.
                            Valor = strDatos[4].Trim();
                        }
                        else
                        {
                            Valor = strDatos[4].Trim();
                        }

                        if (strDatos[0].Trim() == "IMAGEN") //IMAGEN
                        {
                            // The named file is sent from the application folder to the printer
                            // under the same name and placed at the fixed position 1,10 rather
                            // than at Left and Top.
                            clsImpresionTSC.downloadpcx("C:\\Selvenix\\PelviVan\\" + Valor, Valor);
                            clsImpresionTSC.sendcommand("PUTBMP 1,10,\"" + Valor + "\"");
                        }

                        else if (strDatos[0].Trim() == "TEXTO") //TEXTO
                        {

                            // Fields 5 and 6 add up to the size passed to windowsfont, e.g. 20 and
                            // 4 give 24; Height itself is not passed on.
                            Height = Convert.ToInt16(strDatos[5].Trim()); //Espaciado del registro
                            Width = Height + Convert.ToInt16(strDatos[6].Trim()); //Tamaño de la letra

                            try
                            {

                                // Field 7 is a .NET format string applied to the value as a
                                // number, e.g. "{0:0.00}" turns "3" into "3.00"; a non-numeric
                                // value or a missing field leaves the text unchanged.
                                Valor = string.Format(strDatos[7].Trim(), Convert.ToDouble(Valor));
                            }
                            catch
                            { }

                            clsImpresionTSC.windowsfont(Left, Top, Width, 0, 0, 0, "ARIAL", Valor);
                        }

                        else if (strDatos[0].Trim() == "CODIGOBARRAS") //CODIGOBARRAS
                        {

                            // Fields 5 and 6 are scaled like positions and sent with the value to
                            // barcode using type "128".
                            Height = Convert.ToInt16(Convert.ToDouble(strDatos[5].Trim()) / MedPixel);
                            Width = Convert.ToInt16(Convert.ToDouble(strDatos[6].Trim()) / MedPixel);

                            clsImpresionTSC.barcode(Left.ToString(), Top.ToString(), "128", Width.ToString(),
                                "1", "0", "2", Height.ToString(), Valor);

                        }
                    }
                }
            }

            // One print call for the whole layout, with CantidadEtiquetas as the copy count.
            clsImpresionTSC.printlabel("1", CantidadEtiquetas);
            }
            finally
            {
                // Runs even when reading or a lookup throws, so the port is released; closeport is
                // called even if openport never ran.
                clsImpresionTSC.closeport();
            }
        }
    }
}
