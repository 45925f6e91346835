/*
 * Loads public-holiday data for one year from a JSON web API into a temporary database table, and
 * edits blockout calendar items through the Alfa context. The import creates the table on first
 * use, then replaces each calendar's rows for that year inside its own transaction. The remaining
 * methods work on the items of one calendar: copying them into another calendar's year, shifting
 * every date by a number of years, deleting all of them, or generating items for chosen weekdays.
 * Existing dates are gathered into a hashtable first, so that copying and weekday generation never
 * add a second item for a date the calendar already has.
 */
using System;
using System.Collections;
using System.Globalization;
using QuanoLix;
using AlfaCore;
using AlfaCore.Rest.v1;
using ITPlanSolution;
using System.Net;

namespace ITPlanSolution
{
	/// <summary>
	/// Manages blockout calendars and their items.
	/// </summary>
	public class BlockoutCalendarManager
	{
        private IAlfaContext cntx;
        public BlockoutCalendarManager(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }

        /// <summary>
        /// Public and static, so callers can read or change the table name that the import's
        /// DELETE, INSERT and CREATE TABLE statements use.
        /// </summary>
        public static string TmpTableName = "TMP_BLOCKOUTCALENDAR";
        #region Calendar read
        /// <summary>
        /// read from web
        /// </summary>
        public void ReadCalendarsFromJarMediaSource(string aYear)
        {
            AlfaHttpClient httpClient = new AlfaHttpClient(null, "");
            string url = "http://feiertage.jarmedia.de/api/?jahr=" + aYear;

            string jsonText = httpClient.MakeRequest(url, AlfaHttpVerb.GET, new HttpStatusCode[] { });

            try
            {
                AlfaJsonObjectArray list = new AlfaJsonObjectArray();
                list.ReadJson(jsonText);
                // An empty JSON array ends the import before the database is touched.
                if (list.Count == 0)
                    return;
                // Only the first array element is read; each of its children is one calendar, and
                // each grandchild is one item with "datum" and "hinweis" attributes.
                AlfaJsonObject calendars = list[0];
               
                AlfaDatabase db = this.cntx.ModelSource.DB;
                // The table has to exist before the first DELETE below, so this check runs before
                // any calendar is processed.
                CheckTempTable(db);
                int year;
                // The year is written unquoted into the SQL, so a non-integer year ends the import
                // with nothing written, although the table may already have been created.
                if (!int.TryParse(aYear, NumberStyles.Integer, CultureInfo.InvariantCulture, out year))
                    return;
                for (int i = 0; i < calendars.Children.Count; i++)
                {
                    AlfaJsonObject calendarYaers = calendars.Children[i];
                    string calendarName = calendarYaers.Name;
                    
                    bool ok = false;
                    db.StartTransactionInternal();
                    try
                    {
                        // Deleting the calendar's rows for this year first makes a repeated import
                        // replace the data instead of colliding with the primary key on name, year
                        // and date.
                        string sqlTxt = "DELETE FROM {0} WHERE CALENDAR_NAME = '{1}' AND CALENDAR_YEAR = {2}";
                        sqlTxt = string.Format(sqlTxt, TmpTableName, AlfaSql.GetSqlString(calendarName), year);
                        db.ExecuteSql(sqlTxt);
                        for (int j = 0; j < calendarYaers.Children.Count; j++)
                        {
                            AlfaJsonObject item = calendarYaers.Children[j];
                            string itemName = item.Name;
                            string itemDate = item.Attributes["datum"];
                            string itemHint = item.Attributes["hinweis"];
                            // Items without a date are skipped, and so are items whose date fails
                            // to parse.
                            if (!string.IsNullOrEmpty(itemDate))
                            {
                                CultureInfo cci = new System.Globalization.CultureInfo(0x7f);//invariant culture
                                cci.DateTimeFormat = new DateTimeFormatInfo();
                                cci.DateTimeFormat.ShortDatePattern = "yyyy-mm-dd";
                                DateTime date = DateTime.MinValue;
                                if (DateTime.TryParse(itemDate, cci, DateTimeStyles.None, out date))
                                {
                                    sqlTxt = "INSERT INTO {0} (CALENDAR_NAME,CALENDAR_YEAR,CALENDAR_SHORT_NAME,ITEM_NAME,ITEM_DATE,ITEM_HINT) VALUES( '{1}', {2}, '{3}', '{4}', {5}, '{6}' )";
                                    // The calendar name fills both CALENDAR_NAME and
                                    // CALENDAR_SHORT_NAME.
                                    sqlTxt = string.Format(sqlTxt, TmpTableName, AlfaSql.GetSqlString(calendarName), year, AlfaSql.GetSqlString(calendarName), AlfaSql.GetSqlString(itemName), AlfaSql.GetDateSql(date, db.DriverType), AlfaSql.GetSqlString( itemHint));
                                    db.ExecuteSql(sqlTxt);
                                }
                            }


                        }
                        ok = true;
                    }
                    finally
                    {
                        // Commits only when every statement for the calendar ran; an exception
                        // rolls the calendar back and then reaches the outer catch, which passes
                        // it on to the caller and stops the remaining calendars.
                        db.EndTransactionInternal(ok);
                    } //finally
                } //for   

            }
            catch { throw; }
        }

