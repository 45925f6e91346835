/*
 * Contract for running any request and parsing its body with a given unmarshaller into a paged
 * response.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Interfaces;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public interface IAzureClient
    {
        T ExecuteRequest<T>(AzureRestRequest request, IAzureUnmarshaller<T> unmarshaller) where T: IAzureImportResponse;
    }
}
