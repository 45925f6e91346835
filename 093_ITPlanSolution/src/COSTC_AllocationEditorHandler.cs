/*
 * Shows and saves a cost centre allocation scheme. OnGetScheme loads a fresh presentation data set
 * from CostCentreManager. OnExitView hands the edited data set of the Scheme control back to a new
 * manager for update.
 */
using System;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class COSTC_AllocationEditorHandler : AlfaExecutable
	{
		public COSTC_AllocationEditorHandler()
		{
		}
		
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}
		
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetScheme(IAlfaView aView, IAlfaControl aCtrl)
		{
			try {
				((AlfaControl)aCtrl).ClearData();
				CostCentreManager manager = new CostCentreManager(Cntx);
				AlfaDataSet ds = manager.CreateCCAllocationPresentationDataSet(aView.BaseReference);
				aCtrl.DataSet = ds;
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			try {
				// Returns without updating when the view was cancelled or when it has no Scheme
				// control or data set.
				if (!bRes)
					return;
				
				IAlfaControl ctrl = aView.FindControl("Scheme");
				if (ctrl == null)
					return;
				AlfaDataSet ds = ctrl.DataSet;
				if (ds == null)
					return;
				
				CostCentreManager manager = new CostCentreManager(Cntx);
				manager.UpdateCCAllocation(ds);
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
