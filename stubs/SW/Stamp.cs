// Stand-in for the SW stamping SDK's SW.Services.Stamp: sends a sealed CFDI to be stamped and returns the
// stamped CFDI (data.cfdi) or the server's error. Client side only (see Servicio.cs).
using System;
using System.IO;
using System.Text;

namespace SW.Services.Stamp
{
    public class Stamp : Services
    {
        public Stamp(string url, string user, string password) : base(url, user, password)
        {
        }

        // isB64: the xml text is already base64.
        public StampResponseV4 TimbrarV4(string xml, bool isB64 = false)
        {
            string limite = "----" + Guid.NewGuid().ToString("N");
            MemoryStream cuerpo = new MemoryStream();
            byte[] inicio = Encoding.UTF8.GetBytes("--" + limite + "\r\nContent-Disposition: form-data; name=\"xml\"; filename=\"xml\"\r\nContent-Type: application/xml\r\n\r\n");
            byte[] contenido = Encoding.UTF8.GetBytes(xml);
            byte[] fin = Encoding.UTF8.GetBytes("\r\n--" + limite + "--\r\n");
            cuerpo.Write(inicio, 0, inicio.Length);
            cuerpo.Write(contenido, 0, contenido.Length);
            cuerpo.Write(fin, 0, fin.Length);
            return EnviarConToken<StampResponseV4>("/cfdi33/stamp/v4" + (isB64 ? "/b64" : ""), "multipart/form-data; boundary=" + limite, cuerpo.ToArray());
        }
    }

    public class StampResponseV4 : Response
    {
        public Data_CFDI data { get; set; }
    }

    public class Data_CFDI
    {
        public string cfdi { get; set; }
    }
}
