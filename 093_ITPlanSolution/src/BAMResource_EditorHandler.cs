/*
 * On entering the view, puts the context's custom monetary unit into the MonetaryUnit control, and
 * a view without that control is left as it is. Errors are recorded on the view's error state.
 * Leaving the view does nothing.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;
using ZendeLin;
using Lucene.Net.Search;
using Lucene.Net.Index;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BAMResource_EditorHandler : AlfaExecutable
    {
        public BAMResource_EditorHandler()
        {

        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                SetCustomUnitControls(aView);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
        }

        //--
        protected void SetCustomUnitControls(IAlfaView aView)
        {
        	IAlfaControl ctrl = aView.FindControl("MonetaryUnit");
        	if (ctrl != null)
        		ctrl.Data = Cntx.CustomUnitManager.MonetaryUnit;
        }
    }
}
