/*
 * XML-serializable model of SQL databases and their servers. SqlDatabasesData is the root, holding
 * Server records and SqlDatabase records side by side, and each database names its server as plain
 * text rather than pointing to a Server object. A database may nest service tier advice,
 * transparent data encryption status and one recommended index, each under an element name
 * prefixed with SqlDB_. Dates, sizes and IDs are kept as strings, while ratios and DTU figures are
 * nullable doubles that stay null when absent.
 */
using Briritor.Extensions.AzureIntegration.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AzureIntegration.Data.Models
{
    /// <summary>
    /// XML model of one database. Unlike Server, it does not implement IBriritorData and has no
    /// DataConnectionName.
    /// </summary>
    public class SqlDatabase
    {
        /// <summary>
        /// This is the server's name as text, so nothing in this model checks that a matching entry
        /// exists in SqlDatabasesData.Servers.
        /// </summary>
        public string Server { get; set; }

        public string ResourceGroup { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string Kind { get; set; }

        public string Collation { get; set; }

        public string CreationDate { get; set; }

        /// <summary>
        /// ContainmentState is the only numeric property at the database's top level; MaxSizeBytes,
        /// for instance, is kept as a string.
        /// </summary>
        public long? ContainmentState { get; set; }

        public string CurrentServiceObjectiveId { get; set; }

        public string DatabaseId { get; set; }

        public string EarliestRestoreDate { get; set; }

        public string CreateMode { get; set; }

        public string SourceDatabaseId { get; set; }

        public string SourceDatabaseDeletionDate { get; set; }

        public string RestorePointInTime { get; set; }

        public string RecoveryServicesRecoveryPointResourceId { get; set; }

        public string Edition { get; set; }

        public string MaxSizeBytes { get; set; }

        public string RequestedServiceObjectiveId { get; set; }

        public string RequestedServiceObjectiveName { get; set; }

        public string ServiceLevelObjective { get; set; }

        public string Status { get; set; }

        public string ElasticPoolName { get; set; }

        public string DefaultSecondaryLocation { get; set; }

        /// <summary>
        /// Each of these three nested objects stays null when absent and is otherwise written as a
        /// single element under its SqlDB_ name.
        /// </summary>
        [XmlElement("SqlDB_ServiceTierAdvisors")]
        public ServiceTierAdvisors ServiceTierAdvisors { get; set; }

        [XmlElement("SqlDB_TransparentDataEncryption")]
        public TransparentDataEncryption TransparentDataEncryption { get; set; }

        [XmlElement("SqlDB_RecommendedIndex")]
        public RecommendedIndex RecommendedIndex { get; set; }

        public string FailoverGroupId { get; set; }

        public string ReadScale { get; set; }

        public string SampleName { get; set; }

        private List<Tag> _tags = new List<Tag>();

        [XmlElement("SqlDB_Tags")]
        public List<Tag> Tags
        {
            get { return _tags; }
        }

        public string Location { get; set; }

    }

    /// <summary>
    /// Advice for one observation period: usage figures as nullable doubles, plus the current
    /// objective and the recommendations based on usage, database size and disaster planning, each
    /// as a name and ID pair, then an overall recommendation with its confidence.
    /// </summary>
    public class ServiceTierAdvisors
    {
        public string ObservationPeriodStart { get; set; }

        public string ObservationPeriodEnd { get; set; }

        public double? ActiveTimeRatio { get; set; }

        public double? MinDtu { get; set; }

        public double? AvgDtu { get; set; }

        public double? MaxDtu { get; set; }

        public double? MaxSizeInGB { get; set; }

        [XmlElement("SqlDB_ServiceTierAdvisors_ServiceLevelObjectiveUsageMetrics")]
        public ServiceLevelObjectiveUsageMetrics ServiceLevelObjectiveUsageMetrics { get; set; }

        public string CurrentServiceLevelObjective { get; set; }

        public string CurrentServiceLevelObjectiveId { get; set; }

        public string UsageBasedRecommendationServiceLevelObjective { get; set; }

        public string UsageBasedRecommendationServiceLevelObjectiveId { get; set; }

        public string DatabaseSizeBasedRecommendationServiceLevelObjective { get; set; }

        public string DatabaseSizeBasedRecommendationServiceLevelObjectiveId { get; set; }

        public string DisasterPlanBasedRecommendationServiceLevelObjective { get; set; }

        public string DisasterPlanBasedRecommendationServiceLevelObjectiveId { get; set; }

        public string OverallRecommendationServiceLevelObjective { get; set; }

        public string OverallRecommendationServiceLevelObjectiveId { get; set; }

        public string Confidence { get; set; }

        public string Name { get; set; }

        public string Id { get; set; }
    }

    public class ServiceLevelObjectiveUsageMetrics
    {
        public string ServiceLevelObjective { get; set; }

        public string ServiceLevelObjectiveId { get; set; }

        public double? InRangeTimeRatio { get; set; }
    }

    public class TransparentDataEncryption
    {
        public string Status { get; set; }

        public string Name { get; set; }

        public string Id { get; set; }
    }

    /// <summary>
    /// Schema and Table are written as A_Schema and A_Table elements. Each column name is wrapped
    /// in its own Column or IncludedColumn object, so the lists serialize as repeated elements that
    /// each hold a Value.
    /// </summary>
    public class RecommendedIndex
    {
        public string Action { get; set; }

        public string State { get; set; }

        public string Created { get; set; }

        public string LastModified { get; set; }

        public string IndexType { get; set; }

        [XmlElement("A_Schema")]
        public string Schema { get; set; }

        [XmlElement("A_Table")]
        public string Table { get; set; }

        private List<Column> _columns = new List<Column>();

        [XmlElement("SqlDB_RecommendedIndex_Columns")]
        public List<Column> Columns
        {
            get { return _columns; }
        }

        private List<IncludedColumn> _includedColumns = new List<IncludedColumn>();

        [XmlElement("SqlDB_RecommendedIndex_IncludedColumns")]
        public List<IncludedColumn> IncludedColumns
        {
            get { return _includedColumns; }
        }

        public string IndexScript { get; set; }

        /// <summary>
        /// Estimated and reported impact share the Impact type, each with an absolute and a
        /// relative change and its unit.
        /// </summary>
        [XmlElement("SqlDB_RecommendedIndex_EstimatedImpact")]
        public Impact EstimatedImpact { get; set; }

        [XmlElement("SqlDB_RecommendedIndex_ReportedImpact")]
        public Impact ReportedImpact { get; set; }
    }

    public class Column
    {
        public string Value { get; set; }
    }

    public class IncludedColumn
    {
        public string Value { get; set; }
    }

    public class Impact
    {
        public string Name { get; set; }

        public string Unit { get; set; }

        public double? ChangeValueAbsolute { get; set; }

        public double? ChangeValueRelative { get; set; }
    }

    /// <summary>
    /// Servers is getter-only and filled by XmlSerializer adding to the initialized list, while
    /// Databases also has a setter, so a caller can replace the whole database list.
    /// </summary>
    public class SqlDatabasesData
    {
        private List<Server> _servers = new List<Server>();

        [XmlElement("Servers")]
        public List<Server> Servers
        {
            get { return _servers; }
        }

        private List<SqlDatabase> _databases = new List<SqlDatabase>();

        [XmlElement("SqlDatabases")]
        public List<SqlDatabase> Databases
        {
            get { return _databases; }
            set { _databases = value; }
        }
    }

    /// <summary>
    /// Plain name and value pair, both held as strings.
    /// </summary>
    public class MetadataItem
    {
        public string MetadataName { get; set; }

        public string MetadataValue { get; set; }
    }
}
