/*
 * Shows internal documents as a two-pane desktop: a folder tree built from the document manager's
 * folder list, and a grid listing the subfolders and documents of the selected folder. The
 * constructor builds the toolbar buttons and item definitions in code. GetObjectData builds the
 * tree if there is none, then rebuilds the grid, restores saved settings and refreshes button
 * states. Folder changes go through SelectFolder, which records the current folder and rebuilds
 * the grid. Create, edit, navigate, delete and paste actions run through the event overrides, and
 * every rights decision goes through HasRightsOnNode.
 */
using System;
using System.Collections;
using System.Linq;

using QuanoLix;
using AlfaCore;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using Microsoft.Extensions.DependencyInjection;

using AlfaClass = AlfaCore.AlfaClass;
using AlfaDataSet = AlfaCore.AlfaDataSet;

namespace PrideRen
{
    /// <summary>
    /// Presentation object that is also the control's explorer; the tree in explorer and the grid
    /// in dataSet stay in step through curFolder.
    /// </summary>
    public class AlfaDocumentDesktop : AlfaPresentationDataSet, IExplorer
    {
        /// <summary>
        /// Leaves every field at its initializer, so explorer, ms and folderClass stay null until
        /// the other constructor runs.
        /// </summary>
        public AlfaDocumentDesktop()
        {
        }
        
        public AlfaDocumentDesktop(AlfaView aView, AlfaControl aControl) : 
            base(aView, aControl)
        {
            // Field initializers have already run, so curFolder starts as the root node's fixed
            // reference and the root becomes the first selection.
            this.curFolder = this.emptyFolderRef;
            this.control = aControl;
            this.parent = aControl;
            // ms is cached because every class lookup, rights check and document-manager call
            // below goes through it.
            this.ms = this.view.ModelSource;
            // folderClass is used by PreprocessEvent to create the temporary instance for a new
            // folder.
            this.folderClass = this.ms.FindClassByName(AlfaDocumentDesktop.FolderClass);
            this.bMultiSelect = true;
            this.control.PresentationObject = this;
            this.bShowMode = false;
            // A selector view whose settings disallow multi-select narrows this object to single
            // selection, and CreateDataSet then picks DataSetSelMode.Single.
            if (this.view.SelectorInfo.Activator != null && !this.view.SelectorInfo.MultiSelect)
                this.MultiSelect = false;
            this.objDef = new AlfaPresentationDef();
            this.objDef.Name = "StdDocumentDesktop";
            this.objDef.HasToolBar = false;
            this.objDef.HasExportButton = false;
            // The presentation id is the control id with "0" appended, so control "c12" gives
            // "c120".
            this.id = aControl.Id + "0";
            this.bHasToolBar = true;
            // "New" has no operation of its own; it is a menu parent whose children are created
            // through CreateChildButton below.
            AlfaButton alfaButton1 = new AlfaButton();
            alfaButton1.Name = "&New";
            alfaButton1.Picture = "New";
            alfaButton1.Caption = Tr.Translate("New");
            this.objDef.Buttons.Add(alfaButton1);
            AlfaButton alfaButton2 = alfaButton1.CreateChildButton();
            // Button names are matched as literal strings in IsButtonEnabled, PreprocessEvent and
            // ExecuteEvent, so renaming one here also breaks its enable rule and its handling.
            alfaButton2.Name = "CreateFolder";
            alfaButton2.Caption = Tr.Translate("Create New Folder...");
            alfaButton2.Operation = ButtonOperation.Create;
            alfaButton2.ClassName = AlfaDocumentDesktop.FolderClass;
            alfaButton2.ApplyTo = "BaseInstance";
            // EditAfterCreate opens the folder editor view after creation; ExecuteAfterEditEvent
            // then ends any open transaction and drops the tree.
            alfaButton2.EditAfterCreate = true;
            alfaButton2.View = "ALFA_IDOC_FOLDER_Editor";
            // No button-level transaction is requested; Edit and Paste open their own in-memory
            // transactions in PreprocessEvent and ExecuteEvent.
            alfaButton2.Transaction = false;
            AlfaButton alfaButton3 = alfaButton1.CreateChildButton();
            alfaButton3.Name = "UploadDocuments";
            alfaButton3.Caption = Tr.Translate("Upload Documents...");
            // Upload creates document instances from files, and IsButtonEnabled keeps it off on
            // the virtual root.
            alfaButton3.Operation = ButtonOperation.CreateFromFile;
            alfaButton3.ClassName = AlfaDocumentDesktop.DocumentClass;
            alfaButton3.ApplyTo = "BaseInstance";
            alfaButton3.EditAfterCreate = false;
            alfaButton3.Transaction = false;
            AlfaButton alfaButton4 = new AlfaButton();
            alfaButton4.Name = "Edit";
            alfaButton4.Caption = Tr.Translate("Edit");
            alfaButton4.Hint = Tr.Translate("Edit details of the selected folder or document...");
            alfaButton4.IsStandard = true;
            alfaButton4.Operation = ButtonOperation.Edit;
            alfaButton4.ApplyToClass = AlfaDocumentDesktop.DocumentClass;
            alfaButton4.Shortcut = "Ctrl+E";
            alfaButton4.Transaction = false;
            this.objDef.Buttons.Add(alfaButton4);
            AlfaButton alfaButton5 = new AlfaButton();
            alfaButton5.Name = "Delete";
            alfaButton5.Caption = Tr.Translate("Delete");
            alfaButton5.Hint = Tr.Translate("Delete the selected folder or documents...");
            alfaButton5.IsStandard = true;
            alfaButton5.Operation = ButtonOperation.Delete;
            // ApplyToClass takes a comma-separated list, so Delete covers both documents and
            // folders.
            alfaButton5.ApplyToClass = AlfaDocumentDesktop.DocumentClass + "," + AlfaDocumentDesktop.FolderClass;
            alfaButton5.Transaction = false;
            alfaButton5.Shortcut = "Del";
            this.objDef.Buttons.Add(alfaButton5);
            // Turns on the Navigate button, whose action PreprocessEvent reroutes for folders
            // through RecreateEvent.
            this.ObjectDef.HasNavigateButton = true;
            AlfaButton alfaButton6 = new AlfaButton();
            alfaButton6.Name = "Download";
            alfaButton6.Caption = Tr.Translate("Download");
            alfaButton6.Picture = "Save";
            alfaButton6.Hint = Tr.Translate("Download the selected document");
            alfaButton6.IsStandard = false;
            // Besides this single-selection setting, IsButtonEnabled requires the one selected row
            // to be a document.
            alfaButton6.ApplyTo = "SingleSelection";
            alfaButton6.Operation = ButtonOperation.DownloadFile;
            alfaButton6.ApplyToClass = AlfaDocumentDesktop.DocumentClass;
            this.objDef.Buttons.Add(alfaButton6);
            AlfaButton alfaButton7 = new AlfaButton();
            // "Restructure" is only a menu parent for Cut and Paste; Cut fills the clipboard
            // through AddSelectedItemToClipboard and Paste moves its items into the current
            // folder.
            alfaButton7.Name = "Restructure";
            alfaButton7.Hint = Tr.Translate("Allows to reorder bookmarks/folders");
            alfaButton7.Caption = Tr.Translate("Restructure");
            this.objDef.Buttons.Add(alfaButton7);
            AlfaButton alfaButton8 = alfaButton7.CreateChildButton();
            alfaButton8.Name = "Cut";
            alfaButton8.Caption = Tr.Translate("Cut");
            alfaButton8.Operation = ButtonOperation.Cut;
            alfaButton8.ApplyTo = "Selection";
            alfaButton8.Transaction = false;
            AlfaButton alfaButton9 = alfaButton7.CreateChildButton();
            alfaButton9.Name = "Paste";
            alfaButton9.Caption = Tr.Translate("Paste");
            alfaButton9.Operation = ButtonOperation.Paste;
            alfaButton9.ApplyTo = "BaseInstance";
            alfaButton9.Transaction = false;
            // Both classes get identical item rights: delete, edit and navigate are allowed, show
            // is not.
            AlfaPresentationItemDef alfaPresentationItemDef1 = new AlfaPresentationItemDef(AlfaDocumentDesktop.DocumentClass);
            this.objDef.Items.Add(alfaPresentationItemDef1);
            alfaPresentationItemDef1.CanDelete = true;
            alfaPresentationItemDef1.CanEdit = true;
            alfaPresentationItemDef1.CanNavigate = true;
            alfaPresentationItemDef1.CanShow = false;
            AlfaPresentationItemDef alfaPresentationItemDef2 = new AlfaPresentationItemDef(AlfaDocumentDesktop.FolderClass);
            this.objDef.Items.Add(alfaPresentationItemDef2);
            alfaPresentationItemDef2.CanDelete = true;
            alfaPresentationItemDef2.CanEdit = true;
            alfaPresentationItemDef2.CanNavigate = true;
            alfaPresentationItemDef2.CanShow = false;
            this.bHasPreview = false;
            // Only Compact object view mode hides the toolbar; the early return merely skips that
            // flag.
            if (aView.ViewDef.ObjectViewMode != ObjectViewMode.Compact)
                return;
            this.bHasToolBar = false;
        }
        
