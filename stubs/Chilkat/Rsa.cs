// Stand-in for Chilkat's Rsa (Chilkat .NET library): only the members the business library calls to sign the
// CFDI's original string ("sello"): import the private key XML, sign with RSA PKCS#1 v1.5 and the hash named,
// and return the signature encoded as set. The work is done by the BouncyCastle.Cryptography package.
using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace Chilkat
{
    public class Rsa
    {
        private AsymmetricKeyParameter Llave;

        // Byte order of the signature: false gives it as RSA defines it (big-endian).
        public bool LittleEndian { get; set; }

        // Encoding of the text to sign.
        public string Charset { get; set; } = "utf-8";

        // "base64" or "hex".
        public string EncodingMode { get; set; } = "base64";

        // The vendor's unlock call, a licence check: a replacement may not pass it, so it always refuses.
        public bool UnlockComponent(string unlockCode)
        {
            return false;
        }

        public bool ImportPrivateKey(string xml)
        {
            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.FromXmlString(xml);
                    Llave = DotNetUtilities.GetRsaKeyPair(rsa.ExportParameters(true)).Private;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string SignStringENC(string str, string hashAlg)
        {
            ISigner firmador = SignerUtilities.GetSigner(hashAlg + "withRSA");
            firmador.Init(true, Llave);
            byte[] datos = Encoding.GetEncoding(Charset).GetBytes(str);
            firmador.BlockUpdate(datos, 0, datos.Length);
            byte[] firma = firmador.GenerateSignature();
            if (LittleEndian)
                Array.Reverse(firma);
            return EncodingMode.Equals("hex", StringComparison.OrdinalIgnoreCase)
                ? BitConverter.ToString(firma).Replace("-", "")
                : Convert.ToBase64String(firma);
        }
    }
}
