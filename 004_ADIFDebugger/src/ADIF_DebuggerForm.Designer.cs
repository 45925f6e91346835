using System;
using System.Drawing;
using System.Windows.Forms;

using AlfaCore;
using BellaTra;

namespace ADIF_Debugger
{
	partial class ADIF_DebuggerForm
	{
		private AlfaModelSource ms;
		private string runMode = "";
		private ADIF_Arguments args;
		private ADIF_Process process;
		private ADIF_Scheme scheme;
		private TreeNode schemeNode;
		private TreeNode endNode;
		private ADIF_DebugWindow debugWnd;
		private System.Threading.Thread debugThread;
		private Timer debugTimer, threadTimer;
		private TreeNode curDebugNode;
		private int iWindow;
		private bool bCloseForm;
		private bool runCanceled;
		private string exportFile = "";
		private AlfaContextMenu currentContextMenu;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripDropDownButton miDebug;
		private System.Windows.Forms.SplitContainer splitContainer;
		private System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.ToolStripMenuItem miDebugStart;
		private System.Windows.Forms.ToolStripMenuItem miDebugStop;
		private BellaTra.AlfaWindowsContainer winContainer;
		private System.Windows.Forms.ToolStripMenuItem miDebugStepOver;
		private System.Windows.Forms.ToolStripButton btnDebugStepOver;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.ToolStripButton btnDebugStart;
		private System.Windows.Forms.ToolStripButton btnDebugStop;
		private System.Windows.Forms.ToolStripMenuItem miDebugDetach;
		private System.Windows.Forms.ToolStripButton btnDebugDetach;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton btnShowDefinition;
		private System.Windows.Forms.ToolStripButton btnNewSql;
		private System.Windows.Forms.ToolStripButton btnRunSql;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
				if (debugTimer != null)
				{
					debugTimer.Dispose();
					debugTimer = null;
				}
				if (threadTimer != null)
				{
					threadTimer.Dispose();
					threadTimer = null;
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ADIF_DebuggerForm));
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.miDebug = new System.Windows.Forms.ToolStripDropDownButton();
			this.miDebugStart = new System.Windows.Forms.ToolStripMenuItem();
			this.miDebugStop = new System.Windows.Forms.ToolStripMenuItem();
			this.miDebugStepOver = new System.Windows.Forms.ToolStripMenuItem();
			this.miDebugDetach = new System.Windows.Forms.ToolStripMenuItem();
			this.btnDebugStart = new System.Windows.Forms.ToolStripButton();
			this.btnDebugStepOver = new System.Windows.Forms.ToolStripButton();
			this.btnDebugStop = new System.Windows.Forms.ToolStripButton();
			this.btnDebugDetach = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.btnShowDefinition = new System.Windows.Forms.ToolStripButton();
			this.btnNewSql = new System.Windows.Forms.ToolStripButton();
			this.btnRunSql = new System.Windows.Forms.ToolStripButton();
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.treeView = new System.Windows.Forms.TreeView();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.winContainer = new BellaTra.AlfaWindowsContainer();
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDebug,
            this.btnDebugStart,
            this.btnDebugStepOver,
            this.btnDebugStop,
            this.btnDebugDetach,
            this.toolStripSeparator1,
            this.btnShowDefinition,
            this.btnNewSql,
            this.btnRunSql});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(1145, 25);
			this.toolStrip1.TabIndex = 0;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// miDebug
			// 
			this.miDebug.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.miDebug.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDebugStart,
            this.miDebugStop,
            this.miDebugStepOver,
            this.miDebugDetach});
			this.miDebug.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.miDebug.Name = "miDebug";
			this.miDebug.Size = new System.Drawing.Size(55, 22);
			this.miDebug.Text = "Debug";
			// 
			// miDebugStart
			// 
			this.miDebugStart.Enabled = false;
			this.miDebugStart.Image = ((System.Drawing.Image)(resources.GetObject("miDebugStart.Image")));
			this.miDebugStart.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.miDebugStart.Name = "miDebugStart";
			this.miDebugStart.ShortcutKeys = System.Windows.Forms.Keys.F5;
			this.miDebugStart.Size = new System.Drawing.Size(179, 22);
			this.miDebugStart.Text = "Start Debugging";
			this.miDebugStart.Click += new System.EventHandler(this.OnStartDebug);
			// 
			// miDebugStop
			// 
			this.miDebugStop.Enabled = false;
			this.miDebugStop.Image = ((System.Drawing.Image)(resources.GetObject("miDebugStop.Image")));
			this.miDebugStop.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.miDebugStop.Name = "miDebugStop";
			this.miDebugStop.Size = new System.Drawing.Size(179, 22);
			this.miDebugStop.Text = "Stop Debugging";
			// 
			// miDebugStepOver
			// 
			this.miDebugStepOver.Enabled = false;
			this.miDebugStepOver.Image = ((System.Drawing.Image)(resources.GetObject("miDebugStepOver.Image")));
			this.miDebugStepOver.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.miDebugStepOver.Name = "miDebugStepOver";
			this.miDebugStepOver.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.F8)));
			this.miDebugStepOver.Size = new System.Drawing.Size(179, 22);
			this.miDebugStepOver.Text = "Perform Next Execution Step";
			this.miDebugStepOver.Click += new System.EventHandler(this.OnStepOver);
			// 
			// miDebugDetach
			// 
			this.miDebugDetach.Enabled = false;
			this.miDebugDetach.Image = ((System.Drawing.Image)(resources.GetObject("miDebugDetach.Image")));
			this.miDebugDetach.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.miDebugDetach.Name = "miDebugDetach";
			this.miDebugDetach.Size = new System.Drawing.Size(179, 22);
			this.miDebugDetach.Text = "Detach All";
			this.miDebugDetach.Click += new System.EventHandler(this.OnDetachDebug);
			// 
			// btnDebugStart
			// 
			this.btnDebugStart.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnDebugStart.Enabled = false;
			this.btnDebugStart.Image = ((System.Drawing.Image)(resources.GetObject("btnDebugStart.Image")));
			this.btnDebugStart.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnDebugStart.Name = "btnDebugStart";
			this.btnDebugStart.Size = new System.Drawing.Size(23, 22);
			this.btnDebugStart.Text = "Start Debugging";
			this.btnDebugStart.Click += new System.EventHandler(this.OnStartDebug);
			// 
			// btnDebugStepOver
			// 
			this.btnDebugStepOver.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnDebugStepOver.Enabled = false;
			this.btnDebugStepOver.Image = ((System.Drawing.Image)(resources.GetObject("btnDebugStepOver.Image")));
			this.btnDebugStepOver.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnDebugStepOver.Name = "btnDebugStepOver";
			this.btnDebugStepOver.Size = new System.Drawing.Size(23, 22);
			this.btnDebugStepOver.Text = "Perform Next Execution Step";
			this.btnDebugStepOver.Click += new System.EventHandler(this.OnStepOver);
			// 
			// btnDebugStop
			// 
			this.btnDebugStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnDebugStop.Enabled = false;
			this.btnDebugStop.Image = ((System.Drawing.Image)(resources.GetObject("btnDebugStop.Image")));
			this.btnDebugStop.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnDebugStop.Name = "btnDebugStop";
			this.btnDebugStop.Size = new System.Drawing.Size(23, 22);
			this.btnDebugStop.Text = "Stop Debugging";
			this.btnDebugStop.Click += new System.EventHandler(this.OnStopDebug);
			// 
			// btnDebugDetach
			// 
			this.btnDebugDetach.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnDebugDetach.Enabled = false;
			this.btnDebugDetach.Image = ((System.Drawing.Image)(resources.GetObject("btnDebugDetach.Image")));
			this.btnDebugDetach.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnDebugDetach.Name = "btnDebugDetach";
			this.btnDebugDetach.Size = new System.Drawing.Size(23, 22);
			this.btnDebugDetach.Text = "Detach All";
			this.btnDebugDetach.Click += new System.EventHandler(this.OnDetachDebug);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// btnShowDefinition
			// 
			this.btnShowDefinition.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnShowDefinition.Enabled = false;
			this.btnShowDefinition.Image = ((System.Drawing.Image)(resources.GetObject("btnShowDefinition.Image")));
			this.btnShowDefinition.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnShowDefinition.Name = "btnShowDefinition";
			this.btnShowDefinition.Size = new System.Drawing.Size(23, 22);
			this.btnShowDefinition.Text = "Show Definition";
			this.btnShowDefinition.Click += new System.EventHandler(this.OnShowDefinition);
			// 
			// btnNewSql
			// 
			this.btnNewSql.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnNewSql.Enabled = false;
			this.btnNewSql.Image = ((System.Drawing.Image)(resources.GetObject("btnNewSql.Image")));
			this.btnNewSql.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnNewSql.Name = "btnNewSql";
			this.btnNewSql.Size = new System.Drawing.Size(23, 22);
			this.btnNewSql.Text = "New SQL...";
			this.btnNewSql.Click += new System.EventHandler(this.OnNewSql);
			// 
			// btnRunSql
			// 
			this.btnRunSql.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnRunSql.Enabled = false;
			this.btnRunSql.Image = ((System.Drawing.Image)(resources.GetObject("btnRunSql.Image")));
			this.btnRunSql.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnRunSql.Name = "btnRunSql";
			this.btnRunSql.Size = new System.Drawing.Size(23, 22);
			this.btnRunSql.Text = "Execute SQL";
			this.btnRunSql.Click += new System.EventHandler(this.OnRunSql);
			// 
			// splitContainer
			// 
			this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer.Location = new System.Drawing.Point(0, 25);
			this.splitContainer.Name = "splitContainer";
			// 
			// splitContainer.Panel1
			// 
			this.splitContainer.Panel1.Controls.Add(this.treeView);
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.Controls.Add(this.winContainer);
			this.splitContainer.Size = new System.Drawing.Size(1145, 737);
			this.splitContainer.SplitterDistance = 381;
			this.splitContainer.TabIndex = 1;
			// 
			// treeView
			// 
			this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView.FullRowSelect = true;
			this.treeView.HideSelection = false;
			this.treeView.HotTracking = true;
			this.treeView.ImageIndex = 0;
			this.treeView.ImageList = this.imageList;
			this.treeView.Location = new System.Drawing.Point(0, 0);
			this.treeView.Name = "treeView";
			this.treeView.SelectedImageIndex = 0;
			this.treeView.ShowLines = false;
			this.treeView.ShowNodeToolTips = true;
			this.treeView.Size = new System.Drawing.Size(381, 737);
			this.treeView.StateImageList = this.imageList;
			this.treeView.TabIndex = 0;
			this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.AfterSelectTreeNode);
			this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTreeMouseDown);
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList.Images.SetKeyName(0, "Folder");
			this.imageList.Images.SetKeyName(1, "XML");
			this.imageList.Images.SetKeyName(2, "Command");
			this.imageList.Images.SetKeyName(3, "Table");
			this.imageList.Images.SetKeyName(4, "ExecuteSql");
			this.imageList.Images.SetKeyName(5, "NewSql");
			this.imageList.Images.SetKeyName(6, "StepOver");
			this.imageList.Images.SetKeyName(7, "DB");
			this.imageList.Images.SetKeyName(8, "DebugState");
			this.imageList.Images.SetKeyName(9, "DebugEnd");
			this.imageList.Images.SetKeyName(10, "Empty");
			this.imageList.Images.SetKeyName(11, "Method");
			this.imageList.Images.SetKeyName(12, "ImportScheme");
			this.imageList.Images.SetKeyName(13, "Index");
			this.imageList.Images.SetKeyName(14, "Attribute");
			this.imageList.Images.SetKeyName(15, "CodeEntry");
			this.imageList.Images.SetKeyName(16, "DataEntry");
			this.imageList.Images.SetKeyName(17, "Relation");
			this.imageList.Images.SetKeyName(18, "BindEntry");
			this.imageList.Images.SetKeyName(19, "FileSource");
			this.imageList.Images.SetKeyName(20, "ExportScheme");
			this.imageList.Images.SetKeyName(21, "KeyAttribute");
			this.imageList.Images.SetKeyName(22, "WorkflowTemplate");
			this.imageList.Images.SetKeyName(23, "ActiveDirectory");
			this.imageList.Images.SetKeyName(24, "Attribute_active");
			this.imageList.Images.SetKeyName(25, "Attribute_plan");
			this.imageList.Images.SetKeyName(26, "Attribute_retired");
			this.imageList.Images.SetKeyName(27, "BindEntry_active");
			this.imageList.Images.SetKeyName(28, "BindEntry_plan");
			this.imageList.Images.SetKeyName(29, "BindEntry_retired");
			this.imageList.Images.SetKeyName(30, "CodeEntry_active");
			this.imageList.Images.SetKeyName(31, "CodeEntry_plan");
			this.imageList.Images.SetKeyName(32, "CodeEntry_retired");
			this.imageList.Images.SetKeyName(33, "Command_active");
			this.imageList.Images.SetKeyName(34, "Command_plan");
			this.imageList.Images.SetKeyName(35, "Command_retired");
			this.imageList.Images.SetKeyName(36, "DataEntry_active");
			this.imageList.Images.SetKeyName(37, "DataEntry_plan");
			this.imageList.Images.SetKeyName(38, "DataEntry_retired");
			this.imageList.Images.SetKeyName(39, "ExportScheme_private");
			this.imageList.Images.SetKeyName(40, "ExportScheme_protected");
			this.imageList.Images.SetKeyName(41, "ExportScheme_public");
			this.imageList.Images.SetKeyName(42, "ImportScheme_private");
			this.imageList.Images.SetKeyName(43, "ImportScheme_protected");
			this.imageList.Images.SetKeyName(44, "ImportScheme_public");
			this.imageList.Images.SetKeyName(45, "Method_active");
			this.imageList.Images.SetKeyName(46, "Method_plan");
			this.imageList.Images.SetKeyName(47, "Method_retired");
			this.imageList.Images.SetKeyName(48, "Table_active");
			this.imageList.Images.SetKeyName(49, "Table_plan");
			this.imageList.Images.SetKeyName(50, "Table_retired");
			this.imageList.Images.SetKeyName(51, "XML_active");
			this.imageList.Images.SetKeyName(52, "XML_plan");
			this.imageList.Images.SetKeyName(53, "XML_retired");
			// 
			// winContainer
			// 
			this.winContainer.BackColor = System.Drawing.Color.Transparent;
			this.winContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.winContainer.Location = new System.Drawing.Point(0, 0);
			this.winContainer.Name = "winContainer";
			this.winContainer.Size = new System.Drawing.Size(760, 737);
			this.winContainer.TabIndex = 1;
			// 
			// ADIF_DebuggerForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1145, 762);
			this.Controls.Add(this.splitContainer);
			this.Controls.Add(this.toolStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ADIF_DebuggerForm";
			this.Text = "ADIF Import Debugger";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
			this.Load += new System.EventHandler(this.OnLoad);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
			this.splitContainer.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
