/*
 * Applies V3 license rules at login. LoginUser has the rules check the user and stores the
 * resulting validation state on that user. It does nothing when no rules were given. Login and
 * logout share one per-instance lock.
 */
using QuanoLix;
using System.Security.Policy;

namespace AlfaCore.Licensing
{
    public class LoginLicencePolicyHandler
    {
        private Licensing.V3.AlfaLicense rules = null;

        private object oLockMe = new object();
        public LoginLicencePolicyHandler(Licensing.V3.AlfaLicense aLicenseRules)
        {
            rules = aLicenseRules;
        }

        public void LoginUser(AlfaModelSource anMs, AlfaUser aUser)
        {
            if (rules == null)
                return;

            // Serializes logins on this handler, so CheckUserLogin runs for one user at a time and
            // each state is written before the next check starts.
            lock (oLockMe)
            {
                var validationSate = rules.CheckUserLogin(aUser, rules);
                aUser.LicenseValidationState = validationSate;
            }
        }

        public void LogoutUser(AlfaModelSource anMs, AlfaUser aUser)
        {
            lock (oLockMe)
            {

            }
        }
    }
}
