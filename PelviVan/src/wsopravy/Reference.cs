// Proxy del servicio web central "selvenix" (servidor opravymx), escrito en la forma de un proxy
// generado de referencia web (ASMX). El WSDL no esta en el repositorio: las operaciones y sus
// parametros son los que usa el programa. La direccion del servicio se lee del archivo de
// configuracion del programa (App.config, appSettings "PelviVan_wsopravy_selvenix").
namespace PelviVan.wsopravy {
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="selvenixSoap", Namespace="http://tempuri.org/")]
    public partial class selvenix : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public selvenix() {
            // The endpoint is read from the appSettings key instead of being fixed in code, so
            // pointing the program at another server only means editing App.config. The
            // wsopravypro subclass runs this constructor first and then overwrites Url with its
            // own key, which is how both proxies share every operation below.
            this.Url = System.Configuration.ConfigurationManager.AppSettings["PelviVan_wsopravy_selvenix"];
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SubirDatos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SubirDatos(string Usuario, string Contrasena, string CodigoEmpresa, string Tabla, string Datos, string Referencia, string Aplicacion) {
            // Invoke finds the operation by this string, which must match the C# method name that
            // carries the SoapDocumentMethod attribute. It then sends the array positionally as
            // that method's parameters, so the array order must match the signature. Every
            // operation here sends Usuario, Contrasena and CodigoEmpresa first and Aplicacion
            // last.
            object[] results = this.Invoke("SubirDatos", new object[] {
                        Usuario,
                        Contrasena,
                        CodigoEmpresa,
                        Tabla,
                        Datos,
                        Referencia,
                        Aplicacion});
            // The wrapped response is decoded into an array whose first item is the service's
            // return value. A SOAP fault is thrown from Invoke as an exception and never reaches
            // this cast.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/VerificarCaja", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string VerificarCaja(string Usuario, string Contrasena, string CodigoEmpresa, string FolioCaja, string Aplicacion) {
            // VerificarCaja sends only the credentials, the FolioCaja string and Aplicacion.
            // Whatever the server decides about that folio comes back as plain text in the single
            // returned string.
            object[] results = this.Invoke("VerificarCaja", new object[] {
                        Usuario,
                        Contrasena,
                        CodigoEmpresa,
                        FolioCaja,
                        Aplicacion});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DescargarTabla", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DescargarTabla(string Usuario, string Contrasena, string CodigoEmpresa, string Tabla, string Condicion, string Campos, string Aplicacion) {
            // DescargarTabla and DescargarTablaGeneral take identical parameters and differ only
            // in the operation name and the SOAPAction. When copying either method, change the
            // attribute and the Invoke name together, or the request will run the other operation.
            object[] results = this.Invoke("DescargarTabla", new object[] {
                        Usuario,
                        Contrasena,
                        CodigoEmpresa,
                        Tabla,
                        Condicion,
                        Campos,
                        Aplicacion});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DescargarTablaGeneral", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DescargarTablaGeneral(string Usuario, string Contrasena, string CodigoEmpresa, string Tabla, string Condicion, string Campos, string Aplicacion) {
            // Apart from the Invoke name, this is the same call as DescargarTabla, passing Tabla,
            // Condicion and Campos as strings exactly as the caller built them.
            object[] results = this.Invoke("DescargarTablaGeneral", new object[] {
                        Usuario,
                        Contrasena,
                        CodigoEmpresa,
                        Tabla,
                        Condicion,
                        Campos,
                        Aplicacion});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/FechaActual", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string FechaActual(string Usuario, string Contrasena, string CodigoEmpresa, string Aplicacion) {
            // The reply is typed as string and not DateTime, so the proxy does no date parsing of
            // its own.
            object[] results = this.Invoke("FechaActual", new object[] {
                        Usuario,
                        Contrasena,
                        CodigoEmpresa,
                        Aplicacion});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DescargaEsquemaCampo", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DescargaEsquemaCampo(string Usuario, string Contrasena, string CodigoEmpresa, string Tabla, string Campo, string Aplicacion) {
            // The schema of one column is requested by naming both Tabla and Campo, between the
            // usual credentials and Aplicacion.
            object[] results = this.Invoke("DescargaEsquemaCampo", new object[] {
                        Usuario,
                        Contrasena,
                        CodigoEmpresa,
                        Tabla,
                        Campo,
                        Aplicacion});
            return ((string)(results[0]));
        }
    }
}
