using System.Collections.Generic;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// The usage of one licence policy, as reported in the licence usage details.
    /// </summary>
    public class AlfaLicensePolicy
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// The reference string of the policy record.
        /// </summary>
        public string LicenseRef { get; set; } = string.Empty;
        /// <summary>
        /// The policy type as stored, e.g. "UserLoginPolicy".
        /// </summary>
        public string Type { get; set; } = string.Empty;
        /// <summary>
        /// How much of the policy is used; -1 while no count is known.
        /// </summary>
        public int UsedCount { get; set; } = -1;
        public List<AlfaLicenseUsageBreakups> UsageBreakups { get; set; }
    }
}
