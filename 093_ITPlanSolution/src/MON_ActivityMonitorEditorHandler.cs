/*
 * Editor handler for activity monitor records. It fills a property list with the properties
 * watched by the chosen monitor definition, or by the context monitor of the chosen item. On a
 * confirmed exit it writes the checked names back to the record as a comma string.
 * OnGetMonitorProperties sets a flag that OnExitView reads, so Properties is rebuilt only after
 * the list was filled in this session. OnExitView also compares the current item with the one the
 * base class stored on entry to decide whether to reset LastExecution.
 */
using System;
using System.Text;
using AlfaCore;
using QuanoLix;
using ObdaLix;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class MON_ActivityMonitorEditorHandler : MON_MonitorEditorHandler
  {
    /// <summary>
    /// Lets OnExitView replace the stored Properties value only after OnGetMonitorProperties has
    /// run for this view.
    /// </summary>
    private bool bGetPropertiesMethodExecuted = false;
    public MON_ActivityMonitorEditorHandler()
    { }

    protected override AlfaStrArray GetMonitorDefNames()
    {
      return Cntx.ModelSource.ViewManager.GetAllMonitorNames();
    }
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetMonitorProperties(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        bGetPropertiesMethodExecuted = true;
        string monitorDefName = Cntx.GetStrValue(aView.BaseReference, "MonitorDef");
        AlfaStateMonitorDef monitorDef = Cntx.ModelSource.ViewManager.GetMonitorDef(monitorDefName);
        if (monitorDef == null) return;
        string contextClass = "";
        AlfaPropertyArray props = new AlfaPropertyArray();
        // Starts with the definition's own properties. These are kept only when Item is empty or
        // equals the definition name, which is the name OnGetMonitorItems gives the definition's
        // own entry.
        StateMonitor.GetMonitoredProperties(Cntx, monitorDef.ClassName, monitorDef.Properties, props);
        string itemName = Cntx.GetStrValue(aView.BaseReference, "Item");
        // A named item switches the list to its context monitor's properties. If the item or that
        // monitor is missing the list stays empty, and a confirmed exit then fails.
        if ((itemName != "") && (itemName != monitorDef.Name))
        {
          props.Clear();
          AlfaStateMonitorItemDef item = monitorDef.Items.FindByName(itemName);
          if (item != null)
          {
            AlfaStateMonitorDef monitorDef1 = Cntx.ModelSource.ViewManager.GetMonitorDef(item.ContextMonitor);
            if (monitorDef1 != null)
            {
              StateMonitor.GetMonitoredProperties(Cntx, monitorDef1.ClassName, monitorDef1.Properties, props);
              // contextClass stays empty for the definition's own properties, so their captions
              // are looked up with an empty class name.
              contextClass = monitorDef1.ClassName;
            }
          }
        }
        AlfaStrArray selectedProps = new AlfaStrArray(Cntx.GetStrValue(aView.BaseReference, "Properties"), ',');
        AlfaDataSet ds = Cntx.CreateDataSet("", "");
        ds.AddColumn("Name", AlfaValueType.String);
        for (int i = 0; i < props.Count; i++)
        {
          AlfaProperty prop = props[i];
          // The row value is the property name and the translated datum holds its caption.
          ds.AddRow(prop.Name)[0].TranslatedDatum = Cntx.GetPropertyCaption(contextClass, prop, true);
        }
        ds.SortByColumn("Name");
        aCtrl.DataSet = ds;
        // With no stored names every property starts checked.
        if (selectedProps.Count > 0)
        {
          for (int i = 0; i < selectedProps.Count; i++)
          {
            aCtrl.DataSet.Select(selectedProps[i], true);
          }
        }
        else
          aCtrl.DataSet.SelectAll(true);
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Cancelled);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    override public void OnExitView(IAlfaView aView, bool bRes)
    {
      // Nothing is validated or saved when the view is left without confirming.
      if (bRes)
      {
        try
        {
          CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");
          IAlfaControl propsCtrl = aView.FindControl("Properties");
          if (bGetPropertiesMethodExecuted && propsCtrl != null && propsCtrl.DataSet != null)
          {
            if (propsCtrl.DataSet.Count == 0)
              throw new AlfaSolutionException(SolTr.Translate("Cannot use this monitored context. The property list is empty"));

            // Rebuilds the comma string from the checked rows, taking the name in column 0 of
            // each.
            AlfaIntArray selectedIndexes = propsCtrl.DataSet.SelectedIndexes;
            AlfaStrArray selectedProps = new AlfaStrArray();
            for (int i = 0; i < selectedIndexes.Count; i++)
            {
              selectedProps.Add(propsCtrl.DataSet[selectedIndexes[i]].GetString(0, false));
            }
            Cntx.PutValue(aView.BaseReference, "Properties", selectedProps.ToCommaString());
          }
          // A new record always gets a fresh LastExecution. An existing one gets it only when the
          // item differs from the one read in OnEnterView; an empty Item stands for the definition
          // name, matching how OnEnterView stores monitorItemName.
          bool newInstance = Cntx.IsInstanceNew(aView.BaseReference);
          if (!newInstance)
          {
            string itemName = Cntx.GetStrValue(aView.BaseReference, "Item");
            if (itemName == "")
              itemName = monitorDefName;
            if (monitorItemName != itemName)
              Cntx.PutValue(aView.BaseReference, "LastExecution", DateTime.Now);
          }
          else
            Cntx.PutValue(aView.BaseReference, "LastExecution", DateTime.Now);
        }
        catch (Exception ex)
        {
          aView.ErrorState.Set(ex, AppError.Cancelled);
        }
      }
    }
    /// <summary>
    /// Besides the base checks, a definition passes only if its class exists and has Audit set.
    /// </summary>
    protected override bool CheckMonitorDef(AlfaStateMonitorDef aDef, bool bCheckEnabled)
    {
      if (!base.CheckMonitorDef(aDef, bCheckEnabled))
        return false;
      AlfaClass alfaClass = Cntx.FindClassByName(aDef.ClassName);
      if (alfaClass == null)
        return false;
      return alfaClass.Audit;
    }
  }
}
