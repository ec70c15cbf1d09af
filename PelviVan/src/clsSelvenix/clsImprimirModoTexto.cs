/*
 * Prints the same format files as the graphic printer, but as character strings sent straight to a
 * named printer through clsImpresora, each line followed by a fixed control string.
 * ImprimirModoTexto checks the CONFIGURA mode and hands off to clsImprimirModoGrafico when it
 * names Grafico; otherwise preparaImpresion reads the file once per copy. ProcesaComando builds
 * each output line from literal text and bracketed fields. ProcesaCampo resolves each field and
 * pads it to its bracket width so that columns line up in fixed-width output, and
 * OperacionesCampos evaluates simple arithmetic expressions.
 */
using System;
using System.Data;
using System.IO;



namespace PelviVan.clsSelvenix
{
    class clsImprimirModoTexto
    {
        string RutaArchivo;
        private DataSet _Datos;
        private string _Impresora;
        private string ModoImpresion;

        /// <summary>
        /// Error is empty on success and otherwise holds the format name and the exception message.
        /// The whole file is scanned for CONFIGURA lines, without stopping at the first one.
        /// </summary>
        public void ImprimirModoTexto(out string Error,DataSet Datos,string Copias, string FormatoImpresion,string Impresora)
        {
            Error = "";
            string Comando = "";
            _Datos = Datos;
            _Impresora = Impresora;
            RutaArchivo = string.Format("{0}\\impresiones\\{1}.txt", "C:\\Selvenix\\PelviVan",FormatoImpresion);
            try
            {
                StreamReader Archivo = new StreamReader(RutaArchivo, System.Text.Encoding.Default);

                while (!Archivo.EndOfStream)
                {
                    Comando = Archivo.ReadLine();
                    if (Comando.Contains("***") && Comando.Contains("CONFIGURA"))
                    {
                        string[] Config = Comando.Split(';');
                        ModoImpresion = Config[1];   //ModoGrafico o ModoTexto
                        if (ModoImpresion.Contains("Grafico"))
                        {
                            clsImprimirModoGrafico ImpresionGrafico = new clsImprimirModoGrafico();
                            ImpresionGrafico.ImprimirModoGrafico(out Error,Datos,Copias,FormatoImpresion,Impresora);
                            return;
                        }
                    }
                }
                // Copies are made by replaying the file: Copias 3 runs preparaImpresion three
                // times, while 1, 0 or a negative count prints once. Copias must parse as a 16-bit
                // integer.
                int numCopias = Convert.ToInt16(Copias);
                if (numCopias > 1)
                {
                    for (int i = 0; i < numCopias; i++)
                    {
                        preparaImpresion();
                    }

                }
                else
                    preparaImpresion();
               
            }
            catch (Exception ex)
            {
                Error = FormatoImpresion + " - Error al imprimir. " + ex.Message;
            }
        }

        /// <summary>
        /// Uses the same balance test as the graphic printer: true only when the last row's Saldo
        /// in the first table whose name contains dtsDocumento exceeds 1.0E-06, and false on any
        /// lookup or parse failure.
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
        /// Each call reopens the file and streams one full copy. Branch order matches the graphic
        /// printer: FIN, CONFIGURA, IMG, '&lt;&lt;', '&gt;&gt;', '&lt;-' and '-&gt;' are tested
        /// before any content.
        /// </summary>
        private void preparaImpresion()
        {
            string Comando = "";
            string Tabla = "";
            string Cadena = "";
            int asignaRenglones = -1;
            string ZonaImpresion="";
            bool ChecaSaldo = false;
            bool IndLeyenda=false;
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
                    // The mode was already handled in ImprimirModoTexto; the CONFIGURA line is
                    // only skipped here.
                    ModoImpresion = "ModoTexto";
                }

                //Verifica si es la linea de imagen, a procesar
                else if (Comando.Contains("IMG"))
                    ProcesaImagen(Comando);

                //Verifica si el comando es para iniciar procesamiento de una tabla
                else if (Comando.Contains("<<"))
                {
                    // '<<Table|N' reserves N output lines for the table block: each captured
                    // template line decrements N, and once the rows are printed the remainder is
                    // sent as blank lines. E.g. '<<Detalle|5' with two template lines prints three
                    // blank lines after the rows.
                    if (Comando.Contains("|"))
                    {
                        string[] ConfAux = Comando.Split('|');
                        Tabla = ConfAux[0].Replace("<<", "");
                        asignaRenglones = Convert.ToInt32(ConfAux[1]);
                    }
                    else
                        Tabla = Comando.Replace("<<", "");
                }

