/*
 * Removes the backup button from a business process model's view unless the model's Status is one
 * of the retired statuses configured for "SolutionBusinessProcessModel".
 */
using System;

using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
  [AlfaClass("ObjectViewHandler")]
  public class SLNPRMD_ObjectView : ArtifactObjectView
  {
    public SLNPRMD_ObjectView() : base()
    {
    }

    [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
    public override void OnEnter(PrideRen.AlfaObjectView anObjView)
    {
      base.OnEnter(anObjView);

      // The comma-separated retired status set is split into entries, and Status is matched
      // against whole entries.
      AlfaStrArray retiredStatuses = new AlfaStrArray(Cntx.ReleaseStatusManager.GetRetiredStatusSet("SolutionBusinessProcessModel"), ',');
      string status = Cntx.GetStrValue(anObjView.BaseReference, "Status", false);
      if (!retiredStatuses.Contains(status))
      {
        AlfaButton but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("SLNPRMD_Backup");
        if (but != null)
          but.Parent.MenuItems.Remove(but);
      }
    }
  }
}
