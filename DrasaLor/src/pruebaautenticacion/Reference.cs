namespace DrasaLor.pruebaautenticacion {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class AutenticarBasicoRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AutenticarBasico", Namespace="http://sufacturacion.com/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public AutenticarBasicoRequestBody Body;
        
        public AutenticarBasicoRequest() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sufacturacion.com/")]
    public partial class AutenticarBasicoRequestBody {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string usuario;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string password;
        
        public AutenticarBasicoRequestBody() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class AutenticarBasicoResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AutenticarBasicoResponse", Namespace="http://sufacturacion.com/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public AutenticarBasicoResponseBody Body;
        
        public AutenticarBasicoResponse() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sufacturacion.com/")]
    public partial class AutenticarBasicoResponseBody {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AutenticarBasicoResult;
        
        public AutenticarBasicoResponseBody() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class AutenticarBasicoBatchProcessRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AutenticarBasicoBatchProcess", Namespace="http://sufacturacion.com/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public AutenticarBasicoBatchProcessRequestBody Body;
        
        public AutenticarBasicoBatchProcessRequest() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sufacturacion.com/")]
    public partial class AutenticarBasicoBatchProcessRequestBody {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string usuario;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string password;
        
        public AutenticarBasicoBatchProcessRequestBody() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class AutenticarBasicoBatchProcessResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AutenticarBasicoBatchProcessResponse", Namespace="http://sufacturacion.com/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public AutenticarBasicoBatchProcessResponseBody Body;
        
        public AutenticarBasicoBatchProcessResponse() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sufacturacion.com/")]
    public partial class AutenticarBasicoBatchProcessResponseBody {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AutenticarBasicoBatchProcessResult;
        
        public AutenticarBasicoBatchProcessResponseBody() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class TokenCambioContraseñaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="TokenCambioContraseña", Namespace="http://sufacturacion.com/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public TokenCambioContraseñaRequestBody Body;
        
        public TokenCambioContraseñaRequest() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sufacturacion.com/")]
    public partial class TokenCambioContraseñaRequestBody {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string apiKey;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string email;
        
        public TokenCambioContraseñaRequestBody() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class TokenCambioContraseñaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="TokenCambioContraseñaResponse", Namespace="http://sufacturacion.com/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public TokenCambioContraseñaResponseBody Body;
        
        public TokenCambioContraseñaResponse() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sufacturacion.com/")]
    public partial class TokenCambioContraseñaResponseBody {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string TokenCambioContraseñaResult;
        
        public TokenCambioContraseñaResponseBody() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class CambioContraseñaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CambioContraseña", Namespace="http://sufacturacion.com/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public CambioContraseñaRequestBody Body;
        
        public CambioContraseñaRequest() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sufacturacion.com/")]
    public partial class CambioContraseñaRequestBody {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string token;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string newPassword;
        
        public CambioContraseñaRequestBody() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class CambioContraseñaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CambioContraseñaResponse", Namespace="http://sufacturacion.com/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public CambioContraseñaResponseBody Body;
        
        public CambioContraseñaResponse() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sufacturacion.com/")]
    public partial class CambioContraseñaResponseBody {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface wsAutenticacionSoapChannel : DrasaLor.pruebaautenticacion.wsAutenticacionSoap, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class wsAutenticacionSoapClient : System.ServiceModel.ClientBase<DrasaLor.pruebaautenticacion.wsAutenticacionSoap>, DrasaLor.pruebaautenticacion.wsAutenticacionSoap {
        
        public wsAutenticacionSoapClient() {
        }
        
        public wsAutenticacionSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public wsAutenticacionSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public wsAutenticacionSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public wsAutenticacionSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DrasaLor.pruebaautenticacion.AutenticarBasicoResponse DrasaLor.pruebaautenticacion.wsAutenticacionSoap.AutenticarBasico(DrasaLor.pruebaautenticacion.AutenticarBasicoRequest request) {
            return base.Channel.AutenticarBasico(request);
        }
        
        public string AutenticarBasico(string usuario, string password) {
            DrasaLor.pruebaautenticacion.AutenticarBasicoRequest inValue = new DrasaLor.pruebaautenticacion.AutenticarBasicoRequest();
            inValue.Body = new DrasaLor.pruebaautenticacion.AutenticarBasicoRequestBody();
            inValue.Body.usuario = usuario;
            inValue.Body.password = password;
            DrasaLor.pruebaautenticacion.AutenticarBasicoResponse retVal = ((DrasaLor.pruebaautenticacion.wsAutenticacionSoap)(this)).AutenticarBasico(inValue);
            return retVal.Body.AutenticarBasicoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DrasaLor.pruebaautenticacion.AutenticarBasicoResponse> DrasaLor.pruebaautenticacion.wsAutenticacionSoap.AutenticarBasicoAsync(DrasaLor.pruebaautenticacion.AutenticarBasicoRequest request) {
            return base.Channel.AutenticarBasicoAsync(request);
        }
        
        public System.Threading.Tasks.Task<DrasaLor.pruebaautenticacion.AutenticarBasicoResponse> AutenticarBasicoAsync(string usuario, string password) {
            DrasaLor.pruebaautenticacion.AutenticarBasicoRequest inValue = new DrasaLor.pruebaautenticacion.AutenticarBasicoRequest();
            inValue.Body = new DrasaLor.pruebaautenticacion.AutenticarBasicoRequestBody();
            inValue.Body.usuario = usuario;
            inValue.Body.password = password;
            return ((DrasaLor.pruebaautenticacion.wsAutenticacionSoap)(this)).AutenticarBasicoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessResponse DrasaLor.pruebaautenticacion.wsAutenticacionSoap.AutenticarBasicoBatchProcess(DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessRequest request) {
            return base.Channel.AutenticarBasicoBatchProcess(request);
        }
        
        public string AutenticarBasicoBatchProcess(string usuario, string password) {
            DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessRequest inValue = new DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessRequest();
            inValue.Body = new DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessRequestBody();
            inValue.Body.usuario = usuario;
            inValue.Body.password = password;
            DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessResponse retVal = ((DrasaLor.pruebaautenticacion.wsAutenticacionSoap)(this)).AutenticarBasicoBatchProcess(inValue);
            return retVal.Body.AutenticarBasicoBatchProcessResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessResponse> DrasaLor.pruebaautenticacion.wsAutenticacionSoap.AutenticarBasicoBatchProcessAsync(DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessRequest request) {
            return base.Channel.AutenticarBasicoBatchProcessAsync(request);
        }
        
        public System.Threading.Tasks.Task<DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessResponse> AutenticarBasicoBatchProcessAsync(string usuario, string password) {
            DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessRequest inValue = new DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessRequest();
            inValue.Body = new DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessRequestBody();
            inValue.Body.usuario = usuario;
            inValue.Body.password = password;
            return ((DrasaLor.pruebaautenticacion.wsAutenticacionSoap)(this)).AutenticarBasicoBatchProcessAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DrasaLor.pruebaautenticacion.TokenCambioContraseñaResponse DrasaLor.pruebaautenticacion.wsAutenticacionSoap.TokenCambioContraseña(DrasaLor.pruebaautenticacion.TokenCambioContraseñaRequest request) {
            return base.Channel.TokenCambioContraseña(request);
        }
        
        public string TokenCambioContraseña(string apiKey, string email) {
            DrasaLor.pruebaautenticacion.TokenCambioContraseñaRequest inValue = new DrasaLor.pruebaautenticacion.TokenCambioContraseñaRequest();
            inValue.Body = new DrasaLor.pruebaautenticacion.TokenCambioContraseñaRequestBody();
            inValue.Body.apiKey = apiKey;
            inValue.Body.email = email;
            DrasaLor.pruebaautenticacion.TokenCambioContraseñaResponse retVal = ((DrasaLor.pruebaautenticacion.wsAutenticacionSoap)(this)).TokenCambioContraseña(inValue);
            return retVal.Body.TokenCambioContraseñaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DrasaLor.pruebaautenticacion.TokenCambioContraseñaResponse> DrasaLor.pruebaautenticacion.wsAutenticacionSoap.TokenCambioContraseñaAsync(DrasaLor.pruebaautenticacion.TokenCambioContraseñaRequest request) {
            return base.Channel.TokenCambioContraseñaAsync(request);
        }
        
        public System.Threading.Tasks.Task<DrasaLor.pruebaautenticacion.TokenCambioContraseñaResponse> TokenCambioContraseñaAsync(string apiKey, string email) {
            DrasaLor.pruebaautenticacion.TokenCambioContraseñaRequest inValue = new DrasaLor.pruebaautenticacion.TokenCambioContraseñaRequest();
            inValue.Body = new DrasaLor.pruebaautenticacion.TokenCambioContraseñaRequestBody();
            inValue.Body.apiKey = apiKey;
            inValue.Body.email = email;
            return ((DrasaLor.pruebaautenticacion.wsAutenticacionSoap)(this)).TokenCambioContraseñaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DrasaLor.pruebaautenticacion.CambioContraseñaResponse DrasaLor.pruebaautenticacion.wsAutenticacionSoap.CambioContraseña(DrasaLor.pruebaautenticacion.CambioContraseñaRequest request) {
            return base.Channel.CambioContraseña(request);
        }
        
        public void CambioContraseña(string token, string newPassword) {
            DrasaLor.pruebaautenticacion.CambioContraseñaRequest inValue = new DrasaLor.pruebaautenticacion.CambioContraseñaRequest();
            inValue.Body = new DrasaLor.pruebaautenticacion.CambioContraseñaRequestBody();
            inValue.Body.token = token;
            inValue.Body.newPassword = newPassword;
            DrasaLor.pruebaautenticacion.CambioContraseñaResponse retVal = ((DrasaLor.pruebaautenticacion.wsAutenticacionSoap)(this)).CambioContraseña(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DrasaLor.pruebaautenticacion.CambioContraseñaResponse> DrasaLor.pruebaautenticacion.wsAutenticacionSoap.CambioContraseñaAsync(DrasaLor.pruebaautenticacion.CambioContraseñaRequest request) {
            return base.Channel.CambioContraseñaAsync(request);
        }
        
        public System.Threading.Tasks.Task<DrasaLor.pruebaautenticacion.CambioContraseñaResponse> CambioContraseñaAsync(string token, string newPassword) {
            DrasaLor.pruebaautenticacion.CambioContraseñaRequest inValue = new DrasaLor.pruebaautenticacion.CambioContraseñaRequest();
            inValue.Body = new DrasaLor.pruebaautenticacion.CambioContraseñaRequestBody();
            inValue.Body.token = token;
            inValue.Body.newPassword = newPassword;
            return ((DrasaLor.pruebaautenticacion.wsAutenticacionSoap)(this)).CambioContraseñaAsync(inValue);
        }
    }
}
