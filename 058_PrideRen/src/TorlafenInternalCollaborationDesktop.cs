/*
 * Shows one collaboration topic as a desktop of posts. GetObjectData drives loading: it gathers
 * the topics tied to the current object, then CreateCurrentInfo reads the topic row into curInfo,
 * and CreateDataSet, which needs curInfo already set, loads the posts, their authors' names and
 * pictures, and the bookmarks and documents linked to each post. The toolbar is rebuilt after
 * every load because its buttons depend on curInfo. The Add and Remove button events only stage
 * bookmarks, documents and users in the tmp lists. CreateNewPost writes a post, links the staged
 * items in one in-memory transaction, clears the staging and reloads.
 */
using QuanoLix;
using AlfaCore;
using MibeNor;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Xml;

namespace PrideRen
{
  public class AlfaInternalCollaborationDesktop : AlfaCollaborationDesktop
  {
    /// <summary>
    /// Binds only the model source, with no view or control, then runs the shared setup.
    /// </summary>
    public AlfaInternalCollaborationDesktop(AlfaModelSource aMS)
    {
      ms = aMS;
      CompleteCreation();
    }

    /// <summary>
    /// Registers itself as the control's presentation object and takes the control's id plus "0" as
    /// its own id; CreateToolBar later gives the root button this id plus "B".
    /// </summary>
    public AlfaInternalCollaborationDesktop(AlfaView aView, AlfaControl aControl)
    {
      view = aView;
      viewMode = AppViewMode.Edit;
      control = aControl;
      parent = aControl;
      ms = view.ModelSource;
      control.PresentationObject = this;
      id = aControl.Id + "0";
      CompleteCreation();
    }

    /// <summary>
    /// True only when a topic is loaded, its status is "Running" in any letter case, and the
    /// current user is its owner or one of its users. A "running" topic that lists the user gives
    /// true; a "Closed" one gives false even for its owner.
    /// </summary>
    public bool IsCollaborationOpen()
    {
      CollaborationInfo curInfo = this.curInfo;

      if (curInfo == null)
        return false;

      if (!curInfo.Status.Equals("Running", StringComparison.InvariantCultureIgnoreCase))
        return false;

      if (curInfo.Owner.Equals(ms.User.Reference) || curInfo.Users.Contains(ms.User.Reference))
        return true;

      return false;
    }

    /// <summary>
    /// Declares four item classes. Only Collaboration items can be edited or deleted, while
    /// persons, documents and bookmarks can only be navigated to, and a double click runs Navigate.
    /// </summary>
    private void CompleteCreation()
    {
      bShowMode = false;
      MultiSelect = false;

      objDef = new AlfaPresentationDef();
      objDef.Name = "CollaborationDesktop";
      objDef.HasToolBar = false;
      objDef.HasExportButton = false;
      objDef.HasNavigateButton = true;

      bHasToolBar = true;
      bHasPreview = false;

      AlfaPresentationItemDef itemDef = new AlfaPresentationItemDef("Collaboration");
      objDef.Items.Add(itemDef);
      itemDef.CanDelete = true;
      itemDef.CanEdit = true;
      itemDef.CanShow = false;
      itemDef.CanNavigate = false;
      itemDef.CanShow = false;

      itemDef = new AlfaPresentationItemDef("Person");
      objDef.Items.Add(itemDef);
      itemDef.CanDelete = false;
      itemDef.CanEdit = false;
      itemDef.CanShow = false;
      itemDef.CanNavigate = true;

      itemDef = new AlfaPresentationItemDef("ALFA_IDOCUMENT");
      objDef.Items.Add(itemDef);
      itemDef.CanDelete = false;
      itemDef.CanEdit = false;
      itemDef.CanShow = false;
      itemDef.CanNavigate = true;

      itemDef = new AlfaPresentationItemDef(AppBookMark.BookmarkClass);
      objDef.Items.Add(itemDef);
      itemDef.CanDelete = false;
      itemDef.CanEdit = false;
      itemDef.CanShow = false;
      itemDef.CanNavigate = true;

      objDef.DoubleClickAction = "Navigate";
    }

