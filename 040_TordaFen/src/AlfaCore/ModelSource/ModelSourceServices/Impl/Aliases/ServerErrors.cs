using QuanoLix;

namespace AlfaCore.ModelSource.ModelSourceServices.Impl.Aliases
{
    /// <summary>
    /// Server-side names for the database errors of <see cref="AlfaError"/> that the database
    /// connection throws.
    /// </summary>
    public static class ServerErrors
    {
        /// <summary>The connection to the database is gone, so its state cannot be trusted.</summary>
        public const AlfaError DatabaseInconsistent = AlfaError.DB_CONNECTION_CLOSED;

        /// <summary>The database user lacks the rights to access the Briritor database.</summary>
        public const AlfaError DatabaseAccessDenied = AlfaError.DB_ACCESS_DENIED;

        /// <summary>
        /// The database version differs from the system's; arguments: the expected version, then
        /// the database version.
        /// </summary>
        public const AlfaError DatabaseIcompatible = AlfaError.DB_INVALID_ADB_VERSION;
    }
}
