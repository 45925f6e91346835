/*
 * Delegate for a workflow debug handler that receives a WorkflowDebugArg.
 */
namespace AlfaCore
{
    public delegate void WorkflowDebugHandler(WorkflowDebugArg arg);
}
