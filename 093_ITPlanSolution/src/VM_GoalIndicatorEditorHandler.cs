/*
 * Entering reads whether the edited object's traffic lights are set manually and enables
 * CurrentLight only then. A confirmed exit passes that flag to the indicator value computation.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution {
  [AlfaClassAttribute("EditorHandler")]
  public class VM_GoalIndicatorEditorHandler : AlfaExecutable {
    /// <summary>
    /// Set in OnEnterView and read in OnExitView, so the exit relies on the entry having run.
    /// </summary>
    bool bSetTrafficLightManually;

    [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
    public virtual void OnEnterView(IAlfaView aView) {

      try {

        bSetTrafficLightManually = ValueManager30.IsManuallySettingOfTrafficLights(Cntx, aView.BaseReference);
        IAlfaControl ctrlCurrentLight = aView.FindControl("CurrentLight");
        if (ctrlCurrentLight != null) {
          ctrlCurrentLight.Enabled = bSetTrafficLightManually;
        }

      } catch (Exception ex) {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnExitView")]
    public virtual void OnExitView(IAlfaView aView, bool bRes) {

      try {
        if (bRes) {
          ValueManager30.ComputeIndicatorValues(Cntx, aView.BaseReference, bSetTrafficLightManually);
        }

      } catch (Exception ex) {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
