namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// Severity of a GenErrorMsg; Informational is the default of an unset message.
    /// </summary>
    public enum GenErrorType
    {
        Informational,
        Warn,
        Err,
        Resolveable,
        Critical
    }
}
