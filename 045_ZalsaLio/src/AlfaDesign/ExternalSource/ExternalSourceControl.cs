/*
 * Edits one external source definition in two panes. On the right, a tree shows the source with
 * its connections, external objects and their attributes; selecting a node there fills the
 * property grid and the mapping grid. On the left, the user picks one of the source's connections,
 * opens it through the design handler, browses the remote structure in connTree, and turns
 * selected rows of connAttrGrid into attributes of the external object selected on the right.
 * Handler must be assigned before Rescan or ReRead, because both read extSrc and the setter is the
 * only place extSrc is filled. handler.TestConnection is the shared record of which connection is
 * open. The Open, Close and Add buttons and the combo box are switched on and off to match it. Any
 * property edit marks the source as changed and puts a star in front of the parent's caption.
 */
using PrideRen;
using AlfaCore;
using QuanoLix;
using BellaTra;
using System.Windows.Forms;
using System.Reflection;
using AlfaDesign.ExternalSourceDescriptors;
using System;
using System.ComponentModel;
using System.Drawing;

namespace AlfaDesign.ExternalSource
{
    public class ExternalSourceControl : UserControl
    {
        /// <summary>
        /// Assigned from outside through PropertyGrid. SetPropertyGridObject writes to it without a
        /// null check, so it must be set before any node in extSrcTree can be selected.
        /// </summary>
        protected AlfaPropertyGrid propGrid;
        /// <summary>
        /// Shows the attribute mapping of the external object selected in extSrcTree. It is cleared
        /// on every selection and rebuilt with a new data set.
        /// </summary>
        protected AlfaGrid extSrcAttrGrid;
        /// <summary>
        /// One menu is reused for every right-click; its entries are cleared and refilled each time
        /// it is shown.
        /// </summary>
        private AlfaContextMenu cMenu = new AlfaContextMenu();
        /// <summary>
        /// Holds the data set the handler returns for the node selected in connTree. The rows
        /// selected in it are what OnCreateExternalAttribute converts into external attributes.
        /// </summary>
        protected AlfaGrid connAttrGrid;
        protected ExternalSourceDesignHandler handler;
        /// <summary>
        /// Read from handler.Source only when Handler is assigned. Every tree builder and command
        /// reads the source through this field.
        /// </summary>
        protected AlfaExternalSource extSrc;
        /// <summary>
        /// Root node of extSrcTree. The add commands clear and rebuild its children instead of
        /// inserting single nodes.
        /// </summary>
        protected TreeNode extSrcNode;
        private IContainer components;
        protected System.Windows.Forms.ImageList fullImageList;

        /// <summary>
        /// The two grids are created in code and docked into the designer's placeholder panels.
        /// Only connAttrGrid reports row selection, which is what enables the attribute Add button.
        /// The connection buttons start disabled because no connection has been chosen yet;
        /// OnConnectionSelected is what first enables Open.
        /// </summary>
        public ExternalSourceControl()
        {
            InitializeComponent();
            connAttrGrid = new AlfaGrid();
            connAttrGrid.Dock = DockStyle.Fill;
            connAttrPanel.Controls.Add(connAttrGrid);
            connAttrGrid.OnSelectRow += OnSelectConnAttribute;

            extSrcAttrGrid = new AlfaGrid();
            extSrcAttrGrid.Dock = DockStyle.Fill;
            extSrcAttrPanel.Controls.Add(extSrcAttrGrid);

            connOpenBtn.Enabled = false;
            connCloseBtn.Enabled = false;
            connAttrAddBtn.Enabled = false;
            addBtn.Enabled = false;
            removeBtn.Enabled = false;
            reorderBtn.Enabled = false;
            // The image keys used when creating nodes ("Group", "ImportDB", "ClassWithTable",
            // "PropertyPublic") must be registered in fullImageList in InitializeComponent, or the
            // nodes show no icon.
            extSrcTree.ImageList = fullImageList;
            FormsTr.TranslateControl(this);
        }

        #region Properties

        public AlfaPropertyGrid PropertyGrid
        {
            get
            {
                return propGrid;
            }
            set
            {
                propGrid = value;
            }
        }

        /// <summary>
        /// Setting null clears extSrc as well, after which Rescan, ReRead and the tree commands
        /// would dereference null.
        /// </summary>
        public ExternalSourceDesignHandler Handler
        {
            get { return handler; }
            set
            {
                handler = value;
                if (handler != null)
                    extSrc = handler.Source;
                else
                    extSrc = null;
            }
        }

        #endregion

        /// <summary>
        /// Adds a root node for extSrc and refills the connection list in Connections order.
        /// Selecting index 0 in code raises SelectedIndexChanged, so OnConnectionSelected runs and
        /// enables the Open button. With zero connections the combo stays empty and Open stays
        /// disabled.
        /// </summary>
        public void Rescan()
        {
            CreateExternalSourceNode();
            connCombobox.Items.Clear();
            for (int i = 0; i < extSrc.Connections.Count; i++)
            {
                connCombobox.Items.Add(extSrc.Connections[i]);
                if (i == 0)
                    connCombobox.SelectedIndex = 0;
            }
            extSrcTree.ExpandAll();
        }

        /// <summary>
        /// Unlike Rescan, this clears the tree before rebuilding it and leaves the connection combo
        /// box as it is.
        /// </summary>
        public void ReRead()
        {
            extSrcTree.BeginUpdate();
            extSrcTree.Nodes.Clear();
            CreateExternalSourceNode();
            extSrcTree.EndUpdate();
            extSrcTree.ExpandAll();
        }

        #region Create Nodes

