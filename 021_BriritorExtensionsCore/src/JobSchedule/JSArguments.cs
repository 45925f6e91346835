/*
 * Defines the data shapes for job schedules and their arguments, plus string-constant tables for
 * stored property names, stereotypes, workflow batch job keys and parameter names. JSArguments
 * turns its import argument object into a flat string dictionary keyed by the ADIFIArgs constants,
 * and SetArguments rebuilds that object from such a dictionary. GaldaTochedule gathers a
 * schedule's values together with a JSArguments and a JSRecurrencePattern, and the
 * ALFA_JOB_SCHEDULE constants mirror many of its property names. WorkflowBatchJobType and
 * WorkflowBatchJobParams map batch job keys to '@'-prefixed parameter names and back. MonthType
 * and TimeFilter build translated AlfaEnum value lists once, during type initialization.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using Briritor.Extensions.Helpers;
using AlfaCore.DatabaseTableUsageModel;
using Newtonsoft.Json;

namespace Briritor.Extensions.Core.JobSchedule
{
    /// <summary>
    /// Holds a schedule's arguments; only the import argument object takes part in the dictionary
    /// conversion, while ADIFExportArgs, UserArgs and SchemeParameters are just carried as
    /// properties.
    /// </summary>
    public class JSArguments
    {
        public JSArguments()
        {

        }

        /// <summary>
        /// Sets ArgumentType together with the argument object, so the parameterless GetArguments
        /// produces a non-empty dictionary for this instance without any further setup.
        /// </summary>
        public JSArguments(ADIFImportArgs ADIFImportArgs)
        {
            ArgumentType = ArgumentTypes.ADIFImport;
            this.ADIFImportArgs = ADIFImportArgs;
        }

        /// <summary>
        /// Setting this property alone does not change ArgumentType; both must agree before the
        /// parameterless GetArguments emits anything.
        /// </summary>
        public ADIFImportArgs ADIFImportArgs { get; set; }

        public ADIFExportArgs ADIFExportArgs { get; set; }

        public ArgumentTypes ArgumentType { get; set; }

        /// <summary>
        /// Kept as a separate string next to ArgumentType; nothing in this class derives either one
        /// from the other.
        /// </summary>
        public string ArgumentTypeString { get; set; }

        public UserArgs UserArgs { get; set; }

        public List<SchemeParameter> SchemeParameters { get; set; }

        /// <summary>
        /// Uses the caller's argumentType and ignores the ArgumentType property, so a caller can
        /// ask for import arguments whatever type is stored. Example: AlfaLoginName "u1" and Scheme
        /// "S1" give {"AlfaLoginName":"u1","Scheme":"S1"}; any other type, or a null
        /// ADIFImportArgs, gives an empty dictionary.
        /// </summary>
        public Dictionary<string, string> GetArguments(ArgumentTypes argumentType)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            // A fresh dictionary is built each call, so Add cannot hit a duplicate key; null
            // property values are stored as null entries.
            if (argumentType == ArgumentTypes.ADIFImport && ADIFImportArgs != null)
            {
                args.Add(ADIFIArgs.pAlfaLoginName, ADIFImportArgs.AlfaLoginName);
                args.Add(ADIFIArgs.pScheme, ADIFImportArgs.Scheme);
            }
            return args;
        }

        /// <summary>
        /// Same output as the overload above, but driven by the stored ArgumentType; None returns
        /// the empty dictionary straight away.
        /// </summary>
        public Dictionary<string, string> GetArguments()
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            if(ArgumentType == ArgumentTypes.None)
            {
                return args;
            }

            if (ArgumentType == ArgumentTypes.ADIFImport && ADIFImportArgs != null)
            {
                args.Add(ADIFIArgs.pAlfaLoginName, ADIFImportArgs.AlfaLoginName);
                args.Add(ADIFIArgs.pScheme, ADIFImportArgs.Scheme);
            }
            return args;
        }


        /// <summary>
        /// Inverse of GetArguments for the import type: it replaces ADIFImportArgs with a new
        /// object, which drops Verbose and FileName, and leaves ArgumentType unchanged. Other types
        /// do nothing.
        /// </summary>
        public void SetArguments(ArgumentTypes argumentType, Dictionary<string, string> args)
        {
            if (argumentType == ArgumentTypes.ADIFImport)
            {
                ADIFImportArgs = new ADIFImportArgs();
                // The dictionary indexer throws KeyNotFoundException if either key is absent, and
                // a null args throws before any value is read.
                ADIFImportArgs.AlfaLoginName = args[ADIFIArgs.pAlfaLoginName];
                ADIFImportArgs.Scheme = args[ADIFIArgs.pScheme];
            }
        }
    }

    /// <summary>
    /// Only Args is serialized to JSON; the constants name the keys placed inside Args, such as
    /// ExecuteNow, which JSManager sets to "true" for an immediate wake-up.
    /// </summary>
    public class UserArgs
    {
        [JsonIgnore]
        public const string ArgIspostponed = "Ispostponed";

        [JsonIgnore]
        public const string Delay = "Delay";

        [JsonIgnore]
        public const string NextWakeUp = "NextWakeUp";

        [JsonIgnore]
        public const string ExecuteNow = "ExecuteNow";

        [JsonIgnore]
        public const string ShiftTime = "ShiftTime";

        public Dictionary<string, string> Args { get; set; }
    }

    /// <summary>
    /// Type and TypeString are stored side by side and set independently.
    /// </summary>
    public class SchemeParameter
    {
        public string Name { get; set; }
        public AlfaValueType Type { get; set; }
        public string DefaultValue { get; set; }
        public string Value { get; set; }
        public string TypeString { get; set; }
    }

    /// <summary>
    /// A plain container; the recurrence rules themselves come from RecurrenceGenerator's enum
    /// types in JSRange and JSRecurrence.
    /// </summary>
    public class JSRecurrencePattern
    {
        public string StartTime { get; set; }
        public JSRange Range { get; set; }
        public JSRecurrence Recurrence { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
    }

    public class JSRange
    {
        public RecurrenceGenerator.EndDateType Type { get; set; }
        public string TypeString { get; set; }
        public int NumberOfOccurrences { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime StartDate { get; set; }
    }

    /// <summary>
    /// Each RecurrenceGenerator enum has a string twin (TypeString, IndexString, DayOfWeekString,
    /// PatternTypeString) that this class neither fills nor checks.
    /// </summary>
    public class JSRecurrence
    {
        public RecurrenceGenerator.RecurrenceType Type { get; set; }
        public string TypeString { get; set; }
        public int Interval { get; set; }
        public RecurrenceGenerator.MonthlySpecificDatePartOne Index { get; set; }
        public string IndexString { get; set; }
        public int Month { get; set; }
        public RecurrenceGenerator.SelectedDayOfWeekValues DaysOfWeek { get; set; }
        public RecurrenceGenerator.MonthlySpecificDatePartTwo DayOfWeek { get; set; }
        public string DayOfWeekString { get; set; }
        public int DayOfMonth { get; set; }
        public RecurrenceGenerator.PatternType PatternType { get; set; }
        public string PatternTypeString { get; set; }
    }

    /// <summary>
    /// In-memory view of one stored job schedule; reference-valued fields use AlfaReference and
    /// multi-valued links use AlfaRefArray.
    /// </summary>
    public class GaldaTochedule
    {
        /// <summary>
        /// Defaults to true for every new instance, so it only becomes false when set explicitly.
        /// </summary>
        public bool DeleteFile { get; set; } = true;

        /// <summary>
        /// Arguments is created up front so callers can set its members without a null check;
        /// RecurrencePattern and the references stay null until assigned.
        /// </summary>
        public GaldaTochedule()
        {
            Arguments = new JSArguments();
        }

        public AlfaReference REFSTR { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string Stereotype { get; set; }
        public AlfaReference ResponsibleUser { get; set; }
        public AlfaReference ExecutingUser { get; set; }
        public AlfaReference ExecutingUserProfile { get; set; }
        public AlfaReference ADIF_SCHEME { get; set; }
        public string ADIF_SCHEME_NAME { get; set; }
        public string FileLocationType { get; set; }
        public string FilePath { get; set; }
        public bool Verbose { get; set; }
        public string FileNameBase { get; set; }
        public string FileSuffix { get; set; }
        public AlfaReference IDOC { get; set; }
        public DateTime NextRunTime { get; set; }
        public JSRecurrencePattern RecurrencePattern { get; set; }
        public JSArguments Arguments { get; set; }
        public int MaxWaitTime { get; set; }
        public int ExpectedExecutionTime { get; set; }
        public int Priority { get; set; }
        public TaskPriorityLevel TaskPriorityLevel { get; set; }
        public bool IndirectlyTriggered { get; set; }
        public AlfaRefArray Dependency { get; set; }
        public AlfaRefArray OnCompleteJobs { get; set; }
        public NotificationType NotificationType { get; set; }
    }

    /// <summary>
    /// The constants are the dictionary keys JSArguments uses, and each equals the name of the
    /// matching property below.
    /// </summary>
    public class ADIFIArgs
    {
        public const string pAlfaLoginName = "AlfaLoginName";
        public const string pScheme = "Scheme";
        public const string pVerbose = "Verbose";
        public const string pFileName = "FileName";

        public string AlfaLoginName { get; set; }
        public string Scheme { get; set; }
        public bool Verbose { get; set; }
        public string FileName { get; set; }

    }

    /// <summary>
    /// Adds no members; the subclass only marks argument objects as belonging to import in
    /// JSArguments.
    /// </summary>
    public class ADIFImportArgs : ADIFIArgs
    {
        public ADIFImportArgs()
        {

        }

    }

    public class ADIFExportArgs : ADIFIArgs
    {
        public ADIFExportArgs()
        {

        }
    }

    /// <summary>
    /// Property names of the stored job schedule; JSManager passes pExecutingUser,
    /// pExecutingUserProfile and pNextRunTime to the context's value getters, so changing a value
    /// here changes which stored property is read.
    /// </summary>
    public class ALFA_JOB_SCHEDULE
    {
        public const string pName = "Name";
        public const string pFilePath = "FilePath";
        public const string pIDOC = "IDOC";
        public const string pNextRunTime = "NextRunTime";
        public const string pArguments = "Arguments";
        public const string pADIF_SCHEME = "ADIF_SCHEME";
        public const string pRecurrencePattern = "RecurrencePattern";
        public const string pFileLocationType = "FileLocationType";
        public const string pResponsibleUser = "ResponsibleUser";
        public const string pStereotype = "Stereotype";
        public const string pVerbose = "Verbose";
        public const string pFileNameBase = "FileNameBase";
        public const string pFileSuffix = "FileSuffix";
        public const string pADIF_SCHEME_NAME = "ADIF_SCHEME_NAME";
        public const string pMaxWaitTime = "MaxWaitTime";
        public const string pDependency = "Dependency";
        public const string pExpectedExecutionTime = "ExpectedExecutionTime";
        public const string pExecutingUser = "ExecutingUser";
        public const string pExecutingUserProfile = "ExecutingUserProfile";
        public const string pOnCompleteJobs = "OnCompleteJobs";
        public const string pIndirectlyTriggered = "IndirectlyTriggered";
        public const string pPriority = "Priority";
        public const string pNotification = "Notification";
    }

    public class ALFA_EVENT_BUS
    {
        public const string pName = "Name";
        public const string pEVENT_TYPE = "EVENT_TYPE";
        public const string pTRIGGER_TYPE = "TRIGGER_TYPE";
        public const string pEVENT_ARGS = "EVENT_ARGS";
        public const string pSTATE = "STATE";
        public const string pOCCURRENCE_TIME = "OCCURRENCE_TIME";
        public const string pMESSAGE = "MESSAGE";
        public const string pEXECUTION_TIME = "EXECUTION_TIME";
        public const string pCOMPLETION_TIME = "COMPLETION_TIME";
        public const string pBASE_OBJECT = "BASE_OBJECT";
        public const string pSTART_TIME = "START_TIME";
        public const string pCALLBACK_STATE = "CALLBACK_STATE";
        public const string pCALLBACK_MESSAGE = "CALLBACK_MESSAGE";
        public const string pCALLBACK_TIME = "CALLBACK_TIME";
        public const string pEXPECTED_EXECUTION_TIME = "EXPECTED_EXECUTION_TIME";
        public const string pRESULT_VISIBLE_RESPONSE = "RESULT_VISIBLE_RESPONSE";
    }

    /// <summary>
    /// Stereotype values are plain strings, compared as written.
    /// </summary>
    public class JobScheduleStereotype
    {
        public const string ADIFImport = "ADIFImport";
        public const string ADIFExport = "ADIFExport";
        public const string RescanIndicator = "RescanIndicator";
        public const string RescanColorRule = "RescanColorRule";
        public const string FullTextSearchUtil = "FullTextSearchUtil";
        public const string ClearADIFSessionContent = "ClearADIFSessionContent";
        public const string EvleVia = "EvleVia";
        public const string AlfaWorkflow = "AlfaWorkflow";
        public const string Publication = "Publication";
    }

    /// <summary>
    /// Values are stored text, including the space in "Date Time", so a comparison must match it
    /// exactly.
    /// </summary>
    public class FileSuffix
    {
        public const string None = "None";
        public const string DateTime = "Date Time";
        public const string Guid = "GUID";
    }

    /// <summary>
    /// The constructor and the JobRefs initializer create empty collections so filters can be added
    /// to without null checks; Properties stays null and MaxCount stays 0 until set.
    /// </summary>
    public class ViewFilters
    {
        public ViewFilters()
        {
            EventStates = new List<string>();
            Stereotype = new List<string>();
        }

        public List<string> EventStates { get; set; }
        public DateTime ExecutionStartTime { get; set; }
        public DateTime ExecutionEndTime { get; set; }
        public string Name { get; set; }
        public AlfaRefArray JobRefs { get; set; } = new AlfaRefArray();
        public string TimeFilter { get; set; }
        public AlfaReference ExecutingUser { get; set; }
        public int FilterLevel { get; set; }
        public List<string> Stereotype { get; set; }
        public List<DisplayProperty> Properties { get; set; }
        public int MaxCount { get; set; }
    }

    /// <summary>
    /// Pairs each batch job key with a display text; the texts are translated once when the type is
    /// first used.
    /// </summary>
    public class WorkflowBatchJobType
    {
        public const string AUTO = "Auto";
        public const string CHECK = "Check";
        public const string STEPCLOSURE = "StepClosure";
        public const string DELETEFINISHED = "DeleteFinished";
        public const string RESCANRESPONSIBILITY = "RescanResponsibility";
        public static readonly string AUTOTr = ExtensionsTr.Translate("Automatically Start Workflows", false);
        public static readonly string CHECKTr = ExtensionsTr.Translate("Expire Workflow Steps", false);
        public static readonly string STEPCLOSURETr = ExtensionsTr.Translate("Automatically Close Workflow Steps", false);
        public static readonly string DELETEFINISHEDTr = ExtensionsTr.Translate("Automatically Delete Finished Workflows", false);
        public static readonly string RESCANRESPONSIBILITYTr = ExtensionsTr.Translate("Reassign Workflow Responsibilities", false);

        public static string GetAlfaWorkflowParame(string batchJobType)
        {
            switch (batchJobType)
            {
                case AUTO:
                    return WorkflowBatchJobParams.AUTO;
                case CHECK:
                    return WorkflowBatchJobParams.CHECK;
                case DELETEFINISHED:
                    return WorkflowBatchJobParams.DELETEFINISHED;
                case STEPCLOSURE:
                    return WorkflowBatchJobParams.STEPCLOSURE;
                case RESCANRESPONSIBILITY:
                    return WorkflowBatchJobParams.RESCANRESPONSIBILITY;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Builds a one-column "Name" dataset with five rows in a fixed order; each cell holds the
        /// raw key as its value and the translated text in TranslatedDatum, with ExtensionsTr.Tr
        /// applied at each call.
        /// </summary>
        public static AlfaDataSet GetDataSet()
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.String, false);

            AlfaDataSetRow dr = ds.AddEmptyRow();
            // Column index 0 is the only column, the "Name" column added above.
            dr[0].Set(AUTO);
            dr[0].TranslatedDatum = ExtensionsTr.Tr(AUTOTr);

            dr = ds.AddEmptyRow();
            dr[0].Set(CHECK);
            dr[0].TranslatedDatum = ExtensionsTr.Tr(CHECKTr);

            dr = ds.AddEmptyRow();
            dr[0].Set(STEPCLOSURE);
            dr[0].TranslatedDatum = ExtensionsTr.Tr(STEPCLOSURETr);

            dr = ds.AddEmptyRow();
            dr[0].Set(DELETEFINISHED);
            dr[0].TranslatedDatum = ExtensionsTr.Tr(DELETEFINISHEDTr);

            dr = ds.AddEmptyRow();
            dr[0].Set(RESCANRESPONSIBILITY);
            dr[0].TranslatedDatum = ExtensionsTr.Tr(RESCANRESPONSIBILITYTr);
            return ds;
        }
    }

    /// <summary>
    /// The '@'-prefixed names used as workflow parameters.
    /// </summary>
    public class WorkflowBatchJobParams
    {
        public const string AUTO = "@Auto";
        public const string CHECK = "@Check";
        public const string STEPCLOSURE = "@StepClosure";
        public const string DELETEFINISHED = "@DeleteFinished";
        public const string RESCANRESPONSIBILITY = "@RescanResponsibility";
        /// <summary>
        /// Has no counterpart in WorkflowBatchJobType, so GetAlfaBatchJobType returns string.Empty
        /// for it.
        /// </summary>
        public const string RESCANRESPONSIBILITYMODE = "@RescanResponsibilityMode";

        public static string GetAlfaBatchJobType(string workflowParam)
        {
            switch (workflowParam)
            {
                case AUTO:
                    return WorkflowBatchJobType.AUTO;
                case CHECK:
                    return WorkflowBatchJobType.CHECK;
                case DELETEFINISHED:
                    return WorkflowBatchJobType.DELETEFINISHED;
                case STEPCLOSURE:
                    return WorkflowBatchJobType.STEPCLOSURE;
                case RESCANRESPONSIBILITY:
                    return WorkflowBatchJobType.RESCANRESPONSIBILITY;
                default:
                    return string.Empty;
            }
        }
    }

    public class RescanMode
    {
        public const string ResetDelegation = "ResetDelegation,,";
        public const string ReapplyStepDelegation = "ReapplyStepDelegation";
        public const string SkipDelegatedSteps = "SkipDelegatedSteps";
    }

    public class RescanIndicatorParams
    {
        public const string ClassName = "@ClassName";
        public const string EvaluationType = "@EvaluationType";
        public const string IndicatorType = "@IndicatorType";
        public const string Report = "@Report";
    }

    public class FullTextSearchUtilParams
    {
        public const string SearchGroupName = "@SearchGroupName";
        public const string Language = "@Language";
    }

    /// <summary>
    /// Static readonly fields are initialized in textual order before the static constructor body
    /// runs, so Date and WeekDay already hold translated text when the items are built.
    /// </summary>
    public static class MonthType
    {
        public static readonly string Date = ExtensionsTr.Translate("Date", true);
        public static readonly string WeekDay = ExtensionsTr.Translate("Weekday", true);
        /// <summary>
        /// A public static non-readonly field, so the instance can be replaced or its items changed
        /// by any caller.
        /// </summary>
        public static AlfaEnum Values = new AlfaEnum() { Name = "MonthType" };
        /// <summary>
        /// Runs once per application domain, so the items are added once and later reads share the
        /// same list.
        /// </summary>
        static MonthType()
        {
            AlfaEnumItem itemDate = new AlfaEnumItem { NativeValue = Date };
            AlfaEnumItem itemWeek = new AlfaEnumItem { NativeValue = WeekDay };
            Values.Items.AddItem(itemDate);
            Values.Items.AddItem(itemWeek);
        }
    }

    /// <summary>
    /// Same initialization pattern as MonthType: the translated strings are fixed at type
    /// initialization, and each item's NativeValue is that translated text, not a language-neutral
    /// key.
    /// </summary>
    public static class TimeFilter
    {
        public static readonly string Hrs = ExtensionsTr.Translate("Last 24 Hours", true);
        public static readonly string Week = ExtensionsTr.Translate("Last Week", true);
        public static readonly string Month = ExtensionsTr.Translate("Last Month", true);
        public static readonly string Range = ExtensionsTr.Translate("Date Range", true);
        public static AlfaEnum Values = new AlfaEnum() { Name = "TimeFilter" };
        /// <summary>
        /// Only the items added here appear in Values.Items; creating an AlfaEnumItem without
        /// AddItem does not list it.
        /// </summary>
        static TimeFilter()
        {
            AlfaEnumItem itemHrs = new AlfaEnumItem { NativeValue = Hrs };
            AlfaEnumItem itemWeek = new AlfaEnumItem { NativeValue = Week };
            AlfaEnumItem itemMonth = new AlfaEnumItem { NativeValue = Month };
            AlfaEnumItem itemRange = new AlfaEnumItem { NativeValue = Range };
            Values.Items.AddItem(itemHrs);
            Values.Items.AddItem(itemWeek);
            Values.Items.AddItem(itemMonth);
        }
    }
}
