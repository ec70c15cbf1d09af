using DrasaLor.clsSelvenix;
using Xunit;

namespace PelviVan.Tests
{
    public class FoliosTests
    {
        [Fact]
        public void SiguienteFolioConservaSerieYCerosYQuitaLaMarcaTMP()
        {
            Assert.Equal("A0100", clsFolios.SiguienteNumero("A0099"));
            Assert.Equal("16", clsFolios.SiguienteNumero("TMP15"));
            Assert.Equal("A1", clsFolios.SiguienteNumero("A"));
        }
    }
}
