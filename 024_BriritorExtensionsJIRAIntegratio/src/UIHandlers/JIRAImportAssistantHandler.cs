/*
 * Drives a step-by-step editor assistant that builds a JIRA import scheme from a chosen data
 * connection and the user's filter and field choices. The control-data handlers fill the view's
 * lists. GetProjects calls InitializeData, which fetches projects, issue types, statuses and
 * fields from JIRA once per selected connection and caches them in fields shared by the other
 * handlers. Two dictionaries keyed by project name and custom field name hold each checkbox state,
 * so choices survive re-filtering of the visible lists. OnExitView then replaces the entries this
 * assistant made earlier with trimmed copies of a standard import scheme. It also writes JSON
 * execution instructions that describe the selected filter and fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using AlfaCore;
using PrideRen;
using QuanoLix;
using ITPlanSolution;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Managers;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using Briritor.Extensions.Helpers;
using ExtensionsTr = Briritor.Extensions.Helpers.ExtensionsTr;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    //ADIF assistant Definition
    [AlfaClass("EditorHandler")]
    public class JIRAImportAssistantHandler : ADIF_AssistantHandlerBase
    {
        /// <summary>
        /// Name of the view control that shows status and error text; ResetProcessingMessageControl
        /// clears it at the start of most handlers.
        /// </summary>
        private const string ProcessingMessageControl = "htmProcessingMessage";
        /// <summary>
        /// Name of the stored XML object that holds the standard import scheme, used as the
        /// template for every entry this assistant creates.
        /// </summary>
        private const string JIRAStandardImportScheme = "JIRAStandardImportScheme";
        /// <summary>
        /// Tag written to each created scheme item's Assistant property;
        /// DeleteExistingCommandCentralImportEntries matches on it to find the items to replace.
        /// </summary>
        private const string ADIF_JIRAImportAssistant = "JIRAImport_Assistant";
        /// <summary>
        /// Name of the stored XML object read by GetConfig to build the integration configuration.
        /// </summary>
        private const string JIRAIntegrationConfig = "JIRAIntegrationConfig";
        /// <summary>
        /// Set to true by any handler that catches an IntegrationException and never reset here, so
        /// once it is set OnExitView refuses to save for the rest of this handler's life.
        /// </summary>
        private bool _hasExceptionBeenThrown = false;
        /// <summary>
        /// Project names of the selected connection, filled by GetProjectNames; GetSelectedProjects
        /// returns this whole list when nothing is checked.
        /// </summary>
        List<string> _projectNames = new List<string>();
        /// <summary>
        /// Custom fields the user may pick, with the sprint field and fields lacking a CustomType
        /// removed and duplicate names made unique.
        /// </summary>
        List<JiraIssueField> _customFieldsForAssistant = new List<JiraIssueField>();  
        List<JiraIssueField> _allCustomFields = new List<JiraIssueField>();
        List<JiraIssueField> _stdFields = new List<JiraIssueField>();
        List<IssueType> _issueTypes = new List<IssueType>();
        List<IssueStatus> _issueStatuses = new List<IssueStatus>();
        JIRAIntegrationConfig _config;
        JiraIssueField _sprintCustomField;
        
        /// <summary>
        /// Checked state of every offered custom field, keyed by its possibly id-suffixed name; it
        /// keeps fields that the current type filter hides.
        /// </summary>
        Dictionary<string, bool> _customFieldSelections = new Dictionary<string, bool>();
        /// <summary>
        /// Checked state of every project, keyed by name; it keeps projects that the current name
        /// filter hides.
        /// </summary>
        Dictionary<string, bool> _projectSelections = new Dictionary<string, bool>();
        /// <summary>
        /// Names shown in the custom field list the last time it was built, not the checked names;
        /// the next sync reads only these rows from the view.
        /// </summary>
        AlfaStrArray _currentCustomFieldSelections = new AlfaStrArray();
        /// <summary>
        /// Project names shown in the project list the last time it was built;
        /// SyncProjectSelections updates only these entries.
        /// </summary>
        AlfaStrArray _currentProjectSelections = new AlfaStrArray();
        /// <summary>
        /// Connection whose JIRA data is cached in the lists above; InitializeData compares its
        /// name to skip refetching.
        /// </summary>
        DataConnection _selectedDataConnection;
        /// <summary>
        /// Built from the selected connection and config and passed to each JIRA manager that
        /// fetches data.
        /// </summary>
        IntegrationContext _importContext;
        public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme)
        {
            // Check the item count of the scheme
            ErrorState state = new ErrorState() { Error = AppError.None };
            // An empty scheme needs no confirmation, so the assistant starts with no error.
            if (scheme.Items.Count == 0)
            {
                return state;
            }

            // If items exist then display a warning to the user
            state.Error = AppError.Warning;
            state.Message = ExtensionsTr.Translate("Modifying an existing JIRA ADIF scheme using the JIRA Import Assistant may make the ADIF scheme unusable. Are you sure that you want to modify the ADIF scheme via the JIRA Import Assistant?",
                                                    true);
            return state;
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView view)
        {
            // Only IntegrationException is caught; the flag it sets later stops OnExitView from
            // writing a scheme built on failed setup.
            try
            {
                base.Init(view);
                ResetProcessingMessageControl(view);
                // The JQL box starts disabled, matching the project, type and status mode that
                // EnableFilterControls sets when the filter type is not a JIRA query.
                DisbleJqlControl(view);
            }
            catch (IntegrationException ex)
            {
                _hasExceptionBeenThrown = true;
                Exception exception = new Exception(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantLoadError), ex.GetCombinedMessageFromExceptions()));
                view.ErrorState.Set(exception, AppError.Error);
            }
        }

        private void DisbleJqlControl(IAlfaView view)
        {
            IAlfaControl jqlControl = view.FindControl("txtJql");
            jqlControl.Enabled = false;
        }
        
		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetDataConnections(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                ResetProcessingMessageControl(view);
                // The config is reloaded on each call; the later handlers read the _config set
                // here, so this control must be filled before a connection can be used.
                _config = GetConfig();
                // With no connections the error is shown and the control gets no data set, so no
                // connection can be chosen.
                if (_config.DataConnections.Count == 0)
                {
                    ShowProcessingMessage(ProcessingMessageControl,
                                            ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantNoDataConnections),
                                            view,
                                            MessageType.Error);
                    return;
                }
                AlfaDataSet controlDataSet = GetControlData();
                ctrl.DataSet = controlDataSet;
                // Selecting the first row preselects a connection, so a later GetProjects call
                // finds a non-empty cmbDataConnection value.
                ctrl.DataSet.Select(0, true);
            }
            catch (IntegrationException ex)
            {
                _hasExceptionBeenThrown = true;
                ShowProcessingMessage(ProcessingMessageControl,
                                        string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantGetControlDataError), ex.GetCombinedMessageFromExceptions()),
                                        view,
                                        MessageType.Error);
            }
        }

        private JIRAIntegrationConfig GetConfig()
        {
            // Server variables in the XML are substituted before parsing, and the names of
            // variables whose values were invalid are collected in the list passed to the config.
            AlfaXmlObject configXmlRecord = CommonUtils.GetXmlObject(Cntx, JIRAIntegrationConfig);
            List<string> variablesWithInvalidValues = new List<string>();
            // The temp directory is set on the config from the runtime's physical temp path.
            JIRAIntegrationConfig config = new JIRAIntegrationConfig(AlfaUtils.ApplyServerVarsToXmlObject(Cntx.ModelSource, configXmlRecord, variablesWithInvalidValues, false), variablesWithInvalidValues) { AlfaTempDir = AlfaRunTimeEnv.TmpPhysicalPath };
            return config;
        }

        private AlfaDataSet GetControlData()
        {
            // One row per configured connection name, in the order the config returns them.
            AlfaStrArray dataConnectionNames = new AlfaStrArray(_config.GetDataConnectionNames().ToArray());
            AlfaDataSet dataSet = Cntx.CreateStringDataSet(dataConnectionNames, false, false, false);
            return dataSet;
        }

		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetProjects(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                ResetProcessingMessageControl(view);
                InitializeData(view);
                InitializeControls(view);
                SyncProjectSelections(view);
                AlfaDataSet ds = CreateProjectDataSet(view);
                AssignProjectSelections(ds);
                ctrl.DataSet = ds;
            }
            catch (IntegrationException ex)
            {
                _hasExceptionBeenThrown = true;
                ShowProcessingMessage(ProcessingMessageControl,
                                        string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantGetControlDataError), ex.GetCombinedMessageFromExceptions()),
                                        view,
                                        MessageType.Error);
            }
        }

        /// <summary>
        /// Copies the view's checked state for the rows shown last time into _projectSelections.
        /// For example, with A and B shown and A checked, A becomes true and B false; projects not
        /// shown keep their stored value.
        /// </summary>
        private void SyncProjectSelections(IAlfaView view)
        {
            // Holds the names currently checked in the view's Projects value.
            AlfaStrArray currentProjSels = Cntx.GetStrArrayValue(view.BaseReference, "Projects");
            foreach (string proj in _currentProjectSelections)
            {
                if (currentProjSels.Contains(proj))
                {
                    _projectSelections[proj.ToString()] = true;
                }
                else
                {
                    _projectSelections[proj.ToString()] = false;
                }
            }  
        }

        /// <summary>
        /// Creates the project dataset based on the filter input.
        /// If filter input is empty, dataset will contain all Jira project names.
        /// If filter input exists, dataset will contain all project names filtered by the input.
        /// The filter is NOT case sensitive.
        /// </summary>
        /// <param name="view"></param>
        /// <returns>The AlfaDataSet.</returns>
        private AlfaDataSet CreateProjectDataSet(IAlfaView view)
        {
            // An empty filter shows every project; otherwise both sides are lowercased, so "dev"
            // matches "DevOps" and "WebDEV".
            string filterText = view.GetControlValue("txtProjectNameFilter", true);
            _currentProjectSelections = new AlfaStrArray();
            
            if (string.IsNullOrEmpty(filterText))
            {
                _currentProjectSelections.AddRange(_projectNames);
            }
            else
            {
                var filteredProjectNames = _projectNames.Where(p => p.ToLowerInvariant().Contains(filterText.ToLowerInvariant())).ToArray();
                _currentProjectSelections.AddRange(filteredProjectNames);
            }
            AlfaDataSet projectDataSet = Cntx.CreateStringDataSet(_currentProjectSelections, true, false, false);
            return projectDataSet;
        }

        /// <summary>
        /// Each visible row gets its stored checked state; every shown name comes from
        /// _projectNames, which are all keys in _projectSelections.
        /// </summary>
        private void AssignProjectSelections(AlfaDataSet ds)
        {
            for (int i = 0; i < ds.Rows.Count; i++)
            {
                string name = ds.Rows[i].GetString(0, true);
                ds.Rows[i].IsSelected = _projectSelections[name];
            }
        }

        /// <summary>
        /// Fetches and caches JIRA data only when the selected connection changes. Reloading the
        /// project list for the same connection keeps the cache and all checked states, while a new
        /// connection rebuilds both dictionaries with nothing checked.
        /// </summary>
        public void InitializeData(IAlfaView view)
        {
            string selectedDataConn = view.GetControlValue("cmbDataConnection", true);
            if (string.IsNullOrEmpty(selectedDataConn))
            {
                // No connection chosen yet leaves all cached lists as they were.
                return;
            }
            if (_selectedDataConnection != null && _selectedDataConnection.Name.Equals(selectedDataConn))
            {
                return; 
            }
            // The connection is validated before lookup, so _selectedDataConnection only points
            // to the new connection once validation succeeds.
            _config.ValidateDataConnection(selectedDataConn);
            _selectedDataConnection = _config.GetDataConnectionByName(selectedDataConn);
            // Every manager created by the fetch methods uses this context, so it must be set
            // before InitializeFilterData runs.
            _importContext = new IntegrationContext(_selectedDataConnection, _config);
            InitializeFilterData();
            InitializeSelectionDictionaries();
            // Looked up from _allCustomFields, so it must run after InitializeFilterData has
            // filled that list.
            _sprintCustomField = GetSprintCustomField();
        }

        /// <summary>
        /// The three fetches run concurrently and each assigns different fields, so they do not
        /// write the same state.
        /// </summary>
        private void InitializeFilterData()
        {
            try
            {
                // A failure in any fetch reaches here wrapped in an AggregateException.
                Parallel.Invoke(() => GetProjectNames(),
                             () => GetIssueTypesAndStatuses(),
                             () => GetCustomFields());
            }
            catch (AggregateException aex)
            {
                // We are handling aggregate exception to unwrap all the inner exceptions in it.
                if (aex.InnerException != null)
                {
                    // Rethrowing the inner exception lets callers' IntegrationException handlers
                    // catch a JIRA failure instead of the wrapper.
                    throw aex.InnerException;
                }
                else if (aex.InnerExceptions.Count > 0)
                {
                    throw aex.InnerExceptions[0];
                }
            }
            // Runs after the parallel block, so _allCustomFields is complete before filtering.
            _customFieldsForAssistant = GetSupportedCustomFieldsForAssistant();
            // Must run before InitializeSelectionDictionaries, because names become dictionary
            // keys and Dictionary.Add throws on a repeated key.
            AddIdToNameOfDuplicateCustomFields();
        }

        private void GetProjectNames()
        {
            JiraProjectManager jProjManager = new JiraProjectManager(_importContext);
            // Replaces the list; the selection dictionary is rebuilt from it afterwards.
            _projectNames = jProjManager.GetProjectNames();
        }

        private void GetIssueTypesAndStatuses()
        {
            CatalogManager catManager = new CatalogManager(_importContext);
            // Types and statuses are later shown by name and exported by id.
            _issueTypes = catManager.GetIssueTypes();
            _issueStatuses = catManager.GetIssueStatuses();
        }

        private void GetCustomFields()
        {
            FieldsManager fManager = new FieldsManager(_importContext);
            // Standard fields are matched by name against the StandardIssueFields view value and
            // exported by id.
            _stdFields = fManager.GetStandardFields();
            _allCustomFields = fManager.GetCustomFields();
        }

        /// <summary>
        /// We are excluding sprint field as the user will not be given the option to select it.
        /// </summary>
        /// <returns></returns>
        private List<JiraIssueField> GetSupportedCustomFieldsForAssistant()
        {
            List<JiraIssueField> cFieldsForAssistant = new List<JiraIssueField>();
            foreach (JiraIssueField f in _allCustomFields)
            {
                // A field is offered only if it has a non-empty CustomType that is not the sprint
                // type; the sprint field is covered by the sprint import option instead.
                if (!string.IsNullOrEmpty(f.CustomType) && !f.CustomType.Equals("com.pyxis.greenhopper.jira:gh-sprint"))
                {
                    cFieldsForAssistant.Add(f);
                }
            }
            return cFieldsForAssistant;
        }

        /// <summary>
        /// In some cases, duplicate custom fields with the same name exist on jira server. 
        /// To differentiate such fields, we are appending their id to name (field-name (id)).
        /// </summary>
        private void AddIdToNameOfDuplicateCustomFields()
        {
            // Groups by name and renames every member of each group larger than one. For example,
            // two fields named "Team" with ids customfield_1 and customfield_2 become "Team
            // (customfield_1)" and "Team (customfield_2)", while unique names stay unchanged.
            foreach (JiraIssueField field in _customFieldsForAssistant
                                                .GroupBy(x => x.Name)
                                                .Where(g => g.Count() > 1)
                                                .SelectMany(g => g))
            {
                // The objects are changed in place, so the new names also appear in the list and
                // in id lookups by name.
                field.Name = field.Name + " (" + field.Id + ")";
            }
        }

        private void InitializeSelectionDictionaries()
        {
            // Every offered custom field and project starts unchecked, and the "currently shown"
            // lists start empty, so the first sync has nothing to copy.
            _customFieldSelections = new Dictionary<string, bool>();
            _currentCustomFieldSelections = new AlfaStrArray();
            foreach (JiraIssueField f in _customFieldsForAssistant)
            {
                _customFieldSelections.Add(f.Name, false);
            }

            _projectSelections = new Dictionary<string, bool>();
            _currentProjectSelections = new AlfaStrArray();
            foreach (string projName in _projectNames)
            {
                _projectSelections.Add(projName, false);
            }
        }

        /// <summary>
        /// Get Jira Sprint custom field
        /// </summary>
        /// <returns>JiraIssueField instance of Sprint field.</returns>
        public JiraIssueField GetSprintCustomField()
        {
            // Returns null when no field has the sprint custom type; SingleOrDefault throws
            // InvalidOperationException if more than one does.
            return _allCustomFields.SingleOrDefault(f => !string.IsNullOrEmpty(f.CustomType) 
                                                    && f.CustomType.Equals("com.pyxis.greenhopper.jira:gh-sprint"));
        }

        /// <summary>
        /// Fills the sprint import option list, or hides it when the server has no sprint field.
        /// </summary>
        private void InitializeControls(IAlfaView view)
        {
            IAlfaControl sprintOptionsCtrl = view.FindControl("cmbSprintImportOptions");
            if (_sprintCustomField == null)
            {
                sprintOptionsCtrl.Visible = false;
                return;
            }
            // Options come from the JIRASprintImportOptions enum in enum order;
            // GetImportEntriesToRemove and GetSprintImportOptionForExecInstructions read them back
            // by translated name.
            AlfaEnum sprintImportOption = Cntx.ModelSource.EnumManager.FindEnum("JIRASprintImportOptions");
            AlfaStrArray options = new AlfaStrArray();
            
            foreach (object val in sprintImportOption.Items)
            {
                options.Add(val.ToString());
            }

            // Without the agile API the option at index 2 is dropped.
            if (!_selectedDataConnection.IsJiraAgileApiSupported())
            {
                options.RemoveAt(2);
            }
            AlfaDataSet ds = Cntx.CreateStringDataSet(options, true, false, false);
            // Values are translated for display, which is why later code compares them with
            // TranslateMM results.
            ds.TranslateEnumValues(0);
            // The first option is preselected, so a selection exists unless the user clears it.
            ds.Select(0, true);
            sprintOptionsCtrl.DataSet = ds;
            sprintOptionsCtrl.Visible = true;
        }

		/// <summary>
		/// Shows the cached issue type names; _issueTypes stays empty until InitializeData has run
		/// for a connection, so this list only has content after GetProjects.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetIssueTypes(IAlfaView view, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray issueTypes = new AlfaStrArray(_issueTypes.Select(t => t.Name).ToArray());
                AlfaDataSet issueTypesDS = Cntx.CreateStringDataSet(issueTypes, true, false, false);
                aCtrl.DataSet = issueTypesDS;
            }
            catch (IntegrationException ex)
            {
                _hasExceptionBeenThrown = true;
                ShowProcessingMessage(ProcessingMessageControl,
                                        string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantGetControlDataError), ex.GetCombinedMessageFromExceptions()),
                                        view,
                                        MessageType.Error);
            }
        }

		/// <summary>
		/// Shows the cached status names, with the same dependence on InitializeData as the issue
		/// type list.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetIssueStatuses(IAlfaView view, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray issueStatuses = new AlfaStrArray(_issueStatuses.Select(s => s.Name).ToArray());
                AlfaDataSet issueStatusesDS = Cntx.CreateStringDataSet(issueStatuses, true, false, false);
                aCtrl.DataSet = issueStatusesDS;
            }
            catch (IntegrationException ex)
            {
                _hasExceptionBeenThrown = true;
                ShowProcessingMessage(ProcessingMessageControl,
                                        string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantGetControlDataError), ex.GetCombinedMessageFromExceptions()),
                                        view,
                                        MessageType.Error);
            }
        }

		/// <summary>
		/// Uses the same sync, rebuild and mark steps as GetProjects, keeping custom field choices
		/// across changes of the field type filter.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetCustomIssueFields(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                SyncCustomFieldSelections(view);
                AlfaDataSet ds = CreateCustomFieldsDataSet(view);
                AssignCustomFieldSelections(ds);
                ctrl.DataSet = ds;
            }
            catch (IntegrationException ex)
            {
                _hasExceptionBeenThrown = true;
                ShowProcessingMessage(ProcessingMessageControl,
                                        string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantGetControlDataError), ex.GetCombinedMessageFromExceptions()),
                                        view,
                                        MessageType.Error);
            }
        }

        /// <summary>
        /// Copies the checked state of the last shown custom field rows from the view's
        /// CustomIssueFields value into _customFieldSelections; hidden fields keep their stored
        /// value.
        /// </summary>
        private void SyncCustomFieldSelections(IAlfaView view)
        {
            AlfaStrArray currentCustSels = Cntx.GetStrArrayValue(view.BaseReference, "CustomIssueFields");
            foreach (string cf in _currentCustomFieldSelections)
            {
                if (currentCustSels.Contains(cf))
                {
                    _customFieldSelections[cf.ToString()] = true;
                }
                else
                {
                    _customFieldSelections[cf.ToString()] = false;
                }
           }
        }

        /// <summary>
        /// With no types chosen all offered custom fields are listed. Otherwise, for each chosen
        /// type, for example "String", a field matches if its Type is "string" or its Type is
        /// "array" with ArrayItem "string".
        /// </summary>
        private AlfaDataSet CreateCustomFieldsDataSet(IAlfaView view)
        {
            AlfaStrArray customFieldTypes = Cntx.GetStrArrayValue(view.BaseReference, "CustomFieldTypes");
            _currentCustomFieldSelections = new AlfaStrArray();

            if (customFieldTypes.Count == 0)
            {
                string[] names = _customFieldsForAssistant.Select(cf => cf.Name).ToArray();
                _currentCustomFieldSelections.AddRange(names);
            }
            else
            {
                foreach (string ct in customFieldTypes)
                {
                    // The chosen type is lowercased, so matching works only against lowercase Type
                    // and ArrayItem values.
                    string selectedTypeLower = ct.ToString().ToLowerInvariant();
                    string[] names = _customFieldsForAssistant.Where(cf => cf.Type.Equals(selectedTypeLower) ||
                                                                        (cf.Type.Equals("array") && cf.ArrayItem.Equals(selectedTypeLower)))
                                                            .Select(cf => cf.Name)
                                                            .ToArray();
                    _currentCustomFieldSelections.AddRange(names);
                }
            }
            
            AlfaDataSet customFieldsDataSet = Cntx.CreateStringDataSet(_currentCustomFieldSelections, true, false, false);
            return customFieldsDataSet;
        }

        /// <summary>
        /// Every listed name is a key of _customFieldSelections, since both come from
        /// _customFieldsForAssistant.
        /// </summary>
        private void AssignCustomFieldSelections(AlfaDataSet ds)
        {
            for (int i = 0; i < ds.Rows.Count; i++)
            {
                string name = ds.Rows[i].GetString(0, true);
                ds.Rows[i].IsSelected = _customFieldSelections[name];
            }
        }

        [AlfaMethod("EditorHandler", "OnPutControlData")]
        public virtual void EnableFilterControls(IAlfaView view, IAlfaControl aCtrl)
        {
            // Any filter type value containing "JIRA" switches to JQL mode; any other value
            // enables the project, type and status controls and disables the JQL box.
            string fTypeSelected = view.GetControlValue("cmbImportFilterType", true);
            IAlfaControl projNameFilterCtrl = view.FindControl("txtProjectNameFilter");
            IAlfaControl projNameFilterBtn = view.FindControl("btnSearchProjects");
            IAlfaControl projNameMultiSelectCtrl = view.FindControl("cblProjects");
            IAlfaControl issueTypesMultiSelectCtrl = view.FindControl("cblIssueTypes");
            IAlfaControl issueStatusesMultiSelectCtrl = view.FindControl("cblIssueStatuses");
            IAlfaControl jqlCtrl = view.FindControl("txtJql");
            if (fTypeSelected.Contains("JIRA"))
            {
                jqlCtrl.Enabled = true;
                projNameFilterCtrl.Enabled = false;
                projNameFilterBtn.Enabled = false;
                projNameMultiSelectCtrl.Enabled = false;
                issueTypesMultiSelectCtrl.Enabled = false;
                issueStatusesMultiSelectCtrl.Enabled = false;
            }
            else
            {
                projNameFilterCtrl.Enabled = true;
                projNameFilterBtn.Enabled = true;
                projNameMultiSelectCtrl.Enabled = true;
                issueTypesMultiSelectCtrl.Enabled = true;
                issueStatusesMultiSelectCtrl.Enabled = true;
                jqlCtrl.Enabled = false;
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void FilterProjectsByName(IAlfaView view, IAlfaControl aCtrl)
        {
            // Filtering by project name part is done when the project list is loaded,
            // so that the selections are preserved. Nothing to do on button click.
        }

        /// <summary>
        /// A false bRes returns at once and writes nothing.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView view, bool bRes)
        {
            // inTransaction and saved tell the finally block whether a transaction was started and
            // whether the save completed.
            bool inTransaction = false;
            bool saved = false;
            if (!bRes)
            {
                return;
            }
            // After any earlier handler failure the assistant reports a general error and does not
            // touch the scheme.
            if (_hasExceptionBeenThrown)
            {
                view.ErrorState.SetError(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.ErrorOccured)));
                view.ErrorState.Error = AppError.Error;
                return;
            }
            ResetProcessingMessageControl(view);
            try
            {
                // Without a selected connection nothing is written and no error is set.
                string selectedDataConn = view.GetControlValue("cmbDataConnection", true);
                if (string.IsNullOrEmpty(selectedDataConn))
                {
                    return;
                }
                // Captures the checkbox state still on screen, since the dictionaries are updated
                // only when the lists are rebuilt.
                SyncCustomFieldSelections(view);
                SyncProjectSelections(view);
                // The delete, create and save steps share one transaction.
                Cntx.StartTransaction();
                inTransaction = true;
                DeleteExistingCommandCentralImportEntries();
                CreateJIRAImportEntries(view, selectedDataConn);
                base.SaveChanges();
                saved = true;
                base.SetResultMessage(ExtensionsTr.Tr(Constants.Messages.Info.AdifAssistantLogoutMsg));
                return;
            }
            catch (IntegrationException ex)
            {
                _hasExceptionBeenThrown = true;
                view.ErrorState.SetError(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantImportEntriesCreationError), ex.GetCombinedMessageFromExceptions()));
            }
            finally
            {
                // Runs only if the transaction was started; EndTransaction receives whether
                // SaveChanges finished.
                if (inTransaction) Cntx.EndTransaction(saved);
            }
        }

        /// <summary>
        /// Removes only items tagged with this assistant's name, leaving other items in the scheme.
        /// </summary>
        private void DeleteExistingCommandCentralImportEntries()
        {
            // Clean up existing import entries added using this assistant
            for (int i = 0; i < scheme.Items.Count; i++)
            {
                // Each item is cast to ADIF_BaseObject to read its Assistant tag.
                if ((scheme.Items[i] as ADIF_BaseObject).Assistant.Equals(ADIF_JIRAImportAssistant))
                {
                    scheme.Items.RemoveAt(i);
                    // Stepping back re-checks index i, which now holds the next item. For example,
                    // with [X, Y, Z] where X and Y are tagged, X is removed, i returns to 0, and
                    // then Y is removed.
                    --i;
                }
            }
        }

        private void CreateJIRAImportEntries(IAlfaView view, string selectedDataConn)
        {
            // CreateSchemeCopy runs first; the standard scheme is then read, its items are trimmed
            // and appended, and the scheme-level properties are set last.
            base.CreateSchemeCopy();
            ADIF_ImportScheme stdJiraImportScheme = CreateStandardImportSchemeFromXmlObj();
            CreateImportEntriesFromStandardImportScheme(view, stdJiraImportScheme);
            SetImportSchemeProperties(view, stdJiraImportScheme, selectedDataConn);
        }

        private ADIF_ImportScheme CreateStandardImportSchemeFromXmlObj()
        {
            ADIF_ImportScheme stdJiraImportScheme = new ADIF_ImportScheme();
            // The template is read from stored XML each time, so the items appended to scheme are
            // fresh objects.
            AlfaXmlObject stdImportSchemeXml = CommonUtils.GetXmlObject(Cntx, JIRAStandardImportScheme);
            stdJiraImportScheme.ReadFromXml(stdImportSchemeXml.XmlDef);
            return stdJiraImportScheme;
        }

        /// <summary>
        /// Works out which attributes and entries the unchecked standard fields map to, strips them
        /// from each template item, and appends the item to the scheme.
        /// </summary>
        private void CreateImportEntriesFromStandardImportScheme(IAlfaView view, ADIF_ImportScheme stdImportScheme)
        {
            List<IssueFieldImportDefinition> unSelectedStdFields = GetUnSelectedStdIssueFields(view);
            IEnumerable<string> importEntriesToRemove = GetImportEntriesToRemove(view, unSelectedStdFields);
            // Definitions of type "importAttribute" name columns of the Issues entry; those of
            // type "importEntry" name whole entries. GetImportEntriesToRemove handles the second
            // kind.
            IEnumerable<IssueFieldImportDefinition> issueAttributesToRemoveDef = unSelectedStdFields.Where(f => f.Type.Equals("importAttribute"));
            List<string> issueAttributesToRemove = new List<string>();
            if(issueAttributesToRemoveDef != null)
            {
                // One definition may list several values, so SelectMany flattens them into one
                // list of column names.
                issueAttributesToRemove = issueAttributesToRemoveDef.SelectMany(f => f.Values).ToList();
            }
            // add items from std import scheme to import scheme
            for (int i = 0; i < stdImportScheme.Items.Count; i++)
            {
                // Each template item is changed before being added to the scheme.
                ADIF_IBase item = stdImportScheme.Items[i];
                SetImportSetProperties(item, issueAttributesToRemove, importEntriesToRemove);
                scheme.Items.Add(item);
            }
        }

        /// <summary>
        /// Get std issue fields that user has unselected.
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        private List<IssueFieldImportDefinition> GetUnSelectedStdIssueFields(IAlfaView view)
        {
            List<IssueFieldImportDefinition> unSelectedStdFields = new List<IssueFieldImportDefinition>();
            AlfaStrArray stdIssueFieldsNames = Cntx.GetStrArrayValue(view.BaseReference, "StandardIssueFields");
            AddUnselectedFields(unSelectedStdFields, stdIssueFieldsNames);
            return unSelectedStdFields;
        }

        /// <summary>
        /// Gathers entry names to drop: entries mapped from unchecked standard fields, sprint and
        /// board entries according to the sprint option, and GroupMembers when the connection lacks
        /// that API.
        /// </summary>
        private IEnumerable<string> GetImportEntriesToRemove(IAlfaView view, List<IssueFieldImportDefinition> unSelectedStdFields)
        {
            List<string> importEntriesToRemove = new List<string>();
            IEnumerable<IssueFieldImportDefinition> importEntriesToRemoveDef = unSelectedStdFields.Where(f => f.Type.Equals("importEntry"));
            if(importEntriesToRemoveDef != null)
            {
                // Each "importEntry" definition may list several entry names.
                importEntriesToRemove.AddRange(importEntriesToRemoveDef.SelectMany(f => f.Values));
            }
            string sprintImportSelection = string.Empty;
            IAlfaControl sprintImportControl = view.FindControl("cmbSprintImportOptions");
            AlfaDataSet controlDataSet = sprintImportControl.DataSet;
            // The first selected row gives the option's "Name" value, which is then compared with
            // the translated names "None" and "Sprints".
            for (int i = 0; i < sprintImportControl.DataSet.Rows.Count; i++)
            {
                if (controlDataSet.Rows[i].IsSelected)
                {
                    // Reads the Name column of the selected row.
                    sprintImportSelection = sprintImportControl.DataSet.GetString(i, "Name", false);
                    break;
                }
            }
            // No selection or "None" drops all five sprint and board entries.
            if (string.IsNullOrEmpty(sprintImportSelection) || sprintImportSelection.Equals(AlfaCore.Tr.TranslateMM("None")))
            {
                importEntriesToRemove.Add("IssueSprints (XML source)");
                importEntriesToRemove.Add("Sprints (XML source)");
                importEntriesToRemove.Add("Boards (XML source)");
                importEntriesToRemove.Add("BoardSprints (XML source)");
                importEntriesToRemove.Add("BoardProjects (XML source)");
            }
            else if (sprintImportSelection.Equals(AlfaCore.Tr.TranslateMM("Sprints")))
            {
                importEntriesToRemove.Add("Boards (XML source)");
                importEntriesToRemove.Add("BoardSprints (XML source)");
                importEntriesToRemove.Add("BoardProjects (XML source)");

            }
            // GroupMembers is dropped when the connection does not support the group member API,
            // whatever the field choices.
            if(!_selectedDataConnection.IsGroupMemberApiSupported())
            {
                importEntriesToRemove.Add("GroupMembers (XML source)");
            }
            return importEntriesToRemove;
        }

        /// <summary>
        /// Adds every standard definition whose name is not among the checked names. An empty
        /// selection or a full one counts as "all selected" and adds nothing; for example, with 10
        /// definitions and 7 checked, the 3 others are added.
        /// </summary>
        private void AddUnselectedFields(List<IssueFieldImportDefinition> unSelectedFields, AlfaStrArray selectedFieldNames)
        {
            List<IssueFieldImportDefinition> stdIssueFields = GetStdIssueFieldImportDefinitions();
            // The count check compares the number checked with the number of definitions, not the
            // names.
            if (selectedFieldNames.Count == 0 || selectedFieldNames.Count == stdIssueFields.Count)
            {
                return;
            }

            foreach (IssueFieldImportDefinition stdf in stdIssueFields)
            {
                if (!selectedFieldNames.Contains(stdf.Name))
                {
                    unSelectedFields.Add(stdf);
                }
            }
        }

        /// <summary>
        /// Loads the standard field definitions from a JSON resource embedded in this assembly; it
        /// is parsed again on each call.
        /// </summary>
        private List<IssueFieldImportDefinition> GetStdIssueFieldImportDefinitions()
        {
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            string resource = "Briritor.Extensions.JIRAIntegration.Resources.StdIssueFieldsImportDefinitions.json";
            List<IssueFieldImportDefinition> issueFieldImportDef = new List<IssueFieldImportDefinition>();
            using (System.IO.Stream stream = myAssembly.GetManifestResourceStream(resource))
            {
                using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                {
                    issueFieldImportDef = JsonUtils.DeserializeObject<List<IssueFieldImportDefinition>>(reader.ReadToEnd(), false);
                }
            }
            return issueFieldImportDef;
        }

        /// <summary>
        /// Strips the chosen attributes and entries from import sets, then tags and renames any
        /// ADIF_BaseObject so it can be found and replaced on the next run.
        /// </summary>
        private void SetImportSetProperties(ADIF_IBase item, IEnumerable<string> issueAttributesToRemove, IEnumerable<string> importEntriesToRemove)
        {
            AlfaAccessibility accessibility = CommonUtils.GetAccessibility(Cntx);
            // set import attributes for unselected std fields
            ADIF_ImportSet importSet = item as ADIF_ImportSet;
            if (importSet != null)
            {
                // Attribute removal applies only to the entry named "Issues (XML source)".
                ADIF_ImportEntry issueImportEntry = importSet.Entries.FindByName("Issues (XML source)");
                RemoveIssueAttributes(issueAttributesToRemove, issueImportEntry);
                RemoveImportEntries(importEntriesToRemove, importSet);
            }

            ADIF_BaseObject adifBaseObj = item as ADIF_BaseObject;
            // Items that are not ADIF_BaseObject are added without the assistant tag, so the later
            // cleanup does not find them.
            if (adifBaseObj == null) return;

            adifBaseObj.Accessibility = accessibility;
            // The tag is what DeleteExistingCommandCentralImportEntries matches on the next run.
            adifBaseObj.Assistant = ADIF_JIRAImportAssistant;
            // The name is made unique against items already in the target scheme, which by now
            // holds the other kept items and the items added earlier in this loop.
            adifBaseObj.Name = scheme.Items.GetUniqueName(adifBaseObj.Name);
        }

        /// <summary>
        /// Appends each given attribute to the entry in list order.
        /// </summary>
        private void AddIssueAttributes(List<ADIF_Attribute> issueAttributesToAdd, ADIF_ImportEntry issueImportEntry)
        {
            foreach (ADIF_Attribute att in issueAttributesToAdd)
            {
                issueImportEntry.Attributes.Add(att);
            }
        }

        /// <summary>
        /// Looks up each name by column and removes the attribute found.
        /// </summary>
        private void RemoveIssueAttributes(IEnumerable<string> issueAttributesToRemove, ADIF_ImportEntry issueImportEntry)
        {
            foreach (string attName in issueAttributesToRemove)
            {
                ADIF_Attribute att = issueImportEntry.Attributes.FindByColumn(attName);
                issueImportEntry.Attributes.Remove(att);
            }
        }

        /// <summary>
        /// Looks up each entry by name and removes the entry found.
        /// </summary>
        private void RemoveImportEntries(IEnumerable<string> importEntriesToRemove, ADIF_ImportSet importSet)
        {
            foreach (string name in importEntriesToRemove)
            {
                ADIF_ImportEntry entry = importSet.Entries.FindByName(name);
                importSet.Entries.Remove(entry);
            }
        }

        private void SetImportSchemeProperties(IAlfaView view, ADIF_ImportScheme stdImportScheme, string selectedDataConn)
        {
            // The assembly name and class come from the template, so the scheme runs the same
            // import code as the standard scheme.
            scheme.AssemblyName = stdImportScheme.AssemblyName;
            scheme.AssemblyClass = stdImportScheme.AssemblyClass;
            // The execution instructions hold the user's choices as JSON for the import run.
            scheme.ExecutionInstructions = CreateExecutionInstructions(view, selectedDataConn);
            ((ADIF_ImportScheme)scheme).ImportDataRequired = false;
            // The description is a translated template with the connection name filled in.
            scheme.Description = string.Format(ExtensionsTr.Tr(Constants.Messages.Info.AdifImportAssistantComments), selectedDataConn);
        }

        private string CreateExecutionInstructions(IAlfaView view, string dataConn)
        {
            // bool.Parse accepts only "True" or "False" in any letter case and throws
            // FormatException on any other value.
            bool isNetChange = bool.Parse(view.GetControlValue("cbNetChange", true));
            string sprintImportOption = GetSprintImportOptionForExecInstructions(view);
            // The sprint option decides both which field ids are included and the
            // SprintImportOption value.
            ImportExecutionInstructions execInstructions = new ImportExecutionInstructions()
            {
                DataConnection = dataConn,
                SelectedFields = GetAllSelectedFieldIds(view, sprintImportOption),
                SprintImportOption = sprintImportOption,
                NetChange = isNetChange
            };
            string jql = view.GetControlValue("txtJql", true);
            // A non-empty JQL string wins: project, issue type and status lists are then left
            // unset.
            if (!string.IsNullOrEmpty(jql))
            {
                execInstructions.Jql = jql;
            }
            else
            {
                execInstructions.ProjectNames = GetSelectedProjects(view);
                execInstructions.IssueTypeIds = GetSelectedIssueTypeIds(view);
                execInstructions.IssueStatusIds = GetSelectedIssueStatusIds(view);
            }
            // Compact JSON, with null properties omitted, so whichever filter was not used does
            // not appear.
            return JsonConvert.SerializeObject(execInstructions, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        /// <summary>
        /// Maps the translated display value back to a fixed untranslated keyword. Empty or "None"
        /// gives "None", "Sprints" gives "Sprints", and any other value gives "Sprints and Boards".
        /// </summary>
        private string GetSprintImportOptionForExecInstructions(IAlfaView view)
        {
            string option = string.Empty;
            string selectedOption = view.GetControlValue("cmbSprintImportOptions", true);
            string none = AlfaCore.Tr.TranslateMM("None");
            string sprints = AlfaCore.Tr.TranslateMM("Sprints");
            if (string.IsNullOrEmpty(selectedOption) || selectedOption.Equals(none))
            {
                option = "None";
            }
            else if (selectedOption.Equals(sprints))
            {
                option = "Sprints";
            }
            else
            {
                option = "Sprints and Boards";
            }
            return option;
        }

        /// <summary>
        /// Uses the stored dictionary, so projects checked under an earlier name filter still
        /// count. If none are checked, every project name is returned.
        /// </summary>
        private List<string> GetSelectedProjects(IAlfaView view)
        {
            var selectedProjects = _projectSelections
                                        .Where(s => s.Value == true)
                                        .Select(s => s.Key).ToList();
            if (selectedProjects.Count == 0)
            {
                return _projectNames;
            }
            return selectedProjects;
        }

        /// <summary>
        /// An empty selection returns every type id. Otherwise names are matched against the cached
        /// types, for example checking "Bug" returns only Bug's id.
        /// </summary>
        private List<string> GetSelectedIssueTypeIds(IAlfaView view)
        {
            List<string> issueTypeIds = new List<string>();
            AlfaStrArray selectedIssueTypeNames = Cntx.GetStrArrayValue(view.BaseReference, "IssueTypes");
            if (selectedIssueTypeNames.Count == 0)
            {
                return _issueTypes.Select(it => it.Id.ToString()).ToList();
            }
            foreach(IssueType it in _issueTypes)
            {
                if (selectedIssueTypeNames.Contains(it.Name))
                {
                    issueTypeIds.Add(it.Id.ToString());
                }
            }
            return issueTypeIds;
        }

        /// <summary>
        /// An empty selection or a selection of the same count as the cached statuses returns every
        /// status id.
        /// </summary>
        private List<string> GetSelectedIssueStatusIds(IAlfaView view)
        {
            List<string> issueStatusIds = new List<string>();
            AlfaStrArray selectedIssueStatusNames = Cntx.GetStrArrayValue(view.BaseReference, "IssueStatuses");
            if (selectedIssueStatusNames.Count == 0 || selectedIssueStatusNames.Count == _issueStatuses.Count)
            {
                return _issueStatuses.Select(s => s.Id.ToString()).ToList();
            }
            foreach (IssueStatus ist in _issueStatuses)
            {
                if (selectedIssueStatusNames.Contains(ist.Name))
                {
                    issueStatusIds.Add(ist.Id.ToString());
                }
            }
            return issueStatusIds;
        }

        /// <summary>
        /// Wraps each name in double quotes and joins with commas; for example, A and B give
        /// "A","B". The trailing comma is cut by the Remove call.
        /// </summary>
        private string GetConcatenatedProjectNames(AlfaStrArray selectedProjects)
        {
            // concatenate project names with double quotes around each project
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (string proj in selectedProjects)
            {
                sb.Append("\"").Append(proj).Append("\",");
            }
            sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }

        /// <summary>
        /// Combines the standard and custom field ids and adds the sprint field's id whenever the
        /// untranslated sprint option is not "None".
        /// </summary>
        private List<string> GetAllSelectedFieldIds(IAlfaView view, string sprintImportOption)
        {
            List<string> field_ids = new List<string>();
            IEnumerable<string> selectedStdIssueFieldIds = GetSelectedStdIssueFieldIds(view);
            IEnumerable<string> selectedCustomIssueFieldIds = GetSelectedCustomIssueFieldIds();
            field_ids.AddRange(selectedStdIssueFieldIds);
            field_ids.AddRange(selectedCustomIssueFieldIds);
            // This compares against the keyword from GetSprintImportOptionForExecInstructions, not
            // a translated value.
            if (!sprintImportOption.Equals("None"))
            {
                field_ids.Add(_sprintCustomField.Id);
            }
            return field_ids;
        }

        private IEnumerable<string> GetSelectedStdIssueFieldIds(IAlfaView view)
        {
            AlfaStrArray selectedStdIssueFieldNames = Cntx.GetStrArrayValue(view.BaseReference, "StandardIssueFields");
            // An empty selection or a count equal to all standard fields returns every id;
            // otherwise only fields whose names were checked are returned.
            if (selectedStdIssueFieldNames.Count == 0 || selectedStdIssueFieldNames.Count == _stdFields.Count)
            {
                return _stdFields.Select(f => f.Id);
            }
            return _stdFields.Where(f => selectedStdIssueFieldNames.Contains(f.Name))
                                .Select(f => f.Id);
        }

        /// <summary>
        /// Reads the dictionary rather than the view, so fields checked under earlier type filters
        /// are included.
        /// </summary>
        private IEnumerable<string> GetSelectedCustomIssueFieldIds()
        {
            List<string> selectedCustomIssueFieldNames = _customFieldSelections.Where(s => s.Value == true)
                                                                .Select(s => s.Key)
                                                                .ToList();
            // No checked fields or all checked returns every offered id; otherwise matching uses
            // the id-suffixed names from AddIdToNameOfDuplicateCustomFields.
            if (selectedCustomIssueFieldNames.Count == 0 || selectedCustomIssueFieldNames.Count == _customFieldsForAssistant.Count)
            {
                return _customFieldsForAssistant.Select(f=> f.Id);
            }
            
            return _customFieldsForAssistant.Where(f => selectedCustomIssueFieldNames.Contains(f.Name))
                                            .Select(f => f.Id);
        }

        /// <summary>
        /// Shows an empty message with MessageType.None on the shared message control.
        /// </summary>
        private void ResetProcessingMessageControl(IAlfaView view)
        {
            ShowProcessingMessage(ProcessingMessageControl, string.Empty, view, MessageType.None);
        }
    }
}
