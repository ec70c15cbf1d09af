/*
 * Serves remote clients that query and change the company database and handle electronic invoices
 * (CFDI): stamping, downloading as a zip of PDF and XML, cancelling and mailing them. Each public
 * method first calls DatosEmpresa with the caller's credentials and company code and stops as soon
 * as the out Error string is non-empty; an empty Error means success throughout. SQL text is built
 * by concatenation and handed to RegistroConsultado, DatoTablas or RegistroModificado, with quoted
 * values passed through ValorSql. Stamping runs dataset creation, processing, mailing and download
 * in that order; cancellation updates the document's state and then reverses linked records. The
 * fields Instruccion and Listado are scratch state shared by the methods of one instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.ServiceModel.Channels;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Ionic.Zip;
using Microsoft.Reporting.WebForms;
using DrasaLor;
using ThoughtWorks.QRCode.Codec;
using System.Web.UI;
using System.ComponentModel.DataAnnotations;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Servicio para dispositivos móviles.
    /// Realiza consultas y modificaciones a la Base de datos vía instrucciones SQL, así como el timbrado, descarga, cancelación y envío de CFDI.
    /// </summary>
    public partial class clsServicioTimbrado : System.Web.UI.Page
    {
        string Empresa;
        string NombreBD;
        string ServicioContratado;
        string CadenaAprobacion;
        string ContrasenaCertificado;
        string UsuarioAutenticado;
        byte[] CertificadoDigital;
        byte[] ClavePrivada;
        string Instruccion;//Contendrá las cadenas de sql de las instrucciones que se ejecutarán en la Base de Datos
        string FolioDocumento;//En esta variable almacenará el folio del documento bajo el cual se esta trabajando
        /// <summary>
        /// Column of cfdiemitidos that CancelarFactura matches against the folio when it deletes an
        /// unstamped document; only CancelarFactura sets it, and only for invoice, credit note and
        /// payment names.
        /// </summary>
        string Listado;
        /// <summary>
        /// REALIZA LA CONSULTA DE LA TABLA &gt; INSTRUCCIÓN
        /// </summary>
        /// <param name="Error">Devuelve en caso de existir el error generado. Sí existe mensaje de error no se espera ningún otro dato.</param>
        /// <param name="Usuario">Código del usuario bajo el cual está trabajando el acceso.</param>
        /// <param name="Contrasena">Contraseña para confirmar el Usuario que consulta.</param>
        /// <returns>Regresara error en caso de presentarse algún problema sí fue exitosa la operación retornara un cadena de tipo XML con el formato/esquema de un dataset.</returns>
        public string Descarga(out string Error, string Usuario, string Contrasena, string CodigoEmpresa, string Instruccion)
        {
            // Descarga returns either the error text or the serialized result through the same
            // return value, so callers must test the out Error to know which one they got.
            DataSet Registro = new DataSet();
            DataTable Temporal = new DataTable();
            Error = "";
            string Resultado = "";
            // Credentials and company are checked before any SQL runs; a failed check returns its
            // message at once.
            DatosEmpresa(out Error, Usuario, Contrasena, CodigoEmpresa);
            if (Error != "") return Error;
            // The parameter Instruccion hides the field of the same name, so this query never
            // touches the shared field. An exception from the query helper is turned into the
            // Error text instead of propagating.
            try { Temporal = RegistroConsultado(out Error, Instruccion); }
            catch (Exception e) { Error = e.Message; }
            if (Error != "") return Error;
            string Tabla1 = "";
            // The result table is named after the first space-separated term that contains the
            // "[Tabla]" marker, with the marker removed. Example: "SELECT * FROM [Tabla]clientes
            // WHERE Ruta='3'" gives "clientes". If no term has the marker, the name stays empty.
            string[] InstruccionEnTerminos = Instruccion.Split(' ');
            for (int i = 0; i < InstruccionEnTerminos.Length; i++)
            {
                if (InstruccionEnTerminos[i].Contains("[Tabla]"))
                {
                    Tabla1 = InstruccionEnTerminos[i].Replace("[Tabla]", "");
                    break;
                }
            }
            Temporal.TableName = Tabla1;
            Registro.Tables.Add(Temporal);
            StringWriter str = new StringWriter();
            // Writing with WriteSchema includes the column types, so the receiver can rebuild the
            // DataSet from the text alone.
            Registro.WriteXml(str, XmlWriteMode.WriteSchema);
            // The XML text is passed through SerializacionTexto before it is returned. Its own
            // Error output is written to the out parameter but is not tested here.
            Resultado = SerializacionTexto(out Error, str.ToString());
            return Resultado;
        }
        /// <summary>
        /// REALIZA LA MODIFICACIÓN  A LA TABLA &gt; INSTRUCCIÓN
        /// </summary>
        /// <param name="Error">Devuelve en caso de existir el error generado. Sí existe mensaje de error no se espera ningún otro dato.</param>
        /// <param name="Usuario">Código del usuario bajo el cual está trabajando el acceso.</param>
        /// <param name="Contrasena">Contraseña para confirmar el Usuario que consulta.</param>
        /// <returns>Regresara error en caso de presentarse algún problema sí fue exitosa la operación devolverá una cadena vacia.</returns>
        public string Actualizar(out string Error, string Usuario, string Contrasena, string CodigoEmpresa, string Instruccion)
        {
            Error = "";
            // Same gate as Descarga: nothing is executed unless DatosEmpresa leaves Error empty.
            DatosEmpresa(out Error, Usuario, Contrasena, CodigoEmpresa);
            if (Error != "") return Error;

            // The caller's statement runs as given. The out Error of RegistroModificado, or the
            // exception message if it throws, is what the method returns, so an empty string means
            // the change went through.
            try { RegistroModificado(out Error, Instruccion); }
            catch (Exception e) { Error = e.Message; }

            return Error;
        }
        /// <summary>
        /// OBTIENE UN DATASET / CONJUNTO DE DATOS DESDE LA BASE DE DATOS.
        /// Obtiene un conjunto de datos con la información del documento especificado.
        /// </summary>
        /// <param name="Error">Devuelve en caso de existir el error generado. Sí existe mensaje de error no se espera ningún otro dato.</param>
        /// <param name="Usuario">Usuario que exporta la Información</param>
        /// <param name="Contrasena">Contraseña del Usuario</param>
        /// <param name="CodigoEmpresa">Código de la empresa a la que pertenece el Usuario</param>
        /// <param name="Tabla">Nombre de la tabla de la que extraer el conjunto de datos, ejemplo: documentopedidoventa.</param>
        /// <param name="Folio">(opcional) Parámetro opcional. Folio/Id del documento donde se localiza la información en la tabla.</param>
        /// <param name="Condicion">(opcional) Parámetro opcional. cualquier condición de filtrado para la tabla que viene especificada en el parámetro Tabla.</param>
        /// <returns>Dataset Tipo Xml del documento solicitado junto con el Dataset de sus detalles.</returns>
        public string ExportarDataset(out string Error, out string IdDocumento, string Usuario, string Contrasena, string CodigoEmpresa, string Tabla, string Folio = "", string Condicion = "")
        {
            // Builds a header table and, for document tables, its detail tables into one DataSet.
            // A generic query is prepared first; the named cases below replace it completely, so
            // Folio and Condicion apply only where those branches use them.
            string strSql = "";
            string Folios = "";
            Error = "";
            IdDocumento = "";
            // On a failed login the error text is returned in place of the XML and IdDocumento
            // stays empty.
            DatosEmpresa(out Error, Usuario, Contrasena, CodigoEmpresa);
            if (Error != "") return Error;
            DataSet Prueba = new DataSet();
            DataTable Temp = new DataTable();

            // Example: Tabla "documentoventa", Folio "12", Condicion "Estado='Timbrado'" gives
            // "SELECT * FROM [Tabla]documentoventa WHERE Id=12 AND Estado='Timbrado'". Without a
            // Folio the condition is joined with WHERE instead.
            if (Folio == "")

                strSql = "SELECT * FROM [Tabla]" + Tabla;
            else
                strSql = "SELECT * FROM [Tabla]" + Tabla + " WHERE Id=" + Folio;
            if (Condicion != "")
                strSql = strSql + (Folio == "" ? " WHERE " : " AND ") + Condicion;

            // usuarios and empresas are queried without the [Tabla] marker and are filtered only
            // by the caller's company code, so Folio and Condicion have no effect on them.
            if (Tabla == "usuarios")
            {
                strSql = "SELECT * FROM " + Tabla + " WHERE CodigoEmpresa='" + ValorSql(CodigoEmpresa) + "'";
                Temp = RegistroConsultado(out Error, strSql);
            }
            else if (Tabla == "articulos")
            {
                // articulos always returns the whole table; any Folio or Condicion is dropped.
                strSql = "SELECT * FROM [Tabla]articulos ";
                Temp = RegistroConsultado(out Error, strSql);
            }
            else if (Tabla == "clientes")
            {
                // clientes uses a fixed column list and only Condicion as a filter. Codigo comes
                // back with a leading '*' added by the query itself.
                strSql = "SELECT Id,NombreEmpresa,Rfc,RazonSocial,Calle,NoExterior,NoInterior,Colonia,Localidad,Referencia,Municipio,Estado,Pais,CodigoPostal,Telefono,Correo,PrecioPreferente,CondicionPago,DiasCredito,LimiteCredito,Vendedor,Ruta,FechaModificacion,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,'*' + Codigo AS Codigo,NumCtaPago,MetodoDePago,IdPromociones,Curp,NumRegIdTrib FROM [Tabla]clientes" + (Condicion != "" ? " WHERE " + Condicion : "");
                Temp = RegistroConsultado(out Error, strSql);
            }
            else if (Tabla == "rutas")
            {
                // rutas is read from clientesdireccion as the distinct route codes, not from a
                // table named rutas.
                strSql = "SELECT DISTINCT CodigoRuta FROM [Tabla]clientesdireccion";
                Temp = RegistroConsultado(out Error, strSql);
            }
            else if (Tabla == "documentosalida")
            {
                // documentosalida returns only the newest row that matches Condicion, chosen by
                // highest Id. If none matches, Temp stays the empty table created above and is
                // still added under the name Tabla.
                strSql = "SELECT TOP 1 Id FROM [Tabla]" + Tabla + " WHERE " + Condicion + " ORDER BY Id DESC";
                string DonFolio = DatoTablas(strSql);
                if (DonFolio != "")
                {
                    strSql = "SELECT * FROM [Tabla]" + Tabla + " WHERE Id=" + DonFolio;
                    Temp = RegistroConsultado(out Error, strSql);
                }
            }
            else if (Tabla == "documentopedido")
            {
                // documentopedido follows the same rule as documentosalida and also returns the
                // chosen Id through IdDocumento, which is empty when nothing matched.
                strSql = "SELECT TOP 1 Id FROM [Tabla]" + Tabla + " WHERE " + Condicion + " ORDER BY Id DESC";
                string DonFolio = DatoTablas(strSql);
                IdDocumento = DonFolio;
                if (DonFolio != "")
                {
                    strSql = "SELECT * FROM [Tabla]" + Tabla + " WHERE Id=" + DonFolio;
                    Temp = RegistroConsultado(out Error, strSql);
                }
                else
                {
                    // With no match, the query by Id=0 still brings back the table's columns, so
                    // the client receives the pedido schema rather than a table with no columns.
                    strSql = "SELECT * FROM [Tabla]" + Tabla + " WHERE Id=0";
                    Temp = RegistroConsultado(out Error, strSql);
                }
            }
            else if (Tabla == "empresas")
            {
                // empresas uses a fixed column list filtered by the caller's company code.
                strSql = "SELECT Codigo,Rfc,Curp,RazonSocial,Sucursal,Calle,NoExterior,NoInterior,Colonia,Localidad,Referencia,Municipio,EntidadFederativa,Pais,CodigoPostal,Telefono FROM " + Tabla + " WHERE Codigo='" + ValorSql(CodigoEmpresa) + "'";
                Temp = RegistroConsultado(out Error, strSql);
            }
            else
                Temp = RegistroConsultado(out Error, strSql);

            // The table is named after the request, not after the SQL, so the client finds it
            // under the same name it asked for.
            Temp.TableName = Tabla;
            Prueba.Tables.Add(Temp);

            // Condicion is reused from here on to hold the WHERE clause of the detail query; the
            // caller's value is no longer needed.
            Condicion = "";
            // Tables whose name contains "documento" but not "nomina" get a detail table named
            // "desglose" plus the name with "documento" removed. Example: "documentoventa" gives
            // "desgloseventa".
            if (Tabla.Contains("documento") && !Tabla.Contains("nomina"))
            {
                // Collects the Folio of every header row as ",12,15"; the leading comma is removed
                // below. This assumes the header table has a Folio column.
                for (int i = 0; i < Prueba.Tables[Tabla].Rows.Count; i++)
                    Folios += "," + Prueba.Tables[Tabla].Rows[i]["Folio"].ToString();

                // A detail query runs when a Folio was given or when header rows were found;
                // otherwise an empty detail table is still added in the else branch.
                if ((Folio != "") || (Folios != ""))
                {
                    if (Folios != "")
                        Folios = Folios.Remove(0, 1);
                    if (Folio != "")
                        Condicion = " WHERE FolioDocumento=" + Folio;
                    // When header rows exist, their folio list replaces the Folio filter because
                    // it is assigned second. Example: rows with Folio 12 and 15 give " WHERE
                    // FolioDocumento IN(12,15)".
                    if (Folios != "")
                        Condicion = " WHERE FolioDocumento IN(" + Folios + ")";
                    strSql = "SELECT * FROM [Tabla]desglose" + Tabla.Replace("documento", "") + Condicion;
                    Temp = RegistroConsultado(out Error, strSql);
                    Temp.TableName = "desglose" + Tabla.Replace("documento", "");
                    Prueba.Tables.Add(Temp);

                    // Sales documents add a third table, desgloseentrega, linked to the sales
                    // detail rows through IdDesgloseVenta.
                    if (Tabla == "documentoventa")
                    {
                        Folios = "";
                        for (int i = 0; i < Prueba.Tables["desglose" + Tabla.Replace("documento", "")].Rows.Count; i++)
                            Folios += "," + Prueba.Tables["desglose" + Tabla.Replace("documento", "")].Rows[i]["Folio"].ToString();

                        // An empty list becomes "0" so the IN clause is never empty; the result is
                        // then usually an empty desgloseentrega table that keeps its columns.
                        if (Folios != "")
                            Folios = Folios.Remove(0, 1);
                        else
                            Folios = "0";
                        strSql = "SELECT * FROM [Tabla]desgloseentrega WHERE IdDesgloseVenta IN(" + Folios + ")";
                        Temp = RegistroConsultado(out Error, strSql);
                        Temp.TableName = "desgloseentrega";
                        Prueba.Tables.Add(Temp);
                    }
                }
                else
                {
                    // No header rows and no Folio: IdDocumento=0 still returns the detail table's
                    // columns, so the client always receives both tables.
                    Condicion = " WHERE IdDocumento=0";
                    strSql = "SELECT * FROM [Tabla]desglose" + Tabla.Replace("documento", "") + Condicion;
                    Temp = RegistroConsultado(out Error, strSql);
                    Temp.TableName = "desglose" + Tabla.Replace("documento", "");
                    Prueba.Tables.Add(Temp);
                }
            }
            // The DataSet is returned as XML with its schema, unlike Descarga, which also passes
            // the text through SerializacionTexto.
            StringWriter str = new StringWriter();
            Prueba.WriteXml(str, XmlWriteMode.WriteSchema);
            return str.ToString();
        }
        /// <summary>
        /// Método web que actualiza el estado de 'Facturado' a un documento.
        /// </summary>
        /// <param name="Documento">Nombre del Documento, ejemplo: documentoventa.</param>
        /// <param name="Id">Folio / Id del documento que se actualizará su información en la tabla.</param>
        /// <param name="Estado">Estado de Facturado o Cancelado.</param>
        public void ActualizarEstado(string Documento, string Id, string Estado)
        {
            string Error = "";
            // Documento is joined into the table name without quotes, so it is accepted only when
            // it is non-empty and made of letters, digits and underscores. Estado and Id are
            // quoted through ValorSql. Any error from the update is kept in a local variable and
            // not returned.
            if (Documento != "" && Id != "" && (Documento ?? "").All(c => char.IsLetterOrDigit(c) || c == '_'))
                RegistroModificado(out Error, "UPDATE [Tabla]" + Documento + " SET EstadoDocumento='" + ValorSql(Estado) + "' WHERE Id='" + ValorSql(Id) + "'");
        }
        /// <summary>
        /// Método web que devuelve el proveedor de timbrado de la cuenta.
        /// </summary>
        /// <returns>Devuelve el identificador de proveedor que tiene la configuración actual. ej: SW</returns>
        public string ProveedordeTimbrado()
        {
            // The initial "SW" is overwritten by the configuration lookup; the check below
            // restores "SW" whenever the setting is empty.
            string Resultado = "SW";
            Resultado = DatoConfiguracion("ProveedorTimbrado");
            if (Resultado == "") Resultado = "SW";
            return Resultado;
        }
        /// <summary>
        /// Método Web que realiza el timbrado de la factura usando la instrucción ServicioTimbrado del SWSDK V2
        /// </summary>
        /// <param name="Error">Devuelve en caso de existir el error generado. Sí existe mensaje de error no se espera ningún otro dato.</param>
        /// <param name="Usuario">Nombre de usuario que renueva el ticket de sesión.</param>
        /// <param name="Contrasena">Contraseña del Usuario autorizado.</param>
        /// <param name="DocumentoFactura">Texto Campo:Valor separado por ';' de los datos generales de la factura.</param>
        /// <param name="DesgloseFactura">Texto Campo:Valor separado por ';' (articulos separados por '|') del desglose de los articulos de la factura.</param>
        /// <param name="CodigoEmpresa">Código de la empresa que genera la factura.</param>
        /// <returns>Devuelve un ByteArray formato zip con dos documentos PDF y XML del CFDI Timbrado</returns>
        public byte[] TimbrarFactura(out string Error, string Usuario, string Contrasena, string DocumentoFactura, string DesgloseFactura, string CodigoEmpresa)
        {
            byte[] Resultado = null;
            DataSet Factura = new DataSet();
            Error = "";
            // The stamping and download methods pass an extra true argument to DatosEmpresa that
            // Descarga and Actualizar do not.
            DatosEmpresa(out Error, Usuario, Contrasena, CodigoEmpresa, true);
            if (Error != "") return Resultado;
            //CREA EL DATASET EN BASE AL TEXTO QUE SE RECIBIO
            Factura = CrearDataset(out Error, DocumentoFactura, DesgloseFactura);
            if (Error != "")
            {
                Error = "No se creo la factura: " + Error;
                return Resultado;
            }
            string Folio;
            string Documento;
            // ProcesarFactura supplies the folio and document name that mailing and download use;
            // they must come from this call, not from the caller's input.
            ProcesarFactura(out Error, out Folio, out Documento, Factura, CodigoEmpresa);//Genera el XML
            if (Error != "")
            {
                Error = "No se timbro la factura: " + Error;
                return Resultado;
            }
            else
            {
                // Enviar returns nothing, so a mail failure neither sets Error nor stops the
                // download that follows.
                Enviar(Usuario, Contrasena, Folio, Documento, CodigoEmpresa);
            }
            // At this point the invoice has already been stamped; a failed download returns null
            // together with a message that says so.
            Resultado = DescargarFactura(out Error, Usuario, Contrasena, Folio, Documento, CodigoEmpresa);
            if (Error != "")
            {
                Error = "La factura si se timbro pero no se pudo descarga: " + Error;
                return Resultado;
            }
            return Resultado;
        }
        /// <summary>
        /// Método Web que realiza la descarga del CFDI con Instrucción ServicioDescargarCfdi de la configuración de SWSDK V2
        /// </summary>
        /// <param name="Error">Devuelve en caso de existir el error generado. Sí existe mensaje de error no se espera ningún otro dato.</param>
        /// <param name="Usuario">Nombre de usuario que renueva el ticket de sesión.</param>
        /// <param name="Contrasena">Contraseña del Usuario autorizado.</param>
        /// <param name="Folio">Número de folio de la Factura que se desea descargar.</param>
        /// <param name="Documento">Nombre del Documento (CFDI) del que se desea realizar la descarga, ej: documentoventa.</param>
        /// <param name="CodigoEmpresa">Código de la empresa de la que se desea realizar la descarga.</param>
        /// <returns>Devuelve un ByteArray formato zip con dos documentos PDF y XML del CFDI Timbrado</returns>
        public byte[] DescargarFactura(out string Error, string Usuario, string Contrasena, string Folio, string Documento, string CodigoEmpresa)
        {
            byte[] Resultado = null;
            DataSet Factura = new DataSet();
            System.IO.MemoryStream PDFMemoryStreamTMP = new System.IO.MemoryStream();
            System.IO.MemoryStream PDFMemoryStream = new System.IO.MemoryStream();
            System.IO.MemoryStream XmlMemoryStream = new System.IO.MemoryStream();
            string ArchivoXml, ArchivoPDF;

            Error = "";
            DatosEmpresa(out Error, Usuario, Contrasena, CodigoEmpresa, true);
            if (Error != "") return Resultado;
            // Normalizes the document name to the suffix form used in table names. Example:
            // "factura" becomes "FacturaCliente", "credito" becomes "CreditoCliente", "cobro"
            // becomes "CobroCfdi", "CobroCfdi" and "cobrocfdi" stay unchanged, and any other name
            // such as "Nominas" becomes "NominasCliente".
            if (Documento == "factura" || Documento == "Factura") Documento = "Factura";
            if (Documento == "credito" || Documento == "Credito") Documento = "Credito";
            if (Documento == "cobro" || Documento == "Cobro") Documento = "Cobro";
            if (Documento == "Cobro") Documento = "CobroCfdi";
            else if (Documento != "CobroCfdi" && Documento != "cobrocfdi") Documento += "Cliente";
            // The print format comes from configuration for this document with an empty Usuario.
            // When it is empty or a single space, built-in defaults exist only for the three CFDI
            // types; any other document keeps the empty value.
            string FormatoImpresion = DatoConfiguracion("FormatoImpresion", "", " Referencia='" + Documento + "' AND Usuario = ''");
            if (FormatoImpresion == "" || FormatoImpresion == " ")
            {
                if (Documento == "FacturaCliente")
                    FormatoImpresion = "cfdi0001";
                else if (Documento == "CreditoCliente" || Documento == "creditocliente")
                    FormatoImpresion = "credito0001";
                else if (Documento == "CobroCfdi") //agregado 190320214: para que los cobros timbrados se generen correctamente
                    FormatoImpresion = "cobrocfdi0001";
            }

            LocalReport Reportlocal = new LocalReport();
            // The report is built first and the PDF is rendered from it; each step returns null on
            // error before the next one starts.
            Reportlocal = CrearLocalReport(out Error, Folio, Documento, FormatoImpresion, CodigoEmpresa);
            if (Error != "") return Resultado;

            PDFMemoryStream = CrearPDF(out Error, Reportlocal);//Genera el PDF
            if (Error != "") return Resultado;
            // The "Cfdi" argument asks CrearXml for the stamped XML of the folio; DescargarAcuse
            // asks for "Acuse" instead.
            XmlMemoryStream = CrearXml(out Error, Folio, Documento, "Cfdi");//Genera el XML
            if (Error != "") return Resultado;
            // Both entries are named "Factura" whatever the document type. Example: folio 501
            // gives XML_Factura_501.xml and PDF_Factura_501.pdf.
            ArchivoXml = "XML_Factura_" + Folio + ".xml";
            ArchivoPDF = "PDF_Factura_" + Folio + ".pdf";
            Resultado = ComprimirArchivos(out Error, XmlMemoryStream, PDFMemoryStream, ArchivoXml, ArchivoPDF);//Comprime los dos archivos

            // The streams are disposed only after ComprimirArchivos has produced the zip bytes,
            // because the zip is built from them.
            XmlMemoryStream.Dispose();
            XmlMemoryStream.Close();
            PDFMemoryStream.Dispose();
            PDFMemoryStream.Close();
            
            return Resultado;
        }
        /// <summary>
        /// Método Web que realiza la descarga del CFDI cancelado con Instrucción ServicioDescargarCfdi de la configuración de SWSDK V2.
        /// </summary>
        /// <param name="Error">Devuelve en caso de existir el error generado. Sí existe mensaje de error no se espera ningún otro dato.</param>
        /// <param name="Usuario">Nombre de usuario que renueva el ticket de sesión.</param>
        /// <param name="Contrasena">Contraseña del Usuario autorizado.</param>
        /// <param name="Folio">Número de folio de la Factura que se desea descargar.</param>
        /// <param name="Documento">Nombre del Documento (CFDI-Cancelado) del que se desea realizar la descarga, ej: documentoventa.</param>
        /// <param name="CodigoEmpresa">Código de la empresa de la que se desea realizar la descarga.</param>
        /// <returns>Devuelve un ByteArray formato zip con dos documentos PDF y XML del acuse de cancelación</returns>
        public byte[] DescargarAcuse(out string Error, string Usuario, string Contrasena, string Folio, string Documento, string CodigoEmpresa)
        {
            byte[] Resultado = null;
            DataSet Factura = new DataSet();
            System.IO.MemoryStream PDFMemoryStream = new System.IO.MemoryStream();
            System.IO.MemoryStream XmlMemoryStream = new System.IO.MemoryStream();
            Error = "";
            DatosEmpresa(out Error, Usuario, Contrasena, CodigoEmpresa, true);
            if (Error != "") return Resultado;
            // Unlike DescargarFactura there is no lowercase mapping: "Factura" becomes
            // "FacturaCliente" and "Cobro" becomes "CobroCfdi". CancelarFactura calls this method
            // with "Cliente" removed, and this step adds it back.
            if (Documento == "Cobro")
                Documento = "CobroCfdi";
            else if (Documento != "CobroCfdi" && Documento != "cobrocfdi")
                Documento += "Cliente";
            // Uses the shared Instruccion field for the SQL text, so the field holds this query
            // after the call.
            Instruccion = "SELECT Estado FROM [Tabla]documento" + Documento + " WHERE Folio='" + ValorSql(Folio) + "'";
            string EstadoFactura = DatoTablas(Instruccion);
            if (Error != "") return Resultado;
            // Only a document whose Estado is exactly "Cancelado" yields an acuse; a missing folio
            // reads as an empty state and ends in the message below.
            if (EstadoFactura == "Cancelado")
            {
                LocalReport Reportlocal = new LocalReport();
                // The report uses the fixed format "acusecancelacion" rather than a configured
                // print format.
                Reportlocal = CrearLocalReport(out Error, Folio, Documento, "acusecancelacion", CodigoEmpresa);
                if (Error != "") return Resultado;
                PDFMemoryStream = CrearPDF(out Error, Reportlocal);
                if (Error != "") return Resultado;
                XmlMemoryStream = CrearXml(out Error, Folio, Documento, "Acuse");
                if (Error != "") return Resultado;
                string archivoXml = "XML_Acuse_Factura_" + Folio + ".xml";
                string archivoPDF = "PDF_Acuse_Factura_" + Folio + ".pdf";
                Resultado = ComprimirArchivos(out Error, XmlMemoryStream, PDFMemoryStream, archivoXml, archivoPDF);
                XmlMemoryStream.Dispose();
                XmlMemoryStream.Close();
                PDFMemoryStream.Dispose();
                PDFMemoryStream.Close();
            }
            else
            {
                // Resultado stays null, so callers see both a null result and this message.
                Error = "Este documento no existe o no fue cancelado.";
            }
            return Resultado;
        }
        /// <summary>
        /// Método Web que realiza la cancelación del CFDI
        /// </summary>
        /// <param name="Error">Devuelve en caso de existir el error generado. Sí existe mensaje de error no se espera ningún otro dato.</param>
        /// <param name="Usuario">Nombre de usuario que renueva el ticket de sesión.</param>
        /// <param name="Contrasena">Contraseña del Usuario autorizado.</param>
        /// <param name="Folio">Número de folio de la Factura que se desea cancelar.</param>
        /// <param name="Documento">Nombre del Documento (CFDI) que se desea cancelar, ej: factura.</param>
        /// <param name="CodigoEmpresa">Código de la empresa a la que pertenece el documento.</param>
        /// <returns>Devuelve un ByteArray formato zip con dos documentos PDF y XML del acuse de cancelación</returns>
        public byte[] CancelarFactura(out string Error, string Usuario, string Contrasena, string Folio, string Documento, string CodigoEmpresa)
        {
            byte[] Resultado = null;
            DataSet Factura = new DataSet();
            System.IO.MemoryStream PDFMemoryStream = new System.IO.MemoryStream();
            System.IO.MemoryStream XmlMemoryStream = new System.IO.MemoryStream();
            string EstadoFactura = "";
            string EstadoDocumento = "";
            DataTable Cobros = new DataTable();
            Error = "";
            DatosEmpresa(out Error, Usuario, Contrasena, CodigoEmpresa, true);
            if (Error != "") return null;

            // Maps the caller's name to the document table suffix and sets Listado, the
            // cfdiemitidos column used when an unstamped document is deleted. Names outside these
            // three pass through unchanged and leave Listado as it was.
            if (Documento == "factura" || Documento == "Factura")
            {
                Documento = "FacturaCliente";
                Listado = "FolioFactura";
            }
            else if (Documento == "credito" || Documento == "Credito")
            {
                Documento = "CreditoCliente";
                Listado = "FolioCredito";
            }
            else if (Documento == "pago" || Documento == "Pago")
            {
                Documento = "CobroCfdi";
                Listado = "FolioFactura";
            }
            Instruccion = "SELECT Folio FROM [Tabla]documento" + Documento + " WHERE  Folio='" + ValorSql(Folio) + "'";
            string Encontrado = DatoTablas(Instruccion);
            // A folio that does not exist returns null with Error still empty.
            if (Encontrado == "") return null;

            Instruccion = "SELECT Estado FROM [Tabla]documento" + Documento + " WHERE Folio='" + ValorSql(Folio) + "'";
            EstadoDocumento = DatoTablas(Instruccion);
            // The action depends on the current state: Timbrado or Prueba cancels with the tax
            // service and cascades; Facturado only marks EstadoDocumento; an empty state deletes
            // the document and its related rows; Cancelado just downloads the existing acuse
            // again.
            if (EstadoDocumento == "Timbrado" || EstadoDocumento == "Prueba")
            {
                CancelaCFDI(out Error, Folio, CodigoEmpresa, Documento);
                // A failure to store the acuse is tolerated, so the local records are still marked
                // cancelled when the cancellation itself succeeded.
                if (Error != "" && Error != "No se guardo el acuse") return null;

                // The CFDI table is marked before any linked records, so a failure here returns
                // null and leaves those records untouched.
                Instruccion = "UPDATE [Tabla]documento" + Documento + " SET Estado='Cancelado' WHERE Folio='" + ValorSql(Folio) + "'";
                RegistroModificado(out Error, Instruccion);
                if (Error != "") return null;

                // Each CFDI type cancels its source record by the same folio: invoices mark
                // documentoventa and credit notes mark documentodevolucion. Errors from these
                // updates are not checked.
                if (Documento == "FacturaCliente")
                {
                    Instruccion = "UPDATE [Tabla]documentoventa SET Estado='Cancelado' WHERE Folio='" + ValorSql(Folio) + "'";
                    RegistroModificado(out Error, Instruccion);
                }
                else if (Documento == "CreditoCliente" || Documento == "creditocliente")
                {
                    Instruccion = "UPDATE [Tabla]documentodevolucion SET Estado='Cancelado' WHERE Folio='" + ValorSql(Folio) + "'";
                    RegistroModificado(out Error, Instruccion);
                }
                else if (Documento == "CobroCfdi")
                {
                    // The payment CFDI maps to one cobro group through cobroscfdi; every cobro in
                    // that group is reversed.
                    string Grupo = DatoTablas("SELECT FolioCobro FROM [Tabla]cobroscfdi WHERE FolioCobroCfdi='" + ValorSql(Folio) + "'");
                    Cobros = RegistroConsultado(out Error, "SELECT * FROM [Tabla]cobros WHERE Grupo='" + Grupo+"'");
                    for (int i = 0; i < Cobros.Rows.Count; i++)
                    {
                        // Reversal undoes the payment on both the sale and the invoice. Example:
                        // AbonoTotal 100 with Abonos 300 and Saldo 200 leaves Abonos 200 and Saldo
                        // 300. AbonoTotal is inserted into the SQL as the text of the value.
                        RegistroModificado(out Error, "UPDATE [Tabla]documentoventa SET Abonos=Abonos-" + Cobros.Rows[i]["AbonoTotal"].ToString() + ", Saldo=Saldo+"+ Cobros.Rows[i]["AbonoTotal"].ToString() + " WHERE Folio='" + Cobros.Rows[i]["FolioVentaCompra"].ToString() + "'");
                        RegistroModificado(out Error, "UPDATE [Tabla]documentofacturacliente SET Abonos=Abonos-" + Cobros.Rows[i]["AbonoTotal"].ToString() + ", Saldo=Saldo+" + Cobros.Rows[i]["AbonoTotal"].ToString() + " WHERE Folio='" + Cobros.Rows[i]["FolioFactura"].ToString() + "'");
                        RegistroModificado(out Error, "UPDATE [Tabla]cobros SET Estado='Cancelado' WHERE Folio='" + Cobros.Rows[i]["Folio"].ToString() + "'");
                    }
                }
                // "Cliente" is removed because DescargarAcuse adds it back. Example:
                // "FacturaCliente" becomes "Factura", which DescargarAcuse turns into
                // "FacturaCliente" again.
                Resultado = DescargarAcuse(out Error, Usuario, Contrasena, Folio, Documento.Replace("Cliente", ""), CodigoEmpresa);
            }
            else if (EstadoDocumento == "Facturado")
            {
                // This branch tests Estado but updates the EstadoDocumento column; no acuse is
                // produced, so the result is null.
                Instruccion = "UPDATE [Tabla]documento" + Documento + " SET EstadoDocumento='Cancelado' WHERE Folio='" + ValorSql(Folio) + "'";
                RegistroModificado(out Error, Instruccion);
                if (Error != "") return null;
            }
            else if (EstadoDocumento == "")
            {
                // A document with no state is removed along with its details, its cfdiemitidos row
                // and its tax rows, in that order, stopping at the first error. The result is
                // null.
                Instruccion = "DELETE FROM [Tabla]documento" + Documento + " WHERE Folio='" + ValorSql(Folio) + "'";
                RegistroModificado(out Error, Instruccion);
                if (Error != "") return null;

                Instruccion = "DELETE FROM [Tabla]desglose" + Documento + " WHERE FolioDocumento='" + ValorSql(Folio) + "'";
                RegistroModificado(out Error, Instruccion);
                if (Error != "") return null;

                // Listado decides which cfdiemitidos column is compared with the folio, for
                // example FolioFactura for invoices and payments or FolioCredito for credit notes.
                Instruccion = "DELETE FROM [Tabla]cfdiemitidos WHERE " + Listado + "='" + ValorSql(Folio) + "'";
                RegistroModificado(out Error, Instruccion);
                if (Error != "") return null;

                Instruccion = "DELETE FROM [Tabla]impuestos" + Documento + " WHERE FolioDocumento='" + ValorSql(Folio) + "'";
                RegistroModificado(out Error, Instruccion);
                if (Error != "") return null;
            }
            else if (EstadoDocumento == "Cancelado")
                Resultado = DescargarAcuse(out Error, Usuario, Contrasena, Folio, Documento.Replace("Cliente", ""), CodigoEmpresa);

            return Resultado;
        }
        /// <summary>
        /// Método Web que realiza el timbrado de la factura usando la instrucción ServicioTimbrado del SWSDK V2
        /// </summary>
        /// <param name="Error">Devuelve en caso de existir el error generado. Sí existe mensaje de error no se espera ningún otro dato.</param>
        /// <param name="Usuario">Nombre de usuario que renueva el ticket de sesión.</param>
        /// <param name="Contrasena">Contraseña del Usuario autorizado.</param>
        /// <param name="Pago">Texto Campo:Valor separado por ';' de los datos del pago.</param>
        /// <param name="CodigoEmpresa">Código de la empresa que genera la factura.</param>
        /// <returns>Devuelve un ByteArray formato zip con dos documentos PDF y XML del CFDI Timbrado</returns>
        public byte[] TimbrarFacturaPagos(out string Error, string Usuario, string Contrasena, string Pago, string CodigoEmpresa)
        {
            byte[] Resultado = null;
            DataSet Factura = new DataSet();
            Error = "";
            // Same pipeline as TimbrarFactura, but errors are returned without a stage prefix.
            DatosEmpresa(out Error, Usuario, Contrasena, CodigoEmpresa, true);
            if (Error != "") return Resultado;
            //CREA EL DATASET EN BASE AL TEXTO QUE SE RECIBIO
            Factura = CrearDatasetPagos(out Error, Pago);
            if (Error != "") return Resultado;
            string Folio;
            string Documento;
            ProcesarFacturaPagos(out Error, out Folio, out Documento, Factura, CodigoEmpresa);//Genera el XML
            if (Error != "") return Resultado;
            else
            {
                Enviar(Usuario, Contrasena, Folio, Documento, CodigoEmpresa);
            }
            // Any download error passes straight to the caller's Error, even though the payment
            // was already stamped.
            Resultado = DescargarFactura(out Error, Usuario, Contrasena, Folio, Documento, CodigoEmpresa);
            return Resultado;
        }
        /// <summary>
        /// Método Privado que envía un CFDI a los correos registrados.
        /// </summary>
        /// <param name="Usuario">Nombre del usuario que renueva el ticket de seccion.</param>
        /// <param name="Contrasena">Contraseña del usuario.</param>
        /// <param name="Folio">Folio del CFDI que se enviará por correo.</param>
        /// <param name="Documento">Tipo de documento que se enviará</param>
        /// <param name="CodigoEmpresa">Codigo de la empresa</param>
        void Enviar(string Usuario, string Contrasena, string Folio, string Documento, string CodigoEmpresa)
        {
            LocalReport Reportlocal = new LocalReport();
            MailMessage Correo = new MailMessage();
            SmtpClient Cliente = new SmtpClient();
            System.IO.MemoryStream PDFMemoryStream = new System.IO.MemoryStream();
            System.IO.MemoryStream XmlStream = new System.IO.MemoryStream();
            DataTable DatosCorreo = new DataTable();
            string Error = "";
            // The attachment name comes from the document name. Example: "FacturaCliente" gives
            // FacturaCliente.pdf, and the XML attachment uses the same name with pdf replaced by
            // xml.
            string NombreAdjunto = Documento + ".pdf";
            // Same print-format lookup and defaults as DescargarFactura; the Documento received
            // here is already in suffix form.
            string FormatoImpresion = DatoConfiguracion("FormatoImpresion", "", " Referencia='" + Documento + "' AND Usuario = ''");
            if (FormatoImpresion == "" || FormatoImpresion == " ")
            {
                if (Documento == "FacturaCliente")
                    FormatoImpresion = "cfdi0001";
                else if (Documento == "CreditoCliente" || Documento == "creditocliente")
                    FormatoImpresion = "credito0001";
                else if (Documento == "CobroCfdi") //agregado 190320214: para que los cobros timbrados se generen correctamente
                    FormatoImpresion = "cobrocfdi0001";
            }
            string MailCliente = "";
            string Asunto = "" + "Factura electronica " + Folio;
            string Cuerpo = "";
            string Host = "";
            string Servidor = "";
            string Cuenta = "";
            string Password = "";
            string Puerto = "";
            string Ssl = "";
            string NombreEmpresa = DatoTablas("SELECT RazonSocial FROM empresas WHERE Codigo='" + ValorSql(CodigoEmpresa) + "'");

            // CorreoEnvio may hold several addresses separated by ';'; each one gets its own
            // message below.
            MailCliente = DatoTablas("SELECT CorreoEnvio FROM [Tabla]documento" + Documento + " WHERE Folio='" + ValorSql(Folio) + "'");
            Reportlocal = CrearLocalReport(out Error, Folio, Documento, FormatoImpresion, CodigoEmpresa);
            if (Error != "") return;
            // CorreoRemitente selects whether the sender address comes from the company record or
            // from the user record; an empty or null setting means "Empresa".
            string RemiteEmail = DatoConfiguracion("CorreoRemitente");
            if (RemiteEmail == "" || RemiteEmail == null) RemiteEmail = "Empresa";
            string Origen = "";
            if (RemiteEmail == "Empresa")
                Origen = DatoTablas("SELECT Correo FROM empresas WHERE Codigo='" + ValorSql(CodigoEmpresa) + "'");
            else
                Origen = DatoTablas("SELECT Correo FROM usuarios WHERE Usuario='" + ValorSql(Usuario) + "' ");

            string ServidorActivo = SeleccionarServidorCorrero();
            try
            {
                
                string Remitente = "";
                // One MailMessage and one SmtpClient are reused for every recipient; the recipient
                // and attachments are cleared after each send.
                string[] correos = MailCliente.Split(';');
                Remitente = Origen;
                foreach (string CadaCorreo in correos)
                {
                    if (CadaCorreo != "" && CadaCorreo != null)
                    {
                        // A new PDF stream is rendered from the same report for each recipient, so
                        // every message gets its own stream to attach.
                        PDFMemoryStream = CrearPDF(out Error, Reportlocal);
                        if (Error != "") return;
                        // The XML is attached only for the four CFDI types. Its error is cleared,
                        // so a missing XML never prevents the PDF from being sent.
                        if (Documento == "FacturaCliente" || Documento == "CreditoCliente" || Documento == "Nominas" || Documento == "CobroCfdi") //agregado 190320214: para que los cobros timbrados se generen correctamente
                        {
                            XmlStream = CrearXml(out Error, Folio, Documento, "Cfdi");
                            Error = "";
                        }
                        // When the recipient is the sender's own hotmail address, the From address
                        // is changed by turning "hotmail" into "hotmaill".
                        if (CadaCorreo == Origen && Origen.Contains("hotmail"))
                            Remitente = Remitente.Replace("hotmail", "hotmaill");

                        // Error is set to a description of each step before that step runs, so the
                        // catch below reports which step threw.
                        Error = "Error al llenar informacion. El correo NO fue enviado.";
                        // Servidor is never assigned, so this condition holds on every pass and
                        // the server settings are reread each time, always with port 587 and SSL
                        // off.
                        if (Host == "" || Servidor == "" || Cuenta == "" || Password == "" || Puerto == "")
                        {
                            ServidorCorreo2(ServidorActivo, out Host, out Cuenta, out Password);
                            Puerto = "587";
                            Ssl = "false";
                        }

                        // The reply-to text uses Origen before it is cut down to the first of its
                        // ';'-separated addresses on the next lines.
                        Cuerpo = Cuerpo + "\r\n\r\n" + " Cualquier aclaración o comentario, a la direccion de correo: " + Origen + "\r\n\r\n Se anexan archivo PDF con la información del documento. " + "\r\n\r\n";
                        string[] destinos = Origen.Split(';');
                        Origen = destinos[0];
                        Error = "Una direccion de correo electronico esta mal escrita, verifiquela.";
                        string[] correos1 = MailCliente.Split(';');
                        // Only the current address is added, so each recipient receives a separate
                        // message.
                        Correo.To.Add(CadaCorreo);
                        Error = "Error al agregar datos al correo. El correo NO fue enviado.";
                        // The display name is the company's RazonSocial, sent in UTF-8 like the
                        // subject and body.
                        Correo.From = new System.Net.Mail.MailAddress(Remitente, NombreEmpresa, System.Text.Encoding.UTF8);
                        Correo.Subject = Asunto;
                        Correo.SubjectEncoding = System.Text.Encoding.UTF8;
                        Correo.Body = Cuerpo;
                        Correo.BodyEncoding = System.Text.Encoding.UTF8;
                        Correo.IsBodyHtml = false;
                        Error = "Error al agregar archivo adjunto. El correo NO fue enviado.";
                        Attachment MailAttachment = new System.Net.Mail.Attachment(PDFMemoryStream, NombreAdjunto.Trim());
                        Correo.Attachments.Add(MailAttachment);
                        // A failure to attach the XML is swallowed, so the message still goes out
                        // with the PDF alone.
                        if (Documento == "FacturaCliente" || Documento == "CreditoCliente" || Documento == "Nominas" || Documento == "CobroCfdi") //agregado 190320214: para que los cobros timbrados se generen correctamente
                        {
                            try
                            {
                                Error = "Error al agregar archivo adjunto. El correo NO fue enviado.";
                                Attachment MailAttachment1 = new System.Net.Mail.Attachment(XmlStream, NombreAdjunto.Trim().Replace("pdf", "xml"));
                                Correo.Attachments.Add(MailAttachment1);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        Error = "Error en las propiedades de conexion. El correo NO fue enviado.";
                        Cliente.Credentials = new System.Net.NetworkCredential(Cuenta, Password);
                        // The port text must fit in a short; "587" converts directly.
                        Cliente.Port = Convert.ToInt16(Puerto);
                        Cliente.Host = Host;
                        Cliente.EnableSsl = Convert.ToBoolean(Ssl);
                        Error = "Error al enviar el correo. El correo NO fue enviado.";
                        // Error is cleared only after a successful send; clearing the recipient
                        // and attachments next keeps them from carrying over to the next message.
                        Cliente.Send(Correo); Error = "";
                        Correo.Attachments.Clear();
                        Correo.To.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the loop, so addresses after the failing one receive nothing.
                // The message is appended to the step description, but the text stays inside
                // Enviar.
                Error = Error + " " + e.Message;
            }
        }
        /// <summary>
        /// Duplica las comillas simples de un valor que se inserta entre comillas en una instrucción SQL.
        /// </summary>
        static string ValorSql(string Valor)
        {
            // Null becomes an empty string, and each single quote is doubled so the value stays
            // inside its SQL literal. Example: O'Hara becomes O''Hara.
            return Valor == null ? "" : Valor.Replace("'", "''");
        }
        //-----------------------------TERMINA METODOS WEB
    }
}
