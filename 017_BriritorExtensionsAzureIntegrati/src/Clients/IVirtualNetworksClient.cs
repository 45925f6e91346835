/*
 * Contract for listing virtual networks, which VirtualNetworksClient implements by parsing the
 * response body as JSON.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public interface IVirtualNetworksClient
    {
        ListOfVirtualNetworksResponse ListOfVirtualNetworks(ListOfVirtualNetworksRestRequest request);
    }
}
