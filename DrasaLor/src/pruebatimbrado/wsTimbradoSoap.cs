namespace DrasaLor.pruebatimbrado {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://sufacturacion.com/", ConfigurationName="pruebatimbrado.wsTimbradoSoap")]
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
        DrasaLor.pruebatimbrado.TimbrarCFDIResponse TimbrarCFDI(DrasaLor.pruebatimbrado.TimbrarCFDIRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sufacturacion.com/TimbrarCFDI", ReplyAction="*")]
        System.Threading.Tasks.Task<DrasaLor.pruebatimbrado.TimbrarCFDIResponse> TimbrarCFDIAsync(DrasaLor.pruebatimbrado.TimbrarCFDIRequest request);
    }
}
