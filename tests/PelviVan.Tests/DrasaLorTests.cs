/*
 * Pins exact outputs of library members that can run with no App state and no database, so any
 * change in their formatting or arithmetic fails here. Types whose constructors read App are built
 * with FormatterServices.GetUninitializedObject, which gives an instance with every field at its
 * default. Such instances are only safe for members that never read those fields.
 */
using DrasaLor.clsSelvenix;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using Xunit;

namespace PelviVan.Tests
{
    // La biblioteca (002): lo que corre sin App y sin base de datos.
    public class DrasaLorTests
    {
        // El constructor de clsAccesoDatos lee App; los miembros probados no usan esos campos.
        private static clsAccesoDatos AccesoDatos()
        {
            // GetUninitializedObject skips both the constructor and field initializers, so every
            // field is null or zero.
            return (clsAccesoDatos)FormatterServices.GetUninitializedObject(typeof(clsAccesoDatos));
        }

        [Fact]
        public void ContrasenaDelInicioDeSesionDaElTextoGuardadoYRegresaIgual()
        {
            clsAccesoDatos Ad = AccesoDatos();

            Assert.Equal("bvccgix0Vv+S6ER6uFAzZQ==", Ad.Encriptar("Caja#2021"));
            Assert.Equal("Caja#2021", Ad.DesEncriptar("bvccgix0Vv+S6ER6uFAzZQ=="));
        }

        [Fact]
        public void CantidadEnLetraConMilesYCentavos()
        {
            // Setting the thread culture keeps the result independent of the machine's regional
            // settings. It stays set for the rest of this thread. For 25310.45 the test expects
            // the whole part in words and the 45 cents as 45/100 followed by MXN.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.Equal("VEINTICINCO MIL TRESCIENTOS DIEZ PESOS 45/100 MXN", AccesoDatos().CantidadEnLetra(25310.45));
        }

        [Fact]
        public void SiguienteFolioConservaSerieYCerosYQuitaLaMarcaTMP()
        {
            // The expectations are: "A0099" keeps its series letter and four-digit width when 99
            // becomes 100, "TMP15" loses its marker and becomes 16, and "A", which has no digits,
            // gets 1 appended.
            Assert.Equal("A0100", clsFolios.SiguienteNumero("A0099"));
            Assert.Equal("16", clsFolios.SiguienteNumero("TMP15"));
            Assert.Equal("A1", clsFolios.SiguienteNumero("A"));
        }

        [Fact]
        public void CodigoDeEmpresaQueEmpiezaConDigitoSeRechazaAntesDeCrearTablas()
        {
            string Error;
            // Only the returned message is checked. Because the rejection comes before any table
            // is created, no database is needed.
            new clsCrearEmpresa().CrearEmpresa(out Error, "0001", "admin", "1");

            Assert.Equal("Codigo de empresa no valido", Error);
        }

        [Fact]
        public void AtributoDelCfdiGuardaElTextoTalCual()
        {
            clsTimbrado Timbrado = (clsTimbrado)FormatterServices.GetUninitializedObject(typeof(clsTimbrado));
            XmlDocument Xml = new XmlDocument();
            XmlNode Concepto = Xml.AppendChild(Xml.CreateElement("Concepto"));

            // XmlDocument escapes characters only when it serializes, so the stored attribute
            // value must equal the raw text. Any escaping done inside AgregaAtributo would leave
            // entities such as &lt; in the value and fail this assertion.
            Timbrado.AgregaAtributo("S", "C", ref Xml, ref Concepto, "Descripcion", "Tornillo <M8> de O'Hara", "");

            Assert.Equal("Tornillo <M8> de O'Hara", Concepto.Attributes["Descripcion"].Value);
        }

        // El logotipo del registro se reduce a 100 de alto y guarda la proporcion.
        [Fact]
        public void LogotipoRedimensionadoGuardaLaProporcion()
        {
            byte[] Logotipo;
            using (Bitmap Imagen = new Bitmap(300, 300))
            using (MemoryStream Ms = new MemoryStream())
            {
                Imagen.Save(Ms, ImageFormat.Png);
                Logotipo = Ms.ToArray();
            }

            // A 300 by 300 source reduced to a height of 100 keeps its 1:1 ratio, so the expected
            // width is also 100. The bytes returned must also be a format Bitmap can decode.
            using (Bitmap Resultado = new Bitmap(new MemoryStream(new clsAccesoDatosGeneral().RedimensionarImagen(Logotipo, 0, 100))))
                Assert.Equal(new Size(100, 100), Resultado.Size);
        }
    }
}
