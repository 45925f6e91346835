/*
 * Drives the dialog that splits a skill or resource request into smaller periods. OnEnterView
 * caches the request's start and end dates and the translated labels in fields. The two
 * control-data handlers use those cached dates to offer only the period and step choices that fit
 * inside the request's span, and write the first choice back into the view as its default. On a
 * confirmed exit, the chosen dates and the period/step pair are checked against each other and
 * against the cached start. The split itself is then handed to ProjectManager.SplitRequest for the
 * first referenced object.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
    public class PRJ_SplitRequest_EditorHandler : AlfaExecutable
	{
		/// <summary>
		/// Request dates captured on entering; if either is DateTime.MinValue, both list handlers
		/// build nothing. OnExitView reaches these through this., because its locals share the
		/// names.
		/// </summary>
		private DateTime objStart = DateTime.MinValue;
        private DateTime objEnd = DateTime.MinValue;

		/// <summary>
		/// Translated labels computed once on entering and reused by both list handlers.
		/// </summary>
		private string trWeek = "";
		private string trMonth = "";
        private string trQuarter = "";
        private string trYear = "";

        public PRJ_SplitRequest_EditorHandler()
		{}

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                objStart = Cntx.GetDateTimeValue(aView.BaseReference, "StartDate");
                objEnd = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");

                trWeek = SolTr.Translate("Week");
                trMonth = SolTr.Translate("Month");
                trQuarter = SolTr.Translate("Quarter");
                trYear = SolTr.Translate("Year");
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetSplitPeriod(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Without both dates no list is built, and the control keeps whatever data it
                // already had.
                if (objStart == DateTime.MinValue || objEnd == DateTime.MinValue)
                    return;

                AlfaDataSet aDS = Cntx.CreateDataSet();
                aDS.AddColumn("Name", AlfaValueType.String, false);
                // Row 0 is left blank, giving an empty first choice; that blank row is the one
                // selected and written to SplitPeriod below.
                aDS.AddEmptyRow();
                // Each option appears only when the span strictly exceeds it. For example, with
                // start 1 Jan and end 15 Mar, one month on is 1 Feb, which is before the end, so
                // Month is added. Three months on is 1 Apr, which is not before the end, so
                // Quarter and Year are left out.
                if (objStart.AddMonths(1) < objEnd)
                {
                    aDS.AddEmptyRow();
                    // The first argument is the fixed key that OnExitView's checks compare
                    // against; the second is the translated label.
                    AlfaStrValue value = new AlfaStrValue("Month", trMonth);
                    aDS[aDS.Count - 1][0].Set(value);
                }
                if (objStart.AddMonths(3) < objEnd)
                {
                    aDS.AddEmptyRow();
                    AlfaStrValue value = new AlfaStrValue("Quarter", trQuarter);
                    aDS[aDS.Count - 1][0].Set(value);
                }
                if (objStart.AddYears(1) < objEnd)
                {
                    aDS.AddEmptyRow();
                    AlfaStrValue value = new AlfaStrValue("Year", trYear);
                    aDS[aDS.Count - 1][0].Set(value);
                }
                // The chosen row is the first one only because of the order rows are added in.
                aDS.Select(0, true);  // First one in the list will be selected
                
                Cntx.PutValue(aView.BaseReference, "SplitPeriod", aDS.GetString(0, "Name", false));
                aCtrl.DataSet = aDS;  // Update the control
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetSplitStep(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (objStart == DateTime.MinValue || objEnd == DateTime.MinValue)
                    return;

                AlfaDataSet aDS = Cntx.CreateDataSet();
                aDS.AddColumn("Name", AlfaValueType.String, false);
                // Unlike the period list, Week is always row 0, so SplitStep defaults to Week.
                // Month and Quarter use the same span tests as the period list, and there is no
                // Year step.
                aDS.AddEmptyRow();
                AlfaStrValue value = new AlfaStrValue("Week", trWeek);
                aDS[aDS.Count - 1][0].Set(value);
                if (objStart.AddMonths(1) < objEnd)
                {
                    aDS.AddEmptyRow();
                    value = new AlfaStrValue("Month", trMonth);
                    aDS[aDS.Count - 1][0].Set(value);
                }
                if (objStart.AddMonths(3) < objEnd)
                {
                    aDS.AddEmptyRow();
                    value = new AlfaStrValue("Quarter", trQuarter);
                    aDS[aDS.Count - 1][0].Set(value);
                }
                aDS.Select(0, true);  // First one in the list will be selected
                
                Cntx.PutValue(aView.BaseReference, "SplitStep", aDS.GetString(0, "Name", false));
                aCtrl.DataSet = aDS;  // Update the control
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                if (!bRes)
                    return;
                
                AlfaRefArray objArray = Cntx.GetRefArrayValue(aView.BaseReference, "Objects");
                // Only objArray[0] is split, even when more objects are referenced.
                if (objArray.Count == 0)
                    throw new AlfaSolutionException(SolTr.Translate("No object has been found for the split action."));

                string step = Cntx.GetStrValue(aView.BaseReference, "SplitStep");
                string period = Cntx.GetStrValue(aView.BaseReference, "SplitPeriod");
                DateTime objStart = Cntx.GetDateTimeValue(aView.BaseReference, "StartDate");
                DateTime objEnd = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");
                // The end date is optional: MinValue skips the order check, while a set end must
                // fall strictly after the start.
                if (objEnd != DateTime.MinValue && objEnd <= objStart)
                    throw new AlfaSolutionException(SolTr.Translate("The end date must be greater than the start date."));
                // this.objStart is the request start cached on entering, so a split cannot begin
                // before the request does.
                if (objStart < this.objStart)
                    throw new AlfaSolutionException(SolTr.Translate("The start date of the split period must be greater than or equal to the start date of the skill request/resource request."));

                string msg = SolTr.Translate("The increments defined for the split period must be smaller than the split period.");
                // Allowed pairs are a Month period with a Week step and a Quarter period with a
                // Week or Month step. A Year or blank period accepts any step.
                if (!String.IsNullOrEmpty(period))
                {
                    switch (period)
                    {
                        case "Month":
                            if (!step.Equals("Week"))
                                throw new AlfaSolutionException(msg);
                            break;
                        case "Quarter":
                            if (!step.Equals("Week") && !step.Equals("Month"))
                                throw new AlfaSolutionException(msg);
                            break;
                        default:
                            break;
                    }
                }

                // The possibly unset end date and the raw period and step keys are passed on
                // unchanged.
                ProjectManager.SplitRequest(Cntx, objArray[0], objStart, objEnd, period, step);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
