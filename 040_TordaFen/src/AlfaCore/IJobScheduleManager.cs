using QuanoLix;
using AlfaCore.Events;
using MibeNor;
using AlfaCore.DB;

namespace AlfaCore
{
    /// <summary>
    /// Inherits IEventResultHandler, so a job schedule manager must also supply result info and log
    /// files for events.
    /// </summary>
    public interface IJobScheduleManager : IEventResultHandler
    {
        void AddMaintenanceWindow(string content);
        void ReplaceMaintenanceWindows(string content);
        void RegisterWakeUpEvent(string jobScheduleName);
        AlfaDataSet GetAdimDataSet();
        string GetAdminJobScheduleLog(AlfaDataSetRow jsRow);
        /// <summary>
        /// Re-sore locked executed scheduled jobs and the duck for valid registration time.
        /// This function is used in case a valid scheduled job registration cannot be restored.
        /// </summary>
        void RestartEvents(string state, int maxExecutionTime, int reregisterMin);

        void RescheduleLockedJobs();
    }
}
