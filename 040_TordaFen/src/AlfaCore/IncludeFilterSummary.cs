namespace AlfaCore
{
    /// <summary>
    /// Default is the first member, so it is the value an uninitialized field holds.
    /// </summary>
    public enum IncludeFilterSummary
    {
        Default, 
        Yes,
        No,
        /// Names that the callers use for Default (not set) and Yes.
        None = Default, All = Yes,
    }
}
