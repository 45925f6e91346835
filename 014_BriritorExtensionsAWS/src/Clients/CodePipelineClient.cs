/*
 * Lists CodePipeline pipelines by preparing the request with the client's Region and passing it to
 * the inherited ExecuteServiceCall, which returns the response as is.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests.CodePipeline;

namespace Briritor.Extensions.AWS.Clients
{
    public class CodePipelineClient : ServiceClient, ICodePipelineClient
    {
        public CodePipelineClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {
        }

        /// <summary>
        /// Without a region argument, Region is whatever the base class sets.
        /// </summary>
        public CodePipelineClient(string accessKey, string secretKey)
            : base(accessKey, secretKey)
        {
        }

        public IHttpWebResponse ListPipelines(ListPipelinesActionRequest request)
        {
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }
    }
}
