/*
 * Runs a modal dialog for editing a tree-diagram report definition that is stored as XML inside
 * one control of the report's view. On load the form finds the first control of type Presentation
 * and subtype TreeDiagram and reads its XmlDef into a TreeDiagramReportDef. RescanTree then builds
 * a tree of a report node, a Root Queries group node and one node per root query, each node's Tag
 * holding the object it shows. Selecting a node puts a descriptor for its Tag in the property
 * grid, and edits come back through OnNodeChanged to refresh the node. A right-click menu adds,
 * copies, deletes and pastes queries as XML text on the clipboard, changing report.RootQueries and
 * the tree together. Only when the dialog closes with OK is the edited report serialized back into
 * the control's XmlDef.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using AlfaCore;
using QuanoLix;
using BellaTra;
using AlfaDesign;
using ITPlanSolution;
using PrideRen;

namespace ITPlanDesign
{
	public class BranchingDiagramReportDesigner : ReportDesignerBase
	{
        /// <summary>
        /// Working copy of the definition, read in OnLoad and written back in OnClosing; it stays
        /// null when the view has no TreeDiagram control, and then the tree is never built.
        /// </summary>
        private TreeDiagramReportDef report;

        /// <summary>
        /// Tag of the Root Queries group node; IsRootQueriesNode compares against it to tell the
        /// group node apart from report and query nodes, whose Tags are objects rather than
        /// strings.
        /// </summary>
        private string rootQueriesTag = "RootQueries";

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;

        private System.Windows.Forms.TreeView treeView;
        private System.Windows.Forms.ImageList imageList;

        private AlfaPropertyGrid propGrid;

        private System.Windows.Forms.Panel btnPanel;
        private AlfaButtonControl btnCancel;
        private AlfaButtonControl btnOk;

        private System.Windows.Forms.Panel rightPanel;
        private System.Windows.Forms.Panel objectCaptionPanel;
        private System.Windows.Forms.Label captionLabel;

		public BranchingDiagramReportDesigner()
		{
			InitializeComponent();
            // InitBase is handed the property grid and caption label after InitializeComponent has
            // created them; calling it earlier would pass null controls.
            InitBase(propGrid, captionLabel);
		}

        public BranchingDiagramReportDesigner(AlfaModelSource aMS, AlfaReport aReport) : 
            base(aMS, aReport)
        {
            InitializeComponent();
            InitBase(propGrid, captionLabel);
        }

        /// <summary>
        /// Opens the designer modally and returns false only when the result is Cancel, true
        /// otherwise. Closing the window with its close box also yields Cancel. A report whose View
        /// is empty is rejected with an exception before any form is made.
        /// </summary>
        public static bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
        {
            if (aReport.View == "")
            {
                throw new QuanoLix.AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));
            }

            BranchingDiagramReportDesigner assistant = new BranchingDiagramReportDesigner(ms, aReport);
            DialogResult dialogResult = assistant.ShowDialog(aParent);
            // The form is disposed right after ShowDialog returns; by then OnClosing has already
            // written any accepted edits into the control definition.
            assistant.Dispose();
            if (dialogResult == DialogResult.Cancel)
            {
                return false;
            }
            return true;
        }

        private void OnLoad(object sender, System.EventArgs e)
        {
            // A report with no view definition gets one created here, so the control search below
            // has something to scan.
            AlfaViewDef view = alfaReport.ViewDef;
            if (view == null)
            {
                view = alfaReport.CreateCustomReportView(ms);
            }

            AlfaControlDefArray controls = view.GetAllControls();
            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControlDef control = controls[i];
                // Only the first matching control is edited; later matches are ignored because of
                // the break.
                if (control.Type.Equals("Presentation") && control.SubType.Equals("TreeDiagram"))
                {
                    controlDef = control;
                    break;
                }
            }

            if (controlDef != null)
            {
                //get report object
                report = new TreeDiagramReportDef();
                // ReadXml fills the new definition from the stored XML, and the name is then
                // overwritten with the report's name so the root node and the definition agree.
                report.ReadXml(controlDef.XmlDef);
                report.Name = alfaReport.Name;

                //populate tree
                RescanTree(null);
            }
        }

        private void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Changes are written back only on OK; any other close discards them, because report
            // is a separate object built from the XML and controlDef stays untouched until this
            // point.
            if (this.DialogResult == DialogResult.OK && controlDef != null && report != null)
            {
                //update control definition
                controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
            }
        }

        public System.Windows.Forms.TreeNodeCollection Nodes
        {
            get
            {
                return treeView.Nodes;
            }
        }

        protected System.Windows.Forms.TreeNode SelectedNode
        {
            get
            {
                return treeView.SelectedNode;
            }
            set
            {
                treeView.SelectedNode = value;
            }
        }

        /// <summary>
        /// Callers bracket tree changes with BeginUpdate and EndUpdate so the tree redraws once
        /// when the changes are done.
        /// </summary>
        protected void BeginUpdate()
        {
            treeView.BeginUpdate();
        }

        protected void EndUpdate()
        {
            treeView.EndUpdate();
        }

        protected System.Windows.Forms.TreeNode GetNodeAt(Point aPoint)
        {
            return treeView.GetNodeAt(aPoint);
        }
        /// <summary>
        /// Fires after the selection changes, whether by mouse, keyboard or code, and keeps the
        /// grid and caption in step with the newly selected node.
        /// </summary>
        private void OnAfterSelect(object sender, TreeViewEventArgs e)
        {
            SetPropertyGridObject(SelectedNode);
            SetGridCaption(SelectedNode);
        }

        //aSelObj is the item to be selected after tree is rescanned. If aSelObj is null, the root node will be selected
        public void RescanTree(object aSelObj)
        {
            // The whole tree is rebuilt from report on each call. CreateQueryNode selects the node
            // whose object is aSelObj while the tree is built; if none matched, the report root is
            // selected below.
            try
            {
                errors.Clear();
                Cursor currentCursor = this.Cursor;
                this.Cursor = Cursors.WaitCursor;
                BeginUpdate();

                Nodes.Clear();

                // The root text starts as the report's name and is set again from report.Name by
                // SetNodeProperties inside BuildReportNode; after OnLoad the two names are equal.
                reportRoot = Nodes.Add(alfaReport.Name);
                reportRoot.Tag = report;
                reportRoot.ImageKey = "Report";
                reportRoot.SelectedImageKey = "Report";

                BuildReportNode(reportRoot, report, aSelObj);

                EndUpdate();
                Cursor = currentCursor;

                reportRoot.Expand();

                // No node matched aSelObj during the build, so the report root becomes the
                // selection.
                if (SelectedNode == null)
                {
                    SelectedNode = reportRoot;
                }

                SelectedNode.EnsureVisible();
            }
            catch (Exception exc)
            {
                // On failure the suspended redraw is ended so the tree is not left frozen, and the
                // message is kept in errors, which was cleared at the start of this call.
                EndUpdate();
                errors.Add(exc.Message);
            }
            finally
            {
                // The cursor is reset to the default here in every case, after the saved cursor
                // was restored in the try block.
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Maps a tagged object to its node: the report shows its Name with the Report image, a
        /// query shows its ToString() with the Sql image. Any other object leaves the node
        /// unchanged.
        /// </summary>
        private void SetNodeProperties(TreeNode aNode, object aSemObj)
        {
            if (aSemObj is TreeDiagramReportDef)
            {
                TreeDiagramReportDef report = (TreeDiagramReportDef)aSemObj;
                aNode.Tag = report;
                aNode.Text = report.Name;
                aNode.ImageKey = "Report";
                aNode.SelectedImageKey = "Report";
            }
            else if (aSemObj is ReportQueryDef)
            {
                ReportQueryDef query = (ReportQueryDef)aSemObj;
                aNode.Tag = query;
                aNode.Text = query.ToString();
                aNode.ImageKey = "Sql";
                aNode.SelectedImageKey = "Sql";
            }
        }

        /// <summary>
        /// Clears the node's children and adds one Root Queries group node holding a query node for
        /// each RootQueries entry, in list order. The cast assumes every entry is a ReportQueryDef;
        /// another type throws, and RescanTree catches it.
        /// </summary>
        private void BuildReportNode(TreeNode aNode, TreeDiagramReportDef anObj, object aSelObj)
        {
            aNode.Nodes.Clear();
            SetNodeProperties(aNode, anObj);

            TreeNode groupNode = aNode.Nodes.Add(SolTr.Translate("Root Queries"));
            groupNode.Tag = rootQueriesTag;

            for (int i = 0; i < anObj.RootQueries.Count; i++)
            {
                ReportQueryDef query = (ReportQueryDef)anObj.RootQueries[i];
                CreateQueryNode(groupNode, query, aSelObj);
            }
        }

        /// <summary>
        /// Inserts a query node after the last existing query node and selects it when its object
        /// is the same reference as aSelObj, since == on object compares references; a copy with
        /// equal contents is not selected.
        /// </summary>
        private void CreateQueryNode(TreeNode aParentNode, ReportQueryDef anObj, object aSelObj)
        {
            int position = GetInsertPosition(aParentNode, anObj);
            // The initial text is the query's Name; BuildQueryNode then replaces it with
            // query.ToString() through SetNodeProperties.
            TreeNode node = aParentNode.Nodes.Insert(position, anObj.Name);
            if (anObj == aSelObj)
            {
                SelectedNode = node;
            }
            BuildQueryNode(node, anObj, aSelObj);
        }

        /// <summary>
        /// Query nodes have no children, so this clears any and sets the Tag, text and image;
        /// SetNodeProperties changes the node only when anObj is a ReportQueryDef.
        /// </summary>
        private void BuildQueryNode(TreeNode aNode, AlfaSearchEntry anObj, object aSelObj)
        {
            aNode.Nodes.Clear();
            SetNodeProperties(aNode, anObj);
        }

        /// <summary>
        /// Scans the children from the end for the last one tagged with a ReportQueryDef and
        /// returns the index just after it, or 0 if none. Example: children [Q1, Q2] give 2, so the
        /// new query goes last; with no query children it goes first.
        /// </summary>
        private int GetInsertPosition(TreeNode aParentNode, ReportQueryDef anObj)
        {
            int position = 0;
            for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
            {
                if (aParentNode.Nodes[i].Tag is ReportQueryDef)
                {
                    position = i + 1;
                    break;
                }
            }
            return position;
        }

        /// <summary>
        /// The caption is blanked first so it stays empty when the grid or node is missing. The
        /// grid is set to null before the new descriptor, so a group node, whose Tag is a string,
        /// leaves the grid empty. Report descriptors forward member and method changes to
        /// OnNodeChanged; query descriptors forward only member changes.
        /// </summary>
        private void SetPropertyGridObject(TreeNode aNode)
        {
            captionLabel.Text = "";
            if (propGrid == null)
            {
                return;
            }
            if (aNode == null)
            {
                return;
            }

            propGrid.SelectedObject = null; // clean the grid

            captionLabel.Text = aNode.Text;   // set caption

            AlfaObjDescriptor descriptor = null;
            if (aNode.Tag is TreeDiagramReportDef)
            {
                TreeDiagramReportDef report = (TreeDiagramReportDef)aNode.Tag;
                descriptor = new BranchingDiagramReportDescriptor(propGrid, report);
                propGrid.SelectedObject = descriptor;
                descriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descriptor.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ReportQueryDef)
            {
                ReportQueryDef query = (ReportQueryDef)aNode.Tag;
                descriptor = new ReportQueryDescriptor(propGrid, query);
                propGrid.SelectedObject = descriptor;
                descriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
        }

        /// <summary>
        /// Runs after an edit in the grid. A Tag implementing IIxviDexInfo gets ChangeTechInfo
        /// called on its TechInfo. Only a change to Name or ClassName redoes the node's text and
        /// image; the grid is refreshed after every change.
        /// </summary>
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            TreeNode node = SelectedNode;
            if (node == null)
            {
                return;
            }

            object obj = SelectedNode.Tag;

            if (obj is IIxviDexInfo)
            {
                ((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();
            }

            TreeDiagramReportDef report = GetCurrentReport(node);
            if (e.Property.Name == "Name" || e.Property.Name == "ClassName")
            {
                BeginUpdate();
                SetNodeProperties(SelectedNode, node.Tag);
                EndUpdate();
            }

            propGrid.Refresh();
        }

        /// <summary>
        /// Returns the report of the nearest node at or above aNode whose Tag is a
        /// TreeDiagramReportDef, or null if there is none.
        /// </summary>
        private TreeDiagramReportDef GetCurrentReport(TreeNode aNode)
        {
            TreeNode reportNode = GetCurrentTypeNode(aNode, typeof(TreeDiagramReportDef));
            if (reportNode != null)
            {
                return (TreeDiagramReportDef)reportNode.Tag;
            }
            return null;
        }

        /// <summary>
        /// Walks up through Parent until a node's Tag is exactly aType or a subclass of it and
        /// returns that node, or returns null after the top node. Nodes with a null Tag are
        /// skipped; aNode itself must not be null.
        /// </summary>
        private TreeNode GetCurrentTypeNode(TreeNode aNode, System.Type aType)
        {
            while (true)
            {
                if (aNode.Tag != null)
                {
                    System.Type myType = aNode.Tag.GetType();
                    if (myType.Equals(aType) || myType.IsSubclassOf(aType))
                    {
                        break;
                    }
                }

                if (aNode.Parent == null)
                {
                    return null;
                }

                aNode = aNode.Parent;
            }

            return aNode;
        }

        /// <summary>
        /// True only for the group node: its Tag must be a string equal to rootQueriesTag, so
        /// report and query nodes never match.
        /// </summary>
        private bool IsRootQueriesNode(TreeNode aNode)
        {
            return aNode.Tag is string && (string)aNode.Tag == rootQueriesTag;
        }

        /// <summary>
        /// Builds a fresh menu on each right-click. The node under the pointer is selected first
        /// because every handler acts on SelectedNode. The group node gets Add New Root Query, a
        /// separator and Paste; a query node gets Copy and Delete; the report node gets a menu with
        /// no entries.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }

            TreeNode node = GetNodeAt(new Point(e.X, e.Y));
            if (node == null)
            {
                return;
            }

            SelectedNode = node;

            currentContextMenu = new AlfaContextMenu();

            AlfaUniEntry ce = null;

            //add query and some other items
            if (IsRootQueriesNode(node))
            {
                ce = new AlfaUniEntry("addNewRootQuery", SolTr.Translate("Add New Root Query"), null, false);
                ce.Handler += new ActionHandler(CmAddNewQuery);
                currentContextMenu.Entries.Add(ce);
                currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
            }

            if (node.Tag is ReportQueryDef)
            {
                //Copy
                ce = AlfaMenuManager.CreateCopyEntry();
                ce.Handler += new ActionHandler(CmCopy);
                ce.Enabler += new ItemEnabler(CeCopy);
                currentContextMenu.AddEntry(ce);

                //delete
                ce = AlfaMenuManager.CreateDeleteEntry();
                ce.Handler += new ActionHandler(CmDelete);
                ce.Enabler += new ItemEnabler(CeDelete);
                currentContextMenu.AddEntry(ce);
            }

            //paste
            if (IsRootQueriesNode(node))
            {
                ce = AlfaMenuManager.CreatePasteEntry();
                ce.Handler += new ActionHandler(CmPaste);
                ce.Enabler += new ItemEnabler(CePaste);
                currentContextMenu.AddEntry(ce);
            }

            currentContextMenu.Show(this, new Point(e.X, e.Y));
        }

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
        /// Delete is enabled under the same rule as Copy, through CeCopy.
        /// </summary>
        private void CeDelete(AlfaUniEntry entry)
        {
            CeCopy(entry);
        }

        /// <summary>
        /// Removes the selected query from its report's RootQueries after a yes/no confirmation,
        /// then removes its node, so the list and the tree stay in step. Declining returns before
        /// either change.
        /// </summary>
        private void CmDelete(AlfaUniEntry anEntry)
        {
            TreeNode node = SelectedNode;
            if (node == null)
            {
                return;
            }

            TreeDiagramReportDef report = GetCurrentReport(node);
            if (report == null)
            {
                return;
            }

            if (node.Tag is ReportQueryDef)
            {
                if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the query?")))
                {
                    return;
                }

                ReportQueryDef query = (ReportQueryDef)node.Tag;
                report.RootQueries.RemoveObject(query);
            }

            DeleteOneNode(node);
        }

        /// <summary>
        /// Moves the selection to the next sibling, or to the parent when aNode is the last child;
        /// setting SelectedNode raises AfterSelect, so the grid follows the new selection.
        /// </summary>
        private void DeleteOneNode(TreeNode aNode)
        {
            BeginUpdate();
            TreeNode newNode = aNode.NextNode;
            if (newNode == null)
            {
                newNode = aNode.Parent;
            }
            aNode.Remove();
            if (newNode != null)
            {
                SelectedNode = newNode;
                SelectedNode.EnsureVisible();
            }
            EndUpdate();
        }

        /// <summary>
        /// Writes the selected node's object as XML inside a DefFragment element and places the
        /// text on the clipboard. PasteInRootQueriesGroup reads back the first Query element it
        /// finds in such text.
        /// </summary>
        private void CmCopy(AlfaUniEntry anEntry)
        {
            string data = "";
            AlfaXmlWriter xmlTW = null;
            StreamReader reader = null;
            try
            {
                TreeNode node = SelectedNode;
                if (node == null)
                {
                    return;
                }

                //Store definition in string
                MemoryStream ms = new MemoryStream();
                xmlTW = new AlfaXmlWriter(ms, Encoding.UTF8);
                xmlTW.WriteStartDocument();
                xmlTW.WriteStartElement("DefFragment");
                if (node.Tag is IAlfaXmlSerializable)
                {
                    ((IAlfaXmlSerializable)node.Tag).WriteXml(xmlTW);
                }
                xmlTW.WriteEndElement();
                xmlTW.WriteEndDocument();
                // The writer is flushed and the stream rewound to position 0 before reading;
                // without both, ReadToEnd would return incomplete or empty text.
                xmlTW.Flush();
                ms.Position = 0;
                reader = new StreamReader(ms, Encoding.UTF8);
                data = reader.ReadToEnd();
            }
            catch (Exception exc)
            {
                // A serialization error shows a warning and returns, so the clipboard keeps its
                // previous content.
                AlfaGui.ShowWarning(exc.Message);
                return;
            }
            finally
            {
                if (xmlTW != null)
                {
                    xmlTW.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
            }

            try
            {
                // Passing true keeps the text on the clipboard after the application exits.
                Clipboard.SetDataObject(data, true);
            }
            catch (Exception exc)
            {
                AlfaGui.ShowWarning(exc.Message);
            }
        }

        /// <summary>
        /// Enabled only when the selected node's Tag implements IAlfaXmlSerializable; an empty
        /// selection or a null or non-serializable Tag disables it.
        /// </summary>
        private void CeCopy(AlfaUniEntry entry)
        {
            bool enabled = false;

            TreeNode node = SelectedNode;
            if (node != null &&
                node.Tag != null &&
                node.Tag is IAlfaXmlSerializable)
            {
                enabled = true;
            }
            entry.Enabled = enabled;
        }

        /// <summary>
        /// Enables Paste when any text is on the clipboard; the content is not checked here, so
        /// invalid text is reported only when pasting. A clipboard error leaves the entry disabled.
        /// </summary>
        private void CePaste(AlfaUniEntry entry)
        {
            bool enabled = false;
            if (SelectedNode != null)
            {
                try
                {
                    IDataObject iData = Clipboard.GetDataObject();
                    if (iData.GetDataPresent(DataFormats.Text))
                    {
                        enabled = true;
                    }
                }
                catch
                {
                }
            }
            entry.Enabled = enabled;
        }

        /// <summary>
        /// Reads clipboard text as XML, preferring Unicode text over plain text, and pastes only
        /// when the selected node is the Root Queries group. Any exception, including malformed
        /// XML, becomes a warning, and the reader is closed in finally.
        /// </summary>
        private void CmPaste(AlfaUniEntry anEntry)
        {
            XmlTextReader reader = null;
            try
            {
                TreeNode node = SelectedNode;
                if (node == null)
                {
                    return;
                }

                IDataObject iData = Clipboard.GetDataObject();
                if (iData.GetDataPresent(DataFormats.UnicodeText))
                {
                    reader = new XmlTextReader(new StringReader((string)iData.GetData(DataFormats.UnicodeText)));
                }
                else
                {
                    if (!iData.GetDataPresent(DataFormats.Text))
                    {
                        return;
                    }

                    reader = new XmlTextReader(new StringReader((string)iData.GetData(DataFormats.Text)));
                }
                // DTDs are skipped and, with no resolver, no external resources are fetched while
                // reading the text.
                reader.DtdProcessing = DtdProcessing.Ignore;
                reader.XmlResolver = null;

                if (IsRootQueriesNode(node))
                {
                    PasteInRootQueriesGroup(reader, node);
                }
            }
            catch (Exception exc)
            {
                AlfaGui.ShowWarning(exc.Message);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Scans forward for the first Query element, reads it into a new query, renames it and
        /// appends it to RootQueries, then adds its node. Only one query is pasted per call; if the
        /// reader ends with no Query element, a warning is shown.
        /// </summary>
        private void PasteInRootQueriesGroup(XmlReader reader, TreeNode aNode)
        {
            TreeDiagramReportDef report = GetCurrentReport(aNode);
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query")
                {
                    ReportQueryDef query = new ReportQueryDef();
                    query.ReadXml(reader);
                    // The unique name is set after ReadXml, which reads the copied name.
                    query.Name = report.RootQueries.GetUniqueName(query.Name);
                    report.RootQueries.Add(query);

                    BeginUpdate();
                    // Passing query as aSelObj makes CreateQueryNode select the new node, and the
                    // grid then shows it.
                    CreateQueryNode(aNode, query, query);
                    EndUpdate();
                    SetPropertyGridObject(SelectedNode);
                    return;
                }
            }
            AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
        }

        protected void OnDoubleClick(object sender, System.EventArgs e)
        {
            TreeNode node = SelectedNode;
            if (node == null)
            {
                return;
            }

            object obj = node.Tag;
            if (obj == null)
            {
                return;
            }
        }

        /// <summary>
        /// Adds a new query with a unique name based on Query to the report field's RootQueries,
        /// then inserts and selects its node under SelectedNode, which is the group node the menu
        /// was opened on. Errors are shown in an error box.
        /// </summary>
        protected void CmAddNewQuery(AlfaUniEntry anEntry)
        {
            try
            {
                TreeNode node = SelectedNode;
                if (node == null || node.Tag == null)
                {
                    return;
                }

                NameableObjectArray col = report.RootQueries;
                ReportQueryDef newQuery = new ReportQueryDef();
                newQuery.Name = col.GetUniqueName("Query");
                col.Add(newQuery);

                BeginUpdate();
                CreateQueryNode(SelectedNode, newQuery, newQuery);

                if (SelectedNode != null)
                {
                    SelectedNode.EnsureVisible();
                }
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// The components container owns the image list created in InitializeComponent, so
        /// disposing it releases the images before base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreeMapReportDesigner));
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
            this.treeView.ImageIndex = 0;
            this.treeView.ImageList = this.imageList;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.SelectedImageIndex = 0;
            this.treeView.Size = new System.Drawing.Size(312, 482);
            this.treeView.TabIndex = 0;
            this.treeView.HideSelection = false;
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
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
            this.imageList.Images.SetKeyName(5, "Sql");
            this.imageList.Images.SetKeyName(6, "SizeRule");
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
            this.btnCancel.PopupAlignment = System.Windows.Forms.DockStyle.Left;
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
            this.btnOk.PopupAlignment = System.Windows.Forms.DockStyle.Left;
            this.btnOk.PushButton = false;
            this.btnOk.Size = new System.Drawing.Size(80, 25);
            this.btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
            this.btnOk.TabIndex = 9;
            this.btnOk.Text = "OK";
            this.btnOk.Type = BellaTra.AlfaButtonControlType.Simple;
            this.btnOk.UserData = null;
            this.btnOk.UseVisualStyleBackColor = false;
            // 
            // BranchingDiagramReportDesigner
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(834, 539);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.btnPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BranchingDiagramReportDesigner";
            this.Text = "Branching Diagram Report Assistant";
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
