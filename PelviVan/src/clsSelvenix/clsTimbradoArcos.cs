using DrasaLor.clsSelvenix;
using Ionic.Zip;
using PelviVan.controllers;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PelviVan.clsSelvenix
{
    /// <summary>
    /// Facturacion de los documentos de la pantalla de facturacion externa. Cada listado es una consulta
    /// configurada (ucConfigurarBusquedasFacturacion) que devuelve Serie e IdDocumento; el folio del
    /// documento es Serie + IdDocumento. El timbrado, el PDF y la cancelacion los hacen clsTimbrado,
    /// clsImprimir y clsDocumentos.
    /// </summary>
    class clsTimbradoArcos
    {
        private const string CarpetaFacturas = "C:\\Selvenix\\PelviVan\\Facturas";

        //Pagina del listado; la consulta configurada puede filtrar con @Buscar (el texto entre %)
        public DataTable Listado(out string Error, out int NoPaginas, string NombreListado, string Buscar, int Pagina, int LimitePagina)
        {
            NoPaginas = 1;
            string Consulta = new clsConfiguracion().obtenerConfiguracionNoBoleana("ConsultaFacturacion", NombreListado);
            if (Consulta == "")
            {
                Error = "No hay una busqueda configurada para el listado " + NombreListado + ".";
                return new DataTable();
            }

            string Registros = clsConsultasParametros.Dato(out Error, "SELECT COUNT(*) FROM (" + Consulta + ") L", new SqlParameter("@Buscar", "%" + Buscar + "%"));
            if (Error != "") return new DataTable();
            NoPaginas = Math.Max(1, (Convert.ToInt32(Registros) + LimitePagina - 1) / LimitePagina);

            return clsConsultasParametros.Consultar(out Error, "SELECT * FROM (" + Consulta + ") L ORDER BY IdDocumento DESC OFFSET @Inicio ROWS FETCH NEXT @Limite ROWS ONLY",
                new SqlParameter("@Buscar", "%" + Buscar + "%"), new SqlParameter("@Inicio", (Pagina - 1) * LimitePagina), new SqlParameter("@Limite", LimitePagina));
        }

        //Receptor y totales del documento que se va a timbrar
        public DataTable DatosFacturacion(out string Error, string Serie, string IdDocumento, string NombreListado)
        {
            return clsConsultasParametros.Consultar(out Error, "SELECT D.Folio, D.FechaDocumento, D.ReceptorFacturacion, O.RazonSocial, O.Rfc, O.UsoCFDI, D.Total, D.Estado " +
                "FROM [Tabla]documento" + NombreDocumento(NombreListado) + " D LEFT JOIN [Tabla]clientesdireccion O ON O.CodigoCliente = D.ReceptorFacturacion AND O.Sucursal = D.SucursalFacturacion " +
                "WHERE D.Folio = @Folio", new SqlParameter("@Folio", Serie + IdDocumento));
        }

        //Timbra el documento; un ticket se timbra con su factura, que se crea con la serie configurada si aun no la tiene
        public void Timbrar(out string Error, string Serie, string IdDocumento, string NombreListado)
        {
            clsAccesoDatos ad = new clsAccesoDatos();
            string Folio = Serie + IdDocumento;
            string Documento = NombreDocumento(NombreListado);
            try
            {
                if (Documento == "Venta")
                {
                    string Venta = Folio;
                    Folio = clsConsultasParametros.Dato(out Error, "SELECT FolioFactura FROM [Tabla]documentoventa WHERE Folio = @Folio", new SqlParameter("@Folio", Venta));
                    if (Error != "") return;
                    if (Folio == "")
                    {
                        clsDocumentos Documentos = new clsDocumentos();
                        Documentos.FacturarServicios(out Error, out Folio, Venta, "", ad.DatoConfiguracion("SerieFacturacion", ""), "", App.SessionCodigo, App.SessionCurrentUser);
                        if (Error != "") return;
                    }
                    Documento = "FacturaCliente";
                }
                string TipoTimbrado = ad.DatoConfiguracion("TipoTimbrado", "Timbrado") == "Prueba" ? "Prueba" : "Timbrado";
                clsTimbrado Timbrado = new clsTimbrado();
                Timbrado.TimbrarDocumento(out Error, Folio, Documento, TipoTimbrado, App.SessionCodigo);
                if (Error != "") return;

                //TimbrarDocumento no avisa cuando no recibe el timbre: el documento queda con el Estado anterior
                string Estado = clsConsultasParametros.Dato(out Error, "SELECT Estado FROM [Tabla]documento" + Documento + " WHERE Folio = @Folio", new SqlParameter("@Folio", Folio));
                if (Error == "" && Estado != TipoTimbrado)
                    Error = "El documento " + Folio + " no quedo timbrado.";
            }
            catch (Exception ex)
            {
                Error = "No se timbro el documento " + Folio + ": " + ex.Message;
            }
        }

        //Guarda el zip del CFDI (PDF y XML) en Facturas\comprimidos, lo extrae en Facturas y abre el PDF
        public void abrirPDF(out string Error, string Serie, string IdDocumento, string NombreListado)
        {
            string Folio = Serie + IdDocumento;
            string Documento = NombreDocumento(NombreListado);
            string Formato = new clsConfiguracion().obtenerConfiguracionNoBoleana("FormatoImpresion", Documento);
            if (Formato == "")
                Formato = Documento == "CreditoCliente" ? "credito0001" : "cfdi0001";
            try
            {
                clsImprimir Impresion = new clsImprimir();
                MemoryStream Zip = Impresion.DescargarZip(out Error, Folio, Documento, Formato, App.SessionCodigo);
                if (Error != "") return;

                string Archivo = CarpetaFacturas + "\\comprimidos\\" + Folio + ".zip";
                File.WriteAllBytes(Archivo, Zip.ToArray());
                string PDF;
                using (ZipFile Comprimido = ZipFile.Read(Archivo))
                {
                    Comprimido.ExtractAll(CarpetaFacturas, ExtractExistingFileAction.OverwriteSilently);
                    PDF = Comprimido.Entries.First(e => e.FileName.EndsWith(".pdf")).FileName;
                }
                Process.Start(CarpetaFacturas + "\\" + PDF);
            }
            catch (Exception ex)
            {
                Error = "No se pudo abrir el CFDI " + Folio + ": " + ex.Message;
            }
        }

        //Cancela el CFDI y el documento; la venta facturada queda libre para facturarse de nuevo
        public void cancelacfdi(out string Error, string Serie, string IdDocumento, string NombreListado)
        {
            string Folio = Serie + IdDocumento;
            try
            {
                clsDocumentos Documentos = new clsDocumentos();
                Documentos.Cancelar(out Error, Folio, NombreDocumento(NombreListado), false, App.SessionCodigo, App.SessionCurrentUser);
            }
            catch (Exception ex)
            {
                Error = "No se cancelo el CFDI " + Folio + ": " + ex.Message;
            }
        }

        //Documento de cada listado: los tickets son ventas por facturar; devoluciones y notas de credito son CreditoCliente
        private static string NombreDocumento(string NombreListado)
        {
            if (NombreListado == "Ticket") return "Venta";
            if (NombreListado == "Devolucion" || NombreListado == "Nota de Credito") return "CreditoCliente";
            return "FacturaCliente";
        }
    }
}
