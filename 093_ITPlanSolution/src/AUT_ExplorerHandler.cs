/*
 * Runs the base group explorer handler, then walks all nodes below the expanded node and gives any
 * node with blank text the NAME value of its referenced object. The cast requires the explorer to
 * pass a PrideRen.AlfaExplNode. Any exception, including a failed cast, is recorded in the error
 * state.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;

namespace ITPlanSolution
{
	[AlfaClassAttribute("ExplorerHandler")]
	public class AUT_ExplorerHandler : GenericGroupExplorerHandler
	{
		public AUT_ExplorerHandler() : base()
		{
		}

			[AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
			public override void  GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
			{
				try
				{
					base.GetExplorerSubNodes(anExplorer, aNode);
					PrideRen.AlfaExplNode node = (PrideRen.AlfaExplNode)aNode;
					AlfaExplNodeArray anExplNodArray = new AlfaExplNodeArray();
					node.GetAllChildNodes(anExplNodArray);
					foreach (PrideRen.AlfaExplNode innerAlfaExplNode in anExplNodArray)
					{
						if (String.IsNullOrWhiteSpace(innerAlfaExplNode.Text))
						{
							innerAlfaExplNode.Text = Cntx.GetStrValue(innerAlfaExplNode.Reference, "NAME");
						}
					}

				}
				catch (Exception anException)
				{
					anExplorer.ErrorState.Set(anException, AppError.Error);
				}

			}
		}
}
