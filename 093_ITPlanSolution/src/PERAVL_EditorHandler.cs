/*
 * When the view is confirmed, CommonUtil.CheckDates validates the StartDate and EndDate fields,
 * and any exception is stored in the view's error state. OnEnterView does no work, and a cancelled
 * view skips the check.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class PERAVL_EditorHandler : AlfaExecutable
	{
        public PERAVL_EditorHandler()
        { }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes == false)
            {
                return;
            }

            try 
            {
                CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc);
            }
		}
	}
}
