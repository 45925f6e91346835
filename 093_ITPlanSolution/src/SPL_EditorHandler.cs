/*
 * When the view opens, this editor remembers the ICTObject reference. On a confirmed exit that
 * passes the base validation, it checks the object domain and the dates, and it passes a changed
 * ICTObject reference to ICTObjectVersionManager.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class SPL_EditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// Snapshot of ICTObject taken on entry; it stays empty if OnEnterView stops early.
        /// </summary>
        private AlfaReference ictObject = AlfaReference.Empty;

        public SPL_EditorHandler() { }

        #region Eventhandler

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            // Stops if the base entry reported an error, so the snapshot is not taken.
            if (aView.ErrorState.IsError)
                return;

            try
            {
                ictObject = Cntx.GetRefValue(aView.BaseReference, "ICTObject");
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes) { return; }

            // The base exit runs outside the try; the error check that follows stops further
            // validation once it has failed.
            base.OnExitView(aView, bRes);

            if (aView.ErrorState.IsError)
                return;

            try
            {
                ValidateObjectDomain(aView);
                CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");

                AlfaReference ictObj = Cntx.GetRefValue(aView.BaseReference, "ICTObject");
                // Compares the current reference with the snapshot; when the snapshot was never
                // taken, any non-empty reference counts as changed.
                if (!ictObject.Equals(ictObj))
                {
                    ICTObjectVersionManager.ChangeICTObject(Cntx, aView.BaseReference, ictObj);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion Eventhandler
    }

}
