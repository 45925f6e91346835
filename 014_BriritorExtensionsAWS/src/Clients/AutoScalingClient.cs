/*
 * Sends Auto Scaling describe calls for one region. Each method has the request object fill in its
 * service name, verb, parameters and endpoint from this client's Region. It then passes the
 * request to the inherited ExecuteServiceCall and returns the response without parsing it.
 */
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.AutoScaling;

namespace Briritor.Extensions.AWS.Clients
{
    public class AutoScalingClient : ServiceClient, IAutoScalingClient
    {
        public AutoScalingClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {

        }

        public IHttpWebResponse DescribeAutoScalingInstances(
            DescribeAutoScalingInstancesActionRequest request)
        {
            // SetupRequest has to run before ExecuteServiceCall, because the request's endpoint
            // and query parameters are set only inside it.
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse DescribeTags(
            DescribeAutoScalingTagsActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }
    }
}
