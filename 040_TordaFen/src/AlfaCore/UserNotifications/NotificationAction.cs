namespace AlfaCore.UserNotifications
{
    /// <summary>
    /// An action offered with a user event notification (download its result or log, navigate to
    /// its result). A list of them is stored as JSON in the ACTIONS column of the event and read
    /// back by the notification views.
    /// </summary>
    public class NotificationAction
    {
        /// <summary>
        /// The stored value names the action; the *File names are the same actions as seen by
        /// the views that hand out the files, so they share the numbers.
        /// </summary>
        public enum NotificationActionTypes
        {
            None = 0,
            DownloadResult = 1,
            DownloadLog = 2,
            NavigateToResult = 3
        }

        public NotificationActionTypes ActionType { get; set; }

        /// <summary>
        /// Text shown for the action (translated when shown).
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// What the action works on, e.g. the reference of the result document to download.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// State information for the action, e.g. the navigation path of the result.
        /// </summary>
        public string Prompt { get; set; }
    }
}
