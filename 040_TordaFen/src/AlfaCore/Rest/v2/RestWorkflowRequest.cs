namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Starts the workflow template with this name.
    /// </summary>
    public class RestWorkflowRequest : RestRequestBase
    {
        public string WorkflowTemplate { get; set; } = "";
    }
}
