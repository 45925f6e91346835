/*
 * Supplies the year list for an annual services-count report view.
 */
using System;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution 
{
	// ====================================================
	// Report: Annual services count by year
	[AlfaClass("ViewHandler")]
	public class ICTO_ServicesCountReport : AlfaExecutable
	{
		public ICTO_ServicesCountReport()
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
