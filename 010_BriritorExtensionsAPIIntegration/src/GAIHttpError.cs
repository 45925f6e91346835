/*
 * Json.NET target for a JSON error body: the camel-case keys message, typeName, typeKey,
 * errorCode, eventId and innerException map onto these properties.
 */
using Newtonsoft.Json;

namespace Briritor.Extensions.APIIntegration
{
    public class GAIHttpError
    {
        [JsonProperty("innerException")]
        public object InnerException { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("typeName")]
        public string TypeName { get; set; }

        [JsonProperty("typeKey")]
        public string TypeKey { get; set; }

        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }

        [JsonProperty("eventId")]
        public int EventId { get; set; }
    }
}
