using System;
using QuanoLix;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// The user access policies of a licence or licence template.
    /// </summary>
    [Serializable]
    public class AlfaLicUserAccessPolicies : AlfaLicenseItemPolicies
    {
        public AlfaLicUserAccessPolicies()
        {
            PolicyType = AlfaLicensePolicyTypes.UserAccessPolicy;
        }

        public AlfaLicUserAccessPolicies(AlfaReference anRef, bool bActive) : base(anRef, bActive)
        {
            PolicyType = AlfaLicensePolicyTypes.UserAccessPolicy;
        }
    }
}
