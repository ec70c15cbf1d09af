/*
 * Writes one activity-log row from five caller strings plus a timestamp from
 * clsAccesoDatos.FechaActual. It doubles single quotes in each string before putting it into the
 * INSERT text, then runs the statement through RegistroModificado.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Data.OleDb;
using System.Web.Security;
using System.Web.UI;

namespace DrasaLor.clsSelvenix
{
    public class clsRegistroActividades
    {
        private string Instruccion;

        /// <summary>
        /// Any failure from the write is rethrown as a new Exception that keeps only the original
        /// message, so the stack trace and inner exception are lost.
        /// </summary>
        public void Agregar(string IdObjeto, string Objeto, string Actividad, string Usuario, string Referencia)
        {
            clsAccesoDatos Funcion = new clsAccesoDatos();
            Instruccion = "INSERT INTO [Tabla]registroactividades (IdObjeto, Objeto, Actividad, Usuario, Referencia, Fecha) VALUES ('"
                + Escapar(IdObjeto) + "', '"
                + Escapar(Objeto) + "', '"
                + Escapar(Actividad) + "', '"
                + Escapar(Usuario) + "', '"
                + Escapar(Referencia) + "', '"
                + Funcion.FechaActual() + "')";
            try
            {
                Funcion.RegistroModificado(Instruccion, "registroactividades");
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Doubling apostrophes keeps a value such as O'Brien inside its quoted literal as
        /// O''Brien. A null value is returned unchanged, and null concatenates as empty text.
        /// </summary>
        private static string Escapar(string Texto)
        {
            return Texto == null ? Texto : Texto.Replace("'", "''");
        }
    }
}
