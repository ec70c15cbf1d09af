namespace DrasaLor.pruebaautenticacion {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://sufacturacion.com/", ConfigurationName="pruebaautenticacion.wsAutenticacionSoap")]
    public interface wsAutenticacionSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/AutenticarBasico", ReplyAction="*")]
        DrasaLor.pruebaautenticacion.AutenticarBasicoResponse AutenticarBasico(DrasaLor.pruebaautenticacion.AutenticarBasicoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/AutenticarBasico", ReplyAction="*")]
        System.Threading.Tasks.Task<DrasaLor.pruebaautenticacion.AutenticarBasicoResponse> AutenticarBasicoAsync(DrasaLor.pruebaautenticacion.AutenticarBasicoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/AutenticarBasicoBatchProcess", ReplyAction="*")]
        DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessResponse AutenticarBasicoBatchProcess(DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/AutenticarBasicoBatchProcess", ReplyAction="*")]
        System.Threading.Tasks.Task<DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessResponse> AutenticarBasicoBatchProcessAsync(DrasaLor.pruebaautenticacion.AutenticarBasicoBatchProcessRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TokenCambioContraseña", ReplyAction="*")]
        DrasaLor.pruebaautenticacion.TokenCambioContraseñaResponse TokenCambioContraseña(DrasaLor.pruebaautenticacion.TokenCambioContraseñaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TokenCambioContraseña", ReplyAction="*")]
        System.Threading.Tasks.Task<DrasaLor.pruebaautenticacion.TokenCambioContraseñaResponse> TokenCambioContraseñaAsync(DrasaLor.pruebaautenticacion.TokenCambioContraseñaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/CambioContraseña", ReplyAction="*")]
        DrasaLor.pruebaautenticacion.CambioContraseñaResponse CambioContraseña(DrasaLor.pruebaautenticacion.CambioContraseñaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/CambioContraseña", ReplyAction="*")]
        System.Threading.Tasks.Task<DrasaLor.pruebaautenticacion.CambioContraseñaResponse> CambioContraseñaAsync(DrasaLor.pruebaautenticacion.CambioContraseñaRequest request);
    }
}
