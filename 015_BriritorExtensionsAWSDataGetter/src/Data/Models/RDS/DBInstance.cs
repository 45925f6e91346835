/*
 * Describes one RDS database instance as plain settable properties, with no reading logic of its
 * own. Scalars are nullable or strings so an unknown value can stay null, nested objects and lists
 * stay null until assigned, and XmlElement attributes give each nested part a fixed element name
 * for XML output. Tags is kept out of XML and, unlike the other lists, starts as an empty list.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.RDS
{
    public class DBInstance
    {
        #region Custom properties

        /// <summary>
        /// Grouped apart from the instance fields below; nothing in this class sets them.
        /// </summary>
        public string DataConnectionName { get; set; }
        public string Region { get; set; }

        #endregion
        public int? AllocatedStorage { get; set; }
        public bool? AutoMinorVersionUpgrade { get; set; }
        public string AvailabilityZone { get; set; }
        public int? BackupRetentionPeriod { get; set; }
        public string CACertificateIdentifier { get; set; }
        public string CharacterSetName { get; set; }
        public bool? CopyTagsToSnapshot { get; set; }
        public string DBClusterIdentifier { get; set; }
        public string DBInstanceClass { get; set; }
        public string DBInstanceIdentifier { get; set; }
        public int? DbInstancePort { get; set; }
        public string DBInstanceStatus { get; set; }
        public string DbiResourceId { get; set; }
        public string DBName { get; set; }

        /// <summary>
        /// Each list item is written as its own AWS_RDS_INSTANCE_DB_PARAMETER_GROUPS element
        /// directly under the instance, with no wrapper; a null list writes none.
        /// </summary>
        [XmlElement("AWS_RDS_INSTANCE_DB_PARAMETER_GROUPS")]
        public List<DBParameterGroupStatus> DBParameterGroups { get; set; }

        [XmlElement("AWS_RDS_INSTANCE_DB_SECURITY_GROUPS")]
        public List<DBSecurityGroupMembership> DBSecurityGroups { get; set; }

        /// <summary>
        /// A single nested object rather than a list, so at most one such element is written.
        /// </summary>
        [XmlElement("AWS_RDS_INSTANCE_DB_SUBNET_GROUPS")]
        public DBSubnetGroup DBSubnetGroup { get; set; }

        [XmlElement("AWS_RDS_INSTANCE_ENDPOINT")]
        public Endpoint Endpoint { get; set; }
        public string Engine { get; set; }
        public string EngineVersion { get; set; }
        public string EnhancedMonitoringResourceArn { get; set; }
        public string InstanceCreateTime { get; set; }
        public int? Iops { get; set; }
        public string KmsKeyId { get; set; }
        public string LatestRestorableTime { get; set; }
        public string LicenseModel { get; set; }
        public string MasterUsername { get; set; }
        public int? MonitoringInterval { get; set; }
        public string MonitoringRoleArn { get; set; }
        public bool? MultiAZ { get; set; }

        [XmlElement("AWS_RDS_INSTANCE_OPTION_GROUP_MEMBERSHIPS")]
        public List<OptionGroupMembership> OptionGroupMemberships { get; set; }

        [XmlElement("AWS_RDS_INSTANCE_PENDING_MODIFIED_VALUES")]
        public PendingModifiedValues PendingModifiedValues { get; set; }
        public string PreferredBackupWindow { get; set; }
        public string PreferredMaintenanceWindow { get; set; }
        public bool? PubliclyAccessible { get; set; }

        [XmlElement("AWS_RDS_INSTANCE_READ_REPLICA_DB_INSTANCE_IDENTIFIERS")]
        public List<ReadReplicaDBInstanceIdentifier> ReadReplicaDBInstanceIdentifiers { get; set; }
        public string ReadReplicaSourceDBInstanceIdentifier { get; set; }
        public string SecondaryAvailabilityZone { get; set; }

        /// <summary>
        /// Status infos, like the other lists here, have no initializer, so code reading them must
        /// allow for null.
        /// </summary>
        [XmlElement("AWS_RDS_INSTANCE_DB_INSTANCE_STATUS_INFOS")]
        public List<DBInstanceStatusInfo> StatusInfos { get; set; }
        public bool? StorageEncrypted { get; set; }
        public string StorageType { get; set; }
        public string TdeCredentialArn { get; set; }

        [XmlElement("AWS_RDS_INSTANCE_CALVINO_SECURITY_GROUPS")]
        public List<CalvinoSecurityGroupMembership> CalvinoSecurityGroups { get; set; }

        #region Tags instance collection

        private List<Tag> _tags = new List<Tag>();

        /// <summary>
        /// Left out of XML output; the setter replaces the list object itself, so references taken
        /// earlier keep pointing at the old list.
        /// </summary>
        [XmlIgnore]
        public List<Tag> Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }
        #endregion
    }
}
