/*
 * Editor handler for date monitor records. It works like the activity handler but lists only the
 * date properties of the chosen monitor definition or of its item's context monitor.
 * OnGetMonitorProperties builds the list and sets the flag that lets OnExitView write the checked
 * names back to Properties as a comma string. This handler leaves LastExecution alone and keeps
 * the base rules for which definitions are offered.
 */
using System;
using System.Text;
using System.Linq;
using ObdaLix;
using AlfaCore;
using PrideRen;
using QuanoLix;


namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class MON_DateMonitorEditorHandler : MON_MonitorEditorHandler
  {
    /// <summary>
    /// Tells OnExitView that the list control was filled in this session, so its selection may
    /// replace the stored Properties value.
    /// </summary>
    private bool bGetPropertiesMethodExecuted = false;
    public MON_DateMonitorEditorHandler()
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
        // Date properties of the definition itself. They are cleared below when an item other than
        // the definition is chosen.
        StateMonitor.GetMonitoredDateProperties(Cntx, monitorDef.ClassName, monitorDef.Properties, props);
        string itemName = Cntx.GetStrValue(aView.BaseReference, "Item");
        if ((itemName != "") && (itemName != monitorDef.Name))
        {
          props.Clear();
          AlfaStateMonitorItemDef item = monitorDef.Items.FindByName(itemName);
          if (item != null)
          {
            // The item's context monitor supplies the properties instead. If that monitor is
            // missing the list stays empty.
            AlfaStateMonitorDef monitorDef1 = Cntx.ModelSource.ViewManager.GetMonitorDef(item.ContextMonitor);
            if (monitorDef1 != null)
            {
              StateMonitor.GetMonitoredDateProperties(Cntx, monitorDef1.ClassName, monitorDef1.Properties, props);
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
          // The row value is the property name. Its caption is resolved against contextClass,
          // which is empty unless an item's context monitor was used.
          ds.AddRow(prop.Name)[0].TranslatedDatum = Cntx.GetPropertyCaption(contextClass, prop, true);
        }
        ds.SortByColumn("Name");
        aCtrl.DataSet = ds;
        // An empty stored list means all date properties start checked.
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
      if (bRes)
      {
        try
        {
          CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");
          IAlfaControl propsCtrl = aView.FindControl("Properties");
          if (bGetPropertiesMethodExecuted && propsCtrl != null && propsCtrl.DataSet != null)
          {
            // An empty list means the chosen context offers no date properties, so the exit is
            // cancelled through ErrorState with this message.
            if (propsCtrl.DataSet.Count == 0)
              throw new AlfaSolutionException(SolTr.Translate("Cannot use this monitored context. The property list is empty"));

            // Only checked rows are saved, each by the name in column 0.
            AlfaIntArray selectedIndexes = propsCtrl.DataSet.SelectedIndexes;
            AlfaStrArray selectedProps = new AlfaStrArray();
            for (int i = 0; i < selectedIndexes.Count; i++)
            {
              selectedProps.Add(propsCtrl.DataSet[selectedIndexes[i]].GetString(0, false));
            }
            Cntx.PutValue(aView.BaseReference, "Properties", selectedProps.ToCommaString());
          }
        }
        catch (Exception ex)
        {
          aView.ErrorState.Set(ex, AppError.Cancelled);
        }
      }
    }
  }
}
