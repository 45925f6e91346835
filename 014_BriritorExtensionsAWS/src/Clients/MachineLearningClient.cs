/*
 * Sends Machine Learning calls that describe models and their tags. Both methods prepare the
 * request for this client's Region through its SetupRequest and execute it with the inherited
 * ServiceClient, returning the response as it is.
 */
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.MachineLearning;

namespace Briritor.Extensions.AWS.Clients
{
    public class MachineLearningClient: ServiceClient, IMachineLearningClient
    {
        public MachineLearningClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {

        }

        public IHttpWebResponse DescribeMLModels(
            DescribeMLModelsActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }

        /// <summary>
        /// Takes the DescribeTagsActionRequest from the MachineLearning request namespace.
        /// </summary>
        public IHttpWebResponse DescribeTags(
            DescribeTagsActionRequest request)
        {
            request.SetupRequest(this.Region);
            return ExecuteServiceCall(request);
        }
    }
}
