using QuanoLix;
using MibeNor;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using QuanoLix.Utilities;
using AlfaCore;
using ContentAreaRepository = AlfaCore.ContentAreaRepository;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using static PrideRen.AlfaView;
using static PrideRen.AlfaPresentationObject.CockpitEmbeddedFilteSummaryDef;

namespace PrideRen {
    public partial class AlfaObjectView : AlfaCodeHandler {
        /// <summary>
        /// Create the instances in memory of the instances in the bookmark
        /// </summary>
        /// <param name="bm"></param>
        protected void CreateBookMarkContextInstances(AppBookMark bm) {
            // Bookmark instances are matched to memory by class only. The first in-memory instance
            // of that class is overwritten; if there is none, the bookmark instance is added.
            for(int cont = 0; cont < bm.ContextInstances.Count; cont++) {
                AlfaInstance inst = bm.ContextInstances[cont];
                //Is this instance already in memory?
                AlfaInstArray iArr = new AlfaInstArray();
                ms.GetClassInstances(inst.Class, iArr);
                if(iArr.Count == 0) {
                    //not in memory, add it
                    ms.AddInstanceIntoMemory(inst, true);
                }
                else {
                    //Copy over
                    iArr[0].Set(inst);
                }
            }
        }
        /// <summary>
        /// Returns the first button in the tree
        /// </summary>
        /// <returns></returns>
        public AlfaButton GetFirstButton() {
            AlfaButton fb = contentRoot;
            // Follows the first child at each level down from the content root, so this returns
            // the deepest first descendant. If the root has no children, the root itself is
            // returned.
            while(fb.MenuItems.Count > 0) {
                fb = fb.MenuItems[0];
            }
            return fb;
        }
        /// <summary>
        /// Return the first leaf from a given button
        /// </summary>
        /// <param name="aBtn"></param>
        /// <returns></returns>
        public AlfaButton GetFirstLeaf(AlfaButton aBtn) {
            while(aBtn.MenuItems.Count > 0) {
                aBtn = aBtn.MenuItems[0];
            }
            return aBtn;
        }
        /// <summary>
        /// Gets the string values to be used in a base instance view.
        /// The string are the instanceid and a txt file holding the image (if applicable)
        /// </summary>
        protected virtual String GetBaseInstanceImage() {
            string fileData = String.Empty;
            try {
                fileData = AlfaView.GetBaseRefImage(ms, BaseReference, FormatString, FormatSql);
            }
            catch(Exception e) {
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
            }
            return fileData;
        }
        /// <summary>
        /// Returns the bas eref using the code method OnGetBaseReference
        /// </summary>
        public AlfaReference GetBaseReferenceByMethod() {
            AlfaMethod method = methods.FindByType("OnGetBaseReference");
            // With no executor or no compiled method, this falls back to AlfaReference.Empty, as
            // it also does when the hook returns null or throws.
            if(codeExecutor == null || method == null || method.MethodInfo == null) {
                return AlfaReference.Empty;
            }
            //setup parameters
            object[] parameters = new object[] { this };

            try {
                AlfaReference resRef = (AlfaReference)codeExecutor.Execute(ms.Context, method.MethodInfo, parameters);
                if(resRef == null) {
                    return AlfaReference.Empty;
                }
                else {
                    return resRef;
                }
            }
            catch(Exception e) {
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                return AlfaReference.Empty;
            }
        }
        /// <summary>
        /// Performs code associated with the view entering state
        /// </summary>
        public void OnEnterMethod() {
            AlfaMethod method = methods.FindByType("OnEnterObjectView");
            if(codeExecutor == null || method == null || method.MethodInfo == null) {
                return;
            }
            //setup parameters
            object[] parameters = new object[] { this };

            try {
                // Hook exceptions are logged at debug level and not rethrown, so a failing hook
                // does not stop the view from entering.
                codeExecutor.Execute(ms.Context, method.MethodInfo, parameters);
            }
            catch(Exception e) {
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
            }
        }
        /// <summary>
        /// Create the caption for the object profile
        /// </summary>
        /// <param name="anInst">Instance for which the Profile is created</param>
        private void CreateProfileCaption(AlfaInstance anInst) {
            profileCaption = AlfaCore.Tr.Translate("Object Profile");
        }
        public void OpenItem(AlfaHtmlOperation anOp) {
            if (anOp == null)
                return;
            OpenItem(anOp.ButtonID);
        }
        /// <summary>
        /// Opens a content area item
        /// </summary>
        /// <param name="buttonID">Identifier of the button</param>
        public void OpenItem(String buttonID) {            
            AlfaButton openBtn = contentRoot.FindButtonById(buttonID);
            if(openBtn == null) {
                return;
            }

            // Content is cleared before navigating so the new item is not drawn on top of the
            // previous one. If the button Id is unknown, nothing is cleared.
            view.ClearContent();           
            NavigateToItem(openBtn, true);
            view.SubCaption = "";
        }
        /// <summary>
        /// Moves the entry to the last position
        /// </summary>
        /// <param name="values">View Entry Array</param>
        /// <param name="index">Index of the entry to be moved</param>
        /// <returns>The view entry array after the change</returns>
        private static AlfaViewEntryArray MoveToLast(AlfaViewEntryArray values, int index) {
            // Swaps the entry at index with the entry at position 2, leaving the rest of the order
            // unchanged. For example, with index 4, [a,b,c,d,e] becomes [a,b,e,d,c]. An index
            // below 1 or past the end returns the array unchanged.
            if(index < 1 || index >=  values.Count)
                return values;
            AlfaViewEntry temp = values[index];
            values[index] = values[2];
            values[2] = temp;
            return values;
        }
        private static AlfaButtonArray MoveToLast(AlfaButtonArray values, int index) {
            // Same swap with slot 2 for buttons. Unlike the entry overload, only index 0 is
            // rejected here.
            if(index ==  0 || index >= values.Count)
                return values;
            AlfaButton temp = values[index];
            values[index] = values[2];
            values[2] = temp;
            return values;
        }


