/*
 * Drives an editor view where one person enters hours and a comment per day against several tasks,
 * one week at a time. OnEnterView reads the person, the tasks and an optional start date from view
 * globals. It then loads each task's date range and the person's stored sums, and picks the first
 * week to show. The year and month combos and the next/previous buttons only move selFDOW. Each
 * presentation request then builds or reuses a weekly grid keyed by its first day of week, cached
 * in weekDict so edits survive navigation. On a confirmed exit, every cached grid is compared with
 * the loaded database rows to create, update or delete TimeTrack instances.
 */
using QuanoLix.Cryptography;
using AlfaCore;
using PrideRen;
using System;
using QuanoLix;
using QuanoLix.Utilities;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.Threading;

namespace ITPlanSolution
{
    /// <summary>
    /// Its fields carry state from one handler call to the next. SetTasksStartEndDates and
    /// AppendUnitDictionaries fill dictionaries with Add, so loading the same tasks or days a
    /// second time on one instance would throw.
    /// </summary>
    [AlfaCore.AlfaClassAttribute(@"EditorHandler")]
    public class PERS_MultiTaskTrack_EditorHandler : AlfaCore.AlfaExecutable
    {
        #region fields
        private PrideRen.IAlfaControl cmbYear;
        private PrideRen.IAlfaControl cmbMonth;
        /// <summary>
        /// Grid currently on screen; it is also the weekDict entry for currFDOW, so edits made in
        /// it stay in the cache.
        /// </summary>
        private AlfaCore.AlfaDataSet currWeekTimeTrack;
        /// <summary>
        /// Set by CheckColumnWidths on the first presentation request.
        /// </summary>
        private bool bColumnWidthsDefined;
        private QuanoLix.AlfaReference personRef = QuanoLix.AlfaReference.Empty;
        /// <summary>
        /// Earliest start and latest end over all tasks; MinValue means unknown, and OnEnterView
        /// then stops before setting up the controls.
        /// </summary>
        private System.DateTime taskStart = DateTime.MinValue, taskEnd = DateTime.MinValue;
        /// <summary>
        /// Year range offered by the year combo; ChangeSelectedDateValues widens it when navigation
        /// leaves it.
        /// </summary>
        private int startYear = -1, endYear = -1;
        private int selYear = -1, selMonth = -1;
        /// <summary>
        /// Week that the next presentation request will show, as its first day in the current
        /// culture.
        /// </summary>
        private DateTime selFDOW = DateTime.MinValue;
        /// <summary>
        /// One grid per shown week, keyed by first day of week; unsaved edits live here until
        /// OnExitView writes them.
        /// </summary>
        private Dictionary<DateTime, AlfaCore.AlfaDataSet> weekDict = new Dictionary<DateTime, AlfaCore.AlfaDataSet>();
        /// <summary>
        /// Task reference and name in query order; a task's index here is its row in every grid.
        /// </summary>
        private List<Tuple<QuanoLix.AlfaReference, String>> tasks = new List<Tuple<AlfaReference, String>>();
        private AlfaCore.AlfaRefArray taskRefs = new AlfaCore.AlfaRefArray();
        /// <summary>
        /// Start and end date per task, read by IsOutOfRange.
        /// </summary>
        private Dictionary<QuanoLix.AlfaReference, Tuple<DateTime, DateTime>> refDates = new Dictionary<AlfaReference, Tuple<DateTime, DateTime>>();
        /// <summary>
        /// Stored TimeTrack rows per calendar day, then per task, added as each week is built;
        /// UpdateTimeTracking uses it to choose between create, update and delete.
        /// </summary>
        private Dictionary<DateTime, Dictionary<AlfaReference, TimeTrackUnit>> dbUnits = new Dictionary<DateTime, Dictionary<AlfaReference, TimeTrackUnit>>();
        private Dictionary<AlfaReference, Dictionary<DateTime, List<TimeTrackUnit>>> refUnitDict = new Dictionary<AlfaReference, Dictionary<DateTime, List<TimeTrackUnit>>>();
        /// <summary>
        /// Last weekly sum computed per task and week; UpdateTotals takes the difference from it.
        /// </summary>
        private Dictionary<AlfaReference, Dictionary<DateTime, double>> totals = new Dictionary<AlfaReference, Dictionary<DateTime, double>>();
        /// <summary>
        /// Running total hours per task, seeded with zero, then replaced by ReadTotals and adjusted
        /// by UpdateTotals.
        /// </summary>
        private Dictionary<AlfaReference, double> refTotals = new Dictionary<AlfaReference, double>();

        /// <summary>
        /// Maps day 0 to 6 to that day's value column and 7 to the Total column; the comment column
        /// is always the value column plus one. It is filled only while the first grid is built,
        /// which is enough because all grids share one layout.
        /// </summary>
        private Dictionary<int, int> colIndexDict = new Dictionary<int, int>();
        /// <summary>
        /// Task reference to grid row; the totals row sits after the last task row.
        /// </summary>
        private Dictionary<QuanoLix.AlfaReference, int> rowIndexDict = new Dictionary<AlfaReference, int>();

        /// <summary>
        /// Week whose grid is on screen; after navigation it lags selFDOW until the next
        /// presentation request.
        /// </summary>
        private DateTime currFDOW = DateTime.MinValue;