    public override void Dispose()
    {
      base.Dispose();
    }

    /// <summary>
    /// Object-based desktops skip the base Init; their topic is chosen through
    /// ReadObjectCollaborations in GetObjectData instead.
    /// </summary>
    public override void Init()
    {
      if (collaborationType != CollaborationType.ObjectBased)
        base.Init();
    }

    public override void Clear()
    {
      base.Clear();
    }

    public override void RescanObject()
    {
      base.RescanObject();
    }

    /// <summary>
    /// Clears and rebuilds every button on each call, so button visibility follows the topic that
    /// is loaded now. New Collaboration appears only for object-based desktops, and Edit only when
    /// the current user owns curInfo.
    /// </summary>
    private void CreateToolBar()
    {
      rootButton.MenuItems.Clear();
      objDef.Buttons.Clear();

      CollaborationInfo curInfo = this.curInfo;

      AlfaButton ab = new AlfaButton();
      ab.Name = "StopCollaboration";
      ab.Caption = Tr.Translate("Stop Collaboration Topic...");
      ab.Operation = ButtonOperation.DesktopCollaboration;
      ab.IsStandard = false;
      ab.ApplyTo = "BaseInstance";
      ab.EditAfterCreate = false;
      ab.Transaction = true;
      objDef.Buttons.Add(ab);

      if (collaborationType == CollaborationType.ObjectBased)
      {
        ab = new AlfaButton();
        ab.Name = "NewObjectCollaboration";
        ab.Caption = Tr.Translate("New Collaboration Topic...");
        ab.Operation = ButtonOperation.Create;
        ab.ClassName = "Collaboration";
        ab.IsStandard = false;
        ab.ApplyTo = "BaseInstance";
        ab.EditAfterCreate = true;
        ab.View = "CLBR_Editor";
        ab.Transaction = true;
        objDef.Buttons.Add(ab);
      }

      if (curInfo != null && curInfo.Owner.Equals(ms.User.Reference))
      {
        ab = new AlfaButton();
        ab.Name = "Edit";
        ab.Caption = Tr.Translate("Edit");
        ab.Hint = Tr.Translate("Edit details of the selected topic...");
        ab.IsStandard = false;
        ab.Operation = ButtonOperation.Edit;
        ab.ApplyTo = "BaseInstance";
        ab.Shortcut = "Ctrl+E";
        ab.View = "CLBR_Editor";
        ab.Transaction = true;
        objDef.Buttons.Add(ab);
      }

      ab = new AlfaButton();
      ab.Name = "AddUser";
      ab.Caption = Tr.Translate("Add User");
      ab.Hint = Tr.Translate("Add user to the topic...");
      ab.IsStandard = false;
      ab.Operation = ButtonOperation.Custom;
      ab.ApplyTo = "BaseInstance";
      ab.ClassName = "Person";
      ab.Transaction = false;
      ab.ObjectSelector = "StandardSelector:PERS_SelectorDef";
      objDef.Buttons.Add(ab);

      ab = new AlfaButton();
      ab.Name = "AddBookmark";
      ab.Caption = Tr.Translate("Add Bookmark");
      ab.Hint = Tr.Translate("Add architecture elements...");
      ab.IsStandard = false;
      ab.Operation = ButtonOperation.Custom;
      ab.ApplyToClass = "Collaboration";
      ab.Transaction = false;
      ab.ClassName = AppBookMark.BookmarkClass;
      ab.ApplyToCategory = "OWNER";
      ab.ApplyTo = "BaseInstance";
      ab.ObjectSelector = "CLBR_BMK_Selector:CLBR_BMK_SelectorDef";
      objDef.Buttons.Add(ab);

      ab = new AlfaButton();
      ab.Name = "AddDocument";
      ab.Caption = Tr.Translate("Add Document");
      ab.Hint = Tr.Translate("Add document...");
      ab.IsStandard = false;
      ab.Operation = ButtonOperation.Custom;
      ab.ApplyToClass = "Collaboration";
      ab.Transaction = false;
      ab.ClassName = "ALFA_IDOCUMENT";
      ab.ApplyToCategory = "OWNER";
      ab.ApplyTo = "BaseInstance";
      objDef.Buttons.Add(ab);

      // Runs after objDef.Buttons is filled, and Export is removed from the root button
      // afterwards.
      CreateButtonsForStandardOperations();
      rootButton.RemoveChildButton("Export");
      rootButton.SetId(id + "B");
      EnableAllButtons(true);
    }

