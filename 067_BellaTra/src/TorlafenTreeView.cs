/*
 * Shows a lazily filled tree as a flat, owner-drawn ListBox in which every visible node is one
 * list item, laid out in depth-first display order. Expanding a node inserts its children right
 * after the node's row, and collapsing removes its visible descendant rows. Children are filled
 * either by an OnExpandNode handler or, for nodes not yet built, through GetNodesInternal, which
 * raises GetNodes. Mouse and key handlers turn presses into toggle, check, double-click and
 * drag-start actions. OnDrawItem and AdjustHorzScrollBar share one row layout: a 16-pixel indent
 * per level, then the toggle glyph, the node image, an optional check box, and text offset by 6
 * pixels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
	public class AlfaTreeView : System.Windows.Forms.UserControl
	{
		// image handling
		protected System.Windows.Forms.ListBox listBox;
		/// <summary>
		/// Built-in glyphs loaded from resources; OnDrawItem uses indices 0 to 8 of this list, and
		/// its ImageSize width sets the hit zones, drawing offsets and width measurement.
		/// </summary>
		private System.Windows.Forms.ImageList _images;
		/// <summary>
		/// Caller-supplied node images, chosen by each node's ImageIndex; OnDrawItem falls back to
		/// the built-in glyphs when the index is out of range.
		/// </summary>
		private System.Windows.Forms.ImageList imageList;

		private System.ComponentModel.IContainer components;

		// drawing-parameters
		private StringFormat	drawFormat	= new StringFormat();

		// node-handling
		private AlfaTreeNode rootNode;
      /// <summary>
      /// Selects the alternate toggle-glyph pair (7 and 8 instead of 2 and 3) in OnDrawItem.
      /// </summary>
      private bool bWindowsLikeTree;

		// colors
		private Color listBoxDefaultBackColor   = Color.White;
		/// <summary>
		/// Fill for unselected rows when UseDefaultBackColor is off; the BackColor setter updates
		/// it together with the list box.
		/// </summary>
		private Color listBoxBackColor			= Color.White;
		private Color selectColor				= Color.FromArgb(255,187,4);
		private Color inactiveSelectColor		= Color.FromArgb(225,225,225);
		private Color selectTextColor			= Color.Black;
		/// <summary>
		/// When true, OnDrawItem shades each row by its level from the list box's BackColor instead
		/// of using listBoxBackColor.
		/// </summary>
		private bool  bUseDefaultBackColor;

		// other
		protected bool bActivateEvents = true;
		protected AlfaContextMenu currentContextMenu;

		// for drag&drop
		protected Rectangle dragBox = Rectangle.Empty;

		/// <summary>
		/// Raised from OnMouseMove once the pointer leaves the dragBox set by a left press on a
		/// row's text area.
		/// </summary>
		public event ExplorerStartDragEventHandler OnStartDrag;

		// event handling
		public event AlfaTreeViewEventHandler GetNodes;
		public event AlfaTreeViewEventHandler AfterCheck;
		public event AlfaTreeViewEventHandler AfterSelect;
		/// <summary>
		/// Cancelable: setting Cancel on the argument stops the check state from toggling and
		/// suppresses AfterCheck.
		/// </summary>
		public event AlfaTreeViewCancelEventHandler BeforeCheck;
		/// <summary>
		/// Raised before any child rows are inserted; when it has subscribers the node is marked
		/// built and GetNodes is not raised for it.
		/// </summary>
		public event AlfaTreeViewEventHandler OnExpandNode;
		public event AlfaTreeViewEventHandler OnCollapseNode;
		public event AlfaTreeViewEventHandler DoubleClickEvent;

      /// <summary>
      /// The root node is never itself a row; its children form the top-level rows that ClearTree
      /// fills.
      /// </summary>
      public AlfaTreeView()
      {
			// init nodes
			rootNode =new AlfaTreeNode();
			rootNode.tree = this;

			InitializeComponent();

			drawFormat.LineAlignment = StringAlignment.Center;

			// Read after InitializeComponent so that the list box exists and its own colors become
			// the defaults UseDefaultBackColor restores.
			listBoxDefaultBackColor = listBox.BackColor;
			selectTextColor		   = listBox.ForeColor;
      }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if (drawFormat != null)
				{
					drawFormat.Dispose();
					// Set to null so that a second disposing call skips it.
					drawFormat = null;
				}
			}
			base.Dispose( disposing );
		}


		#region Initialize

		/// <summary>
		/// Routes the list box's key, mouse, draw and selection events to this control's handlers;
		/// rows are owner-drawn at a fixed height of 18 until ImageList changes it.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AlfaTreeView));
			this.listBox = new System.Windows.Forms.ListBox();
			this._images = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// listBox
			// 
			this.listBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.listBox.HorizontalScrollbar = true;
			this.listBox.IntegralHeight = false;
			this.listBox.ItemHeight = 18;
			this.listBox.Name = "listBox";
			this.listBox.Size = new System.Drawing.Size(280, 456);
			this.listBox.TabIndex = 0;
			this.listBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDownInternal);
			this.listBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDownInternal);
			this.listBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
			this.listBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
			this.listBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.listBox.SelectedIndexChanged += new System.EventHandler(this.OnSelectNode);
			// 
			// _images
			// 
			this._images.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this._images.ImageSize = new System.Drawing.Size(16, 16);
			this._images.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_images.ImageStream")));
			this._images.TransparentColor = System.Drawing.Color.Fuchsia;
			// 
			// TorlafenTreeView
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.listBox});
			this.Name = "AlfaTreeView";
			this.Size = new System.Drawing.Size(280, 456);
			this.ResumeLayout(false);
			this.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.OnQueryContinueDrag);

		}
		#endregion

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
		}


		/// <summary>
		/// Hides Control.BackColor; the value also goes to listBoxBackColor so that unselected rows
		/// are drawn in it.
		/// </summary>
		public new Color BackColor
		{
			get { return listBox.BackColor; }
			set
			{
				listBox.BackColor = value;
				listBoxBackColor  = value;
			}
		}

		/// <summary>
		/// Row height follows the assigned list's image height; assigning null leaves the current
		/// height.
		/// </summary>
		public ImageList ImageList
		{
			get { return imageList; }
			set
			{
				imageList = value;
				if (imageList != null)
					listBox.ItemHeight = imageList.ImageSize.Height;

			}
		}

		public bool WindowsLikeTree
		{
			get { return bWindowsLikeTree; }
			set { bWindowsLikeTree = value; }
		}

		public AlfaTreeNode Root
		{
			get { return rootNode; }
		}

		/// <summary>
		/// The getter returns null when nothing is selected. The setter matches rows by reference,
		/// so a node that has no row (null, or under a collapsed ancestor) leaves the selection
		/// unchanged.
		/// </summary>
		public AlfaTreeNode SelectedNode
		{
			get
			{
				int iIndex = listBox.SelectedIndex;

				if (iIndex < 0)
					return null;

				return (AlfaTreeNode)listBox.Items[iIndex];
			}

			set 
			{
				for (int i=0;i<listBox.Items.Count;i++)
				{
					if (listBox.Items[i] == value)
					{
						listBox.SelectedIndex = i;
						// A matched node is scrolled into view.
						ScrollNodeInView(value);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Changes only the stored fill used for unselected rows when drawing; unlike BackColor, it
		/// does not touch the list box.
		/// </summary>
		public Color ListBackColor
		{
			get { return listBoxBackColor; }
			set { listBoxBackColor = value; }
		}

		public Color SelectTextColor
		{
			get { return selectTextColor; }
			set { selectTextColor = value; }
		}

		/// <summary>
		/// the color to highlight the selected row
		/// </summary>
		public Color SelectColor
		{
			get { return selectColor; }
			set { selectColor = value; }
		}

		public Color InactiveSelectColor
		{
			get { return inactiveSelectColor; }
			set { inactiveSelectColor = value; }
		}

		/// <summary>
		/// Switching immediately reapplies either the captured default color or listBoxBackColor to
		/// the list box.
		/// </summary>
		public bool UseDefaultBackColor
		{
			get { return bUseDefaultBackColor; }
			set 
			{ 
				bUseDefaultBackColor = value;
				// Apply setting
				if (bUseDefaultBackColor)
					listBox.BackColor = listBoxDefaultBackColor;
				else
					listBox.BackColor = listBoxBackColor;
			}
		}

		/// <summary>
		/// clears the children of an expanded node and fetches them again
		/// </summary>
		public void RescanTaggledNode(AlfaTreeNode aNode)
		{
			// A collapsed node is left alone. A node with no row still has its children cleared
			// and is reset, so they are fetched on its next expansion.
			if (!aNode.IsExpanded)
				return;

			int index = listBox.Items.IndexOf(aNode);
			if (index >= 0)
			{
				// Removing at index+1 repeatedly shifts each following descendant into that slot,
				// so j removals drop exactly the node's visible subtree.
				int j = aNode.GetVisibleNodeCount();
				for (int i=0;i<j;i++)
					listBox.Items.RemoveAt(index+1);
			}

			aNode.Nodes.Clear();

			// The node is marked not built and collapsed, so expanding it raises GetNodes again.
			aNode.IsBuild = false;
			aNode.IsExpanded = false;

			// Re-expanding in place raises OnExpandNode or GetNodes and reinserts the fresh
			// children below the node's row.
			if (index >= 0)
				ExpandNode(aNode, ref index);
		}

		/// <summary>
		/// suspends repaint
		/// </summary>
		public void BeginUpdate()
		{
			listBox.BeginUpdate();
		}

		/// <summary>
		/// restarts repainting
		/// </summary>
		public void EndUpdate()
		{
			listBox.EndUpdate();
		}

		/// <summary>
		/// clears the tree and rebuilds root nodes
		/// </summary>
		public void ClearTree()
		{
			// Only the root's direct children are added as rows; deeper nodes appear as they are
			// expanded.
			listBox.BeginUpdate();

			rootNode.Nodes.Clear();

			listBox.Items.Clear();

			GetNodesInternal(rootNode);

			for (int i=0;i<rootNode.Nodes.Count;i++)
				listBox.Items.Add(rootNode.Nodes[i]);

			AdjustHorzScrollBar();

			listBox.EndUpdate();

		}
		
		private void OpenNodeRecursive(AlfaTreeNode aNode)
		{
			listBox.Items.Add(aNode);

			if (aNode.IsExpanded && aNode.Nodes != null)
				for (int i=0;i<aNode.Nodes.Count;i++)
				{
					OpenNodeRecursive(aNode.Nodes[i]);
				}
		}

		/// <summary>
		/// return array of all checked nodes
		/// </summary>
		/// <returns></returns>
		public AlfaTreeNodeArray GetCheckedNodes()
		{
			return rootNode.GetCheckedNodes();
		}

		/// <summary>
		/// returns array of all nodes
		/// </summary>
		/// <returns></returns>
		public AlfaTreeNodeArray GetAllNodes()
		{
			// ExpandAll and CollapseAll remove Root from this result before walking it.
			AlfaTreeNodeArray retArray = new AlfaTreeNodeArray();

			rootNode.GetAllChildNodes(retArray);
		
			return retArray;
		}


		public AlfaTreeNode GetNodeAt(Point pt)
		{
			// The point is in list box client coordinates; an index below zero means no row is
			// under the point, and null is returned.
			int index = listBox.IndexFromPoint(pt);

			if (index < 0)
				return null;
	
			return (AlfaTreeNode) listBox.Items[index];
		}

		public AlfaTreeNode GetNodeAt(int x, int y)
		{
			return GetNodeAt(new Point(x, y));
		}

		public void EnsureVisible(AlfaTreeNode aNode)
		{
			AlfaTreeNode parent = aNode.Parent;
			/// expand all parents 
			System.Collections.Stack parents = new System.Collections.Stack();
			// The walk uses the parent field and stops at the first null parent.
			while (parent != null)
			{
				// Parents are collected so they can be expanded from the outermost one inward.
				parents.Push(parent);

				parent = parent.parent;
			}
			// Outer ancestors are expanded first because the public ExpandNode only acts on nodes
			// that already have a row.
			while (parents.Count > 0)
			{
				parent = (AlfaTreeNode)parents.Pop();
				if (!parent.IsExpanded)
					ExpandNode(parent);
			}

			// scroll to node
			int iIndex = listBox.Items.IndexOf(aNode);
			// Scrolls so that the node becomes the top row, unlike ScrollNodeInView, which scrolls
			// only as far as needed.
			if (iIndex >= 0)
				listBox.TopIndex = iIndex;
		}

		public void ScrollNodeInView(AlfaTreeNode aNode)
		{
			int iIndex = listBox.Items.IndexOf(aNode);
			int iTopIndex = listBox.TopIndex;
			// The division is an integer division, so Ceiling sees a whole number: a height of 456
			// with 18-pixel rows gives 25 rows.
			int iVisibleItems = (int)Math.Ceiling((double)(listBox.Height / listBox.ItemHeight));
			int iBottomIndex = iTopIndex + iVisibleItems - 1;

			// The upper bound is exclusive, so a node on the last visible row also causes a
			// scroll.
			if ( (iIndex >= iTopIndex) & (iIndex < iBottomIndex) )
				return;

			// With 25 visible rows, top 0 and node index 40, the new top is 40 - 25 + 2 = 17,
			// leaving the node one row above the bottom. A node with no row (index -1) gives 0,
			// which scrolls to the top.
			int iNewTop = Math.Max(iIndex - iVisibleItems + 2, 0);
			iNewTop = Math.Min(iNewTop, listBox.Items.Count - 1);
						
			listBox.TopIndex = iNewTop;
		}

		public int GetNodeCount()
		{
			return rootNode.GetNodeCount();
		}


		public void GetNodesInternal(AlfaTreeNode aNode)
		{
			/// fire event
			AlfaTreeViewEventArgs argument = new AlfaTreeViewEventArgs(aNode);
			// The virtual hook runs before GetNodes subscribers; both see the same argument and
			// can add nodes to it.
			OnGetNodes(argument);

			if (GetNodes != null)
			{
				GetNodes(this, argument);
			}

			// Marked built even when no handler added children, so ExpandNode later takes its
			// built path for this node.
			aNode.isBuild = true;

			/// default value
			if (aNode.Nodes.Count == 0)
			{
				// A node that gets no children becomes a leaf: it is flagged expanded, so no
				// toggle glyph is drawn and ExpandNode returns early.
				aNode.bCanHaveNodes = false;
				aNode.bExpanded    = true;
			}

			for (int i=0;i<aNode.Nodes.Count;i++)
			{
				// Children that declare they cannot have nodes are flagged expanded, so they are
				// never fetched and draw no toggle glyph.
				if (!aNode.Nodes[i].CanHaveNodes)
					aNode.Nodes[i].bExpanded = true;
			}
		}

		public void ExpandAll()
		{
			bool bContinue = true;

			// Repeats passes because each expansion can fetch new children that only the next
			// GetAllNodes call returns; it stops after a pass in which every node already reports
			// expanded.
			while (bContinue)
			{
				bContinue = false;

				AlfaTreeNodeArray aNodes = this.GetAllNodes();
				aNodes.Remove(this.Root);

				for (int i=0;i<aNodes.Count;i++)
				{
					AlfaTreeNode aNode = aNodes[i];
					if (aNode.IsExpanded)
						continue;
		
					bContinue = true;
					ExpandNode(aNode); // node will be added to the list
				}
			}

		}

		/// <summary>
		/// publicly callable method for expanding tree nodes
		/// </summary>
		/// <param name="aNode"></param>
		public void ExpandNode(AlfaTreeNode aNode)
		{
			// Does nothing for a node without a row, because the search below then finds no match.
			if (aNode.IsExpanded)
				return;

			// find index of node-representative
			for (int i=0;i<listBox.Items.Count;i++)
				if (listBox.Items[i] == aNode)
				{
					ExpandNode(aNode, ref i);
					break;
				}
		
		}

		public void CollapseAll()
		{
			// The snapshot is taken before any collapse, so it still holds descendants whose
			// parent's Nodes are cleared during the loop.
			AlfaTreeNodeArray aNodes = this.GetAllNodes();
			aNodes.Remove(this.Root);

			for (int i=0;i<aNodes.Count;i++)
			{
				AlfaTreeNode aNode = aNodes[i];
				if (! aNode.IsExpanded)
					continue;
		
				CollapseNode(aNode);

				// Nodes without a row, such as children of a parent collapsed earlier in this
				// loop, are skipped by the public CollapseNode, so this assignment still marks
				// them collapsed.
				aNode.bExpanded = false;
			}
		}
		/// <summary>
		/// publicly callable method for collapsing tree nodes
		/// </summary>
		/// <param name="aNode"></param>

		public void CollapseNode(AlfaTreeNode aNode)
		{
			if (!aNode.IsExpanded)
				return;

			// find index of node-representative
			for (int i=0;i<listBox.Items.Count;i++)
				if (listBox.Items[i] == aNode)
				{
					CollapseNode(aNode, i);
					break;
				}
		}

		/// <summary>
		/// expands node at given index
		/// </summary>
		/// <param name="aNode"></param>
		/// <param name="index"></param>
		internal bool ExpandNode(AlfaTreeNode aNode, ref int index)
		{
			// The flag is set before the event, so a canceled expansion leaves the node marked
			// expanded with no rows inserted.
			aNode.bExpanded = true;

			/// fire event
			if (this.OnExpandNode!=null)
			{
				AlfaTreeViewEventArgs argument = new AlfaTreeViewEventArgs(aNode);
				this.OnExpandNode(this, argument);
				
				aNode.IsBuild = true;

				if (argument.Cancel)
					return true;
			}

			if (aNode.IsBuild)
			{
				if(aNode.Nodes.Count == 0)
					return true;

				/// node is already build => just add children to list
			
				listBox.BeginUpdate();

				for (int i=0;i<aNode.Nodes.Count;i++)
				{
					AlfaTreeNode child = aNode.Nodes[i];

					// The pre-increment advances the caller's index, and the recursive call below
					// continues from the last inserted row, keeping rows in depth-first order. A
					// node at 3 whose first child has one visible grandchild gets rows 4 and 5,
					// then its second child at 6.
					listBox.Items.Insert(++index, child);

					/// expand child too, if it too is build and exoanded
					if ( (child.IsBuild) && (child.IsExpanded))
						ExpandNode(child, ref index);
				}

				AdjustHorzScrollBar();

				listBox.EndUpdate();

				return true;
			}
		
			// get nodes from event
			GetNodesInternal(aNode);

			listBox.BeginUpdate();

			// insert new nodes into list
			for (int i=0;i<aNode.Nodes.Count;i++)
			{
				AlfaTreeNode child = aNode.Nodes[i];
				listBox.Items.Insert(++index, child);
			}

			AdjustHorzScrollBar();

			listBox.EndUpdate();

			return true;
		}
				
		/// <summary>
		/// collapses node at given index
		/// </summary>
		/// <param name="aNode"></param>
		/// <param name="index"></param>
		internal bool CollapseNode(AlfaTreeNode aNode, int index)
		{
			int j;

			// The flag is cleared before the event, so a canceled collapse leaves the node marked
			// collapsed while its rows remain.
			aNode.bExpanded = false;

			/// fire event
			if (this.OnCollapseNode!=null)
			{
				AlfaTreeViewEventArgs argument = new AlfaTreeViewEventArgs(aNode);
				this.OnCollapseNode(this, argument);
				
				if (argument.Cancel)
					return true;
			}
			
			listBox.BeginUpdate();

			// get number of visible child nodes
			aNode.IsExpanded = true;		// temporarily
			// The count is taken while the node is marked expanded, so it covers the rows the node
			// showed.
			j = aNode.GetVisibleNodeCount();
			aNode.IsExpanded = false;

			for (int i=0;i<j;i++)
				listBox.Items.RemoveAt(index+1);

			// Children are discarded, so a later expansion starts with an empty Nodes collection.
			aNode.Nodes.Clear();

			AdjustHorzScrollBar();

			listBox.EndUpdate();

			return true;
		}

		

		#region Draw handling

		private void OnMouseDownInternal(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// propagate event maunally
			OnMouseDown(e);

			listBox.Capture = false;
		}
		
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				base.OnMouseDown(e);
				return;
			}

			// e.Y / ItemHeight is an integer division, so Ceiling has no effect: with 18-pixel
			// rows, TopIndex 10 and Y 40, the row is 10 + 2 = 12.
			int iIndex = listBox.TopIndex + (int) Math.Ceiling((double)(e.Y / listBox.ItemHeight));

			if ( (iIndex < 0) || (iIndex >= listBox.Items.Count) )
			{
				base.OnMouseDown(e);
				return;
			}

			AlfaTreeNode item = (AlfaTreeNode)listBox.Items[iIndex];

			// A double click raises only DoubleClickEvent and skips base.OnMouseDown and the
			// toggle, check and drag handling.
			if (e.Clicks > 1)
			{	
				if (DoubleClickEvent != null)
				{
					AlfaTreeViewEventArgs argument = new AlfaTreeViewEventArgs(item);
                    DoubleClickEvent(this, argument);
				}
				return;
			}

			// The horizontal scroll position (bar 0) is subtracted so that the hit zones follow
			// scrolled content.
			int iHPos = AlfaWin.AlfaWin32.GetScrollPos(this.listBox.Handle, 0);

			// handle toggle
			int iBorderLeft = (item.Level-1) * 16 - iHPos;
			if ( (e.X >= iBorderLeft) && (e.X <= iBorderLeft + _images.ImageSize.Width) )
			{
				base.OnMouseDown(e);
				ToggleNode(item);
				
				return;
			}

			// handle check
			iBorderLeft = (item.Level-1)*16 + _images.ImageSize.Width*2 - iHPos;
			if ( (e.X >= iBorderLeft) && (e.X <= iBorderLeft + _images.ImageSize.Width) )
			{
				if (CheckNode(item))
					listBox.Refresh();

				base.OnMouseDown(e);
				return;
			}

			// send event up
			base.OnMouseDown(e);

			// prepare drag start
			Size dragsize = SystemInformation.DragSize;
			// A press outside both zones arms a drag rectangle of the system drag size centered on
			// the press point.
			dragBox = new Rectangle(new Point(e.X - (dragsize.Width/2), e.Y - (dragsize.Height/2)), dragsize);
		}

		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			dragBox = Rectangle.Empty;

			// This runs on every mouse up, and SelectedIndexChanged also calls OnSelectNode, so
			// one click that changes the selection can reach it twice.
			OnSelectNode(listBox, new EventArgs());
		}

		private void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (this.SelectedNode == null)
				return;

			// dragBox is not reset here; it is cleared by OnMouseUp or when QueryContinueDrag
			// reports anything other than Continue.
			if ( dragBox != Rectangle.Empty && !dragBox.Contains(e.X, e.Y) && OnStartDrag != null)
				OnStartDrag(this.SelectedNode);
		}

		private void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			if (e.Action != DragAction.Continue)
				dragBox = Rectangle.Empty;
		}

		#endregion Draw handling

		#region General event handling

		private bool CheckNode(AlfaTreeNode aNode)
		{
			if (!aNode.CanBeChecked)
				return false;

			// A checked node with KeepCheck cannot be unchecked by the user.
			if (aNode.IsChecked && aNode.KeepCheck)
				return false;

			AlfaTreeViewEventArgs argument = new AlfaTreeViewEventArgs(aNode);
			// A separate argument for the after-check notifications keeps a Cancel set before the
			// toggle from reaching them.
			AlfaTreeViewEventArgs argument2 = new AlfaTreeViewEventArgs(aNode);
		
			// call internal event, which takes care of checking all child-nodes
			OnBeforeCheck(argument);

			if (argument.Cancel)
				return false;

			/// call other events, which might need cancelling
			if (BeforeCheck != null)
			{
				BeforeCheck(this, argument);

				// check if cancel is necessary
				if (argument.Cancel)
					return false;
			}

			// if OK, then toggle
			aNode.IsChecked = !aNode.IsChecked;

			// call internal event, which takes care of checking all child-nodes
			OnAfterCheck(argument2);

			/// call other events
			if (AfterCheck != null)
			{
				AfterCheck(this, argument2);
			}

			return true;
		}

		private bool ToggleNode(AlfaTreeNode aNode)
		{
			bool bRet = false;

			// get current index
			int index = listBox.Items.IndexOf(aNode);

			// Returns true whenever the node was handled, and only then is the list repainted.
			if (aNode.IsExpanded)
				bRet = CollapseNode(aNode, index);
			else
				bRet = ExpandNode(aNode, ref index);

			if (bRet)
				listBox.Refresh();

			return bRet;
		}

		private void OnKeyDownInternal(object sender, KeyEventArgs e)
		{
			// propagate event manually
			OnKeyDown(e);
		}
		
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			// Right expands a collapsed selected node; on an expanded one the key falls through to
			// base handling.
			if (e.KeyCode == Keys.Right)
			{
				int index = listBox.SelectedIndex;

				if ( index < 0 )
					return;

				// get node
				AlfaTreeNode node = (AlfaTreeNode)listBox.Items[index];

				// open
				if (!node.IsExpanded)
				{
					ExpandNode(node, ref index);

					e.Handled = true;
					listBox.Refresh();

					return;
				}
			}

			if (e.KeyCode == Keys.Left)
			{
				int index = listBox.SelectedIndex;

				if ( index < 0 )
					return;

				// get node
				AlfaTreeNode node = (AlfaTreeNode)listBox.Items[index];

				// collapes
				if (node.IsExpanded && node.Nodes.Count>0)
				{
					CollapseNode(node, index);

					e.Handled = true;
					listBox.Refresh();

					return;
				}
			}

			if (e.KeyCode == Keys.Space)
			{		
				int index = listBox.SelectedIndex;

				if ( index < 0 )
					return;

				// get node
				AlfaTreeNode node = (AlfaTreeNode)listBox.Items[index];		

				// If the node cannot be toggled, Space falls through to base handling.
				if (CheckNode(node))
				{
					e.Handled = true;
					listBox.Refresh();
					return;
				}
			}

			base.OnKeyDown(e);
		}

		protected virtual void OnDrawItem(object sender, DrawItemEventArgs e)
		{
			if (this.DesignMode)
				return;

			if (e.Index < 0)
				return;
	
			AlfaTreeNode item = (AlfaTreeNode)listBox.Items[e.Index];
			
			// clear background
			bool bIsSelected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;

		 	Color bkColor	  = listBoxBackColor;
			// Each level gets its own shade from the list box color; top-level nodes are at level
			// 1, hence the minus one.
			if (bUseDefaultBackColor)
				bkColor = AlfaTreeNode.GetLevelColor(this.listBox.BackColor, item.Level-1);

			if (bIsSelected)
			{
				if (this.listBox.Focused)
				{
					SolidBrush brush = new SolidBrush(selectColor);
					e.Graphics.FillRectangle(brush, e.Bounds.Left, e.Bounds.Top, e.Bounds.Width, listBox.ItemHeight); 
					brush.Dispose();
				}
				else
				{
					SolidBrush brush = new SolidBrush(inactiveSelectColor);
					e.Graphics.FillRectangle(brush, e.Bounds.Left, e.Bounds.Top, e.Bounds.Width, listBox.ItemHeight); 
					brush.Dispose();
				}
			}
			else
			{
				SolidBrush brush = new SolidBrush(bkColor);
				// Unselected fills start at x 0, while selected ones start at Bounds.Left.
				e.Graphics.FillRectangle(brush, 0, e.Bounds.Top, e.Bounds.Width, listBox.ItemHeight);
				brush.Dispose();
			}

			// draw image
			int xPos = e.Bounds.Left + (item.Level-1)*16;

			Image  img = null;

			// closed
			if (item.CanHaveNodes)
			{
				if (! item.IsExpanded)
				{
					if ( bWindowsLikeTree )
						img = _images.Images[7];
					else
						img = _images.Images[2];
				}
				else
				{
					if ( bWindowsLikeTree )
						img = _images.Images[8];
					else
						img = _images.Images[3];
				}
			}
			if (img!=null)
				e.Graphics.DrawImage(img, xPos, e.Bounds.Top + (listBox.ItemHeight-img.Height)/2);

			// The position advances even when no toggle glyph is drawn, so leaf text stays aligned
			// with sibling rows.
			xPos += _images.ImageSize.Width;

			img = null;
			// The caller's image wins when its index is valid; otherwise an expanded node with
			// children uses glyph 1 and every other node uses glyph 0.
			if (item.ImageIndex >= 0 && imageList != null && item.ImageIndex < imageList.Images.Count)
				img = imageList.Images[item.ImageIndex];
			else if (item.IsExpanded && item.Nodes.Count>0)
				img = _images.Images[1];
			else
				img = _images.Images[0];

			e.Graphics.DrawImage(img, xPos, e.Bounds.Top + (listBox.ItemHeight-img.Height)/2);

			xPos += _images.ImageSize.Width;

			// check box
			if (item.CanBeChecked)
			{
				if (item.IsChecked)
				{
					if (item.KeepCheck)
						img = _images.Images[6];
					else
						img = _images.Images[4];
				}
				else
				{
					img = _images.Images[5];
				}
		
				e.Graphics.DrawImage(img, xPos, e.Bounds.Top + (listBox.ItemHeight-img.Height)/2);

				xPos += _images.ImageSize.Width;
			}
						
			if (bIsSelected)
			{
				SolidBrush bkBrush = new SolidBrush(selectTextColor);
				// The text starts 6 pixels after the last glyph, which AdjustHorzScrollBar adds to
				// its width measurement.
				e.Graphics.DrawString(item.ToString(), e.Font, bkBrush, new RectangleF(xPos+6, e.Bounds.Top, e.Bounds.Right, listBox.ItemHeight), drawFormat);
				bkBrush.Dispose();
			}
			else
			{
				SolidBrush bkBrush = new SolidBrush(listBox.ForeColor);
				e.Graphics.DrawString(item.ToString(), e.Font, bkBrush, new RectangleF(xPos+6, e.Bounds.Top, e.Bounds.Right, listBox.ItemHeight), drawFormat);
				bkBrush.Dispose();
			}
			
		}

		protected void AdjustHorzScrollBar()
		{
			// Measures every row on each call, so its cost grows with the number of visible rows.
			Graphics measureGraphics = listBox.CreateGraphics();

			// find appropriate maximumwidth
			int maxWidth = 0;

			for (int i=0;i<listBox.Items.Count;i++)
			{
				AlfaTreeNode item = (AlfaTreeNode)listBox.Items[i];

				SizeF ret = measureGraphics.MeasureString(item.Text, listBox.Font);

				int width = (int)ret.Width;

				// The indent counts (Level-1) times 16, plus toggle and node images and the 6-pixel
				// text offset. Text 100 wide at Level 2 with a check box and 16-pixel images needs
				// 100 + 16 + 32 + 6 + 16 = 170.
				width += (item.Level-1) * 16 + _images.ImageSize.Width * 2 + 6;

				if (item.CanBeChecked)
					width += _images.ImageSize.Width;
			
				maxWidth = Math.Max(width, maxWidth);
			}
		
			measureGraphics.Dispose();

			listBox.HorizontalExtent = maxWidth;
		}

		private void OnSelectNode(object sender, System.EventArgs e)
		{
			// Derived classes can clear bActivateEvents to stop selection notifications while they
			// change rows.
			if (!bActivateEvents)
				return;
			
			int iIndex = listBox.SelectedIndex;

			if (iIndex < 0)
				return;

			AlfaTreeViewEventArgs argument = new AlfaTreeViewEventArgs((AlfaTreeNode)listBox.Items[iIndex]);
			OnAfterSelect(argument);

			if (AfterSelect!=null)
			{
				AfterSelect(this, argument);
			}
		}

		#endregion

		#region Action

		public void RepaintTree()
		{
			listBox.Refresh();
		}

		public void ClearSelection()
		{
			listBox.SelectedIndices.Clear();
		}
		#endregion Action

		#region event-virtuals
		/// <summary>
		/// can be overridden to receive GetNodes-events
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnGetNodes(AlfaTreeViewEventArgs e)
		{
		}

		/// <summary>
		/// is called when item is gonna expanded
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnBeforeExpand(AlfaTreeViewEventArgs e)
		{
		}

		/// <summary>
		/// is called after item has expanded
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnAfterExpand(AlfaTreeViewEventArgs e)
		{
		}

		/// <summary>
		/// is called when node is going to collapses
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnBeforeCollapse(AlfaTreeViewEventArgs e)
		{
		}
		
		/// <summary>
		/// is called after node has collapsed
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnAfterCollapse(AlfaTreeViewEventArgs e)
		{
		}

		/// <summary>
		/// Runs before the BeforeCheck subscribers with the same argument; setting Cancel here also
		/// stops them from running.
		/// </summary>
		protected virtual void OnBeforeCheck(AlfaTreeViewEventArgs e)
		{
		}
		
		/// <summary>
		/// Receives the fresh argument after the check state has flipped, before the AfterCheck
		/// subscribers.
		/// </summary>
		protected virtual void OnAfterCheck(AlfaTreeViewEventArgs e)
		{
		}

		/// <summary>
		/// Called before the AfterSelect subscribers, and only while bActivateEvents is true and a
		/// row is selected.
		/// </summary>
		protected virtual void OnAfterSelect(AlfaTreeViewEventArgs e)
		{
		}

		#endregion event-virtuals
	}
}
