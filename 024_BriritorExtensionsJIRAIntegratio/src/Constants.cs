/*
 * Defines the fixed text the JIRA integration works with: REST and JQL templates, JIRA field type
 * keys and field IDs, HTTP header names, option names, UI captions, and informational and error
 * message templates, grouped into nested classes by purpose. The const members are literals that
 * the compiler copies into every caller, so changing one requires rebuilding the code that uses
 * it. The static readonly members are produced when their declaring class is initialized, by
 * passing the English source text to ExtensionsTr.Translate in declaration order. Each nested
 * class is a separate type and runs its own Translate calls, so touching Messages.Error does not
 * initialize Messages.Info. Templates containing {0}, {1} and so on are composite format strings;
 * for example, formatting IssueRankJqlTemplate with 42 and 10019 yields "Sprint = 42 ORDER BY
 * cf[10019]".
 */
using System;
using Briritor.Extensions.Helpers;


namespace Briritor.Extensions.JIRAIntegration
{
    internal partial class Constants
    {
        /// <summary>
        /// JQL that brings the JIRA issues of a JIRA sprint, ordered by the JIRA RANK field.
        /// 0 - JIRA sprint ID.
        /// 1 - JIRA RANK custom field ID.
        /// </summary>
        internal const string IssueRankJqlTemplate = @"Sprint = {0} ORDER BY cf[{1}]";

        /// <summary>
        /// Each OptionCustomFieldTypes value is this prefix followed by a lower-case suffix:
        /// appending "select" gives the Select key and appending "radiobuttons" gives the
        /// RadioButtons key. The two JIRA Agile keys in SupportedCustomFieldTypes use a different
        /// namespace and do not start with this prefix.
        /// </summary>
        internal const string JiraCustomFieldTypePrefix = @"com.atlassian.jira.plugin.system.customfieldtypes:";

        /// <summary>
        /// Translated no later than the first access to one of these three fields, because the type
        /// has no static constructor. If ExtensionsTr.Translate throws here, that access fails with
        /// a TypeInitializationException, and so does every later access to Constants' static
        /// fields.
        /// </summary>
        internal static readonly string Array = ExtensionsTr.Translate("Array");
        /// <summary>
        /// Translated once at type initialization and then fixed for the rest of the process, so a
        /// later change of UI language does not update this value.
        /// </summary>
        internal static readonly string Lexicographic = ExtensionsTr.Translate("Lexicographic");
        /// <summary>
        /// Has the same source text as SupportedJiraIssueFieldTypeCaptions.Unknown. The two are
        /// separate fields, initialized with different types, and each is translated in its own
        /// call.
        /// </summary>
        internal static readonly string Unknown = ExtensionsTr.Translate("Unknown");

        /// <summary>
        /// Every template takes the server URL as {0} and appends "/rest/..." directly, so a base
        /// ending in a slash yields a double slash; with {0} = "S", GetFields gives
        /// "S/rest/api/2/field". {1} holds a project, board, issue, version or component ID or key
        /// and is inserted verbatim, so it must already be URL-safe. In GetIssueCreateMeta, {1}
        /// sits between "?" and "expand=", so it must be empty or end in "&amp;", for example
        /// "projectKeys=ABC&amp;". The Get/Edit pairs for project, issue, version and component
        /// have identical text.
        /// </summary>
        internal class RequestUrls
        {
            //{ServerUrl}
            internal const string JiraRestApiUrlTemplate = @"{0}/rest/api/2/";
            //{ServerUrl}
            internal const string JiraAgileApiUrlTemplate = @"{0}/rest/agile/1.0/";
            //{ServerUrl}
            internal const string GetProjects = @"{0}/rest/api/2/project?expand=description,lead";
            //{ServerUrl}, ProjectId
            internal const string GetProject = @"{0}/rest/api/2/project/{1}";
            //{ServerUrl}, ProjectId
            internal const string EditProject = @"{0}/rest/api/2/project/{1}";
            //{ServerUrl}
            internal const string GetProjectCategories = @"{0}/rest/api/2/projectCategory";
            //{ServerUrl}, ProjectId
            internal const string GetProjectVersions = @"{0}/rest/api/2/project/{1}/versions";
            //{ServerUrl}, ProjectId
            internal const string GetProjectVersionsWithPaging = @"{0}/rest/api/2/project/{1}/version";
            //{ServerUrl}, ProjectId
            internal const string GetProjectComponents = @"{0}/rest/api/2/project/{1}/components";
            //{ServerUrl}, ProjectId
            internal const string GetProjectStatuses = @"{0}/rest/api/2/project/{1}/statuses";

