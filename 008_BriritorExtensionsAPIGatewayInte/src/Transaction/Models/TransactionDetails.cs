/*
 * JSON model of one transaction record on top of ConnectionInfo. It holds when the record was
 * created and which API, operation, HTTP method, application, package and plan it involved. It
 * also holds the status, response code, timing figures and data size.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.Transaction.Models
{
    public class TransactionDetails: ConnectionInfo
    {
        /// <summary>
        /// Kept as a raw number; this type does no conversion to a date.
        /// </summary>
        [JsonProperty("creationDate")]
        public long creationDate { get; set; }
        [JsonProperty("apiName")]
        public string apiName { get; set; }
        [JsonProperty("apiVersion")]
        public string apiVersion { get; set; }
        [JsonProperty("apiId")]
        public string apiId { get; set; }
        /// <summary>
        /// totalTime, providerTime and totalDataSize are int, so Json.NET throws when it reads a
        /// number outside the Int32 range into them.
        /// </summary>
        [JsonProperty("totalTime")]
        public int totalTime { get; set; }
        [JsonProperty("providerTime")]
        public int providerTime { get; set; }
        [JsonProperty("applicationName")]
        public string applicationName { get; set; }
        [JsonProperty("applicationId")]
        public string applicationId { get; set; }
        [JsonProperty("status")]
        public string status { get; set; }
        [JsonProperty("totalDataSize")]
        public int totalDataSize { get; set; }
        [JsonProperty("responseCode")]
        public string responseCode { get; set; }
        [JsonProperty("operationName")]
        public string operationName { get; set; }
        [JsonProperty("httpMethod")]
        public string httpMethod { get; set; }
        [JsonProperty("packageName")]
        public string packageName { get; set; }
        [JsonProperty("packageId")]
        public string packageId { get; set; }
        [JsonProperty("planName")]
        public string planName { get; set; }
        [JsonProperty("planId")]
        public string planId { get; set; }
    }   
}
