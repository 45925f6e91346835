using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using AlfaCore.Rest.v2;

namespace AlfaCore
{
    /// <summary>
    /// HTTP client for calls to external services and REST servers. It keeps the proxy, the
    /// client certificate, the extra headers and the timeout; every call opens its own
    /// connection with these settings and closes it again, so nothing carries over between
    /// calls but the settings. An answer with an error status throws an AlfaSystemException that
    /// names the status and carries the answer's text.
    /// </summary>
    public class AlfaHttpClient
    {
        public const string DEFAULT_USERAGENT = "Mozilla/5.0 (compatible; Briritor)";

        private readonly AlfaHttpProxy proxy;
        private readonly string certificatePath;
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public AlfaHttpClient()
            : this(null, "")
        {
        }

        /// <summary>
        /// aProxy null or with an empty Url means a direct connection; aCertificatePath, when it
        /// names a file, is the client certificate sent to the server.
        /// </summary>
        public AlfaHttpClient(AlfaHttpProxy aProxy, string aCertificatePath)
        {
            proxy = aProxy;
            certificatePath = aCertificatePath ?? "";
        }

        /// <summary>
        /// Timeout of a call in seconds; 0 or less waits without limit.
        /// </summary>
        public int Timeout { get; set; } = 100;

        /// <summary>
        /// Removes the extra headers added with AddHeader.
        /// </summary>
        public void ClearHeader()
        {
            headers.Clear();
        }

        /// <summary>
        /// A header sent with every following call; a second value for the same name replaces
        /// the first.
        /// </summary>
        public void AddHeader(string aName, string aValue)
        {
            if (!string.IsNullOrEmpty(aName))
                headers[aName] = aValue ?? "";
        }

