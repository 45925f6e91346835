/*
 * Supports an editable grid of objects of one class. It copies the selected objects into a working
 * data set, builds choice lists (ranges) and look-ahead selectors for reference and role columns,
 * checks cell edits against the class's own object editor, and writes role changes back.
 * InitEditData must run after SetContext, because it reads ms, editData, reportDef and
 * includedProperties, which the other members then share. RolesEnumProvider turns selector
 * definitions into range data sets through CreateRangeDataSet, AddSelectorClassEntryDataSet and
 * FillRangeDataSet, and caches them per row when a query depends on the BASE parameter.
 * ShadowObjEditor opens the editor inside an in-memory transaction to read control visibility and
 * validate values. RolesUpdater queues role inserts and applies updates and deletes.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen;
using MibeNor.Factories;
using Microsoft.Extensions.DependencyInjection;

namespace ITPlanSolution
{
    public abstract class EditableClassView_EditorHandlerBase : AlfaExecutable
    {
        /// <summary>
        /// The class names and selector names of the two kinds of parties a role can point to.
        /// AddRolesToRange looks up the selector names in the view manager, and the class names
        /// drive the fallback queries and the joins in RolesUpdater.
        /// </summary>
        internal const string PersonClassName = "Person";
        internal const string PersonRoleSelectorName = "PERS_SelectorDef";

        internal const string OrgaUnitClassName = "OrgaUnit";
        internal const string OrgaUnitRoleSelectorName = "ORG_SelectorDef";

        /// <summary>
        /// Limits the fallback query for role candidates in AddRolesToRange. It is also the
        /// MaxRecCount of the default selector entries that MergeClassSelector builds for role
        /// columns.
        /// </summary>
        private const int MaximumRoleElementsCount = 300;

        /// <summary>
        /// Tells whether a range query depends on the row it serves. SameForAllRows allows one
        /// shared range; UniqueForEachRow means the query uses the BASE parameter, so each row
        /// needs its own range; NotInitialized marks a provider that has not been queried yet.
        /// </summary>
        protected enum SelectorQueryType
        {
            SameForAllRows,
            UniqueForEachRow,
            NotInitialized,
        }

        /// <summary>
        /// Set by SetContext and null when the context is null, so every member that queries the
        /// model needs SetContext to have run first.
        /// </summary>
        protected AlfaModelSource ms;
        /// <summary>
        /// The working copy built by InitEditData: an empty copy of the source data set filled only
        /// with the rows that qualify for editing.
        /// </summary>
        protected AlfaDataSet objectDs;
        protected EditableClassView_EditData editData;
        protected EditableClassViewReportDef reportDef;
        /// <summary>
        /// Read by SetLookAheadSelectorInfo with the grid column index as list index, so its order
        /// must match the column order.
        /// </summary>
        protected List<AlfaQueryProperty> includedProperties;
        protected RolesEnumProvider rolesEnumProvider;

        /// <summary>
        /// Set by InitEditData when the selection exceeded the editor's record limit;
        /// CheckIfNumberOfRecordsReduced turns it into a message.
        /// </summary>
        protected bool _recordsNumberReduced = false;

        /// <summary>
        /// Lazily loaded cache behind RoleTypesInfo, filled on first access for
        /// reportDef.ClassName.
        /// </summary>
        private AlfaDataSet _roleTypesInfo;

        /// <summary>
        /// Builds the ranges for role columns and caches them. Person and org unit candidates are
        /// kept apart and merged on demand. The first query of each kind decides whether one shared
        /// range is enough or whether every row needs its own.
        /// </summary>
        protected class RolesEnumProvider
        {
            /// <summary>
            /// Shared ranges, used once the matching selector type is SameForAllRows.
            /// </summary>
            private AlfaDataSet commonPersonsDs;
            private AlfaDataSet commonOrgaUnitsDs;

            /// <summary>
            /// Per-row ranges keyed by row reference, used once the matching selector type is
            /// UniqueForEachRow.
            /// </summary>
            private IDictionary<AlfaReference, AlfaDataSet> perBasePersonsDs = new Dictionary<AlfaReference, AlfaDataSet>();
            private IDictionary<AlfaReference, AlfaDataSet> perBaseOrgaUnitsDs = new Dictionary<AlfaReference, AlfaDataSet>();

            /// <summary>
            /// Stays NotInitialized until the first InitPersons or InitOrgaUnits call and never
            /// changes after that.
            /// </summary>
            private SelectorQueryType personsSelectorType = SelectorQueryType.NotInitialized;
            private SelectorQueryType orgaunitsSelectorType = SelectorQueryType.NotInitialized;

            private EditableClassView_EditorHandlerBase parent;

            /// <summary>
            /// Merge of the person and org unit ranges; shared only when both kinds are shared,
            /// otherwise built per row in perBaseCombinedDs.
            /// </summary>
            private AlfaDataSet commonCombinedDs;
            private IDictionary<AlfaReference, AlfaDataSet> perBaseCombinedDs = new Dictionary<AlfaReference, AlfaDataSet>();

            #region Construction

            internal RolesEnumProvider(EditableClassView_EditorHandlerBase aParent)
            {
                parent = aParent;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Runs its query only once. The first call queries for aRowRef while assuming
            /// SameForAllRows. If the selector turns out to use BASE, the result is kept as that
            /// row's range rather than the shared one, so GetPersonsDataSet finds it in the cache
            /// for that row and builds fresh ones for the others.
            /// </summary>
            private void InitPersons(AlfaReference aRowRef)
            {
                if (personsSelectorType != SelectorQueryType.NotInitialized)
                    return;
                AlfaDataSet personsDs = parent.CreateRangeDataSet();
                personsSelectorType = AddRolesToRange(personsDs, EditableClassView_EditorHandlerBase.PersonClassName,
                    EditableClassView_EditorHandlerBase.PersonRoleSelectorName, "Name,FirstName", aRowRef, SelectorQueryType.SameForAllRows);
                if (personsSelectorType == SelectorQueryType.SameForAllRows)
                    commonPersonsDs = personsDs;
                else
                    perBasePersonsDs[aRowRef] = personsDs;
            }

            /// <summary>
            /// Same one-time probe as InitPersons, for org units with the "Name" show property; it
            /// stores either the shared range or the first row's range.
            /// </summary>
            private void InitOrgaUnits(AlfaReference aRowRef)
            {
                if (orgaunitsSelectorType != SelectorQueryType.NotInitialized)
                    return;
                AlfaDataSet orgaUnitsDs = parent.CreateRangeDataSet();
                orgaunitsSelectorType = AddRolesToRange(orgaUnitsDs, EditableClassView_EditorHandlerBase.OrgaUnitClassName,
                    EditableClassView_EditorHandlerBase.OrgaUnitRoleSelectorName, "Name", aRowRef, SelectorQueryType.SameForAllRows);
                if (orgaunitsSelectorType == SelectorQueryType.SameForAllRows)
                    commonOrgaUnitsDs = orgaUnitsDs;
                else
                    perBaseOrgaUnitsDs[aRowRef] = orgaUnitsDs;                    
            }

            /// <summary>
            /// If the person range is shared, it is returned for every row. Otherwise each row
            /// reference gets its own range, built once and cached. UniqueForEachRow is passed in,
            /// so AddSelectorClassEntryDataSet does not check for BASE again.
            /// </summary>
            private AlfaDataSet GetPersonsDataSet(AlfaReference aRowRef)
            {
                InitPersons(aRowRef);
                if (personsSelectorType == SelectorQueryType.SameForAllRows)
                    return commonPersonsDs;
                
                if (!perBasePersonsDs.TryGetValue(aRowRef, out var ds))
                {
                    ds = parent.CreateRangeDataSet();
                    AddRolesToRange(ds, EditableClassView_EditorHandlerBase.PersonClassName,
                        EditableClassView_EditorHandlerBase.PersonRoleSelectorName, "Name,FirstName", aRowRef, SelectorQueryType.UniqueForEachRow);
                    perBasePersonsDs[aRowRef] = ds;
                }
                
                return ds;
            }

            /// <summary>
            /// The org unit counterpart of GetPersonsDataSet, with the same rule for shared and
            /// per-row caching.
            /// </summary>
            private AlfaDataSet GetOrgaUnitsDataSet(AlfaReference aRowRef)
            {
                InitOrgaUnits(aRowRef);
                if (orgaunitsSelectorType == SelectorQueryType.SameForAllRows)
                    return commonOrgaUnitsDs;

                if (!perBaseOrgaUnitsDs.TryGetValue(aRowRef, out var ds))
                {
                    ds = parent.CreateRangeDataSet();
                    AddRolesToRange(ds, EditableClassView_EditorHandlerBase.OrgaUnitClassName,
                        EditableClassView_EditorHandlerBase.OrgaUnitRoleSelectorName, "Name", aRowRef, SelectorQueryType.UniqueForEachRow);
                    perBaseOrgaUnitsDs[aRowRef] = ds;
                }
                
                return ds;
            }

            /// <summary>
            /// Skip(1) drops the empty leading row that CreateRangeDataSet puts into each source
            /// range, because the new range already has its own. The result is one empty row, then
            /// the persons, then the org units. For example, 2 persons and 3 org units give 6 rows.
            /// </summary>
            private AlfaDataSet GetCombinedDataSet(AlfaReference aRowRef)
            {
                InitPersons(aRowRef);
                InitOrgaUnits(aRowRef);

                // The merged range can be shared only when both kinds are shared; if either one is
                // per row, the merge is also kept per row.
                if (personsSelectorType == SelectorQueryType.SameForAllRows
                    && orgaunitsSelectorType == SelectorQueryType.SameForAllRows)
                {
                    if (commonCombinedDs == null)
                    {
                        commonCombinedDs = parent.CreateRangeDataSet();
                        foreach (AlfaDataSetRow r in commonPersonsDs.Rows.Enumerate().Skip(1)
                                     .Concat(commonOrgaUnitsDs.Rows.Enumerate().Skip(1)))
                        {
                            commonCombinedDs.Rows.Add(r);
                        }
                    }

                    return commonCombinedDs;
                }

                if (!perBaseCombinedDs.TryGetValue(aRowRef, out var ds))
                {
                    ds = parent.CreateRangeDataSet();
                    foreach (AlfaDataSetRow r in GetPersonsDataSet(aRowRef).Rows.Enumerate().Skip(1)
                                 .Concat(GetOrgaUnitsDataSet(aRowRef).Rows.Enumerate().Skip(1)))
                    {
                        ds.Rows.Add(r);
                    }

                    perBaseCombinedDs[aRowRef] = ds;
                }

                return ds;
            }
            
            /// <summary>
            /// Fills aRangeDs with candidates of one responsible class and returns the selector
            /// type that applies after this query. The show properties are qualified with the class
            /// name: "Name,FirstName" for class Person becomes "Person.Name,Person.FirstName". The
            /// result changes to UniqueForEachRow only when the selector class entry's query uses
            /// BASE; otherwise aCurrentQueryType comes back unchanged.
            /// </summary>
            private SelectorQueryType AddRolesToRange(AlfaDataSet aRangeDs, string aRespClassName, string aSelectorName,
                string aShowProps, AlfaReference anObjRowRef, SelectorQueryType aCurrentQueryType)
            {
                var currentSelectorType = aCurrentQueryType;
                string classShowProps =
                    string.Join(",", aShowProps.Split(',').Select(p => aRespClassName + "." + p));

                AlfaSelectorClassEntry selectorClassEntry = null;
                AlfaSelectorDef selector = parent.ms.ViewManager.GetSelectorDef(aSelectorName);
                if (selector != null)
                {
                    // Only the first class entry whose ClassName equals the responsible class is
                    // used; the selector's other entries are ignored here.
                    selectorClassEntry =
                        selector.ClassEntries.Cast<AlfaSelectorClassEntry>().FirstOrDefault(ce => ce.ClassName == aRespClassName);
                }

                if (selectorClassEntry != null)
                {
                    // role type's selector has a class entry, use it
                    if (parent.AddSelectorClassEntryDataSet(selectorClassEntry, anObjRowRef, aRangeDs, classShowProps, aCurrentQueryType)
                        == SelectorQueryType.UniqueForEachRow)
                    {
                        currentSelectorType = SelectorQueryType.UniqueForEachRow;
                    }
                }
                else
                {
                    // no selector or no class entry, query the response class
                    AlfaSql sql = new AlfaSql(aRespClassName, classShowProps, classShowProps);
                    sql.SetVersion5();
                    // Without a selector entry, all instances of the class are read, limited to
                    // MaximumRoleElementsCount rows.
                    sql.MaxRecCount = MaximumRoleElementsCount;
                    AlfaDataSet ds = parent.ms.GetDataSet(sql);
                    parent.FillRangeDataSet(ds, aRangeDs, classShowProps);
                }
                return currentSelectorType;
            }

            /// <summary>
            /// Attaches role ranges to column aColumnIndex of every row in aDataSet. When both
            /// kinds are shared, the range goes onto the column info and the method returns after
            /// the first row, since one column range serves all rows. Otherwise each row gets a
            /// writable cell info with its own range. The shared test runs after
            /// CreateRolesRangeDataSet, so the types have been set by then. A kind that was never
            /// initialized counts as not shared. An empty aDataSet changes nothing.
            /// </summary>
            public void FillRolesRange(AlfaDataSet aDataSet, int aColumnIndex, bool bAddPersons, bool bAddOrgaUnits, bool bSetTriggerValueChangedEvent)
            {
                foreach (AlfaDataSetRow row in aDataSet.Rows.Enumerate())
                {
                    var rowRef = row.Reference;
                    var rangeDs = CreateRolesRangeDataSet(rowRef, bAddPersons, bAddOrgaUnits);
                    if (personsSelectorType == SelectorQueryType.SameForAllRows
                        && orgaunitsSelectorType == SelectorQueryType.SameForAllRows)
                    {
                        var colInfo = aDataSet.Info.GetColInfo(aColumnIndex);
                        colInfo.Range = rangeDs;
                        // With TriggerValueChanged, edits in this column raise the value-changed
                        // handling; None leaves them silent.
                        colInfo.ValueChangeBehaviour = bSetTriggerValueChangedEvent
                            ? DsInfoBase.ValueChangeAction.TriggerValueChanged
                            : DsInfoBase.ValueChangeAction.None;
                        return;
                    }

                    var cellInfo = row.CreateCellInfo(aColumnIndex, rangeDs);
                    cellInfo.ValueChangeBehaviour = bSetTriggerValueChangedEvent
                        ? DsInfoBase.ValueChangeAction.TriggerValueChanged
                        : DsInfoBase.ValueChangeAction.None;
                    cellInfo.ReadOnly = false;
                }
            }

            /// <summary>
            /// Picks the range from the two flags. Both true gives the combined range. bAddPersons
            /// false gives org units, even when bAddOrgaUnits is also false. Persons only gives
            /// persons.
            /// </summary>
            private AlfaDataSet CreateRolesRangeDataSet(AlfaReference aRef, bool bAddPersons, bool bAddOrgaUnits)
            {
                return bAddPersons && bAddOrgaUnits ? GetCombinedDataSet(aRef)
                    : !bAddPersons ? GetOrgaUnitsDataSet(aRef)
                    : GetPersonsDataSet(aRef);
            }
            
            /// <summary>
            /// Only call if reference selector enum provider is used by the column definition!
            /// </summary>
            public AlfaDataSet GetInstanceIndependentRolesDataSet(bool bAddPersons, bool bAddOrgaUnits)
            {
                // Queries with an empty reference standing for "no row". If this call is the first
                // one, a per-row result ends up cached under AlfaReference.Empty.
                var ds = CreateRolesRangeDataSet(AlfaReference.Empty, bAddPersons, bAddOrgaUnits);
                // A per-row query of either kind cannot give a range that fits every instance, so
                // null tells the caller to fall back to per-row ranges.
                return (personsSelectorType == SelectorQueryType.UniqueForEachRow
                        || orgaunitsSelectorType == SelectorQueryType.UniqueForEachRow)
                    ? null
                    : ds;
            }

            #endregion
        }

        /// <summary>
        /// Opens the class's real object editor for a grid row in a hidden view. This shows which
        /// edited properties have visible and enabled controls, and lets new cell values run
        /// through the editor's own checks. Each pass ends by cancelling the editor. Both public
        /// entry points wrap their pass in an in-memory transaction, so the editor works on the
        /// grid's pending values.
        /// </summary>
        protected class ShadowObjEditor
        {
            /// <summary>
            /// One view definition shared by all instances. Its single profile toolbar control
            /// provides the presentation object that sends the Edit action.
            /// </summary>
            private static readonly AlfaViewDef _editViewDef;

            static ShadowObjEditor()
            {
                var viewDef = new AlfaViewDef();
                viewDef.Controls.Add(new AlfaControlDef()
                    { Type = "Presentation", SubType = "ObjectProfileToolBar" });
                _editViewDef = viewDef;
            }
            
            private readonly AlfaView _view;
            private readonly AlfaPresentationManager _pm;
            private readonly AlfaPresentationObject _profilePo;

            /// <summary>
            /// Maps a grid column index to the property it edits; only these properties are copied
            /// into the instance and looked up among the editor's controls.
            /// </summary>
            private readonly IDictionary<int, string> _editablePropsMap;
            private readonly bool _restrictPropertiesEditabilityByEditorDefinition;
            private readonly bool _enforceClassEditingRules;
            private readonly string _className;

            private AlfaDataSetRow _row;
            private PresentationEvent _ev;

            /// <summary>
            /// Chosen in CommenceShadowOperations by editor kind: the event type that closes the
            /// editor, and the one that validates it.
            /// </summary>
            private PresentationEventType _editCompletionEventType;
            private PresentationEventType _editValidationEventType;

            /// <summary>
            /// Maps each property found in a wizard to the step button whose view holds its
            /// control, so later passes can navigate straight back to that step.
            /// </summary>
            private IDictionary<string, AlfaButton> _propToWizardStepMap;
            /// <summary>
            /// Maps each property found in the editor to whether its first control was both visible
            /// and enabled.
            /// </summary>
            private IDictionary<string, bool> _propsWithControls;

            private AlfaModelSource _ms;
            
            /// <summary>
            /// Builds a private view from the static definition and its own presentation manager on
            /// the same model source and application, so editor events stay apart from the visible
            /// grid. The toolbar control is found by type and subtype, which the static definition
            /// provides.
            /// </summary>
            internal ShadowObjEditor(AlfaReference aRef, AlfaView anEditView, IDictionary<int, string> anEditablePropsMap,
                EditableClassViewReportDef aReportDef)
            {
                _view = new AlfaView(anEditView.ModelSource, _editViewDef, AlfaGuid.New());
                _view.Init();
                _profilePo = _view.TraverseControls().FirstOrDefault(c =>
                    c.Type == "Presentation" && c.SubType == "ObjectProfileToolBar").PresentationObject;
                _view.SetBaseReference(aRef);

                _pm = new AlfaPresentationManager(anEditView.ModelSource, anEditView.Application, null,
                    anEditView.ModelSource.ServiceProvider.GetRequiredService<IBriritorLoggerFactory>());

                _editablePropsMap = anEditablePropsMap;
                _restrictPropertiesEditabilityByEditorDefinition = aReportDef.RestrictPropertiesEditabilityByEditorDefinition;
                _enforceClassEditingRules = aReportDef.EnforceClassEditingRules;
                _className = aReportDef.ClassName;
                _ms = anEditView.ModelSource;
            }

            /// <summary>
            /// When neither report flag is set, no shadow pass runs:
            /// SetEditablePropertiesByInstanceEditor returns false and ValidateUpdate accepts every
            /// update.
            /// </summary>
            private bool _restricted => _restrictPropertiesEditabilityByEditorDefinition || _enforceClassEditingRules;

            /// <summary>
            /// Starts the editor for aRow and records which edited properties have controls. It
            /// first copies every changed grid cell into an instance opened for update, so the
            /// editor sees the pending values. It then sends an Edit action through the
            /// presentation manager. It returns false when not restricted, when no editor is
            /// defined, or on an error. It returns true once the control map is built, even if
            /// collecting from a wizard step failed partway.
            /// </summary>
            private bool CommenceShadowOperations(AlfaDataSetRow aRow, CellUpdateInfo anUpdatedCellInfo)
            {
                Lazy<string> logPrefix = new Lazy<string>(() => LogHelper.CreateLogMessagePrefix("ShadowObjEditor",
                    "CommenceShadowOperations"));
                if (!_restricted)
                    return false;
                
                _row = aRow;
                _view.SetBaseReference(_row.Reference);
                _profilePo.SetBaseReference(_row.Reference);
                var ms = _view.ModelSource;
                var classProps = ms.GetClassProperties(_className);
                var inst = ms.GetInstanceForUpdate(_row.Reference);

                // Without update info this is -1, which no column key matches, so every changed
                // cell uses its current grid value.
                int updatedCol = anUpdatedCellInfo?.CellInfo.Col ?? -1;
                foreach (var kvp in _editablePropsMap)
                {
                    var col = kvp.Key;
                    if (_row[col].IsChanged())
                    {
                        var prop = kvp.Value;
                        // The cell being validated contributes its old value here; ValidateUpdate
                        // applies the new value later through the control, so the editor's rules
                        // see it arrive as an edit.
                        var val = updatedCol == col ? anUpdatedCellInfo.CellValueBeforeApplyingUpdate : _row[col];

                        // Reference properties are stored as relations, so they go through the
                        // helper that removes the old relation and adds the new one instead of
                        // PutValue.
                        if (classProps.Find(prop).Type == AlfaValueType.Reference)
                        {
                            UpdateReferencePropertyValueInternal(inst, prop, (AlfaReference)val.Datum, ms);
                        }
                        else
                        {
                            inst.PutValue(prop, val);
                        }
                    }
                }

                // The same event object is reused in later steps with a changed type and result,
                // so its sender and action info stay those of this Edit action.
                _ev = new PresentationEvent { Sender = _profilePo, 
                    Type = PresentationEventType.Action, 
                    ActionInfo = new AlfaActionInfo(new AlfaButton(ButtonOperation.Edit){Name = "Edit", ClassName = _className, ApplyTo = "BaseInstance"}),
                    SubType = ButtonOperation.Edit };
                try
                {
                    _pm.HandleEvent(_ev);
                }
                catch(AlfaEditorNotDefinedException)
                {
                    // no editor defined - silently exit
                    return false;
                }
                catch (Exception e)
                {
                    LogHelper.WriteError(LogSubjects.Application, $"{logPrefix.Value}{Tr.Translate("Unexpected error while starting Shadow Edit operation.")}", e);
                    return false;
                }
                
                try
                {
                    var propsCollection = new Dictionary<string, bool>();
                    var objEditor = _pm.GetCurrentPresentationObject();
                    var requiredProps = new HashSet<string>(_editablePropsMap.Values);
                    
                    // Wizards finish with Wizard_Cancel and are validated with
                    // TemporaryVerificationOfData. Plain editors use CancelOperation for both, so
                    // validation never commits them.
                    if (objEditor is AlfaWizard wizard)
                    {
                        _editCompletionEventType = _ev.Type = PresentationEventType.Wizard_Cancel;
                        _editValidationEventType = PresentationEventType.TemporaryVerificationOfData;
                        _propToWizardStepMap = new Dictionary<string, AlfaButton>();
                        wizard.SimulationMode = true;

                        var editedClass = ms.FindClassByName(_className);
                        try
                        {
                            foreach (AlfaButton button in wizard.Buttons)
                            {
                                var step = (AlfaWizardStep)button.Tag;
                                if (!ShouldNavigateToStep(step, ms, editedClass))
                                    continue;

                                wizard.NavigateToItem(button);
                                appendControls(wizard.CurrentView, button);
                            }
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteError(LogSubjects.Application, $"{logPrefix.Value}{Tr.Translate("Unexpected error while collecting data from wizard for Shadow Edit operation.")}", e);
                        }
                    }
                    else
                    {
                        // A plain editor uses one event type for both closing and validating, and
                        // its controls come from its single view without a step button.
                        _editCompletionEventType =
                        _editValidationEventType =
                            _ev.Type = PresentationEventType.Editor_Cancel;
                        appendControls(objEditor as AlfaView, null);                                
                    }

                    _propsWithControls = propsCollection;
                    return true;
                    
                    // Records only properties in the edit map, and only the first control found
                    // for each, so a property shown on two wizard steps keeps the first step's
                    // visibility and button.
                    void appendControls(AlfaView aView, AlfaButton aWizardStepButton = null)
                    {
                        foreach (var c in aView.TraverseControls().Where(c =>
                                     !c.PropertyName.IsEmptyOrNull() && requiredProps.Contains(c.PropertyName)
                                     && !propsCollection.ContainsKey(c.PropertyName)))
                        {
                            propsCollection.Add(c.PropertyName, c.Visible && c.Enabled);
                            if(aWizardStepButton != null)
                                _propToWizardStepMap.Add(c.PropertyName, aWizardStepButton);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteError(LogSubjects.Application, $"{logPrefix.Value}{Tr.Translate("Unexpected error while collecting data for Shadow Edit operation.")}", e);
                    return false;
                }
            }

            /// <summary>
            /// Rewrites the cell info of each edited column in _row from the editor's controls. A
            /// property without a control becomes read-only only when editability is restricted by
            /// the editor definition. A hidden or disabled control makes it read-only. A usable
            /// control gives a writable cell whose range is a copy of the control's choice list.
            /// Needs CommenceShadowOperations to have filled _row and _propsWithControls.
            /// </summary>
            private void AdjustPropertyFieldsEditability()
            {
                Lazy<string> logPrefix = new Lazy<string>(() => LogHelper.CreateLogMessagePrefix("ShadowObjEditor",
                    "AdjustPropertyFieldsEditability"));
                if (!_restricted)
                    return;

                foreach (var pair in _editablePropsMap)
                {
                    var prop = pair.Value;
                    var colIndex = pair.Key;
                    if (!_propsWithControls.ContainsKey(prop))
                    {
                        // control was not added due to its 'class' property value, that means 'invisible' 
                        if (!_restrictPropertiesEditabilityByEditorDefinition)
                            continue;

                        // remove all cell infos associated with property's column
                        _row.RemoveCellInfo(colIndex);

                        // add new with readonly = true
                        _row.CreateCellInfo(colIndex, true);
                    }
                    else if (!_propsWithControls[prop])
                    {
                        // control is invisible or disabled

                        // remove all cell infos associated with property's column
                        _row.RemoveCellInfo(colIndex);

                        // add new with readonly = true
                        _row.CreateCellInfo(colIndex, true);
                    }
                    else
                    {
                        // For a wizard, the step that holds the property's control is selected
                        // before its view is searched; every property in the map came from a step,
                        // so its button is found.
                        var editModel = _pm.GetCurrentPresentationObject();
                        AlfaView edView = null;

                        if (editModel is AlfaWizard aw)
                        {
                            var wizardStepButton = _propToWizardStepMap[prop];
                            try
                            {
                                aw.NavigateToItem(wizardStepButton);
                                // not calling 'CheckPoint' - any value changes are not submitted till successful complete operation
                                edView = aw.CurrentView;
                            }
                            catch (Exception e)
                            {
                                LogHelper.WriteError(LogSubjects.Application, $"{logPrefix.Value}{Tr.Translate("Unexpected error while navigating to wizard view.")}", e);
                                continue;
                            }
                        }
                        else
                        {
                            edView = editModel as AlfaView;
                        }

                        if (edView == null)
                        {
                            LogHelper.WriteWarning(LogSubjects.Application, $"{logPrefix.Value}{Tr.Translate("Could not find a view to edit the property.")}");
                            return;
                        }
                    
                        var ctr = edView.TraverseControls().FirstOrDefault(c => c.PropertyName == prop);
                        if (ctr == null)
                        {
                            LogHelper.WriteWarning(LogSubjects.Application, $"{logPrefix.Value}{Tr.Translate("Could not find an interface control to edit the property ")}{prop}");
                            continue;
                        }

                        // remove all cell infos associated with property's column
                        _row.RemoveCellInfo(colIndex);

                        // create cell info with predefined - possibly adjusted - range
                        // solution uses range updating in eventhandlers
                        // so we have to create copy here, otherwise changes made by event handlers will be altered by refilling ctr ranges on next display
                        var cellInfo = _row.CreateCellInfo(colIndex, false);
                        // Cells rebuilt here do not raise value-changed handling on edit.
                        cellInfo.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;
                        if (ctr.DataSet != null)
                        {
                            // The control's range and its selected rows are copied into a new data
                            // set, so later refills of the control do not overwrite changes made
                            // to the cell range.
                            var copyCtrRange = new AlfaDataSet();
                            copyCtrRange.CopyFrom(ctr.DataSet);
                            copyCtrRange.SelectedIndexes.Set(ctr.DataSet.SelectedIndexes);
                            cellInfo.Range = copyCtrRange;
                        }
                    }
                }
            }

            /// <summary>
            /// Closes the editor opened by CommenceShadowOperations by resending the shared event
            /// as the completion type with result "cancel", with rescans turned off. Callers use it
            /// on each path where the editor has been started.
            /// </summary>
            private void CompleteShadowOperations()
            {
                _ev.Type = _editCompletionEventType;
                _ev.Result = "cancel";
                _ev.Arg = false;
                _ev.NeedRescan = false;
                _ev.ActionInfo.RescanAfterExecution = false;
                
                _pm.HandleEvent(_ev);
            }

            /// <summary>
            /// Runs a full pass for one row inside an in-memory transaction: start the editor,
            /// rebuild the cell infos, close the editor. It returns false when the pass could not
            /// start, and in that case the editor is not closed because it was never opened; the
            /// finally block still ends the transaction.
            /// </summary>
            internal bool SetEditablePropertiesByInstanceEditor(AlfaDataSetRow aRow)
            {
                _ms.StartInMemoryTransaction(true);
                try
                {
                    if (!CommenceShadowOperations(aRow, anUpdatedCellInfo: null))
                        return false;
                    AdjustPropertyFieldsEditability();
                    CompleteShadowOperations();
                }
                finally
                {
                    _ms.EndInMemoryTransaction(false);
                }

                return true;
            }

            /// <summary>
            /// Checks one cell update against the editor. It returns true to accept the update, or
            /// false after writing the editor's message into anInfo. Updates pass unchecked when no
            /// shadow pass starts, the column is not mapped, or no view or control can be found.
            /// </summary>
            internal bool ValidateUpdate(CellUpdateInfo anUpdateInfo, AlfaActionInfo anInfo)
            {
                Lazy<string> logPrefix = new Lazy<string>(() => LogHelper.CreateLogMessagePrefix("ShadowObjEditor",
                    nameof(ValidateUpdate)));

                _ms.StartInMemoryTransaction(true);
                try
                {
                    if (!CommenceShadowOperations(anUpdateInfo.Row, anUpdateInfo))
                        return true;
                    var col = anUpdateInfo.CellInfo.Col;
                    if (!_editablePropsMap.TryGetValue(col, out var prop))
                        return true;

                    var editModel = _pm.GetCurrentPresentationObject();
                    AlfaView edView = null;

                    if (editModel is AlfaWizard aw)
                    {
                        var wizardStepButton = _propToWizardStepMap[prop];
                        try
                        {
                            aw.NavigateToItem(wizardStepButton);
                            edView = aw.CurrentView;
                            aw.MustClose = true;
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteError(LogSubjects.Application, $"{logPrefix.Value}{Tr.Translate("Unexpected error while navigating to wizard view.")}", e);
                            return true;
                        }
                    }
                    else
                    {
                        edView = editModel as AlfaView;
                    }

                    if (edView == null)
                    {
                        LogHelper.WriteWarning(LogSubjects.Application, $"{logPrefix.Value}{Tr.Translate("Could not find a view to edit the property.")}");
                        return true;
                    }
                    
                    var ctr = edView.TraverseControls().FirstOrDefault(c => c.PropertyName == prop);
                    if (ctr == null)
                    {
                        LogHelper.WriteWarning(LogSubjects.Application, $"{logPrefix.Value}{Tr.Translate("Could not find an interface control to edit the property ")}{prop}");
                        return true;
                    }
                    
                    // A control without a choice list takes text. With a range, this is the first
                    // column of each selected row joined by CR LF, so selected rows "A" and "B"
                    // give "A\r\nB"; without a range it is the new value's text.
                    if (AlfaDataSet.IsNullOrEmpty(ctr.DataSet))
                    {
                        ctr.Data = anUpdateInfo.CellInfo.Range != null
                            ? string.Join("\r\n", anUpdateInfo.CellInfo.Range.Rows.Enumerate()
                                .Where(r => r.IsSelected).Select(r => r[0].ToString()))
                            : anUpdateInfo.NewValue.ToString();
                    }
                    else
                    {
                        // A control with a choice list gets its selection rebuilt: each selected
                        // value in the cell range, or the single new value, selects the first row
                        // whose first cell equals it, and values with no match are skipped.
                        ctr.DataSet.ClearSelect();
                        var propVt = ctr.DataSet[0][0].Type;

                        if (anUpdateInfo.CellInfo.Range != null)
                        {
                            foreach (var v in anUpdateInfo.CellInfo.Range.Rows.Enumerate().Where(rw => rw.IsSelected).Select(rw => rw[0]))
                            {
                                var r = ctr.DataSet.Rows.Enumerate().FirstOrDefault(rw => rw[0].Equals(v));
                                if (r is not null)
                                    r.IsSelected = true;
                            }
                        }
                        else
                        {
                            var r = ctr.DataSet.Rows.Enumerate().FirstOrDefault(rw => rw[0].Equals(anUpdateInfo.NewValue));
                            if(r is not null)
                                r.IsSelected = true;
                        }
                    }

                    try
                    {
                        // Pushing the control data into the instance is where type conversion
                        // fails, for example text in a number field; the conversion message goes
                        // back to the grid and the editor is closed.
                        _view.PutControlData(ctr);
                    }
                    catch (AlfaSolutionException e)
                    {
                        // Here, we handle error. This error occurs when user, for example, enters a string into a column that is allowed to be only an integer
                        anInfo.EnableAction = true;
                        anInfo.Message = e.Message;
                        CompleteShadowOperations();
                        return false;
                    }

                    // The validation event with result "ok" runs the editor's checks on the values
                    // now in the instance.
                    _ev.Type = _editValidationEventType;
                    _ev.Result = "ok";
                    _ev.Arg = true;
                    _ev.NeedRescan = false;
                    _ev.ActionInfo.RescanAfterExecution = false;
                    _pm.HandleEvent(_ev);

                    // here, in case some event handler sends error messages through this - process too
                    if (_ev.Type == PresentationEventType.Message_Show)
                    {
                        if (_ev.EventMessage != null)
                            anInfo.Message = _ev.EventMessage.Message;
                        else if (_ev.EventMessages != null)
                            anInfo.Message = string.Join("\r\n",
                                _ev.EventMessages.Cast<EventMessage>().Select(em => em.Message));
                        anInfo.EnableAction = true;
                        CompleteShadowOperations();
                        return false;
                    }

                    return true;
                }
                finally
                {
                    _ms.EndInMemoryTransaction(false);
                }
                
            }

            /// <summary>
            /// Steps that are not editors are always visited. Editor steps are visited only when
            /// their base instance is set and its class is the edited class, so steps that edit
            /// other objects are skipped.
            /// </summary>
            private bool ShouldNavigateToStep(AlfaWizardStep aStep, AlfaModelSource ms, AlfaClass editedClass)
            {
                // navigate through wizard step if it's edit model class equal to editor's class

                if (!aStep.IsEditor)
                    return true;
                
                var inst = aStep.BaseReference;
                return !AlfaReference.IsNullOrEmpty(inst) && editedClass == ms.FindClassById(inst.ClassId);
            }
        }

        /// <summary>
        /// Turns role column edits into changes on role objects. CreateRolesHash loads the existing
        /// roles for the edited rows first. Each UpdateRole call then changes or deletes an
        /// existing role at once, or queues a new one. AppendCreatedRoles inserts the queued roles
        /// in one batch.
        /// </summary>
        protected class RolesUpdater
        {
            private AlfaModelSource ms;
            private const string ResponsiblePropName = "Responsible";
            private const string RoleClassName = "Role";
            
            class ExistingRoleHolder
            {
                internal AlfaReference RoleReference { get; set; }
                internal AlfaReference ResponsibleReference { get; set; }
            }

            class NewRoleHolder
            {
                internal AlfaReference ObjectReference { get; set; }
                internal AlfaReference RoleTypeReference { get; set; }
                internal AlfaReference ResponsibleReference { get; set; }
            }

            /// <summary>
            /// Key is the pair (object reference, role type reference); the value holds the first
            /// role found for that pair and its current responsible.
            /// </summary>
            private Dictionary<Tuple<AlfaReference, AlfaReference>, ExistingRoleHolder> rolesHash = new Dictionary<Tuple<AlfaReference, AlfaReference>, ExistingRoleHolder>();
            /// <summary>
            /// Roles queued by UpdateRole; CreateRolesHash clears only the hash, and nothing in
            /// this class clears this list.
            /// </summary>
            private List<NewRoleHolder> addedRoles = new List<NewRoleHolder>();
            
            #region Construction

            internal RolesUpdater(AlfaModelSource aMs)
            {
                ms = aMs;
            }

            #endregion
            
            #region Methods

            /// <summary>
            /// Loads the roles of the given rows for the given role types. There are two queries:
            /// one inner-joined to the person class and one to the org unit class, so only roles
            /// whose responsible is an instance of one of them are loaded. The person results are
            /// added first, so they win when both queries return the same pair.
            /// </summary>
            internal void CreateRolesHash(IList<AlfaQueryProperty> aProps, IEnumerable<AlfaReference> aRowRefs)
            {
                rolesHash.Clear();

                string rowsRefStr = string.Join(", ", aRowRefs.Select(r => r.ToSqlString()));
                string propsRefStr = string.Join(", ", aProps.Select(p => p.Reference.ToSqlString()));
                
                AlfaSql rolesQuery = new AlfaSql(RoleClassName,
                    "Role.Object,Role.RoleType,Role.Responsible");
                rolesQuery.Join = string.Format("INNERJOIN {0} ON Role.Responsible = {0}.REFSTR",
                    EditableClassView_EditorHandlerBase.PersonClassName);
                // Produces a prefix-form filter such as "(AND Role.Object IN (o1, o2)
                // Role.RoleType IN (t1))" from the SQL strings of the references.
                rolesQuery.Where = "(AND Role.Object IN (" + rowsRefStr + ") Role.RoleType IN (" + propsRefStr + "))";

                AlfaDataSet rolesDs = ms.GetDataSet(rolesQuery);
                
                AddRolesToHash(rolesDs);
                
                rolesQuery.Join = string.Format("INNERJOIN {0} ON Role.Responsible = {0}.REFSTR", 
                    EditableClassView_EditorHandlerBase.OrgaUnitClassName);
                
                rolesDs = ms.GetDataSet(rolesQuery);
                
                AddRolesToHash(rolesDs);
            }

            /// <summary>
            /// Works out the change for one cell. With no existing role, a non-empty value queues a
            /// new role and an empty value does nothing. With an existing role, an unchanged
            /// responsible does nothing, an empty value deletes the role, and any other value
            /// replaces its Responsible.
            /// </summary>
            internal void UpdateRole(AlfaReference anInstRef, AlfaReference aRoleType, AlfaReference aNewValue)
            {
                var tpl = Tuple.Create(anInstRef, aRoleType);
                if (!rolesHash.TryGetValue(tpl, out var h))
                {
                    // no role for this instance and role type combination exists
                    if (!aNewValue.IsEmpty)
                    {
                        addedRoles.Add(new NewRoleHolder()
                        {
                            ObjectReference = anInstRef,
                            RoleTypeReference = aRoleType,
                            ResponsibleReference = aNewValue
                        });
                    }
                }
                else
                {
                    if (aNewValue.Equals(h.ResponsibleReference))
                        return;

                    if (aNewValue.IsEmpty)
                    {
                        ms.DeleteInstance(h.RoleReference);
                    }
                    else
                    {
                        var inst = ms.GetInstanceForUpdate(h.RoleReference);
                        ms.PutValue(inst, ResponsiblePropName, aNewValue);
                    }
                }
            }

            /// <summary>
            /// Inserts all queued roles in one call. A block of instance ids is reserved up front
            /// and handed out in order, so three roles starting at id N get N, N+1 and N+2. It
            /// returns at once when nothing is queued.
            /// </summary>
            internal void AppendCreatedRoles()
            {
                if(!addedRoles.Any())
                    return;
                
                var role = ms.FindClassByName(RoleClassName);
                var instIdStart = ms.ReserveInstanceId(role, addedRoles.Count);
                AlfaInstArray instArr = new AlfaInstArray();
                foreach (var holder in addedRoles)
                {
                    var inst = role.CreateInstance(instIdStart++);
                    inst.PutValue("Object", holder.ObjectReference);
                    inst.PutValue("RoleType", holder.RoleTypeReference);
                    inst.PutValue(ResponsiblePropName, holder.ResponsibleReference);
                    instArr.Add(inst);
                }
                
                ms.InsertInstancesIntoDatabase(instArr);
            }

            /// <summary>
            /// Expects columns 0, 1 and 2 to hold Object, RoleType and Responsible, and the row
            /// reference to be the role itself; for a pair already in the hash, the later row is
            /// ignored.
            /// </summary>
            private void AddRolesToHash(AlfaDataSet aRolesDs)
            {
                foreach (AlfaDataSetRow row in aRolesDs.Rows)
                {
                    var rowRef = row.GetReference(0);
                    var rolRef = row.GetReference(1);
                    var tpl = Tuple.Create(rowRef, rolRef);
                    if (!rolesHash.ContainsKey(tpl))
                    {
                        rolesHash.Add(tpl, new ExistingRoleHolder()
                        {
                            RoleReference = row.Reference,
                            ResponsibleReference = row.GetReference(2)
                        });
                    }
                }
            }

            #endregion
        }

        
        #region Methods

        /// <summary>
        /// Keeps the model source of the new context for all later queries; a null context leaves
        /// ms null.
        /// </summary>
        public override void SetContext(IAlfaContext aCntx)
        {
            base.SetContext(aCntx);
            ms = aCntx?.ModelSource;
        }
        
        /// <summary>
        /// Prepares the data to edit from the view's shared edit data. Selected source rows are
        /// copied, unselected, into objectDs, but only those the user may edit when the report asks
        /// for that check. The count is raised before it is compared, so with a maximum of 100 the
        /// 101st qualifying row sets _recordsNumberReduced and stops the copy.
        /// </summary>
        protected void InitEditData(IAlfaView aView)
        {
            editData = (EditableClassView_EditData)aView.Globals["EditableClassView_EditData"];
            reportDef = editData.ReportDef;
                
            var origDs = editData.ObjectsToEdit;
            objectDs = origDs.CreateEmptyCopy(true);
            // The working copy starts unsorted, so rows stay in selection order.
            objectDs.SortColumns.Clear();
            
            int recCount = 0;
            _recordsNumberReduced = false;
            var objRows = origDs.Rows.Enumerate()
                .Where(r => r.IsSelected && (!reportDef.ShouldValidateEditPermissions || ms.RightsManager.HasEditRights(r.Reference)));
            foreach (var objRow in objRows)
            {
                ++recCount;
                if (recCount > reportDef.MaximumNumberRecordsInEditor)
                {
                    _recordsNumberReduced = true;
                    break;
                }
                
                var objRowCopy = objRow.CreateCopy(true);
                objRowCopy.IsSelected = false;
                objectDs.AddRow(objRowCopy, false);
            }

            includedProperties = editData.IncludedProperties;

            // Every hidden property among the first fixed columns lowers the fixed column count by
            // one; for example, 3 fixed columns with properties 0 and 2 hidden leave 1.
            var fixedColCount = objectDs.Info.FixedColCount;
            for (int i = 0, count = Math.Min(fixedColCount, includedProperties.Count); i < count; i++)
            {
                if (reportDef.IsHiddenInEditorProperty(includedProperties[i]))
                    --fixedColCount;
            }

            objectDs.Info.FixedColCount = fixedColCount;
        }
        
        /// <summary>
        /// Throws the limit message when InitEditData cut the selection, so the caller can show it
        /// to the user.
        /// </summary>
        protected void CheckIfNumberOfRecordsReduced(AlfaPresentationObject anObject)
        {
            if(_recordsNumberReduced)
                throw new AlfaSolutionException(SolTr.Translate($"This view allows a maximum number of {reportDef.MaximumNumberRecordsInEditor} objects for editing. Your selecting has been reduced accordingly."));
        }

        /// <summary>
        /// Fills selInfo with the look-ahead selector for a grid column. An index outside
        /// includedProperties leaves it cleared. A selector name defined in the report is used as
        /// it stands. Otherwise a new selector is built from the class selectors of a reference
        /// property's target classes or of a role type's allowed parties. In the end the selectable
        /// classes are those listed by its entries, without duplicates.
        /// </summary>
        protected void SetLookAheadSelectorInfo(AlfaSelectorInfo selInfo, int aColIndex)
        {
            selInfo.Clear();

            if (aColIndex < 0 || aColIndex >= includedProperties.Count)
                return;

            var queryProp = includedProperties[aColIndex];

            var definedSelName = reportDef.GetLookAheadSelectorName(queryProp);
            if (definedSelName.HasContent())
            {
                FillSelectorInfoFromSelectorDef(selInfo, definedSelName);
                return;
            }
            
            // From here on selInfo already holds the new, still empty definition, so the early
            // returns below leave it empty; column types other than Property and RoleType also end
            // with no entries.
            var selDef = selInfo.SelectorDef = new AlfaSelectorDef();

            switch (queryProp.Type)
            {
                case "Property":
                {
                    var prop = ms.FindPropertyByName(reportDef.ClassName, queryProp.Name);
                    if (prop?.Type != AlfaValueType.Reference || prop.TypeInfo is null)
                        return;

                    // These target classes drive the merge loop only; the list is replaced below
                    // by the classes that the merged entries declare.
                    selInfo.SelectableClasses.Set(prop.TypeInfo);
                    foreach (string className in selInfo.SelectableClasses)
                    {
                        MergeClassSelector(selDef, className);
                    }

                    break;
                }
                case "RoleType":
                {
                    (var optPersonRoles, var optOrpaUnitRoles) = GetAllowedRoleTypeProviders(queryProp);
                    if(!optPersonRoles && !optOrpaUnitRoles)
                        return;

                    if (optPersonRoles)
                        MergeClassSelector(selDef, EditableClassView_EditorHandlerBase.PersonClassName,
                            EditableClassView_EditorHandlerBase.MaximumRoleElementsCount);

                    if (optOrpaUnitRoles)
                        MergeClassSelector(selDef, EditableClassView_EditorHandlerBase.OrgaUnitClassName,
                            EditableClassView_EditorHandlerBase.MaximumRoleElementsCount);

                    break;
                }
            }
            
            selInfo.SelectableClasses.Set(selDef.ClassEntries
                .Cast<AlfaSelectorClassEntry>().SelectMany(ce => ce.SelectableClasses.Cast<string>()).Distinct()
                .ToArray());
            
            if(selDef.Caption.HasContent())
                selInfo.Caption = Tr.TranslateMM(selDef.Caption);
        }

        /// <summary>
        /// Copies a named selector into the info; when the name cannot be resolved, the info stays
        /// as SetLookAheadSelectorInfo cleared it.
        /// </summary>
        private void FillSelectorInfoFromSelectorDef(AlfaSelectorInfo aSelectorInfo, string aSelectorName)
        {
            var selector = GetSelectorDef(aSelectorName);
            if (selector is not null)
            {
                aSelectorInfo.SelectorDef = selector;
                // SelectableClasses is used in hmi to create lookahead control with appropriate range
                // SelectorDef is used to create 'full' lookahead
                aSelectorInfo.SelectableClasses.Set(selector.ClassNames);
                aSelectorInfo.Caption = Tr.TranslateMM(selector.Caption);
            }
        }

        /// <summary>
        /// Adds entries for one class to aSelDef. If the class has no configured selector, or its
        /// name cannot be resolved, a single default entry lists that class and shows its image
        /// properties, limited by aDefaultMaxRecordsCount (-1 when the caller passes none).
        /// Otherwise every entry of the configured selector is copied.
        /// </summary>
        private void MergeClassSelector(AlfaSelectorDef aSelDef, string aClassName, int aDefaultMaxRecordsCount = -1)
        {
            string className = ms.Solution.GetClassSelector(aClassName);

            var selDef = className.HasContent() ? GetSelectorDef(className) : null;
            if (selDef is null)
            {
                var newCe = aSelDef.CreateClassEntry(aClassName, false);
                newCe.SelectableClasses.Add(aClassName);
                newCe.DataSetDef = new DataSetDef()
                {
                    ShowProperties = ms.Solution.GetClassImageProperties(aClassName)
                };
                newCe.MaxRecCount = aDefaultMaxRecordsCount;
            }
            else
            {
                
                foreach (AlfaSelectorClassEntry ce in selDef.ClassEntries)
                {
                    var newCe = aSelDef.CreateClassEntry(ce.ClassName, ce.ShowInComboBox);

                    newCe.MaxRecCount = ce.MaxRecCount;

                    if(ce.Explorers != null)
                        newCe.Explorers = new AlfaObjectArray(ce.Explorers);

                    newCe.SelectableClasses.Set(ce.SelectableClasses);

                    newCe.FullTextSearchDef.Set(ce.FullTextSearchDef);

                    if (ce.DataSetDef != null)
                    {
                        newCe.DataSetDef = new DataSetDef();
                        newCe.DataSetDef.Set(ce.DataSetDef);
                    }

                    // An entry without its own view definition takes the selector's view
                    // definition, so the copied entry keeps a view where the source had one at
                    // either level.
                    AlfaViewDef viewDef = ce.ViewDef ?? selDef.ViewDef;
                    if (viewDef != null)
                    {
                        newCe.ViewDef = new AlfaViewDef();
                        newCe.ViewDef.Set(viewDef);
                    }
                }
            }
        }

        /// <summary>
        /// A plain name is looked up as a selector. For "view:object", the XML object named after
        /// the colon is read into a selector definition tied to the view named before it, so
        /// "Projects:Picker" reads object "Picker" for view "Projects". Text after a second colon
        /// is ignored. A read error is logged at debug level and the definition is still built.
        /// </summary>
        private AlfaSelectorDef GetSelectorDef(string aSelectorName)
        {
            // aSelectorName must be in form of either <selectorName> or <viewName>:<xmlObjectName>
            var tokens = aSelectorName.Split(':');
            if (tokens.Length == 1)
                return ms.ViewManager.GetSelectorDef(aSelectorName);

            // else, get selector definition xml object custom _xmlObjectName_ in _ViewName_ context
            var xmlObj = ms.ViewManager.GetXmlObjectDef(tokens[1]);
            if (xmlObj is not null)
            {
                var selDef = new ObjectSelectorDef();
                try
                {
                    selDef.ReadXml(xmlObj.XmlDef, ms);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Application, e.Message, e);
                }

                selDef.ViewName = tokens[0];
                return selDef.CreateNewSelectorDef(ms, new AlfaStrArray());
            }

            return null;
        }

        /// <summary>
        /// Wraps a plain class property of the edited class as a query property, so
        /// GetListPresentationStyle applies its field definition rules.
        /// </summary>
        protected InplaceEditChoicePresentationStyle GetListPresentationStyleForClassProperty(string aPropertyName)
        {
            return GetListPresentationStyle(new AlfaQueryProperty() { Name = aPropertyName, ClassName = reportDef.ClassName, Type = "Property" });
        }
        
        protected bool IsChoicePresentationStyleFixedList(InplaceEditChoicePresentationStyle aStyle)
        {
            return aStyle == InplaceEditChoicePresentationStyle.FixedList
                   || aStyle == InplaceEditChoicePresentationStyle.FixedList;
        }
        
        /// <summary>
        /// Decides how a choice column is edited. Without a simple custom enum provider it is
        /// FixedList, and a simple provider with a name gives TypeAhead. Otherwise it is TypeAhead
        /// only if every selectable class has a resolvable selector with a view, and
        /// TypeAheadWithSelector as soon as one class fails. A property with no selectable classes
        /// gives TypeAhead.
        /// </summary>
        protected InplaceEditChoicePresentationStyle GetListPresentationStyle(AlfaQueryProperty aQueryProperty)
        {
            var defStyle = InplaceEditChoicePresentationStyle.FixedList;
            
            var fieldDef = reportDef.GetFieldDef(aQueryProperty);
            var enumProvDef = fieldDef?.CustomEnumProvider;
            if (enumProvDef == null
                || enumProvDef.ProviderType != EditableClassViewReportDef.EditableClassViewEnumProviderType.Simple)
                return defStyle;
            
            var name = enumProvDef.ProviderName;
            if (name.HasContent())
                return InplaceEditChoicePresentationStyle.TypeAhead;
            
            defStyle = InplaceEditChoicePresentationStyle.TypeAheadWithSelector;

            var sol = ms.Solution;
            foreach (var className in GetSelectableClassNames(aQueryProperty))
            {
                name = sol.GetClassSelector(className);

                if(name.IsEmptyOrNull())
                    return defStyle;

                var selDef = GetSelectorDef(name);
                if (selDef == null)
                    return defStyle;

                // A selector qualifies if it has its own view definition or all of its class
                // entries do.
                if (selDef.ClassEntries.Cast<AlfaSelectorClassEntry>().Any(ce => ce.ViewDef == null) && selDef.ViewDef == null)
                    return defStyle;
            }
            
            return InplaceEditChoicePresentationStyle.TypeAhead;
        }

        /// <summary>
        /// Yields the target classes of a reference property of the edited class, or the allowed
        /// party classes of a role type, persons before org units. It yields nothing for an unknown
        /// property or any other column type.
        /// </summary>
        private IEnumerable<string> GetSelectableClassNames(AlfaQueryProperty aQueryProperty)
        {
            if (aQueryProperty.Type == "Property")
            {
                var prop = ms.GetClassProperties(reportDef.ClassName).Find(aQueryProperty.Name);
                if (prop != null)
                {
                    foreach (string cls in prop.TypeInfo)
                    {
                        yield return cls;
                    }
                }
            }
            else if (aQueryProperty.Type == "RoleType")
            {
                (var optPersonRoles, var optOrpaUnitRoles) = GetAllowedRoleTypeProviders(aQueryProperty);
                if(!optPersonRoles && !optOrpaUnitRoles)
                    yield break;

                if (optPersonRoles)
                    yield return EditableClassView_EditorHandlerBase.PersonClassName;
                if (optOrpaUnitRoles)
                    yield return EditableClassView_EditorHandlerBase.OrgaUnitClassName;
                
            }
        }

        /// <summary>
        /// Fills a reference property's range from the selector of each target class, or from all
        /// its instances when there is none. Unlike GetSelectorDef, a "view:object" name keeps only
        /// the part after the colon and is looked up as a plain selector. The result is threaded
        /// through every class entry, so it becomes UniqueForEachRow once any entry's query uses
        /// BASE.
        /// </summary>
        protected SelectorQueryType AddPropertyReferenceDataToRangeDataSet(AlfaProperty aProperty, AlfaDataSet aRangeDs, AlfaReference aBaseRef)
        {
            var res = SelectorQueryType.SameForAllRows;
            
            foreach (string className in aProperty.TypeInfo)
            {
                // -------------
                // собираем selector
                // -------------

                var selectorName = ms.Solution.GetClassSelector(className);

                AlfaSelectorDef selDef = null;
                if (!selectorName.IsEmptyOrNull())
                {
                    var temp = selectorName.Split(':');
                    if (temp.Length > 1)
                        selectorName = temp[1];
                    
                    selDef = ms.ViewManager.GetSelectorDef(selectorName);
                }

                if (selDef == null)
                {
                    AddAllInstances(className, aRangeDs, string.Empty);
                }
                else
                {
                    foreach (AlfaSelectorClassEntry ce in selDef.ClassEntries)
                    {
                        res = AddSelectorClassEntryDataSet(ce, aBaseRef, aRangeDs, string.Empty, res);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Loaded on first use for reportDef.ClassName and kept, so reportDef must be set before
        /// the first access.
        /// </summary>
        protected AlfaDataSet RoleTypesInfo => _roleTypesInfo ?? (_roleTypesInfo = RoleManager.GetRoleTypesInfo(Cntx, reportDef.ClassName));

        /// <summary>
        /// Finds the role type row whose reference equals the column's reference and reads its two
        /// availability flags; an unknown role type allows neither.
        /// </summary>
        protected (bool PersonProvider, bool OrgaUnitProvider) GetAllowedRoleTypeProviders(AlfaQueryProperty aRoleQueryProperty)
        {
            var roleTypeRow = RoleTypesInfo.Rows.Cast<AlfaDataSetRow>()
                .FirstOrDefault(r => aRoleQueryProperty.Reference.Equals(r.Reference));
            if (roleTypeRow == null)
                return (false, false);

            bool optPersonRoles = roleTypeRow.GetBool(RoleTypesInfo.GetColIndex("PersonAvailable"));
            bool optOrpaUnitRoles = roleTypeRow.GetBool(RoleTypesInfo.GetColIndex("OrgaUnitAvailable"));
            
            return (optPersonRoles, optOrpaUnitRoles);
        }
        
        /// <summary>
        /// Adds the instances chosen by one selector class entry to aRangeDataSet and returns the
        /// selector type after this entry. An entry with no query, or with a query that is neither
        /// AQL nor a native SELECT, contributes all instances of its class. Only a query that uses
        /// BASE, while the current type is SameForAllRows, changes the result to UniqueForEachRow.
        /// </summary>
        protected SelectorQueryType AddSelectorClassEntryDataSet(AlfaSelectorClassEntry aClassEntry, AlfaReference aBaseRef, AlfaDataSet aRangeDataSet, string aShowProps, SelectorQueryType currentSelectorType)
        {
            SelectorQueryType res = currentSelectorType;

            bool BaseParameterPresent(IEnumerable<string> paramNames)
            {
                return paramNames.Any(y => CustomReportExecutor.ParameterNamesComparer.Equals("BASE", y));
            }
            
            var query = aClassEntry.DataSetDef?.Query;
            if (query.IsEmptyOrNull())
            {
                AddAllInstances(aClassEntry.ClassName, aRangeDataSet, aShowProps);
            }
            else if (AlfaSqlParser.IsAQL(query))
            {
                // The parsed query takes the entry's record limit and the user's mandates, matches
                // case-insensitively and keeps its own sort order switched off.
                var sql = AlfaSqlParser.GetParser(query, ms).CreateQuery(query);
                sql.MaxRecCount = aClassEntry.MaxRecCount;
                sql.Mandates = Cntx.UserMandateMask;
                sql.SearchRoot.SetMatchCase(false);
                sql.SortOrder = 0;

                if (!aShowProps.IsEmptyOrNull())
                {
                    // aShowProps can contain more properties than the selector class entry defines,
                    // so only the missing ones are appended
                    var missingProps = aShowProps.Split(',').Except(sql.ShowProperties.Cast<AlfaQueryProperty>().Select(qp => qp.Name)).ToArray();
                    if (missingProps.Any())
                    {
                        foreach (var p in missingProps)
                        {
                            sql.ShowProperties.Add(new AlfaQueryProperty() {Name = p});
                        }
                    }
                    
                }

                // set search root
                string className = sql.IsStandardQuery ? sql.SearchRoot.Name : (string)sql.ClassAliasList[sql.SearchRoot.Name];
                var cls = ms.FindClassByName(className);
                if (cls == null)
                    throw new AlfaSolutionException(SolTr.Translate("Class") + ": \"" + className + "\"" + SolTr.Translate("not found."));
                
                sql.PrepareSearchRoot(cls);

                // query may contain parameter names, prepare and fill them
                var paramNames = new AlfaStrArray();
                sql.GetParameterNames(paramNames);

                if (currentSelectorType == SelectorQueryType.SameForAllRows && BaseParameterPresent(paramNames))
                {
                    res = SelectorQueryType.UniqueForEachRow;
                }
                
                // BASE has been checked before this, so the per-row decision holds even when no
                // instance exists for aBaseRef; in that case no rows are added.
                var baseInst = ms.GetInstance(aBaseRef);
                if(baseInst == null)
                    return res;
                
                var paramValues = new NameValueCollection
                {
                    { ":BASE", aBaseRef.ToString() },
                    { ":CONTEXT", editData.ContextRef.ToString() },
                    { ":CURRENT_USER", Cntx.GetCurrentUser().Reference.ToString() },
                    { ":CURRENT_PROFILE", Cntx.GetCurrentUserProfile().ToString() }
                };
                // Any other parameter is read from the base instance under its name without the
                // leading character, so ":Status" reads property "Status"; an undefined value
                // removes the query parts that use the parameter instead of binding it.
                foreach (string paramName in paramNames)
                {
                    // BASE, CONTEXT, CURRENT_USER and CURRENT_PROFILE take the values set above.
                    if (paramValues.AllKeys.Any(k => CustomReportExecutor.ParameterNamesComparer.Equals(k, paramName)))
                        continue;
                    var propName = paramName.Length > 1 ? paramName.Substring(1) : paramName;
                    var paramVal = baseInst.GetValue(propName);
                    if (paramVal == null || !paramVal.Defined())
                        sql.RemoveItemsByParameter(paramName);
                    else
                        paramValues.Add(paramName, paramVal.ToString());
                }

                sql.SetParameters(paramValues, true);

                CommonUtil.UpdateSolutionQuery(Cntx, sql);
                AlfaDataSet ds = ms.GetDataSet(sql);
                FillRangeDataSet(ds, aRangeDataSet, aShowProps);
            }
            else if (NativeSqlParser.IsSelectStatement(query, ms))
            {
                var customExec = new CustomReportExecutor(ms);
                customExec.AutoWildCard = ms.SearchManager.AutoWildCard;
                customExec.MaxRecCount = aClassEntry.MaxRecCount;
                var ds = customExec.ExecuteQuery(query, String.Empty, aBaseRef, editData.ContextRef,
                    null, null);

                FillRangeDataSet(ds, aRangeDataSet, aShowProps);
                
                // The native query runs and fills the range first; it is then parsed only to see
                // whether it declares a BASE parameter.
                if (currentSelectorType == SelectorQueryType.SameForAllRows)
                {
                    var sqlObj = new AlfaNativeSql(query);
                    var sqlParser = new NativeSqlParser(ms);
                    sqlParser.Parse(sqlObj.Statement, false);
                    if (BaseParameterPresent(sqlParser.GetParams().Select(p => p.Name)))
                    {
                        res = SelectorQueryType.UniqueForEachRow;
                    }
                }
            }
            else
            {
                AddAllInstances(aClassEntry.ClassName, aRangeDataSet, aShowProps);
            }

            return res;
        }

        /// <summary>
        /// Every range has one picture column named "Image" and starts with an empty row;
        /// candidates are appended after that row, and GetCombinedDataSet skips it when merging.
        /// </summary>
        protected AlfaDataSet CreateRangeDataSet()
        {
            AlfaDataSet ds = Cntx.CreateDataSet();
            ds.AddColumn("Image", AlfaValueType.Picture, false);
            ds.AddEmptyRow();
            return ds;
        }

        /// <summary>
        /// Queries every instance of the class with the given show properties and appends them to
        /// aDataSet; with empty show properties, the rows come out as object images.
        /// </summary>
        protected void AddAllInstances(string aClassName, AlfaDataSet aDataSet, string aShowProps)
        {
            string className = String.Empty;
            aClassName = AlfaClass.ParseClassName(aClassName, ref className);

            AlfaSql sql = new AlfaSql(aClassName, aShowProps);
            AlfaDataSet ds = Cntx.GetDataSet(sql);

            FillRangeDataSet(ds, aDataSet, aShowProps);
        }

        /// <summary>
        /// Empty show properties mean each range row shows the object's image; otherwise it shows
        /// the listed property values as one string.
        /// </summary>
        protected void FillRangeDataSet(AlfaDataSet anInstanceDataSet, AlfaDataSet aRangeDataSet, string aShowProps)
        {
            if (aShowProps.IsEmptyOrNull())
            {
                FillRangeDataSetWithObjectImages(anInstanceDataSet, aRangeDataSet);
            }
            else
            {
                FillRangeDataSetWithShowProperties(anInstanceDataSet, aRangeDataSet, aShowProps);
            }
        }

        /// <summary>
        /// One range row per reference returned by the image lookup, carrying that reference and
        /// the image in the first column.
        /// </summary>
        private void FillRangeDataSetWithObjectImages(AlfaDataSet anInstanceDataSet, AlfaDataSet aRangeDataSet)
        {
            AlfaRefArray refs = anInstanceDataSet.GetRowsReferences();
            foreach (AlfaRefImage refImage in ms.GetRefImages(refs, " "))
            {
                AlfaDataSetRow row = aRangeDataSet.AddEmptyRow();
                row.Reference = refImage.Reference;
                row[0].Set(refImage);
            }
        }

        /// <summary>
        /// Appends one row per instance row, with its reference and the show property values of
        /// that row joined by single spaces.
        /// </summary>
        private void FillRangeDataSetWithShowProperties(AlfaDataSet anInstanceDataSet, AlfaDataSet aRangeDataSet, string aShowProps)
        {
            for (int i = 0; i < anInstanceDataSet.Count; i++)
            {
                var rowRef = anInstanceDataSet[i].Reference;
                string showText = anInstanceDataSet.GetCombinedString(i, aShowProps, " ", true);

                AlfaDataSetRow newRow = aRangeDataSet.AddEmptyRow();
                newRow.Reference = rowRef;
                newRow[0].Set(showText);
            }
        }

        // call to update value of property of type reference (rel0, rel1 etc.) of an instance
        // instance name property is could be stored as refstr in SSC
        protected void UpdateReferencePropertyValue(AlfaInstance anInstance, string aPropName, AlfaRefImage aNewValue)
        {
            // The image is passed where a reference is expected, so only the reference it carries
            // reaches the relation update.
            UpdateReferencePropertyValueInternal(anInstance, aPropName, aNewValue, ms);
        }

        /// <summary>
        /// Replaces the relation behind a reference property. It compares the new value with the
        /// current one (an empty reference when unset) and does nothing when they are equal.
        /// Otherwise it removes the old relation if one exists and adds the new one if the value is
        /// not empty. An empty new value therefore only removes the old relation.
        /// </summary>
        protected static void UpdateReferencePropertyValueInternal(AlfaInstance anInstance, string aPropName,
            AlfaReference aNewValue, AlfaModelSource aMs)
        {
            var instRef = anInstance.Reference;
            var oldVal = aMs.GetRefValue(instRef, aPropName).Datum ?? AlfaReference.Empty;

            if (aNewValue.Equals(oldVal))
                return;

            if(!oldVal.IsEmpty)
                aMs.RemoveRelation(instRef, aPropName, oldVal);
            
            if(!aNewValue.IsEmpty)
                aMs.AddRelation(instRef, aPropName, aNewValue);
        }
        #endregion
    }
}
