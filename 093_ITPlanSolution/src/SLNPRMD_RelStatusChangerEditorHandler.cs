/*
 * Handles release status changes for SolutionBusinessProcessModel. Before delegating to the base
 * exit, it rejects a status cycle in which the approved status, when chosen as the target, is also
 * part of the editable set. After a confirmed change, the solution model is unfrozen for an
 * editable target other than Under Review.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class SLNPRMD_RelStatusChangerEditorHandler : ObjectReleaseStatusEditorHandler
	{
		public SLNPRMD_RelStatusChangerEditorHandler() { }

		#region Eventhandler

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			try
			{
				string aDestState = aView.GetControlValue("NewStatus");
				string aCatStatus = Cntx.ReleaseStatusManager.GetApprovedStatus("SolutionBusinessProcessModel");

				AlfaStrArray EditableSetStates = new AlfaStrArray(Cntx.ReleaseStatusManager.GetEditableStatusSet("SolutionBusinessProcessModel"), ',');

				// Example: if the approved status is A and the editable set contains A, choosing A
				// throws before the base handler runs; choosing any other target passes this
				// check.
				if ((aDestState == aCatStatus) && EditableSetStates.Contains(aCatStatus))
				    throw new AlfaSolutionException(SolTr.Translate("Incorrect configuration of the status cycle for the class Solution Business Process Model. An 'ApprovedStatus' is not allowed to be part of the 'EditableStatusSet'."));
				
				base.OnExitView(aView, bRes);

				// curStatus is inherited from the base handler; a target equal to it means no
				// change, so nothing is unfrozen.
				if (bRes && !aDestState.Equals(curStatus))
				{
					if (EditableSetStates.Contains(aDestState) && aDestState != "Under Review")
					{
						BusinessProcessPlanManager.GetFromGlobals(Cntx, aView.Globals).UnfreezeSolutionModel(aView.BaseReference, aDestState);
					}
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
