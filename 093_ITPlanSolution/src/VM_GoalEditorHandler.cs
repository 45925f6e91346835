/*
 * Editor handler for a goal view: on entry the LeadingGoal control is enabled only if looking up
 * the edited object's leading relation objects succeeds. On a confirmed exit, StartDate and
 * EndDate are checked before the base exit runs. Exceptions go to the view's error state instead
 * of propagating.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution {
  [AlfaClassAttribute("EditorHandler")]
  public class VM_GoalEditorHandler : ArtifactEditorHandler {
    [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
    public override void OnEnterView(IAlfaView aView) {

      try {
        IAlfaControl LeadingGoal = aView.FindControl("LeadingGoal");
        if (LeadingGoal != null) {
          LeadingGoal.Enabled = false;
          AlfaReference firstLeading = null, lastLeading = null;
          int numberOfLeadingRelation = 0;
          // The out values are not used; only whether the lookup throws decides the control state.
          try {
            ValueManager30.GetLeadingRelationObjects(Cntx, aView.BaseReference,
              ref firstLeading, ref lastLeading, ref numberOfLeadingRelation);
            LeadingGoal.Enabled = true;
          } catch {
            LeadingGoal.Enabled = false;
          }
        }
        base.OnEnterView(aView);

      } catch (Exception ex) {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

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