                //Verifica si el comando es para finiquitar procesamiento de una tabla
                else if (Comando.Contains(">>"))
                {
                    // Captured lines are joined without separators, so a ';' inside them is what
                    // splits the template into separate printed lines per row.
                    ProcesaTabla(Tabla, Cadena, _Datos);
                    Tabla = "";
                    Cadena = "";
                    if (asignaRenglones > 0)
                    {
                        for (int i = 0; i < asignaRenglones; i++)
                            ProcesaComando("", _Datos, null);
                    }
                    asignaRenglones = -1;
                }

                else if (Comando.Contains("<-"))
                {
                    // Every zone is gated on the balance, whatever its name: its lines print only
                    // when ChecarSaldo is true and the name after '<-' is not empty, and otherwise
                    // IndLeyenda suppresses them. When the check fails, table lines are still
                    // captured inside the zone.
                    ZonaImpresion = Comando.Replace("<-", "");
                    ChecaSaldo = ChecarSaldo(_Datos);
                    IndLeyenda = true;
                }

                else if (Comando.Contains("->"))
                {
                    ZonaImpresion = "";
                    IndLeyenda = false;
                    ChecaSaldo = false;
                }

                else if (ChecaSaldo && ZonaImpresion != "")
                    ProcesaComando(Comando, _Datos, null);

                //Verifica si se procesa un renglon de informacion de tabla
                else if (Tabla != "")
                {
                    // -1 marks a block without a reserved count and is left as it is.
                    if(asignaRenglones != -1)
                        asignaRenglones--;
                    Cadena = Cadena + Comando;
                }

