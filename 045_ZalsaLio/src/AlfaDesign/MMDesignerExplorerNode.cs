/*
 * Exposes a WinForms tree node through the explorer-node interface.
 */
using System.Windows.Forms;
using ZendeLin.Expand;

namespace AlfaDesign {
	internal class MMDesignerExplorerNode : TreeNode, IMMDesignerExplorerNode {

		public void ClearSubNodes() {
			this.Nodes?.Clear();
			return;
		}

		/// <summary>
		/// Reachable only through the interface; hands off to TreeNode's own expand and collapse.
		/// </summary>
		void IMMDesignerExplorerNode.Expand() {
			base.Expand();
		}

		void IMMDesignerExplorerNode.Collapse() {
			base.Collapse();
		}
	}
}
