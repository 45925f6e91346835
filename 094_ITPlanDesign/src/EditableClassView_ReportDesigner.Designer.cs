using AlfaCore;
using BellaTra;
using System;

namespace ITPlanDesign
{
    partial class EditableClassView_ReportDesigner
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ImageList propsImageList;
        private System.Windows.Forms.TabPage optionsTab;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.TabPage layoutTab;
        private System.Windows.Forms.Panel panel9;
        private System.Windows.Forms.Panel pnlLayout;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel gridPanelLayout;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnLayoutPropMoveUp;
        private System.Windows.Forms.ToolStripButton btnLayouPropMoveDown;
        private System.Windows.Forms.ToolStripButton btnPropMoveToTop;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnPropExculdeAll;
        private System.Windows.Forms.ToolStripButton btnPropIncludeAll;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton btnPropAddToSortBy;
        private System.Windows.Forms.ListBox lbSortBy;
        private System.Windows.Forms.ToolStrip tsSortBy;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnDeleteSortProp;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnSortPropUp;
        private System.Windows.Forms.ToolStripButton btnSortPropDown;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.Button btnGroupSettings;
        private System.Windows.Forms.ComboBox cbxNumberOfFixedColumns;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtErrorsLayout;
        private System.Windows.Forms.Button btnRefreshPropertiesOnLayoutPage;
        private System.Windows.Forms.TabPage querytab;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel6;
        private AlfaPropertyGrid queryGrid;
        private System.Windows.Forms.TabControl tabControl;
        private CustomReports.EditableClassViewOptionsControl optionsControl;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditableClassView_ReportDesigner));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.propsImageList = new System.Windows.Forms.ImageList(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.optionsTab = new System.Windows.Forms.TabPage();
            this.panel8 = new System.Windows.Forms.Panel();
            this.layoutTab = new System.Windows.Forms.TabPage();
            this.panel9 = new System.Windows.Forms.Panel();
            this.panel7 = new System.Windows.Forms.Panel();
            this.btnRefreshPropertiesOnLayoutPage = new System.Windows.Forms.Button();
            this.txtErrorsLayout = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbxNumberOfFixedColumns = new System.Windows.Forms.ComboBox();
            this.btnGroupSettings = new System.Windows.Forms.Button();
            this.pnlLayout = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tsSortBy = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnDeleteSortProp = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSortPropUp = new System.Windows.Forms.ToolStripButton();
            this.btnSortPropDown = new System.Windows.Forms.ToolStripButton();
            this.lbSortBy = new System.Windows.Forms.ListBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnLayoutPropMoveUp = new System.Windows.Forms.ToolStripButton();
            this.btnLayouPropMoveDown = new System.Windows.Forms.ToolStripButton();
            this.btnPropMoveToTop = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPropExculdeAll = new System.Windows.Forms.ToolStripButton();
            this.btnPropIncludeAll = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPropAddToSortBy = new System.Windows.Forms.ToolStripButton();
            this.gridPanelLayout = new System.Windows.Forms.Panel();
            this.querytab = new System.Windows.Forms.TabPage();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.queryGrid = new BellaTra.AlfaPropertyGrid();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.optionsControl = new CustomReports.EditableClassViewOptionsControl();
            this.panel2.SuspendLayout();
            this.optionsTab.SuspendLayout();
            this.panel8.SuspendLayout();
            this.layoutTab.SuspendLayout();
            this.panel9.SuspendLayout();
            this.panel7.SuspendLayout();
            this.pnlLayout.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tsSortBy.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.querytab.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel6.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(735, 19);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(836, 19);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // propsImageList
            // 
            this.propsImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("propsImageList.ImageStream")));
            this.propsImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.propsImageList.Images.SetKeyName(0, "indicator");
            this.propsImageList.Images.SetKeyName(1, "property");
            this.propsImageList.Images.SetKeyName(2, "role");
            this.propsImageList.Images.SetKeyName(3, "report");
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btnOK);
            this.panel2.Controls.Add(this.btnCancel);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 450);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(923, 54);
            this.panel2.TabIndex = 7;
            // 
            // optionsTab
            // 
            this.optionsTab.Controls.Add(this.panel8);
            this.optionsTab.Location = new System.Drawing.Point(4, 22);
            this.optionsTab.Name = "optionsTab";
            this.optionsTab.Padding = new System.Windows.Forms.Padding(3);
            this.optionsTab.Size = new System.Drawing.Size(915, 424);
            this.optionsTab.TabIndex = 4;
            this.optionsTab.Text = "Options";
            this.optionsTab.UseVisualStyleBackColor = true;
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.optionsControl);
            this.panel8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel8.Location = new System.Drawing.Point(3, 3);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(909, 418);
            this.panel8.TabIndex = 0;
            // 
            // layoutTab
            // 
            this.layoutTab.Controls.Add(this.panel9);
            this.layoutTab.Location = new System.Drawing.Point(4, 22);
            this.layoutTab.Name = "layoutTab";
            this.layoutTab.Padding = new System.Windows.Forms.Padding(3);
            this.layoutTab.Size = new System.Drawing.Size(915, 424);
            this.layoutTab.TabIndex = 2;
            this.layoutTab.Text = "Default Layout";
            this.layoutTab.UseVisualStyleBackColor = true;
            // 
            // panel9
            // 
            this.panel9.Controls.Add(this.pnlLayout);
            this.panel9.Controls.Add(this.panel7);
            this.panel9.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel9.Location = new System.Drawing.Point(3, 3);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(909, 418);
            this.panel9.TabIndex = 5;
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.btnGroupSettings);
            this.panel7.Controls.Add(this.cbxNumberOfFixedColumns);
            this.panel7.Controls.Add(this.label1);
            this.panel7.Controls.Add(this.txtErrorsLayout);
            this.panel7.Controls.Add(this.btnRefreshPropertiesOnLayoutPage);
            this.panel7.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel7.Location = new System.Drawing.Point(0, 0);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(909, 50);
            this.panel7.TabIndex = 4;
            // 
            // btnRefreshPropertiesOnLayoutPage
            // 
            this.btnRefreshPropertiesOnLayoutPage.Location = new System.Drawing.Point(3, 9);
            this.btnRefreshPropertiesOnLayoutPage.Name = "btnRefreshPropertiesOnLayoutPage";
            this.btnRefreshPropertiesOnLayoutPage.Size = new System.Drawing.Size(160, 26);
            this.btnRefreshPropertiesOnLayoutPage.TabIndex = 1;
            this.btnRefreshPropertiesOnLayoutPage.Text = "Refresh Available Properties";
            this.btnRefreshPropertiesOnLayoutPage.UseVisualStyleBackColor = true;
            this.btnRefreshPropertiesOnLayoutPage.Click += new System.EventHandler(this.OnRefreshProperties);
            // 
            // txtErrorsLayout
            // 
            this.txtErrorsLayout.Dock = System.Windows.Forms.DockStyle.Right;
            this.txtErrorsLayout.Location = new System.Drawing.Point(580, 0);
            this.txtErrorsLayout.Multiline = true;
            this.txtErrorsLayout.Name = "txtErrorsLayout";
            this.txtErrorsLayout.Size = new System.Drawing.Size(329, 50);
            this.txtErrorsLayout.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(178, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(134, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Number of Frozen Columns";
            // 
            // cbxNumberOfFixedColumns
            // 
            this.cbxNumberOfFixedColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxNumberOfFixedColumns.FormattingEnabled = true;
            this.cbxNumberOfFixedColumns.Location = new System.Drawing.Point(334, 13);
            this.cbxNumberOfFixedColumns.Name = "cbxNumberOfFixedColumns";
            this.cbxNumberOfFixedColumns.Size = new System.Drawing.Size(64, 21);
            this.cbxNumberOfFixedColumns.TabIndex = 5;
            // 
            // btnGroupSettings
            // 
            this.btnGroupSettings.Location = new System.Drawing.Point(421, 12);
            this.btnGroupSettings.Name = "btnGroupSettings";
            this.btnGroupSettings.Size = new System.Drawing.Size(127, 23);
            this.btnGroupSettings.TabIndex = 6;
            this.btnGroupSettings.Text = "Group Settings";
            this.btnGroupSettings.UseVisualStyleBackColor = true;
            this.btnGroupSettings.Click += new System.EventHandler(this.OnGroupSettingsClicked);
            // 
            // pnlLayout
            // 
            this.pnlLayout.Controls.Add(this.panel1);
            this.pnlLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLayout.Location = new System.Drawing.Point(0, 50);
            this.pnlLayout.Name = "pnlLayout";
            this.pnlLayout.Size = new System.Drawing.Size(909, 368);
            this.pnlLayout.TabIndex = 3;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.splitContainer1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(909, 368);
            this.panel1.TabIndex = 1;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.gridPanelLayout);
            this.splitContainer1.Panel1.Controls.Add(this.toolStrip1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.lbSortBy);
            this.splitContainer1.Panel2.Controls.Add(this.tsSortBy);
            this.splitContainer1.Size = new System.Drawing.Size(909, 368);
            this.splitContainer1.SplitterDistance = 265;
            this.splitContainer1.TabIndex = 0;
            // 
            // tsSortBy
            // 
            this.tsSortBy.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.toolStripSeparator1,
            this.btnDeleteSortProp,
            this.toolStripSeparator2,
            this.btnSortPropUp,
            this.btnSortPropDown});
            this.tsSortBy.Location = new System.Drawing.Point(0, 0);
            this.tsSortBy.Name = "tsSortBy";
            this.tsSortBy.Size = new System.Drawing.Size(909, 25);
            this.tsSortBy.TabIndex = 0;
            this.tsSortBy.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(44, 22);
            this.toolStripLabel1.Text = "Sort by";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // btnDeleteSortProp
            // 
            this.btnDeleteSortProp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDeleteSortProp.Image = ((System.Drawing.Image)(resources.GetObject("btnDeleteSortProp.Image")));
            this.btnDeleteSortProp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDeleteSortProp.Name = "btnDeleteSortProp";
            this.btnDeleteSortProp.Size = new System.Drawing.Size(23, 22);
            this.btnDeleteSortProp.Text = "Delete";
            this.btnDeleteSortProp.Click += new System.EventHandler(this.OnDeleteSortProp);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // btnSortPropUp
            // 
            this.btnSortPropUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSortPropUp.Image = ((System.Drawing.Image)(resources.GetObject("btnSortPropUp.Image")));
            this.btnSortPropUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSortPropUp.Name = "btnSortPropUp";
            this.btnSortPropUp.Size = new System.Drawing.Size(23, 22);
            this.btnSortPropUp.Text = "Move up";
            this.btnSortPropUp.Click += new System.EventHandler(this.OnSortPropUp);
            // 
            // btnSortPropDown
            // 
            this.btnSortPropDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSortPropDown.Image = ((System.Drawing.Image)(resources.GetObject("btnSortPropDown.Image")));
            this.btnSortPropDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSortPropDown.Name = "btnSortPropDown";
            this.btnSortPropDown.Size = new System.Drawing.Size(23, 22);
            this.btnSortPropDown.Text = "Move down";
            this.btnSortPropDown.Click += new System.EventHandler(this.OnSortPropDown);
            // 
            // lbSortBy
            // 
            this.lbSortBy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbSortBy.FormattingEnabled = true;
            this.lbSortBy.Location = new System.Drawing.Point(0, 25);
            this.lbSortBy.Name = "lbSortBy";
            this.lbSortBy.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbSortBy.Size = new System.Drawing.Size(909, 74);
            this.lbSortBy.TabIndex = 1;
            this.lbSortBy.SelectedIndexChanged += new System.EventHandler(this.OnSortBySelectedIndexChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnLayoutPropMoveUp,
            this.btnLayouPropMoveDown,
            this.btnPropMoveToTop,
            this.toolStripSeparator3,
            this.btnPropExculdeAll,
            this.btnPropIncludeAll,
            this.toolStripSeparator4,
            this.btnPropAddToSortBy});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(909, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnLayoutPropMoveUp
            // 
            this.btnLayoutPropMoveUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnLayoutPropMoveUp.Image = ((System.Drawing.Image)(resources.GetObject("btnLayoutPropMoveUp.Image")));
            this.btnLayoutPropMoveUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLayoutPropMoveUp.Name = "btnLayoutPropMoveUp";
            this.btnLayoutPropMoveUp.Size = new System.Drawing.Size(23, 22);
            this.btnLayoutPropMoveUp.Text = "Move up";
            this.btnLayoutPropMoveUp.Click += new System.EventHandler(this.OnLayoutPropUp);
            // 
            // btnLayouPropMoveDown
            // 
            this.btnLayouPropMoveDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnLayouPropMoveDown.Image = ((System.Drawing.Image)(resources.GetObject("btnLayouPropMoveDown.Image")));
            this.btnLayouPropMoveDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLayouPropMoveDown.Name = "btnLayouPropMoveDown";
            this.btnLayouPropMoveDown.Size = new System.Drawing.Size(23, 22);
            this.btnLayouPropMoveDown.Text = "Move down";
            this.btnLayouPropMoveDown.Click += new System.EventHandler(this.OnLayoutPropDown);
            // 
            // btnPropMoveToTop
            // 
            this.btnPropMoveToTop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPropMoveToTop.Image = ((System.Drawing.Image)(resources.GetObject("btnPropMoveToTop.Image")));
            this.btnPropMoveToTop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPropMoveToTop.Name = "btnPropMoveToTop";
            this.btnPropMoveToTop.Size = new System.Drawing.Size(23, 22);
            this.btnPropMoveToTop.Text = "Move to top";
            this.btnPropMoveToTop.Click += new System.EventHandler(this.OnPropMoveToTop);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // btnPropExculdeAll
            // 
            this.btnPropExculdeAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPropExculdeAll.Image = ((System.Drawing.Image)(resources.GetObject("btnPropExculdeAll.Image")));
            this.btnPropExculdeAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPropExculdeAll.Name = "btnPropExculdeAll";
            this.btnPropExculdeAll.Size = new System.Drawing.Size(23, 22);
            this.btnPropExculdeAll.Text = "Exclude all";
            this.btnPropExculdeAll.Click += new System.EventHandler(this.OnPropSelectAll);
            // 
            // btnPropIncludeAll
            // 
            this.btnPropIncludeAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPropIncludeAll.Image = ((System.Drawing.Image)(resources.GetObject("btnPropIncludeAll.Image")));
            this.btnPropIncludeAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPropIncludeAll.Name = "btnPropIncludeAll";
            this.btnPropIncludeAll.Size = new System.Drawing.Size(23, 22);
            this.btnPropIncludeAll.Text = "Include all";
            this.btnPropIncludeAll.Click += new System.EventHandler(this.OnPropUnselectAll);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // btnPropAddToSortBy
            // 
            this.btnPropAddToSortBy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPropAddToSortBy.Image = ((System.Drawing.Image)(resources.GetObject("btnPropAddToSortBy.Image")));
            this.btnPropAddToSortBy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPropAddToSortBy.Name = "btnPropAddToSortBy";
            this.btnPropAddToSortBy.Size = new System.Drawing.Size(23, 22);
            this.btnPropAddToSortBy.Text = "Add to Sort by";
            this.btnPropAddToSortBy.Click += new System.EventHandler(this.OnPropAddToSortBy);
            // 
            // gridPanelLayout
            // 
            this.gridPanelLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPanelLayout.Location = new System.Drawing.Point(0, 25);
            this.gridPanelLayout.Name = "gridPanelLayout";
            this.gridPanelLayout.Size = new System.Drawing.Size(909, 240);
            this.gridPanelLayout.TabIndex = 1;
            // 
            // querytab
            // 
            this.querytab.Controls.Add(this.panel4);
            this.querytab.Location = new System.Drawing.Point(4, 22);
            this.querytab.Name = "querytab";
            this.querytab.Padding = new System.Windows.Forms.Padding(3);
            this.querytab.Size = new System.Drawing.Size(915, 424);
            this.querytab.TabIndex = 0;
            this.querytab.Text = "Data Source Definition";
            this.querytab.UseVisualStyleBackColor = true;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.panel6);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(3, 3);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(909, 418);
            this.panel4.TabIndex = 6;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.queryGrid);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel6.Location = new System.Drawing.Point(0, 0);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(909, 418);
            this.panel6.TabIndex = 1;
            // 
            // queryGrid
            // 
            this.queryGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.queryGrid.Location = new System.Drawing.Point(0, 0);
            this.queryGrid.ModelSource = null;
            this.queryGrid.Name = "queryGrid";
            this.queryGrid.Size = new System.Drawing.Size(909, 418);
            this.queryGrid.TabIndex = 0;
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.querytab);
            this.tabControl.Controls.Add(this.layoutTab);
            this.tabControl.Controls.Add(this.optionsTab);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(923, 450);
            this.tabControl.TabIndex = 4;
            this.tabControl.Selected += new System.Windows.Forms.TabControlEventHandler(this.OnTabSelected);
            // 
            // optionsControl
            // 
            this.optionsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.optionsControl.Location = new System.Drawing.Point(0, 0);
            this.optionsControl.Name = "optionsControl";
            this.optionsControl.RootNodeName = "";
            this.optionsControl.Size = new System.Drawing.Size(909, 418);
            this.optionsControl.TabIndex = 0;
            // 
            // EditableClassView_ReportDesigner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(923, 504);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.panel2);
            this.Name = "EditableClassView_ReportDesigner";
            this.Text = "Editable Class View Report Designer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            this.panel2.ResumeLayout(false);
            this.optionsTab.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            this.layoutTab.ResumeLayout(false);
            this.panel9.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.panel7.PerformLayout();
            this.pnlLayout.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tsSortBy.ResumeLayout(false);
            this.tsSortBy.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.querytab.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.tabControl.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
