/*
 * Carries an OAuth sign-on request: the base SSO request fields plus login and logout event type
 * names and OAuth attributes that can hold several values each.
 */
#region Using directives

using MibeNor.Model.Authentication;

using System.Collections.Generic;

#endregion Using directives

namespace MibeNor.Model.Authentication
{
    /// <summary>
    /// Returned by an external signon module
    ///
    /// </summary>
    public class OAuthSSORequestModel : SSORequestModel
    {
        public const string OAuthSignOnLoginEventType = "OAuthSignOnLogin";
        public const string OAuthLogOffEventType = "OAuthSignOnLogout";

        /// <summary>
        /// Starts as an empty dictionary, and each name maps to a list so one attribute can keep
        /// several values.
        /// </summary>
        public IDictionary<string, List<string>> OAUTHAttributes { get; set; } = new Dictionary<string, List<string>>();
    }
}
