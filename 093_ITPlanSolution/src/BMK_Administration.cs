/*
 * Shows the current user's bookmark folders and bookmarks as a tree and handles the view's edit,
 * create, attach, detach, delete, move and selector events. OnGetData reads the root folders by
 * query and the root bookmarks through AppBookMarkManager, then CreateSubRows recurses into
 * sub-folders and their bookmarks. After that, OnGetData reorders the rows by the user's saved
 * bookmark order. The userRef field is filled by OnGetData and read by several other handlers, so
 * they expect OnGetData to have run on the same instance; SetContext must run before any of them.
 * Parent links are stored as BELONGSTO relations, and OnMoveItem changes them inside a transaction
 * before saving the new row order back to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{

  /// <summary>
  /// OnGetData, OnBeforeEdit, OnCreateInstance, OnAddInstance, OnDetachInstance, OnExecuteAction
  /// and OnGetSelector catch every exception and report it through ErrorState. OnDeleteInstance,
  /// OnSelectionCommited and the validation part of OnMoveItem let exceptions propagate to their
  /// caller.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class BMK_Administration : AlfaExecutable
  {

    /// <summary>
    /// Relation that links a folder or bookmark to its parent folder; an empty value marks an
    /// object at root level.
    /// </summary>
    private const string BELONGSTO_PROP_NAME = "BELONGSTO";

    /// <summary>
    /// Deepest row level seen while building sub-rows, raised with Math.Max in CreateSubRows and
    /// used as TreeLevel + 1 in OnGetData. Nothing resets it, so it keeps the highest level this
    /// instance has reached across calls.
    /// </summary>
    protected int iTreeLevel;

    Lazy<string> defaultFolderIconName;
    Lazy<string> sharedByMeFolderIconName;
    Lazy<string> sharedByOthersFolderIconName;

    /// <summary>
    /// Created in SetContext and shared by every RowIConvenienceDataProvider, so each icon name is
    /// looked up at most once per context.
    /// </summary>
    private IconNameProvider _iconNameProvider;
    /// <summary>
    /// Class ID of AppBookMark.FolderClass, cached in SetContext. OnMoveItem and
    /// OnSelectionCommited treat rows whose reference carries this ClassId as folders.
    /// </summary>
    private int _appFolderClassID;

    public override void SetContext(IAlfaContext aCntx)
    {
      // The base call comes first so that Cntx is usable. The helpers built below must exist
      // before any handler creates a RowIConvenienceDataProvider or compares class IDs.
      base.SetContext(aCntx);
      _iconNameProvider = new IconNameProvider(aCntx.ModelSource);
      _appFolderClassID = aCntx.GetClassId(AppBookMark.FolderClass);
    }

    /// <summary>
    /// Filled from the current profile in OnGetData and only used there, to stop early when it is
    /// empty.
    /// </summary>
    protected String currenProfile = "";
    /// <summary>
    /// Current user's reference, set in OnGetData and reused by CreateSubRows, OnBeforeEdit,
    /// OnCreateInstance and OnGetSelector. It stays AlfaReference.Empty until OnGetData has run.
    /// </summary>
    protected AlfaReference userRef = AlfaReference.Empty;

    /// <summary>
    /// Resolves the six icon names on first access. Each Lazy runs its model lookup at most once
    /// per provider, so many rows share one cached string.
    /// </summary>
    private class IconNameProvider
    {
      private readonly Lazy<String> defaultFolderIconName;
      private readonly Lazy<String> sharedByMeFolderIconName;
      private readonly Lazy<String> sharedByOthersFolderIconName;
      private readonly Lazy<String> defaultBookmarkIconName;
      private readonly Lazy<String> sharedByMeBookmarkIconName;
      private readonly Lazy<String> sharedByOthersBookmarkIconName;

      internal IconNameProvider(AlfaModelSource ms)
      {
        // Unshared folders and bookmarks use the picture configured for their class, while shared
        // ones use named small icons from the model.
        defaultFolderIconName = new Lazy<string>(() =>
          ms.Solution.GetClassSettings(AppBookMark.FolderClass, false).Picture);
        sharedByMeFolderIconName = new Lazy<string>(() =>
          ms.GetIconInfoByIconName(AppBookMark.FavoritesFolder_SharedByMe, AlfaIconType.Small).picName);
        sharedByOthersFolderIconName = new Lazy<string>(() =>
          ms.GetIconInfoByIconName(AppBookMark.FavoritesFolder_SharedByOthers, AlfaIconType.Small).picName);
        defaultBookmarkIconName = new Lazy<string>(() =>
          ms.Solution.GetClassSettings(AppBookMark.BookmarkClass, false).Picture);
        sharedByMeBookmarkIconName = new Lazy<string>(() =>
          ms.GetIconInfoByIconName(AppBookMark.Bookmark_SharedByMe, AlfaIconType.Small).picName);
        sharedByOthersBookmarkIconName = new Lazy<string>(() =>
          ms.GetIconInfoByIconName(AppBookMark.Bookmark_SharedByOthers, AlfaIconType.Small).picName);
      }

      internal String DefaultFolderIconName => defaultFolderIconName.Value;
      internal String SharedByMeFolderIconName => sharedByMeFolderIconName.Value;
      internal String SharedByOthersFolderIconName => sharedByOthersFolderIconName.Value;
      internal String DefaultBookmarkIconName => defaultBookmarkIconName.Value;
      internal String SharedByMeBookmarkIconName => sharedByMeBookmarkIconName.Value;
      internal String SharedByOthersBookmarkIconName => sharedByOthersBookmarkIconName.Value;
    }

    /// <summary>
    /// Captures the column indexes of ds when it is constructed, so it must be created only after
    /// the columns have been added. The constants double as the column names of the output set and
    /// of the queried sets.
    /// </summary>
    private class DataSetDefinition(AlfaDataSet ds)
    {
      internal const string NAME_COL = "NAME";
      internal const string DESCRIPTION_COL = "DESCRIPTION";
      internal const string CREATION_DATE_COL = "CREATION_DATE";
      internal const string USER_COL = "USER";
      internal const string PUBLIC_COL = "PUBLIC";

      internal readonly int NameColIndex = ds.GetColIndex(NAME_COL);
      internal readonly int DescriptionColIndex = ds.GetColIndex(DESCRIPTION_COL);
      internal readonly int CreationDateColIndex = ds.GetColIndex(CREATION_DATE_COL);
      internal readonly int UserColIndex = ds.GetColIndex(USER_COL);
      internal readonly int PublicColIndex = ds.GetColIndex(PUBLIC_COL);
    }

    /// <summary>
    /// Classifies a row by its PUBLIC flag and its USER owner against the current user. Column
    /// indexes are resolved from the dataset passed in, so each dataset needs its own instance.
    /// </summary>
    private class RowIConvenienceDataProvider
    {
      private readonly int isPublicColIndex;
      private readonly int ownerColIndex;
      private readonly AlfaReference userRef;
      private readonly IconNameProvider _iconNameProvider;

      internal RowIConvenienceDataProvider(AlfaDataSet ds, IAlfaContext cntx, IconNameProvider iconNameProvider)
      {
        _iconNameProvider = iconNameProvider;
        userRef = cntx.GetCurrentUser().Reference;
        isPublicColIndex = ds.GetColIndex("PUBLIC");
        ownerColIndex = ds.GetColIndex("USER");
      }

      /// <summary>
      /// A non-public row counts as the user's own whatever its USER value is; a public row counts
      /// only when its owner equals the current user.
      /// </summary>
      internal bool BelongsToMe(AlfaDataSetRow row)
      {
        var isPublic = row.GetBool(isPublicColIndex);
        if (isPublic == false) return true;
        var userRefOfBookmark = row.GetReference(ownerColIndex);
        return userRefOfBookmark.Equals(userRef);
      }

      /// <summary>
      /// Example: PUBLIC false gives the default folder icon. PUBLIC true with the current user as
      /// owner gives the shared-by-me icon, and PUBLIC true with another owner gives the
      /// shared-by-others icon.
      /// </summary>
      internal String GetFolderIconName(AlfaDataSetRow row)
      {
        var isPublic = row.GetBool(isPublicColIndex);
        if (isPublic == false) return _iconNameProvider.DefaultFolderIconName;
        var userRefOfFolder = row.GetReference(ownerColIndex);
        return userRefOfFolder.Equals(userRef)
          ? _iconNameProvider.SharedByMeFolderIconName
          : _iconNameProvider.SharedByOthersFolderIconName;
      }

      /// <summary>
      /// Makes the same three-way choice as GetFolderIconName, but picks among the bookmark icons.
      /// </summary>
      internal String GetBookmarkIconName(AlfaDataSetRow row)
      {
        var isPublic = row.GetBool(isPublicColIndex);
        if (isPublic == false) return _iconNameProvider.DefaultBookmarkIconName;
        var userRefOfBookmark = row.GetReference(ownerColIndex);
        return userRefOfBookmark.Equals(userRef)
          ? _iconNameProvider.SharedByMeBookmarkIconName
          : _iconNameProvider.SharedByOthersBookmarkIconName;
      }
    }

    /// <summary>
    /// Builds the root level in two passes: first all root folders, each expanded depth-first by
    /// CreateSubRows, then the root bookmarks. Before any saved order is applied, folders therefore
    /// come ahead of bookmarks.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Turn off the base's inner DataSet
        anObject.DataSet = null;

        currenProfile = Cntx.GetCurrentUserProfileName();

        // Stored in the field because CreateSubRows and the other handlers read it later.
        userRef = Cntx.GetCurrentUser().Reference;

        // isMaster Stuff
        if (Cntx.ModelSource.User.IsMaster)
        {
          // Tool buttons are shown only to master users.
          AlfaSolutionPresentationObject.SetToolsButtonsVisibility(anObject, true);
        }
        else
        {
          AlfaSolutionPresentationObject.SetToolsButtonsVisibility(anObject, false);
        }

        // Without a user or a profile, the handler returns with anObject.DataSet still null.
        if (userRef.IsEmpty || currenProfile == "")
        {
          return;
        }

        // Create output dataset
        var ds = Cntx.CreateDataSet("", "");

        // Create dataset columns
        ds.AddColumn(DataSetDefinition.NAME_COL, AlfaValueType.String);
        ds.AddColumn(DataSetDefinition.DESCRIPTION_COL, AlfaValueType.String);
        ds.AddColumn(DataSetDefinition.CREATION_DATE_COL, AlfaValueType.String);
        // USER is typed as a reference and PUBLIC as a boolean, which is how
        // RowIConvenienceDataProvider reads them.
        ds.AddColumn(DataSetDefinition.USER_COL, AlfaValueType.Reference);
        ds.AddColumn(DataSetDefinition.PUBLIC_COL, AlfaValueType.Boolean);

        ds.IsTree = true;

        // The bold style is applied to folder rows only; bookmark rows keep the default style.
        var boldInfo = DSStyle.GetBoldInfo(ds);

        // collect definition indexes
        var dsDef = new DataSetDefinition(ds);

        // Get all folders with no parents
        var sql = new AlfaSql("ALFA_SHORTCUT_FOLDER", "POSITION,NAME,DESCRIPTION,PROFILE,CREATION_DATE,USER,PUBLIC", "POSITION,NAME")
        {
          Where = "(AND USER CONTAINS '" + userRef + "' BELONGSTO IS NULL)"
        };

        // Root folders are the user's folders without a BELONGSTO parent, sorted by POSITION and
        // then by NAME.
        var rootFolders = Cntx.GetDataSet(sql);
        AlfaDataSet rootBookmarks;
        var folderRowProvider = new RowIConvenienceDataProvider(rootFolders, Cntx, _iconNameProvider);
        // main loop add all folders with no parents
        var stack = new AlfaRefArray();
        for (var i = 0; i < rootFolders.Count; i++)
        {
          var folderRow = rootFolders[i];
          var iconName = folderRowProvider.GetFolderIconName(folderRow);
          // AddEmptyRow appends at the end, which is why the values below are written to row
          // ds.Count - 1.
          var newRow = ds.AddEmptyRow(rootFolders[i].Reference);
          newRow.RowInfo = boldInfo;
          ds.PutValue(ds.Count - 1, DataSetDefinition.NAME_COL, rootFolders.GetString(i, DataSetDefinition.NAME_COL));
          ds.PutValue(ds.Count - 1, DataSetDefinition.DESCRIPTION_COL, rootFolders.GetString(i, DataSetDefinition.DESCRIPTION_COL));
          ds.PutValue(ds.Count - 1, DataSetDefinition.CREATION_DATE_COL, rootFolders.GetString(i, DataSetDefinition.CREATION_DATE_COL));
          ds.PutValue(ds.Count - 1, DataSetDefinition.USER_COL, rootFolders.GetString(i, DataSetDefinition.USER_COL));
          ds.PutValue(ds.Count - 1, DataSetDefinition.PUBLIC_COL, rootFolders.GetString(i, DataSetDefinition.PUBLIC_COL));

          // Column 0 is NAME, the first column added, so the icon sits beside the folder name.
          CreateCellInfoData(newRow, 0, iconName);

          // The same stack is passed for every root folder, so a folder already expanded anywhere
          // during this call is not expanded a second time.
          CreateSubRows(newRow, stack, boldInfo, dsDef);
        }

        // Get all bookmarks with no parents
        rootBookmarks = AppBookMarkManager.GetUserBookmarks(Cntx.ModelSource, userRef, AlfaReference.Empty, -1);
        var bookmarkRowProvider = new RowIConvenienceDataProvider(rootBookmarks, Cntx, _iconNameProvider);

        for (var i = 0; i < rootBookmarks.Count; i++)
        {
          var rootBookmarkRow = rootBookmarks[i];
          var iconName = bookmarkRowProvider.GetBookmarkIconName(rootBookmarkRow);
          var newRow = ds.AddEmptyRow(rootBookmarks[i].Reference);

          ds.PutValue(ds.Count - 1, DataSetDefinition.NAME_COL, rootBookmarks.GetString(i, DataSetDefinition.NAME_COL));
          ds.PutValue(ds.Count - 1, DataSetDefinition.DESCRIPTION_COL, rootBookmarks.GetString(i, DataSetDefinition.DESCRIPTION_COL));
          ds.PutValue(ds.Count - 1, DataSetDefinition.CREATION_DATE_COL, rootBookmarks.GetString(i, DataSetDefinition.CREATION_DATE_COL));
          ds.PutValue(ds.Count - 1, DataSetDefinition.USER_COL, rootBookmarks.GetString(i, DataSetDefinition.USER_COL));
          ds.PutValue(ds.Count - 1, DataSetDefinition.PUBLIC_COL, rootBookmarks.GetString(i, DataSetDefinition.PUBLIC_COL));

          CreateCellInfoData(newRow, 0, iconName);
        }

        // OnMoveItem later finds rows by their row ID.
        ds.TreeInfoType = DSTreeInfoType.RowId;

        // prepare presentation data
        ds.Info = new AlfaDataSetInfo();
        ds.Info.ShowRowNumbers = false;
        // One more than the deepest sub-row level recorded in iTreeLevel.
        ds.Info.TreeLevel = iTreeLevel + 1;
        ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex(DataSetDefinition.NAME_COL), 50); // locales given for sniffer
        ds.Info.CreateColInfo(Tr.Translate("Description"), ds.GetColIndex(DataSetDefinition.DESCRIPTION_COL), 50); // locales given for sniffer
        ds.Info.CreateColInfo(Tr.Translate("Creation Date"), ds.GetColIndex(DataSetDefinition.CREATION_DATE_COL)); // locales given for sniffer
        // USER and PUBLIC are hidden but kept, because OnDeleteInstance and OnMoveItem build a
        // RowIConvenienceDataProvider on this displayed set and read both columns.
        ds.Info.CreateColInfo(DataSetDefinition.USER_COL, ds.GetColIndex(DataSetDefinition.USER_COL)).IsVisible = false;
        ds.Info.CreateColInfo(DataSetDefinition.PUBLIC_COL, ds.GetColIndex(DataSetDefinition.PUBLIC_COL)).IsVisible = false;
        ds.Info.AllowReorder = true;
        ds.Info.AllowReorderDropInsideRow = true;

        // The hint appears only when the view was already read-only from an earlier call and there
        // is more than one row. The next line then forces read-only for this call and later ones.
        if (anObject.ViewMode == AppViewMode.ReadOnly && ds.Count > 1)
          anObject.CaptionBarString = "Assign bookmarks to bookmark folders via drag-and-drop.";

        anObject.ViewMode = AppViewMode.ReadOnly;

        // The saved order is a comma-separated list of references; each entry is parsed into a
        // reference and keyed to its position.
        var unparsedOrder = Cntx.GetCurrentUser().AdditionalProps.BookmarksOrder;
        if (!String.IsNullOrEmpty(unparsedOrder))
        {
          // Example: "A,B" maps A to 0 and B to 1. A reference repeated in the list makes
          // ToDictionary throw, and the catch below reports that through ErrorState.
          var bmkOrder = unparsedOrder.Split(",").Select((el, index) => new KeyValuePair<AlfaReference, int>(new(el), index)).ToDictionary();
          // Rows missing from the saved list get int.MaxValue, so they sort after every listed
          // row. With "A,B", a new row C ends up after B.
          ds.ReorderRows((row) => bmkOrder.TryGetValue(row.Reference, out var index)? index : int.MaxValue);
        }

        // assign output dataset
        anObject.DataSet = ds;
      }
      catch (Exception e)
      {
        // Any failure leaves anObject.DataSet null, because the dataset is only assigned at the
        // very end.
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    private void CreateCellInfoData(AlfaDataSetRow aRow, int i, string iconName)
    {
      // Marks cell i of the row as an icon cell whose data is the icon name.
      var cellInfo = aRow.CreateCellInfo(i);
      cellInfo.SubType = AlfaDataSetColSubType.Icon;
      cellInfo.Data = iconName;
    }

    /// <summary>
    /// Adds aRow's sub-folders, each expanded recursively, and then the folder's bookmarks, as
    /// children of aRow. aStack acts as a visited set that is never popped. A folder reached a
    /// second time, through a cycle or a repeated parent link, is therefore skipped instead of
    /// being recursed into again.
    /// </summary>
    private void CreateSubRows(AlfaDataSetRow aRow, AlfaRefArray aStack, AlfaDataSetRowInfo aBoldInfo, DataSetDefinition dsDef)
    {
      var containerRowRef = aRow.Reference;
      if (aStack.Contains(containerRowRef)) return;

      aStack.Add(containerRowRef);

      // sub folders
      var sql = new AlfaSql("ALFA_SHORTCUT_FOLDER", "POSITION,NAME,DESCRIPTION,PROFILE,USER,PUBLIC", "POSITION,NAME")
      {
        Where = "BELONGSTO CONTAINS '" + containerRowRef + "'"
      };
      // Sub-folders are matched by their BELONGSTO link to the container and ordered by POSITION
      // and then by NAME.
      var subFolders = Cntx.GetDataSet(sql);
      var folderRowProvider = new RowIConvenienceDataProvider(subFolders, Cntx, _iconNameProvider);

      for (var i = 0; i < subFolders.Count; i++)
      {
        var subFolderRow = subFolders[i];
        var iconName = folderRowProvider.GetFolderIconName(subFolderRow);
        // create row
        var newRow = aRow.CreateSubRow();

        // Records the deepest level reached so that OnGetData can set TreeLevel.
        iTreeLevel = Math.Max(iTreeLevel, newRow.Level);
        newRow.RowInfo = aBoldInfo;
        newRow.Reference = subFolders[i].Reference;
        newRow[dsDef.NameColIndex].Set(subFolders.GetString(i, DataSetDefinition.NAME_COL));
        newRow[dsDef.DescriptionColIndex].Set(subFolders.GetString(i, DataSetDefinition.DESCRIPTION_COL));
        newRow[dsDef.UserColIndex].Set(subFolders.GetReference(i, DataSetDefinition.USER_COL));
        newRow[dsDef.PublicColIndex].Set(subFolders.GetBool(i, DataSetDefinition.PUBLIC_COL));

        CreateCellInfoData(newRow, dsDef.NameColIndex, iconName);

        // The walk is depth-first: each sub-folder's whole subtree is added before its next
        // sibling.
        CreateSubRows(newRow, aStack, aBoldInfo, dsDef);
      }



      // bookmarks

      var bookmarks = AppBookMarkManager.GetUserBookmarks(Cntx.ModelSource, userRef, containerRowRef, -1);
      // Bookmarks under this folder are requested for the user that OnGetData stored.
      var bookmarkRowProvider = new RowIConvenienceDataProvider(bookmarks, Cntx, _iconNameProvider);

      for (var i = 0; i < bookmarks.Count; i++)
      {
        var bookmarksRow = bookmarks[i];
        var iconName = bookmarkRowProvider.GetBookmarkIconName(bookmarksRow);
        // Bookmark rows are not given the bold style that folder rows get.
        var newRow = aRow.CreateSubRow();
        iTreeLevel = Math.Max(iTreeLevel, newRow.Level);

        newRow.Reference = bookmarks[i].Reference;
        newRow[dsDef.NameColIndex].Set(bookmarks.GetString(i, DataSetDefinition.NAME_COL));
        newRow[dsDef.DescriptionColIndex].Set(bookmarks.GetString(i, DataSetDefinition.DESCRIPTION_COL));
        newRow[dsDef.UserColIndex].Set(bookmarks.GetReference(i, DataSetDefinition.USER_COL));
        newRow[dsDef.PublicColIndex].Set(bookmarks.GetBool(i, DataSetDefinition.PUBLIC_COL));

        CreateCellInfoData(newRow, 0, iconName);
      }
    }

    /// <summary>
    /// Prepares a flat, reorderable list for one of four reorder actions. It lists root folders,
    /// root bookmarks, or the sub-folders or bookmarks of the folder in anInfo.Reference. An empty
    /// result throws, and the catch below turns that into an ErrorState entry.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
    public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaDataSet ds = null;

        switch (anInfo.Name)
        {
          case "ReoderRootFolders":
            // Get all folders with no parents
            var sql = new AlfaSql("ALFA_SHORTCUT_FOLDER", "POSITION,NAME,DESCRIPTION,PROFILE", "POSITION,NAME")
            {
              Where = "(AND USER CONTAINS '" + userRef + "' BELONGSTO IS NULL)"
            };

            ds = Cntx.GetDataSet(sql);

            if (ds.Count == 0)
            {
              throw new AlfaSolutionException(SolTr.Translate("No root folders have been found."));
            }
            break;

          case "ReoderRootBookmarks":
            // Get all bookmarks with no parents
            ds = AppBookMarkManager.GetUserBookmarks(Cntx.ModelSource, userRef, AlfaReference.Empty, -1);

            if (ds.Count == 0)
            {
              throw new AlfaSolutionException(SolTr.Translate("No root bookmarks have been found."));
            }
            break;

          case "ReoderSubFolders":
            // Get all folders with specific parent
            var sql2 = new AlfaSql("ALFA_SHORTCUT_FOLDER", "POSITION,NAME,DESCRIPTION,PROFILE", "POSITION,NAME")
            {
              Where = "BELONGSTO CONTAINS '" + anInfo.Reference + "'"
            };

            ds = Cntx.GetDataSet(sql2);

            if (ds.Count == 0)
            {
              throw new AlfaSolutionException(SolTr.Translate("No sub-folders have been found in the selected folder."));
            }
            break;

          case "ReoderBookmarks":
            // Get all bookmarks with specific parent
            ds = AppBookMarkManager.GetUserBookmarks(Cntx.ModelSource, userRef, anInfo.Reference, -1);

            if (ds.Count == 0)
            {
              throw new AlfaSolutionException(SolTr.Translate("No bookmarks have been found in the selected folder."));
            }
            break;
          default:
            // Any other action name returns and leaves anObject and anInfo unchanged.
            return;
        }


        // prepare presentation data
        ds.Info = new AlfaDataSetInfo();
        ds.Info.CreateColInfo(Tr.Translate("Folder Name"), ds.GetColIndex("NAME"), 50); // locales given for sniffer
        ds.Info.CreateColInfo(Tr.Translate("Description"), ds.GetColIndex("DESCRIPTION"), 50); // locales given for sniffer
        // Row numbers are shown only when the view is not embedded in another content area item.
        ds.Info.ShowRowNumbers = (anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded);
        ds.Info.AllowReorder = true;
        ds.Info.AllowReorderDropInsideRow = true;


        // set the ds as global in the parent object so that the parent can check for existence (e.g., reodering of root folders)
        anObject.Globals["BookMarkDataSet"] = ds;

        // A temporary CntxExplorerRoot instance is handed back through anInfo.Instance.
        var instance = Cntx.CreateTmpInstance("CntxExplorerRoot");
        anInfo.Instance = instance;

      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Sets up a newly created folder in anInfo.Reference by setting USER to the current user and
    /// TYPE to Bookmark. For a sub-folder it also links the new folder to the first selected row.
    /// It is declared virtual so a subclass can replace it.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public virtual void OnCreateInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        switch (anInfo.Name)
        {
          case "CreateNewRootFolder":
            {
              // Assign current user to this new folder!
              Cntx.PutValue(anInfo.Reference, DataSetDefinition.USER_COL, userRef);
              Cntx.PutValue(anInfo.Reference, "TYPE", "Bookmark");

              break;
            }
          case "CreateNewSubFolder":
            {
              var inst = anObject.DataSet.Selection;

              // With nothing selected, this handler gives the new folder no parent, owner or type.
              if (inst.Count == 0)
              {
                return;
              }

              // When several rows are selected, only the first one becomes the parent.
              var parentRef = anObject.DataSet.Selection[0];

              Cntx.AddRelation(anInfo.Reference, BELONGSTO_PROP_NAME, parentRef);

              // Assign current user to this new folder!
              Cntx.PutValue(anInfo.Reference, DataSetDefinition.USER_COL, userRef);
              Cntx.PutValue(anInfo.Reference, "TYPE", "Bookmark");
              break;
            }
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Attaches each reference in anInfo.RefBlock to the single selected row through BELONGSTO.
    /// When zero rows or several rows are selected, nothing changes.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        var inst = anObject.DataSet.Selection;
        if (inst.Count != 1) return;

        var parentRef = inst[0];

        for (var i = 0; i < anInfo.RefBlock.Count; i++)
        {
          Cntx.AddRelation(anInfo.RefBlock[i], BELONGSTO_PROP_NAME, parentRef);
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
    public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Removing the BELONGSTO link to the current parent moves the object to root level.
        // Objects already at root raise an error instead.
        var parentRef = Cntx.GetRefValue(anInfo.Reference, BELONGSTO_PROP_NAME);
        if (parentRef.IsEmpty)
        {
          throw new AlfaSolutionException(SolTr.Translate("You may not detach objects defined at the root level."));
        }

        Cntx.RemoveRelation(anInfo.Reference, BELONGSTO_PROP_NAME, parentRef);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Collects the selected rows the user owns, plus every owned row below them, and then either
    /// returns a confirmation message or deletes them. The method has no try, so failures propagate
    /// to the caller.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
    public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      var rowsScheduledForDeletion = new HashSet<AlfaReference>();
      var ds = ((AlfaPresentationDataSet)anObject).DataSet;
      var rowProvider = new RowIConvenienceDataProvider(ds, Cntx, _iconNameProvider);

      // An owned, unselected row is added when any of its ancestors is already in the set. This
      // works only because TraverseAllRows yields ancestors before their descendants.
      foreach (var row in ds.TraverseAllRows())
      {
        // Public rows owned by someone else are never deleted, even when they are selected or sit
        // under a deleted folder.
        if (!rowProvider.BelongsToMe(row)) continue;

        if (row.IsSelected)
        {
          rowsScheduledForDeletion.Add(row.Reference);
        }
        else
        {
          var ancestor = row.Parent;
          while (ancestor != null)
          {
            if (rowsScheduledForDeletion.Contains(ancestor.Reference))
            {
              rowsScheduledForDeletion.Add(row.Reference);
              break;
            }

            ancestor = ancestor.Parent;
          }
        }
      }

      // On the enable pass, the confirmation text travels back in an ActionEnableException and
      // nothing is deleted. Example: with 3 rows scheduled, the multiple-delete text is formatted
      // with 3 and followed on a new line by the single delete text. With 1 or 0 rows, only the
      // single text is used.
      if (anInfo.EnableAction)
      {
        var numSelectedBookmarks = rowsScheduledForDeletion.Count;
        throw new ActionEnableException(
          numSelectedBookmarks > 1 ?
            $"{string.Format(Tr.Translate(AlfaUIControlTexts.BookMarkMultipleDeleteMessage), numSelectedBookmarks)}\r\n{Tr.Translate(AlfaUIControlTexts.BookMarkDeleteMessage)}"
            : Tr.Translate(AlfaUIControlTexts.BookMarkDeleteMessage));
      }

      // Deletion happens only on the pass where EnableAction is false.
      foreach (var reference in rowsScheduledForDeletion)
      {
        Cntx.DeleteInstance(reference);
      }

      anInfo.SetOperation(ButtonOperation.Edit);
      anInfo.AreaToRescan = AlfaActionInfo.AreaToRescanType.WholeContentArea | AlfaActionInfo.AreaToRescanType.CurrentContentItem | AlfaActionInfo.AreaToRescanType.NavigationMenu | AlfaActionInfo.AreaToRescanType.GlobalInformationArea;
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // MakeAsRoot drops the BELONGSTO link. GenerateTestFile writes an XML file listing the
        // non-folder shortcuts of the first selected folder and returns that file for download.
        switch (anInfo.Name)
        {
          case "MakeAsRoot":
            var parentRef = Cntx.GetRefValue(anInfo.Reference, BELONGSTO_PROP_NAME);
            // An object already at root needs no change.
            if (parentRef.IsEmpty) return;
            Cntx.RemoveRelation(anInfo.Reference, BELONGSTO_PROP_NAME, parentRef);
            break;
          case "GenerateTestFile":
            var dataSet = (AlfaPresentationDataSet)anObject;
            if (dataSet.DataSet == null)
            {
              return;
            }

            AlfaReference folderRef = AlfaReference.Empty;

            // Without a selection, no file is produced.
            if (dataSet.DataSet.Selection.Count == 0)
            {
              return;
            }

            folderRef = dataSet.DataSet.Selection[0];

            // Collect shortcuts of the selected folder
            var sql = new AlfaSql("ALFA_SHORTCUT", "NAME", "NAME")
            {
              Where = "BELONGSTO CONTAINS '" + folderRef + "'"
            };

            var scdaDataSet = Cntx.GetDataSet(sql);

            var fileName = AlfaRunTimeEnv.GetTmpPhysFileName("TestFile.xml");
            var FF = new System.IO.FileInfo(fileName);

            AlfaXmlWriter xmlOut = null;
            try
            {
              xmlOut = new AlfaXmlWriter(fileName, System.Text.Encoding.UTF8);
              xmlOut.WriteStartDocument();
              xmlOut.WriteStartElement("ProfilerOptions");
              xmlOut.WriteAttributeString("Name", "Test");
              xmlOut.WriteAttributeString("Aspx", "");
              xmlOut.WriteAttributeString("UserName", "BRIRITOR");
              xmlOut.WriteAttributeString("ClientsCount", System.Xml.XmlConvert.ToString(4));

              var folderClassId = Cntx.GetClassId("ALFA_SHORTCUT_FOLDER");

              for (int i = 0; i < scdaDataSet.Count; i++)
              {
                var bookMarkRef = scdaDataSet[i].Reference;

                // Folder entries inside the selected folder are skipped; only other shortcuts
                // become UseCase elements.
                if (bookMarkRef.ClassId != folderClassId)
                {
                  xmlOut.WriteStartElement("UseCase");
                  xmlOut.WriteAttributeString("Name", Cntx.GetStrValue(bookMarkRef, DataSetDefinition.NAME_COL));
                  xmlOut.WriteAttributeString("Bookmark", bookMarkRef.ToRefString());
                  xmlOut.WriteAttributeString("Frequency", System.Xml.XmlConvert.ToString(1));
                  xmlOut.WriteAttributeString("Category", System.Xml.XmlConvert.ToString(1));
                  xmlOut.WriteEndElement();
                }
              }

              xmlOut.WriteEndElement();
              xmlOut.WriteEndDocument();
            }
            finally
            {
              // The writer is closed even when writing fails, and the exception then reaches the
              // outer catch.
              if (xmlOut != null) xmlOut.Close();
            }

            // Only the file name, without its directory, is passed back in ResultFile.
            anInfo.ResultFile = FF.Name;
            anInfo.NextOperation = ButtonOperation.DownloadFile;
            break;

        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    /// <summary>
    /// Supplies the candidate list for the AddFolders and AddBookmarks actions. It offers the
    /// user's folders, or the user's shortcuts whose TYPE is Bookmark, minus every reference
    /// already in the object's selection.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
    public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaDataSet ds = null;

        switch (anInfo.Name)
        {
          case "AddFolders":
            {
              // Get all folders of the current user

              var sql = new AlfaSql("ALFA_SHORTCUT_FOLDER", "NAME,DESCRIPTION,PROFILE", "NAME")
              {
                Where = "USER CONTAINS '" + userRef + "'"
              };

              ds = Cntx.GetDataSet(sql);

              // remove rows that exist in selection list so we accept only new rows
              var selection = anObject.GetSelection();

              for (var i = 0; i < selection.Count; i++)
              {
                ds.RemoveRow(selection[i]);
              }

              break;

            }
          case "AddBookmarks":
            {
              // Get all bookmarks of the current user

              var sql = new AlfaSql("ALFA_SHORTCUT", "NAME,DESCRIPTION,PROFILE", "NAME")
              {
                Where = "(AND TYPE like '" + "Bookmark" + "' USER CONTAINS '" + userRef + "')"
              };

              ds = Cntx.GetDataSet(sql);

              // remove rows that exist in selection list so we accept only new rows
              var selection = anObject.GetSelection();

              for (var i = 0; i < selection.Count; i++)
              {
                ds.RemoveRow(selection[i]);
              }

              break;
            }
          default:
            {
              break;
            }
        }

        // An empty candidate list is reported as an error instead of opening an empty selector.
        if (ds.Count == 0)
        {
          throw new AlfaSolutionException(SolTr.Translate("There are no objects to add."));
        }


        anInfo.SelectorInfo.DataSet = ds;
        anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Handles a drag-and-drop in the tree in three stages. It first checks ownership, target type,
    /// folder depth and loops, then moves the in-memory row and updates BELONGSTO in one
    /// transaction, and finally saves the full traversal order for the user. Failed checks throw
    /// outside the try and propagate.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
    public void OnMoveItem(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      var arg = (AlfaActionDropInfo)anInfo.Argument;
      var rowIdToInsertAfter = arg.RowIDToInsertAfter;
      var rowIdToMove = arg.RowIDToMove;

      var ds = anObject.DataSet;

      if (ds == null || ds.Count == 0)
        return;

      var rowToMove = ds.FindRowByRowID(rowIdToMove);
      // A row ID of -1 to insert after means "insert at the top of the root level", so no row is
      // looked up.
      var rowToInsertAfter = rowIdToInsertAfter != -1 ? ds.FindRowByRowID(rowIdToInsertAfter) : null;

      if (rowToMove == null || (rowIdToInsertAfter != -1 && rowToInsertAfter == null))
        return;

      var rowProvider = new RowIConvenienceDataProvider(ds, Cntx, _iconNameProvider);

      // A row the user doesn't own may only be reordered among its current siblings. Its target
      // parent must equal its current parent: the drop row when dropped inside, otherwise that
      // row's parent, or root for -1.
      if (!rowProvider.BelongsToMe(rowToMove) && rowToMove.Parent != (arg.IsDroppedInside ? rowToInsertAfter : rowToInsertAfter?.Parent))
        return;

      AlfaDataSetRow newParentRow = null;
      if (arg.IsDroppedInside)
      {
        if (rowToInsertAfter != null)
        {
          // Dropping inside is allowed only onto a folder.
          if (rowToInsertAfter.Reference.ClassId != _appFolderClassID)
            throw new AlfaSolutionException(SolTr.Translate("The object cannot be moved to the bookmark."));

          if (rowToMove.Reference.ClassId == _appFolderClassID)
          {
            var ancestor = rowToInsertAfter;
            // Example with a limit of 3: dropping folder F inside T, whose parent is a root
            // folder, counts T and its parent, leaving 1. The second loop then reaches 0 on F's
            // own level and throws. Dropping F inside a root folder leaves 2, so F is accepted
            // only if it has no sub-folders.
            int maximumAllowedSubfoldersDepths = AppBookMark.MaximumAllowedSubfoldersDepths;

            do //Moving row beyond the maximum folder depth is forbidden
            {
              maximumAllowedSubfoldersDepths--;
              ancestor = ancestor.Parent;
            } while (maximumAllowedSubfoldersDepths > 0 && ancestor != null);

            var queue = new[] { rowToMove };
            do // Checking if dragged row has children of forbidden level
            {
              maximumAllowedSubfoldersDepths--;
              if (maximumAllowedSubfoldersDepths <= 0)
                throw new AlfaSolutionException(SolTr.Translate("The folder cannot be moved in this folder."));

              // Each pass replaces the queue with the folder children of the current level.
              // Bookmark children are ignored, and a null Rows counts as no children.
              queue = queue.SelectMany(rw => rw.Rows?.Where(row => row.Reference.ClassId == _appFolderClassID) ?? []).ToArray();
            }
            while (queue.Length != 0);
          }


        }

        newParentRow = rowToInsertAfter;
      }
      else
      {
        // A drop between rows takes the parent of the row it lands after, which is null at root
        // level.
        newParentRow = rowToInsertAfter?.Parent;
      }

      // A folder may not be placed under itself or its own descendant. The walk starts at the
      // new parent itself, so a drop directly onto itself is caught by this loop as well.
      if (newParentRow != null && rowToMove.Reference.ClassId == _appFolderClassID)
      {
        //Check for circular references
        var previousRowKey = rowToMove.Reference;
        // Example: moving folder A into its grandchild C walks C, then B, then A, and throws on
        // reaching A.
        var nextRow = newParentRow;

        while (nextRow != null)
        {
          if (nextRow.Reference.Equals(previousRowKey))
            throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the hierarchy."));


          nextRow = nextRow.Parent;
        }
      }

      // All rows are collapsed before the restructuring; at the end, only the path down to the
      // moved row is expanded again.
      ds.CollapseAllRows();

      // EndTransaction receives ok, which becomes true only after every step in the try has
      // succeeded.
      Cntx.StartTransaction();
      var ok = false;
      try
      {
        if (rowToMove.Parent != null)
        {
          var rowToMoveOldParent = rowToMove.Parent;
          rowToMoveOldParent.Rows.Remove(rowToMove);
          // The old parent's HasChildren flag is refreshed so an emptied folder no longer shows as
          // having children.
          rowToMoveOldParent.HasChildren = rowToMoveOldParent.Rows.Count > 0;
        }
        else
          ds.Rows.Remove(rowToMove);

        if (rowIdToInsertAfter == -1)
        {
          ds.Rows.Insert(0, rowToMove);

          // The former parent is read before Parent is cleared, so that its stored BELONGSTO link
          // can be removed.
          var oldParentRow = rowToMove.Parent;
          rowToMove.Parent = null;
          if (oldParentRow != null)
            Cntx.RemoveRelation(rowToMove.Reference, BELONGSTO_PROP_NAME, oldParentRow.Reference);
        }
        else
        {
          if (arg.IsDroppedInside)
          {
            rowToInsertAfter.AddRow(rowToMove);
            Cntx.AddRelation(rowToMove.Reference, BELONGSTO_PROP_NAME, rowToInsertAfter.Reference);
          }
          else
          {
            var parentOfInsertedRow = rowToInsertAfter.Parent;

            if (parentOfInsertedRow == null)
            {
              // Parent is only reassigned further down, so here it still names the former folder
              // whose link is removed on a move to root.
              if (rowToMove.Parent != null)
                Cntx.RemoveRelation(rowToMove.Reference, BELONGSTO_PROP_NAME, rowToMove.Parent.Reference);
            }
            else
              Cntx.AddRelation(rowToMove.Reference, BELONGSTO_PROP_NAME, parentOfInsertedRow.Reference);

            var rows = parentOfInsertedRow != null ? parentOfInsertedRow.Rows : ds.Rows;
            // The moved row was already removed, so the index is taken in the list without it.
            // Example: root rows [X, A, B] with X moved after A become [A, B] after removal.
            // IndexOf(A) is 0, so X is inserted at 1, giving [A, X, B].
            var newPosition = rows.IndexOf(rowToInsertAfter) + 1;

            rowToMove.Parent = parentOfInsertedRow;
            rows.Insert(newPosition, rowToMove);
          }
        }

        // Recomputes the moved row's level now that its parent has changed.
        rowToMove.SetRowLevel();

        ok = true;
      }
      catch (Exception e)
      {
        // Errors inside the transaction are reported here and leave ok false.
        anObject.ErrorState.Set(e, AppError.Error);
      }
      finally
      {
        Cntx.EndTransaction(ok);
      }

      if (!ok)
      {
        // On failure, the whole area is rescanned, because the in-memory rows may already have
        // been moved.
        anInfo.AreaToRescan = AlfaActionInfo.AreaToRescanType.WholeContentArea;
        return;
      }

      // The order is saved only when the transaction above succeeded, and it is read from the in-memory
      // tree in traversal order.
      var newOrder = ds.TraverseAllRows().Select(row => row.Reference).ToArray();
      // A reference appearing twice in the tree stops the save. This throw sits outside the try
      // and propagates to the caller.
      if(newOrder.Length != newOrder.ToHashSet().Count)
      {
        throw new InvalidOperationException("Duplicated rows in the bookmarks data set detected.");
      }
      // The order saved here is every row reference, in traversal order.
      Cntx.ModelSource.UserManager.SaveUserBookmarksOrder(Cntx.GetCurrentUser(), newOrder);
      ds.ExpandRowToReference(rowToMove.Reference);
      anInfo.AreaToRescan = AlfaActionInfo.AreaToRescanType.WholeContentArea;
    }

    /// <summary>
    /// Enables or disables the create-sub-folder button when exactly one folder is selected and its
    /// row is found. Any other selection leaves the button as it was.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnSelectionCommited")]
    public void OnSelectionCommited(AlfaPresentationDataSet anObject)
    {
      var ds = anObject.DataSet;
      if (AlfaDataSet.IsNullOrEmpty(ds))
        return;

      var selection = ds.Selection;
      if (selection.Count != 1)
        return;

      var createSubFolderButton = anObject.FindButtonByName(AppBookMark.CreateNewSubFolder);
      if (createSubFolderButton == null) return;

      var selectedRef = selection[0];
      if (selectedRef.ClassId != _appFolderClassID) return;

      var selectedRow = ds.FindRowsByReference(selectedRef).FirstOrDefault();
      if (selectedRow == null) return;

      createSubFolderButton.Enabled = CanCreateSubfolder(selectedRow);
    }

    /// <summary>
    /// Walks up from the row, counting the row itself and each ancestor against
    /// MaximumAllowedSubfoldersDepths. A sub-folder is allowed only if the chain ends before the
    /// count runs out. Example with a limit of 3: a root folder or a second-level folder gives
    /// true, while a third-level folder uses all three counts and gives false.
    /// </summary>
    private bool CanCreateSubfolder(AlfaDataSetRow rowToExamine)
    {
      var noOfSubfoldersDepth = AppBookMark.MaximumAllowedSubfoldersDepths;

      while (noOfSubfoldersDepth > 0)
      {
        if (rowToExamine == null) return true;
        noOfSubfoldersDepth--;
        rowToExamine = rowToExamine.Parent;
      }

      return false;
    }
  }
}
