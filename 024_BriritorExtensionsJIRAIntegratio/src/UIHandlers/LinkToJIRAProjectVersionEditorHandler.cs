/*
 * Lets a user link the object behind the current view to a JIRA project version: it shows any
 * existing link on entry, lists the integration connections that fit the object's class and
 * stereotype, searches projects and their versions, and saves the chosen version on exit. Most
 * handlers share state held in inherited fields (_intConnectionsForStereotype, _selectedIntConn,
 * _filteredProjects, _searchedProjects, _projectMgr) and in the two search predicates here. The
 * connection list must be built and a connection selected before the description, the search, the
 * versions table or the exit handler can use _selectedIntConn. Search narrows _searchedProjects
 * and sets the version predicate, and the versions table is then built from those.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using ITPlanSolution;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    [AlfaClass("ViewHandler")]
    public class LinkToJIRAProjectVersionEditorHandler : LinkToJIRAObjectEditorHandlerBase
    {
        /// <summary>
        /// Column positions in the versions table; they must match the order of the AddColumn calls
        /// in CreateProjectVersionsTableStructure, since rows are filled and read back by these
        /// indexes.
        /// </summary>
        private const int VERSION_NAME_COLUMN_INDEX = 0;
        private const int PROJECT_NAME_COLUMN_INDEX = 1;
        private const int PROJECT_KEY_COLUMN_INDEX = 2;
        private const int PROJECT_TYPE_COLUMN_INDEX = 3;
        private const int PROJECT_CATEGORY_COLUMN_INDEX = 4;
        private const int ALFA_OBJECT_COLUMN_INDEX = 5;
        /// <summary>
        /// Control that receives error text when the connection list cannot be loaded, so the
        /// failure is shown instead of thrown.
        /// </summary>
        private const string ProcessingMessageControl = "htmProcessingMessage";

        /// <summary>
        /// Set by Search from a project-field condition and used only to rebuild _searchedProjects
        /// from _filteredProjects.
        /// </summary>
        private Predicate<Project> _projectSearchPredicate;
        /// <summary>
        /// Set by Search from a version-name condition and applied per project while the table
        /// loads; null means every version is listed. A later project search does not clear it, so
        /// both filters can be active together.
        /// </summary>
        private Predicate<ProjectVersion> _projectVersionSearchPredicate;


        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView view)
        {
            base.OnEnterView(view);
            SetLinkedProjectVersion(view);
        }

        /// <summary>
        /// Shows the version and project the object is already linked to; when GetIntConnRef
        /// returns an empty reference the method returns early and both text boxes are left as they
        /// are.
        /// </summary>
        private void SetLinkedProjectVersion(IAlfaView view)
        {
            IAlfaControl linkedProjectVersion = view.FindControl("txtLinkedProjectVersion");
            IAlfaControl associatedProject = view.FindControl("txtAssociatedProject");

            AlfaReference alfaObjRef = GetIntConnRef(view);
            if (alfaObjRef.IsEmpty)
                return;

            linkedProjectVersion.Visible = true;
            associatedProject.Visible = true;
            string projectVersionName = GetLinkedVersionName(view, alfaObjRef);
            string projectName = GetLinkedProjectName(view, alfaObjRef);

            linkedProjectVersion.Data = projectVersionName;
            linkedProjectVersion.Hint = projectVersionName;
            associatedProject.Data = projectName;
            associatedProject.Hint = projectName;
        }

        /// <summary>
        /// Gets the available integration connections
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetIntegrationConnections(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                // The stored name combines class and stereotype; ParseClassName returns the class
                // part and writes the stereotype into the ref argument.
                string className = Cntx.GetClassAndStereotypeName(view.BaseReference);
                var stereotype = string.Empty;
                className = AlfaClass.ParseClassName(className, ref stereotype);

                // Only connections with no level-1 pattern class whose level-2 class equals this
                // object's class are kept. An empty stereotype list accepts any stereotype.
                // Project objects are checked against the project stereotype list, all other
                // classes against the pattern-class stereotype list.
                var allIntegrationConnections = JIRAContext.GetIntegrationConnections(Cntx);
                if (className.Equals("Project"))
                    _intConnectionsForStereotype = allIntegrationConnections.Where(x => string.IsNullOrEmpty(x.Level1PatternClass)
                                                                                    && x.Level2PatternClass.Equals(className)
                                                                                    && (x.Level2ProjectStereotypes.Count == 0 ||
                                                                                         x.Level2ProjectStereotypes.Contains(stereotype)));
                else
                    _intConnectionsForStereotype = allIntegrationConnections.Where(x => string.IsNullOrEmpty(x.Level1PatternClass)
                                                                         && x.Level2PatternClass.Equals(className)
                                                                         && (x.Level2PatternClassStereotypes.Count == 0 ||
                                                                              x.Level2PatternClassStereotypes.Contains(stereotype)));
                                                   
                var dataset = GetIntegrationConnectionsDataSet(view);
                // Restores a connection chosen earlier, so reloading the list keeps the selection
                // and its loaded data.
                var prevItem = GetSelectedIntConnName(view);
                if (!string.IsNullOrEmpty(prevItem))
                {
                    SetSelectedIntegrationConnection(prevItem);
                    // The stored name may no longer resolve to a connection; in that case nothing
                    // is selected and no data is loaded.
                    if (_selectedIntConn.Reference != null)
                    {
                        dataset.Select(prevItem, true);
                        InitializeData(_selectedIntConn.DataConnection);
                    }
                }

                ctrl.DataSet = dataset;
            }
            catch (IntegrationException ex)
            {
                ShowProcessingMessage(ProcessingMessageControl,
                    string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantGetControlDataError), ex.GetErrorMessageIncludingResponse()),
                    view, MessageType.Error);
            }
            catch (Exception ex)
            {
                ShowProcessingMessage(ProcessingMessageControl,
                    string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantGetControlDataError), ex.GetCombinedMessageFromExceptions()),
                    view, MessageType.Error);
            }
        }

        /// <summary>
        /// Builds a single-column list whose stored value is the connection name and whose
        /// displayed, translated text is a caption built from the connection's level-2 filter
        /// report and the current object. The selection handlers read the stored value back, so
        /// they get the name and not the caption.
        /// </summary>
        private AlfaDataSet GetIntegrationConnectionsDataSet(IAlfaView view)
        {
            var columns = new AlfaStrArray
            {
                "Name"
            };
            var ds = new AlfaDataSet(columns);
            foreach (var intConnData in _intConnectionsForStereotype)
            {
                var row = ds.AddEmptyRow();
                var regex = intConnData.Level2ObjectFilterReport;
                var caption = GetIntegrationConnectionCaption(intConnData, regex, view.BaseReference);

                row[0].Set(intConnData.Name).TranslatedDatum = Tr.TranslateMM(caption);
            }

            return ds;
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnIntegrationConnectionChanged(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                // Reads the stored connection name, not the displayed caption, then reloads the
                // data for that connection.
                var selectedValue = AlfaUtils.GetSelectedNonTranslatedValueFromDataSet(view.GetControlDataSet("cmbIntConnection"));
                SetSelectedIntegrationConnection(selectedValue);
                InitializeData(_selectedIntConn.DataConnection);
            }
            catch (IntegrationException ex)
            {
                view.ErrorState.SetError(ex.GetErrorMessageIncludingResponse());
            }
        }

        /// <summary>
        /// Assumes a connection has already been selected; it reads the description of
        /// _selectedIntConn directly.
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
            // Keys are the property names passed to FilterCondition.PropertyName, and
            // "VersionName" is treated separately in Search; values are the labels shown to the
            // user.
            var searchOptions = new Dictionary<string, string>
            {
                {"VersionName", "Version Name"},
                {"Name", "Project Name"},
                {"Key", "Project Key"},
                {"Type", "Project Type"}
            };

            ctrl.DataSet = AlfaUtils.CreateDataSetFromDictionary(searchOptions);
        }

        /// <summary>
        /// Search only updates the predicates and _searchedProjects; the table shows the result
        /// when its presentation data is next requested. It returns without changing anything when
        /// no connection or no search option is selected.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void Search(IAlfaView view, IAlfaControl ctrl)
        {
            var integrationConnValue = view.GetControlValue("cmbIntConnection", true);
            if (string.IsNullOrEmpty(integrationConnValue))
                return;

            var srcPattern = view.GetControlValue("txtSearchPattern", true);
            // The operation is worked out from the raw pattern before the wildcards are removed,
            // so it can still see them. For example "*abc%" gives its operation from the original
            // text, while the compared value becomes "abc".
            var op = GetSearchOperation(srcPattern);
            var pattern = srcPattern.Replace("*", "").Replace("%", "").ToLowerInvariant();

            var searchOption = AlfaUtils.GetSelectedNonTranslatedValueFromDataSet(view.GetControlDataSet("cmbSearchOptions"));
            if (string.IsNullOrEmpty(searchOption))
                return;

            var searchCondition = new FilterCondition
            {
                PropertyName = searchOption,
                Operation = op,
                Value = pattern
            };

            // A version-name search sets only the version predicate and leaves _searchedProjects
            // unchanged. Any other option filters the projects loaded for the connection into
            // _searchedProjects.
            if (searchOption.Equals("VersionName"))
                _projectVersionSearchPredicate = GetProjectVersionPredicate(searchCondition);
            else
            {
                _projectSearchPredicate = GetProjectPredicate(searchCondition);
                _searchedProjects = FilterProjects(_filteredProjects, _projectSearchPredicate);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void GetProjectVersionsTable(AlfaPresentationDataSet presentationObject)
        {
            try
            {
                // With no connection selected, no dataset is assigned and the table stays empty.
                if (string.IsNullOrEmpty(presentationObject.View.GetControlValue("cmbIntConnection", true)))
                    return;

                var ds = new AlfaDataSet();
                CreateProjectVersionsTableStructure(ds);

                var txtPattern = presentationObject.View.GetControlValue("txtSearchPattern", true);
                LoadProjectVersionsInTable(ds);
                presentationObject.DataSet = ds;
            }
            catch (IntegrationException ex)
            {
                throw new Exception(ex.GetErrorMessageIncludingResponse());
            }
            catch (Exception ex)
            {
                // Other failures are recorded on the presentation's error state instead of being
                // thrown.
                presentationObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Adds the six columns and their column info in the same order as the index constants.
        /// </summary>
        private void CreateProjectVersionsTableStructure(AlfaDataSet ds)
        {
            ds.AddColumn(ExtensionsTr.Translate("Version Name", true), AlfaValueType.String, false);
            ds.AddColumn(ExtensionsTr.Translate("Project Name", true), AlfaValueType.String, false);
            ds.AddColumn(ExtensionsTr.Translate("Project Key", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Project Type", true), AlfaValueType.String, false);
            ds.AddColumn(ExtensionsTr.Translate("Project Category", true), AlfaValueType.String, false);
            ds.AddColumn(ExtensionsTr.Translate("Mapped Briritor Object", true), AlfaValueType.String, false);

            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(ExtensionsTr.Translate("Version Name", true), VERSION_NAME_COLUMN_INDEX);
            ds.Info.CreateColInfo(ExtensionsTr.Translate("Project Name", true), PROJECT_NAME_COLUMN_INDEX);
            ds.Info.CreateColInfo(ExtensionsTr.Translate("Project Key", true), PROJECT_KEY_COLUMN_INDEX);
            ds.Info.CreateColInfo(ExtensionsTr.Translate("Project Type", true), PROJECT_TYPE_COLUMN_INDEX);
            ds.Info.CreateColInfo(ExtensionsTr.Translate("Project Category", true), PROJECT_CATEGORY_COLUMN_INDEX);
            ds.Info.CreateColInfo(ExtensionsTr.Translate("Mapped Briritor Object", true), ALFA_OBJECT_COLUMN_INDEX);
        }

        /// <summary>
        /// Adds one row per version of each searched project. Each row keeps the ProjectVersion in
        /// Tag for preview and exit, and the last column shows the object already mapped to that
        /// version under the selected connection.
        /// </summary>
        private void LoadProjectVersionsInTable(AlfaDataSet ds)
        {
            var intUsage = GetIntegrationConnectionUsageDict("JIRAVersion");
            var appClassSettings = Cntx.ModelSource.Solution.GetClassSettings("Application", false);
            // Loads versions for every searched project before the loop reads project.Versions.
            _projectMgr.GetAllProjectVersions(_searchedProjects);
            foreach (var project in _searchedProjects)
            {
                var projectVersions = project.Versions;
                if (_projectVersionSearchPredicate != null)
                    projectVersions = projectVersions.FindAll(_projectVersionSearchPredicate);

                foreach (var projectVersion in projectVersions)
                {
                    var row = ds.AddEmptyRow();
                    row.Tag = projectVersion;
                    // Each row gets a distinct negative reference built from the current count, so
                    // FindRowByReference in the preview and exit handlers can find the row again.
                    row.Reference = new AlfaReference(999, -ds.Count);
                    row.Values[VERSION_NAME_COLUMN_INDEX].Set(projectVersion.Name);
                    row.Values[PROJECT_NAME_COLUMN_INDEX].Set(project.Name);
                    row.Values[PROJECT_KEY_COLUMN_INDEX].Set(project.Key);
                    row.Values[PROJECT_TYPE_COLUMN_INDEX].Set(project.Type);
                    row.Values[PROJECT_CATEGORY_COLUMN_INDEX].Set(project.ProjectCategoryName);

                    // Usage entries are keyed by connection reference plus version id, so a
                    // version linked through a different connection does not show a mapped object
                    // here.
                    var versionKey = GetIntConnUsageDictKey(_selectedIntConn.Reference, projectVersion.Id);
                    var alfaRef = new AlfaReference();
                    if (intUsage.TryGetValue(versionKey, out alfaRef))
                    {
                        // After AddEmptyRow, Rows.Count() - 1 is the index of the row just added,
                        // so the icon goes into that row's mapped-object cell.
                        ds.CreateCellInfo(ds.Rows.Count() - 1, ALFA_OBJECT_COLUMN_INDEX, AlfaDataSetColSubType.Icon).Data = GetInstanceIcon(alfaRef);
                        // The mapped object is shown as text using the format string from the
                        // Application class settings.
                        var stringRepresForInstance = AlfaView.GetBaseRefImage(Cntx.ModelSource, alfaRef, appClassSettings.FormatString, "");
                        row.Values[ALFA_OBJECT_COLUMN_INDEX].Set(stringRepresForInstance);
                    }
                }
            }
        }
    
		[AlfaMethod("ViewHandler", "OnGetPreviewDataSet")]
        public virtual void OnGetPreviewDataSet(AlfaPresentationDataSet presentationObject, AlfaActionInfo anInfo)
        {
            // Shows the selected version's raw fields as a one-row preview. Nothing is shown when
            // the table has no data or the clicked reference matches no row.
            try
            {
                if (presentationObject.DataSet == null)
                    return;
                var selectedRow = presentationObject.DataSet.Rows.FindRowByReference(anInfo.Reference);
                if (selectedRow == null)
                    return;

                var projectVersion = selectedRow.Tag as ProjectVersion;
                anInfo.DataSet = GetPreviewDataSet(projectVersion);
            }
            catch (IntegrationException ex)
            {
                presentationObject.View.ErrorState.SetError(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantGetControlDataError), ex.GetErrorMessageIncludingResponse()));
            }
        }

        private Project GetProjectDetails(string projectKey)
        {
            return _projectMgr.GetProjectData(projectKey);
        }

        /// <summary>
        /// Builds one row holding the version's id, name, description, archived and released flags,
        /// and project id, in that column order.
        /// </summary>
        private AlfaDataSet GetPreviewDataSet(ProjectVersion projectVersion)
        {
            var ds = Cntx.CreateDataSet();
            ds.AddColumn("Id", AlfaValueType.String, false);
            ds.AddColumn("Name", AlfaValueType.String, false);
            ds.AddColumn("Description", AlfaValueType.String, false);
            ds.AddColumn("Archived", AlfaValueType.String, false);
            ds.AddColumn("Released", AlfaValueType.String, false);
            ds.AddColumn("Project Id", AlfaValueType.String, false);
            var row = ds.AddEmptyRow();
            row.Values[0].Set(projectVersion.Id);
            row.Values[1].Set(projectVersion.Name);
            row.Values[2].Set(projectVersion.Description);
            row.Values[3].Set(projectVersion.Archived);
            row.Values[4].Set(projectVersion.Released);
            row.Values[5].Set(projectVersion.ProjectId);

            return ds;
        }

        /// <summary>
        /// Runs only when the view is confirmed (bRes true). With no row selected it returns
        /// without saving or reporting an error. Choosing more than one version is reported as an
        /// error and nothing is saved.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView view, bool bRes)
        {
            if (!bRes)
                return;

            var ds = view.GetControlDataSet("pstFilteredProjectVersions");
            if (ds == null)
                return;

            var selRef = ds.Selection;
            if (selRef.Count == 0)
                return;

            if (selRef.Count > 1)
            {
                view.ErrorState.SetError(ExtensionsTr.Tr(Constants.Messages.Error.MultipleJIRAProjectVersionsSelected));
                view.ErrorState.Error = AppError.Error;
                return;
            }

            var datarow = ds.Rows.FindRowByReference(selRef[0]);
            var projectVersion = datarow.Tag as ProjectVersion;
            // Usage records are looked up by version id alone, so a version linked to any object
            // blocks a second link, and its name appears in the error.
            var usages = JIRAContext.GetIntegrationConnectionUsageRecords(Cntx, projectVersion.Id, "JIRAVersion");
            if (usages.Count > 0)
            {
                view.ErrorState.SetError(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.JIRAProjectVersionAlreadyLinked), projectVersion.Name));
                view.ErrorState.Error = AppError.Error;
                return;
            }

            // The project and version fields are written on the object first, and the usage record
            // tying connection, object and version id is created after them.
            SaveJIRAProjectVersionInfoInClass(view, datarow, projectVersion);
            JIRAContext.CreateOrSaveIntegrationConnUsageInstance(Cntx, _selectedIntConn.Reference, view.BaseReference, projectVersion.Id, "JIRAVersion");
        }

        /// <summary>
        /// The target property names come from the selected connection. Project name and key are
        /// read from the row's cells, while the ids and the version name come from the
        /// ProjectVersion object.
        /// </summary>
        private void SaveJIRAProjectVersionInfoInClass(IAlfaView view, AlfaDataSetRow selectedRow, ProjectVersion selectedVersion)
        {
            var projectName = selectedRow.Values[PROJECT_NAME_COLUMN_INDEX].ToString();
            var projectKey = selectedRow.Values[PROJECT_KEY_COLUMN_INDEX].ToString();

            Cntx.PutValue(view.BaseReference, _selectedIntConn.ProjectIDClassProperty, selectedVersion.ProjectId);
            Cntx.PutValue(view.BaseReference, _selectedIntConn.ProjectNameClassProperty, projectName);
            Cntx.PutValue(view.BaseReference, _selectedIntConn.ProjectKeyClassProperty, projectKey);
            Cntx.PutValue(view.BaseReference, _selectedIntConn.VersionIDClassProperty, selectedVersion.Id);
            Cntx.PutValue(view.BaseReference, _selectedIntConn.VersionNameClassProperty, selectedVersion.Name);
        }
    }
}
