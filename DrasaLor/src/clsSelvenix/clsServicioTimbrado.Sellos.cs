/*
 * Cancels issued CFDI documents through a stamping provider, and supplies helpers that prepare
 * certificates, sign strings and build XML attributes and pipe-delimited strings. CancelaCFDI
 * reads the document's state and UUID from the database. It calls CrearCertificado to turn the
 * company's stored certificate and encrypted key into base64 PEM text through temporary files,
 * authenticates with the provider, sends the cancellation, stores the returned acknowledgement and
 * maps its status code to an error. Sello and SelloDig load the same certificate and PKCS#8 key
 * with Chilkat to get the certificate number and encoded certificate, or an SHA-256 RSA signature.
 * AgregaAtributo and AgregaDatoCO apply the same formatting, cleanup (QuitarCharInvalidos) and
 * inclusion rule (Agregar), so equal inputs give equal text in the XML attribute and in the
 * delimited string.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
using System.Data;
using System.Web.Mvc;
using System.IO;
using Ionic.Zip;
using System.Xml;
using System.Text;
using System.Net.Mail;
using Microsoft.Reporting.WebForms;
using Chilkat;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.ServiceModel;
using System.IO.Compression;

using System.Security.Cryptography.Xml;



namespace DrasaLor.clsSelvenix
{
    public partial class clsServicioTimbrado : System.Web.UI.Page
    {
        /// <summary>
        /// Cancels the CFDI tied to one document; Error comes back empty on success, or holds a
        /// query, certificate, service or status message. NombreDocumento picks the document table
        /// and the join column, and Empresa is the table prefix used only by the UPDATE that stores
        /// the acknowledgement.
        /// </summary>
        public void CancelaCFDI(out string Error, string IdDocumento, string CodigoEmpresa, string NombreDocumento = "", string Empresa = "")
        {
          
           
            DataTable dtCFDI = new DataTable();

            // Read once up front; only the value "SW" leads to a cancellation request below.
            string ProveedorDeTimbrado = ProveedordeTimbrado();
            Error = "";

            
            if (Empresa == "") 
                Empresa = "[Tabla]";
  
            // An empty name falls back to the invoice table, so the SELECT reads documentofactura
            // joined on FolioFactura.
            if (NombreDocumento=="")
                NombreDocumento = "factura";

            // NombreDocumento is concatenated into a table name, so only letters, digits and
            // underscores are accepted; for example "factura;x" is rejected here before any SQL
            // runs.
            if (!EsNombreTablaValido(NombreDocumento))
            {
                Error = "Nombre de documento no valido.";
                return;
            }

            // Each document type has its own emitted-CFDI table and folio column: payments join
            // cfdiemitidoscobros on FolioFactura, credits join cfdiemitidos on FolioCredito, and
            // everything else joins on FolioFactura.
            if (NombreDocumento == "CobroCfdi")
                dtCFDI = RegistroConsultado(out Error, "SELECT d.Estado,c.UUID FROM [Tabla]documento" + NombreDocumento + " d INNER JOIN [Tabla]cfdiemitidoscobros c ON d.Folio=c.FolioFactura WHERE d.Folio='" + EscaparValorSql(IdDocumento) + "'");
            else if (NombreDocumento == "CreditoCliente" || NombreDocumento == "creditocliente")
                dtCFDI = RegistroConsultado(out Error, "SELECT d.Estado,c.UUID FROM [Tabla]documento" + NombreDocumento + " d INNER JOIN [Tabla]cfdiemitidos c ON d.Folio=c.FolioCredito WHERE d.Folio='" + EscaparValorSql(IdDocumento) + "'");
            else
                dtCFDI = RegistroConsultado(out Error, "SELECT d.Estado,c.UUID FROM [Tabla]documento" + NombreDocumento + " d INNER JOIN [Tabla]cfdiemitidos c ON d.FolioFactura=c.FolioFactura WHERE d.FolioFactura='" + EscaparValorSql(IdDocumento) + "'");
            
            // RegistroConsultado reports a query failure through Error, and the method stops with
            // that message.
            if (Error != "")
                return;

            if (dtCFDI.Rows.Count == 0)
            {
                Error = "No se encontro el CFDI emitido del documento.";
                return;
            }

            byte[] ArchivoKey=null;
            byte[] ArchivoPfx;
            string CerPEM="", KeyPEM="", Contrasena;
            // Only the first matching row's UUID is sent, so one call cancels a single CFDI even
            // if the join returns several rows.
            string[] UUIDs = { dtCFDI.Rows[0]["UUID"].ToString() };
            string RfcEmpresa = DatoTablas("SELECT Rfc FROM empresas WHERE Codigo='" + EscaparValorSql(CodigoEmpresa)  + "'");

            // The document's Estado decides between the test endpoints ("Prueba") and the
            // production endpoints further down.
            string strEstado = dtCFDI.Rows[0]["Estado"].ToString();
            Error = "";
            byte[] acuse= null;

            // Produces the base64 PEM text of the certificate and key that CancelarPEM needs; on
            // failure the method ends with the suffix added so the caller can tell where it
            // failed.
            CrearCertificado(CodigoEmpresa,RfcEmpresa,out ArchivoPfx, out CerPEM, out KeyPEM, out Contrasena, out Error);
            if (Error != "")
            {
                Error= Error + " CrearCertificadoCancelacion";
            }
            else
            {
            

                // For this provider the method returns here with Error empty and no cancellation
                // request sent.
                if (ProveedorDeTimbrado == "Dfacture")
                {
                    return;
                }
                else if (ProveedorDeTimbrado == "SW")
                {
                    if (strEstado == "Prueba")
                    {
                        // Test path: fixed demo credentials and the test service clients; any
                        // exception from the services becomes Error and ends the method.
                        try
                    {
                        // Crear instancias de los servicios de autenticacion y cancelacion

                        DrasaLor.pruebaautenticacion.wsAutenticacionSoapClient svAutenticacion = new DrasaLor.pruebaautenticacion.wsAutenticacionSoapClient();
                        DrasaLor.pruebacancelacion.wsCancelacionSoapClient svCancelacion = new DrasaLor.pruebacancelacion.wsCancelacionSoapClient();

                        // Autenticarse y obtener token de autenticación
                        string usuarioSW = "demo";
                        string contraseñaSW = "<CONTRASENA_PRUEBA_SW>";
                        // The token from basic authentication must be obtained before CancelarPEM,
                        // which takes it as its last argument.
                        string token = svAutenticacion.AutenticarBasico(usuarioSW, contraseñaSW);


                        string ac;
                        //Archivo .cer y .key en formato PEM
                        ac = svCancelacion.CancelarPEM(CerPEM, KeyPEM, RfcEmpresa, UUIDs, token);

                        // The acknowledgement text is stored as UTF-8 bytes through the @Datos
                        // parameter; the row is chosen with the same folio column the SELECT used
                        // for this document type.
                        acuse = System.Text.Encoding.UTF8.GetBytes(ac);
                        if (NombreDocumento=="CobroCfdi")
                            InsertarArchivo(out Error, "UPDATE " + Empresa + "cfdiemitidoscobros SET AcuseXml= @Datos WHERE FolioFactura = '" + EscaparValorSql(IdDocumento) + "'", acuse);
                        else if (NombreDocumento == "CreditoCliente" || NombreDocumento == "creditocliente")
                            InsertarArchivo(out Error, "UPDATE " + Empresa + "cfdiemitidos SET AcuseXml= @Datos WHERE FolioCredito = '" + EscaparValorSql(IdDocumento) + "'", acuse);
                        else
                            InsertarArchivo(out Error, "UPDATE " + Empresa + "cfdiemitidos SET AcuseXml= @Datos WHERE FolioFactura = '" + EscaparValorSql(IdDocumento) + "'", acuse);

                        // The acknowledgement is read back as XML into a DataSet to get the first
                        // Folios row's EstatusUUID. Codes 203, 204, 205 and 402 replace Error with
                        // a message. Any other code leaves Error as InsertarArchivo set it. Parse
                        // failures or a missing Folios table are swallowed.
                        try
                        {
                            DataSet ds = new DataSet();


                            MemoryStream oDatosArchivostring = new MemoryStream(acuse);
                            ds.Clear();
                            ds.ReadXml(oDatosArchivostring);


                            oDatosArchivostring.Dispose();
                            oDatosArchivostring.Close();

                            if (ds.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "203")
                                Error = "Error: La Factura no se cancelo. El UUDI no corresponde al emisor.";
                            else if (ds.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "204")
                                Error = "Error: La Factura no se cancelo. El CFDI no aplica para la cancelacion.";
                            else if (ds.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "205")
                                Error = "Error: La Factura no se cancelo. El UUID no se encontro, INTENTELO MAS TARDE";
                            else if (ds.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "402")
                                Error = "Error: La Factura no se cancelo. El contribuyente no se encuentra en la LCO o la validez  de oblicaciones se reporte como negativa.";

                        }
                        catch (Exception)
                        {
                        }  
                    }
                    catch (Exception ex)
                    {
                        // Authentication or cancellation faults reach here, and the
                        // acknowledgement is not stored in that case.
                        Error = ex.Message;
                        return;
                    }
                    }
                    else
                    {
                        // Production path: same sequence as the test path, but with production
                        // service clients and credentials read from the UsuarioSW and ContrasenaSW
                        // app settings.
                        try
                        {
                            DrasaLor.smartwebautenticacion.wsAutenticacionSoapClient svAutenticacion = new DrasaLor.smartwebautenticacion.wsAutenticacionSoapClient();
                            DrasaLor.smartwebcancelacion.wsCancelacionSoapClient svCancelacion = new DrasaLor.smartwebcancelacion.wsCancelacionSoapClient();

                            // Autenticarse y obtener token de autenticación
                            string usuarioSW = System.Configuration.ConfigurationManager.AppSettings["UsuarioSW"];
                            string contraseñaSW = System.Configuration.ConfigurationManager.AppSettings["ContrasenaSW"];
                            string token = svAutenticacion.AutenticarBasico(usuarioSW, contraseñaSW);


                            // Cancelar
                            string ac;
                            ac = svCancelacion.CancelarPEM(CerPEM, KeyPEM, RfcEmpresa, UUIDs, token);

                            acuse = System.Text.Encoding.UTF8.GetBytes(ac);
                            // Same table and folio-column choice as the SELECT, so the
                            // acknowledgement lands on the CFDI row that was just cancelled.
                            if (NombreDocumento == "CobroCfdi")
                                InsertarArchivo(out Error, "UPDATE " + Empresa + "cfdiemitidoscobros SET AcuseXml= @Datos WHERE FolioFactura = '" + EscaparValorSql(IdDocumento) + "'", acuse);
                            else if (NombreDocumento == "CreditoCliente" || NombreDocumento == "creditocliente")
                                InsertarArchivo(out Error, "UPDATE " + Empresa + "cfdiemitidos SET AcuseXml= @Datos WHERE FolioCredito = '" + EscaparValorSql(IdDocumento) + "'", acuse);
                            else
                                InsertarArchivo(out Error, "UPDATE " + Empresa + "cfdiemitidos SET AcuseXml= @Datos WHERE FolioFactura = '" + EscaparValorSql(IdDocumento) + "'", acuse);

                            try
                            {
                                DataSet ds = new DataSet();
                                
                                
                                    MemoryStream oDatosArchivostring = new MemoryStream(acuse);
                                    ds.Clear();
                                    ds.ReadXml(oDatosArchivostring);

                                
                                      oDatosArchivostring.Dispose();
                                        oDatosArchivostring.Close();
                                
                                // Same status-code mapping as the test path, but the messages have
                                // no "Error:" prefix; an unlisted code keeps whatever
                                // InsertarArchivo reported.
                                if (ds.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "203")
                                    Error = "La Factura no se cancelo. El UUDI no corresponde al emisor.";
                                else if ( ds.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "204")
                                    Error = "La Factura no se cancelo. El CFDI no aplica para la cancelacion.";
                                else if (ds.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "205")
                                    Error = "La Factura no se cancelo. El UUID no se encontro, INTENTELO MAS TARDE";
                                else if (ds.Tables["Folios"].Rows[0]["EstatusUUID"].ToString() == "402")
                                    Error = "La Factura no se cancelo. El contribuyente no se encuentra en la LCO o la validez  de oblicaciones se reporte como negativa.";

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
        /// Doubles every single quote so a value can sit inside a quoted SQL literal, for example
        /// O'Neil becomes O''Neil; null becomes an empty string.
        /// </summary>
        private static string EscaparValorSql(string valor)
        {
            if (valor == null)
                return "";
            return valor.Replace("'", "''");
        }

        /// <summary>
        /// Returns true only for a non-empty string made solely of ASCII letters, digits and
        /// underscores; "CobroCfdi" passes, while "" and "a-b" fail.
        /// </summary>
        private static bool EsNombreTablaValido(string nombre)
        {
            return !string.IsNullOrEmpty(nombre)
                && nombre.All(c => (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_');
        }

        /// <summary>
        /// Builds PEM and PFX forms of a company's certificate and key. It writes files named from
        /// IdEmisor under the site's /pfx/ folder, returns the PFX bytes, the base64 of each PEM
        /// file and the decrypted password, and reports failures through Error. Each failed step
        /// sets ArchivoPfx to null and returns; the finally block still runs.
        /// </summary>
        private void CrearCertificado(string IdEmisor, string RfcEmpresa, out byte[] ArchivoPfx, out string CerPEM, out string KeyPEM, out string Contrasena, out string Error )
        {
            Error = "";
            CerPEM = "";
            KeyPEM = "";
            DataTable dt;
            DataRow dr;
            clsEmpresas Empresas = new clsEmpresas();
            byte[] ArchivoCer, ArchivoKey;

            // File names are the IdEmisor value followed by a fixed suffix, so two calls for the
            // same company at the same time write the same files.
            string ruta = System.Web.HttpContext.Current.Server.MapPath("/pfx/") + IdEmisor;

            string rutaPFX = ruta + "prueba.pfx";
            string rutaCER = ruta + "pruebac.pem";
            string rutaKEY = ruta + "pruebar.pem";
            //Chilkat
            try
            {


                // Throws when the company has no row; the catch turns that into the
                // reload-your-certificate message.
                dr = SeleccionarEmpresa(IdEmisor).Rows[0];
                Contrasena = dr["ContrasenaCertificado"].ToString();
                Contrasena = DesEncriptar(Contrasena);
                ArchivoCer = (byte[])dr["CertificadoDigital"];
                ArchivoKey = (byte[])dr["ClavePrivada"];

                bool success;
                Chilkat.PrivateKey key = new Chilkat.PrivateKey();
                Chilkat.PrivateKey key2 = new Chilkat.PrivateKey();
                Chilkat.Cert cert = new Chilkat.Cert();
                Chilkat.Cert cert2 = new Chilkat.Cert();

                // The stored certificate bytes are loaded, then exported to a PEM file and
                // reloaded from it into cert2, which is the object that later receives the key and
                // builds the PFX.
                success = cert.LoadFromBinary(ArchivoCer);
                if (success != true)
                {
                    Error = "No se pudo abrir el archivo certificado.";
                    ArchivoPfx = null;
                    return;
                }

                success = cert.ExportCertPemFile(rutaCER);
                if (success != true)
                {
                    Error = "Error al convertir el certificado a formato PEM.";
                    ArchivoPfx = null;
                    return;
                }

                success = cert2.LoadFromFile(rutaCER);
                if (success != true)
                {
                    Error = "No se pudo cargar el archivo de certificado PEM.";
                    ArchivoPfx = null;
                    return;
                }

                // The key is stored as encrypted PKCS#8, so the decrypted password must match, or
                // this step fails.
                success = key.LoadPkcs8Encrypted(ArchivoKey, Contrasena);
                if (success != true)
                {
                    Error = "No se pudo abrir archivo KEY o contraseña invalida.";
                    ArchivoPfx = null;
                    return;
                }

                // The key is written twice: a PKCS#8 PEM that is reloaded into key2 for the PFX,
                // and an RSA PEM whose file text becomes KeyPEM.
                success = key.SavePkcs8PemFile(ruta+"pruebak.pem");
                if (success != true)
                {
                    Error = "Error al convertir el certificado a formato PEM.";
                    ArchivoPfx = null;
                    return;
                }
                success = key.SaveRsaPemFile(rutaKEY);
                if (success != true)
                {
                    Error = "Error al convertir el certificado a formato PEM.";
                    ArchivoPfx = null;
                    return;
                }
                success = key2.LoadPemFile(ruta + "pruebak.pem");
                if (success != true)
                {
                    Error = "No se pudo cargar el archivo de Llave Privada PEM.";
                    ArchivoPfx = null;
                    return;
                }



                // Fails when the key does not belong to the certificate, which stops a mismatched
                // pair from being exported.
                success = cert2.SetPrivateKey(key2);
                if (success != true)
                {
                    Error = "La llave privada no fue creada para este certificado.";
                    ArchivoPfx = null;
                    return;
                }

                success = cert2.ExportToPfxFile(rutaPFX, Contrasena, true);
                if (success != true)
                {
                    Error = "No se pudo crear el archivo pfx.";
                    ArchivoPfx = null;
                    return;
                }

                // The PFX file is read back whole into a byte array the size of the file.
                FileStream archivo = new FileStream(rutaPFX, FileMode.Open, FileAccess.Read);
                byte[] btrPFX = new byte[archivo.Length];
                archivo.Read(btrPFX, 0, btrPFX.Length);

                ArchivoPfx = btrPFX;

                // CerPEM and KeyPEM are base64 of the PEM file bytes, which include the header
                // lines, not just the DER data.
                byte[] Cerbinario = System.IO.File.ReadAllBytes(rutaCER);
                CerPEM = Convert.ToBase64String(Cerbinario);
                byte[] Keybinario = System.IO.File.ReadAllBytes(rutaKEY);
                KeyPEM = Convert.ToBase64String(Keybinario);

                archivo.Dispose();
                archivo.Close();

            }
            catch (Exception ex)
            {
                ArchivoPfx = null;
                Contrasena = "";
                Error = "No se encontro el cerficado, vuelva a cargar su Certificado de Sellos Digitales.  " + ex.Message;
            }
            finally
            {
                // Only the two key PEM files are removed; the certificate PEM and the PFX stay on
                // disk. BorrarArchivo swallows errors, so cleanup cannot replace the outcome set
                // above.
                BorrarArchivo(ruta + "pruebak.pem");
                BorrarArchivo(rutaKEY);
            }
        }

        /// <summary>
        /// Deletes a file if it exists and ignores any failure, such as a locked file or a missing
        /// folder.
        /// </summary>
        private static void BorrarArchivo(string rutaArchivo)
        {
            try
            {
                if (File.Exists(rutaArchivo))
                    File.Delete(rutaArchivo);
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Reads the certificate, key and encrypted password from the first company row. Every
        /// missing item adds its own message to Error, so several problems are reported together,
        /// and the outputs are filled only when none is missing. An empty table throws.
        /// </summary>
        private void CrearCertificados(out string Error, DataTable dtEmpresa, out byte [] ArchivoCer, out byte[] ArchivoKey, out string Contrasena)
        {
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
                Contrasena = DesEncriptar(Contrasena);
            }
        }
        /// <summary>
        /// Loads the certificate and encrypted key to check that they open and that the key imports
        /// into RSA, then derives the certificate number and the encoded certificate. Each check
        /// first sets the message it would leave in Error, then returns at once if the step fails.
        /// </summary>
        public void Sello(out string Error, out string noCertificado, out string Certificado, string Contrasena, Byte[] ArchivoCer, Byte[] ArchivoKey)
        {
            noCertificado = "";
            Certificado = "";
            bool success;
            Chilkat.PrivateKey key = new Chilkat.PrivateKey();
            Chilkat.Cert cert = new Chilkat.Cert();
            Chilkat.Rsa rsa = new Chilkat.Rsa();

            Error = "No se pudo desbloquear componente Chilkat RSA";
            success = rsa.UnlockComponent("<CHILKAT_UNLOCK_CODE>");
            if (success != true)
                return;

            Error = "No se pudo abrir el archivo certificado.";
            success = cert.LoadFromBinary(ArchivoCer);
            if (success != true)
                return;

            Error = "No se pudo abrir archivo KEY o contraseña invalida.";
            success = key.LoadPkcs8Encrypted(ArchivoKey, Contrasena);
            if (success != true)
                return;

            String strKey = key.GetXml();

            Error = "La contraseña del certificado puede ser incorrecta, verifiquela.";
            success = rsa.ImportPrivateKey(strKey);
            if (success != true)
                return;

            rsa.LittleEndian = false;
            rsa.Charset = "utf-8";
            rsa.EncodingMode = "base64";

            
            try
            {
                string strNoCert = cert.SerialNumber;
                // Takes the character at each odd index from 1 to 39, which gives 20 characters;
                // for a serial such as "A1B2C3…" this yields "123…". A serial shorter than 40
                // characters throws and lands in the catch.
                noCertificado = strNoCert.Substring(1, 1) + strNoCert.Substring(3, 1) + strNoCert.Substring(5, 1) + strNoCert.Substring(7, 1) + strNoCert.Substring(9, 1) + strNoCert.Substring(11, 1) + strNoCert.Substring(13, 1) + strNoCert.Substring(15, 1) + strNoCert.Substring(17, 1) + strNoCert.Substring(19, 1) + strNoCert.Substring(21, 1) + strNoCert.Substring(23, 1) + strNoCert.Substring(25, 1) + strNoCert.Substring(27, 1) + strNoCert.Substring(29, 1) + strNoCert.Substring(31, 1) + strNoCert.Substring(33, 1) + strNoCert.Substring(35, 1) + strNoCert.Substring(37, 1) + strNoCert.Substring(39, 1);

                Certificado = cert.GetEncoded();
                int iLen = Certificado.Length;
                // Drops the last two characters of the encoded certificate; a string shorter than
                // two characters throws into the catch.
                Certificado = Certificado.Substring(0, iLen - 2);
            }
            catch (Exception)
            {
                Error = "Hay un problema con los sellos digitales";
            }
            Error = "";
            return;
        }


        /// <summary>
        /// Signs strOriginal with the decrypted RSA key, using SHA-256 and utf-8, and returns the
        /// signature as base64. If the key cannot be opened or imported, SelloDigital stays empty,
        /// and the local Error text never reaches the caller.
        /// </summary>
        public void SelloDig(out string SelloDigital, string strOriginal, string Contrasena, Byte[] ArchivoKey)
        {
            string Error = "";
            bool success;
            Chilkat.PrivateKey key = new Chilkat.PrivateKey();
            Chilkat.Rsa rsa = new Chilkat.Rsa();

            SelloDigital = "";

            Error = "No se pudo abrir archivo KEY o contraseña invalida.";
            success = key.LoadPkcs8Encrypted(ArchivoKey, Contrasena);
            if (success != true)
                return;

            String strKey = key.GetXml();

            Error = "La contraseña del certificado puede ser incorrecta, verifiquela.";
            success = rsa.ImportPrivateKey(strKey);
            if (success != true)
                return;


            rsa.LittleEndian = false;
            rsa.Charset = "utf-8";
            rsa.EncodingMode = "base64";

            SelloDigital = rsa.SignStringENC(strOriginal, "SHA256");
            return;
        }

        /// <summary>
        /// Formats valor according to tipo, cleans it, and appends it as an attribute of nodo only
        /// when Agregar allows it. Only xsi:schemaLocation is created with the xsi prefix in the
        /// EspacioDeNombres namespace; every other name is created without a namespace.
        /// </summary>
        public void AgregaAtributo(string obligatorio, string tipo, ref XmlDocument CCXml, ref XmlNode nodo, string atributo, string valor, string EspacioDeNombres)
        {
            XmlAttribute a;
            string strTmp = valor;

            // Money-style types fix the decimal count: "$" gives 2, "$3" gives 3, "$4" gives 4,
            // "$6" gives 6 and "$0" gives 0; for example "7.5" with "$4" becomes "7.5000". A
            // non-numeric valor throws FormatException, which is not caught here.
            if (tipo == "$")
                valor = String.Format("{0:0.00}", System.Convert.ToDouble(strTmp));

            if (tipo == "$3")
                valor = String.Format("{0:0.000}", System.Convert.ToDouble(strTmp));

            if (tipo == "$4")
                valor = String.Format("{0:0.0000}", System.Convert.ToDouble(strTmp));

            if (tipo == "$6")
                valor = String.Format("{0:0.000000}", System.Convert.ToDouble(strTmp));

            if (tipo == "$0")
                valor = String.Format("{0:0}", System.Convert.ToDouble(valor));

            valor = QuitarCharInvalidos(valor);

            // Runs after formatting, so an optional "$" value of "0" has already become "0.00",
            // which still parses as zero and is left out.
            if (Agregar(obligatorio, tipo, valor) == "SI")
            {
                if (atributo == "xsi:schemaLocation")
                    a = CCXml.CreateAttribute("xsi", "schemaLocation", EspacioDeNombres);
                else
                    a = CCXml.CreateAttribute(atributo);

                a.Value = valor;
                nodo.Attributes.Append(a);
            }
        }

        /// <summary>
        /// Applies the same formatting, cleanup and inclusion rule as AgregaAtributo, but appends
        /// the value followed by "|" to CO; for example CO "|A|" plus "5" with tipo "$" becomes
        /// "|A|5.00|". Skipped values add no delimiter.
        /// </summary>
        public void AgregaDatoCO(ref string CO, string obligatorio, string tipo, string campo, string valor, string SWReferencia)
        {
            string strTmp = valor;

            if (tipo == "$")
                valor = String.Format("{0:0.00}", System.Convert.ToDouble(strTmp));

            if (tipo == "$3")
                valor = String.Format("{0:0.000}", System.Convert.ToDouble(strTmp));

            if (tipo == "$4")
                valor = String.Format("{0:0.0000}", System.Convert.ToDouble(strTmp));

            if (tipo == "$6")
                valor = String.Format("{0:0.000000}", System.Convert.ToDouble(strTmp));

            if (tipo == "$0")
                valor = String.Format("{0:0}", System.Convert.ToDouble(valor));

            valor = QuitarCharInvalidos(valor);

            if (Agregar(obligatorio, tipo, valor) == "SI")
                CO = CO + valor + "|";
        }

        /// <summary>
        /// Trims the value, removes control characters 0–31 and 127, and collapses a run of spaces
        /// into one; "a  b\tc" becomes "a bc". A removed character resets the previous-character
        /// check, so spaces on both sides of it are both kept.
        /// </summary>
        private static string QuitarCharInvalidos(string dato)
        {
            string charnow = "";
            string charnext = "";
            string strChar = "";
            int l = 0;
            
            dato = dato.Trim();

            for (l = 0; l <= (dato.Length - 1); l++)
            {
                charnext = dato.Substring(l,1);
                switch (charnext)
                {
                        default:
                            char character = Convert.ToChar(charnext);
                            int asciicode = (int)character;
                            if (asciicode == 127)
                            {
                                charnext = "";
                                break;
                            }
                            if (((asciicode>=0) && (asciicode<=31)))
                            {
                                charnext = "";
                            }
                            break;
                }
                        

                if ((charnow==" ") && (charnext==" "))
                {
                }
                else
                {
                    strChar += charnext;
                }
                

                charnow = charnext;
            }
            return strChar;
        }

        /// <summary>
        /// Returns "SI" or "NO". Mandatory ("S") values are always added. Optional values are
        /// dropped when empty for types C, N, D and "$", and also when zero for N and "$". Any
        /// other type, such as "$4", is always added.
        /// </summary>
        private static string Agregar(string obligatorio, string tipo, string valor)
        {
            string agregarAtributo = "SI";

            if (obligatorio == "S")
                agregarAtributo = "SI";
            else
            {
                switch (tipo)
                {
                    case "C":
                        if (valor.Length == 0)
                            agregarAtributo = "NO";
                        break;

                    case "N":
                        if (valor.Length == 0)
                            agregarAtributo = "NO";
                        else if (Convert.ToDouble(valor) == 0)
                            agregarAtributo = "NO";
                        break;

                    case "D":
                        if (valor.Length == 0)
                            agregarAtributo = "NO";
                        break;

                    case "$":
                        if (valor.Length == 0)
                            agregarAtributo = "NO";
                        else if (Convert.ToDouble(valor) == 0)
                            agregarAtributo = "NO";
                        break;
                }
            }
            return agregarAtributo;
        }

        /// <summary>
        /// A "Cuota" amount is returned as is; any other application type is treated as a
        /// percentage, so "16" becomes "0.16". Both parsing and ToString use the current culture.
        /// </summary>
        protected string TasaOCuota(string Monto , string TipoAplicacion)
        {
            double a = 0;

            double doubleTasa = Convert.ToDouble(Monto);

            if (TipoAplicacion == "Cuota")
                a = doubleTasa;
            else
            {
                a = (doubleTasa / 100);
            }

            return a.ToString();
        }
        /// <summary>
        /// Returns "Gravado" as soon as one active detail line of the document has a transferred
        /// tax whose application type is not "Exento"; otherwise it returns an empty string. An
        /// invalid table name, a failed query or no rows all give the empty string.
        /// </summary>
        public string ExisteGravado(string FolioDocumento, string Documento)
        {
            string Regreso = "";
            string Error = "";
            DataTable dtGravado = new DataTable();

            if (!EsNombreTablaValido(Documento))
                return Regreso;

            dtGravado = RegistroConsultado(out Error, "SELECT i.TipoAplicacion AS Gravado FROM [Tabla]desglose" + Documento + " d INNER JOIN [Tabla]articulosimpuestos a ON d.CodigoArticulo=a.CodigoArticulo INNER JOIN [Tabla]impuestos i ON a.CodigoImpuesto=i.Codigo WHERE d.FolioDocumento='" + EscaparValorSql(FolioDocumento) + "' AND d.Estado='Activo'  AND i.TipoImpuesto='Trasladado'");
            for (int i = 0; i < dtGravado.Rows.Count; i++)
            {
                if (dtGravado.Rows[i]["Gravado"].ToString() != "Exento")
                {
                    Regreso = "Gravado";
                    return Regreso;
                }
            }
            return Regreso;
        }
        /// <summary>
        /// True only when the code matches a row in the taxes table, meaning DatoTablas returned
        /// non-empty text.
        /// </summary>
        public bool ComprobarImpuestos(string CodigoImpuesto)
        {
            bool Regreso = false;
            string Impuesto = "";

            Impuesto = DatoTablas("SELECT Codigo FROM [Tabla]impuestos WHERE Codigo = '" + EscaparValorSql(CodigoImpuesto) + "'");
            if (Impuesto != "")
                Regreso = true;

            return Regreso;
        }

        /// <summary>
        /// Builds a LocalReport from the .rdlc file named by TipoImpresion, with the path resolved
        /// relative to the current request. If DatosReporte reports an error, the report comes back
        /// with no path and no data sources.
        /// </summary>
        public LocalReport CrearLocalReport(out string Error, string Registro, string Documento, string TipoImpresion, string CodigoEmpresa)
        {
            Error = "";
            string strRuta = HttpContext.Current.Server.MapPath("..\\..\\impresiones\\" + TipoImpresion +".rdlc");
            LocalReport lrReporte = new LocalReport();
            DataSet dsReporte = new DataSet();

            dsReporte = DatosReporte(out Error, Registro, Documento, TipoImpresion, CodigoEmpresa);
            if (Error != "")
                return lrReporte;


            lrReporte.ReportPath = strRuta;
            // Each table is registered under its TableName, so those names must match the dataset
            // names the .rdlc file expects.
            foreach (DataTable DT in dsReporte.Tables)
                lrReporte.DataSources.Add(new ReportDataSource(DT.TableName, DT));
            return lrReporte;
        }
    }
}
