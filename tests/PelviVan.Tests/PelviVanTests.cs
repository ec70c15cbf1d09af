/*
 * Tests the program's label printing and sync upload helpers. Both label tests go through
 * ConFormato, which writes a format file at the program's fixed path, runs an EPL or ZPL printer
 * against it and compares the exact instruction text. The third test builds a SyncDocuments
 * without its constructor and checks the XML it makes from a table list, plus a base64 round trip.
 */
using PelviVan.controllers;
using PelviVan.etiquetaszebra;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using Xunit;

namespace PelviVan.Tests
{
    // El programa (003): etiquetas y la subida de la sincronizacion.
    public class PelviVanTests
    {
        // La ruta fija del programa; fuera de Windows es un archivo del directorio actual con ese nombre.
        private const string Ruta = "C:\\Selvenix\\PelviVan\\impresiones\\pruebaetiqueta.txt";

        // Escribe el formato de la etiqueta, imprime con el y lo borra.
        private static string ConFormato(System.Func<string> Imprimir)
        {
            // Invariant culture makes "{0:0.00}" print 12.5 as "12.50" with a dot on any machine.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            string Carpeta = Path.GetDirectoryName(Ruta);
            // GetDirectoryName can give an empty folder where backslashes are not separators, so
            // creation is skipped then.
            if (!string.IsNullOrEmpty(Carpeta)) Directory.CreateDirectory(Carpeta);
            File.WriteAllLines(Ruta, new[] {
                "CONFIGURACION;500;250",
                "TEXTO;0.5;0.25;CAPTURA;12.5;10;14;$ {0:0.00}",
                "CODIGOBARRAS;0.5;1;CAPTURA;750100;0.025;1" });
            try
            {
                return Imprimir();
            }
            finally
            {
                // The finally removes the format even when printing throws, so no test sees
                // another's file.
                File.Delete(Ruta);
            }
        }

        [Fact]
        public void EtiquetaEplConMedidasEnPuntosTextoFormateadoCodigoYCantidad()
        {
            string Etiqueta = ConFormato(() => new ImprimirEtiquetaZebra("A1", "3", "pruebaetiqueta", "").ToZebraInstruction("1"));

            // Offsets 0.5, 0.25 and 1 come out as 40, 20 and 80 dots; quantity "3" becomes P3,1.
            Assert.Equal("\nN\nq400\nQ200,24\nA40,20,0,4,1,1,N,\"$ 12.50\"\nB40,80,0,1,2,2,80,B,\"750100\"\nP3,1\n", Etiqueta);
        }

        [Fact]
        public void EtiquetaZplConLasMismasReglasDelFormato()
        {
            string Etiqueta = ConFormato(() => new ImprimirEtiquetaZPL().ImprimirEtiquetaZpl("A1", "3", "pruebaetiqueta", "Zebra", ""));

            // Same positions as the EPL test, and the quantity becomes ^PQ3.
            Assert.Equal("^XA\n^PW400\n^LL200\n^FO40,20^A0N,24,24^FD$ 12.50^FS\n^FO40,80^BY2^BCN,80,Y,N,N^FD750100^FS\n^PQ3\n^XZ\n", Etiqueta);
        }

        [Fact]
        public void TablasDeLaSubidaPasanPorBase64YRegresanComoElMismoXml()
        {
            // The constructor never runs, so only members that need none of its state can be
            // called here.
            SyncDocuments Sync = (SyncDocuments)FormatterServices.GetUninitializedObject(typeof(SyncDocuments));
            DataTable Tabla = new DataTable("documentoventa");
            Tabla.Columns.Add("Folio");
            Tabla.Columns.Add("Total");
            Tabla.Rows.Add("V0001", "150.50");

            string Xml = Sync.datasetToXml(new List<DataTable> { Tabla });

            Assert.Equal("<?xml version='1.0' encoding='UTF-8'?>\r\n" + string.Join(System.Environment.NewLine, "<NewDataSet>", "  <documentoventa>",
                "    <Folio>V0001</Folio>", "    <Total>150.50</Total>", "  </documentoventa>", "</NewDataSet>"), Xml);
            // The ñ makes this value depend on the text encoding serializarBase64 uses.
            Assert.Equal("QcOxbw==", Sync.serializarBase64("Año"));
            Assert.Equal(Xml, Sync.deserializarBase64(Sync.serializarBase64(Xml)));
        }
    }
}
