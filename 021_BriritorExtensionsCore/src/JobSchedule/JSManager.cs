/*
 * Registers job-scheduler events with the event manager for a stored job schedule: scheduled
 * wake-ups at the schedule's NextRunTime, immediate wake-ups, execution-time shifts, and the job
 * event for a triggering event. Each registration first resolves the schedule's executing user
 * into a reference, login ID and profile name, keeping empty values when none is set, and passes
 * all three to the event manager. RegisterJSEvent reads the whole schedule through JSUtility and
 * picks the call by the template's runtime type, while the wake-up paths read single properties
 * from the stored schedule. Wake-ups at a NextRunTime already behind the database clock are
 * refused with an error log.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using AlfaCore.DatabaseTableUsageModel;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.JobSchedule
{
    /// <summary>
    /// Stateless; every method is static and works only through the passed context.
    /// </summary>
    public class JSManager
    {
        /// <summary> 
        /// Registers the event template for JS execution 
        /// </summary> 
        public static void RegisterEventTemplate(IAlfaContext aCntx)
        {
            // The template and its connection type are set on local objects only, and nothing is
            // returned.
            EventManager em = new EventManager(aCntx.ModelSource);            
            AEMF_EventTemplate evTemplate;
            evTemplate = new AEMF_AdifImportEventTemplate();
            evTemplate.ConnectionType = AEMF_EventTemplate.ConnectionTypes.SelfReflective;
        }
        /// <summary> 
        /// Registers event for DO related to Job Schedule 
        /// </summary> 
        /// <param name="aCntx">Alfa Context</param> 
        /// <param name="refJobSchedule">JS Reference</param> 
        /// <param name="refEvent">Triggering event</param> 
        public static void RegisterJSEvent(IAlfaContext aCntx, AlfaReference refJobSchedule, Event refEvent)
        {
            AlfaReference execUser = AlfaReference.Empty;
            string execUserLogin = String.Empty;
            string execUserProfile = String.Empty;            
            // Passed through unchanged as the last argument of each registration below.
            string digiSignUserNo = refEvent.UserID;
            GaldaTochedule jobSchedule = JSUtility.GetJobSchedule(aCntx, refJobSchedule);
            // Login and profile are resolved only when an executing user is stored; otherwise the
            // event is registered with an empty reference and empty strings.
            if (!AlfaReference.IsNullOrEmpty(jobSchedule.ExecutingUser))
            {
                execUser = jobSchedule.ExecutingUser;
                execUserLogin = aCntx.ModelSource.UserManager.ReadUser(jobSchedule.ExecutingUser).ID;
                execUserProfile = aCntx.ModelSource.UserManager.ReadProfile(jobSchedule.ExecutingUserProfile).Name;
            }
            var eventTemplate = JSUtility.GetEventTemplates(aCntx, jobSchedule);
            // The user arguments are read before the null check, so the lookup runs even when no
            // template is found.
            Dictionary<string, string> args = JSUtility.GetJobScheduleUserArgs(aCntx, jobSchedule);
            // With no template for this schedule nothing is registered and the method returns
            // silently.
            if (eventTemplate == null) return;
            AlfaCore.Events.Event ev;
            // The four type checks use the same arguments and differ only in the template overload
            // they reach; a template matching none of them registers nothing. default(DateTime) is
            // DateTime.MinValue as start time.
            if (eventTemplate is AEMF_AdifImportEventTemplate)
            {
                AEMF_AdifImportEventTemplate tmplAdifImport = eventTemplate as AEMF_AdifImportEventTemplate;
                ev = aCntx.ModelSource.EventManager.RegisterEvent(
                        tmplAdifImport,
                        refEvent.Reference,
                        null,
                        execUser,
                        args,
                        String.Empty,
                        default(DateTime),
                        jobSchedule.ExpectedExecutionTime,
                        EventTriggerTypes.JOB_SCHEDULER,
                        execUserLogin,
                        execUserProfile,
                        useJobThread: false,
                        digiSignUserNo);
            }
            if (eventTemplate is AEMF_AdifExportEventTemplate)
            {
                AEMF_AdifExportEventTemplate tmplAdifExport = eventTemplate as AEMF_AdifExportEventTemplate;
                ev = aCntx.ModelSource.EventManager.RegisterEvent(
                        tmplAdifExport,
                        refEvent.Reference,
                        null,
                        execUser,
                        args,
                        String.Empty,
                        default(DateTime),
                        jobSchedule.ExpectedExecutionTime,
                        EventTriggerTypes.JOB_SCHEDULER,
                        execUserLogin,
                        execUserProfile,
                        useJobThread: false,
                        digiSignUserNo);
            }
            if (eventTemplate is AEMF_WorkflowEventTemplate)
            {
                AEMF_WorkflowEventTemplate tmplwf = eventTemplate as AEMF_WorkflowEventTemplate;
                ev = aCntx.ModelSource.EventManager.RegisterEvent(
                        tmplwf,
                        refEvent.Reference,
                        null,
                        execUser,
                        args,
                        String.Empty,
                        default(DateTime),
                        jobSchedule.ExpectedExecutionTime,
                        EventTriggerTypes.JOB_SCHEDULER,
                        execUserLogin,
                        execUserProfile,
                        useJobThread: false,
                        digiSignUserNo);
            }
            if (eventTemplate is AEMF_PublicationEventTemplate)
            {
                AEMF_PublicationEventTemplate tmplPub = eventTemplate as AEMF_PublicationEventTemplate;
                ev = aCntx.ModelSource.EventManager.RegisterEvent(
                        tmplPub,
                        refEvent.Reference,
                        null,
                        execUser,
                        args,
                        String.Empty,
                        default(DateTime),
                        jobSchedule.ExpectedExecutionTime,
                        EventTriggerTypes.JOB_SCHEDULER,
                        execUserLogin,
                        execUserProfile,
                        useJobThread: false,
                        digiSignUserNo);
            }
        }

        /// <summary> 
        /// Registers Wake Up event for JS 
        /// </summary> 
        /// <param name="aCntx">Alfa Context</param> 
        /// <param name="refJobSchedule">AlfaRef for the JS to be executed</param> 
        public static AlfaReference RegisterWakeUpEvent(IAlfaContext aCntx, AlfaReference refJobSchedule, string message = null)
        {
            AlfaReference wakeUpEventRef = AlfaReference.Empty;
            // Reads the stored value by the literal "NextRunTime", which equals
            // ALFA_JOB_SCHEDULE.pNextRunTime.
            DateTime nextRuntime = aCntx.GetDateTimeValue(refJobSchedule, "NextRunTime");
            DateTime dbTime = aCntx.GetDBTime();
            // Compared against the database clock rather than the local one; a run time exactly
            // equal to the database time passes.
            if (nextRuntime < dbTime)
            {
                FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ExtensionsTr.Tr(JSErrorMsg.InvalidSchedule), AlfaExtensions.CORE), aCntx.LogWriter, AlfaLogEntryType.ERROR);
                // Returns AlfaReference.Empty on refusal, and also when registration yields null.
                return wakeUpEventRef;
            }
            AlfaReference execUser = AlfaReference.Empty;
            string execUserLogin = String.Empty;
            string execUserProfile = String.Empty;
            // The executing user is read from the stored schedule here, not from an
            // GaldaTochedule object as in RegisterJSEvent.
            AlfaReference execUserRef = aCntx.GetRefValue(refJobSchedule, ALFA_JOB_SCHEDULE.pExecutingUser);
            if (!AlfaReference.IsNullOrEmpty(execUserRef))
            {
                AlfaReference execUserProfileRef = aCntx.GetRefValue(refJobSchedule, ALFA_JOB_SCHEDULE.pExecutingUserProfile);
                execUser = execUserRef;
                execUserLogin = aCntx.ModelSource.UserManager.ReadUser(execUserRef).ID;
                execUserProfile = aCntx.ModelSource.UserManager.ReadProfile(execUserProfileRef).Name;
            }
            // Registered with NextRunTime as start time, no arguments and an expected execution
            // time of 0.
            Event jobScheduleWakeUpEvent = aCntx.ModelSource.EventManager.RegisterEvent(
                                   "JobScheduler_WakeUp",
                                   refJobSchedule,
                                   null,
                                   execUser,
                                   null,
                                   String.Empty,
                                   nextRuntime,
                                   0,
                                   false,
                                   EventTriggerTypes.JOB_SCHEDULER,
                                   execUserLogin,
                                   execUserProfile);
            if (jobScheduleWakeUpEvent == null) return wakeUpEventRef;
            wakeUpEventRef = jobScheduleWakeUpEvent.Reference;
            FileHelper.WriteLogs(APIExManager.GetExceptionMessage(string.Format(JSErrorMsg.WakeUpRegistered, jobScheduleWakeUpEvent.Reference, refJobSchedule), AlfaExtensions.CORE), aCntx.LogWriter, AlfaLogEntryType.INFO);
            return wakeUpEventRef;
        }

        /// <summary>
        /// Lets the caller supply the database time, so a batch of schedules can be checked against
        /// one clock reading. On refusal or a null event this overload returns null rather than
        /// AlfaReference.Empty; AlfaReference.IsNullOrEmpty covers both.
        /// </summary>
        public static AlfaReference RegisterWakeUpEvent(IAlfaContext aCntx, AlfaInstance aInst, DateTime dbTime)
        {
            AlfaReference wakeUpEventRef = null;
            DateTime nextRuntime = aCntx.GetDateTimeValue(aInst, ALFA_JOB_SCHEDULE.pNextRunTime);
            if (nextRuntime < dbTime)
            {
                FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ExtensionsTr.Tr(JSErrorMsg.InvalidSchedule), AlfaExtensions.CORE), aCntx.LogWriter, AlfaLogEntryType.ERROR);
                return wakeUpEventRef;
            }
            AlfaReference execUser = AlfaReference.Empty;
            string execUserLogin = String.Empty;
            string execUserProfile = String.Empty;
            // Values are read from the loaded instance instead of by reference, so they reflect
            // that instance's state.
            AlfaReference execUserRef = aCntx.GetRefValue(aInst, ALFA_JOB_SCHEDULE.pExecutingUser);
            if (!AlfaReference.IsNullOrEmpty(execUserRef))
            {
                AlfaReference execUserProfileRef = aCntx.GetRefValue(aInst, ALFA_JOB_SCHEDULE.pExecutingUserProfile);
                execUser = execUserRef;
                execUserLogin = aCntx.ModelSource.UserManager.ReadUser(execUserRef).ID;
                execUserProfile = aCntx.ModelSource.UserManager.ReadProfile(execUserProfileRef).Name;
            }
            Event jobScheduleWakeUpEvent = aCntx.ModelSource.EventManager.RegisterEvent(
                                   "JobScheduler_WakeUp",
                                   aInst.Reference,
                                   null,
                                   execUser,
                                   null,
                                   String.Empty,
                                   nextRuntime,
                                   0,
                                   false,
                                   EventTriggerTypes.JOB_SCHEDULER,
                                   execUserLogin,
                                   execUserProfile);
            if (jobScheduleWakeUpEvent == null) return wakeUpEventRef;
            wakeUpEventRef = jobScheduleWakeUpEvent.Reference;
            FileHelper.WriteLogs(APIExManager.GetExceptionMessage(string.Format(JSErrorMsg.WakeUpRegistered, jobScheduleWakeUpEvent.Reference, aInst.Reference, nextRuntime.ToLongDateString() + " " + nextRuntime.ToLongTimeString()), AlfaExtensions.CORE), aCntx.LogWriter, AlfaLogEntryType.INFO);
            return wakeUpEventRef;
        }

        /// <summary>
        /// Reregister WakeUP event after contextualization changes
        /// </summary>
        /// <param name="aCntx">AlfaContext</param>
        /// <param name="ev">Event to be Reregistered</param>
        /// <param name="args">Updated Args to be stored in Event</param>
        /// <param name="message">Message to be updated in Event</param>
        public static void ReregisterWakeUpEvent(IAlfaContext aCntx, Event ev, string args, string message)
        {
            // Delegates to the event manager, which replaces the stored arguments and message of
            // the existing event.
            aCntx.ModelSource.EventManager.ReregisterEvent(ev, args, message);
        }

        /// <summary> 
        /// Registers immediate execution for JS 
        /// </summary> 
        /// <param name="aCntx">Alfa Context</param> 
        /// <param name="refJobSchedule">AlfaRef for the JS</param> 
        public static void RegisterImmediateWakeUpEvent(IAlfaContext aCntx, AlfaReference refJobSchedule)
        {
            // ExecuteNow "true" is the only argument and marks the wake-up as immediate.
            Dictionary<string, string> eventArgs = new Dictionary<string, string>();
            eventArgs.Add(UserArgs.ExecuteNow, "true");
            // new DateTime() is DateTime.MinValue, a start time that is always in the past; the
            // returned event is discarded, so a failed registration goes unnoticed here.
            RegisterEvent(aCntx, refJobSchedule, "JobScheduler_WakeUp", new DateTime(), eventArgs);
        }
        /// <summary>
        /// Shared registration path that resolves the executing user the same way as the wake-up
        /// overloads and returns the event manager's result, which may be null.
        /// </summary>
        private static Event RegisterEvent(IAlfaContext aCntx, AlfaReference refJobSchedule, string eventTemplate, DateTime startTime, Dictionary<string, string> args = null)
        {
            AlfaReference execUser = AlfaReference.Empty;
            string execUserLogin = String.Empty;
            string execUserProfile = String.Empty;
            AlfaReference execUserRef = aCntx.GetRefValue(refJobSchedule, ALFA_JOB_SCHEDULE.pExecutingUser);
            if (!AlfaReference.IsNullOrEmpty(execUserRef))
            {
                AlfaReference execUserProfileRef = aCntx.GetRefValue(refJobSchedule, ALFA_JOB_SCHEDULE.pExecutingUserProfile);
                execUser = execUserRef;
                execUserLogin = aCntx.ModelSource.UserManager.ReadUser(execUserRef).ID;
                execUserProfile = aCntx.ModelSource.UserManager.ReadProfile(execUserProfileRef).Name;
            }

            Event jobScheduleWakeUpEvent = aCntx.ModelSource.EventManager.RegisterEvent(
                                   eventTemplate,
                                   refJobSchedule,
                                   null,
                                   execUser,
                                   args,
                                   String.Empty,
                                   startTime,
                                   0,
                                   false,
                                   EventTriggerTypes.JOB_SCHEDULER,
                                   execUserLogin,
                                   execUserProfile);
            return jobScheduleWakeUpEvent;
        }


        /// <summary> 
        /// Registers an event that shifts the execution time of all Job Schedules by the given value 
        /// </summary> 
        public static void RegisterExecutionTimeShifWakeUpEvent(IAlfaContext aCntx, int value)
        {
            // The key "ShiftTime" equals UserArgs.ShiftTime; value is formatted by int.ToString,
            // e.g. 15 gives {"ShiftTime":"15"}.
            Dictionary<string, string> eventArgs = new Dictionary<string, string>();
            eventArgs.Add("ShiftTime", value.ToString());
            // Registered with no schedule, no user and empty login and profile, so the event is
            // not tied to any single job schedule; the start time is DateTime.MinValue.
            AlfaCore.Events.Event ev = aCntx.ModelSource.EventManager.RegisterEvent(
                                   "JobScheduler_ShiftExecutionTime",
                                   null,
                                   null,
                                   null,
                                   eventArgs,
                                   String.Empty,
                                   new DateTime(),
                                   0,
                                   false,
                                   EventTriggerTypes.JOB_SCHEDULER,
                                   String.Empty,
                                   String.Empty);
            // A null registration returns without logging; otherwise the new event reference is
            // written as an INFO entry.
            if (ev == null) return;
            string msg = "JSLog:Registered Shifting Execution Time Event:" + ev.Reference;
            JSUtility.LogErrors(aCntx, msg, AlfaLogEntryType.INFO);
        }   
    }
}
