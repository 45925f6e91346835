/*
 * A dialog that lets a property editor pick one diagram from the toolbox groups of the runtime
 * diagram manager. Assigning a string edit value parses it into group and diagram names, rebuilds
 * the tree under a single "Toolbox Items" root and preselects the matching diagram node. OK is
 * enabled only while a diagram node is selected. On closing with OK, a string edit value is
 * replaced by a source string built from the selected node's parent text and its own text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using QuanoLix;
using BellaTra;
using AlfaCore;
using PrideRen;
namespace AlfaDesign
{
	public class AlfaToolboxItemSelector : System.Windows.Forms.Form, BellaTra.AlfaIDEditor
	{
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;

		private IWindowsFormsEditorService edSvc;
		private AlfaModelSource ms;
		private AlfaObjDescriptor descriptor;
		private AlfaObjPropDescriptor property;
		private object editValue;

		private System.Windows.Forms.TreeView treeDiagram;
		private System.ComponentModel.IContainer components;

		private AlfaDiagramManager dm;
		/// <summary>
		/// Last string edit value, returned unchanged by CreateSourceString when no diagram node is
		/// selected.
		/// </summary>
		private string itemSource = "";
		/// <summary>
		/// Holds the group and diagram names parsed from itemSource, which SelectItemSourceNode
		/// uses to find the node to preselect.
		/// </summary>
		private AlfaDiagramSource diagramSource = new AlfaDiagramSource();

		private static readonly string	tagToolboxItems	= "Toolbox Items";
		private static readonly int		iToolboxItemsGroup = 1;
		private static readonly int		iToolboxItem = 3;
        private ImageList diagramToolTreeImageList;

		public AlfaToolboxItemSelector(AlfaModelSource aMS)
		{
			ms = aMS;
			InitializeComponent();
			
			// The tree is built from the runtime environment's diagram manager, not from the model
			// source passed in.
			dm	= AlfaRunTimeEnv.ModelSource.DiagramManager;
		}

		public AlfaModelSource	ModelSource { get { return ms; } }

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaToolboxItemSelector));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.treeDiagram = new System.Windows.Forms.TreeView();
            this.diagramToolTreeImageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(312, 408);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 25);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(224, 408);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(80, 25);
            this.btnOk.TabIndex = 8;
            this.btnOk.Text = "OK";
            // 
            // treeDiagram
            // 
            this.treeDiagram.HideSelection = false;
            this.treeDiagram.ImageIndex = 0;
            this.treeDiagram.ImageList = this.diagramToolTreeImageList;
            this.treeDiagram.Location = new System.Drawing.Point(8, 8);
            this.treeDiagram.Name = "treeDiagram";
            this.treeDiagram.SelectedImageIndex = 0;
            this.treeDiagram.Size = new System.Drawing.Size(384, 384);
            this.treeDiagram.Sorted = true;
            this.treeDiagram.TabIndex = 1;
            this.treeDiagram.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.OnBeforeExpand);
            this.treeDiagram.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
            // 
            // diagramToolTreeImageList
            // 
            this.diagramToolTreeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("diagramToolTreeImageList.ImageStream")));
            this.diagramToolTreeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.diagramToolTreeImageList.Images.SetKeyName(0, "");
            this.diagramToolTreeImageList.Images.SetKeyName(1, "");
            this.diagramToolTreeImageList.Images.SetKeyName(2, "");
            this.diagramToolTreeImageList.Images.SetKeyName(3, "");
            this.diagramToolTreeImageList.Images.SetKeyName(4, "");
            this.diagramToolTreeImageList.Images.SetKeyName(5, "");
            this.diagramToolTreeImageList.Images.SetKeyName(6, "");
            this.diagramToolTreeImageList.Images.SetKeyName(7, "");
            this.diagramToolTreeImageList.Images.SetKeyName(8, "");
            // 
            // TorlafenToolboxItemSelector
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(400, 441);
            this.Controls.Add(this.treeDiagram);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AlfaToolboxItemSelector";
            this.Text = "Select Diagram Toolbox Item";
            this.Closed += new System.EventHandler(this.OnClose);
            this.ResumeLayout(false);

		}

		private void OnHelp(object sender, EventArgs e)
		{
		}

		private void OnClose(object sender, EventArgs e)
		{
			// Cancel, or a non-string edit value, leaves editValue as it was.
			if (DialogResult == DialogResult.OK && editValue is string)
			{
				editValue = CreateSourceString();
			}
		}

		private void OnClickCombobox(object sender, EventArgs e)
		{
			CreateTree();
		}

		private string	CreateSourceString()
		{
			TreeNode		node = treeDiagram.SelectedNode;

			// A diagram node's parent is its group node, so the source string pairs the group name
			// with the diagram name.
			if (node != null && node.Tag is AlfaDiagram && node.Parent != null)
				return AlfaDiagramSource.GetSourceString(node.Parent.Text, node.Text);

			return itemSource;
		}

		private void ParseSource(string aDiagramSource)
		{
			diagramSource.Set(aDiagramSource);
		}

		private void SetDialogControls()
		{
			CreateTree();
		}

		private void CreateTree()
		{
			// OK stays disabled until OnAfterSelect sees a diagram node, including one selected by
			// SelectItemSourceNode below.
			btnOk.Enabled = false;
			treeDiagram.BeginUpdate();
			treeDiagram.Nodes.Clear();

			// The string tag is what FindGroupRoot matches to locate this root again.
			TreeNode	root = treeDiagram.Nodes.Add(tagToolboxItems);
            root.Tag = tagToolboxItems;
            root.ImageIndex = iToolboxItemsGroup;
            root.SelectedImageIndex = iToolboxItemsGroup;
            BuildToolboxItemsNodes(root);

            root.Expand();
			// Runs after the nodes exist, because it searches the tree built just above.
			SelectItemSourceNode();
			treeDiagram.EndUpdate();
			treeDiagram.Focus();
		}

		private void BuildToolboxItemsNodes(TreeNode aParentNode)
		{
			for (int i = 0; i < dm.Groups.Count; i++)
			{
				AlfaDiagramGroup group = dm.Groups[i];
				// Only groups flagged as toolbox groups get a node; the others are left out of the
				// tree.
				if (group.Toolbox)
				{
					CreateGroupNode(aParentNode, group);
				}
			}
		}

		private void BuildTemplateDiagramsNodes(TreeNode aParentNode)
		{
			for (int i = 0; i < dm.Groups.Count; i++)
			{
				AlfaDiagramGroup group = dm.Groups[i];
				if (group.Template)
				{
					CreateGroupNode(aParentNode, group);
				}
			}
		}

        private TreeNode CreateDiagramNode(TreeNode aParentNode, AlfaDiagram obj)
        {
            TreeNode node = aParentNode.Nodes.Add(obj.Name);

            node.Tag = obj;
            int	ii = iToolboxItem;
            node.ImageIndex = ii;
            node.SelectedImageIndex = ii;

            return node;
        }

        private TreeNode CreateGroupNode( TreeNode aParentNode, AlfaDiagramGroup obj )
        {
			TreeNode	groupNode = aParentNode.Nodes.Add(obj.Name);
			groupNode.Tag = obj;
			int ii = iToolboxItemsGroup;
			groupNode.ImageIndex = ii;
			groupNode.SelectedImageIndex = ii;

			BuildGroupNode(groupNode, obj);
			return groupNode;
		}

		private void BuildGroupNode( TreeNode aParentNode, AlfaDiagramGroup obj )
		{
			int		ii = iToolboxItem;
			for (int i = 0; i < obj.Diagrams.Count; i++)
			{
				AlfaDiagram		diag = obj.Diagrams[i];
				TreeNode	node = aParentNode.Nodes.Add(diag.Name);
				node.Tag = diag;
				node.ImageIndex = ii;
				node.SelectedImageIndex = ii;
			}
		}

		private void SelectItemSourceNode()
		{
			// Any failed lookup (unknown group, group without a node, unknown diagram) returns
			// with nothing selected, so OK stays disabled.
			AlfaDiagramGroup	group = dm.Groups.FindByName(diagramSource.GroupName);
			if (group != null)
			{
				TreeNode	groupNode = FindGroupNode(group);
				if (groupNode != null)
				{
					groupNode.Expand();
					AlfaDiagram		diagram = group.Diagrams.FindByItemName(diagramSource.DiagramName);
					if (diagram != null)
					{
						for (int i = 0; i < groupNode.Nodes.Count; i++)
						{
							TreeNode	node = groupNode.Nodes[i];
							// Matches by reference to the diagram object stored in the tag, not by
							// node text.
							if (node.Tag == diagram)
							{
								node.EnsureVisible();
								treeDiagram.SelectedNode = node;
								return;
							}
						}
					}
				}
			}
		}

		private TreeNode FindGroupNode(AlfaDiagramGroup	aGroup)
		{
			// Group nodes are searched only as direct children of the toolbox root.
			TreeNode	root = FindGroupRoot(tagToolboxItems);
			if (root != null)
			{
				for (int i = 0; i < root.Nodes.Count; i++)
				{
					TreeNode	node = root.Nodes[i];
					if (node.Tag == aGroup)
					{
						return node;
					}
				}
			}
			return null;
		}

		private TreeNode FindGroupRoot(string tagGroupRoot)
		{
			// Requires CreateTree to have added the root, since Nodes[0] on an empty tree throws.
			TreeNode	root = treeDiagram.Nodes[0];
			// The root is checked first, then its children one level down.
			if (root.Tag is string && ((string)root.Tag) == tagGroupRoot)
			{
				return root;
			}
			for (int i = 0; i < root.Nodes.Count; i++)
			{
				TreeNode	node = root.Nodes[i];
				if (node.Tag is string && ((string)node.Tag) == tagGroupRoot)
				{
					return node;
				}
			}
			return null;
		}

		private void OnBeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
		}

		private void OnAfterSelect(object sender, TreeViewEventArgs e)
		{
			TreeNode		node = treeDiagram.SelectedNode;

			// Root and group nodes carry string or group tags, so selecting them disables OK.
			if ( node != null && node.Tag is AlfaDiagram)
			{
				btnOk.Enabled = true;
			}
			else
			{
				btnOk.Enabled = false;
			}
		}

		/// <summary>
		/// Always reports false, and assignments are ignored.
		/// </summary>
		bool AlfaIDEditor.ReadOnly { get {return false;} set {} }
		IWindowsFormsEditorService AlfaIDEditor.Service { get {return edSvc;} set {edSvc = value;} }
		AlfaObjDescriptor AlfaIDEditor.Descriptor { get {return descriptor;} set {descriptor = value;} }
		AlfaObjPropDescriptor AlfaIDEditor.Property { get {return property;} set {property = value;} }
		/// <summary>
		/// A string value is stored, parsed and then the tree rebuilt, in that order, because
		/// CreateTree's preselection reads the parsed names; non-string values are stored without
		/// touching the tree.
		/// </summary>
		object AlfaIDEditor.EditValue { get {return editValue;} set {editValue = value; if (value is string) {itemSource = (string)value; ParseSource(itemSource); SetDialogControls();}} }
	}
}
