using System.Collections.Generic;
using Newtonsoft.Json;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// The metaData block of a stats response: errors and notices of the query.
    /// </summary>
    public class MetaData
    {
        [JsonProperty("errors")]
        public IList<object> errors { get; set; }
        [JsonProperty("notices")]
        public IList<string> notices { get; set; }
    }
}