    /// <summary>
    /// Empty override, so no button is added through this hook.
    /// </summary>
    protected override void AddCollaborationButton()
    {
    }

    /// <summary>
    /// The context menu holds at most one entry, the Navigate button, and is empty if the toolbar
    /// has none.
    /// </summary>
    public override AlfaButtonArray GetContextMenu()
    {
      AlfaButtonArray retVal = new AlfaButtonArray();

      AlfaButton btn;

      btn = rootButton.FindButtonByName("Navigate");

      if (btn != null)
        retVal.Add(btn);

      return retVal;
    }

    public void SaveSettings()
    {
    }

    public override void SaveRunTimeSettings()
    {
    }

    public override void RestoreRunTimeSettings()
    {
    }

    /// <summary>
    /// While BlockEventCalls is set, this returns true and reloads nothing. Topic details and posts
    /// reload only when baseReference points to a Collaboration instance; otherwise curInfo and
    /// dataSet keep their earlier values, though the toolbar is still rebuilt.
    /// </summary>
    public override bool GetObjectData()
    {
      if (BlockEventCalls)
        return true;

      objectCollaborations.Clear();

      if (collaborationType == CollaborationType.ObjectBased && !objectRef.IsEmpty)
        ReadObjectCollaborations();

      if (!baseReference.IsEmpty && (ms.FindClassById(baseReference.ClassId).Name == "Collaboration"))
      {
        CreateCurrentInfo();
        CreateDataSet();
      }

      CreateToolBar();
      return true;
    }

    /// <summary>
    /// Navigate is always enabled, whatever the base class decides for it.
    /// </summary>
    public override bool IsButtonEnabled(AlfaButton aBtn)
    {
      if ((aBtn.Name== "Navigate") && 
        aBtn.Operation== ButtonOperation.Navigate)
        return true;

      return base.IsButtonEnabled(aBtn);
    }

    /// <summary>
    /// Loads every topic whose ARTIFACT equals the current object's reference string, with quotes
    /// doubled so the reference stays inside the SQL literal. Sorting affects only
    /// objectCollaborations, so when no topic is chosen yet, baseReference takes the first row in
    /// query order, not the first by name.
    /// </summary>
    public void ReadObjectCollaborations()
    {
      string objectRefStr = objectRef.ToString().Replace("'", "''");
      string sql = $@"SELECT REFSTR REFSTR, NAME NAME FROM COLLABORATION WHERE ARTIFACT = '{objectRefStr}'";
      AlfaDataSet dataSet = ms.GetDataSetSql(sql);

      if (!AlfaDataSet.IsNullOrEmpty(dataSet))
      {
        dataSet.SetRowReferenceFromColumn("REFSTR");

        for (int i = 0; i < dataSet.Count; i++)
          objectCollaborations.Add(dataSet.GetRefImage(i, "NAME"));

        objectCollaborations.SortByImage();

        if (baseReference.IsEmpty)
          baseReference = dataSet[0].Reference;
      }
    }

