namespace QuanoLix
{
    #region SlideInToolbarMode

    /// <summary>
    /// Zero is NotShown, so a default or unset value hides the toolbar.
    /// </summary>
    public enum SlideInToolbarMode
    {
        NotShown = 0,
        SlideIn = 1,
        Fixed = 2,
        Outside = 3,
        Inside = 4,
        /// New members: kinds of their own that the callers name and no existing member holds.
        Expanded = 7,
    }

    #endregion
}