        /// <summary>
        /// 
        /// Creates a new tab button
        /// </summary>
        /// <param name="aBtn"></param>
        /// <param name="aType"></param>
        /// <returns></returns>
        private AlfaButton CreateNewTabButton(AlfaButton aBtn, string aType) {
            AlfaButton tabBtn = new AlfaButton();

            tabBtn.View = aType;
            SetTabButtonContent(tabBtn, aBtn);
            tabRoot.MenuItems.Add(tabBtn);

            return tabBtn;
        }
        private void SetTabButtonContent(AlfaButton aTabBtn, AlfaButton aBtn) {
            aTabBtn.Id = aBtn.Id;
            aTabBtn.Name = aBtn.Name;
            aTabBtn.Caption = aBtn.Caption;
        }
        public void SaveSettings() {
            String hashKey = ObjectViewSettings.CreateHashKey(this);
            var settings = (ObjectViewSettings)ms.Solution.GetSettings(hashKey);
            // If no settings are stored yet, defaults are built from this view. The current tab
            // and item are copied only into settings that already exist.
            if(settings == null) {
                settings = new ObjectViewSettings(this);
            }
            else {
                AlfaButton aBtn = tabRoot.GetSelectedButton();
                if(aBtn != null)
                    settings.Tab = aBtn.Name;
                aBtn = contentRoot.GetSelectedButton();
                if(aBtn != null)
                    settings.Item = aBtn.Id;
            }

            ms.Solution.SetSettings(hashKey, settings);
        }
        private ObjectViewSettings GetSettings() {
            AlfaPresentationApp app = (AlfaPresentationApp)view.Application;
            if(app != null) {
                String hashKey = ObjectViewSettings.CreateHashKey(this);
                // The settings come from the application's in-memory hash rather than ms.Solution.
                // Null is returned only when the view has no application.
                var settings = (ObjectViewSettings)app.SettingsHash[hashKey];
                if(settings == null) {
                    settings = new ObjectViewSettings(this);
                }

                return settings;
            }

            return null;
        }
        /// <summary>
        /// Returns information about the definition of the 
        /// current object view.
        /// This information is used for debugging/maintenance
        /// purposes
        /// </summary>
        /// <returns></returns>
        public String GetDesignCodeInfo() {
            var def = objViewDef;
            String info = "";

            info += "Code Class = " + this.GetType().ToString() + "\r\n";
            if(def.AssemblyName != "") {
                info += "Assembly = " + def.AssemblyName + "\r\n";
            }
            else {
                info += "Assembly = <undefined>\r\n";
            }
            if(def.AssemblyClass != "") {
                info += "Class = " + def.AssemblyClass;
                Type clss = ms.AssemblyManager.GetClass(def.AssemblyName, def.AssemblyClass);
                if(clss == null) {
                    info += "<class not found>";
                }
                else {
                    // Appends each base type of the resolved class, one per indented line, up the
                    // inheritance chain.
                    while(clss != null) {
                        clss = clss.BaseType;
                        if(clss != null) {
                            info += "\r\n             " + clss.FullName;
                        }
                    }
                }
                info += "\r\n";
            }
            else {
                info += "Class = <undefined>\r\n";
            }
            if(def.Methods != null && def.Methods.Count > 0) {
                info += "Methods:\r\n";
                for(int cont = 0; cont < def.Methods.Count; cont++) {
                    AlfaMethod mth = def.Methods[cont];
                    String act = "true";
                    // A method counts as active only when its MethodInfo was resolved.
                    if(mth.MethodInfo == null) {
                        act = "false";
                    }
                    info += "    Name = " + mth.Name +
                            " Type = " + mth.Type +
                            " Active = " + act + "\r\n";
                }
            }

            return info;
        }

