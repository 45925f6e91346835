/*
 * Sends prepared AWS requests either synchronously through HttpWebRequest or asynchronously
 * through HttpClient, and both paths run the same steps in the same order. They load the optional
 * extra trusted certificate, build the URI and body, sign the headers, and then apply the proxy,
 * the certificate callback and the headers before sending. The URI and body are built first
 * because the signature covers the query string, the host and the hash of the body. A failed call
 * goes through TranslateWebException or the non-success branch of the async path. Both of these
 * read an error code and message from an XML or JSON body, or from the x-amzn-ErrorType header,
 * and CreateServiceException turns them into an exception type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests;
using Briritor.Extensions.AWS.Exceptions;
using Briritor.Extensions.AWS.Helpers;
using Briritor.Extensions.Helpers;
using Newtonsoft.Json.Linq;

namespace Briritor.Extensions.AWS.Clients
{
    /// <summary>
    /// Base of the service clients. It holds the credentials and the region, signs each prepared
    /// request with Signature Version 4 and sends it. A service error comes back as one of the AWS
    /// exceptions, with the error code and message of the response in its message.
    /// </summary>
    public abstract class ServiceClient
    {
        /// <summary>
        /// The algorithm name appears twice, as the first line of the string to sign and as the
        /// prefix of the Authorization header.
        /// </summary>
        private const string SIGNING_ALGORITHM = "AWS4-HMAC-SHA256";
        /// <summary>
        /// This is the basic ISO 8601 timestamp with a literal T and Z; it is correct only because
        /// GetSignedHeaders formats DateTime.UtcNow with it.
        /// </summary>
        private const string AMZ_DATE_FORMAT = "yyyyMMdd'T'HHmmss'Z'";
        /// <summary>
        /// The date stamp is the first part of the credential scope and an input to the signing
        /// key, so it has to match the date inside x-amz-date.
        /// </summary>
        private const string DATE_STAMP_FORMAT = "yyyyMMdd";
        /// <summary>
        /// Used only for form-encoded bodies whose request brings no content-type header of its
        /// own.
        /// </summary>
        private const string FORM_CONTENTTYPE = "application/x-www-form-urlencoded; charset=utf-8";

        private readonly Credentials _credentials;
        /// <summary>
        /// Set only in the constructor, so every request of a client is signed for the same region.
        /// </summary>
        private string _region;

        protected ServiceClient(string accessKey, string secretKey, string region)
        {
            _credentials = new Credentials { AccessKey = accessKey, SecretKey = secretKey };
            // A null or empty region falls back to the default region instead of producing a scope
            // with an empty region part.
            _region = string.IsNullOrEmpty(region) ? Constants.DEFAULT_REGION : region;
        }

        /// <summary>
        /// For the global services (IAM, Route53, ...) and calls that need no region: the client
        /// signs for the default region.
        /// </summary>
        protected ServiceClient(string accessKey, string secretKey)
            : this(accessKey, secretKey, Constants.DEFAULT_REGION)
        {
        }

        /// <summary>
        /// The region every request of this client is set up and signed for.
        /// </summary>
        public string Region
        {
            get { return _region; }
        }

        /// <summary>
        /// Proxy to send the requests through; null keeps the system default.
        /// </summary>
        public ProxyDetail Proxy { get; set; }

        /// <summary>
        /// Certificate file of a server (or of the CA of a proxy) to trust besides the certificates
        /// the system trusts; null or empty uses the system's check only.
        /// </summary>
        public string ServerCertificatePath { get; set; }

        /// <summary>
        /// Signs and sends a request that SetupRequest has prepared. The caller owns the response
        /// and must dispose of it.
        /// </summary>
        protected IHttpWebResponse ExecuteServiceCall(ServiceActionRequest request)
        {
            // The certificate is loaded again on each call, so a changed ServerCertificatePath
            // applies to the next call, and an unreadable file fails with CertificateException
            // before any network traffic.
            X509Certificate2 trustedCertificate = LoadServerCertificate();
            Uri uri = GetRequestUri(request);
            byte[] body = GetRequestBody(request);
            // Signing runs after the URI and body are final, because the canonical request hashes
            // the query of this exact uri and this exact body.
            IDictionary<string, string> headers = GetSignedHeaders(request, uri, body);

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);
            if (trustedCertificate != null)
            {
                // The callback is set on this request only when a certificate is configured;
                // otherwise the system's own validation stays in force.
                webRequest.ServerCertificateValidationCallback =
                    (sender, certificate, chain, errors) => IsServerCertificateTrusted(trustedCertificate, certificate, chain, errors);
            }

            IHttpWebRequest httpRequest = new HttpWebRequestWrapper(webRequest);
            httpRequest.Method = request.HttpMethod.ToString();
            IWebProxy proxy = CreateWebProxy();
            if (proxy != null)
            {
                httpRequest.Proxy = proxy;
            }

            foreach (KeyValuePair<string, string> header in headers)
            {
                // The signed host value is host plus any non-default port, which is what
                // HttpWebRequest derives from the URI by itself; Host is a restricted header that
                // the Headers collection does not accept.
                if (header.Key.Equals("host", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // Content-Type is also a restricted header on HttpWebRequest, so it has to go
                // through the ContentType property.
                if (header.Key.Equals("content-type", StringComparison.OrdinalIgnoreCase))
                {
                    httpRequest.ContentType = header.Value;
                }
                else
                {
                    // This branch carries x-amz-date, x-amz-content-sha256, authorization and any
                    // headers of the request's own.
                    httpRequest.Headers[header.Key] = header.Value;
                }
            }

            try
            {
                // A POST gets a Content-Length even with an empty body. A GET writes a body only
                // when the request has Content, and that content is what the signature hashed.
                if (request.HttpMethod == HttpVerb.POST || body.Length > 0)
                {
                    httpRequest.ContentLength = body.Length;
                    using (Stream requestStream = httpRequest.GetRequestStream)
                    {
                        requestStream.Write(body, 0, body.Length);
                    }
                }

                // The caller owns this response, and a WebException thrown while writing or
                // receiving is translated below with the original kept as inner exception.
                return httpRequest.GetResponse;
            }
            catch (WebException e)
            {
                throw TranslateWebException(e, request.ResponseType);
            }
        }

        /// <summary>
        /// Signs and sends a request that SetupRequest has prepared and returns the body of the
        /// response as text.
        /// </summary>
        protected async Task<string> ExecuteServiceCallAsync(ServiceActionRequest request)
        {
            X509Certificate2 trustedCertificate = LoadServerCertificate();
            Uri uri = GetRequestUri(request);
            byte[] body = GetRequestBody(request);
            IDictionary<string, string> headers = GetSignedHeaders(request, uri, body);

            // A new handler and HttpClient are made for each call and disposed with the using
            // block below, so proxy and certificate settings never carry over between calls.
            HttpClientHandler handler = new HttpClientHandler();
            IWebProxy proxy = CreateWebProxy();
            if (proxy != null)
            {
                handler.Proxy = proxy;
                // UseProxy is set explicitly so the configured proxy is used instead of the system
                // default.
                handler.UseProxy = true;
            }
            if (trustedCertificate != null)
            {
                handler.ServerCertificateCustomValidationCallback =
                    (message, certificate, chain, errors) => IsServerCertificateTrusted(trustedCertificate, certificate, chain, errors);
            }

            using (HttpClient httpClient = new HttpClient(handler))
            using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(request.HttpMethod.ToString()), uri))
            {
                // HttpClient keeps Content-Type on the content rather than on the request, so the
                // value is held here until content exists to carry it.
                string contentType = null;
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (header.Key.Equals("host", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (header.Key.Equals("content-type", StringComparison.OrdinalIgnoreCase))
                    {
                        contentType = header.Value;
                    }
                    else
                    {
                        // TryAddWithoutValidation adds values such as the Authorization header as
                        // they are, without HttpClient parsing or rejecting them.
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }

                // This is the same rule as the sync path, so both send the body that was hashed.
                if (request.HttpMethod == HttpVerb.POST || body.Length > 0)
                {
                    message.Content = new ByteArrayContent(body);
                    // With no signed content-type, for example a POST that sends its parameters in
                    // the query, the body goes out without a Content-Type header, which matches
                    // what was signed.
                    if (contentType != null)
                    {
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                }

                HttpResponseMessage response;
                try
                {
                    response = await httpClient.SendAsync(message).ConfigureAwait(false);
                }
                catch (HttpRequestException e)
                {
                    // When the handler reports the failure through an inner WebException, it is
                    // mapped exactly as in the sync path; any other failure becomes a plain
                    // AWSServiceException carrying the message.
                    WebException webException = e.InnerException as WebException;
                    if (webException != null)
                    {
                        throw TranslateWebException(webException, request.ResponseType);
                    }
                    throw new AWSServiceException(e.Message, e);
                }

                using (response)
                {
                    // The body is read before the status is checked, because the error code and
                    // message are parsed from it.
                    string responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        IEnumerable<string> errorTypes;
                        // Only the first x-amzn-ErrorType value is taken, and ReadErrorData uses
                        // it only when the body gives no code.
                        string errorType = response.Headers.TryGetValues("x-amzn-ErrorType", out errorTypes) ? errorTypes.FirstOrDefault() : null;
                        // Nothing is passed as inner exception because this error comes from a
                        // response status, not from a thrown exception.
                        throw CreateServiceException(ReadErrorData(responseBody, request.ResponseType, errorType), null);
                    }
                    return responseBody;
                }
            }
        }

        /// <summary>
        /// The endpoint of the request with its parameters as query string, for GET requests and
        /// for requests that ask for query parameters. The parameters are sorted as the signature
        /// needs them.
        /// </summary>
        private static Uri GetRequestUri(ServiceActionRequest request)
        {
            // A request that has not been set up has no Endpoint, so the call stops here before
            // any signing.
            if (request.Endpoint == null)
            {
                throw new InvalidOperationException("SetupRequest must run before the request is sent.");
            }
            if (!SendsParametersInQuery(request))
            {
                return request.Endpoint;
            }

            // Parameters already in the endpoint's query are kept, and a request parameter with
            // the same key replaces the endpoint's value.
            IDictionary<string, string> queryParameters = GetEndpointQueryParameters(request.Endpoint);
            foreach (KeyValuePair<string, string> parameter in request.Parameters)
            {
                queryParameters[parameter.Key] = parameter.Value;
            }
            // With no parameters on either side, the endpoint is returned unchanged and the
            // canonical query is empty.
            if (queryParameters.Count == 0)
            {
                return request.Endpoint;
            }

            UriBuilder builder = new UriBuilder(request.Endpoint);
            // GetSignedHeaders reads the query back from the returned Uri, so the query that is
            // signed and the query that is sent come from the same object.
            builder.Query = SigningHelper.GetParametersAsString(queryParameters);
            return builder.Uri;
        }

        private static bool SendsParametersInQuery(ServiceActionRequest request)
        {
            // A request with Content always puts its parameters in the query, because its body is
            // taken by the content.
            return request.UseQueryParameters || request.HttpMethod == HttpVerb.GET || request.Content != null;
        }

        private static IDictionary<string, string> GetEndpointQueryParameters(Uri endpoint)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            // Example: "?a=1&&b" yields a="1" and b="" after the empty pair between the ampersands
            // is skipped.
            string query = endpoint.Query.TrimStart('?');
            if (query.Length == 0)
            {
                return parameters;
            }
            foreach (string pair in query.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int separator = pair.IndexOf('=');
                // A pair without '=' becomes a key with an empty value, and '+' is turned into a
                // space only in values.
                string key = Uri.UnescapeDataString(separator < 0 ? pair : pair.Substring(0, separator));
                string value = separator < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(separator + 1).Replace('+', ' '));
                // A repeated key keeps its last value.
                parameters[key] = value;
            }
            return parameters;
        }

        /// <summary>
        /// The content the request carries; a POST without content sends its parameters as a
        /// form.
        /// </summary>
        private static byte[] GetRequestBody(ServiceActionRequest request)
        {
            // Content takes priority over the parameters; the parameters then travel in the query,
            // as SendsParametersInQuery requires.
            if (request.Content != null)
            {
                return request.Content;
            }
            if (!SendsParametersInQuery(request))
            {
                // This is the form branch: a POST without Content and without query parameters
                // sends its parameters encoded as the body.
                return Encoding.UTF8.GetBytes(SigningHelper.GetParametersAsString(request.Parameters));
            }
            // The empty body still gets hashed, and the signature covers the SHA-256 of zero
            // bytes.
            return new byte[0];
        }

        /// <summary>
        /// All headers the request is sent with, the Authorization header of Signature Version 4
        /// among them. The header names are lowercase and sorted, as the signature needs them.
        /// </summary>
        private IDictionary<string, string> GetSignedHeaders(ServiceActionRequest request, Uri uri, byte[] body)
        {
            // One timestamp feeds both x-amz-date and the scope date, so the two cannot disagree
            // across midnight.
            DateTime now = DateTime.UtcNow;
            string amzDate = now.ToString(AMZ_DATE_FORMAT, CultureInfo.InvariantCulture);
            string dateStamp = now.ToString(DATE_STAMP_FORMAT, CultureInfo.InvariantCulture);
            // The same hash goes into x-amz-content-sha256 and onto the last line of the canonical
            // request.
            string payloadHash = SigningHelper.ByteToHex(SigningHelper.ComputeSHA256Hash(body), true);

            // Ordinal sorting of the lowercased names gives the header order the canonical request
            // needs, and request headers that differ only in case collapse into one, the last one
            // winning.
            SortedDictionary<string, string> headers = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, string> header in request.Headers)
            {
                headers[header.Key.ToLowerInvariant()] = header.Value;
            }
            // The condition mirrors the form branch of GetRequestBody, so only form bodies are
            // given the form content type.
            if (!headers.ContainsKey("content-type") && request.Content == null && !SendsParametersInQuery(request))
            {
                headers["content-type"] = FORM_CONTENTTYPE;
            }
            // The port is added only when it is not the scheme's default; for example, port 8443
            // over https gives "host:8443", while port 443 gives just the host.
            headers["host"] = uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port.ToString(CultureInfo.InvariantCulture);
            // These two headers are always overwritten, so values supplied by the request cannot
            // change what is signed.
            headers["x-amz-date"] = amzDate;
            headers["x-amz-content-sha256"] = payloadHash;

            // For a form POST with no extra headers, this yields
            // "content-type;host;x-amz-content-sha256;x-amz-date".
            string signedHeaders = string.Join(";", headers.Keys);
            StringBuilder canonicalHeaders = new StringBuilder();
            foreach (KeyValuePair<string, string> header in headers)
            {
                // Each value is trimmed and a null value becomes empty, so every header takes one
                // "name:value" line.
                canonicalHeaders.Append(header.Key).Append(':').Append((header.Value ?? string.Empty).Trim()).Append('\n');
            }

            // The canonical request has six lines: method, encoded path, query, header lines
            // (ending in a newline), signed header names and payload hash.
            string canonicalRequest = string.Join("\n",
                request.HttpMethod.ToString(),
                GetCanonicalPath(uri),
                uri.Query.TrimStart('?'),
                canonicalHeaders.ToString(),
                signedHeaders,
                payloadHash);

            // The signing name can differ from the request's ServiceName, so it is used both in
            // the scope and in the key.
            string signingService = GetSigningServiceName(request.ServiceName);
            // The scope has the form dateStamp/Region/service/aws4_request and appears in both the
            // string to sign and the Credential field.
            string scope = string.Join("/", dateStamp, Region, signingService, "aws4_request");
            string stringToSign = string.Join("\n",
                SIGNING_ALGORITHM,
                amzDate,
                scope,
                SigningHelper.ByteToHex(SigningHelper.ComputeSHA256Hash(canonicalRequest), true));

            // The key comes from the secret key and the three varying scope parts, so a wrong
            // region or service name gives a signature mismatch at the service.
            byte[] signingKey = SigningHelper.GetRequestSignatureKey(_credentials.SecretKey, dateStamp, Region, signingService);
            string signature = SigningHelper.ByteToHex(SigningHelper.ComputeSHA256HashWithKey(stringToSign, signingKey), true);

            // Authorization is added after signedHeaders has been fixed, so it is not among the
            // signed headers. The returned map still holds host, which both send paths skip.
            headers["authorization"] = string.Format(CultureInfo.InvariantCulture, "{0} Credential={1}/{2}, SignedHeaders={3}, Signature={4}",
                SIGNING_ALGORITHM, _credentials.AccessKey, scope, signedHeaders, signature);
            return headers;
        }

        private static string GetCanonicalPath(Uri uri)
        {
            // The path is unescaped first so it is encoded only once; an empty path signs as "/".
            string path = Uri.UnescapeDataString(uri.AbsolutePath);
            return string.IsNullOrEmpty(path) ? "/" : SigningHelper.UriEncode(path, false);
        }

        /// <summary>
        /// The name a service is signed under; it is the endpoint's service name except for SES,
        /// whose endpoint is "email".
        /// </summary>
        private static string GetSigningServiceName(string serviceName)
        {
            // An endpoint named "email" is signed as "ses"; any other name is passed through
            // unchanged.
            return "email".Equals(serviceName, StringComparison.OrdinalIgnoreCase) ? "ses" : serviceName;
        }

        private IWebProxy CreateWebProxy()
        {
            // Returning null leaves both send paths on their default proxy handling.
            if (Proxy == null || string.IsNullOrEmpty(Proxy.Url))
            {
                return null;
            }

            WebProxy webProxy = new WebProxy(Proxy.Url, Proxy.ByPassOnLocal);
            if (!string.IsNullOrEmpty(Proxy.User))
            {
                // Credentials are attached only when a user name is set; the password and domain
                // are used only then.
                webProxy.Credentials = new NetworkCredential(Proxy.User, Proxy.Password, Proxy.Domain);
            }
            return webProxy;
        }

        private X509Certificate2 LoadServerCertificate()
        {
            if (string.IsNullOrEmpty(ServerCertificatePath))
            {
                return null;
            }
            try
            {
                return new X509Certificate2(ServerCertificatePath);
            }
            catch (Exception e)
            {
                // Any load failure, such as a missing file or an unreadable format, surfaces as
                // CertificateException with the original as inner exception.
                throw new CertificateException(e.Message, e);
            }
        }

        /// <summary>
        /// A certificate the system trusts passes; else the configured certificate has to be the
        /// server's own or one of its chain.
        /// </summary>
        private static bool IsServerCertificateTrusted(X509Certificate2 trustedCertificate, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // What the system already accepts is never rejected because of the configured
            // certificate.
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }
            // A host name mismatch is never overridden, so the configured certificate can only add
            // trust, not skip the name check.
            if (certificate == null || (errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
            {
                return false;
            }
            // GetCertHashString and Thumbprint are both SHA-1 hex strings, compared without regard
            // to case.
            if (string.Equals(certificate.GetCertHashString(), trustedCertificate.Thumbprint, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            // A match anywhere in the chain accepts a server whose issuer, such as a proxy's CA,
            // is the configured certificate.
            return chain != null && chain.ChainElements.Cast<X509ChainElement>()
                .Any(element => string.Equals(element.Certificate.Thumbprint, trustedCertificate.Thumbprint, StringComparison.OrdinalIgnoreCase));
        }

        private static Exception TranslateWebException(WebException e, HttpResponseType responseType)
        {
            // A WebException with a response means the service answered, so the error is read from
            // the response body and header.
            if (e.Response != null)
            {
                string body;
                string errorType;
                // The error response is disposed here after it has been read.
                using (WebResponse response = e.Response)
                {
                    errorType = response.Headers["x-amzn-ErrorType"];
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        body = reader.ReadToEnd();
                    }
                }
                return CreateServiceException(ReadErrorData(body, responseType, errorType), e);
            }

            // Without a response the failure happened before the service answered, so the status
            // alone picks the type.
            switch (e.Status)
            {
                case WebExceptionStatus.NameResolutionFailure:
                    // The service has no endpoint in this region.
                    return new AWSRegionNotSupportedException(e.Message, e);
                case WebExceptionStatus.TrustFailure:
                case WebExceptionStatus.SecureChannelFailure:
                    return new CertificateException(e.Message, e);
                default:
                    return new AWSServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Reads the error code and message of an error response, in the format the service
        /// answers in; a body in the other format is read too.
        /// </summary>
        private static ErrorData ReadErrorData(string body, HttpResponseType responseType, string errorType)
        {
            // The format the service declares is tried first, then the other one, so a gateway
            // answering in the wrong format is still read.
            ErrorData error = responseType == HttpResponseType.JSON
                ? (ReadJsonErrorData(body) ?? ReadXmlErrorData(body))
                : (ReadXmlErrorData(body) ?? ReadJsonErrorData(body));
            if (error == null)
            {
                // When neither format parses, an empty ErrorData leads CreateServiceException to
                // its message that names no code.
                error = new ErrorData();
            }
            if (string.IsNullOrEmpty(error.Code) && !string.IsNullOrEmpty(errorType))
            {
                // The body's code wins over the header; the header value is cut at the first
                // colon, so "X:Y" gives "X".
                error.Code = errorType.Split(':')[0];
            }
            return error;
        }

        private static ErrorData ReadXmlErrorData(string body)
        {
            // Only a body that starts with "<" after leading whitespace is parsed, so JSON or
            // plain text is not handed to the XML parser.
            if (string.IsNullOrWhiteSpace(body) || !body.TrimStart().StartsWith("<", StringComparison.Ordinal))
            {
                return null;
            }
            try
            {
                XDocument document = XDocument.Parse(body);
                // The first Code and Message elements at any depth are taken, whatever their
                // namespace, so nested error wrappers are read too.
                XElement code = document.Descendants().FirstOrDefault(element => element.Name.LocalName == "Code");
                XElement message = document.Descendants().FirstOrDefault(element => element.Name.LocalName == "Message");
                return new ErrorData { Code = code?.Value, Message = message?.Value };
            }
            catch (System.Xml.XmlException)
            {
                // Malformed XML returns null so that the caller can try JSON instead.
                return null;
            }
        }

        private static ErrorData ReadJsonErrorData(string body)
        {
            if (string.IsNullOrWhiteSpace(body) || !body.TrimStart().StartsWith("{", StringComparison.Ordinal))
            {
                return null;
            }
            try
            {
                JObject json = JObject.Parse(body);
                // Keys are tried in this order: "__type", then "code", then "Code".
                string code = (string)(json["__type"] ?? json["code"] ?? json["Code"]);
                if (code != null && code.Contains("#"))
                {
                    // e.g. "com.amazonaws.kinesis.v20131202#ResourceNotFoundException"
                    code = code.Substring(code.LastIndexOf('#') + 1);
                }
                // The message key is tried in lowercase first, then capitalized; a missing message
                // stays null.
                string message = (string)(json["message"] ?? json["Message"]);
                return new ErrorData { Code = code, Message = message };
            }
            catch (Newtonsoft.Json.JsonException)
            {
                // Malformed JSON returns null so that the caller can try XML instead.
                return null;
            }
        }

        /// <summary>
        /// Throttling and credential errors get their own exception types; any other error is an
        /// AWSServiceException whose message names the error code, which the clients match on.
        /// </summary>
        private static Exception CreateServiceException(ErrorData error, Exception innerException)
        {
            // The message is chosen in this order: code with message, then message alone, then the
            // fixed unknown-error text.
            string message;
            if (!string.IsNullOrEmpty(error.Code))
            {
                message = string.Format(CultureInfo.InvariantCulture, Constants.ERROR_MESSAGE_COMMON, error.Code, error.Message);
            }
            else if (!string.IsNullOrEmpty(error.Message))
            {
                message = string.Format(CultureInfo.InvariantCulture, Constants.ERROR_MESSAGE_NOCODE, error.Message);
            }
            else
            {
                message = Constants.ERROR_MESSAGE_UNKNOWN;
            }

            // A null code matches no case and falls through to the message check below.
            switch (error.Code)
            {
                case "Throttling":
                case "ThrottlingException":
                case "RequestLimitExceeded":
                case "RequestThrottled":
                case "RequestThrottledException":
                case "TooManyRequestsException":
                case "SlowDown":
                    return new AWSThrottlingException(message, innerException);
                case "InvalidClientTokenId":
                case "InvalidAccessKeyId":
                case "UnrecognizedClientException":
                    return new AWSInvalidAccessKeyException(message, innerException);
                case "SignatureDoesNotMatch":
                case "InvalidSignatureException":
                    return new AWSInvalidSecretKeyException(message, innerException);
                case "AuthFailure":
                case "MissingAuthenticationToken":
                    return new AWSInvalidCredentialsException(message, innerException);
            }

            // A signature error that arrives without one of the codes above is still recognised by
            // the start of its message.
            if (error.Message != null && error.Message.StartsWith(Constants.SIGNATURE_DOES_NOT_MATCH, StringComparison.Ordinal))
            {
                return new AWSInvalidSecretKeyException(message, innerException);
            }
            return new AWSServiceException(message, innerException);
        }
    }
}
