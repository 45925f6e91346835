using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlanSolution;

/// <summary>
/// Workflow handler template; every phase returns an empty ErrorState.
/// </summary>
[AlfaClass("WorkflowHandler")]
public class TestWorkflowHandler : AlfaExecutable
{
    [AlfaMethod("WorkflowHandler", "OnStartWorkflow")]
    public ErrorState OnStartWorkflow(AlfaWorkflowEventArg arg)
    {
        return new ErrorState();
    }

    //invoked each time before any attempt to compute the step, once for each pass of the execution 
    [AlfaMethod("WorkflowHandler", "OnGetStepObject")]
    public ErrorState OnGetStepObject(AlfaWorkflowEventArg arg)
    {
        //to determine the artifact on which the Meta-Model script (or Method) is to be executed, assing a value to arg.Step.Artifact
        //if this reference is valid (a not empty value), the current processed step's artifact will be automatically set to this value
        return new ErrorState();
    }

    //defines the task's Pre-Condition. When false, the task isn't processed
    [AlfaMethod("WorkflowHandler", "OnCheckStep")]
    public ErrorState OnCheckPRE(AlfaWorkflowEventArg arg)
    {
        // Two methods are bound to OnCheckStep; both return an empty ErrorState, so neither blocks
        // a step.
        return new ErrorState();
    }

    //defines the task's Post-Condition. When it's NOT meet, the step isn't recorded into the result of the workflow.
    //On the contrary - when it's met - the step gets recorded
    [AlfaMethod("WorkflowHandler", "OnCheckStep")]
    public ErrorState OnCheckPOST(AlfaWorkflowEventArg arg)
    {
        return new ErrorState();
    }

    //this method is executed when the Pre-Condition is met. Its content does exactly what the User/Workflow Manager requests
    [AlfaMethod("WorkflowHandler", "OnExecuteAction")]
    public ErrorState OnExecuteAction(AlfaWorkflowEventArg arg)
    {
        return new ErrorState();
    }

    /// <summary>
    /// A second method bound to OnExecuteAction, used for step-specific actions.
    /// </summary>
    [AlfaMethod("WorkflowHandler", "OnExecuteAction")]
    public ErrorState OnStepAction(AlfaWorkflowEventArg arg) // if this exists, it'll be invoked when <MB_STEP_ACTION_ON_EXECUTE_<STEP_NAME>> occurs
    {
        return new ErrorState(); // e.g. update step's properties etc etc
    }


    //last step, invoked at the end of successfull workflow execution. May be used for cleanup
    [AlfaMethod("WorkflowHandler", "OnFinishWorkflow")]
    public ErrorState OnFinishWorkflow(AlfaWorkflowEventArg arg)
    {
        return new ErrorState();
    }

    //fallback, invoked on any error occured during workflow propagation. May be used for cleanup
    [AlfaMethod("WorkflowHandler", "OnError")]
    public ErrorState OnError(AlfaWorkflowEventArg arg)
    {
        return new ErrorState();
    }
}
