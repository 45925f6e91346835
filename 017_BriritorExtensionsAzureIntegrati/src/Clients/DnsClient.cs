/*
 * Lists DNS zones by handing the request and the JSON zone unmarshaller to the base
 * ExecuteRequest, which runs the request, stages the body in a temp file and parses it.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using Briritor.Extensions.AzureIntegration.Data.Unmarshallers;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public class DnsClient : AzureClient, IDnsClient
    {
        public DnsClient(string tempDir) : base(tempDir)
        {
        }

        public ListOfDnsZonesResponse ListOfDnsZones(ListOfDnsZonesRestRequest request)
        {
            var unmarshaller = ListOfDnsZonesJsonUnmarshaller.Instance;
            return ExecuteRequest(request, unmarshaller);
        }
    }
}
