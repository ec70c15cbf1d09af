using System.Data;

namespace PelviVan.controllers
{
    /// <summary>
    /// Acciones para subir un documento al servidor: obtenerlo, recorrer sus registros, mandarlos
    /// al servicio web y actualizar el registro local con la respuesta.
    /// </summary>
    interface AccionesDocumento
    {
        void init();
        void obtenerDocumento();
        void iterarRegistros(DataTable documento);
        void mandarRegistrosWebService(string xml, string oldId = "");
        void actualizarRegistroNuevoId(string result, string newId);
    }
}
