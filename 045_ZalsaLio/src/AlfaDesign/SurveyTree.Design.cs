/*
 * Builds the child nodes of a tree node that shows which classes, properties, property values and
 * column aliases a report uses. It also hosts that tree in a tree-view control that passes
 * selection, focus, double-click and right-click events to a manager object.
 * CreateSemanticAnalyzerNode adds the top node under a parent, then calls
 * BuildSemanticAnalyzerSubnodes, which clears and refills its children from the usage object held
 * in that node's Tag. As each node is built, its Tag is compared with aSelObj, so the caller's ref
 * SelectedNode ends up on the node for the object that was selected before. SurveyTree sets its
 * appearance in the constructor and creates its manager last.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Data;
using System;

namespace AlfaDesign
{
    internal static class SemanticAnalyzerNodesHelper
    {
        /// <summary>
        /// Adds one node per class, with its property nodes and used-value nodes beneath it, then
        /// optionally an aliases branch. When several nodes match aSelObj, the one built last wins.
        /// </summary>
        internal static void BuildSemanticAnalyzerSubnodes(
            TreeNode/*!*/ anAnalyzerNode, object aSelObj, AlfaCore.AlfaModelSource/*!*/ aMs,
            ref TreeNode SelectedNode, bool bCreatePropUsageInAliasesNode)
        {
            // A local is needed because C# forbids using a ref parameter inside a lambda or local
            // function; it is copied to SelectedNode at the end.
            TreeNode selectedNode = null;
            // Clearing first lets an existing node be rebuilt without duplicate children.
            anAnalyzerNode.Nodes.Clear();

            // The node's Tag must already hold a TorlafenReportClassPropertiesUsageInfo; any other
            // type throws InvalidCastException here.
            var reportUsage = (AlfaCore.AlfaReportClassPropertiesUsageInfo)anAnalyzerNode.Tag;
            reportUsage.VisitClassUsageInfo(
                aMs,
                (caption, classUsageInfo) => {
                    var classNode = anAnalyzerNode.Nodes.Add(caption);
                    classNode.Tag = classUsageInfo;
                    classNode.ImageKey = classNode.SelectedImageKey = "Class";
                    // == on object compares references, so only the very same instance as aSelObj
                    // matches.
                    if (classNode.Tag == aSelObj)
                        selectedNode = classNode;
                    // buildPropNode reads classNode.Tag back to get the class usage, so the Tag
                    // must be set before this call.
                    AlfaCore.AlfaReportClassPropertiesUsageInfo.VisitPropertiesUsageInfo(
                        aMs, classUsageInfo, (captionProp, usage) => buildPropNode(captionProp, usage, classNode));
                });

            // The aliases branch appears only when the flag is set and at least one alias usage
            // exists.
            if (bCreatePropUsageInAliasesNode && reportUsage.PropertiesUsageInColumnAliases.Any())
            {
                var colAliasesUsages = reportUsage.PropertiesUsageInColumnAliases;
                var aliasesNode = anAnalyzerNode.Nodes.Add(AlfaCore.Tr.Translate("Aliases"));
                aliasesNode.Tag = colAliasesUsages;
                aliasesNode.ImageKey = aliasesNode.SelectedImageKey = "Workspace";
                if (aliasesNode.Tag == aSelObj)
                    selectedNode = aliasesNode;

                // Sorting by ColumnAlias gives a stable order whatever order the usages come in.
                foreach (var colAliasUsage in colAliasesUsages.OrderBy(al => al.ColumnAlias))
                {
                    var contClassPropList = colAliasUsage.ContainedProperties;
                    string colAliasName = colAliasUsage.ToString();
                    var colAliasNode = aliasesNode.Nodes.Add(colAliasName);
                    colAliasNode.ImageKey = colAliasNode.SelectedImageKey = "MenuButton";
                    colAliasNode.Tag = colAliasUsage;

                    if (colAliasNode.Tag == aSelObj)
                        selectedNode = colAliasNode;

                    // An alias with exactly one property gets no children. With zero the loop adds
                    // nothing, so children appear only for two or more properties.
                    if (contClassPropList.Count != 1)
                    {
                        foreach (var cp in contClassPropList.OrderBy(p => p.ClassName).ThenBy(p => p.PropertyName))
                        {
                            var classPropNode = colAliasNode.Nodes.Add(cp.ClassName + "." + cp.PropertyName);
                            classPropNode.ImageKey = classPropNode.SelectedImageKey = "OwnProperty";
                            classPropNode.Tag = cp;

                            if (classPropNode.Tag == aSelObj)
                                selectedNode = classPropNode;
                        }
                    }
                }
            }

            // The caller's selection is replaced only on a match, so a value set earlier, for
            // example by CreateSemanticAnalyzerNode, is kept otherwise.
            if (selectedNode != null)
                SelectedNode = selectedNode;

            void buildPropNode(
                string caption, AlfaCore.AlfaReportClassPropertiesUsageInfo.ReportPropertyUsageInfo propUsageInfo, TreeNode aParentNode)
            {
                var propNode = aParentNode.Nodes.Add(caption);
                propNode.Tag = propUsageInfo;
                propNode.ImageKey = propNode.SelectedImageKey = "MenuButton";
                if (propNode.Tag == aSelObj)
                    selectedNode = propNode;
                // This cast depends on the parent being a class node whose Tag was set to a
                // ReportClassUsageInfo.
                var classUsage = (AlfaCore.AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo)aParentNode.Tag;
                IEnumerable<string> usedValues = AlfaCore.AlfaReportClassPropertiesUsageInfo.GetUsedPropertyValues(aMs, propUsageInfo, classUsage);
                foreach (var uv in usedValues)
                {
                    var propValNode = propNode.Nodes.Add(uv);
                    propValNode.ImageKey = propValNode.SelectedImageKey = "OwnProperty";
                    propValNode.Tag = Tuple.Create(propUsageInfo, uv);
                    // Object.Equals is used here, not ==, because Tuple.Create makes a new tuple
                    // on every rebuild. Tuple equality compares the components, so an earlier
                    // (usage, value) pair still matches.
                    if (Object.Equals(propValNode.Tag, aSelObj))
                        selectedNode = propValNode;
                }
            }
        }

        /// <summary>
        /// Returns the new top node. SelectedNode may be set by this method and then overwritten by
        /// a deeper match during the subnode build.
        /// </summary>
        internal static TreeNode CreateSemanticAnalyzerNode(TreeNode aParentNode,
            AlfaCore.AlfaReportClassPropertiesUsageInfo propUsageObj, object aSelObj, AlfaCore.AlfaModelSource/*!*/ aMs,
            ref TreeNode SelectedNode, bool bCreatePropUsageInAliasesNode)
        {
            TreeNode newNode = aParentNode.Nodes.Add(AlfaCore.Tr.TranslateMM("Semantic Analysis"));
            newNode.Tag = propUsageObj;
            newNode.ImageKey = newNode.SelectedImageKey = "Workspace";
            if (newNode.Tag == aSelObj)
                SelectedNode = newNode;
            BuildSemanticAnalyzerSubnodes(newNode, aSelObj, aMs, ref SelectedNode, bCreatePropUsageInAliasesNode);
            return newNode;
        }

    }


    public class SurveyTree : AlfaDesignExplorer
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public SurveyTree(BellaTra.AlfaDesignManager/*!*/ aMngr, bool bAllowPublications)
            : base(aMngr)
        {
            InitializeComponent();

            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.Dock = DockStyle.Fill;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.FullRowSelect = true;
            this.HideSelection = false;
            this.Size = new System.Drawing.Size(192, 309);
            this.ImageList = fullImageList;
            this.BackColor = System.Drawing.ColorTranslator.FromHtml("#FFFFF5");
            this.AllowDrop = false;

            // The event handlers below all forward to dtm.
            dtm = new SurveyTreeManager(AlfaCore.AlfaRunTimeEnv.ModelSource, this, bAllowPublications);
        }


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();

            this.LineColor = System.Drawing.Color.Black;
            this.ResumeLayout(false);
        }


        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit dispose, not from a finalizer.
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        protected override void OnGotFocus(System.EventArgs e)
        {
            base.OnGotFocus(e);
            // The selection may be null when no node is selected; it is passed to the manager as
            // is.
            TreeNode n = this.SelectedNode;
            dtm.SetPropertyGridObject(n);
            this.Focus();
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            // Each new selection refreshes the property grid and then its caption, and focus is
            // kept on the tree.
            dtm.SetPropertyGridObject(this.SelectedNode);
            SetGridCaption();
            this.Focus();
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            dtm.OnDoubleClick(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Only a right-click over a node opens a context menu. Clicks elsewhere just get the
            // base behaviour.
            if (e.Button != MouseButtons.Right)
                return;

            TreeNode node = this.GetNodeAt(e.X, e.Y);

            if (node == null)
                return;

            // The clicked node is selected first, so the menu and the property grid both refer to
            // it.
            this.SelectedNode = node;
            // A new menu is built on every right-click and kept in currentContextMenu.
            currentContextMenu = new BellaTra.AlfaContextMenu();
            dtm.FillContextMenu(currentContextMenu, node);
            currentContextMenu.Show(this, new Point(e.X, e.Y));
        }
    }

}
