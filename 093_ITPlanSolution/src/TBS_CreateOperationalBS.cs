/*
 * Four editor handlers bound by attributes to view events (enter, control data, presentation data,
 * button click, exit), each keeping state in instance fields between those events. The first shows
 * and regenerates a user's API hash. It keeps regenerated users in a list so their new hash is
 * shown afterwards. The second lists view schemes with a caption and description per view, caching
 * one dataset per view key and writing changed rows back as view customizations on a confirmed
 * exit. The third hands a dataset from the view globals to the presentation, and the last analyses
 * and creates operational business supports from loaded applications and business supports.
 */
using ITPlanSolution;
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class RestAPIToken_EditorHandler : AlfaExecutable
  {
    /// <summary>
    /// Users whose hash was generated by this handler instance; OnGetApiHash shows the hash held
    /// here instead of the one just read.
    /// </summary>
    System.Collections.Generic.List<AlfaUser> usersChanged = new System.Collections.Generic.List<AlfaUser>();
    public RestAPIToken_EditorHandler()
    {

    }

    /// <summary>
    /// Matches on the Reference string rather than the object, so a freshly read AlfaUser for the
    /// same user is found although it is a different instance; returns the list index, or -1 when
    /// nothing matches.
    /// </summary>
    private int isUserInList(AlfaUser aUser)
    {

      if (usersChanged == null)
      {
        return -1;
      }

      for (int i = 0; i < usersChanged.Count; i++)
      {
        if (usersChanged[i].Reference.ToString() == aUser.Reference.ToString())
        {
          return i;
        }
      }
      return -1;
    }
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetApiHash(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // The chosen user name is held in the base reference's "String" property, which OnGetUsers
        // fills with the logged-in user.
        string aRef = Cntx.GetStrValue(aView.BaseReference, "String");

        AlfaUser user = null;
        if (!string.IsNullOrEmpty(aRef))
        {
          user = Cntx.ModelSource.UserManager.ReadUser(aRef);
        }
        if (user == null)
        {
          // Clearing the control keeps a hash from an earlier user from staying visible when no
          // user is chosen or found.
          aCtrl.Data = null;
          return;
        }

        var usererInList = isUserInList(user);
        if (usererInList > -1)
        {
          // Replaces the value just read with the hash generated in this handler, so the newest
          // hash is the one displayed.
          user.ApiHash = usersChanged[usererInList].ApiHash;
        }

        aCtrl.Data = user.ApiHash;
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetUsers(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaSql usersSql = new AlfaSql(AlfaUser.AlfaClass, "USER_NAME", "USER_NAME");
        AlfaDataSet ds = Cntx.ModelSource.GetDataSet(usersSql);

        // Adds a row at position 0, so the list starts with a leading entry before the sorted user
        // names.
        ds.InsertRow(0);

        string user = Cntx.ModelSource.User.Name;
        AlfaDataSetRow row = ds.FindRowByValue("USER_NAME", user);
        if (row != null)
        {
          row.IsSelected = true;
          // Preselects the logged-in user and stores the name where OnGetApiHash and OnGenerate
          // read it, so both work before any manual choice.
          Cntx.PutValue(aView.BaseReference, "String", user);
        }
        aCtrl.DataSet = ds;
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnButtonClick")]
    public void OnGenerate(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        string aRef = Cntx.GetStrValue(aView.BaseReference, "String");

        AlfaUser user = Cntx.ModelSource.UserManager.ReadUser(aRef);

        // The exception is turned into the view's error state by the catch below, so nothing is
        // generated or saved.
        if (user == null)
        {
          throw new AlfaSolutionException(SolTr.Translate("User not found"));
        }

        // The key input joins ID, e-mail, name and first name with underscores; for ID 7, "a@b",
        // "jo" and "Jo" it is "7_a@b_jo_Jo".
        var apiHash = AlfaTokenGenerator.GetSecretKey(user.ID + "_" + user.EMail + "_" + user.Name + "_" + user.PersonFirstName);

        // An entry equal to this user is removed before the add, so the list holds one entry for
        // it carrying the new hash.
        if (usersChanged.Contains(user))
        {
          usersChanged.Remove(user);
        }

        user.ApiHash = apiHash;
        usersChanged.Add(user);

        // The user is saved right away.
        Cntx.ModelSource.UserManager.SaveUser(user, null, false, false);

        // The parameter is reused to reach the "txtToken" control, so the new hash appears without
        // reloading the view.
        aCtrl = aView.FindControl("txtToken");
        if (aCtrl != null)
        {
          aCtrl.Data = apiHash;
        }
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }
  }

  [AlfaClass("EditorHandler")]
  public class ViewConfigEditorHandler : AlfaExecutable
  {
    /// <summary>
    /// Set by OnEnterView; OnGetDataSet and OnExitView read its Name and Type and depend on
    /// entering having set it.
    /// </summary>
    AlfaViewDef viewDef;
    /// <summary>
    /// One dataset per key (view name, or "view:class"), kept across class switches so edits under
    /// several classes stay until exit.
    /// </summary>
    System.Collections.Generic.Dictionary<string, AlfaDataSet> datasets =
      new System.Collections.Generic.Dictionary<string, AlfaDataSet>();

    public ViewConfigEditorHandler()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {

      try
      {
        string scheme = Cntx.GetStrValue(aView.BaseReference, "String");

        // The value is either a graphic view name or "selector|class"; "Sel|Person" resolves
        // through selector Sel's class entry Person, while a value without '|' goes to
        // GetGraphicViewDef.
        AlfaStrArray analyseSchems = new AlfaStrArray(scheme, '|');
        if (analyseSchems.Count > 1)
        {
          AlfaSelectorDef selector = Cntx.ModelSource.ViewManager.GetSelectorDef(analyseSchems[0]);
          if (selector == null)
          {
            throw new AlfaSolutionException(string.Format(SolTr.Translate("Selector '{0}' not found"), analyseSchems[0]));
          }

          AlfaSelectorClassEntry classEntry = selector.ClassEntries.FindByClassName(analyseSchems[1]);
          if (classEntry == null)
          {
            throw new AlfaSolutionException(string.Format(SolTr.Translate("Class Entry '{0}' not found"), analyseSchems[1]));
          }

          viewDef = classEntry.ViewDef;
        }
        else
        {
          viewDef = Cntx.ModelSource.ViewManager.GetGraphicViewDef(scheme);
        }
        // Both branches can end with no view definition, so one check after them covers each.
        if (viewDef == null)
        {
          throw new AlfaSolutionException(string.Format(SolTr.Translate("View '{0}' not found"), scheme));
        }
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
    {

      try
      {
        AlfaStrArray classes = Cntx.ModelSource.GetAllClassNames(true, !Cntx.ModelSource.ExpandManager.IsDeveloper);
        classes.Sort();
        // The placeholder sits at index 0 and is preselected; OnGetDataSet treats index 0 as no
        // class chosen.
        classes.Insert(0, Tr.Translate("<CLASS INDEPENDENT>"));
        AlfaDataSet classDs = Cntx.CreateStringDataSet(classes, false, false, false);

        classDs[0].IsSelected = true;
        aCtrl.DataSet = classDs;

      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public virtual void OnGetDataSet(AlfaPresentationDataSet anObject)
    {

      try
      {
        string key = viewDef.Name;

        AlfaDataSet classDs = anObject.View.GetControlDataSet("cmbClasses");
        // For view "Orders" with "Person" selected at index 3 the key becomes "Orders:Person";
        // with index 0 it stays "Orders".
        if ((classDs != null) && (classDs.SelectedIndexes.Count > 0) && (classDs.SelectedIndexes[0] > 0))
        {
          key += ":" + classDs.GetString(classDs.SelectedIndexes[0], "Name", false);
        }

        AlfaDataSet ds;
        if (!datasets.ContainsKey(key))
        {
          ds = new AlfaDataSet();
          ds.AddColumn("Name", AlfaValueType.String, true);
          ds.AddColumn("Caption", AlfaValueType.String, true);
          ds.AddColumn("Description", AlfaValueType.String, true);
          ds.Info = new AlfaDataSetInfo();
          ds.Info.CreateColInfo(Tr.Translate("View Scheme"), ds.GetColIndex("Name"));
          ds.Info.CreateColInfo(Tr.Translate("Caption"), ds.GetColIndex("Caption")).ReadOnly = false;
          ds.Info.CreateColInfo(Tr.Translate("Description"), ds.GetColIndex("Description")).ReadOnly = false;
          datasets[key] = ds;
        }
        else
        {
          // Returning the cached dataset keeps edits made before the user switched to another
          // class.
          ds = datasets[key];
          anObject.DataSet = ds;
          return;
        }

        // Rows are appended only when the dataset has just been created; a cached dataset is
        // shown as it is.
        for (int i = 0; i < this.Cntx.ModelSource.ViewManager.ViewSchemes.Count; i++)
        {
          AlfaViewScheme scheme = this.Cntx.ModelSource.ViewManager.ViewSchemes[i];

          //conditions for getting the list of view schemas
          if (!Cntx.ModelSource.ExpandManager.IsDeveloper && scheme.IsPrivate)
            continue;

          AlfaViewCstm viewCstm = scheme.GetViewCustomization(key, viewDef.Type, true);
          AlfaDataSetRow r = ds.AddEmptyRow();
          r.Values[ds.GetColIndex("Name")].Set(scheme.Name);
          // The scheme is kept on the row so OnExitView can write back to it without finding it
          // again by name.
          r.Tag = scheme;
          if (viewCstm != null)
          {
            r.Values[ds.GetColIndex("Caption")].Set(viewCstm.Caption);
            r.Values[ds.GetColIndex("Description")].Set(viewCstm.Comment);
          }
        }

        anObject.DataSet = ds;

      }
      catch (Exception exc)
      {
        anObject.View.ErrorState.Set(exc, AppError.Error);
      }
    }


    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      // A cancelled exit writes nothing back; the cached edits are dropped with the handler.
      if (!bRes)
        return;

      try
      {
        //saving all changed values
        foreach (string key in datasets.Keys)
        {
          AlfaDataSet ds = datasets[key];
          for (int i = 0; i < ds.Count; i++)
          {
            // Only rows marked Changed are written, so unchanged schemes are not marked as
            // modified.
            if (ds[i].Changed)
            {
              AlfaViewScheme scheme = (AlfaViewScheme)ds[i].Tag;
              AlfaViewCstm viewCstm = scheme.GetViewCustomization(key, viewDef.Type, true);
              if (viewCstm == null)
              {
                // A customization is created for this key and view type only when the scheme has
                // none yet.
                viewCstm = new AlfaViewCstm(key, viewDef.Type, false);
                scheme.Items.Add(viewCstm);
              }

              viewCstm.Caption = ds.GetString(i, "Caption");
              viewCstm.Comment = ds.GetString(i, "Description");

              // A customization that is empty after the edit is taken out of the scheme rather
              // than kept.
              if (viewCstm.IsEmpty())
              {
                scheme.Items.Remove(viewCstm);
              }

              // Each changed row marks its scheme as changed.
              Cntx.ModelSource.ViewManager.ChangeObject(scheme);
              Cntx.ModelSource.ExpandManager.SetChanges(true);
            }

          }
        }

      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

  }

  [AlfaClass("EditorHandler")]
  public class SYS_DataSet_EditorHandler : AlfaExecutable
  {
    /// <summary>
    /// Dataset read once from the view global "SYS_DataSet" on entering and given unchanged to the
    /// presentation.
    /// </summary>
    AlfaDataSet ds;
    public SYS_DataSet_EditorHandler()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {

      try
      {
        // A value of another type makes the cast throw, which the catch records as the view's
        // error state.
        ds = (AlfaDataSet)aView.Globals["SYS_DataSet"];
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetDataSet(AlfaPresentationDataSet anObject)
    {

      try
      {
        anObject.DataSet = ds;
      }
      catch (Exception exc)
      {
        anObject.ErrorState.Set(exc, AppError.Error);
      }
    }


  }



  [AlfaClass("EditorHandler")]
  public class TBS_CreateOperationalBS : AlfaExecutable
  {
    /// <summary>
    /// Map taken from the view global "ITMap"; its axis objects decide which business supports are
    /// kept and how they are named.
    /// </summary>
    protected ITMasterMap map;
    /// <summary>
    /// Business support rows with XName and YName; control rows at index i stand for dsBS row i, so
    /// selected indexes are used directly on it.
    /// </summary>
    protected AlfaDataSet dsBS;
    /// <summary>
    /// Rows offered as applications; the "cmbApp" control rows follow the same index order.
    /// </summary>
    protected AlfaDataSet dsApp;

    public TBS_CreateOperationalBS()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        map = (ITMasterMap)aView.Globals["ITMap"];
        if (map == null)
          throw new AlfaSolutionException(SolTr.Translate("The global variable ITMap cannot be found."));

        // Both source datasets are loaded before any control data handler runs, since those
        // handlers index into them.
        PrepeareEditor(aView);

        var objRef = Cntx.GetRefValue(aView.BaseReference, "Object");
        var className = Cntx.GetClassName(objRef);

        // Only for ICTObject and SystemBuildingBlock can the application be chosen; for other
        // classes the list is still filled but disabled.
        if ((className != "ICTObject") && (className != "SystemBuildingBlock"))
        {
          IAlfaControl control = aView.FindControl("cmbApp");
          if (control != null)
            control.Enabled = false;
        }

      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetBusinessSupport(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        ((AlfaControl)aCtrl).ClearData();
        // The class of the edited object chooses the label format below.
        string className = Cntx.GetClassName(aView.BaseReference);

        AlfaDataSet ds = Cntx.CreateDataSet("", "");
        ds.AddColumn("Name", AlfaValueType.String, false);

        // Builds one row per dsBS row at the same index and preselects each, so by default every
        // business support is analysed.
        for (int i = 0; i < dsBS.Count; i++)
        {
          string Name = "";
          if (className.Equals("StrategicBusinessSupport"))
          {
            // Strategic rows have their dates cleared in PrepeareEditor, so their label omits
            // dates.
            Name = dsBS.GetString(i, "XName") + " - " + dsBS.GetString(i, "YName");
          }
          else
          {
            Name = dsBS.GetString(i, "XName") + " - " + dsBS.GetString(i, "YName") + " Start Date: " + dsBS.GetDate(i, "StartDate").ToShortDateString() + " End Date: " + dsBS.GetDate(i, "EndDate").ToShortDateString();
          }
          ds.AddEmptyRow();
          ds[i].Reference = dsBS[i].Reference;
          ds.PutValue(i, "Name", Name);
          ds.Select(i, true);
        }
        aCtrl.DataSet = ds;

      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetApplications(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        ((AlfaControl)aCtrl).ClearData();
        AlfaDataSet ds = Cntx.CreateDataSet("", "");
        ds.AddColumn("Name", AlfaValueType.String, false);
        // Rows keep dsApp's order so CreateBusinessSupports can read dsApp by the selected index.
        for (int i = 0; i < dsApp.Count; i++)
        {
          string Name = dsApp.GetString(i, "Name") + " " + dsApp.GetString(i, "Version") + " Start Date: " + dsApp.GetDate(i, "StartDate").ToShortDateString() + " End Date: " + dsApp.GetDate(i, "EndDate").ToShortDateString()
            + " State: " + dsApp.GetString(i, "ObjectState", true);
          ds.AddEmptyRow();
          ds[i].Reference = dsApp[i].Reference;
          ds.PutValue(i, "Name", Name);
        }
        aCtrl.DataSet = ds;
        // The first entry is selected by default.
        aCtrl.DataSet.Select(0, true);
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetAnalysis(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // With bCreate false only the analysis text is produced; nothing is created.
        string aAnalysis = CreateBusinessSupports(aView, false);
        aCtrl.Data = aAnalysis;
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }


    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      // Nothing is created when the view is left without confirming.
      if (!bRes)
        return;

      try
      {
        CreateBusinessSupports(aView, true);
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    /// <summary>
    /// Checks every selected business support against the first selected application and builds one
    /// text block each; when bCreate is set it also creates the rows that pass, then throws if any
    /// row failed.
    /// </summary>
    private string CreateBusinessSupports(IAlfaView aView, bool bCreate)
    {
      string className = Cntx.GetClassName(aView.BaseReference);
      AlfaIntArray selIndexes = aView.GetControlDataSet("cmbApp").SelectedIndexes;
      if (selIndexes.Count == 0)
        return SolTr.Translate("Selected object does not have assigned applications.");

      // Only the first selected application is used, even if several are selected.
      int appX = selIndexes[0];
      AlfaReference appRef = dsApp[appX].Reference;
      DateTime appStartDate = dsApp.GetDate(appX, "StartDate");
      DateTime appEndDate = dsApp.GetDate(appX, "EndDate");

      string objState= dsApp.GetString(appX, "ObjectState", false);

      selIndexes = aView.GetControlDataSet("cbxBusinessSupport").SelectedIndexes;
      if (selIndexes.Count == 0)
        return SolTr.Translate("In order to create an operational business support, you must select at least one tactical or strategic business support.");


      AlfaReference masterPlanRef = map.MasterPlanRef;

      // The lock is taken only when creating, keyed by the application reference.
      if (bCreate)
        Cntx.SetTrLock(BusinessSupportManager.BSLockString + " " + appRef);

      string analysis = "";
      bool bError = false;
      for (int i = 0; i < selIndexes.Count; i++)
      {

        bool bCurrError = false;
        int bsX = selIndexes[i];

        string bsName = dsBS.GetCombinedString(bsX, "XName,YName", " - ", true);
        DateTime bsStartDate = dsBS.GetDate(bsX, "StartDate");
        DateTime bsEndDate = dsBS.GetDate(bsX, "EndDate");
        AlfaReference objRef = dsBS.GetReference(bsX, "XObject");
        AlfaReference purposeRef = dsBS.GetReference(bsX, "YObject");
        AlfaRefArray aspectRefs = new AlfaRefArray(dsBS.GetString(bsX, "AspectRef"), ',');

        // Strategic rows always take the application's dates; others only fill a missing date, so
        // a tactical row without a start date but with its own end date gets the application's
        // start and keeps its end.
        if (className.Equals("StrategicBusinessSupport"))
        {
          bsStartDate = appStartDate;
          bsEndDate = appEndDate;
        }
        else
        {
          if (bsStartDate == DateTime.MinValue)
            bsStartDate = appStartDate;
          if (bsEndDate == DateTime.MinValue)
            bsEndDate = appEndDate;
        }

        // A date still missing after filling is shown as "-".
        string bsStart = (bsStartDate == DateTime.MinValue) ? "-" : bsStartDate.ToShortDateString();
        string bsEnd = (bsEndDate == DateTime.MinValue) ? "-" : bsEndDate.ToShortDateString();

        analysis += string.Format(SolTr.Translate("Business Support {0} Start/End Date {1} - {2}:"), bsName, bsStart, bsEnd);
        analysis += "\r\n";


        string analysisDetails = "";

        // Dates stay missing when the application lacks them too; the existence check is then
        // skipped.
        if ((bsStartDate == DateTime.MinValue) || (bsEndDate == DateTime.MinValue))
        {
          analysisDetails += SolTr.Translate("The start date/end date has not been defined.");
          analysisDetails += "\r\n";
          bError = true;
          bCurrError = true;
        }
        else
        {
          // Both the start and the end must lie within the application's start-end interval.
          if (!(DateTimeUtil.IsInInterval(bsStartDate, appStartDate, appEndDate) && DateTimeUtil.IsInInterval(bsEndDate, appStartDate, appEndDate)))
          {
            analysisDetails += SolTr.Translate("The dates are outside of the application's lifecycle definition.");
            analysisDetails += "\r\n";
            bError = true;
            bCurrError = true;
          }

          if (BusinessSupportManager.BusinessSupportExists(Cntx, "BusinessSupport", masterPlanRef, appRef, objRef, purposeRef, bsStartDate, bsEndDate, aspectRefs))
          {
            analysisDetails += SolTr.Translate("The operational business support already exists.");
            analysisDetails += "\r\n";
            bCurrError = true;
            bError = true;
          }
        }

        if (bCurrError)
        {
          analysis += SolTr.Translate("Error:") + " ";
          analysis += analysisDetails;
          analysis += SolTr.Translate("The operational business support cannot be created.");
        }
        else
        {
          analysis += SolTr.Translate("The operational business support can be created.");
        }
        analysis += "\r\n";
        analysis += "\r\n";

        // Rows are created inside the loop, so rows that pass are already created before the
        // exception for failing rows is thrown.
        if (!bCurrError & bCreate)
        {
          AlfaReference bsRef = dsBS[bsX].Reference;
          BusinessSupportManager.CreateOperationalBusinessSupportAsCopy(Cntx, bsRef, appRef, objRef, purposeRef, bsStartDate, bsEndDate, objState);
        }
      }
      // The error is raised after all rows are processed, so the message points to the analysis
      // instead of naming each row.
      if ((bCreate) && (bError))
      {
        throw new AlfaSolutionException(SolTr.Translate("The operational business support cannot be created.") + "\r\n"+SolTr.Translate("Click the Analyze button for information."));
      }
      return analysis;
    }

    /// <summary>
    /// Doubles single quotes for use inside a quoted SQL literal, for example "a'b" becomes "a''b";
    /// a null reference gives null.
    /// </summary>
    private static string QuoteSqlValue(AlfaReference value)
    {
      string text = (value == null) ? null : value.ToString();
      return (text == null) ? null : text.Replace("'", "''");
    }

    /// <summary>
    /// Fills dsApp according to the class of the base reference's "Object", then loads dsBS by
    /// direct SQL and keeps only rows whose X and Y objects lie on the map.
    /// </summary>
    private void PrepeareEditor(IAlfaView aView)
    {
      AlfaReference baseRef = aView.BaseReference;
      AlfaSql sql;
      AlfaReference objectRef = Cntx.GetRefValue(baseRef, "Object");
      string className = Cntx.GetClassName(objectRef);

      if (className == "ICTObject")
      {
        // For an ICT object, applications whose state matches the retired state name are excluded,
        // and having none left is an error.
        string retiredStateName = ObjectStateManager.GetRetiredStateName(Cntx);
        sql = new AlfaSql("Application", "Name,Version,StartDate,EndDate,ObjectState", "Name,Version");
        sql.Where = "(AND ICTObject Contains '" + objectRef + "' ObjectState not like '" + retiredStateName + "')";
        dsApp = Cntx.GetDataSet(sql);
        if (dsApp.Count == 0)
          throw new AlfaSolutionException(SolTr.Translate("The ICT object does not have active or planned applications."));
      }
      if (className == "Application")
      {
        sql = new AlfaSql("Application", "Name,Version,StartDate,EndDate,ObjectState", "Name,Version");
        sql.Where = "RefStr = '" + objectRef + "'";
        dsApp = Cntx.GetDataSet(sql);
      }
      if (className == "OrgaUnit")
      {
        // OrgaUnit rows are loaded into dsApp and offered in the same list as applications.
        sql = new AlfaSql("OrgaUnit", "Name,Version,StartDate,EndDate,ObjectState", "Name");
        sql.Where = "RefStr = '" + objectRef + "'";
        dsApp = Cntx.GetDataSet(sql);
      }

      if (className == "SystemBuildingBlock")
      {
        sql = new AlfaSql("Application", "Name,Version,StartDate,EndDate,ObjectState", "Name");
        sql.Where = "SBB = '" + objectRef + "'";
        dsApp = Cntx.GetDataSet(sql);
      }

      // The class of the edited object chooses the table and owner column for the query.
      string currentClassName = Cntx.GetClassName(baseRef);
      AlfaReference ownerRef = AlfaReference.Empty;
      string fromSQL = "";
      if (currentClassName.Equals("TacticalBusinessSupport"))
      {
        ownerRef = Cntx.GetRefValue(baseRef, "ITMasterPlan");
        // The left join returns one row per related aspect, and a business support without aspects
        // still returns one row with an empty AspectRef.
        fromSQL = "SELECT BS.REFSTR BSREF, BS.OBJECT Object, BS.XOBJECT XObject, BS.YOBJECT YObject, BS.STARTDATE StartDate, BS.ENDDATE EndDate, RELATIONS.TOREF AspectRef FROM TACTICALBUSINESSSUPPORT BS" +
          "\r\nLEFT JOIN RELATIONS ON RELATIONS.FROMREF = BS.REFSTR AND RELATIONS.PROPERTY = N'Aspects'" +
          "\r\nWHERE BS.ITMASTERPLAN = '" + QuoteSqlValue(ownerRef) + "' AND BS.OBJECT = '" + QuoteSqlValue(objectRef) + "'";
      }
      if (currentClassName.Equals("StrategicBusinessSupport"))
      {
        ownerRef = Cntx.GetRefValue(baseRef, "ITStrategy");
        fromSQL = "SELECT BS.REFSTR BSREF, BS.OBJECT Object, BS.XOBJECT XObject, BS.YOBJECT YObject, BS.STARTDATE StartDate, BS.ENDDATE EndDate, RELATIONS.TOREF AspectRef FROM STRATEGICBUSINESSSUPPORT BS" +
           "\r\nLEFT JOIN RELATIONS ON RELATIONS.FROMREF = BS.REFSTR AND RELATIONS.PROPERTY = N'Aspects'" +
           "\r\nWHERE BS.ITSTRATEGY = '" + QuoteSqlValue(ownerRef) + "' AND BS.OBJECT = '" + QuoteSqlValue(objectRef) + "'";
      }

      dsBS = Cntx.ModelSource.GetDataSetSql(fromSQL);
      if (currentClassName.Equals("StrategicBusinessSupport"))
      {
        // Strategic dates are cleared here; CreateBusinessSupports uses the application's dates
        // for them.
        dsBS.ClearColums("StartDate,EndDate");
      }
      // The row reference comes from BSREF before the column is dropped; CreateBusinessSupports
      // copies from dsBS[i].Reference.
      dsBS.SetRowReferenceFromColumn("BSREF");
      dsBS.RemoveColumn("BSREF");

      ITMap.ConsolidateRowAspects(Cntx, dsBS, null);

      dsBS.AddColumn("XName", AlfaValueType.String, false);
      dsBS.AddColumn("YName", AlfaValueType.String, false);

      // Walks backwards so RemoveAt does not shift rows that are still to be visited.
      for (int i = dsBS.Count - 1; i >= 0; i--)
      {
        AlfaReference objRef = dsBS.GetReference(i, "XObject");
        AlfaReference purposeRef = dsBS.GetReference(i, "YObject");
        int x = map.XObjects.Rows.IndexOf(objRef);
        int y = map.YObjects.Rows.IndexOf(purposeRef);

        // Rows whose X or Y object is not on the map's axes are dropped, so every remaining row
        // has both names.
        if ((x == -1) || (y == -1))
        {
          dsBS.Rows.RemoveAt(i);
        }
        else
        {
          // The fromSQL variable is reused here only to hold the display text.
          fromSQL = map.XObjects.GetRefImage(x, " ").Image;
          dsBS.PutValue(i, "XName", fromSQL);

          fromSQL = map.YObjects.GetRefImage(y, " ").Image;
          dsBS.PutValue(i, "YName", fromSQL);
        }
      }
    }
  }
}