        int padding = 4;
        /// <summary>
        /// Defaults, replaced in OnEnterView by the colors of the BlockoutCalendarItem class
        /// settings when present.
        /// </summary>
        private Color blockoutFgColor = Color.White, blockoutBgColor = Color.Red;
        #endregion fields

        #region eventhandlers
        /// <summary>
        /// Sets up the view session. Both the global checks and the task date range must pass
        /// before the controls, selection and totals are prepared.
        /// </summary>
        [AlfaCore.AlfaMethodAttribute(@"EditorHandler", @"OnEnterView")]
        public void OnEnterView(PrideRen.IAlfaView aView)
        {
            try
            {
                // The as casts give null for a value of another type, which the check below
                // rejects.
                personRef = aView.Globals["Person"] as QuanoLix.AlfaReference;
                taskRefs = aView.Globals["Tasks"] as AlfaCore.AlfaRefArray;
                DateTime input = DateTime.MinValue;
                // InitDate is optional; a value that is not a DateTime makes the cast throw, and
                // the error goes to the view's ErrorState.
                object dtValue = aView.Globals["InitDate"];
                if (dtValue != null)
                {
                    input = (DateTime)dtValue;
                }

                if (QuanoLix.AlfaReference.IsNullOrEmpty(personRef) || taskRefs == null || taskRefs.Count == 0)
                {
                    throw new QuanoLix.AlfaSolutionException(SolTr.Translate(@"The person and tasks must be defined for the global variables."));
                }
                
                // Must run before ReadTotals. It adds zero entries to refTotals with Add, which
                // would throw if ReadTotals had set those keys first.
                SetTasksStartEndDates();
                // Without a usable range the handler returns quietly, leaving combos, selection
                // and totals unset.
                if (taskStart == DateTime.MinValue || taskEnd == DateTime.MinValue || taskStart > taskEnd) return;

                QuanoLix.AlfaClassSettings setng = Cntx.GetClassSettings(@"BlockoutCalendarItem");
                if (setng != null)
                {
                    blockoutFgColor = setng.ForeColor;
                    blockoutBgColor = setng.BackColor;
                }

                cmbYear = aView.FindControl(@"cmbYear");
                cmbMonth = aView.FindControl(@"cmbMonth");

                startYear = taskStart.Year;
                endYear = taskEnd.Year;
                // Without InitDate the week containing the earliest task start is shown, and year
                // and month come from that start date itself.
                if (input == DateTime.MinValue)
                {
                    selYear = taskStart.Year;
                    selMonth = taskStart.Month;
                    selFDOW = GetFirstDayOfWeek(taskStart);
                }
                else 
                {
                    selFDOW = GetFirstDayOfWeek(input);
                    // With InitDate, year and month come from the week's first day. A week
                    // starting in late December of the prior year selects that year, and the year
                    // range is widened to include it.
                    ChangeSelectedDateValues(0);
                }

                // Overwrites the zero seeds with this person's stored sums per task.
                ReadTotals(personRef, taskRefs);
            }
            catch (System.Exception exc)
            {
                aView.ErrorState.Set(exc, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Fills the year combo with one row per year from startYear to endYear inclusive, marking
        /// selYear as selected.
        /// </summary>
        [AlfaCore.AlfaMethodAttribute(@"EditorHandler", @"OnGetControlData")]
        public void OnGetYears(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            try
            {
                AlfaCore.AlfaDataSet ds = Cntx.CreateDataSet(@"Name", "");
                for (int yr = startYear; yr <= endYear; yr++)
                {
                    ds.AddEmptyRow();
                    ds.PutValue(ds.Count - 1, @"Name", yr.ToString());
                    if (yr == selYear) ds[ds.Count - 1].IsSelected = true;
                }
                aCtrl.DataSet = ds;
            }
            catch (System.Exception exc)
            {
                aView.ErrorState.Set(exc, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Lists the culture's month names from January to December in order, so row index equals
        /// month minus one; OnSelectMonth maps the chosen name back to a number.
        /// </summary>
        [AlfaCore.AlfaMethodAttribute(@"EditorHandler", @"OnGetControlData")]
        public void OnGetMonths(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            try
            {
                AlfaCore.AlfaDataSet ds = Cntx.CreateDataSet(@"Name", "");
                String[] monthNames = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.MonthNames;

                for (int mon = 0; mon < 12; mon++)
                {
                    ds.AddEmptyRow();
                    String monName = monthNames[mon];
                    ds.PutValue(ds.Count - 1, @"Name", monName);
                    // selMonth is 1-based, while the loop index is 0-based.
                    if (mon == selMonth - 1) ds[ds.Count - 1].IsSelected = true;
                }
                aCtrl.DataSet = ds;
            }
            catch (System.Exception exc)
            {
                aView.ErrorState.Set(exc, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Reads the selection from cmbYear rather than aCtrl. The chosen year's first of January
        /// is moved forward to taskStart when earlier, and the week containing the first of that
        /// month is shown. With tasks starting in March of the chosen year, month 3 is selected;
        /// for a later year, January.
        /// </summary>
        [AlfaCore.AlfaMethodAttribute(@"EditorHandler", @"OnPutControlData")]
        public void OnSelectYear(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            try
            {
                var ds = cmbYear.DataSet;
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds[i].IsSelected)
                    {
                        selYear = int.Parse(ds.GetString(i, @"Name"));
                        var curDate = new DateTime(selYear, 1, 1);
                        if (curDate < taskStart) curDate = taskStart;
                        selMonth = curDate.Month;
                        curDate = new DateTime(selYear, selMonth, 1);
                        selFDOW = GetFirstDayOfWeek(curDate);
                        break;
                    }
                }
            }
            catch (System.Exception exc)
            {
                aView.ErrorState.Set(exc, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Matches the selected name against the culture's month names; when nothing matches, the
        /// selection stays as it was. The year is kept, and the shown week is the one containing
        /// the first of that month, which may begin in the previous month.
        /// </summary>
        [AlfaCore.AlfaMethodAttribute(@"EditorHandler", @"OnPutControlData")]
        public void OnSelectMonth(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            try
            {
                String[] monthNames = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.MonthNames;

                var ds = cmbMonth.DataSet;
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds[i].IsSelected)
                    {
                        String month = ds.GetString(i, @"Name");
                        for (int m = 0; m < monthNames.Length; m++)
                        {
                            if (monthNames[m] == month)
                            {
                                selMonth = m + 1;
                                var curDate = new DateTime(selYear, selMonth, 1);
                                selFDOW = GetFirstDayOfWeek(curDate);
                                break;
                            }
                        }
                        // Only the first selected row is considered.
                        break;
                    }
                }
            }
            catch (System.Exception exc)
            {
                aView.ErrorState.Set(exc, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Moves the selection one week forward; the grid changes on the next presentation request.
        /// </summary>
        [AlfaCore.AlfaMethodAttribute(@"EditorHandler", @"OnButtonClick")]
        public void OnNextWeek(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            try
            {
                ChangeSelectedDateValues(7);
            }
            catch (System.Exception exc)
            {
                aView.ErrorState.Set(exc, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Moves the selection one week back; the grid changes on the next presentation request.
        /// </summary>
        [AlfaCore.AlfaMethodAttribute(@"EditorHandler", @"OnButtonClick")]
        public void OnPreviousWeek(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            try
            {
                ChangeSelectedDateValues(-7);
            }
            catch (System.Exception exc)
            {
                aView.ErrorState.Set(exc, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Supplies the grid for the selected week. The order matters: the outgoing week's totals
        /// are recomputed before currWeekTimeTrack is replaced.
        /// </summary>
        [AlfaCore.AlfaMethodAttribute(@"EditorHandler", @"OnGetPresentationData")]
        public void OnGetTimeTrackDataSet(PrideRen.AlfaPresentationDataSet anObject)
        {
            try
            {
                if (!bColumnWidthsDefined) CheckColumnWidths(anObject);

                if(currWeekTimeTrack != null)
                {
                    // Folds edits made in the outgoing week into the running totals. This must
                    // come before TryGetValue, which sets currWeekTimeTrack to null on a miss.
                    UpdateTotals(currFDOW, currWeekTimeTrack);
                }
                currFDOW = selFDOW;
                // A cached grid is reused with its unsaved edits and its totals from when it was
                // last left; only a new grid gets its totals computed here.
                if (!weekDict.TryGetValue(selFDOW, out currWeekTimeTrack))
                {
                    currWeekTimeTrack = CreateTimeTrackDataSet(personRef, selFDOW, tasks);
                    weekDict.Add(selFDOW, currWeekTimeTrack);
                    UpdateTotals(currFDOW, currWeekTimeTrack);
                }
                anObject.DataSet = currWeekTimeTrack;
            }
            catch (System.Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// A false bRes means the view was not confirmed, and nothing is saved.
        /// </summary>
        [AlfaCore.AlfaMethodAttribute(@"EditorHandler", @"OnExitView")]
        public void OnExitView(PrideRen.IAlfaView aView, bool bRes)
        {
            if (!bRes) return;

            try
            {
                // Only the current grid is checked here; UpdateTimeTracking then walks every
                // cached week.
                if (!AlfaDataSet.IsNullOrEmpty(currWeekTimeTrack) && !AlfaReference.IsNullOrEmpty(personRef))
                {
                    UpdateTimeTracking();
                }
            }
            catch (System.Exception exc)
            {
                aView.ErrorState.Set(exc, QuanoLix.AppError.Error);
            }
        }
        #endregion eventhandlers

        /// <summary>
        /// Writes every cached week to TimeTrack instances, day by day and task by task, comparing
        /// each grid cell with the stored row for that day and task. Afterwards each task's
        /// TIMETRACKVALUE is refreshed.
        /// </summary>
        private void UpdateTimeTracking()
        {
            foreach (DateTime date in weekDict.Keys)
            {
                AlfaDataSet weeklySet = weekDict[date];
                for (int day = 0; day < 7; day++)
                {
                    DateTime dayOfWeek = date.AddDays(day);
                    Dictionary<AlfaReference, TimeTrackUnit> unitDict;
                    // unitDict stays null on days with no stored rows, so every task counts as new
                    // that day.
                    dbUnits.TryGetValue(dayOfWeek, out unitDict);
                    int colIndex = colIndexDict[day];
                    foreach (AlfaReference taskRef in rowIndexDict.Keys)
                    {
                        int rowIndex = rowIndexDict[taskRef];
                        // Column 0 is the task name; it is stored on the instance as TaskName.
                        String taskName = weeklySet[rowIndex].GetString(0, true);
                        TimeTrackUnit matchedUnit = null;
                        if (unitDict != null)
                        {
                            unitDict.TryGetValue(taskRef, out matchedUnit);
                        }

                        double value = 0;
                        String comments = "";
                        AlfaCore.AlfaValue val = weeklySet[rowIndex][colIndex];
                        // An undefined hours cell leaves value at 0, which counts as nothing
                        // entered.
                        if (val != null && val.Defined()) value = ((AlfaRealValue)val).Datum;
                        // The comment sits in the column right after the hours column.
                        val = weeklySet[rowIndex][colIndex + 1];
                        if(val != null && val.Defined()) comments = val.ToString();

                        AlfaInstance inst = null;
                        if (matchedUnit == null) //create new date TimeTrack if there is val to record
                        {
                            // A new row is only created when hours were entered; a comment alone
                            // is not saved.
                            if (value == double.MinValue || value == 0) continue;
                            inst = Cntx.CreateInstance(@"TimeTrack");
                            inst.PutValue(@"Status", @"Entered");
                        }
                        else 
                        {
                            if (value != double.MinValue && value != 0) //update instance
                            {
                                // Unchanged hours and comment need no write.
                                if (value == matchedUnit.val && comments == matchedUnit.comments) continue;
                                inst = Cntx.GetInstanceForUpdate(matchedUnit.reference);
                            }
                            else // value is minval or 0 //remove timetrack instance
                            {
                                // Clearing the hours of a stored row deletes that TimeTrack
                                // instance, including its comment.
                                Cntx.DeleteInstance(matchedUnit.reference);
                                continue;
                            }
                        }
                        if (inst != null)
                        {
                            // Status is set only on new instances, so an updated row keeps its
                            // stored status.
                            inst.PutValue(@"Owner", personRef);
                            inst.PutValue(@"Task", taskRef);
                            inst.PutValue(@"TaskName", taskName);
                            inst.PutValue(@"Date", dayOfWeek);
                            inst.PutValue(@"Value", value);
                            inst.PutValue(@"Description", comments);
                        }
                    }
                }
            }
            foreach (AlfaReference taskRef in taskRefs)
            {
                // The sum covers every TIMETRACK row of the task, whatever its owner. The
                // reference text is placed directly into the statement.
                AlfaNativeSql sql = new AlfaNativeSql($@"UPDATE SKILLREQUEST SET TIMETRACKVALUE = (SELECT SUM(A_VALUE) FROM TIMETRACK WHERE TASK = '{taskRef}') WHERE REFSTR = '{taskRef}'");
                sql.ExecutionType = AQLExecutionType.Update;
                Cntx.ModelSource.ExecuteCommandSql(sql);
            }
        }

        /// <summary>
        /// Shifts the selected week and widens the year range so the year combo can show it.
        /// Example: moving 7 days from a week starting in late December of endYear gives a selYear
        /// one higher, and endYear grows to match.
        /// </summary>
        private void ChangeSelectedDateValues(int daysOffset)
        {
            selFDOW = selFDOW.AddDays(daysOffset);
            selYear = selFDOW.Year;
            selMonth = selFDOW.Month;
            if (selYear < startYear) startYear = selYear;
            if (selYear > endYear) endYear = selYear;
        }

        /// <summary>
        /// Only records that the first presentation request has been handled.
        /// </summary>
        private void CheckColumnWidths(PrideRen.AlfaPresentationDataSet po)
        {
            bColumnWidthsDefined = true;
        }

        /// <summary>
        /// Decides whether a task accepts hours on a given day. For a task with stored dates, an
        /// unknown start or a MaxValue end marks every day out of range; otherwise days outside
        /// start to end are. References without an entry, such as Empty for the totals row, use the
        /// overall range. Comparisons include the time of day.
        /// </summary>
        private bool IsOutOfRange(AlfaReference aTaskRef, DateTime aDate)
        {
            Tuple<DateTime, DateTime> dates;
            if (refDates.TryGetValue(aTaskRef, out dates))
            {
                var tStart = dates.Item1;
                var tEnd = dates.Item2;
                if (tStart == DateTime.MinValue || tEnd == DateTime.MaxValue)
                {
                    return true;
                }
                else
                {
                    return aDate < tStart || aDate > tEnd;
                }
            }
            return aDate < taskStart || aDate > taskEnd;
        }

        /// <summary>
        /// Recomputes the totals of one weekly grid. For each day it sums in-range task hours into
        /// the totals row, at index taskRefs.Count. For each task it writes the week's sum and
        /// running total into the Total column.
        /// </summary>
        private void UpdateTotals(DateTime fdow, AlfaDataSet ds)
        {
            if (ds == null) return;

            //calculate weekly totals
            double totWk = 0;
            for (int dow = 0; dow < 7; dow++)
            {
                int valColIndx = colIndexDict[dow];
                DateTime day = fdow.AddDays(dow);
                double total = 0d;
                for (int task = 0; task < taskRefs.Count; task++)
                {
                    if (!IsOutOfRange(taskRefs[task], day))
                    {
                        var val = ds[rowIndexDict[taskRefs[task]]][valColIndx];
                        if (val != null && val.Defined()) total += ((AlfaRealValue)val).Datum;
                    }
                }
                ds[taskRefs.Count][valColIndx].Set(total);
                totWk += total;
            }

            // calculate total duration of all tasks
            int valColIndx_tot = colIndexDict[7];
            double totTask = 0d;

            for (int task = 0; task < taskRefs.Count; task++)
            {
                AlfaReference taskRef = taskRefs[task];
                Dictionary<DateTime, double> taskTotals;
                if (!totals.TryGetValue(taskRef, out taskTotals))
                {
                    taskTotals = new Dictionary<DateTime, double>();
                    totals.Add(taskRef, taskTotals);
                }

                double total = 0d;

                //calculate total weekly
                for (int dow = 0; dow < 7; dow++)
                {
                    int valColIndx = colIndexDict[dow];
                    DateTime day = fdow.AddDays(dow);
                    if (!IsOutOfRange(taskRef, day))
                    {
                        var val = ds[rowIndexDict[taskRef]][valColIndx];
                        if (val != null && val.Defined()) total += ((AlfaRealValue)val).Datum;
                    }
                }
                double curWeekTotal;
                // A week seen for the first time has a previous sum of 0, so its whole sum goes
                // into the running total. Example: running total 20 and a new week summing 5 give
                // 25; if that week is later edited to 8, the difference of 3 gives 28.
                if (!taskTotals.TryGetValue(fdow, out curWeekTotal))
                {
                    curWeekTotal = 0;
                }
                taskTotals[fdow] = total;

                //update refTotals
                var runningTotal = refTotals[taskRef] + (total - curWeekTotal);
                refTotals[taskRef] = runningTotal;
                // Shown as week sum followed by running total in parentheses, each with two
                // decimals.
                var totString = String.Format(@"{0:N2} ({1:N2})", total, runningTotal);

                ds[rowIndexDict[taskRef]][valColIndx_tot].Set(totString);
                totTask += runningTotal;
            }

            // The totals row's Total cell shows the in-range hours of the week over all tasks and
            // the sum of all running totals.
            var totFromDBString = String.Format(@"{0:N2} ({1:N2})", totWk, totTask);

            ds[taskRefs.Count][valColIndx_tot].Set(totFromDBString);
        }

        /// <summary>
        /// Loads name, start and end of the tasks from SkillRequest. It fills tasks, rowIndexDict
        /// and refDates in result order and seeds refTotals with zero. It also derives the overall
        /// range, leaving both bounds MinValue when nothing comes back.
        /// </summary>
        private void SetTasksStartEndDates()
        {
            // populate dates i.e. taskStart and taskEnd
            AlfaCore.AlfaSql sql = new AlfaCore.AlfaSelectSql(@"SkillRequest", taskRefs, "Name,StartDate,EndDate", "Name");
            AlfaCore.AlfaDataSet dsDates = Cntx.GetDataSet(sql);
            taskStart = DateTime.MinValue;
            taskEnd = DateTime.MinValue;

            if (AlfaCore.AlfaDataSet.IsNullOrEmpty(dsDates)) return;
            for (int i = 0; i < dsDates.Count; i++)
            {
                var taskRef = dsDates[i].Reference;
                var name = dsDates.GetString(i, @"Name");
                tasks.Add(new Tuple<AlfaReference, string>(taskRef, name));
                // Row index equals result position, matching the order in which
                // CreateTimeTrackDataSet adds task rows; a duplicate reference would throw here.
                rowIndexDict.Add(taskRef, i);
                refTotals.Add(taskRef, 0);
                DateTime sd = dsDates.GetDate(i, @"StartDate");
                DateTime ed = dsDates.GetDate(i, @"EndDate");
                refDates.Add(taskRef, new Tuple<DateTime, DateTime>(sd, ed));
                // An unknown start is only taken while taskStart is still unknown. Example: starts
                // unknown, then March, then January give MinValue, then March, then January. The
                // end works the same way with the latest value.
                if (taskStart == DateTime.MinValue || sd != DateTime.MinValue && sd < taskStart) taskStart = sd;
                if (taskEnd == DateTime.MinValue || ed != DateTime.MinValue && ed > taskEnd) taskEnd = ed;
            }
        }

        /// <summary>
        /// Steps back one day at a time until the current culture's first day of week. For a Monday
        /// culture, a Thursday goes back three days. The time of day is kept, and with no calendar
        /// the date is returned unchanged.
        /// </summary>
        private DateTime GetFirstDayOfWeek(DateTime aDate)
        {
            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            Calendar cal = ci.DateTimeFormat.Calendar;
            DayOfWeek fdow = ci.DateTimeFormat.FirstDayOfWeek;
            if (cal != null)
            {
                while (cal.GetDayOfWeek(aDate) != fdow)
                {
                    aDate = aDate.AddDays(-1);
                }
            }
            return aDate;
        }

        /// <summary>
        /// Picks foreground and background colors in priority order: totals row, then out-of-range,
        /// then blockout, then plain black on white.
        /// </summary>
        private (Color, Color) GetCellColors(bool bBlockout, bool bOutOfRange, bool bTotalRow)
        {
            var fgBlack = Color.Black;
            var bgWhite = Color.White;
            if (bTotalRow)
            {
                return (fgBlack, Color.Gainsboro);
            }
            if (bOutOfRange)
            {
                return (fgBlack, Color.WhiteSmoke);
            }
            if (bBlockout)
            {
                return (blockoutFgColor, blockoutBgColor);
            }
            return (fgBlack, bgWhite);
        }

        /// <summary>
        /// Builds one week's grid: a name column, an hours and a comment column per day, and a
        /// Total column, plus one row per task and a final totals row. It loads the stored rows for
        /// the seven days, fills their values, and sets cell widths and colors. Approved or
        /// Submitted entries, blockout days, out-of-range cells and totals are each shaded.
        /// </summary>
        public AlfaCore.AlfaDataSet CreateTimeTrackDataSet(QuanoLix.AlfaReference aPerson, DateTime fdow, List<Tuple<AlfaReference, String>> tasks)
        {
            // Column indexes are recorded only on the first build; later grids reuse them.
            bool firstRun = (colIndexDict.Count == 0);

            var blockoutStart = fdow;
            var blockoutEnd = fdow.AddDays(6);
            // Blockout days of this person in the seven days of the week; only the keys are used.
            Dictionary<DateTime, int> blockouts = GetBlockoutDictionary(aPerson, blockoutStart, blockoutEnd);

            // This scheme font color is used below as the background of Approved and Submitted
            // cells.
            Color blockedForeColor = Cntx.ModelSource.GuiScheme.SecondaryAppFontColor;

            AlfaCore.AlfaDataSet ds = Cntx.CreateDataSet();
            ds.Info = new AlfaCore.AlfaDataSetInfo();

            //Build header structure
            string col_suffix_val = "_val", col_suffix_descr = "_descr";
            ds.AddColumn(@"Name", QuanoLix.AlfaValueType.String, false);
            int iColCaption = ds.GetColIndex(@"Name");
            // Header group captioned Task with a blank sub-caption over the name column.
            ds.Info.CreateColInfo(SolTr.Translate(@"Task"), -1)
                .CreateColInfo(@" ", iColCaption);

            //Add days of week
            for (int col = 0; col < 7; col++)
            {
                String sCol = col.ToString(CultureInfo.InvariantCulture);
                ds.AddColumn(sCol + col_suffix_val, QuanoLix.AlfaValueType.Real, false);
                ds.AddColumn(sCol + col_suffix_descr, QuanoLix.AlfaValueType.String, false);
                DateTime cellDate = fdow.AddDays(col);
                bool isBlockedOut = blockouts.ContainsKey(cellDate);
                int iColVal = ds.GetColIndex(sCol + col_suffix_val);
                if (firstRun) colIndexDict.Add(col, iColVal);

                // Header shows the short date and the abbreviated day name in the current culture.
                String dtString = cellDate.ToShortDateString() + " " + cellDate.ToString("ddd");
                AlfaCore.AlfaDataSetColInfo dsInfo = ds.Info.CreateColInfo(dtString, -1);
                // Hours is placed at the value column and Comment at the next index, which relies
                // on the comment column being added right after the value column.
                dsInfo.CreateColInfo(SolTr.Translate(@"Hours"), iColVal, 10, isBlockedOut);
                dsInfo.CreateColInfo(SolTr.Translate(@"Comment"), iColVal + 1, 10, isBlockedOut);
            }

            //Add total column
            ds.AddColumn(@"Total", QuanoLix.AlfaValueType.String, false);
            int iColTota = ds.GetColIndex(@"Total");
            if (firstRun) colIndexDict.Add(7, iColTota);
            ds.Info.CreateColInfo(SolTr.Translate(@"Total"), -1)
                .CreateColInfo(@" ", iColTota, 10, true);
            
            
            // Add tasks in rows
            for (int task = 0; task < tasks.Count; task++)
            {
                Tuple<QuanoLix.AlfaReference, String> taskPair = tasks[task];
                QuanoLix.AlfaReference taskRef = taskPair.Item1;
                // Rows follow the tasks list, so row indexes agree with rowIndexDict.
                ds.AddEmptyRow(taskRef);
                ds[task][iColCaption].Set(taskPair.Item2);
            }

            // Add totals row
            int totalsIndex = tasks.Count;
            // The totals row comes last, at index tasks.Count, which UpdateTotals also uses.
            ds.AddEmptyRow()[iColCaption].Set(SolTr.Translate(@"Total"));

            // Format the caption cell of the totals row
            AlfaDataSetCellInfo dsci = ds.CreateCellInfo(totalsIndex, iColCaption, true);
            (dsci.FgColor, dsci.BgColor) = GetCellColors(false, false, true);
            dsci.FontStyle.Bold = true;

            // Totals column of task rows
            for (int r = 0; r < tasks.Count + 1; r++)
            {
                var ci = ds.CreateCellInfo(r, iColTota, true);
                (ci.FgColor, ci.BgColor) = GetCellColors(false, false, true);
                ci.FontStyle.Bold = true;
            }

            // Get task data for the seven days of the week
            (var units, var refUnits) = GetTimeTrackUnits(aPerson, blockoutStart, blockoutEnd, taskRefs);
            AppendUnitDictionaries(units, refUnits);

            //Add TimeTrack values and comment without StatusInfo and without Autosum
            for(int dow = 0; dow < 7; dow++)
            {
                DateTime day = fdow.AddDays(dow);

                Dictionary<AlfaReference, TimeTrackUnit> dayRowUnits;
                if(units.TryGetValue(day, out dayRowUnits))
                {
                    int valColIndx = colIndexDict[dow];
                    foreach (AlfaReference tRef in dayRowUnits.Keys)
                    {
                        var ttu = dayRowUnits[tRef];
                        int rowIndx = rowIndexDict[tRef];
                        // Zero or unset hours leave the cell empty, which UpdateTimeTracking reads
                        // as 0.
                        if (ttu.val != double.MinValue && ttu.val != 0)
                            ds[rowIndx][valColIndx].Set(ttu.val);
                        if (!ttu.comments.IsEmptyOrNull())
                            ds[rowIndx][valColIndx+1].Set(ttu.comments);
                        var status = ttu.status;
                        // Approved and Submitted entries get shaded hours and comment cells.
                        if(status is "Approved" or "Submitted")
                        {
                            ds.CreateCellInfo(rowIndx, valColIndx, true).BgColor = blockedForeColor;
                            ds.CreateCellInfo(rowIndx, valColIndx+1, true).BgColor = blockedForeColor;
                        }
                    }
                }
            }

            //Set cell sizes and color blockout
            for (int dow = 0; dow < 7; dow++)
            {
                DateTime day = fdow.AddDays(dow);
                bool isBlockedOut = blockouts.ContainsKey(day);

                int valColIndx = colIndexDict[dow];
                for (int r = 0; r < tasks.Count + 1; r++)
                {
                    // The totals row passes Empty, so IsOutOfRange falls back to the overall task
                    // range.
                    AlfaReference taskRef = AlfaReference.Empty;
                    if (r < tasks.Count)
                        taskRef = tasks[r].Item1;
                    bool bOutOfRange = IsOutOfRange(taskRef, day);
                    bool bTotalRow = r == totalsIndex;
                    // The flag also marks totals and out-of-range cells so that they get their own
                    // colors.
                    bool blockoutCell = isBlockedOut || bTotalRow || bOutOfRange;

                    // A cell info created for the status shading is reused; blockout colors, when
                    // they apply, replace its background.
                    AlfaDataSetCellInfo cinfo = ds.GetCellInfo(r, valColIndx);
                    if (cinfo == null) cinfo = ds.CreateCellInfo(r, valColIndx, blockoutCell);
                    cinfo.WidthRestriction = 80;
                    if (blockoutCell)
                    {
                        (cinfo.FgColor, cinfo.BgColor) = GetCellColors(isBlockedOut, bOutOfRange, bTotalRow);
                        if (bTotalRow) cinfo.FontStyle.Bold = true;
                    }

                    cinfo = ds.GetCellInfo(r, valColIndx + 1);
                    if (cinfo == null) cinfo = ds.CreateCellInfo(r, valColIndx + 1, blockoutCell);
                    cinfo.WidthRestriction = 40;
                    // Applied to every comment cell, whether blocked or not.
                    cinfo.EditColExclusive = true;
                    if (blockoutCell)
                    {
                        cinfo.HeightRestriction = 20;
                        (cinfo.FgColor, cinfo.BgColor) = GetCellColors(isBlockedOut, bOutOfRange, bTotalRow);
                    }
                }
            }

            return ds;
        }


        #region db_aqls

        /// <summary>
        /// Returns the blockout item dates from the person's calendars within the bounds,
        /// inclusive. Each date maps to the index of its last result row, so duplicate dates
        /// collapse to one key.
        /// </summary>
        public Dictionary<DateTime, int> GetBlockoutDictionary(AlfaReference aPerson, DateTime aStart, DateTime anEnd)
        {
            var sql =
                @"SELECT ITM.A_DATE DD,ITM.NAME NN FROM BLOCKOUTCALENDARITEM ITM
INNER JOIN PERSONCALENDAR PC ON ITM.CALENDAR = PC.REFSTR
WHERE PC.OWNER = '{0}' AND ITM.A_DATE >= {1} AND ITM.A_DATE <= {2}"
                ;
            AlfaCore.AlfaDbDriverType driverType = Cntx.ModelSource.DB.DriverType;
            // Date literals are formatted for the current database driver; the person reference is
            // inserted as text.
            sql = String.Format(sql, aPerson, AlfaCore.AlfaSql.GetDateSql(aStart, driverType), AlfaCore.AlfaSql.GetDateSql(anEnd, driverType));
            AlfaCore.AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            Dictionary<DateTime, int> result = new Dictionary<DateTime, int>();
            for (int ri = 0; ri < ds.Count; ri++)
            {
                result[ds.GetDate(ri, @"DD")] = ri;
            }

            return result;
        }

        /// <summary>
        /// Loads the person's TimeTrack rows for the given tasks and date bounds. It returns them
        /// by date then task, and by task then first day of week, with a missing status read as
        /// Entered.
        /// </summary>
        public (Dictionary<DateTime, Dictionary<AlfaReference, TimeTrackUnit>>, Dictionary<AlfaReference, Dictionary<DateTime, List<TimeTrackUnit>>>) GetTimeTrackUnits(AlfaReference aPerson, DateTime aStart, DateTime anEnd, AlfaRefArray tasks)
        {
            var driverType = Cntx.ModelSource.DB.DriverType;
            var sql =
                @"SELECT TT.REFSTR REF, TT.A_DATE DD,TT.A_VALUE VAL,TT.DESCRIPTION DESCR, TT.TASK TASK, COALESCE(TT.STATUS, 'Entered') STATUS
FROM TIMETRACK TT
WHERE TT.OWNER = '{0}' AND TT.TASK IN {1} AND TT.A_DATE >= {2} AND TT.A_DATE <= {3}
ORDER BY DD, REF"
                ;
            sql = String.Format(sql, aPerson, tasks.ToString_NativeSql(), AlfaCore.AlfaSql.GetDateSql(aStart, driverType), AlfaCore.AlfaSql.GetDateSql(anEnd, driverType));
            AlfaCore.AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            Dictionary<DateTime, Dictionary<AlfaReference, TimeTrackUnit>> result = new Dictionary<DateTime, Dictionary<AlfaReference, TimeTrackUnit>>();
            Dictionary<AlfaReference, Dictionary<DateTime, List<TimeTrackUnit>>> taskUnits = new Dictionary<AlfaReference, Dictionary<DateTime, List<TimeTrackUnit>>>();
            for (int i = 0; i < ds.Count; i++)
            {
                TimeTrackUnit ttu = new TimeTrackUnit();
                ttu.date = ds.GetDate(i, @"DD");
                ttu.reference = ds.GetReference(i, @"REF");
                ttu.val = ds.GetReal(i, @"VAL");
                ttu.comments = ds.GetString(i, @"DESCR");
                ttu.status = ds.GetString(i, @"STATUS");
                ttu.task = ds.GetReference(i, @"TASK");
                Dictionary<AlfaReference, TimeTrackUnit> rowForDate;
                if (!result.TryGetValue(ttu.date, out rowForDate))
                {
                    rowForDate = new Dictionary<AlfaReference, TimeTrackUnit>();
                    result.Add(ttu.date, rowForDate);
                }
                // Two stored rows for the same task on the same date would make this Add throw.
                rowForDate.Add(ttu.task, ttu);

                Dictionary<DateTime, List<TimeTrackUnit>> taskWeeklyUnits;
                if(!taskUnits.TryGetValue(ttu.task, out taskWeeklyUnits))
                {
                    taskWeeklyUnits = new Dictionary<DateTime, List<TimeTrackUnit>>();
                    taskUnits.Add(ttu.task, taskWeeklyUnits);
                }
                // Groups by week start using the same culture rule as the grids.
                DateTime fdow = GetFirstDayOfWeek(ttu.date);
                List<TimeTrackUnit> tunits;
                if(!taskWeeklyUnits.TryGetValue(fdow, out tunits))
                {
                    tunits = new List<TimeTrackUnit>();
                    taskWeeklyUnits.Add(fdow, tunits);
                }
                tunits.Add(ttu);
            }
            return (result, taskUnits);
        }

        /// <summary>
        /// Reads the person's stored hours per task into refTotals; tasks without rows keep their
        /// zero seed.
        /// </summary>
        private void ReadTotals(AlfaReference aPersonRef, AlfaRefArray taskRefs)
        {
            string sql = @"SELECT TT.TASK TASK, SUM(TT.A_VALUE) SUM
FROM TIMETRACK TT
WHERE TT.OWNER = '{0}' AND TT.TASK IN {1}
GROUP BY TT.TASK";
            sql = String.Format(sql, aPersonRef, taskRefs.ToString_NativeSql());
            AlfaCore.AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                var taskRef = ds.GetReference(i, @"TASK");
                var val = ds.GetReal(i, @"SUM");
                // A sum read back as double.MinValue is stored as 0.
                if (val == double.MinValue) val = 0;
                refTotals[taskRef] = val;
            }
        }
        #endregion db_aqls

        /// <summary>
        /// Merges one week's loaded rows into dbUnits and refUnitDict. The local weekDict here is a
        /// per-date task map and shadows the field of the same name.
        /// </summary>
        private void AppendUnitDictionaries(Dictionary<DateTime, Dictionary<AlfaReference, TimeTrackUnit>> units, Dictionary<AlfaReference, Dictionary<DateTime, List<TimeTrackUnit>>> refUnits)
        {
            foreach(DateTime date in units.Keys)
            {
                Dictionary<AlfaReference, TimeTrackUnit> weekDict = units[date];
                // Throws if a day is already present.
                dbUnits.Add(date, weekDict);
            }
            foreach(AlfaReference taskRef in refUnits.Keys)
            {
                Dictionary<DateTime, List<TimeTrackUnit>> newUnits = refUnits[taskRef];
                Dictionary<DateTime, List<TimeTrackUnit>> existUnits;
                if(!refUnitDict.TryGetValue(taskRef, out existUnits))
                {
                    refUnitDict.Add(taskRef, newUnits);
                }
                else
                {
                    foreach(DateTime dt in newUnits.Keys)
                    {
                        List<TimeTrackUnit> ttuList = newUnits[dt];
                        // Throws if this week start is already present for the task.
                        existUnits.Add(dt, ttuList);
                    }
                }
            }
        }
    }
}
