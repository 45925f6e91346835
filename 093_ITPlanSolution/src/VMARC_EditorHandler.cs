/*
 * Fills the From and To fields of a relation editor with the names of the nodes at the Tail and
 * Head of the edited object, and captions each field with that node's translated stereotype inside
 * a translated "From {0}" or "To {0}" pattern. Errors are reported on the view.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// EditorHandler class VMARC_EditorHandler
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class VMARC_EditorHandler : AlfaExecutable
    {
        public VMARC_EditorHandler()
            : base()
        {
        }
        #region Event Handlers
        /// <summary>
        /// [EditorHandler] OnEnterView event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Tail feeds the From field and Head feeds the To field, each read through a
                // reference on the edited object.
                AlfaReference nodeRef = Cntx.GetRefValue(aView.BaseReference, "Tail");
                IAlfaControl ctrl = aView.FindControl("From");
                // A form without the From or To control skips that half only; the two ends are
                // handled independently.
                if (ctrl != null)
                {
                    ctrl.Data = Cntx.GetStrValue(nodeRef, "Name");
                    string fromStereotype = Tr.TranslateMM(Cntx.GetStrValue(nodeRef, "Stereotype"));
                    ctrl.Caption = string.Format(SolTr.Translate("From {0}"), fromStereotype);
                }

                nodeRef = Cntx.GetRefValue(aView.BaseReference, "Head");
                ctrl = aView.FindControl("To");
                if (ctrl != null)
                {
                    ctrl.Data = Cntx.GetStrValue(nodeRef, "Name");
                    string toStereotype = Tr.TranslateMM(Cntx.GetStrValue(nodeRef, "Stereotype"));
                    ctrl.Caption = string.Format(SolTr.Translate("To {0}"), toStereotype);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion Event Handlers
    }
}
