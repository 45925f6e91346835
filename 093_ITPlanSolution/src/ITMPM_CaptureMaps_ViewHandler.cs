/*
 * Fills the master plan selector in the map capture view and always keeps ITMasterPlan pointing at
 * an existing plan.
 */
using System;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class ITMPM_CaptureMaps_ViewHandler : ARTIFACT_CaptureObjects_ViewHandler
	{
		public ITMPM_CaptureMaps_ViewHandler() {}
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void GetMasterPlans(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaSql ITSql = new AlfaSql("ITMasterPlan", "Name", "Name");
				AlfaDataSet ds = Cntx.GetDataSet(ITSql);
				// With no plans, the stored value is cleared and the control gets no data set.
				if (ds.Count == 0)
				{
					Cntx.ClearValue(aView.ContextReference, "ITMasterPlan");
					return;
				}
				AlfaReference mapRef = Cntx.GetRefValue(aView.ContextReference, "ITMasterPlan");
				// Unlike the map view's list, there is no blank row. A missing or unknown stored
				// plan is replaced by the first plan by name, which is selected and stored.
				if (!ds.GetRowsReferences().Contains(mapRef))
				{
					ds.Select(0, true);
					Cntx.PutValue(aView.ContextReference, "ITMasterPlan", ds[0].Reference);
				}
				else
				{
					ds.Select(mapRef, true);
				}
				aCtrl.DataSet = ds;
			}
			catch (System.Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}
