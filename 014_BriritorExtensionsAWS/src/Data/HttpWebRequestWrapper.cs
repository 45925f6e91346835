/*
 * Adapts an HttpWebRequest to IHttpWebRequest by forwarding each property to the wrapped request.
 * GetRequestStream and GetResponse are properties that perform calls: each read opens the request
 * stream, or sends the request and wraps the reply in a new HttpWebResponseWrapper. Headers and
 * properties must be set before either one is read, because HttpWebRequest rejects changes once
 * the request has started.
 */
using System.IO;
using System.Net;

namespace Briritor.Extensions.AWS.Data
{
    public class HttpWebRequestWrapper : IHttpWebRequest
    {
        private readonly HttpWebRequest _request;

        public HttpWebRequestWrapper(HttpWebRequest request)
        {
            _request = request;
        }


        public string Method
        {
            get => _request.Method;
            set => _request.Method = value;
        }

        public string Accept
        {
            get => _request.Accept;
            set => _request.Accept = value;
        }

        public string Host
        {
            get => _request.Host;
            set => _request.Host = value;
        }

        public string ContentType
        {
            get => _request.ContentType;
            set => _request.ContentType = value;
        }

        public long ContentLength
        {
            get => _request.ContentLength;
            set => _request.ContentLength = value;
        }

        public int Timeout
        {
            get => _request.Timeout;
            set => _request.Timeout = value;
        }

        public bool AllowAutoRedirect
        {
            get => _request.AllowAutoRedirect;
            set => _request.AllowAutoRedirect = value;
        }

        public WebHeaderCollection Headers => _request.Headers;

        public Stream GetRequestStream => _request.GetRequestStream();

        /// <summary>
        /// HttpWebRequest throws WebException for error status codes, so failed replies arrive as
        /// exceptions rather than as a wrapped response.
        /// </summary>
        public IHttpWebResponse GetResponse => new HttpWebResponseWrapper((HttpWebResponse)_request.GetResponse());

        public IWebProxy Proxy
        {
            get => _request.Proxy;
            set => _request.Proxy = value;
        }
    }
}
