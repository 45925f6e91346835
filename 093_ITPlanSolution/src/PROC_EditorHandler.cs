/*
 * Adds level-ID upkeep to the artifact editor handler. Entering the view creates a level ID when
 * the object has none, and a confirmed exit updates the level-ID number before validating the
 * object's domain.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
    public class PROC_EditorHandler : ArtifactEditorHandler
	{
        public PROC_EditorHandler()
		{}

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            // The base entry logic runs before the level-ID check, and its own errors are handled
            // there.
            base.OnEnterView(aView);

            try
            {
                //When in this view, create the level ID if LevelID is empty
                if (Cntx.GetStrValue(aView.BaseReference, "LevelID") == "")
                    CommonUtil.CreateLevelID(Cntx, aView.BaseReference);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // The base exit handler runs first; if it flagged an error, or the dialog was
            // cancelled, the level-ID update and domain check are skipped.
            base.OnExitView(aView, bRes);

            if (aView.ErrorState.IsError)
               return;

            if (!bRes)
                return;

            try
            {
                // The number is updated before ValidateObjectDomain, so the domain check runs on
                // the updated object.
                CommonUtil.UpdateLevelIDNum(Cntx, aView.BaseReference);
                ValidateObjectDomain(aView);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
