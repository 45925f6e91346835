using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// Customer settings of the Microsoft Teams integration: whether it is active, the proxy for
    /// Graph calls, the app registrations (of which the first active one is used) and the limits
    /// and icons of the collaboration pane.
    /// </summary>
    public partial class TeamsIntegrationConfig
    {
        public bool IsActive { get; set; } = false;

        /// <summary>Proxy used for every call to Graph and to the token endpoint.</summary>
        public AlfaHttpProxy Proxy { get; set; } = new AlfaHttpProxy();

        /// <summary>App registrations; the first active one is the one used.</summary>
        public List<TeamsIntegrationInfo> info = new List<TeamsIntegrationInfo>();

        /// <summary>Page size when reading channel messages; zero or less turns reading off.</summary>
        public int MaxMessagesReadInRequest { get; set; } = 20;

        /// <summary>Page size when reading replies; zero or less turns reading off.</summary>
        public int MaxRepliesReadInRequest { get; set; } = 20;

        /// <summary>Comma-separated reactions offered on a message (e.g. "like,heart,laugh").</summary>
        public string ReactionsConfigured { get; set; } = "";

        public string RefreshIconName { get; set; } = "";

        public string ReplyIconName { get; set; } = "";
    }
}
