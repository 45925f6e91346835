namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Asks for the log of the ADIF run that the session token names.
    /// </summary>
    public class RestAdifLogRequest : RestAdifRequestBase
    {
        public string SessionToken { get; set; } = "";
    }
}
