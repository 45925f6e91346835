using System;
using QuanoLix;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// The object creation policies of a licence or licence template.
    /// </summary>
    [Serializable]
    public class AlfaLicObjectCreationPolicies : AlfaLicenseItemPolicies
    {
        public AlfaLicObjectCreationPolicies()
        {
            PolicyType = AlfaLicensePolicyTypes.ObjectCreationPolicy;
        }

        public AlfaLicObjectCreationPolicies(AlfaReference anRef, bool bActive) : base(anRef, bActive)
        {
            PolicyType = AlfaLicensePolicyTypes.ObjectCreationPolicy;
        }
    }
}
