/*
 * Builds a comparison dashboard for a main project and the projects it is compared with: its
 * scenarios, a chosen compare project or the project that owns a baseline, picked by the view's
 * Parameters string. OnEnterView creates the currency, monetary and milestone managers, which
 * PrepareDashboard needs. PrepareDashboard loads the projects once into shared fields: the project
 * dataset, the reference list, the year range, the currency and three hashtables of per-year
 * PrjComparison totals. Each presentation handler calls it first and then draws a bar chart,
 * table, Gantt diagram or report from that state. OnUpdate clears the ready flag so the next
 * request rebuilds everything, and every handler reports exceptions on its view or presentation
 * error state.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	// ViewHandler for the Dashboards in Portfolio View
	[AlfaClass("ViewHandler")]
	public class PRJ_ComparisonDashboard_ViewHandler : Currency_ViewHandler
	{
		/// <summary>
		/// Chosen in PrepareDashboard from the context's "Currency" value, falling back to the
		/// manager's default, and used for conversions and column or axis labels.
		/// </summary>
		protected				Currency						currency;
		/// <summary>
		/// Projects from prjRefs that have both dates, ordered by Name; its row order sets the
		/// order of every chart series, table row and Gantt row.
		/// </summary>
		protected				AlfaDataSet						dsPrj;
		
		protected				CurrencyManager					curMngr;
		protected				MonetaryManager					monetaryMngr;
		protected				MilestoneManager				msMngr;
		/// <summary>
		/// Set at the start of PrepareDashboard and cleared only by OnUpdate; while it is true,
		/// every presentation request reuses the cached fields.
		/// </summary>
		protected				bool							bDashboardReady;
		
		/// <summary>
		/// The main project is always first, which OnGetEvaluations relies on when it takes
		/// evaluation types from the first entry.
		/// </summary>
		protected				AlfaRefArray					prjRefs = new AlfaRefArray();
		/// <summary>
		/// These three map a project reference to its PrjComparison. Cost and income entries exist
		/// only for projects with a business case, while resource entries exist for every row of
		/// dsPrj.
		/// </summary>
		protected				Hashtable						costHash = new Hashtable();
		protected				Hashtable						incomeHash = new Hashtable();
		protected				Hashtable						resourceHash = new Hashtable();
		
		/// <summary>
		/// int.MinValue marks "no project read yet"; once projects are read these hold the earliest
		/// start year and the latest end year.
		/// </summary>
		protected				int								iStartYear = int.MinValue;
		protected				int								iEndYear = int.MinValue;
		
		public PRJ_ComparisonDashboard_ViewHandler() 
		{
		}

		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				// The monetary manager is built from curMngr, so the currency manager must exist
				// first.
				curMngr = new CurrencyManager(Cntx);
				msMngr = new MilestoneManager(Cntx);
				msMngr.ReadXml();

				monetaryMngr = new MonetaryManager(Cntx, curMngr);
			}
			catch(Exception e )
			{
				// A failure here leaves the managers null, and later presentation handlers then
				// fail and report on their own error state.
				aView.ErrorState.Set(e);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetBaselines(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Lists the baselines owned by the view's base project, ordered by creation date,
				// so the last row is the newest.
				AlfaSql sql = new AlfaSql("Project", "CREATION_DATE", "CREATION_DATE");
				sql.Where = String.Format("BaselineOwner = '{0}'", aView.BaseReference);

				AlfaDataSet ds = Cntx.GetDataSet(sql);
				// With no baselines the stored compare project is cleared, so PrepareDashboard
				// does not add an old reference, and the control gets no dataset.
				if (AlfaDataSet.IsNullOrEmpty(ds))
				{
					// no baselines -> clear compare project
					Cntx.ClearValue(aView.ContextReference, "CompareProject");
					return;
				}
				
				AlfaReference compareProject = Cntx.GetRefValue(aView.ContextReference, "CompareProject");

				// Keeps the stored compare project selected if it is still one of the baselines.
				bool selected = false;
				for (int i=0; i<ds.Count; ++i)
				{
					if (ds[i].Reference.Equals(compareProject))
					{
						ds[i].IsSelected = true;
						selected = true;
						break;
					}
				}
				
				// select newest 
				if (!selected)
				{
					// For example, with three baselines and no match, row 2 (the newest) is
					// selected and written back as CompareProject.
					ds.Select(ds.Count-1, true);
					Cntx.PutValue(aView.ContextReference, "CompareProject", ds[ds.Count-1].Reference);
				}

				aCtrl.DataSet = ds;
			}
			catch(Exception e )
			{
				aView.ErrorState.Set(e);
			}
		}
		
		private void PrepareDashboard(IAlfaView aView)
		{
			// The flag is set before any loading, so a call that throws partway still counts as
			// prepared until OnUpdate clears it.
			if (bDashboardReady)
				return;
			
			bDashboardReady = true;
			
			// reset
			costHash.Clear();
			incomeHash.Clear();
			resourceHash.Clear();
			
			iStartYear = int.MinValue;
			iEndYear = int.MinValue;
			
			prjRefs.Clear();
			
			AlfaSql sql = null;
			
			// first ref will be the main project
			if (aView.Parameters == "Scenarios")
			{
				// parent ref (if is a scenario)
				AlfaReference parentRef = Cntx.GetRefValue(aView.BaseReference, "ScenarioOwner");
				if (parentRef.IsEmpty)
					parentRef = aView.BaseReference;
				
				// collect scenarios
				sql = new AlfaSql("Project", "Name", "Name");
				sql.Where = String.Format("ScenarioOwner = '{0}'", parentRef);
				
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				// Replaces the cleared array with the dataset's references, so the parent is
				// inserted at index 0 afterwards.
				prjRefs = ds.GetRowsReferences();
				
				prjRefs.Insert(0, parentRef);
			}
			else if (aView.Parameters == "Projects")
			{
				// "Projects" and "Project2Baseline" behave the same: the base project plus the
				// compare project picked by OnGetBaselines.
				prjRefs.Add(aView.BaseReference);
				
				AlfaReference refFromContext = Cntx.GetRefValue(aView.ContextReference, "CompareProject");
				if (!refFromContext.IsEmpty)
					prjRefs.Adjoin(refFromContext);
			}
			else if (aView.Parameters == "Project2Baseline")
			{
				prjRefs.Add(aView.BaseReference);
				
				AlfaReference refFromContext = Cntx.GetRefValue(aView.ContextReference, "CompareProject");
				if (!refFromContext.IsEmpty)
					prjRefs.Adjoin(refFromContext);
			}
			else if (aView.Parameters == "Baseline2Project")
			{
				prjRefs.Add(aView.BaseReference);
				
				// Here the base is a baseline, so the project that owns it is added as the second
				// entry.
				AlfaReference baseProject = Cntx.GetRefValue(aView.BaseReference, "BaselineOwner");
				if (!baseProject.IsEmpty)
					prjRefs.Adjoin(baseProject);
			}
			else
			{
				// Any other parameter shows only the base project.
				prjRefs.Add(aView.BaseReference);
			}
			
			// currency
			AlfaReference curRef = Cntx.GetRefValue(aView.ContextReference, "Currency");
			currency = null;
			if (!curRef.IsEmpty)
				currency = curMngr.FindCurrency(curRef);
			
			if (currency == null)
				currency = curMngr.DefaultCurrency;
			
			sql = new AlfaSql("Project", "Name,BusinessCase,StartDate,EndDate,CREATION_DATE,BaselineOwner", "Name");
			// Projects without a start or end date are dropped here, so they appear in no chart or
			// table even though they stay in prjRefs for milestones and evaluations.
			sql.Where = String.Format("(AND StartDate IS NOT NULL EndDate IS NOT NULL REFSTR IN {0})", prjRefs.ToString_AQL());
			
			dsPrj = Cntx.GetDataSet(sql);
			
			iStartYear = int.MinValue;
			iEndYear = int.MinValue;
			
			// For example, starts in 2019 and 2021 and ends in 2022 and 2024 give the range 2019
			// to 2024. If dsPrj is empty, both stay int.MinValue.
			for (int i=0; i<dsPrj.Count; ++i)
			{
				DateTime dt = dsPrj.GetDate(i, "StartDate");
				
				if (iStartYear == int.MinValue)
					iStartYear = dt.Year;
				else
					iStartYear = Math.Min(iStartYear, dt.Year);
				
				dt = dsPrj.GetDate(i, "EndDate");
				
				if (iEndYear == int.MinValue)
					iEndYear = dt.Year;
				else
					iEndYear = Math.Max(iEndYear, dt.Year);
				
				// overwrite Name with some prefix if the entry is a baseline
				if (!dsPrj.GetReference(i, "BaselineOwner").IsEmpty)
				{
					// eg. "Baseline 05.01.10" instead of just beginning date
					string name = SolTr.Translate("Baseline");
					name += " " + dsPrj.GetDate(i, "CREATION_DATE").ToShortDateString();
					dsPrj.PutValue(i, "Name", name);
				}
			}
			
			// The business case manager converts to the dashboard currency; investment and
			// maintenance cost types are merged into one cost filter, and income types form the
			// other.
			BusinessCaseManager bcMngr = new BusinessCaseManager(Cntx, monetaryMngr);
			bcMngr.SetDefaultCurrency(currency.Reference);
			
			MonetaryTypeConfig incomeConfig = bcMngr.MonetaryManager.GetIncomeTypes("Project");
			
			MonetaryTypeConfig invCostConfig = bcMngr.MonetaryManager.GetInvestmentCostTypes("Project");
			MonetaryTypeConfig maintCostConfig = bcMngr.MonetaryManager.GetMaintenanceCostTypes("Project");
			
			invCostConfig.Merge(maintCostConfig);
			
			PrjComparison item = null;
			
			for(int i=0; i<dsPrj.Count; ++i)
			{
				AlfaReference prjRef = dsPrj[i].Reference;
				dsPrj.GetString(i, "Name");
				
				AlfaReference bcRef;
				
				// business case as first
				bcRef = dsPrj.GetReference(i, "BusinessCase");
				// The same initialized business case feeds two PrjComparison objects, one filtered
				// to cost types and one to income types; each call converts the manager's values
				// to the currency again.
				if (!bcRef.IsEmpty)
				{
					bcMngr.Init(bcRef);
					
					item = new PrjComparison(prjRef, iStartYear, iEndYear);
					item.Name = dsPrj.GetString(i, "Name");
					item.CreateBusinessCaseHash(bcMngr, currency.Reference, invCostConfig);
					costHash[item.Reference] = item;
					
					item = new PrjComparison(prjRef, iStartYear, iEndYear);
					item.Name = dsPrj.GetString(i, "Name");
					item.CreateBusinessCaseHash(bcMngr, currency.Reference, incomeConfig);
					incomeHash[item.Reference] = item;
				}
				
				// Skill request costs and resource costs over the dashboard's year range are
				// combined into one dataset, converted to the currency, then summed per year.
				AlfaDataSet cmSkills = ProjectCostManager.GetSkillRequestCosts(Cntx, prjRef, iStartYear, iEndYear, new AlfaRefArray(), double.MinValue);
				AlfaDataSet cmRes = ProjectCostManager.GetResourceCosts(Cntx, prjRef, iStartYear, iEndYear, new AlfaRefArray());
				cmSkills.AddDataSet(cmRes, false);
				
				// convert currency
				monetaryMngr.ConvertValuesToCurrency(cmSkills, currency.Reference);
				
				// Every row of dsPrj gets a resource entry, even when the combined cost dataset
				// has no rows.
				item = new PrjComparison(dsPrj[i].Reference, iStartYear, iEndYear);
				item.Name = dsPrj.GetString(i, "Name");
				item.CreateResourceCostsHash(cmSkills);
				resourceHash[item.Reference] = item;
			}
		}
		
		// handle DomButton defined in the Presentation
		[AlfaMethod("ViewHandler", "OnButtonClick")]
		public void OnUpdate(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Only clears the flag; the data is rebuilt on the next presentation request that
				// calls PrepareDashboard.
				bDashboardReady = false;
			}
			catch(Exception e )
			{
				aView.ErrorState.Set(e);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetBCCosts(AlfaPresentationBusinessGraphics anObject)
		{
			try
			{
				// Runs first because the chart's currency, year range and series all come from the
				// fields it fills.
				PrepareDashboard(anObject.View);
				
				// no collaboration from this dashboard
				anObject.RootButton.RemoveChildButton("OpenCollaboration");
				
				// All series use the shared year range, so bars from different projects line up by
				// year.
				AlfaBarchartGraphics graph = CreateBarchart(currency, iStartYear, iEndYear);
				
				anObject.GraphicObject = graph;
				
				for (int i=0; i<dsPrj.Count; ++i)
				{
					// Projects without a business case have no cost entry and get no series.
					PrjComparison pc = costHash[dsPrj[i].Reference] as PrjComparison;
					if (pc != null)
						AddBarchartSerie(graph, pc, iStartYear, iEndYear, Color.DarkMagenta);
				}
			}
			catch(Exception e )
			{
				anObject.ErrorState.Set(e);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetBCIncomes(AlfaPresentationBusinessGraphics anObject)
		{
			try
			{
				PrepareDashboard(anObject.View);
				
				// no collaboration from this dashboard
				anObject.RootButton.RemoveChildButton("OpenCollaboration");
				
				AlfaBarchartGraphics graph = CreateBarchart(currency, iStartYear, iEndYear);
				
				anObject.GraphicObject = graph;
				
				// Replaces the "Costs" axis label that CreateBarchart sets.
				graph.YAxisName = SolTr.Translate("Income") + " " + currency.Symbol;
				for (int i=0; i<dsPrj.Count; ++i)
				{
					PrjComparison pc = incomeHash[dsPrj[i].Reference] as PrjComparison;
					if (pc != null)
						AddBarchartSerie(graph, pc, iStartYear, iEndYear, Color.DarkMagenta);
				}
			}
			catch(Exception e )
			{
				anObject.ErrorState.Set(e);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetResourceCosts(AlfaPresentationBusinessGraphics anObject)
		{
			try
			{
				PrepareDashboard(anObject.View);
				
				// no collaboration from this dashboard
				anObject.RootButton.RemoveChildButton("OpenCollaboration");
				
				AlfaBarchartGraphics graph = CreateBarchart(currency, iStartYear, iEndYear);
				
				anObject.GraphicObject = graph;
				
				for (int i=0; i<dsPrj.Count; ++i)
				{
					// Every dsPrj row has a resource entry, so each project gets a series unless
					// its year hash is null.
					PrjComparison pc = resourceHash[dsPrj[i].Reference] as PrjComparison;
					if (pc != null)
						AddBarchartSerie(graph, pc, iStartYear, iEndYear, Color.DarkMagenta);
				}
			}
			catch(Exception e )
			{
				anObject.ErrorState.Set(e);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetBCCostsIncomes(AlfaPresentationDataSet anObject)
		{
			try
			{
				PrepareDashboard(anObject.View);

				// no collaboration from this dashboard
				anObject.RootButton.RemoveChildButton("OpenCollaboration");
				
				// Cleared first so a failure below leaves no stale table.
				anObject.DataSet = null;
				
				AlfaDataSet ds = Cntx.CreateDataSet();
				ds.AddColumn("Project", AlfaValueType.String);
				ds.AddColumn("Cost", AlfaValueType.Real);
				ds.AddColumn("Income", AlfaValueType.Real);
				ds.AddColumn("Diff", AlfaValueType.Real);
				
				// Header of table
				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(SolTr.Translate("Project"), ds.GetColIndex("Project"));
				ds.Info.CreateColInfo(SolTr.Translate("Costs") + " " + currency.Symbol, ds.GetColIndex("Cost"));
				ds.Info.CreateColInfo(SolTr.Translate("Income") + " " + currency.Symbol, ds.GetColIndex("Income"));
				ds.Info.CreateColInfo(SolTr.Translate("Difference") + " " + currency.Symbol, ds.GetColIndex("Diff"));
				
				for (int i=0; i<dsPrj.Count; ++i)
				{
					// Rows are added in dsPrj order, so row i here matches row i of dsPrj.
					ds.AddEmptyRow(dsPrj[i].Reference);
					
					ds.PutValue(i, "Project", dsPrj.GetString(i, "Name"));
					
					double valCost = 0d;
					double valIncome = 0d;
					
					PrjComparison pc = costHash[dsPrj[i].Reference] as PrjComparison;
					if (pc != null)
					{
						valCost = pc.GetAllYearsSum();
						ds.PutValue(i, "Cost", valCost);
					}
					
					pc = incomeHash[dsPrj[i].Reference] as PrjComparison;
					if (pc != null)
					{
						valIncome = pc.GetAllYearsSum();
						ds.PutValue(i, "Income", valIncome);
					}
					
					// A missing cost or income counts as 0 and leaves its own cell empty; for
					// example, income 1200 and no business case cost gives Diff 1200.
					ds.PutValue(i, "Diff", valIncome-valCost);
				}
				
				anObject.DataSet = ds;
			}
			catch(Exception e )
			{
				anObject.ErrorState.Set(e);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetEvaluations(AlfaPresentationDataSet anObject)
		{
			try
			{
				PrepareDashboard(anObject.View);
				
				// no collaboration from this dashboard
				anObject.RootButton.RemoveChildButton("OpenCollaboration");
				
				anObject.DataSet = null;

				// Nothing to show without a main project.
				if (prjRefs.Count == 0)
					return;
				
				EvaluationManager evlMngr = new EvaluationManager(Cntx);
				// Evaluation types of the main project define the columns for every compared
				// project.
				AlfaDataSet evlds = evlMngr.GetAvaliableEvaluationTypes(prjRefs[0]);
				
				if(AlfaDataSet.IsNullOrEmpty(evlds))
					return;
				
				// Resulting dataset
				AlfaDataSet ds = Cntx.CreateDataSet();
				ds.AddColumn("Project", AlfaValueType.String);
				
				// fill dataset as a table with <none> table cells
				ds.Info = new AlfaDataSetInfo();
				// A group header with an empty caption holds the Project column, so it sits at the
				// same level as the evaluation type groups.
				AlfaDataSetColInfo dsci = ds.Info.CreateColInfo("", -1);
				dsci.CreateColInfo(SolTr.Translate("Project"), ds.GetColIndex("Project"));
				
				 // map column names and their eval types for quick access
				Hashtable colHash = new Hashtable(); // AlfaReference - int pairs
				AlfaRefArray indTypeRefs = new AlfaRefArray(); // references of evaluation that will be presented

				// Creat columns. Column for evlType include all columns for indicators that are included in this evalType.
				for (int e=0; e<evlds.Count; ++e)
				{
					// Evaluation types without indicators add no header. Each indicator gets a
					// string column under its type's header, and colHash records its index.
					EvaluationType et = evlMngr.GetEvaluationType(evlds[e].Reference);
					if ((et == null) || (et.IndicatorTypes.Count == 0))
						continue;
					
					// add object columns
					dsci = ds.Info.CreateColInfo(et.Name, -1);
					for (int i=0; i<et.IndicatorTypes.Count; ++i)
					{
						IndicatorType indType = et.IndicatorTypes[i];
						
						ds.AddColumn(indType.Name, AlfaValueType.String);
						dsci.CreateColInfo(indType.Name, (ds.Columns.Count-1)).SubType = AlfaDataSetColSubType.HotSpotRow;
						
						colHash[indType.Reference] = ds.Columns.Count-1;
						indTypeRefs.Add(indType.Reference);
					}
				}

				// filtered dataset
				AlfaSql sqlIndVal = new AlfaSql("Indicator", "Object,IndicatorType,Value", "");
				// One query fetches every non-null value for the shown indicator types and all
				// projects in prjRefs.
				sqlIndVal.Where = String.Format("(AND IndicatorType IN {0} Object IN {1} Value IS NOT NULL)", indTypeRefs.ToString_AQL(), prjRefs.ToString_AQL());
				AlfaDataSet indVal = Cntx.GetDataSet(sqlIndVal);

				// group indicators by object
				Hashtable prjHash = CreateIndicatorHash(indVal); // AlfaReference - AlfaIntArray pairs

				// fill the table
				for (int i=0; i<dsPrj.Count; ++i)
				{
					// row is created by putting the first value
					ds.AddEmptyRow(dsPrj[i].Reference);
					// Each project gets a row even when it has no indicator values.
					ds.PutValue(ds.Count-1, "Project", dsPrj.GetString(i, "Name"));

					// indicator inidices from indVal dataset
					AlfaIntArray indInd = prjHash[dsPrj[i].Reference] as AlfaIntArray;
					// No values for this project leaves its indicator cells empty.
					if (indInd == null)
						continue;
					
					for (int indIndInd=0; indIndInd<indInd.Count; ++indIndInd)
					{
						int indValIndex = indInd[indIndInd];
						AlfaReference indTypeRef = indVal.GetReference(indValIndex, "IndicatorType");
						IndicatorType it = evlMngr.GetIndicatorType(indTypeRef);
						if (it == null)
							continue;

						double val = indVal.GetReal(indValIndex, "Value");
						
						// the column for indicator value
						object colIndObj = colHash[indTypeRef];
						// Values whose indicator type has no column are skipped.
						if (colIndObj == null)
							continue;
						int indColIndex = (int)colIndObj;

						// try picture
						string indValPic = it.GetIndicatorPicture(val);
						// A picture for the value is shown as an "Icon:" cell; otherwise the
						// translated semantic value is shown as text.
						if (indValPic != "")
						{
							indValPic = "Icon:" + indValPic;
							ds[ds.Count-1][indColIndex].Set(indValPic);
						}
						else
                        {
							// no picture -> use semantic value
							ds[ds.Count-1][indColIndex].Set(it.GetSemanticValueTr(val)); 
						}
					}
				}

				anObject.DataSet = ds;
			}
			catch(Exception e )
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetProjectGantt(AlfaPresentationGanttDiagram anObject)
		{
			try
			{
				PrepareDashboard(anObject.View);
				
				// no collaboration from this dashboard
				anObject.RootButton.RemoveChildButton("OpenCollaboration");

				// Create default gantt settings
				SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, 
					SolTr.Translate("Projects Time Schedule"), "Quarterly", AlfaGanttStyle.DetailedGantt);
				
				(AlfaDataSet msDsFromObj, AlfaDataSet msDsAdHocFromObj) msRes = msMngr.GetMilestonesForObjects(prjRefs);

				AlfaDataSet msDsFromObj = msRes.msDsFromObj;
				AlfaDataSet msDsAdHocFromObj = msRes.msDsAdHocFromObj;
				Hashtable tblMs = msDsFromObj.CreateHashTableForColumn("Milestone.Object");
				Hashtable tblAdHocMs = msDsAdHocFromObj.CreateHashTableForColumn("AdHocMilestone.Object");

				MilestoneTemplateArray itemTemplates = new MilestoneTemplateArray();
				MilestoneTemplateArray adHocItemTemplates = new MilestoneTemplateArray();

				for (int i=0; i<dsPrj.Count; ++i)
				{
					AlfaReference prjRef = dsPrj[i].Reference;

					// Each project gets one Gantt row with a blue bar from its start to its end
					// date.
					AlfaRefImage refImg = new AlfaRefImage(prjRef, dsPrj.GetString(i, "Name")); 
					AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow(refImg);

					DateTime start = dsPrj.GetDate(i, "StartDate");
					DateTime end = dsPrj.GetDate(i, "EndDate");
					AlfaGanttItem projectItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, refImg, start, end);
					
					row.Items.Add(projectItem);
					projectItem.Color = System.Drawing.Color.Blue;
					projectItem.TextColor = System.Drawing.Color.White;
					
					AlfaIntArray inds;

					inds = tblMs[prjRef] as AlfaIntArray;
					if (inds != null)
					{
						// Copies only this project's milestone rows into a new dataset of the same
						// shape before building the milestone items.
						AlfaDataSet dsMs = msDsFromObj.CreateEmptyCopy(true);
						for (int msIndex=0; msIndex<inds.Count; ++msIndex)
							dsMs.Rows.Add(msDsFromObj[inds[msIndex]]);
						
						msMngr.CreateMilestoneItemsForOneObject(row, dsMs, null, true);
					}

					inds = tblAdHocMs[prjRef] as AlfaIntArray;
					if (inds != null)
					{
						AlfaDataSet dsMs = msDsAdHocFromObj.CreateEmptyCopy(true);
						for (int msIndex=0; msIndex<inds.Count; ++msIndex)
							dsMs.Rows.Add(msDsAdHocFromObj[inds[msIndex]]);
						
						msMngr.CreateAdHocMilestoneItemsForOneObject(row, dsMs, null, true);
					}
				}
				
				// The diagram spans whole years, e.g. 2019 to 2024 gives 1 January 2019 to 31
				// December 2024. It is left unset when no project was read.
				if (iStartYear != int.MinValue && iEndYear != int.MinValue)
				{
					anObject.GanttDiagram.Begin = new DateTime(iStartYear, 1, 1);
					anObject.GanttDiagram.End = new DateTime(iEndYear, 12, 31);
				}

			}
			catch(Exception e )
			{
				anObject.ErrorState.Set(e);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetArchitectureReport(AlfaPresentationDataSet anObject)
		{
			try
			{
				PrepareDashboard(anObject.View);
				
				// no collaboration from this dashboard
				anObject.RootButton.RemoveChildButton("OpenCollaboration");
				
				anObject.DataSet = null;
				
				ProjectArchitectureReport report = new ProjectArchitectureReport(Cntx);
				// The report is built from dsPrj, so it covers only projects with both dates.
				anObject.DataSet = report.CreateScenariosArchitectureReport(dsPrj);
				
			}
			catch(Exception e )
			{
				anObject.ErrorState.Set(e);
			}
		}
		
		
		/// <summary>
		/// returns a hash containing object order from the dataset
		/// </summary>
		private Hashtable CreateIndicatorHash(AlfaDataSet ds)
		{
			// AlfaReference (object) - AlfaIntArray (rows) pairs
			Hashtable ht = new Hashtable();
			
			// Groups row indexes by object; for example, rows for objects A, B, A give A→[0,2] and
			// B→[1].
			for (int i=0; i<ds.Count; ++i)
			{
				AlfaReference objRef = ds.GetReference(i, "Object");
				
				AlfaIntArray iarr = ht[objRef] as AlfaIntArray;
				if (iarr == null)
				{
					iarr = new AlfaIntArray();
					ht[objRef] = iarr;
				}
				
				iarr.Add(i);
			}
			
			return ht;
		}
		
		private AlfaBarchartGraphics CreateBarchart(Currency aCurrency, int aStart, int anEnd)
		{
			// A vertical stacked chart with cumulative values and value tags; the later axis name
			// assignments replace the earlier ones.
			AlfaBarchartGraphics graph = new AlfaBarchartGraphics();
			
			graph.XAxisName = SolTr.Translate("Years");
			graph.YAxisName = SolTr.Translate("Costs ") + aCurrency.Symbol;
			
			graph.Horizontal = false;
			graph.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Stacked;
			
			graph.WriteValues = true;
			graph.CumulativeValues = true;
			
			graph.XAxisName = SolTr.Translate("Years");
			graph.YAxisName = SolTr.Translate("Costs") + " " + aCurrency.Symbol;
			graph.ValueTagFormat = "#0";
			
			// The chart gets its own copy of the value tag text attributes.
			TextAttributes txtAtt = (TextAttributes) graph.Style.ValueTagsTextAttributes.Clone();
			graph.Style.ValueTagsTextAttributes = txtAtt;
			
			// One label per year, both ends included, e.g. 2019 to 2024 gives six labels.
			for (int year=aStart; year<=anEnd; ++year)
			{
				graph.BarchartData.Labels.Add(year.ToString(CultureInfo.InvariantCulture));
			}

			return graph;
		}
		
		private void AddBarchartSerie(AlfaBarchartGraphics aGraphicObject, PrjComparison pc, int aStart, int anEnd, Color aColor)
		{
			Hashtable htYears = pc.YearsHash;
			// A PrjComparison whose year hash was never built adds no series.
			if (htYears == null)
				return;
			
			ObjectColorMap map = aGraphicObject.GetColorMap();
			
			AlfaBarchartSerie bs = new AlfaBarchartSerie(pc.Name);
			bs.Reference = pc.Reference;
			// The series color comes from the chart's color map by reference string.
			bs.Color = map.GetObjectColor(pc.Reference.ToRefString());
			
			for (int year=aStart; year<=anEnd; ++year)
			{
				double val = 0d;
				// Years missing from the hash get Double.MinValue, so each series still has one
				// item per year label.
				object objVal = htYears[year];
				if (objVal != null)
					val = (double)objVal;
				else
					val = Double.MinValue;
				
				AlfaBarchartItem item = new AlfaBarchartItem(val);
					
				bs.Items.Add(item);
			}
				
			aGraphicObject.BarchartData.Series.Add(bs);
		}
	}
}
