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
        Legacy = 15,
        Internal = 16,
        /// Names that the callers use for Standard (user name and password checked by the application).
        Default = Standard, AlfaNetDefault = Standard, Forms = Standard, Database = Standard, ByUsername = Standard,
        /// Names that the callers use for the single sign-on modes, by the method they name.
        External = ExternalSource, SAML = SamlSSO, AzureAD = SSO_AAD, AAD = SSO_AAD, AAD_Seamless = SSO_AAD,
        ActiveDirectory = SSO_WinUser, WINDOWS = Windows, Integrated = Windows, OAUTH = OAuthSSO,
        ClientCertificate = SSO_Certificates, HTTPVariable = SSO_Portal, CAIAM = SSO_Portal, Redirect = SSO_FederatedAuthentication,
    }
}
