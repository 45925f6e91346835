using System;
using System.Linq;
using System.Windows.Forms;
using AlfaCore;
using BellaTra;
using ITPlanSolution;
using PrideRen;

namespace ITPlanDesign.CustomReports
{
    /// <summary>
    /// The options page of the editable class view designer: a tree with the report as root and,
    /// below it, the fields that can have options; the selected node's options are edited in the
    /// property grid beside the tree (the report's in EditableClassViewReportOptionsDescriptor, a
    /// field's in EditableClassViewFieldOptionsDescriptor).
    /// </summary>
    public class EditableClassViewOptionsControl : UserControl
    {
        public AlfaModelSource ms;
        public EditableClassViewReportDef reportDef;

        private readonly SplitContainer splitContainer;
        private readonly TreeView optionsTree;
        private readonly AlfaPropertyGrid propGrid;

        public EditableClassViewOptionsControl()
        {
            splitContainer = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 250 };
            optionsTree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            propGrid = new AlfaPropertyGrid { Dock = DockStyle.Fill };
            splitContainer.Panel1.Controls.Add(optionsTree);
            splitContainer.Panel2.Controls.Add(propGrid);
            Controls.Add(splitContainer);
            optionsTree.AfterSelect += OnAfterSelect;
        }

        /// <summary>Text of the root node (the report's name).</summary>
        public string RootNodeName { get; set; } = "";

        /// <summary>Narrows the fields listed below the root; null lists every field that has options.</summary>
        public Func<EditableClassViewReportDef.EditableClassViewFieldDef, bool> FieldDefHasOptionsFunc { get; set; }

        /// <summary>The grid that edits the selected node's options.</summary>
        public AlfaPropertyGrid PropGrid
        {
            get { return propGrid; }
        }

        /// <summary>
        /// Builds the tree again from the report's design-time fields with options. With
        /// bKeepSelection the node of the field selected before is selected again (the root when
        /// that field is gone); otherwise the root is selected.
        /// </summary>
        public void RescanOptionsTree(bool bKeepSelection)
        {
            string selectedField = bKeepSelection ? (optionsTree.SelectedNode?.Tag as EditableClassViewReportDef.EditableClassViewFieldDef)?.Name : null;
            optionsTree.BeginUpdate();
            try
            {
                optionsTree.Nodes.Clear();
                if (reportDef == null)
                    return;
                TreeNode root = optionsTree.Nodes.Add(RootNodeName);
                root.Tag = reportDef;
                TreeNode select = root;
                var fields = reportDef.GetFieldsWithOptionsDesignTime() ?? Enumerable.Empty<EditableClassViewReportDef.EditableClassViewFieldDef>();
                foreach (var fieldDef in fields.Where(FieldDefHasOptionsFunc ?? (fd => true)))
                {
                    TreeNode node = root.Nodes.Add(fieldDef.CaptionDesignTime);
                    node.Tag = fieldDef;
                    if (selectedField != null && fieldDef.Name == selectedField)
                        select = node;
                }
                root.Expand();
                optionsTree.SelectedNode = select;
            }
            finally
            {
                optionsTree.EndUpdate();
            }
        }

        private void OnAfterSelect(object sender, TreeViewEventArgs e)
        {
            propGrid.ModelSource = ms;
            switch (e.Node?.Tag)
            {
                case EditableClassViewReportDef def:
                    propGrid.SelectedObject = new EditableClassViewReportOptionsDescriptor(propGrid, def);
                    break;
                case EditableClassViewReportDef.EditableClassViewFieldDef fieldDef:
                    propGrid.SelectedObject = new EditableClassViewFieldOptionsDescriptor(propGrid, fieldDef);
                    break;
                default:
                    propGrid.SelectedObject = null;
                    break;
            }
        }
    }
}
