using QuanoLix;

namespace AlfaCore;

/// <summary>
/// Names for the <see cref="AlfaError"/> codes that the core's report execution throws
/// (CustomReportExecutor wraps database and unexpected failures in an <see cref="AlfaDBException"/>).
/// </summary>
public static class CoreErrors
{
    /// <summary>The report's query failed in the database (the caller catches a DbException).</summary>
    public const AlfaError ev_DbQueryExecutionError = AlfaError.DB_SQL_EXECUTION_ERROR;

    /// <summary>Any other failure, reported to web clients without its details.</summary>
    public const AlfaError ev_GenericException = AlfaError.GenericError;
}
