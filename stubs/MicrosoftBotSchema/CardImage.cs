// Stand-in for Microsoft.Bot.Schema's CardImage (the package is not usable: it needs
// AdaptiveCards, which NuGet does not serve): only the members this product calls.
using Newtonsoft.Json;

namespace Microsoft.Bot.Schema
{
    /// <summary>
    /// An image shown on a card.
    /// </summary>
    public class CardImage
    {
        [JsonProperty(PropertyName = "url", NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "alt", NullValueHandling = NullValueHandling.Ignore)]
        public string Alt { get; set; }
    }
}
