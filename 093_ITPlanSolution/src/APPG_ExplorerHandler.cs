/*
 * Extends the group explorer handler so that an expanded Application node, after the base class
 * has added its own children, also gets nodes for its variants and its local components. Variant
 * nodes are built through ExplorerManager.CreateNodes using the image properties configured for
 * "Application". Local component nodes are built row by row so that rows whose Visible flag is
 * false can be skipped. Any exception is recorded in the explorer's error state instead of
 * escaping.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;


namespace ITPlanSolution
{
	[AlfaClassAttribute("ExplorerHandler")]
	public class APPG_ExplorerHandler : GenericGroupExplorerHandler
	{
		public APPG_ExplorerHandler() : base()
		{
		}

		[AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
		public override void  GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				// The base handler's nodes are created first, so the variant and component nodes
				// are appended after them under the same parent.
				base.GetExplorerSubNodes(anExplorer, aNode);


				string className = this.Cntx.GetClassName(aNode.Reference);
				if (className == "Application")
				{
					// If the referenced instance cannot be loaded, no extra nodes are added.
					if(Cntx.GetInstance(aNode.Reference) == null) return;

					AlfaRefArray variants = ApplicationManager.GetVariants(this.Cntx, aNode.Reference);
					if (variants.Count > 0)
					{
						string subNodeImageProps = ExplorerManager.GetImageProperties(this.Cntx, anExplorer, "Application");
						string subNodeSortProps = ExplorerManager.AdjoinIconProperty(subNodeImageProps);
						AlfaDataSet anAlfaDataset = this.Cntx.GetDataSet(variants, subNodeSortProps, subNodeImageProps);
						ExplorerManager.CreateNodes(aNode, anAlfaDataset, subNodeImageProps, true);

					}
					AlfaRefArray components = ApplicationManager.GetLocalComponents(this.Cntx, aNode.Reference);
					if (components.Count > 0)
					{
						string subNodeImageProps = ExplorerManager.GetImageProperties(this.Cntx, anExplorer, "LocalComponent");
						string subNodeSortProps = ExplorerManager.AdjoinIconProperty(subNodeImageProps);
						// Visible is appended to the property list passed to GetDataSet so that
						// the loop below can read it with GetBool.
						AlfaDataSet anAlfaDataset = this.Cntx.GetDataSet(components, subNodeSortProps+",Visible", subNodeImageProps);

						AlfaIntArray imageIndexes = anAlfaDataset.GetColIndexes(subNodeImageProps);
						int indexIcon = ExplorerManager.GetIconColIndex(anAlfaDataset);
						for (int i = 0; i < anAlfaDataset.Count; i++)
						{
							// Only components flagged Visible become nodes. Each one is made
							// expandable and, when the dataset has an icon column (index not -1),
							// takes its picture from that column.
							if (anAlfaDataset.GetBool(i, "Visible"))
							{
								AlfaRefImage nodeRefImage = anAlfaDataset[i].GetRefImage(imageIndexes, " ", true);
								IAlfaExplNode subNode = aNode.CreateNode(nodeRefImage, anAlfaDataset[i].Stereotype);
								subNode.CanHaveNodes = true;
								if (indexIcon != -1)
								{
									subNode.Picture = anAlfaDataset[i].GetString(indexIcon, false);
								}
							}

						}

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
