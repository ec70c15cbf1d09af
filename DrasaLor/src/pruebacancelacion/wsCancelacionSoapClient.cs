/*
 * WCF client for the wsCancelacionSoap contract, plus an empty XML-serializable
 * cancelacionResponse type. CancelarPEM sends the PEM certificate and key text, the issuer RFC,
 * the UUID list and a token in one call.
 */
namespace DrasaLor.pruebacancelacion {
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sufacturacion.com/")]
    public partial class cancelacionResponse {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class wsCancelacionSoapClient : System.ServiceModel.ClientBase<DrasaLor.pruebacancelacion.wsCancelacionSoap> {
        
        public string CancelarPEM(string PEMCer, string PEMKey, string RFCEmisor, string[] UUIDs, string tokenAutenticacion) {
            // The reply string comes back unchanged, and any channel fault reaches the caller.
            return base.Channel.CancelarPEM(PEMCer, PEMKey, RFCEmisor, UUIDs, tokenAutenticacion);
        }
    }
}
