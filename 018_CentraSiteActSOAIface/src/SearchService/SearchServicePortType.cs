namespace CentraSite.ActSOAIface.SearchService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://importws.centrasite.com", ConfigurationName="SearchService.SearchServicePortType")]
    public interface SearchServicePortType {
        
        // CODEGEN: Generating message contract since the operation findServices from namespace http://importws.centrasite.com is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="findServices", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        findServicesResponse findServices(findServicesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="findServices", ReplyAction="*")]
        System.Threading.Tasks.Task<findServicesResponse> findServicesAsync(findServicesRequest request);
        
        // CODEGEN: Generating message contract since the operation findOrganizations from namespace http://importws.centrasite.com is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="findOrganizations", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        findOrganizationsResponse findOrganizations(findOrganizationsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="findOrganizations", ReplyAction="*")]
        System.Threading.Tasks.Task<findOrganizationsResponse> findOrganizationsAsync(findOrganizationsRequest request);
        
        // CODEGEN: Generating message contract since the operation findProcesses from namespace http://importws.centrasite.com is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="findProcesses", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        findProcessesResponse findProcesses(findProcessesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="findProcesses", ReplyAction="*")]
        System.Threading.Tasks.Task<findProcessesResponse> findProcessesAsync(findProcessesRequest request);
        
        // CODEGEN: Generating message contract since the operation getServiceDetails from namespace http://importws.centrasite.com is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="getServiceDetails", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getServiceDetailsResponse getServiceDetails(getServiceDetailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="getServiceDetails", ReplyAction="*")]
        System.Threading.Tasks.Task<getServiceDetailsResponse> getServiceDetailsAsync(getServiceDetailsRequest request);
        
        // CODEGEN: Generating message contract since the operation getAssociatedServices from namespace http://importws.centrasite.com is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="getAssociatedServices", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getAssociatedServicesResponse getAssociatedServices(getAssociatedServicesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="getAssociatedServices", ReplyAction="*")]
        System.Threading.Tasks.Task<getAssociatedServicesResponse> getAssociatedServicesAsync(getAssociatedServicesRequest request);
        
        // CODEGEN: Generating message contract since the operation findAllServices from namespace http://importws.centrasite.com is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="findAllServices", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        findAllServicesResponse findAllServices(findAllServicesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="findAllServices", ReplyAction="*")]
        System.Threading.Tasks.Task<findAllServicesResponse> findAllServicesAsync(findAllServicesRequest request);
        
        // CODEGEN: Generating message contract since the operation getAllServiceDetails from namespace http://importws.centrasite.com is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="getAllServiceDetails", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getAllServiceDetailsResponse getAllServiceDetails(getAllServiceDetailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="getAllServiceDetails", ReplyAction="*")]
        System.Threading.Tasks.Task<getAllServiceDetailsResponse> getAllServiceDetailsAsync(getAllServiceDetailsRequest request);
        
        // CODEGEN: Generating message contract since the operation getAllAssociatedServices from namespace http://importws.centrasite.com is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="getAllAssociatedServices", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getAllAssociatedServicesResponse getAllAssociatedServices(getAllAssociatedServicesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="getAllAssociatedServices", ReplyAction="*")]
        System.Threading.Tasks.Task<getAllAssociatedServicesResponse> getAllAssociatedServicesAsync(getAllAssociatedServicesRequest request);
        
        // CODEGEN: Generating message contract since the operation getAllAssociatedProcesses from namespace http://importws.centrasite.com is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="getAllAssociatedProcesses", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getAllAssociatedProcessesResponse getAllAssociatedProcesses(getAllAssociatedProcessesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="getAllAssociatedProcesses", ReplyAction="*")]
        System.Threading.Tasks.Task<getAllAssociatedProcessesResponse> getAllAssociatedProcessesAsync(getAllAssociatedProcessesRequest request);
    }
}