        /// <summary>
        /// Removes a selected page
        /// </summary>
        public bool RemoveSelectedPage() {
            bool result = false;
            AlfaButtonArray Buttons = this.TabRoot.MenuItems;
            // A single remaining page is never removed, so after removal at least one tab is left
            // to open.
            if(Buttons.Count > 1) {
                AlfaButton selectedButton = Buttons.Where(
                    (AlfaButton b) => {
                        return b.Selected;
                    }).FirstOrDefault();
                // The profile page can never be removed; the method returns false and nothing is
                // changed.
                if(selectedButton.View == "Profile")
                    return result;
                int position = Buttons.IndexOf(selectedButton);
                Buttons.RemoveAt(position);
                ContentRoot.MenuItems.Remove(selectedButton);
                //reselect the next valid one
                position = Math.Min(position, Buttons.Count - 1);
                var ccManager = ms.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
                string pageName = ccManager.GetPageName(selectedButton);
                var removedEntry = selectedButton.OvRuntimeOptions().ViewEntry;
                if(removedEntry != null) {
                    ObjectViewDef.Entries.Remove(removedEntry);
                }
                else if(selectedButton.OvRuntimeOptions().Cockpit != null)
                    this.objViewDef.Cockpits.Remove(selectedButton.OvRuntimeOptions().Cockpit);
                // The definition is saved before the page item configurations and data workbench
                // usages are deleted, and before the layout is updated.
                ccManager.SaveObjectDefinition(ObjectViewDef, this);
                if(removedEntry != null && removedEntry.SubEntries != null) {
                    ccManager.DeletePageItemsConfigurations(removedEntry, ms.User.Reference);
                    AlfaStrArray dwbConfigNames = new AlfaStrArray();
                    foreach(AlfaViewEntry ve in removedEntry.SubEntries) {
                        // Only data workbench sub-items whose config name has the
                        // "DataWorkbench_i_" prefix have their usage deleted; other sub-entries
                        // keep theirs.
                        if(ve.ConfigName.StartsWith("DataWorkbench_i_") &&
                            ve.Type == AlfaViewEntry.Types.DataWorkbench) {
                            dwbConfigNames.Add(ve.ConfigName);
                        }
                    }
                    if(dwbConfigNames.Count > 0) {
                        ContentAreaRepository.ViewConfigurationTable.DeleteDWBSubitemUsage(ms, dwbConfigNames);
                    }
                }
                var layout = ccManager.GetLayout(this);
                // The layout is keyed by page name; an empty page name is skipped so no layout
                // entry is removed for a page that has no name.
                if(layout != null && !string.IsNullOrEmpty(pageName) && layout.ContainsKey(pageName)) {
                    layout.Remove(pageName);
                    ccManager.SaveLayout(this, layout);
                }
                this.OpenItem(Buttons[position].Id);
                result = true;
            }
            return result;

        }

