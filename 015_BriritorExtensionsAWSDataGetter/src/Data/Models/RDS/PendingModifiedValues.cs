/*
 * Holds values for pending changes to a database instance; value-type fields are nullable so each
 * can be left unset.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.RDS
{
    public class PendingModifiedValues
    {
        /// <summary>
        /// Nullable so an absent storage amount stays null rather than reading as 0.
        /// </summary>
        public int? AllocatedStorage { get; set; }
        public int? BackupRetentionPeriod { get; set; }
        public string CACertificateIdentifier { get; set; }
        public string DBInstanceClass { get; set; }
        public string DBInstanceIdentifier { get; set; }
        public string EngineVersion { get; set; }
        public int? Iops { get; set; }
        public string MasterUserPassword { get; set; }
        public bool? MultiAZ { get; set; }
        public int? Port { get; set; }
        public string StorageType { get; set; }
    }
}
