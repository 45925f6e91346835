// The message contracts of the SearchService port type: the generated client's request and response
// messages, which the WSDL client generator writes beside the port type. The service's WSDL is not
// in the repository, so each message carries no body part that a caller would set or read: the
// operation is sent and answered as a bare SOAP body.
namespace CentraSite.ActSOAIface.SearchService {

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class findServicesRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class findServicesResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class findOrganizationsRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class findOrganizationsResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class findProcessesRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class findProcessesResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getServiceDetailsRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getServiceDetailsResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getAssociatedServicesRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getAssociatedServicesResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class findAllServicesRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class findAllServicesResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getAllServiceDetailsRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getAllServiceDetailsResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getAllAssociatedServicesRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getAllAssociatedServicesResponse {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getAllAssociatedProcessesRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getAllAssociatedProcessesResponse {
    }
}
