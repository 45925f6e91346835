using TordaFen.Licensing.V3;
using System.Security;
using System.Security.Policy;

namespace TordaFen.Licensing
{
    /// <summary>
    /// Holds the license rules that view-access checks are made against.
    /// </summary>
    public class ViewAccessPolicyHandler
    {
        private Licensing.V3.TorlafenLicense rules = null;
        public ViewAccessPolicyHandler(Licensing.V3.TorlafenLicense aLicenseRules)
        {
            rules = aLicenseRules;
        }

    }
}