            //Server specific URLs
            //{ServerUrl}
            internal const string GetBoards = @"{0}/rest/agile/1.0/board";
            //{ServerUrl}, BoardId
            internal const string GetBoardSprints = @"{0}/rest/agile/1.0/board/{1}/sprint";
            //{ServerUrl}, BoardId
            internal const string GetBoardProjects = @"{0}/rest/agile/1.0/board/{1}/project";
            //{ServerUrl}, IssueIdOrKey
            internal const string GetIssue = @"{0}/rest/api/2/issue/{1}";
            //{ServerUrl}, IssueIdOrKey
            internal const string EditIssue = @"{0}/rest/api/2/issue/{1}";
            //{ServerUrl}
            internal const string SearchIssue = @"{0}/rest/api/2/search";
            //{ServerUrl}
            internal const string GetIssueCreateMeta = @"{0}/rest/api/2/issue/createmeta?{1}expand=projects.issuetypes.fields";
            //{ServerUrl}, IssueIdOrKey
            internal const string GetIssueEditMeta = @"{0}/rest/api/2/issue/{1}/editmeta";
            //{ServerUrl}, IssueIdOrKey
            internal const string GetIssueTransitionMeta = @"{0}/rest/api/2/issue/{1}/transitions?expand=transitions.fields";
            //{ServerUrl}
            internal const string CreateIssuesBulk = @"{0}/rest/api/2/issue/bulk";
            //{ServerUrl}
            internal const string CreateIssue = @"{0}/rest/api/2/issue";
            //{ServerUrl}, IssueIdOrKey
            internal const string TransitionIssue = @"{0}/rest/api/2/issue/{1}/transitions";
            //{ServerUrl}, IssueIdOrKey
            internal const string DeleteIssue = @"{0}/rest/api/2/issue/{1}?deleteSubtasks=true";
            //{ServerUrl}
            internal const string CreateIssueLink = @"{0}/rest/api/2/issueLink";
            //{ServerUrl}, IssueIdOrKey
            internal const string CreateIssueComment = @"{0}/rest/api/2/issue/{1}/comment";
            //{ServerUrl}, IssueIdOrKey
            internal const string CreateIssueAttachment = @"{0}/rest/api/2/issue/{1}/attachments";
            //{ServerUrl}
            internal const string GetIssueTypes = @"{0}/rest/api/2/issuetype";
            //{ServerUrl}
            internal const string GetIssueStatuses = @"{0}/rest/api/2/status";
            //{ServerUrl}
            internal const string GetStatusCategories = @"{0}/rest/api/2/statuscategory";
            //{ServerUrl}
            internal const string GetFields = @"{0}/rest/api/2/field";
            //{ServerUrl}
            internal const string GetGroupMembers = @"{0}/rest/api/2/group/member";
            //{ServerUrl}, VersionId
            internal const string GetVersion = @"{0}/rest/api/2/version/{1}";
            //{ServerUrl}
            internal const string CreateVersion = @"{0}/rest/api/2/version";
            //{ServerUrl}, VersionId
            internal const string EditVersion = @"{0}/rest/api/2/version/{1}";
            //{ServerUrl}, ComponentId
            internal const string GetComponent = @"{0}/rest/api/2/component/{1}";
            //{ServerUrl}
            internal const string CreateComponent = @"{0}/rest/api/2/component";
            //{ServerUrl}, ComponentId
            internal const string EditComponent = @"{0}/rest/api/2/component/{1}";
        }

        /// <summary>
        /// Nine short type keys and two full JIRA Agile keys. The nine short keys carry exactly the
        /// same text as the first nine constants of SupportedJiraIssueFieldTypes, so a value
        /// matches in either class.
        /// </summary>
        internal class SupportedCustomFieldTypes
        {
            /// <summary>
            /// All short keys are lower case. C# string equality with == is ordinal and
            /// case-sensitive, so "String" or "STRING" would not match these.
            /// </summary>
            internal const string String = "string";
            internal const string Number = "number";
            internal const string Datetime = "datetime";
            internal const string Date = "date";
            internal const string User = "user";
            internal const string Project = "project";
            internal const string Version = "version";
            internal const string Group = "group";
            internal const string Option = "option";

            //JIRA Agile fields
            internal const string Sprint = "com.pyxis.greenhopper.jira:gh-sprint";
            /// <summary>
            /// Unlike the short keys above, Sprint and EpicLink are complete namespaced keys
            /// containing a colon. They must be compared against a full type key, not against a
            /// short type name.
            /// </summary>
            internal const string EpicLink = "com.pyxis.greenhopper.jira:gh-epic-link";
        }

        /// <summary>
        /// Four option-style custom field keys. Two are single-choice (radio buttons, select) and
        /// two are multi-choice (multi-select, multi-checkboxes). Their display captions are
        /// RadioButtonGroup, Select, MultiSelect and Checkbox in
        /// SupportedJiraIssueFieldTypeCaptions.
        /// </summary>
        internal class OptionCustomFieldTypes
        {
            internal const string RadioButtons = "com.atlassian.jira.plugin.system.customfieldtypes:radiobuttons";
            internal const string Select = "com.atlassian.jira.plugin.system.customfieldtypes:select";
            internal const string MultiSelect = "com.atlassian.jira.plugin.system.customfieldtypes:multiselect";
            internal const string MultiCheckboxes = "com.atlassian.jira.plugin.system.customfieldtypes:multicheckboxes";
        }

        /// <summary>
        /// Starts with the same nine keys as SupportedCustomFieldTypes, from "string" to "option",
        /// and adds keys for system fields. Some of these keys coincide with JiraFieldIds values
        /// and some do not, so type keys and field IDs should not be used interchangeably.
        /// </summary>
        internal class SupportedJiraIssueFieldTypes
        {
            internal const string String = "string";
            internal const string Number = "number";
            internal const string Datetime = "datetime";
            internal const string Date = "date";
            internal const string User = "user";
            internal const string Project = "project";
            internal const string Version = "version";
            internal const string Group = "group";
            internal const string Option = "option";

            /// <summary>
            /// Same text as JiraFieldIds.IssueType. Here it serves as a type key and there as a
            /// field ID.
            /// </summary>
            internal const string IssueType = "issuetype";
            internal const string Priority = "priority";
            internal const string SecurityLevel = "securitylevel";

            internal const string Component = "component";

            /// <summary>
            /// IssueLink and IssueLinks differ only by the trailing "s". An exact comparison
            /// against one never matches the other. IssueLinks has the same text as
            /// JiraFieldIds.Issuelinks.
            /// </summary>
            internal const string IssueLink = "issuelink";
            internal const string IssueLinks = "issuelinks";

            /// <summary>
            /// Same text as JiraFieldIds.Attachment.
            /// </summary>
            internal const string Attachment = "attachment";
            /// <summary>
            /// The type key for comments is "comments-page", while JiraFieldIds.Comment is
            /// "comment". A comparison that uses the wrong one of the two never matches.
            /// </summary>
            internal const string Comment = "comments-page";

            /// <summary>
            /// Single lower-case word with no separator, "timetracking". Its caption is
            /// SupportedJiraIssueFieldTypeCaptions.Timetracking.
            /// </summary>
            internal const string Timetracking = "timetracking";
        }

