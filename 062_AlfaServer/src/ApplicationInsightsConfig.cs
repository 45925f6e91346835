namespace AlfaServer
{
    /// <summary>
    /// The content of BriritorApplicationInsights.json beside the server executable, as
    /// AlfaServerForm.ConfigureApplicationInsights reads it with Json.NET:
    /// <c>{ "AppInsights": { "ConnectionString": "..." } }</c>. A missing section or an empty
    /// connection string leaves telemetry off.
    /// </summary>
    public class ApplicationInsightsConfig
    {
        /// <summary>
        /// The "AppInsights" section.
        /// </summary>
        public AppInsightsSection AppInsights { get; set; }

        /// <summary>
        /// The settings of the "AppInsights" section that the server reads.
        /// </summary>
        public class AppInsightsSection
        {
            /// <summary>
            /// The Application Insights connection string; telemetry is sent only when it is set.
            /// </summary>
            public string ConnectionString { get; set; }
        }
    }
}
