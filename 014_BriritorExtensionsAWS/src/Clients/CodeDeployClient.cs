/*
 * Sends CodeDeploy list-applications and get-application calls through the shared ServiceClient
 * base. Each method first prepares the request for the client's Region. It then hands the request
 * to ExecuteServiceCall and returns the raw response unparsed.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests.CodeDeploy;

namespace Briritor.Extensions.AWS.Clients
{
    public class CodeDeployClient : ServiceClient, ICodeDeployClient
    {
        public CodeDeployClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {
        }

        public CodeDeployClient(string accessKey, string secretKey)
            : base(accessKey, secretKey)
        {
        }

        public IHttpWebResponse ListApplications(ListApplicationsActionRequest request)
        {
            // Setup must come before execution so the request carries this client's region.
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse GetApplication(GetApplicationActionRequest request)
        {
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }

    }
}
