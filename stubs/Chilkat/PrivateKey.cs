// Stand-in for Chilkat's PrivateKey (Chilkat .NET library): only the members the business library calls to read
// the SAT .key (PKCS#8, encrypted with the certificate's password), hand it to Rsa as .NET key XML and write or
// read it as PEM. The work is done by the BouncyCastle.Cryptography package. Each call returns true on success.
using System;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace Chilkat
{
    public class PrivateKey
    {
        internal AsymmetricKeyParameter Llave { get; private set; }

        public bool LoadPkcs8Encrypted(byte[] der, string password)
        {
            try
            {
                Llave = PrivateKeyFactory.DecryptKey(password.ToCharArray(), der);
                return Llave.IsPrivate;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // <RSAKeyValue> XML, as RSA.FromXmlString reads it.
        public string GetXml()
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)Llave));
                return rsa.ToXmlString(true);
            }
        }

        // PKCS#8 "PRIVATE KEY", unencrypted.
        public bool SavePkcs8PemFile(string path)
        {
            return Llave != null && EscribirPem(path, new Pkcs8Generator(Llave));
        }

        // PKCS#1 "RSA PRIVATE KEY".
        public bool SaveRsaPemFile(string path)
        {
            return Llave != null && EscribirPem(path, Llave);
        }

        // Reads either PEM form written above.
        public bool LoadPemFile(string path)
        {
            try
            {
                using (StreamReader lector = new StreamReader(path))
                {
                    object objeto = new PemReader(lector).ReadObject();
                    if (objeto is AsymmetricCipherKeyPair par)
                        objeto = par.Private;
                    if (!(objeto is AsymmetricKeyParameter llave) || !llave.IsPrivate)
                        return false;
                    Llave = llave;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Also writes Cert's certificate.
        internal static bool EscribirPem(string path, object objeto)
        {
            try
            {
                using (StreamWriter escritor = new StreamWriter(path))
                    new PemWriter(escritor).WriteObject(objeto);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
