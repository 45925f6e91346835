/*
 * A modal Windows Forms dialog edits an aspect-indicators report definition that is stored as XML
 * inside the first Presentation/DataSet control of the report's view. On load the XML is read into
 * an AspectIndicatorsReportDef and shown as a tree: the report, three query groups (aspects,
 * indicator types, objects) and their queries. Selecting a node puts a descriptor for it into the
 * property grid, and the descriptor's change events come back through OnNodeChanged to relabel or
 * rebuild nodes. A right-click menu adds, cuts, copies, pastes and deletes entries, moving
 * fragments through the clipboard as XML text. All edits act on the in-memory definition, which is
 * written back to the control only when the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BellaTra;
using System.Drawing;
using AlfaPres = PrideRen;
using AlfaPresCore = PrideRen;
using AlfaCom = QuanoLix;
using ITPlanSolution;
using System.IO;
using System.Data;
using System.Xml;

namespace ITPlanDesign
{
    //class for designing a report
    public class AspectIndicatorsReportDesigner : ReportDesignerBase
    {
        //
        // Data members
        //
        private AspectIndicatorsReportDef report;

        /// <summary>
        /// Owns the image list, so Dispose can release it together with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;
        /// <summary>
        /// Left pane: each node's Tag holds the definition object it stands for, and the menu,
        /// paste and delete logic branch on that Tag's runtime type.
        /// </summary>
        private System.Windows.Forms.TreeView treeView;
        private System.Windows.Forms.ImageList imageList;
        /// <summary>
        /// Right pane: shows a descriptor wrapping the selected node's object rather than the
        /// object itself.
        /// </summary>
        private AlfaPropertyGrid propGrid;
        private System.Windows.Forms.Panel btnPanel;
        private AlfaButtonControl btnCancel;
        private AlfaButtonControl btnOk;
        private System.Windows.Forms.Panel rightPanel;
        private System.Windows.Forms.Panel objectCaptionPanel;
        private System.Windows.Forms.Label captionLabel;

        public AspectIndicatorsReportDesigner()
        {
            InitializeComponent();
            // Both constructors hand the grid and caption label to the base class after the
            // controls exist, so InitializeComponent must run first.
            InitBase(propGrid, captionLabel);
        }
        public AspectIndicatorsReportDesigner(AlfaCore.AlfaModelSource aMS, AlfaCore.AlfaReport aReport)
            : base(aMS, aReport)
        {
            InitializeComponent();
            InitBase(propGrid, captionLabel);
        }
        /// <summary>
        /// Runs the designer modally and returns true unless it closed with Cancel, which includes
        /// the Cancel button, Escape and the window's close box.
        /// </summary>
        public static bool Start(Control aParent, AlfaCore.AlfaModelSource ms, AlfaCore.AlfaReport aReport)
        {
            // A report without a view name is rejected before any window is created.
            if (aReport.View == "")
                throw new AlfaCom.AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));

            var wnd = new AspectIndicatorsReportDesigner(ms, aReport);
            bool ok = wnd.ShowDialog(aParent) != DialogResult.Cancel;
            // The form is disposed here, after its result has been read.
            wnd.Dispose();
            return ok;
        }

        #region Overrides

        /// <summary>
        /// Finds the definition's XML in the report view, creating a custom view when the report
        /// has none, and builds the tree from it.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            // extract reportview controls
            AlfaCom.AlfaViewDef view = alfaReport.ViewDef;
            if (view == null)
                view = alfaReport.CreateCustomReportView(ms);

            AlfaCom.AlfaControlDefArray list = view.GetAllControls();
            for (int i = 0; i < list.Count; ++i)
            {
                AlfaCom.AlfaControlDef ctrl = list[i];
                // Only the first control with Type "Presentation" and SubType "DataSet" is used;
                // the break stops at that match.
                if (ctrl.Type.Equals("Presentation") && ctrl.SubType.Equals("DataSet"))
                {
                    this.controlDef = ctrl;
                    break;
                }
            }

            // With no matching control, report stays null and the tree stays empty, and OnClosing
            // then writes nothing back.
            if (controlDef != null)
            {
                report = new AspectIndicatorsReportDef();
                report.ReadXml(controlDef.XmlDef);
                RescanTree(null);
            }
        }

        /// <summary>
        /// The definition is serialized back into the control only on OK; on cancel the in-memory
        /// edits are simply dropped.
        /// </summary>
        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult == DialogResult.OK && controlDef != null && report != null)
                controlDef.XmlDef = AlfaCom.XmlSerializableUtils.WriteXml(report);
        }
        #endregion

        #region Tree Support

        public TreeNodeCollection Nodes
        {
            get { return treeView.Nodes; }
        }

        protected TreeNode SelectedNode
        {
            get { return treeView.SelectedNode; }
            set { treeView.SelectedNode = value; }
        }

        protected void BeginUpdate()
        {
            treeView.BeginUpdate();
        }

        protected void EndUpdate()
        {
            treeView.EndUpdate();
        }

        protected TreeNode GetNodeAt(Point aPoint)
        {
            return treeView.GetNodeAt(aPoint);
        }

        private void OnAfterSelect(object sender, TreeViewEventArgs e)
        {
            SetPropertyGridObject(SelectedNode);
            SetGridCaption(SelectedNode);
        }

        /// <summary>
        /// Rebuilds the whole tree from the current report and selects the node whose object is
        /// aSelObj, falling back to the root.
        /// </summary>
        public void RescanTree(object aSelObj)
        {
            try
            {
                // Exceptions during the rebuild are collected into the inherited errors list
                // instead of propagating to the caller.
                errors.Clear();
                System.Windows.Forms.Cursor savedCursor = this.Cursor;
                this.Cursor = Cursors.WaitCursor;

                BeginUpdate();
                Nodes.Clear();

                // The root is labelled with the report name here, but BuildReportNode then calls
                // SetNodeProperties, which replaces the text with the translated word "Report".
                reportRoot = Nodes.Add(alfaReport.Name);
                reportRoot.Tag = this.report;

                reportRoot.ImageKey = "Report";
                reportRoot.SelectedImageKey = "Report";

                BuildReportNode(reportRoot, report, aSelObj);

                EndUpdate();
                this.Cursor = savedCursor;

                reportRoot.Expand();

                if (SelectedNode == null)
                    SelectedNode = reportRoot;
                // SelectedNode may have been set during the build by a Create*Node call whose
                // object matched aSelObj.
                SelectedNode.EnsureVisible();
            }
            catch (Exception e)
            {
                EndUpdate();
                errors.Add(e.Message);
            }
            finally
            {
                // The cursor ends as Default in every case, whatever savedCursor held.
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Sets a node's Tag, label and icon key from the runtime type of the object; an object of
        /// any other type leaves the node unchanged.
        /// </summary>
        private void SetNodeProperties(TreeNode aNode, Object aSemObj)
        {
            if (aSemObj is AspectIndicatorsReportDef)
            {
                var classObj = aSemObj as AspectIndicatorsReportDef;
                aNode.Tag = classObj;
                aNode.Text = AlfaCore.Tr.TranslateMM("Report");
                aNode.ImageKey = "Report";
                aNode.SelectedImageKey = "Report";
            }
            else if (aSemObj is CustomMatrixReportDef.SqlGroup)
            {
                var sqlGroup = aSemObj as CustomMatrixReportDef.SqlGroup;
                aNode.Tag = sqlGroup;
                aNode.Text = sqlGroup.Name;
                aNode.ImageKey = "Item";
                aNode.SelectedImageKey = "Item";
            }
            else if (aSemObj is AlfaPres.ReportQueryDef)
            {
                var queryObj = aSemObj as AlfaPres.ReportQueryDef;
                aNode.Tag = queryObj;
                // Query nodes are labelled with the query's ToString, while the Create*Node
                // methods first add them under the query's Name.
                aNode.Text = queryObj.ToString();
                aNode.ImageKey = "Sql";
                aNode.SelectedImageKey = "Sql";
            }
        }

        /// <summary>
        /// Clears and repopulates the report node with one group node per query collection, always
        /// in the order aspects, indicator types, objects.
        /// </summary>
        private void BuildReportNode(TreeNode aNode, AspectIndicatorsReportDef anObj, Object aSelObj)
        {
            aNode.Nodes.Clear();
            SetNodeProperties(aNode, anObj);

            // Each rebuild creates fresh SqlGroup wrappers, so a group object passed as aSelObj
            // from an earlier build never matches by reference and cannot be reselected.
            var aspectQueries = new CustomMatrixReportDef.SqlGroup("Aspects", ITPlanSolution.SolTr.Translate("Aspects"), (AlfaCom.NameableObjectArray)anObj.AspectQueries);
            CreateSqlGroupNode(aNode, aspectQueries, aSelObj);
            
            var indicatorTypeQueries = new CustomMatrixReportDef.SqlGroup("IndicatorTypes", ITPlanSolution.SolTr.Translate("Indicator Types"), (AlfaCom.NameableObjectArray)anObj.IndicatorTypeQueries);
            CreateSqlGroupNode(aNode, indicatorTypeQueries, aSelObj);

            var objectQueries = new CustomMatrixReportDef.SqlGroup("Objects", ITPlanSolution.SolTr.Translate("Objects"), (AlfaCom.NameableObjectArray)anObj.ObjectQueries);
            CreateSqlGroupNode(aNode, objectQueries, aSelObj);
        }

        /// <summary>
        /// Adds a child node for the group, selects it when it is the requested selection, then
        /// fills in its queries.
        /// </summary>
        private void CreateSqlGroupNode(TreeNode aParentNode, CustomMatrixReportDef.SqlGroup anObj, Object aSelObj)
        {
            TreeNode node = aParentNode.Nodes.Add(anObj.Name);
            if (anObj ==  aSelObj)
                SelectedNode = node;
            BuildSqlGroupNode(node, anObj, aSelObj);
        }

        private void BuildSqlGroupNode(TreeNode aNode, CustomMatrixReportDef.SqlGroup anObj, Object aSelObj)
        {
            aNode.Nodes.Clear();
            SetNodeProperties(aNode, anObj);

            // Each entry of the group's Queries is cast to ReportQueryDef, so a different element
            // type throws InvalidCastException.
            for (int i = 0; i < anObj.Queries.Count; ++i)
            {
                var query = (AlfaPres.ReportQueryDef)anObj.Queries[i];
                CreateQueryNode(aNode, query, aSelObj);
            }
        }

        /// <summary>
        /// Adds and fills a query node; passing the query itself as aSelObj, as the add and paste
        /// paths do, makes the new node the selection.
        /// </summary>
        private void CreateQueryNode(TreeNode aParentNode, AlfaPres.ReportQueryDef anObj, Object aSelObj)
        {
            TreeNode node = aParentNode.Nodes.Add(anObj.Name);
            if (anObj == aSelObj)
                SelectedNode = node;
            BuildQueryNode(node, anObj, aSelObj);
        }

        /// <summary>
        /// Query nodes have no children, so building one only clears it and sets its label, tag and
        /// icon.
        /// </summary>
        private void BuildQueryNode(TreeNode aNode, AlfaCore.AlfaSearchEntry anObj, Object aSelObj)
        {
            aNode.Nodes.Clear();
            SetNodeProperties(aNode, anObj);
        }

        /// <summary>
        /// Walks from aNode up to the root and returns the first node whose Tag is aType or derives
        /// from it, or null when none does; from a query node the walk goes query, group, report.
        /// </summary>
        private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
        {
            while (aNode != null)
            {
                // Nodes without a Tag are passed over rather than ending the search.
                if (aNode.Tag != null)
                {
                    Type nodeType = aNode.Tag.GetType();
                    if (nodeType.Equals(aType) || nodeType.IsSubclassOf(aType))
                        return aNode;
                }
                if (aNode.Parent == null)
                    return null;
                aNode = aNode.Parent;
            }
            return null;
        }

        private TreeNode GetCurrentReportNode(TreeNode aNode)
        {
            return GetCurrentTypeNode(aNode, typeof(AspectIndicatorsReportDef));
        }

        private AspectIndicatorsReportDef GetCurrentReport(TreeNode aNode)
        {
            TreeNode node = GetCurrentTypeNode(aNode, typeof(AspectIndicatorsReportDef));
            return (node != null) ? node.Tag as AspectIndicatorsReportDef : null;
        }

        /// <summary>
        /// True when aParentNode is any ancestor of aNode; with a null aParentNode the root's null
        /// Parent matches, so the result is true for every node.
        /// </summary>
        private bool HasParent(TreeNode aNode, TreeNode aParentNode)
        {
            bool foundParent = false;
            while (aNode != null)
            {
                if (aNode.Parent == aParentNode)
                {
                    foundParent = true;
                    break;
                }
                aNode = aNode.Parent;
            }
            return foundParent;
        }

        /// <summary>
        /// Clears the caption and grid, then shows a descriptor for report or query nodes; group
        /// nodes leave the grid empty with only the caption set.
        /// </summary>
        private void SetPropertyGridObject(TreeNode aNode)
        {
            captionLabel.Text = "";
            if (propGrid == null)
                return;

            if (aNode == null)
                return;

            // Clearing SelectedObject first keeps the previous node's descriptor from staying
            // visible when the new node has none.
            propGrid.SelectedObject = null;

            captionLabel.Text = aNode.Text;

            AlfaPres.AlfaObjDescriptor localObj = null;
            if (aNode.Tag is AspectIndicatorsReportDef)
            {
                var def = (AspectIndicatorsReportDef)aNode.Tag;
                localObj = new AspectIndicatorsReportDescriptor(propGrid, def);
                propGrid.SelectedObject = localObj;
                // The report descriptor reports both member and method changes; the query
                // descriptor below subscribes to member changes only.
                localObj.OnMemberChangeEvent += new AlfaPres.AlfaObjDescrEventHandler(this.OnNodeChanged);
                localObj.OnMethodChangeEvent += new AlfaPres.AlfaObjDescrEventHandler(this.OnNodeChanged);
            }
            else if (aNode.Tag is AlfaPres.ReportQueryDef)
            {
                var def = (AlfaPres.ReportQueryDef)aNode.Tag;
                localObj = new ReportQueryBaseDescriptor(propGrid, def);
                propGrid.SelectedObject = localObj;
                localObj.OnMemberChangeEvent += new AlfaPres.AlfaObjDescrEventHandler(this.OnNodeChanged);
            }
        }

        /// <summary>
        /// Handles a property edit on the selected node's descriptor, updating tech info and then
        /// rebuilding or relabelling the affected nodes.
        /// </summary>
        public void OnNodeChanged(object sender, AlfaPres.AlfaDEventArgs e)
        {
            TreeNode node = SelectedNode;
            if (node == null)
                return;

            var tag = SelectedNode.Tag;
            // Any tag implementing this interface has ChangeTechInfo called on every change,
            // whichever property was edited.
            if (tag is AlfaCom.IIxviDexInfo)
            {
                var alfaObj = (AlfaCom.IIxviDexInfo)tag;
                alfaObj.TechInfo.ChangeTechInfo();
            }

            AspectIndicatorsReportDef report = GetCurrentReport(node);
            // A change to "Type" rebuilds the subtree at the selected node from the report found
            // by walking up; "Name" or "ClassName" only refresh that node's label and icon.
            if (e.Property.Name == "Type")
            {
                BeginUpdate();
                BuildReportNode(SelectedNode, report, report);
                EndUpdate();
            }
            else if (e.Property.Name == "Name" || e.Property.Name == "ClassName")
            {
                BeginUpdate();
                SetNodeProperties(node, node.Tag);
                EndUpdate();
            }
            // The grid is refreshed on every change so derived values in the descriptor are
            // redrawn.
            propGrid.Refresh();
        }
        #endregion

        #region Context Menu

        /// <summary>
        /// Builds a fresh context menu on right-click; the node under the pointer is selected first
        /// so every command acts on it.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Right)
                return;

            TreeNode node = GetNodeAt(new Point(e.X, e.Y));
            if (node == null)
                return;

            SelectedNode = node;
            currentContextMenu = new AlfaContextMenu();

            AlfaUniEntry entry = null;

            // Only group nodes offer "Add New Query", followed by a separator.
            if (node.Tag is CustomMatrixReportDef.SqlGroup)
            {
                //Add
                entry = new AlfaUniEntry("addNewQuery", SolTr.Translate("Add New Query"));
                entry.Handler += new ActionHandler(this.CmAddNewQuery);
                currentContextMenu.Entries.Add(entry);
                currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
            }

            // Cut and Delete appear only for nodes that are neither the report nor a group, which
            // in this tree means query nodes; Copy and Paste always appear and their enablers
            // decide.
            if (!(node.Tag is AspectIndicatorsReportDef) && !(node.Tag is CustomMatrixReportDef.SqlGroup))
            {
                // Cut
                entry = AlfaMenuManager.CreateCutEntry();
                entry.Handler += new ActionHandler(this.CmCut);
                entry.Enabler += CeCut;
                currentContextMenu.AddEntry(entry);
            }

            // Copy
            entry = AlfaMenuManager.CreateCopyEntry();
            entry.Handler += new ActionHandler(this.CmCopy);
            entry.Enabler += CeCopy;
            currentContextMenu.AddEntry(entry);

            // Paste
            entry = AlfaMenuManager.CreatePasteEntry();
            entry.Handler += new ActionHandler(this.CmPaste);
            entry.Enabler += CePaste;
            currentContextMenu.AddEntry(entry);

            if (!(node.Tag is AspectIndicatorsReportDef) && !(node.Tag is CustomMatrixReportDef.SqlGroup))
            {
                // Delete
                entry = AlfaMenuManager.CreateDeleteEntry();
                entry.Handler += new ActionHandler(this.CmDelete);
                entry.Enabler += CeDelete;
                currentContextMenu.AddEntry(entry);
            }

            currentContextMenu.Show(this, new Point(e.X, e.Y));
        }

        /// <summary>
        /// Copies to the clipboard and then deletes; if the delete prompt is declined, the copy
        /// stays on the clipboard.
        /// </summary>
        private void CmCut(AlfaUniEntry anEntry)
        {
            CmCopy(anEntry);
            CmDelete(anEntry);
        }

        private void CeCut(AlfaUniEntry entry)
        {
            CeDelete(entry);
        }

        /// <summary>
        /// Serializes the selected node's object as XML inside a DefFragment element and puts the
        /// resulting text on the clipboard.
        /// </summary>
        private void CmCopy(AlfaUniEntry anEntry)
        {
            String xmlString = "";
            AlfaCom.AlfaXmlWriter writer = null;
            StreamReader rdr = null;

            try
            {
                TreeNode node = SelectedNode;
                if (node == null)
                    return;

                MemoryStream ms = new MemoryStream();
                writer = new AlfaCom.AlfaXmlWriter(ms, System.Text.Encoding.UTF8);

                writer.WriteStartDocument();
                writer.WriteStartElement("DefFragment");

                // A tag that is not IAlfaXmlSerializable yields an empty DefFragment; CeCopy keeps
                // the command disabled in that case.
                if (node.Tag is AlfaCom.IAlfaXmlSerializable)
                    ((AlfaCom.IAlfaXmlSerializable)node.Tag).WriteXml(writer);

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();

                // The stream is rewound after flushing so the reader returns the whole document
                // from its start.
                ms.Position = 0;

                rdr = new StreamReader(ms, System.Text.Encoding.UTF8);
                xmlString = rdr.ReadToEnd();
            }
            catch (Exception e)
            {
                AlfaGui.ShowWarning(e.Message);
                // A serialization failure shows a warning and returns before the clipboard is
                // touched.
                return;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
                if (rdr != null)
                    rdr.Close();
            }

            // put the output on the clipboard
            try
            {
                // Passing true keeps the data after the application exits.
                Clipboard.SetDataObject(xmlString, true);
            }
            catch (Exception e)
            {
                AlfaGui.ShowWarning(e.Message);
            }
        }

        /// <summary>
        /// Copy is enabled only when the selected node's Tag can serialize itself to XML.
        /// </summary>
        private void CeCopy(AlfaUniEntry entry)
        {
            bool enabled = false;
            TreeNode node = SelectedNode;
            if (node != null)
            {
                if ((node.Tag != null) && 
                    (node.Tag is AlfaCom.IAlfaXmlSerializable))
                    enabled = true;
            }
            entry.Enabled = enabled;
        }

        /// <summary>
        /// Paste is enabled whenever the clipboard holds any text; whether it parses as a
        /// definition is checked only when pasting.
        /// </summary>
        private void CePaste(AlfaUniEntry entry)
        {
            bool enabled = false;
            if (SelectedNode != null)
            {
                // Clipboard access can throw, for example while another process holds it; that
                // leaves Paste disabled.
                try
                {
                    IDataObject ido = Clipboard.GetDataObject();
                    if (ido.GetDataPresent(DataFormats.Text))
                        enabled = true;
                }
                catch
                {
                }
            }
            entry.Enabled = enabled;
        }

        /// <summary>
        /// Reads the clipboard text as XML and sends it to the paste routine for the selected
        /// node's tag type.
        /// </summary>
        private void CmPaste(AlfaUniEntry anEntry)
        {
            XmlTextReader rdr = null;

            try
            {
                TreeNode node = SelectedNode;
                if (node == null)
                    return;

                IDataObject ido = Clipboard.GetDataObject();
                // Unicode text is preferred, with plain text as fallback; a clipboard holding
                // neither does nothing.
                if (ido.GetDataPresent(DataFormats.UnicodeText))
                    rdr = new XmlTextReader(new StringReader((String)ido.GetData(DataFormats.UnicodeText)));
                else if (ido.GetDataPresent(DataFormats.Text))
                    rdr = new XmlTextReader(new StringReader((String)ido.GetData(DataFormats.Text)));
                else
                    return;
                // DTDs are refused so the pasted text cannot pull in external or expanding entity
                // definitions.
                rdr.DtdProcessing = DtdProcessing.Prohibit;

                if (node.Tag is AspectIndicatorsReportDef)
                    PasteInReport(rdr, node);

                if (node.Tag is AlfaPres.ReportQueryDef)
                    PasteInReportQuery(rdr, node);

                if (node.Tag is CustomMatrixReportDef.SqlGroup)
                    PasteInQueriesGroup(rdr, node);
            }
            catch (Exception e)
            {
                // Parse errors or bad casts in the paste routines end here as a warning.
                AlfaGui.ShowWarning(e.Message);
            }
            finally
            {
                if (rdr != null)
                    rdr.Close();
            }
        }

        /// <summary>
        /// Scans forward for the first element with the expected report name and, after
        /// confirmation, replaces the whole definition with one read from it.
        /// </summary>
        private void PasteInReport(XmlReader reader, TreeNode aNode)
        {
            Object tag = aNode.Tag;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.Name == "KanbanReportDef")
                {
                    // Declining the prompt returns without the "invalid definition" warning.
                    if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the report?")))
                        return;

                    AspectIndicatorsReportDef newReport = new AspectIndicatorsReportDef();
                    newReport.ReadXml(reader);

                    // The report field is replaced, so OnClosing later serializes the pasted
                    // definition.
                    report = newReport;
                    BeginUpdate();
                    BuildReportNode(aNode, newReport, newReport);
                    EndUpdate();
                    SetPropertyGridObject(SelectedNode);

                    return;
                }
            }

            // Reached only when the reader hits the end without finding a matching element.
            AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
        }

        /// <summary>
        /// Reads the first "Query" element into a new query appended to the group; nothing is
        /// replaced, so there is no confirmation.
        /// </summary>
        private void PasteInQueriesGroup(XmlReader reader, TreeNode aNode)
        {
            AspectIndicatorsReportDef currReport = GetCurrentReport(aNode);
            var queriesGroup = (CustomMatrixReportDef.SqlGroup)aNode.Tag;
                
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.Name == "Query")
                {
                    AlfaPres.ReportQueryDef query = new AlfaPres.ReportQueryDef();
                    query.ReadXml(reader);

                    // The pasted name is made unique within the group, so pasting the same query
                    // twice gives two differently named entries.
                    query.Name = queriesGroup.Queries.GetUniqueName(query.Name);
                    queriesGroup.Queries.Add(query);

                    BeginUpdate();
                    // Passing the new query as the selection makes its node selected, so the grid
                    // then shows it.
                    CreateQueryNode(aNode, query, query);
                    EndUpdate();
                    SetPropertyGridObject(SelectedNode);

                    return;
                }
            }

            AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
        }

        /// <summary>
        /// Replaces the selected query with one read from the first "Query" element, keeping the
        /// old name and position.
        /// </summary>
        private void PasteInReportQuery(XmlReader reader, TreeNode aNode)
        {
            AspectIndicatorsReportDef currReport = GetCurrentReport(aNode);
            // The parent node's Tag is cast to SqlGroup, which holds because queries are built
            // only under group nodes.
            var queriesGroup = (CustomMatrixReportDef.SqlGroup)aNode.Parent.Tag;
            AlfaPres.ReportQueryDef query = (AlfaPres.ReportQueryDef)aNode.Tag;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.Name == "Query")
                {
                    if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the report query?")))
                        return;

                    AlfaPres.ReportQueryDef newQuery = new AlfaPres.ReportQueryDef();
                    newQuery.ReadXml(reader);
                    newQuery.Name = query.Name;

                    // Removing and inserting at the same index keeps the query order; the existing
                    // tree node is reused and only relabelled.
                    int idx = queriesGroup.Queries.IndexOfObject(query);
                    queriesGroup.Queries.RemoveAt(idx);
                    queriesGroup.Queries.Insert(idx, newQuery);

                    BeginUpdate();
                    BuildQueryNode(aNode, newQuery, newQuery);
                    EndUpdate();
                    SetPropertyGridObject(SelectedNode);

                    return;
                }
            }

            AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
        }

        /// <summary>
        /// Deletes the selected node, removing a query from its parent group's list first after
        /// confirmation.
        /// </summary>
        private void CmDelete(AlfaUniEntry anEntry)
        {
            TreeNode node = SelectedNode;
            if (node == null)
                return;

            AspectIndicatorsReportDef currReport = GetCurrentReport(node);
            // Nodes with no report ancestor are left alone.
            if (currReport == null)
                return;

            if (node.Tag is AlfaPres.ReportQueryDef)
            {
                if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the query?")))
                    return;

                var queryObj = (AlfaPres.ReportQueryDef)node.Tag;
                if (node.Parent.Tag is CustomMatrixReportDef.SqlGroup)
                    ((CustomMatrixReportDef.SqlGroup)node.Parent.Tag).Queries.RemoveObject(queryObj);
            }

            // The tree node is removed after the model change, and also for tags that are not
            // queries.
            DeleteOneNode(node);
        }

        private void CeDelete(AlfaUniEntry entry)
        {
            // Delete is enabled under the same condition as Copy.
            CeCopy(entry);      // if it can be copied then it can be deleted
        }

        /// <summary>
        /// Removes a node and selects its next sibling, or its parent when it was the last child.
        /// </summary>
        private void DeleteOneNode(TreeNode aNode)
        {
            BeginUpdate();

            // The neighbour is read before Remove, because a detached node no longer has a parent
            // or siblings.
            TreeNode next = aNode.NextNode;
            if (next == null)
                next = aNode.Parent;

            aNode.Remove();

            if (next != null)
            {
                SelectedNode = next;
                SelectedNode.EnsureVisible();
            }

            EndUpdate();
        }

        /// <summary>
        /// Adds an empty query with a unique name based on "Query" to the selected group and
        /// selects its new node.
        /// </summary>
        protected void CmAddNewQuery(AlfaUniEntry anEntry)
        {
            try
            {
                if (SelectedNode == null || SelectedNode.Tag == null)
                    return;

                // The cast assumes a group node, which holds because the menu offers this command
                // only there; any other tag lands in the catch as an error.
                var theGroup = (CustomMatrixReportDef.SqlGroup)SelectedNode.Tag;
                AlfaPres.ReportQueryDef query = new AlfaPres.ReportQueryDef();
                query.Name = theGroup.Queries.GetUniqueName("Query");
                theGroup.Queries.Add(query);
                BeginUpdate();
                CreateQueryNode(SelectedNode, query, query);
                if (SelectedNode != null)
                    SelectedNode.EnsureVisible();
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
        }

        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the split layout with the tree on the left, caption and property grid on the
        /// right and the OK/Cancel buttons below, and wires the load, closing, selection and mouse
        /// handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KanbanReportDesigner));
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
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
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
            this.imageList.Images.SetKeyName(7, "ConnectionRule");
            this.imageList.Images.SetKeyName(8, "Sql");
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
            this.btnCancel.PopupAlignment = System.Windows.Forms.DockStyle.Right;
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
            this.btnOk.PopupAlignment = System.Windows.Forms.DockStyle.Right;
            this.btnOk.PushButton = false;
            this.btnOk.Size = new System.Drawing.Size(80, 25);
            this.btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
            this.btnOk.TabIndex = 9;
            this.btnOk.Text = "OK";
            this.btnOk.Type = BellaTra.AlfaButtonControlType.Simple;
            this.btnOk.UserData = null;
            this.btnOk.UseVisualStyleBackColor = false;
            // 
            // AspectIndicatorsReportDesigner
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(834, 539);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.btnPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AspectIndicatorsReportDesigner";
            this.Text = "Aspect Indicators Report Assistant";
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