    /// <summary>
    /// Requires curInfo to be set by CreateCurrentInfo beforehand. dataSet is cleared first, so if
    /// any step throws, dataSet stays null and the error goes to ErrorState.
    /// </summary>
    public void CreateDataSet()
    {
      try
      {
        dataSet = null;

        CollaborationInfo curInfo = this.curInfo;
        string sql = @"SELECT POST.REFSTR REFSTR, POST.POSTUSER AUSER, POST.POSTUSERNAME POSTUSERNAME, POST.CONTENT CONTENT, POST.TAGS TAGS, POST.CREATIONDATE ADATE, USR.FIRSTNAME FIRSTNAME, USR.NAME LASTNAME, USR.USER_NAME USER_NAME
FROM COLLABORATIONPOST POST
LEFT JOIN PERSON USR ON POST.POSTUSER = USR.REFSTR
WHERE POST.COLLABORATION = '{0}'
ORDER BY CREATIONDATE";

        sql = String.Format(sql, curInfo.Reference.ToString().Replace("'", "''"));
        AlfaDataSet workDataSet = ms.GetDataSetSql(sql);
        AlfaRefArray refs = new AlfaRefArray();

        // The owner is registered in usersHash even if they have never posted, so their name and
        // picture are loaded along with the posters'.
        if (!curInfo.Owner.IsEmpty)
        {
          // usersHash keeps its entries across calls. Only references not yet in it go into refs,
          // so people already known are not queried again.
          CollaborationUserInfo userInfo = usersHash[curInfo.Owner] as CollaborationUserInfo;

          if (userInfo == null)
          {
            refs.Add(curInfo.Owner);

            userInfo = new CollaborationUserInfo(curInfo.Owner);

            usersHash[curInfo.Owner] = userInfo;
          }
        }

        // Row references come from REFSTR before that column is dropped, and ADATE and AUSER are
        // renamed to DATE and USER.
        workDataSet.SetRowReferenceFromColumn("REFSTR");
        workDataSet.RemoveColumn("REFSTR");
        workDataSet.RenameColumn("ADATE", "DATE");
        workDataSet.RenameColumn("AUSER", "USER");

        for (int i = 0; i < workDataSet.Count; i++)
        {
          AlfaReference userRef = workDataSet.GetReference(i, "USER");
          CollaborationUserInfo userInfo = usersHash[userRef] as CollaborationUserInfo;

          if (userInfo == null)
          {
            refs.Add(userRef);

            userInfo = new CollaborationUserInfo(userRef);

            usersHash[userRef] = userInfo;
          }

          string firstName = workDataSet.GetString(i, "FIRSTNAME");
          string lastName = workDataSet.GetString(i, "LASTNAME");
          string postUserName = workDataSet.GetString(i, "POSTUSERNAME");

          // First and last name are joined with a space. "Ann" and "Lee" give "Ann Lee", a missing
          // first name gives "Lee", and when both are empty the POSTUSERNAME stored with the post
          // is kept.
          string userName = firstName;

          if (!String.IsNullOrEmpty(lastName))
          {
            if (userName != "")
              userName += " ";

            userName += lastName;
          }

          if (string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(postUserName))
            userName = postUserName;

          workDataSet.PutValue(i, "POSTUSERNAME", userName);
          userInfo.Name = userName;
        }

        // Only users first seen in this call are read from PERSON. Their names are rebuilt from
        // PERSON alone, so this pass overwrites any name taken from the posts.
        if (refs.Count > 0)
        {
          string sqlA = $@"SELECT REFSTR REFSTR, PICTURE PICTURE, FIRSTNAME FIRSTNAME, NAME LASTNAME FROM PERSON WHERE {AlfaSql.GetSQLStatement_IN("REFSTR", refs)}";
          AlfaDataSet dsA = ms.GetDataSetSql(sqlA);

          for (int i = 0; i < dsA.Count; i++)
          {
            AlfaReference userRef = dsA.GetReference(i, "REFSTR");
            CollaborationUserInfo userInfo = usersHash[userRef] as CollaborationUserInfo;

            if (userInfo != null)
            {
              string firstName = dsA.GetString(i, "FIRSTNAME");
              string lastName = dsA.GetString(i, "LASTNAME");

              string userName = firstName;

              if (!String.IsNullOrEmpty(lastName))
              {
                if (userName != "")
                  userName += " ";

                userName += lastName;
              }

              userInfo.Name = userName;

              AlfaBufferValue bufferValue = dsA.GetValue(i, "PICTURE") as AlfaBufferValue;

              // A picture is stored only when PICTURE holds a non-empty buffer, so users without
              // one leave Picture empty.
              if (!AlfaValue.IsNullOrEmpty(bufferValue))
                SaveUserImage(userInfo, bufferValue.Datum);
            }
          }
        }

        // IMAGE gets the temp file name saved for each author, and stays empty for authors without
        // a picture.
        workDataSet.AddColumn("IMAGE", AlfaValueType.Picture, false);

        for (int i = 0; i < workDataSet.Count; i++)
        {
          AlfaReference userRef = workDataSet.GetReference(i, "USER");
          CollaborationUserInfo userInfo = usersHash[userRef] as CollaborationUserInfo;

          if ((userInfo != null) && (!String.IsNullOrEmpty(userInfo.Picture)))
            workDataSet.PutValue(i, "IMAGE", userInfo.Picture);
        }

        dataSet = workDataSet;

        // Bookmarks are rebuilt from scratch on each call. curInfo.Bookmarks collects the
        // bookmarks of every post, ordered by name, while bookmarkHash maps each post reference to
        // its own list, so a bookmark linked from two posts appears twice in curInfo.Bookmarks.
        curInfo.Bookmarks.Clear();
        bookmarkHash.Clear();

        sql = @"SELECT POST.REFSTR POST, BMK.REFSTR REFSTR, BMK.NAME NAME 
FROM COLLABORATIONPOST POST         
INNER JOIN RELATIONS R ON R.FROMREF = POST.REFSTR AND PROPERTY = N'Bookmarks'
INNER JOIN ALFA_SHORTCUT BMK ON BMK.REFSTR = R.TOREF
WHERE POST.COLLABORATION = '{0}'
ORDER BY NAME";

        sql = String.Format(sql, curInfo.Reference.ToString().Replace("'", "''"));
        AlfaDataSet ds = ms.GetDataSetSql(sql);

        if (!AlfaDataSet.IsNullOrEmpty(ds))
        {
          for (int i = 0; i < ds.Count; i++)
          {
            AlfaReference postRef = ds.GetReference(i, "POST");
            AlfaReference bmkRef = ds.GetReference(i, "REFSTR");
            string bmkName = ds.GetString(i, "NAME");
            CollaborationBookmarkInfo bmkInfo = new CollaborationBookmarkInfo(bmkRef, bmkName);

            curInfo.Bookmarks.Add(bmkInfo);

            List<CollaborationBookmarkInfo> bmkList = bookmarkHash[postRef] as List<CollaborationBookmarkInfo>;

            if (bmkList == null)
            {
              bmkList = new List<CollaborationBookmarkInfo>();
              bookmarkHash[postRef] = bmkList;
            }

            bmkList.Add(bmkInfo);
          }
        }

        // Documents are rebuilt the same way, with docsHash mapping each post reference to the
        // documents linked from that post.
        curInfo.Documents.Clear();
        docsHash.Clear();

        sql = @"SELECT POST.REFSTR POST, DOC.REFSTR REFSTR, DOC.NAME NAME 
FROM COLLABORATIONPOST POST         
INNER JOIN RELATIONS R ON R.FROMREF = POST.REFSTR AND PROPERTY = N'Documents'
INNER JOIN ALFA_IDOCUMENT DOC ON DOC.REFSTR = R.TOREF
WHERE POST.COLLABORATION = '{0}'
ORDER BY NAME";

        sql = String.Format(sql, curInfo.Reference.ToString().Replace("'", "''"));
        ds = ms.GetDataSetSql(sql);

        if (!AlfaDataSet.IsNullOrEmpty(ds))
        {
          for (int i = 0; i < ds.Count; i++)
          {
            AlfaReference postRef = ds.GetReference(i, "POST");
            AlfaReference docRef = ds.GetReference(i, "REFSTR");
            string docName = ds.GetString(i, "NAME");
            CollaborationDocInfo docInfo = new CollaborationDocInfo(docRef, docName);

            curInfo.Documents.Add(docInfo);

            List<CollaborationDocInfo> docList = docsHash[postRef] as List<CollaborationDocInfo>;

            if (docList == null)
            {
              docList = new List<CollaborationDocInfo>();
              docsHash[postRef] = docList;
            }

            docList.Add(docInfo);
          }
        }
      }
      catch (Exception E)
      {
        ErrorState.Set(E);
      }
    }

