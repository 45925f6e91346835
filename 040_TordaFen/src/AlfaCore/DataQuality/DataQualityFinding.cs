using System;
using QuanoLix;
using AlfaCore.DataQualityRules;

namespace AlfaCore.DataQuality
{
    /// <summary>
    /// One violation of a data quality rule by an object, as stored in the finding table: the
    /// finding's own reference, the object, the rule and when it was first and last seen.
    /// </summary>
    public class DataQualityFinding
    {
        public AlfaReference Reference { get; set; } = AlfaReference.Empty;

        /// <summary>
        /// The object that violates the rule.
        /// </summary>
        public AlfaReference ObjectRef { get; set; } = AlfaReference.Empty;

        public DataQualityRule DataQualityRule { get; set; }

        /// <summary>
        /// When the rule scan last found the violation.
        /// </summary>
        public DateTime LastScanDate { get; set; }

        /// <summary>
        /// When the violation was found for the first time.
        /// </summary>
        public DateTime FirstOccurrence { get; set; }
    }
}
