/*
 * Assembles the data behind printed documents and provides the database helpers used across the
 * class. DatosReporte gathers company, document, tax, line-item and stored-XML tables into one
 * DataSet, adds a QR image built by GeneraCBBQR and a one-row print-settings table; CrearPDF
 * renders a LocalReport to PDF, CrearXml returns the stored XML bytes and ComprimirArchivos zips
 * the two. DatosEmpresa must run first: it sets NombreBD, which ConexionBD splices into the
 * company connection string, and Empresa, which replaces the [Tabla] placeholder in every query
 * sent through RegistroConsultado, RegistroModificado, InsertarArchivo, DatoTablas and
 * DatoConfiguracion. Several methods also share the Instruccion field to hold their SQL text.
 * CantidadEnLetra, NumeroAtexto and Formato turn amounts into Spanish words and fixed decimal
 * strings.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Mvc;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.ServiceModel;
using System.Text;
using System.Data;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Imaging;
using ThoughtWorks.QRCode.Codec;
using Ionic.Zip;
using Microsoft.Reporting.WebForms;
using System.Data.Sql;

namespace DrasaLor.clsSelvenix
{
    public partial class clsServicioTimbrado : System.Web.UI.Page
    {
        /// <summary>
        /// Builds the DataSet a report binds to, with table names chosen by the document type and
        /// TipoImpresion. Problems are reported through Error instead of exceptions, and several
        /// paths return early, so the caller must check Error before rendering. The tables added
        /// depend on the path: the acuse path returns only tables parsed from the acuse XML plus
        /// Cliente, while the normal path returns dtsEmpresa, the document tables, XML tables and
        /// dtsConfigImpresion.
        /// </summary>
        protected DataSet DatosReporte(out string Error, string Registro, string Documento, string TipoImpresion, string CodigoEmpresa)
        {
            DataSet dtsDatosReporte = new DataSet();

            Error = "";
            string connStr = System.Configuration.ConfigurationManager.ConnectionStrings["connBDopravy01"].ConnectionString;
            string sConn = ConexionBD();
            string cptaClasificacionEquiposLbl = DatoConfiguracion("ClasificacionEquipos");

            // The ClasificacionEquipos configuration value is added as a constant column on every
            // company row, so the report reads it next to the company fields.
            string Instruccion = "SELECT *, '" + TextoSQL(cptaClasificacionEquiposLbl) + "' AS ClasificacionEquipos FROM empresas WHERE Codigo='" + TextoSQL(CodigoEmpresa) + "'";
            SqlDataAdapter miAdaptador = new SqlDataAdapter(Instruccion, sConn);

            // This query uses sConn, the company database from ConexionBD, and names the empresas
            // table without the [Tabla] prefix.
            miAdaptador.Fill(dtsDatosReporte, "dtsEmpresa");
            // The cancellation-acknowledgement path reads the stored AcuseXml instead of the
            // document tables.
            if (TipoImpresion == "acusecancelacion")
            {
                DataTable dtbAcuse = new DataTable();
                DataSet dtsAcuse = new DataSet();
                try
                {
                    // Each document type keeps its CFDI row under a different folio column;
                    // CobroCfdi uses the separate cfdiemitidoscobros table. For any other
                    // Documento, dtbAcuse stays an empty table and the Rows[0] read below throws
                    // into the catch.
                    if (Documento == "FacturaCliente")
                        dtbAcuse = RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidos WHERE FolioFactura='" + TextoSQL(Registro) + "'");
                    else if ((Documento == "CreditoCliente") || (Documento == "creditocliente"))
                        dtbAcuse = RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidos WHERE FolioCredito='" + TextoSQL(Registro) + "'");
                    else if (Documento == "DocumentoNomina")
                        dtbAcuse = RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidos WHERE FolioNomina='" + TextoSQL(Registro) + "'");
                    else if (Documento == "CobroCfdi")
                        dtbAcuse = RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidoscobros WHERE FolioFactura='" + TextoSQL(Registro) + "'");

                    // Throws when no row matched or AcuseXml is DBNull; both end in the catch,
                    // which records the message in Error.
                    byte[] Buffer = (byte[])dtbAcuse.Rows[0]["AcuseXml"];

                    MemoryStream stmXpath = new MemoryStream(Buffer);
                    dtsAcuse.Clear();
                    dtsAcuse.Dispose();
                    // ReadXml turns each XML element into a table of the same name, so the acuse's
                    // structure decides the table names the report sees.
                    dtsAcuse.ReadXml(stmXpath);
                    stmXpath.Dispose();
                    stmXpath.Close();

                    // Cliente is built by hand because the acuse XML carries no receptor name; the
                    // report gets it from this one-row table.
                    dtsAcuse.Tables.Add("Cliente");

                    dtsAcuse.Tables["Cliente"].Columns.Add("RazonSocialReceptor", typeof(string));
                    dtsAcuse.Tables["Cliente"].Columns.Add("RfcReceptor", typeof(string));
                    dtsAcuse.Tables["Cliente"].Columns.Add("Serie", typeof(string));
                    dtsAcuse.Tables["Cliente"].Columns.Add("Folio", typeof(string));

                    // Both values come from documento<Documento>; DatoTablas returns an empty
                    // string on no match, so the client lookup below then finds no row and Rows[0]
                    // throws into the catch.
                    string Sucursal = DatoTablas("SELECT SucursalFacturacion FROM [Tabla]documento" + Documento + " WHERE Folio='" + TextoSQL(Registro) + "'");
                    string RFC = DatoTablas("SELECT ReceptorFacturacion FROM [Tabla]documento" + Documento + " WHERE Folio='" + TextoSQL(Registro) + "'");

                    dtbAcuse = RegistroConsultado(out Error,"SELECT RazonSocial,Rfc FROM [Tabla]clientesdireccion WHERE Sucursal='" + TextoSQL(Sucursal) + "' AND CodigoCliente='" + TextoSQL(RFC) + "'");

                    DataTable dtbDtosCliente = dtsAcuse.Tables["Cliente"];
                    DataRow drwDtosCliente = dtbDtosCliente.NewRow();

                    drwDtosCliente["RazonSocialReceptor"] = dtbAcuse.Rows[0]["RazonSocial"].ToString();
                    drwDtosCliente["RfcReceptor"] = dtbAcuse.Rows[0]["Rfc"].ToString();
                    // Serie receives the folio passed in as Registro, and Folio is left empty.
                    drwDtosCliente["Serie"] = Registro;
                    drwDtosCliente["Folio"] = "";

                    dtbDtosCliente.Rows.Add(drwDtosCliente);

                    // The acuse dataset replaces the one that held dtsEmpresa, and returning here
                    // skips the print-settings table.
                    dtsDatosReporte = dtsAcuse;
                    return dtsDatosReporte;
                }
                catch (Exception e)
                {
                    // After a failure the method falls through to the print-settings step, so the
                    // caller gets dtsEmpresa and dtsConfigImpresion along with a non-empty Error.
                    Error = e.Message;
                }
            }
            else
            {
                if (Documento == "CobroCfdi")
                {
                    // Unlike the [Tabla] queries, these table names are built from CodigoEmpresa
                    // plus a suffix and bracket-quoted by NombreTabla; for example CodigoEmpresa
                    // "E01" gives [E01cobroscfdi].
                    string Instruccion2 = "SELECT * FROM " + NombreTabla(CodigoEmpresa + "cobroscfdi") + " cc INNER JOIN " + NombreTabla(CodigoEmpresa + "cfdiemitidoscobros") + " ce ON cc.FolioCobroCfdi=ce.FolioFactura WHERE ce.FolioFactura ='" + TextoSQL(Registro) + "'";
                    SqlDataAdapter miAdaptadorOrigen2 = new SqlDataAdapter(Instruccion2, sConn);

                    miAdaptadorOrigen2.Fill(dtsDatosReporte, "dtsCfdi");
                    // Returning here skips the QR image and dtsConfigImpresion; only dtsEmpresa
                    // and the empty dtsCfdi reach the caller.
                    if (dtsDatosReporte.Tables["dtsCfdi"].Rows.Count == 0)
                    {
                        Error = "Folio de documento no encontrado";
                        return dtsDatosReporte;
                        
                    }

                    DataSet dtsCfdi = new DataSet();
                    // With no stored XML this path adds no XML tables at all.
                    if (dtsDatosReporte.Tables["dtsCfdi"].Rows[0]["CfdiXml"] != DBNull.Value)
                    {

                        byte[] Buffer2 = (byte[])dtsDatosReporte.Tables["dtsCfdi"].Rows[0]["CfdiXml"];
                        MemoryStream stmXpath2 = new MemoryStream(Buffer2);
                        dtsCfdi.Clear();
                        dtsCfdi.ReadXml(stmXpath2);

                        stmXpath2.Dispose();
                        stmXpath2.Close();

                        // Copy is needed because a DataTable can belong to only one DataSet; the
                        // copies carry the XML element names, such as Comprobante, Emisor and
                        // Receptor, which the QR step reads next.
                        foreach (DataTable _datatable in dtsCfdi.Tables)
                            dtsDatosReporte.Tables.Add(_datatable.Copy());

                        //Creamos la Imagen del Codigo QR
                        clsImprimirCFDI ImprimirCFDI = new clsImprimirCFDI();
                        System.Drawing.Image CBB;
                        // Requires the XML to have produced Emisor, Receptor and Comprobante
                        // tables with at least one row, and dtsCfdi to hold a UUID column.
                        GeneraCBBQR(out CBB, dtsDatosReporte.Tables["Emisor"].Rows[0]["Rfc"].ToString(), dtsDatosReporte.Tables["Receptor"].Rows[0]["Rfc"].ToString(), dtsDatosReporte.Tables["Comprobante"].Rows[0]["Total"].ToString(), dtsDatosReporte.Tables["dtsCfdi"].Rows[0]["UUID"].ToString());
                        // The image column is added after the XML tables are copied, since ReadXml
                        // creates only columns found in the XML.
                        dtsDatosReporte.Tables["Comprobante"].Columns.Add("CBBQR", typeof(System.Byte[]));
                        // Error is overwritten here by the out value of ImageToByte.
                        dtsDatosReporte.Tables["Comprobante"].Rows[0]["CBBQR"] = ImprimirCFDI.ImageToByte(out Error, CBB);
                        CBB.Dispose();
                    }
                }

                else if ((Documento == "FacturaCliente") || (Documento == "CreditoCliente"))
                {
                    // The client's phone columns are aliased so they stay distinct from any
                    // same-named column returned by the *; the LEFT JOIN keeps the document when
                    // no address row matches its billing branch.
                    string Instruccion2 = "SELECT P.Telefono AS TelCliente, P.Celular AS CelCliente,* FROM " + NombreTabla(CodigoEmpresa + "documento" + Documento) + " C INNER JOIN " + NombreTabla(CodigoEmpresa + "clientes") + " P ON P.Codigo = C.ReceptorFacturacion LEFT JOIN " + NombreTabla(CodigoEmpresa + "clientesdireccion") + " D ON D.CodigoCliente=P.Codigo AND D.Sucursal = C.SucursalFacturacion  WHERE Folio='" + TextoSQL(Registro) + "' ";
                    SqlDataAdapter miAdaptadorOrigen2 = new SqlDataAdapter(Instruccion2, sConn);

                    miAdaptadorOrigen2.Fill(dtsDatosReporte, "dtsDocumento");

                    // Taxes and local taxes are filled as separate tables, keyed by
                    // FolioDocumento.
                    string Instruccion3 = "SELECT * FROM " + NombreTabla(CodigoEmpresa + "impuestos" + Documento) + " WHERE FolioDocumento = '" + TextoSQL(Registro) + "'";
                    SqlDataAdapter miAdaptadorOrigen3 = new SqlDataAdapter(Instruccion3, ConexionBD());

                    miAdaptadorOrigen3.Fill(dtsDatosReporte, "dtsImpuestos");

                    string Instruccion3a = "SELECT * FROM " + NombreTabla(CodigoEmpresa + "impuestoslocalesemitidos") + " WHERE FolioDocumento = '" + TextoSQL(Registro) + "'";
                    SqlDataAdapter miAdaptadorOrigen3a = new SqlDataAdapter(Instruccion3a, ConexionBD());

                    miAdaptadorOrigen3a.Fill(dtsDatosReporte, "dtsImpuestosLocales");

                    // LEFT JOINs keep lines without an article or series, and a line repeats once
                    // per active series row; E.NumeroArticulo is aliased NoArticulo because V and
                    // E both carry NumeroArticulo. Only lines with an empty or Activo state are
                    // kept.
                    string Instruccion4 = "SELECT E.NumeroArticulo AS NoArticulo, * FROM " + NombreTabla(CodigoEmpresa + "desglose" + Documento) + " V LEFT JOIN " + NombreTabla(CodigoEmpresa + "articulos") + " A ON A.Codigo = V.CodigoArticulo LEFT JOIN " + NombreTabla(CodigoEmpresa + "series" + Documento) + " E ON E.CodigoArticulo = V.CodigoArticulo AND E.Estado = 'Activo' AND V.FolioDocumento = E.FolioDocumento AND V.NumeroArticulo = E.NumeroArticulo LEFT JOIN " + NombreTabla(CodigoEmpresa + "series") + " S ON S.CodigoArticulo = E.CodigoArticulo AND S.CodigoSerie = E.CodigoSerie   WHERE V.FolioDocumento = '" + TextoSQL(Registro) + "' AND (V.Estado = '' OR V.Estado = 'Activo')";
                    SqlDataAdapter miAdaptadorOrigen4 = new SqlDataAdapter(Instruccion4, ConexionBD());

                    miAdaptadorOrigen4.Fill(dtsDatosReporte, "dtsDesglose");

                    // Credit documents link to cfdiemitidos by FolioCredito, all others by
                    // FolioFactura.
                    string Instruccion5 = "";
                    if ((Documento == "CreditoCliente") || (Documento == "creditocliente"))
                        Instruccion5 = "SELECT * FROM " + NombreTabla(CodigoEmpresa + "cfdiemitidos") + " WHERE FolioCredito='" + TextoSQL(Registro) + "'";
                    else
                        Instruccion5 = "SELECT * FROM " + NombreTabla(CodigoEmpresa + "cfdiemitidos") + " WHERE FolioFactura='" + TextoSQL(Registro) + "'";
                    SqlDataAdapter miAdaptadorOrigen5 = new SqlDataAdapter(Instruccion5, sConn);

                    miAdaptadorOrigen5.Fill(dtsDatosReporte, "dtsCfdi");
                    // Returning here skips the XML tables and dtsConfigImpresion, but the
                    // document, tax and line tables are already filled.
                    if (dtsDatosReporte.Tables["dtsCfdi"].Rows.Count == 0)
                    {
                        Error = "Folio de documento no encontrado";
                        return dtsDatosReporte;
                       
                    }

                    DataSet dtsCfdi = new DataSet();
                    // Without stored XML the else branch adds empty placeholder tables instead.
                    if (dtsDatosReporte.Tables["dtsCfdi"].Rows[0]["CfdiXml"] != DBNull.Value)
                    {
                        
                        byte[] Buffer2 = (byte[])dtsDatosReporte.Tables["dtsCfdi"].Rows[0]["CfdiXml"];
                        MemoryStream stmXpath2 = new MemoryStream(Buffer2);
                        dtsCfdi.Clear();
                        dtsCfdi.ReadXml(stmXpath2);

                        stmXpath2.Dispose();
                        stmXpath2.Close();

                        foreach (DataTable _datatable in dtsCfdi.Tables)
                            dtsDatosReporte.Tables.Add(_datatable.Copy());

                        // The version is read from the database row, not from the parsed XML.
                        if (dtsDatosReporte.Tables["dtsCfdi"].Rows[0]["Version"].ToString() == "3.2")
                        {
                            try
                            {
                                //Si es un CFDI 3.2 se anexan los campos correspondientes
                                dtsDatosReporte.Tables["dtsCfdi"].Rows[0]["SelloSat"] = dtsDatosReporte.Tables["TimbreFiscalDigital"].Rows[0]["SelloSat"];
                                dtsDatosReporte.Tables["dtsCfdi"].Rows[0]["NoCertificadoSAT"] = dtsDatosReporte.Tables["TimbreFiscalDigital"].Rows[0]["NoCertificadoSAT"];
                            }
                            catch { }
                            // Tables.Add throws when a table with that name already exists, so the
                            // empty catch leaves any table parsed from the XML in place.
                            try
                            {
                                //Se crean las tablas vacias para que no se caiga el reporte
                                dtsDatosReporte.Tables.Add("Complemento");
                                dtsDatosReporte.Tables.Add("TimbreFiscalDigital");
                            }
                            catch { }
                        }

                        //Creamos la Imagen del Codigo QR
                        clsImprimirCFDI ImprimirCFDI = new clsImprimirCFDI();
                        System.Drawing.Image CBB;
                        GeneraCBBQR(out CBB, dtsDatosReporte.Tables["Emisor"].Rows[0]["Rfc"].ToString(), dtsDatosReporte.Tables["Receptor"].Rows[0]["Rfc"].ToString(), dtsDatosReporte.Tables["Comprobante"].Rows[0]["Total"].ToString(), dtsDatosReporte.Tables["dtsCfdi"].Rows[0]["UUID"].ToString());
                        dtsDatosReporte.Tables["Comprobante"].Columns.Add("CBBQR", typeof(System.Byte[]));
                        dtsDatosReporte.Tables["Comprobante"].Rows[0]["CBBQR"] = ImprimirCFDI.ImageToByte(out Error, CBB);                        
                        CBB.Dispose();
                    }
                    else 
                    {
                        // Empty tables with these names let a report that binds to them find every
                        // data source even when no XML is stored; they have no columns or rows.
                        dtsDatosReporte.Tables.Add("Comprobante");                        
                        dtsDatosReporte.Tables.Add("Emisor");
                        dtsDatosReporte.Tables.Add("Receptor");

                        dtsDatosReporte.Tables.Add("Conceptos");
                        dtsDatosReporte.Tables.Add("Concepto");

                        dtsDatosReporte.Tables.Add("Impuestos");

                        dtsDatosReporte.Tables.Add("Traslados");
                        dtsDatosReporte.Tables.Add("Traslado");

                        dtsDatosReporte.Tables.Add("Complemento");
                        dtsDatosReporte.Tables.Add("TimbreFiscalDigital");
                    }
                }
            }

            DataTable dtbRptImpresion = new DataTable();
            //*****************Datos de la Impresion
            string ErrorImpresion;
            // Collects this document type's print settings whose Dato contains Impresion; [Tabla]
            // becomes the Empresa prefix inside RegistroConsultado.
            dtbRptImpresion = RegistroConsultado(out ErrorImpresion, "SELECT Dato,Valor FROM [Tabla]configuraciones WHERE Descripcion='Impresion' AND Referencia='" + TextoSQL(Documento) + "' AND Dato LIKE'%Impresion%'");
            // An earlier error takes precedence, so ErrorImpresion is reported only when nothing
            // failed before.
            if (Error == "") Error = ErrorImpresion;

            // A one-row table whose eight string columns hold the known print settings by name.
            DataTable dtsConfiguracionImp = new DataTable("dtsConfigImpresion");
            dtsConfiguracionImp.Columns.Add("ImpresionPagare");
            dtsConfiguracionImp.Columns.Add("ImpresionMostrarEspacioDesglose");
            dtsConfiguracionImp.Columns.Add("ImpresionTitulo");
            dtsConfiguracionImp.Columns.Add("ImpresionOpcional1");
            dtsConfiguracionImp.Columns.Add("ImpresionOpcional2");
            dtsConfiguracionImp.Columns.Add("ImpresionOpcional3");
            dtsConfiguracionImp.Columns.Add("ImpresionOpcional4");
            dtsConfiguracionImp.Columns.Add("ImpresionOpcional5");

            DataRow drwImpresion = dtsConfiguracionImp.NewRow();

            // Each known Dato fills its column; unknown Dato values are ignored, a repeated Dato
            // keeps its last value, and a setting never found stays DBNull.
            for (int i = 0; i < dtbRptImpresion.Rows.Count; i++)
            {
                if (dtbRptImpresion.Rows[i]["Dato"].ToString() == "ImpresionPagare") drwImpresion["ImpresionPagare"] = dtbRptImpresion.Rows[i]["Valor"].ToString();
                if (dtbRptImpresion.Rows[i]["Dato"].ToString() == "ImpresionMostrarEspacioDesglose") drwImpresion["ImpresionMostrarEspacioDesglose"] = dtbRptImpresion.Rows[i]["Valor"].ToString();
                if (dtbRptImpresion.Rows[i]["Dato"].ToString() == "ImpresionTitulo") drwImpresion["ImpresionTitulo"] = dtbRptImpresion.Rows[i]["Valor"].ToString();
                if (dtbRptImpresion.Rows[i]["Dato"].ToString() == "ImpresionOpcional1") drwImpresion["ImpresionOpcional1"] = dtbRptImpresion.Rows[i]["Valor"].ToString();
                if (dtbRptImpresion.Rows[i]["Dato"].ToString() == "ImpresionOpcional2") drwImpresion["ImpresionOpcional2"] = dtbRptImpresion.Rows[i]["Valor"].ToString();
                if (dtbRptImpresion.Rows[i]["Dato"].ToString() == "ImpresionOpcional3") drwImpresion["ImpresionOpcional3"] = dtbRptImpresion.Rows[i]["Valor"].ToString();
                if (dtbRptImpresion.Rows[i]["Dato"].ToString() == "ImpresionOpcional4") drwImpresion["ImpresionOpcional4"] = dtbRptImpresion.Rows[i]["Valor"].ToString();
                if (dtbRptImpresion.Rows[i]["Dato"].ToString() == "ImpresionOpcional5") drwImpresion["ImpresionOpcional5"] = dtbRptImpresion.Rows[i]["Valor"].ToString();
            }
            // The row is added even when no settings were found, so the report always sees exactly
            // one row.
            dtsConfiguracionImp.Rows.Add(drwImpresion);
            dtsDatosReporte.Tables.Add(dtsConfiguracionImp);

            return dtsDatosReporte;
        }


        //*******************************************************************
        // Funciones del formato de impresion

        public void GeneraCBBQR(out System.Drawing.Image Imagen, string RFCemisor, string RFCreceptor, string Total, string UUID)
        {
            try
            {
                Total = string.Format("{0:0000000000.000000}", Convert.ToDouble(Total));
                String CadenaCBBQR = "?re=" + RFCemisor + "&rr=" + RFCreceptor + "&tt=" + Total + "&id=" + UUID;
                QRCodeEncoder Encoder = new QRCodeEncoder();
                Encoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
                // Each QR module is drawn 9 pixels wide, and version 7 fixes the symbol at 45 by
                // 45 modules; byte mode with UTF-8 encodes the query string as is, with error
                // correction level M.
                Encoder.QRCodeScale = 9;
                Encoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
                Encoder.QRCodeVersion = 7;
                Imagen = Encoder.Encode(CadenaCBBQR, Encoding.UTF8);
            }
            catch
            {
                // Any failure yields a null image instead of an exception, so callers must handle
                // null.
                Imagen = null;
            }
        }

        /// <summary>
        /// Packs the PDF and XML streams into one zip archive and returns its bytes, or null with
        /// the message in Error.
        /// </summary>
        protected byte[] ComprimirArchivos(out string Error, MemoryStream memXml, MemoryStream memPdf, string NombreXml, string NombrePdf)
        {
            Error = "";

            try
            {
                MemoryStream memComprimido = new MemoryStream();
                using (ZipFile zip = new ZipFile())
                {
                    // The XML stream is rewound because it may have been written or read before;
                    // the PDF stream is added from its current position, and one from CrearPDF
                    // starts at 0.
                    memXml.Position = 0;
                    // Both streams must still be open when Save runs inside this using block,
                    // since the entries are built from them.
                    zip.AddEntry(NombrePdf, memPdf);
                    zip.AddEntry(NombreXml, memXml);
                    zip.Save(memComprimido);
                }
                // The saved archive is copied into an array after rewinding; a MemoryStream read
                // returns all requested bytes in one call.
                byte[] bytZip = new byte[memComprimido.Length];
                memComprimido.Position = 0;
                memComprimido.Read(bytZip, 0, (int)memComprimido.Length);
                return bytZip;
            }
            catch (Exception e)
            {
                Error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Renders the report to PDF bytes and wraps them in a new MemoryStream positioned at 0;
        /// rendering warnings are discarded.
        /// </summary>
        public MemoryStream CrearPDF(out string Error, LocalReport rptDocumento)
        {
            Warning[] Advertencia;
            string formato = "PDF";

            Error = "";

            try
            {
                string mimeType, encoding, fileNameExtension;
                string[] streams;

                MemoryStream pdfMemo = new MemoryStream();
                // An empty device-info string keeps the renderer's default PDF page settings.
                byte[] bytes = rptDocumento.Render(formato, "", out mimeType, out encoding, out fileNameExtension, out streams, out Advertencia);
                pdfMemo = new MemoryStream(bytes);

                return pdfMemo;
            }
            catch (Exception e)
            {
                // The inner exception is appended because rendering errors often carry their
                // detail there.
                Error = "Crear Pdf: " + e.Message + e.InnerException;

                return null;
            }
        }

        /// <summary>
        /// Returns the stored CfdiXml or AcuseXml bytes of a document as a stream, joined through
        /// the document, CFDI and client tables.
        /// </summary>
        public MemoryStream CrearXml(out string Error, string Registro, string NombreDocumento, string TipoXml)
        {
            try
            {
                //***********
                // Leer el XML

                if (NombreDocumento == "FacturaCliente")
                    Instruccion = "SELECT * FROM  [Tabla]documento" + NombreDocumento + " F INNER JOIN [Tabla]cfdiemitidos E ON E.FolioFactura = F.Folio INNER JOIN [Tabla]clientes C ON C.Codigo = F.ReceptorFacturacion LEFT JOIN [Tabla]clientesdireccion I ON I.Sucursal = F.SucursalFacturacion AND I.CodigoCliente=C.Codigo  WHERE F.Folio='" + TextoSQL(Registro) + "' ";
                else if ((NombreDocumento == "CreditoCliente") || (NombreDocumento == "creditocliente"))
                    Instruccion = "SELECT * FROM  [Tabla]documento" + NombreDocumento + " F INNER JOIN [Tabla]cfdiemitidos E ON E.FolioCredito = F.Folio INNER JOIN [Tabla]clientes C ON C.Codigo = F.ReceptorFacturacion LEFT JOIN [Tabla]clientesdireccion I ON I.Sucursal = F.SucursalFacturacion AND I.CodigoCliente=C.Codigo  WHERE F.Folio='" + TextoSQL(Registro) + "' ";
                else if (NombreDocumento == "CobroCfdi")
                    Instruccion = "SELECT * FROM [Tabla]documento" + NombreDocumento + " F INNER JOIN [Tabla]cfdiemitidoscobros E ON E.FolioFactura = F.Folio INNER JOIN [Tabla]clientes C ON c.Codigo = F.ReceptorFacturacion LEFT JOIN [Tabla]clientesdireccion I ON I.Sucursal = F.SucursalFacturacion AND I.CodigoCliente=C.Codigo WHERE F.Folio='" + TextoSQL(Registro) + "' ";
                else
                {
                    // Any other document type has no query, so nothing is read.
                    Error = "No se pudo crear el XML.";
                    return null;
                }


                // Rows[0] throws when the folio has no matching row, and the catch turns that into
                // the generic message.
                DataRow drwXml = RegistroConsultado(out Error, Instruccion).Rows[0];

                MemoryStream memXml = new MemoryStream();
                // A TipoXml other than Cfdi or Acuse returns an empty stream; a DBNull column
                // fails the cast and ends in the catch.
                if (TipoXml == "Cfdi")
                {
                    memXml = new MemoryStream((byte[])drwXml["CfdiXml"]);
                }
                else if (TipoXml == "Acuse")
                {
                    memXml = new MemoryStream((byte[])drwXml["AcuseXml"]);
                }

                return memXml;
            }
            catch
            {
                Error = "No se pudo crear el XML.";
                return null;
            }
        }



        /// <summary>
        /// Loads one joined invoice row for a folio; on failure drDocumento stays null and Error
        /// holds the message.
        /// </summary>
        public void SeleccionarDocumento(out string Error, string Folio, string Documento, out DataRow drDocumento)
        {
            Error = "";
            drDocumento = null;

            if (Documento == "FacturaCliente")
                Instruccion = "SELECT * FROM  [Tabla]documento" + Documento + " F INNER JOIN [Tabla]cfdiemitidos E ON E.FolioFactura = F.Folio INNER JOIN [Tabla]clientes C ON C.Codigo = F.ReceptorFacturacion LEFT JOIN [Tabla]clientesdireccion I ON I.Sucursal = F.SucursalFacturacion AND I.CodigoCliente=C.Codigo  WHERE F.Folio='" + TextoSQL(Folio) + "' ";

            try
            {
                // Rows[0] throws when nothing matched, which the catch records in Error.
                drDocumento = RegistroConsultado(out Error, Instruccion).Rows[0];
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
        }

        /// <summary>
        /// Authenticates a user against the general database and loads the company context every
        /// later query depends on: NombreBD for ConexionBD and Empresa for the [Tabla] placeholder.
        /// </summary>
        protected void DatosEmpresa(out string Error, string Usuario, string Contrasena, string CodigoEmpresa, bool EncriptarContrasena = true)
        {
            string ContrasenaFinal = Contrasena;
            // Stored passwords are compared after Encriptar unless the caller passes a value
            // already in stored form.
            if (EncriptarContrasena) ContrasenaFinal = Encriptar(Contrasena);
            Instruccion = "SELECT * FROM empresas E INNER JOIN usuarios U ON E.Codigo=U.CodigoEmpresa WHERE Contrasena='" + TextoSQL(ContrasenaFinal) + "' AND Usuario='" + TextoSQL(Usuario) + "' AND E.Estado='Activo' AND U.Estado='Activo'";
            // Runs on the general connection, so the empresas and usuarios tables are named
            // directly; both the company and the user must be Activo.
            dtbEmpresa = RegistroConsultadoGeneral(out Error, Instruccion);

            // Messages are appended to any database error, so Error begins with a space when the
            // query itself succeeded.
            if ((Error != "") || (dtbEmpresa.Rows.Count == 0))
            {
                Error = Error + " Nombre de usuario o contrasena incorrectos.";
            }
            else
            {
                // These fields come from the user's own company row; NombreBD changes the database
                // ConexionBD points to from here on.
                UsuarioAutenticado = dtbEmpresa.Rows[0]["Usuario"].ToString();
                NombreBD = dtbEmpresa.Rows[0]["NombreBD"].ToString();
                ServicioContratado = dtbEmpresa.Rows[0]["ServicioContratado"].ToString();
                DataTable dtbCodigoEmpresa = new DataTable();

                // Looked up through RegistroConsultado, so this runs against the company database
                // just selected by NombreBD.
                Instruccion = "SELECT * FROM empresas WHERE Codigo='" + TextoSQL(CodigoEmpresa) + "' AND Estado='Activo'";
                dtbCodigoEmpresa = RegistroConsultado(out Error, Instruccion);

                if ((Error != "") || (dtbCodigoEmpresa.Rows.Count == 0))
                {
                    Error = Error + " No existe una empresa con este código (" + CodigoEmpresa + ") o se encuentra inactiva.";
                }
                else
                {
                    Empresa = dtbCodigoEmpresa.Rows[0]["Codigo"].ToString();
                    // The certificate fields are read inside an empty catch, so a DBNull value
                    // leaves them with their previous values.
                    try
                    {
                        CertificadoDigital = (byte[])dtbCodigoEmpresa.Rows[0]["CertificadoDigital"];
                        ClavePrivada = (byte[])dtbCodigoEmpresa.Rows[0]["ClavePrivada"];
                        ContrasenaCertificado = dtbCodigoEmpresa.Rows[0]["ContrasenaCertificado"].ToString();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Returns the empresas row for a code, read through the company connection; any exception
        /// is rethrown with only its message.
        /// </summary>
        public DataTable SeleccionarEmpresa(string Codigo)
        {
            clsAccesoDatos accesoDatos = new clsAccesoDatos();
            Instruccion = "SELECT * FROM empresas WHERE Codigo = '" + TextoSQL(Codigo) + "'";
            try
            {
                string Error;
                return RegistroConsultado(out Error, Instruccion);
            }
            catch (System.Exception ex)
            {
                throw (new System.Exception(ex.Message));
            }
            finally
            {

            }
        }




        /// <summary>
        /// Runs a query on the company database after replacing [Tabla] with Empresa;
        /// TablaConsultada does the reading.
        /// </summary>
        protected DataTable RegistroConsultado(out string Error, string InstruccionSQL)
        {
            // Every occurrence is replaced, so "SELECT * FROM [Tabla]clientes" with Empresa "E01"
            // becomes "SELECT * FROM E01clientes".
            InstruccionSQL = InstruccionSQL.Replace("[Tabla]", Empresa);
            System.Data.SqlClient.SqlConnection cnnProAdmin = new System.Data.SqlClient.SqlConnection(ConexionBD());

            return TablaConsultada(out Error, InstruccionSQL, cnnProAdmin);
        }

        /// <summary>
        /// Runs a query on the general database; [Tabla] is not replaced here, so queries must name
        /// their tables directly.
        /// </summary>
        protected DataTable RegistroConsultadoGeneral(out string Error, string InstruccionSQL)
        {
            System.Data.SqlClient.SqlConnection cnnProAdmin = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["connBDopravy01"].ConnectionString);
            return TablaConsultada(out Error, InstruccionSQL, cnnProAdmin);
        }

        /// <summary>
        /// Runs an insert, update or delete on the company database. Only whether Tabla is empty
        /// matters: when it is not, the new identity value is returned as text; otherwise an empty
        /// string is returned. Failures set Error and also return an empty string.
        /// </summary>
        protected string RegistroModificado(out string Error, string InstruccionSQL, string Tabla = "")
        {
            Error = "";
            string ID = "";
            InstruccionSQL = InstruccionSQL.Replace("[Tabla]", Empresa);
            System.Data.SqlClient.SqlConnection ConexionBaseDatos = new System.Data.SqlClient.SqlConnection(ConexionBD());
            System.Data.SqlClient.SqlCommand Instruccion = new System.Data.SqlClient.SqlCommand(InstruccionSQL, ConexionBaseDatos);
            Instruccion.CommandType = CommandType.Text;
            try
            {
                ConexionBaseDatos.Open();
                if (Tabla != "")
                {
                    // SCOPE_IDENTITY reads the identity created in this same batch, for example
                    // "57"; when the statement inserted no identity row it is NULL, and
                    // Convert.ToString turns that into an empty string.
                    Instruccion.CommandText = InstruccionSQL + "; SELECT SCOPE_IDENTITY()";
                    ID = Convert.ToString(Instruccion.ExecuteScalar());
                }
                else
                    Instruccion.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
            finally
            {
                ConexionBaseDatos.Close();
                ConexionBaseDatos.Dispose();
                Instruccion.Dispose();
            }
            return ID;
        }

        /// <summary>
        /// Runs a statement that stores a byte array, returning true on success or false with the
        /// message in Error.
        /// </summary>
        protected bool InsertarArchivo(out string Error, string InstruccionSQL, byte[] Datos)
        {
            Error = "";
            InstruccionSQL = InstruccionSQL.Replace("[Tabla]", Empresa);
            System.Data.SqlClient.SqlConnection ConexionBaseDatos = new System.Data.SqlClient.SqlConnection(ConexionBD());
            System.Data.SqlClient.SqlCommand Instruccion = new System.Data.SqlClient.SqlCommand(InstruccionSQL, ConexionBaseDatos);
            Instruccion.CommandType = CommandType.Text;

            try
            {
                ConexionBaseDatos.Open();
                // The statement text must refer to the value as @Datos; SqlClient adds the @ to
                // the name given here.
                Instruccion.Parameters.AddWithValue("Datos", Datos);
                Instruccion.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                Error = e.Message;
                return false;
            }
            finally
            {
                ConexionBaseDatos.Close();
                ConexionBaseDatos.Dispose();
                Instruccion.Dispose();
            }
        }

        /// <summary>
        /// Returns the first column of the first row of a company-database query as text, or an
        /// empty string when there is no row or the query fails.
        /// </summary>
        protected string DatoTablas(string InstruccionSQL)
        {
            string Registro = "";
            InstruccionSQL = InstruccionSQL.Replace("[Tabla]", Empresa);
            SqlConnection ConexionBaseDatos = new SqlConnection(ConexionBD());
            SqlCommand Instruccion = new SqlCommand(InstruccionSQL, ConexionBaseDatos);
            Instruccion.CommandType = CommandType.Text;
            try
            {
                SqlDataAdapter TablaSQL = new SqlDataAdapter(Instruccion);
                DataTable Resultado = new DataTable();
                TablaSQL.Fill(Resultado);
                // Rows[0] throws on an empty result, which the catch turns into an empty string.
                Registro = Resultado.Rows[0][0].ToString();
            }
            catch
            {
                Registro = "";
            }
            finally
            {
                ConexionBaseDatos.Close();
                ConexionBaseDatos.Dispose();
                Instruccion.Dispose();
            }

            return Registro;
        }

        /// <summary>
        /// Same as DatoTablas but against the general database; [Tabla] is still replaced with
        /// Empresa.
        /// </summary>
        protected string DatoTablasGeneral(string InstruccionSQL)
        {
            string Registro = "";
            InstruccionSQL = InstruccionSQL.Replace("[Tabla]", Empresa);
            SqlConnection ConexionBaseDatos = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["connBDopravy01"].ConnectionString);
            SqlCommand Instruccion = new SqlCommand(InstruccionSQL, ConexionBaseDatos);
            Instruccion.CommandType = CommandType.Text;
            try
            {
                SqlDataAdapter TablaSQL = new SqlDataAdapter(Instruccion);
                DataTable Resultado = new DataTable();
                TablaSQL.Fill(Resultado);
                Registro = Resultado.Rows[0][0].ToString();
            }
            catch
            {
                Registro = "";
            }
            finally
            {
                ConexionBaseDatos.Close();
                ConexionBaseDatos.Dispose();
                Instruccion.Dispose();
            }

            return Registro;
        }

        /// <summary>
        /// Reads one setting from the configuraciones table, returning ValorPredeterminado when no
        /// row matches and an empty string on an exception.
        /// </summary>
        protected string DatoConfiguracion(string Campo, string ValorPredeterminado = "", string Condicion = "")
        {
            DataTable dtbDesglose;
            string Registro = "";
            string Error = "";
            string InstruccionSQL = "SELECT Valor FROM [Tabla]configuraciones WHERE Dato='" + TextoSQL(Campo) + "'";

            if (Condicion != "")
            {
                // Condicion is appended as raw SQL after AND, for example "Referencia='X'", so the
                // caller must build it already quoted.
                InstruccionSQL = InstruccionSQL + " AND " + Condicion;
            }

            try
            {
                // The first query only tests whether any row exists.
                dtbDesglose = RegistroConsultado(out Error, InstruccionSQL);
                if (dtbDesglose.Rows.Count == 0)
                    return ValorPredeterminado;

                // The same query runs a second time through DatoTablas to fetch the first row's
                // Valor.
                Registro = DatoTablas(InstruccionSQL);
                return Registro;
            }
            catch (Exception)
            {
                // An exception returns an empty string, not ValorPredeterminado.
                return "";
            }
        }

        /// <summary>
        /// Writes an amount in Spanish words with the cents as a fraction and a currency label
        /// picked by substring match, so "USD" or "EUR" anywhere in Moneda selects it and anything
        /// else means pesos.
        /// </summary>
        public string CantidadEnLetra(double Cantidad, string Moneda = "")
        {
            // The sign is dropped because NumeroAtexto expects a non-negative value.
            if (Cantidad < 0)
            {
                Cantidad = Cantidad * -1;
            }
            long EnteroNumero;
            double Decimales;
            EnteroNumero = (long)(Cantidad);
            // For 1234.45 the integer part is 1234 and Decimales is about 0.45; Formato gives
            // "0.45" and Substring(2, 2) takes "45", giving MIL DOSCIENTOS TREINTA Y CUATRO PESOS
            // 45/100 MXN.
            Decimales = (Cantidad - EnteroNumero);

            string CantidadTexto = NumeroAtexto(EnteroNumero);
            if (Moneda.Contains("USD"))
                CantidadTexto = CantidadTexto + " DOLARES " + Formato(Decimales, "Moneda").Substring(2, 2) + "/100 USD";
            else if (Moneda.Contains("EUR"))
                CantidadTexto = CantidadTexto + " EUROS " + Formato(Decimales, "Moneda").Substring(2, 2) + "/100 EUR";
            else
                CantidadTexto = CantidadTexto + " PESOS " + Formato(Decimales, "Moneda").Substring(2, 2) + "/100 MXN";

            return CantidadTexto;
        }

        /// <summary>
        /// Converts a non-negative integer to Spanish words by recursion: exact words for fixed
        /// values, and composition for the rest, splitting off hundreds, thousands and millions.
        /// Values at or above one trillion match no branch and return an empty string.
        /// </summary>
        protected string NumeroAtexto(long Entero)
        {
            string Numero = "";
            if (Entero == 0)
            {
                Numero = "CERO";
            }
            else if (Entero == 1)
            {
                Numero = "UN";
            }
            else if (Entero == 2)
            {
                Numero = "DOS";
            }
            else if (Entero == 3)
            {
                Numero = "TRES";
            }
            else if (Entero == 4)
            {
                Numero = "CUATRO";
            }
            else if (Entero == 5)
            {
                Numero = "CINCO";
            }
            else if (Entero == 6)
            {
                Numero = "SEIS";
            }
            else if (Entero == 7)
            {
                Numero = "SIETE";
            }
            else if (Entero == 8)
            {
                Numero = "OCHO";
            }
            else if (Entero == 9)
            {
                Numero = "NUEVE";
            }
            else if (Entero == 10)
            {
                Numero = "DIEZ";
            }
            else if (Entero == 11)
            {
                Numero = "ONCE";
            }
            else if (Entero == 12)
            {
                Numero = "DOCE";
            }
            else if (Entero == 13)
            {
                Numero = "TRECE";
            }
            else if (Entero == 14)
            {
                Numero = "CATORCE";
            }
            else if (Entero == 15)
            {
                Numero = "QUINCE";
            }
            else if (Entero < 20)
            {
                // Values from 16 to 19 join DIECI with the units word, so 17 becomes DIECISIETE.
                Numero = "DIECI" + NumeroAtexto(Entero - 10);
            }
            else if (Entero == 20)
            {
                Numero = "VEINTE";
            }
            else if (Entero < 30)
            {
                // Values from 21 to 29 join VEINTI with the units word, so 23 becomes VEINTITRES.
                Numero = "VEINTI" + NumeroAtexto(Entero - 20);
            }
            else if (Entero == 30)
            {
                Numero = "TREINTA";
            }
            else if (Entero == 40)
            {
                Numero = "CUARENTA";
            }
            else if (Entero == 50)
            {
                Numero = "CINCUENTA";
            }
            else if (Entero == 60)
            {
                Numero = "SESENTA";
            }
            else if (Entero == 70)
            {
                Numero = "SETENTA";
            }
            else if (Entero == 80)
            {
                Numero = "OCHENTA";
            }
            else if (Entero == 90)
            {
                Numero = "NOVENTA";
            }
            else if (Entero < 100)
            {
                // Other values below 100 split into tens and units joined by Y, so 47 becomes
                // CUARENTA Y SIETE.
                Numero = NumeroAtexto((Entero / 10) * 10) + " Y " + NumeroAtexto(Entero % 10);
            }
            else if (Entero == 100)
            {
                Numero = "CIEN";
            }
            else if (Entero < 200)
            {
                Numero = "CIENTO " + NumeroAtexto(Entero - 100);
            }
            else if (Entero == 200)
            {
                Numero = "DOSCIENTOS";
            }
            else if (Entero == 300)
            {
                Numero = "TRESCIENTOS";
            }
            else if (Entero == 400)
            {
                Numero = "CUATROCIENTOS";
            }
            else if (Entero == 500)
            {
                Numero = "QUINIENTOS";
            }
            else if (Entero == 600)
            {
                Numero = "SEISCIENTOS";
            }
            else if (Entero == 700)
            {
                Numero = "SETECIENTOS";
            }
            else if (Entero == 800)
            {
                Numero = "OCHOCIENTOS";
            }
            else if (Entero == 900)
            {
                Numero = "NOVECIENTOS";
            }
            else if (Entero < 1000)
            {
                // Hundreds above 200 split into the exact hundred and the remainder, so 234
                // becomes DOSCIENTOS TREINTA Y CUATRO.
                Numero = NumeroAtexto((Entero / 100) * 100) + " " + NumeroAtexto((Entero % 100));
            }
            else if (Entero == 1000)
            {
                Numero = "MIL";
            }
            else if (Entero < 2000)
            {
                // From 1001 to 1999 the word MIL stands alone, without UN before it.
                Numero = "MIL " + NumeroAtexto(Entero % 1000);
            }
            else if (Entero < 1000000)
            {
                // The thousands count is written first, so 25000 becomes VEINTICINCO MIL, and any
                // remainder is appended after a space.
                Numero = NumeroAtexto(Entero / 1000) + " MIL";
                if ((Entero % 1000) > 0)
                {
                    Numero = Numero + " " + NumeroAtexto(Entero % 1000);
                }
            }
            else if (Entero == 1000000)
            {
                // Exactly one million ends with DE so a following currency word reads naturally.
                Numero = "UN MILLON DE";
            }
            else if (Entero < 2000000)
            {
                Numero = "UN MILLON " + NumeroAtexto(Entero % 1000000);
            }
            else if (Entero < 1000000000000)
            {
                // The millions count comes first; with no remainder DE is appended, so 3000000
                // becomes TRES MILLONES DE.
                Numero = NumeroAtexto(Entero / 1000000) + " MILLONES ";
                if ((Entero - ((Entero / 1000000) * 1000000)) > 0)
                {
                    Numero = Numero + " " + NumeroAtexto(Entero - ((Entero / 1000000) * 1000000));
                }
                else Numero = Numero + "DE ";
            }
            return Numero;
        }

        /// <summary>
        /// Formats a number by type: Moneda with two decimals, Cantidad with none, Porcentaje with
        /// one, anything else with two. The current culture supplies the decimal separator.
        /// </summary>
        public string Formato(double Numero, string Tipo)
        {
            string Registro = "";
            if (Tipo == "Moneda")
                Registro = string.Format("{0:0.00}", Numero);
            else if (Tipo == "Cantidad")
                Registro = string.Format("{0:0}", Numero);
            else if (Tipo == "Porcentaje")
                Registro = string.Format("{0:0.0}", Numero);
            else
                Registro = string.Format("{0:0.00}", Numero);

            return Registro;
        }

        /// <summary>
        /// Formats the local date with the FormatoFecha setting; an empty setting falls back to the
        /// general date and time format.
        /// </summary>
        public string FechaActual()
        {
            return Fecha().ToString(DatoConfiguracion("FormatoFecha"));
        }

        /// <summary>
        /// Returns UTC shifted by the whole hours in the HorarioLocal setting, for example -6
        /// turning 18:00 UTC into 12:00; the Kind of the result stays Utc.
        /// </summary>
        public DateTime Fecha()
        {
            int HorarioLocal = 0;
            string HorarioConfigurado = "";
            HorarioConfigurado = DatoConfiguracion("HorarioLocal");
            // Convert.ToInt16 throws on a non-integer setting, and that is not caught here.
            if (HorarioConfigurado != "")
                HorarioLocal = Convert.ToInt16(HorarioConfigurado);
            return DateTime.UtcNow.AddHours(HorarioLocal);
        }

        /// <summary>
        /// Builds the company connection string by replacing every occurrence of the text NombreBD
        /// with the field set by DatosEmpresa.
        /// </summary>
        protected string ConexionBD()
        {
            string Conexion = System.Configuration.ConfigurationManager.ConnectionStrings["connBDempresa"].ConnectionString;
            Conexion = Conexion.Replace("NombreBD", NombreBD);
            return Conexion;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, so a'b becomes
        /// a''b; null becomes an empty string.
        /// </summary>
        protected string TextoSQL(string Valor)
        {
            if (Valor == null)
                return "";
            return Valor.Replace("'", "''");
        }

        /// <summary>
        /// Wraps a table name in brackets and doubles any closing bracket, so E01]x becomes
        /// [E01]]x]; null becomes [].
        /// </summary>
        private string NombreTabla(string Nombre)
        {
            return "[" + (Nombre ?? "").Replace("]", "]]") + "]";
        }
    }
}
