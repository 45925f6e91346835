/*
 * Supplies the option controls of a business support cost report and writes defaults back to the
 * view's context object. OnEnterView builds the cost type tree into a field that OnGetCostTypes
 * later hands to its control, so the view must be entered first. The year, level, indicator and
 * cost column handlers each read a saved choice. Where needed they fall back to a default or clamp
 * the value, then mark it in the list they build.
 */
namespace ITPlanSolution
{
	using System;
	using System.Globalization;
	using QuanoLix;
	using AlfaCore;
	using PrideRen;

	[AlfaClass("ViewHandler")]
	public class PROC_BusinessSupportCostReportViewHandler : ObjectStateViewHandler
	{
		/// <summary>
		/// Assigned by OnEnterView and null until then.
		/// </summary>
		private AlfaDataSet dsCostTypes;
		public PROC_BusinessSupportCostReportViewHandler() : base()
		{
		}

		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				MonetaryManager monManager = new MonetaryManager(Cntx);
				MonetaryTypeConfig monConfig = monManager.GetMaintenanceCostTypes("Project");
				dsCostTypes = monManager.CreateTreeStyleDataSet(monConfig);
				AlfaRefArray costMCategRefs = Cntx.GetRefArrayValue(aView.ContextReference, "CostTypes");

				// With no saved cost types, every row is selected and all row references are
				// stored, so a first visit starts with all types chosen.
				if (costMCategRefs.Count == 0)
				{
					for (int i = 0; i < dsCostTypes.Count; i++)
					{
						dsCostTypes.Select(i, true);
					}

					Cntx.PutValue(aView.ContextReference, "CostTypes", dsCostTypes.GetRowsReferences());
				}
				else
				{
					for (int i = 0; i < costMCategRefs.Count; i++)
					{
						dsCostTypes.Select(costMCategRefs[i], true);
					}
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetStartYears(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				int startYear = Cntx.GetIntValue(aView.ContextReference, "StartYear");

				// int.MinValue is treated as no saved year; the current year is then used and
				// stored.
				if (startYear == int.MinValue)
				{
					startYear = DateTime.Today.Year;
					Cntx.PutValue(aView.ContextReference, "StartYear", startYear);
				}

				aCtrl.DataSet = ReportUtility.CreateYearsDataSet(Cntx, 20, startYear);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetEndYears(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				int endYear = Cntx.GetIntValue(aView.ContextReference, "EndYear");

				if (endYear == int.MinValue)
				{
					// Defaults to the year after the current one, so the default range spans the
					// current and the next year.
					endYear = DateTime.Today.Year + 1;
					Cntx.PutValue(aView.ContextReference, "EndYear", endYear);
				}

				aCtrl.DataSet = ReportUtility.CreateYearsDataSet(Cntx, 20, endYear);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetCostTypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				aCtrl.DataSet = dsCostTypes;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetCostColumns(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string refColumn = Cntx.GetStrValue(aView.ContextReference, "CostColumn");

				AlfaDataSet aDataSet = Cntx.CreateDataSet("", "");
				aDataSet.AddColumn("Name", AlfaValueType.String, false);
				// fill list
				MonetaryColInfoArray aColArray = MonetaryColInfoArray.GetDefault();
				// Stays 0 when no column matches the saved name, so the first column is selected.
				int refColIndex = 0;

				for (int i = 0; i < aColArray.Count; i++)
				{
					MonetaryColInfo colInfo = aColArray[i];

					if (refColumn == colInfo.Name)
					{
						refColIndex = i;
					}
					AlfaDataSetRow row = aDataSet.AddRow(colInfo.Name);
					// The caption is set directly as the displayed text, while the row value keeps
					// the column name.
					row[0].TranslatedDatum = colInfo.Caption;
				}
				aDataSet.Select(refColIndex, true);
				aCtrl.DataSet = aDataSet;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetIndicatorTypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				EvaluationManager evalManager = new EvaluationManager(Cntx);
				AlfaDataSet indTypes = evalManager.GetAvaliableIndicatorTypes("BusinessSupport",
					null);
				AlfaReference selIndTypeRef = Cntx.GetRefValue(
					aView.ContextReference, "IndicatorType");
				AlfaDataSet dTSet = Cntx.CreateDataSet("", "");
				dTSet.AddColumn("Name", AlfaValueType.String, false);

				for (int i = 0; i < indTypes.Count; i++)
				{
					AlfaDataSetRow row = dTSet.AddEmptyRow();
					row.Reference = indTypes[i].Reference;
					// Each row keeps the indicator type's reference and shows "Category : Name".
					dTSet.SetValue(row, "Name", indTypes.GetCombinedString(i,
						"Category,Name", " : ", true));
				}

				// A saved reference is marked only when it is not empty.
				if (!selIndTypeRef.IsEmpty)
				{
					dTSet.Select(selIndTypeRef, true);
				}
				aCtrl.DataSet = dTSet;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetAvailableLevels(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// The first level is the number of objects reached by following BelongsTo from the
				// base object.
				int startLevel = Cntx.GetAllObjectsRecursive(aView.BaseReference, "BelongsTo").Count;
				int endLevel = 20;
				int selLevel = Cntx.GetIntValue(aView.ContextReference, "Level");

				// The saved level is clamped to startLevel..20 and written back; for example, with
				// 2 ancestors a saved 0 becomes 2 and a saved 25 becomes 20.
				if (startLevel > selLevel)
				{
					selLevel = startLevel;
				}

				if (endLevel < selLevel)
				{
					selLevel = endLevel;
				}
				Cntx.PutValue(aView.ContextReference, "Level", selLevel);
				AlfaDataSet levels = CreateLevelsDataSet(startLevel, endLevel, selLevel);
				aCtrl.DataSet = levels;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		private AlfaDataSet CreateLevelsDataSet(int aStartLevel, int anEndLevel, int aSelLevel)
		{
			AlfaDataSet result = Cntx.CreateDataSet("", "");
			result.AddColumn("Level", AlfaValueType.String, false);

			// Adds one row per level, both ends inclusive, as invariant-culture text; a start of 2
			// and an end of 20 give 19 rows.
			for (int i = aStartLevel; i <= anEndLevel; i++)
			{
				AlfaDataSetRow row = result.AddEmptyRow();
				string level = i.ToString(CultureInfo.InvariantCulture);
				row.Values[0].Set(level);

				if (i == aSelLevel)
				{
					// The row just added sits at Count - 1, so that index is the one selected.
					result.Select(result.Count - 1, true);
				}
			}
			return result;
		}
	}
}
