/*
 * After the base group handler adds its nodes, an expanded ApplicationGroup node also gets one
 * node for each object in its Plans relation. These nodes are labelled and sorted by Name, with
 * rights applied. Nothing extra is added when Plans is empty, and exceptions go to the explorer's
 * error state.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;


namespace ITPlanSolution
{
	[AlfaClassAttribute("ExplorerHandler")]
	public class AppGroupExplorerHandler : GenericGroupExplorerHandler
	{
		public AppGroupExplorerHandler() : base()
		{
		}

		[AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
		public override void  GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{


			try
			{
				base.GetExplorerSubNodes(anExplorer, aNode);


				string className = this.Cntx.GetClassName(aNode.Reference);
				if (className == "ApplicationGroup")
				{
					AlfaRefArray plansRefs = this.Cntx.GetRefArrayValue(aNode.Reference, "Plans");
					if (plansRefs.Count == 0)
						return;

					string showProps = "Name";
					string sortProps = ExplorerManager.AdjoinIconProperty(showProps);
					AlfaDataSet anAlfaDataset = this.Cntx.GetDataSet(plansRefs, sortProps, showProps);
					anAlfaDataset.ApplyRights();
					ExplorerManager.CreateNodes(aNode, anAlfaDataset, showProps, true);

				}
			}

			catch (Exception anException)
			{
				anExplorer.ErrorState.Set(anException, AppError.Error);
			}

		}
	}


}
