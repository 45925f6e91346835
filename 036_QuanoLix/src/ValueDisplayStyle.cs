namespace QuanoLix
{
    #region ValueDisplayStyle

    /// <summary>
    /// Default is zero; IconAndText and TextAndIcon differ only in order.
    /// </summary>
    public enum ValueDisplayStyle
    {
        Default = 0,
        Text = 1,
        Icon = 2,
        IconAndText = 3,
        TextAndIcon = 4,
        Url = 5,
        Picture = 6
    }

    #endregion
}
