/*
 * On entry this editor registers the instance's Solution reference as the status object before the
 * inherited process entry logic runs, and it records failures in the view's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class SLNPROC_EditorHandler : PROC_EditorHandler
	{
		public SLNPROC_EditorHandler() { }

		#region Eventhandler

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			try
			{
				// beinhaltende Instanz setzen
				SetStatusObject(Cntx.GetRefValue(aView.BaseReference, "Solution"));

				base.OnEnterView(aView);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		#endregion Eventhandler
	}
}
