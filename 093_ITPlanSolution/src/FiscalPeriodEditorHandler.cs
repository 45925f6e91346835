/*
 * Lets the user pick a fiscal period's date as one of the named steps of a time range. The range
 * comes from the StartDate and EndDate of the object whose reference string is stored in RMID.
 * TimeRangeCalculator splits that range according to Period. The control lists every step name and
 * selects the one computed from the stored Date. When bRes is true on exit, the chosen name is
 * turned back into a date and stored, and an empty or unmatched name raises an error.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// EditorHandler for the FiscalPeriod class
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class FiscalPeriodEditorHandler : AlfaExecutable
    {
        //<summary>FiscalPeriodEditorHandler constructor</summary>
        public FiscalPeriodEditorHandler()
        {
        }

        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public void OnEnterView(PrideRen.IAlfaView aView)
        {
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetFiscalDates(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            try
            {
                string period = Cntx.GetStrValue(aView.BaseReference, "Period");
                string rmId = Cntx.GetStrValue(aView.BaseReference, "RMID");
                DateTime date = Cntx.GetDateTimeValue(aView.BaseReference, "Date");

                // The same RMID lookup and calculator setup is repeated on exit, so the names
                // listed here are the ones parsed back there.
                AlfaReference psRef = new AlfaReference(rmId);
                DateTime startTimeRange = Cntx.GetDateTimeValue(psRef, "StartDate");
                DateTime endTimeRange = Cntx.GetDateTimeValue(psRef, "EndDate");

                AlfaDataSet ds = Cntx.CreateDataSet();
                ds.AddColumn("Date", AlfaValueType.String, false);

                TimeRangeCalculator trCalculator = new TimeRangeCalculator(startTimeRange, endTimeRange, period);

                int stepCount = trCalculator.GetStepCount();

                for (int stepIdx = 0; stepIdx < stepCount; stepIdx++)
                {
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Values[0].Set(trCalculator.GetStepName(stepIdx));
                }
                // Selection matches the step name computed from the stored Date against the listed
                // names.
                ds.Select(trCalculator.GetStepName(date), true);

                aCtrl.DataSet = ds;
            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public void OnExitView(PrideRen.IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            try
            {
                // The value read back comes from the cmbDate control. An empty value is rejected
                // before any calculation is done.
                string sDate = aView.GetControlValue("cmbDate");
                if(sDate == "")
                    throw new AlfaSolutionException($"{SolTr.Translate("You must define a date.")}");

                string period = Cntx.GetStrValue(aView.BaseReference, "Period");
                string rmId = Cntx.GetStrValue(aView.BaseReference, "RMID");

                AlfaReference psRef = new AlfaReference(rmId);
                DateTime startTimeRange = Cntx.GetDateTimeValue(psRef, "StartDate");
                DateTime endTimeRange = Cntx.GetDateTimeValue(psRef, "EndDate");

                TimeRangeCalculator trCalculator = new TimeRangeCalculator(startTimeRange, endTimeRange, period);
                
                DateTime date = trCalculator.GetStepDateFromName(sDate);
                // DateTime.MinValue is treated as "no step matched", so Date is left unchanged and
                // an error naming the rejected text is raised.
                if(date!= DateTime.MinValue)
                    Cntx.PutValue(aView.BaseReference, "Date", date);
                else
                    throw new AlfaSolutionException($"{SolTr.Translate("Invalid Date ")}" + sDate );
            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
