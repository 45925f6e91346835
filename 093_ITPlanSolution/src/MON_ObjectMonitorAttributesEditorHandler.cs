/*
 * Editor handler for object monitor attribute records. It lists the property names written in the
 * chosen monitor definition's comma-separated Properties string. It checks the names stored in the
 * record's Properties field, or all of them when none are stored. Exiting the view does nothing
 * here.
 */
using System;
using AlfaCore;
using QuanoLix;
using ObdaLix;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class MON_ObjectMonitorAttributesEditorHandler : AlfaExecutable
  {
    public MON_ObjectMonitorAttributesEditorHandler()
    { }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetMonitorProperties(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        string monitorDefName = Cntx.GetStrValue(aView.BaseReference, "MonitorDef");
        AlfaStateMonitorDef monitorDef = Cntx.ModelSource.ViewManager.GetMonitorDef(monitorDefName);
        if (monitorDef != null)
        {
          AlfaStrArray props = new AlfaStrArray(monitorDef.Properties, ',');
          AlfaStrArray selectedProps = new AlfaStrArray(Cntx.GetStrValue(aView.BaseReference, "Properties"), ',');
          // With nothing stored, every listed property is checked.
          if (selectedProps.Count == 0)
            selectedProps = props;

          aCtrl.DataSet = Cntx.CreateStringDataSet(props, true, false, false);
          for (int i = 0; i < selectedProps.Count; i++)
          {
            aCtrl.DataSet.Select(selectedProps[i], true);
          }
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Cancelled);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
    }
  }
}
