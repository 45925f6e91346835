/*
 * Logs the user out and shows a logout page. When forms authentication is on in SAML single
 * sign-on or SSO portal mode, OnInit signs out of forms authentication and flags the matching user
 * session as logout requested. In SAML mode it also starts single logout with the identity
 * provider named in the PartnerIdP app setting. OnLoadComplete then abandons the session in those
 * two modes. In every case except forms authentication with SAML, Page_Load writes headers and
 * checks the browser, and AddHeaderScripts registers LogoutContentProvider.CreateContent to run on
 * load. CreateContent builds the logout form from the msg, extendedLogoutMsg and referrer URL
 * parameters and adds login links. It then abandons the session and overwrites the session and
 * forms cookies with empty values.
 */
using System;
using AlfaCore;
using QuanoLix;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using TelbeVo;
using TelbeVo.AjaxReflection; 
using PrideRen.Html; 
using AlfaCore.Authentication;
using MibeNor.Model.Configuration;
using System.Net.Http;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Web.Configuration;
using System.Configuration.Provider;
using System.Runtime.CompilerServices;
using ComponentSpace.SAML2;
using System.Web.Security;
using SolnoLor.Code;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Collections.Specialized;



namespace SolnoLor
{
    public partial class logout :  Common.HtmlPage
    {

