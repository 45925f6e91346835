using System.Collections.Generic;
using Newtonsoft.Json;

namespace AlfaCore
{
    /// <summary>
    /// The children of a folder of a Teams channel's files, as Microsoft Graph lists them
    /// ("value"), all pages read.
    /// </summary>
    public class TeamsDriveItems
    {
        [JsonProperty("value")]
        public List<TeamsDriveItem> Items { get; set; } = new List<TeamsDriveItem>();

        [JsonProperty("@odata.nextLink")]
        public string NextLink { get; set; }
    }
}
