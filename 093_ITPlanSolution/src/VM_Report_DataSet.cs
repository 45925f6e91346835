/*
 * Serves the data of several goal reports, picking where goals come from by the class name passed
 * in ControlParameters. The overview report builds a two-level tree of goals with their indicator
 * evaluations and traffic-light cells. The history report colors one column per evaluation period.
 * The dependency report lists goals linked through LeadingGoal and DependedGoals. OnExecuteAction
 * either opens a follow-up view or stores sort choices in sortProp and evalSortProp. The next
 * overview data request reads those fields. selDate is reloaded from FilterBegin by each method
 * that uses it.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    // ReSharper disable InconsistentNaming
    [AlfaClass("PresentationObjectHandler")]
    public class VM_Report_DataSet: AlfaExecutable
	{
		/// <summary>
		/// Reloaded from the context's FilterBegin before each use.
		/// </summary>
		DateTime selDate = DateTime.Now;
		/// <summary>
		/// Sort spec for the goal data set in the overview; OnExecuteAction resets it to
		/// "SortOrder,Name" and may prefix EndDate.
		/// </summary>
		string sortProp = "SortOrder";
		/// <summary>
		/// Empty keeps goal order; "Current" or "Forecast" groups overview rows by the light in
		/// that column.
		/// </summary>
		string evalSortProp = "";

		public VM_Report_DataSet()
		{
		}

        /// <summary>
        /// OrgaUnit and VirtualOrgaUnit share one goal source and Scorecard uses another; any other
        /// class name returns an empty array, so callers add no goal rows.
        /// </summary>
        private AlfaRefArray GetAllGoals(AlfaReference anOrgaUnit, string aClassName, int fromYear, int toYear)
		{
			AlfaRefArray goals = new AlfaRefArray();
			switch (aClassName)
			{
				case "OrgaUnit":
				case "VirtualOrgaUnit":
					goals = ValueManager30.GetAllOrgaUnitGoals(this.Cntx, anOrgaUnit, false, fromYear, toYear);
					break;
				case "Scorecard":
					goals = ValueManager30.GetAllScorecardsGoals(this.Cntx, anOrgaUnit, fromYear, toYear);
					break;
				}
			return goals;
		}

		// *********************************************************************************************
		// *********************************************************************************************
		// Overview Report
		// *********************************************************************************************
		// *********************************************************************************************

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public	 void OnGetOverviewDataSet(AlfaPresentationDataSet anObject)  
		{
			// Builds a fixed nine-column tree; with no filter date or no goals the view gets the
			// empty, fully described table.
			try
			{
				this.selDate = this.Cntx.GetDateTimeValue(anObject.ContextReference, "FilterBegin").Date;
				// CreateGoalRow writes by position, so these columns must stay in this order: 0
				// SortOrder, 1 Name, 6 Current, 7 Forecast, 8 EndDate.
				AlfaDataSet ds = this.Cntx.CreateDataSet("SortOrder,Name,Unit,Value,Target,Achieved,Current,Forecast,EndDate", "");
				ds.IsTree = true;
				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(SolTr.Translate("Sort Order"), 0, 15);
				ds.Info.CreateColInfo(SolTr.Translate("Name"), 1, 50);
				ds.Info.CreateColInfo(SolTr.Translate("Unit"), 2, 10);
				ds.Info.CreateColInfo(SolTr.Translate("Value"), 3, 30);
				ds.Info.CreateColInfo(SolTr.Translate("Target"), 4, 30);
				ds.Info.CreateColInfo(SolTr.Translate("Achieved"), 5, 30);
				ds.Info.CreateColInfo(SolTr.Translate("Current"), 6, 30);
				ds.Info.CreateColInfo(SolTr.Translate("Forecast"), 7, 30);
				ds.Info.CreateColInfo(SolTr.Translate("End Date"), 8, 20);
				ds.Info.ShowRowNumbers = false;

				// Assigned before the early returns so the view always has column definitions.
				anObject.DataSet = ds;
				// A FilterBegin read back as DateTime.MinValue counts as no date chosen.
				if (this.selDate == DateTime.MinValue)
					return;

				// From-year and to-year are both the selected year, so only that year's goals are
				// used.
				int year = this.selDate.Year;
				string aClassName = anObject.ControlParameters;
				AlfaRefArray allgoals = GetAllGoals(anObject.BaseReference, aClassName, year, year);
				if (allgoals.Count == 0) return;
				AlfaDataSet goalsDS = this.Cntx.GetDataSet(allgoals, "SortOrder,Name,EndDate", this.sortProp);
				// Later lookups go by position: 0 Goal, 1 CurrentLight, 2 ForecastLight, 3
				// GoalIndicators.
				AlfaDataSet evalDS = ValueManager30.GetGoalsPublicEvaluations(this.Cntx, allgoals, "Goal,CurrentLight,ForecastLight,GoalIndicators,Visibility", this.evalSortProp, this.selDate);
				
				// One query fetches name and unit of every indicator template linked to any listed
				// goal, so CreateGoalRow needs no query per indicator.
				AlfaSql sql = new AlfaSql("GoalIndicatorTemplate", "Name,Unit");
				sql.Where = "Goal ContainsOR '"+allgoals.ToCommaString()+"'";
				AlfaDataSet templDS = this.Cntx.GetDataSet(sql);
				if (this.evalSortProp == "")
				{
					for (int i=0; i < goalsDS.Count; i++)
					{
						this.CreateGoalRow(i, goalsDS, evalDS, templDS, ds);
					}
				}
				else if (this.evalSortProp == "Current")
				{
					// Four passes over the goals: Green, Yellow, Red by CurrentLight, then goals
					// with no evaluation. For example, A Red, B Green and C unevaluated come out
					// as B, A, C. A goal whose light is any other text matches no pass and gets no
					// row.
					for (int i=0; i < goalsDS.Count; i++)
					{
						AlfaDataSetRow row = evalDS.FindRowByValue(0, new AlfaRefValue(goalsDS[i].Reference));
						if (row != null && row.GetString(1, true) == "Green")
						{
							this.CreateGoalRow(i, goalsDS, evalDS, templDS, ds);
						}
					}
					for (int i=0; i < goalsDS.Count; i++)
					{
						AlfaDataSetRow row = evalDS.FindRowByValue(0, new AlfaRefValue(goalsDS[i].Reference));
						if (row != null && row.GetString(1, true) == "Yellow")
						{
							this.CreateGoalRow(i, goalsDS, evalDS, templDS, ds);
						}
					}
					for (int i=0; i < goalsDS.Count; i++)
					{
						AlfaDataSetRow row = evalDS.FindRowByValue(0, new AlfaRefValue(goalsDS[i].Reference));
						if (row != null && row.GetString(1, true) == "Red")
						{
							this.CreateGoalRow(i, goalsDS, evalDS, templDS, ds);
						}
					}
					for (int i=0; i < goalsDS.Count; i++)
					{
						AlfaDataSetRow row = evalDS.FindRowByValue(0, new AlfaRefValue(goalsDS[i].Reference));
						if (row == null)
						{
							this.CreateGoalRow(i, goalsDS, evalDS, templDS, ds);
						}
					}
				}
				else if (this.evalSortProp == "Forecast")
				{
					// Same four passes, but keyed on ForecastLight in column 2.
					for (int i=0; i < goalsDS.Count; i++)
					{
						AlfaDataSetRow row = evalDS.FindRowByValue(0, new AlfaRefValue(goalsDS[i].Reference));
						if (row != null && row.GetString(2, true) == "Green")
						{
							this.CreateGoalRow(i, goalsDS, evalDS, templDS, ds);
						}
					}
					for (int i=0; i < goalsDS.Count; i++)
					{
						AlfaDataSetRow row = evalDS.FindRowByValue(0, new AlfaRefValue(goalsDS[i].Reference));
						if (row != null && row.GetString(2, true) == "Yellow")
						{
							this.CreateGoalRow(i, goalsDS, evalDS, templDS, ds);
						}
					}
					for (int i=0; i < goalsDS.Count; i++)
					{
						AlfaDataSetRow row = evalDS.FindRowByValue(0, new AlfaRefValue(goalsDS[i].Reference));
						if (row != null && row.GetString(2, true) == "Red")
						{
							this.CreateGoalRow(i, goalsDS, evalDS, templDS, ds);
						}
					}
					for (int i=0; i < goalsDS.Count; i++)
					{
						AlfaDataSetRow row = evalDS.FindRowByValue(0, new AlfaRefValue(goalsDS[i].Reference));
						if (row == null)
						{
							this.CreateGoalRow(i, goalsDS, evalDS, templDS, ds);
						}
					}
				}
				anObject.DataSet = ds;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.SetError(ex.Message);
			}
		}

		/// <summary>
		/// Adds one top-level row for goal iRow and a sub-row per indicator evaluation. ds.Count-1
		/// is the index of the row just added, used to reach its cells.
		/// </summary>
		private void CreateGoalRow(int iRow, AlfaDataSet goalDS, AlfaDataSet evalDS, AlfaDataSet templDS, AlfaDataSet ds)
		{
			AlfaDataSetRow goalRow = ds.AddEmptyRow();
			goalRow.RowInfo = new AlfaDataSetRowInfo();
			goalRow.Reference = goalDS[iRow].Reference;
			// int.MinValue marks an undefined sort order; the cell stays empty.
			int iSort = goalDS.GetInt(iRow, "SortOrder");
			if (iSort != int.MinValue)
				goalRow.Values[0].Set(iSort);
			
			goalRow.Values[1].Set(goalDS.GetString(iRow, "Name"));
			goalRow.Values[8].Set(goalDS.GetDate(iRow, "EndDate"));
			AlfaDataSetRow evalRow = evalDS.FindRowByValue(0, new AlfaRefValue(goalDS[iRow].Reference));
			// A goal without a public evaluation keeps only sort order, name and end date, and has
			// no children.
			if (evalRow == null) return;
			System.Drawing.Color color;
			string trafficLight = evalRow.GetString(1, true);
			goalRow.Values[6].Set(trafficLight);
			// The light text is shown and also colors the cell background.
			color =ValueManager30.GetColor(trafficLight);
			((DsInfoBase)ds.CreateCellInfo(ds.Count-1, 6, true)).BgColor = color;
			trafficLight = evalRow.GetString(2, true);
			goalRow.Values[7].Set(trafficLight);
			color =ValueManager30.GetColor(trafficLight);
			((DsInfoBase)ds.CreateCellInfo(ds.Count-1, 7, true)).BgColor = color;
			// Column 3 holds the references of the goal's indicator evaluations.
			AlfaRefArray indicators = evalRow.GetRefArray(3);
			AlfaDataSet indEvalDS = this.Cntx.GetDataSet(indicators, "Template,Value,TargetValue,Achieved,TrafficLight,TrafficLightForecast", "");
			// Only goals with at least one indicator get an expandable row.
			goalRow.HasChildren = indEvalDS.Count > 0;
			for (int i=0; i < indEvalDS.Count; i++)
			{
				AlfaDataSetRow indRow = goalRow.CreateSubRow();
				indRow.RowInfo = new AlfaDataSetRowInfo();
				indRow.Reference = indEvalDS[i].Reference;
				// The template is located by reference in templDS; -1 leaves name and unit empty.
				int iTemplate = templDS.Rows.IndexOf(indEvalDS.GetReference(i, "Template"));
				if (iTemplate != -1)
				{
					indRow.Values[1].Set(templDS.GetString(iTemplate, "Name"));
					indRow.Values[2].Set(templDS.GetString(iTemplate, "Unit"));
				}
				// double.MinValue marks an undefined value, which leaves the cell empty.
				double val = indEvalDS.GetReal(i, "Value");
				if (val != double.MinValue)
					indRow.Values[3].Set(val);
				val = indEvalDS.GetReal(i, "TargetValue");
				if (val != double.MinValue)
					indRow.Values[4].Set(val);
				val = indEvalDS.GetReal(i, "Achieved");
				// Shown as text with a percent sign, e.g. 85 becomes "85%".
				if (val != double.MinValue)
					indRow.Values[5].Set(val.ToString()+"%");

				trafficLight = indEvalDS.GetString(i, "TrafficLight");
				indRow.Values[6].Set(trafficLight);
				color =ValueManager30.GetColor(trafficLight);
				((DsInfoBase)indRow.CreateCellInfo(6, true)).BgColor = color;
				trafficLight = indEvalDS.GetString(i, "TrafficLightForecast");
				indRow.Values[7].Set(trafficLight);
				color =ValueManager30.GetColor(trafficLight);
				((DsInfoBase)indRow.CreateCellInfo(7, true)).BgColor = color;
			}
		}

		/// <summary>
		/// Collapses an expanded row; a collapsed row is expanded only when it has sub-rows.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnToggleDataSetRow")]
		public void OnToggleRow(AlfaPresentationDataSet anObject, int iRow)
		{
			try
			{
				AlfaDataSet ds = anObject.DataSet;
				AlfaDataSetRow aRow = ds[iRow];
				if (aRow.IsExpanded)
				{
					ds.CollapseRow(iRow);
				}
				else
				{
					if (aRow.Rows != null)
						ds.ExpandRow(iRow);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		// *********************************************************************************************
		// *********************************************************************************************
		// History Report
		// *********************************************************************************************
		// *********************************************************************************************

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public	 void OnGetHistoryDataSet(AlfaPresentationDataSet anObject)  
		{
			// Columns are Name plus one per period of the year in the chosen periodicity. An empty
			// periodicity returns before any data set is assigned.
			try
			{
				int year = this.Cntx.GetIntValue(anObject.ContextReference, "Year");
				string periodicity = this.Cntx.GetStrValue(anObject.ContextReference, "Periodicity");
				if (periodicity == "") return;
				TimePeriodicity timePeriodicity = ValueManager30.ParsePeriodicity(periodicity);
				DateTime beginDate = DateTime.Today.Date;
				// Each period row carries its label in column 0 and a DateTime[] of begin and end
				// in Tag, which PutGoalEvaluation compares against.
				AlfaDataSet pds = ValueManager30.CreatePeriodDataSet(this.Cntx, timePeriodicity, beginDate, year, year, false);
				// create the data set
				AlfaDataSet ds = this.Cntx.CreateDataSet("", "");
				ds.Info = new AlfaDataSetInfo();
				ds.Info.ShowRowNumbers = false;
				ds.AddColumn("Name", AlfaValueType.Unknown, false);
				ds.Info.CreateColInfo(SolTr.Translate("Name"), 0, 50, true);
				for (int i=0; i < pds.Count; i++)
				{
					string colName = pds[i].GetString(0, true);
					ds.AddColumn(colName, AlfaValueType.Unknown, false);
					// Period i lands in column i+1, after the name column.
					ds.Info.CreateColInfo(colName, i+1);
				}
				anObject.DataSet = ds;

				// fill the data set
				string aClassName = anObject.ControlParameters;
				switch (aClassName)
				{
					case "OrgaUnit":
					case "VirtualOrgaUnit":
						AlfaRefArray goals = this.GetAllGoals(anObject.BaseReference, aClassName, year, year);
						// Only goals whose EvaluationPeriodicity (column 1) equals the chosen
						// periodicity get a row.
						AlfaDataSetRowArray selRows = this.Cntx.GetDataSet(goals, "Name,EvaluationPeriodicity", "Name").FindRowsByValue(1, new AlfaStrValue(periodicity));
						AlfaDataSet goalEvals = ValueManager30.GetGoalsPublicEvaluations(this.Cntx, goals, "Goal,CurrentLight,ForecastLight,TimePeriodBegin,TimePeriodEnd", "TimePeriodBegin");
						for (int r=0; r < selRows.Count; r++)
						{
							AlfaDataSetRow row = selRows[r];
							// ds starts empty and each call adds one row, so r is that row's
							// index.
							this.PutGoalEvaluation(goalEvals, pds, row.Reference, row.GetString(0, true), r, ds);
						}
						break;
					case "Scorecard":
						AlfaReference scorecard = ValueManager30.GetScorecard(this.Cntx, anObject.BaseReference, year);
						// Without a scorecard for the year the table keeps only its columns.
						if (scorecard == null || scorecard.IsEmpty) return;
						// Loads Scorecard, then Perspectives, then Goals with Name and
						// EvaluationPeriodicity.
						AlfaDataTree tree = new AlfaDataTree();
						tree.ModelSource = this.Cntx.ModelSource;
						tree.AddClassEntry("Scorecard", "Perspectives", "");
						tree.AddClassEntry("Perspective", "Goals", "Name");
						tree.AddClassEntry("Goal", "", "Name,EvaluationPeriodicity");
						this.Cntx.GetDataTree(scorecard, tree);
						AlfaDataTreeNodeArray goalNodes = tree.GetAllNodesIfClassEqual("Goal");
						AlfaDataSet goalEvalsSC = ValueManager30.GetGoalsPublicEvaluations(this.Cntx, goalNodes.GetReferences(), "Goal,CurrentLight,ForecastLight,TimePeriodBegin,TimePeriodEnd", "TimePeriodBegin");
						if (tree.Roots.Count > 0)
						{
							AlfaDataTreeNodeArray perspectives = tree.Roots[0].Nodes;
							for (int p=0; p < perspectives.Count; p++)
							{
								AlfaDataTreeNode aPersp = perspectives[p];
								// Each perspective gets a name-only row, followed by its goals
								// prefixed with "---".
								AlfaDataSetRow perspRow = ds.AddEmptyRow();
								perspRow.Reference = aPersp.Reference;
								perspRow.Values[0].Set(aPersp.GetString("Name"));
								for (int g=0; g < aPersp.Nodes.Count; g++)
								{
									AlfaDataTreeNode aNode = aPersp.Nodes[g];
									string evalPeriodicity = aNode.GetString("EvaluationPeriodicity");
									if (evalPeriodicity != periodicity) continue;
									AlfaReference aGoal = aNode.Reference;
									string aGoalName = "---" + aNode.GetString("Name");
									// ds.Count is read before the call adds the row, so it is that
									// row's index; after a perspective row at 0, its first goal
									// gets 1.
									PutGoalEvaluation(goalEvalsSC, pds, aGoal, aGoalName, ds.Count, ds);
								}
							}
						}
						break;
				}
				
			}
			catch (Exception ex)
			{
				anObject.ErrorState.SetError(ex.Message);
			}
		}

		/// <summary>
		/// Adds one row for the goal. For each of its evaluations it looks for a period with
		/// exactly the same begin and end and colors that cell by CurrentLight. Evaluations
		/// matching no period are skipped. rowIndex must be the index of the row added here.
		/// </summary>
		private void PutGoalEvaluation(AlfaDataSet evals, AlfaDataSet periods, AlfaReference aGoal, string aGoalName, int rowIndex, AlfaDataSet ds)
		{
			AlfaDataSetRow aRow = ds.AddEmptyRow();
			aRow.RowInfo = new AlfaDataSetRowInfo();
			aRow.Reference = aGoal;
			aRow.Values[0].Set(aGoalName);
			ds.CreateCellInfo(rowIndex, 0, true);
			for (int i=0; i < evals.Count; i++)
			{
				if (evals.GetReference(i, "Goal").Equals(aRow.Reference))
				{
					DateTime timePeriodBegin = evals.GetDate(i, "TimePeriodBegin");
					DateTime timePeriodEnd = evals.GetDate(i, "TimePeriodEnd");
					int iTime;
					for (iTime=0; iTime < periods.Count; iTime++)
					{
						// Tag index 0 is the period begin and index 1 its end.
						DateTime pdBegin = ((DateTime[])periods.Rows[iTime].Tag)[0];
						DateTime pdEnd = ((DateTime[])periods.Rows[iTime].Tag)[1];
						if (timePeriodBegin == pdBegin && timePeriodEnd == pdEnd)
							break;
					}
					if (iTime < periods.Count)
					{
						string trafficLight = evals.GetString(i, "CurrentLight");
						int iCol = iTime+1;
						System.Drawing.Color color =ValueManager30.GetColor(trafficLight);
						((DsInfoBase)ds.CreateCellInfo(rowIndex, iCol, true)).BgColor = color;
					}
				}
			}
		}


		/// <summary>
		/// Two named actions open a follow-up view. Any other action is taken as a sort choice for
		/// the next overview data request.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public  void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)  
		{
			try
			{
				if (anInfo.Name == "GoalDependencyReport")
				{
					string aClassName = anObject.ControlParameters;
					switch (aClassName)
					{
						case "OrgaUnit":
						case "VirtualOrgaUnit":
							anInfo.NextOperation = ButtonOperation.OpenView;
							anInfo.View = "GraphicView:VM_GoalDependency_Orga_View";
							break;
						case "Scorecard":
							this.selDate = this.Cntx.GetDateTimeValue(anObject.ContextReference, "FilterBegin").Date;
							aClassName = this.Cntx.GetClassName(anObject.BaseReference);
							// Only an OrgaUnit or VirtualOrgaUnit base is mapped to its scorecard
							// for the FilterBegin year; other bases leave the operation unchanged.
							if (aClassName == "OrgaUnit" || aClassName == "VirtualOrgaUnit")				// if the base reference is an OrgaUnit, then one has to get the corresponding scorecard
							{
								AlfaReference scorecard = ValueManager30.GetScorecard(this.Cntx, anObject.BaseReference, this.selDate.Year);
								if (scorecard.IsEmpty)
									throw new AlfaSolutionException(SolTr.Translate("The scorecard has not been found."));
								anInfo.Reference = scorecard;
								anInfo.NextOperation = ButtonOperation.OpenView;
								anInfo.View = "GraphicView:VM_GoalDependency_SC_View";
							}
							break;
					}
				}
				
				else if (anInfo.Name == "GoalDetailsReport")
				{
					anInfo.NextOperation = ButtonOperation.OpenView;
					anInfo.View = "GraphicView:VM_GoalDetailReport_View";
				}
				else
				{
					// "Current" or "Forecast" sets light grouping, "EndDate" gives
					// "EndDate,SortOrder,Name", and any other value sorts by SortOrder then Name.
					this.evalSortProp = "";
					this.sortProp = "SortOrder,Name";
					if (anInfo.Parameters == "Current")
					{
						this.evalSortProp = "Current";
					}
					else if (anInfo.Parameters == "Forecast")
					{
						this.evalSortProp = "Forecast";
					}
					else if (anInfo.Parameters == "EndDate")
					{
						this.sortProp = "EndDate," + this.sortProp;
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.SetError(ex.Message);
			}
		}


		// *********************************************************************************************
		// *********************************************************************************************
		// Dependency Report
		// *********************************************************************************************
		// *********************************************************************************************

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public	 void OnGetOrgaGoalDependencyReport(AlfaPresentationDataSet anObject)  
		{
			// Climbs from the base goal through LeadingGoal links at most Level steps, then lists
			// DependedGoals downward. Column 1 first holds each goal's orga unit reference and is
			// later replaced by that unit's name.
			try
			{
				AlfaDataSet ds = this.Cntx.CreateDataSet("Name,Organization,Current,Forecast", "");
				anObject.DataSet = ds;
				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(SolTr.Translate("Name"), 0, 50);
				ds.Info.CreateColInfo(SolTr.Translate("Organization"), 1, 50);
				ds.Info.CreateColInfo(SolTr.Translate("Current"), 2, 30);
				ds.Info.CreateColInfo(SolTr.Translate("Forecast"), 3, 30);

				int iLevel = this.Cntx.GetIntValue(anObject.ContextReference, "Level");
				// An undefined Level leaves the table empty.
				if (iLevel == int.MinValue) return;
				this.selDate = this.Cntx.GetDateTimeValue(anObject.ContextReference, "FilterBegin").Date;
				AlfaReference leadingGoal = anObject.BaseReference;
				AlfaRefArray orgaUnits = new AlfaRefArray();
				int parentLevel = 0;
				AlfaReference aGoalT = this.GetLeadingHierarchy(leadingGoal, iLevel, 0, ref parentLevel);
				// An empty result, as when Level is 0 or less, starts the walk at the base goal
				// itself.
				if (aGoalT.IsEmpty) aGoalT = leadingGoal;
				AlfaDataTree tree = new AlfaDataTree();
				tree.ModelSource = this.Cntx.ModelSource;
				tree.AddClassEntry("Goal", "DependedGoals", "ID,Name,OrgaUnit");
				this.Cntx.GetDataTree(aGoalT, tree);

				AlfaRefArray goalsX = new AlfaRefArray();
				for (int i=0; i < tree.Roots.Count; i++)
				{
					// parentLevel is added so the walk still reaches Level steps below the base
					// goal. With Level 2 and two leading goals above, the walk starts two up and
					// covers depths 0 to 4.
					this.GetDependingHierarchy(tree.Roots[i], iLevel+parentLevel, 0, "", ds, goalsX);
				}

				AlfaDataSet goalDS;
				// Names of the collected orga unit references, looked up per row below.
				goalDS = this.Cntx.GetDataSet(goalsX, "Name", "Name");

                // Row references were set to goal references by GetDependingHierarchy, so these
                // are the goals whose evaluations are fetched.
                orgaUnits = ds.GetRowsReferences();
				if (orgaUnits.Count == 0) return;

				AlfaDataSet evalDS;
				evalDS = ValueManager30.GetGoalsPublicEvaluations(this.Cntx, orgaUnits, "Goal,CurrentLight,ForecastLight", "TimePeriodBegin", this.selDate);

				for (int r=0; r < ds.Count; r++)
				{
					AlfaDataSetRow dsRow = ds.Rows[r];
					// The reference is rebuilt from the text of column 1, which is then
					// overwritten with the unit's name or an empty string.
					AlfaReference orgaUnit = new AlfaReference(dsRow.GetString(1, true));	//get the orga unit reference from row values
					AlfaValue goalNameVal = goalDS.GetValueByRowRef(orgaUnit, "Name");
					if (goalNameVal != null && goalNameVal.Defined())
						dsRow.Values[1].Set(((AlfaStrValue)goalNameVal).Datum);
					else
						dsRow.Values[1].Set("");
					
					// Only the Current and Forecast cell backgrounds are set; they carry no text.
					AlfaDataSetRow evalRow = evalDS.FindRowByValue("Goal", dsRow.Reference);
					if (evalRow != null)
					{
						string trafficLight = evalRow.GetString(1, true);
						System.Drawing.Color color =ValueManager30.GetColor(trafficLight);
						((DsInfoBase)ds.CreateCellInfo(r, 2, true)).BgColor = color;
						trafficLight = evalRow.GetString(2, true);
						color =ValueManager30.GetColor(trafficLight);
						((DsInfoBase)ds.CreateCellInfo(r, 3, true)).BgColor = color;
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.SetError(ex.Message);
			}
		}

		/// <summary>
		/// Follows LeadingGoal upward, one step per call, until level steps are taken or a goal has
		/// no leading goal. parentLevel ends as the number of steps taken. Example with level 2 and
		/// two ancestors: the top ancestor is returned and parentLevel is 2. At level 0 or less it
		/// returns Empty.
		/// </summary>
		private AlfaReference GetLeadingHierarchy(AlfaReference aGoal, int level, int curLevel, ref int parentLevel)
		{
			if (curLevel >= level) return AlfaReference.Empty;
			AlfaDataSet leadingDS = this.Cntx.GetDataSet(aGoal, "LeadingGoal", "");
			if (leadingDS.Count == 0)
				return aGoal;
			AlfaReference leadingGoal = leadingDS.GetReference(0, "LeadingGoal");
			if (leadingGoal.IsEmpty)
				return aGoal;
			curLevel++;
			parentLevel = curLevel;
			AlfaReference aGoalT = this.GetLeadingHierarchy(leadingGoal, level, curLevel, ref parentLevel);
			if (!aGoalT.IsEmpty) return aGoalT;
			return leadingGoal;
		}


		/// <summary>
		/// Adds rows depth-first, parent before children, for depths 0 through level. Each deeper
		/// level adds one more "-" in front of the name. Each goal's orga unit reference is also
		/// collected into orgas.
		/// </summary>
		private void GetDependingHierarchy(AlfaDataTreeNode aNode, int level, int curLevel, string indent, AlfaDataSet ds, AlfaRefArray orgas)
		{
			if (curLevel > level) return;
			AlfaDataSetRow row = ds.AddEmptyRow();
			row.Reference = aNode.Reference;
			row.Values[0].Set(indent+aNode.GetString("Name"));
			AlfaReference orga = aNode.GetReference("OrgaUnit");
			row.Values[1].Set(orga);
			orgas.Adjoin(orga);
			for (int i=0; i < aNode.Nodes.Count; i++)
				this.GetDependingHierarchy(aNode.Nodes[i], level, curLevel+1, "-"+indent, ds, orgas);
		}
	}

	// ReSharper restore InconsistentNaming
}
