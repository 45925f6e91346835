/*
 * Shows a root data set whose rows can be expanded into child levels. Each child level is its own
 * AlfaView, holding one data set per expanded parent row. _levelViewsData keeps, for each level,
 * the level view, the highest row ID issued there and a map from parent row ID to child data set.
 * Expand and collapse events update that state and add response parts through the model factory.
 * Events from child levels are routed to the level view's presentation data set after the right
 * data set is put into it. Rescans keep row IDs stable by reference and purge child data of rows
 * that vanished, and child-level selections are tracked and merged into toolbar and operation
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen.DataWorkbench;
using PrideRen.Model;
using MibeNor.Model.DatasetClientSideStateModel;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using PrideRen.PresentationDataSet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace PrideRen.PresentationObjects.MultilevelPresentationDataSetClasses;

/// <summary>
/// Level numbers in the methods below are 1-based for child levels, with 0 meaning the root data
/// set, so level N is stored at _levelViewsData index N - 1.
/// </summary>
public class MultilevelPresentationDataSet : AlfaPresentationDataSet
{
    /// <summary>
    /// One entry per expanded child level; maxRowID is the highest row ID handed out so far across
    /// the level's data sets and seeds GenerateRowID when another parent row is expanded at that
    /// level.
    /// </summary>
    record LevelViewData(AlfaView View, int maxRowID, Dictionary<int, LevelDataSetInfo> ExpandedRowsToDataSetMap);
    /// <summary>
    /// ParentReference is the parent row the data set was queried for; DataSet is stored even when
    /// null so a repeat expansion does not query again.
    /// </summary>
    record LevelDataSetInfo(AlfaReference ParentReference, AlfaDataSet? DataSet);
    /// <summary>
    /// Entries are only appended by CreateResponseForNextLevelView, so level N can exist only after
    /// levels 1 to N - 1 exist.
    /// </summary>
    private readonly List<LevelViewData> _levelViewsData = [];
    /// <summary>
    /// Keyed by _levelViewsData index, then by parent row reference, holding the references
    /// selected in that parent's child data set; filled only by HandleNotifySelectionChanges.
    /// </summary>
    private readonly Dictionary<int, Dictionary<AlfaReference, HashSet<AlfaReference>>> _levelsWithSelectedRowsMap = [];

    // *************************************
    // Public methods:
    // *************************************

    internal MultilevelPresentationDataSet(AlfaView view, AlfaControl control) : base(view, control)
    {
    }

    // *************************************
    // Internal methods:
    // *************************************

    public static bool DoesDatasetHaveChildLevel(AlfaView view)
    {
        // Multilevel view definitions answer directly; any other view counts as having a child
        // level only when its owner tag is a LevelDataWorkbench with HasChildLevel set.
        return view.ViewDef is MultilevelDataWorkbenchViewDef mdwbDef
            ? mdwbDef.DoesViewHaveChildLevel
            : view.ViewDef.OwnerTag is LevelDataWorkbench { HasChildLevel: true };
    }

    private AlfaPresentationDataSet GetDataSetPresentationObjectFromView(AlfaView view)
    {
        // Takes the first Presentation/DataSet control in the view tree; if that control's
        // presentation object is not an AlfaPresentationDataSet, the cast gives null and the
        // method throws.
        AlfaPresentationDataSet? pods = view.TraverseControls().Where(ctrl => ctrl.Type == "Presentation"
            && ctrl.SubType == "DataSet").Select(ctrl => ctrl.PresentationObject as AlfaPresentationDataSet).FirstOrDefault();
        return pods == null
            ? throw new InvalidOperationException("MultilevelPresentationDataSet: no AlfaPresentationDataSet found in the level view.")
            : pods;
    }

    private AlfaDataSetRow? FindParentRow(int level, int parentRowID)
    {
        // Level 1 parents are root rows; deeper parents sit in one of the data sets of the
        // previous level (index level - 2), and the first data set containing the row ID wins.
        return level != 1
            ? _levelViewsData[level - 2].ExpandedRowsToDataSetMap.Values
                .Select(el => el.DataSet?.FindRowByRowID(parentRowID))
                .FirstOrDefault(row => row != null)
            : DataSet.FindRowByRowID(parentRowID);
    }


    internal AlfaPresentationDataSet GetCorrectSender(PresentationEvent ev)
    {
        // Expand, collapse and edit-search events stay with this root object; every other type is
        // routed by the level target in its payload.
        return ev.Type switch
        {
            PresentationEventType.DS_ExpandRow
                or PresentationEventType.DS_CollapseRow
                or PresentationEventType.Control_EditSearch => this,
            _ => DetectActualEventSenderPresentationObject(ev)
        };
    }

    internal AlfaPresentationDataSet DetectActualEventSenderPresentationObject(PresentationEvent ev)
    {
        // With no level target, or level 0, the root handles the event. Otherwise level N selects
        // _levelViewsData[N - 1], and the parent row ID selects which child data set is loaded
        // into that view. Example: level 2 with parent row 15 loads entry 15 of the second level's
        // map.
        MultiLevelDatasetLevelTarget? levelTarget = GetLevelTargetFromEvent(ev);
        if (levelTarget == null)
        {
            return this;
        }

        int level = levelTarget.DatasetLevel;
        if (level < 0)
        {
            throw new InvalidOperationException($"{nameof(GetCorrectSender)} called with incorrect datatset level ({level}).");
        }
        if (level == 0)
        {
            return this;
        }

        if (!int.TryParse(levelTarget.ParentRowId, out int parentRowId))
        {
            throw new InvalidOperationException($"{nameof(GetCorrectSender)} called with incorrect parent row ID (" + levelTarget.ParentRowId + ").");
        }

        // With two expanded levels, level 3 gives index 2, which equals Count and is rejected
        // because that level view does not exist.
        int levelViewsIndex = level - 1;
        if (levelViewsIndex >= _levelViewsData.Count)
        {
            throw new InvalidOperationException($"{nameof(GetCorrectSender)} called for datatset level {level} while maximum expanded level is {_levelViewsData.Count}.");
        }

        (AlfaView view, int _, Dictionary<int, LevelDataSetInfo> expandedRowsToDataSetMap) = _levelViewsData[levelViewsIndex];
        if (!expandedRowsToDataSetMap.TryGetValue(parentRowId, out LevelDataSetInfo? levelDataSetInfo))
        {
            throw new InvalidOperationException($"{nameof(GetCorrectSender)} data set not found for datatset level {level}, row ID {parentRowId}.");
        }

        // A level view has one presentation data set shared by all parent rows of that level, so
        // its DataSet is swapped before the event is processed.
        AlfaPresentationDataSet pods = GetDataSetPresentationObjectFromView(view);
        pods.DataSet = levelDataSetInfo.DataSet;
        return pods;
    }

    internal static MultiLevelDatasetLevelTarget? GetLevelTargetFromEvent(PresentationEvent ev)
    {
        // Returns null when the payload or its levelTarget property is absent.
        JProperty? levelTargetProp = ev.EventPayload?.Property("levelTarget");
        return levelTargetProp?.Value.ToObject<MultiLevelDatasetLevelTarget>();
    }

    internal void HandleExpandRow(PresentationEvent ev, PresentationDatasetModelFactory modelFactory)
    {
        // Level 1 expands a root row. When the level is one past the deepest existing level, a new
        // level view is built; otherwise the existing view for that level gets another child data
        // set. Example: with one expanded level, level 2 builds the second view, while level 1
        // reuses the first.
        MultiLevelDatasetLevelTarget? levelTarget = GetLevelTargetFromEvent(ev);
        if (levelTarget == null)
        {
            throw new InvalidOperationException($"{nameof(HandleExpandRow)} called without {nameof(MultiLevelDatasetLevelTarget)} in the event.");
        }

        int level = levelTarget.DatasetLevel;
        if (level < 1)
        {
            throw new InvalidOperationException($"{nameof(HandleExpandRow)} called with incorrect datatset level ({level}).");
        }

        int levelViewsIndex = level - 1;
        // Unlike event routing, an index equal to Count is allowed here because it means opening a
        // new level.
        if (level - 1 > _levelViewsData.Count)
        {
            throw new InvalidOperationException($"{nameof(HandleExpandRow)} called for datatset level {level} while maximum expanded level is {_levelViewsData.Count}.");
        }

        if (string.IsNullOrEmpty(levelTarget.ParentRowId))
        {
            throw new InvalidOperationException($"{nameof(HandleExpandRow)} called without ParentRowId.");
        }

        if (!int.TryParse(levelTarget.ParentRowId, out int parentRowId))
        {
            throw new InvalidOperationException($"{nameof(HandleExpandRow)} incorrect {nameof(MultiLevelDatasetLevelTarget.ParentRowId)} ({levelTarget.ParentRowId}).");
        }

        // The parent row must already exist one level up, or in the root for level 1.
        AlfaDataSetRow? row = FindParentRow(level, parentRowId);
        if (row == null)
        {
            throw new InvalidOperationException($"{nameof(HandleExpandRow)}: row ID {parentRowId} was not found at the level {level}.");
        }

        if (levelViewsIndex == _levelViewsData.Count)
        {
            CreateResponseForNextLevelView(row, modelFactory, ev);
        }
        else
        {
            CreateResponseForExistingLevelView(level, row, modelFactory, ev);
        }
    }

    internal void HandleCollapseRow(PresentationEvent ev, PresentationDatasetModelFactory modelFactory)
    {
        // Level 0 rows come from the root data set and deeper ones from GetCollapsedRow. Only
        // IsExpanded is cleared: child data sets stay in _levelViewsData, so a later expand reuses
        // them.
        MultiLevelDatasetLevelTarget? levelTarget = GetLevelTargetFromEvent(ev);
        if (levelTarget == null)
        {
            throw new InvalidOperationException($"{nameof(HandleExpandRow)} called without {nameof(MultiLevelDatasetLevelTarget)} in the event.");
        }

        int level = levelTarget.DatasetLevel;
        if (level < 0)
        {
            throw new InvalidOperationException($"{nameof(HandleExpandRow)} called with incorrect datatset level ({level}).");
        }

        int collapsingRowID = -1;
        // A missing rowID throws, but a value that does not parse as an integer ends the collapse
        // silently with no response part.
        object? rowIDObj = ev.EventPayload!["rowID"];
        if (rowIDObj == null)
        {
            throw new InvalidOperationException($"{nameof(HandleExpandRow)} called without rowID.");
        }
        if (!int.TryParse(rowIDObj.ToString(), out collapsingRowID))
        {
            return;
        }

        AlfaDataSetRow? row;
        if (level == 0)
        {
            row = DataSet.FindRowByRowID(collapsingRowID);
        }
        else
        {
            row = GetCollapsedRow(level, collapsingRowID);
        }
        if (row != null)
        {
            row.IsExpanded = false;
        }
        else
        {
            throw new InvalidOperationException($"{nameof(HandleExpandRow)} collapsed row not found.");
        }
        CreateResponseForCollapseLevelView(level, row, modelFactory, ev);
    }

    internal MultilevelDataWorkbenchViewDef GetOwnerViewViewDef()
    {
        // The level-definition lookups in the expand and selection code depend on the root view
        // having a multilevel definition.
        return view.ViewDef is not MultilevelDataWorkbenchViewDef mdwbDef
            ? throw new InvalidOperationException($"{nameof(HandleExpandRow)} called for the view without {nameof(MultilevelDataWorkbenchViewDef)}.")
            : mdwbDef;
    }

    private string GetRootLevelClassName()
    {
        // The root view's owner tag is cast directly, so any other owner type throws
        // InvalidCastException.
        AlfaDataWorkbench dwb = (AlfaDataWorkbench)view.ViewDef.OwnerTag!;
        return dwb.Def.ClassName;
    }

    internal string GetQualifiedClassNameForTopmostSelectedRow()
    {
        // Returns the class name of the shallowest level with a selection: root first, then each
        // level in order, where index idx maps to level definition idx + 1. With no selection
        // anywhere, the root class name is returned.
        MultilevelDataWorkbenchViewDef mdwbDef = GetOwnerViewViewDef();
        if (DataSet.GetFirstSelectedRow() != null)
        {
            return GetRootLevelClassName();
        }

        for (int idx = 0; idx < _levelViewsData.Count; ++idx)
        {
            foreach (AlfaDataSet? ds in _levelViewsData[idx].ExpandedRowsToDataSetMap.Values.Select(ldsInfo => ldsInfo.DataSet).WhereNotNull())
            {
                if (ds.GetFirstSelectedRow() != null)
                {
                    return mdwbDef.GetDataworkbenchLevelDefinition(idx + 1).ClassName;
                }
            }
        }
        return GetRootLevelClassName();
    }

    private void CreateResponseForNextLevelView(AlfaDataSetRow row, PresentationDatasetModelFactory modelFactory, PresentationEvent ev)
    {
        MultilevelDataWorkbenchViewDef mdwbDef = GetOwnerViewViewDef();
        // The factory passed to PrepareDataWorkbenchViewDef builds the LevelDataWorkbench for
        // level Count + 1 and captures it in dwb, so its creation can be checked afterwards.
        int levelInQuestion = _levelViewsData.Count + 1; // next level
        DataWorkbenchDef dwbDef = mdwbDef.GetDataworkbenchLevelDefinition(levelInQuestion);
        // The new level view reuses the root view's Id.
        AlfaView view = new(ModelSource, this.view.Id);
        LevelDataWorkbench? dwb = null;
        AlfaDataWorkbench? rootDwb = mdwbDef.OwnerTag as AlfaDataWorkbench;
        if (rootDwb == null)
        {
            throw new InvalidOperationException($"{nameof(HandleExpandRow)} called for the view without {nameof(AlfaDataWorkbench)}.");
        }

        // Temporary instance caching covers only the view setup and is switched off in finally,
        // even when setup throws.
        ModelSource.CacheInstancesTmp = true;
        AlfaPresentationDataSet pods;
        Dictionary<int, LevelDataSetInfo> expandedRowsToDataSetMap;
        AlfaDataSet? rootParentDataSet;
        int maxRowID;
        try
        {
            string levelViewLink = AlfaObjectDef.CreateViewLink(AlfaViewType.DataWorkbench, dwbDef.Name);
            view.PrepareViewFromViewLink(levelViewLink);
            bool levelHasChildLevel = mdwbDef.DoesLevelHaveChildLevel(levelInQuestion);
            int numberOfLevels = mdwbDef.GetNumberOfLevels();
            // Level client-side settings are derived from the root workbench's manager,
            // parameterized by this level and the total level count.
            IDatasetClientSideSettingsManager clientStateManager = new ChildLevelPresentationDatasetClientSideStateManager(rootDwb.ClientSideSettingsManager!, levelInQuestion, numberOfLevels);

            AlfaViewDef viewDef = view.PrepareDataWorkbenchViewDef(dwbDef.Name,
                (string name) => dwbDef,
                (AlfaModelSource ms, DataWorkbenchDef def, bool bEmbedded, string? perspectiveName) =>
                {
                    LevelDataWorkbench res = new(ms,
                        def,
                        levelHasChildLevel,
                        bEmbedded,
                        rootDwb,
                        perspectiveName,
                        clientStateManager);
                    // Sets the workbench's query reference range to just this parent row's
                    // reference.
                    res.SetQueryReferenceRange(row.Reference.ToEnumerable());
                    dwb = res;
                    return res;
                });

            // dwb stays null if the factory callback was never invoked during view preparation.
            if (dwb == null)
            {
                throw new InvalidOperationException($"{nameof(HandleExpandRow)}: level {levelInQuestion} {nameof(LevelDataWorkbench)} was not created.");
            }

            view.SetupViewByViewDef(viewDef, AlfaViewType.DataWorkbench, false);
            pods = GetDataSetPresentationObjectFromView(view);
            // The level presentation object takes the root's Id, and its selection changes feed
            // _levelsWithSelectedRowsMap.
            pods.Id = Id;
            pods.NotifySelectionChanges += HandleNotifySelectionChanges;

            //--- transfer parent button delegation:
            foreach (AlfaButton button in pods.RootButton.TraverseButtons())
            {
                // Button actions raised in the level view are delegated to this root object.
                button.DelegatingOwner = this;
            }
        }
        finally
        {
            ModelSource.CacheInstancesTmp = false;
        }

        pods = GetDataSetPresentationObjectFromView(view);
        expandedRowsToDataSetMap = [];
        rootParentDataSet = pods.DataSet;
        // maxRowID starts at the largest row ID of the first child data set, or 0 when it is empty
        // or missing.
        maxRowID = (rootParentDataSet != null && rootParentDataSet.Count > 0 ? rootParentDataSet.Rows.Max(j => j.RowID)  : 0);
        expandedRowsToDataSetMap.Add(row.RowID, new(row.Reference, pods.DataSet));
        LevelViewData tmpViewData = new(view, maxRowID, expandedRowsToDataSetMap);
        _levelViewsData.Add(tmpViewData);

        // A new level has no expanded rows below it yet, so the expanded-row list is empty.
        ev.ResponseParts.Add(modelFactory.CreateExpandRowResponseModel(pods.Control, []));
    }

    private void HandleNotifySelectionChanges(object? sender, AlfaPresentationDataSet.SelectionChangedEventArgs e)
    {
        // Finds the level and parent whose child data set is the sender's current data set
        // (reference equality) and stores the new selection under that parent. A level entry is
        // created only when something is selected; once it exists, an empty selection is stored as
        // an empty set instead of being removed.
        if (sender is not AlfaPresentationDataSet pds)
        {
            return;
        }

        AlfaDataSet? ds = pds.DataSet;
        if (ds == null)
        {
            return;
        }

        // Only the first level holding the data set is updated, since every branch breaks out of
        // the loop.
        for (int idx = 0; idx < _levelViewsData.Count; ++idx)
        {
            LevelDataSetInfo? ldivel = _levelViewsData[idx].ExpandedRowsToDataSetMap.Values.FirstOrDefault(ldival => ldival.DataSet == ds);
            if (ldivel != null)
            {
                AlfaReference parentRef = ldivel.ParentReference;
                bool newSelectedRowsFound = e.SelectedReferences.Any();
                if (_levelsWithSelectedRowsMap.TryGetValue(idx, out Dictionary<AlfaReference, HashSet<AlfaReference>>? selectionInfo))
                {
                    selectionInfo[parentRef] = e.SelectedReferences.ToHashSet();
                    break;
                }
                else if (newSelectedRowsFound)
                {
                    Dictionary<AlfaReference, HashSet<AlfaReference>> newdic = [];
                    newdic.Add(parentRef, e.SelectedReferences.ToHashSet());
                    _levelsWithSelectedRowsMap.Add(idx, newdic);
                    break;
                }
                else
                {
                    break;
                }
            }
        }
    }

    private LevelDataWorkbench GetLevelDataWorkbenchFromLevelView(AlfaView levelView)
    {
        return levelView.ViewDef.OwnerTag is not LevelDataWorkbench levelDwb
            ? throw new InvalidOperationException($"{nameof(HandleExpandRow)}: view does not have the OwnerTag set as {nameof(LevelDataWorkbench)}.")
            : levelDwb;
    }

    private void CreateResponseForExistingLevelView(int level, AlfaDataSetRow row, PresentationDatasetModelFactory modelFactory, PresentationEvent ev)
    {
        //--- existing level view:
        (AlfaView view, int maxRowID, Dictionary<int, LevelDataSetInfo> expandedRowsToDataSetMap) = _levelViewsData[level - 1];
        AlfaPresentationDataSet pods = GetDataSetPresentationObjectFromView(view);

        //--- check whether the data set already exists:
        int parentRowID = row.RowID;
        LevelDataSetInfo? levelDsInfo;
        if (expandedRowsToDataSetMap.TryGetValue(parentRowID, out levelDsInfo))
        {
            pods.DataSet = levelDsInfo.DataSet;
        }
        else
        {
            //--- obtain the new data set:
            LevelDataWorkbench levelDwb = GetLevelDataWorkbenchFromLevelView(view);
            levelDwb.SetQueryReferenceRange(row.Reference.ToEnumerable());
            pods.RescanObject();

            //--- generate unique IDs for new rows, retaining the ordering of the original rows at the parent level:
            AlfaDataSet? ds = pods.DataSet;
            if (ds != null && ds.Count > 0)
            {
                // Row IDs are regenerated from maxRowID so they don't clash with rows of other
                // parents already shown in this view, then maxRowID advances to the new maximum.
                ds.GenerateRowID(maxRowID);
                maxRowID = ds.Rows.Max(row => row.RowID);
            }
            //--- remember the reduced data set
            expandedRowsToDataSetMap.Add(parentRowID, new(row.Reference, ds));
            // The record is immutable, so the entry is replaced to persist the advanced maxRowID.
            _levelViewsData[level - 1] = new(view, maxRowID, expandedRowsToDataSetMap);
        }
        // Lists which of this data set's rows already have data one level deeper, so the client
        // can restore them as expanded.
        ev.ResponseParts.Add(modelFactory.CreateExpandRowResponseModel(pods.Control, GetExpandedRowIDsAtLevel(level, parentRowID)));
    }

    private void CreateResponseForCollapseLevelView(int level, AlfaDataSetRow row, PresentationDatasetModelFactory modelFactory, PresentationEvent ev)
    {
    }

    private IEnumerable<int> GetExpandedRowIDsAtLevel(int level, int expandingRowID)
    {
        // Returns the row IDs in expandingRowID's child data set that also have their own entry at
        // the next level. Example: at level 1, parent 7 has child rows 11 to 13 and level 2 keys
        // are {12, 20}, giving [12].
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(level, 0);
        // Count <= level means the next level (index level) has no view yet.
        if (_levelViewsData.Count <= level)
        {
            // The next level has not been expanded at all, return an empty list:
            return [];
        }

        Dictionary<int, LevelDataSetInfo> dsMap = _levelViewsData[level - 1].ExpandedRowsToDataSetMap;
        if (!dsMap.TryGetValue(expandingRowID, out LevelDataSetInfo? levelDsInfo) || levelDsInfo.DataSet == null)
        {
            // Currently no row in the next but one level has been expanded:
            return [];
        }

        // return the row IDs of the next level rows which has been expanded:
        return _levelViewsData[level].ExpandedRowsToDataSetMap.Keys.Intersect(levelDsInfo.DataSet.Rows.Select(row => row.RowID)).ToArray();
    }

    private AlfaDataSetRow? GetCollapsedRow(int level, int expandingRowID)
    {
        // Returns null unless index level holds an entry keyed by the row ID, meaning the row has
        // child data one level down; the row itself is then searched in the data sets at index
        // level - 1.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(level, 0);
        if (_levelViewsData.Count <= level)
        {
            return null;
        }

        Dictionary<int, LevelDataSetInfo> dsMap = _levelViewsData[level].ExpandedRowsToDataSetMap;
        if (!dsMap.TryGetValue(expandingRowID, out LevelDataSetInfo? levelDsInfo))
        {
            return null;
        }

        foreach (KeyValuePair<int, LevelDataSetInfo> pair in _levelViewsData[level - 1].ExpandedRowsToDataSetMap)
        {
            AlfaDataSet? ds = pair.Value?.DataSet;
            AlfaDataSetRow? row = ds?.FindRowByRowID(expandingRowID);
            if (row != null)
            {
                return row;
            }
        }
        return null;
    }

    internal IEnumerable<int> GetExpandedRowIDsAtRootLevel()
    {
        // The keys of the first level's map are the root rows that have child data sets.
        return _levelViewsData.Count == 0
            ? []
            : (IEnumerable<int>)_levelViewsData[0].ExpandedRowsToDataSetMap.Keys;
    }

    /// <summary>
    /// Rescans the root first, which can purge child data of vanished rows, then each level from
    /// shallowest to deepest, so removals cascade before deeper levels are rescanned.
    /// </summary>
    [SuppressMessage("Style", "IDE0010:Implement missing cases", Justification = "<Pending>")]
    public override void RescanObject()
    {
        RescanRootDataSet();

        for (int level = 1; level <= _levelViewsData.Count; level++)
        {
            RescanExsitingLevelDataSets(level);
        }
    }

    public override AlfaRefArray GetSelectionForEnablingToolbarButtons()
    {
        // The result holds the root selection plus every stored child selection of every level and
        // parent.
        AlfaRefArray res = GetSelection();
        // Child-level selections are appended to the root selection. The cast assumes
        // TorlafenRefArray derives from ArrayList.
        var selectionItems = _levelsWithSelectedRowsMap.SelectMany(lm => lm.Value.Values);
        foreach (HashSet<AlfaReference> levelSelection in selectionItems)
        {
            ((ArrayList)res).AddRange(levelSelection.ToArray());
        }
        return res;
    }

    public override POSelectionArray GetSelectionWithCategoryForEnablingToolbarButtons()
    {
        POSelectionArray res = base.GetSelectionWithCategoryForEnablingToolbarButtons();
        // Each level view's presentation data set holds whichever child data set was last assigned
        // to it.
        IEnumerable<POSelectionArray> tmp = _levelViewsData.Select(lvd => GetDataSetPresentationObjectFromView(lvd.View)
            .GetSelectionWithCategoryForEnablingToolbarButtons());
        foreach (POSelectionArray posa in tmp)
        {
            res.AddRange(posa);
        }
        return res;
    }

    public override AlfaRefArray GetOperationObjects(AlfaActionInfo? anInfo)
    {
        // Only Selection and SingleSelection buttons search child levels; other buttons use the
        // base behavior.
        if (anInfo!.Button?.ApplyTo != "Selection" &&
            anInfo.Button?.ApplyTo != "SingleSelection")
        {
            return base.GetOperationObjects(anInfo);
        }
        AlfaRefArray rootSelection = GetSelection();
        // A non-empty root selection wins. Without a root data set there is nothing to walk, so
        // the empty selection is returned.
        if (((ArrayList)rootSelection).Count > 0 || dataSet == null)
        {
            return rootSelection;
        }

        /**
         * Searching the selection, iterating through the data set levels from the root level:
         */
        List<AlfaDataSet> parentDataSetsList = [DataSet];
        (int idx, int id) valToOrderBy(int parentRowId)
        {
            // Finds which parent data set holds a row ID by range between its first and last
            // RowID, which requires ascending RowIDs within each data set. Example: parents with
            // rows 1 to 5 and 6 to 9; parent 7 gives (1, 7), ordering its child data set after
            // those of the first parent.
            for (int idx = 0; idx < parentDataSetsList.Count; ++idx)
            {
                AlfaDataSetRowArray? rows = parentDataSetsList[idx]?.Rows;
                if (rows != null && rows.Count > 0 && parentRowId >= rows[0].RowID && parentRowId <= rows[^1].RowID)
                {
                    return (idx, parentRowId);
                }
            }
            throw new InvalidOperationException("Parent row has not been found.");
        }

        //--- iterate parent data sets and gather corresppnding children, ordered by data set order in the hierarchy, and then by RowId
        for (int level = 0; level < _levelViewsData.Count; ++level)
        {
            // Child data sets of this level, sorted by their parents' display order, become the
            // parent list for the next level.
            List<AlfaDataSet> levelDataSetsList = (from el in _levelViewsData[level].ExpandedRowsToDataSetMap
                                                   where el.Value.DataSet is not null
                                                   select new { dataset = el.Value.DataSet!, orderiInfo = valToOrderBy(el.Key) } into v
                                                   orderby v.orderiInfo.idx, v.orderiInfo.id
                                                   select v.dataset).ToList();
            if (_levelsWithSelectedRowsMap.TryGetValue(level, out Dictionary<AlfaReference, HashSet<AlfaReference>>? val))
            {
                if (val.Values.Any(hs => hs.Count > 0))
                {
                    // At the first level with any recorded non-empty selection, only the first
                    // data set with selected rows is returned.
                    return levelDataSetsList.Select(ds => ds.GetSelection()).FirstOrDefault(sel => ((ArrayList)sel).Count > 0) 
                        ?? throw new InvalidOperationException("No data set with selected rows found.");
                }
            }
            parentDataSetsList = levelDataSetsList;
        }

        //--- data sets found, but with empty selection
        return [];
    }

    // *************************************
    // Private methods:
    // *************************************

    private void RescanRootDataSet()
    {
        AlfaDataSet? rootDataSet = DataSet;
        // A missing or empty root data set has no row IDs to keep, so all level views are disposed
        // and a plain rescan runs.
        if (rootDataSet == null || rootDataSet.Count == 0)
        {
            DisposeLevelViewData();
            base.RescanObject();
            return;
        }
        // Seeding from the current maximum root row ID puts IDs of newly appearing root rows above
        // all existing ones.
        int missingRowIDsSeed = rootDataSet.Rows.Max(row => row.RowID);
        int[] missingRowIDs = RescanPresentationDataSetKeepingRowIDs(this, ref missingRowIDsSeed, () => base.RescanObject());
        if (missingRowIDs.Length != 0)
        {
            // Vanished root row IDs are looked up starting at index 0, the level-1 map keyed by
            // root rows.
            RemoveMissingRowsDataFromChildLevels(missingRowIDs, 0);
        }
    }

    internal void ReInitializeLevelsWithChangedStructure(ISet<string> changedQualifiedClassNames)
    {
        // Only the root and the levels whose class name is in the changed set are rescanned, root
        // first, then levels in order.
        if (changedQualifiedClassNames.Contains(GetRootLevelClassName()))
        {
            RescanRootDataSet();
        }

        MultilevelDataWorkbenchViewDef mdwbDef = GetOwnerViewViewDef();
        for (int level = 1; level <= _levelViewsData.Count; level++)
        {
            string qualifiedClassName = mdwbDef.GetDataworkbenchLevelDefinition(level).ClassName;
            if (changedQualifiedClassNames.Contains(qualifiedClassName))
            {
                RescanExsitingLevelDataSets(level);
            }
        }
    }

    private void RescanExsitingLevelDataSets(int level)
    {
        // Loads each child data set of one level into the level view and sets its workbench query
        // range in turn, then rescans it. New rows draw IDs from one seed shared by the whole
        // level, starting at maxRowID.
        LevelViewData viewData = _levelViewsData[level - 1];
        AlfaPresentationDataSet pods = GetDataSetPresentationObjectFromView(viewData.View);
        Dictionary<int, LevelDataSetInfo> expandedRowsToDataSetMap = viewData.ExpandedRowsToDataSetMap;
        int missingRowIDsSeed = viewData.maxRowID;

        //--- iterate existing expanded rows:
        foreach (int parentRowID in expandedRowsToDataSetMap.Keys)
        {
            LevelDataSetInfo levelDsInfo = expandedRowsToDataSetMap[parentRowID];
            AlfaDataSet? dataset = levelDsInfo.DataSet;
            pods.DataSet = dataset;
            GetLevelDataWorkbenchFromLevelView(viewData.View)
                .SetQueryReferenceRange(levelDsInfo.ParentReference.ToEnumerable());

            //--- Assignment of unique row IDs must be observed.
            if (dataset != null && dataset.Count > 0)
            {
                // Existing rows keep their IDs; vanished IDs come back and their child data one
                // level down is purged.
                int[] missingRowIDs = RescanPresentationDataSetKeepingRowIDs(pods, ref missingRowIDsSeed, () => pods.RescanObject());
                dataset = pods.DataSet;  // may have changed already, remember the new data set
                                         //--- remember the rescanned reduced data set:
                expandedRowsToDataSetMap[parentRowID] = new(levelDsInfo.ParentReference, dataset);
                if (missingRowIDs.Length != 0)
                {
                    RemoveMissingRowsDataFromChildLevels(missingRowIDs, level);
                }
            }
            else
            {
                // An empty or missing data set has no IDs to keep, so it is rescanned plainly and
                // all its rows get fresh IDs from the seed.
                pods.RescanObject();
                dataset = pods.DataSet;
                if (dataset != null)
                {
                    dataset.GenerateRowID(missingRowIDsSeed);
                    // DefaultIfEmpty gives 0 for an empty data set so Max does not throw.
                    missingRowIDsSeed = dataset.Rows.Select(row => row.RowID).DefaultIfEmpty(0).Max();
                    expandedRowsToDataSetMap[parentRowID] = new(levelDsInfo.ParentReference, dataset);
                }
                else
                {
                    expandedRowsToDataSetMap[parentRowID] = new(levelDsInfo.ParentReference, dataset);
                }
            }
        }
        // The level entry is replaced only when the seed moved.
        if (missingRowIDsSeed != viewData.maxRowID)
        {
            _levelViewsData[level - 1] = new(viewData.View, missingRowIDsSeed, expandedRowsToDataSetMap);
        }
    }

    private int[] RescanPresentationDataSetKeepingRowIDs(AlfaPresentationDataSet pods, ref int missingRowIDsSeed, Action rescanAction)
    {
        AlfaDataSet? dataset = pods.DataSet;
        // Duplicate row references would make ToDictionary throw; the data set must be non-null
        // before the rescan.
        Dictionary<AlfaReference, int> referenceToIDMap = dataset!.Rows
            .ToDictionary(row => row.Reference, row => row.RowID);

        //--- do the rescan (expanded dataset keeping parent obids, might have new changes):
        rescanAction();

        //--- do the ID assignment magic:
        dataset = pods!.DataSet;
        // Restores IDs by reference after the rescan: rows seen before keep their old ID, and new
        // rows get ++seed. Example: before {A:1, B:2, C:3} with seed 3, rows A, C, D become A=1,
        // C=3, D=4, the seed becomes 4 and [2] is returned.
        HashSet<AlfaReference> presentRowRefsAccumulator = [];
        foreach (AlfaDataSetRow row in dataset!.Rows)
        {
            if (referenceToIDMap.TryGetValue(row.Reference, out int prevRowID))
            {
                // Keep the original RowID of the existing row
                row.RowID = prevRowID;
                presentRowRefsAccumulator.Add(row.Reference);
            }
            else
            {
                // Allocate a *new* unique RowID for the newly inserted row
                row.RowID = ++missingRowIDsSeed;
            }
        }
        // Row IDs in this collection need to be removed from datasets expanded at lower levels:
        return referenceToIDMap.Where(pair => !presentRowRefsAccumulator.Contains(pair.Key)).Select(pair => pair.Value).ToArray();
    }

    /// <summary>
    /// Removes any data from the child levels (starting from the one specified by the <paramref name="level"/>
    /// parameter) which may exist for the specified row IDs, then subsequent row IDs are removed from all
    /// deeper levels iteratively.
    /// </summary>
    /// <param name="missingRowIDs">Row IDs to search for</param>
    /// <param name="level">Level at which the row IDs are expected to exist</param>
    private void RemoveMissingRowsDataFromChildLevels(int[] missingRowIDs, int level)
    {
        // At each level, the IDs that have child data sets are removed, and the row IDs of those
        // removed data sets become the IDs to purge at the next level. Example: root row 2
        // vanishes and its level-1 data set holds rows 10 and 11, so level-2 entries 10 and 11 are
        // purged next.
        for (int idx = level; idx < _levelViewsData.Count; ++idx)
        {
            Dictionary<int, LevelDataSetInfo> dsMap = _levelViewsData[idx].ExpandedRowsToDataSetMap;
            int[] rowIDsFoundAtLevel = _levelViewsData[idx].ExpandedRowsToDataSetMap.Keys.Intersect(missingRowIDs).ToArray();
            missingRowIDs = rowIDsFoundAtLevel.Select(key => dsMap[key].DataSet).WhereNotNull()
                .SelectMany(ds => ds!.Rows.Select(row => row.RowID)).ToArray();
            foreach (int missingRowID in rowIDsFoundAtLevel)
            {
                dsMap.Remove(missingRowID);
            }
        }
    }

    public override void Dispose()
    {
        // Base disposal runs before the level views are disposed.
        base.Dispose();
        DisposeLevelViewData();
    }

    private void DisposeLevelViewData()
    {
        // The selection handler is unsubscribed before each level view is disposed; entries in
        // _levelsWithSelectedRowsMap are left as they are.
        foreach (AlfaView view in _levelViewsData.Select(cur => cur.View))
        {
            GetDataSetPresentationObjectFromView(view).NotifySelectionChanges -= HandleNotifySelectionChanges;
            view.Dispose();
        }
        _levelViewsData.Clear();
    }
}
