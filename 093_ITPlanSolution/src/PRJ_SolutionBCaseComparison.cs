/*
 * Shows the business cases of a project's solutions side by side, per year. OnGetData finds the
 * Project rows whose SolutionOf contains the base reference and takes the year range spanned by
 * their business cases. It computes each business case with BusinessCaseManager and copies each
 * year's values into one dataset that has a column per year and solution. RestructureDataSet turns
 * the manager's empty layout into that shape and builds the two-level column headers. The
 * AggregateTreeCosts toggle is stored in the context instance and read back on each OnGetData.
 */
using System;
using System.Text;
using System.CodeDom;

using QuanoLix;

using AlfaCore;
using PrideRen;
using System.Globalization;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class PRJ_SolutionBCaseComparison : AlfaExecutable
	{
		/// <summary>
		/// Mirrors the AggregateTreeCosts value of the context instance; OnGetData reloads it and
		/// OnExecuteAction flips it.
		/// </summary>
		private bool bAggregateTreeCosts;
		
		public PRJ_SolutionBCaseComparison()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
        anObject.DataSet = null;
				this.bAggregateTreeCosts = cntx.GetBoolValue(anObject.ContextReference, "AggregateTreeCosts");

				// The button's checked state is synchronised with the stored flag on every load.
				AlfaButton aggregateCosts = anObject.FindButtonByName("AggregateTreeCosts");
				if (aggregateCosts != null)
					aggregateCosts.Checked = this.bAggregateTreeCosts;
				// Find solutions for this project
				AlfaSql slnSql = new AlfaSql("Project", "Name,BusinessCase", "Name");
				slnSql.Where = "SolutionOf Contains " + anObject.BaseReference.ToSqlString();
				AlfaDataSet dsSlns = cntx.GetDataSet(slnSql);
				// Solutions without a business case add no reference; if none has one, no dataset
				// is shown.
				AlfaRefArray aBCases = dsSlns.GetColumnRefArray("BusinessCase");
				if (aBCases.Count == 0)
					return;
				AlfaDataSet dsBCases = cntx.GetDataSet(aBCases, "StartDate,EndDate", "");

				// Find common range of years
				int iStart = DateTime.MaxValue.Year;
				// Starting from the extreme years, iStart ends at the earliest StartDate year and
				// iEnd at the latest EndDate year; MinValue dates count as unset. Example: one
				// case from year 1 to year 3 and another from year 2 to year 5 give the range 1 to
				// 5.
				int iEnd = DateTime.MinValue.Year;
				for (int i = 0; i < dsBCases.Count; i++)
				{
					DateTime dtStart = dsBCases.GetDate(i, "StartDate");
					if (dtStart != DateTime.MinValue)
					{
						if (dtStart.Year < iStart)
							iStart = dtStart.Year;
					}
					dtStart = dsBCases.GetDate(i, "EndDate");
					if (dtStart != DateTime.MinValue)
					{
						if (dtStart.Year > iEnd)
							iEnd = dtStart.Year;
					}
				}
				// If no case has a start, or no case has an end, there is no range and nothing is
				// shown.
				if (iStart == DateTime.MaxValue.Year || iEnd == DateTime.MinValue.Year)
					return;
			
				AlfaDataSetArray aDataSets = new AlfaDataSetArray();
				BusinessCaseManager bcMngr = new BusinessCaseManager(cntx);
				// Every dataset built below uses this one common year range, so all solutions
				// share the same year columns.
				bcMngr.StartYear = iStart;
				bcMngr.EndYear = iEnd;
				// Create empty dataset
				AlfaDataSet dsSrc = bcMngr.CreateEmptyPresentationDataSet(true, true, false);
				// Create legend
				bcMngr.CreateLegend(anObject);

				// aDataSets is filled in dsBCases row order, so the index j found by IndexOf below
				// selects the matching computed dataset.
				for (int i = 0; i < dsBCases.Count; i++)
				{
					bcMngr.Init(dsBCases[i].Reference);
					AlfaDataSet ds = bcMngr.CreatePresentationDataSet(true, false);
					bcMngr.Calculate(ds);
					ds.ExpandAllRows();
					aDataSets.Add(ds);
				}

				RestructureDataSet(dsSrc, dsSlns, iStart, iEnd);
				// Rows are expanded so that nested rows can be addressed by index during the copy;
				// they are collapsed again before display.
				dsSrc.ExpandAllRows();
				for (int i = 0; i < dsSlns.Count; i++)
				{
					string sName = dsSlns.GetString(i, "Name");
					AlfaReference refBCase = dsSlns.GetReference(i, "BusinessCase");
					if (refBCase.IsEmpty)
						continue;
					// A solution whose business case is not among the loaded rows is skipped.
					int j = dsBCases.Rows.IndexOf(refBCase);
					if (j == -1)
					continue;

					AlfaDataSet ds = aDataSets[j];
					for (int k = iStart; k <= iEnd; k++)
					{
						string sYear = k.ToString();
						if (ds.GetColIndex(sYear) == -1)
							continue;
						// The target column is the year followed by the solution index, so year
						// column "Y" for the third solution (i = 2) becomes "Y2". Values are
						// copied row by row by index, which relies on each computed dataset having
						// the same row layout as dsSrc.
						string sDestCol = sYear + i;
						// Restructure data
						for (int l = 0; l < ds.Count; l++)
							dsSrc.SetValue(l, sDestCol, ds.GetValue(l, sYear));
					}
				}
				dsSrc.CollapseAllRows();

				// Aggregate costs in project tree
				if (bAggregateTreeCosts)
					MonetaryManager.AggregateTreeCosts(dsSrc);

				anObject.DataSet = dsSrc;
			}
			catch(Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}


		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "AggregateTreeCosts")
				{
					// The new value is written to the context instance, so the next OnGetData
					// reads it and aggregates or skips accordingly.
					this.bAggregateTreeCosts = !this.bAggregateTreeCosts;
					cntx.PutValue(anObject.ContextReference, "AggregateTreeCosts", this.bAggregateTreeCosts);
					anObject.View.UpdateContextInstance();
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Reshapes the manager's empty dataset. Each year column Y is renamed Y0 and its YRef
		/// column is removed. Then currency columns Y1 to Yn-1 are inserted right after Y0, one for
		/// each further solution. Example with three solutions: Y becomes Y0, Y1 and Y2.
		/// </summary>
		private void RestructureDataSet(AlfaDataSet ds, AlfaDataSet dsSolutions, int iStart, int iEnd)
		{
			ds.SortColumns.Clear();
			// Modify columns  
			for (int i = iStart; i <= iEnd; i++)
			{
				string sCol = i.ToString(CultureInfo.InvariantCulture);
				ds.RenameColumn(sCol, sCol + "0");
				ds.RemoveColumn(sCol + "Ref");
			}
			for (int i = iStart; i <= iEnd; i++)
			{
				string sCol = i.ToString(CultureInfo.InvariantCulture);
				string sNewCol = sCol + "0";
				int iIndex = ds.GetColIndex(sNewCol);
				if (iIndex == -1)
					continue;
				// Insert additional columns
				for (int j = 1; j < dsSolutions.Count; j++)
					ds.InsertColumn(iIndex + j, sCol + j.ToString(), AlfaValueType.Currency, false);
			}

			// Modify colinfo
			int iPrevTreeLevel = ds.Info.TreeLevel;
			// Column info is rebuilt from scratch; only the tree level is kept, and the first
			// column stays fixed.
			ds.Info = new AlfaDataSetInfo();
			ds.Info.FixedColCount = 1;
			ds.Info.TreeLevel = iPrevTreeLevel;
			// Currency values in ...
			AlfaDataSetColInfo year0Info = ds.Info.CreateColInfo(string.Format(SolTr.Translate("Currency values in {0}"), cntx.CustomUnitManager.MonetaryUnit), -1, 40);
			year0Info.CaptionAlignment = HorizontalAlignment.Left;
			year0Info = year0Info.CreateColInfo("", -1);
			year0Info = year0Info.CreateColInfo("", 0);
			// Years
			year0Info = ds.Info.CreateColInfo(SolTr.Translate("Years"), -1);
			for (int i = iStart; i <= iEnd; i++)
			{
				string sYear = i.ToString();
				AlfaDataSetColInfo yearInfo = year0Info.CreateColInfo(sYear, -1, 30, true);
				for (int j = 0; j < dsSolutions.Count; j++)
				{
					string sSln = dsSolutions.GetString(j, "Name");
					string sCol = sYear + j.ToString();
					yearInfo.CreateColInfo(sSln, ds.GetColIndex(sCol), 14, true);
				}
			}
		}
	}
}
