/*
 * Models Azure DevOps call errors. ADOError pairs a flag with an ADOHttpError, and Newtonsoft
 * JsonProperty attributes map that type's properties to the fields of a JSON error body.
 */
using Newtonsoft.Json;
using Microsoft.OpenApi;

namespace Briritor.Extensions.AzureDevOpsInterface
{
    public class ADOError
    {
        public bool HasError;
        public ADOHttpError HttpError;
    }

    public class ADOHttpError
    {
        [JsonProperty("$id")]
        public string Id { get; set; }

        /// <summary>
        /// Typed as object, so innerException can hold any JSON shape, including null, without a
        /// fixed class.
        /// </summary>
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
