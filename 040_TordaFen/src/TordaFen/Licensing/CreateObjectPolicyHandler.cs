using System.Security.Policy;
using TordaFen.Licensing.V3;
using QuanoLix;



namespace TordaFen.Licensing
{
    /// <summary>
    /// Holds the license rules that object-creation checks are made against.
    /// </summary>
    public class CreateObjectPolicyHandler
    {
        private Licensing.V3.TorlafenLicense rules = null;
        public CreateObjectPolicyHandler(Licensing.V3.TorlafenLicense aLicenseRules)
        {
            rules = aLicenseRules;
        }
    }
}
