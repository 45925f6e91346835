/*
 * Builds one HTTP request and the HttpClient that sends it. Each constructor copies its arguments
 * into the public properties and fixes the HTTP method: GET or POST, or the method the caller
 * passes in. It then calls Initialize, which turns those properties into a ready
 * HttpRequestMessage and a client with the optional proxy credentials, certificate path and
 * timeout. The send methods only hand that prepared Request to a client. Changing BaseUri, Content
 * or the other inputs afterwards does not change the Request or client already built.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Specialized;
using Briritor.Extensions.Helpers;
using System.Net.Http;
using System.Net;
using System.Web;
using System.Collections.Generic;
using System.Net.Http.Headers;
using AlfaCore.Net;
using System.Net.Http.Json;

namespace Briritor.Extensions.APIPortalInterface
{
    public  class RESTClient
    {
      
        /// <summary>
        /// Created by Initialize through HttpClientUtils. The sync send methods and PostAsyc use
        /// it, but GetAsyn does not.
        /// </summary>
        public HttpClient client;

        public string BaseUri { get; set; }
        public string ResourceUri { get; set; }
        public string Content { get; set; }
        public MultipartFormDataContent formData { get; set; }
        public string ContentType { get; set; }
        public string HTTPMethod { get; set; }
        public string ServiceCertificatePath { get; set; }
        public HttpRequestMessage Request { get; set; }
        public HttpResponseMessage Response { get; set; }
        public Dictionary<string, string> HeaderParams { get; set; }
        public Dictionary<string, string> URLParams { get; set; }
        public JsonSerializerSettings SerializationSettings { get; private set; }
        public JsonSerializerSettings DeserializationSettings { get; private set; }
        public ProxyDetail ProxyInfo { get; set; }
        /// <summary>
        /// Timeout in seconds. Zero or a negative value leaves the HttpClient default timeout in
        /// place.
        /// </summary>
        public int Timeout { get; set; }
        public int PageSize { get; set; }
        
        public RESTClient()
        {
            HTTPMethod = "GET";
            // The properties have no initializers, so BaseUri is still null here. With baseUri
            // given, Initialize is run by the chained RESTClient(string) constructor after it
            // assigns BaseUri.
            if (BaseUri != null)
            {
                Initialize();
            }
        }

        public RESTClient(string baseUri)
            : this()
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            Initialize();
        }
        public RESTClient(string baseUri, string resourceUri)
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }
            BaseUri = baseUri ; 
            ResourceUri = resourceUri;
            HTTPMethod = "GET";
            Initialize();
        }
        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams)
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            HTTPMethod = "GET";
            Initialize();
        }
        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams, NameValueCollection urlParams)
            
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            // The query string built from urlParams is appended directly to the resource path
            // before Initialize resolves it against BaseUri.
            ResourceUri = resourceUri + urlParams.ToQueryString(false, true);
            HeaderParams = headerParams;
            HTTPMethod = "GET";
            Initialize();
        }
        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams, int timeout, ProxyDetail proxy, string servicecertificatepath="")
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            HTTPMethod = "GET";
            ProxyInfo = proxy;
            Timeout = timeout;
            ServiceCertificatePath= servicecertificatepath;

            Initialize();
        }
        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams, string content, int timeout, ProxyDetail proxy, string servicecertificatepath = "")
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            Content = content;
            ProxyInfo = proxy;
            Timeout = timeout;
            // Supplying a string body selects POST here; the overloads that take httpMethod let
            // the caller choose instead.
            HTTPMethod = "POST";
            ServiceCertificatePath = servicecertificatepath;
            Initialize();
        }

        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams, string content)
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            Content = content;
            HTTPMethod = "POST";
            Initialize();
        }
        public RESTClient(string httpMethod, string baseUri, string resourceUri, Dictionary<string, string> headerParams, string content, int timeout, ProxyDetail proxy, string servicecertificatepath="")
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            Content = content;
            ProxyInfo = proxy;
            Timeout = timeout;
            HTTPMethod = httpMethod;
            ServiceCertificatePath = servicecertificatepath;
            Initialize();
        }
      

		public RESTClient(string httpMethod, string baseUri, string resourceUri, Dictionary<string, string> headerParams, string content, string contentType, int timeout, ProxyDetail proxy, string servicecertificatepath="")
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            Content = content;
            ProxyInfo = proxy;
            Timeout = timeout;
            ContentType = contentType;
            HTTPMethod = httpMethod;
            ServiceCertificatePath = servicecertificatepath;
            Initialize();
        }
        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams, string content, string contentType, int timeout, ProxyDetail proxy, string servicecertificatepath="")
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            Content = content;
            ContentType = contentType;
            ProxyInfo= proxy;
            Timeout = timeout;
            HTTPMethod = "POST";
            ServiceCertificatePath = servicecertificatepath;
            Initialize();
        }

        /// <summary>
        /// The multipart body goes into formData instead of Content. Initialize uses it only when
        /// Content is null, which this overload leaves unset.
        /// </summary>
        public RESTClient(string baseUri, string resourceUri, Dictionary<string, string> headerParams, MultipartFormDataContent content,int timeout, ProxyDetail proxy, string servicecertificatepath = "") 
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }
            BaseUri = baseUri;
            ResourceUri = resourceUri;
            HeaderParams = headerParams;
            formData = content;
            ProxyInfo = proxy;
            Timeout = timeout;
            HTTPMethod = "POST";
            ServiceCertificatePath = servicecertificatepath;
            Initialize();
        }

        /// <summary>
        /// Must run after the properties are assigned, because it reads them once to build Request
        /// and client. Request.Method is taken from HTTPMethod, so the method has to be set before
        /// this call.
        /// </summary>
        private void Initialize()
        {
            this.Request = new HttpRequestMessage();
            this.Request.Method = new HttpMethod(this.HTTPMethod);

            var baseAbsoluteUri = new Uri(BaseUri).AbsoluteUri;
            var requestUri = new Uri(new Uri(baseAbsoluteUri + (baseAbsoluteUri.EndsWith("/") ? "" : "/")), ResourceUri).ToString();
            this.Request.RequestUri = new Uri(requestUri);

            if (HeaderParams != null)
            {
                var Headers = HeaderParams;
                // The default Accept of application/json is added only when the caller's
                // dictionary has no Accept key, in any letter case. A caller-supplied Accept
                // therefore replaces the default rather than sitting beside it.
                if (!HeaderParams.Keys.Contains("Accept", StringComparer.OrdinalIgnoreCase))
                {
                    Request.Headers.TryAddWithoutValidation("Accept", "application/json");
                }
                foreach (var header in Headers)
                {
                    // Removing an existing header before adding it makes each dictionary entry
                    // replace the header outright, instead of appending a second value to it.
                    if(this.Request.Headers.Contains(header.Key))
                    {
                       
                        this.Request.Headers.Remove(header.Key);
                        
                    }
                    // TryAddWithoutValidation skips format checks on the value and does not throw;
                    // it reports failure only through its bool result, which is not checked here.
                    this.Request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            else
            {
                Request.Headers.TryAddWithoutValidation("Accept", "application/json");
            }

            // A string body takes precedence over formData. An empty string is not null, so it
            // still produces a body with a Content-Type.
            if (this.Content != null)
            {
                this.Request.Content = new StringContent(Content, Encoding.UTF8);
                if (!string.IsNullOrWhiteSpace(ContentType))
                {
                    // MediaTypeHeaderValue.Parse throws a FormatException on a malformed
                    // ContentType, which surfaces from the constructor. Without a ContentType, the
                    // body is labelled application/json.
                    this.Request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(ContentType);
                }
                else
                {
                    this.Request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                }

            }
            else if( formData != null)
            {
                this.Request.Content = formData;
                // For multipart bodies the Accept header is removed, including one the caller
                // supplied in HeaderParams.
                this.Request.Headers.Remove("Accept");
                
            }
            
            var nProxy = this;
            WebProxy webProxy = null;
            //ADD Proxy Credentials
            if (nProxy.ProxyInfo != null)
            {
               
                // A WebProxy is built only when a proxy user name is present. A ProxyInfo without
                // a user leaves webProxy null, so no WebProxy is built from ProxyInfo. The bypass
                // list passed here is empty, and only ByPassOnLocal controls bypassing.
                if (!string.IsNullOrWhiteSpace(nProxy.ProxyInfo?.User))
                {
                    var cred = new NetworkCredential(nProxy.ProxyInfo?.User, nProxy.ProxyInfo?.Password, nProxy.ProxyInfo?.Domain);
                    webProxy = new WebProxy(nProxy.ProxyInfo?.Url, nProxy.ProxyInfo.ByPassOnLocal, new string[0], cred);
                }
                
            }

            //Set client
            
            this.client=GetClientWithProxyHandler(webProxy, this.ServiceCertificatePath);
            //Set Timeout
            if (this.Timeout > 0)
            {
                // TimeSpan.FromSeconds turns, for example, Timeout = 30 into a 30-second limit on
                // each request sent through this client.
                this.client.Timeout = TimeSpan.FromSeconds(this.Timeout);
            }  
        }
        
        /// <summary>
        /// GetSync, PostSync and PatchSync are identical: the verb actually sent is the one fixed
        /// at construction, not the method's name. HttpClient refuses to send the same
        /// HttpRequestMessage twice, so each instance supports one send. GetResult blocks the
        /// calling thread until the response arrives and rethrows any exception unwrapped.
        /// </summary>
        public HttpResponseMessage GetSync()
        {

            return client.SendAsync(this.Request).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Sends through the client passed in, not the field. The proxy, certificate path and
        /// timeout set up by Initialize do not apply unless that same client is given.
        /// </summary>
        public async Task<HttpResponseMessage> GetAsyn(HttpClient client)
        {
            return await client.SendAsync(this.Request);
        }
        public HttpResponseMessage PostSync()
        {

            return client.SendAsync(this.Request).GetAwaiter().GetResult();
        }
        public HttpResponseMessage PatchSync()
        {

            return client.SendAsync(this.Request).GetAwaiter().GetResult();
        }
        /// <summary>
        /// The asynchronous counterpart of PostSync, using the field client and the prebuilt
        /// Request.
        /// </summary>
        public async Task<HttpResponseMessage> PostAsyc()
        {
            return await client.SendAsync(this.Request);
        }

        /// <summary>
        /// Produces an Authorization header value for HeaderParams. For example, "user" and "pass"
        /// join to "user:pass", which Base64-encodes to "dXNlcjpwYXNz", giving "Basic
        /// dXNlcjpwYXNz". Encoding.Default depends on the runtime and platform, so non-ASCII
        /// credentials may encode differently between environments.
        /// </summary>
        public static string GetBasicAuth(string userName, string password)
        {
            return "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(userName + ":" + password));
        }

        /// <summary>
        /// A null certificate path is passed to the helper as an empty string.
        /// </summary>
        private HttpClient GetClientWithProxyHandler(WebProxy webProxy,string servicecertificatepath)
        {
           return HttpClientUtils.CreateProxyHttpClientWithCertPath(webProxy ,servicecertificatepath ?? "");
           
        }
    }

    
}
