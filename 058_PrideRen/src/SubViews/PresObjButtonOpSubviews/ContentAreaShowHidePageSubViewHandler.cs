/*
 * Lets a user choose which content-area pages of the current object view are shown, and writes
 * that choice back into the view definition. OnEnterView reads the presentation object from the
 * view's globals into mainPo and sets up the list's columns. OnGetListData rebuilds the rows
 * through GetDataSet, which merges the currently visible pages, the pages of the customized
 * definition and the user's repository pages, storing each row's view entry in its Tag. OnSubmit
 * passes the list's data set to SubmitControls, which sorts the rows by their switch, rebuilds the
 * definition's entries, user-hidden records, layout and status flags, then saves them. GetDataSet
 * and SubmitControls both dereference mainPo, so OnEnterView must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using QuanoLix;
using AlfaCore;
using ContentAreaRepository = AlfaCore.ContentAreaRepository;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    /// <summary>
    /// Keeps state between handler calls of one view: the presentation object and a snapshot of the
    /// first data set built.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class ContentAreaShowHidePageSubViewHandler : AlfaExecutable
    {
        private AlfaControl cboControl;
        /// <summary>
        /// Set in OnEnterView; GetVisiblePages, GetDataSet and SubmitControls all read the object
        /// view through its View.
        /// </summary>
        private AlfaPresentationObject mainPo;
        /// <summary>
        /// Copy of the first non-empty data set GetDataSet returns; SubmitControls resets it to
        /// null so the next build takes a fresh copy.
        /// </summary>
        private AlfaDataSet initialDataSet = null;
        /// <summary>
        /// Passed to the list's CanReorder option in SetupListDef; nothing here changes it from
        /// true.
        /// </summary>
        private bool bCanReorder = true;
        List<AlfaViewEntry.Types> supportedTypes = new List<AlfaViewEntry.Types>();
        /// <summary>
        /// Origin of a list row; AddEntriesToDataset uses it to set the initial switch state and
        /// GetItemPicture to choose the icon.
        /// </summary>
        internal enum PageSource
        {
            None = 0,
            Expand = 1,
            AdminDefault = 2,
            ContRepo = 3,
            Mine = 4
        }
        /// <summary>
        /// Applies the switch states in ds to the object view definition. Selected rows become
        /// visible pages, and repository pages are copied in under a new custom name. Unselected
        /// end-user pages are kept as hidden entries. The entries, user-hidden records, layout and
        /// web status flags are then updated and saved in one call. Any exception is stored in
        /// aView.ErrorState instead of being thrown; aControl is not read.
        /// </summary>
        public void SubmitControls(IAlfaView aView, AlfaDataSet ds, IAlfaControl aControl)
        {
            try
            {
                AlfaObjectView objView = mainPo.View.ObjectView;
                AlfaObjectViewDef objViewDef = objView.ObjectViewDef;
                AlfaModelSource mS = Cntx.ModelSource;
                var cm = mS.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
                var repoTable = new ContentAreaRepository.ViewConfigurationTable(mS);

                AlfaViewEntryArray expandEntries = objViewDef.Entries;

                // Pages that are visible both now and by default; each one missing from the final
                // selection is recorded further down as a user-hidden entry.
                List<AlfaViewEntry> expandVisible = expandEntries.Where(p => p.Visibility == Visibility.Visible && p.DefaultVisibility == Visibility.Visible).ToList();
                List<AlfaViewEntry> savedSelected = new List<AlfaViewEntry>(), savedNotSelected = new List<AlfaViewEntry>();
                for (int i = 0; i < ds.Count; i++)
                {
                    bool selected = ds.GetBool(i, "Selected");

                    // The Tag holds the entry set by AddEntriesToDataset; rows are read in their
                    // current order, so a reordering by the user carries into newEntries.
                    AlfaViewEntry selectedPage = ds[i].Tag as AlfaViewEntry;

                    if (selected)
                        savedSelected.Add(selectedPage);
                    else
                        savedNotSelected.Add(selectedPage);
                }

                // entries selected, hence to be SHOWN
                List<AlfaViewEntry> newEntries = new List<AlfaViewEntry>();
                foreach (var aPage in savedSelected)
                {
                    // Selecting a page always restores its default visibility, whichever branch
                    // below then handles it.
                    aPage.DefaultVisibility = Visibility.Visible;
                    // closing gaps: entry entries that are excluded or shown
                    if (expandVisible.Contains(aPage))
                        newEntries.Add(aPage);
                    else if (expandEntries.Contains(aPage))
                    {
                        // An entry already in the definition but hidden now or by default is
                        // reused and made visible again rather than copied.
                        newEntries.Add(aPage);
                        aPage.Visibility = Visibility.Visible;
                    }
                    // repo entry entries are not in Expand, add them from the repo and add to entries
                    else if (aPage is ContRepoViewEntry)
                    { 
                        // A repository page has no entry in the definition yet, so a copy gets a
                        // newly generated custom page name and is instantiated in the repository
                        // table; the copy, not the repository entry, goes into newEntries.
                        AlfaViewEntry newPage = new AlfaViewEntry();
                        XmlSerializableUtils.CopyTo(aPage, newPage);

                        newPage.Name = CA_CustomizationManagerDef.GetNewCustomPageName();
                        repoTable.InstantiateRepositoryPage(newPage);
                        newEntries.Add(newPage);
                    }
                    else
                        newEntries.Add(aPage);
                }
                foreach (var aPage in savedNotSelected)
                {
                    // An unselected row is kept only when it is in the definition and the
                    // customization manager reports it as an end-user page; it is marked Hidden so
                    // later steps skip it when showing pages. Other unselected rows are dropped.
                    if (expandEntries.Contains(aPage) && cm.IsEndUserPage(objView, objViewDef, aPage.Name))
                    {
                        aPage.Visibility = Visibility.Hidden;
                        newEntries.Add(aPage);
                    }
                }

                // At least one page must remain. Example: all switches off and no end-user page
                // present leaves newEntries empty, and the translated error ends up in the view's
                // error state.
                if (newEntries.Count == 0)
                {
                    throw new AlfaCoreException(Tr.Translate(AlfaError.UI_CAMINPAGENUM.GetDescription()));
                }

                // Currently shown pages, with default visibility checked, are removed from the
                // definition; selected ones are appended again below in row order, and unselected
                // ones survive only as user-hidden records.
                List<AlfaViewEntry> pagesInExpandParents = GetVisiblePages(objViewDef, true);

                // Remove all the parents in which child pages are mentioned
                foreach (var parent in objViewDef.Entries.FindAll(item => item.Type == AlfaViewEntry.Types.ContentAreaShowPageView))
                {
                    if (pagesInExpandParents.Contains(parent))
                    {
                        objViewDef.Entries.Remove(parent);
                    }
                }

                // Add new entries
                AlfaViewEntryArray sharedEntries = new AlfaViewEntryArray();

                // sharedEntries holds only the pages that end up visible, for the lookup in the
                // next loop.
                for (int i = 0; i < newEntries.Count; i++)
                {
                    if (newEntries[i].Visibility != Visibility.Hidden)
                    {
                        sharedEntries.Add(newEntries[i]);
                    }
                }

                for (int i = 0; i < expandVisible.Count; i++)
                {
                    // A default-visible page absent from the visible selection is recorded as
                    // user-hidden. Example: pages A and B were shown and only A stays switched on,
                    // so B gets a user-hidden record.
                    if (ContentAreaRepository.CA_ExpandCustomizationManager.FindEntry(sharedEntries, expandVisible[i]) == null)
                    {
                        ContentAreaRepository.CA_ExpandCustomizationManager.AddUserHiddenEntry(Cntx.ModelSource, objViewDef, expandVisible[i], null);
                    }
                }

                // The stored object view with the same name is the before-state for the User_Added
                // flag and for the reorder comparison. newEntries is non-empty here, so the lookup
                // always runs.
                var oldOV = newEntries.Count > 0 ? Cntx.ModelSource.ViewManager.ObjectViews.FindByName(objViewDef.Name) : null;
                for (int i = 0; i < newEntries.Count; i++)
                {
                    var aPage = newEntries[i];

                    if (aPage.Visibility != Visibility.Hidden)
                    {
                        // A visible page counts as user-added when the stored view has no
                        // default-visible entry with the same type and name; a repository copy
                        // with its newly generated name is one such case.
                        if (oldOV == null || oldOV.Entries.Find(e => e.Type == aPage.Type && e.Name == aPage.Name && e.DefaultVisibility == Visibility.Visible) == null)
                        {
                            aPage.ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.User_Added;
                        }

                        var key = ContentAreaRepository.CA_ExpandCustomizationManager.GeneratePersistentSubEntryKey(objViewDef, aPage, null, "", false, false);

                        // Removing the persistent key clears any earlier user-hidden record for a
                        // page that is shown now.
                        objViewDef.UserHiddenEntries.RemoveAll(key);
                    }

                }

                foreach (var aPage in newEntries)
                {
                    // Entries still in the definition, such as hidden end-user pages, are updated
                    // in place; all others are appended, so their order follows the list rows.
                    var prevPage = ContentAreaRepository.CA_ExpandCustomizationManager.FindEntry(objViewDef.Entries, aPage);
                    if (prevPage != null)
                    {
                        if (prevPage.DefaultVisibility != Visibility.Visible)
                        {
                            // user page has been selected now, so restore DefaultVisibility to Visibility.Visible
                            prevPage.DefaultVisibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        objViewDef.Entries.Add(aPage);
                    }

                }


                // Only in the customize-object-view test mode are the customization strings built
                // with default visibility taken into account.
                bool bCheckDefaultVisibility = mainPo.View.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;

                
                var layoutAndDefStrings = cm.GetCstmzStrings(objViewDef.Reference, bCheckDefaultVisibility);

                // Item2 of the result is used as the new user layout; Item1 is not used here.
                string newLayout = layoutAndDefStrings.Item2;
                objViewDef.UserDefinedLayout = newLayout;

                // Apply pages to layout
                if (!string.IsNullOrEmpty(objViewDef.UserDefinedLayout))
                {
                    // The layout is JSON; it is regenerated against the updated entries, and an
                    // empty layout skips this step.
                    CALayout lay = Newtonsoft.Json.JsonConvert.DeserializeObject<CALayout>(objViewDef.UserDefinedLayout);

                    ContentAreaRepository.CA_ExpandCustomizationManager.RegenerateLayout(objViewDef, lay);
                }

                // Mark as reordered
                SetReorderedPageFlagInUserEntries(oldOV, objViewDef);

                // The definition and layout are saved together, after all status flags have been
                // set.
                cm.SaveObjectDefinitionAndLayout(objViewDef, objView, objViewDef.UserDefinedLayout);

                // Clearing the snapshot makes the next GetDataSet copy the saved state.
                initialDataSet = null;


                return;


            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }


        /// <summary>
        /// Compares the definition's entries, index by index, with the stored view's entries. At
        /// each shared index, a visible entry that is not user-added is flagged Reordered_Page when
        /// its name, type, config name or parameter differ, and reset to None otherwise. Entries
        /// past the stored count get the same flag under the same conditions. Example: stored [A,B]
        /// and new [B,A] flag both entries; stored [A,B] and new [A,B,C], with C not user-added,
        /// flag only C.
        /// </summary>
        private void SetReorderedPageFlagInUserEntries(AlfaObjectViewDef expandDef, AlfaObjectViewDef objViewDef)
        {

            for (int i = 0; i < expandDef.Entries.Count; i++)
            {
                AlfaViewEntry expandPage = expandDef.Entries[i];
                if (objViewDef.Entries.Count > i && objViewDef.Entries[i].ContentAreaItemWebStatus != AlfaViewEntry.ContentAreaItemWebStatusTypes.User_Added && objViewDef.Entries[i].Visibility != Visibility.Hidden)
                {
                    bool bChanged = false;
                    if (objViewDef.Entries[i].Name != expandPage.Name || objViewDef.Entries[i].Type != expandPage.Type || objViewDef.Entries[i].ConfigName != expandPage.ConfigName || objViewDef.Entries[i].Parameter != expandPage.Parameter)
                    {
                        bChanged = true;
                    }

                    if (bChanged)
                    {
                        objViewDef.Entries[i].ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.Reordered_Page;
                    }
                    else
                    {
                        objViewDef.Entries[i].ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.None;
                    }
                }
            }

            // NEW CREATED PAGES HANDLING
            for (int i = expandDef.Entries.Count; i < objViewDef.Entries.Count; i++)
            {
                if (objViewDef.Entries[i].ContentAreaItemWebStatus != AlfaViewEntry.ContentAreaItemWebStatusTypes.User_Added && objViewDef.Entries[i].Visibility != Visibility.Hidden)
                {
                    objViewDef.Entries[i].ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.Reordered_Page;
                }
            }
        }

        /// <summary>
        /// Supplies the list's rows each time the control asks for data; the rows are rebuilt on
        /// every call.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetListData(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.DataSet = GetDataSet();
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            // Read from the view's globals under the shared key; when it is absent the handler
            // returns before the list is configured.
            mainPo = (AlfaPresentationObject)aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey];
            if (mainPo == null) return;

            try
            {
                var z = aView.BaseReference;
                if (mainPo.Globals[ContentAreaAddContentSubView.ObjConfInst] != null)
                {
                    var zi = ((AlfaInstance)mainPo.Globals[ContentAreaAddContentSubView.ObjConfInst]).Reference;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }

            // The list control is found by the name shared with the add-content subview, and its
            // definition is configured before the first data request.
            GenericListDef listDef = (((AlfaControl)aView.FindControl(ContentAreaAddContentSubView.ListControlName))).ControlDef as GenericListDef;
            SetupListDef(listDef);
        }

        /// <summary>
        /// Sets up three visible columns: the icon, the page name with the hint as cell info, and
        /// the boolean switch; headers and select-all are turned off.
        /// </summary>
        private void SetupListDef(GenericListDef listDef)
        {
            listDef.ListOptions.CanToggleAllSelection = false;
            listDef.ListOptions.ShowColHeaders = false;
            listDef.ListOptions.CanReorder = bCanReorder;

            listDef.ListOptions.SearchedColumns.Add(ColNames.ItemName);

            listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Image, ColNames.Picture);
            listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Text, ColNames.ItemName, cellInfoColName: ColNames.Hint);
            listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Boolean, ColNames.Selected, "", "", "", true);

            // Rows can be dragged by the Selected column; with CanReorder this lets the user set
            // page order, which SubmitControls reads as row order.
            listDef.ListOptions.CanDragRowColName = ColNames.Selected;
        }

        /// <summary>
        /// Returns the show-page entries of objViewDef that the current user would see. An entry
        /// must not be Hidden, must optionally not be hidden by default, and must pass its
        /// visibility conditions and workspace match. The object view's customization must also not
        /// exclude it. A customized caption is written onto the entry itself. Example: an entry
        /// that is Visible but has DefaultVisibility Hidden is skipped when bCheckDefaultVisibility
        /// is true and returned when it is false.
        /// </summary>
        public List<AlfaViewEntry> GetVisiblePages(AlfaObjectViewDef objViewDef, bool bCheckDefaultVisibility = true)
        {

            List<AlfaViewEntry> visibleEntries = new List<AlfaViewEntry>();
            AlfaObjectView expand = mainPo.View.ObjectView;
            AlfaObjectViewCstm expandCstm = expand.GetObjectViewCustomization(objViewDef.Name);

            foreach (var entry in objViewDef.Entries.Cast<AlfaViewEntry>().Where(en => { return en.Type == AlfaViewEntry.Types.ContentAreaShowPageView; }).ToList())
            {
                if (entry.Visibility != Visibility.Hidden)
                {
                    // The empty branch is what skips default-hidden entries when that check is
                    // requested.
                    if (bCheckDefaultVisibility && entry.DefaultVisibility == Visibility.Hidden)
                    {
                    }
                    else
                    {
                        // An entry whose visibility conditions fail, or whose workspace does not
                        // match the object view's class, is skipped silently.
                        if (!expand.ExecutionConditions(entry.VisibilityConditions, string.Format(Tr.Translate("Object View {0} Entry {1}"), objViewDef.Name, entry.Name)))
                            continue;

                        if (!Cntx.ModelSource.Solution.IsMatchWorkspaces(entry, expand.FullClassName))
                            continue;


                        AlfaViewEntryCstm entryCC = null;
                        if (expandCstm != null)
                        {
                            // The customization is looked up per entry; with no customization
                            // record the entry is kept with its own caption.
                            entryCC = expandCstm.Entries.Find(entry);
                        }
                        if (entryCC == null ||
                            !entryCC.IsExcluded)
                        {
                            if (entryCC != null && !string.IsNullOrEmpty(entryCC.Caption))
                            {
                                entry.Caption = entryCC.Caption;
                            }

                            visibleEntries.Add(entry);
                        }
                    }

                }
            }
            return visibleEntries;
        }
        /// <summary>
        /// Builds the list rows in three groups: visible pages of the original definition, pages of
        /// the customized definition, and the user's repository pages for this content area.
        /// addedEntries removes duplicates, so a page shows only in its first group. The first
        /// group keeps its order at the top, and the other two are sorted together and appended
        /// after it.
        /// </summary>
        public AlfaDataSet GetDataSet()
        {
            supportedTypes = new List<AlfaViewEntry.Types>();
            if (supportedTypes.Count == 0)
            {
                supportedTypes.Add(AlfaViewEntry.Types.ContentAreaShowPageView);
            }

            AlfaDataSet dataSet = new AlfaDataSet(); ; ;

            dataSet = Cntx.CreateDataSet("", "");

            dataSet.AddColumn(ColNames.Picture, AlfaValueType.String, false);
            dataSet.AddColumn(ColNames.Selected, AlfaValueType.Boolean, false);
            dataSet.AddColumn(ColNames.ItemName, AlfaValueType.String, true);
            dataSet.AddColumn(ColNames.ItemType, AlfaValueType.String, false);
            dataSet.AddColumn(ColNames.Hint, AlfaValueType.String, false);

            // Column indexes are read after the columns exist, so the captions below attach to the
            // right columns.
            int colName = dataSet.GetColIndex(ColNames.ItemName);
            int colSelected = dataSet.GetColIndex(ColNames.Selected);
            int colHint = dataSet.GetColIndex(ColNames.Hint);

            dataSet.Info = new AlfaDataSetInfo();
            dataSet.Info.ShowRowNumbers = false;
            dataSet.Info.ShowSelectRowColumn = false;
            dataSet.Info.PersistClientSideState = false;

            dataSet.Info.CreateColInfo("", dataSet.GetColIndex(ColNames.Picture));
            dataSet.Info.CreateColInfo(Tr.TranslateMM("Content Page Name"), colName);
            dataSet.Info.CreateColInfo(Tr.TranslateMM("Hint"), colHint);
            // The Selected column is captioned "Visible" and drawn as a switch.
            dataSet.Info.CreateColInfo(Tr.TranslateMM("Visible"), colSelected).BooleanStyle = CheckBoxStyle.Switch;

            // Pages in Expand
            CA_CustomizationManager cm = Cntx.ModelSource.ServiceProvider.GetService<CA_CustomizationManager>();
            AlfaObjectViewDef originalOV = mainPo.View.ObjectView.ObjectViewDef;
            // Item1 is the user's customized definition; its pages are read without the
            // default-visibility check, so default-hidden pages still appear as candidates.
            AlfaObjectViewDef customizedOV = cm.GetObjectDefinition(mainPo.View.ObjectView, originalOV).Item1;
            var expandPages = GetVisiblePages(customizedOV, false);
            // With no candidate pages, the list has columns but no rows, and initialDataSet stays
            // as it was.
            if ((expandPages == null) || (expandPages.Count == 0))
            {
                return dataSet;
            }

            // Current pages use the default-visibility check, so default-hidden pages fall into
            // the later groups and start switched off.
            List<AlfaViewEntry> currentPages = GetVisiblePages(originalOV);

            // Pages added from repository
            var repoTable = new ContentAreaRepository.ViewConfigurationTable(Cntx.ModelSource);
            // The current user's repository items, kept only when their ParentCA equals this
            // content area's name.
            var repoPages = repoTable.ReadPageRepositorytems(Cntx.ModelSource.User.Reference).Where(p => ((AlfaViewEntry)p).ParentCA == originalOV.Name).ToList();

            // Drops repository pages the user created whose config name matches a current page;
            // pages created by others stay even when the config names match.
            var repoPagesFiltered = repoPages.Where(p => !currentPages.Any(c => c.ConfigName == p.ConfigName && (p.CreatorRef == Cntx.ModelSource.User.Reference))).ToList();


            // counter runs across all three groups, so each row gets a distinct reference.
            int counter = 0;

            // Visible (current) ones
            List<string> addedEntries = new List<string>();
            AddEntriesToDataset(dataSet, currentPages, addedEntries, repoPages, ref counter, PageSource.Mine, customizedOV.Name);

            // newDs copies the columns but not the rows, so the sort below touches only the second
            // and third groups.
            AlfaDataSet newDs = new AlfaDataSet();
            newDs.CopyFrom(dataSet);
            newDs.Rows.Clear();

            // My custom ones
            if (expandPages != null)
            {
                AddEntriesToDataset(newDs, expandPages, addedEntries, repoPages, ref counter, PageSource.Expand, customizedOV.Name);
            }

            // Repo ones
            AddEntriesToDataset(newDs, repoPagesFiltered.Select(e => (AlfaViewEntry)e).ToList(), addedEntries, repoPages, ref counter, PageSource.ContRepo, customizedOV.Name);

            newDs.Sort();
            // fill dataset
            dataSet.AddDataSet(newDs, false);

            if (dataSet != null)
                dataSet.GenerateRowID();

            // The snapshot is taken only once, until a submit clears it.
            if (initialDataSet == null)
            {
                initialDataSet = new AlfaDataSet();
                initialDataSet.CopyFrom(dataSet);
            }

            return dataSet;
        }

        /// <summary>
        /// Appends one row per entry whose id is not yet in addedEntries and stores the entry in
        /// the row's Tag. The id is ConfigName_Type for repository show-page entries and Name_Type
        /// otherwise. Example: a current page named Sales yields Sales_ContentAreaShowPageView, and
        /// the same entry in the Expand group is then skipped.
        /// </summary>
        private void AddEntriesToDataset(AlfaDataSet ds, List<AlfaViewEntry> entries, List<string> addedEntries, List<ContRepoViewEntry> repoPages, ref int counter, PageSource ps, string caName)
        {
            // Added to current Content Area
            var onlyAdded = new List<ContRepoViewEntry>();
            // For Mine and ContRepo, collects the repository items whose sharing mode decides the
            // icon. For Mine, that is the item the user created with the same caption as each
            // custom-named page; for ContRepo, it is every entry.
            if (ps == PageSource.Mine || ps == PageSource.ContRepo)
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    AlfaViewEntry subEntry = entries[i];
                    if (ps != PageSource.ContRepo)
                    {
                        if (ps == PageSource.Mine)
                        {
                            // Finds entries that came from the repo and added to the CA or added from the CA
                            if (CA_CustomizationManagerDef.IsCustomPageName(subEntry.Name, caName))
                            {
                                var foundItem = repoPages.Find(p => ((AlfaViewEntry)p).Caption == subEntry.Caption && p.CreatorRef == Cntx.ModelSource.User.Reference);
                                if (foundItem != null)
                                    onlyAdded.Add(foundItem);
                            }
                        }
                    }
                    else
                    {
                        // In the repository group the entries are the repository items themselves.
                        onlyAdded.Add(subEntry as ContRepoViewEntry);
                    }

                }
            }

            if ((ps == PageSource.Mine || ps == PageSource.ContRepo) && onlyAdded.Any())
            {
                // Sharing modes are filled in before the rows are written, because GetItemPicture
                // reads them.
                GetRepoPagesSharingModes(onlyAdded);
            }

            for (int i = 0; i < entries.Count; i++)
            {

                AlfaViewEntry subEntry = entries[i];
                // The row shows the caption if set and the name otherwise, translated.
                string name = Tr.TranslateMM(!string.IsNullOrEmpty(subEntry.Caption) ? subEntry.Caption : subEntry.Name);

                string id = ps == PageSource.ContRepo && subEntry.Type == AlfaViewEntry.Types.ContentAreaShowPageView ?
                    $"{subEntry.ConfigName}_{subEntry.Type}" :
                    $"{subEntry.Name}_{subEntry.Type}";

                if (!addedEntries.Contains(id))
                {
                    addedEntries.Add(id);

                    ds.AddEmptyRow();
                    string hint = Tr.TranslateMM(subEntry.Description);
                    PageSource innerPs = ps;
                    AlfaViewEntry pictureEntry = subEntry;

                    // Among current pages, only those with a custom page name count as the user's
                    // own. Such a page takes its icon from its repository item, so the icon shows
                    // the sharing mode; all other current pages get the system icon.
                    if (ps == PageSource.Mine)
                    {
                        // if page it's not coming from repo, it is Expand
                        if (CA_CustomizationManagerDef.IsCustomPageName(subEntry.Name, caName))
                        {
                            innerPs = PageSource.Mine;
                            if (innerPs == PageSource.Mine)
                            {
                                var foundPage = repoPages.Find(p => ((AlfaViewEntry)p).Caption == subEntry.Caption && p.CreatorRef == Cntx.ModelSource.User.Reference);
                                if (foundPage != null)
                                    pictureEntry = foundPage;
                            }
                        }
                        else
                        {
                            innerPs = PageSource.Expand;
                        }
                    }

                    // Only current pages that are Visible start switched on. Example: a page shown
                    // only through the Expand or repository group starts off.
                    bool bSelected = ps == PageSource.Mine && subEntry.Visibility == Visibility.Visible;

                    ds.PutValue(ds.Count - 1, ColNames.Picture, GetItemPicture(innerPs, pictureEntry));
                    ds.PutValue(ds.Count - 1, ColNames.ItemName, name);
                    ds.PutValue(ds.Count - 1, ColNames.Selected, bSelected);
                    ds.PutValue(ds.Count - 1, ColNames.Hint, hint);

                    // The row reference uses the running counter, so references stay distinct
                    // across the groups.
                    ds[ds.Count - 1].Reference = new AlfaReference(1, counter++);
                    ds[ds.Count - 1].Tag = subEntry;
                }
            }
        }

        /// <summary>
        /// Fetches the sharing modes for the items' view config references, for the current user,
        /// in one call and stores each mode on its entry.
        /// </summary>
        private void GetRepoPagesSharingModes(List<ContRepoViewEntry> entries)
        {
            var refs = new AlfaRefArray(entries.Select(p => p.ViewConfigRef).ToList());

            var modes = new ContentAreaRepository.ViewConfigurationTable(Cntx.ModelSource).
                GetContRepoItemsSharingModes(refs, Cntx.ModelSource.User.Reference, 
                    ContentAreaRepository.ViewConfigurationTable.EntryType.CAPage);

            foreach (var entry in entries)
            {
                entry.SharingMode = modes[entry.ViewConfigRef];
            }
        }

        /// <summary>
        /// Chooses an icon name from the row's source and, for repository items, their sharing
        /// mode, then wraps it as an image definition for the list's image column. Mine gives the
        /// sharing icon for a repository item and the my-page icon otherwise. Expand and
        /// AdminDefault give the system icon, ContRepo gives the sharing icon, and None leaves the
        /// name empty.
        /// </summary>
        private string GetItemPicture(PageSource ps, AlfaViewEntry anEntry)
        {
            Dictionary<ContRepoViewEntry.EntrySharingMode, string> icoMap = new Dictionary<ContRepoViewEntry.EntrySharingMode, string>()
            {
                {ContRepoViewEntry.EntrySharingMode.Owner, "Page-Added-to-Repository" },
                {ContRepoViewEntry.EntrySharingMode.SharedAndOwned, "Page-Shared-with-others" },
                {ContRepoViewEntry.EntrySharingMode.Shared, "Page-Shared-with-me" }
            };
            string iconName = "";
            switch (ps)
            {
                case PageSource.Mine:
                    ContRepoViewEntry? cnrp = anEntry as ContRepoViewEntry;
                    if (cnrp != null)
                    {
                        iconName = icoMap[cnrp.SharingMode];
                    }
                    else
                    {
                        iconName = "Page-My-Page";
                    }
                    break;
                case PageSource.Expand:
                case PageSource.AdminDefault:
                    iconName = "Page-Sytem";
                    break;
                case PageSource.ContRepo:
                    {
                        iconName = icoMap[(anEntry as ContRepoViewEntry).SharingMode];
                        break;
                    }
            }
            return GenericListDef.ListOptionsDef.CreateImageDefinitionString(iconName, AlfaIconType.OriginalImage.ToString(), "");
        }

        /// <summary>
        /// Takes the list's current data set, with the user's switch changes and row order, and
        /// hands it to SubmitControls.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnSubmit(IAlfaView aView, IAlfaControl aControl)
        {
            AlfaDataSet ds = ((AlfaControl)aView.FindControl(ContentAreaAddContentSubView.ListControlName)).DataSet;
            SubmitControls(aView, ds, aControl);
        }

        /// <summary>
        /// Column names shared by the data set, the list definition and the Selected lookup in
        /// SubmitControls.
        /// </summary>
        internal static class ColNames
        {
            internal const string ItemName = "ItemName";
            internal const string ItemType = "ItemType";
            internal const string Hint = "Hint";
            internal const string Selected = "Selected";
            internal const string Picture = "Picture";
        }
    }
}
