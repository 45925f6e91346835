using System.Collections.Generic;
using Newtonsoft.Json;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Request to set server variables: the new value of each named variable ("null" empties it).
    /// The variable file is set in code, like RestVarListRequest.FileName.
    /// </summary>
    public class RestVarUpdateRequest : RestRequestBase
    {
        [JsonIgnore]
        public string FileName = "";

        public Dictionary<string, string> Vars { get; set; } = new Dictionary<string, string>();
    }
}
