/*
 * Drives the dialog that links the current model object to a JIRA project through a configured
 * integration connection. On entry it shows any project already linked, and the connection list is
 * filtered by the object's class and stereotype. Choosing a connection initializes the project
 * data for it. Search narrows _filteredProjects into _searchedProjects, which GetProjectsTable
 * renders with a column marking projects already mapped, and the preview fetches full details by
 * project key. When the view exits with bRes true, one selected project that is not yet linked is
 * written into the object's configured properties and recorded as a usage of the selected
 * connection; because several handlers read _selectedIntConn and _searchedProjects, a connection
 * must be selected and a search run before the description, table and exit steps rely on them.
 */
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using ITPlanSolution;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    [AlfaClass("ViewHandler")]
    public class LinkToJIRAProjectEditorHandler : LinkToJIRAObjectEditorHandlerBase
    {
        /// <summary>
        /// Column positions in the projects table; they must follow the order of the AddColumn
        /// calls in CreateProjectTableStructure, because rows are written by these indexes.
        /// </summary>
        const int PROJECT_NAME_COLUMN_INDEX = 0;
        const int PROJECT_KEY_COLUMN_INDEX = 1;
        const int PROJECT_TYPE_COLUMN_INDEX = 2;
        const int PROJECT_CATEGORY_COLUMN_INDEX = 3;
        const int ALFA_OBJECT_COLUMN_INDEX = 4;

        /// <summary>
        /// Control that GetIntegrationConnections uses to show load errors, since that handler
        /// reports through a message control rather than the view's error state.
        /// </summary>
        const string ProcessingMessageControl = "htmProcessingMessage";

        [AlfaMethod("ViewHandler", nameof(OnEnterView))]
        public override void OnEnterView(IAlfaView view)
        {
            base.OnEnterView(view);
            SetLinkedProject(view);
        }

        private void SetLinkedProject(IAlfaView view)
        {
            IAlfaControl ctrlLinkedProject = view.FindControl("txtLinkedProject");
            AlfaReference intConnRef = GetIntConnRef(view);

            // With no connection reference the linked-project control is left untouched, so it is
            // only made visible and filled when a link exists.
            if (intConnRef.IsEmpty)
            {
                return;
            }

            ctrlLinkedProject.Visible = true;
            string projectName = GetLinkedProjectName(view, intConnRef);
            view.SetControlValue("txtLinkedProject", projectName);
            ctrlLinkedProject.Data = projectName;
            ctrlLinkedProject.Hint = projectName;
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetIntegrationConnections(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                // ParseClassName splits the combined class-and-stereotype name, returning the
                // class and writing the stereotype into the ref argument.
                string classNameWithStereotype = Cntx.GetClassAndStereotypeName(view.BaseReference);
                string stereotype = string.Empty;
                string className = AlfaClass.ParseClassName(classNameWithStereotype, ref stereotype);


                List<Data.Models.JIRADBConnection> allIntConnectionsForCurrentClass = JIRAContext.GetIntegrationConnections(Cntx);

                // Project objects are matched against the connection's project stereotype list,
                // every other class against its pattern-class stereotype list, and an empty list
                // accepts any stereotype. For example, a Project with stereotype X matches a
                // connection for class Project whose Level1ProjectStereotypes is empty or contains
                // X, but not one listing only Y.
                if (className.Equals("Project"))
                {
                    // Where is deferred, so the filter runs each time the field is enumerated, as
                    // in GetIntegrationConnectionsDataSet.
                    _intConnectionsForStereotype = allIntConnectionsForCurrentClass.
                            Where(x => x.Level1PatternClass.Equals(className) &&
                            (x.Level1ProjectStereotypes.Count == 0 || x.Level1ProjectStereotypes.Contains(stereotype)));
                }
                else
                {
                    _intConnectionsForStereotype = allIntConnectionsForCurrentClass.
                           Where(x => x.Level1PatternClass.Equals(className) &&
                           (x.Level1PatternClassStereotypes.Count == 0 || x.Level1PatternClassStereotypes.Contains(stereotype)));
                }

                AlfaDataSet allIntConnectionsDataSet = GetIntegrationConnectionsDataSet(view);
                string selectedIntConnName = GetSelectedIntConnName(view);
                // When a connection name is already chosen, it is re-selected in the combo data
                // set and its project data is initialized before the data set is handed to the
                // control.
                if (!string.IsNullOrEmpty(selectedIntConnName))
                {
                    allIntConnectionsDataSet.Select(selectedIntConnName, true);
                    SetSelectedIntegrationConnection(selectedIntConnName);
                    InitializeData(_selectedIntConn.DataConnection);
                }
                ctrl.DataSet = allIntConnectionsDataSet;
            }
            catch (IntegrationException ex)
            {
                // IntegrationException messages include the service response and other exceptions
                // use their combined messages; both are shown in the processing-message control
                // instead of failing the data load.
                this.ShowProcessingMessage(ProcessingMessageControl, string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantGetControlDataError), ex.GetErrorMessageIncludingResponse()), view, MessageType.Error);
            }
            catch (Exception ex)
            {
                this.ShowProcessingMessage(ProcessingMessageControl, string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantGetControlDataError), ex.GetCombinedMessageFromExceptions()), view, MessageType.Error);
            }
        }

        private AlfaDataSet GetIntegrationConnectionsDataSet(IAlfaView view)
        {
            // A single Name column holds the raw connection name as its value and the translated
            // caption as display text, which lets OnIntegrationConnectionChanged read back the
            // untranslated name.
            var stringArray = new AlfaStrArray() { "Name" };
            var allIntConnectionsDataSet = new AlfaDataSet(stringArray);

            foreach (JIRADBConnection item in _intConnectionsForStereotype)
            {
                AlfaDataSetRow row = allIntConnectionsDataSet.AddEmptyRow();
                string integrationConnectionCaption = GetIntegrationConnectionCaption(item, item.Level1ObjectFilterReport, view.BaseReference);
                row[0].Set(item.Name).TranslatedDatum = AlfaCore.Tr.TranslateMM(integrationConnectionCaption);
            }

            return allIntConnectionsDataSet;
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnIntegrationConnectionChanged(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                // The non-translated value is the connection name stored by
                // GetIntegrationConnectionsDataSet, not the displayed caption.
                string selectedConnectionName = AlfaUtils.GetSelectedNonTranslatedValueFromDataSet(view.GetControlDataSet("cmbIntConnection"));
                SetSelectedIntegrationConnection(selectedConnectionName);
                InitializeData(_selectedIntConn.DataConnection);
            }
            catch (IntegrationException ex)
            {
                // Failures are reported on the view's error state; exception types other than
                // IntegrationException are not caught here.
                view.ErrorState.SetError(ex.GetErrorMessageIncludingResponse());
                return;
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetIntegrationConnectionDescription(IAlfaView view, IAlfaControl ctrl)
        {
            // Reads _selectedIntConn, so a connection must already have been selected by
            // GetIntegrationConnections or OnIntegrationConnectionChanged.
            ctrl.Data = _selectedIntConn.Description;
            ctrl.Hint = _selectedIntConn.Description;
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetSearchOptions(IAlfaView view, IAlfaControl ctrl)
        {
            // Keys are Project property names and become the FilterCondition PropertyName in
            // Search; the values are only the labels shown in the combo.
            Dictionary<string, string> options = new Dictionary<string, string>
            {
                { nameof(Project.Name),"Project Name" },
                { nameof(Project.Key),"Project Key" },
                { nameof(Project.Type),"Project Type"}
            };
            ctrl.DataSet = AlfaUtils.CreateDataSetFromDictionary(options);
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void Search(IAlfaView view, IAlfaControl ctrl)
        {
            // Without a selected connection, or further down without a search property, the method
            // returns and _searchedProjects keeps its previous contents.
            if (string.IsNullOrEmpty(view.GetControlValue("cmbIntConnection")))
            {
                return; // No intConnection was selected
            }
            string searchPattern = view.GetControlValue("txtSearchPattern");
            // The operation is derived from the raw pattern before the wildcards are stripped, so
            // GetSearchOperation still sees any * or %; the text is then reduced, e.g. "*Alpha%"
            // becomes "alpha".
            FilterConditionOperation filterConditionOperation = GetSearchOperation(searchPattern);
            string searchText = searchPattern.Replace("*", "").Replace("%", "").ToLowerInvariant();
            string selectedPropertyColumnName = AlfaUtils.GetSelectedNonTranslatedValueFromDataSet(view.GetControlDataSet("cmbSearchOptions"));

            if (string.IsNullOrEmpty(selectedPropertyColumnName))
                return;

            FilterCondition searchCondition = new FilterCondition
            {
                PropertyName = selectedPropertyColumnName,
                Operation = filterConditionOperation,
                Value = searchText
            };

            // The predicate filters _filteredProjects, and the result in _searchedProjects is what
            // GetProjectsTable displays.
            Predicate<Project> searchPredicate = GetProjectPredicate(searchCondition);
            _searchedProjects = FilterProjects(_filteredProjects, searchPredicate);
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void GetProjectsTable(AlfaPresentationDataSet presentationObject)
        {
            try
            {
                // Without a selected connection no table is built or assigned.
                if (string.IsNullOrEmpty(presentationObject.View.GetControlValue("cmbIntConnection")))
                {
                    return; // No intConnection was selected
                }
                
                AlfaDataSet ds = new AlfaDataSet();
                CreateProjectTableStructure(ds);
                string searchText = presentationObject.View.GetControlValue("txtSearchPattern");
                LoadProjectsInProjectTable(ds);

                presentationObject.DataSet = ds;
            }
            catch (IntegrationException ex)
            {
                // The IntegrationException is rethrown as a plain Exception carrying the response
                // text; since it is thrown from a catch block, the following catch does not handle
                // it and it reaches the caller, while any other error is recorded on the
                // presentation's error state.
                throw new Exception(ex.GetErrorMessageIncludingResponse());
            }
            catch (Exception ex)
            {
                presentationObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Each column is added and then registered in the column info under the same translated
        /// caption at the index of the matching constant; changing one list without the other
        /// misaligns the rows.
        /// </summary>
        private void CreateProjectTableStructure(AlfaDataSet ds)
        {
            ds.AddColumn(ExtensionsTr.Translate(nameof(Project.Name)), AlfaValueType.Unknown);
            ds.AddColumn(ExtensionsTr.Translate(nameof(Project.Key)), AlfaValueType.Unknown, true);
            ds.AddColumn(ExtensionsTr.Translate(nameof(Project.Type)), AlfaValueType.Unknown);
            ds.AddColumn(ExtensionsTr.Translate("Category"), AlfaValueType.Unknown);
            ds.AddColumn(ExtensionsTr.Translate("Mapped Briritor Object"), AlfaValueType.Unknown);

            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(ExtensionsTr.Translate(nameof(Project.Name)), PROJECT_NAME_COLUMN_INDEX);
            ds.Info.CreateColInfo(ExtensionsTr.Translate(nameof(Project.Key)), PROJECT_KEY_COLUMN_INDEX);
            ds.Info.CreateColInfo(ExtensionsTr.Translate(nameof(Project.Type)), PROJECT_TYPE_COLUMN_INDEX);
            ds.Info.CreateColInfo(ExtensionsTr.Translate("Category"), PROJECT_CATEGORY_COLUMN_INDEX);
            ds.Info.CreateColInfo(ExtensionsTr.Translate("Mapped Briritor Object"), ALFA_OBJECT_COLUMN_INDEX);
        }

        private void LoadProjectsInProjectTable(AlfaDataSet ds)
        {
            // The usage dictionary is looked up by a key built from the connection reference and
            // the project id, so only links made through the selected connection mark a row.
            Dictionary<string, AlfaReference> integrationConnectionUsageDict = GetIntegrationConnectionUsageDict("JIRAProject");
            Cntx.ModelSource.Solution.GetClassImageProperties("ICTObject");
            AlfaClassSettings settings = Cntx.ModelSource.Solution.GetClassSettings("ICTObject", false);

            // Enumerates _searchedProjects, so Search must have run; each row keeps its Project in
            // Tag for OnExitView.
            foreach (Project project in _searchedProjects)
            {
                AlfaDataSetRow row = ds.AddEmptyRow();
                row.Tag = project;
                // Each row gets a reference built from the negated data set count right after the
                // row was added, which OnGetPreviewDataSet and OnExitView resolve with
                // FindRowByReference.
                row.Reference = new AlfaReference(999, -ds.Count);
                row.Values[PROJECT_NAME_COLUMN_INDEX].Set(project.Name);
                row.Values[PROJECT_KEY_COLUMN_INDEX].Set(project.Key);
                row.Values[PROJECT_TYPE_COLUMN_INDEX].Set(project.Type);
                row.Values[PROJECT_CATEGORY_COLUMN_INDEX].Set(project.ProjectCategoryName);

                var key = GetIntConnUsageDictKey(_selectedIntConn.Reference, project.Id);
                AlfaReference ictRef = new AlfaReference();
                // For a linked project, the last column of the row just added (Rows.Count - 1)
                // shows the linked object's icon and its name formatted with the ICTObject class
                // format string; for unlinked projects that column stays empty.
                if (integrationConnectionUsageDict.TryGetValue(key, out ictRef))
                {
                    ds.CreateCellInfo(ds.Rows.Count - 1, ALFA_OBJECT_COLUMN_INDEX, AlfaDataSetColSubType.Picture).Data = GetInstanceIcon(ictRef);
                    string objName = AlfaView.GetBaseRefImage(Cntx.ModelSource, ictRef, settings.FormatString, "");
                    row.Values[ALFA_OBJECT_COLUMN_INDEX].Set(objName);
                }
            }
        }

        [AlfaMethod("ViewHandler", nameof(OnGetPreviewDataSet))]
        public virtual void OnGetPreviewDataSet(AlfaPresentationDataSet presentationObject, AlfaActionInfo anInfo)
        {
            try
            {
                var ds = presentationObject.DataSet;
                if (ds == null)
                {
                    return;
                }

                // A missing data set or row ends the call silently with no preview.
                var row = ds.Rows.FindRowByReference(anInfo.Reference);
                if (row == null)
                {
                    return;
                }
                // Only the key is read from the table row; the full details, including components,
                // versions, issue types and roles, are fetched through _projectMgr by that key.
                string projectKey = row.Values[PROJECT_KEY_COLUMN_INDEX].ToString();
                Project project = GetProjectDetails(projectKey);
                anInfo.DataSet = GetPreviewDataSet(project);
                return;
            }
            catch (IntegrationException ex)
            {
                // Only IntegrationException is caught; other errors propagate to the caller.
                presentationObject.View.ErrorState.SetError(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.AdifAssistantGetControlDataError), ex.GetErrorMessageIncludingResponse()));
            }
        }

        private Project GetProjectDetails(string projectKey)
        {
            return _projectMgr.GetProjectData(projectKey);
        }

        private AlfaDataSet GetPreviewDataSet(Project project)
        {
            AlfaDataSet ds = Cntx.CreateDataSet();
            ds.AddColumn("Id", AlfaValueType.Unknown);
            ds.AddColumn("Name", AlfaValueType.Unknown);
            ds.AddColumn("Key", AlfaValueType.Unknown);
            ds.AddColumn("Type", AlfaValueType.Unknown);
            ds.AddColumn("Description", AlfaValueType.Unknown);
            ds.AddColumn("Lead", AlfaValueType.Unknown);
            ds.AddColumn("Project Category Id", AlfaValueType.Unknown);
            ds.AddColumn("Project Category Name", AlfaValueType.Unknown);
            ds.AddColumn("Components", AlfaValueType.Unknown);
            ds.AddColumn("Versions", AlfaValueType.Unknown);
            ds.AddColumn("Issue Types", AlfaValueType.Unknown);
            ds.AddColumn("Roles", AlfaValueType.Unknown);

            var row = ds.AddEmptyRow();
            row.Values[0].Set(project.Id);
            row.Values[1].Set(project.Name);
            row.Values[2].Set(project.Key);
            row.Values[3].Set(project.Type);
            row.Values[4].Set(project.Description);
            row.Values[5].Set(project.LeadDisplayName);
            // Category cells stay empty when the project has no category id.
            if (project.ProjectCategoryId != null)
            {
                row.Values[6].Set(project.ProjectCategoryId);
                row.Values[7].Set(project.ProjectCategoryName);
            }
            // List-valued properties are flattened to comma-separated names, e.g. components A and
            // B become "A, B"; an empty list gives an empty string.
            string components = String.Join(", ", project.Components.Select(x => x.Name).ToArray());
            string versions = String.Join(", ", project.Versions.Select(x => x.Name).ToArray());
            string issueTypes = String.Join(", ", project.IssueTypes.Select(x => x.Name).ToArray());
            string roles = String.Join(", ", project.Roles.ToArray());

            row.Values[8].Set(components);
            row.Values[9].Set(versions);
            row.Values[10].Set(issueTypes);
            row.Values[11].Set(roles);

            return ds;
        }

        [AlfaMethod("ViewHandler", nameof(OnExitView))]
        public virtual void OnExitView(IAlfaView view, bool bRes)
        {
            // The variable holds the projects list data set, not connections; nothing is saved
            // when bRes is false or the list has no data.
            AlfaDataSet allIntConnectionsDataSet = view.GetControlDataSet("pstFilteredProjects");
            if (!bRes || allIntConnectionsDataSet == null)
            {
                return;
            }
            AlfaRefArray selection = allIntConnectionsDataSet.Selection;
            // No selection leaves the object unlinked without error, while more than one selection
            // sets an error and saves nothing.
            if (selection.Count == 0)
            {
                return;
            }
            else if (selection.Count > 1)
            {
                view.ErrorState.SetError(ExtensionsTr.Tr(Constants.Messages.Error.MultipleJIRAProjectsSelected));
                view.ErrorState.Error =AppError.Error;
                return;
            }
            // Tag holds the Project stored by LoadProjectsInProjectTable.
            Project selectedProject = allIntConnectionsDataSet.Rows.FindRowByReference(selection[0]).Tag as Project;

            // If usage records of type JIRAProject already exist for this project id, the link is
            // refused with an error naming the project.
            if (JIRAContext.GetIntegrationConnectionUsageRecords(Cntx, selectedProject.Id, "JIRAProject").Count > 0)
            {
                view.ErrorState.SetError(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.JIRAProjectAlreadyLinked), selectedProject.Name));
                view.ErrorState.Error = AppError.Error;
                return;
            }

            // Project id, name and key are written to the object first; the usage record then ties
            // the selected connection, this object and the project id together under the same
            // JIRAProject type that GetIntegrationConnectionUsageDict is queried for.
            SaveJIRAProjectInfoInProjectClass(view, selectedProject);
            JIRAContext.CreateOrSaveIntegrationConnUsageInstance(Cntx, _selectedIntConn.Reference, view.BaseReference, selectedProject.Id, "JIRAProject");
        }

        private void SaveJIRAProjectInfoInProjectClass(IAlfaView view, Project selectedProject)
        {
            // The target property names come from the selected connection, so each connection
            // decides where the JIRA values are stored on the object.
            Cntx.PutValue(view.BaseReference, _selectedIntConn.ProjectIDClassProperty, selectedProject.Id);
            Cntx.PutValue(view.BaseReference, _selectedIntConn.ProjectNameClassProperty, selectedProject.Name);
            Cntx.PutValue(view.BaseReference, _selectedIntConn.ProjectKeyClassProperty, selectedProject.Key);
        }
    }
}
