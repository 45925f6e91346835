/*
 * Manages a desktop of the current user's bookmarks and bookmark folders. It has a folder tree, a
 * two-row tab list that switches between "Folder Bookmarks" and "All Bookmarks", and a bookmark
 * grid on the right. GetObjectData drives the build: it creates the explorer tree once, then
 * rebuilds the tab and bookmark datasets, restores saved settings and adjusts the buttons. Button
 * actions and edit results arrive through PreprocessEvent, RecreateEvent, ExecuteEvent and
 * ExecuteAfterEditEvent. These write straight to the bookmark tables and rebuild the tree and
 * grid, then raise rescan flags that callers read and reset with ClearRescanFlags. Static helpers
 * find the bookmarks that match a given view, walk up folder ancestry, assign grid cells, and move
 * or count bookmark items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using QuanoLix;
using AlfaCore;
using AlfaCore.Extensions;

namespace PrideRen
{
    public partial class AlfaBookmarkDesktop: AlfaPresentationDataSet, IExplorer
    {
        /// <summary>
        /// Maps image names such as "BMReport_32" or "BMReport_New_32" to images loaded from
        /// embedded resources. It is filled in the constructor, read by GetBookmarkImage, and each
        /// image is disposed in Dispose.
        /// </summary>
        private Hashtable imageHash = new Hashtable();
        /// <summary>
        /// Has two rows whose selection follows curTab. It is null when there is no current user,
        /// and SetViewType and HandleException also reset it to null.
        /// </summary>
        private AlfaDataSet tabDataSet;
        /// <summary>
        /// CreateTabsDataSet selects row (int)curTab, and SelectTab selects row 0 for
        /// FolderBookmarks and row 1 for AllBookmarks, so the enum's integer values have to match
        /// those row indices.
        /// </summary>
        private BookmarkDesktopTab curTab;
        /// <summary>
        /// Created lazily by GetObjectData. It is built again from the database after a folder is
        /// moved, created or deleted.
        /// </summary>
        private AlfaExplorer explorer;
        /// <summary>
        /// Set when only the bookmark grid must be redrawn. Callers read it through RescanRightPart
        /// and reset it with ClearRescanFlags.
        /// </summary>
        private bool bRescanRightPart;
        /// <summary>
        /// Set when the tree has been rebuilt as well, so the whole desktop must be redrawn.
        /// </summary>
        private bool bRescanAll;
        /// <summary>
        /// The folder whose contents the "Folder Bookmarks" tab shows. EmptyFolderRef here means
        /// the top level, i.e. items whose BELONGSTO is empty.
        /// </summary>
        private AlfaReference curFolder = AlfaReference.Empty;
        private AlfaClass folderClass;
        /// <summary>
        /// Holds the references of tree nodes that were expanded, captured by
        /// CreateExplorerExpandHash just before a rebuild. CreateExplorerNode reads it to re-expand
        /// those nodes, and CreateExplorer clears it afterwards, so each capture is used for one
        /// rebuild only.
        /// </summary>
        private Hashtable explorerExpandHash = new Hashtable();
        /// <summary>
        /// Width of the tree pane. RestoreRunTimeSettings overwrites it from saved settings.
        /// </summary>
        private int explWidth = 300;
        private int savedWidth = 300;
        /// <summary>
        /// Serves as the reference of the tree's root node and as the BELONGSTO value put into grid
        /// rows that have no folder, so top-level items compare equal to curFolder when the root is
        /// selected. It has the same numbers as the "Folder Bookmarks" tab row.
        /// </summary>
        public static AlfaReference EmptyFolderRef = new(999, 1, 0);
        
        public const string BmkTreeMenuName = "BmkTreeMenu";
        
        private BookmarkDesktopViewType bmViewType = BookmarkDesktopViewType.Details;
        /// <summary>
        /// RestoreRunTimeSettings sets this property directly. Unlike SetViewType, that neither
        /// flags a rescan nor saves settings.
        /// </summary>
        public BookmarkDesktopViewType BMViewType
        {
            get
            {
                return bmViewType;    
            }
            set
            {
                bmViewType = value;
            }
        }
        
        /// <summary>
        /// Kept apart from ExplorerWidth. RestoreRunTimeSettings loads both from the saved settings
        /// object.
        /// </summary>
        public int SavedWidth
        {
            get { return savedWidth; }
            set { savedWidth = value; }
        }

        public int ExplorerWidth
        {
            get { return explWidth; }
            set { explWidth = value; }
        }

        /// <summary>
        /// Public entry that stores the current widths, view type and selection through
        /// SaveRunTimeSettings.
        /// </summary>
        public void SaveSettings()
        {
            SaveRunTimeSettings();
        }
        
        /// <summary>
        /// Always returns true, whether or not the path resolved to a node. Only when a node is
        /// found does it call SelectFolder, which also reloads the bookmark grid.
        /// </summary>
        public bool NavigateToNodeByRefPath(string aPath)
        {
            AlfaExplNode node = explorer.NavigateToNodeByRefPath(aPath);
            if (node != null)
            {
                SelectFolder(node.Id);
            }
            
            return true;
        }
        
        public AlfaExplorer Explorer
        {
            get
            {
                return explorer;
            }
        }
        
		public override void Init()
		{
			base.Init();
		}
        
        /// <summary>
        /// Sets the root as the current folder, loads the icon images, links the view and control
        /// to this object and defines the toolbar buttons and per-class item rights. No data is
        /// loaded here; that happens in GetObjectData.
        /// </summary>
        public AlfaBookmarkDesktop(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
            curFolder = EmptyFolderRef;
            
            // ReadResourceImage throws when a resource is missing, so a missing icon makes
            // construction fail.
            ReadResourceImages();

            view = aView;
            viewMode = AppViewMode.Normal;
            control = aControl;
            parent = aControl;
            ms = view.ModelSource;
            
            // Used by the instance IsFolder. If the folder class is not in the model this stays
            // null, and IsFolder(TorlafenReference) would then fail.
            folderClass = ms.FindClassByName(AlfaCore.AppBookMark.FolderClass);
            
            // Links the control back to this presentation object.
            control.PresentationObject = this;
            bShowMode = false;
            
            // The starting view type comes from the user's settings. A saved desktop setting read
            // later in RestoreRunTimeSettings can replace it.
            bmViewType = ms.User.UserSettings.BookmarkDesktopViewType;
            
            objDef = new AlfaPresentationDef();
            objDef.Name = "StdBookmarkDesktop";
            objDef.HasToolBar = false;
            objDef.HasExportButton = false;
            // The presentation id is the control's id with "0" appended.
            id = aControl.Id + "0";
            bHasToolBar = true;
            
            // "&New" only serves as a menu parent. Its child "CreateFolder" is matched by name in
            // PreprocessEvent, which fills USER and BELONGSTO, and in ExecuteAfterEditEvent, which
            // rebuilds the tree.
            AlfaButton newbtn = new AlfaButton();
            newbtn.Name = "&New";
            newbtn.Picture = "New";
            newbtn.Caption = Tr.Translate("New");
            objDef.Buttons.Add(newbtn);
            AlfaButton created = newbtn.CreateChildButton();
            created.Name = "CreateFolder";
            created.Caption = Tr.Translate("Create New Bookmark Folder...");
            created.Operation = ButtonOperation.Create;
            created.ClassName = AlfaCore.AppBookMark.FolderClass;
            created.ApplyTo = "BaseInstance";
            created.EditAfterCreate = true;
            created.Transaction = true;
            
            // Edit applies only to the bookmark class. Renames and description changes are copied
            // back into the grid row and the tree node by ExecuteAfterEditEvent.
            AlfaButton editbtn = new AlfaButton();
            editbtn.Name = "Edit";
            editbtn.Caption = Tr.Translate("Edit");
            editbtn.Hint = Tr.Translate("Edit details of the selected bookmark folder or bookmark...");
            editbtn.IsStandard = true;
            editbtn.Operation = ButtonOperation.Edit;
            editbtn.ApplyToClass = AlfaCore.AppBookMark.BookmarkClass;
            editbtn.Shortcut = "Ctrl+E";
            objDef.Buttons.Add(editbtn);
            
            // Delete applies to bookmarks and folders. ExecuteEvent handles it by name with direct
            // SQL instead of passing it to the base class.
            AlfaButton deletebtn = new AlfaButton();
            deletebtn.Name = "Delete";
            deletebtn.Caption = Tr.Translate("Delete");
            deletebtn.Hint = Tr.Translate("Delete the selected bookmark folder or bookmark...");
            deletebtn.IsStandard = true;
            deletebtn.Operation = ButtonOperation.Delete;
            deletebtn.ApplyToClass = AlfaCore.AppBookMark.BookmarkClass + "," + AlfaCore.AppBookMark.FolderClass;
            deletebtn.Transaction = false;
            deletebtn.Shortcut = "Del";
            objDef.Buttons.Add(deletebtn);
            
            // A folder target is handled by RecreateEvent, which opens the folder in the tree. A
            // bookmark target is turned into a NavigateToBookmark event.
            AlfaButton navigatebtn = new AlfaButton();
            navigatebtn.Name = "Navigate";
            navigatebtn.Caption = Tr.Translate("Navigate");
            navigatebtn.Hint = Tr.Translate("Navigate to the selected bookmark folder or retrieve the selected bookmark");
            navigatebtn.IsStandard = true;
            navigatebtn.ApplyTo = "SingleSelection";
            navigatebtn.Operation = ButtonOperation.Navigate;
            navigatebtn.ApplyToClass = AlfaCore.AppBookMark.BookmarkClass + "," + AlfaCore.AppBookMark.FolderClass;
            navigatebtn.Shortcut = "Ctrl+N";
            objDef.Buttons.Add(navigatebtn);
            
            // The "Icons" and "Details" children are dispatched by name in ExecuteEvent to
            // SetViewType. SetButtons keeps their Checked state in step with bmViewType.
            AlfaButton viewbtn = new AlfaButton();
            viewbtn.Name = "View";
            viewbtn.Hint = Tr.Translate("Toggle between displaying bookmarks as icons or as list");
            viewbtn.Picture = "View";
            viewbtn.Caption = Tr.Translate("View");
            objDef.Buttons.Add(viewbtn);
            AlfaButton viewIcons = viewbtn.CreateChildButton();
            viewIcons.Name = "Icons";
            viewIcons.Caption = Tr.Translate("Show as Icons");
            viewIcons.Operation = ButtonOperation.BookmarkView;
            viewIcons.ApplyTo = "BaseInstance";
            viewIcons.Transaction = false;
            
            AlfaButton viewDetails = viewbtn.CreateChildButton();
            viewDetails.Name = "Details";
            viewDetails.Caption = Tr.Translate("Show as List");
            viewDetails.Operation = ButtonOperation.BookmarkView;
            viewDetails.ApplyTo = "BaseInstance";
            viewDetails.Transaction = false;
            
            // Cut relies on the base class to fill the clipboard. Paste is handled in
            // ExecuteEvent, which moves every clipboard item into curFolder.
            AlfaButton restructurebtn = new AlfaButton();
            restructurebtn.Name = "Restructure";
            restructurebtn.Hint = Tr.Translate("Allows to reorder bookmarks/folders");
            restructurebtn.Caption = Tr.Translate("Restructure");
            objDef.Buttons.Add(restructurebtn);
            AlfaButton cutItemsBtn = restructurebtn.CreateChildButton();
            cutItemsBtn.Name = "Cut";
            cutItemsBtn.Caption = Tr.Translate("Cut");
            cutItemsBtn.Operation = ButtonOperation.Cut;
            cutItemsBtn.ApplyTo = "Selection";
            cutItemsBtn.Transaction = false;
            
            AlfaButton pasteItemsBtn = restructurebtn.CreateChildButton();
            pasteItemsBtn.Name = "Paste";
            pasteItemsBtn.Caption = Tr.Translate("Paste");
            pasteItemsBtn.Operation = ButtonOperation.Paste;
            pasteItemsBtn.ApplyTo = "BaseInstance";
            pasteItemsBtn.Transaction = false;
            
            // Even though its Operation is BookmarkView, ExecuteEvent tells it apart from the view
            // buttons by its Name, "ShowBookmarkUsage".
            AlfaButton showBookmarkUsage = new AlfaButton();
            showBookmarkUsage.Name = "ShowBookmarkUsage";
            showBookmarkUsage.Hint = Tr.Translate("Show the use of bookmarks in bookmark diagrams.");
            showBookmarkUsage.IsStandard = true;
            showBookmarkUsage.ApplyTo = "SingleSelection";
            showBookmarkUsage.Operation = ButtonOperation.BookmarkView;
            showBookmarkUsage.ApplyToClass = AlfaCore.AppBookMark.BookmarkClass;            
            showBookmarkUsage.Caption = Tr.Translate("Show Bookmark Usage");
            showBookmarkUsage.Transaction = false;
            objDef.Buttons.Add(showBookmarkUsage);
            
            // A double click runs the same action as the Navigate button.
            objDef.DoubleClickAction = "Navigate";
            
            // Rights per class: bookmarks can show their usage in diagrams, folders cannot.
            // Neither can be opened with Show.
            AlfaPresentationItemDef bmitemDef = new AlfaPresentationItemDef(AlfaCore.AppBookMark.BookmarkClass);            
            objDef.Items.Add(bmitemDef);
            bmitemDef.CanDelete = true;
            bmitemDef.CanEdit = true;
            bmitemDef.CanNavigate = true;
            bmitemDef.CanShow = false;
            bmitemDef.CanShowUsage = true;
            
            AlfaPresentationItemDef folderitemDef = new AlfaPresentationItemDef(AlfaCore.AppBookMark.FolderClass);
            objDef.Items.Add(folderitemDef);
            folderitemDef.CanDelete = true;
            folderitemDef.CanEdit = true;
            folderitemDef.CanNavigate = true;
            folderitemDef.CanShow = false;
            folderitemDef.CanShowUsage = false;

            bHasPreview = false;
            // Turns off creating a bookmark of this desktop view.
            view.ViewDef.CanCreateBookmark = false;

            // In a selection window the desktop is shown without a toolbar.
            if (aView.ViewDef.ObjectViewMode == ObjectViewMode.SelectWindow)
            {
                bHasToolBar = false;
            }
        }

        /// <summary>
        /// Builds a new folder tree from every folder of the current user. It first groups child
        /// row indices by parent reference, then recurses from each folder that has no parent. If
        /// there is no user it returns right after creating the explorer, so the explorer stays
        /// empty but is no longer null.
        /// </summary>
        private void CreateExplorer()
        {
            explorer = new AlfaExplorer(ms);
            AlfaReference userRef = ModelSource.Context.GetCurrentUser().Reference;
            if (userRef.IsEmpty)
            {
                return;
            }

            // The root node stands for the top level and is pre-expanded and marked as built.
            // ExpandNode therefore never asks the explorer to load it.
            explorer.RootNode.Text = Tr.Translate("Bookmarks");
            explorer.RootNode.Reference = EmptyFolderRef;
            ((AlfaExplNode)explorer.RootNode).IsExpanded = true;
            ((AlfaExplNode)explorer.RootNode).IsBuild = true;
            
            // Rows are ordered by NAME and indices are collected in ascending order, so every
            // child list, and with it the order of the tree nodes, is sorted by name.
            AlfaSql explSql = new AlfaSql("ALFA_SHORTCUT_FOLDER", "NAME,BELONGSTO", "NAME");
            explSql.Where = "USER CONTAINS '" + userRef + "'";
            AlfaDataSet dataSet = ModelSource.Context.GetDataSet(explSql);
            
            // Example: row 0 "A" with no parent, rows 1 "B" and 2 "C" both with parent A give
            // hash[A] = [1, 2]. The loop variable counts rows.
            Hashtable hash = new Hashtable();   //key = reference of parent folder, value = TorlafenIntArray = aray of row indexes of childs   
            for (int iCol = 0; iCol < dataSet.Count; iCol++)
            {
                AlfaReference parentFolderRef = dataSet.GetReference(iCol, "BELONGSTO");
                if (!parentFolderRef.IsEmpty)
                {
                    AlfaIntArray childsInd = (AlfaIntArray) hash[parentFolderRef];
                    if (childsInd == null)
                    {
                        childsInd = new AlfaIntArray();
                        hash.Add(parentFolderRef, childsInd);
                    }                                                     
                    childsInd.Add(iCol);
                }
            }
            // The root shows an expander only when the user has at least one folder.
            if (dataSet.Count == 0)
            {
                explorer.rootNode.CanHaveNodes = false;
            } else
            {
                explorer.rootNode.CanHaveNodes = true;
            }
            
            // The visited list is shared by all top-level calls and never shrinks, so each folder
            // gets at most one node. Folders on a BELONGSTO cycle, or whose parent chain never
            // reaches a top-level folder, get no node because recursion starts only at rows with
            // an empty BELONGSTO.
            AlfaRefArray recuStack = new AlfaRefArray();
            for (int i = 0; i < dataSet.Count; i++)
            {
                if (dataSet.GetReference(i, "BELONGSTO").IsEmpty)
                {                    
                    CreateExplorerNode(explorer.RootNode, dataSet, i, hash, recuStack);                    
                }
            }

            // The saved expand state is used for this one build. Later rebuilds show nodes
            // collapsed unless CreateExplorerExpandHash runs again.
            explorerExpandHash.Clear();
            
            // CreateExplorerNode selects a node only when it matches curFolder. If none matched,
            // for example because the folder was deleted, the root is selected and the grid falls
            // back to the top level.
            if (explorer.SelectedNode == null)
            {
                explorer.SelectedNode = explorer.rootNode;
                curFolder = EmptyFolderRef;
            }
        }

        /// <summary>
        /// Recursively adds the folder at row iRow under parentNode, then its children in name
        /// order. It restores the expanded state and reselects the node if it is the current
        /// folder.
        /// </summary>
        private void CreateExplorerNode(IAlfaExplNode parentNode, AlfaDataSet ds, int iRow, Hashtable hash, AlfaRefArray stackRef)
        {            
            AlfaReference parentRef = ds[iRow].Reference;
            // Stops if this folder has already been placed, which ends recursion on BELONGSTO
            // cycles.
            if (stackRef.Contains(parentRef))
            {
                return;
            }

            stackRef.Add(parentRef);
            
            string nodeText = ds.GetString(iRow, "NAME");
            IAlfaExplNode currentNode = parentNode.CreateNode(new AlfaRefImage(parentRef, nodeText));
            ((AlfaExplNode)currentNode).IsBuild = true;
            if (explorerExpandHash.ContainsKey(parentRef))
            {
                ((AlfaExplNode)currentNode).IsExpanded = true;
            }

            currentNode.Picture = "BMFolder_22";
            // Rebuilding after a move or delete keeps the current folder selected and scrolls it
            // into view.
            if (curFolder.Equals(parentRef))
            {
                explorer.SelectedNode = (AlfaExplNode)currentNode;
                ((AlfaExplNode)currentNode).MakeVisible();
            }

            // A folder without a child entry in the hash is a leaf and shows no expander.
            AlfaIntArray childInd = (AlfaIntArray)hash[parentRef];
            if (childInd == null || childInd.Count == 0)
            {
                currentNode.CanHaveNodes = false;
                return;
            }
            
            currentNode.CanHaveNodes = true;
            for (int i = 0; i < childInd.Count; i++)
            {
                CreateExplorerNode(currentNode, ds, childInd[i], hash, stackRef);
            }
        }

        public bool IsBookmark(AlfaReference aRef)
        {
            return IsBookmark(ms, aRef);
        }

        /// <summary>
        /// Looks up the class of the reference by id and compares its name with the bookmark class
        /// name. It returns false when the class id is unknown.
        /// </summary>
        public static bool IsBookmark(AlfaModelSource ms, AlfaReference aRef)
        {
            AlfaClass cls = ms.FindClassById(aRef.ClassId);
            if (cls != null && cls.Name == AlfaCore.AppBookMark.BookmarkClass)
            {
                return true;
            }

            return false;
        } 

        /// <summary>
        /// Compares with the folder class cached in the constructor. This avoids a name lookup on
        /// every call, as the static overload does.
        /// </summary>
        public bool IsFolder(AlfaReference aRef)
        {
            return aRef.ClassId == folderClass.Id;
        } 

        /// <summary>
        /// Looks the folder class up by name on each call and returns false when the model has no
        /// such class.
        /// </summary>
        public static bool IsFolder(AlfaModelSource ms, AlfaReference aRef)
        {
            bool result = false;
            
            AlfaClass cls = ms.FindClassByName(AlfaCore.AppBookMark.FolderClass);
            if (cls != null && cls.Id == aRef.ClassId)
            {
                result = true;
            }
            
            return result;
        } 

        public AlfaReference CurrentFolder
        {
            get { return curFolder; }
        }
      
        public AlfaDataSet TabDataSet
        {
            get { return tabDataSet; }
        }

        public bool RescanRightPart
        {
            get { return bRescanRightPart; }
        }
        
        public bool RescanAll
        {
            get { return bRescanAll; }
        }
        
        /// <summary>
        /// Callers read RescanRightPart and RescanAll after an action and then reset both here.
        /// </summary>
        public void ClearRescanFlags()
        {
            bRescanAll = false;
            bRescanRightPart = false;
        }
        
        public BookmarkDesktopViewType GetDesktopViewType()
        {
            return bmViewType;
        }
        
        /// <summary>
        /// Disposes the base first, then every cached icon image.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            IDictionaryEnumerator iEnumerator = imageHash.GetEnumerator();
            while (iEnumerator.MoveNext())
            {
                ((System.Drawing.Image)iEnumerator.Value).Dispose();
            }
        } 
        
        public override void RescanObject()
		{
			base.RescanObject(); 
		}
        
        /// <summary>
        /// Order matters. The tree comes first because CreateExplorer may reset curFolder to the
        /// root, and CreateBookmarkDataSet uses that value. Settings are restored after the grid
        /// exists so the saved row selection can be applied to it. SetButtons runs last so it sees
        /// any tab or view type the restore changed.
        /// </summary>
        public override bool GetObjectData()
        {
            // While event calls are blocked, nothing is rebuilt, and the call still reports
            // success.
            if (BlockEventCalls)
            {
                return true;
            }
            
            if (explorer == null)
            {
                CreateExplorer();
            }
            
            CreateTabsDataSet();
            CreateBookmarkDataSet();             

            RestoreRunTimeSettings();
            
            SetButtons();   

            return true;
        }        

        /// <summary>
        /// Rebuilds the two tab rows on every call and selects the row for curTab. Exceptions are
        /// recorded as a warning in ErrorState instead of being thrown.
        /// </summary>
        public void CreateTabsDataSet()
        {
            try
            {
                // Reset first, so a missing user or an exception leaves the tab dataset null.
                tabDataSet = null;

                AlfaReference userRef = ModelSource.Context.GetCurrentUser().Reference;
                if (userRef.IsEmpty)
                {
                    EnableAllButtons(false);
                    return;
                }

                tabDataSet = new AlfaDataSet();
                tabDataSet.ModelSource = ms;
                tabDataSet.AddColumn("NAME", AlfaValueType.String);
                
                tabDataSet.InsertRow(0);
                // SelectTab switches on these instance ids: 1 selects the folder tab and 2 the
                // all-bookmarks tab.
                tabDataSet[0].Reference = new AlfaReference(999, 1, 0);     //Static id for tab 'Folder Bookmarks'
                tabDataSet.PutValue(0, "NAME", Tr.Translate("Folder Bookmarks"));
                tabDataSet.AddEmptyRow();
                tabDataSet[tabDataSet.Count - 1].Reference = new AlfaReference(999, 2, 0);     //Static id for tab 'All Bookmarks'
                tabDataSet.PutValue(tabDataSet.Count - 1, "NAME", Tr.Translate("All Bookmarks"));
                
                tabDataSet.Select((int)curTab, true);
            } catch(Exception ex)
            {                
                ErrorState.Set(ex, AppError.Warning);
            }
        }

        /// <summary>
        /// Forces normal view mode, then replaces the inherited dataSet with the result of the
        /// static builder for the current user, folder and tab. With no user it disables all
        /// buttons and keeps the old dataset.
        /// </summary>
        public void CreateBookmarkDataSet()
        {
            try
            {
                View.ViewMode = AppViewMode.Normal;
                ViewMode = AppViewMode.Normal;

                AlfaReference userRef = ms.Context.GetCurrentUser().Reference;
                if (userRef.IsEmpty)
                {
                    EnableAllButtons(false);
                    return;
                }

                dataSet = CreateBookmarkDataSet(ms, userRef, curFolder, curTab);
            } catch(Exception ex)
            {
                ErrorState.Set(ex, AppError.Warning);
            }
        }

        /// <summary>
        /// Given bookmark rows with a BELONGSTO column, collects every folder on the path from each
        /// bookmark's folder up to the top. It returns those folder rows (BELONGSTO, REFSTR)
        /// followed by the bookmark rows, with each row's reference taken from REFSTR. Parent
        /// folders are queried ten at a time.
        /// </summary>
        private static AlfaDataSet CurrentUserFoldersTree(AlfaModelSource ms, AlfaDataSet currentBookmarks)
        {
            string executedSql = "";
            AlfaRefArray allBelongstoRefs = currentBookmarks.GetColumnRefArray("BELONGSTO");
            allBelongstoRefs.RemoveEmpty();
            // RemoveEmpty and the explicit removal of TorlafenReference.Empty together make sure
            // no empty parent reaches the IN list.
            allBelongstoRefs.Remove(AlfaReference.Empty);
            allBelongstoRefs.RemoveDuplications();
            // Puts each bookmark's own reference in a REFSTR column so the bookmark rows have the
            // same two columns as the folder rows they are merged with.
            currentBookmarks.AddColumn("REFSTR", AlfaValueType.Reference);
            for (int i1 = 0; i1 < currentBookmarks.Count; i1++)
            {
                currentBookmarks.SetValue(i1, "REFSTR", currentBookmarks[i1].Reference);
            }

            AlfaDataSet allFolderRefs = new AlfaDataSet("BELONGSTO,REFSTR");
            // Batches of ten keep each IN list short. Example: 23 distinct parent folders give
            // three queries, with 10, 10 and 3 references.
            for (int i = 0; i < allBelongstoRefs.Count; i += 10)
            {
                AlfaRefArray tenArr = new AlfaRefArray();
                for (int j = i; j < i + 10; j++)
                {
                    if (j >= allBelongstoRefs.Count)
                    {
                        break;
                    }                    
                    tenArr.Add(allBelongstoRefs[j]);
                }
                
                // For SQLite and Oracle_Odp a recursive WITH query is used. The anchor selects the
                // batch's folders owned by the current user, and each recursive step adds the
                // folder whose REFSTR equals the previous row's BELONGSTO, climbing one level per
                // step.
                if (ms.Alias.DatabaseDriver == AlfaCore.AlfaDbDriverType.Sqlite || ms.Alias.DatabaseDriver == AlfaCore.AlfaDbDriverType.Oracle_Odp)
                {
                    executedSql = "";       // SQLite does not support "connect by" - WITH N(nid, npath) AS Select and WITH recursion clause must be used Sqlite supports tested described functionality
                    executedSql += " WITH N(REFSTR, BELONGSTO) AS   \r\n";              // INIT
                    executedSql += "    (SELECT F.REFSTR, F.BELONGSTO   \r\n";          // INIT
                    executedSql += "     FROM ALFA_SHORTCUT_FOLDER F   \r\n";
                    executedSql += $" \tWHERE A_USER = '{ms.User.Reference.ToString()}' AND F.REFSTR  IN {tenArr.ToString_NativeSql()} \r\n";
                    executedSql += " \tGROUP BY F.REFSTR, F.BELONGSTO   \r\n";          // INIT
                    executedSql += "         UNION ALL   \r\n";                      // JOIN
                    executedSql += "     SELECT NPLUS1.REFSTR,  NPLUS1.BELONGSTO   \r\n";               // JOIN
                    executedSql += "     FROM ALFA_SHORTCUT_FOLDER NPLUS1, N   \r\n"; // JOIN
                    executedSql += "     WHERE NPLUS1.REFSTR = N.BELONGSTO   \r\n";        // JOIN
                    executedSql += " )   \r\n";                                      // JOIN
                    executedSql += $" SELECT BELONGSTO, REFSTR FROM N  GROUP BY BELONGSTO,REFSTR \r\n";
                }
                else
                {
                    // For the other drivers CONNECT BY PRIOR BELONGSTO = REFSTR walks from the
                    // batch folders up to their parents.
                    executedSql = "";
                    executedSql += $" SELECT BELONGSTO, REFSTR ";
                    executedSql += $" FROM ALFA_SHORTCUT_FOLDER ";
                    executedSql += $" CONNECT BY PRIOR BELONGSTO = REFSTR ";
                    executedSql += $" WHERE A_USER = '{ms.User.Reference.ToString()}' \r\n ";
                    executedSql += $" START WITH REFSTR IN {tenArr.ToString_NativeSql()} \r\n  ";
                }

                AlfaDataSet ds = ms.GetDataSetSql(executedSql);
                // Folder rows from every batch are collected in one dataset. A folder shared by
                // bookmarks in different batches can therefore arrive more than once.
                allFolderRefs.AddDataSet(ds, false);
            }
            // The bookmark rows are appended after all folder rows.
            allFolderRefs.AddDataSet(currentBookmarks, false);
            
            // Row references are set from REFSTR before RemoveDuplications runs, so it sees the
            // final reference of every folder and bookmark row.
            allFolderRefs.SetRowReferenceFromColumn("REFSTR");
            allFolderRefs.RemoveDuplications();
            
            return allFolderRefs;
        }
        
                
        /// <summary>
        /// Finds the current user's bookmarks for the current profile that match the given view: a
        /// report, a graphic view, an object view, or a view inside a presentation explorer. It
        /// filters the bookmark CONTENT text with LIKE patterns built from the view's report, base
        /// reference, view name, selected tab, function and view scheme. The result has only a
        /// BELONGSTO column. It stays empty when there is no user or profile, when the view type is
        /// not matched, or when an exception is caught and logged at debug level.
        /// </summary>
        public static AlfaDataSet CurrentViewBookmarks(AlfaModelSource ms, AlfaView aView)
        {
            // This empty result is returned on every path that runs no query.
            var queriedBookmarks = new AlfaDataSet("BELONGSTO", ""); 

            AlfaUser aUser = ms.User;
            // A user without a reference or current profile yields no bookmarks.
            if (aUser == null || AlfaReference.IsNullOrEmpty(aUser.Reference) || aUser.CurrentProfile == null)
                return queriedBookmarks;
            AlfaUserProfile curProf = aUser.CurrentProfile;
            if (curProf == null || AlfaReference.IsNullOrEmpty(curProf.Reference))
                return queriedBookmarks;

            try
            {
                AlfaReference reportRef = null;
                string objectViewName = "";
                string tabName = "";
                string viewSchemeName = "";
                if (ms.Solution != null && ms.Solution.CurrentViewScheme != null)
                    viewSchemeName = ms.Solution.CurrentViewScheme.Name;
                AlfaReference baseRef = null;
                bool filterBookmarks = false;
                // Each view type fills in the values that its LIKE pattern needs below.
                // filterBookmarks stays false unless a type supplies enough to filter on.
                if (aView.ViewType == AlfaViewType.Report)
                {
                    try
                    {
                        // The report is read from the view definition's OwnerTag. A failed cast is
                        // logged and leaves filterBookmarks false.
                        var report = (AlfaReport) ((AlfaViewDef) aView.ObjectDef).OwnerTag;
                        if (report != null)
                        {
                            baseRef = aView.BaseReference;
                            reportRef = report.Reference;
                            if (!AlfaReference.IsNullOrEmpty(reportRef))
                                filterBookmarks = true;
                        }
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Data, e.Message);
                    }
                }
                else if (aView.ViewType == AlfaViewType.GraphicView) {
                    objectViewName = aView.Name;
                    baseRef = aView.BaseReference;
                    filterBookmarks = true;
                }
                else if (aView.ViewType == AlfaViewType.ObjectView)
                {
                    baseRef = aView.BaseReference;
                    if (aView.ObjectView != null)
                    {
                        objectViewName = aView.ObjectView.Name;
                        var selTabButton = aView.ObjectView.GetSelectedTabButton();
                        if (selTabButton != null)
                        {
                            tabName = selTabButton.Name;
                            // The "Profile" tab counts as no tab, so bookmarks taken without a
                            // cockpit tab match it.
                            if (tabName == "Profile")
                                tabName = "";
                        }
                        filterBookmarks = true;
                    }
                }

                string funcName = "";
                if (ms.Solution.CurrentFunction != null)
                    funcName = ms.Solution.CurrentFunction.Name;
                string bookmarkSourceType = "";

                // Views inside a presentation explorer are always filtered, whatever their view
                // type.
                if (aView.Parent != null && aView.Parent is AlfaPresentationExplorer)
                    filterBookmarks = true;
                
                if (filterBookmarks)
                {
                    AlfaSql bookmarkSql = null;
                    // The explorer pattern is used only when a current function name exists.
                    // Otherwise such views fall through to the per-type branches, and if none
                    // applies, no query is run.
                    if (aView.Parent != null && aView.Parent is AlfaPresentationExplorer && !String.IsNullOrEmpty(funcName))
                    {
                        bookmarkSql = new AlfaSql("ALFA_SHORTCUT", "NAME,BELONGSTO", "NAME");
                        // The query uses the Torlafen filter form "(AND ...)": the terms after AND
                        // are combined, and the closing parenthesis is added at the end.
                        bookmarkSql.Where = "(AND TYPE = 'Bookmark' USER CONTAINS '" + aUser.Reference + "' PROFILE = '" + curProf.Name + "' ";
                        // The parts of the pattern are joined with %, so CONTENT must hold them in
                        // this order. Example: function "F1", no tab and scheme "S" give CONTENT
                        // LIKE '%Function="F1"%Type="Explorer"%ViewScheme="S"%'.
                        bookmarkSql.Where += " BOOKMARK_TYPE = 'Explorer' CONTENT LIKE '";
                        if (!String.IsNullOrEmpty(funcName))
                        {
                            bookmarkSql.Where += "%Function=\"" + funcName + "\"";
                        }
                        if (!String.IsNullOrEmpty(tabName))
                        {
                            bookmarkSql.Where += "%Cockpit=\"" + tabName + "\"";
                        }
                        bookmarkSql.Where += "%Type=\"Explorer\"";
                        if (!String.IsNullOrEmpty(bookmarkSourceType))
                        {
                            bookmarkSql.Where += "%Source=\"" + bookmarkSourceType + "\"";
                        }
                        if (!String.IsNullOrEmpty(viewSchemeName))
                        {
                            bookmarkSql.Where += "%ViewScheme=\"" + viewSchemeName + "\"";
                        }
                        bookmarkSql.Where += "%' ";
                        // With a positive base instance id, the bookmark's Path must contain the
                        // base reference after a "|" or end with it after a ":". With a negative
                        // id, bookmarks without any Path also match. Without a base reference,
                        // only bookmarks without a Path match.
                        if (!AlfaReference.IsNullOrEmpty(baseRef) && baseRef.InstanceId > 0)
                        {
                            bookmarkSql.Where += " ( OR CONTENT LIKE '% Path=\"%|" + baseRef + "\"%' CONTENT LIKE '% Path=\"%:" + baseRef + "\"' )";            
                        }
                        else if (!AlfaReference.IsNullOrEmpty(baseRef) && baseRef.InstanceId < 0)
                        {
                            bookmarkSql.Where += " ( OR CONTENT LIKE '% Path=\"%|" + baseRef + "\"%' CONTENT LIKE '% Path=\"%:" + baseRef + "\"' CONTENT NOT LIKE '% Path=%' )";            
                        }
                        else
                        {
                            bookmarkSql.Where += " CONTENT NOT LIKE '% Path=%' ";            
                        }
                        // When no tab is selected, explorer bookmarks that name a Cockpit before
                        // their Type are left out.
                        if (String.IsNullOrEmpty(tabName))
                        {
                            bookmarkSql.Where += " CONTENT NOT LIKE '% Cockpit=% Type=\"Explorer%' ";
                        }
                        // Closes the "(AND" group opened at the start of the condition.
                        bookmarkSql.Where += " )";

                        queriedBookmarks = ms.Context.GetDataSet(bookmarkSql);
                    }
                    else
                    {
                        bookmarkSql = new AlfaSql("ALFA_SHORTCUT", "NAME,BELONGSTO", "NAME");
                        bookmarkSql.Where = "(AND TYPE = 'Bookmark' USER CONTAINS '" + aUser.Reference + "' PROFILE = '" + curProf.Name + "' ";

                        // Example for a report with base reference B, scheme S and report R:
                        // CONTENT LIKE
                        // '%BaseReference="B"%Type="Report"%ViewScheme="S"%ReportReference="R"%'.
                        if (aView.ViewType == AlfaViewType.Report && !AlfaReference.IsNullOrEmpty(reportRef))
                        {
                            bookmarkSql.Where += " BOOKMARK_TYPE = 'Report' CONTENT LIKE '";
                            if (!AlfaReference.IsNullOrEmpty(baseRef))
                            {
                                bookmarkSql.Where += "%BaseReference=\"" + baseRef + "\"";
                            }
                            bookmarkSql.Where += "%Type=\"Report\"";
                            if (!String.IsNullOrEmpty(viewSchemeName))
                            {
                                bookmarkSql.Where += "%ViewScheme=\"" + viewSchemeName + "\"";
                            }
                            bookmarkSql.Where += "%ReportReference=\"" + reportRef + "\"%'";
                        }
                        else if (aView.ViewType == AlfaViewType.GraphicView && !string.IsNullOrEmpty(objectViewName))
                        {
                            // Graphic views match on their view name, in addition to the optional
                            // base reference and view scheme.
                            bookmarkSql.Where += " BOOKMARK_TYPE = 'GraphicView' CONTENT LIKE '";
                            if (!AlfaReference.IsNullOrEmpty(baseRef))
                            {
                                bookmarkSql.Where += "%BaseReference=\"" + baseRef + "\"";
                            }
                            bookmarkSql.Where += "%Type=\"GraphicView\"%View=\"" + objectViewName + "\"";
                            if (!String.IsNullOrEmpty(viewSchemeName))
                            {
                                bookmarkSql.Where += "%ViewScheme=\"" + viewSchemeName + "\"";
                            }
                            bookmarkSql.Where += "%'";
                        }
                        else if (aView.ViewType == AlfaViewType.ObjectView && !String.IsNullOrEmpty(objectViewName))
                        {
                            // Object view bookmarks match on the selected tab, base reference,
                            // type, view name and view scheme, in that order inside CONTENT.
                            bookmarkSql.Where += " BOOKMARK_TYPE = 'ObjectView' ";
                            bookmarkSql.Where += " CONTENT LIKE '";
                            if (!String.IsNullOrEmpty(tabName))
                            {
                                bookmarkSql.Where += "%Cockpit=\"" + tabName + "\"";
                            }
                            if (!AlfaReference.IsNullOrEmpty(baseRef))
                            {
                                bookmarkSql.Where += "%BaseReference=\"" + baseRef + "\"";
                            }
                            bookmarkSql.Where += "%Type=\"ObjectView\"";
                            bookmarkSql.Where += "%View=\"" + objectViewName + "\"";
                            if (!String.IsNullOrEmpty(viewSchemeName))
                            {
                                bookmarkSql.Where += "%ViewScheme=\"" + viewSchemeName + "\"";
                            }
                            bookmarkSql.Where += "%'";
                        }
                        else
                        {
                            // No known view kind matched, so the query is built but not run, and
                            // the empty result is kept.
                            filterBookmarks = false;
                        }

                        // Without a base reference, object view bookmarks that carry a
                        // BaseReference are excluded. This term is added for every view type.
                        if (AlfaReference.IsNullOrEmpty(baseRef))
                        {
                            bookmarkSql.Where += " CONTENT NOT LIKE '% BaseReference=\"% Type=\"ObjectView\"%'  ";
                        }

                        // In an object view with no selected tab, bookmarks that name a Cockpit
                        // are excluded.
                        if (String.IsNullOrEmpty(tabName) && aView.ViewType == AlfaViewType.ObjectView)
                        {
                            bookmarkSql.Where += " CONTENT NOT LIKE '% Cockpit=% Type=\"ObjectView\"%' ";
                        }

                        bookmarkSql.Where += " )";

                        if (filterBookmarks)
                        {
                            queriedBookmarks = ms.Context.GetDataSet(bookmarkSql);
                        }
                    }

                    // NAME is dropped so the result holds only BELONGSTO, which is the shape
                    // CurrentUserFoldersTree expects.
                    if (queriedBookmarks.Columns.Contains("NAME"))
                    {
                        queriedBookmarks.RemoveColumn("NAME");
                    }

                    return queriedBookmarks;
                }
            }
            catch (Exception exception)
            {
                LogHelper.WriteDebug(LogSubjects.Data, exception.Message);
            }

            return queriedBookmarks;
        }
        
        /// <summary>
        /// Public entry to the folder ancestry walk. Its input has the shape CurrentViewBookmarks
        /// returns.
        /// </summary>
        public static AlfaDataSet GetDataSetUserFoldersCurrentViewTree(AlfaModelSource ms, AlfaDataSet bookmarks)
        {
            return AlfaBookmarkDesktop.CurrentUserFoldersTree(ms, bookmarks);
        }
        
        /// <summary>
        /// Enriches a dataset of bookmark and folder references (for example the result of
        /// GetDataSetUserFoldersCurrentViewTree). It reads name, description, grid position and
        /// creation date of every row from the model, adds the picture column, sort order and
        /// column headers, colors bookmark rows, and maps an empty BELONGSTO to EmptyFolderRef. The
        /// dataset passed in is changed in place and returned.
        /// </summary>
        public static AlfaDataSet CreateBookmarkDataSetCurrentView(AlfaModelSource ms, AlfaDataSet allBookmarks)
        {
            AlfaDataSet ds = null;
            
            allBookmarks.AddColumn("NAME", AlfaValueType.String);
            allBookmarks.AddColumn("DESCRIPTION", AlfaValueType.Text);
            allBookmarks.AddColumn("ROW", AlfaValueType.Integer);
            allBookmarks.AddColumn("COLUMN", AlfaValueType.Integer);
            allBookmarks.AddColumn("CREATION_DATE", AlfaValueType.Date);
            allBookmarks.AddColumn("BGCOLOR", AlfaValueType.String);
            allBookmarks.AddColumn("BOOKMARK_TYPE", AlfaValueType.String);
            allBookmarks.AddColumn("FOLDER_NAME", AlfaValueType.String);
            allBookmarks.AddColumn("COLOR", AlfaValueType.String);
            allBookmarks.AddColumn("BGCOLOR", AlfaValueType.String);                

            AlfaClass fsClass = ms.FindClassByName("ALFA_SHORTCUT_FOLDER");

            for (int i = 0; i < allBookmarks.Count; i++)
            {
                // Several value reads per row go to the model, so cost grows with the row count.
                AlfaInstance inst = ms.GetInstance(allBookmarks[i].Reference);
                
                string strName = ms.Context.GetStrValue(inst.Reference, "NAME");
                allBookmarks.PutValue(i, "NAME", strName);
                string strDescription = ms.Context.GetStrValue(inst.Reference, "DESCRIPTION");
                allBookmarks.PutValue(i, "DESCRIPTION", strDescription);
                int ivalue = ms.Context.GetIntValue(inst.Reference, "ROW"); 
                // int.MinValue means the stored position is empty. The cell is then left unset,
                // and SetDefaultPositions fills it later.
                if (ivalue != int.MinValue)
                {
                    allBookmarks.PutValue(i, "ROW", ivalue);
                }
                
                ivalue = ms.Context.GetIntValue(inst.Reference, "COLUMN"); 
                if (ivalue != int.MinValue)
                {
                    allBookmarks.PutValue(i, "COLUMN", ivalue);
                }
                
                DateTime dateValue = ms.Context.GetDateTimeValue(inst.Reference, "CREATION_DATE"); 
                allBookmarks.PutValue(i, "CREATION_DATE", dateValue);

                // Rows of the folder class get a bookmark type label only when they are top level.
                // Bookmark rows get the name of their folder instead.
                if (allBookmarks[i].Reference.ClassId == fsClass.Id)
				{
					if (AlfaReference.IsNullOrEmpty(allBookmarks.GetReference(i, "BELONGSTO")))
					{
						allBookmarks.SetColumnValue("BOOKMARK_TYPE", Tr.Translate("Bookmark Folder"));
					}
				}
				else
				{
					AlfaReference folderRef = allBookmarks.GetReference(i, "BELONGSTO");
					if (!AlfaReference.IsNullOrEmpty(folderRef))
					{
						AlfaInstance folderInst = ms.Context.GetInstance(folderRef);
						if(folderInst != null)
						{
							strName = ms.Context.GetStrValue(folderInst.Reference, "NAME");
							allBookmarks.PutValue(i, "FOLDER_NAME", strName);
						}
					}
				}
            }
            

            ds = allBookmarks;
            
            // The picture column is inserted at index 0, so it becomes the first column of the
            // grid.
            ds.InsertColumn(0, "PIC", AlfaValueType.String);

            bool bHasFolderIcon = false;
			bool bHasBookmarkIcon = false;
			// The default system icons are used unless class settings name an icon. If both
			// classes have one, the whole column is a Picture column. Otherwise it stays a Color
			// column and only rows whose class has an icon get a Picture cell. Example: only a
			// folder icon is set, so folder cells show "Icon:…" pictures and bookmark cells keep
			// "SysIcon:Bookmark.gif" in a Color cell.
			string folderPicture = "SysIcon:Folder_22.gif";
			AlfaClassSettings setInst = ms.Solution.GetClassSettings(AlfaCore.AppBookMark.FolderClass, false);
			if(setInst != null && setInst.Picture != "")
			{
				folderPicture = "Icon:" + setInst.Picture;
				bHasFolderIcon = true;
			}

			string bookmarkPicture = "SysIcon:Bookmark.gif";
			setInst = ms.Solution.GetClassSettings(AlfaCore.AppBookMark.BookmarkClass, false);
			if(setInst != null && setInst.Picture != "")
			{
				bookmarkPicture = "Icon:" + setInst.Picture;
				bHasBookmarkIcon = true;
			}
						
			AlfaDataSetColSubType fieldSubType = bHasFolderIcon && bHasBookmarkIcon ? AlfaDataSetColSubType.Picture : AlfaDataSetColSubType.Color;
			int imagecol = ds.GetColIndex("PIC");

			// Rows sort by name, then creation date, folder name and type.
			ds.SortColumns.Clear();
			ds.SortColumns.Add("NAME");
			ds.SortColumns.Add("CREATION_DATE");
			ds.SortColumns.Add("FOLDER_NAME");
			ds.SortColumns.Add("BOOKMARK_TYPE");
			ds.TreeInfoType = DSTreeInfoType.VisibleRoot;

			ds.Info = new AlfaDataSetInfo();

			// Each column header is a translated title, a column index and a width.
			ds.Info.CreateColInfo(Tr.Translate("Type"), imagecol, 10).SubType = fieldSubType;

			ds.Info.CreateColInfo(Tr.Translate("Bookmark/Folder Name"), ds.GetColIndex("NAME"), 40);
			ds.Info.CreateColInfo(Tr.Translate("Type"), ds.GetColIndex("BOOKMARK_TYPE"), 10);
			ds.Info.CreateColInfo(Tr.Translate("Creation Date"), ds.GetColIndex("CREATION_DATE"), 10);
			ds.Info.CreateColInfo(Tr.Translate("Description"), ds.GetColIndex("DESCRIPTION"), 30);
			
			for (int i = 0; i < ds.Count; i++)
			{
				if (!IsFolder(ms, ds[i].Reference))
				{
					ds.PutValue(i, "PIC", bookmarkPicture);
					if (fieldSubType == AlfaDataSetColSubType.Color && bHasBookmarkIcon)
						ds[i].CreateCellInfo(imagecol).SubType = AlfaDataSetColSubType.Picture;
					
					// Bookmarks created today get a yellow/green row. Stored COLOR and BGCOLOR,
					// when both are set, replace that color.
					if (ds.GetDate(i, "CREATION_DATE") == DateTime.Today)
					{
						ds[i].RowInfo = new AlfaDataSetRowInfo(Color.Yellow, Color.Green);
					}

					string strBGColor = ds.GetString(i, "BGCOLOR");
					string strColor = ds.GetString(i, "COLOR");

					if (!string.IsNullOrEmpty(strBGColor) && !string.IsNullOrEmpty(strColor))
					{
						// Both colors are parsed as HTML color strings. On a parse error the
						// failure is logged and the earlier row coloring stays.
						try {
							ds[i].RowInfo = new AlfaDataSetRowInfo(System.Drawing.ColorTranslator.FromHtml(strColor),
								System.Drawing.ColorTranslator.FromHtml(strBGColor));
						} catch (Exception exception) {
							LogHelper.WriteDebug(LogSubjects.Data, exception.Message, exception);
						}
					}
				} else
				{
					ds.PutValue(i, "PIC", folderPicture);
                    if (fieldSubType == AlfaDataSetColSubType.Color && bHasFolderIcon )
                        ds[i].CreateCellInfo(imagecol).SubType = AlfaDataSetColSubType.Picture;
				}
			}

			// Gives top-level rows EmptyFolderRef as BELONGSTO so they compare equal to the root
			// folder when filtered by folder.
			for (int i = ds.Count - 1; i >= 0; i--)
            {
                AlfaReference belongsTo = ds.GetReference(i, "BELONGSTO");
                if (belongsTo.IsEmpty)
                {            
                    belongsTo = EmptyFolderRef;
                    ds.PutValue(i, "BELONGSTO", belongsTo);
                }
            }

            return ds;
        }

        /// <summary>
        /// Copies the dataset, keeps only rows in curFolder when the folder tab is active (all rows
        /// on the all-bookmarks tab), then assigns grid cells to rows without a position.
        /// </summary>
        public static AlfaDataSet FilterBookmarkDataSetCurrentView(AlfaModelSource ms, AlfaReference curFolder, BookmarkDesktopTab curTab, AlfaDataSet dataSet)
        {
            AlfaDataSet newDs  = new AlfaDataSet();
			newDs.CopyFrom(dataSet);
			
			// Rows are removed from the end backwards so the indices still to be visited do not
			// shift.
			for (int i = newDs.Count - 1; i >= 0; i--)
			{
				AlfaReference belongsTo = newDs.GetReference(i, "BELONGSTO");
				if (curTab == BookmarkDesktopTab.FolderBookmarks && !belongsTo.Equals(curFolder))
				{
					newDs.Rows.RemoveAt(i);
				}
			}
			
			SetDefaultPositions(newDs);

            return newDs;
		}
		
        /// <summary>
        /// Builds the grid content. On the folder tab it first loads the user's folders that sit
        /// directly in curFolder. It then loads all the user's bookmarks joined to their folder's
        /// name, gives the columns one shape, adds pictures and colors, and on the folder tab keeps
        /// only the rows in curFolder. The result has positions filled in by SetDefaultPositions.
        /// </summary>
        public static AlfaDataSet CreateBookmarkDataSet(AlfaModelSource ms, AlfaReference aUserRef, AlfaReference curFolder, BookmarkDesktopTab curTab)
        { 
            AlfaDataSet ds = null;
            
            AlfaSql aSql = null;
            AlfaClass dsClass = ms.FindClassByName("ALFA_SHORTCUT");

            if (curTab == BookmarkDesktopTab.FolderBookmarks)
            {
                
                aSql = new AlfaSql("ALFA_SHORTCUT_FOLDER", "NAME,DESCRIPTION,ROW,COLUMN,CREATION_DATE,BELONGSTO", "NAME,CREATION_DATE");
                // The root folder matches folders with an empty BELONGSTO, and any other folder
                // matches its direct subfolders.
                if (curFolder.Equals(EmptyFolderRef))
                {
                    aSql.Where = "(AND USER CONTAINS '" + aUserRef + "' BELONGSTO IS NULL)";     
                } else
                {
                    aSql.Where = "(AND USER CONTAINS '" + aUserRef + "' BELONGSTO CONTAINS '" + curFolder + "')";     
                }

                ds = ms.Context.GetDataSet(aSql);
                // These columns give the folder rows the same columns the bookmark query has, so
                // the two datasets can be merged.
                ds.AddColumn("BOOKMARK_TYPE", AlfaValueType.String);
                ds.AddColumn("FOLDER_NAME", AlfaValueType.String);
                ds.AddColumn("COLOR", AlfaValueType.String);
                ds.AddColumn("BGCOLOR", AlfaValueType.String);                

                ds.SetColumnValue("BOOKMARK_TYPE", Tr.Translate("Bookmark Folder"));
            }

            // The query loads every bookmark of the user, whatever its folder. Folder filtering
            // happens after the merge.
            aSql = new AlfaSql("ALFA_SHORTCUT", "ALFA_SHORTCUT.NAME,ALFA_SHORTCUT.DESCRIPTION,ALFA_SHORTCUT.ROW,ALFA_SHORTCUT.COLUMN,ALFA_SHORTCUT.CREATION_DATE,ALFA_SHORTCUT.BELONGSTO,ALFA_SHORTCUT.BOOKMARK_TYPE,ALFA_SHORTCUT_FOLDER.NAME", "ALFA_SHORTCUT.NAME");
            // COLOR and BGCOLOR are selected only when the bookmark class defines a COLOR
            // property.
            if (dsClass.HasProperty("COLOR"))
            {
                aSql = new AlfaSql("ALFA_SHORTCUT", "ALFA_SHORTCUT.NAME,ALFA_SHORTCUT.DESCRIPTION,ALFA_SHORTCUT.ROW,ALFA_SHORTCUT.COLUMN,ALFA_SHORTCUT.CREATION_DATE,ALFA_SHORTCUT.BELONGSTO,ALFA_SHORTCUT.BOOKMARK_TYPE,ALFA_SHORTCUT_FOLDER.NAME,ALFA_SHORTCUT.COLOR,ALFA_SHORTCUT.BGCOLOR", "ALFA_SHORTCUT.NAME");
            }
            // A left join keeps bookmarks that have no folder, with an empty folder name.
            aSql.Join = "LEFTJOIN ALFA_SHORTCUT_FOLDER ON ALFA_SHORTCUT.BELONGSTO = ALFA_SHORTCUT_FOLDER.REFSTR";
            aSql.Where = "(AND ALFA_SHORTCUT.TYPE = 'Bookmark' ALFA_SHORTCUT.USER CONTAINS '" + aUserRef + "')";
            
            AlfaDataSet bookmarkDs = ms.Context.GetDataSet(aSql);

            // Both color columns exist in either case, so the coloring step can read them.
            if (!dsClass.HasProperty("COLOR"))
            {
                bookmarkDs.AddColumn("COLOR", AlfaValueType.String);
                bookmarkDs.AddColumn("BGCOLOR", AlfaValueType.String);
            }
            else
            {
                bookmarkDs.RenameColumn("ALFA_SHORTCUT.COLOR", "COLOR");
                bookmarkDs.RenameColumn("ALFA_SHORTCUT.BGCOLOR", "BGCOLOR");
            }
            
            // Qualified names are reduced to plain column names, the same ones the folder rows
            // use, before the datasets are merged.
            bookmarkDs.RenameColumn("ALFA_SHORTCUT.NAME", "NAME");
            bookmarkDs.RenameColumn("ALFA_SHORTCUT.DESCRIPTION", "DESCRIPTION");
            bookmarkDs.RenameColumn("ALFA_SHORTCUT.ROW", "ROW");
            bookmarkDs.RenameColumn("ALFA_SHORTCUT.COLUMN", "COLUMN");
            bookmarkDs.RenameColumn("ALFA_SHORTCUT.CREATION_DATE", "CREATION_DATE");
            bookmarkDs.RenameColumn("ALFA_SHORTCUT.BOOKMARK_TYPE", "BOOKMARK_TYPE");
            bookmarkDs.RenameColumn("ALFA_SHORTCUT.BELONGSTO", "BELONGSTO");
            bookmarkDs.RenameColumn("ALFA_SHORTCUT_FOLDER.NAME", "FOLDER_NAME");
            
            
            // On the all-bookmarks tab no folder rows were loaded, so the bookmark dataset is used
            // directly.
            if (ds != null)
            {
                ds.AddDataSet(bookmarkDs, false);
            } else
            {
                ds = bookmarkDs;
            }
            
            ds.InsertColumn(0, "PIC", AlfaValueType.String); 
            bool bHasFolderIcon = false;
			bool bHasBookmarkIcon = false;
			string folderPicture = "SysIcon:Folder_22.gif";
			AlfaClassSettings setInst = ms.Solution.GetClassSettings(AlfaCore.AppBookMark.FolderClass, false);
			if(setInst != null && setInst.Picture != "")
			{
				folderPicture = "Icon:" + setInst.Picture;
				bHasFolderIcon = true;
			}

			string bookmarkPicture = "SysIcon:Bookmark.gif";
			setInst = ms.Solution.GetClassSettings(AlfaCore.AppBookMark.BookmarkClass, false);
			if(setInst != null && setInst.Picture != "")
			{
				bookmarkPicture = "Icon:" + setInst.Picture;
				bHasBookmarkIcon = true;
			}
						
			AlfaDataSetColSubType fieldSubType = bHasFolderIcon && bHasBookmarkIcon ? AlfaDataSetColSubType.Picture : AlfaDataSetColSubType.Color;
			int imagecol = ds.GetColIndex("PIC");

			ds.SortColumns.Clear();
			ds.SortColumns.Add("NAME");
			ds.SortColumns.Add("CREATION_DATE");
			ds.SortColumns.Add("FOLDER_NAME");
			ds.SortColumns.Add("BOOKMARK_TYPE");
			ds.TreeInfoType = DSTreeInfoType.VisibleRoot;
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(Tr.Translate("Type"), imagecol, 10).SubType = fieldSubType;
			ds.Info.CreateColInfo(Tr.Translate("Bookmark/Folder Name"), ds.GetColIndex("NAME"), 40);
			ds.Info.CreateColInfo(Tr.Translate("Type"), ds.GetColIndex("BOOKMARK_TYPE"), 10);
			ds.Info.CreateColInfo(Tr.Translate("Creation Date"), ds.GetColIndex("CREATION_DATE"), 10);
			ds.Info.CreateColInfo(Tr.Translate("Description"), ds.GetColIndex("DESCRIPTION"), 30);
			
			for (int i = 0; i < ds.Count; i++)
			{
				if (!IsFolder(ms, ds[i].Reference))
				{
					ds.PutValue(i, "PIC", bookmarkPicture);
					if (fieldSubType == AlfaDataSetColSubType.Color && bHasBookmarkIcon)
						ds[i].CreateCellInfo(imagecol).SubType = AlfaDataSetColSubType.Picture;
					
					if (ds.GetDate(i, "CREATION_DATE") == DateTime.Today)
					{
						ds[i].RowInfo = new AlfaDataSetRowInfo(Color.Yellow, Color.Green);
					}

					string strBGColor = ds.GetString(i, "BGCOLOR");
					string strColor = ds.GetString(i, "COLOR");

					if (!string.IsNullOrEmpty(strBGColor) && !string.IsNullOrEmpty(strColor))
					{
						try {
							ds[i].RowInfo = new AlfaDataSetRowInfo(ColorTranslator.FromHtml(strColor),
								ColorTranslator.FromHtml(strBGColor));
						} catch (Exception exception) {
							LogHelper.WriteDebug(LogSubjects.Data, exception.Message, exception);
						}
					}
				} else
				{
					ds.PutValue(i, "PIC", folderPicture);
                    if (fieldSubType == AlfaDataSetColSubType.Color && bHasFolderIcon )
                        ds[i].CreateCellInfo(imagecol).SubType = AlfaDataSetColSubType.Picture;
				}
			}

			// Empty BELONGSTO becomes EmptyFolderRef before the comparison. Example: with the root
			// selected, a bookmark without a folder is kept and a bookmark in folder F is removed.
			for (int i = ds.Count - 1; i >= 0; i--)
            {
                AlfaReference belongsTo = ds.GetReference(i, "BELONGSTO");
                if (belongsTo.IsEmpty)
                {            
                    belongsTo = EmptyFolderRef;
                    ds.PutValue(i, "BELONGSTO", belongsTo);
                }
                
                if (curTab == BookmarkDesktopTab.FolderBookmarks && !belongsTo.Equals(curFolder))
                {
                    ds.Rows.RemoveAt(i);
                }
            }
            
            // Positions are assigned after filtering, so free cells are searched only among the
            // rows still shown.
            SetDefaultPositions(ds);

            return ds;
        }

        /// <summary>
        /// Overridden with an empty body, so no collaboration button is added.
        /// </summary>
        protected override void AddCollaborationButton() 
        {
        }

        /// <summary>
        /// On the all-bookmarks tab, New and View are hidden. On the folder tab, View is shown and
        /// either Details or Icons is checked according to bmViewType. The View, Details and Icons
        /// buttons from the constructor must exist, as their lookups are used without null checks.
        /// </summary>
        private void SetButtons()
        {
            AlfaButton newButton = this.FindButtonByName("&New");
            if (newButton != null)
            {
                newButton.Visible = true;
                if (curTab == BookmarkDesktopTab.AllBookmarks)
                {
                    newButton.Visible = false;
                }
            }

            AlfaButton viewButton = this.FindButtonByName("View");

            if (curTab == BookmarkDesktopTab.AllBookmarks)
            {
                viewButton.Visible = true;
                viewButton.Visible = false; 
            }

            if (curTab == BookmarkDesktopTab.AllBookmarks)
            {
                return;
            }
            
            viewButton.Visible = true;
            AlfaButton detailButton = this.FindButtonByName("Details");
            AlfaButton iconButton = this.FindButtonByName("Icons");
            if (bmViewType == BookmarkDesktopViewType.Details)
            {
                detailButton.Checked = true;
                iconButton.Checked = false;
            } else {
                detailButton.Checked = false;
                iconButton.Checked = true;
            }                       
        }
        
        /// <summary>
        /// Selects or deselects one row, first clearing the whole selection if asked.
        /// </summary>
        public void SelectItem(AlfaReference aRef, bool bFlag, bool bClearSelect)
        {
            if (bClearSelect)
            {
                this.dataSet.ClearSelect();
            }
            if (dataSet != null)
            {            
                dataSet.Select(aRef, bFlag);
            }
        }
        
        /// <summary>
        /// Switches tabs by the tab row's instance id: 1 is "Folder Bookmarks" and 2 is "All
        /// Bookmarks". The all-bookmarks tab always uses the Details view. Any other id keeps the
        /// tab but still reloads the grid.
        /// </summary>
        public void SelectTab(AlfaReference aRef)
        {        
            tabDataSet.ClearSelect();
            
            switch (aRef.InstanceId)
            {
                case 1:
                    curTab = BookmarkDesktopTab.FolderBookmarks;
                    tabDataSet.Select(0, true);
                    break;
                case 2:
                    curTab = BookmarkDesktopTab.AllBookmarks;
                    bmViewType = BookmarkDesktopViewType.Details;
                    tabDataSet.Select(1, true);
                    break;
            }
            
            bRescanRightPart = true;   
            CreateBookmarkDataSet();

            SetButtons();
        }

        /// <summary>
        /// Resolves a tree node id. Unknown ids are ignored.
        /// </summary>
        public void SelectFolder(string aNodeId)
        {
            AlfaExplNode aNode = explorer.rootNode.FindNodeById(aNodeId);
            if (aNode == null)
            {
                return;
            }
            SelectFolder(aNode);
        }
       
        /// <summary>
        /// Makes the node's folder current, switching to the folder tab if needed because the other
        /// tab ignores folders, and reloads the grid.
        /// </summary>
        public void SelectFolder(AlfaExplNode aNode)
        {
            if (aNode == null)
            {
                return;
            }
            explorer.SelectedNode = aNode;
            
            if (curTab == BookmarkDesktopTab.AllBookmarks)
            {
                curTab = BookmarkDesktopTab.FolderBookmarks;
                tabDataSet.ClearSelect();
                tabDataSet.Select(0, true);
            }

            bRescanRightPart = true;
            curFolder = aNode.Reference;
            CreateBookmarkDataSet();

            SetButtons();
        }

        /// <summary>
        /// Folders are passed to MoveFolder. Bookmarks are reassigned directly, with ROW and COLUMN
        /// cleared so SetDefaultPositions finds them a free cell in the new folder. Bookmarks
        /// always return true.
        /// </summary>
        public bool ChangeItemFolder(AlfaReference anItem, AlfaReference aFolderRef)
        {
            if (IsFolder(anItem))
            {
                return MoveFolder(anItem, aFolderRef);
            }

            // The root is stored as a NULL BELONGSTO, not as EmptyFolderRef.
            if (aFolderRef.Equals(EmptyFolderRef))
            {
                var updateSql = new AlfaObjectUpdateSql(AppBookMark.BookmarkClass, anItem);
                updateSql.Update = "BELONGSTO = NULL, ROW = NULL, COLUMN = NULL";
                
                ms.ExecuteCommandSqlDirect(updateSql, true);
            }
            else
            {
                var updateSql = new AlfaObjectUpdateSql(AppBookMark.BookmarkClass, anItem);
                updateSql.Update = "BELONGSTO = '" + aFolderRef + "', ROW = NULL, COLUMN = NULL";
                
                ms.ExecuteCommandSqlDirect(updateSql, true);
            }
            
            return true;
        }
        
        /// <summary>
        /// Re-parents a folder using the tree to reject moving it under its own descendant.
        /// Example: A contains B, so moving A into B throws. It returns false when the target is
        /// already the parent. After the update it rebuilds tree and grid while keeping expanded
        /// nodes expanded.
        /// </summary>
        public bool MoveFolder(AlfaReference aFolder, AlfaReference toFolder)
        {
            AlfaExplNode folderNode = explorer.rootNode.FindNode(aFolder);
            AlfaExplNode toFolderNode = explorer.rootNode.FindNode(toFolder);
            AlfaExplNode oldParentNode = (AlfaExplNode)folderNode.Parent;

            AlfaExplNodeArray allSubNodes = new AlfaExplNodeArray();
            folderNode.GetAllChildNodes(allSubNodes);
            if (allSubNodes.IndexOf(toFolderNode) != -1)
            {
                throw new AlfaSolutionException(Tr.Translate("A folder cannot be made subordinate to its own sub-folders."));
            }
            if (toFolderNode == oldParentNode)
            {
                return false;
            }

            if (toFolder.Equals(EmptyFolderRef))
            {
                var updateSql = new AlfaObjectUpdateSql(AppBookMark.FolderClass, aFolder);
                updateSql.Update = "BELONGSTO = NULL";
                
                ms.ExecuteCommandSqlDirect(updateSql, true);
            }
            else
            {
                var updateSql = new AlfaObjectUpdateSql(AppBookMark.FolderClass, aFolder);
                updateSql.Update = "BELONGSTO = '" + toFolder + "'";
                
                ms.ExecuteCommandSqlDirect(updateSql, true);
            }            
            
            // The target is expanded before the expand state is captured, so the moved folder is
            // visible in the rebuilt tree.
            toFolderNode.IsExpanded = true;

            CreateExplorerExpandHash();
            // The tree is rebuilt from the database, which now holds the new parent.
            CreateExplorer();
            CreateBookmarkDataSet();
            
            SetButtons();
            
            bRescanAll = true;              
            
            return true;
        }

        /// <summary>
        /// Records every expanded node's reference for the next CreateExplorer call.
        /// </summary>
        private void CreateExplorerExpandHash()
        {
            explorerExpandHash.Clear();
            AlfaExplNodeArray allNodesArray = new AlfaExplNodeArray();
            ((AlfaExplNode)explorer.RootNode).GetAllChildNodes(allNodesArray);
            for (int i = 0; i < allNodesArray.Count; i++)
            {
                if (allNodesArray[i].IsExpanded)
                {
                    explorerExpandHash[allNodesArray[i].Reference] = true;
                }
            }
        }

        /// <summary>
        /// Fills ROW and COLUMN for rows without a position. A first pass marks the "row:col" cells
        /// already in use, keeping the first row when two share a cell. A second pass gives each
        /// unplaced row the first free cell, searching rows top to bottom with seven columns each.
        /// Example: cells 0:0 and 0:2 taken, so the first unplaced row gets 0:1 and the next 0:3.
        /// </summary>
        public static void SetDefaultPositions(AlfaDataSet dataSet) 
		{
			Hashtable hash = new Hashtable();
			for (int i = 0; i < dataSet.Count; i++)
			{
				int iRow = dataSet.GetInt(i, "ROW");
				int iCol = dataSet.GetInt(i, "COLUMN");
				if (iRow != int.MinValue && iCol != int.MinValue)
				{
					var cellRef = iRow + ":" + iCol;
					if (!hash.ContainsKey(cellRef))
					{
						hash.Add(cellRef, dataSet[i].Reference);
					}
				}
			}
			
			for (int i = 0; i < dataSet.Count; i++)
			{
				int iRow = dataSet.GetInt(i, "ROW");
				int iCol = dataSet.GetInt(i, "COLUMN");
				if (iRow == int.MinValue || iCol == int.MinValue)
				{
					int iCurRow = 0;
					int iCurCol = 0;
					
					// Each search starts at 0,0. Cells handed out earlier are in the hash and are
					// skipped.
					GetFreePlace(dataSet, ref iCurRow, ref iCurCol, hash);

					dataSet.PutValue(i, "ROW", iCurRow);
					dataSet.PutValue(i, "COLUMN", iCurCol);
				}
			}
		}

        /// <summary>
        /// Scans rows from iRow up to 299 and columns from iCol up to 6, takes the first cell not
        /// in the hash and marks it used. If all 2100 cells are taken, it returns 0,0.
        /// </summary>
        private static void GetFreePlace(AlfaDataSet dataSet, ref int iRow, ref int iCol, Hashtable hash)
        {
            for (int curRow = iRow; curRow < 300; curRow++)
            {
                for (int iCurCol = iCol; iCurCol < 7; iCurCol++)
                {   
                    var cellRef = curRow + ":" + iCurCol;
                    if (!hash.ContainsKey(cellRef))
                    {
                        hash.Add(cellRef, dataSet[curRow].Reference);
                        iRow = curRow; 
                        iCol = iCurCol;
                        return;
                    }
                }
            }

            iRow = 0; 
            iCol = 0; 
        }
        
        /// <summary>
        /// Returns the cached image for the row's icon name, or null if no image is cached under
        /// that name.
        /// </summary>
        public System.Drawing.Image GetBookmarkImage(int iRow)
        {
            string imageName = GetBookmarkImageName(iRow);            
            return (System.Drawing.Image) imageHash[imageName];
        }
        
        /// <summary>
        /// Folders always get "BMFolder_32". Bookmarks map their BOOKMARK_TYPE to an icon base
        /// name, with unknown types using the page view icon. "_New" is added when the bookmark was
        /// created today. Example: a Report created today gives "BMReport_New_32".
        /// </summary>
        public string GetBookmarkImageName(int iRow)
        {
            if (dataSet[iRow].Reference.ClassId == folderClass.Id)
            {
                return "BMFolder_32";
            }
            else
            {
                string iconName = dataSet.GetString(iRow, "BOOKMARK_TYPE");
                switch (iconName)
                {
                    case "Report":
                        iconName = "BMReport";
                        break;
                    case "Explorer":
                        iconName = "BMExplorer";
                        break;
                    case "ObjectView":
                        iconName = "BMObjectView";
                        break;
                    case "GraphicView":
                        iconName = "BMPageView";
                        break;
                    default:
                        iconName = "BMPageView";
                        break;
                }
                
                if (dataSet.GetDate(iRow, "CREATION_DATE") == DateTime.Today )
                {
                    iconName += "_New";
                }
                iconName += "_32";
                return iconName;
            }
        }
        
        private void ReadResourceImages()
        {
        	imageHash = new Hashtable();
        	ReadResourceImages(imageHash);
        }
        
        /// <summary>
        /// Loads the "_32" and "_New_32" image for each of the five base names, which gives ten
        /// entries. Adding a name that is already in the hash throws, so the hash passed in should
        /// be empty.
        /// </summary>
        public static void ReadResourceImages(Hashtable aHash)
        {
        	AlfaStrArray names = new AlfaStrArray("BMExplorer,BMReport,BMObjectView,BMPageView,BMFolder", ',');
        	
        	for (int i = 0; i < names.Count; i++)
        	{
        		string imageName = names[i];
        		
                Image img = ReadResourceImage(imageName + "_32");
        		if (img != null)
        			aHash.Add(imageName + "_32", img);

        		imageName += "_New_32";
                img = ReadResourceImage(imageName);
        		if (img != null)
        			aHash.Add(imageName, img);
        	}
        }
        
        /// <summary>
        /// Looks up an embedded PNG in this assembly by its full name. It throws a PrideRenException
        /// if the resource does not exist.
        /// </summary>
        public static Image ReadResourceImage(string aResourceName)
        {
            // Resource names are matched exactly, including the namespace prefix and the ".png"
            // extension.
            string fullName = "PrideRen.Resources.BookmarkDesktopIcons." + aResourceName + ".png";
            Assembly asm = typeof(AlfaBookmarkDesktop).Module.Assembly;
            var allnames = asm.GetManifestResourceNames();
            foreach (string name in allnames)
            {
                if (name ==  fullName)
                {
                    Stream myStream = asm.GetManifestResourceStream(name);
                    StreamReader myTextStream = new StreamReader(myStream);
                    Image img = Image.FromStream(myStream);
                    myTextStream.Close();
                    return img;
                }
            }
            
            throw new PrideRenException(String.Format(Tr.Translate("Embedded Resource {0} has not been found in the assembly."), fullName));
        }
        
        /// <summary>
        /// Handles Navigate on the first selected row. A folder is opened in the tree and the event
        /// is cancelled for the framework. A bookmark turns the event into NavigateToBookmark. An
        /// empty selection leaves the event unchanged.
        /// </summary>
        public override void RecreateEvent(PresentationEvent e)
        {
            if (e.Type == PresentationEventType.Action)
            {
                if (e.SubType == ButtonOperation.Navigate)
                {
                    AlfaRefArray selArray = dataSet.Selection;
                    if (selArray.Count == 0)
                    {
                        return;
                    }

                    e.ActionInfo.Reference = selArray[0];
                    if (IsFolder(e.ActionInfo.Reference))
                    {
                        // Type None stops the framework from navigating anywhere, since the folder
                        // is opened here instead.
                        e.Type = PresentationEventType.None;
                        // Navigating to the folder already shown does nothing more.
                        if (e.ActionInfo.Reference.Equals(curFolder))
                        {
                            return;
                        }
                        
                        AlfaExplNode aNode = explorer.rootNode.FindNode(e.ActionInfo.Reference);
                        if (aNode == null)
                        {
                            return;
                        }
                        explorer.SelectedNode = aNode;
                        ((AlfaExplNode)aNode.Parent).IsExpanded = true;
                        SelectFolder(aNode.Id);
                        bRescanAll = true;
                        e.NeedRescan = true; 
                    } 
                    else 
                    {
                        e.Type = PresentationEventType.NavigateToBookmark;
                    }
                }
            }
        }
        
        /// <summary>
        /// Stores a grid position in the in-memory row, if present, and in the database through the
        /// class found for the reference. An unknown class leaves the database unchanged. The
        /// column comes before the row in the parameters.
        /// </summary>
        public void ChangeItemPosition(AlfaReference aRef, int aCol, int aRow)
        {
            int iRow = dataSet.Rows.IndexOf(aRef);
            if (iRow != -1)
            {    
                dataSet.SetValue(iRow, "ROW", aRow);
                dataSet.SetValue(iRow, "COLUMN", aCol);
            }
            
            AlfaClass cls = ms.FindClassById(aRef.ClassId);
            if (cls == null)
            {
                return;
            }         
            
            var updateSql = new AlfaObjectUpdateSql(cls.Name, aRef);
            updateSql.Update = "COLUMN = " + aCol + ", ROW = " + aRow;

            ms.ExecuteCommandSqlDirect(updateSql, true);
        }
        
        /// <summary>
        /// Does nothing if the type is unchanged. Otherwise it flags the grid for redraw, clears
        /// the tab dataset and saves settings at once.
        /// </summary>
        public void SetViewType(BookmarkDesktopViewType aType)
        {
            if (bmViewType == aType)
            {
                return;
            }
            
            bmViewType = aType;
            tabDataSet = null;
            bRescanRightPart = true;
            
            SaveRunTimeSettings();
        }
        
        /// <summary>
        /// Settings are stored under a key that BookmarkDesktopSettings derives from this desktop,
        /// the same key RestoreRunTimeSettings reads.
        /// </summary>
        public override void SaveRunTimeSettings()
        {
            BookmarkDesktopSettings setting = new BookmarkDesktopSettings(this);
            ModelSource.Solution.SetSettings(setting.HashKey, setting);
        }
        
        /// <summary>
        /// Applies saved widths and view type, then the tree selection, then the grid selection.
        /// The tree selection goes first because SelectFolder replaces the grid dataset, and the
        /// saved row must be selected in the new one. Errors in the selection steps are only
        /// logged.
        /// </summary>
        public override void RestoreRunTimeSettings()
        {
            string hashKey = BookmarkDesktopSettings.CreateHashKey(this);
            BookmarkDesktopSettings setting  = ModelSource.Solution.GetSettings(hashKey) as BookmarkDesktopSettings;
            if (setting != null)
            {
                explWidth = setting.Width;
                savedWidth = setting.SavedWidth;
                BMViewType = setting.BMViewType;

                try
                {
                    if (!String.IsNullOrEmpty(setting.TreeSelection))
                    {
                        NavigateToNodeByRefPath(setting.TreeSelection);
                    }
                    
                    if (dataSet != null && !String.IsNullOrEmpty(setting.DSSelection))
                    {
                        AlfaReference aRef = new AlfaReference(setting.DSSelection);
                        dataSet.Select(aRef, true);
                    }
                }
                catch (Exception exception)
                {
                    LogHelper.WriteDebug(LogSubjects.Data, exception.Message, exception);
                }
            }
        }
        
        /// <summary>
        /// Runs before an action executes. For CreateFolder it sets the new folder's owner and,
        /// unless the root is current, its parent. A folder at the root keeps a NULL BELONGSTO and
        /// so becomes top level. For Navigate on a folder instance it hands over to RecreateEvent.
        /// </summary>
        public override void PreprocessEvent(PresentationEvent e)
        {
            base.PreprocessEvent(e);
            
            AlfaActionInfo aInfo = e.ActionInfo;
            
            if (aInfo == null || aInfo.Instance == null)
            {
                return;
            }
            
            switch (aInfo.Name)
            {
                case "CreateFolder":
                    AlfaReference userRef = ms.Context.GetCurrentUser().Reference;
                    if (userRef.IsEmpty) 
                    {
                        // A folder cannot be created without a current user.
                        throw new PrideRenException(Tr.Translate("Unknown user."));
                    }
                    aInfo.Instance.PutValue("USER", userRef);
                    if (!curFolder.Equals(EmptyFolderRef))
                    {
                        aInfo.Instance.PutValue("BELONGSTO", curFolder);
                    }
                    
                    bRescanRightPart = true;
                    // e.Sender is assumed to be a TorlafenBookmarkDesktop. Delete's confirmation
                    // message is cleared on it.
                    AlfaBookmarkDesktop bkmDesktop = (AlfaBookmarkDesktop)e.Sender;
                    for (int i = 0; i < bkmDesktop.Buttons.Count; i++)
                    { 
                        if (bkmDesktop.Buttons[i].Name == "Delete")
                        {
                            bkmDesktop.Buttons[i].ConfirmMessage = "";
                        } 
                    }
                    break;
                    
                    
                // Only folders are handled here. Navigating to a bookmark is left to the normal
                // action flow.
                case "Navigate":
                    if (aInfo.Instance != null)
                    {
                        if (aInfo.Instance.Class.Name.Equals("ALFA_SHORTCUT_FOLDER"))
                        {
                            RecreateEvent(e);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// For each selected bookmark it reads its name and finds the bookmark diagrams whose
        /// SEMOBJECTS contain it, and it lists each non-empty result in the message. It returns an
        /// empty string when no usage is found. When delete is true, a confirmation question is
        /// added at the end.
        /// </summary>
        public string GetBookmarkUsage(bool delete)
        {
            AlfaRefArray selArr = GetSelection();
            AlfaReference bmRef = null;
            AlfaDataSet ds = null;
            AlfaSql aSql = null;
            string bmName = null;
            string messageList = "";

            for (int s = 0; s < selArr.Count; s++)
            {
                if (ms.FindClassById(selArr[s].ClassId).Name == AlfaCore.AppBookMark.BookmarkClass)
                {
                    bmRef = selArr[s];

                    // get bookmark name
                    AlfaNativeSql natSql4 = new AlfaNativeSql("SELECT NAME FROM ALFA_SHORTCUT WHERE REFSTR =" + bmRef.ToSqlString());
                    AlfaDataSet ds4 = ms.GetDataSetSql(natSql4);
                    if(ds4.Count >0)
                        bmName = ds4.GetString(0, "NAME");

                    aSql = new AlfaSql("BookmarkDiagram", "NAME", "NAME");
                    aSql.Where = "SEMOBJECTS CONTAINS " + bmRef.ToSqlString();
                    
                    ds = ms.GetDataSet(aSql);
                } 
                if (ds != null)
                {
                    // Duplicate diagram rows are removed before their names are listed.
                    ds = ds.RemoveDuplications();
                    AlfaStrArray names = ds.GetColumnStrArray("NAME", false);
                    
                    if (names.Count > 0)
                        messageList += "\r\n \r\n Bookmark '" + bmName + "' references: \r\n " + names;
                }
            }
            
            if (!string.IsNullOrEmpty(messageList))
            {
                messageList = "The selection you made contains bookmark/s referenced by dashboards. " + messageList;
                if (delete)
                {
                    messageList += "\r\n  \r\n Do you wish to continue?";
                }
            }

            return messageList;
        }

        /// <summary>
        /// Turns the event into an information message box listing the usage, or a "not referenced"
        /// note, and stops any follow-up operation.
        /// </summary>
        public void ShowBookmarkUsage(PresentationEvent e)
        {
            string message = GetBookmarkUsage(false);

            if (String.IsNullOrEmpty(message))
            {
                message = Tr.Translate("Bookmark/s selected not referenced by any dashboard.");
            }

            e.Type = PresentationEventType.Message_Show;
            e.EventMessage = new EventMessage(message, MessageType.Info, MessageBoxButtons.OK, "");
            e.ActionInfo.NextOperation = ButtonOperation.None;
            e.Message = message;
            e.Exception = null;
        }


        /// <summary>
        /// Dispatches by action name. Anything not handled here goes to the base class.
        /// </summary>
        public override void ExecuteEvent(PresentationEvent e)
        {
            switch (e.ActionInfo.Name)
            {
                case "ShowBookmarkUsage":
                    AlfaRefArray selArr = GetSelection();

                    // ShowBookmarkUsage runs once per selected bookmark. Each run builds the
                    // message from the whole selection and overwrites the same event fields, so
                    // the result equals a single run.
                    for (int s = 0; s < selArr.Count; s++)
                    {
                        if (ms.FindClassById(selArr[s].ClassId).Name == AlfaCore.AppBookMark.BookmarkClass)
                        {
                            ShowBookmarkUsage(e);
                        }
                    }

                    break;
                case "Icons":
                    SetViewType(BookmarkDesktopViewType.Icons);
                    break;
                case "Details":
                    SetViewType(BookmarkDesktopViewType.Details);
                    break;
                // Bookmarks are deleted one by one and removed from the grid. For a folder, its
                // bookmarks and subfolders are first moved to the top level with their positions
                // cleared, then the folder is deleted and tree and grid are rebuilt.
                case "Delete":
                    AlfaRefArray aRefArr = GetSelection();
                    for (int s = 0; s < aRefArr.Count; s++)
                    {
                        AlfaClass aRefCls = ms.FindClassById(aRefArr[s].ClassId);
                        if (aRefCls.Name == AlfaCore.AppBookMark.BookmarkClass)
                        {
                            var updateSql = new AlfaDeleteSql(AppBookMark.BookmarkClass);
                            updateSql.Where = "REFSTR = '" + aRefArr[s] + "'";
                            ms.ExecuteCommandSqlDirect(updateSql, true);
                            int i = dataSet.Rows.IndexOf(aRefArr[s]);
                            if (i != -1)
                            {
                                dataSet.Rows.RemoveAt(i);
                            }

                        }
                        if (aRefCls.Name == AlfaCore.AppBookMark.FolderClass)
                        {
                            // Children are detached before the folder row is deleted, so no item
                            // keeps a BELONGSTO that points to a deleted folder.
                            var updateSql = new AlfaUpdateSql(AppBookMark.BookmarkClass);
                            updateSql.Where = "BELONGSTO CONTAINS '" + aRefArr[s] + "'";
                            updateSql.Update = "BELONGSTO = NULL, ROW = NULL, COLUMN = NULL";

                            ms.ExecuteCommandSqlDirect(updateSql, true);
                            updateSql = new AlfaUpdateSql(AppBookMark.FolderClass);
                            updateSql.Where = "BELONGSTO CONTAINS '" + aRefArr[s] + "'";
                            updateSql.Update = "BELONGSTO = NULL, ROW = NULL, COLUMN = NULL";

                            ms.ExecuteCommandSqlDirect(updateSql, true);
                            
                            var folderDelete = new AlfaDeleteSql(AppBookMark.FolderClass);
                            folderDelete.Where = "REFSTR = '" + aRefArr[s] + "'";
                            ms.ExecuteCommandSqlDirect(folderDelete, true);
                            CreateExplorerExpandHash();
                            CreateExplorer();
                            CreateBookmarkDataSet();
                            SetButtons();
                            bRescanAll = true;
                        }
                    }

                    break;
                case "Paste":

                    // Each clipboard item is moved into the folder now shown. A folder goes
                    // through MoveFolder, which throws when the target is inside it, and then the
                    // clipboard is not cleared.
                    if (clipboard.Count == 0)
                    {
                        break;
                    }
                    
                    for (int i = 0; i < clipboard.Count; i++)
                    {
                        POSelection selItem = clipboard[i];
                        ChangeItemFolder(selItem.Reference, curFolder);
                    }

                    ClearClipboard();
                    break;
                default:
                    base.ExecuteEvent(e);
                    break;
            }
        }
        
        /// <summary>
        /// Runs after a successful edit. A new folder rebuilds tree and grid. Any other edit copies
        /// NAME and DESCRIPTION into the grid row and NAME into the matching tree node.
        /// </summary>
        public override void ExecuteAfterEditEvent(PresentationEvent e, bool bRes)
        {
            // A cancelled or failed edit changes nothing.
            if (!bRes)
            {
                return;
            }
            
            AlfaActionInfo aInfo = e.ActionInfo;
            if (aInfo.Instance == null)
            {
                return;
            }
            
            if (aInfo.Name == "CreateFolder")
            {   
                CreateExplorerExpandHash();
                CreateExplorer();
                CreateBookmarkDataSet();
                SetButtons();
                bRescanAll = true;
                
                return;
            }
            
            if (dataSet != null)
            {
                int iRow = dataSet.Rows.IndexOf(aInfo.Reference);
                if (iRow != -1)
                {   
                    dataSet.PutValue(iRow, "NAME", ms.Context.GetStrValue(aInfo.Instance, "NAME"));   
                    dataSet.PutValue(iRow, "DESCRIPTION", ms.Context.GetStrValue(aInfo.Instance, "DESCRIPTION"));   
                    AlfaExplNode aNode = ((AlfaExplNode)explorer.RootNode).FindNode(dataSet[iRow].Reference);
                    if (aNode != null)
                    { 
                        aNode.Text = ms.Context.GetStrValue(aInfo.Instance, "NAME");
                    }
                }   
            }
        }
        
        /// <summary>
        /// Recovers from any exception by resetting the tabs and reloading all data, then reports
        /// the exception as handled.
        /// </summary>
        public override bool HandleException(Exception ex)
        {
            bRescanRightPart = true;
            tabDataSet = null;
            GetObjectData();
            
            return true;
        }
        
        /// <summary>
        /// Nodes made by CreateExplorer are already built, so expanding them only sets the flag.
        /// Unbuilt nodes are loaded by the explorer.
        /// </summary>
        public AlfaExplNode ExpandNode(string aNodeId)
        {
            AlfaExplNode aNode = explorer.rootNode.FindNodeById(aNodeId);
            if (aNode == null)
            {
                return null;
            }
            
            if (aNode.IsBuild)
            {
                aNode.IsExpanded = true;
            } else 
            {
                explorer.ExpandNode(aNode);
            }
            
            return aNode;
        }

        /// <summary>
        /// Collapses a node. If the selected folder lies inside it, the collapsed node itself
        /// becomes selected, which also reloads the grid, so the selection does not stay hidden
        /// inside the collapsed branch.
        /// </summary>
        public AlfaExplNode CollapseNode(string aNodeId)
        {
            AlfaExplNode aNode = explorer.rootNode.FindNodeById(aNodeId);
            if (aNode == null)
            {
                return null;
            }
            
            aNode.IsExpanded = false;
            if (aNode != explorer.SelectedNode && aNode.FindNodeById(explorer.SelectedNode.Id) != null)
            {
                SelectFolder(aNode);
            }
        
            return aNode;
        }
        
        /// <summary>
        /// Fills an event as if Navigate had been pressed for aRef, with an empty action name.
        /// RecreateEvent then decides between opening a folder and opening a bookmark.
        /// </summary>
        public static void SetupNavigateBookmarkEvent(PresentationEvent ev, IPresentationObject aPresObj, AlfaReference aRef)
        {
            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.Navigate;
            ev.Sender = aPresObj;
            ev.ActionInfo = new AlfaActionInfo("", ButtonOperation.Navigate);
            ev.ActionInfo.Reference = aRef;
        }

        //Delete bookmark
        public void DeleteFavorite(AlfaModelSource msSrc, AlfaReference anSrcRef)
        {
            if (anSrcRef.IsEmpty)
            {
                return;
            }
            msSrc.StartInMemoryTransaction(true);
            try
            {
                msSrc.Context.DeleteInstance(anSrcRef);
            }
            finally
            {
                msSrc.EndInMemoryTransaction(true, false);
            }
        }
        
        //Move bookmark
        public static string MoveFavorites(AlfaModelSource msSrc, AlfaReference anSrcRef, AlfaReference anDstRef, bool bDropInside)
        {
            var errorMsg = String.Empty;
            if (anSrcRef.IsEmpty || anDstRef.IsEmpty)
            {
                return Tr.Translate("Invalid source or destination, drag & drop cannot be completed.");
            }
            
            AlfaInstance srcBookmark = msSrc.GetInstance(anSrcRef);
            AlfaReference currentUserRef = msSrc.Context.GetCurrentUser().Reference;
            AlfaReference srcUserRef = msSrc.Context.GetRefValue(srcBookmark.Reference, "USER");
            AlfaInstance dstDoc = msSrc.GetInstance(anDstRef);
            AlfaReference dstUserRef = msSrc.Context.GetRefValue(dstDoc.Reference, "USER");
            // Both items must belong to the current user. Items of other users count as public.
            if (!currentUserRef.Equals(srcUserRef))
            {
                return Tr.Translate("Public item cannot be moved.");
            }
            if (!currentUserRef.Equals(dstUserRef))
            {
                return Tr.Translate("Cannot move item to Public folder.");
            }

            
            bool dstIsFolder = IsFolder(msSrc, anDstRef);
            bool srcIsFolder = IsFolder(msSrc, anSrcRef);
            AlfaInstance mRef = msSrc.GetInstance(anSrcRef);
            var srcRefArray = msSrc.Context.GetRefArrayValue(mRef.Reference, "BELONGSTO");
            var dstRefArray = msSrc.Context.GetRefArrayValue(dstDoc.Reference, "BELONGSTO");
            // Items with more than one parent are refused as the source, and also as the target
            // unless the drop goes inside it.
            if (srcRefArray.Count > 1)
            {
                return Tr.Translate("Source item belongs to multiple location, hence move operation cannot be performed.");
            }

            if (!bDropInside & dstRefArray.Count > 1)
            {
                return Tr.Translate("Destination item belongs to multiple location, hence move operation cannot be performed.");
            }

            // Folders nest only one level. A folder may be dropped inside a folder only if that
            // folder is top level. Example: dropping folder X into folder G that sits in F is
            // refused.
            if (bDropInside && dstIsFolder && srcIsFolder && dstRefArray != null && dstRefArray.Any())
            {
                return Tr.Translate("Exceeds the maximum supported hierarchy level, hence move operation cannot be performed.");
            }
            
            
            try
            {
                // Any error inside the transaction is kept so the transaction ends without commit.
                // It is then rethrown to the outer catch, which logs it.
                Exception e2 = null;
                msSrc.StartInMemoryTransaction(true);
                try
                {
                    // All current parent links are removed before the new one is added. If the
                    // drop target has no parent, the source therefore ends up top level.
                    for (int i = 0; i < srcRefArray.Count; i++)
                    {
                        msSrc.RemoveRelation(anSrcRef, "BELONGSTO", srcRefArray[i]);
                    }
                    
                    if (dstIsFolder && bDropInside)
                    {
                        msSrc.AddRelation(anSrcRef, "BELONGSTO", anDstRef);
                    }
                    else if (!dstIsFolder || !bDropInside)
                    {
                        if (dstRefArray != null && dstRefArray.Any())
                        {
                            msSrc.AddRelation(anSrcRef, "BELONGSTO", dstRefArray.First());
                        }
                    }
                }
                catch (Exception ee2)
                {
                    e2 = ee2;
                }
                finally
                {
                    try
                    {
                        msSrc.EndInMemoryTransaction(e2 == null, false);
                    }
                    catch (Exception ee3)
                    {
                        e2 = ee3;
                    }
                }
                if (e2 != null)
                {
                    throw e2;
                }
                
            }
            catch (Exception exception)
            {
                LogHelper.WriteError(LogSubjects.Data, exception.Message, exception);
            }

            return errorMsg;
        }

        /// <summary>
        /// Counts the items a drag of anSrcRef would affect. For a folder the count covers the
        /// folder itself, its subfolders up to two levels down and the current user's bookmarks in
        /// any of them. For a bookmark it is 1 if the current user owns it, else 0.
        /// </summary>
        public static int GetSubordinateBookmarkItemsCount(AlfaModelSource msSrc, AlfaReference anSrcRef)
        {
            int resultCount = 0;
            var user = msSrc.Context.GetCurrentUser().Reference;
            if (IsFolder(msSrc, anSrcRef))
            {
                HashSet<AlfaReference> allChilds = new HashSet<AlfaReference>();
                var dstDoc = new AlfaSql(AppBookMark.FolderClass, "REFSTR");
                // Finds the folder itself and its direct subfolders. Example: F contains G, b1 is
                // in F and b2 in G, which gives {F, G} here, {F, G} again after the next query,
                // and then b1 and b2, for a count of 4.
                dstDoc.Where = $"(OR BELONGSTO ={anSrcRef.ToSqlString()} REFSTR  ={anSrcRef.ToSqlString()})";
                var dataSet = msSrc.GetDataSet(dstDoc);
                allChilds = dataSet.GetColumnRefArray("REFSTR").ToHashSet();
                if (allChilds.Count > 0)
                {
                    var sqlInFolder = new AlfaSql(AppBookMark.FolderClass, "REFSTR");
                    sqlInFolder.Where = $"(OR BELONGSTO IN {allChilds.ToSqlArray()})";
                    dataSet = msSrc.GetDataSet(sqlInFolder);
                    allChilds.UnionWith(dataSet.GetColumnRefArray("REFSTR"));

                    var sqlInBookmark = new AlfaSql(AppBookMark.BookmarkClass, "REFSTR","NAME");
                    sqlInBookmark.Where = $"(AND BELONGSTO IN {allChilds.ToSqlArray()} USER = {user.ToSqlString()})";
                    var mBookmarkResult = msSrc.GetDataSet(sqlInBookmark);
                    if (mBookmarkResult.Count > 0)
                    {
                        allChilds.UnionWith(mBookmarkResult.GetColumnRefArray("REFSTR"));
                    }
                }
                else
                {
                    // The reference is of the folder class but no folder row was found, so only a
                    // bookmark row with that reference can still be counted.
                    var sqlInBookmark = new AlfaSql(AppBookMark.BookmarkClass, "REFSTR","NAME");
                    sqlInBookmark.Where = $"(AND REFSTR = {anSrcRef.ToSqlString()} USER = {user.ToSqlString()})";
                    var mBookmarkResult = msSrc.GetDataSet(sqlInBookmark);
                    if (mBookmarkResult.Count > 0)
                    {
                        allChilds.UnionWith(mBookmarkResult.GetColumnRefArray("REFSTR"));
                    }
                }
                resultCount = allChilds.Count();
            }
            else
            {
                var sqlInBookmark = new AlfaSql(AppBookMark.BookmarkClass, "REFSTR","NAME");
                sqlInBookmark.Where = $"(AND REFSTR = {anSrcRef.ToSqlString()} USER = {user.ToSqlString()})";
                var mBookmarkResult = msSrc.GetDataSet(sqlInBookmark);
                resultCount = mBookmarkResult.Count;
            }

            return resultCount;
        }
    }
}
