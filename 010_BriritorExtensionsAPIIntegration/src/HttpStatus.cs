/*
 * Snapshot of one HTTP exchange: status code, requested and response URLs, and body text.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Briritor.Extensions.APIIntegration
{
    public class HttpStatus
    {
        public HttpStatusCode HttpStatusCode;
        /// <summary>
        /// The enum name of the code, e.g. "Unauthorized" for 401.
        /// </summary>
        public string Status { get { return HttpStatusCode.ToString(); } }

        public string RequestUrl;
        public string ResponseRequestUrl;
        public string ResponseContent;
        public HttpResponseMessage ActualResponse;

        /// <summary>
        /// Codes that CheckOAuthError treats as authorization failures: 203, 403 and 401; the list
        /// is static, so it is shared by every check.
        /// </summary>
        public static List<HttpStatusCode> AuthErrorCodes = new List<HttpStatusCode>() { HttpStatusCode.NonAuthoritativeInformation, HttpStatusCode.Forbidden, HttpStatusCode.Unauthorized};
    }

}
