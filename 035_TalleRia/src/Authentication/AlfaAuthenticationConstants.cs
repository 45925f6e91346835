/*
 * Holds fixed names for authentication code: the custom session id, duplicate-session,
 * idle-timeout and media-info headers, the antiforgery cookie and the SAML session key.
 */
namespace TalleRia.Authentication
{
    public static class AlfaAuthenticationConstants
    {
        public const string AlfaSessionIdHeaderName = "X-briritor-sessionid";
        public const string DuplicateSessionHeaderName = "X-briritor-duplicate-session";
        public const string SessionIdleTimeoutHeaderName = "X-briritor-session-timeout";
        public const string MediaInfoHeaderName = "X-briritor-media-info";
        public const string AntiforgeryCookieName = ".AspNetCore.Antiforgery.XCSRF";
        public const string SamlSessionName = "saml-session";
    }
}
