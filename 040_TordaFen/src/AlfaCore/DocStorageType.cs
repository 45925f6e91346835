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
        Unspecified = 4,
        /// <summary>New kinds: cloud storages that the callers list side by side in one combo box.</summary>
        AzureBlob = 9, GoogleBucket = 10,
    }
}
