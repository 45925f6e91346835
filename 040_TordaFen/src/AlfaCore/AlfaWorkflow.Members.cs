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
            QuanoLix.LogHelper.WriteDebug(LogSubjects.WORKFLOW, "WithdrawWorkflow: " + reference);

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
        /// run, the step gets the state Expired, its end time and a StepExpired event entry, and
        /// when its template names an expire step, that step is entered for the same object with
        /// the expired step as its previous step. The caller holds the step lock. Failing actions
        /// or a missing expire step throw, and the transaction is rolled back.
        /// </summary>
        public void ExpireStep(AlfaWorkflowStep aStep)
        {
            QuanoLix.LogHelper.WriteDebug(LogSubjects.WORKFLOW, "ExpireStep: " + aStep.Name);

            ErrorState result = ExecuteActions(aStep, AlfaWorkflowEvent.Types.StepExpired, null);
            if (result.IsError)
            {
                SetError(result, aStep);
                throw new WorkflowException(result.Message);
            }

            bool bMarkTransactionAsCompleted = false;
            Cntx.StartTransaction();
            try
            {
                aStep.UpdateState(AlfaWorkflowStep.States.Expired);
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
