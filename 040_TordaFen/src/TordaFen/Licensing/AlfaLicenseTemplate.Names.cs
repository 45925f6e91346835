using System;
using System.Collections.Generic;
using System.Linq;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// The name checks that the licence template designer runs when a policy item or sub item
    /// is renamed: true means the name is already taken in this template's licence details.
    /// </summary>
    public partial class AlfaLicenseTemplate
    {
        /// <summary>
        /// True when a policy item of one of the template's policy groups already has the name aName.
        /// </summary>
        public bool CheckNameUnique(string aName)
        {
            return GetPolicyItems().Any(item => string.Equals(item.Name, aName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True when a sub item of one of the template's policy items already has the name aName.
        /// </summary>
        public bool CheckSubItemNameUnique(string aName)
        {
            return GetPolicyItems().Where(item => item.AlfaSubLicenseItems != null)
                .SelectMany(item => item.AlfaSubLicenseItems)
                .Any(subItem => subItem != null && string.Equals(subItem.Name, aName, StringComparison.OrdinalIgnoreCase));
        }

        private IEnumerable<AlfaLicenseItem> GetPolicyItems()
        {
            AlfaLicenseItems detail = AlfaLicenseDetail;
            if (detail == null)
                yield break;
            foreach (AlfaLicenseItemPolicies policies in new AlfaLicenseItemPolicies[] { detail.ObjectCreationPolicies, detail.UserLoginPolicies, detail.UserAccessPolicies })
            {
                if (policies?.AlfaLicenseItems == null)
                    continue;
                foreach (AlfaLicenseItem item in policies.AlfaLicenseItems)
                    if (item != null)
                        yield return item;
            }
        }
    }
}
