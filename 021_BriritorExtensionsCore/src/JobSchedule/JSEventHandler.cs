/*
 * Handles job schedule task events. OnEnd wakes every job listed under OnCompleteJobs of the
 * finished schedule. OnExecute first handles time-shift requests and then decides whether a due
 * run may proceed: CheckDependency can postpone it while dependent jobs run, the maintenance
 * window check can skip it or delay it past the window, and a wake-up without a valid user profile
 * is refused. A run that passes registers the schedule's next wake-up and then its own run event.
 * Any exception marks the event response and returns an Error state.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using Briritor.Extensions.Helpers;
using System;
using System.Collections;
using System.Linq;

namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClass("EvenCodeHandler")]
    public class JSEventHandler : AlfaExecutable
    {
        [AlfaMethod("EvenCodeHandler", "OnBegin")]
        public ErrorState OnBeginEvent(AEMF_TaskEventArg arg)
        {
            // Nothing is done on begin; a new ErrorState is returned as created.
            ErrorState error = new ErrorState();
            return error;
        }

        [AlfaMethod("EvenCodeHandler", "OnEnd")]
        public ErrorState OnEndEvent(AEMF_TaskEventArg arg)
        {
            ErrorState error = new ErrorState();
            var jsRef = AlfaReference.Empty;
            // A missing or unparsable JobSchedule parameter leaves jsRef empty, which ends the
            // handler with Ok and wakes no jobs.
            if (arg.Parameters.Keys.Contains("JobSchedule"))
            {
                AlfaReference.TryParse(arg.Parameters["JobSchedule"], out jsRef);
            }
            if (AlfaReference.IsNullOrEmpty(jsRef))
            {
                error.Error = AppError.Ok;
                return error;
            }
            ArrayList jobs = (ArrayList)Cntx.GetRefArrayValue(jsRef, "OnCompleteJobs");
            // Each completion job gets an immediate wake-up and one Info log line; an empty list
            // logs nothing.
            foreach (AlfaReference job in jobs)
            {
                JSManager.RegisterImmediateWakeUpEvent(Cntx, job);
                FileHelper.WriteToLogHelper(APIExManager.GetExceptionMessage(string.Format(JSErrorMsg.iWakeUpRegistered, job), AlfaExtensions.CORE), LogSubjects.Internal, LogHelperType.Info);
            }
            error.Error = AppError.Ok;
            return error;
        }

        [AlfaMethod("EvenCodeHandler", "OnExecute")]
        public ErrorState OnExecute(AEMF_TaskEventArg arg)
        {
            FileHelper.WriteToLogHelper(JSErrorMsg.WakeUpStart.GetExceptionMessage(AlfaExtensions.CORE), LogSubjects.Internal, LogHelperType.Info);
            ErrorState error = new ErrorState();
            try
            {
                // Time shifts are handled before any run logic, either by the event name or for a
                // wake-up carrying ShiftTime; both paths return without running the job.
                if (arg.Event.Name.Equals("JobScheduler_ShiftExecutionTime"))
                {
                    error = ShifExecutionTime(arg);
                    return error;
                }
                else if (arg.Event.EventType == EventTypes.WAKEUP && arg.Parameters.Keys.Contains("ShiftTime"))
                {
                    string val = arg.Parameters["ShiftTime"];
                    int valueToShift = 0;
                    // A non-numeric ShiftTime leaves valueToShift at 0, so "abc" shifts by 0.
                    Int32.TryParse(val, out valueToShift);
                    JSUtility.ShiftExecutionTime(Cntx, valueToShift);
                    error.Error = AppError.Ok;
                    FileHelper.WriteToLogHelper("Execution time shifted successfully.".GetExceptionMessage(AlfaExtensions.CORE), LogSubjects.Internal, LogHelperType.Info);
                    return error;
                }
                var jsReference = arg.Event.BaseObject;
                // A non-null result means the run was postponed or deferred; it is returned as is,
                // so the job does not run on this event.
                var dependentStatus = CheckDependency(arg);
                if (dependentStatus != null)
                {
                    return dependentStatus;
                }
                var mwDetails = JSUtility.CheckMaintenanceWindow(Cntx, arg.Event.BaseObject);
                if (mwDetails != null)
                {
                    // Skip drops this occurrence and takes the next time from the recurrence
                    // pattern. A wake-up is registered for it unless there is no next time
                    // (MinValue) or one already exists at that time.
                    if (mwDetails.Action == MW.Models.MWAction.Skip)
                    {
                        var jobSchedule = JSUtility.GetJobSchedule(Cntx, jsReference);
                        var nextRun = JSUtility.GetNextRunTime(Cntx, jsReference, jobSchedule.RecurrencePattern, default(DateTime));

                        // DateTime.MinValue marks that no further run exists; it is logged as an
                        // error but returned as Ok.
                        if (nextRun == DateTime.MinValue)
                        {
                            string aLogMessage = string.Format(JSErrorMsg.MaxOccurence.Tr(), jsReference.ToString());
                            aLogMessage = CommonUtils.GetCurrentMethodName() + aLogMessage.GetExceptionMessage(AlfaExtensions.CORE);
                            FileHelper.WriteToLogHelper(aLogMessage, LogSubjects.Internal, LogHelperType.Error);
                            error.Error = AppError.Ok;
                            return error;
                        }
                        if (JSUtility.IsWakeUpEventExist(Cntx, jsReference, nextRun))
                        {
                            string aLogMessage = string.Format(JSErrorMsg.WakeupExist.Tr(), nextRun.ToString());
                            aLogMessage = CommonUtils.GetCurrentMethodName() + aLogMessage.GetExceptionMessage(AlfaExtensions.CORE);
                            FileHelper.WriteToLogHelper(aLogMessage, LogSubjects.Internal, LogHelperType.Warning);
                            error.Error = AppError.Ok;
                            return error;
                        }
                        JSUtility.UpdateNextRunTime(Cntx, jsReference, true);
                        var wakeEvent = JSManager.RegisterWakeUpEvent(Cntx, jsReference, null);
                        error.Message = string.Format(JSErrorMsg.MWSkipped, arg.Event.Reference, wakeEvent);
                        FileHelper.WriteToLogHelper(error.Message.GetExceptionMessage(AlfaExtensions.CORE), LogSubjects.Internal, LogHelperType.Info);
                        error.Error = AppError.Ok;
                        return error;
                    }

                    // Otherwise the run is delayed to one minute after the window ends, so an end
                    // of 02:00 gives 02:01, and a wake-up is registered for that time.
                    var mwEnd = mwDetails.End;
                    var delayRunTime = mwEnd.AddMinutes(1);
                    JSUtility.UpdateNextRunTime(Cntx, jsReference, delayRunTime);
                    JSManager.RegisterWakeUpEvent(Cntx, jsReference, null);
                    error.Error = AppError.Ok;
                    error.Message = string.Format(JSErrorMsg.MWDefined, delayRunTime);
                    FileHelper.WriteToLogHelper(string.Format(JSErrorMsg.MWDefinedREF, arg.Event.Reference, delayRunTime).GetExceptionMessage(AlfaExtensions.CORE), LogSubjects.Internal, LogHelperType.Info);
                    return error;
                }
                // Only wake-up events are checked for a user profile. A failure updates the
                // event's visible response and returns Error without registering a next wake-up.
                if (arg.Event.EventType == EventTypes.WAKEUP && !JSUtility.ValidateUserProfile(Cntx, jsReference))
                {
                    JSUtility.UpdateEventVisibleResponse(Cntx, arg.Event.Reference);
                    var atMsg = JSErrorMsg.NoUserProfile.Tr();
                    atMsg = atMsg.GetExceptionMessage(AlfaExtensions.CORE);
                    FileHelper.WriteToLogHelper(atMsg, LogSubjects.Internal, LogHelperType.Warning);
                    error.Set(new Exception(atMsg), AppError.Error);
                    return error;
                }

                // The next occurrence is registered before RegisterJSEvent hands over this run; an
                // exception in either goes to the catch block.
                RegisterNextWakeupEvent(arg, error);
                JSManager.RegisterJSEvent(Cntx, jsReference, arg.Event);
                error.Error = AppError.Ok;
                FileHelper.WriteToLogHelper(JSErrorMsg.WakeUpEnd.GetExceptionMessage(AlfaExtensions.CORE), LogSubjects.Internal, LogHelperType.Info);
            }
            catch (Exception ex)
            {
                // Any exception is logged to the context log writer and returned as Error, with
                // the event's visible response updated.
                JSUtility.UpdateEventVisibleResponse(Cntx, arg.Event.Reference);
                FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + ex.GetExceptionMessage(AlfaExtensions.CORE), Cntx.LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                error.Set(ex, AppError.Error);
            }
            return error;
        }

        /// <summary>
        /// Same steps as the ShiftTime branch in OnExecute, reading ShiftTime directly from the
        /// event parameters.
        /// </summary>
        private ErrorState ShifExecutionTime(AEMF_TaskEventArg arg)
        {
            ErrorState error = new ErrorState();
            string val = arg.Parameters["ShiftTime"];
            int valueToShift = 0;
            Int32.TryParse(val, out valueToShift);
            JSUtility.ShiftExecutionTime(Cntx, valueToShift);
            error.Error = AppError.Ok;
            FileHelper.WriteToLogHelper("Execution time shifted successfully.".GetExceptionMessage(AlfaExtensions.CORE), LogSubjects.Internal, LogHelperType.Info);
            return error;
        }

        /// <summary>
        /// Returns null to let the run go ahead, or an ErrorState once the run has been deferred.
        /// Deferral happens only when a dependent job is running, MaxWaitTime is positive and the
        /// event has user arguments.
        /// </summary>
        private ErrorState CheckDependency(AEMF_TaskEventArg arg)
        {
            ErrorState error = new ErrorState();
            var jsReference = arg.Event.BaseObject;
            var isExist = JSUtility.IsAnyDependentJobRuning(Cntx, jsReference);

            int maxWaitTime = Cntx.GetIntValue(jsReference, "MaxWaitTime");
            // Negative wait times count as 0, which turns waiting off.
            maxWaitTime = maxWaitTime < 0 ? 0 : maxWaitTime;

            if (!isExist || maxWaitTime == 0)
            {
                return null;
            }
            var userArg = AlfaEventUtils.GetEventUserArgs(arg.Event);
            if (userArg == null)
            {
                return null;
            }

            // Ispostponed marks that the wait budget ran out on an earlier pass. The schedule
            // moves to its next run, a new wake-up is registered, the event goes back to PENDING,
            // and Error is returned.
            if (userArg.Parameters.ContainsKey("Ispostponed"))
            {
                JSUtility.UpdateNextRunTime(Cntx, jsReference, true);
                JSManager.RegisterWakeUpEvent(Cntx, jsReference, null);
                arg.Event.NextState_RT = EventStates.PENDING;
                error.Error = AppError.Error;
                error.Message = JSErrorMsg.WaitTime;
                FileHelper.WriteToLogHelper(string.Format(JSErrorMsg.WaitTimeRef, Cntx.GetStrValue(jsReference, "Name")).GetExceptionMessage(AlfaExtensions.CORE), LogSubjects.Internal, LogHelperType.Warning);
                return error;
            }

            int delayMinute = 5;
            string delay = string.Empty;
            int totalDelay = 0;

            // Delay holds the minutes waited so far, in 5-minute steps. It lives in the user
            // arguments, which are serialized into the re-registered event, so it carries over
            // between passes.
            if (userArg.Parameters.TryGetValue("Delay", out delay))
            {
                totalDelay = int.Parse(delay);
                totalDelay += delayMinute;
                userArg.Parameters["Delay"] = totalDelay.ToString();
            }
            else
            {
                totalDelay = delayMinute;
                userArg.Parameters.Add("Delay", totalDelay.ToString());
            }

            // With MaxWaitTime 12, successive passes give Delay 5, 10 and then 15. Because 15
            // exceeds 12, Ispostponed is added; that pass still re-registers, and the following
            // pass takes the postponed branch.
            if (totalDelay > maxWaitTime)
            {
                userArg.Parameters.Add("Ispostponed", "true");
            }
            var nextRuntime = arg.Event.StartTime.AddMinutes(delayMinute);
            error.Message = string.Format(JSErrorMsg.DependentRunnig, nextRuntime);
            var argList = QuanoLix.JsonUtils.SerializeObject(userArg, false, false);
            JSUtility.UpdateNextRunTime(Cntx, jsReference, nextRuntime);
            // ReregisterMin holds the 5-minute step only for the ReregisterWakeUpEvent call and is
            // reset to 0 after it.
            arg.Event.ReregisterMin = delayMinute;
            JSManager.ReregisterWakeUpEvent(Cntx, arg.Event, argList, error.Message);
            arg.Event.ReregisterMin = 0;
            arg.Event.NextState_RT = EventStates.PENDING;
            // Ok is returned, but because the result is non-null it still stops OnExecute from
            // running the job now.
            error.Error = AppError.Ok;
            error.Message = string.Format(JSErrorMsg.DependentRunnig, nextRuntime);
            FileHelper.WriteToLogHelper(string.Format(JSErrorMsg.DependentRunnigREF, arg.Event.Reference, nextRuntime).GetExceptionMessage(AlfaExtensions.CORE), LogSubjects.Internal, LogHelperType.Warning);
            return error;
        }

        private void RegisterNextWakeupEvent(AEMF_TaskEventArg arg, ErrorState errorState)
        {
            var jsReference = arg.Event.BaseObject;
            bool executeNow = false;
            // ExecuteNow must be blank or a value bool.Parse accepts; blank counts as false.
            if (arg.Parameters.Keys.Contains("ExecuteNow"))
            {
                var value = arg.Parameters["ExecuteNow"];
                executeNow = !string.IsNullOrWhiteSpace(value) && bool.Parse(value);
            }
            // A run started with ExecuteNow true returns without computing or registering a next
            // wake-up.
            if (executeNow)
            {
                errorState.Error = AppError.Ok;
                FileHelper.WriteToLogHelper(JSErrorMsg.ExecuteNow.Tr().GetExceptionMessage(AlfaExtensions.CORE), LogSubjects.Internal, Helpers.LogHelperType.Info);
                return;
            }
            var jobSchedule = JSUtility.GetJobSchedule(Cntx, jsReference);
            var nextRun = JSUtility.GetNextRunTime(Cntx, jsReference, jobSchedule.RecurrencePattern, default(DateTime));

            // No next run (MinValue) or an existing wake-up at that time ends the method without
            // registering, so repeated events do not add a second wake-up for the same time.
            if (nextRun == DateTime.MinValue)
            {
                string aLogMessage = string.Format(JSErrorMsg.MaxOccurence.Tr(), jsReference.ToString());
                aLogMessage = CommonUtils.GetCurrentMethodName() + aLogMessage.GetExceptionMessage(AlfaExtensions.CORE);
                FileHelper.WriteToLogHelper(aLogMessage, LogSubjects.Internal, Helpers.LogHelperType.Error);
                errorState.Error = AppError.Ok;
                return;
            }
            if (JSUtility.IsWakeUpEventExist(Cntx, jsReference, nextRun))
            {
                string aLogMessage = string.Format(JSErrorMsg.WakeupExist.Tr(), nextRun.ToString());
                aLogMessage = CommonUtils.GetCurrentMethodName() + aLogMessage.GetExceptionMessage(AlfaExtensions.CORE);
                FileHelper.WriteToLogHelper(aLogMessage, LogSubjects.Internal, Helpers.LogHelperType.Warning);
                errorState.Error = AppError.Ok;
                return;
            }
            // Both checks passed, so the stored next run is advanced and a wake-up is registered
            // for it.
            JSUtility.UpdateNextRunTime(Cntx, jsReference, true);
            JSManager.RegisterWakeUpEvent(Cntx, jsReference, null);
        }

    }
}
