/*
 * Handles single logout on the service provider. When ReceiveSLO sets its done flag, the user is
 * signed out, an SLO response goes back through SendSLO and the session ends. Otherwise, including
 * when ReceiveSLO throws, the session is abandoned. The session and forms cookies are then
 * overwritten with empty values and the browser goes to the login page. Exceptions from either
 * path are only logged.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Configuration;
using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Assertions;
using System.Web.Configuration;
using QuanoLix;

namespace SolnoLor.SAML
{
    public partial class SLOService : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Starts false, so an exception inside ReceiveSLO leads into the local logout
                // branch.
                bool done = false;
                try
                {
                    string samlRequestOrResponse;
                    string hashCode;
                    string sURL;
                    SAMLServiceProvider.ReceiveSLO(Request, out done, out samlRequestOrResponse, out hashCode, out sURL);

                }
                catch (Exception exInner)
                {
                    // The failure is only logged; processing continues with done still false.
                    LogHelper.WriteError(LogSubjects.SSO, "SLOService : " + exInner.Message, exInner);

                }
                if (done)
                {
                    FormsAuthentication.SignOut();
                    // Redirect to the IdP with an SLO response as the security context has changed.
                    SAMLServiceProvider.SendSLO(Response, null);
                    // Remove user session on the SP.
                    System.Web.HttpContext.Current.Session.Clear();
                    System.Web.HttpContext.Current.Session.Abandon();
                }
                else
                {
                    //Remove user session on the SP and
                    System.Web.HttpContext.Current.Session.Clear();
                    System.Web.HttpContext.Current.Session.Abandon();

                    //Get ASP.NET_SessionId, to remove it from cookie for session expiry
                    SessionStateSection sessionStateSection = (SessionStateSection)System.Configuration.ConfigurationManager.GetSection("system.web/sessionState");
                    // Uses the cookie name configured in the sessionState section and falls back
                    // to ASP.NET's default name when none is set.
                    string sessionCookieName = sessionStateSection.CookieName;
                    if (string.IsNullOrWhiteSpace(sessionCookieName))
                    {
                        sessionCookieName = "ASP.NET_SessionId";
                    }
                    // Sending a cookie with the same name and an empty value overwrites the
                    // browser's copy; no expiry is set, so it remains a session cookie.
                    HttpCookie SessionIDCookie = new HttpCookie(sessionCookieName, "")
                    {
                        HttpOnly = true,
                    };

                    //Clear cookie 
                    System.Web.HttpContext.Current.Response.Cookies.Add(SessionIDCookie);

                    // Remove forms auth on the SP
                    HttpCookie authCoockie = new HttpCookie(FormsAuthentication.FormsCookieName, "")
                    {
                        HttpOnly = true,
                    };
                    System.Web.HttpContext.Current.Response.Cookies.Add(authCoockie);


                    // Sends the browser to the forms-authentication login URL.
                    FormsAuthentication.RedirectToLoginPage();
                }
            }
            catch (Exception ouEx)
            {
                LogHelper.WriteError(LogSubjects.SSO, "SLOService : " + ouEx.Message, ouEx);
            }
        }
    }
}
