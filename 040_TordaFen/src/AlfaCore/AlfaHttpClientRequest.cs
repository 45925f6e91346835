namespace AlfaCore
{
    /// <summary>
    /// Description of a single HTTP call for AlfaHttpClient.CreateRequest: the server it goes to
    /// (sent as Referer when SetReferer is set), the full address, the verb by name ("GET",
    /// "POST", ...) and the header values. Empty values send no header.
    /// </summary>
    public class AlfaHttpClientRequest
    {
        public string Server { get; set; } = "";

        public string Url { get; set; } = "";

        public string Method { get; set; } = "GET";

        public string ContentType { get; set; } = "";

        /// <summary>Authorization header value as it is sent, e.g. "Basic YTpi".</summary>
        public string Authorization { get; set; } = "";

        public string AcceptEncoding { get; set; } = "";

        public bool SetReferer { get; set; }

        /// <summary>Empty sends AlfaHttpClient.DEFAULT_USERAGENT.</summary>
        public string UserAgent { get; set; } = "";
    }
}
