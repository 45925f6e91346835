using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QuanoLix;

namespace AlfaCore.UserNotifications
{
    /// <summary>
    /// The kinds of event notifications a user can be granted. The granted names are stored in
    /// the user permissions (AlfaUserPermissions.Notifications) under the element XMLTAG.
    /// The presentation registers it as the IUserEventsNotificationManager service: it reads the
    /// USER_NOTIFICATION_ITEM instances stored by DefaultUserEventsStorageManager and marks them
    /// as read.
    /// </summary>
    public class UserNotificationsManager : IUserEventsNotificationManager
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

        /// <summary>
        /// The notifications of the user, newest first: only the unread ones unless bFetchAll is
        /// set, at most maxItemsCount of them when it is given.
        /// </summary>
        public AlfaDataSet FetchNotifications(AlfaUser user, AlfaModelSource ms, int? maxItemsCount = null, bool bFetchAll = false)
        {
            string show = String.Join(",", Enum.GetNames(typeof(UserNotificationsDataSet.ColumnNames)));
            AlfaSql sql = new AlfaSql(UserNotificationsDataSet.CLASS_NAME, show);
            sql.Where = GetUserWhere(user?.Reference, !bFetchAll);
            sql.Sort = UserNotificationsDataSet.ColumnNames.CREATION_TIME.ToString();
            sql.SortOrder = SqlSortOrder.Descending;
            if (maxItemsCount.HasValue)
                sql.MaxRecCount = maxItemsCount.Value;
            return ms.GetDataSet(sql);
        }

        /// <summary>
        /// Whether the user has unread notifications, and whether any of them was created after the
        /// user last checked (every unread one when the user never checked). The check time is then
        /// set to now, in the user and in the database.
        /// </summary>
        public (bool hasUnreadItem, bool notificationItemAdded) CheckForUnreadItemsAndUpdateLastCheckedTime(AlfaUser user, AlfaModelSource ms)
        {
            if (user == null || AlfaReference.IsNullOrEmpty(user.Reference))
                return (false, false);

            AlfaDataSet unread = FetchNotifications(user, ms);
            bool hasUnreadItem = !AlfaDataSet.IsNullOrEmpty(unread);
            bool notificationItemAdded = false;

            DateTime? lastChecked = user.AdditionalProps?.LastCheckedEventsMoment;
            if (hasUnreadItem)
            {
                int timeColIndex = unread.GetColIndex(UserNotificationsDataSet.ColumnNames.CREATION_TIME.ToString());
                notificationItemAdded = !lastChecked.HasValue
                    || unread.Rows.Any(row => row.GetDate(timeColIndex) > lastChecked.Value);
            }

            DateTime now = DateTime.Now;
            ms.UserManager.StoreUserLastCheckedEventsTime(user, now);
            if (user.AdditionalProps != null)
                user.AdditionalProps.LastCheckedEventsMoment = now;

            return (hasUnreadItem, notificationItemAdded);
        }

        /// <summary>
        /// Sets the READ property of every listed notification item to bRead.
        /// </summary>
        public void SetRead(IEnumerable<AlfaReference> notificationItemRefs, bool bRead, AlfaModelSource ms)
        {
            AlfaRefArray refs = new AlfaRefArray(notificationItemRefs.Where(r => !AlfaReference.IsNullOrEmpty(r)));
            if (refs.Count == 0)
                return;

            AlfaUpdateSql sql = new AlfaUpdateSql(UserNotificationsDataSet.CLASS_NAME)
            {
                Update = $"{UserNotificationsDataSet.ColumnNames.READ} = {(bRead ? 1 : 0)}",
                Where = AlfaSql.GetAQLStatement_IN("REFSTR", refs)
            };
            ms.ExecuteCommandSqlDirect(sql);
        }

        /// <summary>
        /// How many notifications of the user are unread.
        /// </summary>
        public int GetUnreadItemsCount(AlfaReference user, AlfaModelSource ms)
        {
            if (AlfaReference.IsNullOrEmpty(user))
                return 0;

            AlfaSql sql = new AlfaSql(UserNotificationsDataSet.CLASS_NAME, UserNotificationsDataSet.ColumnNames.READ.ToString());
            sql.Where = GetUserWhere(user, true);
            AlfaDataSet ds = ms.GetDataSet(sql);
            return ds?.Rows.Count ?? 0;
        }

        /// <summary>
        /// The condition selecting the items of the user, only the unread ones if bUnreadOnly.
        /// </summary>
        private static string GetUserWhere(AlfaReference userRef, bool bUnreadOnly)
        {
            string userCond = $"{UserNotificationsDataSet.ColumnNames.USER} = {(userRef ?? AlfaReference.Empty).ToSqlString()}";
            if (!bUnreadOnly)
                return userCond;
            return $"(AND {userCond} {UserNotificationsDataSet.ColumnNames.READ} = 0)";
        }
    }
}
