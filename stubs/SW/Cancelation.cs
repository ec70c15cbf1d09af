// Stand-in for the SW stamping SDK's SW.Services.Cancelation: asks to cancel a stamped CFDI with the issuer's
// certificate and key (CSD) and returns the cancellation receipt (data.acuse) or the server's error.
// Client side only (see Servicio.cs).
using System.Text;
using Newtonsoft.Json;

namespace SW.Services.Cancelation
{
    public class Cancelation : Services
    {
        public Cancelation(string url, string user, string password) : base(url, user, password)
        {
        }

        public CancelationResponse CancelarByCSD(string cer, string key, string rfc, string password, string uuid)
        {
            string solicitud = JsonConvert.SerializeObject(new { uuid, password, rfc, b64Cer = cer, b64Key = key });
            return EnviarConToken<CancelationResponse>("/cfdi33/cancel/csd", "application/json", Encoding.UTF8.GetBytes(solicitud));
        }
    }

    public class CancelationResponse : Response
    {
        public Data_Acuse data { get; set; }
    }

    public class Data_Acuse
    {
        public string acuse { get; set; }
    }
}
