/*
 * Builds one HTTP request to a REST endpoint and sends it through an HttpClient. Every constructor
 * except the parameterless one copies its arguments into properties and then calls Initialize,
 * which turns them into the Request message and the client. The client comes from a helper that
 * takes an optional proxy and a certificate path. The Get, Post and Put methods all send that
 * prepared Request, so the verb is set when the object is built, not by which method is called.
 * Changing properties after construction does not change the Request that was already built.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Collections.Generic;
using System.Threading.Tasks;
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;
using System.Data;
using System.Text;
using System.Linq;
using System.Net.Http.Headers;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using AlfaCore.Net;

namespace Briritor.Extensions.APIGatewayInterface.Client
{
    public class RESTClient
    {
        /// <summary>
        /// Created in Initialize from the proxy and certificate path, and reassigned on every
        /// Initialize call.
        /// </summary>
        public HttpClient client;
        public string BaseUri { get; set; }
        public string ResourceUri { get; set; }
        public string Content { get; set; }
        public string ContentType { get; set; }

        public string HTTPMethod { get; set; }
        public HttpRequestMessage Request { get; set; }
        public HttpResponseMessage Response { get; set; }
        public Dictionary<string, string> HeaderParams { get; set; }
        public Dictionary<string, string> URLParams { get; set; }
        public MultipartFormDataContent formData { get; set; }
        public JsonSerializerSettings SerializationSettings { get; private set; }
        public JsonSerializerSettings DeserializationSettings { get; private set; }
        public ProxyDetail ProxyInfo { get; set; }
        public string ServiceCertificatePath { get; set; }
        public int Timeout { get; set; }
        /// <summary>
        /// Sets only the verb and does not call Initialize, so Request and client stay null until a
        /// caller builds them some other way.
        /// </summary>
        public RESTClient()
        {
            HTTPMethod = "GET";
        }

        public RESTClient(string baseUri) : this()
        {
            if (baseUri == null)
            {
                throw new System.ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            Initialize();
        }

        /// <summary>
        /// Unlike the one-argument constructor, this one does not chain to this() but sets the same
        /// GET default itself.
        /// </summary>
        public RESTClient(string baseUri, string resourceUri) 
        {
            if (baseUri == null)
            {
                throw new System.ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HTTPMethod = "GET";
            Initialize();
        }
        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams)
        {
            if (baseUri == null)
            {
                throw new System.ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            HTTPMethod = "GET";
            Initialize();
        }

        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams, int timeout, ProxyDetail proxy, string servicecertificatepath = "")
        {
            if (baseUri == null)
            {
                throw new System.ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            HTTPMethod = "GET";
            this.ProxyInfo = proxy;
            this.Timeout = timeout;
            this.ServiceCertificatePath = servicecertificatepath;
            Initialize();
        }
        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams, NameValueCollection urlParams)
        {
            if (baseUri == null)
            {
                throw new System.ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            // The query string produced from urlParams is added to the relative path before
            // Initialize combines it with BaseUri, so the query becomes part of the resolved
            // request URI.
            resourceUri = $"{resourceUri}{urlParams.ToQueryString(false, true)}";
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            HTTPMethod = "GET";
            Initialize();
        }
        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams, NameValueCollection urlParams, int timeout, ProxyDetail proxy, string servicecertificatepath = "")
        {
            if (baseUri == null)
            {
                throw new System.ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            resourceUri = $"{resourceUri}{urlParams.ToQueryString(false, true)}";
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            HTTPMethod = "GET";
            this.ProxyInfo = proxy;
            this.Timeout = timeout;
            this.ServiceCertificatePath = servicecertificatepath;
            Initialize();
        }
        /// <summary>
        /// The only constructor that sets formData. Because Content stays null here, Initialize
        /// uses this multipart body as the request content.
        /// </summary>
        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams, MultipartFormDataContent content, int timeout, ProxyDetail proxy, string servicecertificatepath = "")
        {
            if (baseUri == null)
            {
                throw new System.ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            formData = content;
            this.ProxyInfo = proxy;
            this.Timeout = timeout;
            this.HTTPMethod = "POST";
            this.ServiceCertificatePath = servicecertificatepath;
            Initialize();
        }

        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams, string content)
        {
            if (baseUri == null)
            {
                throw new System.ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            Content = content;
            HTTPMethod = "POST";
            Initialize();
        }

        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams, string content, ProxyDetail proxy, string servicecertificatepath = "")
        {
            if (baseUri == null)
            {
                throw new System.ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            Content = content;
            ProxyInfo = proxy;
            HTTPMethod = "POST";
            this.ServiceCertificatePath = servicecertificatepath;
            Initialize();
        }

        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams, string content, int timeout, ProxyDetail proxy, string servicecertificatepath = "")
        {
            if (baseUri == null)
            {
                throw new System.ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            Content = content;
            ProxyInfo = proxy;
            this.Timeout = timeout;
            HTTPMethod = "POST";
            this.ServiceCertificatePath = servicecertificatepath;
            Initialize();
        }

        /// <summary>
        /// The only constructor that takes the verb from the caller, for example "PUT" or "DELETE".
        /// HttpMethod rejects an empty or invalid token when Initialize runs.
        /// </summary>
        public RESTClient(string httpMethod, string baseUri, string resourceUri, Dictionary<string, string> headerParams, string content, int timeout, ProxyDetail proxy, string servicecertificatepath = "")
        {
            if (baseUri == null)
            {
                throw new System.ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            Content = content;
            ProxyInfo = proxy;
            this.Timeout = timeout;
            HTTPMethod = httpMethod;
            this.ServiceCertificatePath = servicecertificatepath;
            Initialize();
        }

        /// <summary>
        /// Passing "multipart/form-data" as contentType makes Initialize wrap the string in a
        /// multipart part. Any other value is still sent as application/json.
        /// </summary>
        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams, string content, string contentType, int timeout, ProxyDetail proxy, string servicecertificatepath = "")
        {
            if (baseUri == null)
            {
                throw new System.ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            Content = content;
            ContentType = contentType;
            ProxyInfo = proxy;
            this.Timeout = timeout;
            this.ServiceCertificatePath = servicecertificatepath;
            HTTPMethod = "POST";
            Initialize();
        }
        /// <summary>
        /// Must run after the properties are set, because it reads all of them once to build
        /// Request and client.
        /// </summary>
        private void Initialize()
        {
            Request = new HttpRequestMessage();
            Request.Method = new HttpMethod(HTTPMethod);
            // Throws UriFormatException if BaseUri is not an absolute URI. Normalising the base
            // URI first lets the trailing-slash check work on its canonical form.
            string baseUriString = new Uri(BaseUri).AbsoluteUri;
            string baseUriWithTrailingSeparatorString = new Uri(new Uri(baseUriString + (baseUriString.EndsWith("/") ? "" : "/")), ResourceUri).ToString();
            Request.RequestUri = new Uri(baseUriWithTrailingSeparatorString);
            // Added before the caller headers so that an "Accept" entry in HeaderParams removes
            // and replaces this default.
            Request.Headers.TryAddWithoutValidation("Accept", "application/json");

            if (HeaderParams != null)
            {
                foreach (var header in HeaderParams)
                {
                    if (Request.Headers != null)
                    {
                        if (Request.Headers.Contains(header.Key))
                        {
                            Request.Headers.Remove(header.Key);
                        }
                        // Request headers refuse content headers such as Content-Type.
                        // TryAddWithoutValidation then returns false and the entry is dropped
                        // without an error, so the body's type comes only from the content branch
                        // below.
                        Request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
            }
            // A string Content takes priority over formData. When both are set, only the string is
            // sent.
            if (this.Content != null)
            {
                // The match is exact and case-sensitive, so "Multipart/Form-Data" falls through to
                // the JSON branch.
                if (ContentType != null && ContentType.Equals("multipart/form-data"))
                {
                    var content = new MultipartFormDataContent();
                    var forumContent = new StringContent(Content);
                    forumContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/xml");
                    // The string becomes a single part named "file" with the file name
                    // "default.wsdl", declared as application/xml.
                    content.Add(forumContent, "file", "default.wsdl");
                    Request.Content = content;
                }
                else
                {
                    // Any other ContentType value, including null, sends the string as UTF-8 with
                    // an application/json content type.
                    Request.Content = new StringContent(Content, System.Text.Encoding.UTF8);
                    Request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                }
            }
            else if (this.formData != null)
            {
                Request.Content = this.formData;
            }

            WebProxy proxy = null;
            if (ProxyInfo != null)
            {
                // A proxy is built only when a user name is present. Proxy details with a URL but
                // no user leave proxy null, and null is what gets passed to the client helper.
                if (!string.IsNullOrWhiteSpace(ProxyInfo?.User))
                {
                    var proxyCredentials = new NetworkCredential(ProxyInfo?.User, ProxyInfo?.Password, ProxyInfo?.Domain);
                    // The bypass list is empty, so only ByPassOnLocal decides which addresses skip
                    // the proxy.
                    proxy = new WebProxy(ProxyInfo?.Url, ProxyInfo.ByPassOnLocal, new string[] { }, proxyCredentials);
                }
            }
            client = GetClientWithProxyHandler(proxy, ServiceCertificatePath);
            // Timeout is read as whole seconds, so 30 becomes a 30-second limit. Zero or a
            // negative value leaves the client's own timeout in place.
            if (Timeout > 0)
            {
                client.Timeout = TimeSpan.FromSeconds(Timeout);
            }

        }
     
        /// <summary>
        /// Blocks until the response arrives. GetAwaiter().GetResult() rethrows the original
        /// exception instead of wrapping it in an AggregateException. An HttpRequestMessage can be
        /// sent only once, so a second send through any of these methods on the same instance
        /// throws InvalidOperationException.
        /// </summary>
        public HttpResponseMessage GetSync()
        {
            return client.SendAsync(Request).GetAwaiter().GetResult();
        }
        public async Task<HttpResponseMessage> GetAsyn()
        {
            return await client.SendAsync(Request);
        }

        /// <summary>
        /// Sends whatever verb Request was built with, which is the same call as GetSync and
        /// PutSync.
        /// </summary>
        public HttpResponseMessage PostSync()
        {          
            return client.SendAsync(Request).GetAwaiter().GetResult();

        }

        /// <summary>
        /// Builds a fresh POST from only the URI and content of Request. Headers placed on Request,
        /// including Accept and HeaderParams, are not part of this send, and HTTPMethod is ignored.
        /// Using .Result wraps failures in an AggregateException.
        /// </summary>
        public HttpResponseMessage PostMultiFormSync()
        {
            return client.PostAsync(Request.RequestUri, Request.Content).Result;
        }

        public async Task<HttpResponseMessage> PostAsyc()
        {
            return await client.SendAsync(Request);
        }


        public HttpResponseMessage PutSync()
        {
            return client.SendAsync(Request).GetAwaiter().GetResult();
        }

        public async Task<HttpResponseMessage> PutAsyc()
        {
            return await client.SendAsync(Request);
        }
        /// <summary>
        /// Joins the two values as "user:password", encodes them with Encoding.Default and applies
        /// Base64. For example, "u" and "p" give "u:p", which yields "Basic dTpw". A null argument
        /// is concatenated as an empty string.
        /// </summary>
        public static string GetBasicAuth(string userName, string password)
        {
            return "Basic " + Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(userName + ":" + password));
        }
        /// <summary>
        /// Creates a new client on each call. Proxy and certificate handling are left to
        /// HttpClientUtils.
        /// </summary>
        private HttpClient GetClientWithProxyHandler(WebProxy webProxy, string servicecertificatepath)
        {
            return HttpClientUtils.CreateProxyHttpClientWithCertPath(webProxy, servicecertificatepath);
        }
        
    }

}
