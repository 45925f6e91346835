/*
 * Turns a post-login return path into an absolute redirect URL. GetRedirectUrl takes the target
 * from forms authentication, or from the ReturnUrl query value if that call throws, and hands it
 * to CreateAbsoluteUrl. CreateAbsoluteUrl first resolves the path against the current request URL.
 * It logs the caller and proxy headers, and when a proxy supplies the forwarded scheme, host and
 * port it rebuilds the base from those headers instead.
 */
using System;
using System.Security.Claims;

using System.Web;
using System.Web.UI;
using QuanoLix;
using PrideRen;

namespace SolnoLor.Common
{
    public static class AlfaSamlAutentication
    {
        public static string GetRedirectUrl(Page aPage)
        {
            //ADAL redirect is not abolut and should be modified
            string redirectUrl;
            try
            {
                // Asks forms authentication for its redirect target with an empty user name and no
                // persistent cookie; any exception falls through to the raw ReturnUrl query value.
                redirectUrl = CreateAbsoluteUrl(System.Web.Security.FormsAuthentication.GetRedirectUrl("", false), aPage);
            }
            catch
            {
                redirectUrl = CreateAbsoluteUrl(aPage.Request.QueryString["ReturnUrl"], aPage);
            }

            return redirectUrl;
        }

        private static string CreateAbsoluteUrl(string relativeUrl, Page aPage, bool useLoadBalancer = false)
        {
            // This default result is built from the URL the server itself saw, which is returned
            // unchanged unless the forwarded headers below replace it.
            string redirectUrl = (new Uri(aPage.Request.Url, aPage.ResolveUrl(relativeUrl))).ToString();

            // Log remote address
            //
            var remoteAddress = (aPage.Request.ServerVariables["HTTP_X_FORWARDED_FOR"] == null ||
                                 aPage.Request.ServerVariables["HTTP_X_FORWARDED_FOR"] == ""
                                ? aPage.Request.ServerVariables["REMOTE_ADDR"]
                                : aPage.Request.ServerVariables["HTTP_X_FORWARDED_FOR"]);

            var loadBalancer = aPage.Request.ServerVariables["HTTP_X_FORWARDED_HOST"];
            var host = aPage.Request.Headers["Host"];

            var protoHeader = aPage.Request.ServerVariables["HTTP_X_FORWARDED_PROTO"];
            var protoPortHeader = aPage.Request.ServerVariables["HTTP_X_FORWARDED_PORT"];
            var protoPathHeader = aPage.Request.ServerVariables["HTTP_X_FORWARDED_PATH"];
            var protoPathQueryHeader = aPage.Request.ServerVariables["HTTP_X_FORWARDED_QUERY"];


            // The remote address written here prefers a non-empty X-Forwarded-For value and falls
            // back to REMOTE_ADDR; it is only logged.
            LogHelper.WriteDebug(LogSubjects.UserLogon | LogSubjects.Security, "Got redirect URL creation: RemoteAddress: " + remoteAddress +
                                                                                        ", LoadBalancer: " + loadBalancer +
                                                                                        ", Host1: " + host + " ");

            // All three forwarded headers (scheme, host, port) must be non-empty, otherwise the
            // request-based URL from above is kept.
            if (!String.IsNullOrEmpty(protoHeader) && !String.IsNullOrEmpty(loadBalancer) &&
                !String.IsNullOrEmpty(protoPortHeader))
            {
                var protocolGuess = protoHeader + "://" + loadBalancer;

                int portNum;
                // A port value that is not an integer leaves the port off the base, so the
                // scheme's default port applies.
                if (int.TryParse(protoPortHeader, out portNum))
                {
                    // Add port address 
                    if ((portNum != 443 ||
                         String.Compare(protoHeader.ToLowerInvariant(), "https", StringComparison.Ordinal) != 0) &&
                        (portNum != 80 ||
                         String.Compare(protoHeader.ToLowerInvariant(), "http", StringComparison.Ordinal) != 0))
                    {
                        protocolGuess = protocolGuess + ":" + protoPortHeader;
                    }
                }

                Uri baseUrl = new Uri(protocolGuess);

                redirectUrl = (new Uri(baseUrl, aPage.ResolveUrl(relativeUrl))).ToString();

                LogHelper.WriteDebug(LogSubjects.UserLogon | LogSubjects.Security,
                    "Generated redirect URL: " + redirectUrl);
            }

            return redirectUrl;
        }
    }
}
