/*
 * Opens a modal dialog that edits a chord diagram report definition. On load, the definition is
 * read from the XML of the report view's control definition into the report field and shown as a
 * tree: one report root with two query children. Selecting a node binds a descriptor for its
 * object to the property grid, and edits made there flow back through OnNodeChanged to refresh the
 * node and the grid. A right-click menu copies a node's XML to the clipboard or pastes XML over
 * the report or a query. Only when the dialog closes with OK is the edited report written back
 * into controlDef.XmlDef; Start is the entry point that shows the dialog.
 */
#region Using

using ITPlanSolution;
using AlfaCore;
using QuanoLix;
using PrideRen;
using BellaTra;

using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

#endregion

namespace ITPlanDesign
{
    public partial class ChordDiagramReportDesigner : ReportDesignerBase
    {
        /// <summary>
        /// Definition being edited. It stays null when OnLoad finds no control definition. A paste
        /// onto the root replaces it with a new object, and that new object is what OnClosing
        /// serializes.
        /// </summary>
        private ChordDiagramReportDef report;

        #region Constructors

        /// <summary>
        /// InitBase must follow InitializeComponent, because propGrid and captionLabel are only
        /// created there.
        /// </summary>
        public ChordDiagramReportDesigner()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            InitBase(propGrid, captionLabel);
        }

