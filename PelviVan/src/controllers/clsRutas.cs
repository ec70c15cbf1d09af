/*
 * Thin wrapper that returns the route list from RutasModel, creating one model per instance.
 */
using PelviVan.models;
using System.Collections.Generic;

namespace PelviVan.controllers
{
    class clsRutas
    {
        private RutasModel model;

        public clsRutas() {
            model = new RutasModel();
        }

        public List<string> obtenerRutas() {
            return model.obtenerRutas();
        }
    }
}
