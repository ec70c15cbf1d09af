// Stand-in for Chilkat's Cert (Chilkat .NET library): only the members the business library calls to read the
// SAT .cer, give its serial number and base64 form, write and read it as PEM, pair it with its private key and
// write both to a PFX. The work is done by the BouncyCastle.Cryptography package. Calls return true on success.
using System;
using System.IO;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Chilkat
{
    public class Cert
    {
        private X509Certificate Certificado;
        private PrivateKey Llave;

        public bool LoadFromBinary(byte[] data)
        {
            try
            {
                Certificado = new X509CertificateParser().ReadCertificate(data);
                return Certificado != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool LoadFromFile(string path)
        {
            try
            {
                return LoadFromBinary(File.ReadAllBytes(path));
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Upper-case hex of the serial number, two digits a byte.
        public string SerialNumber
        {
            get { return BitConverter.ToString(Certificado.SerialNumber.ToByteArrayUnsigned()).Replace("-", ""); }
        }

        // Base64 of the DER certificate on one line, ended by CRLF.
        public string GetEncoded()
        {
            return Convert.ToBase64String(Certificado.GetEncoded()) + "\r\n";
        }

        public bool ExportCertPemFile(string path)
        {
            return Certificado != null && PrivateKey.EscribirPem(path, Certificado);
        }

        // False when the key is not the pair of the certificate's public key.
        public bool SetPrivateKey(PrivateKey privKey)
        {
            RsaKeyParameters publica = Certificado?.GetPublicKey() as RsaKeyParameters;
            RsaKeyParameters privada = privKey?.Llave as RsaKeyParameters;
            if (publica == null || privada == null || !publica.Modulus.Equals(privada.Modulus))
                return false;
            Llave = privKey;
            return true;
        }

        // Only the certificate itself is loaded, so the PFX holds it alone with or without includeChain.
        public bool ExportToPfxFile(string path, string password, bool includeChain)
        {
            if (Certificado == null || Llave == null)
                return false;
            try
            {
                Pkcs12Store almacen = new Pkcs12StoreBuilder().Build();
                string alias = SerialNumber;
                almacen.SetKeyEntry(alias, new AsymmetricKeyEntry(Llave.Llave), new[] { new X509CertificateEntry(Certificado) });
                using (FileStream archivo = new FileStream(path, FileMode.Create, FileAccess.Write))
                    almacen.Save(archivo, password.ToCharArray(), new SecureRandom());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