    /// <summary>
    /// Decodes the buffer as a picture and writes its image bytes to a temp file named by a new
    /// GUID plus the image's extension. The path is added to TmpFiles, while Picture gets only the
    /// bare file name. If the write throws, Picture is left unchanged and the stream is still
    /// closed.
    /// </summary>
    protected void SaveUserImage(CollaborationUserInfo aUserInfo, byte[] bytes)
    {
      AlfaBuffer buf = new AlfaBuffer(bytes);
      AlfaPicValue pv = new AlfaPicValue();

      pv.GetFromBuffer(buf);

      AlfaImage img = pv.Datum;

      string fileName = AlfaGuid.New() + img.GetFileExtension();

      string fullFileName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, fileName);

      FileInfo file = new FileInfo(fullFileName);
      FileStream fs = null;

      try
      {
        fs = file.Create();
        fs.Write(img.Bytes, 0, img.Bytes.Length);
        fs.Flush();

        TmpFiles.Add(fullFileName);
        aUserInfo.Picture = fileName;
      }
      finally
      {
        if (fs != null)
          fs.Close();
      }
    }

    /// <summary>
    /// curInfo is set to null first, so an empty baseReference or a missing row leaves no topic
    /// loaded. The LEFT JOIN returns one row per linked user, or a single row with an empty PRSREF
    /// when there are none. Scalar fields come from row 0, users from every row.
    /// </summary>
    public void CreateCurrentInfo()
    {
      curInfo = null;

      if (baseReference.IsEmpty)
        return;

      string sql = @"SELECT CLBR.REFSTR REFSTR, CLBR.NAME NAME, CLBR.STATUS STATUS, CLBR.PARENT PARENT, CLBR.OWNER OWNER, CLBR.DESCRIPTION DESCRIPTION, CLBR.TAGS TAGS, CLBR.OBJBMK BMK, CLBR.MANDATEMASK MANDATEMASK, PRS.REFSTR PRSREF
FROM COLLABORATION CLBR
LEFT JOIN RELATIONS R1 ON R1.FROMREF = CLBR.REFSTR AND R1.PROPERTY = N'Users'
LEFT JOIN PERSON PRS ON R1.TOREF = PRS.REFSTR
WHERE CLBR.REFSTR = '{0}'";

      sql = string.Format(sql, baseReference.ToString().Replace("'", "''"));
      AlfaDataSet ds = ms.GetDataSetSql(sql);

      if (AlfaDataSet.IsNullOrEmpty(ds))
        return;

      string name = ds.GetString(0, "NAME");
      curInfo = new CollaborationInfo(baseReference, name);
      curInfo.Owner = ds.GetReference(0, "OWNER");
      curInfo.Description = ds.GetString(0, "DESCRIPTION");
      curInfo.Status = ds.GetString(0, "STATUS");
      string bookmarkStr = ds.GetString(0, "BMK");

      if (!String.IsNullOrEmpty(bookmarkStr))
      {
        AppBookMark bmk = new AppBookMark();

        // Bookmark XML that cannot be read is logged, and the topic still loads, only without an
        // ObjectBookmark.
        try
        {
          bmk.ReadXml(ms, bookmarkStr);
          bmk.Caption = name;
          curInfo.ObjectBookmark = bmk;
        }
        catch (Exception E)
        {
          LogHelper.WriteDebug(LogSubjects.Exception, E.Message, E);
        }
      }

      string tags = ds.GetString(0, "TAGS");

      if (!String.IsNullOrEmpty(tags))
        curInfo.Tags.Set(CollaborationInfo.DecodeTags(tags));

      for (int i = 0; i < ds.Count; i++)
      {
        AlfaReference prsRef = ds.GetReference(i, "PRSREF");

        if (!prsRef.IsEmpty)
          curInfo.Users.Adjoin(prsRef);
      }
    }

