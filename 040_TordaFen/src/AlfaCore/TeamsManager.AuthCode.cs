using System;
using System.Collections.Generic;
using AlfaCore.Rest.v2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Microsoft teams manager: the delegated sign-in of the web client (OAuth authorization code).
    /// The web client sends the user to the sign-in page with a state of
    /// TEAMS_AUTH_CODE_STATE_PREFIX and its sub-session uid; the sign-in comes back to
    /// GetRedirectUri with the code, which SaveCurrentUserRefreshTokenFromAuthCode exchanges for the
    /// user's tokens.
    /// </summary>
    public partial class TeamsManager
    {
        /// <summary>Prefix of the state the sign-in request carries (followed by the sub-session uid).</summary>
        public const string TEAMS_AUTH_CODE_STATE_PREFIX = "teams_auth_";

        /// <summary>
        /// True when the saved scopes hold the same scopes as the requested ones, whatever their
        /// order, case and separators (space or comma); "offline_access", which every token
        /// request adds, is not counted.
        /// </summary>
        public static bool ScopesMatch(string aSavedScopes, string aRequestedScopes)
        {
            HashSet<string> saved = SplitScopes(aSavedScopes);
            HashSet<string> requested = SplitScopes(aRequestedScopes);
            return saved.SetEquals(requested);
        }

        private static HashSet<string> SplitScopes(string aScopes)
        {
            HashSet<string> scopes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(aScopes))
                return scopes;
            foreach (string scope in aScopes.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!string.Equals(scope, "offline_access", StringComparison.OrdinalIgnoreCase))
                    scopes.Add(scope);
            }
            return scopes;
        }

        /// <summary>
        /// The page of the web application that the sign-in returns to with the code: Home.aspx
        /// on the configured web server.
        /// </summary>
        public static string GetRedirectUri(AlfaModelSource aMS)
        {
            string page = aMS.GetWebServer();
            if (page != "")
            {
                if (page[page.Length - 1] == '/' || page[page.Length - 1] == '\\')
                    page = page.Substring(0, page.Length - 1);
                page += "/";
            }
            return page + "Home.aspx";
        }

        /// <summary>
        /// Exchanges the user's stored authorization code for his tokens (with the scopes he asked
        /// for); the refresh token, token and its date and scopes are stored in his Teams info as
        /// a refresh does.
        /// </summary>
        public void SaveCurrentUserRefreshTokenFromAuthCode()
        {
            AlfaMSTeamsSharedConfiguration config = GetTeamsConfig();
            if (config == null || config.ActiveConfig == null)
                throw new AlfaCoreException(Tr.Translate("MS Teams configuration not found."));

            AlfaUserTeamsInfo teamsInfo = ms.User.teamsInfo;
            if (string.IsNullOrEmpty(teamsInfo.TeamsAuthCode))
                throw new AlfaCoreException("Empty TeamsAuthCode");

            string scopes = teamsInfo.TeamsTokenScopes ?? "";
            if (scopes.IndexOf("offline_access", StringComparison.OrdinalIgnoreCase) < 0)
                scopes = (scopes + " offline_access").Trim();

            string url = string.Format(teamsInternalConfig.TokenUrl, config.ActiveConfig.TenantID);
            string body = "grant_type=authorization_code"
                + "&client_id=" + Uri.EscapeDataString(config.ActiveConfig.ClientID)
                + "&client_secret=" + Uri.EscapeDataString(config.ActiveConfig.ClientSecret)
                + "&code=" + Uri.EscapeDataString(teamsInfo.TeamsAuthCode)
                + "&redirect_uri=" + Uri.EscapeDataString(GetRedirectUri(ms))
                + "&scope=" + Uri.EscapeDataString(scopes);

            string response = CallREST_Endpoint_POST("", url, body, proxy, timeout, "application/x-www-form-urlencoded", RestMethodTypes.POST);
            TeamsToken token = JsonConvert.DeserializeObject<TeamsToken>(response);
            if (token == null || string.IsNullOrEmpty(token.access_token))
                throw new AlfaCoreException(Tr.Translate("MS Teams returned no access token."));
            token.CreationDate = DateTime.Now;

            teamsInfo.TeamsRefreshToken = token.refresh_token ?? "";
            teamsInfo.MsTeamsToken = token;
            teamsInfo.TeamsTokenDate = token.CreationDate;
            teamsInfo.TeamsTokenScopes = token.scope;
            LastToken = token;
        }

        /// <summary>
        /// Reads the signed-in user (the Me endpoint, with his delegated token) and stores his Teams
        /// id.
        /// </summary>
        public void GetCurrentUserMeInfo()
        {
            string token = GetNewToken(IsDelegated(TeamsIntegrationEndpointNames.Me));
            string url = teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.Me);
            JObject me = JObject.Parse(CallREST_Endpoint_GET(token, url, this.proxy, this.timeout));
            ms.User.teamsInfo.TeamsMeId = (string)me["id"] ?? "";
        }

        /// <summary>
        /// The Teams availability ("Available", "Busy", "Away" ...) of the user with this sign-in
        /// name, for the contact whose picture shows it; "" when it cannot be read.
        /// </summary>
        public string GetUserPresenceFromSignInName(string aSignInName, AlfaReference aContactRef)
        {
            if (string.IsNullOrEmpty(aSignInName))
                return "";
            try
            {
                string token = GetNewToken(IsDelegated(TeamsIntegrationEndpointNames.UserPresence));
                string url = string.Format(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.UserPresence), Uri.EscapeDataString(aSignInName));
                JObject presence = JObject.Parse(CallREST_Endpoint_GET(token, url, this.proxy, this.timeout));
                return (string)presence["availability"] ?? "";
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, "Teams presence of " + aSignInName + " (" + aContactRef + "): " + ex.Message);
                return "";
            }
        }
    }
}
