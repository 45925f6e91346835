/*
 * Builds a tree-shaped cost report that puts business support rows under the axis objects of a
 * hierarchy and spreads each supported object's yearly costs across the supports or services that
 * share it. OnEnterView must run first: it loads the monetary definition, the cost type tree and
 * the selected types, then lets a subclass fill dsObjects through LoadObjects. GetSupportDataSet
 * is the other subclass hook and supplies the support rows for a year. OnGetPresentationData
 * copies dsObjects, adds one real column per selected cost type, distributes the monetary values
 * into new sub-rows, then rolls them up into parent rows and the "BSCost" total. The two
 * aggregation flags live both in fields and in the view context, and SetButtonState and
 * OnExecuteAction keep them in step.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class BaseBusinessSupportCostHierarchy : ObjectStateViewHandler
	{

		/// <summary>
		/// When true, each selected cost type whose reference list has more than one entry gets an
		/// extra aggregated column in OnGetPresentationData.
		/// </summary>
		protected bool bAggregateTreeCosts = false;
		/// <summary>
		/// When true, sub-row costs are rolled up once over the whole tree at the end; when false,
		/// each support row is added into its axis row as it is built.
		/// </summary>
		protected bool bAggregateObjectCosts = true;
		protected AlfaDataSet dsCostTypes = null;

		/// <summary>
		/// Object hierarchy that OnGetPresentationData copies as the skeleton of every
		/// presentation.
		/// </summary>
		protected AlfaDataSet dsObjects = null;
		protected AlfaRefArray objRefs = new AlfaRefArray();
		/// <summary>
		/// mmDef and mm are set in OnEnterView and read by OnGetPresentationData, so presentation
		/// fails if OnEnterView has not run.
		/// </summary>
		protected MonetaryManagerDef mmDef;
		protected MonetaryManager mm;

		protected string axisColumnName = "AxisName";
		protected string axisColumnCaption = "AxisName";
		protected string nameColumnCaption = "Name";

		//=============================================================
		public BaseBusinessSupportCostHierarchy()
		{
		}

		protected virtual void LoadObjects(AlfaReference aBaseRef)
		{
		}


		protected virtual AlfaDataSet GetSupportDataSet(AlfaPresentationObject anObject, int aYear)
		{
			return null;
		}

		//=============================================================
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				mmDef = MonetaryManagerDef.GetDefinition(Cntx);
				mm = new MonetaryManager(Cntx);

				MonetaryTypeConfig mtCfg = mm.GetMaintenanceCostTypes("Project");
				dsCostTypes = mm.CreateTreeStyleDataSet(mtCfg);

				AlfaRefArray costTypes = Cntx.GetRefArrayValue(aView.ContextReference, "CostTypes");
				// With no stored selection, every cost type is selected and the full set is
				// written back, so OnGetPresentationData later sees all types rather than none.
				if (costTypes.Count == 0)
				{
					for (int i = 0; i < dsCostTypes.Count; i++)
						dsCostTypes.Select(i, true);

					Cntx.PutValue(aView.ContextReference, "CostTypes", dsCostTypes.GetRowsReferences());
				}
				else
				{
					for (int i = 0; i < costTypes.Count; i++)
						dsCostTypes.Select(costTypes[i], true);
				}

				// LoadObjects does nothing in this class, so dsObjects stays as it was unless a
				// subclass fills it.
				LoadObjects(aView.BaseReference);
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}


		//=============================================================
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetStartYears(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				int startYear = Cntx.GetIntValue(aView.ContextReference, "StartYear");
				// Int32.MinValue is how an unset integer context value reads; the current year is
				// stored so that later reads agree.
				if (startYear == System.Int32.MinValue)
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
		public void OnGetCostTypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Hands over dsCostTypes as built and selected in OnEnterView; it is still null if
				// OnEnterView has not run.
				aCtrl.DataSet = dsCostTypes;
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		//=============================================================
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetCostColumns(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string columnName = Cntx.GetStrValue(aView.ContextReference, "CostColumn");

				AlfaDataSet dsRes = Cntx.CreateDataSet("", "");
				dsRes.AddColumn("Name", AlfaValueType.String, false);

				MonetaryColInfoArray cols = MonetaryColInfoArray.GetDefault();
				// Row 0 stays selected when the stored CostColumn is empty or matches no default
				// column.
				int selectedRow = 0;
				for (int i = 0; i < cols.Count; i++)
				{
					MonetaryColInfo col = cols[i];
					if (columnName == col.Name)
						selectedRow = i;
					// The row keeps the column Name, which is what CostColumn stores, while the
					// user sees the Caption.
					dsRes.AddRow(col.Name)[0].TranslatedDatum = col.Caption;
				}
				dsRes.Select(selectedRow, true);

				aCtrl.DataSet = dsRes;
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		//=============================================================
		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "AggregateTreeCosts":
						// The flipped value is persisted so that SetButtonState reads the same
						// value on the next presentation, and UpdateContextInstance then refreshes
						// the view.
						bAggregateTreeCosts = !bAggregateTreeCosts;
						Cntx.PutValue(anObject.ContextReference, "AggregateTreeCosts", bAggregateTreeCosts);
						anObject.View.UpdateContextInstance();
						break;
					case "AggregateObjectCosts":
						bAggregateObjectCosts = !bAggregateObjectCosts;
						Cntx.PutValue(anObject.ContextReference, "AggregateObjectCosts", bAggregateObjectCosts);
						anObject.View.UpdateContextInstance();
						break;
					default:
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		//=============================================================
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetPresentationData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Cleared first so that an exception further down leaves no stale data set on the
				// object.
				anObject.DataSet = null;

				string presentationClassName = Cntx.GetClassName(anObject.BaseReference);

				// Refreshes both aggregation fields from the context before they steer the column
				// layout below.
				SetButtonState(anObject);

				// This local mm handles currency, value reading and conversion, while the field mm
				// from OnEnterView still provides the cost type configuration below.
				MonetaryManager mm = new MonetaryManager(Cntx);

				AlfaReference currencyReference = Cntx.GetRefValue(anObject.ContextReference, "Currency");
				mm.SetDefaultCurrency(currencyReference);
				Currency currency = mm.DefaultCurrency;

				int startYear = Cntx.GetIntValue(anObject.ContextReference, "StartYear");
				// Unlike OnGetStartYears, the defaulted year is not written back here.
				if (startYear == System.Int32.MinValue)
				{
					startYear = DateTime.Today.Year;
				}

				string costColumn = Cntx.GetStrValue(anObject.ContextReference, "CostColumn");
				AlfaRefArray selCostTypes = Cntx.GetRefArrayValue(anObject.ContextReference, "CostTypes");

				// costColumnsByCostType maps each selected type to its own column;
				// aggregatedCostColumnSetByType maps a type to its aggregated column and all its
				// type references; costColsByType holds the column per type that feeds the total.
				Hashtable costColumnsByCostType = new Hashtable();
				Dictionary<AlfaReference, Tuple<int, AlfaRefArray>> aggregatedCostColumnSetByType =
					new Dictionary<AlfaReference, Tuple<int, AlfaRefArray>>();
				Dictionary<AlfaReference,int> costColsByType = new Dictionary<AlfaReference, int>();
				MonetaryTypeArray mtArr = new MonetaryTypeArray();
				if (selCostTypes.Count > 0)
				{
					mtArr = this.mm.GetMaintenanceCostTypes("Project").GetMonetaryTypes(selCostTypes);
					mtArr.SortByName();
				}

				AlfaSql sql = null;

				AlfaDataSet dsProcesses = Cntx.CreateDataSet();
				dsProcesses.CopyFrom(this.dsObjects);
				// Built before the new columns are added; it lets each support row be hung under
				// the row of its axis object.
				Hashtable objectStructureHash = CreateStructureHash(dsProcesses);
				//---------------------------------------------------
				dsProcesses.AddColumn(axisColumnName, AlfaValueType.String, false);
				dsProcesses.AddColumn("Application", AlfaValueType.String, false);
				dsProcesses.AddColumn("AllBSCount", AlfaValueType.Integer, false);
				if (mmDef.BusinessSupportServiceCosts)
				{
					dsProcesses.AddColumn("Service", AlfaValueType.String, false);
				}
				dsProcesses.AddColumn("BSCost", AlfaValueType.Real, false);
				//---------------------------------------------------
				for (int i = 0; i < mtArr.Count; i++)
				{
					MonetaryType mt = mtArr[i];
					// Columns are named by position in the name-sorted mtArr, so the third
					// selected type gets "BSCost2".
					string columnName = "BSCost" + i.ToString();
					dsProcesses.AddColumn(columnName, AlfaValueType.Real, false);
					int idx = dsProcesses.Columns.Count - 1;
					costColumnsByCostType.Add(mt.Reference, idx);
					costColsByType.Add(mt.Reference, idx);
				}

				if (bAggregateTreeCosts)
				{
					for (int i = 0; i < mtArr.Count; i++)
					{
						MonetaryType mt = mtArr[i];
						AlfaRefArray allTypeRefs = new AlfaRefArray();
						mt.GetAllTypeReferences(allTypeRefs);
						// A type whose reference list holds only one entry gets no aggregated
						// column and keeps its own column in the total.
						if (allTypeRefs.Count == 1)
						{
							continue;
						}
						string columnName = "AggBSCost" + i.ToString();
						dsProcesses.AddColumn(columnName, AlfaValueType.Real, false);
						int idx = dsProcesses.Columns.Count - 1;
						aggregatedCostColumnSetByType.Add(mt.Reference, new Tuple<int, AlfaRefArray>(idx, allTypeRefs));
						// Swaps the plain column for the aggregated one in the total, so a type's
						// cost is not counted both ways.
						costColsByType[mt.Reference] = idx;
					}
				}
				//---------------------------------------------------
				dsProcesses.Info = new AlfaDataSetInfo();
				string costColCaption = SolTr.Translate("Currency values in {0}");
				string currencyCaption = currency.Symbol;
				// The header group shows the currency symbol over the descriptive columns; i2
				// counts up in the order the columns exist, so the optional Service column shifts
				// every later index by one.
				AlfaDataSetColInfo supportColInfo = dsProcesses.Info.CreateColInfo(
					string.Format(costColCaption, currencyCaption), -1, 40);
				supportColInfo.Height = 1;
				supportColInfo.CaptionAlignment = HorizontalAlignment.Center;
				AlfaDataSetColInfo costColInfo = dsProcesses.Info.CreateColInfo("", -1);
				int i2 = 0;
				supportColInfo.CreateColInfo(nameColumnCaption, i2++, 60);
				supportColInfo.CreateColInfo(axisColumnCaption, i2++, 30);
				supportColInfo.CreateColInfo(SolTr.Translate("Application"), i2++, 30);
				supportColInfo.CreateColInfo(SolTr.Translate("Business Support Number"), i2++, 10);
				if (mmDef.BusinessSupportServiceCosts)
				{
					supportColInfo.CreateColInfo(SolTr.Translate("Business Service"), i2++, 20);
				}
				costColInfo.CreateColInfo(SolTr.Translate("Total Costs"), i2++, 15);
				for (int i = 0; i < mtArr.Count; i++)
				{
					MonetaryType mt = mtArr[i];
					costColInfo.CreateColInfo(mt.Name, i2++, 15);
				}
				//---------------------------------------------------
				anObject.DataSet = dsProcesses;
				dsProcesses.IsTree = true;
				dsProcesses.Info.TreeLevel = dsProcesses.EnumerateLevels() + 1;
				// With no cost type selected, only the bare hierarchy and headers are shown.
				if (mtArr.Count == 0)
				{
					return;
				}

				AlfaDataSet dsBase = GetSupportDataSet(anObject, startYear);

				// Each distinct Application reference in the support rows becomes one object whose
				// costs are read; with none, there is nothing to distribute.
				AlfaStrArray objStrArr = dsBase.GetColumnStrArray("Application.RefStr", false);
				objStrArr.RemoveDuplications();
				AlfaRefArray objects = new AlfaRefArray(objStrArr);
				if (objects.Count == 0)
				{
					return;
				}
				mm.Objects.Set(objects);
				// Start and end are the same year, so only that year's values are read before
				// being converted to the chosen currency.
				mm.StartYear = startYear;
				mm.EndYear = startYear;

				AlfaDataSet ds = mm.ReadValues();
				mm.ConvertValuesToCurrency(ds, currency.Reference);

				MonetaryValueHash mvHash = new MonetaryValueHash(ds);
				mvHash.Fill();

				//---------------------------------------------------
				string columns = "Object";
				if (mmDef.BusinessSupportServiceCosts)
				{
					columns += ",BusinessServices";
				}
				sql = new AlfaSql("BusinessSupport", columns, "");
				// Picks supports of these objects whose StartDate to EndDate range overlaps the
				// year, so a support ending mid-year still counts for that year.
				string where = "(AND Object ContainsOR " + objects.ToSqlString() +
					" StartDate <= '" + Cntx.GetDateSqlString(mmDef.GetYearEnd(startYear)) +
					"' EndDate >= '" + Cntx.GetDateSqlString(mmDef.GetYearStart(startYear)) + "')";
				sql.Where = where;
				AlfaDataSet dsBusinessSupports = Cntx.GetDataSet(sql);
				// Keyed by the Object value; each entry is the list of BusinessSupport row indexes
				// for that object, that is, its supports active in the year.
				Hashtable objectByBusinessSupport = dsBusinessSupports.CreateHashTableForColumn("Object");
				int businssSupportServiceCol = dsBusinessSupports.Columns.IndexOf("BusinessServices");

				AlfaDataSet dsService = null;
				Hashtable servicesByObject = null;
				if (mmDef.BusinessSupportServiceCosts)
				{
					sql = new AlfaSql("BusinessService", "Name,Caption,Object,CostCoverage", "Object,Name");
					sql.Where = "Object ContainsOR " + objects.ToSqlString();
					dsService = Cntx.GetDataSet(sql);
					BusinessServiceManager.ReplaceNameWithCaption(Cntx, dsService, "Name", "Caption");
					servicesByObject = dsService.CreateHashTableForColumn("Object");
				}
				//---------------------------------------------------
				AlfaRealArray realArr = new AlfaRealArray();
				//---------------------------------------------------	
				for (int ri = 0; ri < dsBase.Count; ri++) 						
				{
					// supportArtifactRef is matched against the BusinessSupport rows below, while
					// supportRef is the object whose costs are shared out.
					AlfaReference supportArtifactRef = dsBase[ri].Reference;
					AlfaReference supportRef = dsBase.GetReference(ri, "BusinessSupport.Object");
					AlfaReference axisRef = dsBase.GetReference(ri, "AxisObject");
					AlfaDataSetRow axisRow = (AlfaDataSetRow)objectStructureHash[axisRef];

					// Rows whose axis object is not in the hierarchy produce no output.
					if (axisRow != null)
					{
						AlfaDataSetRow procRow = axisRow.CreateSubRow();

						// CreateSubRow appends the new row; moving it to index 0 places it ahead
						// of the axis row's existing children.
						axisRow.Rows.RemoveAt(axisRow.Rows.Count - 1);
						axisRow.Rows.Insert(0, procRow);

						dsProcesses.SetValue(procRow, axisColumnName, dsBase.GetString(ri, axisColumnName));
						dsProcesses.SetValue(procRow, "Application", dsBase.GetCombinedString(ri, "Application.Name,Application.Version",
							" v.", true));
						AlfaIntArray businessSupports = (AlfaIntArray)objectByBusinessSupport[supportRef];
						if (businessSupports != null)
						{
							// Forced to at least 1 so the division in the non-service branch never
							// divides by zero.
							int allBussinesSupportsCount = businessSupports.Count;
							if (allBussinesSupportsCount == 0)
							{
								allBussinesSupportsCount = 1;
							}
							dsProcesses.SetValue(procRow, "AllBSCount", allBussinesSupportsCount);
							if (mmDef.BusinessSupportServiceCosts)
							{
								AlfaIntArray currServices = (AlfaIntArray)servicesByObject[supportRef];
								AlfaRefArray currServiceRefs = new AlfaRefArray();
								if (currServices != null)
								{
									for (int sai = 0; sai < currServices.Count; sai++) 						
									{
										int serviceRow = currServices[sai];
										currServiceRefs.Add(dsService[serviceRow].Reference);
									}
								}
								if (currServiceRefs.Count == 0)
								{
									// Without services nothing is distributed, and the support row
									// stays without costs.
									continue;
								}
								//---------------------------------------
								ArrayList bsByBusinessSupports = new ArrayList();
								for (int i = 0; i < businessSupports.Count; i++)
								{
									int bsRow = businessSupports[i];
									AlfaRefArray supportServices = dsBusinessSupports[bsRow].GetRefArray(businssSupportServiceCol);
									bsByBusinessSupports.Add(supportServices);
								}

								// Position of the current support among the object's active
								// supports; if it is not among them, it gets no service rows.
								int currSupportIdx = -1;
								for (int i = 0; i < businessSupports.Count; i++)
								{
									int bsRow = businessSupports[i];
									if (dsBusinessSupports[bsRow].Reference.Equals(supportArtifactRef))
									{
										currSupportIdx = i;
										break;
									}
								}

								if (currSupportIdx == -1)
								{
									continue;
								}

								AlfaRefArray bscArr = (AlfaRefArray)bsByBusinessSupports[currSupportIdx]; 	///< Services by current support
								if (bscArr.Count == 0)
								{
									// A support with no services of its own counts as covering all
									// of the object's services; the array filled here is the one
									// held in bsByBusinessSupports, so the usage count below sees
									// it filled.
									bscArr.Set(currServiceRefs);
								}
								for (int i = 0; i < bscArr.Count; i++)
								{
									AlfaReference serviceRef = bscArr[i];											///< Reference for the service which is paired with the support object.
									int serviceRow = -1;
									for (int j = 0; j < currServices.Count; j++)
									{
										if (dsService[currServices[j]].Reference.Equals(serviceRef))
										{
											serviceRow = currServices[j];
											break;
										}
									}
									if (serviceRow != -1)
									{
										int serviceUsage = 0;
										// serviceUsage counts the active supports of the object
										// that cover this service, where an empty list again means
										// all services.
										for (int j = 0; j < bsByBusinessSupports.Count; j++)
										{
											AlfaRefArray serviceArr = (AlfaRefArray)bsByBusinessSupports[j];				
											if (serviceArr.Count == 0)
											{					
												serviceArr = currServiceRefs;
											}
											if (serviceArr.IndexOf(serviceRef) != -1)
											{
												serviceUsage++;
											}
										}
										AlfaDataSetRow serviceRow2 = procRow.CreateSubRow();
										serviceRow2.Reference = serviceRef;

										dsProcesses.SetValue(serviceRow2, "Service", dsService.GetString(serviceRow, "Name"));
										dsProcesses.SetValue(serviceRow2, "AllBSCount", serviceUsage);

										double costCoverage = dsService.GetReal(serviceRow, "CostCoverage");
										// An undefined coverage counts as 0, which skips
										// distribution but still leaves the service row in place.
										if (costCoverage == System.Double.MinValue)
										{
											costCoverage = 0;
										}
										if (serviceUsage > 0 && costCoverage > 0)
										{
											IDictionaryEnumerator enu = costColumnsByCostType.GetEnumerator();
											while (enu.MoveNext())
											{
												AlfaReference costTypeRef = (AlfaReference)enu.Key;
												int destColIdx = (int)enu.Value;

												double val = System.Double.MinValue;
												Tuple<int, AlfaRefArray> cs;
												if (!aggregatedCostColumnSetByType.TryGetValue(costTypeRef, out cs))
												{
													val = mvHash.GetValue(supportRef, costColumn, startYear, costTypeRef);
												}
												else
												{
													double aggVal = System.Double.MinValue;
													int aggColIdx = cs.Item1;
													// val sums every defined type reference, while
													// aggVal keeps only the type itself and references
													// with no selected column; for type A with
													// references A, B and C, where B is selected too,
													// val = A+B+C and aggVal = A+C.
													foreach (AlfaReference tRef in (ArrayList)cs.Item2)
													{
														double origCostVal = mvHash.GetValue(supportRef, costColumn, startYear, tRef);
														if (origCostVal != System.Double.MinValue)
														{
															val = val == System.Double.MinValue ? origCostVal : val + origCostVal;
															if (costColumnsByCostType[tRef] == null || tRef.Equals(costTypeRef))
															{
																aggVal = aggVal == System.Double.MinValue ? origCostVal : aggVal + origCostVal;
															}
														}
													}
													if (aggVal != System.Double.MinValue)
													{
														// Coverage is a percentage shared evenly among the
														// supports using the service: a cost of 1000 at 50%
														// coverage with 2 supports gives 1000 * 0.5 / 2 =
														// 250.
														aggVal = aggVal * (costCoverage / 100) / serviceUsage;
														AddValue(serviceRow2, aggColIdx, aggVal);
													}
												}
												if (val != System.Double.MinValue)
												{
													val = val * (costCoverage / 100) / serviceUsage;
													AddValue(serviceRow2, destColIdx, val);
												}
											}
										}
									}
								}
								if (!bAggregateObjectCosts)
								{
									// Without whole-tree aggregation, the service rows are rolled
									// into their support row here, before that row is added to its
									// axis row below.
									MonetaryManager.AggregateTreeCosts(procRow);   
								}
							}
							else
							{
								IDictionaryEnumerator enu = costColumnsByCostType.GetEnumerator();
								while (enu.MoveNext())
								{
									AlfaReference costTypeRef = (AlfaReference)enu.Key;
									int destColIdx = (int)enu.Value;

									double val = System.Double.MinValue;
									Tuple<int, AlfaRefArray> cs;
									if (!aggregatedCostColumnSetByType.TryGetValue(costTypeRef, out cs))
									{
										val = mvHash.GetValue(supportRef, costColumn, startYear, costTypeRef);
									}
									else
									{
										double aggVal = System.Double.MinValue;
										int aggColIdx = cs.Item1;
										foreach (AlfaReference tRef in (ArrayList)cs.Item2)
										{
											double origCostVal = mvHash.GetValue(supportRef, costColumn, startYear, tRef);
											if (origCostVal != System.Double.MinValue)
											{
												val = val == System.Double.MinValue ? origCostVal : val + origCostVal;
												if (costColumnsByCostType[tRef] == null || tRef.Equals(costTypeRef))
												{
													aggVal = aggVal == System.Double.MinValue ? origCostVal : aggVal + origCostVal;
												}
											}
										}
										if (aggVal != System.Double.MinValue)
										{
											aggVal = aggVal / allBussinesSupportsCount;
											AddValue(procRow, aggColIdx, aggVal);
										}
									}
									if (val != System.Double.MinValue)
									{
										// Without services the cost is split evenly, so 900 over 3
										// active supports puts 300 on this support row.
										val = val / allBussinesSupportsCount;
										AddValue(procRow, destColIdx, val);
									}
								}
							}
							if (!bAggregateObjectCosts)
							{
								// Adds this support row's real values to its axis row column by
								// column, since both rows share the dsProcesses layout.
								AddSupportCosts(axisRow, procRow);
							}
						}
					}
				}
				//---------------------------------------------------	
				if (bAggregateObjectCosts)
				{
					// Otherwise the whole tree is rolled up once here, after all rows exist.
					MonetaryManager.AggregateTreeCosts(dsProcesses);
				}

				AlfaIntArray colsArr = new AlfaIntArray();
				colsArr.AddRange(costColsByType.Values);
				// The total sums only the costColsByType columns, so with A aggregated and B in
				// its own column it is (A+C)+B, with each amount counted once.
				AggregateCostsByRow(dsProcesses, dsProcesses.GetColIndex("BSCost"), colsArr);
				// Levels are recounted because support and service rows were added below the
				// original hierarchy.
				dsProcesses.Info.TreeLevel = dsProcesses.EnumerateLevels() + 1;
				dsProcesses.CollapseAllRows();
				for (int i = dsProcesses.Count - 1; i >= 0; i--)
				{
					dsProcesses.ExpandRow(i);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Maps every descendant of each top-level row by its reference, leaving the top-level rows
		/// unmapped; a reference that occurs twice makes Hashtable.Add throw, and the caller turns
		/// that into an error state.
		/// </summary>
		protected Hashtable CreateStructureHash(AlfaDataSet ds)
		{
			Hashtable ht = new Hashtable();
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.Level == 0)
				{
					AlfaDataSetRowArray allChilds = new AlfaDataSetRowArray();
					r.GetAllChildRows(allChilds);
					for (int j = 0; j < allChilds.Count; j++)
					{
						AlfaReference objRef = allChilds[j].Reference;
						ht.Add(objRef, allChilds[j]);
					}
				}
			}
			return ht;
		}


		/// <summary>
		/// Adds each defined real value of aSupportRow into aProcRow at the same index, so both
		/// rows need the same column layout.
		/// </summary>
		protected void AddSupportCosts(AlfaDataSetRow aProcRow, AlfaDataSetRow aSupportRow)
		{
			for (int i = 0; i < aSupportRow.Values.Count; i++)
			{
				AlfaValue val = aSupportRow[i];
				if (val is AlfaRealValue && val.Defined())
				{
					AddValue(aProcRow, i, (double)((AlfaRealValue)val).Datum);
				}
			}
		}

		/// <summary>
		/// Adds into aProcRow the defined real values of its direct children whose reference class
		/// is BusinessSupport; deeper rows are not visited.
		/// </summary>
		protected void AggregateSupportCosts(AlfaDataSetRow aProcRow)
		{
			int bsClassId = Cntx.GetClassId("BusinessSupport");

			if (aProcRow.Rows != null && aProcRow.Rows.Count > 0)
			{
				for (int i = 0; i < aProcRow.Rows.Count; i++)
				{
					AlfaDataSetRow r = aProcRow.Rows[i];
					if (r.Reference.ClassId == bsClassId)
					{
						for (int j = 0; j < r.Values.Count; j++)
						{
							AlfaValue val = r[j];
							if (val is AlfaRealValue && val.Defined())
							{
								AddValue(aProcRow, j, (double)((AlfaRealValue)val).Datum);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Only real cells change, and Double.MinValue marks a missing value that is ignored; an
		/// undefined cell is set, and a defined one accumulates.
		/// </summary>
		protected void AddValue(AlfaDataSetRow aRow, int aColumn, double aValue)
		{
			AlfaValue val = aRow[aColumn];
			if (val.Type == AlfaValueType.Real && aValue != System.Double.MinValue)
			{
				if (!val.Defined())
				{
					val.Set(aValue);
				}
				else
				{
					((AlfaRealValue)val).Datum += aValue;
				}
			}
		}

		/// <summary>
		/// Sums defined real values over the given columns, or over every column except aSumColumn
		/// when none are given; out-of-range indexes are skipped, and a zero sum leaves the cell
		/// unchanged, so empty totals stay blank.
		/// </summary>
		protected void CreateSumValue(AlfaDataSetRow aRow, int aSumColumn, AlfaIntArray columns = null)
		{
			double sum = 0;
			if (null == columns)
			{
				for (int j = 0; j < aRow.Values.Count; j++)
				{
					if (j != aSumColumn)
					{
						AlfaValue val = aRow.Values[j];
						if (val.Type == AlfaValueType.Real && val.Defined())
						{
							sum += (double)((AlfaRealValue)val).Datum;
						}
					}
				}
			}
			else
			{
				for (int i = 0; i < columns.Count; i++)
				{
					int col = columns[i];
					if (col >= 0 && col < aRow.Values.Count)
					{
						AlfaValue val = aRow.Values[col];
						if (val.Type == AlfaValueType.Real && val.Defined())
						{
							sum += (double)((AlfaRealValue)val).Datum;
						}
					}
				}
			}

			if (sum != 0)
			{
				aRow[aSumColumn].Set(sum);
			}
		}

		/// <summary>
		/// Starts only at top-level rows that have a reference and children, then recurses so that
		/// every descendant row gets its own total.
		/// </summary>
		protected void AggregateCostsByRow(AlfaDataSet ds, int aSumColumn, AlfaIntArray columns = null)
		{
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.Reference.IsEmpty || r.Parent != null || r.Rows == null || r.Rows.Count == 0)
					continue;
				AggregateCostsByRow(r, aSumColumn, columns);
			}
		}

		protected void AggregateCostsByRow(AlfaDataSetRow aRow, int aSumColumn, AlfaIntArray columns = null)
		{
			CreateSumValue(aRow, aSumColumn, columns);
			if (aRow.Rows != null && aRow.Rows.Count > 0)
			{
				for (int i = 0; i < aRow.Rows.Count; i++)
				{
					AlfaDataSetRow subRow = aRow.Rows[i];
					AggregateCostsByRow(subRow, aSumColumn, columns);
				}
			}
		}


		/// <summary>
		/// Copies both flags from the context into the fields and sets the matching button check
		/// states; OnGetPresentationData calls this first so the fields match the context.
		/// </summary>
		protected void SetButtonState(AlfaPresentationObject anObject)
		{
			bAggregateTreeCosts = Cntx.GetBoolValue(anObject.ContextReference, "AggregateTreeCosts");
			anObject.SetButtonCheckState("AggregateTreeCosts", bAggregateTreeCosts);
			bAggregateObjectCosts = Cntx.GetBoolValue(anObject.ContextReference, "AggregateObjectCosts");
			anObject.SetButtonCheckState("AggregateObjectCosts", bAggregateObjectCosts);
		}
	}
}
