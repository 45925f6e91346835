/*
 * Handles the ASP.NET application and session lifecycle. At startup it initializes the core
 * application, then configures Web API routes, the anti-forgery cookie, dashboards and
 * bearer-token support, each in its own try block. On every request it sets response headers,
 * including Expect-CT when enabled, and shows the error page for missing page files. Sessions are
 * recorded in the static WebUserSessions registry when they start and removed when they end.
 * Between those points, AcquireRequestState signs out any session whose logout has been requested.
 * At shutdown it logs the reason, read partly through reflection, before the application is
 * disposed.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.Hosting;
using System.Security.Principal;
using System.IO;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;
using QuanoLix;
using AlfaCore;
using QuanoLix.Browser;
using SolnoLor.Common;
using SolnoLor.Code;
using System.Net;
using System.Web.Http;
using System.Web.Routing;
using Microsoft.Owin;
using AlfaCore.Authentication;
using MibeNor.Model.Configuration;
using SolnoLor.Code.Msal;
using System.Security.Claims;
using System.Collections.Generic;
using Microsoft.Identity.Client;
using SolnoLor.Code.JWT;
namespace SolnoLor
{
	/// <summary>
	/// Global
	/// </summary>
	public class Global : HttpApplication
	{
        /// <summary>
        /// This registry is shared by all requests and is keyed by session id. Session_Start adds
        /// entries, AcquireRequestState reads an entry's LogoutRequested flag, and both logout and
        /// Session_End remove entries.
        /// </summary>
        public static AlfaWebUserSessions WebUserSessions = new AlfaWebUserSessions();

		void Application_Start(Object sender, EventArgs e)
		{			
			AlfaWebApplication.BinPath = Server.MapPath("~/bin");
			AlfaWebApplication.InitBriritorApplication(this);
            // If initialization leaves MainMS null, startup ends here, so no Web API routes,
            // anti-forgery settings, dashboards or bearer helper are configured.
            if (AlfaWebApplication.MainMS == null)
            {
                LogHelper.WriteError(LogSubjects.Exception, "System can not be initialized");
                return;
            }

            // These three calls share one try block. If Web API registration throws, route
            // registration and the anti-forgery setup are skipped too, and the failure is logged
            // only at debug level.
            try
            {
                GlobalConfiguration.Configure(WebApiConfig.Register);
                RouteConfig.RegisterRoutes(RouteTable.Routes);
                ConfigureAntiForgeryTokens();
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, "GlobalConfiguration.Configure(WebApiConfig.Register) " + ex.Message, ex);
            }

            try
            {
                DevExpressConfig.ConfigureDevExpressDashboards();
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Exception, string.Format("DevExpressConfig.ConfigureDevExpressDashboards() has completed with error: '{0}'. DevExpress dashboards may be inoperational.", ex.Message), ex);
            }

            try
            {
                // The bearer helper is initialized with the main alias. A failure is logged and
                // startup still completes.
                ApiBearearHelper.Init(AlfaWebApplication.MainMS.Alias);
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfo(LogSubjects.Exception, "ApiBearearHelper.Init failed, no api usage possible");
                LogHelper.WriteDebug(LogSubjects.Exception, "ApiBearearHelper.Init " + ex.Message, ex);
            }                
        }

        private static void ConfigureAntiForgeryTokens()
        {
            // This sets the cookie name that the System.Web.Helpers anti-forgery token support
            // uses for every request.
            System.Web.Helpers.AntiForgeryConfig.CookieName = "BriritorAntiForgeryToken";
        }

        void Application_End(object sender, EventArgs e)
		{
            // The three values start as empty strings so the check below can tell when nothing
            // could be gathered.
            string shutdownReason = "";
            string shutdownMessage = "";
            string shutdownStack = "";

            //  Log Application_End event (why iis app ends)

            try
            {
                // Browser shutdown and the reflection reads share one try block with an empty
                // catch. A failure at any step leaves the remaining values empty, but the log
                // entry and the dispose below still run.
                AlfaInternalWebBrowser.Shutdown();
                shutdownReason = HostingEnvironment.ShutdownReason.ToString();

                // This reads the private static HttpRuntime instance through reflection. The
                // shutdown message and stack fields are then read from that instance only when it
                // was found.
                System.Web.HttpRuntime runtime = (System.Web.HttpRuntime)typeof(System.Web.HttpRuntime).InvokeMember("_theRuntime",
                    BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetField, //NOTE: Suppression is OK here. We are interested in framework private field.
                    null,
                    null,
                    null);

                if (runtime != null)
                {
                    shutdownMessage = (string)runtime.GetType().InvokeMember("_shutDownMessage",
                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, //NOTE: Suppression is OK here. We are interested in framework private field.
                        null,
                        runtime,
                        null);

                    shutdownStack = (string)runtime.GetType().InvokeMember("_shutDownStack",
                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, //NOTE: Suppression is OK here. We are interested in framework private field.
                        null,
                        runtime,
                        null);
                }
            }
            catch { }            

            StringBuilder logMessage = new StringBuilder(512);
            logMessage.Append("\r\nApplication shutdown reason: \r\n");
            // Each part is appended only when it is non-empty. For example, a reason of
            // ConfigurationChange with no message or stack produces "\r\nApplication shutdown
            // reason: \r\nConfigurationChange".
            if (!string.IsNullOrEmpty(shutdownReason))
            {
                logMessage.Append(shutdownReason);
            }

            if (!string.IsNullOrEmpty(shutdownMessage))
            {
                logMessage.Append("\r\n\r\nShutdown message: \r\n");
                logMessage.Append(shutdownMessage);
            }

            if (!string.IsNullOrEmpty(shutdownStack))
            {
                logMessage.Append("\r\n\r\nShutdown stack: \r\n");
                logMessage.Append(shutdownStack);
            }

            if (shutdownReason == "" && shutdownMessage == "" && shutdownStack == "") logMessage.Append("No shutdown details available.");
            // The variable is reused to hold the full log text, which is written as a warning.
            shutdownReason = logMessage.ToString();

            LogHelper.WriteWarning (LogSubjects.Exception, shutdownReason);			
			
			// The application is disposed only after the shutdown details have been logged.
			AlfaWebApplication.DisposeBriritorApplication(this);
		}

		void Application_Error(object sender, EventArgs e)
		{		
			// Any exception that reaches this handler is logged and the response is redirected to
			// the error page through ShowErrPage.
			Exception	lastEx = Server.GetLastError();
			//NOTE: By error that cannot be handled in application_Error method we won't get here. 
			ShowErrPage(Request, Response, lastEx as Exception);
		}

        void Application_BeginRequest()
        {
            //Current frontend solution doesn't support the cache, but by default asp.net dosen't force disable cache 
            Response.Cache.SetCacheability(HttpCacheability.NoCache);

            var browser = Request.Browser;
            const string ieCompTag = "X-UA-Compatible";

            // Both branches end with one X-UA-Compatible header set to "IE=edge". Any existing
            // value is removed first, so the header is not duplicated.
            if (Response.Headers.ContainsKey(ieCompTag))
            {
                Response.Headers.Remove(ieCompTag);
                Response.AppendHeader(ieCompTag, "IE=edge");
            }
            else
            {
                Response.AppendHeader(ieCompTag, "IE=edge");
            }
            
            //Prevent IIS version to be delivered to user
            if (!AlfaWebApplication.IsEmbeddedWebServer)
            {
                // The Server header is removed only when the application is not running in the
                // embedded web server.
                Context.Response.Headers.Remove("Server");
            }

            //Expect-CT
            if (Context.Request.IsSecureConnection)
            {
                if (AlfaWebApplication.ExpectCtHeaderEnable)
                {
                    // Expect-CT is added only on HTTPS connections when enabled. For example, a
                    // max age of 86400 and a report URI of "x" without enforce produce
                    // "max-age=86400; report-uri="x",", and the trailing comma is then stripped.
                    // With enforce on, the value ends in " enforce;" and the comma stays.
                    var policy = new StringBuilder();
                    policy.Append(string.Format("max-age={0};", AlfaWebApplication.ExpectCtMaxAge));
                    if (!string.IsNullOrWhiteSpace(AlfaWebApplication.ExpectCtReportUri))
                    {
                        policy.Append($" report-uri=\"{AlfaWebApplication.ExpectCtReportUri}\",");
                    }

                    if (AlfaWebApplication.ExpectCtEnforcePolicy)
                    {
                        policy.Append($" enforce;");
                    }

                    var policyValue = policy.ToString();
                    var lastIndexOf = policyValue.LastIndexOf(",", StringComparison.Ordinal);
                    // The comma is removed only when it is the last character, which happens when
                    // a report URI is set and enforce is off.
                    if ((policyValue.Length - 1) ==lastIndexOf)
                    {
                        policyValue=policyValue.Remove(lastIndexOf);
                    }

                    Response.AppendHeader("Expect-CT", policyValue);
                }
            }
                
            string fileName = Request.PhysicalPath;
            // This is a case-insensitive substring match on the whole physical path, so any path
            // containing "fileexport", "api" or "dx" anywhere skips the file check.
            if (fileName.ToLowerInvariant().Contains("FileExport".ToLowerInvariant()) || fileName.ToLowerInvariant().Contains("api".ToLowerInvariant()) || fileName.ToLowerInvariant().Contains("DX".ToLowerInvariant()))
                return;

            var extension = Path.GetExtension(fileName).ToLowerInvariant();

            // Only .aspx, .ashx, .html and .htm requests are checked for a physical file. All
            // other extensions pass through.
            if (extension != ".aspx" && extension != ".ashx" && extension != ".html" && extension != ".htm")
                return;

            // When a page file is missing, an exception naming the request URL without its query
            // is passed to the error page.
            if (!File.Exists(fileName))
            {
                Exception ex = new Exception("Resource doesn't exist: " + Request.Url.GetLeftPart(UriPartial.Path));
                ShowErrPage(Request, Response, ex);
            }
        }

        /// <summary>
        /// Handles SessionId Fixation attach
        /// If a user account is changed SessionId has to be updated to block access with earlier issued SessionId
        /// This applies also for Logout
        /// https://www.owasp.org/index.php/Session_fixation
        /// </summary>       
        void Application_AcquireRequestState(object sender, EventArgs e)
        {
            // The check runs only when session state is available for the request.
            HttpContext current = HttpContext.Current;

            if (current.Session != null)
            {
                var sessionId = current.Session.SessionID;
                if (WebUserSessions.Contains(sessionId))
                {
                    var aWebUserSess = WebUserSessions[sessionId];
                    // Sign-out happens only when the registered session belongs to the current
                    // identity and a logout was requested for it.
                    if (aWebUserSess != null && aWebUserSess.SessionUserName == HttpContext.Current.User.Identity.Name && aWebUserSess.LogoutRequested)
                    {
                        try
                        {
                            // Sign-out runs only in Standard mode with forms authentication
                            // enabled, or in SSO_AAD mode. In any other mode the flag is left set
                            // and the request continues.
                            if ((FormsAuthentication.IsEnabled && AlfaRunTimeEnv.Alias.AuthConfiguration.AuthenticationMode == AuthenticationModes.Standard) || AlfaRunTimeEnv.Alias.AuthConfiguration.AuthenticationMode == AuthenticationModes.SSO_AAD)
                            {
                                // The session is removed from the registry before it is abandoned,
                                // so later requests carrying the same id no longer match an entry.
                                WebUserSessions.RemoveSession(aWebUserSess.SessionId);                                
                                FormsAuthentication.SignOut();
                                HttpContext.Current.Session.Clear();
                                HttpContext.Current.Session.Abandon();
                                //v7 Force delete session cookies
                                var s = (System.Web.Configuration.SessionStateSection)System.Configuration.ConfigurationManager.GetSection("system.web/sessionState");
                                // The session cookie name comes from the sessionState
                                // configuration and falls back to ASP.NET_SessionId when it is
                                // blank.
                                var cookieName = s.CookieName;
                                if (string.IsNullOrWhiteSpace(cookieName))
                                {
                                    cookieName = "ASP.NET_SessionId";
                                }
                                // Empty-valued HttpOnly cookies under the session and forms cookie
                                // names overwrite the client's copies in this response.
                                HttpCookie sessionIdCookie = new HttpCookie(cookieName, "");
                                sessionIdCookie.HttpOnly = true;
                                HttpContext.Current.Response.Cookies.Add(sessionIdCookie);
                                //force cookie sharing validation and delete it too
                                HttpCookie authCookie = new HttpCookie(FormsAuthentication.FormsCookieName, "");
                                authCookie.HttpOnly = true;
                                HttpContext.Current.Response.Cookies.Add(authCookie);

                            }
                        }
                        catch (Exception sexc)
                        {
                            // Any failure during sign-out is logged at debug level only, with the
                            // URL and referrer, and the request continues.
                            LogHelper.WriteDebug(LogSubjects.Exception,
                                                 string.Format("Logout redirect error {0}\r\n navigating to {1},\r\n referral {2}\r\n", sexc.Message,
                                                               Request.RawUrl,
                                                               Request.UrlReferrer), sexc);
                        }
                    }
                }

            }
        } //Application_AcquireRequestState



        void Session_Start(Object sender, EventArgs e)
        {
            // Every new session gets its own generated "alfaid" value before anything else is
            // stored.
            Session["alfaid"] = AlfaGuid.New();
						
            IAlfaSessionState aSessionState = new AlfaWebSessionState(Session);
            SubSessionManager aSubSessionManager = new SubSessionManager(aSessionState);
            // The sub-session manager is stored in the session, and Session_End retrieves and
            // disposes it from there.
            SubSessionManager.SaveToSession(aSessionState, aSubSessionManager);            

            IAlfaRequestContext aContext = new AlfaWebRequestContext(Context);
            // A request security token is created and stored in the session state.
            RequestSecurityHelper.CreateSecureTokenInSession(aContext, aSessionState);                        
            // The user agent seen at session start is kept under "_dua".
            Session["_dua"] = Request.UserAgent;

            // Registering the session here lets AcquireRequestState find it when a logout is
            // requested.
            Global.WebUserSessions.AddSession(aSessionState);

            //Logging for session tracking
            LogHelper.WriteDebug(LogSubjects.Exception, string.Format("\r\nSession {0} started,\r\n navigating to {1},\r\n referral {2}\r\n",
                                                                            Session.SessionID,
                                                                            Request.RawUrl,
                                                                            Request.UrlReferrer));

            SecureSession();

            //Delete Embeded Web Server Auth session cookies, since after switching off the windows authentication mode, the cookie is invalid and the Briritor is blocked. Cookie must be pruned manually. 
            if (Request.Cookies[".AspNet.Cookies"] != null)
            {
                // Setting an expiry date in the past tells the browser to delete the
                // ".AspNet.Cookies" cookie.
                Response.Cookies[".AspNet.Cookies"].Expires = DateTime.Now.AddDays(-1);
            }
        }

        /// <summary>
        /// Sets the cookies to HTTPS. Called from session start. 
        /// </summary>
        private void SecureSession()
        {
            //Force all session cookies to use https. It can happen, that somewhere are set the application level cookies to http only.  
            System.Web.Configuration.SessionStateSection s = (System.Web.Configuration.SessionStateSection)
                                                             System.Configuration.ConfigurationManager.GetSection("system.web/sessionState");
            var cookieName = s.CookieName;
            if (string.IsNullOrWhiteSpace(cookieName))
            {
                cookieName = "ASP.NET_SessionId";
            }
            
            try
            {
               
                // The Secure flag is set only on HTTPS requests and only when the response already
                // carries the session cookie. Any exception is ignored.
                if (Request.IsSecureConnection)
                {
                    HttpCookie sescookie = Response.Cookies[cookieName];
                    if (sescookie != null)
                        sescookie.Secure = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Temporary code to get UNQ value that is supposed to bethe Secure Hash For the session. 
        /// The value deteriories if different user is being impersonated and so it can be used to compare
        /// current impersonation and the session start impersonation
        /// </summary>
        /// <param name="httpRequest"></param>
        /// <returns></returns>
        private static string GenerateSecureToken(HttpRequest httpRequest)
        {
            // The request's host address, host name, remote user, user agent, forwarded-for header
            // and accept-language values are joined with spaces and hashed with SHA-1. The 20-byte
            // hash becomes a 40-character lowercase hex string through the "x2" format.
            var info = new StringBuilder(100);
            info.Append(httpRequest.UserHostAddress + " ");
            info.Append(httpRequest.UserHostName + " ");
            info.Append(httpRequest.ServerVariables["REMOTE_USER"] + " ");
            info.Append(httpRequest.ServerVariables["HTTP_USER_AGENT"] + " ");
            info.Append(httpRequest.ServerVariables["HTTP_X_FORWARDED_FOR"] + " ");
            info.Append(httpRequest.ServerVariables["HTTP_ACCEPT_LANGUAGE"] ?? "");

            var s = info.ToString();
            var bytes = Encoding.UTF8.GetBytes(s);
            var provider = new SHA1Cng();
            var hash = provider.ComputeHash(bytes);
            var sb = new StringBuilder();
            foreach (var t in hash)
            {
                sb.Append(t.ToString("x2"));
            }
            var token = sb.ToString();
            LogHelper.WriteInfo(LogSubjects.Exception, "Secure Token generated");
            return token;
        }

        void Session_End(Object sender, EventArgs e)
		{
            LogHelper.WriteInfo(LogSubjects.Exception, "Session_End, Session ID : " + Session.SessionID);
            try
            {
                AlfaRunTimeEnv.DeleteDirsToDelete();    // in case something remains from previous request
                IAlfaSessionState aSessionState = new AlfaWebSessionState(Session);
                SubSessionManager aSubSessionManager = SubSessionManager.GetFromSession(aSessionState);
                // The manager is disposed and removed only when the session still holds one.
                if (aSubSessionManager != null)
                {
                    aSubSessionManager.Dispose();
                    SubSessionManager.RemoveFromSession(aSessionState);
                }
                // The session is removed from the shared registry even when it held no sub-session
                // manager.
                Global.WebUserSessions.RemoveSession(Session.SessionID);
            }
            catch (Exception ex)
            {
                // Cleanup errors are logged through the error manager and at debug level, and are
                // not rethrown.
                var es = new ErrorState(ex);
                string errMsg = AlfaErrorManager.LogError(es);
                AlfaLogger.Info(errMsg);
                LogHelper.WriteDebug(LogSubjects.Exception, "Session_End: " + errMsg, ex);
            }
        }

        /// <summary>
        /// Creates new session id
        /// Replaced with mechanism Session_AcquireRequestState to guarantee change
        /// </summary>
        public static void ChangeSessionId()
        {
        }
        static void ShowErrPage(System.Web.HttpRequest aRequest, HttpResponse aResponse, Exception ex)
		{			
			// The log entry combines the raw URL, referrer, error state and exception message. The
			// response is then redirected to the error page.
			ErrorState aErrorState = new ErrorState(ex);
            string logInfo = string.Format("Navigating to {0},{1}referral {2}{3}", aRequest.RawUrl, Environment.NewLine, aRequest.UrlReferrer, Environment.NewLine);
            logInfo += string.Format("ErrorState {0},{1}Exception {2}{3}", aErrorState, Environment.NewLine, ex.Message, Environment.NewLine);
            LogHelper.WriteDebug(LogSubjects.Exception, "Session Error: " + logInfo, ex);
            SystemError.RedirectToErrorPage(aResponse, ex, true);
		}

        public static string GetAadTokenForGraph(string[] scopes)
        {
            // Builds the MSAL confidential client and looks up the cached account of the current
            // claims principal. The account lookup runs outside the try block.
            IConfidentialClientApplication cca = MsalAppBuilder.BuildConfidentialClientApplication();
            string signedInUserID = MsalAppBuilder.GetAccountId(ClaimsPrincipal.Current);
            IAccount userAccount = cca.GetAccountAsync(signedInUserID).Result;
            var graphBaseUrl = "https://graph.microsoft.com/";
            string[] scopesToRequest = new[] {
                graphBaseUrl + "Directory.Read.All",
                graphBaseUrl + "Directory.ReadWrite.All"};
            // A null or empty scope array keeps the two default Graph directory scopes. Any
            // non-empty array replaces them entirely.
            if (scopes != null && scopes.Length > 0)
            {
                scopesToRequest = scopes;
            }

            try
            {
                // The token is acquired silently, blocking on Result. Both catch blocks log a
                // warning and return an empty string instead of a token.
                AuthenticationResult result = cca.AcquireTokenSilent(scopesToRequest, userAccount).ExecuteAsync().Result;
                return result.AccessToken;
            }
            catch (MsalUiRequiredException ex)
            {
                LogHelper.WriteWarning(LogSubjects.Security, "Unable to get graph token");
                LogHelper.WriteDebug(LogSubjects.Security, "Detailed message: Unable to get graph token", ex);
                return "";
            }
            catch (Exception ex)
            {
                LogHelper.WriteWarning(LogSubjects.Security, "Unable to get graph token");
                LogHelper.WriteDebug(LogSubjects.Security, "Detailed message: Unable to get graph token", ex);
                return "";
            }
        }
    }
}
