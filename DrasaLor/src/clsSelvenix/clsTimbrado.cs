#pragma warning disable
namespace DrasaLor.clsSelvenix
{
using System;
    using System.Data;
    using System.IO;
    using System.Xml;
    using Ionic.Zip;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Microsoft.Reporting.WebForms;
    using ThoughtWorks.QRCode.Codec;
    using System.Xml.Serialization;
    using System.Security.Cryptography.X509Certificates;
    using System.IO.Compression;
    using System.Xml.Schema;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Windows;
    using System.Data.SqlClient;
    using System.Data.OleDb;
    using System.Security.Cryptography.Xml;
    using System.Security.Cryptography;
    using System.Xml.Xsl;

    /// <summary>
    /// Its only instance state is Aplicacion. Each method builds its own clsAccesoDatos and related
    /// helpers per call, so calls share only what they write to the database and to the temporary
    /// files under /pfx/.
    /// </summary>
    public class clsTimbrado : System.Web.UI.Page
    {
        /// <summary>
        /// Read once, when the instance is created. When it equals "WPF", Timbrado skips every
        /// provider branch. TimbrarDocumento then gets a null stream with an empty Error, and its
        /// save step fails inside the try around ActualizarDocumento.
        /// </summary>
        public string Aplicacion = PelviVan.App.SessionAplicacion;



        #region "Métodos"
        /// <summary>
        /// Returns the provider name that DatoConfiguracion reads under the key
        /// "ProveedorTimbrado", with "SW" passed along in the call. Timbrado and CancelaCFDI
        /// compare the result as exact text, and only the value "SW" leads either of them to
        /// contact a service.
        /// </summary>
        public string ProveedordeTimbrado()
        {
            clsAccesoDatos clsAccesoDatos = new clsAccesoDatos();
            clsAccesoDatosGeneral clsAccesoDatosGeneral = new clsAccesoDatosGeneral();

            string Proveedor;
            Proveedor = "SW";


            Proveedor = clsAccesoDatos.DatoConfiguracion("ProveedorTimbrado", "SW", "", "");
            return Proveedor;
        }
        /// <summary>
        /// Stamps one document from start to finish and reports failures only through Error.
        /// NombreDocumento is the suffix of the document, line and tax tables (documento…,
        /// desglose…, Impuestos…), and FolioDocumento is the document key. TipoTimbrado selects
        /// test or production in Timbrado and becomes the stored Estado. CodigoEmpresa is passed
        /// with every company-scoped query.
        /// </summary>
        public void TimbrarDocumento(out string Error, string FolioDocumento, string NombreDocumento, string TipoTimbrado,string CodigoEmpresa)
        {
            clsDocumentos Docs = new clsDocumentos();
            clsAccesoDatos clsAccesoDatos = new clsAccesoDatos();
            clsAccesoDatosGeneral clsAccesoDatosGeneral = new clsAccesoDatosGeneral();
            clsEmpresas clsEmpresas = new clsEmpresas();


            string Contrasena, Certificado, NoCertificado, CadenaOrig, SelloDigital;
            byte[] ArchivoCer, ArchivoKey;
            MemoryStream XmlTimbrado;
            DataTable TablaEmpresa = null;
            DataTable TablaFactura = null;
            DataTable TablaCFDIEmitidos = null;
            DataTable TablaDesglose = null;
            DataTable TablaCFDIRelacionados = null;
            DataTable TablaImpuestos = null;
            DataTable TablaReceptor = null;
            DataTable TablaImpuestosLocales = null;
            DataTable TablaImpuestosLocalGeneral = null;
            string Campo = "FolioFactura";

            // NombreDocumento is concatenated into table names, so it may hold only letters,
            // digits or underscores. Anything else ends the call here with a message and no
            // database access. A null name passes the check.
            if (!NombreTablaValido(NombreDocumento))
            {
                Error = "El nombre del documento no es válido.";
                return;
            }

            // The folio is escaped by TextoSql, and the table name relies on the check above.
            // Every RegistroConsultado call overwrites Error, so after a sequence of queries Error
            // holds what the last query reported.
            TablaFactura = clsAccesoDatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]documento" + NombreDocumento + " WHERE Folio='" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);

            // Payment documents, in either spelling, keep their emitted-CFDI data in
            // cfdiemitidoscobros keyed by FolioFactura; every other document uses cfdiemitidos.
            // The second query of each pair keeps only rows with a non-empty UUIDRelacionado. Its
            // row count later decides whether related CFDIs are written in both the XML and the
            // original string.
            if (NombreDocumento == "cobrocfdi" || NombreDocumento == "CobroCfdi")
            {
                TablaCFDIEmitidos = clsAccesoDatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidoscobros WHERE FolioFactura='" + TextoSql(FolioDocumento) + "' ",CodigoEmpresa);
                TablaCFDIRelacionados = clsAccesoDatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidoscobros WHERE FolioFactura='" + TextoSql(FolioDocumento) + "'AND UUIDRelacionado !=  '' ",CodigoEmpresa);

            }
            else
            {
                // Credit notes link to cfdiemitidos through FolioCredito instead of FolioFactura,
                // and Campo carries that column name into both queries. For example,
                // NombreDocumento "CreditoCliente" with folio "C10" queries WHERE
                // FolioCredito='C10'.
                if(NombreDocumento=="CreditoCliente")
                {
                    Campo = "FolioCredito";
                }
                TablaCFDIEmitidos = clsAccesoDatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidos WHERE " + Campo + "='" + TextoSql(FolioDocumento) + "' ",CodigoEmpresa);
                TablaCFDIRelacionados = clsAccesoDatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidos WHERE " + Campo + "='" + TextoSql(FolioDocumento) + "'AND UUIDRelacionado !=  '' ",CodigoEmpresa);
            }

            // The complement name selects which extra namespaces and nodes are produced and which
            // Comprobante attributes are skipped; every comparison against it is exact text.
            // Reading Rows[0] assumes at least one emitted-CFDI row, and an empty result throws
            // here, outside any try.
            string Complemento = TablaCFDIEmitidos.Rows[0]["Complemento"].ToString();

            // Company row supplying RFC, name, regime, certificate, key, encrypted password and
            // address. Seleccionar receives CodigoEmpresa in both arguments.
            TablaEmpresa = clsEmpresas.Seleccionar(CodigoEmpresa, CodigoEmpresa);
            // Joins the document to its billing client and left-joins that client's address for
            // the billing branch. When no address row matches, the address columns come back as
            // DBNull and read as empty strings later.
            TablaReceptor = clsAccesoDatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]documento" + NombreDocumento + " F INNER JOIN  [Tabla]clientes C ON F.ReceptorFacturacion = C.Codigo LEFT JOIN [Tabla]clientesdireccion D ON D.CodigoCliente = C.Codigo AND F.SucursalFacturacion = D.Sucursal WHERE Folio = '" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);

            Error = "Este documento no tiene articulos.";
            //1 obtenemos los datos de articulo y desglose y ponemos condicion de pagos
            if (Complemento == "pagos")
                TablaDesglose = clsAccesoDatos.RegistroConsultado(out Error, "SELECT d.ClaveProdServ,'' AS CodigoBarras,d.Cantidad,d.ClaveUnidad,d.UnidadMedida,'' AS Descripcion,d.DescripcionComplementaria,d.ValorUnitario,d.Importe,d.SubImporte,D.Descuentos, D.NumeroArticulo, D.CodigoArticulo FROM [Tabla]desglose" + NombreDocumento + " d WHERE d.FolioDocumento='" + TextoSql(FolioDocumento) + "' AND d.Estado='Activo'",CodigoEmpresa);
            else TablaDesglose = clsAccesoDatos.RegistroConsultado(out Error, "SELECT d.ClaveProdServ,d.NoIdentificacion AS CodigoBarras,d.Cantidad,d.ClaveUnidad,d.UnidadMedida,a.Descripcion,d.DescripcionComplementaria,d.ValorUnitario,d.Importe,d.SubImporte,D.Descuentos, D.NumeroArticulo, D.CodigoArticulo  FROM [Tabla]desglose" + NombreDocumento + " d INNER JOIN [Tabla]articulos a ON d.CodigoArticulo=a.Codigo WHERE d.FolioDocumento='" + TextoSql(FolioDocumento) + "' AND d.Estado='Activo'",CodigoEmpresa);
            // With no active lines the method stops before touching the certificate, and Error
            // holds whatever the line query reported. For payment complements the line query skips
            // the article join and returns blank barcode and description columns, so those lines
            // come back even without a matching article.
            if (TablaDesglose.Rows.Count == 0) return;

            //Leemos el certificado digital
            CrearCertificados(out Error, TablaEmpresa, out ArchivoCer, out ArchivoKey, out Contrasena);
            // CrearCertificados checks that the company row holds certificate, key and password
            // and decrypts the password. Any missing piece stops stamping here with the collected
            // messages.
            if (Error != "") return;

            // Sello loads the same certificate and key through Chilkat and fills NoCertificado and
            // the base64 Certificado. Both go into the Comprobante attributes below, and
            // NoCertificado also goes into the original string.
            Sello(out Error, out NoCertificado, out Certificado, Contrasena, ArchivoCer, ArchivoKey);

            //Obtenemos la fecha y hora
            DateTime FechaFactura = Convert.ToDateTime(TablaFactura.Rows[0]["FechaDocumento"]);
            DateTime HoraActual = Convert.ToDateTime(clsAccesoDatos.FechaActual());

            //Generamos la cadena original
            CadenaOrig = CadenaOriginal(TablaCFDIEmitidos, TablaFactura, TablaEmpresa, TablaReceptor, TablaDesglose, TablaCFDIRelacionados, Complemento, NoCertificado, FolioDocumento, NombreDocumento,CodigoEmpresa);



            // Sellar criptograficamente CadenaOriginal
            SelloDig(out SelloDigital, CadenaOrig, Contrasena, ArchivoKey);

            if (Error != "") return;

            string Rfc = TablaEmpresa.Rows[0]["Rfc"].ToString().Trim();
            string Serie = TablaCFDIEmitidos.Rows[0]["Serie"].ToString().Trim();
            // Left-pads the folio to ten characters by prefixing ten zeros and keeping the last
            // ten. Folio "123" becomes "0000000000123" and then "0000000123"; a folio of twelve
            // characters keeps only its last ten.
            string Folio = "0000000000" + TablaCFDIEmitidos.Rows[0]["Folio"].ToString().Trim() ;
            Folio = Folio.Substring(Folio.Length - 10, 10);
            // Local timestamp without zone or fraction, e.g. 14:05 becomes the pattern
            // yyyy-MM-ddT14:05:00. CadenaOriginal formats FechaDocumento with the same pattern, so
            // both copies of Fecha agree.
            string Fecha = FechaFactura.ToString("yyyy-MM-ddTHH:mm:ss");

            XmlDeclaration PreXml;
            XmlNode NodoPadre, ComprobanteCfdi, NodoCfdiRelacionado, NodoCfdiRelacionados, NodoEmisor, NodoReceptor, NodoConceptos, Concepto, Impuestos2, Traslados, Retenciones, Traslado, Retencion, ComplementoGenerico, RetencionesLocales, TrasladosLocales;
            // Namespace of every cfdi-prefixed node. The prefix is set after each CreateNode, so
            // elements serialize as cfdi:Name in this namespace.
            const string xmlns_cfdi = "http://www.sat.gob.mx/cfd/3";
            string prefijo1 = "cfdi";

            XmlDocument CCXml = new XmlDocument();
            // An empty standalone argument leaves the standalone attribute out of the declaration.
            PreXml = CCXml.CreateXmlDeclaration("1.0", "UTF-8", "");

            XmlElement root = CCXml.DocumentElement;
            // The document is still empty, so DocumentElement is null, and InsertBefore with a
            // null reference node appends. The declaration therefore becomes the first child, and
            // the Comprobante root, appended at the very end, follows it.
            CCXml.InsertBefore(PreXml, root);

            // The root is built and filled while detached. It is added to CCXml only after all
            // children and complements are attached.
            ComprobanteCfdi = CCXml.CreateNode(XmlNodeType.Element, "Comprobante", xmlns_cfdi);
            // AgregaAtributo treats the name "xsi:schemaLocation" specially and creates it with
            // prefix xsi in the namespace given as its last argument. Every other attribute is
            // created without a namespace.
            AgregaAtributo("S", "C", ref CCXml, ref ComprobanteCfdi, "xsi:schemaLocation", "http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd", xmlns_cfdi);
            ComprobanteCfdi.Prefix = prefijo1;
            // Namespace declarations are added as ordinary attributes named xmlns:…, so they are
            // written on the root exactly as given.
            AgregaAtributo("S", "C", ref CCXml, ref ComprobanteCfdi, "xmlns:cfdi", "http://www.sat.gob.mx/cfd/3", "");
            AgregaAtributo("S", "C", ref CCXml, ref ComprobanteCfdi, "xmlns:xs", "http://www.w3.org/2001/XMLSchema", "");
            AgregaAtributo("S", "C", ref CCXml, ref ComprobanteCfdi, "xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance", "");
            // Each complement's prefix is declared on the root only when Complemento equals that
            // exact text. The complement builders below create their nodes in these namespaces
            // with their own prefixes.
            if(Complemento == "ComercioExterior") AgregaAtributo("S", "C", ref CCXml, ref ComprobanteCfdi, "xmlns:cce11", "http://www.sat.gob.mx/ComercioExterior11", "");
            if (Complemento == "donatarias") AgregaAtributo("S", "C", ref CCXml, ref ComprobanteCfdi, "xmlns:donat", "http://www.sat.gob.mx/donat", "");
            if (Complemento == "ImpuestoLocal") AgregaAtributo("S", "C", ref CCXml, ref ComprobanteCfdi, "xmlns:implocal", "http://www.sat.gob.mx/implocal:ImpuestosLocales", "");
            if (Complemento == "pagos") AgregaAtributo("S", "C", ref CCXml, ref ComprobanteCfdi, "xmlns:pago10", "http://www.sat.gob.mx/Pagos", "");
             if (Complemento == "iedu") AgregaAtributo("S", "C", ref CCXml, ref ComprobanteCfdi, "xmlns:iedu", "http://www.sat.gob.mx/iedu", "");
          
           

            string FolioFac = "";
            try
            {
                // Strips the series from the folio text: Serie "A" and Folio "A123" give "123".
                // String.Replace throws when the text to find is empty, so a blank Serie lands in
                // the catch, which keeps the folio unchanged.
                FolioFac = TablaCFDIEmitidos.Rows[0]["Folio"].ToString().Replace(TablaCFDIEmitidos.Rows[0]["Serie"].ToString(), "");
            }
            catch
            {
                FolioFac = TablaCFDIEmitidos.Rows[0]["Folio"].ToString();
            }

            // The first argument "S" forces the attribute even when empty. "N" lets Agregar drop
            // it when empty, or, for types "N" and "$", when numerically zero. The second argument
            // picks formatting: "C" text, "N" number as given, "D" date text, "$" two decimals,
            // and "$0", "$3", "$4", "$6" zero, three, four or six decimals.
            AgregaAtributo("S", "N", ref CCXml, ref ComprobanteCfdi, "Version", TablaCFDIEmitidos.Rows[0]["Version"].ToString(), "");
            AgregaAtributo("N", "C", ref CCXml, ref ComprobanteCfdi, "Serie", TablaCFDIEmitidos.Rows[0]["Serie"].ToString(), "");
            AgregaAtributo("N", "C", ref CCXml, ref ComprobanteCfdi, "Folio", FolioFac, "");
            AgregaAtributo("S", "D", ref CCXml, ref ComprobanteCfdi, "Fecha", Fecha, "");
            // Payment complements omit FormaPago, CondicionesDePago, Descuento, TipoCambio and
            // MetodoPago. CadenaOriginal makes the same omissions, so the string and the XML keep
            // the same set of values.
            if (Complemento != "pagos") AgregaAtributo("N", "C", ref CCXml, ref ComprobanteCfdi, "FormaPago", TablaCFDIEmitidos.Rows[0]["FormaDePago"].ToString(), "");
            AgregaAtributo("S", "N", ref CCXml, ref ComprobanteCfdi, "NoCertificado", NoCertificado, "");
            AgregaAtributo("S", "C", ref CCXml, ref ComprobanteCfdi, "Certificado", Certificado, "");
            if (Complemento != "pagos") AgregaAtributo("N", "C", ref CCXml, ref ComprobanteCfdi, "CondicionesDePago", TablaCFDIEmitidos.Rows[0]["CondicionesDePago"].ToString(), "");
            if (Complemento == "pagos" && TablaFactura.Rows[0]["CodigoMoneda"].ToString() == "XXX")
            {
                // Payment CFDIs in currency XXX write SubTotal without decimals, so SubImporte 0
                // becomes "0" where the "$" branch would give "0.00".
                AgregaAtributo("S", "$0", ref CCXml, ref ComprobanteCfdi, "SubTotal", TablaFactura.Rows[0]["SubImporte"].ToString(), "");
            } else AgregaAtributo("S", "$", ref CCXml, ref ComprobanteCfdi, "SubTotal", TablaFactura.Rows[0]["SubImporte"].ToString(), "");

            if (Complemento != "pagos") AgregaAtributo("N", "$", ref CCXml, ref ComprobanteCfdi, "Descuento", TablaFactura.Rows[0]["DescuentoIndividual"].ToString(), "");
            AgregaAtributo("S", "C", ref CCXml, ref ComprobanteCfdi, "Moneda", TablaFactura.Rows[0]["CodigoMoneda"].ToString(), "");

            if (Complemento != "pagos")
            {
                // Pesos always get TipoCambio "1". Other currencies format the stored rate with
                // four decimals, e.g. 19.5 becomes "19.5000". Agregar has no rule for "$4", so the
                // attribute is written even when the rate is zero.
                if (TablaFactura.Rows[0]["CodigoMoneda"].ToString() == "MXN") AgregaAtributo("N", "N", ref CCXml, ref ComprobanteCfdi, "TipoCambio", "1", "");
                else AgregaAtributo("N", "$4", ref CCXml, ref ComprobanteCfdi, "TipoCambio", TablaFactura.Rows[0]["TipoCambio"].ToString(), "");
            }
            // Total is mandatory and formatted with two decimals, e.g. a stored 1160 becomes
            // "1160.00".
            AgregaAtributo("S", "$", ref CCXml, ref ComprobanteCfdi, "Total", TablaFactura.Rows[0]["Total"].ToString(), "");
            AgregaAtributo("S", "C", ref CCXml, ref ComprobanteCfdi, "TipoDeComprobante", TablaCFDIEmitidos.Rows[0]["TipoDeComprobante"].ToString(), "");
            if (Complemento != "pagos") AgregaAtributo("N", "C", ref CCXml, ref ComprobanteCfdi, "MetodoPago", TablaCFDIEmitidos.Rows[0]["MetodoDePago"].ToString(), "");
            AgregaAtributo("S", "C", ref CCXml, ref ComprobanteCfdi, "LugarExpedicion", TablaCFDIEmitidos.Rows[0]["LugarExpedicion"].ToString(), "");
            AgregaAtributo("N", "C", ref CCXml, ref ComprobanteCfdi, "Confirmacion", TablaCFDIEmitidos.Rows[0]["Confirmacion"].ToString(), "");

            // CfdiRelacionados appears only when at least one emitted row has a non-empty
            // UUIDRelacionado. TipoRelacion and the UUID list come from the first emitted row, and
            // the list is split on commas, so "u1,u2" yields two CfdiRelacionado children. A space
            // after a comma is removed by the trim inside AgregaAtributo.
            if (TablaCFDIRelacionados.Rows.Count > 0)
            {
                NodoCfdiRelacionados = CCXml.CreateNode(XmlNodeType.Element, "CfdiRelacionados", xmlns_cfdi);
                NodoCfdiRelacionados.Prefix = prefijo1;
                AgregaAtributo("S", "C", ref CCXml, ref NodoCfdiRelacionados, "TipoRelacion", TablaCFDIEmitidos.Rows[0]["TipoDeRelacion"].ToString(), "");

                string[] MatrizUUIDRelacionado = TablaCFDIEmitidos.Rows[0]["UUIDRelacionado"].ToString().Split(new char[] { ',' });
                for (int i = 0; i < MatrizUUIDRelacionado.Length; i++)
                {
                    NodoCfdiRelacionado = CCXml.CreateNode(XmlNodeType.Element, "CfdiRelacionado", xmlns_cfdi);
                    NodoCfdiRelacionado.Prefix = prefijo1;
                    AgregaAtributo("N", "C", ref CCXml, ref NodoCfdiRelacionado, "UUID", MatrizUUIDRelacionado[i], "");
                    NodoCfdiRelacionados.AppendChild(NodoCfdiRelacionado);
                }
                ComprobanteCfdi.AppendChild(NodoCfdiRelacionados);
            }



