/*
 * Builds SQL text for catalog screens. One method bulk-updates a single column to one value across
 * many customer, supplier, address or article records. Another builds a WHERE fragment that
 * matches every search word inside each filter column, and a third appends an OFFSET/FETCH clause
 * for paging. ModificacionMasiva checks column names with NombreColumna and re-quotes the code
 * list with ListaCodigos before concatenating the statement, which then runs through the shared
 * Funcion object. The listing helpers only return text for callers to assemble, with paging last
 * because SQL Server requires OFFSET/FETCH to follow ORDER BY. Small Codigo/Descripcion classes
 * and a customer form model follow.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;

namespace DrasaLor.clsSelvenix
{
    public partial class clsCatalogos : System.Web.UI.Page
    {
        /// <summary>
        /// Data-access object used here for the current date and to run the finished UPDATE.
        /// </summary>
        private clsAccesoDatos Funcion = new clsAccesoDatos();

        /// <summary>
        /// On success Error stays empty; any exception, including an invalid column name from
        /// NombreColumna or a missing '-' in a unit value, ends up as "Modificacion masiva: " plus
        /// its message. Codigos is a list joined by the three characters ',' such as A1','O'Neil,
        /// which becomes IN('A1','O''Neil').
        /// </summary>
        public void ModificacionMasiva(out string Error, string Codigos, string Campo, string Valor, string CampoReferencia, string Tabla, string UsuarioCreacion)
        {
            clsAccesoDatosGeneral AccesoWEB = new clsAccesoDatosGeneral();
            Error = "";
            Instruccion = "";
            string Descripcion = "";
            // The audit user is the caller's UsuarioCreacion, and the date text comes from
            // Funcion.FechaActual.
            string UsuarioModificacion = UsuarioCreacion;
            string FechaModificacion = Funcion.FechaActual();

            try
            {
                // Validation runs inside the try, so bad input is reported through Error instead
                // of propagating to the caller.
                Campo = NombreColumna(Campo);
                CampoReferencia = NombreColumna(CampoReferencia);
                Codigos = ListaCodigos(Codigos);

                // Only quotes are doubled; a null Valor concatenates as nothing, so the column is
                // set to ''.
                if (Valor != null)
                    Valor = Valor.Replace("'", "''");

                // The address variants update alias d joined to its parent c, so Campo and
                // CampoReferencia must carry prefixes such as d.Calle or c.Codigo. For "clientes"
                // and "proveedores" there is no alias, so "c." is stripped from Campo, but
                // CampoReferencia is used as given. Any other Tabla leaves Instruccion as "" when
                // it reaches RegistroModificado.
                if (Tabla == "clientesd")
                    Instruccion = "UPDATE d SET " + Campo + "='" + Valor + "', d.UsuarioModificacion='" + UsuarioModificacion + "', d.FechaModificacion='" + FechaModificacion + "' FROM [Tabla]clientesdireccion d INNER JOIN [Tabla]clientes c ON c.Codigo=d.CodigoCliente WHERE " + CampoReferencia + " IN('" + Codigos + "')";
                else if (Tabla == "proveedoresd")
                    Instruccion = "UPDATE d SET " + Campo + "='" + Valor + "', d.UsuarioModificacion='" + UsuarioModificacion + "', d.FechaModificacion='" + FechaModificacion + "' FROM [Tabla]proveedoresdireccion d INNER JOIN [Tabla]proveedores c ON c.Codigo=d.CodigoProveedor WHERE " + CampoReferencia + " IN('" + Codigos + "')";
                else if (Tabla == "clientes")
                    Instruccion = "UPDATE [Tabla]" + Tabla + " SET " + Campo.Replace("c.", "") + "='" + Valor + "', UsuarioModificacion='" + UsuarioModificacion + "', FechaModificacion='" + FechaModificacion + "'  WHERE " + CampoReferencia + " IN('" + Codigos + "')";
                else if (Tabla == "proveedores")
                    Instruccion = "UPDATE [Tabla]" + Tabla + " SET " + Campo.Replace("c.", "") + "='" + Valor + "', UsuarioModificacion='" + UsuarioModificacion + "', FechaModificacion='" + FechaModificacion + "'  WHERE " + CampoReferencia + " IN('" + Codigos + "')";
                else if (Tabla == "articulos")
                {
                    // Unit fields take Valor as "code-description". For example, "KG-Kilo" writes
                    // KG to Campo and Kilo to Campo+"Descripcion". Text after a second '-' is
                    // dropped, and with no '-' Partes[1] throws and the exception is caught.
                    if (Campo.Contains("UnidadMedidaPieza"))
                    {
                        string[] Partes = Valor.Split('-');
                        Instruccion = "UPDATE [Tabla]" + Tabla + " SET " + Campo + "='" + Partes[0] + "', " + Campo + "Descripcion='" + Partes[1] + "', UsuarioModificacion='" + UsuarioModificacion + "', FechaModificacion='" + FechaModificacion + "'  WHERE " + CampoReferencia + " IN('" + Codigos + "')";
                    }
                    else if (Campo == "ClaveProdServ")
                    {
                        // The description is looked up by code in CatalogosSAT through the general
                        // data-access class, not the company-prefixed [Tabla] tables. A null
                        // result is stored as an empty description.
                        Descripcion = AccesoWEB.DatoTablas(out Error, "SELECT Descripcion FROM CatalogosSAT WHERE NombreCatalogo='claveprodserv' AND Codigo='" + Valor + "'");
                        Instruccion = "UPDATE [Tabla]" + Tabla + " SET " + Campo + "='" + Valor + "', " + Campo + "Descripcion='" + (Descripcion ?? "").Replace("'", "''") + "', UsuarioModificacion='" + UsuarioModificacion + "', FechaModificacion='" + FechaModificacion + "'  WHERE " + CampoReferencia + " IN('" + Codigos + "')";
                    }
                    else
                        Instruccion = "UPDATE [Tabla]" + Tabla + " SET " + Campo + "='" + Valor + "', UsuarioModificacion='" + UsuarioModificacion + "', FechaModificacion='" + FechaModificacion + "'  WHERE " + CampoReferencia + " IN('" + Codigos + "')";
                }
                Funcion.RegistroModificado(Instruccion, "", "");
            }
            catch (Exception e)
            {
                Error = "Modificacion masiva: " + e.Message;
            }
        }

        /// <summary>
        /// Accepts one or more word-character segments separated by dots. "Codigo" and
        /// "d.CodigoPostal" pass, while null, empty, "a b" or "x," throw ArgumentException.
        /// </summary>
        private static string NombreColumna(string nombre)
        {
            if (string.IsNullOrEmpty(nombre) || !Regex.IsMatch(nombre, @"^\w+(\.\w+)*$"))
                throw new ArgumentException("Nombre de columna no valido: " + nombre);
            return nombre;
        }

        /// <summary>
        /// Splits on the ',' separator, doubles quotes inside each code and rejoins. A null list
        /// becomes "", which yields IN('').
        /// </summary>
        private static string ListaCodigos(string codigos)
        {
            if (codigos == null)
                return "";
            return string.Join("','", codigos.Split(new[] { "','" }, StringSplitOptions.None).Select(c => c.Replace("'", "''")));
        }

        /// <summary>
        /// Filtros is a comma-separated column list and Buscar a space-separated word list. A
        /// column matches only if it contains every word (AND), and any matching column qualifies
        /// (OR). For example, "Codigo,Nombre" with "ab cd" gives " (Codigo LIKE '%ab%' AND Codigo
        /// LIKE '%cd%')  OR ( Nombre LIKE '%ab%' AND Nombre LIKE '%cd%') ". If either input is
        /// empty the result is "". The incoming Condicion2 value is discarded.
        /// </summary>
        public void CondicionListado(out string Condicion, string Filtros, string Buscar, string Condicion2 = "")
        {
            Condicion = "";

            if (!string.IsNullOrEmpty(Filtros) && !string.IsNullOrEmpty(Buscar))
            {

                string[] datos = Filtros.Split(',');

                // Consecutive spaces produce empty words, which become LIKE '%%'.
                string[] valores = Buscar.Split(' ');

                for (int i = 0; i < datos.Length; i++)
                {
                    Condicion2 = "";
                    for (int j = 0; j < valores.Length; j++)
                    {
                        if (Condicion2 == "")
                            Condicion2 = datos[i] + " LIKE '%" + valores[j].Replace("'", "''") + "%'";
                        else
                            Condicion2 = Condicion2 + " AND " + datos[i] + " LIKE '%" + valores[j].Replace("'", "''") + "%'";
                    }
                    if (Condicion != "")
                        Condicion = Condicion + " OR ( " + Condicion2 + ") ";
                    else
                        Condicion = Condicion + " (" + Condicion2 + ") ";
                }

            }
        }

        /// <summary>
        /// Pages are 1-based. With Limite 20, page "3" appends OFFSET 40 ROWS FETCH NEXT 20 ROWS
        /// ONLY; and page "1" appends OFFSET 0. A Limite of 0 or less, or a page below 1, returns
        /// the statement unchanged. A non-numeric page throws FormatException from Convert.ToInt32.
        /// </summary>
        public string PaginacionListado(string Instruccion, int Limite, string Paginacion)
        {
            if (Limite > 0)
            {
                if(Paginacion == "1")
                    Instruccion = Instruccion + " OFFSET 0 ROWS FETCH NEXT " + Limite + " ROWS ONLY";
                else if(Convert.ToInt32(Paginacion) > 1)
                    Instruccion = Instruccion + " OFFSET " + ((Convert.ToInt32(Paginacion) - 1) * Limite) + " ROWS FETCH NEXT " + Limite + " ROWS ONLY; ";
            }
            return Instruccion;
        }

    }


    /// <summary>
    /// Plain code/description pair; Paises, EntidadFederativa, Municipio, Localidad and UsoCfdi
    /// have the same two properties.
    /// </summary>
    public class FormasDePago
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
    }

    public class Paises
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
    }

    public class EntidadFederativa
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
    }

    public class Municipio
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
    }

    public class Localidad
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
    }

    public class UsoCfdi
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
    }

    /// <summary>
    /// Customer form model that mixes single header values with string and int arrays. Only Codigo
    /// and NombreEmpresa are marked Required, so DataAnnotations validation reports "Obligatorio*"
    /// for them alone.
    /// </summary>
    public class ClientesDirecciones
    {
       
        public int NoDireccion { get; set; }


        public int[] Id { get; set; }

        public string[] Sucursal { get; set; }

        public string[] CodigoCliente { get; set; }

        public string[] Rfc { get; set; }

        public string[] NumRegIdTrib { get; set; }

        public string[] RazonSocial { get; set; }

        public string[] Calle { get; set; }

        public string[] NoExterior { get; set; }
        public string[] NoInterior { get; set; }

        public string[] Colonia { get; set; }
        public string[] Localidad { get; set; }
        public string[] UsosdelCfdi { get; set; }
        public string[] Referencia { get; set; }
        public string[] Municipio { get; set; }
        public string[] EntidadFederativa { get; set; }
        public string[] Pais { get; set; }
        public string[] CodigoPostal { get; set; }

        public string[] TelefonoD { get; set; }
        public string[] CelularD { get; set; }
        public string[] CorreoD { get; set; }

        public string[] CodigoVendedor { get; set; }
        public string[] CodigoRuta { get; set; }
        public string[] DiaVisita { get; set; }

        public string[] FormaPago { get; set; }
        
        public string[] VarFormaPago { get; set; }
        public string[] NumCtaPago { get; set; }

        public string[] CodigoMoneda { get; set; }
        
        public string[] CuentaContable { get; set; }

        public string[] Banco { get; set; }

        public string FechaCreacion { get; set; }

        public string UsuarioCreacion { get; set; }

        public string FechaModificacion { get; set; }

        public string UsuarioModificacion { get; set; }

        [Required(ErrorMessage = "Obligatorio*")]
        public string Codigo { get; set; }

        public string VarCodigo { get; set; }

        public string CodigoAleatorio { get; set; }

        [Required(ErrorMessage = "Obligatorio*")]
        public string NombreEmpresa { get; set; }

        public string Telefono { get; set; }

        public string Celular { get; set; }

        public string Correo { get; set; }

        public string PrecioPreferente { get; set; }

        public string ListaPreferente { get; set; }

        public string MetodoDePago { get; set; }

        public int DiasCredito { get; set; }

        public decimal LimiteCredito { get; set; }

        public bool NotificarActividad { get; set; }

        public bool NotificarFinanzas { get; set; }

        public string Adicional1 { get; set; }

        public string Adicional2 { get; set; }

        public string Adicional3 { get; set; }

        public string Adicional4 { get; set; }

        public string Adicional5 { get; set; }

        public string Estado { get; set; }

        public string RazonSocialCliente { get; set; }

        public string CalleCliente { get; set; }

        public string NoInteriorCliente { get; set; }

        public string NoExteriorCliente { get; set; }

        public string CodigoMonedaCliente { get; set; }

        public string TipoCambio { get; set; }

        public string FormaPagoCliente { get; set; }

        public string SucursalCliente { get; set; }

        public string Cuenta { get; set; }

        public string UsoDelCfdi { get; set; }

        public object Datos { get; set; }

    }
}
