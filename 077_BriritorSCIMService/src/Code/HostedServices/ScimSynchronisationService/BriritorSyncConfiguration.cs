/*
 * Holds the synchronisation settings, read and written as JSON by Newtonsoft, where only
 * properties marked JsonProperty take part. It also builds the SCIM and token URIs by resolving
 * relative paths against ZenviRexBaseEndpoint.
 */
using Newtonsoft.Json;
using System;

namespace Briritor.SCIM.Service.Code.HostedServices.ScimSynchronisationService
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BriritorSyncConfiguration
    {
        [JsonProperty]
        public bool ScheduledExecutionEnabled { get; set; } = true;
        [JsonProperty]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ExecutionAlignment ScheduledExecution { get; set; }
        [JsonProperty]
        public String ZenviRexBaseEndpoint { get; set; } = "";
        [JsonProperty]
        public String ZenviRexScimEndpoint { get; set; } = "";
        [JsonProperty]
        public String BriritorScimUser { get; set; } = "scim";
        [JsonProperty]
        public int BriritorVersion { get; set; } = 10;

        [JsonProperty]
        public String BriritorScimUserToken { get; set; } = "";

        public Uri GetBriritorScimEndpoint()
        {
            // Throws UriFormatException while ZenviRexBaseEndpoint is still its empty default or
            // is not an absolute URI.
            Uri apiBaseEndpoint = new Uri(ZenviRexBaseEndpoint); 
            Uri scimEndpoint = new Uri(apiBaseEndpoint, ZenviRexScimEndpoint);
            return scimEndpoint;
        }

        public Uri GetBriritorTokenEndpoint()
        {
            Uri apiTokenEndpoint = new Uri(ZenviRexBaseEndpoint);
            Uri apiToken = new Uri(apiTokenEndpoint, "token");
            return apiToken;
        }

        [JsonIgnore]
        public bool Changed { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
