/*
 * Declares the shared names the job-schedule editors use: scheme names, event templates, view
 * argument keys, translated labels, and the names of the controls on the schedule views.
 * JSConstants holds plain string and integer constants. JSConstantsTr holds label texts that are
 * passed through ExtensionsTr.Translate. JSControlNames pairs each control name with a constant
 * and groups the recurrence-related names into arrays, so a caller can act on one recurrence
 * mode's controls, or on all of them, with a single list.
 */
using System;
using ITPlanSolution;
using QuanoLix;
using AlfaCore;
using System.IO;
using Briritor.Extensions.Helpers;
using PrideRen;

namespace Briritor.Extensions.Core.JobSchedule
{
    /// <summary>
    /// Compile-time constants, so their values are copied into every assembly that uses them; a
    /// changed value only reaches callers when those are rebuilt.
    /// </summary>
    public class JSConstants
    {
        /// <summary>
        /// Has the same text as uargJobSchedule below, but the two constants are separate and can
        /// be changed independently.
        /// </summary>
        public const string IDocManagerUseCase = "JobSchedule";
        public const string propertyUSER_NAME = "USER_NAME";
        /// <summary>
        /// The two event template names below must match the events registered for waking the
        /// scheduler and for shifting execution times; a mismatch would stop those events from
        /// being matched.
        /// </summary>
        public const string jswakeUpEventTemplate = "JobScheduler_WakeUp";
        public const string jsShiftExecutionTimeEventTemplate = "JobScheduler_ShiftExecutionTime";
        /// <summary>
        /// A composite format string with two placeholders joined by a newline and a carriage
        /// return, so String.Format(EventLog, a, b) puts b on the line after a.
        /// </summary>
        public const string EventLog = "{0}\n\r{1}";
        public const string RescanIndicatorsSchemeName = "RescanIndicators";
        public const string RescanRescanColorRulesSchemeName = "RescanColorRules";
        public const string FullTextSearchUtilSchemeName = "FullTextSearchUtil";
        public const string ClearADIFSessionContentSchemeName = "ClearADIFSessionContent";
        public const string BatchJobExecutorSchemeName = "BatchJobExecutor";
        public const string WorkflowCommandPromptSchemeName = "WorkflowCommandPrompt";
        /// <summary>
        /// The Publication editor passes this name to JSDBQuery.GetADIFScheme; if no scheme with
        /// exactly this name exists, that editor's OnExitView throws instead of saving.
        /// </summary>
        public const string GeneratePublicationSchemeName = "GeneratePublication";
        /// <summary>
        /// Enum name that the Publication editor passes to CreateEnumDataSet to fill the
        /// document-category list.
        /// </summary>
        public const string EnumAlfaDocCategory = "AlfaDocCategory";
        public const int Delay = 5;
        public const string EventHandlerAssemblyName = "Briritor.Extensions.Core";
        /// <summary>
        /// A namespace-qualified class name stored as a literal. Because it is plain text, renaming
        /// or moving JSEventHandler does not update it automatically.
        /// </summary>
        public const string EventHandlerAssemblyClass = "Briritor.Extensions.Core.JobSchedule.JSEventHandler";
        public const string uargJobSchedule = "JobSchedule";
        public const string uargExecuteNow = "ExecuteNow";
        public const string DeadLockJobReport = "LockedJobs";
    }


    /// <summary>
    /// Static readonly fields, so each Translate call runs once, when the class is first used, and
    /// the result stays fixed for the rest of the process.
    /// </summary>
    public class JSConstantsTr
    {
        public static readonly string ColValueEvent = ExtensionsTr.Translate("Events", true); 
        public static readonly string ColValueStatus = ExtensionsTr.Translate("Job Run Status", true);
        public static readonly string ServerTime = ExtensionsTr.Translate("Jobs are scheduled and executed according to the database server time. Current server time is:", true); 
           
