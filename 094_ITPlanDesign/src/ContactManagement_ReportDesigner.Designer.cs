namespace ITPlanDesign
{
partial class ContactManagement_ReportDesigner
{
	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer components;

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing) {
		if (disposing && (components != null)) {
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
			btnPanel = new System.Windows.Forms.Panel();
			btnCancel = new BellaTra.AlfaButtonControl();
			btnOk = new BellaTra.AlfaButtonControl();
			tabPage1 = new System.Windows.Forms.TabPage();
			edtInstructions = new System.Windows.Forms.TextBox();
			edtQuery = new System.Windows.Forms.TextBox();
			label3 = new System.Windows.Forms.Label();
			btnEditQuery = new System.Windows.Forms.Button();
			labQuery = new System.Windows.Forms.Label();
			tabControl = new System.Windows.Forms.TabControl();
			pageDataSourceResult = new System.Windows.Forms.TabPage();
			gridPanel = new System.Windows.Forms.Panel();
			panel1 = new System.Windows.Forms.Panel();
			btnCheckDataSource = new System.Windows.Forms.Button();
			edtErrors = new System.Windows.Forms.TextBox();
			labCaption = new System.Windows.Forms.Label();
			btnPanel.SuspendLayout();
			tabPage1.SuspendLayout();
			tabControl.SuspendLayout();
			pageDataSourceResult.SuspendLayout();
			panel1.SuspendLayout();
			SuspendLayout();
			// 
			// btnPanel
			// 
			btnPanel.Controls.Add(btnCancel);
			btnPanel.Controls.Add(btnOk);
			btnPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			btnPanel.Location = new System.Drawing.Point(0, 608);
			btnPanel.Name = "btnPanel";
			btnPanel.Size = new System.Drawing.Size(891, 57);
			btnPanel.TabIndex = 2;
			// 
			// btnCancel
			// 
			btnCancel.Active = false;
			btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			btnCancel.BackColor = System.Drawing.Color.FromArgb(222, 222, 222);
			btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
			btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btnCancel.DrawPictureFrame = true;
			btnCancel.DropDownList = null;
			btnCancel.FlatAppearance.BorderSize = 0;
			btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			btnCancel.Font = new System.Drawing.Font("Arial", (float)8.25F);
			btnCancel.Location = new System.Drawing.Point(799, 20);
			btnCancel.Name = "btnCancel";
			btnCancel.Picture = null;
			btnCancel.PopupAlignment = System.Windows.Forms.DockStyle.Left;
			btnCancel.PushButton = false;
			btnCancel.Size = new System.Drawing.Size(80, 25);
			btnCancel.StringAlignment = System.Drawing.StringAlignment.Center;
			btnCancel.TabIndex = 10;
			btnCancel.Text = "Cancel";
			btnCancel.Type = BellaTra.AlfaButtonControlType.Simple;
			btnCancel.UserData = null;
			btnCancel.UseVisualStyleBackColor = false;
			// 
			// btnOk
			// 
			btnOk.Active = false;
			btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			btnOk.BackColor = System.Drawing.Color.FromArgb(222, 222, 222);
			btnOk.Cursor = System.Windows.Forms.Cursors.Hand;
			btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			btnOk.DrawPictureFrame = true;
			btnOk.DropDownList = null;
			btnOk.FlatAppearance.BorderSize = 0;
			btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			btnOk.Font = new System.Drawing.Font("Arial", (float)8.25F);
			btnOk.Location = new System.Drawing.Point(714, 20);
			btnOk.Name = "btnOk";
			btnOk.Picture = null;
			btnOk.PopupAlignment = System.Windows.Forms.DockStyle.Left;
			btnOk.PushButton = false;
			btnOk.Size = new System.Drawing.Size(80, 25);
			btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
			btnOk.TabIndex = 9;
			btnOk.Text = "OK";
			btnOk.Type = BellaTra.AlfaButtonControlType.Simple;
			btnOk.UserData = null;
			btnOk.UseVisualStyleBackColor = false;
			// 
			// tabPage1
			// 
			tabPage1.BackColor = System.Drawing.SystemColors.Control;
			tabPage1.Controls.Add(edtInstructions);
			tabPage1.Controls.Add(edtQuery);
			tabPage1.Controls.Add(label3);
			tabPage1.Controls.Add(btnEditQuery);
			tabPage1.Controls.Add(labQuery);
			tabPage1.Location = new System.Drawing.Point(4, 22);
			tabPage1.Name = "tabPage1";
			tabPage1.Padding = new System.Windows.Forms.Padding(3);
			tabPage1.Size = new System.Drawing.Size(883, 582);
			tabPage1.TabIndex = 0;
			tabPage1.Text = "Data Source Definition";
			// 
			// edtInstructions
			// 
			edtInstructions.AcceptsReturn = true;
			edtInstructions.AcceptsTab = true;
			edtInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			edtInstructions.Location = new System.Drawing.Point(8, 369);
			edtInstructions.Multiline = true;
			edtInstructions.Name = "edtInstructions";
			edtInstructions.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			edtInstructions.Size = new System.Drawing.Size(835, 172);
			edtInstructions.TabIndex = 9;
			// 
			// edtQuery
			// 
			edtQuery.AcceptsReturn = true;
			edtQuery.AcceptsTab = true;
			edtQuery.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			edtQuery.Location = new System.Drawing.Point(8, 29);
			edtQuery.Multiline = true;
			edtQuery.Name = "edtQuery";
			edtQuery.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			edtQuery.Size = new System.Drawing.Size(835, 303);
			edtQuery.TabIndex = 5;
			// 
			// label3
			// 
			label3.AutoSize = true;
			label3.Location = new System.Drawing.Point(8, 353);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(191, 13);
			label3.TabIndex = 8;
			label3.Text = "Query Instructions (for native SQL only)";
			// 
			// btnEditQuery
			// 
			btnEditQuery.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			btnEditQuery.Location = new System.Drawing.Point(849, 29);
			btnEditQuery.Name = "btnEditQuery";
			btnEditQuery.Size = new System.Drawing.Size(26, 23);
			btnEditQuery.TabIndex = 7;
			btnEditQuery.Text = "...";
			btnEditQuery.UseVisualStyleBackColor = true;
			btnEditQuery.Click += new System.EventHandler(OnEditQuery);
			// 
			// labQuery
			// 
			labQuery.AutoSize = true;
			labQuery.Location = new System.Drawing.Point(8, 13);
			labQuery.Name = "labQuery";
			labQuery.Size = new System.Drawing.Size(113, 13);
			labQuery.TabIndex = 6;
			labQuery.Text = "Query for Data Source";
			// 
			// tabControl
			// 
			tabControl.Controls.Add(tabPage1);
			tabControl.Controls.Add(pageDataSourceResult);
			tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			tabControl.Location = new System.Drawing.Point(0, 0);
			tabControl.Name = "tabControl";
			tabControl.SelectedIndex = 0;
			tabControl.Size = new System.Drawing.Size(891, 608);
			tabControl.TabIndex = 0;
			// 
			// pageDataSourceResult
			// 
			pageDataSourceResult.Controls.Add(gridPanel);
			pageDataSourceResult.Controls.Add(panel1);
			pageDataSourceResult.Location = new System.Drawing.Point(4, 22);
			pageDataSourceResult.Name = "pageDataSourceResult";
			pageDataSourceResult.Padding = new System.Windows.Forms.Padding(3);
			pageDataSourceResult.Size = new System.Drawing.Size(883, 582);
			pageDataSourceResult.TabIndex = 2;
			pageDataSourceResult.Text = "Data Source Result";
			pageDataSourceResult.UseVisualStyleBackColor = true;
			// 
			// gridPanel
			// 
			gridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			gridPanel.Location = new System.Drawing.Point(3, 236);
			gridPanel.Name = "gridPanel";
			gridPanel.Size = new System.Drawing.Size(877, 343);
			gridPanel.TabIndex = 1;
			// 
			// panel1
			// 
			panel1.Controls.Add(btnCheckDataSource);
			panel1.Controls.Add(edtErrors);
			panel1.Controls.Add(labCaption);
			panel1.Dock = System.Windows.Forms.DockStyle.Top;
			panel1.Location = new System.Drawing.Point(3, 3);
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(877, 233);
			panel1.TabIndex = 0;
			// 
			// btnCheckDataSource
			// 
			btnCheckDataSource.Location = new System.Drawing.Point(672, 9);
			btnCheckDataSource.Name = "btnCheckDataSource";
			btnCheckDataSource.Size = new System.Drawing.Size(129, 54);
			btnCheckDataSource.TabIndex = 5;
			btnCheckDataSource.Text = "Check Data Source";
			btnCheckDataSource.UseVisualStyleBackColor = true;
			btnCheckDataSource.Click += new System.EventHandler(OnClickCheckDataSource);
			// 
			// edtErrors
			// 
			edtErrors.Location = new System.Drawing.Point(5, 95);
			edtErrors.Multiline = true;
			edtErrors.Name = "edtErrors";
			edtErrors.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			edtErrors.Size = new System.Drawing.Size(793, 113);
			edtErrors.TabIndex = 6;
			// 
			// labCaption
			// 
			labCaption.Location = new System.Drawing.Point(5, 9);
			labCaption.Name = "labCaption";
			labCaption.Size = new System.Drawing.Size(659, 83);
			labCaption.TabIndex = 4;
			// 
			// ContactManagement_ReportDesigner
			// 
			AcceptButton = btnOk;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = btnCancel;
			ClientSize = new System.Drawing.Size(891, 665);
			Controls.Add(tabControl);
			Controls.Add(btnPanel);
			this.Name = "ContactManagement_ReportDesigner";
			Text = "Contact Management Report Assistant";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(OnClosing);
			this.Load += new System.EventHandler(OnLoad);
			btnPanel.ResumeLayout(false);
			tabPage1.ResumeLayout(false);
			tabPage1.PerformLayout();
			tabControl.ResumeLayout(false);
			pageDataSourceResult.ResumeLayout(false);
			panel1.ResumeLayout(false);
			panel1.PerformLayout();
			ResumeLayout(false);

			}
	

		#endregion

private System.Windows.Forms.Panel btnPanel;
private BellaTra.AlfaButtonControl btnCancel;
private BellaTra.AlfaButtonControl btnOk;
private System.Windows.Forms.TabPage tabPage1;
private System.Windows.Forms.TextBox edtInstructions;
private System.Windows.Forms.TextBox edtQuery;
private System.Windows.Forms.Label label3;
private System.Windows.Forms.Button btnEditQuery;
private System.Windows.Forms.Label labQuery;
private System.Windows.Forms.TabControl tabControl;
private System.Windows.Forms.TabPage pageDataSourceResult;
private System.Windows.Forms.Panel gridPanel;
private System.Windows.Forms.Panel panel1;
private System.Windows.Forms.Button btnCheckDataSource;
private System.Windows.Forms.TextBox edtErrors;
private System.Windows.Forms.Label labCaption;
}
}
