/*
 * Variant of the root-process list for sub-processes. After the inherited handling, it also
 * disables New, Edit, Delete and Detach when the owning solution is under review, in addition to
 * the process's own status check done by the base.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SLNPROC_SubProcesses : SLNPRMD_RootProcesses
	{
		public SLNPROC_SubProcesses() {}

		#region PresentationObjectHandler

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData( AlfaPresentationDataSet anObject )
		{
			try
			{
				base.OnGetData(anObject);
				AlfaReference solModel = Cntx.GetRefValue(anObject.BaseReference, "Solution");
				// A process with no Solution skips this extra check and keeps whatever button
				// states the base handler set.
				if(!solModel.IsEmpty)
				{
					string strReviewStatus = "Under Review";
					string strObjectStatus = Cntx.GetStrValue(solModel, "Status", false);
				
					if(strObjectStatus == strReviewStatus)
					{
						AlfaButton btn = anObject.FindButtonByName("&New");
						if (btn != null) btn.Enabled = false;
						btn = anObject.FindButtonByName("Edit");
						if (btn != null) btn.Enabled = false;
						btn = anObject.FindButtonByName("Delete");
						if (btn != null) btn.Enabled = false;
						btn = anObject.FindButtonByName("Detach");
						if (btn != null) btn.Enabled = false;
					}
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