        /// <summary>
        /// base.OnInit runs only when forms authentication is on and the mode is neither SAML nor
        /// portal. In the other combinations this override does all of OnInit's work itself.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            if (FormsAuthentication.IsEnabled)
            {
                if (AlfaRunTimeEnv.Alias.AuthConfiguration.AuthenticationMode == AuthenticationModes.SamlSSO)
                {
                    try
                    {
                        FormsAuthentication.SignOut();
                        // Names the identity provider that the single logout request below is
                        // addressed to.
                        string partnerIdpEntityId = System.Web.Configuration.WebConfigurationManager.AppSettings["PartnerIdP"];
                        // Inner try so a failed single logout is only logged, and the local
                        // session is still flagged afterwards.
                        try
                        {
                            SAMLServiceProvider.InitiateSLO(Response, null, partnerIdpEntityId);
                        }
                        catch (Exception x)
                        {

                            QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.Authentication, "logout.aspx, OnInit : " + x.Message, x);
                        }

                        // The session entry is looked up by ASP.NET session id. It is flagged only
                        // when its stored user name equals the current identity name. Any
                        // exception from the lookup or the comparison lands in the outer catch.
                        AlfaWebUserSession userSession = Global.WebUserSessions[Session.SessionID];
                        if (userSession.SessionUserName == System.Web.HttpContext.Current.User.Identity.Name)
                        {
                            userSession.LogoutRequested = true;
                            userSession.LogoutReason = "Logout requested locally by user";
                        }    

                    }
                    catch (Exception x)
                    {
                        QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.Authentication, "logout.aspx, OnInit : " + x.Message, x);
                        // Response.Redirect with one argument also ends the current request.
                        Response.Redirect("~/"); //avoid an infinite redirection loop
                    }
                }
                else if (AlfaRunTimeEnv.Alias.AuthConfiguration.AuthenticationMode == AuthenticationModes.SSO_Portal)
                {
                    try
                    {
                        // Portal mode does the same as SAML mode, without the single logout call.
                        FormsAuthentication.SignOut();
                        AlfaWebUserSession userSession = Global.WebUserSessions[Session.SessionID];
                        if (userSession.SessionUserName == System.Web.HttpContext.Current.User.Identity.Name)
                        {
                            userSession.LogoutRequested = true;
                            userSession.LogoutReason = "Logout requested locally by user";
                        }
                    }
                    catch (Exception x)
                    {
                        QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.Authentication, "logout.aspx, OnInit : " + x.Message, x);
                        Response.Redirect("~/"); //avoid an infinite redirection loop
                    }
                }
                else
                    base.OnInit(e);
            }
        }

        /// <summary>
        /// In SAML and portal modes the session is abandoned here instead of running base handling.
        /// Other modes rely on CreateContent, which abandons the session itself.
        /// </summary>
        protected override void OnLoadComplete(EventArgs e)
        {
            if (FormsAuthentication.IsEnabled && (AlfaRunTimeEnv.Alias.AuthConfiguration.AuthenticationMode == AuthenticationModes.SamlSSO || AlfaRunTimeEnv.Alias.AuthConfiguration.AuthenticationMode == AuthenticationModes.SSO_Portal))
            {
                Session.Abandon();
            }
            else 
                base.OnLoadComplete(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Portal mode also passes this test, so it gets the logout page content; only SAML
            // with forms authentication skips it.
            if (!FormsAuthentication.IsEnabled || !(AlfaRunTimeEnv.Alias.AuthConfiguration.AuthenticationMode == AuthenticationModes.SamlSSO))
            {
                IAlfaRequestContext lReqContext = new AlfaWebRequestContext(this.Context);
                Common.ResponseHelper.CreatePageResponseHeader(lReqContext);
                CheckBrowserVersionValid();
            }
        }

        protected override void AddHeaderScripts()
        {
            if (!FormsAuthentication.IsEnabled || !(AlfaRunTimeEnv.Alias.AuthConfiguration.AuthenticationMode == AuthenticationModes.SamlSSO))
            {
                // Registers CreateContent of LogoutContentProvider as an on-load call. It also
                // adds the AjaxReflectionMap assignment script for that provider to the first
                // global script group.
                AddOnLoadScript(typeof(LogoutContentProvider), "CreateContent", true);
                string lClienAssignContentProviderScript = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(LogoutContentProvider));
                ClientScript lScript = new TelbeVo.ClientScript(ScriptType.Global,
                            ScriptGroup.First, lClienAssignContentProviderScript);
                AddHeaderScript(lScript);
            }
        }

	}

    /// <summary>
    /// Content provider that builds the logout form. It ends the session only after the content has
    /// been queued.
    /// </summary>
    public class LogoutContentProvider : ApplicationContentProvider
    {
        public LogoutContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState)
            : base(aContext, aSessionState)
        {
        }

        public override void CreateContent()
        {
            AddUserDependentStyleControl();

            var lPageRoot = new GenericControl(this, "div");
            lPageRoot.ID = "page_root";
            GenericControl lPage = lPageRoot;

            lPage.Style["width"] = "100%";
            lPage.Style["height"] = "100%";

            GenericControl lLoginForm = lPage.CreateControl("div");
            lLoginForm.ID = "loginform";
            lLoginForm.AddClass("logoutpage");

            GenericControl lLoginForm2 = lLoginForm.CreateControl("div");

            GenericControl lTable = lLoginForm2.CreateControl("table");

            GenericControl lTr = lTable.CreateControl("tr");
            GenericControl lTd = lTr.CreateControl("td");

            lTr = lTable.CreateControl("tr");
            lTr.AddClass("form_row");
            GenericControl lTd2 = lTr.CreateControl("td");

            GenericControl lDiv = lTd2.CreateControl("div");
            lDiv.AddClass("form_div");

            GenericControl lTable2 = lDiv.CreateControl("table");
            lTable2.AddClass("form_table");

            lTr = lTable2.CreateControl("tr");
            lTd = lTr.CreateControl("td");
            lTd.AddClass("plslogin");

            // All three inputs, msg, extendedLogoutMsg and referrer, come from the page URL's
            // query parameters.
            NameValueCollection lUrlParams = TelbeVo.WebUtils.GetUrlParams(PageUrl);
            string lText = lUrlParams["msg"];
            // A non-blank msg is treated as a failed logout. For example, no msg shows the
            // translated success text and sets the flag to false. msg=X shows X, leaves the flag
            // true and suppresses both login links below. A whitespace-only msg counts as absent.
            bool lLogoutFailed = true;
            if (string.IsNullOrWhiteSpace(lText))
            {
                lText = Tr.Translate("You have successfully logged out.");
                lLogoutFailed = false;
            }
            lTd.InnerText = lText;
            lTd.Style["color"] = ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.LoginFormForeColor1);

            string lExtendedMsg = lUrlParams["extendedLogoutMsg"];
            // After a successful logout the first line is changed to the shorter "You have been
            // logged out." text. After a failed one the msg text stays. In both cases a second row
            // with the extended reason is added.
            if (!string.IsNullOrEmpty(lExtendedMsg))
            {
                if (!lLogoutFailed)
                {
                    // message about "you have logged out" is not needed anymore
                    lText = Tr.Translate("You have been logged out.");
                    lTd.InnerText = lText;
                }
                // extended message: why is the user logged out
                lTr = lTable2.CreateControl("tr");
                lTd = lTr.CreateControl("td");
                lTd.AddClass("plslogin_msg2");
                lTd.InnerText = lExtendedMsg;
                lTd.Style["color"] = ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.LoginFormForeColor1);
            }

            // Spacer row 40px high between the messages and the alias name.
            lTr = lTable2.CreateControl("tr");
            lTd = lTr.CreateControl("td");
            lTd.InnerHtml = "&nbsp;";
            lTr.Style["height"] = "40px";

            lTr = lTable2.CreateControl("tr");
            lTd = lTr.CreateControl("td");
            lTd.AddClass("alias");
            lTd.Style["color"] = ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.LoginFormForeColor2);
            lTd.InnerText = App.ModelSource.Alias.Name;

            string lReferrer = lUrlParams["referrer"];
            string lDefaultPage = "home.aspx";
            // Only the exact value expand switches the link target to expand.aspx; anything else
            // keeps home.aspx.
            if (!string.IsNullOrEmpty(lReferrer) && lReferrer == "expand")
                lDefaultPage = "expand.aspx";

            // The standard login link needs a successful logout, plus either single sign-on off or
            // relogin allowed. With single sign-on on, relogin allowed and
            // ShowBackToAppLinkOnLogout set, both this link and the single sign-on link below are
            // shown.
            if (!lLogoutFailed && (!AlfaWebApplication.MainMS.Alias.SingleSignOn || AlfaWebApplication.MainMS.Alias.ServerOptions.AllowRelogin))
            {
                // show to log again link
                lTr = lTable2.CreateControl("tr");
                lTd = lTr.CreateControl("td");
                lTd.AddClass("linkcell");
                GenericControl lLink = lTd.CreateControl("a");
                lLink.Attributes["href"] = lDefaultPage + "?" + BriritorPageStructure.EnforceStandardLoginUrlParam + "=true";
                lLink.Style["color"] = ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.LinkForeColor);
                lLink.InnerText = Tr.Translate("Click here to login");
            }

            if (AlfaWebApplication.ShowBackToAppLinkOnLogout && !lLogoutFailed && AlfaWebApplication.MainMS.Alias.SingleSignOn)
            {
                // show link here to log in again
                lTr = lTable2.CreateControl("tr");
                lTd = lTr.CreateControl("td");
                lTd.AddClass("linkcell");
                GenericControl lLink = lTd.CreateControl("a");
                lLink.Attributes["href"] = lDefaultPage + "?" + BriritorPageStructure.EnforceSingleSignOnUrlParam + "=true";
                lLink.Style["color"] = ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.LinkForeColor);
                lLink.InnerText = Tr.Translate("Click here for single sign-on");
            }

            lTr = lTable.CreateControl("tr");
            lTd = lTr.CreateControl("td");

            // The scheme's login logo is used when set; otherwise the product owner logo from the
            // system icons is used.
            string lLogo = AlfaGuiScheme.CurrentScheme.LoginLogoRelPath;
            if (string.IsNullOrEmpty(lLogo))
                lLogo = AlfaRunTimeEnv.GetSystemIconFullPath(LoginControl.LoginProductOwnerLogoImageName);

            LoginControl.AddLogoImage(lLoginForm, lLogo);
            LoginControl.AddCopyrightNotice(lLoginForm2);

            ShieldControl lShield = new ShieldControl(this);
            lPage.Controls.Add(lShield);

            // The content is attached under the shared body id, followed by client flags for
            // mobile apps.
            AddContentObject(Common.HtmlPage.BodyId, lPage, "");
            SetMobileAppClienFlags();

            // Sets window.helpPath on the client to the help path for the model source.
            string lStr = "window.helpPath = \"" +
                AlfaHelpManager.GetHelpPath(App.ModelSource, false) +
                "\"";
            AddContentObject("", null, lStr);

            AddContentObject("", null, string.Format("document.title = \"{0}\";", Tr.Translate("Log Out")));

            AddGlobalInitScript();

            // Perform cleanup after the ajax cycle:
            session.Abandon();
            // Reads the cookie name from the sessionState section of the configuration. A blank
            // name falls back to ASP.NET_SessionId, the default session cookie name.
            SessionStateSection sessionStateSection = (SessionStateSection)ConfigurationManager.GetSection("system.web/sessionState");
            string sessionCookieName = sessionStateSection.CookieName;
            if (string.IsNullOrWhiteSpace(sessionCookieName))
            {
                sessionCookieName = "ASP.NET_SessionId";
            }
            // A cookie with the same name and an empty value replaces the session id held by the
            // browser. HttpOnly keeps it out of reach of page scripts.
            var sessionCookie = new HttpCookie(sessionCookieName, "") { HttpOnly = true };
            HttpContext.Current.Response.Cookies.Add(sessionCookie);

            // The forms authentication cookie is blanked the same way, but only when forms
            // authentication is enabled.
            if (FormsAuthentication.IsEnabled)
            {
                HttpCookie sessionAuthCookie = new HttpCookie(FormsAuthentication.FormsCookieName, "") { HttpOnly = true };
                HttpContext.Current.Response.Cookies.Add(sessionAuthCookie);
            }
        }
    }

}
