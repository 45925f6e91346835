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
        UserPrompt = 6
    }
    #endregion
}
