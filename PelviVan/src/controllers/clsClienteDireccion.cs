/*
 * Forwards reads and writes of one named field of a client's address to ClientesDireccionModel;
 * the field name passes through unchanged, so callers choose the column.
 */
using PelviVan.models;
using System.Windows;

namespace PelviVan.controllers
{
    class clsClienteDireccion
    {

        ClientesDireccionModel model;

        public clsClienteDireccion()
        {
            model = new ClientesDireccionModel();
        }

        public string buscarClienteDireccionAttr(string codigoCliente, string campoParaBuscar)
        {
            return model.buscarClienteDireccionAttr(codigoCliente, campoParaBuscar);
        }

        public string cambiarClienteDireccion(string codigoCliente, string campoParaActualizar, string valor)
        {
            return model.cambiarClienteDireccion(codigoCliente, campoParaActualizar, valor);
        }

    }
}
