namespace AlfaCore.UserNotifications
{
    /// <summary>
    /// The data set of a user's notifications: the USER_NOTIFICATION_ITEM instances that
    /// DefaultUserEventsStorageManager stores, one per recipient, as fetched by
    /// UserNotificationsManager.FetchNotifications. Its columns are named after the properties.
    /// </summary>
    public static class UserNotificationsDataSet
    {
        /// <summary>Class of the stored notification items.</summary>
        public const string CLASS_NAME = "USER_NOTIFICATION_ITEM";

        /// <summary>
        /// The columns of the data set, in the order they are fetched; each name is the property of
        /// USER_NOTIFICATION_ITEM it shows.
        /// </summary>
        public enum ColumnNames
        {
            USER,
            CAPTION,
            COMMENT,
            CREATION_TIME,
            READ,
            NOTIFICATIONSOURCE,
            NOTIFICATIONCATEGORY,
            COMPLETIONSTATUSTYPE,
            ACTIONS
        }
    }
}
