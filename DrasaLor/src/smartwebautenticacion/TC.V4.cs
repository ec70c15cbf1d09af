namespace DrasaLor.smartwebautenticacion {
    using DrasaLor.pruebaautenticacion;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://sufacturacion.com/", ConfigurationName="smartwebautenticacion.wsAutenticacionSoap")]
    public interface wsAutenticacionSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/AutenticarBasico", ReplyAction="*")]
        AutenticarBasicoResponse AutenticarBasico(AutenticarBasicoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/AutenticarBasico", ReplyAction="*")]
        System.Threading.Tasks.Task<AutenticarBasicoResponse> AutenticarBasicoAsync(AutenticarBasicoRequest request);

		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/AutenticarBasicoBatchProcess", ReplyAction="*")]
		AutenticarBasicoBatchProcessResponse AutenticarBasicoBatchProcess(AutenticarBasicoBatchProcessRequest request);

		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/AutenticarBasicoBatchProcess", ReplyAction="*")]
		System.Threading.Tasks.Task<AutenticarBasicoBatchProcessResponse> AutenticarBasicoBatchProcessAsync(AutenticarBasicoBatchProcessRequest request);

		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TokenCambioContraseña", ReplyAction="*")]
		TokenCambioContraseñaResponse TokenCambioContraseña(TokenCambioContraseñaRequest request);

		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TokenCambioContraseña", ReplyAction="*")]
		System.Threading.Tasks.Task<TokenCambioContraseñaResponse> TokenCambioContraseñaAsync(TokenCambioContraseñaRequest request);

		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/CambioContraseña", ReplyAction="*")]
		CambioContraseñaResponse CambioContraseña(CambioContraseñaRequest request);

		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/CambioContraseña", ReplyAction="*")]
		System.Threading.Tasks.Task<CambioContraseñaResponse> CambioContraseñaAsync(CambioContraseñaRequest request);
    }
}
namespace DrasaLor.smartwebcancelacion {
    using DrasaLor.pruebacancelacion;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://sufacturacion.com/", ConfigurationName="smartwebcancelacion.wsCancelacionSoap")]
    public interface wsCancelacionSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/Cancelar", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CancelarResponse Cancelar(CancelarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/Cancelar", ReplyAction="*")]
        System.Threading.Tasks.Task<CancelarResponse> CancelarAsync(CancelarRequest request);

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
namespace DrasaLor.smartwebtimbrado {
    using DrasaLor.pruebatimbrado;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://sufacturacion.com/", ConfigurationName="smartwebtimbrado.wsTimbradoSoap")]
    public interface wsTimbradoSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TimbrarXML", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string TimbrarXML(string xmlComprobante, string tokenAutenticacion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TimbrarXML", ReplyAction="*")]
        System.Threading.Tasks.Task<string> TimbrarXMLAsync(string xmlComprobante, string tokenAutenticacion);

		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TimbrarXMLV2", ReplyAction="*")]
		[System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
		string TimbrarXMLV2(string xmlComprobante, string tokenAutenticacion);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TimbrarXMLV2", ReplyAction="*")]
		System.Threading.Tasks.Task<string> TimbrarXMLV2Async(string xmlComprobante, string tokenAutenticacion);

		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TimbrarXMLV3", ReplyAction="*")]
		[System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
		string TimbrarXMLV3(string xmlComprobante, string tokenAutenticacion);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TimbrarXMLV3", ReplyAction="*")]
		System.Threading.Tasks.Task<string> TimbrarXMLV3Async(string xmlComprobante, string tokenAutenticacion);

		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TimbrarXMLV4", ReplyAction="*")]
		[System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
		string TimbrarXMLV4(string xmlComprobante, string tokenAutenticacion);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TimbrarXMLV4", ReplyAction="*")]
		System.Threading.Tasks.Task<string> TimbrarXMLV4Async(string xmlComprobante, string tokenAutenticacion);

		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TimbrarXMLV5", ReplyAction="*")]
		[System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
		string TimbrarXMLV5(string xmlComprobante, string tokenAutenticacion);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TimbrarXMLV5", ReplyAction="*")]
		System.Threading.Tasks.Task<string> TimbrarXMLV5Async(string xmlComprobante, string tokenAutenticacion);

		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TimbrarXMLV6", ReplyAction="*")]
		[System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
		timbrarBase64Response TimbrarXMLV6(string xmlComprobanteBase64, string tokenAutenticacion);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TimbrarXMLV6", ReplyAction="*")]
		System.Threading.Tasks.Task<timbrarBase64Response> TimbrarXMLV6Async(string xmlComprobanteBase64, string tokenAutenticacion);

		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TimbrarCFDI", ReplyAction="*")]
		[System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
		TimbrarCFDIResponse TimbrarCFDI(TimbrarCFDIRequest request);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TimbrarCFDI", ReplyAction="*")]
		System.Threading.Tasks.Task<TimbrarCFDIResponse> TimbrarCFDIAsync(TimbrarCFDIRequest request);
    }

}
namespace DrasaLor.smartwebautenticacion {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class wsAutenticacionSoapClient : System.ServiceModel.ClientBase<DrasaLor.smartwebautenticacion.wsAutenticacionSoap> {
        
        public string AutenticarBasico(string usuario, string password) {
            DrasaLor.pruebaautenticacion.AutenticarBasicoRequest inValue = new DrasaLor.pruebaautenticacion.AutenticarBasicoRequest();
            inValue.Body = new DrasaLor.pruebaautenticacion.AutenticarBasicoRequestBody();
            inValue.Body.usuario = usuario;
            inValue.Body.password = password;
            return base.Channel.AutenticarBasico(inValue).Body.AutenticarBasicoResult;
        }
    }
}
namespace DrasaLor.smartwebcancelacion {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class wsCancelacionSoapClient : System.ServiceModel.ClientBase<DrasaLor.smartwebcancelacion.wsCancelacionSoap> {
        
        public string CancelarPEM(string PEMCer, string PEMKey, string RFCEmisor, string[] UUIDs, string tokenAutenticacion) {
            return base.Channel.CancelarPEM(PEMCer, PEMKey, RFCEmisor, UUIDs, tokenAutenticacion);
        }
    }
}
