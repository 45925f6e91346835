using QuanoLix;

namespace AlfaCore
{
    /// <summary>Log subjects used by the core's service clients.</summary>
    public static class Loggers
    {
        /// <summary>Calls to REST services such as Microsoft Graph.</summary>
        public const LogSubjects RestClientLogger = LogSubjects.REST;
    }
}
