namespace ITPlanDesign
{
	partial class TechnologyAdoptionPhaseDiagramReportDesigner
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose ();
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent ()
		{
			this.components = new System.ComponentModel.Container ();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (TechnologyAdoptionPhaseDiagramReportDesigner));
			this.splitContainer1 = new System.Windows.Forms.SplitContainer ();
			this.treeView = new System.Windows.Forms.TreeView ();
			this.imageList = new System.Windows.Forms.ImageList (this.components);
			this.rightPanel = new System.Windows.Forms.Panel ();
			this.propGrid = new BellaTra.AlfaPropertyGrid ();
			this.objectCaptionPanel = new System.Windows.Forms.Panel ();
			this.captionLabel = new System.Windows.Forms.Label ();
			this.btnPanel = new System.Windows.Forms.Panel ();
			this.btnCancel = new BellaTra.AlfaButtonControl ();
			this.btnOk = new BellaTra.AlfaButtonControl ();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabReportDesign = new System.Windows.Forms.TabPage();
			this.tabCurveDesigner = new System.Windows.Forms.TabPage();
			this.pnlCurveDesigner = new System.Windows.Forms.Panel();
			this.pnlCurveDesignerToolbox = new System.Windows.Forms.Panel();
			this.txtHintBox = new System.Windows.Forms.TextBox();
			this.btnRemovePoint = new System.Windows.Forms.Button();
			this.btnAddPoint = new System.Windows.Forms.Button();
			this.cbxSelectCurve = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit ();
			this.splitContainer1.Panel1.SuspendLayout ();
			this.splitContainer1.Panel2.SuspendLayout ();
			this.splitContainer1.SuspendLayout ();
			this.rightPanel.SuspendLayout ();
			this.objectCaptionPanel.SuspendLayout ();
			this.btnPanel.SuspendLayout ();
			this.tabControl.SuspendLayout ();
			this.tabReportDesign.SuspendLayout ();
			this.tabCurveDesigner.SuspendLayout ();
			this.pnlCurveDesignerToolbox.SuspendLayout ();
			this.SuspendLayout ();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point (3, 3);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add (this.treeView);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add (this.rightPanel);
			this.splitContainer1.Size = new System.Drawing.Size (820, 449);
			this.splitContainer1.SplitterDistance = 306;
			this.splitContainer1.TabIndex = 0;
			// 
			// treeView
			// 
			this.treeView.AllowDrop = true;
			this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView.HideSelection = false;
			this.treeView.ImageIndex = 0;
			this.treeView.ImageList = this.imageList;
			this.treeView.Location = new System.Drawing.Point (0, 0);
			this.treeView.Name = "treeView";
			this.treeView.SelectedImageIndex = 0;
			this.treeView.Size = new System.Drawing.Size (306, 449);
			this.treeView.TabIndex = 0;
			this.treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler (this.OnItemDrag);
			this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler (this.OnAfterSelect);
			this.treeView.DragDrop += new System.Windows.Forms.DragEventHandler (this.OnDragDrop);
			this.treeView.DragEnter += new System.Windows.Forms.DragEventHandler (this.OnDragEnter);
			this.treeView.DragOver += new System.Windows.Forms.DragEventHandler (this.OnDragOver);
			this.treeView.DragLeave += new System.EventHandler (this.OnDragLeave);
			this.treeView.DoubleClick += new System.EventHandler (this.OnDoubleClick);
			this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler (this.OnMouseDown);
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject ("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName (0, "Report");
			this.imageList.Images.SetKeyName (1, "Cell");
			this.imageList.Images.SetKeyName (2, "Curve");
			this.imageList.Images.SetKeyName (3, "IndicatorRule");
			this.imageList.Images.SetKeyName (4, "Item");
			this.imageList.Images.SetKeyName (5, "Sql_v10_1");
			this.imageList.Images.SetKeyName (6, "Axe");
			this.imageList.Images.SetKeyName (7, "PointsQuery");
			this.imageList.Images.SetKeyName (8, "ShellsQuery");
			// 
			// rightPanel
			// 
			this.rightPanel.Controls.Add (this.propGrid);
			this.rightPanel.Controls.Add (this.objectCaptionPanel);
			this.rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rightPanel.Location = new System.Drawing.Point (0, 0);
			this.rightPanel.Name = "rightPanel";
			this.rightPanel.Size = new System.Drawing.Size (510, 449);
			this.rightPanel.TabIndex = 1;
			// 
			// propGrid
			// 
			this.propGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propGrid.LineColor = System.Drawing.SystemColors.ControlDark;
			this.propGrid.Location = new System.Drawing.Point (0, 29);
			this.propGrid.ModelSource = null;
			this.propGrid.Name = "propGrid";
			this.propGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this.propGrid.Size = new System.Drawing.Size (510, 420);
			this.propGrid.TabIndex = 0;
			this.propGrid.ToolbarVisible = false;
			// 
			// objectCaptionPanel
			// 
			this.objectCaptionPanel.Controls.Add (this.captionLabel);
			this.objectCaptionPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.objectCaptionPanel.Location = new System.Drawing.Point (0, 0);
			this.objectCaptionPanel.Name = "objectCaptionPanel";
			this.objectCaptionPanel.Size = new System.Drawing.Size (510, 29);
			this.objectCaptionPanel.TabIndex = 0;
			// 
			// captionLabel
			// 
			this.captionLabel.AutoSize = true;
			this.captionLabel.Font = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.captionLabel.Location = new System.Drawing.Point (7, 6);
			this.captionLabel.Name = "captionLabel";
			this.captionLabel.Size = new System.Drawing.Size (0, 13);
			this.captionLabel.TabIndex = 0;
			// 
			// btnPanel
			// 
			this.btnPanel.Controls.Add (this.btnCancel);
			this.btnPanel.Controls.Add (this.btnOk);
			this.btnPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.btnPanel.Location = new System.Drawing.Point (0, 482);
			this.btnPanel.Name = "btnPanel";
			this.btnPanel.Size = new System.Drawing.Size (834, 57);
			this.btnPanel.TabIndex = 4;
			// 
			// btnCancel
			// 
			this.btnCancel.Active = false;
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.BackColor = System.Drawing.Color.FromArgb (((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
			this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.DrawPictureFrame = true;
			this.btnCancel.DropDownList = null;
			this.btnCancel.FlatAppearance.BorderSize = 0;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Font = new System.Drawing.Font ("Arial", 8.25F);
			this.btnCancel.Location = new System.Drawing.Point (742, 20);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Picture = null;
			this.btnCancel.PopupAlignment = System.Windows.Forms.DockStyle.Right;
			this.btnCancel.PushButton = false;
			this.btnCancel.Size = new System.Drawing.Size (80, 25);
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
			this.btnOk.BackColor = System.Drawing.Color.FromArgb (((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
			this.btnOk.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.DrawPictureFrame = true;
			this.btnOk.DropDownList = null;
			this.btnOk.FlatAppearance.BorderSize = 0;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOk.Font = new System.Drawing.Font ("Arial", 8.25F);
			this.btnOk.Location = new System.Drawing.Point (657, 20);
			this.btnOk.Name = "btnOk";
			this.btnOk.Picture = null;
			this.btnOk.PopupAlignment = System.Windows.Forms.DockStyle.Right;
			this.btnOk.PushButton = false;
			this.btnOk.Size = new System.Drawing.Size (80, 25);
			this.btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
			this.btnOk.TabIndex = 9;
			this.btnOk.Text = "OK";
			this.btnOk.Type = BellaTra.AlfaButtonControlType.Simple;
			this.btnOk.UserData = null;
			this.btnOk.UseVisualStyleBackColor = false;
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabReportDesign);
			this.tabControl.Controls.Add(this.tabCurveDesigner);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Font = new System.Drawing.Font ("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tabControl.Location = new System.Drawing.Point (0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(834, 482);
			this.tabControl.TabIndex = 5;
			this.tabControl.Selected += new System.Windows.Forms.TabControlEventHandler(this.OnTabSelected);
			// 
			// tabReportDesign
			// 
			this.tabReportDesign.Controls.Add (this.splitContainer1);
			this.tabReportDesign.Location = new System.Drawing.Point(4, 23);
			this.tabReportDesign.Name = "tabReportDesign";
			this.tabReportDesign.Padding = new System.Windows.Forms.Padding(3);
			this.tabReportDesign.Size = new System.Drawing.Size(826, 455);
			this.tabReportDesign.TabIndex = 0;
			this.tabReportDesign.Text = "Report Design";
			this.tabReportDesign.UseVisualStyleBackColor = true;
			// 
			// tabCurveDesigner
			// 
			this.tabCurveDesigner.Controls.Add(this.pnlCurveDesigner);
			this.tabCurveDesigner.Controls.Add(this.pnlCurveDesignerToolbox);
			this.tabCurveDesigner.Location = new System.Drawing.Point(4, 23);
			this.tabCurveDesigner.Name = "tabCurveDesigner";
			this.tabCurveDesigner.Padding = new System.Windows.Forms.Padding(3);
			this.tabCurveDesigner.Size = new System.Drawing.Size(826, 455);
			this.tabCurveDesigner.TabIndex = 2;
			this.tabCurveDesigner.Text = "Design Curves";
			this.tabCurveDesigner.UseVisualStyleBackColor = true;
			// 
			// pnlCurveDesigner
			// 
			this.pnlCurveDesigner.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlCurveDesigner.Location = new System.Drawing.Point(3, 129);
			this.pnlCurveDesigner.Name = "pnlCurveDesigner";
			this.pnlCurveDesigner.Size = new System.Drawing.Size(820, 323);
			this.pnlCurveDesigner.TabIndex = 0;
			// 
			// pnlCurveDesignerToolbox
			// 
			this.pnlCurveDesignerToolbox.BackColor = System.Drawing.SystemColors.Control;
			this.pnlCurveDesignerToolbox.Controls.Add(this.txtHintBox);
			this.pnlCurveDesignerToolbox.Controls.Add(this.btnRemovePoint);
			this.pnlCurveDesignerToolbox.Controls.Add(this.btnAddPoint);
			this.pnlCurveDesignerToolbox.Controls.Add(this.cbxSelectCurve);
			this.pnlCurveDesignerToolbox.Controls.Add(this.label1);
			this.pnlCurveDesignerToolbox.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlCurveDesignerToolbox.Location = new System.Drawing.Point(3, 3);
			this.pnlCurveDesignerToolbox.Name = "pnlCurveDesignerToolbox";
			this.pnlCurveDesignerToolbox.Size = new System.Drawing.Size(820, 126);
			this.pnlCurveDesignerToolbox.TabIndex = 1;
			// 
			// txtHintBox
			// 
			this.txtHintBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtHintBox.Cursor = System.Windows.Forms.Cursors.Default;
			this.txtHintBox.Enabled = false;
			this.txtHintBox.Location = new System.Drawing.Point(17, 58);
			this.txtHintBox.Multiline = true;
			this.txtHintBox.Name = "txtHintBox";
			this.txtHintBox.ReadOnly = true;
			this.txtHintBox.Size = new System.Drawing.Size(783, 51);
			this.txtHintBox.TabIndex = 4;
			this.txtHintBox.TabStop = false;
			// 
			// btnRemovePoint
			// 
			this.btnRemovePoint.Location = new System.Drawing.Point(650, 14);
			this.btnRemovePoint.Name = "btnRemovePoint";
			this.btnRemovePoint.Size = new System.Drawing.Size(150, 25);
			this.btnRemovePoint.TabIndex = 3;
			this.btnRemovePoint.Text = "Remove Point";
			this.btnRemovePoint.UseVisualStyleBackColor = true;
			// 
			// btnAddPoint
			// 
			this.btnAddPoint.Location = new System.Drawing.Point(478, 14);
			this.btnAddPoint.Name = "btnAddPoint";
			this.btnAddPoint.Size = new System.Drawing.Size(139, 25);
			this.btnAddPoint.TabIndex = 2;
			this.btnAddPoint.Text = "Add Point";
			this.btnAddPoint.UseVisualStyleBackColor = true;
			// 
			// cbxSelectCurve
			// 
			this.cbxSelectCurve.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxSelectCurve.FormattingEnabled = true;
			this.cbxSelectCurve.Location = new System.Drawing.Point(129, 17);
			this.cbxSelectCurve.Name = "cbxSelectCurve";
			this.cbxSelectCurve.Size = new System.Drawing.Size(317, 22);
			this.cbxSelectCurve.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(14, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(69, 14);
			this.label1.TabIndex = 0;
			this.label1.Text = "Select Curve";
			// 
			// TechnologyAdoptionPhaseDiagramReportDesigner
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(834, 539);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.btnPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "TechnologyAdoptionPhaseDiagramReportDesigner";
			this.Text = "Technology Adoption Phase Diagram Report Assistant";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler (this.OnClosing);
			this.Load += new System.EventHandler (this.OnLoad);
			this.splitContainer1.Panel1.ResumeLayout (false);
			this.splitContainer1.Panel2.ResumeLayout (false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit ();
			this.splitContainer1.ResumeLayout (false);
			this.rightPanel.ResumeLayout (false);
			this.objectCaptionPanel.ResumeLayout (false);
			this.objectCaptionPanel.PerformLayout ();
			this.btnPanel.ResumeLayout (false);
			this.tabControl.ResumeLayout(false);
			this.tabReportDesign.ResumeLayout(false);
			this.tabCurveDesigner.ResumeLayout(false);
			this.pnlCurveDesignerToolbox.ResumeLayout(false);
			this.pnlCurveDesignerToolbox.PerformLayout();
			this.ResumeLayout (false);
		}

		#endregion

		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.ImageList imageList;
		private BellaTra.AlfaPropertyGrid propGrid;
		private System.Windows.Forms.Panel btnPanel;
		private BellaTra.AlfaButtonControl btnCancel;
		private BellaTra.AlfaButtonControl btnOk;
		private System.Windows.Forms.Panel rightPanel;
		private System.Windows.Forms.Panel objectCaptionPanel;
		private System.Windows.Forms.Label captionLabel;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabReportDesign;
		private System.Windows.Forms.TabPage tabCurveDesigner;
		private System.Windows.Forms.Panel pnlCurveDesigner;
		private System.Windows.Forms.Panel pnlCurveDesignerToolbox;
		private System.Windows.Forms.Button btnRemovePoint;
		private System.Windows.Forms.Button btnAddPoint;
		private System.Windows.Forms.ComboBox cbxSelectCurve;
		private System.Windows.Forms.Label label1;

        private System.Windows.Forms.TextBox txtHintBox;
    }
}
