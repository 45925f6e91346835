/*
 * Backs the user-profile editor: the list controls are filled from the project model, the
 * guide-definition table and enums, and the stored profile is validated and written back when the
 * view closes. OnEnterView keeps the profile name as loaded, and OnExitView compares the final
 * name against it to carry a rename into the default-profile settings. The type combo and the
 * administrative and anonymous checkboxes each adjust the TYPE, ADMINISTRATIVE or ANONYMOUS values
 * when they conflict. They record a translated notice with a timestamp in shared fields, and
 * OnRefreshMessage renders those notices as one red HTML block.
 */
using System;
using System.ComponentModel;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using ObdaLix;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class ADMIN_ProfileEditorHandler : AlfaExecutable
  {
    public ADMIN_ProfileEditorHandler()
    {
    }
    /// <summary>
    /// Shared by both checkbox handlers. Whichever of them runs first sets it, so every later call
    /// to either handler clears its own notice before checking again.
    /// </summary>
    bool bInitialized = false;
    /// <summary>
    /// Profile name read on entry. OnExitView compares against it to detect a rename.
    /// </summary>
    string oldProfileName = "";
    /// <summary>
    /// Notice about the administrative flag versus a ReadOnly type, with the time it was set.
    /// OnRefreshMessage uses the time to order notices.
    /// </summary>
    string lastMsg = "";
    DateTime lastMsgDate = DateTime.MinValue;
    /// <summary>
    /// Notice about the anonymous flag versus a ReadWrite type, with its timestamp.
    /// </summary>
    string lastMsg1 = "";
    DateTime lastMsg1Date = DateTime.MinValue;

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        // save the profile name in case it will be changed
        oldProfileName = Cntx.GetStrValue(aView.BaseReference, "NAME");

        // The profile named exactly "Admin" keeps its type, name and anonymous flag fixed in the
        // editor. The controls are only disabled; the stored values are not touched.
        if (oldProfileName == "Admin")
        {
          IAlfaControl ctrl = aView.FindControl("cmbType");
          if (ctrl != null)
          {
            ctrl.Enabled = false;
          }
          ctrl = aView.FindControl("edtName");
          if (ctrl != null)
          {
            ctrl.Enabled = false;
          }
          ctrl = aView.FindControlByProperty("ANONYMOUS");
          if (ctrl != null)
          {
            ctrl.Enabled = false;
          }
        }
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Fills a multi-select list with the start-view names of the top-menu project and marks those
    /// stored in ALLOWED_GUIDE_VIEWS.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetGuideViews(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaStrArray values = new AlfaStrArray();
        // Any failure while reading the project is swallowed, so the control still gets a list,
        // possibly an empty one, rather than an error.
        try
        {
          GPProject project = GPProject.GetProjectForTopMenu(Cntx.ModelSource);
          if (project != null)
          {
            for (int i = 0; i < project.StartViews.Count; i++)
              values.Add(project.StartViews[i].Name);
          }
        }
        catch
        {
        }

        // Names are sorted before the dataset is built, so selection below goes by value, not by
        // position.
        values.Sort();
        AlfaDataSet set = Cntx.CreateStringDataSet(values, true, false, false);

        AlfaStrArray selectedValues = Cntx.GetStrArrayValue(aView.BaseReference, "ALLOWED_GUIDE_VIEWS");
        for (int i = 0; i < selectedValues.Count; i++)
          set.Select(selectedValues[i], true);
        aCtrl.DataSet = set;
      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetUserProfileTypes(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        bool administrative = Cntx.GetBoolValue(aView.BaseReference, "ADMINISTRATIVE");
        bool anonymous = Cntx.GetBoolValue(aView.BaseReference, "ANONYMOUS");

        // Rows are added in the order of the enum names. This lets a name's index in values double
        // as its row index when selecting below.
        AlfaStrArray values = new AlfaStrArray(Enum.GetNames(typeof(UserProfileType)));
        AlfaDataSet set = new AlfaDataSet();
        set.AddColumn("Name", AlfaValueType.Text, false);

        for (int i = 0; i < values.Count; i++)
        {
          UserProfileType code = (UserProfileType)Enum.Parse(typeof(UserProfileType), values[i]);
          set.AddEmptyRow();
          // The row stores the numeric code as its value and shows the enum's description.
          // OnExitView therefore maps the chosen description back to the enum.
          AlfaStrValue value = new AlfaStrValue(((int)code).ToString(), code.GetDescription());
          set.PutValue(set.Count - 1, "Name", value);
        }

        // Int32.MinValue is treated as no stored type. In that case nothing is reconciled and no
        // row is selected.
        int type = Cntx.GetIntValue(aView.BaseReference, "TYPE");
        if (type != Int32.MinValue)
        {
          string sType = Enum.GetName(typeof(UserProfileType), type);
          int msgCount = 0;
          // Administrative profiles may not be ReadOnly. Both the stored TYPE and the name used
          // for selection switch to ReadWrite, and a notice is recorded.
          if (UserProfileType.ReadOnly.ToString() == sType && administrative)
          {
            sType = UserProfileType.ReadWrite.ToString();

            Cntx.PutValue(aView.BaseReference, "TYPE", (int)UserProfileType.ReadWrite);
            lastMsg = SolTr.Translate(string.Format("Administrative user profiles cannot be specified as ReadOnly user profiles. The Type field has been changed to ReadWrite."));
            lastMsgDate = DateTime.Now;

            msgCount++;
          }
          // This check uses the TYPE value as read above, not the value just written.
          if (type == (int)UserProfileType.ReadWrite && anonymous)
          {
            if (msgCount == 0)
            {
              sType = UserProfileType.ReadOnly.ToString();
              Cntx.PutValue(aView.BaseReference, "TYPE", (int)UserProfileType.ReadOnly);
              lastMsg1 = SolTr.Translate(string.Format("Anonymous user profiles cannot be specified as ReadWrite user profiles. The Type field has been changed to ReadOnly."));
              lastMsg1Date = DateTime.Now;
            }
            else
            {
              lastMsg1 = SolTr.Translate(string.Format("Anonymous user profiles cannot be specified as ReadWrite user profiles. Please uncheck the 'Use for Anonymous Users' checkbox."));
              lastMsg1Date = DateTime.Now;
            }
          }

          // For example, a ReadWrite type selects the row at the position of "ReadWrite" in the
          // enum names. An unknown code gives a null name, so nothing is selected.
          int idx = values.IndexOf(sType);
          if (idx >= 0)
            set.Select(idx, true);
        }

        aCtrl.DataSet = set;

      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }
    }

    /// <summary>
    /// Drives the Administrative checkbox. It reflects the stored flag, then clears the flag if the
    /// current type is ReadOnly.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnCheckReadOnlyAdministrative(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        bool administrative = Cntx.GetBoolValue(aView.BaseReference, "ADMINISTRATIVE");
        if (administrative)
        {
          aCtrl.Data = "True";
        }
        else
        {
          aCtrl.Data = "False";
        }
        // On the very first call the notice from OnGetUserProfileTypes is kept so it can still be
        // shown. On later calls any old notice is dropped and only a fresh conflict sets a new
        // one.
        if (bInitialized)
        {
          lastMsg = "";
          lastMsgDate = DateTime.MinValue;
        }

        int type = Cntx.GetIntValue(aView.BaseReference, "TYPE");
        if (type != Int32.MinValue)
        {
          string sType = Enum.GetName(typeof(UserProfileType), type);
          if (UserProfileType.ReadOnly.ToString() == sType && administrative)
          {
            // Both the stored value and the control's data are cleared so the checkbox and the
            // record stay in step.
            Cntx.PutValue(aView.BaseReference, "ADMINISTRATIVE", false);
            aCtrl.Data = "False";

            lastMsg = SolTr.Translate(string.Format("User profiles of the type ReadOnly cannot be specified as administrative user profiles. The checkbox for the Administrative attribute has therefore been cleared."));
            lastMsgDate = DateTime.Now;
          }
        }

      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }
      finally
      {
        // Set in finally so that even a failing first call ends the initial pass.
        bInitialized = true;
      }
    }
    /// <summary>
    /// Same pattern as the administrative check, for the Anonymous checkbox against a ReadWrite
    /// type.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnCheckReadOnlyAnonymous(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        bool anonymous = Cntx.GetBoolValue(aView.BaseReference, "ANONYMOUS");
        if (anonymous)
        {
          aCtrl.Data = "True";
        }
        else
        {
          aCtrl.Data = "False";
        }
        if (bInitialized)
        {
          lastMsg1 = "";
          lastMsg1Date = DateTime.MinValue;
        }

        int type = Cntx.GetIntValue(aView.BaseReference, "TYPE");
        if (type != Int32.MinValue)
        {
          string sType = Enum.GetName(typeof(UserProfileType), type);
          if (UserProfileType.ReadWrite.ToString() == sType && anonymous)
          {
            // Clearing ANONYMOUS resolves the conflict here instead of changing TYPE.
            Cntx.PutValue(aView.BaseReference, "ANONYMOUS", false);
            aCtrl.Data = "False";

            lastMsg1 = SolTr.Translate(string.Format("User profiles of the type ReadWrite cannot be specified as anonymous user profiles. The checkbox for the Anonymous attribute has therefore been cleared."));
            lastMsg1Date = DateTime.Now;
          }
        }

      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }
      finally
      {
        bInitialized = true;
      }
    }
    /// <summary>
    /// Builds the red notice area from the two stored notices. With both present, the older one
    /// comes first; equal timestamps put lastMsg1 first.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnRefreshMessage(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        string combinedMsg = "";
        // For example, lastMsg set at 10:00 and lastMsg1 at 10:05 gives lastMsg's paragraph first.
        // Each message gets its own paragraph only when both exist.
        if (!String.IsNullOrEmpty(lastMsg) && !String.IsNullOrEmpty(lastMsg1))
        {
          if (lastMsgDate < lastMsg1Date)
          {
            combinedMsg = "<p>" + lastMsg + "</p><p>" + lastMsg1 + "</p>";
          }
          else
          {
            combinedMsg = "<p>" + lastMsg1 + "</p><p>" + lastMsg + "</p>";
          }
        }
        else if (!String.IsNullOrEmpty(lastMsg))
        {
          combinedMsg = lastMsg;
        }
        else
        {
          combinedMsg = lastMsg1;
        }
        // Everything is wrapped in a single dummy root element. With no notices the table cell is
        // simply empty.
        aCtrl.Data = "<dummy><table class=\"htmlviewtxt htmlviewtxt_noborder\"><tr><td><font color=\"red\">" + combinedMsg + "</font></td></tr></table></dummy>";
      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetDeviceTypes(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaStrArray values = new AlfaStrArray(Enum.GetNames(typeof(AlfaUserProfile.ApplicableTypes)));
        AlfaDataSet set = Cntx.CreateStringDataSet(values, false, false, true);

        // An empty stored value defaults the selection to All. The stored field itself is left
        // unchanged here.
        string selectedValue = Cntx.GetStrValue(aView.BaseReference, "APPLICABLE_TYPE");
        if (selectedValue == "")
          selectedValue = AlfaUserProfile.ApplicableTypes.All.ToString();

        int valueIndex = values.IndexOf(selectedValue);
        if (valueIndex >= 0)
          set.Select(valueIndex, true);
        aCtrl.DataSet = set;
      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetWorkflows(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // Lists workflow templates that start from a PROFILE_REQUEST.
        AlfaSql sql = new AlfaSql("WorkflowTemplate", "Name", "Name");
        sql.Where = "StartBaseClass = 'PROFILE_REQUEST'";

        AlfaDataSet dataSet = Cntx.GetDataSet(sql);
        // A blank first row lets the user choose no workflow.
        dataSet.InsertRow(0);

        string workflow = Cntx.GetStrValue(aView.BaseReference, "WORKFLOW");
        if (!string.IsNullOrEmpty(workflow))
          dataSet.Select(workflow, true);

        aCtrl.DataSet = dataSet;

      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetViewSchemes(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {

        AlfaSql sql = new AlfaSql("ALFA_GUIDEF", "NAME", "NAME");
        sql.Where = string.Format("TYPE = 'ViewScheme'");

        AlfaDataSet set = Cntx.GetDataSet(sql);
        // A blank row is added with the dataset's columns, then moved to the top, giving an empty
        // "no scheme" choice. The row object is reused so it keeps the right column layout.
        AlfaDataSetRow row = set.AddEmptyRow();
        set.Rows.RemoveAt(set.Count - 1);
        set.Rows.Insert(0, row);

        string scheme = Cntx.GetStrValue(aView.BaseReference, "VIEW_SCHEME");
        // Selection goes by NAME value. A stored name with no matching definition leaves nothing
        // selected.
        row = set.FindRowByValue("NAME", scheme);
        if (row != null)
          row.IsSelected = true;

        aCtrl.DataSet = set;

      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetGuiSchemes(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {

        AlfaSql sql = new AlfaSql("ALFA_GUIDEF", "NAME", "NAME");
        sql.Where = string.Format("TYPE = 'GuiScheme'");

        AlfaDataSet set = Cntx.GetDataSet(sql);
        AlfaDataSetRow row = set.AddEmptyRow();
        set.Rows.RemoveAt(set.Count - 1);
        set.Rows.Insert(0, row);

        string scheme = Cntx.GetStrValue(aView.BaseReference, "GUI_SCHEME");
        row = set.FindRowByValue("NAME", scheme);
        if (row != null)
          row.IsSelected = true;

        aCtrl.DataSet = set;

      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }
    }

    /// <summary>
    /// Offers start pages followed by start views from the top-menu project, unsorted, under a
    /// leading blank entry for no guide page.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetGuidePages(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {

        AlfaStrArray values = new AlfaStrArray();
        try
        {
          GPProject project = GPProject.GetProjectForTopMenu(Cntx.ModelSource);
          if (project != null)
          {
            for (int i = 0; i < project.StartPages.Count; i++)
              values.Add(project.StartPages[i].Name);
            for (int i = 0; i < project.StartViews.Count; i++)
              values.Add(project.StartViews[i].Name);
          }
        }
        catch
        {
        }

        values.Insert(0, "");
        AlfaDataSet set = Cntx.CreateStringDataSet(values, false, false, false);

        string selectedValue = Cntx.GetStrValue(aView.BaseReference, "GUIDE_PAGE");

        set.Select(selectedValue, true);
        aCtrl.DataSet = set;

      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetBusinessApplications(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {

        // Business applications are the BusinessModule entries of the guide-definition table, with
        // a blank first row.
        AlfaSql sql = new AlfaSql("ALFA_GUIDEF", "NAME", "NAME");
        sql.Where = string.Format("TYPE = 'BusinessModule'");

        AlfaDataSet set = Cntx.GetDataSet(sql);
        set.InsertRow(0);

        string selectedValue = Cntx.GetStrValue(aView.BaseReference, "BUSINESS_APPLICATION");
        set.Select(selectedValue, true);

        aCtrl.DataSet = set;

      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetWorkflowActivitiesExplorers(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaStrArray values = AlfaUserProfileDescriptor.GetActivitiesExplorers(Cntx.ModelSource);

        AlfaDataSet set = Cntx.CreateStringDataSet(values, false, false, false);

        string selectedValue = Cntx.GetStrValue(aView.BaseReference, "WF_ACTIVITIES_EXPLORER");
        set.Select(selectedValue, true);
        aCtrl.DataSet = set;
      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }
    }

    /// <summary>
    /// When bRes is false nothing is validated or written. Exceptions from any check are reported
    /// on the view instead of propagating.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      try
      {
        if (!bRes)
          return;
        AlfaUserManager userManager = new AlfaUserManager(Cntx.ModelSource);
        string profileName = Cntx.GetStrValue(aView.BaseReference, "NAME");
        MMDesignUtils.CheckName(profileName, false, 32);
        userManager.CheckProfileName(aView.BaseReference, profileName);

        // The combo returns the displayed description, which is converted back to the enum and
        // stored as its integer code.
        string typeString = aView.GetControlValue("cmbType", true);
        if (typeString != "")
        {
          UserProfileType type = EnumCommonExtensions.GetEnumValueFromDescription<UserProfileType>(typeString);
          Cntx.PutValue(aView.BaseReference, "TYPE", (int)type);

          int typeInt = (int)type;

          // An anonymous profile saved as ReadWrite loses its anonymous flag, matching the rule
          // enforced by the checkbox handlers.
          if (Cntx.GetBoolValue(aView.BaseReference, "ANONYMOUS"))
          {
            if (typeInt == (int)UserProfileType.ReadWrite)
            {
              Cntx.ClearValue(aView.BaseReference, "ANONYMOUS");
            }
          }
        }
        else
        {
          Cntx.ClearValue(aView.BaseReference, "TYPE");
        }
        // The profile object is rebuilt from the saved instance to regenerate the MENU XML.
        // VIEW_SCHEME is copied onto it explicitly before the menu is built.
        AlfaInstance profileInstance = Cntx.GetInstance(aView.BaseReference);
        if(profileInstance != null)
        {
          AlfaUserProfile profile = new AlfaUserProfile();
          profile.ReadFromInstance(profileInstance, Cntx.ModelSource);
          profile.ViewScheme = Cntx.GetStrValue((IAlfaInstance)profileInstance, "VIEW_SCHEME");
          string menuString = profile.GetMenuXmlString();
          Cntx.PutValue(aView.BaseReference, "MENU", menuString);
          if (profile.GuiScheme != null)
          {
            AlfaValue alfaVal = Cntx.GetValue(aView.BaseReference, "GUISCHEME_CUSTOM_LOGO");
            // An uploaded logo is written to a temporary file, recorded as the scheme's
            // design-time logo and saved to the database. Changed is raised only around that save.
            // The temp file is registered with the view.
            if (alfaVal != null && alfaVal.Defined())
            {
              string tmpFileName = GridUploadFile.GetTmpFileName(((AlfaPicValue)alfaVal).Datum.Name);
              tmpFileName = AlfaRunTimeEnv.GetTmpPhysFileName(tmpFileName);
              PictureFactory.WriteTmpFile((AlfaPicValue)alfaVal, tmpFileName);
              profile.GuiScheme.CustomLogoFileDesign = tmpFileName;
              profile.GuiScheme.Changed = true;
              Cntx.ModelSource.ViewManager.SaveIntoDatabase(profile.GuiScheme, Cntx.ModelSource);
              profile.GuiScheme.Changed = false;
              ((AlfaView)aView).TmpFiles.Add(tmpFileName);
            }
          }
        }

        // On rename, every user settings row whose default profile was the old name is pointed at
        // the new one. Single quotes are doubled for the SQL literals, so O'Neil becomes O''Neil.
        if (!profileName.Equals(oldProfileName))
        {
          AlfaUpdateSql updStmt = new AlfaUpdateSql("ALFA_USER_SETTINGS");
          updStmt.Update = String.Format("DEFAULT_PROFILE = N'{0}'", profileName.Replace("'", "''"));
          updStmt.Where = String.Format("DEFAULT_PROFILE = N'{0}'", (oldProfileName ?? "").Replace("'", "''"));
          Cntx.ModelSource.ExecuteCommandSql(updStmt);

          // update the user managers state, also
          if (Cntx.ModelSource.User != null)
          {
            AlfaUserProfileInfo profileInfo = Cntx.ModelSource.User.ExecutableProfiles.Find(oldProfileName);
            if (profileInfo != null)
              profileInfo.Name = profileName;
            if (Cntx.ModelSource.User.UserSettings.DefaultProfile.Equals(oldProfileName))
              Cntx.ModelSource.User.UserSettings.DefaultProfile = profileName;
          }
        }          
        
      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }
    }
  }
}
