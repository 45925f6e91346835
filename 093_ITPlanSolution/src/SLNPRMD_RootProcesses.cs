/*
 * Handles the list of top-level solution processes, routing creation and deletion through the plan
 * manager and locking editing while the record is under review. OnGetData loads the manager and
 * the base data, then disables the New, Delete, Edit and Detach buttons when Status is "Under
 * Review". Creation and deletion rely on the manager having been loaded there.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SLNPRMD_RootProcesses : ObjectRelationDataSet
	{
		/// <summary>
		/// Taken from the presentation globals on the first OnGetData; the create and delete
		/// handlers use it without checking.
		/// </summary>
		protected BusinessProcessPlanManager manager = null;

		public SLNPRMD_RootProcesses() {}

		#region PresentationObjectHandler

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData( AlfaPresentationDataSet anObject )
		{
			try
			{
				if(manager == null) manager = BusinessProcessPlanManager.GetFromGlobals(Cntx, anObject.Globals);

				base.OnGetData(anObject);
				
				string strReviewStatus = "Under Review";
				string strObjectStatus = Cntx.GetStrValue(anObject.BaseReference, "Status", false);

				if(strObjectStatus == strReviewStatus)
				{
					AlfaButton btn = anObject.FindButtonByName("&New");
					if (btn != null) btn.Enabled = false;
					btn = anObject.FindButtonByName("Delete");
					if (btn != null) btn.Enabled = false;
					btn = anObject.FindButtonByName("Edit");
					if (btn != null) btn.Enabled = false;
					btn = anObject.FindButtonByName("Detach");
					if (btn != null) btn.Enabled = false;
				}
			}
			catch ( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				// The base handler creates the instance first. The manager then builds the
				// solution-process data for the new reference under the base object.
				base.OnCreateInstance(anObject, anInfo);
				manager.CreateSolutionProcess(anObject.BaseReference, anInfo.Reference);
			}
			catch ( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				switch(anInfo.Name)
				{
					// Delete and DeleteSubTree differ only in the flag passed to the manager;
					// every other action goes to the base handler.
					case "Delete":
						manager.DeleteSolutionProcess(anInfo.Reference, false);
						break;
					case "DeleteSubTree":
						manager.DeleteSolutionProcess(anInfo.Reference, true);
						break;
					default:
						base.OnExecuteAction(anObject, anInfo);
					break;
				}
			}
			catch ( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		#endregion
	}
}
