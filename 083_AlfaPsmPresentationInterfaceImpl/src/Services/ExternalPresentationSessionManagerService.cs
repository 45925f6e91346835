/*
 * Acts as the presentation session manager by forwarding each call to an external service over
 * HTTP. Each call serializes its argument to JSON and posts it to the configured base URL plus a
 * fixed path. DeserializeResponse then reads the reply with camelCase names and embedded type
 * names. HttpResponseMessageBuilder must run first, and DeserializeResponse takes ownership of the
 * response and disposes it. Failures in either step are logged and rethrown.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MibeNor;
using MibeNor.Factories;
using MibeNor.Model;
using MibeNor.Model.Configuration;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using AlfaPsmPresentationInterfaceImpl.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace AlfaPsmPresentationInterfaceImpl.Services
{
    internal class ExternalPresentationSessionManagerService : IPresentationSessionManager
    {
        private readonly ILogger _logger;
        private readonly IHttpClientFactory _httpClientFactory;

        private readonly IOptions<BriritorWebPresentationSessionManagerServiceOptions> _presentationServiceOptions;

        /// <summary>
        /// The level is fixed at Debug and checked once here, so later changes to the log level do
        /// not switch tracing on or off for this instance.
        /// </summary>
        private readonly bool _traceEnabled;
        private readonly LogLevel _traceLogLevel;

        private readonly string _psmsUrl;
        private readonly TimeSpan _requestTimeout;

        public ExternalPresentationSessionManagerService(IBriritorLoggerFactory loggerFactory, IHttpClientFactory httpClientFactory,
            IOptions<BriritorWebPresentationSessionManagerServiceOptions> presentationServiceOptions)
        {
            _logger = loggerFactory.CreateLogger<ExternalPresentationSessionManagerService>();
            _httpClientFactory = httpClientFactory;

            _traceLogLevel = LogLevel.Debug;
            _traceEnabled = _logger.IsEnabled(_traceLogLevel);

            _presentationServiceOptions = presentationServiceOptions;

            _psmsUrl = _presentationServiceOptions.Value.psmServiceUrl;
            // Used when configuration gives no timeout. It applies to each HTTP client created for
            // a request.
            _requestTimeout = _presentationServiceOptions.Value.psmRequestTimeout ?? BriritorWebPresentationSessionManagerServiceOptions.DefaultRequestTimeout;
        }

        public async Task<BaseResponseModel> HandleEventAsync(BrowserRequestEvent anEvent)
        {
            if (_traceEnabled)
                _logger.Log(_traceLogLevel, "HandleEventAsync executing");

            var httpMessage = await HttpResponseMessageBuilder(anEvent, "handle-event", HttpMethod.Post);
            return await DeserializeResponse<BaseResponseModel>(httpMessage);
        }

        public async Task<BaseResponseModel> CreateContentAsync(BrowserRequestEvent anEvent)
        {
            if (_traceEnabled)
                _logger.Log(_traceLogLevel, "CreateContentAsync executing");

            var httpMessage = await HttpResponseMessageBuilder(anEvent, "create-content", HttpMethod.Post);
            return await DeserializeResponse<BaseResponseModel>(httpMessage);
        }

        public ErrorExplanationModel GetExceptionDetails(Exception anException, string userSessionID)
        {
            if (_traceEnabled)
                _logger.Log(_traceLogLevel, "GetExceptionDetails executing");

            var refParam = new ExceptionResponseEvent(){Exceptions = anException, UserSessionID = userSessionID};

            // This method is synchronous and blocks on .Result, so any failure reaches the caller
            // wrapped in an AggregateException.
            var httpMessage = HttpResponseMessageBuilder(refParam, "get-exception-details", HttpMethod.Post).Result;
            return DeserializeResponse<ErrorExplanationModel>(httpMessage).Result;
        }
        public async Task<BaseResponseModel> GetWallpaperDataAsync(BrowserRequestEvent anEvent)
        {
            if (_traceEnabled)
                _logger.Log(_traceLogLevel, "GetWallpaperDataAsync executing");

            var httpMessage = await HttpResponseMessageBuilder(anEvent, "get-wallpaper-data", HttpMethod.Post);
            return await DeserializeResponse<BaseResponseModel>(httpMessage);
        }

        private async Task<T> DeserializeResponse<T>(HttpResponseMessage httpResponseMessage)
        {
            if (_traceEnabled)
                _logger.Log(_traceLogLevel, "DeserializeResponse executing");

            try
            {
                // A non-success status throws PsmException carrying the status code, with the
                // reason phrase in an inner exception. Success with a null result also throws.
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    string content = await httpResponseMessage.Content.ReadAsStringAsync();

                       var serializerSettings = new JsonSerializerSettings()
                        {
                            ContractResolver = new DefaultContractResolver
                            {
                                NamingStrategy = new CamelCaseNamingStrategy { OverrideSpecifiedNames = false } // Support camelCase alongside specificed PropertyName.
                            },
                        NullValueHandling = NullValueHandling.Ignore,

                        // Preserve and deserialize the value along with its type information.
                        TypeNameHandling = TypeNameHandling.All,
                    };

                    // TypeNameHandling.All lets "$type" entries in the reply pick the concrete
                    // types, so derived response models come back as their own types.
                    T retObj = JsonConvert.DeserializeObject<T>(content, serializerSettings);

                    if (retObj == null)
                        throw new PsmException("The Deserialized content is null!");
                    else
                        return retObj;
                }
                throw new PsmException($"The server returned the following status code: {httpResponseMessage.StatusCode}", new Exception(httpResponseMessage.ReasonPhrase));
            }
            catch (Exception ex)
            {
                // Every failure here, including the PsmExceptions thrown above, is logged once and
                // then rethrown unchanged.
                _logger.LogError(ex, "Content deserialistation failed.");
                throw;
            }
            finally
            {
                // The response is disposed on every path, so callers must not use it after this
                // returns.
                httpResponseMessage.Dispose();
            }
        }

        private async Task<HttpResponseMessage> HttpResponseMessageBuilder<T>(T anEvent, string urlPathPart, HttpMethod httpMethod)
        {
            // The request is serialized with default settings, without the camelCase and type-name
            // options used for replies.
            var stringContent = new StringContent(JsonConvert.SerializeObject(anEvent), Encoding.UTF8, "application/json");
            var httpRequestUri = _psmsUrl + urlPathPart;

            var httpRequestMessage = new HttpRequestMessage(httpMethod, httpRequestUri) { Content = stringContent };

            // Each request gets its own client, so the per-client Timeout can be set. The client
            // is disposed after SendAsync returns the response.
            using var httpClient = _httpClientFactory.CreateClient();

            httpClient.Timeout = _requestTimeout;
            try
            {
                // A timeout surfaces as a TaskCanceledException, which is logged and rethrown like
                // any other send failure.
                return await httpClient.SendAsync(httpRequestMessage);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error trying to connect to HTTP server");
                throw;
            }
        }
    }
}
