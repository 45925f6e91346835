namespace Briritor.Extensions.webMethodsIS
{
    /// <summary>
    /// Field names of the assistant view, matching the strings the editor reads and writes.
    /// </summary>
    public class webMethodIS_Assistant
    {
        public const string Connection = "Connection";
        public const string DataConnections = "DataConnections";
    }
}
