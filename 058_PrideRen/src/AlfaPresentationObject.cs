/*
 * Manages the runtime side of a presentation object: it prepares a context instance, works out
 * whether the object is read-only, and rebuilds the data and the button tree on rescan. It also
 * looks up and selects buttons, decides whether each button is enabled, and frees owned resources
 * and temporary files on Dispose. Most members share the button tree under rootButton, the
 * viewMode field, baseReference and the current selection. RescanObject drives a rescan:
 * RescanInternal reloads data, then buttons are created and any button without an id gets one. The
 * enablement checks read viewMode and the selection, so SetPOViewMode and a rescan should come
 * first. Button searches fall back from the root tree to the caption bar.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ObdaLix;
using ObveVo;
using AlfaCore.AlfaDataSetImplementation;
using AlfaCore.Infrastructure;
using System.Security.Cryptography;
using System.Xml.XPath;
using PrideRen.DataWorkbench;
using PrideRen.Infrastructure;
using MibeNor;
using MibeNor.ResourceProviders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace PrideRen
{
    public partial class AlfaPresentationObject : IPresentationObject, IDisposable
    {
        #region IDisposable
        /// <summary>
        /// Acts only for classes without a table. It reuses the first existing instance or creates
        /// a temporary one, and gives either one the current base reference as "BASE". Exceptions
        /// are logged and swallowed, so contextInstance can keep its earlier value.
        /// </summary>
        public void CreateContextInstance(AlfaClass aClass)
        {
            try
            {
                if (!aClass.HasTable)
                {
                    AlfaInstArray insts = new();
                    ms.GetClassInstances(aClass, insts);
                    if (insts.Count == 0)
                    {
                        // The temporary instance is filled from stored context settings only when
                        // the solution's ReadContext flag is set.
                        contextInstance = ms.CreateTmpInstance(aClass);
                        if (ms.Solution.ReadContext)
                            ms.ContextInstanceManager.GetSettings(contextInstance);
                    }
                    else
                    {
                        contextInstance = insts[0];
                        // The same index i is used for both GlobalProperties and
                        // contextInstance.Properties, so global properties are expected to occupy
                        // the first positions of Properties. Only properties not persistent in the
                        // user context are cleared.
                        AlfaPropertyArray globals = contextInstance.Class.GlobalProperties;
                        for (int i = 0; i < globals.Count; i++)
                            if (!globals[i].IsPersistentInUsrCntx)
                                contextInstance.Properties[i].Clear();
                    }

                    // The null-conditional covers a null result from CreateTmpInstance.
                    contextInstance?.PutValue("BASE", baseReference);
                }
            }
            catch (Exception e)
            {
                // Failures are only written to the debug log; the caller gets no exception.
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
            }
        }

        /// <summary>
        /// Checks run in priority order. A set show flag always forces ReadOnly. A view (this
        /// object or its parent) with CheckRights off leaves viewMode unchanged. A ReadOnly parent
        /// view passes its mode on. Only then are instance rights checked. Example: bShowMode
        /// false, parent view ReadOnly with CheckRights true, so viewMode is copied from the view
        /// and the rights manager is never asked.
        /// </summary>
        protected void SetPOViewMode()
        {
            if (bShowMode)
            {
                viewMode = AppViewMode.ReadOnly;
                return;
            }

            if (this is AlfaView thisView && !thisView.ViewDef.CheckRights)
                return;

            if (view != null && !view.ViewDef.CheckRights)
                return;

            if (view != null && view.ViewMode == AppViewMode.ReadOnly)
            {
                viewMode = view.viewMode;
                return;
            }

            CheckViewRights();
        }

        /// <summary>
        /// This can only lower the mode to ReadOnly and never makes it editable, so a ReadOnly set
        /// earlier is kept.
        /// </summary>
        void CheckViewRights() {
            if (ms.RightsManager != null && !baseReference.IsEmpty) {
                var itemRights = ms.RightsManager.GetInstanceRights(baseReference);
                // Any rights value without the Edit bit, exactly READ among them, forces SHOW. An
                // empty base reference or a missing rights manager leaves the mode as it is.
                if ((itemRights & AccessRights.Edit) == 0)
                    viewMode = AppViewMode.ReadOnly;
            }
        }

        /// <summary>
        /// Returns null for a null picture or empty bytes; otherwise returns what the hash helper's
        /// AddFile gives for the bytes and the picture's extension.
        /// </summary>
        public string AddPictureFile(AlfaImage picture, IRuntimePathManager pathManager)
        {
            byte[] bytes = picture?.Bytes;
            if (bytes == null || bytes.Length == 0)
                return null;

            // The helper is created on first use with the path manager passed at that time; later
            // calls reuse it and ignore their own pathManager.
            if (_binFileHashHelper == null)
                _binFileHashHelper = new TempBinFileHashHelper(this, pathManager);

            string extension = picture.GetFileExtension();
            return _binFileHashHelper.AddFile(bytes, extension);
        }

        /// <summary>
        /// Owned objects are disposed and their fields set to null, so a second call skips them.
        /// Only entries of webBitmaps that are Bitmap instances are disposed; the others are just
        /// dropped by Clear.
        /// </summary>
        public virtual void Dispose()
        {
            if (_binFileHashHelper != null)
            {
                _binFileHashHelper.Dispose();
                _binFileHashHelper = null;
            }

            if (codeHandler != null)
                codeHandler.DisposeCodeExecutor();
            if (inplaceSelector != null)
            {
                inplaceSelector.Dispose();
                inplaceSelector = null;
            }

            if (webBitmaps != null)
            {
                for (int i = 0; i < webBitmaps.Count; i++)
                {
                    var bmp = webBitmaps[i];
                    if (bmp is Bitmap)
                        ((Bitmap)bmp).Dispose();
                }

                webBitmaps.Clear();
            }

            runtimeIcons.Clear();
            // Temporary files and upload tokens are removed as part of disposal.
            DeleteTmpFiles();
            // The local named view hides the view field here. The creator fields are cleared
            // before view.Dispose, so code reached during that disposal no longer finds the
            // creator link.
            if (_creatorView != null)
            {
                AlfaView view = _creatorView;
                _creatorView = null;
                _creatorControl = null;
                view.Dispose();
            }

            if (legend != null)
            {
                legend.Dispose();
                legend = null;
            }

            if (clbrPO != null)
            {
                clbrPO.Dispose();
                clbrPO = null;
            }

            if (globals != null)
                globals.Clear();
        }

        /// <summary>
        /// tmpFiles holds two kinds of entries. Ones starting with "TmpSubDirectory:" name a
        /// temporary subdirectory, which is released through AlfaRunTimeEnv; for example
        /// "TmpSubDirectory:abc" releases "abc". Any other entry is a file path to delete. A
        /// failing entry is logged and the loop goes on, and the list is emptied afterwards.
        /// </summary>
        public void DeleteTmpFiles()
        {
            for (int i = 0; i < tmpFiles.Count; i++)
            {
                string fileName = tmpFiles[i];
                try
                {
                    string tmpSubDir = "TmpSubDirectory:";
                    if (fileName.StartsWith(tmpSubDir))
                        AlfaRunTimeEnv.ReleaseTmpSubDir(fileName.Substring(tmpSubDir.Length));
                    else
                        File.Delete(fileName);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                }
            }

            tmpFiles.Clear();
            
            // Tokens are removed one by one by blocking on the async call. An IOException for a
            // token is ignored; other exceptions leave the method. Tokens are cleared whenever a
            // service provider exists, even when no storage provider is registered. They are kept
            // when ms or its ServiceProvider is null.
            if (TempFileTokens.Any()) {
                if (ms?.ServiceProvider != null) {
                    var fileStorageProvider = ms.ServiceProvider.GetService<IUploadDownloadFileStorageProvider>();
                    if (fileStorageProvider != null) {
                        foreach (var token in TempFileTokens) {
                            try {
                                fileStorageProvider.RemoveFileAsync(token).GetAwaiter().GetResult();
                            }
                            catch (IOException) {
                            }
                        }
                    }
                    TempFileTokens.Clear();
                }
            }
        }

        /// <summary>
        /// EnableAllButtons also hides the top-level Export button, so after Clear it stays hidden
        /// until something shows it again.
        /// </summary>
        public virtual void Clear()
        {
            errorState.Clear();
            runtimeIcons.Clear();
            EnableAllButtons(true);
            bRescaned = false;

            CaptionBarInfo.Clear();
        }

        /// <summary>
        /// WebLinksCollection exists only while the rescan runs and is set to null in finally, even
        /// when an exception escapes. An error left in errorState is raised after the data reload,
        /// so buttons are not rebuilt on failure.
        /// </summary>
        public virtual void RescanObject()
        {
            WebLinksRefMapping.Clear();
            WebLinksCollection = new();
            try
            {
                RescanInternal();
                if (errorState.IsError)
                    ThrowNewException();

                // The selector is initialised when it has no current view yet; otherwise it only
                // rescans.
                if (inplaceSelector != null)
                {
                    if (inplaceSelector.CurrentView == null)
                    {
                        inplaceSelector.Init();
                    }
                    else
                    {
                        inplaceSelector.Rescan();
                    }
                }

                CreateExportButton();
                CreateLegendButton();
                CreateContentRepositoryButton();
                CreateUpdateDwbContentButton();
                // The current number of buttons, possibly adjusted by CheckButtonCounterSuffix,
                // becomes the starting counter for ids given to buttons that have none.
                int number = rootButton.FindButtonCounts(0);
                AlfaButton.CheckButtonCounterSuffix(rootButton, ref number);
                RescanButtonId(rootButton, number);
                RescanExportMenu();
                RescanObjectAssociationsMenu();
                RescanInplaceSelectorButton();
            }
            finally
            {
                WebLinksCollection = null;
            }
        }

        /// <summary>
        /// The selection is saved before Clear and the data reload. If the reload leaves nothing
        /// selected, newly created references take priority over the saved selection.
        /// </summary>
        protected virtual void RescanInternal()
        {
            bRescaned = true;
            EnableAllButtons(true);
            AlfaRefArray currentRefs = GetSelection();
            Clear();
            GetObjectData();
            if (GetSelection().Count == 0)
            {
                if (newRefs.Count > 0)
                    SetSelection(newRefs);
                else
                    SetSelection(currentRefs);
            }
        }

        /// <summary>
        /// Rebuilt items get ids made from the export button id and their index; with id "X" they
        /// are "X_0", "X_1" and so on.
        /// </summary>
        protected void RescanExportMenu()
        {
            if (expBtn != null)
            {
                expBtn.MenuItems.Clear();
                CreateExportSubMenu(expBtn);
                for (int i = 0; i < expBtn.MenuItems.Count; i++)
                    expBtn.MenuItems[i].SetId(expBtn.Id + "_" + i);
            }
        }

        protected void RescanObjectAssociationsMenu()
        {
            AddObjectAssociationsButton();
        }

        /// <summary>
        /// Only buttons with an empty id get a new one, made from the parent id and the next
        /// counter value. The counter is passed by value, so increments made in a child's subtree
        /// are not seen by its siblings. Example: root "R", counter 5, two children without ids
        /// become "R_6" and "R_7", and a child of "R_6" without an id becomes "R_6_7". The caption
        /// bar rescan runs once for every button visited.
        /// </summary>
        protected void RescanButtonId(AlfaButton aButton, int iLastCount)
        {
            for (int i = 0; i < aButton.MenuItems.Count; i++)
            {
                AlfaButton btn = aButton.MenuItems[i];
                if (btn.Id == "")
                {
                    iLastCount++;
                    btn.SetId(aButton.Id + "_" + iLastCount);
                }

                RescanButtonId(btn, iLastCount);
            }

            CaptionBarInfo.RescanButtons(id);
        }

        /// <summary>
        /// Follows the InnerException chain to its end; an exception with no inner one is returned
        /// as it is.
        /// </summary>
        protected Exception GetException(Exception ex)
        {
            while (ex.InnerException != null)
                ex = ex.InnerException;
            return ex;
        }

        /// <summary>
        /// Returns an empty list in ReadOnly mode. Otherwise it keeps every descendant of the root
        /// that is marked ShowInProfile and is either enabled or visible, so a disabled but visible
        /// button stays. The loop runs backwards so that RemoveAt does not shift entries not yet
        /// checked.
        /// </summary>
        public AlfaButtonArray GetButtonsForProfile()
        {
            AlfaButtonArray buts = new AlfaButtonArray();
            if (viewMode == AppViewMode.ReadOnly)
                return buts;

            rootButton.GetAllChildren(buts);
            for (int i = buts.Count - 1; i >= 0; i--)
                if (!buts[i].ShowInProfile
                    || (!buts[i].Enabled && !buts[i].Visible))
                    buts.RemoveAt(i);
            return buts;
        }

        /// <summary>
        /// Becomes true once AddIconFile has recorded an icon; Clear and Dispose empty the list
        /// again.
        /// </summary>
        public virtual bool NeedsZipping => runtimeIcons.Count > 0;

        public string AddIconFile(string iconName, AlfaIconType aType)
        {
            String fileName = AlfaRunTimeEnv.GetGalleryIconFullPath(iconName, aType);
            runtimeIcons.Adjoin(fileName);
            return fileName;
        }

        /// <summary>
        /// Reads the whole file into a buffer sized from the stream length. The bytes are decoded
        /// as UTF-16 little-endian when bUnicode is set, otherwise as UTF-8.
        /// </summary>
        protected string ReadFile(String aFileName, bool bUnicode)
        {
            FileStream fs = new FileStream(aFileName, FileMode.Open, FileAccess.Read);
            int size = (int)fs.Length;
            byte[] buffer = new byte[size];
            fs.Read(buffer, 0, size);
            fs.Close();

            string text = "";
            if (bUnicode)
                text = System.Text.Encoding.Unicode.GetString(buffer);
            else
                text = System.Text.Encoding.UTF8.GetString(buffer);

            return text;
        }

        /// <summary>
        /// Files ending in .htm or .html (any letter case) are written as UTF-16 with a byte order
        /// mark. Any other file is created or overwritten as UTF-8 through a StreamWriter with its
        /// default encoding.
        /// </summary>
        protected void WriteFile(String aFileName, String text)
        {
            FileInfo fi = new FileInfo(aFileName);
            if (fi.Extension.ToLowerInvariant() == ".htm" || fi.Extension.ToLowerInvariant() == ".html")
            {
                System.IO.File.WriteAllText(aFileName, text, System.Text.Encoding.Unicode);
                return;
            }

            StreamWriter sw = new StreamWriter(File.Create(aFileName));
            sw.Write(text);
            sw.Flush();
            sw.Close();
        }
        #endregion

        #region Properties
        public AlfaPresentationDef ObjectDef
        {
            get { return objDef; }
            set { objDef = value; }
        }

        public AlfaModelSource ModelSource
        {
            get { return ms; }
            set { ms = value; }
        }

        /// <summary>
        /// The setter passes the value to newRefs.Set rather than replacing the field.
        /// </summary>
        public AlfaRefArray NewReferences
        {
            get { return newRefs; }
            set { newRefs.Set(value); }
        }

        /// <summary>
        /// Reports false while the root has no items, whatever bHasToolBar holds.
        /// </summary>
        public bool HasToolBar
        {
            get
            {
                if (rootButton.MenuItems.Count == 0)
                    return false;
                return bHasToolBar;
            }
            set { bHasToolBar = value; }
        }

        public bool HasPreview
        {
            get { return bHasPreview; }
            set { bHasPreview = value; }
        }

        /// <summary>
        /// All three conditions must hold: the definition asks for a caption bar, the object is not
        /// in HideInclude mode, and there is caption content.
        /// </summary>
        public virtual bool HasCaptionBar =>
            objDef.HasCaptionBar
            && ObjectViewMode != ObjectViewMode.HideInclude
            && !CaptionBarInfo.IsEmpty;
        /// <summary>
        /// The setter replaces all caption infos with the single given text. It saves and restores
        /// BarType around Clear, so setting the text does not change the bar type.
        /// </summary>
        public virtual string CaptionBarString
        {
            get
            {
                if (ObjectViewMode == ObjectViewMode.HideInclude)
                    return string.Empty;
                return LegacyCaptionBarString;
            }
            set
            {
                var barType = CaptionBarInfo.BarType;
                CaptionBarInfo.Clear();
                CaptionBarInfo.BarType = barType;
                CaptionBarInfo.AddInfo(value);
            }
        }

        /// <summary>
        /// Gives the text of the first caption info, or an empty string when there are none.
        /// </summary>
        protected string LegacyCaptionBarString => CaptionBarInfo.Infos.Select(i => i.ToString()).DefaultIfEmpty(string.Empty).FirstOrDefault();

        public CaptionBarType CaptionBarType
        {
            get => CaptionBarInfo.BarType;
            set => CaptionBarInfo.BarType = value;
        }

        public virtual bool HasExportButton
        {
            get { return objDef.HasExportButton; }
        }

        public virtual bool HasEditButton
        {
            get { return objDef.HasEditButton; }
        }

        public virtual bool HasShowButton
        {
            get { return objDef.HasShowButton; }
        }

        public virtual bool HasDeleteButton
        {
            get { return objDef.HasDeleteButton; }
        }

        public virtual bool HasDetachButton
        {
            get { return objDef.HasDetachButton; }
        }

        public virtual bool HasNavigateButton
        {
            get { return objDef.HasNavigateButton; }
        }

        /// <summary>
        /// "Navigate" depends on the navigate button setting, a null or empty action counts as
        /// undefined, and any other action must name one of the definition's buttons.
        /// </summary>
        public virtual bool ClickNavigationDefined
        {
            get {
                var action = objDef.ClickNavigationAction;
                if ("Navigate" == action)
                    return HasNavigateButton;
                else if (String.IsNullOrEmpty(objDef.ClickNavigationAction))
                    return false;
                else
                    return objDef.ButtonNames.Contains(action); 
            }
        }


        public virtual bool HasZoomButton
        {
            get { return objDef.HasZoomButton; }
        }
        public virtual bool HasAddBookmarkButton
        {
            get { return objDef.HasAddBookmarkButton; }
        }

        public bool HasMouseDownMethod
        {
            get { return (objDef.Methods.FindByType("OnMouseDown") != null); }
        }

        public virtual bool ShouldShowButton(AlfaButton button) => true;

        #endregion

        #region IPresentationObject Members

        public AlfaGlobalVars Globals
        {
            get { return globals; }
            set { globals = value; }
        }

        public AlfaLocalVars LocalVars
        {
            get { return localVars; }
        }

        public AlfaIconType ToolbarIconType
        {
            get { return toolbarIconType; }
            set { toolbarIconType = value; }
        }

        /// <summary>
        /// Calls Set when the name has no entry yet and Add when it already has one.
        /// </summary>
        public void AddLocalVar(string aVarName, string aVal)
        {
            if (localVars[aVarName] == null)
                localVars.Set(aVarName, aVal);
            else
                localVars.Add(aVarName, aVal);
        }

        /// <summary>
        /// Replaces the whole button tree with an empty root, so Buttons and HasToolBar report no
        /// items until buttons are added again.
        /// </summary>
        public void RecreateRootButton()
        {
            rootButton = new AlfaButton();
        }

        public AlfaButtonArray Buttons
        {
            get { return rootButton.MenuItems; }
        }

        public AlfaButton SelectedButton
        {
            get { return selectedButton; }
            set { selectedButton = value; }
        }

        public AlfaButton RootButton
        {
            get { return rootButton; }
        }

        /// <summary>
        /// Searches the action button first, then the root tree, then the caption bar, and returns
        /// the first match or null.
        /// </summary>
        public AlfaButton FindButtonById(string aBtnID)
        {
            if (actionButton != null) {
                AlfaButton ab = actionButton.FindButtonById(aBtnID);
                if (ab != null)
                    return ab;
            }
            AlfaButton b = rootButton.FindButtonById(aBtnID);
            return b ?? CaptionBarInfo.FindButtonById(aBtnID);
        }

        /// <summary>
        /// Unlike the search by id, the action button is not searched here.
        /// </summary>
        public AlfaButton FindButtonByName(string aBtnName)
        {
            AlfaButton b = rootButton.FindButtonByName(aBtnName);
            return b ?? CaptionBarInfo.FindButtonByName(aBtnName);
        }

        public AlfaButton FindButtonByNameAndTagType(string aBtnName, Type aTagType)
        {
            AlfaButton b = rootButton.FindButtonByNameAndTagType(aBtnName, aTagType);
            return b ?? CaptionBarInfo.FindButtonByNameAndTagType(aBtnName, aTagType);
        }

        /// <summary>
        /// An empty parent name searches everywhere. An unknown parent gives null. If the child is
        /// not found or its name is empty, the parent itself is returned; for example ("Tools",
        /// "Missing") returns the Tools button.
        /// </summary>
        public AlfaButton FindButtonByName(string aParentName, string aBtnName)
        {
            if (aParentName != "")
            {
                AlfaButton btn1 = rootButton.FindButtonByName(aParentName);
                if (btn1 == null)
                    return null;
                if (aBtnName != "")
                {
                    AlfaButton btn2 = FindButtonByName(btn1, aBtnName);
                    if (btn2 != null)
                        return btn2;
                }

                return btn1;
            }
            else
                return FindButtonByName(aBtnName);
        }

        /// <summary>
        /// Asks each direct child of aParent in order and returns the first hit; returns null when
        /// no child finds it.
        /// </summary>
        public AlfaButton FindButtonByName(AlfaButton aParent, string aBtnName)
        {
            if (aParent.MenuItems != null)
            {
                for (int i = 0; i < aParent.MenuItems.Count; i++)
                {
                    AlfaButton b = aParent.MenuItems[i].FindButtonByName(aBtnName);
                    if (b != null)
                        return b;
                }
            }

            return null;
        }

        public void SetButtonCheckState(string aBtnName, bool bChecked)
        {
            AlfaButton btn = FindButtonByName(aBtnName);
            if (btn != null)
                btn.Checked = bChecked;
        }

        /// <summary>
        /// A button that cannot be found reads as unchecked.
        /// </summary>
        public bool GetButtonCheckState(string aBtnName)
        {
            bool b = false;
            AlfaButton btn = FindButtonByName(aBtnName);
            if (btn != null)
                b = btn.Checked;
            return b;
        }

        /// <summary>
        /// The old selection is cleared first, so an early null return leaves nothing selected.
        /// Unknown ids and already selected buttons give null. After propagation the deepest button
        /// on the selected path becomes the selection, and b is returned only when that path is
        /// empty.
        /// </summary>
        public AlfaButton SelectItem(string anItemID, bool bPropagateSelectionUp, bool bPropagateSelectionDown)
        {
            rootButton.Deselect();
            selectedButton = null;

            AlfaButton b = rootButton.FindButtonById(anItemID);
            if (b == null)
                return null;
            if (b.Selected)
                return null;
            b.Select();
            selectedButton = b;
            if (b != null & bPropagateSelectionUp)
                b.PropagateSelectionUp();
            if (b != null & bPropagateSelectionDown)
                b.PropagateSelectionDown();

            AlfaButtonArray arr = new AlfaButtonArray();
            b.GetSelectedPathTopDown(arr);
            if (arr.Count > 0)
            {
                selectedButton = arr[arr.Count - 1];
                return selectedButton;
            }

            return b;
        }

        /// <summary>
        /// The number of levels is the length of the selected path from the root.
        /// </summary>
        public int GetLevelsCount()
        {
            if (rootButton == null)
                return 0;
            AlfaButtonArray btns = new AlfaButtonArray();
            rootButton.GetSelectedPathTopDown(btns);
            return btns.Count;
        }

        /// <summary>
        /// A level inside the path returns the siblings of the button at that level. A level past
        /// the end returns the path itself: with a path of two buttons, level 2 returns those two
        /// buttons.
        /// </summary>
        public AlfaButtonArray GetLevelButtons(int aLevel)
        {
            AlfaButtonArray res = new AlfaButtonArray();
            if (rootButton == null)
                return res;

            rootButton.GetSelectedPathTopDown(res);
            if (aLevel >= res.Count)
                return res;
            else
                return res[aLevel].GetSiblings();
        }

        /// <summary>
        /// The bottom-up path is walked backwards so names read from the root down; a path
        /// collected as [C, B, A] gives "A &gt; B &gt; C". The hint path below does the same with
        /// captions.
        /// </summary>
        public string GetNamePathString(AlfaButton aBtn)
        {
            AlfaButtonArray btns = new AlfaButtonArray();
            aBtn.GetPathBottomUp(btns);
            string s = "";
            for (int i = btns.Count - 1; i >= 0; i--)
            {
                if (s != "")
                    s += " > ";
                s += btns[i].Name;
            }

            return s;
        }

        public string GetHintPathString(AlfaButton aBtn)
        {
            AlfaButtonArray btns = new AlfaButtonArray();
            aBtn.GetPathBottomUp(btns);
            string s = "";

            for (int i = btns.Count - 1; i >= 0; i--)
            {
                if (s != "")
                    s += " > ";
                s += btns[i].Caption;

            }

            return s;
        }

        public AlfaSelectorInfo SelectorInfo
        {
            get { return selectorInfo; }
            set { selectorInfo = value; }
        }

        public string Parameters
        {
            get { return objDef.Parameters; }
        }

        public string XmlDef
        {
            get { return objDef.XmlDef; }
            set { objDef.XmlDef = value; }
        }

        public string ViewParameters
        {
            get { return viewParameters; }
            set { viewParameters = value; }
        }

        public string ControlParameters
        {
            get { return controlParameters; }
            set { controlParameters = value; }
        }

        public ErrorState ErrorState
        {
            get { return errorState; }
        }

        public AlfaReference BaseReference
        {
            get { return baseReference; }
        }

        /// <summary>
        /// Uses the first master's presentation object. Its first selected reference is returned if
        /// there is one. An empty selection gives a pseudo reference (PseudoClassId, 1, 0). A
        /// missing control, master or presentation object gives Empty.
        /// </summary>
        public AlfaReference MasterReference
        {
            get
            {
                if (control != null)
                {
                    if (control.Masters.Count > 0)
                    {
                        if (control.Masters[0].PresentationObject != null)
                        {
                            AlfaRefArray refs = control.Masters[0].PresentationObject.GetSelection();
                            if (refs.Count > 0)
                                return refs[0];
                            return new AlfaReference(PseudoClassId, 1, 0);
                        }
                    }
                }

                return AlfaReference.Empty;
            }
        }

        public virtual void SetBaseReference(AlfaReference aRef)
        {
            baseReference = aRef;
        }

        public AppViewMode ViewMode
        {
            get { return viewMode; }
            set { viewMode = value; }
        }

        public AlfaControl Control
        {
            get { return control; }
            set { control = value; }
        }

        public AlfaView View
        {
            get { return view; }
            set { view = value; }
        }

        public AlfaView CreatorView
        {
            get { return _creatorView; }
            set { _creatorView = value; }
        }

        public AlfaControl CreatorControl
        {
            get { return _creatorControl; }
            set { _creatorControl = value; }
        }

        /// <summary>
        /// Looks only at top-level buttons and their direct children, and changes just the first
        /// button whose name matches.
        /// </summary>
        public void EnableButton(string aName, bool bFlag)
        {
            AlfaButtonArray arr = rootButton.MenuItems;
            for (int i = 0; i < arr.Count; i++)
            {

                AlfaButton btnn = arr[i];
                if (btnn.Name == aName)
                {
                    btnn.Enabled = bFlag;
                    return;
                }

                if (btnn.MenuItems != null)
                    for (int j = 0; j < btnn.MenuItems.Count; j++)
                    {
                        if (btnn.MenuItems[j].Name == aName)
                        {
                            btnn.MenuItems[j].Enabled = bFlag;
                            return;
                        }
                    }
            }
        }

        /// <summary>
        /// Works on the same two levels. Any top-level button named "Export" is also hidden,
        /// whatever the flag is.
        /// </summary>
        public void EnableAllButtons(bool bFlag)
        {
            AlfaButtonArray arr = rootButton.MenuItems;
            for (int i = 0; i < arr.Count; i++)
            {
                AlfaButton btnn = arr[i];
                btnn.Enabled = bFlag;
                if (btnn.Name == "Export")
                    btnn.Visible = false;
                if (btnn.MenuItems != null)
                    for (int j = 0; j < btnn.MenuItems.Count; j++)
                        btnn.MenuItems[j].Enabled = bFlag;
            }
        }

        /// <summary>
        /// Checks run in order. A delegating owner other than this object decides for the button. A
        /// default menu button of a CA item is always enabled. A button with items but none visible
        /// is disabled, and so is one marked to disable in ReadOnly mode while ReadOnly. Only then
        /// do the standard or custom rules apply.
        /// </summary>
        public virtual bool IsButtonEnabled(AlfaButton aBtn)
        {
            var btnDelegatingOwner = aBtn.DelegatingOwner as AlfaPresentationObject;
            if (btnDelegatingOwner != null && btnDelegatingOwner != this)
                return btnDelegatingOwner.IsButtonEnabled(aBtn);

            if (IsCAItemDefaultMenuButton(aBtn))
                return true;

            if ((aBtn.MenuItems.Count > 0) && !aBtn.HasVisibleMenuItems())
                return false;

            if (viewMode == AppViewMode.ReadOnly && aBtn.DisableInShowMode)
                return false;

            if (aBtn.IsStandard)
                return IsStdButtonEnabled(aBtn);

            return IsCustomButtonEnabled(aBtn);
        }

        public bool IsSingleSelectionPresentationObjectButtonOperation(ButtonOperation oper) => _singleSelectionPresentationObjectButtonOperations.Contains(oper);

        /// <summary>
        /// Caption bar buttons, the data workbench filter and the customize, profile and user group
        /// operations are decided before any selection is checked.
        /// </summary>
        protected virtual bool IsStdButtonEnabled(AlfaButton aBtn)
        {
            if (!aBtn.Enabled)
                return false;

            if (aBtn.Operation == ButtonOperation.CAPTION_BAR_BUTTON)
                return true;
            if (aBtn.Operation == ButtonOperation.ShowDwbFilter)
                return aBtn.Enabled;

            // Buttons that act on anything other than the base instance need a presentation object
            // that is not empty.
            if (aBtn.ApplyTo != "BaseInstance" && IsEmpty())
                return false;

            if (aBtn.Operation == ButtonOperation.CHANGE_USER_GROUP)
                return true;
            if (aBtn.Operation == ButtonOperation.Customize)
                return true;
            if (aBtn.Operation == ButtonOperation.ShowProfile)
                return true;

            if (aBtn.ApplyTo == "System" || aBtn.ApplyTo == "DesignTime")
                return aBtn.Enabled;

            AlfaRefArray sel = new AlfaRefArray();

            // A BaseInstance button checks only the base reference, so the selection always has
            // one entry here.
            if (aBtn.ApplyTo == "BaseInstance")
                sel.Add(baseReference);
            else
                sel = GetSelectionForEnablingToolbarButtons();

            if (sel.Count == 0)
                return false;

            if (sel.Count > 1 && aBtn.ApplyTo.Equals("SingleSelection"))
                return false;

            // Operations in the single-selection list need exactly one selected reference,
            // whatever ApplyTo says.
            if (IsSingleSelectionPresentationObjectButtonOperation(aBtn.Operation) && sel.Count != 1)
                return false;

            // Enabled when at least one selected reference belongs to the bookmark class; this
            // returns before the category check.
            if (aBtn.Name == "ShowBookmarkUsage")
            {
                for (int i = 0; i < sel.Count; i++)
                    if (ms.FindClassById(sel[i].ClassId).Name == AppBookMark.BookmarkClass)
                        return true;

                return false;
            }

            // For buttons whose tag is not a class operation, every selected reference must allow
            // the operation, and one refusal disables the button.
            if (!(aBtn.Tag is ClassOperation))
            {
                for (int i = 0; i < sel.Count; i++)
                    if (!EnableItemOperation(sel[i], aBtn.Operation))
                        return false;
            }

            POSelectionArray cats = GetSelectionWithCategoryForEnablingToolbarButtons();
            if (!CheckButtonCategories(aBtn, cats))
                return false;

            return true;
        }


        protected virtual bool IsCustomButtonEnabled(AlfaButton aBtn)
        {
            if (!aBtn.Enabled)
                return false;

            if (aBtn.IsStandard)
                return IsStdButtonEnabled(aBtn);

            if (ViewMode == AppViewMode.ReadOnly)
            {
                if (aBtn.DisableInShowMode || aBtn.Type == AlfaButtonType.GROUP_GRAPHICAL_BOX)
                    return false;
            }

            // The client-side settings button in a data workbench is enabled only when the
            // configuration differs from the initial state stored in the Tag of this data set; a
            // missing state is passed as null.
            if (aBtn.Operation == ButtonOperation.CLIENT_SIDE_DATASET_SETTINGS && View != null && View.IsDataWorkbench)
            {
                var dw = View.ViewDef.OwnerTag as AlfaDataWorkbench;
                if (dw != null)
                {
                    DatasetClientSideStateInternal initialSettings = null;
                    var dataSet = this as AlfaPresentationDataSet;
                    if (dataSet != null && dataSet.Tag is DatasetClientSideStateInternal)
                        initialSettings = (DatasetClientSideStateInternal)Tag;
                    if (!dw.ConfigurationChanged(initialSettings))
                        return false;
                }
            }

            if (aBtn.MenuItems != null && aBtn.MenuItems.Count != 0) // a button with sub menus overrides the rest settings
                return true;

            // Buttons with items have already returned true above, so this is reached only with no
            // items and always disables an association group button.
            if (aBtn.Name.StartsWith("AlfaObjectAssociationsGroup_"))
            {
                if (aBtn.MenuItems == null || aBtn.MenuItems.Count == 0)
                    return false;
            }

            // Paste needs something on the clipboard.
            if (aBtn.Operation == ButtonOperation.Paste && clipboard.Count == 0)
                return false;

            if (aBtn.ApplyTo == "Selection" || aBtn.ApplyTo == "SingleSelection")
            {
                POSelectionArray refs = GetSelectionWithCategoryForEnablingToolbarButtons();

                if (refs.Count == 0)
                    return false;

                if (aBtn.ApplyTo == "SingleSelection" && refs.Count != 1)
                    return false;

                // For Paste the clipboard contents must match the button's classes, not the
                // selection; the categories are still checked against the selection.
                if (aBtn.Operation == ButtonOperation.Paste)
                {
                    if (!CheckButtonClasses(aBtn, clipboard))
                        return false;
                }
                else if (!CheckButtonClasses(aBtn, refs))
                    return false;

                if (!CheckButtonCategories(aBtn, refs))
                    return false;
            }
            // A graphical group box acting on the base instance still needs a non-empty selection
            // whose categories fit the button.
            if (aBtn.ApplyTo == "BaseInstance" && aBtn.Type == AlfaButtonType.GROUP_GRAPHICAL_BOX)
            {
                POSelectionArray baseRef = GetSelectionWithCategoryForEnablingToolbarButtons();
                if (baseRef.Count == 0)
                    return false;

                if (!CheckButtonCategories(aBtn, baseRef))
                    return false;
            }

            return true;
        }
        #endregion
    }
}
