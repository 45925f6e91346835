namespace ITPlanSolution
{
	using System;
	using QuanoLix;
	using AlfaCore;
	using PrideRen;

	[AlfaClass("ExplorerHandler")]
	public class DALDETIX_ExplorerHandler : GenericExplorerHandler_Ex
	{
		public DALDETIX_ExplorerHandler()
		{
		}

		[AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
		public override void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				base.GetExplorerNodes(anExplorer, aNode);
				if (base.Cntx.GetClassName(aNode.Reference) == "ValueStream")
				{
					// The base handler has already built the child nodes, so they are reordered
					// here.
					AlfaExplNode node = aNode as AlfaExplNode;
					if (node.HasSubNodes)
					{
						ValueStream stream = new ValueStream(base.Cntx, aNode.Reference);
						AlfaExplNodeArray array = new AlfaExplNodeArray();
						array.Add(node.Nodes);
						// The stream rearranges the existing sub-nodes into its step order.
						array = stream.CreateStepSequence(array);
						// The sequenced array is written back into the node's sub-node list from
						// index 0.
						node.Nodes.SetRange(0, array);
					}
				}
			}
			catch (Exception exception)
			{
				anExplorer.ErrorState.Set(exception, AppError.None);
			}
		}
	}
}
