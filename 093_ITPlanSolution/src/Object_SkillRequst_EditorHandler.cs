/*
 * On entering the view, looks up the skill request's requestor and stores its instance and start
 * and end dates in inherited fields. For a new request, it prefills the request's dates from them.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class Object_SkillRequst_EditorHandler : SKLR_EditorHandler
    {
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                // A fresh currency manager is created on each view entry.
                curMngr = new CurrencyManager(Cntx);
                AlfaReference requestorRef = Cntx.GetRefValue(aView.BaseReference, "Requestor");
                // When no requestor is set, the requestor fields are left untouched and no dates
                // are prefilled.
                if (!requestorRef.IsEmpty)
                {
                    requestorInst = Cntx.GetInstance(requestorRef);
                    requestorStart = Cntx.GetDateTimeValue(requestorInst,"StartDate");
                    requestorEnd = Cntx.GetDateTimeValue(requestorInst, "EndDate");

                    // When a Skill Requst is created, its start and end dates are autofilled with
                    // the requestor's start and end dates.
                    if (Cntx.IsInstanceNew(aView.BaseReference))
                    {
                        Cntx.PutValue(aView.BaseReference, "StartDate", requestorStart);
                        Cntx.PutValue(aView.BaseReference, "EndDate", requestorEnd);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is recorded on the view's error state.
                aView.ErrorState.Set(ex);
            }
        }
    }
}
