namespace AlfaCore
{
    /// <summary>
    /// InternalStorage is zero and is the default.
    /// </summary>
    public enum DocStorageType
    {
        InternalStorage,
        DefaultIDocFolder,
        ExternalFileSystem
    }
}
