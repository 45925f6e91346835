/*
 * Edits an object's maintenance costs in a "CostTable" grid over a year range. OnEnterView creates
 * a MonetaryObjectManager and a cost dataset kept in dsCosts. OnGetCosts copies that dataset into
 * the control, and a confirmed exit passes the control's edited dataset back to the same manager.
 * Without a CostTable control the manager and dataset are never created.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{	
	[AlfaClass("EditorHandler")]
	public class ObjectMaintenanceCostsEditorHandler : AlfaExecutable
	{
		MonetaryObjectManager manager;
		AlfaDataSet dsCosts;

		public ObjectMaintenanceCostsEditorHandler() { }

		[AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
		{
			try
			{
				if (aView.FindControl("CostTable") == null)
					return;

				// The year bounds are unboxed from view globals; a missing or non-int value throws
				// and is reported through the view's error state.
				int nStartYear = (int)aView.Globals["CostStartYear"];
				int nEndYear = (int)aView.Globals["CostEndYear"];
				MonetaryManagerDef monDef = MonetaryManagerDef.GetDefinition(Cntx);
				MonetaryCode editableMonCodes = monDef.ArchitectureCosts.GetEditableMonetaryCodes();

				manager = new MonetaryObjectManager(Cntx);
				manager.MonetaryCode = monDef.ArchitectureCosts.GetVisibleMonetaryCodes();

				// If the value in this property is valid, it represents the editable column in the result; any other value will result in the editable column to be the default.
				string monValue = aView.Globals["MonetaryCode"] as string;
				MonetaryCode selMonCode;

				// A "MonetaryCode" global that parses as a MonetaryCode member replaces the
				// default editable codes.
				if (!String.IsNullOrEmpty(monValue) && Enum.TryParse<MonetaryCode>(monValue, out selMonCode))
					editableMonCodes = selMonCode;

				// Every column is made read-only first, then only the chosen codes are reopened
				// for editing.
				manager.SetColumnsReadOnly(MonetaryCode.All, true);
				manager.SetColumnsReadOnly(editableMonCodes, false);
				manager.SetYearRange(nStartYear, nEndYear);
				manager.UnifyCurrency = true;

				dsCosts = manager.CreateMaintenanceCostDataSet(aView.BaseReference, false, true, AlfaReference.Empty, false);

				// By setting this value the framework will not check for uniqueness in this class.
                aView.CheckUniqueKey = false;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetCosts(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				aCtrl.ClearData();
				// Copies into the control's existing dataset rather than replacing it.
				aCtrl.DataSet.CopyFrom(dsCosts);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			try
			{
				if (!bRes)
					return;

				IAlfaControl costs = aView.FindControl("CostTable");

				if (costs == null)
					return;

				// Uses the manager from OnEnterView, so the year range and column settings made
				// there apply to the saved costs.
				manager.SetCosts(costs.DataSet);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
