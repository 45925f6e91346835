using System.Collections.Generic;
using AlfaCore.DataQualityRules;

namespace AlfaCore.DataQuality
{
    /// <summary>
    /// Data quality state of one object: its score, the highest severity among its findings and
    /// the findings themselves (the data quality rules the object violates).
    /// </summary>
    public class DataQuality
    {
        /// <summary>
        /// Findings of the object; null until a finding is added.
        /// </summary>
        public List<DataQualityFinding> DataQualityFindings { get; set; }

        public int DataQualityScore { get; set; }

        public DataQualityRulesManager.DataQualityRuleSeverity DataQualityMaxSeverity { get; set; }
    }
}
