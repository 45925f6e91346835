using Briritor.Extensions.Core.MW.Models;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.Core.MV.Manager
{
    /// <summary>
    /// The maintenance window manager to check if the app is under maintenance any time
    /// </summary>
    public class MVManager
    {
        /// <summary>
        /// Check if the given date time is within a maintenance window using a maintenance windows object
        /// </summary>
        /// <param name="value">The date time is be validated</param>
        /// <param name="mWindows">The maintenance windows model object</param>
        /// <returns></returns>
        public static MaintenanceWindow IsInMaintenanceWindow(DateTime value, MaintenanceWindows mWindows)
        {
            // This overload relies on Start and End already being computed. Windows whose Start
            // and End were never set keep DateTime default values.
            foreach (var mw in mWindows.MaintenanceWindow)
            {
                if (value.IsInRange(mw.Start, mw.End))
                {
                    return mw;
                }
            }
            return null;
        }
        /// <summary>
        /// Check if the given date time is within a maintenance window using a context
        /// </summary>
        /// <param name="aCntx">The context object</param>
        /// <param name="value">The date time is be validated</param>
        /// <returns></returns>
        public static MaintenanceWindow IsInMaintenanceWindow(AlfaCore.IAlfaContext aCntx, DateTime value)
        {
            var mWindows = ReadMaintenanceWindows(aCntx);
            if (mWindows == null)
            {
                return null;
            }
            GetMaintenanceWindowPeriods(aCntx, mWindows);
            foreach (var mw in mWindows.MaintenanceWindow)
            {
                // A window keeps MinValue when its date failed to parse or it has no Date,
                // DayOfMonth or DayOfWeek. Such windows are skipped rather than matched.
                if (mw.Start.Date == DateTime.MinValue.Date)
                {
                    continue;
                }
                if (mw.End.Date == DateTime.MinValue.Date)
                {
                    continue;
                }
                // Only the first matching window is returned, in XML order.
                if (value.IsInRange(mw.Start, mw.End))
                {
                    return mw;
                }
            }
            return null;
        }
        /// <summary>
        /// Check if the given date time is within a maintenance window using a context
        /// </summary>
        /// <param name="aCntx">The context object</param>
        /// <param name="startDate">The start time needs to be validated</param>
        /// <param name="endDate">The end time needs to be validated</param>
        /// <returns></returns>
        public static MaintenanceWindow IsInMaintenanceWindow(AlfaCore.IAlfaContext aCntx, DateTime startDate, DateTime endDate)
        {
            var mWindows = ReadMaintenanceWindows(aCntx);
            if (mWindows == null)
            {
                return null;
            }
            GetMaintenanceWindowPeriods(aCntx, mWindows);
            foreach (var mw in mWindows.MaintenanceWindow)
            {
                // This checks whether a window overlaps the given period, including a window that
                // began before startDate and is still running.
                if (mw.Start.IsInRange(startDate, endDate) || startDate.IsInRange(mw.Start, mw.End))
                {
                    return mw;
                }
            }
            return null;
        }

        /// <summary>
        /// Calculates the next start and end date of all the maintenance windows from the current date
        /// </summary>
        /// <param name="aCntx">The context object</param>
        /// <param name="mWindows">The maintenance windows model object</param>
        /// <returns></returns>
        public static MaintenanceWindows GetMaintenanceWindowPeriods(AlfaCore.IAlfaContext aCntx, MaintenanceWindows mWindows)
        {
            foreach (var mw in mWindows.MaintenanceWindow)
            {

                //monthly maintenance window
                int dayOfMonth = mw.DayOfMonth;
                // When several are set, Date wins over DayOfMonth, and DayOfMonth wins over
                // DayOfWeek.
                if (!string.IsNullOrWhiteSpace(mw.Date))
                {
                    //specific date
                    GetNextMaintenanceWindow(aCntx, mw);
                }
                else if (dayOfMonth > 0)
                {
                    GetNextMonthlyMaintenanceWindow(aCntx, mw);
                }
                else if (!string.IsNullOrWhiteSpace(mw.DayOfWeek))
                {
                    GetNextWeeklyMaintenanceWindow(aCntx, mw);
                }
            }
            return mWindows;
        }

        /// <summary>
        /// Read maintenance windows XML in an unparsed string format
        /// </summary>
        /// <param name="aCntx">The context object</param>
        /// <returns></returns>
        public static string ReadMaintenanceWindowXML(AlfaCore.IAlfaContext aCntx)
        {
            var xmlObject = CommonUtils.GetXmlObject(aCntx, MWConstants.MaintenanceWindowConfig);
            if (xmlObject == null)
            {
                // A missing configuration gives an empty string here, while ReadMaintenanceWindows
                // logs and returns null instead.
                return string.Empty;
            }
            return xmlObject.XmlDef;
        }

        /// <summary>
        /// Read maintenance windows XML in a deserialized objects
        /// </summary>
        /// <param name="aCntx">The context object</param>
        /// <returns></returns>
        public static MW.Models.MaintenanceWindows ReadMaintenanceWindows(AlfaCore.IAlfaContext aCntx)
        {
            var xmlObject = CommonUtils.GetXmlObject(aCntx, MWConstants.MaintenanceWindowConfig);
            if (xmlObject == null)
            {
                string errMsg = $"{CommonUtils.GetCurrentMethodName()}{JobSchedule.JSErrorMsg.MWConfig}";
                FileHelper.WriteLogs(errMsg, aCntx.LogWriter, QuanoLix.AlfaLogEntryType.ERROR);
                return null;
            }
            // Both the period calculation and the check loops iterate the MaintenanceWindow list
            // directly.
            return xmlObject.XmlDef.XmlDeserialize<MaintenanceWindows>();
        }

        /// <summary>
        /// Write <seealso cref="MaintenanceWindows"/> into core db
        /// </summary>
        /// <param name="aCntx">The context object</param>
        /// <param name="mw">The maintenance windows model object</param>
        public static void WriteMaintenanceWindows(AlfaCore.IAlfaContext aCntx, MaintenanceWindows mw)
        {
            var xmlObject = CommonUtils.GetXmlObject(aCntx, MWConstants.MaintenanceWindowConfig);

            if (xmlObject == null)
            {
                string errMsg = $"{CommonUtils.GetCurrentMethodName()}{JobSchedule.JSErrorMsg.MWConfig}";
                FileHelper.WriteLogs(errMsg, aCntx.LogWriter, QuanoLix.AlfaLogEntryType.ERROR);
                return;
            }
            var xmlnsEmpty = new System.Xml.Serialization.XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace stops the serializer from adding its
            // default xmlns attributes to the stored XML.
            xmlnsEmpty.Add("", "");
            xmlObject.XmlDef = mw.XmlSerialize(null, xmlnsEmpty, false);
            xmlObject.Changed = true;
            aCntx.ModelSource.ViewManager.SaveIntoDatabase(xmlObject);
        }

        /// <summary>
        /// Calculate the next monthly maintenance window start date
        /// </summary>
        /// <param name="aCntx">The context object</param>
        /// <param name="mw">The maintenance window model</param>
        private static void GetNextMonthlyMaintenanceWindow(AlfaCore.IAlfaContext aCntx, MaintenanceWindow mw)
        {
            DateTime now = aCntx.GetDBTime();
            // StartTime and EndTime must parse as TimeSpan values, for example "02:00:00". A bad
            // value throws instead of being logged.
            TimeSpan startTime = TimeSpan.Parse(mw.StartTime);
            TimeSpan endTime = TimeSpan.Parse(mw.EndTime);

            // The search starts from yesterday, so a window that began late yesterday or starts
            // today can still be returned instead of next month's.
            var settings = new
                JobSchedule.RecurrenceGenerator.MonthlyRecurrenceSettings(now.Date.AddDays(-1).Add(startTime))
            {
                TypeOfEndDate = JobSchedule.RecurrenceGenerator.EndDateType.NumberOfOccurrences,
                NumberOfOccurrences = 1
            };
            settings.GetValues(mw.DayOfMonth, 1);

            DateTime nextStartDate = settings.GetNextDate(now.Date.AddDays(-1));
            // The end time is placed on the start day.
            SetWindow(mw, nextStartDate, nextStartDate.Date.Add(endTime));
        }

        /// <summary>
        /// Calculate the next specific date maintenance window start date
        /// </summary>
        /// <param name="aCntx">The context object</param>
        /// <param name="mw">The maintenance window model</param>
        private static void GetNextMaintenanceWindow(AlfaCore.IAlfaContext aCntx, MaintenanceWindow mw)
        {
            DateTime startDate;
            var success =
                string.IsNullOrWhiteSpace(mw.Format)
                ? DateTime.TryParse(mw.Date, aCntx.ModelSource.CurrentCulture,
                    System.Globalization.DateTimeStyles.None, out startDate)
                : DateTime.TryParseExact(mw.Date, mw.Format, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out startDate);

            if (!success)
            {
                var logmessage = $"{CommonUtils.GetCurrentMethodName()}{APIExManager.GetExceptionMessage(JobSchedule.JSErrorMsg.MWInvalidDate, AlfaCore.AlfaExtensions.CORE)}";
                FileHelper.WriteLogs(logmessage, aCntx.LogWriter, QuanoLix.AlfaLogEntryType.ERROR);
                return;
            }

            TimeSpan startTime = TimeSpan.Parse(mw.StartTime);
            TimeSpan endTime = TimeSpan.Parse(mw.EndTime);
            // A specific-date window is not moved to a later occurrence. A past date leaves Start
            // and End in the past.
            SetWindow(mw, startDate.Add(startTime), startDate.Add(endTime));
        }

        /// <summary>
        /// Calculate the next weekly maintenance window start date
        /// </summary>
        /// <param name="aCntx">The context object</param>
        /// <param name="mw">The maintenance window model</param>
        private static void GetNextWeeklyMaintenanceWindow(AlfaCore.IAlfaContext aCntx, MaintenanceWindow mw)
        {
            DateTime now = aCntx.GetDBTime();
            // The DayOfWeek name must convert to an enum member, because the switch selects
            // exactly one day from it.
            DayOfWeek day = mw.DayOfWeek.ToEnum<DayOfWeek>();
            TimeSpan startTime = TimeSpan.Parse(mw.StartTime);
            TimeSpan endTime = TimeSpan.Parse(mw.EndTime);

            var settingsDaily = new JobSchedule.RecurrenceGenerator.WeeklyRecurrenceSettings(
                now.Date.AddDays(-1).Add(startTime));
            settingsDaily.TypeOfEndDate = JobSchedule.RecurrenceGenerator.EndDateType.NumberOfOccurrences;
            settingsDaily.NumberOfOccurrences = 1;
            var settings = settingsDaily;
            JobSchedule.RecurrenceGenerator.SelectedDayOfWeekValues selectedDays = new
                JobSchedule.RecurrenceGenerator.SelectedDayOfWeekValues();
            switch (day)
            {
                case DayOfWeek.Sunday:
                    selectedDays.Sunday = true;
                    break;
                case DayOfWeek.Monday:
                    selectedDays.Monday = true;
                    break;
                case DayOfWeek.Tuesday:
                    selectedDays.Tuesday = true;
                    break;
                case DayOfWeek.Wednesday:
                    selectedDays.Wednesday = true;
                    break;
                case DayOfWeek.Thursday:
                    selectedDays.Thursday = true;
                    break;
                case DayOfWeek.Friday:
                    selectedDays.Friday = true;
                    break;
                case DayOfWeek.Saturday:
                    selectedDays.Saturday = true;
                    break;
            }
            settings.GetValues(1, selectedDays);

            // Starting from yesterday means a window on today's weekday is found this week, as
            // long as the generator includes today.
            DateTime nextStartDate = settings.GetNextDate(now.Date.AddDays(-1));
            SetWindow(mw, nextStartDate, nextStartDate.Date.Add(endTime));
        }

        /// <summary>
        /// Sets the window's start and end. An end earlier than the start, such as 23:00 to
        /// 01:00, is moved to the following day.
        /// </summary>
        private static void SetWindow(MaintenanceWindow mw, DateTime start, DateTime end)
        {
            mw.Start = start;
            mw.End = end < start ? end.AddDays(1) : end;
        }
    }
}
