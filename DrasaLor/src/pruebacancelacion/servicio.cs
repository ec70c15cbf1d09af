namespace DrasaLor.pruebacancelacion {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sufacturacion.com/")]
    public partial class CancelarRequestBody {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string CSDCer;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string CSDKey;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string password;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string RFCEmisor;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("UUIDs", IsNullable=false)]
        public string[] UUIDs;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string tokenAutenticacion;
        
        public CancelarRequestBody() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sufacturacion.com/")]
    public partial class CancelarResponseBody {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string CancelarResult;
        
        public CancelarResponseBody() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class CancelarRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="Cancelar", Namespace="http://sufacturacion.com/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public CancelarRequestBody Body;
        
        public CancelarRequest() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class CancelarResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CancelarResponse", Namespace="http://sufacturacion.com/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public CancelarResponseBody Body;
        
        public CancelarResponse() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://sufacturacion.com/", ConfigurationName="pruebacancelacion.wsCancelacionSoap")]
    public interface wsCancelacionSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/Cancelar", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        DrasaLor.pruebacancelacion.CancelarResponse Cancelar(DrasaLor.pruebacancelacion.CancelarRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/Cancelar", ReplyAction="*")]
        System.Threading.Tasks.Task<DrasaLor.pruebacancelacion.CancelarResponse> CancelarAsync(DrasaLor.pruebacancelacion.CancelarRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/CancelarCSD", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CancelarCSD(string CSDCer, string CSDKey, string password, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/CancelarCSD", ReplyAction="*")]
        System.Threading.Tasks.Task<string> CancelarCSDAsync(string CSDCer, string CSDKey, string password, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/CancelarCSDV2", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        cancelacionResponse CancelarCSDV2(string CSDCer, string CSDKey, string password, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/CancelarCSDV2", ReplyAction="*")]
        System.Threading.Tasks.Task<cancelacionResponse> CancelarCSDV2Async(string CSDCer, string CSDKey, string password, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/CancelarPEM", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CancelarPEM(string PEMCer, string PEMKey, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/CancelarPEM", ReplyAction="*")]
        System.Threading.Tasks.Task<string> CancelarPEMAsync(string PEMCer, string PEMKey, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/CancelarPFX", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CancelarPFX(string pfxb64, string password, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/CancelarPFX", ReplyAction="*")]
        System.Threading.Tasks.Task<string> CancelarPFXAsync(string pfxb64, string password, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);
    }
}
