using System.Collections.Generic;
using Newtonsoft.Json;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Answer of a REST call on objects. It takes the paging (Limit, Offset) and the
    /// WriteEmptyValues option from its request; the lists stay null (and are not written)
    /// until the call fills them.
    /// </summary>
    public partial class RestResponse
    {
        public RestResponse(RestRequest aRequest)
        {
            if (aRequest != null)
            {
                Limit = aRequest.Limit;
                Offset = aRequest.Offset;
                WriteEmptyValues = aRequest.WriteEmptyValues;
            }
        }

        /// <summary>
        /// Name and description of the executed report.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        /// <summary>
        /// Number of objects read, written or deleted.
        /// </summary>
        public int Count { get; set; }

        [JsonIgnore]
        public int Limit { get; set; }
        [JsonIgnore]
        public int Offset { get; set; }
        [JsonIgnore]
        public bool WriteEmptyValues { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Refs { get; set; }

        /// <summary>
        /// References that were asked for but not found.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> NotFound { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<RestObject> Objects { get; set; }

        /// <summary>
        /// Temporary ids of the created objects mapped to their new reference strings.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> NewObjects { get; set; }
    }
}
