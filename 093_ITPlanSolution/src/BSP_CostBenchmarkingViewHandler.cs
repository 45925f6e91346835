/*
 * Drives the controls of a cost benchmarking view: start and end year lists, a cost type tree and
 * a cost column list, each backed by view context values. Entering the view builds the project
 * maintenance cost type tree and keeps it in a field. The cost type control later hands out that
 * field as is, so OnGetCostTypes relies on OnEnterView having run first. Choices persist through
 * the context entries CostTypes, StartYear, EndYear and CostColumn.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for BSPCostBenchmarking.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class BSP_CostBenchmarkingViewHandler : ObjectStateViewHandler
	{
		/// <summary>
		/// Filled by OnEnterView and returned by OnGetCostTypes. Its row selection carries the
		/// chosen cost types.
		/// </summary>
		AlfaDataSet dsCostTypes;

		public BSP_CostBenchmarkingViewHandler()
		{
		}

		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				MonetaryManager monetaryManager = new MonetaryManager(Cntx);
				MonetaryTypeConfig moneyConfig = monetaryManager.GetMaintenanceCostTypes("Project");
				dsCostTypes = monetaryManager.CreateTreeStyleDataSet(moneyConfig);
				AlfaRefArray cache = Cntx.GetRefArrayValue(aView.ContextReference, "CostTypes");
				// An empty cache means first use. Every type is selected and all their references
				// are stored, so the default is all cost types.
				if (cache.Count == 0) // Initialize...
				{
					for (int i=0; i<dsCostTypes.Count; i++)
						dsCostTypes.Select(i, true);
					Cntx.PutValue(aView.ContextReference, "CostTypes", dsCostTypes.GetRowsReferences());
				}
				else
				{
					// Stored references restore the earlier selection on the freshly built tree.
					for (int i=0; i<cache.Count; i++)
						dsCostTypes.Select(cache[i], true);
				}
			}
			catch (Exception e)	
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetStartYears(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				int startYear = Cntx.GetIntValue(aView.ContextReference, "StartYear");
				// Int32.MinValue marks an unset value. The current year becomes the default and is
				// stored, so later reads see it.
				if (startYear == Int32.MinValue)
				{
					startYear = DateTime.Today.Year;
					Cntx.PutValue(aView.ContextReference, "StartYear", startYear);
				}
				aCtrl.DataSet = ReportUtility.CreateYearsDataSet(Cntx, 20, startYear);
			}
			catch (Exception e)	
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetEndYears(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				int endYear = Cntx.GetIntValue(aView.ContextReference, "EndYear");
				if (endYear == Int32.MinValue)
				{
					// The default end year is one after the default start year.
					endYear = DateTime.Today.Year+1;
					Cntx.PutValue(aView.ContextReference, "EndYear", endYear);
				}
				aCtrl.DataSet = ReportUtility.CreateYearsDataSet(Cntx, 20, endYear);
			}
			catch (Exception e)	
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetCostTypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				aCtrl.DataSet = dsCostTypes;
			}
			catch (Exception e)	
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetCostColumns(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string currCol = Cntx.GetStrValue(aView.ContextReference, "CostColumn");
				AlfaDataSet ds = Cntx.CreateDataSet("", "");
				ds.AddColumn("Name", AlfaValueType.String, false);
				MonetaryColInfoArray cols = MonetaryColInfoArray.GetDefault();
				// If the stored column matches none, the first column stays selected. If several
				// match, the last one wins.
				int index = 0;
				for (int i=0; i<cols.Count; i++)
				{
					MonetaryColInfo col = cols[i];
					if (currCol == col.Name)
						index = i;
					ds.AddRow(col.Name)[0].TranslatedDatum = col.Caption;
				}
				ds.Select(index, true);
				aCtrl.DataSet = ds;
			}
			catch (Exception e)	
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
    }
}