    /// <summary>
    /// Does nothing until CreateDataSet has produced a dataSet.
    /// </summary>
    public void SelectItem(AlfaReference aRef, bool bFlag, bool bClearSelect)
    {
      if (bClearSelect && dataSet != null)
        dataSet.ClearSelect();

      if (dataSet != null)
        dataSet.Select(aRef, bFlag);
    }

    /// <summary>
    /// Navigation uses only the first selected reference and is ignored when none is selected.
    /// Completing a new object collaboration runs after either branch, once the event has been
    /// preprocessed.
    /// </summary>
    public override void PreprocessEvent(PresentationEvent e)
    {
      if (e.SubType == ButtonOperation.Navigate)
      {
        if (e.Refs.Count == 0)
          return;

        e.ActionInfo.Reference = e.Refs[0];
        PreprocessNavigationEvent(e.ActionInfo);
      }
      else
        base.PreprocessEvent(e);

      if (e.ActionInfo.Name == "NewObjectCollaboration")
        CompleteObjectCollaborationCreation(e);
    }

    /// <summary>
    /// The Add cases only stage items in the tmp lists and store nothing until CreateNewPost runs.
    /// Entries already staged are removed from the incoming array itself, and then names are
    /// fetched for the rest. Remove cases drop a reference from staging.
    /// </summary>
    public override void ExecuteEvent(PresentationEvent e)
    {
      AlfaActionInfo ai = e.ActionInfo;
      CollaborationInfo curInfo = this.curInfo;

      switch (ai.Name)
      {
        case "AddBookmark":
          {
            AlfaRefArray arr = ai.Tag as AlfaRefArray;

            for (int i = arr.Count - 1; i >= 0; i--)
            {
              if (tmpBookmarks.Contains(arr[i]))
                arr.RemoveAt(i);
            }

            if (arr.Count == 0)
              return;

            string sql = $@"SELECT REFSTR REFSTR,NAME NAME FROM ALFA_SHORTCUT WHERE {AlfaSql.GetSQLStatement_IN("REFSTR", arr)}";
            AlfaDataSet dataSet = ms.GetDataSetSql(sql);

            for (int i = 0; i < dataSet.Count; i++)
              tmpBookmarks.Adjoin(new AlfaRefImage(dataSet.GetReference(i, "REFSTR"), dataSet.GetString(i, "NAME")));

            return;
          }

        case "AddDocument":
          {
            AlfaRefArray arr = ai.Tag as AlfaRefArray;

            for (int i = arr.Count - 1; i >= 0; i--)
            {
              if (tmpDocs.Contains(arr[i]))
                arr.RemoveAt(i);
            }

            if (arr.Count == 0)
              return;

            string sql = $@"SELECT REFSTR REFSTR,NAME NAME FROM ALFA_IDOCUMENT WHERE {AlfaSql.GetSQLStatement_IN("REFSTR", arr)}";
            AlfaDataSet dataSet = ms.GetDataSetSql(sql);

            for (int i = 0; i < dataSet.Count; i++)
              tmpDocs.Adjoin(new AlfaRefImage(dataSet.GetReference(i, "REFSTR"), dataSet.GetString(i, "NAME")));

            return;
          }

        case "AddUser":
          {
            AlfaRefArray arr = ai.Tag as AlfaRefArray;

            for (int i = arr.Count - 1; i >= 0; i--)
            {
              // Users already in usersHash, which holds the owner and every post author seen so
              // far, are skipped along with the users already staged.
              if (usersHash.Contains(arr[i]) || tmpUsers.Contains(arr[i]))
                arr.RemoveAt(i);
            }

            if (arr.Count == 0)
              return;

            string sql = $@"SELECT REFSTR REFSTR,FIRSTNAME FNAME, NAME NAME FROM PERSON WHERE {AlfaSql.GetSQLStatement_IN("REFSTR", arr)}";
            AlfaDataSet dataSet = ms.GetDataSetSql(sql);
            // First name and last name are joined into NAME with a space, giving the text shown
            // for the staged user.
            dataSet.JoinColumns("FNAME,NAME", "NAME", " ");

            for (int i = 0; i < dataSet.Count; i++)
              tmpUsers.Adjoin(new AlfaRefImage(dataSet.GetReference(i, "REFSTR"), dataSet.GetString(i, "NAME")));

            return;
          }

        case "RemoveBookmark":
          {
            tmpBookmarks.Remove(ai.Reference);
            return;
          }

        case "RemoveDocument":
          {
            tmpDocs.Remove(ai.Reference);
            return;
          }

        case "RemoveUser":
          {
            tmpUsers.Remove(ai.Reference);
            return;
          }

        default:
          {
            base.ExecuteEvent(e);
            break;
          }
      }
    }

