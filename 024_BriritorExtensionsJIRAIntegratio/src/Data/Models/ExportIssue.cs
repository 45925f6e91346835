/*
 * Payload for exporting one item as an issue: identifiers for the connection, the source object,
 * the target project and issue, an action, and lists of field values, links, attachments and
 * comments. Each reference object and its string form, such as ConnectionRef and ConnectionRefStr,
 * is a separate property that this class does not keep in step. All lists start empty. Fields has
 * no setter, so callers fill that list in place; the other lists can be swapped out, or set to
 * null, through their setters.
 */
using QuanoLix;
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    public class ExportIssue
    {
        public AlfaReference ConnectionRef { get; set; }

        public string ConnectionRefStr { get; set; }

        public string ConnectionName { get; set; }

        public string DataConnectionName { get; set; }

        public string AlfaObjectRefStr { get; set; }

        public AlfaReference AlfaObjectRef { get; set; }

        public string AlfaObjectClassCaption { get; set; }

        public string JiraProjectIdOrKey { get; set; }

        public string IssueIdOrKey { get; set; }

        public string ExternalIdToSave { get; set; }

        public string Status { get; set; }

        public string IssueTypeIdOrName { get; set; }

        public ExportIssueAction Action { get; set; }

        /// <summary>
        /// IsCreated and IsDeleted start false, and nothing in this class changes them afterwards.
        /// </summary>
        public bool IsCreated { get; set; }

        public bool IsDeleted { get; set; }

        public List<ExportIssueField> Fields
        {
            get
            {
                return _fields;
            }
        }

        public List<ExportIssueLink> IssueLinks
        {
            get
            {
                return _issueLinks;
            }
            set
            {
                _issueLinks = value;
            }
        }

        public List<Attachment> Attachments
        {
            get
            {
                return _attachments;
            }
            set
            {
                _attachments = value;
            }
        }

        public List<string> Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                _comments = value;
            }
        }

        public ExportIssue()
        {
            IsCreated = false;
            IsDeleted = false;
        }

        private List<ExportIssueField> _fields = new List<ExportIssueField>();
        private List<ExportIssueLink> _issueLinks = new List<ExportIssueLink>();
        private List<Attachment> _attachments = new List<Attachment>();
        private List<string> _comments = new List<string>();
    }

    public class ExportIssueField
    {
        public string Id { get; set; }

        public string DataTypeName { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// A field offers four value slots: Value, Values, ObjectDict and ObjectsDict. Nothing here
        /// ties the choice of slot to DataTypeName; unused slots stay empty, and Value stays null.
        /// </summary>
        public List<string> Values
        {
            get
            {
                return _values;
            }
            set
            {
                _values = value;
            }
        }

        public Dictionary<string, string> ObjectDict
        {
            get
            {
                return _objectDict;
            }
            set
            {
                _objectDict = value;
            }
        }

        public List<Dictionary<string, string>> ObjectsDict
        {
            get
            {
                return _objectsDict;
            }
            set
            {
                _objectsDict = value;
            }
        }

        private List<string> _values = new List<string>();
        private Dictionary<string, string> _objectDict = new Dictionary<string, string>();
        private List<Dictionary<string, string>> _objectsDict = new List<Dictionary<string, string>>();
    }

    public class Attachment
    {
        public string FilenName { get; set; }

        public string FilePath { get; set; }

        /// <summary>
        /// False from the constructor until a caller sets it; nothing in this class ties it to
        /// Error.
        /// </summary>
        public bool IsValid { get; set; }

        public AttachmentErrorType Error { get; set; }

        public Attachment()
        {
            IsValid = false;
        }
    }

    public class ExportIssueLink
    {
        /// <summary>
        /// Only the target issue and the relation name are stored, so the link is seen from the
        /// side of the issue that holds it.
        /// </summary>
        public string OutwardIssueIdOrKey { get; set; }

        public string RelationName { get; set; }
    }
}
