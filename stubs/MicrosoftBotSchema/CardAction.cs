// Stand-in for Microsoft.Bot.Schema's CardAction (the package is not usable: it needs
// AdaptiveCards, which NuGet does not serve): only the members this product calls.
using Newtonsoft.Json;

namespace Microsoft.Bot.Schema
{
    /// <summary>
    /// A button or tap action on a card; Type is an action type such as "openUrl".
    /// </summary>
    public class CardAction
    {
        [JsonProperty(PropertyName = "type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "displayText", NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayText { get; set; }

        [JsonProperty(PropertyName = "value", NullValueHandling = NullValueHandling.Ignore)]
        public object Value { get; set; }
    }
}
