namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Body of a failed REST answer: the message, and when the failure has one, the error code
    /// with its readable name.
    /// </summary>
    public class RestErrorResult
    {
        public string ErrorMessage { get; set; } = "";

        public int ErrorCode { get; set; }

        public string ErrorCodeIntelligible { get; set; } = "";
    }
}
