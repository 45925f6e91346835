/*
 * Forwards browser events and exceptions to a remote presentation session manager over HTTP and
 * turns its JSON replies into model objects. Each public method writes a trace line when tracing
 * is on, then calls HttpResponseMessageBuilder, which serializes the payload and POSTs it to the
 * base URL plus a fixed path segment. DeserializeResponse then reads, parses and disposes the
 * response. The base URL and timeout are read once in the constructor, so the logger, the client
 * factory and these readonly settings are the only state the calls share.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Logging;
using QuanoLix.Logging.NLogBasedLogging;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor;
using MibeNor.Factories;
using MibeNor.Model;
using MibeNor.Model.Configuration;
using MibeNor.Model.Configuration.DataSetConfiguration;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

#nullable disable

namespace QualeRex.Services
{
    internal class PresentationSessionManagerService : IPresentationSessionManager
    {
        private ILogger _logger;
        private IHttpClientFactory _httpClientFactory;
        private readonly IOptions<BriritorWebPresentationSessionManagerServiceOptions> _presentationServiceOptions;
        /// <summary>
        /// Evaluated once at construction, so the trace checks in every method do not follow later
        /// changes to the logger's level.
        /// </summary>
        private readonly bool _traceEnabled;
        private readonly LogLevel _traceLogLevel;
        /// <summary>
        /// Joined to each path part by plain string concatenation with no separator added, so the
        /// configured value needs its trailing slash: a base ending in "/psm/" gives
        /// "/psm/handle-event".
        /// </summary>
        private readonly string _psmsUrl;
        private readonly System.TimeSpan _requestTimeout;

        public PresentationSessionManagerService(IBriritorLoggerFactory loggerFactory, IHttpClientFactory httpClientFactory,
                IOptions<BriritorWebPresentationSessionManagerServiceOptions> presentationServiceOptions)
        {
            _logger = loggerFactory.CreateLogger<PresentationSessionManagerService>(LogSubjects.Settings);
            _httpClientFactory = httpClientFactory;
            _traceLogLevel = LogLevel.Debug; // set at Debug on the Logger and onleyadjust it in the Config, per class
            _traceEnabled = _logger.IsEnabled(_traceLogLevel);
            _presentationServiceOptions = presentationServiceOptions;
            _psmsUrl = _presentationServiceOptions.Value.psmServiceUrl;
            // A missing timeout in the options falls back to the class-level default rather than
            // to HttpClient's own default.
            _requestTimeout = _presentationServiceOptions.Value.psmRequestTimeout ?? BriritorWebPresentationSessionManagerServiceOptions.DefaultRequestTimeout;
        }

        public async Task<BaseResponseModel> HandleEventAsync(BrowserRequestEvent anEvent)
        {
            if (_traceEnabled)
                _logger.Log(_traceLogLevel, "HandleEventAsync executing");

            // The builder returns the raw response, and DeserializeResponse takes ownership of it
            // and disposes it.
            HttpResponseMessage httpResponseMessage = await HttpResponseMessageBuilder(anEvent, "handle-event", HttpMethod.Post);
            return await DeserializeResponse<BaseResponseModel>(httpResponseMessage);
        }

        public async Task<BaseResponseModel> CreateContentAsync(BrowserRequestEvent anEvent)
        {
            if (_traceEnabled)
                _logger.Log(_traceLogLevel, "CreateContentAsync executing");

            HttpResponseMessage httpResponseMessage = await HttpResponseMessageBuilder(anEvent, "create-content", HttpMethod.Post);
            return await DeserializeResponse<BaseResponseModel>(httpResponseMessage);
        }

        /// <summary>
        /// Unlike its neighbours this method is synchronous and waits on the async helpers with
        /// .Result, so any failure reaches the caller wrapped in an AggregateException.
        /// </summary>
        public ErrorExplanationModel GetExceptionDetails(Exception anException, string userSessionID)
        {
            if (_traceEnabled)
                _logger.Log(_traceLogLevel, "GetExceptionDetails executing");

            // The exception and session ID travel together as one ExceptionResponseEvent,
            // serialized the same way as browser events.
            ExceptionResponseEvent responseEvent = new ExceptionResponseEvent { Exceptions = anException, UserSessionID = userSessionID };
            HttpResponseMessage httpResponseMessage = HttpResponseMessageBuilder(responseEvent, "get-exception-details", HttpMethod.Post).Result;
            ErrorExplanationModel responseModel = DeserializeResponse<ErrorExplanationModel>(httpResponseMessage).Result;
            return responseModel;
        }

        public async Task<BaseResponseModel> GetWallpaperDataAsync(BrowserRequestEvent anEvent)
        {
            if (_traceEnabled)
                _logger.Log(_traceLogLevel, "GetWallpaperDataAsync executing");

            HttpResponseMessage httpResponseMessage = await HttpResponseMessageBuilder(anEvent, "get-wallpaper-data", HttpMethod.Post);
            return await DeserializeResponse<BaseResponseModel>(httpResponseMessage);
        }

        private async Task<T> DeserializeResponse<T>(HttpResponseMessage httpResponseMessage)
        {
            try
            {
                // Only a 2xx status is parsed; anything else falls through to the throw below.
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    // generateKnownExceptionAsIs is passed so that known exception types in the
                    // payload come back as they are. (The parameter is JsonUtils' bObjectTypesIncluded:
                    // the request goes out with its object types, and so does the answer.)
                    T presentationSessionManagerResponse = JsonUtils.DeserializeObject<T>(await httpResponseMessage.Content.ReadAsStringAsync(), bObjectTypesIncluded: true);
                    return presentationSessionManagerResponse;
                }

                // The message carries both the number and the name, for example "Request failed
                // with status code 404 (NotFound)".
                throw new HttpRequestException($"Request failed with status code {(int)httpResponseMessage.StatusCode} ({httpResponseMessage.StatusCode})");
            }
            catch (System.Exception ex)
            {
                // Status failures and parse errors both pass through here, are logged, and are
                // rethrown with their original stack.
                _logger.LogError(ex, $"Exception of type {ex.GetType().Name}");
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so no caller may touch the response message
                // after this method returns.
                httpResponseMessage.Dispose();
            }
        }

        private async Task<HttpResponseMessage> HttpResponseMessageBuilder<T>(T anEvent, string urlPathPart, HttpMethod httpMethod)
        {
            string requestJson = JsonUtils.SerializeObject(anEvent, false, true);
            StringContent stringContent = new StringContent(requestJson, Encoding.UTF8, "application/json");
            string fullUrl = _psmsUrl + urlPathPart;
            using HttpRequestMessage httpRequestMessage = new HttpRequestMessage(httpMethod, fullUrl) { Content = stringContent };
            // A fresh client comes from the factory on each call, which allows Timeout to be set
            // on it before its first request.
            HttpClient httpClient = _httpClientFactory.CreateClient();
            httpClient.Timeout = _requestTimeout;
            // A timeout or transport error surfaces here as an exception from SendAsync and
            // propagates without passing through DeserializeResponse's logging.
            HttpResponseMessage httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return httpResponseMessage;
        }
    }
}