        public override void Dispose()
        {
            base.Dispose();
        }
        
        /// <summary>
        /// Persisted together with ExplorerWidth through DocumentDesktopSettings; both default to
        /// 300 and are reloaded by RestoreRunTimeSettings.
        /// </summary>
        public int SavedWidth
        {
            get
            {
                return this.savedWidth;
            }
            set
            {
                this.savedWidth = value;
            }
        }
        
        public int ExplorerWidth
        {
            get
            {
                return this.explWidth;
            }
            set
            {
                this.explWidth = value;
            }
        }
        
        /// <summary>
        /// Resolves the class from the reference's class id and compares its name; an unknown class
        /// id gives false rather than an error.
        /// </summary>
        public bool IsDocument(AlfaReference aRef)
        {
            AlfaClass alfaClassById = this.ms.FindClassById(aRef.ClassId);
            return alfaClassById != (AlfaClass) null && alfaClassById.Name == AlfaDocumentDesktop.DocumentClass;
        }
        
        /// <summary>
        /// Used by RecreateEvent to tell folder rows from document rows.
        /// </summary>
        public bool IsFolder(AlfaReference aRef)
        {
            AlfaClass alfaClassById = this.ms.FindClassById(aRef.ClassId);
            return alfaClassById != (AlfaClass) null && alfaClassById.Name == AlfaDocumentDesktop.FolderClass;
        }
        
        /// <summary>
        /// Set by SelectFolder and HandleException and cleared only by ClearRescanFlags, so a
        /// caller reads the flag and then clears it.
        /// </summary>
        public bool RescanRightPart
        {
            get
            {
                return this.bRescanRightPart;
            }
        }
        
        /// <summary>
        /// Set only by RecreateEvent after navigating into another folder from the grid.
        /// </summary>
        public bool RescanAll
        {
            get
            {
                return this.bRescanAll;
            }
        }
        
        public void ClearRescanFlags()
        {
            this.bRescanAll = false;
            this.bRescanRightPart = false;
        }
        
        /// <summary>
        /// Null until GetObjectData builds the tree; Clear, Paste and a successful edit set it back
        /// to null so the next GetObjectData rebuilds it.
        /// </summary>
        public AlfaExplorer Explorer
        {
            get
            {
                return this.explorer;
            }
        }
        
        public override void Init()
        {
            base.Init();
        }
        
        /// <summary>
        /// Left empty so that no collaboration button is added to this desktop.
        /// </summary>
        protected override void AddCollaborationButton()
        {
        }
        
        public override void Clear()
        {
            // Dropping the tree forces CreateExplorer to run on the next GetObjectData.
            base.Clear();
            this.explorer = null;
        }
        
        public override void RescanObject()
        {
            base.RescanObject();
        }
        
        public void SaveSettings()
        {
            // Called by HandleExplorerEvent after each tree event, so width and selection are
            // saved continuously.
            this.SaveRunTimeSettings();
        }
        
        public override void SaveRunTimeSettings()
        {
            // The settings object is stored under its own HashKey; RestoreRunTimeSettings looks it
            // up with CreateHashKey(this), so both must give the same key for this object.
            DocumentDesktopSettings desktopSettings = new DocumentDesktopSettings(this);
            this.ModelSource.Solution.SetSettings(desktopSettings.HashKey, (object) desktopSettings);
        }
        
