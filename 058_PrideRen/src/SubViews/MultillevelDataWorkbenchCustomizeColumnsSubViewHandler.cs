/*
 * Lets a user choose which columns are visible for each class shown in a multilevel data
 * workbench, then saves that choice and rebuilds the affected levels. OnEnterView must run first:
 * it builds a class selector data set holding the root workbench class and each distinct
 * child-level class, plus one properties data set per class, and stores them in fields. The two
 * OnGetControlData handlers give their controls the selector and the properties list of the
 * currently selected class. OnSubmit reads the Selected flags back from those same data sets and
 * compares them, in order, with the configured columns. For each class that changed it saves the
 * visible columns and adjusts the stored client-side states, then it updates usage and
 * reinitializes the changed levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation;
using AlfaCore.DataWorkbench;
using System.Diagnostics.CodeAnalysis;
using PrideRen.DataWorkbench;
using PrideRen.PresentationObjects.MultilevelPresentationDataSetClasses;
using QuanoLix.Cryptography;

namespace PrideRen.SubViews
{
    [AlfaClass("ViewHandler")]
    internal partial class MultillevelDataWorkbenchCustomizeColumnsSubViewHandler : AlfaExecutable, DataWorkbenchCustomizeColumnsFactory.IPresentationObjectInsertable
    {
        /// <summary>
        /// Must be set before OnEnterView; only a MultilevelPresentationDataSet is usable, and
        /// anything else makes _multilevelDsPo null.
        /// </summary>
        public AlfaPresentationObject PresentationObject { private get; set; }
        private MultilevelPresentationDataSet _multilevelDsPo => PresentationObject as MultilevelPresentationDataSet;

        /// <summary>
        /// Shared by the selector data set's single column and the lookup in
        /// OnRefreshListAfterClassChanged.
        /// </summary>
        private const string CLASS_SELECTOR_SHOW_COLUMN_NAME = "Name";
        private AlfaDataSet _classSelectorDataSet;
        /// <summary>
        /// Keyed by class name; OnSubmit indexes it directly, so every class it asks for must have
        /// been added in OnEnterView.
        /// </summary>
        private Dictionary<string, AlfaDataSet> _propertiesDataSetsMap;
        private ColumnsCustomizationData[] _columnsData;

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            var multilevelDs = _multilevelDsPo;
            if (multilevelDs == null)
            {
                throw new InvalidOperationException("Presentation object is null or invalid in MultillevelDataWorkbenchCustomizeColumnsSubViewHandler");
            }

            // The class of the topmost selected row decides which selector row starts out
            // selected.
            var classNameToSelect = multilevelDs.GetQualifiedClassNameForTopmostSelectedRow();
            // The view definition's OwnerTag is cast to the workbench, so an InvalidCastException
            // follows if the view belongs to anything else.
            var ownerWorkbench = (AlfaDataWorkbench)((AlfaPresentationDef)multilevelDs.View.ViewDef).OwnerTag;

            // Records the classes already listed, so a class shared by several levels appears only
            // once; propsDataSetsMap.Add would throw on a repeated key.
            var addedClassNames = new HashSet<string>();
            var modelSource = Cntx.ModelSource;
            var propsDataSetsMap = new Dictionary<string, AlfaDataSet>();
            var classSelDataSet = Cntx.CreateDataSet();
            classSelDataSet.AddColumn(CLASS_SELECTOR_SHOW_COLUMN_NAME, AlfaValueType.String);
            var showColIndex = classSelDataSet.GetColIndex(CLASS_SELECTOR_SHOW_COLUMN_NAME);
            void AddClassToClassesList(DataWorkbenchDef wbd, AlfaQueryPropArray visibleColumns)
            {
                var className = wbd.ClassName;
                addedClassNames.Add(className);
                // The name becomes an AlfaStrArray with ':' as separator; with fewer than two
                // items the caption comes from item 0, otherwise from item 1.
                var firstClassInHierarchy = new AlfaStrArray(className, ":");
                var fullClassDescription = "";
                if (firstClassInHierarchy.Count < 2)
                {
                    fullClassDescription = modelSource.GetClassAndStereotypeCaption(firstClassInHierarchy[0]);
                }
                else
                {
                    fullClassDescription = modelSource.GetClassAndStereotypeCaption(firstClassInHierarchy[1]);
                }
                var classNameRow = classSelDataSet.AddEmptyRow();
                // The cell's value is the class name, which later serves as the key into
                // _propertiesDataSetsMap; the caption is what the user sees.
                classNameRow.Values[showColIndex] = new AlfaStrValue(className, fullClassDescription);
                classNameRow.IsSelected = className == classNameToSelect;

                var propertiesDs = CreatePropertiesDataSet(visibleColumns, className);
                propsDataSetsMap.Add(className, propertiesDs);
            }

            var reference = modelSource.User.Reference;
            var wbDef = ownerWorkbench.Def;
            var wbCfg = modelSource.RuntimeDataWorkbenchManager.GetConfig(
                modelSource.DataWorkbenchManager, wbDef.Name, reference, true, ""
                );

            // The root level is added first with both GetVisibleColumnsByPerspective arguments
            // null, while child levels pass their class name as the second argument.
            AddClassToClassesList(wbDef, ownerWorkbench.GetVisibleColumnsByPerspective(null, null));
            // The Where is lazy and checks addedClassNames again as the loop adds to it, so
            // repeats among child levels are skipped too: root R with child levels A, B, A lists
            // R, A, B.
            var childLevelWbds = multilevelDs.GetOwnerViewViewDef()
                .GetChildLevelsWorkbenchDefinitions()
                .Where(def => !addedClassNames.Contains(def.ClassName));

            foreach (var childLevelWbd in childLevelWbds)
            {
                var visibleColumns = ownerWorkbench.GetVisibleColumnsByPerspective(null, childLevelWbd.ClassName);
                AddClassToClassesList(childLevelWbd, visibleColumns);
            }

            // Both fields are assigned only after every class is built, so an exception above
            // leaves their earlier values in place.
            _propertiesDataSetsMap = propsDataSetsMap;
            _classSelectorDataSet = classSelDataSet;
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetClassStereotype(AlfaView view, AlfaControl control)
        {
            // Hands out the data set built in OnEnterView; it is null if that handler has not run.
            control.DataSet = _classSelectorDataSet;
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnRefreshListAfterClassChanged(AlfaView view, AlfaControl control)
        {
            // Cleared first, so when no row is selected or the class is unknown the control shows
            // nothing instead of the previous class's list.
            control.DataSet = null;
            var rowForClassSelected = _classSelectorDataSet.GetFirstSelectedRow();
            if (rowForClassSelected == null)
            {
                return;
            }

            var className = rowForClassSelected.GetString(_classSelectorDataSet.GetColIndex(CLASS_SELECTOR_SHOW_COLUMN_NAME));
            if (!_propertiesDataSetsMap.TryGetValue(className, out var propertiesDataSetForClass))
            {
                return;
            }

            control.DataSet = propertiesDataSetForClass;
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnSubmit(IAlfaView aView, IAlfaControl aControl)
        {
            var multilevelDs = _multilevelDsPo;
            var ms = Cntx.ModelSource;
            var reference = ms.User.Reference;
            // Two columns match when their Name and Type match, so distinct property instances
            // describing the same column compare equal.
            var comparer = new QueryPropertyComparerByNameAndType();

            var workbench = (AlfaDataWorkbench)((AlfaPresentationDef)multilevelDs.View.ViewDef).OwnerTag;
            var wbDef = workbench.Def;
            var wbConfig = workbench.Cnfg;
            var customizedVisibleColumnsByClass = new Dictionary<string, AlfaQueryProperty[]>();

            (bool IsChanged, AlfaQueryProperty[] NewQueryProperties) GetCustomizedVisibleColumnsByClass(string qualifiedClassName, AlfaQueryPropArray configuredVisibleColumns)
            {
                // Works out the user's selection once per class and caches it, so a class used on
                // both the root and a child level reuses the same array while the configured
                // columns it is compared with differ. Rows whose Selected cell is true are taken
                // in row order, and each row's Tag is the query property stored by
                // AddQueryPropertiesToDataset.
                if (!customizedVisibleColumnsByClass.TryGetValue(qualifiedClassName, out var customizedVisibleColumns))
                {
                    var propertiesDataSet = _propertiesDataSetsMap[qualifiedClassName];
                    var columnIndex = propertiesDataSet.GetColIndex("Selected");
                    customizedVisibleColumns = propertiesDataSet.Rows
                        .Where(row => row.GetBool(columnIndex))
                        .Select(row => (AlfaQueryProperty)row.Tag!)
                        .ToArray();

                    customizedVisibleColumnsByClass.Add(qualifiedClassName, customizedVisibleColumns);
                }

                // SequenceEqual is order-sensitive: configured [A, B] against selected [B, A]
                // counts as changed, just as an added or removed column does.
                var isChanged = !customizedVisibleColumns.SequenceEqual(configuredVisibleColumns, comparer);

                return (isChanged, customizedVisibleColumns);
            }

            var clientSideState = multilevelDs.ClientSideSettingsManager.GetClientSideState(ms.DataCulture);
            // Starts as the same instance and is replaced only when the root level changes;
            // otherwise the later child-state edits land in the original state object.
            var newClientSideState = clientSideState;

            var (isRootDetailLevelChanged, rootDetailLevelVisibleColumns) =
                GetCustomizedVisibleColumnsByClass(wbDef.ClassName, wbConfig.VisibleColumns);

            var changedLevelsQualifiedClassNames = new HashSet<string>();
            if (isRootDetailLevelChanged)
            {
                if (clientSideState is not null)
                {
                    var dwbHelper = new DataWorkbenchConfigurationHelper(ms, wbDef.ClassName);
                    // The new root state is derived from the old state, the chosen columns and the
                    // data set currently displayed.
                    newClientSideState = dwbHelper.CreateClientSideStateForTheCustomizedColumnsList(
                        clientSideState, rootDetailLevelVisibleColumns, multilevelDs.DataSet
                    );
                }

                changedLevelsQualifiedClassNames.Add(wbDef.ClassName);
                // workbench.Cnfg is read by UpdateUsage only after all of these SaveVisibleColumns
                // calls have run.
                workbench.SaveVisibleColumns(wbDef.ClassName, new(rootDetailLevelVisibleColumns));
            }

            // Per-level states indexed by child level position; the loop below writes into this
            // array in place.
            var childLevelClientSideStates = clientSideState?.ChildLevelsClientSideStates;
            // Maps each child class to every level index it occupies, because one class can recur:
            // levels [Order, Line, Order] give Order -> [0, 2] and Line -> [1].
            var qualifiedClassNamesAssociatedWithChildLevels = multilevelDs.GetOwnerViewViewDef()
                .GetChildLevelsWorkbenchDefinitions()
                .Select((wbDef, levelIndex) => new {wbDef.ClassName, levelIndex})
                .GroupBy(pair => pair.ClassName)
                .ToDictionary(grp => grp.Key, grp => grp.Select(vl => vl.levelIndex).ToArray());

            var notNullQualifiedClassNames = qualifiedClassNamesAssociatedWithChildLevels.Keys.WhereNotNull();
            foreach (var childLevelClassName in notNullQualifiedClassNames)
            {
                // The configured columns for this class serve both for the change test and for
                // shaping the helper data set.
                var configuredVisibleColumnsForChildLevel = workbench.GetVisibleColumnsByPerspective(null, childLevelClassName);
                var (isChildLevelChanged, childLevelVisibleColumns) =
                    GetCustomizedVisibleColumnsByClass(childLevelClassName, configuredVisibleColumnsForChildLevel);

                if (isChildLevelChanged)
                {
                    if (childLevelClientSideStates is not null)
                    {
                        AlfaDataSet? childLevelDs = null;
                        foreach (var levelIndex in qualifiedClassNamesAssociatedWithChildLevels[childLevelClassName])
                        {
                            var childLevelState = childLevelClientSideStates[levelIndex];
                            // A level with no stored state keeps its null entry.
                            if (childLevelState is not null)
                            {
                                var dwbHelperForChildLevel = new DataWorkbenchConfigurationHelper(ms, childLevelClassName);
                                // Built at most once per class and shared by all of its levels,
                                // using the configured columns from before the change.
                                childLevelDs ??= dwbHelperForChildLevel.CreateDataWorkbenchDataSetStructure(configuredVisibleColumnsForChildLevel);

                                DatasetClientSideStateInternal resultingChildLevelState;
                                // When Info is set, the state is rebuilt for the chosen columns;
                                // otherwise a copy made through serialization has its result
                                // columns and filters cleared, and the stored original stays
                                // untouched.
                                if (childLevelDs.Info is not null)
                                {
                                    resultingChildLevelState = dwbHelperForChildLevel.CreateClientSideStateForTheCustomizedColumnsList(
                                        childLevelState, childLevelVisibleColumns, childLevelDs
                                    );
                                }
                                else
                                {
                                    resultingChildLevelState = JsonUtils.CopyViaSerialization(childLevelState);
                                    dwbHelperForChildLevel.ClearResultColumnsAndFilters(resultingChildLevelState);
                                }

                                childLevelClientSideStates[levelIndex] = resultingChildLevelState;
                            }
                        }
                    }

                    changedLevelsQualifiedClassNames.Add(childLevelClassName);
                    workbench.SaveVisibleColumns(childLevelClassName, new(childLevelVisibleColumns));
                }
            }

            // Nothing is saved or reinitialized when no level changed.
            if (changedLevelsQualifiedClassNames.Count > 0)
            {
                if (newClientSideState is not null)
                {
                    // Reattaches the edited child array, which matters when newClientSideState is
                    // a freshly built root state.
                    newClientSideState.ChildLevelsClientSideStates = childLevelClientSideStates;
                }

                multilevelDs.ClientSideSettingsManager
                    .SaveClientSideState(newClientSideState);

                var wbManager = ms.RuntimeDataWorkbenchManager;
                wbManager.UpdateUsage(wbDef.Reference, wbDef.Name, reference, workbench.Cnfg, false, configName: wbDef.ConfigName,
                    workbench.PersistChanges);

                // Only the levels whose class is in the changed set are reinitialized.
                multilevelDs.ReInitializeLevelsWithChangedStructure(
                    changedLevelsQualifiedClassNames
                );
            }
        }

        /// <summary>
        /// Appends one row per query property. Tag keeps the property for OnSubmit, and the name
        /// cell holds the property name with its caption. Selected holds the initial visibility and
        /// Hint holds the helper's hint text. The helper struct is passed by ref, so it is not
        /// copied on each call.
        /// </summary>
        private static void AddQueryPropertiesToDataset(AlfaQueryProperty qp, bool isVisible, ref DatasetStructHelper helper)
        {
            var row = helper.DataSet.AddEmptyRow();
            row.Tag = qp;
            // Generic attributes are cast to AlfaDataWorkbencConfigProperty and captioned by their
            // attribute name; other properties use ShowName followed by MeasurmentUnitDisplay.
            var caption = qp.Type == "GenericAttribute"
                ? helper.DataWorkbenchHelper.GetGenericAttributeName(((AlfaDataWorkbencConfigProperty)qp).GenericAttributeName)
                : qp.ShowName + qp.MeasurmentUnitDisplay;
            row[helper.PropertyNameColIndex] = new AlfaStrValue(qp.Name, caption);
            row[helper.SelectedColIndex] = new AlfaBoolValue(isVisible);
            row[helper.HintColIndex].Set(helper.DataWorkbenchHelper.GetQueryPropertyHint(qp));
        }

        /// <summary>
        /// Pairs a query property with its visibility and a sequence number.
        /// </summary>
        private record ColumnsCustomizationData(AlfaQueryProperty QueryProperty, bool Visible, int SequentialNumber);

        /// <summary>
        /// Bundles the target data set, the configuration helper and the column indexes resolved
        /// once, so each row write uses the stored indexes.
        /// </summary>
        private struct DatasetStructHelper
        {
            public AlfaDataSet DataSet;
            public DataWorkbenchConfigurationHelper DataWorkbenchHelper;
            public int PropertyNameColIndex;
            public int SelectedColIndex;
            public int HintColIndex;
        }

        private class QueryPropertyComparerByNameAndType : IEqualityComparer<AlfaQueryProperty>
        {
            /// <summary>
            /// Two nulls are equal and one null against a value is not; otherwise Name and Type are
            /// both compared ordinally, so case matters.
            /// </summary>
            public bool Equals(AlfaQueryProperty? x, AlfaQueryProperty? y)
            {
                if (x is null && y is null)
                {
                    return true;
                }

                if (x is null || y is null)
                {
                    return false;
                }

                return x.Name.Equals(y.Name, StringComparison.Ordinal) &&
                       x.Type.Equals(y.Type, StringComparison.Ordinal);
            }

            /// <summary>
            /// Combines the same two fields that Equals compares, so equal properties always give
            /// equal hash codes.
            /// </summary>
            public int GetHashCode([DisallowNull] AlfaQueryProperty obj)
            {
                return HashCode.Combine(obj.Name, obj.Type);
            }
        }
    }
}
