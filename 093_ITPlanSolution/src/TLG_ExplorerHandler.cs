/*
 * Shows technology groups as a tree. The root lists groups with no parent, and a group lists its
 * subgroups followed by the technologies assigned to it. Every query is limited by the user's
 * mandate mask, and ExplorerManager builds the nodes.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("ExplorerHandler")]
	public class TLG_ExplorerHandler : AlfaExecutable
	{
		#region Public Methods
		
		[AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
		public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				if (aNode.Level == 0)
				{
					string propList = "Name";
					string actProp = ExplorerManager.AdjoinIconProperty(propList);

					AlfaSql sql = new AlfaSql("TechnologyGroup", actProp, propList);
					sql.Where = "BelongsTo IS NULL";
					sql.Mandates = Cntx.UserMandateMask;

					AlfaDataSet dSet = Cntx.ExecuteQuery(sql);

					ExplorerManager.CreateNodes(aNode, dSet, propList);
					return;
				}
				// Only TechnologyGroup nodes expand; technology nodes and any others get no
				// children.
				if (Cntx.GetClassName(aNode.Reference) == "TechnologyGroup")
				{
					string propList = "Name";
					string actProp = ExplorerManager.AdjoinIconProperty(propList);

					AlfaSql sql = new AlfaSql("TechnologyGroup", actProp, propList);
					// Subgroups are those whose BelongsTo contains the group's reference.
					sql.Where = "BelongsTo Contains '" + aNode.Reference + "'";
					sql.Mandates = Cntx.UserMandateMask;
					AlfaDataSet dSet = Cntx.ExecuteQuery(sql);
					ExplorerManager.CreateNodes(aNode, dSet, propList);

					propList = "Name";
					actProp = ExplorerManager.AdjoinIconProperty(propList);

					sql = new AlfaSql("Technology", actProp, propList);
					// Technologies are matched through their TechnologyGroups property with the
					// ContainsOR operator, and they are added after the subgroups.
					sql.Where = "TechnologyGroups ContainsOR '" + aNode.Reference + "'";
					sql.Mandates = Cntx.UserMandateMask;
					dSet = Cntx.ExecuteQuery(sql);
					ExplorerManager.CreateNodes(aNode, dSet, propList);
				}
			}
			catch (Exception ex)
			{
				anExplorer.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		#endregion // Public Methods
	}
}
