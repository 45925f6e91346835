/*
 * Sends CloudFormation stack queries: describing stacks, listing them, and listing one stack's
 * resources. Every method runs the request's SetupRequest with this client's Region before
 * ExecuteServiceCall. The order matters because these request types set their endpoint and query
 * parameters only in that step.
 */
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.CloudFormation;

namespace Briritor.Extensions.AWS.Clients
{
    public class CloudFormationClient : ServiceClient, ICloudFormationClient
    {
        public CloudFormationClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {

        }
        public IHttpWebResponse DescribeStacks(DescribeStacksActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse ListStacks(ListStacksActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }

        /// <summary>
        /// The stack whose resources are listed comes from the request's constructor, not from this
        /// client.
        /// </summary>
        public IHttpWebResponse ListStackResources(ListStackResourcesActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }
    }
}
