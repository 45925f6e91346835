/*
 * Provides a modal dialog for editing a node-arc report definition, with a tree on the left and a
 * property grid on the right. Start opens it for a report that already has a view. On load the
 * definition is read from the view's XML and, when a diagram control definition exists, read again
 * from that control's XML, which is then what gets saved. The tree has a root for the report,
 * children for its node and arc queries, and one child per indicator rule; each node's Tag holds
 * the model object, and selecting a node shows a descriptor for that object in the grid. Grid
 * edits, context-menu commands and clipboard pastes change the shared report field and rebuild or
 * relabel the affected nodes, and closing with OK writes the report back as XML.
 */
namespace ITPlanDesign {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;
    using QuanoLix;
    using BellaTra;
    using PrideRen;
    using ITPlan;
    using ITPlanSolution;

    public class NodeArcReportDesigner : ReportDesignerBase {
        /// <summary>
        /// Definition being edited; every tree node's Tag points into it, and a pasted report
        /// replaces it wholesale, so other code must read it through this field rather than keep an
        /// old reference.
        /// </summary>
        private NodeArcReportDef report;
        /// <summary>
        /// Evaluators keyed by evaluation type, built once on load and handed to every indicator
        /// rule descriptor.
        /// </summary>
        private Hashtable evaluatorsHash;

        /// <summary>
        /// Set in OnLoad from the view's assembly class; the two flags are always opposite and are
        /// passed to the report descriptor to choose which options it offers.
        /// </summary>
        private bool _reportSupportsNodesGrouping;
        private bool _reportSupportsBusRouting;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView treeView;
        private System.Windows.Forms.ImageList imageList;
        private BellaTra.AlfaPropertyGrid propGrid;
        private System.Windows.Forms.Panel btnPanel;
        private AlfaButtonControl btnCancel;
        private AlfaButtonControl btnOk;
        private System.Windows.Forms.Panel rightPanel;
        private System.Windows.Forms.Panel objectCaptionPanel;
        private System.Windows.Forms.Label captionLabel;

        /// <summary>
        /// Parameterless form, with no model source or report passed to the base.
        /// </summary>
        public NodeArcReportDesigner() {
            InitializeComponent();
            InitBase(this.propGrid, this.captionLabel);
        }

        /// <summary>
        /// Used by Start; the base keeps the model source and report that OnLoad reads later.
        /// </summary>
        public NodeArcReportDesigner(AlfaCore.AlfaModelSource aMS, AlfaCore.AlfaReport aReport)
            : base(aMS, aReport) {
            InitializeComponent();
            InitBase(this.propGrid, this.captionLabel);
        }

        /// <summary>
        /// Runs the designer modally and disposes it before returning; returns false only when the
        /// dialog result is Cancel, and true for any other result.
        /// </summary>
        public static bool Start(Control aParent, AlfaCore.AlfaModelSource ms, AlfaCore.AlfaReport aReport) {
            // A report with an empty view name has no view definition to read from, so the dialog
            // is refused with an exception instead of opening.
            if (aReport.View == "") {
                throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));
            }
            NodeArcReportDesigner designer = new NodeArcReportDesigner(ms, aReport);
            DialogResult res = designer.ShowDialog(aParent);
            designer.Dispose();
            if (res == DialogResult.Cancel) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The indicator hash is built first because rule descriptors created on selection need it.
        /// </summary>
        private void OnLoad(object sender, EventArgs e) {
            CreateIndicatorsHash();
            this.report = new NodeArcReportDef();
            this.report.ReadXml(alfaReport.ViewDef.XmlDef);
            this.report.Name = alfaReport.Name;


            // A report whose view class is NodeArcReportWithBundling gets node grouping and no bus
            // routing; every other class gets the reverse.
            if (String.Equals(alfaReport.ViewDef.AssemblyClass, typeof(ITPlanSolution.NodeArcReportWithBundling).FullName, StringComparison.InvariantCulture)) {
                _reportSupportsNodesGrouping = true;
                _reportSupportsBusRouting = false;
            } else {
                _reportSupportsNodesGrouping = false;
                _reportSupportsBusRouting = true;
            }


            // The tree is built once from the view definition so the dialog is not empty even when
            // no control definition exists.
            RescanTree(null);

            // When a control definition exists, the report is re-read from its XML and the tree
            // rebuilt, so the editor shows the control's copy instead of the view's.
            controlDef = ITPlanSolution.NodeArcReport.GetDiagramControl(this.alfaReport, this.ms);
            if (controlDef != null) {
                this.report = new NodeArcReportDef();
                this.report.ReadXml(controlDef.XmlDef);
                this.report.Name = alfaReport.Name;
                RescanTree(null);
            }
        }

