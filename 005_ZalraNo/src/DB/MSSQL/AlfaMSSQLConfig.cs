/*
 * A Windows Forms dialog for configuring an MSSQL external source. The constructor fills two lists
 * with the connections and objects of the source it is given. Clicking Connect builds a DbHelper
 * from the connection string text box, replacing any earlier one, and lists the database's tables
 * in sorted order in the tree. Selecting a table then fills the grid with its column names and
 * types. That DbHelper is kept in a field between clicks and is disposed with the form.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using ZalraNo.LDAP;

namespace ZalraNo.DB.MSSQL
{
    /// <summary>
    /// Dialog für die Konfiguration einer MSSQL Datenbank
    /// </summary>
    public class AlfaMSSQLConfig : Form
    {
        /// <summary>
        /// Source handed in by the caller; the dialog reads its Connections and Objects lists but
        /// does not replace the reference.
        /// </summary>
        private readonly AlfaExternalSource _extSource;
        /// <summary>
        /// Null until the first Connect click; afterwards it holds the most recently created
        /// helper, which table selection reuses.
        /// </summary>
        private DbHelper _dbHelper;
        private IContainer components;
        private SplitContainer mainSplitContainer;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        private ToolStripContainer connectionsTS;
        private ToolStripContainer AlfaClassTS;
        private MenuStrip ConnectionsMS;
        private ToolStripMenuItem ConnectionsAdd;
        private ToolStripMenuItem ConnectionsRemove;
        private ToolStripContainer AlfaClassesTSC;
        private MenuStrip AlfaClassesMS;
        private ToolStripMenuItem AlfaClassesAdd;
        private ToolStripMenuItem AlfaClassesRemove;
        private GroupBox ConnectionsGB;
        private GroupBox AlfaClassesGB;
        private ListBox listBoxObjects;
        private ToolStripContainer MappingTSC;
        private DataGridView dgvMapping;
        private DataGridViewTextBoxColumn Parameter;
        private DataGridViewComboBoxColumn Property;
        private DataGridViewTextBoxColumn IsCaption;
        private DataGridViewTextBoxColumn IsSize;
        private DataGridViewCheckBoxColumn IsSearch;
        private DataGridViewCheckBoxColumn IsShow;
        private DataGridViewCheckBoxColumn IsSort;
        private DataGridViewCheckBoxColumn IsKey;
        private DataGridViewCheckBoxColumn IsLogin;
        private MenuStrip mappingMS;
        private ToolStripMenuItem mappingAdd;
        private ToolStripMenuItem mappingRemove;
        private SplitContainer splitContainer3;
        private GroupBox gb_mapping;
        private SplitContainer splitContainer6;
        private TreeView tvLDAPServer;
        private DataGridView dgvLdapAttrs;
        private DataGridViewTextBoxColumn TabColumn;
        private DataGridViewTextBoxColumn ColumnType;
        private BriritorListBox listBoxConnections;
        private GroupBox grp_Connection;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem discoverServerToolStripMenuItem;
        private TableLayoutPanel tableLayoutPanel1;
        private Button btn_Connect;
        private Label label1;
        private TextBox txtBox_ConnString;

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse
        /// </summary>
        /// <param name="copy"> External Source Objekt </param>
        public AlfaMSSQLConfig(AlfaExternalSource copy)
        {
            _extSource = copy;

            // Must run before the loops below, since it creates the list boxes they add to.
            InitializeComponent();

            // Connections
            foreach (AlfaExternalSourceConnection con in _extSource.Connections)
            {
                var objectname = con.ConnectionString;


                try
                {
                    if (!string.IsNullOrEmpty(objectname))
                    {
                        objectname = con.ConnectionString;
                    }
                    else
                    {
                        objectname = @"newConnection";
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex, false);
                }

                // The connection object itself is stored as the item, not a string.
                listBoxConnections.Items.Add(con);
            }

            foreach (AlfaExternalObject cls in _extSource.Objects)
            {
                // With no DisplayMember set, the standard ListBox shows each object's ToString
                // text.
                listBoxObjects.Items.Add(cls);
            }
        }

        #region Methods/Events

        private void discoverServerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var form = new MsSqlConnectionBuilder();

            form.ShowDialog(this);

            // The text box is only overwritten when the builder dialog closes with OK; on cancel
            // the previous string stays.
            if (form.DialogResult == DialogResult.OK)
            {
                txtBox_ConnString.Text = form.ConnectionString;
            }

            // A form shown with ShowDialog is not disposed when it closes, so it is released here.
            form.Dispose();
        }

        private void btn_Connect_Click(object sender, EventArgs e)
        {
            var helper = new DbHelper(txtBox_ConnString.Text);
            // The old helper is disposed only after the new one has been constructed; if
            // construction throws, the previous helper stays in place.
            _dbHelper?.Dispose();
            _dbHelper = helper;

            var tables = _dbHelper.ReadAllDatabaseTables();
            // Sorting happens before the nodes are added, so the tree shows table names in the
            // list's default sort order.
            tables.Sort();

            // Clearing first stops tables from an earlier connection from mixing with the new
            // list.
            tvLDAPServer.Nodes.Clear();
            for (int i = 0; i < tables.Count; i++)
            {
                tvLDAPServer.Nodes.Add(tables[i]);
            }

            // The designer starts this group disabled, so the table tree and column grid only
            // become usable after a Connect that got this far without throwing.
            gb_mapping.Enabled = true;
        }

        private void mappingAdd_Click(object sender, EventArgs e)
        {

        }

        private void mappingRemove_Click(object sender, EventArgs e)
        {

        }

        private void AlfaClassesRemove_Click(object sender, EventArgs e)
        {

        }

        private void AlfaClassesAdd_Click(object sender, EventArgs e)
        {

        }

        private void ConnectionsRemove_Click(object sender, EventArgs e)
        {

        }

        private void ConnectionsAdd_Click(object sender, EventArgs e)
        {

        }

        private void tvLDAPServer_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Skips the lookup when no Connect has happened yet or the helper reports it is not
            // connected.
            if (_dbHelper != null && _dbHelper.Connected)
            {
                var descCollection = _dbHelper.GetColumnDescription(e.Node.Text);

                // Old rows are removed before filling, so the grid only ever shows the selected
                // table's columns.
                dgvLdapAttrs.Rows.Clear();

                try
                {
                    Cursor = Cursors.WaitCursor;
                    foreach (System.Collections.DictionaryEntry attr in descCollection)
                    {
                        // Rows.Add() returns the new row's index, which is used to fetch that row;
                        // the cell names must match the Name values set on the two grid columns.
                        var row = dgvLdapAttrs.Rows[dgvLdapAttrs.Rows.Add()];
                        row.Cells["TabColumn"].Value = attr.Key;
                        row.Cells["ColumnType"].Value = attr.Value;

                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex, false);
                }

                // Placed after the catch, so the cursor is reset even if filling the grid fails.
                Cursor = Cursors.Default;



            }
        }




        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                // Disposes the helper from the last Connect together with the form's components.
                _dbHelper?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Designer      
        /// <summary>
        /// Builds the layout: a horizontal split with connections and the SQL connection and table
        /// area on top, and the classes list and mapping grid below.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AlfaMSSQLConfig));
            DataGridViewCellStyle dataGridViewCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            this.mainSplitContainer = new System.Windows.Forms.SplitContainer();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.connectionsTS = new System.Windows.Forms.ToolStripContainer();
            this.ConnectionsGB = new System.Windows.Forms.GroupBox();
            this.listBoxConnections = new ZalraNo.LDAP.BriritorListBox();
            this.ConnectionsMS = new System.Windows.Forms.MenuStrip();
            this.ConnectionsAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.ConnectionsRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.grp_Connection = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.btn_Connect = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtBox_ConnString = new System.Windows.Forms.TextBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.discoverServerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gb_mapping = new System.Windows.Forms.GroupBox();
            this.splitContainer6 = new System.Windows.Forms.SplitContainer();
            this.tvLDAPServer = new System.Windows.Forms.TreeView();
            this.dgvLdapAttrs = new System.Windows.Forms.DataGridView();
            this.TabColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.AlfaClassTS = new System.Windows.Forms.ToolStripContainer();
            this.AlfaClassesTSC = new System.Windows.Forms.ToolStripContainer();
            this.AlfaClassesGB = new System.Windows.Forms.GroupBox();
            this.listBoxObjects = new System.Windows.Forms.ListBox();
            this.AlfaClassesMS = new System.Windows.Forms.MenuStrip();
            this.AlfaClassesAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.AlfaClassesRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.MappingTSC = new System.Windows.Forms.ToolStripContainer();
            this.dgvMapping = new System.Windows.Forms.DataGridView();
            this.Parameter = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Property = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.IsCaption = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IsSize = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IsSearch = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.IsShow = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.IsSort = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.IsKey = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.IsLogin = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.mappingMS = new System.Windows.Forms.MenuStrip();
            this.mappingAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.mappingRemove = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.mainSplitContainer)).BeginInit();
            this.mainSplitContainer.Panel1.SuspendLayout();
            this.mainSplitContainer.Panel2.SuspendLayout();
            this.mainSplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.connectionsTS.ContentPanel.SuspendLayout();
            this.connectionsTS.TopToolStripPanel.SuspendLayout();
            this.connectionsTS.SuspendLayout();
            this.ConnectionsGB.SuspendLayout();
            this.ConnectionsMS.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).BeginInit();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            this.grp_Connection.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.gb_mapping.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer6)).BeginInit();
            this.splitContainer6.Panel1.SuspendLayout();
            this.splitContainer6.Panel2.SuspendLayout();
            this.splitContainer6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvLdapAttrs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.AlfaClassTS.ContentPanel.SuspendLayout();
            this.AlfaClassTS.SuspendLayout();
            this.AlfaClassesTSC.ContentPanel.SuspendLayout();
            this.AlfaClassesTSC.TopToolStripPanel.SuspendLayout();
            this.AlfaClassesTSC.SuspendLayout();
            this.AlfaClassesGB.SuspendLayout();
            this.AlfaClassesMS.SuspendLayout();
            this.MappingTSC.ContentPanel.SuspendLayout();
            this.MappingTSC.TopToolStripPanel.SuspendLayout();
            this.MappingTSC.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvMapping)).BeginInit();
            this.mappingMS.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainSplitContainer
            // 
            this.mainSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.mainSplitContainer.Name = "mainSplitContainer";
            this.mainSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // mainSplitContainer.Panel1
            // 
            this.mainSplitContainer.Panel1.Controls.Add(this.splitContainer1);
            // 
            // mainSplitContainer.Panel2
            // 
            this.mainSplitContainer.Panel2.Controls.Add(this.splitContainer2);
            this.mainSplitContainer.Size = new System.Drawing.Size(1007, 699);
            this.mainSplitContainer.SplitterDistance = 425;
            this.mainSplitContainer.TabIndex = 0;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.connectionsTS);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer3);
            this.splitContainer1.Size = new System.Drawing.Size(1007, 425);
            this.splitContainer1.SplitterDistance = 238;
            this.splitContainer1.TabIndex = 0;
            // 
            // connectionsTS
            // 
            // 
            // connectionsTS.BottomToolStripPanel
            // 
            this.connectionsTS.BottomToolStripPanelVisible = false;
            // 
            // connectionsTS.ContentPanel
            // 
            this.connectionsTS.ContentPanel.Controls.Add(this.ConnectionsGB);
            this.connectionsTS.ContentPanel.Size = new System.Drawing.Size(238, 401);
            this.connectionsTS.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // connectionsTS.LeftToolStripPanel
            // 
            this.connectionsTS.LeftToolStripPanelVisible = false;
            this.connectionsTS.Location = new System.Drawing.Point(0, 0);
            this.connectionsTS.Name = "connectionsTS";
            // 
            // connectionsTS.RightToolStripPanel
            // 
            this.connectionsTS.RightToolStripPanelVisible = false;
            this.connectionsTS.Size = new System.Drawing.Size(238, 425);
            this.connectionsTS.TabIndex = 0;
            this.connectionsTS.Text = "toolStripContainer1";
            // 
            // connectionsTS.TopToolStripPanel
            // 
            this.connectionsTS.TopToolStripPanel.BackColor = System.Drawing.Color.Transparent;
            this.connectionsTS.TopToolStripPanel.Controls.Add(this.ConnectionsMS);
            // 
            // ConnectionsGB
            // 
            this.ConnectionsGB.Controls.Add(this.listBoxConnections);
            this.ConnectionsGB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ConnectionsGB.Location = new System.Drawing.Point(0, 0);
            this.ConnectionsGB.Name = "ConnectionsGB";
            this.ConnectionsGB.Size = new System.Drawing.Size(238, 401);
            this.ConnectionsGB.TabIndex = 0;
            this.ConnectionsGB.TabStop = false;
            this.ConnectionsGB.Text = "Connections";
            // 
            // listBoxConnections
            // 
            this.listBoxConnections.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxConnections.FormattingEnabled = true;
            this.listBoxConnections.Location = new System.Drawing.Point(3, 16);
            this.listBoxConnections.Name = "listBoxConnections";
            this.listBoxConnections.Size = new System.Drawing.Size(232, 382);
            this.listBoxConnections.TabIndex = 1;
            // 
            // ConnectionsMS
            // 
            this.ConnectionsMS.BackColor = System.Drawing.Color.Transparent;
            this.ConnectionsMS.Dock = System.Windows.Forms.DockStyle.None;
            this.ConnectionsMS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ConnectionsAdd,
            this.ConnectionsRemove});
            this.ConnectionsMS.Location = new System.Drawing.Point(0, 0);
            this.ConnectionsMS.Name = "ConnectionsMS";
            this.ConnectionsMS.Size = new System.Drawing.Size(238, 24);
            this.ConnectionsMS.TabIndex = 0;
            this.ConnectionsMS.Text = "menuStrip2";
            // 
            // ConnectionsAdd
            // 
            this.ConnectionsAdd.Image = ((System.Drawing.Image)(resources.GetObject("ConnectionsAdd.Image")));
            this.ConnectionsAdd.Name = "ConnectionsAdd";
            this.ConnectionsAdd.Size = new System.Drawing.Size(28, 20);
            this.ConnectionsAdd.Click += new System.EventHandler(this.ConnectionsAdd_Click);
            // 
            // ConnectionsRemove
            // 
            this.ConnectionsRemove.Image = ((System.Drawing.Image)(resources.GetObject("ConnectionsRemove.Image")));
            this.ConnectionsRemove.Name = "ConnectionsRemove";
            this.ConnectionsRemove.Size = new System.Drawing.Size(28, 20);
            this.ConnectionsRemove.Click += new System.EventHandler(this.ConnectionsRemove_Click);
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.Location = new System.Drawing.Point(0, 0);
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer3.Panel1
            // 
            this.splitContainer3.Panel1.Controls.Add(this.grp_Connection);
            // 
            // splitContainer3.Panel2
            // 
            this.splitContainer3.Panel2.Controls.Add(this.gb_mapping);
            this.splitContainer3.Size = new System.Drawing.Size(765, 425);
            this.splitContainer3.SplitterDistance = 205;
            this.splitContainer3.TabIndex = 0;
            // 
            // grp_Connection
            // 
            this.grp_Connection.Controls.Add(this.tableLayoutPanel1);
            this.grp_Connection.Controls.Add(this.menuStrip1);
            this.grp_Connection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grp_Connection.Location = new System.Drawing.Point(0, 0);
            this.grp_Connection.Name = "grp_Connection";
            this.grp_Connection.Size = new System.Drawing.Size(765, 205);
            this.grp_Connection.TabIndex = 0;
            this.grp_Connection.TabStop = false;
            this.grp_Connection.Text = "MS SQL Connection";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 15.69921F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 84.30079F));
            this.tableLayoutPanel1.Controls.Add(this.btn_Connect, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.txtBox_ConnString, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 40);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 51.57895F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 48.42105F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 51F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(759, 162);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // btn_Connect
            // 
            this.btn_Connect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Connect.Location = new System.Drawing.Point(681, 136);
            this.btn_Connect.Name = "btn_Connect";
            this.btn_Connect.Size = new System.Drawing.Size(75, 23);
            this.btn_Connect.TabIndex = 0;
            this.btn_Connect.Text = "Connect";
            this.btn_Connect.UseVisualStyleBackColor = true;
            this.btn_Connect.Click += new System.EventHandler(this.btn_Connect_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(113, 57);
            this.label1.TabIndex = 1;
            this.label1.Text = "Connection String";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txtBox_ConnString
            // 
            this.txtBox_ConnString.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtBox_ConnString.Location = new System.Drawing.Point(122, 3);
            this.txtBox_ConnString.Multiline = true;
            this.txtBox_ConnString.Name = "txtBox_ConnString";
            this.txtBox_ConnString.Size = new System.Drawing.Size(634, 51);
            this.txtBox_ConnString.TabIndex = 2;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.discoverServerToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(3, 16);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(759, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // discoverServerToolStripMenuItem
            // 
            this.discoverServerToolStripMenuItem.BackColor = System.Drawing.SystemColors.Control;
            this.discoverServerToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.discoverServerToolStripMenuItem.Name = "discoverServerToolStripMenuItem";
            this.discoverServerToolStripMenuItem.Size = new System.Drawing.Size(99, 20);
            this.discoverServerToolStripMenuItem.Text = "Discover Server";
            this.discoverServerToolStripMenuItem.Click += new System.EventHandler(this.discoverServerToolStripMenuItem_Click);
            // 
            // gb_mapping
            // 
            this.gb_mapping.Controls.Add(this.splitContainer6);
            this.gb_mapping.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gb_mapping.Enabled = false;
            this.gb_mapping.Location = new System.Drawing.Point(0, 0);
            this.gb_mapping.Name = "gb_mapping";
            this.gb_mapping.Size = new System.Drawing.Size(765, 216);
            this.gb_mapping.TabIndex = 4;
            this.gb_mapping.TabStop = false;
            this.gb_mapping.Text = "MS SQL Tables";
            // 
            // splitContainer6
            // 
            this.splitContainer6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer6.Location = new System.Drawing.Point(3, 16);
            this.splitContainer6.Name = "splitContainer6";
            // 
            // splitContainer6.Panel1
            // 
            this.splitContainer6.Panel1.Controls.Add(this.tvLDAPServer);
            // 
            // splitContainer6.Panel2
            // 
            this.splitContainer6.Panel2.Controls.Add(this.dgvLdapAttrs);
            this.splitContainer6.Size = new System.Drawing.Size(759, 197);
            this.splitContainer6.SplitterDistance = 346;
            this.splitContainer6.TabIndex = 0;
            // 
            // tvLDAPServer
            // 
            this.tvLDAPServer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvLDAPServer.HideSelection = false;
            this.tvLDAPServer.Location = new System.Drawing.Point(0, 0);
            this.tvLDAPServer.Name = "tvLDAPServer";
            this.tvLDAPServer.Size = new System.Drawing.Size(346, 197);
            this.tvLDAPServer.TabIndex = 0;
            this.tvLDAPServer.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvLDAPServer_AfterSelect);
            // 
            // dgvLdapAttrs
            // 
            this.dgvLdapAttrs.AllowUserToAddRows = false;
            this.dgvLdapAttrs.AllowUserToDeleteRows = false;
            this.dgvLdapAttrs.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvLdapAttrs.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCells;
            dataGridViewCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvLdapAttrs.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle;
            this.dgvLdapAttrs.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.TabColumn,
            this.ColumnType});
            this.dgvLdapAttrs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvLdapAttrs.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dgvLdapAttrs.Location = new System.Drawing.Point(0, 0);
            this.dgvLdapAttrs.MultiSelect = false;
            this.dgvLdapAttrs.Name = "dgvLdapAttrs";
            this.dgvLdapAttrs.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.dgvLdapAttrs.RowHeadersVisible = false;
            this.dgvLdapAttrs.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvLdapAttrs.Size = new System.Drawing.Size(409, 197);
            this.dgvLdapAttrs.TabIndex = 0;
            // 
            // TabColumn
            // 
            this.TabColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.TabColumn.DefaultCellStyle = dataGridViewCellStyle3;
            this.TabColumn.FillWeight = 118.6652F;
            this.TabColumn.HeaderText = "Table Columns";
            this.TabColumn.MinimumWidth = 42;
            this.TabColumn.Name = "TabColumn";
            this.TabColumn.ReadOnly = true;
            // 
            // ColumnType
            // 
            this.ColumnType.HeaderText = "Column Type";
            this.ColumnType.Name = "ColumnType";
            this.ColumnType.ReadOnly = true;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.AlfaClassTS);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.MappingTSC);
            this.splitContainer2.Size = new System.Drawing.Size(1007, 270);
            this.splitContainer2.SplitterDistance = 238;
            this.splitContainer2.TabIndex = 0;
            // 
            // AlfaClassTS
            // 
            // 
            // AlfaClassTS.ContentPanel
            // 
            this.AlfaClassTS.ContentPanel.Controls.Add(this.AlfaClassesTSC);
            this.AlfaClassTS.ContentPanel.Size = new System.Drawing.Size(238, 245);
            this.AlfaClassTS.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AlfaClassTS.Location = new System.Drawing.Point(0, 0);
            this.AlfaClassTS.Name = "AlfaClassTS";
            this.AlfaClassTS.Size = new System.Drawing.Size(238, 270);
            this.AlfaClassTS.TabIndex = 0;
            this.AlfaClassTS.Text = "toolStripContainer2";
            // 
            // AlfaClassesTSC
            // 
            // 
            // AlfaClassesTSC.BottomToolStripPanel
            // 
            this.AlfaClassesTSC.BottomToolStripPanelVisible = false;
            // 
            // AlfaClassesTSC.ContentPanel
            // 
            this.AlfaClassesTSC.ContentPanel.Controls.Add(this.AlfaClassesGB);
            this.AlfaClassesTSC.ContentPanel.Size = new System.Drawing.Size(238, 221);
            this.AlfaClassesTSC.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // AlfaClassesTSC.LeftToolStripPanel
            // 
            this.AlfaClassesTSC.LeftToolStripPanelVisible = false;
            this.AlfaClassesTSC.Location = new System.Drawing.Point(0, 0);
            this.AlfaClassesTSC.Name = "AlfaClassesTSC";
            // 
            // AlfaClassesTSC.RightToolStripPanel
            // 
            this.AlfaClassesTSC.RightToolStripPanelVisible = false;
            this.AlfaClassesTSC.Size = new System.Drawing.Size(238, 245);
            this.AlfaClassesTSC.TabIndex = 1;
            this.AlfaClassesTSC.Text = "toolStripContainer1";
            // 
            // AlfaClassesTSC.TopToolStripPanel
            // 
            this.AlfaClassesTSC.TopToolStripPanel.BackColor = System.Drawing.Color.Transparent;
            this.AlfaClassesTSC.TopToolStripPanel.Controls.Add(this.AlfaClassesMS);
            // 
            // AlfaClassesGB
            // 
            this.AlfaClassesGB.Controls.Add(this.listBoxObjects);
            this.AlfaClassesGB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AlfaClassesGB.Location = new System.Drawing.Point(0, 0);
            this.AlfaClassesGB.Name = "AlfaClassesGB";
            this.AlfaClassesGB.Size = new System.Drawing.Size(238, 221);
            this.AlfaClassesGB.TabIndex = 0;
            this.AlfaClassesGB.TabStop = false;
            this.AlfaClassesGB.Text = "Alfa Classes";
            // 
            // listBoxObjects
            // 
            this.listBoxObjects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxObjects.FormattingEnabled = true;
            this.listBoxObjects.Location = new System.Drawing.Point(3, 16);
            this.listBoxObjects.Name = "listBoxObjects";
            this.listBoxObjects.Size = new System.Drawing.Size(232, 202);
            this.listBoxObjects.TabIndex = 5;
            // 
            // AlfaClassesMS
            // 
            this.AlfaClassesMS.BackColor = System.Drawing.Color.Transparent;
            this.AlfaClassesMS.Dock = System.Windows.Forms.DockStyle.None;
            this.AlfaClassesMS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AlfaClassesAdd,
            this.AlfaClassesRemove});
            this.AlfaClassesMS.Location = new System.Drawing.Point(0, 0);
            this.AlfaClassesMS.Name = "AlfaClassesMS";
            this.AlfaClassesMS.Size = new System.Drawing.Size(238, 24);
            this.AlfaClassesMS.TabIndex = 0;
            this.AlfaClassesMS.Text = "menuStrip2";
            // 
            // AlfaClassesAdd
            // 
            this.AlfaClassesAdd.Image = ((System.Drawing.Image)(resources.GetObject("AlfaClassesAdd.Image")));
            this.AlfaClassesAdd.Name = "AlfaClassesAdd";
            this.AlfaClassesAdd.Size = new System.Drawing.Size(28, 20);
            this.AlfaClassesAdd.Click += new System.EventHandler(this.AlfaClassesAdd_Click);
            // 
            // AlfaClassesRemove
            // 
            this.AlfaClassesRemove.Image = ((System.Drawing.Image)(resources.GetObject("AlfaClassesRemove.Image")));
            this.AlfaClassesRemove.Name = "AlfaClassesRemove";
            this.AlfaClassesRemove.Size = new System.Drawing.Size(28, 20);
            this.AlfaClassesRemove.Click += new System.EventHandler(this.AlfaClassesRemove_Click);
            // 
            // MappingTSC
            // 
            // 
            // MappingTSC.BottomToolStripPanel
            // 
            this.MappingTSC.BottomToolStripPanelVisible = false;
            // 
            // MappingTSC.ContentPanel
            // 
            this.MappingTSC.ContentPanel.Controls.Add(this.dgvMapping);
            this.MappingTSC.ContentPanel.Size = new System.Drawing.Size(765, 246);
            this.MappingTSC.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // MappingTSC.LeftToolStripPanel
            // 
            this.MappingTSC.LeftToolStripPanelVisible = false;
            this.MappingTSC.Location = new System.Drawing.Point(0, 0);
            this.MappingTSC.Name = "MappingTSC";
            // 
            // MappingTSC.RightToolStripPanel
            // 
            this.MappingTSC.RightToolStripPanelVisible = false;
            this.MappingTSC.Size = new System.Drawing.Size(765, 270);
            this.MappingTSC.TabIndex = 0;
            this.MappingTSC.Text = "toolStripContainer1";
            // 
            // MappingTSC.TopToolStripPanel
            // 
            this.MappingTSC.TopToolStripPanel.Controls.Add(this.mappingMS);
            // 
            // dgvMapping
            // 
            this.dgvMapping.AllowUserToAddRows = false;
            this.dgvMapping.AllowUserToDeleteRows = false;
            this.dgvMapping.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvMapping.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgvMapping.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvMapping.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Parameter,
            this.Property,
            this.IsCaption,
            this.IsSize,
            this.IsSearch,
            this.IsShow,
            this.IsSort,
            this.IsKey,
            this.IsLogin});
            this.dgvMapping.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvMapping.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvMapping.Location = new System.Drawing.Point(0, 0);
            this.dgvMapping.Name = "dgvMapping";
            this.dgvMapping.RowHeadersVisible = false;
            this.dgvMapping.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dgvMapping.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvMapping.Size = new System.Drawing.Size(765, 246);
            this.dgvMapping.StandardTab = true;
            this.dgvMapping.TabIndex = 4;
            // 
            // Parameter
            // 
            this.Parameter.FillWeight = 120F;
            this.Parameter.HeaderText = "LDAP Property";
            this.Parameter.Name = "Parameter";
            this.Parameter.ReadOnly = true;
            this.Parameter.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Property
            // 
            this.Property.HeaderText = "Briritor Property";
            this.Property.Name = "Property";
            this.Property.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // IsCaption
            // 
            this.IsCaption.FillWeight = 120F;
            this.IsCaption.HeaderText = "Caption";
            this.IsCaption.Name = "IsCaption";
            this.IsCaption.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // IsSize
            // 
            this.IsSize.FillWeight = 62.31576F;
            this.IsSize.HeaderText = "Size";
            this.IsSize.Name = "IsSize";
            // 
            // IsSearch
            // 
            this.IsSearch.FillWeight = 40F;
            this.IsSearch.HeaderText = "Search";
            this.IsSearch.Name = "IsSearch";
            this.IsSearch.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.IsSearch.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // IsShow
            // 
            this.IsShow.FillWeight = 40F;
            this.IsShow.HeaderText = "Show";
            this.IsShow.Name = "IsShow";
            this.IsShow.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.IsShow.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // IsSort
            // 
            this.IsSort.FillWeight = 40F;
            this.IsSort.HeaderText = "Sort";
            this.IsSort.Name = "IsSort";
            // 
            // IsKey
            // 
            this.IsKey.FillWeight = 40F;
            this.IsKey.HeaderText = "Key";
            this.IsKey.Name = "IsKey";
            this.IsKey.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.IsKey.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // IsLogin
            // 
            this.IsLogin.HeaderText = "Login";
            this.IsLogin.Name = "IsLogin";
            // 
            // mappingMS
            // 
            this.mappingMS.Dock = System.Windows.Forms.DockStyle.None;
            this.mappingMS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mappingAdd,
            this.mappingRemove});
            this.mappingMS.Location = new System.Drawing.Point(0, 0);
            this.mappingMS.Name = "mappingMS";
            this.mappingMS.Size = new System.Drawing.Size(765, 24);
            this.mappingMS.TabIndex = 0;
            this.mappingMS.Text = "menuStrip3";
            // 
            // mappingAdd
            // 
            this.mappingAdd.Image = ((System.Drawing.Image)(resources.GetObject("mappingAdd.Image")));
            this.mappingAdd.Name = "mappingAdd";
            this.mappingAdd.Size = new System.Drawing.Size(28, 20);
            this.mappingAdd.Click += new System.EventHandler(this.mappingAdd_Click);
            // 
            // mappingRemove
            // 
            this.mappingRemove.Image = ((System.Drawing.Image)(resources.GetObject("mappingRemove.Image")));
            this.mappingRemove.Name = "mappingRemove";
            this.mappingRemove.Size = new System.Drawing.Size(28, 20);
            this.mappingRemove.Click += new System.EventHandler(this.mappingRemove_Click);
            // 
            // AlfaMSSQLConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1007, 699);
            this.Controls.Add(this.mainSplitContainer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "AlfaMSSQLConfig";
            this.Text = "MS SQL External Source Configuration";
            this.mainSplitContainer.Panel1.ResumeLayout(false);
            this.mainSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mainSplitContainer)).EndInit();
            this.mainSplitContainer.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.connectionsTS.ContentPanel.ResumeLayout(false);
            this.connectionsTS.TopToolStripPanel.ResumeLayout(false);
            this.connectionsTS.TopToolStripPanel.PerformLayout();
            this.connectionsTS.ResumeLayout(false);
            this.connectionsTS.PerformLayout();
            this.ConnectionsGB.ResumeLayout(false);
            this.ConnectionsMS.ResumeLayout(false);
            this.ConnectionsMS.PerformLayout();
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).EndInit();
            this.splitContainer3.ResumeLayout(false);
            this.grp_Connection.ResumeLayout(false);
            this.grp_Connection.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.gb_mapping.ResumeLayout(false);
            this.splitContainer6.Panel1.ResumeLayout(false);
            this.splitContainer6.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer6)).EndInit();
            this.splitContainer6.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvLdapAttrs)).EndInit();
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.AlfaClassTS.ContentPanel.ResumeLayout(false);
            this.AlfaClassTS.ResumeLayout(false);
            this.AlfaClassTS.PerformLayout();
            this.AlfaClassesTSC.ContentPanel.ResumeLayout(false);
            this.AlfaClassesTSC.TopToolStripPanel.ResumeLayout(false);
            this.AlfaClassesTSC.TopToolStripPanel.PerformLayout();
            this.AlfaClassesTSC.ResumeLayout(false);
            this.AlfaClassesTSC.PerformLayout();
            this.AlfaClassesGB.ResumeLayout(false);
            this.AlfaClassesMS.ResumeLayout(false);
            this.AlfaClassesMS.PerformLayout();
            this.MappingTSC.ContentPanel.ResumeLayout(false);
            this.MappingTSC.TopToolStripPanel.ResumeLayout(false);
            this.MappingTSC.TopToolStripPanel.PerformLayout();
            this.MappingTSC.ResumeLayout(false);
            this.MappingTSC.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvMapping)).EndInit();
            this.mappingMS.ResumeLayout(false);
            this.mappingMS.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
