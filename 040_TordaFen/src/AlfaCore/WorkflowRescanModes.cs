/*
 * Rescan modes for delegated workflow steps: skip them, reset the delegation, or reapply it.
 */
namespace AlfaCore
{
    public enum WorkflowRescanModes
    {
        SkipDelegatedSteps = 0,
        ResetDelegation = 1,
        ReapplyStepDelegation = 2,
    }
}