            // Emitter data comes from the company row. Nombre is optional and dropped when blank;
            // Rfc and RegimenFiscal are always written.
            NodoEmisor = CCXml.CreateNode(XmlNodeType.Element, "Emisor", xmlns_cfdi);
            NodoEmisor.Prefix = prefijo1;
            AgregaAtributo("S", "C", ref CCXml, ref NodoEmisor, "Rfc", TablaEmpresa.Rows[0]["Rfc"].ToString(), "");
            AgregaAtributo("N", "C", ref CCXml, ref NodoEmisor, "Nombre", TablaEmpresa.Rows[0]["RazonSocial"].ToString(), "");
            AgregaAtributo("S", "C", ref CCXml, ref NodoEmisor, "RegimenFiscal", TablaEmpresa.Rows[0]["RegimenFiscal"].ToString(), "");

            ComprobanteCfdi.AppendChild(NodoEmisor);

            NodoReceptor = CCXml.CreateNode(XmlNodeType.Element, "Receptor", xmlns_cfdi);
            NodoReceptor.Prefix = prefijo1;
            AgregaAtributo("S", "C", ref CCXml, ref NodoReceptor, "Rfc", TablaReceptor.Rows[0]["Rfc"].ToString(), "");
            AgregaAtributo("N", "C", ref CCXml, ref NodoReceptor, "Nombre", TablaReceptor.Rows[0]["RazonSocial"].ToString(), "");
            // ResidenciaFiscal is added, from the client's Pais column, only when the receiver RFC
            // equals that one fixed value in all upper or all lower case. A mixed-case spelling
            // skips it.
            if (TablaReceptor.Rows[0]["Rfc"].ToString() == "XEXX010101000" || TablaReceptor.Rows[0]["Rfc"].ToString() == "xexx010101000") AgregaAtributo("N", "C", ref CCXml, ref NodoReceptor, "ResidenciaFiscal", TablaReceptor.Rows[0]["Pais"].ToString(), "");
            // The receiver's NumRegIdTrib is written only with the foreign-trade complement.
            if(Complemento == "ComercioExterior") AgregaAtributo("N", "C", ref CCXml, ref NodoReceptor, "NumRegIdTrib", TablaReceptor.Rows[0]["NumRegIdTrib"].ToString(), "");
            AgregaAtributo("S", "C", ref CCXml, ref NodoReceptor, "UsoCFDI", TablaCFDIEmitidos.Rows[0]["UsoCFDI"].ToString(), "");

            ComprobanteCfdi.AppendChild(NodoReceptor);

            NodoConceptos = CCXml.CreateNode(XmlNodeType.Element, "Conceptos", xmlns_cfdi);
            NodoConceptos.Prefix = prefijo1;

            // One Concepto per active line, in the order the line query returns. CadenaOriginal
            // walks the same rows in the same order.
            for (int i = 0; i <= TablaDesglose.Rows.Count - 1; i++)
            {
                Concepto = CCXml.CreateNode(XmlNodeType.Element, "Concepto", xmlns_cfdi);
                Concepto.Prefix = prefijo1;
                AgregaAtributo("S", "C", ref CCXml, ref Concepto, "ClaveProdServ", TablaDesglose.Rows[i]["ClaveProdServ"].ToString(), "");
                if (Complemento != "pagos") AgregaAtributo("N", "C", ref CCXml, ref Concepto, "NoIdentificacion", TablaDesglose.Rows[i]["CodigoBarras"].ToString(), "");
                AgregaAtributo("S", "N", ref CCXml, ref Concepto, "Cantidad", TablaDesglose.Rows[i]["Cantidad"].ToString(), "");
                AgregaAtributo("S", "C", ref CCXml, ref Concepto, "ClaveUnidad", TablaDesglose.Rows[i]["ClaveUnidad"].ToString(), "");
                if (Complemento != "pagos") AgregaAtributo("N", "C", ref CCXml, ref Concepto, "Unidad", TablaDesglose.Rows[i]["UnidadMedida"].ToString(), "");
                // Both parts are trimmed and joined with one space, so "Tornillo " and " 3/8" give
                // "Tornillo 3/8". For payment lines the description column is blank, and the
                // leading space left before the complementary text is removed by the trim in
                // AgregaAtributo.
                if (TablaDesglose.Rows[i]["DescripcionComplementaria"].ToString() != "") AgregaAtributo("S", "C", ref CCXml, ref Concepto, "Descripcion", TablaDesglose.Rows[i]["Descripcion"].ToString().Trim() + " " + TablaDesglose.Rows[i]["DescripcionComplementaria"].ToString().Trim(), "");
                else AgregaAtributo("S", "C", ref CCXml, ref Concepto, "Descripcion", TablaDesglose.Rows[i]["Descripcion"].ToString().Trim(), "");

                // The unit value uses four decimals and is always written, e.g. 12.5 becomes
                // "12.5000". Importe takes SubImporte with two decimals, so 37.5 becomes "37.50".
                // Descuento is optional and dropped when zero.
                AgregaAtributo("S", "$4", ref CCXml, ref Concepto, "ValorUnitario", TablaDesglose.Rows[i]["ValorUnitario"].ToString(), "");
                AgregaAtributo("S", "$", ref CCXml, ref Concepto, "Importe", TablaDesglose.Rows[i]["SubImporte"].ToString(), "");
                if (Complemento != "pagos") AgregaAtributo("N", "$", ref CCXml, ref Concepto, "Descuento", TablaDesglose.Rows[i]["Descuentos"].ToString(), "");

                //obtenemos los impuestos del concepto
                if (Complemento != "pagos")
                {
                    // Taxes of this line are found by document folio plus NumeroArticulo and
                    // CodigoArticulo, so two lines with the same article keep separate taxes. The
                    // first query returns transferred taxes and the second withheld ones;
                    // TablaImpuestosLocales holds the withheld rows despite its name.
                    TablaImpuestos = clsAccesoDatos.RegistroConsultado(out Error, "SELECT id.Base, id.Importe, i.CodigoSAT AS Impuesto, i.TipoAplicacion AS TipoFactor, i.Monto AS TasaOCuota FROM [Tabla]Impuestos" + NombreDocumento + " id INNER JOIN [Tabla]impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento='" + TextoSql(FolioDocumento) + "' AND NumeroArticulo='" + TextoSql(TablaDesglose.Rows[i]["NumeroArticulo"].ToString()) + "' AND CodigoArticulo='" + TextoSql(TablaDesglose.Rows[i]["CodigoArticulo"].ToString()) + "' AND i.TipoImpuesto='Trasladado'",CodigoEmpresa);
                    TablaImpuestosLocales = clsAccesoDatos.RegistroConsultado(out Error, "SELECT id.Base, id.Importe, i.CodigoSAT AS Impuesto, i.TipoAplicacion AS TipoFactor, i.Monto AS TasaOCuota FROM [Tabla]Impuestos" + NombreDocumento + " id INNER JOIN [Tabla]impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento='" + TextoSql(FolioDocumento) + "' AND NumeroArticulo='" + TextoSql(TablaDesglose.Rows[i]["NumeroArticulo"].ToString()) + "' AND CodigoArticulo='" + TextoSql(TablaDesglose.Rows[i]["CodigoArticulo"].ToString()) + "'  AND i.TipoImpuesto='Retenido'",CodigoEmpresa);
                    // A concept gets an Impuestos node only when its line has at least one
                    // transferred or withheld tax. Lines without taxes get none.
                    if (TablaImpuestos.Rows.Count > 0 || TablaImpuestosLocales.Rows.Count > 0)
                    {
                        Impuestos2 = CCXml.CreateNode(XmlNodeType.Element, "Impuestos", xmlns_cfdi);
                        Impuestos2.Prefix = prefijo1;
                        if (TablaImpuestos.Rows.Count > 0)
                        {
                            Traslados = CCXml.CreateNode(XmlNodeType.Element, "Traslados", xmlns_cfdi);
                            Traslados.Prefix = prefijo1;

                            for (int x = 0; x < TablaImpuestos.Rows.Count; x++)
                            {

                                Traslado = CCXml.CreateNode(XmlNodeType.Element, "Traslado", xmlns_cfdi);
                                Traslado.Prefix = prefijo1;
                                AgregaAtributo("S", "$", ref CCXml, ref Traslado, "Base", TablaImpuestos.Rows[x]["Base"].ToString(), "");
                                AgregaAtributo("S", "C", ref CCXml, ref Traslado, "Impuesto", TablaImpuestos.Rows[x]["Impuesto"].ToString(), "");
                                AgregaAtributo("S", "C", ref CCXml, ref Traslado, "TipoFactor", TablaImpuestos.Rows[x]["TipoFactor"].ToString(), "");
                                // Exempt entries carry only Base, Impuesto and TipoFactor.
                                // TasaOCuota and Importe are written for every other factor.
                                if (TablaImpuestos.Rows[x]["TipoFactor"].ToString() != "Exento")
                                {
                                    // TasaOCuota turns a stored percentage into a fraction unless
                                    // the factor is "Cuota". Monto 16 with factor "Tasa" gives
                                    // 0.16, printed here with six decimals as "0.160000".
                                    AgregaAtributo("S", "$6", ref CCXml, ref Traslado, "TasaOCuota", TasaOCuota(TablaImpuestos.Rows[x]["TasaOCuota"].ToString(), TablaImpuestos.Rows[x]["TipoFactor"].ToString()), "");
                                    AgregaAtributo("S", "$", ref CCXml, ref Traslado, "Importe", TablaImpuestos.Rows[x]["Importe"].ToString(), "");
                                }
                                Traslados.AppendChild(Traslado);
                            }
                            Impuestos2.AppendChild(Traslados);
                        }
                        //Si existe impuesto retenido
                        if (TablaImpuestosLocales.Rows.Count > 0)
                        {
                            Retenciones = CCXml.CreateNode(XmlNodeType.Element, "Retenciones", xmlns_cfdi);
                            Retenciones.Prefix = prefijo1;
                            for (int x = 0; x < TablaImpuestosLocales.Rows.Count; x++)
                            {
                                Retencion = CCXml.CreateNode(XmlNodeType.Element, "Retencion", xmlns_cfdi);
                                Retencion.Prefix = prefijo1;
                                AgregaAtributo("S", "$", ref CCXml, ref Retencion, "Base", TablaImpuestosLocales.Rows[x]["Base"].ToString(), "");
                                AgregaAtributo("S", "C", ref CCXml, ref Retencion, "Impuesto", TablaImpuestosLocales.Rows[x]["Impuesto"].ToString(), "");
                                AgregaAtributo("S", "C", ref CCXml, ref Retencion, "TipoFactor", TablaImpuestosLocales.Rows[x]["TipoFactor"].ToString(), "");
                                if (TablaImpuestosLocales.Rows[x]["TipoFactor"].ToString() != "Exento")
                                {
                                    AgregaAtributo("S", "$6", ref CCXml, ref Retencion, "TasaOCuota", TasaOCuota(TablaImpuestosLocales.Rows[x]["TasaOCuota"].ToString(), TablaImpuestosLocales.Rows[x]["TipoFactor"].ToString()), "");
                                    AgregaAtributo("S", "$", ref CCXml, ref Retencion, "Importe", TablaImpuestosLocales.Rows[x]["Importe"].ToString(), "");
                                }
                                Retenciones.AppendChild(Retencion);
                            }
                            Impuestos2.AppendChild(Retenciones);
                        }

                        Concepto.AppendChild(Impuestos2);
                    }
                }
        

                // Education data is attached per concept. The ComplementoEducacion row keyed by
                // the line's Id becomes a ComplementoConcepto holding one iedu:instEducativas
                // node, and with no row the concept gets nothing.
                if (Complemento == "Educacion")
                {
                    DataTable TablaComplementoEducacion = new DataTable();
                    const string xmlns_iedu = "http://www.sat.gob.mx/iedu";
                    string prefijo_iedu = "iedu";

                    TablaComplementoEducacion = clsAccesoDatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]ComplementoEducacion WHERE IdDesglose=" + TablaDesglose.Rows[i]["Id"].ToString(),CodigoEmpresa);

                    if (TablaComplementoEducacion.Rows.Count > 0)
                    {
                        ComplementoGenerico = CCXml.CreateNode(XmlNodeType.Element, "ComplementoConcepto", xmlns_cfdi);

                        ComplementoGenerico.Prefix = prefijo1;

                        XmlNode NodoInstEducativas = CCXml.CreateNode(XmlNodeType.Element, "instEducativas", xmlns_iedu);
                        NodoInstEducativas.Prefix = prefijo_iedu;
                        // Version is fixed at "1.0". rfcPago is optional and dropped when blank;
                        // the other fields are written even when empty.
                        AgregaAtributo("S", "N", ref CCXml, ref NodoInstEducativas, "version", "1.0", "");
                        AgregaAtributo("S", "C", ref CCXml, ref NodoInstEducativas, "nombreAlumno", TablaComplementoEducacion.Rows[0]["NombreAlumno"].ToString(), "");
                        AgregaAtributo("S", "C", ref CCXml, ref NodoInstEducativas, "CURP", TablaComplementoEducacion.Rows[0]["CURP"].ToString(), "");
                        AgregaAtributo("S", "C", ref CCXml, ref NodoInstEducativas, "nivelEducativo", TablaComplementoEducacion.Rows[0]["NivelEducativo"].ToString(), "");
                        AgregaAtributo("S", "C", ref CCXml, ref NodoInstEducativas, "autRVOE", TablaComplementoEducacion.Rows[0]["AutRVOE"].ToString(), "");
                        AgregaAtributo("N", "C", ref CCXml, ref NodoInstEducativas, "rfcPago", TablaComplementoEducacion.Rows[0]["RfcPago"].ToString(), "");
                        ComplementoGenerico.AppendChild(NodoInstEducativas);

                        Concepto.AppendChild(ComplementoGenerico);

                    }

                }


