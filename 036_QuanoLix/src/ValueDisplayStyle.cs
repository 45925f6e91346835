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
        Picture = 6,
        UrlValue = 8,
        HyperLink = 11,
        HTML = 12,
        EditControl = 13,
        AsLink = 16,
        AsColor = 17,
        /// New members: kinds of their own that the callers name and no existing member holds.
        ImageRight = 18,
    }

    #endregion
}
