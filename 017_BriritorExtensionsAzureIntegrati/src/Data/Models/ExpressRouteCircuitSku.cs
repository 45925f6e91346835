/*
 * Plain string record of a circuit SKU, serialized under property-named elements.
 */
using System;

namespace Briritor.Extensions.AzureIntegration.Data.Models
{
    [Serializable]
    public class ExpressRouteCircuitSku
    {
        public string Name { get; set; }
        public string Tier { get; set; }
        public string Family { get; set; }
    }
}
