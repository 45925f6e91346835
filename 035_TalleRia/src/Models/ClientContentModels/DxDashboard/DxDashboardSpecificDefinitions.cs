namespace TalleRia.Models.ClientContentModels.DxDashboard
{
    /// <summary>
    /// Describes specific Dashboard client's model properties
    /// </summary>
    public class DxDashboardSpecificDefinitions
    {
        /// <summary>
        /// To add to requests means the request is sent from Dashboard
        /// </summary>
        public const string DxDashboardSenderHeaderName = "dx-dashboard-sender-id";

        /// <summary>
        /// Devexpress Dashboard route
        /// </summary>
        public const string DevExpressDashboardEndpoint = "/api/dashboard";
    }
}
