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
    public class SAMLAssertionRequestModel : SSORequestModel
    {
        /// <summary>
        /// Event type names for SAML sign-on and sign-off.
        /// </summary>
        public const string SingleSignOnLoginEventType = "SingleSignOnLogin";
        public const string SingleLogOffEventType = "SingleSignOnLogout";

        /// <summary>
        /// Identifies a SAML session being the response of successful SSO operation
        /// </summary>
        public string SessionIdSSO { get; init; } = string.Empty;
        /// <summary>
        /// Identifies SAML session for which log out at IDP was successfully completed
        /// </summary>
        public string SessionIdSLO { get; init; } = string.Empty;

        /// <summary>
        /// SAML attributes. One key can hold several values.
        /// </summary>
        public IDictionary<string, List<string>> SamlAttributes { get; set; } = new Dictionary<string, List<string>>();
    }
}
