// Stand-in for ThoughtWorks.QRCode (namespace ThoughtWorks.QRCode.Codec), the QR encoder the business library
// uses for the CFDI's QR code (the "?re=...&rr=...&tt=...&id=..." text). Only the members 002 calls; the
// encoding itself is handed on to the QRCoder package, with the version, error correction and scale as set.
using System.Drawing;
using System.Text;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { BYTE }

        public enum ERROR_CORRECTION { M }

        public ENCODE_MODE QRCodeEncodeMode { get; set; }

        // Pixels per module; no quiet zone is drawn around the code.
        public int QRCodeScale { get; set; }

        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; }

        // 0 lets QRCoder choose the smallest version that holds the text.
        public int QRCodeVersion { get; set; }

        public Bitmap Encode(string content, Encoding encoding)
        {
            QRCodeGenerator.ECCLevel nivel = (QRCodeGenerator.ECCLevel)System.Enum.Parse(typeof(QRCodeGenerator.ECCLevel), QRCodeErrorCorrect.ToString());
            // Byte mode: UTF-8 bytes when asked for UTF-8, otherwise QRCoder's ISO-8859-1 byte mode.
            bool utf8 = encoding is UTF8Encoding;
            using (QRCodeGenerator generador = new QRCodeGenerator())
            using (QRCodeData datos = generador.CreateQrCode(content, nivel, utf8, false, QRCodeGenerator.EciMode.Default, QRCodeVersion > 0 ? QRCodeVersion : -1))
            using (QRCoder.QRCode codigo = new QRCoder.QRCode(datos))
                return codigo.GetGraphic(QRCodeScale, Color.Black, Color.White, false);
        }
    }
}