        /// <summary>
        /// The request message of a call described by anAhcr. It has no body, so its ContentType
        /// is sent as the type of answer the call accepts.
        /// </summary>
        public HttpRequestMessage CreateRequest(AlfaHttpClientRequest anAhcr)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(anAhcr.Method ?? "GET"), anAhcr.Url);
            SetHeaders(request, "", anAhcr.Authorization, default(KeyValuePair<string, string>), anAhcr.AcceptEncoding,
                anAhcr.UserAgent, anAhcr.SetReferer ? anAhcr.Server : "");
            if (!string.IsNullOrEmpty(anAhcr.ContentType))
                request.Headers.TryAddWithoutValidation("Accept", anAhcr.ContentType);
            return request;
        }

        /// <summary>
        /// Sends aRequest and gives the answer's text.
        /// </summary>
        public async Task<string> MakeRequest(HttpRequestMessage aRequest)
        {
            using (HttpClient client = CreateClient(true))
            using (HttpResponseMessage response = await client.SendAsync(aRequest).ConfigureAwait(false))
            {
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                CheckStatus(response, text);
                return text;
            }
        }

        /// <summary>
        /// Calls anUrl as reqInfo describes it (verb, headers, form data or reqContent as body,
        /// upload files) and gives the answer's text, or, when headerToReturn names a header, that
        /// header's value from the answer ("" when it is missing). bUnzip decompresses gzip and
        /// deflate answers; bThrowOnError makes an error status throw, otherwise the error text is
        /// given back like an answer.
        /// </summary>
        public string MakeRequest(string anUrl, RestClientMethodInfo reqInfo, string reqContent, bool bUnzip, string headerToReturn, string aUserAgent, bool bThrowOnError)
        {
            using (HttpClient client = CreateClient(bUnzip))
            using (HttpRequestMessage request = BuildRequest(anUrl, reqInfo.MethodType.ToString(), reqContent, reqInfo.ContentType,
                reqInfo.FormData, reqInfo.UploadFiles))
            {
                SetHeaders(request, reqInfo.Accept, reqInfo.Authorization, reqInfo.AuthorizationKeyValuePair, reqInfo.AcceptEncoding,
                    string.IsNullOrEmpty(reqInfo.UserAgent) ? aUserAgent : reqInfo.UserAgent, "");
                using (HttpResponseMessage response = client.SendAsync(request).ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    string text = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    if (bThrowOnError)
                        CheckStatus(response, text);
                    if (!string.IsNullOrEmpty(headerToReturn))
                        return GetHeader(response, headerToReturn);
                    return text;
                }
            }
        }

        /// <summary>Gets anUrl and gives the answer's text; an error status throws.</summary>
        public string MakeRequest(string anUrl)
        {
            return MakeRequest(anUrl, AlfaHttpVerb.GET);
        }

        /// <summary>
        /// Calls anUrl with aVerb and no body and gives the answer's text; an error status throws.
        /// </summary>
        public string MakeRequest(string anUrl, AlfaHttpVerb aVerb)
        {
            return MakeRequest(anUrl, aVerb, new HttpStatusCode[0]);
        }

        /// <summary>
        /// As MakeRequest(anUrl, aVerb); an error status listed in anAcceptedStatuses gives its
        /// answer's text instead of throwing.
        /// </summary>
        public string MakeRequest(string anUrl, AlfaHttpVerb aVerb, HttpStatusCode[] anAcceptedStatuses)
        {
            using (HttpClient client = CreateClient(true))
            using (HttpRequestMessage request = BuildRequest(anUrl, aVerb.ToString(), null, null, null, null))
            {
                SetHeaders(request, "", "", default(KeyValuePair<string, string>), "", DEFAULT_USERAGENT, "");
                using (HttpResponseMessage response = client.SendAsync(request).ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    string text = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    if (anAcceptedStatuses == null || Array.IndexOf(anAcceptedStatuses, response.StatusCode) < 0)
                        CheckStatus(response, text);
                    return text;
                }
            }
        }

        /// <summary>
        /// Calls anUrl with aVerb and no body and gives the answer itself, its body read, for the
        /// caller to take the content as a stream; an error status throws.
        /// </summary>
        public async Task<HttpResponseMessage> GetResponse(string anUrl, AlfaHttpVerb aVerb)
        {
            using (HttpClient client = CreateClient(true))
            using (HttpRequestMessage request = BuildRequest(anUrl, aVerb.ToString(), null, null, null, null))
            {
                SetHeaders(request, "", "", default(KeyValuePair<string, string>), "", DEFAULT_USERAGENT, "");
                HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    CheckStatus(response, await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                return response;
            }
        }

        /// <summary>
        /// Calls anUrl and gives a text answer (text, JSON, XML) as string and any other answer
        /// (files, images) as byte[]. aService is sent as Referer when given.
        /// </summary>
        public object MakeRequestForData(string anUrl, string aMethod, string aService, string reqContent, string aContentType,
            string anAuthorization, string anAcceptEncoding, List<string> uploadFiles, string aUserAgent)
        {
            using (HttpClient client = CreateClient(true))
            using (HttpRequestMessage request = BuildRequest(anUrl, aMethod, reqContent, aContentType, null, uploadFiles))
            {
                SetHeaders(request, "", anAuthorization, default(KeyValuePair<string, string>), anAcceptEncoding, aUserAgent, aService);
                using (HttpResponseMessage response = client.SendAsync(request).ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    byte[] data = response.Content.ReadAsByteArrayAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    MediaTypeHeaderValue mediaType = response.Content.Headers.ContentType;
                    bool bText = mediaType == null || IsTextMediaType(mediaType.MediaType);
                    if (!response.IsSuccessStatusCode)
                        CheckStatus(response, bText ? DecodeText(data, mediaType) : "");
                    if (bText)
                        return DecodeText(data, mediaType);
                    return data;
                }
            }
        }

        private HttpClient CreateClient(bool bUnzip)
        {
            HttpClientHandler handler = new HttpClientHandler();
            handler.AutomaticDecompression = bUnzip ? DecompressionMethods.GZip | DecompressionMethods.Deflate : DecompressionMethods.None;
            if (proxy != null && !string.IsNullOrWhiteSpace(proxy.Url))
            {
                WebProxy webProxy = new WebProxy(new Uri(proxy.Url), proxy.Bypassonlocal);
                if (!string.IsNullOrEmpty(proxy.User))
                    webProxy.Credentials = new NetworkCredential(proxy.User, proxy.Psw, proxy.Domain);
                handler.Proxy = webProxy;
                handler.UseProxy = true;
            }
            if (!string.IsNullOrWhiteSpace(certificatePath) && File.Exists(certificatePath))
            {
                handler.ClientCertificateOptions = ClientCertificateOption.Manual;
                handler.ClientCertificates.Add(new X509Certificate2(certificatePath));
            }
            HttpClient client = new HttpClient(handler, true);
            client.Timeout = Timeout > 0 ? TimeSpan.FromSeconds(Timeout) : System.Threading.Timeout.InfiniteTimeSpan;
            return client;
        }

        /// <summary>
        /// Form data goes as form-encoded body, otherwise reqContent with aContentType; upload
        /// files turn the body into a multipart body with the files after it. GET and HEAD send
        /// no body.
        /// </summary>
        private static HttpRequestMessage BuildRequest(string anUrl, string aMethod, string reqContent, string aContentType,
            Dictionary<string, string> formData, List<string> uploadFiles)
        {
            HttpMethod method = new HttpMethod(string.IsNullOrEmpty(aMethod) ? "GET" : aMethod.ToUpperInvariant());
            HttpRequestMessage request = new HttpRequestMessage(method, anUrl);
            if (method == HttpMethod.Get || method == HttpMethod.Head)
                return request;

            HttpContent body = null;
            if (formData != null && formData.Count > 0)
            {
                body = new FormUrlEncodedContent(formData);
            }
            else if (!string.IsNullOrEmpty(reqContent))
            {
                body = new StringContent(reqContent, Encoding.UTF8);
                MediaTypeHeaderValue mediaType;
                if (!string.IsNullOrEmpty(aContentType) && MediaTypeHeaderValue.TryParse(aContentType, out mediaType))
                {
                    if (string.IsNullOrEmpty(mediaType.CharSet))
                        mediaType.CharSet = "utf-8";
                    body.Headers.ContentType = mediaType;
                }
            }

            if (uploadFiles != null && uploadFiles.Count > 0)
            {
                MultipartFormDataContent multi = new MultipartFormDataContent();
                if (body != null)
                    multi.Add(body, "data");
                foreach (string fileName in uploadFiles)
                {
                    ByteArrayContent file = new ByteArrayContent(File.ReadAllBytes(fileName));
                    file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    multi.Add(file, "file", Path.GetFileName(fileName));
                }
                body = multi;
            }
            request.Content = body;
            return request;
        }

        private void SetHeaders(HttpRequestMessage request, string anAccept, string anAuthorization, KeyValuePair<string, string> anAuthPair,
            string anAcceptEncoding, string aUserAgent, string aReferer)
        {
            if (!string.IsNullOrEmpty(anAccept))
                request.Headers.TryAddWithoutValidation("Accept", anAccept);
            if (!string.IsNullOrEmpty(anAuthPair.Key))
                request.Headers.Authorization = new AuthenticationHeaderValue(anAuthPair.Key, anAuthPair.Value);
            else if (!string.IsNullOrWhiteSpace(anAuthorization))
                request.Headers.TryAddWithoutValidation("Authorization", anAuthorization);
            if (!string.IsNullOrEmpty(anAcceptEncoding))
                request.Headers.TryAddWithoutValidation("Accept-Encoding", anAcceptEncoding);
            request.Headers.TryAddWithoutValidation("User-Agent", string.IsNullOrEmpty(aUserAgent) ? DEFAULT_USERAGENT : aUserAgent);
            if (!string.IsNullOrEmpty(aReferer))
                request.Headers.TryAddWithoutValidation("Referer", aReferer);
            foreach (KeyValuePair<string, string> header in headers)
            {
                // Content headers (Content-Type ...) can only stand on the body.
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                {
                    request.Content.Headers.Remove(header.Key);
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
        }

        private static void CheckStatus(HttpResponseMessage response, string aText)
        {
            if (response.IsSuccessStatusCode)
                return;
            string msg = string.Format(Tr.Translate("The server answered with status {0} ({1})."), (int)response.StatusCode, response.ReasonPhrase);
            if (!string.IsNullOrWhiteSpace(aText))
                msg += " " + aText;
            throw new AlfaSystemException(msg);
        }

        private static string GetHeader(HttpResponseMessage response, string aName)
        {
            IEnumerable<string> values;
            if (response.Headers.TryGetValues(aName, out values) || response.Content.Headers.TryGetValues(aName, out values))
                return string.Join(",", values);
            return "";
        }

        private static bool IsTextMediaType(string aMediaType)
        {
            if (string.IsNullOrEmpty(aMediaType))
                return true;
            string mt = aMediaType.ToLowerInvariant();
            return mt.StartsWith("text/") || mt.Contains("json") || mt.Contains("xml") || mt == "application/x-www-form-urlencoded";
        }

        private static string DecodeText(byte[] data, MediaTypeHeaderValue aMediaType)
        {
            Encoding enc = Encoding.UTF8;
            if (aMediaType != null && !string.IsNullOrEmpty(aMediaType.CharSet))
            {
                try { enc = Encoding.GetEncoding(aMediaType.CharSet.Trim('"')); }
                catch (ArgumentException) { }
            }
            return enc.GetString(data);
        }
    }
}
