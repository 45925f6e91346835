namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Asks for the state of the ADIF run that the session token of its import or export answer
    /// names.
    /// </summary>
    public class RestAdifSessionStatusRequest : RestRequestBase
    {
        public string SessionToken { get; set; } = "";
    }
}
