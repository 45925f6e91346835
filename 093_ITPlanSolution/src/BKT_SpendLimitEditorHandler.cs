/*
 * Shows a budget's spend limits as one row per fiscal year and saves edits back to SpendLimit
 * instances. When the budget has business cases with both dates set, OnEnterView builds rows
 * spanning the earliest start to the latest end fiscal year, reusing stored limits inside that
 * span and adding default-currency rows for the rest; otherwise the stored limits are shown as
 * they are. OnGetDataSet hands the grid to the view and OnExitView writes changed rows.
 */
using System;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class BKT_SpendLimitEditorHandler : AlfaExecutable
	{
		CurrencyManager curManager;
		/// <summary>
		/// Built by OnEnterView and read by OnGetDataSet and OnExitView, so both rely on
		/// OnEnterView having run first.
		/// </summary>
		AlfaDataSet dsLimits;
		
		public BKT_SpendLimitEditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				curManager = new CurrencyManager(Cntx);
				MonetaryManagerDef mmgrDef = MonetaryManagerDef.GetDefinition(Cntx);
				
				//Load all the SpendLimits of this Budget
				AlfaSql sqlLimits = new AlfaSql("SpendLimit", "Year,Value,Currency", "Year");
				sqlLimits.Where = "Object = " + aView.BaseReference.ToSqlString();
				AlfaDataSet dsSpendLimits = Cntx.GetDataSet(sqlLimits);
				
				//Load all the BusinessCases in the budget period
				ProjectPrioritizationManager pmgr = new ProjectPrioritizationManager(Cntx);
				// Only BusinessCase references of the budget's grouped projects count; empty ones
				// are dropped before deciding whether a year span exists.
				AlfaRefArray budgetProjects = pmgr.GetGroupProjects(aView.BaseReference, "BusinessCase", "").GetColumnRefArray("BusinessCase");
				budgetProjects.RemoveEmpty();
				if(budgetProjects.Count == 0)
					dsLimits = dsSpendLimits;
				else
				{
					AlfaDataSet dsProjProps = Cntx.GetDataSet(budgetProjects, "StartDate,EndDate", "");

					//Find the Year interval
					int yearMin = Int32.MaxValue;
					int yearMax = Int32.MinValue;
					for(int i=0 ; i<dsProjProps.Count ; i++)
					{
						DateTime dtStart = dsProjProps.GetDate(i, "StartDate");
						DateTime dtEnd = dsProjProps.GetDate(i, "EndDate");
						// A project missing either date adds nothing to the span; when no project
						// has both dates, the sentinels stay unchanged and the stored limits are
						// used as they are.
						if(dtStart == DateTime.MinValue || dtEnd == DateTime.MinValue)
							continue;
						
						int y1 = mmgrDef.FiscalYearDef.GetFiscalYear(dtStart);
						int y2 = mmgrDef.FiscalYearDef.GetFiscalYear(dtEnd);
						
						if(yearMin > y1)
							yearMin = y1;
						if(yearMax < y2)
							yearMax = y2;
					}
					//Create the new spendlimits ds, based on the years interval
					if(yearMin != Int32.MaxValue && yearMax != Int32.MinValue)
					{
						dsLimits = Cntx.CreateDataSet("", "");
						dsLimits.AddColumn("Year", AlfaValueType.Integer, false);
						dsLimits.AddColumn("Value", AlfaValueType.Real, false);
						dsLimits.AddColumn("Currency", AlfaValueType.Reference, false);
						// Maps each kept year to its row index in dsSpendLimits; Hashtable.Add
						// throws on a second limit for the same year, which ends up in the view's
						// error state.
						Hashtable hyears = new Hashtable();
						for(int i=0 ; i<dsSpendLimits.Count ; i++)
						{
							int year = dsSpendLimits.GetInt(i, "Year");
							// Stored limits outside the span are deleted here, while the view is
							// being entered.
							if(year < yearMin || year > yearMax)
								//Delete the instance because the year is not associated with any project
								Cntx.DeleteInstance(dsSpendLimits[i].Reference);
							else
								hyears.Add(year, i);
						}
						
						// For a span of fiscal years 3 to 5 with stored limits for years 2 and 4:
						// year 2 was deleted above, years 3 and 5 get new rows and year 4 reuses
						// its stored row, giving three rows in year order.
						for(int i=yearMin ; i<=yearMax ; i++)
						{
							if(hyears[i] != null)
							{
								int ind = (int)hyears[i];
								dsLimits.Rows.Add(dsSpendLimits.Rows[ind]);
							}
							else
							{
								AlfaDataSetRow row = dsLimits.AddEmptyRow();
								dsLimits.SetValue(row, "Year", i);
								dsLimits.SetValue(row, "Currency", curManager.DefaultCurrency.Reference);
							}
						}
					}
					else
						dsLimits = dsSpendLimits;
				}
				
				AlfaDataSetInfo dsi = new AlfaDataSetInfo();
				dsi.CreateColInfo(SolTr.Translate("Year"), dsLimits.GetColIndex("Year"), 20, true);
				dsi.CreateColInfo(SolTr.Translate("Currency"), dsLimits.GetColIndex("Currency"), 20, false).Range = curManager.CreateSymbolsDataSet(null);
				dsi.CreateColInfo(SolTr.Translate("Spend Limit"), dsLimits.GetColIndex("Value"), 20, false);
				dsLimits.Info = dsi;
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		/// <summary>
		/// The method which populates the ds
		/// </summary>
		/// <param name="anObject">The source presentation object</param>
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetDataSet(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = dsLimits;
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		/// <summary>
		/// The save event handler
		/// </summary>
		/// <param name="aView">The source view</param>
		/// <param name="bRes">Flag to indicate if the operation was accepted or rejected</param>
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			try
			{
				if(!bRes)
					return;
				for(int i=0 ; i<dsLimits.Count ; i++)
				{
					// Only rows marked as changed are written.
					if(!dsLimits[i].Changed)
						continue;
					int year = dsLimits.GetInt(i, "Year");
					double val = dsLimits.GetReal(i, "Value");
					AlfaReference curRef = dsLimits.GetReference(i, "Currency");
					AlfaReference limitRef = dsLimits[i].Reference;
					AlfaInstance limitInst = null;
					// An empty reference marks a row with no stored instance, such as a year row
					// added on entry; the new SpendLimit is linked to the budget through Object
					// and gets its Year, which is never rewritten for existing instances.
					if(limitRef.IsEmpty)
					{
						limitInst = Cntx.CreateInstance("SpendLimit");
						limitRef = limitInst.Reference;
						Cntx.AddRelation(limitRef, "Object", aView.BaseReference);
						Cntx.PutValue(limitInst, "Year", year);
					}
					else
					{
						limitInst = Cntx.GetInstanceForUpdate(limitRef);
					}
					if(limitInst == null)
						throw new AlfaSolutionException(SolTr.Translate("The object has not been found."));
					
					Cntx.PutValue(limitInst, "Value", val);
					Cntx.PutValue(limitInst, "Currency", curRef);
				}
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
