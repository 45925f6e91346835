/*
 * Shows an object's operating costs for a range of years and saves edited cost values. OnGetData
 * reads the year range, currency and aggregation flag from the context instance, builds the
 * dataset through a new MonetaryObjectManager and keeps both the manager and the dataset in
 * fields. OnCostValueChanged saves edits through those fields, so it does nothing until OnGetData
 * has run. OnExecuteAction toggles the stored aggregation flag, and OnBeforeEdit publishes the
 * monetary code being edited.
 */
#region

using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

#endregion

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ObjectOperatingCosts : AlfaExecutable
	{
		private bool bAggregateTreeCosts = false;
		private MonetaryObjectManager manager;
		private AlfaDataSet dsCosts;

		public ObjectOperatingCosts()
		{

		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				if (manager == null)
				{
					manager = new MonetaryObjectManager(Cntx);
				}

				// The flag is re-read from the context instance on every load, and the toggle
				// button's checked state mirrors it.
				this.bAggregateTreeCosts = Cntx.GetBoolValue(anObject.ContextReference, "AggregateTreeCosts");

				AlfaButton btn = anObject.FindButtonByName("AggregateTreeCosts");
				if (btn != null)
				{
					btn.Checked = this.bAggregateTreeCosts;
				}

				// int.MinValue marks a year that is missing or not a valid integer; parse errors
				// are ignored.
				int startYear = int.MinValue;
				int endYear = int.MinValue;

				string str = Cntx.GetStrValue(anObject.ContextReference, "StartPoint");

				if (str != "")
				{
					try
					{
						startYear = Int32.Parse(str);
					}
					catch
					{
					}
				}

				str = Cntx.GetStrValue(anObject.ContextReference, "EndPoint");
				if (str != "")
				{
					try
					{
						endYear = Int32.Parse(str);
					}
					catch
					{
					}
				}

				// Defaults: with no years given, the range is the current year to three years
				// later; only an end year E gives E-1 to E; only a start year S gives S to S+3; an
				// end before the start is raised to the start.
				if (startYear == int.MinValue)
				{
					if (endYear == int.MinValue)
					{
						startYear = DateTime.Today.Year;
					}
					else
					{
						startYear = endYear - 1;
					}
				}

				if (endYear == int.MinValue)
				{
					endYear = startYear + 3;
				}

				if (endYear < startYear)
				{
					endYear = startYear;
				}

				MonetaryManagerDef monetaryManagerDef = MonetaryManagerDef.GetDefinition(Cntx);
				// A new manager replaces the field on every load, limited to the visible monetary
				// codes of architecture costs and to the computed year range.
				MonetaryObjectManager objectManager = new MonetaryObjectManager(Cntx);
				manager = objectManager;
				objectManager.MonetaryCode = monetaryManagerDef.ArchitectureCosts.GetVisibleMonetaryCodes();
				objectManager.SetYearRange(startYear, endYear);
				MonetaryObjectManager.CheckEditButtons(anObject, monetaryManagerDef.ArchitectureCosts);
				
				AlfaReference resultCurrencyRef = Cntx.GetRefValue(anObject.ContextReference, "Currency");

				// An empty context currency falls back to the manager's default currency.
				if (resultCurrencyRef.IsEmpty)
				{
					resultCurrencyRef = objectManager.DefaultCurrency.Reference;
				}

				objectManager.UnifyCurrency = true;

				if (bAggregateTreeCosts)
				{
					// The result currency is set on the manager only when tree costs are
					// aggregated.
					objectManager.ResultCurrency = resultCurrencyRef;
				}

				bool isInShowMode = (anObject.View != null && anObject.View.ViewMode == AppViewMode.ReadOnly);

				AlfaDataSet ds = objectManager.CreateMaintenanceCostDataSet(anObject.BaseReference, isInShowMode, true, resultCurrencyRef, true);
				// The year range is published in Globals for the presentation object.
				anObject.Globals["CostStartYear"] = startYear;
				anObject.Globals["CostEndYear"] = endYear;

				if (bAggregateTreeCosts)
				{
					MonetaryManager.AggregateTreeCosts(ds);
				}

				// Kept so that OnCostValueChanged can tell that data has been loaded.
				dsCosts = ds;
				anObject.DataSet = ds;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "AggregateTreeCosts")
				{
					// The new flag is written to the context instance, which OnGetData reads on
					// the next load.
					bAggregateTreeCosts = !bAggregateTreeCosts;
					Cntx.PutValue(anObject.ContextReference, "AggregateTreeCosts", bAggregateTreeCosts);
					anObject.View.UpdateContextInstance();
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Reset first, so an action name that does not parse as a MonetaryCode leaves an
				// empty code rather than the previous one.
				anObject.Globals["MonetaryCode"] = "";
				if (Enum.TryParse(anInfo.Name, out MonetaryCode monCode))
				{
					anObject.Globals["MonetaryCode"] = anInfo.Name;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnMasterPropertyValueChanged")]
		public void OnCostValueChanged(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			if (dsCosts == null || manager == null)
			{
				return;
			}

			try
			{
				// A transaction is started only when none is active, and only that one is ended in
				// finally, with isSuccessful false if SetCosts throws.
				bool isTransactionStartedHere = Cntx.ModelSource.GetActiveTransaction() == null;
				bool isSuccessful = false;
				if (isTransactionStartedHere)
				{
					Cntx.StartTransaction();
				}

				try
				{
					manager.SetCosts(anObject.DataSet);
					isSuccessful = true;
				}
				finally
				{
					if (isTransactionStartedHere)
					{
						Cntx.EndTransaction(isSuccessful);
					}
				}

				anInfo.RescanAfterExecution = true;

				if (isSuccessful)
				{
					// After a successful save, every row, nested ones included, is marked
					// unchanged.
					foreach (AlfaDataSetRow row in anObject.DataSet.TraverseAllRows())
					{
						row.Changed = false;
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
