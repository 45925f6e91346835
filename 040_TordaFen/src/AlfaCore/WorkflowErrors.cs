namespace AlfaCore
{
    /// <summary>
    /// None is 0, so an error value that was never set means no error.
    /// </summary>
    public enum WorkflowErrors
    {
        None = 0,
        StepResponsiblesNotFound = 1,
        /// New member: the step may not be executed, an error of its own that the delegation editor tests for.
        NoExecutionAllowed = 2,
    }
}
