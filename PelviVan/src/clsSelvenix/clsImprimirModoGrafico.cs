/*
 * Renders a document layout described in a plain-text format file onto a System.Drawing print
 * page, filling fields from a DataSet. ImprimirModoGrafico reads the file's CONFIGURA line for the
 * mode, font and character width. It hands off to clsImprimirModoTexto when the mode names text;
 * otherwise it starts a PrintDocument whose PrintPage handler, preparaImpresion, re-reads the file
 * line by line. Each line goes to zone, table, image or plain-line handling: ProcesaComando splits
 * it into literal text and bracketed fields, ProcesaCampo resolves and pads each field, and
 * ImprimeTexto draws it. PosX, PosY, the fonts and the operation flags are instance state shared
 * by all these calls while the page is built.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Printing;
using System.Data;
using System.Windows.Controls;


namespace PelviVan.clsSelvenix
{
    class clsImprimirModoGrafico
    {


        PrintDocument DocPrint = new PrintDocument();
        /// <summary>
        /// Vertical advance per printed line, set to 1.05 × the configured font's Height; it stays
        /// 0 until a CONFIGURA line has been read.
        /// </summary>
        private float AltoRenglon = 0;
        /// <summary>
        /// Distance per character column, used to turn string indexes into X positions; the fourth
        /// CONFIGURA value replaces this initial value.
        /// </summary>
        private float AnchoCaracter = 4.4646f;
        /// <summary>
        /// Current drawing position: ImprimeTexto adds AltoRenglon to PosY before each draw, and
        /// ProcesaComando resets PosX to 0 at the start of every line.
        /// </summary>
        private float PosY = 0;
        private float PosX = 0;
        /// <summary>
        /// Graphics of the page being printed, captured in preparaImpresion and used by
        /// ImprimeTexto and ImprimeImagen; it is only valid inside the PrintPage callback.
        /// </summary>
        private Graphics G;
        private Font FuenteImpresion;
        /// <summary>
        /// When FuenteAuxiliar is true, ImprimeTexto draws with FuenteImpresionAux instead of
        /// FuenteImpresion; zone headers and 'text|size' lines switch it on.
        /// </summary>
        private Font FuenteImpresionAux;
        private DataSet _Datos;
        private string RutaArchivo;
        private bool FuenteAuxiliar = false;
        private string NombreLetra="";
        /// <summary>
        /// Set while OperacionesCampos evaluates an expression; together with the four operator
        /// flags it stops ProcesaCampo from drawing the operand values it resolves.
        /// </summary>
        private bool EstaEnOperacion = false;
        private bool Suma = false;
        private bool Resta = false;
        private bool Division = false;
        private bool Multi = false;
        private string _Impresora;
        private string ModoImpresion;

        /// <summary>
        /// Error is empty on success; any exception from reading the format file, parsing its
        /// numbers or printing is caught and reported as the format name plus the exception
        /// message. Settings from the first CONFIGURA line are applied before Print, so the
        /// PrintPage handler sees the font and the printer.
        /// </summary>
        public void ImprimirModoGrafico(out string Error,DataSet Datos,string Copias, string FormatoImpresion,string Impresora)
        {
            Error = "";
            string Comando = "";
            _Datos = Datos;
            _Impresora = Impresora;
            // The format file is impresiones\{FormatoImpresion}.txt under a fixed base folder;
            // every later stage that needs the file reopens this same path.
            RutaArchivo = string.Format("{0}\\impresiones\\{1}.txt", "C:\\Selvenix\\PelviVan", FormatoImpresion);
            try
            {
                
                StreamReader Archivo = new StreamReader(RutaArchivo, System.Text.Encoding.Default);

                while (!Archivo.EndOfStream)
                {
                    Comando = Archivo.ReadLine();
                    if (Comando.Contains("***") && Comando.Contains("CONFIGURA"))
                    {
                        string[] Config = Comando.Split(';');
                        // The CONFIGURA line is split on ';' into field 1 mode, 2 font name, 3
                        // font size and 4 character width; a missing field throws and ends up in
                        // Error.
                        ModoImpresion = Config[1];   //ModoGrafico o ModoTexto
                        // Hands the whole job over and returns, so this instance prints nothing;
                        // the text printer in turn hands back to this class when the mode names
                        // Grafico.
                        if (ModoImpresion.Contains("Texto"))
                        {
                            clsImprimirModoTexto ImpresionTexto = new clsImprimirModoTexto();
                            ImpresionTexto.ImprimirModoTexto(out Error,Datos,Copias,FormatoImpresion,Impresora);
                            return;
                        }

                        NombreLetra = Config[2];
                        // Convert.ToInt16 rounds a fractional size and throws above 32767.
                        int Tamano = Convert.ToInt16(Config[3]);
                        FuenteImpresion = new Font(NombreLetra, Tamano);
                        // Adds 5% to the font height between lines, e.g. a font Height of 20 gives
                        // AltoRenglon 21.
                        AltoRenglon = FuenteImpresion.Height*1.05f;
                        AnchoCaracter = (float)Convert.ToDecimal(Config[4]);

                        DocPrint.DefaultPageSettings.PrinterSettings.PrinterName = _Impresora;
                        // Copias must parse as a 16-bit integer, or the exception is reported
                        // through Error.
                        DocPrint.DefaultPageSettings.PrinterSettings.Copies = Convert.ToInt16(Copias);
                        break;
                    }
                }
                // Page content is produced only in the PrintPage callback, which rereads the file
                // from its first line; HasMorePages is never set, so the job is a single page.
                DocPrint.PrintPage += new PrintPageEventHandler(preparaImpresion);
                DocPrint.Print();
                
            }
            catch(Exception ex)
            {
                Error = FormatoImpresion + " - Error al imprimir. " + ex.Message;
            }

            
        }

        /// <summary>
        /// Returns true when the Saldo column of the last row in the first table whose name
        /// contains dtsDocumento is above 1.0E-06. A missing or empty table, a missing column or
        /// non-numeric text leaves Saldo at 0 and gives false; e.g. '0.0000001' gives false and
        /// '12.5' gives true.
        /// </summary>
        private bool ChecarSaldo(DataSet Data)
        {
            string strSaldo = "";
            double Saldo = 0;
            try
            {
                foreach (DataTable tabla in Data.Tables)
                {
                    if (tabla.TableName.Contains("dtsDocumento"))
                    {
                        foreach (DataRow row in tabla.Rows)
                        {
                            strSaldo = row["Saldo"].ToString();
                        }
                        // Stops after the first matching table, so only that table's last row
                        // counts.
                        break;
                    }
                }
                strSaldo.Trim();
                Saldo = Convert.ToDouble(strSaldo);
            }
            catch
            {
            }

            if (Saldo > 1.0E-06)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        
      


        /// <summary>
        /// Interprets the format file for one page. Branch order matters: each line is tested for
        /// FIN, CONFIGURA, IMG, '&lt;&lt;', '&gt;&gt;', '&lt;-' and '-&gt;' in that order before
        /// any content handling, so a content line that happens to contain 'IMG' or '-&gt;' is
        /// handled as that command. Table and zone state is local and starts fresh on each call,
        /// while PosY keeps growing across lines.
        /// </summary>
        private void preparaImpresion(object sender, PrintPageEventArgs e)
        {
            string Comando = "";
            string Tabla = "";
            string Cadena = "";
            string ZonaImpresion = "";
            bool ChecaSaldo = false;
            bool EsZonaImp = false;
            bool IndLeyenda = false;
            G = e.Graphics;
            StreamReader Archivo = new StreamReader(RutaArchivo, System.Text.Encoding.Default);

            while (!Archivo.EndOfStream)
            {
                Comando = Archivo.ReadLine();

                //Verifica si la linea es el final del documento
                if (Comando.Contains("***") && Comando.Contains("FIN"))
                    return;

                //Verifica si esta configurando la impresora
                else if (Comando.Contains("***") && Comando.Contains("CONFIGURA"))
                {
                    // The CONFIGURA line was already applied in ImprimirModoGrafico; here it is
                    // only skipped so it is not printed.
                    ModoImpresion = "ModoGrafico";
                }

                //Verifica si es la linea de imagen, a procesar
                else if (Comando.Contains("IMG"))
                    ProcesaImagen(Comando);

                //Verifica si el comando es para iniciar procesamiento de una tabla
                else if (Comando.Contains("<<"))
                {
                    // Starts capturing a table template; the rest of the line is the table name,
                    // which ProcesaTabla looks up exactly, with no dts prefix.
                    Tabla = Comando.Replace("<<", "");
                    
                }
                //Verifica si el comando es para finiquitar procesamiento de una tabla
                else if (Comando.Contains(">>"))
                {
                    // Captured lines are joined with no separator, so a template that spans
                    // several printed lines needs ';' between them; e.g. '[Detalle.Cantidad];' and
                    // '[Detalle.Importe]' give two printed lines per data row.
                    ProcesaTabla(Tabla, Cadena, _Datos);
                    Tabla = "";
                    Cadena = "";
                }

                else if (Comando.Contains("<-"))
                {
                    if (Comando.Contains("|"))
                    {
                        string[] ConfAux = Comando.Split('|');
                        ZonaImpresion = ConfAux[0].Replace("<-", "");
                        double TamanoLetraAux = Convert.ToDouble(ConfAux[1]);
                        if(ConfAux[2].Trim()!="")
                        {
                            if (ConfAux[2].Trim() == "R")
                                FuenteImpresionAux = new Font(NombreLetra, (float)TamanoLetraAux, FontStyle.Regular);
                            else if (ConfAux[2].Trim() == "B")
                                FuenteImpresionAux = new Font(NombreLetra, (float)TamanoLetraAux,FontStyle.Bold);
                            else if (ConfAux[2].Trim() == "I")
                                FuenteImpresionAux = new Font(NombreLetra, (float)TamanoLetraAux, FontStyle.Italic);
                            FuenteAuxiliar = true;

                        }
                        else
                             FuenteImpresionAux = new Font(NombreLetra, (float)TamanoLetraAux);
                        FuenteAuxiliar = true;
                        
                        
                        // Only a header naming Pagare gates its lines on the balance. With
                        // EsZonaImp set, they print through the ChecaSaldo branch only when
                        // ChecarSaldo is true, and otherwise IndLeyenda blocks every later branch.
                        if (ZonaImpresion.Contains("Pagare"))
                        {
                            ChecaSaldo = ChecarSaldo(_Datos);
                            EsZonaImp = true;
                        }
                            IndLeyenda = true;
                    }
                    else
                    {
                        // Without the '|' part, EsZonaImp stays false, so the zone's lines print
                        // through the IndLeyenda branch whatever the balance.
                        ZonaImpresion = Comando.Replace("<-", "");
                        if (ZonaImpresion.Contains("Pagare"))
                        {
                            ChecaSaldo = ChecarSaldo(_Datos);
                        }
                        IndLeyenda = true;
                    }
                }

                else if (Comando.Contains("->"))
                {
                    // Closing a zone resets every zone flag, including the auxiliary font.
                    ZonaImpresion = "";
                    IndLeyenda = false;
                    FuenteAuxiliar = false;
                    ChecaSaldo = false;
                    EsZonaImp = false;
                }

                else if (ChecaSaldo && EsZonaImp)
                    ProcesaComando(Comando, _Datos, null);

                else if (IndLeyenda && !EsZonaImp)
                    ProcesaComando(Comando, _Datos, null);

                //Verifica si se procesa un renglon de informacion de tabla
                else if (Tabla != "")
                    Cadena = Cadena + Comando;

                else if(!IndLeyenda && Comando.Contains("|"))
                {
                    // Outside zones, 'text|size' prints one line in Arial at that size and then
                    // returns to the configured font; e.g. '[Doc.Folio]|14' prints the folio at
                    // size 14.
                    string[] ConfAux = Comando.Split('|');     //Comando|TamanaoLetra
                    double TamanoLetraAux = Convert.ToDouble(ConfAux[1]);
                    FuenteImpresionAux = new Font("Arial", (float)TamanoLetraAux);
                    FuenteAuxiliar = true;
                    ProcesaComando(ConfAux[0], _Datos, null);
                    FuenteAuxiliar = false;
                }
                else if (!IndLeyenda)
                    //si no es ninguna de las anteriores, procesa el resto de los comandos
                    ProcesaComando(Comando, _Datos,null);
                

            }
        }
        
        /// <summary>
        /// Handles one template line, either against the last rows of the DataSet (FilaSeleccionada
        /// null) or against one table row. A line with '[' is split into literal runs and bracketed
        /// fields. Each piece is drawn separately at an X taken from its character position, so
        /// columns in the file line up on paper. A line without '[' is treated as a single field.
        /// </summary>
        private void ProcesaComando(string Comando,DataSet Datos,DataRow FilaSeleccionada=null)
        {
            string CampoActual = "";
            string caracter = "";
            string CampoLlave = "";
            bool EnLlave = false;
            PosX = 0;

            //Procesa Renglon en blanco (Enter)
            if (Comando == "")
                PosY = PosY + AltoRenglon;

            //Verifica si es un comando de corte de papel
            else if (Comando.Contains("***") && Comando.Contains("CORTE"))
            {
                // Control strings are not drawn on the page; they go directly to the named printer
                // through clsImpresora.
                clsImpresora.SendStringToPrinter(_Impresora, "\x1Bm");
                CampoActual = "";
            }
            //Verifica si es un comando de Abrir Cajon de efectivo
            else if (Comando.Contains("***") && Comando.Contains("ABRIR"))
            {
                clsImpresora.SendStringToPrinter(_Impresora, "\x1Bp\x00\x0f\x96");
                CampoActual = "";
            }
            else if (Comando.Contains("["))
            {
                // ImprimeTexto advances PosY before each draw, so PosY is restored after every
                // piece to keep the whole line on one row; the line then advances exactly one
                // AltoRenglon.
                float Salvayportotal = PosY;
                //Procesa el renglon para identificar si hay texto o campos (Se procesa renglon por caracter)
                for (int CarActual = 0; CarActual < Comando.Length; CarActual++)
                {
                    caracter = Comando.Substring(CarActual, 1);
                    // Verifica si detecta inicio de codigo de apertura de campo/formato
                    if (caracter == "[")
                    {
                        EnLlave = true;
                        // Text before a bracket is drawn at (index + 1 − its length) columns; e.g.
                        // 'Total: [Doc.Importe]' reaches '[' at index 7 with 7 text characters, so
                        // the text starts at 1 × AnchoCaracter. A '[' at index 0 draws an empty
                        // string.
                        PosX = ((CarActual + 1) - CampoActual.Length - CampoLlave.Length) * AnchoCaracter;
                        ProcesaCampo(CampoActual,Datos,FilaSeleccionada);
                        PosY = Salvayportotal;
                        CampoActual = "";
                    }
                    //Concatena el caracter actual a la cadena de campo en curso
                    if (EnLlave)
                        CampoLlave = string.Concat(CampoLlave, caracter);
                    else
                        CampoActual = string.Concat(CampoActual, caracter);

                    //Verifica si detecta fin de codigo de apertura de campo/formato
                    if (caracter == "]")
                    {
                        //Procesa el campo que se mando a llamar
                        PosX = ((CarActual + 1) - CampoLlave.Length) * AnchoCaracter;
                        // The X set just above puts the field at its own starting column: in
                        // 'Total: [Doc.Importe]' the ']' is at index 19 and the field is 13
                        // characters long, giving 20 − 13 = 7 columns.
                        ProcesaCampo(CampoLlave, Datos, FilaSeleccionada);
                        PosY = Salvayportotal;
                        CampoLlave = "";
                        EnLlave = false;
                    }

                    //Verifica si salio del ciclo y queda pendiente de procesar la cadena actual
                    if ((CarActual + 1) == Comando.Length && CampoActual!="")
                    {
                        // Literal text after the last field is drawn when the loop reaches the
                        // final character.
                        PosX = ((CarActual + 1) - CampoActual.Length - CampoLlave.Length) * AnchoCaracter;
                        ProcesaCampo(CampoActual, Datos, FilaSeleccionada);
                        PosY = Salvayportotal;
                        CampoActual = "";
                    }
                }
                PosY = Salvayportotal + AltoRenglon;
            }
            else
            {
                // Wrapping the whole line in brackets makes ProcesaCampo resolve it as one field
                // or alias, padded to the line length plus two; a line that is not a Table.Column
                // name prints as its own text.
                Comando = "[" + Comando + "]";
                if (CampoLlave.Contains("[ ") && CampoLlave.Contains(" ]"))
                {
                    Comando = Comando.Replace("[ ", "[");
                    Comando = Comando.Replace(" ]", "]");
                }
                else if (CampoLlave.Contains("[ "))
                {
                    Comando = Comando.Replace("[ ", "[");
                    Comando = Comando.Replace("[ ", "[");
                }

                else
                {
                    Comando = Comando.Replace(" ]", "]");
                    Comando = Comando.Replace(" ]", "]");
                }
                ProcesaCampo(Comando,Datos,FilaSeleccionada);
            }
        }

        /// <summary>
        /// Resolves one bracketed field and returns it padded or cut to the full bracket width; it
        /// also draws the field unless an arithmetic evaluation is in progress. LargaCampo counts
        /// the brackets and inner spaces, so '[Doc.Total    ]' reserves 15 columns. A leading inner
        /// space right-aligns, leading and trailing spaces center, and anything else left-aligns.
        /// </summary>
        private string ProcesaCampo(string Campo,DataSet Datos,DataRow FilaSeleccionada=null)
        {
            int LargaCampo = Campo.Length;
            string ValorCampo = "";
            string FormatoValor = "";
            bool UsarOperacion = false;
            string Justifica = "I";  // Justifica: I->Izquierda, D->Derecha, C->Centrado
            if (Campo.Contains("[ ") && Campo.Contains(" ]"))
                Justifica = "C";
            else if (Campo.Contains("[ "))
                Justifica = "D";
            if (Campo.Contains("[") && Campo.Contains("]"))
            {
                Campo = Campo.Replace("[", "");
                Campo = Campo.Replace("]", "");
                Campo = Campo.Trim();
            }
            //Verifica si existen comandos avanzados utilizar matematicas en los campos
            if (Campo.Contains("+") || Campo.Contains("-") || Campo.Contains("*") || Campo.Contains("/"))
            {
                // Any '+', '-', '*' or '/' makes the field an expression, plain text included;
                // e.g. 'A-B' prints '0.00' because neither part converts to a number.
                Campo = OperacionesCampos(Campo, Datos);
                UsarOperacion = true;
            }

            
            


            // An expression result is already final and skips the alias lookup, the table lookup
            // and formatting.
            if (!UsarOperacion)
            {
                // Names without '.' are matched against the format file's
                // '&&;alias;replacement;format' lines; the first line whose alias the name
                // contains wins, and the replaced name then goes through the table lookup below.
                if (!Campo.Contains("."))
                {
                    using (StreamReader ArchivoAuxi = new StreamReader(RutaArchivo, System.Text.Encoding.Default))
                    while (!ArchivoAuxi.EndOfStream)
                    {
                        string[] AuxXML = ArchivoAuxi.ReadLine().Split(';');
                        if (AuxXML[0] == "&&")
                        {
                            if (Campo.Contains(AuxXML[1]))
                            {

                                Campo = Campo.Replace(AuxXML[1], AuxXML[2]);

                                try
                                {
                                    if (AuxXML[3] != null)
                                    {
                                        // FormatoValor is stored before the conversion, so if the
                                        // replacement is a column name and the conversion throws,
                                        // the format is still applied to the looked-up value
                                        // further down. A line with no fourth part throws at the
                                        // index and leaves FormatoValor empty.
                                        FormatoValor = AuxXML[3].Trim();
                                        Campo = string.Format(AuxXML[3].Trim(), Convert.ToDouble(Campo));
                                        
                                    };
                                }
                                catch
                                {
                                }
                                break;
                            }
                        }
                    }
                }
                


                // The field name format is Table.Column, and 'dts' is prefixed to the table part
                // unless it contains Corte, so 'Documento.Total' searches for a table whose name
                // contains 'dtsDocumento'. If a step throws (no '.', unknown column) or no table
                // matches, ValorCampo keeps the field text; that is how literal text prints.
                string[] DatosCampo = Campo.Split('.');
                ValorCampo = Campo;
                try
                {
                    //Acomoda Tablas imprimibles
                    if (!DatosCampo[0].Contains("Corte"))
                        DatosCampo[0] = "dts" + DatosCampo[0];

                    // Inside a table block the column is read from the current row, and the table
                    // part of the name is ignored.
                    if (FilaSeleccionada != null)
                    {
                        ValorCampo = FilaSeleccionada[DatosCampo[1]].ToString();
                    }
                    else
                    {

                        foreach (DataTable tabla in Datos.Tables)
                        {
                            if (tabla.TableName.Contains(DatosCampo[0]))
                            {
                                // Outside table blocks, the last row of the first matching table
                                // supplies the value; an empty table leaves the field text.
                                foreach (DataRow row in tabla.Rows)
                                {
                                    ValorCampo = row[(DatosCampo[1])].ToString();
                                }
                                break;
                            }
                        }
                    }
                }
                catch
                {
                }

                try
                {
                    // A non-numeric value is left unformatted; FormatoValor is a composite format
                    // string such as '{0:N2}'.
                    if (FormatoValor != "")
                        ValorCampo = string.Format(FormatoValor, Convert.ToDouble(ValorCampo));
                }
                catch
                {
                }

                //Reemplaza el texto del campo por el valor actual
                try
                { Campo = Campo.Replace(Campo, ValorCampo); } catch{}
            }
            //Obtiene la diferencia de la longitud del campo vs la longitud indicada en el campo
            int DifLongitud = Campo.Length - LargaCampo;
            // DifLongitud is how far the value exceeds the width, floored at 0; right alignment
            // uses it to keep the rightmost characters, e.g. width 6 and '1234567' give
            // DifLongitud 1 and '234567'.
            if (DifLongitud < 0)
                DifLongitud = 0;

            StringFormat strAlinea = new StringFormat();
            if (Justifica == "I")
            {
                // Left alignment pads or cuts to exactly LargaCampo, keeping the first characters.
                Campo = Campo.PadRight(LargaCampo).Substring(0, LargaCampo);
            }
            else if (Justifica == "D")
            {
                Campo = Campo.PadLeft(LargaCampo).Substring(DifLongitud, LargaCampo);
                // The StringFormat aligns the text inside the drawing rectangle, which
                // ImprimeTexto sizes from the padded length.
                strAlinea.Alignment = StringAlignment.Far;
                strAlinea.LineAlignment = StringAlignment.Far;
            }
            else
            {
                // Center alignment puts half the spare width on the left: width 10 and 'abcd' give
                // a spare of 6, then PadLeft(7) and PadRight(10) leave three spaces on each side.
                // A longer value makes the spare negative and is cut to its first LargaCampo
                // characters.
                int LargaCentro = LargaCampo - Campo.Length;
                int LargaCentroTotal = (LargaCentro / 2) + Campo.Length;
                Campo = Campo.PadLeft(LargaCentroTotal).PadRight(LargaCampo).Substring(0, LargaCampo);
                strAlinea.Alignment = StringAlignment.Center;
                strAlinea.LineAlignment = StringAlignment.Center;
            }

            UsarOperacion = false;

            // Operands resolved for an expression are returned without being drawn; only the final
            // result is drawn, by the outer call.
            if(!EstaEnOperacion && !Suma && !Resta && !Division && !Multi)
                ImprimeTexto(Campo,strAlinea);
            return Campo;

        }

        /// <summary>
        /// Evaluates an expression with a single operator kind, tested in the order +, -, *, /.
        /// Each part is wrapped in brackets and resolved through ProcesaCampo, so a part can be a
        /// field, an alias, a number or an expression with another operator. Parts that fail to
        /// convert are skipped, and for -, * and / a failing first part leaves the running value at
        /// 0. The result is formatted F2, e.g. 'Doc.Total-Doc.Pagado' with 100 and 40 gives
        /// '60.00'.
        /// </summary>
        private string OperacionesCampos(string campo,DataSet Datos)
        {
            string OperaCampo = "";
            double ValorTotal = 0;
            EstaEnOperacion = true;
            if (campo.Contains("+"))
            {
                Suma = true;
                string[] DesgloseOpe = campo.Split('+');
                for (int i = 0; i < DesgloseOpe.Length; i++)
                {
                    try
                    {
                        DesgloseOpe[i] = "[" + DesgloseOpe[i] + "]";
                        // The part's value is padded or cut to the part's length plus two before
                        // conversion; e.g. the part 'Doc.Iva' (width 9) with value '1234567.89'
                        // converts as 1234567.8.
                        OperaCampo = ProcesaCampo(DesgloseOpe[i], Datos, null);
                        ValorTotal = ValorTotal + Convert.ToDouble(OperaCampo);
                    }
                    catch
                    {
                    }
                }
                // A nested evaluation resets EstaEnOperacion on its way out, but drawing stays
                // suppressed because this operator flag is still set until here.
                Suma = false;
            }

            else if (campo.Contains("-"))
            {
                Resta = true;
                string[] DesgloseOpe = campo.Split('-');
                for (int i = 0; i < DesgloseOpe.Length; i++)
                {
                    try
                    {
                        DesgloseOpe[i] = "[" + DesgloseOpe[i] + "]";
                        OperaCampo = ProcesaCampo(DesgloseOpe[i], Datos, null);
                        if (i == 0)
                            ValorTotal = Convert.ToDouble(OperaCampo);
                        else
                            ValorTotal = ValorTotal - Convert.ToDouble(OperaCampo);
                    }
                    catch
                    {  
                    }
                }
                Resta = false;
            }
            else if (campo.Contains("*"))
            {
                Multi = true;
                string[] DesgloseOpe = campo.Split('*');
                for (int i = 0; i < DesgloseOpe.Length; i++)
                {
                    try
                    {
                        DesgloseOpe[i] = "[" + DesgloseOpe[i] + "]";
                        OperaCampo = ProcesaCampo(DesgloseOpe[i], Datos, null);
                        if (i == 0)
                            ValorTotal = Convert.ToDouble(OperaCampo);
                        else
                            ValorTotal = ValorTotal * Convert.ToDouble(OperaCampo);
                    }
                    catch
                    {
                    }
                }
                Multi = false;
            }
            else if (campo.Contains("/"))
            {
                Division = true;
                string[] DesgloseOpe = campo.Split('/');
                for (int i = 0; i < DesgloseOpe.Length; i++)
                {
                    try
                    {
                        DesgloseOpe[i] = "[" + DesgloseOpe[i] + "]";
                        OperaCampo = ProcesaCampo(DesgloseOpe[i], Datos,null);
                        if (i == 0)
                            ValorTotal = Convert.ToDouble(OperaCampo);
                        else
                            ValorTotal = ValorTotal / Convert.ToDouble(OperaCampo);
                    }
                    catch
                    {}
                }
                Division = false;
            }
            
            EstaEnOperacion = false;
            OperaCampo = String.Format("{0:F2}", ValorTotal);
            return OperaCampo;
        }

        /// <summary>
        /// Prints the captured template once per row of the table named exactly NombreTabla,
        /// running each ';'-separated segment as its own line with that row selected. A table with
        /// no rows prints nothing, and an empty segment, e.g. after a trailing ';', becomes a blank
        /// line.
        /// </summary>
        private void ProcesaTabla(string NombreTabla, string Comando, DataSet Datos)
        {
            string[] Renglones;
            DataTable Tabla = Datos.Tables[NombreTabla];
            //Verifica si el comando es para imprimir multiples renglones en una misma tabla
            if (Comando.Contains(";"))
            {
                Renglones = Comando.Split(';');
            }
            else
            {
                Renglones = new string[1] { Comando };
            }

            //Recorre cada renglon de la tabla
            foreach(DataRow row in Tabla.Rows)
            {
                //Recorre los renglones del mismo comando de tablas
                for (int i = 0; i < Renglones.Length; i++)
                    ProcesaComando(Renglones[i], Datos, row);
            }

            
        }

        /// <summary>
        /// Looks up the image alias in the '&amp;&amp;;alias;file;top;left;width;height' lines and
        /// draws the first match; a command that still contains '.' once its brackets are removed
        /// draws nothing here. For IMG0 the file becomes App.SessionCodigo followed by logotipo.jpg
        /// in the base folder, while position and size still come from the alias line.
        /// </summary>
        private void ProcesaImagen(string Comando)
        {
            string RutaAuxiliarImg = Comando.Trim();
            RutaAuxiliarImg = RutaAuxiliarImg.Replace("[", "");
            RutaAuxiliarImg = RutaAuxiliarImg.Replace("]", "");
            //Verifica si es ruta fisica de imagen, si no es lo es procesa el caracter
            if (!RutaAuxiliarImg.Contains("."))
            {
                using (StreamReader ArchivoAuxi = new StreamReader(RutaArchivo, System.Text.Encoding.Default))
                while (!ArchivoAuxi.EndOfStream)
                {
                    string[] AuxXML = ArchivoAuxi.ReadLine().Split(';');
                    if (AuxXML[0] == "&&")
                    {
                        if (RutaAuxiliarImg.Contains(AuxXML[1]))
                        {
                            RutaAuxiliarImg = RutaAuxiliarImg.Replace(AuxXML[1], AuxXML[2]);
                            string RutaIMG = string.Format("{0}\\{1}", "C:\\Selvenix\\PelviVan", RutaAuxiliarImg);
                                if (Comando.Contains("IMG0"))
                                    RutaIMG =  string.Format("{0}\\{1}", "C:\\Selvenix\\PelviVan", App.SessionCodigo + "logotipo.jpg");
                            ImprimeImagen(AuxXML[3].Trim(), AuxXML[4].Trim(), 
                                          AuxXML[5].Trim(), AuxXML[6].Trim(), RutaIMG);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves down one row first, then draws inside a rectangle at (PosX, PosY) that is as wide
        /// as the string length × AnchoCaracter and as tall as the active font's Height; e.g. 10
        /// characters at AnchoCaracter 7 give a box 70 wide. Coordinates are truncated to int.
        /// </summary>
        private void ImprimeTexto(string Comando,StringFormat strFormat)
        {
            PosY = PosY + AltoRenglon;
            float AnchoRenglon =Comando.Length*AnchoCaracter;
            if (FuenteAuxiliar)
            {
                Rectangle origen = new Rectangle((int)PosX, (int)PosY, (int)AnchoRenglon, FuenteImpresionAux.Height);
                G.DrawString(Comando, FuenteImpresionAux, Brushes.Black, origen,strFormat);
            }
            else
            {
                Rectangle origen = new Rectangle((int)PosX, (int)PosY, (int)AnchoRenglon, FuenteImpresion.Height);
                G.DrawString(Comando, FuenteImpresion, Brushes.Black, origen,strFormat);
            }
        }

        /// <summary>
        /// top and left are divided by 0.0125, so '1' becomes 80 and '0.5' becomes 40; width and
        /// height are used as given, rounded to whole numbers. A missing or unreadable file or a
        /// value outside the 16-bit range is caught and only advances PosY by one row.
        /// </summary>
        private void ImprimeImagen(string top, string left, string ancho, string largo, string RutaArchivo)
        {
            try
            {
                double MedidaPunto = 0.0125;
                int PosYAuxiliar = Convert.ToInt16((Convert.ToDouble(top)) /MedidaPunto);
                int PosXAuxiliar = Convert.ToInt16((Convert.ToDouble(left)) / MedidaPunto);  
                int IMGancho = Convert.ToInt16(Convert.ToDouble(ancho)); 
                int IMGlargo = Convert.ToInt16(Convert.ToDouble(largo));

                G.DrawImage(System.Drawing.Image.FromFile(RutaArchivo), PosXAuxiliar, PosYAuxiliar, IMGancho, IMGlargo);
                    

            }
            catch
            {
                PosY = PosY + AltoRenglon;
            }
        }
    }
}
