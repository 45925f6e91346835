/*
 * Handles browser page loads and AJAX posts for the Briritor presentation by building a request
 * event and passing it to the presentation session manager through HandlePresentationCallAsync. It
 * then turns the response into a view or, through ContentResponseConverter, into an action result.
 * Index and the two .aspx routes share HandleDefaultAccessRequest. That method builds the event
 * from the current URL, loads wallpaper data, sets a fresh Content-Security-Policy nonce and
 * renders the "Index" view. CreateContent and HandleEvent take JSON bodies and can trace selected
 * request fields. The controller also serves the error page, logs CSP violation reports and
 * renders a startup script for a small set of allowed content types.
 */
using ZalvaLix.Models;
using ZalvaLix.Support;

using TalleRia.Models;
using TalleRia.PresentationResponseConverters;
using TalleRia.Support;

using MibeNor;
using MibeNor.Factories;
using MibeNor.Model.Common;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using MibeNor.ServiceProviders;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System.IO;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http.Extensions;
using System.Collections.Generic;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Routing;

namespace ZalvaLix.Controllers
{
    /// <summary>
    /// Logger, session manager, trace flag, CreateRequestEvent and HandlePresentationCallAsync are
    /// not declared here, so they come from BaseController; this class only adds the response
    /// converter, options and script renderer.
    /// </summary>
    public class BriritorController : BaseController
    {
        #region Private Members 
            /// <summary>
            /// Turns presentation responses from CreateContent and HandleEvent into HTTP results.
            /// </summary>
            private readonly ContentResponseConverter _responseConverter;
        #endregion

        /// <summary>
        /// The logger is created for this controller type and passed to the base with the session
        /// manager, composition state and event factory; the remaining services are kept in this
        /// class's own fields.
        /// </summary>
        public BriritorController(IBriritorLoggerFactory loggerFactory, IPresentationSessionManager presentationSessionManager,
            ViewCompositionState compositionState,
            IOptions<ContentSecurityPolicyOptions> nonceOptions, IOptions<SharedPresentationServiceOptions> sharedPresentationOptions,
            ContentResponseConverter responseConverter,
            IDynamicJavaScriptRenderer dynamicJavaScriptRenderer,
            Support.BrowserRequestEventFactory browserRequestEventFactory
        ) : base(loggerFactory.CreateLogger<BriritorController>(), presentationSessionManager, compositionState, browserRequestEventFactory)
        {
            _responseConverter = responseConverter;
            _nonceOptions = nonceOptions;
            _sharedPresentationOptions = sharedPresentationOptions;
            _dynamicJavaScriptRenderer = dynamicJavaScriptRenderer;
        }

        /// <summary>
        /// Requires an authenticated user, then gives the same page as /ExternalAccess.aspx and
        /// /Application.aspx because all three delegate to HandleDefaultAccessRequest.
        /// </summary>
        [Authorize]
        [RequestInformation(RequestInformationFeature.RequestKind.BrowserGet)]
        public async Task<IActionResult> Index()
        {
            if (this._TraceEnabled)
            {
                _logger.LogTrace("Index executing");
            }

            var result = await this.HandleDefaultAccessRequest();

            return result;
        }

        /// <summary>
        /// Fires logout event to strat logoff sequense on backend
        /// </summary>
        /// <returns></returns>
        [RequestInformation(RequestInformationFeature.RequestKind.BrowserGet)]
        public async Task<IActionResult> Logout()
        {
            if (this._TraceEnabled)
            {
                _logger.LogTrace("Index executing");
            }

            // Passing null builds the event with no request payload, since a logout page load has
            // no body.
            var anEvent = this.CreateRequestEvent(null);

            var presentation_response = await this.HandlePresentationCallAsync(async () =>
                await _presentationSessionManager.GetWallpaperDataAsync(anEvent)
                );

            // Uses a fixed title and the content type "logout", which StartupScript accepts.
            // Wallpaper is null when the response holds no WallpaperResponseModel part. Unlike
            // HandleDefaultAccessRequest, this path sets no CSP header or nonce.
            var viewModel = new LayoutDataModel()
            {
                PageTitle = "Logout",
                Wallpaper = presentation_response.Parts.OfType<WallpaperResponseModel>().FirstOrDefault(),
                ContentType = "logout"
            };

            return View(DefaultViewName, viewModel);
        }