        /// <summary>
        /// Translated from the same source text as ServerTime, so both fields currently hold the
        /// same string.
        /// </summary>
        public static readonly string ServerTimeInView = ExtensionsTr.Translate("Jobs are scheduled and executed according to the database server time. Current server time is:", true);
        public static readonly string Folder = ExtensionsTr.Translate("Folder", false);
        public static readonly string File = ExtensionsTr.Translate("File", false);
    }

    #region Control Names
    /// <summary>
    /// The editors pass these strings to IAlfaView.FindControl, which looks controls up by name.
    /// Each value must therefore match the control name in the view definition, or the lookup finds
    /// nothing.
    /// </summary>
    public class JSControlNames
    {
        //FileLocation
        public const string ePath = "ePath";
        public const string fsLocation = "fsLocation";
        public const string cbFileLocation = "cbFileLocation";
        public const string tpStartTime = "tpStartTime";
        public const string PresentationIdoc = "PresentationIdoc";

        //Execute Log flag
        public const string cbVerboseLog = "cbVerboseLog";

        //Scheme
        public const string cbImportScheme = "cbImportScheme";
        public const string pADIFImportSchemeParameters = "pADIFImportSchemeParameters";

        //Rec. Pattern
        public const string rbgRecurrencePattern = "rbgRecurrencePattern";
        public const string pRecurrencePattern = "pRecurrencePattern";

        //Daily
        public const string pDaily = "pDaily";
        public const string eDailyInterval = "eDailyInterval";

        //WEEKLY
        public const string pWeek = "pWeek";
        public const string stWeek1 = "stWeek1";
        public const string eWeekInterval = "eWeekInterval";
        public const string cbWeekSunday = "cbWeekSunday";
        public const string cbWeekMonday = "cbWeekMonday";
        public const string cbWeekTuesday = "cbWeekTuesday";
        public const string cbWeekWednesday = "cbWeekWednesday";
        public const string cbWeekThursday = "cbWeekThursday";
        public const string cbWeekFriday = "cbWeekFriday";
        public const string cbWeekSaturday = "cbWeekSaturday";

        //Monthly
        public const string pMonth = "pMonth";
        public const string rbgMonthType = "rbgMonthType";
        public const string pMonthType = "pMonthType";
        public const string eAMonthDay = "eAMonthDay";
        public const string eAMonthInterval = "eAMonthInterval";
        public const string cbRMonthIndex = "cbRMonthIndex";
        public const string cbRMonthDaysOfWeek = "cbRMonthDaysOfWeek";
        public const string eRMonthInterval = "eRMonthInterval";

        //Range
        public const string pStartDate = "pStartDate";
        public const string eStartDate = "eStartDate";
        public const string pRange = "pRange";
        public const string rbgRangeType = "rbgRangeType";
        public const string eOccurence = "eOccurence";
        public const string eEndDate = "eEndDate";

        //Submit Job
        public const string pJobSchedules = "pJobSchedules";
        public const string ccbEventState = "ccbEventState";
        public const string eExEndDate = "eExEndDate";
        public const string eExStartDate = "eExStartDate";
        public const string ccbStereotype = "ccbStereotype";
        public const string eSearchName = "eSearchName";

        //Workflow Command Prompt
        public const string ePriority = "ePriority";
        //Shift execution time
        public const string eHours = "eHours";

        //SearchText
        public const string cbClass = "cbClass";

        //Indicator Rescan
        public const string cbEvaluationType = "cbEvaluationType";
        public const string cbIndicatorType = "cbIndicatorType";

        //Workflow Setup Rescan
        public const string cbReport = "cbReport";
        public const string btAddConfig = "btAddConfig";
        public const string pIndicatorConfig = "pIndicatorConfig";
        public const string cbNotificationType = "cbNotificationType";
        public const string pWorkflowConfig = "pWorkflowConfig";

        //Workflow Batch Job Editor
        public const string clbWorkflowBatchJobType = "clbWorkflowBatchJobType";
        public const string cbWorkflowBatchJobType = "cbWorkflowBatchJobType";
        public const string clbWorkflowRescanMode = "clbWorkflowRescanMode";

        //FullTextSearch
        public const string clbSearchGroup = "clbSearchGroup";
        public const string cbLanguage = "cbLanguage";
        public const string cbLevel = "cbLevel";

