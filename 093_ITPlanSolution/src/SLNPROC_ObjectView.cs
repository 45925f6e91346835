/*
 * For a process whose Solution has a recorded ARIS import time, removes the General, Business and
 * Information buttons. Processes with no Solution, or with no import time, keep them.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("ObjectViewHandler")]
  public class SLNPROC_ObjectView : ArtifactObjectView
  {
    public SLNPROC_ObjectView() : base()
    {
    }

    [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
    public override void OnEnter(AlfaObjectView anObjView)
    {
      base.OnEnter(anObjView);

      var aris = Cntx.GetRefValue(anObjView.BaseReference, "Solution");
      if (AlfaReference.IsNullOrEmpty(aris))
        return;

      // DateTime.MinValue is read as "never imported", so the buttons stay.
      if (Cntx.GetDateTimeValue(aris, "ARIS_IMPORT_TIME") == DateTime.MinValue)
        return;

      AlfaButton but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("SLNPROC_General");
      if (but != null)
        but.Parent.MenuItems.Remove(but);
      but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("SLNPROC_Business");
      if (but != null)
        but.Parent.MenuItems.Remove(but);
      but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("SLNPROC_Information");
      if (but != null)
        but.Parent.MenuItems.Remove(but);
    }
  }
}
