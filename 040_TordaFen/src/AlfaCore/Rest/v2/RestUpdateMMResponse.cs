namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Answer of a meta-model update: its message and the log of the update job.
    /// </summary>
    public class RestUpdateMMResponse : RestResponseBase
    {
        public string ResultMessage { get; set; } = "";

        public string Log { get; set; } = "";
    }
}
