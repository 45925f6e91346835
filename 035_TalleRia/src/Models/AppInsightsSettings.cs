namespace TalleRia.Models
{
    /// <summary>
    /// The "AppInsights" settings of the web client: where telemetry goes and what is collected.
    /// </summary>
    public class AppInsightsSettings
    {
        public string ConnectionString { get; set; }

        public bool CollectSqlCommands { get; set; }

        public bool CollectSnapshots { get; set; }

        public bool DeveloperMode { get; set; }
    }
}
