/*
 * Records the edited object's Status when the view opens. On a confirmed close it checks the
 * StartDate/EndDate pair and passes the recorded status, together with the object reference, to
 * CommonUtil.CheckReleaseStatus. OnEnterView must run before OnExitView on the same handler
 * instance for that status to be set.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class MasterPlatformEditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Holds the Status read at entry. It stays empty if OnEnterView threw or never ran.
        /// </summary>
        string releaseStatus = "";

        public MasterPlatformEditorHandler() : base()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                releaseStatus = Cntx.GetStrValue(aView.BaseReference, "Status", false);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }

            try
            {
                CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");
                CommonUtil.CheckReleaseStatus(Cntx, aView.BaseReference, releaseStatus);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
