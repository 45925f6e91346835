/*
 * Lists Glacier vaults by setting the request up for the client's Region and executing it through
 * the inherited ExecuteServiceCall, returning the raw response.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests.Glacier;

namespace Briritor.Extensions.AWS.Clients
{
    public class GlacierClient : ServiceClient, IGlacierClient
    {
        public GlacierClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {
        }

        /// <summary>
        /// With no region given, the request uses whatever Region the base class holds.
        /// </summary>
        public GlacierClient(string accessKey, string secretKey)
            : base(accessKey, secretKey)
        {
        }

        public IHttpWebResponse ListVaults(ListVaultsActionRequest request)
        {
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }
    }
}
