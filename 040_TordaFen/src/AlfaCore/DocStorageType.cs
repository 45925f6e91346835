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
        External = 7,
        DatabaseDocStorage = 8,
        DataBase = Database,
        /// <summary>Names that the callers use for InternalStorage (documents in the Briritor database).</summary>
        INTERNAL_DB = InternalStorage, Briritor = InternalStorage,
        /// <summary>Names that the callers use for DefaultIDocFolder and ExternalFileSystem (a folder / path of the file system).</summary>
        Filesystem = DefaultIDocFolder, FileSystem = ExternalFileSystem, EXTERNAL_FILE_SYSTEM = ExternalFileSystem, ExternalFilesystem = ExternalFileSystem, Path = ExternalFileSystem,
        /// <summary>New kinds: cloud storages that the callers list side by side in one combo box.</summary>
        AzureBlob = 9, GoogleBucket = 10,
        /// <summary>No meaning readable from the callers: the default storage.</summary>
        ExplorerAPI = InternalStorage,
    }
}
