namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Reports the end of a run to the event waiting for it: the event's id and whether the run
    /// failed, with its message.
    /// </summary>
    public class RestEventCallbackRequest : RestRequestBase
    {
        public string EventID { get; set; } = "";

        public bool Error { get; set; }

        public string Message { get; set; } = "";
    }
}
