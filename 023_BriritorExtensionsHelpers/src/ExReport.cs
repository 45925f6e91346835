using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// One ALFA_REPORT entry as listed by AlfaReportExtensions.GetReports: its reference, name,
    /// caption, state and type, and the class/property usage when it was asked for.
    /// </summary>
    public class ExReport
    {
        public AlfaReference AlfaRef { get; set; }
        public string RefStr { get; set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public string Category { get; set; }
        public AlfaReport.States State { get; set; }
        public AlfaReport.Types Type { get; set; }
        public AlfaReportClassPropertiesUsageInfo ClassPropertiesUsageInfo { get; set; }
    }
}
