/*
 * Keeps the V3 license rules passed to its constructor in a private field and defines no other
 * members.
 */
using AlfaCore.Licensing.V3;
using System.Security;
using System.Security.Policy;

namespace AlfaCore.Licensing
{
    public class ViewAccessPolicyHandler
    {
        private Licensing.V3.AlfaLicense rules = null;
        public ViewAccessPolicyHandler(Licensing.V3.AlfaLicense aLicenseRules)
        {
            rules = aLicenseRules;
        }

    }
}
