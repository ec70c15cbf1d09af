/*
 * Builds the printable reports for CFDI and related documents, then delivers them in one of three
 * ways: streamed to the HTTP response as PDF, Excel or a zip, or attached to SMTP mail.
 * DatosReporte gathers a DataSet for each document kind, and CrearLocalReport or LocalReporte
 * binds each of its tables by name as a report data source. CrearPDF, CrearXLS and CreaPdf render
 * the report, while CrearXml and CreaXml take XML bytes already stored with the document. The mail
 * methods split the recipient list on semicolons and send one message per address, clearing To and
 * the attachments between sends. Paths are mapped and output is written through
 * HttpContext.Current, so every member here needs an active web request.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data.SqlClient;
using System.IO;
using ThoughtWorks.QRCode.Codec;
using System.Drawing;
using System.Drawing.Imaging;
using Ionic.Zip;
using System.Net.Mail;
using System.Data;
using System.Configuration;
using Microsoft.Reporting.WebForms;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Derives from Page, but the members shown reach the request only through HttpContext.Current,
    /// never through the page's own Request or Response.
    /// </summary>
    public class clsImprimirCFDI : System.Web.UI.Page
    {
        /// <summary>
        /// Returns the mapped report path and its data without building a LocalReport. DatosReporte
        /// is called with its defaults, so Tipo, CodigoEmpresa, Rfc and Sucursal reach it empty.
        /// </summary>
        public void Reporte(out string Error,out string RutaRDLC,out DataSet Datos, string Registro, string Documento, string TipoImpresion, string EstadoDocumento)
        {
            Error = "";

            // Any print type containing acusecancelacion switches DatosReporte to its
            // acknowledgment branch, whatever state the caller passed.
            if (TipoImpresion.Contains("acusecancelacion"))
                EstadoDocumento = "AcuseCancelacion";

            // The print type is mapped as given, with no .rdlc extension added. CrearLocalReport
            // appends one.
            RutaRDLC = HttpContext.Current.Server.MapPath("impresiones\\" + TipoImpresion);

            Datos = DatosReporte(out Error, Registro, Documento, EstadoDocumento);
        }
        /// <summary>
        /// Gathers the data first and only then picks the report file. If DatosReporte reports an
        /// error, it returns an empty LocalReport with no path or data sources, and Error tells the
        /// caller not to render it.
        /// </summary>
        public LocalReport CrearLocalReport(out string Error, string Registro, string Documento, string TipoImpresion, string EstadoDocumento, string CodigoEmpresa)
        {
            Error = "";

            if (TipoImpresion.Contains("acusecancelacion"))
                EstadoDocumento = "AcuseCancelacion";

            LocalReport LocalReport1 = new LocalReport();
            DataSet Datos = new DataSet();

            // The company code is passed through here, so DatosReporte can load the company row
            // and prefix table names with it.
            Datos = DatosReporte(out Error, Registro, Documento, EstadoDocumento, "", CodigoEmpresa);
            if (Error != "")
                return LocalReport1;

            // For example, a print type of facturacfdi maps to impresiones\facturacfdi.rdlc under
            // the current request's folder.
            string RutaRDLC = HttpContext.Current.Server.MapPath("impresiones\\" + TipoImpresion + ".rdlc");

            // When the page runs under a Documentos folder, that segment is removed, so the report
            // is looked up in the impresiones folder one level up.
            if (RutaRDLC.Contains("Documentos"))
                RutaRDLC = RutaRDLC.Replace("Documentos\\", "");

            // An acknowledgment needs receiver data that the acknowledgment XML does not carry, so
            // a Cliente table is built by hand for the report.
            if (TipoImpresion.Contains("acusecancelacion"))
            {

                clsAccesoDatos Funcion = new clsAccesoDatos();
                // The column names below must match the fields the acknowledgment report reads
                // from its Cliente data source.
                Datos.Tables.Add("Cliente");
                Datos.Tables["Cliente"].Columns.Add("RazonSocialReceptor", typeof(string));
                Datos.Tables["Cliente"].Columns.Add("RfcReceptor", typeof(string));
                Datos.Tables["Cliente"].Columns.Add("Serie", typeof(string));
                Datos.Tables["Cliente"].Columns.Add("Folio", typeof(string));

                DataTable RfcCliente = new DataTable();
                // The sucursal and receiver code from the document header together find the
                // client's address row. TextoSql doubles any quote in the folio before it goes
                // into the SQL text.
                string Sucursal = Funcion.DatoTablas("SELECT SucursalFacturacion FROM [Tabla]documento" + Documento + " WHERE Folio='" + TextoSql(Registro) + "'", CodigoEmpresa);
                string ReceptorFacturacion = Funcion.DatoTablas("SELECT ReceptorFacturacion FROM [Tabla]documento" + Documento + " WHERE Folio='" + TextoSql(Registro) + "'", CodigoEmpresa);

                // Looks up the receiver's business name and RFC in the client address table for
                // that sucursal and client code.
                RfcCliente = Funcion.RegistroConsultado(out Error, "SELECT RazonSocial,Rfc FROM [Tabla]clientesdireccion WHERE Sucursal='" + TextoSql(Sucursal) + "' AND CodigoCliente='" + TextoSql(ReceptorFacturacion) + "'", CodigoEmpresa);

                DataTable dtCliente = Datos.Tables["Cliente"];
                DataRow rowCliente = dtCliente.NewRow();

                // Expects at least one matching address row. Rows[0] throws when the query returns
                // none, and nothing here catches it.
                rowCliente["RazonSocialReceptor"] = RfcCliente.Rows[0]["RazonSocial"].ToString();
                rowCliente["RfcReceptor"] = RfcCliente.Rows[0]["Rfc"].ToString();
                rowCliente["Serie"] = "";
                // The folio goes in unchanged and Serie stays empty, so the report shows only the
                // registro it was asked for.
                rowCliente["Folio"] = Registro;
                dtCliente.Rows.Add(rowCliente);

                // Both paths set the same report file. The try uses it when the XML produced an
                // Acuse table with a non-empty Acuse_Id, and the catch uses it when that table or
                // column is missing. Only an empty Acuse_Id keeps the path mapped above.
                try
                {
                    if (Datos.Tables["Acuse"].Rows[0]["Acuse_Id"].ToString() != "")
                        RutaRDLC = HttpContext.Current.Server.MapPath("impresiones\\acusecancelacion.rdlc");
                }
                catch
                {
                    RutaRDLC = HttpContext.Current.Server.MapPath("impresiones\\acusecancelacion.rdlc");
                }
            }
            else if (Documento == "contrato")
            {
                // Contracts use the print type as a file name under sistema\impresiones, replacing
                // the .rdlc path built above.
                RutaRDLC = HttpContext.Current.Server.MapPath("sistema\\impresiones\\" + TipoImpresion);
            }

            // The report definition is set by path, so the file is read only when the report is
            // rendered.
            LocalReport1.ReportPath = RutaRDLC;
            
            // Every DataSet table becomes a data source under its own TableName, such as
            // dtsEmpresa, dtsDocumento, dtsDesglose or Cliente, so those names must match the
            // datasets declared in the RDLC.
            foreach (DataTable dt in Datos.Tables)
                LocalReport1.DataSources.Add(new ReportDataSource(dt.TableName, dt));

            return LocalReport1;
        }
        /// <summary>
        /// Loads the data for one document. An acknowledgment gets its own DataSet built from
        /// stored XML. Other documents load the company row plus header and breakdown tables whose
        /// names depend on Documento. Tipo "1" selects by Id with a join to the service document.
        /// Rfc and Sucursal form the table-name prefix in several branches, while CodigoEmpresa
        /// prefixes the plain invoice queries.
        /// </summary>
        protected DataSet DatosReporte(out string Error, string Registro, string Documento, string EstadoDocumento, string Tipo = "", string CodigoEmpresa = "", string Rfc = "", string Sucursal = "")
        {
            DataSet Datos = new DataSet();

            Error = "";
            // Connection string for the document tables, taken from the shared Funcion instance.
            string Conexion = Funcion.ConexionBD();

            if (Documento != "contrato")
            {
                // The company row comes from a separate connection string, not from the document
                // database.
                string Conexion01 = ConfigurationManager.ConnectionStrings["connBDopravy01"].ConnectionString;
                string SqlEmpresa = "SELECT * FROM empresas WHERE Codigo=@Codigo ";
                SqlDataAdapter DatosEmpresa = new SqlDataAdapter(SqlEmpresa, Conexion01);
                // A null company code is sent as an empty string, so the query then matches
                // companies whose Codigo is empty.
                DatosEmpresa.SelectCommand.Parameters.AddWithValue("@Codigo", CodigoEmpresa ?? "");
                DatosEmpresa.Fill(Datos, "dtsEmpresa");
            }

            // This branch returns a DataSet holding only the tables read from the acknowledgment
            // XML. The dtsEmpresa table filled above is not part of what it returns.
            if (EstadoDocumento == "AcuseCancelacion")
            {
                DataSet AcuseCancelacion = new DataSet();
                DataTable Archivo = new DataTable();
                Byte[] ArchivoAcuse;

                try
                {
                    // The source table and key column depend on the document kind: invoices,
                    // credit notes and payroll are keyed by their folio in cfdiemitidos, and
                    // payment CFDI by FolioFactura in cfdiemitidoscobros. Any other kind leaves
                    // Archivo empty, so Rows[0] throws and control passes to the fallback.
                    if (Documento == "FacturaCliente")
                        Archivo = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidos WHERE FolioFactura='" + TextoSql(Registro) + "'", CodigoEmpresa);
                    else if (Documento == "CreditoCliente")
                        Archivo = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidos WHERE FolioCredito='" + TextoSql(Registro) + "'", CodigoEmpresa);
                    else if (Documento == "DocumentoNomina")
                        Archivo = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidos WHERE FolioNomina='" + TextoSql(Registro) + "'", CodigoEmpresa);
                    else if (Documento == "CobroCfdi")
                        Archivo = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidoscobros WHERE FolioFactura='" + TextoSql(Registro) + "'", CodigoEmpresa);

                    // A missing row, or a null AcuseXml, throws here and sends control to the
                    // fallback lookup.
                    ArchivoAcuse = (Byte[])Archivo.Rows[0]["AcuseXml"];
                }
                catch
                {
                    // The fallback always searches cfdiemitidos by FolioFactura, whatever the
                    // document kind.
                    try
                    {
                        clsTimbrado Problema = new clsTimbrado();

                        Archivo = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]cfdiemitidos WHERE FolioFactura='" + TextoSql(Registro) + "'", CodigoEmpresa);
                        ArchivoAcuse = (Byte[])Archivo.Rows[0]["AcuseXml"];
                    }
                    catch (Exception ex)
                    {
                        // When the fallback also finds nothing, the exception text is combined
                        // with any Error left by the lookup, and an empty DataSet is returned.
                        Error = "Es posible que este documento no este cancelado. " + ex.Message + " - " + Error;

                        return AcuseCancelacion;
                    }
                }

                try
                {
                    // ReadXml infers the schema from the XML. Table and column names such as Acuse
                    // and Acuse_Id therefore come from the acknowledgment's element structure, and
                    // CrearLocalReport depends on them.
                    MemoryStream Acuse = new MemoryStream(ArchivoAcuse);
                    AcuseCancelacion.Clear();
                    AcuseCancelacion.ReadXml(Acuse);
                }
                catch (Exception ex) { Error = ex.Message; }

                return AcuseCancelacion;
            }
            else
            {
                // The name is matched in both its lower and capitalized forms, so for example
                // facturacliente, FacturaCliente and documentocompra all take this branch.
                if (Documento.Contains("factura") || Documento.Contains("Factura") || Documento.Contains("credito") || Documento.Contains("Credito") || Documento.Contains("compra") || Documento.Contains("Compra"))
                {
                    string SqlDocumento;
                    // With Tipo "1" the header is read by Id, joined to the service document whose
                    // Grupo equals the invoice Id. This adds the Dato01..Dato15 fields and
                    // FechaPrometido to each header row.
                    if (Tipo == "1")
                        SqlDocumento = "SELECT F.*,Dato01,Dato02,Dato03,Dato04,Dato05,Dato06,Dato07,Dato08,Dato09,Dato10,Dato11,Dato12,Dato13,Dato14,Dato15, S.FechaPrometido FROM " + Rfc + Sucursal + "documento" + Documento + " F INNER JOIN " + Rfc + Sucursal + "documentoservicio S ON S.Grupo = F.Id WHERE F.Id=@Registro";
                    else
                        SqlDocumento = "SELECT * FROM " + CodigoEmpresa + "documento" + Documento + " WHERE Folio=@Registro ";

                    SqlDataAdapter Documentos = new SqlDataAdapter(SqlDocumento, Conexion);
                    Documentos.SelectCommand.Parameters.AddWithValue("@Registro", Registro ?? "");
                    Documentos.Fill(Datos, "dtsDocumento");

                    // The breakdown always uses the company-code prefix and FolioDocumento,
                    // including when Tipo is "1" and the header was read by Id.
                    string SqlDesglose = "SELECT * FROM " + CodigoEmpresa + "desglose" + Documento + " WHERE FolioDocumento=@Registro";
                    SqlDataAdapter Desglose = new SqlDataAdapter(SqlDesglose, Conexion);
                    Desglose.SelectCommand.Parameters.AddWithValue("@Registro", Registro ?? "");
                    Desglose.Fill(Datos, "dtsDesglose");

                    // A preview overwrites EstadoDocumento on the loaded row only, so the report
                    // can show it as a preview. This needs at least one header row.
                    if (EstadoDocumento == "Previa")
                        Datos.Tables["dtsDocumento"].Rows[0]["EstadoDocumento"] = EstadoDocumento;

                    Image CBB_QR;
                    // The QR code is generated from the document selected through clsDocumentos,
                    // with the Rfc argument used as the issuer value.
                    GeneraCBBQR(out CBB_QR, Registro, Documento, CodigoEmpresa, Rfc);

                    // The CBBQR column is added even when no image was produced, and it then stays
                    // DBNull for the report.
                    Datos.Tables["dtsDocumento"].Columns.Add("CBBQR", typeof(byte[]));
                    if (CBB_QR != null)
                    {
                        // The image is converted to BMP bytes and then disposed, since only the
                        // bytes are kept in the table.
                        Datos.Tables["dtsDocumento"].Rows[0]["CBBQR"] = ImageToByte(out Error, CBB_QR);
                        CBB_QR.Dispose();
                    }
                }
                else if (Documento == "solicitud")
                {
                    // A request for quote uses the quotation tables, with the header by Id and the
                    // breakdown by IdDocumento.
                    string SqlDocumento = "SELECT * FROM " + Rfc + Sucursal + "documentocotizacion WHERE Id=@Registro";
                    SqlDataAdapter Documentos = new SqlDataAdapter(SqlDocumento, Conexion);
                    Documentos.SelectCommand.Parameters.AddWithValue("@Registro", Registro ?? "");
                    Documentos.Fill(Datos, "dtsDocumento");

                    string SqlDesglose = "SELECT * FROM " + Rfc + Sucursal + "desglosecotizacion WHERE IdDocumento=@Registro";
                    SqlDataAdapter Desglose = new SqlDataAdapter(SqlDesglose, Conexion);
                    Desglose.SelectCommand.Parameters.AddWithValue("@Registro", Registro ?? "");
                    Desglose.Fill(Datos, "dtsDesglose");
                }
                else if (Documento == "venta")
                {
                    // A sale reads the service document and its breakdown by Id.
                    string SqlDocumento = "SELECT * FROM " + Rfc + Sucursal + "documentoservicio WHERE Id=@Registro";
                    SqlDataAdapter Documentos = new SqlDataAdapter(SqlDocumento, Conexion);
                    Documentos.SelectCommand.Parameters.AddWithValue("@Registro", Registro ?? "");
                    Documentos.Fill(Datos, "dtsDocumento");

                    string SqlDesglose = "SELECT * FROM " + Rfc + Sucursal + "desgloseservicio WHERE IdDocumento=@Registro";
                    SqlDataAdapter Desglose = new SqlDataAdapter(SqlDesglose, Conexion);
                    Desglose.SelectCommand.Parameters.AddWithValue("@Registro", Registro ?? "");
                    Desglose.Fill(Datos, "dtsDesglose");
                }
                else if (Documento == "cobros" || Documento == "pagos")
                {
                    // Collections belong to a service document and payments to a purchase
                    // document. The name picks which documento table holds the account.
                    string NombreDocumentoCuenta = "servicio";
                    if (Documento == "pagos")
                        NombreDocumentoCuenta = "compra";

                    // First reads the account Id from the collection or payment row, then loads
                    // that document as Tabla1 and the collection or payment itself as Tabla5. The
                    // report must declare both of those dataset names.
                    string IdCuenta = Funcion.DatoTablas("SELECT IdCuenta FROM " + Rfc + Sucursal + Documento + " WHERE Id='" + TextoSql(Registro) + "'", CodigoEmpresa);

                    string SqlDocumento = "SELECT * FROM " + Rfc + Sucursal + "documento" + NombreDocumentoCuenta + " WHERE Id=@IdCuenta";
                    SqlDataAdapter Datos1 = new SqlDataAdapter(SqlDocumento, Conexion);
                    // If no account Id is found, the empty string is sent and Tabla1 is filled
                    // with no rows.
                    Datos1.SelectCommand.Parameters.AddWithValue("@IdCuenta", IdCuenta ?? "");
                    Datos1.Fill(Datos, "Tabla1");

                    string SqlPago = "SELECT * FROM " + Rfc + Sucursal + Documento + " WHERE Id=@Registro";
                    SqlDataAdapter Datos5 = new SqlDataAdapter(SqlPago, Conexion);
                    Datos5.SelectCommand.Parameters.AddWithValue("@Registro", Registro ?? "");
                    Datos5.Fill(Datos, "Tabla5");
                }
                else if (Documento == "contrato")
                {
                    // Contracts read a company row by Id from the general database connection,
                    // under the dtsEmpresa name, in place of the company row loaded for every
                    // other document kind.
                    string SqlDocumento = "SELECT * FROM Empresas WHERE Id=@Registro";
                    SqlDataAdapter Documentos = new SqlDataAdapter(SqlDocumento, ConfigurationManager.ConnectionStrings["f15ConexionBDGeneral"].ConnectionString);
                    Documentos.SelectCommand.Parameters.AddWithValue("@Registro", Registro ?? "");
                    Documentos.Fill(Datos, "dtsEmpresa");
                }
            }

            return Datos;
        }
        /// <summary>
        /// Builds the report, renders it to PDF and sends it inline to the browser. Any error in
        /// building or rendering returns before the response is touched.
        /// </summary>
        public void MostrarPDF(out string Error, string Registro, string Documento, string TipoImpresion, string EstadoDocumento, string CodigoEmprea)
        {
            LocalReport LocalReport1 = new LocalReport();
            LocalReport1 = CrearLocalReport(out Error, Registro, Documento, TipoImpresion, EstadoDocumento, CodigoEmprea);
            if (Error != "")
                return;

            MemoryStream MemoryStream1 = new MemoryStream();
            MemoryStream1 = CrearPDF(out Error, LocalReport1);
            if (Error != "")
                return;
                        
            try
            {
                HttpResponse Response = HttpContext.Current.Response;
                // Clears any page output and headers already buffered, so the response carries
                // only the PDF bytes.
                Response.Clear();            
                Response.ClearContent();
                Response.ClearHeaders();
                Response.ContentType = "Application/pdf";
                // The inline disposition lets the browser show the file, named after the document
                // kind, such as factura.pdf.
                Response.AppendHeader("content-disposition", "inline; filename=" + Documento + ".pdf");
                Response.BinaryWrite(MemoryStream1.ToArray());
                Response.Flush();
                // Response.End stops processing of the request once the bytes are flushed.
                Response.End();
            }
            catch (Exception ex)
            {
                // Any exception here is reported with its message and inner exception appended.
                Error = "Crear Pdf: " + ex.Message + ex.InnerException;
            }
        }
        /// <summary>
        /// Renders an already-built report and sends it as a download. With no name given, the file
        /// is called Documento.pdf.
        /// </summary>
        public void DescargarPDF(out string Error, LocalReport rptDocumento, string NombreDocumento = "")
        {
            MemoryStream MemoryStream1 = new MemoryStream();

            MemoryStream1 = CrearPDF(out Error, rptDocumento);
            if (Error != "")
                return;

            try
            {
                if (NombreDocumento == "")
                    NombreDocumento = "Documento";

                HttpResponse Response = HttpContext.Current.Response;
                Response.Clear();
                Response.ClearContent();
                Response.ClearHeaders();
                Response.ContentType = "Application/pdf";
                // The attachment disposition makes the browser save the file rather than display
                // it.
                Response.AppendHeader("content-disposition", "attachment; filename=" + NombreDocumento + ".pdf");
                Response.BinaryWrite(MemoryStream1.ToArray());
                Response.Flush();
                Response.End();
            }
            catch (Exception ex) { Error = "Crear Pdf: " + ex.Message + ex.InnerException; }
        }
        /// <summary>
        /// Does the same as DescargarPDF, but renders through the Excel extension and sends an .xls
        /// download.
        /// </summary>
        public void DescargarXLS(out string Error, LocalReport rptDocumento, string NombreDocumento = "")
        {
            MemoryStream MemoryStream1 = new MemoryStream();

            MemoryStream1 = CrearXLS(out Error, rptDocumento);
            if (Error != "")
                return;

            try
            {
                if (NombreDocumento == "")
                    NombreDocumento = "Documento";

                HttpResponse Response = HttpContext.Current.Response;
                Response.Clear();
                Response.ClearContent();
                Response.ClearHeaders();
                Response.ContentType = "Application/vnd.ms-excel";
                Response.AppendHeader("content-disposition", "attachment; filename=" + NombreDocumento + ".xls");
                Response.BinaryWrite(MemoryStream1.ToArray());
                Response.Flush();
                Response.End();
            }
            catch (Exception ex) { Error = "Crear xls: " + ex.Message + ex.InnerException; }
        }
        /// <summary>
        /// Sends a plain-text message with no attachments, one send per semicolon-separated
        /// recipient, through the shared mail server. Error is set to a step message before each
        /// stage. When an exception occurs, the catch adds its text to the message of the stage
        /// that failed, and a full success leaves Error empty.
        /// </summary>
        public void EnviarMensaje(out string Error, string emailPara, string emailAsunto, string emailCuerpo, string CorreoContacto)
        {
            // Error starts as the missing-data message, so an early return for an empty recipient
            // or subject reports it.
            Error = "Faltaron datos por llenar. El correo NO fue enviado.";
            if (emailPara == "" || emailAsunto == "")
                return;

            MailMessage MMensaje = new MailMessage();
            SmtpClient SmtpMail = new SmtpClient();

            try
            {
                string CorreoEmisor = "";
                string[] Contactos = emailPara.Split(';');               

                // The contact address is used as the sender. When a recipient equals it, the
                // replacements below change the sender address for that pass and for the ones
                // after it.
                CorreoEmisor = CorreoContacto;

                for (int i = 0; i < Contactos.Length; i++)
                {
                    if (Contactos[i] == CorreoContacto && CorreoContacto.Contains("hotmail"))
                        CorreoEmisor = CorreoEmisor.Replace("hotmail", "hotmaill");
                    else if (Contactos[i] == CorreoContacto && CorreoContacto.Contains("live"))
                        CorreoEmisor = CorreoEmisor.Replace("live", "llive");
                    else if (Contactos[i] == CorreoContacto && CorreoContacto.Contains("Outlook"))
                        CorreoEmisor = CorreoEmisor.Replace("Outlook", "Outllook");

                    // DATOS DE SMTP
                    Error = "Error al llenar informacion. El correo NO fue enviado.";

                    // The server is chosen and its host and credentials are loaded again on every
                    // pass.
                    string Servidor = Funcion.SeleccionarServidorCorrero();
                    string emailSmtpHost = "";
                    string emailSmtpUsername = "";
                    string emailSmtpPassword = "";
                    Funcion.ServidorCorreo2(Servidor, out emailSmtpHost, out emailSmtpUsername, out emailSmtpPassword);

                    //Modificado 10Oct2019 para enviar varios a multiples destinatarios email1;email2;email3
                    Error = "Una direccion de correo electronico esta mal escrita, verifiquela.";
                    string[] Contactos2 = emailPara.Split(';');
                    // Only the current recipient is added, so no recipient sees the other
                    // addresses.
                    MMensaje.To.Add(Contactos[i]);

                    Error = "Error al agregar datos al correo. El correo NO fue enviado.";
                    // The sender's display name is the fixed text shown. Only the address changes.
                    MMensaje.From = new MailAddress(CorreoEmisor, "Facturacion Ejemplo F15.0", System.Text.Encoding.UTF8);
                    MMensaje.Subject = emailAsunto;
                    MMensaje.SubjectEncoding = System.Text.Encoding.UTF8;
                    MMensaje.Body = emailCuerpo;
                    MMensaje.BodyEncoding = System.Text.Encoding.UTF8;
                    MMensaje.IsBodyHtml = false;

                    Error = "Error en las propiedades de conexion. El correo NO fue enviado.";

                    // Uses port 587 with SSL enabled and the credentials from ServidorCorreo2.
                    SmtpMail.Credentials = new System.Net.NetworkCredential(emailSmtpUsername, emailSmtpPassword);
                    SmtpMail.Port = 587;
                    SmtpMail.Host = emailSmtpHost;
                    SmtpMail.EnableSsl = true;

                    Error = "Error al enviar el correo. El correo NO fue enviado.";

                    SmtpMail.Send(MMensaje);
                    // Error is cleared only after a successful send. A failure on a later
                    // recipient leaves the earlier ones already delivered.
                    Error = "";

                    // To is cleared so the next pass sends to its recipient alone.
                    MMensaje.To.Clear();
                }
            }
            catch (Exception ex) { Error = Error + " " + ex.Message; }
        }
        /// <summary>
        /// Mails the rendered report to each semicolon-separated recipient. For anything other than
        /// a contract, the sender is the issuing company's contact address. A contract is sent from
        /// the fixed sender with a fixed blind copy. The subject, recipient list and PDF name are
        /// required.
        /// </summary>
        public void EnviarPDF(out string Error, string Registro, string Documento, string TipoImpresion, string emailPara, string emailAsunto, string NombrePDF, string emailCuerpo, string EstadoDocumento, string CodigoEmpresa, string CorreoContacto, string RazonSocial)
        {
            if (emailPara == "" || emailAsunto == "" || NombrePDF == "")
            {
                Error = "Faltaron datos por llenar. El correo NO fue enviado.";
                return;
            }
            
            LocalReport LocalReport1 = new LocalReport();
            // If building the report fails, nothing is sent and that error is returned.
            LocalReport1 = CrearLocalReport(out Error, Registro, Documento, TipoImpresion, EstadoDocumento, CodigoEmpresa);
            if (Error != "")
                return;

            MailMessage MMensaje = new MailMessage();
            SmtpClient SmtpMail = new SmtpClient();

            MemoryStream PdfStream = new MemoryStream();
            // This first render catches failures early. Each pass still renders its own stream
            // below.
            PdfStream = CrearPDF(out Error, LocalReport1);
            if (Error != "")
                return;

            string CorreoEmisor = CorreoContacto;
            // Looks up the document's issuer by Id, then that issuer's contact address in the
            // empresas table, replacing the CorreoContacto argument.
            if (Documento != "contrato")
            {
                string IdEmisor = Funcion.DatoTablas("SELECT IdEmisor FROM [Tabla]documento" + Documento + " WHERE Id='" + TextoSql(Registro) + "'", CodigoEmpresa);
                CorreoEmisor = Funcion.DatoTablas("SELECT CorreoContacto FROM [Tabla]empresas WHERE Id='" + TextoSql(IdEmisor) + "'", CodigoEmpresa);
            }

            // DATOS DE SMTP
            string Servidor = Funcion.SeleccionarServidorCorrero();
            string emailSmtpHost = "";
            string emailSmtpUsername = "";
            string emailSmtpPassword = "";
            string emailSmtpCorreo = "";
            string emailSmtpPuerto = "";
            // Loads the host and credentials once here. The check in the loop may load them again.
            Funcion.ServidorCorreo2(Servidor, out emailSmtpHost, out emailSmtpUsername, out emailSmtpPassword);

            try
            {
                string CorreoEmisor2 = "";
                string[] Contactos = emailPara.Split(';');

                CorreoEmisor2 = CorreoEmisor;

                for (int i = 0; i < Contactos.Length; i++)
                {
                    // A new stream is rendered for each recipient, because the earlier send read
                    // the previous stream to its end.
                    PdfStream = CrearPDF(out Error, LocalReport1);
                    if (Error != "")
                        return;

                    if (Contactos[i] == CorreoEmisor && CorreoEmisor.Contains("hotmail"))
                        CorreoEmisor2 = CorreoEmisor2.Replace("hotmail", "hotmaill");

                    // DATOS DE SMTP
                    Error = "Error al llenar informacion. El correo NO fue enviado.";

                    // emailSmtpCorreo and emailSmtpPuerto start empty and only the port is set
                    // here, so this branch runs on every pass and reloads the server with port
                    // 587.
                    if (emailSmtpHost == "" || emailSmtpCorreo == "" || emailSmtpUsername == "" || emailSmtpPassword == "" || emailSmtpPuerto == "")
                    {
                        Funcion.ServidorCorreo2(Servidor, out emailSmtpHost, out emailSmtpUsername, out emailSmtpPassword);
                        emailSmtpPuerto = "587";
                    }

                    // The footer names the issuer contact address so recipients know where to send
                    // questions.
                    emailCuerpo += "\r\n\r\n Cualquier aclaración o comentario, a la direccion de correo: " + CorreoEmisor + "\r\n\r\n Se anexan archivo PDF con la información del documento. \r\n\r\n";

                    //Modificado 23Oct2019 para enviar varios a multiples destinatarios email1;email2;email3
                    string[] EmailCorrecto = CorreoEmisor.Split(';');
                    // When the contact field holds several addresses separated by semicolons, only
                    // the first is kept in CorreoEmisor.
                    CorreoEmisor = EmailCorrecto[0];

                    Error = "Una direccion de correo electronico esta mal escrita, verifiquela.";
                    string[] Contactos2 = emailPara.Split(';');
                    // Each message goes to the current recipient only.
                    MMensaje.To.Add(Contactos[i]);
                    if (Documento == "contrato")
                        MMensaje.Bcc.Add("ventas@empresa.example");

                    Error = "Error al agregar datos al correo. El correo NO fue enviado.";

                    // Contracts use a fixed sender and name. Other documents use the issuer's
                    // address, with the RazonSocial argument as the display name.
                    if (Documento == "contrato")
                        MMensaje.From = new MailAddress("cfdi@empresa.example", "Soluciones Ejemplo", System.Text.Encoding.UTF8);
                    else
                        MMensaje.From = new MailAddress(CorreoEmisor2, RazonSocial, System.Text.Encoding.UTF8);

                    MMensaje.Subject = emailAsunto;
                    MMensaje.SubjectEncoding = System.Text.Encoding.UTF8;
                    MMensaje.Body = emailCuerpo;
                    MMensaje.BodyEncoding = System.Text.Encoding.UTF8;
                    MMensaje.IsBodyHtml = false;

                    Error = "Error al agregar archivo adjunto. El correo NO fue enviado.";

                    //Se agrega pdf Factura
                    Attachment xml = new Attachment(PdfStream, NombrePDF.Trim());
                    MMensaje.Attachments.Add(xml);
                    //fin del se agrega

                    Error = "Error en las propiedades de conexion. El correo NO fue enviado.";

                    SmtpMail.Credentials = new System.Net.NetworkCredential(emailSmtpUsername, emailSmtpPassword);
                    // The port text becomes a number here, so a non-numeric value fails at this
                    // step and reports the connection-properties message.
                    SmtpMail.Port = Convert.ToInt16(emailSmtpPuerto);
                    SmtpMail.Host = emailSmtpHost;
                    SmtpMail.EnableSsl = true;

                    Error = "Error al enviar el correo. El correo NO fue enviado.";

                    SmtpMail.Send(MMensaje);
                    Error = "";

                    // Attachments and To are cleared so the next recipient gets only their own
                    // copy of the PDF.
                    MMensaje.Attachments.Clear();
                    MMensaje.To.Clear();
                }
            }
            catch (Exception ex) { Error = Error + " " + ex.Message; }
        }
        /// <summary>
        /// Mails the CFDI as a PDF, and also as its stored XML when EstadoDocumento is empty. SMTP
        /// settings are read per user from configuration keys ending in the user name, with the
        /// password decrypted. If any of them is empty, the shared server is used on port 587. An
        /// empty recipient list, subject or file name is filled in from the document itself.
        /// </summary>
        public void EnviarCFDI(out string Error, string Registro, string Documento, string TipoImpresion, string EstadoDocumento, string emailPara = "", string emailcco = "", string emailAsunto = "", string emailCuerpo = "", string NombreArchivos = "", string CodigoEmpresa = "", string Usuario = "", string CorreoContacto = "")
        {
            LocalReport LocalReport1 = new LocalReport();
            LocalReport1 = CrearLocalReport(out Error, Registro, Documento, TipoImpresion, EstadoDocumento, CodigoEmpresa);
            if (Error != "")
                return;

            MailMessage MMensaje = new MailMessage();
            SmtpClient SmtpMail = new SmtpClient();

            MemoryStream PdfStream = new MemoryStream();
            MemoryStream XmlStream = new MemoryStream();

            PdfStream = CrearPDF(out Error, LocalReport1);
            if (Error != "")
                return;

            // Only a document with an empty state gets the XML. Previews and other states send
            // only the PDF.
            if (EstadoDocumento == "")
                XmlStream = CrearXml(out Error, Registro, Documento, "Cfdi", CodigoEmpresa);

            // DATOS DE SMTP
            string emailSmtpCorreo = Funcion.DatoConfiguracion("emailSmtpCorreo." + Usuario, "", "", "");
            string emailSmtpHost = Funcion.DatoConfiguracion("emailSmtpHost." + Usuario, "", "", "");
            string emailSmtpUsername = Funcion.DatoConfiguracion("emailSmtpUsername." + Usuario, "", "", "");
            string emailSmtpPassword = Funcion.DatoConfiguracion("emailSmtpPassword." + Usuario, "", "", "");
            // The stored password is kept encrypted and decrypted before use.
            string UserPassword = Funcion.DesEncriptar(emailSmtpPassword);
            string emailSmtpPuerto = Funcion.DatoConfiguracion("emailSmtpPuerto." + Usuario, "", "", "");
            string CorreoEmisor = CorreoContacto;

            string Servidor = Funcion.SeleccionarServidorCorrero();

            try
            {
                string CorreoEmisor2 = "";
                string[] Contactos = emailPara.Split(';');

                CorreoEmisor2 = CorreoEmisor;

                for (int i = 0; i < Contactos.Length; i++)
                {
                    // Each pass renders a new PDF and, when applicable, reads a new XML stream,
                    // since the previous ones were read during the earlier send.
                    PdfStream = CrearPDF(out Error, LocalReport1);
                    if (Error != "")
                        return;

                    if (EstadoDocumento == "")
                        XmlStream = CrearXml(out Error, Registro, Documento, "Cfdi", CodigoEmpresa);

                    if (Contactos[i] == CorreoEmisor && CorreoEmisor.Contains("hotmail"))
                        CorreoEmisor2 = CorreoEmisor2.Replace("hotmail", "hotmaill");

                    // DATOS DE SMTP
                    Error = "Error al llenar informacion. El correo NO fue enviado.";

                    // Issuer name and Serie+Folio are read by document Id to build the default
                    // subject and file names.
                    string IdEmisor = Funcion.DatoTablas("SELECT IdEmisor FROM [Tabla]documento" + Documento + " WHERE Id='" + TextoSql(Registro) + "'", CodigoEmpresa);
                    string RazonSocialEmisor = Funcion.DatoTablas("SELECT RazonSocialEmisor FROM [Tabla]documento" + Documento + " WHERE Id='" + TextoSql(Registro) + "'", CodigoEmpresa);
                    string SerieFolio = Funcion.DatoTablas("SELECT Serie+Folio FROM [Tabla]documento" + Documento + " WHERE Id='" + TextoSql(Registro) + "'", CodigoEmpresa);

                    // If any per-user setting is missing, all of them are replaced by the shared
                    // server's host and credentials, with port 587.
                    if (emailSmtpCorreo == "" || emailSmtpHost == "" || emailSmtpUsername == "" || UserPassword == "" || emailSmtpPuerto == "")
                    {
                        Funcion.ServidorCorreo2(Servidor, out emailSmtpHost, out emailSmtpUsername, out UserPassword);
                        emailSmtpPuerto = "587";
                    }

                    // With no name given, the files are named after the document kind plus
                    // Serie+Folio. For example, factura with serie A and folio 15 gives
                    // facturaA15.pdf and facturaA15.xml.
                    if (NombreArchivos == "")
                        NombreArchivos = Documento + SerieFolio;
                    // With no recipients given, the loop starts with a single empty entry. Reading
                    // CorreoEnvio here rebuilds Contactos, and because the loop bound is checked
                    // again, the loop then goes on through every stored address.
                    if (emailPara == "")
                    {
                        emailPara = Funcion.DatoTablas("SELECT CorreoEnvio FROM [Tabla]documento" + Documento + " WHERE Id='" + TextoSql(Registro) + "'", CodigoEmpresa);
                        Contactos = emailPara.Split(';');
                    }

                    if (emailAsunto == "")
                        emailAsunto = Documento + " " + SerieFolio + " - " + RazonSocialEmisor;

                    // Any value other than NO is replaced by the CorreoContacto argument, so the
                    // blind copy goes to the contact address unless the caller passes NO.
                    if (emailcco != "NO")
                        emailcco = CorreoContacto;

                    // NO as the recipient list sends no To address, so the message goes only to
                    // the blind copies.
                    if (emailPara == "NO")
                        emailPara = "";


                    emailCuerpo += "\r\n\r\n Cualquier aclaración o comentario, a la direccion de correo: " + CorreoEmisor + "\r\n\r\n Se anexan archivo PDF y XML con la información del CFDI. \r\n\r\n";

                    Error = "Una direccion de correo electronico esta mal escrita, verifiquela.";

                    if (emailcco != "NO" && emailcco != "")
                    {
                        //Modificado 23Oct2019 para enviar varios a multiples destinatarios email1;email2;email3
                        string[] correosCc = emailcco.Split(';');
                        foreach (string emailCC in correosCc)
                        {
                            // Each address in the blind-copy list is trimmed before it is added.
                            MMensaje.Bcc.Add(emailCC.Trim()); //para que te llegue una copia a ti también
                        }
                    }

                    if (emailPara != "")
                    {
                        //Modificado 23Oct2019 para enviar varios a multiples destinatarios email1;email2;email3
                        string[] correos = emailPara.Split(';');
                        // Only the current recipient is added as To on this pass.
                        MMensaje.To.Add(Contactos[i]);
                    }
                    //Fin de Modificado 23Oct2019 para enviar varios a multiples destinatarios email1;email2;email3

                    Error = "Error al agregar datos al correo. El correo NO fue enviado.";
                    // The sender's display name is the issuer's business name read from the
                    // document.
                    MMensaje.From = new MailAddress(CorreoEmisor2, RazonSocialEmisor, System.Text.Encoding.UTF8);
                    MMensaje.Subject = emailAsunto;
                    MMensaje.SubjectEncoding = System.Text.Encoding.UTF8;
                    MMensaje.Body = emailCuerpo;
                    MMensaje.BodyEncoding = System.Text.Encoding.UTF8;
                    MMensaje.IsBodyHtml = false;

                    Error = "Error al agregar archivo adjunto. El correo NO fue enviado.";

                    Attachment pdf = new Attachment(PdfStream, NombreArchivos.Trim() + ".pdf");
                    MMensaje.Attachments.Add(pdf);

                    // CrearXml returns null when it fails. Its error text is then replaced by the
                    // step messages above, so in that case the mail carries only the PDF.
                    if (EstadoDocumento == "" && XmlStream != null)
                    {
                        Attachment xml = new Attachment(XmlStream, NombreArchivos.Trim() + ".xml");
                        MMensaje.Attachments.Add(xml);
                    }

                    Error = "Error en las propiedades de conexion. El correo NO fue enviado.";

                    SmtpMail.Credentials = new System.Net.NetworkCredential(emailSmtpUsername, UserPassword);
                    // The port comes from the user's configuration, or is 587 after the fallback
                    // above.
                    SmtpMail.Port = Convert.ToInt16(emailSmtpPuerto);
                    SmtpMail.Host = emailSmtpHost;
                    SmtpMail.EnableSsl = true;

                    Error = "Error al enviar el correo. El correo NO fue enviado.";

                    SmtpMail.Send(MMensaje);
                    Error = "";

                    // Clearing attachments and To keeps the next recipient's message to their own
                    // copy.
                    MMensaje.Attachments.Clear();
                    MMensaje.To.Clear();
                }
                    
            }
            catch (Exception ex) { Error = Error + " " + ex.Message; }
        }
        /// <summary>
        /// Mails a cancellation acknowledgment. It uses the same per-recipient pattern as
        /// EnviarCFDI, but always uses the shared mail server on port 587. It takes the sender
        /// address from the general empresas table, and attaches the stored AcuseXml in place of
        /// the CFDI XML.
        /// </summary>
        public void EnviarAcuse(out string Error, string Registro, string Documento, string TipoImpresion, string EstadoDocumento, string emailPara = "", string emailcco = "", string emailAsunto = "", string emailCuerpo = "", string NombreArchivos = "", string CodigoEmpresa = "")
        {
            clsAccesoDatosGeneral FuncionGeneral = new clsAccesoDatosGeneral();
            LocalReport LocalReport1 = new LocalReport();
            LocalReport1 = CrearLocalReport(out Error, Registro, Documento, TipoImpresion, EstadoDocumento, CodigoEmpresa);
            if (Error != "")
                return;

            MailMessage MMensaje = new MailMessage();
            SmtpClient SmtpMail = new SmtpClient();

            MemoryStream PdfStream = new MemoryStream();
            MemoryStream XmlStream = new MemoryStream();
            // The issuer is found by Folio, while the subject lookups further down search by Id.
            string IdEmisor = Funcion.DatoTablas("SELECT IdEmisor FROM [Tabla]documento" + Documento + " WHERE Folio='" + TextoSql(Registro) + "'", CodigoEmpresa);
            // The issuer Id is read from the general database through clsAccesoDatosGeneral. This
            // Error is replaced by CrearPDF's result on the next step.
            string CorreoEmisor = FuncionGeneral.DatoTablas(out Error, "SELECT CorreoContacto FROM empresas WHERE Id=" + IdEmisor);

            PdfStream = CrearPDF(out Error, LocalReport1);
            if (Error != "")
                return;

            if (EstadoDocumento == "")
                XmlStream = CrearXml(out Error, Registro, Documento, "Acuse", CodigoEmpresa);

            try
            {
                string CorreoEmisor2 = "";
                string[] Contactos = emailPara.Split(';');

                CorreoEmisor2 = CorreoEmisor;

                for (int i = 0; i < Contactos.Length; i++)
                {
                    // Each pass renders a new PDF and reads a new acknowledgment XML, since the
                    // earlier send read the previous streams.
                    PdfStream = CrearPDF(out Error, LocalReport1);
                    if (Error != "")
                        return;

                    if (EstadoDocumento == "")
                        XmlStream = CrearXml(out Error, Registro, Documento, "Acuse", CodigoEmpresa);

                    if (Contactos[i] == CorreoEmisor && CorreoEmisor.Contains("hotmail"))
                        CorreoEmisor2 = CorreoEmisor2.Replace("hotmail", "hotmaill");

                    // DATOS DE SMTP
                    Error = "Error al llenar informacion. El correo NO fue enviado.";

                    string RazonSocialEmisor = Funcion.DatoTablas("SELECT RazonSocialEmisor FROM [Tabla]documento" + Documento + " WHERE Id='" + TextoSql(Registro) + "'", CodigoEmpresa);
                    string SerieFolio = Funcion.DatoTablas("SELECT Serie+Folio FROM [Tabla]documento" + Documento + " WHERE Id='" + TextoSql(Registro) + "'", CodigoEmpresa);

                    string Servidor = Funcion.SeleccionarServidorCorrero();
                    string emailSmtpHost = "";
                    string emailSmtpUsername = "";
                    string UserPassword = "";
                    // Server, host and credentials are loaded on every pass, with no per-user
                    // settings.
                    Funcion.ServidorCorreo2(Servidor, out emailSmtpHost, out emailSmtpUsername, out UserPassword);

                    if (NombreArchivos == "")
                        NombreArchivos = Documento + SerieFolio;

                    if (emailPara == "")
                        emailPara = Funcion.DatoTablas("SELECT CorreoEnvio FROM [Tabla]documento" + Documento + " WHERE Id='" + TextoSql(Registro) + "'", CodigoEmpresa);

                    if (emailAsunto == "")
                        emailAsunto = Documento + " " + SerieFolio + " - " + RazonSocialEmisor;

                    // Any value other than NO becomes the issuer's contact address, so that
                    // address receives a blind copy.
                    if (emailcco != "NO")
                        emailcco = CorreoEmisor;

                    // NO as the recipient list leaves only the blind copies as recipients.
                    if (emailPara == "NO")
                        emailPara = "";


                    emailCuerpo += "\r\n\r\n Cualquier aclaración o comentario, a la direccion de correo: " + CorreoEmisor + "\r\n\r\n Se anexan archivo PDF y XML con la información del CFDI. \r\n\r\n";

                    Error = "Una direccion de correo electronico esta mal escrita, verifiquela.";

                    if (emailcco != "NO" && emailcco != "")
                    {
                        //Modificado 23Oct2019 para enviar varios a multiples destinatarios email1;email2;email3
                        string[] correosCc = emailcco.Split(';');
                        foreach (string emailCC in correosCc)
                        {
                            MMensaje.Bcc.Add(emailCC.Trim()); //para que te llegue una copia a ti también
                        }
                    }

                    if (emailPara != "")
                    {
                        //Modificado 23Oct2019 para enviar varios a multiples destinatarios email1;email2;email3
                        string[] correos = emailPara.Split(';');
                        MMensaje.To.Add(Contactos[i]);
                    }
                    //Fin de Modificado 23Oct2019 para enviar varios a multiples destinatarios email1;email2;email3

                    Error = "Error al agregar datos al correo. El correo NO fue enviado.";
                    MMensaje.From = new MailAddress(CorreoEmisor2, RazonSocialEmisor, System.Text.Encoding.UTF8);
                    MMensaje.Subject = emailAsunto;
                    MMensaje.SubjectEncoding = System.Text.Encoding.UTF8;
                    MMensaje.Body = emailCuerpo;
                    MMensaje.BodyEncoding = System.Text.Encoding.UTF8;
                    MMensaje.IsBodyHtml = false;

                    Error = "Error al agregar archivo adjunto. El correo NO fue enviado.";

                    // The attachment names come from NombreArchivos, or from the document kind
                    // plus Serie+Folio when it is empty.
                    Attachment pdf = new Attachment(PdfStream, NombreArchivos.Trim() + ".pdf");
                    MMensaje.Attachments.Add(pdf);

                    if (EstadoDocumento == "" && XmlStream != null)
                    {
                        Attachment xml = new Attachment(XmlStream, NombreArchivos.Trim() + ".xml");
                        MMensaje.Attachments.Add(xml);
                    }

                    Error = "Error en las propiedades de conexion. El correo NO fue enviado.";

                    SmtpMail.Credentials = new System.Net.NetworkCredential(emailSmtpUsername, UserPassword);
                    SmtpMail.Port = 587;
                    SmtpMail.Host = emailSmtpHost;
                    SmtpMail.EnableSsl = true;

                    Error = "Error al enviar el correo. El correo NO fue enviado.";

                    SmtpMail.Send(MMensaje);
                    Error = "";

                    MMensaje.Attachments.Clear();
                    MMensaje.To.Clear();
                }

            }
            catch (Exception ex) { Error = Error + " " + ex.Message; }
        }
        /// <summary>
        /// Renders the report to PDF in memory. On failure it sets Error and returns null, so
        /// callers check Error before using the stream.
        /// </summary>
        protected MemoryStream CrearPDF(out string Error, LocalReport rptDocumento)
        {
            Warning[] Warnings;
            string reportType = "PDF";
            Error = "";

            try
            {
                string FilenameExtension, Encoding;
                string[] Stream;
                MemoryStream MemoryStream1 = new MemoryStream();

                // An empty device-info string keeps the renderer's default PDF settings. The mime
                // type and extension outputs both land in FilenameExtension, and neither is read.
                byte[] Bytes = rptDocumento.Render(reportType, "", out FilenameExtension, out Encoding, out FilenameExtension, out Stream, out Warnings);
                // A stream built from the byte array starts at position zero, ready to be attached
                // or written out.
                MemoryStream1 = new MemoryStream(Bytes);

                return MemoryStream1;
            }
            catch (Exception ex)
            {
                Error = "Crear Pdf: " + ex.Message + ex.InnerException;

                return null;
            }
        }
        /// <summary>
        /// Returns the stored CfdiXml or AcuseXml bytes of the selected document as a stream. Any
        /// other TipoXml returns an empty stream. A missing row, or a null column, lands in the
        /// catch, which sets a fixed message and returns null.
        /// </summary>
        protected MemoryStream CrearXml(out string Error, string Registro, string NombreDocumento, string TipoXml, string CodigoEmpresa)
        {
            try
            {
                clsDocumentos Documentos = new clsDocumentos();
                DataRow Documento;

                // Error from SeleccionarDocumento is passed through unchanged when the column read
                // below succeeds.
                Documentos.SeleccionarDocumento(out Error, Registro, NombreDocumento, out Documento, CodigoEmpresa);

                MemoryStream MemoryStream1 = new MemoryStream();

                if (TipoXml == "Cfdi")
                    MemoryStream1 = new MemoryStream((byte[])Documento["CfdiXml"]);
                else if (TipoXml == "Acuse")
                    MemoryStream1 = new MemoryStream((byte[])Documento["AcuseXml"]);

                return MemoryStream1;
            }
            catch { Error = "No se pudo crear el XML. (Correo NO enviado)"; return null; }
        }
        /// <summary>
        /// Does the same as CrearPDF, but uses the Excel rendering extension and a null device
        /// info.
        /// </summary>
        protected MemoryStream CrearXLS(out string Error, LocalReport rptDocumento)
        {
            Warning[] Warnings;
            string reportType = "Excel";

            Error = "";
            try
            {
                string FilenameExtension, Encoding;
                string[] Stream;
                MemoryStream MemoryStream1 = new MemoryStream();

                // A null device info leaves the Excel renderer's default settings in place.
                byte[] Bytes = rptDocumento.Render(reportType, null, out FilenameExtension, out Encoding, out FilenameExtension, out Stream, out Warnings);
                MemoryStream1 = new MemoryStream(Bytes);

                return MemoryStream1;
            }
            catch (Exception ex)
            {
                Error = "Crear xls: " + ex.Message + ex.InnerException;

                return null;
            }
        }
        /// <summary>
        /// Builds the QR image from the document's RFC, total and UUID. Any failure, including a
        /// document that cannot be loaded, yields a null image, which DatosReporte stores as an
        /// empty CBBQR.
        /// </summary>
        public void GeneraCBBQR(out Image Imagen, string IdDocumento, string NombreDocumento, string CodigoEmpresa, string Rfc)
        {
            //funcion para generar el Codigo de Barras Bidimencional del comporobante
            try
            {
                clsDocumentos Documentos = new clsDocumentos();
                DataRow Documento;
                string Error;

                Documentos.SeleccionarDocumento(out Error, IdDocumento, NombreDocumento, out Documento, CodigoEmpresa);

                // The document's own Rfc goes in the rr field, while the Rfc argument goes in re.
                string Rfce = Documento["Rfc"].ToString().Trim();                               // RFC del documento
                string Total = Documento["Total"].ToString().Trim();                            // Monto del comprobante
                string UUID = Documento["UUID"].ToString().Trim();                              // Folio fiscal UUID del comprobante

                // The total is padded to ten integer digits and six decimals. For example, 1234.5
                // becomes 0000001234.500000, using the current culture's decimal separator.
                Total = String.Format("{0:0000000000.000000}",Convert.ToDouble(Total));
                string imp = "?re=" + Rfc + "&rr=" + Rfce + "&tt=" + Total + "&id=" + UUID;     // Cadena final para el CBB_QR

                QRCodeEncoder qrCodigo = new QRCodeEncoder();
                qrCodigo.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;                     // Modo de codificacion
                qrCodigo.QRCodeScale = 9;                                                       // Tamaño de cuadricula (pixeles)
                qrCodigo.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;                 // 15% de recuperacion
                qrCodigo.QRCodeVersion = 7;                                                     // Tamaño maximo a codificar
                Imagen = qrCodigo.Encode(imp, System.Text.Encoding.UTF8);                       // Escritura de código.
            }
            catch { Imagen = null; }
        }
        /// <summary>
        /// Saves the image as BMP into memory and returns the stream's buffer. On failure it
        /// returns null with Error set.
        /// </summary>
        public byte[] ImageToByte(out string Error, Image pImagen)
        {
            byte[] Resultado = null;
            MemoryStream m = new MemoryStream();
            Error = "";
            try
            {
                pImagen.Save(m, ImageFormat.Bmp);
                Resultado = m.GetBuffer();
                m.Close();
            }
            catch (Exception ex) { Error = "Image to Byte: " + ex.Message; }
            return Resultado;
        }
        /// <summary>
        /// Collects the PDF and stored XML for a set of documents and sends them as one zip.
        /// Without RFC, the set is a Serie and a numeric folio range. With RFC, it is that
        /// receiver's documents in a date range, excluding empty and Eliminado states. Each row is
        /// rendered through LocalReporte and Enviar.
        /// </summary>
        public void ArchivosParaDescargar(out string Error, string Documento, string Serie, string FolioInicial, string FolioFinal, string FormatoImpresion, string RFC = "", string CodigoEmpresa = "")
        {
            Error = "";
            clsAccesoDatos Funcion = new clsAccesoDatos();

            LocalReport ReporteLocal = new LocalReport();
            DataTable Registros = new DataTable();

            string NombrePdf = "PDF.pdf";
            string NombreXml = "XML.xml";

            byte[] ArchivoXml = null;
            byte[] ArchivoPdf = null;

            string Sql = "";

            if (RFC == "")
            {
                // CfdiXml is aliased as ArchivoPDF so the DataTable gets a byte[] column able to
                // hold the rendered PDF. The empty name columns likewise give string columns for
                // the file names. The folio range is compared as numbers.
                Sql = "SELECT Id, '' AS NombrePDF, CfdiXml AS ArchivoPDF, '' AS NombreXML, CfdiXml AS ArchivoXML, (Serie+Folio) AS Folio FROM [Tabla]documento" + Documento + " WHERE Serie='" + Serie + "' AND Folio BETWEEN " + FolioInicial + " AND " + FolioFinal;
            }
            else
            {
                // The two folio arguments carry dates in this mode, formatted with the configured
                // FormatoFecha. The end moves to 23:00 of its day, so most of the final day is
                // included.
                FolioInicial = Convert.ToDateTime(FolioInicial).ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", ""));
                FolioFinal = Convert.ToDateTime(FolioFinal).AddHours(23).ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", ""));
                Sql = "SELECT Id, '' AS NombrePDF, CfdiXml AS ArchivoPDF, '' AS NombreXML, CfdiXml AS ArchivoXML, (Serie+Folio) AS Folio FROM [Tabla]documento" + Documento + " WHERE RfcReceptor='" + RFC + "' AND Fecha BETWEEN '" + FolioInicial + "' AND '" + FolioFinal + "' AND EstadoDocumento<>'' AND EstadoDocumento<>'Eliminado' ";
            }
            
            Registros = Funcion.RegistroConsultado(out Error, Sql, CodigoEmpresa);
            foreach (DataRow Registro in Registros.Rows)
            {
                // Each row gets its own report, rendered with the given print format and no
                // preview state.
                ReporteLocal = LocalReporte(out Error, Documento, Registro["Id"].ToString(), "", "", FormatoImpresion, "", "", CodigoEmpresa);

                // The [Tabla] prefix and the CFDI service value make Enviar build both file names.
                // Only the PDF bytes are written back, because the XML column already holds
                // CfdiXml from the query.
                Enviar(out Error, Registro["Id"].ToString(), ReporteLocal, RFC, Documento, FormatoImpresion, out NombreXml, out NombrePdf, out ArchivoXml, out ArchivoPdf, "", "true", "", CodigoEmpresa, "[Tabla]", "", "CFDI");

                Registro["NombrePDF"] = NombrePdf;
                Registro["ArchivoPDF"] = ArchivoPdf;
                Registro["NombreXML"] = NombreXml;

                // A failed row's message gets that row's Serie+Folio added.
                if (Error != "")
                    Error = Error + " Folio: " + Registro["Folio"] + " " + Error + " <br />";
            }

            // The zip is sent only when Error is empty after the loop and at least one row was
            // found.
            if (Error == "" && Registros.Rows.Count > 0)
                DescargaArchivo(out Error, Registros);
        }
        /// <summary>
        /// Zips each row's PDF and XML into the response under the names stored in the row. The zip
        /// name comes from the first and last rows' Folio values, for example CFDI_A10.zip for one
        /// row or CFDI_A10_A15.zip for several.
        /// </summary>
        public void DescargaArchivo(out string Error, DataTable TablaArchivos)
        {
            Error = "";

            try
            {
                string Nombre = "";

                if (TablaArchivos.Rows.Count == 1)
                    Nombre = "CFDI_" + TablaArchivos.Rows[0]["Folio"].ToString() + ".zip";
                else
                    Nombre = "CFDI_" + TablaArchivos.Rows[0]["Folio"].ToString() + "_" + TablaArchivos.Rows[TablaArchivos.Rows.Count - 1]["Folio"].ToString() + ".zip";

                HttpResponse Response = HttpContext.Current.Response;
                Response.Clear();
                Response.ClearContent();
                Response.ClearHeaders();
                Response.ContentType = "application/zip";
                Response.AddHeader("Content-Disposition", "inline; filename=" + Nombre);
                // Output is buffered so the whole zip is written before the flush.
                Response.BufferOutput = true;

                using (ZipFile ZipArchivos = new ZipFile())
                {
                    for (int i = 0; i < TablaArchivos.Rows.Count; i++)
                    {
                        // A row missing either file is left out of the zip entirely.
                        if (TablaArchivos.Rows[i]["ArchivoPDF"] != DBNull.Value && TablaArchivos.Rows[i]["ArchivoXML"] != DBNull.Value)
                        {
                            MemoryStream PDF = new MemoryStream();
                            PDF = new MemoryStream((Byte[])TablaArchivos.Rows[i]["ArchivoPDF"]);

                            MemoryStream XML = new MemoryStream();
                            XML = new MemoryStream((Byte[])TablaArchivos.Rows[i]["ArchivoXML"]);
                            
                            ZipArchivos.AddEntry(TablaArchivos.Rows[i]["NombrePDF"].ToString(), PDF);
                            ZipArchivos.AddEntry(TablaArchivos.Rows[i]["NombreXML"].ToString(), XML);
                        }
                    }

                    // Private cacheability keeps shared caches from storing the download.
                    Response.Cache.SetCacheability(HttpCacheability.Private);
                    // The zip is written straight into the response's output stream while the
                    // ZipFile is still open.
                    ZipArchivos.Save(Response.OutputStream);
                }
                Response.Flush();
                Response.Close();
                Response.End();
                Response.BufferOutput = false;
            }
            catch (Exception ex) { Error = ex.Message; }
        }
        /// <summary>
        /// Produces the file names and bytes for one document. The PDF is always rendered. The XML
        /// name and bytes are produced only when ServicioContratado contains CFDI, and otherwise
        /// stay empty and null.
        /// </summary>
        public void Enviar(out string Error, string IdDocumento, LocalReport ReporteLocal, string RfcEmisor, string Listado, string Formato, out string NombreXml, out string NombrePdf, out byte[] ArchivoXml, out byte[] ArchivoPdf
            , string CorreoEnvio = "", string Descargar = "", string Previa = "", string CodigoEmpresa = "", string Rfc = "", string Sucursal = "", string ServicioContratado = "")
        {
            NombreXml = "";
            NombrePdf = "";
            ArchivoXml = null;
            ArchivoPdf = null;

            // The base name is Serie_Folio_RfcEmisor_RfcReceptor. For example, serie A and folio
            // 120 give A_120_ followed by the two RFCs.
            string Nombre = NombreArchivos(IdDocumento, Listado, CodigoEmpresa, Rfc, Sucursal);

            NombrePdf = Nombre + ".pdf";

            // A rendering failure returns at once, leaving the XML outputs empty.
            CreaPdf(out Error, ReporteLocal, out ArchivoPdf);
            if (Error != "")
                return;

            if (ServicioContratado.Contains("CFDI"))
            {
                NombreXml = Nombre + ".xml";

                CreaXml(out Error, IdDocumento, out ArchivoXml, Listado, Formato, CodigoEmpresa, Rfc, Sucursal);
                if (Error != "")
                    return;
            }
        }
        /// <summary>
        /// Builds a report from the definition file's bytes, loaded through a ReportViewer, and
        /// binds every table from DatosReporte by name. If DatosReporte reports an error, the
        /// report is returned with neither a definition nor data sources.
        /// </summary>
        public LocalReport LocalReporte(out string Error, string Documento, string IdDocumento, string TipoDts, string IdCuenta, string Formato, string Previa = "",string Sistema ="", string CodigoEmpresa = "")
        {
            ReportViewer Imprimir = new ReportViewer();
            DataSet dts = new DataSet();
            clsAccesoDatos Funcion = new clsAccesoDatos();

            Error = "";
            // The format is mapped as given, so it must already include its extension.
            string RutaRDLC = HttpContext.Current.Server.MapPath("impresiones\\" + Formato);

            // The file is read before the try, so a missing definition file throws out of this
            // method.
            byte[] DefinicionRDLC = CargarRDLC(RutaRDLC);

            // An empty state keeps DatosReporte out of the acknowledgment branch. It loads the
            // normal header and breakdown by Folio with the company prefix.
            dts = DatosReporte(out Error, IdDocumento, Documento, "", "", CodigoEmpresa);

            if (Error == "")
            {
                try
                {
                    MemoryStream stream = new MemoryStream(DefinicionRDLC);
                    Imprimir.LocalReport.LoadReportDefinition(stream);
                    // Sources are cleared first so that only this DataSet's tables are bound.
                    Imprimir.LocalReport.DataSources.Clear();

                    foreach (DataTable dt in dts.Tables)
                        Imprimir.LocalReport.DataSources.Add(new ReportDataSource(dt.TableName, dt));
                }
                catch (Exception ex) { Error = ex.Message; }
            }

            return Imprimir.LocalReport;
        }
        /// <summary>
        /// Reads Serie, Folio and both RFCs of the document by Id and joins them with underscores.
        /// With no matching row, Rows[0] throws.
        /// </summary>
        public string NombreArchivos(string IdDocumento, string Listado, string CodigoEmpresa, string Rfc, string Sucursal)
        {
            string Error = "";
            DataTable Documento;
            clsAccesoDatos Funcion = new clsAccesoDatos();
            Documento = Funcion.RegistroConsultado(out Error, "SELECT Serie,Folio,RfcEmisor,RfcReceptor FROM " + Rfc + Sucursal + "documento" + Listado + " WHERE Id=" + IdDocumento, CodigoEmpresa);

            string Nombre = Documento.Rows[0]["Serie"].ToString() + "_" + Documento.Rows[0]["Folio"].ToString() + "_" + Documento.Rows[0]["RfcEmisor"].ToString() + "_" + Documento.Rows[0]["RfcReceptor"].ToString();

            return Nombre;
        }
        /// <summary>
        /// Reads the whole report definition file into a byte array sized to the file's length.
        /// </summary>
        private byte[] CargarRDLC(string RutaRDLC)
        {
            FileStream archivoRDLC = new FileStream(RutaRDLC, FileMode.Open, FileAccess.Read);
            byte[] st = new byte[archivoRDLC.Length];
            archivoRDLC.Read(st, 0, st.Length);

            return st;
        }
        /// <summary>
        /// Doubles every single quote and turns null into an empty string, so the value can sit
        /// inside a quoted SQL literal. For example, a'b becomes a''b.
        /// </summary>
        private string TextoSql(string Valor)
        {
            return (Valor ?? "").Replace("'", "''");
        }
        /// <summary>
        /// Shared data-access instance used by DatosReporte and the mail methods. Some methods
        /// declare a local Funcion that hides it.
        /// </summary>
        private clsAccesoDatos Funcion = new clsAccesoDatos();
        /// <summary>
        /// Renders the report to PDF as a byte array. On failure, ArchivoPdf stays null and Error
        /// holds the message.
        /// </summary>
        public void CreaPdf(out string Error, LocalReport Impresiones, out byte[] ArchivoPdf)
        {
            Warning[] Warnings;
            string reportType = "PDF";
            Error = "";
            ArchivoPdf = null;
            try
            {
                string FilenameExtension, Encoding;
                string[] Stream;
                ArchivoPdf = Impresiones.Render(reportType, "", out FilenameExtension, out Encoding, out FilenameExtension, out Stream, out Warnings);
            }
            catch (Exception ex)
            {
                Error = "Crear Pdf: " + ex.Message + ex.InnerException;
            }
        }
        /// <summary>
        /// Returns the CfdiXml bytes stored for the document Id. A missing row or a null column is
        /// reported as a Crear Xml error, with ArchivoXml left null.
        /// </summary>
        public void CreaXml(out string Error, string IdDocumento, out byte[] ArchivoXml, string Listado, string Formato, string CodigoEmpresa, string Rfc, string Sucursal)
        {
            DataTable Datos;
            clsAccesoDatos Funcion = new clsAccesoDatos();
            Error = "";
            ArchivoXml = null;

            try
            {
                // The table name is built from the Rfc and Sucursal prefix plus the listing name,
                // and the Id is inserted unquoted as a number.
                Datos = Funcion.RegistroConsultado(out Error, "SELECT RfcEmisor,CfdiXml FROM " + Rfc + Sucursal + "documento" + Listado + " WHERE Id=" + IdDocumento, CodigoEmpresa);
                ArchivoXml = (Byte[])Datos.Rows[0]["CfdiXml"];

                string Archivo = HttpContext.Current.Server.MapPath("impresiones\\" + Funcion.DatoTablas("SELECT Archivo FROM " + Rfc + Sucursal + "formatoimpresion WHERE Documento='" + Listado + "' AND Formato='" + Formato + "'", CodigoEmpresa));
            }
            catch (Exception ex) { Error = "Crear Xml: " + ex.Message; }
        }
    }
}
