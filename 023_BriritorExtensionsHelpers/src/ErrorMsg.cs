/*
 * Holds an HTTP error's extension, status code, reason phrase, request URL and response body as
 * text.
 */
namespace Briritor.Extensions.Helpers
{
    public partial class ErrorMsg
    {
        public string Extension;
        public string StatusCode;
        public string ReasonPhrase;
        public string RequestUrl;
        public string ResponseContent;
    }
}
