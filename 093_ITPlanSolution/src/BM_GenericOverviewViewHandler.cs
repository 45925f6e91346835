/*
 * Provides an empty enter-view handler and a control-data handler that clears the requesting
 * control's data. Any failure, including a control that is not an AlfaControl, is reported on the
 * view's error state.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for BM_GenericOverview_ViewHandler.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class BM_GenericOverviewViewHandler : AlfaExecutable
	{
		public BM_GenericOverviewViewHandler()
		{
		}

		/// <summary>
		/// This method is virtual so derived handlers can add work on entering the view.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetDocument(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
				(aCtrl as AlfaControl).ClearData();
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
