/*
 * Drives a calendar import editor: it offers a list of years, asks BlockoutCalendarManager to read
 * calendars for a chosen year, lists the rows of the manager's temporary table with a flag for
 * calendars already stored, and on confirmation writes the selected ones as BlockoutCalendar
 * objects with their items. OnEnterView must run before OnGetYears, because the year list is built
 * once into the dsYears field and only filled into new sets afterwards. Every step reads the Year
 * value of the view's base reference, so the year list, the staged-calendar query and the Exists
 * check all follow the same year. OnExitView reads the user's choices back from the poCalendars
 * control and replaces the items of calendars that already exist.
 */
using System;
using System.Text;
using System.Globalization;
using QuanoLix;
using QuanoLix.Cryptography;
using ZendeLin;
using AlfaCore;
using ObdaLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    /// <summary>
    /// State is kept per handler instance: dsYears is filled in OnEnterView and read by OnGetYears,
    /// which leaves the control without data while it is null or empty.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class BOCLNDR_Import_EditorHandler : AlfaExecutable
    {
        //---------------------------------------------------------------------
        AlfaDataSet dsYears;
        //---------------------------------------------------------------------
        public BOCLNDR_Import_EditorHandler()
        {
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// This method will be called when the view will show calendar.
        /// </summary>
        /// <param name="aView">Interface of the current view</param>
        //---------------------------------------------------------------------
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The offered range is relative to today: if the current year is Y, rows run from
                // Y-10 to Y+20, 31 year rows in all, independent of the year stored on the object.
                DateTime d = DateTime.Today;
                int minYear = d.Year - 10;
                int maxYear = d.Year + 20;
                dsYears = Cntx.CreateDataSet();
                dsYears.AddColumn("Name", AlfaValueType.String, false);
                // An empty Year keeps intYear at int.MinValue, while a non-numeric one makes
                // TryParse set it to 0; neither matches any year in the range, so no row is
                // preselected.
                string year = Cntx.GetStrValue(aView.BaseReference, "Year");
                int intYear = int.MinValue;
                if (!string.IsNullOrEmpty(year))
                    int.TryParse(year, out intYear);
                // The first row is left blank, giving an empty choice at index 0, which OnGetYears
                // selects when no year is set.
                dsYears.AddEmptyRow();
                for (int i = minYear; i <= maxYear; i++)
                {
                    AlfaDataSetRow row = dsYears.AddEmptyRow();
                    // Only the row whose year equals the stored Year is marked selected; every
                    // other row keeps its default selection state.
                    row.Values[0].Set(i.ToString(System.Globalization.CultureInfo.InstalledUICulture));
                    if (intYear == i)
                        row.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                //HandleException
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// This method will be called by presentation framework to get data 
        /// object  for the control of the view.
        /// </summary>
        /// <param name="aView">Interface of the view</param>
        /// <param name="aCtrl">Interface of the view control</param>
        //---------------------------------------------------------------------
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // A fresh data set is created on each call and filled from dsYears, and the
                // selection below is applied to that set before it is handed to the control.
                if (!AlfaDataSet.IsNullOrEmpty(dsYears))
                {
                    AlfaDataSet dsOut = Cntx.CreateDataSet();
                    dsOut.CopyFrom(dsYears);
                    string year = Cntx.GetStrValue(aView.BaseReference, "Year");
                    // Select is given the Year text as stored; with no year, index 0, the blank
                    // row added in OnEnterView, is selected.
                    if (!string.IsNullOrEmpty(year))
                        dsOut.Select(year, true);
                    else
                        dsOut.Select(0, true);
                    aCtrl.DataSet = dsOut;
                }
            }
            catch (Exception ex)
            {
                //HandleException
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// This method will be called when the calendars import will be real-
        /// ized.
        /// </summary>
        /// <param name="aView">Interface of the current view</param>
        /// <param name="aCtrl">Interface of the current control</param>
        //---------------------------------------------------------------------
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // An empty Year and any value that is not an integer from 2000 to 2040 raise
                // AlfaSolutionException, which the catch below turns into the view's error state;
                // "1999" and "abc" both give "The year is not valid."
                string year = Cntx.GetStrValue(aView.BaseReference, "Year");
                if (string.IsNullOrEmpty(year))
                    throw new AlfaSolutionException(SolTr.Translate("A year must be defined."));
                int intYear = int.MinValue;
                if (!int.TryParse(year, out intYear) || intYear < 2000 || intYear > 2040)
                    throw new AlfaSolutionException(SolTr.Translate("The year is not valid."));
                // The year text itself is passed on, after it has been shown to parse as an
                // integer within 2000 to 2040.
                BlockoutCalendarManager manager = new BlockoutCalendarManager(Cntx);
                manager.ReadCalendarsFromJarMediaSource(year);                
            }
            catch (Exception ex)
            {
                //HandleException
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// This method will be called by presentation framework to get presen
        /// tation data for the page area.
        /// </summary>
        /// <param name="anObject">Presentation object which wants to get 
        /// presentation data</param>
        //---------------------------------------------------------------------
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetImportCalendars(AlfaPresentationDataSet anObject)
        {
            try
            {
                // DataSet is cleared first, so every early return below leaves the area with no
                // data rather than a set from an earlier call.
                anObject.DataSet = null;
                string sQuery = "SELECT DISTINCT CALENDAR_YEAR,CALENDAR_NAME,CALENDAR_SHORT_NAME " +
                    "FROM {0} ORDER BY CALENDAR_YEAR,CALENDAR_NAME,CALENDAR_SHORT_NAME";
                // Without a Year the query lists the distinct staged calendars of all years,
                // ordered by year, name and short name.
                sQuery = string.Format(sQuery, BlockoutCalendarManager.TmpTableName);
                string year = Cntx.GetStrValue(anObject.BaseReference, "Year");
                if (!string.IsNullOrEmpty(year))
                {
                    // A non-numeric Year ends the call with no data; a numeric one is rewritten
                    // with the invariant culture, so the SQL gets a plain integer literal, and the
                    // same text is reused for the Exists query further down.
                    int intYear;
                    if (!int.TryParse(year, out intYear))
                        return;
                    year = intYear.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    sQuery = "SELECT DISTINCT CALENDAR_YEAR,CALENDAR_NAME,CALENDAR_SHORT_NAME " +
                        "FROM {0} WHERE CALENDAR_YEAR = {1} ORDER BY CALENDAR_YEAR,CALENDAR_NAME,CALENDAR_SHORT_NAME";
                    sQuery = string.Format(sQuery, BlockoutCalendarManager.TmpTableName, year);
                }
                AlfaDataSet dsCalendars = null;
                // Any exception from this query is swallowed and the call returns with DataSet
                // still null, so no error state is set for it.
                try
                {
                    dsCalendars = Cntx.ModelSource.GetDataSetSql(sQuery);
                }
                catch
                {
                    return;
                }
                // Exists is added here and set to true only by the comparison further down; the
                // four column infos supply the translated captions shown for the grid.
                dsCalendars.AddColumn("Exists", AlfaValueType.Boolean, false);
                dsCalendars.Info = new AlfaDataSetInfo();
                dsCalendars.Info.CreateColInfo(SolTr.Translate("Year"), dsCalendars.GetColIndex("CALENDAR_YEAR"));
                dsCalendars.Info.CreateColInfo(SolTr.Translate("Calendar Name"), dsCalendars.GetColIndex("CALENDAR_NAME"));
                dsCalendars.Info.CreateColInfo(SolTr.Translate("Short Name"), dsCalendars.GetColIndex("CALENDAR_SHORT_NAME"));
                dsCalendars.Info.CreateColInfo(SolTr.Translate("Exists"), dsCalendars.GetColIndex("Exists"));
                anObject.DataSet = dsCalendars;
                // When no calendars are staged, a placeholder set with a message row replaces
                // the empty calendar set as the presented data.
                if (AlfaDataSet.IsNullOrEmpty(dsCalendars))
                {
                    AlfaDataSet dsOut = Cntx.CreateDataSet();
                    dsOut.AddColumn("Calendars", AlfaValueType.String, false);
                    AlfaDataSetRow row = dsOut.AddEmptyRow();
                    dsOut.PutValue(dsOut.Count - 1, "Calendars", SolTr.Translate("No calendars have been found for import"));
                    // The message row is marked unselectable so it cannot be picked as a calendar
                    // to import.
                    row.IsSelectable = false;
                    anObject.DataSet = dsOut;
                    return;
                }
                AlfaClass blockoutCalendarClass = Cntx.FindClassByName("BlockoutCalendar");
                if (blockoutCalendarClass != null)
                {
                    // Stored calendars come from the table of the BlockoutCalendar class, filtered
                    // by the same normalized year when one is set; if the class is not found, no
                    // row gets Exists set.
                    sQuery = string.Format("SELECT NAME,A_YEAR FROM {0}", blockoutCalendarClass.DBTableName);
                    if (!string.IsNullOrEmpty(year))
                        sQuery = string.Format("SELECT NAME,A_YEAR FROM {0} WHERE A_YEAR = {1}", blockoutCalendarClass.DBTableName, year);
                    AlfaDataSet dsBlockoutCalendars = Cntx.ModelSource.GetDataSetSql(sQuery);
                    // The loop below compares keys of the form name-year against NAME: a staged
                    // calendar named Holidays with year Y gives "Holidays-Y", and Exists becomes
                    // true only if that exact text is among the stored NAME values.
                    dsBlockoutCalendars.JoinColumns("NAME,A_YEAR", "NAME", "-");
                    AlfaStrArray names = dsBlockoutCalendars.GetColumnStrArray("NAME", false);
                    if (!AlfaDataSet.IsNullOrEmpty(dsBlockoutCalendars))
                    {
                        for (int i = 0; i < dsCalendars.Count; i++)
                        {
                            string name = dsCalendars.GetString(i, "CALENDAR_NAME");
                            int y = dsCalendars.GetInt(i, "CALENDAR_YEAR");
                            name += "-" + y.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            if (names.Contains(name))
                                dsCalendars.PutValue(i, "Exists", true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// This method will be called when the view is exiting.
        /// </summary>
        /// <param name="aView">Interface of the current view</param>
        /// <param name="bRes">The result of the OnCancel()</param>
        //---------------------------------------------------------------------
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // A false bRes ends the method without writing anything.
            if (!bRes)
                return;
            try
            {
                // Rows come from the poCalendars control, and only those the user marked as
                // selected are written.
                AlfaDataSet dsCalendars = aView.GetControlDataSet("poCalendars"); 
                if (AlfaDataSet.IsNullOrEmpty(dsCalendars))
                    return;
                AlfaClass boCalendarClass = Cntx.FindClassByName("BlockoutCalendar");
                AlfaClass boCalendarItemClass = Cntx.FindClassByName("BlockoutCalendarItem");
                for (int i = 0; i < dsCalendars.Count; i++)
                {
                    if (dsCalendars[i].IsSelected)
                    {
                        string name = dsCalendars.GetString(i, "CALENDAR_NAME");
                        int year = dsCalendars.GetInt(i, "CALENDAR_YEAR");
                        string shortName = dsCalendars.GetString(i, "CALENDAR_SHORT_NAME");
                        // Single quotes in the name are doubled so it fits inside the quoted SQL
                        // literal; the year is an int and is inserted as a number.
                        string sqlName = (name ?? string.Empty).Replace("'", "''");
                        string sql = "SELECT REFSTR FROM {0} WHERE NAME = '{1}' AND A_YEAR = {2}";
                        sql = string.Format(sql, boCalendarClass.DBTableName, sqlName, year);
                        AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
                        // candCalRef stays empty when no BlockoutCalendar with this name and year
                        // exists; when several match, only the first row is used.
                        AlfaReference candCalRef = AlfaReference.Empty;
                        if (!AlfaDataSet.IsNullOrEmpty(ds))
                            candCalRef = ds.GetReference(0, "REFSTR");
                        sql = "SELECT CALENDAR_YEAR,CALENDAR_NAME,CALENDAR_SHORT_NAME,ITEM_NAME,ITEM_DATE,ITEM_HINT " +
                            "FROM {0} WHERE (CALENDAR_NAME = '{1}' AND CALENDAR_YEAR = {2}) " +
                            "ORDER BY ITEM_DATE";
                        sql = string.Format(sql, BlockoutCalendarManager.TmpTableName, sqlName, year);
                        AlfaDataSet ds1 = Cntx.ModelSource.GetDataSetSql(sql);
                        // Nothing is created or changed when the temporary table has no items for
                        // this calendar, even if the calendar already exists.
                        if (!AlfaDataSet.IsNullOrEmpty(ds1))
                        {
                            AlfaInstance aInst = null;
                            // A new calendar is created when none exists; otherwise the existing
                            // one is opened for update and its BlockoutCalendarItem objects are
                            // queued for deletion at transaction end, so the staged items replace
                            // them rather than adding to them.
                            if (candCalRef.IsEmpty)
                                aInst = Cntx.CreateInstance(boCalendarClass.Name);
                            else
                            {
                                aInst = Cntx.GetInstanceForUpdate(candCalRef);
                                AlfaDeleteSql deleteSql = new AlfaDeleteSql("BlockoutCalendarItem");
                                deleteSql.Where = string.Format("Calendar = '{0}'", candCalRef);
                                deleteSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
                                Cntx.ModelSource.ExecuteCommandSql(deleteSql);
                            }
                            if (aInst == null)
                                throw new AlfaSolutionException(SolTr.Translate("Cannot create/update an object of the class BlockoutCalendar."));
                            aInst.PutValue("Name", name);
                            aInst.PutValue("Year", year);
                            aInst.PutValue("ShortName", shortName);
                            // Instance ids for all items are reserved in one call and handed out
                            // in sequence: with 12 staged items and a first reserved id n, the
                            // items get ids n to n+11.
                            int nextInstId = Cntx.ModelSource.ReserveInstanceId(boCalendarItemClass, ds1.Count);
                            for (int j = 0; j < ds1.Count; j++)
                            {
                                AlfaInstance boCalendarItemInst = Cntx.ModelSource.CreateInstance(boCalendarItemClass, nextInstId++);
                                if (boCalendarItemInst == null)
                                    throw new AlfaSolutionException(SolTr.Translate("Cannot create an object of the class BlockoutCalendarItem."));
                                // Each item links to the calendar through aInst.Reference and
                                // takes its name, date and hint from one staged row, in item date
                                // order.
                                boCalendarItemInst.PutValue("Calendar", aInst.Reference);
                                boCalendarItemInst.PutValue("Name", ds1.GetString(j, "ITEM_NAME"));
                                boCalendarItemInst.PutValue("Date", ds1.GetDate(j, "ITEM_DATE"));
                                boCalendarItemInst.PutValue("Hint", ds1.GetString(j, "ITEM_HINT"));
                            }
                        }
                    }
                }                    
            }
            catch (Exception ex)
            {
                // Any failure, including the two AlfaSolutionException cases above, is reported
                // through the view's error state.
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        //---------------------------------------------------------------------
    }
}