        /// <summary>
        /// Translated display captions for field types. String, Number, User, Project, Version,
        /// Group, Option, Component, IssueLink and Attachment each have an Array counterpart; the
        /// remaining captions have no array form.
        /// </summary>
        internal class SupportedJiraIssueFieldTypeCaptions
        {
            /// <summary>
            /// Reference and Issue have no key in SupportedJiraIssueFieldTypes. They exist only as
            /// captions.
            /// </summary>
            internal static readonly string Reference = ExtensionsTr.Translate("Reference");
            internal static readonly string Issue = ExtensionsTr.Translate("JIRA Issue");
            internal static readonly string String = ExtensionsTr.Translate("String");
            internal static readonly string StringArray = ExtensionsTr.Translate("String Array");
            internal static readonly string Number = ExtensionsTr.Translate("Number");
            internal static readonly string NumberArray = ExtensionsTr.Translate("Number Array");
            internal static readonly string Datetime = ExtensionsTr.Translate("Date Time");
            internal static readonly string Date = ExtensionsTr.Translate("Date");
            /// <summary>
            /// The parenthetical "(String)" is part of the source text, so it is passed through
            /// translation along with the rest of the caption.
            /// </summary>
            internal static readonly string User = ExtensionsTr.Translate("User (String)");
            internal static readonly string UserArray = ExtensionsTr.Translate("User Array");
            internal static readonly string Project = ExtensionsTr.Translate("Project");
            internal static readonly string ProjectArray = ExtensionsTr.Translate("Project Array");
            internal static readonly string Version = ExtensionsTr.Translate("Version");
            internal static readonly string VersionArray = ExtensionsTr.Translate("Version Array");
            /// <summary>
            /// Worded like User, with "(String)" in the source text. Its array form GroupArray has
            /// no such parenthetical.
            /// </summary>
            internal static readonly string Group = ExtensionsTr.Translate("Group (String)");
            internal static readonly string GroupArray = ExtensionsTr.Translate("Group Array");
            /// <summary>
            /// Option and OptionArray caption the generic "option" key. The four captions from
            /// RadioButtonGroup to Checkbox caption specific option field kinds.
            /// </summary>
            internal static readonly string Option = ExtensionsTr.Translate("Custom Option");
            internal static readonly string OptionArray = ExtensionsTr.Translate("Custom Option Array");

            /// <summary>
            /// IssueType, Priority and SecurityLevel correspond to the keys "issuetype", "priority"
            /// and "securitylevel". None of these three has an array caption.
            /// </summary>
            internal static readonly string IssueType = ExtensionsTr.Translate("JIRA Issue Type");
            internal static readonly string Priority = ExtensionsTr.Translate("Priority");
            internal static readonly string SecurityLevel = ExtensionsTr.Translate("Security Level");

            internal static readonly string Component = ExtensionsTr.Translate("Component");
            internal static readonly string ComponentArray = ExtensionsTr.Translate("Component Array");

            /// <summary>
            /// Captions the "issuelink" key and its array form. The key "issuelinks" has no caption
            /// of its own here.
            /// </summary>
            internal static readonly string IssueLink = ExtensionsTr.Translate("JIRA Issue Link");
            internal static readonly string IssueLinkArray = ExtensionsTr.Translate("JIRA Issue Link Array");

            internal static readonly string Attachment = ExtensionsTr.Translate("Attachment");
            internal static readonly string AttachmentArray = ExtensionsTr.Translate("Attachment Array");

            /// <summary>
            /// Captions the "timetracking" key. There is no array form.
            /// </summary>
            internal static readonly string Timetracking = ExtensionsTr.Translate("Time Tracking");

            /// <summary>
            /// Caption names differ from the OptionCustomFieldTypes names: RadioButtonGroup stands
            /// beside RadioButtons, and Checkbox stands beside MultiCheckboxes.
            /// </summary>
            internal static readonly string RadioButtonGroup = ExtensionsTr.Translate("Radio Button");
            internal static readonly string Select = ExtensionsTr.Translate("Select");
            internal static readonly string MultiSelect = ExtensionsTr.Translate("Multi-Select");
            internal static readonly string Checkbox = ExtensionsTr.Translate("Checkbox");

            /// <summary>
            /// Has the same source text as Constants.Unknown but belongs to this class and is
            /// initialized with it.
            /// </summary>
            internal static readonly string Unknown = ExtensionsTr.Translate("Unknown");
        }

        /// <summary>
        /// Standard HTTP header field names. HTTP compares header names case-insensitively, so the
        /// casing here affects only the text that is sent.
        /// </summary>
        internal class HttpHeaders
        {
            internal const string Accept = "Accept";
            internal const string ContentType = "Content-Type";
            internal const string Authorization = "Authorization";
        }

        /// <summary>
        /// Three option values in increasing scope: nothing, sprints only, then sprints and boards.
        /// They are consts that bypass translation, so they have the same text in every UI
        /// language.
        /// </summary>
        internal class SprintImportOptions
        {
            internal const string None = "None";
            internal const string Sprints = "Sprints";
            internal const string SprintsAndBoards = "Sprints and Boards";
        }
        /// <summary>
        /// Seven entry names, each following the pattern "&lt;Name&gt; (XML source)". An exact
        /// comparison must include the space and the parentheses.
        /// </summary>
        internal class ImportEntries
        {
            internal const string Issues = @"Issues (XML source)";
            internal const string IssueSprints = @"IssueSprints (XML source)";
            internal const string Sprints = @"Sprints (XML source)";
            internal const string Boards = @"Boards (XML source)";
            internal const string BoardSprints = @"BoardSprints (XML source)";
            internal const string BoardProjects = @"BoardProjects (XML source)";
            internal const string GroupMembers = @"GroupMembers (XML source)";
        }

