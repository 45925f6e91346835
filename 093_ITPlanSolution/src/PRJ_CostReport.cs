/*
 * Builds a cost report for a project with one row per investment or maintenance cost type from its
 * business case. Each child project adds one column holding costs computed from its skill
 * requests; mtRowHash is looked up by cost-type reference to find the row a request adds to.
 * CreateSum then appends a total row plus Sum and Diff columns. The AggregateTreeCosts toggle is
 * stored in the context instance and, when set, rolls costs up the row tree.
 */
using System;
using System.Collections;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class PRJ_CostReport : AlfaExecutable
	{
		/// <summary>
		/// OnGetData reloads this from the context each time; OnExecuteAction flips it and writes
		/// it back.
		/// </summary>
		bool bAggregateTreeCosts = false;

		public PRJ_CostReport()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnInitObject")]
		public void OnInitObject(AlfaPresentationObject anObject)
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				anObject.DataSet = null;
				AlfaReference refBusinessCase = Cntx.GetRefValue(anObject.BaseReference, "BusinessCase");
				AlfaSql sqlProjects = new AlfaSql("Project", "Name", "Name");
				sqlProjects.Where = "Parent Contains " + anObject.BaseReference.ToSqlString();
				AlfaDataSet dsProjects = Cntx.GetDataSet(sqlProjects);
				// No business case and no child projects leave nothing to report.
				if (refBusinessCase.IsEmpty && dsProjects.Count == 0)
				{
					return;
				}
				bAggregateTreeCosts = Cntx.GetBoolValue(anObject.ContextReference, "AggregateTreeCosts");
				AlfaButton button = anObject.FindButtonByName("AggregateTreeCosts");
				if(button != null)
				{
					button.Checked = bAggregateTreeCosts;
				}
				
				BusinessCaseManager bcMngr = new BusinessCaseManager(Cntx);
				if (!refBusinessCase.IsEmpty)
				{
					bcMngr.Init(refBusinessCase);
				}
				MonetaryTypeConfig invCfg = bcMngr.MonetaryManager.GetInvestmentCostTypes("Project");
				MonetaryTypeConfig mainConfig = bcMngr.MonetaryManager.GetMaintenanceCostTypes("Project");
				// Both cost-type groups go into one configuration so both appear as rows; values
				// are converted to the default currency so the columns can be summed.
				invCfg.Merge(mainConfig);
				bcMngr.MonetaryManager.ConvertValuesToCurrency(bcMngr.Values, bcMngr.DefaultCurrency.Reference);

				Hashtable mtRowHash = new Hashtable();
				AlfaDataSet ds = bcMngr.CreateMonetaryTypeDataSet(invCfg, mtRowHash);
				for (int i = 0; i < dsProjects.Count; i++)
				{
					AlfaReference refProject = dsProjects[i].Reference;
					String strCaption = dsProjects.GetString(i, "Name");
					sqlProjects = new AlfaSql("SkillRequest", "CostType,StartDate,EndDate,Type,Count,Rate,Currency", "");
					sqlProjects.Where = "Project Contains " + refProject.ToSqlString();
					AlfaDataSet dsSkills = Cntx.GetDataSet(sqlProjects);
					// Column names are SR0, SR1 and so on, one per child project in name order.
					AddSkillRequestValues(bcMngr, dsSkills, ds, "SR" + i.ToString(), strCaption, mtRowHash);
				}
				CreateSum(ds);
				if (ds != null && bAggregateTreeCosts)
				{
					MonetaryManager.AggregateTreeCosts(ds);
				}
				anObject.DataSet = ds;
			}
			catch (Exception e)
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
					bAggregateTreeCosts = !bAggregateTreeCosts;
					Cntx.PutValue(anObject.ContextReference, "AggregateTreeCosts", bAggregateTreeCosts);
					anObject.View.UpdateContextInstance();
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Adds one Real column under the parent column info. For each skill request whose cost
		/// type has a row and whose count, rate and dates are all set (MinValue means unset), it
		/// adds man-days times rate, converted into the default currency at the start date, to that
		/// row's cell.
		/// </summary>
		private void AddSkillRequestValues(BusinessCaseManager aMngr, AlfaDataSet dsSkills, AlfaDataSet dsResult, String aColumnName, String aCaption, Hashtable mtRowHash)
		{
			AlfaDataSetColInfo parentInfo = GetParentColInfo(dsResult);
			dsResult.AddColumn(aColumnName, AlfaValueType.Real, false);
			int iColIndex = dsResult.GetColIndex(aColumnName);
			parentInfo.CreateColInfo(aCaption, iColIndex, 10);
			for (int i = 0; i < dsSkills.Count; i++)
			{
				String strTypeRef = dsSkills.GetReference(i, "CostType").ToString();
				AlfaDataSetRow mtRow = (AlfaDataSetRow)mtRowHash[strTypeRef];
				if (mtRow != null)
				{
					int iCount = dsSkills.GetInt(i, "Count");
					double dRate = dsSkills.GetReal(i, "Rate");
					DateTime dtStart = dsSkills.GetDate(i, "StartDate");
					DateTime dtEnd = dsSkills.GetDate(i, "EndDate");
					AlfaReference refCurr = dsSkills.GetReference(i, "Currency");
					if (iCount != int.MinValue && dRate != double.MinValue && dtStart != DateTime.MinValue && dtEnd != DateTime.MinValue)
					{
						String strType = dsSkills.GetString(i, "Type");
						int iMD = iCount;
						// Requests not counted in man-days are spread over working days, e.g. 14
						// days with count 2 give ceil(14*5/7)=10 times 2 = 20 man-days; a span of
						// zero or less counts as one day, giving ceil(5/7)=1.
						if (strType != SkillRequest.ManDaysType)
						{
							TimeSpan wd = dtEnd.Subtract(dtStart);
							int iDays = wd.Days;
							if (iDays <= 0)
							{
								iDays = 1;
							}
							iMD = (int)Math.Ceiling(iDays*5.0/7.0)*iCount;
						}
						double dAmount = iMD * dRate;
						dAmount = aMngr.CurrencyManager.ConvertCurrency(refCurr, aMngr.DefaultCurrency.Reference, dAmount, dtStart);
						AlfaValue value = mtRow[iColIndex];
						// The first amount sets the cell; later requests for the same cost type
						// add to it.
						if (!value.Defined())
						{
							value.Set(dAmount);
						}
						else
						{
							((AlfaRealValue)value).Datum = ((AlfaRealValue)value).Datum + dAmount;
						}
					}
				}
			}
		}

		/// <summary>
		/// Rows are expanded first so the loops reach rows nested in the tree, and collapsed again
		/// at the end.
		/// </summary>
		private void CreateSum(AlfaDataSet ds)
		{
			AlfaDataSetRow row = ds.AddEmptyRow();
			Font font = Cntx.ModelSource.GuiScheme.CaptionBarFont.CreateFont();
			row.RowInfo = new AlfaDataSetRowInfo(font);
			ds.ExpandAllRows();
			if (ds.Count > 0)
			{
				for (int i = 0; i < ds.Columns.Count; i++)
				{
					// Real columns are detected from the first row. The new total row sums every
					// row above it, skipping unset values, and a zero total leaves its cell unset.
					if (ds[0][i] is AlfaRealValue)
					{
						double dSum = 0.0;
						for (int j = 0; j < ds.Count - 1; j++)
						{
							double dValue = ds[j].GetReal(i);
							if (dValue != double.MinValue)
							{
								dSum += dValue;
							}
						}
						if (dSum != 0.0)
						{
							ds[ds.Count - 1][i].Set(dSum);
						}
					}
				}
			}
			ds.AddColumn("Sum", AlfaValueType.Real, false);
			ds.AddColumn("Diff", AlfaValueType.Real, false);
			AlfaDataSetColInfo parentInfo = GetParentColInfo(ds);
			parentInfo.CreateColInfo(SolTr.Translate("Sum"), ds.GetColIndex("Sum"), 10);
			parentInfo.CreateColInfo(SolTr.Translate("Diff."), ds.GetColIndex("Diff"), 10);
			// Column 1 is taken as the plan, and columns from index 2 up to before Sum are added
			// into Sum, with Diff = plan minus Sum; e.g. plan 5000 with 2000 and 1500 gives Sum
			// 3500 and Diff 1500. The total row gets these too.
			for (int i = 0; i < ds.Count; i++)
			{
				double dPlan = ds[i].GetReal(1);
				if (dPlan == double.MinValue)
				{
					dPlan= 0;
				}
				double dExpectedSum = 0;
				for (int j = 2; j < ds.Columns.Count - 2; j++)
				{
					double dValue = ds[i].GetReal(j);
					if (dValue != double.MinValue)
					{
						dExpectedSum += dValue;
					}
				}
				ds[i][ds.Columns.Count - 2].Set(dExpectedSum);
				ds[i][ds.Columns.Count - 1].Set(dPlan - dExpectedSum);
			}
			ds.CollapseAllRows();
		}

		/// <summary>
		/// The column info at index 2 serves as the parent under which added columns get their
		/// captions.
		/// </summary>
		private AlfaDataSetColInfo GetParentColInfo(AlfaDataSet ds)
		{
			return (AlfaDataSetColInfo)ds.Info.Columns[2];
		}
	}
}
