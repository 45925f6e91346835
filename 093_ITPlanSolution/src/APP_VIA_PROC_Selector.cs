/*
 * Extends the standard explorer tree so that a BusinessProcess node lists the applications
 * supporting it as child nodes. The base nodes are built first, and nothing is added if that
 * reported an error; an exception while adding is recorded on the explorer's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using ITPlanSolution;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class APP_VIA_PROC_Selector: StandardObjectSelector
	{

		public APP_VIA_PROC_Selector() { }

		[AlfaMethod("ViewHandler", "OnGetExplorerNodes")]
		public override void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			base.GetExplorerNodes(anExplorer, aNode);

			if (anExplorer.ErrorState.IsError)
				return;

			try
			{
				if (Cntx.GetClassName(aNode.Reference) == "BusinessProcess")
				{
					AlfaRefArray supApps = new AlfaRefArray(aNode.Reference);
					supApps = BusinessProcessManager.GetSupportingApplications(Cntx, supApps);
					
					if (supApps.Count == 0)
						return;

					AlfaDataSet dset = Cntx.GetDataSet(supApps, "Name,Version", "Name,Version");

					for (int i = 0; i < dset.Count; i++)
					{
						AlfaRefImage refImg = dset.GetRefImage(i, " ");
						IAlfaExplNode subNode = aNode.CreateNode(refImg, dset[i].Stereotype);
						// Application children are leaves and cannot be expanded further.
						subNode.CanHaveNodes = false;
					}
				}
			}
			catch (Exception ex)
			{
				anExplorer.ErrorState.Set(ex, AppError.Error);
			}
		}

		
	}
}
