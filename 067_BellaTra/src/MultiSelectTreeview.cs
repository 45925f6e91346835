using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
	/// <summary>
	/// Tree view in which several nodes can be selected: a click selects one node, Ctrl+click adds
	/// or removes a node, Shift+click selects the visible nodes between the last clicked node and
	/// the clicked one. The selected nodes are drawn in the highlight colours and are listed in
	/// SelectedNodes, in the order they were selected.
	/// </summary>
	public class MultiSelectTreeview : TreeView
	{
		private List<TreeNode> selectedNodes = new List<TreeNode>();
		/// <summary>Node clicked last without Shift; the start of a Shift+click range.</summary>
		private TreeNode anchorNode;

		public MultiSelectTreeview()
		{
			HideSelection = false;
		}

		/// <summary>
		/// The selected nodes. Setting replaces the selection (null clears it); the last node
		/// becomes the tree's SelectedNode.
		/// </summary>
		public List<TreeNode> SelectedNodes
		{
			get { return selectedNodes; }
			set
			{
				ClearSelectedNodes();
				if (value == null)
				{
					return;
				}
				foreach (TreeNode node in value)
				{
					ToggleNode(node, true);
				}
				if (selectedNodes.Count > 0)
				{
					anchorNode = selectedNodes[selectedNodes.Count - 1];
					base.SelectedNode = anchorNode;
				}
			}
		}

		/// <summary>The focused node; setting it makes it the only selected node.</summary>
		public new TreeNode SelectedNode
		{
			get { return base.SelectedNode; }
			set
			{
				ClearSelectedNodes();
				if (value != null)
				{
					SelectSingleNode(value);
				}
				else
				{
					base.SelectedNode = null;
				}
			}
		}

		/// <summary>
		/// The tree's own selection is taken over by the mouse handling below; it is let through
		/// for the keyboard, where it moves the single selection.
		/// </summary>
		protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
		{
			base.OnBeforeSelect(e);
			if (e.Action == TreeViewAction.ByMouse)
			{
				e.Cancel = true;
			}
		}

		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			base.OnAfterSelect(e);
			if (e.Action == TreeViewAction.ByKeyboard && e.Node != null)
			{
				ClearSelectedNodes();
				ToggleNode(e.Node, true);
				anchorNode = e.Node;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			TreeNode node = GetNodeAt(e.X, e.Y);
			if (node != null && e.X >= node.Bounds.Left - (ImageList != null ? ImageList.ImageSize.Width + 3 : 0))
			{
				if ((ModifierKeys & Keys.Control) != 0)
				{
					ToggleNode(node, !selectedNodes.Contains(node));
					anchorNode = node;
					base.SelectedNode = node;
				}
				else if ((ModifierKeys & Keys.Shift) != 0 && anchorNode != null && anchorNode.TreeView == this)
				{
					SelectRange(anchorNode, node);
					base.SelectedNode = node;
				}
				else if (e.Button == MouseButtons.Left || !selectedNodes.Contains(node))
				{
					// A right click on a selected node keeps the selection for a context menu.
					ClearSelectedNodes();
					SelectSingleNode(node);
				}
			}
			base.OnMouseDown(e);
		}

		private void SelectSingleNode(TreeNode node)
		{
			ToggleNode(node, true);
			anchorNode = node;
			base.SelectedNode = node;
		}

		/// <summary>Selects the visible nodes from one node to the other, both included.</summary>
		private void SelectRange(TreeNode fromNode, TreeNode toNode)
		{
			ClearSelectedNodes();
			bool bDown = fromNode.Bounds.Top <= toNode.Bounds.Top;
			TreeNode node = fromNode;
			while (node != null)
			{
				ToggleNode(node, true);
				if (node == toNode)
				{
					break;
				}
				node = bDown ? node.NextVisibleNode : node.PrevVisibleNode;
			}
		}

		private void ClearSelectedNodes()
		{
			foreach (TreeNode node in selectedNodes)
			{
				node.BackColor = BackColor;
				node.ForeColor = ForeColor;
			}
			selectedNodes.Clear();
		}

		private void ToggleNode(TreeNode node, bool bSelect)
		{
			if (node == null)
			{
				return;
			}
			if (bSelect)
			{
				if (!selectedNodes.Contains(node))
				{
					selectedNodes.Add(node);
				}
				node.BackColor = SystemColors.Highlight;
				node.ForeColor = SystemColors.HighlightText;
			}
			else
			{
				selectedNodes.Remove(node);
				node.BackColor = BackColor;
				node.ForeColor = ForeColor;
			}
		}
	}
}
