/*
 * Builds, signs, stamps, stores and cancels CFDI payroll receipts for one payroll folio of a
 * company. TimbrarDocumento loads the document and all its payroll rows into a single DataSet and
 * takes the certificate, key and password from the company row. CadenaOriginal turns the data into
 * the pipe-delimited original string, SelloDig signs it, and AgregaAtributo writes the same values
 * as a cfdi/nomina12 XML tree. Timbrado sends the XML bytes to the SW stamping service, and
 * ActualizarDocumento saves the returned seals, UUID and XML. CancelaCFDI turns the stored
 * certificate into PEM files through CrearCertificado and asks the same service to cancel the
 * saved UUID.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security;
using System.Security.Cryptography.Xml;
using System.Runtime.Serialization.Formatters.Binary;
using Ionic.Zip;
using System.Security.Cryptography.Pkcs;

using Microsoft.Reporting.WebForms;


namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Derives from Page but keeps no state between calls except the Aplicacion field. Several
    /// methods create their own clsAccesoDatos instance instead of sharing one. Most public methods
    /// report failure through an out string, where an empty string means the step succeeded.
    /// </summary>
    public class clsTimbradoNomina : System.Web.UI.Page
    {
        /// <summary>
        /// Reads the ProveedorTimbrado setting through DatoConfiguracion and passes "SW" as its
        /// second argument; whatever that call returns replaces the initial "SW". Timbrado and
        /// CancelaCFDI compare the result with provider names, so a value that matches none of
        /// their branches makes both skip every service call.
        /// </summary>
        public string ProveedordeTimbrado()
        {
            clsAccesoDatos clsConexion = new clsAccesoDatos();
            clsAccesoDatosGeneral clsConexionGeneral = new clsAccesoDatosGeneral();
            string pProveedordeTimbrado = "SW";
            pProveedordeTimbrado = clsConexion.DatoConfiguracion("ProveedorTimbrado", "SW", "", "");
            return pProveedordeTimbrado;
        }
        /// <summary>
        /// Runs the whole stamping sequence for one payroll folio, and the order of steps matters.
        /// CrearCertificados supplies the key bytes and password. Sello derives NoCertificado,
        /// which CadenaOriginal puts into the string to sign. SelloDig signs that string, and only
        /// then can the XML carry Sello, NoCertificado and Certificado. Error returns the first
        /// failure message, and an empty Error means the stamped XML was saved. TipoTimbrado
        /// selects test or production stamping in Timbrado and is later stored as the document's
        /// Estado.
        /// </summary>
        public void TimbrarDocumento(out string Error, string FolioDocumento, string TipoTimbrado, string CodigoEmpresa)
        {
            clsAccesoDatos clsConexion = new clsAccesoDatos();
            string NoCertificado = "";
            string Certificado = "";
            string Contrasena;
            string SelloDigital;
            string ReceptorFacturacion = "";
            byte[] ArchivoCer;
            byte[] ArchivoKey;
            MemoryStream XmlTimbrado;

            // The receiver code is looked up first because daReceptor's @Codigo parameter depends
            // on it. The folio goes through TextoSql because it is joined into the SQL text here,
            // and the [Tabla] token is passed to DatoTablas together with CodigoEmpresa.
            ReceptorFacturacion = clsConexion.DatoTablas("SELECT ReceptorFacturacion FROM [Tabla]documentonomina WHERE Folio='" + TextoSql(FolioDocumento) + "'", CodigoEmpresa);
            DataSet dtsNomina = new DataSet();

            // Each table name is built by putting CodigoEmpresa in front of it, so every company
            // reads its own set of payroll tables. Only the filter values, folio and code, are
            // sent as SQL parameters.
            SqlDataAdapter da = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "documentonomina WHERE Folio=@Folio", clsConexion.ConexionBD());
            SqlDataAdapter daCfdi = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "cfdiemitidos WHERE FolioNomina=@Folio", clsConexion.ConexionBD());
            // Rows with an empty TipoDeRelacion are filtered out, so the CfdiRelacionados section
            // appears only when at least one emitted row for this folio has a relation type.
            SqlDataAdapter daCFDIRelacionados = new SqlDataAdapter("SELECT TipoDeRelacion, UUIDRelacionado FROM " + CodigoEmpresa + "cfdiemitidos WHERE FolioNomina=@Folio AND TipoDeRelacion<>''", clsConexion.ConexionBD());

            SqlDataAdapter daEmpresa = new SqlDataAdapter("SELECT * FROM empresas WHERE Codigo = @Codigo ", clsConexion.ConexionBD());
            SqlDataAdapter daReceptor = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "nominaempleados WHERE Codigo=@Codigo", clsConexion.ConexionBD());
            // Every detail query keeps only rows with Estado='Activo', so inactive perceptions,
            // deductions and other rows reach neither the XML nor the original string.
            SqlDataAdapter daComplemento = new SqlDataAdapter("SELECT * FROM  " + CodigoEmpresa + "nominacomplemento WHERE FolioDocumento=@Folio AND Estado='Activo'", clsConexion.ConexionBD());
            SqlDataAdapter daPercepcion = new SqlDataAdapter("SELECT * FROM  " + CodigoEmpresa + "nominaPercepcion WHERE FolioDocumento=@Folio AND Estado='Activo'", clsConexion.ConexionBD());
            SqlDataAdapter daDeduccion = new SqlDataAdapter("SELECT * FROM  " + CodigoEmpresa + "nominadeduccion WHERE FolioDocumento=@Folio AND Estado='Activo'", clsConexion.ConexionBD());
            SqlDataAdapter daIncapacidad = new SqlDataAdapter("SELECT * FROM  " + CodigoEmpresa + "nominaIncapacidad WHERE FolioDocumento=@Folio AND Estado='Activo'", clsConexion.ConexionBD());
            SqlDataAdapter daHorasExtra = new SqlDataAdapter("SELECT * FROM  " + CodigoEmpresa + "nominaHorasExtra WHERE FolioDocumento=@Folio AND Estado='Activo'", clsConexion.ConexionBD());
            SqlDataAdapter daSubContratacion = new SqlDataAdapter("SELECT * FROM  " + CodigoEmpresa + "nominasubcontratacion WHERE FolioDocumento=@Folio AND Estado='Activo'", clsConexion.ConexionBD());
            SqlDataAdapter daAccionesOTitulos = new SqlDataAdapter("SELECT * FROM  " + CodigoEmpresa + "nominaaccionestitulos WHERE FolioDocumento=@Folio AND Estado='Activo'", clsConexion.ConexionBD());
            SqlDataAdapter daOtroPago = new SqlDataAdapter("SELECT * FROM  " + CodigoEmpresa + "nominaotropago WHERE FolioDocumento=@Folio AND Estado='Activo'", clsConexion.ConexionBD());
            SqlDataAdapter daJubilacionPensionRetiro = new SqlDataAdapter("SELECT * FROM  " + CodigoEmpresa + "nominaJubilacionPensionRetiro WHERE FolioDocumento=@Folio AND Estado='Activo'", clsConexion.ConexionBD());
            SqlDataAdapter daSeparacionIndemnizacion = new SqlDataAdapter("SELECT * FROM  " + CodigoEmpresa + "nominaSeparacionIndemnizacion WHERE FolioDocumento=@Folio AND Estado='Activo'", clsConexion.ConexionBD());
            SqlDataAdapter daCompensacionSaldosAFavor = new SqlDataAdapter("SELECT * FROM  " + CodigoEmpresa + "nominaCompensacionSaldosAFavor WHERE FolioDocumento=@Folio AND Estado='Activo'", clsConexion.ConexionBD());
            // Reads the complement table a second time, but only the rows whose MontoRecursoPropio
            // is above zero. An empty result is what leaves out the EntidadSNCF element and its
            // values in the original string.
            SqlDataAdapter daEntidadSNCF = new SqlDataAdapter("SELECT OrigenRecurso,MontoRecursoPropio FROM  " + CodigoEmpresa + "nominacomplemento WHERE MontoRecursoPropio>0 AND FolioDocumento=@Folio AND Estado='Activo'", clsConexion.ConexionBD());
            
            // Concept lines come from nominadesglose; each active row becomes one cfdi:Concepto,
            // in the order the table returns them.
            SqlDataAdapter daConcepto = new SqlDataAdapter("SELECT * FROM  " + CodigoEmpresa + "nominadesglose WHERE  FolioDocumento=@Folio AND Estado='Activo'", clsConexion.ConexionBD());

            da.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            daCfdi.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            daCFDIRelacionados.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            daEmpresa.SelectCommand.Parameters.AddWithValue("@Codigo", CodigoEmpresa);
            daReceptor.SelectCommand.Parameters.AddWithValue("@Codigo", ReceptorFacturacion);
            daComplemento.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            daPercepcion.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            daDeduccion.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            daIncapacidad.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            daHorasExtra.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            daSubContratacion.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            daAccionesOTitulos.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            daOtroPago.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            daJubilacionPensionRetiro.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            daSeparacionIndemnizacion.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            daCompensacionSaldosAFavor.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            daEntidadSNCF.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);
            daConcepto.SelectCommand.Parameters.AddWithValue("@Folio", FolioDocumento);

            // Each Fill creates a DataTable under the given name. Later code reads Rows[0] of
            // Documento, Cfdi, Emisor, Receptor and Complemento without counting first, so the
            // folio needs at least one row in each of them or an IndexOutOfRangeException is
            // thrown instead of an Error message.
            da.Fill(dtsNomina, "Documento");
            daCfdi.Fill(dtsNomina, "Cfdi");
            daCFDIRelacionados.Fill(dtsNomina, "CFDIRelacionados");
            daEmpresa.Fill(dtsNomina, "Emisor");
            daReceptor.Fill(dtsNomina, "Receptor");
            daComplemento.Fill(dtsNomina, "Complemento");
            
            daPercepcion.Fill(dtsNomina, "Percepcion");
            daDeduccion.Fill(dtsNomina, "Deduccion");
            daIncapacidad.Fill(dtsNomina, "Incapacidad");
            daHorasExtra.Fill(dtsNomina, "HorasExtra");
            daSubContratacion.Fill(dtsNomina, "SubContratacion");
            daAccionesOTitulos.Fill(dtsNomina, "AccionesOTitulos");
            daOtroPago.Fill(dtsNomina, "OtroPago");
            daJubilacionPensionRetiro.Fill(dtsNomina, "JubilacionPensionRetiro");
            daSeparacionIndemnizacion.Fill(dtsNomina, "SeparacionIndemnizacion");
            daCompensacionSaldosAFavor.Fill(dtsNomina, "CompensacionSaldosAFavor");
            daEntidadSNCF.Fill(dtsNomina, "EntidadSNCF");

            daConcepto.Fill(dtsNomina, "Concepto");
            
            // Takes the certificate bytes, key bytes and decrypted password from the Emisor row.
            // If any of the three is absent, the method returns here with the combined message
            // before anything is signed.
            CrearCertificados(out Error, dtsNomina.Tables["Emisor"], out ArchivoCer, out ArchivoKey, out Contrasena);
            if (Error != "") return;

            // Sello has to run before CadenaOriginal because the certificate number it extracts is
            // one of the values inside the signed string.
            Sello(out Error, out NoCertificado, out Certificado, Contrasena, ArchivoCer, ArchivoKey);
            string StrOriginal = CadenaOriginal(dtsNomina, NoCertificado);

            // Signs with the same key bytes and password that Sello has just checked; if the key
            // cannot be loaded, SelloDigital comes back empty.
            SelloDig(out SelloDigital, StrOriginal, Contrasena, ArchivoKey);
            // At this point Error still holds the result of Sello, so this line stops the run when
            // the certificate or key step reported a failure.
            if (Error != "") return;

            // The document date is written with the fixed pattern yyyy-MM-ddTHH:mm:ss and no zone
            // offset; CadenaOriginal formats the same column with the same pattern so that the
            // Fecha attribute and the signed text agree.
            DateTime dt = Convert.ToDateTime(dtsNomina.Tables["Documento"].Rows[0]["FechaDocumento"].ToString());
            string fecha1 = dt.ToString("yyyy-MM-ddTHH:mm:ss");
            //Comienza el CFDI
            const string strNamespace = "http://www.sat.gob.mx/cfd/3";
            // Elements of the receipt use the CFDI 3.3 namespace and payroll elements use the
            // nomina12 namespace. Each node is created in its namespace and then given the
            // matching prefix, so the output shows cfdi: and nomina12: names.
            const string strNamespaceNS = "cfdi";
            const string strNamespaceNomina = "http://www.sat.gob.mx/nomina12";
            const string strNamespaceNS2 = "nomina12";

            // The whole tree is built in memory and serialized only once it is finished. The order
            // of the AppendChild calls below fixes the element order in the output.
            XmlDocument miXmlTemporal = new XmlDocument();
            XmlDeclaration dec;
            XmlElement root;
            XmlNode CFD;
            XmlNode CFDIRelacionados;
            XmlNode CFDIRelacionado;
            XmlNode Emisor;
            XmlNode Receptor;
            XmlNode Conceptos;
            XmlNode Concepto;
            XmlNode Complemento;
            XmlNode Nomina; //Comienza el Complemento de Nomina
            XmlNode Receptor2;
            XmlNode Emisor2;
            XmlNode EntidadSNCF;
            XmlNode SubContratacion;
            XmlNode Percepciones;
            XmlNode Percepcion;
            XmlNode AccionesOTitulos;
            XmlNode HorasExtra;
            XmlNode JubilacionPensionRetiro;
            XmlNode SeparacionIndemnizacion;
            XmlNode Deducciones;
            XmlNode Deduccion;
            XmlNode OtrosPagos;
            XmlNode OtroPago;
            XmlNode SubsidioAlEmpleo;
            XmlNode CompensacionSaldosAFavor;
            XmlNode Incapacidades;
            XmlNode Incapacidad;

            // With an empty document, DocumentElement is null, and InsertBefore with a null
            // reference node adds the declaration as the first child, ahead of the Comprobante
            // appended at the end.
            dec = miXmlTemporal.CreateXmlDeclaration("1.0", "UTF-8", "");
            root = miXmlTemporal.DocumentElement;
            miXmlTemporal.InsertBefore(dec, root);

            // Creando la raíz 
            CFD = miXmlTemporal.CreateNode(XmlNodeType.Element, "Comprobante", strNamespace);
            // AgregaAtributo handles this one attribute name as a special case and creates it as
            // an xsi-prefixed attribute in the namespace passed here. Every other name is created
            // as a plain attribute.
            AgregaAtributo("S", "C", ref miXmlTemporal, ref CFD, "xsi:schemaLocation", "http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd http://www.sat.gob.mx/nomina12 http://www.sat.gob.mx/informacion_fiscal/factura_electronica/Documents/Complementoscfdi/nomina12.xsd", strNamespace);
            CFD.Prefix = strNamespaceNS;

            // Folio removes the series text from FolioNomina. Example: Serie N and FolioNomina
            // N1502 give 1502; with an empty Serie the whole folio is used. Replace removes every
            // occurrence of the series, not only a leading one. CadenaOriginal repeats this exact
            // expression, so the signed folio and the Folio attribute come out the same.
            string FolioAInsertar = dtsNomina.Tables["Cfdi"].Rows[0]["Serie"].ToString() == "" ? dtsNomina.Tables["Cfdi"].Rows[0]["FolioNomina"].ToString() : dtsNomina.Tables["Cfdi"].Rows[0]["FolioNomina"].ToString().Replace(dtsNomina.Tables["Cfdi"].Rows[0]["Serie"].ToString(), "");
            // The namespace declarations are added as ordinary attributes named xmlns:...; they
            // are passed with the obligatory flag S so that AgregaAtributo never drops them.
            AgregaAtributo("S", "C", ref miXmlTemporal, ref CFD, "xmlns:cfdi", strNamespace, "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref CFD, "xmlns:xs", "http://www.w3.org/2001/XMLSchema", "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref CFD, "xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance", "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref CFD, "xmlns:nomina", strNamespaceNomina, "");

            // The first two arguments of AgregaAtributo are the obligatory flag and the value
            // type. With S the attribute is always written. With N, Agregar writes it only when
            // the value is non-empty, and for the types N and $ also non-zero. Types starting with
            // $ are formatted to a fixed number of decimals before that test.
            AgregaAtributo("S", "N", ref miXmlTemporal, ref CFD, "Version", dtsNomina.Tables["Cfdi"].Rows[0]["Version"].ToString(), "");
            // Serie is optional text, so an empty series leaves the attribute out completely
            // instead of writing Serie="".
            AgregaAtributo("N", "C", ref miXmlTemporal, ref CFD, "Serie", dtsNomina.Tables["Cfdi"].Rows[0]["Serie"].ToString(), "");
            AgregaAtributo("N", "N", ref miXmlTemporal, ref CFD, "Folio", FolioAInsertar, "");
            AgregaAtributo("S", "D", ref miXmlTemporal, ref CFD, "Fecha", fecha1, "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref CFD, "FormaPago", dtsNomina.Tables["Cfdi"].Rows[0]["FormaDePago"].ToString(), "");
            AgregaAtributo("S", "$", ref miXmlTemporal, ref CFD, "SubTotal", dtsNomina.Tables["Documento"].Rows[0]["SubImporte"].ToString(), "");
            AgregaAtributo("S", "$", ref miXmlTemporal, ref CFD, "Descuento", dtsNomina.Tables["Documento"].Rows[0]["Descuentoindividual"].ToString(), "");
            AgregaAtributo("N", "C", ref miXmlTemporal, ref CFD, "Moneda", dtsNomina.Tables["Documento"].Rows[0]["CodigoMoneda"].ToString(), "");
            AgregaAtributo("S", "$", ref miXmlTemporal, ref CFD, "Total", dtsNomina.Tables["Documento"].Rows[0]["Total"].ToString(), "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref CFD, "TipoDeComprobante", dtsNomina.Tables["Cfdi"].Rows[0]["TipoDeComprobante"].ToString(), "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref CFD, "MetodoPago", dtsNomina.Tables["Cfdi"].Rows[0]["MetodoDePago"].ToString(), "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref CFD, "LugarExpedicion", dtsNomina.Tables["Cfdi"].Rows[0]["LugarExpedicion"].ToString(), "");
            // The seal, certificate number and certificate text come from the earlier steps. The
            // XML must carry the same NoCertificado that went into the signed string.
            AgregaAtributo("S", "C", ref miXmlTemporal, ref CFD, "Sello", SelloDigital, "");
            AgregaAtributo("S", "N", ref miXmlTemporal, ref CFD, "NoCertificado", NoCertificado, "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref CFD, "Certificado", Certificado, "");
            AgregaAtributo("N", "C", ref miXmlTemporal, ref CFD, "Confirmacion", dtsNomina.Tables["Cfdi"].Rows[0]["Confirmacion"].ToString(), "");

            // Only the first row's TipoDeRelacion is used for the whole group; each row then adds
            // one CfdiRelacionado carrying its UUIDRelacionado.
            if (dtsNomina.Tables["CFDIRelacionados"].Rows.Count > 0)
            {
                CFDIRelacionados = miXmlTemporal.CreateNode(XmlNodeType.Element, "CfdiRelacionados", strNamespace);
                CFDIRelacionados.Prefix = strNamespaceNS;
                AgregaAtributo("S", "C", ref miXmlTemporal, ref CFDIRelacionados, "TipoRelacion", dtsNomina.Tables["CFDIRelacionados"].Rows[0]["TipoDeRelacion"].ToString(), "");
                for (int i = 0; i < dtsNomina.Tables["CFDIRelacionados"].Rows.Count; i++)
                {
                    CFDIRelacionado = miXmlTemporal.CreateNode(XmlNodeType.Element, "CfdiRelacionado", strNamespace);
                    CFDIRelacionado.Prefix = strNamespaceNS;
                    AgregaAtributo("N", "C", ref miXmlTemporal, ref CFDIRelacionado, "UUID", dtsNomina.Tables["CFDIRelacionados"].Rows[i]["UUIDRelacionado"].ToString(), "");
                    CFDIRelacionados.AppendChild(CFDIRelacionado);
                }
                CFD.AppendChild(CFDIRelacionados);
            }

            //Emisor
            Emisor = miXmlTemporal.CreateNode(XmlNodeType.Element, "Emisor", strNamespace);
            Emisor.Prefix = strNamespaceNS;
            // Issuer data comes from the company row, with RazonSocial written as Nombre. The same
            // row later supplies the RFC handed to Timbrado and the RFC length test for the
            // payroll Curp.
            AgregaAtributo("S", "C", ref miXmlTemporal, ref Emisor, "Rfc", dtsNomina.Tables["Emisor"].Rows[0]["Rfc"].ToString(), "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref Emisor, "Nombre", dtsNomina.Tables["Emisor"].Rows[0]["RazonSocial"].ToString(), "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref Emisor, "RegimenFiscal", dtsNomina.Tables["Emisor"].Rows[0]["RegimenFiscal"].ToString(), "");
            CFD.AppendChild(Emisor);

            //Receptor
            Receptor = miXmlTemporal.CreateNode(XmlNodeType.Element, "Receptor", strNamespace);
            Receptor.Prefix = strNamespaceNS;
            // The receiver RFC and name come from the employee row found through
            // ReceptorFacturacion, while UsoCFDI comes from the cfdiemitidos row.
            AgregaAtributo("S", "C", ref miXmlTemporal, ref Receptor, "Rfc", dtsNomina.Tables["Receptor"].Rows[0]["Rfc"].ToString(), "");
            AgregaAtributo("N", "C", ref miXmlTemporal, ref Receptor, "Nombre", dtsNomina.Tables["Receptor"].Rows[0]["RazonSocial"].ToString(), "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref Receptor, "UsoCFDI", dtsNomina.Tables["Cfdi"].Rows[0]["UsoCFDI"].ToString(), "");
            CFD.AppendChild(Receptor);

            //Conceptos
            Conceptos = miXmlTemporal.CreateNode(XmlNodeType.Element, "Conceptos", strNamespace);
            // Conceptos is always appended, even when nominadesglose has no active rows, in which
            // case it stays empty.
            Conceptos.Prefix = strNamespaceNS;

            for (int ConP = 0; ConP <= dtsNomina.Tables["Concepto"].Rows.Count - 1; ConP++)
            {
                Concepto = miXmlTemporal.CreateNode(XmlNodeType.Element, "Concepto", strNamespace);
                Concepto.Prefix = strNamespaceNS;

                // Cantidad is converted to an integer, so a stored 1.0000 is written as 1.
                // CadenaOriginal makes the same conversion so that both texts carry the same
                // digits.
                int entera = Convert.ToInt32(dtsNomina.Tables["Concepto"].Rows[ConP]["Cantidad"]);

                AgregaAtributo("S", "C", ref miXmlTemporal, ref Concepto, "ClaveProdServ", dtsNomina.Tables["Concepto"].Rows[ConP]["ClaveProdServ"].ToString(), "");
                AgregaAtributo("S", "N", ref miXmlTemporal, ref Concepto, "Cantidad", entera.ToString(), "");
                AgregaAtributo("S", "C", ref miXmlTemporal, ref Concepto, "ClaveUnidad", dtsNomina.Tables["Concepto"].Rows[ConP]["ClaveUnidad"].ToString(), "");
                AgregaAtributo("S", "C", ref miXmlTemporal, ref Concepto, "Descripcion", dtsNomina.Tables["Concepto"].Rows[ConP]["Descripcion"].ToString(), "");
                AgregaAtributo("S", "$", ref miXmlTemporal, ref Concepto, "ValorUnitario", dtsNomina.Tables["Concepto"].Rows[ConP]["ValorUnitario"].ToString(), "");
                AgregaAtributo("S", "$", ref miXmlTemporal, ref Concepto, "Importe", dtsNomina.Tables["Concepto"].Rows[ConP]["SubImporte"].ToString(), "");
                // The concept's optional Descuento takes the complement's TotalDeducciones, so it
                // is left out whenever deductions total zero, and every concept line gets the same
                // figure.
                AgregaAtributo("N", "$", ref miXmlTemporal, ref Concepto, "Descuento", dtsNomina.Tables["Complemento"].Rows[0]["TotalDeducciones"].ToString(), "");

                Conceptos.AppendChild(Concepto);
            }
            CFD.AppendChild(Conceptos);

            //Comienza la seccion del Complemento de Nomina

            Complemento = miXmlTemporal.CreateNode(XmlNodeType.Element, "Complemento", strNamespace);
            // Complemento holds the nomina12 Nomina element; Nomina gets its attributes and child
            // sections first and is attached to Complemento, which goes into Comprobante at the
            // end.
            Complemento.Prefix = strNamespaceNS;

            Nomina = miXmlTemporal.CreateNode(XmlNodeType.Element, "Nomina", strNamespaceNomina);
            Nomina.Prefix = strNamespaceNS2;
            AgregaAtributo("S", "N", ref miXmlTemporal, ref Nomina, "Version", dtsNomina.Tables["Complemento"].Rows[0]["Version"].ToString(), "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref Nomina, "TipoNomina", dtsNomina.Tables["Complemento"].Rows[0]["TipoNomina"].ToString(), "");

            // All four complement dates are converted before use, and the three pay dates are
            // written as yyyy-MM-dd, without a time part.
            DateTime FechaPago = Convert.ToDateTime(dtsNomina.Tables["Complemento"].Rows[0]["FechaPago"]);
            DateTime FechaInicialPago = Convert.ToDateTime(dtsNomina.Tables["Complemento"].Rows[0]["FechaInicialPago"]);
            DateTime FechaFinalPago = Convert.ToDateTime(dtsNomina.Tables["Complemento"].Rows[0]["FechaFinalPago"]);
            DateTime FechaInicioRelLaboral = Convert.ToDateTime(dtsNomina.Tables["Complemento"].Rows[0]["FechaInicioRelLaboral"]);

            AgregaAtributo("S", "D", ref miXmlTemporal, ref Nomina, "FechaPago", FechaPago.ToString("yyyy-MM-dd"), "");
            AgregaAtributo("S", "D", ref miXmlTemporal, ref Nomina, "FechaInicialPago", FechaInicialPago.ToString("yyyy-MM-dd"), "");
            AgregaAtributo("S", "D", ref miXmlTemporal, ref Nomina, "FechaFinalPago", FechaFinalPago.ToString("yyyy-MM-dd"), "");
            // The type $3 formats to three decimals, so 15 becomes 15.000. Being obligatory,
            // NumDiasPagados is written even when it is zero.
            AgregaAtributo("S", "$3", ref miXmlTemporal, ref Nomina, "NumDiasPagados", dtsNomina.Tables["Complemento"].Rows[0]["NumDiasPagados"].ToString(), "");
            // Each of the three totals is tried only when rows of that kind exist. Even then it is
            // written only when non-zero, because it is passed as an optional $ value.
            if (dtsNomina.Tables["Percepcion"].Rows.Count > 0)
                AgregaAtributo("N", "$", ref miXmlTemporal, ref Nomina, "TotalPercepciones", dtsNomina.Tables["Complemento"].Rows[0]["TotalPercepciones"].ToString(), "");
            if (dtsNomina.Tables["Deduccion"].Rows.Count > 0)
                AgregaAtributo("N", "$", ref miXmlTemporal, ref Nomina, "TotalDeducciones", dtsNomina.Tables["Complemento"].Rows[0]["TotalDeducciones"].ToString(), "");
            if (dtsNomina.Tables["OtroPago"].Rows.Count > 0)
                AgregaAtributo("N", "$", ref miXmlTemporal, ref Nomina, "TotalOtrosPagos", dtsNomina.Tables["Complemento"].Rows[0]["TotalOtrosPagos"].ToString(), "");

            Complemento.AppendChild(Nomina);

            Emisor2 = miXmlTemporal.CreateNode(XmlNodeType.Element, "Emisor", strNamespaceNomina);
            Emisor2.Prefix = strNamespaceNS2;
            // Curp is added to the payroll issuer only when the company RFC has exactly 13
            // characters, and then only if the Curp column is not empty.
            if (dtsNomina.Tables["Emisor"].Rows[0]["Rfc"].ToString().Length == 13)
                AgregaAtributo("N", "C", ref miXmlTemporal, ref Emisor2, "Curp", dtsNomina.Tables["Emisor"].Rows[0]["Curp"].ToString(), "");
            // RegistroPatronal is considered only for contract types 01 to 08; any other code,
            // such as 09 or 99, leaves it out. CadenaOriginal tests the same list, so both texts
            // include or omit it together.
            if (dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "01" ||
                dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "02" || 
                dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "03" || 
                dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "04" ||
                dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "05" || 
                dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "06" || 
                dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "07" || 
                dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "08")
                AgregaAtributo("N", "C", ref miXmlTemporal, ref Emisor2, "RegistroPatronal", dtsNomina.Tables["Complemento"].Rows[0]["RegistroPatronal"].ToString(), "");
            AgregaAtributo("N", "C", ref miXmlTemporal, ref Emisor2, "RfcPatronOrigen", dtsNomina.Tables["Complemento"].Rows[0]["RfcPatronOrigen"].ToString(), "");
            // Only the first row of EntidadSNCF is read, and only when a complement row had a
            // positive MontoRecursoPropio.
            if (dtsNomina.Tables["EntidadSNCF"].Rows.Count > 0)
            {
                EntidadSNCF = miXmlTemporal.CreateNode(XmlNodeType.Element, "EntidadSNCF", strNamespaceNomina);
                EntidadSNCF.Prefix = strNamespaceNS2;
                AgregaAtributo("N", "C", ref miXmlTemporal, ref EntidadSNCF, "OrigenRecurso", dtsNomina.Tables["EntidadSNCF"].Rows[0]["OrigenRecurso"].ToString(), "");
                AgregaAtributo("N", "C", ref miXmlTemporal, ref EntidadSNCF, "MontoRecursoPropio", dtsNomina.Tables["EntidadSNCF"].Rows[0]["MontoRecursoPropio"].ToString(), "");
                Emisor2.AppendChild(EntidadSNCF);
            }
            Nomina.AppendChild(Emisor2);

            Receptor2 = miXmlTemporal.CreateNode(XmlNodeType.Element, "Receptor", strNamespaceNomina);
            Receptor2.Prefix = strNamespaceNS2;
            // The receiver CURP is obligatory and comes from the complement row, not from the
            // employee row that supplied the cfdi:Receptor data.
            AgregaAtributo("S", "C", ref miXmlTemporal, ref Receptor2, "Curp", dtsNomina.Tables["Complemento"].Rows[0]["CURP"].ToString(), "");
            AgregaAtributo("N", "C", ref miXmlTemporal, ref Receptor2, "NumSeguridadSocial", dtsNomina.Tables["Complemento"].Rows[0]["NumSeguridadSocial"].ToString(), "");
            // The date 1900-01-01 is treated as no start date, and it leaves FechaInicioRelLaboral
            // out of both the XML and the original string.
            if (FechaInicioRelLaboral.ToString("yyyy-MM-dd") != "1900-01-01")
                AgregaAtributo("N", "D", ref miXmlTemporal, ref Receptor2, "FechaInicioRelLaboral", FechaInicioRelLaboral.ToString("yyyy-MM-dd"), "");
            // The attribute name keeps its accented spelling, while the column it reads has none.
            AgregaAtributo("N", "C", ref miXmlTemporal, ref Receptor2, "Antigüedad", dtsNomina.Tables["Complemento"].Rows[0]["Antiguedad"].ToString(), "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref Receptor2, "TipoContrato", dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString(), "");
            // Rewrites Si to Sí in the DataSet row itself, not only in the output. CadenaOriginal
            // runs earlier and makes the same change, so the row may already hold Sí here; in
            // either case both texts carry the accented form.
            if (dtsNomina.Tables["Complemento"].Rows[0]["Sindicalizado"].ToString() == "Si")
                dtsNomina.Tables["Complemento"].Rows[0]["Sindicalizado"]= "Sí";
            AgregaAtributo("N", "C", ref miXmlTemporal, ref Receptor2, "Sindicalizado", dtsNomina.Tables["Complemento"].Rows[0]["Sindicalizado"].ToString(), "");
            AgregaAtributo("N", "C", ref miXmlTemporal, ref Receptor2, "TipoJornada", dtsNomina.Tables["Complemento"].Rows[0]["TipoJornada"].ToString(), "");
            AgregaAtributo("S", "N", ref miXmlTemporal, ref Receptor2, "TipoRegimen", dtsNomina.Tables["Complemento"].Rows[0]["TipoRegimen"].ToString(), "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref Receptor2, "NumEmpleado", dtsNomina.Tables["Complemento"].Rows[0]["NumEmpleado"].ToString(), "");
            AgregaAtributo("N", "C", ref miXmlTemporal, ref Receptor2, "Departamento", dtsNomina.Tables["Complemento"].Rows[0]["Departamento"].ToString(), "");
            AgregaAtributo("N", "C", ref miXmlTemporal, ref Receptor2, "Puesto", dtsNomina.Tables["Complemento"].Rows[0]["Puesto"].ToString(), "");
            AgregaAtributo("N", "N", ref miXmlTemporal, ref Receptor2, "RiesgoPuesto", dtsNomina.Tables["Complemento"].Rows[0]["RiesgoPuesto"].ToString(), "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref Receptor2, "PeriodicidadPago", dtsNomina.Tables["Complemento"].Rows[0]["PeriodicidadPago"].ToString(), "");
            // Banco is written only when CLABE is not 18 characters long. For example, a
            // 10-character account number gets the bank code, while an 18-character CLABE does
            // not. The account itself is an optional N value, so it is parsed as a number whenever
            // it is present.
            if (dtsNomina.Tables["Complemento"].Rows[0]["CLABE"].ToString().Length != 18)
            {
                AgregaAtributo("N", "N", ref miXmlTemporal, ref Receptor2, "Banco", dtsNomina.Tables["Complemento"].Rows[0]["Banco"].ToString(), "");
            }
            AgregaAtributo("N", "N", ref miXmlTemporal, ref Receptor2, "CuentaBancaria", dtsNomina.Tables["Complemento"].Rows[0]["CLABE"].ToString(), "");
            AgregaAtributo("N", "$", ref miXmlTemporal, ref Receptor2, "SalarioBaseCotApor", dtsNomina.Tables["Complemento"].Rows[0]["SalarioBaseCotApor"].ToString(), "");
            AgregaAtributo("N", "$", ref miXmlTemporal, ref Receptor2, "SalarioDiarioIntegrado", dtsNomina.Tables["Complemento"].Rows[0]["SalarioDiarioIntegrado"].ToString(), "");
            AgregaAtributo("S", "C", ref miXmlTemporal, ref Receptor2, "ClaveEntFed", dtsNomina.Tables["Complemento"].Rows[0]["ClaveEntidadFederativa"].ToString(), "");
            // Each subcontracting row adds one child under the payroll receiver, with its RFC and
            // a three-decimal PorcentajeTiempo, so 50 becomes 50.000.
            if (dtsNomina.Tables["SubContratacion"].Rows.Count > 0)
            {
                for (int ConP = 0; ConP <= dtsNomina.Tables["SubContratacion"].Rows.Count - 1; ConP++)
                {
                    SubContratacion = miXmlTemporal.CreateNode(XmlNodeType.Element, "SubContratacion", strNamespaceNomina);
                    SubContratacion.Prefix = strNamespaceNS2;
                    AgregaAtributo("S", "C", ref miXmlTemporal, ref SubContratacion, "RfcLabora", dtsNomina.Tables["SubContratacion"].Rows[ConP]["RfcLabora"].ToString(), "");
                    AgregaAtributo("S", "$3", ref miXmlTemporal, ref SubContratacion, "PorcentajeTiempo", dtsNomina.Tables["SubContratacion"].Rows[ConP]["PorcentajeTiempo"].ToString(), "");
                    Receptor2.AppendChild(SubContratacion);
                }
            }
            Nomina.AppendChild(Receptor2);
            if (dtsNomina.Tables["Percepcion"].Rows.Count > 0)
            {
                Percepciones = miXmlTemporal.CreateNode(XmlNodeType.Element, "Percepciones", strNamespaceNomina);
                Percepciones.Prefix = strNamespaceNS2;

                for (int ConP = 0; ConP <= dtsNomina.Tables["Percepcion"].Rows.Count - 1; ConP++)
                {
                    // This loop sets only totals, and each perception row's type chooses which
                    // total applies. Types 022, 023 and 025 choose TotalSeparacionIndemnizacion,
                    // 039 and 044 choose TotalJubilacionPensionRetiro, and any other type chooses
                    // TotalSueldos. Appending an attribute whose name is already present replaces
                    // it, so rows of types 001, 001 and 022 leave exactly one TotalSueldos and one
                    // TotalSeparacionIndemnizacion.
                    if (dtsNomina.Tables["Percepcion"].Rows[ConP]["TipoPercepcion"].ToString() != "022" &&
                        dtsNomina.Tables["Percepcion"].Rows[ConP]["TipoPercepcion"].ToString() != "023" &&
                        dtsNomina.Tables["Percepcion"].Rows[ConP]["TipoPercepcion"].ToString() != "025" &&
                        dtsNomina.Tables["Percepcion"].Rows[ConP]["TipoPercepcion"].ToString() != "039" &&
                        dtsNomina.Tables["Percepcion"].Rows[ConP]["TipoPercepcion"].ToString() != "044")
                        AgregaAtributo("S", "$", ref miXmlTemporal, ref Percepciones, "TotalSueldos", dtsNomina.Tables["Complemento"].Rows[0]["TotalSueldos"].ToString(), "");
                    if (dtsNomina.Tables["Percepcion"].Rows[ConP]["TipoPercepcion"].ToString() == "022" ||
                        dtsNomina.Tables["Percepcion"].Rows[ConP]["TipoPercepcion"].ToString() == "023" ||
                        dtsNomina.Tables["Percepcion"].Rows[ConP]["TipoPercepcion"].ToString() == "025")
                        AgregaAtributo("S", "$", ref miXmlTemporal, ref Percepciones, "TotalSeparacionIndemnizacion", dtsNomina.Tables["Complemento"].Rows[0]["TotalSeparacionIndemnizacion"].ToString(), "");
                    if (dtsNomina.Tables["Percepcion"].Rows[ConP]["TipoPercepcion"].ToString() == "039" ||
                        dtsNomina.Tables["Percepcion"].Rows[ConP]["TipoPercepcion"].ToString() == "044")
                        AgregaAtributo("S", "$", ref miXmlTemporal, ref Percepciones, "TotalJubilacionPensionRetiro", dtsNomina.Tables["Complemento"].Rows[0]["TotalJubilacionPensionRetiro"].ToString(), "");
                }

                    // TotalGravado and TotalExento are obligatory, so they appear even at 0.00
                    // whenever the document has perceptions.
                    AgregaAtributo("S", "$", ref miXmlTemporal, ref Percepciones, "TotalGravado", dtsNomina.Tables["Complemento"].Rows[0]["TotalGravado"].ToString(), "");
                    AgregaAtributo("S", "$", ref miXmlTemporal, ref Percepciones, "TotalExento", dtsNomina.Tables["Complemento"].Rows[0]["TotalExento"].ToString(), "");

                // A second pass over the same rows creates the Percepcion elements after all the
                // total attributes have been settled.
                for (int ConP = 0; ConP <= dtsNomina.Tables["Percepcion"].Rows.Count - 1; ConP++)
                {
                    Percepcion = miXmlTemporal.CreateNode(XmlNodeType.Element, "Percepcion", strNamespaceNomina);
                    Percepcion.Prefix = strNamespaceNS2;

                    AgregaAtributo("S", "N", ref miXmlTemporal, ref Percepcion, "TipoPercepcion", dtsNomina.Tables["Percepcion"].Rows[ConP]["TipoPercepcion"].ToString(), "");
                    AgregaAtributo("S", "C", ref miXmlTemporal, ref Percepcion, "Clave", dtsNomina.Tables["Percepcion"].Rows[ConP]["Clave"].ToString(), "");
                    AgregaAtributo("S", "C", ref miXmlTemporal, ref Percepcion, "Concepto", dtsNomina.Tables["Percepcion"].Rows[ConP]["Concepto"].ToString(), "");
                    AgregaAtributo("S", "$", ref miXmlTemporal, ref Percepcion, "ImporteGravado", dtsNomina.Tables["Percepcion"].Rows[ConP]["ImporteGravado"].ToString(), "");
                    AgregaAtributo("S", "$", ref miXmlTemporal, ref Percepcion, "ImporteExento", dtsNomina.Tables["Percepcion"].Rows[ConP]["ImporteExento"].ToString(), "");

                    Percepciones.AppendChild(Percepcion);

                    // Every AccionesOTitulos row is attached under each perception of type 045,
                    // with both values in six decimals; perceptions of other types get none of
                    // these rows.
                    if (dtsNomina.Tables["AccionesOTitulos"].Rows.Count > 0 && dtsNomina.Tables["Percepcion"].Rows[ConP]["TipoPercepcion"].ToString() == "045")
                    {
                        for (int AccTit = 0; AccTit <= dtsNomina.Tables["AccionesOTitulos"].Rows.Count - 1; AccTit++)
                        {
                            AccionesOTitulos = miXmlTemporal.CreateNode(XmlNodeType.Element, "AccionesOTitulos", strNamespaceNomina);
                            AccionesOTitulos.Prefix = strNamespaceNS2;

                            AgregaAtributo("S", "$6", ref miXmlTemporal, ref AccionesOTitulos, "ValorMercado", dtsNomina.Tables["AccionesOTitulos"].Rows[AccTit]["ValorMercado"].ToString(), "");
                            AgregaAtributo("S", "$6", ref miXmlTemporal, ref AccionesOTitulos, "PrecioAlOtorgarse", dtsNomina.Tables["AccionesOTitulos"].Rows[AccTit]["PrecioAlOtorgarse"].ToString(), "");
                            Percepcion.AppendChild(AccionesOTitulos);
                        }
                    }

                    // Overtime rows go under perceptions of type 019. Dias loses a trailing .0000,
                    // so 2.0000 becomes 2; since it is obligatory, no zero test applies to it.
                    if (dtsNomina.Tables["HorasExtra"].Rows.Count > 0 && dtsNomina.Tables["Percepcion"].Rows[ConP]["TipoPercepcion"].ToString() == "019")
                    {
                        for (int HrsExt = 0; HrsExt <= dtsNomina.Tables["HorasExtra"].Rows.Count - 1; HrsExt++)
                        {
                            HorasExtra = miXmlTemporal.CreateNode(XmlNodeType.Element, "HorasExtra", strNamespaceNomina);
                            HorasExtra.Prefix = strNamespaceNS2;

                            AgregaAtributo("S", "N", ref miXmlTemporal, ref HorasExtra, "Dias", dtsNomina.Tables["HorasExtra"].Rows[HrsExt]["Dias"].ToString().Replace(".0000", ""), "");
                            AgregaAtributo("S", "C", ref miXmlTemporal, ref HorasExtra, "TipoHoras", dtsNomina.Tables["HorasExtra"].Rows[HrsExt]["TipoHoras"].ToString(), "");
                            AgregaAtributo("S", "N", ref miXmlTemporal, ref HorasExtra, "HorasExtra", dtsNomina.Tables["HorasExtra"].Rows[HrsExt]["HorasExtras"].ToString(), "");
                            AgregaAtributo("S", "$", ref miXmlTemporal, ref HorasExtra, "ImportePagado", dtsNomina.Tables["HorasExtra"].Rows[HrsExt]["ImportePagado"].ToString(), "");
                            Percepcion.AppendChild(HorasExtra);
                        }
                    }
                }
                // Retirement rows and, after them, severance rows become children directly under
                // Percepciones, one element per row, after all Percepcion elements, and without
                // looking at perception types.
                for (int JPR = 0; JPR <= dtsNomina.Tables["JubilacionPensionRetiro"].Rows.Count - 1; JPR++)
                {
                    JubilacionPensionRetiro = miXmlTemporal.CreateNode(XmlNodeType.Element, "JubilacionPensionRetiro", strNamespaceNomina);
                    JubilacionPensionRetiro.Prefix = strNamespaceNS2;

                    AgregaAtributo("N", "$", ref miXmlTemporal, ref JubilacionPensionRetiro, "TotalUnaExhibicion", dtsNomina.Tables["JubilacionPensionRetiro"].Rows[JPR]["TotalUnaExhibicion"].ToString(), "");
                    AgregaAtributo("N", "$", ref miXmlTemporal, ref JubilacionPensionRetiro, "TotalParcialidad", dtsNomina.Tables["JubilacionPensionRetiro"].Rows[JPR]["TotalParcialidad"].ToString(), "");
                    AgregaAtributo("N", "$", ref miXmlTemporal, ref JubilacionPensionRetiro, "MontoDiario", dtsNomina.Tables["JubilacionPensionRetiro"].Rows[JPR]["MontoDiario"].ToString(), "");
                    AgregaAtributo("S", "$", ref miXmlTemporal, ref JubilacionPensionRetiro, "IngresoAcumulable", dtsNomina.Tables["JubilacionPensionRetiro"].Rows[JPR]["IngresoAcumulable"].ToString(), "");
                    AgregaAtributo("S", "$", ref miXmlTemporal, ref JubilacionPensionRetiro, "IngresoNoAcumulable", dtsNomina.Tables["JubilacionPensionRetiro"].Rows[JPR]["IngresoNoAcumulable"].ToString(), "");

                    Percepciones.AppendChild(JubilacionPensionRetiro);
                }
                // NumAñosServicio keeps the accented attribute name, while the value comes from
                // the NumAniosServicio column.
                for (int SI = 0; SI <= dtsNomina.Tables["SeparacionIndemnizacion"].Rows.Count - 1; SI++)
                {
                    SeparacionIndemnizacion = miXmlTemporal.CreateNode(XmlNodeType.Element, "SeparacionIndemnizacion", strNamespaceNomina);
                    SeparacionIndemnizacion.Prefix = strNamespaceNS2;

                    AgregaAtributo("S", "$", ref miXmlTemporal, ref SeparacionIndemnizacion, "TotalPagado", dtsNomina.Tables["SeparacionIndemnizacion"].Rows[SI]["TotalPagado"].ToString(), "");
                    AgregaAtributo("S", "N", ref miXmlTemporal, ref SeparacionIndemnizacion, "NumAñosServicio", dtsNomina.Tables["SeparacionIndemnizacion"].Rows[SI]["NumAniosServicio"].ToString(), "");
                    AgregaAtributo("S", "$", ref miXmlTemporal, ref SeparacionIndemnizacion, "UltimoSueldoMensOrd", dtsNomina.Tables["SeparacionIndemnizacion"].Rows[SI]["UltimoSueldoMensOrd"].ToString(), "");
                    AgregaAtributo("S", "$", ref miXmlTemporal, ref SeparacionIndemnizacion, "IngresoAcumulable", dtsNomina.Tables["SeparacionIndemnizacion"].Rows[SI]["IngresoAcumulable"].ToString(), "");
                    AgregaAtributo("S", "$", ref miXmlTemporal, ref SeparacionIndemnizacion, "IngresoNoAcumulable", dtsNomina.Tables["SeparacionIndemnizacion"].Rows[SI]["IngresoNoAcumulable"].ToString(), "");

                    Percepciones.AppendChild(SeparacionIndemnizacion);
                }
                
                Nomina.AppendChild(Percepciones);
            }
            if (dtsNomina.Tables["Deduccion"].Rows.Count > 0)
            {
                Deducciones = miXmlTemporal.CreateNode(XmlNodeType.Element, "Deducciones", strNamespaceNomina);
                Deducciones.Prefix = strNamespaceNS2;

                // TotalOtrasDeducciones is optional, so it disappears when zero, while each
                // deduction row below is always written.
                AgregaAtributo("N", "$", ref miXmlTemporal, ref Deducciones, "TotalOtrasDeducciones", dtsNomina.Tables["Complemento"].Rows[0]["TotalOtrasDeducciones"].ToString(), "");
                if (Convert.ToDouble(dtsNomina.Tables["Complemento"].Rows[0]["TotalImpuestosRetenidos"].ToString()) > 0)
                    AgregaAtributo("N", "$", ref miXmlTemporal, ref Deducciones, "TotalImpuestosRetenidos", dtsNomina.Tables["Complemento"].Rows[0]["TotalImpuestosRetenidos"].ToString(), "");

                for (int ConP = 0; ConP <= dtsNomina.Tables["Deduccion"].Rows.Count - 1; ConP++)
                {
                    Deduccion = miXmlTemporal.CreateNode(XmlNodeType.Element, "Deduccion", strNamespaceNomina);
                    Deduccion.Prefix = strNamespaceNS2;

                    // Deduction rows use the perception column names: the type is read from
                    // TipoPercepcion and the amount from ImporteGravado.
                    AgregaAtributo("S", "N", ref miXmlTemporal, ref Deduccion, "TipoDeduccion", dtsNomina.Tables["Deduccion"].Rows[ConP]["TipoPercepcion"].ToString(), "");
                    AgregaAtributo("S", "C", ref miXmlTemporal, ref Deduccion, "Clave", dtsNomina.Tables["Deduccion"].Rows[ConP]["Clave"].ToString(), "");
                    AgregaAtributo("S", "C", ref miXmlTemporal, ref Deduccion, "Concepto", dtsNomina.Tables["Deduccion"].Rows[ConP]["Concepto"].ToString(), "");
                    AgregaAtributo("S", "$", ref miXmlTemporal, ref Deduccion, "Importe", dtsNomina.Tables["Deduccion"].Rows[ConP]["ImporteGravado"].ToString(), "");

                    Deducciones.AppendChild(Deduccion);
                }
                Nomina.AppendChild(Deducciones);
            }
            if (dtsNomina.Tables["OtroPago"].Rows.Count > 0)
            {
                OtrosPagos = miXmlTemporal.CreateNode(XmlNodeType.Element, "OtrosPagos", strNamespaceNomina);
                OtrosPagos.Prefix = strNamespaceNS2;

                for (int ConP = 0; ConP <= dtsNomina.Tables["OtroPago"].Rows.Count - 1; ConP++)
                {
                    OtroPago = miXmlTemporal.CreateNode(XmlNodeType.Element, "OtroPago", strNamespaceNomina);
                    OtroPago.Prefix = strNamespaceNS2;

                    // TipoOtroPago is obligatory and of type N, so it is written as stored without
                    // any numeric test.
                    AgregaAtributo("S", "N", ref miXmlTemporal, ref OtroPago, "TipoOtroPago", dtsNomina.Tables["OtroPago"].Rows[ConP]["TipoOtroPago"].ToString(), "");
                    AgregaAtributo("S", "C", ref miXmlTemporal, ref OtroPago, "Clave", dtsNomina.Tables["OtroPago"].Rows[ConP]["Clave"].ToString(), "");
                    AgregaAtributo("S", "C", ref miXmlTemporal, ref OtroPago, "Concepto", dtsNomina.Tables["OtroPago"].Rows[ConP]["Concepto"].ToString(), "");
                    AgregaAtributo("S", "$", ref miXmlTemporal, ref OtroPago, "Importe", dtsNomina.Tables["OtroPago"].Rows[ConP]["Importe"].ToString(), "");

                    OtrosPagos.AppendChild(OtroPago);

                    // SubsidioAlEmpleo depends only on the complement's SubsidioCausado, not on
                    // the OtroPago row, so when that amount is positive every OtroPago element
                    // gets its own copy.
                    if (Convert.ToDouble(dtsNomina.Tables["Complemento"].Rows[0]["SubsidioCausado"]) > 0)
                    {
                        SubsidioAlEmpleo = miXmlTemporal.CreateNode(XmlNodeType.Element, "SubsidioAlEmpleo", strNamespaceNomina);
                        SubsidioAlEmpleo.Prefix = strNamespaceNS2;

                        AgregaAtributo("S", "$", ref miXmlTemporal, ref SubsidioAlEmpleo, "SubsidioCausado", dtsNomina.Tables["Complemento"].Rows[0]["SubsidioCausado"].ToString(), "");
                        OtroPago.AppendChild(SubsidioAlEmpleo);
                    }
                    // A compensation element is created for each OtroPago element whenever the
                    // folio has compensation rows, and its attributes are filled from those rows.
                    if (dtsNomina.Tables["CompensacionSaldosAFavor"].Rows.Count > 0)
                    {
                        CompensacionSaldosAFavor = miXmlTemporal.CreateNode(XmlNodeType.Element, "CompensacionSaldosAFavor", strNamespaceNomina);
                        CompensacionSaldosAFavor.Prefix = strNamespaceNS2;

                        for (int CSAF = 0; CSAF <= dtsNomina.Tables["CompensacionSaldosAFavor"].Rows.Count - 1; CSAF++)
                        {
                            AgregaAtributo("S", "$", ref miXmlTemporal, ref CompensacionSaldosAFavor, "SaldoAFavor", dtsNomina.Tables["CompensacionSaldosAFavor"].Rows[CSAF]["SaldoAFavor"].ToString(), "");
                            AgregaAtributo("S", "N", ref miXmlTemporal, ref CompensacionSaldosAFavor, "Año", dtsNomina.Tables["CompensacionSaldosAFavor"].Rows[CSAF]["Anio"].ToString(), "");
                            AgregaAtributo("S", "$", ref miXmlTemporal, ref CompensacionSaldosAFavor, "RemanenteSalFav", dtsNomina.Tables["CompensacionSaldosAFavor"].Rows[CSAF]["RemanenteSalFav"].ToString(), "");

                            OtroPago.AppendChild(CompensacionSaldosAFavor);
                        }
                    }
                }
                Nomina.AppendChild(OtrosPagos);
            }
            // Each disability row adds one element: DiasIncapacidad loses a trailing .0000, and
            // ImporteMonetario reads the Descuento column and is left out when zero.
            if (dtsNomina.Tables["Incapacidad"].Rows.Count > 0)
            {
                Incapacidades = miXmlTemporal.CreateNode(XmlNodeType.Element, "Incapacidades", strNamespaceNomina);
                Incapacidades.Prefix = strNamespaceNS2;

                for (int ConP = 0; ConP <= dtsNomina.Tables["Incapacidad"].Rows.Count - 1; ConP++)
                {
                    Incapacidad = miXmlTemporal.CreateNode(XmlNodeType.Element, "Incapacidad", strNamespaceNomina);
                    Incapacidad.Prefix = strNamespaceNS2;

                    AgregaAtributo("S", "N", ref miXmlTemporal, ref Incapacidad, "DiasIncapacidad", dtsNomina.Tables["Incapacidad"].Rows[ConP]["DiasIncapacidad"].ToString().Replace(".0000", ""), "");
                    AgregaAtributo("S", "N", ref miXmlTemporal, ref Incapacidad, "TipoIncapacidad", dtsNomina.Tables["Incapacidad"].Rows[ConP]["TipoIncapacidad"].ToString(), "");
                    AgregaAtributo("N", "$", ref miXmlTemporal, ref Incapacidad, "ImporteMonetario", dtsNomina.Tables["Incapacidad"].Rows[ConP]["Descuento"].ToString(), "");

                    Incapacidades.AppendChild(Incapacidad);
                }

                Nomina.AppendChild(Incapacidades);
            }
            // Termina el Complemento

            Complemento.AppendChild(Nomina);

            // Completes the tree: Complemento goes last inside Comprobante, after
            // CfdiRelacionados, Emisor, Receptor and Conceptos, and the Comprobante then becomes
            // the document element.
            CFD.AppendChild(Complemento);

            // Termina el CFD
            miXmlTemporal.AppendChild(CFD);

            // Obtener el conjunto de bytes del XML
            Byte[] arreglobytes = System.Text.Encoding.UTF8.GetBytes(miXmlTemporal.OuterXml);

            // Invocar el Web Service
            Timbrado(out Error, out XmlTimbrado, arreglobytes, dtsNomina.Tables["Emisor"].Rows[0]["Rfc"].ToString(), TipoTimbrado);
            // A Recuperado result is taken as success, so Error is cleared and ActualizarDocumento
            // is not called. Any other non-empty Error is returned unchanged.
            if (Error == "Recuperado")
            {
                Error = "";
            }
            else
            {
                if (Error != "") return;
                // Saving is wrapped so that a failure while reading the stamped XML or writing the
                // rows comes back as a message in Error instead of as an exception.
                try
                {
                    ActualizarDocumento(FolioDocumento, XmlTimbrado, TipoTimbrado, CodigoEmpresa);
                }
                catch (Exception ex)
                {
                    Error = "No se pudo guardar el documento timbrado: " + ex.Message;
                }
            }
        }
        /// <summary>
        /// Builds the pipe-delimited original string that SelloDig signs. It starts with ||, each
        /// accepted value adds value|, and a final | closes it; two values 3.3 and 1500.00 alone
        /// would give ||3.3|1500.00||. The field names passed to AgregaDatoCO are never written, so
        /// only the order and the obligatory and type flags matter. Besides the DataSet it needs
        /// the certificate number from Sello, and it writes Sí back into the Sindicalizado column
        /// of the row it reads.
        /// </summary>
        public string CadenaOriginal(DataSet dtsNomina, string NoCertificado)
        {
            DateTime dt = Convert.ToDateTime(dtsNomina.Tables["Documento"].Rows[0]["FechaDocumento"].ToString());

            // Uses the same folio rule as TimbrarDocumento, so the folio inside the signed string
            // matches the Folio attribute character for character.
            string FolioAInsertar = dtsNomina.Tables["Cfdi"].Rows[0]["Serie"].ToString() == "" ? dtsNomina.Tables["Cfdi"].Rows[0]["FolioNomina"].ToString() : dtsNomina.Tables["Cfdi"].Rows[0]["FolioNomina"].ToString().Replace(dtsNomina.Tables["Cfdi"].Rows[0]["Serie"].ToString(), "");

            string Cadena = "||";

            // Values are added in the order the string needs: receipt attributes first, then
            // related CFDIs, issuer, receiver, concepts and finally the nomina12 complement.
            AgregaDatoCO(ref Cadena, "S", "N", "Version", dtsNomina.Tables["Cfdi"].Rows[0]["Version"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "N", "Serie", dtsNomina.Tables["Cfdi"].Rows[0]["Serie"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "N", "Folio", FolioAInsertar, "0");
            AgregaDatoCO(ref Cadena, "S", "D", "Fecha", dt.ToString("yyyy-MM-ddTHH:mm:ss"), "0");
            AgregaDatoCO(ref Cadena, "S", "C", "FormaDePago", dtsNomina.Tables["Cfdi"].Rows[0]["FormaDePago"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "C", "NoCertificado", NoCertificado, "0");
            AgregaDatoCO(ref Cadena, "S", "$", "SubTotal", dtsNomina.Tables["Documento"].Rows[0]["SubImporte"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "$", "Descuento", dtsNomina.Tables["Documento"].Rows[0]["Descuentoindividual"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "N", "C", "Moneda", dtsNomina.Tables["Documento"].Rows[0]["CodigoMoneda"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "$", "Total", dtsNomina.Tables["Documento"].Rows[0]["Total"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "C", "TipoDeComprobante", dtsNomina.Tables["Cfdi"].Rows[0]["TipoDeComprobante"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "C", "MetodoDePago", dtsNomina.Tables["Cfdi"].Rows[0]["MetodoDePago"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "C", "LugarExpedicion", dtsNomina.Tables["Cfdi"].Rows[0]["LugarExpedicion"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "N", "C", "Confirmacion", dtsNomina.Tables["Cfdi"].Rows[0]["Confirmacion"].ToString(), "0");
            // The relation type is added once, from the first row, followed by one UUID per
            // related row, the same layout as the XML.
            if (dtsNomina.Tables["CFDIRelacionados"].Rows.Count > 0)
            {
                AgregaDatoCO(ref Cadena, "S", "C", "TipoRelacion", dtsNomina.Tables["CFDIRelacionados"].Rows[0]["TipoDeRelacion"].ToString(), "0");
                for (int i = 0; i < dtsNomina.Tables["CFDIRelacionados"].Rows.Count; i++)
                {
                    AgregaDatoCO(ref Cadena, "S", "C", "UUID", dtsNomina.Tables["CFDIRelacionados"].Rows[i]["UUIDRelacionado"].ToString(), "0");
                }
            }
            // Issuer RFC, name and tax regime come from the company row, then the receiver's RFC
            // and name from the employee row, and UsoCFDI from the cfdiemitidos row.
            AgregaDatoCO(ref Cadena, "S", "C", "rfc", dtsNomina.Tables["Emisor"].Rows[0]["Rfc"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "C", "nombre", dtsNomina.Tables["Emisor"].Rows[0]["RazonSocial"].ToString(), "");
            AgregaDatoCO(ref Cadena, "S", "C", "Regimen", dtsNomina.Tables["Emisor"].Rows[0]["RegimenFiscal"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "C", "Rfc", dtsNomina.Tables["Receptor"].Rows[0]["Rfc"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "N", "C", "Nombre", dtsNomina.Tables["Receptor"].Rows[0]["RazonSocial"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "N", "C", "UsoCFDI", dtsNomina.Tables["Cfdi"].Rows[0]["UsoCFDI"].ToString(), "0");
            for (int i = 0; i < dtsNomina.Tables["Concepto"].Rows.Count; i++)
            {
                AgregaDatoCO(ref Cadena, "S", "C", "ClaveProdserv", dtsNomina.Tables["Concepto"].Rows[i]["ClaveProdServ"].ToString(), "");
                // The same integer conversion as in the XML is applied, so a stored 1.0000 becomes
                // 1 here too.
                int entera = Convert.ToInt32(dtsNomina.Tables["Concepto"].Rows[i]["Cantidad"]);
                AgregaDatoCO(ref Cadena, "S", "N", "Cantidad", entera.ToString(), "0");
                AgregaDatoCO(ref Cadena, "S", "C", "ClaveUnidad", dtsNomina.Tables["Concepto"].Rows[i]["ClaveUnidad"].ToString(), "");
                AgregaDatoCO(ref Cadena, "S", "C", "Descripcion", dtsNomina.Tables["Concepto"].Rows[i]["Descripcion"].ToString(), "");
                AgregaDatoCO(ref Cadena, "S", "$", "ValorUnitario", dtsNomina.Tables["Concepto"].Rows[i]["ValorUnitario"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "S", "$", "Importe", dtsNomina.Tables["Concepto"].Rows[i]["Importe"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "N", "$", "Descuento", dtsNomina.Tables["Complemento"].Rows[0]["TotalDeducciones"].ToString(), "0");
            }

            // The complement dates are converted again from the same columns and formatted as
            // yyyy-MM-dd, matching the attributes written later.
            DateTime FechaPago = Convert.ToDateTime(dtsNomina.Tables["Complemento"].Rows[0]["FechaPago"]);
            DateTime FechaInicialPago = Convert.ToDateTime(dtsNomina.Tables["Complemento"].Rows[0]["FechaInicialPago"]);
            DateTime FechaFinalPago = Convert.ToDateTime(dtsNomina.Tables["Complemento"].Rows[0]["FechaFinalPago"]);
            DateTime FechaInicioRelLaboral = Convert.ToDateTime(dtsNomina.Tables["Complemento"].Rows[0]["FechaInicioRelLaboral"]);

            AgregaDatoCO(ref Cadena, "S", "N", "Version", dtsNomina.Tables["Complemento"].Rows[0]["Version"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "C", "TipoNomina", dtsNomina.Tables["Complemento"].Rows[0]["TipoNomina"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "D", "FechaPago", FechaPago.ToString("yyyy-MM-dd"), "0");
            AgregaDatoCO(ref Cadena, "S", "D", "FechaInicialPago", FechaInicialPago.ToString("yyyy-MM-dd"), "0");
            AgregaDatoCO(ref Cadena, "S", "D", "FechaFinalPago", FechaFinalPago.ToString("yyyy-MM-dd"), "0");
            AgregaDatoCO(ref Cadena, "S", "$3", "NumDiasPagados", dtsNomina.Tables["Complemento"].Rows[0]["NumDiasPagados"].ToString(), "0");
            // Each total is tried only when rows of that kind exist, matching the conditions used
            // when the XML is built.
            if (dtsNomina.Tables["Percepcion"].Rows.Count > 0) 
                AgregaDatoCO(ref Cadena, "N", "$", "TotalPercepciones", dtsNomina.Tables["Complemento"].Rows[0]["TotalPercepciones"].ToString(), "0");
            if (dtsNomina.Tables["Deduccion"].Rows.Count > 0) 
                AgregaDatoCO(ref Cadena, "N", "$", "TotalDeducciones", dtsNomina.Tables["Complemento"].Rows[0]["TotalDeducciones"].ToString(), "0");
            if (dtsNomina.Tables["OtroPago"].Rows.Count > 0) 
                AgregaDatoCO(ref Cadena, "N", "$", "TotalOtrosPagos", dtsNomina.Tables["Complemento"].Rows[0]["TotalOtrosPagos"].ToString(), "0");

            // The same RFC-length and contract-type conditions as the XML decide whether Curp and
            // RegistroPatronal are included.
            if (dtsNomina.Tables["Emisor"].Rows[0]["Rfc"].ToString().Length == 13)
                AgregaDatoCO(ref Cadena, "N", "C", "Curp", dtsNomina.Tables["Emisor"].Rows[0]["Curp"].ToString(), "0");
            if (dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "01" || 
                dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "02" || 
                dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "03" || 
                dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "04" || 
                dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "05" || 
                dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "06" || 
                dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "07" || 
                dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString() == "08")
                AgregaDatoCO(ref Cadena, "N", "C", "RegistroPatronal", dtsNomina.Tables["Complemento"].Rows[0]["RegistroPatronal"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "N", "C", "RfcPatronOrigen", dtsNomina.Tables["Complemento"].Rows[0]["RfcPatronOrigen"].ToString(), "0");
            // Origin and own-resource amount are read from the first row of EntidadSNCF, and only
            // when that table has rows.
            if (dtsNomina.Tables["EntidadSNCF"].Rows.Count > 0)
            {
                AgregaDatoCO(ref Cadena, "S", "C", "OrigenRecurso", dtsNomina.Tables["EntidadSNCF"].Rows[0]["OrigenRecurso"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "N", "$", "MontoRecursoPropio", dtsNomina.Tables["EntidadSNCF"].Rows[0]["MontoRecursoPropio"].ToString(), "0");
            }
            AgregaDatoCO(ref Cadena, "S", "C", "Curp", dtsNomina.Tables["Complemento"].Rows[0]["CURP"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "N", "C", "NumSeguridadSocial", dtsNomina.Tables["Complemento"].Rows[0]["NumSeguridadSocial"].ToString(), "0");
            // The 1900-01-01 date leaves FechaInicioRelLaboral out here, just as it does in the
            // XML.
            if (FechaInicioRelLaboral.ToString("yyyy-MM-dd") != "1900-01-01")
                AgregaDatoCO(ref Cadena, "N", "D", "FechaInicioRelLaboral", FechaInicioRelLaboral.ToString("yyyy-MM-dd"), "0");
            AgregaDatoCO(ref Cadena, "N", "C", "Antigüedad", dtsNomina.Tables["Complemento"].Rows[0]["Antiguedad"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "C", "TipoContrato", dtsNomina.Tables["Complemento"].Rows[0]["TipoContrato"].ToString(), "0");
            // Rewrites Si to Sí in the DataSet row, so the XML built afterwards reads the accented
            // value directly.
            if (dtsNomina.Tables["Complemento"].Rows[0]["Sindicalizado"].ToString() == "Si")
                dtsNomina.Tables["Complemento"].Rows[0]["Sindicalizado"] = "Sí";
            AgregaDatoCO(ref Cadena, "N", "C", "Sindicalizado", dtsNomina.Tables["Complemento"].Rows[0]["Sindicalizado"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "N", "C", "TipoJornada", dtsNomina.Tables["Complemento"].Rows[0]["TipoJornada"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "N", "TipoRegimen", dtsNomina.Tables["Complemento"].Rows[0]["TipoRegimen"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "C", "NumEmpleado", dtsNomina.Tables["Complemento"].Rows[0]["NumEmpleado"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "N", "C", "Departamento", dtsNomina.Tables["Complemento"].Rows[0]["Departamento"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "N", "C", "Puesto", dtsNomina.Tables["Complemento"].Rows[0]["Puesto"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "N", "N", "RiesgoPuesto", dtsNomina.Tables["Complemento"].Rows[0]["RiesgoPuesto"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "C", "PeriodicidadPago", dtsNomina.Tables["Complemento"].Rows[0]["PeriodicidadPago"].ToString(), "0");
            // Banco is included only when CLABE is not 18 characters long, the same condition used
            // for the XML.
            if (dtsNomina.Tables["Complemento"].Rows[0]["CLABE"].ToString().Length != 18)
            {
                AgregaDatoCO(ref Cadena, "N", "C", "Banco", dtsNomina.Tables["Complemento"].Rows[0]["Banco"].ToString(), "0");
            }
            AgregaDatoCO(ref Cadena, "N", "C", "CuentaBancaria", dtsNomina.Tables["Complemento"].Rows[0]["CLABE"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "N", "$", "SalarioBaseCotApor", dtsNomina.Tables["Complemento"].Rows[0]["SalarioBaseCotApor"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "N", "$", "SalarioDiarioIntegrado", dtsNomina.Tables["Complemento"].Rows[0]["SalarioDiarioIntegrado"].ToString(), "0");
            AgregaDatoCO(ref Cadena, "S", "C", "ClaveEntFed", dtsNomina.Tables["Complemento"].Rows[0]["ClaveEntidadFederativa"].ToString(), "0");
            // One RFC and a three-decimal percentage are added per subcontracting row, in table
            // order.
            if (dtsNomina.Tables["SubContratacion"].Rows.Count > 0)
            {
                for (int i = 0; i < dtsNomina.Tables["SubContratacion"].Rows.Count; i++)
                {
                    AgregaDatoCO(ref Cadena, "S", "C", "RfcLabora", dtsNomina.Tables["SubContratacion"].Rows[i]["RfcLabora"].ToString(), "0");
                    AgregaDatoCO(ref Cadena, "S", "$3", "PorcentajeTiempo", dtsNomina.Tables["SubContratacion"].Rows[i]["PorcentajeTiempo"].ToString(), "0");
                }
            }
            // The three category totals are optional $ values, so each appears only when non-zero,
            // while TotalGravado and TotalExento always appear.
            if (dtsNomina.Tables["Percepcion"].Rows.Count > 0)
            {
                AgregaDatoCO(ref Cadena, "N", "$", "TotalSueldos", dtsNomina.Tables["Complemento"].Rows[0]["TotalSueldos"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "N", "$", "TotalSeparacionIndemnizacion", dtsNomina.Tables["Complemento"].Rows[0]["TotalSeparacionIndemnizacion"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "N", "$", "TotalJubilacionPensionRetiro", dtsNomina.Tables["Complemento"].Rows[0]["TotalJubilacionPensionRetiro"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "S", "$", "TotalGravado", dtsNomina.Tables["Complemento"].Rows[0]["TotalGravado"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "S", "$", "TotalExento", dtsNomina.Tables["Complemento"].Rows[0]["TotalExento"].ToString(), "0");
            }
            for (int i = 0; i <= dtsNomina.Tables["Percepcion"].Rows.Count - 1; i++)
            {
                AgregaDatoCO(ref Cadena, "S", "C", "TipoPercepcion", dtsNomina.Tables["Percepcion"].Rows[i]["TipoPercepcion"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "S", "C", "Clave", dtsNomina.Tables["Percepcion"].Rows[i]["Clave"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "S", "C", "Concepto", dtsNomina.Tables["Percepcion"].Rows[i]["Concepto"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "S", "$", "ImporteGravado", dtsNomina.Tables["Percepcion"].Rows[i]["ImporteGravado"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "S", "$", "ImporteExento", dtsNomina.Tables["Percepcion"].Rows[i]["ImporteExento"].ToString(), "0");
                // The loop condition also checks the perception type, so the stock rows are added
                // only after a type 045 perception, and the overtime loop below adds its rows only
                // after type 019, following the nesting of the XML.
                for (int a = 0; a <= dtsNomina.Tables["AccionesOTitulos"].Rows.Count - 1 && dtsNomina.Tables["Percepcion"].Rows[i]["TipoPercepcion"].ToString() == "045"; a++)
                {
                    AgregaDatoCO(ref Cadena, "S", "$6", "ValorMercado", dtsNomina.Tables["AccionesOTitulos"].Rows[a]["ValorMercado"].ToString(), "0");
                    AgregaDatoCO(ref Cadena, "S", "$6", "PrecioAlOtorgarse", dtsNomina.Tables["AccionesOTitulos"].Rows[a]["PrecioAlOtorgarse"].ToString(), "0");
                }
                for (int a = 0; a <= dtsNomina.Tables["HorasExtra"].Rows.Count - 1 && dtsNomina.Tables["Percepcion"].Rows[i]["TipoPercepcion"].ToString() == "019"; a++)
                {
                    AgregaDatoCO(ref Cadena, "S", "N", "Dias", dtsNomina.Tables["HorasExtra"].Rows[a]["Dias"].ToString().Replace(".0000", ""), "0");
                    AgregaDatoCO(ref Cadena, "S", "C", "TipoHoras", dtsNomina.Tables["HorasExtra"].Rows[a]["TipoHoras"].ToString(), "0");
                    AgregaDatoCO(ref Cadena, "S", "N", "HorasExtra", dtsNomina.Tables["HorasExtra"].Rows[a]["HorasExtras"].ToString(), "0");
                    AgregaDatoCO(ref Cadena, "S", "$", "ImportePagado", dtsNomina.Tables["HorasExtra"].Rows[a]["ImportePagado"].ToString(), "0");
                }
            }
            // Retirement and then severance rows come after all perceptions, one group of values
            // per row, in the same order as the XML.
            if ( dtsNomina.Tables["JubilacionPensionRetiro"].Rows.Count > 0)
            {
                for (int a = 0; a <= dtsNomina.Tables["JubilacionPensionRetiro"].Rows.Count - 1; a++)
                {
                    AgregaDatoCO(ref Cadena, "N", "$", "TotalUnaExhibicion", dtsNomina.Tables["JubilacionPensionRetiro"].Rows[a]["TotalUnaExhibicion"].ToString(), "0");
                    AgregaDatoCO(ref Cadena, "N", "$", "TotalParcialidad", dtsNomina.Tables["JubilacionPensionRetiro"].Rows[a]["TotalParcialidad"].ToString(), "0");
                    AgregaDatoCO(ref Cadena, "N", "$", "MontoDiario", dtsNomina.Tables["JubilacionPensionRetiro"].Rows[a]["MontoDiario"].ToString(), "0");
                    AgregaDatoCO(ref Cadena, "S", "$", "IngresoAcumulable", dtsNomina.Tables["JubilacionPensionRetiro"].Rows[a]["IngresoAcumulable"].ToString(), "0");
                    AgregaDatoCO(ref Cadena, "S", "$", "IngresoNoAcumulable", dtsNomina.Tables["JubilacionPensionRetiro"].Rows[a]["IngresoNoAcumulable"].ToString(), "0");
                }
            }
            if (dtsNomina.Tables["SeparacionIndemnizacion"].Rows.Count > 0)
            {
                for (int a = 0; a <= dtsNomina.Tables["SeparacionIndemnizacion"].Rows.Count - 1; a++)
                {
                    AgregaDatoCO(ref Cadena, "S", "$", "Total20Pagado", dtsNomina.Tables["SeparacionIndemnizacion"].Rows[a]["TotalPagado"].ToString(), "0");
                    AgregaDatoCO(ref Cadena, "S", "N", "NumAñosServicio", dtsNomina.Tables["SeparacionIndemnizacion"].Rows[a]["NumAniosServicio"].ToString(), "0");
                    AgregaDatoCO(ref Cadena, "S", "$", "UltimoSueldoMensOrd", dtsNomina.Tables["SeparacionIndemnizacion"].Rows[a]["UltimoSueldoMensOrd"].ToString(), "0");
                    AgregaDatoCO(ref Cadena, "S", "$", "IngresoAcumulable", dtsNomina.Tables["SeparacionIndemnizacion"].Rows[a]["IngresoAcumulable"].ToString(), "0");
                    AgregaDatoCO(ref Cadena, "S", "$", "IngresoNoAcumulable", dtsNomina.Tables["SeparacionIndemnizacion"].Rows[a]["IngresoNoAcumulable"].ToString(), "0");
                }
            }
            // The deduction totals are tried only when deduction rows exist; as optional $ values,
            // zeros are skipped.
            if (dtsNomina.Tables["Deduccion"].Rows.Count > 0)
            {
                AgregaDatoCO(ref Cadena, "N","$","TotalOtrasDeducciones", dtsNomina.Tables["Complemento"].Rows[0]["TotalOtrasDeducciones"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "N","$","TotalImpuestosRetenidos", dtsNomina.Tables["Complemento"].Rows[0]["TotalImpuestosRetenidos"].ToString(), "0");
            }
            for (int i = 0; i <= dtsNomina.Tables["Deduccion"].Rows.Count - 1; i++)
            {
                AgregaDatoCO(ref Cadena, "S", "C", "TipoDeduccion", dtsNomina.Tables["Deduccion"].Rows[i]["TipoPercepcion"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "S", "C", "Clave", dtsNomina.Tables["Deduccion"].Rows[i]["Clave"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "S", "C", "Concepto", dtsNomina.Tables["Deduccion"].Rows[i]["Concepto"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "S", "$", "Importe", dtsNomina.Tables["Deduccion"].Rows[i]["ImporteGravado"].ToString(), "0");
            }
            // For each other-payment row the subsidy and every compensation row follow its own
            // four values, in the order the XML nests them.
            for (int i = 0; i <= dtsNomina.Tables["OtroPago"].Rows.Count - 1; i++)
            {
                AgregaDatoCO(ref Cadena, "S", "C", "TipoOtroPago", dtsNomina.Tables["OtroPago"].Rows[i]["TipoOtroPago"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "S", "C", "Clave", dtsNomina.Tables["OtroPago"].Rows[i]["Clave"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "S", "C", "Concepto", dtsNomina.Tables["OtroPago"].Rows[i]["Concepto"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "S", "$", "Importe", dtsNomina.Tables["OtroPago"].Rows[i]["Importe"].ToString(), "0");

                if (Convert.ToDouble(dtsNomina.Tables["Complemento"].Rows[0]["SubsidioCausado"]) > 0)
                {
                    AgregaDatoCO(ref Cadena, "S", "$", "SubsidioCausado", dtsNomina.Tables["Complemento"].Rows[0]["SubsidioCausado"].ToString(), "0");
                }
                for (int CSAF = 0; CSAF < dtsNomina.Tables["CompensacionSaldosAFavor"].Rows.Count; CSAF++)
                {
                    AgregaDatoCO(ref Cadena, "S", "$", "SaldoAFavor", dtsNomina.Tables["CompensacionSaldosAFavor"].Rows[CSAF]["SaldoAFavor"].ToString(), "0");
                    AgregaDatoCO(ref Cadena, "S", "N", "Año", dtsNomina.Tables["CompensacionSaldosAFavor"].Rows[CSAF]["Anio"].ToString(), "0");
                    AgregaDatoCO(ref Cadena, "S", "$", "RemanenteSalFav", dtsNomina.Tables["CompensacionSaldosAFavor"].Rows[CSAF]["RemanenteSalFav"].ToString(), "0");
                }
            }
            // Disability values are added per row, with a trailing .0000 removed from the days.
            for (int a = 0; a <= dtsNomina.Tables["Incapacidad"].Rows.Count - 1; a++)
            {
                AgregaDatoCO(ref Cadena, "S", "N", "DiasIncapacidad", dtsNomina.Tables["Incapacidad"].Rows[a]["DiasIncapacidad"].ToString().Replace(".0000", ""), "0");
                AgregaDatoCO(ref Cadena, "S", "N", "TipoIncapacidad", dtsNomina.Tables["Incapacidad"].Rows[a]["TipoIncapacidad"].ToString(), "0");
                AgregaDatoCO(ref Cadena, "S", "$", "Descuento", dtsNomina.Tables["Incapacidad"].Rows[a]["Descuento"].ToString(), "0");
            }

            // Adds the closing pipe; together with the pipe after the last value this gives the
            // trailing ||.
            Cadena += "|";
            return Cadena;
        }
        /// <summary>
        /// Signs the original string. It loads the encrypted PKCS#8 key with the password, moves it
        /// into an RSA object through its XML form, and returns a base64 RSA signature with SHA-256
        /// over the UTF-8 bytes of the string. It makes no UnlockComponent call of its own; in
        /// TimbrarDocumento it runs after Sello, which does. On either load failure it returns
        /// early and SelloDigital stays empty.
        /// </summary>
        public void SelloDig(out string SelloDigital, string strOriginal, string Contrasena, byte[] ArchivoKey)
        {
            clsAccesoDatos clsConexion = new clsAccesoDatos();
            string Error = "";
            bool success;
            SelloDigital = "";

            // Crear la instancia de la clase PrivateKey
            Chilkat.PrivateKey privKey = new Chilkat.PrivateKey();

            Chilkat.Rsa rsaEncryptPriv = new Chilkat.Rsa();

            Error = "No se pudo abrir archivo KEY o contraseña invalida.";
            // Cargar la clave privada
            success = privKey.LoadPkcs8Encrypted(ArchivoKey, Contrasena);
            if (!success) return;

            string bdPrivKey = privKey.GetXml();
            Error = "La contraseña del certificado puede ser incorrecta, verifiquela.";
            success = rsaEncryptPriv.ImportPrivateKey(bdPrivKey);
            if (!success) return;

            //No utilizar little endian
            rsaEncryptPriv.LittleEndian = false;
            // Big-endian byte order, UTF-8 input text and base64 output make the signature come
            // back as printable text ready for the Sello attribute.
            rsaEncryptPriv.Charset = "utf-8";
            // Resultado codificado en Base64
            rsaEncryptPriv.EncodingMode = "base64";
            SelloDigital = rsaEncryptPriv.SignStringENC(strOriginal, "SHA256");
        }
        /// <summary>
        /// Checks that the certificate and the key load with the password, and extracts the
        /// certificate number and the certificate text for the XML. Each step first sets Error to
        /// its own message, so an early return leaves the message of the step that failed. The RSA
        /// import here only serves as a check; the signing itself happens in SelloDig.
        /// </summary>
        public void Sello(out string Error, out string noCertificado, out string Certificado, string Contrasena, byte[] ArchivoCer, byte[] ArchivoKey)
        {
            clsAccesoDatos clsConexion = new clsAccesoDatos();
            noCertificado = "";
            Certificado = "";
            bool success;

            // Crear la instancia de la clase PrivateKey
            Chilkat.PrivateKey privKey = new Chilkat.PrivateKey();

            // Crear la instancia de la clase Cert
            Chilkat.Cert cert = new Chilkat.Cert();

            Chilkat.Rsa rsaEncryptPriv = new Chilkat.Rsa();

            // Desbloquear el componente
            Error = "No se pudo desbloquear componente Chilkat RSA";
            // The unlock code is passed as it stands; if the unlock fails, the method stops with
            // the unlock message.
            success = rsaEncryptPriv.UnlockComponent("CODIGO_DESBLOQUEO_CHILKAT");
            if (!success) return;

            Error = "No se pudo abrir el archivo certificado.";
            // Cargar el certificado
            success = cert.LoadFromBinary(ArchivoCer);
            if (!success) return;


            Error = "No se pudo abrir archivo KEY o contraseña invalida.";
            // Cargar la clave privada
            success = privKey.LoadPkcs8Encrypted(ArchivoKey, Contrasena);
            if (!success) return;

            string bdPrivKey = privKey.GetXml();

            Error = "La contraseña del certificado puede ser incorrecta, verifiquela.";
            success = rsaEncryptPriv.ImportPrivateKey(bdPrivKey);
            if (!success) return;

            //No utilizar little endian
            rsaEncryptPriv.LittleEndian = false;
            rsaEncryptPriv.Charset = "utf-8";
            // Resultado codificado en Base64
            rsaEncryptPriv.EncodingMode = "base64";
            try
            {
                //Tomamos los digitos de las posiciones impares del numero de serie
                //para sacar el No. Certificado
                string strSerial = cert.SerialNumber;

                // Takes every second character of the serial, from index 1 to 39, giving 20
                // characters. Example: a serial beginning 3330303031 yields 3,0,0,0,1 from indices
                // 1, 3, 5, 7 and 9. A serial shorter than 40 characters makes Substring throw, and
                // the catch below handles it.
                noCertificado = strSerial.Substring(1, 1) + strSerial.Substring(3, 1) +
                           strSerial.Substring(5, 1) + strSerial.Substring(7, 1) + strSerial.Substring(9, 1) +
                           strSerial.Substring(11, 1) + strSerial.Substring(13, 1) + strSerial.Substring(15, 1) +
                           strSerial.Substring(17, 1) + strSerial.Substring(19, 1) + strSerial.Substring(21, 1) +
                           strSerial.Substring(23, 1) + strSerial.Substring(25, 1) + strSerial.Substring(27, 1) +
                           strSerial.Substring(29, 1) + strSerial.Substring(31, 1) + strSerial.Substring(33, 1) +
                           strSerial.Substring(35, 1) + strSerial.Substring(37, 1) + strSerial.Substring(39, 1);

                // GetEncoded gives the certificate as text, and the last two characters are
                // removed before it goes into the Certificado attribute.
                Certificado = cert.GetEncoded();
                int CerLongitud = Certificado.Length;

                Certificado = Certificado.Substring(0, CerLongitud - 2);
            }
            catch (Exception)
            {
                Error = "Hay un problema con los sellos digitales";
            }
            Error = "";
        }
        /// <summary>
        /// Checks the company row for the certificate, the private key and the password. Each
        /// missing item adds its own message, so an absent key and password together return both
        /// messages in one string. The byte arrays and the password are filled only when all three
        /// are present, and the stored password is decrypted through DesEncriptar.
        /// </summary>
        private static void CrearCertificados(out string Error, DataTable dtEmpresa, out byte[] ArchivoCer, out byte[] ArchivoKey, out string Contrasena)
        {
            clsAccesoDatos clsConexion = new clsAccesoDatos();
            Error = "";
            ArchivoCer = null;
            ArchivoKey = null;
            Contrasena = "";

            if (dtEmpresa.Rows[0]["CertificadoDigital"] == System.DBNull.Value)
                Error = "No se cargó el certificado digital (.cer) correctamente. ";
            if (dtEmpresa.Rows[0]["ClavePrivada"] == System.DBNull.Value)
                Error = Error + "No se cargó la clave privada (.key) correctamente. ";
            if (dtEmpresa.Rows[0]["ContrasenaCertificado"].ToString() == "")
                Error = Error + "No se cargó la contraseña de certificado correctamente";
            if (Error == "")
            {
                ArchivoCer = (byte[])dtEmpresa.Rows[0]["CertificadoDigital"];
                ArchivoKey = (byte[])dtEmpresa.Rows[0]["ClavePrivada"];
                Contrasena = dtEmpresa.Rows[0]["ContrasenaCertificado"].ToString();

                Contrasena = clsConexion.DesEncriptar(Contrasena);
            }
        }
        /// <summary>
        /// Formats the value by type, $ to two decimals, $3 to three, $4 to four and $6 to six,
        /// then cleans it and appends value| to CO only if Agregar allows it. Example: a 1500 of
        /// type $ becomes 1500.00|. Parsing and formatting use the current culture, and a
        /// non-numeric value for any $ type throws.
        /// </summary>
        public void AgregaDatoCO(ref string CO, string obligatorio, string tipo, string campo, string valor, string SWReferencia)
        {
            string valor2 = valor;
            if (tipo == "$") valor = string.Format("{0:0.00}", Convert.ToDouble(valor));
            if (tipo == "$3") valor = string.Format("{0:0.000}", Convert.ToDouble(valor2));
            if (tipo == "$4") valor = string.Format("{0:0.0000}", Convert.ToDouble(valor2));
            if (tipo == "$6") valor = string.Format("{0:0.000000}", Convert.ToDouble(valor2));
            valor = QuitarCharInvalidos(valor);

            if (Agregar(obligatorio, tipo, valor) == "SI") CO = CO + valor + "|";
        }
        /// <summary>
        /// Applies the same formatting, cleaning and inclusion test as AgregaDatoCO, so a field
        /// passed to both with the same flags gets the same text in the XML and in the signed
        /// string.
        /// </summary>
        public void AgregaAtributo(string obligatorio, string tipo, ref XmlDocument CCXml, ref XmlNode nodo, string atributo, string valor, string EspacioDeNombres)
        {
            XmlAttribute nuevoAtributo;
            string valor2 = valor;
            if (tipo == "$") valor = string.Format("{0:0.00}", Convert.ToDouble(valor));
            if (tipo == "$3") valor = string.Format("{0:0.000}", Convert.ToDouble(valor2));
            if (tipo == "$4") valor = string.Format("{0:0.0000}", Convert.ToDouble(valor2));
            if (tipo == "$6") valor = string.Format("{0:0.000000}", Convert.ToDouble(valor2));
            valor = QuitarCharInvalidos(valor);

            if (Agregar(obligatorio, tipo, valor) == "SI")
            {
                if (atributo == "xsi:schemaLocation")
                    nuevoAtributo = CCXml.CreateAttribute("xsi", "schemaLocation", EspacioDeNombres);
                else
                    nuevoAtributo = CCXml.CreateAttribute(atributo);
                nuevoAtributo.Value = valor;
                // Appending an attribute whose name the node already has replaces the old one,
                // which is why the perception totals loop leaves no duplicate totals.
                nodo.Attributes.Append(nuevoAtributo);
            }
        }
        /// <summary>
        /// Trims the value, drops characters with codes 0 to 31 and 127, and keeps only the first
        /// space of each run of spaces. Example: "Sueldo\t  base" loses the tab, keeps the first
        /// space and skips the second, giving "Sueldo base". The outer switch only has a default
        /// case, so every character goes through the code check.
        /// </summary>
        private static string QuitarCharInvalidos(string dato)
        {
            string charLast = "";
            string charReemplazo = "";
            string strRetorno = "";
            int i = 0;

            dato = dato.Trim();
            for (i = 0; i <= dato.Length - 1; i++)
            {
                charReemplazo = dato.Substring(i, 1);
                switch (charReemplazo)
                {
                    default:
                        {
                            int charAscii = (int)(System.Convert.ToChar(charReemplazo));
                            switch (charAscii)
                            {
                                case 127:
                                    {
                                        charReemplazo = "";
                                        break;
                                    }

                                default:
                                    {

                                        if (charAscii >= 0 && charAscii <= 31)
                                        {
                                            charReemplazo = "";
                                        }

                                        break;
                                    }
                            }
                            break;
                        }
                }
                // A space is skipped only when the previous kept or dropped character was also a
                // space; charLast records the character after replacement, so a dropped control
                // character is stored as empty.
                if (charLast != " " || charReemplazo != " ") strRetorno = strRetorno + charReemplazo;
                charLast = charReemplazo;
            }
            return strRetorno;
        }
        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, so O'Neil
        /// becomes O''Neil; null becomes an empty string.
        /// </summary>
        private static string TextoSql(string valor)
        {
            return valor == null ? "" : valor.Replace("'", "''");
        }
        private static string Agregar(string obligatorio, string tipo, string valor)
        {
            string Agregar = "SI";
            if (obligatorio == "S") Agregar = "SI";
            else
            {

                // Types other than C, N, D and $ fall through with SI, so optional values of type
                // $3 or $6 are written even when they are zero.
                switch (tipo)
                {

                    case "C":
                        {
                            if (valor.Length == 0) Agregar = "NO";
                            break;
                        }

                    case "N":
                        {
                            if (valor.Length == 0)
                            {
                                Agregar = "NO";
                            }
                            else
                            {
                                if (Convert.ToDouble(valor) == 0) Agregar = "NO";
                            }
                            break;
                        }

                    case "D":
                        {
                            if (valor.Length == 0) Agregar = "NO";
                            break;
                        }

                    case "$":
                        {
                            if (valor.Length == 0)
                            {
                                Agregar = "NO";
                            }
                            else
                            {
                                if (Convert.ToDouble(valor) == 0) Agregar = "NO";
                            }
                            break;
                        }
                }
            }
            return Agregar;
        }
        /// <summary>
        /// Sends the unsigned-stamp XML to the stamping provider and returns the stamped XML as a
        /// MemoryStream. Nothing is sent when Aplicacion is WPF or the provider is not SW; then
        /// both outputs keep their starting values, an empty Error and a null stream. When the
        /// service answers with a status other than success or error, the outputs also stay at
        /// those values.
        /// </summary>
        public void Timbrado(out string Error, out MemoryStream XmlTimbrado, byte[] XmlOriginal, string RfcEmisor, string TipoTimbrado)
        {
            string ProveedorTimbrado = ProveedordeTimbrado();
            Error = "";
            XmlTimbrado = null;
            if (Aplicacion != "WPF")
            {
                if (ProveedorTimbrado == "Defacture")
                {
                }

                if (ProveedorTimbrado == "SW")
                { 
                byte[] Datos;
                    // TipoTimbrado Prueba sends to the test endpoint with fixed test-account
                    // credentials; any other value goes to production with the UsuarioSW and
                    // ContrasenaSW application settings.
                    if (TipoTimbrado == "Prueba")
                    {
                        try
                        {
                            SW.Services.Authentication.Authentication auth_demo = new SW.Services.Authentication.Authentication("http://services.test.sw.com.mx", "demo", "123456789");
                            SW.Services.Authentication.AuthResponse result_auth = auth_demo.GetToken();

                            SW.Services.Stamp.Stamp stamp_demo = new SW.Services.Stamp.Stamp("http://services.test.sw.com.mx", "demo", "123456789");
                            string XMLoriginal = Encoding.UTF8.GetString(XmlOriginal);
                            SW.Services.Stamp.StampResponseV4 result_timbrado_demo = stamp_demo.TimbrarV4(XMLoriginal, false);
                            if (result_timbrado_demo.status == "success")
                            {
                                // The stamped XML comes back as a string in data.cfdi; it is
                                // turned into UTF-8 bytes and wrapped in a new MemoryStream at
                                // position 0, ready for ActualizarDocumento.
                                Datos = Encoding.UTF8.GetBytes(((SW.Services.Stamp.Data_CFDI)result_timbrado_demo.data).cfdi);
                                MemoryStream tempMemoryStream02 = new MemoryStream(Datos);
                                XmlTimbrado = tempMemoryStream02;
                                Error = "";
                            }
                            else if (result_timbrado_demo.status == "error")
                            {
                                // The service message and its detail are joined with a newline so
                                // the caller sees both parts in one Error string.
                                Error = result_timbrado_demo.message + " \n" + result_timbrado_demo.messageDetail;
                            }

                        }
                        catch (Exception ex)
                        {
                            // Any exception from the client, including network or authentication
                            // errors, ends the call with a null stream and the exception text in
                            // Error.
                            XmlTimbrado = null;
                            Error = "Error: " + ex.Message;
                            return;
                        }
                    }
                    else
                    {
                        try
                        {
                            SW.Services.Authentication.Authentication ServicioAutenticacion = new SW.Services.Authentication.Authentication("http://services.sw.com.mx", System.Configuration.ConfigurationManager.AppSettings["UsuarioSW"], System.Configuration.ConfigurationManager.AppSettings["ContrasenaSW"]);
                            SW.Services.Authentication.AuthResponse result_autenticacion = ServicioAutenticacion.GetToken();

                            SW.Services.Stamp.Stamp ServicioTimbrado = new SW.Services.Stamp.Stamp("http://services.sw.com.mx", System.Configuration.ConfigurationManager.AppSettings["UsuarioSW"], System.Configuration.ConfigurationManager.AppSettings["ContrasenaSW"]);
                            string XMLoriginal = Encoding.UTF8.GetString(XmlOriginal);
                            SW.Services.Stamp.StampResponseV4 result_timbrado = ServicioTimbrado.TimbrarV4(XMLoriginal, false);
                            if (result_timbrado.status == "success")
                            {
                                Datos = Encoding.UTF8.GetBytes(((SW.Services.Stamp.Data_CFDI)result_timbrado.data).cfdi);
                                MemoryStream tempMemoryStream02 = new MemoryStream(Datos);
                                XmlTimbrado = tempMemoryStream02;
                                Error = "";
                            }
                            else if (result_timbrado.status == "error")
                            {
                                // In production, a 307 previous-stamp answer is accepted:
                                // messageDetail is used as the stamped XML and Error stays empty,
                                // so TimbrarDocumento then saves it like a new stamp.
                                if (result_timbrado.message.Contains("307. El comprobante contiene un timbre previo."))
                                {
                                    Datos = Encoding.UTF8.GetBytes(result_timbrado.messageDetail);
                                    MemoryStream tempMemoryStream03 = new MemoryStream(Datos);
                                    XmlTimbrado = tempMemoryStream03;
                                }
                                else
                                    Error = result_timbrado.message + " \n" + result_timbrado.messageDetail;
                            }
                        }
                        catch (Exception ex)
                        {
                            XmlTimbrado = null;
                            Error = "Error: " + ex.Message;
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Saves the result of a stamp. It reads the seal, certificate number and certificate from
        /// Comprobante, and the SAT seal, SAT certificate number, UUID and stamp date from
        /// TimbreFiscalDigital. These go into cfdiemitidos, the raw XML goes into CfdiXml, and the
        /// payroll document's Estado becomes TipoTimbrado. Any exception is passed on to the
        /// caller.
        /// </summary>
        public void ActualizarDocumento(string IdDocumento, MemoryStream ArchivoXml, string TipoTimbrado, string CodigoEmpresa)
        {
            clsAccesoDatos clsConexion = new clsAccesoDatos();
            try
            {


                DataSet dsaXml2 = new DataSet();
                // The stream is read into Datos for the CfdiXml column and then rewound again so
                // that ReadXml starts at the beginning.
                Byte[] Datos = new Byte[ArchivoXml.Length];
                ArchivoXml.Position = 0;
                ArchivoXml.Read(Datos, 0, (int)ArchivoXml.Length);
                ArchivoXml.Position = 0;

                // ReadXml infers one table per element name, so Comprobante and
                // TimbreFiscalDigital become tables whose columns are their attributes; each needs
                // a first row or the reads below throw.
                dsaXml2.ReadXml(ArchivoXml);

                // Archivo XML
                string Sello = dsaXml2.Tables["Comprobante"].Rows[0]["sello"].ToString().Trim();
                string SelloSAT = dsaXml2.Tables["TimbreFiscalDigital"].Rows[0]["selloSAT"].ToString().Trim();
                string NoCertificado = dsaXml2.Tables["Comprobante"].Rows[0]["NoCertificado"].ToString().Trim();
                string NoCertificadoSAT = dsaXml2.Tables["TimbreFiscalDigital"].Rows[0]["noCertificadoSAT"].ToString().Trim();
                string Certificado = dsaXml2.Tables["Comprobante"].Rows[0]["certificado"].ToString().Trim();
                string UUID = dsaXml2.Tables["TimbreFiscalDigital"].Rows[0]["UUID"].ToString().Trim();
                string FechaTimbrado = dsaXml2.Tables["TimbreFiscalDigital"].Rows[0]["FechaTimbrado"].ToString().Trim();
                // Every value is passed through TextoSql because the UPDATE text is built by
                // joining strings, and the row is chosen by FolioNomina equal to the document
                // folio.
                clsConexion.RegistroModificado("UPDATE [Tabla]cfdiemitidos SET Sello='" + TextoSql(Sello) + "',SelloSAT='" + TextoSql(SelloSAT) + "',NoCertificado='" + TextoSql(NoCertificado) +
                  "',NoCertificadoSAT='" + TextoSql(NoCertificadoSAT) + "',Certificado='" + TextoSql(Certificado) + "',UUID='" + TextoSql(UUID) + "', FechaTimbrado='" + TextoSql(FechaTimbrado) + "' WHERE FolioNomina='" + TextoSql(IdDocumento) + "'", "", "");
                // The XML bytes are sent through the @Datos parameter of InsertarArchivo instead
                // of being written into the SQL text.
                clsConexion.InsertarArchivo("UPDATE [Tabla]cfdiemitidos SET CfdiXml=@Datos WHERE FolioNomina='" + TextoSql(IdDocumento) + "'", Datos, CodigoEmpresa);
                // The Estado written here is read again by CancelaCFDI to choose the test or
                // production cancellation path.
                clsConexion.RegistroModificado("UPDATE [Tabla]documentonomina SET Estado='" + TextoSql(TipoTimbrado) + "' WHERE Folio='" + TextoSql(IdDocumento) + "'", "", "");
            }
            catch (Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Cancels the stamped CFDI of one payroll folio. It reads the saved UUID and Estado, the
        /// company RFC, and the certificate and key as PEM text from CrearCertificado. Then it
        /// calls the SW cancellation service, test or production depending on Estado, and stores
        /// the acknowledgement in AcuseXml. Error is empty on success and holds a message for a
        /// failed lookup, certificate problem, service error or rejected status code.
        /// </summary>
        public void CancelaCFDI(out string Error, string IdDocumento, string Empresa="", string CodigoEmpresa = "")
        {
            clsAccesoDatos clsConexion = new clsAccesoDatos();
            clsDocumentos clsLogica = new clsDocumentos();
            DataTable datos = new DataTable();
            string proveedorTimbrado = ProveedordeTimbrado();
            Error = "";
            // When Empresa is empty, [Tabla] is used as the table prefix in the AcuseXml updates
            // below.
            if (Empresa == "") Empresa = "[Tabla]";
            // The join needs both the payroll document and its cfdiemitidos row; without a result
            // row, the reads of Rows[0] below throw.
            datos = clsConexion.RegistroConsultado(out Error, "SELECT d.Estado,c.UUID FROM [Tabla]documentonomina d INNER JOIN [Tabla]cfdiemitidos c ON d.FolioNomina=c.FolioNomina WHERE d.FolioNomina='" + TextoSql(IdDocumento) + "'", CodigoEmpresa);
            if (Error != "") return;

            string[] FolioFiscal = new string[] { datos.Rows[0]["UUID"].ToString() };
            string RFCEmpresa = clsConexion.DatoTablas("SELECT Rfc FROM empresas WHERE Codigo='" + TextoSql(CodigoEmpresa) + "'", CodigoEmpresa);
            string DatosEstado = datos.Rows[0]["Estado"].ToString();
            Error = "";

            byte[] Pfx = null;
            byte[] CancelarResponse = null;
            string CerPEM, KeyPEM, Contrasena;
            // CodigoEmpresa is passed as the issuer identifier, which becomes the company key for
            // the lookup and part of the temporary file names. The last argument is empty.
            CrearCertificado(CodigoEmpresa, RFCEmpresa, out Pfx, out CerPEM, out KeyPEM, out Contrasena, out Error, "");
            if (Error != "")
            {
                // A certificate failure keeps CrearCertificado's message and adds a marker word,
                // and no service is called.
                Error = Error + " CrearCertificadoCancelacion";
            }
            else
            {
                if (proveedorTimbrado == "Dfacture")
                {
                    return;
                }

                if (proveedorTimbrado == "SW")
                {
                    // The Estado saved at stamping time decides the path, so a document stamped
                    // with TipoTimbrado Prueba is cancelled against the test service.
                    if (DatosEstado == "Prueba")
                    {
                        try
                        {
                            SW.Services.Cancelation.Cancelation CanDemo = new SW.Services.Cancelation.Cancelation("http://services.test.sw.com.mx", "demo", "123456789");
                            // The test path cancels by sending the PEM certificate, PEM key, RFC,
                            // password and the single UUID.
                            SW.Services.Cancelation.CancelationResponse CancDemo = CanDemo.CancelarByCSD(CerPEM, KeyPEM, RFCEmpresa, Contrasena, FolioFiscal[0]);
                            if (CancDemo.status == "success")
                            {
                                CancelarResponse = System.Text.Encoding.UTF8.GetBytes(CancDemo.data.acuse);

                                // The acknowledgement is saved before it is parsed, so it is
                                // stored even when the status code below turns out to be a
                                // rejection.
                                clsConexion.InsertarArchivo("UPDATE " + Empresa + "cfdiemitidos SET AcuseXml= @Datos WHERE FolioNomina = '" + TextoSql(IdDocumento) + "'", CancelarResponse, CodigoEmpresa);

                                try
                                {
                                    DataSet AcuseCancelacion = new DataSet();

                                    MemoryStream xmlMemory = new MemoryStream(CancelarResponse);
                                    AcuseCancelacion.Clear();

                                    AcuseCancelacion.ReadXml(xmlMemory);
                                    xmlMemory.Dispose();
                                    xmlMemory.Close();
                                    // Only the status codes 203, 204, 205 and 402 become error
                                    // messages; any other code leaves Error empty. A parse failure
                                    // or an acknowledgement without a Folios row is ignored by the
                                    // empty catch.
                                    if (AcuseCancelacion.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "203")
                                        Error = "Error: La Factura no se cancelo. El UUDI no corresponde al emisor.";
                                    else if (AcuseCancelacion.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "204")
                                        Error = "Error: La Factura no se cancelo. El CFDI no aplica para la cancelacion.";
                                    else if (AcuseCancelacion.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "205")
                                        Error = "Error: La Factura no se cancelo. El UUID no se encontro, INTENTELO MAS TARDE";
                                    else if (AcuseCancelacion.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "402")
                                        Error = "Error: La Factura no se cancelo. El contribuyente no se encuentra en la LCO o la validez " +
                                                        " de oblicaciones se reporte como negativa.";
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else if (CancDemo.status == "error")
                            {
                                Error = "Error: " + CancDemo.message + " \n" + CancDemo.messageDetail;
                            }
                        }
                        catch (Exception ex)
                        {
                            Error = ex.Message;
                            return;
                        }
                    }
                    else
                    {
                        try
                        {
                            // The production path uses the SOAP clients: a token from basic
                            // authentication, then a cancellation with the PEM texts, RFC and the
                            // one-element UUID array.
                            DrasaLor.smartwebautenticacion.wsAutenticacionSoapClient AwDemo = new DrasaLor.smartwebautenticacion.wsAutenticacionSoapClient();
                            DrasaLor.smartwebcancelacion.wsCancelacionSoapClient WcDemo = new DrasaLor.smartwebcancelacion.wsCancelacionSoapClient();

                            string auth = AwDemo.AutenticarBasico(System.Configuration.ConfigurationManager.AppSettings["UsuarioSW"], System.Configuration.ConfigurationManager.AppSettings["ContrasenaSW"]);

                            string cancelarResponse = WcDemo.CancelarPEM(CerPEM, KeyPEM, RFCEmpresa, FolioFiscal, auth);

                            CancelarResponse = System.Text.Encoding.UTF8.GetBytes(cancelarResponse);

                            // The production response is saved to AcuseXml right away, with no
                            // status check, and then read for the same status codes as the test
                            // path.
                            clsConexion.InsertarArchivo("UPDATE " + Empresa + "cfdiemitidos SET AcuseXml= @Datos WHERE FolioNomina = '" + TextoSql(IdDocumento) + "' ", CancelarResponse, CodigoEmpresa);

                            try
                            {
                                DataSet AcuseCancelacion = new DataSet();

                                MemoryStream xmlMemory = new MemoryStream(CancelarResponse);
                                AcuseCancelacion.Clear();

                                AcuseCancelacion.ReadXml(xmlMemory);
                                xmlMemory.Dispose();
                                xmlMemory.Close();
                                if (AcuseCancelacion.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "203")
                                    Error = "La Nomina no se cancelo. El UUDI no corresponde al emisor.";
                                else if (AcuseCancelacion.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "204")
                                    Error = "La Nomina no se cancelo. El CFDI no aplica para la cancelacion.";
                                else if (AcuseCancelacion.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "205")
                                    Error = "La Nomina no se cancelo. El UUID no se encontro, INTENTELO MAS TARDE";
                                else if (AcuseCancelacion.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "402")
                                    Error = "La Nomina no se cancelo. El contribuyente no se encuentra en la LCO o la validez " +
                                                    " de oblicaciones se reporte como negativa.";
                            }
                            catch (Exception)
                            {
                            }
                        }
                        catch (Exception ex)
                        {
                            Error = ex.Message;
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds and signs a cancellation request. It creates the Cancelacion XML for one UUID,
        /// loads the PFX bytes with the password, and adds an enveloped XML-DSig signature with the
        /// certificate and its issuer and serial in KeyInfo. The result is returned as UTF-8 bytes.
        /// Any exception leaves XmlCancelacion null and adds the message and a marker word to
        /// Error.
        /// </summary>
        public void sellar_XML_Cancelacion(out string Error, string Contrasena, string URI_referencia, string rfc_Emisor, string UUID, byte[] RutaArchivoPfx, out byte[] XmlCancelacion)
        {
            XmlCancelacion = null;
            Error = "";
            string Cadena_Cabecera = crear_cabecera_XML_cancelacion(rfc_Emisor, UUID);
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Cadena_Cabecera);



                var signedXml = new SignedXml(doc);

                // Cargamos el .Pfx 
                X509Certificate2 certificate = new X509Certificate2(RutaArchivoPfx, Contrasena, X509KeyStorageFlags.MachineKeySet);
                signedXml.SigningKey = certificate.PrivateKey;

                signedXml.KeyInfo = new KeyInfo();
                KeyInfoX509Data keydata = new KeyInfoX509Data(certificate);
                keydata.AddIssuerSerial(certificate.Issuer, certificate.SerialNumber.ToString());
                signedXml.KeyInfo.AddClause(keydata);

                // Add reference
                var reference = new Reference() { Uri = URI_referencia };
                // The enveloped-signature transform leaves the Signature element out of the
                // digest, so adding it to the document after signing does not change the digest.
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(true));

                signedXml.AddReference(reference);

                signedXml.ComputeSignature();

                XmlNode xmlDigitalSignature = doc.ImportNode(signedXml.GetXml(), true);
                // The Signature element is imported into the document and appended as the last
                // child of the root Cancelacion element.
                doc.DocumentElement.AppendChild(xmlDigitalSignature);


                XmlCancelacion = System.Text.Encoding.UTF8.GetBytes(doc.OuterXml);
                Error = "";
            }
            catch (Exception ex)
            {
                Error = Error + ex.Message + " EnSellado";
            }
            GC.Collect();
        }
        /// <summary>
        /// Turns the stored certificate and encrypted key into the forms the cancellation needs.
        /// Intermediate PEM and PFX files are written under /pfx/ with IdEmisor as the name prefix.
        /// The PFX bytes come back in ArchivoPfx, and the certificate PEM and the RSA key PEM come
        /// back base64-encoded in CerPEM and KeyPEM. Every failed step returns its own message with
        /// a null ArchivoPfx, and the finally block deletes the files on every path.
        /// </summary>
        private static void CrearCertificado(string IdEmisor, string RfcEmpresa, out byte[] ArchivoPfx, out string CerPEM, out string KeyPEM, out string Contrasena, out string Error, string CodigoEmpresa = "")
        {
            Error = "";
            CerPEM = "";
            KeyPEM = "";
            DataTable ua;
            clsAccesoDatos clsConexion = new clsAccesoDatos();
            clsEmpresas clsEmpresa = new clsEmpresas();
            DataRow rwEmpresa;

            byte[] CerBinario;
            byte[] KeyBinario;

            // IdEmisor is put in front of each temporary file name, so for example pruebac.pem
            // becomes IdEmisor followed by pruebac.pem inside the /pfx/ folder.
            string pfxPath = HttpContext.Current.Server.MapPath("/pfx/") + IdEmisor;

            try
            {
                rwEmpresa = clsEmpresa.Seleccionar(IdEmisor, CodigoEmpresa).Rows[0];

                Contrasena = rwEmpresa["ContrasenaCertificado"].ToString();
                // The stored password is decrypted before use, and the same plain password unlocks
                // the key and protects the exported PFX.
                Contrasena = clsConexion.DesEncriptar(Contrasena);

                CerBinario = (byte[])rwEmpresa["CertificadoDigital"];
                KeyBinario = (byte[])rwEmpresa["ClavePrivada"];

                bool success;

                Chilkat.PrivateKey privKey = new Chilkat.PrivateKey();
                Chilkat.PrivateKey pvk = new Chilkat.PrivateKey();

                Chilkat.Cert cer = new Chilkat.Cert();
                Chilkat.Cert pfx = new Chilkat.Cert();

                //Cargamos el Cer

                success = cer.LoadFromBinary(CerBinario);
                if (!success)
                {
                    Error = "No se pudo abrir el archivo certificado.";
                    ArchivoPfx = null;
                    return;
                }

                // Exportamos el Cer para obtenerlo en formato PEM
                success = cer.ExportCertPemFile(pfxPath + "pruebac." + "pem");
                if (!success)
                {
                    Error = "Error al convertir el certificado a formato PEM.";
                    ArchivoPfx = null;
                    return;
                }

                // Cargamos el certificado que acabamos de generar                
                success = pfx.LoadFromFile(pfxPath + "pruebac." + "pem");
                if (!success)
                {
                    Error = "No se pudo cargar el archivo de certificado PEM.";
                    ArchivoPfx = null;
                    return;
                }
                
                success = privKey.LoadPkcs8Encrypted(KeyBinario, Contrasena);
                if (!success)
                {
                    Error = "No se pudo abrir archivo KEY o contraseña invalida.";
                    ArchivoPfx = null;
                    return;
                }

                // The key is saved twice: as PKCS#8 PEM, which is loaded back into pvk for the
                // PFX, and as RSA PEM, which becomes KeyPEM.
                success = privKey.SavePkcs8PemFile(pfxPath + "pruebak." + "pem");
                if (!success)
                {
                    Error = "Error al convertir el certificado a formato PEM.";
                    ArchivoPfx = null;
                    return;
                }

                success = privKey.SaveRsaPemFile(pfxPath + "pruebar." + "pem");
                if (!success)
                {
                    Error = "Error al convertir el certificado a formato PEM.";
                    ArchivoPfx = null;
                    return;
                }

                // Cargar la clave privada formato PEM      
                success = pvk.LoadPemFile(pfxPath + "pruebak." + "pem");
                if (!success)
                {
                    Error = "No se pudo cargar el archivo de Llave Privada PEM.";
                    ArchivoPfx = null;
                    return;
                }
                // Asignamos la clave privada al certificado que se creo

                success = pfx.SetPrivateKey(pvk);
                if (!success)
                {
                    Error = "La llave privada no fue creada para este certificado.";
                    ArchivoPfx = null;
                    return;
                }

                success = pfx.ExportToPfxFile(pfxPath + "prueba" + ".pfx", Contrasena, true);
                if (!success)
                {
                    Error = "No se pudo crear el archivo pfx.";
                    ArchivoPfx = null;
                    return;
                }
                // The PFX file is read whole into ArchivoPfx; the stream is disposed only after
                // the two PEM files have also been read.
                FileStream fsPFx = new FileStream(pfxPath + "prueba" + ".pfx", FileMode.Open, FileAccess.Read);
                byte[] tmpArchivoPfx = new byte[fsPFx.Length];
                fsPFx.Read(tmpArchivoPfx, 0, tmpArchivoPfx.Length);
                ArchivoPfx = tmpArchivoPfx;

                // CerPEM and KeyPEM are the base64 encoding of the PEM file bytes, so the PEM text
                // itself is encoded again.
                byte[] byteArchivoPemCer = System.IO.File.ReadAllBytes(pfxPath + "pruebac." + "pem");
                CerPEM = System.Convert.ToBase64String(byteArchivoPemCer);

                byte[] byteArchivoPemKey = System.IO.File.ReadAllBytes(pfxPath + "pruebar." + "pem");
                KeyPEM = System.Convert.ToBase64String(byteArchivoPemKey);

                fsPFx.Dispose();
                fsPFx.Close();
            }
            catch (Exception ex)
            {
                ArchivoPfx = null;
                Contrasena ="";
                Error = "No se encontro el cerficado, vuelva a cargar su Certificado de Sellos Digitales.  " + ex.Message;
            }
            finally
            {
                // Runs after success, after every early return and after an exception, so the key
                // material on disk lasts only for this call.
                BorrarArchivosTemporales(pfxPath);
            }
        }
        /// <summary>
        /// Deletes the four temporary files for one prefix. File.Delete does nothing when a file is
        /// absent, and any other exception is swallowed so that cleanup never replaces the result
        /// of the caller.
        /// </summary>
        private static void BorrarArchivosTemporales(string pfxPath)
        {
            foreach (string archivo in new string[] { pfxPath + "pruebac." + "pem", pfxPath + "pruebak." + "pem", pfxPath + "pruebar." + "pem", pfxPath + "prueba" + ".pfx" })
            {
                try
                {
                    File.Delete(archivo);
                }
                catch { }
            }
        }
        /// <summary>
        /// Builds a PFX directly from the stored certificate and key, with no PEM step in between.
        /// ContrasenaCertificado is passed to the key loader and the PFX export exactly as read
        /// from the row. Each failed step returns its own message with a null ArchivoPfx, and an
        /// exception sets Contrasena to empty.
        /// </summary>
        private void CrearCertificadoCancelacion(out string Error, string IdEmisor, out byte[] ArchivoPfx, out string Contrasena, string CodigoEmpresa)
        {
            Error = "";
            DataRow rwEmpresa;
            byte[] CerBinario;
            byte[] KeyBinario;
            string pfxPath = HttpContext.Current.Server.MapPath("/pfx/") + IdEmisor;
            try
            {
                clsEmpresas clsEmpresa = new clsEmpresas();
                //CONECTAR con BD
                rwEmpresa = clsEmpresa.Seleccionar(IdEmisor, CodigoEmpresa).Rows[0];
                //ASIGNACIONES
                Contrasena = rwEmpresa["ContrasenaCertificado"].ToString();
                CerBinario = (byte[])rwEmpresa["CertificadoDigital"];
                KeyBinario = (byte[])rwEmpresa["ClavePrivada"];
                //Verificar certificado valido y contraseña valida
                Chilkat.Cert cer = new Chilkat.Cert();
                Chilkat.PrivateKey pvk = new Chilkat.PrivateKey();

                bool success = cer.LoadFromBinary(CerBinario);
                if (!success)
                {
                    Error = "No se pudo abrir el archivo certificado.";
                    ArchivoPfx = null;
                    return;
                }
                success = pvk.LoadPkcs8Encrypted(KeyBinario, Contrasena);
                if (!success)
                {
                    Error = "No se pudo abrir archivo KEY o contraseña invalida.";
                    ArchivoPfx = null;
                    return;
                }
                success = cer.SetPrivateKey(pvk);
                if (!success)
                {
                    Error = "La llave privada no fue creada para este certificado.";
                    ArchivoPfx = null;
                    return;
                }

                success = cer.ExportToPfxFile(pfxPath + "prueba" + ".pfx", Contrasena, false);
                if (!success)
                {
                    Error = "No se pudo crear el archivo pfx.";
                    ArchivoPfx = null;
                    return;
                }
                FileStream fsPFx = new FileStream(pfxPath + "prueba" + ".pfx", FileMode.Open, FileAccess.Read);
                byte[] tmpArchivoPfx = new byte[fsPFx.Length];
                fsPFx.Read(tmpArchivoPfx, 0, tmpArchivoPfx.Length);
                ArchivoPfx = tmpArchivoPfx;
                fsPFx.Dispose();
                fsPFx.Close();
                try
                {
                    File.Delete(pfxPath);
                }
                catch { }

            }
            catch (Exception ex)
            {
                ArchivoPfx = null;
                Contrasena = "";
                Error = "No se encontro el cerficado, vuelva a cargar su Certificado de Sellos Digitales.  " + ex.Message;
            }

        }
        /// <summary>
        /// Decodes a base64 string into bytes. On malformed input Error holds the exception message
        /// and the result is null.
        /// </summary>
        private byte[] DeserializarXML(out string Error, string Serializado)
        {
            // Funcion Publica que recibe un XML Serializado en Base64 y lo deserializa en byte[]
            Error = "";
            byte[] arreglobytes = null;
            try
            {
                try
                {
                    arreglobytes = Convert.FromBase64String(Serializado);
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                }
            }
            finally
            {
            }
            return arreglobytes;
        }
        /// <summary>
        /// Builds the Cancelacion XML text for one UUID, with the current local time in
        /// yyyy-MM-ddTHH:mm:ss as Fecha, the RFC as RfcEmisor, and the cancellation namespace as
        /// the default namespace. The RFC and UUID are placed into the text without escaping.
        /// </summary>
        private string crear_cabecera_XML_cancelacion(string strRFC, string uuid)
        {
            string strFoliosC = "";
            string cadena_trans = "";

            // Verificar RFC
            if (!(strRFC.Length == 12 | strRFC.Length == 13))
            {
                cadena_trans = "Error: El tamaño del RFC es incorrecto";
            }

            strFoliosC = strFoliosC + "<Folios><UUID>" + uuid + "</UUID></Folios>";

            cadena_trans = "<Cancelacion xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Fecha=\"" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") +
            "\" RfcEmisor=\"" + strRFC + "\" xmlns=\"http://cancelacfd.sat.gob.mx\">" + strFoliosC + "</Cancelacion>";

            return cadena_trans;
        }
        /// <summary>
        /// Serializes any object with BinaryFormatter and returns the bytes as base64. If
        /// serialization fails, Error holds the message and the result is an empty string; the
        /// stream is disposed in either case.
        /// </summary>
        public string Serializacion(out string Error, object Objeto)
        {
            // Funcion Publica que recibe un objeto cualquiera y lo serializa en string Base64
            Error = "";
            BinaryFormatter binary = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            string XMLSerializado = "";
            try
            {
                try
                {
                    binary.Serialize(stream, Objeto);
                    stream.Position = 0;
                    XMLSerializado = Convert.ToBase64String(stream.ToArray());
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                }
            }
            finally
            {
                stream.Dispose();
                stream.Close();
            }
            return XMLSerializado;
        }
        /// <summary>
        /// Returns Cuota amounts unchanged and scales other amounts into a fraction by their size.
        /// Values between 0 and 10 are divided by 10, between 10 and 100 by 100, and between 100
        /// and 1000 by 1000, with all bounds exclusive. So 8 gives 0.8, 16 gives 0.16 and 160 gives
        /// 0.16. Any other value, including zero, is returned as is, and the result is printed in
        /// the current culture.
        /// </summary>
        protected string TasaOCuota(string Monto, string TipoAplicacion)
        {
            double Resultado = 0;
            double MontoNumerico;
            MontoNumerico = Convert.ToDouble(Monto);

            if (TipoAplicacion == "Cuota")
                Resultado = MontoNumerico;
            else
            {
                if (MontoNumerico > 0 && MontoNumerico < 10)
                    Resultado = MontoNumerico / 10;
                else if (MontoNumerico > 10 && MontoNumerico < 100)
                    Resultado = MontoNumerico / 100;
                else if (MontoNumerico > 100 && MontoNumerico < 1000)
                    Resultado = MontoNumerico / 1000;
                else
                    Resultado = MontoNumerico;
            }
            return Resultado.ToString();
        }
        /// <summary>
        /// Serializes the object with BinaryFormatter into base64 like Serializacion, but any
        /// failure is swallowed and gives an empty string.
        /// </summary>
        protected string Base64(object Dato)
        {
            string strDato = "";
            // Crear Llave Serializada en Base64  
            BinaryFormatter binary = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            try
            {
                try
                {
                    binary.Serialize(stream, Dato);
                    stream.Position = 0;
                    strDato = Convert.ToBase64String(stream.ToArray());
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                stream.Dispose();
                stream.Close();
            }
            return strDato;
        }
        /// <summary>
        /// Set from PelviVan.App.SessionAplicacion when the object is created; Timbrado sends
        /// nothing to the service when this value is WPF.
        /// </summary>
        public string Aplicacion = PelviVan.App.SessionAplicacion;
    }
}
