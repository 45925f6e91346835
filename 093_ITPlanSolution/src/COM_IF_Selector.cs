/*
 * Extends the standard selector's explorer so that expanding an Application or Component node also
 * adds, as leaf nodes, the visible LocalComponent objects whose Owner contains that node.
 */
namespace ITPlanSolution {
	using System;

	using QuanoLix;
	using AlfaCore;
	using PrideRen;

	[AlfaClass("ViewHandler")]
	public class COM_IF_Selector : StandardObjectSelector {
		public COM_IF_Selector() {}

        [AlfaMethod("ViewHandler", "OnGetExplorerNodes")]
		public override void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode) {
			base.GetExplorerNodes(anExplorer, aNode);
			// Nothing is added when the base expansion reported an error.
			if (anExplorer.ErrorState.IsError) {
				return;
			}
			try {
				string className = Cntx.GetClassName(aNode.Reference);
				if (className == "Application" || className == "Component") {
					// The rows are ordered by Name, then Version, and each one becomes a leaf node
					// that carries its stereotype.
					AlfaSql sql = new AlfaSql("LocalComponent", "Name,Version", "Name,Version");
					sql.Where = "(AND Owner Contains '" + aNode.Reference + "' Visible = 1)";
					CommonUtil.UpdateSolutionQuery(Cntx, sql);
					AlfaDataSet dataSet = Cntx.GetDataSet(sql);
					for (int i = 0; i < dataSet.Count; i++) {
						AlfaRefImage refImg = dataSet.GetRefImage(i, " ");
						IAlfaExplNode expNode = aNode.CreateNode(refImg, dataSet[i].Stereotype);
						expNode.CanHaveNodes = false;
					}
				}
			}
			catch (Exception e) {
				anExplorer.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}
