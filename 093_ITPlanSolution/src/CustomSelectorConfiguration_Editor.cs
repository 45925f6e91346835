/*
 * Lets the user choose which columns of a data set are shown and in what order. The full column
 * list, the ordered list, the visible list and the column display info arrive through view
 * globals. On entry the ordered list is trimmed and completed; the presentation hook then builds a
 * grid of display name and Visible checkbox, and the move and select buttons edit that grid and
 * the lists together. A confirmed exit reads the checkboxes and writes the visible and ordered
 * lists back to the globals. The grid and dsOriginalColumnNames must keep the same row order,
 * since each grid row's raw column name is found by index in the latter.
 */
using System;
using System.Collections.Generic;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class CustomSelectorConfiguration_Editor : AlfaExecutable
	{
		/// <summary>
		/// All columns of the data set; a name's position here is also its index into dsInfo's
		/// column info.
		/// </summary>
		protected AlfaStrArray dsColumns = new AlfaStrArray();
		/// <summary>
		/// Display order as raw column names. After AlignColumnValues it holds every name in
		/// dsColumns.
		/// </summary>
		protected AlfaStrArray reorderedColumns = new AlfaStrArray();
		protected AlfaStrArray visibleColumns = new AlfaStrArray();

		// Initial values
		protected AlfaStrArray dsColumnsIni = new AlfaStrArray();
		protected AlfaStrArray reorderedColumnsIni = new AlfaStrArray();
		protected AlfaStrArray visibleColumnsIni = new AlfaStrArray();
		protected AlfaDataSetInfo dsInfoIni = new AlfaDataSetInfo();

		protected AlfaDataSetInfo dsInfo;

		/// <summary>
		/// Same rows as the grid but holding raw column names instead of display names, so a grid
		/// row index can be mapped back to its column.
		/// </summary>
		private AlfaDataSet dsOriginalColumnNames;
		/// <summary>
		/// True until the first grid build. On that build an empty visible list means all columns
		/// are visible.
		/// </summary>
		protected bool bInit = false;
		
		public CustomSelectorConfiguration_Editor()
		{
		}

        [AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			bInit = true;
			try
			{
				// Globals that are missing or of another type leave the empty default lists in
				// place.
				object o = aView.Globals["DataSetColumns"];
				if (o is AlfaStrArray)
				{
					dsColumns = (AlfaStrArray)o;
				}
				o = aView.Globals["ReorderedColumns"];
				if (o is AlfaStrArray)
				{
					reorderedColumns = (AlfaStrArray)o;
				}
				o = aView.Globals["VisibleColumns"];
				if (o is AlfaStrArray)
				{
					visibleColumns = (AlfaStrArray)o;
				}
				dsInfo = aView.Globals["DataSetInfo"] as AlfaDataSetInfo;

				this.AlignColumnValues();

				// make a copy of the initial values
				dsColumnsIni = dsColumns.Copy() as AlfaStrArray;
				reorderedColumnsIni = reorderedColumns.Copy() as AlfaStrArray;
				visibleColumnsIni = visibleColumns.Copy() as AlfaStrArray;
				dsInfoIni.Copy(dsInfo);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so an empty column list or an exception leaves the view with no
                // data set.
                anObject.DataSet = null;
                if (dsColumns.Count == 0) return;

                // create dataset values to display them in the custom list view ctrl
                AlfaDataSet ds = Cntx.CreateDataSet();

                // store the original column names for the reordering operations
                dsOriginalColumnNames = Cntx.CreateDataSet();

                ds.AddColumn("Column", AlfaValueType.String, false);
                ds.AddColumn("Visible", AlfaValueType.Boolean, false);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Column"), ds.GetColIndex("Column"), 80);
                ds.Info.CreateColInfo(SolTr.Translate("Visible"), ds.GetColIndex("Visible"), 20).ReadOnly = false;

                // ds has no rows yet, so the copy starts empty. The loop then adds one row to each
                // set per pass, keeping index i the same in both.
                dsOriginalColumnNames.CopyFrom(ds);

                for (int i = 0; i < reorderedColumns.Count; i++)
                {
                    ds.AddEmptyRow();
                    dsOriginalColumnNames.AddEmptyRow();

                    string sCol = reorderedColumns[i];
                    int iIdx = dsColumns.IndexOf(sCol);

                    dsOriginalColumnNames.PutValue(i, "Column", sCol);
                    // The display name comes from dsInfo at the column's position in dsColumns.
                    // Without info, or for a name not in dsColumns, the raw name is shown.
                    if (dsInfo != null && iIdx > -1)
                    {
                        AlfaDataSetColInfo dsColInfo = dsInfo.GetColInfo(iIdx);
                        if (dsColInfo != null) sCol = dsColInfo.ShowName;
                    }

                    ds.PutValue(i, "Column", sCol);
                    // On the first build an empty visible list checks every row, and the list is
                    // then filled to match. On later builds an empty list checks none.
                    if (((visibleColumns.Count == 0) && bInit) || (visibleColumns.Contains(reorderedColumns[i])))
                    {
                        ds.PutValue(i, "Visible", true);
                        dsOriginalColumnNames.PutValue(i, "Visible", true);
                    }
                }

                if (visibleColumns.Count == 0 && bInit)
                {
                    for (int j = 0; j < reorderedColumns.Count; j++)
                    {
                        visibleColumns.Add(reorderedColumns[j]);
                    }
                }

                anObject.DataSet = ds;

                bInit = false;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
                anObject.CaptionBarString = ex.Message;
            }
        }

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			if (!bRes) return;

			try
			{
				AlfaDataSet ds = aView.GetControlDataSet("dsColumns");
				if (AlfaDataSet.IsNullOrEmpty(ds))
				{
					return;
				}

				// visible columns
				visibleColumns.Clear();
				// Row i of the grid maps to row i of dsOriginalColumnNames, so the stored names
				// are raw ones even though the grid shows display names.
				for (int i = 0; i < ds.Count; i++)
				{
					if (ds.GetBool(i, "Visible"))
					{
						string s = dsOriginalColumnNames.GetString(i, "Column");
						visibleColumns.Add(s);
					}
				}
				// The lists are stored back only on a confirmed exit with a non-empty grid.
				aView.Globals["VisibleColumns"] = visibleColumns;
				aView.Globals["ReorderedColumns"] = reorderedColumns;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void OnSelectAll(IAlfaView aView, IAlfaControl aBtn)
		{
			AlfaDataSet ds = aView.GetControlDataSet("dsColumns");
			this.PerformSelectionStateChange(ds, true);
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void OnUnselectAll(IAlfaView aView, IAlfaControl aBtn)
		{
			AlfaDataSet ds = aView.GetControlDataSet("dsColumns");
			this.PerformSelectionStateChange(ds, false);
		}

		/// <summary>
		/// Changes both the stored list and the grid checkboxes.
		/// </summary>
		private void PerformSelectionStateChange(AlfaDataSet ds, bool bSelectAll)
		{
			// A null grid still resets the stored list.
			if (ds != null)
			{
				for (int i = 0; i < ds.Count; i++)
				{
					ds.PutValue(i, "Visible", bSelectAll);
				}
			}
			visibleColumns.Clear();
			if (bSelectAll)
			{
				for (int i = 0; i < reorderedColumns.Count; i++)
				{
					visibleColumns.Add(reorderedColumns[i]);
				}
			}
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnMoveUp(IAlfaView aView, IAlfaControl aCtrl)
		{
			AlfaDataSet ds = aView.GetControlDataSet("dsColumns");
			AlfaDataSet originalDS = dsOriginalColumnNames;

			if (ds == null) return;
			AlfaIntArray selected_indices = ds.SelectedIndexes;
			if (selected_indices.Count == 0) return;
			int pos = selected_indices[0];
			// Only the first selected row moves, and the top row cannot move up. A Tag on the
			// selected row or on its neighbour blocks the swap.
			if (pos == 0) return;

			AlfaDataSetRow selectedRow = ds[pos];
			AlfaDataSetRow selectedDataSetRow = originalDS[pos];
			if (selectedRow.Tag != null) return;

			AlfaDataSetRow previousRow = ds[pos - 1];
			AlfaDataSetRow previousRowDataSetRow = originalDS[pos - 1];
			if (previousRow.Tag != null) return;

			ds.ClearSelect();
			ds.Rows[pos - 1] = selectedRow;
			ds.Rows[pos] = previousRow;
			ds.Select(pos - 1, true);

			// The same swap is made in dsOriginalColumnNames so the row indexes keep matching.
			originalDS.Rows[pos - 1] = selectedDataSetRow;
			originalDS.Rows[pos] = previousRowDataSetRow;

			this.reorderedColumns.Clear();
			this.visibleColumns.Clear();

			// Both lists are rebuilt from the new row order, with visibility read from the grid
			// checkboxes so unsaved ticks are kept. For example, rows A,B,C with B selected and A
			// and B ticked give the order B,A,C and the visible list B,A.
			for (int i = 0; i < ds.Count; i++)
			{
				string fieldname = originalDS.GetString(i, "Column");
				this.reorderedColumns.Add(fieldname);
				if (ds.GetBool(i, "Visible"))
				{
					this.visibleColumns.Add(fieldname);
				}
			}
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnResetToDefault(IAlfaView aView, IAlfaControl aCtrl)
		{
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnMoveDown(IAlfaView aView, IAlfaControl aCtrl)
		{
			AlfaDataSet ds = aView.GetControlDataSet("dsColumns");
			AlfaDataSet originalDS = dsOriginalColumnNames;

			if (ds == null) return;
			AlfaIntArray selected_indices = ds.SelectedIndexes;
			if (selected_indices.Count == 0) return;
			int pos = selected_indices[0];
			// The last row cannot move down. Otherwise this mirrors OnMoveUp, using the row below.
			if (pos >= ds.Count - 1) return;

			AlfaDataSetRow selectedRow = ds[pos];
			AlfaDataSetRow selectedDataSetRow = originalDS[pos];

			if (selectedRow.Tag != null) return;

			AlfaDataSetRow nextRow = ds[pos + 1];
			AlfaDataSetRow nextRowDataSetRow = originalDS[pos + 1];

			if (nextRow.Tag != null) return;

			ds.ClearSelect();
			ds.Rows[pos] = nextRow;
			ds.Rows[pos + 1] = selectedRow;
			ds.Select(pos + 1, true);


			originalDS.Rows[pos] = nextRowDataSetRow;
			originalDS.Rows[pos + 1] = selectedDataSetRow;

			this.reorderedColumns.Clear();
			this.visibleColumns.Clear();

			for (int i = 0; i < ds.Count; i++)
			{
				string fieldname = originalDS.GetString(i, "Column");
				this.reorderedColumns.Add(fieldname);
				if (ds.GetBool(i, "Visible"))
				{
					this.visibleColumns.Add(fieldname);
				}
			}
		}

		private void AlignColumnValues()
		{
			Dictionary<string, string> cols = new Dictionary<string, string>();
			// The dictionary serves as a set of the names in dsColumns.
			foreach (string col in dsColumns)
			{
				cols[col] = col;
			}

			// removed the reordered columns
			for (int i = reorderedColumns.Count - 1; i >= 0; i--)
			{
				string val;
				if (!cols.TryGetValue(reorderedColumns[i], out val))
				{
					reorderedColumns.RemoveAt(i);
				}
			}

			// removed the visible columns
			for (int i = visibleColumns.Count - 1; i >= 0; i--)
			{
				string val;
				if (!cols.TryGetValue(visibleColumns[i], out val))
				{
					visibleColumns.RemoveAt(i);
				}
			}

			// lastly, add missing columns to the reordered columns
			cols.Clear();
			foreach (string col in reorderedColumns)
			{
				cols[col] = col;
			}
			foreach (string col in dsColumns)
			{
				string val;
				if (!cols.TryGetValue(col, out val))
				{
					reorderedColumns.Add(col);
				}
			}
		}
	}
}
