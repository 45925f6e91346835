using System;
using System.Collections.Generic;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using AlfaCore.ReferenceData;
using BellaTra;

namespace AlfaDesign
{
	/// <summary>
	/// Lets users pick the reference data an update file carries: one list per reference data type
	/// (ReferenceDataCollection, chosen in the type box), a "Save" tick per object, buttons to tick
	/// or untick the shown list and to tick what the ticked objects depend on, as the web update
	/// dialog (MMUpdateDlg_EditorHandler) offers. ApplySelection puts the ticked objects into the
	/// reference data manager, which then holds exactly them.
	/// </summary>
	public class ReferenceDataControl : UserControl
	{
		ReferenceDataCollection refDataCollection;
		AlfaGrid grid;

		private ToolStrip toolStrip1;
		private ToolStripComboBox cmbRefDataType;
		private ToolStripButton btnCheck;
		private ToolStripButton btnUncheck;
		private ToolStripButton btnCheckDepended;

		public ReferenceDataControl(AlfaModelSource aMS, ReferenceDataManager aManager)
		{
			InitializeComponent();

			refDataCollection = new ReferenceDataCollection(aManager);

			grid = new AlfaGrid();
			grid.Dock = DockStyle.Fill;
			Controls.Add(grid);
			grid.BringToFront();

			List<NamedTObject<ReferenceDataCollection.Types>> types = ReferenceDataCollection.GetItemsForSelector();
			for (int i = 0; i < types.Count; i++)
				cmbRefDataType.Items.Add(types[i]);
			if (types.Count > 0)
				cmbRefDataType.SelectedIndex = 0;

			FormsTr.TranslateControl(this);
		}

		/// <summary>Hands the ticked objects of all types on to the reference data manager.</summary>
		public void ApplySelection()
		{
			refDataCollection.ApplySelection();
		}

		private void ShowCurrent()
		{
			grid.SetDataSet(refDataCollection.CurrentDataSet);
		}

		private void OnTypeChanged(object sender, EventArgs e)
		{
			NamedTObject<ReferenceDataCollection.Types> item = cmbRefDataType.SelectedItem as NamedTObject<ReferenceDataCollection.Types>;
			if (item == null)
				return;
			// The ticks of each type stay in the collection while another type is shown.
			refDataCollection.Current = item.Object;
			ShowCurrent();
		}

		private void OnCheck(object sender, EventArgs e)
		{
			refDataCollection.SetCheckedRows(true);
			ShowCurrent();
		}

		private void OnUncheck(object sender, EventArgs e)
		{
			refDataCollection.SetCheckedRows(false);
			ShowCurrent();
		}

		private void OnCheckDepended(object sender, EventArgs e)
		{
			try
			{
				refDataCollection.CheckDepended();
				ShowCurrent();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		private void InitializeComponent()
		{
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.cmbRefDataType = new System.Windows.Forms.ToolStripComboBox();
			this.btnCheck = new System.Windows.Forms.ToolStripButton();
			this.btnUncheck = new System.Windows.Forms.ToolStripButton();
			this.btnCheckDepended = new System.Windows.Forms.ToolStripButton();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmbRefDataType,
            this.btnCheck,
            this.btnUncheck,
            this.btnCheckDepended});
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.TabIndex = 0;
			// 
			// cmbRefDataType
			// 
			this.cmbRefDataType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbRefDataType.Name = "cmbRefDataType";
			this.cmbRefDataType.Size = new System.Drawing.Size(200, 25);
			this.cmbRefDataType.SelectedIndexChanged += new System.EventHandler(this.OnTypeChanged);
			// 
			// btnCheck
			// 
			this.btnCheck.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnCheck.Name = "btnCheck";
			this.btnCheck.Text = "Check All";
			this.btnCheck.Click += new System.EventHandler(this.OnCheck);
			// 
			// btnUncheck
			// 
			this.btnUncheck.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnUncheck.Name = "btnUncheck";
			this.btnUncheck.Text = "Uncheck All";
			this.btnUncheck.Click += new System.EventHandler(this.OnUncheck);
			// 
			// btnCheckDepended
			// 
			this.btnCheckDepended.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnCheckDepended.Name = "btnCheckDepended";
			this.btnCheckDepended.Text = "Check Dependent Objects";
			this.btnCheckDepended.Click += new System.EventHandler(this.OnCheckDepended);
			// 
			// ReferenceDataControl
			// 
			this.Controls.Add(this.toolStrip1);
			this.Name = "ReferenceDataControl";
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
