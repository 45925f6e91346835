/*
 * Sets defaults for a support view and fills its year list, keeping the chosen year as a string in
 * the view context.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ORG_ProcessAutomationViewHandler : AlfaExecutable
    {
        public ORG_ProcessAutomationViewHandler()
        {
        }

		#region Handlers

		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				string supportType = Cntx.GetStrValue(aView.ContextReference, "SupportType");
				if (supportType == "")
				{
					// An empty SupportType gets this fixed default when the view is entered.
					Cntx.PutValue(aView.ContextReference, "SupportType", "Potentially Fulfilled Business Service Requests");
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string year = Cntx.GetStrValue(aView.ContextReference, "Year");
				if (year == "")
				{
					year = DateTime.Today.Year.ToString();
					Cntx.PutValue(aView.ContextReference, "Year", year);
				}

				// A stored year that is not an integer makes int.Parse throw, which ends in the
				// view's error state.
				aCtrl.DataSet = ReportUtility.CreateYearsDataSet(Cntx, 20, int.Parse(year));
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		#endregion
	}
}
