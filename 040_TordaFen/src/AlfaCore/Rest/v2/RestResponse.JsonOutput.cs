using QuanoLix;

namespace AlfaCore.Rest.v2
{
    public partial class RestResponse
    {
        /// <summary>
        /// Objects found but left out of the answer because the caller may not read them.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.List<string> RejectedObjects { get; set; }

        /// <summary>
        /// The answer as JSON; empty values are written only when the request asked for them.
        /// </summary>
        public string ToJson()
        {
            return JsonUtils.SerializeObject(this, WriteEmptyValues);
        }
    }
}
