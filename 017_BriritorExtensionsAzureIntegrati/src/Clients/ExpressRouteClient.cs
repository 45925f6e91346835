/*
 * Lists ExpressRoute circuits. The request and the shared JSON unmarshaller go to the base
 * ExecuteRequest, which writes the body under the temp directory given at construction, parses it
 * and deletes the file.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using Briritor.Extensions.AzureIntegration.Data.Unmarshallers;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public class ExpressRouteClient : AzureClient, IExpressRouteClient
    {
        public ExpressRouteClient(string tempDir) : base(tempDir)
        {
        }

        public ListOfExpressRouteCircuitsResponse ListOfExpressRouteCircuits(ListOfExpressRouteCircuitsRestRequest request)
        {
            var unmarshaller = ListOfExpressRouteCircuitsJsonUnmarshaller.Instance;
            return ExecuteRequest(request, unmarshaller);
        }
    }
}
