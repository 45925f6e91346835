/*
 * Handles the SAML assertion consumer endpoint. The SAML library reads the identity provider's
 * response. The page then checks the relay URL, signs the user in with a forms-authentication
 * cookie and redirects. ReceiveSSO supplies the user name, the attributes and the target URL. A
 * target that is blank, mentions "slo" or fails IsLocalUrl becomes the application root. Attribute
 * values are merged by name into a dictionary, which is stored in session only when
 * Global.WebUserSessions has an entry for the current session ID. SAML failures and an empty user
 * name end on the error page instead.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;
using AlfaCore;
using QuanoLix;
using SolnoLor.Code;

namespace SolnoLor.SAML
{
    public partial class AssertionConsumerService : System.Web.UI.Page
    {
        /// <summary>
        /// Session key for an IDictionary&lt;string, List&lt;string&gt;&gt; that maps each
        /// attribute name to its values; it is public so code outside this page can refer to the
        /// same key.
        /// </summary>
        public const string AttributesSessionKey = "SAMLAttributes";

        private bool IsLocalUrl(string url)
        {
            // The caller passes only non-blank values, so url is not null here; trimming first
            // keeps leading spaces from hiding a "//" prefix.
            string candidate = url.Trim();
            // A leading ~ is dropped, so "~/home" is tested as "/home".
            if (candidate.StartsWith("~", StringComparison.Ordinal))
                candidate = candidate.Substring(1);
            // A backslash or a leading "//" is rejected outright, because browsers can read such a
            // value as a host part (a protocol-relative URL).
            if (candidate.IndexOf('\\') >= 0 || candidate.StartsWith("//", StringComparison.Ordinal))
                return false;
            Uri target;
            // A relative candidate is resolved against Request.Url and an absolute one replaces
            // it, so the checks below see the final scheme and host.
            if (!Uri.TryCreate(Request.Url, candidate, out target))
                return false;
            // Rules out schemes such as javascript: or mailto:, which resolve but are not page
            // addresses.
            if (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps)
                return false;
            return string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Session can be null when session state is not available for the request; the ID is
            // read once and used only in log messages.
            string sessionIdSAML = Session?.SessionID;
            string sUserName;
            string sURL;
            SAMLAttribute[] attrubuteSamlAttributes;
            try
            {
                string samlResponse;
                bool isInitiatedBySP;
                string sHashCode;
                // ReceiveSSO returns several values through out parameters: whether the login was
                // started by this application, the user name, the assertion attributes and the
                // relay URL. The raw response and the hash code are not used further.
                SAMLServiceProvider.ReceiveSSO(Request, out isInitiatedBySP, out samlResponse, out sHashCode, out sUserName, out attrubuteSamlAttributes, out sURL);
                // Example: "~/SAML/SLOService.aspx" contains "slo" once lowercased and becomes
                // "~/", so a login never lands on the logout page.
                if ((string.IsNullOrWhiteSpace(sURL)) || (sURL.ToLower(CultureInfo.InvariantCulture).Contains("slo")) || !IsLocalUrl(sURL))
                {
                    sURL = "~/";
                }
            }
            catch (SAMLErrorStatusException exInner)
            {
                // An error status from the identity provider is logged with the exception, and the
                // user sees only a generic technical login error.
                LogHelper.WriteError(LogSubjects.SSO, "AssertionConsumerService, User Session ID : " + sessionIdSAML + ", SAML Exception " + exInner.Message, exInner);
                AlfaException exTmp = new AlfaException(AlfaError.USER_LOGIN_FAILED_TECHERROR, Tr.Translate("Error in communication with SSO system, see log for detailed message"));
                SystemError.RedirectToErrorPage(Response, exTmp, true);
                return;
            }
            catch (System.Threading.ThreadAbortException exAbort)
            {
                // The runtime raises a ThreadAbortException again at the end of this catch block,
                // so the handler only writes a log entry.
                LogHelper.WriteError(LogSubjects.SSO, "AssertionConsumerService, User Session ID : " + sessionIdSAML + ", see previous errors " + exAbort.Message, exAbort);
                return;
            }
            catch (Exception exOuter)
            {
                LogHelper.WriteError(LogSubjects.SSO, "AssertionConsumerService, User Session ID : " + sessionIdSAML + ", " + exOuter.Message, exOuter);
                AlfaException exTmp = new AlfaException(AlfaError.USER_LOGIN_FAILED_TECHERROR, Tr.Translate("General Error in communication with SSO system, see log for detailed message"));
                SystemError.RedirectToErrorPage(Response, exTmp, true);
                return;
            }
            // A non-blank user name is the only condition for signing in; the attribute and
            // redirect handling live on this branch.
            if (!string.IsNullOrWhiteSpace(sUserName))
            {
                // The second argument false makes the forms cookie non-persistent, so it lasts
                // only for the browser session.
                FormsAuthentication.SetAuthCookie(sUserName, false);
                // The first occurrence of a name stores its list as given, and later occurrences
                // append only values not yet present. Example: role=[A,B] followed by role=[B,C]
                // yields role=[A,B,C].
                IDictionary<string, List<string>> dictIDPAttributes = new ConcurrentDictionary<string, List<string>>();
                if (attrubuteSamlAttributes != null)
                {
                    foreach (SAMLAttribute attributeType in attrubuteSamlAttributes)
                    {
                        List<string> lstValues = new List<string>();
                        // An attribute whose Values is null is logged and left out of the map
                        // entirely.
                        if (attributeType.Values != null)
                        {
                            lstValues.AddRange(attributeType.Values.Select(attributeValue => attributeValue.ToString()));

                            if (!dictIDPAttributes.ContainsKey(attributeType.Name))
                            {
                                // The list object itself is stored, and the debug loop below reads
                                // the same list.
                                dictIDPAttributes.Add(attributeType.Name, lstValues);
                            }
                            else
                            {
                                List<string> lstExstingValue = dictIDPAttributes[attributeType.Name];
                                foreach (var sVal in lstValues)
                                {
                                    if (!lstExstingValue.Contains(sVal))
                                    {
                                        lstExstingValue.Add(sVal);
                                    }
                                }
                            }
                            // The debug entry lists only this occurrence's values, not the merged
                            // list.
                            StringBuilder sbSAMLValues = new StringBuilder();

                            sbSAMLValues.AppendLine("AssertionConsumerService add attribute name: " + attributeType.Name + " values:");
                            foreach (var sValue in lstValues)
                            {
                                sbSAMLValues.AppendLine("                                 " + sValue);
                            }
                            LogHelper.WriteDebug(LogSubjects.SSO, "User Session ID : " + sessionIdSAML + ", " + sbSAMLValues.ToString());
                        }
                        else
                        {
                            LogHelper.WriteDebug(LogSubjects.SSO, "AssertionConsumerService, User Session ID : " + sessionIdSAML + ", attribute name: " + attributeType.Name + " value: not defined");
                        }
                    }
                }
                else
                {
                    LogHelper.WriteDebug(LogSubjects.SSO, "AssertionConsumerService, User Session ID : " + sessionIdSAML + ", attrubuteSamlAttributes empty");
                }
                try
                {
                    // Any exception from this lookup is only logged, so sign-in and redirect still
                    // go ahead; without a user-session record the attributes are not kept.
                    AlfaWebUserSession usrSession = Global.WebUserSessions[Session.SessionID];
                    if (usrSession != null)
                    {
                        usrSession.SessionUserName = sUserName;
                        Session[AttributesSessionKey] = dictIDPAttributes;
                        LogHelper.WriteDebug(LogSubjects.SSO, "AssertionConsumerService, User Session ID : " + sessionIdSAML + ", attrubuteSamlAttributes added to the session");
                    }
                }
                catch (Exception exAWUS)
                {
                    LogHelper.WriteError(LogSubjects.SSO, "AssertionConsumerService,User Session ID : " + sessionIdSAML + " : AlfaWebUserSession " + exAWUS.Message, exAWUS);
                }
                try
                {
                    LogHelper.WriteDebug(LogSubjects.SSO, "AssertionConsumerService, Redirecting to" + sURL);
                    // With endResponse false the request is not aborted by a ThreadAbortException,
                    // and the rest of the page lifecycle still runs.
                    Response.Redirect(sURL, false);
                }
                catch (Exception exThreadAbort)
                {
                    LogHelper.WriteError(LogSubjects.SSO, "AssertionConsumerService,User Session ID : " + sessionIdSAML + ", Redirect Exception " + exThreadAbort.Message, exThreadAbort);
                    // If Redirect throws, a 301 carrying the target in the Location header is
                    // written by hand and flushed, so the browser still moves on.
                    Response.StatusCode = 301;
                    Response.StatusDescription = "Moved Permanently";
                    Response.RedirectLocation = sURL;
                    Response.Flush();
                }

            }
            else
            {
                LogHelper.WriteError(LogSubjects.SSO, "SSO, User Session ID : " + sessionIdSAML + ", UserName is empty");
                // An empty user name is reported with its own error code, separate from
                // communication failures.
                AlfaException exTmp = new AlfaLoginException(AlfaError.USER_SSO_FA_NAME_NOTDEFINED, Tr.Translate("SSO UserName is empty."), "");
                SystemError.RedirectToErrorPage(Response, exTmp, true);
            }
        }
    }
}
