/*
 * Reads and marks a user's notifications in a model source: fetching them as a data set, checking
 * for unread ones while updating the last-checked time, setting read state, and counting unread
 * items.
 */
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore.UserNotifications
{
    public interface IUserEventsNotificationManager
    {
        AlfaDataSet FetchNotifications(AlfaUser user, AlfaModelSource ms, int? maxItemsCount = null, bool bFetchAll = false);
        (bool hasUnreadItem, bool notificationItemAdded) CheckForUnreadItemsAndUpdateLastCheckedTime(AlfaUser user, AlfaModelSource ms);
        void SetRead(IEnumerable<AlfaReference> notificationItemRefs, bool bRead, AlfaModelSource ms);
        int GetUnreadItemsCount(AlfaReference user, AlfaModelSource ms);
    }
}
