/*
 * Supplies the year list for an annual investment-cost report view.
 */
using System;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution 
{
	// ====================================================
	// Report: Annual investment costs per SBB
	[AlfaClass("ViewHandler")]
	public class ICTO_InvestmentCostsReport : AlfaExecutable
	{
			public ICTO_InvestmentCostsReport()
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
				// With no stored Year the current year is written to the context first; a stored
				// year that is not a whole number makes int.Parse throw, which is reported on the
				// view.
				aCtrl.DataSet = ReportUtility.CreateYearsDataSet(Cntx, 20, int.Parse(year));
			}
			catch(Exception e) {
				aView.ErrorState.Set(e);
			}
		}
	}
	// ====================================================
}
