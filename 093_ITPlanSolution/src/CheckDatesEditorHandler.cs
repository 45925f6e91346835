/*
 * When the view closes with OK, the StartDate and EndDate fields are checked through
 * CommonUtil.CheckDates, and any exception from it is recorded as a view error; Cancel skips the
 * check.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class CheckDatesEditorHandler : AlfaExecutable
    {
        public CheckDatesEditorHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes)
            {
                try
                {
                    CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");
                }
                catch (Exception e)
                {
                    aView.ErrorState.Set(e, AppError.Error);
                }
            }
        }
    }
}
