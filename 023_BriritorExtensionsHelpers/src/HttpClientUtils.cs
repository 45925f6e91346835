namespace Briritor.Extensions.Helpers
{
    #region Using...

    using System.Net;
    using System.Net.Http;
    using System.Security.Cryptography.X509Certificates;

    #endregion Using...

    /// <summary>
    /// Builds HttpClient instances that go through an optional proxy and present an optional
    /// client certificate.
    /// </summary>
    public static class HttpClientUtils
    {
        #region Methods

        /// <summary>
        /// Returns a new HttpClient. A given proxy is used for every request; without one the
        /// system default proxy settings apply. A non-empty certificate path loads that
        /// certificate file as the client certificate.
        /// </summary>
        public static HttpClient CreateProxyHttpClientWithCertPath(WebProxy webProxy, string sCertPath = "")
        {
            var handler = new HttpClientHandler();
            if (webProxy != null)
            {
                handler.Proxy = webProxy;
                handler.UseProxy = true;
            }
            if (!string.IsNullOrWhiteSpace(sCertPath))
            {
                handler.ClientCertificateOptions = ClientCertificateOption.Manual;
                handler.ClientCertificates.Add(new X509Certificate2(sCertPath));
            }
            return new HttpClient(handler);
        }

        #endregion Methods
    }
}
