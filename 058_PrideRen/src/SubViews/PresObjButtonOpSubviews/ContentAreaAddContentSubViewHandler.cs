/*
 * Builds the checklist of content items for the content-area page or cockpit on the main view's
 * selected tab, and writes the user's choices back into the object view definition and its layout.
 * OnEnterView takes the main presentation object from the view globals, fills the category combo
 * and sets up the list. OnGetListData then calls GetDataSet, which lists what is already shown as
 * switched-on rows, followed by sorted, switched-off candidates, with duplicates dropped through
 * string keys. OnSubmit hands the list's dataset to SubmitControls, which adds, unhides or removes
 * entries and saves. Repository lists loaded by GetDataSet are read later by SubmitControls, so a
 * list load must come before a submit.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using AlfaCore;
using QuanoLix;
using System.Web;
using Newtonsoft.Json;
using QuanoLix.ContentArea;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    /// <summary>
    /// Per-dialog state lives in the fields. OnEnterView sets mainPo, mainOv, pageName, cboControl
    /// and the section list. GetDataSet reloads the repository lists on every call, but loads
    /// indicators, evaluations, the main workbench usages and the expanded-page items only while
    /// they are still null. SubmitControls reads those lists when it builds new entries, so it
    /// depends on at least one earlier GetDataSet call; mainDwbEntries stays null until then.
    /// </summary>
    [AlfaClassAttribute("ViewHandler")]
    public class ContentAreaAddContentSubViewHandler : AlfaExecutable
    {
        #region Constants

        /// <summary>
        /// GetIcon looks these keys up by name, so the strings passed in, for example
        /// TorlafenViewEntry.Types names, must spell a ListIconTypes member to get a specific icon.
        /// </summary>
        private static Dictionary<ListIconTypes, string> listIconHash = new()
        {
            { ListIconTypes.Default, "torlafen torlafen-icon-visualize" },
            { ListIconTypes.Report, "torlafen torlafen-icon-visualize" },
            { ListIconTypes.GraphicView, "torlafen torlafen-icon-visualize" },
            { ListIconTypes.Indicator, "torlafen torlafen-icon-card-visualization" },
            { ListIconTypes.Evaluation, "torlafen torlafen-icon-card-visualization" },
            { ListIconTypes.DataWorkbench, "torlafen torlafen-icon-visualize" },
            { ListIconTypes.PropertyGroup, "torlafen torlafen-icon-visualize" },
            { ListIconTypes.ContentArea, "torlafen torlafen-icon-visualize" },
            { ListIconTypes.Gantt, "torlafen torlafen-icon-gantt-chart" },
            { ListIconTypes.PortfolioReport, "torlafen torlafen-icon-portfolio-chart" },
            { ListIconTypes.Card, "torlafen torlafen-icon-card-visualization" },
            { ListIconTypes.Kanban, "torlafen torlafen-icon-matrix-visualization" },
            { ListIconTypes.DataQuality, "torlafen torlafen-icon-data-quality" },
            { ListIconTypes.DataSet, "torlafen torlafen-icon-data-table" },

            // Charts
            { ListIconTypes.BarChart, "torlafen torlafen-icon-bar-chart" },
            { ListIconTypes.LineChart, "torlafen torlafen-icon-line-chart" },
            { ListIconTypes.PieChart, "torlafen torlafen-icon-pie-chart" },
            { ListIconTypes.RadarChart, "torlafen torlafen-icon-radar-chart" },
            { ListIconTypes.AreaChart, "torlafen torlafen-icon-area-chart" },
            { ListIconTypes.DoughnutChart, "torlafen torlafen-icon-donut-chart" },
            { ListIconTypes.WaterFallChart, "torlafen torlafen-icon-waterfall-chart" },
            { ListIconTypes.SplineAreaChart, "torlafen torlafen-icon-area-chart" },
            { ListIconTypes.SplineChart, "torlafen torlafen-icon-spline-chart" },
        };

        /// <summary>
        /// Maps a type name to an icon class string by parsing it as a ListIconTypes member name.
        /// Enum.TryParse also accepts numeric text, so "3" parses as DataWorkbench. A number with
        /// no dictionary entry, such as "99", parses but then misses the lookup. Null, empty,
        /// unknown or unmapped names all end at the Default string; for example "View" is not a
        /// ListIconTypes member and gets Default.
        /// </summary>
        private string GetIcon(string aType)
        {
            // The three tests run left to right and stop at the first failure, so an unparsable
            // name never reaches the dictionary lookup.
            if (!string.IsNullOrEmpty(aType) && Enum.TryParse(aType, out ListIconTypes iconType) && listIconHash.TryGetValue(iconType, out string iconValue))
            {
                return iconValue;
            }

            // The indexer cannot throw here as long as the Default key stays in the dictionary;
            // removing that key would turn every fallback into a KeyNotFoundException.
            return listIconHash[ListIconTypes.Default];
        }

        #endregion Constants

        #region Column names

        /// <summary>
        /// Column names shared by several methods. GetDataSet creates these columns, SetupListDef
        /// defines how the list shows them, and both submit methods read Selected back. A rename
        /// here keeps all of them in step.
        /// </summary>
        internal static class ColNames
        {
            internal const string ItemName = "ItemName";

            internal const string ItemType = "ItemType";

            internal const string Hint = "Hint";

            /// <summary>
            /// Holds the switch state. GetDataSet writes true for items already on the page or
            /// cockpit and false for candidates. The submit methods treat true as keep, add or
            /// unhide, and false as remove.
            /// </summary>
            internal const string Selected = "Selected";

            /// <summary>
            /// Receives the image definition string built from an icon class, not the icon class
            /// itself.
            /// </summary>
            internal const string Picture = "Picture";
        }

        /// <summary>
        /// GetIcon looks members up by name, so each member must be spelled like the strings passed
        /// in: AlfaViewEntry.Types names such as Report or Indicator, visualization type names such
        /// as Card or DataSet, and the chart names used by GetReportEntryIcon. Default has value 0,
        /// so an unset ListIconTypes value also means Default.
        /// </summary>
        internal enum ListIconTypes
        {
            Default = 0,
            Report = 1,
            GraphicView = 2,
            DataWorkbench = 3,
            Indicator = 4,
            Evaluation = 5,
            PropertyGroup = 6,
            ContentArea = 7,
            PortfolioReport = 8,
            Card = 9,
            Gantt = 10,
            Kanban = 11,
            DataQuality = 12,
            DataSet = 13,
            BarChart = 14,
            LineChart = 15,
            PieChart = 16,
            RadarChart = 17,
            AreaChart = 18,
            DoughnutChart = 19,
            WaterFallChart = 20,
            SplineAreaChart = 21,
            SplineChart = 22,
        }
        #endregion Column names

        #region private members

        /// <summary>
        /// The category combo found in OnEnterView. When it is null or has no selected row,
        /// GetDataSet lists every item type and every content repository section.
        /// </summary>
        AlfaControl cboControl = null;

        /// <summary>
        /// Recreated at the start of each GetDataSet call. SubmitControls and
        /// GetMainDataWorkbenchUsageCurrentUser use it afterwards to instantiate repository views
        /// and look up usages, so it always belongs to the latest list load.
        /// </summary>
        AlfaCore.ContentAreaRepository.ViewConfigurationTable ct;
        /// <summary>
        /// Repository items read for this add dialog for the current user. GetDataSet also appends
        /// them to contentPageEntries, and its last candidate section offers the ones that are not
        /// workbenches.
        /// </summary>
        List<ContRepoViewEntry> configEntries = new List<ContRepoViewEntry>();
        /// <summary>
        /// Data workbench usages of the current user. They are read on the first GetDataSet call,
        /// only while the field is still null, and kept for the life of the handler. SubmitControls
        /// copies PresObjConfig from a match here.
        /// </summary>
        List<ContRepoViewEntry> mainDwbEntries;
        /// <summary>
        /// Data workbench entries of contentPageEntries flagged IsParentRepItem. A usage points at
        /// one of these through ParentRepItem, and that link supplies captions and dedupe keys from
        /// the prototype.
        /// </summary>
        List<ContRepoViewEntry> dwPrototypes;
        /// <summary>
        /// The remaining data workbench entries of contentPageEntries. They are searched by
        /// ConfigName when a page entry is not part of the stored definition.
        /// </summary>
        List<ContRepoViewEntry> dwSubitemUsages;
        /// <summary>
        /// Read once, from the config names of the stored page's sub-entries, the first time
        /// GetDataSet runs with a stored page. It stays null if no page was found, which is why
        /// readers reach it through ?.
        /// </summary>
        List<ContRepoViewEntry> userContentRepoItemsInExpand;
        /// <summary>
        /// Instantiated repository items of the current user plus configEntries, rebuilt by each
        /// GetDataSet call. It is searched by the card checks, by the usage lookup and by
        /// SubmitControls.
        /// </summary>
        List<ContRepoViewEntry> contentPageEntries = new List<ContRepoViewEntry>();
        /// <summary>
        /// Loaded on the first GetDataSet call whose categories include Indicator, then reused. It
        /// stays null until such a category has been listed, so readers of indicator entries depend
        /// on that load.
        /// </summary>
        List<NamedTObject<IndicatorType>> allIndicators;
        /// <summary>
        /// Loaded on the first GetDataSet call whose categories include Evaluation, then reused. It
        /// stays null until then.
        /// </summary>
        List<NamedTObject<EvaluationType>> allEvaluationTypes;
        /// <summary>
        /// Section names for categorized visual items, filled only when OnEnterView finds the
        /// combo. GetDataSet treats a combo key found in this list as a section filter.
        /// </summary>
        List<string> allContentRepoSections = new List<string>();

        /// <summary>
        /// Copy of the first dataset built since the last submit. Both submit methods reset it to
        /// null, so the next GetDataSet call copies again.
        /// </summary>
        AlfaCore.AlfaDataSet initialDataSet = null;

        private AlfaPresentationObject mainPo;
        private AlfaObjectView mainOv;
        private AlfaCore.EvaluationManager em;

        /// <summary>
        /// Width and height given to new repository entries. A data workbench entry whose current
        /// visualization is Card keeps this width but gets height 3, e.g. 6 by 3 instead of 6 by 6.
        /// </summary>
        int contentRepoEntryWidth = 6;
        int contentRepoEntryHeight = 6;

        /// <summary>
        /// Memo of CheckVisibilityConditions results, keyed by the sub-view key of each entry.
        /// Nothing in this class clears it, so an entry checked once keeps its result for the rest
        /// of the handler's life.
        /// </summary>
        Dictionary<string, bool> visibilityConditionCheckedKeys = new Dictionary<string, bool>();
        /// <summary>
        /// The selected tab button's name with the object view name and an underscore removed; e.g.
        /// button CA1_Main on view CA1 gives Main. It stays empty when the button name lacks that
        /// prefix. GetEntryCaption and VisualizeCurrentEntry use it to look up class content
        /// settings.
        /// </summary>
        string pageName = string.Empty;
        #endregion private members

        #region Check if ViewEntry is from content repository
        /// <summary>
        /// Treats an entry as repository content when either repository flag is set or it carries
        /// any config name. A null entry, or a plain entry with neither flag nor config name, gives
        /// false. For example, a Report entry with config name R1_2 counts, while the same report
        /// without a config name does not.
        /// </summary>
        public bool FromContentRepository(AlfaViewEntry entry)
        {
            if (entry == null)
            {
                return false;
            }
            if (entry.IsContentRepositoryItem)
            {
                return true;
            }
            if (entry.IsSystemRepoItem)
            {
                return true;
            }
            if (entry.Type == AlfaViewEntry.Types.DataWorkbench && !string.IsNullOrEmpty(entry.ConfigName))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(entry.ConfigName))
            {
                return true;
            }
            return false;
        }
        #endregion Check if ViewEntry is from content repository

        #region Control Event Handling

        /// <summary>
        /// Submit the Cockpit Controls selected to the Cockpit.
        /// </summary>
        public void SubmitCockpitControls(IAlfaView aView, AlfaCore.AlfaDataSet ds, IAlfaControl aControl, AlfaObjectCockpitDef cockpitDefEntry)
        {
            // Works on the cockpit's own view definition. For each row whose Tag is a control
            // definition and whose switch is off, the matching Presentation/View control is
            // removed, matched by Name. Rows left on, and rows with other Tags, change nothing.
            // Afterwards the content area's object definition is saved and the snapshot is
            // cleared. An exception is put into the view's error state instead of being thrown.
            try
            {
                AlfaObjectViewDef caDef = mainPo.View.ObjectView.ObjectViewDef;
                CA_CustomizationManager custManager = Cntx.ModelSource.ServiceProvider.GetRequiredService<CA_CustomizationManager>();

                // Snapshot taken before any removal, so later rows still find their controls here
                // after earlier rows removed others. Only embedded presentation views are matched,
                // the same kind GetDataSet lists as cockpit rows.
                AlfaControlDef[] currentControls = cockpitDefEntry.ViewDef.GetAllControls().Cast<AlfaControlDef>().Where(c => c.Type == "Presentation" && c.SubType == "View").ToArray();

                _ = Cntx.ModelSource.ViewManager.ObjectViews.FindByName(caDef.Name).Cockpits.Find(c => c.Name == cockpitDefEntry.Name);

                for (int i = 0; i < ds.Count; i++)
                {
                    bool isSelected = ds.GetBool(i, ColNames.Selected);
                    // Rows whose Tag is not a control definition, such as page entries, are passed
                    // over.
                    AlfaControlDef ctrlDef = ds[i].Tag as AlfaControlDef;

                    if (ctrlDef != null)
                    {
                        // When several controls share a name, FindIndex returns the first, so only
                        // that one is removed for this row.
                        int existingCockpitCtrlDef = currentControls.ToList().FindIndex(c => c.Name == ctrlDef.Name);
                        AlfaControlDef currentCockpitCtlrDef = null;
                        if (existingCockpitCtrlDef >= 0)
                        {
                            currentCockpitCtlrDef = currentControls[existingCockpitCtrlDef];
                        }

                        // A control is removed only when its row is switched off and a control of
                        // that name exists; a switched-off row with no matching control changes
                        // nothing.
                        if (!isSelected && currentCockpitCtlrDef != null)
                        {
                            // Remove the entry
                            cockpitDefEntry.ViewDef.Controls.TryRemoveControlDef(currentCockpitCtlrDef);
                        }
                    }
                }

                // The save happens once, after all rows. An exception inside the loop skips it,
                // leaving removals made so far in memory but unsaved.
                custManager.SaveObjectDefinition(caDef, mainPo.View.ObjectView);
                initialDataSet = null;
            }
            catch (Exception e) { aView.ErrorState.Set(e); }
        }

        #region Adapt Content Area Layout

        /// <summary>
        /// Thin wrapper over AdaptCaLayout. bIsAdd is true after an entry was added to the page and
        /// false after one was removed. The shared layout object is changed in place and later
        /// passed to RegenerateLayout.
        /// </summary>
        void AdaptLayout(AlfaObjectViewDef caDef, AlfaViewEntry page, AlfaViewEntry entry, bool bIsAdd, CALayout layout)
        {
            AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.AdaptCaLayout(layout, caDef, page, entry, bIsAdd);
        }
        #endregion Adapt Content Area Layout

        /// <summary>
        /// Submit the Controls selected to the Content Area.
        /// </summary>
        public void SubmitControls(IAlfaView aView, AlfaCore.AlfaDataSet ds, IAlfaControl aControl)
        {
            try
            {
                // The definition edited here is that of the running object view, and it is the one
                // saved at the end. The selected tab alone decides which page or cockpit is meant.
                AlfaObjectViewDef caDef = mainPo.View.ObjectView.ObjectViewDef;

                AlfaViewEntry page = null;
                AlfaObjectCockpitDef caCockpitDef = null;

                // With no selected tab, or a tab whose runtime options carry neither a page nor a
                // cockpit, the submit ends without saving or reporting anything.
                AlfaButton selButton = mainPo.View.ObjectView.GetSelectedTabButton();
                if (selButton != null)
                {
                    ObjectViewRuntimeTagOptions rtOptions = selButton.OvRuntimeOptions();
                    page = rtOptions?.ViewEntry;
                    caCockpitDef = rtOptions?.Cockpit;
                    if (page == null && caCockpitDef == null)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                // Cockpit tabs are handled entirely by SubmitCockpitControls. The page logic below
                // assumes page is set.
                if (caCockpitDef != null)
                {
                    SubmitCockpitControls(aView, ds, aControl, caCockpitDef);
                    return;
                }

                // New repository-backed entries are gathered here and appended only after the
                // loop, once their hidden-entry keys have been cleared. Indicators and
                // evaluations, by contrast, join the page at once.
                QuanoLix.AlfaViewEntryArray ctList = new QuanoLix.AlfaViewEntryArray();

                #region add to all items in the CL 

                // In the customize test mode the customization strings are read for that mode. The
                // layout string taken from them is the one edited below.
                bool bIsTestMode = mainPo.View.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;
                CA_CustomizationManager custManager = Cntx.ModelSource.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
                (string customStr, string layoutStr, _) = custManager.GetCstmzStrings(caDef.Reference, bIsTestMode);

                // One layout object is changed by every AdaptLayout call in the loop, then
                // regenerated and saved together with the definition.
                CALayout layout = JsonConvert.DeserializeObject<CALayout>(layoutStr);
      

                // This is the same collection as page.SubEntries, so Add and RemoveObject calls on
                // it change the page right away.
                AlfaViewEntryArray entries = page.SubEntries;

                bool hasChange = false;
                for (int i = 0; i < ds.Count; i++)
                {
                    // True means the switch is on, so the item is added or unhidden. False means
                    // it is removed and recorded as hidden by the user.
                    bool isSelected = ds.GetBool(i, ColNames.Selected);

                    NamedTObject<IndicatorType> indicator = null;
                    NamedTObject<EvaluationType> evType = null;
                    // The Tag set by GetDataSet decides the kind of row: a view entry, an
                    // indicator wrapper or an evaluation wrapper. Any other Tag, such as a cockpit
                    // control definition, skips the row.
                    AlfaViewEntry availableEntry = ds[i].Tag as AlfaViewEntry;
                    if (availableEntry == null)
                    {
                        indicator = ds[i].Tag as NamedTObject<IndicatorType>;
                        if (indicator == null)
                        {
                            evType = ds[i].Tag as NamedTObject<EvaluationType>;
                            if (evType == null)
                            {
                                continue;
                            }
                        }
                    }

                    // A switched-on row always holds exactly one of the three Tag kinds at this
                    // point, since the checks above skipped every other row.
                    if (isSelected)
                    {
                        if (availableEntry != null)
                        {
                            // All three lookups match on Name, Type and ConfigName: in the
                            // repository entries, in the main workbench usages and in the
                            // expanded-page user items. mainDwbEntries is read without ?., so this
                            // needs a prior GetDataSet call.
                            ContRepoViewEntry contentItemConfig = contentPageEntries.Find(e => e.Name == availableEntry.Name && e.Type == availableEntry.Type && e.ConfigName == availableEntry.ConfigName);
                            ContRepoViewEntry dwUsage = mainDwbEntries.Find(e => e.Name == availableEntry.Name && e.Type == availableEntry.Type && e.ConfigName == availableEntry.ConfigName);
                            ContRepoViewEntry contUserItemConfig = userContentRepoItemsInExpand?.Find(e => e.Name == availableEntry.Name && e.Type == availableEntry.Type && e.ConfigName == availableEntry.ConfigName);

                            // Only items not yet on the page are created. An item that is already
                            // there is handled in the else branch by unhiding it.
                            if (!entries.Where(e => e.Name == availableEntry.Name && e.Type == availableEntry.Type && e.ConfigName == availableEntry.ConfigName).Any())
                            {
                                ContRepoViewEntry newEntry = new ContRepoViewEntry(availableEntry);

                                if (FromContentRepository(availableEntry))
                                {
                                    newEntry.IsContentRepositoryItem = true;
                                }
                                // The order of these assignments sets precedence: repository
                                // config first, then the workbench usage's PresObjConfig, then the
                                // user item. When all three match, both ViewConfigRef and
                                // PresObjConfig come from the user item.
                                if (contentItemConfig != null) // read from content repository config table
                                {
                                    newEntry.ViewConfigRef = contentItemConfig.ViewConfigRef;
                                    newEntry.PresObjConfig = contentItemConfig.PresObjConfig;
                                }

                                if (dwUsage != null) // read from dwb usages
                                {
                                    newEntry.PresObjConfig = dwUsage.PresObjConfig;
                                }
                                if (contUserItemConfig != null)
                                {
                                    newEntry.ViewConfigRef = contUserItemConfig.ViewConfigRef;
                                    newEntry.PresObjConfig = contUserItemConfig.PresObjConfig;
                                }

                                bool cardCockpit = false;
                                // Repository items get a view instantiated unless a user item
                                // already exists, and they take the default size. For workbench
                                // items the card test uses the PresObjConfig chosen above.
                                if (newEntry.IsContentRepositoryItem)
                                {
                                    if (newEntry.Type == AlfaViewEntry.Types.DataWorkbench)
                                    {
                                        // An existing user item already carries its configuration,
                                        // so no second view is instantiated for it.
                                        if (contUserItemConfig == null)
                                        {
                                            ct.InstantiateRepositoryView(newEntry);
                                        }
                                        // Card is read from the current visualization of the
                                        // entry's configuration. Only workbench items can set
                                        // cardCockpit.
                                        cardCockpit = AlfaCore.DataWorkbench.DataWorkbenchConfig.GetCurrentVisualizationType(newEntry.PresObjConfig) == AlfaCore.DataWorkbench.DataWorkbenchConfig.DataWorkbenchVisualizationTypes.Card;
                                    }
                                    else if (contUserItemConfig == null)
                                    {
                                        ct.InstantiateRepositoryView(newEntry);
                                    }

                                    newEntry.Width = contentRepoEntryWidth;
                                    newEntry.Height = contentRepoEntryHeight;
                                }
                                // A card workbench ends up 6 wide and 3 high with the default
                                // width, overriding the 6 by 6 set just above.
                                if (cardCockpit)
                                {
                                    newEntry.Width = contentRepoEntryWidth;
                                    newEntry.Height = 3;
                                }
                                // Undefined rather than Hidden keeps the new entry visible.
                                // GetDataSet also reads Undefined on a runtime entry as already
                                // shown.
                                newEntry.DefaultVisibility = QuanoLix.Visibility.Undefined;
                                ctList.Add(newEntry);
                                hasChange = true;
                                // The layout learns about the entry before the entry joins the
                                // page, which happens after the loop.
                                AdaptLayout(caDef, page, newEntry, true, layout);
                            }
                            else
                            {
                                // The item is already on the page. Only the first match is looked
                                // at, and it is made visible again if it was Hidden. This also
                                // counts as a change for ItemsAddedFlag.
                                var availableEntries = entries.Where(e => e.Name == availableEntry.Name && e.Type == availableEntry.Type && e.ConfigName == availableEntry.ConfigName).ToList();
                                if (availableEntries != null && availableEntries.Count > 0 && availableEntries[0].DefaultVisibility == Visibility.Hidden)
                                {
                                    availableEntries[0].DefaultVisibility = Visibility.Undefined;
                                    hasChange = true;
                                }
                            }
                        }
                        else if (indicator != null)
                        {
                            // A throwaway array is used only to build the indicator entry, which
                            // then goes straight into the page. Parameter holds the evaluation
                            // type's invariant name, the same pair CheckMetaModelObjectExists and
                            // GetHintFromSystemContentRepoItem match on.
                            AlfaViewEntry alfaViewEntry = new AlfaViewEntryArray().AddIndicator(indicator.Object.NameInvariant);
                            entries.Add(alfaViewEntry);
                            alfaViewEntry.Width = contentRepoEntryWidth;
                            alfaViewEntry.Parameter = indicator.Object.EvaluationType.NameInvariant;
                            alfaViewEntry.IsContentRepositoryItem = true;
                            AdaptLayout(caDef, page, alfaViewEntry, true, layout);

                            hasChange = true;
                            // As with the ctList entries after the loop, a fresh item gets no web
                            // status and loses any earlier user-hidden key, so it does not come
                            // back hidden right after being added.
                            alfaViewEntry.ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.None;
                            var itemKey = AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.GeneratePersistentSubEntryKey(caDef, page, alfaViewEntry, "", false);
                            caDef.UserHiddenEntries.RemoveAll(itemKey);
                        }
                        else if (evType != null)
                        {
                            // Evaluations follow the indicator steps but carry no Parameter, so
                            // removal later matches them by name with an empty parameter.
                            AlfaViewEntry alfaViewEntry = new AlfaViewEntryArray().AddEvaluation(evType.Object.NameInvariant);
                            entries.Add(alfaViewEntry);
                            alfaViewEntry.Width = contentRepoEntryWidth;
                            alfaViewEntry.IsContentRepositoryItem = true;
                            AdaptLayout(caDef, page, alfaViewEntry, true, layout);

                            hasChange = true;
                            alfaViewEntry.ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.None;
                            var itemKey = AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.GeneratePersistentSubEntryKey(caDef, page, alfaViewEntry, "", false);
                            caDef.UserHiddenEntries.RemoveAll(itemKey);
                        }
                    }
                    else
                    {
                        if (availableEntry != null)
                        {
                            // The item is recorded as hidden by the user before it leaves the
                            // page. The record is made even when no page entry matches below.
                            AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.AddUserHiddenEntry(Cntx.ModelSource, caDef, page, availableEntry);

                            // Count taken before removal. The layout is adapted only when the
                            // count actually drops.
                            int entryCount = entries.Count;
                            List<AlfaViewEntry> entriesToRemove = null;
                            // Indicators and evaluations are told apart by Parameter, other items
                            // by ConfigName. Both tests also require the same two repository
                            // flags, so a system copy and a user copy of one item are not
                            // confused.
                            if (availableEntry.Type == AlfaViewEntry.Types.Indicator || availableEntry.Type == AlfaViewEntry.Types.Evaluation)
                            {
                                entriesToRemove = entries.FindAll(e =>
                                {
                                    return e.Name == availableEntry.Name && e.Type == availableEntry.Type && e.Parameter == availableEntry.Parameter && e.IsContentRepositoryItem == availableEntry.IsContentRepositoryItem && e.IsSystemRepoItem == availableEntry.IsSystemRepoItem;
                                });
                            }
                            else
                            {
                                entriesToRemove = entries.FindAll(e =>
                                {
                                    return e.Name == availableEntry.Name && e.Type == availableEntry.Type && e.ConfigName == availableEntry.ConfigName && e.IsContentRepositoryItem == availableEntry.IsContentRepositoryItem && e.IsSystemRepoItem == availableEntry.IsSystemRepoItem;
                                });
                            }

                            if (entriesToRemove != null)
                            {
                                // With several matches, the one whose XML serialization equals the
                                // row entry's is removed and the loop stops, so at most one entry
                                // goes. If none serializes the same way, nothing is removed.
                                if (entriesToRemove.Count > 1)
                                {
                                    string xmlAvailableKey = availableEntry.WriteXmlContent();
                                    for (int j = 0; j < entriesToRemove.Count; j++)
                                    {
                                        if (entriesToRemove[j].WriteXmlContent() == xmlAvailableKey)
                                        {
                                            entries.RemoveObject(entriesToRemove[j]);
                                            break;
                                        }
                                    }
                                }
                                else if (entriesToRemove.Count == 1)
                                {
                                    // A single match is removed without the XML comparison.
                                    entries.RemoveObject(entriesToRemove[0]);
                                }
                            }
                            if (entryCount > entries.Count)
                                AdaptLayout(caDef, page, availableEntry, false, layout);

                            // Workbench and categorized-visual-item usages tied to the config name
                            // are deleted, even when no page entry was removed above.
                            if (availableEntry.Type == QuanoLix.AlfaViewEntry.Types.DataWorkbench)
                            {
                                string dwName = availableEntry.ConfigName;
                                AlfaCore.ContentAreaRepository.ViewConfigurationTable.DeleteDWBSubitemUsage(Cntx.ModelSource, new QuanoLix.AlfaStrArray(dwName));
                            }
                            else if (availableEntry.Type == QuanoLix.AlfaViewEntry.Types.CategorizedVisualItem)
                            {
                                string cvName = availableEntry.ConfigName;
                                AlfaCore.ContentAreaRepository.ViewConfigurationTable.DeleteCVISubitemUsage(Cntx.ModelSource, new QuanoLix.AlfaStrArray(cvName));
                            }
                        }
                        else if (indicator != null)
                        {
                            // The indicator is looked up by name and evaluation type name so it
                            // can be recorded as hidden, then removed by the same pair. The layout
                            // changes only if the page shrank.
                            var (removeEntry, indEntryIdx) = entries.FindByNameAndParameter(AlfaViewEntry.Types.Indicator, indicator.Object.Name, indicator.Object.EvaluationType.Name, false);
                            if (removeEntry != null && indEntryIdx > -1)
                            {
                                AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.AddUserHiddenEntry(Cntx.ModelSource, caDef, page, removeEntry);
                            }

                            int entryCount = entries.Count;
                            entries.RemoveByNameAndParameter(AlfaViewEntry.Types.Indicator, indicator.Object.Name, indicator.Object.EvaluationType.Name, false);
                            if (entryCount > entries.Count)
                            {
                                AdaptLayout(caDef, page, removeEntry, false, layout);
                            }
                        }
                        else if (evType != null)
                        {
                            // Evaluations go through the same steps with an empty parameter.
                            var (removeEntry, indEntryIdx) = entries.FindByNameAndParameter(AlfaViewEntry.Types.Evaluation, evType.Object.Name, "", false);
                            if (removeEntry != null && indEntryIdx > -1)
                            {
                                AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.AddUserHiddenEntry(Cntx.ModelSource, caDef, page, removeEntry);
                            }

                            int entryCount = entries.Count;
                            entries.RemoveByNameAndParameter(AlfaViewEntry.Types.Evaluation, evType.Object.Name, "", false);
                            if (entryCount > entries.Count)
                            {
                                AdaptLayout(caDef, page, removeEntry, false, layout);
                            }
                        }
                    }
                }

                // Each new entry has its persistent key removed from the user-hidden list before
                // it joins the page. Without this, an item the user had removed earlier would be
                // added but stay hidden.
                if (ctList.Count > 0)
                {
                    for (int i = 0; i < ctList.Count; i++)
                    {
                        ctList[i].ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.None;
                        var itemKey = AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.GeneratePersistentSubEntryKey(caDef, page, ctList[i], "", false);
                        caDef.UserHiddenEntries.RemoveAll(itemKey);
                    }
                    entries.AddRange(ctList);
                }

                // Set after any addition or unhiding; removals alone leave the flag untouched.
                if (hasChange)
                {
                    aView.Globals[ContentAreaAddContentSubView.ItemsAddedFlag] = true;
                }

                // Assigned back even though entries already is the page's collection, so the page
                // ends up holding the edited list.
                page.SubEntries = entries;

                // The layout is regenerated once from every add and remove in the loop. Then the
                // version is bumped and the definition is saved with caDef.UserDefinedLayout.
                AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.RegenerateLayout(caDef, layout);

                caDef.UpdateLastUpdateVersion();
                custManager.SaveObjectDefinitionAndLayout(caDef, mainPo.View.ObjectView, caDef.UserDefinedLayout);
                // Cleared so the next list load copies a fresh snapshot.
                initialDataSet = null;

                #endregion
            }
            catch (Exception e) { aView.ErrorState.Set(e); }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetListData(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The list is rebuilt from scratch on each data request, and the combo's current
            // selection decides which categories it holds.
            aCtrl.DataSet = GetDataSet();
        }

        #region OnEnterView

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            em = new AlfaCore.EvaluationManager(Cntx);
            // The presentation object comes from the view globals under the shared key. Without it
            // the method returns early, leaving the combo and the list definition unset.
            mainPo = (AlfaPresentationObject)aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey];

            if (mainPo == null)
            {
                return;
            }

            // mainOv is kept for the class content settings lookups in VisualizeCurrentEntry and
            // GetEntryCaption.
            mainOv = mainPo.View.ObjectView;
            if (mainOv != null)
            {
                AlfaButton selectedBtn = mainOv.GetSelectedTabButton();
                if (selectedBtn.Name.StartsWith(mainOv.Name + "_"))
                {
                    // The page name is the text after the object view name and its underscore,
                    // matching how the button names are checked elsewhere in this class.
                    pageName = selectedBtn.Name.Substring((mainOv.Name + "_").Length);
                }
            }

            _ = (string)mainPo.Globals["StructureOperation"];

            try
            {
                _ = aView.BaseReference;
                if (mainPo.Globals[ContentAreaAddContentSubView.ObjConfInst] != null)
                {
                    _ = ((AlfaInstance)mainPo.Globals[ContentAreaAddContentSubView.ObjConfInst]).Reference;
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }

            // When no combo is found, cboControl stays null and allContentRepoSections stays
            // empty, so GetDataSet lists every type with no sections.
            cboControl = aView.FindControl(ContentAreaAddContentSubView.CboControlName) as AlfaControl;
            if (cboControl != null)
            {
                // A one-column dataset whose values pair a key with display text. GetDataSet
                // compares the key of the selected row with type names and section names.
                AlfaCore.AlfaDataSet cboDs = new AlfaCore.AlfaDataSet();
                cboDs.AddColumn("Name", AlfaValueType.String, true);
                cboDs.AddEmptyRow();
                // The first row is keyed by RecentlyAdded. No category branch in GetDataSet
                // compares against that key, so this default selection lists all types and
                // sections, unless a section has that same name.
                cboDs.PutValue(cboDs.Count - 1, "Name", new AlfaCore.AlfaStrValue(AlfaUIControlTexts.RecentlyAdded.ToString(),
                    Tr.Translate(AlfaUIControlTexts.RecentlyAdded.GetDescription())));

                // The first selected option
                cboDs[cboDs.Count - 1].IsSelected = true;

                // The remaining fixed rows are keyed by entry type names. In GetDataSet the
                // Indicator key also brings in evaluations, and the Report key also brings in
                // graphic views.
                cboDs.AddEmptyRow();
                cboDs.PutValue(cboDs.Count - 1, "Name", new AlfaCore.AlfaStrValue(AlfaViewEntry.Types.DataWorkbench.ToString(),
                    Tr.Translate(AlfaUIControlTexts.DataWorkbenchesSection.GetDescription())));
                cboDs.AddEmptyRow();
                cboDs.PutValue(cboDs.Count - 1, "Name", new AlfaCore.AlfaStrValue(AlfaViewEntry.Types.Indicator.ToString(),
                    Tr.Translate(AlfaUIControlTexts.IndicatorSection.GetDescription())));
                cboDs.AddEmptyRow();
                cboDs.PutValue(cboDs.Count - 1, "Name", new AlfaCore.AlfaStrValue(AlfaViewEntry.Types.Report.ToString(),
                    Tr.Translate(AlfaUIControlTexts.ReportsSection.GetDescription())));
                cboDs.AddEmptyRow();
                cboDs.PutValue(cboDs.Count - 1, "Name", new AlfaCore.AlfaStrValue(AlfaViewEntry.Types.PropertyGroup.ToString(),
                    Tr.Translate(AlfaUIControlTexts.PropGroupSection.GetDescription())));
                cboDs.AddEmptyRow();
                cboDs.PutValue(cboDs.Count - 1, "Name", new AlfaCore.AlfaStrValue(AlfaViewEntry.Types.View.ToString(),
                    Tr.Translate(AlfaUIControlTexts.ContentAreaSection.GetDescription())));
                cboDs.AddEmptyRow();
                cboDs.PutValue(cboDs.Count - 1, "Name", new AlfaCore.AlfaStrValue(AlfaViewEntry.Types.BusinessFunction.ToString(),
                    Tr.Translate(AlfaUIControlTexts.BusinessFunctionsSection.GetDescription())));
                cboDs.AddEmptyRow();
                cboDs.PutValue(cboDs.Count - 1, "Name", new AlfaCore.AlfaStrValue(AlfaViewEntry.Types.CategorizedVisualItem.ToString(),
                    Tr.Translate(AlfaUIControlTexts.CategorizedVisualItemsSection.GetDescription())));

                // Sections are added with the section name as their key, which is how GetDataSet
                // recognizes them.
                allContentRepoSections = GetContentRepoSections();

                if (allContentRepoSections.Count > 0)
                {
                    foreach (var section in allContentRepoSections)
                    {
                        cboDs.AddEmptyRow();
                        cboDs.PutValue(cboDs.Count - 1, "Name", new AlfaCore.AlfaStrValue(section,
                            Tr.Translate(section)));
                    }
                }
                // The sort runs once every fixed and section row is in place.
                cboDs.Sort();
                cboControl.DataSet = cboDs;
            }

            // The list control is expected to exist. Its definition is set up on each entry into
            // the view.
            GenericListDef listDef = (aView.FindControl(ContentAreaAddContentSubView.ListControlName) as AlfaControl).ControlDef as GenericListDef;
            SetupListDef(listDef);
        }

        private QuanoLix.AlfaStrArray GetContentRepoSections()
        {
            // Categories of the content repository use case in the categorized visual item scope.
            // They become extra combo rows and section filters.
            QuanoLix.AlfaStrArray catList = MMUseCaseManager.GetCategories(Cntx.ModelSource, MMUseCaseManager.UseCases.ContentRepository, MMUseCaseManager.Scopes.CategorizedVisualItem);

            return catList;
        }
        /// <summary>
        /// The list shows three columns: the picture, the name with Hint passed as its companion
        /// column, and the Selected switch. ItemType is created in the dataset but gets no column
        /// definition here. Search covers names only, reordering and select-all are off, and
        /// Selected is the drag column.
        /// </summary>
        private void SetupListDef(GenericListDef listDef)
        {
            listDef.ListOptions.CanToggleAllSelection = false;
            listDef.ListOptions.ShowColHeaders = false;
            listDef.ListOptions.CanReorder = false;
            listDef.ListOptions.SearchedColumns.Add(ColNames.ItemName);
            listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Text, ColNames.Picture, "", "", "", false);
            listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Text, ColNames.ItemName, "", "Hint", "", false);
            listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Boolean, ColNames.Selected, "", "", "", true);
            listDef.ListOptions.CanDragRowColName = ColNames.Selected;
        }

        #endregion OnEnterView

        /// <summary>
        /// Indicator filter whose rules are checked in order. The indicator must exist, must be
        /// marked for the content repository when bIsIndicatorContentRepository is set, must be
        /// global on a content area without a base class, must name a view, and that view must be a
        /// Widget or an Icon. E.g. a non-global indicator on a content area without a base object
        /// gives false even if every other rule holds.
        /// </summary>
        private bool CanAddIndicator(NamedTObject<IndicatorType> indicator, bool bIsClassBased_CA, bool bIsIndicatorContentRepository)
        {
            if (indicator == null || indicator.Object == null)
            {
                return false;
            }
            if (bIsIndicatorContentRepository && !indicator.Object.AddToContentRepository)
            {
                return false;
            }
            if (!bIsClassBased_CA && !indicator.Object.IsGlobal)
            {
                return false;
            }
            if (string.IsNullOrEmpty(indicator.Object.ViewName))
            {
                return false;
            }
            if (indicator.Object.ViewType != IndicatorType.Visualizaitons.Widget && indicator.Object.ViewType != IndicatorType.Visualizaitons.Icon)
            {
                return false;
            }

            return true;
        }

        private List<NamedTObject<EvaluationType>> EvaluationsToAdd(string ovClassName)
        {
            // Wraps each evaluation type under its own name for the list.
            IEnumerable<NamedTObject<EvaluationType>> getElementsToAdd(IEnumerable<EvaluationType> source) => source.Select(evt => new NamedTObject<EvaluationType>(evt.Name, evt));

            EvaluationManager em = new(Cntx);
            // Item2 of the parsed class name is its stereotype part. An empty class name means a
            // global content area.
            string stereotypeName = AlfaClass.ParseClassName(ovClassName).Item2;
            bool isGlobal = string.IsNullOrEmpty(ovClassName);

            // An evaluation qualifies when it is marked for the content repository and at least
            // one of its indicator types is shown as a Widget or an Icon.
            static bool isEligible(EvaluationType evt)
            {
                if (!evt.AddToContentRepository)
                    return false;

                return evt.IndicatorTypes.Cast<IndicatorType>().Any(indt => indt.ViewType == IndicatorType.Visualizaitons.Widget || indt.ViewType == IndicatorType.Visualizaitons.Icon);
            }

            IEnumerable<NamedTObject<EvaluationType>> listToRetrun;
            // Global areas, and class names that already carry a stereotype, are served by one
            // query. A global area also drops evaluations that are not themselves global.
            if (isGlobal || !string.IsNullOrEmpty(stereotypeName))
            {
                var evaluationsToAdd = em.GetAvailableIndicatorTypeObjects(ovClassName, evt => isEligible(evt));

                var list = new List<EvaluationType>();
                var enumeratedList = evaluationsToAdd.ToList();

                for (int i = 0; i < enumeratedList.Count; i++)
                {
                    if (isGlobal && !enumeratedList[i].IsGlobal)
                    {
                        continue;
                    }

                    list.Add(enumeratedList[i]);
                }

                listToRetrun = getElementsToAdd(list);
            }
            else
            {
                // Otherwise the class must exist; if it does not, an exception naming the class
                // goes to the caller.
                AlfaCore.AlfaClass ovClass = Cntx.ModelSource.FindClassByName(ovClassName);
                if (ovClass == null)
                {
                    throw new AlfaCore.AlfaCoreException(string.Format(Tr.Translate(
                    "Class '{0}' does not exist."), ovClassName));
                }

                AlfaStereotypeArray stereotypes = ovClass.Stereotypes;
                // Without stereotypes one query is enough. With stereotypes the query runs once
                // per stereotype name plus an empty name, and results are de-duplicated by
                // Reference.
                if (stereotypes.Count == 0)
                {
                    listToRetrun = getElementsToAdd(em.GetAvailableIndicatorTypeObjects(ovClassName, evt => isEligible(evt)));
                }
                else
                {
                    listToRetrun = getElementsToAdd(stereotypes.Cast<AlfaCore.AlfaStereotype>().Select(strt => strt.Name).Append(string.Empty)
                        .SelectMany(str => em.GetAvailableIndicatorTypeObjects(ovClassName, evt => isEligible(evt))).DistinctBy(el => el.Reference));
                }
            }
            // The repository flag is checked again on the final list, which is then sorted by name
            // for display.
            return listToRetrun.ToList().FindAll(item => item.Object.AddToContentRepository).OrderBy(el => el.Name).ToList();
        }

        /// <summary>
        /// A DataSet visualization gets the Default icon through an empty name, even though
        /// ListIconTypes has a DataSet entry. Other visualization types map by name, e.g. Card to
        /// the card icon, and names without a ListIconTypes member fall back to Default.
        /// </summary>
        private string GetPictureFromCurrentPerspective(AlfaCore.DataWorkbench.DataWorkbenchConfig.DataWorkbenchVisualizationTypes visualizationType)
        {
            if (visualizationType == AlfaCore.DataWorkbench.DataWorkbenchConfig.DataWorkbenchVisualizationTypes.DataSet)
            {
                return GetIcon("");
            }
            else
            {
                return GetIcon(visualizationType.ToString());
            }
        }

        /// <summary>
        /// An empty config gives the Default icon; otherwise the config's current visualization
        /// type picks the icon.
        /// </summary>
        public string GetConfigVisualizationPicture(string presObjConfig)
        {
            if (string.IsNullOrEmpty(presObjConfig))
            {
                return GetIcon("");
            }

            return GetPictureFromCurrentPerspective(AlfaCore.DataWorkbench.DataWorkbenchConfig.GetCurrentVisualizationType(presObjConfig));
        }

        /// <summary>
        /// Builds a sorted list of indicators, each named by its evaluation type and indicator
        /// joined with a slash: evaluation Risk and indicator Score give Risk/Score, the same form
        /// GetDataSet uses in its indicator keys. A null result from the evaluation manager yields
        /// an empty list, and each row's Tag is read as an IndicatorType.
        /// </summary>
        public static List<QuanoLix.NamedTObject<IndicatorType>> GetIndicators(AlfaCore.AlfaModelSource ms, bool bIsClassBased, string className, AlfaCore.EvaluationManager em)
        {
            List<NamedTObject<IndicatorType>> indicators = new List<NamedTObject<IndicatorType>>();

            var tmp = em.GetAvaliableIndicatorTypes(className, null);
            AlfaCore.AlfaDataSet dsResult = tmp == null ? new AlfaCore.AlfaDataSet() : tmp;

            foreach (AlfaCore.AlfaDataSetRow row in dsResult.Rows)
            {
                IndicatorType indicator = row.Tag as IndicatorType;

                NamedTObject<IndicatorType> item = new NamedTObject<IndicatorType>()
                {
                    Name = indicator.EvaluationType.Name + "/" + indicator.Name,
                    Object = indicator
                };

                indicators.Add(item);

            }

            // The sort uses the ordering NamedTObject defines.
            indicators.Sort();

            return indicators;
        }

        /// <summary>
        /// Decides whether a workbench's current visualization is Card by finding its usage. System
        /// items and entries without a config take the current user's main usage of the workbench
        /// definition; user configs are searched in contentPageEntries. A config starting with
        /// DataWorkbench_i_ that has no usage there gives false, as does any case where no usage is
        /// found.
        /// </summary>
        private bool IsDWBCardVisualization(string dwName, string configName, bool bIsSystemRepoItem)
        {
            ContRepoViewEntry dwUsage = null;
            if (bIsSystemRepoItem || string.IsNullOrEmpty(configName))
            {
                AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(dwName);
                if (dwDef != null)
                {
                    dwUsage = GetMainDataWorkbenchUsageCurrentUser(dwDef.Name, configName);
                }
            }
            else
            {
                dwUsage = contentPageEntries.Find(u => u.ConfigName == configName && u.Type == AlfaViewEntry.Types.DataWorkbench);
                // A prefixed config with no usage in the loaded entries ends the check with false.
                if (dwUsage == null && configName.StartsWith("DataWorkbench_i_"))
                {
                    return false;
                }
            }

            if (dwUsage != null)
            {
                if (AlfaCore.DataWorkbench.DataWorkbenchConfig.GetCurrentVisualizationType(dwUsage.PresObjConfig) == AlfaCore.DataWorkbench.DataWorkbenchConfig.DataWorkbenchVisualizationTypes.Card)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Makes the same decision as the overload above, but from an entry's own fields.
        /// Non-workbench entries and null give false. An entry with a config name that is not a
        /// system item is looked up only in contentPageEntries.
        /// </summary>
        private bool IsDWBCardVisualization(AlfaViewEntry subEntry)
        {
            if (subEntry == null)
            {
                return false;
            }
            ContRepoViewEntry dwUsage = null;
            if (subEntry.Type == AlfaViewEntry.Types.DataWorkbench)
            {
                if (!string.IsNullOrEmpty(subEntry.ConfigName))
                {
                    if (subEntry.IsSystemRepoItem)
                    {
                        if (subEntry.Type == AlfaViewEntry.Types.DataWorkbench)
                        {
                            AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(subEntry.Name);

                            if (dwDef != null)
                            {
                                dwUsage = GetMainDataWorkbenchUsageCurrentUser(dwDef.Name, subEntry.ConfigName);
                            }
                        }
                    }
                    else
                    {
                        dwUsage = contentPageEntries.Find(u => u.ConfigName == subEntry.ConfigName && u.Type == AlfaViewEntry.Types.DataWorkbench);
                        if (dwUsage == null && subEntry.ConfigName.StartsWith("DataWorkbench_i_"))
                        {
                            return false;
                        }
                    }
                }
                else if (subEntry.Type == AlfaViewEntry.Types.DataWorkbench)
                {
                    AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(subEntry.Name);

                    if (dwDef != null)
                    {
                        dwUsage = GetMainDataWorkbenchUsageCurrentUser(dwDef.Name, subEntry.ConfigName);
                    }
                }

                // The card test reads the current visualization from the usage's PresObjConfig,
                // not from the entry.
                if (dwUsage != null)
                {
                    if (AlfaCore.DataWorkbench.DataWorkbenchConfig.GetCurrentVisualizationType(dwUsage.PresObjConfig) == AlfaCore.DataWorkbench.DataWorkbenchConfig.DataWorkbenchVisualizationTypes.Card)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads a workbench config from XML and reports whether one of its perspectives is a card
        /// definition marked current. An empty string gives false without parsing.
        /// </summary>
        private bool IsCurrentPerpectiveCard(string dwbConfig)
        {
            if (string.IsNullOrEmpty(dwbConfig))
            {
                return false;
            }

            AlfaCore.DataWorkbench.DataWorkbenchConfig dwbConfigObj = new AlfaCore.DataWorkbench.DataWorkbenchConfig();
            dwbConfigObj.ReadXml(dwbConfig);

            if (dwbConfigObj != null && dwbConfigObj.Perspectives != null)
            {
                if (dwbConfigObj.Perspectives.Find(p => p is AlfaCore.DataWorkbench.DataWorkbenchCard.DataWorkbenchCardDef && p.IsCurrent) != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Category and access filter shared by the list sections. A workbench whose current
        /// visualization is Card is filtered as an Evaluation, so cards show under the Indicator
        /// category and not under DataWorkbench. Unsupported categorized visual items still pass
        /// when their section is selected. Supported entries then need no NoAccess class setting
        /// for this page, matching workspaces, passing visibility conditions and an existing
        /// metamodel object.
        /// </summary>
        private bool VisualizeCurrentEntry(AlfaViewEntry subEntry, List<AlfaViewEntry.Types> supportedTypes, List<string> repoSections)
        {
            AlfaViewEntry.Types subType = subEntry.Type;
            if (IsDWBCardVisualization(subEntry))
            {
                subType = AlfaViewEntry.Types.Evaluation;
            }

            // E.g. with only DataWorkbench selected, a card workbench arrives here as Evaluation
            // and is rejected.
            if (!supportedTypes.Contains(subType))
            {
                if (subEntry.Type == AlfaViewEntry.Types.CategorizedVisualItem)
                {
                    AlfaViewManager vm = Cntx.ModelSource.ViewManager;
                    QuanoLix.CategorizedVisualItem cvi = vm.GetCateorizedVisualItem(subEntry.Name);

                    // This path matters when a section is the selected category: typesToAdd is
                    // then empty, so only the section test can let an entry through.
                    return repoSections.Contains(cvi.ContentRepoSection);
                }

                return false;
            }

            #region check if entry is visible -  ClassContentSettings

            var classSettings = mainOv?.ClassSettings;
            // Class content settings are looked up by the current page name and the entry name.
            ClassContentItemSettings ccis = classSettings?.GetCAItemSettings(pageName, subEntry.Name);
            if (ccis != null && ccis.AccessRight == ViewAccessRight.NoAccess)
            {
                return false;
            }
            #endregion check if entry is visible - ClassContentSettings

            // Workspace, visibility and existence checks run in that order, and the first failure
            // decides.
            bool isEntryWorkspaceValid = Cntx.ModelSource.Solution.IsMatchWorkspaces(subEntry);
            if (!isEntryWorkspaceValid)
            {
                return false;
            }

            bool isVisibilityCondValid = CheckVisibilityConditions(subEntry);
            if (!isVisibilityCondValid)
            {
                return false;
            }

            return CheckMetaModelObjectExists(subEntry);
        }

        /// <summary>
        /// Memoized check of whether an entry may show. Graphic views excluded by the local view
        /// scheme or by the solution fail first; then the entry's execution conditions must hold;
        /// then the object view customization must not exclude it. An exception inside is logged
        /// and the entry counts as visible. The finally block stores the first result per key.
        /// </summary>
        private bool CheckVisibilityConditions(AlfaViewEntry anEntry)
        {
            bool visibilityConditionVerified = false;
            string key = string.Empty;
            try
            {
                try
                {
                    AlfaObjectView objectView = mainPo.View.ObjectView;
                    AlfaObjectViewDef caDef = objectView.ObjectViewDef;

                    // The key is built from the definition and the entry alone; the page is not
                    // passed in.
                    key = AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.GenerateSubEntryKeyForSubView(caDef, anEntry);
                    // A cached result is returned at once, so conditions are evaluated only once
                    // per key.
                    bool keyFound = visibilityConditionCheckedKeys.TryGetValue(key, out visibilityConditionVerified);
                    if (keyFound)
                    {
                        return visibilityConditionVerified;
                    }

                    AlfaViewScheme vs = mainPo.View.LocalViewScheme;

                    AlfaObjectViewCstm ovCstm = objectView.GetObjectViewCustomization(caDef.Name);

                    if (anEntry.Type == AlfaViewEntry.Types.GraphicView)
                    {
                        if (vs != null)
                        {
                            if (vs.IsViewExcluded(anEntry.Name))
                            {
                                visibilityConditionVerified = false;
                                return visibilityConditionVerified;
                            }
                        }

                        if (Cntx.ModelSource.Solution.IsViewExcluded(anEntry.Name))
                        {
                            visibilityConditionVerified = false;
                            return visibilityConditionVerified;
                        }
                    }

                    string errorLabel = string.Format(Tr.Translate("Object View {0} Entry {1}"), caDef.Name, anEntry.Name);
                    // A failed execution condition hides the entry; errorLabel names the view and
                    // entry for the condition evaluation.
                    if (!objectView.ExecutionConditions(anEntry.VisibilityConditions, errorLabel))
                    {
                        visibilityConditionVerified = false;
                        return visibilityConditionVerified; ;
                    }

                    AlfaViewEntryCstm viewEntryCstm = null;
                    if (ovCstm != null)
                    {
                        viewEntryCstm = ovCstm.Entries.Find(anEntry);
                    }
                    if (viewEntryCstm != null && viewEntryCstm.IsExcluded)
                    {
                        visibilityConditionVerified = false;
                        return visibilityConditionVerified; ;
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
                }

                // Reached both when every check passed and after a caught exception.
                visibilityConditionVerified = true;
                return visibilityConditionVerified;
            }
            finally
            {
                // The key is stored only if it is not already there, so the first result per key
                // is the one kept.
                if (!visibilityConditionCheckedKeys.ContainsKey(key))
                {
                    visibilityConditionCheckedKeys[key] = visibilityConditionVerified;
                }
            }
        }

        /// <summary>
        /// Confirms that the object behind an entry still exists. Workbenches, reports, graphic
        /// views, object views, business functions and property groups are looked up in their
        /// managers and must also match the solution's workspaces. Indicators and evaluations are
        /// looked up in the cached lists. Types without a case return true, and a logged exception,
        /// including one from a list that is still null, also gives true.
        /// </summary>
        public bool CheckMetaModelObjectExists(AlfaViewEntry subEntry)
        {
            if (subEntry == null)
            {
                return false;
            }

            try
            {
                AlfaViewEntry.Types type = subEntry.Type;
                switch (type)
                {
                    case AlfaViewEntry.Types.DataWorkbench:
                        {
                            AlfaCore.DataWorkbench.DataWorkbenchDef dataWorkbench = Cntx.ModelSource.DataWorkbenchManager.GetDataWorkbench(subEntry.Name);

                            if (dataWorkbench == null)
                            {
                                return false;
                            }

                            bool isWorkspaceValid = Cntx.ModelSource.Solution.IsMatchWorkspaces(dataWorkbench);
                            if (!isWorkspaceValid)
                            {
                                return false;
                            }

                            break;
                        }
                    case AlfaViewEntry.Types.Report:
                        {
                            AlfaCore.AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(subEntry.Name);

                            if (report == null)
                            {
                                return false;
                            }

                            bool isWorkspaceValid = Cntx.ModelSource.Solution.IsMatchWorkspaces(report);
                            if (!isWorkspaceValid)
                            {
                                return false;
                            }
                            break;
                        }

                    case AlfaViewEntry.Types.GraphicView:
                        {
                            AlfaViewDef graphicViewDef = Cntx.ModelSource.ViewManager.GetGraphicViewDef(subEntry.Name);

                            if (graphicViewDef == null)
                            {
                                return false;
                            }

                            bool isWorkspaceValid = Cntx.ModelSource.Solution.IsMatchWorkspaces(graphicViewDef);
                            if (!isWorkspaceValid)
                            {
                                return false;
                            }
                            break;
                        }

                    case AlfaViewEntry.Types.View:
                        {
                            AlfaObjectViewDef objectViewDef = Cntx.ModelSource.ViewManager.GetObjectViewDef(subEntry.Name);

                            if (objectViewDef == null)
                            {
                                return false;
                            }

                            bool isWorkspaceValid = Cntx.ModelSource.Solution.IsMatchWorkspaces(objectViewDef);
                            if (!isWorkspaceValid)
                            {
                                return false;
                            }
                            break;
                        }

                    case AlfaViewEntry.Types.BusinessFunction:
                        {
                            AlfaBFunction bFunctionDef = Cntx.ModelSource.ViewManager.GetBusinessFunctionDef(subEntry.Name);

                            if (bFunctionDef == null)
                            {
                                return false;
                            }

                            bool isWorkspaceValid = Cntx.ModelSource.Solution.IsMatchWorkspaces(bFunctionDef);
                            if (!isWorkspaceValid)
                            {
                                return false;
                            }

                            // Business functions restricted to admin profiles are hidden from
                            // non-admins, and so are functions with a graphic view item restricted
                            // to admins.
                            bool adminUser = Cntx.ModelSource.User.CurrentProfile.IsAdmin;
                            if (bFunctionDef.RestrictToAdminProfiles && !adminUser)
                            {
                                return false;
                            }



                            bool hasRestrictedToAdminProfilesViews = false;


                            // Items?.Count > i is false when Items is null, so a function without
                            // items skips the loop.
                            for (int i = 0; bFunctionDef.Items?.Count > i; i++)
                            {
                                try
                                {
                                    var item = bFunctionDef.Items[i];
                                    var viewLink = AlfaObjectDef.ParseViewLink(ref item);
                                    if (viewLink == AlfaViewType.GraphicView)
                                    {
                                        // Strips any remaining GraphicView: prefix to get the view
                                        // name. An error on one item is logged and the loop goes
                                        // on with the next.
                                        var reportName = item.Replace(viewLink.ToString() + ":", "");
                                        var reportDef = Cntx.ModelSource.ViewManager.Views.FindByName(reportName);
                                        if (reportDef != null && reportDef.RestrictToAdminProfiles && !adminUser)
                                        {
                                            hasRestrictedToAdminProfilesViews = true;
                                            break;
                                        }
                                    }

                                }
                                catch (Exception e)
                                {
                                    LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
                                }
                            };


                            if (hasRestrictedToAdminProfilesViews) { return false; }


                            break;
                        }
                    case AlfaViewEntry.Types.Indicator:
                        // Matched on invariant names, with Parameter holding the evaluation type,
                        // as SubmitControls sets it when adding an indicator.
                        NamedTObject<IndicatorType> indicator = allIndicators.Find(i => i.Object.NameInvariant == subEntry.Name && i.Object.EvaluationType.NameInvariant == subEntry.Parameter);
                        if (indicator == null)
                        {
                            return false;
                        }
                        break;
                    case AlfaViewEntry.Types.Evaluation:
                        // Evaluations are matched on the invariant name only.
                        NamedTObject<EvaluationType> evaluation = allEvaluationTypes.Find(i => i.Object.NameInvariant == subEntry.Name);
                        if (evaluation == null)
                        {
                            return false;
                        }
                        break;
                    case AlfaViewEntry.Types.PropertyGroup:
                        {
                            AlfaPropertyGroup propGroup = Cntx.ModelSource.ClassModelManager.PropertyGroups.Find(p => p.Name == subEntry.Name);

                            if (propGroup == null)
                            {
                                return false;
                            }

                            bool isWorkspaceValid = Cntx.ModelSource.Solution.IsMatchWorkspaces(propGroup);
                            if (!isWorkspaceValid)
                            {
                                return false;
                            }
                            break;
                        }
                    // Other types, such as categorized visual items, are not checked here and
                    // count as existing.
                    default:
                        break;
                }

            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
            }


            return true;
        }

        /// <summary>
        /// Filter for cockpit controls. A workbench control counts as Evaluation when the current
        /// user's usage shows a Card; otherwise the control's own type is checked against the
        /// selected types. The call in GetDataSet passes false and an empty config, so the usage
        /// comes from the current user's main usage of the workbench.
        /// </summary>
        private bool VisualizeCurrentCockpitEntry(object cockpitDefObject, AlfaViewEntry.Types aCockpitType, List<AlfaViewEntry.Types> supportedTypes, bool bIsSystemRepoItem)
        {
            AlfaViewEntry.Types subType = aCockpitType;
            AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = cockpitDefObject as AlfaCore.DataWorkbench.DataWorkbenchDef;
            if (dwDef != null && aCockpitType == AlfaViewEntry.Types.DataWorkbench)
            {
                if (IsDWBCardVisualization(dwDef.Name, "", bIsSystemRepoItem))
                {
                    subType = AlfaViewEntry.Types.Evaluation;
                }
            }

            if (!supportedTypes.Contains(subType))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Filters contentPageEntries to data workbench entries flagged IsParentRepItem (prototypes),
        /// or, with bPrototypes false, to those not flagged (usages).
        /// </summary>
        public List<ContRepoViewEntry> GetDwbEntries(bool bPrototypes)
        {
            List<ContRepoViewEntry> dwbEntries = new List<ContRepoViewEntry>();
            // Entries of other types are left out in both modes.
            for (int i = 0; i < this.contentPageEntries.Count; i++)
            {
                if (this.contentPageEntries[i].Type == AlfaViewEntry.Types.DataWorkbench)
                {
                    if (bPrototypes && contentPageEntries[i].IsParentRepItem)
                    {
                        dwbEntries.Add(contentPageEntries[i]);
                    }
                    else if (!bPrototypes && !contentPageEntries[i].IsParentRepItem)
                    {
                        dwbEntries.Add(contentPageEntries[i]);
                    }
                }
            }

            return dwbEntries;
        }

        /// <summary>
        /// Looks first in contentPageEntries for a workbench usage with this name and config that
        /// belongs to the current user, comparing the string form of the user reference. If none is
        /// found, it asks the configuration table from the last GetDataSet call.
        /// </summary>
        public ContRepoViewEntry GetMainDataWorkbenchUsageCurrentUser(string dwName, string configName)
        {
            ContRepoViewEntry dwUsage = contentPageEntries.Find(e => e.Type == AlfaViewEntry.Types.DataWorkbench && e.ConfigName == configName && e.Name == dwName && e.CurrentUser == Cntx.ModelSource.User.Reference.ToString());
            if (dwUsage == null)
            {
                dwUsage = ct.GetMainDataWorkbenchUsageCurrentUser(dwName, configName);
            }
            return dwUsage;
        }
        /// <summary>
        /// Finds the current user's usage of a base workbench in mainDwbEntries by name alone,
        /// whatever its config. It serves class system items that have no config name.
        /// </summary>
        public ContRepoViewEntry GetDwbUsageForBaseDwb(string dwName)
        {
            return mainDwbEntries.Find(e => e.Type == AlfaViewEntry.Types.DataWorkbench && e.Name == dwName && e.CurrentUser == Cntx.ModelSource.User.Reference.ToString());
        }

        /// <summary>
        /// Separates entries from the stored object view definition from ones added only at
        /// runtime. The page is found in the ViewManager's definition, after the view name prefix
        /// is stripped from the page name, and the entry is matched by type, name, config name and
        /// both repository flags. A missing definition or page, or an exception, gives false.
        /// </summary>
        private bool EntryDefinedInObjectViewDef(AlfaViewEntry entry, string caName, string pageName)
        {
            try
            {
                AlfaObjectViewDef objDef = Cntx.ModelSource.ViewManager.ObjectViews.FindByName(caName);
                if (objDef != null)
                {
                    if (pageName.StartsWith(caName + "_"))
                    {
                        pageName = pageName.Substring((caName + "_").Length);
                    }
                    var page = objDef.Entries.Find(pageName);
                    if (page != null)
                    {
                        var entryInDef = page.SubEntries.FindByNameAndConfigName(entry.Type, entry.Name, entry.ConfigName, entry.IsContentRepositoryItem, entry.IsSystemRepoItem).Item1;
                        return entryInDef != null;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
            }
            return false;
        }
        /// <summary>
        /// Builds the list for the selected page or cockpit in two parts. First come rows for what
        /// is already shown, switched on: runtime page sub-entries and cockpit controls. Then, for
        /// pages only, switched-off candidates are collected in a second dataset, sorted and
        /// appended: entries of the stored page, indicators, evaluations, workbench prototypes,
        /// repository configs and class system items. One key list, tmp, drops any item whose key
        /// was already seen.
        /// </summary>
        public AlfaCore.AlfaDataSet GetDataSet()
        {
            List<AlfaViewEntry.Types> typesToAdd = new List<AlfaViewEntry.Types>();
            List<string> sectionsToAddTo = new List<string>();
            if (cboControl != null && cboControl.DataSet != null && cboControl.DataSet.SelectedIndexes.Count > 0)
            {
                // The key of the selected combo row is its first value, compared below with type
                // names and section names.
                var selCategory = cboControl.DataSet[cboControl.DataSet.SelectedIndexes[0]].Values[0] as AlfaCore.AlfaStrValue;

                if (selCategory != null && selCategory.Defined())
                {
                    if (selCategory.Datum == AlfaViewEntry.Types.DataWorkbench.ToString())
                    {
                        typesToAdd.Add(AlfaViewEntry.Types.DataWorkbench);
                    }
                    else if (selCategory.Datum == AlfaViewEntry.Types.Indicator.ToString())
                    {
                        typesToAdd.Add(AlfaViewEntry.Types.Indicator);
                        typesToAdd.Add(AlfaViewEntry.Types.Evaluation);
                    }
                    else if (selCategory.Datum == AlfaViewEntry.Types.Report.ToString())
                    {
                        // The Report category also offers graphic views.
                        typesToAdd.Add(AlfaViewEntry.Types.Report);
                        typesToAdd.Add(AlfaViewEntry.Types.GraphicView);
                    }
                    else if (selCategory.Datum == AlfaViewEntry.Types.PropertyGroup.ToString())
                    {
                        typesToAdd.Add(AlfaViewEntry.Types.PropertyGroup);
                    }
                    else if (selCategory.Datum == AlfaViewEntry.Types.View.ToString())
                    {
                        typesToAdd.Add(AlfaViewEntry.Types.View);
                    }
                    else if (selCategory.Datum == AlfaViewEntry.Types.BusinessFunction.ToString())
                    {
                        typesToAdd.Add(AlfaViewEntry.Types.BusinessFunction);
                    }
                    else if (selCategory.Datum == AlfaViewEntry.Types.CategorizedVisualItem.ToString())
                    {
                        typesToAdd.Add(AlfaViewEntry.Types.CategorizedVisualItem);
                    }
                    else if(allContentRepoSections.Contains(selCategory.Datum))
                    {
                        // A section key leaves typesToAdd empty, so only categorized visual items
                        // of that section pass VisualizeCurrentEntry.
                        sectionsToAddTo.Add(selCategory.Datum);
                    }
                }
            }

            // No recognized key, or no combo selection, falls back to every type and every
            // section. The combo's initial RecentlyAdded row lands here unless a section shares
            // its name.
            if (typesToAdd.Count == 0 && sectionsToAddTo.Count == 0)
            {
                typesToAdd.Add(AlfaViewEntry.Types.DataWorkbench);
                typesToAdd.Add(AlfaViewEntry.Types.Report);
                typesToAdd.Add(AlfaViewEntry.Types.Indicator);
                typesToAdd.Add(AlfaViewEntry.Types.Evaluation);
                typesToAdd.Add(AlfaViewEntry.Types.GraphicView);
                typesToAdd.Add(AlfaViewEntry.Types.PropertyGroup);
                typesToAdd.Add(AlfaViewEntry.Types.View);
                typesToAdd.Add(AlfaViewEntry.Types.BusinessFunction);
                typesToAdd.Add(AlfaViewEntry.Types.CategorizedVisualItem);

                sectionsToAddTo.AddRange(allContentRepoSections);
            }
            var ds = new AlfaCore.AlfaDataSet();
            // The dataset comes from the context. Columns are added in this order, and their
            // indexes are read back for the column info below.
            ds = Cntx.CreateDataSet("", "");

            ds.AddColumn(ColNames.Picture, AlfaValueType.String, false);
            ds.AddColumn(ColNames.Selected, AlfaValueType.Boolean, false);
            ds.AddColumn(ColNames.ItemName, AlfaValueType.String, true);
            ds.AddColumn(ColNames.ItemType, AlfaValueType.String, false);
            ds.AddColumn(ColNames.Hint, AlfaValueType.String, false);

            int nameCol = ds.GetColIndex(ColNames.ItemName);
            int selectedCol = ds.GetColIndex(ColNames.Selected);
            int hintCol = ds.GetColIndex(ColNames.Hint);
            int pictureCol = ds.GetColIndex(ColNames.Picture);

            ds.Info = new AlfaCore.AlfaDataSetInfo();
            ds.Info.ShowRowNumbers = false;
            ds.Info.ShowSelectRowColumn = false;
            ds.Info.PersistClientSideState = false;
            ds.Info.CreateColInfo(Tr.TranslateMM("Item Type"), pictureCol);
            ds.Info.CreateColInfo(Tr.TranslateMM("Content Repository Item Name"), nameCol);
            ds.Info.CreateColInfo(Tr.TranslateMM("Hint"), hintCol);
            // The Selected column is shown as a switch labelled Visible.
            ds.Info.CreateColInfo(Tr.TranslateMM("Visible"), selectedCol).BooleanStyle = QuanoLix.CheckBoxStyle.Switch;

            AlfaObjectViewDef ovDef = mainPo.View.ObjectView.ObjectViewDef;
            AlfaViewEntry ovViewEntry = null;
            AlfaObjectCockpitDef caCockpitDef = null;

            AlfaButton selButton = mainPo.View.ObjectView.GetSelectedTabButton();
            if (selButton != null)
            {
                ObjectViewRuntimeTagOptions rtOptions = selButton.OvRuntimeOptions();
                ovViewEntry = rtOptions?.ViewEntry;
                caCockpitDef = rtOptions?.Cockpit;
            }
            bool bIsCockpit = caCockpitDef != null;
            // A tab with neither a cockpit nor a page gives a dataset with columns but no rows.
            if (caCockpitDef == null && (ovViewEntry == null || !ovViewEntry.IsPage))
            {
                return ds; // Empty dataset
            }

            // caDef is the stored definition from the ViewManager. entry is its page for the
            // selected tab, which can be null when the page exists only at runtime, and cockpitDef
            // is matched by the full button name.
            AlfaObjectViewDef caDef = Cntx.ModelSource.ViewManager.ObjectViews.FindByName(ovDef.Name);
            string selectedPageName = selButton.Name;
            if (selectedPageName.StartsWith(ovDef.Name + "_"))
            {
                selectedPageName = selectedPageName.Substring((ovDef.Name + "_").Length);
            }
            var entry = caDef.Entries.Find(AlfaViewEntry.Types.Page, selectedPageName);
            AlfaObjectCockpitDef cockpitDef = caDef.Cockpits.Find(c => c.Name == selButton.Name);

            // Running row counter shared by all sections, so every row gets its own Reference
            // number. Rows for indicators, evaluations and workbench prototypes use -1 as the
            // first Reference part; the others use 1.
            int entryRowCount = 0;

            // The table and both repository lists are reloaded on every call, so changes saved by
            // a submit appear on the next load.
            ct = new AlfaCore.ContentAreaRepository.ViewConfigurationTable(Cntx.ModelSource);

            contentPageEntries = ct.ReadInstantiatedRepositoryItems(Cntx.ModelSource.User.Reference);

            configEntries = ct.ReadRepositoryItemsForAddSubView(Cntx.ModelSource.User.Reference);
            contentPageEntries.AddRange(configEntries);

            // The split happens after the append, so workbench items from configEntries also land
            // in one of the two lists.
            dwPrototypes = GetDwbEntries(true);
            dwSubitemUsages = GetDwbEntries(false);

            if (userContentRepoItemsInExpand == null && entry != null)
            {
                // Only sub-entries with a config name contribute to the expanded-page lookup.
                QuanoLix.AlfaStrArray dwbConfigs = new QuanoLix.AlfaStrArray();
                for (int i = 0; i < entry.SubEntries.Count; i++)
                {
                    if (!string.IsNullOrEmpty(entry.SubEntries[i].ConfigName))
                    {
                        dwbConfigs.Add(entry.SubEntries[i].ConfigName);
                    }
                }

                userContentRepoItemsInExpand = ct.ReadUserContentRepoItemsExpandPage(dwbConfigs);
            }

            if (mainDwbEntries == null)
            {
                mainDwbEntries = ct.GetMainDataWorkbenchUsagesCurrentUser("", "");
            }

            AlfaObjectView objectView = mainPo.View.ObjectView;
            // For a class-based content area, the class name becomes the class and stereotype name
            // of the base object, and the distinct names of its parents feed CanShowEntry; e.g.
            // parents A, B, A give A and B. Without a base object the list stays empty.
            bool bHasBaseObject = !string.IsNullOrEmpty(objectView.ObjectViewDef.ClassName);
            string className = objectView.ObjectViewDef.ClassName;
            var underlyingClassNames = Array.Empty<string>();
            if (bHasBaseObject)
            {
                AlfaReference baseReference = objectView.BaseReference;
                className = Cntx.GetClassAndStereotypeName(baseReference);

                AlfaCore.AlfaClass cl = Cntx.FindClassById(baseReference.ClassId);
                if (cl != null)
                {
                    AlfaClassArray parents = new();
                    cl.GetAllParents(parents);
                    if (parents.Any())
                    {
                        underlyingClassNames = [.. parents.Select(cl => cl.Name).Distinct()];
                    }
                }
            }

            // Indicators and evaluations are loaded the first time their types are selected and
            // kept afterwards.
            if (typesToAdd.Contains(AlfaViewEntry.Types.Indicator) && allIndicators == null)
            {
                allIndicators = GetIndicators(Cntx.ModelSource, bHasBaseObject, className, em);
            }

            if (typesToAdd.Contains(AlfaViewEntry.Types.Evaluation) && allEvaluationTypes == null)
            {
                allEvaluationTypes = EvaluationsToAdd(className);
            }

            // Key list for dropping duplicates: the first source to add a key wins, so an item
            // already on the page is not offered again as a candidate.
            List<string> tmp = new List<string>();

            // For a cockpit tab, ovViewEntry?.SubEntries.Count is null and i < null is false, so
            // this loop is skipped.
            for (int i = 0; i < ovViewEntry?.SubEntries.Count; i++)
            {

                ContRepoViewEntry subEntry = new ContRepoViewEntry(ovViewEntry.SubEntries[i]);

                // Hidden entries are skipped here and may appear later as switched-off candidates
                // from the stored page.
                if (subEntry.DefaultVisibility == Visibility.Hidden)
                    continue; // This is hidden entry

                if (!VisualizeCurrentEntry(subEntry, typesToAdd, sectionsToAddTo))
                {
                    continue;
                }

                // Entries from the stored definition skip the class applicability test in
                // CanShowEntry; runtime-only entries must pass it.
                bool existedInObjectViewDef = EntryDefinedInObjectViewDef(subEntry, ovDef.Name, selButton.Name);

                if (!existedInObjectViewDef && !CanShowEntry(subEntry.Type, subEntry.Name, underlyingClassNames.ToList(), subEntry.PresObjConfig))
                {
                    continue;
                }

                string entryCaption = "";
                string entryName = subEntry.Name;
                string checkKey = "";
                string addedCaKey = "";

                // Indicator names take the evaluation/indicator form, so the fallback key becomes
                // e.g. Risk/ScoreIndicator. The indicator candidate loop builds keys the same way:
                // name plus Indicator.
                if (subEntry.Type == AlfaViewEntry.Types.Indicator)
                {
                    entryName = subEntry.Parameter + "/" + entryName;
                }

                ContRepoViewEntry dwUsage = null;
                bool dwNameReplacedWithSystemItem = false;
                // Workbench entries are handled in several cases. A system item takes the current
                // user's main usage. A user config stored in the definition must have a user item
                // in the expanded page, or the row is dropped, and its prototype supplies name,
                // caption and key. A user config not in the definition looks for a subitem usage,
                // and a DataWorkbench_i_ config without one is dropped. A workbench without a
                // config takes the main usage.
                if (subEntry.Type == AlfaViewEntry.Types.DataWorkbench)
                {
                    if (!string.IsNullOrEmpty(subEntry.ConfigName))
                    {
                        if (subEntry.IsSystemRepoItem)
                        {
                            entryName = subEntry.Name;

                            if (subEntry.Type == AlfaViewEntry.Types.DataWorkbench)
                            {
                                AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(subEntry.Name);

                                if (dwDef != null)
                                {
                                    dwUsage = GetMainDataWorkbenchUsageCurrentUser(dwDef.Name, subEntry.ConfigName);
                                    // PresObjConfig is replaced by the usage's, so the icon
                                    // reflects the user's current visualization. It becomes null
                                    // when no usage exists.
                                    subEntry.PresObjConfig = dwUsage?.PresObjConfig;
                                }
                            }
                        }
                        else
                        {
                            entryName = subEntry.ConfigName;
                            if (existedInObjectViewDef)
                            {
                                dwUsage = userContentRepoItemsInExpand?.Find(u => u.ConfigName == subEntry.ConfigName && u.Type == AlfaViewEntry.Types.DataWorkbench);
                                if (dwUsage == null)
                                {
                                    continue;
                                }
                                // The prototype is the repository entry the usage's ParentRepItem
                                // points to.
                                ContRepoViewEntry dwBPrototype = dwPrototypes.Find(u => u.ViewConfigRef == dwUsage.ParentRepItem);
                                if (dwBPrototype != null)
                                {
                                    entryName = dwBPrototype.ConfigName;
                                    entryCaption = dwBPrototype.Caption;
                                    dwNameReplacedWithSystemItem = true;
                                    subEntry.PresObjConfig = dwUsage?.PresObjConfig;

                                    // Prototype key in Name_Type_ConfigName form, e.g.
                                    // Dwb1_DataWorkbench_P1. The prototype loop builds the same
                                    // key, so the prototype is not offered as a candidate.
                                    checkKey = dwBPrototype.Name + "_" + dwBPrototype.Type.ToString() + "_" + dwBPrototype.ConfigName;
                                }
                                // The usage's own key is recorded too, so the same usage is not
                                // offered again by a later source.
                                addedCaKey = dwUsage.Name + "_" + dwUsage.Type.ToString() + "_" + dwUsage.ConfigName;
                            }
                            else
                            {
                                dwUsage = dwSubitemUsages.Find(u => u.ConfigName == subEntry.ConfigName);
                                if (dwUsage == null)
                                {
                                    if (subEntry.ConfigName.StartsWith("DataWorkbench_i_"))
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                    else if (subEntry.Type == AlfaViewEntry.Types.DataWorkbench)
                    {
                        AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(subEntry.Name);

                        if (dwDef != null)
                        {
                            dwUsage = GetMainDataWorkbenchUsageCurrentUser(dwDef.Name, subEntry.ConfigName);
                            subEntry.PresObjConfig = dwUsage?.PresObjConfig;
                        }
                    }
                }
                else if (subEntry.Type == AlfaViewEntry.Types.Report || subEntry.Type == AlfaViewEntry.Types.GraphicView)
                {
                    // Report or graphic view with a user config. When stored in the definition and
                    // the config name has an underscore after its first character, the key comes
                    // from the parent system config reached through the user item. Otherwise the
                    // key drops the text after the last underscore: report Sales with config
                    // Rep1_5 gives Sales_Report_Rep1. A config without any underscore leaves the
                    // key empty.
                    if (!string.IsNullOrEmpty(subEntry.ConfigName) && !subEntry.IsSystemRepoItem)
                    {
                        entryName = subEntry.ConfigName;
                        if (existedInObjectViewDef)
                        {
                            if (entryName.LastIndexOf("_") > 0)
                            {
                                ContRepoViewEntry contentItemConfig = userContentRepoItemsInExpand?.Find(u => u.ConfigName == subEntry.ConfigName && u.Type == subEntry.Type);
                                if (contentItemConfig != null && contentItemConfig.ParentRepItem?.IsEmpty == false)
                                {
                                    ContRepoViewEntry parentSystemItemConfig = configEntries.Find(u => u.ViewConfigRef == contentItemConfig.ParentRepItem);
                                    if (parentSystemItemConfig != null)
                                    {
                                        checkKey = subEntry.Name + "_" + subEntry.Type.ToString() + "_" + parentSystemItemConfig.ConfigName;
                                    }
                                    addedCaKey = contentItemConfig.Name + "_" + contentItemConfig.Type.ToString() + "_" + contentItemConfig.ConfigName;
                                }
                            }
                        }
                        else
                        {

                            int typeIdx = entryName.LastIndexOf("_");
                            string configNameWithoutType = "";
                            if (typeIdx >= 0)
                            {
                                configNameWithoutType = entryName.Substring(0, typeIdx);
                                checkKey = subEntry.Name + "_" + subEntry.Type.ToString() + "_" + configNameWithoutType;
                            }
                        }
                    }
                }

                // Captions taken from a prototype are kept; all other entries get their caption
                // from GetEntryCaption.
                if (!dwNameReplacedWithSystemItem)
                {
                    entryCaption = GetEntryCaption(subEntry, dwUsage);
                }

                // Repository indicators are shown only while CanAddIndicator still accepts them,
                // and repository evaluations only while they are in the cached evaluation list.
                if (subEntry.Type == AlfaViewEntry.Types.Indicator && subEntry.IsContentRepositoryItem)
                {
                    NamedTObject<IndicatorType> indicator = allIndicators.Find(i => i.Object.Name == subEntry.Name && i.Object.EvaluationType.Name == subEntry.Parameter);
                    if (!CanAddIndicator(indicator, bHasBaseObject, true))
                    {
                        continue;
                    }
                }

                if (subEntry.Type == AlfaViewEntry.Types.Evaluation && subEntry.IsContentRepositoryItem)
                {
                    NamedTObject<EvaluationType> evtype = allEvaluationTypes.Find(i => i.Object.NameInvariant == subEntry.Name);
                    if (evtype == null)
                        continue;
                }

                // The fallback key is name plus type; report R1 without config gives R1Report.
                if (string.IsNullOrEmpty(checkKey))
                {
                    checkKey = entryName + subEntry.Type.ToString();
                }

                bool bAdded = false;
                var ent = tmp.Find(c => c.Equals(checkKey));
                if (ent != null)
                {
                    bAdded = true;
                }

                // addedCaKey is recorded even when this row turns out to be a duplicate.
                if (!string.IsNullOrEmpty(addedCaKey))
                {
                    tmp.Add(addedCaKey);
                }

                if (!bAdded)
                {
                    tmp.Add(checkKey);
                    ds.AddEmptyRow();
                    string picture = GetEntryIcon(subEntry, subEntry.PresObjConfig);

                    string hint = "";
                    // A row whose name came from a prototype takes the usage's description as its
                    // hint. Other rows take the entry's description or their definition's.
                    if (dwUsage == null || !dwNameReplacedWithSystemItem)
                    {
                        hint = GetHintFromSystemContentRepoItem(Cntx.ModelSource, subEntry, allIndicators);
                    }
                    else
                    {
                        hint = dwUsage.Description;
                    }
                    ds.PutValue(ds.Count - 1, ColNames.Picture, QuanoLix.GenericListDef.ListOptionsDef.CreateImageDefinitionString(picture, "", ""));
                    ds.PutValue(ds.Count - 1, ColNames.ItemName, entryCaption);
                    // Shown entries start switched on; switching one off removes it on submit.
                    ds.PutValue(ds.Count - 1, ColNames.Selected, true);
                    ds.PutValue(ds.Count - 1, ColNames.Hint, hint);
                    ds[ds.Count - 1].Reference = new QuanoLix.AlfaReference(1, entryRowCount++, 0);
                    // SubmitControls reads this Tag back and finds the matching page entry by
                    // name, type and config name.
                    ds[ds.Count - 1].Tag = subEntry;

                }
                else
                {
                    continue;
                }

            }

            if (cockpitDef != null)
            {
                // Anchor controls are indexed by Source, so entryCaption below can prefer the
                // anchor's caption over the control's. When several anchors share a Source, the
                // last one wins.
                Dictionary<string, AlfaControlDef> staticAnchors = new Dictionary<string, AlfaControlDef>();
                foreach (var staticAnchor in cockpitDef?.ViewDef.GetAllControls().Cast<AlfaControlDef>().Where(c => c.Type == "StaticText" && c.SubType == "Anchor"))
                {
                    if (!string.IsNullOrEmpty(staticAnchor.Source))
                    {
                        staticAnchors[staticAnchor.Source] = staticAnchor;
                    }
                }

                var allControlDefs = cockpitDef?.ViewDef.GetAllControls().Cast<AlfaControlDef>().Where(c => c.Type == "Presentation" && c.SubType == "View").ToArray();
                foreach (AlfaControlDef cockpitCtrlDef in allControlDefs)
                {
                    string ref1 = cockpitCtrlDef.Source;
                    AlfaControlDef anchor = (staticAnchors.ContainsKey(cockpitCtrlDef.Source)) ? staticAnchors[cockpitCtrlDef.Source] : null;
                    string entryCaption = (anchor != null) ? anchor.Caption : cockpitCtrlDef.Caption;
                    AlfaViewDef presObjViewDef = null;
                    AlfaViewEntry.Types entryType = AlfaViewEntry.Types.Page;
                    object entryCockpitDef = null;

                    string picture = GetIcon("");

                    // ParseViewLink returns the link's view type and updates ref1 by reference.
                    // ref1 is then the name used for the lookups below.
                    AlfaViewType embeddedViewType = AlfaObjectDef.ParseViewLink(ref ref1);
                    switch (embeddedViewType)
                    {
                        case AlfaViewType.GraphicView:
                            presObjViewDef = Cntx.ModelSource.ViewManager.GetGraphicViewDef(ref1);
                            entryCockpitDef = presObjViewDef;
                            entryType = AlfaViewEntry.Types.GraphicView;
                            picture = GetIcon(AlfaViewType.GraphicView.ToString());
                            break;
                        case AlfaViewType.Widget:
                            QuanoLix.Widgets.AlfaWidget widgetDef = Cntx.ModelSource.ViewManager.GetWidgetDef(ref1);
                            if (widgetDef != null && widgetDef.ViewDef != null)
                            {
                                entryCockpitDef = presObjViewDef;
                                entryType = AlfaViewEntry.Types.Page;
                            }
                            break;
                        // A missing, inactive or offline-run report gets an error view named
                        // error_view_def whose static text comes from GetReportErrorText, and
                        // entryCockpitDef stays null. An active online report gets a temporary
                        // view built from the report.
                        case AlfaViewType.Report:
                            AlfaCore.AlfaReport reportDef = Cntx.ModelSource.ReportManager.GetReport(ref1);
                            if (reportDef == null || reportDef.State != AlfaCore.AlfaReport.States.Active || reportDef.ExecuteOffline)
                            {
                                if (string.IsNullOrEmpty(entryCaption))
                                {
                                    // Without a caption from the anchor or the control, the
                                    // report's own caption is used, or a fixed error label.
                                    entryCaption = reportDef != null && !string.IsNullOrEmpty(reportDef.Caption) ? reportDef.Caption : Tr.Translate("Report Error");
                                }
                                presObjViewDef = new AlfaViewDef();
                                presObjViewDef.Name = "error_view_def";
                                presObjViewDef.Caption = Tr.Translate("Report Error");

                                var staticTxt = new AlfaControlDef();
                                presObjViewDef.Controls.Add(staticTxt);
                                staticTxt.Type = "StaticText";
                                staticTxt.Left = 20;
                                staticTxt.Top = 20;
                                staticTxt.Caption = AlfaCore.AlfaReport.GetReportErrorText(reportDef, false);
                            }
                            else
                            {
                                presObjViewDef = reportDef.CreateTmpView(Cntx.ModelSource);
                                entryCockpitDef = reportDef;
                            }
                            entryType = AlfaViewEntry.Types.Report;
                            picture = GetIcon(AlfaViewType.Report.ToString());
                            break;
                        case AlfaViewType.DataWorkbench:
                            AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = Cntx.ModelSource.DataWorkbenchManager.GetDataWorkbench(ref1);
                            // The workbench view definition is built by an embedded
                            // AlfaDataWorkbench object and is used only when the result is an
                            // AlfaViewDef.
                            object embeddedAlfaContext = new PrideRen.DataWorkbench.AlfaDataWorkbench(Cntx.ModelSource, dwDef, true).CreateViewDef();
                            presObjViewDef = embeddedAlfaContext as AlfaViewDef;
                            entryCockpitDef = dwDef;
                            entryType = AlfaViewEntry.Types.DataWorkbench;
                            picture = GetIcon(AlfaViewType.DataWorkbench.ToString());
                            break;
                        case AlfaViewType.GraphicalActivityChart: // link
                            break;
                        case AlfaViewType.SourceCodeView:
                            break;
                    }

                    // Only the graphic view, report and workbench cases assign presObjViewDef, so
                    // only those links can produce rows.
                    if (presObjViewDef != null)
                    {
                        // Card workbenches are filtered as Evaluation here as well, using the same
                        // selected types as page entries.
                        if (!VisualizeCurrentCockpitEntry(entryCockpitDef, entryType, typesToAdd, false))
                        {
                            continue;
                        }

                        if (!CanShowEntry(entryType, presObjViewDef.Name, underlyingClassNames.ToList(), null))
                        {
                            continue;
                        }

                        // The ItemName value is the view definition's caption, kept in entryIcon.
                        string entryIcon = Tr.TranslateMM(presObjViewDef.Caption);
                        string entryName = presObjViewDef.Name;

                        // Cockpit keys are name plus type, checked against the same list as page
                        // rows.
                        string entryKey = entryName + entryType.ToString();
                        if (!tmp.Contains(entryKey))
                        {
                            tmp.Add(entryKey);

                            ds.AddEmptyRow();
                            string hint = Tr.Translate(presObjViewDef.Comment);
                            ds.PutValue(ds.Count - 1, ColNames.Picture, QuanoLix.GenericListDef.ListOptionsDef.CreateImageDefinitionString(picture, "", ""));
                            ds.PutValue(ds.Count - 1, ColNames.ItemName, entryIcon);
                            ds.PutValue(ds.Count - 1, ColNames.Selected, true);
                            ds.PutValue(ds.Count - 1, ColNames.Hint, hint);
                            ds[ds.Count - 1].Reference = new QuanoLix.AlfaReference(1, entryRowCount++, 0);
                            // SubmitCockpitControls finds the control to remove through this Tag.
                            ds[ds.Count - 1].Tag = cockpitCtrlDef;
                        }
                    }
                }
            }

            // Candidates are gathered only for pages. itemsDs1 takes the columns of ds but none of
            // its rows; it is sorted and appended at the end, so shown items stay first.
            if (!bIsCockpit)
            {
                AlfaCore.AlfaDataSet itemsDs1 = new AlfaCore.AlfaDataSet();
                itemsDs1.CopyFrom(ds);
                itemsDs1.Rows.Clear();
                if (entry != null)
                {
                    AlfaObjectViewCstm ovCstm = objectView.GetObjectViewCustomization(objectView.ObjectViewDef.Name);

                    AlfaViewEntryCstm viewEntryCstm = null;
                    if (ovCstm != null)
                    {
                        viewEntryCstm = ovCstm.Entries.Find(entry);
                    }

                    // Visible entries of the stored page, with the view's customization applied.
                    // Each goes through the same filters and naming steps as the shown entries
                    // above.
                    var page = objectView.GetVisibleEntries(entry.SubEntries, "Page", viewEntryCstm, entry.Name, false);

                    for (int i = 0; i < page.Count; i++)
                    {
                        ContRepoViewEntry subEntry = new ContRepoViewEntry(page[i]);
                        if (!VisualizeCurrentEntry(subEntry, typesToAdd, sectionsToAddTo))
                        {
                            continue;
                        }

                        bool existedInObjectViewDef = EntryDefinedInObjectViewDef(subEntry, objectView.ObjectViewDef.Name, entry.Name);

                        if (!existedInObjectViewDef && !CanShowEntry(subEntry.Type, subEntry.Name, underlyingClassNames.ToList(), subEntry.PresObjConfig))
                        {
                            continue;
                        }

                        string entryCaption = "";
                        string entryName = subEntry.Name;
                        string checkKey = "";
                        string addedCaKey = "";

                        if (subEntry.Type == AlfaViewEntry.Types.Indicator)
                        {
                            entryName = subEntry.Parameter + "/" + entryName;
                        }

                        ContRepoViewEntry dwUsage = null;
                        bool dwNameReplacedWithSystemItem = false;
                        if (subEntry.Type == AlfaViewEntry.Types.DataWorkbench)
                        {
                            if (!string.IsNullOrEmpty(subEntry.ConfigName))
                            {
                                if (subEntry.IsSystemRepoItem)
                                {
                                    entryName = subEntry.Name;

                                    if (subEntry.Type == AlfaViewEntry.Types.DataWorkbench)
                                    {
                                        AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(subEntry.Name);

                                        if (dwDef != null)
                                        {
                                            dwUsage = GetMainDataWorkbenchUsageCurrentUser(dwDef.Name, subEntry.ConfigName);
                                        }
                                    }
                                }
                                else
                                {
                                    entryName = subEntry.ConfigName;
                                    if (existedInObjectViewDef)
                                    {
                                        var dwUsageTmp = userContentRepoItemsInExpand?.Find(u => u.ConfigName == subEntry.ConfigName && u.Type == AlfaViewEntry.Types.DataWorkbench);
                                        dwUsage = dwUsageTmp;
                                        if (dwUsage == null)
                                        {
                                            continue;
                                        }
                                        ContRepoViewEntry dwBPrototype = dwPrototypes.Find(u => u.ViewConfigRef == dwUsageTmp.ParentRepItem);
                                        if (dwBPrototype != null)
                                        {
                                            entryName = dwBPrototype.ConfigName;
                                            entryCaption = dwBPrototype.Caption;
                                            dwNameReplacedWithSystemItem = true;
                                            subEntry.PresObjConfig = dwUsageTmp.PresObjConfig;

                                            checkKey = dwBPrototype.Name + "_" + dwBPrototype.Type.ToString() + "_" + dwBPrototype.ConfigName;
                                        }
                                        addedCaKey = dwUsage.Name + "_" + dwUsage.Type.ToString() + "_" + dwUsage.ConfigName;
                                    }
                                    else
                                    {
                                        dwUsage = dwSubitemUsages.Find(u => u.ConfigName == subEntry.ConfigName);

                                        if (dwUsage == null)
                                        {
                                            if (subEntry.ConfigName.StartsWith("DataWorkbench_i_"))
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (subEntry.Type == AlfaViewEntry.Types.DataWorkbench)
                            {
                                AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(subEntry.Name);

                                if (dwDef != null)
                                {
                                    dwUsage = GetMainDataWorkbenchUsageCurrentUser(dwDef.Name, subEntry.ConfigName);
                                }
                            }
                        }
                        else if (subEntry.Type == AlfaViewEntry.Types.Report || subEntry.Type == AlfaViewEntry.Types.GraphicView)
                        {
                            if (!string.IsNullOrEmpty(subEntry.ConfigName) && !subEntry.IsSystemRepoItem)
                            {
                                entryName = subEntry.ConfigName;
                                if (existedInObjectViewDef)
                                {
                                    if (entryName.LastIndexOf("_") > 0)
                                    {
                                        ContRepoViewEntry contentItemConfig = userContentRepoItemsInExpand?.Find(u => u.ConfigName == subEntry.ConfigName && u.Type == subEntry.Type);
                                        if (contentItemConfig != null && contentItemConfig.ParentRepItem?.IsEmpty == false)
                                        {
                                            ContRepoViewEntry parentSystemItemConfig = configEntries.Find(u => u.ViewConfigRef == contentItemConfig.ParentRepItem);
                                            if (parentSystemItemConfig != null)
                                            {
                                                checkKey = subEntry.Name + "_" + subEntry.Type.ToString() + "_" + parentSystemItemConfig.ConfigName;
                                            }
                                            addedCaKey = contentItemConfig.Name + "_" + contentItemConfig.Type.ToString() + "_" + contentItemConfig.ConfigName;
                                        }
                                    }
                                }
                                else
                                {
                                    int typeIdx = entryName.LastIndexOf("_");
                                    string configNameWithoutType = "";
                                    if (typeIdx >= 0)
                                    {
                                        configNameWithoutType = entryName.Substring(0, typeIdx);
                                        checkKey = subEntry.Name + "_" + subEntry.Type.ToString() + "_" + configNameWithoutType;
                                    }
                                }
                            }
                        }

                        if (!dwNameReplacedWithSystemItem)
                        {
                            entryCaption = GetEntryCaption(subEntry, dwUsage);
                        }

                        if (subEntry.Type == AlfaViewEntry.Types.Indicator && subEntry.IsContentRepositoryItem)
                        {
                            NamedTObject<IndicatorType> indicator = allIndicators.Find(i => i.Object.Name == subEntry.Name && i.Object.EvaluationType.Name == subEntry.Parameter);
                            if (!CanAddIndicator(indicator, bHasBaseObject, true))
                            {
                                continue;
                            }
                        }

                        if (subEntry.Type == AlfaViewEntry.Types.Evaluation && subEntry.IsContentRepositoryItem)
                        {
                            NamedTObject<EvaluationType> evtype = allEvaluationTypes.Find(i => i.Object.NameInvariant == subEntry.Name);
                            if (evtype == null)
                                continue;
                        }

                        if (string.IsNullOrEmpty(checkKey))
                        {
                            checkKey = entryName + subEntry.Type.ToString();
                        }

                        // Anything whose key is already recorded, for example by a shown entry, is
                        // skipped.
                        if (tmp.Contains(checkKey))
                        {
                            continue;
                        }

                        if (!string.IsNullOrEmpty(addedCaKey))
                        {
                            tmp.Add(addedCaKey);
                        }

                        // The runtime page is searched for the same entry. If it exists there with
                        // Undefined visibility it is already shown and not offered; runtime
                        // entries marked Hidden stay as candidates.
                        AlfaViewEntry currEntryCst = null;
                        if (subEntry.Type == AlfaViewEntry.Types.Indicator || subEntry.Type == AlfaViewEntry.Types.Evaluation)
                        {
                            currEntryCst = ovViewEntry.SubEntries.FindByNameAndParameter(subEntry.Type, subEntry.Name, subEntry.Parameter, subEntry.IsContentRepositoryItem, subEntry.IsSystemRepoItem).Item1;
                        }
                        else
                        {
                            currEntryCst = ovViewEntry.SubEntries.FindByNameAndConfigName(subEntry.Type, subEntry.Name, subEntry.ConfigName, subEntry.IsContentRepositoryItem, subEntry.IsSystemRepoItem).Item1;
                        }

                        if (currEntryCst != null && currEntryCst.DefaultVisibility == QuanoLix.Visibility.Undefined)
                        {
                            continue;
                        }

                        tmp.Add(checkKey);

                        itemsDs1.AddEmptyRow();
                        string picture = GetEntryIcon(subEntry, subEntry.PresObjConfig);

                        string hint = "";
                        if (dwUsage == null || !dwNameReplacedWithSystemItem)
                        {
                            hint = GetHintFromSystemContentRepoItem(Cntx.ModelSource, subEntry, allIndicators);
                        }
                        else
                        {
                            hint = dwUsage.Description;
                        }
                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.Picture, QuanoLix.GenericListDef.ListOptionsDef.CreateImageDefinitionString(picture, "", ""));
                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.ItemName, entryCaption);
                        // Candidates start switched off; switching one on adds or unhides it on
                        // submit.
                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.Selected, false);
                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.Hint, hint);
                        itemsDs1[itemsDs1.Count - 1].Reference = new QuanoLix.AlfaReference(1, entryRowCount++, 0);
                        itemsDs1[itemsDs1.Count - 1].Tag = subEntry;
                    }
                }

                if (typesToAdd.Contains(AlfaViewEntry.Types.Indicator))
                {
                    // allIndicators was loaded above, because the Indicator type is selected.
                    for (int i = 0; i < allIndicators.Count; i++)
                    {
                        NamedTObject<IndicatorType> indicator = allIndicators[i];
                        if (!CanAddIndicator(indicator, bHasBaseObject, true))
                        {
                            continue;
                        }
                        // The key is name plus Indicator, e.g. Risk/ScoreIndicator, checked
                        // against the keys from shown rows.
                        if (tmp.Contains(indicator.Name + AlfaViewEntry.Types.Indicator.ToString()))
                        {
                            continue;
                        }
                        tmp.Add(indicator.Name + AlfaViewEntry.Types.Indicator.ToString());
                        itemsDs1.AddEmptyRow();
                        string name = indicator.Name;
                        string picture = GetIcon(AlfaViewEntry.Types.Indicator.ToString());
                        string hint = indicator.Object.Comments;
                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.Picture, QuanoLix.GenericListDef.ListOptionsDef.CreateImageDefinitionString(picture, "", ""));
                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.ItemName, name);
                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.Hint, hint);
                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.Selected, false);
                        itemsDs1[itemsDs1.Count - 1].Reference = new QuanoLix.AlfaReference(-1, entryRowCount++, 0);
                        itemsDs1[itemsDs1.Count - 1].Tag = indicator;
                    }
                }

                if (typesToAdd.Contains(AlfaViewEntry.Types.Evaluation))
                {
                    // Evaluations need no further check here, since EvaluationsToAdd already
                    // filtered them.
                    for (int i = 0; i < allEvaluationTypes.Count; i++)
                    {
                        NamedTObject<EvaluationType> evType = allEvaluationTypes[i];
                        if (evType != null)
                        {
                            if (tmp.Contains(evType.Name + AlfaViewEntry.Types.Evaluation.ToString()))
                            {
                                continue;
                            }
                            tmp.Add(evType.Name + AlfaViewEntry.Types.Evaluation.ToString());
                            itemsDs1.AddEmptyRow();
                            string name = evType.Name;
                            string picture = GetIcon(AlfaViewEntry.Types.Evaluation.ToString());
                            string hint = evType.Object.Comments;

                            itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.Picture, QuanoLix.GenericListDef.ListOptionsDef.CreateImageDefinitionString(picture, "", ""));
                            itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.ItemName, name);
                            itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.Hint, hint);
                            itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.Selected, false);
                            itemsDs1[itemsDs1.Count - 1].Reference = new QuanoLix.AlfaReference(-1, entryRowCount++, 0);
                            itemsDs1[itemsDs1.Count - 1].Tag = evType;
                        }
                    }
                }

                #region DWB

                if (typesToAdd.Contains(AlfaViewEntry.Types.DataWorkbench) || typesToAdd.Contains(AlfaViewEntry.Types.Evaluation))
                {
                    // A selected Evaluation means card workbenches are wanted; a selected
                    // DataWorkbench means non-card ones. The Indicator category holds Indicator
                    // and Evaluation, so only cards pass; DataWorkbench alone lets only non-cards
                    // pass; the default lets both pass.
                    bool addDwbCards = typesToAdd.Contains(AlfaViewEntry.Types.Evaluation);
                    bool addAllDwbs = typesToAdd.Contains(AlfaViewEntry.Types.DataWorkbench);

                    for (int i = 0; i < dwPrototypes.Count; i++)
                    {
                        ContRepoViewEntry dwUsage = dwPrototypes[i];
                        // Prototypes whose workbench no longer exists, or fails the workspace
                        // check, are skipped.
                        if (!CheckMetaModelObjectExists(dwUsage))
                        {
                            continue;
                        }

                        AlfaViewEntry.Types astype = AlfaViewEntry.Types.DataWorkbench;
                        var (lbaseObjDWB, baseObjMatch) = isBaseObjectDWB(dwUsage);
                        // Without a base object, a prototype using a BASE parameter that does not
                        // match is skipped, and so is one without config whose workbench already
                        // sits on the runtime page. With a base object, the workbench must use
                        // BASE and its config's base class must equal the base object's class and
                        // stereotype name.
                        if (!bHasBaseObject)
                        {
                            if (lbaseObjDWB && !baseObjMatch)
                            {
                                continue;
                            }
                            else
                            {
                                // Workbench definitions are read from the database only when none
                                // are loaded yet.
                                if (Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.Count == 0)
                                {
                                    Cntx.ModelSource.DataWorkbenchManager.ReadFromDatabase();
                                }
                                AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(dwUsage.Name);

                                if (dwDef != null && string.IsNullOrEmpty(dwUsage.ConfigName) && ovViewEntry.SubEntries.Find(e => e.Type == astype && e.Name == dwDef.Name) != null)
                                {
                                    continue;
                                }
                            }
                        }
                        else if (!lbaseObjDWB || !baseObjMatch)
                        {
                            continue;
                        }

                        if (!addDwbCards && AlfaCore.DataWorkbench.DataWorkbenchConfig.GetCurrentVisualizationType(dwUsage.PresObjConfig) == AlfaCore.DataWorkbench.DataWorkbenchConfig.DataWorkbenchVisualizationTypes.Card)
                        {
                            continue;
                        }
                        if (!addAllDwbs && AlfaCore.DataWorkbench.DataWorkbenchConfig.GetCurrentVisualizationType(dwUsage.PresObjConfig) != AlfaCore.DataWorkbench.DataWorkbenchConfig.DataWorkbenchVisualizationTypes.Card)
                        {
                            continue;
                        }

                        // Same Name_Type_ConfigName form as the prototype keys of shown workbench
                        // entries.
                        string checkKey = dwUsage.Name + "_" + dwUsage.Type.ToString() + "_" + dwUsage.ConfigName;
                        if (tmp.Contains(checkKey))
                        {
                            continue;
                        }
                        tmp.Add(checkKey);
                        itemsDs1.AddEmptyRow();
                        string picture = GetConfigVisualizationPicture(dwUsage.PresObjConfig);
                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.Picture, QuanoLix.GenericListDef.ListOptionsDef.CreateImageDefinitionString(picture, "", ""));
                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.ItemName, dwUsage.Caption);
                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.Hint, dwUsage.Description);
                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.Selected, false);
                        itemsDs1[itemsDs1.Count - 1].Reference = new QuanoLix.AlfaReference(-1, entryRowCount++, 0);
                        itemsDs1[itemsDs1.Count - 1].Tag = dwUsage;
                    }
                }

                #endregion DWB

                #region Rest

                // Every category the combo can produce passes this test, because each selection
                // branch adds at least one of these types or a section.
                if (typesToAdd.Contains(AlfaViewEntry.Types.BusinessFunction) ||
                    typesToAdd.Contains(AlfaViewEntry.Types.View) ||
                    typesToAdd.Contains(AlfaViewEntry.Types.PropertyGroup) ||
                    typesToAdd.Contains(AlfaViewEntry.Types.DataWorkbench) ||
                    typesToAdd.Contains(AlfaViewEntry.Types.Evaluation) ||
                    typesToAdd.Contains(AlfaViewEntry.Types.Report) ||
                    typesToAdd.Contains(AlfaViewEntry.Types.GraphicView) ||
                    typesToAdd.Contains(AlfaViewEntry.Types.CategorizedVisualItem) ||
                    sectionsToAddTo.Count > 0)
                {
                    bool hasCardsInSelection = typesToAdd.Contains(AlfaViewEntry.Types.Evaluation);
                    // Only cards are wanted when Evaluation is selected without DataWorkbench,
                    // Report or GraphicView, which is the case for the Indicator category.
                    bool onlyCardsInSelection = hasCardsInSelection && !typesToAdd.Contains(AlfaViewEntry.Types.DataWorkbench) && !typesToAdd.Contains(AlfaViewEntry.Types.Report) && !typesToAdd.Contains(AlfaViewEntry.Types.GraphicView);
                    // Class settings are read for the base object's class and stereotype name, or
                    // for the global settings name when the content area has no base class.
                    string objClassName = ovDef.ClassName;
                    if (!bHasBaseObject)
                    {
                        objClassName = "ALFA_GLOBAL_CLASS_SETTINGS";
                    }
                    else
                    {
                        AlfaReference baseReference = mainOv.BaseReference;
                        if (!AlfaReference.IsNullOrEmpty(baseReference))
                        {
                            objClassName = Cntx.GetClassAndStereotypeName(baseReference);
                        }
                    }

                    // Repository configs other than workbenches are offered here after the same
                    // filters, keyed Name_Type_ConfigName; workbenches come from the prototype
                    // loop. A missing caption falls back to GetEntryCaption.
                    foreach (ContRepoViewEntry contentItemConfig in configEntries)
                    {
                        if (contentItemConfig.Type == AlfaViewEntry.Types.DataWorkbench) continue;

                        if (!VisualizeCurrentEntry(contentItemConfig, typesToAdd, sectionsToAddTo))
                        {
                            continue;
                        }
                        if (!CanShowEntry(contentItemConfig.Type, contentItemConfig.Name, underlyingClassNames.ToList(), contentItemConfig.PresObjConfig))
                        {
                            continue;
                        }
                        string checkKey = contentItemConfig.Name + "_" + contentItemConfig.Type.ToString() + "_" + contentItemConfig.ConfigName;
                        if (tmp.Contains(checkKey))
                        {
                            continue;
                        }
                        tmp.Add(checkKey);
                        itemsDs1.AddEmptyRow();

                        int addedRowRowIndex = itemsDs1.Count - 1;
                        string caption = contentItemConfig.Caption;

                        if (string.IsNullOrEmpty(caption))
                        {
                            caption = GetEntryCaption(contentItemConfig, null);
                        }

                        string picture = GetEntryIcon(contentItemConfig, contentItemConfig.PresObjConfig);

                        string hint = GetHintFromSystemContentRepoItem(Cntx.ModelSource, contentItemConfig, allIndicators);

                        itemsDs1.PutValue(addedRowRowIndex, ColNames.Picture, QuanoLix.GenericListDef.ListOptionsDef.CreateImageDefinitionString(picture, "", ""));
                        itemsDs1.PutValue(addedRowRowIndex, ColNames.ItemName, caption);
                        itemsDs1.PutValue(addedRowRowIndex, ColNames.Hint, hint);
                        itemsDs1.PutValue(addedRowRowIndex, ColNames.Selected, false);
                        itemsDs1[addedRowRowIndex].Reference = new QuanoLix.AlfaReference(1, entryRowCount++, 0);
                        itemsDs1[addedRowRowIndex].Tag = contentItemConfig;
                    }
                    AlfaClassSettings classSettings = Cntx.GetClassSettings(objClassName);
                    if (classSettings != null)
                    {
                        for (int i = 0; i < classSettings.SystemContentRepoItems.Count; i++)
                        {
                            AlfaViewEntry subEntry = classSettings.SystemContentRepoItems[i];
                            // A system item with a target content area shows only on that view,
                            // and if it also has a target page, only on that page. Without a
                            // target area, the page target is not checked.
                            if (!string.IsNullOrEmpty(subEntry.TargetContentArea))
                            {
                                if (subEntry.TargetContentArea != ovDef.Name) continue;
                                if (!string.IsNullOrEmpty(subEntry.TargetContentPage))
                                {
                                    if (subEntry.TargetContentPage != selectedPageName) continue;
                                }
                            }

                            if (!VisualizeCurrentEntry(subEntry, typesToAdd, sectionsToAddTo))
                            {
                                continue;
                            }

                            if (!CanShowEntry(subEntry.Type, subEntry.Name, underlyingClassNames.ToList(), null))
                            {
                                continue;
                            }

                            ContRepoViewEntry dwUsage = null;
                            // The entry is reused when it already is a ContRepoViewEntry;
                            // otherwise it is copied into a new one.
                            ContRepoViewEntry subEntryRepoViewEntry = new ContRepoViewEntry();

                            if (subEntry is ContRepoViewEntry reEntry)
                            {
                                subEntryRepoViewEntry = reEntry;
                            }
                            else
                            {
                                subEntry.CopyTo(subEntryRepoViewEntry);
                            }

                            // A workbench item takes the current user's main usage for its config
                            // or, with no config, the user's usage of the base workbench. The
                            // usage's PresObjConfig drives the card test and the icon.
                            if (subEntryRepoViewEntry.Type == AlfaViewEntry.Types.DataWorkbench)
                            {
                                AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(subEntryRepoViewEntry.Name);

                                if (dwDef != null)
                                {
                                    dwUsage = GetMainDataWorkbenchUsageCurrentUser(dwDef.Name, subEntry.ConfigName);
                                    subEntryRepoViewEntry.PresObjConfig = dwUsage?.PresObjConfig;

                                    if (dwUsage == null && string.IsNullOrEmpty(subEntry.ConfigName))
                                    {
                                        dwUsage = GetDwbUsageForBaseDwb(dwDef.Name);
                                        subEntryRepoViewEntry.PresObjConfig = dwUsage?.PresObjConfig;
                                    }
                                }
                            }

                            // The first test drops card workbenches when cards are not selected;
                            // the second drops all but card workbenches when only cards are
                            // selected. E.g. with cards not selected and a usage whose
                            // visualization is Card, the first test is false.
                            if (hasCardsInSelection || dwUsage == null || AlfaCore.DataWorkbench.DataWorkbenchConfig.GetCurrentVisualizationType(dwUsage.PresObjConfig) != AlfaCore.DataWorkbench.DataWorkbenchConfig.DataWorkbenchVisualizationTypes.Card)
                            {
                                if (!onlyCardsInSelection || (dwUsage != null && AlfaCore.DataWorkbench.DataWorkbenchConfig.GetCurrentVisualizationType(dwUsage.PresObjConfig) == AlfaCore.DataWorkbench.DataWorkbenchConfig.DataWorkbenchVisualizationTypes.Card))
                                {
                                    // The key is name plus type without config, the same form as
                                    // the fallback key of shown entries, so a system item already
                                    // on the page is not offered again.
                                    string checkKey = subEntryRepoViewEntry.Name + subEntryRepoViewEntry.Type.ToString();
                                    if (!tmp.Contains(checkKey))
                                    {
                                        tmp.Add(checkKey);
                                        itemsDs1.AddEmptyRow();

                                        // The caption comes from a bare entry with only type, name
                                        // and caption, so GetEntryCaption takes definition
                                        // captions rather than config-based lookups.
                                        AlfaViewEntry subEntryForCap = new AlfaViewEntry();
                                        subEntryForCap.Type = subEntryRepoViewEntry.Type;
                                        subEntryForCap.Name = subEntryRepoViewEntry.Name;
                                        subEntryForCap.Caption = subEntryRepoViewEntry.Caption;

                                        string caption = GetEntryCaption(subEntryForCap, null);

                                        string picture = GetEntryIcon(subEntryRepoViewEntry, subEntryRepoViewEntry.PresObjConfig);

                                        string hint = GetHintFromSystemContentRepoItem(Cntx.ModelSource, subEntryForCap, allIndicators);
                                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.Picture, QuanoLix.GenericListDef.ListOptionsDef.CreateImageDefinitionString(picture, "", ""));
                                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.ItemName, caption);
                                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.Hint, hint);
                                        itemsDs1.PutValue(itemsDs1.Count - 1, ColNames.Selected, false);
                                        itemsDs1[itemsDs1.Count - 1].Reference = new QuanoLix.AlfaReference(1, entryRowCount++, 0);
                                        itemsDs1[itemsDs1.Count - 1].Tag = subEntryRepoViewEntry;

                                    }
                                }
                            }
                        }
                    }
                }
                #endregion Rest

                // Candidates are sorted among themselves, then appended after the shown rows.
                itemsDs1.Sort();
                ds.AddDataSet(itemsDs1);

            }

            if (ds != null) ds.GenerateRowID(null);

            // Only the first build after a submit is copied.
            if (initialDataSet == null)
            {
                initialDataSet = new AlfaCore.AlfaDataSet();
                initialDataSet.CopyFrom(ds);
            }
            return ds;
        }
        private (bool, bool) isBaseObjectDWB(ContRepoViewEntry dwUsage)
        {
            bool baseObjDWB = false;
            bool baseObjMatch = false;
            try
            {

                string baseClass = AlfaCore.DataWorkbench.DataWorkbenchConfig.GetBaseClass(dwUsage.PresObjConfig);

                if (!AlfaReference.IsNullOrEmpty(mainPo.View.BaseReference))
                {
                    string currCaClassName = Cntx.GetClassAndStereotypeName(mainPo.View.BaseReference);
                    if (currCaClassName == baseClass && !string.IsNullOrEmpty(currCaClassName))
                    {
                        baseObjMatch = true;
                    }
                }
                else
                {
                    baseObjMatch = string.IsNullOrEmpty(baseClass);
                }


                // Definitions are read from the database only when none are loaded yet.
                if (Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.Count == 0)
                {
                    Cntx.ModelSource.DataWorkbenchManager.ReadFromDatabase();
                }

                AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(dwUsage.Name);
                if (dwDef != null)
                {
                    // Native SQL is parsed with the native parser to get its parameters; other
                    // queries go through the general SQL parser.
                    if (dwDef.QueryType == AlfaCore.DataWorkbench.DataWorkbenchDef.QueryTypes.NativeSql)
                    {
                        AlfaCore.AlfaNativeSql nativeSql = new AlfaCore.AlfaNativeSql(dwDef.Query);
                        AlfaCore.NativeSqlParser item = new AlfaCore.NativeSqlParser(Cntx.ModelSource);
                        item.Parse(nativeSql.Statement, false);
                        AlfaCore.NativeSqlParamArray nativeSqlParams = item.GetParams();
                        baseObjDWB = nativeSqlParams.FindByName("@BASE") != null || nativeSqlParams.FindByName(":BASE") != null;
                    }
                    else
                    {
                        QuanoLix.AlfaStrArray sqlParamentNames = AlfaCore.AlfaSqlParser.GetParser(dwDef.Query, Cntx.ModelSource).CreateQuery(dwDef.Query).GetParameters().GetParamNames();
                        baseObjDWB = sqlParamentNames.Contains(":BASE") || sqlParamentNames.Contains("@BASE");
                    }

                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
            }

            return (baseObjDWB, baseObjMatch);
        }

        /// <summary>
        /// Checks whether a definition may be offered. Reports and graphic views must not be
        /// profile-restricted or excluded by the solution and must apply to the content area's
        /// classes; a report with a base reference query skips the class test. Business functions
        /// must match the workspace and the profile, and each of their graphic view items must pass
        /// the same tests. Names not found, and other types, give true.
        /// </summary>
        private bool CanShowEntry(AlfaViewEntry.Types aType, string aName, IList<string> contentAreaClassNames, string additionalConfiguration)
        {
            #region local functions 

            // Applies when the class list, plus any ApplicableToClass from the JSON config, is
            // empty or shares a name with the content area's parent classes. E.g. base classes A
            // with parents A and B give true. A content area without a base object passes no
            // names, so any definition bound to a class fails.
            bool IsApplicableToClasses(QuanoLix.AlfaStrArray baseClasses)
            {
                if (!string.IsNullOrEmpty(additionalConfiguration))
                {
                    string applicableToClass = JsonUtils.DeserializeObject<QuanoLix.ContentArea.ViewOrReportContentItemConfiguration>(additionalConfiguration, false).ApplicableToClass;
                    if (!string.IsNullOrEmpty(applicableToClass))
                    {
                        baseClasses = new QuanoLix.AlfaStrArray(baseClasses);
                        baseClasses.Adjoin(applicableToClass);
                    }
                }
                // An empty class list means the definition applies to all classes.
                if (baseClasses.Count == 0) // For all classes
                {
                    return true;
                }
                IEnumerable<string> commonClasses = baseClasses.Intersect(contentAreaClassNames);
                return commonClasses.Any();
            }

            #endregion local functions 

            if (aType == AlfaViewEntry.Types.Report)
            {
                AlfaCore.AlfaReport r = Cntx.ModelSource.ReportManager.GetReport(aName);
                if (r != null)
                {
                    if (AlfaView.IsViewProfileRestricted(Cntx.ModelSource, r.IsRestrictedToAdminProfiles))
                    {
                        return false;
                    }
                    AlfaViewDef rv = r.ViewDef;
                    if (rv != null)
                    {
                        if (Cntx.ModelSource.Solution.IsViewExcluded(rv))
                        {
                            return false;
                        }
                        // A report with a base reference query is accepted without the class test.
                        if (!string.IsNullOrEmpty(r.BaseRefQuery))
                        {
                            return true;
                        }
                        return IsApplicableToClasses(r.BaseClasses);
                    }
                }
            }
            else if (aType == AlfaViewEntry.Types.GraphicView)
            {
                AlfaViewDef v = Cntx.ModelSource.ViewManager.Views.Find((AlfaViewDef v) => v.Name == aName);
                if (v != null)
                {
                    if (AlfaView.IsViewProfileRestricted(Cntx.ModelSource, v))
                    {
                        return false;
                    }
                    if (Cntx.ModelSource.Solution.IsViewExcluded(v))
                    {
                        return false;
                    }
                    return IsApplicableToClasses(v.BaseClasses);
                }
            }
            else if (aType == AlfaViewEntry.Types.BusinessFunction)
            {
                AlfaBFunction b = Cntx.ModelSource.ViewManager.BusinessFunctions.Find(v => v.Name == aName);
                if (b != null)
                {
                    AlfaBFunction bFunctionDef = Cntx.ModelSource.ViewManager.GetBusinessFunctionDef(b.Name);

                    if (bFunctionDef == null)
                    {
                        return false;
                    }

                    bool isWorkspaceValid = Cntx.ModelSource.Solution.IsMatchWorkspaces(bFunctionDef);
                    if (!isWorkspaceValid)
                    {
                        return false;
                    }

                    bool adminUser = Cntx.ModelSource.User.CurrentProfile.IsAdmin;
                    if (bFunctionDef.RestrictToAdminProfiles && !adminUser)
                    {
                        return false;
                    }

                    for (int i = 0; bFunctionDef.Items?.Count > i; i++)
                    {
                        try
                        {
                            var item = bFunctionDef.Items[i];
                            var viewLink = AlfaObjectDef.ParseViewLink(ref item);
                            if (viewLink == AlfaViewType.GraphicView)
                            {
                                var reportName = item.Replace(viewLink.ToString() + ":", "");
                                var reportDef = Cntx.ModelSource.ViewManager.Views.FindByName(reportName);
                                if (reportDef != null)
                                {
                                    if (AlfaView.IsViewProfileRestricted(Cntx.ModelSource, reportDef))
                                    {
                                        return false;
                                    }
                                    if (Cntx.ModelSource.Solution.IsViewExcluded(reportDef))
                                    {
                                        return false;
                                    }
                                    if (!IsApplicableToClasses(reportDef.BaseClasses))
                                    {
                                        return false;
                                    }
                                }
                            }

                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
                        }
                    };
                }
            }


            return true;
        }

        /// <summary>
        /// Reference-based variant. A report that cannot be found or has no view definition gives
        /// true, and so does any exception. Profile restrictions and solution exclusions give
        /// false.
        /// </summary>
        private bool CanShowEntry(AlfaViewEntry.Types aType, AlfaReference aRef)
        {
            try
            {
                if (aType == AlfaViewEntry.Types.Report)
                {
                    var r = Cntx.ModelSource.ReportManager.GetReport(aRef);
                    if (r == null)
                    {
                        return true;
                    }
                    if (AlfaView.IsViewProfileRestricted(Cntx.ModelSource, r.IsRestrictedToAdminProfiles))
                    {
                        return false;
                    }
                    if (r.ViewDef == null)
                    {
                        return true;
                    }
                    var rv = r.ViewDef;
                    if (Cntx.ModelSource.Solution.IsViewExcluded(rv))
                    {
                        return false;
                    }
                }
                else if (aType == AlfaViewEntry.Types.GraphicView)
                {
                    var v = Cntx.ModelSource.ViewManager.Views.Find(v => v.Reference == aRef);
                    if (v != null)
                    {
                        if (AlfaView.IsViewProfileRestricted(Cntx.ModelSource, v))
                        {
                            return false;
                        }
                        if (Cntx.ModelSource.Solution.IsViewExcluded(v))
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return true;
            }

            return true;
        }

        /// <summary>
        /// Caption precedence: a class content setting caption for this page and entry name, then
        /// the entry's own caption, either passed through TranslateMM. Then, per type, the
        /// definition's caption or name. A user-config workbench returns its prototype's caption as
        /// stored, without TranslateMM; an indicator returns Parameter/Name; anything unresolved
        /// falls back to the entry name.
        /// </summary>
        public string GetEntryCaption(AlfaViewEntry subEntry, AlfaViewEntry aUsage)
        {
            ContRepoViewEntry dwUsage = new ContRepoViewEntry(aUsage);
            AlfaCore.AlfaModelSource ms = Cntx.ModelSource;

            string caption = subEntry.Caption;
            var classSettings = mainOv?.ClassSettings;
            ClassContentItemSettings ccis = classSettings?.GetCAItemSettings(pageName, subEntry.Name);
            if (ccis != null && !string.IsNullOrEmpty(ccis.Caption))
            {
                caption = ccis.Caption;
            }

            if (!string.IsNullOrEmpty(caption))
            {
                return Tr.TranslateMM(caption);
            }

            if (subEntry.Type == AlfaViewEntry.Types.Report)
            {
                AlfaCore.AlfaReport reportDef = ms.ReportManager.GetReport(subEntry.Name);
                if (reportDef != null)
                {
                    if (!string.IsNullOrEmpty(reportDef.Caption))
                    {
                        return Tr.TranslateMM(reportDef.Caption);
                    }
                    else
                    {
                        return Tr.TranslateMM(reportDef.Name);
                    }
                }
            }
            else if (subEntry.Type == AlfaViewEntry.Types.DataWorkbench)
            {
                string dataWorkbenchName = "";
                // System workbenches and workbenches without a config take the workbench
                // definition's caption or name.
                if (subEntry.IsSystemRepoItem || string.IsNullOrEmpty(subEntry.ConfigName))
                {
                    dataWorkbenchName = subEntry.Name;
                    AlfaCore.DataWorkbench.DataWorkbenchDef dataWorkbenchDef = ms.DataWorkbenchManager.DataWorkbenches.FindByName(dataWorkbenchName);
                    if (dataWorkbenchDef != null)
                    {
                        if (!string.IsNullOrEmpty(dataWorkbenchDef.Caption))
                        {
                            return Tr.TranslateMM(dataWorkbenchDef.Caption);
                        }
                        else
                        {
                            return Tr.TranslateMM(dataWorkbenchDef.Name);
                        }
                    }
                }
                else
                {
                    dataWorkbenchName = subEntry.ConfigName;
                    // For a user config, the subitem usage leads to its prototype, whose caption
                    // is used when one is found.
                    dwUsage = dwSubitemUsages.Find(u => u.ConfigName == subEntry.ConfigName);

                    if (dwUsage != null)
                    {
                        ContRepoViewEntry dwBPrototype = dwPrototypes.Find(u => u.ViewConfigRef == dwUsage.ParentRepItem);
                        if (dwBPrototype != null)
                        {
                            return dwBPrototype.Caption;
                        }
                    }
                    else
                    {
                        AlfaCore.DataWorkbench.DataWorkbenchDef dataWorkbenchDef = ms.DataWorkbenchManager.DataWorkbenches.FindByName(subEntry.Name);
                        if (dataWorkbenchDef != null)
                        {
                            if (!string.IsNullOrEmpty(dataWorkbenchDef.Caption))
                            {
                                return Tr.TranslateMM(dataWorkbenchDef.Caption);
                            }
                            else
                            {
                                return Tr.TranslateMM(dataWorkbenchDef.Name);
                            }
                        }
                    }
                }
            }
            else if (subEntry.Type == AlfaViewEntry.Types.Indicator)
            {
                return subEntry.Parameter + "/" + subEntry.Name;
            }
            else if (subEntry.Type == AlfaViewEntry.Types.PropertyGroup)
            {
                AlfaCore.AlfaPropertyGroup propGr = ms.ClassModelManager.PropertyGroups.Find(p => p.Name == subEntry.Name);

                string entryCaption = subEntry.Name;
                if (!string.IsNullOrEmpty(subEntry.Caption))
                {
                    entryCaption = subEntry.Caption;
                }
                else
                {
                    if (propGr != null && !string.IsNullOrEmpty(propGr.Caption))
                    {
                        entryCaption = propGr.Caption;
                    }
                }

                return Tr.TranslateMM(entryCaption);
            }
            else if (subEntry.Type == AlfaViewEntry.Types.View)
            {
                AlfaObjectViewDef ovDef = ms.ViewManager.ObjectViews.FindByName(subEntry.Name);
                if (ovDef != null)
                {
                    if (!string.IsNullOrEmpty(ovDef.Caption))
                    {
                        return Tr.TranslateMM(ovDef.Caption);
                    }
                    else
                    {
                        return Tr.TranslateMM(ovDef.Name);
                    }
                }
            }
            else if (subEntry.Type == AlfaViewEntry.Types.BusinessFunction)
            {
                AlfaBFunction bFunc = ms.ViewManager.BusinessFunctions.FindByName(subEntry.Name);
                if (bFunc != null)
                {
                    if (!string.IsNullOrEmpty(bFunc.Caption))
                    {
                        return Tr.TranslateMM(bFunc.Caption);
                    }
                    else
                    {
                        return Tr.TranslateMM(bFunc.Name);
                    }
                }
            }
            else if (subEntry.Type == AlfaViewEntry.Types.GraphicView)
            {
                AlfaViewDef gvDef = ms.ViewManager.Views.FindByName(subEntry.Name);
                if (gvDef != null)
                {
                    if (!string.IsNullOrEmpty(gvDef.Caption))
                    {
                        return Tr.TranslateMM(gvDef.Caption);
                    }
                    else
                    {
                        return Tr.TranslateMM(gvDef.Name);
                    }
                }
            }
            else if (subEntry.Type == AlfaViewEntry.Types.CategorizedVisualItem)
            {
                AlfaViewManager vm = Cntx.ModelSource.ViewManager;
                QuanoLix.CategorizedVisualItem cvi = vm.CategorizedVisualItems[subEntry.Name];
                if (cvi != null)
                {
                    if (!string.IsNullOrEmpty(cvi.Caption))
                    {
                        return Tr.TranslateMM(cvi.Caption);
                    }
                    else
                    {
                        return Tr.TranslateMM(cvi.Name);
                    }
                }
            }
            return Tr.TranslateMM(subEntry.Name);
        }

        /// <summary>
        /// Picks a report icon from its template. Business chart reports search their XML
        /// serialization for chart type names in a fixed order, and the first found wins; XML
        /// containing both PieChartType and BarChartType gives the bar icon. Gantt and Kanban
        /// templates get their own icons. Unknown reports, other templates and charts with no match
        /// keep the report icon.
        /// </summary>
        public string GetReportEntryIcon(string aName)
        {
            string picture = GetIcon(AlfaViewEntry.Types.Report.ToString());

            var report = Cntx.ModelSource.ReportManager.Reports.Find(aName, false);
            if (report != null)
            {
                if (report.Template == "BusinessChartReport")
                {
                    string sReportDef = report.WriteXmlContent();
                    if (sReportDef.Contains(AlfaUIControlTexts.BarChartType.ToString()))
                    {
                        picture = GetIcon(ListIconTypes.BarChart.ToString());
                    }
                    else if (sReportDef.Contains(AlfaUIControlTexts.LineChartType.ToString()))
                    {
                        picture = GetIcon(ListIconTypes.LineChart.ToString());
                    }
                    else if (sReportDef.Contains(AlfaUIControlTexts.PieChartType.ToString()))
                    {
                        picture = GetIcon(ListIconTypes.PieChart.ToString());
                    }
                    else if (sReportDef.Contains(AlfaUIControlTexts.RadarChartType.ToString()))
                    {
                        picture = GetIcon(ListIconTypes.RadarChart.ToString());
                    }
                    else if (sReportDef.Contains(AlfaUIControlTexts.DoughnutChartType.ToString()))
                    {
                        picture = GetIcon(ListIconTypes.DoughnutChart.ToString());
                    }
                    else if (sReportDef.Contains(ListIconTypes.WaterFallChart.ToString()))
                    {
                        picture = GetIcon(ListIconTypes.WaterFallChart.ToString());
                    }
                    else if (sReportDef.Contains(ListIconTypes.SplineAreaChart.ToString()))
                    {
                        picture = GetIcon(ListIconTypes.SplineAreaChart.ToString());
                    }
                    else if (sReportDef.Contains(ListIconTypes.SplineChart.ToString()))
                    {
                        picture = GetIcon(ListIconTypes.SplineChart.ToString());
                    }
                    else if (sReportDef.Contains(AlfaUIControlTexts.AreaChartType.ToString()))
                    {
                        picture = GetIcon(ListIconTypes.AreaChart.ToString());
                    }
                }
                else if (report.Template == "GanttReport")
                {
                    picture = GetIcon(ListIconTypes.Gantt.ToString());
                }
                else if (report.Template == "KanbanReport")
                {
                    picture = GetIcon(ListIconTypes.Kanban.ToString());
                }
            }
            return picture;
        }

        /// <summary>
        /// Reports go through the template check, workbenches through the config visualization, and
        /// other types by type name. View or BusinessFunction, which ListIconTypes lacks, therefore
        /// get the Default icon.
        /// </summary>
        public string GetEntryIcon(AlfaViewEntry aEntry, string presObjConfig)
        {
            string picture = GetIcon("");
            if (aEntry.Type == AlfaViewEntry.Types.Report)
            {
                picture = GetReportEntryIcon(aEntry.Name);
            }
            else if (aEntry.Type == AlfaViewEntry.Types.DataWorkbench)
            {
                picture = GetConfigVisualizationPicture(presObjConfig);
            }
            else
            {
                picture = GetIcon(aEntry.Type.ToString());
            }

            return picture;
        }

        /// <summary>
        /// Hint order: the entry's own description first, then the description or comment of the
        /// report, workbench or graphic view definition, or the indicator's comments from the
        /// cached list. Other types get an empty hint. So does any exception, for example an
        /// indicator entry while allIndicators is null.
        /// </summary>
        public static string GetHintFromSystemContentRepoItem(AlfaCore.AlfaModelSource ms, AlfaViewEntry entry, List<NamedTObject<IndicatorType>> allIndicators)
        {
            string hint = "";

            try
            {
                if (!string.IsNullOrEmpty(entry.Description))
                {
                    hint = Tr.TranslateMM(entry.Description);
                }
                else if (entry.Type == AlfaViewEntry.Types.Report)
                {
                    AlfaCore.AlfaReport report = ms.ReportManager.GetReport(entry.Name);
                    if (report != null)
                    {
                        hint = Tr.TranslateMM(report.Description);
                    }
                }
                else if (entry.Type == AlfaViewEntry.Types.DataWorkbench)
                {
                    AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = ms.DataWorkbenchManager.GetDataWorkbench(entry.Name);
                    if (dwDef != null)
                    {
                        hint = Tr.TranslateMM(dwDef.Description);
                    }
                }
                else if (entry.Type == AlfaViewEntry.Types.GraphicView)
                {
                    AlfaViewDef viewDef = ms.ViewManager.GetGraphicViewDef(entry.Name);
                    if (viewDef != null)
                    {
                        hint = Tr.TranslateMM(viewDef.Comment);
                    }
                }
                else if (entry.Type == AlfaViewEntry.Types.Indicator)
                {
                    NamedTObject<IndicatorType> indicator = allIndicators.Find(i => i.Object.NameInvariant == entry.Name && i.Object.EvaluationType.NameInvariant == entry.Parameter);
                    if (indicator != null)
                    {
                        hint = indicator.Object.Comments;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
            }
            return hint;
        }
        #endregion Control Events Handling

        #region User actions
        /// <summary>
        /// Handler of button "Apply".
        /// Updates content area with the selected content repository items.
        /// Closes the dialog.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnSubmit(IAlfaView aView, IAlfaControl aControl)
        {
            // The list control's dataset carries the switch states and the Tags set by GetDataSet,
            // which SubmitControls turns into page or cockpit changes.
            AlfaCore.AlfaDataSet ds = (aView.FindControl(ContentAreaAddContentSubView.ListControlName) as AlfaControl).DataSet;

            SubmitControls(aView, ds, aControl);
        }
        #endregion User actions
    }
}
