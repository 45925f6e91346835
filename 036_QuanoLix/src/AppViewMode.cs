namespace QuanoLix
{
    /// <summary>
    /// The default 0 is Edit, so an uninitialised mode allows editing.
    /// </summary>
    public enum AppViewMode : int
    {
        Edit = 0,
        ReadOnly = 1,
        Design = 4,
        AM_DEVELOPMENT = 5,
        Normal = 7,
        autoMode = 8,
        None = 10,
        Standard = 11,
        Desktop = 14,
        Designer = 15,
        DataEntry = 16,
        Build = 17,
        Both = 18,
        ActualData = 19,
    }
}
