/*
 * Sends ECS calls that list clusters and container instances. Each method prepares the request for
 * this client's Region and executes it through the inherited ServiceClient, returning the response
 * for the caller to read and page through.
 */
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.ECS;

namespace Briritor.Extensions.AWS.Clients
{
    public class ECSClient: ServiceClient, IECSClient
    {
        public ECSClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {

        }

        public IHttpWebResponse ListContainerInstances(
            ListContainerInstancesActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse ListClusters(
            ListClustersActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }
    }
}
