/*
 * Supplies a year drop-down for a report, built by ReportUtility around the context's Year value.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ICTO_ConnectionCountReport : AlfaExecutable
    {
        public ICTO_ConnectionCountReport()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string crtYear = Cntx.GetStrValue(aView.ContextReference, "Year");
                // When no year is stored, the current year is written back to the context so later
                // reads see the same default. A non-numeric stored year makes int.Parse throw, and
                // the error is shown in the view.
                if (crtYear == "")
                {
                    crtYear = DateTime.Today.Year.ToString();
                    Cntx.PutValue(aView.ContextReference, "Year", crtYear);
                }
                aCtrl.DataSet = ReportUtility.CreateYearsDataSet(this.Cntx, 20, int.Parse(crtYear));
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

    }
}
