/*
 * Enables or disables the action buttons of a workflow step profile, based on the step's state,
 * its lock and who is signed on, and handles the ReleaseLock action. On each data load the step's
 * workflow is looked up; without one, all step buttons and ShowDiagram are disabled. Otherwise a
 * step is actionable when it is Pending, is unlocked or locked by the current user, and the
 * current user or a proxy for the workflow is signed on but not signed off. Each button is then
 * further gated by the step's Buttons flags, and delegate and refuse also require that the step is
 * not a start step.
 */
using System;

using QuanoLix;
using AlfaCore;
using ITPlanSolution;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class WFS_ProfileHandler : ObjectProfileHandler_30
	{
		protected AlfaReference userRef = AlfaReference.Empty;
		protected AlfaReference workflowRef = AlfaReference.Empty;

		public WFS_ProfileHandler() { }

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetProfileData(AlfaPresentationProfile anObject)
		{
			try
			{
				base.OnGetProfileData(anObject);

				// The current user is fetched once and kept for later loads and for the
				// ReleaseLock check.
				if (userRef.IsEmpty) userRef = Cntx.GetCurrentUser().Reference;

				string state = Cntx.GetStrValue(anObject.BaseReference, "State");
				AlfaRefArray signOnUsers = Cntx.GetRefArrayValue(anObject.BaseReference, "SignOnUsers");
				AlfaRefArray signOffUsers = Cntx.GetRefArrayValue(anObject.BaseReference, "SignOffUsers");
				workflowRef = Cntx.GetRefValue(anObject.BaseReference, "Workflow");

				AlfaSelectSql sql = new AlfaSelectSql("Workflow", workflowRef, "Name");
				AlfaDataSet dset = Cntx.GetDataSet(sql);
				string workflowName;
				if (dset.Count == 0)
				{
					EnableButtons(anObject, false);
					AlfaButton btnShowDiag = anObject.FindButtonByName("ShowDiagram");
					if (btnShowDiag != null) btnShowDiag.Enabled = false;
					return;
				}
				
				workflowName = dset.GetString(0, "Name");

				AlfaReference locker = Cntx.GetRefValue(anObject.BaseReference, "Locker");
				int buttons = Cntx.GetIntValue(anObject.BaseReference, "Buttons");

				bool enabled = state.Equals(AlfaWorkflowStep.States.Pending.ToString()) &&
					(locker.IsEmpty || locker.Equals(userRef));
				
				if (enabled)
				{
					enabled = false;
					// Candidates are the proxy persons for this workflow name plus the current
					// user, and enabled ends true as soon as one of them is signed on and not
					// signed off. For example, if only a proxy is in SignOnUsers and not in
					// SignOffUsers, the current user still gets the buttons.
					AlfaRefArray candidates = Cntx.ModelSource.RightsManager.Proxies.Get(AlfaPersonProxy.Categories.Workflows, workflowName, true).GetAllPersons();
					candidates.Add(userRef);
					candidates.RemoveDuplications();
					for (int i = 0; i < candidates.Count; i++)
					{
						enabled = (signOnUsers.Contains(candidates[i]) && !signOffUsers.Contains(candidates[i]));
						if (enabled) break;
					}
				}

				EnableButtons(anObject, enabled);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		private void EnableButtons(AlfaPresentationProfile anObject, bool bEnabled)
		{
			AlfaReference locker = Cntx.GetRefValue(anObject.BaseReference, "Locker");
			AlfaWorkflowStepTemplate.Buttons buttons = (AlfaWorkflowStepTemplate.Buttons)Cntx.GetIntValue(anObject.BaseReference, "Buttons");
			bool startStep =  Cntx.GetBoolValue(anObject.BaseReference, "StartStep");

			AlfaButton btn = anObject.FindButtonByName("PerformWorkflowStep");
			if (btn != null) btn.Enabled = bEnabled && buttons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_PERFORM);

			btn = anObject.FindButtonByName("ConfirmWorkflowStep");
			if (btn != null) btn.Enabled = bEnabled && buttons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_CONFIRM);

			btn = anObject.FindButtonByName("DelegateWorkflowStep");
			if (btn != null)
				btn.Enabled = bEnabled && !startStep && buttons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_DELEGATE);
			
			btn = anObject.FindButtonByName("RefuseWorkflowStep");
			if (btn != null) 
				btn.Enabled = bEnabled && !startStep && buttons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_REFUSE);

			btn = anObject.FindButtonByName("CompleteWorkflowStep");
			if (btn != null) btn.Enabled = bEnabled && buttons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_COMPLETE);

			btn = anObject.FindButtonByName("ReleaseLock");
			// ReleaseLock is offered only when the step is not actionable and the current user
			// holds the lock, for example a step this user locked that is no longer Pending.
			if (btn != null) btn.Enabled = !bEnabled && locker.Equals(userRef);
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "ReleaseLock":
						{
							AlfaWorkflow.UnlockStep(Cntx.ModelSource, anObject.BaseReference);
							anInfo.Message = SolTr.Translate("The workflow lock has been released.");
							// Refresh reloads the profile, so the buttons are recomputed with the
							// lock released.
							anInfo.NextOperation = ButtonOperation.Refresh;
						}
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
