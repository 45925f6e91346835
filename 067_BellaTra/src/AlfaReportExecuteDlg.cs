/*
 * A dialog that runs a report's SQL query with values the user types in and shows the rows in a
 * grid. Init must be called before searching: it builds the query from the report and fills the
 * parameter panel with one label and one text box per query parameter. OnSearch reads those text
 * boxes back by name, so both methods depend on the same naming of the controls. The data set from
 * the last search is kept in a field, and the export handlers read it from there.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using PrideRen.Excel;
using PrideRen;
using System.IO;

namespace BellaTra
{
	public class AlfaReportExecuteDlg : Form
	{
		/// <summary>
		/// Model source that supplies data sets. The constructor sets it, and Init replaces it.
		/// </summary>
		private AlfaModelSource ms;
		private AlfaSqlQuery query;
		private AlfaReport report;
		private AlfaQueryParamArray queryParams = new AlfaQueryParamArray();
		/// <summary>
		/// Stays null until the first search runs; the export paths check for null or zero rows
		/// before using it.
		/// </summary>
		private AlfaDataSet dataSet;

		#region dialog window components
		private Panel panel2;
		private Label queryLabel;
		private TextBox queryDescr;
		private Button CancelBtn;
		private Panel workPanel;
		private Panel propPanel;
		private Panel gridPanel;
		private AlfaDataSetBrowserGrid grid;
		private CheckBox cbxCase;
		private Button exportBtn;
		private Button btnSearch;
		private CheckBox cbxRegular;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion

		public AlfaReportExecuteDlg(AlfaModelSource aMS)
		{
			// Must be set before InitializeComponent, because the grid is constructed with this
			// field.
			ms = aMS;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaReportExecuteDlg));
			this.workPanel = new System.Windows.Forms.Panel();
			this.gridPanel = new System.Windows.Forms.Panel();
			this.cbxRegular = new System.Windows.Forms.CheckBox();
			this.btnSearch = new System.Windows.Forms.Button();
			this.cbxCase = new System.Windows.Forms.CheckBox();
			this.exportBtn = new System.Windows.Forms.Button();
			this.grid = new BellaTra.AlfaDataSetBrowserGrid(this.ms);
			this.propPanel = new System.Windows.Forms.Panel();
			this.queryDescr = new System.Windows.Forms.TextBox();
			this.queryLabel = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.workPanel.SuspendLayout();
			this.gridPanel.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// workPanel
			// 
			this.workPanel.BackColor = System.Drawing.Color.Gainsboro;
			this.workPanel.Controls.Add(this.gridPanel);
			this.workPanel.Controls.Add(this.propPanel);
			this.workPanel.Controls.Add(this.queryDescr);
			this.workPanel.Controls.Add(this.queryLabel);
			this.workPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.workPanel.Location = new System.Drawing.Point(0, 0);
			this.workPanel.Name = "workPanel";
			this.workPanel.Size = new System.Drawing.Size(592, 566);
			this.workPanel.TabIndex = 0;
			// 
			// gridPanel
			// 
			this.gridPanel.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.gridPanel.Controls.Add(this.cbxRegular);
			this.gridPanel.Controls.Add(this.btnSearch);
			this.gridPanel.Controls.Add(this.cbxCase);
			this.gridPanel.Controls.Add(this.exportBtn);
			this.gridPanel.Controls.Add(this.grid);
			this.gridPanel.Location = new System.Drawing.Point(8, 136);
			this.gridPanel.Name = "gridPanel";
			this.gridPanel.Size = new System.Drawing.Size(576, 376);
			this.gridPanel.TabIndex = 2;
			// 
			// cbxRegular
			// 
			this.cbxRegular.Location = new System.Drawing.Point(168, 8);
			this.cbxRegular.Name = "cbxRegular";
			this.cbxRegular.Size = new System.Drawing.Size(128, 24);
			this.cbxRegular.TabIndex = 4;
			this.cbxRegular.Text = "Regular";
			// 
			// btnSearch
			// 
			this.btnSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSearch.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.btnSearch.Location = new System.Drawing.Point(336, 8);
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.Size = new System.Drawing.Size(120, 23);
			this.btnSearch.TabIndex = 1;
			this.btnSearch.Text = "Search";
			this.btnSearch.UseVisualStyleBackColor = false;
			this.btnSearch.Click += new System.EventHandler(this.OnSearch);
			// 
			// cbxCase
			// 
			this.cbxCase.BackColor = System.Drawing.Color.Gainsboro;
			this.cbxCase.Location = new System.Drawing.Point(8, 8);
			this.cbxCase.Name = "cbxCase";
			this.cbxCase.Size = new System.Drawing.Size(152, 24);
			this.cbxCase.TabIndex = 0;
			this.cbxCase.Text = "Ignore Case";
			this.cbxCase.UseVisualStyleBackColor = false;
			// 
			// exportBtn
			// 
			this.exportBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.exportBtn.BackColor = System.Drawing.Color.Gainsboro;
			this.exportBtn.Enabled = false;
			this.exportBtn.Location = new System.Drawing.Point(464, 8);
			this.exportBtn.Name = "exportBtn";
			this.exportBtn.Size = new System.Drawing.Size(104, 24);
			this.exportBtn.TabIndex = 2;
			this.exportBtn.Text = "Export...";
			this.exportBtn.UseVisualStyleBackColor = false;
			this.exportBtn.Click += new System.EventHandler(this.exportBtn_Click);
			// 
			// grid
			// 
			this.grid.AllowColResize = true;
			this.grid.AllowDrag = false;
			this.grid.AllowRowResize = true;
			this.grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.grid.BackColor = System.Drawing.SystemColors.Window;
			this.grid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.grid.ClipCells = true;
			this.grid.ColCount = 0;
			this.grid.ColHeadersRowCount = 0;
			this.grid.ColHeaderType = BellaTra.GridHeaderType.Flat;
			this.grid.ColHighlighting = BellaTra.GridHighlighting.None;
			this.grid.ColHighlightingColor = System.Drawing.Color.PowderBlue;
			this.grid.ColSelectionType = BellaTra.GridSelectionType.None;
			this.grid.DataColumnsCount = 0;
			this.grid.DataRowsCount = 0;
			this.grid.DataSet = null;
			this.grid.DefColWidth = 60;
			this.grid.DefRowHeight = 20;
			this.grid.DrawGridFirst = false;
			this.grid.FocusCellColor = System.Drawing.Color.DarkGray;
			this.grid.FocusCellSelColor = System.Drawing.Color.WhiteSmoke;
			this.grid.FocusInFrozenCols = false;
			this.grid.FocusInFrozenRows = false;
			this.grid.Font = new System.Drawing.Font("Arial", 8F);
			this.grid.FrozenColsCount = 0;
			this.grid.FrozenRowsCount = 0;
			this.grid.GridInColHeader = true;
			this.grid.GridInRowHeader = true;
			this.grid.HorGrid = true;
			this.grid.HorGridColor = System.Drawing.Color.FromArgb(((System.Byte)(178)), ((System.Byte)(178)), ((System.Byte)(178)));
			this.grid.HorGridFrame = false;
			this.grid.HorGridFramePenWidth = 2;
			this.grid.HorGridStyle = BellaTra.GridLinesStyle.Dotted;
			this.grid.HorScrollMode = BellaTra.GridScrollMode.Smart;
			this.grid.HorScrollStep = 4;
			this.grid.Location = new System.Drawing.Point(8, 40);
			this.grid.Name = "grid";
			this.grid.RowCount = 0;
			this.grid.RowHeadersColCount = 0;
			this.grid.RowHeaderType = BellaTra.GridHeaderType.Flat;
			this.grid.RowHighlighting = BellaTra.GridHighlighting.None;
			this.grid.RowHighlightingColor = System.Drawing.Color.PowderBlue;
			this.grid.RowSelectionType = BellaTra.GridSelectionType.Multi;
			this.grid.SelBgColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(187)), ((System.Byte)(4)));
			this.grid.SelForeColor = System.Drawing.Color.Black;
			this.grid.ShowReferences = false;
			this.grid.Size = new System.Drawing.Size(560, 328);
			this.grid.TabIndex = 3;
			this.grid.TextColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(51)), ((System.Byte)(51)));
			this.grid.VertGrid = true;
			this.grid.VertGridColor = System.Drawing.Color.FromArgb(((System.Byte)(178)), ((System.Byte)(178)), ((System.Byte)(178)));
			this.grid.VertGridFrame = false;
			this.grid.VertGridFramePenWidth = 2;
			this.grid.VertGridStyle = BellaTra.GridLinesStyle.Dotted;
			this.grid.VertScrollMode = BellaTra.GridScrollMode.Element;
			this.grid.VertScrollStep = 1;
			// 
			// propPanel
			// 
			this.propPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.propPanel.Location = new System.Drawing.Point(8, 88);
			this.propPanel.Name = "propPanel";
			this.propPanel.Size = new System.Drawing.Size(568, 40);
			this.propPanel.TabIndex = 1;
			// 
			// queryDescr
			// 
			this.queryDescr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.queryDescr.BackColor = System.Drawing.Color.Gainsboro;
			this.queryDescr.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.queryDescr.Location = new System.Drawing.Point(8, 32);
			this.queryDescr.Multiline = true;
			this.queryDescr.Name = "queryDescr";
			this.queryDescr.ReadOnly = true;
			this.queryDescr.Size = new System.Drawing.Size(568, 48);
			this.queryDescr.TabIndex = 0;
			this.queryDescr.TabStop = false;
			// 
			// queryLabel
			// 
			this.queryLabel.Location = new System.Drawing.Point(8, 8);
			this.queryLabel.Name = "queryLabel";
			this.queryLabel.Size = new System.Drawing.Size(100, 23);
			this.queryLabel.TabIndex = 0;
			this.queryLabel.Text = "Query Description:";
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.Gainsboro;
			this.panel2.Controls.Add(this.CancelBtn);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(0, 526);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(592, 40);
			this.panel2.TabIndex = 1;
			// 
			// CancelBtn
			// 
			this.CancelBtn.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.CancelBtn.BackColor = System.Drawing.Color.Gainsboro;
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.CancelBtn.Location = new System.Drawing.Point(508, 8);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.Size = new System.Drawing.Size(75, 23);
			this.CancelBtn.TabIndex = 1;
			this.CancelBtn.Text = "Close";
			this.CancelBtn.UseVisualStyleBackColor = false;
			// 
			// AlfaReportExecuteDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Gainsboro;
			this.ClientSize = new System.Drawing.Size(592, 566);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.workPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(600, 550);
			this.Name = "AlfaReportExecuteDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Briritor SQL Job Executor";
			this.workPanel.ResumeLayout(false);
			this.workPanel.PerformLayout();
			this.gridPanel.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Returns the grid's current selection; the grid allows multi-row selection.
		/// </summary>
		public AlfaRefArray Selection
		{
			get
			{
				return grid.Selection;
			}
		}

		public void Init(AlfaModelSource aModelSource, AlfaReport aReport, NameValueCollection paramValues)
		{
			ms = aModelSource;
			report = aReport;
			query = aReport.CreateQuery(aModelSource);
			exportBtn.Enabled = false;
			// Shows the report description in the read-only box above the parameter panel.
			queryDescr.Text = Tr.TranslateMM(report.Description);
			Text = "Briritor Query Executor: " + report.Name;

			//check query variables
			queryParams = query.GetParameters();

			//create a panel with label for each param
			SuspendLayout();
			// Each label takes its size from the static query label, and each row starts at the
			// left edge of the description box.
			int labWidth = queryLabel.Width;
			int labHeight = queryLabel.Height;
			int X = queryDescr.Left;
			int Y = 0;

			propPanel.SuspendLayout();
			propPanel.Controls.Clear();
			propPanel.ResumeLayout(false);
			int tabIndex = 0;
			Control firstTextBox = null;

			AlfaStrArray queryParamsArr = queryParams.GetParamNames();

			propPanel.SuspendLayout();
			for (int i = 0; i < queryParamsArr.Count; i++)
			{
				Label lab = new Label();
				string name = queryParamsArr[i];
				// Drops the first character, so a parameter ":city" gets the label text and text
				// box name "city".
				if (name.Length > 1)
					name = name.Substring(1);
				lab.Name = "paramLab" + i;
				lab.Text = name;
				lab.Bounds = new Rectangle(X, Y, labWidth, labHeight);
				lab.AutoSize = true;
				// Rows stack downward: each label's height moves Y to where its text box goes, and
				// the text box's bottom becomes the next label's top.
				Y += lab.Height;

				TextBox tbox = new TextBox();
				tbox.Name = name;
				tbox.Left = X;
				tbox.Top = Y;
				tbox.Width = 300;
				tbox.TabIndex = tabIndex++;

				Y = tbox.Top + tbox.Height;
				if (firstTextBox == null)
					firstTextBox = tbox;

				propPanel.Controls.Add(lab);
				propPanel.Controls.Add(tbox);
			} //for

			// Fits the panel to its rows plus a 10-pixel margin, then moves the grid panel
			// directly below it.
			propPanel.Height = Y + 10;

			gridPanel.Top = propPanel.Bottom;
			// Top is added to the anchor so the repositioned grid panel stretches with the form in
			// both directions.
			gridPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));

			// With no parameters the panel is hidden, but the grid panel still starts at its
			// bottom edge.
			if (queryParams.Count==0)
				propPanel.Visible = false;
			
			propPanel.ResumeLayout(false);
			ResumeLayout(false);
			if (firstTextBox != null)
			{
				firstTextBox.Focus();
				ActiveControl = firstTextBox;
			}
		}

		private void OnSearch(object sender, EventArgs e)
		{
			try
			{
				NameValueCollection paramValues = new NameValueCollection();
				AlfaStrArray queryParamsArr = queryParams.GetParamNames();

				for (int i = 0; i < queryParamsArr.Count; i++)
					for (int j = 0; j < propPanel.Controls.Count; j++)
					{
						Control c = propPanel.Controls[j];
						// Adds the ':' back so that text box "city" matches parameter ":city";
						// labels and any non-matching names are skipped.
						if (":" + c.Name != queryParamsArr[i])
							continue;
						string sVal = c.Text;
						paramValues.Add(queryParamsArr[i], sVal);
					}
				// The checkbox means "ignore case", so its value is inverted before being passed
				// as match-case.
				query.SearchRoot.SetMatchCase(!cbxCase.Checked);
				query.SetParameters(paramValues, true);
				dataSet = ms.GetDataSet(query);
				grid.DataSet = dataSet;
				int count = dataSet.Count;
				// Export is enabled only when the search returned at least one object.
				exportBtn.Enabled = (count > 0);
				if (count == 0)
				{
					AlfaGui.ShowInfo(Tr.Translate("No objects have been found."));
				}
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}

		/// <summary>
		/// Hands the file name and the current data set to AlfaExcelExport; an empty or missing
		/// data set only shows a message.
		/// </summary>
		private void ExportToExcel(string filename, bool bShowApp)
		{
			try
			{
				if ((dataSet == null) || (dataSet.Rows.Count == 0))
				{
					AlfaGui.ShowInfo(Tr.Translate("The table is empty."));
					return;
				}

				AlfaExcelExport exp = new AlfaExcelExport();
				exp.Export(filename, dataSet, bShowApp);

			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}
		
		private void exportBtn_Click(object sender, EventArgs e)
		{
			if ((dataSet == null) || (dataSet.Rows.Count == 0))
			{
				AlfaGui.ShowInfo(Tr.Translate("The table is empty."));
				return;
			}

			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" +
				Tr.Translate("Excel files from version 2007")+ " (*.xlsx)|*.xlsx";
			
			// A file that already exists is accepted without a confirmation prompt.
			dlg.OverwritePrompt = false;
			DialogResult res = dlg.ShowDialog();
			dlg.Dispose();
			if (res != DialogResult.OK)
				return;
			string filename = dlg.FileName;

			//get extension
			FileInfo fi = new FileInfo(filename);
			// The extension is upper-cased so that ".xls" and ".XLS" reach the same case; any
			// extension other than .HTML or .XLS writes nothing.
			string ext = fi.Extension.ToUpperInvariant();
			try
			{
				switch (ext)
				{
					case ".HTML":
						PORenderSettings htmlSettings = new PORenderSettings();
						// Both writers take the runtime model source, not the ms field.
						AlfaDataSetHtmlWriter htmlWriter = new AlfaDataSetHtmlWriter(AlfaRunTimeEnv.ModelSource, htmlSettings);
						htmlWriter.WriteHtml(filename, dataSet, null);
						break;
					case ".XLS":
						PORenderSettings excelSettings = new PORenderSettings();
						AlfaDataSetExcelWriter excelWriter = new AlfaDataSetExcelWriter(AlfaRunTimeEnv.ModelSource, excelSettings);
						excelWriter.WriteXls(filename, dataSet, null);
						break;
					default:
						break;
				} //switch
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		} //export


		private void OnBeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
		{
		}

		private void OnEndPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
		{
		}


	} // class
}
