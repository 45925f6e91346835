using System.Collections.Generic;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Description of one HTTP call a REST client makes: the server (Service) and full address
    /// (Url), the verb, the header values and the body parts that go with it. FormData, when set,
    /// is sent as a form-encoded body; UploadFiles names local files that go along as a multipart
    /// body. Authorization is the header value as it is sent ("bearer 0a1b...", "Basic YTpi");
    /// AuthorizationKeyValuePair, when its key is set, is sent instead as scheme and parameter.
    /// </summary>
    public class RestClientMethodInfo
    {
        public string Service { get; set; } = "";

        public string Url { get; set; } = "";

        public RestMethodTypes MethodType { get; set; } = RestMethodTypes.GET;

        public string Authorization { get; set; } = "";

        public KeyValuePair<string, string> AuthorizationKeyValuePair { get; set; }

        public string ContentType { get; set; } = "application/json";

        public string Accept { get; set; } = "application/json";

        /// <summary>Compressions the caller accepts; empty sends no Accept-Encoding header.</summary>
        public string AcceptEncoding { get; set; } = "gzip, deflate";

        /// <summary>Empty sends the client's default user agent.</summary>
        public string UserAgent { get; set; } = "";

        public Dictionary<string, string> FormData { get; set; }

        public List<string> UploadFiles { get; set; } = new List<string>();
    }
}
