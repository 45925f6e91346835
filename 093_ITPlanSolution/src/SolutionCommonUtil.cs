/*
 * Static helpers for Gantt diagrams, month names and embedded resources. The context overload of
 * CreateDefaultGanttDiagram builds the diagram through the GUI-scheme overload. That overload
 * takes its time unit from a step name looked up in a fixed map. The context overload then copies
 * user options onto the presentation object and, when the fiscal calendar is on, computes a fiscal
 * start month and a date offset. Two more maps turn lowercase zoom event strings into a time unit
 * or a calendar step. The resource readers scan an assembly's manifest resource names for an exact
 * match and throw when none is found.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

#endregion

namespace ITPlanSolution
{
    public class SolutionCommonUtil
    {
        /// <summary>
        /// Keys are compared case-sensitively, so only these capitalized step names match; anything
        /// else falls back to Month.
        /// </summary>
        private static readonly Dictionary<string, AlfaGanttTimeUnit> _ganttCalendarStepToTimeUnitMap = new()
        {
            { "Weekly", AlfaGanttTimeUnit.Week },
            { "Monthly", AlfaGanttTimeUnit.Month },
            { "Quarterly", AlfaGanttTimeUnit.Quarter },
            { "Yearly", AlfaGanttTimeUnit.Year }
        };

        /// <summary>
        /// Zoom event strings are lowercase plurals; an unknown one maps to Day, a unit absent from
        /// this map.
        /// </summary>
        private static readonly Dictionary<string, AlfaGanttTimeUnit> _ganttCalendarStepZoomEventStringToTimeUnitMap = new()
        {
            { "weeks", AlfaGanttTimeUnit.Week },
            { "months", AlfaGanttTimeUnit.Month },
            { "quarters", AlfaGanttTimeUnit.Quarter },
            { "years", AlfaGanttTimeUnit.Year }
        };

        /// <summary>
        /// Same keys as the time-unit map above, but giving the calendar step; unknown strings give
        /// TimePeriodicity.None.
        /// </summary>
        private static readonly Dictionary<string, TimePeriodicity> _ganttCalendarStepZoomEventStringToCalendarStepMap = new()
        {
            { "weeks", TimePeriodicity.Weekly },
            { "months", TimePeriodicity.Monthly },
            { "quarters", TimePeriodicity.Quarterly },
            { "years", TimePeriodicity.Yearly }
        };

        #region Gantt utils methods

        /// <summary>
        /// Options are read on each call, and the fiscal flag is written both to the presentation
        /// object and to the diagram.
        /// </summary>
        public static void CreateDefaultGanttDiagram(IAlfaContext aCntx, AlfaPresentationGanttDiagram anObject, string aCaption, string aStep, AlfaGanttStyle ganttStyle = AlfaGanttStyle.DetailedGantt)
        {
            AlfaGanttDiagram ganttDiagram = CreateDefaultGanttDiagram(aCntx.ModelSource.GuiScheme, aCaption, aStep, ganttStyle);
            anObject.GanttDiagram = ganttDiagram;

            var options = SolutionOptionsManager.GetOptions(aCntx);
            anObject.ComputeTodayScroll = options.GanttTodayScroll;

            var fiscalYear = anObject.UseFiscalYearCalendarInGantt = options.UseFiscalYearCalendarInGantt;

            ganttDiagram.IsFiscalYear = fiscalYear;
            if (fiscalYear)
            {
                var monDef = MonetaryManagerDef.GetDefinition(aCntx);
                ganttDiagram.FiscalYearStartMonth = CalculateStartMonth(monDef.FiscalYearDef.Day, monDef.FiscalYearDef.Month);
                var today = DateTime.Today;
                var currentFiscalYear = monDef.GetFiscalYear(today);
                // The offset is the TimeSpan from the start of the current fiscal year, as
                // MonetaryManagerDef reports it, to 1 January of today's calendar year; it is
                // positive when the fiscal year began before that date.
                var offset = new DateTime(today.Year, 1, 1) - monDef.GetYearStart(currentFiscalYear);
                anObject.FiscalYearDateOffset = offset;
            }
        }

        /// <summary>
        /// The result depends on today's date as well as on the fiscal start, so one definition
        /// gives different values on different days; a fiscal year starting on 1 January gives 0.
        /// </summary>
        private static double CalculateStartMonth(int fiscalDay, int fiscalMonth)
        {
            if (fiscalDay == 1 && fiscalMonth == 1)
            {
                LogHelper.WriteDebug(LogSubjects.General, $"CalculateStartMonth Running with Parameters : {fiscalDay}{fiscalMonth} {Environment.NewLine} Returned value :{0}");
                return 0;
            }

            int currentDay = DateTime.Now.Day;
            int currentMonth = DateTime.Now.Month;

            // Example: fiscal start 1 April, today 15 March: day 15 is past day 1, so period is 4;
            // month 3 is below 4, so the result is -(12 - 4) = -8. On 1 May the day test gives 5,
            // month 5 is not below 5, and 5 is returned.
            double period = currentDay <= fiscalDay ? fiscalMonth + 1 : fiscalMonth;
            // A fiscal month of 12 that takes the +1 branch wraps from 13 to 1.
            if (period == 13)
            {
                period = 1;
            }

            // A period of 12 is returned as -0.0001, just below zero, and the currentMonth test is
            // skipped.
            if (period == 12)
            {
                period = -0.0001;
            }
            else if (currentMonth < period)
            {
                period = -(12 - period);
            }

            LogHelper.WriteDebug(LogSubjects.General, $"CalculateStartMonth Running with Parameters : {fiscalDay}{fiscalMonth} {Environment.NewLine} Returned value :{period}");
            return period;
        }

        public static AlfaGanttDiagram CreateDefaultGanttDiagram(AlfaGuiScheme aGuiScheme, string aCaption, string aStep, AlfaGanttStyle ganttStyle = AlfaGanttStyle.DetailedGantt)
        {
            // The time unit is set to Month and then replaced by the mapped step; the separator
            // colours read the scheme's month, quarter and year styles, so those must be set.
            AlfaGanttDiagram ganttDiagram = new(aGuiScheme);
            ganttDiagram.GanttStyle = ganttStyle;
            ganttDiagram.TimeUnit = AlfaGanttTimeUnit.Month;
            ganttDiagram.MonthSeparatorColor = aGuiScheme.GanttMonthStyle.LineColor;
            ganttDiagram.QuarterSeparatorColor = aGuiScheme.GanttQuarterStyle.LineColor;
            ganttDiagram.YearSeparatorColor = aGuiScheme.GanttYearStyle.LineColor;
            ganttDiagram.CurrentTimeColor = Color.CornflowerBlue;
            ganttDiagram.CaptionWidth = 300;
            ganttDiagram.Caption = aCaption;
            ganttDiagram.TimeUnit = GanttCalendarStepToTimeUnit(aStep);

            return ganttDiagram;
        }

        public static AlfaGanttTimeUnit GanttCalendarStepToTimeUnit(string aStep)
        {
            // A null step throws ArgumentNullException from the dictionary lookup.
            return _ganttCalendarStepToTimeUnitMap.TryGetValue(aStep, out var timeUnit) ? timeUnit : AlfaGanttTimeUnit.Month;
        }

        public static AlfaGanttTimeUnit GanttCalendarStepZoomEventStringToTimeUnit(string aStep)
        {
            return _ganttCalendarStepZoomEventStringToTimeUnitMap.TryGetValue(aStep, out var timeUnit) ? timeUnit : AlfaGanttTimeUnit.Day;
        }

        public static TimePeriodicity GanttCalendarStepZoomEventStringToCalendarStep(string aStep)
        {
            return _ganttCalendarStepZoomEventStringToCalendarStepMap.TryGetValue(aStep, out var period) ? period : TimePeriodicity.None;
        }
        #endregion Gantt utils methods

        #region Month utils methods

        public static AlfaStrArray GetMonths()
        {
            // Names are formatted with the current culture, so the twelve entries are localized
            // and run January to December; the start date's year only anchors the loop.
            var retVal = new AlfaStrArray();
            var month = new DateTime(1956, 1, 1);
            for (int i = 0; i < 12; i++)
            {
                retVal.Add(month.ToString("MMMM"));
                month = month.AddMonths(1);
            }
            return retVal;
        }

        #endregion Month utils methods

        public static void UpdateLevelIDNum(IAlfaContext cntx, AlfaReference aRef)
        {
            PrideRen.CommonUtil.UpdateLevelIDNum(cntx, aRef);
        }

        public static Image ReadImageFromResource(string aFullResourceName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string[] resourceNames = assembly.GetManifestResourceNames();
            Stream strm = null;
            try
            {
                // The match is exact and case-sensitive against the full manifest resource name.
                foreach (string resourceName in resourceNames)
                {
                    if (resourceName == aFullResourceName)
                    {
                        strm = assembly.GetManifestResourceStream(resourceName);
                        // The resource stream is closed in the finally block; the image is
                        // created from an in-memory copy that stays open with the image.
                        var memStrm = new MemoryStream();
                        strm.CopyTo(memStrm);
                        memStrm.Position = 0;
                        return Image.FromStream(memStrm);
                    }
                }

                // Reached only when no name matched; strm is still null, so the finally block
                // closes nothing.
                throw new AlfaSolutionException(string.Format(Tr.Translate("Embedded resource {0} has not been found in the assembly."), aFullResourceName));
            }
            finally
            {
                strm?.Close();
            }
        }

        public static string ReadResourceAsString(string aFullResourceName, Assembly anAssembly = null)
        {
            // Without an assembly argument the search covers the assembly containing this class,
            // not the caller's.
            Assembly assembly = anAssembly ?? Assembly.GetExecutingAssembly();
            string[] resourceNames = assembly.GetManifestResourceNames();
            Stream strm = null;
            try
            {
                foreach (string resourceName in resourceNames)
                {
                    if (resourceName == aFullResourceName)
                    {
                        strm = assembly.GetManifestResourceStream(resourceName);
                        // Disposing the reader also closes strm, before the finally block closes
                        // it again.
                        using (var sr = new StreamReader(strm))
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }

                throw new AlfaSolutionException(string.Format(Tr.Translate("Embedded resource {0} has not been found in the assembly."), aFullResourceName));
            }
            finally
            {
                strm?.Close();
            }
        }
    }
}
