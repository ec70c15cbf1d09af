/*
 * Wraps the application's SQL Server access with a set of helpers: queries, updates, binary
 * inserts and configuration lookups against a LocalDB database file, plus number formatting,
 * dates, encryption, amounts in words and mail server selection. Each instance copies the session
 * values from App when it is constructed. Nearly every data method first swaps the literal [Tabla]
 * in the SQL for the company code, so one query text can target per-company tables such as
 * [Tabla]configuraciones. The Aplicacion value then picks either an MVC path, which retries a
 * failed query with another table prefix, or a simpler WPF path. The configuration and date
 * helpers are built on RegistroConsultado and DatoTablas, while the methods at the end reach other
 * databases through named connection strings from the application configuration.
 */
using PelviVan;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace DrasaLor.clsSelvenix
{

    /// <summary>
    /// Instances hold no open connection; most data calls build their own SqlConnection from
    /// ConexionBD.
    /// </summary>
    class clsAccesoDatos
    {
        // ---------------------------
        // Datos de la sesión
        // - Usuario conectado
        // - Nombre de la Empresa conectada
        public String Codigo;
        /// <summary>
        /// Second prefix, tried by RegistroConsultado's MVC path when the error message contains
        /// Codigo.
        /// </summary>
        public String Sucursal;
        public String Usuario;
        /// <summary>
        /// Name of the .mdf file, without extension, that VerificarDB creates and ConexionBD
        /// attaches.
        /// </summary>
        public String NombreBD;
        /// <summary>
        /// Expected to be MVC or WPF. With any other value, RegistroConsultado, RegistroModificado,
        /// InsertarArchivo and DatoTablas never touch the database and return an empty table, the
        /// untouched Tabla argument, false or an empty string.
        /// </summary>
        public String Aplicacion;
        public String DireccionBD;

        /// <summary>
        /// Takes a snapshot of the session at construction time. Later changes to the App session
        /// values do not reach an existing instance, so create a new one after switching user or
        /// company.
        /// </summary>
        public clsAccesoDatos()
        {
            Codigo = App.SessionCodigo;
            Sucursal = App.SessionSucursal;
            Usuario = App.SessionCurrentUser;
            NombreBD = App.SessionNombreBD;
            Aplicacion = App.SessionAplicacion;
            DireccionBD = App.SessionDireccionBD;
        }

        //Metodo que verifica la Base de Datos se encuentre en el servidor
        public void VerificarDB(String NombreBD)
        {
            // The database is created only when its file is missing from the fixed folder; once
            // the file exists, repeated calls do nothing.
            String strArchivo = @"C:\Selvenix\Selvenix GARROBEX\" + NombreBD + ".mdf";
            if (!File.Exists(strArchivo))
            {
                SqlConnection conn;
                // Connects to the LocalDB instance without naming a database, because the target
                // database does not exist yet.
                conn = new SqlConnection(@"server=(localdb)\selvenix");

                using (conn)
                {
                    // Open is required here because ExecuteNonQuery, unlike SqlDataAdapter.Fill,
                    // does not open the connection itself.
                    conn.Open();
                    //Arma la instrucción que vas a ejecutar
                    String NombreSeguro = (NombreBD ?? "").Replace("]", "]]");
                    String sqlCommand = String.Format(@"CREATE DATABASE [" + NombreSeguro + @"] ON PRIMARY (NAME=[" + NombreSeguro + @"], FILENAME = 'C:\Selvenix\Selvenix GARROBEX\" + (NombreBD ?? "").Replace("'", "''") + @".mdf')");
                    //Ejecuta 
                    SqlCommand cmd = new SqlCommand(sqlCommand, conn);
                    // The primary data file is placed at the same path that ConexionBD attaches
                    // later, so the two paths must stay in step.
                    cmd.ExecuteNonQuery();
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        //Metodo que puede retornar una tabla
        public DataTable RegistroConsultado(out string Error, string InstruccionSQL, string CodigoEmpresa = "", params SqlParameter[] Parametros)
        {
            // Returns the filled table on success, or null on a database error with the message in
            // Error, so callers must check for null before using Rows. An Aplicacion other than
            // MVC or WPF yields an empty, non-null table and leaves Error empty.
            DataTable tabla = new DataTable();
            Error = "";

            //Establecer la tabla donde buscara
            if (InstruccionSQL.Contains("[Tabla]"))
            {
                try
                {
                    // Every occurrence of the token is replaced, so a statement that joins several
                    // per-company tables gets the same prefix on each one.
                    InstruccionSQL = InstruccionSQL.Replace("[Tabla]", Codigo);
                }
                catch
                {
                    // If the replacement throws, the session is loaded for the current user and
                    // the replacement runs once more, this time without a guard.
                    LlenarSession(Usuario);
                    InstruccionSQL = InstruccionSQL.Replace("[Tabla]", Codigo);
                }
            }

            if (Aplicacion == "MVC")
            {
                String Cadena = ConexionBD();
                SqlConnection con = new SqlConnection(Cadena);
                SqlCommand cmd = new SqlCommand(InstruccionSQL, con);
                // The caller's SqlParameter objects are attached directly rather than copied. That
                // is why the fallback below must clear them from this command first.
                cmd.Parameters.AddRange(Parametros);
                cmd.CommandType = CommandType.Text;
                
                try
                {
                    SqlDataAdapter ada = new SqlDataAdapter(cmd);
                    // SqlDataAdapter.Fill opens the closed connection itself and closes it again
                    // afterwards, so no explicit Open is needed.
                    ada.Fill(tabla);
                    return tabla;
                }
                catch (Exception e)
                {
                    //De no existir la tabla con el Codigo, buscara con la Sucursal
                    if (e.Message.Contains(Codigo))
                    {
                        try
                        {
                            // A failure whose message contains Codigo, such as an unknown object
                            // E01clientes, is retried with the branch prefix. Every occurrence of
                            // Codigo in the SQL text becomes Sucursal, not only table names, so
                            // Sucursal S01 gives S01clientes.
                            InstruccionSQL = InstruccionSQL.Replace(Codigo, Sucursal);
                            SqlCommand cmd2 = new SqlCommand(InstruccionSQL, con);
                            // A SqlParameter can belong to only one command's collection at a
                            // time. The parameters are removed from the first command so the
                            // second can take them; without this, AddRange throws.
                            cmd.Parameters.Clear();
                            cmd2.Parameters.AddRange(Parametros);
                            cmd2.CommandType = CommandType.Text;
                            SqlDataAdapter ada = new SqlDataAdapter(cmd2);
                            ada.Fill(tabla);
                            return tabla;
                        }
                        catch (Exception ex)
                        {
                            // Only the retry's error message is reported; the first error is
                            // dropped.
                            Error = ex.Message;
                            return null;
                        }
                    }
                    else
                    {
                        Error = e.Message;
                        return null;
                    }

                }
                finally
                {
                    // Runs after every return in the try and catch blocks, so the connection and
                    // first command are released on both success and failure.
                    con.Close();
                    con.Dispose();
                    cmd.Dispose();
                }
            }
            else if (Aplicacion == "WPF")
            {
                // The WPF path has no prefix fallback: any error comes back through Error with a
                // null table.
                String Cadena = ConexionBD();
                SqlConnection con = new SqlConnection(Cadena);
                SqlCommand cmd = new SqlCommand(InstruccionSQL, con);
                cmd.Parameters.AddRange(Parametros);
                try
                {
                    SqlDataAdapter ada = new SqlDataAdapter(cmd);
                    ada.Fill(tabla);
                    return tabla;
                }
                catch (Exception e)
                {                    
                    Error = e.Message;
                    return null;
                }
            }

            return tabla;

        }

        //Metodo que retorno algún valor en la instrucción realizada
        //que no este incluido en nombre de la tabla

        //Recibe el ID del insert hecho
        public string RegistroModificado(string InstruccionSQL, string Tabla = "", string CodigoEmpresa = "", params SqlParameter[] Parametros)
        {
            // Runs a statement that returns no rows and, when Tabla names a table, returns the
            // identity of the row just inserted as text; with Tabla empty the result is an empty
            // string. The MVC path raises errors as exceptions while the WPF path returns null, so
            // callers must handle both styles.
            string Mensaje = "";
            DataTable tabla = new DataTable();

            //Establecer la tabla donde buscara
            if (InstruccionSQL.Contains("[Tabla]"))
            {
                try
                {
                    InstruccionSQL = InstruccionSQL.Replace("[Tabla]", Codigo);
                }
                catch
                {
                    LlenarSession(Usuario);
                    InstruccionSQL = InstruccionSQL.Replace("[Tabla]", Codigo);
                }
            }

            if (Aplicacion == "MVC")
            {
                String Cadena = ConexionBD();
                SqlConnection con = new SqlConnection(Cadena);
                SqlCommand cmd = new SqlCommand(InstruccionSQL, con);
                cmd.Parameters.AddRange(Parametros);
                cmd.CommandType = CommandType.Text;
                // Gives the statement up to 120 seconds instead of the default 30 before it times
                // out.
                cmd.CommandTimeout = 120;
                try
                {
                    con.Open();
                    cmd.ExecuteNonQuery();

                    //Retornar el Id del INSERT
                    if (Tabla == "usuarios" || Tabla == "Usuarios") Tabla = DatoTablas("SELECT IDENT_CURRENT('" + Tabla + "')", Codigo);
                    else if (Tabla != "") Tabla = DatoTablas("SELECT IDENT_CURRENT('" + Codigo + Tabla + "')", Codigo);

                    // Tabla now holds the identity text. The usuarios table is read without a
                    // prefix and any other name gets Codigo in front, so Tabla clientes with
                    // Codigo E01 queries IDENT_CURRENT('E01clientes'). IDENT_CURRENT reports the
                    // table's last identity from any session, not only this one.
                    return Tabla;
                }
                catch (Exception e)
                {
                    // Callers receive a new Exception carrying only the original message, without
                    // its type or inner exception.
                    throw new Exception(e.Message);
                }
                finally
                {
                    con.Close();
                    con.Dispose();
                    cmd.Dispose();
                }
            }
            else if (Aplicacion == "WPF")
            {
                String Cadena = ConexionBD();
                SqlConnection con = new SqlConnection(Cadena);
                SqlCommand cmd = new SqlCommand(InstruccionSQL, con);
                cmd.Parameters.AddRange(Parametros);
                try
                {
                    con.Open();
                    cmd.ExecuteNonQuery();

                    //Retornar el Id del INSERT
                    if (Tabla == "usuarios" || Tabla == "Usuarios") Tabla = DatoTablas("SELECT MAX(Id) FROM " + Tabla, Codigo);
                    else if (Tabla != "") Tabla = DatoTablas("SELECT MAX(Id) FROM " + Codigo + Tabla + " ", Codigo);

                    // The WPF path reads MAX(Id) instead of IDENT_CURRENT. The table therefore
                    // needs an Id column, and the result is the largest Id present after the
                    // statement ran.
                    return Tabla;
                }
                catch (Exception e)
                {
                    Mensaje = e.Message;
                    // Errors in the WPF path are reported only as a null return; the message is
                    // kept in a local and goes nowhere.
                    return null;
                }
                finally
                {
                    con.Close();
                    con.Dispose();
                    cmd.Dispose();
                }

            }
            return Tabla;
        }

        /// <summary>
        /// Executes a statement that stores a byte array, so the SQL text must refer to the
        /// parameter named Datos that carries the whole array. Returns true on success and false
        /// for an unknown Aplicacion; in both paths a failure throws with the database message.
        /// </summary>
        public Boolean InsertarArchivo(string InstruccionSQL, byte[] Datos, string CodigoEmpresa = "")
        {
            string Mensaje = "";
            DataTable tabla = new DataTable();

            //Establecer la tabla donde buscara
            if (InstruccionSQL.Contains("[Tabla]"))
            {
                try
                {
                    InstruccionSQL = InstruccionSQL.Replace("[Tabla]", Codigo);
                }
                catch
                {
                    LlenarSession(Usuario);
                    InstruccionSQL = InstruccionSQL.Replace("[Tabla]", Codigo);
                }
            }

            if (Aplicacion == "MVC")
            {
                String Cadena = ConexionBD();
                SqlConnection con = new SqlConnection(Cadena);
                SqlCommand cmd = new SqlCommand(InstruccionSQL, con);
                cmd.CommandType = CommandType.Text;

                try
                {
                    con.Open();
                    // AddWithValue infers the SQL type from the byte array, so the value is sent
                    // as varbinary.
                    cmd.Parameters.AddWithValue("Datos", Datos);
                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    con.Close();
                    con.Dispose();
                    cmd.Dispose();
                }
            }
            else if (Aplicacion == "WPF")
            {
                String Cadena = ConexionBD();
                SqlConnection con = new SqlConnection(Cadena);
                SqlCommand cmd = new SqlCommand(InstruccionSQL, con);
                cmd.CommandType = CommandType.Text;

                try
                {
                    cmd.Parameters.AddWithValue("Datos", Datos);

                    // The WPF path pushes the statement through SqlDataAdapter.Fill, which opens
                    // the connection itself and runs the command even though no rows come back.
                    SqlDataAdapter ada = new SqlDataAdapter(cmd);
                    ada.Fill(tabla);
                    return true;
                }
                catch (Exception e)
                {
                    Mensaje = e.Message;
                    throw new Exception(Mensaje);
                }
            }
            else return false;

        }

        //Metodo que retorna el valor de una configuración o valor default si este no selecciona nada
        public string DatoConfiguracion(string Campo, string ValorPredeterminado = "", string Condicion = "", string CodigoEmpresa = "")
        {
            // Looks up the Valor of a configuration row by its Dato key in the company's
            // configuraciones table. A missing row returns ValorPredeterminado, but a query error
            // returns an empty string: RegistroConsultado gives null and the Rows access throws
            // into the catch.
            DataTable tabla;
            string result = "";
            // Single quotes in Campo are doubled so the key stays inside the string literal, so
            // a'b is sent as 'a''b'.
            string InstruccionSQL = @"SELECT Valor FROM [Tabla]configuraciones WHERE Dato='" + (Campo ?? "").Replace("'", "''") + "'";
            if (Condicion != "")
            {
                // Condicion is appended verbatim after AND, so it must be a complete SQL predicate
                // such as Usuario='x'.
                InstruccionSQL = InstruccionSQL + " AND " + Condicion;
            }

            try
            {
                string Error;
                tabla = RegistroConsultado(out Error, InstruccionSQL);

                //Si encuentra el dato, regresara el valor, si no entonces responde el valor predeterminado
                if (tabla.Rows.Count == 0) return ValorPredeterminado;
                // When several rows match, only the first one returned is used.
                result = tabla.Rows[0]["Valor"].ToString();
                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }
        //
        public string DatoConfiguracionVerificar(string Campo, string CodigoEmpresa, string ValorPredeterminado = "")
        {
            // Performs the same lookup against the configuraciones table of an explicit company
            // code instead of the session one. The query runs twice: first through
            // RegistroConsultado to see whether any row exists, then through DatoTablas to fetch
            // the first cell.
            DataTable tabla;
            string result = "";

            // CodigoEmpresa is joined straight onto the table name, so code E02 reads
            // E02configuraciones; the [Tabla] token is not used here.
            string InstruccionSQL = @"SELECT Valor FROM " + CodigoEmpresa + @"configuraciones WHERE Dato='" + (Campo ?? "").Replace("'", "''") + "'";
            try
            {
                string Error;
                tabla = RegistroConsultado(out Error, InstruccionSQL);
                if (tabla.Rows.Count == 0) return ValorPredeterminado;
                result = DatoTablas(InstruccionSQL, Codigo);
                return result;
            }
            catch
            {
                // Any failure, including a null table from a query error, gives an empty string
                // rather than the default.
                return "";
            }
        }
        //Metodo que regresa DatosTablas
        public string DatoTablas(string InstruccionSQL, string CodigoEmpresa = "", params SqlParameter[] Parametros)
        {
            // Returns the first column of the first row as text, for single-value reads such as
            // IDENT_CURRENT or MAX. An empty result makes Rows[0] throw, and the catch turns that
            // into an empty string unless the message happens to contain Codigo.
            string Mensaje = "";
            DataTable tabla = new DataTable();

            //Establecer la tabla donde buscara
            if (InstruccionSQL.Contains("[Tabla]"))
            {
                try
                {
                    InstruccionSQL = InstruccionSQL.Replace("[Tabla]", Codigo);
                }
                catch
                {
                    LlenarSession(Usuario);
                    InstruccionSQL = InstruccionSQL.Replace("[Tabla]", Codigo);
                }
            }

            if (Aplicacion == "MVC")
            {
                String Cadena = ConexionBD();
                SqlConnection con = new SqlConnection(Cadena);
                SqlCommand cmd = new SqlCommand(InstruccionSQL, con);
                cmd.Parameters.AddRange(Parametros);
                cmd.CommandType = CommandType.Text;

                try
                {
                    SqlDataAdapter ada = new SqlDataAdapter(cmd);
                    ada.Fill(tabla);
                    return tabla.Rows[0][0].ToString();
                }
                catch (Exception e)
                {
                    if (e.Message.Contains(Codigo))
                    {
                        try
                        {
                            // Unlike RegistroConsultado, this fallback removes Codigo from the SQL
                            // text altogether, so E01clientes is retried as the unprefixed table
                            // clientes.
                            InstruccionSQL = InstruccionSQL.Replace(Codigo, "");
                            SqlCommand cmd2 = new SqlCommand(InstruccionSQL, con);
                            cmd.Parameters.Clear();
                            cmd2.Parameters.AddRange(Parametros);
                            cmd2.CommandType = CommandType.Text;
                            SqlDataAdapter ada2 = new SqlDataAdapter(cmd2);
                            ada2.Fill(tabla);
                            return tabla.Rows[0][0].ToString();
                        }
                        catch
                        {
                            // If the unprefixed retry also fails, the first error's message is
                            // raised, not the retry's.
                            throw new Exception(e.Message);
                        }
                    }
                    return "";
                }
                finally
                {
                    con.Close();
                    con.Dispose();
                    cmd.Dispose();
                }
            }
            else if (Aplicacion == "WPF")
            {
                String Cadena = ConexionBD();
                SqlConnection con = new SqlConnection(Cadena);
                SqlCommand cmd = new SqlCommand(InstruccionSQL, con);
                cmd.Parameters.AddRange(Parametros);
                try
                {
                    SqlDataAdapter ada = new SqlDataAdapter(cmd);
                    ada.Fill(tabla);
                    return tabla.Rows[0][0].ToString();
                }
                catch (Exception e)
                {
                    Mensaje = e.Message;
                    // The WPF path reports every error as an empty string, an empty result
                    // included.
                    return "";
                }
            }
            else return "";
        }

        //Metodo que regresa un valor en texto con el formato solicitado
        public string Formato(Double Numero, string Tipo)
        {
            string Cantidad = "";

            // Formats with the current culture's decimal separator. Moneda gives two decimals
            // (12.3 becomes 12.30), Cantidad none (12.3 becomes 12) and Porcentaje one (12.34
            // becomes 12.3); any other Tipo falls back to two decimals.
            if (Tipo == "Moneda")
            {
                Cantidad = String.Format("{0:0.00}", Numero);
            }
            else if (Tipo == "Cantidad")
            {
                Cantidad = String.Format("{0:0}", Numero);
            }
            else if (Tipo == "Porcentaje")
            {
                Cantidad = String.Format("{0:0.0}", Numero);
            }
            else
            {
                Cantidad = String.Format("{0:0.00}", Numero);
            }

            return Cantidad;
        }

        //Metodo que regresa si es o no valido un correo electronico
        public Boolean CorreoValido(string Direccion)
        {
            return Regex.IsMatch(Direccion, @"^(?("")("".+?""@)|(([0-9a-zA-Z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-zA-Z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,6}))$");
        }

        //Encriptar un valor string
        public string Encriptar(string Dato)
        {
            // Encrypts the UTF-8 bytes of Dato with TripleDES and returns them as Base64;
            // DesEncriptar reverses this only when both use the same key text. Any failure, a null
            // Dato included, returns an empty string.
            try
            {
                //Llave que desencriptara es la misma con la que se encripto
                string key = "<CLAVE_CIFRADO>";

                //Arreglo de byte de la info que se quiere
                byte[] keyArray;
                byte[] InfoEncriptar = System.Text.Encoding.UTF8.GetBytes(Dato);

                //Encriptar
                MD5CryptoServiceProvider Mds = new MD5CryptoServiceProvider();
                // The 16-byte MD5 hash of the key text becomes the TripleDES key, so the key text
                // itself can have any length.
                keyArray = Mds.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                Mds.Clear();

                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

                tdes.Key = keyArray;
                // ECB mode uses no IV, so the same input always yields the same output. PKCS7
                // rounds the length up to the next multiple of 8 bytes and adds a full block when
                // it already is one, so 5 bytes give 8 and 8 bytes give 16.
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                //inicializamos el objeto que realiza la encriptacion pasandole la llave
                ICryptoTransform cTransform = tdes.CreateEncryptor();

                //Encriptamos los datos
                byte[] resultado = cTransform.TransformFinalBlock(InfoEncriptar, 0, InfoEncriptar.Length);
                //Limpiamos
                tdes.Clear();

                // Base64 turns every 3 bytes into 4 characters, so 8 cipher bytes become 12
                // characters and 16 become 24.
                return Convert.ToBase64String(resultado, 0, resultado.Length);
            }
            catch
            {
                return "";
            }
        }
        //Desencriptar un valor string
        public string DesEncriptar(string Dato)
        {
            // Text that is not valid Base64, or whose padding does not check out after decryption,
            // returns an empty string instead of throwing.
            try
            {

                //Llave que desencriptara es la misma con la que se encripto
                string key = "<CLAVE_CIFRADO>";

                //Convertimos a bytes el dato a desencriptar
                byte[] TextoADesencriptar = Convert.FromBase64String(Dato);

                //Informacion de encriptacion
                byte[] keyArray;

                //Obtener la llave
                MD5CryptoServiceProvider Mds = new MD5CryptoServiceProvider();
                // The key must be derived exactly as in Encriptar, or decryption fails the padding
                // check or yields different bytes.
                keyArray = Mds.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                Mds.Clear();

                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

                tdes.Key = keyArray;
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                //inicializamos el objeto que realiza la desencriptacion pasandole la llave
                ICryptoTransform cTransform = tdes.CreateDecryptor();

                //Desencriptamos los datos
                byte[] resultado = cTransform.TransformFinalBlock(TextoADesencriptar, 0, TextoADesencriptar.Length);
                //Limpiamos
                tdes.Clear();

                // The bytes are read back as UTF-8, matching the encoding used when encrypting.
                string Retorno = System.Text.Encoding.UTF8.GetString(resultado);

                return Retorno;
            }
            catch (Exception)
            {
                return "";
            }
        }

        //Metodo que retorna la fecha de hoy
        public DateTime Fecha()
        {

            // Local time is UTC shifted by the whole-hour offset stored under the HorarioLocal
            // configuration key, so -6 gives UTC minus six hours. A missing or non-integer value
            // leaves Diferencia at 0, and plain UTC is returned.
            int Diferencia;
            int.TryParse(DatoConfiguracion("HorarioLocal"), out Diferencia);
            return DateTime.UtcNow.AddHours(Diferencia);
        }
        //Metodo que retorna la fecha actual en ingles

        public string FechaIngles()
        {
            // Uses a fixed year-month-day, 24-hour pattern that does not depend on the
            // FormatoFecha setting.
            return Fecha().ToString("yyyy-MM-dd HH:mm:ss");
        }
        //Metodo que retorna la fecha de hoy en el formato configurado
        public string FechaActual()
        {
            // The pattern comes from the FormatoFecha configuration key. An empty lookup result
            // becomes an empty format string, which falls back to the general date and time
            // pattern of the current culture.
            return Fecha().ToString(DatoConfiguracion("FormatoFecha"));
        }

        //Metodo que retorna una fecha en el texto regresado en el formato elegido
        public string FechaFormateada(string FechaEnTexto)
        {
            // The input is parsed with the current culture, so text in another format makes
            // Convert.ToDateTime throw FormatException.
            return Convert.ToDateTime(FechaEnTexto).ToString(DatoConfiguracion("FormatoFecha"));
        }

        //Metodo que regresa el valor de una cantidad en letra
        public string CantidadEnLetra(Double Cantidad, string Moneda = "")
        {
            //Agregar extras
            if (Cantidad < 0) Cantidad = Cantidad * -1;

            // The sign was dropped just above. The amount is then split into the integer part,
            // spelled out by NumeroAtexto, and the fraction, shown as two-digit cents, so 1234.56
            // gives MIL DOSCIENTOS TREINTA Y CUATRO PESOS 56/100 MXN.
            Double Decimales;
            Int64 Enteros = (Int64)Cantidad;

            //Convertir diferencia a decimales
            Decimales = Cantidad - Enteros;
            string Total = NumeroAtexto(Enteros);

            // Formato renders the fraction as 0.xx, so Substring(2, 2) takes the two digits after
            // the separator, and 0.56 gives 56. Moneda is searched only for USD or EUR; anything
            // else, the empty default included, is written as pesos.
            if (Moneda.Contains("USD")) Total = Total + " DOLARES " + Formato(Decimales, "Moneda").Substring(2, 2) + "/100 USD";
            else if (Moneda.Contains("EUR")) Total = Total + " EUROS " + Formato(Decimales, "Moneda").Substring(2, 2) + "/100 EUR";
            else Total = Total + " PESOS " + Formato(Decimales, "Moneda").Substring(2, 2) + "/100 MXN";
            return Total;
        }
        //Metodo que retorna un string con el a conexion a la BD
        public string ConexionBD()
        {
            // Builds a string that attaches the NombreBD .mdf file from the fixed folder to the
            // LocalDB instance with Windows authentication. MVC and WPF get the same string; any
            // other Aplicacion gets an empty one.
            string Cadena = "";
            if (Aplicacion == "MVC")
                Cadena = @"Server = (LocalDB)\Selvenix; Integrated Security = true; AttachDbFileName = C:\Selvenix\Selvenix GARROBEX\" + NombreBD + ".mdf";
            else if (Aplicacion == "WPF")
                Cadena = @"Server = (LocalDB)\Selvenix; Integrated Security = true; AttachDbFileName = C:\Selvenix\Selvenix GARROBEX\" + NombreBD + ".mdf";

            //Reemplazar si se puede, sino usar la base predeterminada
            try
            {
                Cadena = Cadena.Replace("NombreBD", NombreBD);
            }
            catch
            {
                Cadena = Cadena.Replace("NombreBD", "w1550959_selvenix_t12");
            }

            return Cadena;
        }
        //Metodo que regresa un DataTable con el registro de la Empresa del Usuario conectado
        public DataTable DatosEmpresa(string Usuario = "")
        {
            // Reads the joined company and user rows for a user name, defaulting to the session
            // user, through clsAccesoDatosGeneral. A query error reported through Error is raised
            // as an exception, so an empty table means the user was not found.
            DataTable tabla = new DataTable();
            clsAccesoDatosGeneral AccesoGeneral = new clsAccesoDatosGeneral();
            string Error = "";

            //Asignar el Usuario, si no se convierte en el usuario conectado
            if (Usuario == "") Usuario = this.Usuario;
            try
            {
                // The user name is embedded with its single quotes doubled so it stays inside the
                // literal.
                tabla = AccesoGeneral.RegistroConsultado(out Error, @"SELECT * FROM empresas e INNER JOIN usuarios u ON e.Codigo=u.CodigoEmpresa WHERE Usuario='" + (Usuario ?? "").Replace("'", "''") + "'");

                // The non-empty Error becomes an exception here, and the catch below re-raises it
                // with the same message.
                if (Error != "") throw new System.Exception(Error);

                return tabla;
            }
            catch (Exception e)
            {
                throw new System.Exception(e.Message);
            }
        }
        //Metodo que regresa un DataTable con el registro de la Empresa del Usuario conectado en la red interna
        public DataTable DatosEmpresaInterna(string Usuario = "")
        {
            DataTable tabla = new DataTable();
            // Runs the same query through a new clsAccesoDatos, so it goes through this class's
            // RegistroConsultado and the session's database file rather than
            // clsAccesoDatosGeneral.
            clsAccesoDatos AccesoBD = new clsAccesoDatos();
            string Error = "";


            //Asignar el Usuario, si no se convierte en el usuario conectado
            if (Usuario == "") Usuario = this.Usuario;
            try
            {
                tabla = AccesoBD.RegistroConsultado(out Error, @"SELECT * FROM empresas e INNER JOIN usuarios u ON e.Codigo=u.CodigoEmpresa WHERE Usuario='" + (Usuario ?? "").Replace("'", "''") + "'");

                if (Error != "") throw new System.Exception(Error);

                return tabla;
            }
            catch (Exception e)
            {
                throw new System.Exception(e.Message);
            }
        }

        public string LlenarSession(string Credencial = "")
        {
            // Loads the company row for the given user, defaulting to the session user, and
            // returns only its Contrasena column; none of this object's fields change.
            if (Credencial == "") Credencial = Usuario;

            DataTable tablaSesion = new DataTable();
            DataTable tablaUsuario = new DataTable();

            tablaSesion = DatosEmpresa(Credencial);
            // A user with no matching row makes Rows[0] throw, and nothing catches it here.
            return tablaSesion.Rows[0]["Contrasena"].ToString();
        }


        //Metodo que reemplaza los label de los campos personalizados segun su configuración
        protected void PersonalizarCampos()
        {
            DataTable tabla = new DataTable();
            try
            {
                string Error;
                string Instruccion = @"SELECT * FROM [Tabla]configuraciones WHERE Dato LIKE 'NC.%'";
                tabla = RegistroConsultado(out Error, Instruccion);

                foreach (DataRow registro in tabla.Rows)
                {
                }

            }
            catch
            {

            }

        }

        //Metodo que regresa numero a Texto
        protected string NumeroAtexto(long Entero)
        {
            // Spells a whole number in Spanish capitals by recursion, each branch splitting off
            // the largest group it names. So 16 becomes DIECI plus SEIS, 45 becomes CUARENTA Y
            // CINCO, and 234 becomes DOSCIENTOS TREINTA Y CUATRO. Input must be non-negative,
            // which CantidadEnLetra ensures. Values of 10^12 or more match no branch and give an
            // empty string.
            string Retorno = "";

            if (Entero == 0) { Retorno = "CERO"; }
            else if (Entero == 1) { Retorno = "UN"; }
            else if (Entero == 2) { Retorno = "DOS"; }
            else if (Entero == 3) { Retorno = "TRES"; }
            else if (Entero == 4) { Retorno = "CUATRO"; }
            else if (Entero == 5) { Retorno = "CINCO"; }
            else if (Entero == 6) { Retorno = "SEIS"; }
            else if (Entero == 7) { Retorno = "SIETE"; }
            else if (Entero == 8) { Retorno = "OCHO"; }
            else if (Entero == 9) { Retorno = "NUEVE"; }
            else if (Entero == 10) { Retorno = "DIEZ"; }
            else if (Entero == 11) { Retorno = "ONCE"; }
            else if (Entero == 12) { Retorno = "DOCE"; }
            else if (Entero == 13) { Retorno = "TRECE"; }
            else if (Entero == 14) { Retorno = "CATORCE"; }
            else if (Entero == 15) { Retorno = "QUINCE"; }
            else if (Entero < 20) { Retorno = "DIECI" + NumeroAtexto(Entero - 10); }
            else if (Entero == 20) { Retorno = "VEINTE"; }
            else if (Entero < 30) { Retorno = "VEINTI" + NumeroAtexto(Entero - 20); }
            else if (Entero == 30) { Retorno = "TREINTA"; }
            else if (Entero == 40) { Retorno = "CUARENTA"; }
            else if (Entero == 50) { Retorno = "CINCUENTA"; }
            else if (Entero == 60) { Retorno = "SESENTA"; }
            else if (Entero == 70) { Retorno = "SETENTA"; }
            else if (Entero == 80) { Retorno = "OCHENTA"; }
            else if (Entero == 90) { Retorno = "NOVENTA"; }
            else if (Entero < 100) { Retorno = NumeroAtexto(Entero / 10 * 10) + " Y " + NumeroAtexto(Entero % 10); }
            else if (Entero == 100) { Retorno = "CIEN"; }
            else if (Entero < 200) { Retorno = "CIENTO " + NumeroAtexto(Entero - 100); }
            else if (Entero == 200) { Retorno = "DOSCIENTOS"; }
            else if (Entero == 300) { Retorno = "TRESCIENTOS"; }
            else if (Entero == 400) { Retorno = "CUATROCIENTOS"; }
            else if (Entero == 500) { Retorno = "QUINIENTOS"; }
            else if (Entero == 600) { Retorno = "SEISCIENTOS"; }
            else if (Entero == 700) { Retorno = "SETECIENTOS"; }
            else if (Entero == 800) { Retorno = "OCHOCIENTOS"; }
            else if (Entero == 900) { Retorno = "NOVECIENTOS"; }
            else if (Entero < 1000) { Retorno = NumeroAtexto(Entero / 100 * 100) + " " + NumeroAtexto(Entero % 100); }
            else if (Entero == 1000) { Retorno = "MIL"; }
            else if (Entero < 2000) { Retorno = "MIL " + NumeroAtexto(Entero % 1000); }
            else if (Entero < 1000000)
            {
                // From 2000 up, thousands are written as the spelled count of thousands plus MIL,
                // followed by the remainder if there is one, so 25300 gives VEINTICINCO MIL
                // TRESCIENTOS.
                Retorno = NumeroAtexto(Entero / 1000) + " MIL";
                if ((Entero % 1000) > 0) { Retorno += " " + NumeroAtexto(Entero % 1000); }
            }
            else if (Entero == 1000000) { Retorno = "UN MILLON DE"; }
            else if (Entero < 2000000) { Retorno = "UN MILLON " + NumeroAtexto(Entero % 1000000); }
            else if (Entero < 1000000000000)
            {
                // Millions work the same way. An exact number of millions ends in MILLONES DE,
                // such as DOS MILLONES DE, while 2500000 gives DOS MILLONES followed by two spaces
                // and QUINIENTOS MIL.
                Retorno = NumeroAtexto(Entero / 1000000) + " MILLONES ";
                if ((Entero - Entero / 1000000 * 1000000) > 0) { Retorno = Retorno + " " + NumeroAtexto(Entero - Entero / 1000000 * 1000000); }
                else Retorno += "DE ";
            }
            return Retorno;
        }

        //Metodo para guardar un registroen configuraciones Basico
        public void GuardarenConfiguraciones(string Dato, string Valor, string Descripcion = "", string camposextra = "", string valoresExtra = "")
        {
            // Stores a configuration value for no particular user or reference, optionally with
            // extra columns.
            GuardarConfiguracion(Dato, Valor, Descripcion, "", "", camposextra, valoresExtra);
        }

        //Metodo 2 para guardar un registroen configuraciones Basico
        public void GuardarenUsuarioyReferenciaConfiguraciones(string Dato, string Valor, string Descripcion = "", string Usuario = "", string Referencia = "")
        {
            // Stores a configuration value tied to a user and a reference, without extra columns.
            GuardarConfiguracion(Dato, Valor, Descripcion, Usuario, Referencia, "", "");
        }

        //Actualiza el registro de [Tabla]configuraciones con el mismo Dato, Usuario y Referencia, si no existe lo agrega.
        //Los campos extra son nombres de columna separados por coma con sus valores en el mismo orden.
        private void GuardarConfiguracion(string Dato, string Valor, string Descripcion, string UsuarioConfiguracion, string Referencia, string CamposExtra, string ValoresExtra)
        {
            // Inserts or updates one configuraciones row keyed by Dato, Usuario and Referencia,
            // all in a single IF EXISTS batch. Values travel as parameters, and the session user
            // is recorded as the modifier, and also as the creator on insert.
            string ActualizarExtra = "";
            string InsertarCampos = "";
            string InsertarValores = "";
            System.Collections.Generic.List<SqlParameter> Parametros = new System.Collections.Generic.List<SqlParameter>
            {
                new SqlParameter("@Dato", Dato ?? ""),
                new SqlParameter("@Valor", Valor ?? ""),
                new SqlParameter("@Descripcion", Descripcion ?? ""),
                new SqlParameter("@Usuario", UsuarioConfiguracion ?? ""),
                new SqlParameter("@Referencia", Referencia ?? ""),
                new SqlParameter("@UsuarioModificacion", Usuario ?? "")
            };

            if (!string.IsNullOrEmpty(CamposExtra) && !string.IsNullOrEmpty(ValoresExtra))
            {
                string[] Campos = CamposExtra.Split(',');
                string[] Valores = ValoresExtra.Split(',');
                // Extra names and values are paired by position, and the loop stops at the shorter
                // list. Names Grupo,Orden with values A,3 add ", Grupo=@Extra0, Orden=@Extra1" to
                // the UPDATE and ", Grupo, Orden" with ", @Extra0, @Extra1" to the INSERT.
                for (int i = 0; i < Campos.Length && i < Valores.Length; i++)
                {
                    // Column names are trimmed and written into the SQL text as given, while
                    // values go as parameters. A value cannot contain a comma, because both lists
                    // are split on commas.
                    string Campo = Campos[i].Trim();
                    ActualizarExtra += ", " + Campo + "=@Extra" + i;
                    InsertarCampos += ", " + Campo;
                    InsertarValores += ", @Extra" + i;
                    Parametros.Add(new SqlParameter("@Extra" + i, Valores[i].Trim()));
                }
            }

            // New rows start with Estado Activo and matching creation and modification timestamps.
            // An update changes Valor, the modification stamp and any extra columns, but leaves
            // Descripcion as it was.
            clsConsultasParametros.Modificar("IF EXISTS (SELECT 1 FROM [Tabla]configuraciones WHERE Dato=@Dato AND Usuario=@Usuario AND Referencia=@Referencia) " +
                "UPDATE [Tabla]configuraciones SET Valor=@Valor, FechaModificacion=GETDATE(), UsuarioModificacion=@UsuarioModificacion" + ActualizarExtra +
                " WHERE Dato=@Dato AND Usuario=@Usuario AND Referencia=@Referencia " +
                "ELSE INSERT INTO [Tabla]configuraciones (Dato, Valor, Descripcion, Usuario, Referencia, Estado, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion" + InsertarCampos +
                ") VALUES (@Dato, @Valor, @Descripcion, @Usuario, @Referencia, 'Activo', GETDATE(), @UsuarioModificacion, GETDATE(), @UsuarioModificacion" + InsertarValores + ")", Parametros.ToArray());
        }

        //Metodo que llama una operación del servicio web central (selvenix) por su nombre.
        //Servidor vacio toma el servidor de la sesión: "opravymx" usa wsopravy, cualquier otro wsopravypro.
        public string wsDescargaXml(out string Error, string Metodo, string Servidor, string Usuario, string Contrasena, string CodigoEmpresa, string Tabla = "", string Condicion = "", string Campos = "")
        {
            // Calls one operation of a web service proxy chosen by server name and returns its
            // text result. For an unrecognised Metodo or an exception, Error is set and the return
            // is the Base64 of "Error: " plus that message, so callers that decode the result also
            // see the failure in the text.
            Error = "";
            // The application type is sent in lower case, such as mvc or wpf.
            string AplicacionServicio = Aplicacion.ToLower();
            // An empty Servidor takes the server name stored in the session.
            if (Servidor == "") Servidor = App.SessionNombreServidor;
            try
            {
                // Only the one server name in the comparison selects the first proxy; every other
                // name, an unknown one included, selects the second.
                PelviVan.wsopravy.selvenix ws = Servidor == "opravymx" ? new PelviVan.wsopravy.selvenix() : new PelviVan.wsopravypro.selvenix();
                if (Metodo == "SubirDatos") return ws.SubirDatos(Usuario, Contrasena, CodigoEmpresa, Tabla, Campos, Condicion, AplicacionServicio);
                if (Metodo == "DescargarTabla") return ws.DescargarTabla(Usuario, Contrasena, CodigoEmpresa, Tabla, Condicion, Campos, AplicacionServicio);
                if (Metodo == "DescargarTablaGeneral") return ws.DescargarTablaGeneral(Usuario, Contrasena, CodigoEmpresa, Tabla, Condicion, Campos, AplicacionServicio);
                if (Metodo == "FechaActual") return ws.FechaActual(Usuario, Contrasena, CodigoEmpresa, AplicacionServicio);
                if (Metodo == "DescargaEsquemaCampo") return ws.DescargaEsquemaCampo(Usuario, Contrasena, CodigoEmpresa, Tabla, Campos, AplicacionServicio);
                // Reached only when Metodo matched none of the five operation names.
                Error = "Operacion del servicio no reconocida: " + Metodo;
            }
            catch (Exception e)
            {
                Error = Metodo + ": " + e.Message;
            }
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Error: " + Error));
        }

        //Metodo que revisa los datos de una subida o bajada que fallo y regresa el motivo encontrado
        public string VerificarDatosSubidaBajada(string Usuario, string Contrasena, string CodigoEmpresa, string Datos, string Aplicacion)
        {
            // Diagnoses a failed upload or download, and every return is a text containing Error
            // or error. The checks run in this order: missing session values, no data, data not in
            // Base64, an error already inside the decoded text, invalid XML, and otherwise a hint
            // to check the connection.
            if (string.IsNullOrEmpty(Usuario) || string.IsNullOrEmpty(Contrasena) || string.IsNullOrEmpty(CodigoEmpresa) || string.IsNullOrEmpty(Aplicacion))
                return "Error: Faltan el usuario, la contraseña, la empresa o la aplicacion de la sesion. ";
            if (string.IsNullOrEmpty(Datos))
                return "Error: No hay datos enviados o recibidos del servidor. ";

            string Texto;
            try
            {
                Texto = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Datos));
            }
            catch
            {
                return "Error: Los datos no estan en Base64. ";
            }
            // Decoded text that already contains an error word, such as a failure text from
            // wsDescargaXml, is returned as it is.
            if (Texto.Contains("Error") || Texto.Contains("error"))
                return Texto;
            // Only text that starts with < after any leading whitespace is parsed as XML; other
            // text goes straight to the final message.
            if (Texto.TrimStart().StartsWith("<"))
            {
                try
                {
                    new DataSet().ReadXml(new StringReader(Texto));
                }
                catch (Exception e)
                {
                    return "Error: Los datos no son un XML valido: " + e.Message;
                }
            }
            return "Error: Los datos son correctos, revise la conexion con el servidor. ";
        }

        //Metodo que regresa el nombre del Servidor de correo que se trabaja
        public string SeleccionarServidorCorrero()
        {

            // Returns the ServidorCorreo configuration value, or a fixed default name when no such
            // row exists. The default is applied by a second DatoConfiguracion call, so a row that
            // exists with an empty value, or a query error, still returns an empty string.
            string Respuesta = "Predeterminado";
            string Valor = "";
            string Campo = "";
            //Verificar si es predeterminado
            Valor = DatoConfiguracion("ServidorCorreo");

            if (Valor != "" && Campo != "Error") Respuesta = Valor;

            //No tener nada 
            if (Campo == "Error") Respuesta = "Error";

            //Regresar un default si no encuentra nada
            if (Respuesta == "Predeterminado" || Respuesta == "Error") Respuesta = DatoConfiguracion("ServidorCorreo", "opravymx");

            return Respuesta;
        }
        public string ServidorCorreo(string Servidor)
        {

            // Picks one of 40 sender addresses for the given server name at random; an empty name
            // takes the first of the three known groups. An unknown name fills no slot, so null is
            // returned.
            if (Servidor == "") Servidor = "selvenix"; //En caso de no enviar nada
            string Resultado = "";

            //Listado
            string[] Listado = new string[40];
            if (Servidor == "selvenix")
            {
                Listado[0] = "cfdi01@servidor1.example";
                Listado[1] = "cfdi02@servidor1.example";
                Listado[2] = "cfdi03@servidor1.example";
                Listado[3] = "cfdi04@servidor1.example";
                Listado[4] = "cfdi05@servidor1.example";
                Listado[5] = "cfdi06@servidor1.example";
                Listado[6] = "cfdi07@servidor1.example";
                Listado[7] = "cfdi08@servidor1.example";
                Listado[8] = "cfdi09@servidor1.example";
                Listado[9] = "cfdi10@servidor1.example";
                Listado[10] = "cfdi11@servidor1.example";
                Listado[11] = "cfdi12@servidor1.example";
                Listado[12] = "cfdi13@servidor1.example";
                Listado[13] = "cfdi14@servidor1.example";
                Listado[14] = "cfdi15@servidor1.example";
                Listado[15] = "cfdi16@servidor1.example";
                Listado[16] = "cfdi17@servidor1.example";
                Listado[17] = "cfdi18@servidor1.example";
                Listado[18] = "cfdi19@servidor1.example";
                Listado[19] = "cfdi20@servidor1.example";
                Listado[20] = "cfdi21@servidor1.example";
                Listado[21] = "cfdi22@servidor1.example";
                Listado[22] = "cfdi23@servidor1.example";
                Listado[23] = "cfdi24@servidor1.example";
                Listado[24] = "cfdi25@servidor1.example";
                Listado[25] = "cfdi26@servidor1.example";
                Listado[26] = "cfdi27@servidor1.example";
                Listado[27] = "cfdi28@servidor1.example";
                Listado[28] = "cfdi29@servidor1.example";
                Listado[29] = "cfdi30@servidor1.example";
                Listado[30] = "cfdi31@servidor1.example";
                Listado[31] = "cfdi32@servidor1.example";
                Listado[32] = "cfdi33@servidor1.example";
                Listado[33] = "cfdi34@servidor1.example";
                Listado[34] = "cfdi35@servidor1.example";
                Listado[35] = "cfdi36@servidor1.example";
                Listado[36] = "cfdi37@servidor1.example";
                Listado[37] = "cfdi38@servidor1.example";
                Listado[38] = "cfdi39@servidor1.example";
                Listado[39] = "cfdi40@servidor1.example";
            }
            else if (Servidor == "opravymx")
            {
                Listado[0] = "cfdi01@servidor2.example";
                Listado[1] = "cfdi02@servidor2.example";
                Listado[2] = "cfdi03@servidor2.example";
                Listado[3] = "cfdi04@servidor2.example";
                Listado[4] = "cfdi05@servidor2.example";
                Listado[5] = "cfdi06@servidor2.example";
                Listado[6] = "cfdi07@servidor2.example";
                Listado[7] = "cfdi08@servidor2.example";
                Listado[8] = "cfdi09@servidor2.example";
                Listado[9] = "cfdi10@servidor2.example";
                Listado[10] = "cfdi11@servidor2.example";
                Listado[11] = "cfdi12@servidor2.example";
                Listado[12] = "cfdi13@servidor2.example";
                Listado[13] = "cfdi14@servidor2.example";
                Listado[14] = "cfdi15@servidor2.example";
                Listado[15] = "cfdi16@servidor2.example";
                Listado[16] = "cfdi17@servidor2.example";
                Listado[17] = "cfdi18@servidor2.example";
                Listado[18] = "cfdi19@servidor2.example";
                Listado[19] = "cfdi20@servidor2.example";
                Listado[20] = "cfdi21@servidor2.example";
                Listado[21] = "cfdi22@servidor2.example";
                Listado[22] = "cfdi23@servidor2.example";
                Listado[23] = "cfdi24@servidor2.example";
                Listado[24] = "cfdi25@servidor2.example";
                Listado[25] = "cfdi26@servidor2.example";
                Listado[26] = "cfdi27@servidor2.example";
                Listado[27] = "cfdi28@servidor2.example";
                Listado[28] = "cfdi29@servidor2.example";
                Listado[29] = "cfdi30@servidor2.example";
                Listado[30] = "cfdi31@servidor2.example";
                Listado[31] = "cfdi32@servidor2.example";
                Listado[32] = "cfdi33@servidor2.example";
                Listado[33] = "cfdi34@servidor2.example";
                Listado[34] = "cfdi35@servidor2.example";
                Listado[35] = "cfdi36@servidor2.example";
                Listado[36] = "cfdi37@servidor2.example";
                Listado[37] = "cfdi38@servidor2.example";
                Listado[38] = "cfdi39@servidor2.example";
                Listado[39] = "cfdi40@servidor2.example";
            }
            else if (Servidor == "opravymexico")
            {
                Listado[0] = "cfdi01@servidor3.example";
                Listado[1] = "cfdi02@servidor3.example";
                Listado[2] = "cfdi03@servidor3.example";
                Listado[3] = "cfdi04@servidor3.example";
                Listado[4] = "cfdi05@servidor3.example";
                Listado[5] = "cfdi06@servidor3.example";
                Listado[6] = "cfdi07@servidor3.example";
                Listado[7] = "cfdi08@servidor3.example";
                Listado[8] = "cfdi09@servidor3.example";
                Listado[9] = "cfdi10@servidor3.example";
                Listado[10] = "cfdi11@servidor3.example";
                Listado[11] = "cfdi12@servidor3.example";
                Listado[12] = "cfdi13@servidor3.example";
                Listado[13] = "cfdi14@servidor3.example";
                Listado[14] = "cfdi15@servidor3.example";
                Listado[15] = "cfdi16@servidor3.example";
                Listado[16] = "cfdi17@servidor3.example";
                Listado[17] = "cfdi18@servidor3.example";
                Listado[18] = "cfdi19@servidor3.example";
                Listado[19] = "cfdi20@servidor3.example";
                Listado[20] = "cfdi21@servidor3.example";
                Listado[21] = "cfdi22@servidor3.example";
                Listado[22] = "cfdi23@servidor3.example";
                Listado[23] = "cfdi24@servidor3.example";
                Listado[24] = "cfdi25@servidor3.example";
                Listado[25] = "cfdi26@servidor3.example";
                Listado[26] = "cfdi27@servidor3.example";
                Listado[27] = "cfdi28@servidor3.example";
                Listado[28] = "cfdi29@servidor3.example";
                Listado[29] = "cfdi30@servidor3.example";
                Listado[30] = "cfdi31@servidor3.example";
                Listado[31] = "cfdi32@servidor3.example";
                Listado[32] = "cfdi33@servidor3.example";
                Listado[33] = "cfdi34@servidor3.example";
                Listado[34] = "cfdi35@servidor3.example";
                Listado[35] = "cfdi36@servidor3.example";
                Listado[36] = "cfdi37@servidor3.example";
                Listado[37] = "cfdi38@servidor3.example";
                Listado[38] = "cfdi39@servidor3.example";
                Listado[39] = "cfdi40@servidor3.example";
            }

            //Random
            Random Numero = new Random();
            // Random.Next(0, 40) excludes the upper bound, so the index runs from 0 to 39 and
            // covers every slot.
            int Seleccionado = Numero.Next(0, 40);

            Resultado = Listado[Seleccionado];

            return Resultado;
        }

        //Servidor de correo 2
        public void ServidorCorreo2(string ServidorUtilizar, out string emailSmtpHost, out string emailSmtpUsername, out string emailSmtpPassword)
        {
            // Chooses an SMTP host and user name for sending mail. With predeterminado, a server
            // name is drawn at random from the semicolon-separated ServidorCorreo configuration
            // value, or from a fixed list of three names when that value is empty. Any other
            // argument is used directly as the server name.
            clsAccesoDatosGeneral CAG = new clsAccesoDatosGeneral();
            Random rnd = new Random();

            string Error = "";
            int Numero_seleccionado = 1;
            string CorreoFI = "";
            string CorreoSeleccionado = "";


            if (ServidorUtilizar == "predeterminado")
            {
                // The value is read through clsAccesoDatosGeneral from an unprefixed
                // Configuraciones table, not the per-company one.
                CorreoFI = CAG.DatoTablas(out Error, "SELECT Valor FROM Configuraciones WHERE Dato='ServidorCorreo'");
                if (CorreoFI == "") CorreoFI = "opravymexico;opravymx;opravypro";

                string[] Servidores = CorreoFI.Split(';');

                //Random
                Numero_seleccionado = rnd.Next(0, Servidores.Length);

                // Next(0, Length) gives a valid index for any list size, including a single entry.
                CorreoFI = Servidores[Numero_seleccionado];
            }
            else CorreoFI = ServidorUtilizar;


            CorreoSeleccionado = "";
            // The mailbox number runs from 1 to 80, because the upper bound of Next is exclusive.
            Numero_seleccionado = rnd.Next(1, 81);
            //
            if (CorreoFI == "opravypro")
            {
                // For this one server name the number is zero-padded to three digits and the host
                // is fixed, so 7 becomes 007 and 25 becomes 025 in the mailbox name.
                if (Numero_seleccionado < 10) CorreoSeleccionado = "cfdi00" + Numero_seleccionado + "@servidor4.example";
                else CorreoSeleccionado = "cfdi0" + Numero_seleccionado + "@servidor4.example";
                emailSmtpHost = "mail.kelp.arvixe.com";
            }
            else
            {
                // Other names pad the number to two digits, so 7 becomes 07 and 25 stays 25. The
                // server name also supplies the mailbox domain and the mail-prefixed host.
                if (Numero_seleccionado < 10) CorreoSeleccionado = "cfdi0" + Numero_seleccionado + "@" + CorreoFI + ".com";
                else CorreoSeleccionado = "cfdi" + Numero_seleccionado + "@" + CorreoFI + ".com";
                emailSmtpHost = "mail." + CorreoFI + ".com";
            }

            //
            emailSmtpUsername = CorreoSeleccionado;
            emailSmtpPassword = "<CONTRASENA_SMTP>";

        }

        //Registro consultado en la nube
        public DataTable RegistroConsultadoCorte(string InstruccionSQL, string Servidor = "", string BD = "", string CodigoEmpresa = "")
        {
            // Queries a database reached through a named connection string rather than the local
            // file. It replaces [Tabla] with the CodigoEmpresa argument instead of the session
            // Codigo. Errors are raised as a new Exception carrying the original message, so a
            // returned table is never null.
            if (InstruccionSQL.Contains("[Tabla]"))
            {
                try
                {
                    InstruccionSQL = InstruccionSQL.Replace("[Tabla]", CodigoEmpresa);
                }
                catch
                {
                    LlenarSession(Usuario);
                    InstruccionSQL = InstruccionSQL.Replace("[Tabla]", CodigoEmpresa);
                }
            }

            String Cadena = ConexionBDCorte(Servidor, BD);
            SqlConnection con = new SqlConnection(Cadena);
            SqlCommand cmd = new SqlCommand(InstruccionSQL, con);
            cmd.CommandType = CommandType.Text;
            try
            {
                SqlDataAdapter ada = new SqlDataAdapter(cmd);
                DataTable tabla = new DataTable();
                // Fill opens the closed connection for the read and closes it afterwards; the
                // finally block still disposes it.
                ada.Fill(tabla);
                return tabla;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                con.Close();
                con.Dispose();
                cmd.Dispose();
            }

        }
        //Cadena de conexión en la nube
        public string ConexionBDCorte(string Servidor = "", string BD = "")
        {

            // Maps the server name to a connection string entry in the application configuration.
            // Two names have their own entry; every other name, empty included, uses the default
            // entry.
            string Nom_Cadena = "connBDopravy01";
            if (Servidor == "opravymx") Nom_Cadena = "connBDempresaMx";
            else if (Servidor == "opravypro") Nom_Cadena = "connBDempresaPro";

            string Cadena;

            try
            {
                Cadena = System.Configuration.ConfigurationManager.ConnectionStrings[Nom_Cadena].ConnectionString;
                // The text NombreBD inside the stored string is a token swapped for BD, so one
                // entry serves several databases.
                Cadena = Cadena.Replace("NombreBD", BD);
            }
            catch (Exception e)
            {
                // A missing entry makes ConnectionStrings return null, so reading ConnectionString
                // throws, and that message is raised again here.
                throw new Exception(e.Message);
            }

            return Cadena;
        }
    }
}
