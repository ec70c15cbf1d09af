using System;
using System.Data;
using System.Data.SqlClient;

namespace DrasaLor.clsSelvenix
{
    // Ejecuta instrucciones con parámetros en la base de la empresa conectada,
    // con la misma cadena de conexión y el mismo [Tabla] que clsAccesoDatos.
    static class clsConsultasParametros
    {
        //Metodo que regresa una tabla
        public static DataTable Consultar(out string Error, string InstruccionSQL, params SqlParameter[] Parametros)
        {
            clsAccesoDatos Funcion = new clsAccesoDatos();
            DataTable tabla = new DataTable();
            Error = "";

            using (SqlConnection con = new SqlConnection(Funcion.ConexionBD()))
            using (SqlCommand cmd = new SqlCommand(InstruccionSQL.Replace("[Tabla]", Funcion.Codigo), con))
            {
                cmd.Parameters.AddRange(Parametros);
                try
                {
                    SqlDataAdapter ada = new SqlDataAdapter(cmd);
                    ada.Fill(tabla);
                }
                catch (Exception e)
                {
                    Error = e.Message;
                }
            }
            return tabla;
        }

        //Metodo que regresa el primer dato de la consulta, vacío si no hay registros
        public static string Dato(out string Error, string InstruccionSQL, params SqlParameter[] Parametros)
        {
            DataTable tabla = Consultar(out Error, InstruccionSQL, Parametros);
            if (tabla.Rows.Count == 0) return "";
            return tabla.Rows[0][0].ToString();
        }

        //Metodo que ejecuta una modificación y regresa el error, vacío si no lo hubo
        public static string Modificar(string InstruccionSQL, params SqlParameter[] Parametros)
        {
            clsAccesoDatos Funcion = new clsAccesoDatos();

            using (SqlConnection con = new SqlConnection(Funcion.ConexionBD()))
            using (SqlCommand cmd = new SqlCommand(InstruccionSQL.Replace("[Tabla]", Funcion.Codigo), con))
            {
                cmd.Parameters.AddRange(Parametros);
                try
                {
                    con.Open();
                    cmd.ExecuteNonQuery();
                    return "";
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }
        }

        //Metodo que agrega un registro (Id vacío) o modifica el registro con ese Id, campo por campo
        public static string Guardar(string Tabla, string Id, string[] Campos, object[] Valores)
        {
            SqlParameter[] Parametros = new SqlParameter[Campos.Length + 1];
            string[] Asignaciones = new string[Campos.Length];
            for (int i = 0; i < Campos.Length; i++)
            {
                Parametros[i] = new SqlParameter("@" + Campos[i], Valores[i] ?? "");
                Asignaciones[i] = Campos[i] + "=@" + Campos[i];
            }
            Parametros[Campos.Length] = new SqlParameter("@Id", Id);

            if (Id == "")
                return Modificar("INSERT INTO [Tabla]" + Tabla + " (" + string.Join(",", Campos) + ") VALUES (@" + string.Join(",@", Campos) + ")", Parametros);
            else
                return Modificar("UPDATE [Tabla]" + Tabla + " SET " + string.Join(",", Asignaciones) + " WHERE Id=@Id", Parametros);
        }

        //Parámetros en pares nombre, valor; un valor nulo va como texto vacío, igual que al concatenarlo
        public static SqlParameter[] Parametros(params object[] NombresValores)
        {
            SqlParameter[] Lista = new SqlParameter[NombresValores.Length / 2];
            for (int i = 0; i < Lista.Length; i++)
            {
                object Valor = NombresValores[2 * i + 1];
                Lista[i] = new SqlParameter((string)NombresValores[2 * i], Valor == null || Valor is DBNull ? "" : Valor);
            }
            return Lista;
        }

        //Cantidad o importe escrito como texto para un parámetro; vacío cuenta como cero
        public static decimal Numero(string Valor)
        {
            return string.IsNullOrEmpty(Valor) ? 0 : Convert.ToDecimal(Valor);
        }
    }
}
