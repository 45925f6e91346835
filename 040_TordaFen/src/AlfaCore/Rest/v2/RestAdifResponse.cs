namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Answer of an ADIF import or export call: the session token under which the run can be
    /// followed (session status, log), the scheme's estimated execution time and the outcome.
    /// </summary>
    public class RestAdifResponse : RestResponseBase
    {
        public string SessionToken { get; set; } = "";

        public int EstimatedExecutionTime { get; set; }

        public bool Successful { get; set; }

        public string ResultMessage { get; set; } = "";
    }
}
