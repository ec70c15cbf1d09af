namespace DrasaLor.pruebatimbrado {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class TimbrarCFDIRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="TimbrarCFDI", Namespace="http://sufacturacion.com/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public TimbrarCFDIRequestBody Body;
        
        public TimbrarCFDIRequest() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sufacturacion.com/")]
    public partial class TimbrarCFDIRequestBody {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string xmlComprobante;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string tokenAutenticacion;
        
        public TimbrarCFDIRequestBody() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class TimbrarCFDIResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="TimbrarCFDIResponse", Namespace="http://sufacturacion.com/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public TimbrarCFDIResponseBody Body;
        
        public TimbrarCFDIResponse() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sufacturacion.com/")]
    public partial class TimbrarCFDIResponseBody {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string TimbrarCFDIResult;
        
        public TimbrarCFDIResponseBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface wsTimbradoSoapChannel : DrasaLor.pruebatimbrado.wsTimbradoSoap, System.ServiceModel.IClientChannel {
    }
}
namespace DrasaLor.pruebatimbrado {
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sufacturacion.com/")]
    public partial class timbrarBase64Response {
    }
}
