using System;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace DrasaLor.clsSelvenix
{
    // Folios y códigos consecutivos o aleatorios de las tablas de la empresa.
    public class clsFolios
    {
        private string Instruccion;

        //Metodo que regresa el siguiente folio/código de una tabla: toma el último según OrdenarPor
        //(descendente, o NombreCampo si viene vacío; en el mismo segundo de FechaCreacion gana el folio mayor)
        //con las condiciones indicadas y le suma uno.
        //CondicionExtra se agrega tal cual (" AND ..."), Condicion se agrega entre paréntesis,
        //Serie deja solo los folios que empiezan con ella y Prefijo va antes del folio nuevo.
        public string Consecutivo(string NombreTabla, string NombreCampo, string OrdenarPor, string CondicionExtra = "", string Serie = "",
            string Condicion = "", string Prefijo = "", string CodigoEmpresa = "")
        {
            string Error = "";
            if (OrdenarPor == "") OrdenarPor = NombreCampo;

            Instruccion = "SELECT TOP 1 " + NombreCampo + " FROM [Tabla]" + NombreTabla + " WHERE 1=1 " + CondicionExtra;
            if (Serie != "") Instruccion += " AND " + NombreCampo + " LIKE @Serie + '%'";
            if (Condicion != "") Instruccion += " AND (" + Condicion + ")";
            Instruccion += " ORDER BY " + OrdenarPor + " DESC";
            if (OrdenarPor.Contains("FechaCreacion")) Instruccion += ", LEN(" + NombreCampo + ") DESC, " + NombreCampo + " DESC";

            string Ultimo = clsConsultasParametros.Dato(out Error, Instruccion, new SqlParameter("@Serie", Serie));
            if (Error != "") throw new Exception(Error);

            if (Ultimo == "") Ultimo = Serie + "0";
            return Prefijo + SiguienteNumero(Ultimo);
        }

        //Metodo que regresa el siguiente folio de una tabla en orden numérico (los más largos primero)
        public string ConsecutivoFolio(string NombreTabla, string NombreCampo, string OrdenarPor = "", string Serie = "", string Condicion = "", string CodigoEmpresa = "")
        {
            if (OrdenarPor == "") OrdenarPor = "LEN(" + NombreCampo + ") DESC, " + NombreCampo;
            return Consecutivo(NombreTabla, NombreCampo, OrdenarPor, "", Serie, Condicion, "", CodigoEmpresa);
        }

        //Metodo que regresa la serie del último documento registrado en la tabla
        public string SerieDocumento(string NombreTabla, string CodigoEmpresa)
        {
            string Error = "";
            Instruccion = "SELECT TOP 1 Serie FROM [Tabla]" + NombreTabla + " WHERE Folio NOT LIKE '%x_x%' ORDER BY Id DESC";
            string Serie = clsConsultasParametros.Dato(out Error, Instruccion);
            if (Error != "") throw new Exception(Error);
            return Serie;
        }

        //Metodo que genera un código aleatorio de letras mayúsculas y números de la longitud indicada
        public string CodigoAleatorio(out string Codigo, int Longitud, string CodigoEmpresa = "")
        {
            const string Caracteres = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            byte[] Aleatorios = new byte[Longitud];
            using (RNGCryptoServiceProvider Generador = new RNGCryptoServiceProvider())
                Generador.GetBytes(Aleatorios);

            char[] Letras = new char[Longitud];
            for (int i = 0; i < Longitud; i++)
                Letras[i] = Caracteres[Aleatorios[i] % Caracteres.Length];

            Codigo = new string(Letras);
            return Codigo;
        }

        //Suma uno a los dígitos finales del folio y conserva lo que va antes (la serie) y sus ceros.
        //Quita la marca TMP de los folios locales que aún no se suben: quien la necesita la vuelve a poner.
        //Ejemplos: "A0099" -> "A0100", "TMP15" -> "16", "A" -> "A1".
        internal static string SiguienteNumero(string Ultimo)
        {
            Ultimo = Ultimo.Replace("TMP", "").Trim();
            int Inicio = Ultimo.Length;
            while (Inicio > 0 && char.IsDigit(Ultimo[Inicio - 1])) Inicio--;

            string Serie = Ultimo.Substring(0, Inicio);
            string Digitos = Ultimo.Substring(Inicio);
            if (Digitos == "") return Serie + "1";

            string Numero = (decimal.Parse(Digitos) + 1).ToString();
            return Serie + Numero.PadLeft(Digitos.Length, '0');
        }
    }
}
