/*
 * Check box model that adds id, text, value, sizing, tab index, element attributes and icon size.
 */
using Newtonsoft.Json;

namespace TalleRia.Models.ClientContentModels
{
    public class DxCheckBoxClientModel : DxBaseControlClientModel
    {
        public string? Id { get; set; }
        public string? Text { get; set; }

        /// <summary>
        /// Forces Newtonsoft.Json to write Value even when it is null, whatever the serializer's
        /// null setting.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public bool? Value { get; set; }
        public string? Height { get; set; }
        public string? Width { get; set; }
        public int? TabIndex { get; set; }
        public IDictionary<string, string>? ElementAttr { get; set; }
        public string? IconSize { get; set; }
    }
}
