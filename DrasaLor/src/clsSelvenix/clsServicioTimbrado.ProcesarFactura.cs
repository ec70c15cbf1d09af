/*
 * Saves one invoice or credit-note DataSet to the database and then stamps it. It upserts the
 * receiver and the articles, then writes the customer-side header, CFDI data, lines and per-line
 * taxes. It then writes a mirrored copy under the venta or devolucion tables with its own folio.
 * SQL text goes through the shared Instruccion field to RegistroModificado, which reports failure
 * in its Error out value, while DatoTablas and DatoTablasGeneral return single lookup values. If
 * TimbrarDocumento reports an error, or anything throws after the header insert, the rows of both
 * documents are deleted again.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Net.Mail;
using System.Net.Mime;
using System.Security.Principal;
using Ionic.Zip;
using ThoughtWorks.QRCode.Codec;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography; 

using System.Xml.XPath;
using System.Security.Authentication;
using System.Net.Sockets;
using System.Web.Services;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Security.Cryptography.Xml;
using System.ServiceModel.Security;
using System.ServiceModel.Security.Tokens;
using ChilkatLibrary = Chilkat;

namespace DrasaLor.clsSelvenix
{
    public partial class clsServicioTimbrado : System.Web.UI.Page
    { 
    /// <summary>
    /// Reads row 0 of documentofacturacliente, clientes, clientesdireccion, cfdiemitidos and
    /// cfdirelacionados, and every row of articulos, articulosimpuestos and desglosefacturacliente.
    /// On success Error is empty. Otherwise Error holds a message, usually prefixed with the table
    /// or step that failed. Folio and Documento are set in both cases, so the caller can name the
    /// document either way.
    /// </summary>
    protected void ProcesarFactura(out string Error, out string Folio, out string Documento, DataSet dtsFactura, string CodigoEmpresa)
    {
      
        string TipoDocumentoCliente = "facturacliente";
        string TipoDocumento = "venta";
        // FolioOrigen receives the mirrored document's folio from Consecutivo near the end; until
        // then it stays empty.
        string FolioOrigen = "";
        // Becomes true only once the customer-side header row exists; the catch handler reads it
        // to decide whether there are rows to delete.
        bool DocumentoInsertado = false;
        Error = "";
        // Serie and Folio are concatenated, so Serie "A" with Folio "120" gives "A120". This runs
        // before the try, so a missing documentofacturacliente table or row throws out of the
        // method instead of landing in Error.
        Folio = dtsFactura.Tables["documentofacturacliente"].Rows[0]["Serie"].ToString() +
                dtsFactura.Tables["documentofacturacliente"].Rows[0]["Folio"].ToString();
        // Documento holds "Factura" until the comprobante type is read, so the caller gets a name
        // even if the next lines throw.
        Documento = "Factura"; 

        try
        {
            // Single quotes are doubled so the code can sit inside the quoted SQL literals below;
            // this one value keys both the clientes row and the clientesdireccion row.
            string CodigoCliente = dtsFactura.Tables["clientes"].Rows[0]["CodigoReceptor"].ToString().Replace("'", "''");
            string RfcCliente = dtsFactura.Tables["clientesdireccion"].Rows[0]["RfcReceptor"].ToString();
            int NumeroPartidas = dtsFactura.Tables["desglosefacturacliente"].Rows.Count;
            // Estado is not written to SQL here; it is handed to TimbrarDocumento at the end.
            string Estado = dtsFactura.Tables["documentofacturacliente"].Rows[0]["Estado"].ToString();
              
            // Spaces and hyphens are removed, so "ABC-010101 XY1" becomes "ABC010101XY1". Writing
            // it back into the DataSet means the address insert or update below reads the cleaned
            // value.
            RfcCliente = RfcCliente.Replace(" ", "").Replace("-", "");
            dtsFactura.Tables["clientesdireccion"].Rows[0]["RfcReceptor"] = RfcCliente;
            // FolioDocumento is a class member given the same Serie+Folio value; nothing later in
            // this method reads it.
            FolioDocumento = dtsFactura.Tables["documentofacturacliente"].Rows[0]["Serie"].ToString() +
                             dtsFactura.Tables["documentofacturacliente"].Rows[0]["Folio"].ToString();
            
            // The comprobante type picks the table family for every later step, including the
            // cleanup. With "E", Listado "Credito" leads to documentoCreditocliente,
            // desgloseCreditocliente and a FolioCredito column, and the mirror uses
            // documentodevolucion. Any other value uses Factura and venta.
            if (dtsFactura.Tables["cfdiemitidos"].Rows[0]["TipoDeComprobante"].ToString() == "E")
            {
                TipoDocumentoCliente = "creditocliente";
                Listado = "Credito";
                TipoDocumento = "devolucion";

            }
            else
            {
                TipoDocumentoCliente = "facturacliente";
                Listado = "Factura";
                TipoDocumento = "venta";

            }

            // The caller now receives "Factura" or "Credito" instead of the default.
            Documento = Listado;
            // One timestamp is formatted once and reused for every creation, modification and
            // reference date, so all rows written in this run carry the same value.
            String FechaActual = Fecha().ToString("yyyy-MM-dd HH:mm:ss"); 
            String CodigoGenerado = "";
            // An empty result from DatoTablas is taken to mean the client code is not yet stored,
            // which selects INSERT over UPDATE.
            String Comprobacion = DatoTablas("SELECT Codigo FROM [Tabla]clientes WHERE Codigo='" + CodigoCliente + "'");
            if (Comprobacion == "")
            {

                // CodigoAleatorio fills CodigoGenerado, which goes into the CodigoAleatorio column
                // of the new client; Estado starts as Activo and the creation fields record
                // FechaActual and UsuarioAutenticado.
                CodigoAleatorio(out CodigoGenerado, 8);
                Instruccion =
                    "INSERT INTO [Tabla]clientes (Codigo,CodigoAleatorio,NombreEmpresa,Telefono,Correo,PrecioPreferente,MetodoDePago,Estado,FechaCreacion,UsuarioCreacion) VALUES ('" +
                    CodigoCliente + "','" +
                    CodigoGenerado + "','" +
                    dtsFactura.Tables["clientes"].Rows[0]["NombreEmpresaReceptor"].ToString().Replace("'", "''") + "','" +
                    dtsFactura.Tables["clientes"].Rows[0]["TelefonoReceptor"].ToString().Replace("'", "''") + "','" +
                    dtsFactura.Tables["clientes"].Rows[0]["CorreoEnvio"].ToString().Replace("'", "''") + "','" +
                    dtsFactura.Tables["clientes"].Rows[0]["PrecioPreferente"].ToString().Replace("'", "''") + "','" +
                    dtsFactura.Tables["clientes"].Rows[0]["MetodoDePago"].ToString().Replace("'", "''") +
                    "','Activo', '" + FechaActual + "','" + UsuarioAutenticado + "' )";

            }
            else
            {
                // The update rewrites name, phone, mail, price and payment method and stamps the
                // modification fields; CodigoAleatorio, Estado and the creation fields keep their
                // stored values.
                Instruccion = "UPDATE [Tabla]clientes SET NombreEmpresa='" +
                              dtsFactura.Tables["clientes"].Rows[0]["NombreEmpresaReceptor"].ToString().Replace("'", "''") +
                              "', Telefono='" + dtsFactura.Tables["clientes"].Rows[0]["TElefonoReceptor"].ToString().Replace("'", "''") +
                              "',Correo='" + dtsFactura.Tables["clientes"].Rows[0]["CorreoEnvio"].ToString().Replace("'", "''") +
                              "',PrecioPreferente='" +
                              dtsFactura.Tables["clientes"].Rows[0]["PrecioPreferente"].ToString().Replace("'", "''") +
                              "',MetodoDePago='" + dtsFactura.Tables["clientes"].Rows[0]["MetodoDePago"].ToString().Replace("'", "''") +
                              "', FechaModificacion='" + FechaActual + "', UsuarioModificacion='" + UsuarioAutenticado + "' WHERE Codigo='" 
                    + CodigoCliente + "'";
            }
            // A failure here returns before any document row exists, so there is nothing to
            // delete; the table name is prefixed to the message.
            RegistroModificado(out Error, Instruccion);
            if (Error != "")
            {
                Error = "clientes " + Error;
                return;
            }



            // Addresses are keyed by client code plus Sucursal, so one client can hold a separate
            // address row for each branch.
            Comprobacion = DatoTablas("SELECT CodigoCliente FROM [Tabla]clientesdireccion WHERE CodigoCliente='" + CodigoCliente + "' AND Sucursal='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["Sucursal"].ToString() + "'");

            if (Comprobacion == "")
            {
                // The new address takes the RFC normalized above and starts as Activo.
                Instruccion = "INSERT INTO [Tabla]clientesdireccion (Sucursal,CodigoCliente,Rfc,RazonSocial,Calle,NoExterior,NoInterior,Colonia,Localidad,Referencia,Municipio,EntidadFederativa,Pais,CodigoPostal,Telefono,Correo,FormaPago,UsoCFDI,Estado,FechaCreacion,UsuarioCreacion) VALUES ('" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["Sucursal"].ToString() + "','" +
                   CodigoCliente + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["RfcReceptor"].ToString() + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["RazonSocialReceptor"].ToString() + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["CalleReceptor"].ToString() + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["NoExteriorReceptor"].ToString() + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["NoInteriorReceptor"].ToString() + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["ColoniaReceptor"].ToString() + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["LocalidadReceptor"].ToString() + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["ReferenciaReceptor"].ToString() + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["MunicipioReceptor"].ToString() + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["EstadoReceptor"].ToString() + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["PaisReceptor"].ToString() + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["CodigoPostalReceptor"].ToString() + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["TelefonoReceptor"].ToString() + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["CorreoEnvio"].ToString() + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["FormaDePago"].ToString() + "','" +
                   dtsFactura.Tables["clientesdireccion"].Rows[0]["UsoCFDI"].ToString() +
                   "','Activo','" + FechaActual + "','" + UsuarioAutenticado + "')";

            }
            else
            {
                // Every address column is rewritten from the DataSet, while Estado and the
                // creation fields are left untouched.
                Instruccion = "UPDATE [Tabla]clientesdireccion SET Rfc='" +
                                                                  dtsFactura.Tables["clientesdireccion"].Rows[0]["RfcReceptor"].ToString() +
                              "',RazonSocial='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["RazonSocialReceptor"].ToString() +
                              "',Calle='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["CalleReceptor"].ToString() +
                              "',NoExterior='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["NoExteriorReceptor"].ToString() +
                              "',NoInterior='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["NoInteriorReceptor"].ToString() +
                              "',Colonia='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["ColoniaReceptor"].ToString() +
                              "',Localidad='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["LocalidadReceptor"].ToString() +
                              "',Referencia='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["ReferenciaReceptor"].ToString() +
                              "',Municipio='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["MunicipioReceptor"].ToString() +
                              "',EntidadFederativa='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["EstadoReceptor"].ToString() +
                              "',Pais='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["PaisReceptor"].ToString() +
                              "',CodigoPostal='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["CodigoPostalReceptor"].ToString() +
                              "',Correo='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["CorreoEnvio"].ToString() +
                              "',Telefono='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["TelefonoReceptor"].ToString() +
                              "',FormaPago='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["FormaDePago"].ToString() +
                              "',UsoCFDI='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["UsoCFDI"].ToString() +
                              "',FechaModificacion='" + FechaActual + "', UsuarioModificacion='" + UsuarioAutenticado + "' WHERE CodigoCliente='" +
                              CodigoCliente +"' AND Sucursal='" + dtsFactura.Tables["clientesdireccion"].Rows[0]["Sucursal"].ToString() + "'";

            }
            // As with clientes, failure returns early; the client row already written stays in
            // place.
            RegistroModificado(out Error, Instruccion);
            if (Error != "")
            {
                Error = "clientesdireccion " + Error;
                return;
            }


            string DescripcionUnidad = "";
            string DescripcionProducto = "";
            // Each article is upserted and has its tax links cleared before any tax link is
            // written back in the next loop.
            for (int i = 0; i < dtsFactura.Tables["articulos"].Rows.Count; i++)
            {
                // The unit and product descriptions come from the shared CatalogosSat table, which
                // is filtered by code and by the catalogue names c_ClaveUnidad and claveprodserv.
                // DatoTablasGeneral is used for them rather than DatoTablas.
                DescripcionUnidad = DatoTablasGeneral("SELECT Descripcion FROM CatalogosSat WHERE Codigo='" + dtsFactura.Tables["articulos"].Rows[i]["ClaveUnidad"].ToString() + "' AND NombreCatalogo='c_ClaveUnidad'");
                DescripcionProducto = DatoTablasGeneral("SELECT Descripcion FROM CatalogosSat WHERE Codigo='" + dtsFactura.Tables["articulos"].Rows[i]["ClaveProdServ"].ToString() + "' AND NombreCatalogo='claveprodserv'");

                 

                // The article is matched on CodigoArticulo; an empty lookup result selects INSERT.
                String Comprobacion3 = DatoTablas("SELECT Codigo FROM [Tabla]articulos WHERE Codigo='" + dtsFactura.Tables["articulos"].Rows[i]["CodigoArticulo"].ToString() + "'");

                if (Comprobacion3 == "")
                {
                    // A new article gets Categoria "Producto", Existencias taken from the invoiced
                    // Cantidad and InventarioInicialBloqueado "1", along with the catalogue
                    // descriptions just looked up.
                    Instruccion = "INSERT INTO [Tabla]articulos (Codigo,CodigoBarras,DescripcionExtensa,UnidadMedidaPieza,UnidadMedidaPiezaDescripcion,PrecioVentaPieza,Categoria,Existencias,InventarioInicialBloqueado,ClaveProdServ,ClaveProdServDescripcion,Estado,FechaCreacion,UsuarioCreacion) VALUES ('" +
                       dtsFactura.Tables["articulos"].Rows[i]["CodigoArticulo"].ToString() + "','" +
                       dtsFactura.Tables["articulos"].Rows[i]["NoIdentificacion"].ToString() + "','" +
                       dtsFactura.Tables["articulos"].Rows[i]["Descripcion"].ToString() + "','" +
                       dtsFactura.Tables["articulos"].Rows[i]["ClaveUnidad"].ToString() + "','" +
                       DescripcionUnidad + "','" +
                       dtsFactura.Tables["articulos"].Rows[i]["ValorUnitario"].ToString() + "','" +
                       "Producto" + "','" +
                       dtsFactura.Tables["articulos"].Rows[i]["Cantidad"].ToString() + "','" +
                       "1" + "','" +
                       dtsFactura.Tables["articulos"].Rows[i]["ClaveProdServ"].ToString() + "','" +
                       DescripcionProducto +
                       "','Activo" + "','" + FechaActual + "','" + UsuarioAutenticado + "')";
                }
                else
                {
                    // An existing article only has its barcode, description, unit, price and
                    // product key refreshed; Existencias, Categoria and Estado keep their stored
                    // values.
                    Instruccion = "UPDATE [Tabla]articulos SET " +
                       "CodigoBarras='" + dtsFactura.Tables["articulos"].Rows[i]["NoIdentificacion"].ToString() +
                       "',DescripcionExtensa='" + dtsFactura.Tables["articulos"].Rows[i]["Descripcion"].ToString() +
                       "',UnidadMedidaPieza='" + dtsFactura.Tables["articulos"].Rows[i]["ClaveUnidad"].ToString() +
                       "',UnidadMedidaPiezaDescripcion='" + DescripcionUnidad +
                       "',PrecioVentaPieza='" + dtsFactura.Tables["articulos"].Rows[i]["ValorUnitario"].ToString() +
                       "',ClaveProdServ='" + dtsFactura.Tables["articulos"].Rows[i]["ClaveProdServ"].ToString() +
                       "',ClaveProdServDescripcion='" + DescripcionProducto +
                       "',FechaModificacion='" + FechaActual + "', UsuarioModificacion='" + UsuarioAutenticado;
                    // This fragment starts with the quote that closes the UsuarioModificacion
                    // value, then adds the WHERE clause on CodigoArticulo.
                    Instruccion += "' WHERE Codigo='" + dtsFactura.Tables["articulos"].Rows[i]["CodigoArticulo"].ToString() + "'";



                }

                // Failure returns early; the client and any articles already processed stay
                // written.
                RegistroModificado(out Error, Instruccion);
                if (Error != "")
                {
                    Error = "articulos " + Error;
                    return;
                }

                // Deleting the article's tax links here means the next loop replaces them instead
                // of adding duplicates, so this must run before that loop.
                RegistroModificado(out Error, "DELETE FROM [Tabla]articulosimpuestos WHERE CodigoArticulo='" + dtsFactura.Tables["articulos"].Rows[i]["CodigoArticulo"].ToString() + "'");
                if (Error != "")
                {
                    Error = "borrar articulosimpuestos" + Error;
                    return;
                }
            }
             

            // Each articulosimpuestos row pairs one article code with one tax code.
            for (int i = 0; i < dtsFactura.Tables["articulosimpuestos"].Rows.Count; i++)
            {
                // Codes that ComprobarImpuestos rejects are skipped silently rather than reported
                // as errors.
                if (ComprobarImpuestos(dtsFactura.Tables["articulosimpuestos"].Rows[i]["CodigoImpuesto"].ToString()))
                {

                    RegistroModificado(out Error, "INSERT INTO [Tabla]articulosimpuestos (CodigoArticulo,CodigoImpuesto) VALUES ('" + dtsFactura.Tables["articulosimpuestos"].Rows[i]["CodigoArticulo"].ToString() + "','" + dtsFactura.Tables["articulosimpuestos"].Rows[i]["CodigoImpuesto"].ToString() + "') ");
                    if (Error != "")
                    {
                        Error = "agregar articulosimpuestos " + Error;
                        return;
                    }
                }
            }

            
            

            
            // The value returned by CodigoAleatorio becomes the header's FolioAleatorio.
            string CodigoAleatorioDocumento = CodigoAleatorio(out CodigoGenerado, 8);
            Instruccion = "INSERT INTO [Tabla]documento" + Listado + "cliente (Folio,FolioAleatorio,Folio" + Listado + ",FechaDocumento,CodigoMoneda,TipoCambio,DesglosarPrecio,ReceptorFacturacion,SucursalFacturacion,Observaciones,CorreoEnvio,SubImporte,TipoDescuento,DescuentoIndividual,Importe,ImpuestosTrasladados,ImpuestosRetenidos,Total,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,Estado,FechaCreacion,UsuarioCreacion) VALUES ('" +
                        Folio + "','" +
                        CodigoAleatorioDocumento + "','" +
                        Folio + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["FechaDocumento"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["CodigoMoneda"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["TipoCambio"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["DesglosarPrecio"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["CodigoReceptor"].ToString().Replace("'", "''") + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Sucursal"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Observaciones"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["CorreoEnvio"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["SubImporte"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["TipoDescuento"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["DescuentoIndividual"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Importe"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["ImpuestosTrasladados"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["ImpuestosRetenidos"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Total"].ToString() + "','" +
                        CantidadEnLetra(Convert.ToDouble(dtsFactura.Tables["documentofacturacliente"].Rows[0]["Total"].ToString()), dtsFactura.Tables["documentofacturacliente"].Rows[0]["CodigoMoneda"].ToString()) + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Adicional1"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Adicional2"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Adicional3"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Adicional4"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Adicional5"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Estado"].ToString() + "','" +
                        FechaActual + "','" + UsuarioAutenticado + "')";
            // If the header insert fails nothing of the document was written, so the method
            // returns without cleanup.
            RegistroModificado(out Error, Instruccion);
            if (Error != "")
            {
                Error = "documento" + Listado + " " + Error;
                return;
            }
            // From here on, every failure throws instead of returning, so the catch handler
            // deletes whatever part of the two documents was already written.
            DocumentoInsertado = true;


            // LugarExpedicion and RegimenFiscal come from the issuing company's row in empresas,
            // looked up by CodigoEmpresa, not from the DataSet.
            string CodigoPostal = DatoTablas("SELECT CodigoPostal FROM empresas WHERE Codigo='" + CodigoEmpresa + "'");
            string RegimenFiscal = DatoTablas("SELECT RegimenFiscal FROM empresas WHERE Codigo='" + CodigoEmpresa + "'");
            

            // Version is written as the literal '3.3', and Folio+Listado links this row to the
            // header. TipoDeRelacion and UUIDRelacionado are read from row 0 of cfdirelacionados.
            // That table therefore needs at least one row; otherwise the indexer throws and the
            // catch removes the header.
            Instruccion = "INSERT INTO [Tabla]cfdiemitidos (Version,Folio" + Listado + ",Serie,Folio,FormaDePago,MetodoDePago,TipoDeComprobante,LugarExpedicion,TipoDeRelacion,UUIDRelacionado,RegimenFiscal,UsoCFDI) VALUES ('3.3','" +
                            Folio + "','" +
                            dtsFactura.Tables["cfdiemitidos"].Rows[0]["Serie"].ToString() + "','" +
                            dtsFactura.Tables["cfdiemitidos"].Rows[0]["Folio"].ToString() + "','" +
                            dtsFactura.Tables["cfdiemitidos"].Rows[0]["FormaDePago"].ToString() + "','" +
                            dtsFactura.Tables["cfdiemitidos"].Rows[0]["MetodoDePago"].ToString() + "','" +
                            dtsFactura.Tables["cfdiemitidos"].Rows[0]["TipoDeComprobante"].ToString() + "','" +
                            CodigoPostal + "','" +
                             dtsFactura.Tables["cfdirelacionados"].Rows[0]["TipoRelacion"].ToString() + "','" +
                             dtsFactura.Tables["cfdirelacionados"].Rows[0]["UUID"].ToString() + "','" +
                           RegimenFiscal + "','" +
                            dtsFactura.Tables["cfdiemitidos"].Rows[0]["UsoCFDI"].ToString() + "')";

            // Throwing, rather than returning, sends control to the catch so the header inserted
            // above is deleted.
            RegistroModificado(out Error, Instruccion);
            if (Error != "")
            {
                Error = "cfdiemitidos " + Error;
                throw new Exception(Error);
            }


            string DescripcionClaveUnidad = "";
            // Each DataSet line becomes one row, and NumeroArticulo is the zero-based loop index,
            // so the third line is stored as "2". The tax rows written below for this line reuse
            // the same index.
            for (int i = 0; i < dtsFactura.Tables["desglosefacturacliente"].Rows.Count; i++)
            {
                // The unit description goes into UnidadMedida, while the raw code goes into
                // ClaveUnidad.
                DescripcionClaveUnidad = DatoTablasGeneral("SELECT Descripcion FROM CatalogosSat WHERE Codigo='" + dtsFactura.Tables["desglosefacturacliente"].Rows[i]["ClaveUnidad"].ToString() + "' AND NombreCatalogo='c_ClaveUnidad'");

                Instruccion = "INSERT INTO [Tabla]desglose" + Listado + "cliente (FolioDocumento,NumeroArticulo,CodigoArticulo,Cantidad,UnidadMedida,ClaveUnidad,ClaveProdServ,NoIdentificacion,DescripcionComplementaria,ValorUnitario,Descuento,TipoDescuento,SubImporte,Descuentos,Importe,ImpuestosTrasladados,ImpuestosRetenidos,Total,FechaReferencia,Estado,FechaCreacion,UsuarioCreacion) VALUES ('" +
                    Folio + "','" +
                    i.ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["CodigoArticulo"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Cantidad"].ToString() + "','" +
                   DescripcionClaveUnidad + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["ClaveUnidad"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["ClaveProdServ"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["NoIdentificacion"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Descripcion"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["ValorUnitario"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Descuento"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["TipoDescuento"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["SubImporte"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Descuentos"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Importe"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["ImpuestosTrasladados"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["ImpuestosRetenidos"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Total"].ToString() + "','" +
                   FechaActual + "','Activo','" + FechaActual + "','" + UsuarioAutenticado + "')";
                // A failed line insert throws, so the header, the CFDI row and earlier lines are
                // deleted by the catch.
                RegistroModificado(out Error, Instruccion);
                if (Error != "")
                {
                    Error = "desglose" + Listado + " " + Error;
                    throw new Exception(Error);
                }

                // Four tax codes per line (Ieps, Iva, Retencion, Isr) are handled alike: a row is
                // written only when the code passes ComprobarImpuestos and is not empty. Base is
                // the line's Importe and Importe is the matching *Total column, so Importe 100
                // with IvaTotal 16 gives Base 100, Importe 16.
                if (ComprobarImpuestos(dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Ieps"].ToString()))
                {

                    // The emptiness check follows ComprobarImpuestos, so an empty code is still
                    // handed to that check first.
                    if (dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Ieps"].ToString() != "")
                    {
                        Instruccion = "INSERT INTO [Tabla]impuestos" + Listado + "cliente (FolioDocumento,NumeroArticulo,CodigoArticulo,CodigoImpuesto,Base,Importe) VALUES ('" +
                            Folio + "','" +
                            i.ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["CodigoArticulo"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Ieps"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Importe"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["IepsTotal"].ToString() + "')";
                        // Each tax insert failure throws with the tax name in the message, so the
                        // catch can undo the partial document.
                        RegistroModificado(out Error, Instruccion);
                        if (Error != "")
                        {
                            Error = "impuestos" + Listado + " ieps " + Error;
                            throw new Exception(Error);
                        }
                    }
                }

                // Iva follows the same pattern, taking its amount from IvaTotal.
                if (ComprobarImpuestos(dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Iva"].ToString()))
                {
                    if (dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Iva"].ToString() != "")
                    {
                        Instruccion = "INSERT INTO [Tabla]impuestos" + Listado + "cliente (FolioDocumento,NumeroArticulo,CodigoArticulo,CodigoImpuesto,Base,Importe) VALUES ('" +
                            Folio + "','" +
                            i.ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["CodigoArticulo"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Iva"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Importe"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["IvaTotal"].ToString() + "')";
                        RegistroModificado(out Error, Instruccion);
                        if (Error != "")
                        {
                            Error = "impuestos" + Listado + " iva " + Error;
                            throw new Exception(Error);
                        }
                    }
                }

                // Retencion follows the same pattern, taking its amount from RetencionTotal.
                if (ComprobarImpuestos(dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Retencion"].ToString()))
                {
                    if (dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Retencion"].ToString() != "")
                    {
                        Instruccion = "INSERT INTO [Tabla]impuestos" + Listado + "cliente (FolioDocumento,NumeroArticulo,CodigoArticulo,CodigoImpuesto,Base,Importe) VALUES ('" +
                            Folio + "','" +
                            i.ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["CodigoArticulo"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Retencion"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Importe"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["RetencionTotal"].ToString() + "')";
                        RegistroModificado(out Error, Instruccion);
                        if (Error != "")
                        {
                            Error = "impuestos" + Listado + " retencion " + Error;
                            throw new Exception(Error);
                        }
                    }
                }


                // Isr follows the same pattern, taking its amount from IsrTotal.
                if (ComprobarImpuestos(dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Isr"].ToString()))
                {
                    if (dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Isr"].ToString() != "")
                    {
                        Instruccion = "INSERT INTO [Tabla]impuestos" + Listado + "cliente (FolioDocumento,NumeroArticulo,CodigoArticulo,CodigoImpuesto,Base,Importe) VALUES ('" +
                            Folio + "','" +
                            i.ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["CodigoArticulo"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Isr"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Importe"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["IsrTotal"].ToString() + "')";
                        RegistroModificado(out Error, Instruccion);
                        if (Error != "")
                        {
                            Error = "impuestos" + Listado + " isr " + Error;
                            throw new Exception(Error);
                        }
                    }
                }
            }


            // The mirrored document gets its own folio from Consecutivo over documentoventa or
            // documentodevolucion, based on its Folio and FechaCreacion columns; the customer
            // folio is kept in its Folio+Listado column.
            FolioOrigen = Consecutivo("documento"+TipoDocumento, "Folio", "FechaCreacion");
            // A fresh FolioAleatorio is drawn, so the mirror does not share the customer header's
            // value.
            CodigoAleatorioDocumento = CodigoAleatorio(out CodigoGenerado, 8);
            // The header values repeat those of the customer-side insert, but CantidadEnLetra is
            // called here with an empty currency argument instead of CodigoMoneda.
            Instruccion = "INSERT INTO [Tabla]documento" + TipoDocumento + " (Folio,FolioAleatorio,Folio" + Listado + ",FechaDocumento,CodigoMoneda,TipoCambio,DesglosarPrecio,ReceptorFacturacion,SucursalFacturacion,Observaciones,CorreoEnvio,SubImporte,TipoDescuento,DescuentoIndividual,Importe,ImpuestosTrasladados,ImpuestosRetenidos,Total,TotalLetra,Adicional1,Adicional2,Adicional3,Adicional4,Adicional5,Estado,FechaCreacion,UsuarioCreacion) VALUES ('" +
                        FolioOrigen + "','" +
                        CodigoAleatorioDocumento + "','" +
                        Folio + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["FechaDocumento"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["CodigoMoneda"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["TipoCambio"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["DesglosarPrecio"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["CodigoReceptor"].ToString().Replace("'", "''") + "','" +
                         dtsFactura.Tables["documentofacturacliente"].Rows[0]["Sucursal"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Observaciones"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["CorreoEnvio"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["SubImporte"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["TipoDescuento"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["DescuentoIndividual"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Importe"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["ImpuestosTrasladados"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["ImpuestosRetenidos"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Total"].ToString() + "','" +
                        CantidadEnLetra(Convert.ToDouble(dtsFactura.Tables["documentofacturacliente"].Rows[0]["Total"].ToString()), "") + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Adicional1"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Adicional2"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Adicional3"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Adicional4"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Adicional5"].ToString() + "','" +
                        dtsFactura.Tables["documentofacturacliente"].Rows[0]["Estado"].ToString() + "','" +
                        FechaActual + "','" + UsuarioAutenticado + "')";

            // From this insert on, the catch must also remove the mirrored rows, keyed by
            // FolioOrigen.
            RegistroModificado(out Error, Instruccion);
            if (Error != "")
            {
                Error = "documento" + TipoDocumento + " " + Error;
                throw new Exception(Error);
            }


            DescripcionClaveUnidad = "";
            // The same DataSet lines are copied again under desglose+TipoDocumento, keyed by
            // FolioOrigen with the same zero-based NumeroArticulo.
            for (int i = 0; i < dtsFactura.Tables["desglosefacturacliente"].Rows.Count; i++)
            {
                DescripcionClaveUnidad = DatoTablasGeneral("SELECT Descripcion FROM CatalogosSat WHERE Codigo='" + dtsFactura.Tables["desglosefacturacliente"].Rows[i]["ClaveUnidad"].ToString() + "' AND NombreCatalogo='c_ClaveUnidad'");

                // Column values match the customer-side line insert, including the unit
                // description in UnidadMedida.
                Instruccion = "INSERT INTO [Tabla]desglose" + TipoDocumento + " (FolioDocumento,NumeroArticulo,CodigoArticulo,Cantidad,UnidadMedida,ClaveUnidad,ClaveProdServ,NoIdentificacion,DescripcionComplementaria,ValorUnitario,Descuento,TipoDescuento,SubImporte,Descuentos,Importe,ImpuestosTrasladados,ImpuestosRetenidos,Total,FechaReferencia,Estado,FechaCreacion,UsuarioCreacion) VALUES ('" +
                   FolioOrigen + "','" +
                   i.ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["CodigoArticulo"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Cantidad"].ToString() + "','" +
                   DescripcionClaveUnidad + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["ClaveUnidad"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["ClaveProdServ"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["NoIdentificacion"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Descripcion"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["ValorUnitario"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Descuento"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["TipoDescuento"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["SubImporte"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Descuentos"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Importe"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["ImpuestosTrasladados"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["ImpuestosRetenidos"].ToString() + "','" +
                   dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Total"].ToString() + "','" +
                   FechaActual + "','Activo','" + FechaActual + "','" + UsuarioAutenticado + "')";
                // A failure throws, so both documents written so far are deleted by the catch.
                RegistroModificado(out Error, Instruccion);
                if (Error != "")
                {
                    Error = "desglose" + TipoDocumento + " " + Error;
                    throw new Exception(Error);
                }



                // The same four tax checks run again, writing rows into impuestos+TipoDocumento
                // keyed by FolioOrigen and the line index.
                if (ComprobarImpuestos(dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Ieps"].ToString()))
                {

                    if (dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Ieps"].ToString() != "")
                    {
                        Instruccion = "INSERT INTO [Tabla]impuestos" + TipoDocumento + " (FolioDocumento,NumeroArticulo,CodigoArticulo,CodigoImpuesto,Base,Importe) VALUES ('" +
                            FolioOrigen + "','" +
                            i.ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["CodigoArticulo"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Ieps"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Importe"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["IepsTotal"].ToString() + "')";
                        RegistroModificado(out Error, Instruccion);
                        if (Error != "")
                        {
                            Error = "impuestos" + TipoDocumento + " ieps " + Error;
                            throw new Exception(Error);
                        }
                    }
                }

                // Iva for the mirror, amount from IvaTotal.
                if (ComprobarImpuestos(dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Iva"].ToString()))
                {
                    if (dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Iva"].ToString() != "")
                    {
                        Instruccion = "INSERT INTO [Tabla]impuestos" + TipoDocumento + " (FolioDocumento,NumeroArticulo,CodigoArticulo,CodigoImpuesto,Base,Importe) VALUES ('" +
                            FolioOrigen + "','" +
                            i.ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["CodigoArticulo"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Iva"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Importe"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["IvaTotal"].ToString() + "')";
                        RegistroModificado(out Error, Instruccion);
                        if (Error != "")
                        {
                            Error = "impuestos" + TipoDocumento + " iva " + Error;
                            throw new Exception(Error);
                        }
                    }
                }

                // Retencion for the mirror, amount from RetencionTotal.
                if (ComprobarImpuestos(dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Retencion"].ToString()))
                {
                    if (dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Retencion"].ToString() != "")
                    {
                        Instruccion = "INSERT INTO [Tabla]impuestos" + TipoDocumento + " (FolioDocumento,NumeroArticulo,CodigoArticulo,CodigoImpuesto,Base,Importe) VALUES ('" +
                            FolioOrigen + "','" +
                            i.ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["CodigoArticulo"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Retencion"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Importe"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["RetencionTotal"].ToString() + "')";
                        RegistroModificado(out Error, Instruccion);
                        if (Error != "")
                        {
                            Error = "impuestos" + TipoDocumento + " retencion " + Error;
                            throw new Exception(Error);
                        }
                    }
                }


                // Isr for the mirror, amount from IsrTotal.
                if (ComprobarImpuestos(dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Isr"].ToString()))
                {
                    if (dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Isr"].ToString() != "")
                    {
                        Instruccion = "INSERT INTO [Tabla]impuestos" + TipoDocumento + " (FolioDocumento,NumeroArticulo,CodigoArticulo,CodigoImpuesto,Base,Importe) VALUES ('" +
                            FolioOrigen + "','" +
                            i.ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["CodigoArticulo"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Isr"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["Importe"].ToString() + "','" +
                            dtsFactura.Tables["desglosefacturacliente"].Rows[i]["IsrTotal"].ToString() + "')";
                        RegistroModificado(out Error, Instruccion);
                        if (Error != "")
                        {
                            Error = "impuestos" + TipoDocumento + " isr " + Error;
                            throw new Exception(Error);
                        }
                    }
                }
            }

            Error = " Error al timbrar el documento, verifique el RFC del Emisor, asi como los datos del certificado de sellos digitales";
            // Stamping receives the customer-side folio, the lowercase table name "facturacliente"
            // or "creditocliente", Estado and the company code; its Error out value decides
            // whether the rows are kept or deleted.
            TimbrarDocumento(out Error, Folio, TipoDocumentoCliente, Estado, CodigoEmpresa);

            // On a stamp failure seven row sets are deleted in order: customer header, CFDI row,
            // lines and taxes, then mirror header, lines and taxes. Deletions report through
            // ErrorBorrado, so the caller still receives the stamp message. The first deletion
            // that fails ends the cleanup.
            if (Error != "")
            {
                string ErrorBorrado;
                // These deletions build their table names from TipoDocumentoCliente, for example
                // documentofacturacliente, rather than from Listado.
                Instruccion = "DELETE FROM [Tabla]documento" + TipoDocumentoCliente + " WHERE Folio='" + Folio + "'";

                RegistroModificado(out ErrorBorrado, Instruccion);
                if (ErrorBorrado != "")
                {
                    return;
                }

                // The CFDI row is matched on the FolioFactura or FolioCredito column that was
                // written at insert time.
                Instruccion = "DELETE FROM [Tabla]cfdiemitidos WHERE Folio" + Listado + "='" + Folio + "'";

                RegistroModificado(out ErrorBorrado, Instruccion);
                if (ErrorBorrado != "")
                {
                    return;
                }

                // Customer-side lines are matched on FolioDocumento, which holds Folio.
                Instruccion = "DELETE FROM [Tabla]desglose" + TipoDocumentoCliente + " WHERE FolioDocumento='" + Folio + "'";

                RegistroModificado(out ErrorBorrado, Instruccion);
                if (ErrorBorrado != "")
                {
                    return;
                }

                Instruccion = "DELETE FROM [Tabla]impuestos" + TipoDocumentoCliente + " WHERE FolioDocumento='" + Folio + "'";

                RegistroModificado(out ErrorBorrado, Instruccion);
                if (ErrorBorrado != "")
                {
                    return;
                }

                // The mirrored rows are matched on FolioOrigen rather than on the customer folio.
                Instruccion = "DELETE FROM [Tabla]documento" + TipoDocumento + " WHERE Folio='" + FolioOrigen + "'";

                RegistroModificado(out ErrorBorrado, Instruccion);
                if (ErrorBorrado != "")
                {
                    return;
                }

                Instruccion = "DELETE FROM [Tabla]desglose" + TipoDocumento + " WHERE FolioDocumento='" + FolioOrigen + "'";

                RegistroModificado(out ErrorBorrado, Instruccion);
                if (ErrorBorrado != "")
                {
                    return;
                }

                Instruccion = "DELETE FROM [Tabla]impuestos" + TipoDocumento + " WHERE FolioDocumento='" + FolioOrigen + "'";

                RegistroModificado(out ErrorBorrado, Instruccion);
                if (ErrorBorrado != "")
                {
                    return;
                }


                // Returning here leaves Error holding the message from TimbrarDocumento.
                return;
            }
            else
            {
                 
                // A clean stamp clears Error, and all rows written above are kept.
                Error = "";
            }






        }
        catch (Exception Ex)
        {
            // When the failure came before the header insert, only the exception message is
            // returned; client, address and article changes stay stored.
            if (!DocumentoInsertado)
            {
                Error = Ex.Message;
                return;
            }
            

            // The same seven deletions run as on the stamp-failure path, but each result goes into
            // Error. A failed deletion therefore returns with its own message and skips the rest.
            Instruccion = "DELETE FROM [Tabla]documento" + TipoDocumentoCliente + " WHERE Folio='" + Folio + "'";

            RegistroModificado(out Error, Instruccion);
            if (Error != "")
            {
                return;
            }

            Instruccion = "DELETE FROM [Tabla]cfdiemitidos WHERE Folio" + Listado + "='" + Folio + "'";

            RegistroModificado(out Error, Instruccion);
            if (Error != "")
            {
                return;
            }

            Instruccion = "DELETE FROM [Tabla]desglose" + TipoDocumentoCliente + " WHERE FolioDocumento='" + Folio + "'";

            RegistroModificado(out Error, Instruccion);
            if (Error != "")
            {
                return;
            }

            Instruccion = "DELETE FROM [Tabla]impuestos" + TipoDocumentoCliente + " WHERE FolioDocumento='" + Folio + "'";

            RegistroModificado(out Error, Instruccion);
            if (Error != "")
            {
                return;
            }

            Instruccion = "DELETE FROM [Tabla]documento" + TipoDocumento + " WHERE Folio='" + FolioOrigen + "'";

            RegistroModificado(out Error, Instruccion);
            if (Error != "")
            {
                return;
            }

            Instruccion = "DELETE FROM [Tabla]desglose" + TipoDocumento + " WHERE FolioDocumento='" + FolioOrigen + "'";

            RegistroModificado(out Error, Instruccion);
            if (Error != "")
            {
                return;
            }

            Instruccion = "DELETE FROM [Tabla]impuestos" + TipoDocumento + " WHERE FolioDocumento='" + FolioOrigen + "'";

             

            RegistroModificado(out Error, Instruccion);
            if (Error != "")
            {
                return;
            }

            // This is reached only when every deletion succeeded and left Error empty, so the
            // caller receives the original exception message.
            Error = Ex.Message + Error;
        }
    }
          
       
    }
}
