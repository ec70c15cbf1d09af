// Stand-in for the SW stamping SDK's SW.Tools.Sign: the local half of stamping. CrearPFX joins the SAT .cer and
// the encrypted .key into a PFX; SellarCFDIv33 seals a CFDI 3.3 with it (NoCertificado, Certificado and Sello).
// Keys, certificates and signatures are handled by the BouncyCastle.Cryptography package. The original string
// is formed from the XML as Anexo 20 lays it out: "||", the attribute values node after node, joined by "|",
// then "||". Nodes and attributes are taken in the order the document holds them (the order the standard gives
// them, which is how the business library writes them), except the comprobante's Impuestos, whose totals follow
// their own lists (retentions, total retained, transfers, total transferred). The stamp's own node
// (TimbreFiscalDigital), Sello, Certificado and namespace attributes are left out, and so are empty values.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace SW.Tools
{
    public static class Sign
    {
        public static byte[] CrearPFX(byte[] bytesCER, byte[] bytesKEY, string password)
        {
            X509Certificate certificado = new X509CertificateParser().ReadCertificate(bytesCER);
            AsymmetricKeyParameter llave = PrivateKeyFactory.DecryptKey(password.ToCharArray(), bytesKEY);
            Pkcs12Store almacen = new Pkcs12StoreBuilder().Build();
            almacen.SetKeyEntry(certificado.SerialNumber.ToString(16), new AsymmetricKeyEntry(llave), new[] { new X509CertificateEntry(certificado) });
            using (MemoryStream pfx = new MemoryStream())
            {
                almacen.Save(pfx, password.ToCharArray(), new SecureRandom());
                return pfx.ToArray();
            }
        }

        public static string SellarCFDIv33(byte[] pfx, string password, string xml)
        {
            Pkcs12Store almacen = new Pkcs12StoreBuilder().Build();
            using (MemoryStream archivo = new MemoryStream(pfx))
                almacen.Load(archivo, password.ToCharArray());
            string alias = almacen.Aliases.First(a => almacen.IsKeyEntry(a));
            X509Certificate certificado = almacen.GetCertificate(alias).Certificate;

            XmlDocument documento = new XmlDocument();
            documento.PreserveWhitespace = true;
            documento.LoadXml(xml);
            XmlElement comprobante = documento.DocumentElement;
            // SAT certificate serials are the certificate number written as ASCII digits.
            comprobante.SetAttribute("NoCertificado", Encoding.ASCII.GetString(certificado.SerialNumber.ToByteArrayUnsigned()));
            comprobante.SetAttribute("Certificado", Convert.ToBase64String(certificado.GetEncoded()));

            StringBuilder cadena = new StringBuilder("|");
            AgregarNodo(cadena, comprobante, true);
            cadena.Append("||");

            ISigner firmador = SignerUtilities.GetSigner("SHA256withRSA");
            firmador.Init(true, almacen.GetKey(alias).Key);
            byte[] datos = Encoding.UTF8.GetBytes(cadena.ToString());
            firmador.BlockUpdate(datos, 0, datos.Length);
            comprobante.SetAttribute("Sello", Convert.ToBase64String(firmador.GenerateSignature()));
            return documento.OuterXml;
        }

        private static void AgregarNodo(StringBuilder cadena, XmlElement nodo, bool esComprobante)
        {
            if (nodo.LocalName == "TimbreFiscalDigital")
                return;
            bool impuestosComprobante = nodo.LocalName == "Impuestos" && nodo.ParentNode == nodo.OwnerDocument.DocumentElement;
            if (impuestosComprobante)
            {
                AgregarHijos(cadena, nodo, "Retenciones");
                AgregarValor(cadena, nodo.GetAttribute("TotalImpuestosRetenidos"));
                AgregarHijos(cadena, nodo, "Traslados");
                AgregarValor(cadena, nodo.GetAttribute("TotalImpuestosTrasladados"));
                return;
            }
            foreach (XmlAttribute atributo in nodo.Attributes)
            {
                if (atributo.Prefix == "xmlns" || atributo.Name == "xmlns" || atributo.NamespaceURI == "http://www.w3.org/2001/XMLSchema-instance")
                    continue;
                if (esComprobante && (atributo.Name == "Sello" || atributo.Name == "Certificado"))
                    continue;
                AgregarValor(cadena, atributo.Value);
            }
            AgregarHijos(cadena, nodo, null);
        }

        private static void AgregarHijos(StringBuilder cadena, XmlElement nodo, string nombre)
        {
            foreach (XmlElement hijo in nodo.ChildNodes.OfType<XmlElement>())
                if (nombre == null || hijo.LocalName == nombre)
                    AgregarNodo(cadena, hijo, false);
        }

        // Whitespace runs become one space; an empty value adds nothing.
        private static void AgregarValor(StringBuilder cadena, string valor)
        {
            valor = Regex.Replace(valor, @"\s+", " ").Trim();
            if (valor != "")
                cadena.Append('|').Append(valor);
        }
    }
}
