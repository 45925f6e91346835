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
        Bottom = 2
    }

    #endregion
}
