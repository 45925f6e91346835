/*
 * Builds a tree-shaped table of goal traffic lights for one organisational unit, one year and one
 * evaluation periodicity, all read from the presentation's context. OnGetDataSet builds the rows
 * and columns and keeps the unit, year and periodicity in fields. OnBeforeEdit later copies those
 * fields into a temporary context instance, so it expects OnGetDataSet to have run first on the
 * same handler. OnToggleRow expands or collapses a goal row to show or hide its indicator template
 * rows.
 */
using System;
using System.Data;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Zusammenfassende Beschreibung für VM_GoalPerformance_DataSet.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class VM_GoalPerformance_DataSet: AlfaExecutable
	{
		/// <summary>
		/// The unit, year and periodicity fields are written by OnGetDataSet and read by
		/// OnBeforeEdit; until the first data load they keep these defaults.
		/// </summary>
		private QuanoLix.AlfaReference orgaUnit = QuanoLix.AlfaReference.Empty;
		private AlfaCore.AlfaDataSet periods;
		private AlfaInstance tmpInst;
		/// <summary>
		/// Fixed when the handler is created and passed to CreatePeriodDataSet as the reference
		/// date.
		/// </summary>
		private DateTime today = DateTime.Today;
		private int iYear = DateTime.Now.Year;
		private TimePeriodicity selTakt = TimePeriodicity.None;
		
		public VM_GoalPerformance_DataSet()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetDataSet(AlfaPresentationDataSet anObject)
		{
			try
			{
				orgaUnit = anObject.BaseReference;
				iYear = Cntx.GetIntValue(anObject.ContextReference, "Year");
				string sTakt = Cntx.GetStrValue(anObject.ContextReference, "Periodicity");
				selTakt = ValueManager30.ParsePeriodicity(sTakt);
				// An unknown periodicity parses to None, and the method then returns without
				// assigning a DataSet and without setting an error.
				if (selTakt == TimePeriodicity.None) return;

				AlfaDataSet ds = Cntx.CreateDataSet("", "");				
				ds.IsTree = true;
				ds.Info = new AlfaDataSetInfo();
				ds.Info.ShowRowNumbers = false;
				ds.Info.FixedColCount = 1;
				ds.Info.Layout = AlfaDataSetLayout.HL;

				// Columns 0 to 2 hold goal, template and name; each period then adds a Current and
				// a Forecast column, so period j uses columns 2*j+3 and 2*j+4.
				ds.AddColumn("Goal", AlfaValueType.Reference, false);
				ds.AddColumn("Template", AlfaValueType.Reference, false);
				ds.AddColumn("Name", AlfaValueType.String, false);
                // Column headers form two levels: an untitled group over the Name column here, and
                // below one group per period titled with that period's label.
                ds.Info.CreateColInfo("", -1).CreateColInfo(SolTr.Translate("Name"), 2, 20, true);

				// Periods are built for the selected year only; each period row's Tag is a
				// DateTime array read as begin at index 0 and end at index 1.
				periods = ValueManager30.CreatePeriodDataSet(Cntx, selTakt, today, iYear, iYear, false);
				int colCount = 3;
				for(int i = 0; i < periods.Count; i++)
				{
					AlfaDataSetRow aRow = periods[i];
					string s = aRow.GetString(0);
					DateTime pBegin = ((DateTime[])aRow.Tag)[0];

					ds.AddColumn("Current", AlfaValueType.String, false);
					ds.AddColumn("Forecast", AlfaValueType.String, false);
					
					AlfaDataSetColInfo cInfo = ds.Info.CreateColInfo(s, -1, 100);
					cInfo.CreateColInfo(SolTr.Translate("Current"), colCount++, 15, true);
					cInfo.CreateColInfo(SolTr.Translate("Forecast"), colCount++, 15, true);
				}

				Cntx.GetClassId("GoalIndicator");
				AlfaRefArray goals = ValueManager30.GetAllOrgaUnitGoals(Cntx, orgaUnit, true, iYear, iYear);
				// Keeps only goals whose EvaluationPeriodicity equals the selected periodicity
				// string, then reloads them sorted by SortOrder and Name.
				AlfaDataSetRowArray arr = Cntx.GetDataSet(goals, "EvaluationPeriodicity", "").FindRowsByValue(0, new AlfaStrValue(sTakt));
				goals.Clear();
				for (int j = 0; j < arr.Count; j++) goals.Add(arr[j].Reference);
              AlfaDataSet allGoals = Cntx.GetDataSet(goals, "SortOrder,Name", "SortOrder,Name");

				for(int iGoal = 0; iGoal < allGoals.Count; iGoal++)
				{
					AlfaDataSetRow aGoalRow = ds.AddEmptyRow();
					aGoalRow.RowInfo = new AlfaDataSetRowInfo();
					aGoalRow.CreateCellInfo(2, true);
					aGoalRow.Reference = allGoals[iGoal].Reference;
					aGoalRow.Values[2].Set(allGoals.GetString(iGoal, "Name"));				

					AlfaDataSet goalEvals = ValueManager30.GetGoalAllEvaluations(Cntx, allGoals[iGoal].Reference, "TimePeriodBegin,CurrentLight,ForecastLight,SetTrafficLightsManually,GoalIndicators", "TimePeriodBegin");
					AlfaDataSet goalTemplates = ValueManager30.GetApprovedGoalIndicatorTemplates(Cntx, aGoalRow.Reference, "Name,Unit,Benchmark", "Name");
					// A goal row only gets an expander when it has approved indicator templates;
					// each template becomes a sub row carrying goal, template and name.
					aGoalRow.HasChildren = goalTemplates.Count > 0;
					for(int iIT = 0; iIT < goalTemplates.Count; iIT++)
					{
						AlfaDataSetRow aCIR = aGoalRow.CreateSubRow();
						aCIR.Reference = goalTemplates[iIT].Reference;
						aCIR.Values[0].Set(allGoals[iGoal].Reference);
						aCIR.Values[1].Set(goalTemplates[iIT].Reference);
						aCIR.Values[2].Set(goalTemplates.GetString(iIT, "Name"));
					}

					colCount = 1;
					//Create current and forecast values
					for(int j = 0; j < periods.Count; j++)
					{
						// Example: the second period (j = 1) writes columns 5 and 6.
						colCount = j*2+3;

						DateTime pBegin = ((DateTime[])periods[j].Tag)[0];
						DateTime pEnd = ((DateTime[])periods[j].Tag)[1];

						// A period's evaluation is found by matching its begin date to
						// TimePeriodBegin; column indices on evalRow follow the requested field
						// order, so 1 is the current light, 2 the forecast light and 4 the
						// indicator evaluations.
						AlfaDataSetRow evalRow = goalEvals.FindRowByValue("TimePeriodBegin", new AlfaDateTimeValue(pBegin, AlfaValueType.Date));
						AlfaDataSet evalGoalIndEval = null;
						if (evalRow != null)
						{
							string color = evalRow.GetString(1);
							// The cell stores the colour key together with its translated text,
							// and the background uses the matching colour.
							aGoalRow.Values[colCount].Set(new AlfaStrValue(color, ValueManager30.GetColorTranslation(color)));
							aGoalRow.CreateCellInfo(colCount, true).BgColor = ValueManager30.GetColor(color);
							color = evalRow.GetString(2);
							aGoalRow.Values[colCount+1].Set(new AlfaStrValue(color, ValueManager30.GetColorTranslation(color)));
							aGoalRow.CreateCellInfo(colCount+1, true).BgColor = ValueManager30.GetColor(color);

							evalGoalIndEval = Cntx.GetDataSet(evalRow.GetRefArray(4), "Template,Value,ForecastValue,TrafficLight,TrafficLightForecast,SortOrder", "SortOrder");
						}
					    else
						{
							// Without an evaluation the goal's cells get cell info but no value or
							// colour, and evalGoalIndEval stays null, so every template row is
							// left blank for this period as well.
							ds.CreateCellInfo(ds.Count-1, colCount);
							ds.CreateCellInfo(ds.Count-1, colCount+1);
						}

							if (aGoalRow.Rows != null)
							{
								for(int iRow = 0; iRow < aGoalRow.Rows.Count; iRow++)
								{
									double dVal;
									AlfaDataSetRow aRow = aGoalRow.Rows[iRow];
									aRow.RowInfo = new AlfaDataSetRowInfo();

									AlfaDataSetRow evalGIRow = null;
									if (evalGoalIndEval != null) 
									{
										evalGIRow = evalGoalIndEval.FindRowByValue("Template", new AlfaRefValue(aRow.Reference));
									}
									if (evalGIRow != null)
									{
										dVal = evalGIRow.GetReal(1);
										// Double.MinValue is treated as no value, which leaves the
										// cell empty while its light colour is still applied.
										if (dVal != Double.MinValue) aRow.Values[colCount].Set(dVal);
										dVal = evalGIRow.GetReal(2);
										if (dVal != Double.MinValue) aRow.Values[colCount+1].Set(dVal);

										string light = evalGIRow.GetString(3);
										aRow.CreateCellInfo(colCount, true).BgColor = ValueManager30.GetColor(light);
										light = evalGIRow.GetString(4);
										aRow.CreateCellInfo(colCount+1, true).BgColor = ValueManager30.GetColor(light);
									}
									else
                                    {
										aRow.CreateCellInfo(colCount);
										aRow.CreateCellInfo(colCount+1);
									}
								}
							}
					}
				}
				// The table is handed over only when every step succeeded; on an exception only
				// the message is reported.
				anObject.DataSet = ds;
			}
			catch(Exception e)
			{
				anObject.ErrorState.SetError(e.Message);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try 
			{
				// The temporary instance carries the filters of the last data load, so the edit
				// action works on the same unit, year and periodicity.
				tmpInst = Cntx.CreateTmpInstance("CntxVMUpdatePerformance");
				tmpInst.PutValue("OrgaUnit", orgaUnit);
				tmpInst.PutValue("Year", iYear);
				tmpInst.PutValue("Periodicity", selTakt);

				anInfo.Reference = tmpInst.Reference;
			}
			catch(Exception e) 
			{
				anObject.ErrorState.SetError(e.Message);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnToggleDataSetRow")]
		public void OnToggleRow(AlfaPresentationDataSet anObject, int iRow)
		{
			try
			{
				AlfaDataSet ds = anObject.DataSet;
				AlfaDataSetRow aRow = ds[iRow];
				// Rows without sub rows are never expanded.
				if (aRow.IsExpanded) ds.CollapseRow(iRow);
				else if (aRow.Rows != null) ds.ExpandRow(iRow);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}

		}




	}
}
