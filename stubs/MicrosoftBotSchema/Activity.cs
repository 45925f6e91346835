// Stand-in for Microsoft.Bot.Schema's Activity (the package is not usable: it needs AdaptiveCards,
// which NuGet does not serve): only the members this product calls, with the Bot Framework's JSON
// names so Json.NET reads and writes the wire format.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Microsoft.Bot.Schema
{
    /// <summary>
    /// A message exchanged with a bot channel such as Microsoft Teams.
    /// </summary>
    public class Activity
    {
        [JsonProperty(PropertyName = "from", NullValueHandling = NullValueHandling.Ignore)]
        public ChannelAccount From { get; set; }

        [JsonProperty(PropertyName = "text", NullValueHandling = NullValueHandling.Ignore)]
        public string Text { get; set; }

        [JsonProperty(PropertyName = "attachments", NullValueHandling = NullValueHandling.Ignore)]
        public IList<Attachment> Attachments { get; set; }
    }
}
