/*
 * Shows a binary database log file as rows in a grid, with optional filters for entries that carry
 * an exception and for a time window. The file path comes from the text box, the Browse button, or
 * a file dropped on the text box or grid panel, and each of these ends in OnUpdate. OnUpdate reads
 * records one after another until a read fails, then rebuilds the grid's data set from them. The
 * grid is created in OnLoad, so OnUpdate, the Ctrl-click row viewer and the delete button all rely
 * on the form having loaded first.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace BellaTra
{
	/// <summary>
	/// Summary description for DBLogDialog.
	/// </summary>
	public class DBLogDialog : System.Windows.Forms.Form
	{
		private AlfaGrid grid;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox edtFile;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.Panel topPanel;
		private System.Windows.Forms.Panel mainPanel;
		private System.Windows.Forms.Button btnUpdate;
		private System.Windows.Forms.TextBox edtEnd;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox edtStart;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox cbxShowExceptions;
		private Button btnClearFile;

		private System.ComponentModel.IContainer components;

		public DBLogDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			AllowDrop = true;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager res = new ComponentResourceManager(typeof(DBLogDialog));
			this.label1 = new System.Windows.Forms.Label();
			this.edtFile = new System.Windows.Forms.TextBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.topPanel = new System.Windows.Forms.Panel();
			this.btnClearFile = new System.Windows.Forms.Button();
			this.edtEnd = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.edtStart = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cbxShowExceptions = new System.Windows.Forms.CheckBox();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.mainPanel = new System.Windows.Forms.Panel();
			this.topPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(16, 19);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(93, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = Tr.Translate("Database Log File");
			// 
			// edtFile
			// 
			this.edtFile.AllowDrop = true;
			this.edtFile.Location = new System.Drawing.Point(19, 37);
			this.edtFile.Name = "edtFile";
			this.edtFile.Size = new System.Drawing.Size(504, 20);
			this.edtFile.TabIndex = 1;
			this.edtFile.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDropFile);
			this.edtFile.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(531, 37);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(75, 23);
			this.btnBrowse.TabIndex = 2;
			this.btnBrowse.Text = Tr.Translate("Browse");
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new System.EventHandler(this.OnSelectFile);
			// 
			// topPanel
			// 
			this.topPanel.Controls.Add(this.btnClearFile);
			this.topPanel.Controls.Add(this.edtEnd);
			this.topPanel.Controls.Add(this.label3);
			this.topPanel.Controls.Add(this.edtStart);
			this.topPanel.Controls.Add(this.label2);
			this.topPanel.Controls.Add(this.cbxShowExceptions);
			this.topPanel.Controls.Add(this.btnUpdate);
			this.topPanel.Controls.Add(this.edtFile);
			this.topPanel.Controls.Add(this.btnBrowse);
			this.topPanel.Controls.Add(this.label1);
			this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.topPanel.Location = new System.Drawing.Point(0, 0);
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size(890, 137);
			this.topPanel.TabIndex = 3;
			// 
			// btnClearFile
			// 
			this.btnClearFile.Location = new System.Drawing.Point(612, 74);
			this.btnClearFile.Name = "btnClearFile";
			this.btnClearFile.Size = new System.Drawing.Size(122, 23);
			this.btnClearFile.TabIndex = 12;
			this.btnClearFile.Text = Tr.Translate("Delete File");
			this.btnClearFile.UseVisualStyleBackColor = true;
			this.btnClearFile.Click += new System.EventHandler(this.OnTrancateFile);
			// 
			// edtEnd
			// 
			this.edtEnd.Location = new System.Drawing.Point(263, 104);
			this.edtEnd.Name = "edtEnd";
			this.edtEnd.Size = new System.Drawing.Size(100, 20);
			this.edtEnd.TabIndex = 11;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(194, 105);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(52, 13);
			this.label3.TabIndex = 10;
			this.label3.Text = Tr.Translate("End Time");
			// 
			// edtStart
			// 
			this.edtStart.Location = new System.Drawing.Point(263, 78);
			this.edtStart.Name = "edtStart";
			this.edtStart.Size = new System.Drawing.Size(100, 20);
			this.edtStart.TabIndex = 9;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(194, 79);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(55, 13);
			this.label2.TabIndex = 8;
			this.label2.Text = Tr.Translate("Start Time");
			// 
			// cbxShowExceptions
			// 
			this.cbxShowExceptions.AutoSize = true;
			this.cbxShowExceptions.Location = new System.Drawing.Point(19, 80);
			this.cbxShowExceptions.Name = "cbxShowExceptions";
			this.cbxShowExceptions.Size = new System.Drawing.Size(132, 17);
			this.cbxShowExceptions.TabIndex = 7;
			this.cbxShowExceptions.Text = Tr.Translate("Show Exceptions Only");
			this.cbxShowExceptions.UseVisualStyleBackColor = true;
			// 
			// btnUpdate
			// 
			this.btnUpdate.Location = new System.Drawing.Point(531, 75);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.Size = new System.Drawing.Size(75, 23);
			this.btnUpdate.TabIndex = 4;
			this.btnUpdate.Text = Tr.Translate("Update");
			this.btnUpdate.UseVisualStyleBackColor = true;
			this.btnUpdate.Click += new System.EventHandler(this.OnUpdate);
			// 
			// mainPanel
			// 
			this.mainPanel.AllowDrop = true;
			this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainPanel.Location = new System.Drawing.Point(0, 137);
			this.mainPanel.Name = "mainPanel";
			this.mainPanel.Size = new System.Drawing.Size(890, 491);
			this.mainPanel.TabIndex = 4;
			this.mainPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDropFile);
			this.mainPanel.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
			// 
			// DBLogDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(890, 628);
			this.Controls.Add(this.mainPanel);
			this.Controls.Add(this.topPanel);
			this.Icon = ((System.Drawing.Icon)(res.GetObject("$this.Icon")));
			this.Name = "DBLogDialog";
			this.Text = Tr.Translate("Database Log Dialog");
			this.Load += new System.EventHandler(this.OnLoad);
			this.topPanel.ResumeLayout(false);
			this.topPanel.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The grid is built here, not in InitializeComponent, and fills the panel under the top
		/// controls.
		/// </summary>
		private void OnLoad(object sender, EventArgs e)
		{
			grid = new AlfaGrid();
			grid.Dock = DockStyle.Fill;
			grid.Font = new Font("Verdana", 7.0F);
			// Row clicks come back through OnMasterMouseClick, which only reacts to Ctrl-clicks.
			grid.OnMasterMouseClick += OnMasterMouseClick;
			mainPanel.Controls.Add(grid);
		}

		private void OnSelectFile(object sender, System.EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = Tr.Translate("Log files") + " (*.log)|*.log";
			dlg.Multiselect = false;
			dlg.RestoreDirectory = false;
			DialogResult rc = dlg.ShowDialog();
			dlg.Dispose();
			if(rc != DialogResult.OK)
				return;
			string sFile = dlg.FileName;
			edtFile.Text = sFile;
			// Choosing a file loads it at once, with the current filter settings, just as pressing
			// Update would.
			OnUpdate(sender, e);
		}

		private void OnUpdate(object sender, System.EventArgs e)
		{
			string sFile = edtFile.Text;
			// A blank or whitespace-only path does nothing, and the grid keeps what it showed
			// before.
			if(sFile.Trim() == "")
				return;
			bool bShowExceptions = cbxShowExceptions.Checked;
			// DateTime.MinValue means "no bound". A start or end text that fails to parse, empty
			// text included, is logged and leaves that bound unset. For example, an empty start
			// box gives no lower limit.
			DateTime dtStart = DateTime.MinValue;
			DateTime dtEnd = DateTime.MinValue;
			try {
				dtStart = DateTime.Parse(edtStart.Text);
			} catch(Exception ex) {
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex, false, nameof(OnUpdate));
			}
			try {
				dtEnd = DateTime.Parse(edtEnd.Text);
			} catch(Exception ex) {
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex, false, nameof(OnUpdate));
			}
			FileStream fs = null;
			try {
				// FileShare.ReadWrite lets the log be opened while another process still has it
				// open for writing.
				fs = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				BinaryReader br = new BinaryReader(fs, Encoding.UTF8);
				AlfaDataSet ds = new AlfaDataSet();
				ds.AddColumn("Time", AlfaValueType.DateTime, true);
				ds.AddColumn("Command", AlfaValueType.Text, false);
				ds.AddColumn("Tr", AlfaValueType.Real, false);
				ds.AddColumn("State", AlfaValueType.Real, false);
				ds.AddColumn("Exception", AlfaValueType.Text, false);
				ds.AddColumn("ExceptionStack", AlfaValueType.Text, false);
				ds.AddColumn("CallStack", AlfaValueType.Text, false);
				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo("Time", ds.GetColIndex("Time"), 10);
				ds.Info.CreateColInfo("Command", ds.GetColIndex("Command"), 70);
				ds.Info.CreateColInfo("Tr", ds.GetColIndex("Tr"), 5);
				ds.Info.CreateColInfo("State", ds.GetColIndex("State"), 5);
				ds.Info.CreateColInfo("Exception", ds.GetColIndex("Exception"), 5);
				ds.Info.CreateColInfo("ExceptionStack", ds.GetColIndex("ExceptionStack"), 5);
				ds.Info.CreateColInfo("CallStack", ds.GetColIndex("CallStack"), 5);
				//
				DbConnectionLogObject ole = new DbConnectionLogObject();
				int i;
				// There is no end-of-stream test. The loop stops at the first exception from
				// reading or filling a row, so the end of the file and a damaged record both end
				// the listing with the rows read so far.
				while(true) {
					try {
						ole.Read(br);
						// The time bounds are inclusive. With a start of 10:00, a record at 09:59
						// is skipped and one at exactly 10:00 is kept.
						if(bShowExceptions && ole.Exception == "")
							continue;
						if (dtStart != DateTime.MinValue && ole.TimeStamp < dtStart)
							continue;
						if (dtEnd != DateTime.MinValue && ole.TimeStamp > dtEnd)
							continue;
						ds.AddEmptyRow();
						// AddEmptyRow appends, so the new row is always the last one, at index
						// Count - 1.
						i = ds.Count - 1;
						ds.PutValue(i, "Time", ole.TimeStamp);
						ds.PutValue(i, "Command", ole.Command);
						ds.PutValue(i, "Tr", ole.TrID);
						ds.PutValue(i, "State", ole.ConnectionState);
						ds.PutValue(i, "Exception", ole.Exception);
						ds.PutValue(i, "ExceptionStack", ole.ExceptionStack);
						ds.PutValue(i, "CallStack", ole.CallStack);
					} catch(Exception ex) {
						LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex, false, nameof(OnUpdate));
						break;
					}
				}
				grid.Init = true;
				grid.DataSet = ds;
				grid.CreateGridLayout();
				grid.Init = false;
				grid.Refresh();
			} catch(Exception ex) {
				// Failures opening the file or building the set are shown with their stack trace.
				// The finally block closes the stream in every case.
				AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
				return;
			} finally {
				if(fs != null)
					fs.Dispose();
			}
		}

		private void OnDropFile(object sender, DragEventArgs e)
		{
			// Only file drops are handled, and only the first dropped file is used.
			if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
				e.Effect = DragDropEffects.Copy;
				string[] sFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
				edtFile.Text = sFiles[0];
				OnUpdate(this, new EventArgs());
			}
		}

		private void OnDragOver(object sender, DragEventArgs e)
		{
			// Every drag is shown as a link here, whatever it carries. OnDropFile then ignores
			// data that is not a file list.
			e.Effect = DragDropEffects.Link;
		}

		private void OnMasterMouseClick(AlfaReference aRef, int iRow, int iCol, bool bAlt, bool bCtrl, bool bShift)
		{
			if(!bCtrl)
				return;
			string s = "";
			// Values are joined with CRLF in data set column order, so Time comes first and
			// CallStack last.
			for (int i = 0; i < grid.DataSet.Columns.Count; i++)
			{
				AlfaValue v = grid.DataSet[iRow][i];
				if(i > 0)
					s += "\r\n";
				s += v.ToString();
			}
			AlfaGui.ShowText(Tr.Translate("Row"), ref s, true);
		}

		/// <summary>
		/// Deletes the whole file named in the text box, then clears the path and the grid. If
		/// Delete throws, for example on a locked file, the error is shown and the text and grid
		/// stay as they were.
		/// </summary>
		private void OnTrancateFile(object sender, EventArgs e)
		{
			try {
				string sFile = edtFile.Text.Trim();
				if(sFile == "")
					return;
				File.Delete(sFile);
				edtFile.Text = "";
				grid.SetDataSet(null);
			} catch(Exception ex) {
				AlfaGui.ShowError(ex.Message);
			}
		}
	}
}