    /// <summary>
    /// After a successful edit, the edited instance becomes the base reference.
    /// </summary>
    public override void ExecuteAfterEditEvent(PresentationEvent e, bool bRes)
    {
      base.ExecuteAfterEditEvent(e, bRes);

      if (bRes)
        baseReference = e.ActionInfo.Reference;
    }

    /// <summary>
    /// Reloads only when the reference actually changes, so setting the same topic again does no
    /// work.
    /// </summary>
    public override void SetCollaboration(AlfaReference aRef)
    {
      if (!baseReference.Equals(aRef))
      {
        baseReference = aRef;
        GetObjectData();
      }
    }

    /// <summary>
    /// Fills a newly created topic with the current user as owner and the object's reference string
    /// as its Artifact, which is the value ReadObjectCollaborations searches on. The status is set
    /// to "Running", so IsCollaborationOpen holds for the creator. Name and ObjectBookmark come
    /// from the express-view bookmark when the application supplies one.
    /// </summary>
    protected void CompleteObjectCollaborationCreation(PresentationEvent ev)
    {
      AlfaInstance inst = ev.ActionInfo.Instance;

      if (inst == null)
        return;

      if (Application == null)
        return;

      AppBookMark bmk = Application.CreateExpressViewBookmark();

      inst.PutValue("Owner", ms.User.Reference);
      inst.PutValue("Artifact", objectRef.ToString());
      inst.PutValue("Status", "Running");

      if (bmk != null)
      {
        inst.PutValue("Name", bmk.Caption);
        inst.PutValue("ObjectBookmark", bmk.WriteXml());
      }
    }

