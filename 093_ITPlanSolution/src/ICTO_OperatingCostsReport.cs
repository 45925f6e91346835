/*
 * Supplies the year list for an annual operating-cost report; currency and date range handling
 * come from the base view handler.
 */
using System;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution 
{
	// ====================================================
	// Report: Annual operating costs per delliver SBB
	[AlfaClass("ViewHandler")]
	public class ICTO_OperatingCostsReport : DateRangeCurrencyViewHandler
	{
		// ----------------------------------
		public ICTO_OperatingCostsReport()
		{
		}
		// ----------------------------------
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
		{
			try {
				string year = Cntx.GetStrValue(aView.ContextReference, "Year");
				if(year == "") {
					year = DateTime.Today.Year.ToString();
					Cntx.PutValue(aView.ContextReference, "Year", year);
				}
				// A missing Year defaults to the current year and is stored; a non-numeric stored
				// year makes int.Parse throw, which is reported on the view.
				aCtrl.DataSet = ReportUtility.CreateYearsDataSet(Cntx, 20, int.Parse(year));
			}
			catch(Exception e) {
				aView.ErrorState.Set(e);
			}
		}
	}
	// ====================================================
}
