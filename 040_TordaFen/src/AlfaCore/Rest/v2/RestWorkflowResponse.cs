namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Answer of a workflow start: its message.
    /// </summary>
    public class RestWorkflowResponse : RestResponseBase
    {
        public string ResultMessage { get; set; } = "";
    }
}
