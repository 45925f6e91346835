/*
 * Model of an API's transaction count with API name, version and ids. It has no JsonProperty, so
 * names map directly.
 */
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.APIGatewayInterface.Transaction.Models
{
    public class Transaction: ConnectionInfo
    {
        public string apiName { get; set; }
        public string apiVersion { get; set; }
        public int count { get; set; }
        public string id{ get; set; }
        public string apiId { get; set; }
    }   
}
