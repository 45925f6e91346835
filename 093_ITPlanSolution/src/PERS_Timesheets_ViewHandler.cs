/*
 * Lists the current user's own top-level timesheets (Owner contains the user and Parent is null)
 * whose submission or approval date falls in the context date range, optionally filtered by
 * StatusSet. OnEnterView completes and orders StartDate and EndDate in the context, and
 * OnGetPresentationData repeats the same defaulting before querying. Approved and Submitted rows
 * get the secondary font colour.
 */
using System;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class PERS_Timesheets_ViewHandler : AlfaExecutable
	{
        /// <summary>
        /// Set to the current user on each view entry.
        /// </summary>
        AlfaUser user;

        public PERS_Timesheets_ViewHandler()
		{
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                user = Cntx.GetCurrentUser();
                // Viewin aukeamisen yhteydessä asetetaan lähtöarvot
                var startDate = Cntx.GetDateTimeValue(aView.ContextReference, "StartDate");
                // A missing start date, read as DateTime.MinValue, becomes today.
                if (startDate == DateTime.MinValue)
                    startDate = DateTime.Today;
                // Päättymispäivä
                var endDate = Cntx.GetDateTimeValue(aView.ContextReference, "EndDate");
                // A missing end defaults to three months before the start and is then swapped into
                // place. Example: start 1 June with no end becomes 1 March to 1 June.
                if (endDate == DateTime.MinValue)
                    endDate = startDate.AddMonths(-3);
                if (endDate < startDate)
                {
                    // Voi olla ihan sama (viikkotäsmäytys)
                    var aux = startDate;
                    startDate = endDate;
                    endDate = aux;
                }
                // The completed range is written back so the view's date fields show it.
                Cntx.PutValue(aView.ContextReference, "StartDate", startDate);
                Cntx.PutValue(aView.ContextReference, "EndDate", endDate);
            }
            catch (System.Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDataSet anObject)
        {
            try
            {
                var driver = Cntx.ModelSource.DatabaseDriver;
                // Aikaväli
                var startDate = Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
                // The same defaulting is repeated because the context may have been changed since
                // entry.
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
                var query = new AlfaSql("Timesheet", "Status,SubmissionDate,ApprovalDate,StartDate,EndDate", "Status,SubmissionDate,ApprovalDate,StartDate,EndDate");
                // Both date comparisons are inclusive, and a sheet qualifies if either its
                // submission or its approval date is in range.
                query.Where = $"(AND Owner Contains '{Cntx.GetCurrentUser().Reference}' Parent IS NULL (OR " +
                                 $"(AND SubmissionDate >= '{Cntx.GetDateSqlString(startDate)}' SubmissionDate <= '{Cntx.GetDateSqlString(endDate)}')" +
                                 $" (AND ApprovalDate >= '{Cntx.GetDateSqlString(startDate)}' ApprovalDate <= '{Cntx.GetDateSqlString(endDate)}')" +
                               ") )";
                query.AutoDSInfo = false;
                // An empty StatusSet leaves the status unfiltered.
                if (statusSet.Count != 0)
                    query.Where = $"(AND " + query.Where + $" Status ContainsOR '{statusSet.ToCommaString()}' )";
                var ds = Cntx.GetDataSet(query);
                CommonUtil.CreateDataSetInfoForClass(Cntx, ds, "Timesheet", ds.Columns);
                // This runs before TranslateEnumValues because the colour switch compares the raw
                // status strings.
                SetRowColors(ds);
                ds.TranslateEnumValues("Status");
                anObject.DataSet = ds;
            }
            catch (System.Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Approved and Submitted rows get the secondary font colour. Rows with any other status
        /// keep their default row info.
        /// </summary>
        void SetRowColors(AlfaDataSet ds)
        {
            if (ds == null)
                return;
            var info = new AlfaDataSetRowInfo(Cntx.ModelSource.GuiScheme.SecondaryAppFontColor);
            for (int rx = ds.Count - 1; rx >= 0; rx--)
            {
                var status = ds.GetString(rx, "Status");
                switch(status)
                {
                    case "Approved":
                        ds[rx].RowInfo = info;
                        break;

                    case "Submitted":
                        ds[rx].RowInfo = info;
                        break;

                }
            }
        }
    }
}
