/*
 * Decides whether an event needs a user notification under its event template, and stores
 * notifications for bus events, workflow step assignments and new repository items for the users
 * listed.
 */
using QuanoLix;
using AlfaCore.Events;

namespace AlfaCore.UserNotifications
{
    public interface IUserEventsStorageManager
    {
        bool IsUserNotificationRequiredForEvent(Event ev, AEMF_EventTemplate template);
        void StoreUserEventNotificationForBusEvent(Event ev, EventResultInfo resultInfo, AlfaModelSource ms);        
        void GenerateWorkflowAssignemntNotification(AlfaModelSource ms, AlfaRefArray userRefs, AlfaWorkflowStep wfStep, string aComment);
        void NotifyUsersOnNewRepoItems(AlfaModelSource ms, AlfaRefArray userRefs, string aNotificationText);
    }
}
