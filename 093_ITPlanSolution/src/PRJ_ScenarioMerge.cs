/*
 * On confirmation, merges a project scenario into its base project and records the outcome. The
 * Object and SubObject strings stored on the view's object become references passed to
 * MergeScenario. The translated result message, plus any warnings the merge collected, is written
 * to SystemComments.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class PRJ_ScenarioMerge : AlfaExecutable
  {
    public PRJ_ScenarioMerge()
    {
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      if (!bRes)
        return;

      try
      {
        ProjectScenarioManager scenarioMgr = new ProjectScenarioManager(Cntx);
        AlfaReference rObject = new AlfaReference(Cntx.GetStrValue(aView.BaseReference, "Object"));
        AlfaReference rSob = new AlfaReference(Cntx.GetStrValue(aView.BaseReference, "SubObject"));
        scenarioMgr.MergeScenario(rObject, rSob);
        string info = SolTr.Translate("The project scenario has been merged with the base project.");
        // Warnings mean the inventory architecture changed after the scenario was created; they
        // are appended on new lines.
        if (scenarioMgr.Warnings.Count > 0)
        {
          info += "\r\n" + SolTr.Translate("The inventory architecture has been changed after the project scenario was created.");
          info += "\r\n" + scenarioMgr.Warnings.ToString();
        }
        Cntx.PutValue(aView.BaseReference, "SystemComments", info);
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
