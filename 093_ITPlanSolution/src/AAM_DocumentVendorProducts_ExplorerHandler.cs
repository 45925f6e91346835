using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;

namespace ITPlanSolution
{
	[AlfaClassAttribute("ExplorerHandler")]
	public class AAM_DocumentVendorProducts_ExplorerHandler : DocumentObjects_ExplorerHandler
	{
		public AAM_DocumentVendorProducts_ExplorerHandler() : base()
		{
		}

		/// <summary>
		/// Заполняет верхний уровень перечнем элементов Оцениваемая продукция,
		/// для которой пользователь является ответственным, и группы пользователей,
		/// в которых пользователь является участником;
		/// Заполняет последующие уровни подэлементами Оцениваемая продукция,
		/// группы пользователей, пользователями групп;
		/// Если пользователь не имеет права на редактирование перечня, то элементы второго  уровня лишаются возможности создания подэлементов; 
		/// Если пользователь не имеет права на просмотр объекта нижних уровней, то он не появляется в списке;
		/// </summary>
		[AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
		public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				// Image and sort properties are computed once for every level, because both the
				// top-level query and the BelongsTo query use them.
				string imgProps = ExplorerManager.GetImageProperties(Cntx, anExplorer, "VendorProduct");
				string sortProps = ExplorerManager.AdjoinIconProperty(imgProps);
				if (aNode.Level == 0)
				{
					AlfaReference userRef = AlfaReference.Empty;
					if (Cntx.RightsManager != null) userRef = Cntx.RightsManager.PersonRef;
					
					AlfaSql sql;
					if (userRef.IsEmpty)
					{
						sql = new AlfaSql("VendorProduct", sortProps, imgProps);
					}
					else
					{
						sql = new AlfaSql("VendorProduct", sortProps, imgProps);
						// Same responsibility filter as for peripherals: with an empty user
						// reference every product allowed by the mandates is listed.
						sql.Where = "ResponsibleUser Contains '" + userRef + "'";
					}
					sql.Mandates = Cntx.UserMandateMask;
					AlfaDataSet ds = Cntx.GetDataSet(sql);
					ExplorerManager.CreateNodes(aNode, ds, imgProps, true);
					CreateUserGroupNodes(aNode, userRef);
				}
				else
				{
					string className = Cntx.GetClassName(aNode.Reference);
					switch (className)
					{
						case "VendorProduct":

							AlfaSql sql = new AlfaSql("VendorProduct", sortProps, imgProps);
							// Children of a product are the products whose BelongsTo relation
							// contains this node, so nesting follows BelongsTo to any depth.
							sql.Where = "BelongsTo Contains " + aNode.Reference.ToSqlString();
							// Mandates are applied again at each nested level, so hidden
							// sub-products never appear.
							sql.Mandates = Cntx.UserMandateMask;
							AlfaDataSet ds = Cntx.GetDataSet(sql);
							ExplorerManager.CreateNodes(aNode, ds, imgProps, true);

							break;

						case "UserGroup":

							CreateUserGroupSubNodes(anExplorer, aNode, "VendorProduct");

							break;
						// Other classes, such as plain users under a group, get no sub-nodes.
						default: break;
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
