using System;
using TorlafenCore;
using TorlafenDesign;
using QuanoLix;
using System.Windows.Forms;
using BellaTra;

namespace ZalraNo
{
	/// <summary>
	/// Shows the results of a change-audit search from the search panel above the grid. View
	/// History opens the selected object's history.
	/// </summary>
	public class TorlafenAdminAuditManagementDataSetPanel: TorlafenDataSetPanel
	{
		public TorlafenAdminAuditManagementDataSetPanel(TorlafenModelSource ms, System.Windows.Forms.Form mainForm)
			: base(true)
		{
			this.ms = ms;
			// GetClassNames returns an empty array, so the class combo holds only its blank entry.
			TorlafenAdminAuditManagementSearchPanel arp = new TorlafenAdminAuditManagementSearchPanel(GetClassNames(), mainForm);
			arp.UpdatePressed += OnUpdate;
			Controls.Add(arp);
		}

        protected override void AddActionBarButtons()
        {
            ToolStripButton button = AddButton(ButtonOperation.Audit, null,
                Tr.Translate("View History"), false, false);
            button.Click += OnViewHistoryBtnClicked;
            // Double-clicking a row runs View History.
            DoubleClickButton = button;
            AddReportDropDown();
        }

        private void OnViewHistoryBtnClicked(object sender, EventArgs e)
		{			
			TorlafenRefArray selectedRefs = grid.DataSet.Selection;
			TorlafenDataSet auditDs = null;
			if(selectedRefs.Count == 0)
				return;
			Cursor oldCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			try
			{
				TorlafenAuditSearch search = new TorlafenAuditSearch(ms);
				// Only the first selected object's history is shown.
				auditDs = search.GetObjectHistory( selectedRefs[0] );
			}
			catch(Exception eb)
			{
				TorlafenGui.ShowError(eb.Message);				
			}
			finally
			{
				this.Cursor = oldCursor;
				// The dialog opens only when the history query succeeded, after the cursor is
				// restored.
				if(auditDs != null)
				{
					TorlafenAdminClassChangeHistoryDialog ccHistoryDlg = new TorlafenAdminClassChangeHistoryDialog(auditDs);
					ccHistoryDlg.ShowDialog(this);
					ccHistoryDlg.Dispose();
				}
			}			
        }

		private TorlafenStrArray GetClassNames()
		{
			TorlafenStrArray strArr = new TorlafenStrArray();
            return strArr;
		}

		private void OnUpdate(string pattern,string className)
		{
			TorlafenDataSet ds = null;
			// An empty pattern is widened to "%" so the search matches everything; null is passed
			// through.
			if(pattern == "")
				pattern = "%";
			try
			{
				TorlafenAuditSearch search = new TorlafenAuditSearch(ms);
				search.ClassName = className;
				search.Image = pattern;
				ds = search.DoSearch();
			}
			catch(Exception e)
			{
				TorlafenGui.ShowError(this,e);
			}
			// After an error ds is null, so the grid is cleared.
			DataSet = ds;
		}
	}
}
