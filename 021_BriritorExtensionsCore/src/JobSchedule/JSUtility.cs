/*
 * Static helpers for job schedules kept as ALFA_JOB_SCHEDULE instances. View helpers turn the edit
 * form's controls into a JSRecurrencePattern and JSRange, UpdateCommonValues stores the pattern
 * and arguments as JSON, and GetJobSchedule deserializes them into a GaldaTochedule.
 * GetNextRunTime feeds the pattern to RecurrenceGenerator and counts the job's WAKEUP events
 * against an occurrence limit, returning DateTime.MinValue once that limit is reached. The
 * UpdateNextRunTime overloads and UpdateNextRunAndRegisterWakeUp check that value before writing
 * NextRunTime. GetEventTemplates and GetJobScheduleUserArgs build the template and argument
 * dictionary for a job's event, and the other members cancel events, fill pickers and migrate
 * stored arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PrideRen;
using System.Drawing;
using System.Linq;
using Briritor.Extensions.Core.DCT;
using Briritor.Extensions.Core.MV.Manager;
using Briritor.Extensions.Core.MW.Models;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using AlfaCore.Rest.v2;

namespace Briritor.Extensions.Core.JobSchedule
{
    /// <summary>
    /// Holds no fields and every member is static, so all state lives in the IAlfaContext, the view
    /// or the GaldaTochedule passed in. Calls can be made in any order except where a method below
    /// notes one.
    /// </summary>
    public class JSUtility
    {
        /// <summary>
        /// Computes the next run of one job from its stored pattern. The result is the first run
        /// time at or after dbTime that RecurrenceGenerator reports, or DateTime.MinValue when the
        /// job already has as many WAKEUP events as its occurrence limit allows. Callers compare
        /// the result against DateTime.MinValue and against the current DB time before they store
        /// it.
        /// </summary>
        public static DateTime GetNextRunTime(IAlfaContext aCntx, AlfaReference refJobSchedule, JSRecurrencePattern recurrencePattern, DateTime dbTime = default(DateTime))
        {
            // A job with no pattern (for example one that is only triggered by other jobs) gets
            // default(DateTime), which is the same value as DateTime.MinValue.
            if (recurrencePattern == null)
            {
                return default(DateTime);
            }

            // Batch callers such as ShiftExecutionTime pass one DB time for all jobs, so the
            // database is only asked here when no time was given.
            if (dbTime == default(DateTime))
            {
                dbTime = aCntx.GetDBTime();
            }

            // The result stays at midnight of the day before dbTime unless a case below overwrites
            // it. That happens for a Once job whose start has already passed and for any
            // recurrence type not listed. If dbTime is 10:30 on some day, this gives 00:00 of the
            // previous day, which every caller treats as being before the current time.
            var tomorrow = new DateTime();
            tomorrow = dbTime.AddDays(-1); //For today's schedule
            tomorrow = tomorrow.Date;

            
            switch (recurrencePattern.Recurrence.Type)
            {
                // Each recurring case follows the same steps. It builds the generator's settings
                // from StartDateTime, copies the end condition, and passes in the interval. Only
                // the two end types handled here are copied, so any other range type leaves the
                // settings with no end.
                case RecurrenceGenerator.RecurrenceType.Hourly:

                    var hourlyRecurrence = new RecurrenceGenerator.HourlyRecurrenceSettings(recurrencePattern.StartDateTime);
                    //recurrrence end
                    if (recurrencePattern.Range.Type == RecurrenceGenerator.EndDateType.NumberOfOccurrences)
                    {
                        hourlyRecurrence.TypeOfEndDate = RecurrenceGenerator.EndDateType.NumberOfOccurrences;
                        hourlyRecurrence.NumberOfOccurrences = recurrencePattern.Range.NumberOfOccurrences;
                    }
                    else if (recurrencePattern.Range.Type == RecurrenceGenerator.EndDateType.SpecificDate)
                    {
                        hourlyRecurrence.TypeOfEndDate = RecurrenceGenerator.EndDateType.SpecificDate;
                        hourlyRecurrence.EndDate = recurrencePattern.EndDateTime;
                    }

                    // For Hourly the stored Interval is the number of hours between runs, e.g.
                    // Interval 4 with a start at 06:00 means runs at 06:00, 10:00, 14:00 and so
                    // on.
                    hourlyRecurrence.GetValues(recurrencePattern.Recurrence.Interval, RecurrenceGenerator.HourlyRegenType.OnEveryXHours);

                    // Asks the settings for the next occurrence relative to dbTime; the occurrence
                    // count check after the switch can still replace this value.
                    tomorrow = hourlyRecurrence.GetNextDate(dbTime);
                    break;
                case RecurrenceGenerator.RecurrenceType.Daily:

                    var dailyRecurrence = new RecurrenceGenerator.DailyRecurrenceSettings(recurrencePattern.StartDateTime);
                    //recurrrence end
                    if (recurrencePattern.Range.Type == RecurrenceGenerator.EndDateType.NumberOfOccurrences)
                    {
                        dailyRecurrence.TypeOfEndDate = RecurrenceGenerator.EndDateType.NumberOfOccurrences;
                        dailyRecurrence.NumberOfOccurrences = recurrencePattern.Range.NumberOfOccurrences;
                    }
                    else if (recurrencePattern.Range.Type == RecurrenceGenerator.EndDateType.SpecificDate)
                    {
                        dailyRecurrence.TypeOfEndDate = RecurrenceGenerator.EndDateType.SpecificDate;
                        dailyRecurrence.EndDate = recurrencePattern.EndDateTime;
                    }

                    // For Daily, the stored Interval is the number of days between runs.
                    dailyRecurrence.GetValues(recurrencePattern.Recurrence.Interval, RecurrenceGenerator.DailyRegenType.OnEveryXDays);

                    tomorrow = dailyRecurrence.GetNextDate(dbTime);
                    break;
                case RecurrenceGenerator.RecurrenceType.Weekly:

                    var weeklyRecurrence = new RecurrenceGenerator.WeeklyRecurrenceSettings(recurrencePattern.StartDateTime);
                    //recurrrence end
                    if (recurrencePattern.Range.Type == RecurrenceGenerator.EndDateType.NumberOfOccurrences)
                    {
                        weeklyRecurrence.TypeOfEndDate = RecurrenceGenerator.EndDateType.NumberOfOccurrences;
                        weeklyRecurrence.NumberOfOccurrences = recurrencePattern.Range.NumberOfOccurrences;
                    }
                    else if (recurrencePattern.Range.Type == RecurrenceGenerator.EndDateType.SpecificDate)
                    {
                        weeklyRecurrence.TypeOfEndDate = RecurrenceGenerator.EndDateType.SpecificDate;
                        weeklyRecurrence.EndDate = recurrencePattern.EndDateTime;
                    }

                    // Weekly needs both the week interval and the set of checked weekdays that
                    // GetRecurrence collected from the form.
                    weeklyRecurrence.GetValues(recurrencePattern.Recurrence.Interval, recurrencePattern.Recurrence.DaysOfWeek);

                    tomorrow = weeklyRecurrence.GetNextDate(dbTime);
                    break;
                case RecurrenceGenerator.RecurrenceType.Monthly:

                    var monthlyRecurence = new RecurrenceGenerator.MonthlyRecurrenceSettings(recurrencePattern.StartDateTime);
                    //recurrrence end
                    if (recurrencePattern.Range.Type == RecurrenceGenerator.EndDateType.NumberOfOccurrences)
                    {
                        monthlyRecurence.NumberOfOccurrences = recurrencePattern.Range.NumberOfOccurrences;
                        monthlyRecurence.TypeOfEndDate = RecurrenceGenerator.EndDateType.NumberOfOccurrences;
                    }
                    else if (recurrencePattern.Range.Type == RecurrenceGenerator.EndDateType.SpecificDate)
                    {
                        monthlyRecurence.EndDate = recurrencePattern.EndDateTime;
                        monthlyRecurence.TypeOfEndDate = RecurrenceGenerator.EndDateType.SpecificDate;
                    }

                    //type of month recurrence
                    if (recurrencePattern.Recurrence.PatternType == RecurrenceGenerator.PatternType.Absolute)
                    {
                        monthlyRecurence.GetValues(recurrencePattern.Recurrence.DayOfMonth, recurrencePattern.Recurrence.Interval);
                    }
                    else if (recurrencePattern.Recurrence.PatternType == RecurrenceGenerator.PatternType.Relative)
                    {
                        monthlyRecurence.GetValues(recurrencePattern.Recurrence.Index, recurrencePattern.Recurrence.DayOfWeek, recurrencePattern.Recurrence.Interval);
                    }

                    tomorrow = monthlyRecurence.GetNextDate(dbTime);

                    break;
                case RecurrenceGenerator.RecurrenceType.Once:
                    // A one-time job only gets its start time back while that start is still at or
                    // after dbTime; once it has passed, the fallback date above is returned.
                    if (recurrencePattern.StartDateTime >= dbTime)
                    {
                        tomorrow = recurrencePattern.StartDateTime;
                    }
                    break;
                default:
                    break;
            }

            //End: If max occurence is reached, then don't create new runtime
            if (recurrencePattern.Range.Type == RecurrenceGenerator.EndDateType.NumberOfOccurrences)
            {
                if (JSDBQuery.GetEventsByBaseObject(aCntx, refJobSchedule, EventTypes.WAKEUP.ToString()).Count >= recurrencePattern.Range.NumberOfOccurrences)
                {
                    //This job is deactivated/not scheduled any further
                    return DateTime.MinValue;
                }
            }

            return tomorrow;
        }
        
        /// <summary>
        /// Reloads the job, computes its next run and writes NextRunTime on the job instance. It
        /// returns the computed value in every case, including when the value was not written. Pass
        /// startTransaction false when the caller already manages the in-memory transaction, as
        /// ResumeAllJobs does.
        /// </summary>
        public static DateTime UpdateNextRunTime(IAlfaContext aCntx, AlfaReference refJobSchedule, bool startTransaction = true)
        {
            var galdaTochedule = GetJobSchedule(aCntx, refJobSchedule);
            var nextRun = GetNextRunTime(aCntx, refJobSchedule, galdaTochedule.RecurrencePattern);
            //*****Validate it. Return here, do not update Next run time in this function*************
            if (nextRun == DateTime.MinValue)
            {
                // The occurrence limit was reached: the job is only logged as an error and
                // NextRunTime keeps its old value.
                var errorMsg = string.Format(ExtensionsTr.Tr(JSErrorMsg.MaxOccurence), refJobSchedule);
                errorMsg = CommonUtils.GetCurrentMethodName() + errorMsg.GetExceptionMessage(AlfaExtensions.CORE);

                FileHelper.WriteToLogHelper(errorMsg, LogSubjects.WebApplication, LogHelperType.Error);

                return nextRun;
            }

            // Fetches the DB time again because GetNextRunTime was given none. A value before the
            // current moment (such as the previous-day fallback for a past Once job) is only
            // logged at debug level and not stored.
            var dbTime = aCntx.GetDBTime();

            if (nextRun < dbTime)
            {
                FileHelper.WriteToLogHelper((CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ExtensionsTr.Tr(JSErrorMsg.InvalidSchedule), AlfaExtensions.CORE)).GetExceptionMessage(AlfaExtensions.CORE), LogSubjects.WebApplication, LogHelperType.Debug);
                return nextRun;
            }

            // The in-memory transaction is opened before the update and closed in finally, so it
            // is closed even when GetInstanceForUpdate or PutValue throws.
            if (startTransaction)
                CommonUtils.UpdateInMemoryTransaction(aCntx, true);
            try
            {
                aCntx.GetInstanceForUpdate(refJobSchedule).PutValue("NextRunTime", nextRun);
            }
            finally
            {
                if(startTransaction)
                    CommonUtils.UpdateInMemoryTransaction(aCntx, false);
            }
            return nextRun;
        }
        /// <summary>
        /// Method to update next run times in bulk using instanceswithout actually update in DB.
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="galdaTochedule"></param>
        /// <param name="aInst"></param>
        /// <returns></returns>
        public static DateTime UpdateNextRunTime(IAlfaContext aCntx, GaldaTochedule galdaTochedule, AlfaInstance aInst,DateTime dbTime)
        {
            // Batch form used by ShiftExecutionTime. It works on an already loaded GaldaTochedule
            // and an instance the caller fetched for update, and uses the caller's single DB time
            // for both the calculation and the comparison.
            var nextRun = GetNextRunTime(aCntx, galdaTochedule.REFSTR, galdaTochedule.RecurrencePattern,dbTime);
            //*****Validate it. Return here, do not update Next run time in this function*************
            if (nextRun == DateTime.MinValue)
            {
                var errorMsg = string.Format(ExtensionsTr.Tr(JSErrorMsg.MaxOccurence), galdaTochedule.REFSTR);
                errorMsg = CommonUtils.GetCurrentMethodName() + errorMsg.GetExceptionMessage(AlfaExtensions.CORE);
                FileHelper.WriteToLogHelper(errorMsg, LogSubjects.WebApplication, LogHelperType.Error);
                return nextRun;
            }
            if (nextRun < dbTime)
            {
                FileHelper.WriteToLogHelper((CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ExtensionsTr.Tr(JSErrorMsg.InvalidSchedule), AlfaExtensions.CORE)).GetExceptionMessage(AlfaExtensions.CORE), LogSubjects.WebApplication, LogHelperType.Debug);
                return nextRun;
            }
            // Writes only to the given instance and opens no transaction; saving it is left to the
            // transaction the caller started.
            aInst.PutValue("NextRunTime", nextRun);

            return nextRun;
        }


        /// <summary>
        /// Stores a run time that the caller has already computed, with no occurrence or past-time
        /// checks. It always opens and closes its own in-memory transaction around the update.
        /// </summary>
        public static DateTime UpdateNextRunTime(IAlfaContext aCntx, AlfaReference refJobSchedule, DateTime nextRun)
        {
           

            CommonUtils.UpdateInMemoryTransaction(aCntx, true);
            try
            {
                aCntx.GetInstanceForUpdate(refJobSchedule).PutValue("NextRunTime", nextRun);
            }
            finally
            {
                CommonUtils.UpdateInMemoryTransaction(aCntx, false);
            }
            return nextRun;
        }



        /// <summary>
        /// Reads a job instance into a GaldaTochedule and also computes its NextRunTime, which
        /// costs a WAKEUP event query per call. If the reference does not resolve, an empty
        /// GaldaTochedule is returned rather than null, so callers that need to tell the cases
        /// apart must check REFSTR.
        /// </summary>
        public static GaldaTochedule GetJobSchedule(IAlfaContext aCntx,
            AlfaReference refJobSchedule)
        {
            var galdaTochedule = new GaldaTochedule();
            var aJSInstance = aCntx.GetInstance(refJobSchedule);

            if (aJSInstance == null)
                return galdaTochedule;

            galdaTochedule.REFSTR = aJSInstance.Reference;
            galdaTochedule.Stereotype = aJSInstance.GetStrValue("Stereotype").Datum;
            galdaTochedule.Name = aJSInstance.GetStrValue("Name").Datum;
            galdaTochedule.FilePath = aJSInstance.GetStrValue("FilePath").Datum;
            galdaTochedule.FileLocationType = aJSInstance.GetStrValue("FileLocationType").Datum;
            galdaTochedule.Verbose = aJSInstance.GetBoolValue("Verbose").Datum;
            galdaTochedule.FileNameBase = aJSInstance.GetStrValue("FileNameBase").Datum;
            galdaTochedule.FileSuffix = aJSInstance.GetStrValue("FileSuffix").Datum;
            galdaTochedule.IDOC = aCntx.GetRefValue(aJSInstance.Reference, "IDOC");
            galdaTochedule.ADIF_SCHEME_NAME = aCntx.GetStrValue(aJSInstance.Reference, "ADIF_SCHEME_NAME");
            galdaTochedule.ResponsibleUser = aCntx.GetRefValue(aJSInstance.Reference, "ResponsibleUser");
            galdaTochedule.ExecutingUser = aCntx.GetRefValue(aJSInstance.Reference, "ExecutingUser");
            galdaTochedule.ExecutingUserProfile = aCntx.GetRefValue(aJSInstance.Reference, "ExecutingUserProfile");
            galdaTochedule.NotificationType = aCntx.GetStrValue(aJSInstance.Reference, "Notification").ParseEnum<NotificationType>();
            var waitTime = aCntx.GetIntValue(aJSInstance.Reference, "MaxWaitTime");
            // Negative wait and execution times are clamped to zero, e.g. a stored MaxWaitTime of
            // -5 becomes 0; zero or positive values pass through unchanged.
            waitTime = waitTime < 0 ? 0 : waitTime;
            galdaTochedule.MaxWaitTime = waitTime;
            var execTime = aCntx.GetIntValue(aJSInstance.Reference, "ExpectedExecutionTime");
            execTime = execTime < 0 ? 0 : execTime;
            galdaTochedule.ExpectedExecutionTime = execTime;
            galdaTochedule.Dependency = aCntx.GetRefArrayValue(aJSInstance.Reference, "Dependency");
            galdaTochedule.OnCompleteJobs = aCntx.GetRefArrayValue(aJSInstance.Reference, "OnCompleteJobs");
            galdaTochedule.Priority = aCntx.GetIntValue(aJSInstance.Reference, "Priority");
            // The integer priority is also turned into the TaskPriorityLevel enum that the event
            // templates use.
            galdaTochedule.TaskPriorityLevel = galdaTochedule.Priority.ParseEnum<TaskPriorityLevel>();
            galdaTochedule.IndirectlyTriggered = aCntx.GetBoolValue(aJSInstance.Reference, "IndirectlyTriggered");

            // Blank or whitespace JSON leaves RecurrencePattern null, which GetNextRunTime below
            // turns into default(DateTime).
            var recPatternJson = aJSInstance.GetStrValue("RecurrencePattern")?.Datum;
            if (!string.IsNullOrWhiteSpace(recPatternJson))
            {
                galdaTochedule.RecurrencePattern = JsonUtils.DeserializeObject<JSRecurrencePattern>(recPatternJson);
            }

            // As with the pattern, blank JSON leaves Arguments unset. GetJobScheduleUserArgs and
            // GetEventTemplates read Arguments.ArgumentType without a null check, so they need a
            // job that has arguments.
            var jobArgsJson = aJSInstance.GetStrValue("Arguments").Datum;
            if (!string.IsNullOrWhiteSpace(jobArgsJson))
            {
                var jobArgs = JsonUtils.DeserializeObject<JSArguments>(jobArgsJson);
                galdaTochedule.Arguments = jobArgs;
            }

            // The computed NextRunTime is kept on the object only; nothing is written back to the
            // instance here.
            galdaTochedule.NextRunTime = GetNextRunTime(aCntx, galdaTochedule.REFSTR, galdaTochedule.RecurrencePattern);

            // Reaching the occurrence limit is logged but the schedule is still returned to the
            // caller.
            if (galdaTochedule.NextRunTime == DateTime.MinValue)
            {
                //Error logging
                var errorMsg = string.Format(ExtensionsTr.Tr(JSErrorMsg.MaxOccurence), galdaTochedule.REFSTR);
                errorMsg = CommonUtils.GetCurrentMethodName() + errorMsg.GetExceptionMessage(AlfaExtensions.CORE);

                FileHelper.WriteToLogHelper(errorMsg, LogSubjects.WebApplication, LogHelperType.Error);
            }
            
            return galdaTochedule;
        }

        /// <summary>
        /// Looks the job up by name first. Unlike the reference overload, this one returns null
        /// when no job has that name.
        /// </summary>
        public static GaldaTochedule GetJobSchedule(IAlfaContext aCntx, string jobScheduleName)
        {
            var refJobSchedule = JSDBQuery.GetJobScheduleReference(aCntx, jobScheduleName);
            if (AlfaReference.IsNullOrEmpty(refJobSchedule))
                return null;

            return GetJobSchedule(aCntx, refJobSchedule);
        }

        /// <summary>
        /// Method to get all job schedule. Instances will have basic info like name, stereotype,Job config,NextRun, dependency,jobs on completion,arguments
        /// </summary>
        /// <param name="aCntx"></param>
        /// <returns></returns>
        public static List<GaldaTochedule> GelAllJobSchedule(IAlfaContext aCntx)
        {
            // Builds the list with GetJobScheduleBasic, so none of the returned schedules has
            // NextRunTime computed and no WAKEUP events are queried.
            var galdaTocheduleLst = new List<GaldaTochedule>();
            var galdaTochedulesDs = JSDBQuery.GetAllJobSchedules(aCntx);
            if (galdaTochedulesDs.Count>0)
            {
                for (int rowCnt = 0; rowCnt < galdaTochedulesDs.Count; rowCnt++)
                {
                    var aJobSchedule = galdaTochedulesDs[rowCnt].Reference;
                    var galdaTochedule = GetJobScheduleBasic(aCntx, aJobSchedule);
                    galdaTocheduleLst.Add(galdaTochedule);
                }
            }
            return galdaTocheduleLst;
        }


        /// <summary>
        /// Method to get job schedule basic info. Instances will have basic info like name, stereotype,Job config,NextRun, dependency,jobs on completion,arguments
        /// Method will get instans value from Model Source cache.
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="refJobSchedule"></param>
        /// <returns></returns>
        public static GaldaTochedule GetJobScheduleBasic(IAlfaContext aCntx,
        AlfaReference refJobSchedule)
        {
            // Same field mapping as GetJobSchedule, but the instance comes from aCntx.ModelSource
            // and no NextRunTime is computed. An unresolved reference again yields an empty object
            // with no REFSTR.
            var galdaTochedule = new GaldaTochedule();
            var aJSInstance = aCntx.ModelSource.GetInstance(refJobSchedule);

            if (aJSInstance == null)
                return galdaTochedule;

            galdaTochedule.REFSTR = aJSInstance.Reference;
            galdaTochedule.Stereotype = aJSInstance.GetStrValue("Stereotype").Datum;
            galdaTochedule.Name = aJSInstance.GetStrValue("Name").Datum;
            galdaTochedule.FilePath = aJSInstance.GetStrValue("FilePath").Datum;
            galdaTochedule.FileLocationType = aJSInstance.GetStrValue("FileLocationType").Datum;
            galdaTochedule.Verbose = aJSInstance.GetBoolValue("Verbose").Datum;
            galdaTochedule.FileNameBase = aJSInstance.GetStrValue("FileNameBase").Datum;
            galdaTochedule.FileSuffix = aJSInstance.GetStrValue("FileSuffix").Datum;
            galdaTochedule.IDOC = aCntx.GetRefValue(aJSInstance.Reference, "IDOC");
            galdaTochedule.ADIF_SCHEME_NAME = aCntx.GetStrValue(aJSInstance.Reference, "ADIF_SCHEME_NAME");
            galdaTochedule.ResponsibleUser = aCntx.GetRefValue(aJSInstance.Reference, "ResponsibleUser");
            galdaTochedule.ExecutingUser = aCntx.GetRefValue(aJSInstance.Reference, "ExecutingUser");
            galdaTochedule.ExecutingUserProfile = aCntx.GetRefValue(aJSInstance.Reference, "ExecutingUserProfile");
            galdaTochedule.NotificationType = aCntx.GetStrValue(aJSInstance.Reference, "Notification").ParseEnum<NotificationType>();
            var waitTime = aCntx.GetIntValue(aJSInstance.Reference, "MaxWaitTime");
            waitTime = waitTime < 0 ? 0 : waitTime;
            galdaTochedule.MaxWaitTime = waitTime;
            var execTime = aCntx.GetIntValue(aJSInstance.Reference, "ExpectedExecutionTime");
            execTime = execTime < 0 ? 0 : execTime;
            galdaTochedule.ExpectedExecutionTime = execTime;
            galdaTochedule.Dependency = aCntx.GetRefArrayValue(aJSInstance.Reference, "Dependency");
            galdaTochedule.OnCompleteJobs = aCntx.GetRefArrayValue(aJSInstance.Reference, "OnCompleteJobs");
            galdaTochedule.Priority = aCntx.GetIntValue(aJSInstance.Reference, "Priority");
            galdaTochedule.TaskPriorityLevel = galdaTochedule.Priority.ParseEnum<TaskPriorityLevel>();
            galdaTochedule.IndirectlyTriggered = aCntx.GetBoolValue(aJSInstance.Reference, "IndirectlyTriggered");

            var recPatternJson = aJSInstance.GetStrValue("RecurrencePattern")?.Datum;
            if (!string.IsNullOrWhiteSpace(recPatternJson))
            {
                galdaTochedule.RecurrencePattern = JsonUtils.DeserializeObject<JSRecurrencePattern>(recPatternJson);
            }

            var jobArgsJson = aJSInstance.GetStrValue("Arguments").Datum;
            if (!string.IsNullOrWhiteSpace(jobArgsJson))
            {
                var jobArgs = JsonUtils.DeserializeObject<JSArguments>(jobArgsJson);
                galdaTochedule.Arguments = jobArgs;
            }
            return galdaTochedule;
        }


        /// <summary>
        /// The wake-up event carries only the job reference, under the key JobSchedule.
        /// </summary>
        public static Dictionary<string, string> GetWakeUpArgs(IAlfaContext aCntx, AlfaReference refJobSchedule)
        {
            return new Dictionary<string, string>
            {
                {"JobSchedule", refJobSchedule.ToString()}
            };
        }

        /// <summary>
        /// Builds the argument dictionary handed to a job's event. JobSchedule is always present,
        /// and the rest depends on the argument type. Dictionary.Add throws on a duplicate key, so
        /// a scheme parameter named JobSchedule, or the same name twice, raises an exception.
        /// Argument types not listed below, such as RescanColorRules, get only the JobSchedule
        /// entry.
        /// </summary>
        public static Dictionary<string, string> GetJobScheduleUserArgs(IAlfaContext aCntx, GaldaTochedule jobSchedule)
        {
            var userArgs = new Dictionary<string, string>();
            userArgs.Add("JobSchedule", jobSchedule.REFSTR.ToString());

            switch (jobSchedule.Arguments.ArgumentType)
            {
                case ArgumentTypes.ADIFImport:
                case ArgumentTypes.ADIFExport:
                    if (jobSchedule.Arguments.SchemeParameters != null)
                    {
                        foreach (var param in jobSchedule.Arguments.SchemeParameters)
                        {
                            // For ADIF import and export, boolean values are turned into flags,
                            // compared without regard to case: "true" or "TRUE" becomes "1",
                            // "False" becomes "0", and any other value is passed through as it is.
                            if (param.Value.Equals("False", StringComparison.OrdinalIgnoreCase))
                            {
                                userArgs.Add(param.Name, "0");
                            }
                            else if(param.Value.Equals("True", StringComparison.OrdinalIgnoreCase))
                            {
                                userArgs.Add(param.Name, "1");
                            }
                            else
                            {
                                userArgs.Add(param.Name, param.Value);
                            }
                        }
                    }
                    break;
                case ArgumentTypes.RescanIndicators:
                case ArgumentTypes.FullTextSearchUtil:
                case ArgumentTypes.ClearADIFSessionContent:
                case ArgumentTypes.AlfaWorkflow:
                case ArgumentTypes.EvleVia:
                    if (jobSchedule.Arguments.SchemeParameters != null)
                    {
                        foreach (var param in jobSchedule.Arguments.SchemeParameters)
                        {
                            userArgs.Add(param.Name, param.Value);
                        }
                    }
                    break;
                // Publication jobs pass a fixed set of named parameters, looked up with
                // case-sensitive Equals, and drop any other scheme parameters.
                case ArgumentTypes.Publication:
                    if (jobSchedule.Arguments.SchemeParameters != null)
                    {
                        // @PublicationName is the only required parameter; without it the whole
                        // argument build fails with an exception.
                        var modelDefParam = jobSchedule.Arguments.SchemeParameters.FirstOrDefault(s => s.Name.Equals("@PublicationName"));

                        if(modelDefParam == null)
                            throw new Exception(ExtensionsTr.Translate("Provide valid publication name.", false));

                        userArgs.Add("@PublicationName",modelDefParam.Value);

                        var reportParam = jobSchedule.Arguments.SchemeParameters.FirstOrDefault(s => s.Name.Equals("@Report"));

                        if (reportParam != null)
                        {
                            // The stored @Report value is a reference string; the event receives
                            // that report's NAME instead, and the same is done for
                            // @AttachToObjectsReport below.
                            var reportRef = new AlfaReference(reportParam.Value);
                            var rptName = aCntx.GetStrValue(reportRef, "NAME");
                            userArgs.Add("@Report", rptName);
                        }
                        
                        var baseObjectParam = jobSchedule.Arguments.SchemeParameters.FirstOrDefault(s => s.Name.Equals("@BaseObject"));
                        if (baseObjectParam != null)
                        {
                            userArgs.Add("@BaseObject", baseObjectParam.Value);
                        }

                        var attachToObjReportParam = jobSchedule.Arguments.SchemeParameters.FirstOrDefault(s => s.Name.Equals("@AttachToObjectsReport"));
                        if (attachToObjReportParam != null)
                        {
                            var reportRef = new AlfaReference(attachToObjReportParam.Value);
                            var rptName = aCntx.GetStrValue(reportRef, "NAME");
                            userArgs.Add("@AttachToObjectsReport", rptName);
                        }

                        var docCategoryParam= jobSchedule.Arguments.SchemeParameters.FirstOrDefault(s => s.Name.Equals("@DocCategoryForAttachment"));
                        if (docCategoryParam != null)
                        {
                            userArgs.Add("@DocCategoryForAttachment", docCategoryParam.Value);
                        }

                        // When an IDOC location is set, its document-manager path is passed as
                        // @IdocFolder.
                        if (!AlfaReference.IsNullOrEmpty(jobSchedule.IDOC) )
                        {
                            var idocpath = aCntx.ModelSource.DocManager.GetNodeInfoFromRef(jobSchedule.IDOC).Path;
                            userArgs.Add("@IdocFolder", idocpath);
                        }

                        // The suffix setting drives both @ConcatenateDate and the file name.
                        // "None" gives false, "Date Time" gives true and leaves the date to the
                        // publication, and "GUID" appends a new GUID here and gives false. Any
                        // other suffix value adds no @ConcatenateDate at all.
                        var suffixString = string.Empty;
                        if (jobSchedule.FileSuffix == "None")
                        {
                            userArgs.Add("@ConcatenateDate","false");
                        }
                        else if (jobSchedule.FileSuffix == "Date Time")
                        {
                            userArgs.Add("@ConcatenateDate","true");
                        }
                        else if (jobSchedule.FileSuffix == "GUID")
                        {
                            suffixString = AlfaGuid.New();
                            userArgs.Add("@ConcatenateDate","false");
                        }

                        // For example, FileNameBase "Monthly" with suffix GUID gives "Monthly"
                        // followed by a fresh GUID. An empty base with no GUID leaves the name
                        // blank, and then @PublicationFileName is omitted.
                        var outputfile = jobSchedule.FileNameBase + suffixString;
                        if (!string.IsNullOrWhiteSpace(outputfile))
                        {
                            userArgs.Add("@PublicationFileName", outputfile);
                        }


                    }
                    break;
            }
            return userArgs;
        }

        /// <summary>
        /// Returns the event template for the job's argument type. ADIF import and export get their
        /// own file settings, AlfaWorkflow gets ParseUserArgs, and every other type, listed or not,
        /// gets the plain import template.
        /// </summary>
        public static object GetEventTemplates(IAlfaContext aCntx, GaldaTochedule jobSchedule)
        {
            switch (jobSchedule.Arguments.ArgumentType)
            {
                case ArgumentTypes.ADIFImport:
                    var eventTemplate = GetImportEventTemplate(aCntx, jobSchedule);
                    // GetFilePath sets jobSchedule.DeleteFile as a side effect, so it must run
                    // before DeleteFile is copied onto the template on the next line.
                    var path = GetFilePath(aCntx, jobSchedule);
                    eventTemplate.DeleteImportFile = jobSchedule.DeleteFile;
                    eventTemplate.FileName = path;
                    return eventTemplate;
                case ArgumentTypes.ADIFExport:
                    var exEventTemplate = GetExportEventTemplate(aCntx, jobSchedule);
                    // Export output goes to the IDOC folder when one is set, otherwise FolderPath
                    // stays empty.
                    var folderPath = string.Empty;
                    if (!AlfaReference.IsNullOrEmpty(jobSchedule.IDOC))
                    {
                        folderPath = aCntx.ModelSource.DocManager.GetNodeInfoFromRef(jobSchedule.IDOC).Path;
                    }
                    exEventTemplate.FolderPath = folderPath;
                    var fileName = string.Empty;
                    // The Date Time suffix uses the web server's local clock in yyyyMMddTHHmmss
                    // form (15 characters), not the DB time used for scheduling.
                    if (jobSchedule.FileSuffix == "Date Time")
                    {
                        fileName = DateTime.Now.ToString("yyyyMMddTHHmmss");
                    }
                    else if (jobSchedule.FileSuffix == "GUID")
                    {
                        fileName = AlfaGuid.New();
                    }
                    // The name is base plus suffix, falling back to the ADIF scheme name when both
                    // are blank, and always ends in .zip. For example, base "Exp" with suffix None
                    // gives "Exp.zip", while an empty base with suffix None and scheme "Orders"
                    // gives "Orders.zip".
                    fileName = jobSchedule.FileNameBase + fileName;
                    if (string.IsNullOrWhiteSpace(fileName))
                        fileName = jobSchedule.ADIF_SCHEME_NAME;
                    fileName = fileName + ".zip";
                    exEventTemplate.FileName = fileName;
                    return exEventTemplate;
                case ArgumentTypes.RescanIndicators:
                    return GetImportEventTemplate(aCntx, jobSchedule);
                case ArgumentTypes.RescanColorRules:
                    return GetImportEventTemplate(aCntx, jobSchedule);
                case ArgumentTypes.FullTextSearchUtil:
                    return GetImportEventTemplate(aCntx, jobSchedule);
                case ArgumentTypes.ClearADIFSessionContent:
                    return GetImportEventTemplate(aCntx, jobSchedule);
                // Workflow jobs are built like import jobs but set ParseUserArgs on the template.
                case ArgumentTypes.AlfaWorkflow:
                    var wfET = GetImportEventTemplate(aCntx, jobSchedule);
                    wfET.ParseUserArgs = true;
                    return wfET;
                case ArgumentTypes.EvleVia:
                    return GetImportEventTemplate(aCntx, jobSchedule);
                case ArgumentTypes.Publication:
                    return GetImportEventTemplate(aCntx, jobSchedule);
                default:
                    return GetImportEventTemplate(aCntx, jobSchedule);
            }
        }

        /// <summary>
        /// Resolves the import file for the job's FileLocationType and returns its document-manager
        /// path, or an empty string when nothing can be found. It also sets jobSchedule.DeleteFile,
        /// which GetEventTemplates later copies to the template. Any location type other than the
        /// four handled ones returns an empty string without validation.
        /// </summary>
        public static string GetFilePath(IAlfaContext aCntx, GaldaTochedule jobSchedule)
        {
            var aDocMan = new AlfaDocMan(aCntx.ModelSource);
            var filePath = string.Empty;
            
            switch (jobSchedule.FileLocationType)
            {
                // An IDOC file is used where it already is. An empty reference yields an empty
                // path, while a reference that no longer resolves throws.
                case "IDOC File":
                    if (AlfaReference.IsNullOrEmpty(jobSchedule.IDOC))
                        return filePath;

                    if (aCntx.GetInstance(jobSchedule.IDOC) == null)
                        throw new Exception(ExtensionsTr.Tr(JSErrorMsg.InvalidIdocFile));

                    filePath = aDocMan.GetNodeInfoFromRef(jobSchedule.IDOC).Path;
                    // Files already in the IDOC store are never flagged for deletion; only
                    // uploaded copies from the file system are.
                    jobSchedule.DeleteFile = false;
                    break;

                case "IDOC Folder":

                    if (AlfaReference.IsNullOrEmpty(jobSchedule.IDOC))
                        return filePath;

                    if (aCntx.GetInstance(jobSchedule.IDOC) == null)
                        throw new Exception(ExtensionsTr.Tr(JSErrorMsg.InvalidIdocFolder));

                    // For an IDOC folder the document with the latest ChangeDate is picked.
                    // Because the comparison is strict, the first of several documents with the
                    // same ChangeDate wins. An empty folder yields an empty path.
                    var docNodeInfo = aDocMan.GetNodeInfoFromRef(jobSchedule.IDOC);
                    var idocArray = aDocMan.ReadDocuments(docNodeInfo);
                    if (idocArray == null || idocArray.Count==0)
                        return filePath;

                      var fileNodeInfo = idocArray[0];
                        var onChnageDate = idocArray[0].ChangeDate;
                    foreach (DocNodeInfo temp in idocArray)
                    {
                        if (temp.ChangeDate > onChnageDate)
                        {
                            onChnageDate = temp.ChangeDate;
                            fileNodeInfo = temp;
                        }
                    }
                    filePath = fileNodeInfo.Path;
                    jobSchedule.DeleteFile = false;
                    break;

                // A file-system file is first copied into the IDOC store under a new name, and it
                // is the path of that copy that is returned.
                case "System File":
                    if (string.IsNullOrWhiteSpace(jobSchedule.FilePath))
                        return filePath;

                    var tempRef = UploadIntoIDOCTemp(aCntx, jobSchedule.FilePath);
                    filePath = aDocMan.GetNodeInfoFromRef(tempRef).Path;
                    // Only the uploaded copy is flagged for deletion; the source file on disk is
                    // not touched by this method.
                    jobSchedule.DeleteFile = true;
                    break;

                case "System Folder":
                    if (string.IsNullOrWhiteSpace(jobSchedule.FilePath))
                        return filePath;

                    // For a file-system folder the file with the newest LastWriteTime is uploaded.
                    // DirectoryInfo.GetFiles throws if the folder does not exist, and an empty
                    // folder yields an empty path.
                    var directory = new DirectoryInfo(jobSchedule.FilePath);
                    var sysFile = directory.GetFiles()?.OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
                    if (sysFile == null)
                        return filePath;

                    tempRef = UploadIntoIDOCTemp(aCntx, sysFile.FullName);
                    filePath = aDocMan.GetNodeInfoFromRef(tempRef).Path;
                    jobSchedule.DeleteFile = true;
                    break;
            }

            // Only a found path is checked, so the empty-path returns above never reach the
            // extension check.
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                ValidateFile(aCntx, filePath);
            }
            return filePath;
        }

        /// <summary>
        /// Copies a file-system file into the IDOC store under a fresh GUID that keeps the original
        /// extension, e.g. report.csv becomes "&lt;guid&gt;.csv", so repeated uploads of the same
        /// file get distinct names.
        /// </summary>
        public static AlfaReference UploadIntoIDOCTemp(IAlfaContext aCntx, string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            var fileName = AlfaGuid.New() + fileInfo.Extension;

            return JSDocManager.UploadIntoIdoc(aCntx, filePath, fileName);
        }

        /// <summary>
        /// Cancels every pending event whose base object is refObj and, for each of them, the
        /// pending events based on that event. It goes only those two levels deep. A message is
        /// written to MESSAGE only when it is not blank.
        /// </summary>
        public static void CancelAllSchedule(IAlfaContext aCntx, AlfaReference refObj, string message = null)
        {
            var events = JSDBQuery.GetPendingEventsByBaseObject(aCntx, refObj);
            if (events.Count == 0)
            {
                return;
            }

            for (int rowCount = 0; rowCount < events.Count; rowCount++)
            {
                var eventRef = events.Rows[rowCount].Reference;
                var eventInstance = aCntx.GetInstanceForUpdate(eventRef);
                eventInstance.PutValue("STATE", EventStates.CANCELED);
                if(!string.IsNullOrWhiteSpace(message))
                    eventInstance.PutValue("MESSAGE", message);

                // Each canceled event may itself be the base of further pending events; those are
                // canceled too, but their own dependents are not visited.
                var dependentEvents = JSDBQuery.GetPendingEventsByBaseObject(aCntx, eventRef);
                if(dependentEvents.Count==0)
                    continue;

                for (int rowCntr = 0; rowCntr < dependentEvents.Count; rowCntr++)
                {
                    var dependEventRef = dependentEvents.Rows[rowCntr].Reference;
                    var dependEventInstance = aCntx.GetInstanceForUpdate(dependEventRef);
                    dependEventInstance.PutValue("STATE", EventStates.CANCELED);
                    if (!string.IsNullOrWhiteSpace(message))
                        dependEventInstance.PutValue("MESSAGE", message);
                }
            }
        }

        /// <summary>
        /// Cancels the event itself first, then everything pending that is based on it through
        /// CancelAllSchedule.
        /// </summary>
        public static void CancelEvent(IAlfaContext aCntx, AlfaReference refEvent)
        {
            aCntx.GetInstanceForUpdate(refEvent).PutValue("STATE", EventStates.CANCELED);

            CancelAllSchedule(aCntx, refEvent);
        }

        /// <summary>
        /// Only the event itself goes back to PENDING; dependents canceled by CancelEvent stay
        /// canceled.
        /// </summary>
        public static void UnCancelEvent(IAlfaContext aCntx, AlfaReference refEvent)
        {
            aCntx.GetInstanceForUpdate(refEvent).PutValue("STATE", EventStates.PENDING);
        }

        /// <summary>
        /// Throws when the file's extension is not in the model's allowed download list; the
        /// message names the extension.
        /// </summary>
        public static void ValidateFile(IAlfaContext aCntx, string filePath)
        {
            string fileName = Path.GetFileName(filePath);
            var fileExtensionList = DownloadManager.GetFileExtensionList(aCntx.ModelSource);
            if (!fileExtensionList.IsExtensionAllowed(fileName))
            {
                throw new Exception(string.Format(ExtensionsTr.Tr(JSErrorMsg.InvalidFileFormat), Path.GetExtension(filePath)));
            }
        }

        /// <summary>
        /// Copies saved parameter values into the grid row whose ParameterName matches, writing the
        /// fifth column (index 4). Saved parameters with no matching row are skipped, and nothing
        /// happens when the job has no arguments.
        /// </summary>
        public static void FillSchemeParameters(AlfaDataSet ds, GaldaTochedule jobSchedule)
        {
            if (jobSchedule.Arguments == null || jobSchedule.Arguments.SchemeParameters == null) return;

            foreach (var param in jobSchedule.Arguments.SchemeParameters)
            {
                var row = ds.FindRowByValue("ParameterName", param.Name);
                if (row == null) continue;

                row.Values[4].Set(param.Value);
            }
        }

        /// <summary>
        /// Turns the parameter grid back into SchemeParameter objects. A null grid gives an empty
        /// list.
        /// </summary>
        public static List<SchemeParameter> ReadSchemeParameters(AlfaDataSet dsParams)
        {
            var schemeParams = new List<SchemeParameter>();

            if (dsParams != null)
            {
                for (var rowCount = 0; rowCount < dsParams.Count; rowCount++)
                {
                    var schemeParam = new SchemeParameter();
                    schemeParam.Name = dsParams.GetString(rowCount, "ParameterName");
                    schemeParam.TypeString = dsParams.GetString(rowCount, "ParameterType");
                    // ParameterType must be an AlfaValueType name, otherwise Enum.Parse throws and
                    // the whole read fails.
                    schemeParam.Type = (AlfaValueType)Enum.Parse(typeof(AlfaValueType),
                        dsParams.GetString(rowCount, "ParameterType"));
                    schemeParam.DefaultValue = dsParams.GetString(rowCount, "ParameterDefaultValue");
                    schemeParam.Value = dsParams.GetString(rowCount, "ParameterValue");
                    var mandatory = dsParams.GetBool(rowCount, "Mandatory");
                    // A mandatory row with a blank value stops the read with an error naming the
                    // parameter.
                    if (mandatory && string.IsNullOrWhiteSpace(schemeParam.Value))
                        throw new Exception(string.Format(ExtensionsTr.Tr(JSErrorMsg.Mandatory), schemeParam.Name));

                    schemeParams.Add(schemeParam);
                }
            }

            return schemeParams;
        }

        public static List<SchemeParameter> ReadWorkflowParameters(AlfaDataSet dsParams)
        {
            #region Intialize data containers and output varaibles
            var paramValues = new Dictionary<string, List<string>>();
            paramValues.Add("@Auto", new List<string>());
            paramValues.Add("@Check", new List<string>());
            paramValues.Add("@DeleteFinished", new List<string>());
            paramValues.Add("@StepClosure", new List<string>());
            paramValues.Add("@RescanResponsibility", new List<string>());
            paramValues.Add("@RescanResponsibilityMode", new List<string>());

            
            #endregion
            
            for (var rowCount = 0; rowCount < dsParams.Count; rowCount++)
            {
                // Every row must have a Type; a blank one throws with the row's workflow template
                // in the message.
                var type = dsParams.GetString(rowCount, "Type", false);
                if (string.IsNullOrWhiteSpace(type))
                {
                    throw new Exception(string.Format(ExtensionsTr.Tr(JSErrorMsg.NoWorkflowJobType), dsParams.GetString(rowCount, "WorkflowTemplate")));
                }

                // Type names not listed here are ignored without error.
                switch (type)
                {
                    case "Auto":
                        paramValues["@Auto"].Add(dsParams.GetString(rowCount, "WorkflowTemplate", false));
                        break;
                    case "Check":
                        paramValues["@Check"].Add(dsParams.GetString(rowCount, "WorkflowTemplate", false));
                        break;
                    case "DeleteFinished":
                        paramValues["@DeleteFinished"].Add(dsParams.GetString(rowCount, "WorkflowTemplate", false));
                        break;
                    case "StepClosure":
                        paramValues["@StepClosure"].Add(dsParams.GetString(rowCount, "WorkflowTemplate", false));
                        break;
                    case "RescanResponsibility":
                        paramValues["@RescanResponsibility"].Add(dsParams.GetString(rowCount, "WorkflowTemplate", false));
                        // RescanResponsibility rows also record their rescan mode in a list that
                        // runs parallel to the template list.
                        paramValues["@RescanResponsibilityMode"].Add(dsParams.GetString(rowCount, "RescanMode", false));
                        break;
                }
            }

            // Repeated modes are reduced to one each, e.g. modes Full, Full, Partial become
            // "Full,Partial", while the template list keeps its duplicates.
            if (paramValues["@RescanResponsibilityMode"].Count > 0)
                paramValues["@RescanResponsibilityMode"] = paramValues["@RescanResponsibilityMode"].Distinct().ToList();
            #region Create List of SchemeParameter
            var scheParameters = new List<SchemeParameter>();
            foreach (string key in paramValues.Keys)
            {
                if (paramValues[key].Count == 0)
                    continue;
                // Every generated parameter is typed as String, whatever the row contained.
                var aScheParameter = new SchemeParameter() 
                { 
                    Name = key,
                    TypeString = AlfaValueType.String.ToString(),
                    Type = AlfaValueType.String,
                    Value = $"{string.Join(",", paramValues[key])}",
                };
                scheParameters.Add(aScheParameter);
            }
            #endregion
            return scheParameters;
        }

        public static void FillSchedule(IAlfaView aView, JSRecurrencePattern recurrencePattern)
        {
            if (recurrencePattern == null)
            {
                return;
            }
            
            ((AlfaControl)aView.FindControl("tpStartTime")).Data = recurrencePattern.StartTime;
            // Range is written before recurrence; SetRecurrence may then enable or show controls
            // for the chosen type.
            SetRange(aView, recurrencePattern.Range);
            SetRecurrence(aView, recurrencePattern.Recurrence);
        }

        //*************UI Actions for Sechduler*************//
        public static void ShowDailyControls(IAlfaView aView, bool visibility)
        {
            // Unlike ShowHourlyControls, this and the other Show methods cast each control
            // directly, so a control name missing from the view throws.
            foreach (var ctrlName in JSControlNames.DailyControls)
            {
                ((AlfaControl) aView.FindControl(ctrlName)).Visible = visibility;
            }
        }

        /// <summary>
        /// The only control loop here that skips controls the view does not contain.
        /// </summary>
        public static void ShowHourlyControls(IAlfaView aView, bool visibility)
        {
            //Enable JSControlNames.HourlyControls
            foreach (var ctrlName in JSControlNames.HourlyControls)
            {
                var ctrl = (AlfaControl)aView.FindControl(ctrlName);
                if (ctrl != null)
                    ctrl.Visible = visibility;
            }
        }

        /// <summary>
        /// Sets Enabled, not Visible, on every schedule control.
        /// </summary>
        public static void HideScheduleControls(IAlfaView aView, bool visibility)
        {
            foreach (var ctrlName in JSControlNames.AllScheduleControls)
            {
                ((AlfaControl)aView.FindControl(ctrlName)).Enabled = visibility;
            }
        }

        public static void ShowWeeklyControls(IAlfaView aView, bool visibility)
        {
            foreach (var ctrlName in JSControlNames.WeeklyControls)
            {
                ((AlfaControl)aView.FindControl(ctrlName)).Visible = visibility;
            }
        }

        public static void ShowMonthlyControls(IAlfaView aView, bool visibility)
        {
            foreach (var ctrlName in JSControlNames.MonthlyControls)
            {
                ((AlfaControl)aView.FindControl(ctrlName)).Visible = visibility;
            }
        }

        /// <summary>
        /// The monthly date and weekday methods switch Enabled, so the unused monthly option stays
        /// visible but greyed out.
        /// </summary>
        public static void ShowMonthlyDateControls(IAlfaView aView, bool visibility)
        {
            foreach (var ctrlName in JSControlNames.MonthlyTypeDateControls)
            {
                ((AlfaControl)aView.FindControl(ctrlName)).Enabled = visibility;
            }
        }

        public static void ShowMonthlyWeekDayControls(IAlfaView aView, bool visibility)
        {
            foreach (var ctrlName in JSControlNames.MonthlyTypeWeekDayControls)
            {
                ((AlfaControl)aView.FindControl(ctrlName)).Enabled = visibility;
            }
        }

        /// <summary>
        /// Enables or disables the range controls (start and end settings); InitializeOnEdit
        /// disables them for one-time jobs.
        /// </summary>
        public static void ShowRangeControls(IAlfaView aView, bool visibility)
        {
            foreach (var ctrlName in JSControlNames.RangeControls)
            {
                ((AlfaControl)aView.FindControl(ctrlName)).Enabled = visibility;
            }
        }

        /// <summary>
        /// Reads the form into a JSRecurrence for the chosen type and throws a translated error
        /// when a required field is blank. int.Parse and Enum.Parse also throw on values that are
        /// not blank but cannot be parsed. A type not handled here returns an empty JSRecurrence.
        /// </summary>
        public static JSRecurrence GetRecurrence(IAlfaView aView, RecurrenceGenerator.RecurrenceType rType)
        {
            var recurr = new JSRecurrence();

            switch (rType)
            {
                case RecurrenceGenerator.RecurrenceType.Hourly:
                    var hourlyControl = (AlfaControl) aView.FindControl("cbHourly");
                    // The hourly interval comes from the cbHourly control, where SetRecurrence
                    // also writes it.
                    if (string.IsNullOrWhiteSpace(hourlyControl.Data))
                    {
                        throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoHourInterval));
                    }

                    recurr.Type = RecurrenceGenerator.RecurrenceType.Hourly;
                    recurr.TypeString = RecurrenceGenerator.RecurrenceType.Hourly.ToString();
                    recurr.Interval = int.Parse(hourlyControl.Data);

                    break;
                case RecurrenceGenerator.RecurrenceType.Daily:
                    var eDailyIntervalControl = (AlfaControl) aView.FindControl("eDailyInterval");
                    if (string.IsNullOrWhiteSpace(eDailyIntervalControl.Data))
                    {
                        throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoDayInterval));
                    }

                    recurr.Type = RecurrenceGenerator.RecurrenceType.Daily;
                    recurr.TypeString = RecurrenceGenerator.RecurrenceType.Daily.ToString();
                    recurr.Interval = int.Parse(eDailyIntervalControl.Data);

                    break;
                case RecurrenceGenerator.RecurrenceType.Weekly:
                    var selectedDays = new RecurrenceGenerator.SelectedDayOfWeekValues();
                    var eWeekIntervalControl = (AlfaControl) aView.FindControl("eWeekInterval");
                    // isSelected starts false and becomes true as a side effect of the conditional
                    // expressions below whenever at least one weekday is checked.
                    var isSelected = false;
                    if (string.IsNullOrWhiteSpace(eWeekIntervalControl.Data))
                    {
                        throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoWeekInterval));
                    }

                    recurr.Type = RecurrenceGenerator.RecurrenceType.Weekly;
                    recurr.TypeString = RecurrenceGenerator.RecurrenceType.Weekly.ToString();
                    recurr.Interval = int.Parse(eWeekIntervalControl.Data);

                    //*****Days********//
                    var cbFridayControl = (AlfaControl) aView.FindControl("cbWeekFriday");
                    var cbMondayControl = (AlfaControl) aView.FindControl("cbWeekMonday");
                    var cbSaturdayControl = (AlfaControl) aView.FindControl("cbWeekSaturday");
                    var cbSundayControl = (AlfaControl) aView.FindControl("cbWeekSunday");
                    var cbThursdayControl = (AlfaControl) aView.FindControl("cbWeekThursday");
                    var cbTuesdayControl = (AlfaControl) aView.FindControl("cbWeekTuesday");
                    var cbWednessdayControl = (AlfaControl) aView.FindControl("cbWeekWednesday");
                    // Each checkbox's Data must parse as a bool. A checked day sets both the day
                    // flag and isSelected, and an unchecked day leaves isSelected as it was.
                    selectedDays.Friday = bool.Parse(cbFridayControl.Data) ? isSelected = true : false;
                    selectedDays.Monday = bool.Parse(cbMondayControl.Data) ? isSelected = true : false;
                    selectedDays.Saturday = bool.Parse(cbSaturdayControl.Data) ? isSelected = true : false;
                    selectedDays.Sunday = bool.Parse(cbSundayControl.Data) ? isSelected = true : false;
                    selectedDays.Thursday = bool.Parse(cbThursdayControl.Data) ? isSelected = true : false;
                    selectedDays.Tuesday = bool.Parse(cbTuesdayControl.Data) ? isSelected = true : false;
                    selectedDays.Wednesday = bool.Parse(cbWednessdayControl.Data) ? isSelected = true : false;
                    recurr.DaysOfWeek = selectedDays;

                    // A weekly pattern with no day checked is rejected.
                    if (!isSelected)
                        throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoWeekDay));

                    break;
                case RecurrenceGenerator.RecurrenceType.Monthly:
                    recurr.Type = RecurrenceGenerator.RecurrenceType.Monthly;
                    recurr.TypeString = RecurrenceGenerator.RecurrenceType.Monthly.ToString();

                    // The radio group's value decides between the absolute and relative monthly
                    // forms; anything else ends in the NoMonthOption error below.
                    var rbMonthTypeControl = (AlfaControl) aView.FindControl("rbgMonthType");

                    //Absolute: Means Default date,eg: 29th day
                    if (rbMonthTypeControl.Data.Equals(MonthType.Date, StringComparison.OrdinalIgnoreCase))
                    {
                        // Absolute monthly needs a day number and a month interval, e.g. day 29
                        // every 2 months.
                        recurr.PatternType = RecurrenceGenerator.PatternType.Absolute;
                        recurr.PatternTypeString = RecurrenceGenerator.PatternType.Absolute.ToString();

                        var eAMonthDayControl = (AlfaControl) aView.FindControl("eAMonthDay");
                        if (string.IsNullOrWhiteSpace(eAMonthDayControl.Data))
                        {
                            throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoMonthDay));
                        }
                        recurr.DayOfMonth = int.Parse(eAMonthDayControl.Data);

                        var eAMonthIntControl = (AlfaControl) aView.FindControl("eAMonthInterval");
                        if (string.IsNullOrWhiteSpace(eAMonthIntControl.Data))
                        {
                            throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoMonthInterval));
                        }
                        recurr.Interval = int.Parse(eAMonthIntControl.Data);
                    }
                    //Relative: eg:3 weeks Sunday
                    else if (rbMonthTypeControl.Data.Equals(MonthType.WeekDay, StringComparison.OrdinalIgnoreCase))
                    {
                        // Relative monthly needs a position from MonthlySpecificDatePartOne, a
                        // weekday from MonthlySpecificDatePartTwo and a month interval, e.g. the
                        // second Monday every month.
                        recurr.PatternType = RecurrenceGenerator.PatternType.Relative;

                        var cbMonthIndexControl = (AlfaControl) aView.FindControl("cbRMonthIndex");

                        if (string.IsNullOrWhiteSpace(cbMonthIndexControl.Data))
                        {
                            throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoMonthIndex));
                        }

                        // The combo value must match an enum member name exactly, or Enum.Parse
                        // throws.
                        var index = (RecurrenceGenerator.MonthlySpecificDatePartOne) Enum.Parse(
                            typeof(RecurrenceGenerator.MonthlySpecificDatePartOne),
                            cbMonthIndexControl.Data);
                        recurr.Index = index;
                        recurr.IndexString = index.ToString();

                        var cbMonthWeekControl = (AlfaControl) aView.FindControl("cbRMonthDaysOfWeek");
                        if (string.IsNullOrWhiteSpace(cbMonthWeekControl.Data))
                        {
                            throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoMonthDayOfWeek));
                        }

                        var daysOfWeek =
                            (RecurrenceGenerator.MonthlySpecificDatePartTwo) Enum.Parse(
                                typeof(RecurrenceGenerator.MonthlySpecificDatePartTwo),
                                cbMonthWeekControl.Data);
                        recurr.DayOfWeek = daysOfWeek;
                        recurr.DayOfWeekString = daysOfWeek.ToString();

                        var eRMonthIntControl = (AlfaControl) aView.FindControl("eRMonthInterval");
                        if (string.IsNullOrWhiteSpace(eRMonthIntControl.Data))
                        {
                            throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoMonthInterval));
                        }
                        recurr.Interval = int.Parse(eRMonthIntControl.Data);
                    }
                    else
                    {
                        throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoMonthOption));
                    }
                    break;
                // A one-time job needs nothing beyond its type; its time comes from the range and
                // start time.
                case RecurrenceGenerator.RecurrenceType.Once:
                    recurr.Type = RecurrenceGenerator.RecurrenceType.Once;
                    recurr.TypeString = RecurrenceGenerator.RecurrenceType.Once.ToString();
                    break;
            }

            return recurr;
        }

        /// <summary>
        /// Writes a JSRecurrence back into the form, as the inverse of GetRecurrence, and shows the
        /// controls for its type.
        /// </summary>
        public static void SetRecurrence(IAlfaView aView, JSRecurrence recurrence)
        {
            var rbRecurrTypeControl = (AlfaControl) aView.FindControl("rbgRecurrencePattern");
            // The radio group is both selected in its data set and given Data, so that the visible
            // selection and the value read back later agree.
            rbRecurrTypeControl.DataSet.Select(recurrence.Type.ToString(), true);
            rbRecurrTypeControl.Data = recurrence.Type.ToString();

            switch (recurrence.Type)
            {
                case RecurrenceGenerator.RecurrenceType.Hourly:
                    ShowHourlyControls(aView, true);
                    // The hourly value is written to cbHourly, where GetRecurrence reads the
                    // interval.
                    var hourlyControl = (AlfaControl) aView.FindControl("cbHourly");
                    hourlyControl.Data = recurrence.Interval.ToString();
                    break;

                case RecurrenceGenerator.RecurrenceType.Daily:
                    ShowDailyControls(aView, true);
                    var dailyIntervalControl = (AlfaControl) aView.FindControl("eDailyInterval");
                    dailyIntervalControl.Data = recurrence.Interval.ToString();
                    break;

                case RecurrenceGenerator.RecurrenceType.Weekly:
                    ShowWeeklyControls(aView, true);
                    var weekIntervalControl = (AlfaControl) aView.FindControl("eWeekInterval");
                    weekIntervalControl.Data = recurrence.Interval.ToString();

                    var cbFridayControl = (AlfaControl) aView.FindControl("cbWeekFriday");
                    var cbMondayControl = (AlfaControl) aView.FindControl("cbWeekMonday");
                    var cbSaturdayControl = (AlfaControl) aView.FindControl("cbWeekSaturday");
                    var cbSundayControl = (AlfaControl) aView.FindControl("cbWeekSunday");
                    var cbThursdayControl = (AlfaControl) aView.FindControl("cbWeekThursday");
                    var cbTuesdayControl = (AlfaControl) aView.FindControl("cbWeekTuesday");
                    var cbWednessdayControl = (AlfaControl) aView.FindControl("cbWeekWednesday");
                    cbFridayControl.Data = recurrence.DaysOfWeek.Friday.ToString();
                    cbMondayControl.Data = recurrence.DaysOfWeek.Monday.ToString();
                    cbSaturdayControl.Data = recurrence.DaysOfWeek.Saturday.ToString();
                    cbSundayControl.Data = recurrence.DaysOfWeek.Sunday.ToString();
                    cbThursdayControl.Data = recurrence.DaysOfWeek.Thursday.ToString();
                    cbTuesdayControl.Data = recurrence.DaysOfWeek.Tuesday.ToString();
                    cbWednessdayControl.Data = recurrence.DaysOfWeek.Wednesday.ToString();

                    break;

                case RecurrenceGenerator.RecurrenceType.Monthly:
                    ShowMonthlyControls(aView, true);
                    var rbMonthTypeControl = (AlfaControl) aView.FindControl("rbgMonthType");

                    //Date
                    if (recurrence.PatternType == RecurrenceGenerator.PatternType.Absolute)
                    {
                        rbMonthTypeControl.DataSet.Select(MonthType.Date, true);
                        rbMonthTypeControl.Data = MonthType.Date;

                        var eAMonthDayControl = (AlfaControl) aView.FindControl("eAMonthDay");
                        eAMonthDayControl.Data = recurrence.DayOfMonth.ToString();

                        var eAMonthIntControl = (AlfaControl) aView.FindControl("eAMonthInterval");
                        eAMonthIntControl.Data = recurrence.Interval.ToString();
                    }
                    //Relative: eg:3 weeks on Sunday
                    else if (recurrence.PatternType == RecurrenceGenerator.PatternType.Relative)
                    {
                        rbMonthTypeControl.DataSet.Select(MonthType.WeekDay, true);
                        rbMonthTypeControl.Data = MonthType.WeekDay;

                        var cbMonthIndexControl = (AlfaControl) aView.FindControl("cbRMonthIndex");
                        cbMonthIndexControl.DataSet.Select(recurrence.Index.ToString(), true);
                        cbMonthIndexControl.Data = recurrence.Index.ToString();

                        var cbMonthWeekControl = (AlfaControl) aView.FindControl("cbRMonthDaysOfWeek");
                        cbMonthWeekControl.DataSet.Select(recurrence.DayOfWeek.ToString(), true);
                        cbMonthWeekControl.Data = recurrence.DayOfWeek.ToString();

                        var eRMonthIntControl = (AlfaControl) aView.FindControl("eRMonthInterval");
                        eRMonthIntControl.Data = recurrence.Interval.ToString();
                    }

                    break;

                // For Once only the range controls are enabled here; InitializeOnEdit disables
                // them again right after.
                case RecurrenceGenerator.RecurrenceType.Once:
                    ShowRangeControls(aView, true);
                    break;
            }
        }

        /// <summary>
        /// Reads start date and end condition from the form. The "End after:" and "End on:" labels
        /// select the end type. Any other label, such as a no-end option, leaves Type, occurrences
        /// and EndDate at their defaults.
        /// </summary>
        public static JSRange GetRange(IAlfaView aView)
        {
            var range = new JSRange();

            var tpStartTime = (AlfaControl) aView.FindControl("tpStartTime");
            var eStartDate = (AlfaControl) aView.FindControl("eStartDate");
            var rbRangeTypeControl = (AlfaControl) aView.FindControl("rbgRangeType");
            var eOccurrenceControl = (AlfaControl) aView.FindControl("eOccurence");
            var eEndDateControl = (AlfaControl) aView.FindControl("eEndDate");

            DateTime time = new AlfaCore.AlfaDateTimeValue(tpStartTime.Data).Datum;
            // DateTime.Parse follows the current culture and throws on a blank or unreadable start
            // date; ValidateInput checks for a blank value first.
            range.StartDate = DateTime.Parse(eStartDate.Data);

            switch (rbRangeTypeControl.Data)
            {
                case "End after:":
                    if (string.IsNullOrWhiteSpace(eOccurrenceControl.Data))
                    {
                        throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoEndOccurence));
                    }

                    range.Type = RecurrenceGenerator.EndDateType.NumberOfOccurrences;
                    range.TypeString = RecurrenceGenerator.EndDateType.NumberOfOccurrences.ToString();
                    // The occurrence count becomes the limit GetNextRunTime compares against the
                    // number of WAKEUP events.
                    range.NumberOfOccurrences = int.Parse(eOccurrenceControl.Data);

                    break;
                case "End on:":
                    if (string.IsNullOrWhiteSpace(eEndDateControl.Data))
                    {
                        throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoEndDate));
                    }

                    range.Type = RecurrenceGenerator.EndDateType.SpecificDate;
                    range.TypeString = RecurrenceGenerator.EndDateType.SpecificDate.ToString();
                    range.EndDate = DateTime.Parse(eEndDateControl.Data);
                    break;
            }

            return range;
        }

        /// <summary>
        /// Mirror of GetRange: writes the stored range back into the form and returns the same
        /// object. Only the two known end types set the radio group.
        /// </summary>
        public static JSRange SetRange(IAlfaView aView, JSRange range)
        {
            var tpStartTime = (AlfaControl) aView.FindControl("tpStartTime");
            var eStartDate = (AlfaControl) aView.FindControl("eStartDate");
            var rbRangeTypeControl = (AlfaControl) aView.FindControl("rbgRangeType");
            var eOccurrenceControl = (AlfaControl) aView.FindControl("eOccurence");
            var eEndDateControl = (AlfaControl) aView.FindControl("eEndDate");

            DateTime time = new AlfaCore.AlfaDateTimeValue(tpStartTime.Data).Datum;
            // Only the date part is shown; the start time lives in tpStartTime, which FillSchedule
            // sets separately.
            eStartDate.Data = range.StartDate.ToShortDateString();

            switch (range.Type)
            {
                case RecurrenceGenerator.EndDateType.SpecificDate:
                    rbRangeTypeControl.DataSet.Select("End on:", true);
                    rbRangeTypeControl.Data = "End on:";
                    eEndDateControl.Data = range.EndDate.ToShortDateString();
                    break;

                case RecurrenceGenerator.EndDateType.NumberOfOccurrences:
                    rbRangeTypeControl.DataSet.Select("End after:", true);
                    rbRangeTypeControl.Data = "End after:";
                    eOccurrenceControl.Data = range.NumberOfOccurrences.ToString();
                    break;
            }

            return range;
        }

        /// <summary>
        /// Writes the event's MESSAGE and CALLBACK_MESSAGE, separated by "\n\r", to a new
        /// GUID-named text file in the runtime temp folder and returns its path. An unknown event
        /// gives an empty string and no file.
        /// </summary>
        public static string GetJobLog(IAlfaContext aCntx, AlfaReference refEvent)
        {
            var dsEvent = JSDBQuery.GetEventsByRef(aCntx, refEvent);
            if (dsEvent.Count == 0)
            {
                return string.Empty;
            }

            var logMessage = $"{dsEvent.GetString(0, "MESSAGE")}\n\r{dsEvent.GetString(0, "CALLBACK_MESSAGE")}";
            var filePath = AlfaRunTimeEnv.TmpPhysicalPath + AlfaGuid.New() + ".txt";

            if (!File.Exists(filePath))
            {
                // The file is created empty and its handle closed at once, so the StreamWriter
                // below can open it; the writer then overwrites it.
                var fileInfo = File.Create(filePath);
                fileInfo.Dispose();
            }

            using (TextWriter tw = new StreamWriter(filePath, false))
            {
                tw.WriteLine(logMessage);
                tw.Close();
            }

            return filePath;
        }

        /// <summary>
        /// Same file output as the reference overload, but takes the text from an already loaded
        /// Event instead of querying the database.
        /// </summary>
        public static string GetJobLog(IAlfaContext aCntx, Event ev)
        {
            var logMessage = $"{ev.Message}\n\r{ev.CallbackMessage}";
            var filePath = AlfaRunTimeEnv.TmpPhysicalPath + AlfaGuid.New() + ".txt";

            if (!File.Exists(filePath))
            {
                var fileInfo = File.Create(filePath);
                fileInfo.Dispose();
            }

            using (TextWriter tw = new StreamWriter(filePath, false))
            {
                tw.WriteLine(logMessage);
                tw.Close();
            }

            return filePath;
        }


        /// <summary>
        /// Returns the same text as GetJobLog without writing a file.
        /// </summary>
        public static string GetJobLogString(IAlfaContext aCntx, AlfaReference refEvent)
        {
            var dsEvent = JSDBQuery.GetEventsByRef(aCntx, refEvent);
            if (dsEvent.Count == 0)
            {
                return string.Empty;
            }

            return $"{dsEvent.GetString(0, "MESSAGE")}\n\r{dsEvent.GetString(0, "CALLBACK_MESSAGE")}";
        }

        /// <summary>
        /// Lists the EventStates names in title case for a filter list. PENDING is left out and all
        /// other states are kept.
        /// </summary>
        public static AlfaStrArray GetEventStates()
        {
            var states = (List<string>)new AlfaStrArray(typeof(EventStates).SelectListFor());
            states.Remove(EventStates.PENDING.ToString());
            AlfaStrArray titleCaseList = new AlfaStrArray();
            foreach (string state in states)
            {
                titleCaseList.Add(state.ToTitleCase());
            }

            return titleCaseList;
        }

        /// <summary>
        /// Wraps GetEventStates in a string data set with model translations.
        /// </summary>
        public static AlfaDataSet GetEventStateDataSet()
        {
            return GetEventStates().GetStringDataSetWithMMTr(false);
        }

        /// <summary>
        /// Title-cases and translates one column in every row, then walks child rows recursively
        /// through a temporary data set. A null cell stays null because of the ?. before
        /// ToTitleCase.
        /// </summary>
        public static void UpdateEventStateToTitleCase(AlfaDataSet ds, int column)
        {
            foreach (AlfaDataSetRow childNode in ds.Rows)
            {
                string str = AlfaCore.Tr.TranslateMM(childNode.GetString(column)?.ToTitleCase());
                childNode.Values[column].Set(str);

                if (!childNode.HasChildren)
                    continue;

                // Child rows are wrapped in a new data set only to reuse this method for the
                // recursion; the rows are the same objects, so changes reach the original tree.
                var data = new AlfaDataSet();
                data.Rows.AddRange(childNode.Rows);
                UpdateEventStateToTitleCase(data, column);
            }
        }

        /// <summary>
        /// Marks the row whose reference matches idoc, searching depth first. References are
        /// compared by their string form. A null data set or an empty reference does nothing.
        /// </summary>
        public static void SetSelectedRow(AlfaDataSet ds, AlfaReference idoc)
        {
            if (ds == null || AlfaReference.IsNullOrEmpty(idoc))
                return;

            foreach (var childNode in ds.Rows)
            {
                if (!AlfaReference.IsNullOrEmpty(childNode.Reference) && childNode.Reference.ToString().Equals(idoc.ToString()))
                {
                    childNode.IsSelected = true;
                    childNode.RowInfo = new AlfaDataSetRowInfo();
                    // Stops at the level where the match was found; a caller higher up in the
                    // recursion carries on with its remaining siblings.
                    return;
                }

                if (!childNode.HasChildren)
                    continue;

                var data = new AlfaDataSet();
                data.Rows.AddRange(childNode.Rows);
                SetSelectedRow(data, idoc);
            }
        }

        /// <summary>
        /// Loads a saved job into the edit form. FillSchedule must run first, because for a Once
        /// job SetRecurrence enables the range controls, and the check below disables them again.
        /// </summary>
        public static void InitializeOnEdit(IAlfaView aView, GaldaTochedule exJS)
        {
            FillSchedule(aView, exJS.RecurrencePattern);
            // The ?. covers jobs without a pattern, such as indirectly triggered ones, which are
            // left as FillSchedule left them.
            if (exJS.RecurrencePattern?.Recurrence.Type == RecurrenceGenerator.RecurrenceType.Once)
            {
                ShowRangeControls(aView, false);
            }
        }

        /// <summary>
        /// Returns captions of active workflow templates only, read from the database each call.
        /// </summary>
        public static AlfaStrArray GetWorkflowTemplates(IAlfaContext aCntx)
        {
            var wfTemplates = new AlfaStrArray();
            var wfManager = new AlfaWorkflowManager(aCntx.ModelSource);
            wfManager.ReadFromDatabase();
            var stateTemplates = wfManager.DesignTimeTemplates;

            for (var index = 0; index < stateTemplates.Count; index++)
            {
                // Inactive templates are skipped here, unlike GetWorkflowTemplateDataSet, which
                // lists all of them.
                if (!stateTemplates[index].IsActive)
                    continue;

                wfTemplates.Add(stateTemplates[index].Caption);
            }

            return wfTemplates;
        }

        public static AlfaDataSet GetWorkflowTemplateDataSet(IAlfaContext aCntx)
        {
            AlfaDataSet ds = JSDataSetManager.CreateWorkflowConfigDataSet(aCntx);
            var wfManager = new AlfaWorkflowManager(aCntx.ModelSource);
            wfManager.ReadFromDatabase();
            var stateTemplates = wfManager.DesignTimeTemplates;

            for (var index = 0; index < stateTemplates.Count; index++)
            {
                var ro = ds.AddEmptyRow();
                var value = stateTemplates[index].Name;
                var caption = stateTemplates[index].Caption;

                // Each row stores the template name as the value and its caption as the display
                // text, and the template reference on the row.
                var stringValue = new AlfaStrValue(value, caption);
                ro.Values[0].Set(stringValue);
                ro.Reference = stateTemplates[index].Reference;
            }

            return ds;
        }

        /// <summary>
        /// Names of model classes flagged for data capture templates; all other classes are
        /// filtered out.
        /// </summary>
        public static List<string> GetDataCaptureSupportedClasses(IAlfaContext aCntx)
        {
            var supportedClasses = aCntx.ModelSource.Classes.Select(s => s).ToList();

            supportedClasses.RemoveAll(s => !s.EnableForDataCaptureTemplates);

            return supportedClasses.Select(s => s.Name).ToList();
        }

        /// <summary>
        /// Reads the Dependency relation: the jobs this job waits for.
        /// </summary>
        public static AlfaRefArray GetDependentJobs(IAlfaContext aCntx, AlfaReference jobRef)
        {
            return aCntx.GetRefArrayValue(jobRef, "Dependency");
        }

        /// <summary>
        /// Returns events in the EXECUTING state whose base object is one of the jobs this job
        /// depends on.
        /// </summary>
        public static AlfaDataSet GetExecutingJobs(IAlfaContext aCntx, AlfaReference jobRef)
        {
            var eventRefs = GetDependentJobs(aCntx, jobRef);
            return JSDBQuery.GetEventsByBaseObject(aCntx, eventRefs, EventStates.EXECUTING);
        }

        /// <summary>
        /// True while at least one job that this job depends on has an executing event.
        /// </summary>
        public static bool IsAnyDependentJobRuning(IAlfaContext aCntx, AlfaReference jobRef)
        {
            var dsExecutingJobs = GetExecutingJobs(aCntx, jobRef);
            if (dsExecutingJobs.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Formats the web server's local time with the model culture's short time pattern.
        /// </summary>
        public static string GetServerTime(IAlfaContext aCntx)
        {
            return DateTime.Now.ToString(aCntx.ModelSource.GetMMCultureInfo().DateTimeFormat.ShortTimePattern);
        }

        /// <summary>
        /// Same format as GetServerTime, but uses the database clock, which the scheduling code
        /// also uses.
        /// </summary>
        public static string GetDBServerTime(IAlfaContext aCntx)
        {
            return aCntx.GetDBTime().ToString(aCntx.ModelSource.GetMMCultureInfo().DateTimeFormat.ShortTimePattern);
        }

        /// <summary>
        /// Syncs the Dependency relation with the checked rows of the pJobScheduleDependency grid:
        /// rows no longer checked are removed and every checked row is added. An empty or missing
        /// grid removes all dependencies and returns.
        /// </summary>
        public static void UpdateJobDependency(IAlfaContext aCntx, IAlfaView aView)
        {
            var pJobScheduleEvents = (AlfaPresentationDataSet)((AlfaControl)aView.FindControl("pJobScheduleDependency")).PresentationObject;
            //Current one
            AlfaRefArray refArr = aCntx.GetRefArrayValue(aView.BaseReference, "Dependency");
            //New one
            if (pJobScheduleEvents.DataSet == null || pJobScheduleEvents.DataSet.Count == 0)
            {
                //Delete all
                aCntx.RemoveRelations(aView.BaseReference, "Dependency", refArr);
                return;
            }

            // GetRowsReferences is read as the set of checked rows; when it is empty every
            // existing dependency is removed, and the loops below have nothing to add.
            var refArrayToAdd = pJobScheduleEvents.DataSet.GetRowsReferences();

            if (refArrayToAdd.Count == 0)
            {
                //Delete all if none of the row is cheked
                aCntx.RemoveRelations(aView.BaseReference, "Dependency", refArr);
            }

            //Explicituly validate the max wait time before upating relations otherwise empty dependency between 2 jobs may be occur it max waittime validations failes
            var maxWaitTime = aCntx.GetIntValue(aView.BaseReference, "MaxWaitTime");
            // A negative MaxWaitTime means it was not set; the check runs before any relation is
            // added.
            if (maxWaitTime < 0)
            {
                //Max wait time is mandatory is not set
                throw new Exception(ExtensionsTr.Tr(JSErrorMsg.MaxWaitMandatory));
            }


            //1. Get the actual relation and compare if previously installed dependent job is not in checked event 
            foreach (AlfaReference job in refArr)
            {
                //remove the unchecked
                if (!refArrayToAdd.Contains(job))
                {
                    //Not checked - remove the relation
                    aCntx.RemoveRelation(aView.BaseReference, "Dependency", job);
                }
            }

            //2. Add the checked ones to dependent job relation
            foreach (AlfaReference dependentJob in refArrayToAdd)
            {
                // Every checked row is added, including rows that were already related; removals
                // run first, so only the checked set remains afterwards.
                aCntx.ModelSource.AddRelation(aView.BaseReference, "Dependency", dependentJob);
            }
        }

        /// <summary>
        /// Same sync as UpdateJobDependency for the OnCompleteJobs relation from the
        /// pOnCompletionJobs grid, without the MaxWaitTime check.
        /// </summary>
        public static void UpdateOnCompletionJobs(IAlfaContext aCntx, IAlfaView aView)
        {
            var pOnCompeltionJobs = (AlfaPresentationDataSet)((AlfaControl)aView.FindControl("pOnCompletionJobs")).PresentationObject;
            //Current one
            AlfaRefArray refArr = aCntx.GetRefArrayValue(aView.BaseReference, "OnCompleteJobs");
            //New one
            if (pOnCompeltionJobs.DataSet == null || pOnCompeltionJobs.DataSet.Count == 0)
            {
                //Delete all
                aCntx.RemoveRelations(aView.BaseReference, "OnCompleteJobs", refArr);
                return;
            }

            var refArrayToAdd = pOnCompeltionJobs.DataSet.GetRowsReferences();

            if (refArrayToAdd.Count == 0)
            {
                //Delete all if none of the row is cheked
                aCntx.RemoveRelations(aView.BaseReference, "OnCompleteJobs", refArr);
            }

            //1. Get the actual relation and compare if previously installed dependent job is not in checked event 
            foreach (AlfaReference job in refArr)
            {
                //remove the unchecked
                if (!refArrayToAdd.Contains(job))
                {
                    //Not checked - remove the relation
                    aCntx.RemoveRelation(aView.BaseReference, "OnCompleteJobs", job);
                }
            }

            //2. Add the checked ones to dependent job relation
            foreach (AlfaReference jobOnCompletion in refArrayToAdd)
            {
                aCntx.ModelSource.AddRelation(aView.BaseReference, "OnCompleteJobs", jobOnCompletion);
            }
        }

        /// <summary>
        /// Returns one scheme parameter value of a job, or null when the job, its arguments, its
        /// parameter list or the parameter is missing.
        /// </summary>
        public static string GetJobScheduleUserArg(IAlfaContext aCntx, AlfaReference jobRef, string parameterName)
        {
            var jobSchedule = GetJobScheduleBasic(aCntx, jobRef);

            if (AlfaReference.IsNullOrEmpty(jobSchedule.REFSTR))
                return null;

            var args = jobSchedule.Arguments;

            if (args == null)
                return null;

            var parameters = args.SchemeParameters;
            if (parameters == null)
                return null;

            // Names are matched ignoring case here, unlike the case-sensitive lookups in
            // GetJobScheduleUserArgs.
            var arg = parameters.FirstOrDefault(s => s.Name.Equals(parameterName, StringComparison.OrdinalIgnoreCase));

            return arg?.Value;
        }

        /// <summary>
        /// Same lookup on an already loaded schedule; a null schedule or one without REFSTR gives
        /// null.
        /// </summary>
        public static string GetJobScheduleUserArg(GaldaTochedule jobSchedule, string parameterName)
        {
            if (jobSchedule == null || AlfaReference.IsNullOrEmpty(jobSchedule.REFSTR))
                return null;

            var args = jobSchedule.Arguments;

            if (args == null)
                return null;

            var parameters = args.SchemeParameters;
            if (parameters == null)
                return null;

            var arg = parameters.FirstOrDefault(s => s.Name.Equals(parameterName, StringComparison.OrdinalIgnoreCase));

            return arg?.Value;
        }

        /// <summary>
        /// Lists the evaluation types of computational indicator types configured for a class
        /// config, one row per evaluation type, sorted by name. With no EvaluationTypes relation it
        /// returns the empty one-column data set.
        /// </summary>
        public static AlfaDataSet GetComputationalEvaluationTypeDataSet(IAlfaContext aCntx,
            AlfaReference refClassConfig)
        {
            QuanoLix.AlfaStrArray anArray = new AlfaStrArray() { "Name" };
            AlfaDataSet aDS = new AlfaDataSet(anArray);
            AlfaDataSet dsEvalTypes = aCntx.GetRelationsDataSet(refClassConfig, "EvaluationTypes");

            if (dsEvalTypes.Count == 0)
                return aDS; //Failed to read Evaluation types

            // Only the first relation row is read; its EvaluationTypes column holds the reference
            // array.
            AlfaRefArray evalutionTypeArray = dsEvalTypes.GetRefArray(0, "EvaluationTypes");

            List<DCTIndicatorType> qlist = JSDBQuery.GetComputationalIndicatorTypes(aCntx, evalutionTypeArray);
            // Several indicator types can share an evaluation type, so they are grouped by it and
            // the first of each group is kept, e.g. three indicator types on two evaluation types
            // give two rows.
            var evalTypes = qlist.GroupBy(x => x.EvaluationType.ToString()).Select(y => y.First()).ToList();

            foreach (DCTIndicatorType row in evalTypes)
            {
                AlfaDataSetRow dsRow = aDS.AddEmptyRow();
                dsRow[0].Set(row.AlfaEvaluationTypeName);
                dsRow.Reference = row.EvaluationType;
            }

            aDS.SortByColumn("Name");
            return aDS;
        }

        /// <summary>
        /// Lists the computational indicator types of one evaluation type, sorted by name, with
        /// each indicator type's reference on its row.
        /// </summary>
        public static AlfaDataSet GetComputationalIndicatorTypeDataSet(IAlfaContext aCntx,
            AlfaReference refEvaluation)
        {
            QuanoLix.AlfaStrArray anArray = new AlfaStrArray() { "Name" };
            AlfaDataSet aDS = new AlfaDataSet(anArray);

            List<DCTIndicatorType> qlist =
                JSDBQuery.GetComputationalIndicatorTypes(aCntx, new AlfaRefArray(refEvaluation));

            foreach (DCTIndicatorType row in qlist)
            {
                AlfaDataSetRow dsRow = aDS.AddEmptyRow();
                dsRow[0].Set(row.AlfaName);
                dsRow.Reference = row.Reference;
            }

            aDS.SortByColumn("Name");

            return aDS;
        }

        /// <summary>
        /// Selects evaluation types whose IsGlobal flag is 1.
        /// </summary>
        public static AlfaDataSet GetGlobalEvaluationTypes(IAlfaContext aCntx)
        {
            var sql = new AlfaSql("EvaluationType", "Name", "Name");
            sql.Where = "IsGlobal=1";
            return aCntx.GetDataSet(sql);
        }

        /// <summary>
        /// Selects indicator types of one evaluation type.
        /// </summary>
        public static AlfaDataSet GetGlobalIndicatorTypes(IAlfaContext aCntx, AlfaReference evalutionType)
        {
            var sql = new AlfaSql("IndicatorType", "Name", "Name");
            // Single quotes in the reference string are doubled for the SQL literal, e.g. a'b
            // becomes a''b. A null reference gives EvaluationType=''.
            sql.Where = "EvaluationType='" + evalutionType?.ToString().Replace("'", "''") + "'";
            return aCntx.GetDataSet(sql);
        }

        /// <summary>
        /// Saves the pattern and arguments as JSON and the ADIF scheme name. A value that
        /// serializes to blank is not written, so the old stored value stays.
        /// </summary>
        public static void UpdateCommonValues(IAlfaContext aCntx, AlfaReference baseRef, GaldaTochedule jobSchedule)
        {
            var jobArgsJson = JsonUtils.SerializeObject(jobSchedule.Arguments);
            var recPattJson = JsonUtils.SerializeObject(jobSchedule.RecurrencePattern);

            if (!string.IsNullOrWhiteSpace(recPattJson))
            {
                aCntx.PutValue(baseRef, "RecurrencePattern", recPattJson);
            }

            if (!string.IsNullOrWhiteSpace(jobArgsJson))
            {
                aCntx.PutValue(baseRef, "Arguments", jobArgsJson);
            }

            if (!string.IsNullOrWhiteSpace(jobSchedule.ADIF_SCHEME_NAME))
            {
                aCntx.PutValue(baseRef, "ADIF_SCHEME_NAME", jobSchedule.ADIF_SCHEME_NAME);

                // The scheme reference is set only when a scheme with that name exists; the name
                // itself is always stored.
                var scheme = JSDBQuery.GetADIFScheme(aCntx, jobSchedule.ADIF_SCHEME_NAME);
                if(scheme!=null)
                    aCntx.PutValue(baseRef, "ADIF_SCHEME",scheme.Reference);
            }
        }

        /// <summary>
        /// Builds a name/caption data set of all publications read from the database.
        /// </summary>
        public static AlfaDataSet GetPublicationDataSet(IAlfaContext aCntx)
        {
            var pubMan = new AlfaPublicationManager(aCntx.ModelSource);
            pubMan.ReadFromDatabase();
            var nameArray = new AlfaStrArray();
            var captionArray = new AlfaStrArray();
            foreach (var pub in pubMan.Publications)
            {
                nameArray.Add(pub.Name);
                captionArray.Add(pub.Caption);
            }
            return aCntx.CreateStringDataSet(nameArray, captionArray, true, false);
        }



        /// <summary>
        /// Builds a bar chart of recent execution times per date, with successful and failed events
        /// as two series. When the job has an expected execution time, an orange line at that value
        /// is added. Returns null when neither a job reference nor an info object is given, or when
        /// no info is found.
        /// </summary>
        public static AlfaCombinationchartBusinessGraphic GetEventExecutionGraph(IAlfaContext aCntx, JobScheduleInfo jsInfo,
            AlfaReference refJob)
        {
            if (AlfaReference.IsNullOrEmpty(refJob) && jsInfo == null)
            {
                return null;
            }
            
            if (jsInfo == null)
            {
                // Only the first info entry returned for the job is used.
                var jsInfoLst = JSDBQuery.GetJobScheduleInfo(aCntx, new AlfaRefArray(refJob), 30);
                if (jsInfoLst.Count == 0)
                {
                    return null;
                }

                jsInfo = jsInfoLst[0];
            }

            var series = new List<AlfaCombinationchartSerie>();
            var xaxis = new List<string>();

            var serieSuccess = new AlfaCombinationchartSerie()
            {
                ChartType = AlfaCombinationchartSerie.ChartTypes.Bar,
                Name = ExtensionsTr.Tr("Successful Events".Translate()),
                Color = Color.Green,
            };
            series.Add(serieSuccess);

            var serieFailed = new AlfaCombinationchartSerie()
            {
                ChartType = AlfaCombinationchartSerie.ChartTypes.Bar,
                Name = ExtensionsTr.Tr("Failed Events".Translate()),
                Color = Color.Red,
            };
            series.Add(serieFailed);

            var wkEventInfoLst = new List<JSEventInfo>();
            // Takes wake-up events newest first and drops those with no child events. At most 30
            // are kept, so the chart covers the 30 newest wake-ups that produced events.
            var wkEvents = jsInfo.WkEvents.OrderByDescending(e => e.START_TIME).ToList();
            wkEvents = wkEvents.Where(e => e.Events.Count > 0).ToList();
            wkEvents = wkEvents.Count > 30 ? wkEvents.GetRange(0, 30) : wkEvents;
            foreach (var e in wkEvents)
            {
                wkEventInfoLst.AddRange(e.Events);
            }

            wkEventInfoLst = wkEventInfoLst.OrderByDescending(e => e.START_TIME).ToList();

            var cntJobSeriesItems = new List<AlfaCombinationchartItem>();
            var cntFailedSeriesItems = new List<AlfaCombinationchartItem>();
            // Child events are grouped by calendar date, newest date first, and each group becomes
            // one or more x-axis slots labelled with that date.
            foreach (var dateGroup in wkEventInfoLst.GroupBy(e => e.START_TIME.Date))
            {
                var date = dateGroup.Key.ToString(aCntx.ModelSource.CurrentCulture.DateTimeFormat.ShortDatePattern);
                xaxis.Add(date);

                // Counts items before this date so that the number of slots added for the date can
                // be worked out after padding.
                int itemCount = cntJobSeriesItems.Count;

                foreach (var ev in dateGroup)
                {
                    var item = new AlfaCombinationchartItem()
                    {
                        Reference = ev.Reference,
                        LinkRef = ev.Reference,
                        Value = ev.ExTimeInMins,
                        Color = Color.Green
                    };

                    if (ev.IsError)
                    {
                        item.Color = Color.Red;
                        cntFailedSeriesItems.Add(item);
                    }
                    else
                    {
                        item.Color = Color.Green;
                        cntJobSeriesItems.Add(item);
                    }
                }

                // The shorter series is padded with empty items so both series keep the same
                // length and stay aligned with the x-axis labels.
                while (cntJobSeriesItems.Count < cntFailedSeriesItems.Count)
                {
                    cntJobSeriesItems.Add(new AlfaCombinationchartItem());
                }

                while (cntJobSeriesItems.Count > cntFailedSeriesItems.Count)
                {
                    cntFailedSeriesItems.Add(new AlfaCombinationchartItem());
                }

                // Adds one more label for each extra slot, so labels match items. For example, a
                // date with 2 successes and 1 failure pads failures to 2, giving 2 slots and 2
                // labels.
                for (int i = cntJobSeriesItems.Count - itemCount; i > 1; i--)
                {
                    xaxis.Add(date);
                }
            }

            // ToArray copies the items, so clearing the lists below does not empty the series.
            serieSuccess.Items = cntJobSeriesItems.ToArray();
            serieFailed.Items = cntFailedSeriesItems.ToArray();

            var serieExpected = new List<AlfaCombinationchartItem>();
            // With no expected execution time the line series is left out.
            if (jsInfo.ExpectedExecutionTime > 0)
            {
                int maxItemCount = cntJobSeriesItems.Count > cntFailedSeriesItems.Count
                    ? cntJobSeriesItems.Count
                    : cntFailedSeriesItems.Count;

                cntFailedSeriesItems.Clear();
                cntJobSeriesItems.Clear();

                var serieExpectedMax = new AlfaCombinationchartSerie()
                {
                    ChartType = AlfaCombinationchartSerie.ChartTypes.Line,
                    Name = ExtensionsTr.Tr("Expected Maximum Execution Time".Translate(false)),
                    Color = Color.Orange,
                };
                series.Add(serieExpectedMax);


                // The line has one more point than the longest series (maxItemCount plus this
                // first point), all at ExpectedExecutionTime, e.g. 4 bar slots give 5 points at 20
                // minutes each.
                serieExpected.Add(new AlfaCombinationchartItem()
                {
                    Value = (double)jsInfo.ExpectedExecutionTime,
                    Color = Color.Orange
                });

                for (int i = 0; i < maxItemCount; i++)
                {
                    serieExpected.Add(new AlfaCombinationchartItem()
                    {
                        Value = (double)jsInfo.ExpectedExecutionTime,
                        Color = Color.Orange
                    });
                }

                serieExpectedMax.Items = serieExpected.ToArray();
            }

            var graph = new AlfaCombinationchartBusinessGraphic()
            {
                Series = series.ToArray(),
                Header = ExtensionsTr.Tr("Execution Statistics".Translate(false)),
                XAxis = xaxis,
                ChartAppearance= AlfaCombinationchartBusinessGraphic.ChartAppearances.As2D,
                ShowLegend = true,
                ShowTooltip = true,
                XAxisTitle = ExtensionsTr.Tr("Execution Date".Translate(false)),
                PrimaryYAxisTitle = ExtensionsTr.Tr("Execution Time".Translate(false)) + " [min]",
                EnableNavigation = true,
                SelectionEnabled = true,
                WriteValues = true,
                LabelOrientation = LabelOrientation.Vertical,
            };

            return graph;
        }

        public static int MigrateWorkFlowArgs(IAlfaContext aCntx)
        {
            aCntx.StartTransaction();
            var wfDS = JSDBQuery.GetAllJobSchedules(aCntx, "AlfaWorkflow");

            int cnt = 0;

            for (var index = 0; index < wfDS.Count; index++)
            {
                var js = GetJobSchedule(aCntx, wfDS[index].Reference);
                if (js == null)
                {
                    continue;
                }

                // The instance is fetched for update before the skip checks, so skipped jobs are
                // loaded for update too but left unchanged.
                var aInst = aCntx.GetInstanceForUpdate(js.REFSTR);
                var schemeParamLst = new List<SchemeParameter>();
                // Jobs without a Type parameter are already in the current form (or hold only
                // @Flags) and are skipped.
                var typeScheme = js.Arguments?.SchemeParameters?.FirstOrDefault(s => s.Name.Equals("Type"));

                //Added to support previously created job having only @Flags argument instead of current single WF argument (eg: @Auto) 
                if (typeScheme == null)
                    continue;

                //Create a new AQL filter scheme parameter
                var aFilterSchemeParam = new SchemeParameter
                {
                    Type = AlfaValueType.String,
                    TypeString = AlfaValueType.String.ToString()
                };


                var workflowTemplate = js.Arguments.SchemeParameters.FirstOrDefault(s => s.Name.Equals("WorkflowTemplate"));
                if (workflowTemplate == null)
                    continue;

                // The parameter is added to the list before its Name is set; since SchemeParameter
                // is a class, the list holds the same object and sees the name assigned on the
                // next line.
                aFilterSchemeParam.Value = workflowTemplate.Value;
                schemeParamLst.Add(aFilterSchemeParam);
                aFilterSchemeParam.Name = WorkflowBatchJobType.GetAlfaWorkflowParame(typeScheme.Value);

                //Only for Resacn responsibility type : Mode values
                if (typeScheme.Value.Equals("RescanResponsibility"))
                {
                    // Only RescanResponsibility jobs carry a mode; a missing or blank RescanMode
                    // adds no mode parameter.
                    var rescanModeParam =
                        js.Arguments.SchemeParameters.FirstOrDefault(s => s.Name.Equals("RescanMode"));
                    if (rescanModeParam != null && !string.IsNullOrWhiteSpace(rescanModeParam.Value))
                    {
                        var rescanModeScheme = new SchemeParameter
                        {
                            Type = AlfaValueType.String,
                            TypeString = AlfaValueType.String.ToString(),
                            Name = "@RescanResponsibilityMode",
                            Value = rescanModeParam.Value
                        };

                        schemeParamLst.Add(rescanModeScheme);

                    }
                }


                // The job's parameter list is replaced outright, so any other old parameters are
                // dropped.
                js.Arguments.SchemeParameters = schemeParamLst;
                var json = JsonUtils.SerializeObject(js.Arguments);
                aInst.PutValue("Arguments", json);
                cnt++;
            }

            aCntx.EndTransaction(true);
            return cnt;
        }

        /// <summary>
        /// Fills ExecutingUserProfile for jobs that have an ExecutingUser but no profile yet. The
        /// order of choice is the user's default profile, then the first active read-write profile
        /// among the executable ones, then the first executable profile, then the first profile the
        /// user manager links to the user. It returns the number of jobs updated.
        /// </summary>
        public static int MigrateExecutingUserProfile(IAlfaContext aCntx, ZendeLin.AlfaMMDesignHelper aHelper)
        {
            aCntx.StartTransaction();
            var dsJobSchedules = JSDBQuery.GetAllJobSchedules(aCntx);

            int cnt = 0;

            for (var index = 0; index < dsJobSchedules.Count; index++)
            {
                var refJobSchedule = dsJobSchedules[index].Reference;

                var executingUser = dsJobSchedules.GetReference(index, "ExecutingUser");
                var executingUserProfile = dsJobSchedules.GetReference(index, "ExecutingUserProfile");
                if (!AlfaReference.IsNullOrEmpty(executingUser) && AlfaReference.IsNullOrEmpty(executingUserProfile)) //If a user is there but executing user profile is not yet set
                {
                    try
                    {

                        var aInst = aCntx.GetInstanceForUpdate(refJobSchedule);
                        var aUser = aCntx.ModelSource.UserManager.ReadUser(executingUser);
                        AlfaUserProfile aUserProfile = null;
                        // A default profile that cannot be read is only logged; the fallback
                        // search below then runs.
                        if (!string.IsNullOrWhiteSpace(aUser.UserSettings.DefaultProfile))
                        {
                            try
                            {
                                aUserProfile = aCntx.ModelSource.UserManager.ReadProfile(aUser.UserSettings.DefaultProfile);
                            }
                            catch (Exception e)
                            {
                                aHelper.DesignManager.Tracer.WriteLogInfo(e.Message);
                            }
                        }

                        var selectedUserProfile = AlfaReference.Empty;
                        if (aUserProfile == null)
                        {
                            var info = aCntx.ModelSource.UserManager.ReadUser(executingUser).ExecutableProfiles;
                            var profiles = aCntx.ModelSource.UserManager.GetUserProfileReferences(executingUser);
                            foreach (AlfaUserProfileInfo pInfo in info)
                            {
                                var userProfile = aCntx.ModelSource.UserManager.ReadProfile(pInfo.Reference);
                                if (userProfile.Active && userProfile.Type == UserProfileType.ReadWrite)
                                {
                                    selectedUserProfile = userProfile.Reference;
                                    break;
                                }
                            }

                            // Each fallback runs only when the previous one found nothing.
                            if (AlfaReference.IsNullOrEmpty(selectedUserProfile) && info.Count > 0)
                            {
                                selectedUserProfile = aCntx.ModelSource.UserManager.ReadProfile(info[0].Reference).Reference;
                            }

                            if (AlfaReference.IsNullOrEmpty(selectedUserProfile) && profiles.Count > 0)
                            {
                                //Backup if not exiting in cached one
                                selectedUserProfile = aCntx.ModelSource.UserManager.ReadProfile(profiles[0]).Reference;
                            }
                        }
                        else
                        {
                            selectedUserProfile = aUserProfile.Reference;
                        }

                        // Jobs for which no profile can be found are left unchanged and not
                        // counted.
                        if (!AlfaReference.IsNullOrEmpty(selectedUserProfile))
                        {
                            cnt++;
                            aInst.PutValue("ExecutingUserProfile", selectedUserProfile);
                        }
                    }
                    catch (Exception e)
                    {
                        // An error on one job is logged and the loop moves on, so one bad user
                        // does not stop the migration of the others.
                        aHelper.DesignManager.Tracer.WriteLogInfo(e.Message);
                    }
                }
            }

            aCntx.EndTransaction(true);
            return cnt;
        }

        public static int MigratePublicationArgs(IAlfaContext aCntx)
        {
            aCntx.StartTransaction();
            var pubDS = JSDBQuery.GetAllJobSchedules(aCntx, "Publication");
            int cnt = 0;
            for (var index = 0; index < pubDS.Count; index++)
            {
                var js = GetJobSchedule(aCntx, pubDS[index].Reference);
                if (js == null)
                {
                    continue;
                }

                var aInst = aCntx.GetInstanceForUpdate(js.REFSTR);
                var schemeParamLst = new List<SchemeParameter>();
                // Reads SchemeParameters without a null check, so every Publication job is
                // expected to have arguments.
                var publicationParam = js.Arguments.SchemeParameters.FirstOrDefault(s => s.Name.Equals("@Publication"));
                
                if (publicationParam != null)
                {
                    var pubParam = new SchemeParameter
                    {
                        Name = "@PublicationName",
                        Type = AlfaValueType.String,
                        TypeString = AlfaValueType.String.ToString(),
                        Value = publicationParam.Value
                    };
                    
                    schemeParamLst.Add(pubParam);
                    // The new list holds only @PublicationName, so any other parameters of the job
                    // are dropped.
                    js.Arguments.SchemeParameters = schemeParamLst;
                    var json = JsonUtils.SerializeObject(js.Arguments);
                    aInst.PutValue("Arguments", json); //Update Arguemnts JSON

                    //Update scheme
                    var scheme = JSDBQuery.GetADIFScheme(aCntx, "GeneratePublication");
                    // Stores the scheme's name in ADIF_SCHEME_NAME; the ADIF_SCHEME reference is
                    // not set here.
                    aInst.PutValue("ADIF_SCHEME_NAME", scheme.Name); //Update ADIF Scheme

                    cnt++;
                }
            }

            aCntx.EndTransaction(true);
            return cnt;
        }

        /// <summary>
        /// Delegates to the enum form of IsErrorState with the event's state.
        /// </summary>
        public static bool HasError(Event ev)
        {
            return IsErrorState(ev.State);
        }

        public static bool IsErrorState(EventStates state)
        {
            if (state == EventStates.ERROR ||
                state == EventStates.Executed ||
                state == EventStates.ERROR)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Parses the state name into EventStates through ToEnum before checking it.
        /// </summary>
        public static bool IsErrorState(string error)
        {
            return IsErrorState(error.ToEnum<EventStates>());
        }

        /// <summary>
        /// Returns a named parameter of a REST task request, or null when the request is null or
        /// the name is not present.
        /// </summary>
        public static string GetUserArgValue(RestTaskEventRequest info, string argName)
        {
            string value = null;

            if (info == null)
            {
                return null;
            }

            if (info.Parameters.ContainsKey(argName))
            {
                info.Parameters.TryGetValue(argName, out value);
                return value;
            }

            return value;
        }


        /// <summary>
        /// True when a wake-up event for this job at the given time is found, i.e. when the query
        /// returns a non-empty reference.
        /// </summary>
        public static bool IsWakeUpEventExist(IAlfaContext aCntx, AlfaReference refJobSchedule, DateTime dateTime)
        {
            return !AlfaReference.IsNullOrEmpty(JSDBQuery.GetWakeUpEventsByBaseObject(aCntx, refJobSchedule, dateTime));
        }

        /// <summary>
        /// Lists classes that users can search, as a data set with translated captions. A class
        /// with stereotypes is listed as one "Class:Stereotype" entry per stereotype and never
        /// under its bare name, e.g. Order with stereotypes A and B gives "Order:A" and "Order:B".
        /// </summary>
        public static AlfaDataSet GetSearchableClasses(IAlfaContext aCntx)
        {
            var classRefs = new AlfaStrArray();
            for (var index = 0; index < aCntx.ModelSource.Classes.Count; index++)
            {
                var aClass = aCntx.ModelSource.Classes[index];

                if (aClass.Stereotypes.Count > 0)
                {
                    for (int stereoCount = 0; stereoCount < aClass.Stereotypes.Count; stereoCount++)
                    {
                        var className = $"{aClass.Name}:{aClass.Stereotypes[stereoCount].Name}";
                        if (aCntx.ModelSource.Solution.IsClassExcluded(className) ||
                            !aCntx.ModelSource.Solution.IsClassSearchable(className))
                            continue;

                        classRefs.Add(className);
                    }

                    continue;
                }

                // Classes without stereotypes are listed by name when they are neither excluded
                // nor non-searchable.
                if (aCntx.ModelSource.Solution.IsClassExcluded(aClass.Name) ||
                    !aCntx.ModelSource.Solution.IsClassSearchable(aClass.Name))
                    continue;

                classRefs.Add(aClass.Name);
            }

            // Walks backwards so that RemoveAt does not shift entries that have not been checked
            // yet. Classes without settings or without a Selector are dropped.
            for (var rowCount = classRefs.Count - 1; rowCount >= 0; rowCount--)
            {
                var className = classRefs[rowCount];
                var classSets = aCntx.ModelSource.Solution.GetClassSettings(className, false);

                if (classSets == null || string.IsNullOrEmpty(classSets.Selector))
                    classRefs.RemoveAt(rowCount);
            }

            return CommonUtil.CreateClassTrCaptionsDataSet(aCntx, classRefs);
        }

        /// <summary>
        /// Builds the two-column grid for choosing which job schedule properties to show:
        /// PropertyName, plus an Include flag that only FillProperties sets.
        /// </summary>
        public static AlfaDataSet CreateClassPropsDataSet(AlfaModelSource ms)
        {
            AlfaDataSet aDS = new AlfaDataSet();

            aDS.AddColumn("PropertyName", AlfaValueType.String);
            aDS.AddColumn("Include", AlfaValueType.Boolean);

            aDS.Info = new AlfaDataSetInfo();
            aDS.Info.CreateColInfo(ClassPropertyDataSetColumn.PropertyName.Header, 0);
            // Include is the only column made editable; PropertyName keeps its default settings.
            AlfaDataSetColInfo anInfo = aDS.Info.CreateColInfo(ClassPropertyDataSetColumn.Include.Header, 1, 10, false);
            anInfo.ReadOnly = false;

            var aClass = ms.FindClassByName("ALFA_JOB_SCHEDULE");
            List<AlfaValueType> valTypes = new List<AlfaValueType>()
            {
                AlfaValueType.Boolean, AlfaValueType.Real, AlfaValueType.Text, AlfaValueType.DateTime,
                AlfaValueType.Reference, AlfaValueType.TimeSpan, AlfaValueType.String, AlfaValueType.Bindata,
                AlfaValueType.Statuses
            };
            // These properties are always left out of the list, whatever their type.
            List<string> propsToRemove = new List<string>()
            {
                "Name", "Stereotype",
                "RecurrencePattern", "Arguments"    
            };
            // Only global properties of the listed value types are offered, and each gets one row
            // with Include left unset.
            foreach (AlfaCore.AlfaProperty property in aClass.GlobalProperties)
            {
                if (valTypes.Contains(property.Type) && !propsToRemove.Contains(property.Name))
                {
                    var row = aDS.AddEmptyRow();
                    row.Values[0].Set(property.Name);
                }
            }

            return aDS;
        }

        /// <summary>
        /// Ticks Include for each property already in the report definition. Properties with no
        /// matching row are ignored, and a definition without properties changes nothing.
        /// </summary>
        public static void FillProperties(JSAdministrationViewReportDef reportDef, AlfaDataSet ds)
        {
            var searchProps = reportDef.CntxData?.Properties?.Properties;
            if(searchProps != null)
            { 
                foreach (DisplayProperty prop in searchProps)
                {
                    AlfaDataSetRow row = ds.FindRowByValue("PropertyName", prop.Name);
                    if (row != null)
                        row.Values[1].Set(true);
                }
            }
        }

        /// <summary>
        /// Finds the class a query searches: AQL goes through the Briritor parser, and anything
        /// else is treated as native SQL.
        /// </summary>
        public static AlfaClass GetClassFromQuery(AlfaModelSource ms, string aSql)
        {
            if (!AlfaSqlParser.IsAQL(aSql))
            {
                return GetClassFromNativeQuery(ms, aSql);
            }

            return GetClassFromBriritorQuery(ms, aSql);
        }

        /// <summary>
        /// Fills the query's parameters with empty references, parses it and takes the search
        /// root's class. For a non-standard query, the root's alias is looked up in ClassAliasList.
        /// Throws when parsing gives no search root or the class name is unknown.
        /// </summary>
        private static AlfaClass GetClassFromBriritorQuery(AlfaModelSource ms, string aSql)
        {
            aSql = AlfaSql.GetParametrizedSql(ms, aSql, AlfaReference.Empty, AlfaReference.Empty);

            var query = AlfaSqlParser.GetParser(aSql, ms).CreateQuery(aSql);

            if (query?.SearchRoot == null)
            {
                throw new AlfaSolutionException(ExtensionsTr.Translate("An error has occurred starting the Briritor query. Please try to run the Briritor query again."));
            }

            var className = query.IsStandardQuery ? query.SearchRoot.Name : (string)query.ClassAliasList[query.SearchRoot.Name];

            var aClass = ms.FindClassByName(className);

            if (aClass==null)
            {
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("Class {0} has not been found."), className));
            }

            return aClass;
        }

        /// <summary>
        /// Fills the native query's parameters with empty references and runs it. The class comes
        /// from the first non-empty reference in the first column of the result. Throws when no
        /// such reference exists or its class id is unknown.
        /// </summary>
        private static AlfaClass GetClassFromNativeQuery(AlfaModelSource ms, string aSql)
        {
            var nativeSql = new AlfaNativeSql(aSql, string.Empty);
            var parser = new NativeSqlParser(ms);
            parser.Parse(aSql);

            var parameters = parser.GetParams();

            parser.SetVars(nativeSql, parameters, AlfaReference.Empty, AlfaReference.Empty);

            aSql = nativeSql.Statement;

            // This executes the query against the database, so the cost depends on the query
            // itself.
            AlfaReference refClass = ms.GetDataSetSql(nativeSql).Rows.Cast<AlfaDataSetRow>().Select(row => new AlfaReference(row[0].ToString())).FirstOrDefault(r => !r.IsEmpty);

            if (AlfaReference.IsNullOrEmpty(refClass))
            {
                throw new AlfaSolutionException(ExtensionsTr.Translate("It was not possible to get the class reference from the native SQL query."));
            }

            var aClass = ms.FindClassById(refClass.ClassId);

            if (aClass == null)
            {
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("Class for reference {0} has not been found."), refClass));
            }

            return aClass;
        }

        /// <summary>
        /// False only when an executing user is set without an executing user profile; a job with
        /// no executing user passes.
        /// </summary>
        public static bool ValidateUserProfile(IAlfaContext aCntx, AlfaReference jobRef)
        {
            var executingUser = aCntx.GetRefValue(jobRef, "ExecutingUser");
            var executingUserProf = aCntx.GetRefValue(jobRef, "ExecutingUserProfile");

            if ( !AlfaReference.IsNullOrEmpty(executingUser) && AlfaReference.IsNullOrEmpty(executingUserProf))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets RESULT_VISIBLE_RESPONSE on the event inside its own in-memory transaction. A
        /// failure is logged and not thrown, so the caller carries on either way.
        /// </summary>
        public static void UpdateEventVisibleResponse(IAlfaContext Cntx, AlfaReference eventRef)
        {
            try
            {
                CommonUtils.UpdateInMemoryTransaction(Cntx, true);
                try
                {
                    Cntx.GetInstanceForUpdate(eventRef).PutValue("RESULT_VISIBLE_RESPONSE", true);
                }
                finally
                {
                    CommonUtils.UpdateInMemoryTransaction(Cntx, false);
                }
            }
            catch (Exception e)
            {
                FileHelper.WriteLogs(e.Message, Cntx.LogWriter, AlfaLogEntryType.ERROR);
            }
        }

        /// <summary>
        /// Reports whether the IDOC picker has data and, if so, which row is selected. An empty or
        /// null picker gives Update false; otherwise Idoc is the first selected row's reference, or
        /// null when none is selected.
        /// </summary>
        public static IdocInfo GetIdocInfo(AlfaDataSet ds)
        {
            var idocInfo = new IdocInfo();
            if (ds == null || ds.Count==0)
            {
                idocInfo.Update = false;
                return idocInfo;
            }

            idocInfo.Update = true;

            var row = ds.Rows.Find(r => r.IsSelected);

            idocInfo.Idoc = row?.Reference;
            return idocInfo;
        }

        /// <summary>
        /// Computes the next run and, if valid, stores it both on the instance and on the passed
        /// schedule, then registers a wake-up event. A job without a pattern, or one that has
        /// reached its occurrence limit, is left unchanged.
        /// </summary>
        public static void UpdateNextRunAndRegisterWakeUp(IAlfaContext aCntx, AlfaReference jobRef, GaldaTochedule jobSchedule)
        {
            if (jobSchedule.RecurrencePattern == null)
                return;
            // The DB time read here is only used for the comparison; GetNextRunTime fetches its
            // own.
            var dbTime = aCntx.GetDBTime();
            var nextRun = GetNextRunTime(aCntx, jobRef, jobSchedule.RecurrencePattern);
            //*****Validate it. Return here, do not update Next run time in this function*************
            if (nextRun == DateTime.MinValue)
            {
                var errorMsg = string.Format(ExtensionsTr.Tr(JSErrorMsg.MaxOccurence), jobRef);
                errorMsg = CommonUtils.GetCurrentMethodName() + errorMsg.GetExceptionMessage(AlfaExtensions.CORE);

                FileHelper.WriteToLogHelper(errorMsg, LogSubjects.WebApplication, LogHelperType.Error);

                return;
            }

            //if next run time is more than or equal to today's DB date then only add the sechudle and WUE is needed.
            if (nextRun >= dbTime.Date)
            {
                // The check above compares with midnight of today, not with the current time, so a
                // run time earlier today still gets stored and registered, e.g. 09:00 when the DB
                // time is 14:00. UpdateNextRunTime would reject that value.
                aCntx.PutValue(jobRef, "NextRunTime", nextRun);
                jobSchedule.NextRunTime = nextRun;
                JSManager.RegisterWakeUpEvent(aCntx, jobRef);
            }
            else
            {
                FileHelper.WriteToLogHelper(CommonUtils.GetCurrentMethodName() + ExtensionsTr.Tr(JSErrorMsg.InvalidSchedule).GetExceptionMessage(AlfaExtensions.CORE), LogSubjects.WebApplication, LogHelperType.Debug);
            }
        }

        /// <summary>
        /// Builds the pattern from the form, combining the range start date with the start time of
        /// day. Returns null for indirectly triggered jobs, which have no schedule of their own.
        /// </summary>
        public static JSRecurrencePattern GetRecurrencePattern(IAlfaContext aCntx, IAlfaView aView)
        {
            if (aCntx.GetBoolValue(aView.BaseReference, "IndirectlyTriggered"))
            {
                return null;
            }

            var tpStartTime = (AlfaControl) aView.FindControl("tpStartTime");
            var rbgRecurrencePatternControl = (AlfaControl) aView.FindControl("rbgRecurrencePattern");

            var rType = rbgRecurrencePatternControl.Data;

            if (string.IsNullOrWhiteSpace(rType))
            {
                throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoRecurrenceType));
            }


            var jsRecurrence = new JSRecurrencePattern();
            DateTime time = new AlfaCore.AlfaDateTimeValue(tpStartTime.Data).Datum;
            jsRecurrence.StartTime = time.ToShortTimeString();
            var jsRange = GetRange(aView);

            // Start is the range date plus the picked time, e.g. a date at midnight plus 08:30
            // gives 08:30 on that date.
            jsRecurrence.StartDateTime = jsRange.StartDate.AddTicks(time.TimeOfDay.Ticks);
            // The end gets the same time of day; with no end date the range's default DateTime
            // plus that time is stored.
            jsRecurrence.EndDateTime = jsRange.EndDate.AddTicks(time.TimeOfDay.Ticks);

            // The radio value must be a RecurrenceType member name, or Enum.Parse throws.
            var type = (RecurrenceGenerator.RecurrenceType) Enum.Parse(typeof(RecurrenceGenerator.RecurrenceType), rType);
            var jsRecurr = GetRecurrence(aView, type);

            jsRecurrence.Range = jsRange;
            jsRecurrence.Recurrence = jsRecurr;

            return jsRecurrence;
        }

        /// <summary>
        /// Checks only that a start date was entered, and skips even that for indirectly triggered
        /// jobs.
        /// </summary>
        public static void ValidateInput(IAlfaContext aCntx, IAlfaView aView)
        {
            var eStartDate = (AlfaControl)aView.FindControl("eStartDate");

            if (aCntx.GetBoolValue(aView.BaseReference, "IndirectlyTriggered"))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(eStartDate.Data))
            {
                throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoStartDate));
            }
        }

        /// <summary>
        /// Builds the event template shared by every argument type except ADIF export. Events are
        /// handled by JSEventHandler, finished externally, never executed immediately, and call
        /// OnEndEvent when they end.
        /// </summary>
        private static AEMF_AdifImportEventTemplate GetImportEventTemplate(IAlfaContext aCntx, GaldaTochedule jobSchedule)
        {
            var eventTemplate = new AEMF_AdifImportEventTemplate();
            eventTemplate.AssemblyName = "Briritor.Extensions.Core";
            eventTemplate.AssemblyClass = "Briritor.Extensions.Core.JobSchedule.JSEventHandler";
            eventTemplate.ConnectionType = AEMF_EventTemplate.ConnectionTypes.None;
            eventTemplate.FinishingMode = AEMF_EventTemplate.FinishingModes.FinishExternally;
            eventTemplate.SupportResulFeedback = true;
            eventTemplate.State = DefStates.Active;
            eventTemplate.ExecuteImmediately = false;

            eventTemplate.Scheme = jobSchedule.ADIF_SCHEME_NAME;
            eventTemplate.Verbose = jobSchedule.Verbose;

            eventTemplate.Name = jobSchedule.Name;
            eventTemplate.Priority = jobSchedule.TaskPriorityLevel;
            eventTemplate.NotificationType = jobSchedule.NotificationType;
            //Added for events Optimization

            if (!String.IsNullOrWhiteSpace(jobSchedule.ADIF_SCHEME_NAME))
            {
                 // Table usage from the ADIF scheme is added when the job has a scheme name.
                 var tables = new ADIF_SchemeManager(aCntx.ModelSource).ReadScheme(jobSchedule.ADIF_SCHEME_NAME)?.TablesUsage;
                eventTemplate.TablesUsage.Add(tables);
            }
            // The job's own table usage is added too, when it has any.
            var alfaUsageTables = AlfaTableUsageManager.GetTableUsage(aCntx, jobSchedule.REFSTR);
            if (alfaUsageTables.Count > 0)
            {
               var alfaTableUsage =  AlfaTableUsageManager.GetAlfaTableUsage(alfaUsageTables);
               eventTemplate.TablesUsage.Add(alfaTableUsage);
            }
               
            eventTemplate.AddOnEndMethod("OnEndEvent");
            return eventTemplate;
        }

        /// <summary>
        /// Same settings as GetImportEventTemplate, on the export template type.
        /// </summary>
        private static AEMF_AdifExportEventTemplate GetExportEventTemplate(IAlfaContext aCntx,
            GaldaTochedule jobSchedule)
        {
            var eventTemplate = new AEMF_AdifExportEventTemplate();
            eventTemplate.AssemblyName = "Briritor.Extensions.Core";
            eventTemplate.AssemblyClass = "Briritor.Extensions.Core.JobSchedule.JSEventHandler";
            eventTemplate.ConnectionType = AEMF_EventTemplate.ConnectionTypes.None;
            eventTemplate.FinishingMode = AEMF_EventTemplate.FinishingModes.FinishExternally;
            eventTemplate.SupportResulFeedback = true;
            eventTemplate.State = DefStates.Active;
            eventTemplate.ExecuteImmediately = false;

            eventTemplate.Scheme = jobSchedule.ADIF_SCHEME_NAME;
            eventTemplate.Verbose = jobSchedule.Verbose;
            eventTemplate.Name = jobSchedule.Name;

            eventTemplate.Priority = jobSchedule.TaskPriorityLevel;
            eventTemplate.NotificationType = jobSchedule.NotificationType;
            //Added for events Optimization
            
            if (!String.IsNullOrWhiteSpace(jobSchedule.ADIF_SCHEME_NAME))
            {
                var tables = new ADIF_SchemeManager(aCntx.ModelSource).ReadScheme(jobSchedule.ADIF_SCHEME_NAME)
                    ?.TablesUsage;
                eventTemplate.TablesUsage.Add(tables);
            }

            var alfaUsageTables = AlfaTableUsageManager.GetTableUsage(aCntx, jobSchedule.REFSTR);
            if (alfaUsageTables.Count > 0)
            {
                var alfaTableUsage = AlfaTableUsageManager.GetAlfaTableUsage(alfaUsageTables);
                eventTemplate.TablesUsage.Add(alfaTableUsage);
            }
            eventTemplate.AddOnEndMethod("OnEndEvent");
            return eventTemplate;
        }

        /// <summary>
        /// Moves the start time of every job by value hours. For each job it cancels its pending
        /// events, rewrites the stored pattern, recomputes NextRunTime and registers a new wake-up
        /// event, all in one transaction. For example, a start of 22:00 shifted by 3 becomes 01:00,
        /// and StartDateTime moves into the next day.
        /// </summary>
        public static void ShiftExecutionTime(IAlfaContext aCntx, int value)
        {
            var startMsg = "JSLog: ShiftExecutionTime Started";
            LogErrors(aCntx, startMsg);
            bool transOk = false;
            var startTime = DateTime.UtcNow;
            try
            {
                aCntx.StartTransaction();

                // With a value of 0 the method returns from inside the try, so finally ends the
                // just-started transaction with false and the end log line is not written.
                if (value == 0)
                {
                    //No shifting required i.e do not proceed.
                    return;
                }
                var jobSchedules = GelAllJobSchedule(aCntx);
                var dbTime = aCntx.GetDBTime();
                var countMsg = $"JSLog:Total number of jobs:{jobSchedules.Count};Shift:{value}";
                LogErrors(aCntx, countMsg);

                // Loads every job instance for update in one batch, so the loop below can fetch
                // each instance from instRefs without separate queries.
                var instRefs = new AlfaInstRefArray();
                instRefs.AddRange(jobSchedules.Select(job => new AlfaInstRef(job.REFSTR)).ToArray());
                aCntx.ModelSource.GetInstancesForUpdate(instRefs);

                foreach (var aJobSchedule in jobSchedules)
                {
                    var refJobSchedule = aJobSchedule.REFSTR;
                    // Pending events are canceled for every job, including jobs without a pattern
                    // that are not rescheduled.
                    JSUtility.CancelAllSchedule(aCntx, refJobSchedule);
                    var recPattern = aJobSchedule.RecurrencePattern;
                    if (aJobSchedule.RecurrencePattern != null)
                    {
                        // StartTime is stored as a short time string, so it is parsed, shifted and
                        // formatted again. StartDateTime, which GetNextRunTime uses, is shifted
                        // directly.
                        var jsStartTime = new AlfaCore.AlfaDateTimeValue(recPattern.StartTime).Datum;
                        jsStartTime = jsStartTime.AddHours(value);
                        recPattern.StartTime = jsStartTime.ToShortTimeString();
                        recPattern.StartDateTime = recPattern.StartDateTime.AddHours(value);

                        //Update arguments and save
                        var recPatternJson = JsonUtils.SerializeObject(recPattern);

                        // The new pattern JSON, next run and wake-up registration are only written
                        // when the batch load returned an instance for this job.
                        var aJSInstance = instRefs.Find(refJobSchedule).Instance;
                        if (aJSInstance != null)
                        {
                            aJSInstance.PutValue("RecurrencePattern", recPatternJson);

                            //Call Job schedule Utility function that updates Next run String and regster WUE
                            JSUtility.UpdateNextRunTime(aCntx, aJobSchedule, aJSInstance, dbTime);
                            // Runs after UpdateNextRunTime has written NextRunTime to the
                            // instance, and uses the same DB time as the rest of the batch.
                            JSManager.RegisterWakeUpEvent(aCntx, aJSInstance, dbTime);
                        }
                    }
                }

                transOk = true;
            }
            catch (Exception e)
            {
                // Any failure is logged, and the whole shift ends with false in finally, so no job
                // keeps a partial change.
                var msg = "JSLog:ShiftExecutionTime Error:" + e.Message;
                LogErrors(aCntx, msg);
                transOk = false;
            }
            finally
            {
                aCntx.EndTransaction(transOk);
            }

            var elapsed = DateTime.UtcNow.Subtract(startTime);
            var endMsg = $"JSLog:ShiftExecutionTime Ended in {elapsed.TotalSeconds} seconds.";
            LogErrors(aCntx, endMsg);
        }
        /// <summary>
        /// Method to log the messages and for trouble shooting purpose
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="msg"></param>
        public static void LogErrors(IAlfaContext cntx, string msg, AlfaLogEntryType logType = AlfaLogEntryType.NONE)
        {
            // Formats the message through APIExManager and writes it to the context's log, by
            // default with entry type NONE.
            msg = APIExManager.GetExceptionMessage(msg, AlfaExtensions.CORE);
            FileHelper.WriteLogs(msg, cntx.LogWriter, logType);
        }

        /// <summary>
        /// Returns the maintenance window the job would run into, or null. It checks the current DB
        /// time, then the expected end time, and then whether a window lies in between.
        /// </summary>
        public static MaintenanceWindow CheckMaintenanceWindow(IAlfaContext Cntx, AlfaReference baseObject)
        {
            GaldaTochedule jobSchedule = GetJobScheduleBasic(Cntx, baseObject);
            var dbTime = Cntx.GetDBTime();

            DateTime executionTime = dbTime;
            MaintenanceWindow mWindow = MVManager.IsInMaintenanceWindow(Cntx, executionTime);

            // With no expected duration (below 1 minute) only the start moment is checked.
            if (mWindow != null || jobSchedule.ExpectedExecutionTime < 1)
                return mWindow;

            // For example, an expected time of 45 minutes checks now, now plus 45 minutes, and
            // finally the span between the two.
            DateTime executionTimeMax = dbTime.AddMinutes(jobSchedule.ExpectedExecutionTime);
            mWindow = MVManager.IsInMaintenanceWindow(Cntx, executionTimeMax);
            if (mWindow != null)
                return mWindow;

            mWindow = MVManager.IsInMaintenanceWindow(Cntx, executionTime, executionTimeMax);

            return mWindow;
        }

        /// <summary>
        /// Creates 999 job schedules (x from 2 to 1000) named the base name followed by x, each a
        /// RescanColorRule job with the given pattern. Each one gets a stored next run and a
        /// wake-up event. The passed schedule object is reused and changed on each pass, so it ends
        /// with the last name and reference.
        /// </summary>
        public static void CreateDummyEvents(IAlfaContext Cntx, GaldaTochedule jobSchedule, JSRecurrencePattern recurrencePattern)
        {
            var sTemp = jobSchedule.Name;
            for (int x = 2; x <= 1000; x++)
            {
                var newInstance = Cntx.CreateInstance("ALFA_JOB_SCHEDULE");
                var eventRef = newInstance.Reference;
                jobSchedule.Name = sTemp + x.ToString();
                Cntx.PutValue(eventRef, "Name", jobSchedule.Name);
                Cntx.PutValue(eventRef, "Stereotype", "RescanColorRule");
                jobSchedule.RecurrencePattern = recurrencePattern;
                jobSchedule.REFSTR = eventRef;
                jobSchedule.Arguments.ArgumentType = ArgumentTypes.RescanColorRules;
                UpdateCommonValues(Cntx, eventRef, jobSchedule);
                UpdateNextRunAndRegisterWakeUp(Cntx, eventRef, jobSchedule);
            }
            
        }

        /// <summary>
        /// Resets jobs from the LockedJobs report: cancels their pending events, logs this,
        /// recomputes NextRunTime and registers a new wake-up event. A transaction is started and
        /// committed only when none was active.
        /// </summary>
        public static void ResumeAllJobs(IAlfaContext Cntx)
        {
            try
            {
                bool isTransStart = false;
                if (Cntx.ModelSource.GetActiveTransaction() == null)
                {
                    Cntx.StartTransaction();
                    isTransStart = true;
                }
                

                AlfaDataSet dsLockedJobs = AlfaReportExtensions.GetReportValueDataSet(Cntx, "LockedJobs", 60000);
                if (dsLockedJobs.Count > 0)
                    {
                    foreach (AlfaDataSetRow lr in dsLockedJobs.Rows)
                    {
                        JSUtility.CancelAllSchedule(Cntx, lr.Reference);
                        FileHelper.WriteLogs(APIExManager.GetExceptionMessage(string.Format(JSErrorMsg.CancelledJob, lr.Reference), AlfaExtensions.CORE), Cntx.LogWriter, AlfaLogEntryType.NONE);
                        // Passes false so UpdateNextRunTime opens no in-memory transaction of its
                        // own inside the one this method uses.
                        JSUtility.UpdateNextRunTime(Cntx, lr.Reference, false);
                        JSManager.RegisterWakeUpEvent(Cntx, lr.Reference);
                    }
                }

                // A transaction that was already active before the call is left for the caller to
                // end.
                if (isTransStart)
                    Cntx.EndTransaction(isTransStart);
            }
            catch (Exception e)
            {
                FileHelper.WriteLogs(e.Message, Cntx.LogWriter, AlfaLogEntryType.ERROR);
                // On any error the message is logged and the in-memory transaction is ended with
                // false.
                Cntx.ModelSource.EndInMemoryTransaction(false, false);
            }
        }

        /// <summary>
        /// Prepares the IDOC picker for the chosen file location and keeps it to a single
        /// selection. When the user has checked a second row, the new row wins and the previous one
        /// is unchecked. When editing with nothing selected, the saved location is preselected.
        /// </summary>
        public static void GetIdocDataSet(IAlfaContext Cntx, string jobStereoType,
            string fileLocation, AlfaPresentationDataSet anObject, AlfaDataSet dsIdoc, ref int TreeLevel, bool isEdit, AlfaReference prevIdoc, AlfaReference exIdocLocation)
        {
            AlfaClass aClass = null;
            List<AlfaDataSetRow> idocs = null;
            AlfaReference selecteDocLocation = null;
            // prevIdoc is a value parameter, so the reassignments here only steer the checks later
            // in this method; the caller's variable is not changed.
            if (dsIdoc != null)
            {
                idocs = dsIdoc.Rows.Where(r => r.IsSelected).ToList();
                // With more than one row selected, every row equal to the previous selection is
                // unchecked and the last other row becomes the selection.
                if (idocs != null && idocs.Count > 1)
                {
                    foreach (var id in idocs)
                    {
                        if (id.Reference.ToString().Equals(prevIdoc.ToString()))
                        {
                            id.IsSelected = false;
                        }
                        else
                        {
                            selecteDocLocation = id.Reference;
                        }
                    }

                    prevIdoc = selecteDocLocation;
                }
                else if (idocs != null && idocs.Count == 1)
                {
                    prevIdoc = idocs[0].Reference;
                }
            }

            // File-system locations need no tree, so any loaded picker data is cleared.
            if (!string.IsNullOrWhiteSpace(fileLocation))
            {
                switch (fileLocation)
                {
                    case "System Folder":
                    case "System File":
                        if (anObject.DataSet != null)
                        {
                            anObject.DataSet.Clear();
                        }

                        break;
                    // The IDOC location type also decides which class a preselected row must
                    // belong to: folders for IDOC Folder, documents for IDOC File.
                    case "IDOC Folder":
                        aClass = Cntx.FindClassByName("ALFA_IDOC_FOLDER");
                        if (dsIdoc != null)
                        {
                            anObject.DataSet = dsIdoc;
                        }
                        else
                        {
                            var config = new IDocManagerConfig(Cntx.ModelSource);
                            config.Init();
                            // The JobSchedule use case from the document manager config is passed
                            // on when configured; otherwise the tree is loaded without it. The
                            // boolean argument differs between the folder case (false) and the
                            // file case (true).
                            var usecase = config.UseCases.FirstOrDefault(s => s.Name.Equals("JobSchedule"));
                            if (usecase == null)
                            {
                                dsIdoc = JSDocManager.LoadDirectory(Cntx, ref TreeLevel,
                                    false);
                            }
                            else
                            {
                                dsIdoc = JSDocManager.LoadDirectory(Cntx, ref TreeLevel,
                                    false, usecase);
                            }

                            anObject.DataSet = dsIdoc;
                        }

                        break;

                    case "IDOC File":
                        aClass = Cntx.FindClassByName("ALFA_IDOCUMENT");
                        if (dsIdoc != null)
                        {
                            anObject.DataSet = dsIdoc;
                        }
                        else
                        {
                            var config = new IDocManagerConfig(Cntx.ModelSource);
                            config.Init();
                            var usecase = config.UseCases.FirstOrDefault(s => s.Name.Equals("JobSchedule"));
                            if (usecase == null)
                            {
                                dsIdoc = JSDocManager.LoadDirectory(Cntx, ref TreeLevel,
                                    true);
                            }
                            else
                            {
                                dsIdoc = JSDocManager.LoadDirectory(Cntx, ref TreeLevel,
                                    true, usecase);
                            }

                            anObject.DataSet = dsIdoc;
                        }

                        break;
                }
            }

            // For ADIF import, the saved location is only preselected when its class matches the
            // picker's folder or document class. Other job types preselect it without that check.
            if (jobStereoType.Equals("ADIFImport"))
            {
                if (isEdit && aClass != null && AlfaReference.IsNullOrEmpty(prevIdoc) &&
                    !AlfaReference.IsNullOrEmpty(exIdocLocation) && aClass.Id == exIdocLocation.ClassId)
                {
                    JSUtility.SetSelectedRow(anObject.DataSet, exIdocLocation);
                    prevIdoc = exIdocLocation;
                }
            }
            else
            {
                if (isEdit && AlfaReference.IsNullOrEmpty(prevIdoc) && !AlfaReference.IsNullOrEmpty(exIdocLocation))
                {
                    JSUtility.SetSelectedRow(anObject.DataSet, exIdocLocation);
                    prevIdoc = exIdocLocation;
                }
            }

            // Single selection is enforced both on the data set and on the presentation object.
            if (anObject.DataSet != null)
            {
                anObject.DataSet.SelectionMode = DataSetSelMode.Single;
            }

            anObject.MultiSelect = false;
        }

        /// <summary>
        /// Parses the state name and returns matching events, passing maxExecutionTime on to the
        /// query.
        /// </summary>
        public static AlfaDataSet GetExecutingEvents(IAlfaContext cntx, string state, int maxExecutionTime)
        {
            var stat = state.ToEnum<EventStates>();
            return JSDBQuery.GetEventsByState(cntx, stat, maxExecutionTime);
        }
    }
}
