namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// The LogHelper level a FileHelper message is written at; Info is the default.
    /// </summary>
    public enum LogHelperType
    {
        Info,
        Warning,
        Error,
        Debug
    }
}
