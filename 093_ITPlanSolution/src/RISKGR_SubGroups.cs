/*
 * Handles a group's sub-group list: the base relation handler creates each sub-group, which then
 * inherits the parent group's RiskTemplate.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class RISKGR_SubGroups : ObjectRelationDataSet
    {
        public RISKGR_SubGroups() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                base.OnCreateInstance(anObject, anInfo);
                // Runs after base creation so that anInfo.Instance exists.
                anInfo.Instance.PutValue("RiskTemplate", Cntx.GetRefValue(anObject.BaseReference, "RiskTemplate"));
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }
    }
}
