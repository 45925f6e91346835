/*
 * Flat record types for issue data: the issue itself and the rows attached to it, namely links,
 * sprint entries, components, versions and custom field values, each tied back by an IssueId
 * string. Numeric fields are nullable, so a value missing from the source stays null instead of
 * becoming 0. The Xml attributes affect XmlSerializer only: Key is written and read as the element
 * A_Key, and the two link-name properties are left out of XML entirely.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    public class Issue
    {
        public string DataConnectionName { get; set; }

        /// <summary>
        /// Id is a string while ParentId and the other ids here are int?, so comparing them needs a
        /// conversion.
        /// </summary>
        public string Id { get; set; }

        public int? ParentId { get; set; }

        /// <summary>
        /// A_Key replaces Key as the XML element name; renaming the property keeps that name, but
        /// changing the attribute changes the serialized format.
        /// </summary>
        [XmlElement("A_Key")]
        public string Key { get; set; }

        public int? TypeId { get; set; }

        public string TypeName { get; set; }

        public int? PriorityId { get; set; }

        public string PriorityName { get; set; }

        public string Summary { get; set; }

        public string Description { get; set; }

        public int? ProjectId { get; set; }

        public string ProjectKey { get; set; }

        public string ProjectName { get; set; }

        public string CreatorAccountId { get; set; }

        public string CreatorDisplayName { get; set; }

        public string CreatorEmail { get; set; }

        /// <summary>
        /// Created, Updated and DueDate stay as text; nothing here parses them or checks a date
        /// format.
        /// </summary>
        public string Created { get; set; }

        public string ReporterAccountId { get; set; }

        public string ReporterDisplayName { get; set; }

        public string ReporterEmail { get; set; }

        public string AssigneeAccountId { get; set; }

        public string AssigneeDisplayName { get; set; }

        public string AssigneeEmail { get; set; }

        /// <summary>
        /// All labels share one string, and this class sets no separator for them.
        /// </summary>
        public string Labels { get; set; }

        /// <summary>
        /// Time and progress values are long?, and this class fixes no unit for them.
        /// </summary>
        public long? Timespent { get; set; }

        public long? AggregateTimespent { get; set; }

        public long? OriginalEstimate { get; set; }

        public long? AggregateOriginalEstimate { get; set; }

        public long? RemainingEstimate { get; set; }

        public long? AggregateRemainingEstimate { get; set; }

        public long? Workratio { get; set; }

        public int? StatusId { get; set; }

        public string StatusName { get; set; }

        public int? StatusCategoryId { get; set; }

        public string DueDate { get; set; }

        public int? ResolutionId { get; set; }

        public string ResolutionName { get; set; }

        public string Updated { get; set; }

        public int? SecurityLevelId { get; set; }

        public string SecurityLevelName { get; set; }

        public long? Progress { get; set; }

        public long? TotalProgress { get; set; }

        public int? ProgressPercentage { get; set; }

        public long? AggregateProgress { get; set; }

        public long? TotalAggregateProgress { get; set; }

        public int? AggregateProgressPercentage { get; set; }

        public int? Votes { get; set; }
    }

    public class IssueLink
    {
        public string FromIssueId { get; set; }

        public string Name { get; set; }

        public string ToIssueId { get; set; }

        /// <summary>
        /// Skipped by XmlSerializer, so these names are lost in an XML round trip and come back
        /// null.
        /// </summary>
        [XmlIgnore]
        public string InwardLinkName { get; set; }

        [XmlIgnore]
        public string OutwardLinkName { get; set; }
    }

    public class IssueSprint
    {
        public string IssueId { get; set; }

        public string SprintId { get; set; }

        public string SprintName { get; set; }

        /// <summary>
        /// Nullable, so a missing rank stays distinct from rank 0.
        /// </summary>
        public int? Rank { get; set; }
    }

    public class IssueComponent
    {
        public string IssueId { get; set; }

        public string ProjectComponentId { get; set; }

        public string ProjectComponentName { get; set; }
    }

    public class IssueVersion
    {
        public string IssueId { get; set; }

        public string ProjectVersionId { get; set; }
    }

    public class CustomField
    {
        public string IssueId { get; set; }

        public string RefId { get; set; }

        public string RefName { get; set; }

        public string FieldName { get; set; }

        public string FieldId { get; set; }

        /// <summary>
        /// Value is held as a string whatever Type says; Type is plain text and is not checked
        /// here.
        /// </summary>
        public string Type { get; set; }

        public string Value { get; set; }
    }

    public class IssueStatus
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    public class IssueType
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
    public class IssueTypeStatuses
    {
        public string ProjectIdOrKey { get; set; }
        public string IssueTypeId { get; set; }
        public string IssueTypeName { get; set; }
        /// <summary>
        /// Starts empty and non-null; the setter can replace it with any list, null included.
        /// </summary>
        public List<string> Statuses
        {
            get
            {
                return _statuses;
            }
            set
            {
                _statuses = value;
            }
        }

        private List<string> _statuses = new List<string>();
    }
}
