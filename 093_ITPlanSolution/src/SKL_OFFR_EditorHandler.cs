/*
 * On entry this editor disables the StartDate and EndDate controls when the view globals hold no
 * TmpSkill entry, so dates can't be edited without a skill. On a confirmed exit it runs the shared
 * date check. Failures in either handler are recorded in the view's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;
using ITPlanSolution;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	    public class SKL_OFFR_EditorHandler : AlfaExecutable
	    {
	        public SKL_OFFR_EditorHandler() { }

	        #region Eventhandler

	        [AlfaMethod("EditorHandler", "OnEnterView")]
	        public void OnEnterView(IAlfaView aView)
	        {
	            try
	            {
	                // The controls are disabled rather than hidden, so the dates stay visible.
	                // Each control is null-checked because the view may lack either one.
	                if (aView.Globals["TmpSkill"] == null)
	                {
	                    // Don't edit dates without a skill.
	                    IAlfaControl ctrl = aView.FindControlByProperty("StartDate");
	                    if (ctrl != null)
	                        ctrl.Enabled = false;

	                    ctrl = aView.FindControlByProperty("EndDate");
	                    if (ctrl != null)
	                        ctrl.Enabled = false;
	                }
	            }
	            catch (Exception ex)
	            {
	                aView.ErrorState.Set(ex, AppError.Error);
	            }
	        }

	        [AlfaMethod("EditorHandler", "OnExitView")]
	        public void OnExitView(IAlfaView aView, bool bRes)
	        {
	            // Nothing is checked when bRes is false.
	            if (!bRes) { return; }

	            try
	            {
	                CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");
	            }
	            catch (Exception ex)
	            {
	                aView.ErrorState.Set(ex, AppError.Error);
	            }
	        }

	        #endregion Eventhandler
	    }
}