        /// <summary>
        /// Edits reach the model only here: with an OK result and both a control definition and a
        /// report present, the report is serialized into the control definition; any other case
        /// discards the edits.
        /// </summary>
        private void OnClosing(object sender, FormClosingEventArgs e) {
            if (this.DialogResult == DialogResult.OK) {
                if (this.controlDef != null) {
                    if (this.report != null) {
                        this.controlDef.XmlDef = XmlSerializableUtils.WriteXml(this.report);
                    }
                }
            }
        }

        /// <summary>
        /// Top-level tree nodes; RescanTree clears this and adds the single report root.
        /// </summary>
        public TreeNodeCollection Nodes {
            get {
                return this.treeView.Nodes;
            }
        }

        protected TreeNode SelectedNode {
            get {
                return this.treeView.SelectedNode;
            }
            set {
                this.treeView.SelectedNode = value;
            }
        }

        protected void BeginUpdate() {
            this.treeView.BeginUpdate();
        }

        protected void EndUpdate() {
            this.treeView.EndUpdate();
        }

        protected TreeNode GetNodeAt(Point aPoint) {
            return this.treeView.GetNodeAt(aPoint);
        }

        /// <summary>
        /// Keeps the grid and its caption in step with whatever node the tree selects, including
        /// selections made in code.
        /// </summary>
        private void OnAfterSelect(object sender, TreeViewEventArgs e) {
            SetPropertyGridObject(SelectedNode);
            SetGridCaption(SelectedNode);
        }

