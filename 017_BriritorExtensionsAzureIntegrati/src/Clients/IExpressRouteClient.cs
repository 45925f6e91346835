/*
 * Contract for listing ExpressRoute circuits, implemented by ExpressRouteClient, which parses the
 * response body as JSON.
 */
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public interface IExpressRouteClient
    {
        ListOfExpressRouteCircuitsResponse ListOfExpressRouteCircuits(ListOfExpressRouteCircuitsRestRequest request);
    }
}
