/*
 * Contract for listing DNS zones, which DnsClient implements through the shared request-and-parse
 * path.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public interface IDnsClient
    {
        ListOfDnsZonesResponse ListOfDnsZones(ListOfDnsZonesRestRequest request);
    }
}
