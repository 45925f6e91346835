/*
 * Handles the login page. When the return URL is ExternalAccess.aspx and the user is not
 * authenticated, it may issue a forms cookie for visitor access and redirect, or it may refuse
 * access. Any other unauthenticated user is sent to federated sign-in: SAML through the PartnerIdP
 * setting when that setting is present, otherwise an OpenID Connect challenge. An authenticated
 * user is sent back through forms authentication.
 */
using SolnoLor.Common;
using QuanoLix;
using AlfaCore;
using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Exceptions;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OpenIdConnect;
using System;
using System.Configuration;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.Security;
using System.Web.UI;

namespace SolnoLor {
    public partial class Login : System.Web.UI.Page {
        protected void Page_Load(object sender, EventArgs e) {
            // The return URL must be absolute, because it is parsed with new Uri.
            string returnUrl = AlfaSamlAutentication.GetRedirectUrl(this);

            var uri = new Uri(returnUrl);
            if (uri.AbsolutePath.Contains("ExternalAccess.aspx")) {
                var qscoll = HttpUtility.ParseQueryString(uri.Query);
                var accessType = qscoll.Get("AccessType");
                var userType = qscoll.Get("UserType");
                try {
                    if (!this.Context.User.Identity.IsAuthenticated) {
                        // Visitor handling depends on the runtime ExternalAccess setting;
                        // AllowedAsAuthenticatedUser leaves the user to the normal sign-in below.
                        switch (AlfaCore.AlfaRunTimeEnv.Alias.ExternalAccess) {
                            case AlfaCore.ExternalAccess.AllowedAsVisitor: {
                                // AccessType 'ExternalAccess' with UserType 'Anonymous', or
                                // AccessType 'WebMessage', both compared case-insensitively, gets
                                // a non-persistent forms cookie named after the access type. Any
                                // other combination ends with an 'Unknown access type' message.
                                if (string.Equals(accessType, "ExternalAccess", StringComparison.InvariantCultureIgnoreCase) && userType.Equals("Anonymous", StringComparison.InvariantCultureIgnoreCase)) {
                                    FormsAuthentication.SetAuthCookie("ExternalAccess", false);
                                } else if (string.Equals(accessType, "WebMessage", StringComparison.InvariantCultureIgnoreCase)) {
                                        FormsAuthentication.SetAuthCookie("WebMessage", false);
                                    } else {
                                        Response.ClearContent();
                                        Response.ContentType = "text/html";
                                        Response.Write(Tr.Translate("Unknown access type"));
                                        return;
                                    }
                                // Sends the freshly cookied visitor on to the return URL.
                                Response.Redirect(returnUrl);
                                break;
                            }


                            case AlfaCore.ExternalAccess.AllowedAsAuthenticatedUser: {
                                    break;
                                }

                            // NotAllowed writes a plain message and stops without any sign-in.
                            case AlfaCore.ExternalAccess.NotAllowed: {
                                    Response.ClearContent();
                                    Response.ContentType = "text/html";
                                    Response.Write(Tr.Translate("Access not allowed"));
                                    return;
                                }
                        }
                    }
                }
                catch { }
            }

            bool isAuthenticated = this.Context.User.Identity.IsAuthenticated;

            if (!isAuthenticated) {
                string partnerIdpUri = ConfigurationManager.AppSettings["PartnerIdP"];
                // A non-blank PartnerIdP app setting selects SAML SSO; otherwise OpenID Connect is
                // used.
                if (!string.IsNullOrEmpty(partnerIdpUri) && !string.IsNullOrWhiteSpace(partnerIdpUri)) {
                    try {
                        try {
                            LogHelper.WriteInfo(LogSubjects.Authentication, "InitiateSSO with parameters: Redirect : null ; calculated:" + returnUrl + ", partner : " + partnerIdpUri);
                            // Starts SAML SSO toward the partner identity provider and passes
                            // returnUrl.
                            SAMLServiceProvider.InitiateSSO(Response, returnUrl, partnerIdpUri);
                        } catch (Exception ex) {
                            // A failure is logged, including each schema warning and error of a
                            // SAMLSchemaValidationException. The user is then sent to the error
                            // page with an SSO misconfiguration error, and the subsession setup is
                            // skipped.
                            LogHelper.WriteError(LogSubjects.Authentication, "Exception on InitiateSSO: " + ex.Message, ex);
                            SAMLSchemaValidationException ssvException = ex as SAMLSchemaValidationException;
                            if (ssvException != null) {
                                foreach (System.Xml.Schema.XmlSchemaException warning in ssvException.Warnings)
                                {
                                    LogHelper.WriteError(LogSubjects.Authentication, "InitiateSSO Warning: " + warning.Message);
                                }
                                foreach (System.Xml.Schema.XmlSchemaException error in ssvException.Errors)
                                {
                                    LogHelper.WriteError(LogSubjects.Authentication, "InitiateSSO Errors: " + error.Message);
                                }
                            }
                            AlfaCore.AlfaException aException = new AlfaException(AlfaError.USER_SSO_FA_MISSCONFIGURATON_DETECTED, Tr.Translate("Error in initialization of SSO system." + Environment.NewLine + "partner: " + partnerIdpUri));
                            SystemError.RedirectToErrorPage(this.Response, aException, true);
                            return;
                        }

                        // After SSO starts, a subsession is created and saved only if the session
                        // has none; a new subsession also gets a fresh 'alfaid' GUID and a session
                        // start log entry.
                        IAlfaSessionState sessionState = new AlfaWebSessionState(this.Session);
                        SubSessionManager subSession = SubSessionManager.GetFromSession(sessionState);
                        if (subSession == null) {
                            subSession = new SubSessionManager(sessionState);
                            SubSessionManager.SaveToSession(sessionState, subSession);
                            this.Session["alfaid"] = AlfaGuid.New();
                            LogHelper.WriteInfo(LogSubjects.Workflow, string.Format("\r\nSession {0} started,\r\n navigating to {1},\r\n referral {2}\r\n", this.Session.SessionID, this.Request.RawUrl, this.Request.UrlReferrer));
                        }
                    } catch (Exception ex) {
                        // Any other failure in this block answers with a request to configure
                        // federated SSO.
                        Response.ClearContent();
                        Response.ContentType = "text/html";
                        Response.Write(Tr.Translate(Tr.Translate("Please configure the Federated SSO on the server")));
                        LogHelper.WriteError(LogSubjects.Workflow, "Login: Exception " + ex.Message, ex);
                    }
                }
                else {
                    // Without an initialized model source no challenge is issued; only an error is
                    // logged.
                    if (AlfaRunTimeEnv.ModelSource == null) {
                        LogHelper.WriteError(LogSubjects.Workflow, "Login: Exception AAD not possible, System is not initialized");
                    } else {
                        // The OpenID Connect challenge carries returnUrl as the redirect target
                        // after authentication.
                        AuthenticationProperties authProperties = new AuthenticationProperties();
                        authProperties.RedirectUri = returnUrl;

                        HttpContext.Current.GetOwinContext().Authentication.Challenge(authProperties, OpenIdConnectAuthenticationDefaults.AuthenticationType);
                    }
                }
            } else {
                // Already authenticated: a non-persistent forms ticket is issued for the current
                // identity name and the browser is redirected to the requested return URL.
                FormsAuthentication.RedirectFromLoginPage(this.Context.User.Identity.Name, false);
            }
        }
    }
}
