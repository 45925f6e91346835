/*
 * Lets a user choose which pages of a content area's object view are shown, through a checkable,
 * reorderable list. OnEnterView stores the presentation object from the view globals and
 * configures the list columns. OnGetListData then builds rows from three sources, each row tagged
 * with its view entry: the currently visible pages, the pages of the admin or original definition,
 * and the user's repository pages. On the button click, SubmitControls turns the list's dataset,
 * in its current row order, into a page list. That list replaces the visible pages of the live
 * definition and is saved through the customization manager. OnEnterView must set mainPo before
 * the other handlers run, since they read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using static AlfaCore.ContentAreaRepository.ViewConfigurationTable;
using ContentAreaRepository = AlfaCore.ContentAreaRepository;
using MibeNor;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    [AlfaClass("ViewHandler")]
    public class ContentAreaShowHidePageSubViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Copied into the list's CanReorder option by SetupListDef; the submitted row order
        /// becomes the saved page order.
        /// </summary>
        private bool bCanReorder = true;
        private AlfaControl cboControl;
        /// <summary>
        /// Presentation object whose view's object definition is edited; set in OnEnterView and
        /// dereferenced by GetVisiblePages, GetDataSet and SubmitControls.
        /// </summary>
        AlfaPresentationObject mainPo;

        private List<AlfaViewEntry.Types> supportedTypes = new List<AlfaViewEntry.Types>();
        /// <summary>
        /// Snapshot of the first dataset built after entering or after a successful submit;
        /// GetDataSet fills it only while it is null, and SubmitControls clears it.
        /// </summary>
        AlfaCore.AlfaDataSet initialDataSet;

        /// <summary>
        /// Each row's Tag must hold a TorlafenViewEntry, as set by AddEntriesToDataset; rows
        /// without one add null to the selected or deselected list.
        /// </summary>
        public void SubmitControls(IAlfaView aView, AlfaCore.AlfaDataSet ds, IAlfaControl aControl)
        {
            // Every exception, including the one raised when no page is selected, is caught here
            // and shown as the view's error; a failed submit leaves the definition unsaved.
            try
            {
                AlfaObjectViewDef viewDef = mainPo.View.ObjectView.ObjectViewDef;
                AlfaModelSource Src = Cntx.ModelSource;
                CA_CustomizationManager cmgr = Src.ServiceProvider.GetRequiredService<CA_CustomizationManager>();

                AlfaCore.ContentAreaRepository.ViewConfigurationTable repo = new AlfaCore.ContentAreaRepository.ViewConfigurationTable(Src);

                var currentEntries = viewDef.Entries;
                // Visible pages are captured before any entry's Visibility is changed below, so
                // the checks use the state the list was built from.
                var currentVisiblePages = currentEntries.Where(p => p.Visibility == Visibility.Visible).ToList();

                var selectedItems = new List<AlfaViewEntry>();
                var deselectedItems = new List<AlfaViewEntry>();
                // Rows are read in dataset order, so a page the user moved in the list keeps its
                // new position in the saved definition.
                for (int i = 0; i < ds.Count; i++)
                {
                    bool selected = ds.GetBool(i, ColNames.Selected);
                    AlfaViewEntry tag = ds[i].Tag as AlfaViewEntry;
                    if (selected)
                    {
                        selectedItems.Add(tag);
                    }
                    else
                    {
                        deselectedItems.Add(tag);
                    }
                }

                var newAdminDefinition = new List<QuanoLix.AlfaViewEntry>();

                // Four cases: a page that is already visible is kept as is; a page that is present
                // but hidden is made visible; a repository page not in the definition is copied
                // into a new entry with a fresh custom page name and instantiated in the
                // repository; anything else is added unchanged.
                foreach (var item in selectedItems)
                {
                    if (currentVisiblePages.Contains(item))
                    {
                        newAdminDefinition.Add(item);
                    }
                    else if (currentEntries.Contains(item))
                    {
                        newAdminDefinition.Add(item);
                        item.Visibility = QuanoLix.Visibility.Visible;
                    }
                    else if (item is QuanoLix.ContRepoViewEntry repoPage)
                    {
                        // The repository entry itself is not stored; its data is copied into a
                        // plain view entry, so the definition holds an ordinary page under a new
                        // name.
                        var entry = new QuanoLix.AlfaViewEntry();
                        XmlSerializableUtils.CopyTo(repoPage, entry);
                        entry.Name = CA_CustomizationManagerDef.GetNewCustomPageName();
                        repo.InstantiateRepositoryPage(entry);
                        newAdminDefinition.Add(entry);
                    }
                    else
                    {
                        newAdminDefinition.Add(item);
                    }
                }

                // Unchecked pages survive only as hidden entries, and only when they are already
                // in the definition and the customization manager reports them as end-user pages;
                // other unchecked pages are left out of the new list.
                foreach (var item in deselectedItems)
                {
                    var entryExistsInDef = currentEntries.Contains(item);
                    if (entryExistsInDef && cmgr.IsEndUserPage(mainPo.View.ObjectView, viewDef, item.Name))
                    {
                        item.Visibility = QuanoLix.Visibility.Hidden;
                        newAdminDefinition.Add(item);
                    }
                }

                // For example, every row unchecked and none of them end-user pages gives an empty
                // list, which is rejected rather than saving a view without pages.
                if (newAdminDefinition.Count == 0)
                {
                    throw new AlfaCoreException(Tr.Translate(AlfaError.NoPagesSelected.GetDescription()));
                }

                // Only the pages GetVisiblePages reports for the live definition are removed;
                // hidden, excluded or condition-filtered pages and non-page entries stay, and the
                // new list is appended after them.
                List<AlfaViewEntry> currPages = GetVisiblePages(viewDef);

                var items = viewDef.Entries.FindAll(item => item.Type == AlfaViewEntry.Types.Page);
                foreach (var item in items)
                {
                    if (currPages.Contains(item))
                    {
                        viewDef.Entries.Remove(item);
                    }
                }

                viewDef.Entries.AddRange(newAdminDefinition);

                cmgr.SaveObjectDefinition(viewDef, mainPo.View.ObjectView);
                // Clearing the snapshot lets the next GetDataSet record the saved state as the new
                // starting point.
                initialDataSet = null;
            } catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetListData(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.DataSet = GetDataSet();
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            // Without a presentation object under this key, the handler returns and leaves the
            // list unconfigured.
            mainPo = (AlfaPresentationObject)aView.Globals[AlfaPresentationObjectSubView.GlobalVarsObjectKey];
            if (mainPo == null)
            {
                return;
            }

            try
            {
                var viewBaseRef = aView.BaseReference;
                if (mainPo.Globals[ContentAreaAddContentSubView.ObjConfInst] != null)
                {
                    var objRef = ((AlfaInstance)mainPo.Globals[ContentAreaAddContentSubView.ObjConfInst]).Reference;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }

            // Expects the view to hold the list control under the shared name with a
            // GenericListDef; otherwise the following lines fail.
            var ctrl = aView.FindControl(ContentAreaAddContentSubView.ListControlName) as AlfaControl;
            var listDef = ctrl.ControlDef as GenericListDef;

            SetupListDef(listDef);
        }

        private void SetupListDef(QuanoLix.GenericListDef listDef)
        {
            // Column names here must match the dataset columns GetDataSet creates; both take them
            // from ColNames.
            listDef.ListOptions.CanToggleAllSelection = false;
            listDef.ListOptions.ShowColHeaders = false;
            listDef.ListOptions.CanReorder = bCanReorder;

            listDef.ListOptions.SearchedColumns.Add(ColNames.ItemName);

            QuanoLix.GenericListDef.ListOptionsDef l = listDef.ListOptions;

            // Three visible columns: the icon, the page name with the Hint column as its hint, and
            // the Visible checkbox.
            l.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Image, ColNames.Picture, "", "", "");
            l.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Text, ColNames.ItemName, "", "Hint", "");
            l.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Boolean, ColNames.Selected, "", "", "", true);

            l.CanDragRowColName = ColNames.Selected;

        }

        /// <summary>
        /// Returns the page entries of objViewDef that pass four checks: not Hidden, visibility
        /// conditions pass, workspace matches, and not marked excluded by the object view's
        /// customization for that definition name. Entries without a customization record are kept.
        /// </summary>
        public List<AlfaViewEntry> GetVisiblePages(QuanoLix.AlfaObjectViewDef objViewDef)
        {
            List<AlfaViewEntry> result = new List<AlfaViewEntry>();
            AlfaObjectView objView = mainPo.View.ObjectView;

            AlfaObjectViewCstm objViewCustmntn = objView.GetObjectViewCustomization(objViewDef.Name);
            IEnumerable<AlfaViewEntry> entries = objViewDef.Entries.Cast<AlfaViewEntry>();

            IEnumerable<AlfaViewEntry> pages = entries.Where(en => en.Type == AlfaViewEntry.Types.Page).ToList();
            foreach (AlfaViewEntry aViewEntry in pages)
            {
                bool visibleViaAdmin = aViewEntry.Visibility != Visibility.Hidden;
                // The formatted text names the view and the entry for the condition evaluation.
                bool isVisibleAndMatchesWorkspace = objView.ExecutionConditions(aViewEntry.VisibilityConditions, string.Format(Tr.Translate("Object View {0} Entry {1}"), objViewDef.Name, aViewEntry.Name)) && Cntx.ModelSource.Solution.IsMatchWorkspaces(aViewEntry, objView.FullClassName);

                if (visibleViaAdmin && isVisibleAndMatchesWorkspace)
                {
                    AlfaViewEntryCstm entry = null;

                    if (objViewCustmntn != null)
                    {
                        entry = objViewCustmntn.Entries.Find(aViewEntry);
                    }

                    if ((entry == null) || !entry.IsExcluded)
                        result.Add(aViewEntry);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the list rows in three groups that share one duplicate-key list and one reference
        /// counter. Currently visible pages come first; the reference definition's pages and the
        /// repository pages follow, sorted together and appended after them.
        /// </summary>
        public AlfaDataSet GetDataSet()
        {
            supportedTypes = [AlfaViewEntry.Types.Page];

            if (supportedTypes.Count == 0)
                supportedTypes.Add(AlfaViewEntry.Types.Page);

            var result = new AlfaDataSet();

            result = Cntx.CreateDataSet("", "");

            result.AddColumn(ColNames.Picture, AlfaValueType.Text, false);
            result.AddColumn(ColNames.Selected, AlfaValueType.Boolean, false);
            result.AddColumn(ColNames.ItemName, AlfaValueType.Text, true);
            result.AddColumn(ColNames.ItemType, AlfaValueType.Text, false);
            result.AddColumn(ColNames.Hint, AlfaValueType.Text, false);

            int ItemNameInd = result.GetColIndex(ColNames.ItemName);
            int SelectedInd = result.GetColIndex(ColNames.Selected);
            int HintInd = result.GetColIndex(ColNames.Hint);

            result.Info = new AlfaDataSetInfo();
            result.Info.ShowRowNumbers = false;
            result.Info.ShowSelectRowColumn = false;
            result.Info.PersistClientSideState = false;

            result.Info.CreateColInfo("", result.GetColIndex(ColNames.Picture));

            result.Info.CreateColInfo(Tr.TranslateMM("Content Page Name"), ItemNameInd);
            result.Info.CreateColInfo(Tr.TranslateMM("Hint"), HintInd);
            result.Info.CreateColInfo(Tr.TranslateMM("Visible"), SelectedInd).BooleanStyle = CheckBoxStyle.CheckBox;


            CA_CustomizationManager customizationMngr = Cntx.ModelSource.ServiceProvider.GetService<CA_CustomizationManager>();

            var viewDef = mainPo.View.ObjectView.ObjectViewDef;
            // The user-source definition is preferred and the original definition is the fallback;
            // when no user definition exists, its pages are shown as Expand rather than
            // AdminDefault.
            var adminObjDef = customizationMngr.GetObjectDefinition<AlfaObjectViewDef>(mainPo.View.ObjectView, viewDef, CA_CustomizationManagerDef.DefinitionSource.User).Item1;
            var expandObjDef = customizationMngr.GetObjectDefinition<AlfaObjectViewDef>(mainPo.View.ObjectView, viewDef, CA_CustomizationManagerDef.DefinitionSource.Original).Item1;

            AlfaObjectViewDef adminConf = null;

            if (adminObjDef != null)
                adminConf = adminObjDef;
            else
                adminConf = expandObjDef;

            List<AlfaViewEntry> adminDefinedPages = GetVisiblePages(adminConf);

            // When the reference definition has no visible pages, the dataset is returned with
            // columns and no rows, so current pages are not listed either.
            if (adminDefinedPages == null || adminDefinedPages.Count == 0)
                return result;

            List<AlfaViewEntry> currentPages = GetVisiblePages(viewDef);

            // Get Repository Entries
            ContentAreaRepository.ViewConfigurationTable repoTbl = new ContentAreaRepository.ViewConfigurationTable(Cntx.ModelSource);
            var paeViewConfEntries = repoTbl.ReadPageRepositorytems(Cntx.ModelSource.User.Reference);

            List<ContRepoViewEntry> repoEntries = paeViewConfEntries.Where(p => p.ParentCA == viewDef.Name).ToList();
            // A repository entry is left out only when a current page has the same ConfigName and
            // the entry was created by the current user; entries created by others stay even when
            // a current page matches.
            List<ContRepoViewEntry> repoPages = repoEntries.Where(p => !currentPages.Any(c => c.ConfigName == p.ConfigName && p.CreatorRef == Cntx.ModelSource.User.Reference)).ToList();

            int counter = 0;
            List<string> addedEntries = new List<string>();

            // Add the enties that are currently visible in the view
            AddEntriesToDataset(result, currentPages, addedEntries, repoEntries, ref counter, adminObjDef, PageSource.Mine);

            // Copying and then clearing the rows leaves an empty dataset with the same columns, so
            // the second and third groups can be sorted without moving the current pages.
            var apitAllEntries = new AlfaDataSet();
            apitAllEntries.CopyFrom(result);
            apitAllEntries.Rows.Clear();

            // Add the Admin definitions pages
            if (adminDefinedPages != null)
            {
                AddEntriesToDataset(apitAllEntries, adminDefinedPages, addedEntries, repoEntries, ref counter, null, adminObjDef != null ? PageSource.AdminDefault : PageSource.Expand);
            }

            // Add the Repository Entries
            AddEntriesToDataset(apitAllEntries, repoPages.Select(e => (AlfaViewEntry)e).ToList(), addedEntries, repoEntries, ref counter, null, PageSource.ContRepo);

            // Only these rows are sorted; current pages keep the order of the live definition at
            // the top of the list.
            apitAllEntries.Sort();

            result.AddDataSet(apitAllEntries);

            if (result != null)
            {
                // Row IDs are generated after all groups are merged, so they cover the whole list.
                result.GenerateRowID();
            }

            //After calling the event responsible for  generate the Rows ID ,  we create the dataset that represents the current visible entries .           
            if (initialDataSet == null)
            {
                initialDataSet = new AlfaCore.AlfaDataSet();
                initialDataSet.CopyFrom(result);
            }

            return result;
        }

        /// <summary>
        /// Adds one row per entry whose key is not yet in addedEntries, in two passes. The first
        /// pass gathers the repository entries whose icon depends on a sharing mode and loads those
        /// modes in one call. The second pass writes the rows, so the modes are set before
        /// GetItemPicture reads them.
        /// </summary>
        private void AddEntriesToDataset(AlfaDataSet ds, List<AlfaViewEntry> entries, List<string> addedEntries, List<ContRepoViewEntry> repoPages, ref int counter, AlfaObjectViewDef adminConf, PageSource ps)
        {
            var repoEntries = new List<ContRepoViewEntry>();

            // Admin and Expand groups get no sharing icons, so only Mine and ContRepo entries are
            // collected.
            if (ps == PageSource.Mine || ps == PageSource.ContRepo)
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    var subEntry = entries[i];

                    var subEntryPs = ps;

                    if(ps == PageSource.ContRepo)
                    {
                        repoEntries.Add(subEntry as ContRepoViewEntry);
                    }
                    else if(ps == PageSource.Mine && CA_CustomizationManager.IsCustomPageName(subEntry.Name))
                    {
                        if(adminConf == null)
                            subEntryPs = PageSource.Mine;
                        else
                            subEntryPs = adminConf.Entries.Any(e => e.Name == subEntry.Name) ? PageSource.AdminDefault : PageSource.Mine;

                        if(subEntryPs == PageSource.Mine)
                        {
                            var repoEntry = repoPages.Find(p => p.Caption == subEntry.Caption && p.CreatorRef == Cntx.ModelSource.User.Reference);
                            if (repoEntry != null)
                            {
                                repoEntries.Add(repoEntry);
                            }
                        }
                    }
                }
            }

            if (repoEntries.Any())
            {
                GetRepoPagesSharingModes(repoEntries);
            }

            for (int i = 0; i < entries.Count; i++)
            {
                var subEntry = entries[i];
                string itemName = Tr.TranslateMM(string.IsNullOrEmpty(subEntry.Caption) ? subEntry.Name : subEntry.Caption);
                // Repository pages are keyed by ConfigName and others by Name. For example, a page
                // named Orders gives Orders_Page, and a later entry with the same key from another
                // group is skipped.
                string entryName = (ps == PageSource.ContRepo && subEntry.Type == AlfaViewEntry.Types.Page) ? subEntry.ConfigName : subEntry.Name;
                string dsUID = $"{entryName}_{subEntry.Type}";

                if (!addedEntries.Contains(dsUID))
                {
                    addedEntries.Add(dsUID);

                    ds.AddEmptyRow();
                    string desc = Tr.TranslateMM(subEntry.Description);
                    var subEntryPs = ps;
                    AlfaViewEntry pictureEntry = subEntry;

                    // A custom page of the user's own is shown as admin default when the admin
                    // definition has a page of that name; otherwise it takes its icon from the
                    // user's repository entry with the same caption, so it gets a sharing icon.
                    if (ps == PageSource.Mine)
                    {
                        if (CA_CustomizationManager.IsCustomPageName(subEntry.Name))
                        {
                            if (adminConf == null)
                                subEntryPs = PageSource.Mine;
                            else
                                subEntryPs = adminConf.Entries.Any(e => e.Name == subEntry.Name) ? PageSource.AdminDefault : PageSource.Mine;

                            if (subEntryPs == PageSource.Mine)
                            {
                                var repoEntry = repoPages.Find(p => p.Caption == subEntry.Caption && p.CreatorRef == Cntx.ModelSource.User.Reference);
                                if (repoEntry != null)
                                {
                                    pictureEntry = repoEntry;
                                }
                            }
                        }
                        else
                        {
                            // A non-custom page the user sees comes from the definition: it is
                            // shown as AdminDefault when a user definition exists and as Expand
                            // otherwise.
                            subEntryPs = adminConf == null ? PageSource.Expand : PageSource.AdminDefault;
                        }
                    }

                    // Only rows of currently visible pages start checked; admin, original and
                    // repository rows start unchecked.
                    bool selected = (ps == PageSource.Mine) && subEntry.Visibility == Visibility.Visible;

                    ds.PutValue(ds.Count - 1, ColNames.Picture, GetItemPicture(subEntryPs, pictureEntry));
                    ds.PutValue(ds.Count - 1, ColNames.ItemName, itemName);
                    ds.PutValue(ds.Count - 1, ColNames.Selected, selected);
                    ds.PutValue(ds.Count - 1, ColNames.Hint, desc);

                    // counter is passed by reference across all calls, so references run 0, 1, 2
                    // and onward over the whole dataset without repeats.
                    ds[ds.Count - 1].Reference = new AlfaReference(1, counter++);

                    // SubmitControls reads this tag back to know which entry each row stands for.
                    ds[ds.Count - 1].Tag = subEntry;
                }
            }
        }

        /// <summary>
        /// Fetches the sharing modes of all given entries in one call, keyed by ViewConfigRef, and
        /// writes each mode back onto its entry.
        /// </summary>
        private void GetRepoPagesSharingModes(List<ContRepoViewEntry> entries)
        {
            var modes = new ContentAreaRepository.ViewConfigurationTable(Cntx.ModelSource).GetContRepoItemsSharingModes(new AlfaRefArray(entries.Select(p => p.ViewConfigRef).ToList()), Cntx.ModelSource.User.Reference, new EntryType[] { EntryType.View });
            foreach (var entry in entries)
            {
                entry.SharingMode = modes[entry.ViewConfigRef];
            }
        }

        /// <summary>
        /// Mine marks currently visible pages, AdminDefault marks pages of the user-source
        /// definition, Expand marks pages of the original definition, and ContRepo marks pages from
        /// the user's repository.
        /// </summary>
        internal enum PageSource
        {
            None,
            Expand,
            AdminDefault,
            ContRepo,
            Mine
        }

        /// <summary>
        /// Picks the icon name for a row: a sharing-mode icon for repository entries, a my-page
        /// icon for the user's own plain pages, a system icon for admin and original pages, and an
        /// empty name for None.
        /// </summary>
        private string GetItemPicture(PageSource ps, AlfaViewEntry anEntry)
        {
            // Icons exist for three sharing modes; the lookup uses the entry's SharingMode as set
            // by GetRepoPagesSharingModes.
            Dictionary<ContRepoViewEntry.EntrySharingMode, string> mode2image = new Dictionary<ContRepoViewEntry.EntrySharingMode, string>()
            {
                { ContRepoViewEntry.EntrySharingMode.Owner, "Page-Added-to-Repository" },
                { ContRepoViewEntry.EntrySharingMode.SharedAndOwned, "Page-Shared-with-others" },
                { ContRepoViewEntry.EntrySharingMode.Shared, "Page-Shared-with-me" }
            };

            string img = "";
            switch (ps)
            {
                case PageSource.Mine:
                    var repEntry = anEntry as ContRepoViewEntry;
                    if (repEntry != null)
                    {
                        img = mode2image[repEntry.SharingMode];
                    }
                    else
                    {
                        img = "Page-My-Page";
                    }
                    break;
                case PageSource.Expand:
                case PageSource.AdminDefault:
                    img = "Page-Sytem";
                    break;
                case PageSource.ContRepo:
                    img = mode2image[(anEntry as ContRepoViewEntry).SharingMode];
                    break;
            }

            return GenericListDef.ListOptionsDef.CreateImageDefinitionString(img, AlfaIconType.SVG.ToString(), "");
        }

        /// <summary>
        /// The list control's dataset carries the user's checkbox changes and row order, which
        /// SubmitControls turns into the saved definition.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnSubmit(IAlfaView aView, IAlfaControl aControl)
        {
            var ctrl = aView.FindControl(ContentAreaAddContentSubView.ListControlName) as AlfaControl;

            var ds = ctrl.DataSet;

            SubmitControls(aView, ds, aControl);

            
        }

        /// <summary>
        /// Shared by GetDataSet and SetupListDef so that the dataset columns and the list columns
        /// line up.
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
