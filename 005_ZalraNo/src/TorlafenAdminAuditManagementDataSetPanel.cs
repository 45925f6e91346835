/*
 * Places a search panel above an audit result grid. Pressing Update in the panel calls OnUpdate,
 * which runs an audit search and replaces the grid's data set. The View History button, also used
 * for double-click, loads the change history of the first selected row and shows it in a modal
 * dialog.
 */
using System;
using AlfaCore;
using AlfaDesign;
using QuanoLix;
using System.Windows.Forms;
using BellaTra;

namespace ZalraNo
{
	public class AlfaAdminAuditManagementDataSetPanel: AlfaDataSetPanel
	{
		public AlfaAdminAuditManagementDataSetPanel(AlfaModelSource ms, System.Windows.Forms.Form mainForm)
			: base(true)
		{
			this.ms = ms;
			// GetClassNames returns an empty array, so the panel's combo holds only its blank
			// first entry.
			AlfaAdminAuditManagementSearchPanel arp = new AlfaAdminAuditManagementSearchPanel(GetClassNames(), mainForm);
			arp.UpdatePressed += OnUpdate;
			Controls.Add(arp);
		}

        protected override void AddActionBarButtons()
        {
            ToolStripButton button = AddButton(ButtonOperation.Audit, null,
                Tr.Translate("View History"), false, false);
            button.Click += OnViewHistoryBtnClicked;
            DoubleClickButton = button;
            AddReportDropDown();
        }

        private void OnViewHistoryBtnClicked(object sender, EventArgs e)
		{			
			AlfaRefArray selectedRefs = grid.DataSet.Selection;
			AlfaDataSet auditDs = null;
			// With nothing selected, no search is made; with several rows selected, only the first
			// is used.
			if(selectedRefs.Count == 0)
				return;
			Cursor oldCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			try
			{
				AlfaAuditSearch search = new AlfaAuditSearch(ms);
				auditDs = search.GetObjectHistory( selectedRefs[0] );
			}
			catch(Exception eb)
			{
				AlfaGui.ShowError(eb.Message);				
			}
			finally
			{
				this.Cursor = oldCursor;
				// The cursor is restored before the dialog opens, and the dialog opens only if the
				// history search returned a data set.
				if(auditDs != null)
				{
					AlfaAdminClassChangeHistoryDialog ccHistoryDlg = new AlfaAdminClassChangeHistoryDialog(auditDs);
					ccHistoryDlg.ShowDialog(this);
					ccHistoryDlg.Dispose();
				}
			}			
        }

		private AlfaStrArray GetClassNames()
		{
			AlfaStrArray strArr = new AlfaStrArray();
            return strArr;
		}

		private void OnUpdate(string pattern,string className)
		{
			AlfaDataSet ds = null;
			// An empty pattern is replaced by "%" before it is passed to the search as Image.
			if(pattern == "")
				pattern = "%";
			try
			{
				AlfaAuditSearch search = new AlfaAuditSearch(ms);
				search.ClassName = className;
				search.Image = pattern;
				ds = search.DoSearch();
			}
			catch(Exception e)
			{
				AlfaGui.ShowError(this,e);
			}
			// If the search throws, ds stays null and the grid is given null.
			DataSet = ds;
		}
	}
}
