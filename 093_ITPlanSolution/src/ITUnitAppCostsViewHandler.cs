/*
 * Sets up the unit application costs view around the current year. It seeds StartPoint on entry
 * and offers a year list centred on today.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class ITUnitAppCostsViewHandler : Currency_ViewHandler
	{
		public ITUnitAppCostsViewHandler() {}
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				// StartPoint is stored as the year's text, which matches the strings in the year
				// list.
				Cntx.PutValue(aView.ContextReference, "StartPoint", DateTime.Today.Year.ToString());
			}
			catch (System.Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
  
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				aCtrl.DataSet = Cntx.CreateDataSet("Year", "");
				int year;
				// Twenty years are listed, starting ten years back. With current year Y, the rows
				// hold Y-10 through Y+9, so index 10 is Y and it is selected.
				year = DateTime.Today.AddYears(-10).Year;
				for (int i = 0; i < 20; i++)
				{
					aCtrl.DataSet.AddEmptyRow().Values[0].Set(year.ToString());
					year++;
				}
				aCtrl.DataSet.Select(10, true);
			}
			catch (System.Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}
