/*
 * Builds and sends HTTP requests through one HttpClient per instance, from a base URI, a resource
 * path and a list of typed parameters. Callers set properties and add parameters, then call a Get
 * or Post method. Each send method except the one taking a ready HttpRequestMessage first runs
 * Initialize. Initialize creates the client once, then rebuilds Request from scratch: URL, Accept
 * header, header parameters, query string and body. Static helpers build Authorization values and
 * parameters and join URL segments, while PostContent and RestParameter only hold data.
 */
using System.Net;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using AlfaCore.Net;
using AlfaCore.Rest.v2;
using System.Net.Http;
using System.Linq;
using System.Text;
using AlfaCore;
using System.Net.Http.Headers;

namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// Each send replaces Request, so one instance builds one request at a time; the attribute's
    /// false flag makes uses a compile warning, not an error.
    /// </summary>
    [Obsolete("This class will be removed and AlfaRestClient class from APIIntegration to be used.", false)]
    public class AlfaRestClient
    {
        /// <summary>
        /// BaseUri stays null here, so Initialize sends to Url exactly as the caller sets it.
        /// </summary>
        public AlfaRestClient()
        {
            this.Request = new HttpRequestMessage();
            this.Parameters = new List<RestParameter>();

        }

        /// <summary>
        /// This constructor sets the base URI and starts with an empty parameter list.
        /// </summary>
        public AlfaRestClient(string baseUri)
        {
            this.Request = new HttpRequestMessage();
            this.BaseUri = baseUri;
            this.Parameters = new List<RestParameter>();

        }
        /// <summary>
        /// Seconds, not milliseconds; only values above zero are applied, so 0 keeps the HttpClient
        /// default.
        /// </summary>
        public int Timeout { get; set; }
        /// <summary>
        /// When set, Initialize overwrites Url with BaseUri joined to ResourceUri, so a hand-set
        /// Url is used only while BaseUri is blank.
        /// </summary>
        public string BaseUri { get; set; }
        public string Url { get; set; }
        public string ResourceUri { get; set; }
        public List<RestParameter> Parameters { get; set; }
        public HttpRequestMessage Request { get; set; }
        /// <summary>
        /// Only ApplicationFormURLEncoded changes behavior: it replaces any body with form-encoded
        /// parameters.
        /// </summary>
        public RestContentType ContentType { get; set; }
        public ProxyDetail ProxyInfo { get; set; }
        /// <summary>
        /// Created by the first Initialize and reused for every later send, so Timeout or ProxyInfo
        /// changed after that have no effect.
        /// </summary>
        private HttpClient _httpClient;
        private void Initialize()
        {
            if (_httpClient == null)
            {
                // Starts with a client built without a proxy; it is disposed and replaced below
                // when proxy credentials are given.
                _httpClient = HttpClientUtils.CreateProxyHttpClientWithCertPath(null);
                
                if (this.ProxyInfo != null)
                {
                    // A ProxyInfo without User is ignored entirely, even if its Url is set.
                    if (!string.IsNullOrWhiteSpace(this.ProxyInfo?.User))
                    {
                        var netCred = new NetworkCredential(this.ProxyInfo?.User, this.ProxyInfo?.Password, this.ProxyInfo?.Domain);
                        var proxy = new WebProxy(this.ProxyInfo?.Url, ProxyInfo.ByPassOnLocal, new string[] { }, netCred);
                        _httpClient.Dispose();
                        _httpClient = GetClientWithProxyHandler(proxy);
                    }
                }
                if (this.Timeout > 0)
                {
                    // Runs once with the client, so Timeout must be set before the first send;
                    // Timeout 30 gives a 30 second limit.
                    _httpClient.Timeout = TimeSpan.FromSeconds(this.Timeout);
                }
            }

            // A fresh message is needed because HttpClient refuses to send the same
            // HttpRequestMessage twice; it also drops headers and content from an earlier call.
            this.Request = new HttpRequestMessage();

            if (!string.IsNullOrWhiteSpace(this.BaseUri))
            {
                this.Url = UrlCombine(this.BaseUri, this.ResourceUri ?? string.Empty);
            }
            // Captured before the query string is added, so Url itself stays without a query.
            string requestUrl = this.Url;

           this.Request.Headers.TryAddWithoutValidation("Accept", "application/json");

            if (this.Parameters != null)
            {
                Dictionary<string, string> dictParams = new Dictionary<string, string>();
                foreach (var param in this.Parameters)
                {
                    // Any header with the same name is removed first, so a parameter named Accept
                    // replaces the default set above.
                    if (param.Type == RestParameterType.HttpHeader)
                    {
                        if (this.Request.Headers.Contains(param.Name))
                        {
                            this.Request.Headers.Remove(param.Name);
                        }
                        this.Request.Headers.TryAddWithoutValidation(param.Name, param.Value.ToString());

                    }
                    if (param.Type == RestParameterType.FormData)
                    {
                        // FormData values must be MultipartFormDataContent, otherwise this cast
                        // throws InvalidCastException.
                        MultipartFormDataContent mc = (MultipartFormDataContent)param.Value;
                        Request.Content = mc;
                    }
                    // Header and query parameters are kept out of the form body; a duplicate name throws
                    // because Dictionary.Add rejects repeated keys.
                    if (param.Type != RestParameterType.HttpHeader && param.Type != RestParameterType.QueryString)
                        dictParams.Add(param.Name, param.Value.ToString());
                }

                // GetQueryString returns null when there are no query parameters, and null
                // concatenates as nothing.
                if (!string.IsNullOrWhiteSpace(requestUrl))
                {
                    requestUrl += this.GetQueryString();
                }

                // Only the first RequestBody parameter is used, and it replaces any FormData
                // content; its ContentType must parse as a media type or Parse throws.
                if (this.Parameters.Any(s => s.Type == RestParameterType.RequestBody))
                {
                    RestParameter param = this.Parameters.FirstOrDefault(s => s.Type == RestParameterType.RequestBody);
                    Request.Content = new StringContent(param.Value.ToString(), Encoding.UTF8);
                    Request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(param.ContentType);
                }

                // Overrides both bodies above, posting every parameter that is neither header nor
                // query, including RequestBody and FormData entries as their ToString text.
                if (this.ContentType == RestContentType.ApplicationFormURLEncoded)
                {
                    Request.Content = new FormUrlEncodedContent(dictParams);
                }

            }
            // With no URL, RequestUri stays unset; GetAsync(url) sets it after this step.
            if (!string.IsNullOrWhiteSpace(requestUrl))
                this.Request.RequestUri = new Uri(requestUrl);
        }

        public async Task<HttpResponseMessage> GetAsync()
        {
            this.Initialize();
            // Set after Initialize, because Initialize replaces Request and would lose the method.
            this.Request.Method = new HttpMethod(RestMethodTypes.GET.ToString());

            return await _httpClient.SendAsync(this.Request).ConfigureAwait(false);
        }

        public HttpResponseMessage GetSync()
        {
            this.Initialize();
            this.Request.Method = new HttpMethod(RestMethodTypes.GET.ToString());

            // Blocks on the task, so a failure surfaces wrapped in an AggregateException.
            return _httpClient.SendAsync(this.Request).Result;
        }

        public async Task<HttpResponseMessage> GetAsync(string url)
        {
            this.Initialize();
            // Replaces the URL built by Initialize, so query parameters are not sent by this
            // overload.
            this.Request.RequestUri = new Uri(url);
            this.Request.Method = new HttpMethod(RestMethodTypes.GET.ToString());

            return await _httpClient.SendAsync(this.Request).ConfigureAwait(false);
        }

        public async Task<HttpResponseMessage> GetAsync(HttpRequestMessage request)
        {
            // Skips Initialize: the message is sent as given, with its own method, headers and
            // content, on the client created by an earlier send.
            this.Request = request;
            return await _httpClient.SendAsync(this.Request).ConfigureAwait(false);
        }

        public async Task<HttpResponseMessage> PostAsync()
        {
            this.Initialize();
            this.Request.Method = new HttpMethod(RestMethodTypes.POST.ToString());
            return await _httpClient.SendAsync(this.Request);
        }

        public HttpResponseMessage PostSync()
        {
            this.Initialize();
            this.Request.Method = new HttpMethod(RestMethodTypes.POST.ToString());
            return _httpClient.SendAsync(this.Request).Result;
        }

        /// <summary>
        /// Replaces any parameter with the same name using an ordinal, case-sensitive match, so the
        /// newest value wins; unnamed parameters are just appended, and nothing happens when
        /// Parameters is null.
        /// </summary>
        public void AddParameter(RestParameter parameter)
        {
            if (this.Parameters == null)
            {
                return;
            }
            if (!string.IsNullOrWhiteSpace(parameter.Name))
            {
                this.Parameters.RemoveAll(s => s.Name.Equals(parameter.Name));
            }
            this.Parameters.Add(parameter);
        }

        /// <summary>
        /// Applies the same replace-by-name rule in list order, so a later duplicate in the input
        /// replaces an earlier one.
        /// </summary>
        public void AddParameters(List<RestParameter> parameters)
        {
            if (parameters == null)
            {
                return;
            }
            foreach (var parameter in parameters)
            {
                if (!string.IsNullOrWhiteSpace(parameter.Name))
                {
                    this.Parameters.RemoveAll(s => s.Name.Equals(parameter.Name));
                }
                this.Parameters.Add(parameter);
            }
        }

        public void RemoveParameter(string paramName)
        {
            if (this.Parameters == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(paramName))
            {
                return;
            }
            this.Parameters.RemoveAll(s => s.Name.Equals(paramName));
        }

        /// <summary>
        /// Matches by name only; the types and values of the given parameters are ignored.
        /// </summary>
        public void RemoveParameters(List<RestParameter> parameters)
        {
            if (parameters == null)
            {
                return;
            }
            foreach (var parameter in parameters)
            {
                this.Parameters.RemoveAll(s => s.Name.Equals(parameter.Name));
            }
        }


        /// <summary>
        /// Returns null rather than an empty string when there are no query parameters;
        /// prefixQuestionMark is passed through to ToQueryString.
        /// </summary>
        public string GetQueryString(bool prefixQuestionMark = true)
        {
            NameValueCollection queryString = new NameValueCollection();
            IEnumerable<RestParameter> parameters = this.Parameters.Where(p => p.Type == RestParameterType.QueryString);
            if (parameters == null || parameters.Count() == 0)
            {
                return null;
            }
            foreach (var param in parameters)
            {
                // A null Value is added as null, and repeated names collect several values under
                // one key.
                queryString.Add(param.Name, param.Value?.ToString());
            }
            return queryString.ToQueryString(false, prefixQuestionMark);
        }

        /// <summary>
        /// Returns a string with Basic authorization values appended
        /// </summary>
        public static string GetBasicAuth(string userName, string password)
        {
            // Joins user and password with a colon, takes the bytes in Encoding.Default and
            // encodes them as Base64: "user" and "pw" give "Basic dXNlcjpwdw==".
            return "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(userName + ":" + password));
        }

        /// <summary>
        /// Returns a string with BEARER authorization values appended
        /// </summary>
        public static string GetBearerAuth(string token)
        {
            return "Bearer " + token;
        }

        /// <summary>
        /// Returns a RestParameter with Basic authorization values appended
        /// </summary>
        public static RestParameter GetBasicAuthParam(string userName, string password)
        {
            RestParameter restParameter = new RestParameter();
            string tempAuth = GetBasicAuth(userName, password);
            // Because the type is HttpHeader, Initialize sends this as a request header and
            // replaces any earlier Authorization header.
            restParameter.Name = "Authorization";
            restParameter.Type = RestParameterType.HttpHeader;
            restParameter.Value = tempAuth;
            return restParameter;
        }

        /// <summary>
        /// Returns a RestParameter with BEARER authorization values appended
        /// </summary>
        public static RestParameter GetBearerAuthParam(string token)
        {
            RestParameter restParameter = new RestParameter();
            string tempAuth = GetBearerAuth(token);
            restParameter.Name = "Authorization";
            restParameter.Type = RestParameterType.HttpHeader;
            restParameter.Value = tempAuth;
            return restParameter;
        }


        private HttpClient GetClientWithProxyHandler(WebProxy webProxy)
        {
            // Uses the same factory as the default client, with the proxy passed in place of null.
            return HttpClientUtils.CreateProxyHttpClientWithCertPath(webProxy);
        }

        /// <summary>
        /// If either argument is empty, the other is returned unchanged with no separator added.
        /// Otherwise slashes and backslashes are trimmed at the join and one '/' is put between, so
        /// "a/" and "\b" give "a/b". Both arguments must be non-null, since Length is read.
        /// </summary>
        public static string UrlCombine(string url1, string url2)
        {
            if (url1.Length == 0)
            {
                return url2;
            }

            if (url2.Length == 0)
            {
                return url1;
            }

            url1 = url1.TrimEnd('/', '\\');
            url2 = url2.TrimStart('/', '\\');

            return string.Format("{0}/{1}", url1, url2);
        }


    }

    public class PostContent
    {
        public PostContent()
        {
            // Starts with an empty list so callers can add parameters without a null check.
            Parameters = new List<RestParameter>();
        }

        public string url;

        public List<RestParameter> Parameters;
    }

    /// <summary>
    /// Value is an object: headers and bodies use its ToString, FormData expects
    /// MultipartFormDataContent, and ContentType is read only for RequestBody.
    /// </summary>
    public class RestParameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public RestParameterType Type { get; set; }

        public string ContentType { get; set; }

        /// <summary>
        /// Name "id" and Value 5 give "id=5"; request building reads Value directly and does not
        /// call this.
        /// </summary>
        public override string ToString()
        {
            return $"{Name}={Value}";
        }
    }
}
