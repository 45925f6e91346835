using QuanoLix;
using System.Security.Policy;

namespace TordaFen.Licensing
{
    public class LoginLicencePolicyHandler
    {
        private Licensing.V3.TorlafenLicense rules = null;

        private object oLockMe = new object();
        public LoginLicencePolicyHandler(Licensing.V3.TorlafenLicense aLicenseRules)
        {
            rules = aLicenseRules;
        }

        /// <summary>
        /// With no rules, the user's validation state is left unchanged.
        /// </summary>
        public void LoginUser(TorlafenModelSource anMs, TorlafenUser aUser)
        {
            if (rules == null)
                return;

            // Serializes login checks, so concurrent logins are evaluated one at a time against
            // the shared rules.
            lock (oLockMe)
            {
                var validationSate = rules.CheckUserLogin(aUser, rules);
                aUser.LicenseValidationState = validationSate;
            }
        }

        public void LogoutUser(TorlafenModelSource anMs, TorlafenUser aUser)
        {
            lock (oLockMe)
            {

            }
        }
    }
}