        /// <summary>
        /// Removes the currently selected item tab (person, kpi case, etc. as defined in Content Area)
        /// This operation only updates the in-memory definition of the view, 
        /// call SaveActiveClassSetting to persist the changes
        /// </summary>
        /// <param name="aBtn">THe button to remove</param>
        /// <returns></returns>
        public bool RemovePageItem(AlfaButton aBtn) {
            bool success = false;
            var removedEntry = (AlfaViewEntry)null;
            var removeEntryParent = (AlfaViewEntry)null;
            var ccdef = aBtn.OvRuntimeOptions().CockpitItemControldef;
            var entry = aBtn.OvRuntimeOptions().ViewEntry;
            AlfaStrArray toDelete = new AlfaStrArray();
            // Stops at the first tab that accepts the removal: either a cockpit that drops the
            // control def, or a view-entry page that holds (or, for data workbench items, is taken
            // as holding) the entry.
            foreach(AlfaButton b in this.tabRoot.MenuItems) {
                if(b.OvRuntimeOptions().Cockpit != null &&
                    b.OvRuntimeOptions().Cockpit.ViewDef.Controls.TryRemoveControlDef(ccdef)) {
                    success = true;
                    break;
                }
                else if(b.OvRuntimeOptions().ViewEntry != null) {
                    var layEntriesBtn = b.OvRuntimeOptions().ViewEntry;
                    // Data workbench entries are removed from the first view-entry page found,
                    // without checking that page's SubEntries. That is why the hierarchy note
                    // below matters.
                    if(entry != null && entry.Type == AlfaViewEntry.Types.DataWorkbench) {
                        if(entry.ConfigName.StartsWith("DataWorkbench_i_")) {
                            toDelete.Add(entry.ConfigName);
                            ContentAreaRepository.CA_ExpandCustomizationManager.AddUserHiddenEntry(ms, objViewDef, layEntriesBtn, entry);
                        }
                        //is dwb so - special case: in case of template/user hieararchy dwb subpage is placed to different entries
                        layEntriesBtn.SubEntries.RemoveObject(entry);
                        removedEntry = entry;
                        removeEntryParent = layEntriesBtn;
                        success = true;
                        break;
                    }
                    else if(layEntriesBtn.SubEntries.Contains(entry)) {
                        ContentAreaRepository.CA_ExpandCustomizationManager.AddUserHiddenEntry(ms, objViewDef, layEntriesBtn, entry);
                        layEntriesBtn.SubEntries.RemoveObject(entry);
                        if(!string.IsNullOrEmpty(entry.ConfigName)) {
                            new ContentAreaRepository.ViewConfigurationTable(ms).RemoveEntries(entry.Name,
                                ContentAreaRepository.ViewConfigurationTable.GetConfEntryType(entry.Type),
                                entry.ConfigName, ms.User.Reference);
                        }

                        removedEntry = entry;
                        removeEntryParent = layEntriesBtn;
                        success = true;
                        break;
                    }
                }
            }
            if(success) {
                var ccManager = ms.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
                var pageName = ccManager.GetPageName(aBtn.Parent);
                var itemId = aBtn.OvRuntimeOptions().PersistentNameForContentArea;
                // The page name and item id are read before the button is detached from its
                // parent, because both are taken from aBtn and aBtn.Parent.
                aBtn.Parent.RemoveChildButton(aBtn);
                ccManager.SaveObjectDefinition(ObjectViewDef, this);
                if(toDelete.Count > 0) {
                    ContentAreaRepository.ViewConfigurationTable.DeleteDWBSubitemUsage(ms, toDelete);
                }
                var layout = ccManager.GetLayout(this);
                if(layout != null && !string.IsNullOrEmpty(pageName) && layout.ContainsKey(pageName)) {
                    var pageLayout = layout[pageName];
                    // The item's layout is dropped only when the entry no longer appears anywhere
                    // under its parent page. If a duplicate of the entry is still present, the
                    // layout slot is kept. When the item was removed from a cockpit,
                    // removeEntryParent stays null.
                    if(pageLayout != null && !string.IsNullOrEmpty(itemId) && pageLayout.ContainsKey(itemId) &&
                       ContentAreaRepository.CA_ExpandCustomizationManager.FindEntry(removeEntryParent.SubEntries, removedEntry) == null) {
                        pageLayout.Remove(itemId);
                        ccManager.SaveLayout(this, layout);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Restore original page design. Removes layout customizations and calls recreation of the objectview
        /// </summary>
        /// <param name="pageName"></param>
        public void RestoreOriginalPageDesign(string pageName) {
            var buttons = TabRoot.MenuItems;
            var ccManager = ms.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
            // Customizations are deleted from the database before the view is recreated, so the
            // rebuilt view loads the original page design.
            ccManager.DeletePageCstmzFromDb(this, pageName);
            View.RecreateObjectView();
        }

        ///<summary>
        /// Gets an existing view for the content area item or creates and caches a new one, then returns new View and
        /// cached or new PreviewView. PreviewView is created once and cached for the lifetime of the containing button.
        /// No views are created in CaDesigner mode because then it is the responsibility of the CaDesigner to create the
        /// views for all items at once.
        /// This is a synchronous wrapper for the task-returning async function that starts the initialization of the view in the background.
        ///</summary>
        [return: MaybeNull]
        public ValueTuple<AlfaView, AlfaView> GetOrAddContentAreaItemView(AlfaButton button) {
            //Try to add a lazy non-threadsafe ContentAreaItemView to the cache (but don't create it yet).
            //If it was already there in the cache, use the one from cache and dispose the new lazy.
            //This implementation guarantees that only one initialized ContentAreaItemView will be returned for 
            //one item and that it will be created exactly once. In all cases Value will be the ContentAreaItemView
            //for which the factory passed in to the lazy has been executed.
            bool bIsCADesigner = View?.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;
            // Keys the cache by button Id; if an entry already exists for the Id, the existing
            // Lazy is kept and the new one is dropped unevaluated, so the factory runs at most
            // once per cached entry. Reading Value outside AddOrUpdate is what triggers creation.
            AlfaView itemContentView = (_contentAreaItemView.AddOrUpdate(button.Id,
                new Lazy<AlfaView>(() => {
                    AlfaView view;
                    if(bIsCADesigner) {
                        view = new CA_DesignerView(ModelSource, "TODO something view for " + button.Id) {
                            AttachedCaDesignerButton = button, 
                            PersistentNameForContentArea = button.OvRuntimeOptions().PersistentNameForContentArea
                        };
                    }
                    else {
                        view = InitiateViewCreationForContentAreaItem(button);
                        // this fixes the BacklinkPanel reference, don't change without testing backlinks!!! 
                        view.SetParent(View);
                    }
                    return view;
                }),
                (_, existing) => existing)).Value;

            try { 
                // Per-button runtime info takes priority; the view-wide currentRTInfo is the
                // fallback when the button carries none.
                ContentAreaRuntimeInfo runtimeInfo = button.OvRuntimeOptions().CAInfo ?? currentRTInfo;
                itemContentView.FinalizeViewCreationForContentAreaItemIfNeeded(runtimeInfo.ViolatedDataQualityRules, button);

                if(button.OvRuntimeOptions().PreviewView != null) {
                    button.OvRuntimeOptions().PreviewView.HostingContentAreaItemType = GetPageItemType(button); 
                }
            }
            catch(ObjectDisposedException) {
                // this can rarely happen when we get the tuple from cache but dispose it before the object using it is finished 
                itemContentView = null; 
            }
            // The preview comes from the button's runtime options, not from the cache, so it can
            // be non-null even when itemContentView was set to null above.
            return new(itemContentView, button.OvRuntimeOptions().PreviewView);
        }

        /// <summary>
        /// This proper implementation is needed when we override some content item view from another package and we would never otherwise dispose it
        /// </summary>
        public void DisposeCreatedViews() {
            // The views are disposed before the cache is cleared; clearing first would leave
            // nothing to enumerate and the views would never be disposed.
            foreach(AlfaView view in GetCreatedViews()) {
                view.Dispose();
            }
            _contentAreaItemView.Clear();
        }

        /// <summary>
        /// Reading Value on each cached Lazy forces creation of any view not yet built, so
        /// enumerating this can construct views.
        /// </summary>
        public IEnumerable<AlfaView> GetCreatedViews() => 
            _contentAreaItemView.Select(kvp => kvp.Value.Value).WhereNotNull();

        public IEnumerable<AlfaView> GetCreatedPreviews() =>
            ContentRoot.TraverseButtons().Select(b => b.OvRuntimeOptions().PreviewView).WhereNotNull();

        public void RemoveItemsByCondition(Func<AlfaView, bool> predicate) {
            // ToArray materializes the matches first so TryRemove does not modify the dictionary
            // while it is being enumerated. Each match is removed from the cache before its view
            // is disposed, so the disposed view is no longer returned from the cache.
            foreach (var valueTuple in _contentAreaItemView.Where(kvp => predicate(kvp.Value.Value)).ToArray()) {
                _contentAreaItemView.TryRemove(valueTuple);
                valueTuple.Value.Value.Dispose();
            }
        }
        /// <summary>
        /// Removes configuration from DB and clears page layout
        /// </summary>
        public void ClearSelectedPageLayout() {
            var ccManager = ms.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
            ccManager.ClearSelectedPageLayout(this);
        }
        /// <summary>
        /// Clears the current page, removes the object view definition from DB and persists an empty object view
        /// </summary>
        public void DeleteSelectedPage() {
            CA_CustomizationManager ccManager = ms.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
            ccManager.DeleteSelectedPage(this);
        }

        /// <summary>
        /// Saves layout received from the client/CA Designer
        /// </summary>
        /// <param name="e"></param>
        public void SaveClientCustomSettings(PresentationEvent e) {
            // Preview object views never persist layout changes sent by the client.
            if(objViewMode == ObjectViewMode.PreviewObjectView) {
                return; // ignore attempts to save customizations in these modes
            }

            // The layout JSON is read from the event payload under LayoutCsmDataTag and passed on
            // to the customization manager unparsed.
            string csmLayoutAsJson = (e.EventPayload[LayoutCsmDataTag]).ToString();

            var ccManager = ms.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
            ccManager.SavePageLayout(this, csmLayoutAsJson);
        }

        /// <summary>
        /// Updates current tab status (enabled / disabled depending on CASettings)
        /// </summary>
        public void UpdateToolbarButtonStatus(bool bReloadCASettings) {
            // Customizations are reloaded before the buttons are evaluated, so the enabled states
            // reflect what was just loaded.
            if(bReloadCASettings) {
                LoadContentAreaCustomizations();
            }

            foreach (var item in Toolbar.Buttons) {
                SetButtonEnabled(item);
            }
        }

        /// <summary>
        /// Loads content area customizations
        /// </summary>
        private void LoadContentAreaCustomizations() {
            var ccManager = ms.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
            AlfaReference aReference = ccManager.GetObjectDefReference(this);
            bool bIsCADesigner = View?.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;
            ContentAreaCustomizationDataSet = ccManager.GetAllCstmzDataSet(aReference, bIsCADesigner);
        }

        public static AlfaViewDef CreateDummyViewDef() {
            AlfaViewDef vDef = new() {
                Name = "dummy_for_objectview_item"
            };
            AlfaControlDef ctrlDef = new() {
                Name = "dummy_po",
                Type = "Presentation",
                SubType = "DummyForCAItem"
            };
            vDef.Controls.Add(ctrlDef);
            return vDef;
        }

        public static AlfaPresentationObject CreateDummyPresentatioObject(AlfaObjectView objView, AlfaButton aBtn) {
            AlfaViewDef vDef = CreateDummyViewDef();
            AlfaView pVw = new(objView.ModelSource, aBtn.Id + "dummy_view");
            pVw.SetViewDef(vDef);
            pVw.InitWithoutGetData();
            AlfaPresentationObject po = pVw.GetFirstPresentationObject() ?? //try to get first embedded cockpit.
                new AlfaPresentationObject(objView.ModelSource, objView.Globals, objView.Id + "_dummyObj");// if none found, create a dummy one.
            // The presentation object's Id is built from the view, page and item Ids whether the
            // first object was found or a new one was created.
            po.Id = GetContentItemEmbeddedPresObjId(objView.View.Id, aBtn.Parent.Id, aBtn.Id);
            po.HasToolBar = true;
            return po;
        }

        public static AlfaViewDef CreateDummyViewDefForBusinessFunction() {
            AlfaViewDef vDef = new AlfaViewDef();
            vDef.Name = "dummy_for_businessFunction_item";
            AlfaControlDef ctrlDef = new AlfaControlDef();
            vDef.Controls.Add(ctrlDef);
            ctrlDef.Name = "dummy_po_bf";
            ctrlDef.Type = "Presentation";
            ctrlDef.SubType = "DummyForBFItem";
            return vDef;
        }

        public bool IsRestoreCAPageButtonEnabled() {
            bool bIsCADesigner = View?.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;
            var buttonState = false;
            var def = ObjectViewDef;
            if(def != null) {
                var btn = GetSelectedTabButton();
                if(btn != null) {
                    var currentEntry = btn.OvRuntimeOptions().ViewEntry;
                    var ccManager = ms.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
                    AlfaObjectViewDef allCstmzDefForUser = ccManager.GetDefBeforeUser(this);
                    AlfaViewEntry selectedEntry = null;
                    // For pages with the customization page prefix, the layout check is only
                    // reached when the page exists as a ViewDef entry in the pre-user definition.
                    // Otherwise the button stays disabled.
                    if (currentEntry != null && currentEntry.Name.StartsWith(CA_CustomizationManagerDef.GetPagePrefix())) { 
                        selectedEntry = allCstmzDefForUser.Entries.Cast<AlfaViewEntry>().Where(
                            (en) => {
                            return (en.Type == AlfaViewEntry.Types.Page && en.Name == currentEntry.Name);
                        }).FirstOrDefault();
                        if(selectedEntry == null) {
                            // only ViewDef pages can have customized layout page
                            return buttonState; //nothing further to check
                        }
                    }

                    // check layout
                    var layout = ccManager.GetCstmzStrings(this, null, bIsCADesigner);
                    if (!string.IsNullOrEmpty(layout.Item2)) {
                        string pageName = AlfaObjectView.GetPageName(btn);
                        if (!string.IsNullOrEmpty(pageName)) {
                            var csmLayout = ccManager.GetLayoutFromString(layout.Item2);
                            if (csmLayout != null && csmLayout.ContainsKey(pageName)) {
                                buttonState = true;
                            }
                        }
                    }

                    // check defs
                    var eCount = allCstmzDefForUser.Entries.Count;
                    // The definition comparison runs only if the layout check did not already
                    // enable the button. The button is enabled when the current page differs from
                    // its pre-user version.
                    if(!buttonState && eCount>0) {
                        if(eCount > 0 && currentEntry != null) {
                            if(selectedEntry == null) { //try to find cstm entry
                                selectedEntry = allCstmzDefForUser.Entries.Cast<AlfaViewEntry>().Where(
                                    (en) => {
                                        return (en.Type == AlfaViewEntry.Types.Page && en.Name == currentEntry.Name);
                                }).FirstOrDefault();
                            }
                            if(selectedEntry != null) {
                                buttonState = !CA_CustomizationManager.ArePagesEqual(selectedEntry, currentEntry);
                            }
                        }
                    }
                }
            }
            return buttonState;
        }
        /// <summary>
        /// Gets page name (view name), supports profile page switch
        /// </summary>
        /// <param name="aBtn"></param>
        /// <returns></returns>
        public static string GetPageName(AlfaButton aBtn) {
            var entry = aBtn.OvRuntimeOptions().ViewEntry;
            // The profile content page is always identified by its button name; other pages use
            // their view entry name, and an empty string is returned when there is no entry.
            return aBtn.Name == "Profile_Content_Page" ? "Profile_Content_Page" : (entry != null) ? entry.Name : string.Empty;
        }

        /// <summary>
        /// Gets filter button icon for bookmark
        /// </summary>
        /// <returns></returns>
        public string GetShowGlobalFilterButtonIcon() {
            var views = GetCreatedViews();
            return GetFilterIconName(
                views.Where(vw => vw.IsBaseReferenceUserGlobal() && vw.IsSomeGlobalFilterValueSet()).Any() ?
                    FilterSign.Active : FilterSign.NotActive);
        }

        private void CreateViewSwitchMenu(AlfaViewType mainView) {
            string dbClassName = string.Empty;
            string dbViewName = string.Empty;
            switch(mainView) {
                case AlfaViewType.Classic:
                    dbViewName = objViewDef.Name;
                    dbClassName = ms.Solution.GetClassGuidedDataView(FullClassName);
                    break;
                case AlfaViewType.ContentArea:
                    dbClassName = GuidedDataViewDef.Name;
                    dbViewName = ms.Solution.GetClassContentArea(FullClassName);
                    break;
            }
            // The switch menu is only built when both a class name and a view name resolve for the
            // current main view type.
            if(dbClassName.IsEmptyOrNull() || dbViewName.IsEmptyOrNull()) {
                return;
            }

            if(Toolbar == null) {
                CreateProfileToolbar("");
            }
            // CreateProfileToolbar may still leave Toolbar null, in which case no menu is built.
            if(Toolbar == null) {
                return; //there's something wrong anyway
            }
            if(mainView == AlfaViewType.ContentArea) {
                // In content view, all existing toolbar buttons are cleared before the switch menu
                // is added.
                Toolbar.Buttons.Clear();
            } else {
                AlfaClassSettings cSettings = ms.Solution.GetClassSettings(FullClassName, false);
                if(cSettings != null && cSettings.HideEditButtonInGDVConfig) {
                    var btDetail = Toolbar.RootButton.MenuItems.Find((b) => { return b.Operation == ButtonOperation.EditClassicAreaDetailDef; });
                    if(btDetail != null) {
                        Toolbar.RootButton.RemoveChildButton(btDetail);
                    }
                }
            }
            string gdv = AlfaView.GetPrefixForViewName(AlfaViewType.ContentArea) + dbClassName;
            string tva = AlfaView.GetPrefixForViewName(AlfaViewType.Classic) + objViewDef.Name;

            CreateViewSwitchMenu(mainView, ButtonOperation.RecreateObjectView, gdv, tva);
        }

    }
}
