/*
 * Shows the event history of one workflow and sets which workflow control buttons are enabled.
 * OnGetData reads the workflow and stores it in the presentation object's globals. It then calls
 * EnableButtons, which depends on the workflow and user fields set just before. The event query
 * can be narrowed by event types and step names taken from the context object. Each row then
 * receives its step caption, the step template's confirmation type, a translated event name and a
 * translated message.
 */
using System;
using System.Text;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using MibeNor;


namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for WF_Events.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class WF_Events : AlfaSolutionPresentationObject
	{
		/// <summary>
		/// Read again on each OnGetData. EnableButtons uses its Owner and State, so it must be
		/// assigned before that call.
		/// </summary>
		protected AlfaWorkflow workflow;
		/// <summary>
		/// The current user, looked up only once per handler instance, on the first OnGetData.
		/// </summary>
		protected AlfaReference userRef = AlfaReference.Empty;

		public WF_Events()
			: base()
		{
		}

		/// <summary>
		/// Maps an event type to a translated caption. Types without a case, such as
		/// StepResponsibilityRescanned, fall back to the untranslated enum name.
		/// </summary>
		public static string TranslateEventType(AlfaWorkflowEvent.Types eventType)
		{
			switch (eventType)
			{
				case AlfaWorkflowEvent.Types.Error:
					return SolTr.Translate("Error");
				case AlfaWorkflowEvent.Types.StepCanceled:
					return SolTr.Translate("Step Canceled");
				case AlfaWorkflowEvent.Types.StepConfirmed:
					return SolTr.Translate("Step Confirmed");
				case AlfaWorkflowEvent.Types.StepDelegated:
					return SolTr.Translate("Step Delegated");
				case AlfaWorkflowEvent.Types.StepEntered:
					return SolTr.Translate("Step Entered");
				case AlfaWorkflowEvent.Types.StepExited:
					return SolTr.Translate("Step Exited");
				case AlfaWorkflowEvent.Types.StepExpired:
					return SolTr.Translate("Step Expired");
				case AlfaWorkflowEvent.Types.StepPerformed:
					return SolTr.Translate("Step Performed");
				case AlfaWorkflowEvent.Types.StepRefused:
					return SolTr.Translate("Step Refused");
				case AlfaWorkflowEvent.Types.Resolved_StepResponsiblesNotFound:
					return SolTr.Translate("Resolved Step Responsibles Not Found");
				case AlfaWorkflowEvent.Types.WorkflowFinished:
					return SolTr.Translate("Workflow Finished");
				case AlfaWorkflowEvent.Types.WorkflowResumed:
					return SolTr.Translate("Workflow Resumed");
				case AlfaWorkflowEvent.Types.WorkflowStarted:
					return SolTr.Translate("Workflow Started");
				case AlfaWorkflowEvent.Types.WorkflowSuspended:
					return SolTr.Translate("Workflow Suspended");
				case AlfaWorkflowEvent.Types.WorkflowTriggered:
					return SolTr.Translate("Workflow Triggered");
				case AlfaWorkflowEvent.Types.WorkflowTriggeredAndWait:
					return SolTr.Translate("Workflow Triggered And Wait");
				case AlfaWorkflowEvent.Types.WorkflowUpdated:
					return SolTr.Translate("Workflow Updated");
				case AlfaWorkflowEvent.Types.WorkflowWithdrawn:
					return SolTr.Translate("Workflow Withdrawn");
			}
			return eventType.ToString();
		}

		/// <summary>
		/// Same pattern for confirmation types: values without a case return their enum name.
		/// </summary>
		private string TranslateConfirmationType(AlfaWorkflowStepTemplate.ConfirmTypes confirmationType)
		{
			switch( confirmationType )
			{
				case AlfaWorkflowStepTemplate.ConfirmTypes.SingleUser:
					return SolTr.Translate("Single User");
				case AlfaWorkflowStepTemplate.ConfirmTypes.AllUsers:
					return SolTr.Translate("All Users");
				case AlfaWorkflowStepTemplate.ConfirmTypes.SingleUserOfEachUserGroup:
					return SolTr.Translate("Single User Of Each User Group");
			}
			return confirmationType.ToString();
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				workflow = AlfaWorkflow.ReadWorkflow(Cntx, anObject.BaseReference);
				anObject.Globals["Workflow"] = workflow;
				if (userRef.IsEmpty)
					this.userRef = Cntx.GetCurrentUser().Reference;
				EnableButtons(anObject);

				string events = "WorkflowEventTable.Step,WorkflowEventTable.Type,WorkflowEventTable.ActorInfo,WorkflowEventTable.AffectedActorsInfo,WorkflowEventTable.AffectedObjectsInfo,WorkflowEventTable.Message,WorkflowEventTable.TimeStamp,WorkflowStep.ID";
				string orderBy = "WorkflowEventTable.TimeStamp";

				// Event types and step names come as text lists from the context object. An empty
				// list adds no filter for that column.
				string eventTypes = Cntx.GetStrValue(anObject.ContextReference, "Events");
				AlfaStrArray allowedEvents = new AlfaStrArray();
				allowedEvents.SetFromText(eventTypes);

				eventTypes = Cntx.GetStrValue(anObject.ContextReference, "Steps");
				AlfaStrArray allowedSteps = new AlfaStrArray();
				allowedSteps.SetFromText(eventTypes);

				AlfaSql asql = new AlfaSql("WorkflowEventTable", events, orderBy);
				// A left join keeps events whose Step matches no WorkflowStep row; for those
				// events the step columns are empty.
				asql.Join = "LEFTJOIN WorkflowStep ON WorkflowEventTable.Step = WorkflowStep.RefStr";
				asql.Where = "WorkflowEventTable.Workflow CONTAINS " + workflow.Reference.ToSqlString();
				// Conditions are only separated by spaces here. They are wrapped into a single
				// (AND ...) group below, following the prefix style of the Where syntax.
				if (allowedEvents.Count > 0)
					asql.Where += " " + AlfaSql.GetLikeORSql("WorkflowEventTable.Type", allowedEvents);
				if (allowedSteps.Count > 0)
					asql.Where += " " + AlfaSql.GetLikeORSql("WorkflowStep.Name", allowedSteps);
				asql.Where = "(AND " + asql.Where + ")";

				AlfaDataSet ds = Cntx.GetDataSet(asql);
				// These two columns are computed and filled per row in the loop below.
				ds.AddColumn("WorkflowEventTable.StepName", AlfaValueType.String, false);
				ds.AddColumn("WorkflowEventTable.ConfirmType", AlfaValueType.String, false);

				ds.Info = new AlfaDataSetInfo();
				ds.Info.VariableRowHeight = true;
				ds.Info.CreateColInfo(SolTr.Translate("Event"), ds.GetColIndex("WorkflowEventTable.Type"));
				ds.Info.CreateColInfo(SolTr.Translate("Workflow Step"), ds.GetColIndex("WorkflowEventTable.StepName"));
				ds.Info.CreateColInfo(SolTr.Translate("Workflow Step ID"), ds.GetColIndex("WorkflowStep.ID"));
				ds.Info.CreateColInfo(SolTr.Translate("Initiator of Action"), ds.GetColIndex("WorkflowEventTable.ActorInfo"));
				ds.Info.CreateColInfo(SolTr.Translate("Affected Users"), ds.GetColIndex("WorkflowEventTable.AffectedActorsInfo"));
				ds.Info.CreateColInfo(SolTr.Translate("Confirmation Type"), ds.GetColIndex("WorkflowEventTable.ConfirmType"), 15); // 15 -> just fast fix
				ds.Info.CreateColInfo(SolTr.Translate("Message"), ds.GetColIndex("WorkflowEventTable.Message"));
				ds.Info.CreateColInfo(SolTr.Translate("Time Stamp"), ds.GetColIndex("WorkflowEventTable.TimeStamp"));

				// prevod naziva koraka i prevod naziva dogadjaja
				for (int i = 0; i < ds.Count; i++)
				{
					AlfaReference stepRef = ds.GetReference(i, "WorkflowEventTable.Step");
					// When ReadStep returns null, the step name, step ID and confirmation type
					// keep their queried or empty values.
					AlfaWorkflowStep wfs = workflow.ReadStep(stepRef);
					if (wfs != null)
					{
						ds[i].Values[ds.GetColIndex("WorkflowStep.ID")].Set(ds.GetString(i, "WorkflowStep.ID"));
						ds[i].Values[ds.GetColIndex("WorkflowEventTable.StepName")].Set(wfs.Caption);
						// Each displayed value pairs the raw enum name with its display text.
						AlfaStrValue tcType = new AlfaStrValue(wfs.Template.ConfirmationType.ToString(), SolTr.Translate(TranslateConfirmationType(wfs.Template.ConfirmationType)));
						ds[i].Values[ds.GetColIndex("WorkflowEventTable.ConfirmType")].Set(tcType);
					}
					string eventOrigin = ds.GetString(i, "WorkflowEventTable.Type");
					AlfaWorkflowEvent.Types eventType;
					// A type string that does not parse as an event type keeps its raw text.
					if (AlfaWorkflowEvent.Types.TryParse(eventOrigin, out eventType))
					{
						AlfaStrValue tc = new AlfaStrValue(eventOrigin, SolTr.Translate(TranslateEventType(eventType)));
						ds[i].Values[ds.GetColIndex("WorkflowEventTable.Type")].Set(tc);
					}

					// For a responsibility rescan, the affected-objects column holds the removed
					// entries and the affected-actors column holds the added ones. Both are merged
					// into the Affected Users cell as a "Removed:" block followed by an "Added:"
					// block, separated by CRLF. The comparison uses the raw type string, not the
					// translated value.
					if (eventOrigin == AlfaWorkflowEvent.Types.StepResponsibilityRescanned.ToString())
					{
						string removedObjects = ds.GetString(i, "WorkflowEventTable.AffectedObjectsInfo");
						string addedObjects = ds.GetString(i, "WorkflowEventTable.AffectedActorsInfo");
						string text = SolTr.Translate("Removed:") + "\r\n" + removedObjects + "\r\n" + SolTr.Translate("Added:") + "\r\n" + addedObjects;
						ds[i].Values[ds.GetColIndex("WorkflowEventTable.AffectedActorsInfo")].Set(text);
					}

					// prevodim tabele na poruci
					string message = ds.GetString(i, "WorkflowEventTable.Message");
					// Non-empty messages go through Tr rather than SolTr, which is used for the
					// captions.
					if (message != "")
					{
						message = Tr.Translate(message);
						ds[i].Values[ds.GetColIndex("WorkflowEventTable.Message")].Set(message);
					}
				}
				ds.ExpandAllRows();

				anObject.DataSet = ds;
			}
			catch (System.Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// First disables all five buttons, then re-enables some according to the workflow state.
		/// Running enables pause, goto, delegate and withdraw. Suspended enables resume and
		/// withdraw. Finished enables goto and withdraw. Any other state leaves all five disabled.
		/// A button that is not found is skipped.
		/// </summary>
		protected void EnableButtons(AlfaPresentationObject anObject)
		{
			AlfaButton pauseButton = anObject.FindButtonByName("PauseWorkflow");
			AlfaButton resumeButton = anObject.FindButtonByName("ResumeWorkflow");
			AlfaButton gotoButton = anObject.FindButtonByName("GotoStep");
			AlfaButton delegateButton = anObject.FindButtonByName("DelegateWorkflowStep");
			AlfaButton withdrawButton = anObject.FindButtonByName("WithdrawWorkflow");

			if (pauseButton != null)
				pauseButton.Enabled = false;
			if (resumeButton != null)
				resumeButton.Enabled = false;
			if (gotoButton != null)
				gotoButton.Enabled = false;
			if (delegateButton != null)
				delegateButton.Enabled = false;
			if (withdrawButton != null)
				withdrawButton.Enabled = false;

			// Only the workflow owner, compared with the cached user, or a user with an admin
			// profile gets any button enabled.
			if (!workflow.Owner.Equals(userRef) && !Cntx.ModelSource.User.CurrentProfile.IsAdmin)
				return;

			switch (workflow.State)
			{
				case AlfaWorkflow.States.Running:
					{
						if (pauseButton != null)
							pauseButton.Enabled = true;
						if (gotoButton != null)
							gotoButton.Enabled = true;
						if (delegateButton != null)
							delegateButton.Enabled = true;
						if (withdrawButton != null)
							withdrawButton.Enabled = true;
						break;
					}
				case AlfaWorkflow.States.Suspended:
					{
						if (resumeButton != null)
							resumeButton.Enabled = true;
						if (withdrawButton != null)
							withdrawButton.Enabled = true;
						break;
					}
				case AlfaWorkflow.States.Finished:
					{
						if (gotoButton != null)
							gotoButton.Enabled = true;
						if (withdrawButton != null)
							withdrawButton.Enabled = true;
						break;
					}
			}
		}
	}
}