        //ClearSessionContent
        public const string eNoOfDays = "eNoOfDays";

        //GeneratePublication
        public const string cbScheme = "cbScheme";
        public const string cbPublication = "cbPublication";
        public const string esBaseObject = "esBaseObject";
        public const string cbDocCategory = "cbDocCategory";
        public const string cbATOReport = "cbATOReport";

        /// <summary>
        /// pHourly and cbHourly are declared further down. Using them here still works because they
        /// are const and are resolved at compile time, not in field-initialization order.
        /// </summary>
        public static string[] HourlyControls = new string[]
        {
            pHourly, cbHourly
        };

        public static string[] DailyControls = new string[] 
        {
            pDaily, eDailyInterval 
        };
        /// <summary>
        /// Holds the weekly panel, the interval field, all seven day checkboxes and stWeek1. The
        /// days are listed in a mixed order, so code that relies on their position in this array
        /// would get the wrong day.
        /// </summary>
        public static string[] WeeklyControls = new string[] 
        { 
            pWeek, eWeekInterval, cbWeekMonday, cbWeekThursday, cbWeekFriday,
            cbWeekSaturday, cbWeekSunday, cbWeekTuesday, cbWeekWednesday, stWeek1
        };
        /// <summary>
        /// The union of the two month sub-modes below, plus the month panel and the mode selector
        /// with its panel, so hiding this list hides every monthly input.
        /// </summary>
        public static string[] MonthlyControls = new string[]
        { 
            pMonth, rbgMonthType, pMonthType, eAMonthDay, eAMonthInterval, 
            cbRMonthIndex, cbRMonthDaysOfWeek, eRMonthInterval
        };
        /// <summary>
        /// Together with MonthlyTypeWeekDayControls, splits the monthly inputs by mode: this array
        /// holds the day-of-month inputs, the other holds week index, weekday and interval.
        /// </summary>
        public static string[] MonthlyTypeDateControls = new string[]
        {
            eAMonthDay, eAMonthInterval
        };
        public static string[] MonthlyTypeWeekDayControls = new string[]
        { 
            cbRMonthIndex, cbRMonthDaysOfWeek, eRMonthInterval
        };
        /// <summary>
        /// Holds the range-type selector and its occurrence and end-date inputs, but not the pRange
        /// or pStartDate panels.
        /// </summary>
        public static string[] RangeControls = new string[] 
        {
            rbgRangeType, eOccurence, eEndDate
        };

        //JS Details
        public const string cbJobClass = "cbJobClass";

        public const string eParams = "eParams";
        public const string cbTime = "cbTime";
        public const string edtPerson = "edtPerson";
        public const string pJSDetails = "pJSDetails";
        public const string memoError = "memoError";
        public const string pHourly = "pHourly";
        public const string cbHourly = "cbHourly"; 
        public const string pJobScheduleDependency = "pJobScheduleDependency";
        public const string pOnCompletionJobs = "pOnCompletionJobs";
        
        /// <summary>
        /// The union of the hourly, daily, weekly, monthly and range arrays, plus
        /// rbgRecurrencePattern, tpStartTime and eStartDate. The pRange, pStartDate and
        /// pRecurrencePattern panels are not included. If a control is added to one of the group
        /// arrays, it must also be added here.
        /// </summary>
        public static string[] AllScheduleControls = new string[]
        {
            pDaily, eDailyInterval, rbgRangeType, eOccurence, eEndDate,
            pWeek, eWeekInterval, cbWeekMonday, cbWeekThursday,
            cbWeekFriday, cbWeekSaturday, cbWeekSunday, cbWeekTuesday, 
            cbWeekWednesday, stWeek1, pMonth, rbgMonthType, pMonthType, 
            eAMonthDay, eAMonthInterval, cbRMonthIndex, cbRMonthDaysOfWeek,
            eRMonthInterval, rbgRecurrencePattern, tpStartTime, eStartDate,
            pHourly, cbHourly
        };
    }
    #endregion Control Names
}
