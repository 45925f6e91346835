namespace CentraSite.ActSOAIface.LifecycleManagementSvc {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://importws.centrasite.com", ConfigurationName="LifecycleManagementSvc.LifecycleManagementServicePortType")]
    public interface LifecycleManagementServicePortType {
        
        // CODEGEN: Generating message contract since the operation getLifecycleModels from namespace http://importws.centrasite.com is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="getLifecycleModels", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getLifecycleModelsResponse getLifecycleModels(getLifecycleModelsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="getLifecycleModels", ReplyAction="*")]
        System.Threading.Tasks.Task<getLifecycleModelsResponse> getLifecycleModelsAsync(getLifecycleModelsRequest request);
    }
}
