using System;
using System.Data;
using System.Data.SqlClient;

namespace DrasaLor.clsSelvenix
{
    // Empresas emisoras de los CFDI.
    public class clsEmpresas
    {
        //Metodo que regresa el registro de empresas del emisor (sin emisor, el de la empresa; sin empresa, el de la sesion)
        public DataTable Seleccionar(string CodigoEmisor, string CodigoEmpresa)
        {
            string Error = "";
            string Codigo = string.IsNullOrEmpty(CodigoEmisor) ? CodigoEmpresa : CodigoEmisor;
            if (string.IsNullOrEmpty(Codigo)) Codigo = PelviVan.App.SessionCodigo;

            DataTable tabla = clsConsultasParametros.Consultar(out Error, "SELECT * FROM empresas WHERE Codigo=@Codigo", new SqlParameter("@Codigo", Codigo));
            if (Error != "") throw new Exception(Error);
            return tabla;
        }
    }
}
