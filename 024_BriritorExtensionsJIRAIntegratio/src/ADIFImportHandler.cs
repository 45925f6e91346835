/*
 * Pulls JIRA data into the host when it calls OnGetImportData for an XML import set.
 * ImportJiraData fills the instance fields in a fixed order: JSON execution instructions from the
 * scheme, the JIRAIntegrationConfig XML object checked against its XSD, the parsed config with
 * server variables applied, the log writer and the net-change date. The later steps read those
 * fields, so they must not run before it. One data connection is chosen by name; if it supports
 * the JIRA REST API, a shared IntegrationContext feeds managers that import projects, catalogs,
 * issues, boards or sprints, and group members in turn, with most failures rethrown as
 * AlfaDataGetterException carrying a translated message.
 */
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using Briritor.Extensions.JIRAIntegration.Managers;
using Briritor.Extensions.JIRAIntegration.UIHandlers;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Briritor.Extensions.JIRAIntegration
{
    [AlfaClass("ADIF_ImportHandler")]
    public class ADIFImportHandler : AlfaExecutable
    {
        /// <summary>
        /// Name of the host XML object that holds the integration configuration; GetXmlConfig loads
        /// it and later steps read it through _xmlConfig.
        /// </summary>
        private const string JiraIntegrationConfig = "JIRAIntegrationConfig";

        private JIRAIntegrationConfig _config;
        private ImportExecutionInstructions _execInstructions;
        private AlfaXmlObject _xmlConfig;
        /// <summary>
        /// Lower bound for a net-change import. DateTime.MinValue means data is fetched from
        /// scratch, which happens when net change is off or when GetNetChangeDate finds no usable
        /// last run.
        /// </summary>
        private DateTime _netChangeDate;
        private IAlfaLogWriter _logWriter;

        [AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
        public void ImportJiraData(ADIF_Import anImport, ADIF_XmlImportSet anImportSet, string aDir)
        {
            // Instructions are read first because Validate and the connection lookup use their
            // DataConnection name, and NetChange decides below whether a date is computed.
            _execInstructions = GetExecutionInstructions(anImportSet.Scheme);

            // _xmlConfig must be set before CreateImportConfig and GetNetChangeDate, which both
            // read it.
            _xmlConfig = GetXmlConfig();

            _config = CreateImportConfig(aDir, anImportSet.ImportFile);
            // The config is validated against the named connection before that connection is
            // fetched by the same name below.
            _config.Validate(_execInstructions.DataConnection);

            _logWriter = anImport.LogWriter;
            // These object references go down to ImportData as the objects to import data for, and
            // reach the managers through IntegrationContext.
            List<string> internalObjectRefs = Common.JIRAContext.GetObjectsRefsFromInternalArgs(anImport.Arguments.InternalArgs);

            DataConnection dataConn = _config.GetDataConnectionByName(_execInstructions.DataConnection);

            _netChangeDate = DateTime.MinValue;
            if (_execInstructions.NetChange)
            {
                _netChangeDate = GetNetChangeDate(anImportSet.Scheme);
            }

            ImportDataForDataConnection(dataConn, internalObjectRefs);
        }

        private AlfaXmlObject GetXmlConfig()
        {
            // The XSD check runs on every load, so an invalid stored config stops the import
            // before any JIRA request is made.
            AlfaXmlObject config = CommonUtils.GetXmlObject(Cntx, JiraIntegrationConfig);
            ValidateConfigAgainstXsd(config);
            return config;
        }

        private ImportExecutionInstructions GetExecutionInstructions(ADIF_ImportScheme scheme)
        {
            return JsonUtils.DeserializeObject<ImportExecutionInstructions>(scheme.ExecutionInstructions, false);
        }

        private JIRAIntegrationConfig CreateImportConfig(string alfaTempDirPath, string importFile)
        {
            List<string> arguments = new List<string>();
            // Server variables are substituted into the XML text. The arguments list starts empty
            // and is passed after this call to the config, together with the temp directory and
            // the import file name.
            string xml = AlfaUtils.ApplyServerVarsToXmlObject(Cntx.ModelSource, _xmlConfig, arguments, false);
            return new JIRAIntegrationConfig(
                xml,
                arguments,
                alfaTempDirPath,
                importFile
            );
        }

        private void ValidateConfigAgainstXsd(AlfaXmlObject config)
        {
            try
            {
                List<string> errors = new List<string>();
                // Only Error-severity events are collected, each formatted with its message, line
                // and position; warnings are dropped. All errors are gathered before a single
                // exception is raised, so every problem is reported at once.
                XmlHelper.ValidateXmlAgainstXsd(
                    config.XmlDef,
                    config.XmlXsd,
                    (of, a) =>
                    {
                        if (a.Severity == XmlSeverityType.Error)
                        {
                            errors.Add(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.XmlValidationErrorDetails), a.Message, a.Exception.LineNumber, a.Exception.LinePosition));
                        }
                    }
                );

                if (errors.Count > 0)
                {
                    HandleConfigValidationErrors(errors);
                }
            }
            catch (XmlException ex)
            {
                // Malformed XML raises XmlException rather than a validation event, so it is
                // converted here to the same exception type used for schema errors.
                throw new AlfaDataGetterException(ex.GetCombinedMessageFromExceptions());
            }
        }

        private void HandleConfigValidationErrors(List<string> errors)
        {
            // Builds one message from the translated intro line followed by one line per error,
            // then always throws it.
            StringBuilder message = new StringBuilder();
            message.AppendLine(ExtensionsTr.Tr(Constants.Messages.Error.XmlValidationErrorIntro));
            foreach (string err in errors)
            {
                message.AppendLine(err);
            }
            throw new AlfaDataGetterException(message.ToString());
        }

        private DateTime GetNetChangeDate(ADIF_ImportScheme scheme)
        {
            // Example: the last successful run ended at 10:00. If the config XML or the scheme was
            // updated at 11:00, MinValue is returned and everything is imported again. If both
            // were last updated at 09:00, 10:00 is returned and becomes the net-change date.
            DateTime xmlLastUpdate = _xmlConfig.TechInfo.TechLastUpdate;
            DateTime schemeLastUpdate = scheme.TechInfo.TechLastUpdate;
            DateTime lastExecutionDateTime = GetSchemeLastExecutionDate(scheme.Name);

            // If the scheme has never been executed, the net change date does not exist.
            if (DateTime.Compare(lastExecutionDateTime, DateTime.MinValue) == 0)
            {
                return DateTime.MinValue;
            }

            // If the config xml or the scheme, are newer than the last successful execution
            // time of the scheme then get all data from scratch.
            if (DateTime.Compare(xmlLastUpdate, lastExecutionDateTime) > 0 || DateTime.Compare(schemeLastUpdate, lastExecutionDateTime) > 0)
            {
                return DateTime.MinValue;
            }

            return lastExecutionDateTime;
        }

        private DateTime GetSchemeLastExecutionDate(string schemeName)
        {
            DateTime lastExecutionDateTime = DateTime.MinValue;
            // Single quotes are doubled because the name is embedded in the SQL text, so a name
            // a'b becomes a''b inside the literal.
            string safeSchemeName = schemeName?.Replace("'", "''");
            string sql = $"SELECT TOP 1 [END_TIME] FROM ADIF_SESSION WHERE [SCHEME_NAME] = '{safeSchemeName}' AND [STATUS] = 'SUCCESS' ORDER BY END_TIME DESC";
            // For PostgreSQL, the TOP 1 form is replaced with OFFSET/FETCH; both return the
            // END_TIME of this scheme's newest SUCCESS session. Any other driver, or a null link
            // in the context chain, keeps the first form.
            if (Cntx?.ModelSource?.Alias?.DatabaseDriver == AlfaDbDriverType.PostgreSQL)
            {
                sql = $"SELECT END_TIME FROM ADIF_SESSION WHERE SCHEME_NAME = '{safeSchemeName}' AND STATUS = 'SUCCESS' ORDER BY END_TIME DESC OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY";
            }

            AlfaDataSet set = Cntx.ModelSource.GetDataSetSql(sql);
            // If no row comes back because the scheme never succeeded, MinValue is left, which
            // GetNetChangeDate treats as never executed.
            if (set != null && set.Count > 0)
            {
                lastExecutionDateTime = set.GetDate(0, "END_TIME");
            }
            return lastExecutionDateTime;
        }

        private void ImportDataForDataConnection(DataConnection dataConn, List<string> objectsToImportDataFor)
        {
            // An unsupported connection is not an error: only an info line with its name and major
            // version is logged, and nothing is imported.
            if (dataConn.IsJiraRestApiSupported())
            {
                ImportData(dataConn, objectsToImportDataFor);
            }
            else
            {
                _logWriter.WriteInfo(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.JiraRestApiNotSupported), dataConn.Name, dataConn.MajorVersion));
            }
        }

        private void ImportData(DataConnection dataConn, List<string> objectsToImportDataFor)
        {
            // All five managers share this one context, which carries the connection, parsed
            // config, instructions, object list, net-change date and host context.
            IntegrationContext ctx = new(dataConn, _config, _execInstructions, objectsToImportDataFor, _netChangeDate, Cntx);

            JiraProjectManager projectMgr = new JiraProjectManager(ctx);
            CatalogManager catalogMgr = new CatalogManager(ctx);
            IssueManager issueMgr = new IssueManager(ctx);
            BoardManager boardMgr = new BoardManager(ctx);
            GroupManager groupMgr = new GroupManager(ctx);

            _logWriter.WriteInfo(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.ImportForDataConnectionStart), dataConn.Name));
            // Steps run in this order, and a step that throws stops all later ones (404 cases in
            // the catalog and group steps are only logged). Group members come last and read group
            // names from the same IssueManager that ran the issue import.
            GetProjectsData(projectMgr);

            GetCatalogData(catalogMgr);

            GetIssueData(issueMgr);

            GetBoardsAndSprintsData(_execInstructions.SprintImportOption, dataConn, issueMgr, boardMgr);

            GetGroupMembersData(dataConn, issueMgr, groupMgr);
            _logWriter.WriteInfo(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.ImportForDataConnectionCompleted), dataConn.Name));
        }

        private void GetProjectsData(JiraProjectManager mgr)
        {
            try
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                mgr.GetProjectsDataForImport();
                stopwatch.Stop();

                _logWriter.WriteInfo("Project Data Import time taken : " + stopwatch.Elapsed.ToString());
            }
            catch (IntegrationException ex)
            {
                // An IntegrationException message includes the HTTP response. Other exceptions
                // also get their stack trace written to the helper log, and each step wrapper
                // below follows the same two-branch pattern.
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.ProjectIpmortError), ex.GetErrorMessageIncludingResponse()));
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(ExtensionsTr.Tr(Constants.Messages.Error.ProjectIpmortError), ex.GetCombinedMessageFromExceptions());
                FileHelper.WriteToLogHelper(errorMessage + " - " + ex.StackTrace, LogSubjects.ADIF, LogHelperType.Warning);
                throw new AlfaDataGetterException(errorMessage);
            }
        }

        private void GetCatalogData(CatalogManager mgr)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Both catalog calls handle their own errors; the stopwatch times them together,
            // including any time spent before a 404 is logged.
            GetProjectCategoriesData(mgr);

            GetStatusCategoriesData(mgr);

            stopwatch.Stop();

            _logWriter.WriteInfo("Catalog Data Import time taken : " + stopwatch.Elapsed.ToString());
        }

        private void GetProjectCategoriesData(CatalogManager mgr)
        {
            try
            {
                mgr.GetProjectCategoriesData();
            }
            catch (IntegrationException ex) when (ex.ResponseMessage.StatusCode == HttpStatusCode.NotFound)
            {
                // A 404 means this endpoint is missing on the server, so it is logged as an error
                // and the import continues without project categories. If ResponseMessage is null,
                // the filter throws, which C# treats as false, so the next catch takes over.
                _logWriter.WriteError(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.ProjectCategoryApiNotSupported), ex.GetErrorMessageIncludingResponse()));
            }
            catch (IntegrationException ex)
            {
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.ProjectCategoriesIpmortError), ex.GetErrorMessageIncludingResponse()));
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(ExtensionsTr.Tr(Constants.Messages.Error.ProjectCategoriesIpmortError), ex.GetCombinedMessageFromExceptions());
                FileHelper.WriteToLogHelper(errorMessage + " - " + ex.StackTrace, LogSubjects.ADIF, LogHelperType.Warning);
                throw new AlfaDataGetterException(errorMessage);
            }
        }

        private void GetStatusCategoriesData(CatalogManager mgr)
        {
            try
            {
                mgr.GetStatusCategoriesData();
            }
            catch (IntegrationException ex) when (ex.ResponseMessage.StatusCode == HttpStatusCode.NotFound)
            {
                // Same 404 rule as for project categories: status categories are skipped with an
                // error log entry instead of stopping the import.
                _logWriter.WriteError(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.ProjectCategoryApiNotSupported), ex.GetErrorMessageIncludingResponse()));
            }
            catch (IntegrationException ex)
            {
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.StatusCategoriesIpmortError), ex.GetErrorMessageIncludingResponse()));
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(ExtensionsTr.Tr(Constants.Messages.Error.StatusCategoriesIpmortError), ex.GetCombinedMessageFromExceptions());
                FileHelper.WriteToLogHelper(errorMessage + " - " + ex.StackTrace, LogSubjects.ADIF, LogHelperType.Warning);
                throw new AlfaDataGetterException(errorMessage);
            }
        }

        private void GetIssueData(IssueManager mgr)
        {
            try
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                mgr.GetIssuesData();
                stopwatch.Stop();

                _logWriter.WriteInfo("Issue Data Import time taken : " + stopwatch.Elapsed.ToString());
            }
            catch (IntegrationException ex)
            {
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.IssuesIpmortError), ex.GetErrorMessageIncludingResponse()));
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(ExtensionsTr.Tr(Constants.Messages.Error.IssuesIpmortError), ex.GetCombinedMessageFromExceptions());
                FileHelper.WriteToLogHelper(errorMessage + " - " + ex.StackTrace, LogSubjects.ADIF, LogHelperType.Warning);
                throw new AlfaDataGetterException(errorMessage);
            }
        }
        private void GetBoardsAndSprintsData(string sprintImportOption, DataConnection dataConn, IssueManager issueMgr, BoardManager boardMgr)
        {
            // Option strings are matched exactly and case-sensitively. "Sprints and Boards"
            // imports boards with their sprints, and "Sprints" imports sprints only; any other
            // value imports neither and skips ranks, and a null option throws
            // NullReferenceException.
            if (sprintImportOption.Equals("Sprints and Boards"))
            {
                GetBoardsAndSprintsData(boardMgr);
                if (dataConn.IssueRank != null && dataConn.IssueRank.Enabled)
                {
                    // Issue ranks are fetched only when the connection has IssueRank configured
                    // and enabled, and only after the board and sprint import above.
                    GetSprintIssuesRank(issueMgr);
                }
            }
            else if (sprintImportOption.Equals("Sprints"))
            {
                // With the Agile API, sprints come from the board manager; otherwise they come
                // from the issue manager. These calls are not wrapped, so their exceptions reach
                // the caller unchanged.
                if (dataConn.IsJiraAgileApiSupported())
                {
                    boardMgr.GetSprintsData();
                }
                else
                {
                    issueMgr.GetSprintsData();
                }

                if (dataConn.IssueRank != null && dataConn.IssueRank.Enabled)
                {
                    GetSprintIssuesRank(issueMgr);
                }
            }
        }
        /// <summary>
        /// Overload used for the full boards-and-sprints option; it times the call and converts
        /// failures like the other step wrappers.
        /// </summary>
        private void GetBoardsAndSprintsData(BoardManager mgr)
        {
            try
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                mgr.GetBoardsAndSprintsData();
                stopwatch.Stop();

                _logWriter.WriteInfo("Boards and Sprints Data Import time taken : " + stopwatch.Elapsed.ToString());
            }
            catch (IntegrationException ex)
            {
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.BoardsIpmortError), ex.GetErrorMessageIncludingResponse()));
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(ExtensionsTr.Tr(Constants.Messages.Error.BoardsIpmortError), ex.GetCombinedMessageFromExceptions());
                FileHelper.WriteToLogHelper(errorMessage + " - " + ex.StackTrace, LogSubjects.ADIF, LogHelperType.Warning);
                throw new AlfaDataGetterException(errorMessage);
            }
        }

        /// <summary>
        /// Shared by both sprint options, so a rank failure reports the same translated message
        /// either way.
        /// </summary>
        private void GetSprintIssuesRank(IssueManager mgr)
        {
            try
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                mgr.GetSprintIssuesRank();
                stopwatch.Stop();

                _logWriter.WriteInfo("Sprint Issues Rank Data Import time taken : " + stopwatch.Elapsed.ToString());
            }
            catch (IntegrationException ex)
            {
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.SprintIssueRankIpmortError), ex.GetErrorMessageIncludingResponse()));
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(ExtensionsTr.Tr(Constants.Messages.Error.SprintIssueRankIpmortError), ex.GetCombinedMessageFromExceptions());
                FileHelper.WriteToLogHelper(errorMessage + " - " + ex.StackTrace, LogSubjects.ADIF, LogHelperType.Warning);
                throw new AlfaDataGetterException(errorMessage);
            }
        }

        private void GetGroupMembersData(DataConnection dataConn, IssueManager issueMgr, GroupManager groupMgr)
        {
            // Servers without the group member API are skipped with an info line rather than
            // treated as an error.
            if (!dataConn.IsGroupMemberApiSupported())
            {
                _logWriter.WriteInfo(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.JiraGroupMemberApiNotSupported), dataConn.Name, dataConn.MajorVersion));
                return;
            }
            // Group names are read before the try block, so an exception here is not converted to
            // AlfaDataGetterException.
            var groupNames = issueMgr.GetGroupNames();
            try
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                groupMgr.GetGroupMembers(groupNames);
                stopwatch.Stop();

                _logWriter.WriteInfo("Group members Data Import time taken : " + stopwatch.Elapsed.ToString());
            }
            catch (IntegrationException ex) when (ex.ResponseMessage.StatusCode == HttpStatusCode.NotFound)
            {
                // A 404 from the group member endpoint is logged, and the import ends normally
                // without group members.
                _logWriter.WriteError(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.ProjectCategoryApiNotSupported), ex.GetErrorMessageIncludingResponse()));
            }
            catch (IntegrationException ex)
            {
                throw new AlfaDataGetterException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.GroupMembersIpmortError), ex.GetErrorMessageIncludingResponse()));
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(ExtensionsTr.Tr(Constants.Messages.Error.GroupMembersIpmortError), ex.GetCombinedMessageFromExceptions());
                FileHelper.WriteToLogHelper(errorMessage + " - " + ex.StackTrace, LogSubjects.ADIF, LogHelperType.Warning);
                throw new AlfaDataGetterException(errorMessage);
            }
        }
    }
}
