/*
 * Lists Redis caches by sending the request through the base ExecuteRequest with the JSON
 * unmarshaller's shared instance. The response body passes through a temporary file that is
 * removed even when parsing fails.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using Briritor.Extensions.AzureIntegration.Data.Unmarshallers;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public class RedisCacheClient : AzureClient, IRedisCacheClient
    {
        public RedisCacheClient(string tempDir) : base(tempDir)
        {
        }

        public ListOfRedisCachesResponse ListOfRedisCaches(ListOfRedisCachesRestRequest request)
        {
            var unmarshaller = ListOfRedisCachesJsonUnmarshaller.Instance;
            return ExecuteRequest(request, unmarshaller);
        }
    }
}
