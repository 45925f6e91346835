/*
 * Exports Briritor report rows to JIRA as new or edited issues. ExportData builds one ExportIssue
 * per connection, project, issue and object key from the primary report. It merges list-like
 * values from secondary reports and fetches project statuses, plus create metadata when anything
 * is to be created. It then creates issues one at a time or in batches and edits existing ones,
 * each step in parallel up to the configured thread count. Worker threads share
 * per-data-connection queues of managers and dictionaries that cache metadata, transitions and
 * start statuses. Counters feed the closing summary log.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using QuanoLix;

using AlfaCore;

using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using Briritor.Extensions.JIRAIntegration.UIHandlers;

using ITPlanSolution;

using Constants = Briritor.Extensions.JIRAIntegration.Constants;

namespace Briritor.Extensions.JIRAIntegration.Managers
{
    /// <summary>
    /// Holds the state of export runs. ExportData must be called first, because it sets the primary
    /// report fields that every later step reads.
    /// </summary>
    public class ExportManager
    {
        #region Fields

        /// <summary>
        /// Counters for the summary log. Parallel workers change them only through Interlocked.
        /// ExportData zeroes only _updatedIssues, and only after a bulk create, so a second run on
        /// the same instance adds to the earlier totals.
        /// </summary>
        private int _createdIssues = 0;

        private int _updatedIssues = 0;

        /// <summary>
        /// Counts issues that reached JIRA but failed afterwards: either a later step raised
        /// UpdateIssuePartialException, or a DeleteIssueException showed the new issue could not be
        /// removed again.
        /// </summary>
        private int _partiallyCreatedIssues = 0;

        /// <summary>
        /// Counts updates where at least one edit or transition had already been applied when a
        /// later step failed.
        /// </summary>
        private int _partiallyUpdatedIssues = 0;

        /// <summary>
        /// Secondary report rows whose key matched no issue built from the primary report; they are
        /// logged and skipped.
        /// </summary>
        private int _orphanSecondaryRows = 0;

        /// <summary>
        /// Briritor context used to read reports, resolve references and classes, and run the
        /// usage-instance transactions.
        /// </summary>
        private IAlfaContext _cntx;

        private JIRAIntegrationConfig _config;

        /// <summary>
        /// Built-in and custom definitions merged into one set; it is passed to every IssueManager
        /// create, edit and transition call and answers data type lookups.
        /// </summary>
        private JIRAExportManager _jiraExportMgr;

        /// <summary>
        /// Mapping table of the primary report; secondary rows look up their JIRA field ids and
        /// data types here.
        /// </summary>
        private ExportMappingTable _primaryTable;

        private AlfaReport _primaryBriritorReport;

        /// <summary>
        /// Rows of the primary report, read once per ExportData call; column indexes are resolved
        /// against its Columns.
        /// </summary>
        private AlfaDataSet _primaryReportDataSet;

        private ExportEntryExecutionInstructions _execInstructions;

        private List<Project> _projects = new List<Project>();

        private List<IssueFieldMeta> _fieldsMetaForCreate = new List<IssueFieldMeta>();

        private List<IssueFieldMeta> _fieldsMetaForEdit = new List<IssueFieldMeta>();

        /// <summary>
        /// Statuses per issue type, keyed by GetProjectDataConnKey, for example "DC1_PRJ". A
        /// project whose fetch failed has no entry, and IsTargetStatusValid then rejects every
        /// issue of that project.
        /// </summary>
        private ConcurrentDictionary<string, List<IssueTypeStatuses>> _allProjectsStatuses = new ConcurrentDictionary<string, List<IssueTypeStatuses>>();

        /// <summary>
        /// Create metadata under the same data connection and project key; it is filled only when
        /// at least one issue is to be created.
        /// </summary>
        private ConcurrentDictionary<string, CreateIssueMeta> _allProjectsCreateMeta = new ConcurrentDictionary<string, CreateIssueMeta>();

        /// <summary>
        /// Transitions cached first by data connection, project and issue type, then by the status
        /// they start from.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentDictionary<string, List<Transition>>> _savedTransitions = new ConcurrentDictionary<string, ConcurrentDictionary<string, List<Transition>>>();

        /// <summary>
        /// Edit field metadata per data connection, project and issue type; the first issue of a
        /// type fixes the list used for all later issues of that type.
        /// </summary>
        private ConcurrentDictionary<string, List<IssueFieldMeta>> _savedEditMeta = new ConcurrentDictionary<string, List<IssueFieldMeta>>();

        /// <summary>
        /// Status of the first issue created for each data connection, project and issue type,
        /// reused as the start status of later new issues of that type.
        /// </summary>
        private ConcurrentDictionary<string, string> _savedStartStatuses = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Reusable IssueManager queues per data connection name. A worker dequeues a manager and
        /// puts it back after success, but disposes it after a failure; when a queue is empty the
        /// worker builds a fresh manager.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentQueue<IssueManager>> _issueManagersPoolForDataConnections = new ConcurrentDictionary<string, ConcurrentQueue<IssueManager>>();

        /// <summary>
        /// Same pooling scheme as the issue manager queues, for the project managers used to read
        /// statuses.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentQueue<JiraProjectManager>> _projectManagersPoolForDataConnections = new ConcurrentDictionary<string, ConcurrentQueue<JiraProjectManager>>();
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// The configuration is loaded before the definitions because GetJIRAExportManager hands
        /// _config to both definition sets; a custom data type that repeats a built-in one makes
        /// construction throw DuplicateCustomDataTypeException.
        /// </summary>
        public ExportManager(IAlfaContext cntx)
        {
            _cntx = cntx;

            _config = GetConfig();

            _jiraExportMgr = GetJIRAExportManager();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Used for every progress and error log and handed to each IntegrationContext when a
        /// manager is built, so it should be set before ExportData runs.
        /// </summary>
        public IAlfaLogWriter LogWriter { get; set; }

        /// <summary>
        /// When true, issues created in this run are recorded as integration connection usages; the
        /// CreateUsageInstances overloads also use it to decide whether EndTransaction merges.
        /// </summary>
        public bool CommittAfterRun { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Reads the JIRAIntegrationConfig XML object, checks it against its XSD and substitutes
        /// server variables before building the config. Names of variables that could not be
        /// applied are collected in errorEnvVars and handed to the config instead of being thrown
        /// here, and the runtime's physical temp path becomes AlfaTempDir.
        /// </summary>
        public JIRAIntegrationConfig GetConfig()
        {
            AlfaXmlObject configXmlObject = CommonUtils.GetXmlObject(_cntx, "JIRAIntegrationConfig");

            Utils.ValidateConfigAgainstXsd(configXmlObject);

            List<string> errorEnvVars = new List<string>();

            JIRAIntegrationConfig jiraConfig = new JIRAIntegrationConfig(Briritor.Extensions.Helpers.AlfaUtils.ApplyServerVarsToXmlObject(_cntx.ModelSource, configXmlObject, errorEnvVars), errorEnvVars) { AlfaTempDir = AlfaRunTimeEnv.TmpPhysicalPath };

            return jiraConfig;
        }

        /// <summary>
        /// Loads the built-in JIRAExportManager definitions and the user's JIRACustomExportManager
        /// definitions, rejects custom data types that duplicate built-in ones, then appends the
        /// custom lists to the built-in instance, which is the one returned and kept.
        /// </summary>
        public JIRAExportManager GetJIRAExportManager()
        {
            AlfaXmlObject internaljiraTypesXmlObject = CommonUtils.GetXmlObject(_cntx, "JIRAExportManager");

            AlfaXmlObject customjiraTypesXmlObject = CommonUtils.GetXmlObject(_cntx, "JIRACustomExportManager");

            JIRAExportManager internalJIRAExportManager = new JIRAExportManager(((AlfaObjectDef)internaljiraTypesXmlObject).XmlDef, _config);

            JIRAExportManager customJIRAExportManager = new JIRAExportManager(((AlfaObjectDef)customjiraTypesXmlObject).XmlDef, _config);

            ValidateExportManagers(internalJIRAExportManager, customJIRAExportManager);

            CombineExportManagers(internalJIRAExportManager, customJIRAExportManager);

            return internalJIRAExportManager;
        }

        private void ValidateExportManagers(JIRAExportManager internalJIRAExportManager, JIRAExportManager customJIRAExportManager)
        {
            CheckForDulicateCustomDataTypes(internalJIRAExportManager, customJIRAExportManager);
        }

        /// <summary>
        /// A custom type counts as a duplicate when the built-in set already resolves the same JIRA
        /// type name, array item and custom type name. All duplicates are gathered first, so a
        /// single exception names every one of them.
        /// </summary>
        private void CheckForDulicateCustomDataTypes(JIRAExportManager internalJIRAExportManager, JIRAExportManager customJIRAExportManager)
        {
            List<string> duplicateDataTypes = new List<string>();

            foreach (DefinedJiraDataType customDataType in customJIRAExportManager.DataTypes)
            {
                if (internalJIRAExportManager.GetDataType(customDataType.JiraTypeName, customDataType.JiraArrayItem, customDataType.JiraCustomTypeName) != null)
                {
                    duplicateDataTypes.Add(customDataType.Name);
                }
            }

            if (duplicateDataTypes.Count > 0)
            {
                throw new DuplicateCustomDataTypeException(duplicateDataTypes);
            }
        }

        /// <summary>
        /// Append the custom JIRAJavaTypesManager with the others (INTERNAL)
        /// </summary>
        /// <param name="internalJIRAExportManager">Will be modified</param>
        /// <param name="customJIRAExportManager"></param>
        private void CombineExportManagers(JIRAExportManager internalJIRAExportManager, JIRAExportManager customJIRAExportManager)
        {
            // The built-in instance is the one stored in _jiraExportMgr, so after these appends
            // every later lookup sees the custom data types, templates and field definitions as
            // well.
            internalJIRAExportManager.DataTypes.AddRange(customJIRAExportManager.DataTypes);

            internalJIRAExportManager.ExportTemplates.AddRange(customJIRAExportManager.ExportTemplates);

            internalJIRAExportManager.FieldDefinitions.AddRange(customJIRAExportManager.FieldDefinitions);
        }

        /// <summary>
        /// Runs the whole export in a fixed order: build issues, add secondary values, load
        /// statuses, load create metadata when needed, create, update, release the pooled managers,
        /// then log the summary. Per-row and per-issue failures are logged and skipped, so one bad
        /// record does not stop the run.
        /// </summary>
        public void ExportData(ExportEntryExecutionInstructions execInstructions, List<string> objectsToExport)
        {
            FileHelper.WriteLogs("Export data start", LogWriter, AlfaLogEntryType.INFO);

            _execInstructions = execInstructions;

            _primaryTable = execInstructions.PrimaryBriritorReportExportInfo.MappingTable;

            _primaryBriritorReport = execInstructions.PrimaryBriritorReportExportInfo.Report;

            // The data set is read once here; CreateExportIssues and GetMappedColumnValue index
            // into its rows and columns.
            _primaryReportDataSet = AlfaUtils.GetReportDataSet(_cntx, _primaryBriritorReport);

            FileHelper.WriteLogs("Create export issues start", LogWriter, AlfaLogEntryType.INFO);

            Stopwatch createExportIssuesTimer = new Stopwatch();

            createExportIssuesTimer.Start();

            IDictionary<string, ExportIssue> exportIssues = CreateExportIssues(objectsToExport);

            // Secondary rows can only extend issues already built from the primary report, so this
            // step has to follow CreateExportIssues.
            AddFieldsFromSecondaryReports(exportIssues);

            createExportIssuesTimer.Stop();

            FileHelper.WriteLogs("Create export issues : " + createExportIssuesTimer.Elapsed.ToString(), LogWriter, AlfaLogEntryType.INFO);

            // Gives one entry per data connection and project pair. The query is lazy, so each of
            // the two metadata loaders below evaluates it again over the same issues.
            IEnumerable<ProjectInDataConn> projectsInDataConnections = exportIssues.Values.Select(ei => new ProjectInDataConn() { DataConnectionName = ei.DataConnectionName, JiraProjectIdOrKey = ei.JiraProjectIdOrKey }).Distinct(new ProjectDataConnEqulityComparer());

            FileHelper.WriteLogs("Set project statuses start.", LogWriter, AlfaLogEntryType.INFO);

            // Statuses are needed for every project, because both the create and the update paths
            // check the requested status before calling JIRA.
            SetAllProjectStatuses(projectsInDataConnections);

            FileHelper.WriteLogs("Set projects statuses end.", LogWriter, AlfaLogEntryType.INFO);

            // Both lists are fixed before any creation. Issues created below keep their place in
            // issuesToCreate even though creation switches their Action to Update, so they never
            // enter issuesToUpdate.
            List<ExportIssue> issuesToCreate = exportIssues.Values.Where(x => x.Action == ExportIssueAction.Create).ToList();

            List<ExportIssue> issuesToUpdate = exportIssues.Values.Where(x => x.Action == ExportIssueAction.Update).ToList();

            // Create metadata is used only by the schema filter for Create actions, so it is
            // fetched only when some issue needs creating.
            if (issuesToCreate.Count > 0 )
            {
                FileHelper.WriteLogs("Set projects createmeta start.", LogWriter, AlfaLogEntryType.INFO);

                SetAllProjectsCreateMeta(projectsInDataConnections);

                FileHelper.WriteLogs("Set projects createmeta end.", LogWriter, AlfaLogEntryType.INFO);
            }

            if (_config.ExportSettings.BulkCreateMode)
            {
                CreateIssuesBulk(issuesToCreate);

                // CreateIssuesBulk runs UpdateIssues on the issues it has just created, to set
                // status and send links, attachments and comments, and that raises _updatedIssues.
                // Zeroing it keeps those follow-up edits out of the updated count reported below.
                _updatedIssues = 0;
            }
            else
            {
                CreateIssues(issuesToCreate);
            }

            // Edits issues that already existed in JIRA, as identified by the Issue column of the
            // primary report.
            UpdateIssues(issuesToUpdate);

            // Parallel.ForEach returns only after every iteration has finished, so no worker still
            // holds a manager when the pools are emptied here.
            DisposePooledManagers();

            FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.IssuesCreatedDuringExport), _createdIssues), LogWriter, AlfaLogEntryType.INFO);

            FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.IssuesUpdatedDuringExport), _updatedIssues), LogWriter, AlfaLogEntryType.INFO);

            // Partial, orphan and secondary counts are logged only when they are above zero;
            // created and updated counts are always logged.
            if (_partiallyCreatedIssues > 0)
            {
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.IssuesPartiallyCreatedDuringExport), _partiallyCreatedIssues), LogWriter, AlfaLogEntryType.INFO);
            }

            if (_partiallyUpdatedIssues > 0)
            {
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.IssuesPartiallyUpdatedDuringExport), _partiallyUpdatedIssues), LogWriter, AlfaLogEntryType.INFO);
            }

            if (_orphanSecondaryRows > 0)
            {
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.OrphanSecondaryReportRecordsFound), _orphanSecondaryRows), LogWriter, AlfaLogEntryType.INFO);
            }
        }

        #endregion

        #region Methods

        #region Create Export Model

        /// <param name="objectsToExport">Briritor object reference (ID) in string type. This parameter to initiate export for briritor object only from UI.</param>
        private IDictionary<string, ExportIssue> CreateExportIssues(List<string> objectsToExport)
        {
            // Entries are keyed by GetExportIssueKey, so rows describing the same connection,
            // project, issue and object collapse into one entry.
            Dictionary<string, ExportIssue> exportIssues = new Dictionary<string, ExportIssue>();

            // Column names are resolved once from the mapping table. Issue and AlfaObjectId may be
            // unmapped, and then the loop leaves their values empty.
            string mappedReportColumnForIssue = _primaryTable.GetMappedReportColumnByFieldName(Constants.ExportMappingTableFields.Issue);

            string mappedReportColumnForConnectionId = _primaryTable.GetMappedReportColumnByFieldName(Constants.ExportMappingTableFields.ConnectionId);

            string mappedReportColumnForProject = _primaryTable.GetMappedReportColumnByFieldName(Constants.ExportMappingTableFields.Project);

            string mappedReportColumnForAlfaObject = _primaryTable.GetMappedReportColumnByFieldName(Constants.ExportMappingTableFields.AlfaObjectId);

            string mappedReportColumnForStatus = _primaryTable.GetMappedReportColumnByFieldName(Constants.ExportMappingTableFields.Status);

            for (int rowIndex = 0; rowIndex < _primaryReportDataSet.Rows.Count; rowIndex++)
            {
                AlfaDataSetRow primaryReportRow = _primaryReportDataSet.Rows[rowIndex];

                // An IntegrationException from validation or from resolving a reference skips only
                // this row after logging; the other rows are still processed.
                try
                {
                    string issue = string.Empty;

                    if (!string.IsNullOrEmpty(mappedReportColumnForIssue))
                    {
                        issue = GetMappedColumnValue(primaryReportRow, mappedReportColumnForIssue, _primaryReportDataSet.Columns);
                    }

                    string connectionId = GetMappedColumnValue(primaryReportRow, mappedReportColumnForConnectionId, _primaryReportDataSet.Columns);

                    string projectValue = GetMappedColumnValue(primaryReportRow, mappedReportColumnForProject, _primaryReportDataSet.Columns);

                    string status = GetMappedColumnValue(primaryReportRow, mappedReportColumnForStatus, _primaryReportDataSet.Columns);

                    string alfaObjId = string.Empty;

                    if (!string.IsNullOrEmpty(mappedReportColumnForAlfaObject))
                    {
                        alfaObjId = GetMappedColumnValue(primaryReportRow, mappedReportColumnForAlfaObject, _primaryReportDataSet.Columns);
                    }

                    // With a non-empty objectsToExport list only rows whose object id is in the
                    // list are exported, and rows without an object id drop out; an empty list
                    // exports every row.
                    if (objectsToExport.Count > 0 && !objectsToExport.Contains(alfaObjId))
                    {
                        continue;
                    }

                    // The action comes from the Issue column alone: no issue value means a new
                    // issue.
                    ExportIssueAction action = GetExportIssueAction(mappedReportColumnForIssue, issue);

                    ValidateBriritorRequiredFieldsForPrimaryReport(
                        reportCaption: _primaryBriritorReport.Caption.TranslateMM(),
                        action: action,
                        connectionId: connectionId,
                        projectValue: projectValue,
                        status: status,
                        alfaObjId: alfaObjId);

                    ExportIssue exportIssue = new ExportIssue();

                    exportIssue.Action = action;

                    // Throws IntegrationException unless the id parses to a non-empty reference
                    // whose class and stereotype name is JIRA_DBConnection.
                    exportIssue.ConnectionRef = GetIntegrationConnectionReference(connectionId);

                    exportIssue.ConnectionRefStr = connectionId;

                    exportIssue.ConnectionName = _cntx.GetStrValue(exportIssue.ConnectionRef, "Name");

                    // The data connection name selects the config data connection, the manager
                    // pools and the metadata cache keys for this issue.
                    exportIssue.DataConnectionName = _cntx.GetStrValue(exportIssue.ConnectionRef, "DataConnection");

                    exportIssue.JiraProjectIdOrKey = projectValue;

                    exportIssue.IssueIdOrKey = issue;

                    exportIssue.Status = status;

                    exportIssue.AlfaObjectRefStr = alfaObjId;

                    // CreateExportIssues calls this for every row, so a row without an object id
                    // is skipped with an error whatever its action.
                    exportIssue.AlfaObjectRef = GetAlfaObjectReference(alfaObjId);

                    exportIssue.AlfaObjectClassCaption = GetTranslatedAlfaClassCaption(exportIssue.AlfaObjectRef);

                    // Values of every mapped JIRA field are read from this row and kept on the
                    // issue.
                    List<ExportIssueField> exportIssueFields = GetExportIssueFieldsFromPrimaryRow(primaryReportRow);

                    exportIssue.Fields.AddRange(exportIssueFields);

                    // The issuetype field has to be among the mapped fields. Its Value feeds the
                    // status check and the issue type part of the transition, edit meta and start
                    // status cache keys.
                    exportIssue.IssueTypeIdOrName = GetScalarExportIssueFieldValue(exportIssue, "issuetype");

                    // Example: connection "C1", project "PRJ", no issue and object "O7" give the
                    // key "C1_PRJ__O7".
                    string exportIssueKey = GetExportIssueKey(exportIssue);

                    // A later row with the same key replaces the earlier one, so the last row
                    // wins. For creates the issue part is empty, so one object yields at most one
                    // new issue per connection and project.
                    if (exportIssues.ContainsKey(exportIssueKey))
                    {
                        exportIssues[exportIssueKey] = exportIssue;
                    }
                    else
                    {
                        exportIssues.Add(exportIssueKey, exportIssue);
                    }
                }
                catch (IntegrationException ex)
                {
                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.ExportError), ex.GetErrorMessageIncludingResponse()), LogWriter, AlfaLogEntryType.ERROR);

                    continue;
                }
            }

            return exportIssues;
        }

        private string GetExportIssueKey(ExportIssue issue)
        {
            return GetExportIssueKey(issue.ConnectionRefStr, issue.JiraProjectIdOrKey, issue.IssueIdOrKey, issue.AlfaObjectRefStr);
        }

        /// <summary>
        /// The four values are joined with underscores. Secondary rows rebuild exactly the same
        /// string to find the issue they belong to.
        /// </summary>
        private string GetExportIssueKey(string connectionRefStr, string projectValue, string issueValue, string alfaRefStr)
        {
            return connectionRefStr + "_" + projectValue + "_" + issueValue + "_" + alfaRefStr;
        }

        /// <summary>
        /// Every missing value is collected before throwing, so one message lists them all. Status
        /// is required on every primary row, but the object id only for creates.
        /// </summary>
        private void ValidateBriritorRequiredFieldsForPrimaryReport(string reportCaption, ExportIssueAction action, string connectionId, string projectValue, string status, string alfaObjId)
        {
            List<string> missingFields = new List<string>();

            if (string.IsNullOrEmpty(connectionId))
            {
                missingFields.Add(ExtensionsTr.Tr(Constants.ExportMappingTableFields.ConnectionId));
            }

            if (string.IsNullOrEmpty(projectValue))
            {
                missingFields.Add(ExtensionsTr.Tr(Constants.ExportMappingTableFields.Project));
            }

            if (string.IsNullOrEmpty(status))
            {
                missingFields.Add(ExtensionsTr.Tr(Constants.ExportMappingTableFields.Status));
            }

            if (action == ExportIssueAction.Create && string.IsNullOrEmpty(alfaObjId))
            {
                missingFields.Add(ExtensionsTr.Tr(Constants.ExportMappingTableFields.AlfaObjectId));
            }

            if (missingFields.Count > 0)
            {
                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.MandatoryFieldsNotProvided), reportCaption, string.Join(", ", missingFields)));
            }
        }

        /// <summary>
        /// Same check as for the primary report but without status, which only primary rows carry.
        /// </summary>
        private void ValidateBriritorRequiredFieldsForSecondaryReport(string reportCaption, ExportIssueAction action, string connectionId, string projectValue, string alfaObjId)
        {
            List<string> missingFields = new List<string>();

            if (string.IsNullOrEmpty(connectionId))
            {
                missingFields.Add(ExtensionsTr.Tr(Constants.ExportMappingTableFields.ConnectionId));
            }

            if (string.IsNullOrEmpty(projectValue))
            {
                missingFields.Add(ExtensionsTr.Tr(Constants.ExportMappingTableFields.Project));
            }

            if (action == ExportIssueAction.Create && string.IsNullOrEmpty(alfaObjId))
            {
                missingFields.Add(ExtensionsTr.Tr(Constants.ExportMappingTableFields.AlfaObjectId));
            }

            if (missingFields.Count > 0)
            {
                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.MandatoryFieldsNotProvided), reportCaption, string.Join(", ", missingFields)));
            }
        }

        /// <summary>
        /// Example: with the Issue column mapped, a cell "PRJ-12" gives Update of that issue, while
        /// an empty cell or an unmapped column gives Create.
        /// </summary>
        private ExportIssueAction GetExportIssueAction(string mappedColumnForIssue, string issueValue)
        {
            if (string.IsNullOrEmpty(mappedColumnForIssue) || string.IsNullOrEmpty(issueValue))
            {
                return ExportIssueAction.Create;
            }

            return ExportIssueAction.Update;
        }

        /// <summary>
        /// This function reads the field values from primary report row.
        /// Reads each mapped column and gets the value for it from the primary report row.
        /// </summary>
        private List<ExportIssueField> GetExportIssueFieldsFromPrimaryRow(AlfaDataSetRow primaryReportRow)
        {
            List<ExportIssueField> exportIssueFields = new List<ExportIssueField>();

            foreach (ExportMappingTableRow mappingRow in _primaryTable.Rows)
            {
                // Mapping rows without a JIRA field id or without a report column carry no field
                // value and are skipped.
                if (string.IsNullOrEmpty(mappingRow.FieldId) || string.IsNullOrEmpty(mappingRow.BriritorReportColumnName))
                {
                    continue;
                }

                ExportIssueField exportIssueField = new ExportIssueField()
                {
                    Id = mappingRow.FieldId,

                    DataTypeName = mappingRow.FieldDataTypeName
                };

                // The mapping row's data type decides the shape: types compatible with stringarray
                // or integerarray fill Values, and every other type fills the single Value.
                DataTypeDefinition dataType = _jiraExportMgr.GetDataType(mappingRow.FieldDataTypeName).GetDataTypeDefinition();

                if (dataType.CompatibleAlfaDataTypes.ToLowerInvariant().Equals("stringarray") || dataType.CompatibleAlfaDataTypes.ToLowerInvariant().Equals("integerarray"))
                {
                    // Both report types read the list from one cell whose items are separated by
                    // CRLF.
                    if (_primaryBriritorReport.Type == AlfaReport.Types.NativeSql)
                    {
                        exportIssueField.Values = GetStrArrayFromReport(primaryReportRow, mappingRow.BriritorReportColumnName);
                    }
                    else
                    {
                        exportIssueField.Values = GetStrArrayFromReport(primaryReportRow, mappingRow.BriritorReportColumnName);
                    }
                }
                else
                {
                    exportIssueField.Value = GetMappedColumnValue(primaryReportRow, mappingRow.BriritorReportColumnName, _primaryReportDataSet.Columns);
                }

                exportIssueFields.Add(exportIssueField);
            }

            return exportIssueFields;
        }

        private List<string> GetStrArrayFromReport(AlfaDataSetRow primaryReportRow, string columnName)
        {
            // Example: the cell "A\r\nB\r\n" gives [A, B], and an empty cell gives an empty list.
            // Each item already had its double quotes escaped by GetMappedColumnValue.
            List<string> values = new List<string>();

            string columnValue = GetMappedColumnValue(primaryReportRow, columnName, _primaryReportDataSet.Columns);

            string[] allValues = columnValue.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string value in allValues)
            {
                values.Add(value);
            }

            return values;
        }

        /// <remarks>
        /// There will be only an update for existing exportIssue, which is already added from primary report, to respective project inside a specific dataconnection.
        /// Say, for example if primary report contains three rows:
        /// Row1 - DC1; reqId=R-REQ-0003; attachment-abc
        /// Row2 - DC1; reqId=R-REQ-0004; user-XYZ1
        /// Row3 - DC1; reqId=R-REQ-0004; user-XYZ2
        /// Second report can contains the following rows:
        /// Row1 - DC2; reqId=R-REQ-0003; attachment-123 --> Will not be added, since ExportIssue for this alfa object and project is not present in the primary report
        /// Row2 - DC1; reqId=R-REQ-0004; attachment-fgh --> ExportIssue will find, then it will be updated with the field
        /// Row3 - DC2; reqId=R-REQ-0005; attachment-456 --> Will not be added, since ExportIssue for this alfa object and project is not present in the primary report
        /// </remarks>
        private void AddFieldsFromSecondaryReports(IDictionary<string, ExportIssue> exportIssues)
        {
            // Secondary reports are processed one after another, and each row can only add values
            // to an issue that came from the primary report.
            foreach (BriritorReportExportInfo briritorReportExportInfo in _execInstructions.SecondaryBriritorReportsExportInfo)
            {
                AlfaDataSet dataSet = AlfaUtils.GetReportDataSet(_cntx, briritorReportExportInfo.Report);

                ExportMappingTable mappingTable = briritorReportExportInfo.MappingTable;

                // Column names are resolved separately for each secondary report, because each has
                // its own mapping table.
                string mappedReportColumnForIssue = mappingTable.GetMappedReportColumnByFieldName(Constants.ExportMappingTableFields.Issue);

                string mappedReportColumnForConnectionId = mappingTable.GetMappedReportColumnByFieldName(Constants.ExportMappingTableFields.ConnectionId);

                string mappedReportColumnForProject = mappingTable.GetMappedReportColumnByFieldName(Constants.ExportMappingTableFields.Project);

                string mappedReportColumnForAlfaObject = mappingTable.GetMappedReportColumnByFieldName(Constants.ExportMappingTableFields.AlfaObjectId);

                foreach (AlfaDataSetRow secondaryReportRow in dataSet.Rows)
                {
                    try
                    {
                        // Unlike the primary pass, the issue and object columns are read here
                        // without first checking that they are mapped.
                        string issueValue = GetMappedColumnValue(secondaryReportRow, mappedReportColumnForIssue, dataSet.Columns);

                        string connectionIdValue = GetMappedColumnValue(secondaryReportRow, mappedReportColumnForConnectionId, dataSet.Columns);

                        string projectValue = GetMappedColumnValue(secondaryReportRow, mappedReportColumnForProject, dataSet.Columns);

                        string alfaObjIdValue = GetMappedColumnValue(secondaryReportRow, mappedReportColumnForAlfaObject, dataSet.Columns);

                        // An empty issue value is validated as a create row, which makes the
                        // object id required; with an issue value the object id is optional.
                        if (string.IsNullOrEmpty(issueValue))
                        {
                            ValidateBriritorRequiredFieldsForSecondaryReport(
                                reportCaption: briritorReportExportInfo.Report.Caption.TranslateMM(),
                                action: ExportIssueAction.Create,
                                connectionId: connectionIdValue,
                                projectValue: projectValue,
                                alfaObjId: alfaObjIdValue);
                        }
                        else
                        {
                            ValidateBriritorRequiredFieldsForSecondaryReport(
                                reportCaption: briritorReportExportInfo.Report.Caption.TranslateMM(),
                                action: ExportIssueAction.Update,
                                connectionId: connectionIdValue,
                                projectValue: projectValue,
                                alfaObjId: alfaObjIdValue);
                        }

                        // The key is built exactly as in CreateExportIssues, so the row matches
                        // only when connection id, project, issue and object id all equal the
                        // primary row's values.
                        string exportIssueKey = GetExportIssueKey(connectionIdValue, projectValue, issueValue, alfaObjIdValue);

                        if (exportIssues.ContainsKey(exportIssueKey))
                        {
                           ExportIssue exportIssue = exportIssues[exportIssueKey];

                            AddExportIssueFieldFromSecondaryRow(exportIssue, briritorReportExportInfo.Report, secondaryReportRow, dataSet, mappingTable);
                        }
                        else
                        {
                            FileHelper.WriteLogs(string.Format(Constants.Messages.Error.OrphanSecondaryReportRecordFound, briritorReportExportInfo.Report.Caption.TranslateMM(),
                                ExtensionsTr.Tr(Constants.ExportMappingTableFields.ConnectionId), connectionIdValue, ExtensionsTr.Tr(Constants.ExportMappingTableFields.Issue),
                                issueValue, ExtensionsTr.Tr(Constants.ExportMappingTableFields.Project), projectValue, ExtensionsTr.Tr(Constants.ExportMappingTableFields.AlfaObjectId), alfaObjIdValue), LogWriter, AlfaLogEntryType.INFO);

                            // Rows are read one at a time on this thread, so a plain increment is
                            // enough here.
                            _orphanSecondaryRows++;
                        }
                    }
                    catch (IntegrationException ex)
                    {
                        // The failing row is logged and skipped; its issue keeps the values
                        // gathered from other rows.
                        FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.SecondaryReportRecordProcessingError), ex.Message), LogWriter, AlfaLogEntryType.ERROR);

                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// 1. Get JiraFieldId and JiraFieldName value from secondaryReportRow.
        /// 2. Assign either fieldId or fieldName value to fieldIdentifier variable.
        ///    a) If both id and name is present, then assign fieldId value to fieldIdentifier.
        ///    b) If only either id or name is present, then assign whichever it is to fieldIdentifier.
        ///    c) If both is not present, then throw error for both JiraFieldId and JiraFieldName not provided.
        /// 3. Find the row from primaryTable based on fieldId field filter - corresponding to fieldId value OR fieldName field filter - corresponding to fieldName value.
        /// 4. Check whether the row is found (not null). If not found, then throw error - Jira field id or field name is either unknown or not mapped.
        ///    a) Check whether the field is already present in exportIssue.
        ///    b) If present, add the value to existing exportIssueField value.
        ///    c) If not present, add the value as a new exportIssueField value.
        /// </summary>
        private void AddExportIssueFieldFromSecondaryRow(ExportIssue exportIssue, AlfaReport report, AlfaDataSetRow secondaryReportRow, AlfaDataSet secondaryReportDataSet, ExportMappingTable secondaryTable)
        {
             string mappedForJiraFieldId = secondaryTable.GetMappedReportColumnByFieldName(Constants.ExportMappingTableFields.JiraFieldId);

             string mappedForJiraFieldName = secondaryTable.GetMappedReportColumnByFieldName(Constants.ExportMappingTableFields.JiraFieldName);

             // The id wins when both id and name are given; otherwise the primary mapping row is
             // found by field name. Either way the field must be mapped in the primary table,
             // which supplies its id and data type.
             string jiraFieldId = GetMappedColumnValue(secondaryReportRow, mappedForJiraFieldId, secondaryReportDataSet.Columns);

             string jiraFieldName = GetMappedColumnValue(secondaryReportRow, mappedForJiraFieldName, secondaryReportDataSet.Columns);

            if(string.IsNullOrEmpty(jiraFieldId) && string.IsNullOrEmpty(jiraFieldName))
            {
                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.JiraFieldIdAndNameNotProvided), ExtensionsTr.Tr(Constants.ExportMappingTableFields.JiraFieldId), ExtensionsTr.Tr(Constants.ExportMappingTableFields.JiraFieldName)));
            }

             ExportMappingTableRow primaryFieldRow = null;

             string jiraFieldIdentifier = string.IsNullOrEmpty(jiraFieldId) ? jiraFieldName : jiraFieldId;

             if(!string.IsNullOrEmpty(jiraFieldId))
             {
                 primaryFieldRow = _primaryTable.Rows.Find(x => x.FieldId.Equals(jiraFieldId));
             }
             else
             {
                 primaryFieldRow = _primaryTable.Rows.Find(x => x.FieldName.Equals(jiraFieldName));
             }

            if (primaryFieldRow == null )
            {
                throw new IntegrationException(string.Format(ExtensionsTr.Translate("JIRA field {0} is either unknown or not mapped."), jiraFieldIdentifier));
            }

            DefinedJiraDataType dataType = _jiraExportMgr.GetDataType(primaryFieldRow.FieldDataTypeName);

            // Only list types and multi-property objects can take values from secondary rows;
            // scalar values have to come from a primary report cell.
            if (!dataType.IsArray && dataType.Type != DataTypeType.MultiPropertyObject)
            {
                throw new IntegrationException(string.Format(ExtensionsTr.Translate("JIRA field {0} is scalar type but provided in a secondary report."), jiraFieldIdentifier));
            }

            // The field already on the issue with this id is reused, so values accumulate across
            // secondary rows; otherwise a new empty field is started for this row.
            ExportIssueField exportIssueField = exportIssue.Fields.Find(x => x.Id.Equals(primaryFieldRow.FieldId));

            if(exportIssueField == null)
            {
                exportIssueField = new ExportIssueField() { Id = primaryFieldRow.FieldId, DataTypeName = primaryFieldRow.FieldDataTypeName };
            }

            if (dataType.Type  ==  DataTypeType.MultiPropertyObject)
            {
                // Each required property is read from the secondary column that is mapped under
                // the property's caption and stored under the property's name; a property without
                // a mapped column fails the row.
                List<RequiredProperty> requiredProperties = dataType.GetDataTypeDefinition().RequiredProperties;

                Dictionary<string, string> objectDict = new Dictionary<string, string>();

                foreach (RequiredProperty requiredProperty in requiredProperties)
                {
                     string mappedColumn = secondaryTable.GetMappedReportColumnByFieldName(requiredProperty.Caption);

                     if (string.IsNullOrEmpty(mappedColumn))
                     {
                         throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.FieldPropertyUnmappedForSecondaryReport), requiredProperty.Caption.TranslateMM(), jiraFieldIdentifier, report.Caption.TranslateMM()));
                     }

                     string propertyValue = GetMappedColumnValue(secondaryReportRow, mappedColumn, secondaryReportDataSet.Columns);

                     objectDict.Add(requiredProperty.Name, propertyValue);
                }

                // For a list of objects each row appends one dictionary; for a single object each
                // row replaces the dictionary, so the last row wins.
                if (dataType.IsArray)
                {
                    exportIssueField.ObjectsDict.Add(objectDict);
                }
                else
                {
                    exportIssueField.ObjectDict = objectDict;
                }
            }
            else
            {
                // List values come from the JiraFieldValue column, one value per row; an empty
                // value fails the row.
                string mappedColumn = secondaryTable.GetMappedReportColumnByFieldName(Constants.ExportMappingTableFields.JiraFieldValue);

                string jiraFieldValue = GetMappedColumnValue(secondaryReportRow, mappedColumn, secondaryReportDataSet.Columns);

                if (string.IsNullOrEmpty(jiraFieldValue))
                {
                    throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.JiraFieldValueNotProvided), ExtensionsTr.Tr(Constants.ExportMappingTableFields.JiraFieldValue)));
                }

                exportIssueField.Values.Add(jiraFieldValue);
            }

            AddSecondaryExportIssueField(exportIssue, exportIssueField);
        }

        /// <remarks>
        /// This function accommendates creation of "Issue link, Attachment and Comment" fields
        /// which are presented as a datatype in JIRAJavaTypesManager to support TableGridView
        /// in Briritor, but are not real JIRAJava fields for these three datatypes.
        /// </remarks>
        private void AddSecondaryExportIssueField(ExportIssue issue, ExportIssueField field)
        {
            // These three ids are turned into issue links, attachments and comments on the issue
            // and are not added to its field list here, so the field payloads never get them from
            // this path.
            if(field.Id.Equals("issuelinks"))
            {
                AddIssueLink(issue, field);

                return;
            }
            
            if(field.Id.Equals("attachment"))
            {
                AddIssueAttachment(issue, field);

                return;
            }

            if (field.Id.Equals("comment"))
            {
                AddIssueComment(issue, field);

                return;
            }

            issue.Fields.Add(field);
        }

        private void AddIssueLink(ExportIssue issue, ExportIssueField field)
        {
            // Each object dictionary becomes one link. OutwardIssue and Relation must be names of
            // required properties of the issuelinks data type, otherwise the dictionary lookup
            // throws.
            foreach (Dictionary<string, string> objectsDict in field.ObjectsDict)
            {
                ExportIssueLink exportIssueLink = new ExportIssueLink()
                {
                    OutwardIssueIdOrKey = objectsDict["OutwardIssue"],

                    RelationName = objectsDict["Relation"],
                };

                issue.IssueLinks.Add(exportIssueLink);
            }
        }

        private void AddIssueAttachment(ExportIssue issue, ExportIssueField field)
        {
            foreach (Dictionary<string, string> objectsDict in field.ObjectsDict)
            {
                // AttachmentFileName and AttachmentFilePath must be required property names of the
                // attachment data type for these lookups to succeed.
                Attachment attachment = new Attachment()
                {
                    FilenName = objectsDict["AttachmentFileName"],

                    FilePath = objectsDict["AttachmentFilePath"],
                };

                // Validity is only recorded here. CheckIDOCReference raises the error later, when
                // the issue is created or updated, so a bad attachment fails the whole issue
                // rather than this secondary row.
                CheckAttachmentValidity(attachment);

                issue.Attachments.Add(attachment);
            }
        }

        private void CheckAttachmentValidity(Attachment attachment)
        {
            // A value that does not parse to a non-empty reference is treated as a file path and
            // is valid only if that file exists; any exception from the existence check counts as
            // an invalid path.
            AlfaReference attachmentDocRef = new AlfaReference(attachment.FilePath);

            if (attachmentDocRef.IsEmpty)
            {
                try
                {
                    if (File.Exists(attachment.FilePath))
                    {
                        attachment.IsValid = true;

                        return;
                    }
                }
                catch (Exception)
                {

                }

                attachment.IsValid = false;

                attachment.Error = AttachmentErrorType.InvalidPath;

                return;
            }

            // A parsed reference is classified by class and stereotype name: ALFA_IDOCUMENT gets
            // NonPermittedExtention and every other class gets InvalidReference, so here only an
            // existing file path is marked valid.
            string linkValue = _cntx.GetClassAndStereotypeName(attachmentDocRef);

            _cntx.FindClassByName(linkValue);

            if (linkValue.Equals("ALFA_IDOCUMENT"))
            {
                attachment.IsValid = false;

                attachment.Error = AttachmentErrorType.NonPermittedExtention;

                return;
            }

            attachment.IsValid = false;

            attachment.Error = AttachmentErrorType.InvalidReference;
        }

        private void AddIssueComment(ExportIssue issue, ExportIssueField field)
        {
            // Each value becomes one comment on the issue, in row order.
            foreach (string value in field.Values)
            {
                issue.Comments.Add(value);
            }
        }

        #endregion

        #region Project status and create meta

        private void SetAllProjectStatuses(IEnumerable<ProjectInDataConn> projectsInDataConns)
        {
            // Runs one task per data connection and project pair. A failure is logged and leaves
            // that pair without statuses, so its issues later fail IsTargetStatusValid; the
            // manager dequeued for the failed task is not put back in the queue.
            Parallel.ForEach(projectsInDataConns, new ParallelOptions { MaxDegreeOfParallelism = _config.ExportSettings.MaxThreadCount }, item =>
            {
                try
                {
                    ConcurrentQueue<JiraProjectManager> projectMgrsInDataConnectionQueue = GetManagersPool(_projectManagersPoolForDataConnections, item.DataConnectionName, CreateProjectManagersForDataConnection);

                    JiraProjectManager projectManager;

                    // An empty queue means more workers than pooled managers for this connection,
                    // so a fresh manager is built and later joins the queue.
                    if (!projectMgrsInDataConnectionQueue.TryDequeue(out projectManager))
                    {
                        projectManager = CreateProjectManager(item.DataConnectionName);
                    }

                    string projectKey = GetProjectDataConnKey(item.DataConnectionName, item.JiraProjectIdOrKey);

                    List<IssueTypeStatuses> projectStatuses = projectManager.GetProjectStatuses(item.JiraProjectIdOrKey);

                    // Pairs are distinct, so each key is added once; TryAdd never overwrites.
                    _allProjectsStatuses.TryAdd(projectKey, projectStatuses);

                    projectMgrsInDataConnectionQueue.Enqueue(projectManager);
                }
                catch (IntegrationException ex)
                {
                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.GetProjectStatusError), ex.GetCombinedMessageFromExceptions()), LogWriter, AlfaLogEntryType.ERROR);
                }
            });
        }

        private ConcurrentQueue<JiraProjectManager> CreateProjectManagersForDataConnection(string dataConnName)
        {
            ConcurrentQueue<JiraProjectManager> concurentQueue = new ConcurrentQueue<JiraProjectManager>();

            // MaxThreadCount managers are built up front, one per possible worker, so a loop
            // limited to the same count normally finds a free manager.
            for (int i = 0; i < _config.ExportSettings.MaxThreadCount; i++)
            {
                JiraProjectManager projectManager = CreateProjectManager(dataConnName);

                concurentQueue.Enqueue(projectManager);
            }

            return concurentQueue;
        }

        private JiraProjectManager CreateProjectManager(string dataConnName)
        {
            // Each manager gets its own IntegrationContext for the named data connection, so
            // workers never share a context.
            return new JiraProjectManager(new IntegrationContext(_config.GetDataConnectionByName(dataConnName), _config, LogWriter));
        }

        private void SetAllProjectsCreateMeta(IEnumerable<ProjectInDataConn> projectsInDataConns)
        {
            // Same pattern as the status loader, using the issue manager pool that creation and
            // update draw from as well. A failed pair has no create meta, so
            // GetExportIssueWithSchemaAllowedFields returns no fields and its creates fail with
            // CreateSchemeUnavailable.
            Parallel.ForEach(projectsInDataConns, new ParallelOptions { MaxDegreeOfParallelism = _config.ExportSettings.MaxThreadCount }, item =>
            {
                try
                {
                    ConcurrentQueue<IssueManager> issueMgrsInDataConnectionQueue = GetManagersPool(_issueManagersPoolForDataConnections, item.DataConnectionName, CreateIssueManagersForDataConnection);

                    IssueManager issueMgr;

                    if (!issueMgrsInDataConnectionQueue.TryDequeue(out issueMgr))
                    {
                        issueMgr = CreateIssueManager(item.DataConnectionName);
                    }

                    string projectKey = GetProjectDataConnKey(item.DataConnectionName, item.JiraProjectIdOrKey);

                    CreateIssueMeta createMeta = issueMgr.GetIssueCreateMeta(item.JiraProjectIdOrKey);

                    _allProjectsCreateMeta.TryAdd(projectKey, createMeta);

                    issueMgrsInDataConnectionQueue.Enqueue(issueMgr);
                }
                catch (IntegrationException ex)
                {
                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.GetProjectCreateSchemeError), ex.GetCombinedMessageFromExceptions()), LogWriter, AlfaLogEntryType.ERROR);
                }
            });
        }

        #endregion

        #region Create Issue

        private void CreateIssues(List<ExportIssue> issuesToCreate)
        {
            if (issuesToCreate.Count == 0)
            {
                return;
            }

            FileHelper.WriteLogs("Create issues start.", LogWriter, AlfaLogEntryType.INFO);

            // Each issue is created, edited and moved to its status by one worker using one pooled
            // manager from start to finish.
            Parallel.ForEach(issuesToCreate, new ParallelOptions { MaxDegreeOfParallelism = _config.ExportSettings.MaxThreadCount }, issue =>
            {
                IssueManager issueMgr = null;

                try
                {
                    ConcurrentQueue<IssueManager> issueMgrsInDataConnectionQueue = GetManagersPool(_issueManagersPoolForDataConnections, issue.DataConnectionName, CreateIssueManagersForDataConnection);

                    if (!issueMgrsInDataConnectionQueue.TryDequeue(out issueMgr))
                    {
                        issueMgr = CreateIssueManager(issue.DataConnectionName);
                    }

                    Issue createdIssue = CreateIssue(issue, issueMgr);

                    if (createdIssue != null)
                    {
                        Interlocked.Increment(ref _createdIssues);

                        issue.IsCreated = true;

                        // The Issue data type's identifier type decides what is stored as external
                        // id: the numeric id when it is ID, otherwise the issue key.
                        DataTypeIdentifierType dataTypeIdentifierForIssue = GetIssueDataTypeIdentifierType();

                        issue.ExternalIdToSave = (dataTypeIdentifierForIssue == DataTypeIdentifierType.ID) ? createdIssue.Id : createdIssue.Key;

                        FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.IssueCreatedSuccessfully), createdIssue.Key, issue.AlfaObjectClassCaption, issue.AlfaObjectRefStr, issue.ConnectionName), LogWriter, AlfaLogEntryType.INFO);
                    }

                    // Clearing the variable after returning the manager keeps the finally block
                    // from disposing a manager that another worker may already have taken from the
                    // queue.
                    issueMgrsInDataConnectionQueue.Enqueue(issueMgr);

                    issueMgr = null;
                }
                catch (DeleteIssueException ex)
                {
                    // The issue was created, but the delete that should follow an unreachable
                    // status failed, so the issue stays in JIRA and counts as partially created.
                    Interlocked.Increment(ref _partiallyCreatedIssues);

                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.PartialCreateIssueError), issue.AlfaObjectClassCaption, issue.AlfaObjectRefStr, issue.JiraProjectIdOrKey, issue.ConnectionName, ex.GetErrorMessageIncludingResponse()), LogWriter, AlfaLogEntryType.ERROR);
                }
                catch (UpdateIssuePartialException ex)
                {
                    // The issue exists in JIRA but a later edit, transition or extra step failed.
                    // IsCreated stays false, so no usage instance is written for it.
                    Interlocked.Increment(ref _partiallyCreatedIssues);

                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.PartialCreateIssueError), issue.AlfaObjectClassCaption, issue.AlfaObjectRefStr, issue.JiraProjectIdOrKey, issue.ConnectionName, ex.GetErrorMessageIncludingResponse()), LogWriter, AlfaLogEntryType.ERROR);
                }
                catch (IntegrationException ex)
                {
                    // Nothing was created, or the new issue was deleted again. Returning here ends
                    // only this iteration.
                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.CreateIssueError), issue.AlfaObjectClassCaption, issue.AlfaObjectRefStr, issue.JiraProjectIdOrKey, issue.ConnectionName, ex.GetErrorMessageIncludingResponse()), LogWriter, AlfaLogEntryType.ERROR);

                    return;
                }
                finally
                {
                    // A manager still held here came from a failed iteration; it is disposed
                    // instead of returned, and the queue gets a fresh manager when a later worker
                    // finds it empty.
                    if (issueMgr != null)
                    {
                        issueMgr.Dispose();
                    }
                }
            });

            if (CommittAfterRun)
            {
                // IsCreated is set only after CreateIssue returns, so failed and partial issues
                // are left out, as are issues that were deleted.
                CreateUsageInstancesBulk(issuesToCreate.Where(x => x.IsCreated && !x.IsDeleted).ToList());
            }

            FileHelper.WriteLogs("Create issues end.", LogWriter, AlfaLogEntryType.INFO);
        }

        /// <summary>
        /// All checks run before anything is sent: required fields, a usable create scheme, a
        /// reachable status and valid attachments. After creation the issue is switched to Update,
        /// so the follow-up edit uses edit metadata and the new issue key.
        /// </summary>
        private Issue CreateIssue(ExportIssue issue, IssueManager issueMgr)
        {
            List<IssueFieldMeta> missingRequiredFields = new List<IssueFieldMeta>();

            ExportIssue issueWithSchemaAllowedFields = GetExportIssueWithSchemaAllowedFields(issue, missingRequiredFields, issueMgr);

            if (missingRequiredFields.Count > 0)
            {
                IEnumerable<string> fieldNames = missingRequiredFields.Select(x => x.FieldName);

                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.MissingRequiredFields), string.Join(", ", fieldNames)));
            }

            // No fields remain when the project has no create metadata or none of the issue's
            // fields is in the scheme.
            if (issueWithSchemaAllowedFields == null || issueWithSchemaAllowedFields.Fields.Count == 0)
            {
                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.CreateSchemeUnavailable), issue.IssueTypeIdOrName));
            }

            if (!IsTargetStatusValid(issueWithSchemaAllowedFields))
            {
                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.TargetStatusInvalid), issueWithSchemaAllowedFields.Status, issue.IssueTypeIdOrName));
            }

            foreach (Attachment attachment in issue.Attachments)
            {
                CheckIDOCReference(attachment);
            }

            // The unfiltered issue goes to the create call; the filtered copy was used only for
            // the checks above.
            Issue createdIssue = CreateIssueInJira(issue, issueMgr);

            issue.IssueIdOrKey = createdIssue.Key;

            issue.Action = ExportIssueAction.Update;

            // New issues of one project and type are assumed to start in the same status, so only
            // the first creation per key asks JIRA for it.
            string startStatus = GetIssueStartStatus(issue, issueMgr);

            // Passing true makes DoSequentialUpdate delete the new issue when no transition leads
            // from the start status to the requested one, so no issue is left behind in another
            // status.
            DoSequentialUpdate(issue, true, startStatus, issueMgr);

            return createdIssue;
        }

        private Issue CreateIssueInJira(ExportIssue issue, IssueManager mgr)
        {
           return mgr.CreateIssue(issue, _jiraExportMgr);
        }

        private DataTypeIdentifierType GetIssueDataTypeIdentifierType()
        {
            // The identifier type configured for the Issue data type decides whether ids or keys
            // are stored and used for links.
            return _jiraExportMgr.GetDataType("Issue").GetIdentifierTypeValueForDataType();
        }

        private string GetIssueStartStatus(ExportIssue issue, IssueManager mgr)
        {
            string projectIssueTypeDataConnKey = GetProjectIssueTypeDataConnKey(issue);

            // Two workers can both miss the cache for the same key; each then queries JIRA, and
            // the later write replaces the earlier value.
            if (_savedStartStatuses.ContainsKey(projectIssueTypeDataConnKey))
            {
                return _savedStartStatuses[projectIssueTypeDataConnKey];
            }

            string currentStatus = GetCurrentStatus(issue, mgr);

            _savedStartStatuses[projectIssueTypeDataConnKey] = currentStatus;

            return currentStatus;
        }

        /// <summary>
        /// Writes one usage instance per created issue inside a single context transaction. merge
        /// becomes true only after the loop completes with CommittAfterRun set, so an exception, or
        /// CommittAfterRun false, ends the transaction without merging.
        /// </summary>
        private void CreateUsageInstances(List<ExportIssue> issues)
        {
            bool merge = false;

            try
            {
                Stopwatch sw = new Stopwatch();

                sw.Start();

                _cntx.StartTransaction();

                foreach (ExportIssue issue in issues)
                {
                    if (issue.IsCreated)
                    {
                        // The usage ties the Briritor object to the connection through
                        // ExternalIdToSave and is tagged with the use case JIRAIssue.
                        AlfaInstance integrationConnectionUsageInstance = IntegrationConnectionManager.CreateUsageInstance(_cntx, issue.AlfaObjectRef, issue.ConnectionRef, issue.ExternalIdToSave, false);

                        _cntx.PutValue(integrationConnectionUsageInstance, "UseCase", "JIRAIssue");
                    }
                }

                merge = CommittAfterRun;

                sw.Stop();

                FileHelper.WriteLogs("Create usage instances : " + sw.Elapsed.ToString(), LogWriter, AlfaLogEntryType.INFO);
            }
            finally
            {
                _cntx.EndTransaction(merge);
            }
        }

        #endregion Create Issue

        #region Create Issue Bulk

        /// <summary>
        /// Validates each batch, sends it in one bulk call, removes rejected issues, maps the
        /// created issues back to their objects, then runs the normal update path on them to set
        /// status and send links, attachments and comments.
        /// </summary>
        private void CreateIssuesBulk(List<ExportIssue> issuesToCreate)
        {
            if (issuesToCreate.Count == 0)
            {
                return;
            }

            FileHelper.WriteLogs("Create issues bulk start.", LogWriter,             AlfaLogEntryType.INFO);

            // Batches never mix data connection, project or connection reference, because each
            // bulk call goes to one project through one connection.
            List<BulkExportIssue> bulkExportIssuesToCreate = CreateBulkExportIssues(issuesToCreate, _config.ExportSettings.BulkCreateBatchSize);

            // The pools hold MaxThreadCount managers, so when BulkCreateMaxThreadCount is larger
            // the extra workers build new managers, which then join the queue.
            Parallel.ForEach(bulkExportIssuesToCreate, new ParallelOptions { MaxDegreeOfParallelism = _config.ExportSettings.BulkCreateMaxThreadCount }, bulkIssue =>
            {
                IssueManager issueMgr = null;

                try
                {
                    ConcurrentQueue<IssueManager> issueMgrsInDataConnectionQueue = GetManagersPool(_issueManagersPoolForDataConnections, bulkIssue.DataConnectionName, CreateIssueManagersForDataConnection);

                    if (!issueMgrsInDataConnectionQueue.TryDequeue(out issueMgr))
                    {
                        issueMgr = CreateIssueManager(bulkIssue.DataConnectionName);
                    }

                    // Issues failing validation are logged and removed from the batch, so only
                    // valid issues are sent.
                    PrepareBulkExportIssue(bulkIssue, issueMgr);

                    // A batch emptied by validation makes no call to JIRA.
                    if (bulkIssue.ExportIssues.Count > 0)
                    {
                        CreateIssuesBulkResponse response = issueMgr.CreateIssuesBulk(bulkIssue, _jiraExportMgr);

                        ProcessBulkCreateResult(bulkIssue: bulkIssue, response: response, issueMgr: issueMgr);

                        // The count is taken after ProcessBulkCreateResult removed rejected
                        // issues, so it covers only issues JIRA accepted.
                        Interlocked.Add(ref _createdIssues, bulkIssue.ExportIssues.Count);
                    }

                    issueMgrsInDataConnectionQueue.Enqueue(issueMgr);

                    issueMgr = null;
                }
                catch (Exception ex)
                {
                    // Any exception drops the whole batch from further steps: every issue in it is
                    // named in one error entry and none gets IsCreated.
                    StringBuilder errorBuilder = new StringBuilder();

                    errorBuilder.Append(ExtensionsTr.Translate("Error occurred while attempting to create new JIRA issues in bulk for: "));

                    foreach (ExportIssue issue in bulkIssue.ExportIssues.Values)
                    {
                        errorBuilder.Append("\r\n");

                        errorBuilder.Append(string.Format(ExtensionsTr.Translate("Briritor {0} for the object {1} in the JIRA project {2} for the connection {3}."), issue.AlfaObjectClassCaption, issue.AlfaObjectRefStr, issue.JiraProjectIdOrKey, issue.ConnectionName));
                    }

                    errorBuilder.Append("\r\n").Append(string.Format(ExtensionsTr.Translate("Records have been skipped : {0}"), ex.GetCombinedMessageFromExceptions()));

                    FileHelper.WriteLogs(errorBuilder.ToString(), LogWriter, AlfaLogEntryType.ERROR);
                }
                finally
                {
                    if (issueMgr != null)
                    {
                        issueMgr.Dispose();
                    }
                }
            });

             // A lazy query over all batches for the issues MapToBriritorObjects marked created;
             // it is evaluated once by UpdateIssues and again for the usage instances.
             IEnumerable<ExportIssue> updatedIssues = bulkExportIssuesToCreate.SelectMany(x => x.ExportIssues.Values).Where(x => x.IsCreated);

            // These issues now have Action Update and IsCreated true, so UpdateIssue takes the
            // cached start status instead of asking JIRA and never deletes them.
            UpdateIssues(updatedIssues);

            if (CommittAfterRun)
            {
                // A failed follow-up update does not clear IsCreated, so bulk-created issues get
                // usage instances even when their status or extras could not be set.
                CreateUsageInstancesBulk(updatedIssues.ToList());
            }

            FileHelper.WriteLogs("Create issues bulk end.", LogWriter, AlfaLogEntryType.INFO);
        }

        private List<BulkExportIssue> CreateBulkExportIssues(List<ExportIssue> issuesToCreate, int pageSize)
        {
            List<BulkExportIssue> bulkExportIssues = new List<BulkExportIssue>();

            // Issues are grouped by data connection, project and connection reference, and each
            // group is cut into pages of at most pageSize issues.
            foreach (var groupItem in issuesToCreate.GroupBy(x => new { x.DataConnectionName, x.JiraProjectIdOrKey, x.ConnectionRefStr }).Select(group => new { DataConnName = group.Key.DataConnectionName, ExportIssues = group.ToList() }))
            {
                List<ExportIssue> exportIssues = new List<ExportIssue>();

                int startIndex = 0;

                do
                {
                    // Example with pageSize 50 and 120 issues: batches of 50, 50 and 20 are built;
                    // on the next pass actualPageSize is 0 and the loop breaks.
                    int actualPageSize = Math.Min(pageSize, groupItem.ExportIssues.Count - startIndex);

                    if (actualPageSize <= 0)
                    {
                        break;
                    }

                    // Object references are unique within a group because CreateExportIssues
                    // already merged create rows sharing connection, project and object, so
                    // ToDictionary below finds no duplicate keys.
                    exportIssues = groupItem.ExportIssues.GetRange(startIndex, actualPageSize);

                    if (exportIssues.Count == 0)
                    {
                        break;
                    }

                    startIndex = startIndex + actualPageSize;

                    BulkExportIssue bulkExportIssue = new BulkExportIssue()
                    {
                        DataConnectionName = groupItem.DataConnName,

                        ExportIssues = exportIssues.ToDictionary(x => x.AlfaObjectRefStr, x => x),
                    };

                    bulkExportIssues.Add(bulkExportIssue);
                }
                while (exportIssues.Count > 0);
            }

            return bulkExportIssues;
        }

        private void PrepareBulkExportIssue(BulkExportIssue bulkIssue, IssueManager issueMgr)
        {
            ExportIssue issue = null;

            // Walking from the end lets a failing entry be removed without disturbing the
            // positions still to be visited by ElementAt.
            for (int i = bulkIssue.ExportIssues.Count - 1; i >= 0; i--)
            {
                KeyValuePair<string, ExportIssue> keyValuePair = bulkIssue.ExportIssues.ElementAt(i);

                issue = keyValuePair.Value;

                try
                {
                    ValidateExportIssueForBulk(issue, issueMgr);
                }
                catch (IntegrationException ex)
                {
                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.CreateIssueError), issue.AlfaObjectClassCaption, issue.AlfaObjectRefStr, issue.JiraProjectIdOrKey, issue.ConnectionName, ex.GetErrorMessageIncludingResponse()), LogWriter, AlfaLogEntryType.ERROR);

                    bulkIssue.ExportIssues.Remove(keyValuePair.Key);
                }
            }
        }

        private void ValidateExportIssueForBulk(ExportIssue issue, IssueManager issueMgr)
        {
            // Bulk create needs this field both in the issue and in the create scheme, because
            // MapToBriritorObjects matches results by its value.
            string fieldIdToMapAlfaObject = _config.ExportSettings.JIRAFieldIDToMapBriritorObject;

            if (issue.Fields.Find(x => x.Id.Equals(fieldIdToMapAlfaObject)) == null)
            {
                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.FieldToMapAlfaObjectUnmapped), fieldIdToMapAlfaObject));
            }

            List<IssueFieldMeta> missingRequiredFields = new List<IssueFieldMeta>();

            ExportIssue issueWithSchemaAllowedFields = GetExportIssueWithSchemaAllowedFields(issue, missingRequiredFields, issueMgr);

            if (missingRequiredFields.Count > 0)
            {
                IEnumerable<string> fieldNames = missingRequiredFields.Select(x => x.FieldName);

                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.MissingRequiredFields), string.Join(", ", fieldNames)));
            }

            if (issueWithSchemaAllowedFields == null || issueWithSchemaAllowedFields.Fields.Count == 0)
            {
                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.CreateSchemeUnavailable), issue.IssueTypeIdOrName));
            }

            if (issueWithSchemaAllowedFields.Fields.Find(x => x.Id.Equals(fieldIdToMapAlfaObject)) == null)
            {
                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.FieldToMapAlfaObjectMissingInCreateScheme), issue.IssueTypeIdOrName, fieldIdToMapAlfaObject));
            }

            if (!IsTargetStatusValid(issueWithSchemaAllowedFields))
            {
                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.TargetStatusInvalid), issueWithSchemaAllowedFields.Status, issue.IssueTypeIdOrName));
            }

            foreach (Attachment attachment in issue.Attachments)
            {
                CheckIDOCReference(attachment);
            }
        }

        private void ProcessBulkCreateResult(BulkExportIssue bulkIssue, CreateIssuesBulkResponse response, IssueManager issueMgr)
        {
            // Rejected issues are removed first, because the mapping and the created count both
            // work on the issues left in the batch.
            LogAndRemoveErroredIssues(bulkIssue, response);

            MapToBriritorObjects(bulkIssue, response, issueMgr);
        }

        private void LogAndRemoveErroredIssues(BulkExportIssue bulkIssue, CreateIssuesBulkResponse response)
        {
            List<KeyValuePair<string, ExportIssue>> erroredIssues = new List<KeyValuePair<string, ExportIssue>>();

            foreach (BulkIssueError bulkIssueError in response.Errors)
            {
                // FailedElementNumber is used as a position in the batch dictionary's enumeration
                // order, which is taken to match the order the issues were sent.
                KeyValuePair<string, ExportIssue> keyValuePair = bulkIssue.ExportIssues.ElementAt(bulkIssueError.FailedElementNumber.Value);

                ExportIssue issue = keyValuePair.Value;

                string errorMessage = string.Join(", ", bulkIssueError.ElementErrors);

                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.CreateIssueError), issue.AlfaObjectClassCaption, issue.AlfaObjectRefStr, issue.JiraProjectIdOrKey, issue.ConnectionName, errorMessage), LogWriter, AlfaLogEntryType.ERROR);

                erroredIssues.Add(keyValuePair);
            }

            // Removal waits until every error has been resolved, because removing inside the first
            // loop would shift the positions that later error numbers refer to.
            foreach (KeyValuePair<string, ExportIssue> erroredIssue in erroredIssues)
            {
                bulkIssue.ExportIssues.Remove(erroredIssue.Key);
            }
        }

        private void MapToBriritorObjects(BulkExportIssue bulkIssue, CreateIssuesBulkResponse response, IssueManager issueMgr)
        {
            List<string> searchFields = new List<string>();

            searchFields.Add(_config.ExportSettings.JIRAFieldIDToMapBriritorObject);

            // Searches JIRA for the keys of the issues just created and gets each one's mapping
            // field value back, exposed as AlfaId.
            List<BulkCreateIssue> bulkCreatedIssues = issueMgr.BulkCreateSearchIssues(response.Issues.Select(x => x.Key), _config.ExportSettings.JIRAFieldIDToMapBriritorObject).BulkCreateIssues;

            foreach (BulkCreateIssue bulkCreatedIssue in bulkCreatedIssues)
            {
                // The search returns each created issue together with the value of
                // JIRAFieldIDToMapBriritorObject, exposed as AlfaId. It is used to find the source
                // ExportIssue in the batch, which is why ValidateExportIssueForBulk insists that
                // this field is mapped and allowed by the create scheme.
                ExportIssue issue = bulkIssue.ExportIssues[bulkCreatedIssue.AlfaId];

                DataTypeIdentifierType dataTypeIdentifierForIssue = GetIssueDataTypeIdentifierType();

                // If the search returned an AlfaId that is not in the batch, the indexer above
                // throws, and CreateIssuesBulk then logs the whole batch as skipped.
                issue.IsCreated = true;

                // Unlike the one-by-one path, which stores the key, the numeric id is kept as
                // IssueIdOrKey here; GetJql then searches by id.
                issue.IssueIdOrKey = bulkCreatedIssue.Id;

                issue.Action = ExportIssueAction.Update;

                issue.ExternalIdToSave = (dataTypeIdentifierForIssue == DataTypeIdentifierType.ID) ? bulkCreatedIssue.Id : bulkCreatedIssue.Key;

                 FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.IssueCreatedSuccessfully), bulkCreatedIssue.Key, issue.AlfaObjectClassCaption, issue.AlfaObjectRefStr, issue.ConnectionName), LogWriter, AlfaLogEntryType.INFO);
            }
        }

        /// <summary>
        /// Same as the list overload but also skips deleted issues, and times and logs inside
        /// finally, so the duration is logged even when writing fails.
        /// </summary>
        private void CreateUsageInstances(IEnumerable<ExportIssue> issues)
        {
            bool merge = false;

            Stopwatch sw = new Stopwatch();

            try
            {
                sw.Start();

                _cntx.StartTransaction();

                foreach (ExportIssue issue in issues)
                {
                    if (issue.IsCreated && !issue.IsDeleted)
                    {
                        AlfaInstance integrationConnectionUsageInstance = IntegrationConnectionManager.CreateUsageInstance(_cntx, issue.AlfaObjectRef, issue.ConnectionRef, issue.ExternalIdToSave, false);

                        _cntx.PutValue(integrationConnectionUsageInstance, "UseCase", "JIRAIssue");
                    }
                }

                merge = CommittAfterRun;
            }
            finally
            {
                _cntx.EndTransaction(merge);

                sw.Stop();

                FileHelper.WriteLogs("Create usage instances : " + sw.Elapsed.ToString(), LogWriter, AlfaLogEntryType.INFO);
            }
        }

        private void CreateUsageInstancesBulk(List<ExportIssue> createdIssues)
        {
            Stopwatch sw = new Stopwatch();

            try
            {
                sw.Start();

                //Create every 50000 usage instances in one go
                int processCount = 0;
                // Example with 120000 issues: the chunks are 0 to 50000, 50000 to 100000 and
                // 100000 to 120000, each sent in one bulk call.
                int bulkSize = 50000;

                while (processCount < createdIssues.Count)
                {
                    int processRemaining = createdIssues.Count - processCount;
                    // Only the last chunk ends at Count; every earlier chunk spans exactly
                    // bulkSize issues.
                    int endIndex = (processRemaining > bulkSize) ? processCount + bulkSize : createdIssues.Count;

                    CreateUsageInstancesBulk(processCount, endIndex, createdIssues);

                    // On the last chunk processCount can step past Count, which ends the loop.
                    processCount = processCount + bulkSize;
                }
            }
            finally
            {
                sw.Stop();

                FileHelper.WriteLogs("Create usage instances : " + sw.Elapsed.ToString(), LogWriter, AlfaLogEntryType.INFO);
            }
        }

        private void CreateUsageInstancesBulk(int startIndex, int endIndex, List<ExportIssue> createdIssues)
        {
            // Builds usages for the half-open range from startIndex to endIndex and writes them in
            // a single bulk call, all with connection class JIRA_DBConnection, use case JIRAIssue
            // and IsMaster false.
            IntegrationConnectionUsageArray usages = new IntegrationConnectionUsageArray();

            for (int i = startIndex; i < endIndex; i++)
            {
                ExportIssue issue = createdIssues[i];

                IntegrationConnectionUsage intergrationConnectionUsage = new IntegrationConnectionUsage()
                {
                    Name = issue.ConnectionName,

                    ConnectionClass = "JIRA_DBConnection",

                    Connection = issue.ConnectionRef,

                    Object = issue.AlfaObjectRef,

                    ExternalID = issue.ExternalIdToSave,

                    UseCase = "JIRAIssue",

                    IsMaster = false
                };

                usages.Add(intergrationConnectionUsage);
            }

            IntegrationConnectionManager.CreateUsageInstances_Bulk(_cntx, usages);
        }

        #endregion Create Issue Bulk

        #region Update Issue

        private void UpdateIssues(IEnumerable<ExportIssue> issuesToUpdate)
        {
            FileHelper.WriteLogs("Update issues start.", LogWriter, AlfaLogEntryType.INFO);

            // Each issue is edited and moved by one worker with one pooled manager; the success
            // count and log follow only a complete update.
            Parallel.ForEach(issuesToUpdate, new ParallelOptions { MaxDegreeOfParallelism = _config.ExportSettings.MaxThreadCount }, issue =>
            {
                IssueManager issueMgr = null;

                try
                {
                    ConcurrentQueue<IssueManager> issueMgrsInDataConnectionQueue = GetManagersPool(_issueManagersPoolForDataConnections, issue.DataConnectionName, CreateIssueManagersForDataConnection);

                    if (!issueMgrsInDataConnectionQueue.TryDequeue(out issueMgr))
                    {
                        issueMgr = CreateIssueManager(issue.DataConnectionName);
                    }

                    UpdateIssue(issue, issueMgr);

                    Interlocked.Increment(ref _updatedIssues);

                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.IssueUpdatedSuccessfully), issue.IssueIdOrKey, issue.AlfaObjectClassCaption, issue.AlfaObjectRefStr, issue.ConnectionName), LogWriter, AlfaLogEntryType.INFO);

                    issueMgrsInDataConnectionQueue.Enqueue(issueMgr);

                    issueMgr = null;
                }
                catch (UpdateIssuePartialException ex)
                {
                    // Some change already reached JIRA before the failure, so the issue counts as
                    // partially updated.
                    Interlocked.Increment(ref _partiallyUpdatedIssues);

                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.PartialUpdateIssueError), issue.IssueIdOrKey, issue.AlfaObjectClassCaption, issue.AlfaObjectRefStr, issue.JiraProjectIdOrKey, issue.ConnectionName, ex.GetErrorMessageIncludingResponse()), LogWriter, AlfaLogEntryType.ERROR);
                }
                catch (IntegrationException ex)
                {
                    // Nothing was changed in JIRA; returning ends only this iteration.
                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.UpdateIssueError), issue.IssueIdOrKey, issue.AlfaObjectClassCaption, issue.AlfaObjectRefStr, issue.JiraProjectIdOrKey, issue.ConnectionName, ex.GetErrorMessageIncludingResponse()), LogWriter, AlfaLogEntryType.ERROR);

                    return;
                }
                finally
                {
                    if (issueMgr != null)
                    {
                        issueMgr.Dispose();
                    }
                }
            });

            FileHelper.WriteLogs("Update issues end.", LogWriter, AlfaLogEntryType.INFO);
        }

        /// <summary>
        /// The pool of managers of a data connection. The check and the store run under one lock,
        /// so only one pool is built for each connection.
        /// </summary>
        private static ConcurrentQueue<T> GetManagersPool<T>(ConcurrentDictionary<string, ConcurrentQueue<T>> pools, string dataConnectionName, Func<string, ConcurrentQueue<T>> createPool)
        {
            // createPool runs inside the lock, so building the managers for a new connection
            // briefly blocks workers of other connections too.
            lock (pools)
            {
                if (!pools.ContainsKey(dataConnectionName))
                {
                    pools[dataConnectionName] = createPool(dataConnectionName);
                }

                return pools[dataConnectionName];
            }
        }

        private ConcurrentQueue<IssueManager> CreateIssueManagersForDataConnection(string dataConnName)
        {
            ConcurrentQueue<IssueManager> concurentQueue = new ConcurrentQueue<IssueManager>();

            // Prebuilt for MaxThreadCount workers; workers beyond that count build extra managers
            // on demand.
            for (int i = 0; i < _config.ExportSettings.MaxThreadCount; i++)
            {
                IssueManager issueMgr = CreateIssueManager(dataConnName);

                concurentQueue.Enqueue(issueMgr);
            }

            return concurentQueue;
        }

        private IssueManager CreateIssueManager(string dataConnName)
        {
            return new IssueManager(new IntegrationContext(_config.GetDataConnectionByName(dataConnName), _config, LogWriter));
        }

        private void UpdateIssue(ExportIssue issue, IssueManager mgr)
        {
            // Status and attachments are checked before any call, so a rejected issue is left
            // untouched in JIRA.
            if (!IsTargetStatusValid(issue))
            {
                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.TargetStatusInvalid), issue.Status, issue.IssueTypeIdOrName));
            }

            foreach (Attachment attachment in issue.Attachments)
            {
                CheckIDOCReference(attachment);
            }

            string currentStatus = string.Empty;

            // Issues created in this run take the cached start status of their type; existing
            // issues have their current status read from JIRA.
            if (issue.IsCreated)
            {
                currentStatus = GetIssueStartStatus(issue, mgr);
            }
            else
            {
                currentStatus = GetCurrentStatus(issue, mgr);
            }

            // Passing false means an existing issue is never deleted when its requested status
            // cannot be reached; the update just fails.
            DoSequentialUpdate(issue, false, currentStatus, mgr);
        }

        #endregion Update Issue

        #region Export Issue (create and edit) related Functions

        //Gets the create meta or the (cached) edit meta and keeps only the fields allowed by it.
        private ExportIssue GetExportIssueWithSchemaAllowedFields(ExportIssue issue, List<IssueFieldMeta> missingRequiredFields, IssueManager mgr)
        {
            ExportIssue exportIssueAfterAllowedFieldsPass = new ExportIssue();

            List<IssueFieldMeta> fieldsMeta = new List<IssueFieldMeta>();

            // New issues use the project's create metadata narrowed to their issue type; existing
            // issues use edit metadata.
            if (issue.Action == ExportIssueAction.Create)
            {
                string projectKey = GetProjectDataConnKey(issue.DataConnectionName, issue.JiraProjectIdOrKey);

                // Without create metadata for this project an issue with no fields is returned,
                // which callers report as an unavailable scheme.
                if (!_allProjectsCreateMeta.ContainsKey(projectKey))
                {
                    return exportIssueAfterAllowedFieldsPass;
                }

                CreateIssueMeta createMeta = _allProjectsCreateMeta[projectKey];

                fieldsMeta = mgr.GetFieldsMetaForCreate(issue.JiraProjectIdOrKey, issue.IssueTypeIdOrName, createMeta);
            }
            else
            {
                string projectIssueTypeDataConnKey = GetProjectIssueTypeDataConnKey(issue);

                // Edit metadata is cached per type rather than per issue, so the first issue of
                // each project and type decides which fields are editable for all later ones.
                if (_savedEditMeta.ContainsKey(projectIssueTypeDataConnKey))
                {
                    fieldsMeta = _savedEditMeta[projectIssueTypeDataConnKey];
                }
                else
                {
                    fieldsMeta = mgr.GetFieldsMetaForEdit(issue.IssueIdOrKey);

                    _savedEditMeta[projectIssueTypeDataConnKey] = fieldsMeta;
                }
            }

            // No metadata leaves the returned issue with no fields, which callers treat as an
            // unavailable scheme.
            if (fieldsMeta.Count == 0)
            {
                return exportIssueAfterAllowedFieldsPass;
            }

            // Identity, status and action are copied so the filtered issue can be sent or checked
            // on its own.
            exportIssueAfterAllowedFieldsPass.ConnectionRef = issue.ConnectionRef;

            exportIssueAfterAllowedFieldsPass.ConnectionRefStr = issue.ConnectionRefStr;

            exportIssueAfterAllowedFieldsPass.ConnectionName = issue.ConnectionName;

            exportIssueAfterAllowedFieldsPass.DataConnectionName = issue.DataConnectionName;

            exportIssueAfterAllowedFieldsPass.JiraProjectIdOrKey = issue.JiraProjectIdOrKey;

            exportIssueAfterAllowedFieldsPass.IssueIdOrKey = issue.IssueIdOrKey;

            exportIssueAfterAllowedFieldsPass.AlfaObjectRefStr = issue.AlfaObjectRefStr;

            exportIssueAfterAllowedFieldsPass.AlfaObjectRef = issue.AlfaObjectRef;

            exportIssueAfterAllowedFieldsPass.Status = issue.Status;

            exportIssueAfterAllowedFieldsPass.IssueTypeIdOrName = issue.IssueTypeIdOrName;

            exportIssueAfterAllowedFieldsPass.AlfaObjectClassCaption = issue.AlfaObjectClassCaption;

            exportIssueAfterAllowedFieldsPass.Action = issue.Action;

            // Only fields named in the metadata are kept, and mapped fields missing from it are
            // dropped without notice. A listed field with neither Value nor any Values counts as
            // absent and, when the metadata marks it required, is reported as missing.
            foreach (IssueFieldMeta fieldMeta in fieldsMeta)
            {
                ExportIssueField exportIssueField = issue.Fields.Find(x => x.Id.Equals(fieldMeta.FieldId));

                if (exportIssueField == null || (string.IsNullOrEmpty(exportIssueField.Value) && exportIssueField.Values.Count == 0))
                {
                    if (fieldMeta.Required.Value)
                    {
                        missingRequiredFields.Add(fieldMeta);
                    }

                    continue;
                }

                exportIssueAfterAllowedFieldsPass.Fields.Add(exportIssueField);
            }

            return exportIssueAfterAllowedFieldsPass;
        }

        private bool IsTargetStatusValid(ExportIssue issue)
        {
            List<IssueTypeStatuses> projectStatuses = new List<IssueTypeStatuses>();

            string projectKey = GetProjectDataConnKey(issue.DataConnectionName, issue.JiraProjectIdOrKey);

            // A project whose status fetch failed has no entry, which leads to the exception below
            // instead of a false result.
            if (_allProjectsStatuses.ContainsKey(projectKey))
            {
                projectStatuses = _allProjectsStatuses[projectKey];
            }

            if (projectStatuses.Count == 0)
            {
                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.NoProjectStatusesFound), issue.JiraProjectIdOrKey));
            }

            // The issue type value may be a name or an id, so names are matched first and ids
            // second.
            IssueTypeStatuses issueTypeStatuses = projectStatuses.Find(x => x.IssueTypeName.Equals(issue.IssueTypeIdOrName));

            if (issueTypeStatuses == null)
            {
                issueTypeStatuses = projectStatuses.Find(x => x.IssueTypeId.Equals(issue.IssueTypeIdOrName));

                if (issueTypeStatuses == null)
                {
                    throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.NoProjectIssueTypeStatusesFound), issue.IssueTypeIdOrName, issue.JiraProjectIdOrKey));
                }
            }

            // Exact, case-sensitive match of the requested status; false lets the caller throw
            // TargetStatusInvalid naming the status and type.
            string allowedIssueStatus = issueTypeStatuses.Statuses.Find(x => x.Equals(issue.Status));

            if (allowedIssueStatus == null)
            {
                return false;
            }

            return true;
        }

        private string GetScalarExportIssueFieldValue(ExportIssue issue, string fieldId)
        {
            // Returns the Value of the first field with this id; list values are not considered.
            return issue.Fields.Find(x => x.Id.Equals(fieldId)).Value;
        }

        #endregion Export Issue related Functions

        #region Update Existing Issue related Functions

        private void DoSequentialUpdate(ExportIssue issue, bool deleteIfTargetTransitionNotExists, string currentStatus, IssueManager mgr)
        {
            // updateDone records whether JIRA has already been changed; a later
            // IntegrationException is then rethrown as UpdateIssuePartialException so callers
            // count the issue as partial.
            bool updateDone = false;

            try
            {
                // Transitions available from currentStatus, cached per project, issue type and
                // status.
                List<Transition> allTransitions = GetTransitions(issue, currentStatus, mgr);

                // Statuses are compared without regard to case here.
                if (currentStatus.ToLower().Equals(issue.Status.ToLower()))
                {
                    /// This will happen only during create issue. For update issue this case will not exist because Import service will be called to find a record before calling expor service.
                    /// While Create issue, after issue is created, already its status is set to initial status.
                    UpdateIssueInJira(issue, mgr);

                    updateDone = true;

                    // With no status change the only transition tried is one that leads into the
                    // current status itself; TransitionIssueInJira does nothing when there is
                    // none.
                    TransitionIssueInJira(issue, allTransitions, currentStatus, mgr);
                }
                else
                {
                    // Only a transition that reaches the requested status in one step is accepted;
                    // no path through several transitions is searched.
                    Transition targetTransition = allTransitions.FirstOrDefault(x => x.To.ToLower().Equals(issue.Status.ToLower()));

                    if (targetTransition == null)
                    {
                        // Only the create path asks for deletion, so a new issue never stays in a
                        // status other than the requested one.
                        if (deleteIfTargetTransitionNotExists)
                        {
                            DeleteIssueInJira(issue, mgr);

                            issue.IsDeleted = true;
                        }

                        throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.TransitionUndefined), currentStatus, issue.Status));
                    }

                    bool updateResult = UpdateIssueInJira(issue, mgr);

                    if (updateResult)
                    {
                        updateDone = true;
                    }

                    // Order: fields first, then a transition into the current status if one
                    // exists, then the transition into the requested status, then a transition
                    // from that status into itself if one exists.
                    TransitionIssueInJira(issue, allTransitions, currentStatus, mgr);

                    // Set before the status change, so a failure while moving to the requested
                    // status still counts as partial.
                    updateDone = true;

                    TransitionIssueInJira(issue, allTransitions, issue.Status, mgr);

                    // The list is fetched again under the target status key, because the issue
                    // is now in that status.
                    List<Transition> newAllTransitions = GetTransitions(issue, issue.Status, mgr);

                    TransitionIssueInJira(issue, newAllTransitions, issue.Status, mgr);

                    if (!updateResult)
                    {
                        UpdateIssueInJira(issue, mgr);
                    }
                }

                // Links, attachments and comments are sent after fields and status; a failure here
                // comes after an edit and so is reported as partial.
                DataTypeIdentifierType dataTypeIdentifierType = _jiraExportMgr.GetIdentifierTypeValueForDataType("Issue");

                ////Create issue links
                mgr.CreateIssueLinks(issue, dataTypeIdentifierType);

                ////Create attachments
                mgr.CreateIssueAttachments(issue);

                ////Create comments
                mgr.CreateIssueComments(issue);
            }
            catch (IntegrationException ex)
            {
                if (updateDone)
                {
                    /// Atlest one update is happened so long. So changing exception to partial.
                    throw new UpdateIssuePartialException(ex.Message);
                }

                throw;
            }
        }

        /// <summary>
        /// Two-level cache: the outer key is data connection, project and issue type, the inner key
        /// the starting status.
        /// </summary>
        private List<Transition> GetTransitions(ExportIssue issue, string currentStatus, IssueManager mgr)
        {
            List<Transition> allTransitions = new List<Transition>();

            string projectIssueTypeDataConnKey = GetProjectIssueTypeDataConnKey(issue);

            if (_savedTransitions.ContainsKey(projectIssueTypeDataConnKey))
            {
                ConcurrentDictionary<string, List<Transition>> statusTransitions = _savedTransitions[projectIssueTypeDataConnKey];

                if (statusTransitions.ContainsKey(currentStatus))
                {
                    return statusTransitions[currentStatus];
                }

                // The list is read from this issue, assumed to be in currentStatus, and stored for
                // every later issue of the same type in that status.
                allTransitions = mgr.GetTransitionsMeta(issue.IssueIdOrKey);

                statusTransitions.TryAdd(currentStatus, allTransitions);

                _savedTransitions[projectIssueTypeDataConnKey] = statusTransitions;

                return allTransitions;
            }

            allTransitions = mgr.GetTransitionsMeta(issue.IssueIdOrKey);

            ConcurrentDictionary<string, List<Transition>> status_transition_dict = new ConcurrentDictionary<string, List<Transition>>();

            status_transition_dict.TryAdd(currentStatus, allTransitions);

            // If another worker stored a dictionary for this key meanwhile, TryAdd keeps that one
            // and this list is returned without being cached.
            _savedTransitions.TryAdd(projectIssueTypeDataConnKey, status_transition_dict);

            return allTransitions;
        }

        private string GetProjectIssueTypeDataConnKey(ExportIssue issue)
        {
            // Example: data connection "DC1", project "PRJ" and issue type "Bug" give
            // "DC1_PRJ_Bug".
            return issue.DataConnectionName + "_" + issue.JiraProjectIdOrKey + "_" + issue.IssueTypeIdOrName;
        }

        private string GetCurrentStatus(ExportIssue issue, IssueManager mgr)
        {
            List<JiraIssueField> issueFieldsToRetrieve = new List<JiraIssueField>();

            // Asks only for the status field of the one issue the query matches.
            string jql = GetJql(issue.IssueIdOrKey);

            return mgr.GetIssue(jql, new List<string>() { "status" }, new Dictionary<string, JiraIssueField>()).StatusName; 
        }

        private string GetJql(string issueIdOrKey)
        {
            string jql = string.Empty;

            int result;

            // Example: "10042" gives id=10042, while "PRJ-7" gives key="PRJ-7"; backslashes and
            // double quotes in a key are escaped so they stay inside the quoted value.
            if (int.TryParse(issueIdOrKey, out result))
            {
                jql = "id=" + issueIdOrKey;
            }
            else
            {
                jql = "key=\"" + (issueIdOrKey ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            }

            return jql;
        }

        private bool UpdateIssueInJira(ExportIssue issue, IssueManager mgr)
        {
            List<IssueFieldMeta> missingRequiredFields = new List<IssueFieldMeta>();

            // The issue has Action Update by now, so the filter uses edit metadata cached for its
            // project and type.
            ExportIssue issueWithSchemaAllowedFields = GetExportIssueWithSchemaAllowedFields(issue, missingRequiredFields, mgr);

            if (missingRequiredFields.Count > 0)
            {
                IEnumerable<string> fieldNames = missingRequiredFields.Select(x => x.FieldName);

                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.MissingRequiredFields), string.Join(", ", fieldNames)));
            }

            if (issueWithSchemaAllowedFields == null || issueWithSchemaAllowedFields.Fields.Count == 0)
            {
                ////No field left to be edited.
                throw new IntegrationException(ExtensionsTr.Tr(Constants.Messages.Error.EditSchemeUnavailable));
            }

            // Always returns true when it returns; every failure is thrown instead.
            mgr.EditIssue(issueWithSchemaAllowedFields, _jiraExportMgr);

            return true;
        }

        private void TransitionIssueInJira(ExportIssue issue, List<Transition> transitions, string targetStatus, IssueManager mgr)
        {
            // Exact, case-sensitive match on the target status name. When no transition leads
            // there nothing is sent, which DoSequentialUpdate relies on for its optional
            // self-transitions.
            Transition targetTransition = transitions.Find(x => x.To.Equals(targetStatus));

            if (targetTransition == null)
            {
                return;
            }

            List<IssueFieldMeta> missingRequiredFields = new List<IssueFieldMeta>();

            // Only fields on the transition screen are sent with the transition.
            ExportIssue exportIssueWithTransitionAllowedFields = GetExportIssueWithTransitionSchemaAllowedFields(issue, targetTransition, missingRequiredFields);

            if (missingRequiredFields.Count > 0)
            {
                IEnumerable<string> fieldNames = missingRequiredFields.Select(x => x.FieldName);

                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.MissingRequiredFields), string.Join(", ", fieldNames)));
            }

            mgr.TransitionIssue(targetTransition.Id, exportIssueWithTransitionAllowedFields, _jiraExportMgr);
        }

        private ExportIssue GetExportIssueWithTransitionSchemaAllowedFields(ExportIssue issue, Transition transition, List<IssueFieldMeta> missingRequiredFields)
        {
            // Identity, status and action are copied so the transition request refers to the same
            // issue.
            ExportIssue exportIssueAfterTransitionAllowedFieldsPass = new ExportIssue()
            {
                ConnectionRef = issue.ConnectionRef,

                ConnectionRefStr = issue.ConnectionRefStr,

                ConnectionName = issue.ConnectionName,

                DataConnectionName = issue.DataConnectionName,

                JiraProjectIdOrKey = issue.JiraProjectIdOrKey,

                IssueIdOrKey = issue.IssueIdOrKey,

                AlfaObjectRefStr = issue.AlfaObjectRefStr,

                AlfaObjectRef = issue.AlfaObjectRef,

                Status = issue.Status,

                IssueTypeIdOrName = issue.IssueTypeIdOrName,

                AlfaObjectClassCaption = issue.AlfaObjectClassCaption,

                Action = issue.Action
            };

            List<IssueFieldMeta> fieldsMeta = transition.FieldsMeta;

            // A transition without screen fields is sent with no field values.
            if (fieldsMeta.Count == 0)
            {
                return exportIssueAfterTransitionAllowedFieldsPass;
            }

            // Unlike the edit filter, only a field missing from the issue counts as absent here; a
            // mapped field with an empty value is still sent.
            foreach (IssueFieldMeta fieldMeta in fieldsMeta)
            {
                ExportIssueField exportIssueField = issue.Fields.Find(x => x.Id.Equals(fieldMeta.FieldId));

                if (exportIssueField == null)
                {
                    if (fieldMeta.Required.Value)
                    {
                        missingRequiredFields.Add(fieldMeta);
                    }

                    continue;
                }

                exportIssueAfterTransitionAllowedFieldsPass.Fields.Add(exportIssueField);
            }

            return exportIssueAfterTransitionAllowedFieldsPass;
        }

        private void DeleteIssueInJira(ExportIssue issue, IssueManager mgr)
        {
            try
            {
                mgr.DeleteIssue(issue.IssueIdOrKey);
            }
            catch (IntegrationException ex)
            {
                // Wrapping lets CreateIssues tell an issue that could not be removed, and so still
                // exists in JIRA, from an ordinary creation failure.
                throw new DeleteIssueException(ex.Message);
            }
        }

        #endregion Update Existing Issue related Functions

        #region General Method

        private IssueManager GetIssueManager(string dataConnName)
        {
            // Builds a new manager with its own IntegrationContext for the named data connection,
            // outside the pools.
            return new IssueManager(new IntegrationContext(_config.GetDataConnectionByName(dataConnName), _config, LogWriter));
        }

        private JiraProjectManager GetProjectManager(string dataConnName)
        {
            return new JiraProjectManager(new IntegrationContext(_config.GetDataConnectionByName(dataConnName), _config, LogWriter));
        }

        private string GetProjectDataConnKey(string dataConn, string projectValue)
        {
            // Example: "DC1" and "PRJ" give "DC1_PRJ".
            return dataConn + "_" + projectValue;
        }

        private string GetMappedColumnValue(AlfaDataSetRow row, string mappedColumn, AlfaStrArray columns)
        {
            // The column is located by name in the data set's column list, and its index picks the
            // cell from the row.
            int index = columns.IndexOf(mappedColumn);

            AlfaValue value = row[index];

            // Empty values of any type come back as an empty string, which the validation checks
            // treat as missing.
            if (string.IsNullOrEmpty(value.ToString()))
            {
                return string.Empty;
            }

            if (value.Type == AlfaValueType.String)
            {
                // String values have their double quotes backslash-escaped, so the text a"b
                // becomes a\"b.
                return value.ToString().Replace("\"", "\\\"");
            }

            if (value.Type == AlfaValueType.Date || value.Type == AlfaValueType.Time)
            {
                // Date and time values are parsed again and written in the ISO 8601 round-trip
                // format.
                return DateTime.Parse(value.ToString()).ToString("O");
            }

            return value.ToString();
        }

        private string GetTranslatedAlfaClassCaption(AlfaReference objectRef)
        {
            // The class is found from the reference's ClassId, and its caption is translated for
            // log messages.
            return _cntx.FindClassById(objectRef.ClassId).Caption.TranslateMM();
        }

        private AlfaReference GetIntegrationConnectionReference(string connectionId)
        {
            AlfaReference connectionRef = new AlfaReference(connectionId);

            // An id that does not parse to a non-empty reference is rejected before any class
            // lookup.
            if (connectionRef.IsEmpty)
            {
                throw new IntegrationException(ExtensionsTr.Translate("Invalid Connection ID reference has been found."));
            }

            string linkValue = _cntx.GetClassAndStereotypeName(connectionRef);

            _cntx.FindClassByName(linkValue);

            // Only references whose class and stereotype name is JIRA_DBConnection are accepted as
            // connections.
            if (!linkValue.Equals("JIRA_DBConnection"))
            {
                throw new IntegrationException(ExtensionsTr.Translate("Invalid Database Connection reference has been found."));
            }

            return connectionRef;
        }

        private AlfaReference GetAlfaObjectReference(string alfaObjId)
        {
            // Only emptiness is checked here; the class of the object is not checked.
            AlfaReference connectionRef = new AlfaReference(alfaObjId);

            if (connectionRef.IsEmpty)
            {
                throw new IntegrationException(ExtensionsTr.Translate("Invalid Briritor object reference has been found."));
            }

            return connectionRef;
        }

        private void CheckIDOCReference(Attachment attachment)
        {
            // Turns the state recorded by CheckAttachmentValidity into an exception; valid
            // attachments pass without a message.
            if (attachment.IsValid)
            {
                return;
            }

            if (attachment.Error == AttachmentErrorType.InvalidPath)
            {
                // The message shows the translated caption of the AttachmentFilePath property of
                // the Attachments data type.
                string requiredPropertyCaption = _jiraExportMgr.GetRequiredPropertyCaption("AttachmentFilePath", "Attachments");

                throw new IntegrationException(ExtensionsTr.Translate("The value provided for " + requiredPropertyCaption.TranslateMM() + " is invalid."));
            }
            else if (attachment.Error == AttachmentErrorType.NonPermittedExtention)
            {
                throw new IntegrationException(ExtensionsTr.Translate("The attachment has a file extension that is not allowed."));
            }
            else if (attachment.Error == AttachmentErrorType.InvalidReference)
            {
                throw new IntegrationException(ExtensionsTr.Translate("The attachment has an invalid reference."));
            }
        }

        private void DisposePooledManagers()
        {
            // Drains each queue and disposes every manager. The emptied queues stay in the
            // dictionaries, so a later run on this instance builds managers one by one as workers
            // find the queues empty.
            foreach (ConcurrentQueue<IssueManager> mgrs in _issueManagersPoolForDataConnections.Values)
            {
                while (true)
                {
                    IssueManager issueMgr;

                    if (!mgrs.TryDequeue(out issueMgr))
                    {
                        break;
                    }

                    issueMgr.Dispose();
                }
            }
            foreach (ConcurrentQueue<JiraProjectManager> mgrs in _projectManagersPoolForDataConnections.Values)
            {
                while (true)
                {
                    JiraProjectManager issueMgr;

                    if (!mgrs.TryDequeue(out issueMgr))
                    {
                        break;
                    }

                    issueMgr.Dispose();
                }
            }
        }

        #endregion
        #endregion
    }
}
