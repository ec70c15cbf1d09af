namespace DrasaLor.pruebacancelacion {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sufacturacion.com/")]
    public partial class cancelacionResponse {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class wsCancelacionSoapClient : System.ServiceModel.ClientBase<DrasaLor.pruebacancelacion.wsCancelacionSoap> {
        
        public string CancelarPEM(string PEMCer, string PEMKey, string RFCEmisor, string[] UUIDs, string tokenAutenticacion) {
            return base.Channel.CancelarPEM(PEMCer, PEMKey, RFCEmisor, UUIDs, tokenAutenticacion);
        }
    }
}
