namespace CentraSite.ActSOAIface.ApprovalService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://importws.centrasite.com/approval")]
    public enum status {
        
        [System.Xml.Serialization.XmlEnumAttribute("In Progress")]
        InProgress,
        
        Approved,
        
        [System.Xml.Serialization.XmlEnumAttribute("No Action")]
        NoAction,
        
        Pending,
        
        Rejected,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://importws.centrasite.com", ConfigurationName="ApprovalService.ApprovalServicePortType")]
    public interface ApprovalServicePortType {
        
        // CODEGEN: Generating message contract since the operation getPendingApprovals is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="getPendingApprovals", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getPendingApprovalsResponse getPendingApprovals(getPendingApprovalsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="getPendingApprovals", ReplyAction="*")]
        System.Threading.Tasks.Task<getPendingApprovalsResponse> getPendingApprovalsAsync(getPendingApprovalsRequest request);
        
        // CODEGEN: Generating message contract since the operation getApprovalRequests is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="getApprovalRequests", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getApprovalRequestsResponse getApprovalRequests(getApprovalRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="getApprovalRequests", ReplyAction="*")]
        System.Threading.Tasks.Task<getApprovalRequestsResponse> getApprovalRequestsAsync(getApprovalRequestsRequest request);
        
        // CODEGEN: Generating message contract since the operation getApprovalActions is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="getApprovalActions", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getApprovalActionsResponse getApprovalActions(getApprovalActionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="getApprovalActions", ReplyAction="*")]
        System.Threading.Tasks.Task<getApprovalActionsResponse> getApprovalActionsAsync(getApprovalActionsRequest request);
        
        // CODEGEN: Generating message contract since the operation approve is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="approve", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        approveResponse approve(approveRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="approve", ReplyAction="*")]
        System.Threading.Tasks.Task<approveResponse> approveAsync(approveRequest request);
        
        // CODEGEN: Generating message contract since the operation reject is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="reject", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        rejectResponse reject(rejectRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="reject", ReplyAction="*")]
        System.Threading.Tasks.Task<rejectResponse> rejectAsync(rejectRequest request);
        
        // CODEGEN: Generating message contract since the operation getApprovalHistory is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="getApprovalHistory", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getApprovalHistoryResponse getApprovalHistory(getApprovalHistoryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="getApprovalHistory", ReplyAction="*")]
        System.Threading.Tasks.Task<getApprovalHistoryResponse> getApprovalHistoryAsync(getApprovalHistoryRequest request);
        
        // CODEGEN: Generating message contract since the operation revertPendingStateChange is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="revertPendingStateChange", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        revertPendingStateChangeResponse1 revertPendingStateChange(revertPendingStateChangeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="revertPendingStateChange", ReplyAction="*")]
        System.Threading.Tasks.Task<revertPendingStateChangeResponse1> revertPendingStateChangeAsync(revertPendingStateChangeRequest request);
    }
}
