/*
 * Runs CheckControlsLoop on the base object and the instance being added before the base add; if
 * the check throws, nothing is added and the error is recorded.
 */
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class CMPLC_ControlsDataSet : CMPL_ControlsDataSet
  {

    public CMPLC_ControlsDataSet()
    {
    }
    
    
    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try {
        manager.CheckControlsLoop(anObject.BaseReference, anInfo.Reference);
        base.OnAddInstance(anObject, anInfo);
      }
      catch(Exception e)
      {
        anObject.ErrorState.Set(e);            
      }
    }
  }

}
