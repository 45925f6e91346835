/*
 * Edits a column configuration that the caller passes in the view's Globals: which properties are
 * shown, their order and how many columns are frozen. OnEnterView fills a working dataset,
 * propertiesDs, from the configuration's PropertiesDs. The grid actions, the move buttons and the
 * reset button all act on that working dataset. Only a confirmed OnExitView assigns a new dataset
 * built from it back into the configuration. The frozen-column count, by contrast, is written into
 * configurationData directly, both when the control's data is put back and on reset.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using QuanoLix.Cryptography;
using ITPlanSolution;

namespace ITPlanSolution
{
	//===========================================================================
	[AlfaClass("EditorHandler")]
	public class EditableClassView_Configurator_EditorHandler : AlfaExecutable
	{
		//=======================================================================
		private EditableClassView_ConfigurationData configurationData;
		/// <summary>
		/// Working dataset that the grid and all move and select actions change;
		/// configurationData.PropertiesDs is reassigned only in OnExitView.
		/// </summary>
		private AlfaDataSet propertiesDs;
		//========================================================================
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				configurationData = (EditableClassView_ConfigurationData)
								aView.Globals["EditableClassView_ConfigurationData"];
				// The caller must store the configuration under this key before opening the view;
				// without it the view shows an error, and every later handler would hit a null
				// field.
				if (configurationData == null)
				{
					throw new AlfaSolutionException(Tr.TranslateMM("No configuration data provided."));
				}
				propertiesDs = new AlfaDataSet();
				propertiesDs.CopyFrom(configurationData.PropertiesDs);
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error | AppError.Error);
			}
		}

		//========================================================================
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			anObject.DataSet = propertiesDs;
			anObject.ToolbarIconType = AlfaIconType.Small;
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetNumberOfFrozenColumns(IAlfaView aView, IAlfaControl aCtrl)
		{
			int frColumns = configurationData.NumberOfFrozenColumns;
			aCtrl.Data = frColumns.ToString("0");
			var ctrl = aCtrl as AlfaControl;
			if (ctrl == null)
			{
				return;
			}

			// Offers one choice per property row, starting at zero: with 5 rows the choices are
			// "0" to "4".
			AlfaStrArray frozenRange = new AlfaStrArray((from i in Enumerable.Range(0, propertiesDs.Count) select i.ToString("0")).ToArray());
			var gridFrozenRangeDs = ctrl.DataSet = Cntx.CreateStringDataSet(frozenRange, false, false, false);
			// A stored count outside that range, such as 5 with 5 rows, leaves nothing selected.
			if (frColumns >= 0 && frColumns < gridFrozenRangeDs.Count)
			{
				gridFrozenRangeDs.Select(frColumns, true);
			}
		}

		[AlfaMethod("EditorHandler", "OnPutControlData")]
		public void OnPutNumberOfFrozenColumns(IAlfaView aView, IAlfaControl aCtrl)
		{
			var ctrl = aCtrl as AlfaControl;
			AlfaDataSet ds = ctrl?.DataSet;
			if (AlfaDataSet.IsNullOrEmpty(ds) || ds.SelectedIndexes.Count <= 0)
			{
				return;
			}
			// Takes the first column of the first selected row; text that is not an integer leaves
			// the stored count unchanged.
			if (int.TryParse(ds[ds.SelectedIndexes[0]].GetString(0, false),
												out int frColumns))
			{
				configurationData.NumberOfFrozenColumns = frColumns;
			}
		}


		//========================================================================
		private void DoMoveDown()
		{
			if (propertiesDs == null)
			{
				return;
			}
			// Descending order lets a block move down by one: with rows 2 and 3 selected among 5,
			// row 3 swaps with 4, then row 2 swaps with 3, giving order 0,1,4,2,3.
			var selRows = (from int i in propertiesDs.SelectedIndexes
						   orderby i descending
						   select i).ToArray();
			if (selRows.Count() == 0)
			{
				return;
			}
			// Nothing moves when the highest selected row is already last.
			if (selRows.First() >= (propertiesDs.Count - 1))
			{
				return;
			}
			propertiesDs.ClearSelect();
			foreach (int i in selRows)
			{
				AlfaDataSetRow row = propertiesDs[i];
				propertiesDs.Rows[i] = propertiesDs.Rows[i + 1]; //swap rows
				propertiesDs.Rows[i + 1] = row;
				propertiesDs.Select(i + 1, true);
			}
		}

		//------------------------------------------------------------------------
		private void DoMoveUp()
		{

			if (propertiesDs == null)
			{
				return;
			}
			// Ascending order lets a block move up by one: with rows 1 and 2 selected, row 1 swaps
			// with 0, then row 2 swaps with 1, giving order 1,2,0.
			var selRows = (from int i in propertiesDs.SelectedIndexes
						   orderby i
						   select i).ToArray();
			if (selRows.Count() == 0)
			{
				return;
			}
			// Nothing moves when the lowest selected row is already first.
			if (selRows.First() == 0)
			{
				return;
			}
			propertiesDs.ClearSelect();
			foreach (int i in selRows)
			{
				AlfaDataSetRow row = propertiesDs[i - 1];
				propertiesDs.Rows[i - 1] = propertiesDs.Rows[i]; //swap rows
				propertiesDs.Rows[i] = row;
				propertiesDs.Select(i - 1, true);
			}
		}

		//------------------------------------------------------------------------
		private void DoMoveTop()
		{
			if (propertiesDs == null)
			{
				return;
			}
			var selRows = (from int i in propertiesDs.SelectedIndexes
						   orderby i
						   select i).ToArray();
			if (selRows.Count() == 0)
			{
				return;
			}
			// Returns with no change whenever the lowest selected index is 0.
			if (selRows.First() == 0)
			{
				return;
			}
			propertiesDs.ClearSelect();
			int j = 0;
			AlfaDataSetRowArray rows = propertiesDs.Rows;
			// Each selected row is removed and inserted at the next top slot. Rows after it keep
			// their positions, so later indexes stay valid: selecting 2 and 4 among 5 gives order
			// 2,4,0,1,3.
			foreach (int i in selRows)
			{
				AlfaDataSetRow row = rows[i];
				rows.RemoveAt(i);
				rows.Insert(j, row);
				propertiesDs.Select(j++, true);
			}
		}

		//========================================================================
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnResetToDefault(IAlfaView aView, IAlfaControl aCtrl)
		{
			var reportDef = configurationData.ReportDef;
			// Replaces the working dataset with one rebuilt from the report definition, so unsaved
			// order and selection changes are lost. The configuration's own dataset changes only
			// on a confirmed exit.
			propertiesDs = reportDef.CreatePropsDataSet(Cntx.ModelSource,
				reportDef.ClassName,
				EditableClassViewReportDef.PropDataSetFillMode.Runtime);
			configurationData.NumberOfFrozenColumns = configurationData.ReportDef.NumberOfFrozenColumns;
		}



		//========================================================================
		[AlfaMethod("EditorHandler", "OnExecuteAction")]
		public void OnDataSetButtonClick(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			string actionName = anInfo.Name;
			// Action names that match no case are ignored.
			switch (actionName)
			{

				case "btnPropertyUp":
					DoMoveUp();
					break;
				case "btnMoveDown":
					DoMoveDown();
					break;
				case "btnMoveToTop":
					DoMoveTop();
					break;

				case "btnSelectAll":
					if (propertiesDs != null)
					{
						EditableClassViewReportDef.SetAllPropsSelected(propertiesDs, true);
					}
					break;
				case "btnUnselectAll":
					if (propertiesDs != null)
					{
						EditableClassViewReportDef.SetAllPropsSelected(propertiesDs, false);
					}
					break;

			}
		}
		//========================================================================
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// A false bRes discards the working dataset; any frozen-column change already stored
			// in configurationData stays.
			if (!bRes)
			{
				return;
			}
			var ds = new AlfaDataSet();
			ds.CopyFrom(propertiesDs);
			configurationData.PropertiesDs = ds;
		}
	}
}
