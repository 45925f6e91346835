namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// A workflow start sent through the internal end point (the product's own services): the SQL
    /// of the base and source objects, where given, replaces the template's and starts it
    /// automatically.
    /// </summary>
    public class RestInternalWorkflowRequest : RestWorkflowRequest
    {
        public string BaseObjectsSql { get; set; } = "";
        public string SourceObjectsSql { get; set; } = "";
    }
}
