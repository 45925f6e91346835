namespace FenriDor.Providers
{
    /// <summary>
    /// Specifies the types of storage locations available for reporting.
    /// </summary>
    public enum ReportStorageTypes
    {
        /// <summary>
        /// Indicates the database storage type, where report data is stored in a database
        /// and are read and write from it.
        /// </summary>
        Database = 0,
        /// <summary>
        /// Indicates the resource storage type, where report data is stored in a resource
        /// e.g files folders and are read and write from the ones on the disk or server.
        /// </summary>
        Resource = 1
    }
}
