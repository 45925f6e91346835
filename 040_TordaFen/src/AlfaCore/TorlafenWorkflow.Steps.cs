/*
 * Moves workflow steps through entering, confirming and exiting, and sets and clears the Locker
 * column on workflows and steps. EnterStep resets or creates the step instance and runs the
 * StepEntered actions. EnterStep_Continue then assigns the responsible users, sets the step to
 * Pending with its due date, sends mails and, for System-type templates, goes straight on to
 * ExitStep. ConfirmStep records sign-offs and calls ExitStep once the template's confirmation rule
 * is met; ExitStep either hands over to ExitStep_Continue or stores its arguments when the actions
 * leave the step in Exiting. A finished or stopped subworkflow calls back into its parent step
 * through TriggerParentStepOnSubWorkflowComplete, which resumes the continuation that matches the
 * state the parent paused in.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore.UserNotifications;

namespace AlfaCore
{
	public partial class AlfaWorkflow
	{
		//---------
		//--Обработка шагов

		//Открытие нового шага.Set: Start = now.Pending. 
		//В случае обнаружения ошибок на предусловиях, сервер ставит шагу состояние ошибку и уходит в end.
		//В случае если шаг системный, то сразу же вызывается ExitStep.
		//Если исполнение возвращается из ExitStep_Continue, то мы тоже уходим в end.
		private ErrorState EnterStep(AlfaWorkflowStep aStep)
		{
			QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, "EnterStep: " + aStep.Name);

			// Preconditions are checked before any transaction opens, and the result is held until
			// the instance has been reset. So a failing step still has its End, LastError and
			// sign-on/sign-off relations cleared before SetError records the failure.
			ErrorState result = CheckBaseObjectForStep(aStep);

			// True only when no outer transaction exists. In that case this method owns the
			// transaction it opens and closes it in the finally block; otherwise the caller's
			// transaction is left to the caller.
			bool activeTransactionMarkedAsLocalThread = ms.GetActiveTransaction() == null;
			if (activeTransactionMarkedAsLocalThread)
				ms.StartInMemoryTransaction();

			// Set only after the whole body has run, so an exception during the reset passes false
			// to EndTransaction and the transaction is not marked completed.
			bool bMarkTransactionAsCompleted = false;
			try
			{
				AlfaInstance stepInstance = null;

				//If there is an instance of this current workflow step that can be reused,
				//we will retrieve it and update some fields of this instance.
				if (!aStep.Reference.IsEmpty)
				{
					// A step with a non-empty Reference reuses its stored instance. Its End is
					// cleared and all four sign-on/sign-off relations are emptied, so earlier
					// responsibles and confirmations do not count for the new pass.
					stepInstance = Cntx.GetInstanceForUpdate(aStep.Reference);

					if (stepInstance != null)
					{
						//Set empty for end date of the current finished step
						stepInstance.ClearValue("End");

						//Clear the current instance data to have a clean step
						AlfaRefArray existingRelatedObjects = Cntx.GetRefArrayValue(aStep.Reference, "SignOnUsers");
						// A relation list is only removed when it has entries, so an instance
						// without relations causes no remove call.
						if (existingRelatedObjects.Count > 0)
							this.Cntx.RemoveRelations(aStep.Reference, "SignOnUsers", existingRelatedObjects);

						existingRelatedObjects = Cntx.GetRefArrayValue(aStep.Reference, "SignOffUsers");
						if (existingRelatedObjects.Count > 0)
							Cntx.RemoveRelations(aStep.Reference, "SignOffUsers", existingRelatedObjects);

						existingRelatedObjects = Cntx.GetRefArrayValue(aStep.Reference, "SignOnUserGroups");
						if (existingRelatedObjects.Count > 0)
							Cntx.RemoveRelations(aStep.Reference, "SignOnUserGroups", existingRelatedObjects);

						existingRelatedObjects = Cntx.GetRefArrayValue(aStep.Reference, "SignOffUserGroups");
						if (existingRelatedObjects.Count > 0)
							Cntx.RemoveRelations(aStep.Reference, "SignOffUserGroups", existingRelatedObjects);
					}
				}

				//If there is no instance to reuse, create a new workflow step instance, based on the
				//template of the current step.
				if (stepInstance == null)
				{
					// Reached both when Reference is empty and when the lookup for an existing
					// instance returned null.
					stepInstance = this.CreateStepInstance(aStep);
				}

				// LastError is reset to None on every entry, before the precondition result is
				// applied.
				stepInstance.PutValue("LastError", WorkflowErrors.None.ToString());

				// Reset the artifact reference if the preconditions are not met
				if (result.IsError)
				{
					// On a precondition failure the link to the artifact is dropped, while the
					// step instance itself is kept.
					stepInstance.ClearValue("Artifact");
				}

				bMarkTransactionAsCompleted = true;
			}
			finally
			{
				if (activeTransactionMarkedAsLocalThread)
					Cntx.EndTransaction(bMarkTransactionAsCompleted);
			}

			// The error is applied only after the transaction has closed, and the StepEntered
			// actions are then skipped.
			if (result.IsError)
			{
				SetError(result, aStep);
				return result;
			}

			// StepEntered actions run outside this method's transaction and receive the step's own
			// argument; an error here also stops the entry.
			result = ExecuteActions(aStep, AlfaWorkflowEvent.Types.StepEntered, aStep.arg);
			if (result.IsError)
			{
				SetError(result, aStep);
				return result;
			}

			// If the actions left the step in Entering, the entry pauses here.
			// TriggerParentStepOnSubWorkflowComplete later calls EnterStep_Continue for a parent
			// step that is still in that state.
			if (aStep.State == AlfaWorkflowStep.States.Entering)
				return ErrorState.Empty;

			// A start step never passes on to its successors from here, so a System-type start
			// step is not exited automatically by EnterStep_Continue.
			bool allowEnterNextSteps = !aStep.StartStep ? true:false;
			return EnterStep_Continue(aStep, allowEnterNextSteps);
		}

		private ErrorState EnterStep_Continue(AlfaWorkflowStep aStep, bool bEnterNextSteps)
		{
			ErrorState result = new ErrorState();

			AlfaRefArray responsibleUserRefs = new AlfaRefArray();
			AlfaRefArray responsibleUserGroupRefs = new AlfaRefArray();

			// The refuse template replaces the normal one only when the step was entered through a
			// refusal and a refuse template name is set.
			string eMailTemplateName = aStep.Template.EMailTemplateByEnterStep;
			if (aStep.enterFromRefuse
					&& (aStep.Template.EMailTemplateByEnterStepFromRefuse != ""))
			{
				eMailTemplateName = aStep.Template.EMailTemplateByEnterStepFromRefuse;
			}

			bool bMarkTransactionAsCompleted = false;

			bool activeTransactionMarkedAsLocalThread = ms.GetActiveTransaction() == null;
			if (activeTransactionMarkedAsLocalThread)
				Cntx.StartTransaction();

			try
			{

				AlfaInstance stepInstance = Cntx.GetInstanceForUpdate(aStep.Reference);

				// START: BUG 11.1 - RescanStepResponsibility avoided when entering the step first time
				if (aStep.gotoFromStep.IsEmpty)
				{
					// A step with no gotoFromStep gets its responsible users and groups computed
					// from scratch.
					GetResponsibleUsers(aStep, responsibleUserRefs, responsibleUserGroupRefs);
				}
				else
				{

					var addedUsers = new AlfaRefArray();
					var deniedUsers = new AlfaRefArray();
					var removedUsers = new AlfaRefArray();

					// A step reached from another step rescans responsibility with delegation
					// reapplied. Only responsibleUserRefs is filled on this path, so
					// responsibleUserGroupRefs stays empty and no SignOnUserGroups relation is
					// added.
					RescanStepResponsibility(aStep, responsibleUserRefs, removedUsers, addedUsers, WorkflowRescanModes.ReapplyStepDelegation);
				}

				// STOP: BUG 11.1

				DateTime dt = DateTime.Now;
				// One timestamp is shared by Start, the StepEntered event and the due date, so all
				// three line up.
				Cntx.PutValue(aStep.Reference, "Start", dt);

				// The event lists the responsible users found above, and that list may be empty.
				AddEventEntry(aStep.Reference, AlfaReference.Empty, AlfaWorkflowEvent.Types.StepEntered, dt, "",
					responsibleUserRefs);

				// If the workflow is already completed, only Start and the event are written;
				// state, due date, reminder and sign-on relations are skipped.
				if (!IsCompleted)
				{
					Cntx.PutValue(aStep.Reference, "State", AlfaWorkflowStep.States.Pending.ToString());
					aStep.State = AlfaWorkflowStep.States.Pending;

					// Duration counts days and is applied only when positive. For example,
					// Duration 3 with a start at 10:00 gives a due date at 10:00 three days later.
					// A zero or negative duration leaves DueDate untouched.
					if (aStep.Template.Duration > 0)
					{
						var dueDate = dt.AddDays(aStep.Template.Duration);
						Cntx.PutValue(aStep.Reference, "DueDate", dueDate);
					}

					Cntx.PutValue(aStep.Reference, "ReminderFrequence", aStep.Template.ReminderFrequence);

					// System steps get no sign-on relations and raise no error when nobody is
					// responsible.
					if (!aStep.IsSystem)
					{
						if (responsibleUserRefs.Count > 0)
						{
							Cntx.AddRelations(aStep.Reference, "SignOnUsers", responsibleUserRefs);
							// User groups are stored only for the per-group confirmation rule,
							// which ConfirmStep later compares against SignOffUserGroups.
							if ((aStep.Template.ConfirmationType == AlfaWorkflowStepTemplate.ConfirmTypes.SingleUserOfEachUserGroup)
									&& (responsibleUserGroupRefs.Count > 0))
							{
								Cntx.AddRelations(aStep.Reference, "SignOnUserGroups", responsibleUserGroupRefs);
							}

							((IUserEventsStorageManager)new DefaultUserEventsStorageManager()).GenerateWorkflowAssignemntNotification(ms, responsibleUserRefs, aStep, "");
						}
						else
						{
							// Finding no responsible users is recorded as an error with
							// StepResponsiblesNotFound. The transaction is still marked completed,
							// so Start, state and due date stay written.
							result = new ErrorState();
							result.Message = Tr.Translate("No responsible users have been found for the current workflow step.");
							SetError(result, aStep);
							aStep.SetLastError(WorkflowErrors.StepResponsiblesNotFound);
						}
					}
				}

				bMarkTransactionAsCompleted = true;
			}
			finally
			{
				if (activeTransactionMarkedAsLocalThread)
					Cntx.EndTransaction(bMarkTransactionAsCompleted);
			}

			// Mails are built and sent after the transaction ends, and only when someone is
			// responsible; the template chosen above decides their content.
			if (responsibleUserRefs.Count > 0)
			{
				EMailInfoArray eMails = CreateNotifications(aStep, owner, responsibleUserRefs, null, null, "", eMailTemplateName);
				SendEMails(eMails);
			}

			// Only a System-type template moves on by itself, and only in an open workflow with
			// bEnterNextSteps set. Its postconditions are checked and, if they pass, the step
			// exits with next steps entered.
			if ((IsCompleted == false) && bEnterNextSteps && (aStep.Template.Type == AlfaWorkflowStepTemplate.Types.System))
			{
				result = CheckPostconditions(aStep);

				if (result.IsError == false)
					result = ExitStep(aStep, Tr.Translate("The workflow step of type System has been executed."), true);
			}

			return result;
		}

		// the workflow object must belong to the current user
		public static void LockWorkflow(AlfaModelSource ms, AlfaReference userRef, AlfaReference wfRef, States allowedWorkflowState)
		{
			QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, "LockWorkflow: " + wfRef);

			// The lock methods follow the same transaction rule as above. They open an in-memory
			// transaction only when none is active and mark it completed only when the body ends
			// normally, so a throw ends a locally opened one as not completed.
			bool bActivateLocalThread = ms.GetActiveTransaction() == null;
			if (bActivateLocalThread)
				ms.StartInMemoryTransaction();

			bool bMarkTransactionAsComplete = false;
			try
			{
				// lock the workflows table until the end of the current transaction
				try
				{
					// Lock names use the prefix TorlafenWorkflow_ followed by the reference; if
					// the lock cannot be taken, the workflow is reported as locked by another
					// user.
					ms.SetTrLock("AlfaWorkflow_" + wfRef);
				}
				catch (Exception e)
				{
					QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, e.Message, e);
					// Any failure to take the transaction lock is logged and reported as a lock
					// held by another user.
					throw new WorkflowException(Tr.Translate("The workflow is already locked by another user."));
				}

				// check if the workflow can be locked
				AlfaSql sql = new AlfaSql("Workflow", "State");
				// A row is found only if the workflow exists and has no Locker. So an existing
				// lock, even one held by the same user, or an unknown reference both end in the
				// already-locked error.
				sql.Where = "(AND RefStr CONTAINS " + wfRef.ToSqlString() + " Locker IS NULL)";

				AlfaDataSet ads = ms.GetDataSet(sql);
				if (ads.Count == 0)
				{
					string msg = Tr.Translate("The workflow is already locked by another user.");
					QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, msg);
					throw new WorkflowException(msg);
				}

				// States.None turns off the state check.
				if ((allowedWorkflowState != States.None) && (ads.GetString(0, "State", false) != allowedWorkflowState.ToString()))
				{
					string msg = String.Format(Tr.Translate("The workflow cannot be locked because it does not have the state {0}."), allowedWorkflowState);
					QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, msg);
					throw new WorkflowException(msg);
				}

				sql = new AlfaSql("WorkflowStep", "");
				// The workflow cannot be locked while any of its steps carries a Locker, whoever
				// holds it.
				sql.Where = "(AND Workflow CONTAINS " + wfRef.ToSqlString() + " Locker IS NOT NULL )";

				ads = ms.GetDataSet(sql);
				if (ads.Count > 0)
				{
					string msg = Tr.Translate("The workflow cannot be locked because one or more workflow steps " +
						"are already locked.");
					QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, msg);
					throw new WorkflowException(msg);
				}

				// lock the workflow instance
				AlfaUpdateSql ali = new AlfaUpdateSql("Workflow");
				// Locker is written last, so it is set only after every check above has passed
				// within the same transaction.
				ali.Where = "REFSTR CONTAINS " + wfRef.ToSqlString();
				ali.Update = "Locker = " + userRef.ToSqlString();
				ms.ExecuteCommandSql(ali);

				bMarkTransactionAsComplete = true;
			}
			finally
			{
				if (bActivateLocalThread)
					ms.EndInMemoryTransaction(bMarkTransactionAsComplete);
			}
		}

		public static void UnlockWorkflow(AlfaModelSource ms, AlfaReference wfRef)
		{
			QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, "UnlockWorkflow: " + wfRef);

			bool bActivateLocalThread = ms.GetActiveTransaction() == null;
			if (bActivateLocalThread)
				ms.StartInMemoryTransaction();

			bool bMarkTransactionAsComplete = false;
			try
			{
				// Locker is cleared without checking who holds it. A failure is logged at debug
				// level and swallowed, so callers never see an exception, and a locally opened
				// transaction is then ended as not completed.
				AlfaUpdateSql ali = new AlfaUpdateSql("Workflow");
				ali.Where = "REFSTR CONTAINS " + wfRef.ToSqlString();
				ali.Update = "Locker = NULL";
				ms.ExecuteCommandSql(ali);
				bMarkTransactionAsComplete = true;
			}
			catch (Exception e)
			{
				QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, e.Message, e);
			}
			finally
			{
				if (bActivateLocalThread)
					ms.EndInMemoryTransaction(bMarkTransactionAsComplete);
			}
		}

		public static void LockStep(AlfaModelSource ms, AlfaReference userRef, AlfaReference stepRef, bool bCheckState)
		{
			QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, "LockStep: " + stepRef);

			bool bActivateLocalThread = ms.GetActiveTransaction() == null;
			if (bActivateLocalThread)
				ms.StartInMemoryTransaction();

			bool bMarkTransactionAsComplete = false;
			try
			{

				// lock the workflows table until the end of the current transaction
				try
				{
					// Step references are combined with the same prefix that LockWorkflow uses for
					// workflow references.
					ms.SetTrLock("AlfaWorkflow_" + stepRef);
				}
				catch (Exception e)
				{
					QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, e.Message, e);
					throw new AlfaSolutionException(Tr.Translate("The workflow step is locked by another user."));
				}

				// check if the workflow can be locked
				AlfaSql sql = new AlfaSql("WorkflowStep", "Workflow.Locker,WorkflowStep.Locker,WorkflowStep.State,Workflow.State");
				// The join reads the locker and state of the step and of its workflow in one row;
				// no row means the step or its workflow was not found.
				sql.Join = "INNERJOIN Workflow ON WorkflowStep.Workflow = Workflow.RefStr";
				sql.Where = "WorkflowStep.RefStr = " + stepRef.ToSqlString();

				AlfaDataSet ads = ms.GetDataSet(sql);
				if (ads.Count == 0)
				{
					throw new AlfaSolutionException(Tr.Translate("The workflow step was not found."));
				}

				// With bCheckState the workflow must be Running and the step Pending. Enum.Parse
				// throws if a stored state string does not name an enum member.
				if (bCheckState)
				{
					States workflowState = (States)Enum.Parse(typeof(States), ads.GetString(0, "Workflow.State", false));
					if (workflowState != States.Running)
					{
						throw new AlfaSolutionException(String.Format(Tr.Translate("The workflow step cannot be locked because the workflow does not have the state {0}."), workflowState.ToString()));
					}

					AlfaWorkflowStep.States stepState = (AlfaWorkflowStep.States)Enum.Parse(typeof(AlfaWorkflowStep.States), ads.GetString(0, "WorkflowStep.State", false));
					if (stepState != AlfaWorkflowStep.States.Pending)
					{
						throw new AlfaSolutionException(String.Format(Tr.Translate("The workflow step cannot be locked because it does not have the state {0}."), AlfaWorkflowStep.States.Pending.ToString()));
					}
				}

				// check locker for the workflow instance
				AlfaReference lockerRef = ads.GetReference(0, "Workflow.Locker");
				// Unlike LockWorkflow, a lock already held by the same user is accepted, so one
				// user can lock a step twice and the same Locker is simply written again.
				if (!lockerRef.IsEmpty && (lockerRef.Equals(userRef) == false))
				{
					throw new AlfaSolutionException(Tr.Translate("The workflow is already locked by another user."));
				}

				// check locker for the current step
				lockerRef = ads.GetReference(0, "WorkflowStep.Locker");
				if (!lockerRef.IsEmpty && (lockerRef.Equals(userRef) == false))
				{
					// A step lock held by another user raises MSG_LOCKED.
					throw new AlfaSolutionException(MSG_LOCKED);
				}

				// lock the workflow step instance
				AlfaUpdateSql ali = new AlfaUpdateSql("WorkflowStep");
				ali.Where = "REFSTR CONTAINS " + stepRef.ToSqlString();
				ali.Update = "Locker = " + userRef.ToSqlString();
				ms.ExecuteCommandSql(ali);

				bMarkTransactionAsComplete = true;
			}
			finally
			{
				if (bActivateLocalThread)
					ms.EndInMemoryTransaction(bMarkTransactionAsComplete);
			}
		}

		public static void UnlockStep(AlfaModelSource ms, AlfaReference stepRef)
		{
			QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, "UnlockWorkflow: " + stepRef);

			bool bActivateLocalThread = ms.GetActiveTransaction() == null;
			if (bActivateLocalThread)
				ms.StartInMemoryTransaction();

			bool bMarkTransactionAsComplete = false;
			try
			{
				// Works like UnlockWorkflow but on the step row; failures are logged as errors and
				// swallowed.
				AlfaUpdateSql ali = new AlfaUpdateSql("WorkflowStep");
				ali.Where = "REFSTR CONTAINS " + stepRef.ToSqlString();
				ali.Update = "Locker = NULL";
				ms.ExecuteCommandSql(ali);
				bMarkTransactionAsComplete = true;
			}
			catch (Exception e)
			{
				QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, e.Message, e);
			}
			finally
			{
				if (bActivateLocalThread)
					ms.EndInMemoryTransaction(bMarkTransactionAsComplete);
			}
		}

		public static AlfaWorkflowStep LockStepAndRead(AlfaModelSource ms, AlfaReference wfRef, AlfaReference wfStepRef, bool bCheckState)
		{
			// The lock is taken in the name of the session's own user before anything is read.
			LockStep(ms, ms.User.Reference, wfStepRef, bCheckState);

			bool bLockCompleted = false;
			try
			{
				AlfaWorkflow workflowAsLockOwner = AlfaWorkflow.ReadWorkflow(ms.Context, wfRef);
				AlfaWorkflowStep currentStepAsLockOwner = workflowAsLockOwner.ReadStep(wfStepRef);

				// A null step from ReadStep is reported with the same message as a lock conflict.
				if (currentStepAsLockOwner == null)
				{
					throw new AlfaSolutionException(MSG_LOCKED);
				}

				bLockCompleted = true;
				return currentStepAsLockOwner;
			}
			finally
			{
				// On any failure after LockStep, including exceptions from the reads, the step
				// lock is released. On success it stays held, and the caller releases it with
				// UnlockStep.
				if (!bLockCompleted)
					UnlockStep(ms, wfStepRef);
			}
		}

		public static void CheckStepLock(AlfaModelSource ms, AlfaReference stepRef)
		{
			var userRef = ms.User.Reference;
			var lockUserRef = ms.Context.GetRefValue(stepRef, "Locker");

			// Throws unless the step is locked by the session user; an unlocked step fails just as
			// a step locked by someone else does.
			if ((lockUserRef.IsEmpty) || (lockUserRef.Equals(userRef) == false))
			{
				throw new AlfaSolutionException(Tr.Translate("The operation cannot be applied to the workflow because the lock has been released for the workflow."));
			}
		}

		// Worked on step or on subworkflow
		public void BeginStepPerforming(AlfaWorkflowStep aStep, AlfaReference userRef)
		{
			// The step's artifact is added to the allowed objects for as long as the user works on
			// the step.
			this.Cntx.RightsManager.AllowedObjects.Add(aStep.Artifact);
		}

		public void EndStepPerforming(AlfaWorkflowStep aStep, AlfaReference userRef, bool bDlgRes)
		{
			// The whole allowed-object list is cleared, not only this step's artifact, even when
			// the dialog result is negative. Only a positive result records a StepPerformed event,
			// in a transaction of its own.
			this.Cntx.RightsManager.AllowedObjects.Clear();

			if (!bDlgRes)
				return;

			this.Cntx.StartTransaction();
			bool bMarkTransactionAsCompleted = false;
			try
			{
				this.AddEventEntry(aStep.Reference, userRef, AlfaWorkflowEvent.Types.StepPerformed, DateTime.Now, "");

				bMarkTransactionAsCompleted = true;
			}
			finally
			{
				Cntx.EndTransaction(bMarkTransactionAsCompleted);
			}
		}

		public QuanoLix.ErrorState CanCompleteStep(AlfaWorkflowStep aStep, AlfaWorkflowEvent anEvent)
		{
			var res = new QuanoLix.ErrorState();

			// Only confirmations and refusals are checked, and any other event type returns an
			// empty ErrorState. A refusal always needs a non-blank comment, a confirmation only
			// when the template requires one; whitespace-only text counts as blank.
			switch (anEvent.Type)
			{
				case AlfaWorkflowEvent.Types.StepConfirmed:
					{
						if (aStep.Template.CompletionCommentRequired
							&& string.IsNullOrWhiteSpace(anEvent.Message))
						{
							res.SetError(Tr.Translate("Please enter a comment."));
						}
					}
					break;

				case AlfaWorkflowEvent.Types.StepRefused:
					{
						if (string.IsNullOrWhiteSpace(anEvent.Message))
						{
							res.SetError(Tr.Translate("Please enter a comment."));
						}
					}
					break;
			}

			return res;
		}

		public QuanoLix.ErrorState ConfirmStep(AlfaWorkflowStep aStep, AlfaReference userRef, string confirmMsg)
		{
			bool confirmed = false;
			bool commit = false;

			// The transaction is opened here whether or not one is active. ExitStep is called only
			// after it has been ended.
			ms.StartInMemoryTransaction();
			try
			{
				// The confirmation event is recorded for the acting user before any sign-off is
				// computed.
				this.AddEventEntry(aStep.Reference, userRef, AlfaWorkflowEvent.Types.StepConfirmed, DateTime.Now, confirmMsg);

				Cntx.GetInstanceForUpdate(aStep.Reference);

				AlfaRefArray signOnUserRefs = aStep.SignOnUsers;
				AlfaRefArray signOffUserRefs = aStep.SignOffUsers;
				AlfaRefArray signOnUserGroupRefs = aStep.SignOnUserGroups;
				AlfaRefArray signOffUserGroupRefs = aStep.SignOffUserGroups;

				// Users for whom the acting user stands in as workflow proxy can be confirmed in
				// the same action.
				AlfaRefArray proxyUserRefs = this.Cntx.ModelSource.RightsManager.Proxies.Get(AlfaPersonProxy.Categories.Workflows, name, true).GetAllPersons();

				// verify each proxy user only required ones will remain in the list            
				for (int z = proxyUserRefs.Count - 1; z >= 0; z--)
				{
					AlfaReference proxyUserRef = proxyUserRefs[z];
					// The list is walked backwards, so RemoveAt does not shift entries that have
					// not been visited yet. A proxy user stays only if signed on and not yet
					// signed off.
					if ((signOnUserRefs.Contains(proxyUserRef) == false) || (signOffUserRefs.Contains(proxyUserRef) == true))
					{
						proxyUserRefs.RemoveAt(z);
					}
				}

				// each confirmed user is signed
				if (proxyUserRefs.Count > 0)
				{
					string confirmProxyMsg = Tr.Translate("Confirmation as Proxy User");
					// All remaining proxy users are logged together in one StepConfirmedAsProxy
					// event.
					AddEventEntry(aStep.Reference, userRef, AlfaWorkflowEvent.Types.StepConfirmedAsProxy, DateTime.Now, confirmProxyMsg, proxyUserRefs);
				}


				// Collect all users that confirm. Start from one user, and add users to the confirmed list
				AlfaRefArray allConfirmingUserRefs = new AlfaRefArray(proxyUserRefs);
				// The acting user is always part of the confirming set, even if not signed on; the
				// sign-on check further down decides whether that counts.
				allConfirmingUserRefs.Add(userRef);

				// when single user of each user group is required, we have to expand the group set with all the direct users of the group as well.                 
				AlfaRefArray userGroupRefsToConfirm = new AlfaRefArray();
				if (aStep.Template.ConfirmationType == AlfaWorkflowStepTemplate.ConfirmTypes.SingleUserOfEachUserGroup)
				{
					// The groups of all confirming users are read, de-duplicated and cut down to
					// the step's sign-on groups. Those groups count as confirmed, and all their
					// members are added as confirming users.
					AlfaSelectSql sql = new AlfaSelectSql("Person", allConfirmingUserRefs, "UserGroups");
					userGroupRefsToConfirm = Cntx.GetDataSet(sql).GetColumnRefArray("UserGroups");
					userGroupRefsToConfirm.RemoveDuplications();
					userGroupRefsToConfirm = userGroupRefsToConfirm.Intersection(signOnUserGroupRefs);

					sql = new AlfaSelectSql("UserGroup", userGroupRefsToConfirm, "Persons");
					AlfaRefArray persons = Cntx.GetDataSet(sql).GetColumnRefArray("Persons");

					allConfirmingUserRefs.AddRange(persons);

					// remove the confirmed users from those groups the users have not been confirmed, yet:
					persons = signOnUserGroupRefs.Difference(userGroupRefsToConfirm);// current user groups
					persons = persons.Difference(signOffUserGroupRefs);// minus confirmed user groups

					// Members of sign-on groups that are still open are then removed again.
					// Example: sign-on groups G1 and G2 are both open, U in G1 confirms, and V
					// belongs to both. G1 is confirmed and V is added through it, but G2 is still
					// open, so V is removed and stays unsigned.
					if (persons.Count > 0)
					{
						sql = new AlfaSelectSql("UserGroup", persons, "Persons");
						persons = Cntx.GetDataSet(sql).GetColumnRefArray("Persons");
						allConfirmingUserRefs = allConfirmingUserRefs.Difference(persons);
					}
				}

				// Duplicates are removed so that no user gets two SignOffUsers relations from one
				// call.
				allConfirmingUserRefs.RemoveDuplications();

				for (int i = 0; i < allConfirmingUserRefs.Count; i++)
				{
					AlfaReference userRefToConfirm = allConfirmingUserRefs[i];
					if (   signOnUserRefs.Contains(userRefToConfirm) 
								 && !signOffUserRefs.Contains(userRefToConfirm))
					{
						// Only signed-on users without a sign-off get a new relation. The local
						// list is extended too, so the completion check below sees them.
						Cntx.AddRelation(aStep.Reference, "SignOffUsers", userRefToConfirm);
						signOffUserRefs.Add(userRefToConfirm);
					}
				}

				for (int i = 0; i < userGroupRefsToConfirm.Count; i++)
				{
					AlfaReference refToConfirm = userGroupRefsToConfirm[i];
					if (     signOnUserGroupRefs.Contains(refToConfirm) 
						   && !signOffUserGroupRefs.Contains(refToConfirm))
					{
						// Confirmed groups are handled the same way, through SignOffUserGroups.
						Cntx.AddRelation(aStep.Reference, "SignOffUserGroups", refToConfirm);
						signOffUserGroupRefs.Add(refToConfirm);
					}
				}

				// The completion rule comes from the template. Example for AllUsers: A and B are
				// signed on and A confirms, so the difference is B with count 1; the step stays
				// open and an empty ErrorState is returned. SingleUser completes on any
				// confirmation. SingleUserOfEachUserGroup needs all groups and all users signed
				// off. Any other type leaves confirmed false.
				switch (aStep.Template.ConfirmationType)
				{
					case AlfaWorkflowStepTemplate.ConfirmTypes.AllUsers:
					{
						confirmed = signOnUserRefs.Difference(signOffUserRefs).Count == 0;
					}
					break;

					case AlfaWorkflowStepTemplate.ConfirmTypes.SingleUser:
					{
						confirmed = true;
					}
					break;

					case AlfaWorkflowStepTemplate.ConfirmTypes.SingleUserOfEachUserGroup:
					{
						bool confimedOfUserGroups = signOnUserGroupRefs.Difference(signOffUserGroupRefs).Count == 0;
						bool confirmedOfUsers = signOnUserRefs.Difference(signOffUserRefs).Count == 0;
						confirmed = confimedOfUserGroups && confirmedOfUsers;
					}
					break;
				}

				commit = true;
			}
			finally
			{
				Cntx.EndTransaction(commit);
			}

			// The step exits with next steps entered, and only after the sign-offs have been
			// committed.
			if (confirmed)
				return ExitStep(aStep, "", true);
			else
				return new ErrorState();
		}

		private static void TriggerParentStepOnSubWorkflowComplete(AlfaModelSource ms, AlfaReference subWF, States subWFState, AlfaReference parentStepRef)
		{
			// The parent workflow and step are read again from storage by reference.
			var parentWorkflowRef = ms.Context.GetRefValue(parentStepRef, "Workflow");
			AlfaWorkflow parentWorkflow = ReadWorkflow(ms.Context, parentWorkflowRef);
			AlfaWorkflowStep parentStep = parentWorkflow.ReadStep(parentStepRef);

			if (parentStep == null)
				return; // parent step has been already terminated

			// A parent that waits for user confirmation is never resumed from here.
			if (parentStep.Template.SubworkflowSynchType == AlfaWorkflowStepTemplate.SubworkflowSynchTypes.WaitForUserConfirmation)
				return;

			// Only a parent paused in Entering, Exiting, Refusing or Expiring is resumed; in any
			// other state the call does nothing.
			if ((parentStep.State != AlfaWorkflowStep.States.Entering) && (parentStep.State != AlfaWorkflowStep.States.Exiting) && (parentStep.State != AlfaWorkflowStep.States.Refusing) && (parentStep.State != AlfaWorkflowStep.States.Expiring))
			{
				// parent step is not active
				return;
			}

			var swSynchType = parentStep.Template.SubworkflowSynchType;
			var swStopType = parentStep.Template.SubworkflowStopType;

			bool isSubworkflowFinished = false;
			bool stopOtherSubworkflows = false;
			AlfaRefArray sws = new AlfaRefArray();

			var sql = new AlfaSql("Workflow", "State");
			sql.Where = "ParentStep CONTAINS " + parentStepRef.ToSqlString();
			// The query returns every subworkflow of the parent step, including the one that
			// triggered this call. The loop counts how many of them are finished, withdrawn or
			// stopped.
			AlfaDataSet ads = ms.GetDataSet(sql);

			int stopped = 0, finished = 0, withdrawn = 0;
			for (int i = 0; i < ads.Count; i++)
			{
				sws.Add(ads[i].Reference);

				string state = ads.GetString(i, "State", false);
				if (state.Equals(States.Finished.ToString()))
					finished += 1;
				else if (state.Equals(States.Withdrawn.ToString()))
					withdrawn += 1;
				else if (state.Equals(States.Stopped.ToString()))
					stopped += 1;
			}

			// Three cases end the wait. A stop under StopAll also stops the siblings, and a finish
			// under WaitForFirstFinished is enough on its own. Otherwise all subworkflows must be
			// in a final state: with three subworkflows, two finished and one running gives 2 < 3,
			// so the parent keeps waiting.
			if ((subWFState == States.Stopped) && (swStopType == AlfaWorkflowStepTemplate.SubworkflowStopTypes.StopAll))
			{
				isSubworkflowFinished = true;
				stopOtherSubworkflows = true;
			}
			else if ((subWFState == States.Finished) && (swSynchType == AlfaWorkflowStepTemplate.SubworkflowSynchTypes.WaitForFirstFinished))
			{
				isSubworkflowFinished = true;
			}
			else if ((finished + withdrawn + stopped) >= ads.Count)
			{
				// WaitForFirstFinished, WaitForAllFinished
				isSubworkflowFinished = true;
			}

			if (isSubworkflowFinished)
			{
				// The parent resumes with the continuation that matches where it paused. Exiting
				// and Refusing first read the context stored in the database for the parent step.
				switch (parentStep.State)
				{
					case AlfaWorkflowStep.States.Entering:
						{
							parentWorkflow.EnterStep_Continue(parentStep, true);
						}
						break;

					case AlfaWorkflowStep.States.Exiting:
						{
							AlfaWorkflowStateContext sCtx = new AlfaWorkflowStateContext();
							sCtx.ReadFromDatabase(ms, parentStepRef);

							parentWorkflow.ExitStep_Continue(parentStep, sCtx.Message, sCtx.EnterNextSteps);
						}
						break;

					case AlfaWorkflowStep.States.Refusing:
						{
							AlfaWorkflowStateContext sCtx = new AlfaWorkflowStateContext();
							sCtx.ReadFromDatabase(ms, parentStepRef);
							parentWorkflow.RefuseStep_Continue(parentStep, sCtx.User, sCtx.Message);
						}
						break;

					case AlfaWorkflowStep.States.Expiring:
						{
							parentWorkflow.ExpireStep_Continue(parentStep);
						}
						break;
				}
			}

			if (stopOtherSubworkflows)
			{
				// Siblings are stopped after the parent has been resumed. Each StopWorkflow call
				// notifies the same parent step again, and the parent-state checks above decide
				// whether that notification has any effect.
				for (int i = 0; i < sws.Count; i++)
				{
					var subWorkflow = ReadWorkflow(ms.Context, sws[i]);
					if (subWorkflow.IsCompleted == false)
						subWorkflow.StopWorkflow(null);
				}
			}
		}

		private void StopWorkflow(AlfaWorkflowStep aStep)
		{
			bool bMarkTransactionAsCompleted = false;
			Cntx.StartTransaction();
			try
			{
				// All current steps and, if given, aStep are set to Stopped together with the
				// workflow in one transaction. aStep may be null, as when a parent stops its
				// subworkflows.
				AlfaWorkflowStepArray allCurrentSteps = ReadCurrentSteps(false);
				for (int i = 0; i < allCurrentSteps.Count; i++)
				{
					allCurrentSteps[i].UpdateState(AlfaWorkflowStep.States.Stopped);
				}

				if (aStep != null)
				{
					aStep.UpdateState(AlfaWorkflowStep.States.Stopped);
				}

				this.UpdateState(States.Stopped);

				bMarkTransactionAsCompleted = true;
			}
			finally
			{
				Cntx.EndTransaction(bMarkTransactionAsCompleted);
			}

			// now trigger the parent step
			var parentStepRef = Cntx.GetRefValue(this.reference, "ParentStep");
			// The parent step is notified only after the stop has been committed, and only when
			// this workflow has a ParentStep.
			if (parentStepRef.IsEmpty == false)
			{
				TriggerParentStepOnSubWorkflowComplete(ms, this.reference, States.Stopped, parentStepRef);
			}
		}

		public QuanoLix.ErrorState ExitStep(AlfaWorkflowStep aStep, string aMsg, bool bEnterNextSteps)
		{
			QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, "ExitStep: " + aStep.Name);

			// StepExited actions run first; an error stops the exit and is recorded on the step.
			ErrorState result = ExecuteActions(aStep, AlfaWorkflowEvent.Types.StepExited, null);
			if (result.IsError)
			{
				SetError(result, aStep);
				return result;
			}

			// If the actions left the step in Exiting, the message and flag are stored against the
			// step. TriggerParentStepOnSubWorkflowComplete later reads them back and calls
			// ExitStep_Continue.
			if (aStep.State == AlfaWorkflowStep.States.Exiting)
			{
				// the step is waiting, store the exit context for a later continuation
				AlfaWorkflowStateContext sCtx = new AlfaWorkflowStateContext();
				sCtx.Message = aMsg;
				sCtx.EnterNextSteps = bEnterNextSteps;
				sCtx.SaveIntoDatabase(ms, aStep.Reference);
				return result;
			}

			// continue exiting
			return ExitStep_Continue(aStep, aMsg, bEnterNextSteps);
		}
	}

}
