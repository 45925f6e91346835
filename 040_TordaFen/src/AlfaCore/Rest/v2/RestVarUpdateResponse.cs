namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Answer of a server-variable update: whether any variable was changed (and the file written).
    /// </summary>
    public class RestVarUpdateResponse : RestResponseBase
    {
        public bool Updated { get; set; }
    }
}
