/*
 * Editor handler for solution components and business services that adds service start and end
 * date handling to the artifact handler. When a new instance is opened, the dates are copied in
 * after the base handler runs. On a confirmed exit the dates are checked, but only if the base
 * handler reported no error. Exceptions are recorded in the view's error state rather than thrown.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    /// <summary>
    /// This is the basic class for SolutionComponents and BusinessServices
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class SVC_SOL_EditorHandler : ArtifactEditorHandler
    {
        public SVC_SOL_EditorHandler() : base() { }

        /// <summary>
        /// Eventhandler for OnEnterView
        /// </summary>
        /// <param name="aView"></param>
        #region OnEnterView
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            // The base handler runs outside the try block, so its own exceptions are not caught
            // here.
            base.OnEnterView(aView);
            try
            {
                // Dates are copied only for new instances, so existing values are never
                // overwritten on reopen.
                if (Cntx.IsInstanceNew(aView.BaseReference))
                    ArchitecturePlanManager.CopyServiceStartEndDates(Cntx, aView.BaseReference);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }
        #endregion

        /// <summary>
        /// Eventhandler for OnExitView
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="bRes"></param>
        #region OnExitView
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes)
            {
                base.OnExitView(aView, bRes);
                // Skipping the date check after a base error keeps the base handler's error
                // message from being replaced.
                if (aView.ErrorState.IsError)
                    return;

                try
                {
                    ArchitecturePlanManager.CheckServiceStartEndDates(Cntx, aView.BaseReference);
                }
                catch (Exception exc)
                {
                    aView.ErrorState.Set(exc, AppError.Error);
                }
            }
        }
        #endregion
    }
}
