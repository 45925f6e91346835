using System;
using System.Globalization;
using AlfaCore.Rest.v1;
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Error of a REST call. RestExceptionError is the error object sent back to the client:
    /// its code is the RestErrorCode number, request names the failed operation and details
    /// carries further text.
    /// </summary>
    public class RestException : Exception
    {
        public RestException(RestErrorCode aCode)
            : this(aCode, "", "")
        {
        }

        public RestException(RestErrorCode aCode, string aRequest)
            : this(aCode, aRequest, "")
        {
        }

        public RestException(RestErrorCode aCode, string aRequest, string aDetails)
            : this(new RestError((int)aCode, aRequest ?? "", GetMessage(aCode)) { details = aDetails ?? "" })
        {
        }

        /// <summary>
        /// An error of the product's own list: the code sent back is the AlfaError number, the
        /// message its description.
        /// </summary>
        public RestException(AlfaError anError)
            : this(anError, "", "")
        {
        }

        public RestException(AlfaError anError, string aRequest)
            : this(anError, aRequest, "")
        {
        }

        public RestException(AlfaError anError, string aRequest, string aDetails)
            : this(new RestError((int)anError, aRequest ?? "", anError.GetDescription()) { details = aDetails ?? "" })
        {
        }

        public RestException(RestError anError)
            : base(ComposeMessage(anError))
        {
            RestExceptionError = anError;
        }

        public RestError RestExceptionError { get; }

        /// <summary>
        /// The code's name as readable text, e.g. REPORT_NOT_FOUND gives "Report not found".
        /// </summary>
        public static string GetMessage(RestErrorCode aCode)
        {
            string text = aCode.ToString().Replace('_', ' ').ToLowerInvariant();
            return CultureInfo.InvariantCulture.TextInfo.ToUpper(text[0]) + text.Substring(1);
        }

        private static string ComposeMessage(RestError anError)
        {
            string msg = string.IsNullOrEmpty(anError.message) ? "REST error " + anError.code : anError.message;
            if (!string.IsNullOrEmpty(anError.request))
                msg += " (" + anError.request + ")";
            if (!string.IsNullOrEmpty(anError.details))
                msg += ": " + anError.details;
            return msg;
        }
    }
}
