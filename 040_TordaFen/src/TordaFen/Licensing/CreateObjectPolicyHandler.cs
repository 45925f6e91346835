/*
 * Keeps the V3 license rules passed to its constructor in a private field and defines no other
 * members.
 */
using System.Security.Policy;
using AlfaCore.Licensing.V3;
using QuanoLix;



namespace AlfaCore.Licensing
{
    public class CreateObjectPolicyHandler
    {
        private Licensing.V3.AlfaLicense rules = null;
        public CreateObjectPolicyHandler(Licensing.V3.AlfaLicense aLicenseRules)
        {
            rules = aLicenseRules;
        }
    }
}
