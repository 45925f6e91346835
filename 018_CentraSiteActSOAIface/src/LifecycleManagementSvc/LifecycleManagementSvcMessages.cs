// The message contracts of the LifecycleManagementSvc port type: the generated client's request and response
// messages, which the WSDL client generator writes beside the port type. The service's WSDL is not
// in the repository, so each message carries no body part that a caller would set or read: the
// operation is sent and answered as a bare SOAP body.
namespace CentraSite.ActSOAIface.LifecycleManagementSvc {

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getLifecycleModelsRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getLifecycleModelsResponse {
    }
}
