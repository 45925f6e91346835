/*
 * Builds a category tree for the class whose name is given in the explorer's Parameters string.
 * The root lists categories that have no BelongsTo. A category node expands into its ConsistsOf
 * subcategories and then into the business functions returned by BusinessFunctionManager. A
 * BusinessFunction node expands into its Operation objects as leaves. Exceptions are stored in the
 * explorer's error state.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;

namespace ITPlanSolution
{
	[AlfaClassAttribute("ExplorerHandler")]
	public class BFN_ExplorerHandler : AlfaExecutable
	{
		public BFN_ExplorerHandler() : base()
		{
		}

		[AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
		public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				string strucClass = anExplorer.Parameters;
				if (aNode.Level == 0)
				{
					string sortProps = "Name";
					string imageProps = ExplorerManager.AdjoinIconProperty(Cntx, strucClass, sortProps);
					AlfaSql query = new AlfaSql(strucClass, imageProps, sortProps);
					query.Where = "BelongsTo IS NULL";
					query.Mandates = Cntx.UserMandateMask;
					AlfaDataSet ds = Cntx.ExecuteQuery(query);
					if (ds == null) return;
					ExplorerManager.CreateNodes(aNode, ds, sortProps, true);
				}
				else
				{
					string className = Cntx.GetClassName(aNode.Reference.ClassId);
					// Category nodes are recognised by comparing the node's class name with the
					// Parameters string, so the two must match exactly.
					if (className == strucClass)
					{
						AlfaRefArray subCategoryes = Cntx.GetRefArrayValue(aNode.Reference, "ConsistsOf");
						if (subCategoryes.Count > 0)
						{
							string imageProps = "Name";
							AlfaDataSet ds = ExplorerManager.GetDataSetWithIcon(Cntx, subCategoryes, imageProps, imageProps);
							// A null dataset ends the method, which also skips the
							// business-function step below.
							if (ds == null) return;
							ExplorerManager.CreateNodes(aNode, ds, imageProps, true);
						}
						// Business functions are added after the subcategories, labelled by the
						// image properties configured for "BusinessFunction".
						subCategoryes = BusinessFunctionManager.GetBusinessFunctionsFromCategory(Cntx, aNode.Reference);
						if (subCategoryes.Count > 0)
						{
							string imageProps = ExplorerManager.GetImageProperties(Cntx, anExplorer, "BusinessFunction");
							AlfaDataSet ds = ExplorerManager.GetDataSetWithIcon(Cntx, subCategoryes, imageProps, imageProps);
							if (ds == null) return;
							ExplorerManager.CreateNodes(aNode, ds, imageProps, true);
						}
					}
					else if (className == "BusinessFunction")
					{
						string imageProps = ExplorerManager.GetImageProperties(Cntx, anExplorer, "Operation");
						AlfaSql query = new AlfaSql("Operation", imageProps, imageProps);
						// Operations are found through their BusinessFunction relation containing
						// the expanded node, and each one becomes a leaf node.
						query.Where = "BusinessFunction Contains '" + aNode.Reference + "'";
						AlfaDataSet ds = Cntx.GetDataSet(query);
						for (int i = 0; i < ds.Count; i++)
						{
							IAlfaExplNode subNode = aNode.CreateNode(ds.GetRefImage(i, " "), ds[i].Stereotype);
							subNode.CanHaveNodes = false;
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
