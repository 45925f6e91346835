using QuanoLix;

namespace AlfaCore;

/// <summary>
/// Names for the <see cref="AlfaError"/> codes that a database command throws.
/// </summary>
public static class AlfaDBErrors
{
    /// <summary>A command failed and the connection to the database is no longer open.</summary>
    public const AlfaError ExceptionDBConnection = AlfaError.DB_CONNECTION_CLOSED;

    /// <summary>
    /// The SQL connection failed (EvaluationManagerObsolete aborts its run on it); inferred as the
    /// same code as <see cref="ExceptionDBConnection"/>, the only connection error a command throws.
    /// </summary>
    public const AlfaError SqlConnectionError = AlfaError.DB_CONNECTION_CLOSED;
}
