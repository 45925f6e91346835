namespace QuanoLix
{
    #region VerticalAlignment

    /// <summary>
    /// Top is zero, so an unset value reads as Top.
    /// </summary>
    public enum VerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
        /// New members: kinds of their own that the callers name and no existing member holds.
        Justify = 3,
    }

    #endregion
}
