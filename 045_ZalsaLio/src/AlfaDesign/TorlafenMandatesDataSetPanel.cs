/*
 * A grid panel that lists mandates read from the ALFA_MANDATE table through the model source, with
 * action-bar buttons to create, edit and delete them. Loading waits for the Load event, which
 * builds the mandate manager and the data set, so neither exists before the panel loads. Each
 * row's Tag holds an AlfaMandate built from that row, and the edit handler passes it to the
 * mandate dialog. Writes go through an in-memory transaction on the model source. After every
 * change the handlers call Init on the manager and rebuild the data set, so the grid shows the
 * stored rows again.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using QuanoLix;
using BellaTra;
using AlfaCore;

namespace AlfaDesign {
	public class AlfaMandatesDataSetPanel : AlfaDataSetPanel {

		/// <summary>
		/// Raised by OnChanged, which derived panels call after they alter mandates.
		/// </summary>
		public event ChangedEventHandler Changed;
		/// <summary>
		/// A new manager is made on each load, and the handlers call Init on it after every change.
		/// </summary>
		protected AlfaMandateManager manager;

		public AlfaMandatesDataSetPanel(AlfaModelSource ms, bool bShowActionBar)
			: base(bShowActionBar) {
			this.ms = ms;
			// Data access waits for Load, so creating the panel does not touch the model source.
			this.Load += new System.EventHandler(OnPanelLoad);
		}

		protected virtual void OnPanelLoad(object sender, EventArgs e) {
			manager = new AlfaMandateManager(ms);
			manager.Init();
			DataSet = GetDataSet();
		}

		/// <summary>
		/// Queries NAME and DESCRIPTION ordered by NAME and wraps each row in an AlfaMandate kept
		/// on the row's Tag. It then hides ID and attaches the column captions.
		/// </summary>
		protected virtual AlfaDataSet GetDataSet() {
			// Get mandates
			AlfaSql	sql = new AlfaSql("ALFA_MANDATE", "NAME,DESCRIPTION", "NAME");
			AlfaDataSet dsMandates = ms.GetDataSet(sql);

			for (int i = 0; i < dsMandates.Count; i++) {
				AlfaMandate mandate = new AlfaMandate();
				// The row's Reference is what the edit handler later uses to fetch the instance
				// for update.
				mandate.Reference = dsMandates[i].Reference;
				mandate.Name = dsMandates.GetString(i, "NAME");
				mandate.Description = dsMandates.GetString(i, "DESCRIPTION");
				dsMandates[i].Tag = mandate;
			}

			// ID is removed after the Tag loop, so the grid shows only name and description.
			dsMandates.RemoveColumn("ID");
			CreateDataSetInfo(dsMandates);
			return dsMandates;
		}

		/// <summary>
		/// Derived panels share this, so any data set passed in must have columns named NAME and
		/// DESCRIPTION for GetColIndex to find.
		/// </summary>
		protected void CreateDataSetInfo(AlfaDataSet aDs) {
			aDs.Info = new AlfaDataSetInfo();
			aDs.Info.CreateColInfo(Tr.Translate("Name"), aDs.GetColIndex("NAME"), 15, true);
			aDs.Info.CreateColInfo(Tr.Translate("Description"), aDs.GetColIndex("DESCRIPTION"), 50, true);
		}

		protected override void AddActionBarButtons() {
			ToolStripDropDownButton newButton	= AddDropDownButton(ButtonOperation.Create, "New", true, true);
							AddDropDownItem(newButton, "Create Mandate...", true, true).Click += new System.EventHandler(OnCreateClick);
			ToolStripButton	editButton			= AddButton(ButtonOperation.Edit, null, false, false);
			ToolStripButton deleteButton		= AddButton(ButtonOperation.Delete, null, false, true);
			editButton.Click				+= new System.EventHandler(OnEditClick);
			deleteButton.Click				+= new System.EventHandler(OnDeleteClick);
		}

		/// <summary>
		/// The dialog edits an unsaved AlfaMandate. Only on OK is a stored mandate created by name,
		/// and its description is then written in a separate transaction.
		/// </summary>
		protected virtual void OnCreateClick(object sender, EventArgs e) {
			AlfaMandate mandate = new AlfaMandate();
			mandate.Name = "New Mandate";

			// Show create mandate dialog
			AlfaMandateDialog dlg = new AlfaMandateDialog(mandate, manager, ms);
				
			DialogResult result;
			result = dlg.ShowDialog(this);
			dlg.Dispose();

			if (result != DialogResult.OK) {
				return;
			}

			try {
				AlfaInstance inst = ms.CreateNewMandate(mandate.Name);
				AlfaReference mr = inst.Reference;

				bool bSuccess = false;

				try	{
					ms.StartInMemoryTransaction(true);
					ms.Context.GetInstanceForUpdate(mr);
					ms.Context.PutValue(mr, "DESCRIPTION", mandate.Description);
					// If GetInstanceForUpdate or PutValue throws, bSuccess stays false and the
					// finally ends the transaction without success. The exception then reaches the
					// outer catch and is shown.
					bSuccess = true;
				}
				finally {
					ms.EndInMemoryTransaction(bSuccess, false);
				}

				// Reinitialize
				manager.Init();
				// The data set is rebuilt so the new row appears, and the row is then selected by
				// its reference.
				DataSet = GetDataSet();
				grid.DataSet.Select(inst.Reference, true);
				grid.Refresh();

			} catch (Exception x) {
				AlfaGui.ShowError(this, x);
			}
		}

		protected virtual void OnEditClick(object sender, EventArgs e) {
			// Only the first selected index is used, so with several rows selected only the first
			// is edited.
			int i = grid.DataSet.SelectedIndexes[0];
			AlfaDataSetRow row = ds[i];
			AlfaReference mr = row.Reference;
			// The dialog edits this Tag object, so the Name and Description written below are the
			// values from the dialog.
			AlfaMandate mandate = (AlfaMandate)row.Tag;

			// Show mandate dialog
			AlfaMandateDialog dlg = new AlfaMandateDialog(mandate, manager, ms);
				
			DialogResult result;
			result = dlg.ShowDialog(this);
			dlg.Dispose();

			if (result == DialogResult.OK) {
				bool bSuccess = false;

				try {
					ms.StartInMemoryTransaction(true);
					AlfaInstance mandateInst = ms.GetInstanceForUpdate(mr);
					mandateInst.PutValue("NAME", mandate.Name);
					mandateInst.PutValue("DESCRIPTION", mandate.Description);

					bSuccess = true;
				}
				catch (Exception x) {
					AlfaGui.ShowError(this, x);
				}
				finally	{
					// The finally reloads the grid even after a failed write, so the view goes
					// back to the stored state with the same mandate selected.
					ms.EndInMemoryTransaction(bSuccess, false);

					// Reinitialize
					manager.Init();
					DataSet = GetDataSet();
					grid.DataSet.Select(mr, true);
					grid.Refresh();
				}
			}
		}

		protected virtual void OnDeleteClick(object sender, EventArgs e) {
			AlfaRefArray selection = grid.DataSet.Selection;
			if (!AlfaGui.ShowWarningYesNo(@"Are you sure to delete the selected mandate(s) pemanently?")) {
				return;
			}

			Cursor oldCursor = Cursor;
			Cursor = Cursors.WaitCursor;

			try	{
				// Deletes from the last selected reference backwards. On the first failure the
				// loop stops, earlier deletions stay, and the error is shown.
				for (int i = selection.Count - 1; i >= 0; i--) {
					ms.DeleteMandate(selection[i]);
				}
			}
			catch (Exception x) {
				AlfaGui.ShowError(this, x);
			}
			finally	{
				// Reinitialize
				manager.Init();
				// The reload is in finally so that partly completed deletions still show in the
				// grid.
				DataSet = GetDataSet();
			}

			// Restored after the catch, so the wait cursor is cleared whether or not a deletion
			// failed.
			Cursor = oldCursor;
		}

		protected virtual void OnChanged() {
			// Call OnChange event
			if (Changed != null) {
				// The handler is called with only an EventArgs argument and no sender.
				Changed(new EventArgs());
			}
		}


	}
}
