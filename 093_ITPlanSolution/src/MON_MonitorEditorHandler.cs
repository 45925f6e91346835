/*
 * Base editor handler for monitor records. It fills the definition, item and profile lists and
 * checks the date range on a confirmed exit. OnEnterView stores the definition and item names in
 * fields that subclasses compare against when the view is left. Subclasses narrow the offered
 * definitions by overriding GetMonitorDefNames and CheckMonitorDef, which OnGetMonitorDefs and
 * OnGetMonitorItems both call.
 */
using System;
using System.Linq;
using ObdaLix;
using AlfaCore;
using QuanoLix;
using PrideRen;


namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class MON_MonitorEditorHandler : AlfaExecutable
  {
    protected string monitorDefName = "";
    /// <summary>
    /// Item read on entry. An empty Item is stored as the definition name, so both forms compare
    /// equal later.
    /// </summary>
    protected string monitorItemName = "";
    public MON_MonitorEditorHandler()
    { }

    [AlfaMethod("EditorHandler", "OnEnterView")]

    virtual public void OnEnterView(IAlfaView aView)
    {
      try
      {
        monitorDefName = Cntx.GetStrValue(aView.BaseReference, "MonitorDef");
        monitorItemName = Cntx.GetStrValue(aView.BaseReference, "Item");
        if (monitorItemName == "")
          monitorItemName = monitorDefName;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Cancelled);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetMonitorDefs(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // Each name is looked up and kept only if it passes CheckMonitorDef with the enabled check
        // on.
        AlfaStrArray monitorDefNames = GetMonitorDefNames();
        AlfaDataSet ds = Cntx.CreateDataSet("", "");
        ds.AddColumn("Name", AlfaValueType.String);
        for (int i = 0; i < monitorDefNames.Count; i++)
        {
          AlfaStateMonitorDef monitorDef = Cntx.ModelSource.ViewManager.GetMonitorDef(monitorDefNames[i]);
          if (monitorDef != null && CheckMonitorDef(monitorDef, true))
            ds.AddRow(monitorDef.Name)[0].TranslatedDatum = Tr.TranslateMM(monitorDef.Caption);
        }
        // The blank row lets the definition be left empty.
        ds.AddRow("");
        ds.SortByColumn("Name");
        aCtrl.DataSet = ds;
        string monitorDefName = Cntx.GetStrValue(aView.BaseReference, "MonitorDef");
        aCtrl.DataSet.Select(monitorDefName, true);
        // The definition can be picked only on a new record; after that the control is disabled.
        if (!Cntx.IsInstanceNew(aView.BaseReference))
          aCtrl.Enabled = false;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Cancelled);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetMonitorItems(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        string monitorDefName = Cntx.GetStrValue(aView.BaseReference, "MonitorDef");
        AlfaStateMonitorDef monitorDef = Cntx.ModelSource.ViewManager.GetMonitorDef(monitorDefName);
        string itemName = Cntx.GetStrValue(aView.BaseReference, "Item");
        AlfaStrArray itemNames = new AlfaStrArray();
        AlfaStrArray itemLabels = new AlfaStrArray();
        // For an unknown definition the list holds only the stored item name, so the current value
        // still shows.
        if (monitorDef == null)
        {
          itemNames.Add(itemName);
          itemLabels.Add(itemName);
        }
        else
        {
          // The first entry stands for the definition itself and carries its name. The property
          // handlers treat an item equal to this name like an empty item.
          itemNames.Add(monitorDef.Name);
          itemLabels.Add(Tr.TranslateMM(monitorDef.Caption));
          for (int i = 0; i < monitorDef.Items.Count; i++)
          {
            AlfaStateMonitorItemDef item = monitorDef.Items[i];
            if (item.Enabled)
            {
              AlfaStateMonitorDef contextMonitor = Cntx.ModelSource.ViewManager.GetMonitorDef(item.ContextMonitor);
              // Context monitors are checked without the enabled flag, so a disabled context
              // monitor is still offered if it passes the other checks.
              if (contextMonitor != null && CheckMonitorDef(contextMonitor, false))
              {
                itemNames.Add(item.Name);
                itemLabels.Add(Tr.TranslateMM(item.Caption));
              }
            }
          }
          // A stored item that is no longer offered is appended under its raw name so it stays
          // selectable.
          if (itemName != "" && !itemNames.Contains(itemName))
          {
            itemNames.Add(itemName);
            itemLabels.Add(itemName);
          }

        }
        // Labels were added in step with names, so the loop pairs row i with label i.
        AlfaDataSet ds = Cntx.CreateStringDataSet(itemNames, false, false, false);
        for (int i = 0; i < ds.Count; i++)
        {
          ds[i][0].TranslatedDatum = itemLabels[i];
        }
        // An empty item selects the definition's own entry.
        if (itemName == "" && monitorDef != null)
          itemName = monitorDef.Name;
        ds.Select(itemName, true);
        aCtrl.DataSet = ds;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Cancelled);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetProfiles(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaUser user = Cntx.GetCurrentUser();
        if (user != null)
        {
          AlfaReference personRef = user.Reference;
          if (!personRef.IsEmpty)
          {
            AlfaReference aRef = Cntx.GetRefValue(aView.BaseReference, "Profile");
            // A new record with no profile takes the user's current profile and is linked to it at
            // once.
            if (aRef.IsEmpty && Cntx.IsInstanceNew(aView.BaseReference) && user.CurrentProfile != null)
            {
              aRef = user.CurrentProfile.Reference;
              Cntx.AddRelation(aView.BaseReference, "Profile", aRef);
            }
            // Lists only profiles referenced by the current person's PROFILES field, sorted by
            // name. The row inserted at 0 gives an empty choice.
            AlfaSql aSql = new AlfaSql("ALFA_USERPROFILE", "ALFA_USERPROFILE.NAME", "ALFA_USERPROFILE.NAME");
            aSql.Join = "InnerJoin Person ON Person.PROFILES = ALFA_USERPROFILE.RefStr";
            aSql.Where = "Person.RefStr = " + personRef.ToSqlString();
            AlfaDataSet ds = Cntx.GetDataSet(aSql);
            ds.InsertRow(0);
            aCtrl.DataSet = ds;
            ds.Select(aRef, true);
          }
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Cancelled);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    virtual public void OnExitView(IAlfaView aView, bool bRes)
    {
      if (bRes)
      {
        try
        {
          CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");
        }
        catch (Exception ex)
        {
          aView.ErrorState.Set(ex, AppError.Cancelled);
        }
      }
    }

    virtual protected AlfaStrArray GetMonitorDefNames()
    {
      return Cntx.ModelSource.ViewManager.GetAllMonitorNames();
    }
    /// <summary>
    /// Rejects null. With bCheckEnabled the definition must also be enabled; without it any
    /// definition passes.
    /// </summary>
    virtual protected bool CheckMonitorDef(AlfaStateMonitorDef aDef, bool bCheckEnabled)
    {
      if (aDef == null)
        return false;
      return !bCheckEnabled || aDef.Enabled;
    }
  }
}
