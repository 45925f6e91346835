namespace CentraSite.ActSOAIface.ImportWsdlService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://importws.centrasite.com/xsd")]
    public enum FileDescriptorFileType {
        
        WSDL,
        
        XSD,
        
        BPEL,
        
        XPDL,
        
        [System.Xml.Serialization.XmlEnumAttribute("META-INFO")]
        METAINFO,
        
        REFERENCED,
        
        DOCUMENT,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://importws.centrasite.com", ConfigurationName="ImportWsdlService.ImportWsdlServicePortType")]
    public interface ImportWsdlServicePortType {
        
        // CODEGEN: Generating message contract since the operation importWSDLviaAttachments from namespace http://importws.centrasite.com is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:importWSDLviaAttachments", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        importWSDLviaAttachmentsResponse1 importWSDLviaAttachments(importWSDLviaAttachmentsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:importWSDLviaAttachments", ReplyAction="*")]
        System.Threading.Tasks.Task<importWSDLviaAttachmentsResponse1> importWSDLviaAttachmentsAsync(importWSDLviaAttachmentsRequest request);
        
        // CODEGEN: Generating message contract since the operation importWSDLviaHTTP from namespace http://importws.centrasite.com is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:importWSDLviaHTTP", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        importWSDLviaHTTPResponse1 importWSDLviaHTTP(importWSDLviaHTTPRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:importWSDLviaHTTP", ReplyAction="*")]
        System.Threading.Tasks.Task<importWSDLviaHTTPResponse1> importWSDLviaHTTPAsync(importWSDLviaHTTPRequest request);
        
        // CODEGEN: Generating message contract since the operation importWSDL from namespace http://importws.centrasite.com is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:importWSDL", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        importWSDLResponse1 importWSDL(importWSDLRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:importWSDL", ReplyAction="*")]
        System.Threading.Tasks.Task<importWSDLResponse1> importWSDLAsync(importWSDLRequest request);
        
        // CODEGEN: Generating message contract since the operation deleteServices from namespace http://importws.centrasite.com is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:deleteServices", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        deleteServicesResponse deleteServices(deleteServicesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:deleteServices", ReplyAction="*")]
        System.Threading.Tasks.Task<deleteServicesResponse> deleteServicesAsync(deleteServicesRequest request);
    }
}
