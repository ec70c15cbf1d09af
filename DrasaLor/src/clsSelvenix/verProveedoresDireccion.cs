/*
 * Plain data holders for provider records. Proveedores holds one provider with its main address,
 * billing and currency details, and requires Codigo and NombreEmpresa. ProveedoresDirecciones
 * keeps a provider's addresses as one array per column, plus audit fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Required marks Codigo and NombreEmpresa; validation built on DataAnnotations reports "Este
    /// dato es obligatorio*" when either is empty. All other properties are optional.
    /// </summary>
    public class Proveedores
    {
        public int Id { set; get; }
        [Required(ErrorMessage = "Este dato es obligatorio*")]
        public String Codigo { get; set; }
        public String VarCodigo { get; set; }
        public String CodigoAleatorio { get; set; }
        [Required(ErrorMessage = "Este dato es obligatorio*")]
        public String NombreEmpresa { get; set; }
        public String Telefono { get; set; }
        public String Celular { get; set; }
        public String Correo { get; set; }
        public String PrecioPreferente { get; set; }
        public String ListaPreferente { get; set; }
        public String MetodoDePago { get; set; }
        /// <summary>
        /// DiasCredito and LimiteCredito are value types, so a missing value reads as 0 rather than
        /// null.
        /// </summary>
        public int DiasCredito { get; set; }
        public decimal LimiteCredito { get; set; }
        public Boolean NotificarActividad { get; set; }
        public Boolean NotificarFinanzas { get; set; }
        public String Adicional1 { get; set; }
        public String Adicional2 { get; set; }
        public String Adicional3 { get; set; }
        public String Adicional4 { get; set; }
        public String Adicional5 { get; set; }
        public String Estado { set; get; }
        public String FechaCreacion { set; get; }
        public String UsuarioCreacion { set; get; }
        public String FechaModificacion { set; get; }
        public String UsuarioModificacion { set; get; }
        //DE LA TABLA  - PROVEEDORES DIRECCION
        public String RazonSocial { get; set; }
        public String Calle { get; set; }
        public String NoInterior { get; set; }
        public String NoExterior { get; set; }
        public String CodigoMoneda { get; set; }
        public String TipoCambio { get; set; }
        public String FormaPago { get; set; }
        public String Sucursal { get; set; }
        public String Cuenta { get; set; }
        public String UsoDelCfdi { get; set; }
    }
    /// <summary>
    /// Every address column is an array, so one instance can carry several addresses as separate
    /// columns of values. NoDireccion is a single integer beside those arrays.
    /// </summary>
    public class ProveedoresDirecciones
    {
        //DE LA TABLA  - PROVEEDORES DIRECCION
        public int NoDireccion { get; set; }
        public int[] Id { get; set; }
        public String[] Sucursal { get; set; }
        public String[] CodigoProveedor { get; set; }
        public String[] Rfc { get; set; }
        public String[] NumRegIdTrib { get; set; }
        public String[] RazonSocial { get; set; }
        public String[] Calle { get; set; }
        public String[] NoExterior { get; set; }
        public String[] NoInterior { get; set; }
        public String[] Colonia { get; set; }
        public String[] Localidad { get; set; }
        public String[] UsosdelCfdi { get; set; }
        public String[] Referencia { get; set; }
        public String[] Municipio { get; set; }
        public String[] EntidadFederativa { get; set; }
        public String[] Pais { get; set; }
        public String[] CodigoPostal { get; set; }
        public String[] TelefonoD { get; set; }
        public String[] CelularD { get; set; }
        public String[] CorreoD { get; set; }
        public String[] CodigoVendedor { get; set; }
        public String[] CodigoRuta { get; set; }
        public String[] DiaVisita { get; set; }
        public String[] FormaPago { get; set; }
        public String[] VarFormaPago { get; set; }
        public String[] NumCtaPago { get; set; }
        public String[] CodigoMoneda { get; set; }
        public String[] CuentaContable { get; set; }
        public String[] Banco { get; set; }
        //AUDITORIA
        public String FechaCreacion { set; get; }
        public String UsuarioCreacion { set; get; }
        public String FechaModificacion { set; get; }
        public String UsuarioModificacion { set; get; }
        
    }
}
