/*
 * Builds a tree of projects in prioritization order, showing their investment and maintenance
 * costs in the context currency and a running total compared against the base object's
 * "SpendLimit". Projects come from a ProjectGroup or a Bucket, and the prioritization dataset
 * fixes their order. Each project that has a business case gets its cost-type rows from
 * BusinessCaseManager as children. Top rows carry each project's cost and the accumulated cost so
 * far, while child rows carry per-cost-type accumulations. Once the running total passes the
 * limit, that project's subtree is recoloured through SetRowInfo.
 */
using System;
using System.Collections;
using System.Drawing;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class PRJG_CostReport : AlfaExecutable
	{
		public PRJG_CostReport()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {	
             	anObject.DataSet = null;                
				string sClass = Cntx.GetClassName(anObject.BaseReference);
			
				AlfaDataSet oDS = null;
				if (sClass == "ProjectGroup")
				{
					AlfaSql oSql = new AlfaSql("Project", "Name,BusinessCase", "Name");
					oSql.Where = "ProjectGroups ContainsOR " + anObject.BaseReference.ToSqlString();
					oDS = Cntx.GetDataSet(oSql);
				}
				else if (sClass == "Bucket")
				{
					AlfaSql oSql = new AlfaSql("Project", "Name,BusinessCase", "Name");
					oSql.Where = "Bucket Contains " + anObject.BaseReference.ToSqlString();
					oDS = Cntx.GetDataSet(oSql);
				}
                                
                // When no projects match, the call ends with the dataset left null.
                if (oDS.Count == 0)
                {
                    return;
                }

                // read prioritization or define default

                ProjectPrioritizationManager Pmanager = new ProjectPrioritizationManager(Cntx);                 
                PrioScheme oScheme = Pmanager.GetSchemeFromContext(anObject.ContextReference);
                AlfaDataSet oPrioDS = Pmanager.CreatePrioritizationDataSet(anObject.BaseReference, oScheme, false);

                // read spend limit, convert

				double dLimit = Cntx.GetRealValue(anObject.BaseReference, "SpendLimit");

				// create monetary managers

				BusinessCaseManager cm = new BusinessCaseManager(Cntx);                
				MonetaryTypeConfig oMI = cm.MonetaryManager.GetInvestmentCostTypes("Project");
				MonetaryTypeConfig oMM = cm.MonetaryManager.GetMaintenanceCostTypes("Project");
				// Investment and maintenance cost types are merged into one configuration, so each
				// business case yields a single dataset covering both.
				oMI.Merge(oMM);
				Hashtable oUserSelected = new Hashtable();

				// create proto dataset

				double dAccSum = 0;
				AlfaRealArray dAccSum2 = null;

				AlfaDataSet oDS1 = Cntx.CreateDataSet("", "");
				oDS1.IsTree = true;
				oDS1.AddColumn("Project", AlfaValueType.String, false);
				oDS1.AddColumn("CostType", AlfaValueType.String, false);
				oDS1.AddColumn("Value", AlfaValueType.Real, false);
				oDS1.AddColumn("AccumulatedSum", AlfaValueType.Real, false);

				AlfaDataSetRowInfo newRowInfo = new AlfaDataSetRowInfo(oDS1.GetFont(Cntx.ModelSource.GuiScheme.CaptionBarFont));

				AlfaReference oContextCurrency = Cntx.GetRefValue(anObject.ContextReference, "Currency");
				Currency oContextCur = cm.CurrencyManager.FindCurrency(oContextCurrency);
				if (oContextCur == null)
				{
					oContextCur = cm.MonetaryManager.DefaultCurrency;
				}
				AlfaReference oCurrency = Cntx.GetRefValue(anObject.BaseReference, "Currency");
				// double.MinValue marks an unset limit. A limit stored in a different currency
				// from the context currency is converted to it, with the current year passed to
				// ConvertCurrency, so it can be compared with the converted sums.
				if (dLimit != double.MinValue && !oCurrency.IsEmpty && !oCurrency.Equals(oContextCur.Reference))
				{
					dLimit = cm.CurrencyManager.ConvertCurrency(oCurrency, oContextCur.Reference, dLimit, DateTime.Today.Year);
				}

				// Projects are visited in prioritization order. Any project that is not in the
				// group or bucket query is skipped.
				for (int i = 0; i < oPrioDS.Count; i++)
				{
					int iX = oDS.Rows.IndexOf(oPrioDS[i].Reference);
					if (iX != -1)
					{
						// Each project row starts with Value 0 and the running total so far, so a
						// project without a business case still shows the accumulated cost of the
						// projects before it.
						AlfaDataSetRow oRow = oDS1.AddEmptyRow(oDS[iX].Reference);
						oRow.RowInfo = newRowInfo;
						oDS1.SetValue(oRow, "Project", oDS.GetString(iX, "Name"));
						oDS1.SetValue(oRow, "Value", 0);
						oDS1.SetValue(oRow, "AccumulatedSum", dAccSum);
						AlfaReference oBusinessCase = oDS.GetReference(iX, "BusinessCase");
						if (!oBusinessCase.IsEmpty)
						{
							cm.Init(oBusinessCase);
							cm.SetDefaultCurrency(oContextCur.Reference);
							cm.MonetaryManager.ConvertValuesToCurrency(cm.Values, oContextCur.Reference);
							oUserSelected.Clear();

							AlfaDataSet oDS2 = cm.CreateMonetaryTypeDataSet(oMI, oUserSelected);
							oDS2.ExpandAllRows();

							// The per-row accumulators are sized from the first business case's
							// dataset. Row j of every later cost-type dataset adds into slot j, so
							// all projects are expected to share the same row layout.
							if (dAccSum2 == null)
							{
								dAccSum2 = new AlfaRealArray(oDS2.Count);
                                for (int j = 0; j < oDS2.Count; j++)
                                {
                                    dAccSum2.Add(0);
                                }
							}

							oDS2.InsertColumn(0, "Project", AlfaValueType.String, false);
							oDS2.AddColumn("AccumulatedSum", AlfaValueType.Real, false);
							double dSum = 0;
							for (int j = 0; j < oDS2.Count; j++)
							{
								if (oDS2[j].Parent == null)
								{
									// Only top-level cost-type rows are attached to the project
									// row, and their child rows come along in the subtree.
									oRow.AddRow(oDS2[j]);
								}
								// Missing values come back as double.MinValue and are left out of
								// both sums. For example, values 10, unset and 5 add 15 to dSum
								// and add to slots 0 and 2 only.
								double d = oDS2.GetReal(j, "BusinessCase");
								if (d != double.MinValue)
								{
									dAccSum2[j] += d;
									dSum += d;
								}
								oDS2.SetValue(j, "AccumulatedSum", dAccSum2[j]);
							}
							if (dSum != double.MinValue)
							{
								oDS1.SetValue(oRow, "Value", dSum);
								dAccSum += dSum;
							}
							oDS1.SetValue(oRow, "AccumulatedSum", dAccSum);
							oDS2.CollapseAllRows();
						}

						// The check uses the running total after this project, so the first
						// project that crosses the limit and every project after it are
						// highlighted.
						if (dLimit != double.MinValue && dAccSum > dLimit)
						{
							AlfaDataSetRowInfo redRowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Bisque);
							SetRowInfo(oRow, redRowInfo);
						}
					}
					
				}

				oDS1.Info = new AlfaDataSetInfo();
				oDS1.Info.CreateColInfo(SolTr.Translate("Project"), 0, 30);
				oDS1.Info.CreateColInfo(SolTr.Translate("Cost Type"), 1, 30);
				oDS1.Info.CreateColInfo(SolTr.Translate("Cost ") + oContextCur.Symbol, 2, 20);
				oDS1.Info.CreateColInfo(SolTr.Translate("Accumulated Cost ") + oContextCur.Symbol, 3, 20);

				int iT = oDS1.EnumerateLevels();
				oDS1.Info.TreeLevel = iT + 1;

				anObject.DataSet = oDS1;

            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
		}

		/// <summary>
		/// Recursively gives a row and all its descendants the background colour of aRowInfo. A row
		/// that already has RowInfo keeps its own foreground colour and font and only takes the new
		/// background.
		/// </summary>
		private void SetRowInfo(AlfaDataSetRow aRow, AlfaDataSetRowInfo aRowInfo)
		{
			if (aRow.RowInfo == null)
			{
				aRow.RowInfo = aRowInfo;
			}
			else
			{
				AlfaDataSetRowInfo oRowInfo = new AlfaDataSetRowInfo(aRow.RowInfo.FgColor, aRowInfo.BgColor, aRow.RowInfo.Font);
				aRow.RowInfo = oRowInfo;
			}
			if (aRow.Rows != null)
			{
                for (int i = 0; i < aRow.Rows.Count; i++)
                {
					AlfaDataSetRow oRow = aRow.Rows[i];
					SetRowInfo(oRow, aRowInfo);
                }
			}
		}
	}
}