        /// <summary>
        /// Creates content for a new tab area
        /// </summary>
        /// <returns>Message that requested content was created as the body of PresentationResponseModel (as JSON) </returns>
        [AutoValidateAntiforgeryToken]
        [RequestInformation(RequestInformationFeature.RequestKind.AjaxJsonPost)]
        public async Task<IActionResult> CreateContent([FromBody] Newtonsoft.Json.Linq.JObject requestData)
        {
            // Trace output is built only when tracing is on; the action name and any sender, url
            // or urlQuery details are joined with newlines into one log entry.
            if (this._TraceEnabled)
            {
                List<string> details = new List<string> { "CreateContent executing" };

                var requestDetails = ReadAdditionalDetails(requestData);

                if (requestDetails.Any())
                {
                    details.AddRange(requestDetails);
                }

                _logger.LogTrace(String.Join("\n", details));
            }

            // The raw JSON body becomes the event payload without further validation here.
            var anEvent = this.CreateRequestEvent(requestData);
            
            var presentation_response = await this.HandlePresentationCallAsync(() =>
                _presentationSessionManager.CreateContentAsync(anEvent)
            );

            // The converter decides the status code and body shape of the reply.
            IActionResult result = await _responseConverter.FromContentResponseAsync(presentation_response);
            return result;
        }

        /// <summary>
        /// Routine to accept application event from client and respond to it
        /// </summary>
        /// <param name="requestData"></param>
        /// <returns>Presentation response model encoded as JSON</returns>
        [AutoValidateAntiforgeryToken]
        [RequestInformation(RequestInformationFeature.RequestKind.AjaxJsonPost)]
        public async Task<IActionResult> HandleEvent([FromBody] Newtonsoft.Json.Linq.JObject requestData)
        {
            if (this._TraceEnabled)
            {
                List<string> details = new List<string> { "HandleEvent executing" };

                var requestDetails = ReadAdditionalDetails(requestData);

                if (requestDetails.Any())
                {
                    details.AddRange(requestDetails);
                }

                _logger.LogTrace(String.Join("\n", details));
            }

            var anEvent = this.CreateRequestEvent(requestData);
            
            var presentation_response = await this.HandlePresentationCallAsync(async () =>
                await _presentationSessionManager.HandleEventAsync(anEvent)
            );

            // Passes null as the converter's second argument, so event responses are converted
            // with no extra value supplied.
            IActionResult result = await _responseConverter.FromHandleEventResponseAsync(presentation_response, null);
            
            return result;
        }


        /// <summary>
        /// Resolves ExceptionVisualizationHelper from request services on each call instead of
        /// through the constructor. When the request did not arrive through the exception handler,
        /// the feature is null, and the helper gets null for both the error and the route values.
        /// </summary>
        public IActionResult Error()
        {
            var errorHelper = this.HttpContext.RequestServices.GetRequiredService<ExceptionVisualizationHelper>();

            var hie_feature = this.HttpContext.Features.Get<IExceptionHandlerPathFeature>();
            var ehValue = errorHelper.CreateErrorViewModel(hie_feature?.Error, this.HttpContext, hie_feature?.RouteValues);

            return View(ehValue);
        }

        /// <summary>
        /// Browsers post CSP violation reports to "ancspreport" without authentication. The report
        /// is pretty-printed, logged as a warning, and answered with 200 OK whatever it contains.
        /// </summary>
        [HttpPost("ancspreport")]
        [AllowAnonymous]
        public IActionResult AlfaCspReport([FromBody] JObject reportData)
        {
            var json = JsonConvert.SerializeObject(reportData, Newtonsoft.Json.Formatting.Indented);

            _logger.LogWarning("Content Security Policy violation report:" + Environment.NewLine + json);
            return this.Ok();
        }

        /// <summary>
        /// Called per page render so every response gets its own nonce; the same value goes into
        /// the header, the page's ViewData and the options read by the response converters.
        /// </summary>
        private void AddContentSecurityPolicy()
        {
            //Generate new nonce
            string nonce = CreateRandomNonce();

            //Generate CSP
            string csp_header_string = $"script-src 'self' 'nonce-{nonce}'; style-src 'self' 'nonce-{nonce}'; style-src-attr 'self' 'unsafe-inline'; object-src 'none'; frame-ancestors 'self'";

            //Store it to configuration to be used with bindings.
            this.HttpContext.Response.Headers.Add("Content-Security-Policy", csp_header_string);
            // The page reads its nonce from ViewData, so this must run before View(); the injected
            // options instance is shared by all requests and keeps the latest values.
            ViewData[nameof(ContentSecurityPolicyOptions.Nonce)] = nonce;
            _nonceOptions.Value.Nonce = nonce;
            _nonceOptions.Value.HeaderContent = csp_header_string;
        }

        /// <summary>
        /// Makes 4 random bytes, all nonzero, and Base64-encodes them. 4 bytes encode to 8
        /// characters ending in "==", so trimming the padding leaves a 6-character nonce.
        /// </summary>
        private static string CreateRandomNonce()
        {
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] random = new byte[4];
                rng.GetNonZeroBytes(random);

