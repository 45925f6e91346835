using System.Collections.Generic;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// The usage of one installed licence and of each of its policies.
    /// </summary>
    public class AlfaLicenseUsage
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// The reference string of the licence record.
        /// </summary>
        public string LicenseRef { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        /// <summary>
        /// True when one of the licence's policies is an active rule.
        /// </summary>
        public bool Active { get; set; }
        public List<AlfaLicensePolicy> LicensePolicies { get; set; } = new List<AlfaLicensePolicy>();
    }
}
