/*
 * Handles actions for a peripherals relation list. A "ShiftTime" action is passed to
 * ObjectLifeCycleManagerHelper.PrepareShiftOperation together with the current selection, and
 * every other action goes to the ObjectRelationDataSet base handler. Any exception is caught and
 * stored on the presentation object's ErrorState instead of propagating.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRFG_PeripheralsDataSet : ObjectRelationDataSet
    {
        public PRFG_PeripheralsDataSet()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "ShiftTime")
                {
                    ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
    }
}
