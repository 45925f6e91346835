/*
 * Designer command exchanged as JSON. Type is always written, while Obj, OV, NV and Inv are
 * omitted from the output whenever they are null.
 */
using Newtonsoft.Json;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DiagramDesignerCommand
    {
        [JsonProperty(PropertyName = "Type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "Obj", NullValueHandling = NullValueHandling.Ignore)]
        public string Obj { get; set; }

        [JsonProperty(PropertyName = "OV", NullValueHandling = NullValueHandling.Ignore)]
        public string OV { get; set; }

        [JsonProperty(PropertyName = "NV", NullValueHandling = NullValueHandling.Ignore)]
        public string NV { get; set; }

        /// <summary>
        /// Nullable, so leaving Inv unset removes it from the JSON rather than sending 0.
        /// </summary>
        [JsonProperty(PropertyName = "Inv", NullValueHandling = NullValueHandling.Ignore)]
        public int? Inv { get; set; }
    }
}
