/*
 * Modal dialog that shows a caller-supplied data set in a grid and returns the indices of the rows
 * the user selected. The caller must set DataSet and MultiSelect before showing it, because OnLoad
 * reads both when it builds the grid. After the dialog closes, Selection holds the selected row
 * indices in ascending order if OK was pressed, and is empty otherwise.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;

namespace BellaTra
{
	/// <summary>
	/// Summary description for DataSetSelectorDlg.
	/// </summary>
	public class DataSetSelectorDlg : AlfaResizeableForm
	{
		private AlfaModelSource ms;
		private AlfaGrid grid;
		private AlfaDataSet ds;
		private bool bMultiSelect;
		/// <summary>
		/// Owned by the dialog and refilled each time it closes, so callers should copy it if they
		/// need it later.
		/// </summary>
		private AlfaIntArray selection = new AlfaIntArray();

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel btnPanel;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Panel dsPanel;

		public DataSetSelectorDlg()
		{
			InitializeComponent();
		}

		/// <summary>
		/// This constructor translates captions and sets the scheme colour; the parameterless one
		/// does neither and leaves ms unset.
		/// </summary>
		public DataSetSelectorDlg(AlfaModelSource aMS)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			TranslateControls();

			ms = aMS;
			this.BackColor = AlfaGuiScheme.CurrentScheme.EditorBackColor;
		}

		private void TranslateControls()
		{
			Text = Tr.Translate("Select Object(s)");
			btnOk.Text = Tr.Translate("OK");
			btnCancel.Text = Tr.Translate("Cancel");
		}

		public AlfaDataSet DataSet
		{
			set { ds = value; }
			get { return ds; }
		}

		public bool MultiSelect
		{
			set { bMultiSelect = value; }
			get { return bMultiSelect; }
		}

		public AlfaIntArray Selection
		{
			get { return selection; }
		}

		private void OnLoad(object sender, EventArgs e)
		{
			grid = new AlfaGrid();
			grid.Dock = DockStyle.Fill;
			dsPanel.Controls.Add(grid);
			// MultiSelect is applied only here, so changing it after the form has loaded has no
			// effect.
			grid.MutiSelect = bMultiSelect;
			if(ds != null)
				grid.SetDataSet(ds);
			grid.DoResize();
		}

		private void OnClosing(object sender, FormClosingEventArgs e)
		{
			// Cleared first so that a cancel, or a second showing of the dialog, never returns
			// indices left from an earlier close.
			this.selection.Clear();
			if(DialogResult == DialogResult.OK && grid.DataSet != null)
			{
				int i;
				AlfaDataSetRow r;
				for (i = 0; i < grid.DataSet.Count; i++)
				{
					r = grid.DataSet[i];
					if(r.IsSelected)
						selection.Add(i);
				}
			}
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
			ComponentResourceManager res = new ComponentResourceManager(typeof(DataSetSelectorDlg));
			this.btnPanel = new System.Windows.Forms.Panel();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.dsPanel = new System.Windows.Forms.Panel();
			this.btnPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnPanel
			// 
			this.btnPanel.Controls.Add(this.btnCancel);
			this.btnPanel.Controls.Add(this.btnOk);
			this.btnPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.btnPanel.Location = new System.Drawing.Point(0, 407);
			this.btnPanel.Name = "btnPanel";
			this.btnPanel.Size = new System.Drawing.Size(747, 47);
			this.btnPanel.TabIndex = 0;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Location = new System.Drawing.Point(660, 12);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOk.Location = new System.Drawing.Point(576, 12);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 0;
			this.btnOk.Text = "OK";
			this.btnOk.UseVisualStyleBackColor = true;
			// 
			// dsPanel
			// 
			this.dsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dsPanel.Location = new System.Drawing.Point(0, 0);
			this.dsPanel.Name = "dsPanel";
			this.dsPanel.Padding = new System.Windows.Forms.Padding(10);
			this.dsPanel.Size = new System.Drawing.Size(747, 407);
			this.dsPanel.TabIndex = 2;
			// 
			// DataSetSelectorDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(747, 454);
			this.Controls.Add(this.dsPanel);
			this.Controls.Add(this.btnPanel);
			this.Icon = ((System.Drawing.Icon)(res.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(400, 200);
			this.Name = "DataSetSelectorDlg";
			this.Text = "Select Object";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
			this.Load += new System.EventHandler(this.OnLoad);
			this.btnPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