        private void CreateExternalSourceNode()
        {
            // With a null selection object, no node is selected here, so the property grid keeps
            // whatever it showed before.
            extSrcTree.BeginUpdate();
            extSrcNode = extSrcTree.Nodes.Add(extSrc.Name);
            extSrcNode.Tag = extSrc;
            extSrcNode.ImageKey = "Group";
            extSrcNode.SelectedImageKey = "Group";
            BuildExternalSourceNode(extSrcNode, null);
            extSrcTree.EndUpdate();
        }

        /// <summary>
        /// Connections are added before objects, so connection nodes always sit above object nodes
        /// under the root. When a built node's Tag is the same instance as aSelObj, that node is
        /// selected, which raises AfterSelect and refreshes the property grid.
        /// </summary>
        private void BuildExternalSourceNode(TreeNode aNode, Object aSelObj)
        {
            for (int i = 0; i < extSrc.Connections.Count; i++)
                CreateExternalSourceConnectionNode(aNode, extSrc.Connections[i], aSelObj);
            for (int i = 0; i < extSrc.Objects.Count; i++)
                CreateExternalObjectNode(aNode, extSrc.Objects[i], aSelObj);
        }

        /// <summary>
        /// The node text is the raw connection string; a connection added from the context menu
        /// shows "&lt;empty&gt;" until it is edited.
        /// </summary>
        private TreeNode CreateExternalSourceConnectionNode(TreeNode aParent, AlfaExternalSourceConnection aConn, Object aSelObj)
        {
            TreeNode nd = aParent.Nodes.Add(aConn.ConnectionString);
            nd.Tag = aConn;
            nd.ImageKey = "ImportDB";
            nd.SelectedImageKey = "ImportDB";
            if (aSelObj == aConn)
                extSrcTree.SelectedNode = nd;
            return nd;
        }

        /// <summary>
        /// The node is labelled with the model class name, not the external name. Its attribute
        /// children are built immediately.
        /// </summary>
        private TreeNode CreateExternalObjectNode(TreeNode aParent, AlfaExternalObject anObj, Object aSelObj)
        {
            TreeNode nd = aParent.Nodes.Add(anObj.AlfaClass);
            nd.Tag = anObj;
            nd.ImageKey = "ClassWithTable";
            nd.SelectedImageKey = "ClassWithTable";
            BuildExternalObjectNode(nd, aSelObj);
            return nd;
        }

        private void BuildExternalObjectNode(TreeNode aNode, Object aSelObj)
        {
            // Tag must already hold the external object; CreateExternalObjectNode sets it before
            // calling here, and OnCreateExternalAttribute passes a node that was built that way.
            AlfaExternalObject extObj = (AlfaExternalObject)aNode.Tag;
            for (int i = 0; i < extObj.Attributes.Count; i++)
                CreateExternalAttribueNode(aNode, extObj.Attributes[i]);
            if (aSelObj == extObj)
                extSrcTree.SelectedNode = aNode;
        }

        /// <summary>
        /// Builds one row per attribute, in list order, with the external name, the mapped property
        /// and the key flag. For example, an object with attributes A (key) and B gives the rows
        /// (A, propA, true) and (B, propB, false). Column captions go through Tr.Translate; the
        /// internal column names stay fixed for GetColIndex.
        /// </summary>
        private AlfaDataSet CreateExternalAttributesDataSet(AlfaExternalObject anObj, Object aSelObj)
        {
            AlfaDataSet ds = new AlfaDataSet("", "");
            ds.AddColumn("ExternalName", AlfaValueType.String, true);
            ds.AddColumn("AlfaProperty", AlfaValueType.String, true);
            ds.AddColumn("IsKey", AlfaValueType.Boolean, true);
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(Tr.Translate("External Name"), ds.GetColIndex("ExternalName"));
            ds.Info.CreateColInfo(Tr.Translate("Alfa Property"), ds.GetColIndex("AlfaProperty"));
            ds.Info.CreateColInfo(Tr.Translate("Class Key"), ds.GetColIndex("IsKey"));
            for (int i = 0; i < anObj.Attributes.Count; i++)
            {
                AlfaExternalAttribute extAttr = anObj.Attributes[i];
                AlfaDataSetRow row = ds.AddEmptyRow();
                row.Values[ds.GetColIndex("ExternalName")].Set(extAttr.ExternalName);
                row.Values[ds.GetColIndex("AlfaProperty")].Set(extAttr.AlfaProperty);
                row.Values[ds.GetColIndex("IsKey")].Set(extAttr.IsKey);
            }
            return ds;
        }

        private TreeNode CreateExternalAttribueNode(TreeNode aParent, AlfaExternalAttribute anAttr)
        {
            TreeNode nd = aParent.Nodes.Add(anAttr.ExternalName);
            nd.Tag = anAttr;
            nd.ImageKey = "PropertyPublic";
            nd.SelectedImageKey = "PropertyPublic";
            return nd;
        }

        #endregion


