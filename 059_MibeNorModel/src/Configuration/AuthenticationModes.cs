namespace MibeNor.Model.Configuration
{
    /// <summary>
    /// Authentication types, which can be passed to client browsers
    /// </summary>
    public enum AuthenticationModes
    {
        /// <summary>
        /// Standard is 0, so an unset mode means standard authentication.
        /// </summary>
        Standard = 0,
        ExternalSource = 1,
        SSO_FederatedAuthentication = 2,
        SSO_Certificates = 3,
        SSO_Portal = 4,
        SSO_WinUser = 5,
        SSO_CustomMethod = 6,
        SSO_AAD = 7,
        SSO_OAuth = 8,
        SamlSSO = 9,
        WinFormsSSO = 10,
        OAuthSSO = 11,
        Windows = 12,
        SingleSignon = 13,
        NoAuthentication = 14,
    }
}
