/*
 * Holds the data objects for job schedule statistics and event history, plus a fixed list of
 * interval choices. A JobScheduleInfo collects success, failure and no-run counts, timing figures
 * and a list of wake-up events. Each wake-up event in turn lists its child events, and both event
 * kinds share the timing, state and error test of EventInfo. HourlyType separately exposes minute
 * intervals paired by position with translated captions and renders them as a one-column data set.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.JobSchedule
{
    public class JobScheduleInfo
    {
        /// <summary>
        /// The wake-up list starts empty rather than null, so callers can add events straight away.
        /// </summary>
        public JobScheduleInfo()
        {
            WkEvents = new List<JSWakeUpEventInfo>();
        }

        public AlfaReference JSReference
        {
            get;
            set;
        }

        public int Success
        {
            get;
            set;
        }

        public int Failed
        {
            get;
            set;
        }

        public int NoRun
        {
            get;
            set;
        }

        public bool Include
        {
            get;
            set;
        }

        public int ExpectedExecutionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Typed double while ExpectedExecutionTime is int, so a fractional average fits here.
        /// </summary>
        public double AvgExpectedExecutionTime
        {
            get;
            set;
        }


        public List<JSWakeUpEventInfo> WkEvents
        {
            get;
            set;
        }

    }

    public class JSWakeUpEventInfo : EventInfo
    {
        /// <summary>
        /// Events starts empty, so child events can be appended without a null check.
        /// </summary>
        public JSWakeUpEventInfo()
        {
            Events = new List<JSEventInfo>();
        }
        
        public List<JSEventInfo> Events
        {
            get;
            set;
        }

        public AlfaReference JSReference
        {
            get;
            set;
        }
    }

    public class JSEventInfo : EventInfo
    {

        public AlfaReference WEReference { get; set; }
        public AlfaReference JSReference { get; set; }
    }

    public class EventInfo
    {
        
        

        public DateTime START_TIME { get; set; }

        public DateTime COMPLETION_TIME { get; set; }

        public DateTime CALLBACK_TIME { get; set; }

        public DateTime EXECUTION_TIME { get; set; }

        public AlfaReference BASE_OBJECT { get; set; }

        public AlfaReference Reference { get; set; }

        public EventStates STATE { get; set; }

        /// <summary>
        /// ExTime and ExTimeInMins are independent settable properties, and nothing here keeps them
        /// in step, so whoever fills one must fill the other.
        /// </summary>
        public TimeSpan ExTime { get; set;}

        public double ExTimeInMins { get; set; }

        /// <summary>
        /// Computed on every read from STATE via JSUtility.IsErrorState. It has no setter and
        /// follows any change to STATE.
        /// </summary>
        public bool IsError
        {
            get
            {
                if (JSUtility.IsErrorState(STATE))
                    return true;

                return false;
            }
        }

        public DateTime EndTime { get; set; }
    }

    public class IdocInfo
    {
        public bool Update { get; set; }

        public AlfaReference Idoc { get; set; }

        
    }
    public static class HourlyType
    {
        /// <summary>
        /// Builds a new data set with one String column, Name, and one row per interval. Row i gets
        /// Values[i] and shows the caption value(i+1)Cap; for example, row 3 holds 60, shown as "1
        /// hour".
        /// </summary>
        public static AlfaCore.AlfaDataSet GetDataSet()
        {
            AlfaCore.AlfaDataSet dSet = new AlfaCore.AlfaDataSet();

            dSet.AddColumn("Name", AlfaValueType.String, false);

            // The object returned by Set receives TranslatedDatum in the same statement. The
            // caption, already produced by Translate, passes through ExtensionsTr.Tr once more
            // here.
            dSet.AddEmptyRow()[0].Set(Values[0]).TranslatedDatum = ExtensionsTr.Tr(value1Cap);
            dSet.AddEmptyRow()[0].Set(Values[1]).TranslatedDatum = ExtensionsTr.Tr(value2Cap);
            dSet.AddEmptyRow()[0].Set(Values[2]).TranslatedDatum = ExtensionsTr.Tr(value3Cap);
            dSet.AddEmptyRow()[0].Set(Values[3]).TranslatedDatum = ExtensionsTr.Tr(value4Cap);
            dSet.AddEmptyRow()[0].Set(Values[4]).TranslatedDatum = ExtensionsTr.Tr(value5Cap);
            dSet.AddEmptyRow()[0].Set(Values[5]).TranslatedDatum = ExtensionsTr.Tr(value6Cap);
            dSet.AddEmptyRow()[0].Set(Values[6]).TranslatedDatum = ExtensionsTr.Tr(value7Cap);
            dSet.AddEmptyRow()[0].Set(Values[7]).TranslatedDatum = ExtensionsTr.Tr(value8Cap);
            dSet.AddEmptyRow()[0].Set(Values[8]).TranslatedDatum = ExtensionsTr.Tr(value9Cap);
            dSet.AddEmptyRow()[0].Set(Values[9]).TranslatedDatum = ExtensionsTr.Tr(value10Cap);

            return dSet;
        }
        /// <summary>
        /// Interval lengths in minutes. Position matters because GetDataSet pairs index i with the
        /// (i+1)th caption, so the list and the captions must change together. The field is
        /// readonly, but the List itself stays mutable.
        /// </summary>
        public static readonly List<int> Values = new List<int>() {15, 20, 30, 60, 120, 180, 240, 360, 480, 720 };
        public static readonly string value1Cap = ExtensionsTr.Translate("15 minutes", true);
        public static readonly string value2Cap = ExtensionsTr.Translate("20 minutes", true);
        public static readonly string value3Cap = ExtensionsTr.Translate("30 minutes", true);
        public static readonly string value4Cap = ExtensionsTr.Translate("1 hour", true);
        public static readonly string value5Cap = ExtensionsTr.Translate("2 hours", true);
        public static readonly string value6Cap = ExtensionsTr.Translate("3 hours", true);
        public static readonly string value7Cap = ExtensionsTr.Translate("4 hours", true);
        public static readonly string value8Cap = ExtensionsTr.Translate("6 hours", true);
        public static readonly string value9Cap = ExtensionsTr.Translate("8 hours", true);
        public static readonly string value10Cap = ExtensionsTr.Translate("12 hours", true);
    }
}
