using System;
using System.ComponentModel;
using QuanoLix;

namespace AlfaCore.UserNotifications
{
    /// <summary>
    /// The kinds of event notifications a user can be granted. The granted names are stored in
    /// the user permissions (AlfaUserPermissions.Notifications) under the element XMLTAG.
    /// The presentation registers it as the IUserEventsNotificationManager service; that
    /// interface is not implemented yet.
    /// </summary>
    public class UserNotificationsManager
    {
        /// <summary>Element of the user permissions that holds the granted notification names.</summary>
        public const string XMLTAG = "UserNotifications";

        /// <summary>
        /// The notification kinds, one per source of user events. Their names are stored in the
        /// user permissions and name the check boxes ("chk_" + name) of the user settings, so a
        /// member keeps its spelling once released. ALL grants every kind.
        /// </summary>
        public enum EventNotificationTypes
        {
            [Description("All")]
            ALL,
            [Description("Data Capture")]
            DATACAPTURE,
            [Description("Workflow")]
            WORKFLOW,
            [Description("ADIF")]
            ADIF,
            [Description("Job Schedule")]
            JOBSCHEDULE,
            [Description("Content Repository")]
            CONTENTREPO,
        }

        /// <summary>
        /// The names of every notification kind, ALL included: what a user without stored
        /// notification permissions is granted.
        /// </summary>
        public static AlfaStrArray GetAllNotificationNames()
        {
            AlfaStrArray result = new AlfaStrArray();
            foreach (string name in Enum.GetNames(typeof(EventNotificationTypes)))
                result.Add(name);
            return result;
        }
    }
}
