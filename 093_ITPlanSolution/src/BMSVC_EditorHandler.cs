/*
 * Shows the owner of a service in the artifact editor; the owner is the Offeror unless a Requester
 * is set. OnEnterView resolves ownerRef and bRequester, and OnGetOwnerName then writes the owner's
 * Name into the control, so its output depends on entry having run first.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BMSVC_EditorHandler : ArtifactEditorHandler
    {

        /// <summary>
        /// Empty until entry, and it stays empty when neither reference is set, in which case the
        /// owner control is left untouched.
        /// </summary>
        private AlfaReference ownerRef = AlfaReference.Empty;
        private bool bRequester = false;

        public BMSVC_EditorHandler()
        {
        }

        #region EditorHandler

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                base.OnEnterView(aView);
                ownerRef = Cntx.GetRefValue(aView.BaseReference, "Offeror");
                bRequester = false;

                //may be from request
                AlfaReference ownerRef2 = Cntx.GetRefValue(aView.BaseReference, "Requester");
                // Requester takes precedence, so when both references are set the Requester is
                // shown and the caption changes.
                if (!ownerRef2.IsEmpty)
                {
                    ownerRef = ownerRef2;
                    bRequester = true;
                }

                IAlfaControl ctrl = aView.FindControl("Offeror");
                if (ctrl != null)
                {
                    string offer = SolTr.Translate("Offeror");
                    // Only the Requester case changes the caption; otherwise the control keeps its
                    // defined caption.
                    if (bRequester)
                        ctrl.Caption = SolTr.Translate("Requester");
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }


        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetOwnerName(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // With no owner the control's data is not overwritten.
                if (!ownerRef.IsEmpty)
                {
                    string owner = Cntx.GetStrValue(ownerRef, "Name");
                    aCtrl.Data = owner;
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }


        #endregion
    }
}
