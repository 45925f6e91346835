/*
 * Holds a document's id, names and content; with no JsonProperty attributes, Json.NET keys match
 * these camel-case names.
 */
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.API.Models
{
    public class APIDocument
    {
        public string id { get; set; }
        public string fileName { get; set; }
        public string displayName { get; set; }
        public string fileContent { get; set; }
    }
}
