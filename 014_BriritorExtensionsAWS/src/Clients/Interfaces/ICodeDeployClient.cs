/*
 * Declares the CodeDeploy calls a client offers, listing applications and getting one, each
 * returning the HTTP response.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.CodeDeploy;

namespace Briritor.Extensions.AWS.Clients.Interfaces
{
    public interface ICodeDeployClient
    {
        IHttpWebResponse ListApplications(ListApplicationsActionRequest request);
        IHttpWebResponse GetApplication(GetApplicationActionRequest request);
    }
}
