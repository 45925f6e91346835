/*
 * Drives a column-customization subview for a multilevel presentation dataset: on entry it builds
 * a class selector with one row per distinct workbench class (root first, then child levels) and
 * an editable properties dataset per class. Changing the selected class rebuilds that class's
 * properties dataset from its saved visible columns. On submit, each class's edited list is
 * compared with its saved columns. Changed classes get new saved columns and rewritten client-side
 * states for every level that uses them. The merged state is then saved, usage is recorded and the
 * changed levels are reinitialized. OnEnterView must run before the other handlers, since they
 * read the fields it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using QuanoLix;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation;
using AlfaCore.DataWorkbench;
using PrideRen.DataWorkbench;
using PrideRen.PresentationObjects.MultilevelPresentationDataSetClasses;

namespace PrideRen.SubViews.PresObjButtonOpSubviews;

[AlfaClass("ViewHandler")]
internal partial class MultillevelDataWorkbenchCustomizeColumnsSubViewHandler : AlfaExecutable, DataWorkbenchCustomizeColumnsSubviewFactory.IPresentationObjectInsertable
{
  /// <summary>
  /// Each row's value in this column holds the qualified class name with the caption as display
  /// text, and it is read back as the class name.
  /// </summary>
  private const string CLASS_SELECTOR_SHOW_COLUMN_NAME = "Name";

  private AlfaDataSet? _classSelectorDataSet;
  /// <summary>
  /// Keyed by class name, so OnSubmit finds each class's edited list here; a class absent from the
  /// map makes the indexer throw KeyNotFoundException at submit.
  /// </summary>
  private Dictionary<string, AlfaDataSet> _propertiesDataSetsMap;

  private MultillevelDataWorkbenchCustomizeColumnsSubViewHandler.ColumnsCustomizationData[] _columnsData;
  
  public AlfaPresentationObject? PresentationObject { private get; set; }

  /// <summary>
  /// Null when no presentation object is set or it is not a MultilevelPresentationDataSet.
  /// </summary>
  private MultilevelPresentationDataSet? _multilevelDsPo => PresentationObject as MultilevelPresentationDataSet;

  

  /// <exception cref="InvalidOperationException">Presentation Object was not specified</exception>
  [AlfaMethod("ViewHandler", "OnEnterView")]
  public void OnEnterView(IAlfaView? aView)
  {
    var ownerMultilevelPresentationDataSet = 
      _multilevelDsPo ?? throw new InvalidOperationException("Presentation object is null or invalid in MultillevelDataWorkbenchCustomizeColumnsSubViewHandler");
    
    
    // The selector row whose class equals this name starts out selected.
    var classNameToSelect = ownerMultilevelPresentationDataSet.GetQualifiedClassNameForTopmostSelectedRow();

    var root = (AlfaDataWorkbench)((AlfaPresentationDef)ownerMultilevelPresentationDataSet.View.ViewDef).OwnerTag;
    
    // Tracks classes already given a selector row so that Dictionary.Add below never sees a
    // duplicate key.
    var addedClassNames = new HashSet<string>();
    var ms= Cntx.ModelSource;

    var propertiesDataSetsMap = new Dictionary<string, AlfaDataSet>();
    
    var classSelectorDataSet = Cntx.CreateDataSet();
    classSelectorDataSet.AddColumn(CLASS_SELECTOR_SHOW_COLUMN_NAME, AlfaValueType.String);
    var showColIndex = classSelectorDataSet.GetColIndex(CLASS_SELECTOR_SHOW_COLUMN_NAME);

    AlfaReference userReference = ms.User.Reference;
    
    DataWorkbenchDef rootDef = root.Def;
    DataWorkbenchConfig? cnfg = ms.RuntimeDataWorkbenchManager
      .GetConfig(ms.DataWorkbenchManager, rootDef.Name, userReference, true, "");

    // Registers one class: marks it added, appends its selector row and maps its freshly built
    // properties dataset.
    var CreatePropertiesDataSetAndMapInfo = (DataWorkbenchDef wbd, AlfaQueryPropArray visibleColumns) =>
    {
      var ownerClassName = wbd.ClassName;
      addedClassNames.Add(ownerClassName);
      var s = new AlfaStrArray(ownerClassName, ":");
      var ownerClassDisplayName = "";
      // Only the part after the colon is used for the caption, so "X:Y" and "Y" both caption class
      // "Y".
      if (s.Count < 2)
      {
        ownerClassDisplayName = ms.GetClassAndStereotypeCaption(s[0], true, true);
      }
      else
      {
        ownerClassDisplayName = ms.GetClassAndStereotypeCaption(s[1], true, true);
      }
        
      var row = classSelectorDataSet.AddEmptyRow();
      row.Values[showColIndex] = new AlfaStrValue(ownerClassName, ownerClassDisplayName);
      row.IsSelected = ownerClassName == classNameToSelect;

      var propertiesDataSet = CreatePropertiesDataSet(visibleColumns, ownerClassName);
      propertiesDataSetsMap.Add(ownerClassName, propertiesDataSet);
    };

    CreatePropertiesDataSetAndMapInfo(rootDef,root.GetVisibleColumnsByPerspective());

    // Where is evaluated lazily while the loop below runs, and each iteration adds to
    // addedClassNames, so a class repeated across child levels is registered only once.
    var nonAddedLevelByLevelDefinitions =
      ownerMultilevelPresentationDataSet.GetOwnerViewViewDef().GetChildLevelsWorkbenchDefinitions()
        .Where(def => !addedClassNames.Contains(def.ClassName));

    foreach (var childLevelDef in nonAddedLevelByLevelDefinitions)
    {
      var cols = root.GetVisibleColumnsByPerspective(null, childLevelDef.ClassName );
      CreatePropertiesDataSetAndMapInfo(childLevelDef, cols);
    }

    // Fields are assigned only after everything has been built, so a throw midway leaves the
    // previous values.
    _propertiesDataSetsMap = propertiesDataSetsMap;
    _classSelectorDataSet = classSelectorDataSet;
  }

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public void OnGetClassStereotype(AlfaView? view, AlfaControl? control)
  {
    control.DataSet = _classSelectorDataSet;
  }
  
  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public void OnRefreshListAfterClassChanged(AlfaView? view, AlfaControl? control)
  {
    // Cleared first so that no selection, or an empty class name, leaves the list empty.
    control.DataSet = null;
    var selectedClassRow = _classSelectorDataSet.GetFirstSelectedRow();

    if (selectedClassRow == null)
    {
      return;
    }

    var selectedClassName = selectedClassRow.GetString(_classSelectorDataSet.GetColIndex(CLASS_SELECTOR_SHOW_COLUMN_NAME));
    if (!string.IsNullOrEmpty(selectedClassName))
    {
      var root = ( (AlfaDataWorkbench)((AlfaPresentationDef)_multilevelDsPo.View.ViewDef).OwnerTag);
      AlfaQueryPropArray visibleProperties = new AlfaQueryPropArray();
      // The root class uses the parameterless overload and other classes the class-name overload,
      // as in OnEnterView.
      if (root.Def.ClassName == selectedClassName)
      {
        visibleProperties = root.GetVisibleColumnsByPerspective();
      }
      else
      {
        visibleProperties = root.GetVisibleColumnsByPerspective(null, selectedClassName);
      }

      var propertiesDataSet = CreatePropertiesDataSet(visibleProperties, selectedClassName);
      control.DataSet = propertiesDataSet;

      if (_propertiesDataSetsMap != null)
      {
        // Replacing the map entry makes OnSubmit read this new dataset rather than the one built
        // on entry.
        _propertiesDataSetsMap[selectedClassName] = propertiesDataSet;
      }
    }
    
  }
  
  [AlfaMethod("ViewHandler", "OnButtonClick")]
  public void OnSubmit(IAlfaView aView, IAlfaControl aControl)
  {
    var ownerMultilevelPresentationDataSet = _multilevelDsPo;
    var ms = Cntx.ModelSource;
    var userReference = ms.User.Reference;

    var root = (AlfaDataWorkbench)((AlfaPresentationDef)ownerMultilevelPresentationDataSet.View.ViewDef).OwnerTag;
    var rootDef = root.Def;
    var rootConfigCopy = root.Cnfg;

    var dataSetCustomizeViewResultHelper = new DataSetCustomizeViewResultHelper();
    var (isRootChanged, rootChangedColumnsList) = dataSetCustomizeViewResultHelper.GetCustomizationResult(rootDef.ClassName, rootConfigCopy.VisibleColumns, _propertiesDataSetsMap[rootDef.ClassName]);
    // The whole-dataset state fetched for the data culture; its child-level states are edited in
    // place below.
    var dataSetClientSideState = ownerMultilevelPresentationDataSet.ClientSideSettingsManager.GetClientSideState(ms.DataCulture);
    var rootDatasetModifiedClientSideState = dataSetClientSideState;
    var classNamesWithChangedColumns = new HashSet<string>();
    // Maps each child class to its positions in the child-level list, e.g. levels [A, B, A] give
    // A→[0,2], B→[1]. A position is the index into ChildLevelsClientSideStates, where
    // ChildLevelPresentationDatasetClientSideStateManager stores level n at n-1.
    var classNameToLevelIndices = ownerMultilevelPresentationDataSet.GetOwnerViewViewDef()
      .GetChildLevelsWorkbenchDefinitions().Select((wbDef, levelIndex) => new{className =  wbDef.ClassName, levelIndex = levelIndex})
      .GroupBy(pair => pair.className).ToDictionary(grp => grp.Key, grp => grp.Select(vl => vl.levelIndex).ToArray());

    
    // process the root level dataset
    if (isRootChanged)
    {
      // Without an existing state nothing is rewritten here; a fresh state is created before
      // saving if anything changed.
      if (dataSetClientSideState != null)
      {
        var wbConfigHelper = new DataWorkbenchConfigurationHelper(ms, rootDef.ClassName);
        rootDatasetModifiedClientSideState = wbConfigHelper.CreateClientSideStateForTheCustomizedColumnsList(dataSetClientSideState, rootChangedColumnsList,
          ownerMultilevelPresentationDataSet.DataSet);
      }

      classNamesWithChangedColumns.Add(rootDef.ClassName);
      root.SaveVisibleColumns(rootDef.ClassName, new AlfaQueryPropArray(rootChangedColumnsList.ToList()));
    }


    // The same array object is modified per level and then attached to the state that is saved.
    var originalChildLevelsClientSideStates = dataSetClientSideState?.ChildLevelsClientSideStates;
    
    var classNames = classNameToLevelIndices.Keys.WhereNotNull();
    foreach (var className in classNames)
    {
      var levelArrayIndices = classNameToLevelIndices[className];
      var visibleColumns = root.GetVisibleColumnsByPerspective(null, className);
      
      var (isClassChanged, newColumnsList) =
        dataSetCustomizeViewResultHelper.GetCustomizationResult(className, visibleColumns,
          _propertiesDataSetsMap[className]);

      if (isClassChanged)
      {
        if (originalChildLevelsClientSideStates != null)
        {
          // The structure dataset is built once per class and shared by all its levels.
          AlfaDataSet childLevelDataSet = null;
            
          foreach (int levelIndex in levelArrayIndices)
          {
            var levelClientSideState = originalChildLevelsClientSideStates[levelIndex];
            
            if (levelClientSideState != null)
            {
              var wbConfigHelper = new DataWorkbenchConfigurationHelper(ms, className);
              if (childLevelDataSet == null) 
              {
                childLevelDataSet = wbConfigHelper.CreateDataWorkbenchDataSetStructure(visibleColumns);
              }

              DatasetClientSideStateInternal modifiedClientSideState;
              // With dataset info the state is adapted to the new column list; without it a
              // serialized copy with result columns and filters cleared is used.
              if (childLevelDataSet.Info != null)
              {
                modifiedClientSideState =
                  wbConfigHelper.CreateClientSideStateForTheCustomizedColumnsList(levelClientSideState,
                    newColumnsList, childLevelDataSet);
              }
              else
              {
                // Without dataset info the copied state is kept with its columns and filters
                // cleared.
                modifiedClientSideState = levelClientSideState.CopyViaSerialization();
                wbConfigHelper.ClearResultColumnsAndFilters(modifiedClientSideState);
              }

              // Levels whose state is null stay null.
              originalChildLevelsClientSideStates[levelIndex] = modifiedClientSideState;
            }
          }
        }

        classNamesWithChangedColumns.Add(className);
        root.SaveVisibleColumns(className, new AlfaQueryPropArray(newColumnsList.ToList()));
      } 
    }

    // Nothing is persisted or reinitialized when no class's columns changed.
    if (classNamesWithChangedColumns.Count > 0)
    {
      if (rootDatasetModifiedClientSideState == null)
      {
        rootDatasetModifiedClientSideState = new DatasetClientSideStateInternal();
      }

      // May be null when there was no original state or it had no child states.
      rootDatasetModifiedClientSideState.ChildLevelsClientSideStates =
        originalChildLevelsClientSideStates;
      
      ownerMultilevelPresentationDataSet.ClientSideSettingsManager.SaveClientSideState(rootDatasetModifiedClientSideState);
      
      // Records the root workbench usage with its current configuration and PersistChanges flag.
      ms.RuntimeDataWorkbenchManager.UpdateUsage(rootDef.Reference, rootDef.Name, userReference,
        root.Cnfg, false, rootDef.ConfigName, root.PersistChanges);
      
      // Only levels whose class appears in this set are rebuilt.
      ownerMultilevelPresentationDataSet.ReInitializeLevelsWithChangedStructure(classNamesWithChangedColumns);
    }
  }

  /// <summary>
  /// Appends one editable row; the row Tag keeps the query property so the chosen property can be
  /// recovered from the row.
  /// </summary>
  private static void AddColumnsCustomizationDataSetRow(AlfaQueryProperty qp, bool isVisible,
    ref AlfaDataSet ds,  
    ref DataWorkbenchConfigurationHelper dwbHelper,
    int propertyNameColIndex, int selectedColIndex, int hintColIndex
  ) {
    AlfaDataSetRow newRow = ds.AddEmptyRow();
    newRow.Tag = qp;
    // Generic attributes are displayed by their resolved attribute name, other properties by show
    // name followed by the measurement unit text.
    string display = qp.Type == "GenericAttribute"
      ? dwbHelper.GetGenericAttributeName(((AlfaDataWorkbencConfigProperty)qp).GenericAttributeName)
      : qp.ShowName + qp.MeasurmentUnitDisplay;

    newRow[propertyNameColIndex] = new AlfaStrValue(qp.Name, display);
    newRow[selectedColIndex] = new AlfaBoolValue(isVisible);
    newRow[hintColIndex].Set(dwbHelper.GetQueryPropertyHint(qp));
  }
  
  /// <summary>
  /// Pairs a query property with its visibility and sequence position.
  /// </summary>
  record ColumnsCustomizationData(AlfaQueryProperty QueryProperty, bool Visible, int SequentialNumber);
}
