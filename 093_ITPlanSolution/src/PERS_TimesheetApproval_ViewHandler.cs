/*
 * Builds an approver's view of timesheets for a date range and applies Approve or Reject to the
 * selected ones. OnEnterView fills in and orders StartDate and EndDate in the view context.
 * OnGetPresentationData reads them again and queries Timesheet rows whose Approver contains the
 * current user and whose submission or approval date lies in the range, optionally narrowed by
 * StatusSet. It tags each row with its status, loads the time tracks linked to those sheets
 * through the RELATIONS 'Tracks' property, and nests them as child rows to form a two-level tree.
 * OnExecuteAction sends the selection to SetStatus, which updates the tracks and then the sheets
 * with native SQL, stamping an approval date only when approving.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class PERS_TimesheetApproval_ViewHandler : AlfaExecutable
	{
        /// <summary>
        /// Set to the current user each time the view is entered.
        /// </summary>
        AlfaUser user;

        public PERS_TimesheetApproval_ViewHandler()
		{
        }

        /// <summary>
        /// Runs when the view opens and writes the completed, ordered range back to the context, so
        /// the date controls and later data requests start from the same values.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                user = Cntx.GetCurrentUser();
                // Viewin aukeamisen yhteydessä asetetaan lähtöarvot
                var startDate = Cntx.GetDateTimeValue(aView.ContextReference, "StartDate");
                // DateTime.MinValue is what a missing context date reads as, so an unset start
                // becomes today.
                if (startDate == DateTime.MinValue)
                    startDate = DateTime.Today;
                // Päättymispäivä
                var endDate = Cntx.GetDateTimeValue(aView.ContextReference, "EndDate");
                // With no end date the range reaches three months back from the start. Reversed
                // dates are swapped so EndDate holds the later one. Example: start 1 June and end
                // 15 May become start 15 May and end 1 June.
                if (endDate == DateTime.MinValue)
                    endDate = startDate.AddMonths(-3);
                if (endDate < startDate)
                {
                    // Voi olla ihan sama (viikkotäsmäytys)
                    var aux = startDate;
                    startDate = endDate;
                    endDate = aux;
                }
                // Both dates are stored back even when unchanged, so the context always holds an
                // ordered pair after entry.
                Cntx.PutValue(aView.ContextReference, "StartDate", startDate);
                Cntx.PutValue(aView.ContextReference, "EndDate", endDate);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Produces the tree dataset shown in the view: filtered sheets first, then their tracks
        /// attached under them by CreateResultTreeDataSet.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDataSet anObject)
        {
            try
            {
                var driver = Cntx.ModelSource.DatabaseDriver;
                // Aikaväli
                var startDate = Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
                // The defaulting and swap from OnEnterView are repeated here because the context
                // values may have been cleared or reversed after entry.
                if (startDate == DateTime.MinValue)
                    startDate = DateTime.Today;
                // Päättymispäivä
                var endDate = Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");
                if (endDate == DateTime.MinValue)
                    endDate = startDate.AddMonths(-3);
                if (endDate < startDate)
                {
                    // Voi olla ihan sama (viikkotäsmäytys)
                    var aux = startDate;
                    startDate = endDate;
                    endDate = aux;
                }
                // Statukset
                var statusSet = Cntx.GetStrArrayValue(anObject.ContextReference, "StatusSet");
                // Datatasetti
                var query = new AlfaSql("Timesheet", "Name,Status,SubmissionDate,ApprovalDate,StartDate,EndDate", "Status,SubmissionDate,ApprovalDate,StartDate,EndDate");
                // A sheet qualifies if the current user is among its approvers and either date
                // falls inside the inclusive range. Example: for 1 March to 1 June, a sheet
                // submitted 10 February and approved 5 March passes through its approval date.
                query.Where = $"(AND Approver Contains '{Cntx.GetCurrentUser().Reference}' (OR " +
                                 $"(AND SubmissionDate >= '{Cntx.GetDateSqlString(startDate)}' SubmissionDate <= '{Cntx.GetDateSqlString(endDate)}')" +
                                 $" (AND ApprovalDate >= '{Cntx.GetDateSqlString(startDate)}' ApprovalDate <= '{Cntx.GetDateSqlString(endDate)}')" +
                               ") )";
                // Automatic dataset info is switched off, and the column info is built explicitly
                // by CreateDataSetInfoForClass below.
                query.AutoDSInfo = false;
                // An empty StatusSet means no status filter; otherwise the whole previous clause
                // is wrapped in another AND together with a ContainsOR over the comma-joined
                // statuses.
                if (statusSet.Count != 0)
                    query.Where = $"(AND " + query.Where + $" Status ContainsOR '{statusSet.ToCommaString()}' )";
                var ds = Cntx.GetDataSet(query);
                CommonUtil.CreateDataSetInfoForClass(Cntx, ds, "Timesheet", ds.Columns);
                // This runs before TranslateEnumValues because SetRowColorsCategory compares the
                // raw status values such as "Approved".
                SetRowColorsCategory(ds);
                ds.TranslateEnumValues("Status");
                // The sheet references collected here are the keys used to fetch the sheets' time
                // tracks.
                AlfaRefArray tsRefs = ds.GetRowsReferences();
                // Tuntidata
                AlfaDataSet dsTracks = GetTimeTrackDataSet(tsRefs);
                // Tulospuun luonti
                ds = CreateResultTreeDataSet(ds, dsTracks);
                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Approve and Reject act on the current selection. An empty selection returns without any
        /// update, and any other action name is ignored.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string action = anInfo.Name;
                switch (action)
                {
                    case "Approve":
                        {
                            var apr = anObject.GetSelection();
                            if (apr.Count == 0)
                                return;
                            SetStatus(apr, "Approved");
                        }
                        break;

                    case "Reject":
                        {
                            var rej = anObject.GetSelection();
                            if (rej.Count == 0)
                                return;
                            SetStatus(rej, "Rejected");
                        }
                        break;
                }
            }
            catch(Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Sets every row's Category to its raw status and gives Approved rows the secondary font
        /// colour. Rows with Rejected, Submitted or any other status keep their RowInfo.
        /// </summary>
        private void SetRowColorsCategory(AlfaDataSet ds)
        {
            if (ds == null)
                return;
            var info = new AlfaDataSetRowInfo(Cntx.ModelSource.GuiScheme.SecondaryAppFontColor);
            for (int rx = ds.Count - 1; rx >= 0; rx--)
            {
                var status = ds.GetString(rx, "Status");
                ds[rx].Category = status;
                switch (status)
                {
                    case "Approved":
                        ds[rx].RowInfo = info;
                        break;

                    case "Rejected":
                        break;

                    case "Submitted":
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs two native statements directly on the database. The first sets the status on every
        /// TIMETRACK row linked to the given sheets through a RELATIONS row with PROPERTY 'Tracks'.
        /// The second sets it on the TIMESHEET rows themselves.
        /// </summary>
        private void SetStatus(AlfaRefArray sheetRefs, string aStatus)
        {
            // DateTime.Today carries no time of day, so APPROVALDATE is stored as a plain date.
            var now = DateTime.Today;
            string sql;

            // Tuntityypeille
            sql = @$"
UPDATE TIMETRACK SET STATUS = '{aStatus}' WHERE REFSTR IN
(SELECT TT.REFSTR FROM TIMETRACK AS TT
	INNER JOIN RELATIONS ON RELATIONS.TOREF = TT.REFSTR AND RELATIONS.PROPERTY = 'Tracks'
	WHERE RELATIONS.FROMREF IN {sheetRefs.ToString_NativeSql()})";
            var sqlObj = new AlfaNativeSql(sql);
            sqlObj.ExecutionType = AQLExecutionType.DBMS;
            Cntx.ModelSource.ExecuteCommandSql(sqlObj);

            // Timesheetille Hyväksymispvm jos hyväksyntä
            sql = "UPDATE TIMESHEET SET STATUS = '{0}' {1} WHERE REFSTR IN {2}";
            // aux stays empty for anything but "Approved", so {1} vanishes and a rejection leaves
            // APPROVALDATE untouched. Example: approving yields "SET STATUS = 'Approved' ,
            // APPROVALDATE = <date> WHERE REFSTR IN (...)".
            string aux = "";
            if (aStatus == "Approved") // SOL.APPROVED
            {
                aux = $", APPROVALDATE = {AlfaSql.GetDateSql(now, Cntx.ModelSource.DatabaseDriver)}";
            }
            sqlObj = new AlfaNativeSql(string.Format(sql, aStatus, aux, sheetRefs.ToString_NativeSql()));
            sqlObj.ExecutionType = AQLExecutionType.DBMS;
            Cntx.ModelSource.ExecuteCommandSql(sqlObj);
        }

        /// <summary>
        /// Makes the sheet and track datasets share one column layout so tracks can be added as
        /// child rows. Sheets gain TaskName, ArtifactName, DD and VAL at the end. The tracks,
        /// arriving as TaskName, ArtifactName, DD, VAL, SKR, TS, get the six sheet columns inserted
        /// in front and lose TS and SKR, which leaves the same order in both datasets.
        /// </summary>
        private AlfaDataSet CreateResultTreeDataSet(AlfaDataSet dsSheets, AlfaDataSet dsTracks)
        {
            // Finalize main col
            dsSheets.AddColumn("TaskName", AlfaValueType.String);
            dsSheets.AddColumn("ArtifactName", AlfaValueType.String);
            dsSheets.AddColumn("DD", AlfaValueType.DateTime);
            dsSheets.AddColumn("VAL", AlfaValueType.Real);
            // Finalize tracks tree -----------------------------
            var sortColumnIndices = new AlfaIntArray();
            // An empty table covers the case of no tracks: every lookup below then returns null,
            // and sheets get no children.
            var hashDict = new System.Collections.Hashtable();
            if (dsTracks != null)
            {
                dsTracks.InsertColumn(0, "Name", AlfaValueType.String);
                dsTracks.InsertColumn(1, "Status", AlfaValueType.String);
                dsTracks.InsertColumn(2, "SubmissionDate", AlfaValueType.DateTime);
                dsTracks.InsertColumn(3, "ApprovalDate", AlfaValueType.DateTime);
                dsTracks.InsertColumn(4, "StartDate", AlfaValueType.DateTime);
                dsTracks.InsertColumn(5, "EndDate", AlfaValueType.DateTime);
                // Maps each TS value (a sheet reference string) to the indices of its track rows.
                // It must be built before TS is removed.
                hashDict = dsTracks.CreateHashTableForColumn("TS");
                dsTracks.RemoveColumn("TS");
                dsTracks.RemoveColumn("SKR");
                // Järjestetään näin: Vko, Tehtävä, Artefakti
                sortColumnIndices.Add(dsTracks.GetColIndex("DD"));
                sortColumnIndices.Add(dsTracks.GetColIndex("TaskName"));
                sortColumnIndices.Add(dsTracks.GetColIndex("ArtifactName"));
            }
            // TimeTracks under Timesheets
            for (int ix = 0; ix < dsSheets.Count; ix++)
            {
                var ds = dsSheets[ix];
                // The sheet's reference string matches the TS values used as hash keys.
                var rowIndices = hashDict[ds.Reference.ToString()] as AlfaIntArray;
                if (rowIndices != null)
                {
                    for (int iy = 0; iy < rowIndices.Count; iy++)
                    {
                        var child = dsTracks[rowIndices[iy]];
                        // Adds the track row as a child under the sheet row, which is what makes
                        // the result a tree.
                        ds.AddRow(child);
                    }
                    ds.Rows.Sort(sortColumnIndices, false);
                }
            }
            // Finalize presentation object
            dsSheets.IsTree = true;
            // Two levels: sheets on top, their time tracks beneath.
            dsSheets.Info.TreeLevel = 2;
            // Column headers and widths are created only for the added track columns; the sheet
            // columns got theirs from CreateDataSetInfoForClass.
            dsSheets.Info.CreateColInfo(SolTr.Translate("Task"), dsSheets.GetColIndex("TaskName"), 10);
            dsSheets.Info.CreateColInfo(SolTr.Translate("Object"), dsSheets.GetColIndex("ArtifactName"), 10);
            dsSheets.Info.CreateColInfo(SolTr.Translate("Date"), dsSheets.GetColIndex("DD"), 10);
            dsSheets.Info.CreateColInfo(SolTr.Translate("Value"), dsSheets.GetColIndex("VAL"), 10);
            return dsSheets;
        }

        /// <summary>
        /// Returns null when there are no sheets, and otherwise one row per linked time track
        /// holding date, value, task reference (SKR) and owning sheet (TS), with task and artifact
        /// names filled in.
        /// </summary>
        public AlfaDataSet GetTimeTrackDataSet(AlfaRefArray tsRefs)
        {
            if (tsRefs.Count == 0)
                return null;
            var driver = Cntx.ModelSource.DatabaseDriver;
            var tMan = new TimeTrackManager(Cntx);
            // Rows. Just what we need
            var sql = @"
SELECT TT.REFSTR REF, TT.A_DATE DD,TT.A_VALUE VAL, TT.TASK SKR, TS.REFSTR TS
FROM TIMETRACK TT
INNER JOIN RELATIONS ON (RELATIONS.TOREF = TT.REFSTR AND RELATIONS.PROPERTY = N'Tracks')
INNER JOIN TIMESHEET TS ON RELATIONS.FROMREF = TS.REFSTR
WHERE TS.REFSTR IN {0}
ORDER BY TS.REFSTR
";
            // The references are formatted into the native IN list.
            sql = string.Format(sql, tsRefs.ToString_NativeSql());
            var dsTracks = Cntx.ModelSource.GetDataSetSql(sql);
            if (dsTracks != null)
            {
                // Each row takes its reference from REF, so the REF column itself is no longer
                // needed.
                dsTracks.SetRowReferenceFromColumn("REF");
                dsTracks.RemoveColumn("REF");
                // Objekti, tehtävä, yms
                var taskRefs = dsTracks.GetColumnRefArray("SKR");
                taskRefs.RemoveEmpty();
                taskRefs.RemoveDuplications();
                var nameDict = tMan.GetTaskAndObjectNames(taskRefs);
                dsTracks.InsertColumn(0, "TaskName", AlfaValueType.String);
                dsTracks.InsertColumn(1, "ArtifactName", AlfaValueType.String);
                for (int tx = 0; tx < dsTracks.Count; tx++)
                {
                    var skr = dsTracks.GetReference(tx, "SKR");
                    Tuple<string, string> pair;
                    // Tracks without a task, or with a task missing from the returned names, keep
                    // empty TaskName and ArtifactName.
                    if (!skr.IsEmpty && nameDict.TryGetValue(skr, out pair))
                    {
                        dsTracks.PutValue(tx, "TaskName", pair.Item1);
                        dsTracks.PutValue(tx, "ArtifactName", pair.Item2);
                    }
                }
            }
            return dsTracks;
        }

    }
}
