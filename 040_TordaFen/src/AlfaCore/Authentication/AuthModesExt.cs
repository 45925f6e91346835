using MibeNor.Model.Configuration;

namespace AlfaCore.Authentication
{
    /// <summary>
    /// The authentication modes an alias offers for choice, by the names the alias dialog lists
    /// them under; each is the AuthenticationModes value that is stored.
    /// </summary>
    public static class AuthModesExt
    {
        /// <summary>The user and password are checked against the repository.</summary>
        public const AuthenticationModes Database = AuthenticationModes.Standard;

        /// <summary>The user and password are checked against an external source.</summary>
        public const AuthenticationModes External = AuthenticationModes.ExternalSource;

        /// <summary>The Windows user logs in.</summary>
        public const AuthenticationModes Windows = AuthenticationModes.Windows;

        /// <summary>The user is named by a client certificate.</summary>
        public const AuthenticationModes Cert = AuthenticationModes.SSO_Certificates;

        /// <summary>The user is named by an HTTP variable a portal sets.</summary>
        public const AuthenticationModes HttpVar = AuthenticationModes.SSO_Portal;
    }
}
