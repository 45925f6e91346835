/*
 * Supplies a year list for a control. The list holds an empty first row, then twenty years
 * rendered with the invariant culture. The year stored in the view context is preselected when it
 * matches one of them.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for BOCLNDR_ViewHandler.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class BOCLNDR_ViewHandler : AlfaExecutable
	{
		public BOCLNDR_ViewHandler()
		{
		}

		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string year = Cntx.GetStrValue(aView.ContextReference, "Year");
				AlfaDataSet ds = Cntx.CreateDataSet();
				ds.AddColumn("Year", AlfaValueType.String, false);
				ds.AddEmptyRow();
				// The upper bound is exclusive. If the current year is Y, the rows run from Y-10
				// to Y+9.
				for (int i=DateTime.Today.Year-10; i<DateTime.Today.Year+10; i++)
				{
					string aYear = i.ToString(System.Globalization.CultureInfo.InvariantCulture);
					ds.AddEmptyRow();
					ds[ds.Count-1][0].Set(aYear);
					if (year == aYear)
						ds.Select(ds.Count-1, true);
				}
                aCtrl.DataSet = ds;
			}
			catch (Exception e)	
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

    }
}
