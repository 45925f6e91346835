/*
 * Supplies the option controls of a service cost report and builds the cost types on entry into a
 * field that is later handed to the cost type control. The year, level and cost column handlers
 * read a saved choice from the view's context object, store a default when none exists, and mark
 * the choice in the list they return. This report keeps the start year as text and selects the
 * cost column by name after sorting.
 */
namespace ITPlanSolution
{
	using System;
	using System.Globalization;
	using QuanoLix;
	using AlfaCore;
	using PrideRen;

	[AlfaClass("ViewHandler")]
	public class PROC_ServiceCostReportViewHandler : ObjectStateViewHandler
	{
		/// <summary>
		/// Assigned by OnEnterView and null before it runs.
		/// </summary>
		private AlfaDataSet dsCostTypes;
		public PROC_ServiceCostReportViewHandler() : base()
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

				// On first entry all cost types are selected and their references are saved;
				// otherwise only the saved ones are marked.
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
		public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string startYear = Cntx.GetStrValue(aView.ContextReference, "StartYear");

				// The year is kept as text, and an empty value is replaced by the current year.
				// int.Parse throws on non-numeric text, and that exception ends in the view's
				// error state.
				if (startYear == "")
				{
					startYear = DateTime.Today.Year.ToString();
					Cntx.PutValue(aView.ContextReference, "StartYear", startYear);
				}
				aCtrl.DataSet = ReportUtility.CreateYearsDataSet(Cntx, 20, int.Parse(startYear));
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
		public void OnGetAvailableLevels(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// startLevel is the number of objects reached along BelongsTo from the base
				// object.
				int startLevel = Cntx.GetAllObjectsRecursive(aView.BaseReference, "BelongsTo").Count;
				int endLevel = 20;
				int selLevel = Cntx.GetIntValue(aView.ContextReference, "Level");

				// Clamps the saved level to startLevel..20 and stores it back; for example, 3
				// ancestors with a saved level of 1 give 3.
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

			// Adds each level from start to end inclusive as text and selects the row whose number
			// equals aSelLevel.
			for (int i = aStartLevel; i <= anEndLevel; i++)
			{
				AlfaDataSetRow row = result.AddEmptyRow();
				string level = i.ToString(CultureInfo.InvariantCulture);
				row.Values[0].Set(level);

				if (i == aSelLevel)
				{
					result.Select(result.Count - 1, true);
				}
			}
			return result;
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetCostColumns(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				MonetaryColInfoArray aColArray = MonetaryColInfoArray.GetDefault();
				string refColumn = Cntx.GetStrValue(aView.ContextReference, "CostColumn");

				if (refColumn == "")
				{
					// Request is the default cost column, and it is stored so that later reads
					// find it.
					refColumn = "Request";
					Cntx.PutValue(aView.ContextReference, "CostColumn", refColumn);
				}

				AlfaDataSet aDataSet = Cntx.CreateDataSet("", "");
				aDataSet.AddColumn("Name", AlfaValueType.String, false);
				// fill list
				AlfaStrArray colCaptions = new AlfaStrArray();

				for (int i = 0; i < aColArray.Count; i++)
				{
					MonetaryColInfo colInfo = aColArray[i];
					aDataSet.AddRow(colInfo.Name);
					colCaptions.Add(colInfo.Caption);
				}

				// Captions are passed in row order, so they must be added in the same order as the
				// rows.
				CommonUtil.TranslateStringDataSet(aDataSet, colCaptions);
				aDataSet.SortByColumn("Name");
				// Selection is by value, so it still finds the saved column after the rows are
				// sorted by Name.
				aDataSet.Select(refColumn, true);
				aCtrl.DataSet = aDataSet;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
