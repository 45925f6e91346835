/*
 * Holds XML-mapped classes that describe how API responses map to Briritor data, plus a small HTTP
 * client used to call the API. APIResponseProcess is the root: it holds Resources, and each
 * Resource holds key properties, import entries and pagination rules, each made of Property items
 * whose Path gives a dotted location in the response. RestApiClient collects RestParameters and,
 * on every send, rebuilds its HttpRequestMessage from them, resolving the URL, headers, query
 * string and body before sending with a lazily created HttpClient. The auth helpers return header
 * parameters to add to that list. HTTPMessage turns timeout cancellations raised through blocking
 * calls into a translated exception.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using Briritor.Extensions.Helpers;
using ITPlanSolution;
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.CodeDom;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Policy;
using System.Xml;
using System.Xml.Serialization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;

namespace Briritor.Extensions.APIIntegration
{
    #region Response Process Config
    /// <summary>
    /// One mapped field of a response, read from attributes of a Property element; Path locates the
    /// value and Level derives its depth from that path.
    /// </summary>
    [XmlRoot(ElementName = "Property")]
    public class Property
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "Path")]
        public string Path { get; set; }

        [XmlAttribute(AttributeName = "From")]
        public string From { get; set; }

        [XmlAttribute(AttributeName = "Definition")]
        public string Definition { get; set; }

        [XmlAttribute(AttributeName = "DataType")]
        public string DataType { get; set; }
        [XmlAttribute(AttributeName = "Size")]
        public string Size { get; set; }

        /// <summary>
        /// XmlSerializer reads this as an xsd:boolean, so the attribute must be "true", "false",
        /// "1" or "0", and it is false when absent.
        /// </summary>
        [XmlAttribute(AttributeName = "AllowMapping")]
        public bool AllowMapping { get; set; }

        [XmlAttribute(AttributeName = "SchemaPath")]
        public string SchemaPath { get; set; }

        [XmlAttribute(AttributeName = "PropertyType")]
        public string PropertyType { get; set; }

        /// <summary>
        /// Has no Xml attribute, so XmlSerializer treats it as a child element rather than an
        /// attribute.
        /// </summary>
        public string ActualColName { get; set; }

        /// <summary>
        /// Backing field rewritten on every read of Level; it caches nothing between calls.
        /// </summary>
        private int level;
        /// <summary>
        /// Define the hierarchy level to match with parent node
        /// </summary>
        public int Level
        {
            get
            {
                // A missing Path counts as the top level, 0.
                if (Path == null)
                {
                    level = 0;
                }
                else
                {
                    // Bracketed segments are stripped before dots are counted, so dots inside
                    // brackets do not add depth; for "items.fields.name" the count is 2.
                    string temp = Path.RemoveBetween('[', ']');
                    level = temp.Count(f => f == '.');
                }

                return level;
            }
        }

    }

    [XmlRoot(ElementName = "KeyProperties")]
    public class KeyProperties
    {
        [XmlElement(ElementName = "Property")]
        public List<Property> Property { get; set; }
    }

    /// <summary>
    /// One import target within a resource: a name, the response path it reads from and the
    /// properties it maps.
    /// </summary>
    [XmlRoot(ElementName = "ImportEntry")]
    public class ImportEntry
    {
        public ImportEntry()
        {
            Property = new List<Property>();
        }

        /// <summary>
        /// Not serialized, so every deserialized entry starts active and the flag lives only at
        /// runtime.
        /// </summary>
        [XmlIgnore]
        public bool IsActive { get; set; } = true;

        [XmlElement(ElementName = "Property")]
        public List<Property> Property { get; set; }


        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// The XML attribute is named Path while the property is EntryPath.
        /// </summary>
        [XmlAttribute(AttributeName = "Path")]
        public string EntryPath { get; set; }


    }

    /// <summary>
    /// One API operation to import from, tied to the spec by OperationId and carrying its key
    /// properties, import entries and pagination settings.
    /// </summary>
    [XmlRoot(ElementName = "Resource")]
    public class Resource
    {
        public Resource()
        {
            this.ImportEntry = new List<ImportEntry>();
        }

        [XmlElement(ElementName = "KeyProperties")]
        public KeyProperties KeyProperties { get; set; }

        [XmlElement(ElementName = "ImportEntry")]
        public List<ImportEntry> ImportEntry { get; set; }
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "OperationId")]
        public string OperationId { get; set; }

        /// <summary>
        /// Runtime-only, not written to or read from the XML.
        /// </summary>
        [XmlIgnore]
        public string Operation { get; set; }

        [XmlElement(ElementName = "Pagination")]
        public Pagination Pagination { get; set; }
    }

    /// <summary>
    /// Pagination rules for a resource: a page type read from the Type attribute, with the
    /// properties needed to find further pages.
    /// </summary>
    [XmlRoot(ElementName = "Pagination")]
    public class Pagination
    {
        public Pagination()
        {
            Property = new List<Property>();
        }

        [XmlElement(ElementName = "Property")]
        public List<Property> Property { get; set; }

        [XmlAttribute(AttributeName = "Type")]
        public PageType Type { get; set; }


    }

    [XmlRoot(ElementName = "NextLink")]
    public class NextLink
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "Path")]
        public string Path { get; set; }

        [XmlAttribute(AttributeName = "From")]
        public string From { get; set; }
    }


    /// <summary>
    /// Wrapper element holding the list of Resource items.
    /// </summary>
    [XmlRoot(ElementName = "Resources")]
    public class Resources
    {
        public Resources()
        {
            Resource = new List<Resource>();
        }

        [XmlElement(ElementName = "Resource")]
        public List<Resource> Resource { get; set; }

        /// <summary>
        /// Removes every import entry named entryName from the first resource with operation id
        /// opId, then drops that resource when it has no entries left. Both comparisons are ordinal
        /// and case-sensitive, and an unknown opId changes nothing.
        /// </summary>
        public void RemoveImportEntry(string opId, string entryName)
        {
            Resource res = this.Resource.FirstOrDefault(r => r.OperationId.Equals(opId));

            if (res == null)
            {
                return;
            }

            res.ImportEntry?.RemoveAll(i => i.Name.Equals(entryName));

            if (res.ImportEntry.Count == 0)
            {
                this.Resource.Remove(res);
            }

        }

    }

    /// <summary>
    /// Used to read the Xml file which maps API response data to Briritor format.
    /// </summary>
    [XmlRoot(ElementName = "ResponseProcess")]
    public class APIResponseProcess
    {
        /// <summary>
        /// The constructor sets Resources, so a new object already has an empty resource list.
        /// </summary>
        public APIResponseProcess()
        {
            Resources = new Resources();
        }

        [XmlElement(ElementName = "Resources")]
        public Resources Resources { get; set; }

        /// <summary>
        /// Lists resource names in document order; duplicates and null names are kept as they are.
        /// </summary>
        public List<string> GetAllResources()
        {
            return this.Resources.Resource.Select(r => r.Name).ToList();
        }
    }

#endregion


    #region Rest Api Client Code

    /// <summary>
    /// Builds and sends HTTP requests from BaseUri or TempBaseUri, ResourceUri and a list of
    /// RestParameters. All request building happens in Initialize, which each send method calls
    /// first.
    /// </summary>
    public class RestApiClient
    {

        #region Properties
        /// <summary>
        /// Created on first Initialize and reused afterwards, so later changes to Timeout,
        /// ProxyInfo or KeepCookies do not reach an existing client.
        /// </summary>
        private HttpClient _httpClient;
        /// <summary>
        /// Shared by every client built with KeepCookies, so cookies carry over between requests
        /// from this instance.
        /// </summary>
        private CookieContainer cookies = new CookieContainer();
        /// <summary>
        /// One handler per instance, changed in place and passed to any cookie-keeping client.
        /// </summary>
        private HttpClientHandler handler = new HttpClientHandler();
        /// <summary>
        /// In seconds; applied only when greater than zero and only when the client is first
        /// created.
        /// </summary>
        public int Timeout { get; set; }
        public bool KeepCookies { get; set; }
        public string BaseUri { get; set; }
        /// <summary>
        /// When set, it is used instead of BaseUri to build Url.
        /// </summary>
        public string TempBaseUri { get; set; }
        /// <summary>
        /// Final url to combine query string
        /// </summary>
        public string Url { get; set; }
        public string ResourceUri { get; set; }
        /// <summary>
        /// Named parameters are kept unique by AddParameter and AddParameters; parameters without a
        /// name can repeat.
        /// </summary>
        public List<RestParameter> Parameters { get; set; }

        /// <summary>
        /// Replaced with a new message on each Initialize, so a value set here before a send does
        /// not survive.
        /// </summary>
        public HttpRequestMessage Request { get; set; }

        public RestContentType ContentType { get; set; }

        public ProxyDetail ProxyInfo { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Without a base URI, Url must be set directly or a URI passed to GetAsync before a
        /// request can be sent.
        /// </summary>
        public RestApiClient()
        {
            Request = new HttpRequestMessage();
            Parameters = new List<RestParameter>();
        }
        public RestApiClient(string baseUri)
        {
            Request = new HttpRequestMessage();
            BaseUri = baseUri;
            Parameters = new List<RestParameter>();
        }
        #endregion
        #region Methods

        /// <summary>
        /// Sets timeout, proxy, user and headers
        /// </summary>
        private void Initialize()
        {
            // Lazy creation. Priority is proxy with credentials, then proxy by URL only, then
            // cookie handler without a proxy, else the default client from the helper.
            if (_httpClient == null)
            {

                _httpClient = HttpClientUtils.CreateProxyHttpClientWithCertPath(null, "");
                // When ProxyInfo exists but has neither User nor Url, the default client created
                // just above is kept and cookies are not enabled.
                if (ProxyInfo != null)
                {
                    if (!string.IsNullOrWhiteSpace(ProxyInfo?.User))
                    {
                        NetworkCredential proxyCredentials = new NetworkCredential(ProxyInfo?.User, ProxyInfo?.Password, ProxyInfo?.Domain);
                        WebProxy proxyObject = new WebProxy(ProxyInfo?.Url, ProxyInfo.ByPassOnLocal, new string[] { }, proxyCredentials);
                        _httpClient = GetClientWithProxyHandler(proxyObject, KeepCookies);
                    }
                    else if (!string.IsNullOrWhiteSpace(ProxyInfo?.Url))
                    {
                        WebProxy proxyObject = new WebProxy(ProxyInfo.Url, ProxyInfo.ByPassOnLocal);
                        _httpClient = GetClientWithProxyHandler(proxyObject, KeepCookies);
                    }
                }
                else if (KeepCookies)
                {
                    _httpClient = GetClientWithHandler(KeepCookies);
                }

                if (Timeout > 0)
                {
                    _httpClient.Timeout = TimeSpan.FromSeconds(Timeout);
                }
            }


            // A fresh message each time, because an HttpRequestMessage cannot be sent twice by
            // HttpClient.
            Request = new HttpRequestMessage();


            // Url is built only when it is empty; TempBaseUri wins over BaseUri. For example, base
            // "api/" and resource "/items" give "api/items".
            if (string.IsNullOrWhiteSpace(Url) && !string.IsNullOrWhiteSpace(this.TempBaseUri))
            {
                Url = UrlCombine(this.TempBaseUri, ResourceUri);
            }
            else if (string.IsNullOrWhiteSpace(Url) && !string.IsNullOrWhiteSpace(BaseUri))
            {
                Url = UrlCombine(BaseUri, ResourceUri);
            }

            // JSON is always requested; an Accept header parameter is added on top of this value,
            // since only headers whose names are already present are removed first.
            Request.Headers.TryAddWithoutValidation("Accept", RestContentTypes.ApplicationJson);


            if (Parameters != null)
            {
                // Collects every named parameter's value for a form-url-encoded body; values that
                // are null stay null.
                Dictionary<string, string> PostData = new Dictionary<string, string>();
                foreach (var param in Parameters)
                {
                    // An existing header with the same name is removed so the parameter's value
                    // replaces it instead of being added to it.
                    if (param.Type == RestParameterType.HttpHeader)
                    {
                        if (Request.Headers.Contains(param.Name))
                        {
                            Request.Headers.Remove(param.Name);
                        }
                        Request.Headers.TryAddWithoutValidation(param.Name, param.Value.ToString());
                    }

                    // The parameter value must be a MultipartFormDataContent, or the cast throws.
                    if (param.Type == RestParameterType.FormData)
                    {
                        MultipartFormDataContent multiPartFormData = (MultipartFormDataContent)param.Value;
                        Request.Content = multiPartFormData;
                    }

                    // Every named parameter, headers included, goes into PostData, and a duplicate name
                    // throws here; AddParameter keeps names unique for named parameters.
                    if (param.Name != null)
                    {
                        PostData.Add(param.Name, param.Value?.ToString());
                    }
                }

                // The query string is appended even when Url was set by the caller; with no query
                // parameters GetQueryString returns null and Url is unchanged.
                if (!string.IsNullOrWhiteSpace(Url))
                {
                    Url += GetQueryString();
                }

                // Body sources are applied in order, and each later one replaces the content: form
                // data, then request body, then binary, then form-url-encoded. Only the first
                // parameter of each body type is used, and its ContentType must be a valid media
                // type or Parse throws.
                if (Parameters.Any(s => s.Type == RestParameterType.RequestBody))
                {
                    RestParameter param = Parameters.FirstOrDefault(s => s.Type == RestParameterType.RequestBody);
                    Request.Content = new StringContent(param.Value.ToString(), Encoding.UTF8);
                    Request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(param.ContentType);
                }

                if (Parameters.Any(s => s.Type == RestParameterType.Binary))
                {
                    RestParameter param = Parameters.FirstOrDefault(s => s.Type == RestParameterType.Binary);
                    Request.Content = param.Value.ToString().GetFileStreamContent();
                    Request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(param.ContentType);
                }

                // Replaces any body set above with the named parameters encoded as a form, headers
                // included.
                if (ContentType == RestContentType.ApplicationFormURLEncoded)
                    Request.Content = new FormUrlEncodedContent(PostData);

            }
            // When Url is still empty, RequestUri is left unset and the send fails unless a caller
            // sets it afterwards, as GetAsync(string) does.
            if (!string.IsNullOrWhiteSpace(Url))
            {
                this.Request.RequestUri = new Uri(Url);
            }

            // Cleared so the next Initialize rebuilds the URL from the base URIs and the current
            // parameters instead of appending another query string.
            Url = string.Empty;

        }

        /// <summary>
        /// Asynchronously invokes a REST end point through GET method and returns its raw response
        /// </summary>
        /// <returns></returns>
        public async Task<HttpResponseMessage> GetAsync()
        {
            // Exceptions are not logged or translated here, unlike the synchronous methods.
            Initialize();
            Request.Method = new HttpMethod(RestMethod.GET.ToString());
            return await (_httpClient.SendAsync(Request)).ConfigureAwait(false);

        }

        /// <summary>
        /// Synchronously invokes a REST end point through GET method and returns its raw response
        /// </summary>
        /// <returns></returns>
        public HttpResponseMessage GetSync()
        {
            try
            {
                Initialize();
                Request.Method = new HttpMethod(RestMethod.GET.ToString());
                // Blocks on the task, so failures arrive wrapped in an AggregateException, which
                // the catch below passes to HTTPMessage.GetException.
                return _httpClient.SendAsync(Request).Result;
            }
            catch (Exception e)
            {
                // The combined exception message is logged before rethrowing, and a timeout
                // becomes a translated exception inside GetException.
                FileHelper.WriteToLogHelper(e.GetCombinedMessageFromExceptions());
                throw HTTPMessage.GetException(e);
            }

        }

        /// <summary>
        /// Asynchronously invokes a REST end point with url through GET method and returns its raw response
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> GetAsync(string url)
        {
            Initialize();
            Request.RequestUri = new Uri(url);
            Request.Method = new HttpMethod(RestMethod.GET.ToString());
            return await (_httpClient.SendAsync(Request)).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the given message as-is without Initialize, so _httpClient must already exist from
        /// an earlier send on this instance.
        /// </summary>
        public async Task<HttpResponseMessage> GetAsync(HttpRequestMessage request)
        {
            Request = request;
            return await (_httpClient.SendAsync(Request)).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously invokes a REST end point through POST method and returns its raw response
        /// </summary>
        /// <returns></returns>
        public async Task<HttpResponseMessage> PostAsync()
        {
            // Awaits without ConfigureAwait(false), so the continuation resumes on the caller's
            // context.
            Initialize();
            Request.Method = new HttpMethod(RestMethod.POST.ToString());

            return await (_httpClient.SendAsync(Request));
        }

        /// <summary>
        /// Synchronously invokes a REST end point through POST method and returns its raw response
        /// </summary>
        /// <returns></returns>
        public HttpResponseMessage PostSync()
        {
            try
            {
                Initialize();
                Request.Method = new HttpMethod(RestMethod.POST.ToString());
                return _httpClient.SendAsync(Request).Result;
            }
            catch (Exception e)
            {
                FileHelper.WriteToLogHelper(e.GetCombinedMessageFromExceptions());
                throw HTTPMessage.GetException(e);
            }

        }

        /// <summary>
        /// Synchronously invokes a REST end point through PATCH method and returns its raw response
        /// </summary>
        /// <returns></returns>
        public HttpResponseMessage PatchSync()
        {
            try
            {
                Initialize();
                Request.Method = new HttpMethod(RestMethod.PATCH.ToString());
                return _httpClient.SendAsync(Request).Result;
            }
            catch (Exception e)
            {
                FileHelper.WriteToLogHelper(e.GetCombinedMessageFromExceptions());
                throw HTTPMessage.GetException(e);
            }

        }

        /// <summary>
        /// Synchronously invokes a REST end point through PUT method and returns its raw response
        /// </summary>
        /// <returns></returns>
        public HttpResponseMessage PutSync()
        {
            try
            {
                Initialize();
                Request.Method = new HttpMethod(RestMethod.PUT.ToString());
                return _httpClient.SendAsync(Request).Result;
            }
            catch (Exception e)
            {
                FileHelper.WriteToLogHelper(e.GetCombinedMessageFromExceptions());
                throw HTTPMessage.GetException(e);
            }
        }

        /// <summary>
        /// Synchronously invokes a REST end point through DELETE method and returns its raw response
        /// </summary>
        /// <returns></returns>
        public HttpResponseMessage DeleteSync()
        {
            try
            {
                Initialize();
                Request.Method = new HttpMethod(RestMethod.DELETE.ToString());
                return _httpClient.SendAsync(Request).Result;
            }
            catch (Exception e)
            {
                FileHelper.WriteToLogHelper(e.GetCombinedMessageFromExceptions());
                throw HTTPMessage.GetException(e);
            }
        }

        /// <summary>
        /// Adds a parameter to request
        /// </summary>
        /// <param name="parameter"></param>
        public void AddParameter(RestParameter parameter)
        {
            // When the list is null the parameter is dropped silently.
            if (Parameters == null)
            {
                return;
            }

            // A named parameter replaces every existing one with the same name (ordinal,
            // case-sensitive); unnamed parameters are always appended.
            if (!string.IsNullOrWhiteSpace(parameter.Name))
            {
                Parameters.RemoveAll(s => parameter.Name.Equals(s.Name));
            }

            Parameters.Add(parameter);
        }

        /// <summary>
        /// Add multiple parameters
        /// </summary>
        /// <param name="parameters"></param>
        public void AddParameters(List<RestParameter> parameters)
        {
            // Applies the same replace-by-name rule as AddParameter to each item in turn, so a
            // later item in the list wins over an earlier one with the same name.
            if (parameters == null)
            {
                return;
            }

            foreach (var parameter in parameters)
            {
                if (!string.IsNullOrWhiteSpace(parameter.Name))
                {
                    Parameters.RemoveAll(s => parameter.Name.Equals(s.Name));
                }

                Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Removes a parameter from request
        /// </summary>
        /// <param name="paramName"></param>
        public void RemoveParameter(string paramName)
        {
            if (Parameters == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(paramName))
            {
                return;
            }

            Parameters.RemoveAll(s => paramName.Equals(s.Name));
        }

        /// <summary>
        /// Remove multiple parameters
        /// </summary>
        /// <param name="parameters"></param>
        public void RemoveParameters(List<RestParameter> parameters)
        {
            if (parameters == null)
            {
                return;
            }

            foreach (var parameter in parameters)
            {
                // string.Equals treats two nulls as equal, so an unnamed parameter in the list
                // removes every unnamed parameter, bodies included.
                Parameters.RemoveAll(s => string.Equals(s.Name, parameter.Name));
            }
        }

        /// <summary>
        /// Return query string from parameters
        /// </summary>
        /// <param name="prefixQuestionMark">Prefix question mark before the query.</param>
        /// <returns></returns>
        public string GetQueryString(bool prefixQuestionMark = true)
        {
            // A NameValueCollection keeps repeated names, so two query parameters with the same
            // name are both written.
            NameValueCollection data = new NameValueCollection();

            IEnumerable<RestParameter> parameters = this.Parameters.Where(p => p.Type == RestParameterType.QueryString);

            // Where never returns null; the check that matters is the empty case, which returns
            // null rather than an empty string.
            if (parameters == null || parameters.Count() == 0)
            {
                return null;
            }

            foreach (var parameter in parameters)
            {
                data.Add(parameter.Name, parameter.Value?.ToString());
            }
            return data.ToQueryString(false, prefixQuestionMark);
        }


        public static string GetBasicAuth(String userName, String password)
        {
            // Encoding.Default depends on the platform, so non-ASCII credentials may encode
            // differently; for "a" and "b" the text "a:b" gives "Basic YTpi".
            return "Basic " + Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(userName + ":" + password));
        }

        public static string GetBearerAuth(string token)
        {
            return "Bearer " + token;
        }

        /// <summary>
        /// Add Basic auth header to request
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        public static RestParameter GetBasicAuthParam(String userName, String password)
        {
            var param = new RestParameter();

            string basicAuth = GetBasicAuth(userName, password);
            param.Name = "Authorization";
            param.Type = RestParameterType.HttpHeader;
            param.Value = basicAuth;
            return param;
        }

        /// <summary>
        /// The key becomes the header name, so it also replaces any parameter of the same name when
        /// added.
        /// </summary>
        public static RestParameter GetAPIKeyAuthParam(string key, string value)
        {
            RestParameter param = new RestParameter() { Name = key, Type = RestParameterType.HttpHeader, Value = value };
            return param;
        }

        public static RestParameter GetOAuth2Param(string token)
        {
            var param = new RestParameter();

            string basicAuth = GetBasicAuth("Bearer", token);
            param.Name = "Authorization";
            param.Type = RestParameterType.HttpHeader;
            param.Value = basicAuth;
            return param;
        }

        /// <summary>
        /// Gives an Authorization header of "Bearer " followed by the raw token.
        /// </summary>
        public static RestParameter GetBearerAuthParam(string token)
        {
            var param = new RestParameter();

            string basicAuth = GetBearerAuth(token);
            param.Name = "Authorization";
            param.Type = RestParameterType.HttpHeader;
            param.Value = basicAuth;
            return param;
        }

        /// <summary>
        /// With cookies kept, the shared handler is reconfigured with the proxy and cookie jar;
        /// otherwise the helper builds a proxy client that has no access to this instance's
        /// cookies.
        /// </summary>
        private HttpClient GetClientWithProxyHandler(WebProxy webProxy, bool keepCookies = false)
        {
            if (keepCookies)
            {
                this.handler.Proxy = webProxy;
                this.handler.UseProxy = true;
                this.handler.CookieContainer = this.cookies;
                return new HttpClient(this.handler);
            }
            // The empty string is passed as the certificate path argument, as in the other calls
            // to this helper.
            return HttpClientUtils.CreateProxyHttpClientWithCertPath(webProxy, "");
        }

        /// <summary>
        /// Used only when there is no proxy; sets the cookie jar on the shared handler.
        /// </summary>
        private HttpClient GetClientWithHandler(bool keepCookies)
        {
            if (keepCookies)
            {
                this.handler.CookieContainer = this.cookies;
                return new HttpClient(this.handler);
            }
            return HttpClientUtils.CreateProxyHttpClientWithCertPath(null, "");
        }

        /// <summary>
        /// Combines URL's without errors. Optimized for Rest calls
        /// </summary>
        /// <param name="url1">The first URL.</param>
        /// <param name="url2">The second URL.</param>
        public static string UrlCombine(string url1, string url2)
        {
            // IsNullOrWhiteSpace already covers the zero-length case, so a blank first part
            // returns the second part unchanged, and the reverse holds below.
            if (string.IsNullOrWhiteSpace(url1) || url1.Length == 0)
            {
                return url2;
            }

            if (string.IsNullOrWhiteSpace(url2) || url2.Length == 0)
            {
                return url1;
            }

            // All trailing and leading slashes and backslashes are removed before joining with one
            // "/"; "api//" and "\\items" give "api/items".
            url1 = url1.TrimEnd('/', '\\');
            url2 = url2.TrimStart('/', '\\');

            return string.Format("{0}/{1}", url1, url2);
        }

        /// <summary>
        /// Prefixes a subdomain to the host portion of the url. eg. geometry.example.com becomes www.geometry.example.com
        /// </summary>
        /// <param name="url"></param>
        /// <param name="subdomain"></param>
        /// <returns></returns>
        public static string PrefixSubdomain(string url, string subdomain)
        {
            // UriBuilder accepts a URL without a scheme and assumes http, so "a.com" with "www"
            // comes back with an http scheme.
            var uriBuilder = new UriBuilder(url);
            uriBuilder.Host = subdomain + "." + uriBuilder.Host;

            // Uri.ToString normalizes the result, so an empty path comes back as "/" and the
            // output may differ in form from the input.
            return uriBuilder.Uri.ToString();
        }

        /// <summary>
        ///  Removes the query param part from URI
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string RemoveQueryParam(string url)
        {
            // Throws UriFormatException for a relative or malformed URL.
            Uri inputUri = new Uri(url);
            if (string.IsNullOrEmpty(inputUri.Query))
            {
                return inputUri.AbsoluteUri;
            }
            // Query includes the leading "?", so removing it leaves the scheme, host, path and any
            // fragment.
            return inputUri.AbsoluteUri.Replace(inputUri.Query, string.Empty);
        }

        /// <summary>
        /// Removes the query param part from URI
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static string RemoveQueryParam(Uri uri)
        {
            // Same as the string overload, but the caller supplies an already parsed absolute Uri.
            if (string.IsNullOrEmpty(uri.Query))
            {
                return uri.AbsoluteUri;
            }
            return uri.AbsoluteUri.Replace(uri.Query, string.Empty);
        }

        public static NameValueCollection GetQueryParams(Uri uri)
        {
            // ParseQueryString skips the leading "?" and URL-decodes names and values; an empty
            // query gives an empty collection.
            return HttpUtility.ParseQueryString(uri.Query);
        }
        #endregion



    }
    #endregion

    #region PostContent
    /// <summary>
    /// Holds a target URL and its parameter list together; the constructor gives an empty list.
    /// </summary>
    public class PostContent
    {
        public string url;

        public List<RestParameter> Parameters;

        public PostContent()
        {
            Parameters = new List<RestParameter>();
        }
    }
    #endregion

    #region Rest Parameters and Result
    /// <summary>
    /// Media type strings used for headers and for the JSON check below.
    /// </summary>
    public static class RestContentTypes
    {
        public const string ApplicationJson = "application/json";
        public const string ApplicationJsonUtf8 = "application/json; charset=utf-8";
        public const string MultipartFormData = "multipart/form-data";
        public const string ApplicationFormURLEncoded = "application/x-www-form-urlencoded";

        public static bool IsJSON(string contentType)
        {
            // Exact ordinal match, so "application/json;charset=utf-8" without the space or any
            // change of case returns false.
            if (ApplicationJson.Equals(contentType) || ApplicationJsonUtf8.Equals(contentType))
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// One request input whose Type decides where Initialize places it: header, query string, form
    /// field, request body, binary file or multipart form.
    /// </summary>
    public class RestParameter
    {
        public string Name { get; set; }
        /// <summary>
        /// Its use depends on Type: a string for headers and query values, a
        /// MultipartFormDataContent for form data, and a file path string for binary content.
        /// </summary>
        public object Value { get; set; }
        public RestParameterType Type { get; set; }

        public string ContentType { get; set; }

        /// <summary>
        /// Writes Name and Value joined by "=" with no URL encoding; a null value leaves the part
        /// after "=" empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}={1}", this.Name, this.Value);
        }

        public string Extension { get; set; }

        public string Path { get; set; }
    }

    #endregion

    #region HTTPMessages


    public class HTTPMessage
    {
        /// <summary>
        /// Translated once when the class is first used, then passed through Tr again at the moment
        /// it is thrown.
        /// </summary>
        public static readonly string Timeout = "Http client has timeout.".Translate(false);

        /// <summary>
        /// Checks only the direct inner exceptions of an AggregateException; when one is a
        /// TaskCanceledException it throws a new Exception with the timeout text, so the caller's
        /// own throw is never reached.
        /// </summary>
        public static Exception GetException(Exception ex)
        {
            if (ex is AggregateException)
            {
                foreach (var innerEx in (ex as AggregateException).InnerExceptions)
                {
                    if (innerEx is TaskCanceledException)
                    {
                        throw new Exception(Timeout.Tr());
                    }
                }
            }
            // Anything that is not a timeout, including exceptions that are not aggregates, comes
            // back as the same object for the caller to rethrow.
            return ex;
        }
    }

    #endregion
}
