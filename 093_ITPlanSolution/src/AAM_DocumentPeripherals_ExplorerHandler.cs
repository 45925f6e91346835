using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;


namespace ITPlanSolution
{
	[AlfaClassAttribute("ExplorerHandler")]
	public class AAM_DocumentPeripherals_ExplorerHandler : DocumentObjects_ExplorerHandler
	{
		public AAM_DocumentPeripherals_ExplorerHandler() : base()
		{
		}

		/// <summary>
		/// Заполняет верхний уровень перечнем элементов Перечень периферийного оборудования объекта внедрения КСАЯ ОАСУ ТП,
		/// в котором пользователь является ответственным,
		/// и группы пользователей, в которых пользователь является участником.
		/// Заполняет второй уровень списком пользователей группы.
		/// Если пользователь не имеет права на редактирование перечня, то элементы второго  уровня лишаются возможности создания подэлементов; 
		/// Если пользователь не имеет права на просмотр объекта второго уровня, то он не появляется в списке;
		/// </summary>
		[AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
		public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				if (aNode.Level == 0)
				{
					AlfaReference userRef = AlfaReference.Empty;
					// Without a rights manager the reference stays empty, and the query then lists
					// every peripheral the mandates allow instead of filtering by responsibility.
					if (Cntx.RightsManager != null) userRef = Cntx.RightsManager.PersonRef;

					string imgProps = ExplorerManager.GetImageProperties(Cntx, anExplorer, "Component");
					string sortProps = ExplorerManager.AdjoinIconProperty(imgProps);

					AlfaSql sql;
					if (userRef.IsEmpty)
					{
						sql = new AlfaSql("Peripheral", sortProps, imgProps);
					}
					else
					{
						sql = new AlfaSql("Peripheral", sortProps, imgProps);
						// The filter matches peripherals whose ResponsibleUser relation contains
						// the current person, so a user sees only the items they answer for.
						sql.Where = "ResponsibleUser Contains '" + userRef + "'";
					}
					// The mandate mask is applied to both branches, so access rights limit the
					// list even when no user filter is set.
					sql.Mandates = Cntx.UserMandateMask;
					AlfaDataSet ds = Cntx.GetDataSet(sql);
					ExplorerManager.CreateNodes(aNode, ds, imgProps, true);
					// Group nodes are added after the peripherals, so they always appear below the
					// peripheral items on the top level.
					CreateUserGroupNodes(aNode, userRef);
				}
				else
				{
					// Below the top level only user groups expand; peripheral nodes get no
					// children here.
					string className = Cntx.GetClassName(aNode.Reference);
					if (className == "UserGroup")
						CreateUserGroupSubNodes(anExplorer, aNode, "Peripheral");
				}
			}
			catch (Exception ex)
			{
				anExplorer.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
