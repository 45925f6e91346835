/*
 * Supplies the child nodes of an explorer tree of vendor product categories, products and their
 * parts. At the root it lists top-level categories. Under a category it adds the sub-categories
 * from its ConsistsOf references, then the products filed under that category. Under a product it
 * adds the parts from its ConsistsOf references. Any exception is recorded on the explorer's error
 * state instead of being thrown.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using System;

namespace ITPlanSolution
{
	[AlfaClass("ExplorerHandler")]
	public class CALVINO_ExplorerHandler : AlfaExecutable
	{
		public CALVINO_ExplorerHandler()
		{
		}

		[AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
		public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				string categoryClass = "VendorProductCategory";
				// Level 0 is the root node, which has no category reference of its own.
				if (aNode.Level == 0)
				{
					string properties = "Name";
					string columns = ExplorerManager.AdjoinIconProperty(properties);
					AlfaSql sql = new AlfaSql(categoryClass, columns, properties);
					// Only categories without a parent category belong at the top level.
					sql.Where = "BelongsTo IS NULL";
					AlfaDataSet dataSet = base.Cntx.ExecuteQuery(sql);
					ExplorerManager.CreateNodes(aNode, dataSet, properties, true);
				}
				else
				{
					string className = base.Cntx.GetClassName(aNode.Reference.ClassId);
					if (className == categoryClass)
					{
						AlfaRefArray subCategories = base.Cntx.GetRefArrayValue(aNode.Reference, "ConsistsOf");
						// An empty reference array adds no category nodes, but products are still
						// queried below.
						if (subCategories.Count > 0)
						{
							string categoryProperties = "Name";
							AlfaDataSet categoryDataSet = ExplorerManager.GetDataSetWithIcon(base.Cntx, subCategories, categoryProperties, categoryProperties);
							ExplorerManager.CreateNodes(aNode, categoryDataSet, categoryProperties, true);
						}
						string productProperties = "Name,Version";
						string productColumns = ExplorerManager.AdjoinIconProperty(productProperties);
						AlfaSql productSql = new AlfaSql("VendorProduct", productColumns, productProperties);
						// Products are matched by this category's reference. Those with a
						// BelongsTo value are left out, so they show only as parts under their
						// owning product.
						productSql.Where = "(AND Category Contains '" + aNode.Reference?.ToString() + "' BelongsTo IS NULL)";
						// The product query is limited to the current user's mandates.
						productSql.Mandates = base.Cntx.UserMandateMask;
						AlfaDataSet productDataSet = base.Cntx.GetDataSet(productSql);
						ExplorerManager.CreateNodes(aNode, productDataSet, productProperties, true);
					}
					else if (className == "VendorProduct")
					{
						AlfaRefArray parts = base.Cntx.GetRefArrayValue(aNode.Reference, "ConsistsOf");
						if (parts.Count > 0)
						{
							string partProperties = "Name,Version";
							AlfaDataSet partDataSet = ExplorerManager.GetDataSetWithIcon(base.Cntx, parts, partProperties, partProperties);
							ExplorerManager.CreateNodes(aNode, partDataSet, partProperties, true);
						}
					}
				}
			}
			catch (Exception ex)
			{
				anExplorer.ErrorState.Set(ex, AppError.None);
			}
		}
	}
}
