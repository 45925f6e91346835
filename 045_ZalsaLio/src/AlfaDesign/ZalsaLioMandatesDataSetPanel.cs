/*
 * A mandate panel that works on the user manager's in-memory mandate list instead of querying the
 * table. It builds its data set by hand, one row per list entry with the mandate on the row's Tag,
 * so row order follows list order. Create, edit and delete change the list or the mandate objects
 * directly, set the expand manager's Changed flag, rebuild the grid and raise Changed. The dialogs
 * get the current mandate names from GetMandateNames.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using BellaTra;
using QuanoLix;
using AlfaCore;

namespace AlfaDesign {
	public class AlfaDesignMandatesDataSetPanel : AlfaMandatesDataSetPanel {

		public AlfaDesignMandatesDataSetPanel(AlfaModelSource ms , bool bShowActionBar)
			: base(ms, bShowActionBar) {
		}


		/// <summary>
		/// The create and edit handlers reselect rows by index, which relies on rows following the
		/// order of ms.UserManager.Mandates.
		/// </summary>
		protected override AlfaDataSet GetDataSet() {
			AlfaDataSet ds = new AlfaDataSet("", "");
			ds.ModelSource = ms;

			ds.AddColumn("NAME", AlfaValueType.String, false);
			ds.AddColumn("DESCRIPTION", AlfaValueType.String, false);

			// Show all mandates
			for (int i = 0; i < ms.UserManager.Mandates.Count; i++) {
				AlfaMandate mandate = ms.UserManager.Mandates[i];

				AlfaDataSetRow row = ds.AddEmptyRow();
				SetRowValues(ds, row, mandate);
			}

			CreateDataSetInfo(ds);
			return ds;
		}

		/// <summary>
		/// The Tag set here is what the edit and delete handlers read back to find the mandate.
		/// </summary>
		protected void SetRowValues(AlfaDataSet ds, AlfaDataSetRow aRow, AlfaMandate aMandate) {
			aRow.Tag = aMandate;
			ds.SetValue(aRow, "NAME", aMandate.Name);
			ds.SetValue(aRow, "DESCRIPTION", aMandate.Description);
		}

		protected override void OnCreateClick(object sender, EventArgs e) {
			// The check runs before any dialog is shown or mandate is created.
			ms.UserManager.CheckMandateCount();

			AlfaMandate mandate = new AlfaMandate();

			mandate.Name = ms.UserManager.GetMandateUniqueName("New Mandate");

			// Show create mandate dialog
			AlfaMandateDialog dlg = new AlfaMandateDialog(mandate, manager, ms);
			dlg.MandateNames = GetMandateNames();

			DialogResult result;
			result = dlg.ShowDialog(this);
			dlg.Dispose();

			if (result != DialogResult.OK)
			{
				return;
			}

			// The mandate is appended, so after the rebuild it is the last row, which Count - 1
			// selects.
			ms.UserManager.Mandates.Add(mandate);
			ms.ExpandManager.Changed = true;

			DataSet = GetDataSet();
			SelectRow(ms.UserManager.Mandates.Count - 1, true);
			OnChanged();
		}

		protected override void OnEditClick(object sender, EventArgs e) {
			int i = grid.DataSet.SelectedIndexes[0];
			AlfaDataSetRow row = ds[i];
			AlfaMandate mandate = (AlfaMandate)row.Tag;

			// Show mandate dialog
			AlfaMandateDialog dlg = new AlfaMandateDialog(mandate, manager, ms);
			dlg.MandateNames = GetMandateNames();
				
			DialogResult result;
			result = dlg.ShowDialog(this);
			dlg.Dispose();

			if (result != DialogResult.OK) {
				return;
			}

			// Both the mandate and the expand manager are flagged. The dialog changed the Tag
			// object itself.
			mandate.Changed = true;
			ms.ExpandManager.Changed = true;
			DataSet = GetDataSet();
			// The same index i finds the edited mandate again because the rebuild keeps list
			// order.
			SelectRow(i, true);
			OnChanged();
		}

		protected override void OnDeleteClick(object sender, EventArgs e) {
			AlfaRefArray selection = grid.DataSet.Selection;
			if (!AlfaGui.ShowWarningYesNo(@"Are you sure to delete the selected mandate(s) pemanently?")) {
				return;
			}

			// Indexes are read once, and each Tag comes from the current DataSet. The data set is
			// not rebuilt until after the loop, so removals do not shift them.
			AlfaIntArray selIndexes = DataSet.SelectedIndexes;

			/* Remove the selected mandate(s) */
			for (int i = 0; i < selIndexes.Count; i++) {
				AlfaMandate mandate = (AlfaMandate)DataSet [selIndexes[i]].Tag;
				ms.UserManager.RemoveMandate(mandate);
			}

			ms.ExpandManager.Changed = true;
			DataSet = GetDataSet();
			OnChanged();
		}

		/// <summary>
		/// A fresh array is built on each call, in list order, and it includes the mandate being
		/// edited.
		/// </summary>
		private AlfaStrArray GetMandateNames() {
			AlfaStrArray names = new AlfaStrArray();

			// Collect the names of all mandates
			for (int i = 0; i < ms.UserManager.Mandates.Count; i++) {
				AlfaMandate mandate = ms.UserManager.Mandates[i];
				names.Add(mandate.Name);
			}

			return names;
		}
	}
}
