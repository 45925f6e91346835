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
        /// New members: kinds of their own that the callers name and no existing member holds.
        Cyclic = 4, OnActionResult = 5,
    }
    #endregion
}
