using Newtonsoft.Json;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Answer of a meta-model read: the alias it comes from and the public classes, enumerations
    /// and cultures asked for. Classes and Cultures stay null (and are not written) unless the call
    /// fills them; Enums starts empty so that the calls can add to it.
    /// </summary>
    public class RestGetResponse : RestResponseBase
    {
        public RestGetResponse(RestGetRequest aRequest)
        {
            Request = aRequest;
        }

        /// <summary>The request this answers; not written into the answer.</summary>
        [JsonIgnore]
        public RestGetRequest Request { get; }

        public string Alias { get; set; } = "";

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public AlfaClassArray Classes { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public AlfaEnumArray Enums { get; set; } = new AlfaEnumArray();

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public AlfaMMCultureArray Cultures { get; set; }
    }
}
