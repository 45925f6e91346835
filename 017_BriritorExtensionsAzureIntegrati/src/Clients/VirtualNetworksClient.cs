/*
 * Lists virtual networks by passing the request and the JSON unmarshaller's shared instance to the
 * base ExecuteRequest. Any failure while running, saving or parsing reaches the caller, and the
 * temp file is still deleted.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using Briritor.Extensions.AzureIntegration.Data.Unmarshallers;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public class VirtualNetworksClient : AzureClient, IVirtualNetworksClient
    {
        public VirtualNetworksClient(string tempDir) : base(tempDir)
        {
        }

        public ListOfVirtualNetworksResponse ListOfVirtualNetworks(ListOfVirtualNetworksRestRequest request)
        {
            var unmarshaller = ListOfVirtualNetworksJsonUnmarshaller.Instance;
            return ExecuteRequest(request, unmarshaller);
        }
    }
}
