using DrasaLor.clsSelvenix;
using Xunit;

namespace PelviVan.Tests
{
    public class AccesoDatosGeneralTests
    {
        [Fact]
        public void ContrasenaEncriptadaRegresaIgualYOtraContrasenaDaOtroTexto()
        {
            clsAccesoDatosGeneral Ad = new clsAccesoDatosGeneral();

            string Encriptada = Ad.Encriptar("Caja#2021");

            Assert.NotEqual("Caja#2021", Encriptada);
            Assert.Equal("Caja#2021", Ad.DesEncriptar(Encriptada));
            Assert.NotEqual(Encriptada, Ad.Encriptar("Caja#2022"));
        }
    }
}
