/*
 * On a confirmed exit, checks the template's yellow and red deviation percentages. Each must lie
 * in 0 to 100 inclusive, and yellow may not exceed red. A failure records a translated exception
 * in the view's error state and skips the base exit.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution {
  [AlfaClassAttribute("EditorHandler")]
  public class VM_GoalIndicatorTemplateEditorHandler : ArtifactEditorHandler {
    [AlfaMethodAttribute("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes) {

      try {
        if (bRes) {
          double devYellow = Cntx.GetRealValue(aView.BaseReference, "DeviationYellow");
          double devRed = Cntx.GetRealValue(aView.BaseReference, "DeviationRed");
          if (devYellow < 0 || devYellow > 100) {
            throw new AlfaSolutionException(string.Format(SolTr.Translate("Deviation '{0}' must be between 0 and 100."), "Yellow"));
          }
          if (devRed < 0 || devRed > 100) {
            throw new AlfaSolutionException(string.Format(SolTr.Translate("Deviation '{0}' must be between 0 and 100."), "Red"));
          }
          // Equal values pass, while yellow 20 with red 10 is rejected.
          if (devYellow > devRed) {
            throw new AlfaSolutionException(string.Format(SolTr.Translate("Deviation '{0}' may not be smaller than '{1}'."), "Red", "Yellow"));
          }
        }
        base.OnExitView(aView, bRes);

      } catch (Exception ex) {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
