using AlfaCore.Events;
using MibeNor.Model.Response.EventNotifications;

namespace AlfaCore.UserNotifications
{
    /// <summary>
    /// Maps between the categories events are stored with (EventNotificationCategory) and the
    /// notification groups the client shows (EventNotificationTypes). Categories without a group
    /// of their own (UserNotification, System, Record, Communication) are shown in the Debug
    /// group; a Task event is a changed workflow task (WFS_TASK_CHANGED).
    /// </summary>
    public class NotificationEventTypesToNotificationCategoryMapper
    {
        /// <summary>The group that shows events of the category.</summary>
        public EventNotificationTypes TypeFromCategory(EventNotificationCategory category)
        {
            switch (category)
            {
                case EventNotificationCategory.All:
                    return EventNotificationTypes.All;
                case EventNotificationCategory.DataCapture:
                    return EventNotificationTypes.DataCapture;
                case EventNotificationCategory.Workflow:
                    return EventNotificationTypes.Workflow;
                case EventNotificationCategory.ADIF:
                    return EventNotificationTypes.ADIF;
                case EventNotificationCategory.JobSchedule:
                    return EventNotificationTypes.JobSchedule;
                case EventNotificationCategory.ContenRepo:
                    return EventNotificationTypes.ContentRepo;
                case EventNotificationCategory.Task:
                    return EventNotificationTypes.WFS_TASK_CHANGED;
                default:
                    return EventNotificationTypes.Debug;
            }
        }

        /// <summary>
        /// The category a group selects. The Debug group gathers several categories; it maps back
        /// to System.
        /// </summary>
        public EventNotificationCategory CategoryFromType(EventNotificationTypes type)
        {
            switch (type)
            {
                case EventNotificationTypes.All:
                    return EventNotificationCategory.All;
                case EventNotificationTypes.DataCapture:
                    return EventNotificationCategory.DataCapture;
                case EventNotificationTypes.Workflow:
                    return EventNotificationCategory.Workflow;
                case EventNotificationTypes.ADIF:
                    return EventNotificationCategory.ADIF;
                case EventNotificationTypes.JobSchedule:
                    return EventNotificationCategory.JobSchedule;
                case EventNotificationTypes.ContentRepo:
                    return EventNotificationCategory.ContenRepo;
                case EventNotificationTypes.WFS_TASK_CHANGED:
                    return EventNotificationCategory.Task;
                default:
                    return EventNotificationCategory.System;
            }
        }
    }
}
