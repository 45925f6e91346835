// The message contracts of the ImportWsdlService port type: the generated client's request and response
// messages, which the WSDL client generator writes beside the port type. The service's WSDL is not
// in the repository, so each message carries no body part that a caller would set or read: the
// operation is sent and answered as a bare SOAP body.
namespace CentraSite.ActSOAIface.ImportWsdlService {

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importWSDLviaAttachmentsRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importWSDLviaAttachmentsResponse1 {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importWSDLviaHTTPRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importWSDLviaHTTPResponse1 {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importWSDLRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importWSDLResponse1 {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class deleteServicesRequest {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class deleteServicesResponse {
    }
}
