/*
 * Contract for listing Redis caches, which RedisCacheClient implements with a JSON unmarshaller.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public interface IRedisCacheClient
    {
        ListOfRedisCachesResponse ListOfRedisCaches(ListOfRedisCachesRestRequest request);
    }
}
