/*
 * Passes configuration reads and edits to ConfiguracionModel, split into checkbox settings handled
 * as bool and other settings handled as text. Each setting is addressed by dato, with referencia
 * and usuario narrowing it; reads default both to empty strings, while updates require a
 * referencia.
 */
using PelviVan.models;

namespace PelviVan.controllers
{
    class clsConfiguracion
    {
        ConfiguracionModel model;

        public clsConfiguracion()
        {
            model = new ConfiguracionModel();
        }

        public bool obtenerConfiguracionCheckbox(string dato, string referencia ="", string usuario="")
        {
            return model.obtenerConfiguracionCheckbox(dato, referencia, usuario);
        }

        public bool actualizarConfiguracionCheckbox(string valor, string dato, string referencia, string usuario="")
        {
            return model.editarConfiguracionCheckbox(valor, dato, referencia, usuario);
        }

        public string obtenerConfiguracionNoBoleana(string dato, string referencia = "", string usuario = "")
        {
            return model.obtenerConfiguracionNoBoleana(dato, referencia, usuario);
        }

        public string actualizarConfiguracionNoBoleana(string valor, string dato, string referencia, string usuario = "")
        {
            return model.editarConfiguracionNoBoleana(valor, dato, referencia, usuario);
        }

    }
}
