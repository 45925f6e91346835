/*
 * Plain string record of one circuit authorization; with no XML attributes, XML serialization uses
 * the property names as element names.
 */
using System;

namespace Briritor.Extensions.AzureIntegration.Data.Models
{
    [Serializable]
    public class ExpressRouteCircuitAuthorization
    {
        public string AuthorizationKey { get; set; }
        public string AuthorizationUseStatus { get; set; }
        public string ProvisioningState { get; set; }
        public string Name { get; set; }
        public string Etag { get; set; }
        public string Id { get; set; }
    }
}