        /// <summary>
        /// Mixes translated column captions with three short markers that bypass translation. The
        /// markers stay "*C", "*U" and "*T" in every language.
        /// </summary>
        internal class ExportMappingTableColumns
        {
            internal static readonly string IssueFieldID = ExtensionsTr.Translate("JIRA Issue Field ID");
            internal static readonly string IssueFieldName = ExtensionsTr.Translate("JIRA Issue Field Name");
            internal static readonly string IssueFieldType = ExtensionsTr.Translate("JIRA Issue Field Type");

            /// <summary>
            /// Create, update and transition markers share the "*" prefix and differ only in the
            /// final letter.
            /// </summary>
            internal static readonly string RequiredForIssueCreate = "*C";
            internal static readonly string RequiredForIssueUpdate = "*U";
            internal static readonly string RequiredForIssueTransition = "*T";

            /// <summary>
            /// Translated like the three field-related captions above, unlike the three markers.
            /// </summary>
            internal static readonly string ReportColumnName = ExtensionsTr.Translate("Report Column Name");
        }

        /// <summary>
        /// Translated captions. AlfaObjectId's source text is "Briritor Object ID", so the member
        /// name and the displayed text differ.
        /// </summary>
        internal class ExportMappingTableFields
        {
            internal static readonly string ConnectionId = ExtensionsTr.Translate("Connection ID");
            internal static readonly string Issue = ExtensionsTr.Translate("JIRA Issue");
            internal static readonly string AlfaObjectId = ExtensionsTr.Translate("Briritor Object ID");
            internal static readonly string Status = ExtensionsTr.Translate("Status");
            internal static readonly string Project = ExtensionsTr.Translate("Project");

            /// <summary>
            /// JiraFieldId and JiraFieldName share their source text with
            /// JiraFieldIdAndNameNotProvided's subject matter. That message asks for at least one
            /// of two values.
            /// </summary>
            internal static readonly string JiraFieldId = ExtensionsTr.Translate("JIRA Field ID");
            internal static readonly string JiraFieldName = ExtensionsTr.Translate("JIRA Field Name");
            internal static readonly string JiraFieldValue = ExtensionsTr.Translate("JIRA Field Value");
        }

        /// <summary>
        /// Four options made from two choices. Column labels come either from the report alias or
        /// from the class property structure, and columns are sorted either in report order or
        /// lexicographically. Two times two gives four strings.
        /// </summary>
        internal class BriritorReportPropertiesDisplayOptions
        {
            internal const string UseReportAliasWithReportSorting = @"Sort Report Columns as Defined in Report";
            internal const string UseReportAliasWithLexicographicSorting = @"Sort Report Columns with Lexicographic Sorting";
            internal const string UseClassPropertyStructureWithReportSorting = @"Sort Property Columns as Defined in Report";
            internal const string UseClassPropertyStructureWithLexicographicSorting = @"Sort Property Columns with Lexicographic Sorting";
        }

        /// <summary>
        /// Field IDs, not type keys. IssueType, Issuelinks and Attachment match
        /// SupportedJiraIssueFieldTypes text exactly, but Comment is "comment" rather than
        /// "comments-page".
        /// </summary>
        internal class JiraFieldIds
        {
            internal const string IssueType = @"issuetype";
            internal const string Issuelinks = @"issuelinks";
            internal const string Attachment = @"attachment";
            internal const string Comment = @"comment";
        }

        /// <summary>
        /// Icon identifiers that bypass translation. ItemAdded's value is "ItemAddedNewly", so code
        /// that compares strings must use the value, not the member name.
        /// </summary>
        internal class AlfaIcons
        {
            internal const string ItemAdded = @"ItemAddedNewly";
            internal const string ItemRemoved = @"ItemRemoved";
            internal const string ItemUnchanged = @"ItemUnchanged";
            internal const string ItemChangedExternal = @"ItemChangedExternal";
        }

        /// <summary>
        /// Seven translated captions, one for each non-empty combination of projects, versions and
        /// components: 2³ − 1 = 7. All covers all three, and Projects, Versions and Components each
        /// cover one.
        /// </summary>
        internal class JIRAIntegrationTypes
        {
            internal static readonly string All = ExtensionsTr.Translate("JIRA Projects, Project Versions and Project Components");
            internal static readonly string ProjectsAndVersions = ExtensionsTr.Translate("JIRA Projects and Project Versions");
            internal static readonly string ProjectsAndComponents = ExtensionsTr.Translate("JIRA Projects and Project Components");
            internal static readonly string Projects = ExtensionsTr.Translate("JIRA Projects");
            internal static readonly string Versions = ExtensionsTr.Translate("JIRA Project Versions");
            internal static readonly string VersionsAndComponents = ExtensionsTr.Translate("JIRA Project Versions and Project Components");
            internal static readonly string Components = ExtensionsTr.Translate("JIRA Project Components");
        }

        /// <summary>
        /// Info and Error are separate nested types. Each one translates its whole list the first
        /// time any of its members is read.
        /// </summary>
        internal class Messages
        {
            /// <summary>
            /// The {n} items are composite format placeholders. Wording changes must keep every
            /// index, because String.Format throws FormatException for an index at or beyond the
            /// number of arguments.
            /// </summary>
            internal class Info
            {
                /// <summary>
                /// {0} is the connection in both the start message and the completed message.
                /// </summary>
                internal static readonly string ImportForDataConnectionStart = ExtensionsTr.Translate("Commencing JIRA data import for connection {0}.");
                internal static readonly string ImportForDataConnectionCompleted = ExtensionsTr.Translate("Completed JIRA data import for connection {0}.");
                /// <summary>
                /// {0} is the connection and {1} is the JIRA version. The two Agile and
                /// group-member variants below take the same two arguments in the same order.
                /// </summary>
                internal static readonly string JiraRestApiNotSupported = ExtensionsTr.Translate("Data will not be imported for the connection {0} because JIRA REST API version 2.0 is not supported for JIRA version {1}.");
                internal static readonly string JiraAgileApiNotSupported = ExtensionsTr.Translate("Data for boards will not be imported for connection {0} because JIRA Agile API version 1.0 is not supported for JIRA version {1}.");
                internal static readonly string JiraGroupMemberApiNotSupported = ExtensionsTr.Translate("Data for group members will not be imported for the configured connection {0} as the 'Get users from group' API is not supported for JIRA version {1}.");
                internal static readonly string ShowAsIconSetInReport = ExtensionsTr.Translate("One or more of the report columns have specified ShowAsIcon as true. This setting will be ignored for the processing in the context of the JIRA export.");

