/*
 * Forwards client lookups and the preferred-price read and update to one ClienteModelo created
 * with each instance, returning the model's results unchanged.
 */
using PelviVan.models;
using System.Data;

namespace PelviVan.controllers
{
    class clsCliente
    {
        ClienteModelo model;

        public clsCliente()
        {
            model = new ClienteModelo();
        }

        public DataTable ObtenerCliente(string CodigoCliente)
        {
            DataTable dt = new DataTable();
            dt= model.buscarCliente(CodigoCliente);
            return dt;
        }

        public string actualiarPrecionPreferente(string codigoCliente, string pPreferente)
        {
            return model.cambiarPrecioPreferente(codigoCliente, pPreferente);
        }

        public string getPrecioPreferente(string CodigoCliente)
        {
            return model.obtenerPrecioPreferente(CodigoCliente);
        }
    }
}
