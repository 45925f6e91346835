/*
 * On a confirmed, error-free exit, calls QuestionnaireIndicatorManager.UpdateAnswerSortNumber for
 * the view's record and reports any failure on the view instead of throwing.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class ANSW_EditorHandler : AlfaExecutable
	{
		public ANSW_EditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public virtual void OnExitView(IAlfaView aView, bool bRes)
		{
			if (!bRes) return;
			if (aView.ErrorState.IsError) return;

			try {
				QuestionnaireIndicatorManager.UpdateAnswerSortNumber(Cntx, aView.BaseReference);
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
