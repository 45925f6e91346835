/*
 * Backs two views through framework handler hooks. The first handler normalises a
 * StartDate/EndDate range stored in the view context when the view is entered. The second builds
 * an editable timesheet grid for one person. It queries that person's active roles as a Project →
 * WP → Task → Role tree, loads the person's timesheet entries, and adds a value and a comment
 * column for each of dateCount days. Save walks the same grid using the startDate, dateCount, user
 * and dataSet fields left by the last OnGetData call, and inserts, updates or deletes timesheet
 * records for edited cells.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using ZendeLin;

using Newtonsoft.Json.Linq;
namespace ITPlanSolution
{
    /// <summary>
    /// View handler that only corrects the date range in the view context on entry; its exit hook
    /// does nothing.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class PERS_Tasks_ViewHandler : AlfaExecutable
    {
        AlfaUser user;

        public PERS_Tasks_ViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // If StartDate is missing, it defaults to today. If EndDate is missing, it
                // defaults to three months after the start. If EndDate is earlier than StartDate,
                // the two are swapped. For example, start 10 March and end 1 March become start 1
                // March and end 10 March. A missing StartDate is replaced by today before the
                // comparison, so a stored EndDate earlier than today is swapped with today.
                user = Cntx.GetCurrentUser();
                DateTime startDate = Cntx.GetDateTimeValue(aView.ContextReference, "StartDate");
                if (startDate == DateTime.MinValue)
                    startDate = DateTime.Today;

                DateTime endDate = Cntx.GetDateTimeValue(aView.ContextReference, "EndDate");
                if (endDate == DateTime.MinValue)
                    endDate = startDate.AddMonths(3);
                else if (endDate < startDate)
                {
                    DateTime tmp = startDate;
                    startDate = endDate;
                    endDate = tmp;
                }
                // Both values are written back even when unchanged, so later code can read a
                // complete range from the context.
                Cntx.PutValue(aView.ContextReference, "StartDate", startDate);
                Cntx.PutValue(aView.ContextReference, "EndDate", endDate);
            }
            catch (System.Exception ex)
            {
                // Errors are reported on the view as warnings instead of propagating out of the
                // hook.
                aView.ErrorState.Set(ex, AppError.Warning);
            }
        }

        [AlfaMethod("ViewHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
        }
    }
    //==========================================================
    [AlfaClass("ViewHandler")]
    public class PERS_TimeSheet : AlfaExecutable
    {
        #region Attributes
        /// <summary>
        /// User whose timesheet is shown and saved. It is kept between OnGetData calls, so an empty
        /// person combo keeps the previously chosen user.
        /// </summary>
        protected AlfaUser user;
        /// <summary>
        /// Grid built by the last OnGetData call. Save reads it, and it is reset to null at the
        /// start of each OnGetData call.
        /// </summary>
        protected AlfaDataSet dataSet;
        /// <summary>
        /// First day shown in the grid. Save rebuilds each column's date from this value, so it
        /// must match the grid that was built.
        /// </summary>
        protected DateTime startDate = DateTime.MinValue;
        protected DateTime endDate = DateTime.MinValue;
        protected DateTime[] dateArray;
        /// <summary>
        /// Number of days shown. Each day takes two grid columns, a numeric value and a comment.
        /// </summary>
        protected int dateCount = 5;
        #endregion
        //----------------------------------------------------
        public PERS_TimeSheet()
        {
        }
        //----------------------------------------------------
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                user = Cntx.GetCurrentUser();
                // Shows the signed-in user's name in the txtPerson control when the view has one.
                IAlfaControl personControl = aView.FindControl("txtPerson");
                if (personControl != null)
                    personControl.Caption = user.Name;
            }
            catch (System.Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Warning);
            }
        }
        //----------------------------------------------------
        [AlfaMethod("ViewHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // Saves only when the view is left with a positive result. Save's own false return,
            // for no grid or no TimeSheet class, is ignored here.
            if (!bRes)
                return;
            try
            {
                Save();
            }
            catch (System.Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Warning);
            }
        }
        //----------------------------------------------------
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaUserManager um = new AlfaUserManager(Cntx.ModelSource);

                // A person picked in cmbPerson replaces the user. Otherwise the user from the
                // earlier call stays, and the current user is used only when none is set yet.
                IAlfaControl cmbPerson = anObject.View.FindControl("cmbPerson");
                if (cmbPerson != null && cmbPerson.Data != "")
                {
                    user = um.ReadUser(cmbPerson.RefImage.Reference);
                }
                if (user == null)
                    user = Cntx.GetCurrentUser();

                // Clearing both references first means an early return or an exception leaves no
                // grid, so a later Save returns false.
                dataSet = null;
                anObject.DataSet = null;

                if (anObject.Control != null && !anObject.Control.ControlDef.ReadOnly)
                    anObject.Control.ControlDef.InlineEdit = true;

                // Without an @START context value the window starts dateCount days before today.
                // With dateCount = 5 and today the 10th, the columns are the 5th to the 9th, so
                // today itself is not shown.
                startDate = anObject.View.GetCntxDateValue("@START");
                if (startDate == DateTime.MinValue)
                {
                    startDate = DateTime.Today;
                    startDate = startDate.AddDays(-dateCount);
                }
                // dateArray holds the same dates as the grid columns.
                dateArray = new System.DateTime[dateCount];
                for (int i = 0; i < dateCount; i++)
                {
                    dateArray[i] = startDate.AddDays(i);
                }

                // Optional filters from the view context: selected top-level projects, accepted
                // status values, and a name search string.
                AlfaRefArray sows = anObject.View.GetCntxRefArrayValue("@SOW");
                AlfaStrArray status = anObject.View.GetCntxStrArrayValue("@PRJSTATUS");
                string searchStr = anObject.View.GetCntxStrValue("@PRJNAME");

                // The four result columns in the last argument give the sort order.
                AlfaSql sqlSteps = new AlfaSql("Project", "Project.REFSTR,WP.REFSTR,Task.REFSTR,Project.Name,WP.Name,Task.Name,Project.Number,Role.REFSTR,RoleType.Name,Task.Status,WP.Status,Project.Status",
                    "Project.Name,WP.Name,Task.Name,RoleType.Name");
                // Self-joins of Project build the three-level chain Project → WP → Task through
                // Parent links. Each task is then joined to its roles and role types.
                sqlSteps.Join =
                    "InnerJoin Project AS WP ON WP.Parent = Project.REFSTR\r\n" +
                    "InnerJoin Project AS Task ON Task.Parent = WP.REFSTR\r\n" +
                    "INNERJOIN Role ON Role.Object = Task.REFSTR\r\n" +
                    "INNERJOIN RoleType ON Role.RoleType = RoleType.REFSTR";

                // The filter is a prefix expression: "(AND" opens a conjunction, and the final
                // Stereotype condition closes it with ")". Every clause appended in between
                // becomes another AND term.
                sqlSteps.Where = string.Format("(AND Role.Status = 'Active' Role.Responsible = '{0}'", user.Reference);
                // The same status list is required at all three levels, so a task appears only if
                // it, its WP and its Project all have an accepted status.
                if (status.Count > 0)
                {
                    sqlSteps.Where += string.Format(" Project.Status IN {0}", status.ToString_NativeSql());
                    sqlSteps.Where += string.Format(" WP.Status IN {0}", status.ToString_NativeSql());
                    sqlSteps.Where += string.Format(" Task.Status IN {0}", status.ToString_NativeSql());
                }
                if (sows.Count > 0)
                    sqlSteps.Where += string.Format(" Project.REFSTR IN {0}", sows.ToString_NativeSql());
                // The search text has its quotes doubled and is matched as a substring of any of
                // the three names, inside a nested "(OR ... )" group.
                if (searchStr != "")
                {
                    string searchSql = EscapeSql(searchStr);
                    sqlSteps.Where += string.Format(" (OR Project.Name LIKE '%{0}%'", searchSql);
                    sqlSteps.Where += string.Format(" WP.Name LIKE '%{0}%'", searchSql);
                    sqlSteps.Where += string.Format(" Task.Name LIKE '%{0}%' )", searchSql);
                }
                sqlSteps.Where += " Task.Stereotype = 'Task' )";

                // GroupBy_Ex nests the rows into three levels of Project, WP and Task, and Role
                // rows end up as children of the Task rows. The JoinColumns lines merge the name
                // and status columns of the three levels into the Project.Name and Project.Status
                // columns used by the headers below.
                sqlSteps.Instructions =
                    "GroupBy_Ex(Project.REFSTR,WP.REFSTR,Project,0);\r\n" +
                    "GroupBy_Ex(WP.REFSTR,Task.REFSTR,WP,1);\r\n" +
                    "GroupBy_Ex(Task.REFSTR,Role.REFSTR,Task,2);\r\n" +
                    "JoinColumns(\"Project.Name,WP.Name,Task.Name\",\"Project.Name\",\"\");\r\n" +
                    "JoinColumns(\"Project.Status,WP.Status,Task.Status\",\"Project.Status\",\"\");";

                AlfaDataSet dsSteps = Cntx.GetDataSet(sqlSteps);
                // With no matching roles the method returns with no grid set.
                if (AlfaDataSet.IsNullOrEmpty(dsSteps))
                    return;

                // Total is added after all query columns. The day columns come after it, so code
                // below finds the columns for day k at totalInd + 2k + 1 (value) and totalInd + 2k
                // + 2 (comment).
                dsSteps.AddColumn("Total", AlfaValueType.Real);

                // In this second query the Project alias is the task itself, and WP and SOW are
                // its parent and grandparent. It gathers the person's active task references to
                // limit the timesheet query. Unlike the grid query, it ignores the @SOW and search
                // filters.
                AlfaSql sqlWorks = new AlfaSql("Project", "");
                sqlWorks.Join =
                    "InnerJoin Project AS WP ON Project.Parent = WP.REFSTR\r\n" +
                    "InnerJoin Project AS SOW ON WP.Parent = SOW.REFSTR\r\n" +
                    "INNERJOIN Role ON Role.Object = Project.REFSTR";

                sqlWorks.Where = string.Format("(AND Role.Status = 'Active' Role.Responsible = '{0}'", user.Reference);
                if (status.Count > 0)
                {
                    sqlWorks.Where += string.Format(" Project.Status IN {0}", status.ToString_NativeSql());
                    sqlWorks.Where += string.Format(" WP.Status IN {0}", status.ToString_NativeSql());
                    sqlWorks.Where += string.Format(" SOW.Status IN {0}", status.ToString_NativeSql());
                }
                sqlWorks.Where += " Project.Stereotype = 'Task' )";

                AlfaRefArray rows = Cntx.GetDataSet(sqlWorks).GetRowsReferences();
                // A task with several roles for the same person would appear more than once, so
                // duplicates are removed before the list goes into the IN clause.
                rows.RemoveDuplications();

                AlfaSql sql2 = new AlfaSql("TimeSheet", "Date,Value,Comment,Object,Role,Person,Status");
                // No date condition is applied, so every entry of the person on these tasks is
                // loaded, not only those in the visible window.
                sql2.Where = "(AND " + "Object IN " + rows.ToString_AQL() + " " + "Person = '" + user.Reference + "' " + ")";
                AlfaDataSet timesheetSet = Cntx.GetDataSet(sql2);

                // Groups entries by the key "Object_Role". The grid loop below builds the same key
                // from a Task row's reference and its child role row's reference to find the
                // entries for that row.
                Hashtable timesheetHash = new Hashtable();
                for (int i = 0; i < timesheetSet.Count; i++)
                {
                    AlfaReference objectRef = timesheetSet.GetReference(i, "Object");
                    AlfaReference roleRef = timesheetSet.GetReference(i, "Role");

                    DateTime date = timesheetSet.GetDate(i, "Date");
                    double value = timesheetSet.GetReal(i, "Value");
                    string comm = timesheetSet.GetString(i, "Comment");
                    string tsStatus = timesheetSet.GetString(i, "Status");

                    string key = objectRef + "_" + roleRef;
                    ArrayList values = (ArrayList)timesheetHash[key];
                    if (values == null)
                    {
                        values = new ArrayList(100);
                        timesheetHash[key] = values;
                    }
                    TimeSheet ts = new TimeSheet(timesheetSet[i].Reference, value, comm, date, tsStatus);
                    values.Add(ts);
                }

                // Column headers are nested three levels deep. Each leading column sits under two
                // empty header levels so it lines up with the year → month → day headers of the
                // date columns.
                dsSteps.Info = new AlfaDataSetInfo();
                dsSteps.Info.TreeLevel = 4;

                AlfaDataSetColInfo prSKInfo = dsSteps.Info.CreateColInfo("", -1);
                AlfaDataSetColInfo steSKInfo = prSKInfo.CreateColInfo("", -1);
                steSKInfo.CreateColInfo(SolTr.Translate("Project"), dsSteps.GetColIndex("Project.Name"), 30);

                prSKInfo = dsSteps.Info.CreateColInfo("", -1);
                steSKInfo = prSKInfo.CreateColInfo("", -1);
                steSKInfo.CreateColInfo(SolTr.Translate("Release Status"), dsSteps.GetColIndex("Project.Status"), 15);

                prSKInfo = dsSteps.Info.CreateColInfo("", -1);
                steSKInfo = prSKInfo.CreateColInfo("", -1);
                steSKInfo.CreateColInfo(SolTr.Translate("Role"), dsSteps.GetColIndex("RoleType.Name"), 10);

                prSKInfo = dsSteps.Info.CreateColInfo("", -1);
                steSKInfo = prSKInfo.CreateColInfo("", -1);
                steSKInfo.CreateColInfo(SolTr.Translate("Total"), dsSteps.GetColIndex("Total"), 5);

                // The year header takes startDate's year only, even when the window runs into the
                // next year.
                AlfaDataSetColInfo dateSKInfo = dsSteps.Info.CreateColInfo(startDate.Year.ToString(), -1);

                // AbbreviatedDayNames starts with Sunday, matching the numeric value of DayOfWeek
                // used as the index below.
                string[] daysOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
                string[] monthsOfYear = Thread.CurrentThread.CurrentCulture.DateTimeFormat.MonthNames;

                // ind is the first day column, one past Total. A new month header starts whenever
                // the month changes. For example, a start of 30 January with 5 days gives January
                // over 30 and 31 and February over 1 to 3.
                DateTime date1 = startDate;
                int ind = dsSteps.Columns.Count;
                AlfaDataSetColInfo monthSKInfo = null;
                int prevMonth = -1;
                for (int i = 0; i < dateCount; i++)
                {
                    if (date1.Month != prevMonth)
                    {
                        prevMonth = date1.Month;
                        monthSKInfo = dateSKInfo.CreateColInfo(monthsOfYear[prevMonth - 1], -1);
                    }

                    // The value column is named by the day number alone. Its header also shows the
                    // weekday, for example "5 - Mon", and its comment column is prefixed
                    // "Comment_".
                    dsSteps.AddColumn(date1.Day.ToString(), AlfaValueType.Real);
                    monthSKInfo.CreateColInfo(date1.Day.ToString() + " - " + daysOfWeek[(int)date1.DayOfWeek], ind + i * 2, 3);

                    dsSteps.AddColumn("Comment_" + date1.Day.ToString() + " - " + daysOfWeek[(int)date1.DayOfWeek], AlfaValueType.String);
                    monthSKInfo.CreateColInfo("Comment_" + date1.Day.ToString() + " - " + daysOfWeek[(int)date1.DayOfWeek], ind + i * 2 + 1, 50);

                    date1 = date1.AddDays(1);
                }

                // An extra row at index 0 later receives the per-day sums.
                AlfaDataSetRow totalRow = dsSteps.InsertRow(0);

                // Rows are expanded so child Role rows can be reached through Rows and the totals
                // below see every row.
                dsSteps.ExpandAllRows();
                int totalInd = dsSteps.GetColIndex("Total");
                for (int i = 0; i < dsSteps.Count; i++)
                {
                    // Only Task-level rows, level 2, carry timesheet data. Their child rows are
                    // the role rows that get filled.
                    if (dsSteps[i].Level == 2)
                    {
                        AlfaReference stepRef = dsSteps[i].Reference;
                        if (dsSteps[i].Rows != null)
                            for (int j = 0; j < dsSteps[i].Rows.Count; j++)
                            {
                                AlfaDataSetRow row = dsSteps[i].Rows[j];
                                AlfaReference roleRef = row.Reference;

                                string key = stepRef + "_" + roleRef;
                                ArrayList timeSheets = (ArrayList)timesheetHash[key];

                                if (timeSheets != null)
                                {
                                    // The row total adds every loaded entry for the task and role,
                                    // including dates outside the visible window.
                                    double total = 0;
                                    for (int k = 0; k < timeSheets.Count; k++)
                                    {
                                        total += ((TimeSheet)timeSheets[k]).value;
                                    }
                                    row[totalInd].Set(total);
                                }

                                // date1 is reset for each role row so column k is compared with
                                // startDate + k days.
                                date1 = startDate;
                                for (int k = 0; k < dateCount; k++)
                                {
                                    // Cells start black and editable. A matching entry fills the
                                    // value and comment, shows the comment as a hint, and stores
                                    // the entry reference in both cell Tags. Save reads the value
                                    // cell's Tag to choose between update and insert. If several
                                    // entries fall on the same date, the last one wins.
                                    AlfaDataSetCellInfo cellInfo = row.CreateCellInfo(totalInd + k * 2 + 1, false);
                                    AlfaDataSetCellInfo cellInfo2 = row.CreateCellInfo(totalInd + k * 2 + 1 + 1, false);

                                    cellInfo.FgColor = Color.Black;
                                    cellInfo2.FgColor = Color.Black;

                                    if (timeSheets != null)
                                    {
                                        for (int ts = 0; ts < timeSheets.Count; ts++)
                                        {
                                            TimeSheet ts1 = (TimeSheet)timeSheets[ts];
                                            if (ts1.date == date1)
                                            {
                                                row[totalInd + k * 2 + 1].Set((double)ts1.value);
                                                row[totalInd + k * 2 + 1 + 1].Set(ts1.comment);

                                                cellInfo2.Hint = ts1.comment;
                                                cellInfo.Tag = ts1.reference;
                                                cellInfo2.Tag = ts1.reference;

                                                // Entries whose status is not "Open" are shown gray
                                                // and locked.
                                                if (!ts1.status.Equals("Open"))
                                                {
                                                    cellInfo.ReadOnly = true;
                                                    cellInfo.FgColor = Color.Gray;
                                                    cellInfo2.ReadOnly = true;
                                                    cellInfo2.FgColor = Color.Gray;
                                                }
                                            }
                                        }
                                    }
                                    date1 = date1.AddDays(1);
                                }
                            }
                    }
                    // Rows at levels other than 3 get the blue style. That includes the inserted
                    // total row, which is set back to normal after the loop.
                    if (dsSteps[i].Level != 3)
                        dsSteps[i].RowInfo = DSStyle.BlueInfo;
                    else
                        dsSteps[i].RowInfo = DSStyle.NormalInfo;
                }

                totalRow.RowInfo = DSStyle.NormalInfo;
                // The label goes in the column two places left of Total.
                totalRow[totalInd - 2].Set("[Total per day]");

                for (int i = 0; i < dateCount; i++)
                {
                    AlfaStrArray dayValues = dsSteps.GetColumnStrArray(totalInd + 1 + 2 * i, false);
                    double totalDay = 0;
                    for (int k = 0; k < dayValues.Count; k++)
                    {
                        totalDay += Convert.ToDouble(dayValues[k]);
                    }
                    totalRow[totalInd + 1 + 2 * i].Set(totalDay);
                }

                // Storing the grid in the field lets Save and OnExitView work on the same rows the
                // user edits.
                this.dataSet = dsSteps;
                anObject.DataSet = dsSteps;
            }
            catch (Exception ex)
            {
                // Failures are shown in the caption bar instead of on the view's error state.
                anObject.CaptionBarException = ex;
            }
        }
        //----------------------------------------------------
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "Save":
                        {
                            // The confirmation message and the Custom next operation are set only
                            // when Save reports it ran. "Copy" is accepted but does nothing.
                            if (Save())
                            {
                                anInfo.Message = SolTr.Translate("The data has been saved.");
                                anInfo.NextOperation = ButtonOperation.Custom;
                            }
                            break;
                        }
                    case "Copy":
                        {
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Warning);
            }
        }
        //----------------------------------------------------
        private bool Save()
        {
            // Returns false when there is no grid or no TimeSheet class. Otherwise it returns
            // true, even if no cell changed.
            if (AlfaDataSet.IsNullOrEmpty(dataSet))
                return false;

            int totalInd = dataSet.GetColIndex("Total");
            AlfaClass tsc = Cntx.FindClassByName("TimeSheet");
            if (tsc == null)
                return false;
            // Walks Task rows and their changed role rows in the same layout OnGetData built. It
            // reuses startDate, dateCount and user from that call.
            for (int i = 0; i < dataSet.Count; i++)
            {
                if (dataSet[i].Level == 2)
                {
                    AlfaReference stepRef = dataSet[i].Reference;
                    if (dataSet[i].Rows != null)
                        for (int j = 0; j < dataSet[i].Rows.Count; j++)
                        {
                            AlfaDataSetRow row = dataSet[i].Rows[j];
                            if (row.Changed)
                            {
                                AlfaReference roleRef = row.Reference;
                                DateTime date1 = startDate;
                                for (int k = 0; k < dateCount; k++)
                                {
                                    int ind1 = totalInd + k * 2 + 1;
                                    // A day is skipped unless its value or its comment cell
                                    // changed. date1 still advances so it stays aligned with k.
                                    if (!row[ind1].IsChanged() && !row[ind1 + 1].IsChanged())
                                    {
                                        date1 = date1.AddDays(1);
                                        continue;
                                    }
                                    string comment = row.GetString(ind1 + 1, true);

                                    // double.MinValue is taken as an empty value cell. Together
                                    // with the value cell's Tag it selects the action: no Tag and
                                    // a value creates a TimeSheet instance, a Tag and no value
                                    // deletes the entry, and a Tag and a value updates it.
                                    double value = row.GetReal(ind1);
                                    AlfaDataSetCellInfo cellInfo = row.GetCellInfo(ind1);
                                    if (cellInfo != null)
                                    {
                                        // A cell without cell info is left alone. Every day cell
                                        // of a role row gets one in OnGetData.
                                        AlfaReference tsRef = (AlfaReference)cellInfo.Tag;
                                        if (tsRef == null)
                                        {
                                            if (value != double.MinValue)
                                            {
                                                AlfaInstance instance = Cntx.ModelSource.CreateInstance(tsc);
                                                instance.PutValue("Object", stepRef);
                                                instance.PutValue("Role", roleRef);
                                                instance.PutValue("Person", user.Reference);
                                                instance.PutValue("Value", value);
                                                instance.PutValue("Comment", comment);
                                                instance.PutValue("Date", date1);
                                            }
                                        }
                                        if (tsRef != null && value == double.MinValue)
                                        {
                                            Cntx.DeleteInstance(tsRef);
                                        }
                                        if (tsRef != null && value != double.MinValue)
                                        {
                                            // The update writes value and comment directly with
                                            // native SQL. The number is formatted by
                                            // GetRealNumberSql and the comment has its quotes
                                            // doubled, while the status and date of the entry are
                                            // left as they are.
                                            string strNative = string.Format("UPDATE TIMESHEET SET A_VALUE = {0}, COMMENT = '{1}' WHERE REFSTR = '{2}'",
                                                AlfaSql.GetRealNumberSql(value), EscapeSql(comment), tsRef);

                                            AlfaNativeSql sqlN = new AlfaNativeSql(strNative);
                                            sqlN.ExecutionType = AQLExecutionType.Update;
                                            Cntx.ModelSource.ExecuteCommandSql(sqlN);
                                        }
                                    }
                                    date1 = date1.AddDays(1);
                                }
                            }
                        }
                }
            }
            return true;
        }
        //----------------------------------------------------
        private static string EscapeSql(string text)
        {
            // Doubles single quotes for use inside a quoted SQL literal, for example O'Neil
            // becomes O''Neil. Null is returned as null.
            return text == null ? text : text.Replace("'", "''");
        }
    }
    //==========================================================
    public class TimeSheet
    {
        #region Attributes
        /// <summary>
        /// Fields default to empty values and are overwritten by the constructor. OnGetData
        /// compares date and status, sums value, and copies reference and comment into the grid
        /// cells.
        /// </summary>
        public AlfaReference reference = AlfaReference.Empty;
        public double value = 0;
        public string comment = "";
        public DateTime date = DateTime.MinValue;
        public string status = "";
        #endregion
        //----------------------------------------------------
        public TimeSheet(AlfaReference aRef, double aValue, string aComment, DateTime aDate, string aStatus)
        {
            reference = aRef;
            value = aValue;
            date = aDate;
            status = aStatus;
            comment = aComment;
        }
    }
}
