// Stand-in for the SW stamping SDK's client base (namespace SW.Services): the stamping service is a server these
// machines can't reach, so this is the client side only. Each service keeps the URL and account the caller gives,
// sends its request over HTTP and reads the JSON reply (Newtonsoft.Json package) into the response classes, also
// when the server answers with an error status. Only the members the business library reads.
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace SW.Services
{
    public abstract class Response
    {
        public string status { get; set; }
        public string message { get; set; }
        public string messageDetail { get; set; }
    }

    public abstract class Services
    {
        protected readonly string Url;
        protected readonly string User;
        protected readonly string Password;

        protected Services(string url, string user, string password)
        {
            Url = url.TrimEnd('/');
            User = user;
            Password = password;
        }

        // Signs in first; the token it gets goes with the request. A refused sign-in is the answer itself.
        protected T EnviarConToken<T>(string ruta, string tipoContenido, byte[] cuerpo) where T : Response, new()
        {
            Authentication.AuthResponse acceso = new Authentication.Authentication(Url, User, Password).GetToken();
            if (acceso.status != "success")
                return new T { status = acceso.status, message = acceso.message, messageDetail = acceso.messageDetail };
            return Enviar<T>(ruta, tipoContenido, cuerpo, solicitud => solicitud.Headers["Authorization"] = "bearer " + acceso.data.token);
        }

        protected T Enviar<T>(string ruta, string tipoContenido, byte[] cuerpo, System.Action<HttpWebRequest> encabezados)
        {
            HttpWebRequest solicitud = (HttpWebRequest)WebRequest.Create(Url + ruta);
            solicitud.Method = "POST";
            solicitud.ContentType = tipoContenido;
            encabezados(solicitud);
            solicitud.ContentLength = cuerpo.Length;
            using (Stream salida = solicitud.GetRequestStream())
                salida.Write(cuerpo, 0, cuerpo.Length);

            HttpWebResponse respuesta;
            try
            {
                respuesta = (HttpWebResponse)solicitud.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                respuesta = (HttpWebResponse)ex.Response;
            }
            using (respuesta)
            using (StreamReader lector = new StreamReader(respuesta.GetResponseStream(), Encoding.UTF8))
                return JsonConvert.DeserializeObject<T>(lector.ReadToEnd());
        }
    }
}
