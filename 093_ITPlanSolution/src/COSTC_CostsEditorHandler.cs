/*
 * Edits a cost centre's yearly costs. OnEnterView builds a CostCentreCostManager and a cost data
 * set for the year range taken from the view globals, and OnGetCosts copies that data set into the
 * CostTable control. OnExitView writes the edited rows back and, when any row changed, updates the
 * CCA values and runs allocation. The manager and editColumns are shared between the entry and
 * exit steps, so OnExitView relies on OnEnterView having found the CostTable control.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class COSTC_CostsEditorHandler : AlfaExecutable
	{
		private CostCentreCostManager manager;
		private AlfaDataSet dsCosts;
		/// <summary>
		/// Int32.MinValue means the year range has not yet been read from the view globals.
		/// </summary>
		private int iStart = Int32.MinValue;
		private int iEnd = Int32.MinValue;
		/// <summary>
		/// Monetary codes the user may edit. Defaults to all codes until the definition is read.
		/// </summary>
		private MonetaryCode editColumns = MonetaryCode.All;
		
		public COSTC_CostsEditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try {
				IAlfaControl ctrl = aView.FindControl("CostTable");
				if (ctrl == null)
					return;

				// The globals must hold int values; anything else makes the cast throw, and the
				// error is reported in the view's error state.
				this.iStart = (int)aView.Globals["CostStartYear"];;
				this.iEnd = (int)aView.Globals["CostEndYear"];

				MonetaryManagerDef def = MonetaryManagerDef.GetDefinition(Cntx);
				this.editColumns = def.CostCentreCosts.GetEditableMonetaryCodes();

				this.manager = new CostCentreCostManager(Cntx);
				this.manager.NameColumnInfo = false;
				this.manager.MonetaryCode = def.CostCentreCosts.GetVisibleMonetaryCodes();
				// Columns outside the editable codes become read-only, and the editable ones stay
				// writable.
				this.manager.SetColumnsReadOnly(MonetaryCode.All & ~editColumns, true);
				this.manager.SetColumnsReadOnly(editColumns, false);
				this.manager.StartYear = this.iStart;
				this.manager.EndYear = this.iEnd;
				this.dsCosts = this.manager.CreateCostDataSet(aView.BaseReference, false, true, AlfaReference.Empty);		

			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetCosts(IAlfaView aView, IAlfaControl aCtrl)
		{
			try {
				// Copies into the control's existing data set rather than replacing it.
				aCtrl.DataSet.CopyFrom(this.dsCosts);
				
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			try {
				if (!bRes)
					return;
				
				IAlfaControl ctrl = aView.FindControl("CostTable");
				if (ctrl == null)
					return;
				AlfaDataSet ds = ctrl.DataSet;
				if (ds == null)
					return;
				
				// set changed costs to objects
				this.manager.SetCosts(ds);
				
				// SetCosts runs on every accepted exit. The CCA update and allocation below run
				// only when at least one row is marked Changed.
				bool changed = false;
				for (int i = 0; i < ds.Count; i++) {
					if (ds[i].Changed) {
						changed = true;
						break;
					}
				}
				if (changed) {
					// create value data set containing editor changes
					AlfaDataSet changedDs = this.manager.CreateValueDataSetFromPresentation(ds);
					// and update to the CCA with columns that were editable in presentation
					AlfaDataSet allocationSourceDataSet = this.manager.UpdateCCAValues(aView.BaseReference, changedDs, editColumns);
					// Allocation uses the data set returned by UpdateCCAValues and is limited to
					// the editable columns.
					this.manager.AllocateCosts(aView.BaseReference, allocationSourceDataSet, this.editColumns);
				}
					
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
