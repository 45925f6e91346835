/*
 * On entering the editor, shows the display image of the object this one is a variant of in the
 * edtVariantOf control; nothing is shown when VariantOf is empty or the control is absent.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
    public class PROCV_EditorHandler: AlfaExecutable
	{
        public PROCV_EditorHandler()
		{}

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaReference variantOf = Cntx.GetRefValue(aView.BaseReference, "VariantOf");
                if (!variantOf.IsEmpty)
                {
                    AlfaControl ctrl = (AlfaControl)aView.FindControl("edtVariantOf");
                    if (ctrl != null)
                        ctrl.Data = Cntx.ModelSource.GetRefImage(variantOf).Image;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
