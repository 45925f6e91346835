/*
 * Carries the outcome of an event for display: its template, type, state and messages, plus
 * optional navigation, download and log links. The Can/Has flags are derived from those string
 * properties.
 */
using QuanoLix.TextFormatting;

namespace AlfaCore.Events
{
    public class EventResultInfo
    {

        public AEMF_EventTemplate EventTemplate { get; set; }

        public EventTypes EventType { get; set; }

        public EventStates EventState { get; set; }

        public string Message { get; set; } = "";

        public string ErrorMessage { get; set; } = "";

        public FormattedText FormattedMessage { get; set; }

        /// <summary>
        /// Both path and caption must be non-blank: a path with caption "" gives false.
        /// </summary>
        public bool CanNavigate => (!string.IsNullOrWhiteSpace(NavigationPath) && !string.IsNullOrWhiteSpace(NavigationCaption));

        public string NavigationCaption { get; set; } = "";

        public string NavigationPath { get; set; } = "";

        public bool CanDownloadFile => (!string.IsNullOrWhiteSpace(DownloadPath) && !string.IsNullOrWhiteSpace(DownloadCaption));

        public string DownloadCaption { get; set; } = "";

        public string DownloadPath { get; set; } = "";

        /// <summary>
        /// Only the caption is checked; no path is involved.
        /// </summary>
        public bool HasLog => !string.IsNullOrWhiteSpace(LogCaption);

        public string LogCaption { get; set; } = "";

        public object Tag { get; set; }
    }
}
