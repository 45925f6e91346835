/*
 * Lets the current user list their own time-tracking entries over a date range, filter them by
 * status and by a project or requesting object, and submit entries as a new timesheet. OnEnterView
 * normalizes the StartDate and EndDate context values and stores the current user and the artifact
 * list in fields. Later handlers read those fields, so they depend on OnEnterView having run
 * first. The presentation handler and every submit action build their rows through
 * GetTimeTrackDataSet, which merges a project-based query and a requestor-based query, labels rows
 * through GetObjectNames and collapses repeated rows in FilterDataSet. Submitting creates a
 * Timesheet instance linked to the chosen entries and queues a status update to Submitted for the
 * end of the transaction.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
namespace ITPlanSolution
{
    /// <summary>
    /// Each public handler is bound to a view event through its AlfaMethod attribute; GetStatuses
    /// and GetArtifacts share the OnGetControlData event name.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class PERS_SubmitTimeTracks_ViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Current user, set only in OnEnterView; GetObjects, GetTimeTrackDataSet and
        /// SubmitSelectedTimeTracks read it for the owner filter and for the timesheet name and
        /// owner, so they need OnEnterView to have run first.
        /// </summary>
        private AlfaUser user;
        /// <summary>
        /// Artifact choices built in OnEnterView: project rows tagged 1, requestor rows tagged 2,
        /// rows found by both queries tagged 3, plus a blank row at index 0. GetArtifacts shows
        /// this list, and OnGetPresentationData reads the tags to pick which queries to run. It
        /// stays null when the user has no matching tasks.
        /// </summary>
        private AlfaDataSet dsObjects;

        public PERS_SubmitTimeTracks_ViewHandler()
        {
        }


        ///<summary>
        ///View handler for the Submit timetracks
        ///</summary>
        /// <param name="aView"></param>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(PrideRen.IAlfaView aView)
        {
            try
            {
                user = Cntx.GetCurrentUser();               
                
                // A missing StartDate comes back as DateTime.MinValue and falls back to today; the
                // same normalization is repeated in OnGetPresentationData and GetTimeTrackDataSet,
                // so the three must be kept in step.
                DateTime dtStart = Cntx.GetDateTimeValue(aView.ContextReference, "StartDate");
                if (dtStart == DateTime.MinValue)
                {
                    dtStart = DateTime.Today;
                }
                DateTime dtEnd = Cntx.GetDateTimeValue(aView.ContextReference, "EndDate");
                // Without an EndDate the range runs three months past the start; with both values
                // empty the range is today through today plus three months.
                if (dtEnd == DateTime.MinValue)
                {
                    dtEnd = dtStart.AddMonths(3); //Default
                }
                else if (dtEnd < dtStart)
                {
                    // An end before the start is swapped rather than rejected, so the range always
                    // runs forward.
                    DateTime dtTemp = dtStart;
                    dtStart = dtEnd;
                    dtEnd = dtTemp;
                }
                
                // Writing the normalized values back lets the view show the same range that the
                // presentation query will use.
                Cntx.PutValue(aView.ContextReference, "StartDate", dtStart);
                Cntx.PutValue(aView.ContextReference, "EndDate", dtEnd);

                // The user field must already be set here, because GetObjects filters on
                // user.Reference.
                dsObjects = GetObjects();

                if (dsObjects != null)
                {
                    AlfaReference arftRef = Cntx.GetRefValue(aView.ContextReference, "Artifact");
                    if (!arftRef.IsEmpty)
                    {
                        // A previously chosen artifact that is no longer among the user's projects
                        // or requestors is cleared, so the presentation query does not filter on
                        // something the list cannot show.
                        int index = dsObjects.Rows.IndexOf(arftRef);
                        if (index == -1)
                        {
                            Cntx.PutValue(aView.ContextReference, "Artifact", AlfaReference.Empty);
                        }
                    }
                    // The blank row is inserted after the IndexOf check above, so that check only
                    // sees real artifacts; it gives the list a blank entry for choosing no
                    // artifact.
                    dsObjects.InsertRow(0); //Empty value
                }



            }
            catch (Exception ex)
            {
                // Errors are reported through the view's error state instead of propagating; every
                // handler here follows this pattern.
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }


        ///<summary>
        ///On get the the statuses
        ///</summary>
        /// <param name="aView"></param>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetStatuses(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            try
            {
                // The four fixed values match the STATUS column produced by the time-track
                // queries, where a null status is shown as Entered.
                AlfaStrArray statuses = new AlfaStrArray();
                statuses.Add("Entered");
                statuses.Add("Submitted");
                statuses.Add("Approved");
                statuses.Add("Rejected");
                AlfaDataSet ds = Cntx.CreateStringDataSet(statuses, true, false, false);
                ds.TranslateEnumValues(ds.Columns[0]);

                // Statuses already in StatusSet are preselected so the control reflects the
                // current filter; an empty StatusSet leaves nothing selected, which
                // GetTimeTrackDataSet treats as no status filter.
                AlfaStrArray selectedStatuses = Cntx.GetStrArrayValue(aView.ContextReference, "StatusSet");
                foreach (string status in selectedStatuses)
                {
                    ds.Select(status, true);
                }

                aCtrl.DataSet = ds;

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        ///<summary>
        ///On get the the artifacts
        ///</summary>
        /// <param name="aView"></param>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetArtifacts(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            try
            {
                if (dsObjects != null)
                {
                    AlfaReference arftRef = Cntx.GetRefValue(aView.ContextReference, "Artifact");

                    // Any earlier selection is cleared before the current Artifact is marked, so
                    // only the row matching the context value is selected.
                    dsObjects.SelectAll(false);
                    dsObjects.Select(arftRef, true);
                }
                // When dsObjects is null the control receives null, which happens when the user
                // has no projects or requestors in GetObjects' ten-year window.
                aCtrl.DataSet = dsObjects;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// View Handler that outputs the dataset based on the following outcome
        /// </summary>
        /// <param name="anObject">The view handler calling this method</param>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(PrideRen.AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaDbDriverType driverType = Cntx.ModelSource.DatabaseDriver;

                // The same date normalization as in OnEnterView is repeated here so the query
                // never runs on an empty or reversed range.
                DateTime dtStart = Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
                if (dtStart == DateTime.MinValue)
                {
                    dtStart = DateTime.Today;
                }
                DateTime dtEnd = Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");
                if (dtEnd == DateTime.MinValue)
                {
                    dtEnd = dtStart.AddMonths(3); //Default
                }
                else if (dtEnd < dtStart)
                {
                    DateTime dtTemp = dtStart;
                    dtStart = dtEnd;
                    dtEnd = dtTemp;
                }


                AlfaStrArray statuses = Cntx.GetStrArrayValue(anObject.ContextReference, "StatusSet");
                AlfaReference artfRef = Cntx.GetRefValue(anObject.ContextReference, "Artifact");

                // By default both the project and the requestor queries run: with no artifact,
                // with one not found in dsObjects, or when dsObjects is null.
                bool bProjectQuery = true;
                bool bObjectQuery = true;
                if (!artfRef.IsEmpty && (dsObjects != null))
                {
                    int index = dsObjects.Rows.IndexOf(artfRef);
                    if (index != -1)
                    {
                        // Tag bit 1 marks a project and bit 2 a requestor. For example, tag 3
                        // gives 3 & 1 = 1 and 3 & 2 = 2, so both flags stay true, while tag 2
                        // turns the project query off.
                        int ttype = (int)dsObjects[index].Tag;
                        bProjectQuery = (ttype & 1) != 0;
                        bObjectQuery = (ttype & 2) != 0;
                    }
                }

                // Clearing first means that if building the dataset throws, the view is left with
                // no rows rather than the previous result.
                anObject.DataSet = null;

                AlfaDataSet ds =  GetTimeTrackDataSet(dtStart,dtEnd,statuses,artfRef, bProjectQuery, bObjectQuery);

                anObject.DataSet = ds;
                
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }


        /// <summary>
        /// Onb before an operation
        /// </summary>
        /// <param name="anObject">The view handler calling this method</param>
        /// <param name="anInfo">Action parameters</param>
        [AlfaMethod("ViewHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(PrideRen.AlfaPresentationDataSet anObject, PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                // Only the two edit actions are handled; any other action name passes through
                // without change.
                string operation = anInfo.Name;
                switch (operation)
                {
                    case "EditTimeTrack":
                        {

                            AlfaReference tsRef = AlfaReference.Empty;
                            // SelectedRow is -1 when no row is current; the SKR column holds the
                            // time track's task.
                            if (anObject.SelectedRow != -1)
                            {
                                tsRef = anObject.DataSet.GetReference(anObject.SelectedRow, "SKR");
                            }
                            if (!tsRef.IsEmpty)
                            {
                                // Person and Task are handed on to the edit through Globals.
                                anObject.Globals["Person"] = Cntx.GetCurrentUser().Reference;
                                anObject.Globals["Task"] = tsRef;
                            }
                            else
                            {
                                // The exception is caught below and surfaced through the view's
                                // error state.
                                throw new AlfaSolutionException(SolTr.Translate("No task has been found for the time-tracking entry."));
                            }
                            break;
                        }
                    case "EditTimeTrackMultiple":
                        {
                            anInfo.Reference = Cntx.GetCurrentUser().Reference;

                            AlfaDataSet ds = anObject.DataSet;
                            RefHashArray taskRefs = new RefHashArray();
                            // Only selected rows are considered; a selected row without a task
                            // contributes neither its task nor its date.
                            AlfaIntArray selectedIndexes = ds.SelectedIndexes;
                            DateTime minDate = DateTime.MaxValue;
                            for (int i = 0; i < selectedIndexes.Count; i++)
                            {
                                int rowIndex = selectedIndexes[i];
                                AlfaReference tasRef = ds.GetReference(rowIndex, "SKR");
                                if (!tasRef.IsEmpty)
                                {
                                    taskRefs.Adjoin(tasRef);
                                    DateTime dt = ds.GetDate(rowIndex, "DD");
                                    // minDate ends as the earliest non-empty date among selected
                                    // rows that have a task; selected rows dated on the 3rd and
                                    // the 1st give the 1st.
                                    if ((dt != DateTime.MinValue) && (dt < minDate))
                                    {
                                        minDate = dt;
                                    }
                                }
                            }

                            // This fails when no selected row has a task, including when nothing
                            // is selected.
                            if (taskRefs.Count == 0)
                            {
                                throw new AlfaSolutionException(SolTr.Translate("No task has been found for the time-tracking entry."));
                            }

                            anObject.Globals["Person"] = Cntx.GetCurrentUser().Reference;
                            anObject.Globals["Tasks"] = taskRefs.RefArray;
                            // MaxValue means no usable date was found, so InitDate is left unset
                            // instead of receiving the sentinel.
                            if (minDate != DateTime.MaxValue)
                            {
                                anObject.Globals["InitDate"] = minDate;
                            }

                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }


        /// <summary>
        /// Handler that performs the following operation
        /// </summary>
        /// <param name="anObject">The view handler calling this method</param>
        /// <param name="anInfo">Action parameters</param>
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(PrideRen.AlfaPresentationDataSet anObject, PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                string operation = anInfo.Name;
                switch (operation)
                {
                    case "SubmitSelected":
                        {
                            AlfaDataSet ds = anObject.DataSet;
                            if (ds == null)
                            {
                                // Without a dataset there is nothing to submit, and the action
                                // ends with no message or refresh.
                                return;
                            }

                            // Submits whatever rows are selected in the view's dataset.
                            int count = SubmitSelectedTimeTracks(ds);

                            // A refresh is requested so the list is rebuilt after the submission.
                            anInfo.NextOperation = ButtonOperation.Refresh;
                            anInfo.Message = CreateResultMessage(count);

                            break;
                        }
                    case "SubmitCurrentWeek":
                        {
                            // The week runs Monday through Sunday inclusive; GetMonday maps today
                            // back to its Monday, so a Wednesday steps back 2 days.
                            DateTime monday = GetMonday(DateTime.Today);
                            DateTime sunday = monday.AddDays(6);

                            // The submit actions ignore the view's filters. An empty status set
                            // means no status filter, an empty artifact means all artifacts, and
                            // both query kinds run. SelectAllSelectableTimeTracks then skips
                            // Approved and Submitted rows.
                            AlfaDataSet ds = GetTimeTrackDataSet(monday, sunday, new AlfaStrArray(), AlfaReference.Empty, true, true);
                            SelectAllSelectableTimeTracks(ds);

                            int count = SubmitSelectedTimeTracks(ds);

                            anInfo.NextOperation = ButtonOperation.Refresh;
                            anInfo.Message = CreateResultMessage(count);
                            break;
                        }
                    case "SubmitLastWeek":
                        {
                            DateTime monday = GetMonday(DateTime.Today);
                            // Seven days before this week's Monday is last week's Monday.
                            monday = monday.AddDays(-7);
                            DateTime sunday = monday.AddDays(6);
                            AlfaDataSet ds = GetTimeTrackDataSet(monday, sunday, new AlfaStrArray(), AlfaReference.Empty, true, true);
                            SelectAllSelectableTimeTracks(ds);

                            int count = SubmitSelectedTimeTracks(ds);

                            anInfo.NextOperation = ButtonOperation.Refresh;
                            anInfo.Message = CreateResultMessage(count);
                            break;
                        }
                    case "SubmitCurrentMonth":
                        {
                            DateTime now = DateTime.Today;
                            // These are the first and last days of the current month; DaysInMonth
                            // gives 28 to 31 depending on month and leap year, for example 29 for
                            // February in a leap year.
                            DateTime firstDay = new DateTime(now.Year, now.Month, 1);
                            DateTime lastDay = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month));

                            AlfaDataSet ds = GetTimeTrackDataSet(firstDay, lastDay, new AlfaStrArray(), AlfaReference.Empty, true, true);
                            SelectAllSelectableTimeTracks(ds);

                            int count = SubmitSelectedTimeTracks(ds);

                            anInfo.NextOperation = ButtonOperation.Refresh;
                            anInfo.Message = CreateResultMessage(count);
                            break;
                        }
                    case "SubmitLastMonth":
                        {
                            DateTime now = DateTime.Today;

                            // Moving to day 1 before stepping back a month gives the first day of
                            // the previous month; in January, AddMonths(-1) rolls into December of
                            // the previous year.
                            now = new DateTime(now.Year, now.Month, 1); 
                            now = now.AddMonths(-1);
                            DateTime firstDay = new DateTime(now.Year, now.Month, 1);
                            DateTime lastDay = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month));

                            AlfaDataSet ds = GetTimeTrackDataSet(firstDay, lastDay, new AlfaStrArray(), AlfaReference.Empty, true, true);
                            SelectAllSelectableTimeTracks(ds);

                            int count = SubmitSelectedTimeTracks(ds);

                            anInfo.NextOperation = ButtonOperation.Refresh;
                            anInfo.Message = CreateResultMessage(count);
                            break;

                        }

                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        
        }

        private string CreateResultMessage(int aCount)
        {
            // The count is formatted into the message first. A count of zero replaces it with the
            // no-entries text, which the submit actions reach whenever no selected row has a date.
            string msg = string.Format(SolTr.Translate("Timesheet has been created for {0} time-tracking entries."), aCount);

            if (aCount == 0)
            {
                msg = SolTr.Translate("A timesheet has not been created because there are no relevant time-tracking entries for the selected action.");
            }

            return msg;
        }


        /// <summary>
        /// Selects every row that is selectable and has a date; rows that FilterDataSet made
        /// non-selectable (Approved, Submitted) are not selected here, and a null dataset is
        /// ignored.
        /// </summary>
        public void SelectAllSelectableTimeTracks(AlfaDataSet ds)
        {
            if (ds == null) return;
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds[i].IsSelectable && (ds.GetDate(i, "DD") != DateTime.MinValue))
                {
                    ds[i].IsSelected = true;
                }
            }
        }



        /// <summary>
        /// Submit the selected time-tracks
        /// </summary>
        /// <param name="ds">Dataset in the GetTimeTrackDataSet format</param>
        /// <returns>The number of submitted time-tracks</returns>
        public int SubmitSelectedTimeTracks(AlfaDataSet ds)
        {
            if (ds == null)
            {
                return 0;
            }

            AlfaRefArray timeTracks = new AlfaRefArray();
            DateTime startDate = DateTime.MaxValue;
            DateTime endDate = DateTime.MinValue;

            // Only selected rows with a non-empty DD are submitted. The loop keeps the earliest
            // and latest of those dates as the timesheet's range, so dates on the 2nd, 5th and 3rd
            // give the 2nd to the 5th.
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds[i].IsSelected)
                {
                    DateTime dt = ds.GetDate(i, "DD");
                    if (dt != DateTime.MinValue)
                    {
                        AlfaReference tt = ds.GetReference(i, "REF");

                        if (startDate >= dt)
                        {
                            startDate = dt;
                        }
                        if (endDate <= dt)
                        {
                            endDate = dt;
                        }

                        timeTracks.Add(tt);
                    }

                }
            }

            // When nothing qualifies, no timesheet is created and zero is returned, which
            // CreateResultMessage turns into the no-entries text.
            if (timeTracks.Count == 0)
            {
                return 0;
            }

            // The timesheet is owned by the user set in OnEnterView, and its name embeds that
            // user's full name.
            AlfaInstance timesheet = Cntx.CreateInstance("Timesheet");

            string sName = string.Format("Time sheet {0}", user.PersonFullName);

            timesheet.PutValue("Name", sName);
            timesheet.PutValue("StartDate", startDate);
            timesheet.PutValue("EndDate", endDate);
            timesheet.PutValue("SubmissionDate", DateTime.Today);
            timesheet.PutValue("Owner", user.Reference);
            timesheet.PutValue("Status", "Submitted");
            foreach (AlfaReference tt in timeTracks)
            {
                // Each Tracks relation is what the time-track queries join through RELATIONS to
                // show the timesheet's SUBMISSIONDATE as TSDATE.
                Cntx.AddRelation(timesheet.Reference, "Tracks", tt);
            }

            AlfaNativeSql update = new AlfaNativeSql(string.Format("UPDATE TIMETRACK SET STATUS = N'{0}' WHERE REFSTR IN {1}", "Submitted", timeTracks.ToString_NativeSql()));
            // The status change on TIMETRACK is set to run at the end of the transaction rather
            // than immediately.
            update.ExecutionType = AQLExecutionType.OnTransactionEnd;
            Cntx.ModelSource.ExecuteCommandSql(update);

            return timeTracks.Count;
        }
        

        /// <summary>
        /// Gets all time-tracks for the selected parameters.
        /// </summary>
        /// <param name="aStartDate">Start date of search interval, inclusive. This parameter cannot be empty</param>
        /// <param name="anEndDate">End date of search interval, inclusive.</param>
        /// <param name="aStatusSet">Set of valid statuses for search. Cannot be empty.</param>
        /// <param name="anArtifactRef">Filter on a reference Project or Business Object. Can be empty reference.</param>
        /// <param name="bProjectQuery">If true, project name, leader will be a part of the filter</param>
        /// <param name="bObjectQuery">If true, business object, main person will be a part of the filter</param>
        /// <returns></returns>
        public AlfaDataSet GetTimeTrackDataSet(DateTime aStartDate, DateTime anEndDate, AlfaStrArray aStatusSet, AlfaReference anArtifactRef, bool bProjectQuery, bool bObjectQuery)
        {
            AlfaDbDriverType driverType = Cntx.ModelSource.DatabaseDriver;

            string sArtifactFilter, sStatusFilter;
            string sSql;

            ////Preliminary check
            DateTime startDate = aStartDate;
            // The range is normalized like in the view handlers, so callers passing empty dates
            // get today through three months later.
            if (startDate == DateTime.MinValue)
            {
                startDate = DateTime.Today;
            }

            DateTime endDate = anEndDate;
            if (endDate == DateTime.MinValue)
            {
                endDate = startDate.AddMonths(3); //Default
            }
            else if (endDate < startDate)
            {
                DateTime dtTemp = startDate;
                startDate = endDate;
                endDate = dtTemp;
            }

            //Start of timesheet query
            AlfaDataSet ds = null;
            // The project query covers time tracks whose task belongs to a resource plan of a
            // project; here the artifact filter compares PROJECT.REFSTR.
            if (bProjectQuery)
            {
                // The LEFT JOINs to RELATIONS and TIMESHEET keep tracks with no timesheet (TSDATE
                // null), but they yield one row per linked timesheet for the others. FilterDataSet
                // later collapses those repeats; they are adjacent because rows of one REF share
                // the same DD in the ordering.
                sSql = @"
SELECT TT.REFSTR REF, TT.A_DATE DD,TT.A_VALUE VAL,TT.DESCRIPTION DESCR, TT.TASK SKR, TS.SUBMISSIONDATE TSDATE, COALESCE(TT.STATUS, 'Entered') AS STATUS
FROM TIMETRACK TT
INNER JOIN SKILLREQUEST ON SKILLREQUEST.REFSTR = TT.TASK
INNER JOIN RESOURCEPLAN ON RESOURCEPLAN.REFSTR = SKILLREQUEST.PROJECT
INNER JOIN PROJECT ON PROJECT.REFSTR = RESOURCEPLAN.PROJECT
LEFT JOIN RELATIONS ON (RELATIONS.TOREF = TT.REFSTR AND RELATIONS.PROPERTY = N'Tracks')
LEFT JOIN TIMESHEET TS ON RELATIONS.FROMREF = TS.REFSTR
WHERE TT.OWNER = '{0}' AND ( TT.A_DATE >= {1} AND TT.A_DATE <= {2} )
{3}
{4}
ORDER BY DD, REF, TSDATE, TS.REFSTR
";
                sStatusFilter = "";
                // An empty status set adds no status condition. COALESCE shows a null status as
                // Entered, so selecting Entered also adds TT.STATUS IS NULL; for example, Entered
                // plus Approved yields AND ( TT.STATUS IS NULL OR TT.STATUS IN ... ).
                if (aStatusSet.Count > 0)
                {
                    string sAuxFilter = "";
                    if (aStatusSet.Contains("Entered"))
                    {
                        sAuxFilter = "TT.STATUS IS NULL OR ";
                    }
                    sStatusFilter = string.Format(" AND ( {0} TT.STATUS IN " + aStatusSet.ToString_NativeSql() + " ) ", sAuxFilter);
                }

                sArtifactFilter = "";
                if (!anArtifactRef.IsEmpty)
                {
                    sArtifactFilter = " AND PROJECT.REFSTR = " + anArtifactRef.ToSqlString() + " ";
                }

                // Placeholders: {0} is the owner, {1} and {2} are the inclusive date bounds
                // formatted for the current database driver, {3} is the status filter and {4} the
                // artifact filter; empty filters leave blank lines.
                sSql = string.Format(sSql, user.Reference, AlfaSql.GetDateSql(startDate, driverType), AlfaSql.GetDateSql(endDate, driverType), sStatusFilter, sArtifactFilter);
                ds = Cntx.ModelSource.GetDataSetSql(sSql);
                
                if (ds != null)
                {
                    // Each row's reference is taken from the REF column, the time track's REFSTR.
                    ds.SetRowReferenceFromColumn("REF");

                    // The distinct, non-empty task references are resolved in one GetObjectNames
                    // call rather than once per row.
                    AlfaRefArray skRefs = ds.GetColumnRefArray("SKR");
                    skRefs.RemoveEmpty();
                    skRefs.RemoveDuplications();

                    Dictionary<AlfaReference, Tuple<string, string>> dictSkNames = GetObjectNames(skRefs);
                    ds.AddColumn("TaskName", AlfaValueType.String, false);
                    ds.AddColumn("ArtifactName", AlfaValueType.String, false);

                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaReference skRef = ds.GetReference(i, "SKR");
                        Tuple<string, string> skInfo;
                        // Tasks that GetObjectNames could not resolve keep an empty TaskName and
                        // ArtifactName.
                        if (!skRef.IsEmpty && dictSkNames.TryGetValue(skRef, out skInfo))
                        {
                            ds.PutValue(i, "TaskName", skInfo.Item1);
                            ds.PutValue(i, "ArtifactName", skInfo.Item2);
                        }
                    }

                    // Repeat rows are collapsed and finished rows marked before the two results
                    // are merged.
                    FilterDataSet(ds);                    
                }

            }
            // The requestor query covers tracks whose task has a REQUESTOR, filtered by that
            // requestor when an artifact is given. It has no project joins, so a task with both a
            // project and a requestor can come back from both queries.
            if (bObjectQuery)
            {
                sSql = @"
SELECT TT.REFSTR REF, TT.A_DATE DD,TT.A_VALUE VAL,TT.DESCRIPTION DESCR, TT.TASK SKR, TS.SUBMISSIONDATE TSDATE, COALESCE(TT.STATUS, 'Entered') AS STATUS
FROM TIMETRACK TT
INNER JOIN SKILLREQUEST ON SKILLREQUEST.REFSTR = TT.TASK
LEFT JOIN RELATIONS ON (RELATIONS.TOREF = TT.REFSTR AND RELATIONS.PROPERTY = N'Tracks')
LEFT JOIN TIMESHEET TS ON RELATIONS.FROMREF = TS.REFSTR
WHERE TT.OWNER = '{0}' AND ( TT.A_DATE >= {1} AND TT.A_DATE <= {2} ) AND SKILLREQUEST.REQUESTOR IS NOT NULL
{3}
{4}
ORDER BY DD, REF, TSDATE, TS.REFSTR
";
                sStatusFilter = "";
                if (aStatusSet.Count > 0)
                {
                    string sAuxFilter = "";
                    if (aStatusSet.Contains("Entered"))
                    {
                        sAuxFilter = "TT.STATUS IS NULL OR ";
                    }
                    sStatusFilter = string.Format(" AND ( {0} TT.STATUS IN " + aStatusSet.ToString_NativeSql() + " ) ", sAuxFilter);
                }

                sArtifactFilter = "";
                if (!anArtifactRef.IsEmpty)
                {
                    sArtifactFilter = " AND SKILLREQUEST.REQUESTOR = " + anArtifactRef.ToSqlString() + " ";
                }

                sSql = string.Format(sSql, user.Reference, AlfaSql.GetDateSql(startDate, driverType), AlfaSql.GetDateSql(endDate, driverType), sStatusFilter, sArtifactFilter);
                AlfaDataSet ds1 = Cntx.ModelSource.GetDataSetSql(sSql);
                
                if (ds1 != null)
                {
                    ds1.SetRowReferenceFromColumn("REF");

                    AlfaRefArray skRefs = ds1.GetColumnRefArray("SKR");
                    skRefs.RemoveEmpty();
                    skRefs.RemoveDuplications();

                    Dictionary<AlfaReference, Tuple<string, string>> dictSkNames = GetObjectNames(skRefs);
                    ds1.AddColumn("TaskName", AlfaValueType.String, false);
                    ds1.AddColumn("ArtifactName", AlfaValueType.String, false);

                    for (int i = 0; i < ds1.Count; i++)
                    {
                        AlfaReference skRef = ds1.GetReference(i, "SKR");
                        Tuple<string, string> skInfo;
                        if (!skRef.IsEmpty && dictSkNames.TryGetValue(skRef, out skInfo))
                        {
                            ds1.PutValue(i, "TaskName", skInfo.Item1);
                            ds1.PutValue(i, "ArtifactName", skInfo.Item2);
                        }
                    }

                    FilterDataSet(ds1);
                    
                    // When the project query was skipped or returned null, the requestor result
                    // becomes the whole dataset.
                    if (ds == null)
                    {
                        ds = ds1;
                    }
                    else
                    {
                        ds.AddDataSet(ds1, true);
                    }
                }

            }

            //End of timesheet query

            ds.TranslateEnumValues("STATUS");

            // Column info exposes six columns in this order; REF, DESCR and SKR stay in the data
            // without column info.
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(SolTr.Translate("Task"), ds.GetColIndex("TaskName"));
            ds.Info.CreateColInfo(SolTr.Translate("Object"), ds.GetColIndex("ArtifactName"));
            ds.Info.CreateColInfo(SolTr.Translate("Date"), ds.GetColIndex("DD"));
            ds.Info.CreateColInfo(SolTr.Translate("Value"), ds.GetColIndex("VAL"));
            ds.Info.CreateColInfo(SolTr.Translate("Status"), ds.GetColIndex("STATUS"));
            ds.Info.CreateColInfo(SolTr.Translate("Submission Date"), ds.GetColIndex("TSDATE"));

            return ds;
        }



        /// <summary>
        /// Walks from the last row back so RemoveAt does not shift rows still to be visited. Only
        /// the last row of each run of equal REF values survives; REF values A, A, B at indexes 0,
        /// 1, 2 keep rows 1 and 2.
        /// </summary>
        private void FilterDataSet(AlfaDataSet ds)
        {
            if (ds == null)
            {
                return;
            }

            // One shared row style using the scheme's secondary font color marks finished rows.
            AlfaDataSetRowInfo rowInfo = new AlfaDataSetRowInfo(Cntx.ModelSource.GuiScheme.SecondaryAppFontColor);

            string s = "";
            for (int i = ds.Count - 1; i >= 0; i--)
            {
                string timecardRef = ds.GetString(i, "REF");
                string status = ds.GetString(i, "STATUS");
                if (timecardRef == s)
                {
                    ds.Rows.RemoveAt(i);
                    continue;
                }
                s = timecardRef;

                // Approved and Submitted rows get the secondary font color and become
                // non-selectable, so SelectAllSelectableTimeTracks skips them; rows with any other
                // status stay selectable.
                switch (status)
                {
                    case "Approved":
                        {
                            ds[i].RowInfo = rowInfo;
                            ds[i].IsSelectable = false;
                            break;
                        }
                    case "Submitted":
                        {
                            ds[i].RowInfo = rowInfo;
                            ds[i].IsSelectable = false;
                            break;
                        }
                }
             
            }

        }

        /// <summary>
        /// Maps each task reference to (task name, artifact text), where the artifact is the task's
        /// project or its requestor. dictPrjRefs groups task references by artifact, and imageRefs
        /// holds each artifact once, so all texts come from one GetRefImagesDataSet call.
        /// </summary>
        private Dictionary<AlfaReference, Tuple<string, string>> GetObjectNames(AlfaRefArray skRefs)
        {
            Dictionary<AlfaReference, Tuple<string, string>> dict = new Dictionary<AlfaReference, Tuple<string, string>>();

            // An empty input returns an empty map without querying.
            if (skRefs.Count == 0)
            {
                return dict;
            }

            Dictionary < AlfaReference, AlfaRefArray > dictPrjRefs = new Dictionary<AlfaReference, AlfaRefArray>();

            AlfaRefArray imageRefs = new AlfaRefArray();

            AlfaSql sql = new AlfaSelectSql("SkillRequest", skRefs, "SkillRequest.Name,Project.REFSTR");
            sql.Join = @"INNERJOIN ResourcePlan ON ResourcePlan.REFSTR = SkillRequest.Project
INNERJOIN Project ON Project.REFSTR = ResourcePlan.Project";
            AlfaDataSet ds = Cntx.GetDataSet(sql);

            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference skRef = ds[i].Reference;
                    string skName = ds.GetString(i, "SkillRequest.Name");
                    AlfaReference prjRef = ds.GetReference(i, "Project.REFSTR");

                    // Tasks without a project are left to the requestor pass below.
                    if (!prjRef.IsEmpty)
                    {
                        if (!dict.ContainsKey(skRef))
                        {
                            dict.Add(skRef, new Tuple<string, string>(skName, ""));
                        }

                        AlfaRefArray prjSkRefs;
                        if (!dictPrjRefs.TryGetValue(prjRef, out prjSkRefs))
                        {
                            imageRefs.Add(prjRef);
                            prjSkRefs = new AlfaRefArray();
                            dictPrjRefs.Add(prjRef, prjSkRefs);
                        }

                        prjSkRefs.Add(skRef);
                    }
                }
            }

            sql = new AlfaSelectSql("SkillRequest", skRefs, "Name,Requestor");
            sql.Where = "Requestor IS NOT NULL";
            ds = Cntx.GetDataSet(sql);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference skRef = ds[i].Reference;
                    string skName = ds.GetString(i, "Name");
                    AlfaReference requestorRef = ds.GetReference(i, "Requestor");

                    if (!requestorRef.IsEmpty)
                    {
                        // A task already added by the project pass keeps its entry and is also
                        // added to this requestor's group, so whichever artifact the text loop
                        // below applies later sets its ArtifactName.
                        if (!dict.ContainsKey(skRef))
                        {
                            dict.Add(skRef, new Tuple<string, string>(skName, ""));
                        }

                        AlfaRefArray prjSkRefs;
                        if (!dictPrjRefs.TryGetValue(requestorRef, out prjSkRefs))
                        {
                            imageRefs.Add(requestorRef);
                            prjSkRefs = new AlfaRefArray();
                            dictPrjRefs.Add(requestorRef, prjSkRefs);
                        }

                        prjSkRefs.Add(skRef);
                    }
                }
            }

            // Texts for all artifacts are fetched together; after
            // CommonUtil.MergeImageWithClassCaption updates the Image column, that column supplies
            // the artifact text.
            AlfaDataSet dsImages = Cntx.ModelSource.GetRefImagesDataSet(imageRefs, " ");
            CommonUtil.MergeImageWithClassCaption(Cntx, dsImages, "Image");

            for (int i = 0; i < dsImages.Count; i++)
            {
                AlfaReference prjRef = dsImages[i].Reference;
                string prjImage = dsImages.GetString(i, "Image");
                AlfaRefArray skRefs2;
                if (dictPrjRefs.TryGetValue(prjRef, out skRefs2))
                {
                    for (int j = 0; j < skRefs2.Count; j++)
                    {
                        AlfaReference skRef = skRefs2[j];
                        Tuple<string, string> val;
                        if (dict.TryGetValue(skRef, out val))
                        {
                            // Tuples are immutable, so the entry is replaced with the same task
                            // name and the artifact text.
                            dict[skRef] = new Tuple<string, string>(val.Item1, prjImage);
                        }
                    }
                }
            }

            return dict;
        }
        

        /// <summary>
        /// Builds the Artifact list from the projects and requestors of tasks assigned to the user
        /// (SKILLREQUEST.PERSON) whose end date falls within the last ten years.
        /// </summary>
        private AlfaDataSet GetObjects()
        {
            AlfaDataSet dsRes = null;

            AlfaDataSet ds1 = null;
            AlfaDataSet ds2 = null;

            int yearNumber = 10;
            // The cut-off is today minus yearNumber years, formatted for the database driver.
            string tenYearsAgo = AlfaSql.GetDateSql(DateTime.Today.AddYears(-yearNumber), Cntx.ModelSource.DB.DriverType);
            string query = @"
SELECT DISTINCT PROJECT.REFSTR
FROM SKILLREQUEST
INNER JOIN RESOURCEPLAN ON RESOURCEPLAN.REFSTR = SKILLREQUEST.PROJECT
INNER JOIN PROJECT ON PROJECT.REFSTR = RESOURCEPLAN.PROJECT
WHERE SKILLREQUEST.PERSON = {0} AND SKILLREQUEST.ENDDATE >= {1}
";
            query = string.Format(query, user.Reference.ToSqlString(), tenYearsAgo);
            AlfaDataSet dss = Cntx.ModelSource.GetDataSetSql(query);

            if (!AlfaDataSet.IsNullOrEmpty(dss))
            {
                AlfaRefArray prjRefs = dss.GetColumnRefArray(0);
                ds1 = Cntx.ModelSource.GetRefImagesDataSet(prjRefs, " ");
                if (ds1 != null)
                {
                    for (int i = 0; i < ds1.Count; i++)
                    {
                        // Tag 1 marks a project; OnGetPresentationData tests bit 1 to decide
                        // whether to run the project query.
                        ds1[i].Tag = 1;
                    }
                    CommonUtil.MergeImageWithClassCaption(Cntx, ds1, "Image");
                }
            }

            query = @"
SELECT DISTINCT SKILLREQUEST.REQUESTOR
FROM SKILLREQUEST
WHERE SKILLREQUEST.PERSON = {0} AND SKILLREQUEST.ENDDATE >= {1} AND SKILLREQUEST.REQUESTOR IS NOT NULL
";
            query = string.Format(query, user.Reference.ToSqlString(), tenYearsAgo);
            dss = Cntx.ModelSource.GetDataSetSql(query);

            if (!AlfaDataSet.IsNullOrEmpty(dss))
            {
                AlfaRefArray objRefs = dss.GetColumnRefArray(0);
                ds2 = Cntx.ModelSource.GetRefImagesDataSet(objRefs, " ");
                if (ds2 != null)
                {
                    for (int i = 0; i < ds2.Count; i++)
                    {
                        // Tag 2 marks a requestor and is tested as bit 2.
                        ds2[i].Tag = 2;
                    }
                    CommonUtil.MergeImageWithClassCaption(Cntx, ds2, "Image");
                }
            }

            // Merges the two lists; an artifact found by both ends with tag 3.
            dsRes = GetResultObjectDataSet(ds1, ds2);

            return dsRes;
        }


        /// <summary>
        /// Merges the second set into the first. A reference already present in the first set gets
        /// tag 3 (bits 1 and 2), and any other row is appended with its own tag. If the first set
        /// is null, the second is used as is. The result is sorted by Image, the display text. This
        /// relies on distinct references in the first set, since Dictionary.Add throws on a
        /// repeated key.
        /// </summary>
        private AlfaDataSet GetResultObjectDataSet(AlfaDataSet dsRes, AlfaDataSet ds1)
        {
            if (dsRes != null)
            {
                if (ds1 != null)
                {
                    Dictionary<AlfaReference, int> dictIndex = new Dictionary<AlfaReference, int>();

                    for (int i = 0; i < dsRes.Count; i++)
                    {
                        dictIndex.Add(dsRes[i].Reference, i);
                    }

                    for (int i = 0; i < ds1.Count; i++)
                    {
                        int index;
                        if (dictIndex.TryGetValue(ds1[i].Reference, out index))
                        {
                            dsRes[index].Tag = 3;
                        }
                        else
                        {
                            dsRes.Rows.Add(ds1[i]);
                        }
                    }
                }
            }
            else
            {
                dsRes = ds1;
            }

            if (dsRes != null)
            {
                dsRes.SortByColumn("Image");
            }

            return dsRes;
        }

        

        /// <summary>
        /// Returns the Monday of aDate's week, counting weeks from Monday to Sunday, so a Sunday
        /// steps back six days rather than forward one. Time of day is kept; the callers pass
        /// DateTime.Today.
        /// </summary>
        private DateTime GetMonday(DateTime aDate)
        {
            // DateTime.MinValue, the empty-date value used throughout, is returned unchanged.
            if (aDate == DateTime.MinValue)
            {
                return aDate;
            }

            int d = 0;
            switch (aDate.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    {
                        d = 0;
                        break;
                    }
                case DayOfWeek.Tuesday:
                    {
                        d = 1;
                        break;
                    }
                case DayOfWeek.Wednesday:
                    {
                        d = 2;
                        break;
                    }
                case DayOfWeek.Thursday:
                    {
                        d = 3;
                        break;
                    }
                case DayOfWeek.Friday:
                    {
                        d = 4;
                        break;
                    }
                case DayOfWeek.Saturday:
                    {
                        d = 5;
                        break;
                    }
                case DayOfWeek.Sunday:
                    {
                        d = 6;
                        break;
                    }
            }

            return aDate.AddDays(-d);

        }
    }

}