                else if (!IndLeyenda)
                ProcesaComando(Comando, _Datos,null);
            }
        }

        /// <summary>
        /// ProcesaCampo sets this after evaluating an expression and clears it at its end. It is
        /// set only after OperacionesCampos returns, because the nested ProcesaCampo calls for each
        /// operand clear it on their way out.
        /// </summary>
        private bool EsOperacion = false;
        /// <summary>
        /// Builds the complete output string for one template line and sends it through
        /// ImprimeTexto, so every call, control commands included, ends with the fixed line-end
        /// string. Literal characters are copied as they are and each '[...]' is replaced by its
        /// padded value, so a field keeps the exact width it has in the file.
        /// </summary>
        private void ProcesaComando(string Comando, DataSet Datos, DataRow FilaSeleccionada = null)
        {
            string CampoActual = "";
            string caracter = "";
            string CampoLlave = "";
            bool EnLlave = false;
            //Procesa Renglon en blanco (Enter)
            if (Comando == "")
                CampoActual = "\u001Bd\u0001";
            
            //Verifica si es un comando de corte de papel
            else if (Comando.Contains("***") && Comando.Contains("CORTE"))
                CampoActual = "\x1Bm";
            
            //Verifica si es un comando de Abrir Cajon de efectivo
            else if (Comando.Contains("***") && Comando.Contains("ABRIR"))
                CampoActual = "\x1Bp\x00\x0f\x96";
            
            else if (Comando.Contains("["))
            {
                
                //Procesa el renglon para identificar si hay texto o campos (Se procesa renglon por caracter)
                for (int CarActual = 0; CarActual < Comando.Length;CarActual++)
                {
                    // Characters after an unclosed '[' at the end of the line are dropped, since
                    // only ']' flushes CampoLlave.
                    caracter = Comando.Substring(CarActual, 1);

                    // Verifica si detecta inicio de codigo de apertura de campo/formato
                    if (caracter == "[")
                        EnLlave = true;
                    //Concatena el caracter actual a la cadena de campo en curso
                    if (EnLlave)
                        CampoLlave = string.Concat(CampoLlave, caracter);
                    else
                        CampoActual = string.Concat(CampoActual, caracter);

                    //Verifica si detecta fin de codigo de apertura de campo/formato
                    if (caracter == "]")
                    {
                        // The padded value replaces the bracket text; e.g. 'Total [Doc.Total   ]'
                        // yields 'Total ' followed by the total left-aligned in 14 columns.
                        CampoActual = CampoActual + ProcesaCampo(CampoLlave,Datos,FilaSeleccionada);
                        CampoLlave = "";
                        EnLlave = false;

                    }
                }
            }
            else
                 CampoActual=Comando;
            
            ImprimeTexto(CampoActual);
        }

        
        
        /// <summary>
        /// Resolves one field with the same rules as the graphic printer and returns it padded or
        /// cut to the original bracket width, without printing. Those rules are: alignment from
        /// spaces inside the brackets, alias lines, Table.Column lookup with the dts prefix, and an
        /// optional numeric format. Brackets are always removed here, and any '+', '-', '*' or '/'
        /// turns the field into an arithmetic expression.
        /// </summary>
        private string ProcesaCampo(string Campo,DataSet Datos,DataRow FilaSeleccionada=null)
        {
            int LargaCampo = Campo.Length;
            string ValorCampo = "";
            string FormatoValor = "";
            string Justifica = "I";  // Justifica: I->Izquierda, D->Derecha, C->Centrado
            if (Campo.Contains("[ ") && Campo.Contains(" ]"))
                Justifica = "C";
            else if (Campo.Contains("[ "))
                Justifica = "D";
            Campo = Campo.Replace("[", "");
            Campo = Campo.Replace("]", "");
            Campo = Campo.Trim();

            //Verifica si existen comandos avanzados utilizar matematicas en los campos
            if (Campo.Contains("+") || Campo.Contains("-") || Campo.Contains("*") || Campo.Contains("/"))
            {
                Campo = OperacionesCampos(Campo, Datos);
                EsOperacion = true;
            }

            
            

            
            //Verifica si no es un dato para imprimir
            if (!EsOperacion)
            {
                // For alias lines '&&;alias;replacement;format', the first alias the name contains
                // is replaced. FormatoValor is kept even when formatting the replacement itself
                // throws, so the format still applies to the value looked up below.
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
                // A lookup that throws or finds no table leaves ValorCampo as the field text,
                // which is how literal text inside brackets prints; e.g. '[Gracias]' prints
                // 'Gracias' padded to 9 columns.
                string[] DatosCampo = Campo.Split('.');
                ValorCampo = Campo;
                try
                {
                    //Acomoda Tablas imprimibles
                    if (!DatosCampo[0].Contains("Corte"))
                        DatosCampo[0] = "dts" + DatosCampo[0];

                    // Inside a table block the current row supplies the column, and the table part
                    // of the name is not checked.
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
                    if (FormatoValor != "")
                        ValorCampo = string.Format(FormatoValor, Convert.ToDouble(ValorCampo));
                }
                catch
                {
                }

                //Reemplaza el texto del campo por el valor actual
                try
                { Campo = Campo.Replace(Campo, ValorCampo); }
                catch { }
            }

            //Obtiene la diferencia de la longitud del campo vs la longitud indicada en el campo
            int DifLongitud = Campo.Length - LargaCampo;
            if (DifLongitud < 0)
                DifLongitud = 0;

            
            // Padding follows the graphic printer. Left keeps the first LargaCampo characters, and
            // right keeps the last ones (width 6 and '1234567' give '234567'). Center puts the
            // smaller half of the spare space on the left, so a spare of 5 gives 2 spaces before
            // and 3 after.
            if (Justifica == "I")
            {
                Campo = Campo.PadRight(LargaCampo).Substring(0, LargaCampo);
            }
            else if (Justifica == "D")
            {
                Campo = Campo.PadLeft(LargaCampo).Substring(DifLongitud, LargaCampo); 
            }
            else
            {
                int LargaCentro = LargaCampo - Campo.Length;
                int LargaCentroTotal = (LargaCentro/ 2) +Campo.Length;
                Campo = Campo.PadLeft(LargaCentroTotal).PadRight(LargaCampo).Substring(0, LargaCampo);
            }
            EsOperacion = false;
            return Campo;
        }

        /// <summary>
        /// Evaluates an expression with a single operator kind, tested in the order +, -, *, /,
        /// resolving each part through ProcesaCampo, so a part can be a field, an alias, a number
        /// or a nested expression with another operator. Each part's value is first padded or cut
        /// to the part length plus two. Unconvertible parts are skipped, and a failing first part
        /// of -, * or / leaves the running value at 0. The result is formatted F2, e.g.
        /// '2*Doc.Cantidad' with 3 gives '6.00'.
        /// </summary>
        private string OperacionesCampos(string campo,DataSet Datos)
        {
            string OperaCampo = "";
            double ValorTotal=0;
            if (campo.Contains("+"))
            {
                
                string[] DesgloseOpe = campo.Split('+');
                for (int i = 0; i < DesgloseOpe.Length; i++)
                {
                    try
                    {
                        DesgloseOpe[i] = "[" + DesgloseOpe[i] + "]";
                        OperaCampo = ProcesaCampo(DesgloseOpe[i], Datos,null);
                        ValorTotal = ValorTotal + Convert.ToDouble(OperaCampo);
                    }
                    catch
                    {
                    }
                }
            }

            else if (campo.Contains("-"))
            {
                string[] DesgloseOpe = campo.Split('-');
                for (int i = 0; i < DesgloseOpe.Length; i++)
                {
                    try
                    {
                        DesgloseOpe[i] = "[" + DesgloseOpe[i] + "]";
                        OperaCampo = ProcesaCampo(DesgloseOpe[i], Datos,null);
                        if (i == 0)
                            ValorTotal = Convert.ToDouble(OperaCampo);
                        else
                            ValorTotal = ValorTotal - Convert.ToDouble(OperaCampo);
                    }
                    catch
                    {
                    }
                }
            }
            else if (campo.Contains("*"))
            {
                string[] DesgloseOpe = campo.Split('*');
                for (int i = 0; i < DesgloseOpe.Length; i++)
                {
                    try
                    {
                        DesgloseOpe[i] = "[" + DesgloseOpe[i] + "]";
                        OperaCampo = ProcesaCampo(DesgloseOpe[i], Datos,null);
                        if (i == 0)
                            ValorTotal = Convert.ToDouble(OperaCampo);
                        else
                            ValorTotal = ValorTotal * Convert.ToDouble(OperaCampo);
                    }
                    catch
                    {
                    }
                }
            }
            else if (campo.Contains("/"))
            {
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
                    { }
                }
            }

            OperaCampo = String.Format("{0:F2}", ValorTotal);
            return OperaCampo;
        }

        /// <summary>
        /// Reads the same '&amp;&amp;' alias lines as the graphic printer but uses only their top
        /// and left parts; IMG0 swaps in App.SessionCodigo followed by logotipo.jpg under the base
        /// folder. A command that still contains '.' sends nothing.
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
                    while(!ArchivoAuxi.EndOfStream)
                    {
                        string[] AuxXML = ArchivoAuxi.ReadLine().Split(';');
                        if (AuxXML[0] == "&&")
                        {
                            if (RutaAuxiliarImg.Contains(AuxXML[1]))
                            {
                                RutaAuxiliarImg = RutaAuxiliarImg.Replace(AuxXML[1], AuxXML[2]);
                                string RutaIMG = string.Format("{0}\\{1}", "C:\\Selvenix\\PelviVan", RutaAuxiliarImg);
                                if (Comando.Contains("IMG0"))
                                    RutaIMG = string.Format("{0}\\{1}", "C:\\Selvenix\\PelviVan", App.SessionCodigo + "logotipo.jpg");
                                ImprimeImagen(AuxXML[3].Trim(), AuxXML[4].Trim(), RutaIMG);
                                break;
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Each line takes two sends: the text, then the same fixed control string that
        /// ProcesaComando uses for blank lines.
        /// </summary>
        private void ImprimeTexto(string Comando)
        {
            clsImpresora.SendStringToPrinter(_Impresora, Comando);
            clsImpresora.SendStringToPrinter(_Impresora, "\u001Bd\u0001");
        }


        /// <summary>
        /// Runs each ';'-separated template segment once per row of the table named exactly
        /// NombreTabla, passing that row down for column lookups; an empty segment prints a blank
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
            foreach (DataRow row in Tabla.Rows)
            {
                //Recorre los renglones del mismo comando de tablas
                for (int i = 0; i < Renglones.Length; i++)
                    ProcesaComando(Renglones[i], Datos, row);
            }
        }

        /// <summary>
        /// top and left are divided by 0.0125 (e.g. '0.5' gives 40) and passed to
        /// SendImageToPrinter as Y, then X. A parse failure, a value outside the 16-bit range or
        /// any exception from the send prints a blank line instead.
        /// </summary>
        private void ImprimeImagen(string top, string left, string RutaArchivo)
        {
            try
            {
                double MedidaPunto = 0.0125;
                int PosYAuxiliar = Convert.ToInt16((Convert.ToDouble(top)) / MedidaPunto);
                int PosXAuxiliar = Convert.ToInt16((Convert.ToDouble(left)) / MedidaPunto);
                
                clsImpresora.SendImageToPrinter(_Impresora, PosYAuxiliar, PosXAuxiliar, RutaArchivo);


            }
            catch
            {
                ImprimeTexto("\u001Bd\u0001");
            }
        }
    }

}