    /// <summary>
    /// Reads the text from the first msg element's txt child. A missing msg element or
    /// CollaborationPost class gives false, while empty text gives true without saving anything.
    /// </summary>
    public override bool CreateNewPost(PresentationEvent ev)
    {
      XmlElement msgNode = ev.XmlDocument.GetElementsByTagName("msg")[0] as XmlElement;

      if (msgNode == null)
        return false;

      string messageStr = (msgNode.GetElementsByTagName("txt")[0] as XmlElement).InnerText.Trim();

      if (String.IsNullOrEmpty(messageStr))
        return true;

      CollaborationInfo curInfo = this.curInfo;
      AlfaClass cpc = ms.FindClassByName("CollaborationPost");

      if (cpc == null)
        return false;

      // The transaction is ended with bRes, so an exception before bRes is set ends it with false
      // and then propagates, which skips the reload.
      ms.StartInMemoryTransaction();

      bool bRes = false;

      try
      {
        AlfaInstance inst = ms.CreateInstance(cpc);

        inst.PutValue("Collaboration", curInfo.Reference);
        inst.PutValue("PostUser", ms.User.Reference);
        inst.PutValue("PostUserName", ms.User.PersonFullName);
        inst.PutValue("CreationDate", DateTime.Now);
        inst.PutValue("Content", messageStr);

        for (int i = 0; i < tmpBookmarks.Count; i++)
        {
          AlfaRefImage item = tmpBookmarks[i];
          ms.AddRelation(inst.Reference, "Bookmarks", item.Reference);
        }

        tmpBookmarks.Clear();

        for (int i = 0; i < tmpDocs.Count; i++)
        {
          AlfaRefImage item = tmpDocs[i];
          ms.AddRelation(inst.Reference, "Documents", item.Reference);
        }

        tmpDocs.Clear();

        // Staged users are related to the topic itself, not to the post, and so become members of
        // the collaboration.
        for (int i = 0; i < tmpUsers.Count; i++)
        {
          AlfaRefImage item = tmpUsers[i];
          ms.AddRelation(curInfo.Reference, "Users", item.Reference);
        }

        tmpUsers.Clear();

        bRes = true;
      }
      finally
      {
        ms.EndInMemoryTransaction(bRes);
      }

      // Reloads so the new post, its links and the new users show at once.
      GetObjectData();

      return bRes;
    }
  }
}
