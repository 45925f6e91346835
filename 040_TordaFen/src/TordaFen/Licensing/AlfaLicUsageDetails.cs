using System.Collections.Generic;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// The licence usage report: the usage of every installed licence and the digest computed
    /// over the report.
    /// </summary>
    public class AlfaLicUsageDetails
    {
        public List<AlfaLicenseUsage> LicenseUsage { get; set; } = new List<AlfaLicenseUsage>();
        public string Digest { get; set; } = string.Empty;
    }
}
