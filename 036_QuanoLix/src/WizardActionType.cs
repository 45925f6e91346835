namespace QuanoLix
{
    #region WizardActionType
    /// <summary>
    /// Starts at 1; a zero value names no action type.
    /// </summary>
    public enum WizardActionType
    {
        Script = 1,
        Method = 2,
        SQL = 3,
        ComputeIndicators = 4,
        TriggerEvent = 5,
        UserPrompt = 6,
        /// New members: kinds of their own that the callers name and no existing member holds.
        COMPLETE = 7, NEXT = 8, ContinueAction = 9, Hide = 10, Disable = 11, MiddlewareService = 12,
        FileTransfer = 13,
    }
    #endregion
}
