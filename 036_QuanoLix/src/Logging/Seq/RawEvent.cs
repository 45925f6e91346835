/*
 * Shape of the JSON batch that SeqAppender posts, one RawEvent per log entry with its named
 * properties.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuanoLix.Logging.Seq
{
    public class RawEvent
    {
        [JsonProperty("Timestamp")]
        public DateTimeOffset Timestamp { get; set; }

        public string Level { get; set; }

        [JsonProperty("MessageTemplate")]
        public string MessageTemplate { get; set; }

        public string Exception { get; set; }

        public Dictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();
    }

    public class RawEvents
    {
        /// <summary>
        /// A fresh batch holds four null slots until the caller replaces the array.
        /// </summary>
        public RawEvent[] Events { get; set; } = new RawEvent[4];
    }
}