        public override void RestoreRunTimeSettings()
        {
            string hashKey = DocumentDesktopSettings.CreateHashKey(this);
            DocumentDesktopSettings solution = this.ModelSource.Solution.GetSettings(hashKey) as DocumentDesktopSettings;
            // Nothing saved yet means the current tree selection and default widths stay as they
            // are.
            if (solution == null)
                return;
            this.explWidth = solution.Width;
            this.savedWidth = solution.SavedWidth;
            // A saved tree path or grid selection that no longer resolves is logged at debug level
            // and ignored, so restoring never stops loading.
            try
            {
                // Navigation runs first because it calls SelectFolder, which rebuilds the grid;
                // selecting a row before that would be lost.
                if (!string.IsNullOrEmpty(solution.TreeSelection))
                    this.NavigateToNodeByRefPath(solution.TreeSelection);
                if (this.dataSet != null && !string.IsNullOrEmpty(solution.DSSelection))
                    this.dataSet.Select(new AlfaReference(solution.DSSelection), true);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
        }
        
        /// <summary>
        /// Returns true whether or not the path matched a node; only a match changes the folder.
        /// The tree must already exist.
        /// </summary>
        public bool NavigateToNodeByRefPath(string aPath)
        {
            AlfaExplNode explNode = this.explorer.NavigateToNodeByRefPath(aPath);
            if (explNode != null)
                this.SelectFolder(explNode.Id);
            return true;
        }
        
        public override bool GetObjectData()
        {
            // While event calls are blocked the current tree and grid are kept untouched.
            if (this.BlockEventCalls)
                return true;
            // An existing tree is reused so its expansion state survives; only a null tree is
            // rebuilt from the document manager.
            if (this.explorer == null)
                this.CreateExplorer();
            this.CreateDataSet();
            // Settings are restored after the grid exists so a saved row selection can be applied;
            // EnableButtons runs last because it reads that selection.
            this.RestoreRunTimeSettings();
            this.EnableButtons();
            return true;
        }
        
        private void CreateExplorer()
        {
            this.explorer = new AlfaExplorer(this.ms);
            // The full folder hierarchy is read once here and kept in node tags, so later grid
            // builds use these objects rather than rereading folders.
            DocNodeInfo docFolders = this.ms.DocManager.ReadAllFolders();
            this.explorer.RootNode.Text = "IDOC:\\";
            this.explorer.RootNode.Reference = this.emptyFolderRef;
            AlfaExplNode rootNode = (AlfaExplNode) this.explorer.RootNode;
            rootNode.IsExpanded = true;
            rootNode.IsBuild = true;
            // The root's tag is the top-level DocNodeInfo, which GetCurrentDocFolder returns when
            // the root is selected.
            rootNode.Tag = docFolders;
            if (docFolders.Folders.Count == 0)
                rootNode.CanHaveNodes = false;
            else
                rootNode.CanHaveNodes = true;
            AlfaRefArray refStack = new AlfaRefArray();
            for (int index = 0; index < docFolders.Folders.Count; ++index)
            {
                // Top-level folders appear only with the Visible right; deeper levels are filtered
                // again in CreateExplorerNode.
                if (this.HasRightsOnNode(docFolders.Folders[index], IDocRights.Visible))
                    this.CreateExplorerNode(this.explorer.RootNode, docFolders.Folders[index], refStack);
            }
            // The expand hash is consulted only while building, then cleared so remembered
            // expansions apply to this one rebuild.
            this.explorerExpandHash.Clear();
            // When the build found no node matching curFolder, selection falls back to the root
            // and curFolder is reset to match it.
            if (this.explorer.SelectedNode != null)
                return;
            this.explorer.SelectedNode = this.explorer.rootNode;
            this.curFolder = this.emptyFolderRef;
        }
        
        /// <summary>
        /// Adds one folder node and, depth first, its visible subfolders under aParentNode.
        /// </summary>
        private void CreateExplorerNode(IAlfaExplNode aParentNode, DocNodeInfo aDocInfo, AlfaRefArray aStack)
        {
            // aStack is shared by the whole build and never popped, so a folder reference reached
            // twice, including through a cycle, is added only at its first occurrence.
            if (aStack.Contains(aDocInfo.Reference))
                return;
            aStack.Add(aDocInfo.Reference);
            IAlfaExplNode nodeEntry = aParentNode.CreateNode(new AlfaRefImage(aDocInfo.Reference, aDocInfo.Name));
            AlfaExplNode alfaExplNode = (AlfaExplNode) nodeEntry;
            nodeEntry.Tag = aDocInfo;
            ((AlfaExplNode) nodeEntry).IsBuild = true;
            if (this.explorerExpandHash.ContainsKey(aDocInfo.Reference))
                ((AlfaExplNode) nodeEntry).IsExpanded = true;
            alfaExplNode.Icon = "dlt dlt-icon-folder";
            // Reselects the folder that was current before the rebuild and scrolls it into view.
            if (this.curFolder.Equals(aDocInfo.Reference))
            {
                this.explorer.SelectedNode = (AlfaExplNode) nodeEntry;
                ((AlfaExplNode) nodeEntry).MakeVisible();
            }
            // A folder shown without the ListItems right cannot expand, even if it has subfolders.
            if (!this.HasRightsOnNode(aDocInfo, IDocRights.ListItems) || aDocInfo.Folders.Count == 0)
            {
                nodeEntry.CanHaveNodes = false;
            }
            else
            {
                nodeEntry.CanHaveNodes = true;
                for (int index = 0; index < aDocInfo.Folders.Count; ++index)
                {
                    if (this.HasRightsOnNode(aDocInfo.Folders[index], IDocRights.Visible))
                        this.CreateExplorerNode(nodeEntry, aDocInfo.Folders[index], aStack);
                }
            }
        }
        
        /// <summary>
        /// Returns null for an unknown id. A node already built only gets its expanded flag; an
        /// unbuilt node is built by the explorer, though every node from CreateExplorer is already
        /// marked built.
        /// </summary>
        public AlfaExplNode ExpandNode(string aNodeId)
        {
            AlfaExplNode nodeById = this.explorer.rootNode.FindNodeById(aNodeId);
            if (nodeById == null)
                return null;
            if (nodeById.IsBuild)
                nodeById.IsExpanded = true;
            else
                this.explorer.ExpandNode(nodeById);
            return nodeById;
        }
        
        /// <summary>
        /// Returns null for an unknown id; otherwise collapses the node and may move the selection.
        /// </summary>
        public AlfaExplNode CollapseNode(string aNodeId)
        {
            AlfaExplNode nodeById = this.explorer.rootNode.FindNodeById(aNodeId);
            if (nodeById == null)
                return null;
            nodeById.IsExpanded = false;
            // If the selection lies inside the collapsed subtree, it moves up to the collapsed
            // node, which rebuilds the grid; collapsing A while A/B/C is selected selects A. A
            // node that is itself selected keeps it.
            if (nodeById != this.explorer.SelectedNode && nodeById.FindNodeById(this.explorer.SelectedNode.Id) != null)
                this.SelectFolder(nodeById);
            return nodeById;
        }
        
        /// <summary>
        /// Rebuilds the grid for the selected folder: subfolders first, then documents.
        /// </summary>
        public void CreateDataSet()
        {
            try
            {
                this.View.ViewMode = AppViewMode.None;
                this.ViewMode = AppViewMode.None;
                // The grid is dropped before any check, so no selection or missing ListItems
                // rights leave dataSet null and the view empty.
                this.dataSet = null;
                if (this.explorer.SelectedNode == null)
                    return;
                DocNodeInfo docNodeInfo = this.GetCurrentDocFolder();
                if (!this.HasRightsOnNode(docNodeInfo, IDocRights.ListItems))
                    return;
                AlfaDataSet dataSet = this.ms.Context.CreateDataSet();
                // NAME and PATH are stored as Bindata; column 0 must stay PICTURE because the icon
                // cell is created at index 0.
                dataSet.AddColumn("PICTURE", AlfaValueType.Bindata, true);
                dataSet.AddColumn("NAME", AlfaValueType.Bindata, true);
                dataSet.AddColumn("SIZE", AlfaValueType.Real, true);
                dataSet.AddColumn("PATH", AlfaValueType.Bindata, true);
                dataSet.AddColumn("CREATION_DATE", AlfaValueType.Date, true);
                dataSet.AddColumn("CHANGE_DATE", AlfaValueType.Date, true);
                dataSet.AddColumn("EXPIRE_DATE", AlfaValueType.Date, true);
                dataSet.AddColumn("CATEGORY", AlfaValueType.Bindata, true);
                for (int index = 0; index < docNodeInfo.Folders.Count; ++index)
                {
                    DocNodeInfo folder = docNodeInfo.Folders[index];
                    // A subfolder row needs ListItems on that subfolder, which is stricter than
                    // the Visible right the tree uses.
                    if (this.HasRightsOnNode(folder, IDocRights.ListItems))
                    {
                        dataSet.AddEmptyRow(folder.Reference);
                        // dataSet.Count - 1 is the index of the row just added.
                        dataSet.CreateCellInfo(dataSet.Count - 1, 0, AlfaDataSetColSubType.Picture).Data = this.GetPicture(folder);
                        if (!string.IsNullOrEmpty(folder.ShowName))
                            dataSet.PutValue(dataSet.Count - 1, "NAME", folder.ShowName);
                        else
                            dataSet.PutValue(dataSet.Count - 1, "NAME", folder.Name);
                        dataSet.PutValue(dataSet.Count - 1, "PATH", folder.Path);
                        dataSet.PutValue(dataSet.Count - 1, "CREATION_DATE", folder.CreationDate);
                        dataSet.PutValue(dataSet.Count - 1, "CHANGE_DATE", folder.ChangeDate);
                        dataSet.PutValue(dataSet.Count - 1, "EXPIRE_DATE", folder.ExpireDate);
                        dataSet.PutValue(dataSet.Count - 1, "CATEGORY", folder.Category);
                        // UserData carries the DocNodeInfo that IsButtonEnabled, ExecuteEvent and
                        // the clipboard cast back from each row.
                        dataSet[dataSet.Count - 1].UserData = folder;
                    }
                }
                // Documents are reread on every build and stored into the folder's own Documents
                // list held in the tree tag.
                docNodeInfo.Documents.Set(this.ms.DocManager.ReadDocuments(docNodeInfo, true));
                for (int index = 0; index < docNodeInfo.Documents.Count; ++index)
                {
                    DocNodeInfo document = docNodeInfo.Documents[index];
                    dataSet.AddEmptyRow(document.Reference);
                    dataSet.CreateCellInfo(dataSet.Count - 1, 0, AlfaDataSetColSubType.Picture).Data = this.GetPicture(document);
                    if (!string.IsNullOrEmpty(document.ShowName))
                        dataSet.PutValue(dataSet.Count - 1, "NAME", document.ShowName);
                    else
                        dataSet.PutValue(dataSet.Count - 1, "NAME", document.Name);
                    dataSet.PutValue(dataSet.Count - 1, "PATH", document.Path);
                    // Size is converted from bytes to kilobytes in float arithmetic, so 1536 bytes
                    // shows as 1.5; folder rows leave SIZE empty.
                    dataSet.PutValue(dataSet.Count - 1, "SIZE", (double) (document.Size / 1024f));
                    dataSet.PutValue(dataSet.Count - 1, "CREATION_DATE", document.CreationDate);
                    dataSet.PutValue(dataSet.Count - 1, "CHANGE_DATE", document.ChangeDate);
                    dataSet.PutValue(dataSet.Count - 1, "EXPIRE_DATE", document.ExpireDate);
                    dataSet.PutValue(dataSet.Count - 1, "CATEGORY", document.Category);
                    dataSet[dataSet.Count - 1].UserData = document;
                }
                // PATH gets no visible column info, so it is stored in the grid but not shown.
                dataSet.Info = new AlfaDataSetInfo();
                dataSet.Info.CreateColInfo(Tr.Translate("Type"), dataSet.GetColIndex("PICTURE"));
                dataSet.Info.CreateColInfo(Tr.Translate("Name"), dataSet.GetColIndex("NAME"));
                dataSet.Info.CreateColInfo(Tr.Translate("Size (KB)"), dataSet.GetColIndex("SIZE"));
                dataSet.Info.CreateColInfo(Tr.Translate("Creation Date"), dataSet.GetColIndex("CREATION_DATE"));
                dataSet.Info.CreateColInfo(Tr.Translate("Date of Change"), dataSet.GetColIndex("CHANGE_DATE"));
                dataSet.Info.CreateColInfo(Tr.Translate("Expiration Date"), dataSet.GetColIndex("EXPIRE_DATE"));
                dataSet.Info.CreateColInfo(Tr.Translate("Category"), dataSet.GetColIndex("CATEGORY"));
                if (this.MultiSelect)
                    dataSet.SelectionMode = DataSetSelMode.Multiple;
                else
                    dataSet.SelectionMode = DataSetSelMode.Single;
                dataSet.Info.ShowSelectRowColumn = true;
                dataSet.GenerateRowID();
                // The grid is published only after it is complete; an exception leaves dataSet
                // null and records the error in ErrorState.
                this.dataSet = dataSet;
                this.Pager.CurrentPage = 0;
            }
            catch (Exception ex)
            {
                this.ErrorState.Set(ex, AppError.Error);
            }
        }
        
        public override void AddSelectedItemToClipboard(PresentationEvent e)
        {
            // The clipboard is cleared first, so each cut replaces the previous one; with no grid
            // it stays empty.
            this.clipboard.Clear();
            if (AlfaDataSet.IsNullOrEmpty(this.dataSet))
                return;
            for (int index = 0; index < this.dataSet.Count; ++index)
            {
                if (this.dataSet[index].IsSelected)
                {
                    // Each entry keeps the row index, the operation subtype and the row's
                    // DocNodeInfo, which Paste reads back.
                    POSelection aPoSelection = new POSelection(this.dataSet[index].Reference);
                    aPoSelection.Row = index;
                    aPoSelection.Operation = e.SubType;
                    aPoSelection.UserData = this.dataSet[index].UserData;
                    this.clipboard.Add(aPoSelection);
                }
            }
        }
        
        /// <summary>
        /// Folders always get "folder_22"; documents are matched by lowercased file extension, so
        /// "Plan.PDF" gives ".pdf" and "file_pdf", and unlisted or missing extensions give "file".
        /// </summary>
        private string GetPicture(DocNodeInfo aNode)
        {
            if (aNode.Type == DocNodeType.Folder)
                return "folder_22";
            string extension = System.IO.Path.GetExtension(aNode.Path);
            string str = "file";
            switch (extension.ToLowerInvariant())
            {
                case ".bmp":
                case ".emf":
                case ".gif":
                case ".jpeg":
                case ".jpg":
                case ".png":
                case ".tif":
                    str = "file_picture";
                    break;
                case ".doc":
                case ".docx":
                    str = "file_word";
                    break;
                case ".htm":
                case ".html":
                    str = "file_html";
                    break;
                case ".mpp":
                case ".mppx":
                    str = "file_mpp";
                    break;
                case ".pdf":
                    str = "file_pdf";
                    break;
                case ".ppt":
                case ".pptx":
                    str = "file_ppt";
                    break;
                case ".rtf":
                    str = "file_rtf";
                    break;
                case ".vsd":
                    str = "file_vsd";
                    break;
                case ".xls":
                case ".xlsx":
                    str = "file_excel";
                    break;
                case ".xml":
                    str = "file_xml";
                    break;
                case ".zip":
                    str = "file_zip";
                    break;
            }
            return str;
        }
        
        public void EnableButtons()
        {
            // Collects every descendant of the root button, including menu children, and sets each
            // one's Enabled from IsButtonEnabled.
            AlfaButtonArray aButtons = new AlfaButtonArray();
            this.rootButton.GetAllChildren(aButtons);
            for (int index = aButtons.Count - 1; index >= 0; --index)
                aButtons[index].Enabled = this.IsButtonEnabled(aButtons[index]);
        }
        
        public DocNodeInfo GetCurrentDocFolder()
        {
            // Returns the selected node's tag as a DocNodeInfo, or null when nothing is selected.
            return this.explorer.SelectedNode != null ? (DocNodeInfo) this.explorer.SelectedNode.Tag : null;
        }
        
        public override bool IsButtonEnabled(AlfaButton aBtn)
        {
            // Nothing is enabled without a selected folder and its tag, and a menu parent with no
            // visible items is disabled.
            if (this.explorer.SelectedNode == null || this.explorer.SelectedNode.Tag == null || aBtn.MenuItems.Count > 0 && !aBtn.HasVisibleMenuItems())
                return false;
            if (this.viewMode == AppViewMode.ReadOnly && aBtn.DisableInShowMode)
                return false;
            DocNodeInfo currentDocFolder = this.GetCurrentDocFolder();
            switch (aBtn.Name)
            {
                case "CreateFolder":
                    return this.CanManageFolder(currentDocFolder);
                case "Cut":
                    // Cut needs EditItems and ListItems on the current folder and at least one
                    // selected row.
                    if (!this.CanManageFolder(currentDocFolder) || AlfaDataSet.IsNullOrEmpty(this.dataSet))
                        return false;
                    return this.dataSet.SelectedIndexes.Count >= 1;
                case "Delete":
                    if (!this.HasRightsOnNode(currentDocFolder, IDocRights.EditItems) || AlfaDataSet.IsNullOrEmpty(this.dataSet))
                        return false;
                    AlfaIntArray selectedIndexes1 = this.dataSet.SelectedIndexes;
                    if (selectedIndexes1.Count == 0)
                        return false;
                    // Documents need nothing beyond EditItems on the current folder, but every
                    // selected folder also needs ManageItems on itself, so one such folder
                    // disables Delete.
                    for (int index = 0; index < selectedIndexes1.Count; ++index)
                    {
                        DocNodeInfo userData = this.dataSet[selectedIndexes1[index]].UserData as DocNodeInfo;
                        if (userData.IsFolder && !this.HasRightsOnNode(userData, IDocRights.ManageItems))
                            return false;
                    }
                    return true;
                case "Download":
                    if (!this.HasRightsOnNode(currentDocFolder, IDocRights.OpenItems) || AlfaDataSet.IsNullOrEmpty(this.dataSet))
                        return false;
                    AlfaIntArray selectedIndexes2 = this.dataSet.SelectedIndexes;
                    // Download needs OpenItems and exactly one selected row, which must be a
                    // document.
                    return selectedIndexes2.Count == 1 && (this.dataSet[selectedIndexes2[0]].UserData as DocNodeInfo).IsDocument;
                case "Edit":
                    if (!this.HasRightsOnNode(currentDocFolder, IDocRights.EditItems) || AlfaDataSet.IsNullOrEmpty(this.dataSet))
                        return false;
                    AlfaIntArray selectedIndexes3 = this.dataSet.SelectedIndexes;
                    if (selectedIndexes3.Count != 1)
                        return false;
                    DocNodeInfo userData1 = this.dataSet[selectedIndexes3[0]].UserData as DocNodeInfo;
                    // Edit needs exactly one selected row; a folder also needs ManageItems on
                    // itself.
                    return !userData1.IsFolder || this.HasRightsOnNode(userData1, IDocRights.ManageItems);
                case "Navigate":
                    return this.HasRightsOnNode(currentDocFolder, IDocRights.OpenItems) && !AlfaDataSet.IsNullOrEmpty(this.dataSet) && this.dataSet.SelectedIndexes.Count == 1;
                case "Paste":
                    if (!this.CanManageFolder(currentDocFolder) || this.clipboard.Count == 0)
                        return false;
                    DocNodeInfo currentDocFolder1 = this.GetCurrentDocFolder();
                    if (currentDocFolder1 == null)
                        return false;
                    // Only the first clipboard item is checked here; ExecuteEvent validates each
                    // item again and skips the ones that fail.
                    DocNodeInfo userData2 = this.clipboard[0].UserData as DocNodeInfo;
                    return this.ValidatePasteOperation(currentDocFolder1, userData2);
                case "UploadDocuments":
                    // Uploads are refused on the virtual root even for users who could otherwise
                    // manage it.
                    return !currentDocFolder.IsVirtualRoot && this.CanManageFolder(currentDocFolder);
                default:
                    // Any other name, including the menu parents, is enabled once the checks above
                    // pass.
                    return true;
            }
        }
        
        public void SelectItem(AlfaReference aRef, bool bFlag, bool bClearSelect)
        {
            // Clearing happens only on request; without a grid the call does nothing.
            if (bClearSelect && this.dataSet != null)
                this.dataSet.ClearSelect();
            if (this.dataSet == null)
                return;
            this.dataSet.Select(aRef, bFlag);
        }
        
        public void SelectFolder(string aNodeId)
        {
            // Unknown node ids are ignored.
            AlfaExplNode nodeById = this.explorer.rootNode.FindNodeById(aNodeId);
            if (nodeById == null)
                return;
            this.SelectFolder(nodeById);
        }
        
        public void SelectFolder(AlfaExplNode aNode)
        {
            if (aNode == null)
                return;
            // Recording curFolder lets a later CreateExplorer reselect this folder; the grid and
            // buttons are then rebuilt for it.
            this.explorer.SelectedNode = aNode;
            this.bRescanRightPart = true;
            this.curFolder = aNode.Reference;
            this.CreateDataSet();
            this.EnableButtons();
        }

        /// <summary>
        /// Records every expanded node by reference, the key that CreateExplorerNode looks up when
        /// a tree is rebuilt.
        /// </summary>
        private void CreateExplorerExpandHash()
        {
            this.explorerExpandHash.Clear();
            AlfaExplNodeArray alfaExplNodeArray = new AlfaExplNodeArray();
            ((AlfaExplNode) this.explorer.RootNode).GetAllChildNodes(alfaExplNodeArray);
            for (int index = 0; index < alfaExplNodeArray.Count; ++index)
            {
                if (alfaExplNodeArray[index].IsExpanded)
                    this.explorerExpandHash[alfaExplNodeArray[index].Reference] = true;
            }
        }
        
        public override void RecreateEvent(PresentationEvent e)
        {
            PresentationEventType presentationEventType = e.Type;
            // A Start event is judged by its base type.
            if (presentationEventType == PresentationEventType.Start)
                presentationEventType = e.BaseType;
            if (presentationEventType != PresentationEventType.Action || e.SubType != ButtonOperation.Navigate)
                return;
            // The first selected row is the navigation target.
            AlfaRefArray selection = this.dataSet.Selection;
            if (selection.Count == 0)
                return;
            e.ActionInfo.Reference = selection[0];
            // Document targets leave the event running with the reference filled in; only folders
            // are handled here.
            if (!this.IsFolder(e.ActionInfo.Reference))
                return;
            // A folder navigation is consumed so the base handler does nothing; navigating to the
            // current folder stops here.
            e.Type = PresentationEventType.None;
            if (e.ActionInfo.Reference.Equals(this.curFolder))
                return;
            AlfaExplNode node = this.explorer.rootNode.FindNode(e.ActionInfo.Reference);
            if (node == null)
                return;
            this.explorer.SelectedNode = node;
            ((AlfaExplNode) node.Parent).IsExpanded = true;
            this.SelectFolder(node.Id);
            // Instead of an event rescan, the whole view and GUI are rescanned after execution.
            this.bRescanAll = true;
            e.NeedRescan = false;
            e.ActionInfo.RescanGUIAfterExecution = true;
        }
        
        public override void PreprocessEvent(PresentationEvent e)
        {
            AlfaActionInfo actionInfo = e.ActionInfo;
            if (actionInfo == null)
                return;
            DocNodeInfo curDocFolder = this.GetCurrentDocFolder();
            // Every action event publishes the current folder under "IDocFolder" before any other
            // handling.
            this.Globals["IDocFolder"] = curDocFolder;
            if (e.ActionInfo.Name == "CreateFolder" && actionInfo.Operation == ButtonOperation.Create)
            {
                // A new folder is a temporary instance whose PARENT is the current folder unless
                // that folder's reference is empty; the base handler is skipped.
                actionInfo.Instance = this.ms.CreateTmpInstance(this.folderClass);
                if (!curDocFolder.Reference.IsEmpty)
                    this.ms.Context.PutValue((AlfaCore.IAlfaInstance) actionInfo.Instance, "PARENT", curDocFolder.Reference);
                return;
            }
            switch (actionInfo.Name)
            {
                case "Edit":
                    base.PreprocessEvent(e);
                    if (actionInfo.Instance == null)
                        return;
                    // The in-memory transaction opened for a resolved edit is closed by
                    // ExecuteAfterEditEvent with the edit result.
                    this.ms.StartInMemoryTransaction(true);
                    return;
                case "Navigate":
                    base.PreprocessEvent(e);
                    // Navigating to a folder is turned into a tree selection by RecreateEvent.
                    if (actionInfo.Instance != null && actionInfo.Instance.Class.Name.Equals(AlfaDocumentDesktop.FolderClass))
                        this.RecreateEvent(e);
                    return;
                default:
                    base.PreprocessEvent(e);
                    return;
            }
        }
        
        public override void ExecuteEvent(PresentationEvent e)
        {
            string name = e.ActionInfo.Name;
            if (name != null)
            {
                if (name == "Delete")
                {
                    // Each selected row is deleted through the document manager according to its
                    // type.
                    if (AlfaDataSet.IsNullOrEmpty(this.dataSet))
                        return;
                    for (int index = 0; index < this.dataSet.Count; ++index)
                    {
                        if (this.dataSet[index].IsSelected)
                        {
                            DocNodeInfo userData = this.dataSet[index].UserData as DocNodeInfo;
                            if (userData.IsFolder)
                                this.ms.DocManager.DeleteFolder(userData);
                            else
                                this.ms.DocManager.DeleteDocument(userData);
                        }
                    }
                    // Settings are saved before the tree and grid are rebuilt and restored
                    // afterwards, so the stored selection is reapplied to the new objects.
                    this.SaveRunTimeSettings();
                    this.CreateExplorer();
                    this.CreateDataSet();
                    this.RestoreRunTimeSettings();
                    return;
                }
                if (name == "Paste")
                {
                    if (this.clipboard.Count == 0)
                        return;
                    DocNodeInfo currentDocFolder = this.GetCurrentDocFolder();
                    if (currentDocFolder == null)
                        return;
                    // All moves of one paste share one in-memory transaction, ended in the finally
                    // block.
                    this.ms.StartInMemoryTransaction(true);
                    bool aIsOK = false;
                    try
                    {
                        for (int index1 = 0; index1 < this.clipboard.Count; ++index1)
                        {
                            // Items that are not DocNodeInfo or fail ValidatePasteOperation are
                            // skipped without error.
                            if (this.clipboard[index1].UserData is DocNodeInfo userData && this.ValidatePasteOperation(currentDocFolder, userData))
                            {
                                bool flag = false;
                                if (!AlfaDataSet.IsNullOrEmpty(this.dataSet))
                                {
                                    for (int index2 = 0; index2 < this.dataSet.Count; ++index2)
                                    {
                                        // An item whose name already exists in the target grid,
                                        // ignoring case, is skipped, so "Report.pdf" is not pasted
                                        // beside "REPORT.PDF".
                                        if ((this.dataSet[index2].UserData as DocNodeInfo).Name.Equals(userData.Name, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            flag = true;
                                            break;
                                        }
                                    }
                                }

                                if (!flag)
                                {
                                    AlfaInstance instanceForUpdate = this.ms.GetInstanceForUpdate(userData.Reference);
                                    if (instanceForUpdate != null)
                                    {
                                        // The moved item's PATH becomes the target path joined
                                        // with its own name, and PARENT points at the target.
                                        string str1 = System.IO.Path.Combine(currentDocFolder.Path, userData.Name);
                                        instanceForUpdate.PutValue("PATH", str1);
                                        instanceForUpdate.PutValue("PARENT", currentDocFolder.Reference);
                                        if (userData.IsFolder)
                                        {
                                            string parentPath = userData.ParentPath;
                                            // For a folder, every folder and document path
                                            // starting with the folder's old path has the old
                                            // parent path replaced by the target path, so with old
                                            // parent "\A", target "\B" and folder "\A\F", "\A\F\x"
                                            // becomes "\B\F\x".
                                            AlfaNativeSql alfaNativeSql1 = new AlfaNativeSql(string.Format("UPDATE ALFA_IDOC_FOLDER SET PATH = REPLACE(PATH, N'{0}', N'{1}') WHERE PATH LIKE N'{2}%'", AlfaSql.GetSqlString(parentPath), AlfaSql.GetSqlString(currentDocFolder.Path), AlfaSql.GetSqlString(userData.Path)));
                                            alfaNativeSql1.ExecutionType = AQLExecutionType.Update;
                                            this.ms.ExecuteCommandSql(alfaNativeSql1);
                                            AlfaNativeSql alfaNativeSql2 = new AlfaNativeSql(string.Format("UPDATE ALFA_IDOCUMENT SET PATH = REPLACE(PATH, N'{0}', N'{1}') WHERE PATH LIKE N'{2}%'", AlfaSql.GetSqlString(parentPath), AlfaSql.GetSqlString(currentDocFolder.Path), AlfaSql.GetSqlString(userData.Path)));
                                            alfaNativeSql2.ExecutionType = AQLExecutionType.Update;
                                            this.ms.ExecuteCommandSql(alfaNativeSql2);
                                        }
                                    }
                                }
                            }
                        }
                        // The tree is dropped so the next GetObjectData shows the new hierarchy;
                        // aIsOK is true only when the loop finished.
                        this.explorer = null;
                        aIsOK = true;
                    }
                    finally
                    {
                        // The transaction ends with the success flag, and the clipboard is cleared
                        // either way, so a cut can be pasted only once.
                        this.ms.EndInMemoryTransaction(aIsOK, false);
                        this.clipboard.Clear();
                    }
                    return;
                }
            }
            // Unhandled actions and a null action name fall through to the base handler.
            base.ExecuteEvent(e);
        }
        
        public override void ExecuteAfterEditEvent(PresentationEvent e, bool bRes)
        {
            // Closes the transaction that PreprocessEvent opened for Edit, committing or not
            // according to the edit result.
            if (this.ms.GetActiveTransaction() != null)
                this.ms.EndInMemoryTransaction(bRes, false);
            if (!bRes)
                return;
            AlfaActionInfo actionInfo = e.ActionInfo;
            if (actionInfo.Instance == null)
                return;
            // A successful edit or creation drops the tree so it is rebuilt with the changed
            // folder data.
            this.explorer = null;
            if (!(actionInfo.Name == "CreateFolder"))
                return;
            if (!e.ActionInfo.Reference.IsEmpty)
            {
                // newRefs is replaced rather than appended, so it holds only the latest created
                // folder.
                this.newRefs.Clear();
                this.newRefs.Add(e.ActionInfo.Reference);
            }
        }
        
        public override bool HandleException(Exception ex)
        {
            // Recovery reloads the tree if needed, the grid, settings and buttons, and reports the
            // exception as handled.
            this.bRescanRightPart = true;
            this.GetObjectData();
            return true;
        }
        
        public bool CanManageFolder(DocNodeInfo aNode)
        {
            // Managing a folder means holding both EditItems and ListItems on it.
            return this.HasRightsOnNode(aNode, IDocRights.EditItems) && this.HasRightsOnNode(aNode, IDocRights.ListItems);
        }
        
        public bool HasRightsOnNode(DocNodeInfo aNode, IDocRights aRights)
        {
            // Admin users and users with master definition rights pass every check.
            if (this.ms.RightsManager.IsAdminUser() || this.ms.RightsManager.HasMasterDefRights())
                return true;
            if (!IDocUserRightsArray.IsNullOrEmpty(aNode.UserGroupRights))
            {
                for (int index = 0; index < aNode.UserGroupRights.Count; ++index)
                {
                    IDocUserRights userGroupRight = aNode.UserGroupRights[index];
                    if (!userGroupRight.UserGroup.IsEmpty)
                    {
                        // The user's groups, including virtual ones, are fetched on first need and
                        // cached for the object's lifetime.
                        if (this.userGroups == null)
                        {
                            this.userGroups = new AlfaRefArray();
                            AlfaRefArray userGroups = this.ms.RightsManager.UserGroups;
                            this.userGroups = this.ms.RightsManager.GetUserVirtualUserGroups(userGroups);
                        }
                        // The first listed entry whose group the user belongs to decides, even if
                        // it lacks the right; later entries are not consulted.
                        if (this.userGroups.Contains(userGroupRight.UserGroup))
                            return (userGroupRight.Rights & aRights) != IDocRights.None;
                    }
                }
            }
            // Rights are bit flags, so any overlap counts: asking for EditItems together with
            // ListItems succeeds if either bit is set.
            return (aNode.Rights & aRights) != IDocRights.None;
        }
        
        private bool HasManagerRightsOnFolder(DocNodeInfo aNode)
        {
            // The virtual root, or a missing user, grants manager rights outright.
            if (aNode.IsVirtualRoot || (object) this.ms.User == null)
                return true;
            // An empty reference outside the virtual root needs a master user.
            if (aNode.Reference.IsEmpty && !this.ms.IsMasterUser())
                return false;
            if (aNode.Protected)
                return false;
            if (!aNode.Reference.IsEmpty)
            {
                AlfaInstance instance = this.ms.GetInstance(aNode.Reference);
                if (instance == null)
                    return false;
                // No MANAGER_USERS value grants rights; a value grants them only when it is
                // defined and contains the user, so a defined list without the user, or an
                // undefined value, refuses.
                AlfaRefCValue attrValue = instance.GetRefCValue("MANAGER_USERS");
                if (attrValue == null)
                    return true;
                if (((AlfaValue) attrValue).Defined() && attrValue.Datum.Contains(this.ms.User.Reference))
                    return true;
                return false;
            }
            return true;
        }
        
        private bool HasEditorRightsOnFolder(DocNodeInfo aNode)
        {
            // Manager rights imply editor rights.
            if (this.HasManagerRightsOnFolder(aNode))
                return true;
            AlfaInstance instance = this.ms.GetInstance(aNode.Reference);
            if (instance == null)
                return false;
            AlfaRefCValue attrValue = instance.GetRefCValue("EDITOR_USERS");
            // Unlike the manager check, an undefined EDITOR_USERS value grants rights; otherwise
            // the user must be listed.
            if (attrValue == null || !((AlfaValue) attrValue).Defined())
                return true;
            if (attrValue.Datum.Contains(this.ms.User.Reference))
                return true;
            return false;
        }
        
        /// <summary>
        /// Builds a 900 by 600 selector view holding one presentation control of subtype
        /// DocumentDesktop that fills the view.
        /// </summary>
        public static AlfaViewDef CreateDefaultSelectroViewDef()
        {
            AlfaViewDef alfaViewDef = new AlfaViewDef()
            {
                Name = "_TORLAFEN_IDocSelector",
                RunTimeId = "_TORLAFEN_IDocSelector",
                Caption = Tr.Translate("Internal Document Selector"),
                HelpIndex = "IDocumentSelector.html",
                Height = 600,
                Width = 900
            };
            AlfaControlDef alfaControlDef = new AlfaControlDef();
            alfaViewDef.Controls.Add(alfaControlDef);
            alfaControlDef.Name = "poDocDesktop";
            alfaControlDef.Dock = "Fill";
            alfaControlDef.Type = "Presentation";
            alfaControlDef.SubType = "DocumentDesktop";
            return alfaViewDef;
        }
        
        private bool ValidatePasteOperation(DocNodeInfo aTargetFolder, DocNodeInfo aDocInfo)
        {
            if (aDocInfo == null)
                return false;
            // The parent path is everything before the last occurrence of the item's name in its
            // path; a name not found in the path rejects the paste.
            int _LastParentFolderIndexOf = aDocInfo.Path.LastIndexOf(aDocInfo.Name);
            if (_LastParentFolderIndexOf == -1)
                return false;
            string str = aDocInfo.Path.Substring(0, _LastParentFolderIndexOf);
            // Rejects pasting into the item's current parent and into the item itself or any
            // descendant: for path "\A\B" and name "B", target "\A\" or "\A\B\C" fails, while "\D"
            // passes; the comparison is exact string matching.
            return !str.Equals(aTargetFolder.Path) && aTargetFolder.Path.IndexOf(aDocInfo.Path) != 0;
        }
        
        public void HandleExplorerEvent(PresentationEvent e, AlfaPresentationManager manager)
        {
            DocumentDesktopModelFactory modelFactory = manager.GetModelFactory<DocumentDesktopModelFactory>();
            switch (e.Type)
            {
                case PresentationEventType.Explorer_NavigateToNode:
                    // Navigation from the tree is handed to the sending presentation object's own
                    // preprocess and execute steps.
                    e.Sender.PreprocessEvent(e);
                    e.Sender.ExecuteEvent(e);
                    break;
                case PresentationEventType.Explorer_SelectNode:
                    // e.Result carries the node id; the grid is rebuilt and its new content
                    // returned.
                    this.SelectFolder(e.Result);
                    ViewHostingModel contentModel = modelFactory.CreateExplorerNodeContentViewModel(this.Control);
                    e.ResponseParts.Add(contentModel);
                    break;
                case PresentationEventType.Explorer_ExpandNodeInfo:
                    // The "nodes" payload lists node ids to expand; without it an empty response
                    // is sent.
                    string[] second = e.EventPayload.ContainsKey("nodes")
                        ? e.EventPayload["nodes"].ToObject<string[]>()
                        : null;

                    if (second == null)
                    {
                        e.ResponseParts.Add(EmptyResponseModel.Default);
                        break;
                    }

                    var (update, changedNodes) = this.Explorer.ExpandNodesByNodeIDs(second);
                    var explorerUpdateModelFactory = manager.BriritorServicesProvider.GetRequiredService<PresentationExplorerUpdateModelFactory>();
                    // A full tree update is sent when the explorer reports one, otherwise only
                    // changed nodes, otherwise an empty response.
                    ResponseModelPart explorerResponseModel = update
                        ? explorerUpdateModelFactory.CreateExplorerAllNodesUpdateModel(Id, this.Explorer.RootNode as AlfaExplNode)
                        : changedNodes.Any()
                            ? explorerUpdateModelFactory.CreateExplorerUpdateModel(changedNodes, Id)
                            : (ResponseModelPart)EmptyResponseModel.Default;
                    e.ResponseParts.Add(explorerResponseModel);
                    break;
                case PresentationEventType.Explorer_ExpandNode:
                    break;
                case PresentationEventType.Explorer_CollapseNodeInfo:
                {
                    AlfaExplNode selectedNode = this.Explorer.SelectedNode;
                    string str = (string) e.Arg;
                    this.CollapseNode(str);
                    // A changed selection means CollapseNode moved it out of the collapsed
                    // subtree, so new grid content is returned.
                    if (selectedNode != this.Explorer.SelectedNode)
                    {
                        ViewHostingModel nodeContentModel = modelFactory.CreateExplorerNodeContentViewModel(this.Control);
                        e.ResponseParts.Add(nodeContentModel);
                        break;
                    }
                    e.ResponseParts.Add(EmptyResponseModel.Default);
                    break;
                }
                case PresentationEventType.Explorer_CollapseNode:
                    break;
            }

            // Every event, including the no-op ones, saves settings and ends the response with the
            // current toolbar state.
            this.SaveSettings();
            PresentationObjectToolbarStateModel objectToolbarState = manager.GetModelFactory<PresentationObjectToolbarModelFactory>().CreateToolbarState(this);
            e.ResponseParts.Add(objectToolbarState);
        }
        
        /// <summary>
        /// Class names compared by IsDocument, IsFolder and PreprocessEvent and used in the button
        /// definitions.
        /// </summary>
        public static string DocumentClass = "ALFA_IDOCUMENT";
        public static string FolderClass = "ALFA_IDOC_FOLDER";
        private AlfaExplorer explorer;
        private AlfaReference curFolder = AlfaReference.Empty;
        private bool bRescanRightPart;
        private bool bRescanAll;
        /// <summary>
        /// Fixed reference given to the root node and used as the initial and fallback curFolder.
        /// </summary>
        private AlfaReference emptyFolderRef = new AlfaReference(999, 1, 0);
        private AlfaClass folderClass;
        /// <summary>
        /// Maps folder references to true for nodes that CreateExplorerNode should reopen as
        /// expanded.
        /// </summary>
        private System.Collections.Hashtable explorerExpandHash = new System.Collections.Hashtable();
        private AlfaRefArray userGroups;
        private int explWidth = 300;
        private int savedWidth = 300;
    }
}
