/*
 * Supplies the workflow hooks for the WorkflowHandler template. Every hook returns a newly built
 * ErrorState without changing it. Only the step-object hook does more: it clears the current
 * step's artifact.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("WorkflowHandler")]
    public class CustomWorkflowHandler
    {
        [AlfaMethod("WorkflowHandler", "OnStartWorkflow")]
        public ErrorState OnStartWorkflow(AlfaWorkflowEventArg arg)
        {
            return new ErrorState();
        }

        [AlfaMethod("WorkflowHandler", "OnGetStepObject")]
        public ErrorState OnGetStepObject(AlfaWorkflowEventArg arg)
        {
            // Replaces whatever artifact the step held with the empty reference on every call, so
            // the value this hook leaves behind is always empty.
            arg.Step.Artifact = AlfaReference.Empty;
            return new ErrorState();
        }

        [AlfaMethod("WorkflowHandler", "OnCheckStep")]
        public ErrorState OnCheckStep(AlfaWorkflowEventArg arg)
        {
            return new ErrorState();
        }

        [AlfaMethod("WorkflowHandler", "OnExecuteAction")]
        public ErrorState OnExecuteAction(AlfaWorkflowEventArg arg)
        {
            return new ErrorState();
        }

        [AlfaMethod("WorkflowHandler", "OnFinishWorkflow")]
        public ErrorState OnFinishWorkflow(AlfaWorkflowEventArg arg)
        {
            return new ErrorState();
        }

        [AlfaMethod("WorkflowHandler", "OnError")]
        public ErrorState OnError(AlfaWorkflowEventArg arg)
        {
            return new ErrorState();
        }

    }
}
