/*
 * Drives a lifecycle-cost view: on entry it merges the project investment and maintenance cost
 * types into one tree-style dataset. The cost-type control is filled from that dataset.
 * OnEnterView must run before OnGetCostTypes, which copies dsCostTypes.
 */
using System;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution 
{
	// ====================================================
	[AlfaClass("ViewHandler")]
	public class ICTO_LifecycleCostsViewHandler : Currency_ViewHandler
	{
		// --------------------------------
		private AlfaDataSet dsCostTypes;
		// --------------------------------
		public ICTO_LifecycleCostsViewHandler()
		{
		}
		// ------------------------------------------------------------
		// Called when the view is entered - ie before data should be set.
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try {
				MonetaryManager moneyManager = new MonetaryManager(Cntx);
				MonetaryTypeConfig investmentTypeConfig = moneyManager.GetInvestmentCostTypes("Project");
				MonetaryTypeConfig maintenanceTypeConfig = moneyManager.GetMaintenanceCostTypes("Project");
				// Maintenance cost types are merged into the investment configuration, so the tree
				// holds both kinds.
				investmentTypeConfig.Merge(maintenanceTypeConfig);
				dsCostTypes = moneyManager.CreateTreeStyleDataSet(investmentTypeConfig);
			}
			catch(Exception e) {
				aView.ErrorState.Set(e);
			}
		}
		// ------------------------------------------------------------
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetCostTypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try {
			    // With no stored CostTypes every row is selected and all references are written
			    // back, so the first display defaults to all cost types; otherwise only the stored
			    // ones are selected.
			    aCtrl.DataSet.CopyFrom(dsCostTypes);
				AlfaRefArray costTypes = Cntx.GetRefArrayValue(aView.ContextReference, "CostTypes");
				if(costTypes.Count == 0) {
					for(int i=0; i<aCtrl.DataSet.Count; i++) {
						aCtrl.DataSet.Select(i);
					}
					Cntx.PutValue(aView.ContextReference, "CostTypes", aCtrl.DataSet.GetRowsReferences());
				}
				else {
					for(int i=0; i<costTypes.Count; i++) {
						aCtrl.DataSet.Select(costTypes[i]);
					}
				}
			}
			catch(Exception e) {
				aView.ErrorState.Set(e);
			}
		}
		// ------------------------------------------------
	}
	// ====================================================
}