                NodoConceptos.AppendChild(Concepto);
            }
            // Conceptos is appended after the loop, so in Comprobante it follows the related
            // CFDIs, Emisor and Receptor.
            ComprobanteCfdi.AppendChild(NodoConceptos);


            //Obtenemos los Impuestos
            if (Complemento != "pagos")
            {
                //impuestos locales Retencion 
                TablaImpuestosLocalGeneral = clsAccesoDatos.RegistroConsultado(out Error, "SELECT SUM(ROUND(id.Importe,2)) AS Importe, i.CodigoSAT AS Impuesto FROM [Tabla]Impuestos" + NombreDocumento + " id INNER JOIN [Tabla]impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento='" + TextoSql(FolioDocumento) + "' AND i.TipoImpuesto='Retenido' GROUP BY i.CodigoSAT",CodigoEmpresa);
                // Document-level transferred taxes are grouped by SAT code, factor and rate,
                // summing each line amount rounded to two decimals. Two lines of 16.004 therefore
                // total 32.00 rather than 32.01. Exempt taxes are excluded. This result only gates
                // the total below, and the same query runs again before Traslados is built.
                TablaImpuestos = clsAccesoDatos.RegistroConsultado(out Error, "SELECT SUM(ROUND(id.Importe,2)) AS Importe, i.CodigoSAT AS Impuesto, i.TipoAplicacion AS TipoFactor, i.Monto AS TasaOCuota FROM [Tabla]Impuestos" + NombreDocumento + " id INNER JOIN [Tabla]impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento='" + TextoSql(FolioDocumento) + "' AND i.TipoImpuesto='Trasladado' AND i.TipoAplicacion<>'Exento' GROUP BY i.CodigoSAT,i.TipoAplicacion,i.Monto",CodigoEmpresa);

                Impuestos2 = CCXml.CreateNode(XmlNodeType.Element, "Impuestos", xmlns_cfdi);
                Impuestos2.Prefix = prefijo1;

                // TotalImpuestosRetenidos comes from the document's stored ImpuestosRetenidos
                // column and is written only when some withheld tax exists. It is not recomputed
                // from the rows.
                if (TablaImpuestosLocalGeneral.Rows.Count > 0) AgregaAtributo("S", "$", ref CCXml, ref Impuestos2, "TotalImpuestosRetenidos", TablaFactura.Rows[0]["ImpuestosRetenidos"].ToString(), "");
                if (TablaImpuestos.Rows.Count > 0)
                {
                    // TotalImpuestosTrasladados is written only when transferred rows exist and
                    // ExisteGravado finds a non-exempt transferred tax in the article tax setup.
                    // The amount is the stored ImpuestosTrasladados column.
                    string Gravado = ExisteGravado(FolioDocumento, NombreDocumento,CodigoEmpresa);
                    if (Gravado == "Gravado") AgregaAtributo("S", "$", ref CCXml, ref Impuestos2, "TotalImpuestosTrasladados", TablaFactura.Rows[0]["ImpuestosTrasladados"].ToString(), "");
                }
                //Obtenemos los impuestos retenidos
                TablaImpuestos = clsAccesoDatos.RegistroConsultado(out Error, "SELECT i.CodigoSAT FROM [Tabla]Impuestos" + NombreDocumento + " id INNER JOIN [Tabla]impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento='" + TextoSql(FolioDocumento) + "' AND i.TipoImpuesto='Retenido' GROUP BY i.CodigoSAT",CodigoEmpresa);
                // One Retencion per withheld SAT code, each carrying only Impuesto and the summed,
                // per-line-rounded Importe taken from the grouped query that follows.
                if (TablaImpuestos.Rows.Count > 0)
                {
                    Retenciones = CCXml.CreateNode(XmlNodeType.Element, "Retenciones", xmlns_cfdi);
                    Retenciones.Prefix = prefijo1;

                    TablaImpuestosLocalGeneral = clsAccesoDatos.RegistroConsultado(out Error, "SELECT SUM(ROUND(id.Importe,2)) AS Importe, i.CodigoSAT AS Impuesto FROM [Tabla]Impuestos" + NombreDocumento + " id INNER JOIN [Tabla]impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento='" + TextoSql(FolioDocumento) + "' AND i.TipoImpuesto='Retenido' GROUP BY i.CodigoSAT",CodigoEmpresa);
                    for (int i = 0; i <= TablaImpuestosLocalGeneral.Rows.Count - 1; i++)
                    {
                        Retencion = CCXml.CreateNode(XmlNodeType.Element, "Retencion", xmlns_cfdi);
                        Retencion.Prefix = prefijo1;

                        AgregaAtributo("S", "C", ref CCXml, ref Retencion, "Impuesto", TablaImpuestosLocalGeneral.Rows[i]["Impuesto"].ToString(), "");
                        AgregaAtributo("S", "$", ref CCXml, ref Retencion, "Importe", TablaImpuestosLocalGeneral.Rows[i]["Importe"].ToString(), "");





                        Retenciones.AppendChild(Retencion);
                    }
                    Impuestos2.AppendChild(Retenciones);
                }

                //Impuestos locales Traslados
                TablaImpuestos = clsAccesoDatos.RegistroConsultado(out Error, "SELECT SUM(ROUND(id.Importe,2)) AS Importe, i.CodigoSAT AS Impuesto, i.TipoAplicacion AS TipoFactor, i.Monto AS TasaOCuota FROM [Tabla]Impuestos" + NombreDocumento + " id INNER JOIN [Tabla]impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento='" + TextoSql(FolioDocumento) + "' AND i.TipoImpuesto='Trasladado' AND i.TipoAplicacion<>'Exento' GROUP BY i.CodigoSAT,i.TipoAplicacion,i.Monto",CodigoEmpresa);
                // Document-level Traslados mirrors the grouped transferred-tax query. Each
                // distinct code, factor and rate gets one node with the rate converted by
                // TasaOCuota and the summed amount.
                if (TablaImpuestos.Rows.Count > 0)
                {
                    Traslados = CCXml.CreateNode(XmlNodeType.Element, "Traslados", xmlns_cfdi);
                    Traslados.Prefix = prefijo1;

                    for (int i = 0; i <= TablaImpuestos.Rows.Count - 1; i++)
                    {
                        Traslado = CCXml.CreateNode(XmlNodeType.Element, "Traslado", xmlns_cfdi);
                        Traslado.Prefix = prefijo1;

                        AgregaAtributo("S", "C", ref CCXml, ref Traslado, "Impuesto", TablaImpuestos.Rows[i]["Impuesto"].ToString(), "");
                        AgregaAtributo("S", "C", ref CCXml, ref Traslado, "TipoFactor", TablaImpuestos.Rows[i]["TipoFactor"].ToString(), "");
                        AgregaAtributo("S", "$6", ref CCXml, ref Traslado, "TasaOCuota", TasaOCuota(TablaImpuestos.Rows[i]["TasaOCuota"].ToString(), TablaImpuestos.Rows[i]["TipoFactor"].ToString()), "");
                        AgregaAtributo("S", "$", ref CCXml, ref Traslado, "Importe", TablaImpuestos.Rows[i]["Importe"].ToString(), "");
                        Traslados.AppendChild(Traslado);
                    }
                    Impuestos2.AppendChild(Traslados);
                }
                // Impuestos is appended for every non-payment document, so a document without
                // taxes still gets an empty cfdi:Impuestos element.
                ComprobanteCfdi.AppendChild(Impuestos2);
            }

            // The Complemento container is created up front and appended to Comprobante after the
            // complement section whatever Complemento holds. Without a complement, an empty
            // cfdi:Complemento element is written.
            NodoPadre = CCXml.CreateNode(XmlNodeType.Element, "Complemento", xmlns_cfdi);
            NodoPadre.Prefix = prefijo1;
            

            //Complemento generico *********ComplementoGenerico****************************
            if (Complemento != "")
            {
                // The catch below takes any exception from a complement builder, including reading
                // Rows[0] of an empty table or converting an empty date. It sets Error and returns
                // before sealing and stamping.
                try
                {

                    //Pagos

                    if (Complemento == "pagos" || Complemento =="Pagos" )
                    {
                        const string xmlns_pago = "http://www.sat.gob.mx/Pagos";
                        string prefijo_pago = "pago10";
                        XmlNode ComplementoPago;
                        XmlNode Doctorelacionado;

                        // Payment header data comes from the first joined cobroscfdi/cobros row.
                        // Monto is the SUM of ImpPagado over all rows of this payment CFDI, e.g.
                        // 100 and 250.5 give "350.50".
                        DataTable TablaPagos = clsAccesoDatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]cobroscfdi F INNER JOIN [Tabla]cobros C ON F.FolioCobro = C.Folio WHERE FolioCobrocfdi = '" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);
                        string AbonoTotal = clsAccesoDatos.DatoTablas("SELECT SUM(ImpPagado) AS AbonoTotal FROM [Tabla]cobroscfdi WHERE FolioCobrocfdi = '" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);
                        // One related document per cobro row, reached through the sale, its
                        // invoice and that invoice's emitted CFDI. The left joins leave Serie,
                        // currency and rate empty when no invoice or CFDI row exists, and
                        // MetodoDePago is fixed as 'PUE' in the query.
                        TablaDesglose = clsAccesoDatos.RegistroConsultado(out Error, "SELECT IdDocumento, O.Serie, F.FolioDocumentoRelacionado as Folio, I.CodigoMoneda, I.TipoCambio, 'PUE' AS MetodoDePago, NumParcialidad, ImpSaldoAnt, ImpPagado, ImpSaldoInsoluto  FROM [Tabla]cobroscfdi F INNER JOIN [Tabla]cobros C ON C.FOLIO = F.FolioCobro  INNER JOIN [Tabla]documentoventa V ON V.Folio = c.FolioVentaCompra  LEFT JOIN [Tabla]documentofacturacliente I ON I.Folio = V.FolioFactura  LEFT JOIN [Tabla]cfdiemitidos O ON O.FolioFactura = I.Folio  WHERE FolioCobrocfdi = '" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);

                        ComplementoPago = CCXml.CreateNode(XmlNodeType.Element, "Pagos", xmlns_pago);
                        ComplementoPago.Prefix = prefijo_pago;

                        // The payment complement version is read from the first payment row rather
                        // than fixed in code.
                        AgregaAtributo("S", "N", ref CCXml, ref ComplementoPago, "Version", TablaPagos.Rows[0]["Version"].ToString(), "");

                        XmlNode NodoPago;
                        NodoPago = CCXml.CreateNode(XmlNodeType.Element, "Pago", xmlns_pago);
                        NodoPago.Prefix = prefijo_pago;

                        DateTime FechaPagos = Convert.ToDateTime(TablaPagos.Rows[0]["Fecha"].ToString());
                        AgregaAtributo("S", "D", ref CCXml, ref NodoPago, "FechaPago", FechaPagos.ToString("yyyy-MM-ddTHH:mm:ss"), "");
                        AgregaAtributo("S", "C", ref CCXml, ref NodoPago, "FormaDePagoP", TablaPagos.Rows[0]["FormatoPago"].ToString(), "");
                        AgregaAtributo("S", "C", ref CCXml, ref NodoPago, "MonedaP", TablaPagos.Rows[0]["CodigoMoneda"].ToString(), "");
                        // TipoCambioP is written only for currencies other than MXN and XXX, with
                        // six decimals, e.g. 19.5 becomes "19.500000".
                        if (TablaPagos.Rows[0]["CodigoMoneda"].ToString() != "MXN" && TablaPagos.Rows[0]["CodigoMoneda"].ToString() != "XXX") AgregaAtributo("N", "$6", ref CCXml, ref NodoPago, "TipoCambioP", TablaPagos.Rows[0]["TipoCambio"].ToString(), "");
                        AgregaAtributo("S", "$", ref CCXml, ref NodoPago, "Monto", AbonoTotal, "");
                        AgregaAtributo("N", "C", ref CCXml, ref NodoPago, "NumOperacion", TablaPagos.Rows[0]["NumOperacion"].ToString(), "");
                        // Bank details are written only when both the ordering and the beneficiary
                        // bank codes are filled. Each bank is then looked up separately and adds
                        // attributes only if its row is found.
                        if (TablaPagos.Rows[0]["CodigoBancoOrdenante"].ToString() != "" && TablaPagos.Rows[0]["CodigoBancoOrdenante"].ToString() != null && TablaPagos.Rows[0]["CodigoBancoBeneficiario"].ToString() != "" && TablaPagos.Rows[0]["CodigoBancoBeneficiario"].ToString() != null)
                        {
                            DataTable tablaBanco = clsAccesoDatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]Bancos WHERE Codigo = '" + TextoSql(TablaPagos.Rows[0]["CodigoBancoOrdenante"].ToString()) + "'",CodigoEmpresa);

                            if (tablaBanco.Rows.Count > 0)
                            {
                                AgregaAtributo("N", "C", ref CCXml, ref NodoPago, "RfcEmisorCtaOrd", tablaBanco.Rows[0]["RFC"].ToString(), "");
                                AgregaAtributo("N", "C", ref CCXml, ref NodoPago, "NomBancoOrdExt", tablaBanco.Rows[0]["NombreBanco"].ToString(), "");
                                AgregaAtributo("N", "C", ref CCXml, ref NodoPago, "CtaOrdenante", tablaBanco.Rows[0]["NumeroCuenta"].ToString(), "");
                            }

                            DataTable tablaBanco2 = clsAccesoDatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]Bancos WHERE Codigo = '" + TextoSql(TablaPagos.Rows[0]["CodigoBancoBeneficiario"].ToString()) + "'",CodigoEmpresa);

                            if (tablaBanco2.Rows.Count > 0)
                            {
                                AgregaAtributo("N", "C", ref CCXml, ref NodoPago, "RfcEmisorCtaBen", tablaBanco2.Rows[0]["RFC"].ToString(), "");
                                AgregaAtributo("N", "C", ref CCXml, ref NodoPago, "CtaBeneficiario", tablaBanco2.Rows[0]["NumeroCuenta"].ToString(), "");
                            }
                        }
                        AgregaAtributo("N", "C", ref CCXml, ref NodoPago, "TipoCadPago", TablaPagos.Rows[0]["TipoCadPago"].ToString(), "");
                        AgregaAtributo("N", "C", ref CCXml, ref NodoPago, "CertPago", TablaPagos.Rows[0]["CertPago"].ToString(), "");
                        AgregaAtributo("N", "C", ref CCXml, ref NodoPago, "CadPago", TablaPagos.Rows[0]["CadPago"].ToString(), "");
                        AgregaAtributo("N", "C", ref CCXml, ref NodoPago, "SelloPago", TablaPagos.Rows[0]["SelloPago"].ToString(), "");

                        // DoctoRelacionado nodes follow the row order of the related-document
                        // query. ImpSaldoInsoluto is mandatory, so a zero balance is still written
                        // as "0.00", while zero ImpSaldoAnt or ImpPagado are dropped.
                        for (int x = 0; x < TablaDesglose.Rows.Count; x++)
                        {
                            Doctorelacionado = CCXml.CreateNode(XmlNodeType.Element, "DoctoRelacionado", xmlns_pago);
                            Doctorelacionado.Prefix = prefijo_pago;

                            AgregaAtributo("S", "C", ref CCXml, ref Doctorelacionado, "IdDocumento", TablaDesglose.Rows[x]["IdDocumento"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Doctorelacionado, "Serie", TablaDesglose.Rows[x]["Serie"].ToString(), "");
                            try
                            {
                                // Same series stripping as the Comprobante folio: a blank Serie
                                // makes Replace throw, and the catch writes the folio as stored.
                                AgregaAtributo("N", "C", ref CCXml, ref Doctorelacionado, "Folio", TablaDesglose.Rows[x]["Folio"].ToString().Replace(TablaDesglose.Rows[x]["Serie"].ToString(), ""), "");
                            }
                            catch
                            {
                                AgregaAtributo("N", "C", ref CCXml, ref Doctorelacionado, "Folio", TablaDesglose.Rows[x]["Folio"].ToString(), "");
                            }
                            AgregaAtributo("S", "C", ref CCXml, ref Doctorelacionado, "MonedaDR", TablaDesglose.Rows[x]["CodigoMoneda"].ToString(), "");
                            AgregaAtributo("S", "C", ref CCXml, ref Doctorelacionado, "MetodoDePagoDR", TablaDesglose.Rows[x]["MetodoDePago"].ToString(), "");
                            AgregaAtributo("N", "N", ref CCXml, ref Doctorelacionado, "NumParcialidad", TablaDesglose.Rows[x]["NumParcialidad"].ToString(), "");
                            AgregaAtributo("N", "$", ref CCXml, ref Doctorelacionado, "ImpSaldoAnt", TablaDesglose.Rows[x]["ImpSaldoAnt"].ToString(), "");
                            AgregaAtributo("N", "$", ref CCXml, ref Doctorelacionado, "ImpPagado", TablaDesglose.Rows[x]["ImpPagado"].ToString(), "");
                            AgregaAtributo("S", "$", ref CCXml, ref Doctorelacionado, "ImpSaldoInsoluto", TablaDesglose.Rows[x]["ImpSaldoInsoluto"].ToString(), "");

                            NodoPago.AppendChild(Doctorelacionado);
                        }
                        ComplementoPago.AppendChild(NodoPago);
                        NodoPadre.AppendChild(ComplementoPago);
                    }


                    // Accepts both spellings. The version is fixed at "1.1", and the authorization
                    // date is written as yyyy-MM-dd without its time part.
                    if (Complemento == "donatarias" || Complemento == "Donatarias")
                    {
                        const string xmlns_donat = "http://www.sat.gob.mx/donat";
                        string prefijo_donat = "donat";

                        string VersionDonata = "1.1";

                        // An empty or unparsable FechaAutorizacion throws here and is reported
                        // through the outer catch.
                        DateTime FechaAutorizacion = Convert.ToDateTime(TablaCFDIEmitidos.Rows[0]["FechaAutorizacion"].ToString());

                        XmlNode GenericoDonataria = CCXml.CreateNode(XmlNodeType.Element, "Donatarias", xmlns_donat);
                        GenericoDonataria.Prefix = prefijo_donat;
                        AgregaAtributo("S", "N", ref CCXml, ref GenericoDonataria, "version", VersionDonata, "");
                        AgregaAtributo("S", "C", ref CCXml, ref GenericoDonataria, "noAutorizacion", TablaCFDIEmitidos.Rows[0]["NoAutorizacion"].ToString(), "");
                        AgregaAtributo("S", "D", ref CCXml, ref GenericoDonataria, "fechaAutorizacion", FechaAutorizacion.ToString("yyyy-MM-dd"), "");
                        AgregaAtributo("S", "C", ref CCXml, ref GenericoDonataria, "leyenda", TablaCFDIEmitidos.Rows[0]["Leyenda"].ToString(), "");
                        NodoPadre.AppendChild(GenericoDonataria);
                    }

                    // Accepts "impuestoslocales" or "ImpuestoLocal". The totals come from the
                    // first impuestoslocalesemitidos row of the document, so with no row the
                    // Rows[0] read throws into the outer catch.
                    if (Complemento == "impuestoslocales" || Complemento == "ImpuestoLocal")
                    {
                        const string xmlns_implocal = "http://www.sat.gob.mx/implocal";
                        string prefijo_implocal = "implocal";

                        DataTable TablaImpLoc, TablaTasTraslado;


                        XmlNode ImpuestoLocal = CCXml.CreateNode(XmlNodeType.Element, "ImpuestosLocales", xmlns_implocal);
                        ImpuestoLocal.Prefix = prefijo_implocal;


                        DataTable implocal = new DataTable();
                        implocal = clsAccesoDatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]impuestoslocalesemitidos WHERE FolioDocumento='" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);

                        //Nodo principal de los impuestos locales
                        AgregaAtributo("S", "N", ref CCXml, ref ImpuestoLocal, "version", "1.0", "");
                        AgregaAtributo("S", "$", ref CCXml, ref ImpuestoLocal, "TotaldeTraslados", implocal.Rows[0]["TrasladoLocalTotal"].ToString(), "");
                        AgregaAtributo("S", "$", ref CCXml, ref ImpuestoLocal, "TotaldeRetenciones", implocal.Rows[0]["RetencionLocalTotal"].ToString(), "");

                        //Retenciones locales nodo impuestoslocales
                        RetencionesLocales = CCXml.CreateNode(XmlNodeType.Element, "RetencionesLocales", xmlns_implocal);
                        RetencionesLocales.Prefix = prefijo_implocal;
                        TablaImpLoc = clsAccesoDatos.RegistroConsultado(out Error, "SELECT RetencionLocal,RetencionLocalTotal,NomImpLocal  FROM [Tabla]impuestoslocalesemitidos WHERE FolioDocumento='" + TextoSql(FolioDocumento) + "' AND RetencionLocalTotal>0",CodigoEmpresa);
                        for (int i = 0; i < TablaImpLoc.Rows.Count; i++)
                        {
                            RetencionesLocales = CCXml.CreateNode(XmlNodeType.Element, "RetencionesLocales", xmlns_implocal);
                            RetencionesLocales.Prefix = prefijo_implocal;
                            // The rate is formatted with two decimals like an amount, e.g. 2
                            // becomes "2.00".
                            AgregaAtributo("S", "$", ref CCXml, ref RetencionesLocales, "TasadeRetencion", TablaImpLoc.Rows[i]["RetencionLocal"].ToString(), "");
                            AgregaAtributo("S", "$", ref CCXml, ref RetencionesLocales, "Importe", TablaImpLoc.Rows[i]["RetencionLocalTotal"].ToString(), "");
                            AgregaAtributo("S", "C", ref CCXml, ref RetencionesLocales, "ImpLocRetenido", TablaImpLoc.Rows[i]["NomImpLocal"].ToString(), "");

                            ImpuestoLocal.AppendChild(RetencionesLocales);
                        }
                        // Appending a node that is already a child of the same parent moves it to
                        // the end. The repeated appends of ImpuestoLocal below therefore still
                        // leave one ImpuestosLocales element, holding retentions first and then
                        // transfers.
                        NodoPadre.AppendChild(ImpuestoLocal);

                        //Traslados locales nodo impuestoslocales
                        TrasladosLocales = CCXml.CreateNode(XmlNodeType.Element, "TrasladosLocales", xmlns_implocal);
                        TrasladosLocales.Prefix = prefijo_implocal;
                        TablaTasTraslado = clsAccesoDatos.RegistroConsultado(out Error, "SELECT TrasladoLocal,TrasladoLocalTotal,NomImpLocal  FROM [Tabla]impuestoslocalesemitidos WHERE FolioDocumento='" + TextoSql(FolioDocumento) + "' AND TrasladoLocalTotal>0",CodigoEmpresa);
                        for (int i = 0; i < TablaTasTraslado.Rows.Count; i++)
                        {
                            TrasladosLocales = CCXml.CreateNode(XmlNodeType.Element, "TrasladosLocales", xmlns_implocal);
                            TrasladosLocales.Prefix = prefijo_implocal;
                            AgregaAtributo("S", "$", ref CCXml, ref TrasladosLocales, "TasadeTraslado", TablaTasTraslado.Rows[i]["TrasladoLocal"].ToString(), "");
                            AgregaAtributo("S", "$", ref CCXml, ref TrasladosLocales, "Importe", TablaTasTraslado.Rows[i]["TrasladoLocalTotal"].ToString(), "");
                            AgregaAtributo("S", "C", ref CCXml, ref TrasladosLocales, "ImpLocTraslado", TablaTasTraslado.Rows[i]["NomImpLocal"].ToString(), "");

                            ImpuestoLocal.AppendChild(TrasladosLocales);
                        }
                        NodoPadre.AppendChild(ImpuestoLocal);
                        NodoPadre.AppendChild(ImpuestoLocal);    
                    }

                    // The foreign-trade branch replaces NodoPadre with a new Complemento node and
                    // appends that node to Comprobante itself. The later append of NodoPadre after
                    // the complement section only moves that same node to the end, so one
                    // Complemento results.
                    if (Complemento == "ComercioExterior")
                    {
                        DataTable mercancias = null;
                        DataTable descripciones = null;

                        XmlNode Emisor, Receptor, Domicilio, Propietario, Mercancias, Mercancia, DescripcionesEspecificas;

                        const string xmlns_cce11 = "http://www.sat.gob.mx/ComercioExterior11";
                        string prefijo_cce11 = "cce11";

                        try
                        {
                            // Header values come from the first exteriorcomplemento row of the
                            // document. Version is mandatory and the rest are optional.
                            DataTable TablaComercioExterior = clsAccesoDatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]exteriorcomplemento WHERE FolioDocumento='" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);

                            NodoPadre = CCXml.CreateNode(XmlNodeType.Element, "Complemento", xmlns_cfdi);
                            NodoPadre.Prefix = prefijo1;
                            ComplementoGenerico = CCXml.CreateNode(XmlNodeType.Element, "ComercioExterior", xmlns_cce11);
                            ComplementoGenerico.Prefix = prefijo_cce11;

                            AgregaAtributo("S", "N", ref CCXml, ref ComplementoGenerico, "Version", TablaComercioExterior.Rows[0]["Version"].ToString(), "");

                           // MotivoTraslado is written only for transfer-type CFDIs,
                           // TipoDeComprobante "T".
                           if(TablaCFDIEmitidos.Rows[0]["TipoDeComprobante"].ToString() == "T") AgregaAtributo("N", "C", ref CCXml, ref ComplementoGenerico, "MotivoTraslado", TablaComercioExterior.Rows[0]["MotivoTraslado"].ToString(), "");

                            AgregaAtributo("S", "C", ref CCXml, ref ComplementoGenerico, "TipoOperacion", TablaComercioExterior.Rows[0]["TipoOperacion"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref ComplementoGenerico, "ClaveDePedimento", TablaComercioExterior.Rows[0]["ClaveDePedimento"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref ComplementoGenerico, "CertificadoOrigen", TablaComercioExterior.Rows[0]["CertificadoOrigen"].ToString(), "");
                         
                            // NumCertificadoOrigen is considered whenever CertificadoOrigen is
                            // anything but the text "0". Being optional, it is still dropped when
                            // its own value is blank.
                            if (TablaComercioExterior.Rows[0]["CertificadoOrigen"].ToString() != "0")
                            {
                                AgregaAtributo("N", "C", ref CCXml, ref ComplementoGenerico, "NumCertificadoOrigen", TablaComercioExterior.Rows[0]["NumCertificadoOrigen"].ToString(), "");
                            }


                            AgregaAtributo("N", "C", ref CCXml, ref ComplementoGenerico, "NumeroExportadorConfiable", TablaComercioExterior.Rows[0]["NumeroExportadorConfiable"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref ComplementoGenerico, "Incoterm", TablaComercioExterior.Rows[0]["Incoterm"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref ComplementoGenerico, "Subdivision", TablaComercioExterior.Rows[0]["SubDivision"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref ComplementoGenerico, "Observaciones", TablaComercioExterior.Rows[0]["Observaciones"].ToString(), "");
                            // The USD exchange rate uses four decimals and is written even when
                            // zero, because Agregar has no rule for "$4". TotalUSD is dropped when
                            // zero.
                            AgregaAtributo("N", "$4", ref CCXml, ref ComplementoGenerico, "TipoCambioUSD", TablaComercioExterior.Rows[0]["TipoCambioUSD"].ToString(), "");
                            AgregaAtributo("N", "$", ref CCXml, ref ComplementoGenerico, "TotalUSD", TablaComercioExterior.Rows[0]["TotalUSD"].ToString(), "");

                            NodoPadre.AppendChild(ComplementoGenerico);

                            Emisor = CCXml.CreateNode(XmlNodeType.Element, "Emisor", xmlns_cce11);
                            Emisor.Prefix = prefijo_cce11;

                            AgregaAtributo("N", "C", ref CCXml, ref Emisor, "Curp", TablaEmpresa.Rows[0]["Curp"].ToString(), "");
                            DataTable TablaCatalogos = new DataTable();
                            string Error2 = "";
                            // The emitter's postal code is looked up in the shared CatalogosSAT
                            // table, read without CodigoEmpresa. Each catalog key that is not the
                            // text "Error" overwrites the matching column of the in-memory company
                            // row, and the Domicilio below reads those values.
                            TablaCatalogos = clsAccesoDatosGeneral.RegistroConsultado(out Error2, "SELECT * FROM CatalogosSAT WHERE NombreCatalogo='c_CodigoPostal' AND Codigo='" + TextoSql(TablaEmpresa.Rows[0]["CodigoPostal"].ToString()) + "'");
                            if (TablaCatalogos.Rows.Count > 0)
                            {
                                if (TablaCatalogos.Rows[0]["ClaveLocalidad"].ToString() != "Error") TablaEmpresa.Rows[0]["Localidad"] = TablaCatalogos.Rows[0]["ClaveLocalidad"].ToString();
                                if (TablaCatalogos.Rows[0]["ClaveMunicipio"].ToString() != "Error") TablaEmpresa.Rows[0]["Municipio"] = TablaCatalogos.Rows[0]["ClaveMunicipio"].ToString();
                                if (TablaCatalogos.Rows[0]["ClaveEstado"].ToString() != "Error") TablaEmpresa.Rows[0]["EntidadFederativa"] = TablaCatalogos.Rows[0]["ClaveEstado"].ToString();
                                if (TablaCatalogos.Rows[0]["ClavePais"].ToString() != "Error") TablaEmpresa.Rows[0]["Pais"] = TablaCatalogos.Rows[0]["ClavePais"].ToString();
                            }

                            Domicilio = CCXml.CreateNode(XmlNodeType.Element, "Domicilio", xmlns_cce11);
                            Domicilio.Prefix = prefijo_cce11;
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Calle", TablaEmpresa.Rows[0]["Calle"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "NumeroExterior", TablaEmpresa.Rows[0]["NoExterior"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "NumeroInterior", TablaEmpresa.Rows[0]["NoInterior"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Colonia", TablaEmpresa.Rows[0]["Colonia"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Localidad", TablaEmpresa.Rows[0]["Localidad"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Referencia", TablaEmpresa.Rows[0]["Referencia"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Municipio", TablaEmpresa.Rows[0]["Municipio"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Estado", TablaEmpresa.Rows[0]["EntidadFederativa"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Pais", TablaEmpresa.Rows[0]["Pais"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "CodigoPostal", TablaEmpresa.Rows[0]["CodigoPostal"].ToString(), "");


                            Emisor.AppendChild(Domicilio);
                            ComplementoGenerico.AppendChild(Emisor);


                            // Propietario is written only when both its tax ID and its residence
                            // are filled.
                            if (TablaComercioExterior.Rows[0]["NumRegIdTribPropietario"].ToString() != "" && TablaComercioExterior.Rows[0]["ResidenciaFiscalPropietario"].ToString() != "")
                            {
                                Propietario = CCXml.CreateNode(XmlNodeType.Element, "Propietario", xmlns_cce11);
                                Propietario.Prefix = prefijo_cce11;
                                AgregaAtributo("S", "C", ref CCXml, ref Propietario, "NumRegIdTrib", TablaComercioExterior.Rows[0]["NumRegIdTribPropietario"].ToString(), "");
                                AgregaAtributo("S", "C", ref CCXml, ref Propietario, "ResidenciaFiscal", TablaComercioExterior.Rows[0]["ResidenciaFiscalPropietario"].ToString(), "");

                                ComplementoGenerico.AppendChild(Propietario);
                            }

                            // The receiver's address comes from the billing client's address row
                            // joined earlier. All its attributes are optional, so missing address
                            // fields are dropped.
                            Receptor = CCXml.CreateNode(XmlNodeType.Element, "Receptor", xmlns_cce11);
                            Receptor.Prefix = prefijo_cce11;

                            Domicilio = CCXml.CreateNode(XmlNodeType.Element, "Domicilio", xmlns_cce11);
                            Domicilio.Prefix = prefijo_cce11;
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Calle", TablaReceptor.Rows[0]["Calle"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "NumeroExterior", TablaReceptor.Rows[0]["NoExterior"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "NumeroInterior", TablaReceptor.Rows[0]["NoInterior"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Colonia", TablaReceptor.Rows[0]["Colonia"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Localidad", TablaReceptor.Rows[0]["Localidad"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Referencia", TablaReceptor.Rows[0]["Referencia"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Municipio", TablaReceptor.Rows[0]["Municipio"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Estado", TablaReceptor.Rows[0]["EntidadFederativa"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Pais", TablaReceptor.Rows[0]["Pais"].ToString(), "");
                            AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "CodigoPostal", TablaReceptor.Rows[0]["CodigoPostal"].ToString(), "");
                            Receptor.AppendChild(Domicilio);

                            ComplementoGenerico.AppendChild(Receptor);

                            DataTable TablaDestinatario = new DataTable();

                            // A Destinatario node is added only when the document names a
                            // non-empty CodigoDestinatario. Its address comes from the destination
                            // branch, SucursalDestinatario.
                            TablaDestinatario = clsAccesoDatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]Documento" + NombreDocumento + " F INNER JOIN [Tabla]clientes C ON F.CodigoDestinatario = C.Codigo LEFT JOIN [Tabla]clientesdireccion D ON D.CodigoCliente=C.Codigo AND F.SucursalDestinatario=D.Sucursal  WHERE F.CodigoDestinatario<>'' AND F.Folio='" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);
                            if (TablaDestinatario.Rows.Count > 0)
                            {
                                Receptor = CCXml.CreateNode(XmlNodeType.Element, "Destinatario", xmlns_cce11);
                                Receptor.Prefix = prefijo_cce11;
                                AgregaAtributo("N", "C", ref CCXml, ref Receptor, "NumRegIdTrib", TablaDestinatario.Rows[0]["NumRegIdTrib"].ToString(), "");
                                AgregaAtributo("N", "C", ref CCXml, ref Receptor, "Nombre", TablaDestinatario.Rows[0]["RazonSocial"].ToString(), "");

                                Domicilio = CCXml.CreateNode(XmlNodeType.Element, "Domicilio", xmlns_cce11);
                                Domicilio.Prefix = prefijo_cce11;
                                AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Calle", TablaDestinatario.Rows[0]["Calle"].ToString(), "");
                                AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "NumeroExterior", TablaDestinatario.Rows[0]["NoExterior"].ToString(), "");
                                AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "NumeroInterior", TablaDestinatario.Rows[0]["NoInterior"].ToString(), "");
                                AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Colonia", TablaDestinatario.Rows[0]["Colonia"].ToString(), "");
                                AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Localidad", TablaDestinatario.Rows[0]["Localidad"].ToString(), "");
                                AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Referencia", TablaDestinatario.Rows[0]["Referencia"].ToString(), "");
                                AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Municipio", TablaDestinatario.Rows[0]["Municipio"].ToString(), "");
                                AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Estado", TablaDestinatario.Rows[0]["EntidadFederativa"].ToString(), "");
                                AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "Pais", TablaDestinatario.Rows[0]["Pais"].ToString(), "");
                                AgregaAtributo("N", "C", ref CCXml, ref Domicilio, "CodigoPostal", TablaDestinatario.Rows[0]["CodigoPostal"].ToString(), "");
                                Receptor.AppendChild(Domicilio);

                                ComplementoGenerico.AppendChild(Receptor);
                            }

                            //Mercancias

                            Mercancias = CCXml.CreateNode(XmlNodeType.Element, "Mercancias", xmlns_cce11);
                            Mercancias.Prefix = prefijo_cce11;

                            // Each goods row becomes a Mercancia. CantidadAduana uses three
                            // decimals, and ValorDolares is mandatory with two.
                            mercancias = clsAccesoDatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]exteriormercancias WHERE FolioDocumento='" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);

                            for (int i = 0; i < mercancias.Rows.Count; i++)
                            {
                                Mercancia = CCXml.CreateNode(XmlNodeType.Element, "Mercancia", xmlns_cce11);
                                Mercancia.Prefix = prefijo_cce11;
                                AgregaAtributo("S", "C", ref CCXml, ref Mercancia, "NoIdentificacion", mercancias.Rows[i]["NoIdentificacion"].ToString(), "");
                                AgregaAtributo("N", "C", ref CCXml, ref Mercancia, "FraccionArancelaria", mercancias.Rows[i]["FraccionArancelaria"].ToString(), "");
                                AgregaAtributo("N", "$3", ref CCXml, ref Mercancia, "CantidadAduana", mercancias.Rows[i]["CantidadAduana"].ToString(), "");
                                AgregaAtributo("N", "C", ref CCXml, ref Mercancia, "UnidadAduana", mercancias.Rows[i]["UnidadAduana"].ToString(), "");
                                AgregaAtributo("N", "$", ref CCXml, ref Mercancia, "ValorUnitarioAduana", mercancias.Rows[i]["ValorUnitarioAduana"].ToString(), "");
                                AgregaAtributo("S", "$", ref CCXml, ref Mercancia, "ValorDolares", mercancias.Rows[i]["ValorDolares"].ToString(), "");

                                Mercancias.AppendChild(Mercancia);

                                // Specific descriptions are matched to the goods row by
                                // NoIdentificacion, so goods rows sharing an identifier receive
                                // the same descriptions.
                                descripciones = clsAccesoDatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]exteriordescripciones WHERE FolioDocumento='" + TextoSql(FolioDocumento) + "' AND NoIdentificacion='" + TextoSql(mercancias.Rows[i]["NoIdentificacion"].ToString()) + "'",CodigoEmpresa);

                                for (int x = 0; x < descripciones.Rows.Count; x++)
                                {
                                    DescripcionesEspecificas = CCXml.CreateNode(XmlNodeType.Element, "DescripcionesEspecificas", xmlns_cce11);
                                    DescripcionesEspecificas.Prefix = prefijo_cce11;

                                    AgregaAtributo("S", "C", ref CCXml, ref DescripcionesEspecificas, "Marca", descripciones.Rows[x]["Marca"].ToString(), "");
                                    AgregaAtributo("N", "C", ref CCXml, ref DescripcionesEspecificas, "Modelo", descripciones.Rows[x]["Modelo"].ToString(), "");
                                    AgregaAtributo("N", "C", ref CCXml, ref DescripcionesEspecificas, "SubModelo", descripciones.Rows[x]["SubModelo"].ToString(), "");
                                    AgregaAtributo("N", "C", ref CCXml, ref DescripcionesEspecificas, "NumeroSerie", descripciones.Rows[x]["NumeroSerie"].ToString(), "");


                                    Mercancia.AppendChild(DescripcionesEspecificas);
                                }
                            }

                            //nodo padre Mercancias
                            ComplementoGenerico.AppendChild(Mercancias);
                            ComprobanteCfdi.AppendChild(NodoPadre);

                        }
                        catch (Exception)
                        {
                            // Rethrows to the outer catch, which turns the exception into the
                            // Error message.
                            throw;
                        }

                    }
                }
                catch (Exception ex)
                {
                    Error = "Error al generar el complemento: " + ex.Message;
                    return;
                }
            }


            ComprobanteCfdi.AppendChild(NodoPadre);



            // The root is attached only now, after the XML declaration inserted earlier.
            CCXml.AppendChild(ComprobanteCfdi);

            // These bytes are replaced after sealing. The unsealed text in xmlstr is what the SW
            // library seals.
            byte[] XmlOriginal = System.Text.Encoding.UTF8.GetBytes(CCXml.OuterXml);

            var xmlstr = CCXml.OuterXml;

            // The SW library builds a PFX from the DER certificate, the encrypted key and the
            // decrypted password, then seals the CFDI 3.3 text with it. The returned sealed string
            // is what gets stamped.
            var ArchivoPfx = SW.Tools.Sign.CrearPFX(ArchivoCer, ArchivoKey, Contrasena);
            var strXmlCFDv33 = SW.Tools.Sign.SellarCFDIv33(ArchivoPfx, Contrasena, xmlstr);


            XmlOriginal = System.Text.Encoding.UTF8.GetBytes(strXmlCFDv33);

            // ********************************
            //*** timbre con smartweb servicios ****
            Timbrado(out  Error, out XmlTimbrado, XmlOriginal, TablaEmpresa.Rows[0]["Rfc"].ToString(), TipoTimbrado);


            // On a stamping error nothing is written to the database. If Error is empty but no
            // stream came back, the save below fails and its catch reports it.
            if (Error != "") return;

            try
            {
                // Writes the seal and stamp fields, the stamped XML and the new document state.
                // Any exception becomes the save-failure message.
                ActualizarDocumento(FolioDocumento, XmlTimbrado, TipoTimbrado, NombreDocumento, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                Error = "No se pudo guardar el documento timbrado: " + ex.Message;
            }
        



        }
        /// <summary>
        /// Signs strOriginal with the company's private key. It loads the password-protected PKCS#8
        /// key, moves it into the RSA object through its XML form, and produces a base64 SHA-256
        /// RSA signature of the UTF-8 text. On any failure SelloDigital stays empty.
        /// </summary>
        public void SelloDig(out string SelloDigital, string strOriginal, string Contrasena, byte[] ArchivoKey)
        {
            clsAccesoDatos clsAccesoDatos = new clsAccesoDatos();
            string Error = "";
            bool success;
            Chilkat.PrivateKey privKey = new Chilkat.PrivateKey();
            Chilkat.Rsa rsa = new Chilkat.Rsa();
            SelloDigital = "";

            Error = "No se pudo abrir archivo KEY o contraseña invalida.";
            success = privKey.LoadPkcs8Encrypted(ArchivoKey, Contrasena);
            if (!success) return;

            string str = privKey.GetXml();

            Error = "La contraseña del certificado puede ser incorrecta, verifiquela.";
            success = rsa.ImportPrivateKey(str);
            if (!success) return;

            // Big-endian output, UTF-8 input bytes and base64 text are set before SignStringENC
            // runs, which uses these settings.
            rsa.LittleEndian = false;
            rsa.Charset = "utf-8";
            rsa.EncodingMode = "base64";
            SelloDigital = rsa.SignStringENC(strOriginal, "SHA256");
        }
        /// <summary>
        /// Loads the certificate and key through Chilkat and derives two outputs: noCertificado,
        /// the 20-digit certificate number, and Certificado, the base64-encoded certificate with
        /// its last two characters removed. Error is preset before each step, so an early return
        /// carries the message of the step that failed.
        /// </summary>
        public void Sello(out string Error, out string noCertificado, out string Certificado, string Contrasena, byte[] ArchivoCer, byte[] ArchivoKey)
        {
            clsAccesoDatos clsAccesoDatos = new clsAccesoDatos();

            noCertificado = "";
            Certificado = "";

            bool success;

            Chilkat.PrivateKey privKey = new Chilkat.PrivateKey();
            Chilkat.Cert cert = new Chilkat.Cert();
            Chilkat.Rsa rsa = new Chilkat.Rsa();
            // The RSA component must be unlocked before use; a failed unlock ends the method with
            // this message.
            Error = "No se pudo desbloquear componente Chilkat RSA";
            success = rsa.UnlockComponent("CHILKAT_UNLOCK_CODE");
            if (!success) return;
            Error = "No se pudo abrir el archivo certificado.";
            success = cert.LoadFromBinary(ArchivoCer);
            if (!success) return;

            Error = "No se pudo abrir archivo KEY o contraseña invalida.";
            success = privKey.LoadPkcs8Encrypted(ArchivoKey, Contrasena);
            if (!success) return;

            string str = privKey.GetXml();

            Error = "La contraseña del certificado puede ser incorrecta, verifiquela.";
            success = rsa.ImportPrivateKey(str);
            if (!success) return;

            rsa.LittleEndian = false;
            rsa.Charset = "utf-8";
            rsa.EncodingMode = "base64";

            try
            {
                string Serie = cert.SerialNumber;

                // Chilkat gives the serial as hexadecimal text, and taking each character at an
                // odd index keeps the second digit of every byte. For a serial starting
                // "3330303031", the picks at indices 1, 3, 5, 7 and 9 give "30001". The serial
                // needs at least 40 characters; a shorter one throws into the catch.
                noCertificado = Serie.Substring(1, 1) +
                                Serie.Substring(3, 1) +
                                Serie.Substring(5, 1) +
                                Serie.Substring(7, 1) +
                                Serie.Substring(9, 1) +
                                Serie.Substring(11, 1) +
                                Serie.Substring(13, 1) +
                                Serie.Substring(15, 1) +
                                Serie.Substring(17, 1) +
                                Serie.Substring(19, 1) +
                                Serie.Substring(21, 1) +
                                Serie.Substring(23, 1) +
                                Serie.Substring(25, 1) +
                                Serie.Substring(27, 1) +
                                Serie.Substring(29, 1) +
                                Serie.Substring(31, 1) +
                                Serie.Substring(33, 1) +
                                Serie.Substring(35, 1) +
                                Serie.Substring(37, 1) +
                                Serie.Substring(39, 1);

                // GetEncoded returns the DER certificate as base64 text. Its final two characters
                // are then cut off before it becomes the Certificado attribute.
                Certificado = cert.GetEncoded();

                int Tamano = Certificado.Length;

                Certificado = Certificado.Substring(0, Tamano - 2);
            }
            catch (Exception)
            {
                Error = "Hay un problema con los sellos digitales";
            }
            Error = "";
        }
        /// <summary>
        /// Checks all three items and joins every message, so a row missing both certificate and
        /// key reports both. Only when nothing is missing are the raw .cer and .key bytes read and
        /// the stored password decrypted with DesEncriptar. Otherwise the outputs stay null and
        /// empty.
        /// </summary>
        private static void CrearCertificados(out string Error, DataTable dtEmpresa, out byte[] ArchivoCer, out byte[] ArchivoKey, out string Contrasena)
        {
            clsAccesoDatos clsAccesoDatos = new clsAccesoDatos();
            Error = "";
            ArchivoCer = null;
            ArchivoKey = null;
            Contrasena = "";

            if (dtEmpresa.Rows[0]["CertificadoDigital"] == System.DBNull.Value) Error = "No se cargó el certificado digital (.cer) correctamente. ";
            if (dtEmpresa.Rows[0]["ClavePrivada"] == System.DBNull.Value) Error = Error + "No se cargó la clave privada (.key) correctamente. ";
            if (dtEmpresa.Rows[0]["ContrasenaCertificado"].ToString() == "") Error = Error + "No se cargó la contraseña de certificado correctamente";
            if (Error == "")
            {
                ArchivoCer = (byte[])dtEmpresa.Rows[0]["CertificadoDigital"];
                ArchivoKey = (byte[])dtEmpresa.Rows[0]["ClavePrivada"];
                Contrasena = dtEmpresa.Rows[0]["ContrasenaCertificado"].ToString();
                Contrasena = clsAccesoDatos.DesEncriptar(Contrasena);
            }
        }
        /// <summary>
        /// Builds the original string of the CFDI. It writes a leading "||", then each kept value
        /// followed by one pipe, then a closing "|". With Version "3.3", Serie "A" and folio "123"
        /// it starts "||3.3|A|123|" and ends in "||". Values go through AgregaDatoCO, so formatting
        /// and dropping match the XML. The order of entries follows the sequence of calls, and the
        /// tax and complement queries are rerun here.
        /// </summary>
        private string CadenaOriginal(DataTable dtCFDI, DataTable dtDocumento, DataTable dtEmisor, DataTable dtReceptor, DataTable dtConceptos, DataTable dtCFDIRelacionados
            , string Complemento, string NoCertificado, string FolioDocumento, string NombreDocumento,string CodigoEmpresa)
        {
            string Error = "";
            clsAccesoDatosGeneral ADGeneral = new clsAccesoDatosGeneral();
            clsAccesoDatos ADatos = new clsAccesoDatos();

            DataTable TablaImpuestos = new DataTable();
            DataTable TablaImpuestoLocal = new DataTable();
            DataTable TablaImpuestoLocalGeneral = new DataTable();

            DateTime FechaFactura = Convert.ToDateTime(dtDocumento.Rows[0]["FechaDocumento"]);
            DateTime HoraActual = Convert.ToDateTime(ADatos.FechaActual());
            string Folio = "";
            try
            {
                // Same series stripping as in TimbrarDocumento: a blank Serie makes Replace throw,
                // and the folio is kept whole.
                Folio = dtCFDI.Rows[0]["Folio"].ToString().Replace(dtCFDI.Rows[0]["Serie"].ToString(), "");
            }
            catch
            {
                Folio = dtCFDI.Rows[0]["Folio"].ToString();
            }

            string CO;
        

            CO = "||";

            AgregaDatoCO(ref CO, "S", "N", "Version", dtCFDI.Rows[0]["Version"].ToString(), "0");
            AgregaDatoCO(ref CO, "N", "C", "Serie", dtCFDI.Rows[0]["Serie"].ToString(), "");
            AgregaDatoCO(ref CO, "N", "C", "Folio", Folio, "");
            AgregaDatoCO(ref CO, "S", "D", "Fecha", FechaFactura.ToString("yyyy-MM-ddTHH:mm:ss"), "");
            if (Complemento != "pagos") AgregaDatoCO(ref CO, "N", "C", "FormaDePago", dtCFDI.Rows[0]["FormaDePago"].ToString(), "");
            AgregaDatoCO(ref CO, "S", "C", "NoCertificado", NoCertificado, "");
            if (Complemento != "pagos") AgregaDatoCO(ref CO, "N", "C", "CondicionesDePago", dtCFDI.Rows[0]["CondicionesDePago"].ToString(), "");
            if(Complemento == "pagos" && dtDocumento.Rows[0]["CodigoMoneda"].ToString() == "XXX")
            {
                AgregaDatoCO(ref CO, "S", "$0", "SubTotal", dtDocumento.Rows[0]["SubImporte"].ToString(), "0");
            }else AgregaDatoCO(ref CO, "S", "$", "SubTotal", dtDocumento.Rows[0]["SubImporte"].ToString(), "0");
            
            if (Complemento != "pagos") AgregaDatoCO(ref CO, "N", "$", "Descuento", dtDocumento.Rows[0]["Descuentoindividual"].ToString(), "0");
            AgregaDatoCO(ref CO, "S", "C", "Moneda", dtDocumento.Rows[0]["CodigoMoneda"].ToString(), "");

            if (Complemento != "pagos")
            {
                if (dtDocumento.Rows[0]["CodigoMoneda"].ToString() == "MXN") AgregaDatoCO(ref CO, "N", "N", "TipoCambio", "1", "0");
                else AgregaDatoCO(ref CO, "N", "$4", "TipoCambio", dtDocumento.Rows[0]["TipoCambio"].ToString(), "0");
            }
            AgregaDatoCO(ref CO, "S", "$", "Total", dtDocumento.Rows[0]["Total"].ToString(), "0");
            AgregaDatoCO(ref CO, "S", "C", "TipoDeComprobante", dtCFDI.Rows[0]["TipoDeComprobante"].ToString(), "");
            if (Complemento != "pagos") AgregaDatoCO(ref CO, "N", "C", "MetodoDePago", dtCFDI.Rows[0]["MetodoDePago"].ToString(), "");
            AgregaDatoCO(ref CO, "S", "C", "LugarExpedicion", dtCFDI.Rows[0]["LugarExpedicion"].ToString(), "");
            AgregaDatoCO(ref CO, "N", "C", "Confirmacion", dtCFDI.Rows[0]["Confirmacion"].ToString(), "");

            // Relations come one per related row here: TipoRelacion from the first row, then each
            // row's UUIDRelacionado as a single value.
            if (dtCFDIRelacionados.Rows.Count > 0)
            {
                AgregaDatoCO(ref CO, "S", "C", "TipoRelacion", dtCFDIRelacionados.Rows[0]["TipoDeRelacion"].ToString(), "");
                for (int i = 0; i < dtCFDIRelacionados.Rows.Count; i++)
                {
                    AgregaDatoCO(ref CO, "N", "C", "UUID", dtCFDIRelacionados.Rows[i]["UUIDRelacionado"].ToString(), "");
                }
            }

            AgregaDatoCO(ref CO, "S", "C", "Rfc", dtEmisor.Rows[0]["Rfc"].ToString(), "");
            AgregaDatoCO(ref CO, "N", "C", "Nombre", dtEmisor.Rows[0]["RazonSocial"].ToString(), "");
            AgregaDatoCO(ref CO, "S", "C", "RegimenFiscal", dtEmisor.Rows[0]["RegimenFiscal"].ToString(), "");

            AgregaDatoCO(ref CO, "S", "C", "Rfc", dtReceptor.Rows[0]["Rfc"].ToString(), "");
            AgregaDatoCO(ref CO, "N", "C", "Nombre", dtReceptor.Rows[0]["RazonSocial"].ToString(), "");
            // Same fixed-RFC test as the XML: ResidenciaFiscal is added only for that value in all
            // upper or all lower case.
            if (dtReceptor.Rows[0]["Rfc"].ToString() == "XEXX010101000" || dtReceptor.Rows[0]["Rfc"].ToString() == "xexx010101000") AgregaDatoCO(ref CO, "N", "C", "ResidenciaFiscal", dtReceptor.Rows[0]["Pais"].ToString(), "");
            if (Complemento == "ComercioExterior")
            {
                AgregaDatoCO(ref CO, "N", "C", "NumRegIdTrib", dtCFDI.Rows[0]["NumRegIdTrib"].ToString(), "");
            }
           
            AgregaDatoCO(ref CO, "S", "C", "UsoCFDI", dtCFDI.Rows[0]["UsoCfdi"].ToString(), "");
            // Concepts follow the row order of the XML loop. Each one is followed by its
            // transferred taxes, then its withheld taxes, then any education data.
            for (int i = 0; i < dtConceptos.Rows.Count; i++)
            {
                AgregaDatoCO(ref CO, "S", "C", "ClaveProdserv", dtConceptos.Rows[i]["ClaveProdServ"].ToString(), "");
                if (Complemento != "pagos") AgregaDatoCO(ref CO, "N", "C", "NoIdentificacion", dtConceptos.Rows[i]["CodigoBarras"].ToString(), "");
                AgregaDatoCO(ref CO, "S", "N", "Cantidad", dtConceptos.Rows[i]["Cantidad"].ToString(), "0");
                AgregaDatoCO(ref CO, "S", "C", "ClaveUnidad", dtConceptos.Rows[i]["ClaveUnidad"].ToString(), "");
                if (Complemento != "pagos") AgregaDatoCO(ref CO, "N", "C", "Unidad", dtConceptos.Rows[i]["UnidadMedida"].ToString(), "");
                if (dtConceptos.Rows[i]["DescripcionComplementaria"].ToString() != "") AgregaDatoCO(ref CO, "S", "C", "Descripcion", dtConceptos.Rows[i]["Descripcion"].ToString().Trim() + " " + dtConceptos.Rows[i]["DescripcionComplementaria"].ToString().Trim(), "");
                else AgregaDatoCO(ref CO, "S", "C", "Descripcion", dtConceptos.Rows[i]["Descripcion"].ToString().Trim(), "");

                AgregaDatoCO(ref CO, "S", "$4", "ValorUnitario", dtConceptos.Rows[i]["ValorUnitario"].ToString(), "0");
                AgregaDatoCO(ref CO, "S", "$", "Importe", dtConceptos.Rows[i]["SubImporte"].ToString(), "0");
                if (Complemento != "pagos") AgregaDatoCO(ref CO, "N", "$", "Descuento", dtConceptos.Rows[i]["Descuentos"].ToString(), "0");

                if (Complemento != "pagos")
                {
                    // Per-line taxes are keyed by folio, NumeroArticulo and CodigoArticulo. Exempt
                    // entries add only Base, Impuesto and TipoFactor.
                    TablaImpuestos = ADatos.RegistroConsultado(out Error, "SELECT id.Base, id.Importe, i.CodigoSAT AS Impuesto, i.TipoAplicacion AS TipoFactor, i.Monto AS TasaOCuota FROM [Tabla]Impuestos" + NombreDocumento + " id INNER JOIN [Tabla]impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento='" + TextoSql(FolioDocumento) + "' AND NumeroArticulo='" + TextoSql(dtConceptos.Rows[i]["NumeroArticulo"].ToString()) + "' AND CodigoArticulo='" + TextoSql(dtConceptos.Rows[i]["CodigoArticulo"].ToString()) + "' AND i.TipoImpuesto='Trasladado'",CodigoEmpresa);
                    for (int y = 0; y < TablaImpuestos.Rows.Count; y++)
                    {

                        AgregaDatoCO(ref CO, "S", "$", "Base", TablaImpuestos.Rows[y]["Base"].ToString(), "0");
                        AgregaDatoCO(ref CO, "S", "C", "Impuesto", TablaImpuestos.Rows[y]["Impuesto"].ToString(), "");
                        AgregaDatoCO(ref CO, "S", "C", "TipoFactor", TablaImpuestos.Rows[y]["TipoFactor"].ToString(), "");
                        if (TablaImpuestos.Rows[y]["TipoFactor"].ToString() != "Exento")
                        {
                            AgregaDatoCO(ref CO, "S", "$6", "TasaOCuota", TasaOCuota(TablaImpuestos.Rows[y]["TasaOCuota"].ToString(), TablaImpuestos.Rows[y]["TipoFactor"].ToString()), "0");
                            AgregaDatoCO(ref CO, "S", "$", "Importe", TablaImpuestos.Rows[y]["Importe"].ToString(), "0");
                        }
                    }

                    //retenciones
                    TablaImpuestos = ADatos.RegistroConsultado(out Error, "SELECT id.Base, id.Importe, i.CodigoSAT AS Impuesto, i.TipoAplicacion AS TipoFactor, i.Monto AS TasaOCuota FROM [Tabla]Impuestos" + NombreDocumento + " id INNER JOIN [Tabla]impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento='" + TextoSql(FolioDocumento) + "' AND NumeroArticulo='" + TextoSql(dtConceptos.Rows[i]["NumeroArticulo"].ToString()) + "' AND CodigoArticulo='" + TextoSql(dtConceptos.Rows[i]["CodigoArticulo"].ToString()) + "'  AND i.TipoImpuesto='Retenido'",CodigoEmpresa);
                    for (int y = 0; y < TablaImpuestos.Rows.Count; y++)
                    {

                        AgregaDatoCO(ref CO, "S", "$", "Base", TablaImpuestos.Rows[y]["Base"].ToString(), "0");
                        AgregaDatoCO(ref CO, "S", "C", "Impuesto", TablaImpuestos.Rows[y]["Impuesto"].ToString(), "");
                        AgregaDatoCO(ref CO, "S", "C", "TipoFactor", TablaImpuestos.Rows[y]["TipoFactor"].ToString(), "");
                        if (TablaImpuestos.Rows[y]["TipoFactor"].ToString() != "Exento")
                        {
                            AgregaDatoCO(ref CO, "S", "$6", "TasaOCuota", TasaOCuota(TablaImpuestos.Rows[y]["TasaOCuota"].ToString(), TablaImpuestos.Rows[y]["TipoFactor"].ToString()), "0");
                            AgregaDatoCO(ref CO, "S", "$", "Importe", TablaImpuestos.Rows[y]["Importe"].ToString(), "0");
                        }
                    }

                    // Education values are added only when a ComplementoEducacion row with a
                    // non-empty IdDesglose exists for the line's Id. Version is fixed at "1.0".
                    if (Complemento == "Educacion")
                    {
                        DataTable TablaEducacion = ADatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]ComplementoEducacion WHERE IdDesglose=" + dtConceptos.Rows[i]["Id"].ToString(),CodigoEmpresa);
                        DataRow TablaComplementoEducacion = TablaEducacion.Rows.Count > 0 ? TablaEducacion.Rows[0] : null;
                        if (TablaComplementoEducacion != null && TablaComplementoEducacion["IdDesglose"].ToString() != "")
                        {
                            AgregaDatoCO(ref CO, "S", "N", "Version", "1.0", "0");
                            AgregaDatoCO(ref CO, "S", "C", "NombreAlumno", TablaComplementoEducacion["NombreAlumno"].ToString(), "0");
                            AgregaDatoCO(ref CO, "S", "C", "CURP", TablaComplementoEducacion["CURP"].ToString(), "0");
                            AgregaDatoCO(ref CO, "S", "C", "NivelEducativo", TablaComplementoEducacion["NivelEducativo"].ToString(), "0");
                            AgregaDatoCO(ref CO, "S", "C", "AutRVOE", TablaComplementoEducacion["AutRVOE"].ToString(), "0");
                            AgregaDatoCO(ref CO, "N", "C", "RfcPago", TablaComplementoEducacion["RfcPago"].ToString(), "0");
                        }
                    }
                }



            }



            //Obtenemos los Impuestos
            if (Complemento != "pagos")
            {
                // Document-level withholdings come first, one Impuesto and summed Importe per SAT
                // code, followed by TotalImpuestosRetenidos from the stored column. Transfers
                // grouped by code, factor and rate follow, then TotalImpuestosTrasladados.
                TablaImpuestoLocalGeneral = ADatos.RegistroConsultado(out Error, "SELECT SUM(ROUND(id.Importe,2)) AS Importe, i.CodigoSAT AS Impuesto FROM [Tabla]Impuestos" + NombreDocumento + " id INNER JOIN [Tabla]impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento='" + TextoSql(FolioDocumento) + "' AND i.TipoImpuesto='Retenido' GROUP BY i.CodigoSAT",CodigoEmpresa);
                for (int i = 0; i < TablaImpuestoLocalGeneral.Rows.Count; i++)
                {
                    AgregaDatoCO(ref CO, "S", "C", "Impuesto", TablaImpuestoLocalGeneral.Rows[i]["Impuesto"].ToString(), "0");
                    AgregaDatoCO(ref CO, "S", "$", "Importe", TablaImpuestoLocalGeneral.Rows[i]["Importe"].ToString(), "");
                }
                if (TablaImpuestoLocalGeneral.Rows.Count > 0) AgregaDatoCO(ref CO, "S", "$", "TotalImpuestosRetenidos", dtDocumento.Rows[0]["ImpuestosRetenidos"].ToString(), "");

                TablaImpuestos = ADatos.RegistroConsultado(out Error, "SELECT SUM(ROUND(id.Importe,2)) AS Importe, i.CodigoSAT AS Impuesto, i.TipoAplicacion AS TipoFactor, i.Monto AS TasaOCuota FROM [Tabla]Impuestos" + NombreDocumento + " id INNER JOIN [Tabla]impuestos i ON id.CodigoImpuesto=i.Codigo WHERE id.FolioDocumento='" + TextoSql(FolioDocumento) + "' AND i.TipoImpuesto='Trasladado' AND i.TipoAplicacion<>'Exento' GROUP BY i.CodigoSAT,i.TipoAplicacion,i.Monto",CodigoEmpresa);
                for (int i = 0; i < TablaImpuestos.Rows.Count; i++)
                {

                    AgregaDatoCO(ref CO, "S", "C", "Impuesto", TablaImpuestos.Rows[i]["Impuesto"].ToString(), "0");
                    AgregaDatoCO(ref CO, "S", "C", "Tipofactor", TablaImpuestos.Rows[i]["TipoFactor"].ToString(), "");
                    AgregaDatoCO(ref CO, "S", "$6", "Tasaocuota", TasaOCuota(TablaImpuestos.Rows[i]["TasaOCuota"].ToString(), TablaImpuestos.Rows[i]["TipoFactor"].ToString()), "");
                    AgregaDatoCO(ref CO, "S", "$", "Importe", TablaImpuestos.Rows[i]["Importe"].ToString(), "");
                }
                if (TablaImpuestos.Rows.Count > 0)
                {
                    AgregaDatoCO(ref CO, "S", "$", "TotalImpuestosTrasladados", dtDocumento.Rows[0]["ImpuestosTrasladados"].ToString(), "");
                }
            }

            //Complemento generico
            if (Complemento != "")
            {
                if (Complemento == "pagos")
                {
                    DataTable TablaEmisionPagosSAT = new DataTable();

                    // Payment values use the first cobroscfdi/cobros row, with Monto as the summed
                    // ImpPagado, in the same order as the attributes of the XML Pago node.
                    TablaEmisionPagosSAT = ADatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]cobroscfdi I INNER JOIN [Tabla]cobros C ON C.Folio = i.FolioCobro WHERE FolioCobrocfdi = '" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);
                    string AbonoTotal = ADatos.DatoTablas("SELECT SUM(ImpPagado) AS AbonoTotal FROM [Tabla]cobroscfdi WHERE FolioCobrocfdi = '" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);

                    AgregaDatoCO(ref CO, "S", "N", "Version", TablaEmisionPagosSAT.Rows[0]["Version"].ToString(), "0");

                    DateTime FechaPagos = Convert.ToDateTime(TablaEmisionPagosSAT.Rows[0]["Fecha"].ToString());
                    AgregaDatoCO(ref CO, "S", "D", "FechaPago", FechaPagos.ToString("yyyy-MM-ddTHH:mm:ss"), "0");
                    AgregaDatoCO(ref CO, "S", "C", "FormaDePagoP", TablaEmisionPagosSAT.Rows[0]["FormatoPago"].ToString(), "0");
                    AgregaDatoCO(ref CO, "S", "C", "MonedaP", TablaEmisionPagosSAT.Rows[0]["CodigoMoneda"].ToString(), "0");
                    if (TablaEmisionPagosSAT.Rows[0]["CodigoMoneda"].ToString() != "MXN" && TablaEmisionPagosSAT.Rows[0]["CodigoMoneda"].ToString() != "XXX") AgregaDatoCO(ref CO, "N", "$6", "TipoCambioP", TablaEmisionPagosSAT.Rows[0]["TipoCambio"].ToString(), "0");
                    AgregaDatoCO(ref CO, "S", "$", "Monto", AbonoTotal, "0");
                    AgregaDatoCO(ref CO, "N", "C", "NumOperacion", TablaEmisionPagosSAT.Rows[0]["NumOperacion"].ToString(), "0");

                    // Bank values are appended only when both bank codes are filled. Each lookup
                    // reads Rows[0] directly, so a code with no Bancos row throws out of
                    // CadenaOriginal.
                    if (TablaEmisionPagosSAT.Rows[0]["CodigoBancoOrdenante"].ToString() != "" && TablaEmisionPagosSAT.Rows[0]["CodigoBancoOrdenante"].ToString() != null && TablaEmisionPagosSAT.Rows[0]["CodigoBancoBeneficiario"].ToString() != "" && TablaEmisionPagosSAT.Rows[0]["CodigoBancoBeneficiario"].ToString() != null)
                    {
                        if (TablaEmisionPagosSAT.Rows[0]["CodigoBancoOrdenante"].ToString() != "" && TablaEmisionPagosSAT.Rows[0]["CodigoBancoOrdenante"].ToString() != null)
                        {
                            DataTable tablaBanco = ADatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]Bancos WHERE Codigo = '" + TextoSql(TablaEmisionPagosSAT.Rows[0]["CodigoBancoOrdenante"].ToString()) + "'",CodigoEmpresa);
                            AgregaDatoCO(ref CO, "N", "C", "RfcEmisorCtaOrd", tablaBanco.Rows[0]["RFC"].ToString(), "0");
                            AgregaDatoCO(ref CO, "N", "C", "NomBancoOrdExt", tablaBanco.Rows[0]["NombreBanco"].ToString(), "0");
                            AgregaDatoCO(ref CO, "N", "C", "CtaOrdenante", tablaBanco.Rows[0]["NumeroCuenta"].ToString(), "0");
                        }

                        if (TablaEmisionPagosSAT.Rows[0]["CodigoBancoBeneficiario"].ToString() != "" && TablaEmisionPagosSAT.Rows[0]["CodigoBancoBeneficiario"].ToString() != null)
                        {
                            DataTable tablaBanco2 = ADatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]Bancos WHERE Codigo = '" + TextoSql(TablaEmisionPagosSAT.Rows[0]["CodigoBancoBeneficiario"].ToString()) + "'",CodigoEmpresa);
                            AgregaDatoCO(ref CO, "N", "C", "RfcEmisorCtaBen", tablaBanco2.Rows[0]["RFC"].ToString(), "0");
                            AgregaDatoCO(ref CO, "N", "C", "CtaBeneficiario", tablaBanco2.Rows[0]["NumeroCuenta"].ToString(), "0");
                        }
                    }
                    AgregaDatoCO(ref CO, "N", "C", "TipoCadPago", TablaEmisionPagosSAT.Rows[0]["TipoCadPago"].ToString(), "0");
                    AgregaDatoCO(ref CO, "N", "C", "CertPago", TablaEmisionPagosSAT.Rows[0]["CertPago"].ToString(), "0");
                    AgregaDatoCO(ref CO, "N", "C", "CadPago", TablaEmisionPagosSAT.Rows[0]["CadPago"].ToString(), "0");
                    AgregaDatoCO(ref CO, "N", "C", "SelloPago", TablaEmisionPagosSAT.Rows[0]["SelloPago"].ToString(), "0");

                    DataTable TablaEmisionPagosCFDIRelacionado = new DataTable();
                    TablaEmisionPagosCFDIRelacionado = ADatos.RegistroConsultado(out Error, "SELECT IdDocumento, O.Serie, F.FolioDocumentoRelacionado AS Folio , I.CodigoMoneda, I.TipoCambio, 'PUE' AS MetodoDePago, NumParcialidad, ImpSaldoAnt, ImpPagado, ImpSaldoInsoluto  FROM [Tabla]cobroscfdi F INNER JOIN [Tabla]cobros C ON C.FOLIO = F.FolioCobro  INNER JOIN [Tabla]documentoventa V ON V.Folio = c.FolioVentaCompra  LEFT JOIN [Tabla]documentofacturacliente I ON I.Folio = V.FolioFactura  LEFT JOIN [Tabla]cfdiemitidos O ON O.FolioFactura = I.Folio  WHERE FolioCobrocfdi = '" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);

                    // One group of values per related document, in query row order.
                    for (int i = 0; i < TablaEmisionPagosCFDIRelacionado.Rows.Count; i++)
                    {
                        AgregaDatoCO(ref CO, "S", "N", "IdDocumento", TablaEmisionPagosCFDIRelacionado.Rows[i]["IdDocumento"].ToString(), "0");
                        AgregaDatoCO(ref CO, "N", "C", "Serie", TablaEmisionPagosCFDIRelacionado.Rows[i]["Serie"].ToString(), "0");
                        try
                        {
                            // Here the series is replaced with a space: Folio "A123" with Serie
                            // "A" becomes " 123". The trim inside AgregaDatoCO then turns it into
                            // "123", the same value the XML holds.
                            AgregaDatoCO(ref CO, "N", "C", "Folio", TablaEmisionPagosCFDIRelacionado.Rows[i]["Folio"].ToString().Replace(TablaEmisionPagosCFDIRelacionado.Rows[i]["Serie"].ToString(), " "), "0");
                        }
                        catch
                        {
                            AgregaDatoCO(ref CO, "N", "C", "Folio", TablaEmisionPagosCFDIRelacionado.Rows[i]["Folio"].ToString(), "0");
                        }
                        AgregaDatoCO(ref CO, "S", "C", "MonedaDR", TablaEmisionPagosCFDIRelacionado.Rows[i]["CodigoMoneda"].ToString(), "0");
                        AgregaDatoCO(ref CO, "S", "C", "MetodoDePagoDR", TablaEmisionPagosCFDIRelacionado.Rows[i]["MetodoDePago"].ToString(), "0");
                        AgregaDatoCO(ref CO, "N", "N", "NumParcialidad", TablaEmisionPagosCFDIRelacionado.Rows[i]["NumParcialidad"].ToString(), "0");
                        AgregaDatoCO(ref CO, "N", "$", "ImpSaldoAnt", TablaEmisionPagosCFDIRelacionado.Rows[i]["ImpSaldoAnt"].ToString(), "0");
                        AgregaDatoCO(ref CO, "N", "$", "ImpPagado", TablaEmisionPagosCFDIRelacionado.Rows[i]["ImpPagado"].ToString(), "0");
                        AgregaDatoCO(ref CO, "S", "$", "ImpSaldoInsoluto", TablaEmisionPagosCFDIRelacionado.Rows[i]["ImpSaldoInsoluto"].ToString(), "0");

                    }
                }

                // Donation values use the fixed version "1.1" and the date part of
                // FechaAutorizacion formatted as yyyy-MM-dd.
                if (Complemento == "Donatarias")
                {
                    DateTime FechaAutorizacion = Convert.ToDateTime(dtCFDI.Rows[0]["FechaAutorizacion"]);
                    string VersionDonata = "1.1";

                    AgregaDatoCO(ref CO, "S", "N", "Version", VersionDonata, "0");
                    AgregaDatoCO(ref CO, "S", "C", "NoAutorizacion", dtCFDI.Rows[0]["NoAutorizacion"].ToString(), "0");
                    AgregaDatoCO(ref CO, "S", "D", "FechaAutorizacion", FechaAutorizacion.ToString("yyyy-MM-dd"), "0");
                    AgregaDatoCO(ref CO, "S", "C", "Leyenda", dtCFDI.Rows[0]["leyenda"].ToString(), "0");
                }

                // Local-tax values come in this order: version, totals, then one group per
                // retention row and per transfer row whose total is above zero.
                if (Complemento == "ImpuestoLocal")
                {
                    DataTable TablaImpLoc, TablaTasTraslado;

                    DataTable LocalTablaImp = new DataTable();
                    LocalTablaImp = ADatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]impuestoslocalesemitidos WHERE FolioDocumento='" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);


                    AgregaDatoCO(ref CO, "S", "N", "Version", "1.0", "0");
                    AgregaDatoCO(ref CO, "S", "$", "TotaldeRetenciones", LocalTablaImp.Rows[0]["RetencionLocalTotal"].ToString(), "0");
                    AgregaDatoCO(ref CO, "S", "$", "TotaldeTraslados", LocalTablaImp.Rows[0]["TrasladoLocalTotal"].ToString(), "0");

                    TablaImpLoc = new DataTable();
                    TablaImpLoc = ADatos.RegistroConsultado(out Error, "SELECT RetencionLocal,RetencionLocalTotal,NomImpLocal  FROM [Tabla]impuestoslocalesemitidos WHERE FolioDocumento='" + TextoSql(FolioDocumento) + "' AND RetencionLocalTotal>0",CodigoEmpresa);
                    for (int i = 0; i < TablaImpLoc.Rows.Count; i++)
                    {
                        AgregaDatoCO(ref CO, "S", "C", "ImpLocRetenido", TablaImpLoc.Rows[i]["NomImpLocal"].ToString(), "0");
                        AgregaDatoCO(ref CO, "S", "$", "TasadeRetencion", TablaImpLoc.Rows[i]["RetencionLocal"].ToString(), "0");
                        AgregaDatoCO(ref CO, "S", "$", "Importe", TablaImpLoc.Rows[i]["RetencionLocalTotal"].ToString(), "0");
                    }

                    TablaTasTraslado = new DataTable();
                    TablaTasTraslado = ADatos.RegistroConsultado(out Error, "SELECT TrasladoLocal,TrasladoLocalTotal,NomImpLocal  FROM [Tabla]impuestoslocalesemitidos WHERE FolioDocumento='" + TextoSql(FolioDocumento) + "' AND TrasladoLocalTotal>0",CodigoEmpresa);
                    for (int i = 0; i < TablaTasTraslado.Rows.Count; i++)
                    {
                        AgregaDatoCO(ref CO, "S", "C", "ImpLocTrasladado", TablaTasTraslado.Rows[i]["NomImpLocal"].ToString(), "0");
                        AgregaDatoCO(ref CO, "S", "$", "TasadeTraslado", TablaTasTraslado.Rows[i]["TrasladoLocal"].ToString(), "0");
                        AgregaDatoCO(ref CO, "S", "$", "Importe", TablaTasTraslado.Rows[i]["TrasladoLocalTotal"].ToString(), "0");
                    }
                }
                if(Complemento =="iedu")
                {

                }

                // Foreign-trade values are appended in this order: header and emitter CURP,
                // emitter address, optional owner, receiver address, optional destination, then
                // each goods row followed by its specific descriptions.
                if (Complemento == "ComercioExterior")
                {
                    DataTable TablaComercioExt = new DataTable();
                    DataTable TablaDestinatario = new DataTable();


                    TablaComercioExt = ADatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]exteriorcomplemento WHERE FolioDocumento='" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);
                    TablaDestinatario = ADatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]Documento" + NombreDocumento + " F INNER JOIN [Tabla]clientes C ON F.CodigoDestinatario = C.Codigo LEFT JOIN [Tabla]clientesdireccion D ON D.CodigoCliente=C.Codigo AND F.SucursalDestinatario=D.Sucursal  WHERE F.CodigoDestinatario<>'' AND Folio='" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);
                    
                    AgregaDatoCO(ref CO, "S", "N", "Version", TablaComercioExt.Rows[0]["Version"].ToString(), "0");
                    AgregaDatoCO(ref CO, "N", "C", "MotivoTraslado", TablaComercioExt.Rows[0]["MotivoTraslado"].ToString(), "");
                    AgregaDatoCO(ref CO, "S", "C", "TipoOperacion", TablaComercioExt.Rows[0]["TipoOperacion"].ToString(), "0");
                    AgregaDatoCO(ref CO, "N", "C", "ClaveDePedimento", TablaComercioExt.Rows[0]["ClaveDePedimento"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "CertificadoOrigen", TablaComercioExt.Rows[0]["CertificadoOrigen"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "NumCertificadoOrigen", TablaComercioExt.Rows[0]["NumCertificadoOrigen"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "NumeroExportadorConfiable", TablaComercioExt.Rows[0]["NumeroExportadorConfiable"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "Incoterm", TablaComercioExt.Rows[0]["Incoterm"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "Subdivision", TablaComercioExt.Rows[0]["SubDivision"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "Observaciones", TablaComercioExt.Rows[0]["Observaciones"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "$4", "TipoCambioUSD", TablaComercioExt.Rows[0]["TipoCambioUSD"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "$", "TotalUSD", TablaComercioExt.Rows[0]["TotalUSD"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "Curp", dtEmisor.Rows[0]["Curp"].ToString(), "");

                    //aqui buscamos los datos
                    string Error2 = "";
                    DataTable TablaCatalogos = new DataTable();
                    // The emitter's location codes are replaced from the postal-code catalog
                    // wherever the catalog value is not the text "Error". The change is made on
                    // the dtEmisor row passed in, the same table object TimbrarDocumento later
                    // reads for the XML.
                    TablaCatalogos = ADGeneral.RegistroConsultado(out Error2, "SELECT * FROM CatalogosSAT WHERE NombreCatalogo='c_CodigoPostal' AND Codigo='" + TextoSql(dtEmisor.Rows[0]["CodigoPostal"].ToString()) + "'");
                    if (TablaCatalogos.Rows.Count > 0)
                    {
                        if (TablaCatalogos.Rows[0]["ClaveLocalidad"].ToString() != "Error") dtEmisor.Rows[0]["Localidad"] = TablaCatalogos.Rows[0]["ClaveLocalidad"].ToString();
                        if (TablaCatalogos.Rows[0]["ClaveMunicipio"].ToString() != "Error") dtEmisor.Rows[0]["Municipio"] = TablaCatalogos.Rows[0]["ClaveMunicipio"].ToString();
                        if (TablaCatalogos.Rows[0]["ClaveEstado"].ToString() != "Error") dtEmisor.Rows[0]["EntidadFederativa"] = TablaCatalogos.Rows[0]["ClaveEstado"].ToString();
                        if (TablaCatalogos.Rows[0]["ClavePais"].ToString() != "Error") dtEmisor.Rows[0]["Pais"] = TablaCatalogos.Rows[0]["ClavePais"].ToString();
                    }

                    AgregaDatoCO(ref CO, "S", "C", "Calle", dtEmisor.Rows[0]["Calle"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "NumeroExterior", dtEmisor.Rows[0]["NoExterior"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "NumeroInterior", dtEmisor.Rows[0]["NoInterior"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "Colonia", dtEmisor.Rows[0]["Colonia"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "Localidad", dtEmisor.Rows[0]["Localidad"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "Referencia", dtEmisor.Rows[0]["Referencia"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "Municipio", dtEmisor.Rows[0]["Municipio"].ToString(), "");
                    AgregaDatoCO(ref CO, "S", "C", "Estado", dtEmisor.Rows[0]["EntidadFederativa"].ToString(), "");
                    AgregaDatoCO(ref CO, "S", "C", "Pais", dtEmisor.Rows[0]["Pais"].ToString(), "");
                    AgregaDatoCO(ref CO, "S", "C", "CodigoPostal", dtEmisor.Rows[0]["CodigoPostal"].ToString(), "");

                    if (TablaComercioExt.Rows[0]["NumRegIdTribPropietario"].ToString() != "" && TablaComercioExt.Rows[0]["ResidenciaFiscalPropietario"].ToString() != "")
                    {
                        AgregaDatoCO(ref CO, "S", "C", "NumRegIdTrib", TablaComercioExt.Rows[0]["NumRegIdTribPropietario"].ToString(), "");
                        AgregaDatoCO(ref CO, "S", "C", "ResidenciaFiscal", TablaComercioExt.Rows[0]["ResidenciaFiscalPropietario"].ToString(), "");
                    }
                    AgregaDatoCO(ref CO, "S", "C", "Calle", dtReceptor.Rows[0]["Calle"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "NumeroExterior", dtReceptor.Rows[0]["NoExterior"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "NumeroInterior", dtReceptor.Rows[0]["NoInterior"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "Colonia", dtReceptor.Rows[0]["Colonia"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "Localidad", dtReceptor.Rows[0]["Localidad"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "Referencia", dtReceptor.Rows[0]["Referencia"].ToString(), "");
                    AgregaDatoCO(ref CO, "N", "C", "Municipio", dtReceptor.Rows[0]["Municipio"].ToString(), "");
                    AgregaDatoCO(ref CO, "S", "C", "Estado", dtReceptor.Rows[0]["EntidadFederativa"].ToString(), "");
                    AgregaDatoCO(ref CO, "S", "C", "Pais", dtReceptor.Rows[0]["Pais"].ToString(), "");
                    AgregaDatoCO(ref CO, "S", "C", "CodigoPostal", dtReceptor.Rows[0]["CodigoPostal"].ToString(), "");


                    if (TablaDestinatario.Rows.Count > 0)
                    {
                        // The first argument "N " has a trailing space. Agregar treats only the
                        // exact text "S" as mandatory, so this value is optional like the other
                        // "N" entries.
                        AgregaDatoCO(ref CO, "N ", "C", "NumRegIdTrib", TablaDestinatario.Rows[0]["NumRegIdTrib"].ToString(), "");
                        AgregaDatoCO(ref CO, "N", "C", "Nombre", TablaDestinatario.Rows[0]["RazonSocial"].ToString(), "");
                        AgregaDatoCO(ref CO, "S", "C", "Calle", TablaDestinatario.Rows[0]["Calle"].ToString(), "");
                        AgregaDatoCO(ref CO, "N", "C", "NumeroExterior", TablaDestinatario.Rows[0]["NoExterior"].ToString(), "");
                        AgregaDatoCO(ref CO, "N", "C", "NumeroInterior", TablaDestinatario.Rows[0]["NoInterior"].ToString(), "");
                        AgregaDatoCO(ref CO, "N", "C", "Colonia", TablaDestinatario.Rows[0]["Colonia"].ToString(), "");
                        AgregaDatoCO(ref CO, "N", "C", "Localidad", TablaDestinatario.Rows[0]["Localidad"].ToString(), "");
                        AgregaDatoCO(ref CO, "N", "C", "Referencia", TablaDestinatario.Rows[0]["Referencia"].ToString(), "");
                        AgregaDatoCO(ref CO, "N", "C", "Municipio", TablaDestinatario.Rows[0]["Municipio"].ToString(), "");
                        AgregaDatoCO(ref CO, "S", "C", "Estado", TablaDestinatario.Rows[0]["EntidadFederativa"].ToString(), "");
                        AgregaDatoCO(ref CO, "S", "C", "Pais", TablaDestinatario.Rows[0]["Pais"].ToString(), "");
                        AgregaDatoCO(ref CO, "S", "C", "CodigoPostal", TablaDestinatario.Rows[0]["CodigoPostal"].ToString(), "");
                    }

                    //" Mercancias"
                    DataTable TablaMercancias = ADatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]exteriormercancias WHERE FolioDocumento='" + TextoSql(FolioDocumento) + "'",CodigoEmpresa);
                    for (int i = 0; i < TablaMercancias.Rows.Count; i++)
                    {
                        AgregaDatoCO(ref CO, "S", "C", "NoIdentificacion", TablaMercancias.Rows[i]["NoIdentificacion"].ToString(), "");
                        AgregaDatoCO(ref CO, "N", "C", "FraccionArancelaria", TablaMercancias.Rows[i]["FraccionArancelaria"].ToString(), "");
                        AgregaDatoCO(ref CO, "N", "$3", "CantidadAduana", TablaMercancias.Rows[i]["CantidadAduana"].ToString(), "");
                        AgregaDatoCO(ref CO, "N", "C", "UnidadAduana", TablaMercancias.Rows[i]["UnidadAduana"].ToString(), "");
                        AgregaDatoCO(ref CO, "N", "$", "ValorUnitarioAduana", TablaMercancias.Rows[i]["ValorUnitarioAduana"].ToString(), "");
                        AgregaDatoCO(ref CO, "S", "$", "ValorDolares", TablaMercancias.Rows[i]["ValorDolares"].ToString(), "");

                        DataTable TablaMercanciasDescripciones = ADatos.RegistroConsultado(out Error, "SELECT * FROM [Tabla]exteriordescripciones WHERE FolioDocumento='" + TextoSql(FolioDocumento) + "' AND NoIdentificacion='" + TextoSql(TablaMercancias.Rows[i]["NoIdentificacion"].ToString()) + "'",CodigoEmpresa);
                        for (int x = 0; x < TablaMercanciasDescripciones.Rows.Count; x++)
                        {
                            AgregaDatoCO(ref CO, "S", "C", "Marca", TablaMercanciasDescripciones.Rows[x]["Marca"].ToString(), "");
                            AgregaDatoCO(ref CO, "N", "C", "Modelo", TablaMercanciasDescripciones.Rows[x]["Modelo"].ToString(), "");
                            AgregaDatoCO(ref CO, "N", "C", "SubModelo", TablaMercanciasDescripciones.Rows[x]["SubModelo"].ToString(), "");
                            AgregaDatoCO(ref CO, "N", "C", "NumeroSerie", TablaMercanciasDescripciones.Rows[x]["NumeroSerie"].ToString(), "");
                        }

                    }

                }
            }






            // The last value already ends with a pipe, so the closing pipe makes the string end in
            // "||".
            CO = CO + "|";

            return CO;
        }

        /// <summary>
        /// Formats a value by type, cleans it with QuitarCharInvalidos, and appends it with a
        /// trailing pipe when Agregar allows it. Numbers are parsed and printed with the current
        /// culture, so the decimal separator follows the thread culture. For example, "1234.5" with
        /// "$" gives "1234.50" and "12.6" with "$0" gives "13". An empty or non-numeric value with
        /// a numeric format type throws FormatException.
        /// </summary>
        public void AgregaDatoCO(ref string CO, string obligatorio, string tipo, string campo, string valor, string SWReferencia)
        {
            string ValorOrig = valor;
            if (tipo == "$") valor = String.Format("{0:0.00}", Convert.ToDouble(ValorOrig));
            if (tipo == "$3") valor = String.Format("{0:0.000}", Convert.ToDouble(ValorOrig));
            if (tipo == "$4") valor = String.Format("{0:0.0000}", Convert.ToDouble(ValorOrig));
            if (tipo == "$6") valor = String.Format("{0:0.000000}", Convert.ToDouble(ValorOrig));
            if (tipo == "$0") valor = String.Format("{0:0}", Convert.ToDouble(valor));
            valor = QuitarCharInvalidos(valor);
            if (Agregar(obligatorio, tipo, valor) == "SI") CO = CO + valor + "|";
        }

        /// <summary>
        /// Uses the same formatting and keep-or-drop rules as AgregaDatoCO, so the XML attribute
        /// and the original-string entry for a field agree. Kept values become a namespace-less
        /// attribute on nodo, except "xsi:schemaLocation", which gets the xsi prefix in
        /// EspacioDeNombres. Appending an attribute whose name already exists on the node replaces
        /// the earlier one.
        /// </summary>
        public void AgregaAtributo(string obligatorio, string tipo, ref XmlDocument CCXml, ref XmlNode nodo, string atributo, string valor, string EspacioDeNombres)
        {
            string ValorOrig = valor;
            XmlAttribute CCXmlAtributo;
            if (tipo == "$") valor = String.Format("{0:0.00}", Convert.ToDouble(ValorOrig));
            if (tipo == "$3") valor = String.Format("{0:0.000}", Convert.ToDouble(ValorOrig));
            if (tipo == "$4") valor = String.Format("{0:0.0000}", Convert.ToDouble(ValorOrig));
            if (tipo == "$6") valor = String.Format("{0:0.000000}", Convert.ToDouble(ValorOrig));
            if (tipo == "$0") valor = String.Format("{0:0}", Convert.ToDouble(valor));
            valor = QuitarCharInvalidos(valor);
            if (Agregar(obligatorio, tipo, valor) == "SI")
            {
                if (atributo == "xsi:schemaLocation") CCXmlAtributo = CCXml.CreateAttribute("xsi", "schemaLocation", EspacioDeNombres);
                else CCXmlAtributo = CCXml.CreateAttribute(atributo);
                CCXmlAtributo.Value = valor;
                nodo.Attributes.Append(CCXmlAtributo);
            }
        }

        /// <summary>
        /// Trims the text, removes control characters 0–31 and 127, and collapses runs of spaces.
        /// In "a \t b" the tab becomes empty, which resets the previous-character check, so two
        /// spaces survive the loop as "a  b". The final Replace turns them into "a b". Accented
        /// letters and other characters pass unchanged.
        /// </summary>
        private static string QuitarCharInvalidos(string dato)
        {
            string anterior = "";
            string nuevo;
            string cadenaFinal = "";

            int contador;
            dato = dato.Trim();
            for (contador = 0; contador <= dato.Length - 1; contador++)
            {
                nuevo = dato.Substring(contador, 1);
                switch (nuevo)
                {
                    default:
                        char caracter = Convert.ToChar(nuevo);
                        int unicode = caracter;

                        if (unicode == 127)
                        {
                            nuevo = "";
                        }
                        if ((unicode >= 0) && (unicode <= 31))
                        {
                            nuevo = "";
                        }
                        break;
                }
                if (!(anterior == " " && nuevo == " "))
                    cadenaFinal += nuevo;
                anterior = nuevo;

            }
            return cadenaFinal.Replace("  ", " ");
        }

        private static string Agregar(string obligatorio, string tipo, string valor)
        {
            string Resultado = "SI";

            if (obligatorio == "S") Resultado = "SI";
            else
            {
                switch (tipo)
                {
                    case "C":
                        if (valor.Length == 0)
                            Resultado = "NO";
                        break;
                    case "N":
                        if (valor.Length == 0)
                            Resultado = "NO";
                        else
                        {
                            if (Convert.ToDouble(valor) == 0) Resultado = "NO";
                        }
                        break;
                    case "D":
                        if (valor.Length == 0)
                            Resultado = "NO";
                        break;
                    case "$":
                        if (valor.Length == 0)
                            Resultado = "NO";
                        else
                        {
                            if (Convert.ToDouble(valor) == 0) Resultado = "NO";
                        }
                        break;
                }
            }

            return Resultado;
        }
        /// <summary>
        /// Sends the sealed XML to the stamping service and returns the stamped XML in XmlTimbrado.
        /// Nothing is sent when Aplicacion is "WPF" or the provider is not "SW"; then Error stays
        /// empty and XmlTimbrado stays null.
        /// </summary>
        public void Timbrado(out string Error, out MemoryStream XmlTimbrado, byte[] XmlOriginal, string RfcEmisor, string TipoTimbrado)
        {
            Error = "";
            XmlTimbrado = null;

            if (Aplicacion != "WPF")
            {

                string Proveedor = ProveedordeTimbrado();
                if (Proveedor == "Defacture")
                {
                }

                //SmartWeb
                if (Proveedor == "SW")
                {

                    // ******pruebas de timbrado*****

                    byte[] Encode;

                    // TipoTimbrado "Prueba" uses the SW test host with fixed test credentials. Any
                    // other value uses the production host with the UsuarioSW and ContrasenaSW
                    // appSettings. Both branches handle the response the same way.
                    if (TipoTimbrado == "Prueba")
                    {
                        try
                        {
                            SW.Services.Authentication.Authentication modo = new SW.Services.Authentication.Authentication("http://services.test.sw.com.mx", "demo", "123456789");
                            SW.Services.Authentication.AuthResponse response = modo.GetToken();

                            SW.Services.Stamp.Stamp Timbrar = new SW.Services.Stamp.Stamp("http://services.test.sw.com.mx", "demo", "123456789");
                            string xml = System.Text.Encoding.UTF8.GetString(XmlOriginal);

                            // The XML text is decoded from the UTF-8 bytes TimbrarDocumento
                            // produced from the sealed string.
                            SW.Services.Stamp.StampResponseV4 ArchivoR = Timbrar.TimbrarV4(xml, false);


                            // A "success" status yields the stamped CFDI. An "error" whose message
                            // contains the previous-stamp code 307 takes messageDetail as the
                            // stamped XML, so stamping an already stamped document still yields a
                            // stream to save. Other errors join message and detail. Any other
                            // status leaves Error empty and XmlTimbrado null.
                            if (ArchivoR.status == "success")
                            {
                                Encode = System.Text.Encoding.UTF8.GetBytes(ArchivoR.data.cfdi);
                                MemoryStream xmlstream = new MemoryStream(Encode);
                                XmlTimbrado = xmlstream;
                                Error = "";
                            }
                            else if (ArchivoR.status == "error")
                            {
                                if (ArchivoR.message.Contains("307. El comprobante contiene un timbre previo."))
                                {
                                    Encode = System.Text.Encoding.UTF8.GetBytes(ArchivoR.messageDetail);
                                    MemoryStream xmlstream2 = new MemoryStream(Encode);
                                    XmlTimbrado = xmlstream2;
                                }
                                else Error = ArchivoR.message + " \n" + ArchivoR.messageDetail;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Network or service exceptions become Error with a null stream, so
                            // TimbrarDocumento stops before saving.
                            XmlTimbrado = null;
                            Error = "Error: " + ex.Message;
                            return;
                        }
                    }
                    else
                    {
                        try
                        {
                            SW.Services.Authentication.Authentication modo = new SW.Services.Authentication.Authentication("http://services.sw.com.mx", System.Configuration.ConfigurationManager.AppSettings["UsuarioSW"], System.Configuration.ConfigurationManager.AppSettings["ContrasenaSW"]);
                            SW.Services.Authentication.AuthResponse response = modo.GetToken();

                            SW.Services.Stamp.Stamp Timbrar = new SW.Services.Stamp.Stamp("http://services.sw.com.mx", System.Configuration.ConfigurationManager.AppSettings["UsuarioSW"], System.Configuration.ConfigurationManager.AppSettings["ContrasenaSW"]);
                            string xml = System.Text.Encoding.UTF8.GetString(XmlOriginal);

                            SW.Services.Stamp.StampResponseV4 ArchivoR = Timbrar.TimbrarV4(xml, false);

                            if (ArchivoR.status == "success")
                            {
                                Encode = System.Text.Encoding.UTF8.GetBytes(ArchivoR.data.cfdi);
                                MemoryStream xmlstream = new MemoryStream(Encode);
                                XmlTimbrado = xmlstream;
                                Error = "";
                            }
                            else if (ArchivoR.status == "error")
                            {
                                if (ArchivoR.message.Contains("307. El comprobante contiene un timbre previo."))
                                {
                                    Encode = System.Text.Encoding.UTF8.GetBytes(ArchivoR.messageDetail);
                                    MemoryStream xmlstream2 = new MemoryStream(Encode);
                                    XmlTimbrado = xmlstream2;
                                }
                                else Error = ArchivoR.message + " \n" + ArchivoR.messageDetail;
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
        /// Stores the stamp. It copies the stamped XML into bytes for storage, parses the same
        /// stream into a DataSet whose tables are named after the XML elements, and takes the seal,
        /// certificate, UUID and stamp time. It then writes them along with the raw XML and the new
        /// document state. NombreDocumento is checked again because it is spliced into table names,
        /// and an invalid name returns without any write.
        /// </summary>
        public void ActualizarDocumento(string IdDocumento, MemoryStream ArchivoXml, string TipoTimbrado, string NombreDocumento, string CodigoEmpresa)
        {

            clsAccesoDatos clsAccesoDatos = new clsAccesoDatos();

            string Documento = "";
            string Campo = "FolioFactura";
            if (!NombreTablaValido(NombreDocumento)) return;
            // Payment documents write to the cobros variant of the emitted-CFDI table, and credit
            // notes are keyed by FolioCredito. These are the same pairings TimbrarDocumento used
            // when reading.
            if (NombreDocumento == "CobroCfdi" || NombreDocumento == "cobrocfdi") Documento = "Cobros";
            if (NombreDocumento == "CreditoCliente") Campo = "FolioCredito";

            try
            {
                DataSet ds = new DataSet();
                byte[] bytes = new byte[ArchivoXml.Length];
                // The stream is read once into bytes for the database and then rewound, because
                // ReadXml starts from the current position.
                ArchivoXml.Position = 0;
                ArchivoXml.Read(bytes, 0, (Int32)ArchivoXml.Length);
                ArchivoXml.Position = 0;
                ds.ReadXml(ArchivoXml);

                // Rows come from the Comprobante and TimbreFiscalDigital elements of the stamped
                // XML. A missing element or attribute throws and is rethrown to TimbrarDocumento.
                string Sello = ds.Tables["Comprobante"].Rows[0]["sello"].ToString().Trim();
                string SelloSAT = ds.Tables["TimbreFiscalDigital"].Rows[0]["selloSAT"].ToString().Trim();
                string NoCertificado = ds.Tables["Comprobante"].Rows[0]["noCertificado"].ToString().Trim();
                string NoCertificadoSAT = ds.Tables["TimbreFiscalDigital"].Rows[0]["noCertificadoSAT"].ToString().Trim();
                string Certificado = ds.Tables["Comprobante"].Rows[0]["certificado"].ToString().Trim();
                string UUID = ds.Tables["TimbreFiscalDigital"].Rows[0]["UUID"].ToString().Trim();
                string FechaTimbrado = ds.Tables["TimbreFiscalDigital"].Rows[0]["FechaTimbrado"].ToString().Trim();

                // Three writes follow: seal and stamp fields, the stamped XML bytes through the
                // @Datos parameter, and the document Estado set to TipoTimbrado. CancelaCFDI later
                // reads that Estado and uses the test service when it is "Prueba".
                clsAccesoDatos.RegistroModificado("UPDATE [Tabla]cfdiemitidos" + Documento + " SET Sello='" + TextoSql(Sello) + "',SelloSAT='" + TextoSql(SelloSAT) + "',NoCertificado='" + TextoSql(NoCertificado) +
                "',NoCertificadoSAT='" + TextoSql(NoCertificadoSAT) + "',Certificado='" + TextoSql(Certificado) + "',UUID='" + TextoSql(UUID) + "', FechaTimbrado='" + TextoSql(FechaTimbrado) + "' WHERE " + Campo + "='" + TextoSql(IdDocumento) + "'", "", "");
                clsAccesoDatos.InsertarArchivo("UPDATE [Tabla]cfdiemitidos" + Documento + " SET CfdiXml=@Datos WHERE " + Campo + "='" + TextoSql(IdDocumento) + "'", bytes, CodigoEmpresa);
                clsAccesoDatos.RegistroModificado("UPDATE [Tabla]documento" + NombreDocumento + " SET Estado='" + TextoSql(TipoTimbrado) + "' WHERE Folio='" + TextoSql(IdDocumento) + "'", "", "");
            }
            catch
            {
                // Rethrows so TimbrarDocumento can turn the exception into its save-failure
                // message.
                throw;
            }
        }
        /// <summary>
        /// Cancels the stamped CFDI of one document and stores the acknowledgment XML the service
        /// returns. Empresa is the table prefix for the acknowledgment update and defaults to
        /// "[Tabla]", and NombreDocumento defaults to "factura". A rejection reported inside the
        /// acknowledgment is turned into an Error message after the acknowledgment has been saved.
        /// </summary>
        public void CancelaCFDI(out string Error, string IdDocumento,string NombreDocumento ="",string Empresa="", string CodigoEmpresa="")
        {

            clsAccesoDatos clsAccesoDatos = new clsAccesoDatos();
            clsDocumentos Docs = new clsDocumentos();
            DataTable TDocumento = new DataTable();

            string Proveedor = ProveedordeTimbrado();

            Error = "";
            if(Empresa=="") Empresa = "[Tabla]";
            if (NombreDocumento == "") NombreDocumento = "factura";
            // Same table-name check as in TimbrarDocumento; an invalid name stops here.
            if (!NombreTablaValido(NombreDocumento))
            {
                Error = "El nombre del documento no es válido.";
                return;
            }
            // Reads the document state and stored UUID by joining the document to its emitted-CFDI
            // row. Only the exact spelling "CobroCfdi" selects the payments table, and credit
            // notes join on FolioCredito.
            if (NombreDocumento == "CobroCfdi") TDocumento = clsAccesoDatos.RegistroConsultado(out Error,"SELECT d.Estado,c.UUID FROM [Tabla]documento" + NombreDocumento + " d INNER JOIN [Tabla]cfdiemitidoscobros c ON d.Folio=c.FolioFactura WHERE d.Folio='" + TextoSql(IdDocumento) + "'",CodigoEmpresa);
            else if (NombreDocumento == "CreditoCliente") TDocumento = clsAccesoDatos.RegistroConsultado(out Error, "SELECT d.Estado,c.UUID FROM [Tabla]documento" + NombreDocumento + " d INNER JOIN [Tabla]cfdiemitidos c ON d.Folio=c.FolioCredito WHERE d.Folio='" + TextoSql(IdDocumento) + "'",CodigoEmpresa);
            else TDocumento = clsAccesoDatos.RegistroConsultado(out Error, "SELECT d.Estado,c.UUID FROM [Tabla]documento" + NombreDocumento + " d INNER JOIN [Tabla]cfdiemitidos c ON d.Folio=c.FolioFactura WHERE d.Folio='" + TextoSql(IdDocumento) + "'",CodigoEmpresa);
            if (Error != "") return;

            byte[] ArchivoPfx, XmlCancelacion;
            string Contrasena, CerPEM, KeyPEM, Rfc;
            // A single UUID is sent. Rows[0] assumes the document and its emitted row exist and
            // throws otherwise.
            string[] Matriz = new string[] { TDocumento.Rows[0]["UUID"].ToString() };
            // The emitter RFC is read from the empresas table by CodigoEmpresa and passed to the
            // cancellation call.
            string RfcEmisor = clsAccesoDatos.DatoTablas("SELECT Rfc FROM empresas WHERE Codigo='" + TextoSql(CodigoEmpresa) + "'",CodigoEmpresa);

            // Estado holds the value ActualizarDocumento set from TipoTimbrado; "Prueba" routes
            // the cancellation to the test service.
            string Estado = TDocumento.Rows[0]["Estado"].ToString();

            Error = "";

            byte[] AcuseXml = null;

            // Produces base64-encoded PEM copies of the certificate and the RSA key for
            // CancelarPEM. CodigoEmpresa serves both as company id and as query scope, and the
            // folio keeps temporary file names distinct per document.
            CrearCertificado(CodigoEmpresa, RfcEmisor, out ArchivoPfx, out CerPEM, out KeyPEM, out Contrasena, out Error, IdDocumento, CodigoEmpresa);

            if (Error != "")
            {
                // The suffix marks which step produced the message.
                Error = Error + " CrearCertificadoCancelacion";
            }
            else
            {
                if(Proveedor=="Dfacture")
                {
                    return;
                }

                if (Proveedor == "SW")
                {

                    if (Estado == "Prueba")
                    {


                        try
                        {
                            // Test branch: it authenticates against the test SOAP service with
                            // fixed test credentials, then sends certificate PEM, key PEM, emitter
                            // RFC, the UUID array and the token.
                            var ObjPruebaautenticacion = new DrasaLor.pruebaautenticacion.wsAutenticacionSoapClient();
                            var ObjPruebacancelacion = new DrasaLor.pruebacancelacion.wsCancelacionSoapClient();
                            string Token = ObjPruebaautenticacion.AutenticarBasico("demo", "123456789");

                            // The acknowledgment is stored before its status is examined, so it is
                            // kept even when the cancellation is rejected.
                            string AcuseXmlString = ObjPruebacancelacion.CancelarPEM(CerPEM, KeyPEM, RfcEmisor, Matriz, Token);
                            AcuseXml = System.Text.Encoding.UTF8.GetBytes(AcuseXmlString);
                            // The update target follows the document kind: the payments table by
                            // FolioFactura, credit notes by FolioCredito, and everything else by
                            // FolioFactura.
                            if (NombreDocumento == "CobroCfdi") clsAccesoDatos.InsertarArchivo("UPDATE " + Empresa + "cfdiemitidoscobros SET AcuseXml= @Datos WHERE FolioFactura = '" + TextoSql(IdDocumento) + "'", AcuseXml,CodigoEmpresa);
                            else if (NombreDocumento == "CreditoCliente") clsAccesoDatos.InsertarArchivo("UPDATE " + Empresa + "cfdiemitidos SET AcuseXml= @Datos WHERE FolioCredito = '" + TextoSql(IdDocumento) + "'", AcuseXml,CodigoEmpresa);
                            else clsAccesoDatos.InsertarArchivo("UPDATE " + Empresa + "cfdiemitidos SET AcuseXml= @Datos WHERE FolioFactura = '" + TextoSql(IdDocumento) + "'", AcuseXml,CodigoEmpresa);

                            try
                            {
                                DataSet AcuseXMLText = new DataSet();
                                MemoryStream AcuseXMLStream = new MemoryStream(AcuseXml);
                                AcuseXMLText.Clear();
                                AcuseXMLText.ReadXml(AcuseXMLStream);
                                AcuseXMLStream.Dispose();
                                AcuseXMLStream.Close();

                                // The EstatusUUID of the first Folios row decides the message, and
                                // 203, 204, 205 and 402 each set the text shown. Any other status
                                // leaves Error empty. If the acknowledgment cannot be parsed or
                                // lacks that table, the empty catch also leaves Error empty.
                                if (AcuseXMLText.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "203") Error = "Error: La Factura no se cancelo. El UUDI no corresponde al emisor.";
                                else if (AcuseXMLText.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "204") Error = "Error: La Factura no se cancelo. El CFDI no aplica para la cancelacion.";
                                else if (AcuseXMLText.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "205") Error = "Error: La Factura no se cancelo. El UUID no se encontro, INTENTELO MAS TARDE";
                                else if (AcuseXMLText.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "402") Error = "Error: La Factura no se cancelo. El contribuyente no se encuentra en la LCO o la validez  de oblicaciones se reporte como negativa.";
                            }
                            catch (Exception) { }

                        }
                        catch (Exception ex)
                        {
                            // Service or database exceptions come back as their message alone.
                            Error = ex.Message;
                            return;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Production branch: the same steps against the production SOAP
                            // service, authenticated with the UsuarioSW and ContrasenaSW
                            // appSettings. Its messages lack the "Error: " prefix the test branch
                            // uses.
                            var ObjProducaautenticacion = new DrasaLor.smartwebautenticacion.wsAutenticacionSoapClient();
                            var ObjProducacancelacion = new DrasaLor.smartwebcancelacion.wsCancelacionSoapClient();
                            string Token = ObjProducaautenticacion.AutenticarBasico(System.Configuration.ConfigurationManager.AppSettings["UsuarioSW"], System.Configuration.ConfigurationManager.AppSettings["ContrasenaSW"]);

                            string AcuseXmlString = ObjProducacancelacion.CancelarPEM(CerPEM, KeyPEM, RfcEmisor, Matriz, Token);
                            AcuseXml = System.Text.Encoding.UTF8.GetBytes(AcuseXmlString);
                            if (NombreDocumento == "CobroCfdi") clsAccesoDatos.InsertarArchivo("UPDATE " + Empresa + "cfdiemitidoscobros SET AcuseXml= @Datos WHERE FolioFactura = '" + TextoSql(IdDocumento) + "'", AcuseXml,CodigoEmpresa);
                            else if (NombreDocumento == "CreditoCliente") clsAccesoDatos.InsertarArchivo("UPDATE " + Empresa + "cfdiemitidos SET AcuseXml= @Datos WHERE FolioCredito = '" + TextoSql(IdDocumento) + "'", AcuseXml,CodigoEmpresa);
                            else clsAccesoDatos.InsertarArchivo("UPDATE " + Empresa + "cfdiemitidos SET AcuseXml= @Datos WHERE FolioFactura = '" + TextoSql(IdDocumento) + "'", AcuseXml,CodigoEmpresa);

                            try
                            {
                                DataSet AcuseXMLText = new DataSet();
                                MemoryStream AcuseXMLStream = new MemoryStream(AcuseXml);
                                AcuseXMLText.Clear();
                                AcuseXMLText.ReadXml(AcuseXMLStream);
                                AcuseXMLStream.Dispose();
                                AcuseXMLStream.Close();

                                if (AcuseXMLText.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "203") Error = "La Factura no se cancelo. El UUDI no corresponde al emisor.";
                                else if (AcuseXMLText.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "204") Error = "La Factura no se cancelo. El CFDI no aplica para la cancelacion.";
                                else if (AcuseXMLText.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "205") Error = "La Factura no se cancelo. El UUID no se encontro, INTENTELO MAS TARDE";
                                else if (AcuseXMLText.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "402") Error = "La Factura no se cancelo. El contribuyente no se encuentra en la LCO o la validez  de oblicaciones se reporte como negativa.";
                            }
                            catch (Exception) { }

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
        /// Builds the cancellation request for one UUID and signs it with an enveloped XML digital
        /// signature. The PFX bytes and password load the certificate into the machine key store,
        /// and KeyInfo carries the certificate plus its issuer and serial number. The caller
        /// supplies the reference URI, where an empty string covers the whole document. On failure
        /// XmlCancelacion stays null and Error ends with " EnSellado".
        /// </summary>
        public void sellar_XML_Cancelacion(out string Error, string Contrasena, string URI_referencia, string rfc_Emisor, string UUID, byte[] RutaArchivoPfx, out byte[] XmlCancelacion)
        {
            XmlCancelacion = null;
            Error = "";



            string xml = crear_cabecera_XML_cancelacion(rfc_Emisor, UUID);

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                SignedXml SignedXml = new SignedXml(doc);

                X509Certificate2 x509Cert = new X509Certificate2(RutaArchivoPfx, Contrasena, X509KeyStorageFlags.MachineKeySet);
                SignedXml.SigningKey = x509Cert.PrivateKey;

                SignedXml.KeyInfo = new KeyInfo();
                KeyInfoX509Data keyinfoX509data = new KeyInfoX509Data(x509Cert);
                keyinfoX509data.AddIssuerSerial(x509Cert.Issuer, x509Cert.SerialNumber.ToString());
                SignedXml.KeyInfo.AddClause(keyinfoX509data);
                //Create reference 
                Reference reference = new Reference();
                reference.Uri = URI_referencia;

                //add transform for enveloped signature
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(true));
                // The enveloped transform, built with comments included, keeps the Signature
                // element itself out of the digest. That lets the signature be appended to the
                // signed root afterwards.
                SignedXml.AddReference(reference);

                SignedXml.ComputeSignature();

                XmlNode xmlDigitalSignature = doc.ImportNode(SignedXml.GetXml(), true);
                // ImportNode gives the signature element doc as its owner, which AppendChild
                // requires.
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
        /// Turns the company's DER certificate and encrypted PKCS#8 key into PEM text and a PFX
        /// through temporary files under the site's /pfx/ folder, named from IdEmisor and
        /// FolioDocumento. The outputs are the PFX bytes, CerPEM as base64 of the certificate PEM,
        /// KeyPEM as base64 of the key's RSA PEM, and the decrypted Contrasena. The finally block
        /// tries to delete all four temporary files whatever the outcome and ignores delete
        /// failures.
        /// </summary>
        private static void CrearCertificado(string IdEmisor, string RfcEmpresa, out byte[] ArchivoPfx, out string CerPEM, out string KeyPEM, out string Contrasena
            , out string Error, string FolioDocumento, string CodigoEmpresa)
        {
            Error = "";
            CerPEM = "";
            KeyPEM = "";

            DataRow FilaEmpresa;
            clsAccesoDatos clsAccesoDatos = new clsAccesoDatos();
            clsEmpresas clsEmpresas = new clsEmpresas();

            byte[] ArchivoCer, ArchivoKey;

            // MapPath needs a current HTTP request, and it runs before the try, so outside a
            // request the exception reaches the caller directly. The folio in the prefix keeps
            // files of different documents apart.
            string CarpetaArchivoPFX = System.Web.HttpContext.Current.Server.MapPath(@"/pfx/") + IdEmisor + FolioDocumento ;

            try
            {
                //** Leemos el certificado digital
                FilaEmpresa = clsEmpresas.Seleccionar(IdEmisor, CodigoEmpresa).Rows[0];
                Contrasena = FilaEmpresa["ContrasenaCertificado"].ToString();
                Contrasena = clsAccesoDatos.DesEncriptar(Contrasena);

                ArchivoCer = (byte[])FilaEmpresa["CertificadoDigital"];
                ArchivoKey = (byte[])FilaEmpresa["ClavePrivada"];

                bool success;

                Chilkat.PrivateKey privKey = new Chilkat.PrivateKey();
                Chilkat.PrivateKey privKeyPem = new Chilkat.PrivateKey();
                Chilkat.Cert cert = new Chilkat.Cert();
                Chilkat.Cert certPem = new Chilkat.Cert();
                //** Convertimos el certificado digital a Pem
                //* cert
                success = cert.LoadFromBinary(ArchivoCer);
                if (!success)
                {
                    Error = "No se pudo abrir el archivo certificado.";
                    ArchivoPfx = null;
                    return;
                }
                // The certificate is written out as PEM and read back into certPem. The key is
                // later attached to that reloaded copy before the PFX export.
                success = cert.ExportCertPemFile(CarpetaArchivoPFX + "pruebac.pem");
                if (!success)
                {
                    Error = "Error al convertir el certificado a formato PEM.";
                    ArchivoPfx = null;
                    return;
                }
                success = certPem.LoadFromFile(CarpetaArchivoPFX + "pruebac.pem");
                if (!success)
                {
                    Error = "No se pudo cargar el archivo de certificado PEM.";
                    ArchivoPfx = null;
                    return;
                }

                //* Key
                success = privKey.LoadPkcs8Encrypted(ArchivoKey, Contrasena);
                if (!success)
                {
                    Error = "No se pudo abrir archivo KEY o contraseña invalida.";
                    ArchivoPfx = null;
                    return;
                }
                // The key is saved twice: as PKCS#8 PEM, to reload and attach to the certificate,
                // and as RSA PEM, to return as KeyPEM.
                success = privKey.SavePkcs8PemFile(CarpetaArchivoPFX + "pruebak.pem");
                if (!success)
                {
                    Error = "Error al convertir el certificado a formato PEM.";
                    ArchivoPfx = null;
                    return;
                }
                success = privKey.SaveRsaPemFile(CarpetaArchivoPFX + "pruebar.pem");
                if (!success)
                {
                    Error = "Error al convertir el certificado a formato PEM.";
                    ArchivoPfx = null;
                    return;
                }
                success = privKeyPem.LoadPemFile(CarpetaArchivoPFX + "pruebak.pem");
                if (!success)
                {
                    Error = "No se pudo cargar el archivo de Llave Privada PEM.";
                    ArchivoPfx = null;
                    return;
                }
                success = certPem.SetPrivateKey(privKeyPem);
                if (!success)
                {
                    Error = "La llave privada no fue creada para este certificado.";
                    ArchivoPfx = null;
                    return;
                }
                // The third argument asks Chilkat to include the certificate chain in the PFX.
                success = certPem.ExportToPfxFile(CarpetaArchivoPFX + "prueba.pfx", Contrasena, true);
                if (!success)
                {
                    Error = "No se pudo crear el archivo pfx.";
                    ArchivoPfx = null;
                    return;
                }

                //*** Creamos el archivo PFX
                 FileStream PfxFileStream = new FileStream(CarpetaArchivoPFX + "prueba.pfx", FileMode.Open, FileAccess.Read);
                byte[] fileBytesPfx = new byte[PfxFileStream.Length];
                PfxFileStream.Read(fileBytesPfx, 0, fileBytesPfx.Length);
                ArchivoPfx = fileBytesPfx;

                //leemos el certificado pem
                byte[] fileBytesCER = File.ReadAllBytes(CarpetaArchivoPFX + "pruebac.pem");
                // CerPEM and KeyPEM hold the PEM files' bytes encoded in base64, not the PEM text
                // itself.
                CerPEM = Convert.ToBase64String(fileBytesCER);

                //leemos la llave pem
                byte[] fileBytesKEY = File.ReadAllBytes(CarpetaArchivoPFX + "pruebar.pem");
                KeyPEM = Convert.ToBase64String(fileBytesKEY);

                PfxFileStream.Dispose();
                PfxFileStream.Close();

            }
            catch (Exception ex)
            {
                // Any exception, such as a missing company row or a DBNull certificate, clears the
                // PFX and password. The message then asks the user to reload the certificate.
                ArchivoPfx = null;
                Contrasena = "";
                Error = "No se encontro el cerficado, vuelva a cargar su Certificado de Sellos Digitales.  " + ex.Message;
            }
            finally
            {
                try
                {
                    File.Delete(CarpetaArchivoPFX + "pruebak.pem");
                    File.Delete(CarpetaArchivoPFX + "pruebar.pem");
                    File.Delete(CarpetaArchivoPFX + "pruebac.pem");
                    File.Delete(CarpetaArchivoPFX + "prueba.pfx");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Builds only a PFX, directly from the DER certificate and the decrypted key without a PEM
        /// round trip, exported without the chain. The temporary file is deleted after it is read
        /// back.
        /// </summary>
        private void CrearCertificadoCancelacion(out string Error, string IdEmisor, out byte[] ArchivoPfx, out string Contrasena
           , string FolioDocumento, string CodigoEmpresa)
        {

            Error = "";
            DataRow FilaEmpresa;

            byte[] ArchivoCer, ArchivoKey;

            // The temporary name is IdEmisor followed by prueba.pfx under the /pfx/ folder.
            string CarpetaArchivoPFX = System.Web.HttpContext.Current.Server.MapPath(@"/pfx/") + IdEmisor;

            try
            {
                //** Leemos el certificado digital
                clsEmpresas clsEmpresas = new clsEmpresas();
                clsAccesoDatos clsAccesoDatos = new clsAccesoDatos();

                FilaEmpresa = clsEmpresas.Seleccionar(IdEmisor,CodigoEmpresa).Rows[0];
                Contrasena = FilaEmpresa["ContrasenaCertificado"].ToString();
                Contrasena = clsAccesoDatos.DesEncriptar(Contrasena);

                ArchivoCer = (byte[])FilaEmpresa["CertificadoDigital"];
                ArchivoKey = (byte[])FilaEmpresa["ClavePrivada"];

                Chilkat.Cert cert = new Chilkat.Cert();
                Chilkat.PrivateKey privKey = new Chilkat.PrivateKey();

                bool success = cert.LoadFromBinary(ArchivoCer);
                if (!success)
                {
                    Error = "No se pudo abrir el archivo certificado.";
                    ArchivoPfx = null;
                    return;
                }
                success = privKey.LoadPkcs8Encrypted(ArchivoKey, Contrasena);
                if (!success)
                {
                    Error = "No se pudo abrir archivo KEY o contraseña invalida.";
                    ArchivoPfx = null;
                    return;
                }
                success = cert.SetPrivateKey(privKey);
                if (!success)
                {
                    Error = "La llave privada no fue creada para este certificado.";
                    ArchivoPfx = null;
                    return;
                }

                success = cert.ExportToPfxFile(CarpetaArchivoPFX + "prueba.pfx", Contrasena, false);
                if (!success)
                {
                    Error = "No se pudo crear el archivo pfx.";
                    ArchivoPfx = null;
                    return;
                }

                //* cargamos el archivo PFX que acaba de salvar.
                FileStream PfxFileStream = new FileStream(CarpetaArchivoPFX + "prueba.pfx", FileMode.Open, FileAccess.Read);              
                byte[] fileBytesPfx = new byte[PfxFileStream.Length];
                PfxFileStream.Read(fileBytesPfx, 0, fileBytesPfx.Length);
                ArchivoPfx = fileBytesPfx;
                PfxFileStream.Dispose();
                PfxFileStream.Close();

                //Borramos el archivo temporal
                try
                {
                    File.Delete(CarpetaArchivoPFX + "prueba.pfx");
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                ArchivoPfx = null;
                Contrasena = "";
                Error = "No se encontro el cerficado, vuelva a cargar su Certificado de Sellos Digitales.  " + ex.Message;
            }
        }
        /// <summary>
        /// Decodes base64 text to bytes; invalid input returns null with the exception message in
        /// Error.
        /// </summary>
        private byte[] DeserializarXML(out string Error, string Serializado)
        {
            Error = "";
            byte[] BytesOriginal = null;

            try
            {
                BytesOriginal = Convert.FromBase64String(Serializado);

            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }
            return BytesOriginal;
        }
        /// <summary>
        /// Builds the unsigned cancellation request: a Cancelacion root in the
        /// cancelacfd.sat.gob.mx namespace, with the current local time as Fecha, the emitter RFC,
        /// and a Folios element holding one UUID. sellar_XML_Cancelacion signs this text.
        /// </summary>
        private string crear_cabecera_XML_cancelacion(string strRFC, string uuid)
        {
            string FoliosXml = "";
            string CancelacionXml = "";

            //Validamos el tamaño del RFC
            if (!(strRFC.Length == 12 || strRFC.Length == 13))
            {
                CancelacionXml = "Error: El tamaño del RFC es incorrecto";
            }

            FoliosXml += "<Folios>";
            FoliosXml += @"<UUID>" + uuid + "</UUID>";
            FoliosXml += "</Folios>";

            CancelacionXml = @"<Cancelacion xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" Fecha=""" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + @""" RfcEmisor=""" + strRFC + @""" xmlns=""http://cancelacfd.sat.gob.mx"">" + FoliosXml + @"</Cancelacion>";
            return CancelacionXml;

        }

        /// <summary>
        /// Serializes a serializable object with BinaryFormatter and returns it as base64. On
        /// failure the result is empty and Error holds the message; the stream is disposed either
        /// way.
        /// </summary>
        public string Serializacion(out string Error, object Objeto)
        {
            Error = "";
            //Estancia de la Clase de Formateo y uso de Binarios
            BinaryFormatter binaryFmt = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            string Serializado = "";
            try
            {
                binaryFmt.Serialize(stream, Objeto);
                stream.Position = 0;
                Serializado = Convert.ToBase64String(stream.ToArray());

            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }
            finally
            {
                stream.Dispose();
                stream.Close();
            }
            return Serializado;
        }
        /// <summary>
        /// Returns "Gravado" as soon as an active line's article has a transferred tax whose
        /// application type is not "Exento", otherwise an empty string. It consults the article tax
        /// setup in articulosimpuestos rather than the per-document tax rows. An invalid table name
        /// returns empty without a query.
        /// </summary>
        public string ExisteGravado(string FolioDocumento, string Documento, string CodigoEmpresa)
        {
            string Error = "";
            clsAccesoDatos clsAccesoDatos = new clsAccesoDatos();

            string Gravado = "";
            DataTable dtImpuestos = new DataTable();

            if (!NombreTablaValido(Documento)) return Gravado;

            dtImpuestos = clsAccesoDatos.RegistroConsultado(out Error, "SELECT i.TipoAplicacion AS Gravado FROM [Tabla]desglose" + Documento + " d INNER JOIN [Tabla]articulosimpuestos a ON d.CodigoArticulo=a.CodigoArticulo INNER JOIN [Tabla]impuestos i ON a.CodigoImpuesto=i.Codigo WHERE d.FolioDocumento='" + TextoSql(FolioDocumento) + "' AND d.Estado='Activo'  AND i.TipoImpuesto='Trasladado'",CodigoEmpresa);
            for (int i = 0; i < dtImpuestos.Rows.Count; i++)
            {
                if (dtImpuestos.Rows[i]["Gravado"].ToString() != "Exento")
                {
                    Gravado = "Gravado";

                    return Gravado;
                }
            }
            return Gravado;
        }
        /// <summary>
        /// Converts a stored tax amount to the value the CFDI expects. With TipoAplicacion "Cuota"
        /// the amount is kept, so 1.5 stays "1.5"; any other type divides by 100, so 16 gives
        /// "0.16". Parsing and printing use the current culture, and an empty Monto throws.
        /// </summary>
        protected string TasaOCuota(string Monto, string TipoAplicacion)
        {
            double TasaOCuota = 0;

            double DMonto = Convert.ToDouble(Monto);

            if (TipoAplicacion == "Cuota") TasaOCuota = DMonto;
            else
            {
                TasaOCuota = DMonto / 100;
            }
            return TasaOCuota.ToString();
        }
        /// <summary>
        /// Same BinaryFormatter-to-base64 conversion as Serializacion, but any failure is swallowed
        /// and an empty string is returned.
        /// </summary>
        protected string Base64(object Dato)
        {
            string Serializado = "";
            BinaryFormatter b = new BinaryFormatter();
            MemoryStream s = new MemoryStream();
            try
            {
                b.Serialize(s, Dato);
                s.Position = 0;
                Serializado = Convert.ToBase64String(s.ToArray());

            }
            catch (Exception)
            {
            }
            finally
            {
                s.Dispose();
                s.Close();
            }
            return Serializado;
        }
        /// <summary>
        /// Doubles single quotes in values placed inside SQL string literals, so O'Neil becomes
        /// O''Neil. Null returns null.
        /// </summary>
        private static string TextoSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
        /// <summary>
        /// Accepts only letters, digits and underscores as judged by char.IsLetterOrDigit, so
        /// accented letters pass while a space, quote, dot or semicolon rejects the name. Null and
        /// the empty string both return true.
        /// </summary>
        private static bool NombreTablaValido(string nombre)
        {
            if (nombre == null) return true;
            foreach (char c in nombre)
            {
                if (!char.IsLetterOrDigit(c) && c != '_') return false;
            }
            return true;
        }
        #endregion
    }
}
