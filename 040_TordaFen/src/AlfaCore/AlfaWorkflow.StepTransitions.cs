using System;
using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaWorkflow
    {
        /// <summary>
        /// Withdraws the workflow: its current steps and the workflow itself get the state
        /// Withdrawn, the end time and a WorkflowWithdrawn event entry are written and the
        /// initiator and owner get the template's withdraw notification, all in one transaction
        /// (as FinishWorkflow does for Finished). A parent step that started this workflow is
        /// triggered after the commit. Uses only the reference, owner, initiator and template of
        /// this object, so a workflow assembled from those values can be withdrawn.
        /// </summary>
        public void WithdrawWorkflow()
        {
            QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, "WithdrawWorkflow: " + reference);

            bool bMarkTransactionAsCompleted = false;
            Cntx.StartTransaction();
            try
            {
                AlfaWorkflowStepArray currentSteps = ReadCurrentSteps(false);
                for (int i = 0; i < currentSteps.Count; i++)
                {
                    currentSteps[i].UpdateState(AlfaWorkflowStep.States.Withdrawn);
                }

                AlfaInstance wrec = Cntx.GetInstanceForUpdate(this.reference);
                if (wrec == null)
                    throw new AlfaSolutionException(Tr.Translate("The instance has not been found."));
                wrec.PutValue("End", DateTime.Now);
                wrec.PutValue("State", States.Withdrawn.ToString());

                AddEventEntry(AlfaWorkflowEvent.Types.WorkflowWithdrawn, DateTime.Now, "");

                AlfaRefArray tos = new AlfaRefArray();
                if (!AlfaReference.IsNullOrEmpty(initiator))
                    tos.Add(initiator);
                if (!AlfaReference.IsNullOrEmpty(owner))
                    tos.Adjoin(owner);
                if (tos.Count > 0)
                {
                    EMailInfoArray eMails = CreateNotifications(null, AlfaReference.Empty, tos, null, null, "",
                        Template.Notification.EMailTemplateByWithdraw);
                    SendEMails(eMails);
                }

                bMarkTransactionAsCompleted = true;
                this.state = States.Withdrawn;
            }
            finally
            {
                Cntx.EndTransaction(bMarkTransactionAsCompleted);
            }

            if (bMarkTransactionAsCompleted)
            {
                AlfaReference parentStepRef = Cntx.GetRefValue(reference, "ParentStep");
                if (!parentStepRef.IsEmpty)
                {
                    TriggerParentStepOnSubWorkflowComplete(ms, reference, States.Withdrawn, parentStepRef);
                }
            }
        }

        /// <summary>
        /// Expires a current step whose due date has passed: the actions of the StepExpired event
        /// run; when they leave the step in Expiring (it waits for a sub-workflow), the expiry is
        /// paused and TriggerParentStepOnSubWorkflowComplete later calls ExpireStep_Continue,
        /// otherwise ExpireStep_Continue runs at once. The caller holds the step lock. Failing
        /// actions throw.
        /// </summary>
        public void ExpireStep(AlfaWorkflowStep aStep)
        {
            QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, "ExpireStep: " + aStep.Name);

            ErrorState result = ExecuteActions(aStep, AlfaWorkflowEvent.Types.StepExpired, null);
            if (result.IsError)
            {
                SetError(result, aStep);
                throw new WorkflowException(result.Message);
            }

            if (aStep.State == AlfaWorkflowStep.States.Expiring)
                return;

            ExpireStep_Continue(aStep);
        }

        /// <summary>
        /// The rest of an expiry after the StepExpired actions: the step gets the state Expired,
        /// its end time and a StepExpired event entry, and when its template names an expire
        /// step, that step is entered for the same object with the expired step as its previous
        /// step. A missing expire step throws, and the transaction is rolled back.
        /// </summary>
        public void ExpireStep_Continue(AlfaWorkflowStep aStep)
        {
            bool bMarkTransactionAsCompleted = false;
            Cntx.StartTransaction();
            try
            {
                aStep.UpdateState(AlfaWorkflowStep.States.Expired);
                Cntx.GetInstanceForUpdate(aStep.Reference);
                Cntx.PutValue(aStep.Reference, "End", DateTime.Now);
                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.StepExpired, Tr.Translate("The workflow step has expired."));

                string expireStepName = aStep.Template.ExpireStepName;
                if (!string.IsNullOrEmpty(expireStepName))
                {
                    AlfaWorkflowStepTemplate expireTempl = Template.StepTemplates.FindByName(expireStepName);
                    if (expireTempl == null)
                        throw new WorkflowException(String.Format(Tr.Translate("The workflow step '{0}' has not been found."), expireStepName));

                    AlfaWorkflowStep nextStep = new AlfaWorkflowStep(this, expireTempl);
                    nextStep.Artifact = aStep.Artifact;
                    nextStep.PreviousStep = aStep.Reference;
                    nextStep.State = AlfaWorkflowStep.States.Pending;
                    ErrorState enterResult = EnterStep(nextStep);
                    if (enterResult.IsError)
                        SetError(enterResult, nextStep);
                }
                bMarkTransactionAsCompleted = true;
            }
            finally
            {
                Cntx.EndTransaction(bMarkTransactionAsCompleted);
            }
        }

        /// <summary>
        /// The rest of an exit after the StepExited actions: the step gets the state Confirmed,
        /// its end time and a StepExited event entry with the message, in one transaction (joined
        /// when the caller has one). Then, when bEnterNextSteps is set, the next steps of its
        /// template are entered for the same object with the exited step as previous step; a step
        /// without next steps finishes the workflow. Returns the first error.
        /// </summary>
        public ErrorState ExitStep_Continue(AlfaWorkflowStep aStep, string aMsg, bool bEnterNextSteps)
        {
            bool bLocalTransaction = ms.GetActiveTransaction() == null;
            if (bLocalTransaction)
                Cntx.StartTransaction();
            bool bMarkTransactionAsCompleted = false;
            try
            {
                aStep.UpdateState(AlfaWorkflowStep.States.Confirmed);
                Cntx.GetInstanceForUpdate(aStep.Reference);
                Cntx.PutValue(aStep.Reference, "End", DateTime.Now);
                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.StepExited, aMsg ?? "");
                bMarkTransactionAsCompleted = true;
            }
            finally
            {
                if (bLocalTransaction)
                    Cntx.EndTransaction(bMarkTransactionAsCompleted);
            }

            ErrorState result = new ErrorState();
            if (!bEnterNextSteps || IsCompleted)
                return result;

            AlfaWorkflowStepTemplateArray nextTempls = Template.StepTemplates.GetNextSteps(aStep.Template);
            if (nextTempls.Count == 0)
                return FinishWorkflow();

            for (int i = 0; i < nextTempls.Count; i++)
            {
                AlfaWorkflowStep nextStep = new AlfaWorkflowStep(this, nextTempls[i]);
                nextStep.Artifact = aStep.Artifact;
                nextStep.PreviousStep = aStep.Reference;
                nextStep.State = AlfaWorkflowStep.States.Pending;
                ErrorState enterResult = EnterStep(nextStep);
                if (enterResult.IsError && !result.IsError)
                    result = enterResult;
            }
            return result;
        }

        /// <summary>
        /// The rest of a refusal after the StepRefused actions: the step gets the state Refused,
        /// its end time and a StepRefused event entry by the refusing user with the message. When
        /// its template names a refuse step, that step is entered for the same object (as entered
        /// from a refusal, so its refuse e-mail template applies). Returns the error of that entry.
        /// </summary>
        public ErrorState RefuseStep_Continue(AlfaWorkflowStep aStep, AlfaReference userRef, string aMsg)
        {
            bool bLocalTransaction = ms.GetActiveTransaction() == null;
            if (bLocalTransaction)
                Cntx.StartTransaction();
            bool bMarkTransactionAsCompleted = false;
            try
            {
                aStep.UpdateState(AlfaWorkflowStep.States.Refused);
                Cntx.GetInstanceForUpdate(aStep.Reference);
                Cntx.PutValue(aStep.Reference, "End", DateTime.Now);
                AddEventEntry(aStep.Reference, userRef, AlfaWorkflowEvent.Types.StepRefused, DateTime.Now, aMsg ?? "");
                bMarkTransactionAsCompleted = true;
            }
            finally
            {
                if (bLocalTransaction)
                    Cntx.EndTransaction(bMarkTransactionAsCompleted);
            }

            string refuseStepName = aStep.Template.RefuseStepName;
            if (string.IsNullOrEmpty(refuseStepName))
                return new ErrorState();

            AlfaWorkflowStepTemplate refuseTempl = Template.StepTemplates.FindByName(refuseStepName);
            if (refuseTempl == null)
                throw new WorkflowException(String.Format(Tr.Translate("The workflow step '{0}' has not been found."), refuseStepName));

            AlfaWorkflowStep nextStep = new AlfaWorkflowStep(this, refuseTempl);
            nextStep.Artifact = aStep.Artifact;
            nextStep.PreviousStep = aStep.Reference;
            nextStep.State = AlfaWorkflowStep.States.Pending;
            nextStep.enterFromRefuse = true;
            return EnterStep(nextStep);
        }

        /// <summary>
        /// Resolves the object a step works on: a step without an object takes the workflow's
        /// object, then the template's OnGetStepObject handler may set another one (through the
        /// event argument's step). Returns the handler's error state.
        /// </summary>
        public ErrorState GetStepObject(AlfaWorkflowStep aStep)
        {
            if (aStep.Artifact.IsEmpty)
                aStep.Artifact = artifact;
            return CodeHandler.OnGetStepObject(aStep);
        }

        /// <summary>
        /// Whether a step can be entered for its object: the object is resolved (GetStepObject)
        /// and the step's preconditions are checked. The first error is returned; EnterStep then
        /// clears the step's object and marks the step with the error.
        /// </summary>
        private ErrorState CheckBaseObjectForStep(AlfaWorkflowStep aStep)
        {
            ErrorState result = GetStepObject(aStep);
            if (result.IsError)
                return result;
            return CheckPreconditions(aStep);
        }

        /// <summary>
        /// Enters, after a template update, the target step of each migrated current step:
        /// targetSteps[i] replaces currentSteps[i] (already marked Migrated) for the same object,
        /// keeping its start and new-object flags and pointing back to it as previous step. A step
        /// that fails to enter keeps its error state; the other steps are still entered.
        /// </summary>
        public void MigrateSteps(AlfaWorkflowStepArray currentSteps, AlfaWorkflowStepTemplateArray targetSteps)
        {
            for (int i = 0; i < currentSteps.Count && i < targetSteps.Count; i++)
            {
                AlfaWorkflowStep current = currentSteps[i];
                AlfaWorkflowStep newStep = new AlfaWorkflowStep(this, targetSteps[i]);
                newStep.Artifact = current.Artifact;
                newStep.PreviousStep = current.Reference;
                newStep.StartStep = current.StartStep;
                newStep.NewArtifact = current.NewArtifact;
                newStep.State = AlfaWorkflowStep.States.Pending;
                ErrorState result = EnterStep(newStep);
                if (result.IsError)
                    SetError(result, newStep);
            }
        }
    }
}
