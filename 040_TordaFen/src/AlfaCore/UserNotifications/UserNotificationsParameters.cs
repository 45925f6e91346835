using AlfaCore.Events;

namespace AlfaCore.UserNotifications
{
    /// <summary>
    /// What the notifications box of a view currently shows: the selected notification category.
    /// Kept as the user data of the view's notifications control.
    /// </summary>
    public class UserNotificationsParameters
    {
        /// <summary>Parameters of a box that shows every category.</summary>
        public static UserNotificationsParameters Default => new UserNotificationsParameters();

        /// <summary>The category shown; All shows every notification.</summary>
        public EventNotificationCategory SelectedNotificationCategory { get; set; } = EventNotificationCategory.All;
    }
}
