/*
 * Extends the project editor for scenarios: after the base save succeeds, a newly created scenario
 * is filled from its owner project.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class PRJ_Scenario_EditorHandler : PRJ_EditorHandler
  {
    public PRJ_Scenario_EditorHandler()
    {
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes)
    {
      if (!bRes)
        return;
      base.OnExitView(aView, bRes);
      if (aView.ErrorState.IsError)
        return;

      try
      {
        // Only new scenarios are built; for existing ones nothing runs after the base save.
        if (Cntx.IsInstanceNew(aView.BaseReference))
        {
          ProjectScenarioManager scenarioMgr = new ProjectScenarioManager(Cntx);
          AlfaReference prjRef = Cntx.GetRefValue(aView.BaseReference, "ScenarioOwner");
          // Without a ScenarioOwner there is nothing to copy from, so the save is reported as an
          // error.
          if (prjRef.IsEmpty)
            throw new AlfaSolutionException(SolTr.Translate("Base project has not been found."));
          scenarioMgr.CreateScenario(prjRef, aView.BaseReference);
        }
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
