/*
 * Drives an editor view that maps model classes onto a three-level integration structure. It fills
 * combo boxes with data sets and preselects the values already stored on the edited object
 * (view.BaseReference). Lookups go through a business object created when the view is entered. The
 * pattern chosen in cmbPattern is cached in a field that later callbacks read to decide which
 * classes, stereotypes and properties to offer. The property combos form a chain from project ID
 * down to sync component name: filling one refreshes the next and drops properties already picked
 * higher up. On exit the chosen object filter reports are checked against the pattern classes, and
 * the stereotype choices are saved.
 */
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    /// <summary>
    /// The AlfaMethod attributes below tie each public method to a view event. OnGetControlData
    /// callbacks receive the control they fill; OnEnterView, OnButtonClick and OnExitView react to
    /// entering the view, a button action and leaving the view.
    /// </summary>
    [AlfaClass("EditorHandler")]
    internal class ArchBasedJIRADBConnEditorHandler : ArtifactEditorHandler
    {
        #region Constants

        private const string JIRAIntegrationConfig = "JIRAIntegrationConfig";

        #endregion Constants

        /// <summary>
        /// Business object that answers every data lookup. It stays null until OnEnterView runs, so
        /// each callback that uses it depends on the view having been entered first.
        /// </summary>
        private ArchBasedJIRADBConnEditorBO _handler;

        #region ArtifactEditorHandler method override

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView view)
        {
            // The base handler runs first. Event data is then read from the database before a new
            // business object is built, and that new object replaces any earlier one each time the
            // view is entered.
            base.OnEnterView(view);
            Cntx.ModelSource.EventManager.ReadFromDatabase();
            _handler = new ArchBasedJIRADBConnEditorBO(Cntx);
        }

        #endregion ArtifactEditorHandler method override

        #region Callback Methods

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetDataConnections(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                // This is the only callback here that catches IntegrationException. On failure the
                // message goes to the view's error state and ctrl.DataSet is left unassigned, so
                // the control keeps whatever data set it had.
                var dcnames = _handler.GetDataConnectionNames();
                var ds = Cntx.CreateStringDataSet(dcnames, true, false, false);
                string selDC = Cntx.GetStrValue(view.BaseReference, "DataConnection");

                // The saved data connection name, if any, is marked selected so the combo shows
                // the stored choice rather than an unselected list.
                if (!string.IsNullOrEmpty(selDC))
                {
                    ds.Select(selDC, true);
                }

                ctrl.DataSet = ds;
            }
            catch (IntegrationException e)
            {
                view.ErrorState.SetError(e.Message);
                view.ErrorState.Error = AppError.Error;
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetProjectFilters(IAlfaView view, IAlfaControl ctrl)
        {
            // Built like the data connection list but without exception handling, so a failure in
            // the business object propagates to the caller.
            var projectFilters = _handler.GetProjectFilterNames();
            var ds = Cntx.CreateStringDataSet(projectFilters, false, true, false);
            string selProjectFilter = Cntx.GetStrValue(view.BaseReference, "ProjectFilter");

            if (!string.IsNullOrEmpty(selProjectFilter))
            {
                ds.Select(selProjectFilter, true);
            }

            ctrl.DataSet = ds;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetProjectFilteDescription(IAlfaView view, IAlfaControl ctrl)
        {
            // The description follows the project filter currently shown in cmbProjectFilter, not
            // the stored value. With no filter chosen, the text is cleared instead of being left
            // stale.
            var projectFilterName = view.GetControlValue("cmbProjectFilter", true);
            if (string.IsNullOrEmpty(projectFilterName))
            {
                ctrl.Data = string.Empty;

                return;
            }

            ctrl.Data = _handler.GetProjectFilteDescription(projectFilterName);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetIntegrationTypes(IAlfaView view, IAlfaControl ctrl)
        {
            // The selected type is not stored directly. It is derived by the business object from
            // the three stored level class names, and JIRAIntegrationType.None leaves every row
            // unselected.
            var integrationTypes = AlfaUtils.CreateDataSetFromDictionary(_handler.GetIntegrationTypes());
            var lv1PatternClass = Cntx.GetStrValue(view.BaseReference, "Level1PatternClass");
            var lv2PatternClass = Cntx.GetStrValue(view.BaseReference, "Level2PatternClass");
            var lv3PatternClass = Cntx.GetStrValue(view.BaseReference, "Level3PatternClass");
            var selectedIntegraionType = _handler.GetSelectedIntegrationType(lv1PatternClass, lv2PatternClass, lv3PatternClass);

            if (selectedIntegraionType != JIRAIntegrationType.None)
            {
                integrationTypes.Select(selectedIntegraionType.ToString(), true);
            }

            ctrl.DataSet = integrationTypes;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetPatterns(IAlfaView view, IAlfaControl ctrl)
        {
            // Returns before assigning ctrl.DataSet when no integration type is selected.
            // OnIntegrationPatternChanged is then not reached, so the cached pattern info stays as
            // it was.
            var selectedIntegrationType = AlfaUtils.GetSelectedNonTranslatedValueFromDataSet(view.GetControlDataSet("cmbIntegrationType"));
            if (string.IsNullOrEmpty(selectedIntegrationType))
            {
                return;
            }

            var integrationPatterns = _handler.GetIntegrationPatterns(selectedIntegrationType);
            var ds = Cntx.CreateStringDataSet(integrationPatterns, false, false, false);
            // The stored pattern is rebuilt from the saved level classes and marked in the fresh
            // list so the combo reflects what was saved.
            var selectedIntegrationPattern = GetSelectedPattern(view);
            if (!string.IsNullOrEmpty(selectedIntegrationPattern))
            {
                ds.Select(selectedIntegrationPattern, true);
            }

            ctrl.DataSet = ds;
            // Called directly after the list is filled so the cached pattern info, the stored
            // class names and the enabled state of dependent controls match the preselected
            // pattern without a user click.
            OnIntegrationPatternChanged(view, ctrl);
        }

        /// <summary>
        /// Turns the three class names stored on the edited object into class objects and asks the
        /// business object for the pattern string they form. The pattern combo then matches that
        /// string against its rows.
        /// </summary>
        private string GetSelectedPattern(IAlfaView view)
        {
            var level1Class = Cntx.GetStrValue(view.BaseReference, "Level1PatternClass");
            var level2Class = Cntx.GetStrValue(view.BaseReference, "Level2PatternClass");
            var level3Class = Cntx.GetStrValue(view.BaseReference, "Level3PatternClass");
            AlfaClass alfaLV1Class = Cntx.FindClassByName(level1Class);
            AlfaClass alfaLV2Class = Cntx.FindClassByName(level2Class);
            AlfaClass alfaLV3Class = Cntx.FindClassByName(level3Class);

            return _handler.GetIntegrationPatternInfoPatternString(alfaLV1Class, alfaLV2Class, alfaLV3Class);
        }

        /// <summary>
        /// Pattern info shared by most callbacks and by exit validation. It starts as an empty
        /// instance, so reads made before any pattern is chosen see an object rather than null.
        /// Only OnIntegrationPatternChanged replaces it, and only when cmbPattern holds a value.
        /// </summary>
        private IntegrationPatternInfo _selectedIntegrationPatternInfo = new IntegrationPatternInfo();

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnIntegrationPatternChanged(IAlfaView view, IAlfaControl ctrl)
        {
            var patternString = view.GetControlValue("cmbPattern", true);
            if (string.IsNullOrEmpty(patternString))
            {
                return;
            }

            // Once resolved, the pattern's class names are written back to the edited object. A
            // level with no class writes null because of the ?. operator.
            _selectedIntegrationPatternInfo = _handler.GetIntegrationPatternInfo(patternString);

            Cntx.PutValue(view.BaseReference, "Level1PatternClass", _selectedIntegrationPatternInfo.Level1Class?.Name);
            Cntx.PutValue(view.BaseReference, "Level2PatternClass", _selectedIntegrationPatternInfo.Level2Class?.Name);
            Cntx.PutValue(view.BaseReference, "Level3PatternClass", _selectedIntegrationPatternInfo.Level3Class?.Name);

            var ccmbLevel1Stereotypes = view.FindControl("ccmbLevel1Stereotypes");
            var cmbLevel1ObjectFilterReport = view.FindControl("cmbLevel1ObjectFilterReport");
            var ccmbLevel2Stereotypes = view.FindControl("ccmbLevel2Stereotypes");
            var cmbLevel2ObjectFilterReport = view.FindControl("cmbLevel2ObjectFilterReport");
            var ccmbLevel3Stereotypes = view.FindControl("ccmbLevel3Stereotypes");
            var cmbLevel3ObjectFilterReport = view.FindControl("cmbLevel3ObjectFilterReport");
            var cmbVersionID = view.FindControl("cmbVersionID");
            var cmbVersionName = view.FindControl("cmbVersionName");
            var cmbSyncVersionName = view.FindControl("cmbSyncVersionName");
            var cmbComponentID = view.FindControl("cmbComponentID");
            var cmbComponentName = view.FindControl("cmbComponentName");
            var cmbSyncComponentName = view.FindControl("cmbSyncComponentName");

            // Each level's stereotype and filter report controls are usable only when that level
            // has a class. Version controls need level 2 or level 3, and component controls need
            // level 3. For example, a pattern with only a level 1 class disables every version and
            // component combo.
            ccmbLevel1Stereotypes.Enabled = cmbLevel1ObjectFilterReport.Enabled = !_selectedIntegrationPatternInfo.IsLevel1ClassEmpty;
            ccmbLevel2Stereotypes.Enabled = cmbLevel2ObjectFilterReport.Enabled = !_selectedIntegrationPatternInfo.IsLevel2ClassEmpty;
            ccmbLevel3Stereotypes.Enabled = cmbLevel3ObjectFilterReport.Enabled = !_selectedIntegrationPatternInfo.IsLevel3ClassEmpty;
            cmbVersionID.Enabled = !_selectedIntegrationPatternInfo.IsLevel2ClassEmpty || !_selectedIntegrationPatternInfo.IsLevel3ClassEmpty;
            // The name and sync name combos copy the enabled state of their ID combo, so they
            // always switch together with it.
            cmbVersionName.Enabled = cmbSyncVersionName.Enabled = cmbVersionID.Enabled;
            cmbComponentID.Enabled = !_selectedIntegrationPatternInfo.IsLevel3ClassEmpty;
            cmbComponentName.Enabled = cmbSyncComponentName.Enabled = cmbComponentID.Enabled;
        }

        #region Level 1 Callbacks

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel1Class(IAlfaView view, IAlfaControl ctrl)
        {
            // Without a chosen pattern the class text is cleared. Otherwise the business object
            // supplies it with no arguments, so the value depends only on that object's own state.
            if (!IsPatternSelected(view))
            {
                ctrl.Data = string.Empty;
                return;
            }

            ctrl.Data = _handler.GetLevel1Class();
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel2Class(IAlfaView view, IAlfaControl ctrl)
        {
            if (!IsPatternSelected(view))
            {
                ctrl.Data = string.Empty;
                return;
            }

            ctrl.Data = _handler.GetLevel2Class();
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel3Class(IAlfaView view, IAlfaControl ctrl)
        {
            if (!IsPatternSelected(view))
            {
                ctrl.Data = string.Empty;
                return;
            }

            ctrl.Data = _handler.GetLevel3Class();
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel1Stereotypes(IAlfaView view, IAlfaControl ctrl)
        {
            // With no pattern chosen, the method returns without assigning ctrl.DataSet, leaving
            // the stereotype list as it was.
            if (!IsPatternSelected(view))
            {
                return;
            }

            // Offered stereotypes come from the cached pattern info. The names stored on the
            // edited object are then marked selected within that offer.
            var selectedStereotypes = _selectedIntegrationPatternInfo.GetLevel1ClassStereotypesForArchBasedIntegration();
            var stereotypeDataset = GetStereotypesDatSet(selectedStereotypes, false);
            var selectedStereotypeNames = Cntx.GetStrArrayValue(view.BaseReference, "Level1PatternClassStereotypes");
            SetSelectedStereotypesInDataSet(stereotypeDataset, selectedStereotypeNames, selectedStereotypes);

            ctrl.DataSet = stereotypeDataset;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel2Stereotypes(IAlfaView view, IAlfaControl ctrl)
        {
            if (!IsPatternSelected(view))
            {
                return;
            }

            var selectedStereotypes = _selectedIntegrationPatternInfo.GetLevel2ClassStereotypesForArchBasedIntegration();
            var stereotypeDataset = GetStereotypesDatSet(selectedStereotypes, false);
            var selectedStereotypeNames = Cntx.GetStrArrayValue(view.BaseReference, "Level2PatternClassStereotypes");
            SetSelectedStereotypesInDataSet(stereotypeDataset, selectedStereotypeNames, selectedStereotypes);

            ctrl.DataSet = stereotypeDataset;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel3Stereotypes(IAlfaView view, IAlfaControl ctrl)
        {
            if (!IsPatternSelected(view))
            {
                return;
            }

            var selectedStereotypes = _selectedIntegrationPatternInfo.GetLevel3ClassStereotypesForArchBasedIntegration();
            var stereotypeDataset = GetStereotypesDatSet(selectedStereotypes, false);
            var selectedStereotypeNames = Cntx.GetStrArrayValue(view.BaseReference, "Level3PatternClassStereotypes");
            SetSelectedStereotypesInDataSet(stereotypeDataset, selectedStereotypeNames, selectedStereotypes);
            ctrl.DataSet = stereotypeDataset;
        }

        /// <summary>
        /// Builds a one-column data set whose rows keep the stereotype name as the value and the
        /// translated caption as the shown text. Every caller here passes false, so no blank first
        /// row is added.
        /// </summary>
        private AlfaDataSet GetStereotypesDatSet(List<AlfaStereotype> stereotypes, bool addEmptyRow)
        {
            AlfaStrArray nameCaption = new()
            {
                "Name"
            };
            AlfaDataSet ds = new(nameCaption);

            if (addEmptyRow)
            {
                ds.AddEmptyRow();
            }

            foreach (AlfaStereotype stereotype in stereotypes)
            {
                ds.AddEmptyRow()[0].Set(stereotype.Name).TranslatedDatum = Tr.TranslateMM(stereotype.Caption);
            }

            return ds;
        }

        /// <summary>
        /// Nothing is marked when no stereotypes are offered. Each stored name is looked up among
        /// the offered stereotypes by exact name. SingleOrDefault throws if two offered stereotypes
        /// share a name, and a stored name that is not offered yields null for Select.
        /// </summary>
        private void SetSelectedStereotypesInDataSet(AlfaDataSet ds, AlfaStrArray selectedStereotypeNames, List<AlfaStereotype> stereotypes)
        {
            if (stereotypes.Count == 0)
            {
                return;
            }

            foreach (string selectedStereotypeName in selectedStereotypeNames)
            {
                var stereotypeToBeSelected = stereotypes.SingleOrDefault(x => x.Name.Equals(selectedStereotypeName));
                
                ds.Select(stereotypeToBeSelected?.Name, true);
            }
        }

        #endregion Level 1 Callbacks

        #region Project Callbacks

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetProjectIDProperties(IAlfaView view, IAlfaControl ctrl)
        {
            if (!IsPatternSelected(view))
            {
                return;
            }

            // First link of the property chain. Project ID draws from the level 1 permitted
            // properties and, unlike the links after it, is gated on a pattern being chosen rather
            // than on the combo above it.
            var alfaClass = _selectedIntegrationPatternInfo.GetL1ClassToGetPropertiesFrom();
            var properties = _selectedIntegrationPatternInfo.GetLevel1PermittedClassProperties();
            var dataSet = GetClassPropertiesDataSet(alfaClass, properties);

            var selected = Cntx.GetStrValue(view.BaseReference, "ProjectIDClassProperty");

            if (!string.IsNullOrEmpty(selected))
            {
                dataSet.Select(selected, true);
            }

            ctrl.DataSet = dataSet;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetProjectNameProperties(IAlfaView view, IAlfaControl ctrl)
        {
            // Gated on the project ID combo having a value. The true argument adds a blank first
            // row, so project name is the only property combo that can be left deliberately empty.
            var projectID = view.GetControlValue("cmbProjectID", true);
            if (string.IsNullOrEmpty(projectID))
            {
                return;
            }

            var alfaClass = _selectedIntegrationPatternInfo.GetL1ClassToGetPropertiesFrom();
            var properties = GetProjectNameProperties(view);
            var dataSet = GetClassPropertiesDataSet(alfaClass, properties, true);

            var selected = Cntx.GetStrValue(view.BaseReference, "ProjectNameClassProperty");
            if (!string.IsNullOrEmpty(selected))
            {
                dataSet.Select(selected, true);
            }

            ctrl.DataSet = dataSet;
        }

        /// <summary>
        /// Level 1 permitted properties minus the property chosen as project ID. The non-translated
        /// name is read from the combo's selected row because removal matches on AlfaProperty.Name.
        /// Example: permitted {A,B,C,D} with ID A gives {B,C,D}.
        /// </summary>
        public List<AlfaProperty> GetProjectNameProperties(IAlfaView view)
        {
            var properties = _selectedIntegrationPatternInfo.GetLevel1PermittedClassProperties();
            var projectID = GetComboBoxNonTranslatedValue(view, "cmbProjectID");
            RemovePropertyFromList(properties, projectID);

            return properties;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetProjectKeyProperties(IAlfaView view, IAlfaControl ctrl)
        {
            var projectID = view.GetControlValue("cmbProjectID", true);
            if (string.IsNullOrEmpty(projectID))
            {
                return;
            }

            var alfaClass = _selectedIntegrationPatternInfo.GetL1ClassToGetPropertiesFrom();
            // The key list excludes both ID and name choices. After filling it, the method
            // refreshes the version ID combo, which cascades down through every later combo in the
            // chain.
            var properties = GetProjectKeyProperties(view);
            var dataSet = GetClassPropertiesDataSet(alfaClass, properties);

            var selected = Cntx.GetStrValue(view.BaseReference, "ProjectKeyClassProperty");
            if (!string.IsNullOrEmpty(selected))
            {
                dataSet.Select(selected, true);
            }

            ctrl.DataSet = dataSet;

            var cmbVersionID = view.FindControl("cmbVersionID");
            GetVersionIDProperties(view, cmbVersionID);
        }

        /// <summary>
        /// Project name list minus the selected project name. Example: permitted {A,B,C,D}, ID A,
        /// name B gives key options {C,D}.
        /// </summary>
        public List<AlfaProperty> GetProjectKeyProperties(IAlfaView view)
        {
            var properties = GetProjectNameProperties(view);
            var projectName = GetComboBoxNonTranslatedValue(view, "cmbProjectName");
            RemovePropertyFromList(properties, projectName);

            return properties;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetVersionIDProperties(IAlfaView view, IAlfaControl ctrl)
        {
            var projectName = view.GetControlValue("cmbProjectName", true);
            var projectKey = view.GetControlValue("cmbProjectKey", true);
            // Runs when either project name or project key has a value, because the name combo may
            // sit on its blank row while a key is chosen.
            if (string.IsNullOrEmpty(projectName) && string.IsNullOrEmpty(projectKey))
            {
                return;
            }

            var alfaClass = _selectedIntegrationPatternInfo.GetL2ClassToGetPropertiesFrom();
            var properties = GetVersionIDProperties(view);
            var dataSet = GetClassPropertiesDataSet(alfaClass, properties);
            var selected = Cntx.GetStrValue(view.BaseReference, "VersionIDClassProperty");
            if (!string.IsNullOrEmpty(selected))
            {
                dataSet.Select(selected, true);
            }
           
            ctrl.DataSet = dataSet;

            var cmbVersionName = view.FindControl("cmbVersionName");
            GetVersionNameProperties(view, cmbVersionName);
        }

        /// <summary>
        /// Returns an empty list when the pattern has no level 2 class, so the version combos get
        /// no rows. projectClass.Name is read without a null check, so a level 2 class is expected
        /// to come with a level 1 class.
        /// </summary>
        public List<AlfaProperty> GetVersionIDProperties(IAlfaView view)
        {
            var properties = new List<AlfaProperty>();

            var projectClass = _selectedIntegrationPatternInfo.GetL1ClassToGetPropertiesFrom();
            var versionClass = _selectedIntegrationPatternInfo.GetL2ClassToGetPropertiesFrom();

            if (versionClass == null)
            {
                return properties;
            }

            // When both levels use the same class they share one property pool, so version ID
            // continues the removals. Example: permitted {A,B,C,D,E} with ID A, name B and key C
            // gives {D,E}. When the classes differ, the full level 2 permitted list is offered.
            if (projectClass.Name.Equals(versionClass.Name))
            {
                properties = GetProjectKeyProperties(view);
                var projectKey = GetComboBoxNonTranslatedValue(view, "cmbProjectKey");
                RemovePropertyFromList(properties, projectKey);
            }
            else
            {
                properties = _selectedIntegrationPatternInfo.GetLevel2PermittedClassProperties();
            }

            return properties;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetVersionNameProperties(IAlfaView view, IAlfaControl ctrl)
        {
            // Gated on the version ID combo; an empty version ID leaves this combo and all later
            // ones untouched.
            var selectedVersionId = view.GetControlValue("cmbVersionID", true);
            if (string.IsNullOrEmpty(selectedVersionId))
            {
                // NOTE: The properties for version name and all dependent features will be derived from version ID selection
                return;
            }

            var alfaClass = _selectedIntegrationPatternInfo.GetL2ClassToGetPropertiesFrom();
            var properties = GetVersionNameProperties(view);
            var dataSet = GetClassPropertiesDataSet(alfaClass, properties);
            var selected = Cntx.GetStrValue(view.BaseReference, "VersionNameClassProperty");
            if (!string.IsNullOrEmpty(selected))
            {
                dataSet.Select(selected, true);
            }

            ctrl.DataSet = dataSet;

            var cmbSyncVersionName = view.FindControl("cmbSyncVersionName");
            GetSyncVersionNameProperties(view, cmbSyncVersionName);
        }

        /// <summary>
        /// Version ID options minus the chosen version ID, so the two version combos never offer
        /// the same property at once.
        /// </summary>
        public List<AlfaProperty> GetVersionNameProperties(IAlfaView view)
        {
            var properties = GetVersionIDProperties(view);
            var versionID = GetComboBoxNonTranslatedValue(view, "cmbVersionID");
            RemovePropertyFromList(properties, versionID);

            return properties;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetSyncVersionNameProperties(IAlfaView view, IAlfaControl ctrl)
        {
            var selectedVersionName = view.GetControlValue("cmbVersionName", true);
            if (string.IsNullOrEmpty(selectedVersionName))
            {
                // NOTE: The properties for sync version name and all dependent features will be derived from version name selection
                return;
            }

            var alfaClass = _selectedIntegrationPatternInfo.GetL2ClassToGetPropertiesFrom();
            var properties = GetSyncVersionNameProperties(view);
            var dataSet = GetClassPropertiesDataSet(alfaClass, properties);
            var selected = Cntx.GetStrValue(view.BaseReference, "SyncVersionNameClassProperty");
            if (!string.IsNullOrEmpty(selected))
            {
                dataSet.Select(selected, true);
            }

            ctrl.DataSet = dataSet;

            var cmbComponentID = view.FindControl("cmbComponentID");
            GetComponentIDProperties(view, cmbComponentID);
        }

        /// <summary>
        /// The sync version name list matches the version name list, so both combos can pick the
        /// same property. Component ID removes both picks in the case where every level shares one
        /// class.
        /// </summary>
        public List<AlfaProperty> GetSyncVersionNameProperties(IAlfaView view)
        {
            // NOTE: Inherits the same properties as Version Name
            return GetVersionNameProperties(view);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetComponentIDProperties(IAlfaView view, IAlfaControl ctrl)
        {
            // Component ID waits for a value in the sync version name combo before refreshing.
            var selectedSyncVersionID = view.GetControlValue("cmbSyncVersionName", true);
            if (string.IsNullOrEmpty(selectedSyncVersionID))
            {
                // NOTE: The properties for component ID and all dependent features will be derived from sync version name selection
                return;
            }

            // Level 3 uses Level3Class directly, whereas levels 1 and 2 read their class through
            // the GetL1/GetL2 helpers.
            var alfaClass = _selectedIntegrationPatternInfo.Level3Class;
            var properties = GetComponentIDProperties(view);
            var dataSet = GetClassPropertiesDataSet(alfaClass, properties);
            var selected = Cntx.GetStrValue(view.BaseReference, "ComponentIDClassProperty");
            if (!string.IsNullOrEmpty(selected))
            {
                dataSet.Select(selected, true);
            }

            ctrl.DataSet = dataSet;

            var cmbComponentName = view.FindControl("cmbComponentName");
            GetComponentNameProperties(view, cmbComponentName);
        }

        public List<AlfaProperty> GetComponentIDProperties(IAlfaView view)
        {
            var properties = new List<AlfaProperty>();

            var projectClass = _selectedIntegrationPatternInfo.GetL1ClassToGetPropertiesFrom();
            var versionClass = _selectedIntegrationPatternInfo.GetL2ClassToGetPropertiesFrom();
            var componentClass = _selectedIntegrationPatternInfo.Level3Class;

            // The component lists stay empty when the level 3 class is missing or has an empty name.
            if (string.IsNullOrEmpty(componentClass?.Name))
            {
                return properties;
            }

            // Three cases are decided by class name. If all levels share one class, the pool
            // starts from the sync version name list and drops both version name picks. Example:
            // ID A, name B, key C, version ID D, version name E, sync version name F leaves level
            // 1 permitted minus {A..F}. If only project and component share a class, it is the key
            // list minus the key, i.e. minus {A,B,C}.
            if (projectClass.Name.Equals(componentClass.Name))
            {
                // versionClass.Name is read only on this path, after project and component classes
                // are known to match.
                if (versionClass.Name.Equals(componentClass.Name))
                {
                    // NOTE: Since all levels are same, component ID should inherit from sync version name and then remove both version name and sync version name
                    properties = GetSyncVersionNameProperties(view);
                    var versionName = GetComboBoxNonTranslatedValue(view, "cmbVersionName");
                    var syncVersionName = GetComboBoxNonTranslatedValue(view, "cmbSyncVersionName");
                    RemovePropertyFromList(properties, versionName);
                    RemovePropertyFromList(properties, syncVersionName);
                }
                else
                {
                    // NOTE: Since project Class and component class are same, component ID should inherit from project key and then remove project key
                    properties = GetProjectKeyProperties(view);
                    var projectKey = GetComboBoxNonTranslatedValue(view, "cmbProjectKey");
                    RemovePropertyFromList(properties, projectKey);
                }
            }
            else
            {
                // NOTE: Since project Class and component class are independent, component ID should only have its own class properties
                properties = _selectedIntegrationPatternInfo.GetLevel3PermittedClassProperties();
            }

            return properties;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetComponentNameProperties(IAlfaView view, IAlfaControl ctrl)
        {
            var selectedComponentID = view.GetControlValue("cmbComponentID", true);
            if (string.IsNullOrEmpty(selectedComponentID))
            {
                // NOTE: The properties for component name and all dependent features will be derived from component ID selection
                return;
            }

            // Same gating as the version combos: component name refreshes only after a component
            // ID is chosen, then cascades to sync component name.
            var alfaClass = _selectedIntegrationPatternInfo.Level3Class;
            var properties = GetComponentNameProperties(view);
            var dataSet = GetClassPropertiesDataSet(alfaClass, properties);
            var selected = Cntx.GetStrValue(view.BaseReference, "ComponentNameClassProperty");
            if (!string.IsNullOrEmpty(selected))
            {
                dataSet.Select(selected, true);
            }

            ctrl.DataSet = dataSet;

            var cmbSyncComponentName = view.FindControl("cmbSyncComponentName");
            GetSyncComponentNameProperties(view, cmbSyncComponentName);
        }

        /// <summary>
        /// Component ID options minus the chosen component ID; with an empty ID list this stays
        /// empty.
        /// </summary>
        public List<AlfaProperty> GetComponentNameProperties(IAlfaView view)
        {
            var properties = GetComponentIDProperties(view);
            var componentID = GetComboBoxNonTranslatedValue(view, "cmbComponentID");
            RemovePropertyFromList(properties, componentID);

            return properties;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetSyncComponentNameProperties(IAlfaView view, IAlfaControl ctrl)
        {
            var selectedComponentName = view.GetControlValue("cmbComponentName", true);
            if (string.IsNullOrEmpty(selectedComponentName))
            {
                // NOTE: The properties for sync component name and all dependent features will be derived from component name selection
                return;
            }

            // Last link of the chain; it fills its own combo and triggers nothing further.
            var alfaClass = _selectedIntegrationPatternInfo.Level3Class;
            var properties = GetSyncComponentNameProperties(view);
            var dataSet = GetClassPropertiesDataSet(alfaClass, properties);
            var selected = Cntx.GetStrValue(view.BaseReference, "SyncComponentNameClassProperty");
            if (!string.IsNullOrEmpty(selected))
            {
                dataSet.Select(selected, true);
            }

            ctrl.DataSet = dataSet;
        }

        /// <summary>
        /// Same list as component name, so the two combos may select the same property.
        /// </summary>
        public List<AlfaProperty> GetSyncComponentNameProperties(IAlfaView view)
        {
            // NOTE: Inherits the same properties as Component Name
            return GetComponentNameProperties(view);
        }

        /// <summary>
        /// Each row keeps the property name as the value and shows the translated class caption, a
        /// dot and the translated property caption. For example, class caption "Epic" and property
        /// "Summary" display as "Epic.Summary". The class is read only inside the loop, so an empty
        /// property list never touches it, even when it is null.
        /// </summary>
        private AlfaDataSet GetClassPropertiesDataSet(AlfaClass alfaClass, List<AlfaProperty> properties, bool addEmptyRow = false)
        {
            AlfaDataSet dataSet = new("Name", "Name");
            if (addEmptyRow)
            {
                dataSet.AddEmptyRow();
            }

            foreach (AlfaProperty property in properties)
            {
                dataSet.AddEmptyRow()[0].Set(property.Name).TranslatedDatum = Tr.TranslateMM(alfaClass.Caption) + "." + Tr.TranslateMM(property.Caption);
            }

            return dataSet;
        }

        /// <summary>
        /// Scans rows in order and returns the Name column of the first selected row, or
        /// string.Empty when none is selected. The value read is the non-translated name, which is
        /// what RemovePropertyFromList compares against.
        /// </summary>
        private string GetComboBoxNonTranslatedValue(IAlfaView view, string controlName)
        {
            var selectedValue = string.Empty;
            var ctrl = view.FindControl(controlName);
            var ds = ctrl.DataSet;
            for (int rowCount = 0; rowCount < ctrl.DataSet.Rows.Count; rowCount++)
            {
                if (ctrl.DataSet.Rows[rowCount].IsSelected)
                {
                    selectedValue = ctrl.DataSet.GetString(rowCount, "Name", false);

                    break;
                }
            }

            return selectedValue;
        }

        #endregion Project Callbacks

        #region Level 2 Callbacks

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel1ObjectFilterReports(IAlfaView view, IAlfaControl ctrl)
        {
            // All three levels offer the same report list from the report use-case scope.
            // Dictionary keys become row values and dictionary values the shown text; only the
            // stored property that picks the selection differs per level.
            var objectFilterReports = JIRAContext.GetJIRAUseCaseCategoryReports(Cntx, MMUseCaseManager.Scopes.Report);
            var colheadersName = new AlfaStrArray
            {
                "Name"
            };

            AlfaDataSet ds = new(colheadersName);
            foreach (var item in objectFilterReports)
            {
                ds.AddEmptyRow()[0].Set(item.Key).TranslatedDatum = item.Value;
            }

            var selected = Cntx.GetStrValue(view.BaseReference, "Level1ObjectFilterReport");
            if (!string.IsNullOrEmpty(selected))
            {
                ds.Select(selected, true);
            }

            ctrl.DataSet = ds;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel2ObjectFilterReports(IAlfaView view, IAlfaControl ctrl)
        {
            var objectFilterReports = JIRAContext.GetJIRAUseCaseCategoryReports(Cntx, MMUseCaseManager.Scopes.Report);
            var colheadersName = new AlfaStrArray
            {
                "Name"
            };

            AlfaDataSet ds = new(colheadersName);
            foreach (var item in objectFilterReports)
            {
                ds.AddEmptyRow()[0].Set(item.Key).TranslatedDatum = item.Value;
            }

            var selected = Cntx.GetStrValue(view.BaseReference, "Level2ObjectFilterReport");
            if (!string.IsNullOrEmpty(selected))
            {
                ds.Select(selected, true);
            }

            ctrl.DataSet = ds;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetLevel3ObjectFilterReports(IAlfaView view, IAlfaControl ctrl)
        {
            var objectFilterReports = JIRAContext.GetJIRAUseCaseCategoryReports(Cntx, MMUseCaseManager.Scopes.Report);
            var colheadersName = new AlfaStrArray
            {
                "Name"
            };

            AlfaDataSet ds = new(colheadersName);
            foreach (var item in objectFilterReports)
            {
                ds.AddEmptyRow()[0].Set(item.Key).TranslatedDatum = item.Value;
            }

            var selected = Cntx.GetStrValue(view.BaseReference, "Level3ObjectFilterReport");
            if (!string.IsNullOrEmpty(selected))
            {
                ds.Select(selected, true);
            }

            ctrl.DataSet = ds;
        }
        #endregion Level 2 Callbacks

        #region Level 3 Callbacks

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetEvents(IAlfaView view, IAlfaControl ctrl)
        {
            // The list supports several selections: every template name stored on the edited
            // object is marked selected in turn.
            var evenTemplateList = _handler.GetJIRAEventTemplateNames();
            var ds = Cntx.CreateStringDataSet(evenTemplateList, false, false, false);
            var eventTemplate = Cntx.GetStrArrayValue(view.BaseReference, "SyncEventTemplates");
            foreach (var item in eventTemplate)
            {
                ds.Select(item, true);
            }

            ctrl.DataSet = ds;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetSelectedEvents(IAlfaView view, IAlfaControl ctrl)
        {
            // Syncs the stored template list with the rows of ccmbSynchronizationEventTemplates.
            // Selected rows are added once, and deselected rows are removed. Stored names with no
            // row in that combo are kept. Example: stored {X,Y} with X selected, Y deselected and
            // Z selected gives {X,Z}.
            var dataSet = view.GetControlDataSet("ccmbSynchronizationEventTemplates");
            var selectedEvents = Cntx.GetStrArrayValue(view.BaseReference, "SyncEventTemplates");
            foreach (var rows in dataSet.Rows)
            {
                if (rows.IsSelected)
                {
                    if (!selectedEvents.Contains(rows[0].Datum.ToString()))
                    {
                        selectedEvents.Add(rows[0].Datum.ToString());
                    }
                }
                else
                {
                    if (selectedEvents.Contains(rows[0].Datum.ToString()))
                    {
                        selectedEvents.Remove(rows[0].Datum.ToString());
                    }
                }
            }

            // The merged list is shown as a fresh data set in this control; nothing here writes it
            // back to the edited object.
            ctrl.DataSet = Cntx.CreateStringDataSet(selectedEvents, false, false, false);
        }

        #endregion Level 3 Callbacks

        /// <summary>
        /// Removes every property whose name equals the given one and returns the count removed,
        /// which the callers ignore.
        /// </summary>
        private int RemovePropertyFromList(List<AlfaProperty> properties, string propertyName)
        {
            return properties.RemoveAll(x => x.Name.Equals(propertyName));
        }

        /// <summary>
        /// Checks the live value of the pattern combo, not the cached pattern info.
        /// </summary>
        private bool IsPatternSelected(IAlfaView view)
        {
            var pattern = view.GetControlValue("cmbPattern", true);
            if (string.IsNullOrEmpty(pattern))
            {
                return false;
            }

            return true;
        }

        #endregion Callback Methods
        #region Overrides
        #region OnExitView
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView view, bool bRes)
        {
            // Base handling runs first, then validation may set an error on the view, and the
            // stereotype choices are saved afterwards in every case; bRes is not inspected here.
            base.OnExitView(view, bRes);
            ValidateObjectFilterReports(view);
            _handler.SaveStereotypesSelected(view);
        }

        /// <summary>
        /// Checks the stored filter report of each level that has a class. Each failure adds a
        /// formatted message naming the report caption and the class caption, separated by a blank
        /// line. The view's error state is set only when at least one level fails.
        /// </summary>
        private void ValidateObjectFilterReports(IAlfaView view)
        {
            StringBuilder sb = new StringBuilder();
            if (!_selectedIntegrationPatternInfo.IsLevel1ClassEmpty)
            {
                string level1ObjectFilterReport = Cntx.GetStrValue(view.BaseReference, "Level1ObjectFilterReport");
                if (!IsObjectFilterReportValid(level1ObjectFilterReport, _selectedIntegrationPatternInfo.Level1Class))
                {
                    AlfaReport selectedReport =  Cntx.ModelSource.ReportManager.GetReport(level1ObjectFilterReport);
                    // The level 1 message needs no separator because it is always the first text
                    // appended.
                    sb.Append(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(Constants.Messages.Error.InvalidObjectFilterReport),
                        selectedReport.Caption,
                        _selectedIntegrationPatternInfo.Level1Class.Caption));
                }
            }
            if (!_selectedIntegrationPatternInfo.IsLevel2ClassEmpty)
            {
                string level2ObjectFilterReport = Cntx.GetStrValue(view.BaseReference, "Level2ObjectFilterReport");
                if (!IsObjectFilterReportValid(level2ObjectFilterReport, _selectedIntegrationPatternInfo.Level2Class))
                {
                    
                    string message = Briritor.Extensions.Helpers.ExtensionsTr.Tr(Constants.Messages.Error.InvalidObjectFilterReport);
                    if (sb.Length > 0)
                    {
                        sb.Append("\r\n\r\n");
                    }
                    AlfaReport selectedReport = Cntx.ModelSource.ReportManager.GetReport(level2ObjectFilterReport);
                    sb.Append(string.Format(message, selectedReport.Caption, _selectedIntegrationPatternInfo.Level2Class.Caption));
                }
            }
            if (!_selectedIntegrationPatternInfo.IsLevel3ClassEmpty)
            {
                string level3ObjectFilterReport = Cntx.GetStrValue(view.BaseReference, "Level3ObjectFilterReport");
                if (!IsObjectFilterReportValid(level3ObjectFilterReport, _selectedIntegrationPatternInfo.Level3Class))
                {

                    string message = Briritor.Extensions.Helpers.ExtensionsTr.Tr(Constants.Messages.Error.InvalidObjectFilterReport);
                    if (sb.Length>0)
                    {
                        sb.Append("\r\n\r\n");
                    }
                    AlfaReport selectedReport = Cntx.ModelSource.ReportManager.GetReport(level3ObjectFilterReport);
                    sb.Append(string.Format(message, selectedReport.Caption, _selectedIntegrationPatternInfo.Level3Class.Caption));
                }
            }

            if (sb.Length>0)
            {
                view.ErrorState.SetError(sb.ToString());
            }
        }

        /// <summary>
        /// A missing report name or a report returning no rows counts as valid. Otherwise only the
        /// first row decides: an unknown class fails, a class whose name equals the level class
        /// passes, and any other class fails. For example, a report whose first object is of class
        /// Epic passes for level class Epic and fails for Story, whatever the later rows hold.
        /// </summary>
        private bool IsObjectFilterReportValid(string objFilterReportName, AlfaClass alfaClassToMatch)
        {
            if (string.IsNullOrEmpty(objFilterReportName))
            {
                return true;
            }
            AlfaDataSet des = AlfaUtils.GetReportDataSet(Cntx, objFilterReportName, 60000);
            if (des.Count == 0)
            {
                // Empty object filter reports are valid
                return true;
            }
            foreach (AlfaDataSetRow row in des.Rows)
            {
                AlfaReference obj = row.Reference;
                AlfaClass objClass = Cntx.FindClassById(obj.ClassId);

                if (objClass == null)
                {
                    return false;
                }
                if (objClass.Name.Equals(alfaClassToMatch.Name))
                {
                    // NOTE: At first item, If validation is successful move out of the loop
                    return true;
                }
                return false;
            }

            return false;
        }
        #endregion OnExitView
        #endregion Overrides
    }
}