                /// <summary>
                /// {0} is a count; formatting with 3 gives "3 JIRA issues were created in JIRA."
                /// The next three messages follow the same pattern.
                /// </summary>
                internal static readonly string IssuesCreatedDuringExport = ExtensionsTr.Translate("{0} JIRA issues were created in JIRA.");
                internal static readonly string IssuesUpdatedDuringExport = ExtensionsTr.Translate("{0} JIRA issues were updated in JIRA.");
                internal static readonly string IssuesPartiallyCreatedDuringExport = ExtensionsTr.Translate("{0} JIRA issues were partially created in JIRA.");
                internal static readonly string IssuesPartiallyUpdatedDuringExport = ExtensionsTr.Translate("{0} JIRA issues were partially updated in JIRA.");

                /// <summary>
                /// {0} is the number of secondary-report records with no primary match.
                /// OrphanSecondaryReportRecordFound in Error gives the per-record detail.
                /// </summary>
                internal static readonly string OrphanSecondaryReportRecordsFound = ExtensionsTr.Translate("{0} records were found in the secondary report(s) with no matching record in the primary report.");
                /// <summary>
                /// {0} is the connection named in the comment text.
                /// </summary>
                internal static readonly string AdifImportAssistantComments = ExtensionsTr.Translate("This import scheme will be executed for the following connection: {0}");
                /// <summary>
                /// Has no placeholders, so it can be shown as is without formatting.
                /// </summary>
                internal static readonly string AdifAssistantLogoutMsg = ExtensionsTr.Translate("The ADIF scheme has been successfully updated. You must execute the Reread Meta-Model functionality in order to proceed.");
                /// <summary>
                /// Has no placeholders. The same holds for FieldCannotBeExported and
                /// NoCompatibleReportColumnsFound below.
                /// </summary>
                internal static readonly string SetFieldUsingSecondaryReport = ExtensionsTr.Translate("Please fill this field using the secondary report.");
                internal static readonly string FieldCannotBeExported = ExtensionsTr.Translate("Field cannot be exported");
                internal static readonly string NoCompatibleReportColumnsFound = ExtensionsTr.Translate("No compatible report columns have been found.");
                internal static readonly string ExportEntrySavedSuccessfully = ExtensionsTr.Translate("Export entry saved successfully. Add or edit another export entry or click OK to close assistant.");
                internal static readonly string ExportEntrySavedSuccessfully2 = ExtensionsTr.Translate("Export entry saved successfully. Add or edit another export entry or click OK to close assistant.");
                /// <summary>
                /// {0} is a single argument, so several duplicate type names must already be joined
                /// into one string before formatting.
                /// </summary>
                internal static readonly string DuplicateCustomDataTypes = ExtensionsTr.Translate("The custom data types {0} are duplicates of existing standard data types and will therefore be ignored.");
                internal static readonly string SyncWithStructureCompletedSucessfully = ExtensionsTr.Translate("Synchronization completed successfully.");
                /// <summary>
                /// {0} is the connection. EventsQueuedSucessfully below takes no arguments.
                /// </summary>
                internal static readonly string NoEventTemplatesFound = ExtensionsTr.Translate("No events have been queued because there are no event templates mapped for the JIRA connection {0}.");
                internal static readonly string EventsQueuedSucessfully = ExtensionsTr.Translate("One or more events have been queued for the synchronization operation.");

                //Processor Module messages
                internal static readonly string CreateIssueProcessStarted = ExtensionsTr.Translate("Starting create process for {0}.");
                /// <summary>
                /// Takes one argument like CreateIssueProcessStarted.
                /// </summary>
                internal static readonly string UpdateIssueProcessStarted = ExtensionsTr.Translate("Starting update process for {0}.");
                internal static readonly string AttemptingToCreateIssue = ExtensionsTr.Translate("Attempting to create the JIRA issue for {0}.");
                internal static readonly string AttemptingToUpdateIssue = ExtensionsTr.Translate("Attempting to update the JIRA issue for {0}.");
                /// <summary>
                /// {0} is the issue and {1} is the target status. Swapping the arguments produces a
                /// misleading message with no error.
                /// </summary>
                internal static readonly string AttemptingToTransitionIssue = ExtensionsTr.Translate("Attempting to transition the JIRA issue {0} to status {1}.");
                internal static readonly string AttemptingToDeleteIssue = ExtensionsTr.Translate("Attempting to delete the JIRA issue {0}.");
                /// <summary>
                /// {0} is the subject being checked. NoProjectStatusesFound below takes only the
                /// project.
                /// </summary>
                internal static readonly string CheckingTargetStatusValidity = ExtensionsTr.Translate("Checking validity of target status for {0}.");
                internal static readonly string NoProjectStatusesFound = ExtensionsTr.Translate("No statuses found for the JIRA project {0}.");
                /// <summary>
                /// The issue type comes first as {0} and the project second as {1}, which is the
                /// reverse of the order in the wording "type in project".
                /// </summary>
                internal static readonly string NoProjectIssueTypeStatusesFound = ExtensionsTr.Translate("No statuses have been found for the JIRA issue type {0} in the JIRA project {1}.");
                internal static readonly string AttemptingToGetTransitions = ExtensionsTr.Translate("Attempting to get the transitions for {0}.");
                /// <summary>
                /// Takes one argument, like AttemptingToGetTransitions.
                /// </summary>
                internal static readonly string AttemptingToGetCurrentStatus = ExtensionsTr.Translate("Attempting to get the current status for {0}.");

