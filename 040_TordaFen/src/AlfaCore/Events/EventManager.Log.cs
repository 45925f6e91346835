using System;
using QuanoLix;

namespace AlfaCore.Events
{
    public partial class EventManager
    {
        /// <summary>
        /// The log file of an event's result, from the result handler of its kind: a job's
        /// (timed event's) log comes from the job schedule manager; the other kinds keep no log
        /// file, and give "".
        /// </summary>
        public string GetLogFile(Event anEvent, EventResultInfo anInfo)
        {
            if (anEvent == null)
                return "";
            if (anEvent.EventType == EventTypes.WAKEUP)
            {
                IJobScheduleManager jsm = JobScheduleManager.CreateJobScheduleManager(MS);
                if (jsm != null)
                    return jsm.GetLogFile(anEvent, anInfo) ?? "";
            }
            return "";
        }
    }
}
