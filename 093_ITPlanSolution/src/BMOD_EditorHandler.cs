/*
 * Adds level ID handling to the attribute editor for business modules. On entry it creates a
 * LevelID when the instance has none, and after a confirmed exit without errors it updates the
 * numeric level ID through CommonUtil. The base handlers run first in both cases.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class BMOD_EditorHandler : AttributeEditorHandler
	{
		public BMOD_EditorHandler()
		{
		}
	
		#region EditorHandler

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            try
            {
                string levelID = Cntx.GetStrValue(aView.BaseReference, "LevelID");
                // An empty string is the case of a module that has no level ID yet.
                if (levelID == "")
                    BusinessModuleManager.CreateLevelID(Cntx, aView.BaseReference);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView , Boolean bRes)
		{
            base.OnExitView(aView, bRes);

            // If the base handler failed to save, the level number update is skipped.
            if (aView.ErrorState.IsError)
                return;

            if (bRes)
            {
                try
                {
                    CommonUtil.UpdateLevelIDNum(Cntx, aView.BaseReference);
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
