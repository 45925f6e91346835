/*
 * Reads and writes project-level and task-level fields of an Aspose.Tasks project by a field name
 * given as a string, and also builds resource-assignment lists and field-type tables. A name is
 * first parsed case-insensitively into the PrjKey or TaskKey enum. On success, a switch picks the
 * matching Prj or Tsk key and reads it with the typed Get or writes it with Set. A name that fails
 * to parse sends reads to the project's custom properties or the task's extended attributes, while
 * writes ignore it. Every value that the four property methods read or write passes through
 * SafeConvert, which turns any conversion exception into default(T) instead of throwing. The class
 * holds no fields, so its methods share no state and can be called in any order.
 */
using System;
using Aspose.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Briritor.Extensions.MPPIntegration;
using QuanoLix;

namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    /// Nothing is cached between calls, so each result reflects the project or task as it is at
    /// call time. One instance can be reused across projects. ReadAssignmentsThroughResources is
    /// static and needs no instance at all.
    /// </summary>
    public class MppProjectHelper
    {
        /// <summary>
        /// Returns the project-level value named by sVal, converted to T. A name that parses as a
        /// PrjKey reads the built-in field, and any other name is looked up among the project's
        /// custom properties. For example, asking for string with "title" matches Title despite the
        /// casing and returns the text unchanged. Asking for int from the same field returns 0 for
        /// a non-numeric title, because SafeConvert swallows the FormatException.
        /// </summary>
        public T GetValueFromProjectProperty<T>(string sVal, Aspose.Tasks.Project anjProjMpp)
        {
            // Starts as string.Empty so that a name which parses but has no case below falls
            // through to a conversion of the empty string. An integer string such as "999", which
            // Enum.TryParse accepts as an undefined PrjKey value, is one example. The result is ""
            // for string, 0 for int and false for bool, since Int32.Parse("") and
            // Boolean.Parse("") both throw and are caught.
            object objRetValue = string.Empty;

            PrjKey oPrjMppKey;
            // With ignoreCase true, any casing of a member name parses, and so does any integer
            // string: "3" becomes whatever PrjKey member has the value 3 and never reaches the
            // custom-property lookup. A custom property whose name equals a PrjKey name in any
            // casing cannot be read through this method, because the built-in branch wins. A null
            // name makes TryParse return false and takes the else branch.
            if (Enum.TryParse(sVal, true, out oPrjMppKey))
            {
                // Each case reads one Prj key with the Get type argument for that field and boxes
                // the result into objRetValue. Case labels are matched by enum value, so their
                // order in this switch has no effect.
                switch (oPrjMppKey)
                {
                    case PrjKey.ShowProjectSummaryTask: //0
                        // The boxed bool converts to string as "True" or "False", the capitalised
                        // forms produced by bool.ToString. With T as int it becomes 1 or 0 through
                        // Convert.ToInt32(bool).
                        objRetValue = anjProjMpp.Get<bool>(Prj.ShowProjectSummaryTask);
                        break;
                    case PrjKey.SaveVersion: //1
                        // An int read here converts to string as its decimal digits, so 14 becomes
                        // "14". With T as double it becomes 14.0. With T as DateTime, Convert
                        // throws InvalidCastException and the caller receives DateTime.MinValue.
                        objRetValue = anjProjMpp.Get<int>(Prj.SaveVersion);
                        break;
                    case PrjKey.Uid: //2
                        // Read as text, so a caller wanting a number must request int and rely on
                        // Convert parsing that text in the current culture. Text containing
                        // anything but an optional sign, digits and surrounding white space gives
                        // 0.
                        objRetValue = anjProjMpp.Get<string>(Prj.Uid);
                        break;
                    case PrjKey.Title: //3
                        objRetValue = anjProjMpp.Get<string>(Prj.Title);
                        break;
                    case PrjKey.Subject: //4
                        objRetValue = anjProjMpp.Get<string>(Prj.Subject);
                        break;
                    case PrjKey.Category: //5
                        objRetValue = anjProjMpp.Get<string>(Prj.Category);
                        break;
                    case PrjKey.Company://6
                        objRetValue = anjProjMpp.Get<string>(Prj.Company);
                        break;
                    case PrjKey.Manager://7
                        objRetValue = anjProjMpp.Get<string>(Prj.Manager);
                        break;
                    case PrjKey.Author://8
                        objRetValue = anjProjMpp.Get<string>(Prj.Author); // string (Get method)
                        break;
                    case PrjKey.CreationDate://9 nullable
                        // A DateTime requested as string is formatted with the current culture.
                        // The same stored moment can therefore come back as different text on
                        // machines with different regional settings. Request T as DateTime to get
                        // the value unchanged.
                        objRetValue = anjProjMpp.Get<DateTime>(Prj.CreationDate);//  DateTime (Get method) / new DateTime (Set method) 
                        break;
                    case PrjKey.Revision://10 int number
                        objRetValue = anjProjMpp.Get<int>(Prj.Revision);// int number(Get method) / int number (Set method) 
                        break;
                    case PrjKey.LastSaved://11
                        objRetValue = anjProjMpp.Get<DateTime>(Prj.LastSaved);// DateTime (Get method)
                        break;
                    case PrjKey.ScheduleFromStart://12
                        // The boxed value keeps its Aspose NullableBool type rather than
                        // System.Boolean. What SafeConvert returns for another T is whatever
                        // Convert.ChangeType can make of that type, with default(T) when it
                        // cannot.
                        objRetValue = anjProjMpp.Get<NullableBool>(Aspose.Tasks.Prj.ScheduleFromStart);
                        break;
                    case PrjKey.StartDate://13 DateTime?/ new DateTime (Set method) 
                        objRetValue = anjProjMpp.Get<DateTime>(Prj.StartDate);//  DateTime (Get method) / new DateTime (Set method) 
                        break;
                    case PrjKey.FinishDate://14
                        objRetValue = anjProjMpp.Get<DateTime>(Prj.FinishDate);//  DateTime (Get method)
                        break;
                    case PrjKey.FyStartDate://15
                        // An enum value comes back unchanged when T is the same enum type. It
                        // comes back as the member name when T is string, and as the underlying
                        // number when T is int, all through the IConvertible implementation of
                        // System.Enum.
                        objRetValue = anjProjMpp.Get<Month>(Prj.FyStartDate);// CODE **  Aspose.Tasks.Month (Get method) / Aspose.Tasks.Month (Set method) MAP TO VALUES    public enum Month
                        break;
                    case PrjKey.CriticalSlackLimit://16 int number
                        // Like the other int fields, this value widens to long, double or decimal
                        // without loss. Narrowing can fail: T as short with a stored value above
                        // 32767 throws OverflowException inside Convert, and the caller gets 0.
                        objRetValue = anjProjMpp.Get<int>(Prj.CriticalSlackLimit);// int (Get method) / int (Set method) 
                        break;
                    case PrjKey.CurrencyDigits://17 int number
                        objRetValue = anjProjMpp.Get<int>(Prj.CurrencyDigits);//int number (Get method) / int number (Set method) 
                        break;
                    case PrjKey.CurrencySymbol://18
                        objRetValue = anjProjMpp.Get<string>(Prj.CurrencySymbol);//string (Get method) / string (Set method) 
                        break;
                    case PrjKey.CurrencyCode://19
                        objRetValue = anjProjMpp.Get<string>(Prj.CurrencyCode);//  string (Get method) / string (Set method)
                        break;
                    case PrjKey.CurrencySymbolPosition://20
                        objRetValue = anjProjMpp.Get<CurrencySymbolPositionType>(Prj.CurrencySymbolPosition);// CODE ** Aspose.Tasks.CurrencySymbolPositionType (Get method) / Aspose.Tasks.CurrencySymbolPositionType (Set method)
                        break;
                    case PrjKey.Calendar://21
                        // The calendar is an object reference, not a simple value. If it does not
                        // implement IConvertible, SafeConvert returns it only when T is exactly
                        // its runtime type, and otherwise returns null.
                        objRetValue = anjProjMpp.Get<Calendar>(Prj.Calendar); // Aspose.Tasks.Calendar + CODE **  (Get method)
                        break;
                    case PrjKey.DateFormat://22
                        objRetValue = anjProjMpp.Get<DateFormat>(Prj.DateFormat); // CODE ** Aspose.Tasks.DateFormat (Get method) / Aspose.Tasks.DateFormat (Set method)
                        break;
                    case PrjKey.DefaultStartTime://23
                        objRetValue = anjProjMpp.Get<DateTime>(Prj.DefaultStartTime);//  DateTime (Get method)
                        break;
                    case PrjKey.DefaultFinishTime://24
                        objRetValue = anjProjMpp.Get<DateTime>(Prj.DefaultFinishTime);//  DateTime (Get method)
                        break;
                    case PrjKey.MinutesPerDay://25 int number
                        // The minutes-per-day, minutes-per-week and days-per-month counts are read
                        // independently. No ratio between them is derived or checked here, so a
                        // caller needing hours per day must divide MinutesPerDay by 60 itself: 480
                        // gives 8.
                        objRetValue = anjProjMpp.Get<int>(Prj.MinutesPerDay);// int number (Get method) / int number (Set method) 
                        break;
                    case PrjKey.MinutesPerWeek://26int number
                        objRetValue = anjProjMpp.Get<int>(Prj.MinutesPerWeek);// int number (Get method) / int number (Set method) 
                        break;
                    case PrjKey.DaysPerMonth://27 int number
                        objRetValue = anjProjMpp.Get<int>(Prj.DaysPerMonth);// int number (Get method) / int number (Set method) 
                        break;
                    case PrjKey.DefaultTaskType://28
                        objRetValue = anjProjMpp.Get<Aspose.Tasks.TaskType>(Prj.DefaultTaskType);// CODE** Aspose.Tasks.TaskType (Get method) / Aspose.Tasks.TaskType (Set method)
                        break;
                    case PrjKey.DefaultFixedCostAccrual: //29
                        objRetValue = anjProjMpp.Get<CostAccrualType>(Prj.DefaultFixedCostAccrual);// CODE ** Aspose.Tasks.CostAccrualType (Get method) / Aspose.Tasks.CostAccrualType (Set method)
                        break;
                    case PrjKey.DefaultStandardRate://30
                        // Rates are read as double. With T as decimal, Convert keeps about 15
                        // significant digits. With T as int, Convert rounds half to even, so 12.5
                        // becomes 12 and 13.5 becomes 14.
                        objRetValue = anjProjMpp.Get<double>(Prj.DefaultStandardRate);//  double (Get method) / double (Set method)
                        break;
                    case PrjKey.DefaultOvertimeRate://31
                        objRetValue = anjProjMpp.Get<double>(Prj.DefaultOvertimeRate);// double (Get method) / double (Set method)
                        break;
                    case PrjKey.DurationFormat://32
                        objRetValue = anjProjMpp.Get<TimeUnitType>(Prj.DurationFormat);//CODE ** Aspose.Tasks.TimeUnitType (Get method) / Aspose.Tasks.TimeUnitType (Set method)
                        break;
                    case PrjKey.WorkFormat://33
                        objRetValue = anjProjMpp.Get<TimeUnitType>(Prj.WorkFormat);//CODE ** Aspose.Tasks.TimeUnitType (Get method) / Aspose.Tasks.TimeUnitType (Set method)
                        break;
                    case PrjKey.AreEditableActualCosts://34
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.AreEditableActualCosts);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.HonorConstraints://35
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.HonorConstraints);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.EarnedValueMethod://36
                        objRetValue = anjProjMpp.Get<EarnedValueMethodType>(Prj.EarnedValueMethod);//BOOLEAN CODE ** Aspose.Tasks.EarnedValueMethodType (Get method) / Aspose.Tasks.EarnedValueMethodType (Set method)
                        break;
                    case PrjKey.InsertedProjectsLikeSummary://37
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.InsertedProjectsLikeSummary);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.MultipleCriticalPaths://38
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.MultipleCriticalPaths);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.NewTasksEffortDriven://39
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.NewTasksEffortDriven);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.NewTasksEstimated://40
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.NewTasksEstimated);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.SplitsInProgressTasks://41
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.SplitsInProgressTasks);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.SpreadActualCost://42
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.SpreadActualCost);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.SpreadPercentComplete://43
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.SpreadPercentComplete);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.TaskUpdatesResource://44
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.TaskUpdatesResource);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.FiscalYearStart://45
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.FiscalYearStart);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.WeekStartDay://46
                        // Handled like FyStartDate above: request DayType to get the enum value
                        // itself, or string to get its member name.
                        objRetValue = anjProjMpp.Get<DayType>(Prj.WeekStartDay);// CODE** Aspose.Tasks.DayType (Get method) / Aspose.Tasks.DayType (Set method)
                        break;
                    case PrjKey.MoveCompletedEndsBack://47
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.MoveCompletedEndsBack);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.MoveRemainingStartsBack://48
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.MoveRemainingStartsBack);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.MoveRemainingStartsForward://49
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.MoveRemainingStartsForward);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.MoveCompletedEndsForward://50
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.MoveCompletedEndsForward);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.BaselineForEarnedValue://51
                        objRetValue = anjProjMpp.Get<BaselineType>(Prj.BaselineForEarnedValue);//BOOLEAN CODE ** Aspose.Tasks.BaselineType (Get method) / Aspose.Tasks.BaselineType (Set method)
                        break;
                    case PrjKey.AutoAddNewResourcesAndTasks://52
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.AutoAddNewResourcesAndTasks);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.StatusDate://53
                        objRetValue = anjProjMpp.Get<DateTime>(Prj.StatusDate);//  DateTime (Get method)
                        break;
                    case PrjKey.CurrentDate://54
                        objRetValue = anjProjMpp.Get<DateTime>(Prj.CurrentDate);// DateTime (Get method)
                        break;
                    case PrjKey.MicrosoftProjectServerURL://55
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.MicrosoftProjectServerURL);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.Autolink://56
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.Autolink);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.NewTaskStartDate://57
                        objRetValue = anjProjMpp.Get<TaskStartDateType>(Prj.NewTaskStartDate);//BOOLEAN CODE ** Aspose.Tasks.TaskStartDateType (Get method) / Aspose.Tasks.TaskStartDateType (Set method)
                        break;
                    case PrjKey.DefaultTaskEVMethod://58
                        objRetValue = anjProjMpp.Get<EarnedValueMethodType>(Prj.DefaultTaskEVMethod);//BOOLEAN CODE ** Aspose.Tasks.EarnedValueMethodType (Get method) / Aspose.Tasks.EarnedValueMethodType (Set method)
                        break;
                    case PrjKey.ExtendedCreationDate://59
                        objRetValue = anjProjMpp.Get<DateTime>(Prj.ExtendedCreationDate);// DateTime (Get method)
                        break;
                    case PrjKey.ActualsInSync://60
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.ActualsInSync);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.ProjectExternallyEdited://61
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.ProjectExternallyEdited);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.RemoveFileProperties://62
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.RemoveFileProperties);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.AdminProject://63
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.AdminProject);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.Name://64
                        // Name and Title are separate keys read independently. This class never
                        // copies one into the other, so they can hold different text.
                        objRetValue = anjProjMpp.Get<string>(Prj.Name);//  string (Get method) / string (Set method)
                        break;
                    case PrjKey.TimescaleStart://65
                        objRetValue = anjProjMpp.Get<DateTime>(Prj.TimescaleStart);//  DateTime (Get method) / new DateTime (Set method)
                        break;
                    case PrjKey.TimescaleFinish://66
                        objRetValue = anjProjMpp.Get<DateTime>(Prj.TimescaleFinish);// DateTime (Get method) / new DateTime (Set method)
                        break;
                    case PrjKey.Comments://67
                        objRetValue = anjProjMpp.Get<string>(Prj.Comments);// string (Get method) / string (Set method)
                        break;
                    case PrjKey.Keywords://68
                        objRetValue = anjProjMpp.Get<string>(Prj.Keywords);// string (Get method) / string (Set method)
                        break;
                    case PrjKey.Template://69
                        objRetValue = anjProjMpp.Get<string>(Prj.Template);// string (Get method) / string (Set method)
                        break;
                    case PrjKey.LastAuthor://70
                        objRetValue = anjProjMpp.Get<string>(Prj.LastAuthor);//  string (Get method) /string (Set method)
                        break;
                    case PrjKey.LastPrinted://71
                        objRetValue = anjProjMpp.Get<DateTime>(Prj.LastPrinted);//  DateTime (Get method)
                        break;
                    case PrjKey.HyperlinkBase://72
                        objRetValue = anjProjMpp.Get<string>(Prj.HyperlinkBase);//  string (Get method) / string (Set method)
                        break;
                    case PrjKey.NewTasksAreManual://73
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.NewTasksAreManual);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.UpdateManuallyScheduledTasksWhenEditingLinks://74
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.UpdateManuallyScheduledTasksWhenEditingLinks); //  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.KeepTaskOnNearestWorkingTimeWhenMadeAutoScheduled://75
                        objRetValue = anjProjMpp.Get<NullableBool>(Prj.KeepTaskOnNearestWorkingTimeWhenMadeAutoScheduled);//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                }
            }
            else
            {
                // A name that is not a PrjKey is treated as a custom property name.
                // ReadProjectCustomFields gives string.Empty when no property matches, so a
                // misspelt built-in name yields the empty-string conversion rather than an error.
                objRetValue = ReadProjectCustomFields(sVal, anjProjMpp);
                // Returns straight away and skips the null substitution below. A custom property
                // whose Value is null therefore reaches SafeConvert as null: reference types get
                // null, and value types get default(T), because Convert.ChangeType throws when
                // asked to turn null into a value type.
                return SafeConvert<T>(objRetValue);
            }

            // A built-in read that returns null is replaced by string.Empty before conversion.
            // String callers get "" rather than null, and numeric callers get 0.
            if (objRetValue == null)// NULL VALUE COMPARE
                return SafeConvert<T>(string.Empty);
            else
                return SafeConvert<T>(objRetValue);
        }

        /// <summary>
        /// Writes sVal, converted to the field's type, into the project field named by sPropName. A
        /// name that does not parse, or that parses to a value with no case, leaves the project
        /// unchanged and raises no error. Custom properties are not written by this method. The
        /// parameter order is value first and name second, the reverse of the getter. Swapping them
        /// usually parses the value text as a key name and silently writes nothing.
        /// </summary>
        public Aspose.Tasks.Project SetProjectProperties(object sVal, string sPropName, Aspose.Tasks.Project oAsposeMppProj)
        {

            PrjKey oPrjMppKey;
            // Parsing follows the same rules as the getter: case is ignored and integer strings
            // are accepted. A numeric sPropName such as "3" therefore writes whichever PrjKey
            // member has the value 3.
            if (Enum.TryParse(sPropName, true, out oPrjMppKey))
            {
                // Each case converts sVal with SafeConvert to the type that field holds and passes
                // it to Set. A conversion failure yields default(T), so bad input overwrites the
                // field with 0, false, null or DateTime.MinValue instead of keeping the old value.
                switch (oPrjMppKey)
                {
                    case PrjKey.ShowProjectSummaryTask: //0 Set 
                        // Convert parses "true" and "false" in any casing, with surrounding white
                        // space allowed, and treats a boxed number as true when it is nonzero. A
                        // string such as "yes" or "1" fails to parse and writes false.
                        oAsposeMppProj.Set(Prj.ShowProjectSummaryTask, this.SafeConvert<bool>(sVal));
                        break;
                    case PrjKey.SaveVersion: //1 Set
                        // Strings are parsed as Int32 in the current culture. "1.0" and "1e3" both
                        // fail and write 0. A boxed double 2.5 instead rounds half to even and
                        // writes 2.
                        oAsposeMppProj.Set(Prj.SaveVersion, SafeConvert<int>(sVal));
                        break;
                    case PrjKey.Uid: //2 Set
                        // For string fields, a non-string sVal is turned into text with the
                        // current culture, so the int 7 is written as "7". A null sVal passes
                        // through Convert.ChangeType as null and is handed to Set as null.
                        oAsposeMppProj.Set(Prj.Uid, this.SafeConvert<string>(sVal));
                        break;
                    case PrjKey.Title: //3 Set
                        oAsposeMppProj.Set(Prj.Title, this.SafeConvert<string>(sVal));
                        break;
                    case PrjKey.Subject: //4 Set
                        oAsposeMppProj.Set(Prj.Subject, this.SafeConvert<string>(sVal));
                        break;
                    case PrjKey.Category: //5 Set
                        oAsposeMppProj.Set(Prj.Category, this.SafeConvert<string>(sVal));
                        break;
                    case PrjKey.Company://6 Set
                        oAsposeMppProj.Set(Prj.Company, this.SafeConvert<string>(sVal));
                        break;
                    case PrjKey.Manager://7 Set
                        oAsposeMppProj.Set(Prj.Manager, this.SafeConvert<string>(sVal));
                        break;
                    case PrjKey.Author://8 Set
                        oAsposeMppProj.Set(Prj.Author, this.SafeConvert<string>(sVal)); // string (Get method)
                        break;
                    case PrjKey.CreationDate://9 Set
                        // Date text is parsed with the current culture, so the order of day and
                        // month in a numeric date depends on regional settings. A DateTime passed
                        // as sVal is kept as it is, and unparseable text writes DateTime.MinValue.
                        oAsposeMppProj.Set(Prj.CreationDate, this.SafeConvert<DateTime>(sVal));//  DateTime (Get method) / new DateTime (Set method) 
                        break;
                    case PrjKey.Revision://10 Set
                        oAsposeMppProj.Set(Prj.Revision, this.SafeConvert<int>(sVal));// int number(Get method) / int number (Set method) 
                        break;
                    case PrjKey.LastSaved://11 Set
                        oAsposeMppProj.Set(Prj.LastSaved, this.SafeConvert<DateTime>(sVal));// DateTime (Get method)
                        break;
                    case PrjKey.ScheduleFromStart://12
                        // SafeConvert first produces a plain bool, which is false when the input
                        // fails to parse. That bool is then explicitly cast to NullableBool for
                        // the Set call.
                        oAsposeMppProj.Set((Prj.ScheduleFromStart), (NullableBool)SafeConvert<bool>(sVal));
                        break;
                    case PrjKey.StartDate://13 
                        oAsposeMppProj.Set(Prj.StartDate, this.SafeConvert<DateTime>(sVal));//  DateTime (Get method) / new DateTime (Set method) 
                        break;
                    case PrjKey.FinishDate://14
                        oAsposeMppProj.Set(Prj.FinishDate, SafeConvert<DateTime>(sVal));//  DateTime (Get method)
                        break;
                    case PrjKey.FyStartDate://15
                        oAsposeMppProj.Set(Prj.FyStartDate, SafeConvert<Month>(sVal));// CODE **  Aspose.Tasks.Month (Get method) / Aspose.Tasks.Month (Set method) MAP TO VALUES    public enum Month
                        break;
                    case PrjKey.CriticalSlackLimit://16 int number
                        oAsposeMppProj.Set(Prj.CriticalSlackLimit, SafeConvert<int>(sVal));// int (Get method) / int (Set method) 
                        break;
                    case PrjKey.CurrencyDigits://17 int number
                        oAsposeMppProj.Set(Prj.CurrencyDigits, SafeConvert<int>(sVal));//int number (Get method) / int number (Set method) 
                        break;
                    case PrjKey.CurrencySymbol://18
                        oAsposeMppProj.Set(Prj.CurrencySymbol, this.SafeConvert<string>(sVal));//string (Get method) / string (Set method) 
                        break;
                    case PrjKey.CurrencyCode://19
                        oAsposeMppProj.Set(Prj.CurrencyCode, this.SafeConvert<string>(sVal));//  string (Get method) / string (Set method)
                        break;
                    case PrjKey.CurrencySymbolPosition://20
                        oAsposeMppProj.Set(Prj.CurrencySymbolPosition, SafeConvert<CurrencySymbolPositionType>(sVal));// CODE ** Aspose.Tasks.CurrencySymbolPositionType (Get method) / Aspose.Tasks.CurrencySymbolPositionType (Set method)
                        break;
                    case PrjKey.Calendar://21
                        oAsposeMppProj.Set(Prj.Calendar, SafeConvert<Calendar>(sVal)); // Aspose.Tasks.Calendar + CODE **  (Get method)
                        break;
                    case PrjKey.DateFormat://22
                        oAsposeMppProj.Set(Prj.DateFormat, SafeConvert<DateFormat>(sVal)); // CODE ** Aspose.Tasks.DateFormat (Get method) / Aspose.Tasks.DateFormat (Set method)
                        break;
                    case PrjKey.DefaultStartTime://23
                        oAsposeMppProj.Set(Prj.DefaultStartTime, this.SafeConvert<DateTime>(sVal));//  DateTime (Get method)
                        break;
                    case PrjKey.DefaultFinishTime://24
                        oAsposeMppProj.Set(Prj.DefaultFinishTime, this.SafeConvert<DateTime>(sVal));//  DateTime (Get method)
                        break;
                    case PrjKey.MinutesPerDay://25 int number
                        oAsposeMppProj.Set(Prj.MinutesPerDay, SafeConvert<int>(sVal));// int number (Get method) / int number (Set method) 
                        break;
                    case PrjKey.MinutesPerWeek://26int number
                        oAsposeMppProj.Set(Prj.MinutesPerWeek, SafeConvert<int>(sVal));// int number (Get method) / int number (Set method) 
                        break;
                    case PrjKey.DaysPerMonth://27 int number
                        oAsposeMppProj.Set(Prj.DaysPerMonth, SafeConvert<int>(sVal));//int number (Get method) / int number (Set method) 
                        break;
                    case PrjKey.DefaultTaskType://28
                        oAsposeMppProj.Set(Prj.DefaultTaskType, SafeConvert<TaskType>(sVal));//// CODE** Aspose.Tasks.TaskType (Get method) / Aspose.Tasks.TaskType (Set method)
                        break;
                    case PrjKey.DefaultFixedCostAccrual: //29
                        oAsposeMppProj.Set(Prj.DefaultFixedCostAccrual, SafeConvert<CostAccrualType>(sVal));// CODE ** Aspose.Tasks.CostAccrualType (Get method) / Aspose.Tasks.CostAccrualType (Set method)
                        break;
                    case PrjKey.DefaultStandardRate://30
                        // Text is read with the current culture's decimal and group separators, so
                        // the same string can give a different number, or 0 on failure, under
                        // another regional setting. A boxed decimal or int converts to double
                        // directly.
                        oAsposeMppProj.Set(Prj.DefaultStandardRate, SafeConvert<double>(sVal));//   double (Get method) / double (Set method)
                        break;
                    case PrjKey.DefaultOvertimeRate://31
                        oAsposeMppProj.Set(Prj.DefaultOvertimeRate, SafeConvert<double>(sVal));//  double (Get method) / double (Set method)
                        break;
                    case PrjKey.DurationFormat://32
                        oAsposeMppProj.Set(Prj.DurationFormat, SafeConvert<Aspose.Tasks.TimeUnitType>(sVal));//CODE ** Aspose.Tasks.TimeUnitType (Get method) / Aspose.Tasks.TimeUnitType (Set method)
                        break;
                    case PrjKey.WorkFormat://33
                        oAsposeMppProj.Set(Prj.WorkFormat, SafeConvert<Aspose.Tasks.TimeUnitType>(sVal));//CODE ** Aspose.Tasks.TimeUnitType (Get method) / Aspose.Tasks.TimeUnitType (Set method)
                        break;
                    case PrjKey.AreEditableActualCosts://34
                        // As with the other flag setters below, the value passed to Set comes from
                        // SafeConvert<bool>, so unparseable text writes false.
                        oAsposeMppProj.Set(Prj.AreEditableActualCosts, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.HonorConstraints://35
                        oAsposeMppProj.Set(Prj.HonorConstraints, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.EarnedValueMethod://36
                        oAsposeMppProj.Set(Prj.EarnedValueMethod, SafeConvert<EarnedValueMethodType>(sVal));//BOOLEAN CODE ** Aspose.Tasks.EarnedValueMethodType (Get method) / Aspose.Tasks.EarnedValueMethodType (Set method)
                        break;
                    case PrjKey.InsertedProjectsLikeSummary://37
                        oAsposeMppProj.Set(Prj.InsertedProjectsLikeSummary, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.MultipleCriticalPaths://38
                        oAsposeMppProj.Set(Prj.MultipleCriticalPaths, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.NewTasksEffortDriven://39
                        oAsposeMppProj.Set(Prj.NewTasksEffortDriven, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.NewTasksEstimated://40
                        oAsposeMppProj.Set(Prj.NewTasksEstimated, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.SplitsInProgressTasks://41
                        oAsposeMppProj.Set(Prj.SplitsInProgressTasks, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.SpreadActualCost://42
                        oAsposeMppProj.Set(Prj.SpreadActualCost, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.SpreadPercentComplete://43
                        oAsposeMppProj.Set(Prj.SpreadPercentComplete, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.TaskUpdatesResource://44
                        oAsposeMppProj.Set(Prj.TaskUpdatesResource, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.FiscalYearStart://45
                        oAsposeMppProj.Set(Prj.FiscalYearStart, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.WeekStartDay://46
                        oAsposeMppProj.Set(Prj.WeekStartDay, SafeConvert<DayType>(sVal));//// CODE** Aspose.Tasks.DayType (Get method) / Aspose.Tasks.DayType (Set method)
                        break;
                    case PrjKey.MoveCompletedEndsBack://47
                        oAsposeMppProj.Set(Prj.MoveCompletedEndsBack, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.MoveRemainingStartsBack://48
                        oAsposeMppProj.Set(Prj.MoveRemainingStartsBack, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.MoveCompletedEndsForward://50
                        oAsposeMppProj.Set(Prj.MoveCompletedEndsForward, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.BaselineForEarnedValue://51
                        oAsposeMppProj.Set(Prj.BaselineForEarnedValue, SafeConvert<BaselineType>(sVal));//BOOLEAN CODE ** Aspose.Tasks.BaselineType (Get method) / Aspose.Tasks.BaselineType (Set method)
                        break;
                    // This case follows BaselineForEarnedValue instead of MoveRemainingStartsBack.
                    // Switch labels are matched by value, so the position changes nothing.
                    case PrjKey.MoveRemainingStartsForward://49
                        oAsposeMppProj.Set(Prj.MoveRemainingStartsForward, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.AutoAddNewResourcesAndTasks://52
                        oAsposeMppProj.Set(Prj.AutoAddNewResourcesAndTasks, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.StatusDate://53
                       oAsposeMppProj.Set(Prj.StatusDate, SafeConvert<DateTime>(sVal));//  DateTime (Get method)
                        break;
                    case PrjKey.CurrentDate://54
                        oAsposeMppProj.Set(Prj.CurrentDate, SafeConvert<DateTime>(sVal));// DateTime (Get method)
                        break;
                    case PrjKey.MicrosoftProjectServerURL://55
                        oAsposeMppProj.Set(Prj.MicrosoftProjectServerURL, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.Autolink://56
                        oAsposeMppProj.Set(Prj.Autolink, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.NewTaskStartDate://57
                        oAsposeMppProj.Set(Prj.NewTaskStartDate, SafeConvert<TaskStartDateType>(sVal));//BOOLEAN CODE ** Aspose.Tasks.TaskStartDateType (Get method) / Aspose.Tasks.TaskStartDateType (Set method)
                        break;
                    case PrjKey.DefaultTaskEVMethod://58
                        oAsposeMppProj.Set(Prj.DefaultTaskEVMethod, SafeConvert<EarnedValueMethodType>(sVal));//BOOLEAN CODE ** Aspose.Tasks.EarnedValueMethodType (Get method) / Aspose.Tasks.EarnedValueMethodType (Set method)
                        break;
                    case PrjKey.ExtendedCreationDate://59
                        oAsposeMppProj.Set(Prj.ExtendedCreationDate, SafeConvert<DateTime>(sVal));// DateTime (Get method)
                        break;
                    case PrjKey.ActualsInSync://60
                        oAsposeMppProj.Set(Prj.ActualsInSync, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.ProjectExternallyEdited://61
                        oAsposeMppProj.Set(Prj.ProjectExternallyEdited, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.RemoveFileProperties://62
                        oAsposeMppProj.Set(Prj.RemoveFileProperties, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.AdminProject://63
                        oAsposeMppProj.Set(Prj.AdminProject, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.Name://64
                        oAsposeMppProj.Set(Prj.Name, this.SafeConvert<string>(sVal));//  string (Get method) / string (Set method)
                        break;
                    case PrjKey.TimescaleStart://65
                        oAsposeMppProj.Set(Prj.TimescaleStart, SafeConvert<DateTime>(sVal));//  DateTime (Get method) / new DateTime (Set method)
                        break;
                    case PrjKey.TimescaleFinish://66
                        oAsposeMppProj.Set(Prj.TimescaleFinish, SafeConvert<DateTime>(sVal));//  DateTime (Get method) / new DateTime (Set method)
                        break;
                    case PrjKey.Comments://67
                       oAsposeMppProj.Set(Prj.Comments, SafeConvert<string>(sVal));//  string (Get method) / string (Set method)
                        break;
                    case PrjKey.Keywords://68
                        oAsposeMppProj.Set(Prj.Keywords, SafeConvert<string>(sVal));//  string (Get method) / string (Set method)
                        break;
                    case PrjKey.Template://69
                       oAsposeMppProj.Set(Prj.Template, SafeConvert<string>(sVal)); //  string (Get method) / string (Set method)
                        break;
                    case PrjKey.LastAuthor://70
                        oAsposeMppProj.Set(Prj.LastAuthor, SafeConvert<string>(sVal));//  string (Get method) /string (Set method)
                        break;
                    case PrjKey.LastPrinted://71
                        oAsposeMppProj.Set(Prj.LastPrinted, SafeConvert<DateTime>(sVal));//  DateTime (Get method)
                        break;
                    case PrjKey.HyperlinkBase://72
                        oAsposeMppProj.Set(Prj.HyperlinkBase, SafeConvert<string>(sVal));//  string (Get method) / string (Set method)
                        break;
                    case PrjKey.NewTasksAreManual://73
                        oAsposeMppProj.Set(Prj.NewTasksAreManual, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.UpdateManuallyScheduledTasksWhenEditingLinks://74
                        oAsposeMppProj.Set(Prj.UpdateManuallyScheduledTasksWhenEditingLinks, SafeConvert<bool>(sVal)); //  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                    case PrjKey.KeepTaskOnNearestWorkingTimeWhenMadeAutoScheduled://75
                        oAsposeMppProj.Set(Prj.KeepTaskOnNearestWorkingTimeWhenMadeAutoScheduled, SafeConvert<bool>(sVal));//  bool (Get method) / bool (Set method) BOOLEAN NULLABLE
                        break;
                }
            }
            // The same instance that was passed in is returned after being modified. No copy is
            // made, so the caller's own reference already sees the change even if the return value
            // is ignored.
            return oAsposeMppProj;
        }

        /// <summary>
        /// Task counterpart of GetValueFromProjectProperty. A TaskKey name reads the built-in task
        /// field, and any other name is matched against the task's extended attributes by alias,
        /// field id or field name. Every result goes through SafeConvert, so a type mismatch yields
        /// default(T) rather than an exception.
        /// </summary>
        public T GetValueFromTaskProperty<T>(string sVal, Aspose.Tasks.Task anjTaskProp)
        {
            // Same fallback as the project getter: a name that parses but has no case below
            // converts the empty string, giving "" for string and 0 for numeric T.
            object objRetValue = string.Empty;

            TaskKey eTskMppKey;
            // An integer string such as "12" parses to the TaskKey member with that value, so
            // numeric names never reach the extended-attribute lookup. An extended attribute whose
            // alias equals a TaskKey name in any casing is shadowed by the built-in field.
            if (Enum.TryParse(sVal, true, out eTskMppKey))
            {
                switch (eTskMppKey)
                {
                    case TaskKey.Uid: //0
                        // Uid and Id are both read as int. With T as string the number becomes its
                        // decimal text, so 42 becomes "42". This is the same text form that
                        // ReadAssignmentsThroughResources stores as ResTaskID, so the two can be
                        // compared as strings.
                        objRetValue = anjTaskProp.Get<int>(Tsk.Uid);
                        break;
                    case TaskKey.Id: //1
                        objRetValue = anjTaskProp.Get<int>(Tsk.Id);
                        break;
                    case TaskKey.Name: //2
                        objRetValue = anjTaskProp.Get<string>(Tsk.Name);
                        break;
                    case TaskKey.Type://3
                        objRetValue = anjTaskProp.Get<Aspose.Tasks.TaskType>(Tsk.Type); //CODE**
                        break;
                    case TaskKey.IsNull://4 nullable Bool null, false, true
                        // Read as NullableBool, like most task flags here. IsSubproject, IsMarked,
                        // IgnoreWarnings, IsExternalTask, IsSummary and DisplayOnTimeline are
                        // instead read as plain bool and convert to "True" or "False" as text.
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.IsNull);
                        break;
                    case TaskKey.Created://5 nullable DateTime
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.Created);
                        break;
                    case TaskKey.Contact://6
                        objRetValue = anjTaskProp.Get<string>(Tsk.Contact);
                        break;
                    case TaskKey.WBS://7
                        objRetValue = anjTaskProp.Get<string>(Tsk.WBS);
                        break;
                    case TaskKey.WBSLevel://8
                        // WBSLevel is read as text, while OutlineLevel below is read as int.
                        // Requesting int here works only when the stored text is an integer in the
                        // current culture, and gives 0 otherwise.
                        objRetValue = anjTaskProp.Get<string>(Tsk.WBSLevel);
                        break;
                    case TaskKey.OutlineNumber://9
                        objRetValue = anjTaskProp.Get<string>(Tsk.OutlineNumber);
                        break;
                    case TaskKey.OutlineLevel://10
                        objRetValue = anjTaskProp.Get<int>(Tsk.OutlineLevel);
                        break;
                    case TaskKey.Priority://11
                        objRetValue = anjTaskProp.Get<int>(Tsk.Priority); // Integer
                        break;
                    case TaskKey.Start://12 Nullable DateTime
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.Start);
                        break;
                    case TaskKey.Finish://13
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.Finish);
                        break;
                    case TaskKey.Duration://14
                        // Duration is an Aspose.Tasks struct returned boxed. Callers normally
                        // request T as Duration, because SafeConvert gives default(T) for any
                        // target that Convert.ChangeType cannot produce from it.
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.Duration);
                        break;
                    case TaskKey.DurationVariance:////15
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.DurationVariance);
                        break;
                    case TaskKey.Work:////16
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.Work);
                        break;
                    case TaskKey.Stop:////17
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.Stop);
                        break;
                    case TaskKey.Resume:////18
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.Resume);
                        break;
                    case TaskKey.IsResumeValid:////19
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.IsResumeValid);
                        break;
                    case TaskKey.IsEffortDriven:////20
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.IsEffortDriven);
                        break;
                    case TaskKey.IsRecurring:////21
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.IsRecurring);
                        break;
                    case TaskKey.IsOverallocated:////22
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.IsOverallocated);
                        break;
                    case TaskKey.IsEstimated:////24
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.IsEstimated);
                        break;
                    case TaskKey.IsMilestone:////25
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.IsMilestone);
                        break;
                    case TaskKey.IsCritical:////26
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.IsCritical);
                        break;
                    case TaskKey.IsSubproject:////27
                        objRetValue = anjTaskProp.Get<bool>(Tsk.IsSubproject);
                        break;
                    case TaskKey.IsSubprojectReadOnly:////28
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.IsSubprojectReadOnly);
                        break;
                    case TaskKey.IsMarked:////29
                        objRetValue = anjTaskProp.Get<bool>(Tsk.IsMarked);
                        break;
                    case TaskKey.IgnoreWarnings:////30
                        objRetValue = anjTaskProp.Get<bool>(Tsk.IgnoreWarnings);
                        break;
                    case TaskKey.SubprojectName:////31
                        objRetValue = anjTaskProp.Get<string>(Tsk.SubprojectName);
                        break;
                    case TaskKey.IsExternalTask:////32
                        objRetValue = anjTaskProp.Get<bool>(Tsk.IsExternalTask);
                        break;
                    case TaskKey.IsSummary:////33
                        objRetValue = anjTaskProp.Get<bool>(Tsk.IsSummary);
                        break;
                    case TaskKey.ExternalTaskProject:////34
                        objRetValue = anjTaskProp.Get<string>(Tsk.ExternalTaskProject);
                        break;
                    case TaskKey.ExternalId:////35  Return External task ID
                        objRetValue = anjTaskProp.Get<int>(Tsk.ExternalId);
                        break;
                    case TaskKey.EarlyStart://36
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.EarlyStart);
                        break;
                    case TaskKey.EarlyFinish://37
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.EarlyFinish);
                        break;
                    case TaskKey.LateStart://38
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.LateStart);
                        break;
                    case TaskKey.LateFinish://39
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.LateFinish);
                        break;
                    case TaskKey.StartVariance://40
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.StartVariance);
                        break;
                    case TaskKey.FinishVariance://41
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.FinishVariance);
                        break;
                    case TaskKey.WorkVariance://42
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.WorkVariance);
                        break;
                    case TaskKey.CostVariance: ////43
                        // Read as double, whereas Cost and the other cost fields below are read as
                        // decimal. Requesting decimal here goes through Convert.ToDecimal(double),
                        // which keeps about 15 significant digits.
                        objRetValue = anjTaskProp.Get<double>(Tsk.CostVariance); // May not work for all
                        break;
                    case TaskKey.FreeSlackTimeSpan://44
                        // TimeSpan does not implement IConvertible, so SafeConvert returns it only
                        // when T is exactly TimeSpan. Requesting string gives null and requesting
                        // double gives 0, because Convert.ChangeType throws for those targets and
                        // the exception is caught.
                        objRetValue = anjTaskProp.Get<TimeSpan>(Tsk.FreeSlackTimeSpan);
                        break;
                    case TaskKey.TotalSlackTimeSpan://45
                        objRetValue = anjTaskProp.Get<TimeSpan>(Tsk.TotalSlackTimeSpan);
                        break;
                    case TaskKey.StartSlackTimeSpan://46
                        objRetValue = anjTaskProp.Get<TimeSpan>(Tsk.StartSlackTimeSpan);
                        break;
                    case TaskKey.FinishSlackTimeSpan://47
                        objRetValue = anjTaskProp.Get<TimeSpan>(Tsk.FinishSlackTimeSpan);
                        break;
                    case TaskKey.FixedCost: ////48
                        objRetValue = anjTaskProp.Get<double>(Tsk.FixedCost);
                        break;
                    case TaskKey.FixedCostAccrual://49
                        objRetValue = anjTaskProp.Get<CostAccrualType>(Tsk.FixedCostAccrual); // CODE** 
                        break;
                    case TaskKey.PercentComplete://50
                        // Percentages are read as int with no range check in this code. Whatever
                        // the task stores, including values outside 0 to 100, is passed on as is.
                        objRetValue = anjTaskProp.Get<int>(Tsk.PercentComplete);
                        break;
                    case TaskKey.PercentWorkComplete://51
                        objRetValue = anjTaskProp.Get<int>(Tsk.PercentWorkComplete);
                        break;
                    case TaskKey.Cost://52
                        // Cost-type fields are read as decimal. With T as int, Convert rounds half
                        // to even, so 10.5 becomes 10 and 11.5 becomes 12. With T as double, the
                        // value may lose digits beyond double precision.
                        objRetValue = anjTaskProp.Get<decimal>(Tsk.Cost);
                        break;
                    case TaskKey.OvertimeCost://53
                        objRetValue = anjTaskProp.Get<decimal>(Tsk.OvertimeCost);
                        break;
                    case TaskKey.ActualStart://54 Nullable DateTime
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.ActualStart);
                        break;
                    case TaskKey.ActualFinish://55
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.ActualFinish);
                        break;
                    case TaskKey.ActualDuration://56
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.ActualDuration);
                        break;
                    case TaskKey.ActualCost://57
                        objRetValue = anjTaskProp.Get<decimal>(Tsk.ActualCost);
                        break;
                    case TaskKey.ActualOvertimeCost://58
                        objRetValue = anjTaskProp.Get<decimal>(Tsk.ActualOvertimeCost);
                        break;
                    case TaskKey.ActualWork://59
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.ActualWork);
                        break;
                    case TaskKey.ActualOvertimeWork://60
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.ActualOvertimeWork);
                        break;
                    case TaskKey.OvertimeWork://61
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.OvertimeWork);
                        break;
                    case TaskKey.RegularWork://62
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.RegularWork);
                        break;
                    case TaskKey.RemainingDuration://63
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.RemainingDuration);
                        break;
                    case TaskKey.RemainingCost://64
                        objRetValue = anjTaskProp.Get<decimal>(Tsk.RemainingCost);
                        break;
                    case TaskKey.RemainingWork://65
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.RemainingWork);
                        break;
                    case TaskKey.RemainingOvertimeWork://66
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.RemainingOvertimeWork);
                        break;
                    case TaskKey.RemainingOvertimeCost://67
                        objRetValue = anjTaskProp.Get<decimal>(Tsk.RemainingOvertimeCost);
                        break;
                    case TaskKey.ACWP: ////68
                        objRetValue = anjTaskProp.Get<double>(Tsk.ACWP);
                        break;
                    case TaskKey.CV: ////69
                        objRetValue = anjTaskProp.Get<double>(Tsk.CV);
                        break;
                    case TaskKey.ConstraintType://71
                        objRetValue = anjTaskProp.Get<ConstraintType>(Tsk.ConstraintType); 
                        break;
                    case TaskKey.Calendar://72
                        // Handled like the project Calendar read: the object comes back only when
                        // T is a type that Convert.ChangeType can produce from it, and otherwise
                        // as null.
                        objRetValue = anjTaskProp.Get<Calendar>(Tsk.Calendar);
                        break;
                    case TaskKey.ConstraintDate://73
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.ConstraintDate);
                        break;
                    case TaskKey.Deadline://74
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.Deadline);
                        break;
                    case TaskKey.LevelAssignments://75
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.LevelAssignments);
                        break;
                    case TaskKey.LevelingCanSplit://76
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.LevelingCanSplit);
                        break;
                    case TaskKey.LevelingDelay://77
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.LevelingDelay);
                        break;
                    case TaskKey.PreleveledStart://78
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.PreleveledStart);
                        break;
                    case TaskKey.PreleveledFinish://79
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.PreleveledFinish);
                        break;
                    case TaskKey.Hyperlink://80
                        objRetValue = anjTaskProp.Get<string>(Tsk.Hyperlink);
                        break;
                    case TaskKey.HyperlinkAddress://81
                        objRetValue = anjTaskProp.Get<string>(Tsk.HyperlinkAddress);
                        break;
                    case TaskKey.HyperlinkSubAddress://82
                        objRetValue = anjTaskProp.Get<string>(Tsk.HyperlinkSubAddress);
                        break;
                    case TaskKey.IgnoreResourceCalendar://83
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.IgnoreResourceCalendar);
                        break;
                    case TaskKey.HideBar://84
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.HideBar);
                        break;
                    case TaskKey.IsRollup://85
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.IsRollup);
                        break;
                    case TaskKey.BCWS: ////86
                        objRetValue = anjTaskProp.Get<double>(Tsk.BCWS);
                        break;
                    case TaskKey.BCWP: ////87
                        objRetValue = anjTaskProp.Get<double>(Tsk.BCWP);
                        break;
                    case TaskKey.PhysicalPercentComplete://88
                        objRetValue = anjTaskProp.Get<int>(Tsk.PhysicalPercentComplete);
                        break;
                    case TaskKey.EarnedValueMethod://89
                        objRetValue = anjTaskProp.Get<EarnedValueMethodType>(Tsk.EarnedValueMethod);

                        break;
                    case TaskKey.ActualWorkProtected://90
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.ActualWorkProtected);
                        break;
                    case TaskKey.ActualOvertimeWorkProtected://91
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.ActualOvertimeWorkProtected);
                        break;
                    case TaskKey.IsPublished://92
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.IsPublished);
                        break;
                    case TaskKey.StatusManager://94
                        objRetValue = anjTaskProp.Get<string>(Tsk.StatusManager);
                        break;
                    case TaskKey.CommitmentStart://95
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.CommitmentStart);
                        break;
                    case TaskKey.CommitmentFinish://96
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.CommitmentFinish);
                        break;
                    case TaskKey.CommitmentType://97
                        // CommitmentType is read as an int code, not an enum, so T as string gives
                        // its digits rather than a member name.
                        objRetValue = anjTaskProp.Get<int>(Tsk.CommitmentType);
                        break;
                    case TaskKey.IsManual://98
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.IsManual);
                        break;
                    case TaskKey.IsExpanded://99
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.IsExpanded);
                        break;
                    case TaskKey.Guid://100
                        objRetValue = anjTaskProp.Get<string>(Tsk.Guid);
                        break;
                    case TaskKey.NotesText://101
                        objRetValue = anjTaskProp.Get<string>(Tsk.NotesText);
                        break;
                    case TaskKey.NotesRTF://102
                        objRetValue = anjTaskProp.Get<string>(Tsk.NotesRTF);
                        break;
                    case TaskKey.ManualStart://103
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.ManualStart);
                        break;
                    case TaskKey.ManualFinish://104
                        objRetValue = anjTaskProp.Get<DateTime>(Tsk.ManualFinish);
                        break;
                    case TaskKey.ManualDuration://105
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.ManualDuration);
                        break;
                    case TaskKey.BudgetWork://106
                        objRetValue = anjTaskProp.Get<Duration>(Tsk.BudgetWork);
                        break;
                    case TaskKey.BudgetCost://107
                        objRetValue = anjTaskProp.Get<decimal>(Tsk.BudgetCost);
                        break;
                    case TaskKey.DisplayAsSummary://108
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.DisplayAsSummary);
                        break;
                    case TaskKey.IsActive://110
                        objRetValue = anjTaskProp.Get<NullableBool>(Tsk.IsActive);
                        break;
                    case TaskKey.StartText://111
                        objRetValue = anjTaskProp.Get<string>(Tsk.StartText);
                        break;
                    case TaskKey.FinishText://112
                        objRetValue = anjTaskProp.Get<string>(Tsk.FinishText);
                        break;
                    case TaskKey.DurationText://113
                        objRetValue = anjTaskProp.Get<string>(Tsk.DurationText);
                        break;
                    case TaskKey.DisplayOnTimeline://116
                        // Read as plain bool, so with T as string the result is "True" or "False".
                        objRetValue = anjTaskProp.Get<bool>(Tsk.DisplayOnTimeline);
                        break;

                }
            }
            else
            {
                // A name that is not a TaskKey is treated as an extended-attribute name.
                // ReadTaskCustomFields returns the attribute's TextValue, or string.Empty when
                // none matches.
                objRetValue = ReadTaskCustomFields(sVal, anjTaskProp);
                // Returns before the null check below. An attribute whose TextValue is null
                // therefore comes back as null for string T and as default(T) for value types.
                return SafeConvert<T>(objRetValue);
            }

            // A built-in read that returns null is converted from string.Empty instead, so string
            // callers get "" here, unlike on the extended-attribute path above.
            if (objRetValue == null)
                return SafeConvert<T>(string.Empty);
            else
                return SafeConvert<T>(objRetValue);
        }
        /// <summary>
        /// Writes sVal, converted by SafeConvert to the field's type, into the task field named by
        /// sPropName, and returns the same task instance. The name rules match
        /// SetProjectProperties: case is ignored, integer strings are accepted, and unknown names
        /// change nothing. Extended attributes are not written by this method.
        /// </summary>
        public Aspose.Tasks.Task SetTaskProperties(object sVal, string sPropName, Aspose.Tasks.Task oAsposeMppTask)
        {
            TaskKey eTskMppKey;
            // As in the project setter, the value comes before the name. A swapped call parses the
            // value text as a TaskKey name and usually writes nothing.
            if (Enum.TryParse(sPropName, true, out eTskMppKey))
            {
                switch (eTskMppKey)
                {
                    case TaskKey.Uid: //0
                        // Uid and Id can be overwritten here like any other field.
                        // ReadAssignmentsThroughResources reports tasks by Uid, so a rewritten Uid
                        // appears in its output on the next call.
                        oAsposeMppTask.Set(Tsk.Uid, this.SafeConvert<int>(sVal));
                        break;
                    case TaskKey.Id: //1
                        oAsposeMppTask.Set(Tsk.Id, this.SafeConvert<int>(sVal));
                        break;
                    case TaskKey.Name: //2
                        oAsposeMppTask.Set(Tsk.Name, this.SafeConvert<string>(sVal));
                        break;
                    case TaskKey.Type://3
                        oAsposeMppTask.Set(Tsk.Type, SafeConvert<TaskType>(sVal));
                        break;
                    case TaskKey.IsNull://4
                        // Bool flags accept "true" or "false" text in any casing, or a boxed
                        // number where nonzero means true. Any other text writes false.
                        oAsposeMppTask.Set(Tsk.IsNull, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.Created://5
                        // Dates are parsed in the current culture. A DateTime passed in is kept as
                        // it is, and text that fails to parse writes DateTime.MinValue.
                        oAsposeMppTask.Set(Tsk.Created, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.Contact://6
                        oAsposeMppTask.Set(Tsk.Contact, this.SafeConvert<string>(sVal));
                        break;
                    case TaskKey.WBS://7
                        oAsposeMppTask.Set(Tsk.WBS, this.SafeConvert<string>(sVal));
                        break;
                    case TaskKey.WBSLevel://8
                        oAsposeMppTask.Set(Tsk.WBSLevel, this.SafeConvert<string>(sVal));
                        break;
                    case TaskKey.OutlineNumber://9
                        oAsposeMppTask.Set(Tsk.OutlineNumber, this.SafeConvert<string>(sVal));
                        break;
                    case TaskKey.OutlineLevel://10
                        // Text is parsed as Int32, so "2.0" fails and writes 0. A boxed double
                        // rounds half to even: 2.5 writes 2 and 3.5 writes 4.
                        oAsposeMppTask.Set(Tsk.OutlineLevel, SafeConvert<int>(sVal));
                        break;
                    case TaskKey.Priority://11
                        oAsposeMppTask.Set(Tsk.Priority, SafeConvert<int>(sVal));
                        break;
                    case TaskKey.Start://12
                        oAsposeMppTask.Set(Tsk.Start, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.Finish://13
                        oAsposeMppTask.Set(Tsk.Finish, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.Duration://14
                        oAsposeMppTask.Set(Tsk.Duration, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.DurationVariance://15
                        oAsposeMppTask.Set(Tsk.DurationVariance, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.Work://16
                        oAsposeMppTask.Set(Tsk.Work, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.Stop://17
                        oAsposeMppTask.Set(Tsk.Stop, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.Resume://18
                        oAsposeMppTask.Set(Tsk.Resume, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.IsResumeValid://19
                        oAsposeMppTask.Set(Tsk.IsResumeValid, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.IsEffortDriven://20
                        oAsposeMppTask.Set(Tsk.IsEffortDriven, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.IsRecurring://21
                        oAsposeMppTask.Set(Tsk.IsRecurring, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.IsOverallocated://22
                        oAsposeMppTask.Set(Tsk.IsOverallocated, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.IsEstimated://24 
                        oAsposeMppTask.Set(Tsk.IsEstimated, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.IsMilestone://25
                        oAsposeMppTask.Set(Tsk.IsMilestone, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.IsCritical://26
                        oAsposeMppTask.Set(Tsk.IsCritical, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.IsSubproject://27
                        oAsposeMppTask.Set(Tsk.IsSubproject, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.IsSubprojectReadOnly://28
                        oAsposeMppTask.Set(Tsk.IsSubprojectReadOnly, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.IsMarked://29
                        oAsposeMppTask.Set(Tsk.IsMarked, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.IgnoreWarnings://30
                        oAsposeMppTask.Set(Tsk.IgnoreWarnings, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.SubprojectName://31
                        oAsposeMppTask.Set(Tsk.SubprojectName, this.SafeConvert<string>(sVal));
                        break;
                    case TaskKey.IsExternalTask://32
                        oAsposeMppTask.Set(Tsk.IsExternalTask, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.IsSummary://33
                        oAsposeMppTask.Set(Tsk.IsSummary, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.ExternalTaskProject://34
                        oAsposeMppTask.Set(Tsk.ExternalTaskProject, this.SafeConvert<string>(sVal));
                        break;
                    case TaskKey.ExternalId://35
                        oAsposeMppTask.Set(Tsk.ExternalId, SafeConvert<int>(sVal));
                        break;
                    case TaskKey.EarlyStart://36
                        oAsposeMppTask.Set(Tsk.EarlyStart, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.EarlyFinish://37
                        oAsposeMppTask.Set(Tsk.EarlyFinish, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.LateStart://38
                        oAsposeMppTask.Set(Tsk.LateStart, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.LateFinish://39
                        oAsposeMppTask.Set(Tsk.LateFinish, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.StartVariance://40
                        oAsposeMppTask.Set(Tsk.StartVariance, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.FinishVariance://41
                        oAsposeMppTask.Set(Tsk.FinishVariance, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.WorkVariance://42
                        oAsposeMppTask.Set(Tsk.WorkVariance, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.CostVariance://43
                        // The value is converted to double before Set, as it is read, so a fractional
                        // cost such as "12.5" is kept.
                        oAsposeMppTask.Set(Tsk.CostVariance, SafeConvert<double>(sVal)); // May not work for all
                        break;
                    case TaskKey.FreeSlackTimeSpan://44
                        oAsposeMppTask.Set(Tsk.FreeSlackTimeSpan, SafeConvert<TimeSpan>(sVal));
                        break;
                    case TaskKey.TotalSlackTimeSpan://45
                        oAsposeMppTask.Set(Tsk.TotalSlackTimeSpan, SafeConvert<TimeSpan>(sVal));
                        break;
                    case TaskKey.StartSlackTimeSpan://46
                        oAsposeMppTask.Set(Tsk.StartSlackTimeSpan, SafeConvert<TimeSpan>(sVal));
                        break;
                    case TaskKey.FinishSlackTimeSpan://47
                        oAsposeMppTask.Set(Tsk.FinishSlackTimeSpan, SafeConvert<TimeSpan>(sVal));
                        break;
                    case TaskKey.FixedCost://48
                        // Fixed cost is converted to double, so fractional text parses in the
                        // current culture. A decimal passed in converts to double, which may round
                        // its last digits.
                        oAsposeMppTask.Set(Tsk.FixedCost, SafeConvert<double>(sVal));
                        break;
                    case TaskKey.FixedCostAccrual://49
                        oAsposeMppTask.Set(Tsk.FixedCostAccrual, SafeConvert<CostAccrualType>(sVal));
                        break;
                    case TaskKey.PercentComplete://50
                        // No range is enforced here: 150 or -5 is passed to Set exactly as
                        // converted. A boxed double 49.5 rounds half to even and writes 50.
                        oAsposeMppTask.Set(Tsk.PercentComplete, SafeConvert<int>(sVal));
                        break;
                    case TaskKey.PercentWorkComplete://51
                        oAsposeMppTask.Set(Tsk.PercentWorkComplete, SafeConvert<int>(sVal));
                        break;
                    case TaskKey.Cost://52
                        // Text is parsed as decimal in the current culture. A boxed double is
                        // converted with Convert's 15-significant-digit rounding before being
                        // written.
                        oAsposeMppTask.Set(Tsk.Cost, SafeConvert<decimal>(sVal));
                        break;
                    case TaskKey.OvertimeCost://53
                        oAsposeMppTask.Set(Tsk.OvertimeCost, SafeConvert<decimal>(sVal));
                        break;
                    case TaskKey.ActualStart://54
                        oAsposeMppTask.Set(Tsk.ActualStart, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.ActualFinish://55
                        oAsposeMppTask.Set(Tsk.ActualFinish, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.ActualDuration://56
                        oAsposeMppTask.Set(Tsk.ActualDuration, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.ActualCost://57
                        oAsposeMppTask.Set(Tsk.ActualCost, SafeConvert<decimal>(sVal));
                        break;
                    case TaskKey.ActualOvertimeCost://58
                        oAsposeMppTask.Set(Tsk.ActualOvertimeCost, SafeConvert<decimal>(sVal));
                        break;
                    case TaskKey.ActualWork://59
                        oAsposeMppTask.Set(Tsk.ActualWork, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.ActualOvertimeWork://60
                        oAsposeMppTask.Set(Tsk.ActualOvertimeWork, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.OvertimeWork://61
                        oAsposeMppTask.Set(Tsk.OvertimeWork, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.RegularWork://62
                        oAsposeMppTask.Set(Tsk.RegularWork, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.RemainingDuration://63
                        oAsposeMppTask.Set(Tsk.RemainingDuration, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.RemainingCost://64
                        oAsposeMppTask.Set(Tsk.RemainingCost, SafeConvert<decimal>(sVal));
                        break;
                    case TaskKey.RemainingWork://65
                        oAsposeMppTask.Set(Tsk.RemainingWork, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.RemainingOvertimeWork://66
                        oAsposeMppTask.Set(Tsk.RemainingOvertimeWork, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.RemainingOvertimeCost://67
                        oAsposeMppTask.Set(Tsk.RemainingOvertimeCost, SafeConvert<decimal>(sVal));
                        break;
                    case TaskKey.ACWP://68
                        oAsposeMppTask.Set(Tsk.ACWP, SafeConvert<int>(sVal));
                        break;
                    case TaskKey.CV://69
                        oAsposeMppTask.Set(Tsk.CV, SafeConvert<int>(sVal));
                        break;
                    case TaskKey.ConstraintType://71
                        oAsposeMppTask.Set(Tsk.ConstraintType, SafeConvert<ConstraintType>(sVal));
                        break;
                    case TaskKey.Calendar://72
                        oAsposeMppTask.Set(Tsk.Calendar, SafeConvert<Calendar>(sVal));
                        break;
                    case TaskKey.ConstraintDate://73
                        oAsposeMppTask.Set(Tsk.ConstraintDate, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.Deadline://74
                        oAsposeMppTask.Set(Tsk.Deadline, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.LevelAssignments://75
                        oAsposeMppTask.Set(Tsk.LevelAssignments, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.LevelingCanSplit://76
                        oAsposeMppTask.Set(Tsk.LevelingCanSplit, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.LevelingDelay://77
                        oAsposeMppTask.Set(Tsk.LevelingDelay, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.PreleveledStart://78
                        oAsposeMppTask.Set(Tsk.PreleveledStart, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.PreleveledFinish://79
                        oAsposeMppTask.Set(Tsk.PreleveledFinish, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.Hyperlink://80
                        oAsposeMppTask.Set(Tsk.Hyperlink, this.SafeConvert<string>(sVal));
                        break;
                    case TaskKey.HyperlinkAddress://81
                        oAsposeMppTask.Set(Tsk.HyperlinkAddress, this.SafeConvert<string>(sVal));
                        break;
                    case TaskKey.HyperlinkSubAddress://82
                        oAsposeMppTask.Set(Tsk.HyperlinkSubAddress, this.SafeConvert<string>(sVal));
                        break;
                    case TaskKey.IgnoreResourceCalendar://83
                        oAsposeMppTask.Set(Tsk.IgnoreResourceCalendar, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.HideBar://84
                        oAsposeMppTask.Set(Tsk.HideBar, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.IsRollup://85
                        oAsposeMppTask.Set(Tsk.IsRollup, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.BCWS://86
                        oAsposeMppTask.Set(Tsk.BCWS, SafeConvert<int>(sVal));
                        break;
                    case TaskKey.BCWP://87
                        oAsposeMppTask.Set(Tsk.BCWP, SafeConvert<int>(sVal));
                        break;
                    case TaskKey.PhysicalPercentComplete://88
                        // Like PercentComplete, the value is converted to int without clamping. A
                        // boxed 55.5 rounds half to even and writes 56.
                        oAsposeMppTask.Set(Tsk.PhysicalPercentComplete, SafeConvert<int>(sVal));
                        break;
                    case TaskKey.EarnedValueMethod://89
                        oAsposeMppTask.Set(Tsk.EarnedValueMethod, SafeConvert<EarnedValueMethodType>(sVal));
                        break;
                    case TaskKey.ActualWorkProtected://90
                        oAsposeMppTask.Set(Tsk.ActualWorkProtected, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.ActualOvertimeWorkProtected://91
                        oAsposeMppTask.Set(Tsk.ActualOvertimeWorkProtected, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.IsPublished://92
                        oAsposeMppTask.Set(Tsk.IsPublished, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.StatusManager://94
                        oAsposeMppTask.Set(Tsk.StatusManager, this.SafeConvert<string>(sVal));
                        break;
                    case TaskKey.CommitmentStart://95
                        oAsposeMppTask.Set(Tsk.CommitmentStart, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.CommitmentFinish://96
                        oAsposeMppTask.Set(Tsk.CommitmentFinish, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.CommitmentType://97
                        // CommitmentType is written as a plain int code, matching the int the
                        // getter reads.
                        oAsposeMppTask.Set(Tsk.CommitmentType, SafeConvert<int>(sVal));
                        break;
                    case TaskKey.IsManual://98
                        oAsposeMppTask.Set(Tsk.IsManual, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.IsExpanded://99
                        oAsposeMppTask.Set(Tsk.IsExpanded, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.Guid://100
                        oAsposeMppTask.Set(Tsk.Guid, this.SafeConvert<string>(sVal));
                        break;
                    case TaskKey.NotesText://101
                        oAsposeMppTask.Set(Tsk.NotesText, this.SafeConvert<string>(sVal));
                        break;
                    case TaskKey.NotesRTF://102
                        oAsposeMppTask.Set(Tsk.NotesRTF, this.SafeConvert<string>(sVal));
                        break;
                    case TaskKey.ManualStart://103
                        oAsposeMppTask.Set(Tsk.ManualStart, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.ManualFinish://104
                        oAsposeMppTask.Set(Tsk.ManualFinish, SafeConvert<DateTime>(sVal));
                        break;
                    case TaskKey.ManualDuration://105
                        oAsposeMppTask.Set(Tsk.ManualDuration, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.BudgetWork://106
                        oAsposeMppTask.Set(Tsk.BudgetWork, SafeConvert<Duration>(sVal));
                        break;
                    case TaskKey.BudgetCost://107
                        oAsposeMppTask.Set(Tsk.BudgetCost, SafeConvert<decimal>(sVal));
                        break;
                    case TaskKey.DisplayAsSummary://108
                        oAsposeMppTask.Set(Tsk.DisplayAsSummary, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.IsActive://110
                        oAsposeMppTask.Set(Tsk.IsActive, SafeConvert<bool>(sVal));
                        break;
                    case TaskKey.StartText://111
                        oAsposeMppTask.Set(Tsk.StartText, SafeConvert<string>(sVal));
                        break;
                    case TaskKey.FinishText://112
                        oAsposeMppTask.Set(Tsk.FinishText, SafeConvert<string>(sVal));
                        break;
                    case TaskKey.DurationText://113
                        oAsposeMppTask.Set(Tsk.DurationText, SafeConvert<string>(sVal));
                        break;
                    case TaskKey.DisplayOnTimeline://116
                        oAsposeMppTask.Set(Tsk.DisplayOnTimeline, SafeConvert<bool>(sVal));
                        break;
                }
            }
            // Returns the same task object that was modified in place. Callers holding the
            // original reference already see the new value.
            return oAsposeMppTask;
        }
        
        /// <summary>
        /// Builds one MPPResourceDetails for each resource, in the order of anjProjMpp.Resources.
        /// Each entry carries the resource UID, its name, and one MPPResourceAssignments for each
        /// of its assignments, holding the task UID as text and the assignment units. A project
        /// with no resources gives an empty list. A resource with no assignments still appears,
        /// with an empty ResTaskAssignments list. The method is static because it uses no instance
        /// member.
        /// </summary>
        public static List<MPPResourceDetails> ReadAssignmentsThroughResources(Aspose.Tasks.Project anjProjMpp)
        {
            List<MPPResourceDetails> lstAssignmentsDetails = new List<MPPResourceDetails>();

            // ToList copies the resource sequence before ForEach runs, so the loop walks that
            // snapshot rather than the live collection.
            anjProjMpp.Resources.ToList().ForEach(item =>
            {
                // The resource is identified by its Uid, not its Id. This UID becomes ResID and is
                // also used for the lookup below.
                int iResID = item.Get<int>(Rsc.Uid);
                List<MPPResourceAssignments> lstMPPResAssign = new();

                List<string> lstTsks = new List<string>();

                // Assignments come from the resource that GetByUid finds for this UID. When UIDs
                // are unique this is the same resource as item.
                anjProjMpp.Resources.GetByUid(iResID).Assignments.ToList().ForEach(iTask =>
                {
                    // Asn.Task gives the task the assignment is attached to. Its Uid, not its Id,
                    // is what identifies the task in the output.
                    Aspose.Tasks.Task oTask = iTask.Get<Aspose.Tasks.Task>(Asn.Task);

                    // Units are copied as the double that the assignment stores, with no scaling
                    // or rounding. The task UID is turned into text with int.ToString in the
                    // current culture.
                    lstMPPResAssign.Add(
                    new MPPResourceAssignments
                    {
                        ResTaskID = oTask.Get<int>(Tsk.Uid).ToString(),
                        ResAsignUnits = iTask.Get<double>(Asn.Units)
                    });

                    lstTsks.Add(oTask.Get<int>(Tsk.Uid).ToString());
                });

                // ResID stays a numeric UID while ResTaskID values are strings, so consumers
                // compare task identifiers as text, such as "7" rather than 7.
                MPPResourceDetails oResAssign = new MPPResourceDetails()// This is Resource Section
                {
                    ResID = iResID, // This must be a Resource UID in MPP file
                    ResName = item.Get<string>(Rsc.Name),
                    ResTaskAssignments = lstMPPResAssign
                };

                lstAssignmentsDetails.Add(oResAssign);

            });

            // The list is newly built on every call, so changing it does not affect the project.
            return lstAssignmentsDetails;
        }

        /// <summary>
        /// Builds a name-to-type-name map from the public fields of the Aspose Prj key class, then
        /// appends caller-supplied custom fields. Each value is the Type.Name of the first generic
        /// argument of the field's type. A key whose value type is string is therefore listed as
        /// "String" and an int key as "Int32", not as the C# keywords.
        /// </summary>
        public Dictionary<string, string> GetAsposeProjectFieldType(List<MppCustomFieldDetail> lstMppCusFieldDtls)
        {
            // The dictionary uses the default case-sensitive comparer, unlike the case-insensitive
            // name parsing in the getters and setters. Lookups into this map must use the exact
            // field casing.
            Dictionary<string, string> dtMppGlobalField = new Dictionary<string, string>();

            // Every public field of Prj must have a generic type with at least one type argument,
            // or indexing GenericTypeArguments throws. Field names come from reflection, so two
            // fields can never add the same key here.
            foreach (FieldInfo fi in typeof(Prj).GetFields())
                dtMppGlobalField.Add(fi.Name, fi.FieldType.GenericTypeArguments[0]?.Name);

            //Get the remaining custom ones too in another List Object as Global Object for whole tool
            dtMppGlobalField = AddCustomMPPFieldDetails(dtMppGlobalField, lstMppCusFieldDtls);

            return dtMppGlobalField;
        }

        /// <summary>
        /// Same construction as the project version but over the Tsk key class. Field names such as
        /// Name or PercentComplete map to their value type names, followed by the custom entries.
        /// </summary>
        public Dictionary<string, string> GetAsposeTaskFieldType(List<MppCustomFieldDetail> lstMppCusFieldDtls)
        {
            Dictionary<string, string> dtMppGlobalField = new Dictionary<string, string>();

            // Reflection over Tsk gives the field names exactly as declared, so the custom aliases
            // added afterwards must not repeat any of them with the same casing.
            foreach (FieldInfo fi in typeof(Tsk).GetFields())
                dtMppGlobalField.Add(fi.Name, fi.FieldType.GenericTypeArguments[0]?.Name);

            //Get the remaining custom ones too in another List Object as Global Object for whole tool
            dtMppGlobalField = AddCustomMPPFieldDetails(dtMppGlobalField, lstMppCusFieldDtls);


            return dtMppGlobalField;
        }

        /// <summary>
        /// Lists the names of ExtendedAttributeTask enum members whose names begin with "text" in
        /// any casing. A member named Text1 would be included and one named Cost1 would not. The
        /// result comes from the enum in the Aspose.Tasks library, not from the attributes present
        /// in a particular project file.
        /// </summary>
        public AlfaStrArray GetMPPCustomTextFields() // It returns strArray of Text Values from MPP
        {
            AlfaStrArray objAlGrid = new AlfaStrArray();

            // Enum.GetValues returns members in ascending order of their values, so the names are
            // added in that order. ToString on each value gives its member name.
            foreach (object item in Enum.GetValues(typeof(ExtendedAttributeTask)))
            {
                // OrdinalIgnoreCase matches "Text", "TEXT" and so on, but only at the start of the
                // name. A name that contains "text" later on is skipped.
                if (item.ToString().StartsWith("text", StringComparison.OrdinalIgnoreCase))
                    objAlGrid.Add(item.ToString());
            }

            return objAlGrid;
        }

        #region MPP_ALL_PRIVATE_METHODS

        /// <summary>
        /// Converts value to T with Convert.ChangeType in the current culture and turns any
        /// exception into default(T): 0, false, DateTime.MinValue, or null for reference types. For
        /// example, "42" to int gives 42, "4x" gives 0, null to int gives 0 and null to string
        /// gives null. A value that does not implement IConvertible comes back only when T is
        /// exactly its runtime type.
        /// </summary>
        private T SafeConvert<T>(object value)
        {
            try
            {
                // Convert.ChangeType either returns an object of type T or throws, so for a value
                // type this cast is a plain unbox of the converted result.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                // Catching every exception makes format, overflow and cast failures
                // indistinguishable from a genuine default. A stored 0 and unparseable text both
                // come back as 0, so callers cannot detect bad input from the return value.
                return default(T);
            }
        }

        /// <summary>
        /// Looks up a custom document property by name, ignoring case, and returns its Value as it
        /// is stored. It returns string.Empty when the project has no custom properties or no name
        /// matches.
        /// </summary>
        private object ReadProjectCustomFields(string sVal, Aspose.Tasks.Project anjProjMpp)
        {
            // string.Empty is the no-match result. It is the value the getter converts, giving ""
            // for string and 0 for numbers.
            object sRetVal = string.Empty;
            // When the collection is empty, both LINQ scans below are skipped and the empty-string
            // result is returned.
            if (anjProjMpp.CustomProps.Count > 0)
            {
                if (anjProjMpp.CustomProps.Any(item =>
                    string.Equals(sVal, item.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    // FirstOrDefault takes the first matching property in collection order. With
                    // two properties whose names differ only in casing, the earlier one wins.
                    sRetVal = anjProjMpp.CustomProps.FirstOrDefault(item =>
                        string.Equals(item.Name, sVal, StringComparison.InvariantCultureIgnoreCase)).Value;
                }
            }

            return sRetVal;
        }

        /// <summary>
        /// Scans the task's extended attributes for one whose definition's Alias, FieldId or
        /// FieldName equals sVal, ignoring case, and returns its TextValue. It returns string.Empty
        /// when the task has no attributes or none match. The text is returned as is, so a caller
        /// asking for a number relies on SafeConvert to parse it.
        /// </summary>
        private object ReadTaskCustomFields(string sVal, Aspose.Tasks.Task oTask)
        {
            object sRetVal = string.Empty;
            // ForEach does not stop at the first match, and later matches overwrite earlier ones.
            // If one attribute's alias equals another attribute's field name, the attribute that
            // comes later in the list supplies the result.
            oTask.ExtendedAttributes.ToList().ForEach(iExtAttri =>
            {
                // Three identifiers are compared, so a caller may pass the user-facing alias, the
                // field id text or the field name. A null sVal can only match an identifier that
                // is itself null.
                if (string.Equals(iExtAttri.AttributeDefinition.Alias, sVal, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(iExtAttri.AttributeDefinition.FieldId, sVal, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(iExtAttri.AttributeDefinition.FieldName, sVal, StringComparison.OrdinalIgnoreCase))
                {
                    // TextValue is taken regardless of which of the three identifiers matched.
                    sRetVal = iExtAttri.TextValue;
                }
            });
            return sRetVal;
        }


        /// <summary>
        /// Adds each custom field's alias and type name to the given dictionary in place, and
        /// returns that same instance. Dictionary.Add throws ArgumentException when an alias equals
        /// an existing key exactly, which includes a built-in field name with the same casing. A
        /// null alias throws ArgumentNullException. Names that differ only in casing can coexist,
        /// because the comparer is case-sensitive.
        /// </summary>
        private Dictionary<string, string> AddCustomMPPFieldDetails(Dictionary<string, string> dtMppGlobalField,
            List<MppCustomFieldDetail> lstMppCusFieldDtls)
        {
            // A null or empty list leaves the reflected entries as they are.
            if (lstMppCusFieldDtls != null)
            {
                if (lstMppCusFieldDtls?.Count > 0)
                {
                    lstMppCusFieldDtls.ForEach(item =>
                    {
                        // Entries are added in list order. A duplicate alias within the list
                        // throws at its second occurrence, after the earlier entries have already
                        // been added.
                        dtMppGlobalField.Add(item.PropertyAliasName, item.PropertyType);
                    });
                }
            }

            return dtMppGlobalField;
        }

        #endregion
    }
}
