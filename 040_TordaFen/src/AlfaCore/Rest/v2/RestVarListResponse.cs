using System.Collections.Generic;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Answer of a server-variable list request: each variable of the server's variable file by name.
    /// </summary>
    public class RestVarListResponse : RestResponseBase
    {
        public Dictionary<string, string> Vars { get; set; } = new Dictionary<string, string>();
    }
}
