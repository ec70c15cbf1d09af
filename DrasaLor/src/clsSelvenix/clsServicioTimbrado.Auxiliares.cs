using System;
using System.Data;
using System.Data.SqlClient;

namespace DrasaLor.clsSelvenix
{
    // Parte de clsServicioTimbrado con el registro de la empresa autenticada y los apoyos que usan las demás partes:
    // folios, cifrado, correo, consulta de tablas y serialización de respuestas.
    public partial class clsServicioTimbrado : System.Web.UI.Page
    {
        //Registro de empresas y usuarios del usuario autenticado (Usuario, NombreBD, ServicioContratado...)
        DataTable dtbEmpresa;

        //Metodo que genera un código aleatorio de la longitud indicada
        protected string CodigoAleatorio(out string Codigo, int Longitud)
        {
            return new clsFolios().CodigoAleatorio(out Codigo, Longitud, Empresa);
        }

        //Metodo que regresa el siguiente folio de la tabla de la empresa autenticada, tomando el último según Orden
        protected string Consecutivo(string NombreTabla, string NombreCampo, string Orden)
        {
            string Ultimo = DatoTablas("SELECT TOP 1 " + NombreCampo + " FROM [Tabla]" + NombreTabla + " ORDER BY " + Orden + " DESC");
            return clsFolios.SiguienteNumero(Ultimo);
        }

        protected string Encriptar(string Dato)
        {
            return new clsAccesoDatos().Encriptar(Dato);
        }

        protected string DesEncriptar(string Dato)
        {
            return new clsAccesoDatos().DesEncriptar(Dato);
        }

        protected string SeleccionarServidorCorrero()
        {
            return new clsAccesoDatos().SeleccionarServidorCorrero();
        }

        protected void ServidorCorreo2(string ServidorUtilizar, out string emailSmtpHost, out string emailSmtpUsername, out string emailSmtpPassword)
        {
            new clsAccesoDatos().ServidorCorreo2(ServidorUtilizar, out emailSmtpHost, out emailSmtpUsername, out emailSmtpPassword);
        }

        //Metodo que llena una tabla con la instrucción en la conexión indicada; con error regresa la tabla vacía
        protected DataTable TablaConsultada(out string Error, string InstruccionSQL, SqlConnection Conexion)
        {
            DataTable Tabla = new DataTable();
            Error = "";
            try
            {
                SqlDataAdapter Adaptador = new SqlDataAdapter(InstruccionSQL, Conexion);
                Adaptador.Fill(Tabla);
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
            finally
            {
                Conexion.Close();
                Conexion.Dispose();
            }
            return Tabla;
        }

        //Metodo que convierte el texto de la respuesta a Base64 (UTF-8), como lo lee el programa que descarga
        protected string SerializacionTexto(out string Error, string Texto)
        {
            Error = "";
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Texto));
        }
    }
}
