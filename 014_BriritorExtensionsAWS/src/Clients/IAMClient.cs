/*
 * Lists IAM users through ServiceClient. Unlike the other clients, it offers only a constructor
 * without a region, yet it still passes the inherited Region to SetupRequest before executing.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests.IAM;

namespace Briritor.Extensions.AWS.Clients
{
    public class IAMClient : ServiceClient, IIAMClient
    {
        public IAMClient(string accessKey, string secretKey)
            : base(accessKey, secretKey)
        {
        }

        public IHttpWebResponse ListUsers(ListUsersActionRequest request)
        {
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }
    }
}
