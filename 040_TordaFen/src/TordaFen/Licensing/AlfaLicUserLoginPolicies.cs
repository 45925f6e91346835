using System;
using QuanoLix;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// The user login policies of a licence or licence template.
    /// </summary>
    [Serializable]
    public class AlfaLicUserLoginPolicies : AlfaLicenseItemPolicies
    {
        public AlfaLicUserLoginPolicies()
        {
            PolicyType = AlfaLicensePolicyTypes.UserLoginPolicy;
        }

        public AlfaLicUserLoginPolicies(AlfaReference anRef, bool bActive) : base(anRef, bActive)
        {
            PolicyType = AlfaLicensePolicyTypes.UserLoginPolicy;
        }
    }
}
