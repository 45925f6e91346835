/*
 * Lets a user link the model object open in a view to one JIRA project component and version, and
 * shows any link it already has. When the view opens, the stored component, version and project
 * names are shown. The user chooses an integration connection, builds a search predicate and gets
 * a table with one row per component and version of the searched projects. Closing the view with a
 * single row selected writes that row's project, version and component into the object and records
 * the usage. The selected connection, the searched projects and the predicates live in fields, so
 * each step depends on the earlier handlers having run.
 */
#region USING
using System;
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Exceptions;
#endregion
namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    /// <summary>
    /// View handler for the component-linking editor; it relies on state from its base class, such
    /// as the selected connection and the searched project list.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class LinkToJIRAProjectComponentEditorHandler : LinkToJIRAObjectEditorHandlerBase
    {
        /// <summary>
        /// Cell positions in the components table; they must match the order of the AddColumn calls
        /// in CreateProjectComponentsTableStructure, because rows are filled and read back by these
        /// indexes.
        /// </summary>
        private const int COMPONENT_NAME_COLUMN_INDEX = 0;
        private const int VERSION_ID_COLUMN_INDEX = 1;
        private const int VERSION_NAME_COLUMN_INDEX = 2;
        private const int PROJECT_NAME_COLUMN_INDEX = 3;
        private const int PROJECT_KEY_COLUMN_INDEX = 4;
        private const int PROJECT_TYPE_COLUMN_INDEX = 5;
        private const int PROJECT_CATEGORY_COLUMN_INDEX = 6;
        private const int ALFA_OBJECT_COLUMN_INDEX = 7;

        /// <summary>
        /// Name of the control that GetIntegrationConnections uses to show its error messages.
        /// </summary>
        private const string ProcessingMessageControl = "htmProcessingMessage";

        /// <summary>
        /// Version name already linked to the object, filled in by SetLinkedProjectComponent; a
        /// table row shows the mapped-object icon only when its version equals this name, so it
        /// stays null when the object has no link.
        /// </summary>
        private string _linkedVersion;

        /// <summary>
        /// Search predicates set by Search. Each stays in effect until a later search replaces it,
        /// and a null predicate means that level is not filtered when the table is loaded.
        /// </summary>
        private Predicate<Project> _projectSearchPredicate;
        private Predicate<ProjectVersion> _projectVersionSearchPredicate;
        private Predicate<ProjectComponent> _projectComponentSearchPredicate;

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView view)
        {
            // The base handler runs first; GetIntConnRef, used next, reads state that belongs to
            // the base class.
            base.OnEnterView(view);

            SetLinkedProjectComponent(view);
        }

        /// <summary>
        /// Shows the project, version and component the object is already linked to, as both the
        /// text and the hint of three read-only fields.
        /// </summary>
        private void SetLinkedProjectComponent(IAlfaView view)
        {
            var txtLinkedComponent = view.FindControl("txtLinkedProjectComponent");
            var txtLinkedVersion = view.FindControl("txtLinkedProjectVersion");
            var txtLinkedProject = view.FindControl("txtAssociatedProject");

            var intConnRef = GetIntConnRef(view);
            // With no usage reference the object has no link yet, so the fields keep their default
            // visibility and _linkedVersion stays unset.
            if (intConnRef.IsEmpty)
            {
                return;
            }

            txtLinkedComponent.Visible = true;
            txtLinkedVersion.Visible = true;
            txtLinkedProject.Visible = true;

            var linkedComponent = GetLinkedComponentName(view, intConnRef);
            // The version name is kept in a field as well as shown, because the table later
            // compares each row's version with it.
            _linkedVersion = GetLinkedVersionName(view, intConnRef);
            var linkedProject = GetLinkedProjectName(view, intConnRef);
            txtLinkedComponent.Data = linkedComponent;
            txtLinkedComponent.Hint = linkedComponent;
            txtLinkedVersion.Data = _linkedVersion;
            txtLinkedVersion.Hint = _linkedVersion;
            txtLinkedProject.Data = linkedProject;
            txtLinkedProject.Hint = linkedProject;
        }

        /// <summary>
        /// Reads from the usage reference the name of the class property that holds the component
        /// name, then reads that property from the viewed object; it returns empty when no such
        /// property is set.
        /// </summary>
        private string GetLinkedComponentName(IAlfaView view, AlfaReference intConnRef)
        {
            var componentNameClassProperty = Cntx.GetStrValue(intConnRef, "ComponentNameClassProperty");
            if (string.IsNullOrEmpty(componentNameClassProperty))
            {
                return string.Empty;
            }
            return Cntx.GetStrValue(view.BaseReference, componentNameClassProperty);
        }

        /// <summary>
        /// Fills the connection combo with the connections that fit the viewed object's class and
        /// stereotype. When a connection was already chosen, it selects that connection and loads
        /// its data.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetIntegrationConnections(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                var classAndStereotype = Cntx.GetClassAndStereotypeName(view.BaseReference);
                var stereotype = string.Empty;
                // Splits the combined class-and-stereotype string; ParseClassName returns the
                // class and passes the stereotype back through the ref argument.
                var className = AlfaClass.ParseClassName(classAndStereotype, ref stereotype);

                var integrationConnections = JIRAContext.GetIntegrationConnections(Cntx);
                // Only connections with no level 1 or 2 pattern class and a level 3 class equal to
                // this class qualify. A Project is matched against the project stereotype list and
                // any other class against the pattern-class stereotype list; an empty list accepts
                // every stereotype.
                if (className.Equals("Project"))
                {
                    _intConnectionsForStereotype = integrationConnections.Where(x => string.IsNullOrEmpty(x.Level1PatternClass) && string.IsNullOrEmpty(x.Level2PatternClass) && x.Level3PatternClass.Equals(className) && (x.Level3ProjectStereotypes.Count == 0 || x.Level3ProjectStereotypes.Contains(stereotype))).ToList();
                }
                else
                {
                    _intConnectionsForStereotype = integrationConnections.Where(x => string.IsNullOrEmpty(x.Level1PatternClass) && string.IsNullOrEmpty(x.Level2PatternClass) && x.Level3PatternClass.Equals(className) && (x.Level3PatternClassStereotypes.Count == 0 || x.Level3PatternClassStereotypes.Contains(stereotype))).ToList();
                }

                var intConnectionsDataSet = GetIntegrationConnectionsDataSet(view);
                var selectedIntConnName = GetSelectedIntConnName(view);

                //Set the Integration connection and Initialize the Data
                if (!string.IsNullOrEmpty(selectedIntConnName))
                {
                    // Sets _selectedIntConn from the name; its Reference is null when the name
                    // matches none of the filtered connections, so nothing is selected or loaded.
                    SetSelectedIntegrationConnection(selectedIntConnName);

                    if (_selectedIntConn.Reference != null)
                    {
                        // Data is loaded only for a connection that resolved, so the table and
                        // search work against that connection.
                        intConnectionsDataSet.Select(selectedIntConnName, true);
                        InitializeData(_selectedIntConn.DataConnection);
                    }
                }

                // The data set is assigned even when no connection was preselected, so the combo
                // still lists the choices.
                ctrl.DataSet = intConnectionsDataSet;
            }
            catch (IntegrationException ex)
            {
                // Integration errors show the server response text; any other error shows the
                // messages of the exception chain. Both go to the processing-message control, not
                // to the view's error state.
                ShowProcessingMessage(ProcessingMessageControl, string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantGetControlDataError), ex.GetErrorMessageIncludingResponse()), view, MessageType.Error);
            }
            catch (Exception ex)
            {
                ShowProcessingMessage(ProcessingMessageControl, string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantGetControlDataError), ex.GetCombinedMessageFromExceptions()), view, MessageType.Error);
            }
        }

        /// <summary>
        /// Builds a single-column data set in which each row stores the connection name as its
        /// value and shows a translated caption, so a selection can later be matched by name.
        /// </summary>
        private AlfaDataSet GetIntegrationConnectionsDataSet(IAlfaView view)
        {
            var intNameDS = new AlfaDataSet(new AlfaStrArray() { "Name" });

            foreach (var integrationConnection in _intConnectionsForStereotype)
            {
                var row = intNameDS.AddEmptyRow();
                var icaption = GetIntegrationConnectionCaption(integrationConnection, integrationConnection.Level3ObjectFilterReport, view.BaseReference);
                row[0].Set(integrationConnection.Name).TranslatedDatum = Tr.TranslateMM(icaption);
            }
            return intNameDS;
        }

        /// <summary>
        /// Runs when the connection combo changes. It replaces _selectedIntConn with the connection
        /// whose name matches the untranslated selected value and reloads data through it.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnIntegrationConnectionChanged(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                var ds = view.GetControlDataSet("cmbIntConnection");
                var selectedIntConnName = AlfaUtils.GetSelectedNonTranslatedValueFromDataSet(ds);

                // SingleOrDefault gives null when no name matches, and it throws when two
                // connections share the name; only IntegrationException is caught below.
                _selectedIntConn = _intConnectionsForStereotype.SingleOrDefault(x => x.Name.Equals(selectedIntConnName));

                InitializeData(_selectedIntConn.DataConnection);
            }
            catch (IntegrationException ex)
            {
                view.ErrorState.SetError(ex.GetErrorMessageIncludingResponse());
            }
        }

        /// <summary>
        /// Shows the selected connection's description as text and hint; it reads _selectedIntConn
        /// as set by the connection handlers.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetIntegrationConnectionDescription(IAlfaView view, IAlfaControl ctrl)
        {
            ctrl.Data = _selectedIntConn.Description;
            ctrl.Hint = _selectedIntConn.Description;
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetSearchOptions(IAlfaView view, IAlfaControl ctrl)
        {
            // The keys are the property names Search checks. ComponentName and VersionName pick
            // their own predicates, and any other key goes to the project predicate.
            var searchOptions = new Dictionary<string, string>()
            {
                {"ComponentName","Component Name" },
                {"VersionName","Version Name" },
                {"Name","Project Name" },
                {"Key","Project Key" },
                {"Type","Project Type" },                
            };
            var dataSet = AlfaUtils.CreateDataSetFromDictionary(searchOptions);
            ctrl.DataSet = dataSet;
        }

        /// <summary>
        /// Turns the search pattern and the chosen option into one predicate field. It refilters
        /// the project list only for project options, while component and version predicates apply
        /// when the table is next loaded.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void Search(IAlfaView view, IAlfaControl ctrl)
        {
            // Without a selected connection there is nothing to search, so no predicate is
            // changed.
            var integrationConnNameDS = view.GetControlValue("cmbIntConnection", true);
            if (string.IsNullOrEmpty(integrationConnNameDS))
            {
                return;
            }

            var searchPattern = view.GetControlValue("txtSearchPattern", true);
            // The operation comes from the raw pattern, and the value is that pattern with every *
            // and % removed and lowercased; for example "*Core*" gives the value "core".
            var condition = GetSearchOperation(searchPattern);
            var keyWord = searchPattern.Replace("*", "").Replace("%", "").ToLowerInvariant();

            var searchOptionDS = view.GetControlDataSet("cmbSearchOptions");
            var propertyName = AlfaUtils.GetSelectedNonTranslatedValueFromDataSet(searchOptionDS);
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }
            var filterCondition = new FilterCondition() { PropertyName = propertyName, Operation = condition, Value = keyWord };

            // Only the predicate for the chosen level is replaced; predicates set by earlier
            // searches on other levels remain active.
            if (propertyName.Equals("VersionName"))//Versions
            {
                _projectVersionSearchPredicate = GetProjectVersionPredicate(filterCondition);
            }
            else if (propertyName.Equals("ComponentName"))//Components
            {
                _projectComponentSearchPredicate = GetProjectComponentPredicate(filterCondition);
            }
            else //Projects
            {
                _projectSearchPredicate = GetProjectPredicate(filterCondition);
                // Projects are filtered again from _filteredProjects rather than from the last
                // search result, so each project search starts from the full filtered list.
                _searchedProjects = FilterProjects(_filteredProjects, _projectSearchPredicate);
            }
        }

        /// <summary>
        /// Builds a case-insensitive test on component names from the filter condition. Both the
        /// name and the value are lowercased, so "Core" equals "core".
        /// </summary>
        protected Predicate<ProjectComponent> GetProjectComponentPredicate(FilterCondition condition)
        {
            Predicate<ProjectComponent> predicate = null;

            // Only the four filter strings below produce a predicate; any other gives null, which
            // LoadProjectComponentsInTable treats as no component filter.
            var filterString = GetFilterString(condition);
            switch (filterString)
            {
                case "ComponentNameEquals":
                    predicate = x => x.Name.ToLowerInvariant().Equals(condition.Value.ToLowerInvariant());
                    break;
                case "ComponentNameContains":
                    predicate = x => x.Name.ToLowerInvariant().Contains(condition.Value.ToLowerInvariant());
                    break;
                case "ComponentNameStartsWith":
                    predicate = x => x.Name.ToLowerInvariant().StartsWith(condition.Value.ToLowerInvariant());
                    break;
                case "ComponentNameEndsWith":
                    predicate = x => x.Name.ToLowerInvariant().EndsWith(condition.Value.ToLowerInvariant());
                    break;
            }

            return predicate;
        }

        /// <summary>
        /// Builds the components table shown in the view. It builds nothing until a connection is
        /// selected, because the rows depend on that connection's projects.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void GetProjectComponentsTable(AlfaPresentationDataSet presentationObject)
        {
            try
            {
                if (string.IsNullOrEmpty(presentationObject.View.GetControlValue("cmbIntConnection", true)))
                {
                    return;
                }

                var dataSet = new AlfaDataSet();
                CreateProjectComponentsTableStructure(dataSet);

                var regexPattern = presentationObject.View.GetControlValue("txtSearchPattern", true);

                // Fills the table from _searchedProjects and the current predicates, not from the
                // pattern read above.
                LoadProjectComponentsInTable(dataSet);

                presentationObject.DataSet = dataSet;
            }
            catch (IntegrationException ex)
            {
                // An integration error is thrown again as a plain Exception with the response
                // text; the catch clause below does not handle it, so it leaves this handler.
                throw new Exception(ex.GetErrorMessageIncludingResponse());
            }
            catch (Exception ex)
            {
                // Other errors are stored on the presentation object, and its data set is left
                // unchanged.
                presentationObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Defines the eight table columns in the order of the index constants and gives each a
        /// column-info entry at the same position.
        /// </summary>
        private void CreateProjectComponentsTableStructure(AlfaDataSet ds)
        {
            ds.AddColumn(Helpers.ExtensionsTr.Translate("Component Name", true), AlfaValueType.String, false);
            ds.AddColumn(Helpers.ExtensionsTr.Translate("Version ID", true), AlfaValueType.String, false);
            ds.AddColumn(Helpers.ExtensionsTr.Translate("Version Name", true), AlfaValueType.String, false);
            ds.AddColumn(Helpers.ExtensionsTr.Translate("Project Name", true), AlfaValueType.String, false);
            ds.AddColumn(Helpers.ExtensionsTr.Translate("Project Key", true), AlfaValueType.String, true);
            ds.AddColumn(Helpers.ExtensionsTr.Translate("Project Type", true), AlfaValueType.String, false);
            ds.AddColumn(Helpers.ExtensionsTr.Translate("Project Category", true), AlfaValueType.String, false);
            ds.AddColumn(Helpers.ExtensionsTr.Translate("Mapped Briritor Object", true), AlfaValueType.String, false);

            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(Helpers.ExtensionsTr.Translate("Component Name", true), 0);
            // The version ID column is hidden but still filled, because
            // SaveJIRAProjectComponentInfoInClass reads it from the selected row.
            ds.Info.CreateColInfo(Helpers.ExtensionsTr.Translate("Version ID", true), 1).IsVisible = false;
            ds.Info.CreateColInfo(Helpers.ExtensionsTr.Translate("Version Name", true), 2);
            ds.Info.CreateColInfo(Helpers.ExtensionsTr.Translate("Project Name", true), 3);
            ds.Info.CreateColInfo(Helpers.ExtensionsTr.Translate("Project Key", true), 4);
            ds.Info.CreateColInfo(Helpers.ExtensionsTr.Translate("Project Type", true), 5);
            ds.Info.CreateColInfo(Helpers.ExtensionsTr.Translate("Project Category", true), 6);
            ds.Info.CreateColInfo(Helpers.ExtensionsTr.Translate("Mapped Briritor Object", true), 7);
        }

        /// <summary>
        /// Adds one row for each pair of component and version within each searched project, after
        /// the optional version and component predicates. Each row keeps its component in Tag for
        /// the preview and the save.
        /// </summary>
        private void LoadProjectComponentsInTable(AlfaDataSet ds)
        {
            // Existing usage records of JIRA components, looked up by a key built from the
            // connection reference and the component id, mark components that are already linked.
            var integrationConnectionUsageDict = GetIntegrationConnectionUsageDict("JIRAComponent");

            var localComponentClassSettings = Cntx.ModelSource.Solution.GetClassSettings("LocalComponent", false);
            
            // Loads versions and components for all searched projects in two bulk calls before the
            // loop reads project.Versions and project.Components.
            _projectMgr.GetAllProjectVersions(_searchedProjects);
            _projectMgr.GetAllProjectComponents(_searchedProjects);
            foreach (var project in _searchedProjects)
            {
                var projectVersions = project.Versions;
                var projectComponents = project.Components;

                // FindAll returns new lists, so filtering here does not change the lists stored on
                // the project.
                if (_projectVersionSearchPredicate != null)
                {
                    projectVersions = projectVersions.FindAll(_projectVersionSearchPredicate);
                }//Component
                if (_projectComponentSearchPredicate != null)
                {
                    projectComponents = projectComponents.FindAll(_projectComponentSearchPredicate);
                }

                // A project with no versions gives no rows for its components, because rows are
                // only made inside the version loop.
                foreach (var component in projectComponents)
                {
                    foreach (var version in projectVersions)
                        //when version in project is same as version associated with instance...if available...we will just display it in table
                    {
                        var row = ds.AddEmptyRow();
                        row.Tag = component;
                        // The second part of the reference depends on the data set's count just
                        // after the row is added, so successive rows get different references; the
                        // preview and exit handlers find rows by these references.
                        row.Reference = new AlfaReference(999, -ds.Count);

                        //Component Name
                        row.Values[COMPONENT_NAME_COLUMN_INDEX].Set(component.Name);
                        //Version ID
                        row.Values[VERSION_ID_COLUMN_INDEX].Set(version.Id);
                        //Version Name
                        row.Values[VERSION_NAME_COLUMN_INDEX].Set(version.Name);
                        //Proejct Name
                        row.Values[PROJECT_NAME_COLUMN_INDEX].Set(project.Name);
                        //Project Key
                        row.Values[PROJECT_KEY_COLUMN_INDEX].Set(project.Key);
                        //Project Type
                        row.Values[PROJECT_TYPE_COLUMN_INDEX].Set(project.Type);
                        //Project Category
                        row.Values[PROJECT_CATEGORY_COLUMN_INDEX].Set(project.ProjectCategoryName);
                        //Briritor Mapped Object
                        var integrationConnectionIDKey = GetIntConnUsageDictKey(_selectedIntConn.Reference, component.Id);

                        // The icon needs both a usage record for this connection and component and
                        // the linked version. If a component is linked with version "2.0", its
                        // "1.0" row stays empty and its "2.0" row shows the object.
                        AlfaReference intConnUsageReference = new AlfaReference();
                        //check if version and component mapped to instance is same if its same enter data else dont enter data
                        if (integrationConnectionUsageDict.TryGetValue(integrationConnectionIDKey, out intConnUsageReference) && version.Name==_linkedVersion)
                        {
                            // The cell at column 7, the mapped-object column, is marked as an icon
                            // cell on the row just added, which is the last row.
                            var cellInfo = ds.CreateCellInfo(ds.Rows.Count - 1, 7, AlfaDataSetColSubType.Icon);
                            cellInfo.Data = GetInstanceIcon(intConnUsageReference);

                            // The cell shows the linked object's image, formatted with the
                            // LocalComponent class settings.
                            var imageData = AlfaView.GetBaseRefImage(Cntx.ModelSource, intConnUsageReference, localComponentClassSettings.FormatString, "");
                            row.Values[ALFA_OBJECT_COLUMN_INDEX].Set(imageData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the preview for the row the action refers to by fetching full details of that
        /// row's component; it does nothing when there is no table or no matching row.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPreviewDataSet")]
        public virtual void OnGetPreviewDataSet(AlfaPresentationDataSet presentationObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (presentationObject.DataSet == null)
                {
                    return;
                }
                var row = presentationObject.DataSet.Rows.FindRowByReference(anInfo.Reference);
                if (row == null)
                {
                    return;
                }
                // A row without a ProjectComponent tag gives null here, and GetPreviewDataSet then
                // reads its Id.
                var selectedComponent = row.Tag as ProjectComponent;
                anInfo.DataSet = GetPreviewDataSet(selectedComponent);
            }
            catch (IntegrationException ex)
            {
                presentationObject.View.ErrorState.SetError(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantGetControlDataError), ex.GetErrorMessageIncludingResponse()));
            }
        }

        /// <summary>
        /// Fetches one project's data by key through the project manager.
        /// </summary>
        private Project GetProjectDetails(string projectKey)
        {
            return _projectMgr.GetProjectData(projectKey);
        }

        /// <summary>
        /// Returns one row of component details in the fixed column order below; the fourteen
        /// columns hold these values as strings.
        /// </summary>
        private AlfaDataSet GetPreviewDataSet(ProjectComponent projectComponent)
        {
            // Details come from a new request by component id, not from the list entry held in the
            // row.
            var component = _projectMgr.GetProjectComponentDetail(projectComponent.Id);

            var ds = Cntx.CreateDataSet();
            ds.AddColumn("Id", AlfaValueType.String, false);
            ds.AddColumn("Name", AlfaValueType.String, false);
            ds.AddColumn("Description", AlfaValueType.String, false);
            ds.AddColumn("Project Id", AlfaValueType.String, false);
            ds.AddColumn("Project Key", AlfaValueType.String, false);
            ds.AddColumn("Lead", AlfaValueType.String, false);
            ds.AddColumn("Lead Display Name", AlfaValueType.String, false);
            ds.AddColumn("Assignee Type", AlfaValueType.String, false);
            ds.AddColumn("Assignee", AlfaValueType.String, false);
            ds.AddColumn("Assignee Display Name", AlfaValueType.String, false);
            ds.AddColumn("Real Assignee Type", AlfaValueType.String, false);
            ds.AddColumn("Real Assignee", AlfaValueType.String, false);
            ds.AddColumn("Real Assignee Display Name", AlfaValueType.String, false);
            ds.AddColumn("Is Assignee Type Valid", AlfaValueType.String, false);

            var row = ds.AddEmptyRow();
            row.Values[0].Set(component.Id);
            row.Values[1].Set(component.Name);
            row.Values[2].Set(component.Description);
            row.Values[3].Set(component.ProjectId);
            row.Values[4].Set(component.ProjectKey);
            row.Values[5].Set(component.Lead);
            row.Values[6].Set(component.LeadDisplayName);
            row.Values[7].Set(component.AssigneeType);
            row.Values[8].Set(component.Assignee);
            row.Values[9].Set(component.AssigneeDisplayName);
            row.Values[10].Set(component.RealAssigneeType);
            row.Values[11].Set(component.RealAssignee);
            row.Values[12].Set(component.RealAssigneeDisplayName);
            row.Values[13].Set(component.IsAssigneeTypeValid);
            return ds;
        }

        /// <summary>
        /// Saves the link when the view closes with a positive result. It needs exactly one
        /// selected row whose component is not yet linked anywhere.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView view, bool bRes)
        {
            // A negative result closes the view without changing anything.
            if (!bRes)
                return;

            var filteredProjectComponentsDS = view.GetControlDataSet("pstFilteredProjectComponents");
            if (filteredProjectComponentsDS == null)
            {
                return;
            }

            var selection = filteredProjectComponentsDS.Selection;

            if (selection.Count == 0)
            {
                return;
            }

            // More than one selected row is rejected with an error, and nothing is saved.
            if (selection.Count > 1)
            {
                view.ErrorState.SetError(ExtensionsTr.Tr(Constants.Messages.Error.MultipleJIRAProjectComponentsSelected));
                view.ErrorState.Error = AppError.Error;
                return;
            }
            // The selection holds row references, so the row and its component are looked up
            // through the reference set when the table was loaded.
            var selectedRowRef = selection[0];
            var selectedRow = filteredProjectComponentsDS.Rows.FindRowByReference(selectedRowRef);
            var selectedComponent = selectedRow.Tag as ProjectComponent;

            // Any existing usage record for this component id blocks the link, whichever object
            // holds it, and this check runs before any property is written.
            var integrationConnectionUsageRecords = JIRAContext.GetIntegrationConnectionUsageRecords(Cntx, selectedComponent.Id, "JIRAComponent");
            if (integrationConnectionUsageRecords.Count > 0)
            {
                view.ErrorState.SetError(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.JIRAProjectComponentAlreadyLinked), selectedComponent.Name));
                view.ErrorState.Error = AppError.Error;
                return;
            }

            // Properties are written first and the usage record second, so the record is made only
            // after the object's values are set.
            SaveJIRAProjectComponentInfoInClass(view, selectedRow, selectedComponent);

            // The usage record ties the selected connection, the viewed object and the component
            // id, and marks the component as linked for later checks and for the table icon.
            JIRAContext.CreateOrSaveIntegrationConnUsageInstance(Cntx, _selectedIntConn.Reference, view.BaseReference, selectedComponent.Id, "JIRAComponent");
        }

        /// <summary>
        /// Writes the chosen link into the viewed object. The target property names come from the
        /// selected connection.
        /// </summary>
        private void SaveJIRAProjectComponentInfoInClass(IAlfaView view, AlfaDataSetRow selectedRow, ProjectComponent selectedComponent)
        {
            // Version and project values come from the selected row, since each row pairs the
            // component with one version; the project id and the component id and name come from
            // the component object.
            var versionID = selectedRow.Values[VERSION_ID_COLUMN_INDEX].ToString();
            var versionName = selectedRow.Values[VERSION_NAME_COLUMN_INDEX].ToString();
            var projectName = selectedRow.Values[PROJECT_NAME_COLUMN_INDEX].ToString();
            var projectKey = selectedRow.Values[PROJECT_KEY_COLUMN_INDEX].ToString();

            Cntx.PutValue(view.BaseReference, _selectedIntConn.ProjectIDClassProperty, selectedComponent.ProjectId);
            Cntx.PutValue(view.BaseReference, _selectedIntConn.ProjectNameClassProperty, projectName);
            Cntx.PutValue(view.BaseReference, _selectedIntConn.ProjectKeyClassProperty, projectKey);
            Cntx.PutValue(view.BaseReference, _selectedIntConn.VersionIDClassProperty, versionID);
            Cntx.PutValue(view.BaseReference, _selectedIntConn.VersionNameClassProperty, versionName);
            Cntx.PutValue(view.BaseReference, _selectedIntConn.ComponentIDClassProperty, selectedComponent.Id);
            Cntx.PutValue(view.BaseReference, _selectedIntConn.ComponentNameClassProperty, selectedComponent.Name);
        }
    }
}
