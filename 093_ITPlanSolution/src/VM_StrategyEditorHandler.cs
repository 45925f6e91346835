/*
 * On a confirmed exit the strategy's StartDate and EndDate are checked before the base exit;
 * exceptions go to the view's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution {
  [AlfaClassAttribute("EditorHandler")]
  public class VM_StrategyEditorHandler : ArtifactEditorHandler {
    [AlfaMethodAttribute("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes) {

      try {
        if (bRes) {
          CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");
        } 
        base.OnExitView(aView, bRes);

      } catch (Exception ex) {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
