/*
 * Records failures and shows them on an error page. CreateErrorUrlForJSRedirect stores an
 * exception through AlfaWebApplication.SetSystemError and returns a relative URL carrying the
 * returned id in err_id. RedirectToErrorPage sends the browser to that URL. When the page itself
 * is requested, CreateChildControls looks the id up and falls back to the server's last error. It
 * maps the exception to an image, a message and an optional return link, builds an HTML tree in
 * _pageRoot and clears the server error. Render writes that tree after a doctype, or uses normal
 * page rendering when no tree exists.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using QuanoLix;
using AlfaCore;
using TelbeVo;
using PrideRen.Html;

namespace SolnoLor
{
    public partial class SystemError : System.Web.UI.Page
    {
        /// <summary>
        /// These two constants form the redirect URL, so they must match this page's file name and
        /// the query key read back in CreateChildControls.
        /// </summary>
        public const string ErrorPage = "SystemError.aspx";
        public const string ErrorIdUrlParam = "err_id";

        /// <summary>
        /// Stays null until CreateChildControls runs; Render uses this to choose between the custom
        /// tree and base rendering.
        /// </summary>
        GenericControl _pageRoot;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                IAlfaRequestContext lReqContext = new AlfaWebRequestContext(this.Context);
                // Failures while setting the browser culture are ignored so they cannot stop the
                // error page from being built.
                Common.ResponseHelper.SetDefaultBrowserCulture(lReqContext);
            }
            catch { }
        }

        /// <summary>
        /// lastUrl is stored together with the exception and comes back as Item2, which becomes the
        /// return link target. For example, an id of 17 yields SystemError.aspx?err_id=17.
        /// </summary>
        public static string CreateErrorUrlForJSRedirect(Exception ex, string lastUrl = "")
        {
            string lErrorId = AlfaWebApplication.SetSystemError(ex, lastUrl);
            string redirectUrl = ErrorPage + "?" + ErrorIdUrlParam + "=" + lErrorId;

            return redirectUrl;
        }

        public static void RedirectToErrorPage(HttpResponse aResponse, Exception ex, bool bEndResponse)
        {
            string redirectUrl = CreateErrorUrlForJSRedirect(ex);

            // The ~/ prefix makes the URL application-root relative. bEndResponse is handed
            // straight to Response.Redirect, which decides whether the current request stops at
            // this point.
            aResponse.Redirect("~/" + redirectUrl, bEndResponse);
        }

        protected override void CreateChildControls()
        {
            string lImage = AlfaRunTimeEnv.GetSystemIconFullPath("SystemError.png");
            string lErrText = Tr.Translate("Unknown error");
            Exception lException = null;
            string lRedirectUrl = "";
            // Decides whether the stack trace row is rendered. It is forced off below for every
            // AlfaException.
            bool lDebugMode = AlfaWebApplication.DebugMode;

            string lErrorIdUrlParam = Request.QueryString[ErrorIdUrlParam];
            // Item1 is the stored exception and Item2 the URL to return to. When the lookup
            // returns null, both keep their defaults.
            var lErr = AlfaWebApplication.GetSysError(lErrorIdUrlParam);

            if (lErr != null)
            {
                lException = lErr.Item1;
                lRedirectUrl = lErr.Item2;
            }

            if (lException == null)
            {
                // Covers requests with no stored error by using the exception ASP.NET recorded for
                // the current request.
                lException = Server.GetLastError();
            }

            string lBackToAppText = Tr.Translate("Click here to start a new session");

            if (lException != null)
            {
                if (lException is AlfaException)
                {
                    AlfaException lAlfaException = (AlfaException)lException;
                    lErrText = lAlfaException.Message;
                    lDebugMode = false;

                    // Each case picks the image, text and link target. Cases that do not assign
                    // lRedirectUrl keep the URL that came with the stored error, if any.
                    switch (lAlfaException.Error)
                    {
                        case AlfaError.WEB_SESSION_EXPIRED_NOTFOUND:
                        case AlfaError.WEB_SESSION_EXPIRED:
                            lImage = AlfaRunTimeEnv.GetSystemIconFullPath("stopwatch_128.png");
                            if (lException is AlfaCore.AlfaLoginException)
                            {
                                AlfaCore.AlfaLoginException loginException = (AlfaCore.AlfaLoginException)lException;
                                // The logo file is checked in the physical temp folder, but the
                                // page gets the relative temp path so the browser can load it. If
                                // the file is missing, the stopwatch icon stays.
                                string customImagePath = System.IO.Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, loginException.SessionExpireLogoFileName);
                                if (System.IO.File.Exists(customImagePath))
                                    lImage = System.IO.Path.Combine(AlfaRunTimeEnv.TmpRelativePath, loginException.SessionExpireLogoFileName);
                            }

                            lErrText = Tr.Translate("Your session has expired.");
                            // With the back link disabled, the text gains a second line that
                            // points the user to the login page.
                            if (!AlfaWebApplication.ShowBackToAppLinkOnLogout)
                                lErrText = lErrText + Environment.NewLine + Tr.Translate("Please go back to the login page again to re-login to Briritor.");
                            // Only the not-found variant abandons the session, and ?. skips this
                            // when there is no session.
                            if (lAlfaException.Error == AlfaError.WEB_SESSION_EXPIRED_NOTFOUND)
                                Context.Session?.Abandon();
                            break;
                        case AlfaError.REST_ERROR_LOGIN_REQUIRED:
                            lErrText = lException.Message;
                            Context.Session?.Abandon();
                            break;
                        case AlfaError.WEB_PAGE_ACCESS_DENIED:
                        case AlfaError.ApplicationHasShutdownUnexpectedly:
                            lBackToAppText = "";
                            lErrText = lException.Message;
                            break;
                        case AlfaError.ALFALICENSE_USERLIMITREACHED:
                            lBackToAppText = Tr.Translate("Click here to return to the application");
                            break;
                        case AlfaError.LoginAsDifferentUser:
                            lRedirectUrl = "home.aspx";
                            lBackToAppText = Tr.Translate("Click here to go to Home page");
                            break;
                        case AlfaError.WEB_APP_ACCESS_DENIED:
                        case AlfaError.VIEW_NOT_EXISTS:
                        case AlfaError.INVALID_BOOKMARK:
                        case AlfaError.ALFALICENSE_VALIDLICFILENOTFOUND:
                            lErrText = lException.Message;
                            lRedirectUrl = "home.aspx";
                            lBackToAppText = Tr.Translate("Click here to go to Home page");
                            break;
                        case AlfaError.WSErrorEnforceLoginUser:
                            lErrText = lException.Message;
                            string webform = "home.aspx";
                            // The comparison is case-insensitive. For example, a referrer path of
                            // /App/Expand.aspx sends the link to
                            // expand.aspx?{EnforceStandardLoginUrlParam}=true instead of
                            // home.aspx.
                            if (Request.UrlReferrer != null && Request.UrlReferrer.LocalPath.ToLowerInvariant().Contains("expand.aspx"))
                                webform = "expand.aspx";
                            lRedirectUrl = webform + "?" + BriritorPageStructure.EnforceStandardLoginUrlParam + "=true";
                            lBackToAppText = Tr.Translate("Click here to go to Home page");
                            break;
                        default:
                            lBackToAppText = "";
                            break;
                    }
                }
                else
                {
                    // Non-Alfa exceptions show their raw message. Only InvalidBookmarkException
                    // keeps a link, which goes to the home page; all others clear both the link
                    // URL and its text.
                    lErrText = lException.Message;
                    if (lException is AlfaCore.InvalidBookmarkException)
                    {
                        lRedirectUrl = "home.aspx";
                        lBackToAppText = Tr.Translate("Click here to go to Home page");
                    }
                    else
                    {
                        lRedirectUrl = "";
                        lBackToAppText = "";
                    }
                }
            }

            // This global switch overrides every choice above: with it off, no link row is ever
            // rendered.
            if (!AlfaWebApplication.ShowBackToAppLinkOnLogout)
            {
                lRedirectUrl = "";
                lBackToAppText = "";
            }

            // The tree is built by hand and output by Render instead of through page markup.
            _pageRoot = new GenericControl("html");
            _pageRoot.Attributes.Add("xmlns", "http://www.w3.org/1999/xhtml");


            GenericControl lHead = _pageRoot.CreateControl("head");
            GenericControl lTitle = lHead.CreateControl("title");
            GenericControl lBody = _pageRoot.CreateControl("body");
            // Mixed HTML/ASP.Net due to restriction how the specific styles
            // will and will not represented on the different browsers
            GenericControl lTable = lBody.CreateControl("table");
            lTable.Style["width"] = "100%";
            lTable.Style["height"] = "100%";
            lTable.Style["font-family"] = "Arial, sans-serif";
            lTable.Style["font-size"] = "12px";
            lTable.Style["font-weight"] = "bold";

            GenericControl lTr = lTable.CreateControl("tr");
            GenericControl lTd = lTr.CreateControl("td");

            lTd.Style["text-align"] = "center";
            lTd.Style["padding"] = "60px 20px 10px 20px;";

            GenericControl lImg = lTd.CreateControl("img");
            lImg.Attributes["src"] = lImage;

            lTr = lTable.CreateControl("tr");
            lTd = lTr.CreateControl("td");
            lTd.Style["text-align"] = "center";
            lTd.Style["padding"] = "0px";

            GenericControl lSpan = lTd.CreateControl("span");
            lSpan.InnerText = lErrText;

            // The link row appears only when a target URL survived the mapping and the switch
            // above.
            if (!string.IsNullOrEmpty(lRedirectUrl))
            {
                lTr = lTable.CreateControl("tr");
                lTd = lTr.CreateControl("td");
                lTd.Style["text-align"] = "center";
                lTd.Style["padding"] = "20px";

                GenericControl lLink = lTd.CreateControl("a");
                lLink.Attributes["href"] = lRedirectUrl;
                lLink.InnerText = lBackToAppText;

                string lLinkId = "_sessionlink";
                lLink.ID = lLinkId;
                // The script is placed after the link in the same cell and focuses it after a 10
                // ms timeout. The tab index of 1 makes the link the first stop for keyboard users.
                lLink.SetTabIndexAttribute(1);

                GenericControl lControl = lTd.CreateControl("script");
                lControl.InnerHtml = "function SetLinkFocus() {document.getElementById('" + lLinkId + "').focus()};" +
                                     "window.setTimeout(SetLinkFocus, 10);";
            }

            // Reached only for non-Alfa exceptions, because debug mode was forced off for
            // AlfaException.
            if (lException != null && lDebugMode)
            {
                lTr = lTable.CreateControl("tr");
                lTd = lTr.CreateControl("td");
                lTd.Style["text-align"] = "center";
                lTd.Style["padding"] = "20px";

                lSpan = lTd.CreateControl("span");
                if (!string.IsNullOrEmpty(lException.StackTrace))
                {
                    // The trace is encoded first because it goes into InnerHtml. Doing it the
                    // other way round would escape the break tags inserted by the next line.
                    string lStackTrace = System.Net.WebUtility.HtmlEncode(lException.StackTrace);
                    lStackTrace = QuanoLix.Utils.ReplaceNewLinesWithHtmlBreaks(lStackTrace);
                    lSpan.InnerHtml = lStackTrace;
                }
            }

            // Clearing the error lets this page's output stand instead of the framework's own
            // error handling.
            Server.ClearError();
        }

        /// <summary>
        /// Falls back to base.Render when CreateChildControls never built _pageRoot.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (_pageRoot != null)
            {
                writer.WriteLine("<!DOCTYPE html>");
                _pageRoot.RenderHtml(writer);
            }
            else
                base.Render(writer);
        }
    }
}
