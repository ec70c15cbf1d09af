namespace DrasaLor.pruebacancelacion {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface wsCancelacionSoapChannel : DrasaLor.pruebacancelacion.wsCancelacionSoap, System.ServiceModel.IClientChannel {
    }
}
