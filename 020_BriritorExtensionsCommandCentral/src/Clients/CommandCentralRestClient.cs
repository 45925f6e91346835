/*
 * Runs one Command Central REST request for each Execute call. Execute first checks that the
 * context holds a request and a string-based unmarshaller. Send then makes a synchronous call
 * through a fresh client whose handler is built from the context's proxy and certificate settings.
 * A successful body is written to a temp file, the file path goes to the unmarshaller, and the
 * file is deleted afterwards. A failed status throws HttpRequestException with the status and the
 * body, and no file is written in that case.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using Briritor.Extensions.CommandCentralDataImport.Data;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Clients
{
    /// <summary>
    /// Sends the request of its execution context with basic authentication, through the proxy
    /// when one is given, saves the reply in the temp directory and hands the file to the
    /// context's unmarshaller.
    /// </summary>
    public class CommandCentralRestClient : ICommandCentralClient
    {
        /// <summary>
        /// Supplies the request, unmarshaller, proxy, certificate path and temp directory, all read
        /// again on every Execute.
        /// </summary>
        private readonly ExecutionContext _executionContext;

        public CommandCentralRestClient(ExecutionContext executionContext)
        {
            if (executionContext == null)
            {
                throw new ArgumentNullException(nameof(executionContext));
            }

            _executionContext = executionContext;
        }

        public ICommandCentralResponse Execute()
        {
            var request = _executionContext.Request;
            if (request == null)
            {
                throw new InvalidOperationException("No request is set for the Command Central client.");
            }

            // The factory leaves the unmarshaller null for an unknown request name.
            var unmarshaller = _executionContext.Unmarshaller as IUnmarshaller<string, ICommandCentralResponse>;
            // The as-cast also yields null for an unmarshaller of any other type, so both cases
            // throw before a request is sent.
            if (unmarshaller == null)
            {
                throw new InvalidOperationException("No unmarshaller is set for the Command Central request " + request.ResourcePath + ".");
            }

            // Send throws before anything is saved, so a failed request leaves no file behind.
            string responseFilePath = SaveResponse(Send(request));
            try
            {
                return unmarshaller.Unmarshall(responseFilePath);
            }
            finally
            {
                // The file is deleted whether unmarshalling succeeds or throws, so Unmarshall must
                // finish reading it before it returns.
                File.Delete(responseFilePath);
            }
        }

        private string Send(ICommandCentralRestRequest request)
        {
            // Handler, client and message are created and disposed within each call.
            using (var handler = CreateHandler())
            using (var client = new HttpClient(handler))
            using (var message = new HttpRequestMessage(request.Method, BuildRequestUri(request)))
            {
                // Username and password are joined with ":" and encoded as UTF-8 and then Base64,
                // as Basic authentication expects.
                message.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(request.Username + ":" + request.Password)));

                foreach (var header in request.Headers)
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                if (request.Content != null)
                {
                    message.Content = new StringContent(request.Content, Encoding.UTF8, "application/json");
                }

                using (var response = client.SendAsync(message).GetAwaiter().GetResult())
                {
                    string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // The body is read before the status check so that the failure message can
                    // include it.
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException(string.Format("Command Central request {0} failed with {1} ({2}): {3}",
                            message.RequestUri, (int)response.StatusCode, response.ReasonPhrase, body));
                    }

                    return body;
                }
            }
        }

        private static Uri BuildRequestUri(ICommandCentralRestRequest request)
        {
            // Parameters are URL-encoded with HttpUtility, which turns a space into "+": {state:
            // "a b"} gives "state=a+b".
            var builder = new UriBuilder(request.Scheme, request.Host, request.Port, request.ResourcePath);
            if (request.Parameters.Count > 0)
            {
                builder.Query = string.Join("&", request.Parameters.Select(p =>
                    HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value)));
            }

            return builder.Uri;
        }

        private HttpClientHandler CreateHandler()
        {
            var handler = new HttpClientHandler();

            var proxy = _executionContext.ProxyDetail;
            // A proxy is used only when its URL is set, and credentials are added only when a user
            // is set.
            if (proxy != null && !string.IsNullOrEmpty(proxy.Url))
            {
                var webProxy = new WebProxy(proxy.Url) { BypassProxyOnLocal = proxy.ByPassOnLocal };
                if (!string.IsNullOrEmpty(proxy.User))
                {
                    webProxy.Credentials = new NetworkCredential(proxy.User, proxy.Password, proxy.Domain);
                }

                handler.Proxy = webProxy;
                handler.UseProxy = true;
            }

            // A configured server certificate is trusted when the server presents exactly that
            // certificate, also where it is not trusted by the machine (a self-signed one).
            if (!string.IsNullOrEmpty(_executionContext.ServerCertificatePath))
            {
                var trusted = new X509Certificate2(_executionContext.ServerCertificatePath);
                // A chain the machine validates passes as usual; otherwise the server
                // certificate's thumbprint must equal the configured file's. The file is loaded
                // again on each call.
                handler.ServerCertificateCustomValidationCallback = (msg, certificate, chain, errors) =>
                    errors == System.Net.Security.SslPolicyErrors.None ||
                    (certificate != null && certificate.Thumbprint == trusted.Thumbprint);
            }

            return handler;
        }

        /// <summary>
        /// Writes the reply to a new file in the temp directory (the system's when none is set);
        /// Execute deletes it once it has been parsed.
        /// </summary>
        private string SaveResponse(string body)
        {
            string dir = string.IsNullOrEmpty(_executionContext.TempResponseDirPath)
                ? Path.GetTempPath()
                : _executionContext.TempResponseDirPath;
            Directory.CreateDirectory(dir);

            // The GUID in "N" form (32 hex digits) makes the name unique, so concurrent calls
            // never overwrite each other's files.
            string filePath = Path.Combine(dir, "CommandCentral_" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(filePath, body, Encoding.UTF8);
            return filePath;
        }
    }
}
