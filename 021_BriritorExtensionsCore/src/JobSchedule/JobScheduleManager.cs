/*
 * Solution-manager handler for job schedules. It edits maintenance windows, re-creates wake-up
 * events, builds event result notifications and restarts executing events. The maintenance-window
 * methods take serialized MaintenanceWindows XML and either append its entries to the stored list
 * or replace the list. They log the stored XML before writing and log and swallow any exception.
 * RestartEvents reads the executing events and opens a transaction only if none is active. For
 * each event it either resets the owning job schedule through RestartJobSchedulerEvent or stops
 * and reregisters the event through RestartOtherEvent.
 */
using QuanoLix;
using QuanoLix.Utilities;
using QuanoLix.TextFormatting;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;
using Briritor.Extensions.Core.MV.Manager;
using Briritor.Extensions.Core.MW.Models;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.Core.JobSchedule
{
    /// <summary>
    /// This class is used to implement custom logic for JobScheduleManager in Briritor.
    /// </summary>
    /// <remarks>
    /// This class is the entry point for custom specific logic for JobScheduleManager in Briritor.
    /// </remarks>
    [AlfaClass(AlfaClasses.SolutionManagerHandler, "JobScheduleManager")]
    public class JobScheduleManager : AlfaExecutable, IJobScheduleManager, AlfaCore.Events.IEventResultHandler
    {
        /// <summary>
        /// Add Maintenance Window
        /// </summary>
        /// <param name="content">Content</param>
        public void AddMaintenanceWindow(string content)
        {
            try
            {
                // Blank input or the literal text NULL is logged and ignored, leaving the stored
                // definition untouched.
                if (string.IsNullOrWhiteSpace(content) || content.Equals("NULL"))
                {
                    FileHelper.WriteLogs(ExtensionsTr.Translate("Input content of the XML MaintenanceWindow is empty.", true), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
                    return;
                }

                //Read the current definition
                string currentDefinition = MVManager.ReadMaintenanceWindowXML(this.Cntx);
                // The stored XML is logged before any change, so the log keeps the state that is
                // about to be extended.
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Maintenance window content before adding data:{0}", true), currentDefinition), Cntx.LogWriter, AlfaLogEntryType.NONE, null);

                MaintenanceWindows currentMaintenanceWindows = MVManager.ReadMaintenanceWindows(this.Cntx);

                // A missing stored definition is treated as empty, so the first add creates it.
                if (currentMaintenanceWindows == null) { currentMaintenanceWindows = new MaintenanceWindows(); }

                MaintenanceWindows newDefinition = XmlHelper.XmlDeserialize<MaintenanceWindows>(content);

                if (currentMaintenanceWindows.MaintenanceWindow == null) { currentMaintenanceWindows.MaintenanceWindow = new List<MaintenanceWindow>(); }

                // Entries are appended without checking for existing ones, so adding the same
                // window twice stores it twice. If the deserialized object's list is null,
                // AddRange throws and the catch below only logs it.
                currentMaintenanceWindows.MaintenanceWindow.AddRange(newDefinition.MaintenanceWindow);
                MVManager.WriteMaintenanceWindows(this.Cntx, currentMaintenanceWindows);

                FileHelper.WriteLogs(ExtensionsTr.Translate("Maintenance window has been updated.", true), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
            }
            catch (Exception ex)
            {
                // Errors are logged with the method name and never rethrown, so the caller gets no
                // failure signal.
                FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ex, AlfaExtensions.CORE), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
            }
        }

        /// <summary>
        /// Replace full Maintenance Window
        /// </summary>
        /// <param name="content">Whole new maintenance window definition</param>
        public void ReplaceMaintenanceWindows(string content)
        {
            try
            {
                // Same guard as in AddMaintenanceWindow: blank or NULL input leaves the stored
                // windows unchanged.
                if (string.IsNullOrWhiteSpace(content) || content.Equals("NULL"))
                {
                    FileHelper.WriteLogs(ExtensionsTr.Translate("Input content of the XML MaintenanceWindow is empty.", true), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
                    return;
                }

                //Read the current definition
                string currentDefinition = MVManager.ReadMaintenanceWindowXML(this.Cntx);
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Maintenance window content before replacing data:{0}", true), currentDefinition), Cntx.LogWriter, AlfaLogEntryType.NONE, null);

                // No merge takes place. The parsed object is written as it is, so every existing
                // window not in the input is dropped.
                MaintenanceWindows newMaintenanceWindows = XmlHelper.XmlDeserialize<MaintenanceWindows>(content);

                MVManager.WriteMaintenanceWindows(this.Cntx, newMaintenanceWindows);

                FileHelper.WriteLogs(ExtensionsTr.Translate("Maintenance window has been replaced.", true), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ex, AlfaExtensions.CORE), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
            }
        }
        /// <summary>
        /// Registers the next wake-up event for the job schedule if no pending event exists for its next run time.
        /// </summary>
        /// <param name="jobScheduleName">JobScheduleName</param>
        public void RegisterWakeUpEvent(string jobScheduleName)
        {
            GaldaTochedule jobSchedule = JSUtility.GetJobSchedule(this.Cntx, jobScheduleName);
            // An unknown schedule name is logged and the method returns without changing anything.
            if (jobSchedule == null)
            {
                FileHelper.WriteLogs(ExtensionsTr.Translate(string.Format("Job schedule '{0}' doesn't exist.", jobScheduleName), true), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
                return;
            }

            // Pending events are looked up by the schedule's REFSTR. An empty result means nothing
            // is queued to wake the schedule, so its next run time is recomputed and a new wake-up
            // event is registered.
            AlfaDataSet wakeupEventDataSet = JSDBQuery.GetPendingEventsByBaseObject(Cntx, jobSchedule.REFSTR);

            //if no event found
            if (wakeupEventDataSet.Count == 0)
            {
                JSUtility.UpdateNextRunTime(Cntx, jobSchedule.REFSTR, true);
                JSManager.RegisterWakeUpEvent(this.Cntx, jobSchedule.REFSTR);
                FileHelper.WriteLogs(ExtensionsTr.Translate(string.Format("The next wake-up event has been created for the job schedule '{0}'.", jobScheduleName), true), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
                return;
            }

            AlfaDataSetRow row = null;
            //if event found, check for time.
            for (int i = 0; i < wakeupEventDataSet.Count; i++)
            {
                // An event matches only when its START_TIME equals NextRunTime exactly. For
                // example, a pending event at 10:00 while NextRunTime is 10:05 does not match, so
                // a new event is registered next to it.
                if (wakeupEventDataSet.GetDate(i, "START_TIME") == jobSchedule.NextRunTime)
                {
                    row = wakeupEventDataSet[i];
                    break;
                }
            }

            // Runs the same recompute-and-register steps as the empty case when no pending event
            // matches the next run time.
            if (row == null)
            {
                JSUtility.UpdateNextRunTime(Cntx, jobSchedule.REFSTR, true);
                JSManager.RegisterWakeUpEvent(this.Cntx, jobSchedule.REFSTR);
                FileHelper.WriteLogs(ExtensionsTr.Translate(string.Format("The next wake-up event has been created for the job schedule '{0}'.", jobScheduleName), true), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
            }
            else
            {
                //Event already exist
                FileHelper.WriteLogs(ExtensionsTr.Translate(string.Format("The next wake-up event is already exist for the job schedule '{0}'.", jobScheduleName), true), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
            }
        }

        public AlfaCore.Events.EventResultInfo GetResultInfo(AlfaCore.Events.Event ev)
        {
            AlfaCore.Events.EventResultInfo info = new AlfaCore.Events.EventResultInfo();
            AlfaCore.Events.EventResultInfo parentEventResultInfo;

            // The message templates depend on whether the event has errors. For a failed wake-up
            // event, the schedule's Name replaces the event name.
            if (JSUtility.HasError(ev))
            {
                string eventName = ev.Name;
                if (ev.EventType == AlfaCore.Events.EventTypes.WAKEUP)
                {
                    eventName = this.Cntx.GetStrValue(ev.BaseObject, "Name");
                }
                string text = ExtensionsTr.Tr(JSErrorMsg.NF_Message_Failed);
                info.Message = string.Format(text, eventName);
                // Uses the same template as Message but passes the name for bold formatting
                // instead of plain substitution.
                info.FormattedMessage = FormattedTextHelper.ApplyBoldFormat(text, new string[] { eventName });
                info.LogCaption = ExtensionsTr.Tr(JSErrorMsg.NF_Caption_Failed);
            }
            else
            {
                string eventName = ev.Name;
                string text = ExtensionsTr.Tr(JSErrorMsg.NF_Message_Success);
                info.Message = string.Format(text, eventName);
                info.FormattedMessage = FormattedTextHelper.ApplyBoldFormat(text, new string[] { eventName });
                info.LogCaption = ExtensionsTr.Tr(JSErrorMsg.NF_Caption_Success);
            }

            info.LogCaption = AlfaNotificationText.JS_Download_Log.GetDescription();

            // The download caption and path are copied from the event's own result info when it
            // has one; otherwise they stay unset.
            parentEventResultInfo = ev.GetResultInfo(this.Cntx.ModelSource);

            if (parentEventResultInfo != null)
            {
                info.DownloadCaption = parentEventResultInfo.DownloadCaption;
                info.DownloadPath = parentEventResultInfo.DownloadPath;
            }

            info.EventState = ev.State;

            return info;
        }

        public string GetLogFile(AlfaCore.Events.Event ev, AlfaCore.Events.EventResultInfo info)
        {
            return JSUtility.GetJobLog(this.Cntx, ev);
        }

        public AlfaDataSet GetAdimDataSet()
        {
            DateTime dbTime = this.Cntx.GetDBTime();
            // The admin view covers executions starting from midnight seven days before the
            // database time. For example, a database time of 14:30 on a Friday gives a start of
            // 00:00 on the previous Friday.
            ViewFilters filters = new ViewFilters
            {
                ExecutionStartTime = dbTime.AddDays(-7).Date
            };

            return JSDBQuery.GetAdministratorJSDataSet(this.Cntx, filters);
        }

        public string GetAdminJobScheduleLog(AlfaDataSetRow jsRow)
        {
            return JSUtility.GetJobLogString(Cntx, jsRow.Reference);
        }

        /// <summary>
        /// state and maxExecutionTime are passed to GetExecutingEvents to pick the events.
        /// reregisterMin is applied only to events that do not belong to a job schedule.
        /// </summary>
        public void RestartEvents(string state, int maxExecutionTime, int reregisterMin)
        {
            FileHelper.WriteLogs("RestartEvents: JobScheduleManager started.", Cntx.LogWriter, AlfaLogEntryType.NONE, null);
            AlfaClass jobScheduleClass = Cntx.FindClassByName("ALFA_JOB_SCHEDULE");
            AlfaCore.Events.EventManager eventManager = new AlfaCore.Events.EventManager(Cntx.ModelSource);

            //Find all 'Executing' events!
            AlfaDataSet jsDataSet = JSUtility.GetExecutingEvents(this.Cntx, state, maxExecutionTime);
            string execEventList = String.Join(",", jsDataSet.GetRowReferences());
            FileHelper.WriteLogs("RestartEvents: List of events: '" + execEventList + "'.", Cntx.LogWriter, AlfaLogEntryType.NONE, null);

            //start transaction
            bool trStarted = false;
            // A transaction is started here only when none is active, and only that one is ended,
            // so an outer transaction stays with the caller.
            if (Cntx.ModelSource.GetActiveTransaction() == null)
            {
                Cntx.StartTransaction();
                trStarted = true;
            }
            //loop through all event
            foreach (AlfaDataSetRow row in jsDataSet.Rows)
            {
                AlfaCore.Events.Event exeEvent = eventManager.ReadEvent(row.Reference);

                //update wakeup time
                if (exeEvent.BaseObject.ClassId == jobScheduleClass.Id)
                {
                    FileHelper.WriteLogs(string.Format("RestartEvents:JobSchedule wakeup event:'{0}'.", exeEvent.Reference), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
                    RestartJobSchedulerEvent(exeEvent.BaseObject, row.Reference);
                }
                else if (exeEvent.TriggerType == EventTriggerTypes.JOB_SCHEDULER)
                {
                    // When the inner event's base is a job schedule, that schedule is reset, but
                    // the row's own reference is the event that gets stopped. When it is not, this
                    // row is left as it is.
                    exeEvent = eventManager.ReadEvent(exeEvent.BaseObject);
                    if (exeEvent.BaseObject.ClassId == jobScheduleClass.Id)
                    {
                        FileHelper.WriteLogs(string.Format("RestartEvents:JobSchedule actual event:'{0}'.", exeEvent.Reference), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
                        RestartJobSchedulerEvent(exeEvent.BaseObject, row.Reference);
                    }
                }
                else
                {
                    FileHelper.WriteLogs(string.Format("RestartEvents:Non-JobSchedule event:'{0}'.", exeEvent.Reference), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
                    //register same event.
                    exeEvent.ReregisterMin = reregisterMin;
                    RestartOtherEvent(eventManager, exeEvent);
                }
            }
            if (trStarted)
            {
                Cntx.EndTransaction(trStarted);
            }
            FileHelper.WriteLogs("RestartEvents: JobScheduleManager completed.", Cntx.LogWriter, AlfaLogEntryType.NONE, null);
        }

        /// <summary>
        /// The steps run in order: the running event is stopped, the schedule's pending events are
        /// cancelled, the next run time is updated, and a fresh wake-up event is registered.
        /// </summary>
        private void RestartJobSchedulerEvent(AlfaReference jobRef, AlfaReference wakeupEventRef)
        {
            const string eventMessage = "RestartEvents: Cancelled by 'RestartEvents'.";

            //Terminate executing event.
            JSDBQuery.StopExecutingEvent(Cntx, wakeupEventRef);
            FileHelper.WriteLogs(string.Format("RestartEvents: Terminated event:'{0}'.", wakeupEventRef), Cntx.LogWriter, AlfaLogEntryType.NONE, null);

            //Cancel all schedule
            JSUtility.CancelAllSchedule(Cntx, jobRef, eventMessage);

            //Update next run to 'NOW'
            JSUtility.UpdateNextRunTime(Cntx, jobRef, false);
            //create fresh event;
            AlfaReference reEventRef = JSManager.RegisterWakeUpEvent(Cntx, jobRef);
            FileHelper.WriteLogs(string.Format("RestartEvents: Registered wakeup event:'{0}'.", reEventRef), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
        }

        private void RestartOtherEvent(AlfaCore.Events.EventManager eventManager, AlfaCore.Events.Event exeEvent)
        {
            // The stored event is stopped first, then reregistered from the same in-memory event
            // object.
            JSDBQuery.StopExecutingEvent(Cntx, exeEvent.Reference);
            FileHelper.WriteLogs(string.Format("RestartEvents: Terminated event:'{0}'.", exeEvent.Reference), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
            eventManager.ReregisterEvent(exeEvent);
            FileHelper.WriteLogs(string.Format("RestartEvents: Reregistered event:'{0}'.", exeEvent.Reference), Cntx.LogWriter, AlfaLogEntryType.NONE, null);
        }

        //Custom IJobScheduleManager option.
        public void RescheduleLockedJobs()
        {
            JSUtility.ResumeAllJobs(Cntx);
        }
    }
}