                //IssueEventListener messages
                internal static readonly string IssueCreatedSuccessfully = ExtensionsTr.Translate("New JIRA issue {0} successfully created for Briritor {1} for the object {2} and the connection {3}.");
                /// <summary>
                /// Four arguments: {0} the issue, {1} the Briritor item, {2} the object and {3} the
                /// connection. This matches IssueCreatedSuccessfully.
                /// </summary>
                internal static readonly string IssueUpdatedSuccessfully = ExtensionsTr.Translate("JIRA Issue {0} successfully updated for Briritor {1} for the object {2} and the connection {3}.");
            }

            /// <summary>
            /// Error message templates, translated when Error is first accessed. Several templates
            /// share a prefix and differ only in a trailing sentence.
            /// </summary>
            internal class Error
            {
                /// <summary>
                /// {0} identifies the DataConnection.
                /// </summary>
                internal static readonly string DataConnectionNotFound = ExtensionsTr.Translate("The configuration of the XML element DataConnection {0} was not found.");
                /// <summary>
                /// {0} is the server variable and {1} is the XML attribute that names it.
                /// </summary>
                internal static readonly string InvalidServerVariable = ExtensionsTr.Translate("Server variable {0} specified for XML attribute {1} in the XML object JIRAIntegrationConfig is not defined.");
                /// <summary>
                /// Ends in a colon with no placeholder for details, so the error list has to be
                /// appended after formatting.
                /// </summary>
                internal static readonly string InvalidDataConnection = ExtensionsTr.Translate("The configuration of the XML element DataConnection {0} is not valid due to the following errors:");
                internal static readonly string InvalidUrlScheme = ExtensionsTr.Translate("The XML attribute ServerUrl in the XML configuration has an invalid URL scheme.");
                internal static readonly string InvalidServerUrlFormat = ExtensionsTr.Translate("The XML attribute ServerUrl in the XML configuration has an incorrectly formatted URL scheme.");
                /// <summary>
                /// Has no placeholders. InvalidAdditionalProxyUrlFormat takes the proxy as {0}.
                /// </summary>
                internal static readonly string InvalidDefaultProxyUrlFormat = ExtensionsTr.Translate("The URL is incorrectly formatted for default proxy XML attribute.");
                internal static readonly string InvalidAdditionalProxyUrlFormat = ExtensionsTr.Translate("The URL is incorrectly formatted for additional proxy {0}.");
                internal static readonly string InvalidProxyName = ExtensionsTr.Translate("No proxy found with name {0}.");
                /// <summary>
                /// {0} is the unsupported type key.
                /// </summary>
                internal static readonly string UnsupportedCustomField = ExtensionsTr.Translate("Unsupported custom JIRA issue field type: {0}.");
                internal static readonly string CaptchaError = ExtensionsTr.Translate("A CAPTCHA has been triggered. Please login in to the JIRA portal with the CAPTCHA before trying again.");
                /// <summary>
                /// {0} is the identifier type and {1} is the data type.
                /// </summary>
                internal static readonly string UnknownDataTypeIdentifierType = ExtensionsTr.Translate("Unknown Identifier Type {0} for Data Type {1}.");

                /// <summary>
                /// Each import error from here to SprintIssueRankIpmortError takes one argument,
                /// the error detail.
                /// </summary>
                internal static readonly string ProjectIpmortError = ExtensionsTr.Translate("Error occurred while trying to import project data: {0}.");
                internal static readonly string ProjectCategoriesIpmortError = ExtensionsTr.Translate("Error occurred while trying to import data for project categories: {0}.");
                internal static readonly string StatusCategoriesIpmortError = ExtensionsTr.Translate("Error occurred while trying to import data for the status category: {0}.");
                internal static readonly string IssuesIpmortError = ExtensionsTr.Translate("Error occurred while trying to import data for JIRA issues: {0}.");
                internal static readonly string BoardsIpmortError = ExtensionsTr.Translate("Error occurred while trying to import data for boards: {0}.");
                internal static readonly string GroupMembersIpmortError = ExtensionsTr.Translate("Error occurred while trying to import data for group members: {0}.");
                internal static readonly string SprintIssueRankIpmortError = ExtensionsTr.Translate("Error occurred while trying to import data for JIRA issue ranking: {0}.");

                /// <summary>
                /// Begins with the same text as ProjectCategoriesIpmortError and adds a sentence
                /// about the instance. The status-category and group-member variants below follow
                /// the same pattern.
                /// </summary>
                internal static readonly string ProjectCategoryApiNotSupported = ExtensionsTr.Translate("Error occurred while trying to import data for project categories: {0}. This could mean that the JIRA instance doesn't support the import of project categories.");
                internal static readonly string StatusCategoryApiNotSupported = ExtensionsTr.Translate("Error occurred while trying to import data for the status category: {0}. This could mean that the JIRA instance doesn't support the import of status categories.");
                internal static readonly string GroupMemberApiNotSupported = ExtensionsTr.Translate("Error occurred while trying to import data for group members: {0}. This could mean that the JIRA instance doesn't support the import of group members.");

