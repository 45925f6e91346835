/*
 * Shows and saves a project's bucket allocations through a ProjectCostManager created on entry.
 * Each control data request clears the control and builds a fresh data set ordered and named by
 * Name from the base reference; on confirmed exit the Allocation control's data set is passed back
 * to the manager, and a missing control or data set ends the save silently.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class PRJ_BucketsAllocationEditorHandler : AlfaExecutable
	{
		private ProjectCostManager manager = null;

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView) 
		{
			try 
			{
				manager = new ProjectCostManager(Cntx);
			}
			catch(Exception e) 
			{
				aView.ErrorState.Set(e, AppError.None);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetAllocation (IAlfaView aView, IAlfaControl aCtrl) 
		{
			try 
			{
				((AlfaControl) aCtrl).ClearData();
				AlfaDataSet ds = manager.CreateBucketsAllocationDataSet(aView.BaseReference, "Name", "Name");
				aCtrl.DataSet = ds;
			} 
			catch(Exception e) 
			{
				aView.ErrorState.Set(e, AppError.None);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView (IAlfaView aView, bool bRes) 
		{
			try 
			{
				if (!bRes)
					return;
				IAlfaControl ctrlAllocation = aView.FindControl("Allocation");
				if (ctrlAllocation == null)
					return;
				AlfaDataSet dsAllocation = ctrlAllocation.DataSet;
				if (dsAllocation == null)
					return;
				manager.UpdateBucketAllocation(dsAllocation);
			} 
			catch(Exception e) 
			{
				aView.ErrorState.Set(e, AppError.None);
			}
		}
	}
}
