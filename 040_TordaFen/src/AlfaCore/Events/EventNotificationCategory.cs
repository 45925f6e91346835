/*
 * Categories of event notification, each with an explicit number, so reordering the members
 * changes no value; All is zero.
 */
using System.Linq.Expressions;

namespace AlfaCore.Events
{
    public enum EventNotificationCategory
    {
        All = 0,
        DataCapture = 10,
        Workflow = 20,
        ADIF = 70,
        JobSchedule = 80,
        ContenRepo = 90,
        UserNotification = 91,
        Task = 92,
        System = 93,
        Record = 94,
        Communication = 95,
    }
}
