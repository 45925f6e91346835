/*
 * Builds the export entries of an ADIF export scheme, where each entry maps the JIRA issue fields
 * of one data connection, project and issue type to columns of a primary report and, optionally,
 * of secondary reports. On entering the view, the execution instructions of existing entries are
 * loaded from the scheme into a dictionary keyed by entry name. Button handlers then edit the
 * current entry's instructions and set flags, and the presentation-data callbacks read those flags
 * to decide how to rebuild the mapping grids. Saving copies grid choices back into the mapping
 * tables. Exiting validates every entry and writes it into the scheme as JSON inside one
 * transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using Newtonsoft.Json;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    /// <summary>
    /// Each method tagged with AlfaMethod names the event it handles, such as OnGetControlData,
    /// OnButtonClick, OnGetPresentationData or OnExecuteAction. All wizard state lives in the
    /// private fields below and carries over from one such call to the next, so the order in which
    /// the events arrive decides what each handler sees.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class JIRAExportAssistantHandler : ADIF_AssistantHandlerBase
    {
        #region Private variables

        /// <summary>
        /// Message area for the first tab. ProcessingMessageControl2 is used by the
        /// secondary-report handlers and by the save button whose name contains "2".
        /// </summary>
        private const string ProcessingMessageControl = "htmProcessingMessage";
        private const string ProcessingMessageControl2 = "htmProcessingMessage2";
        /// <summary>
        /// These indexes must match the order in which the Create...MappingTableStructure methods
        /// add columns. SetMappedValues and RemoveField read grid cells by the same indexes, so
        /// changing the column order means changing these constants.
        /// </summary>
        private const int ISSUE_FIELD_ID_COLUMN_INDEX = 0;
        private const int ISSUE_FIELD_NAME_COLUMN_INDEX = 1;
        private const int ISSUE_FIELD_TYPE_COLUMN_INDEX = 2;
        private const int REQUIRED_FOR_CREATE_COLUMN_INDEX = 3;
        private const int REQUIRED_FOR_UPDATE_COLUMN_INDEX = 4;
        private const int REPORT_COLUMN_NAME_COLUMN_INDEX = 5;

        /// <summary>
        /// While true, the next primary grid load builds a fresh entry from the selected project,
        /// issue type and report. The load then clears this flag, and so do AddNewEntry and loading
        /// a saved entry. An empty selection in LoadSelectedExportEntryInfo sets it back to true.
        /// </summary>
        private bool _isCreateNewEntry = true;

        /// <summary>
        /// Set whenever an integration call fails or ShowAssistantMessage shows a message, and
        /// OnExitView refuses to finish while it is set. ResetProcessingMessageControl clears it,
        /// so one failure blocks exit only until the next handler resets its message area.
        /// </summary>
        private bool _hasExceptionBeenThrown;

        /// <summary>
        /// Name of the entry last loaded or saved. GetExportEntries reselects it in the entries
        /// list, and LoadSelectedExportEntryInfo writes it back to "EditExportEntry" when it
        /// refuses to switch entries during an unsaved edit.
        /// </summary>
        private string _currentExportEntrySelected = string.Empty;
        /// <summary>
        /// True when the current entry already has a key in _exportEntriesExecInstructions. It
        /// picks ValidateExistingEntry over ValidateNewEntry and makes SaveExportEntryDetails
        /// replace the dictionary value instead of adding one.
        /// </summary>
        private bool _isSavedEntry;
        /// <summary>
        /// Set by EditExportEntry and cleared only by a successful tab-one save. While it is set,
        /// every primary grid load merges a freshly fetched schema table into the stored one.
        /// Status icons also appear, but only for entries whose IsSavedToDB is true.
        /// </summary>
        private bool _isPrimaryTableEditOn;
        /// <summary>
        /// Set when the data connection, project or issue type changes. The next primary grid load
        /// then builds a new primary mapping table and drops all secondary report mappings.
        /// </summary>
        private bool _isReloadData;
        /// <summary>
        /// Set when the primary report, its display option or the mapping rows change, and when
        /// editing starts. The next grid load recomputes the remaining-fields meta without
        /// rebuilding the mapping table.
        /// </summary>
        private bool _isReloadTable;

        /// <summary>
        /// Secondary report whose grid is currently shown. Before another report is shown, or
        /// before saving, the grid's choices are written into this report's mapping table.
        /// </summary>
        private string _currentSecondaryReportSelected = string.Empty;

        /// <summary>
        /// True from the start of a create or edit until a successful save. While it is true,
        /// AddNewEntry, LoadSelectedExportEntryInfo, EditExportEntry and OnExitView all refuse to
        /// proceed.
        /// </summary>
        private bool _unsavedChanges;

        private JIRAExportAssistantBO _handler;

        /// <summary>
        /// Instructions of the entry being edited. For a saved entry,
        /// PrepareAssistantForExistingExportEntry assigns the very object held in the dictionary,
        /// so changes made while editing also change the dictionary value before any save.
        /// </summary>
        private ExportEntryExecutionInstructions _currentEntryExecutionInstructions = new ExportEntryExecutionInstructions();
        /// <summary>
        /// Fresh schema table fetched while in edit mode. When a saved entry is saved again, the
        /// non-empty field ids of this table become the entry's CurrentSchemaFieldIds.
        /// </summary>
        private ExportMappingTable _newPrimaryMappingTable = new ExportMappingTable();
        /// <summary>
        /// Meta of issue fields that are not in the primary mapping table. SetGlobals passes it to
        /// the grid as "jiraIssueFieldsMeta".
        /// </summary>
        private List<IssueFieldMeta> _fieldsMetaForRemainingIssueFields = new List<IssueFieldMeta>();
        private List<IssueFieldMeta> _selectedAdditionalFieldsMeta = new List<IssueFieldMeta>();
        /// <summary>
        /// Every entry known to the wizard, keyed by entry name. It is filled from the scheme on
        /// entry, updated by each save, and turned back into scheme items by
        /// CreateOrEditExportEntries on exit.
        /// </summary>
        private IDictionary<string, ExportEntryExecutionInstructions> _exportEntriesExecInstructions = new Dictionary<string, ExportEntryExecutionInstructions>();
        #endregion

        /// <inheritdoc />
        public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme)
        {
            // A scheme with no items starts without a question. Any existing item, whether or not
            // it belongs to this assistant, turns the result into a warning asking the user to
            // confirm.
            var errorState = new ErrorState { Error = AppError.Ok };
            if (scheme.Items.Count == 0) return errorState;

            errorState.Error = AppError.Warning;
            errorState.Message = ExtensionsTr.Translate("Modifying an existing JIRA ADIF scheme using the JIRA Export Assistant may make the ADIF scheme unusable. Are you sure that you want to modify the ADIF scheme via the JIRA Export Assistant?");

            return errorState;
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView view)
        {
            try
            {
                Init(view);
                ResetProcessingMessageControl(view, ProcessingMessageControl);

                try
                {
                    // The business object is built from Cntx. Each later call to _handler depends
                    // on this construction having succeeded.
                    _handler = new JIRAExportAssistantBO(Cntx);
                }
                catch (DuplicateCustomDataTypeException ex)
                {
                    // The duplicate data type names are listed comma-separated in the view error.
                    // Loading the existing entries still runs after this error.
                    var message = string.Format(ExtensionsTr.Tr(Constants.Messages.Info.DuplicateCustomDataTypes), string.Join(",", ex.DataTypeNames));
                    view.ErrorState.SetError(message);
                }
                LoadExistingExportEntriesInfo();
            }
            catch (IntegrationException ex)
            {
                // Marking the failure makes OnExitView refuse to finish until a handler resets the
                // message area.
                _hasExceptionBeenThrown = true;
                var exceptionToBeThrown = new Exception(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantLoadError), ex.GetErrorMessageIncludingResponse()));
                view.ErrorState.Set(exceptionToBeThrown, AppError.Error);
            }
        }

        /// <summary>
        /// Only ADIF_ExportEntry items whose Assistant equals the scheme's Assistant are loaded,
        /// which CreateNewEntry ensures for entries it writes. Each entry's JSON instructions are
        /// deserialized and marked IsSavedToDB, which later allows status icons in edit mode.
        /// Dictionary.Add throws if two such items share a name.
        /// </summary>
        private void LoadExistingExportEntriesInfo()
        {
            foreach (var item in scheme.Items)
            {
                if (!(item is ADIF_ExportEntry exportEntry)) continue;

                //Only load entries of this assistant
                if (string.IsNullOrEmpty(exportEntry.Assistant) || !exportEntry.Assistant.Equals(scheme.Assistant)) continue;

                var execInstructions = JsonUtils.DeserializeObject<ExportEntryExecutionInstructions>(exportEntry.ExecutionInstructions, false);
                execInstructions.IsSavedToDB = true;

                _exportEntriesExecInstructions.Add(exportEntry.Name, execInstructions);
            }
        }

        #region Event handlers - Tab 1 - Export Entry Creation and Reports Mapping

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetExportEntryName(IAlfaView view, IAlfaControl ctrl)
        {
            // The name text box shows the "NewExportEntry" view property. LoadEntryDataInControls
            // writes that property, and AddNewEntry and ResetExportEntryName clear it.
            var newEntry = Cntx.GetStrValue(view.BaseReference, "NewExportEntry");
            ctrl.Data = newEntry;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetDataConnections(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                // With no data connections, a warning is shown and the method returns, so the
                // control keeps whatever data set it had.
                var dcNames = _handler.GetDataConnectionNames();

                if (dcNames.Count == 0)
                {
                    ShowProcessingMessage(ProcessingMessageControl, ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantNoDataConnections), view, MessageType.Warning);
                    return;
                }

                ctrl.DataSet = GetDataSetFromArrayAndSetSelectedValue(view, dcNames, "DataConnection");
            }
            catch (IntegrationException ex)
            {
                ShowOnGetControlDataError(view, ProcessingMessageControl, ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetProjects(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                // The selected connection only decides whether the list is filled, because
                // GetProjectNames takes no argument. The business object holds whatever connection
                // OnDataConnectionChanaged or PrepareAssistantForExistingExportEntry last passed
                // to InitializeData.
                var dcName = view.GetControlValue("cmbDataConnection");
                if (string.IsNullOrEmpty(dcName)) return;

                var projectNames = _handler.GetProjectNames();

                ctrl.DataSet = GetDataSetFromArrayAndSetSelectedValue(view, projectNames, "Project");
            }
            catch (IntegrationException ex)
            {
                _hasExceptionBeenThrown = true;
                ShowOnGetControlDataError(view, ProcessingMessageControl, ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetIssueTypes(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                // Issue types are fetched only once a project is chosen, and the project name is
                // passed to the business object.
                var projectName = view.GetControlValue("cmbProject");
                if (string.IsNullOrEmpty(projectName)) return;

                var issueTypes = _handler.GetProjectIssueTypes(projectName);

                ctrl.DataSet = GetDataSetFromArrayAndSetSelectedValue(view, issueTypes, "IssueType");
            }
            catch (IntegrationException ex)
            {
                _hasExceptionBeenThrown = true;
                ShowOnGetControlDataError(view, ProcessingMessageControl, ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetExportEntries(IAlfaView view, IAlfaControl ctrl)
        {
            // The list shows the keys of the in-memory dictionary, so unsaved new entries appear
            // here as soon as they are saved on a tab. Every refresh of this list also re-runs
            // EnableOrDisableControls.
            var exportEntryNames = new AlfaStrArray(_exportEntriesExecInstructions.Keys.ToArray());
            var dataSet = Cntx.CreateStringDataSet(exportEntryNames);
            if (!string.IsNullOrEmpty(_currentExportEntrySelected))
            {
                dataSet.Select(_currentExportEntrySelected, true);
            }

            ctrl.DataSet = dataSet;
            EnableOrDisableControls(view);
        }

        /// <summary>
        /// The six entry controls are enabled while a new entry is pending or changes are unsaved.
        /// In that state the name box stays locked for an entry that is already saved, because the
        /// name is its dictionary key. In every other state all six are locked.
        /// </summary>
        private void EnableOrDisableControls(IAlfaView view)
        {
            var entryNameCtrl = view.FindControl("txtExportEntryName");
            var dcCtrl = view.FindControl("cmbDataConnection");
            var projectCtrl = view.FindControl("cmbProject");
            var issueTypeCtrl = view.FindControl("cmbIssueType");
            var primaryReportCtrl = view.FindControl("cmbPrimaryExportReport");
            var reportPropDisplayOptions = view.FindControl("cmbPrimaryReportPropertiesDisplayOption");

            if (_isCreateNewEntry || _unsavedChanges)
            {
                if (_isSavedEntry)
                {
                    entryNameCtrl.Enabled = false;
                }
                else
                {
                    entryNameCtrl.Enabled = true;
                }
                dcCtrl.Enabled = true;
                projectCtrl.Enabled = true;
                issueTypeCtrl.Enabled = true;
                primaryReportCtrl.Enabled = true;
                reportPropDisplayOptions.Enabled = true;
            }
            else
            {
                entryNameCtrl.Enabled = false;
                dcCtrl.Enabled = false;
                projectCtrl.Enabled = false;
                issueTypeCtrl.Enabled = false;
                primaryReportCtrl.Enabled = false;
                reportPropDisplayOptions.Enabled = false;
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetPrimaryExportReports(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                var reportsDs = _handler.GetPrimaryExportReports();

                // The stored "PrimaryBriritorExportReport" property, when set, becomes the
                // selected row.
                var defaultSelectedReport = Cntx.GetStrValue(view.BaseReference, "PrimaryBriritorExportReport");
                if (!string.IsNullOrEmpty(defaultSelectedReport))
                {
                    reportsDs.Select(defaultSelectedReport, true);
                }

                ctrl.DataSet = reportsDs;
            }
            catch (IntegrationException ex)
            {
                ShowOnGetControlDataError(view, ProcessingMessageControl, ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetSecondaryExportReports(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                // The tab-two name box is locked here too, because this callback runs when that
                // tab's report list is filled.
                SetEntryNameControlStatus(view);

                var reportsDs = _handler.GetSecondaryExportReports();

                // Every stored report name is selected in the list. An empty array leaves no row
                // selected.
                var defaultSelectedReports = Cntx.GetStrArrayValue(view.BaseReference, "SecondaryBriritorExportReports");
                foreach (string defReport in defaultSelectedReports)
                {
                    reportsDs.Select(defReport.ToString(), true);
                }

                ctrl.DataSet = reportsDs;
            }
            catch (IntegrationException ex)
            {
                ShowOnGetControlDataError(view, ProcessingMessageControl, ex);
            }
        }

        /// <summary>
        /// The tab-two name box is editable only while "NewExportEntry" is empty. Once a name
        /// exists it cannot be changed from this tab.
        /// </summary>
        private void SetEntryNameControlStatus(IAlfaView view)
        {
            var newEntryName = Cntx.GetStrValue(view.BaseReference, "NewExportEntry");
            var entryNameCtrl = view.FindControl("txtExportEntryName2");

            if (string.IsNullOrEmpty(newEntryName))
            {
                entryNameCtrl.Enabled = true;
                return;
            }

            entryNameCtrl.Enabled = false;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetSelectedSecondaryReports(IAlfaView view, IAlfaControl ctrl)
        {
            // Builds the list of reports the user picked for tab two: one "Name" column holding
            // the report name, shown by its translated caption. When nothing is picked, this also
            // clears the current secondary report, the view property and the whole list of
            // secondary export infos, so their mapping tables are dropped.
            var selectedReports = Cntx.GetStrArrayValue(view.BaseReference, "SecondaryBriritorExportReports");

            //Nothing is selected
            if (selectedReports.Count == 0)
            {
                _currentSecondaryReportSelected = string.Empty;
                Cntx.PutValue(view.BaseReference, "SecondaryBriritorExportReport", string.Empty);

                _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo = new List<BriritorReportExportInfo>();
                return;
            }

            var fieldNames = new AlfaStrArray();
            fieldNames.Add("Name");
            var selectedReportsDataSet = new AlfaDataSet(fieldNames);
            foreach (string selectedReport in selectedReports)
            {
                var report = Cntx.ModelSource.ReportManager.GetReport(selectedReport);
                // The row value is the report's Name, so selection and lookups use names. The
                // translated caption is only what the user sees.
                selectedReportsDataSet.AddEmptyRow()[0].Set(report.Name).TranslatedDatum = AlfaCore.Tr.TranslateMM(report.Caption);
            }

            var defaultSelectedReport = Cntx.GetStrValue(view.BaseReference, "SecondaryBriritorExportReport");
            if (!string.IsNullOrEmpty(defaultSelectedReport))
            {
                selectedReportsDataSet.Select(defaultSelectedReport, true);
            }

            ctrl.DataSet = selectedReportsDataSet;
        }

        private AlfaDataSet GetDataSetFromArrayAndSetSelectedValue(IAlfaView view, AlfaStrArray strArray, string propertyName)
        {
            // Builds a string data set from the array and preselects the stored value of the given
            // view property, if there is one.
            var dataSet = Cntx.CreateStringDataSet(strArray, true, false, false);

            var defaultsel = Cntx.GetStrValue(view.BaseReference, propertyName);
            if (!string.IsNullOrEmpty(defaultsel))
            {
                dataSet.Select(defaultsel, true);
            }

            return dataSet;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void LoadPrimaryReportPropertiesDisplayOptions(IAlfaView view, IAlfaControl ctrl)
        {
            // For the primary report, the selected option comes from the
            // "PrimaryReportDisplayOption" view property.
            var selectedReportDisplayOption = Cntx.GetStrValue(view.BaseReference, "PrimaryReportDisplayOption");
            var reportPropertyDisplayOptions = GetReportPropertyDisplayOptionsDataSet(view, "PrimaryBriritorExportReport", "PrimaryReportDisplayOption", selectedReportDisplayOption);

            ctrl.DataSet = reportPropertyDisplayOptions;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void LoadSecondaryReportPropertiesDisplayOptions(IAlfaView view, IAlfaControl ctrl)
        {
            // For a secondary report, the selected option comes from its stored export info, or is
            // empty when no info exists yet. An empty value makes the helper below choose a
            // default.
            var selectedReportName = Cntx.GetStrValue(view.BaseReference, "SecondaryBriritorExportReport");
            var selObj = _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo.SingleOrDefault(x => x.ReportName.Equals(selectedReportName));
            var selectedReportDisplayOption = selObj == null ? string.Empty : selObj.ReportDisplayOption;
            var reportPropertyDisplayOptions = GetReportPropertyDisplayOptionsDataSet(view, "SecondaryBriritorExportReport", "SecondaryReportDisplayOption", selectedReportDisplayOption);

            ctrl.DataSet = reportPropertyDisplayOptions;
        }

        /// <summary>
        /// Lists the display options of the enum "BriritorReportPropertiesDisplayOptions". For
        /// NativeSql reports the two "Sort Property Columns ..." options are removed. A missing or
        /// unknown selected value is replaced by a default, which is also written back to the
        /// mapped view property. Example: a NativeSql report whose stored value is "Sort Property
        /// Columns as Defined in Report" no longer finds that option, so row 0 becomes the
        /// selection and the property.
        /// </summary>
        private AlfaDataSet GetReportPropertyDisplayOptionsDataSet(IAlfaView view, string parentReportPropertyName, string mappedPropertyName, string selectedValue)
        {
            var selectedReportName = Cntx.GetStrValue(view.BaseReference, parentReportPropertyName);

            if (string.IsNullOrEmpty(selectedReportName))
            {
                // With no report chosen, the result is an empty data set and no property is
                // written.
                return new AlfaDataSet();
            }

            var selectedReport = Cntx.ModelSource.ReportManager.GetReport(selectedReportName);

            var alfaEnum = Cntx.ModelSource.EnumManager.FindEnum("BriritorReportPropertiesDisplayOptions");
            var strArr = new AlfaStrArray();

            foreach (var item in alfaEnum.Items)
            {
                strArr.Add(item.ToString());
            }

            if (selectedReport.Type == AlfaReport.Types.NativeSql)
            {
                strArr.Remove("Sort Property Columns as Defined in Report");
                strArr.Remove("Sort Property Columns with Lexicographic Sorting");
            }

            var reportPropertyDisplayOptions = Cntx.CreateStringDataSet((IEnumerable<string>)strArr);
            reportPropertyDisplayOptions.TranslateEnumValues(DataTranslationFlags.RegularValues);

            // The check is made against the untranslated enum item names in strArr, not against
            // the translated display values.
            var optionExists = strArr.Contains(selectedValue);
            if (string.IsNullOrEmpty(selectedValue) || !optionExists)
            {
                var selVal = string.Empty;
                // The default is the first remaining option for NativeSql reports and the option
                // at index 2 for all other report types. PrepareForNewSecondaryReport uses the
                // same rule.
                if (selectedReport.Type == AlfaReport.Types.NativeSql)
                {
                    selVal = reportPropertyDisplayOptions.GetString(0, "Name");
                }
                else
                {
                    selVal = reportPropertyDisplayOptions.GetString(2, "Name");
                }

                reportPropertyDisplayOptions.Select(selVal, true);
                Cntx.PutValue(view.BaseReference, mappedPropertyName, selVal);
            }
            else
            {
                reportPropertyDisplayOptions.Select(selectedValue, true);
            }

            return reportPropertyDisplayOptions;
        }
        #endregion

        #region OnButtonClick

        #region TAB 1 - New Export Entry Creation

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnDataConnectionChanaged(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                ResetProcessingMessageControl(view, ProcessingMessageControl);
                // The business object is re-initialized for the new connection. If this fails, the
                // error is shown, but the connection is still stored and a reload is still flagged
                // below.
                _handler.InitializeData(ctrl.Data);
            }
            catch (IntegrationException ex)
            {
                _hasExceptionBeenThrown = true;
                ShowOnGetControlDataError(view, ProcessingMessageControl, ex);
            }

            // The next primary grid load sees _isReloadData and either builds a new entry or
            // replaces the primary mapping table.
            _currentEntryExecutionInstructions.DataConnection = ctrl.Data;
            _isReloadData = true;
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnProjectChanaged(IAlfaView view, IAlfaControl ctrl)
        {
            ResetProcessingMessageControl(view, ProcessingMessageControl);
            // Project and issue type changes are stored the same way and, like a connection
            // change, flag a full rebuild of the primary table.
            _currentEntryExecutionInstructions.ProjectName = ctrl.Data;
            _isReloadData = true;
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnIssueTypeChanaged(IAlfaView view, IAlfaControl ctrl)
        {
            ResetProcessingMessageControl(view, ProcessingMessageControl);
            _currentEntryExecutionInstructions.IssueTypeName = ctrl.Data;
            _isReloadData = true;
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnPrimaryReportChanaged(IAlfaView view, IAlfaControl ctrl)
        {
            ResetProcessingMessageControl(view, ProcessingMessageControl);
            // Both the report name and the resolved report object are stored, because the grid
            // reads report data through the object.
            _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.ReportName = ctrl.Data;
            _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.Report = Cntx.ModelSource.ReportManager.GetReport(ctrl.Data);

            // An info message appears when a shown column of the report's query is displayed as an
            // icon.
            if (IsShowAsIconSet(_currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.Report))
            {
                view.CurrentSubmitMessage.SetInfo(ExtensionsTr.Tr(Constants.Messages.Info.ShowAsIconSetInReport));
            }

            // Only the remaining-fields meta and the grid are refreshed. The mapping rows
            // themselves are kept.
            _isReloadTable = true;
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnPrimaryReportDisplayOptionChanaged(IAlfaView view, IAlfaControl ctrl)
        {
            ResetProcessingMessageControl(view, ProcessingMessageControl);
            // Storing the option and flagging a table reload lets the next grid load recompute the
            // compatible report columns with the new option.
            _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.ReportDisplayOption = ctrl.Data;
            _isReloadTable = true;
        }

        /// <summary>
        /// The grid sets the "addMoreFields" global when fields were added. Reading it also resets
        /// it to false, so each add triggers one refresh. ResetStatusOfPresentationControls runs
        /// first on each grid load and puts false in place of null, so the cast to bool? has a
        /// value.
        /// </summary>
        private bool IsFieldAdded(AlfaPresentationDataSet presentationObject)
        {
            if ((presentationObject.Globals["addMoreFields"] as bool?).Value)
            {
                presentationObject.Globals["addMoreFields"] = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts a new entry based on the current one. Connection, project, issue type, primary
        /// report and display option are copied, and every mapping table is deep-cloned, so editing
        /// the new entry leaves the saved entry's objects untouched. Afterward _isCreateNewEntry is
        /// false, so the next grid load keeps these clones, and _isSavedEntry is false, so saving
        /// validates the name as new.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void AddNewEntry(IAlfaView view, IAlfaControl ctrl)
        {
            ResetProcessingMessageControl(view, ProcessingMessageControl);

            if (_unsavedChanges)
            {
                view.CurrentSubmitMessage.SetInfo(ExtensionsTr.Tr(Constants.Messages.Error.EditInProgress));
                return;
            }

            // Clearing the name forces a fresh name for the new entry. Clearing "EditExportEntry"
            // drops the edit selection.
            Cntx.PutValue(view.BaseReference, "NewExportEntry", string.Empty);
            Cntx.PutValue(view.BaseReference, "EditExportEntry", string.Empty);

            _currentExportEntrySelected = string.Empty;

            var existingExecInstructions = _currentEntryExecutionInstructions;

            _currentEntryExecutionInstructions = new ExportEntryExecutionInstructions
            {
                DataConnection = existingExecInstructions.DataConnection,
                ProjectName = existingExecInstructions.ProjectName,
                IssueTypeName = existingExecInstructions.IssueTypeName,
                PrimaryBriritorReportExportInfo = new BriritorReportExportInfo
                {
                    ReportName = existingExecInstructions.PrimaryBriritorReportExportInfo.ReportName,
                    ReportDisplayOption = existingExecInstructions.PrimaryBriritorReportExportInfo.ReportDisplayOption,
                    Report = existingExecInstructions.PrimaryBriritorReportExportInfo.Report,
                    MappingTable = CloneMappingTable(existingExecInstructions.PrimaryBriritorReportExportInfo.MappingTable),
                    IsMappingTableEditable = true
                }
            };
            // Secondary report infos are copied with cloned tables. IsMappingTableEditable is not
            // set for them here, unlike the primary.
            foreach (var secondaryReportExportInfo in existingExecInstructions.SecondaryBriritorReportsExportInfo)
            {
                var reportInfo = new BriritorReportExportInfo
                {
                    ReportName = secondaryReportExportInfo.ReportName,
                    ReportDisplayOption = secondaryReportExportInfo.ReportDisplayOption,
                    Report = secondaryReportExportInfo.Report,
                    MappingTable = CloneMappingTable(secondaryReportExportInfo.MappingTable)
                };
                _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo.Add(reportInfo);
            }

            _unsavedChanges = true;
            _isCreateNewEntry = false;
            _isSavedEntry = false;
        }

        /// <summary>
        /// Deep copy through a Json.NET round trip, so only members that Json.NET serializes
        /// survive. A null table stays null.
        /// </summary>
        private ExportMappingTable CloneMappingTable(ExportMappingTable mappingTable)
        {
            if (mappingTable == null) return null;
            return JsonConvert.DeserializeObject<ExportMappingTable>(JsonConvert.SerializeObject(mappingTable));
        }

        /// <summary>
        /// Rebuilds the primary mapping grid on each presentation-data request. It disables the add
        /// button, returns early unless project, issue type, report and display option are all set,
        /// and needs a sample issue to read the field schema. The flags then choose one of three
        /// paths: a reload, a first build of a new entry, or a refresh of the remaining fields. At
        /// the end the button state, rows, globals and legend are set from the current table.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void LoadPrimaryMappingTableData(AlfaPresentationDataSet presentationObject)
        {
            ResetStatusOfPresentationControls(presentationObject);

            var view = presentationObject.View;
            var dcName = view.GetControlValue("cmbDataConnection");
            var project = view.GetControlValue("cmbProject");
            var issueType = view.GetControlValue("cmbIssueType");
            var primaryReport = Cntx.GetStrValue(view.BaseReference, "PrimaryBriritorExportReport");
            var primaryReportDisplayOption = Cntx.GetStrValue(view.BaseReference, "PrimaryReportDisplayOption");

            // The data connection is not part of this check. Only the four values that decide the
            // table's contents are required.
            if (string.IsNullOrEmpty(project) || string.IsNullOrEmpty(issueType) || string.IsNullOrEmpty(primaryReport) || string.IsNullOrEmpty(primaryReportDisplayOption))
            {
                return;
            }

            var sampleIssue = _handler.GetSampleIssue(project, issueType);

            // The sample issue supplies the issue type's field schema. A null Id means none could
            // be found for this project and issue type, so the grid is left unchanged and an error
            // is shown.
            if (sampleIssue.Id == null)
            {
                ShowProcessingMessage(ProcessingMessageControl, string.Format(ExtensionsTr.Tr(Constants.Messages.Error.SampleIssueForSchemaRetrievalNotFound), project, issueType), presentationObject.View, MessageType.Error);
                return;
            }

            // In edit mode, the data types in the stored table are refreshed first. A fresh table
            // is then built from the sample issue, and the business object records the schema
            // differences on the stored export info.
            if (_isPrimaryTableEditOn)
            {
                _handler.RefreshDataTypeInfo(_currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.MappingTable);
                _newPrimaryMappingTable = _handler.GetPrimaryTable(_currentEntryExecutionInstructions.ProjectName, _currentEntryExecutionInstructions.IssueTypeName, sampleIssue.Id);
                _handler.SetMappingTableWithSchemaDifferences(_currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo, _newPrimaryMappingTable);
            }

            // After a change of connection, project or issue type, a pending new entry is built
            // from scratch. An existing or copied entry instead gets its primary table replaced,
            // which discards its column mappings.
            if (_isReloadData)
            {
                if (_isCreateNewEntry)
                {
                    PrepareAssistantForNewExportEntry(view, dcName, project, issueType, primaryReport, sampleIssue.Id);
                    ResetRemainingFieldsMeta(project, issueType, sampleIssue.Id, _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.MappingTable);

                    _unsavedChanges = true;
                    _isCreateNewEntry = false;
                }
                else
                {
                    // The rebuilt table reflects the new project and issue type, so its mappings
                    // start empty.
                    _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.MappingTable = GetNewPrimaryMappingTable(project, issueType, sampleIssue.Id);

                    //Secondary reports were probably edited & some were saved with earlier Primary Mapping Table... 
                    //Now they must be deleted since Primary Mapping Table has changed.
                    _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo = new List<BriritorReportExportInfo>();
                    Cntx.PutValue(view.BaseReference, "SecondaryBriritorExportReports", new AlfaStrArray());
                    Cntx.PutValue(view.BaseReference, "SecondaryBriritorExportReport", string.Empty);
                    Cntx.PutValue(view.BaseReference, "SecondaryReportDisplayOption", string.Empty);
                    _currentSecondaryReportSelected = string.Empty;
                }

                // The reload is consumed here, so later grid loads for the same selections do not
                // rebuild again.
                _isReloadData = false;
            }
            else if (_isCreateNewEntry)
            {
                //Entry name, DC, project and issue type have been set and records don't exist in db yet.
                PrepareAssistantForNewExportEntry(view, dcName, project, issueType, primaryReport, sampleIssue.Id);
                ResetRemainingFieldsMeta(project, issueType, sampleIssue.Id, _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.MappingTable);

                _unsavedChanges = true;
                _isCreateNewEntry = false;
            }
            else if (IsFieldAdded(presentationObject) || _isReloadTable)
            {
                ResetRemainingFieldsMeta(project, issueType, sampleIssue.Id, _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.MappingTable);
                _isReloadTable = false;
            }

            // These run after the branches because the mapping table may have just been replaced.
            // SetGlobals also puts "addMoreFields" back to false.
            SetStatusOfPresentationControls(presentationObject);
            LoadPresentationDataSet(presentationObject);
            SetGlobals(presentationObject);
            CreateLegend(presentationObject);
        }

        private void PrepareAssistantForNewExportEntry(IAlfaView view, string dcName, string project, string issueType, string primaryReport, string sampleIssueId)
        {
            // The name and secondary selections are cleared before the new instructions are built,
            // so a new entry never inherits them.
            ResetControlData(view);
            CreateNewReportExportInfo(view, dcName, project, issueType, primaryReport, sampleIssueId);
        }

        private void ResetControlData(IAlfaView view)
        {
            ResetExportEntryName(view);
            ResetSecondaryReportsExportInfo(view);
        }

        /// <summary>
        /// Besides clearing the name, this unlocks the name box so the user can type the new
        /// entry's name.
        /// </summary>
        private void ResetExportEntryName(IAlfaView view)
        {
            Cntx.PutValue(view.BaseReference, "NewExportEntry", string.Empty);
            view.FindControl("txtExportEntryName").Enabled = true;
        }

        private bool EntryNameBelongsToExistingEntry(IAlfaView view)
        {
            var newEntryName = Cntx.GetStrValue(view.BaseReference, "NewExportEntry");

            if (_exportEntriesExecInstructions.ContainsKey(newEntryName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the edit selection and all secondary report view properties. The secondary export
        /// infos themselves are replaced in CreateNewReportExportInfo.
        /// </summary>
        private void ResetSecondaryReportsExportInfo(IAlfaView view)
        {
            Cntx.PutValue(view.BaseReference, "EditExportEntry", string.Empty);
            Cntx.PutValue(view.BaseReference, "SecondaryBriritorExportReports", new AlfaStrArray());
            Cntx.PutValue(view.BaseReference, "SecondaryBriritorExportReport", string.Empty);
            Cntx.PutValue(view.BaseReference, "SecondaryReportDisplayOption", string.Empty);
        }

        /// <summary>
        /// Replaces the whole instructions object, so earlier secondary infos are dropped. The
        /// display option is read from the combo box's current value, not from the view property.
        /// CurrentSchemaFieldIds keeps only the non-empty ids: rows with ids "a", "" and "b" give
        /// ["a", "b"].
        /// </summary>
        private void CreateNewReportExportInfo(IAlfaView view, string dcName, string project, string issueType, string primaryReport, string sampleIssueId)
        {
            var reportPropsDispOption = view.GetControlValue("cmbPrimaryReportPropertiesDisplayOption");

            var report = Cntx.ModelSource.ReportManager.GetReport(primaryReport);

            var primaryMappingTable = GetNewPrimaryMappingTable(project, issueType, sampleIssueId);
            var currentSchemaFieldIds = primaryMappingTable.Rows.Where(x => !string.IsNullOrEmpty(x.FieldId)).Select(x => x.FieldId);

            _currentEntryExecutionInstructions = new ExportEntryExecutionInstructions
            {
                DataConnection = dcName,
                ProjectName = project,
                IssueTypeName = issueType,
                PrimaryBriritorReportExportInfo = new BriritorReportExportInfo
                {
                    ReportName = primaryReport,
                    Report = report,
                    ReportDisplayOption = reportPropsDispOption,
                    MappingTable = primaryMappingTable,
                    CurrentSchemaFieldIds = currentSchemaFieldIds.ToList(),
                    IsMappingTableEditable = true
                },
                SecondaryBriritorReportsExportInfo = new List<BriritorReportExportInfo>()
            };
        }

        private ExportMappingTable GetNewPrimaryMappingTable(string project, string issueType, string sampleIssueId)
        {
            return _handler.GetPrimaryTable(project, issueType, sampleIssueId);
        }

        /// <summary>
        /// Selects the dictionary's own object for the entry, so the fresh object made just before
        /// is discarded. An unknown name throws KeyNotFoundException. The business object is then
        /// re-initialized with the entry's connection, and an IntegrationException from that call
        /// is handled by the caller.
        /// </summary>
        private void PrepareAssistantForExistingExportEntry(IAlfaView view)
        {
            var selectedEntryName = view.GetControlValue("rbgExportEntries");

            _currentEntryExecutionInstructions = new ExportEntryExecutionInstructions();
            _currentEntryExecutionInstructions = _exportEntriesExecInstructions[selectedEntryName];

            _handler.InitializeData(_currentEntryExecutionInstructions.DataConnection);
        }

        /// <summary>
        /// The business object computes the issue fields that are not in the given primary table,
        /// so this must be re-run whenever rows are added to or removed from that table.
        /// </summary>
        private void ResetRemainingFieldsMeta(string projectKey, string issueType, string sampleIssueId, ExportMappingTable primaryMappingTable)
        {
            //Ensure that selected additional fields & fields not in the primary report don't transition to new entry if user clicks 'Add New'
            _selectedAdditionalFieldsMeta = new List<IssueFieldMeta>();
            _fieldsMetaForRemainingIssueFields = new List<IssueFieldMeta>();
            _fieldsMetaForRemainingIssueFields = _handler.GetRemainingIssueFieldsMeta(projectKey, issueType, sampleIssueId, primaryMappingTable);
        }

        /// <summary>
        /// "AddMoreFields" is enabled only when the primary table has rows and is editable. A saved
        /// entry stays locked until EditExportEntry runs.
        /// </summary>
        private void SetStatusOfPresentationControls(AlfaPresentationDataSet presentationObject)
        {
            var btnAddMoreFields = presentationObject.FindButtonByName("AddMoreFields");

            if (_currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.MappingTable.Rows.Count == 0 || _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.IsMappingTableEditable == false)
            {
                btnAddMoreFields.Enabled = false;
            }
            else
            {
                btnAddMoreFields.Enabled = true;
            }
        }

        /// <summary>
        /// Runs at the start of every grid load. It keeps the add button disabled on early returns
        /// and guarantees the "addMoreFields" global exists before IsFieldAdded reads it.
        /// </summary>
        private void ResetStatusOfPresentationControls(AlfaPresentationDataSet presentationObject)
        {
            var btnAddMoreFields = presentationObject.FindButtonByName("AddMoreFields");
            btnAddMoreFields.Enabled = false;

            if (presentationObject.Globals["addMoreFields"] == null)
            {
                presentationObject.Globals["addMoreFields"] = false;
            }
        }

        private void LoadPresentationDataSet(AlfaPresentationDataSet presentationObject)
        {
            // A new data set is built on every load: first the column structure, then one row per
            // mapping row.
            var dataSet = Cntx.CreateDataSet();
            CreatePrimaryMappingTableStructure(dataSet);
            LoadPrimaryTableData(presentationObject.View, dataSet);

            presentationObject.DataSet = dataSet;
        }

        private void SetGlobals(AlfaPresentationDataSet presentationObject)
        {
            // The grid receives the mapping table itself and the remaining-fields meta.
            // "addMoreFields" is reset so a later true value means a new add.
            presentationObject.Globals["mappingTable"] = _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.MappingTable;
            presentationObject.Globals["jiraIssueFieldsMeta"] = _fieldsMetaForRemainingIssueFields;
            presentationObject.Globals["addMoreFields"] = false;
        }

        private void CreateLegend(AlfaPresentationDataSet presentationObject)
        {
            // The legend explains the four status icons, whose names come from GetAlfaIconText,
            // and the "M" and "N" markers used in the required-for columns.
            var legend = presentationObject.CreateLegend();
            presentationObject.ShowFloatingToolInEditMode = true;

            var group = legend.CreateGroup(ExtensionsTr.Translate("Icon Descriptions"));
            group.Layout = AlfaPOLegendLayoutType.Vertical;

            group.CreateIcon(GetAlfaIconText(FieldIntegrationStatus.ItemUnchanged), AlfaIconType.Small, ExtensionsTr.Tr("Object unchanged"));
            group.CreateIcon(GetAlfaIconText(FieldIntegrationStatus.ItemAddedExternal), AlfaIconType.Small, ExtensionsTr.Tr("Object added newly"));
            group.CreateIcon(GetAlfaIconText(FieldIntegrationStatus.ItemRemovedExternal), AlfaIconType.Small, ExtensionsTr.Tr("Object removed"));
            group.CreateIcon(GetAlfaIconText(FieldIntegrationStatus.ItemChangedExternal), AlfaIconType.Small, ExtensionsTr.Tr("Object changed in JIRA"));

            group.CreateRectangleWithCaption(ExtensionsTr.Translate("Mandatory"), "M", false);
            group.CreateRectangleWithCaption(ExtensionsTr.Translate("Not to be used for Create or Update operations."), "N", false);
        }

        /// <summary>
        /// Six columns are added in the order of the index constants. The required-for columns keep
        /// their untranslated constant names as headers. Widths 30, 5, 5 and 50 are set for the
        /// type, two required, and report-column columns.
        /// </summary>
        private void CreatePrimaryMappingTableStructure(AlfaDataSet presentationDataSet)
        {
            presentationDataSet.AddColumn(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.IssueFieldID), AlfaValueType.String);
            presentationDataSet.AddColumn(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.IssueFieldName), AlfaValueType.String, true);
            presentationDataSet.AddColumn(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.IssueFieldType), AlfaValueType.String);
            presentationDataSet.AddColumn(Constants.ExportMappingTableColumns.RequiredForIssueCreate, AlfaValueType.String);
            presentationDataSet.AddColumn(Constants.ExportMappingTableColumns.RequiredForIssueUpdate, AlfaValueType.String);
            presentationDataSet.AddColumn(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.ReportColumnName), AlfaValueType.String);

            presentationDataSet.Info = new AlfaDataSetInfo();
            presentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.IssueFieldID), ISSUE_FIELD_ID_COLUMN_INDEX);
            presentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.IssueFieldName), ISSUE_FIELD_NAME_COLUMN_INDEX);
            presentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.IssueFieldType), ISSUE_FIELD_TYPE_COLUMN_INDEX, 30);
            presentationDataSet.Info.CreateColInfo(Constants.ExportMappingTableColumns.RequiredForIssueCreate, REQUIRED_FOR_CREATE_COLUMN_INDEX, 5);
            presentationDataSet.Info.CreateColInfo(Constants.ExportMappingTableColumns.RequiredForIssueUpdate, REQUIRED_FOR_UPDATE_COLUMN_INDEX, 5);
            presentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.ReportColumnName), REPORT_COLUMN_NAME_COLUMN_INDEX, 50);
        }

        private void LoadPrimaryTableData(IAlfaView view, AlfaDataSet presentationDataSet)
        {
            var report = _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.Report;
            // The report's data set is fetched once per grid load, with 60000 passed as the last
            // argument. Only NativeSql reports use it, to read column types.
            var reportDataSet = AlfaUtils.GetReportDataSet(Cntx, report, 60000);
            var reportPropDisplayOption = _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.ReportDisplayOption;

            for (var rowIndex = 0; rowIndex < _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.MappingTable.Rows.Count; rowIndex++)
            {
                var currentData = _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.MappingTable.Rows[rowIndex];
                var isRowEditable = _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.IsMappingTableEditable;
                // Status icons appear only in edit mode and only for entries whose IsSavedToDB is
                // true, which is set for entries loaded from the scheme.
                var showFieldIntegrationStatusIcons = _isPrimaryTableEditOn && _currentEntryExecutionInstructions.IsSavedToDB;
                LoadPrimaryTableDataFromDictionary(rowIndex, currentData, view, presentationDataSet, report, reportDataSet, reportPropDisplayOption, isRowEditable, showFieldIntegrationStatusIcons);
            }
        }

        /// <summary>
        /// Adds one grid row for one mapping row. Each row gets reference (999, -n), where n is the
        /// data set's count after the add, so rows get -1, -2, -3 and so on; RemoveField finds rows
        /// by these references. Rows with an empty field id get a brown-on-white name cell. Rows
        /// whose create and update flags are both not "M" are put in category "Optional".
        /// </summary>
        private void LoadPrimaryTableDataFromDictionary(int rowIndex, ExportMappingTableRow row, IAlfaView view, AlfaDataSet presentationDataSet, AlfaReport report, AlfaDataSet reportDataSet, string reportPropDisplayOption, bool isRowEditable, bool showFieldIntegrationStatusIcons)
        {
            var PODataSetRow = presentationDataSet.AddEmptyRow();
            PODataSetRow.Reference = new AlfaReference(999, -presentationDataSet.Count);
            PODataSetRow.IsEnabled = isRowEditable;
            PODataSetRow.IsSelectable = isRowEditable;

            PODataSetRow.Values[ISSUE_FIELD_ID_COLUMN_INDEX].Set(row.FieldId);
            if (string.IsNullOrEmpty(row.FieldId))
            {
                PODataSetRow.CreateCellInfo(ISSUE_FIELD_NAME_COLUMN_INDEX, Color.Brown, Color.White);
                PODataSetRow.Values[ISSUE_FIELD_NAME_COLUMN_INDEX].Set(row.FieldName);
            }
            else
            {
                PODataSetRow.Values[ISSUE_FIELD_NAME_COLUMN_INDEX].Set(row.FieldName);
            }
            PODataSetRow.Values[ISSUE_FIELD_TYPE_COLUMN_INDEX].Set(row.FieldDataTypeCaption);
            PODataSetRow.Values[REQUIRED_FOR_CREATE_COLUMN_INDEX].Set(row.RequiredForCreate);
            PODataSetRow.Values[REQUIRED_FOR_UPDATE_COLUMN_INDEX].Set(row.RequiredForUpdate);

            if (showFieldIntegrationStatusIcons)
            {
                // The icon is placed by rowIndex on the data set. This matches the new row only
                // because the data set starts empty and rows are added in table order from index
                // 0.
                presentationDataSet.CreateCellInfo(rowIndex, ISSUE_FIELD_NAME_COLUMN_INDEX, AlfaDataSetColSubType.Icon).Data = GetAlfaIconText(row.FieldIntegrationStatus);
            }

            if (!row.RequiredForCreate.Equals("M") && !row.RequiredForUpdate.Equals("M"))
            {
                PODataSetRow.Category = "Optional";
            }

            //Report columns are not to be displayed for Unknown data types or empty compatible Briritor data types
            if (row.FieldDataTypeCaption.Equals(ExtensionsTr.Tr(Constants.Unknown)))
            {
                // Unknown types get a can't-export message, and types with no compatible Briritor
                // types get a use-a-secondary-report message. IsValidReportColumnName later
                // rejects both texts so they are never stored as mappings.
                PODataSetRow.Values[REPORT_COLUMN_NAME_COLUMN_INDEX].Set(ExtensionsTr.Tr(Constants.Messages.Info.FieldCannotBeExported));
            }
            else if (string.IsNullOrEmpty(row.CompatibleBriritorDataTypes))
            {
                PODataSetRow.Values[REPORT_COLUMN_NAME_COLUMN_INDEX].Set(ExtensionsTr.Tr(Constants.Messages.Info.SetFieldUsingSecondaryReport));
            }
            else
            {
                var compatibleAlfaReportColsDs = GetCompatibleReportColumns(view, row, report, reportDataSet, reportPropDisplayOption);
                if (compatibleAlfaReportColsDs.Rows.Count == 0)
                {
                    PODataSetRow.Values[REPORT_COLUMN_NAME_COLUMN_INDEX].Set(ExtensionsTr.Tr(Constants.Messages.Info.NoCompatibleReportColumnsFound));
                }
                else
                {
                    // Only editable rows get a drop-down of compatible columns. A locked row shows
                    // the stored mapping as plain text.
                    if (isRowEditable)
                    {
                        PODataSetRow.CreateCellInfo(REPORT_COLUMN_NAME_COLUMN_INDEX, compatibleAlfaReportColsDs);
                    }

                    if (!string.IsNullOrEmpty(row.BriritorReportColumnName))
                    {
                        PODataSetRow.Values[REPORT_COLUMN_NAME_COLUMN_INDEX].Set(row.BriritorReportColumnName);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a status to the icon name used in the grid and the legend. Any status without a
        /// case gives an empty string.
        /// </summary>
        private string GetAlfaIconText(FieldIntegrationStatus status)
        {
            var iconText = string.Empty;
            switch (status)
            {
                case FieldIntegrationStatus.ItemAddedExternal:
                    iconText = "ItemAddedNewly";
                    break;
                case FieldIntegrationStatus.ItemRemovedExternal:
                    iconText = "ItemRemoved";
                    break;
                case FieldIntegrationStatus.ItemChangedExternal:
                    iconText = "ItemChangedExternal";
                    break;
                case FieldIntegrationStatus.ItemUnchanged:
                    iconText = "ItemUnchanged";
                    break;
            }

            return iconText;
        }

        /// <summary>
        /// Only Query and NativeSql reports offer columns; any other type gives an empty list.
        /// Query reports are matched through their parsed show properties, and NativeSql reports
        /// through the column types of the report's data set.
        /// </summary>
        private AlfaDataSet GetCompatibleReportColumns(IAlfaView view, ExportMappingTableRow row, AlfaReport report, AlfaDataSet reportDataSet, string reportPropDisplayOption)
        {
            if (string.IsNullOrEmpty(row.CompatibleBriritorDataTypes))
            {
                return new AlfaDataSet();
            }

            var selectedAlfaReport = report;
            if (selectedAlfaReport.Type != AlfaReport.Types.NativeSql && selectedAlfaReport.Type != AlfaReport.Types.Query)
            {
                return Cntx.CreateStringDataSet(new AlfaStrArray());
            }

            AlfaDataSet compatibleAlfaReportColsDS = null;
            if (selectedAlfaReport.Type == AlfaReport.Types.Query)
            {
                compatibleAlfaReportColsDS = GetReportColumnsForAQLReport(row.CompatibleBriritorDataTypes, reportPropDisplayOption, selectedAlfaReport);
            }
            else if (selectedAlfaReport.Type == AlfaReport.Types.NativeSql)
            {
                compatibleAlfaReportColsDS = GetReportColumnsForSQLReport(row.CompatibleBriritorDataTypes, reportPropDisplayOption, reportDataSet);
            }

            return compatibleAlfaReportColsDS;
        }

        private string GetReportPropertiesDisplayOption(IAlfaView view, string controlName)
        {
            var reportPropDisplayOption = string.Empty;
            var reportPropsDisplayOptionsCtrl = view.FindControl(controlName);
            var reportPropsDisplayOptionsDs = reportPropsDisplayOptionsCtrl.DataSet;

            for (int i = 0; i < reportPropsDisplayOptionsCtrl.DataSet.Rows.Count; i++)
            {
                if (reportPropsDisplayOptionsCtrl.DataSet.Rows[i].IsSelected)
                {
                    reportPropDisplayOption = reportPropsDisplayOptionsCtrl.DataSet.GetString(i, "Name");
                    break;
                }
            }

            return reportPropDisplayOption;
        }

        /// <summary>
        /// The query is parsed from the report's NativeSql text. The two data set calls differ only
        /// in their second flag, which is chosen by whether the display option text contains the
        /// translated Lexicographic constant.
        /// </summary>
        private AlfaDataSet GetReportColumnsForAQLReport(string fieldCompatibleAlfaDataTypes, string selectedReportPropertiesDisplayOption, AlfaReport selectedAlfaReport)
        {
            var sqlQuery = AlfaSqlParser.GetParser(selectedAlfaReport.NativeSql, Cntx.ModelSource).CreateQuery(selectedAlfaReport.NativeSql);
            var colNames = GetReportColumnsForAQLReport(selectedReportPropertiesDisplayOption, sqlQuery, fieldCompatibleAlfaDataTypes);

            if (selectedReportPropertiesDisplayOption.Contains(ExtensionsTr.Tr(Constants.Lexicographic)))
            {
                return Cntx.CreateStringDataSet(colNames, true, true, false);
            }

            return Cntx.CreateStringDataSet(colNames, false, true, false);
        }

        /// <summary>
        /// For NativeSql reports, the flag depends on an exact match with the translated "Sort
        /// Report Columns with Lexicographic Sorting" option.
        /// </summary>
        private AlfaDataSet GetReportColumnsForSQLReport(string fieldCompatibleAlfaDataTypes, string selectedReportPropertiesDisplayOption, AlfaDataSet selectedAlfaReportDataSet)
        {
            AlfaStrArray colNames = GetReportColumnsForSQLReport(selectedAlfaReportDataSet, fieldCompatibleAlfaDataTypes);

            if (selectedReportPropertiesDisplayOption.Equals(ExtensionsTr.Tr("Sort Report Columns with Lexicographic Sorting")))
            {
                return Cntx.CreateStringDataSet(colNames, true, true, false);
            }

            return Cntx.CreateStringDataSet(colNames, false, true, false);
        }

        /// <summary>
        /// Collects the name of each shown property whose value type appears in the comma-separated
        /// compatible list. A property the model cannot resolve counts as String.
        /// </summary>
        private AlfaStrArray GetReportColumnsForAQLReport(string selectedReportPropertiesDisplayOption, AlfaSqlQuery query, string fieldCompatibleTypes)
        {
            var colNames = new AlfaStrArray();

            foreach (AlfaQueryProperty showProperty in query.ShowProperties)
            {
                // The flag is cleared on the freshly parsed query object only. The report's query
                // text is not changed here.
                showProperty.ShowAsIcon = false;

                var property = showProperty.GetProperty(Cntx.ModelSource);
                var propertyValueType = AlfaValueType.String;
                if (property != null) propertyValueType = property.Type;

                var valueType = propertyValueType.ToString();
                var rptColName = string.Empty;

                // CompatibleBriritorDataTypes is a comma-separated list of value type names. For
                // example, "String,Text" matches columns of either type.
                if (fieldCompatibleTypes.Split(',').Contains(valueType))
                {
                    rptColName = GetRerportColumnName(selectedReportPropertiesDisplayOption, showProperty);
                    colNames.Add(rptColName);
                }
            }

            return colNames;
        }

        /// <summary>
        /// Both "Sort Property Columns ..." options always use ClassName.Name. Other options use
        /// ShowName when present. Example: property Name of class Task shown as "Title" gives
        /// "Task.Name" under a property-column option and "Title" otherwise.
        /// </summary>
        private string GetRerportColumnName(string selectedReportPropertiesDisplayOption, AlfaQueryProperty queryProp)
        {
            var rptColName = string.Empty;

            if (selectedReportPropertiesDisplayOption.Equals(ExtensionsTr.Tr("Sort Property Columns with Lexicographic Sorting")) ||
                selectedReportPropertiesDisplayOption.Equals(ExtensionsTr.Tr("Sort Property Columns as Defined in Report")))
            {
                rptColName = (queryProp.ClassName + "." + queryProp.Name);
            }
            else if (!string.IsNullOrEmpty(queryProp.ShowName))
            {
                rptColName = queryProp.ShowName;
            }
            else
            {
                rptColName = (queryProp.ClassName + "." + queryProp.Name);
            }

            return rptColName;
        }

        private AlfaStrArray GetReportColumnsForSQLReport(AlfaDataSet ds, string fieldCompatibleTypes)
        {
            var colNames = new AlfaStrArray();

            // When the whole compatible list equals the Reference caption, StringArray, DateArray
            // or Text, it is replaced by the String caption before matching. A combined list such
            // as "String,Text" does not equal any of these and is matched as it is.
            if (fieldCompatibleTypes.Equals(Constants.SupportedJiraIssueFieldTypeCaptions.Reference) || fieldCompatibleTypes.Equals(AlfaValueType.StringArray.ToString()) ||
                fieldCompatibleTypes.Equals(AlfaValueType.DateArray.ToString()) || fieldCompatibleTypes.Equals(AlfaValueType.Text.ToString()))
            {
                fieldCompatibleTypes = Constants.SupportedJiraIssueFieldTypeCaptions.String;
            }

            // Each column of the report data set is kept when its type name is one of the
            // comma-separated compatible types. Names are kept in column order.
            for (int colIndex = 0; colIndex < ds.Columns.Count; colIndex++)
            {
                var reportColDataType = ds.GetColumnType(colIndex);
                if (fieldCompatibleTypes.Split(',').Contains(reportColDataType.ToString()))
                {
                    colNames.Add(ds.Columns[colIndex]);
                }
            }

            return colNames;
        }

        /// <summary>
        /// Runs when a secondary report is picked. The previous report's grid is saved first, and
        /// an export info is created or aligned for the new one. The display-option combo is then
        /// enabled to match the info's editability, and the pick is recorded as current.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void LoadSelectedSecondaryReportInfo(IAlfaView view, IAlfaControl ctrl)
        {
            ResetProcessingMessageControl(view, ProcessingMessageControl);

            var selectedSecondaryReportName = Cntx.GetStrValue(view.BaseReference, "SecondaryBriritorExportReport");
            if (string.IsNullOrEmpty(selectedSecondaryReportName))
            {
                return;
            }

            PrepareForNewSecondaryReport(view);

            // The lookup uses ctrl.Data, which is expected to name the same report as the
            // "SecondaryBriritorExportReport" property checked above.
            var secondaryReportExportInfo = _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo.SingleOrDefault(x => x.ReportName.Equals(ctrl.Data));
            var reportPropDisplayOptions = view.FindControl("cmbSecondaryReportPropertiesDisplayOption");
            reportPropDisplayOptions.Enabled = secondaryReportExportInfo.IsMappingTableEditable;

            if (IsShowAsIconSet(secondaryReportExportInfo.Report))
            {
                view.CurrentSubmitMessage.SetInfo(ExtensionsTr.Tr(Constants.Messages.Info.ShowAsIconSetInReport));
            }

            // Recording the pick last means the next switch or save writes the grid back into this
            // report's mapping table.
            _currentSecondaryReportSelected = selectedSecondaryReportName;
        }

        /// <summary>
        /// Ensures the picked secondary report has an export info whose table matches the current
        /// primary table. A new info gets the default display option (the first for NativeSql, the
        /// third otherwise) and a table derived from the primary. An existing info gets its table
        /// regenerated from the primary and its old table.
        /// </summary>
        private void PrepareForNewSecondaryReport(IAlfaView view)
        {
            //Release from previous state if any	
            SaveSecondaryReportMapping(view, _currentSecondaryReportSelected);

            var selectedSecondaryReports = Cntx.GetStrArrayValue(view.BaseReference, "SecondaryBriritorExportReports");

            var secondaryReportName = Cntx.GetStrValue(view.BaseReference, "SecondaryBriritorExportReport");

            var secondaryBriritorReport = Cntx.ModelSource.ReportManager.GetReport(secondaryReportName);
            var secondaryReportExportInfo = _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo.SingleOrDefault(x => x.ReportName.Equals(secondaryReportName));

            if (secondaryReportExportInfo == null)
            {
                // Called with an empty value, the helper picks the default option and also writes
                // it to "SecondaryReportDisplayOption".
                var defaultSelectedDispOption = GetReportPropertyDisplayOptionsDataSet(view, "SecondaryBriritorExportReport", "SecondaryReportDisplayOption", string.Empty);
                var secondaryReportDisplayOption = string.Empty;

                if (secondaryBriritorReport.Type == AlfaReport.Types.NativeSql)
                {
                    secondaryReportDisplayOption = defaultSelectedDispOption.GetString(0, "Name");
                }
                else
                {
                    secondaryReportDisplayOption = defaultSelectedDispOption.GetString(2, "Name");
                }

                secondaryReportExportInfo = CreateNewSecondaryReportExportInfo(secondaryReportName, secondaryReportDisplayOption, secondaryBriritorReport);
                return;
            }

            // The business object combines the current primary table with the stored secondary
            // table, so fields changed on the primary side show up in the secondary grid.
            var mappingTb = _handler.GetSecondaryMappingTableForEdit(_currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.MappingTable, secondaryReportExportInfo.MappingTable);
            secondaryReportExportInfo.MappingTable = mappingTb;
        }

        /// <summary>
        /// Copies the secondary grid's choices into the named report's mapping table. It does
        /// nothing when no report was current or the grid has no data set.
        /// </summary>
        private void SaveSecondaryReportMapping(IAlfaView view, string reportName)
        {
            if (string.IsNullOrEmpty(reportName))
            {
                return;
            }

            var secondaryMappingTableDataSet = view.GetControlDataSet("pstSecondaryMappingTable");
            if (secondaryMappingTableDataSet == null)
            {
                return;
            }

            var secondaryReportExportInfo = _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo.SingleOrDefault(x => x.ReportName.Equals(reportName));
            SetMappedValues(secondaryMappingTableDataSet, secondaryReportExportInfo.MappingTable);
        }

        /// <summary>
        /// The new info is added to the current instructions right away, so later lookups by report
        /// name find it. IsMappingTableEditable is left at its default value.
        /// </summary>
        private BriritorReportExportInfo CreateNewSecondaryReportExportInfo(string secondaryReportName, string reportDisplayOption, AlfaReport secondaryBriritorReport)
        {
            var mappingTable = _handler.GetSecondaryMappingTable(_currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.MappingTable);

            var secondaryReportExportInfo = new BriritorReportExportInfo
            {
                ReportName = secondaryReportName,
                Report = secondaryBriritorReport,
                ReportDisplayOption = reportDisplayOption,
                MappingTable = mappingTable
            };

            _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo.Add(secondaryReportExportInfo);
            return secondaryReportExportInfo;
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnSecondaryReportDisplayOptionChanged(IAlfaView view, IAlfaControl ctrl)
        {
            ResetProcessingMessageControl(view, ProcessingMessageControl2);

            // Single throws unless exactly one info matches, so this needs
            // LoadSelectedSecondaryReportInfo to have run for the current report.
            var secondaryReportExportInfo = _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo.Single(x => x.ReportName.Equals(_currentSecondaryReportSelected));
            secondaryReportExportInfo.ReportDisplayOption = ctrl.Data;
        }

        /// <summary>
        /// Unlocks the picked secondary report's table and display option and marks changes as
        /// unsaved. The report object is re-read by name so the grid can load its data.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void EditSecondaryReportMapping(IAlfaView view, IAlfaControl ctrl)
        {
            ResetProcessingMessageControl(view, ProcessingMessageControl2);

            var secondaryReportSelected = Cntx.GetStrValue(view.BaseReference, "SecondaryBriritorExportReport");

            if (string.IsNullOrEmpty(secondaryReportSelected))
            {
                return;
            }

            var reportExportInfo = _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo.SingleOrDefault(x => x.ReportName.Equals(secondaryReportSelected));
            reportExportInfo.IsMappingTableEditable = true;
            reportExportInfo.Report = Cntx.ModelSource.ReportManager.GetReport(secondaryReportSelected);

            var reportPropDisplayOptions = view.FindControl("cmbSecondaryReportPropertiesDisplayOption");
            reportPropDisplayOptions.Enabled = true;

            _unsavedChanges = true;
        }

        /// <summary>
        /// Rebuilds the secondary grid for the picked report. It returns without touching the grid
        /// when no report or display option is set, or when the report has no export info yet. The
        /// display option is read from the combo box, while the rows use the display option stored
        /// in the info.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void LoadSecondaryMappingTableData(AlfaPresentationDataSet presentationObject)
        {
            var selectedSecondaryReportName = Cntx.GetStrValue(presentationObject.View.BaseReference, "SecondaryBriritorExportReport");
            var reportDispOption = presentationObject.View.GetControlValue("cmbSecondaryReportPropertiesDisplayOption");

            if (string.IsNullOrEmpty(selectedSecondaryReportName) || string.IsNullOrEmpty(reportDispOption))
            {
                return;
            }

            if (_currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo.Count == 0)
            {
                return;
            }

            var currentSecondaryReportExportInfo = _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo.SingleOrDefault(x => x.ReportName.Equals(selectedSecondaryReportName));

            if (currentSecondaryReportExportInfo == null)
            {
                return;
            }

            var dataSet = new AlfaDataSet();
            CreateSecondaryMappingTableStructure(dataSet);
            LoadSecondaryTableData(presentationObject.View, dataSet, currentSecondaryReportExportInfo);

            presentationObject.DataSet = dataSet;
        }

        private void CreateSecondaryMappingTableStructure(AlfaDataSet presentationDataSet)
        {
            presentationDataSet.AddColumn(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.IssueFieldID), AlfaValueType.String);
            presentationDataSet.AddColumn(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.IssueFieldName), AlfaValueType.String, true);
            presentationDataSet.AddColumn(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.IssueFieldType), AlfaValueType.String);
            presentationDataSet.AddColumn(Constants.ExportMappingTableColumns.RequiredForIssueCreate, AlfaValueType.String);
            presentationDataSet.AddColumn(Constants.ExportMappingTableColumns.RequiredForIssueUpdate, AlfaValueType.String);
            presentationDataSet.AddColumn(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.ReportColumnName), AlfaValueType.String);

            presentationDataSet.Info = new AlfaDataSetInfo();
            // The id column is hidden but still present, because SetMappedValues matches grid rows
            // to mapping rows by id and name.
            presentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.IssueFieldID), ISSUE_FIELD_ID_COLUMN_INDEX).IsVisible = false;
            presentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.IssueFieldName), ISSUE_FIELD_NAME_COLUMN_INDEX);
            presentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.IssueFieldType), ISSUE_FIELD_TYPE_COLUMN_INDEX, 30);
            presentationDataSet.Info.CreateColInfo(Constants.ExportMappingTableColumns.RequiredForIssueCreate, REQUIRED_FOR_CREATE_COLUMN_INDEX, 5);
            presentationDataSet.Info.CreateColInfo(Constants.ExportMappingTableColumns.RequiredForIssueUpdate, REQUIRED_FOR_UPDATE_COLUMN_INDEX, 5);
            presentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(Constants.ExportMappingTableColumns.ReportColumnName), REPORT_COLUMN_NAME_COLUMN_INDEX, 50);
        }

        private void LoadSecondaryTableData(IAlfaView view, AlfaDataSet presentationDataSet, BriritorReportExportInfo secondaryReportExportInfo)
        {
            // The report data is fetched once per grid load, with the same 60000 argument as the
            // primary grid.
            var reportDataSet = AlfaUtils.GetReportDataSet(Cntx, secondaryReportExportInfo.Report, 60000);

            foreach (var currentData in secondaryReportExportInfo.MappingTable.Rows)
            {
                var isRowEditable = secondaryReportExportInfo.IsMappingTableEditable;
                LoadSecondaryTableDataFromDictionary(currentData, view, presentationDataSet, secondaryReportExportInfo.Report, reportDataSet, secondaryReportExportInfo.ReportDisplayOption, isRowEditable);
            }
        }

        /// <summary>
        /// Same as the primary row builder, but without the colored empty-id cells, status icons,
        /// Optional category or type messages. Rows without compatible types get an empty column
        /// list and so show the no-compatible-columns text.
        /// </summary>
        private void LoadSecondaryTableDataFromDictionary(ExportMappingTableRow row, IAlfaView view, AlfaDataSet presentationDataSet, AlfaReport report, AlfaDataSet reportDataSet, string reportPropDisplayOption, bool isRowEditable)
        {
            var PODataSetRow = presentationDataSet.AddEmptyRow();
            PODataSetRow.Reference = new AlfaReference(999, -presentationDataSet.Count);
            PODataSetRow.IsEnabled = isRowEditable;
            PODataSetRow.IsSelectable = isRowEditable;

            PODataSetRow.Values[ISSUE_FIELD_ID_COLUMN_INDEX].Set(row.FieldId);
            PODataSetRow.Values[ISSUE_FIELD_NAME_COLUMN_INDEX].Set(row.FieldName);
            PODataSetRow.Values[ISSUE_FIELD_TYPE_COLUMN_INDEX].Set(row.FieldDataTypeCaption);
            PODataSetRow.Values[REQUIRED_FOR_CREATE_COLUMN_INDEX].Set(row.RequiredForCreate);
            PODataSetRow.Values[REQUIRED_FOR_UPDATE_COLUMN_INDEX].Set(row.RequiredForUpdate);

            var reportColumnsDataSet = GetCompatibleReportColumns(view, row, report, reportDataSet, reportPropDisplayOption);
            if (reportColumnsDataSet.Rows.Count == 0)
            {
                PODataSetRow.Values[REPORT_COLUMN_NAME_COLUMN_INDEX].Set(ExtensionsTr.Tr(Constants.Messages.Info.NoCompatibleReportColumnsFound));
            }
            else
            {
                if (isRowEditable)
                {
                    PODataSetRow.CreateCellInfo(REPORT_COLUMN_NAME_COLUMN_INDEX, reportColumnsDataSet);
                }

                if (!string.IsNullOrEmpty(row.BriritorReportColumnName))
                {
                    PODataSetRow.Values[REPORT_COLUMN_NAME_COLUMN_INDEX].Set(row.BriritorReportColumnName);
                }
            }
        }

        /// <summary>
        /// Loads the entry picked in the list. During an unsaved edit, it writes the current entry
        /// back to "EditExportEntry" and stops. With nothing picked, it resets to a blank new
        /// entry. Otherwise it reconnects, reads the schema from a sample issue, refreshes the
        /// remaining fields and fills the controls. The entry then counts as saved, so the next
        /// grid load does not rebuild it.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void LoadSelectedExportEntryInfo(IAlfaView view, IAlfaControl ctrl)
        {
            ResetProcessingMessageControl(view, ProcessingMessageControl);

            //Edit button is pressed without saving previously made changes
            if (_unsavedChanges)
            {
                Cntx.PutValue(view.BaseReference, "EditExportEntry", _currentExportEntrySelected);
                view.CurrentSubmitMessage.SetInfo(ExtensionsTr.Tr(Constants.Messages.Error.EditInProgress));
                return;
            }

            var selectedEntryName = view.GetControlValue("rbgExportEntries");

            if (string.IsNullOrEmpty(selectedEntryName))
            {
                // With no entry picked, fresh instructions and empty field lists make the next
                // grid load start a brand-new entry.
                _currentEntryExecutionInstructions = new ExportEntryExecutionInstructions();
                _fieldsMetaForRemainingIssueFields = new List<IssueFieldMeta>();
                _selectedAdditionalFieldsMeta = new List<IssueFieldMeta>();

                LoadEntryDataInControls(view);

                _isSavedEntry = false;
                _isCreateNewEntry = true;
                return;
            }

            Cntx.PutValue(view.BaseReference, "EditExportEntry", selectedEntryName);

            try
            {
                PrepareAssistantForExistingExportEntry(view);
            }
            catch (IntegrationException ex)
            {
                _hasExceptionBeenThrown = true;
                // ShowAssistantMessage sets _hasExceptionBeenThrown, so the failure also blocks
                // OnExitView.
                ShowAssistantMessage(view, ProcessingMessageControl, ex.GetErrorMessageIncludingResponse(), MessageType.Error);
                return;
            }

            var project = _currentEntryExecutionInstructions.ProjectName;
            var issueType = _currentEntryExecutionInstructions.IssueTypeName;
            var sampleIssue = _handler.GetSampleIssue(project, issueType);

            if (sampleIssue.Id == null)
            {
                ShowProcessingMessage(ProcessingMessageControl, string.Format(ExtensionsTr.Tr(Constants.Messages.Error.SampleIssueForSchemaRetrievalNotFound), project, issueType), view, MessageType.Error);
                return;
            }

            ResetRemainingFieldsMeta(project, issueType, sampleIssue.Id, _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.MappingTable);

            LoadEntryDataInControls(view);

            _currentExportEntrySelected = selectedEntryName;
            _isSavedEntry = true;
            _isCreateNewEntry = false;
        }

        /// <summary>
        /// Copies the current instructions into the view properties the combo boxes read. The six
        /// controls are locked whenever an entry name is shown. The secondary report list is
        /// rebuilt from the stored infos, with no report picked.
        /// </summary>
        private void LoadEntryDataInControls(IAlfaView view)
        {
            var newEntry = view.GetControlValue("rbgExportEntries");
            Cntx.PutValue(view.BaseReference, "NewExportEntry", newEntry);

            Cntx.PutValue(view.BaseReference, "DataConnection", _currentEntryExecutionInstructions.DataConnection);
            Cntx.PutValue(view.BaseReference, "Project", _currentEntryExecutionInstructions.ProjectName);
            Cntx.PutValue(view.BaseReference, "IssueType", _currentEntryExecutionInstructions.IssueTypeName);
            Cntx.PutValue(view.BaseReference, "PrimaryBriritorExportReport", _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.ReportName);
            Cntx.PutValue(view.BaseReference, "PrimaryReportDisplayOption", _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.ReportDisplayOption);

            var entryNameCtrl = view.FindControl("txtExportEntryName");
            var dcCtrl = view.FindControl("cmbDataConnection");
            var projectCtrl = view.FindControl("cmbProject");
            var issueTypeCtrl = view.FindControl("cmbIssueType");
            var primaryReportCtrl = view.FindControl("cmbPrimaryExportReport");
            var primaryReportPropDisplayOptions = view.FindControl("cmbPrimaryReportPropertiesDisplayOption");

            if (string.IsNullOrEmpty(newEntry))
            {
                entryNameCtrl.Enabled = true;
                dcCtrl.Enabled = true;
                projectCtrl.Enabled = true;
                issueTypeCtrl.Enabled = true;
                primaryReportCtrl.Enabled = true;
                primaryReportPropDisplayOptions.Enabled = true;
            }
            else
            {
                entryNameCtrl.Enabled = false;
                dcCtrl.Enabled = false;
                projectCtrl.Enabled = false;
                issueTypeCtrl.Enabled = false;
                primaryReportCtrl.Enabled = false;
                primaryReportPropDisplayOptions.Enabled = false;
            }

            var secondaryReportNames = _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo.Select(x => x.ReportName);
            Cntx.PutValue(view.BaseReference, "SecondaryBriritorExportReports", new AlfaStrArray(secondaryReportNames.ToList()));
            
            Cntx.PutValue(view.BaseReference, "SecondaryBriritorExportReport", string.Empty);
            Cntx.PutValue(view.BaseReference, "SecondaryReportDisplayOption", string.Empty);
            _currentSecondaryReportSelected = string.Empty;
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void EditExportEntry(IAlfaView view, IAlfaControl ctrl)
        {
            ResetProcessingMessageControl(view, ProcessingMessageControl);

            //Edit button is pressed without saving previously made changes
            if (_unsavedChanges)
            {
                // This refusal goes to ErrorState, while AddNewEntry and
                // LoadSelectedExportEntryInfo use the submit message.
                view.ErrorState.SetError(ExtensionsTr.Tr(Constants.Messages.Error.EditInProgress));
                return;
            }

            var selectedEntryName = view.GetControlValue("rbgExportEntries");
            if (string.IsNullOrEmpty(selectedEntryName))
            {
                return;
            }

            // Editing unlocks the primary table and re-reads the report by its stored name. This
            // also covers entries read from JSON, which start with only a report name.
            _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.IsMappingTableEditable = true;
            _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.Report = Cntx.ModelSource.ReportManager.GetReport(_currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.ReportName);

            var entryNameCtrl = view.FindControl("txtExportEntryName");
            var dcCtrl = view.FindControl("cmbDataConnection");
            var projectCtrl = view.FindControl("cmbProject");
            var issueTypeCtrl = view.FindControl("cmbIssueType");
            var primaryReportCtrl = view.FindControl("cmbPrimaryExportReport");
            var primaryReportPropDisplayOptions = view.FindControl("cmbPrimaryReportPropertiesDisplayOption");

            entryNameCtrl.Enabled = true;
            dcCtrl.Enabled = true;
            projectCtrl.Enabled = true;
            issueTypeCtrl.Enabled = true;
            primaryReportCtrl.Enabled = true;
            primaryReportPropDisplayOptions.Enabled = true;

            // _isPrimaryTableEditOn makes the next grid load compare the stored table with the
            // live schema, and _isReloadTable refreshes the remaining fields.
            _unsavedChanges = true;
            _isPrimaryTableEditOn = true;
            _isReloadTable = true;
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void SaveExportEntry(IAlfaView view, IAlfaControl ctrl)
        {
            if (!_unsavedChanges)
            {
                return;
            }

            // A button whose name contains "2" is the tab-two save. It reads "txtExportEntryName2"
            // and reports in the second message area.
            if (!ctrl.Name.Contains("2"))
            {
                ResetProcessingMessageControl(view, ProcessingMessageControl);

                if (SaveExportEntry(view))
                {
                    ShowProcessingMessage(ProcessingMessageControl, ExtensionsTr.Tr(Constants.Messages.Info.ExportEntrySavedSuccessfully), view, MessageType.Info);
                }
            }
            else
            {
                ResetProcessingMessageControl(view, ProcessingMessageControl2);
                if (SaveExportEntry2(view))
                {
                    ShowProcessingMessage(ProcessingMessageControl2, ExtensionsTr.Tr(Constants.Messages.Info.ExportEntrySavedSuccessfully2), view, MessageType.Info);
                }
            }
        }

        /// <summary>
        /// After a tab-one save, edit mode ends, the flags mark the entry as saved, the name box is
        /// locked and every mapping table becomes read-only.
        /// </summary>
        private bool SaveExportEntry(IAlfaView view)
        {
            var exportEntryName = view.GetControlValue("txtExportEntryName");
            var isSuccess = SaveExportEntry(view, exportEntryName);
            if (!isSuccess) return isSuccess;

            _isPrimaryTableEditOn = false;
            SetFlags(view);
            DisableTab1Controls(view);
            DisableAllMappingTables();

            return true;
        }

        /// <summary>
        /// A tab-two save does not end primary edit mode. It locks only the tab-two name box and
        /// display-option combo.
        /// </summary>
        private bool SaveExportEntry2(IAlfaView view)
        {
            var exportEntryName = view.GetControlValue("txtExportEntryName2");
            var isSuccess = SaveExportEntry(view, exportEntryName);
            if (!isSuccess) return isSuccess;

            SetFlags(view);
            DisableTab2Controls(view);

            return true;
        }

        /// <summary>
        /// The name must be set. A new entry must have a unique name and combination, while a saved
        /// entry only needs a unique combination. The details are then stored and all tables
        /// locked.
        /// </summary>
        private bool SaveExportEntry(IAlfaView view, string exportEntryName)
        {
            if (string.IsNullOrEmpty(exportEntryName))
            {
                view.ErrorState.SetError(ExtensionsTr.Tr(Constants.Messages.Error.NoEntryName));
                return false;
            }

            if (!_isSavedEntry)
            {
                if (!ValidateNewEntry(view, exportEntryName))
                {
                    return false;
                }
            }
            else
            {
                if (!ValidateExistingEntry(view, exportEntryName))
                {
                    return false;
                }
            }

            if (!SaveExportEntryDetails(view, exportEntryName))
            {
                return false;
            }

            DisableAllMappingTables();
            return true;
        }

        /// <summary>
        /// Both the name and the connection, project and issue type combination must be new. The
        /// combination is read from the view properties, not from the instructions.
        /// </summary>
        private bool ValidateNewEntry(IAlfaView view, string exportEntryName)
        {
            var dcName = Cntx.GetStrValue(view.BaseReference, "DataConnection");
            var projectName = Cntx.GetStrValue(view.BaseReference, "Project");
            var issueTypeName = Cntx.GetStrValue(view.BaseReference, "IssueType");

            if (_exportEntriesExecInstructions.ContainsKey(exportEntryName))
            {
                var entryNameError = ExtensionsTr.Translate("Entry name already exists. Please choose a different name.");
                view.ErrorState.SetError(entryNameError);
                return false;
            }

            var dcProjIssueTypeEntry = _exportEntriesExecInstructions.Values.SingleOrDefault(x => x.DataConnection.Equals(dcName) && x.ProjectName.Equals(projectName) && x.IssueTypeName.Equals(issueTypeName));
            if (dcProjIssueTypeEntry != null)
            {
                var duplicateExecInstructionsError = ExtensionsTr.Translate("An entry already exists for the selected Data Connection, Project Name and Issue Type combination.");
                view.ErrorState.SetError(duplicateExecInstructionsError);
                return false;
            }

            return true;
        }

        private bool ValidateExistingEntry(IAlfaView view, string exportEntryName)
        {
            var dcName = Cntx.GetStrValue(view.BaseReference, "DataConnection");
            var projectName = Cntx.GetStrValue(view.BaseReference, "Project");
            var issueTypeName = Cntx.GetStrValue(view.BaseReference, "IssueType");

            // The entry's own name is left out, so re-saving an entry does not clash with itself.
            // When nothing matches, the default pair has a null Value.
            var dcProjIssueTypeEntryPair = _exportEntriesExecInstructions.Where(x => !x.Key.Equals(exportEntryName)).SingleOrDefault(x => x.Value.DataConnection.Equals(dcName) && x.Value.ProjectName.Equals(projectName) && x.Value.IssueTypeName.Equals(issueTypeName));
            if (dcProjIssueTypeEntryPair.Value != null)
            {
                var duplicateExecInstructionsError = ExtensionsTr.Translate("An entry already exists for the selected Data Connection, Project Name and Issue Type combination.");
                view.ErrorState.SetError(duplicateExecInstructionsError);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false without setting an error when any of the five required instruction values
        /// is empty. Otherwise it saves the current secondary grid, removes the reports no longer
        /// picked, and saves the primary grid, in that order. It then adds the entry or replaces
        /// its dictionary value.
        /// </summary>
        private bool SaveExportEntryDetails(IAlfaView view, string exportEntryName)
        {
            if (string.IsNullOrEmpty(_currentEntryExecutionInstructions.DataConnection) ||
                string.IsNullOrEmpty(_currentEntryExecutionInstructions.ProjectName) ||
                string.IsNullOrEmpty(_currentEntryExecutionInstructions.IssueTypeName) ||
                string.IsNullOrEmpty(_currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.ReportName) ||
                string.IsNullOrEmpty(_currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.ReportDisplayOption))
            {
                return false;
            }

            SaveSecondaryReportMapping(view, _currentSecondaryReportSelected);
            RemoveUnselectedReports(view);
            SavePrimaryReportMapping(view);

            if (!_isSavedEntry)
            {
                _exportEntriesExecInstructions.Add(exportEntryName, _currentEntryExecutionInstructions);
            }
            else
            {
                // A non-empty fresh schema table exists only if edit mode fetched one. Its ids
                // then replace the entry's CurrentSchemaFieldIds.
                if (_newPrimaryMappingTable.Rows.Count > 0)
                {
                    var mappedFieldIds = _newPrimaryMappingTable.Rows.Where(x => !string.IsNullOrEmpty(x.FieldId)).Select(x => x.FieldId);
                    _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.CurrentSchemaFieldIds = mappedFieldIds.ToList();
                }

                _exportEntriesExecInstructions[exportEntryName] = _currentEntryExecutionInstructions;
            }

            return true;
        }

        private void RemoveUnselectedReports(IAlfaView view)
        {
            var selectedReportNames = Cntx.GetStrArrayValue(view.BaseReference, "SecondaryBriritorExportReports");

            // Names are collected first and removed in a second loop, because removing from a List
            // while enumerating it throws InvalidOperationException.
            var removedReportNames = new List<string>();
            foreach (var existingReportExportInfo in _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo)
            {
                if (!selectedReportNames.Contains(existingReportExportInfo.ReportName))
                {
                    removedReportNames.Add(existingReportExportInfo.ReportName);
                }
            }

            foreach (var removedReportName in removedReportNames)
            {
                var exportInfoToBeRemoved = _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo.SingleOrDefault(x => x.ReportName.Equals(removedReportName));
                _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo.Remove(exportInfoToBeRemoved);
            }
        }

        private void SavePrimaryReportMapping(IAlfaView view)
        {
            var primaryMappingTableDataSet = view.GetControlDataSet("pstPrimaryMappingTable");

            SetMappedValues(primaryMappingTableDataSet, _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.MappingTable);
        }

        /// <summary>
        /// Copies each grid row's report-column value into the mapping row with the same field id
        /// and name. Message texts are skipped, so a row showing "no compatible columns" keeps its
        /// earlier mapping. An empty cell passes the check and clears the stored mapping.
        /// </summary>
        private void SetMappedValues(AlfaDataSet mappingTableDataSet, ExportMappingTable mappingTable)
        {
            if (mappingTableDataSet == null) return;

            for (var rowCount = 0; rowCount < mappingTableDataSet.Rows.Count; rowCount++)
            {
                var selectedRowInPresentationGrid = mappingTableDataSet.Rows[rowCount];

                var mappedReportColumn = selectedRowInPresentationGrid.Values[REPORT_COLUMN_NAME_COLUMN_INDEX].ToString();
                if (IsValidReportColumnName(mappedReportColumn))
                {
                    var fieldId = selectedRowInPresentationGrid.Values[ISSUE_FIELD_ID_COLUMN_INDEX].ToString();
                    var fieldName = selectedRowInPresentationGrid.Values[ISSUE_FIELD_NAME_COLUMN_INDEX].ToString();
                    var rowInDict = mappingTable.Rows.Find(x => x.FieldId.Equals(fieldId) && x.FieldName.Equals(fieldName));
                    rowInDict.BriritorReportColumnName = mappedReportColumn;
                }
            }
        }

        /// <summary>
        /// Only the three message texts are rejected, and they are compared in translated form
        /// because that is what the grid holds. Any other text, including an empty one, counts as a
        /// column name.
        /// </summary>
        private bool IsValidReportColumnName(string mappedReportColumn)
        {
            // The comparison is with the translated message texts shown in the grid.
            if (mappedReportColumn.Equals(ExtensionsTr.Tr(Constants.Messages.Info.FieldCannotBeExported)) ||
                mappedReportColumn.Equals(ExtensionsTr.Tr(Constants.Messages.Info.NoCompatibleReportColumnsFound)) ||
                mappedReportColumn.Equals(ExtensionsTr.Tr(Constants.Messages.Info.SetFieldUsingSecondaryReport)))
            {
                return false;
            }

            return true;
        }

        private void SetFlags(IAlfaView view)
        {
            _unsavedChanges = false;
            _isSavedEntry = true;
        }

        private void DisableTab1Controls(IAlfaView view)
        {
            var entryNameCtrl = view.FindControl("txtExportEntryName");
            entryNameCtrl.Enabled = false;
            // The saved name becomes the current selection, so GetExportEntries reselects it in
            // the entries list.
            _currentExportEntrySelected = entryNameCtrl.Data;
        }

        private void DisableTab2Controls(IAlfaView view)
        {
            var entryNameCtrl = view.FindControl("txtExportEntryName2");
            var srcReportPropDisplayOptions = view.FindControl("cmbSecondaryReportPropertiesDisplayOption");
            entryNameCtrl.Enabled = false;
            srcReportPropDisplayOptions.Enabled = false;

            _currentExportEntrySelected = entryNameCtrl.Data;
        }

        private void DisableAllMappingTables()
        {
            // The primary table and every secondary table become read-only until EditExportEntry
            // or EditSecondaryReportMapping unlocks them.
            _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.IsMappingTableEditable = false;
            foreach (var secondaryReportInfo in _currentEntryExecutionInstructions.SecondaryBriritorReportsExportInfo)
            {
                secondaryReportInfo.IsMappingTableEditable = false;
            }
        }

        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public virtual void RemoveField(AlfaPresentationDataSet presentationObject, AlfaActionInfo info)
        {
            try
            {
                // The action's reference is one of the (999, -n) references assigned in
                // LoadPrimaryTableDataFromDictionary.
                var reference = info.Reference;
                var selectedRowInPresentationGrid = presentationObject.DataSet.Rows.FindRowByReference(reference);
                var fieldId = selectedRowInPresentationGrid.Values[ISSUE_FIELD_ID_COLUMN_INDEX].ToString();

                var fieldName = selectedRowInPresentationGrid.Values[ISSUE_FIELD_NAME_COLUMN_INDEX].ToString();

                // The row is found by field id and name, so rows that share an empty id are told
                // apart by name.
                var exportMappingTableRow = _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.MappingTable.Rows.Find(x => x.FieldId.Equals(fieldId) && x.FieldName.Equals(fieldName));
                _currentEntryExecutionInstructions.PrimaryBriritorReportExportInfo.MappingTable.Rows.Remove(exportMappingTableRow);

                // The next grid load recomputes the remaining-fields meta against the smaller
                // table and redraws the grid.
                _isReloadTable = true;
            }
            catch (IntegrationException ex)
            {
                presentationObject.View.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion
        #endregion OnButtonClick

        /// <inheritdoc />
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView view, bool bRes)
        {
            var saved = false;
            var finished = false;
            // When bRes is false, nothing is validated or written.
            if (!bRes) return; //Cancel was clicked

            // Any failure still flagged since the last message reset blocks finishing with a
            // generic error.
            if (_hasExceptionBeenThrown)
            {
                view.ErrorState.SetError(ExtensionsTr.Tr(Constants.Messages.Error.ErrorOccured));
                return;
            }

            ResetProcessingMessageControl(view, ProcessingMessageControl);
            ResetProcessingMessageControl(view, ProcessingMessageControl2);
            try
            {
                if (_unsavedChanges == true)
                {
                    view.ErrorState.SetError(ExtensionsTr.Translate("There are unsaved changes. Please save them before proceeding."));
                }
                else
                {
                    var hasError = false;
                    // Every entry in the dictionary is validated, including entries loaded from
                    // the scheme and never opened. All problems are shown in one message, each
                    // entry's block separated by blank lines.
                    var validationErrors = ValidateExportEntries();
                    if (validationErrors.Count > 0)
                    {
                        hasError = true;
                        var errorMessage = ExtensionsTr.Translate("Errors have been detected in some of the entries. Please correct them before proceeding.") + "\r\n\r\n";
                        errorMessage += string.Join("\r\n\r\n", validationErrors);
                        view.ErrorState.SetError(errorMessage);
                    }

                    if (!hasError)
                    {
                        try
                        {
                            //--------- TRANSACTION START------
                            Cntx.StartTransaction();
                            // Set right after StartTransaction, so the finally block ends only a
                            // transaction that was actually started.
                            saved = true;

                            CreateOrEditExportEntries();
                            SetExportSchemeProperties();
                            SaveChanges();
                            // finished becomes true only after all three steps succeed. Otherwise
                            // EndTransaction receives false. An IntegrationException still reaches
                            // the outer catch after the transaction has ended.
                            finished = true;

                            SetResultMessage(ExtensionsTr.Tr(Constants.Messages.Info.AdifAssistantLogoutMsg));
                        }
                        finally
                        {
                            //--------- TRANSACTION END------
                            if (saved == true)
                            {
                                Cntx.EndTransaction(finished);
                            }
                        }
                    }
                }
            }
            catch (IntegrationException ex)
            {
                _hasExceptionBeenThrown = true;
                view.ErrorState.SetError(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantImportEntriesCreationError), ex.GetErrorMessageIncludingResponse()));
            }
        }

        private List<string> ValidateExportEntries()
        {
            var validationErrors = new List<string>();

            foreach (var entryName in _exportEntriesExecInstructions.Keys)
            {
                var error = ValidateExportEntry(entryName, _exportEntriesExecInstructions[entryName]);
                if (!string.IsNullOrEmpty(error))
                {
                    validationErrors.Add(error);
                }
            }

            return validationErrors;
        }

        /// <summary>
        /// Returns an empty string when both tables are clean. Otherwise it returns "Entry Name :
        /// X" followed by each non-empty block, separated by blank lines.
        /// </summary>
        private string ValidateExportEntry(string entryName, ExportEntryExecutionInstructions exportEntryInstructions)
        {
            var message = string.Empty;
            var primaryMappingTableErrors = ValidatePrimaryMappingTable(entryName, exportEntryInstructions.PrimaryBriritorReportExportInfo);
            var secondaryMappingTableErrors = ValidateSecondaryMappingTables(entryName, exportEntryInstructions.SecondaryBriritorReportsExportInfo);

            if (!string.IsNullOrEmpty(primaryMappingTableErrors) || !string.IsNullOrEmpty(secondaryMappingTableErrors))
            {
                message = string.Format(ExtensionsTr.Translate("Entry Name : {0}"), entryName);
                if (!string.IsNullOrEmpty(primaryMappingTableErrors))
                {
                    message += "\r\n\r\n" + primaryMappingTableErrors;
                }

                if (!string.IsNullOrEmpty(secondaryMappingTableErrors))
                {
                    message += "\r\n\r\n" + secondaryMappingTableErrors;
                }
            }

            return message;
        }

        /// <summary>
        /// A primary row counts as unmapped when either its create or its update flag is "M" and no
        /// report column is set. Example: flags "M" and "" with no column add the field's name to
        /// the list.
        /// </summary>
        private string ValidatePrimaryMappingTable(string entryName, BriritorReportExportInfo primaryTableExportInfo)
        {
            var unmappedFields = new List<string>();
            foreach (var row in primaryTableExportInfo.MappingTable.Rows)
            {
                if ((row.RequiredForCreate.Equals("M") || row.RequiredForUpdate.Equals("M")) && string.IsNullOrEmpty(row.BriritorReportColumnName))
                {
                    unmappedFields.Add(row.FieldName);
                }
            }

            return GetFormattedEntryErrorMessage(entryName, "Primary Mapping Table", unmappedFields);
        }

        /// <summary>
        /// A secondary row counts as unmapped only when both flags are "M" and no column is set.
        /// Each report with such rows gets its own block, titled with the translated caption of its
        /// Report, so Report must be set on every secondary info.
        /// </summary>
        private string ValidateSecondaryMappingTables(string entryName, List<BriritorReportExportInfo> secondaryTableExportInfos)
        {
            var errors = new List<string>();
            foreach (var secondaryReportinfo in secondaryTableExportInfos)
            {
                var unmappedFields = new List<string>();
                foreach (var row in secondaryReportinfo.MappingTable.Rows)
                {
                    if (row.RequiredForCreate.Equals("M") && row.RequiredForUpdate.Equals("M") && string.IsNullOrEmpty(row.BriritorReportColumnName))
                    {
                        unmappedFields.Add(row.FieldName);
                    }
                }

                if (unmappedFields.Count != 0)
                {
                    var source = "Secondary Mapping Table for report " + AlfaCore.Tr.TranslateMM(secondaryReportinfo.Report.Caption);
                    var error = GetFormattedEntryErrorMessage(entryName, source, unmappedFields);
                    errors.Add(error);
                }
            }

            return string.Join("\r\n\r\n", errors);
        }

        /// <summary>
        /// Gives an empty string when no field is listed, which ValidateExportEntry uses to tell
        /// clean tables apart. Otherwise it gives two lines, such as "Source : Primary Mapping
        /// Table" and "Unmapped Mandatory Fields : Summary, Reporter".
        /// </summary>
        private string GetFormattedEntryErrorMessage(string entryName, string source, List<string> unmappedFields)
        {
            var result = new System.Text.StringBuilder();
            if (unmappedFields.Count > 0)
            {
                result.Append(string.Format(ExtensionsTr.Translate("Source : {0}"), source)).Append("\r\n");
                result.Append(string.Format(ExtensionsTr.Translate("Unmapped Mandatory Fields : {0}"), string.Join(", ", unmappedFields)));
            }

            return result.ToString();
        }

        private string GetExportEntryName(IAlfaView view)
        {
            var exportEntryName = view.GetControlValue("txtExportEntryName");
            if (string.IsNullOrEmpty(exportEntryName))
            {
                return view.GetControlValue("txtExportEntryName2");
            }

            return exportEntryName;
        }

        /// <summary>
        /// An entry found in the scheme by name only gets its execution instructions rewritten.
        /// Every other dictionary entry becomes a new scheme item.
        /// </summary>
        private void CreateOrEditExportEntries()
        {
            foreach (var item in _exportEntriesExecInstructions)
            {
                var correspondingEntry = ((scheme as ADIF_ExportScheme)).Items.FindByName(item.Key);
                if (correspondingEntry == null)
                {
                    CreateNewEntry(item);
                }
                else
                {
                    (correspondingEntry as ADIF_ExportEntry).ExecutionInstructions = CreateExecutionInstructionsJson(item.Value);
                }
            }
        }

        /// <summary>
        /// New items record this scheme's Assistant, which LoadExistingExportEntriesInfo needs in
        /// order to load them again. The export table is set to the entry name, and one
        /// "ExportToJira" method of type "OnProcess" is attached.
        /// </summary>
        private void CreateNewEntry(KeyValuePair<string, ExportEntryExecutionInstructions> item)
        {
            var exportEntry = new ADIF_ExportEntry(scheme as ADIF_ExportScheme);

            exportEntry.Name = item.Key;
            exportEntry.Assistant = scheme.Assistant;
            exportEntry.Accessibility = CommonUtils.GetAccessibility(Cntx);
            exportEntry.ExecutionInstructions = CreateExecutionInstructionsJson(item.Value);

            exportEntry.ExportType = ADIF_ExportType.SYSTEM;
            exportEntry.ExportTable = item.Key;
            AlfaMethod method = new AlfaMethod()
            {
                Name = "ExportToJira",
                Type = "OnProcess"
            };
            exportEntry.Methods.Add(method);

            scheme.Items.Add(exportEntry);
        }

        private void SetExportSchemeProperties()
        {
            // Points the scheme at the export handler class in this assembly.
            scheme.AssemblyName = "Briritor.Extensions.JIRAIntegration";
            scheme.AssemblyClass = "Briritor.Extensions.JIRAIntegration.ADIFExportHandler";
        }

        private string CreateExecutionInstructionsJson(ExportEntryExecutionInstructions execInstructions)
        {
            // Compact JSON with null properties left out. LoadExistingExportEntriesInfo reads it
            // back with JsonUtils on the next visit.
            return Newtonsoft.Json.JsonConvert.SerializeObject(execInstructions, Formatting.None
                , new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        /// <summary>
        /// Non-AQL reports always give false. For AQL reports the query text is parsed, and the
        /// result is true as soon as one shown property is displayed as an icon.
        /// </summary>
        private bool IsShowAsIconSet(AlfaReport report)
        {
            if (!report.IsAQLQuery()) return false;

            var sqlQuery = AlfaSqlParser.GetParser(report.Query, Cntx.ModelSource).CreateQuery(report.Query);
            foreach (AlfaQueryProperty showProperty in sqlQuery.ShowProperties)
            {
                if (showProperty.ShowAsIcon)
                {
                    return true;
                }
            }

            return false;
        }

        private void ShowOnGetControlDataError(IAlfaView view, string messageControl, IntegrationException ex)
        {
            // Wraps the integration error, including any response text, in the get-control-data
            // error message.
            ShowAssistantMessage(view, messageControl, string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantGetControlDataError), ex.GetErrorMessageIncludingResponse()), MessageType.Error);
        }

        private void ShowAssistantMessage(IAlfaView view, string messageControl, string message, MessageType messageType)
        {
            // The area is cleared before the new message is shown. The exception flag is set even
            // for non-error messages, so any message shown here blocks exit until the next reset.
            ShowProcessingMessage(messageControl, string.Empty, view);
            ShowProcessingMessage(messageControl, message, view, messageType);
            _hasExceptionBeenThrown = true;
        }

        private void ResetProcessingMessageControl(IAlfaView view, string controlName)
        {
            // Clearing the flag here means each handler that resets its message area starts
            // without a pending failure.
            _hasExceptionBeenThrown = false;
            ShowProcessingMessage(controlName, string.Empty, view);
        }
    }
}
