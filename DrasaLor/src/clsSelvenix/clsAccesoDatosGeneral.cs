/*
 * Lets the application read and change its SQL Server data and provides a few text, date,
 * encryption and image helpers. Most query methods build a new connection that attaches a database
 * file at a fixed path on a LocalDB instance. They run the SQL text they are given and report
 * failure through an out Error string instead of throwing. Aplicacion is the only field the
 * methods read, and it picks between two near-identical branches. RegistroModificado calls
 * DatoTablas to read the last identity value, and Fecha and FechaActual read their settings
 * through DatoConfiguracion. The file-based methods can only attach the database once
 * VerificarDBG, or something else, has created the file.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Configuration;
using System.Data.OleDb;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Has no constructor, so Aplicacion starts as null and every method that checks it takes the
    /// non-WPF branch until it is set to exactly "WPF".
    /// </summary>
    class clsAccesoDatosGeneral
    {
        // ****************************************************************** //
        // **                  Area de Variables Publicas                  ** //
        // ****************************************************************** //
        public string Aplicacion;
        public string DireccionBD;

        /// <summary>
        /// Creates the database only when the file is missing, and does nothing when the file
        /// exists. The path checked here, the FILENAME in the statement and the AttachDbFileName in
        /// every connection string below must all name the same file. Failures from Open or
        /// ExecuteNonQuery are not caught and reach the caller.
        /// </summary>
        public void VerificarDBG()
        {   // Crea la BD si no existe.
            string RutaBD = "C:\\Selvenix\\Selvenix GARROBEX\\pelvivan_.mdf";

            if (!System.IO.File.Exists(RutaBD))
            {
                // The connection string names only the instance and no database, because the
                // database does not exist yet when CREATE DATABASE runs.
                SqlConnection connSys = new SqlConnection("server=(localdb)\\selvenix");
                // The using block disposes the connection even when Open or the command throws.
                // The explicit Close and Dispose at its end run only on success.
                using (connSys)
                {
                    connSys.Open();
                    string _comand = "CREATE DATABASE pelvivan_ ON PRIMARY (NAME=pelvivan_, FILENAME = 'C:\\Selvenix\\Selvenix GARROBEX\\pelvivan_.mdf')";
                    SqlCommand _cmd = new SqlCommand(_comand, connSys);
                    _cmd.ExecuteNonQuery();
                    connSys.Close();
                    connSys.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs InstruccionSQL and returns all resulting rows in a new DataTable. On failure it
        /// returns null, and Error holds "Registro Consultado: " plus the exception message. Error
        /// is set to empty first, so callers can test either the null result or a non-empty Error.
        /// </summary>
        public DataTable RegistroConsultado(out string Error, string InstruccionSQL)
        {   // Función que devuelve un registro en base de datos SQL

            // The comparison is exact and case-sensitive, so null or "wpf" takes the else branch.
            if (this.Aplicacion == "WPF")
            {
                SqlConnection Con = new SqlConnection("Server = (LocalDB)\\Selvenix; Integrated Security = true; AttachDbFileName = C:\\Selvenix\\Selvenix GARROBEX\\pelvivan_.mdf");
                SqlCommand Cmd = new SqlCommand(InstruccionSQL, Con);
                Error = "";
                try
                {
                    // The connection is opened before Fill, so the adapter leaves it open and the
                    // finally block closes it.
                    Con.Open();
                    SqlDataAdapter Datos = new SqlDataAdapter(Cmd);
                    DataTable Tabla = new DataTable();
                    Datos.Fill(Tabla);
                    return Tabla;
                }
                catch (Exception ex)
                {
                    Error = "Registro Consultado: " + ex.Message;
                    return null;
                }
                finally
                {
                    // Runs on both return paths. The returned table keeps its rows because Fill
                    // has already copied them in.
                    Con.Close();
                    Con.Dispose();
                    Cmd.Dispose();
                }
            }
            else
            {
                SqlConnection Con = new SqlConnection("Server = (LocalDB)\\Selvenix; Integrated Security = true; AttachDbFileName = C:\\Selvenix\\Selvenix GARROBEX\\pelvivan_.mdf");
                SqlCommand Cmd = new SqlCommand(InstruccionSQL, Con);
                Cmd.CommandType = CommandType.Text;
                Error = "";
                try
                {
                    // There is no Open here. Fill opens the closed connection itself and closes it
                    // again afterwards.
                    SqlDataAdapter Datos = new SqlDataAdapter(Cmd);
                    DataTable Tabla = new DataTable();
                    Datos.Fill(Tabla);
                    return Tabla;
                }


                catch
                {
                    // After a failure the query runs up to twice more, each time with a new
                    // connection and command, for three attempts in all. The statement text is
                    // sent again on each attempt, and only the last attempt's exception reaches
                    // Error.
                    try
                    {
                        // Con and Cmd are reassigned, so the finally block acts on whichever
                        // connection and command were created last.
                        Con = new SqlConnection("Server = (LocalDB)\\Selvenix; Integrated Security = true; AttachDbFileName = C:\\Selvenix\\Selvenix GARROBEX\\pelvivan_.mdf");
                        Cmd = new SqlCommand(InstruccionSQL, Con);
                        Cmd.CommandType = CommandType.Text;
                        SqlDataAdapter Datos = new SqlDataAdapter(Cmd);
                        DataTable Tabla = new DataTable();
                        Datos.Fill(Tabla);
                        return Tabla;
                    }
                    catch
                    {
                        try
                        {
                            Con = new SqlConnection("Server = (LocalDB)\\Selvenix; Integrated Security = true; AttachDbFileName = C:\\Selvenix\\Selvenix GARROBEX\\pelvivan_.mdf");
                            Cmd = new SqlCommand(InstruccionSQL, Con);
                            Cmd.CommandType = CommandType.Text;
                            SqlDataAdapter Datos = new SqlDataAdapter(Cmd);
                            DataTable Tabla = new DataTable();
                            Datos.Fill(Tabla);
                            return Tabla;
                        }
                        catch (Exception ex)
                        {
                            // Reached only when all three attempts have failed.
                            Error = "Registro Consultado: " + ex.Message;
                            return null;
                        }
                    }
                }
                finally
                {
                    Con.Close();
                    Con.Dispose();
                    Cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs InstruccionSQL with ExecuteNonQuery. When Tabla is non-empty, it then returns that
        /// table's IDENT_CURRENT value as text. With Tabla empty, success returns the empty string,
        /// which is also what a failure returns, so only Error tells the two apart. On failure
        /// Error holds "Registro Modificado: " plus the message.
        /// </summary>
        public string RegistroModificado(out string Error, string InstruccionSQL, string Tabla = "")
        {   // Función que Inserta, Modifica o Elimina un registro en base de datos SQL

            if (this.Aplicacion == "WPF")
            {
                SqlConnection Con = new SqlConnection("Server = (LocalDB)\\Selvenix; Integrated Security = true; AttachDbFileName = C:\\Selvenix\\Selvenix GARROBEX\\pelvivan_.mdf");
                SqlCommand Cmd = new SqlCommand(InstruccionSQL, Con);
                Cmd.CommandType = CommandType.Text;
                Error = "";
                try
                {
                    Con.Open();
                    Cmd.ExecuteNonQuery();

                    // Single quotes in the table name are doubled inside the literal, so O'Data
                    // becomes O''Data. DatoTablas opens its own connection and overwrites Error,
                    // so an identity read can fail after the modification has already succeeded.
                    // IDENT_CURRENT returns the last identity generated for that table in any
                    // session, not only this one.
                    if (Tabla != "") Tabla = DatoTablas(out Error, "SELECT IDENT_CURRENT('" + (Tabla ?? "").Replace("'", "''") + "')");
                    return Tabla;

                }
                catch (Exception ex)
                {
                    Error = "Registro Modificado: " + ex.Message;
                    return "";
                }
                finally
                {
                    Con.Close();
                    Con.Dispose();
                    Cmd.Dispose();
                }
            }
            else
            {
                SqlConnection Con = new SqlConnection("Server = (LocalDB)\\Selvenix; Integrated Security = true; AttachDbFileName = C:\\Selvenix\\Selvenix GARROBEX\\pelvivan_.mdf");
                SqlCommand Cmd = new SqlCommand(InstruccionSQL, Con);
                Cmd.CommandType = CommandType.Text;
                Error = "";
                try
                {
                    Con.Open();
                    Cmd.ExecuteNonQuery();

                    // DatoTablas also takes its non-WPF path here, so a failed identity read makes
                    // this method return the text "Error" rather than null.
                    if (Tabla != "") Tabla = DatoTablas(out Error, "SELECT IDENT_CURRENT('" + (Tabla ?? "").Replace("'", "''") + "')");
                    return Tabla;

                }
                catch (Exception ex)
                {
                    Error = "Registro Modificado: " + ex.Message;
                    return "";
                }
                finally
                {
                    Con.Close();
                    Con.Dispose();
                    Cmd.Dispose();
                }
            }

        }

        /// <summary>
        /// Runs InstruccionSQL with the byte array bound to a parameter named Datos, so the
        /// statement has to reference that parameter. An empty array skips the database and returns
        /// true. A null array throws on the Length check before any try block. On failure it
        /// returns false, and Error uses the "Registro Consultado: " prefix.
        /// </summary>
        public bool InsertarArchivo(out string Error, string InstruccionSQL, byte[] Datos)
        {   // Función que Inserta un archivo en base de datos SQL
            Error = "";

            if (Datos.Length > 0)
            {
                SqlConnection Con = new SqlConnection("Server = (LocalDB)\\Selvenix; Integrated Security = true; AttachDbFileName = C:\\Selvenix\\Selvenix GARROBEX\\pelvivan_.mdf");
                SqlCommand Cmd = new SqlCommand(InstruccionSQL, Con);
                Cmd.CommandType = CommandType.Text;
                Error = "";
                try
                {
                    Con.Open();
                    // AddWithValue infers a binary parameter type from the byte array.
                    Cmd.Parameters.AddWithValue("Datos", Datos);
                    Cmd.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    Error = "Registro Consultado: " + ex.Message;
                    return false;
                }
                finally
                {
                    Con.Close();
                    Con.Dispose();
                    Cmd.Dispose();
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns Valor from the configuraciones row whose Dato equals Campo, which is sent as a
        /// parameter, and uses the first row when several match. When no row matches, Rows[0]
        /// throws and Error is set. The result is then null on the WPF branch and an empty string
        /// on the other. A null Campo is sent as DBNull, and a comparison with NULL matches no row,
        /// so the same failure follows.
        /// </summary>
        public string DatoConfiguracion(out string Error, string Campo)
        {   // Retorna un Registro de la tabla de Configuraciones.

            string Instruccion = "SELECT Valor FROM configuraciones WHERE Dato=@Campo";

            if (this.Aplicacion == "WPF")
            {
                SqlConnection Con = new SqlConnection("Server = (LocalDB)\\Selvenix; Integrated Security = true; AttachDbFileName = C:\\Selvenix\\Selvenix GARROBEX\\pelvivan_.mdf");
                SqlCommand Cmd = new SqlCommand(Instruccion, Con);
                Cmd.Parameters.AddWithValue("@Campo", (object)Campo ?? DBNull.Value);
                Error = "";
                try
                {
                    SqlDataAdapter Datos = new SqlDataAdapter(Cmd);
                    DataTable Tabla = new DataTable();
                    Datos.Fill(Tabla);
                    // ToString turns a DBNull Valor into an empty string instead of an error.
                    return Tabla.Rows[0]["Valor"].ToString();
                }
                catch (Exception ex)
                {
                    Error = "Registro Consultado: " + ex.Message;
                    return null;
                }
            }
            else
            {
                SqlConnection Con = new SqlConnection("Server = (LocalDB)\\Selvenix; Integrated Security = true; AttachDbFileName = C:\\Selvenix\\Selvenix GARROBEX\\pelvivan_.mdf");
                SqlCommand Cmd = new SqlCommand(Instruccion, Con);
                Cmd.CommandType = CommandType.Text;
                Cmd.Parameters.AddWithValue("@Campo", (object)Campo ?? DBNull.Value);
                Error = "";
                try
                {
                    SqlDataAdapter Datos = new SqlDataAdapter(Cmd);
                    DataTable Tabla = new DataTable();
                    Datos.Fill(Tabla);
                    return Tabla.Rows[0]["Valor"].ToString();
                }
                catch (Exception ex)
                {
                    Error = "Registro Consultado: " + ex.Message;
                    return "";
                }
                finally
                {
                    Con.Close();
                    Con.Dispose();
                    Cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Does the same lookup through the SqlCommand overload and ignores Aplicacion. It returns
        /// ValorPredeterminado when the query fails or finds no row. Example: if there is no row
        /// for Campo and the default is "0", it returns "0" and Error stays empty.
        /// </summary>
        public string DatoConfiguracion(out string Error, string Campo, string ValorPredeterminado)
        {   // Retorna un Registro de la tabla de Configuraciones, o el valor predeterminado si no existe.

            // The command is built with no connection, and RegistroConsultado attaches one before
            // running it.
            SqlCommand Cmd = new SqlCommand("SELECT Valor FROM configuraciones WHERE Dato=@Campo");
            Cmd.Parameters.AddWithValue("@Campo", (object)Campo ?? DBNull.Value);
            DataTable Tabla = RegistroConsultado(out Error, Cmd);
            if (Tabla == null || Tabla.Rows.Count == 0) return ValorPredeterminado;
            return Tabla.Rows[0]["Valor"].ToString();
        }

        /// <summary>
        /// Accepts a prepared, parameterized command and sets its Connection to a new connection to
        /// the database file. The using block disposes that connection on return, but the command
        /// stays with the caller. To run Cmd again afterwards, give it a new Connection.
        /// </summary>
        public DataTable RegistroConsultado(out string Error, SqlCommand Cmd)
        {   // Función que devuelve un registro en base de datos SQL, con parámetros
            Error = "";
            using (SqlConnection Con = new SqlConnection("Server = (LocalDB)\\Selvenix; Integrated Security = true; AttachDbFileName = C:\\Selvenix\\Selvenix GARROBEX\\pelvivan_.mdf"))
            {
                Cmd.Connection = Con;
                try
                {
                    SqlDataAdapter Datos = new SqlDataAdapter(Cmd);
                    DataTable Tabla = new DataTable();
                    Datos.Fill(Tabla);
                    return Tabla;
                }
                catch (Exception ex)
                {
                    Error = "Registro Consultado: " + ex.Message;
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row as text, for queries that yield one value,
        /// such as a count or an identity. On any failure, including a result with no rows, Error
        /// is set and the result is null on the WPF branch but the literal text "Error" on the
        /// other. Example: SELECT COUNT(*) over five rows returns "5".
        /// </summary>
        public string DatoTablas(out string Error, string InstruccionSQL, params SqlParameter[] Parametros)
        {   // Función que devuelve un valor especificado.
            if (this.Aplicacion == "WPF")
            {
                SqlConnection Con = new SqlConnection("Server = (LocalDB)\\Selvenix; Integrated Security = true; AttachDbFileName = C:\\Selvenix\\Selvenix GARROBEX\\pelvivan_.mdf");
                SqlCommand Cmd = new SqlCommand(InstruccionSQL, Con);
                Cmd.Parameters.AddRange(Parametros);
                Error = "";
                try
                {
                    SqlDataAdapter Datos = new SqlDataAdapter(Cmd);
                    DataTable Tabla = new DataTable();
                    Datos.Fill(Tabla);
                    // A NULL in that cell comes back as an empty string, not as a failure.
                    return Tabla.Rows[0][0].ToString();
                }
                catch (Exception ex)
                {
                    Error = "Registro Consultado: " + ex.Message;
                    return null;
                }
            }
            else
            {
                SqlConnection Con = new SqlConnection("Server = (LocalDB)\\Selvenix; Integrated Security = true; AttachDbFileName = C:\\Selvenix\\Selvenix GARROBEX\\pelvivan_.mdf");
                SqlCommand Cmd = new SqlCommand(InstruccionSQL, Con);
                Cmd.Parameters.AddRange(Parametros);
                Cmd.CommandType = CommandType.Text;
                Error = "";
                try
                {
                    SqlDataAdapter Datos = new SqlDataAdapter(Cmd);
                    DataTable Tabla = new DataTable();
                    Datos.Fill(Tabla);
                    return Tabla.Rows[0][0].ToString();
                }
                catch (Exception ex)
                {
                    Error = "Registro Consultado: " + ex.Message;
                    return "Error";
                }
                finally
                {
                    Con.Close();
                    Con.Dispose();
                    Cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Formats with custom patterns and compares Tipo case-sensitively: Moneda gives two
        /// decimals, Cantidad none, Porcentaje one, and any other value two. No grouping or
        /// currency symbol is added, and the decimal separator follows the current culture.
        /// Example: 1234.567 gives 1234.57, 1235 and 1234.6 respectively.
        /// </summary>
        public string Formato(double Numero, string Tipo)
        {   // Le da un formato monetario, de cantidad o de porcentaje a un Double
            string Resultado = "";

            if (Tipo == "Moneda")
            {
                Resultado = String.Format("{0:0.00}", Numero);
            }
            else if (Tipo == "Cantidad")
            {
                Resultado = String.Format("{0:0}", Numero);
            }
            else if (Tipo == "Porcentaje")
            {
                Resultado = String.Format("{0:0.0}", Numero);
            }
            else
            {
                Resultado = String.Format("{0:0.00}", Numero);
            }
            return Resultado;
        }

        /// <summary>
        /// Adds a whole number of hours, read from the HorarioLocal setting, to UTC. If the setting
        /// is missing, null or not an integer, TryParse leaves ZonaHoraria at 0 and plain UTC is
        /// returned. Example: -6 at 18:00 UTC gives 12:00. A value such as 5.5 does not parse and
        /// also falls back to 0. The result keeps DateTimeKind.Utc after the shift.
        /// </summary>
        public DateTime Fecha()
        {   // Obtiene la Fecha y Hora con su Zona Horaria

            int ZonaHoraria;
            string Error;

            int.TryParse(DatoConfiguracion(out Error, "HorarioLocal"), out ZonaHoraria);
            return DateTime.UtcNow.AddHours(ZonaHoraria);
        }

        public string FechaIngles()
        {   // Retorna la fecha actual de SQL en Inglés para insert o update
            // The format is fixed and uses a 24-hour clock, so the text does not depend on the
            // FormatoFecha setting.
            return Fecha().ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Each call reads two settings: HorarioLocal through Fecha, and FormatoFecha as the
        /// pattern. When the pattern lookup fails, it yields null or an empty string, and
        /// DateTime.ToString treats both as the general format.
        /// </summary>
        public string FechaActual()
        {   // Retorna la fecha actual con su formato
            string Error = "";
            return Fecha().ToString(DatoConfiguracion(out Error, "FormatoFecha"));

        }

        /// <summary>
        /// Writes the integer part in words, followed by PESOS and the cents as two digits over
        /// 100. Example: 1234.45 gives MIL DOSCIENTOS TREINTA Y CUATRO PESOS 45/100 M.N.
        /// </summary>
        public string CantidadEnLetra(double Cantidad)
        {   // Obtiene un string de la cantidad con letras

            double Decimal;
            // The cast truncates toward zero, so 12.99 gives 12 with a fraction of about 0.99.
            long Upart = (long)Cantidad;
            Decimal = Cantidad - Upart;
            String Cantidadletra;
            Cantidadletra = NumeroAtexto(Upart);
            // Formato rounds the fraction to two places, such as 0.45 to "0.45", and Substring(2,
            // 2) takes the two digits after "0.". For 10.999 the fraction rounds to "1.00", so the
            // text reads DIEZ PESOS 00/100 and the integer part is not increased.
            Cantidadletra = Cantidadletra + " PESOS " + this.Formato(Decimal, "Moneda").Substring(2, 2) + "/100 M.N.";
            return Cantidadletra;
        }

        /// <summary>
        /// Builds the words recursively. Irregular values are fixed words, and every other value is
        /// split into a leading unit and a remainder, and each part is spelled by a recursive call.
        /// It expects zero or more. Values of 10^12 or more match no branch and return the empty
        /// string.
        /// </summary>
        protected string NumeroAtexto(long Entero)
        {   // Convierte un número a cantidad con letra
            string Resultado = "";
            if (Entero == 0)
            {
                Resultado = "CERO";
            }
            else if (Entero == 1)
            {
                Resultado = "UN";
            }
            else if (Entero == 2)
            {
                Resultado = "DOS";
            }
            else if (Entero == 3)
            {
                Resultado = "TRES";
            }
            else if (Entero == 4)
            {
                Resultado = "CUATRO";
            }
            else if (Entero == 5)
            {
                Resultado = "CINCO";
            }
            else if (Entero == 6)
            {
                Resultado = "SEIS";
            }
            else if (Entero == 7)
            {
                Resultado = "SIETE";
            }
            else if (Entero == 8)
            {
                Resultado = "OCHO";
            }
            else if (Entero == 9)
            {
                Resultado = "NUEVE";
            }
            else if (Entero == 10)
            {
                Resultado = "DIEZ";
            }
            else if (Entero == 11)
            {
                Resultado = "ONCE";
            }
            else if (Entero == 12)
            {
                Resultado = "DOCE";
            }
            else if (Entero == 13)
            {
                Resultado = "TRECE";
            }
            else if (Entero == 14)
            {
                Resultado = "CATORCE";
            }
            else if (Entero == 15)
            {
                Resultado = "QUINCE";
            }
            else if ((Entero < 20))
            {
                // Only 16 to 19 get here, since 0 to 15 are matched above. Example: 17 gives DIECI
                // plus SIETE, DIECISIETE.
                Resultado = "DIECI" + NumeroAtexto(Entero - 10);
            }
            else if (Entero == 20)
            {
                Resultado = "VEINTE";
            }
            else if (Entero < 30)
            {
                // Handles 21 to 29. Example: 21 gives VEINTIUN and 26 gives VEINTISEIS.
                Resultado = "VEINTI" + NumeroAtexto(Entero - 20);
            }
            else if (Entero == 30)
            {
                Resultado = "TREINTA";
            }
            else if (Entero == 40)
            {
                Resultado = "CUARENTA";
            }
            else if (Entero == 50)
            {
                Resultado = "CINCUENTA";
            }
            else if (Entero == 60)
            {
                Resultado = "SESENTA";
            }
            else if (Entero == 70)
            {
                Resultado = "SETENTA";
            }
            else if (Entero == 80)
            {
                Resultado = "OCHENTA";
            }
            else if (Entero == 90)
            {
                Resultado = "NOVENTA";
            }
            else if (Entero < 100)
            {
                // Integer division drops the units. Example: 47 gives CUARENTA plus " Y " plus
                // SIETE.
                Resultado = NumeroAtexto(Entero / 10 * 10) + " Y " + NumeroAtexto(Entero % 10);
            }
            else if (Entero == 100)
            {
                Resultado = "CIEN";
            }
            else if (Entero < 200)
            {
                // Example: 115 gives CIENTO QUINCE.
                Resultado = "CIENTO " + NumeroAtexto(Entero - 100);
            }
            else if ((Entero == 200) || (Entero == 300) || (Entero == 400) || (Entero == 600) || (Entero == 800))
            {
                // Joins the digit word to CIENTOS, so 200 gives DOSCIENTOS. 500, 700 and 900 are
                // irregular and listed separately below.
                Resultado = NumeroAtexto(Entero / 100) + "CIENTOS";
            }
            else if (Entero == 500)
            {
                Resultado = "QUINIENTOS";
            }
            else if (Entero == 700)
            {
                Resultado = "SETECIENTOS";
            }
            else if (Entero == 900)
            {
                Resultado = "NOVECIENTOS";
            }
            else if (Entero < 1000)
            {
                // Example: 345 gives TRESCIENTOS, a space, then CUARENTA Y CINCO.
                Resultado = NumeroAtexto(Entero / 100 * 100) + " " + NumeroAtexto(Entero % 100);
            }
            else if (Entero == 1000)
            {
                Resultado = "MIL";
            }
            else if (Entero < 2000)
            {
                // Values from 1001 to 1999 start with MIL and no UN. Example: 1500 gives MIL
                // QUINIENTOS.
                Resultado = "MIL " + NumeroAtexto(Entero % 1000);
            }
            else if (Entero < 1000000)
            {
                // The thousands count is spelled recursively, and the remainder is added only when
                // it is nonzero. Example: 21000 gives VEINTIUN MIL, and 2005 gives DOS MIL CINCO.
                Resultado = NumeroAtexto(Entero / 1000) + " MIL";
                if ((Entero % 1000) > 0)
                {
                    Resultado = Resultado + " " + NumeroAtexto(Entero % 1000);
                }
            }
            else if (Entero == 1000000)
            {
                // The trailing DE reads on into the next word, as in UN MILLON DE PESOS from
                // CantidadEnLetra.
                Resultado = "UN MILLON DE";
            }
            else if (Entero < 2000000)
            {
                // Example: 1500000 gives UN MILLON QUINIENTOS MIL.
                Resultado = "UN MILLON " + NumeroAtexto(Entero % 1000000);
            }
            else if (Entero < 1000000000000)
            {
                // MILLONES carries a trailing space. Example: 3000000 gives "TRES MILLONES DE ",
                // and 3000005 gives TRES MILLONES, two spaces, then CINCO.
                Resultado = NumeroAtexto(Entero / 1000000) + " MILLONES ";
                if ((Entero - ((Entero / 1000000) * 1000000)) > 0)
                {
                    Resultado = Resultado + " " + NumeroAtexto(Entero - ((Entero / 1000000) * 1000000));
                }
                else
                {
                    Resultado = Resultado + "DE ";
                }
            }

            return Resultado;
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes of Dato with TripleDES and returns Base64. The key is the
        /// 16-byte MD5 hash of the fixed key string, used as a two-key TripleDES key. ECB mode
        /// takes no IV, so equal inputs always give equal outputs. PKCS7 pads to a multiple of 8
        /// bytes, so a 5-byte input yields 8 bytes, which is 12 Base64 characters. Any failure,
        /// including a null Dato, returns an empty string.
        /// </summary>
        public string Encriptar(string Dato)
        {   // Función de Encriptar un registro

            try
            {
                string key = "ENCRYPTION_KEY_PLACEHOLDER";
                byte[] keyArray;
                byte[] Arreglo = System.Text.Encoding.UTF8.GetBytes(Dato);
                // Se utilizan las clases de encriptación MD5
                System.Security.Cryptography.MD5CryptoServiceProvider hashmd5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();

                // Algoritmo TripleDES
                System.Security.Cryptography.TripleDESCryptoServiceProvider tdes = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                tdes.Key = keyArray;
                tdes.Mode = System.Security.Cryptography.CipherMode.ECB;
                tdes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                System.Security.Cryptography.ICryptoTransform cTransform = tdes.CreateEncryptor();
                byte[] ArrayResultado = cTransform.TransformFinalBlock(Arreglo, 0, Arreglo.Length);
                tdes.Clear();
                // Se regresa el resultado en forma de una cadena
                return Convert.ToBase64String(ArrayResultado, 0, ArrayResultado.Length);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Reverses Encriptar, so the key string, mode and padding must match it exactly. Malformed
        /// Base64 or a failed padding check comes back as an empty string. That result looks the
        /// same as decrypting an encrypted empty string.
        /// </summary>
        public string DesEncriptar(string Dato)
        {   // Función de DesEncriptar un registro

            try
            {
                string key = "ENCRYPTION_KEY_PLACEHOLDER";
                byte[] keyArray;
                byte[] Array = Convert.FromBase64String(Dato);
                // Algortimo MD5
                System.Security.Cryptography.MD5CryptoServiceProvider hashmd5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
                // Algoritmo TripleDES
                System.Security.Cryptography.TripleDESCryptoServiceProvider tdes = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                tdes.Key = keyArray;
                tdes.Mode = System.Security.Cryptography.CipherMode.ECB;
                tdes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                System.Security.Cryptography.ICryptoTransform cTransform =
                tdes.CreateDecryptor();
                byte[] arrayResultado = cTransform.TransformFinalBlock(Array,
                0, Array.Length);
                tdes.Clear();
                string Resultado = System.Text.Encoding.UTF8.GetString(arrayResultado);
                return Resultado;
            }
            catch (Exception)
            {
                return "";
            }
        }
    
        /// <summary>
        /// Decodes the image bytes, redraws them at the requested size and returns PNG bytes. With
        /// both sizes 0 the size is kept but the image is still re-encoded as PNG. With one size 0,
        /// the other is derived by integer arithmetic to keep the aspect ratio. Example: 800x600
        /// with Ancho 400 gives Alto = 600*400/800 = 300. An empty array or any failure returns the
        /// input unchanged.
        /// </summary>
        public byte[] RedimensionarImagen(byte[] Imagen, int Ancho=0, int Alto=0)
        {   // Función de Redimensionar una Imagen

            if (Imagen.Length > 0)
            {
                try
                {
                    System.IO.MemoryStream Mem = new System.IO.MemoryStream(Imagen);
                    System.Drawing.Bitmap Img = new System.Drawing.Bitmap(Mem);

                    if (Ancho == 0 && Alto == 0)
                    {
                        Ancho = Img.Width;
                        Alto = Img.Height;
                    }
                    else if (Ancho == 0)
                    {
                        Ancho = (Img.Width * Alto) / Img.Height;
                    }
                    else if (Alto == 0)
                    {
                        // Integer division can reach 0. Example: a 1000x1 image with Ancho 100
                        // gives Alto 0, the Bitmap constructor below throws, and the catch returns
                        // the original bytes.
                        Alto = (Img.Height * Ancho) / Img.Width;
                    }

                    System.Drawing.Bitmap Destino = new System.Drawing.Bitmap(Ancho, Alto);
                    using (System.Drawing.Graphics G = System.Drawing.Graphics.FromImage(Destino))
                    {
                        G.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                        G.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        // SourceCopy replaces destination pixels rather than blending with them,
                        // so transparent source pixels stay transparent in the PNG.
                        G.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                        G.DrawImage(Img, 0, 0, Ancho, Alto);

                        using (System.IO.MemoryStream Ms = new System.IO.MemoryStream())
                        {
                            Destino.Save(Ms, System.Drawing.Imaging.ImageFormat.Png);
                            // Only the local parameter is reassigned, so the caller's original
                            // array is left as it was.
                            Imagen = Ms.ToArray();
                            Img.Dispose();
                            Destino.Dispose();
                        }
                    }

                    return Imagen;

                }
                catch
                {
                    return Imagen;
                }
            }
            else
            {
                return Imagen;
            }
        }

        /// <summary>
        /// Works like RegistroConsultado without the retries or the Aplicacion check, and takes its
        /// connection string by name from the application configuration. If the named entry is
        /// missing, the indexer returns null, and reading ConnectionString throws before the try
        /// block. That exception reaches the caller instead of Error.
        /// </summary>
        public DataTable RegistroConsultadoCorte(out string Error, string InstruccionSQL, string Servidor = "")
        {   // Función que devuelve un registro en base de datos SQL

            string ConnSql = "connBDopravy01";

            
            // Matching is exact and case-sensitive. Any other value, including empty, selects the
            // default entry.
            if (Servidor == "opravymx") ConnSql = "connBDopravy01Mx";
            else if (Servidor == "opravypro") ConnSql = "connBDopravy01Pro";

            SqlConnection Con = new SqlConnection(ConfigurationManager.ConnectionStrings[ConnSql].ConnectionString);
            SqlCommand Cmd = new SqlCommand(InstruccionSQL, Con);
            Cmd.CommandType = CommandType.Text;
            Error = "";
            try
            {
                SqlDataAdapter Datos = new SqlDataAdapter(Cmd);
                DataTable Tabla = new DataTable();
                Datos.Fill(Tabla);
                return Tabla;
            }
            catch (Exception ex)
            {
                Error = "Registro Consultado: " + ex.Message;
                return null;
            }
            finally
            {
                Con.Close();
                Con.Dispose();
                Cmd.Dispose();
            }
        }

        /// <summary>
        /// Runs a modifying statement against the configured server. Tabla starts empty and nothing
        /// changes it before the check, so success returns the empty string, the same value a
        /// failure returns. Error is the only way to tell them apart.
        /// </summary>
        public string RegistroModificadoCorte(out string Error, string InstruccionSQL, string Servidor="")
        {   // Función que Inserta, Modifica o Elimina un registro en base de datos SQL

            string ConnSql = "connBDopravy01";

            if (Servidor == "opravymx") ConnSql = "connBDopravy01Mx";
            else if (Servidor == "opravypro") ConnSql = "connBDopravy01Pro";

            SqlConnection Con = new SqlConnection(ConfigurationManager.ConnectionStrings[ConnSql].ConnectionString);
            SqlCommand Cmd = new SqlCommand(InstruccionSQL, Con);
            Cmd.CommandType = CommandType.Text;
            Error = "";
            string Tabla = "";
            try
            {
                Con.Open();
                Cmd.ExecuteNonQuery();

                if (Tabla != "") Tabla = DatoTablas(out Error, "SELECT IDENT_CURRENT('" + Tabla.Replace("'", "''") + "')");
                return Tabla;

            }
            catch (Exception ex)
            {
                Error = "Registro Modificado: " + ex.Message;
                return "";
            }
            finally
            {
                Con.Close();
                Con.Dispose();
                Cmd.Dispose();
            }
        }

    }
}
