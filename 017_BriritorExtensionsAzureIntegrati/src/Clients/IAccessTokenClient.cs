/*
 * Contract for obtaining an access token string from a token request.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public interface IAccessTokenClient
    {
        string GetAccessToken(AccessTokenRestRequest request);
    }
}
