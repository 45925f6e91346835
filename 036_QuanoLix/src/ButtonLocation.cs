namespace QuanoLix
{
    /// <summary>
    /// The default 0 means no placement preference.
    /// </summary>
    public enum ButtonLocation: int
    {
        NoPreference = 0,
        MainToolbar = 1,
        MoreGroup = 2
    }
}
