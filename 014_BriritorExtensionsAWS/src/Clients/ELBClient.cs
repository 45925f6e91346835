/*
 * Sends Elastic Load Balancing describe calls. Classic and application load balancers each have a
 * pair of methods, one that describes the balancers and one that fetches their tags, and each
 * method takes its own request type. Every method prepares its request for this client's Region
 * and executes it through ServiceClient.
 */
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.ELB;

namespace Briritor.Extensions.AWS.Clients
{
    public class ELBClient : ServiceClient, IELBClient
    {
        public ELBClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {

        }

        public IHttpWebResponse DescribeClassicLoadBalancers(
            DescribeClassicLoadBalancersActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }

        /// <summary>
        /// Tags come back from a separate call, so a caller who wants balancers together with their
        /// tags makes two requests.
        /// </summary>
        public IHttpWebResponse DescribeTagsForClassicLoadBalancers(
            DescribeClassicElbTagsActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse DescribeApplicationLoadBalancers(
            DescribeApplicationLoadBalancersActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse DescribeTagsForApplicationLoadBalancers(
            DescribeApplicationElbTagsActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }
    }
}
