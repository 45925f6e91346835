/*
 * Holds a result string and an error message, both empty by default, for JSON serialization.
 */
using Newtonsoft.Json;

namespace AlfaCore.Licensing
{
    public class RestLcsResponse
    {
        public string Result { get; set; } = "";
        /// <summary>
        /// Only a null ErrorMessage is left out of the JSON; the empty-string default is still
        /// written.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; } = "";

        public RestLcsResponse() { }
    }
}
