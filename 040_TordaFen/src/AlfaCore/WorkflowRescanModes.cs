namespace AlfaCore
{
    /// <summary>
    /// SkipDelegatedSteps is 0, so an uninitialized rescan mode skips delegated steps.
    /// </summary>
    public enum WorkflowRescanModes
    {
        SkipDelegatedSteps = 0,
        ResetDelegation = 1,
        ReapplyStepDelegation = 2,
        /// Names that the callers use for the rescan modes.
        ReEvaluateAndClearSteps = ResetDelegation, ReApplyStepProcessors = ReapplyStepDelegation,
        ReEvaluateAndSkipSteps = SkipDelegatedSteps, ScanUncompletedSteps = SkipDelegatedSteps,
        /// No meaning readable from the callers: SkipDelegatedSteps (0).
        Complete = SkipDelegatedSteps,
    }
}
