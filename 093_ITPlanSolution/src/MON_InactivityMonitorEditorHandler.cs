/*
 * Inactivity monitor editor: a confirmed exit only checks StartDate against EndDate, and
 * definition lists keep only classes with auditing on.
 */
using System;
using AlfaCore;
using ObdaLix;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class MON_InactivityMonitorEditorHandler : MON_MonitorEditorHandler
  {
    public MON_InactivityMonitorEditorHandler()
    { }

    [AlfaMethod("EditorHandler", "OnExitView")]
    override public void OnExitView(IAlfaView aView, bool bRes)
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
    /// <summary>
    /// The base item list calls this with bCheckEnabled false, so there only null, class existence
    /// and Audit are checked.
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
