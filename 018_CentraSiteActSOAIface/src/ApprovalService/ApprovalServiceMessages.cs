// The message contracts of the ApprovalService port type: the generated client's request and response
// messages, which the WSDL client generator writes beside the port type. The service's WSDL is not
// in the repository, so each message carries no body part that a caller would set or read: the
// operation is sent and answered as a bare SOAP body.
namespace CentraSite.ActSOAIface.ApprovalService {

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getPendingApprovalsRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getPendingApprovalsResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getApprovalRequestsRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getApprovalRequestsResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getApprovalActionsRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getApprovalActionsResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class approveRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class approveResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class rejectRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class rejectResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getApprovalHistoryRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getApprovalHistoryResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class revertPendingStateChangeRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class revertPendingStateChangeResponse1 {
    }
}
