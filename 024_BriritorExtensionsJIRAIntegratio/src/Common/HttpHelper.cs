using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using Briritor.Extensions.JIRAIntegration.Interfaces;

namespace Briritor.Extensions.JIRAIntegration.Common
{
    /// <summary>
    /// Sends IRestRequest objects over one HttpClient, through the given proxy where there is one.
    /// A server certificate path names a certificate file that the server's certificate may
    /// chain to (or be) when the system does not trust it. An answer with a failure status
    /// throws HttpHelperException carrying that answer.
    /// </summary>
    public class HttpHelper : IHttpHelper
    {
        private bool _disposed;
        private readonly X509Certificate2 _serverCertificate;

        public IHttpClientWrapper HttpClientWrapper { get; set; }

        public HttpHelper(string serverCertificatePath)
            : this(null, serverCertificatePath)
        {
        }

        public HttpHelper(ProxyDetail proxyDetail, string serverCertificatePath)
        {
            var handler = new HttpClientHandler();

            if (proxyDetail != null && !string.IsNullOrEmpty(proxyDetail.Url))
            {
                var proxy = new WebProxy(proxyDetail.Url, proxyDetail.ByPassOnLocal);
                if (!string.IsNullOrEmpty(proxyDetail.User))
                    proxy.Credentials = new NetworkCredential(proxyDetail.User, proxyDetail.Password, proxyDetail.Domain);
                handler.Proxy = proxy;
                handler.UseProxy = true;
            }

            if (!string.IsNullOrEmpty(serverCertificatePath))
            {
                _serverCertificate = new X509Certificate2(serverCertificatePath);
                handler.ServerCertificateCustomValidationCallback = ValidateServerCertificate;
            }

            HttpClientWrapper = new HttpClientWrapper(new HttpClient(handler));
        }

        private bool ValidateServerCertificate(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
                return true;

            // Only chain errors are forgiven, and only when the given certificate is the
            // server's own or one of its chain.
            if (errors != SslPolicyErrors.RemoteCertificateChainErrors || certificate == null)
                return false;

            if (certificate.Thumbprint == _serverCertificate.Thumbprint)
                return true;

            return chain != null && chain.ChainElements.Cast<X509ChainElement>().Any(e => e.Certificate.Thumbprint == _serverCertificate.Thumbprint);
        }

        public void SetTimeout(int timeoutInSeconds)
        {
            HttpClientWrapper.SetTimeout(timeoutInSeconds);
        }

        public string SendRequest(IRestRequest request)
        {
            using (var message = new HttpRequestMessage(request.Method, BuildUri(request)))
            {
                foreach (var header in request.Headers)
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);

                message.Content = request.Content;

                HttpResponseMessage response;
                try
                {
                    response = HttpClientWrapper.Send(message);
                }
                catch (Exception ex)
                {
                    throw new HttpHelperException(ex.Message, ex);
                }

                if (!response.IsSuccessStatusCode)
                {
                    string reason = string.Format("{0} {1}: {2} ({3})", request.Method, request.Uri, (int)response.StatusCode, response.ReasonPhrase);
                    throw new HttpHelperException(reason, response);
                }

                // The content belongs to the request, which disposes it itself.
                message.Content = null;
                return response.Content == null ? string.Empty : response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// The URI with the parameters appended as its query, after any query it already has.
        /// </summary>
        private static string BuildUri(IRestRequest request)
        {
            if (request.Parameters == null || request.Parameters.Count == 0)
                return request.Uri;

            var uri = new StringBuilder(request.Uri);
            char separator = request.Uri.Contains("?") ? '&' : '?';
            foreach (var parameter in request.Parameters)
            {
                uri.Append(separator).Append(Uri.EscapeDataString(parameter.Key)).Append('=').Append(Uri.EscapeDataString(parameter.Value ?? string.Empty));
                separator = '&';
            }
            return uri.ToString();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing && HttpClientWrapper != null)
                HttpClientWrapper.Dispose();

            _disposed = true;
        }
    }
}
