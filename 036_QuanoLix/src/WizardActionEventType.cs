namespace QuanoLix
{
    #region WizardActionEventType
    /// <summary>
    /// Starts at 1; a zero value names no event.
    /// </summary>
    public enum WizardActionEventType
    {
        StepEntered = 1,
        StepExited = 2,
        StepCanceled = 3,
        /// Names that the callers use for the existing events.
        Pre = StepEntered, PreActions = StepEntered, PreAction = StepEntered, OnEnterStep = StepEntered,
        OnEnter = StepEntered, Enter = StepEntered, AfterEnterEvent = StepEntered, Post = StepExited,
        PostActions = StepExited, PostAction = StepExited, OnExitStep = StepExited, OnExit = StepExited,
        Exit = StepExited, AfterExitEvent = StepExited, NEXT = StepExited, OnCancelStep = StepCanceled,
        OnCancel = StepCanceled, Cancel = StepCanceled, StepCancel = StepCanceled,
        AfterCancelEvent = StepCanceled,
        /// New members: kinds of their own that the callers name and no existing member holds.
        Cyclic = 4, OnActionResult = 5,
    }
    #endregion
}
