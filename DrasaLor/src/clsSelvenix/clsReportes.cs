using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Microsoft.Reporting.WebForms;

namespace DrasaLor.clsSelvenix
{
    // Reportes del catálogo [Tabla]reportes con sus campos en [Tabla]reportescampos.
    public class clsReportes
    {
        private string Instruccion;

        //Metodo que arma el LocalReport de un reporte del catálogo con el rango de fechas, los criterios, el orden y el agrupado
        //que elige el usuario. Los Id* , OrdenarPor y AgruparPor son el Id o el CodigoCampo de un campo del reporte.
        public LocalReport CrearLocalReport(string CodigoReporte, string IdCondicionFecha, string FechaInicio, string FechaFin, string IdCondicion1,
            string Criterio1, string Valor1, string IdCondicion2, string Criterio2, string Valor2, string IdValor, string Valor3, string OrdenarPor,
            string FormaOrdenar, string AgruparPor, string Archivo, string CodigoEmpresa, string Usuario)
        {
            string Error = "";
            LocalReport Reporte = new LocalReport();

            DataTable Catalogo = clsConsultasParametros.Consultar(out Error, "SELECT * FROM [Tabla]reportes WHERE Codigo=@Codigo", new SqlParameter("@Codigo", CodigoReporte));
            if (Error != "") throw new Exception(Error);
            DataTable Campos = clsConsultasParametros.Consultar(out Error, "SELECT * FROM [Tabla]reportescampos WHERE CodigoReporte=@Codigo", new SqlParameter("@Codigo", CodigoReporte));
            if (Error != "") throw new Exception(Error);

            List<SqlParameter> Parametros = new List<SqlParameter>();
            string Condicion = "";
            string Campo = NombreCampo(Campos, IdCondicionFecha);
            if (Campo != "" && FechaInicio != "" && FechaFin != "")
            {
                Condicion += " AND " + Campo + " BETWEEN @FechaInicio AND @FechaFin";
                Parametros.Add(new SqlParameter("@FechaInicio", FechaInicio));
                Parametros.Add(new SqlParameter("@FechaFin", FechaFin));
            }
            Condicion += Criterio(Parametros, "@Valor1", NombreCampo(Campos, IdCondicion1), Criterio1, Valor1);
            Condicion += Criterio(Parametros, "@Valor2", NombreCampo(Campos, IdCondicion2), Criterio2, Valor2);
            Condicion += Criterio(Parametros, "@Valor3", NombreCampo(Campos, IdValor), "=", Valor3);

            //El agrupado deja juntos los renglones de cada grupo, y dentro de él va el orden elegido
            List<string> Orden = new List<string>();
            if (NombreCampo(Campos, AgruparPor) != "") Orden.Add(NombreCampo(Campos, AgruparPor));
            if (NombreCampo(Campos, OrdenarPor) != "") Orden.Add(NombreCampo(Campos, OrdenarPor) + (FormaOrdenar.ToUpper().StartsWith("DESC") ? " DESC" : " ASC"));

            Instruccion = "SELECT * FROM (" + Catalogo.Rows[0]["Reporte"].ToString() + ") R WHERE 1=1" + Condicion;
            if (Orden.Count > 0) Instruccion += " ORDER BY " + string.Join(", ", Orden);

            DataTable Datos = clsConsultasParametros.Consultar(out Error, Instruccion, Parametros.ToArray());
            if (Error != "") throw new Exception(Error);
            Datos.TableName = "Reporte";

            if (!System.IO.Path.HasExtension(Archivo)) Archivo += ".rdlc";
            Reporte.ReportPath = System.IO.Path.Combine("C:\\Selvenix\\Selvenix GARROBEX\\impresiones", Archivo);
            Reporte.DataSources.Add(new ReportDataSource(Datos.TableName, Datos));

            if (Catalogo.Rows[0]["SubReporte"].ToString() != "")
            {
                DataTable SubDatos = clsConsultasParametros.Consultar(out Error, Catalogo.Rows[0]["SubReporte"].ToString());
                if (Error != "") throw new Exception(Error);
                Reporte.DataSources.Add(new ReportDataSource("SubReporte", SubDatos));
            }
            return Reporte;
        }

        //Nombre del campo del reporte por su Id o CodigoCampo; vacío si no es un campo del reporte
        private static string NombreCampo(DataTable Campos, string Id)
        {
            if (string.IsNullOrEmpty(Id)) return "";
            foreach (DataRow Campo in Campos.Rows)
                if (Campo["Id"].ToString() == Id || Campo["CodigoCampo"].ToString() == Id)
                    return Campo["NombreCampo"].ToString();
            return "";
        }

        //Condición de un criterio del usuario: el operador solo puede ser uno de los de comparación
        private static string Criterio(List<SqlParameter> Parametros, string Nombre, string Campo, string Operador, string Valor)
        {
            if (Campo == "" || string.IsNullOrEmpty(Valor)) return "";
            if (Operador == "Contiene" || Operador == "LIKE")
            {
                Parametros.Add(new SqlParameter(Nombre, "%" + Valor + "%"));
                return " AND " + Campo + " LIKE " + Nombre;
            }
            if (Array.IndexOf(new[] { "=", "<>", ">", "<", ">=", "<=" }, Operador) < 0) Operador = "=";
            Parametros.Add(new SqlParameter(Nombre, Valor));
            return " AND " + Campo + " " + Operador + " " + Nombre;
        }
    }
}
