/*
 * Deletes a master plan through ITMasterPlanManager.DeleteMasterPlan when OnDeleteInstance fires.
 * It overrides the ObjectRelationDataSet handler without calling the base handler and records any
 * failure in ErrorState.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITMP_Objects : ObjectRelationDataSet
    {
        public ITMP_Objects()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            
            try
            {
                ITMasterPlanManager.DeleteMasterPlan(Cntx, anInfo.Reference);
            }
            catch (Exception E)
            {
                anObject.ErrorState.Set(E, AppError.Error);
            }
        }

    }
}
