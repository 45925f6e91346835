using MibeNor.Model.Configuration;
using QuanoLix;

namespace AlfaCore.Authentication
{
    /// <summary>
    /// The steps of a login that run before the user is read from the repository: when the alias
    /// authenticates against or actualizes from an external source (see AuthConfiguration), the
    /// connector of the source that maps the class Person checks the credentials and brings the
    /// user data up to date.
    /// </summary>
    public static class AuthenticationManager
    {
        private const string PERSON_CLASS = "Person";

        /// <summary>
        /// Authenticates the login against the external source when the alias asks for it (the
        /// password is then checked there, not against the repository) and actualizes the user
        /// from it. Standard logins, the sysadmin and anonymous visitors are left untouched.
        /// </summary>
        public static void PreprocessLogin(AlfaModelSource ms, AlfaLoginInfo anInfo)
        {
            if (ms == null || anInfo == null || anInfo.Alias == null || anInfo.IsSysAdmin || anInfo.IsVisitor)
                return;

            AuthConfiguration authConfig = anInfo.Alias.AuthConfiguration;
            if (authConfig == null)
                return;

            bool bAuthenticate = authConfig.AuthenticationMode == AuthenticationModes.ExternalSource;
            bool bActualize = authConfig.ActualizationMode == ActualizationModes.ExternalSource;
            if (!bAuthenticate && !bActualize)
                return;

            AlfaExternalSourceConnector connector = CreateUserSourceConnector(ms);
            if (connector == null)
            {
                throw new AlfaLoginException(AlfaExceptions.UNMANAGED_LOGIN_EXCEPTION,
                    Tr.Translate("No external source with a mapping for the class Person is defined."), "");
            }

            if (bAuthenticate)
            {
                connector.AuthenticateUser(authConfig, anInfo);
                // The external source has checked the password; the repository's one must not be checked again.
                anInfo.IsCheckPassword = false;
            }

            if (bActualize)
                connector.ActualizeUser(authConfig, anInfo);
        }

        /// <summary>
        /// The connector of the first external source that maps the class Person, or null.
        /// </summary>
        private static AlfaExternalSourceConnector CreateUserSourceConnector(AlfaModelSource ms)
        {
            AlfaExternalSourceManager manager = ms.ExternalSourceManager;
            if (manager == null)
                return null;
            if (!manager.IsInitialized)
                manager.Init();

            for (int i = 0; i < manager.Sources.Count; i++)
            {
                AlfaExternalSource source = manager.Sources[i];
                if (source.Objects.FindFirstMapping(PERSON_CLASS) == null)
                    continue;

                AlfaExternalSourceConnector connector = source.Type == AlfaExternalSource.Types.LDAP
                    ? new AlfaExtLDAPConnector()
                    : (AlfaExternalSourceConnector)new AlfaExtDBConnector();
                connector.ModelSource = ms;
                connector.Source = source;
                return connector;
            }
            return null;
        }
    }
}
