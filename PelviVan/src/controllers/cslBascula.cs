/*
 * Reads the current weight from a scale on the serial port named in App.SessionBasculaPort, at
 * 9600 baud. It sends a "P" request, waits, and reads the reply up to three times. It then strips
 * units and signs and returns the first '='-separated piece that parses as a number. The peso
 * field keeps its value between calls, so an open failure returns the previous reading, or null
 * before the first one.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Windows;

namespace PelviVan.controllers
{
    /// <summary>
    /// Clase para manejar las basculas conectadas via puerto.
    /// </summary>
    class cslBascula
    {
        private string peso;

        /// <summary>
        /// Metodo para obtener el peso de la bascula.
        /// </summary>
        public string obtenerPeso()
        {
            
            SerialPort _serialPort = new SerialPort();

            try
            {
                _serialPort.PortName = App.SessionBasculaPort;
                _serialPort.BaudRate = 9600;

                _serialPort.Open();
            }
            catch
            {
                MessageBox.Show("No se pudo abrir el puerto");
                return peso;
            }

            if (_serialPort.IsOpen)
            {
                try
                {

                    _serialPort.WriteLine("P\r");
                    System.Threading.Thread.Sleep(400);
                    peso = _serialPort.ReadExisting();

                    //A veces es necesario volver leer.
                    if ((!peso.Contains("=") && !peso.Contains("k")) || peso.Contains("?"))
                    {
                        System.Threading.Thread.Sleep(400);
                        peso = _serialPort.ReadExisting();
                    }

                    //Por si acaso leer 3 veces el puerto.
                    if ((!peso.Contains("=") && !peso.Contains("k")) || peso.Contains("?"))
                    {
                        System.Threading.Thread.Sleep(400);
                        peso = _serialPort.ReadExisting();
                    }

                    _serialPort.Close();

                    // Carriage returns are only removed here when a "+" is present, but the Trim
                    // before parsing below also drops them.
                    peso = peso.Replace("kg", "");

                    //REVISAR BASCULA CON SIGNO POSITIVO.
                    if (peso.Contains("+"))
                    {
                        peso = peso.Replace("+", "");
                        peso = peso.Replace("\r", "");
                    }

                    // Example: "= 1.250kg" becomes "= 1.250" and splits into "" and " 1.250"; the
                    // second piece parses with the current culture and is returned untrimmed as "
                    // 1.250". If no piece parses, the cleaned raw reply is returned as is.
                    string[] arreglo = peso.Split('=');

                    for (int i = 0; i < arreglo.Length; i++)
                    {
                        //Comprobar si es un numero valido y tomarlo como peso.
                        double resultadoParseo;

                        if (double.TryParse(arreglo[i].Trim(), out resultadoParseo))
                        {
                            peso = arreglo[i];
                            break;
                        }

                    }
                    
                }
                catch
                {
                    MessageBox.Show("No se pudo leer la pesada");
                }

            }else 
            {
                MessageBox.Show("Revice que la bascula este bien conectada y encendida.");
            }

            return peso;
        }
    }
}