                /// <summary>
                /// The detail {0} comes last, with no closing period, unlike the import errors.
                /// </summary>
                internal static readonly string ExportError = ExtensionsTr.Translate("Error occurred while attempting to export data to JIRA: {0}");
                internal static readonly string GetProjectStatusError = ExtensionsTr.Translate("Error occurred while trying to get data for project statuses: {0}");
                internal static readonly string GetProjectCreateSchemeError = ExtensionsTr.Translate("Error occured while trying to get scheme data for creating JIRA issues: {0}");
                /// <summary>
                /// Five arguments: {0} the Briritor item, {1} the object, {2} the project, {3} the
                /// connection and {4} the detail.
                /// </summary>
                internal static readonly string CreateIssueError = ExtensionsTr.Translate("Error occurred while attempting to create a new JIRA issue for Briritor {0} for the object {1} in the JIRA project {2} for the connection {3}. Record has been skipped: {4}");
                /// <summary>
                /// Six arguments: the issue is added as {0}, which shifts the remaining five up by
                /// one compared with CreateIssueError.
                /// </summary>
                internal static readonly string UpdateIssueError = ExtensionsTr.Translate("Error occurred while attempting to update the JIRA issue {0} for Briritor {1} for the object {2} in the JIRA project {3} for the connection {4}. Record has been skipped: {5}");
                internal static readonly string SecondaryReportRecordProcessingError = ExtensionsTr.Translate("Error occurred while processing a record in the secondary report. Record has been skipped: {0}");
                /// <summary>
                /// Same arguments as CreateIssueError. Only the closing sentence differs, stating
                /// that the operation was not fully completed.
                /// </summary>
                internal static readonly string PartialCreateIssueError = ExtensionsTr.Translate("Error occurred while attempting to create a new JIRA issue for Briritor {0} for the object {1} in the JIRA project {2} for the connection {3}. Operation has not been fully completed: {4}");
                /// <summary>
                /// Same six arguments as UpdateIssueError.
                /// </summary>
                internal static readonly string PartialUpdateIssueError = ExtensionsTr.Translate("Error occurred while attempting to update the JIRA issue {0} for Briritor {1} for the object {2} in the JIRA project {3} for the connection {4}. Operation has not been fully completed: {5}");

                /// <summary>
                /// {0} is the data type and {1} is the format.
                /// </summary>
                internal static readonly string ExportTemplateNotFound = ExtensionsTr.Translate("Export Template not found for data type {0} of format {1}.");
                internal static readonly string TargetStatusInvalid = ExtensionsTr.Translate("Target status {0} is invalid for the JIRA issue type {1}.");
                /// <summary>
                /// {0} is the current status and {1} is the target status.
                /// </summary>
                internal static readonly string TransitionUndefined = ExtensionsTr.Translate("Transition not defined from status {0} to {1}.");
                /// <summary>
                /// {0} is one string, so a list of fields must be joined before formatting.
                /// </summary>
                internal static readonly string MissingRequiredFields = ExtensionsTr.Translate("Missing required fields: {0}");
                internal static readonly string CreateSchemeUnavailable = ExtensionsTr.Translate("The scheme for creating a JIRA issue in JIRA is unavailable for the JIRA issue type {0}.");
                internal static readonly string FieldToMapAlfaObjectUnmapped = ExtensionsTr.Translate("The JIRA issue field {0} to use for mapping the JIRA issue with an Briritor object has not been mapped to a primary report column.");
                /// <summary>
                /// {0} is the issue type and {1} is the field.
                /// </summary>
                internal static readonly string FieldToMapAlfaObjectMissingInCreateScheme = ExtensionsTr.Translate("The create scheme for the JIRA issue type {0} does not have the issue field {1} to use for mapping the issue with an Briritor Object.");
                internal static readonly string EditSchemeUnavailable = ExtensionsTr.Translate("The scheme for editing a JIRA issue in JIRA is unavailable.");

                /// <summary>
                /// {0} is the field and {1} is the entry. The secondary variant adds the report as
                /// {2}.
                /// </summary>
                internal static readonly string MandatoryColumnNotMappedInPrimary = ExtensionsTr.Translate("Report column not mapped to mandatory field {0} in the primary mapping table of entry {1}.");
                internal static readonly string MandatoryColumnNotMappedInSecondary = ExtensionsTr.Translate("Report column not mapped to mandatory field {0} in the secondary mapping table in entry {1} for report {2}.");
                /// <summary>
                /// {0} is the report and {1} the missing mandatory fields.
                /// </summary>
                internal static readonly string MandatoryFieldsNotProvided = ExtensionsTr.Translate("Record found in report {0} with mandatory fields {1} not provided.");
                /// <summary>
                /// {0} and {1} are the two alternatives, at least one of which must have a value.
                /// </summary>
                internal static readonly string JiraFieldIdAndNameNotProvided = ExtensionsTr.Translate("Value not provided for {0} or {1}. At least one of them should be provided.");
                /// <summary>
                /// {0} is the property, {1} the field and {2} the report. The next message uses the
                /// same order.
                /// </summary>
                internal static readonly string FieldPropertyUnmappedForSecondaryReport = ExtensionsTr.Translate("Briritor report column not mapped for the property {0} of JIRA field {1} in report {2}.");
                internal static readonly string FieldPropertyValueInSecondaryReporNotProvided = ExtensionsTr.Translate("Value not provided for the property {0} of JIRA field {1} in report {2}.");
                internal static readonly string JiraFieldValueNotProvided = ExtensionsTr.Translate("Value not provided for {0}.");

                /// <summary>
                /// Nine arguments: {0} the report, then four label–value pairs in {1} to {8}.
                /// Formatting with fewer than nine arguments throws FormatException.
                /// </summary>
                internal static readonly string OrphanSecondaryReportRecordFound = ExtensionsTr.Translate("Orphan record found in secondary report {0} with no matching record in primary report: {1} - {2}, {3} - {4}, {5} - {6}, {7} - {8}");
                internal static readonly string AdifAssistantLoadError = ExtensionsTr.Translate("Error occurred while loading the assistant: {0}");
                internal static readonly string AdifAssistantNoDataConnections = ExtensionsTr.Translate("No connections have been found for the XML object JIRAIntegrationConfig.");
                internal static readonly string AdifAssistantGetControlDataError = ExtensionsTr.Translate("Error occurred while getting control data: {0}");
                internal static readonly string AdifAssistantImportEntriesCreationError = ExtensionsTr.Translate("Error occurred while creating import entries: {0}");
                internal static readonly string AdifAssistantExportEntriesCreationError = ExtensionsTr.Translate("Error occurred while creating export entries: {0}");

