/*
 * Numeric result of each check. Program returns these as the process exit code and uses them as
 * event log IDs. ShowHelp prints a hand-kept copy of this table.
 */
namespace ElleVik
{
    public enum ErrorCodes : int
    {
        Success = 0,
        Error = 1,
        UnableToFindConfigurationFile = 5500,
        WebDefinitionMisconfigured = 5501,
        WebPortNotOpened = 5502,
        WebSiteNotAccessible = 5503,
        ServerDefinitionMisconfigured = 5504,
        ServerPortNotOpened = 5505,
        ServerConnectionNotPossible = 5506,
        ServerConnectionToDatabaseNotPossible = 5507,
        DatabaseDefinitionMisconfigured = 5508,
        DatabaseConnectionNotPossible = 5509,
        WrongParameters = 5510,
    }
}
