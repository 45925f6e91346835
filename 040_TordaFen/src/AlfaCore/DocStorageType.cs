namespace AlfaCore
{
    /// <summary>
    /// InternalStorage is zero and is the default.
    /// </summary>
    public enum DocStorageType
    {
        InternalStorage,
        DefaultIDocFolder,
        ExternalFileSystem,
        Database = 3,
        Unspecified = 4,
        None = 5,
        ExternalStorage = 6,
        DatabaseDocStorage = 8,
        /// <summary>New kinds: cloud storages that the callers list side by side in one combo box.</summary>
        AzureBlob = 9, GoogleBucket = 10,
    }
}
