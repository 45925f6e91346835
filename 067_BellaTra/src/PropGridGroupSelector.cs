/*
 * A modal dialog that lists the model's property groups in a grid, by name and caption, and lets
 * the user pick one row. The grid can be filtered by a search text and can leave out groups named
 * in a hide list. The grid is filled when the form is built and again on each search. When the
 * form closes, the picked groups are put into SelectedGrps, and their names are written to the
 * editor's EditValue.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Text.RegularExpressions;

namespace BellaTra
{
	using QuanoLix;
	using AlfaCore;
	using PrideRen;
	using AlfaWin;

	public class PropGridGroupSelector : AlfaResizeableForm, AlfaIDEditor
	{
		private AlfaModelSource ms;
		private IWindowsFormsEditorService edSvc;
		private AlfaObjDescriptor descriptor;
		private AlfaObjPropDescriptor property;
		private object editValue;
		/// <summary>
		/// Stays empty until the form closes. It is rebuilt on every close.
		/// </summary>
		private AlfaPropertyGroupArray selection = new AlfaPropertyGroupArray();
		private AlfaViewEntryArray hiddenEntries = new AlfaViewEntryArray();

		private System.ComponentModel.IContainer components;
		private AlfaGrid alfaPropGrpGrid;
		private System.Windows.Forms.TextBox txtSearchStr;
		private AlfaButtonControl btnSearch;
		private AlfaButtonControl btnCancel;
		private AlfaButtonControl btnOk;

		public PropGridGroupSelector(AlfaModelSource aMS)
		{
			ms = aMS;
			InitializeComponent();

			// Set again after InitializeComponent so the dialog always returns at most one group.
			alfaPropGrpGrid.MutiSelect = false;
			PopulateGrid();
		}

		public PropGridGroupSelector(AlfaModelSource aMS, AlfaViewEntryArray doNotShow)
		{
			ms = aMS;
			InitializeComponent();
			// Must be assigned before PopulateGrid, which reads it to skip hidden groups.
			hiddenEntries = doNotShow;

			alfaPropGrpGrid.MutiSelect = false;
			PopulateGrid();
		}

		public AlfaModelSource ModelSource
		{
			get { return ms; }
		}

		IWindowsFormsEditorService AlfaIDEditor.Service
		{
			get { return edSvc; }
			set { edSvc = value; }
		}

		AlfaObjDescriptor AlfaIDEditor.Descriptor
		{
			get { return descriptor; }
			set { descriptor = value; }
		}

		AlfaObjPropDescriptor AlfaIDEditor.Property
		{
			get { return property; }
			set { property = value; }
		}

		object AlfaIDEditor.EditValue
		{
			get { return editValue; }
			set { editValue = value; }
		}

		public AlfaPropertyGroupArray SelectedGrps
		{
			get { return selection; }
		}

		/// <summary>
		/// Always false. Assignments are ignored.
		/// </summary>
		bool AlfaIDEditor.ReadOnly
		{
			get { return false; }
			set {  }
		}

		/// <summary>
		/// Static, so the last search text is shared by every instance and pre-fills the search box
		/// the next time the dialog opens.
		/// </summary>
		private static string lastSearch = "";
		private void PopulateGrid()
		{
			AlfaDataSet ds = new AlfaDataSet("", "");
			ds.AddColumn("NAME", AlfaValueType.String, true);
			ds.AddColumn("CAPTION", AlfaValueType.String, true);
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("NAME"));
			ds.Info.CreateColInfo(Tr.Translate("Caption"), ds.GetColIndex("CAPTION"));

			txtSearchStr.Text = lastSearch;
			// A blank pattern leaves regex null, and then no group is filtered out by text.
			string strExp = Utils.ConvertToRegExPattern(lastSearch, false);
			Regex regex = null;

			if (!string.IsNullOrWhiteSpace(strExp))
			{
				regex = new Regex(strExp, RegexOptions.IgnoreCase);
			}

			ms.ClassModelManager.PropertyGroups.ForEach(item => {
				if (regex != null)
				{
					// A group stays in the list if either its name or its caption matches,
					// ignoring case.
					if (!regex.IsMatch(item.Name) &&
						!regex.IsMatch(item.Caption))
					{
						return;
					}
				}

				// Only hidden entries of type Group exclude a group. An entry with the same name
				// but another type does not.
				if (hiddenEntries.Find(e => e.Name == item.Name && e.Type == AlfaViewEntry.Types.Group) != null)
				{
					return;
				}

				AlfaDataSetRow newDSRow = ds.AddEmptyRow();

				newDSRow.Values[ds.GetColIndex("NAME")].Set(item.Name);
				newDSRow.Values[ds.GetColIndex("CAPTION")].Set(item.Caption);

				// The row keeps the group object so OnClosing can read it back from the selected
				// rows.
				newDSRow.Tag = item;
			});

			ds.SortByColumn("NAME");
			alfaPropGrpGrid.SetDataSet(ds);

			AlfaResizeableForm.ForceResize(this);
		}

		private void btnSearch_Click(object sender, EventArgs e)
		{
			try
			{
				// Stored before PopulateGrid because PopulateGrid reads lastSearch and writes it
				// back into the text box. Errors, such as a pattern that fails to build, are shown
				// to the user.
				lastSearch = txtSearchStr.Text;
				PopulateGrid();
			}
			catch (Exception anExcep)
			{
				AlfaGui.ShowError(this, anExcep);
			}
		}

		private void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			selection = new AlfaPropertyGroupArray();

			// On Cancel the selection stays empty, so EditValue becomes an empty name list.
			if (DialogResult != DialogResult.Cancel)
			{
				for (int i = 0; i < alfaPropGrpGrid.DataSet.Count; i++)
				{
					if (alfaPropGrpGrid.DataSet[i].IsSelected)
					{
						selection.Add((AlfaPropertyGroup)alfaPropGrpGrid.DataSet[i].Tag);
					}
				}
			}

			AlfaStrArray anSelPropGrps = new AlfaStrArray();
			if (selection.Count > 0)
			{
				selection.ForEach(item =>
				{
					anSelPropGrps.Add(item.Name);
				});
			}
			editValue = anSelPropGrps;
		}

		#region Component Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Wires the Search click and FormClosing handlers. The OK button closes the form with an
		/// OK result, and Esc maps to Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			this.alfaPropGrpGrid = new AlfaGrid();
			this.txtSearchStr = new System.Windows.Forms.TextBox();
			this.btnSearch = new AlfaButtonControl();
			this.btnCancel = new AlfaButtonControl();
			this.btnOk = new AlfaButtonControl();
			this.SuspendLayout();
			// 
			// torlafenPropGrpGrid
			// 
			this.alfaPropGrpGrid.AllowCellSelection = false;
			this.alfaPropGrpGrid.AllowDrag = false;
			this.alfaPropGrpGrid.AllowHeaderSelection = false;
			this.alfaPropGrpGrid.AllowReoder = false;
			this.alfaPropGrpGrid.AllowResize = true;
			this.alfaPropGrpGrid.AllowSort = false;
			this.alfaPropGrpGrid.BackColor = System.Drawing.Color.White;
			this.alfaPropGrpGrid.DataSet = null;
			this.alfaPropGrpGrid.DefColWidth = 100;
			this.alfaPropGrpGrid.DefRowHeight = 18;
			this.alfaPropGrpGrid.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.alfaPropGrpGrid.GridSelMode = GridSelectionMode.Horizontal;
			this.alfaPropGrpGrid.GridStyle = DataSetGridStyle.Light;
			this.alfaPropGrpGrid.Init = true;
			this.alfaPropGrpGrid.LastSelectedRow = -1;
			this.alfaPropGrpGrid.Location = new System.Drawing.Point(-2, 84);
			this.alfaPropGrpGrid.MaxRowsShow = -1;
			this.alfaPropGrpGrid.MutiSelect = false;
			this.alfaPropGrpGrid.Name = "torlafenPropGrpGrid";
			this.alfaPropGrpGrid.Size = new System.Drawing.Size(614, 286);
			this.alfaPropGrpGrid.TabIndex = 0;
			// 
			// txtSearchStr
			// 
			this.txtSearchStr.Location = new System.Drawing.Point(25, 44);
			this.txtSearchStr.Name = "txtSearchStr";
			this.txtSearchStr.Size = new System.Drawing.Size(253, 23);
			this.txtSearchStr.TabIndex = 1;
			// 
			// btnSearch
			// 
			this.btnSearch.Active = false;
			this.btnSearch.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
			this.btnSearch.DrawPictureFrame = true;
			this.btnSearch.DropDownList = null;
			this.btnSearch.FlatAppearance.BorderSize = 0;
			this.btnSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnSearch.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
			this.btnSearch.Location = new System.Drawing.Point(298, 45);
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.Picture = null;
			this.btnSearch.PopupAlignment = DockStyle.Right;
			this.btnSearch.PushButton = false;
			this.btnSearch.Size = new System.Drawing.Size(99, 23);
			this.btnSearch.StringAlignment = System.Drawing.StringAlignment.Center;
			this.btnSearch.TabIndex = 2;
			this.btnSearch.Text = "Search";
			this.btnSearch.Type = AlfaButtonControlType.Simple;
			this.btnSearch.UserData = null;
			this.btnSearch.UseVisualStyleBackColor = false;
			this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Active = false;
			this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
			this.btnCancel.DrawPictureFrame = true;
			this.btnCancel.DropDownList = null;
			this.btnCancel.FlatAppearance.BorderSize = 0;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
			this.btnCancel.Location = new System.Drawing.Point(500, 395);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Picture = null;
			this.btnCancel.PopupAlignment = DockStyle.Right;
			this.btnCancel.PushButton = false;
			this.btnCancel.Size = new System.Drawing.Size(99, 23);
			this.btnCancel.StringAlignment = System.Drawing.StringAlignment.Center;
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Type = AlfaButtonControlType.Simple;
			this.btnCancel.UserData = null;
			this.btnCancel.UseVisualStyleBackColor = false;
			// 
			// btnOk
			// 
			this.btnOk.Active = false;
			this.btnOk.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.DrawPictureFrame = true;
			this.btnOk.DropDownList = null;
			this.btnOk.FlatAppearance.BorderSize = 0;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOk.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
			this.btnOk.Location = new System.Drawing.Point(383, 395);
			this.btnOk.Name = "btnOk";
			this.btnOk.Picture = null;
			this.btnOk.PopupAlignment = DockStyle.Right;
			this.btnOk.PushButton = false;
			this.btnOk.Size = new System.Drawing.Size(99, 23);
			this.btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
			this.btnOk.TabIndex = 4;
			this.btnOk.Text = "OK";
			this.btnOk.Type = AlfaButtonControlType.Simple;
			this.btnOk.UserData = null;
			this.btnOk.UseVisualStyleBackColor = false;
			// 
			// PropGridGroupSelector
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(611, 430);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnSearch);
			this.Controls.Add(this.txtSearchStr);
			this.Controls.Add(this.alfaPropGrpGrid);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "PropGridGroupSelector";
			this.Text = "Property Group Selector";
			this.FormClosing += OnClosing;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

	}
}
