/*
 * Lists SNS subscriptions: the base class signs and sends the set-up request and hands back a
 * response that the caller disposes of.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests.SNS;

namespace Briritor.Extensions.AWS.Clients
{
    /// <summary>
    /// Single-call client; the request is prepared for Region and then sent.
    /// </summary>
    public class SNSClient : ServiceClient, ISNSClient
    {
        public SNSClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {
        }

        public SNSClient(string accessKey, string secretKey)
            : base(accessKey, secretKey)
        {
        }

        public IHttpWebResponse ListSubscriptions(ListSubscriptionsActionRequest request)
        {
            // SetupRequest has to come first, because ExecuteServiceCall throws
            // InvalidOperationException while the request has no Endpoint, and the region it is
            // given is the one the signature is scoped to.
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }
    }
}
