using Newtonsoft.Json;
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Model aggregating various client-side translated messages.
    /// </summary>
    public class LocaleConfigurationModel
    {
        /// <summary>
        /// Gets or sets the name of the client side culture locale. The format is "xx-XX".
        /// </summary>
        public string LocaleName { get; set; }

        /// <summary>
        /// Starts null, which is distinct from false.
        /// </summary>
        public bool? RtlEnabled { get; set; }

        /// <summary>
        /// Starts null, and a missing dictionary differs from an empty one.
        /// </summary>
        [JsonProperty]
        public IDictionary<string, string> ClientSideMessagesTranslation { get; set; }
    }
}