        /// <summary>
        /// The grid is emptied first, so selecting a connection, attribute or root node leaves it
        /// blank. Errors are shown in a dialog instead of escaping the event handler.
        /// </summary>
        private void OnSrcTreeNodeSelected(object sender, TreeViewEventArgs e)
        {
            try
            {
                extSrcAttrGrid.SetDataSet(null);
                SetPropertyGridObject(e.Node);
                if (e.Node.Tag is AlfaExternalObject)
                {
                    AlfaExternalObject extObj = (AlfaExternalObject)e.Node.Tag;
                    AlfaDataSet ds = CreateExternalAttributesDataSet(extObj, null);
                    extSrcAttrGrid.SetDataSet(ds);
                    AlfaResizeableForm.ForceResize(this);
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// The handler builds a node's children when the node is selected, and then supplies that
        /// node's attribute data set for the lower grid.
        /// </summary>
        private void OnConnTreeNodeSelected(object sender, TreeViewEventArgs e)
        {
            try
            {
                TreeNode nd = e.Node;
                handler.BuildSubNodes(nd);
                AlfaDataSet ds = handler.GetAttributeDataSet(nd);
                connAttrGrid.SetDataSet(ds);
                AlfaResizeableForm.ForceResize(this);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Add becomes available only after a row is clicked in a grid that holds data. Opening,
        /// closing or switching the connection disables it again.
        /// </summary>
        protected void OnSelectConnAttribute(int iRow, int iCol)
        {
            if (connAttrGrid.DataSet == null)
                return;
            connAttrAddBtn.Enabled = true;
        }

        /// <summary>
        /// Picks a descriptor by the runtime type of the node's Tag and hands it to the property
        /// grid. A Tag of any other type leaves descr null, which clears the grid. Each call
        /// subscribes the change handler on the new descriptor.
        /// </summary>
        private void SetPropertyGridObject(TreeNode aNode)
        {
            AlfaObjDescriptor descr = null;
            
            if (aNode.Tag is AlfaExternalSource)
            {
                descr = new ExternalSourceDescriptors.SourceDescriptor(propGrid, (AlfaExternalSource)aNode.Tag);
            }
            else if (aNode.Tag is AlfaExternalObject)
            {
                AlfaExternalObject extObj = (AlfaExternalObject)aNode.Tag;
                // For SQL Server and Oracle sources, the descriptor receives connTree's root node
                // whenever any connTree node is selected, so it can draw on the live remote
                // structure.
                if (extSrc.Type == AlfaExternalSource.Types.SQLServer && connTree.SelectedNode != null)
                    descr = new ExternalSourceDescriptors.ExternalObjectDescriptor(propGrid, extObj, connTree.Nodes[0]);
                else if (extSrc.Type == AlfaExternalSource.Types.ORACLE && connTree.SelectedNode != null)
                    descr = new ExternalSourceDescriptors.ExternalObjectDescriptor(propGrid, extObj, connTree.Nodes[0]);
                else
                    descr = new ExternalSourceDescriptors.ExternalObjectDescriptor(propGrid, extObj);
            }
            else if (aNode.Tag is AlfaExternalAttribute)
            {
                AlfaExternalAttribute extAttr = (AlfaExternalAttribute)aNode.Tag;
                // Attribute nodes are always children of an object node, so the parent's Tag holds
                // the owning object.
                AlfaExternalObject extObj = (AlfaExternalObject)aNode.Parent.Tag;
                // The handler is cast to the concrete class chosen by extSrc.Type, so the
                // handler's class must match the source type. Column details are fetched only
                // while the handler reports a live connection; otherwise a descriptor without them
                // is built.
                if (extSrc.Type == AlfaExternalSource.Types.SQLServer && handler != null && ((SQLServerDesignHandler)handler).IsConnected())
                {
                    AlfaStrArray colDesc = ((SQLServerDesignHandler)handler).GetColumnDescription(extObj.ExternalName);
                    descr = new ExternalSourceDescriptors.ExternalAttributeDescriptor(propGrid, extAttr, extObj, colDesc);
                }
                else if (extSrc.Type == AlfaExternalSource.Types.ORACLE && handler != null && ((OracleServerDesignHandler)handler).IsConnected())
                {
                    AlfaStrArray colDesc = ((OracleServerDesignHandler)handler).GetColumnDescription(extObj.ExternalName);
                    descr = new ExternalSourceDescriptors.ExternalAttributeDescriptor(propGrid, extAttr, extObj, colDesc);
                }
                else
                    descr = new ExternalSourceDescriptors.ExternalAttributeDescriptor(propGrid, extAttr, extObj);
            }
            else if (aNode.Tag is AlfaExternalSourceConnection)
            {
                AlfaExternalSourceConnection conn = (AlfaExternalSourceConnection)aNode.Tag;
                AlfaExternalSource extSource = aNode.Parent.Tag as AlfaExternalSource;
                // The descriptor is told the connection succeeded only when this connection is the
                // one currently open as TestConnection.
                bool success = handler.TestConnection == conn;
                descr = new ExternalSourceDescriptors.ConnectionDescriptor(propGrid, extSource, conn, success);
            }

            propGrid.SelectedObject = descr;
            if (descr != null)
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeMemberChanged);
        }

        /// <summary>
        /// The Changed guard makes the star appear once. For example, a caption of "Source" becomes
        /// "*Source" on the first edit, and later edits leave it unchanged.
        /// </summary>
        private void OnNodeMemberChanged(object sender, AlfaDEventArgs e)
        {
            if (!extSrc.Changed)
            {
                extSrc.Changed = true;
                if (Parent != null)
                    Parent.Text = "*" + Parent.Text;
            }
        }

        /// <summary>
        /// Does nothing when no connection is chosen. If opening throws, the buttons keep their
        /// state and the error is shown.
        /// </summary>
        private void OnOpenConnection(object sender, EventArgs e)
        {
            try
            {
                if (connCombobox.SelectedItem == null)
                {
                    return;
                }

                AlfaExternalSourceManager.RemoveLastSucceedConnection(extSrc.SourceID);
                AlfaExternalSourceConnection conn = (AlfaExternalSourceConnection)connCombobox.SelectedItem;
                if (conn.ProtocolVersion == AlfaExtLDAPConnector.ProtocolVersions.V3)
                    conn.ProtocolVersion = AlfaExtLDAPConnector.ProtocolVersions.NA;//filter user specified protocol3 that should actualy be unknown
                // The remote structure is loaded into connTree only after the connection is open.
                handler.OpenConnection(conn);
                handler.BuildRootNodes(connTree);
                // While open, the combo box is locked so the open connection can't be switched
                // without closing it first.
                connAttrAddBtn.Enabled = false;
                connOpenBtn.Enabled = false;
                connCloseBtn.Enabled = true;
                connCombobox.Enabled = false;
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        private void OnCloseConnection(object sender, EventArgs e)
        {
            try
            {
                CloseConnection();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// A failure while closing is logged and swallowed so that the state reset below always
        /// runs.
        /// </summary>
        private void CloseConnection()
        {
            try
            {
                handler.CloseConnection();
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Presentation, ex.Message, ex, false);//in some cases the closeconnection causes an exception but it is not important
            }
            // Clearing TestConnection re-enables "Add New External Connection" in the context
            // menu. It also makes connection descriptors report no success.
            handler.TestConnection = null;
            connTree.BeginUpdate();
            connTree.Nodes.Clear();
            connTree.EndUpdate();
            connAttrAddBtn.Enabled = false;
            connOpenBtn.Enabled = true;
            connCloseBtn.Enabled = false;
            connCombobox.Enabled = true;
        }

        /// <summary>
        /// The clicked node is selected first because every menu command acts on
        /// extSrcTree.SelectedNode. The root node offers no Delete entry, so every deletable node
        /// has a parent.
        /// </summary>
        private void OnSrcTreeNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                extSrcTree.SelectedNode = e.Node;

                AlfaUniEntryArray entries = new AlfaUniEntryArray();
                AlfaUniEntry sep = new AlfaUniEntry("-", "-", null, false);

                if (e.Node.Tag is AlfaExternalSource)
                {
                    // Adding a connection is disabled while a test connection is open.
                    entries.Add("addConn", Tr.Translate("Add New External Connection"), new ActionHandler(CmAddNewExternalConnection)).Enabled = (handler.TestConnection == null);
                    entries.Add("addObj", Tr.Translate("Add New External Object"), new ActionHandler(CmAddNewExternalObject));
                    entries.Add(sep);
                }
                else if (e.Node.Tag is AlfaExternalObject)
                {
                    entries.Add("addAttr", Tr.Translate("Add New External Attribute"), new ActionHandler(CmAddNewExternalAttribute));
                    entries.Add("delete", Tr.Translate("Delete"), new ActionHandler(CmDelete));
                }
                else if (e.Node.Tag is AlfaExternalSourceConnection)
                {
                    if (extSrc.Type == AlfaExternalSource.Types.SQLServer)
                    {
                        entries.Add("buildConn", Tr.Translate("Build SQL Server Connection"), new ActionHandler(CmBuildSqlServerConnection));
                        entries.Add(sep);
                    }
                    entries.Add("delete", Tr.Translate("Delete"), new ActionHandler(CmDelete));
                }
                else if (e.Node.Tag is AlfaExternalAttribute)
                {
                    entries.Add("delete", Tr.Translate("Delete"), new ActionHandler(CmDelete));
                }
                if (entries.Count > 0)
                {
                    cMenu.Entries.Clear();
                    cMenu.Entries.AddRange(entries);
                    cMenu.Show(extSrcTree.PointToScreen(e.Location));
                }
            }
        }

        private void OnConnTreeNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
        }

        /// <summary>
        /// Offers only model classes that have a table and are not already mapped, sorted by name.
        /// Only the first selection is used. The root's children are rebuilt, and the new object
        /// node is selected so its properties appear at once.
        /// </summary>
        private void CmAddNewExternalObject(AlfaUniEntry entry)
        {
            AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();
            dlg.Text = Tr.Translate("Select Class");

            AlfaStrArray classes = new AlfaStrArray();
            for (int i = 0; i < AlfaRunTimeEnv.ModelSource.Classes.Count; i++)
            {
                AlfaClass cls = AlfaRunTimeEnv.ModelSource.Classes[i];
                if (cls.HasTable && !extSrc.Objects.Contains(cls.Name))
                    classes.Add(cls.Name);
            }
            classes.Sort();
            dlg.Items = classes;
            System.Windows.Forms.DialogResult res = dlg.ShowDialog();
            dlg.Dispose();

            if (res != System.Windows.Forms.DialogResult.OK || dlg.SelectionCount == 0)
                return;

            AlfaExternalObject path = new AlfaExternalObject();
            path.AlfaClass = (string)dlg.Selection[0];
            extSrc.Objects.Add(path);
            extSrcTree.BeginUpdate();
            extSrcNode.Nodes.Clear();
            BuildExternalSourceNode(extSrcNode, path);
            extSrcTree.EndUpdate();
        }

        /// <summary>
        /// The menu offers this only on the root node, so SelectedNode's Tag is the source. The new
        /// connection also goes into the combo box so it can be tested.
        /// </summary>
        private void CmAddNewExternalConnection(AlfaUniEntry entry)
        {
            AlfaExternalSource extSrc = (AlfaExternalSource)extSrcTree.SelectedNode.Tag;
            AlfaExternalSourceConnection conn = new AlfaExternalSourceConnection();
            conn.ConnectionString = "<empty>";
            extSrc.Connections.Add(conn);
            extSrcTree.BeginUpdate();
            extSrcNode.Nodes.Clear();
            BuildExternalSourceNode(extSrcNode, conn);
            extSrcTree.EndUpdate();
            connCombobox.Items.Add(conn);
        }

        private void CmBuildSqlServerConnection(AlfaUniEntry entry)
        {
        }

        /// <summary>
        /// Appends a blank attribute and selects its node so it can be filled in through the
        /// property grid.
        /// </summary>
        private void CmAddNewExternalAttribute(AlfaUniEntry entry)
        {
            TreeNode n = extSrcTree.SelectedNode;
            AlfaExternalObject extObj = (AlfaExternalObject)n.Tag;
            AlfaExternalAttribute attr = new AlfaExternalAttribute();
            extObj.Attributes.Add(attr);
            extSrcTree.BeginUpdate();
            TreeNode nd = CreateExternalAttribueNode(n, attr);
            extSrcTree.SelectedNode = nd;
            extSrcTree.EndUpdate();
        }


        /// <summary>
        /// Needs both a data set in connAttrGrid and an external object selected in extSrcTree;
        /// otherwise it does nothing. The handler converts the selected rows into attributes, and
        /// an empty result changes nothing. The object's node children and the mapping grid are
        /// then rebuilt.
        /// </summary>
        private void OnCreateExternalAttribute(object sender, EventArgs e)
        {
            AlfaDataSet ds = connAttrGrid.DataSet;
            if (ds == null)
                return;

            TreeNode n = extSrcTree.SelectedNode;
            if (n == null || !(n.Tag is AlfaExternalObject))
                return;
            AlfaExternalObject extObj = (AlfaExternalObject)n.Tag;

            AlfaExternalAttributeArray extAttrs = handler.CreateExternalAttributes(ds, ds.SelectedIndexes);
            if (extAttrs.Count == 0)
                return;
            for (int i = 0; i < extAttrs.Count; i++)
                extObj.Attributes.Add(extAttrs[i]);

            extSrcTree.BeginUpdate();
            n.Nodes.Clear();
            BuildExternalObjectNode(n, extAttrs[0]);
            extSrcTree.EndUpdate();

            ds = CreateExternalAttributesDataSet(extObj, null);
            extSrcAttrGrid.SetDataSet(ds);

            AlfaResizeableForm.ForceResize(this);
        }

        /// <summary>
        /// If the connection being deleted is the open test connection, it is closed first so the
        /// handler does not keep a removed connection. The deleted connection is also dropped from
        /// the combo box.
        /// </summary>
        private void CmDelete(AlfaUniEntry entry)
        {
            TreeNode n = extSrcTree.SelectedNode;

            if (System.Windows.Forms.MessageBox.Show(Tr.Translate("Are you sure that you want to delete the selected node?"),
                "Briritor", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
                return;

            if (n.Tag is AlfaExternalSourceConnection)
            {
                if (handler.TestConnection == n.Tag)
                    CloseConnection();
                extSrc.Connections.Remove(n.Tag);
                connCombobox.Items.Remove(n.Tag);
            }
            else if (n.Tag is AlfaExternalObject)
                extSrc.Objects.Remove(n.Tag);
            else if (n.Tag is AlfaExternalAttribute)
                ((AlfaExternalObject)n.Parent.Tag).Attributes.Remove(n.Tag);
            extSrcTree.BeginUpdate();
            // The parent is selected before the node is removed, so the property grid moves to the
            // parent rather than to a neighbouring node.
            extSrcTree.SelectedNode = n.Parent;
            n.Remove();
            extSrcTree.EndUpdate();
        }

        /// <summary>
        /// Choosing the connection that is already open is a no-op. Any other choice resets the
        /// buttons so Open must be pressed again, and closes a connection that is still open.
        /// </summary>
        private void OnConnectionSelected(object sender, EventArgs e)
        {
            AlfaExternalSourceConnection conn = (AlfaExternalSourceConnection)connCombobox.SelectedItem;
            if ((handler.TestConnection == conn) && conn != null)
                return; // nothing has changed.

            connAttrAddBtn.Enabled = false;
            connOpenBtn.Enabled = true;
            connCloseBtn.Enabled = false;

            if (conn == null)
                return;

            if (handler.TestConnection != null)
            {
                handler.CloseConnection();
            }

        }

        /// <summary>
        /// components holds the designer-created fullImageList, so disposing it releases the icons
        /// too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the left split holds the test connection tree above its attribute
        /// panel, and the right split holds the definition tree above its mapping panel. Tree,
        /// combo and button events are wired to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExternalSourceControl));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.connTree = new System.Windows.Forms.TreeView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.connCombobox = new System.Windows.Forms.ToolStripComboBox();
            this.connOpenBtn = new System.Windows.Forms.ToolStripButton();
            this.connCloseBtn = new System.Windows.Forms.ToolStripButton();
            this.connAttrAddBtn = new System.Windows.Forms.ToolStripButton();
            this.connAttrPanel = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.extSrcTree = new System.Windows.Forms.TreeView();
            this.extSrcAttrPanel = new System.Windows.Forms.Panel();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.addBtn = new System.Windows.Forms.ToolStripButton();
            this.removeBtn = new System.Windows.Forms.ToolStripButton();
            this.reorderBtn = new System.Windows.Forms.ToolStripButton();
            this.fullImageList = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).BeginInit();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            this.toolStrip2.SuspendLayout();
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
            this.splitContainer1.Panel1.Controls.Add(this.groupBox2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.groupBox1);
            this.splitContainer1.Size = new System.Drawing.Size(864, 573);
            this.splitContainer1.SplitterDistance = 360;
            this.splitContainer1.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.splitContainer2);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(360, 573);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Test Connection";
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(3, 16);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.connTree);
            this.splitContainer2.Panel1.Controls.Add(this.toolStrip1);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.connAttrPanel);
            this.splitContainer2.Size = new System.Drawing.Size(354, 554);
            this.splitContainer2.SplitterDistance = 346;
            this.splitContainer2.TabIndex = 1;
            // 
            // connTree
            // 
            this.connTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.connTree.HideSelection = false;
            this.connTree.Location = new System.Drawing.Point(0, 25);
            this.connTree.Name = "connTree";
            this.connTree.Size = new System.Drawing.Size(354, 321);
            this.connTree.TabIndex = 3;
            this.connTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnConnTreeNodeSelected);
            this.connTree.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnConnTreeNodeMouseClick);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.connCombobox,
            this.connOpenBtn,
            this.connCloseBtn,
            this.connAttrAddBtn});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(354, 25);
            this.toolStrip1.TabIndex = 2;
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(69, 22);
            this.toolStripLabel1.Text = "Connection";
            // 
            // connCombobox
            // 
            this.connCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.connCombobox.Name = "connCombobox";
            this.connCombobox.Size = new System.Drawing.Size(150, 25);
            this.connCombobox.SelectedIndexChanged += new System.EventHandler(this.OnConnectionSelected);
            // 
            // connOpenBtn
            // 
            this.connOpenBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.connOpenBtn.Image = ((System.Drawing.Image)(resources.GetObject("connOpenBtn.Image")));
            this.connOpenBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.connOpenBtn.Name = "connOpenBtn";
            this.connOpenBtn.Size = new System.Drawing.Size(23, 22);
            this.connOpenBtn.Text = "Open Connection";
            this.connOpenBtn.Click += new System.EventHandler(this.OnOpenConnection);
            // 
            // connCloseBtn
            // 
            this.connCloseBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.connCloseBtn.Image = ((System.Drawing.Image)(resources.GetObject("connCloseBtn.Image")));
            this.connCloseBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.connCloseBtn.Name = "connCloseBtn";
            this.connCloseBtn.Size = new System.Drawing.Size(23, 22);
            this.connCloseBtn.Text = "Close Connection";
            this.connCloseBtn.Click += new System.EventHandler(this.OnCloseConnection);
            // 
            // connAttrAddBtn
            // 
            this.connAttrAddBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.connAttrAddBtn.Image = ((System.Drawing.Image)(resources.GetObject("connAttrAddBtn.Image")));
            this.connAttrAddBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.connAttrAddBtn.Name = "connAttrAddBtn";
            this.connAttrAddBtn.Size = new System.Drawing.Size(23, 22);
            this.connAttrAddBtn.Text = "Create Attribute from external source";
            this.connAttrAddBtn.Click += new System.EventHandler(this.OnCreateExternalAttribute);
            // 
            // connAttrPanel
            // 
            this.connAttrPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.connAttrPanel.Location = new System.Drawing.Point(0, 0);
            this.connAttrPanel.Name = "connAttrPanel";
            this.connAttrPanel.Size = new System.Drawing.Size(354, 204);
            this.connAttrPanel.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.splitContainer3);
            this.groupBox1.Controls.Add(this.toolStrip2);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(500, 573);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "External Source Definition";
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.Location = new System.Drawing.Point(3, 41);
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer3.Panel1
            // 
            this.splitContainer3.Panel1.Controls.Add(this.extSrcTree);
            // 
            // splitContainer3.Panel2
            // 
            this.splitContainer3.Panel2.Controls.Add(this.extSrcAttrPanel);
            this.splitContainer3.Size = new System.Drawing.Size(494, 529);
            this.splitContainer3.SplitterDistance = 320;
            this.splitContainer3.TabIndex = 4;
            // 
            // extSrcTree
            // 
            this.extSrcTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.extSrcTree.Location = new System.Drawing.Point(0, 0);
            this.extSrcTree.Name = "extSrcTree";
            this.extSrcTree.Size = new System.Drawing.Size(494, 320);
            this.extSrcTree.TabIndex = 5;
            this.extSrcTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnSrcTreeNodeSelected);
            this.extSrcTree.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnSrcTreeNodeMouseClick);
            // 
            // extSrcAttrPanel
            // 
            this.extSrcAttrPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.extSrcAttrPanel.Location = new System.Drawing.Point(0, 0);
            this.extSrcAttrPanel.Name = "extSrcAttrPanel";
            this.extSrcAttrPanel.Size = new System.Drawing.Size(494, 205);
            this.extSrcAttrPanel.TabIndex = 2;
            // 
            // toolStrip2
            // 
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addBtn,
            this.removeBtn,
            this.reorderBtn});
            this.toolStrip2.Location = new System.Drawing.Point(3, 16);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(494, 25);
            this.toolStrip2.TabIndex = 3;
            // 
            // addBtn
            // 
            this.addBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addBtn.Image = ((System.Drawing.Image)(resources.GetObject("addBtn.Image")));
            this.addBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.addBtn.Name = "addBtn";
            this.addBtn.Size = new System.Drawing.Size(23, 22);
            this.addBtn.Text = "Add";
            // 
            // removeBtn
            // 
            this.removeBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.removeBtn.Image = ((System.Drawing.Image)(resources.GetObject("removeBtn.Image")));
            this.removeBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.removeBtn.Name = "removeBtn";
            this.removeBtn.Size = new System.Drawing.Size(23, 22);
            this.removeBtn.Text = "Remove";
            // 
            // reorderBtn
            // 
            this.reorderBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.reorderBtn.Image = ((System.Drawing.Image)(resources.GetObject("reorderBtn.Image")));
            this.reorderBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.reorderBtn.Name = "reorderBtn";
            this.reorderBtn.Size = new System.Drawing.Size(23, 22);
            this.reorderBtn.Text = "Reorder";
            // 
            // fullImageList
            // 
            this.fullImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("fullImageList.ImageStream")));
            this.fullImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.fullImageList.Images.SetKeyName(0, "ClassWithTable");
            this.fullImageList.Images.SetKeyName(1, "PropertyPublic");
            this.fullImageList.Images.SetKeyName(2, "ImportDB");
            this.fullImageList.Images.SetKeyName(3, "Group");
            this.fullImageList.Images.SetKeyName(4, "Class");
            this.fullImageList.Images.SetKeyName(5, "Action");
            this.fullImageList.Images.SetKeyName(6, "ActiveClassKey");
            this.fullImageList.Images.SetKeyName(7, "Application");
            this.fullImageList.Images.SetKeyName(8, "C#");
            this.fullImageList.Images.SetKeyName(9, "Check");
            this.fullImageList.Images.SetKeyName(10, "Classes");
            this.fullImageList.Images.SetKeyName(11, "ClassKey");
            this.fullImageList.Images.SetKeyName(12, "ClassPrivate");
            this.fullImageList.Images.SetKeyName(13, "ClassProtected");
            this.fullImageList.Images.SetKeyName(14, "ClassPublic");
            this.fullImageList.Images.SetKeyName(15, "ClassWithoutTable");
            this.fullImageList.Images.SetKeyName(16, "Confirm");
            this.fullImageList.Images.SetKeyName(17, "Delegate");
            this.fullImageList.Images.SetKeyName(18, "EnumPrivate");
            this.fullImageList.Images.SetKeyName(19, "EnumProtected");
            this.fullImageList.Images.SetKeyName(20, "EnumPublic");
            this.fullImageList.Images.SetKeyName(21, "Enums");
            this.fullImageList.Images.SetKeyName(22, "Event");
            this.fullImageList.Images.SetKeyName(23, "Explorer");
            this.fullImageList.Images.SetKeyName(24, "ExportDB");
            this.fullImageList.Images.SetKeyName(25, "ExportImport");
            this.fullImageList.Images.SetKeyName(26, "Folder_Closed");
            this.fullImageList.Images.SetKeyName(27, "Folder_Open");
            this.fullImageList.Images.SetKeyName(28, "Goto");
            this.fullImageList.Images.SetKeyName(29, "GuiScheme");
            this.fullImageList.Images.SetKeyName(30, "IconGroupPrivate");
            this.fullImageList.Images.SetKeyName(31, "IconGroupProtected");
            this.fullImageList.Images.SetKeyName(32, "IconGroupPublic");
            this.fullImageList.Images.SetKeyName(33, "InheritProperty");
            this.fullImageList.Images.SetKeyName(34, "MailTo");
            this.fullImageList.Images.SetKeyName(35, "Menu");
            this.fullImageList.Images.SetKeyName(36, "WizardSubNode");
            this.fullImageList.Images.SetKeyName(37, "MenuItem");
            this.fullImageList.Images.SetKeyName(38, "MenuSeparator");
            this.fullImageList.Images.SetKeyName(39, "MMCulture");
            this.fullImageList.Images.SetKeyName(40, "Notify");
            this.fullImageList.Images.SetKeyName(41, "OwnProperty");
            this.fullImageList.Images.SetKeyName(42, "Perform");
            this.fullImageList.Images.SetKeyName(43, "Presentation");
            this.fullImageList.Images.SetKeyName(44, "PresentationItem");
            this.fullImageList.Images.SetKeyName(45, "PresentationObject");
            this.fullImageList.Images.SetKeyName(46, "PresentationParam");
            this.fullImageList.Images.SetKeyName(47, "Profile");
            this.fullImageList.Images.SetKeyName(48, "Properties");
            this.fullImageList.Images.SetKeyName(49, "PropertyPrivate");
            this.fullImageList.Images.SetKeyName(50, "PropertyProtected");
            this.fullImageList.Images.SetKeyName(51, "Refuse");
            this.fullImageList.Images.SetKeyName(52, "Report");
            this.fullImageList.Images.SetKeyName(53, "ReportActive");
            this.fullImageList.Images.SetKeyName(54, "ReportPlan");
            this.fullImageList.Images.SetKeyName(55, "ReportRetired");
            this.fullImageList.Images.SetKeyName(56, "SolutionManager");
            this.fullImageList.Images.SetKeyName(57, "SqlQuery");
            this.fullImageList.Images.SetKeyName(58, "StartWorkflow");
            this.fullImageList.Images.SetKeyName(59, "StateMonitor");
            this.fullImageList.Images.SetKeyName(60, "Step");
            this.fullImageList.Images.SetKeyName(61, "TextTemplateLocale");
            this.fullImageList.Images.SetKeyName(62, "TextTemplatePrivate");
            this.fullImageList.Images.SetKeyName(63, "TextTemplateProtected");
            this.fullImageList.Images.SetKeyName(64, "TextTemplatePublic");
            this.fullImageList.Images.SetKeyName(65, "ViewEntry");
            this.fullImageList.Images.SetKeyName(66, "VisibilityRule");
            this.fullImageList.Images.SetKeyName(67, "Warning");
            this.fullImageList.Images.SetKeyName(68, "XmlObjectPublic");
            this.fullImageList.Images.SetKeyName(69, "WorkflowActive");
            this.fullImageList.Images.SetKeyName(70, "WorkflowExpand");
            this.fullImageList.Images.SetKeyName(71, "WorkflowPlan");
            this.fullImageList.Images.SetKeyName(72, "WorkflowRetired");
            this.fullImageList.Images.SetKeyName(73, "WorkflowTemplate");
            this.fullImageList.Images.SetKeyName(74, "XmlObjectPrivate");
            this.fullImageList.Images.SetKeyName(75, "XmlObjectProtected");
            this.fullImageList.Images.SetKeyName(76, "ToolboxDiagram");
            this.fullImageList.Images.SetKeyName(77, "DiagramDef");
            this.fullImageList.Images.SetKeyName(78, "DiagramDefObject");
            this.fullImageList.Images.SetKeyName(79, "DiagramDefSection");
            this.fullImageList.Images.SetKeyName(80, "Assembly");
            this.fullImageList.Images.SetKeyName(81, "BusinessModulePublic");
            this.fullImageList.Images.SetKeyName(82, "BusinessModuleProtected");
            this.fullImageList.Images.SetKeyName(83, "BusinessModulePrivate");
            this.fullImageList.Images.SetKeyName(84, "BusinessFunction");
            this.fullImageList.Images.SetKeyName(85, "UserProfile");
            this.fullImageList.Images.SetKeyName(86, "UserGroup");
            this.fullImageList.Images.SetKeyName(87, "User");
            this.fullImageList.Images.SetKeyName(88, "ScriptExecutor");
            this.fullImageList.Images.SetKeyName(89, "MenuButton");
            this.fullImageList.Images.SetKeyName(90, "Mandate");
            this.fullImageList.Images.SetKeyName(91, "Environment");
            this.fullImageList.Images.SetKeyName(92, "ObjectProfile");
            this.fullImageList.Images.SetKeyName(93, "BusinessFunction_private");
            this.fullImageList.Images.SetKeyName(94, "BusinessFunction_protected");
            this.fullImageList.Images.SetKeyName(95, "BusinessFunction_public");
            this.fullImageList.Images.SetKeyName(96, "ReportActive_private");
            this.fullImageList.Images.SetKeyName(97, "ReportActive_protected");
            this.fullImageList.Images.SetKeyName(98, "ReportActive_public");
            this.fullImageList.Images.SetKeyName(99, "ReportPlan_private");
            this.fullImageList.Images.SetKeyName(100, "ReportPlan_protected");
            this.fullImageList.Images.SetKeyName(101, "ReportPlan_public");
            this.fullImageList.Images.SetKeyName(102, "ReportRetired_private");
            this.fullImageList.Images.SetKeyName(103, "ReportRetired_protected");
            this.fullImageList.Images.SetKeyName(104, "ReportRetired_public");
            this.fullImageList.Images.SetKeyName(105, "StepAction");
            this.fullImageList.Images.SetKeyName(106, "StepCondition");
            this.fullImageList.Images.SetKeyName(107, "Workspace");
            this.fullImageList.Images.SetKeyName(108, "View");
            this.fullImageList.Images.SetKeyName(109, "ObjectViewPrivate");
            this.fullImageList.Images.SetKeyName(110, "ObjectViewProtected");
            this.fullImageList.Images.SetKeyName(111, "ObjectViewPublic");
            this.fullImageList.Images.SetKeyName(112, "CustomEditorPrivate");
            this.fullImageList.Images.SetKeyName(113, "CustomEditorProtected");
            this.fullImageList.Images.SetKeyName(114, "CustomEditorPublic");
            this.fullImageList.Images.SetKeyName(115, "ObjectCockpit");
            this.fullImageList.Images.SetKeyName(116, "WizardPrivate");
            this.fullImageList.Images.SetKeyName(117, "WizardProtected");
            this.fullImageList.Images.SetKeyName(118, "WizardPublic");
            this.fullImageList.Images.SetKeyName(119, "ClassSettingsPrivate");
            this.fullImageList.Images.SetKeyName(120, "ClassSettingsProtected");
            this.fullImageList.Images.SetKeyName(121, "ClassSettingsPublic");
            this.fullImageList.Images.SetKeyName(122, "ViewSchemePrivate");
            this.fullImageList.Images.SetKeyName(123, "ViewSchemeProtected");
            this.fullImageList.Images.SetKeyName(124, "ViewSchemePublic");
            this.fullImageList.Images.SetKeyName(125, "AuditKeyPrivate");
            this.fullImageList.Images.SetKeyName(126, "AuditKeyProtected");
            this.fullImageList.Images.SetKeyName(127, "AuditKeyPublic");
            this.fullImageList.Images.SetKeyName(128, "ClassKeyPrivate");
            this.fullImageList.Images.SetKeyName(129, "ClassKeyProtected");
            this.fullImageList.Images.SetKeyName(130, "ClassKeyPublic");
            // 
            // ExternalSourceControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "ExternalSourceControl";
            this.Size = new System.Drawing.Size(864, 573);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).EndInit();
            this.splitContainer3.ResumeLayout(false);
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);

        }

        private SplitContainer splitContainer1;
        private GroupBox groupBox2;
        private SplitContainer splitContainer2;
        private TreeView connTree;
        private ToolStrip toolStrip1;
        private ToolStripButton connOpenBtn;
        private ToolStripButton connCloseBtn;
        private Panel connAttrPanel;
        private GroupBox groupBox1;
        private SplitContainer splitContainer3;
        private TreeView extSrcTree;
        private Panel extSrcAttrPanel;
        private ToolStrip toolStrip2;
        private ToolStripButton addBtn;
        private ToolStripButton removeBtn;
        private ToolStripButton reorderBtn;
        private ToolStripLabel toolStripLabel1;
        /// <summary>
        /// Items are AlfaExternalSourceConnection instances; OnOpenConnection and
        /// OnConnectionSelected cast SelectedItem back to that type.
        /// </summary>
        private ToolStripComboBox connCombobox;
        private ToolStripButton connAttrAddBtn;
    }

}
