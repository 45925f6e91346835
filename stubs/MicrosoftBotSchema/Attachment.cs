// Stand-in for Microsoft.Bot.Schema's Attachment (the package is not usable: it needs
// AdaptiveCards, which NuGet does not serve): only the members this product calls.
using Newtonsoft.Json;

namespace Microsoft.Bot.Schema
{
    /// <summary>
    /// A file or card sent with an activity.
    /// </summary>
    public class Attachment
    {
        [JsonProperty(PropertyName = "contentType", NullValueHandling = NullValueHandling.Ignore)]
        public string ContentType { get; set; }

        [JsonProperty(PropertyName = "contentUrl", NullValueHandling = NullValueHandling.Ignore)]
        public string ContentUrl { get; set; }

        [JsonProperty(PropertyName = "content", NullValueHandling = NullValueHandling.Ignore)]
        public object Content { get; set; }

        [JsonProperty(PropertyName = "name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
    }
}
