namespace QuanoLix
{
    /// <summary>
    /// The default 0 is Edit, so an uninitialised mode allows editing.
    /// </summary>
    public enum AppViewMode : int
    {
        Edit = 0,
        ReadOnly = 1
    }
}
