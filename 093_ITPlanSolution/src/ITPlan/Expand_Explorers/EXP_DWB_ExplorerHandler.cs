/*
 * When an explorer expands a node whose class is "Application", this handler adds child nodes for
 * the application's variants and then for its visible local components. Before anything else, each
 * call replaces the model source's ExpandManager with a new instance. Nodes of any other class get
 * no children from this handler. Exceptions are not rethrown; they are recorded on the explorer's
 * error state at Info level, so a failed expand leaves the node with whatever children were
 * created before the failure.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen;
using ITPlanSolution;
using ITPlanSolution.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace ITPlan.Expand_Explorers
{

	[AlfaClassAttribute("ExplorerHandler")]
	public class EXP_DWB_ExplorerHandler : AlfaExecutable
	{
		/// <summary>Default constructor.</summary>
		public EXP_DWB_ExplorerHandler()
		{
		}

		[AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
		/// <summary>Manage Expand of the nodes of a folder for the explorer of Tool</summary>
		/// <param name="anExplorer">The Explorer that contains the node.</param>
		/// <param name="aNode">The folder node for Expand </param>
		public void GetExplorerSubNodes(PrideRen.IAlfaExplorer anExplorer, PrideRen.IAlfaExplNode aNode)
		{
			try
			{
				this.Cntx.ModelSource.ExpandManager = new ExpandManager(this.Cntx.ModelSource);
				if (this.Cntx.GetClassName(aNode.Reference) == "Application")
				{
					// A node whose reference no longer resolves to an instance is left without
					// children.
					if (this.Cntx.GetInstance(aNode.Reference) == null)
					{ return; }
					#region Verificar si está asociado a la herramienta una Variante
					AlfaRefArray references = ApplicationManager.GetVariants(this.Cntx, aNode.Reference);
					if (references.Count > 0)
					{
						string appPicProp = ExplorerManager.GetImageProperties(this.Cntx, anExplorer, "Application");
						string properties = ExplorerManager.AdjoinIconProperty(appPicProp);

						AlfaDataSet objects = this.Cntx.GetDataSet(references, properties, appPicProp);
						// Variant nodes are built in one call by ExplorerManager.CreateNodes,
						// using the image properties configured for "Application".
						ExplorerManager.CreateNodes(aNode, objects, appPicProp, true);
					}
					#endregion
					#region Verificar si tiene subcomponentes la herramienta
					references = ApplicationManager.GetLocalComponents(this.Cntx, aNode.Reference);
					if (references.Count > 0)
					{
						string localPicProp = ExplorerManager.GetImageProperties(this.Cntx, anExplorer, "LocalComponent");
						string properties = ExplorerManager.AdjoinIconProperty(localPicProp);

						// "Visible" is requested as an extra column so each component row can be
						// filtered below; hidden components get no node.
						AlfaDataSet objects = this.Cntx.GetDataSet(references, properties + ",Visible", localPicProp);
						AlfaIntArray picPropColIdx = objects.GetColIndexes(localPicProp);
						int iconIdx = ExplorerManager.GetIconColIndex(objects);

						for (int i = 0; i < objects.Count; i++)
						{
							if (objects.GetBool(i, "Visible"))
							{
								// The node caption is the component's image, built from the
								// picture property columns joined with a space.
								var picture = objects[i].GetRefImage(picPropColIdx, " ", true);
								var node = aNode.CreateNode(picture, objects[i].Stereotype);
								// Component nodes are marked expandable so the explorer can
								// request their own sub-nodes later.
								node.CanHaveNodes = true;
								// An index of -1 means the data set has no icon column, and the
								// node keeps its default picture.
								if (iconIdx != -1) { node.Picture = objects[i].GetString(iconIdx, false); }
							}
						}
					}
					#endregion
				}
			}
			catch (System.Exception exception)
			{
				anExplorer.ErrorState.Set(exception, QuanoLix.AppError.Info);
			}
		}
	}
}
