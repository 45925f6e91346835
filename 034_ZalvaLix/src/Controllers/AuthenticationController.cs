/*
 * Handles sign-in and sign-out under /saml/ for three schemes: SAML through the ComponentSpace
 * service provider, the host's Windows identity, and OAuth/OpenID Connect claims. Each login or
 * logout action builds a BrowserRequestEvent with a matching event type and attaches a request
 * model holding the user name, return path, query values and any attributes or session indexes.
 * The action passes that event to the presentation session manager through
 * HandlePresentationCallAsync, and the RedirectURL on the returned model decides where the browser
 * goes. The SAML actions subscribe to service-provider events before calling Initiate/Receive, so
 * the captured locals are filled before the request model is built. The ExternalAccess.aspx routes
 * rebuild a query string from their parameters and forward it to the matching Init action.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.WebUtilities;

using ComponentSpace.Saml2;
using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Metadata.Export;
using ComponentSpace.Saml2.Protocols;

using MibeNor;
using MibeNor.Factories;
using MibeNor.Model.Authentication;
using MibeNor.Model.Request;
using MibeNor.Model.Response;

using TalleRia;
using TalleRia.PresentationResponseConverters;
using ZalvaLix.Support;
using TalleRia.Support;

namespace ZalvaLix.Controllers
{

    /// <summary>
    /// The [action] token takes each method name, so actions answer at /saml/InitSSO,
    /// /saml/AssertionConsumerService and so on. The method-level routes that start with "/" are
    /// absolute and replace this template rather than joining it.
    /// </summary>
    [Route("/saml/[action]")]
    public class AuthenticationController : BaseController
    {
        private readonly ISamlServiceProvider _samlServiceProvider;
        private readonly IConfigurationToMetadata _configurationToMetadata;
        private readonly IConfiguration _configuration;
        private readonly ContentResponseConverter _responseConverter;
        /// <summary>
        /// Action name on the Briritor controller that the error paths redirect to.
        /// </summary>
        private readonly string _ErrorPage = "Error";

        /// <summary>
        /// The logger, presentation session manager, view composition state and event factory go to
        /// the base class, which supplies _logger, _presentationSessionManager, CreateRequestEvent
        /// and HandlePresentationCallAsync used below.
        /// </summary>
        public AuthenticationController(ISamlServiceProvider samlServiceProvider,
            IConfigurationToMetadata configurationToMetadata,
            IConfiguration configuration,
            IBriritorLoggerFactory loggerFactory,
            IPresentationSessionManager presentationSessionManager,
            ContentResponseConverter responseConverter,
            ViewCompositionState compositionState,
            BrowserRequestEventFactory browserRequestEventFactory)
            : base(loggerFactory.CreateLogger(typeof(AuthenticationController).FullName, "SSO"), presentationSessionManager, compositionState, browserRequestEventFactory)
        {
            _samlServiceProvider = samlServiceProvider;
            _configurationToMetadata = configurationToMetadata;
            _configuration = configuration;
            _responseConverter = responseConverter;
        }

        #region For ExternalAccess.aspx for PartnerLink support
        /// <summary>
        /// For ExternalAccess.aspx for PartnerLink support. This routes the requestUrl to InitSSO method below.
        /// </summary>
        /// <param name="AccessType"></param>
        /// <param name="Bookmark"></param>
        /// <param name="Profile"></param>
        /// <param name="Object"></param>
        /// <param name="UserType"></param>
        /// <param name="View"></param>
        /// <returns></returns>
        [Route("/saml/InitSSO/ExternalAccess.aspx")]
        public async Task<IActionResult> InitSSO(string AccessType, string Bookmark, string Profile, string Object, string UserType, string View)
        {
            // An empty sMainURL makes the query start with "/?", so InitSSO(string) accepts it as
            // a local return URL. The one-argument call binds to the returnUrl overload, because
            // this overload needs six arguments.
            string queryParameters = ExternalAccessQuery(string.Empty, AccessType, Bookmark, Profile, Object, UserType, View);
            var result = await InitSSO(queryParameters);
            return result;
        }

        /// <summary>
        /// The query of the ExternalAccess.aspx entries' return link, after sMainURL: AccessType
        /// always, the other values only when given, every value escaped.
        /// </summary>
        private static string ExternalAccessQuery(string sMainURL, string AccessType, string Bookmark, string Profile, string Object, string UserType, string View)
        {
            // AccessType is always written, and null becomes an empty value. The other keys are
            // added in a fixed order, and only when not blank. Example: sMainURL "", AccessType "A
            // b", View "V" gives "/?AccessType=A%20b&View=V". EscapeDataString also encodes '&'
            // and '=' inside values, so a value cannot split the query.
            string queryParameters = $"{sMainURL}/?{nameof(AccessType)}={Uri.EscapeDataString(AccessType ?? string.Empty)}";
            if (!string.IsNullOrWhiteSpace(Bookmark))
            {
                queryParameters = $"{queryParameters}" +
                $"&{nameof(Bookmark)}={Uri.EscapeDataString(Bookmark)}";
            }
            if (!string.IsNullOrWhiteSpace(Profile))
            {
                queryParameters = $"{queryParameters}" +
                $"&{nameof(Profile)}={Uri.EscapeDataString(Profile)}";
            }
            if (!string.IsNullOrWhiteSpace(Object))
            {
                queryParameters = $"{queryParameters}" +
                $"&{nameof(Object)}={Uri.EscapeDataString(Object)}";
            }
            if (!string.IsNullOrWhiteSpace(UserType))
            {
                queryParameters = $"{queryParameters}" +
                $"&{nameof(UserType)}={Uri.EscapeDataString(UserType)}";
            }
            if (!string.IsNullOrWhiteSpace(View))
            {
                queryParameters = $"{queryParameters}" +
                $"&{nameof(View)}={Uri.EscapeDataString(View)}";
            }
            return queryParameters;
        }
        #endregion For ExternalAccess.aspx for PartnerLink support

        #region SAML

        /// <summary>
        /// Initialize SSO request
        /// </summary>
        /// <param name="returnUrl"></param>
        /// <returns></returns>
        public async Task<IActionResult> InitSSO(string returnUrl = "/")
        {
            // PartnerName names the identity provider partner in the SAML configuration. When it
            // is missing, the action throws instead of redirecting to the error page.
            string sPartnerName = _configuration["PartnerName"];
            if (string.IsNullOrWhiteSpace(sPartnerName))
            {
                _logger.LogError("Call to initialize SSO failed due to empty partnername - InitSSO");
                throw new InvalidOperationException("Federated Authentication: Incorrect configuration detected. Please contact your system administrator.");
            }

            // An empty or non-local return URL becomes "/", so only a local path is sent out as
            // relay state.
            returnUrl = GetLocalReturnUrl(returnUrl);
            // The service provider writes the authentication request to the response. returnUrl
            // goes out as the relay state, and AssertionConsumerService reads it back as
            // RelayState to use as the return URL.
            await _samlServiceProvider.InitiateSsoAsync(sPartnerName, returnUrl);
            _logger.LogInformation("Call to initialize SSO called InitSSO");

            // The response has already been written by InitiateSsoAsync, so no further content is
            // produced here.
            return new EmptyResult();
        }

        /// <summary>
        /// Receive SSO request from IdP and process the samlResponse
        /// </summary>
        /// <returns></returns>
        public async Task<IActionResult> AssertionConsumerService()
        {
            _logger.LogInformation("Call to receive SSO initiated - AssertionConsumerService.");

            // Filled by the assertion handler below while ReceiveSsoAsync runs; it stays empty if
            // the handler never fires.
            string sessionIndexSSO = string.Empty;
            // The handler must be subscribed before ReceiveSsoAsync, because it runs while the
            // assertion is processed. It throws when the assertion has no authentication
            // statement.
            _samlServiceProvider.Events.OnSamlAssertionReceived += (HttpContext, samlAssertion) =>
            {
                IList<AuthnStatement> authStatements = samlAssertion.GetAuthenticationStatements();
                if ((authStatements == null) ||
                    (!authStatements.Any()))
                {
                    _logger.LogError("Call to receive SSO failed - AssertionConsumerService due to missing authentiaton statement from IdP.");
                    throw new InvalidOperationException("SAML response does not provide the authentiation statement in the response.");
                }
                // Only the first authentication statement's SessionIndex is kept. InitSLO later
                // reads the same index back from the logout request.
                sessionIndexSSO = (authStatements != null) && (authStatements.Count > 0) ? authStatements[0].SessionIndex : string.Empty;
            };

            // The result carries the asserted user ID, its attribute list and the relay state that
            // InitSSO sent out.
            var samlSpResult = await _samlServiceProvider.ReceiveSsoAsync();
            // When either the user ID or the relay state is blank, no event is raised and the
            // browser goes to the error page.
            if ((string.IsNullOrWhiteSpace(samlSpResult.RelayState)) ||
                (string.IsNullOrWhiteSpace(samlSpResult.UserID)))
            {
                _logger.LogError($"Call to receive SSO failed - {nameof(AssertionConsumerService)} due to empty userID {samlSpResult.UserID} or empty relaystate {samlSpResult.RelayState}.");

                //Redirect to ErrorView()
                return RedirectToAction(_ErrorPage, "Briritor");
            }

            _logger.LogInformation("Process received SSO - reading attributes - AssertionConsumerService.");
            // Attributes are grouped by name into value lists (see ReadSAMLAttributes).
            var attributesSamlAttributes = ReadSAMLAttributes(samlSpResult.UserID, samlSpResult.Attributes);

            JObject eventData = new JObject();
            eventData["Authentication"] = "SingleSignOnLogin";
            // The event data and the event type carry the same label, "SingleSignOnLogin".
            BrowserRequestEvent requestEvent = CreateRequestEvent(eventData);
            requestEvent.SetEventType("SingleSignOnLogin");

            string sUserName = samlSpResult.UserID;
            string sReturnUrl = samlSpResult.RelayState;
            // Passed by ref: sReturnUrl keeps only the path, and the query values move into the
            // dictionary. Example: "/?AccessType=A&View=V" becomes "/" with {AccessType: A, View:
            // V}.
            Dictionary<string, string> dtQueryParams = ProcessForQueryPrams(ref sReturnUrl);

            // UniqueBrowserID comes from the "saml-session" cookie and is null when the cookie is
            // absent.
            requestEvent.RequestSpecificData = new SAMLAssertionRequestModel()
            {
                UserName = sUserName,
                ReturnUrl = sReturnUrl,
                SamlAttributes = attributesSamlAttributes,
                SessionIdSSO = sessionIndexSSO,
                UniqueBrowserID = this.HttpContext.Request.Cookies["saml-session"],
                dtQueryParams = dtQueryParams
            };

            // The session manager handles the login event. The explicit cast that follows throws
            // if a different response model type comes back.
            var responseData = await HandlePresentationCallAsync(async () =>
            {
                BaseResponseModel responseModel = await _presentationSessionManager.HandleEventAsync(requestEvent);
                return responseModel;
            });
            SAMLAssertionResponseModel samlResponse = (SAMLAssertionResponseModel)responseData;
            _logger.LogInformation("Process received SSO - HandlePresentationCallAsync - AssertionConsumerService.");

            // A blank RedirectURL from the session manager sends the browser to the error page;
            // otherwise the browser goes to that URL.
            if (string.IsNullOrWhiteSpace(samlResponse.RedirectURL))
            {
                _logger.LogError("Process received SSO - redirect failed - AssertionConsumerService.");

                //Redirect to ErrorView()
                return RedirectToAction(_ErrorPage, "Briritor");
            }
            else
            {
                return Redirect(samlResponse.RedirectURL);
            }
        }

        /// <summary>
        /// Initialize the SLO
        /// </summary>
        /// <param name="returnUrl"></param>
        /// <returns></returns>
        public async Task<IActionResult> InitSLO(string returnUrl = null)
        {
            bool bException = false;
            string sPartnerName = _configuration["PartnerName"];
            string sessionIndexSLO = string.Empty;
            string sessionIndexSSO = string.Empty;
            string sUname = string.Empty;

            // The handler fires when the service provider builds the logout request. It records
            // the NameID, the request ID and the first session index, or an empty string if there
            // is none. Returning the request unchanged lets it be sent as built. It must be
            // subscribed before InitiateSloAsync so the values exist when the request model is
            // filled.
            _samlServiceProvider.Events.OnLogoutRequestCreated += (HttpContext, anLogoutRequest) =>
            {
                sUname = anLogoutRequest.NameID.Name;
                sessionIndexSLO = anLogoutRequest.ID;
                sessionIndexSSO = anLogoutRequest.SessionIndexes?.FirstOrDefault()?.Index ?? string.Empty;
                return anLogoutRequest;
            };

            JObject eventData = new JObject();
            eventData["Authentication"] = "SingleSignOnLogout";
            BrowserRequestEvent requestEvent = CreateRequestEvent(eventData);
            requestEvent.SetEventType("SingleSignOnLogout");

            // Unlike GetLocalReturnUrl, a non-local URL becomes null rather than "/", so no relay
            // state is sent.
            if (returnUrl != null && !Url.IsLocalUrl(returnUrl))
            {
                returnUrl = null;
            }
            // The logout reason is null, and returnUrl is passed as relay state. The service
            // provider writes the logout request to the response.
            await _samlServiceProvider.InitiateSloAsync(sPartnerName, null, returnUrl);
            _logger.LogInformation("Call to initialize SLO called InitSLO");

            // The model is built after InitiateSloAsync so the captured name and IDs are set.
            // SessionIdSLO holds the logout request ID, which SLOService later receives back as
            // InResponseTo.
            requestEvent.RequestSpecificData = new SAMLAssertionRequestModel()
            {
                UserName = sUname,
                SessionIdSSO = sessionIndexSSO,
                SessionIdSLO = sessionIndexSLO,
                SignOutInProgress = true
            };
            var responseData = await HandlePresentationCallAsync(async () =>
            {
                BaseResponseModel responseModel = await _presentationSessionManager.HandleEventAsync(requestEvent);
                return responseModel;
            });
            SAMLAssertionResponseModel samlResponse = (SAMLAssertionResponseModel)responseData;
            _logger.LogInformation("Process for init SLO - HandlePresentationCallAsync - InitSLO.");

            return !bException ? new EmptyResult() : RedirectToAction(_ErrorPage, "Briritor");
        }

        /// <summary>
        /// Process SLO
        /// </summary>
        /// <returns></returns>
        public async Task<IActionResult> SLOService()
        {
            string sessionIndexSLO = string.Empty;
            string sessionUserSLO = string.Empty;

            // ReceiveSloAsync gets either a logout response or a logout request. The handler for
            // that kind of message fills its local, and the other local stays empty.
            _samlServiceProvider.Events.OnLogoutResponseReceived += (httpContext, LogoutResponse, LogoutResponses) =>
            {
                // By the SAML protocol, InResponseTo equals the ID of the logout request that
                // InitSLO recorded as SessionIdSLO. This lets both logout events refer to the same
                // value.
                sessionIndexSLO = LogoutResponse.InResponseTo;
            };

            _samlServiceProvider.Events.OnLogoutRequestReceived += (HttpContext, LogoutRequest, LogoutResponses) =>
            {
                sessionUserSLO = LogoutRequest.NameID.Name;
            };

            ComponentSpace.Saml2.ISloResult sloResult = await _samlServiceProvider.ReceiveSloAsync();
            // A message that is not a response is a logout request from the identity provider.
            // SendSloAsync sends the logout response back to it.
            if (!sloResult.IsResponse)
            {
                _logger.LogInformation($"User {sessionUserSLO} getting logged as IdP initiated SLO.");
                await _samlServiceProvider.SendSloAsync();
            }

            JObject eventData = new JObject();
            eventData["Authentication"] = "SingleSignOnLogout";
            BrowserRequestEvent requestEvent = CreateRequestEvent(eventData);
            requestEvent.SetEventType("SingleSignOnLogout");

            // SignOutInProgress is false here and true in InitSLO. The user name is filled only
            // for identity-provider-started logout, and SessionIdSLO only when a response arrives.
            requestEvent.RequestSpecificData = new SAMLAssertionRequestModel()
            {
                UserName = sessionUserSLO,
                SessionIdSLO = sessionIndexSLO,
                SignOutInProgress = false
            };

            var responseData = await HandlePresentationCallAsync(async () =>
            {
                BaseResponseModel responseModel = await _presentationSessionManager.HandleEventAsync(requestEvent);
                return responseModel;
            });
            SAMLAssertionResponseModel samlResponse = (SAMLAssertionResponseModel)responseData;

            // Both the request and the response case end with a redirect to the Logout action on
            // Briritor.
            return RedirectToAction("Logout", "Briritor");
        }

        public async Task<IActionResult> MetadataExport()
        {
            // The metadata is built from the configured SAML settings and turned into an
            // XmlElement for writing.
            var metadata = await _configurationToMetadata.ExportAsync();
            var xmlElement = metadata.ToXml();

            // Write out the metadata as XML.
            Response.ContentType = "text/xml";
            // The attachment disposition makes browsers download the body as metadata.xml instead
            // of showing it.
            Response.Headers.Add("Content-Disposition", "attachment; filename=\"metadata.xml\"");
            // Async must be enabled for the XmlWriter's asynchronous disposal below. The output is
            // UTF-8, indented, and has no XML declaration.
            var settings = new System.Xml.XmlWriterSettings();
            settings.Async = true;
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;

            using (var buffer = new System.IO.MemoryStream())
            {
                using (var writer = System.Xml.XmlWriter.Create(buffer, settings))
                {
                    xmlElement.WriteTo(writer);
                    // The async dispose flushes the writer to the buffer, which is then copied to
                    // the response body without a blocking write.
                    await writer.DisposeAsync();
                }
                // The position is rewound after writing; without this, CopyToAsync would start at
                // the end and copy nothing.
                buffer.Position = 0;
                await buffer.CopyToAsync(Response.Body);
            }
            _logger.LogInformation("Call to export current SAML metadata information - MetadataExport");

            return await Task.FromResult(new EmptyResult());
        }

        public async Task<IActionResult> MetadataImport()
        {
            // Renders the MetadataImport view with a model whose UserName holds fixed text.
            SAMLAssertionRequestModel importModel = new SAMLAssertionRequestModel()
            {
                UserName = "Test message - MetadataImport."
            };
            return View("MetadataImport", importModel);
        }

        /// <summary>
        /// General method to read SAML attributes  
        /// </summary>
        /// <param name="sUserID"></param>
        /// <param name="attrubuteSamlAttributes"></param>
        /// <returns></returns>
        private IDictionary<string, List<string>> ReadSAMLAttributes(string sUserID
            , IList<SamlAttribute> attrubuteSamlAttributes)
        {
            // Maps each attribute name to its values as strings. A null or empty list gives an
            // empty dictionary, and attributes with no values get no key at all.
            IDictionary<string, List<string>> dtSamlAttribute = new ConcurrentDictionary<string, List<string>>();
            if (attrubuteSamlAttributes == null || attrubuteSamlAttributes.Count <= 0)
            {
                _logger.LogInformation("SAML attributes absend in Sisngle Sign On Handler parameter.");
                return dtSamlAttribute;
            }

            foreach (var attrubuteSamlAttribute in attrubuteSamlAttributes)
            {
                List<string> lsSamlAttributeValue = new List<string>();
                if (attrubuteSamlAttribute.AttributeValues == null ||
                    attrubuteSamlAttribute.AttributeValues.Count <= 0)
                {
                    _logger.LogInformation($"{nameof(AssertionConsumerService)}, User Session ID : {sUserID}, attribute name: {attrubuteSamlAttribute.Name} value: not defined");
                    continue;
                }

                lsSamlAttributeValue.AddRange(attrubuteSamlAttribute.AttributeValues.Select(attributeValue => attributeValue.ToString()));
                // A repeated attribute name merges its values into the existing list, skipping any
                // value already there. The first list is stored as given, so its own repeats stay.
                // Example: role=[A,A] followed by role=[A,B] gives role=[A,A,B].
                if (!dtSamlAttribute.ContainsKey(attrubuteSamlAttribute.Name))
                {
                    dtSamlAttribute.Add(attrubuteSamlAttribute.Name, lsSamlAttributeValue);
                }
                else
                {
                    List<string> ltName = dtSamlAttribute[attrubuteSamlAttribute.Name];
                    foreach (string sName in lsSamlAttributeValue)
                    {
                        if (!ltName.Contains(sName))
                        {
                            ltName.Add(sName);
                        }
                    }
                }

                // One log entry per attribute lists its name and the values read from this
                // occurrence.
                StringBuilder sLogInfo = new StringBuilder();
                sLogInfo.AppendLine($"{nameof(AssertionConsumerService)} add attribute name: {attrubuteSamlAttribute.Name} values:");
                foreach (string sName in lsSamlAttributeValue)
                {
                    sLogInfo.AppendLine($"                                 {sName}");
                }
                _logger.LogInformation("User Session SSO details : " + sLogInfo.ToString());
            }

            return dtSamlAttribute;
        }

        #endregion SAML

        #region WINDOWS

        #region For ExternalAccess.aspx for PartnerLink support
        /// <summary>
        /// For ExternalAccess.aspx for PartnerLink support. This routes the requestUrl to InitWindowsSSO method below.
        /// </summary>
        /// <param name="AccessType"></param>
        /// <param name="Bookmark"></param>
        /// <param name="Profile"></param>
        /// <param name="Object"></param>
        /// <param name="UserType"></param>
        /// <param name="View"></param>
        /// <returns></returns>
        [Route("/saml/InitWindowsSSO/ExternalAccess.aspx")]
        public async Task<IActionResult> InitWindowsSSO(string AccessType, string Bookmark, string Profile, string Object, string UserType, string View)
        {
            // Same forwarding as the SAML ExternalAccess route, but into InitWindowsSSO.
            string queryParameters = ExternalAccessQuery(string.Empty, AccessType, Bookmark, Profile, Object, UserType, View);
            var result = await InitWindowsSSO(queryParameters);
            return result;
        }
        #endregion For ExternalAccess.aspx for PartnerLink support

        public async Task<IActionResult> InitWindowsSSO(string returnUrl = "/")
        {
            returnUrl = GetLocalReturnUrl(returnUrl);
            JObject eventData = new JObject();
            eventData["Authentication"] = "WindowsSignOnLogin";
            BrowserRequestEvent requestEvent = CreateRequestEvent(eventData);
            requestEvent.SetEventType("WindowsSignOnLogin");

            // The user name is the identity the host's authentication set on the request, with no
            // claim override.
            string sUserName = HttpContext.User.Identity.Name;
            // When the app runs under a path base, that base replaces the return URL. Example:
            // PathBase "/app" gives returnUrl "/app". ProcessForQueryPrams then finds no "?" and
            // returns an empty dictionary.
            if (!string.IsNullOrWhiteSpace(HttpContext.Request.PathBase))
            {
                returnUrl = HttpContext.Request.PathBase;
            }

            Dictionary<string, string> dtQueryParams = ProcessForQueryPrams(ref returnUrl);
            requestEvent.RequestSpecificData = new WindowsSSORequestModel()
            {
                UserName = sUserName,
                ReturnUrl = returnUrl,
                UniqueBrowserID = HttpContext.Request.Cookies["saml-session"],
                dtQueryParams = dtQueryParams
            };

            var responseData = await HandlePresentationCallAsync(async () =>
            {
                BaseResponseModel responseModel = await _presentationSessionManager.HandleEventAsync(requestEvent);
                return responseModel;
            });
            WindowsSSOResponseModel samlResponse = (WindowsSSOResponseModel)responseData;
            _logger.LogInformation("Process received Windows SSO - HandlePresentationCallAsync - InitWindowsSSO.");

            // Without a RedirectURL this action returns an empty result, not the error page that
            // AssertionConsumerService uses.
            if (!string.IsNullOrWhiteSpace(samlResponse.RedirectURL))
            {
                return Redirect(samlResponse.RedirectURL);
            }
            return await Task.FromResult(new EmptyResult());
        }

        /// <summary>
        /// Windows logout sends no protocol message. It only tells the session manager, with
        /// SignOutInProgress true, and then redirects to Logout.
        /// </summary>
        public async Task<IActionResult> InitWinSLO(string returnUrl = null)
        {
            bool bException = false;

            JObject eventData = new JObject();
            eventData["Authentication"] = "WindowsSignOnLogout";
            BrowserRequestEvent requestEvent = CreateRequestEvent(eventData);
            requestEvent.SetEventType("WindowsSignOnLogout");
            _logger.LogInformation("Call to initialize Windows SLO called InitWinSLO");

            string sUserName = HttpContext.User.Identity.Name;
            requestEvent.RequestSpecificData = new WindowsSSORequestModel()
            {
                UserName = sUserName,
                UniqueBrowserID = HttpContext.Request.Cookies["saml-session"],
                SignOutInProgress = true
            };

            var responseData = await HandlePresentationCallAsync(async () =>
            {
                BaseResponseModel responseModel = await _presentationSessionManager.HandleEventAsync(requestEvent);
                return responseModel;
            });
            WindowsSSOResponseModel samlResponse = (WindowsSSOResponseModel)responseData;
            _logger.LogInformation("Process for InitWinSLO - HandlePresentationCallAsync - InitWinSLO.");

            return bException ? RedirectToAction(_ErrorPage, "Briritor") : RedirectToAction("Logout", "Briritor");
        }

        #endregion WINDOWS

        #region OAUTH

        #region For ExternalAccess.aspx for PartnerLink support
        /// <summary>
        /// For ExternalAccess.aspx for PartnerLink support. This routes the requestUrl to InitOAuthSSO method below.
        /// </summary>
        /// <param name="AccessType"></param>
        /// <param name="Bookmark"></param>
        /// <param name="Profile"></param>
        /// <param name="Object"></param>
        /// <param name="UserType"></param>
        /// <param name="View"></param>
        /// <returns></returns>
        [Route("/saml/InitOAuthSSO/ExternalAccess.aspx")]
        public async Task<IActionResult> InitOAuthSSO(string AccessType, string Bookmark, string Profile, string Object, string UserType, string View)
        {
            // For a user who is not yet signed in, the query is prefixed with
            // "/ExternalAccess.aspx", giving "/ExternalAccess.aspx/?AccessType=...". InitOAuthSSO
            // then uses that path as the challenge redirect. A signed-in user gets the plain
            // "/?AccessType=..." form.
            string sMainURL = (this.HttpContext.User.Identity.Name == null) ? "/ExternalAccess.aspx" : string.Empty;

            string queryParameters = ExternalAccessQuery(sMainURL, AccessType, Bookmark, Profile, Object, UserType, View);
            var result = await InitOAuthSSO(queryParameters);
            return result;
        }
        #endregion For ExternalAccess.aspx for PartnerLink support

        public async Task<IActionResult> InitOAuthSSO(string returnUrl = "/")
        {
            returnUrl = GetLocalReturnUrl(returnUrl);
            JObject eventData = new JObject();
            eventData["Authentication"] = "OAuthSignOnLogin";
            BrowserRequestEvent requestEvent = CreateRequestEvent(eventData);
            requestEvent.SetEventType("OAuthSignOnLogin");

            // Optional setting that names a claim type whose value replaces the identity name as
            // the user name.
            string sClaimTypeKey = _configuration.GetValue<string>("Token:OAuth:ClaimTypeNameField");
            // A null identity name means the user is not signed in. Challenge starts the default
            // challenge scheme, and RedirectUri returns the browser to the local returnUrl
            // afterwards. No event is raised on this path.
            if (this.HttpContext.User.Identity.Name == null)
            {
                return Challenge(new AuthenticationProperties() { RedirectUri = returnUrl });
            }

            string sUserName = HttpContext.User.Identity.Name;
            if (!string.IsNullOrWhiteSpace(sClaimTypeKey))
            {
                // Takes the first claim whose type matches case-insensitively and whose value is
                // not blank. Example: setting "upn" and a claim "UPN"="u1" give sUserName "u1".
                // With no such claim, the identity name stays.
                string? sOverridePrimaryClaimValue = this.HttpContext.User.Claims.FirstOrDefault(iclaim => string.Equals(iclaim.Type, sClaimTypeKey, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(iclaim.Value))?.Value;
                if (!string.IsNullOrWhiteSpace(sOverridePrimaryClaimValue))
                {
                    sUserName = sOverridePrimaryClaimValue;
                }
            }
            // Every claim of the user is passed on as attributes, grouped by claim type.
            IDictionary<string, List<string>> attributesSamlAttributes = ReadOAUTHAttributes(sUserName, HttpContext.User.Claims);

            // A non-empty path base replaces the return URL here as well, just as in
            // InitWindowsSSO.
            if (!string.IsNullOrWhiteSpace(HttpContext.Request.PathBase))
            {
                returnUrl = HttpContext.Request.PathBase;
            }

            Dictionary<string, string> dtQueryParams = ProcessForQueryPrams(ref returnUrl);
            requestEvent.RequestSpecificData = new OAuthSSORequestModel()
            {
                UserName = sUserName,
                ReturnUrl = returnUrl,
                OAUTHAttributes = attributesSamlAttributes,
                UniqueBrowserID = HttpContext.Request.Cookies["saml-session"],
                dtQueryParams = dtQueryParams
            };

            var responseData = await HandlePresentationCallAsync(async () =>
            {
                BaseResponseModel responseModel = await _presentationSessionManager.HandleEventAsync(requestEvent);
                return responseModel;
            });
            OAuthSSOResponseModel samlResponse = (OAuthSSOResponseModel)responseData;
            _logger.LogInformation("Process received OAuth SSO - HandlePresentationCallAsync - InitOAuthSSO.");

            if (!string.IsNullOrWhiteSpace(samlResponse.RedirectURL))
            {
                return Redirect(samlResponse.RedirectURL);
            }
            return await Task.FromResult(new EmptyResult());
        }

        public IActionResult InitOAuthSLO(string returnUrl = "/")
        {
            _logger.LogInformation("Call to initialize OAUTH SLO called InitOAuthSLO");
            // Signs out of both the "Cookies" and "OpenIdConnect" schemes and then returns to the
            // local return URL, or "/". Unlike the other logouts, no session manager event is
            // raised.
            return new SignOutResult(new List<string>(new[] { "Cookies", "OpenIdConnect" }), new AuthenticationProperties { RedirectUri = GetLocalReturnUrl(returnUrl) });
        }

        private IDictionary<string, List<string>> ReadOAUTHAttributes(string sUserID
            , IEnumerable<Claim> attrubuteOATHClaims)
        {
            // Groups claim values by claim type. Unlike ReadSAMLAttributes, repeated values are
            // kept. Example: two "role" claims with value "A" give role=[A,A]. All type=value
            // pairs go into a single log entry.
            IDictionary<string, List<string>> dtOAUTHAttribute = new ConcurrentDictionary<string, List<string>>();

            StringBuilder sLogInfo = new StringBuilder();
            foreach (var attrubuteOATHClaim in attrubuteOATHClaims)
            {
                var lsOATHAttributeValue = new List<string>() { attrubuteOATHClaim.Value };
                if (!dtOAUTHAttribute.ContainsKey(attrubuteOATHClaim.Type))
                {
                    dtOAUTHAttribute.Add(attrubuteOATHClaim.Type, lsOATHAttributeValue);
                }
                else
                {
                    dtOAUTHAttribute[attrubuteOATHClaim.Type].Add(attrubuteOATHClaim.Value);
                }
                sLogInfo.AppendLine($"{attrubuteOATHClaim.Type} = {attrubuteOATHClaim.Value}");
            }

            _logger.LogInformation("User Session OAUTH details : " + sLogInfo.ToString());
            return dtOAUTHAttribute;
        }

        #endregion OAUTH

        private string GetLocalReturnUrl(string returnUrl)
        {
            // Returns "/" for null, empty or non-local input, such as an absolute URL or one
            // starting with "//". A local path such as "/home?x=1" is returned unchanged.
            return !string.IsNullOrEmpty(returnUrl) && Url.IsLocalUrl(returnUrl) ? returnUrl : "/";
        }

        private Dictionary<string, string> ProcessForQueryPrams(ref string sReturnURL)
        {
            Dictionary<string, string> queryParams = new Dictionary<string, string>();
            // A URL of "/" or "" is left as is, with an empty dictionary.
            if (sReturnURL.Length > 1)
            {
                // Splitting on "?" keeps the first segment as the URL and parses only the last as
                // the query. Example: "/p?a=1?b=2" becomes "/p" with {b: 2}.
                List<string> lsReturnURL = sReturnURL.Split("?").ToList();

                Dictionary<string, Microsoft.Extensions.Primitives.StringValues> qp = QueryHelpers.ParseQuery(lsReturnURL.Count > 1 ? lsReturnURL.LastOrDefault() : string.Empty);
                foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> queryParam in qp)
                {
                    // ParseQuery percent-decodes values and groups repeated keys. The implicit
                    // string conversion joins them with commas, so "a=1&a=2" gives "1,2".
                    queryParams.Add(queryParam.Key, queryParam.Value);
                }
                sReturnURL = lsReturnURL.FirstOrDefault();
            }
            return queryParams;
        }

    }
}