                var base64 = System.Convert.ToBase64String(random).TrimEnd('=');
                return base64;
            }
        }



        /// <summary>
        /// The leading slash makes this an absolute route, so the legacy .aspx address is matched
        /// at the site root regardless of controller routing.
        /// </summary>
        [HttpGet("/ExternalAccess.aspx")]
        [RequestInformation(RequestInformationFeature.RequestKind.BrowserGet)]
        public async Task<IActionResult> ExternalAccessAsync()
        {
            if (this._TraceEnabled)
            {
                _logger.LogTrace("ExternalAccessAsync executing");
            }

            var result = await this.HandleDefaultAccessRequest();

            return result;
        }

        [HttpGet("/Application.aspx")]
        [RequestInformation(RequestInformationFeature.RequestKind.BrowserGet)]
        public async Task<IActionResult> ApplicationAspxAsync()
        {
            if (this._TraceEnabled)
            {
                _logger.LogTrace("ApplicationAspxAsync executing");
            }

            var result = await this.HandleDefaultAccessRequest();

            return result;
        }

        /// <summary>
        /// Accepts an empty content type, the configured NavigateAppLinkEventName, or "logout"; for
        /// example, "logout" passes and "report" throws InvalidOperationException. The
        /// "StartupScript" template is rendered with that content type and returned as
        /// text/javascript with status 200.
        /// </summary>
        public async Task<IActionResult> StartupScript(string scriptContentType)
        {
            if (!string.IsNullOrEmpty(scriptContentType)
                  && _sharedPresentationOptions.Value.NavigateAppLinkEventName != scriptContentType
                  && @"logout" != scriptContentType)
            {
                throw new InvalidOperationException("Unknown stratup script type.");
            }

            var result = await _dynamicJavaScriptRenderer.RenderScript("StartupScript", new StartupScriptDataModel() { ContentType = scriptContentType });

            return new ContentResult { Content = result, ContentType = "text/javascript", StatusCode = (int)HttpStatusCode.OK };
        }


        /// <summary>
        /// Builds the event from the full encoded URL, so the path and query string of the page
        /// request reach the presentation backend. PageTitle falls back to null when no wallpaper
        /// part is returned. The CSP nonce is set after the backend call and before View, so each
        /// rendered page carries its own header.
        /// </summary>
        private async Task<IActionResult> HandleDefaultAccessRequest()
        {
            var anEvent = this.CreateRequestEventFromUrl(this.Request.GetEncodedUrl());

            var presentation_response = await this.HandlePresentationCallAsync(async () =>
                await _presentationSessionManager.GetWallpaperDataAsync(anEvent)
            );

            var wallpaper = presentation_response.Parts.OfType<WallpaperResponseModel>().FirstOrDefault();

            var viewModel = new LayoutDataModel
            {
                PageTitle = wallpaper?.DefaultPageTitle,
                Wallpaper = wallpaper,
                ContentType = _sharedPresentationOptions.Value.NavigateAppLinkEventName
            };

            //Generate new nonce now  
            this.AddContentSecurityPolicy();

            return View(DefaultViewName, viewModel);
        }

        /// <summary>
        /// Used only for trace logging. A null body yields an empty list. Each present key among
        /// sender, url and urlQuery adds one "name: value" line, always in that order; for example,
        /// a body with only url "a/b" gives ["url: a/b"].
        /// </summary>
        private List<string> ReadAdditionalDetails(JObject reqObj)
        {
            List<string> result = new List<string>();

            if (reqObj == null)
            {
                return result;
            }

            if (reqObj.ContainsKey("sender"))
            {
                result.Add($"sender: {reqObj["sender"].ToString()}");
            }

            if (reqObj.ContainsKey("url"))
            {
                result.Add($"url: {reqObj["url"].ToString()}");


            }

            if (reqObj.ContainsKey("urlQuery"))
            {
                result.Add($"urlQuery: {reqObj["urlQuery"].ToString()}");


            }

            return result;
        }

        /// <summary>
        /// The view name is shared by every page-rendering action so that they all use one layout
        /// template.
        /// </summary>
        private const string DefaultViewName = "Index";

        /// <summary>
        /// AddContentSecurityPolicy writes the current nonce and header text into the Value of
        /// these options.
        /// </summary>
        private IOptions<ContentSecurityPolicyOptions> _nonceOptions;
        /// <summary>
        /// Provides NavigateAppLinkEventName, which is used as the page ContentType and as one of
        /// the script types StartupScript accepts.
        /// </summary>
        private IOptions<SharedPresentationServiceOptions> _sharedPresentationOptions;
        private readonly IDynamicJavaScriptRenderer _dynamicJavaScriptRenderer;
    }
}
