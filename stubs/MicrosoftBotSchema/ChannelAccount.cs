// Stand-in for Microsoft.Bot.Schema's ChannelAccount (the package is not usable: it needs
// AdaptiveCards, which NuGet does not serve): only the members this product calls.
using Newtonsoft.Json;

namespace Microsoft.Bot.Schema
{
    /// <summary>
    /// The user or bot account on a channel.
    /// </summary>
    public class ChannelAccount
    {
        [JsonProperty(PropertyName = "id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
    }
}