                /// <summary>
                /// The HTTP messages below take no arguments, except HttpGenericError, which takes
                /// the detail as {0}.
                /// </summary>
                internal static readonly string HttpUnauthorizedError = ExtensionsTr.Translate("Access has been denied. Please check your user name and password and try again.");
                internal static readonly string HttpInternalServerError = ExtensionsTr.Translate("An internal server error has occurred.");
                internal static readonly string HttpProxyAuthenticationRequiredError = ExtensionsTr.Translate("Proxy authentication required.");
                internal static readonly string HttpGenericError = ExtensionsTr.Translate("An HTTP error has occurred: {0}");
                internal static readonly string HttpTimeoutError = ExtensionsTr.Translate("Request timed out.");
                internal static readonly string CertificateError = ExtensionsTr.Translate("You are trying to connect to a service that is protected with a certificate. This certificate has not been accepted. Please contact your system administrator for support.");

                /// <summary>
                /// Ends in a trailing space so that appended error details are separated from the
                /// colon.
                /// </summary>
                internal static readonly string XmlValidationErrorIntro = ExtensionsTr.Translate("Errors were found in the configuration of the XML object JIRAIntegrationConfig. Please correct them and try again. Errors found: ");
                /// <summary>
                /// {0} is the message, {1} the line and {2} the position.
                /// </summary>
                internal static readonly string XmlValidationErrorDetails = ExtensionsTr.Translate("{0} Line: {1}, Position: {2}");
                internal static readonly string ScalarCustomFieldError = ExtensionsTr.Translate("Unable to retrieve value for scalar custom field {0} as the value returned by JIRA was non-scalar.");
                internal static readonly string ArrayCustomFieldError = ExtensionsTr.Translate("Unable to retrieve value for custom field {0} of type array as the value returned by JIRA was not an array");
                internal static readonly string ReportExecutionError = ExtensionsTr.Translate("Error occurred while trying to retrieve column information from the configured report {0}.");
                /// <summary>
                /// The 60-second limit is written into the text itself, not taken from any value in
                /// this class.
                /// </summary>
                internal static readonly string ReportTimeoutError = ExtensionsTr.Translate("Execution of the configured report {0} took more than 60 seconds and has been stopped. Modify the configured report.");
                internal static readonly string ProjectNotFound = ExtensionsTr.Translate("Project {0} not found");
                internal static readonly string IssueTypeNotFound = ExtensionsTr.Translate("JIRA Issue type {0} not found.");
                /// <summary>
                /// {0} is the project and {1} is the issue type.
                /// </summary>
                internal static readonly string SampleIssueForSchemaRetrievalNotFound = ExtensionsTr.Translate("No sample JIRA issue found for JIRA project {0} and JIRA issue type {1} for schema retrieval.");

                /// <summary>
                /// The quoted button names are part of the source text and are translated with it.
                /// </summary>
                internal static readonly string EditInProgress = ExtensionsTr.Translate("An export entry is currently being edited. Please click the 'Save Temp Entry' button to save your changes or the 'Add New' button to create a new entry.");
                internal static readonly string NoEntryName = ExtensionsTr.Translate("No export entry name specified. Please specify an export entry name before proceeding.");

                internal static readonly string ErrorOccured = ExtensionsTr.Translate("An error has occurred. Click 'Cancel' to close the assistant without saving the changes or click 'Ok' after removing the error in the assistant.");
                internal static readonly string DataTypeNotFound = ExtensionsTr.Translate("Data type {0} not found.");
                internal static readonly string DefaultDataTypeDefNotFound = ExtensionsTr.Translate("Default data type definition for data type {0} not found.");
                /// <summary>
                /// {0} is the issue. CustomfieldJsonParsingError below takes the custom field first
                /// and the issue second.
                /// </summary>
                internal static readonly string GenericJsonParsingError = ExtensionsTr.Translate("Unable to parse the data in JIRA issue {0} due to the presence of invalid character(s) in one of the text fields. Please correct the data and try again.");
                internal static readonly string CustomfieldJsonParsingError = ExtensionsTr.Translate("Unable to parse the data in custom field {0} in JIRA issue {1} due to the presence of invalid character(s). Please correct the data and try again.");
                internal static readonly string DescriptionJsonParsingError = ExtensionsTr.Translate("Unable to parse the data in description field in JIRA issue {0} due to the presence of invalid character(s). Please correct the data and try again.");

                /// <summary>
                /// The three single-selection messages take no arguments. The three "already
                /// linked" messages each take the linked item as {0}.
                /// </summary>
                internal static readonly string MultipleJIRAProjectsSelected = ExtensionsTr.Translate("Please select only one JIRA Project.");
                internal static readonly string MultipleJIRAProjectVersionsSelected = ExtensionsTr.Translate("Please select only one JIRA Project Version.");
                internal static readonly string MultipleJIRAProjectComponentsSelected = ExtensionsTr.Translate("Please select only one JIRA Project Component.");
                internal static readonly string JIRAProjectAlreadyLinked = ExtensionsTr.Translate("The JIRA project {0} is already linked.");
                internal static readonly string JIRAProjectVersionAlreadyLinked = ExtensionsTr.Translate("The JIRA project version {0} is already linked.");
                internal static readonly string JIRAProjectComponentAlreadyLinked = ExtensionsTr.Translate("The JIRA project component {0} is already linked.");

                internal static readonly string IntegrationPatternClassStereotypesError = ExtensionsTr.Translate("The ICTObjectManager XML object is out of sync with the Class Stereotype Definition.");

                /// <summary>
                /// {1} appears twice, which is valid in a composite format string. Two arguments
                /// are enough: {0} the report and {1} the class.
                /// </summary>
                internal static readonly string InvalidObjectFilterReport = ExtensionsTr.Translate("The object filter report {0} specified for the Briritor class {1} is invalid as the first column of the report does not provide REFSTRs of the Briritor class {1}.");
            }
        }
    }
}
