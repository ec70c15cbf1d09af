/*
 * Uploads locally opened cash registers to the remote web service and checks whether the active
 * register is still open there. Both methods use the wsopravy client when
 * App.SessionNombreServidor is "opravymx" and the wsopravypro client otherwise. They pass the
 * session user, password and code plus the inherited app value, and decode the reply with
 * deserializarBase64. init replaces each local folio with the one the server returns.
 */
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using PelviVan.models;
using PelviVan.wsopravy;
using PelviVan.wsopravypro;
using System;
using System.Data;
using System.Windows;

namespace PelviVan.controllers
{
    class SyncAbrirCaja : SyncDocuments
    {
        /// <summary>
        /// Shared by both methods, for reading the registers and renaming their folios.
        /// </summary>
        private CorteCajaModel CajaModel;
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        public SyncAbrirCaja()
        {
            CajaModel = new CorteCajaModel();
        }

        public string init()
        {
            clsAccesoDatos ad = new clsAccesoDatos();
            DataTable dtbCajaApertura = CajaModel.obtenerCajas();
            string datos = "";
            string Respuesta = "";
            string errors = "";

            // Each register is sent separately and a failure does not stop the loop. errors is
            // only assigned on failure, so an empty return means every register was accepted, and
            // a non-empty one holds the latest failure.
            foreach (DataRow item in dtbCajaApertura.Rows) {
                logger.Info("Obteniendo los datos de la caja {0}", item["folio"]);
                clsAccesoDatos f = new clsAccesoDatos();

                string fechaApertura = f.FechaFormateada(item["FechaApertura"].ToString());

                // The payload is plain text, "SaldoInicial;UsuarioApertura;fecha", with the date
                // formatted by FechaFormateada, not a serialized table.
                datos =
                        item["SaldoInicial"].ToString() + ";" +
                        item["UsuarioApertura"].ToString() + ";" +
                        fechaApertura;

                string json = datos;
                string folioAntiguo = item["folio"].ToString();
                string response = "";

                try
                {
                    if (App.SessionNombreServidor == "opravymx")
                    {
                        wsopravy.selvenix ws = new wsopravy.selvenix();
                        json = serializarBase64(json);
                        response = ws.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "abrircorte", json, "", app);
                    }
                    else
                    {
                        wsopravypro.selvenix ws = new wsopravypro.selvenix();
                        json = serializarBase64(json);
                        response = ws.SubirDatos(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "abrircorte", json, "", app);
                    }
                    Respuesta = deserializarBase64(response);
                }
                catch (Exception ex)
                {
                    // By this point json has already been encoded unless encoding itself threw, so
                    // the encoded payload is what gets checked here; App.SessionCargandoDatos is
                    // then cleared.
                    string _logError = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, json, this.app);
                    Respuesta = "Error al sincronizar apertura de caja " + _logError;
                    App.SessionCargandoDatos = "";

                }

                // Any non-empty answer without "Error" or "error" is taken whole as the new folio.
                if (Respuesta != "" && !Respuesta.Contains("Error") && !Respuesta.Contains("error"))
                    CajaModel.actualizarFolio(folioAntiguo, Respuesta);
                else
                    errors = Respuesta != "" ? Respuesta : "Error al sincronizar apertura de caja";
            }

            return errors;
        }

        public bool RevisarCaja()
        {
            bool Apertura = false;
            string datos = "";

            string folioCaja = CajaModel.obtenerCajaActiva();

            try
            {
                if (App.SessionNombreServidor == "opravymx")
                {
                    wsopravy.selvenix ws = new wsopravy.selvenix();
                    datos = ws.VerificarCaja(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, folioCaja, this.app);
                }
                else
                {
                    wsopravypro.selvenix ws = new wsopravypro.selvenix();
                    datos = ws.VerificarCaja(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, folioCaja, this.app);
                }
                datos = deserializarBase64(datos);
            }
            catch (Exception ex)
            {
                App.SessionCargandoDatos = "";
            }
            // Only a decoded reply of exactly "Cerrada" counts as closed. Any other reply, an
            // empty one, or a thrown exception (which leaves datos empty) counts as open.
            if (datos == "Cerrada")
                Apertura = false;
            else
                Apertura = true;

            return Apertura;
        }
    }
}
