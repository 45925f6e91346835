using System.Collections.Generic;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Interfaces;

namespace Briritor.Extensions.AzureIntegration.Data.Responses
{
    /// <summary>
    /// One page of the ExpressRoute circuits of a subscription.
    /// </summary>
    public class ListOfExpressRouteCircuitsResponse : IAzureImportResponse
    {
        /// <summary>
        /// The link of the next page; null or empty on the last page.
        /// </summary>
        public string NextPageLink { get; set; }

        public List<ExpressRouteCircuit> ExpressRouteCircuits { get; set; } = new List<ExpressRouteCircuit>();
    }
}
