/*
 * Lets a user type SQL in the upper box and run it against an AlfaModelSource, with the result set
 * shown in a grid below. ExecuteSql runs only statements that NativeSqlParser classes as SELECT.
 * Other statements and any errors are reported through AlfaGui.ShowError, and an error also clears
 * the grid. A right click on a grid holding data opens a menu whose single entry exports the data
 * set to an Excel or HTML file, chosen by extension.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using BellaTra;
using PrideRen;

namespace ADIF_Debugger
{
	public class ADIF_SqlWindow : System.Windows.Forms.UserControl
	{
		private AlfaGrid grid;
		private AlfaContextMenu currentContextMenu;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private SplitContainer splitContainer1;
		private TextBox edtQuery;
		private Panel bottomPanel;
    
		public ADIF_SqlWindow()
		{
			InitializeComponent();
			// Must run after InitializeComponent, since the grid is added to bottomPanel.
			CreateComponents();
		}

		private void CreateComponents()
		{
			grid = new AlfaGrid();
			grid.Dock = DockStyle.Fill;
			bottomPanel.Controls.Add(grid);
			grid.MouseDown += new MouseEventHandler(OnGridMouseDown);
		}
		
		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);
		}

		public string Query 
		{ 
			get { return edtQuery.Text; }
			set { edtQuery.Text = value; }
		}

		/// <summary>
		/// Sets the wait cursor and restores the default cursor on every exit: empty query,
		/// success, rejected statement and exception. A blank or whitespace-only query does nothing
		/// and leaves the grid as it was.
		/// </summary>
		public void ExecuteSql(AlfaModelSource ms)
		{
			this.Cursor = Cursors.WaitCursor;
			try
			{
				string sql = Query.Trim();
				if( string.IsNullOrEmpty(sql) )
				{
					this.Cursor = Cursors.Default;
					return;
				}
				if( NativeSqlParser.IsSelectStatement(sql, ms, null) )
				{
					AlfaDataSet ds = ms.GetDataSetSql(sql);
					// Default info has to exist on the data set before ShowRowNumbers can be set
					// on it.
					ds.CreateDefaultInfo();
					ds.Info.ShowRowNumbers = true;
					grid.SetDataSet( ds );
					AlfaResizeableForm.ForceResize(this);
				}
				else
					AlfaGui.ShowError( Tr.Translate( "Only SELECT statements are allowed." ));
				this.Cursor = Cursors.Default;
			}
			catch(Exception ex)
			{
				this.Cursor = Cursors.Default;
				AlfaGui.ShowError(ex.Message);
				grid.SetDataSet(null);
			}
		}

		//######################################################################
		// Context Menu
		//######################################################################
		private void OnGridMouseDown(object sender, MouseEventArgs e) 
		{
			// The menu appears only for a right click on a grid with a non-empty data set. A new
			// menu is built each time and kept in currentContextMenu.
			if( e.Button != MouseButtons.Right )
				return;
			
			if( AlfaDataSet.IsNullOrEmpty(grid.DataSet) )
				return;

			currentContextMenu = new AlfaContextMenu();
			currentContextMenu.Add("Export Data Set...", new ActionHandler( CmExportDataSet ));
			Point pt = new Point( e.X, e.Y );
			currentContextMenu.Show(grid, pt);
		}


		/// <summary>
		/// Reads grid.DataSet again, so the export uses whatever the grid holds when the entry is
		/// chosen.
		/// </summary>
		private void CmExportDataSet(AlfaUniEntry anEntry)
		{
			AlfaDataSet ds = grid.DataSet;
			if( AlfaDataSet.IsNullOrEmpty(ds) )
				return;

			SaveFileDialog ofd = new SaveFileDialog();	
			ofd.Filter = "Excel File (*.xls)|*.xls|Excel File (*.xlsx)|*.xlsx|Html File (*.htm)|*.htm";
			ofd.RestoreDirectory = true;
			ofd.OverwritePrompt = true;
			DialogResult dr = ofd.ShowDialog();
			ofd.Dispose();
			if (dr != DialogResult.OK) 
				return;
			string sFileName = ofd.FileName;
			FileInfo fInfo = new FileInfo(sFileName);
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				// Upper-casing makes the match ignore case, so ".xls" and ".XLS" reach the same
				// branch. An extension that matches no case writes nothing and shows no error.
				string ext = fInfo.Extension.ToUpperInvariant();
				switch (ext)
				{
					case ".XLS":
						// Only the .xls path calls CheckDataSet before writing. Any exception it
						// throws is shown through ShowError, the same as a write failure.
						AlfaDataSetExcelWriter.CheckDataSet(ds);
						PORenderSettings settings = new PORenderSettings();
						AlfaDataSetExcelWriter aw = new AlfaDataSetExcelWriter (null, settings);
						aw.Caption = "Data Set";
						aw.WriteXls(sFileName, ds, null);
						break;
					// The .xlsx path also writes through WriteXls, passing the chosen file name.
					case ".XLSX":
						PORenderSettings settingsx = new PORenderSettings();
						AlfaDataSetExcelWriter awx = new AlfaDataSetExcelWriter (null, settingsx);
						awx.Caption = "Data Set";
						awx.WriteXls(sFileName, ds, null);
						break;
					case ".HTM":
					case ".HTML":
						PORenderSettings settingsh = new PORenderSettings();
						AlfaDataSetHtmlWriter hw = new AlfaDataSetHtmlWriter(null, settingsh);
						hw.WriteHtml(sFileName, ds, null);
						break;
				}
				Cursor.Current = Cursors.Default;
			}
			catch( Exception ex )
			{
				Cursor.Current = Cursors.Default;
				AlfaGui.ShowError(this, ex);
			}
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.splitContainer1 = new SplitContainer();
			this.edtQuery = new TextBox();
			this.bottomPanel = new Panel();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = DockStyle.Fill;
			this.splitContainer1.Location = new Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = Orientation.Horizontal;
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.edtQuery);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.BackColor = Color.Transparent;
			this.splitContainer1.Panel2.Controls.Add(this.bottomPanel);
			this.splitContainer1.Size = new Size(1123, 783);
			this.splitContainer1.SplitterDistance = 183;
			this.splitContainer1.TabIndex = 0;
			// 
			// edtQuery
			// 
			this.edtQuery.Dock = DockStyle.Fill;
			this.edtQuery.Location = new Point(0, 0);
			this.edtQuery.Multiline = true;
			this.edtQuery.Name = "edtQuery";
			this.edtQuery.Size = new Size(1123, 183);
			this.edtQuery.TabIndex = 0;
			// 
			// bottomPanel
			// 
			this.bottomPanel.BackColor = Color.Silver;
			this.bottomPanel.Dock = DockStyle.Fill;
			this.bottomPanel.Location = new Point(0, 0);
			this.bottomPanel.Name = "bottomPanel";
			this.bottomPanel.Padding = new System.Windows.Forms.Padding(1);
			this.bottomPanel.Size = new Size(1123, 596);
			this.bottomPanel.TabIndex = 0;
			// 
			// ADIF_SqlWindow
			// 
			this.Controls.Add(this.splitContainer1);
			this.Name = "ADIF_SqlWindow";
			this.Size = new Size(1123, 783);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

	}
}
