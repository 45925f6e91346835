/*
 * Shows a modal form for picking a diagram as a source string. The host sets EditValue with a
 * string. The setter parses it into diagramSource, puts two entries in the type combo box, chooses
 * one from StaticDiagram and builds the tree. In "Tool Diagrams" mode the tree has one root with
 * Toolbox Items and Template Diagrams branches, which hold the runtime diagram manager's groups
 * filtered by their Toolbox or Template flag, with each group's diagrams beneath. Node Tags hold
 * the fixed tag string, the group or the diagram, so every lookup compares Tags rather than node
 * text. On an OK close, editValue becomes a source string built from the selected diagram's group
 * and name, or the original string if no diagram is selected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using QuanoLix;
using AlfaCore;
using BellaTra;

namespace AlfaDesign
{
    public class AlfaDiagramSourceEditor : System.Windows.Forms.Form, AlfaIDEditor
    {
		#region private static fields
		/// <summary>
		/// Each string serves as both the text and the Tag of a fixed node, and FindGroupRoot
		/// matches Tags against these values.
		/// </summary>
		private static readonly string tagToolDiagramsRoot = "Tool Diagrams";
        private static readonly string tagToolboxItems     = "Toolbox Items";
        private static readonly string tagTemplateDiagrams = "Template Diagrams";
        private static readonly string tagStaticDiagrams   = "Static diagrams";

        /// <summary>
        /// These are indices into diagramToolTreeImageList. Each node sets both ImageIndex and
        /// SelectedImageIndex, so its icon stays the same when it is selected.
        /// </summary>
        private static readonly int iToolDiagramsRoot     = 0;
        private static readonly int iToolboxItemsGroup    = 1;
        private static readonly int iTemplateDiagramsGroup = 2;
        private static readonly int iToolboxItem          = 3;
        private static readonly int iTemplateDiagram      = 4;
		#endregion
		#region private fields
		 private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;

        private System.Windows.Forms.Design.IWindowsFormsEditorService edSvc;
        private AlfaModelSource                   ms;
        private PrideRen.AlfaObjDescriptor descriptor = null;
        private PrideRen.AlfaObjPropDescriptor property   = null;
        private object                            editValue    = null;
        private System.Windows.Forms.ComboBox cmbDiagramType;
        private System.Windows.Forms.TreeView treeDiagram;
        private System.ComponentModel.IContainer components;
        private AlfaDiagramManager                dm;

        /// <summary>
        /// Keeps the host's raw string, which CreateSourceString returns unchanged when no diagram
        /// node is selected.
        /// </summary>
        private string                            itemSource   = "";
        /// <summary>
        /// Holds the parsed form of itemSource; SetDialogControls and SelectItemSourceNode read
        /// StaticDiagram, GroupName and DiagramName from it.
        /// </summary>
        private AlfaDiagramSource                 diagramSource = new AlfaDiagramSource();
		private System.Windows.Forms.ImageList diagramToolTreeImageList;
        #endregion

        public AlfaDiagramSourceEditor(AlfaModelSource aMS)
        {
            ms = aMS;
            InitializeComponent();
            // Groups come from the runtime model source's diagram manager, not from aMS.
            dm = AlfaRunTimeEnv.ModelSource.DiagramManager;
        }
        public AlfaModelSource ModelSource
        {
            get { return ms; }
        }
        protected override void Dispose( bool disposing )
        {
            if ( disposing ) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaDiagramSourceEditor));
            this.btnHelp = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.cmbDiagramType = new System.Windows.Forms.ComboBox();
            this.treeDiagram = new System.Windows.Forms.TreeView();
            this.diagramToolTreeImageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnHelp.Location = new System.Drawing.Point(396, 474);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(80, 25);
            this.btnHelp.TabIndex = 10;
            this.btnHelp.Text = "Help";
            this.btnHelp.Click += new System.EventHandler(this.OnHelp);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(310, 474);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 25);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(225, 474);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(80, 25);
            this.btnOk.TabIndex = 8;
            this.btnOk.Text = "OK";
            // 
            // cmbDiagramType
            // 
            this.cmbDiagramType.Location = new System.Drawing.Point(26, 17);
            this.cmbDiagramType.Name = "cmbDiagramType";
            this.cmbDiagramType.Size = new System.Drawing.Size(341, 21);
            this.cmbDiagramType.TabIndex = 11;
            this.cmbDiagramType.SelectedValueChanged += new System.EventHandler(this.OnClickCombobox);
            // 
            // treeDiagram
            // 
            this.treeDiagram.HideSelection = false;
            this.treeDiagram.ImageIndex = 0;
            this.treeDiagram.ImageList = this.diagramToolTreeImageList;
            this.treeDiagram.Location = new System.Drawing.Point(26, 42);
            this.treeDiagram.Name = "treeDiagram";
            this.treeDiagram.SelectedImageIndex = 0;
            this.treeDiagram.Size = new System.Drawing.Size(341, 351);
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
            // TorlafenDiagramSourceEditor
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(481, 509);
            this.Controls.Add(this.treeDiagram);
            this.Controls.Add(this.cmbDiagramType);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AlfaDiagramSourceEditor";
            this.Text = "Select Diagram Source";
            this.Closed += new System.EventHandler(this.OnClose);
            this.ResumeLayout(false);

        }
		#region private methods
		private void OnHelp(object sender, EventArgs e)
        {
        }
        private void OnClose(object sender, System.EventArgs e)
        {
            // The rewrite runs only when the host supplied a string; any other edit value, and
            // every Cancel, leaves editValue as the host set it.
            if (base.DialogResult == DialogResult.OK && editValue is string) {
                editValue = CreateSourceString();
            }
        }

        /// <summary>
        /// SelectedValueChanged also fires when SetDialogControls sets SelectedItem in code.
        /// CreateTree clears all nodes first, so repeated builds do not duplicate them.
        /// </summary>
        private void OnClickCombobox(object sender, System.EventArgs e)
        {
            CreateTree();
        }
        private String CreateSourceString()
        {
            System.Windows.Forms.TreeNode selNode = treeDiagram.SelectedNode;
            // Diagram nodes sit directly under group nodes, so the parent's text is the group
            // name. A diagram "Pump" under group "Hydraulics" gives GetSourceString("Hydraulics",
            // "Pump").
            if (selNode != null && selNode.Tag is AlfaDiagram) {
                if (selNode.Parent != null) {
                    return AlfaDiagramSource.GetSourceString(selNode.Parent.Text, selNode.Text);
                }
            }
            return itemSource;
        }
        private void ParseSource(string aDiagramSource)
        {
            diagramSource.Set(aDiagramSource);
        }   
        private void SetDialogControls()
        {
            cmbDiagramType.Items.Add(tagToolDiagramsRoot);
            cmbDiagramType.Items.Add(tagStaticDiagrams);
            // The initial combo choice follows the parsed source: static sources open on "Static
            // diagrams", all others on "Tool Diagrams".
            if (diagramSource.StaticDiagram) {
                cmbDiagramType.SelectedItem = tagStaticDiagrams;
            }
            else {
                cmbDiagramType.SelectedItem = tagToolDiagramsRoot;
            }
            CreateTree();
        }
        private void CreateTree()
        {
            // OK stays disabled until OnAfterSelect sees a diagram node. The selection made by
            // SelectItemSourceNode raises AfterSelect, which enables OK again.
            this.btnOk.Enabled = false;
            treeDiagram.BeginUpdate();
            treeDiagram.Nodes.Clear();
            // For "Static diagrams" no nodes are built, and SelectItemSourceNode does nothing in
            // that mode, so the tree stays empty.
            if ((string) cmbDiagramType.SelectedItem == tagToolDiagramsRoot) {
                System.Windows.Forms.TreeNode groupRoot = treeDiagram.Nodes.Add(tagToolDiagramsRoot);
                groupRoot.Tag = tagToolDiagramsRoot;
                groupRoot.ImageIndex = iToolDiagramsRoot;
                groupRoot.SelectedImageIndex = iToolDiagramsRoot;

                System.Windows.Forms.TreeNode toolboxItemsNode = groupRoot.Nodes.Add(tagToolboxItems);
                toolboxItemsNode.Tag = tagToolboxItems;
                toolboxItemsNode.ImageIndex = iToolboxItemsGroup;
                toolboxItemsNode.SelectedImageIndex = iToolboxItemsGroup;

                System.Windows.Forms.TreeNode templateDiagramsNode = groupRoot.Nodes.Add(tagTemplateDiagrams);
                templateDiagramsNode.Tag = tagTemplateDiagrams;
                templateDiagramsNode.ImageIndex = iTemplateDiagramsGroup;
                templateDiagramsNode.SelectedImageIndex = iTemplateDiagramsGroup;
                // The tree is Sorted, so children appear alphabetically whatever order the groups
                // have in dm.Groups.
                BuildToolboxItemsNodes(toolboxItemsNode); 
                BuildTemplateDiagramsNodes(templateDiagramsNode);
                groupRoot.Expand();
            }
            SelectItemSourceNode();
            treeDiagram.EndUpdate();
            this.treeDiagram.Focus();
        }
        private void BuildToolboxItemsNodes(System.Windows.Forms.TreeNode aParentNode) 
        {
            for (int i = 0; i < dm.Groups.Count; i++) {
                AlfaDiagramGroup g = dm.Groups[i];
                // A group whose Toolbox and Template flags are both set is listed under both
                // branches. FindGroupNode searches only Toolbox Items for such a group.
                if (g.Toolbox) {
                   CreateGroupNode(aParentNode, g);
                }
            }
        }
        private void BuildTemplateDiagramsNodes(System.Windows.Forms.TreeNode aParentNode)
        {
            for (int i = 0; i < dm.Groups.Count; i++) {
                AlfaDiagramGroup g = dm.Groups[i];
                if (g.Template) {
                   CreateGroupNode(aParentNode, g);
                }
            }
        }
        private TreeNode CreateDiagramNode(TreeNode aParentNode, AlfaDiagram obj)
        {
            System.Windows.Forms.TreeNode treeNode = aParentNode.Nodes.Add(obj.Name);
		    treeNode.Tag = obj;
            int image = 0;
            // The icon comes from this diagram's own IsToolbox flag.
            if (obj.IsToolbox) {
                image = iToolboxItem;
            }
            else {
                image = iTemplateDiagram;
            }
            treeNode.ImageIndex = image;
            treeNode.SelectedImageIndex = image;
            return treeNode;
        }
        private System.Windows.Forms.TreeNode CreateGroupNode(System.Windows.Forms.TreeNode aParentNode, AlfaDiagramGroup obj) 
        {
            System.Windows.Forms.TreeNode treeNode = aParentNode.Nodes.Add(obj.Name);
		    treeNode.Tag = obj;
            int image = 0;
            // The group icon follows the group's Toolbox flag, so a group listed only under
            // Template Diagrams gets the template-group icon.
            if (obj.Toolbox) {
                image = iToolboxItemsGroup;
            }
            else {
                image = iTemplateDiagramsGroup;
            }
            treeNode.ImageIndex = image;
            treeNode.SelectedImageIndex = image;
            // Children are added at once, so every group node is fully built before any expand.
            BuildGroupNode(treeNode, obj);
            return treeNode;
        }

        private void BuildGroupNode(TreeNode aParentNode, AlfaDiagramGroup obj) 
        {
            // Every child uses an icon chosen by the group's flag, not by each diagram's
            // IsToolbox.
            int image = 0;
            if (obj.Toolbox) {
                image = iToolboxItem;
            }
            else {
                image = iTemplateDiagram;
            }
            for (int i = 0; i < obj.Diagrams.Count; i++) {
                AlfaDiagram d = obj.Diagrams[i];
                System.Windows.Forms.TreeNode treeNode = aParentNode.Nodes.Add(d.Name);
		        treeNode.Tag = d;
                treeNode.ImageIndex = image;
                treeNode.SelectedImageIndex = image;
            }
        }
        private void SelectItemSourceNode()
        {
            if ((string) cmbDiagramType.SelectedItem == tagToolDiagramsRoot) {
               if (!diagramSource.StaticDiagram) {
                    // The stored source is located in four steps: the group by name, its tree node
                    // by Tag, the diagram by item name, then the child node by Tag. A miss at any
                    // step leaves nothing selected and OK disabled.
                    AlfaDiagramGroup group = dm.Groups.FindByName(diagramSource.GroupName);
                    if (group != null) {
                        System.Windows.Forms.TreeNode groupNode = FindGroupNode(group);
                        if (groupNode != null) {
                            groupNode.Expand();
                            AlfaDiagram diagram = group.Diagrams.FindByItemName(diagramSource.DiagramName);
                            if (diagram != null) {
                                for (int i = 0; i < groupNode.Nodes.Count; i++) {
                                    System.Windows.Forms.TreeNode itemNode = groupNode.Nodes[i];
                                    // Reference equality works because BuildGroupNode stored the
                                    // same objects that group.Diagrams returns.
                                    if (itemNode.Tag == diagram) {
                                        itemNode.EnsureVisible();
                                        treeDiagram.SelectedNode = itemNode;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        private System.Windows.Forms.TreeNode FindGroupNode(AlfaDiagramGroup aGroup)
        {
            System.Windows.Forms.TreeNode groupRoot = null;
            // The branch is chosen by the Toolbox flag, which matches the icon logic in
            // CreateGroupNode.
            if (aGroup.Toolbox) {
                groupRoot = FindGroupRoot(tagToolboxItems);
            }
            else {
                groupRoot = FindGroupRoot(tagTemplateDiagrams);
            }
            if (groupRoot != null) {
                for (int i = 0; i < groupRoot.Nodes.Count; i++) {
                    System.Windows.Forms.TreeNode groupNode = groupRoot.Nodes[i];
                    if (groupNode.Tag == aGroup) {
                        return groupNode;
                    }
                }
            }
            return null;
        }
        private System.Windows.Forms.TreeNode FindGroupRoot(string tagGroupRoot)
        {
            // This expects the root node to exist. It is only reached from SelectItemSourceNode in
            // tool mode, after CreateTree has added that root.
            System.Windows.Forms.TreeNode diagramsRoot = treeDiagram.Nodes[0];
            for (int i = 0; i < diagramsRoot.Nodes.Count; i++) {
                System.Windows.Forms.TreeNode groupRoot = diagramsRoot.Nodes[i];
                    // The type test skips group nodes, whose Tag is a group object rather than a
                    // string.
                    if (groupRoot.Tag is string && (string) groupRoot.Tag == tagGroupRoot) {
                    return groupRoot;
                }
            }
            return null;
        }


        private void OnBeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {
        }
        private void OnAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            System.Windows.Forms.TreeNode selNode = treeDiagram.SelectedNode;
            // Only diagram leaves enable OK. Group nodes carry a TorlafenDiagramGroup or a string
            // Tag.
            if (selNode != null  && selNode.Tag is AlfaDiagram) {
                this.btnOk.Enabled = true;
            }
            else {
                this.btnOk.Enabled = false;
            }
           
        }
		#endregion
		#region TorlafenIDEditor

		bool AlfaIDEditor.ReadOnly
        {
            get { return false;} 
            set { }
        }
        IWindowsFormsEditorService AlfaIDEditor.Service
        {
            get { return edSvc;} 
            set { edSvc = value; }
        } 		
        PrideRen.AlfaObjDescriptor AlfaIDEditor.Descriptor
        {
            get { return descriptor; } 
            set { descriptor = value; } 
        }
        PrideRen.AlfaObjPropDescriptor AlfaIDEditor.Property
        {
            get { return property; } 
            set  { property = value; } 
        }
        object AlfaIDEditor.EditValue
        {
            get { return editValue; }
            set { 
                 editValue = value;
                 // Non-string values are stored, but the combo box and tree are left empty.
                 if (value is string) {
                    itemSource = (string) value;
                    ParseSource(itemSource);
                    SetDialogControls();
                 }
            }
        }
		#endregion

    } // class TorlafenDiagramSourceEditor
} // namespace ZalsaLio
