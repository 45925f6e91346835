/*
 * Detects whether a request comes from a mobile app client and stores the client type in the
 * session under one key. The Is… checks read that key back, and SetMobileAppClienFlags turns the
 * results into client-side script globals. CheckMobileClient has to run for a session before the
 * other methods, because they only see what it stored.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using QuanoLix;

namespace TelbeVo
{
    public static class MobileApplicationHelper
    {
        #region Private/Internal Fields

        private const string MobileAppAttributeName = "_appclient";

        #endregion

        #region Public Methods

        public static bool CheckMobileClient(NameValueCollection aHeaders, string aUserAgent, IAlfaSessionState aSession)
        {
            bool bIsMobileApp = false;
            string sClientType = aHeaders[MobileAppAttributeName];
            // Any non-empty header value marks a mobile app and is stored as the client type.
            bIsMobileApp = !string.IsNullOrEmpty(sClientType);
            if (bIsMobileApp)
            {
                aSession[MobileAppAttributeName] = sClientType;
            }
            // An iPad or iPhone user agent stores "ios" even without the header, overriding any
            // header value. When neither test matches, the session is left alone, so a type stored
            // earlier remains.
            if (aUserAgent != null && (aUserAgent.ToLowerInvariant().Contains("ipad") || aUserAgent.ToLowerInvariant().Contains("iphone")))
            {
                aSession[MobileAppAttributeName] = "ios";
                bIsMobileApp = true;
            }
            return bIsMobileApp;
        }

        ///<summary>
        ///Check if application client is a mobile app, client type is set on startup of the application and is stored in the app session
        ///<param name="aSession">Application session</param>
        ///</summary>
        public static bool IsMobileClient(IAlfaSessionState aSession)
        {
            string sClientType = (string)aSession[MobileAppAttributeName];
            return !string.IsNullOrEmpty(sClientType);
        }

        public static bool IsAndroidMobileApp(IAlfaSessionState aSession)
        {
            string sClientType = (string)aSession[MobileAppAttributeName];
            // The value is lowercased first, so a stored "Android" also counts; the iOS and
            // Windows checks work the same way.
            return !string.IsNullOrEmpty(sClientType) && sClientType.ToLowerInvariant() == "android";
        }

        public static bool IsIOSMobileApp(IAlfaSessionState aSession)
        {
            string sClientType = (string)aSession[MobileAppAttributeName];
            return !string.IsNullOrEmpty(sClientType) && sClientType.ToLowerInvariant() == "ios";
        }

        public static bool IsWinMobileApp(IAlfaSessionState aSession)
        {
            string sClientType = (string)aSession[MobileAppAttributeName];
            return !string.IsNullOrEmpty(sClientType) && sClientType.ToLowerInvariant() == "mswin";
        }

        public static void SetMobileAppClienFlags(IContentProvider aContentProvider, IAlfaSessionState aSessionState)
        {
            bool bIsMobileClient = IsMobileClient(aSessionState);
            // _mobileApp is always emitted as true or false. The remaining globals are emitted
            // only for mobile clients.
            aContentProvider.AddContentObject("", null, "window._mobileApp = " + bIsMobileClient.ToString().ToLowerInvariant() + ";");
            if (!bIsMobileClient)
                return;

            //This flag is used by the js to distinguish specail behavior on mobile (without form element)
            object clientType = aSessionState[MobileAppAttributeName];
            // The client type is JavaScript-string-encoded before it is placed inside the
            // single-quoted literal.
            aContentProvider.AddContentObject("", null, "sessionStorage.setItem('" + MobileAppAttributeName + "', '" + HttpUtility.JavaScriptStringEncode(clientType != null ? clientType.ToString() : null) + "');");

            aContentProvider.AddContentObject("", null, "window._isAndroidApp = " + IsAndroidMobileApp(aSessionState).ToString().ToLowerInvariant() + ";");
            aContentProvider.AddContentObject("", null, "window._isIOSApp = " + IsIOSMobileApp(aSessionState).ToString().ToLowerInvariant() + ";");
            aContentProvider.AddContentObject("", null, "window._isWinApp = " + IsWinMobileApp(aSessionState).ToString().ToLowerInvariant() + ";");
        }

        #endregion
    }
}
