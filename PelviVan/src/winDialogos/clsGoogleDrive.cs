using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using System;
using System.IO;
using System.Threading;

namespace PelviVan.winDialogos
{
    /// <summary>
    /// Lista los archivos del Google Drive del usuario. El cliente OAuth se lee del archivo
    /// credentials.json de la carpeta del programa, y el permiso que da el usuario se guarda en
    /// la carpeta token.json junto a él.
    /// </summary>
    public class clsGoogleDrive
    {
        private static string[] Scopes = { DriveService.Scope.DriveReadonly };
        private const string Carpeta = @"C:\Selvenix\PelviVan";

        public void Main(out string ListaArchivos)
        {
            ListaArchivos = "";
            try
            {
                UserCredential Credencial;
                using (FileStream Archivo = new FileStream(Path.Combine(Carpeta, "credentials.json"), FileMode.Open, FileAccess.Read))
                {
                    Credencial = GoogleWebAuthorizationBroker.AuthorizeAsync(GoogleClientSecrets.FromStream(Archivo).Secrets,
                        Scopes, "user", CancellationToken.None, new FileDataStore(Path.Combine(Carpeta, "token.json"), true)).Result;
                }

                DriveService Servicio = new DriveService(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = Credencial,
                    ApplicationName = "PelviVan",
                });

                // Una pagina por llamada, hasta que el servicio ya no da NextPageToken.
                FilesResource.ListRequest Solicitud = Servicio.Files.List();
                Solicitud.PageSize = 100;
                Solicitud.Fields = "nextPageToken, files(id, name)";
                do
                {
                    FileList Pagina = Solicitud.Execute();
                    foreach (Google.Apis.Drive.v3.Data.File Archivo in Pagina.Files)
                    {
                        ListaArchivos += Archivo.Name + " (" + Archivo.Id + ")" + Environment.NewLine;
                    }
                    Solicitud.PageToken = Pagina.NextPageToken;
                } while (Solicitud.PageToken != null);

                if (ListaArchivos == "") ListaArchivos = "No se encontraron archivos.";
            }
            catch (Exception ex)
            {
                ListaArchivos = "Google Drive: " + ex.Message;
            }
        }
    }
}
