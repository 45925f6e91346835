/*
 * Lists SQS queues: the base class signs and sends the set-up request and hands back a response
 * that the caller disposes of.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests.SQS;

namespace Briritor.Extensions.AWS.Clients
{
    /// <summary>
    /// Single-call client; the request is prepared for Region and then sent.
    /// </summary>
    public class SQSClient : ServiceClient, ISQSClient
    {
        public SQSClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {
        }

        public SQSClient(string accessKey, string secretKey)
            : base(accessKey, secretKey)
        {
        }

        public IHttpWebResponse ListQueues(ListQueuesActionRequest request)
        {
            // SetupRequest has to come first, because ExecuteServiceCall throws
            // InvalidOperationException while the request has no Endpoint.
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }
    }
}
