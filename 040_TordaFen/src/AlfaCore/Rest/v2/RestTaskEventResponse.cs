namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Outcome of a task method: whether it failed, and its message.
    /// </summary>
    public class RestTaskEventResponse : RestResponseBase
    {
        public bool Error { get; set; }

        public string Message { get; set; } = "";
    }
}
