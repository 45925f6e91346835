using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;
using System;
using System.Drawing;
using System.Windows.Forms;
using ITPlanSolution;
using System.ComponentModel;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Panel = System.Windows.Forms.Panel;
using SplitContainer = System.Windows.Forms.SplitContainer;
using Label = System.Windows.Forms.Label;

namespace ITPlanDesign
{
	partial class SunrayDiagramReportDesigner
	{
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

		#region InitializeComponent

        private void InitializeComponent()
        {
			this.components = new Container();
			var resources = new ComponentResourceManager(typeof(SunrayDiagramReportDesigner));
			this.splitContainer1 = new SplitContainer();
			this.treeView = new TreeView();
			this.imageList = new ImageList(this.components);
			this.rightPanel = new Panel();
			this.propGrid = new AlfaPropertyGrid();
			this.objectCaptionPanel = new Panel();
			this.captionLabel = new Label();
			this.btnPanel = new Panel();
			this.btnCancel = new AlfaButtonControl();
			this.btnOk = new AlfaButtonControl();
			((ISupportInitialize)(this.splitContainer1)).BeginInit();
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
			this.splitContainer1.Dock = DockStyle.Fill;
			this.splitContainer1.Location = new Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.treeView);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.rightPanel);
			this.splitContainer1.Size = new Size(834, 482);
			this.splitContainer1.SplitterDistance = 312;
			this.splitContainer1.TabIndex = 0;
			// 
			// treeView
			// 
			this.treeView.AllowDrop = true;
			this.treeView.Dock = DockStyle.Fill;
			this.treeView.HideSelection = false;
			this.treeView.ImageIndex = 0;
			this.treeView.ImageList = this.imageList;
			this.treeView.Location = new Point(0, 0);
			this.treeView.Name = "treeView";
			this.treeView.SelectedImageIndex = 0;
			this.treeView.Size = new Size(312, 482);
			this.treeView.TabIndex = 0;
			this.treeView.ItemDrag += new ItemDragEventHandler(this.OnItemDrag);
			this.treeView.AfterSelect += new TreeViewEventHandler(this.OnAfterSelect);
			this.treeView.DragDrop += new DragEventHandler(this.OnDragDrop);
			this.treeView.DragEnter += new DragEventHandler(this.OnDragEnter);
			this.treeView.DragOver += new DragEventHandler(this.OnDragOver);
			this.treeView.DragLeave += new EventHandler(this.OnDragLeave);
			this.treeView.DoubleClick += new EventHandler(this.OnDoubleClick);
			this.treeView.MouseDown += new MouseEventHandler(this.OnMouseDown);
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = Color.Transparent;
			this.imageList.Images.SetKeyName(0, "Report");
			this.imageList.Images.SetKeyName(1, "Cell");
			this.imageList.Images.SetKeyName(2, "ColorRule");
			this.imageList.Images.SetKeyName(3, "IndicatorRule");
			this.imageList.Images.SetKeyName(4, "Item");
			this.imageList.Images.SetKeyName(5, "SizeRule");
			this.imageList.Images.SetKeyName(6, "Sql");
			// 
			// rightPanel
			// 
			this.rightPanel.Controls.Add(this.propGrid);
			this.rightPanel.Controls.Add(this.objectCaptionPanel);
			this.rightPanel.Dock = DockStyle.Fill;
			this.rightPanel.Location = new Point(0, 0);
			this.rightPanel.Name = "rightPanel";
			this.rightPanel.Size = new Size(518, 482);
			this.rightPanel.TabIndex = 1;
			// 
			// propGrid
			// 
			this.propGrid.Dock = DockStyle.Fill;
			this.propGrid.Location = new Point(0, 29);
			this.propGrid.ModelSource = null;
			this.propGrid.Name = "propGrid";
			this.propGrid.PropertySort = PropertySort.Categorized;
			this.propGrid.Size = new Size(518, 453);
			this.propGrid.TabIndex = 0;
			this.propGrid.ToolbarVisible = false;
			// 
			// objectCaptionPanel
			// 
			this.objectCaptionPanel.Controls.Add(this.captionLabel);
			this.objectCaptionPanel.Dock = DockStyle.Top;
			this.objectCaptionPanel.Location = new Point(0, 0);
			this.objectCaptionPanel.Name = "objectCaptionPanel";
			this.objectCaptionPanel.Size = new Size(518, 29);
			this.objectCaptionPanel.TabIndex = 0;
			// 
			// captionLabel
			// 
			this.captionLabel.AutoSize = true;
			this.captionLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.captionLabel.Location = new Point(7, 6);
			this.captionLabel.Name = "captionLabel";
			this.captionLabel.Size = new Size(0, 13);
			this.captionLabel.TabIndex = 0;
			// 
			// btnPanel
			// 
			this.btnPanel.Controls.Add(this.btnCancel);
			this.btnPanel.Controls.Add(this.btnOk);
			this.btnPanel.Dock = DockStyle.Bottom;
			this.btnPanel.Location = new Point(0, 482);
			this.btnPanel.Name = "btnPanel";
			this.btnPanel.Size = new Size(834, 57);
			this.btnPanel.TabIndex = 4;
			// 
			// btnCancel
			// 
			this.btnCancel.Active = false;
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.BackColor = Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
			this.btnCancel.Cursor = Cursors.Hand;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.DrawPictureFrame = true;
			this.btnCancel.DropDownList = null;
			this.btnCancel.FlatAppearance.BorderSize = 0;
			this.btnCancel.FlatStyle = FlatStyle.Flat;
			this.btnCancel.Font = new Font("Arial", 8.25F);
			this.btnCancel.Location = new Point(742, 20);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Picture = null;
			this.btnCancel.PopupAlignment = DockStyle.Right;
			this.btnCancel.PushButton = false;
			this.btnCancel.Size = new Size(80, 25);
			this.btnCancel.StringAlignment = StringAlignment.Center;
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Type = AlfaButtonControlType.Simple;
			this.btnCancel.UserData = null;
			this.btnCancel.UseVisualStyleBackColor = false;
			// 
			// btnOk
			// 
			this.btnOk.Active = false;
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.BackColor = Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
			this.btnOk.Cursor = Cursors.Hand;
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.DrawPictureFrame = true;
			this.btnOk.DropDownList = null;
			this.btnOk.FlatAppearance.BorderSize = 0;
			this.btnOk.FlatStyle = FlatStyle.Flat;
			this.btnOk.Font = new Font("Arial", 8.25F);
			this.btnOk.Location = new Point(657, 20);
			this.btnOk.Name = "btnOk";
			this.btnOk.Picture = null;
			this.btnOk.PopupAlignment = DockStyle.Right;
			this.btnOk.PushButton = false;
			this.btnOk.Size = new Size(80, 25);
			this.btnOk.StringAlignment = StringAlignment.Center;
			this.btnOk.TabIndex = 9;
			this.btnOk.Text = "OK";
			this.btnOk.Type = AlfaButtonControlType.Simple;
			this.btnOk.UserData = null;
			this.btnOk.UseVisualStyleBackColor = false;

			// 
			// SunrayDiagramReportDesigner
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(834, 539);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.btnPanel);
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.Name = "SunrayDiagramReportDesigner";
			this.Text = "Sunray Diagram Report Assistant";
			this.FormClosing += new FormClosingEventHandler(this.OnClosing);
			this.Load += new EventHandler(this.OnLoad);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.rightPanel.ResumeLayout(false);
			this.objectCaptionPanel.ResumeLayout(false);
			this.objectCaptionPanel.PerformLayout();
			this.btnPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.ComponentModel.IContainer components;
		private SplitContainer splitContainer1;
		private TreeView treeView;
		private ImageList imageList;
		private AlfaPropertyGrid propGrid;
		private Panel btnPanel;
		private AlfaButtonControl btnCancel;
		private AlfaButtonControl btnOk;
		private Panel rightPanel;
		private Panel objectCaptionPanel;
		private Label captionLabel;
	}
}
