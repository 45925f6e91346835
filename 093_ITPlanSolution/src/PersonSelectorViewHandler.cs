using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{	
	[AlfaClass("ViewHandler")]	
	public class PersonSelectorViewHandler : AlfaExecutable
	{
		/// <summary>Constructor</summary>
		public PersonSelectorViewHandler() : base() {}

		/// <summary>Method for handling event OnGetControlData</summary>
		/// <param name="aView">View for which event has occurred</param>
		/// <param name="aCtrl">Control for which event has occurred</param>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetOrganisations(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaSql aSql = new AlfaSql("OrgaUnit", "Name", "Name");
				// Only top-level units, those with no parent, are fetched as roots.
				aSql.Where = "BelongsTo IS NULL";
				AlfaDataSet aDataSet = Cntx.GetDataSet(aSql);

				AlfaRefArray aIDArray = aDataSet.GetRowsReferences();
				// The roots become a tree expanded through ConsistsOf, replacing the flat result.
				aDataSet = CommonUtil.CreateTreeDataSet(Cntx, "OrgaUnit", "ConsistsOf", "Name", "Name", aIDArray);
				// Puts an empty row at index 0, ahead of the tree rows.
				aDataSet.InsertRow(0);
				
				aCtrl.DataSet = aDataSet;
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
