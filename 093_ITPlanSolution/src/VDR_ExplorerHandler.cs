/*
 * Shows vendors and their products. The root lists all vendors visible under the user's mandate
 * mask, a vendor lists its top-level products, and a product lists the products that belong to it.
 * Product nodes are captioned with Name and Version and built through ExplorerManager.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("ExplorerHandler")]
	public class VDR_ExplorerHandler : AlfaExecutable
	{
		#region Public Methods

		[AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
		public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
				string propList;
				string actProp;
				string vendorClass = "Vendor";
                if (aNode.Level == 0)
                {
					propList = "Name";
					actProp = ExplorerManager.AdjoinIconProperty(propList);

					AlfaSql sql = new AlfaSql(vendorClass, actProp, propList);
					sql.Mandates = Cntx.UserMandateMask;

					AlfaDataSet dSet = Cntx.ExecuteQuery(sql);

					ExplorerManager.CreateNodes(aNode, dSet, propList);
					return;
                }

				string className = Cntx.GetClassName(aNode.Reference.ClassId);

				if (className == vendorClass)
				{
					propList = "Name,Version";
					actProp = ExplorerManager.AdjoinIconProperty(propList);

					AlfaSql sql = new AlfaSql("VendorProduct", actProp, propList);

					// Top-level products: Vendor contains the vendor's reference and BelongsTo is
					// empty, so sub-products appear only under their parent product.
					sql.Where = "(AND Vendor CONTAINS '" + aNode.Reference + "' BelongsTo IS NULL)";
					AlfaDataSet dSet = Cntx.ExecuteQuery(sql);

					ExplorerManager.CreateNodes(aNode, dSet, propList);
				}
				else if (className == "VendorProduct")
				{

					propList = "Name,Version";
					actProp = ExplorerManager.AdjoinIconProperty(propList);

					AlfaSql sql = new AlfaSql("VendorProduct", actProp, propList);
					// Expanding a product lists products whose BelongsTo contains it, so the
					// hierarchy can go to any depth.
					sql.Where = "BelongsTo CONTAINS '" + aNode.Reference + "'";

					AlfaDataSet  dSet = Cntx.ExecuteQuery(sql);
					ExplorerManager.CreateNodes(aNode, dSet, propList);
				}
			}
			catch (Exception ex)
			{
				anExplorer.ErrorState.Set(ex, AppError.Error);
			}
		}
        #endregion //Public Methods

    }
}
