/*
 * Offers a year list on the object costs view; entering the view does nothing.
 */
using System;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class ObjectCostsViewHandler : AlfaExecutable
	{
		public ObjectCostsViewHandler() {}
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				DateTime start = DateTime.Today.AddYears(-10);
				// The data set has one integer Year column. A leading empty row comes first, then
				// twenty years starting ten years before today, which makes 21 rows. No row is
				// selected.
				aCtrl.DataSet = Cntx.CreateDataSet("", "");
				aCtrl.DataSet.AddColumn("Year", QuanoLix.AlfaValueType.Integer, false);
				aCtrl.DataSet.AddEmptyRow();
				for (int i = 0; i < 20; i++)
				{
					aCtrl.DataSet.AddEmptyRow().Values[0].Set(start.Year.ToString());
					start = start.AddYears(1);
				}
			}
			catch (System.Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}