        public ChordDiagramReportDesigner(AlfaModelSource aMS, AlfaReport aReport) : base(aMS, aReport)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            InitBase(propGrid, captionLabel);
        }

        #endregion

        #region Methods 

        /// <summary>
        /// Shows the designer modally for aReport and returns false only when the dialog result is
        /// Cancel; any other result returns true. A report whose View is the empty string is
        /// rejected with an exception before any form is created.
        /// </summary>
        public static Boolean Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
        {
            if (aReport.View == "")
            {
                throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));
            }
    
            DialogResult aResult;

            ChordDiagramReportDesigner ArD = new ChordDiagramReportDesigner(ms, aReport);
            aResult = ArD.ShowDialog(aParent);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // once the result has been read.
            ArD.Dispose();

            if (aResult == DialogResult.Cancel)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses a fresh ChordDiagramReportDef from the control definition's XML, so edits touch
        /// only this copy until OnClosing. If no control definition is found, the tree stays empty.
        /// </summary>
        private void OnLoad(object sender, System.EventArgs e)
        {
            controlDef = ChordDiagramReport_ViewHandler.GetGraphicControlDef(alfaReport.ViewDef);
            if (controlDef != null)
            {
                report = new ChordDiagramReportDef();
                report.ReadXml(controlDef.XmlDef);
                RescanTree(null);
            }            
        }

        /// <summary>
        /// Closing with Cancel leaves controlDef.XmlDef untouched, so every in-memory edit is
        /// discarded.
        /// </summary>
        private void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (this.DialogResult == System.Windows.Forms.DialogResult.OK && controlDef != null && report != null)
            {
                controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
            }
        }

        #endregion

        #region Tree

        #region Properties

        public TreeNodeCollection Nodes
        {
            get { return treeView.Nodes; }
        }

        /// <summary>
        /// Setting this selects the node in the tree view; once the handle exists, that raises
        /// AfterSelect and so rebinds the property grid.
        /// </summary>
        protected TreeNode SelectedNode
        {
            get { return treeView.SelectedNode; }
            set { treeView.SelectedNode = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Suppresses tree redraw; every call is paired with EndUpdate, including in RescanTree's
        /// catch block.
        /// </summary>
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

        #endregion

        #region Events

        private void OnAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            SetPropertyGridObject(SelectedNode);
            SetGridCaption(SelectedNode);
        }

        #endregion

        #region Tree Helpers

        /// <summary>
        /// Rebuilds the whole tree from the report field. If aSelObj is the same object as one of
        /// the report's queries, that query's node ends up selected. Exceptions, such as an
        /// unexpected query name, are not shown; their messages are added to errors.
        /// </summary>
        public void RescanTree(Object aSelObj)
        {
            try
            {
                errors.Clear();

                Cursor curCursor = this.Cursor;
                this.Cursor = Cursors.WaitCursor;
                BeginUpdate();

                Nodes.Clear();

                reportRoot = Nodes.Add(alfaReport.Name);
                reportRoot.Tag = report;

                reportRoot.ImageKey = "Report";
                reportRoot.SelectedImageKey = "Report";

                BuildReportNode(reportRoot, report, aSelObj);

                EndUpdate();
                this.Cursor = curCursor;

                reportRoot.Expand();

                // No query matched aSelObj, so the root becomes the selection.
                if (SelectedNode == null)
                {
                    SelectedNode = reportRoot;
                }

                SelectedNode.EnsureVisible();
            }
            catch (Exception e)
            {
                EndUpdate();
                errors.Add(e.Message);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Gives the node its Tag, text and image key from the object it stands for. Image keys
        /// must match names set on imageList. Objects that are neither a report nor a query leave
        /// the node untouched.
        /// </summary>
        private void SetNodeProperties(TreeNode aNode, Object aSemObj)
        {
            String Caption;
            ChordDiagramReportDef entry;
            ReportQueryDef queryDef;

            if ((entry = aSemObj as ChordDiagramReportDef) != null)
            {
                aNode.Tag = entry;
                Caption = alfaReport.Name;
                aNode.Text = Caption;
                aNode.SelectedImageKey = aNode.ImageKey = "Report";
            }
            else if ((queryDef = aSemObj as ReportQueryDef) != null)
            {
                aNode.Tag = queryDef;
                Caption = GetQueryNodeText(queryDef);
                aNode.Text = Caption;
                aNode.SelectedImageKey = aNode.ImageKey = GetQueryNodePictureName(queryDef);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Only the two query names the report defines are accepted; for example,
        /// "ConnectionsQuery" yields the translated "Query for Links". Any other name throws, which
        /// aborts a tree build or a node refresh.
        /// </summary>
        private String GetQueryNodeText(ReportQueryDef anObj)
        {
            switch (anObj.Name)
            {
                case "NodesQuery":
                    return SolTr.Translate("Nodes Query");
                case "ConnectionsQuery":
                    return SolTr.Translate("Query for Links");
                default:
                    throw new AlfaSolutionException(SolTr.Translate("Unexpected query name: '" + anObj.Name + "'"));
            }
        }

        /// <summary>
        /// Maps query names to imageList keys; the switch must stay in step with GetQueryNodeText.
        /// </summary>
        private String GetQueryNodePictureName(ReportQueryDef aQueryDef)
        {
            switch (aQueryDef.Name)
            {
                case "ConnectionsQuery":
                    return "ConnectionQuery";

                case "NodesQuery":
                    return "Sql";

                default:
                    throw new AlfaSolutionException(SolTr.Translate("Unexpected query name: '" + aQueryDef.Name + "'"));
            }
        }

        /// <summary>
        /// Clears the root's children and re-tags the root, then adds exactly two query children,
        /// NodesQuery first and ConnectionsQuery second.
        /// </summary>
        private void BuildReportNode(TreeNode aNode, ChordDiagramReportDef anObj, Object aSelObj)
        {
            aNode.Nodes.Clear();

            SetNodeProperties(aNode, anObj);

            // Nodes Query
            CreateQueryNode(aNode, anObj.NodesQuery, aSelObj);
            // ConnectionsQuery
            CreateQueryNode(aNode, anObj.ConnectionsQuery, aSelObj);
        }

        /// <summary>
        /// The child is first labelled with the raw query name; BuildQueryNode then replaces that
        /// label with the translated text. The selection match uses reference equality, so only the
        /// very same query object is selected.
        /// </summary>
        private void CreateQueryNode(TreeNode aParentNode, ReportQueryDef anObj, object aSelObj)
        {
            TreeNode theQueryNode = aParentNode.Nodes.Add(anObj.Name);

            if (anObj == aSelObj)
            {
                SelectedNode = theQueryNode;
            }

            BuildQueryNode(theQueryNode, anObj);
        }

        /// <summary>
        /// Query nodes have no children, so clearing and re-tagging fully refreshes one.
        /// </summary>
        private void BuildQueryNode(TreeNode aNode, AlfaSearchEntry anObj)
        {
            aNode.Nodes.Clear();

            SetNodeProperties(aNode, anObj);
        }

        /// <summary>
        /// Each call creates a new descriptor for the node's Tag. The report descriptor forwards
        /// both member and method changes to OnNodeChanged, while the query descriptor forwards
        /// only member changes and hides its Name. A null grid or node leaves the caption blank and
        /// the grid unchanged.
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

            propGrid.SelectedObject = null;

            captionLabel.Text = aNode.Text;

            AlfaObjDescriptor objDescr = null;
            
            ChordDiagramReportDef entry;
            ReportQueryDef queryDef;
            if ((entry = aNode.Tag as ChordDiagramReportDef) != null)
            {
                objDescr = new ChordDiagramReportDescriptor(propGrid, entry);
                propGrid.SelectedObject = objDescr;

                objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                return;
            }
            else if ((queryDef = aNode.Tag as ReportQueryDef) != null)
            {
                objDescr = new ReportQueryBaseDescriptor(propGrid, queryDef) { NameVisible = false };
                propGrid.SelectedObject = objDescr;

                objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);

                return;
            }
            else
                return;
        }

        /// <summary>
        /// Acts on the current selection rather than on sender. Node text and icon are recomputed
        /// only when Name, ClassName or MapName changed, since those are the properties that can
        /// alter them. The grid is always refreshed.
        /// </summary>
        public void OnNodeChanged(Object sender, AlfaDEventArgs e)
        {
            TreeNode aNode = SelectedNode;
            if (aNode == null) return;

            Object aEntry = SelectedNode.Tag;

            if (aEntry is IIxviDexInfo)
            {
                ((IIxviDexInfo)aEntry).TechInfo.ChangeTechInfo();
            }

            if (e.Property.Name == "Name" || e.Property.Name == "ClassName" || e.Property.Name == "MapName")
            {
                BeginUpdate();
                SetNodeProperties(SelectedNode, aNode.Tag);
                EndUpdate();
            }

            propGrid.Refresh();
        }

        #endregion

        #endregion

        #region Tree Events

        /// <summary>
        /// Only right-clicks on a node open the menu. The node under the cursor is selected first,
        /// so the Copy and Paste handlers act on it. A new menu is built for each click, and its
        /// enablers decide whether Copy and Paste are available.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }

            TreeNode theNode = GetNodeAt(new Point(e.X, e.Y));

            if (theNode == null)
            {
                return;
            }

            SelectedNode = theNode;

            currentContextMenu = new AlfaContextMenu();
            AlfaUniEntry addEntry = null;

            // copy

            addEntry = AlfaMenuManager.CreateCopyEntry();
            addEntry.Handler += new ActionHandler(CmCopy);
            addEntry.Enabler += new ItemEnabler(CeCopy);
            currentContextMenu.AddEntry(addEntry);

            // paste

            addEntry = AlfaMenuManager.CreatePasteEntry();
            addEntry.Handler += new ActionHandler(CmPaste);
            addEntry.Enabler += new ItemEnabler(CePaste);
            currentContextMenu.AddEntry(addEntry);

            // show

            currentContextMenu.Show(this, new System.Drawing.Point(e.X, e.Y));
        }

        protected void OnDoubleClick(object sender, EventArgs e)
        {
        }

        private void OnItemDrag(object sender, ItemDragEventArgs e)
        {
        }

        protected void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }

        protected void OnDragLeave(object sender, EventArgs e)
        {
        }

        private void OnDragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
        }

        private void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
        }

        /// <summary>
        /// Wraps the selected object's XML in a DefFragment root element and places the text on the
        /// clipboard. Passing true keeps the data on the clipboard after the application exits. A
        /// node whose Tag is not serializable produces an empty DefFragment.
        /// </summary>
        private void CmCopy(AlfaUniEntry anEntry)
        {
            String toolString = "";
            AlfaXmlWriter XWriter = null;
            try
            {
                TreeNode currNode = SelectedNode;
                if (currNode == null)
                {
                    return;
                }

                StringWriter theOutStream = new StringWriter();
                XWriter = new AlfaXmlWriter(theOutStream);
                XWriter.WriteStartDocument();
                XWriter.WriteStartElement("DefFragment");

                if (currNode.Tag is IAlfaXmlSerializable)
                {
                    ((IAlfaXmlSerializable)currNode.Tag).WriteXml(XWriter);
                }

                XWriter.WriteEndElement();
                XWriter.WriteEndDocument();
                XWriter.Flush();

                toolString = theOutStream.ToString();
            }
            catch (Exception aE)
            {
                AlfaGui.ShowWarning(aE.Message);
            }
            finally
            {
                if (XWriter != null)
                {
                    XWriter.Close();
                }
            }

            // Runs even after a serialization failure, in which case toolString is still the empty
            // string.
            try
            {
                Clipboard.SetDataObject(toolString, true);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowWarning(ex.Message);
            }
        }

        private void CeCopy(AlfaUniEntry entry)
        {
            Boolean isCopyable = false;
            TreeNode currNode = SelectedNode;
            if (currNode != null && currNode.Tag != null && currNode.Tag is IAlfaXmlSerializable)
            {
                isCopyable = true;
            }
            entry.Enabled = isCopyable;
        }

        /// <summary>
        /// Enables Paste whenever a node is selected and the clipboard holds text, without checking
        /// whether the text is a usable definition; a clipboard access error leaves Paste disabled.
        /// </summary>
        private void CePaste(AlfaUniEntry entry)
        {
            Boolean isPastable = false;
            if (SelectedNode != null)
            {
                try
                {
                    IDataObject iData = Clipboard.GetDataObject();
                    if (iData.GetDataPresent(DataFormats.Text)) isPastable = true;
                }
                catch
                {
                    { }
                }
            }

            entry.Enabled = isPastable;
        }

        /// <summary>
        /// Reads Unicode text in preference to plain text and sends it to the paste routine for the
        /// selected node's kind. A node that is neither a report nor a query ignores the paste, and
        /// any failure is shown as a warning.
        /// </summary>
        private void CmPaste(AlfaUniEntry anEntry)
        {
            XmlTextReader XReader = null;
            try
            {
                TreeNode currNode = SelectedNode;
                if (currNode == null)
                {
                    return;
                }

                IDataObject iData = Clipboard.GetDataObject();
                if (iData.GetDataPresent(DataFormats.UnicodeText))
                {
                    XReader = new XmlTextReader(new StringReader((String)iData.GetData(DataFormats.UnicodeText)));
                }
                else if (iData.GetDataPresent(DataFormats.Text))
                {
                    XReader = new XmlTextReader(new StringReader((String)iData.GetData(DataFormats.Text)));
                }
                else
                {
                    return;
                }
                // With no resolver, the reader does not fetch external DTDs or entities that the
                // pasted text refers to.
                XReader.XmlResolver = null;

                if (currNode.Tag is ChordDiagramReportDef)
                {
                    PasteInReport(XReader, currNode);
                }
                else if(currNode.Tag is ReportQueryDef)
                {
                    PasteInReportQuery(XReader, currNode);
                }
            }
            catch (Exception aE)
            {
                AlfaGui.ShowWarning(aE.Message);
            }
            finally
            {
                if (XReader != null) XReader.Close();
            }
        }

        /// <summary>
        /// Scans forward to the first ChordDiagramReportDef element at any depth, so a DefFragment
        /// wrapper written by CmCopy is skipped. Declining the prompt returns without any change.
        /// Reaching the end of the text without that element shows the invalid-definition warning.
        /// </summary>
        private void PasteInReport(XmlReader reader, TreeNode aNode)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "ChordDiagramReportDef")
                    {
                        if (!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report?"))
                        {
                            return;
                        }

                        ChordDiagramReportDef anObj = new ChordDiagramReportDef();
                        anObj.ReadXml(reader);
                        report = anObj;

                        BeginUpdate();
                        // Passes the report itself as the selection object, which matches no
                        // query, so the root stays selected; the grid is then rebound to the new
                        // report.
                        BuildReportNode(aNode, anObj, anObj);
                        EndUpdate();

                        SetPropertyGridObject(SelectedNode);

                        return;
                    }
                }
            }

            AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));

        }

        /// <summary>
        /// Finds the first Query element at any depth and replaces the target query with it. The
        /// pasted query always takes the target's name; for example, a copied ConnectionsQuery
        /// pasted onto the NodesQuery node is renamed NodesQuery and stored in report.NodesQuery.
        /// </summary>
        private void PasteInReportQuery(XmlReader reader, TreeNode aNode)
        {
            ReportQueryDef targetQueryDef = (ReportQueryDef)aNode.Tag;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "Query")
                    {
                        if (!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report query?"))
                        {
                            return;
                        }

                        ReportQueryDef anObj = new ReportQueryDef();
                        anObj.ReadXml(reader);
                        String newQueryName = anObj.Name = targetQueryDef.Name;

                        if (newQueryName == "NodesQuery")
                        {
                            report.NodesQuery = anObj;
                        }
                        else if (newQueryName == "ConnectionsQuery")
                        {
                            report.ConnectionsQuery = anObj;
                        }

                        BeginUpdate();
                        BuildQueryNode(aNode, anObj);
                        EndUpdate();

                        SetPropertyGridObject(SelectedNode);

                        return;
                    }
                }
            }

            AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));

        }

        #endregion
    }
}
