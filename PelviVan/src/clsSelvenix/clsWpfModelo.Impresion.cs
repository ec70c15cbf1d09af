using DrasaLor.clsSelvenix;
using PelviVan.controllers;
using System.Data;
using System.IO;

namespace PelviVan.clsSelvenix
{
    partial class clsWpfModelo
    {
        //Imprime el documento en modo texto con su formato de impresion y guarda su PDF para reimprimirlo
        public void ImpresionModoTexto(out string Error, string Folio, string Documento, string Copias, bool Imprimir)
        {
            Error = "";
            string ErrorPDF;
            string Formato = FormatoDocumento(Documento);
            if (Imprimir)
            {
                try
                {
                    clsImprimir Impresion = new clsImprimir();
                    DataSet Datos = Impresion.DatosReporte(out Error, Folio, Documento, Formato, App.SessionCodigo);
                    if (Error != "") return;
                    clsImprimirModoTexto ModoTexto = new clsImprimirModoTexto();
                    ModoTexto.ImprimirModoTexto(out Error, Datos, Copias, Formato, ImpresoraDocumentos());
                }
                catch (System.Exception ex)
                {
                    Error = ex.Message;
                }
            }
            GuardarPDF(out ErrorPDF, Folio, Documento, Copias, false);
        }

        //Genera el PDF del documento con su formato, lo guarda como el ultimo de su tipo y lo imprime si se pide
        public void GuardarPDF(out string Error, string Folio, string Documento, string Copias, bool Imprimir)
        {
            string Formato = FormatoDocumento(Documento);
            try
            {
                clsImprimir Impresion = new clsImprimir();
                MemoryStream PDF = Impresion.DescargarPDF(out Error, Folio, Documento, Formato, "PDF", App.SessionCodigo);
                if (Error != "" || PDF == null) return;
                Directory.CreateDirectory(CarpetaPDF);
                File.WriteAllBytes(CarpetaPDF + "\\" + Documento + ".pdf", PDF.ToArray());
            }
            catch (System.Exception ex)
            {
                Error = "No se pudo guardar el PDF: " + ex.Message;
                return;
            }
            if (Imprimir) ImprimirPDF(ImpresoraDocumentos(), Documento, Copias);
        }

        //Imprime un documento guardado en la base local
        public void ImprimirDocumentoLocal(out string Error, string Folio, string Documento, string Copias, bool Imprimir)
        {
            GuardarPDF(out Error, Folio, Documento, Copias, Imprimir);
        }

        //Formato de impresion del documento; la venta usa el que se eligio en la pantalla principal, si hay uno
        private static string FormatoDocumento(string Documento)
        {
            if (Documento == "Venta" && winMaster.obtenerFormato() != "") return winMaster.obtenerFormato();
            return new clsConfiguracion().obtenerConfiguracionNoBoleana("FormatoImpresion", Documento);
        }

        private static string ImpresoraDocumentos()
        {
            string Error;
            clsAccesoDatosGeneral AccesoGeneral = new clsAccesoDatosGeneral();
            return AccesoGeneral.DatoConfiguracion(out Error, "ImpresoraDocumentos", "Ticket");
        }
    }
}
