/*
 * Fills two controls of a version-count report: a year list, which defaults the stored year to the
 * current one, and a list of ICT object classes with the stored type preselected.
 */
using System;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution 
{
	// ====================================================
	// Report: Version count report
	[AlfaClass("ViewHandler")]
	public class ICTO_VersionCountReport : AlfaExecutable
	{
		// ----------------------------------
		public ICTO_VersionCountReport()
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
				// A non-numeric stored year makes int.Parse throw; the error is set on the view.
				aCtrl.DataSet = ReportUtility.CreateYearsDataSet(Cntx, 20, int.Parse(year));
			}
			catch(Exception e) {
				aView.ErrorState.Set(e);
			}
		}
		// -----------------------------------------------------------
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetObjectTypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try {
				// The choices come from ICTObjectManager.ICTObjectClasses; the stored ObjectType
				// is selected even when it is empty.
				AlfaDataSet ds = Cntx.CreateStringDataSet(ICTObjectManager.ICTObjectClasses, false, false, false);
				string objType = Cntx.GetStrValue(aView.ContextReference, "ObjectType");
				ds.Select(objType);
				aCtrl.DataSet = ds;
			}
			catch(Exception e) {
				aView.ErrorState.Set(e);
			}
		}
	}
	// ====================================================
}