        /// <summary>
        /// Rebuilds the whole tree from the report field, selecting the node whose Tag is aSelObj,
        /// or the root when none matches. A failure is not thrown: its message goes into the errors
        /// list and the tree is left as far as it was built.
        /// </summary>
        public void RescanTree(object aSelObj) {
            try {
                // Errors from an earlier rebuild are dropped so the list reflects only this pass.
                this.errors.Clear();
                Cursor cs = this.Cursor;
                this.Cursor = Cursors.WaitCursor;
                BeginUpdate();
                Nodes.Clear();
                // The root is labelled with the report's name and tagged with the report, so
                // SetNodeProperties in BuildReportNode can relabel it.
                reportRoot = Nodes.Add(this.alfaReport.Name);
                reportRoot.Tag = this.report;
                reportRoot.ImageKey = "Report";
                reportRoot.SelectedImageKey = "Report";
                BuildReportNode(reportRoot, report, aSelObj);
                EndUpdate();
                this.Cursor = cs;
                reportRoot.Expand();
                // The selection is set only if building did not already select the node for
                // aSelObj.
                if (SelectedNode == null) {
                    SelectedNode = reportRoot;
                }
                SelectedNode.EnsureVisible();
            } catch (Exception e) {
                EndUpdate();
                errors.Add(e.Message);
            } finally {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Built from the model source; ReportIndicatorRuleDescriptor receives it so a rule can
        /// offer the evaluators for each type.
        /// </summary>
        private void CreateIndicatorsHash() {
            this.evaluatorsHash = ReportIndicatorRuleManager.CreateIndicatorHashByEvaluationType(this.ms);
        }

        /// <summary>
        /// Sets Tag, label and icon from the model object; objects of any other type leave the node
        /// as it was.
        /// </summary>
        private void SetNodeProperties(TreeNode aNode, object aSemObj) {
            ReportQueryDef qd;
            if (aSemObj is NodeArcReportDef) {
                aNode.Tag = aSemObj;
                aNode.Text = ((NodeArcReportDef)(aSemObj)).Name;
                aNode.SelectedImageKey = aNode.ImageKey = "Report";
            } else if ((qd = aSemObj as ReportQueryDef) != null) {
                aNode.Tag = aSemObj;
                aNode.Text = GetQueryNodeText(qd);
                aNode.SelectedImageKey = aNode.ImageKey = GetQueryNodePictureName(qd);
            } else if (aSemObj is ReportIndicatorRule) {
                aNode.Tag = aSemObj;
                aNode.Text = aSemObj.ToString();
                aNode.SelectedImageKey = aNode.ImageKey = "IndicatorRule";
            }
        }

        /// <summary>
        /// Finds where a new rule node goes among the parent's children. With no children the loop
        /// does not run and the result is 0; when the last child holds a query or a rule the result
        /// is the child count, so the node is appended.
        /// </summary>
        private int GetIndicatorNodeInsertPosition(TreeNode aParentNode) {
            int result = 0;
            TreeNodeCollection nodes = aParentNode.Nodes;
            for (int i = nodes.Count - 1; i >= 0; i++) {
                TreeNode node = nodes[i];
                if ((node.Tag is ReportQueryDef) || (node.Tag is ReportIndicatorRule)) {
                    result = i + 1;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Only the query names AQ and NQ are known; any other name throws, which RescanTree turns
        /// into an error entry.
        /// </summary>
        private string GetQueryNodeText(ReportQueryDef anObj) {
            switch (anObj.Name) {
                case "AQ":
                    return SolTr.Translate("Arc Query");
                case "NQ":
                    return SolTr.Translate("Node Query");
                default:
                    throw new AlfaSolutionException(SolTr.Translate("Unexpected query name: '" + anObj.Name + "'"));
            }
        }

        /// <summary>
        /// Icon keys must match names set on the image list in InitializeComponent; AQ maps to
        /// ConnectionQuery and NQ to Sql.
        /// </summary>
        private string GetQueryNodePictureName(ReportQueryDef aQueryDef) {
            switch (aQueryDef.Name) {
                case "AQ":
                    return "ConnectionQuery";
                case "NQ":
                    return "Sql";
                default:
                    throw new AlfaSolutionException(SolTr.Translate("Unexpected query name: '" + aQueryDef.Name + "'"));
            }
        }

        /// <summary>
        /// Children are added in a fixed order: node query, arc query, then one node per indicator
        /// rule in collection order.
        /// </summary>
        private void BuildReportNode(TreeNode aNode, NodeArcReportDef anObj, object aSelObj) {
            aNode.Nodes.Clear();
            SetNodeProperties(aNode, anObj);
            CreateQueryNode(aNode, anObj.NodeQuery, aSelObj);
            CreateQueryNode(aNode, anObj.ArcQuery, aSelObj);
            foreach (ReportIndicatorRule r in anObj.IndicatorRules.Cast<ReportIndicatorRule>()) {
                CreateIndicatorRuleNode(aNode, r, aSelObj);
            }
        }

        /// <summary>
        /// The node is first labelled with the raw query name and then relabelled by BuildQueryNode
        /// through SetNodeProperties.
        /// </summary>
        private void CreateQueryNode(TreeNode aParentNode, ReportQueryDef anObj, object aSelObj) {
            TreeNode node = aParentNode.Nodes.Add(anObj.Name);
            // Selection is by reference, so only the very object passed as aSelObj is selected.
            if (anObj == aSelObj) {
                SelectedNode = node;
            }
            BuildQueryNode(node, anObj);
        }

        private void BuildQueryNode(TreeNode aNode, AlfaCore.AlfaSearchEntry anObj) {
            aNode.Nodes.Clear();
            SetNodeProperties(aNode, anObj);
        }

        /// <summary>
        /// Creates and labels one rule node, selecting it when it is aSelObj; callers pass the new
        /// rule itself to select it after an add or paste.
        /// </summary>
        private void CreateIndicatorRuleNode(TreeNode aParentNode, ReportIndicatorRule anObj, object aSelObj) {
            int pos = GetIndicatorNodeInsertPosition(aParentNode);
            TreeNode node = aParentNode.Nodes.Insert(pos, anObj.Name);
            if (anObj == aSelObj) {
                SelectedNode = node;
            }
            BuildIndicatorRuleNode(node, anObj);
        }

        private void BuildIndicatorRuleNode(TreeNode aNode, ReportIndicatorRule anObj) {
            aNode.Nodes.Clear();
            SetNodeProperties(aNode, anObj);
        }

        /// <summary>
        /// The caption is cleared before the early returns, so a null grid or node leaves it empty.
        /// For report, query and rule tags a descriptor is made and subscribed to OnNodeChanged;
        /// any other tag leaves the grid empty.
        /// </summary>
        private void SetPropertyGridObject(TreeNode aNode) {
            this.captionLabel.Text = "";
            if (this.propGrid == null) {
                return;
            }
            if (aNode == null) {
                return;
            }
            this.propGrid.SelectedObject = null;
            this.captionLabel.Text = aNode.Text;
            PrideRen.AlfaObjDescriptor aod = null;

            switch (aNode.Tag) {
                case NodeArcReportDef rd:
                    // The report descriptor receives both capability flags and is the only one
                    // that also reports method changes.
                    aod = new NodeArcReportDescriptor(this.propGrid, rd, this._reportSupportsNodesGrouping, this._reportSupportsBusRouting);
                    this.propGrid.SelectedObject = aod;
                    aod.OnMemberChangeEvent += OnNodeChanged;
                    aod.OnMethodChangeEvent += OnNodeChanged;
                    break;
                case ReportQueryDef qd:
                    // Query names are fixed to AQ and NQ, so the descriptor hides the name field
                    // and it cannot be edited.
                    aod = new ReportQueryBaseDescriptor(this.propGrid, qd);
                    ((ReportQueryBaseDescriptor)(aod)).NameVisible = false;
                    this.propGrid.SelectedObject = aod;
                    aod.OnMemberChangeEvent += OnNodeChanged;
                    break;
                case ReportIndicatorRule ir:
                    aod = new ReportIndicatorRuleDescriptor(this.propGrid, ir, this.evaluatorsHash);
                    this.propGrid.SelectedObject = aod;
                    aod.OnMemberChangeEvent += OnNodeChanged;
                    break;
            }
        }

        /// <summary>
        /// Runs after any grid edit. Objects with tech info are marked changed, and the node is
        /// relabelled only when a property that feeds its label changes.
        /// </summary>
        public void OnNodeChanged(object sender, PrideRen.AlfaDEventArgs e) {
            TreeNode node = SelectedNode;
            if (node == null) {
                return;
            }
            object tag = SelectedNode.Tag;
            if (tag is QuanoLix.IIxviDexInfo) {
                ((IIxviDexInfo)tag).TechInfo.ChangeTechInfo();
            }
            if (e.Property.Name == "Name" || e.Property.Name == "ClassName" || e.Property.Name == "MapName") {
                BeginUpdate();
                SetNodeProperties(SelectedNode, node.Tag);
                EndUpdate();
            }
            // Refresh redraws the grid so values derived from the edited property are shown.
            this.propGrid.Refresh();
        }

        /// <summary>
        /// Right-click first selects the node under the cursor, so every menu handler works on
        /// SelectedNode. Report nodes get Add New Indicator Rule, every node gets Copy and Paste,
        /// and only rule nodes get Delete.
        /// </summary>
        private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (e.Button != System.Windows.Forms.MouseButtons.Right) {
                return;
            }
            TreeNode node = GetNodeAt(new Point(e.X, e.Y));
            if (node == null) {
                return;
            }
            SelectedNode = node;
            currentContextMenu = new AlfaContextMenu();
            AlfaUniEntry entry = null;
            if (node.Tag is NodeArcReportDef) {
                entry = new BellaTra.AlfaUniEntry("addNewIndicatorRule", SolTr.Translate("Add New Indicator Rule"), null, false);
                // Delegate.Combine appends the handler to any handler the entry already has,
                // rather than replacing it.
                entry.Handler = (BellaTra.ActionHandler)Delegate.Combine(entry.Handler, new BellaTra.ActionHandler(CmAddNewIndicatorRule));
                currentContextMenu.Entries.Add(entry);
                currentContextMenu.Entries.Add(BellaTra.AlfaMenuManager.CreateSeparatorEntry());
            }

            entry = BellaTra.AlfaMenuManager.CreateCopyEntry();
            entry.Handler = (BellaTra.ActionHandler)Delegate.Combine(entry.Handler, new BellaTra.ActionHandler(CmCopy));
            entry.Enabler = (BellaTra.ItemEnabler)Delegate.Combine(entry.Enabler, new BellaTra.ItemEnabler(CeCopy));
            currentContextMenu.AddEntry(entry);
            entry = BellaTra.AlfaMenuManager.CreatePasteEntry();
            entry.Handler = (BellaTra.ActionHandler)Delegate.Combine(entry.Handler, new BellaTra.ActionHandler(CmPaste));
            entry.Enabler = (BellaTra.ItemEnabler)Delegate.Combine(entry.Enabler, new BellaTra.ItemEnabler(CePaste));
            currentContextMenu.AddEntry(entry);
            if (node.Tag is ReportIndicatorRule) {
                entry = BellaTra.AlfaMenuManager.CreateDeleteEntry();
                entry.Handler = (BellaTra.ActionHandler)Delegate.Combine(entry.Handler, new BellaTra.ActionHandler(CmDelete));
                entry.Enabler = (BellaTra.ItemEnabler)Delegate.Combine(entry.Enabler, new BellaTra.ItemEnabler(CeDelete));
                currentContextMenu.AddEntry(entry);
            }
            currentContextMenu.Show(this, new Point(e.X, e.Y));
        }

        /// <summary>
        /// Delete is enabled under the same rule as Copy: the selected node's Tag must be
        /// XML-serializable.
        /// </summary>
        private void CeDelete(AlfaUniEntry entry) {
            CeCopy(entry);
        }

        /// <summary>
        /// The rule is removed from the report's collection before its tree node, and only after
        /// the user confirms.
        /// </summary>
        private void CmDelete(AlfaUniEntry entry) {
            TreeNode thisNode = this.SelectedNode;
            ReportIndicatorRule inod = thisNode?.Tag as ReportIndicatorRule;
            if (inod == null) {
                return;
            }
            bool ok = AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the indicator rule?"));
            if (!ok) {
                return;
            }
            this.report.IndicatorRules.RemoveObject(inod);
            DeleteOneNode(thisNode);
        }

        /// <summary>
        /// After removal the next sibling is selected, or the parent when the node was last, so the
        /// grid keeps showing an object.
        /// </summary>
        private void DeleteOneNode(TreeNode aNode) {
            BeginUpdate();
            TreeNode next = aNode.NextNode;
            if (next == null) {
                next = aNode.Parent;
            }
            aNode.Remove();
            if (next != null) {
                SelectedNode = next;
                SelectedNode.EnsureVisible();
            }
            EndUpdate();
        }

        /// <summary>
        /// SelectedNode is the report node chosen by the right-click, since only that node's menu
        /// has this command. The name comes from GetUniqueName with the base "Indicator Rule", so
        /// repeated adds do not collide.
        /// </summary>
        private void CmAddNewIndicatorRule(AlfaUniEntry entry) {
            if (this.SelectedNode == null) {
                return;
            }
            NameableObjectArray arr = this.report.IndicatorRules;
            ReportIndicatorRule ir = new ReportIndicatorRule();
            ir.Name = arr.GetUniqueName("Indicator Rule");
            arr.Add(ir);
            BeginUpdate();
            // Passing the new rule as the selection target makes its node selected.
            CreateIndicatorRuleNode(this.SelectedNode, ir, ir);
            this.SelectedNode?.EnsureVisible();
            EndUpdate();
            // Called directly so the grid shows the new rule as soon as the node is added.
            SetPropertyGridObject(SelectedNode);
        }

        // tree drag & drop
        protected void OnDoubleClick(object sender, EventArgs e) {
        }

        private void OnItemDrag(object sender, ItemDragEventArgs e) {
        }

        /// <summary>
        /// Every drag entering the tree is shown with the Move effect, whatever data it carries.
        /// </summary>
        protected void OnDragEnter(object sender, DragEventArgs e) {
            e.Effect = DragDropEffects.Move;
        }

        protected void OnDragLeave(object sender, EventArgs e) {
        }

        private void OnDragOver(object sender, DragEventArgs e) {
        }

        private void OnDragDrop(object sender, DragEventArgs e) {
        }

        //Methods for CopyPasteDelete

        private void CmCopy(AlfaUniEntry anEntry) {
            // Serializes the selected node's object inside a DefFragment element and puts the text
            // on the clipboard. A Tag that is not IAlfaXmlSerializable gives an empty fragment; a
            // write failure shows a warning and leaves the text empty.
            string text = "";
            AlfaXmlWriter writer = null;
            try {
                TreeNode node = SelectedNode;
                if (node == null) {
                    return;
                }
                StringWriter sw = new StringWriter();
                writer = new AlfaXmlWriter(sw);
                writer.WriteStartDocument();
                writer.WriteStartElement("DefFragment");
                if (node.Tag is IAlfaXmlSerializable) {
                    ((IAlfaXmlSerializable)node.Tag).WriteXml(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                text = sw.ToString();
            } catch (Exception ex) {
                AlfaGui.ShowWarning(ex.Message);
            } finally {
                if (writer != null) {
                    writer.Close();
                }
            }
            try {
                // Passing true for copy keeps the text on the clipboard after the application
                // exits.
                Clipboard.SetDataObject(text, true);
            } catch (Exception ex) {
                AlfaGui.ShowWarning(ex.Message);
            }
        }

        /// <summary>
        /// Copy is enabled only when a node is selected and its Tag can write itself as XML.
        /// </summary>
        private void CeCopy(AlfaUniEntry entry) {
            bool isOn = false;
            TreeNode node = SelectedNode;
            if (node != null && node.Tag != null) {
                if (node.Tag is IAlfaXmlSerializable) {
                    isOn = true;
                }
            }
            entry.Enabled = isOn;
        }

        /// <summary>
        /// Paste is enabled when a node is selected and the clipboard holds text; any clipboard
        /// access error is ignored and leaves Paste disabled, and the XML is not checked here.
        /// </summary>
        private void CePaste(AlfaUniEntry entry) {
            bool isOn = false;
            if (SelectedNode != null) {
                try {
                    IDataObject data = Clipboard.GetDataObject();
                    if (data.GetDataPresent(DataFormats.Text)) {
                        isOn = true;
                    }
                } catch {
                }
            }
            entry.Enabled = isOn;
        }

        /// <summary>
        /// Reads the clipboard text as XML and sends it to the paste routine for the selected
        /// node's Tag type; any error, including malformed XML, is shown as a warning and the
        /// reader is closed.
        /// </summary>
        private void CmPaste(AlfaUniEntry anEntry) {
            XmlTextReader reader = null;
            try {
                TreeNode node = SelectedNode;
                if (node == null) {
                    return;
                }
                IDataObject data = Clipboard.GetDataObject();
                // Unicode text is tried before plain text; with neither, nothing happens.
                if (data.GetDataPresent(DataFormats.UnicodeText)) {
                    reader = new XmlTextReader(new StringReader((string)data.GetData(DataFormats.UnicodeText)));
                } else if (data.GetDataPresent(DataFormats.Text)) {
                    reader = new XmlTextReader(new StringReader((string)data.GetData(DataFormats.Text)));
                } else {
                    return;
                }
                // With no resolver, external DTDs and entities named in the pasted XML are not
                // fetched.
                reader.XmlResolver = null;

                if (node.Tag is NodeArcReportDef) {
                    PasteInReport(reader, node);
                } else if (node.Tag is ReportQueryDef) {
                    PasteInReportQuery(reader, node);
                } else if (node.Tag is ReportIndicatorRule) {
                    PasteInIndicatorRule(reader, node);
                }
            } catch (Exception ex) {
                AlfaGui.ShowWarning(ex.Message);
            } finally {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Replaces the selected rule with the first IndicatorRule element in the pasted XML. The
        /// new rule keeps the old rule's name and index in the collection, so ordering and names
        /// stay unchanged.
        /// </summary>
        private void PasteInIndicatorRule(XmlTextReader reader, TreeNode aNode) {
            NameableObjectArray arr = this.report.IndicatorRules;
            ReportIndicatorRule oldIr = (ReportIndicatorRule)(aNode.Tag);
            // The reader scans forward past wrappers such as the DefFragment element written by
            // CmCopy.
            while (reader.Read()) {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "IndicatorRule") {
                    bool ok = AlfaGui.ShowWarningYesNo("Would you like to replace the content of the indicator rule?");
                    if (!ok) {
                        return;
                    }
                    ReportIndicatorRule ir = new ReportIndicatorRule();
                    ir.ReadXml(reader);
                    ir.Name = oldIr.Name;
                    int index = arr.IndexOfObject(oldIr);
                    arr.RemoveAt(index);
                    arr.Insert(index, ir);
                    BeginUpdate();
                    BuildIndicatorRuleNode(aNode, ir);
                    EndUpdate();
                    SetPropertyGridObject(this.SelectedNode);

                    return;
                }
            }
            // Reached when the XML has no IndicatorRule element.
            AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
        }

        /// <summary>
        /// Accepts the first element that is either a whole report, which replaces the current one
        /// after confirmation, or an indicator rule, which is appended as a new rule without
        /// asking.
        /// </summary>
        private void PasteInReport(XmlReader reader, TreeNode aNode) {
            NodeArcReportDef oldDef = (((aNode.Tag)) as NodeArcReportDef);
            while (reader.Read()) {
                if (reader.NodeType == XmlNodeType.Element) {
                    // The report keeps its current name; BuildReportNode stores the new definition
                    // in the node's Tag, so the tree, the report field and what OnClosing saves
                    // all refer to the same object.
                    if (reader.Name == "NodeArcReportDef") {
                        bool ok = AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report?");
                        if (!ok) {
                            return;
                        }
                        NodeArcReportDef def = new NodeArcReportDef();
                        def.ReadXml(reader);
                        def.Name = oldDef.Name;
                        this.report = def;
                        BeginUpdate();
                        BuildReportNode(aNode, def, def);
                        EndUpdate();
                        SetPropertyGridObject(this.SelectedNode);

                        return;
                    } else if (reader.Name == "IndicatorRule") {
                        // A pasted rule's name is made unique: pasting a rule whose name already
                        // exists gives it a different name from GetUniqueName before it is added.
                        ReportIndicatorRule ir = new ReportIndicatorRule();
                        ir.ReadXml(reader);
                        NameableObjectArray arr = this.report.IndicatorRules;
                        ir.Name = arr.GetUniqueName(ir.Name);
                        arr.Add(ir);
                        BeginUpdate();
                        CreateIndicatorRuleNode(aNode, ir, ir);
                        EndUpdate();
                        SetPropertyGridObject(this.SelectedNode);
                        return;
                    }
                }
            }
            // Reached when the XML has neither a report nor a rule element.
            AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
        }

        /// <summary>
        /// Replaces the selected query with the first Query element in the pasted XML, keeping the
        /// old name (AQ or NQ) so labels and icons still resolve.
        /// </summary>
        private void PasteInReportQuery(XmlReader reader, TreeNode aNode) {
            ReportQueryDef qDef = (ReportQueryDef)aNode.Tag;
            while (reader.Read()) {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query") {
                    bool ok = AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report query?");
                    if (!ok) {
                        return;
                    }
                    ReportQueryDef qd = new ReportQueryDef();
                    qd.ReadXml(reader);
                    qd.Name = qDef.Name;
                    // The slot is chosen by reference: a query that is the arc query replaces
                    // ArcQuery, and any other replaces NodeQuery.
                    if (qDef == this.report.ArcQuery) {
                        this.report.ArcQuery = qd;
                    } else {
                        this.report.NodeQuery = qd;
                    }
                    BeginUpdate();
                    BuildQueryNode(aNode, qd);
                    EndUpdate();
                    SetPropertyGridObject(SelectedNode);
                    return;
                }
            }
            // Reached when the XML has no Query element.
            AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
        }



        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // Disposes the designer-created components, such as the image list, before the base
            // form is disposed.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NodeArcReportDesigner));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.treeView = new System.Windows.Forms.TreeView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.rightPanel = new System.Windows.Forms.Panel();
            this.propGrid = new BellaTra.AlfaPropertyGrid();
            this.objectCaptionPanel = new System.Windows.Forms.Panel();
            this.captionLabel = new System.Windows.Forms.Label();
            this.btnPanel = new System.Windows.Forms.Panel();
            this.btnCancel = new BellaTra.AlfaButtonControl();
            this.btnOk = new BellaTra.AlfaButtonControl();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.rightPanel.SuspendLayout();
            this.objectCaptionPanel.SuspendLayout();
            this.btnPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.treeView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.rightPanel);
            this.splitContainer1.Size = new System.Drawing.Size(834, 482);
            this.splitContainer1.SplitterDistance = 312;
            this.splitContainer1.TabIndex = 0;
            // 
            // treeView
            // 
            this.treeView.AllowDrop = true;
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.ImageIndex = 0;
            this.treeView.ImageList = this.imageList;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.SelectedImageIndex = 0;
            this.treeView.Size = new System.Drawing.Size(312, 482);
            this.treeView.TabIndex = 0;
            this.treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnItemDrag);
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
            this.treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
            this.treeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
            this.treeView.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
            this.treeView.DragLeave += new System.EventHandler(this.OnDragLeave);
            this.treeView.DoubleClick += new System.EventHandler(this.OnDoubleClick);
            this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "Report");
            this.imageList.Images.SetKeyName(1, "Cell");
            this.imageList.Images.SetKeyName(2, "ColorRule");
            this.imageList.Images.SetKeyName(3, "IndicatorRule");
            this.imageList.Images.SetKeyName(4, "Item");
            this.imageList.Images.SetKeyName(5, "Sql_v10_1");
            this.imageList.Images.SetKeyName(6, "SizeRule");
            this.imageList.Images.SetKeyName(7, "Sql");
            this.imageList.Images.SetKeyName(8, "ConnectionQuery");
            // 
            // rightPanel
            // 
            this.rightPanel.Controls.Add(this.propGrid);
            this.rightPanel.Controls.Add(this.objectCaptionPanel);
            this.rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rightPanel.Location = new System.Drawing.Point(0, 0);
            this.rightPanel.Name = "rightPanel";
            this.rightPanel.Size = new System.Drawing.Size(518, 482);
            this.rightPanel.TabIndex = 1;
            // 
            // propGrid
            // 
            this.propGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propGrid.LineColor = System.Drawing.SystemColors.ControlDark;
            this.propGrid.Location = new System.Drawing.Point(0, 29);
            this.propGrid.ModelSource = null;
            this.propGrid.Name = "propGrid";
            this.propGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.propGrid.Size = new System.Drawing.Size(518, 453);
            this.propGrid.TabIndex = 0;
            this.propGrid.ToolbarVisible = false;
            // 
            // objectCaptionPanel
            // 
            this.objectCaptionPanel.Controls.Add(this.captionLabel);
            this.objectCaptionPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.objectCaptionPanel.Location = new System.Drawing.Point(0, 0);
            this.objectCaptionPanel.Name = "objectCaptionPanel";
            this.objectCaptionPanel.Size = new System.Drawing.Size(518, 29);
            this.objectCaptionPanel.TabIndex = 0;
            // 
            // captionLabel
            // 
            this.captionLabel.AutoSize = true;
            this.captionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.captionLabel.Location = new System.Drawing.Point(7, 6);
            this.captionLabel.Name = "captionLabel";
            this.captionLabel.Size = new System.Drawing.Size(0, 13);
            this.captionLabel.TabIndex = 0;
            // 
            // btnPanel
            // 
            this.btnPanel.Controls.Add(this.btnCancel);
            this.btnPanel.Controls.Add(this.btnOk);
            this.btnPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.btnPanel.Location = new System.Drawing.Point(0, 482);
            this.btnPanel.Name = "btnPanel";
            this.btnPanel.Size = new System.Drawing.Size(834, 57);
            this.btnPanel.TabIndex = 4;
            // 
            // btnCancel
            // 
            this.btnCancel.Active = false;
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
            this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.DrawPictureFrame = true;
            this.btnCancel.DropDownList = null;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Font = new System.Drawing.Font("Arial", 8.25F);
            this.btnCancel.Location = new System.Drawing.Point(742, 20);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Picture = null;
            this.btnCancel.PopupAlignment = System.Windows.Forms.DockStyle.Bottom;
            this.btnCancel.PushButton = false;
            this.btnCancel.Size = new System.Drawing.Size(80, 25);
            this.btnCancel.StringAlignment = System.Drawing.StringAlignment.Center;
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Type = BellaTra.AlfaButtonControlType.Simple;
            this.btnCancel.UserData = null;
            this.btnCancel.UseVisualStyleBackColor = false;
            // 
            // btnOk
            // 
            this.btnOk.Active = false;
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
            this.btnOk.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.DrawPictureFrame = true;
            this.btnOk.DropDownList = null;
            this.btnOk.FlatAppearance.BorderSize = 0;
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOk.Font = new System.Drawing.Font("Arial", 8.25F);
            this.btnOk.Location = new System.Drawing.Point(657, 20);
            this.btnOk.Name = "btnOk";
            this.btnOk.Picture = null;
            this.btnOk.PopupAlignment = System.Windows.Forms.DockStyle.Bottom;
            this.btnOk.PushButton = false;
            this.btnOk.Size = new System.Drawing.Size(80, 25);
            this.btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
            this.btnOk.TabIndex = 9;
            this.btnOk.Text = "OK";
            this.btnOk.Type = BellaTra.AlfaButtonControlType.Simple;
            this.btnOk.UserData = null;
            this.btnOk.UseVisualStyleBackColor = false;
            // 
            // NodeArcReportDesigner
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(834, 539);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.btnPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "NodeArcReportDesigner";
            this.Text = "Node-Arc Report Assistant";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.rightPanel.ResumeLayout(false);
            this.objectCaptionPanel.ResumeLayout(false);
            this.objectCaptionPanel.PerformLayout();
            this.btnPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
