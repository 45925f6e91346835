using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaLicenseManager
    {
        private AlfaCore.Licensing.LoginLicencePolicyHandler _loginHandler;

        /// <summary>
        /// The login policy handler of the current rules (the one LoginUser checks logins with);
        /// null until a login has been checked against rules.
        /// </summary>
        public AlfaCore.Licensing.LoginLicencePolicyHandler LoginHandler => _loginHandler;

        /// <summary>
        /// Fills anUser.LicenseValidationState with the login check of the current rules, through
        /// one LoginLicencePolicyHandler per rules (so logins are checked one at a time); inferred
        /// from the login callers in TorlafenPresentationApp, which refuse a Declined state.
        /// Without rules the state is left unchanged, as the handler does.
        /// </summary>
        public void LoginUser(AlfaModelSource aMS, AlfaUser anUser)
        {
            if (anUser == null || CurrentRules == null)
                return;
            AlfaCore.Licensing.LoginLicencePolicyHandler handler;
            lock (this)
            {
                if (_loginHandler == null || !ReferenceEquals(_loginHandlerRules, CurrentRules))
                {
                    _loginHandler = new AlfaCore.Licensing.LoginLicencePolicyHandler(CurrentRules);
                    _loginHandlerRules = CurrentRules;
                }
                handler = _loginHandler;
            }
            handler.LoginUser(aMS ?? _ms, anUser);
        }

        private AlfaCore.Licensing.V3.AlfaLicense _loginHandlerRules;

        /// <summary>
        /// Fills anUser.LicenseValidationState with the login check of the current rules as it
        /// would be for the profile named aProfileName (inferred from TorlafenPresentationApp,
        /// which switches only on a null, Ok, NotProvided or TokenError state, and from
        /// LoginLicencePolicyHandler.LoginUser, which leaves the state unchanged without rules).
        /// The profile is put in place only for the check; the user keeps the current profile.
        /// A profile that cannot be read gets an Error state, so the switch does not go ahead.
        /// </summary>
        public void ChangeUserProfile(AlfaModelSource aMS, AlfaUser anUser, string profileName)
        {
            if (anUser == null || CurrentRules == null)
                return;

            AlfaModelSource ms = aMS ?? _ms;
            AlfaUserProfile newProfile = string.IsNullOrWhiteSpace(profileName) ? null : ms?.UserManager?.ReadProfile(profileName);
            if (newProfile == null)
            {
                anUser.LicenseValidationState = new AlfaLicenseValidationState
                {
                    Result = AlfaLicenseValidationState.Results.Error,
                    Message = Tr.Translate("User profile has not been found.")
                };
                return;
            }

            AlfaUserProfile oldProfile = anUser.CurrentProfile;
            AlfaLicenseValidationState state;
            try
            {
                anUser.SetCurrentProfile(newProfile, ms);
                state = CurrentRules.CheckUserLogin(anUser, CurrentRules);
            }
            finally
            {
                anUser.SetCurrentProfile(oldProfile, ms);
            }
            anUser.LicenseValidationState = state;
        }
    }
}