        /// <summary>
        /// checks temp table 
        /// </summary>
        private void CheckTempTable(AlfaDatabase db)
        {
            if (!db.IsTableInDatabase("TMP_BLOCKOUTCALENDAR"))
            {
                string sqlTxt = "CREATE TABLE " + BlockoutCalendarManager.TmpTableName + " (";
                sqlTxt += "CALENDAR_NAME " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 128, false) + ",";
                sqlTxt += "CALENDAR_YEAR " + db.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 33, false) + ",";
                sqlTxt += "CALENDAR_SHORT_NAME " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, true) + ",";
                sqlTxt += "ITEM_NAME " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 128, false) + ",";
                sqlTxt += "ITEM_DATE " + db.GetColumnTypeSqlName(AlfaDbColumnType.Timestamp, 0, false) + ",";
                sqlTxt += "ITEM_HINT " + db.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true) + ",";
                string keyName = "TMP_BLOCKOUTCALENDAR_KEY";
                // The key allows one row per calendar, year and date, so two items on the same day
                // in one calendar would make the INSERT fail and roll back that calendar.
                sqlTxt += "CONSTRAINT " + keyName + " PRIMARY KEY(CALENDAR_NAME,CALENDAR_YEAR,ITEM_DATE)";
                sqlTxt = sqlTxt + ")";
                // ok becomes true only after the CREATE TABLE succeeds, so a failure rolls the
                // transaction back in the finally block.
                bool ok = false;
                db.StartTransactionInternal();
                try
                {
                    db.ExecuteSql(sqlTxt);
                    ok = true;
                }
                finally
                {
                    db.EndTransactionInternal(ok);
                }
            }

        }


        #endregion

        #region manipulate calendar
        /// <summary>
        /// Copy calendar items from src to target calendar
        /// </summary>
        public void CopyCalendarItems(AlfaReference aSrc, AlfaReference aTarget)
        {
            // Target items are read first so that dates it already holds can be skipped during the
            // copy.
            AlfaSql sql = new AlfaSql("BlockoutCalendarItem", "Name,Date,Hint", "Date");
            sql.Where = string.Format("Calendar = '{0}'", aTarget);
            AlfaDataSet dsTarget = this.cntx.GetDataSet(sql);
          
            //put existing dates in hashtable
            Hashtable targetDates = new Hashtable();
            for (int i = 0; i < dsTarget.Count; i++)
            {
                // The hashtable is keyed by DateTime, so a date only counts as present when the
                // stored value is equal, time of day included.
                targetDates[dsTarget.GetDate(i, "Date")] = dsTarget[i].Reference;
            }

            this.cntx.FindClassByName("BlockoutCalendarItem");

            sql = new AlfaSql("BlockoutCalendarItem", "Date", "Date");
            sql.Where = string.Format("Calendar = '{0}'", aSrc);
            AlfaDataSet ds = this.cntx.GetDataSet(sql);

            // Each copied date keeps its month and day and takes this year, e.g. 2023-12-25 copied
            // into a 2025 calendar becomes 2025-12-25.
            int targetYear = this.cntx.GetIntValue(aTarget, "Year");
            for (int i = 0; i < ds.Count; i++)
            {
                DateTime dt = ds.GetDate(i, "Date");
                // The DateTime constructor throws for 29 February in a non-leap target year; the
                // empty catch skips that item, and any other failure, and carries on with the next
                // one.
                try
                {
                    //make new date
                    dt = new DateTime(targetYear, dt.Month, dt.Day);
                    //if date is the same (x-mas...) continue
                    if (targetDates.ContainsKey(dt))
                        continue;
                   
                    AlfaInstance src = this.cntx.GetInstance(ds[i].Reference);
                    if (src == null)
                        continue;
                    AlfaInstance target = this.cntx.CreateInstance( "BlockoutCalendarItem");
                    // All values are copied from the source item, then Calendar and Date are
                    // overwritten so the copy belongs to the target calendar and year.
                    this.cntx.ModelSource.CopyInstance(src, target, "");
                    target.PutValue("Calendar", aTarget);
                    target.PutValue("Date", dt);
                  
                }
                catch { }
            }
        }
        /// <summary>
        /// Generates new dates and keeps the month and day the same...
        /// </summary>
        public void ChangeCalendarYear(AlfaReference aCalendarRef, int anOldYear, int aNewYear)
        {
            // Every item date moves by the same number of years, e.g. old 2023 and new 2025 give
            // an offset of 2, so 2023-05-01 becomes 2025-05-01.
            int offset = aNewYear - anOldYear;
            AlfaNativeSql sql = new AlfaNativeSql(string.Format("UPDATE BLOCKOUTCALENDARITEM SET A_DATE = DATEADD(year,{0}, A_DATE) WHERE CALENDAR = '{1}'", offset, aCalendarRef));
            this.cntx.ModelSource.ExecuteCommandSqlDirect(sql, true);
        }
        /// <summary>
        /// Clears the calendar
        /// </summary>
        public void ClearCalendar(AlfaReference aCalendar)
        {
            // Deletes every item of the calendar in one statement, without loading the instances.
            AlfaNativeSql sql = new AlfaNativeSql(string.Format("DELETE FROM BLOCKOUTCALENDARITEM WHERE CALENDAR = '{0}'", aCalendar));
            this.cntx.ModelSource.ExecuteCommandSql(sql);
        }

        /// <summary>
        /// Blockouts days of week in calendar
        /// </summary>
        public void BlockoutWeekDays(AlfaReference aCalendar, AlfaIntArray daysOfWeek, DateTime aStart, DateTime anEnd, string aName)
        {
            AlfaSql sql = new AlfaSql("BlockoutCalendarItem", "Date", "Date");
            sql.Where = string.Format("Calendar = '{0}'", aCalendar);
            AlfaDataSet ds = this.cntx.GetDataSet(sql);
            //put existing dates in hashtable
            Hashtable dates = new Hashtable();
            for (int i = 0; i < ds.Count; i++)
            {
                dates[ds.GetDate(i, "Date")] = ds[i].Reference;
            }
            //calendar year
            int calendarYear = this.cntx.GetIntValue(aCalendar, "Year");
            // int.MinValue is treated as a calendar without a year.
            if (calendarYear == int.MinValue)
            {
                throw new AlfaSolutionException(SolTr.Translate(
                    "The action you are attempting is not possible because the calendar year has not been defined. Please define the calendar year."));
            }
            DateTime dim = new DateTime(calendarYear, 1, 1);
            DateTime dmax = new DateTime(calendarYear, 12, 31);
            // A start or end outside the calendar year is ignored, e.g. for 2024 a start of
            // 2023-11-01 leaves the range starting on 2024-01-01.
            if (aStart != DateTime.MinValue && aStart.Year == calendarYear)
            {
                dim = aStart;
            }
            if (anEnd != DateTime.MinValue && anEnd.Year == calendarYear)
            {
                dmax = anEnd;
            }
            // Reversed bounds are swapped, so a start of 2024-06-30 with an end of 2024-03-01
            // covers March 1 to June 30.
            if (dim > dmax)
            {
                //swap min and max
                DateTime hTime = dim;
                dim = dmax;
                dmax = hTime;
            }
            //loop from dimDate to dmaxDate and insert new blockout item
            for (DateTime date = dim; date <= dmax; date = date.AddDays(1))
            {
                // DayOfWeek counts Sunday as 0 through Saturday as 6, so daysOfWeek must hold
                // values in that numbering.
                int dayOfWeek = (int)date.DayOfWeek;
                // New items are not added to the hashtable, but each date in the loop comes up
                // only once, so no date is created twice in one call.
                if (daysOfWeek.Contains(dayOfWeek) && !dates.ContainsKey(date))
                {
                    AlfaInstance newInst = this.cntx.CreateInstance( "BlockoutCalendarItem");
                    newInst.PutValue("Calendar", aCalendar);
                    newInst.PutValue("Date", date);
                    newInst.PutValue("Name", aName);
                }


            }
           
        }



       

        #endregion
    }
}
