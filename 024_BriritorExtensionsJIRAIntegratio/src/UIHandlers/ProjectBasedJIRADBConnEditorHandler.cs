/*
 * Drives the editor view that configures a project-based integration over a data connection. It
 * fills comboboxes for data connections, project filters, integration types, patterns, per-level
 * stereotypes, object filter reports, property mappings and event templates, and restores each
 * saved choice from view.BaseReference. OnEnterView creates the business object `_handler`, which
 * nearly every other method needs. OnIntegrationPatternChanged replaces
 * `_selectedIntegrationPatternInfo`, and most level-dependent methods read that field. The
 * property-mapping fillers form a chain: each sets its own data set, then refills the next
 * combobox, and each list leaves out properties already picked further up. OnExitView checks the
 * object filter reports against the pattern's classes and then saves the selected stereotypes.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using ITPlanSolution;
using Briritor.Extensions.JIRAIntegration.Common;
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using System.Text;
using Briritor.Extensions.JIRAIntegration.Exceptions;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    /// <summary>
    /// Registered as an editor handler through the AlfaClass attribute. Each public method tagged
    /// with AlfaMethod names the editor event it serves, either OnGetControlData or OnButtonClick.
    /// </summary>
    [AlfaClass("EditorHandler")]
    internal class ProjectBasedJIRADBConnEditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// Business object behind the combobox contents. It stays null until OnEnterView runs, so
        /// every handler that calls it depends on the view having been entered first.
        /// </summary>
        private ProjectBasedJIRADBConnEditorBO _handler;
        /// <summary>
        /// Pattern currently chosen in the editor. It starts as a freshly constructed, non-null
        /// instance and is replaced only in OnIntegrationPatternChanged. The Level*Class,
        /// IsLevel*ClassEmpty and property-list lookups in this class all read whatever pattern it
        /// holds at the time of the call.
        /// </summary>
        private IntegrationPatternInfo _selectedIntegrationPatternInfo = new IntegrationPatternInfo();

        public override void OnEnterView(IAlfaView view)
        {
            // The base handler runs first. The event manager is then read from the database, and
            // only after that is a new business object built on the context, so each entry into
            // the view starts with a fresh `_handler`.
            base.OnEnterView(view);
            Cntx.ModelSource.EventManager.ReadFromDatabase();
            _handler = new ProjectBasedJIRADBConnEditorBO(Cntx);
        }

        #region EditorHandler OnGetControlData Functions
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetDataConnections(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                // Only this block is guarded. An IntegrationException raised while listing or
                // building the connection names becomes a view error, and the control's data set
                // is left as it was.
                AlfaStrArray dbConnNames = _handler.GetDataConnectionNames();
                AlfaDataSet dsDataConns = Cntx.CreateStringDataSet(dbConnNames, true, false, false);
                string selectedDataConn = Cntx.GetStrValue(view.BaseReference, "DataConnection");
                if (!string.IsNullOrEmpty(selectedDataConn))
                {
                    // Restores the saved choice by marking the row whose value equals the stored
                    // name. If no row matches, nothing is marked.
                    dsDataConns.Select(selectedDataConn, true);
                }
                ctrl.DataSet = dsDataConns;
            }
            catch (IntegrationException error)
            {
                // The message goes into the view's error state, and the state is flagged as
                // AppError.Error.
                view.ErrorState.SetError(error.Message);
                view.ErrorState.Error = AppError.Error;
            }
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetProjectFilters(IAlfaView view, IAlfaControl ctrl)
        {
            // Follows the same fill-then-select steps as the data connection list, but with no
            // exception handling, so anything the business object throws reaches the caller.
            AlfaStrArray projectFilterNames = _handler.GetProjectFilterNames();
            AlfaDataSet dsProjectFilters = Cntx.CreateStringDataSet(projectFilterNames, false, true, false);
            string selectedProjectType = Cntx.GetStrValue(view.BaseReference, "ProjectFilter");
            if(!string.IsNullOrEmpty(selectedProjectType))
            {
                dsProjectFilters.Select(selectedProjectType, true);
            }
            ctrl.DataSet = dsProjectFilters;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetProjectFilteDescription(IAlfaView view, IAlfaControl ctrl)
        {
            // Reads the live value of cmbProjectFilter rather than the stored ProjectFilter
            // property, so the description follows the filter picked on screen. With no filter
            // picked, the text is cleared.
            string projectFilterName = view.GetControlValue("cmbProjectFilter", true);
            if (string.IsNullOrEmpty(projectFilterName))
            {
                ctrl.Data = string.Empty;
                return;
            }
            ctrl.Data = _handler.GetProjectFilteDescription(projectFilterName);
        }
        #endregion
        #region EditorHandler OnGetControlData: Integration Pattern Related
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetIntegrationTypes(IAlfaView view, IAlfaControl ctrl)
        {
            // The selectable types come from a dictionary. The type to preselect is worked out
            // from the three stored level class names, not from a stored type.
            AlfaDataSet dsIntegrationTypes = AlfaUtils.CreateDataSetFromDictionary(_handler.GetIntegrationTypes());
            string level1PatternClass = Cntx.GetStrValue(view.BaseReference, "Level1PatternClass");
            string level2PatternClass = Cntx.GetStrValue(view.BaseReference, "Level2PatternClass");
            string level3PatternClass = Cntx.GetStrValue(view.BaseReference, "Level3PatternClass");
            JIRAIntegrationType selectedJIRAIntegrationType = _handler.GetSelectedIntegrationType(level1PatternClass, level2PatternClass, level3PatternClass);

            // JIRAIntegrationType.None means the stored classes matched no type, so nothing is
            // selected. Otherwise the enum's ToString() text is used as the row value, so this
            // only selects a row when the dictionary keys use the enum member names.
            if (selectedJIRAIntegrationType != JIRAIntegrationType.None)
            {
                dsIntegrationTypes.Select(selectedJIRAIntegrationType.ToString(), true);
            }
            ctrl.DataSet = dsIntegrationTypes;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetPatterns(IAlfaView view, IAlfaControl ctrl)
        {
            // Uses the untranslated value of the selected integration type row. When none is
            // selected, the method returns early, and the pattern control keeps whatever data set
            // it had before.
            string selctedIntegrationTypeString = AlfaUtils.GetSelectedNonTranslatedValueFromDataSet(view.GetControlDataSet("cmbIntegrationType"));

            if (string.IsNullOrEmpty(selctedIntegrationTypeString))
            {
                return;
            }
            AlfaStrArray patternNames = _handler.GetIntegrationPatterns(selctedIntegrationTypeString);
            AlfaDataSet dsPatternNames = Cntx.CreateStringDataSet(patternNames, false, false, false);

            // The pattern to preselect is rebuilt from the stored level class names, because no
            // pattern string is read from the stored object.
            string selectedPatternString = GetSelectedPattern(view);
            if (!string.IsNullOrEmpty(selectedPatternString))
            {
                dsPatternNames.Select(selectedPatternString, true);
            }

            ctrl.DataSet = dsPatternNames;
            // After the list is filled, OnIntegrationPatternChanged runs at once so that the
            // shared pattern info, the stored class names and the enabled state of the dependent
            // controls all match the pattern now showing in cmbPattern.
            OnIntegrationPatternChanged(view, ctrl);
        }
        /// <summary>
        /// Resolves the three stored level class names to class objects and has the business object
        /// turn that triple back into the pattern string shown in the pattern list.
        /// </summary>
        private string GetSelectedPattern(IAlfaView view)
        {
            string level1ClassName = Cntx.GetStrValue(view.BaseReference, "Level1PatternClass");
            string level2ClassName = Cntx.GetStrValue(view.BaseReference, "Level2PatternClass");
            string level3ClassName = Cntx.GetStrValue(view.BaseReference, "Level3PatternClass");

            AlfaClass level1PatternAlfaClass = Cntx.FindClassByName(level1ClassName);
            AlfaClass level2PatternAlfaClass = Cntx.FindClassByName(level2ClassName);
            AlfaClass level3PatternAlfaClass = Cntx.FindClassByName(level3ClassName);

            return _handler.GetIntegrationPatternInfoPatternString(level1PatternAlfaClass, level2PatternAlfaClass, level3PatternAlfaClass);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnIntegrationPatternChanged(IAlfaView view, IAlfaControl ctrl)
        {
            // With no pattern picked, nothing changes: the previous pattern info, the stored class
            // names and the control states all stay as they were.
            string selectedPatternString = view.GetControlValue("cmbPattern", true);
            if(string.IsNullOrEmpty(selectedPatternString))
            {
                return;
            }
            // Replaces the shared pattern info that the stereotype, property and validation
            // methods below read later.
            _selectedIntegrationPatternInfo = _handler.GetIntegrationPatternInfo(selectedPatternString);
            // Save JIRA Class Information.
            Cntx.PutValue(view.BaseReference, "Level1PatternClass", _selectedIntegrationPatternInfo.Level1Class.Name);
            // The stored class names are written from the pattern every time it changes.
            // GetIntegrationTypes and GetSelectedPattern rebuild their preselection from these
            // same three values.
            Cntx.PutValue(view.BaseReference, "Level2PatternClass", _selectedIntegrationPatternInfo.Level2Class.Name);
            Cntx.PutValue(view.BaseReference, "Level3PatternClass", _selectedIntegrationPatternInfo.Level3Class.Name);

            // Following values / dropdowns are related with the JIRA Classes used in selected pattern.
            IAlfaControl ccmbLevel1Stereotypes = view.FindControl("ccmbLevel1Stereotypes");
            IAlfaControl cmbLevel1ObjectFilterReport = view.FindControl("cmbLevel1ObjectFilterReport");
            IAlfaControl ccmbLevel2Stereotypes = view.FindControl("ccmbLevel2Stereotypes");
            IAlfaControl cmbLevel2ObjectFilterReport = view.FindControl("cmbLevel2ObjectFilterReport");
            IAlfaControl ccmbLevel3Stereotypes = view.FindControl("ccmbLevel3Stereotypes");
            IAlfaControl cmbLevel3ObjectFilterReport = view.FindControl("cmbLevel3ObjectFilterReport");
            IAlfaControl cmbVersionID = view.FindControl("cmbVersionID");
            IAlfaControl cmbVersionName = view.FindControl("cmbVersionName");
            IAlfaControl cmbSyncVersionName = view.FindControl("cmbSyncVersionName");
            IAlfaControl cmbComponentID = view.FindControl("cmbComponentID");
            IAlfaControl cmbComponentName = view.FindControl("cmbComponentName");
            IAlfaControl cmbSyncComponentName = view.FindControl("cmbSyncComponentName");

            // Enable/Disable JIRA class dependent controls depending on the selected pattern.
            ccmbLevel1Stereotypes.Enabled = cmbLevel1ObjectFilterReport.Enabled = !_selectedIntegrationPatternInfo.IsLevel1ClassEmpty;
            // Each level's stereotype and object-filter-report controls are usable only when that
            // level has a class in the pattern.
            ccmbLevel2Stereotypes.Enabled = cmbLevel2ObjectFilterReport.Enabled = !_selectedIntegrationPatternInfo.IsLevel2ClassEmpty;
            ccmbLevel3Stereotypes.Enabled = cmbLevel3ObjectFilterReport.Enabled = !_selectedIntegrationPatternInfo.IsLevel3ClassEmpty;
            // Version ID is enabled when the pattern has a level 2 class, or when it has a level 3
            // class and no level 1 class. For example, with classes at levels 1 and 3 only, both
            // conditions are false and the control is disabled. With a class at level 3 only, the
            // second condition holds and it is enabled.
            cmbVersionID.Enabled = (!_selectedIntegrationPatternInfo.IsLevel2ClassEmpty || (!_selectedIntegrationPatternInfo.IsLevel3ClassEmpty && _selectedIntegrationPatternInfo.IsLevel1ClassEmpty));
            // Version name and sync version name are enabled exactly when version ID is.
            cmbVersionName.Enabled = cmbSyncVersionName.Enabled = cmbVersionID.Enabled;
            // Component ID, and through the next line component name and sync component name, are
            // enabled only when the pattern has a level 3 class.
            cmbComponentID.Enabled =  !_selectedIntegrationPatternInfo.IsLevel3ClassEmpty;
            cmbComponentName.Enabled = cmbSyncComponentName.Enabled = cmbComponentID.Enabled;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel1Class(IAlfaView view, IAlfaControl ctrl)
        {
            // Without a picked pattern the class text is cleared. Otherwise the text comes from
            // the business object, not from `_selectedIntegrationPatternInfo`.
            if(!IsPatternSelected(view))
            {
                ctrl.Data = string.Empty;
                return;
            }
            ctrl.Data = _handler.GetLevel1Class();
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel2Class(IAlfaView view, IAlfaControl ctrl)
        {
            if(!IsPatternSelected(view))
            {
                ctrl.Data = string.Empty;
                return;
            }
            ctrl.Data = _handler.GetLevel2Class();
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel3Class(IAlfaView view, IAlfaControl ctrl)
        {
            if(!IsPatternSelected(view))
            {
                ctrl.Data = string.Empty;
                return;
            }
            ctrl.Data = _handler.GetLevel3Class();
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel1Stereotypes(IAlfaView view, IAlfaControl ctrl)
        {
            // Returns without setting a data set when no pattern is picked, so the control keeps
            // its previous list.
            if(!IsPatternSelected(view))
            {
                return;
            }
            List<ProjectStereotype> stereotypes = _selectedIntegrationPatternInfo.GetL1ClassStereotypesForProjectBasedIntegration();
            // Only the level 1 stereotype list gets a leading empty row; the level 2 and level 3
            // lists do not.
            AlfaDataSet ds =  GetStereotypesDatSet(stereotypes, true);
            AlfaStrArray level1SelectedStereotypes = Cntx.GetStrArrayValue(view.BaseReference, "Level1ProjectStereotypes");
            // Marks the stored level 1 stereotypes in the new list. If the stored names no longer
            // fit this list, the stored property may be reset.
            SetSelectedStereotypesInDataSet(view, "Level1ProjectStereotypes", ds, level1SelectedStereotypes, stereotypes);
            ctrl.DataSet =  ds;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel2Stereotypes(IAlfaView view, IAlfaControl ctrl)
        {
            if(!IsPatternSelected(view))
            {
                return;
            }

            AlfaStrArray level1StereotypeNames = Cntx.GetStrArrayValue(view.BaseReference, "Level1ProjectStereotypes");
            // Level 2 stereotypes depend on the level 1 choice. When the pattern has a level 1
            // class but no level 1 stereotype is stored, the list is empty. When the pattern has
            // no level 1 class, the stored level 1 names, possibly none, are passed on unchanged.
            if(!string.IsNullOrEmpty(_selectedIntegrationPatternInfo.Level1Class.Name) && level1StereotypeNames.Count == 0)
            {
                ctrl.DataSet = Cntx.CreateStringDataSet(new AlfaStrArray(), false, false, false); //Empty Dataset
                return;
            }
            List<ProjectStereotype> stereotypes = _selectedIntegrationPatternInfo.GetL2ClassStereotypesForProjectBasedIntegration(level1StereotypeNames);
            AlfaDataSet ds =  GetStereotypesDatSet(stereotypes, false);
            AlfaStrArray level2SelectedStereotypes = Cntx.GetStrArrayValue(view.BaseReference, "Level2ProjectStereotypes");
            SetSelectedStereotypesInDataSet(view, "Level2ProjectStereotypes", ds, level2SelectedStereotypes, stereotypes);
            ctrl.DataSet =  ds;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel3Stereotypes(IAlfaView view, IAlfaControl ctrl)
        {
            if(!IsPatternSelected(view))
            {
                return;
            }
            // The parent names stay empty when the pattern has neither a level 2 nor a level 1
            // class, so level 3 stereotypes are then requested with no parent filter.
            AlfaStrArray parentStereotypeNames = new AlfaStrArray();
            // Check L2 for Empty Classes.
            if(!string.IsNullOrEmpty(_selectedIntegrationPatternInfo.Level2Class.Name))
            {
                // The nearest level above with a class decides the parent: level 2 when it has a
                // class, otherwise level 1. If that level has no stored stereotypes, level 3 gets
                // an empty list.
                parentStereotypeNames = Cntx.GetStrArrayValue(view.BaseReference, "Level2ProjectStereotypes");
                if(parentStereotypeNames.Count == 0)
                {
                    ctrl.DataSet = Cntx.CreateStringDataSet(new AlfaStrArray(), false, false, false); //Empty Dataset
                    return;
                }
            }
            // Then Check for L1 Empty Classes.
            else if(!string.IsNullOrEmpty(_selectedIntegrationPatternInfo.Level1Class.Name))
            {
                parentStereotypeNames = Cntx.GetStrArrayValue(view.BaseReference, "Level1ProjectStereotypes");
                if(parentStereotypeNames.Count == 0)
                {
                    ctrl.DataSet = Cntx.CreateStringDataSet(new AlfaStrArray(), false, false, false); //Empty Dataset
                    return;
                }
            }
            List<ProjectStereotype> stereotypes = _selectedIntegrationPatternInfo.GetL3ClassStereotypesForProjectBasedIntegration(parentStereotypeNames);
            AlfaDataSet ds =  GetStereotypesDatSet(stereotypes, false);
            AlfaStrArray level3SelectedStereotypes = Cntx.GetStrArrayValue(view.BaseReference, "Level3ProjectStereotypes");
            SetSelectedStereotypesInDataSet(view, "Level3ProjectStereotypes", ds, level3SelectedStereotypes, stereotypes);
            ctrl.DataSet =  ds;
        }
        /// <summary>
        /// Builds a one-column "Name" data set in which each row's value is the stereotype name and
        /// its shown text is the translated caption, so saved selections are matched by name, not
        /// by caption.
        /// </summary>
        private AlfaDataSet GetStereotypesDatSet(List<ProjectStereotype> stereotypes, bool addEmptyRow)
        {
            AlfaStrArray column = new AlfaStrArray();
            column.Add("Name");
            AlfaDataSet ds = new AlfaDataSet(column);
            if(addEmptyRow)
            {
                ds.AddEmptyRow();
            }
            foreach(ProjectStereotype stereotype in stereotypes)
            {
                ds.AddEmptyRow()[0].Set(stereotype.Name).TranslatedDatum = stereotype.Caption.TranslateMM();  
            }
            return ds;
        }
        /// <summary>
        /// For each stored name, the matching stereotype's row is selected. If any stored name is
        /// missing from the current list, the whole stored property is reset to an empty array,
        /// while rows already selected in the data set stay selected. For example, stored [A, X]
        /// with only A offered selects A and stores an empty array. SingleOrDefault throws
        /// InvalidOperationException if two stereotypes share a name.
        /// </summary>
        private void SetSelectedStereotypesInDataSet(IAlfaView view, string propertyName, AlfaDataSet ds, AlfaStrArray selectedStereotypeNames, List<ProjectStereotype> stereotypes)
        {
            foreach (string selectedStereotypeName in selectedStereotypeNames)
            {
                ProjectStereotype selectedStereotype = stereotypes.SingleOrDefault(x => x.Name.Equals(selectedStereotypeName));
                if (selectedStereotype == null)
                {
                    Cntx.PutValue(view.BaseReference, propertyName, new AlfaStrArray());
                }
                else
                {
                    ds.Select(selectedStereotype.Name, true);
                }
            }
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetProjectIDProperties(IAlfaView view, IAlfaControl ctrl)
        {
            if (!IsPatternSelected(view))
            {
                return;
            }
            // The project ID list offers every permitted level 1 property with no exclusions and
            // no empty row. The class from GetL1ClassToGetPropertiesFrom supplies the caption
            // prefix.
            AlfaClass selectedClass = _selectedIntegrationPatternInfo.GetL1ClassToGetPropertiesFrom();
            List<AlfaProperty> properties =  _selectedIntegrationPatternInfo.GetLevel1PermittedClassProperties();
            AlfaDataSet ds = GetClassPropertiesDataSet(selectedClass, properties, false);
            string selectedProperty = Cntx.GetStrValue(view.BaseReference, "ProjectIDClassProperty");
            if(!string.IsNullOrEmpty(selectedProperty))
            {
                ds.Select(selectedProperty, true);
            } 
            ctrl.DataSet =  ds;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetProjectNameProperties(IAlfaView view, IAlfaControl ctrl)
        {
            // Project name is offered only after a project ID is picked. It is the only property
            // list built with a leading empty row, so a project name property can be left unset.
            if(string.IsNullOrEmpty(view.GetControlValue("cmbProjectID", true)))
            {
                return;
            }
            AlfaClass selectedClass = _selectedIntegrationPatternInfo.GetL1ClassToGetPropertiesFrom();
            List<AlfaProperty> properties =  GetProjectNameProperties(view);
            AlfaDataSet ds = GetClassPropertiesDataSet(selectedClass, properties, true);
            string selectedProperty = Cntx.GetStrValue(view.BaseReference, "ProjectNameClassProperty");
            if(!string.IsNullOrEmpty(selectedProperty))
            {
                ds.Select(selectedProperty, true);
            } 
            ctrl.DataSet =  ds;
        }
        /// <summary>
        /// Returns the permitted level 1 properties minus the one picked as project ID, matched on
        /// the untranslated row value.
        /// </summary>
        public  List<AlfaProperty> GetProjectNameProperties(IAlfaView view)
        {
            List<AlfaProperty> properties =  _selectedIntegrationPatternInfo.GetLevel1PermittedClassProperties();
            RemovePropertyFromList(properties, GetComboBoxNonTranslatedValue(view, "cmbProjectID"));
            return properties;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetProjectKeyProperties(IAlfaView view, IAlfaControl ctrl)
        {
            if(string.IsNullOrEmpty(view.GetControlValue("cmbProjectID", true)))
            {
                return;
            }
            AlfaClass selectedClass = _selectedIntegrationPatternInfo.GetL1ClassToGetPropertiesFrom();
            // The key list removes both the project ID and the project name properties.
            List<AlfaProperty> properties =  GetProjectKeyProperties(view);
            AlfaDataSet ds = GetClassPropertiesDataSet(selectedClass, properties, false);
            string selectedProperty = Cntx.GetStrValue(view.BaseReference, "ProjectKeyClassProperty");
            if(!string.IsNullOrEmpty(selectedProperty))
            {
                ds.Select(selectedProperty, true);
            } 
            ctrl.DataSet =  ds;
            //Update version ID datasource dependent on the Project Name.
            IAlfaControl cmbVersionID = view.FindControl("cmbVersionID");
            // Refilling the key list immediately refills the version ID list, which then cascades
            // through the version and component lists below.
            GetVersionIDProperties(view, cmbVersionID);
        }
        public List<AlfaProperty> GetProjectKeyProperties(IAlfaView view)
        {
            List<AlfaProperty> properties =  GetProjectNameProperties(view);
            RemovePropertyFromList(properties, GetComboBoxNonTranslatedValue(view, "cmbProjectName"));
            return properties;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetVersionIDProperties(IAlfaView view, IAlfaControl ctrl)
        {
            // The version ID list waits until either a project name or a project key is picked.
            if(string.IsNullOrEmpty(view.GetControlValue("cmbProjectName", true)) && string.IsNullOrEmpty(view.GetControlValue("cmbProjectKey", true)))
            {
                return;
            }
            AlfaClass selectedClass = _selectedIntegrationPatternInfo.GetL2ClassToGetPropertiesFrom();
            List<AlfaProperty> properties =  GetVersionIDProperties(view);
            AlfaDataSet ds = GetClassPropertiesDataSet(selectedClass, properties, false);
            string selectedProperty = Cntx.GetStrValue(view.BaseReference, "VersionIDClassProperty");
            if(!string.IsNullOrEmpty(selectedProperty))
            {
                ds.Select(selectedProperty, true);
            } 
            ctrl.DataSet =  ds;
            //Update version Name datasource dependent on the Version ID.
            IAlfaControl cmbVersionName = view.FindControl("cmbVersionName");
            GetVersionNameProperties(view, cmbVersionName);
        }
        /// <summary>
        /// Returns an empty list when the level 2 class to read properties from has no name.
        /// </summary>
        public  List<AlfaProperty> GetVersionIDProperties(IAlfaView view)
        {
            List<AlfaProperty> properties = new List<AlfaProperty>();
            if(string.IsNullOrEmpty(_selectedIntegrationPatternInfo.GetL2ClassToGetPropertiesFrom().Name))
            {
                return properties;
            }
            //Check for Empty Classes
            if(_selectedIntegrationPatternInfo.IsLevel1ClassEmpty)
            {
                properties = GetProjectKeyProperties(view);
                RemovePropertyFromList(properties, GetComboBoxNonTranslatedValue(view, "cmbProjectKey"));
            }
            else
            {
                properties =  _selectedIntegrationPatternInfo.GetLevel1PermittedClassProperties();
            }
            return properties;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetVersionNameProperties(IAlfaView view, IAlfaControl ctrl)
        {
            if(string.IsNullOrEmpty(view.GetControlValue("cmbVersionID", true)))
            {
                return;
            }
            AlfaClass selectedClass =  _selectedIntegrationPatternInfo.GetL2ClassToGetPropertiesFrom();
            List<AlfaProperty> properties =  GetVersionNameProperties(view);
            AlfaDataSet ds = GetClassPropertiesDataSet(selectedClass, properties, false);
            string selectedProperty = Cntx.GetStrValue(view.BaseReference, "VersionNameClassProperty");
            if(!string.IsNullOrEmpty(selectedProperty))
            {
                ds.Select(selectedProperty, true);
            }
            ctrl.DataSet =  ds;
            //Update Sync Version Name datasource dependent on the Version Name.
            IAlfaControl cmbSyncVersionName = view.FindControl("cmbSyncVersionName");
            GetSyncVersionNameProperties(view, cmbSyncVersionName);
        }
        /// <summary>
        /// Version name can't reuse the property picked as version ID.
        /// </summary>
        public  List<AlfaProperty> GetVersionNameProperties(IAlfaView view)
        {
            //Remove Version ID from properties alrready selected.
            List<AlfaProperty> properties =  GetVersionIDProperties(view);
            RemovePropertyFromList(properties, GetComboBoxNonTranslatedValue(view, "cmbVersionID"));
            return properties;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetSyncVersionNameProperties(IAlfaView view, IAlfaControl ctrl)
        {
            if(string.IsNullOrEmpty(view.GetControlValue("cmbVersionName", true)))
            {
                return;
            }
            AlfaClass selectedClass =  _selectedIntegrationPatternInfo.GetL2ClassToGetPropertiesFrom();
            List<AlfaProperty> properties =  GetSyncVersionNameProperties(view);
            AlfaDataSet ds = GetClassPropertiesDataSet(selectedClass, properties, false);
            string selectedProperty = Cntx.GetStrValue(view.BaseReference, "SyncVersionNameClassProperty");
            if(!string.IsNullOrEmpty(selectedProperty))
            {
                ds.Select(selectedProperty, true);
            }
            ctrl.DataSet =  ds;
            //Update ComponentID datasource dependent on the Sync Version Name.
            IAlfaControl cmbComponentID = view.FindControl("cmbComponentID");
            GetComponentIDProperties(view, cmbComponentID);
        }
        /// <summary>
        /// The sync version name is chosen from the same list as the version name. That list
        /// excludes the version ID but not the version name.
        /// </summary>
        public  List<AlfaProperty> GetSyncVersionNameProperties(IAlfaView view)
        {
            //Same as GetVersionNameProperties
            return GetVersionNameProperties(view);
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetComponentIDProperties(IAlfaView view, IAlfaControl ctrl)
        {
            //GetSyncVersionNameProperties if L1 and L2 empty
            IAlfaControl cmbSyncVersionName = view.FindControl("cmbSyncVersionName");
            if(cmbSyncVersionName.Enabled && string.IsNullOrEmpty(view.GetControlValue("cmbSyncVersionName", true)))
            {
                return;
            }
            // GetProjectKeyProperties if L1 present.
            if(!cmbSyncVersionName.Enabled && string.IsNullOrEmpty(view.GetControlValue("cmbProjectKey", true)))
            {
                return;
            }
            // Captions are prefixed with the pattern's level 3 class itself, not with a class from
            // a GetL*ClassToGetPropertiesFrom lookup.
            AlfaClass selectedClass =  _selectedIntegrationPatternInfo.Level3Class;
            List<AlfaProperty> properties =  GetComponentIDProperties(view);
            AlfaDataSet ds = GetClassPropertiesDataSet(selectedClass, properties, false);
            string selectedProperty = Cntx.GetStrValue(view.BaseReference, "ComponentIDClassProperty");
            if(!string.IsNullOrEmpty(selectedProperty))
            {
                ds.Select(selectedProperty, true);
            }
            ctrl.DataSet =  ds;
            //Update component name datsource dependent on the selected ComponentID.
            IAlfaControl cmbComponentName = view.FindControl("cmbComponentName");
            GetComponentNameProperties(view, cmbComponentName);
        }
        /// <summary>
        /// Returns an empty list when the pattern has no level 3 class.
        /// </summary>
        public  List<AlfaProperty> GetComponentIDProperties(IAlfaView view)
        {
            List<AlfaProperty> properties =  new List<AlfaProperty>();
            if(_selectedIntegrationPatternInfo.IsLevel3ClassEmpty)
            {
                return properties; 
            }
            //Check for Empty class for L2 and L1
            if(_selectedIntegrationPatternInfo.IsLevel1ClassEmpty && _selectedIntegrationPatternInfo.IsLevel2ClassEmpty)
            {
                properties = GetSyncVersionNameProperties(view);
                RemovePropertyFromList(properties, GetComboBoxNonTranslatedValue(view, "cmbSyncVersionName"));
                RemovePropertyFromList(properties, GetComboBoxNonTranslatedValue(view, "cmbVersionName"));
            }
            else
            {
                properties =  _selectedIntegrationPatternInfo.GetLevel1PermittedClassProperties();
            }
            return properties;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetComponentNameProperties(IAlfaView view, IAlfaControl ctrl)
        {
            if(string.IsNullOrEmpty(view.GetControlValue("cmbComponentID", true)))
            {
                return;
            }
            AlfaClass selectedClass =  _selectedIntegrationPatternInfo.Level3Class;
            List<AlfaProperty> properties =  GetComponentNameProperties(view);
            AlfaDataSet ds = GetClassPropertiesDataSet(selectedClass, properties, false);
            string selectedProperty = Cntx.GetStrValue(view.BaseReference, "ComponentNameClassProperty");
            if(!string.IsNullOrEmpty(selectedProperty))
            {
                ds.Select(selectedProperty, true);
            }
            ctrl.DataSet =  ds;
            //Update Sync Component Name datasource dependent on the selected ComponentName.
            IAlfaControl cmbSComponentName = view.FindControl("cmbSyncComponentName");
            GetSyncComponentNameProperties(view, cmbSComponentName);
        }
        /// <summary>
        /// Component name excludes the property picked as component ID. The sync component name
        /// reuses this same list.
        /// </summary>
        public  List<AlfaProperty> GetComponentNameProperties(IAlfaView view)
        {
            List<AlfaProperty> properties =  GetComponentIDProperties(view);
            RemovePropertyFromList(properties, GetComboBoxNonTranslatedValue(view, "cmbComponentID"));
            return properties;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetSyncComponentNameProperties(IAlfaView view, IAlfaControl ctrl)
        {
            if(string.IsNullOrEmpty(view.GetControlValue("cmbComponentName", true)))
            {
                return;
            }
            AlfaClass selectedClass =  _selectedIntegrationPatternInfo.Level3Class;
            List<AlfaProperty> properties =  GetSyncComponentNameProperties(view);
            AlfaDataSet ds = GetClassPropertiesDataSet(selectedClass, properties, false);
            string selectedProperty = Cntx.GetStrValue(view.BaseReference, "SyncComponentNameClassProperty");
            if(!string.IsNullOrEmpty(selectedProperty))
            {
                ds.Select(selectedProperty, true);
            }
            ctrl.DataSet =  ds;
        }
        public  List<AlfaProperty> GetSyncComponentNameProperties(IAlfaView view)
        {
            return GetComponentNameProperties(view);
        }
        /// <summary>
        /// Each row's value is the property name, and its shown text joins the translated class and
        /// property captions. For example, class caption "Task" and property caption "Key" show
        /// "Task.Key" while the stored value stays the property name. Only project name passes true
        /// here, which adds a leading empty row.
        /// </summary>
        private AlfaDataSet GetClassPropertiesDataSet(AlfaClass alfaClass, List<AlfaProperty> properties, bool addEmptyRow)
        {
            AlfaDataSet ds = new AlfaDataSet("Name", "Name");
            if(addEmptyRow)
            {
                ds.AddEmptyRow();
            }
            foreach (AlfaProperty property in properties)
            {
                ds.AddEmptyRow()[0].Set(property.Name).TranslatedDatum = alfaClass.Caption.TranslateMM() + "." + property.Caption.TranslateMM(); 
            }
            return ds;
        }
        /// <summary>
        /// Scans the control's rows in order and returns the "Name" value of the first selected
        /// row, without translation. If no row is selected, it returns an empty string.
        /// </summary>
        private string GetComboBoxNonTranslatedValue(IAlfaView view, string controlName)
        {
            string nonTranslatedValue = string.Empty;
            IAlfaControl ctrl = view.FindControl(controlName);
            AlfaDataSet ds =  ctrl.DataSet;
            for (int i = 0; i < ctrl.DataSet.Rows.Count; i++)
            {
                if(ctrl.DataSet.Rows[i].IsSelected)
                {
                    nonTranslatedValue = ctrl.DataSet.GetString(i, "Name", false);
                    break;
                }
            }
            return nonTranslatedValue;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel1ObjectFilterReports(IAlfaView view, IAlfaControl ctrl)
        {
            // The three object filter report lists are built the same way and differ only in the
            // stored property used for preselection. Each dictionary key becomes the row value,
            // and each dictionary value becomes the shown text.
            Dictionary<string, string> reports = JIRAContext.GetJIRAUseCaseCategoryReports(Cntx, MMUseCaseManager.Scopes.Report);
            AlfaStrArray columnArray = new AlfaStrArray();
            columnArray.Add("Name");
            AlfaDataSet dsReports = new AlfaDataSet(columnArray);
            foreach (KeyValuePair<string, string> obj in reports)
            {
                dsReports.AddEmptyRow()[0].Set(obj.Key).TranslatedDatum = obj.Value;
            }
            string selectedReportValue = Cntx.GetStrValue(view.BaseReference, "Level1ObjectFilterReport");
            if(!string.IsNullOrEmpty(selectedReportValue))
            {
                dsReports.Select(selectedReportValue, true);
            }
            ctrl.DataSet =  dsReports;
        }
        private AlfaReportArray GetJIRAIntegrationReports()
        {
            return Cntx.ModelSource.ReportManager.Reports;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel2ObjectFilterReports(IAlfaView view, IAlfaControl ctrl)
        {
            Dictionary<string, string> reports = JIRAContext.GetJIRAUseCaseCategoryReports(Cntx, MMUseCaseManager.Scopes.Report);
            AlfaStrArray columnArray = new AlfaStrArray();
            columnArray.Add("Name");
            AlfaDataSet dsReports = new AlfaDataSet(columnArray);
            foreach (KeyValuePair<string, string> obj in reports)
            {
                dsReports.AddEmptyRow()[0].Set(obj.Key).TranslatedDatum = obj.Value;
            }
            string selectedReportValue = Cntx.GetStrValue(view.BaseReference, "Level2ObjectFilterReport");
            if(!string.IsNullOrEmpty(selectedReportValue))
            {
                dsReports.Select(selectedReportValue, true);
            }
            ctrl.DataSet =  dsReports;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel3ObjectFilterReports(IAlfaView view, IAlfaControl ctrl)
        {
            Dictionary<string, string> reports = JIRAContext.GetJIRAUseCaseCategoryReports(Cntx, MMUseCaseManager.Scopes.Report);
            AlfaStrArray columnArray = new AlfaStrArray();
            columnArray.Add("Name");
            AlfaDataSet dsReports = new AlfaDataSet(columnArray);
            foreach (KeyValuePair<string, string> obj in reports)
            {
                dsReports.AddEmptyRow()[0].Set(obj.Key).TranslatedDatum = obj.Value;
            }
            string selectedReportValue = Cntx.GetStrValue(view.BaseReference, "Level3ObjectFilterReport");
            if(!string.IsNullOrEmpty(selectedReportValue))
            {
                dsReports.Select(selectedReportValue, true);
            }
            ctrl.DataSet =  dsReports;
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetEvents(IAlfaView view, IAlfaControl ctrl)
        {
            // Every stored event template name is selected in the list, so this control allows
            // more than one selection.
            AlfaStrArray eventNames = _handler.GetJIRAEventTemplateNames();

            AlfaDataSet dsEventNames = Cntx.CreateStringDataSet(eventNames, false, false, false);
            //Initial Value
            AlfaStrArray selectedEvents = Cntx.GetStrArrayValue(view.BaseReference, "SyncEventTemplates");
            foreach (string selctedEvent in selectedEvents)
            {
                dsEventNames.Select(selctedEvent, true);
            }

            ctrl.DataSet = dsEventNames;
        }
        
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetSelectedEvents(IAlfaView view, IAlfaControl ctrl)
        {
            // Merges the check state of the event template control into the stored list. Checked
            // rows that are missing are added, unchecked rows that are present are removed, and
            // stored names with no row in the control stay. The merged list becomes this control's
            // data set.
            AlfaDataSet selectedEvents = view.GetControlDataSet("ccmbSynchronizationEventTemplates");
            AlfaStrArray selectedEventStrArray = Cntx.GetStrArrayValue(view.BaseReference, "SyncEventTemplates");
            foreach (AlfaDataSetRow row in selectedEvents.Rows)
            {
                if(row.IsSelected)
                {
                    if(!selectedEventStrArray.Contains(row[0].Datum.ToString()))
                    {
                        selectedEventStrArray.Add(row[0].Datum.ToString());
                    }
                }
                else
                {
                    if(selectedEventStrArray.Contains(row[0].Datum.ToString()))
                    {
                        selectedEventStrArray.Remove(row[0].Datum.ToString());
                    }
                }
            }
            ctrl.DataSet = Cntx.CreateStringDataSet(selectedEventStrArray, false, false, false);
        }
        /// <summary>
        /// Removes every property with the given name and returns the number removed, which callers
        /// ignore. A name that matches nothing leaves the list unchanged.
        /// </summary>
        private int RemovePropertyFromList(List<AlfaProperty> properties, string propertyName)
        {
            return properties.RemoveAll(x => x.Name.Equals(propertyName));
        }
        
        /// <summary>
        /// "Selected" means the pattern combobox currently shows a non-empty value. It does not
        /// depend on the stored class names or on `_selectedIntegrationPatternInfo`.
        /// </summary>
        private bool IsPatternSelected(IAlfaView view)
        {
            string selectedPattern = view.GetControlValue("cmbPattern", true);
            if(string.IsNullOrEmpty(selectedPattern))
            {
                return false;
            }
            return true;
        }
        #endregion
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView view, bool bRes)
        {
            // The base exit logic runs first, then validation, then the stereotype save.
            // Validation only records an error message; SaveStereotypesSelected is still called
            // whether or not validation fails.
            base.OnExitView(view, bRes);
            ValidateObjectFilterReports(view);
            _handler.SaveStereotypesSelected(view);
        }

        /// <summary>
        /// Checks the stored object filter report for each level that has a class in the current
        /// pattern, and collects one message per level whose report fails the check. The view's
        /// error is set only when at least one check fails.
        /// </summary>
        private void ValidateObjectFilterReports(IAlfaView view)
        {
            StringBuilder error = new StringBuilder();
            if(!_selectedIntegrationPatternInfo.IsLevel1ClassEmpty)
            {
                string objFilterReportName = Cntx.GetStrValue(view.BaseReference, "Level1ObjectFilterReport");
                if(!IsObjectFilterReportValid(objFilterReportName, _selectedIntegrationPatternInfo.Level1Class))
                {
                    // The message is formatted from the report's caption and the level class's
                    // caption, using the translated InvalidObjectFilterReport text.
                    AlfaReport selectedReport =  Cntx.ModelSource.ReportManager.GetReport(objFilterReportName);
                    error.Append(string.Format(Constants.Messages.Error.InvalidObjectFilterReport.Tr(), selectedReport.Caption, _selectedIntegrationPatternInfo.Level1Class.Caption));
                }
            }
            if(!_selectedIntegrationPatternInfo.IsLevel2ClassEmpty)
            {
                string objFilterReportName = Cntx.GetStrValue(view.BaseReference, "Level2ObjectFilterReport");
                if(!IsObjectFilterReportValid(objFilterReportName, _selectedIntegrationPatternInfo.Level2Class))
                {
                    // A blank line is added only between messages, so a single failure produces no
                    // leading separator.
                    if(error.Length > 0)
                    {
                        error.Append("\r\n\r\n");
                    }
                    AlfaReport selectedReport =  Cntx.ModelSource.ReportManager.GetReport(objFilterReportName);
                    error.Append(string.Format(Constants.Messages.Error.InvalidObjectFilterReport.Tr(), selectedReport.Caption, _selectedIntegrationPatternInfo.Level2Class.Caption));
                }
            }
            if(!_selectedIntegrationPatternInfo.IsLevel3ClassEmpty)
            {
                string objFilterReportName = Cntx.GetStrValue(view.BaseReference, "Level3ObjectFilterReport");

                if(!IsObjectFilterReportValid(objFilterReportName, _selectedIntegrationPatternInfo.Level3Class))
                {
                    if(error.Length > 0)
                    {
                        error.Append("\r\n\r\n");
                    }
                    AlfaReport selectedReport =  Cntx.ModelSource.ReportManager.GetReport(objFilterReportName);
                    error.Append(string.Format(Constants.Messages.Error.InvalidObjectFilterReport.Tr(), selectedReport.Caption, _selectedIntegrationPatternInfo.Level3Class.Caption));
                }
            }
            if(error.Length > 0)
            {
                view.ErrorState.SetError(error.ToString());
            }
        }

        /// <summary>
        /// A level with no report set, or with a report that returns no rows, counts as valid.
        /// Otherwise only the first row decides. That row's class must be found by id, and its name
        /// must equal the target class's name; for example, a first row of class "Issue" checked
        /// against class "Issue" passes.
        /// </summary>
        private bool IsObjectFilterReportValid(string objFilterReportName, AlfaClass alfaClassToMatch)
        {
            if(string.IsNullOrEmpty(objFilterReportName))
            {
                return true;
            }
            AlfaDataSet objectFilterReportDataSet = AlfaUtils.GetReportDataSet(Cntx, objFilterReportName, 60000); 
            if(objectFilterReportDataSet.Count == 0)
            {
                return true;
            }
            foreach (AlfaDataSetRow objectRow in objectFilterReportDataSet.Rows)
            {
                AlfaReference objectReference = objectRow.Reference;
                AlfaClass classOfObject =  Cntx.FindClassById(objectReference.ClassId);
                if (classOfObject == null)
                {
                    return false;
                }
                if(!classOfObject.Name.Equals(alfaClassToMatch.Name))
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
