/*
 * Builds and serves a Gantt view of a project's resource plan: one row per skill, sub-rows per
 * task and executor, and rows for IT resources requested by the plan. OnGetGanttData runs first;
 * it makes sure a ResourcePlan exists for the project (creating one and copying the project's
 * skill requests, assigned capacities and IT resources into it), and it stores prjRef and
 * resourcePlan, which the other handlers then read. Creation, deletion, copy, reset and group-edit
 * handlers all work against that plan reference rather than the project itself.
 * CopyResourcesFromProject, CopyCapacities and SetTaskName share taskNameHash, so generated task
 * names stay unique within one build or copy pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Drawing;

using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;
using ObdaLix;

namespace ITPlanSolution
{
	/// <summary>
	/// Presentation handler for the resource-planning Gantt view; it extends the time-schedule
	/// Gantt handler and reuses its managers, colour tables, legend and button logic.
	/// </summary>
	[AlfaCore.AlfaClassAttribute("PresentationObjectHandler")] 
	public class PRJ_ResourcePlanning : PRJ_TimeScheduleGantt
	{
		/*-------------------------------------Variables-----------------------------------------------*/

		protected AlfaReference prjRef = AlfaReference.Empty;
		/// <summary>
		/// Reference of the ResourcePlan linked to prjRef; it is set while the diagram is built and
		/// stays Empty until a plan row is found, so handlers that write it into new instances
		/// depend on OnGetGanttData having run.
		/// </summary>
		protected AlfaReference resourcePlan = AlfaReference.Empty;

		/// <summary>
		/// Task names already in use, keyed and valued by the name itself; SetTaskName checks it
		/// before numbering a new name, and it is cleared at the start of each diagram build and
		/// each copy from the project.
		/// </summary>
		protected Hashtable taskNameHash = new Hashtable();

		/*------------------------------Konstruktor / Destruktoren-------------------------------------*/

		public PRJ_ResourcePlanning()
		{
		}

		/*------------------------------Message Handler------------------------------------------------*/

		[AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
		public override void OnGetGanttData(AlfaPresentationGanttDiagram anObject)
		{
			// Any exception is caught below and stored in the presentation object's error state
			// instead of being rethrown.
			try
			{
				bShowResources = true;
				int iPrjId = 1;

				// The legend is initialised before any row is created, and CreateLegend at the end
				// fills it from the skill and resource colours collected on the way.
				InitializeLegend(anObject);

				bLeadingProject = false;

				prjRef = anObject.BaseReference;

				// Must run after prjRef is set, because it looks up and, if needed, creates the
				// plan for that reference.
				CheckResourcePlan(anObject);

				// The resource manager and its menu are built only once per handler instance and
				// reused on later refreshes.
				if (resourceMngr == null)
				{
					resourceMngr = new ResourceManager(Cntx);
					resourceMngr.ReadXml();

					CreateResourceMenu(anObject, prjRef);
				}

				bShowSubProjects = false;

				string resourcePlanSql = $"SELECT REFSTR FROM RESOURCEPLAN WHERE PROJECT = '{anObject.BaseReference}'"; 
				AlfaDataSet dataSet = Cntx.ModelSource.GetDataSetSql(resourcePlanSql); 
				// With no plan row the handler returns before the diagram is cleared or rebuilt,
				// so resourcePlan keeps whatever value it had before.
				if (dataSet.Count == 0) 
					return; 

				resourcePlan = dataSet.GetReference(0, "REFSTR"); 

				anObject.GanttDiagram = null;

				// The data set stays null unless the capacity-assignment block below attaches one.
				anObject.DataSet = null;

				if (prjMngr == null)
				{
					prjMngr = new ProjectManager(Cntx);
					prjMngr.Init();
				}

				// Cleared so that names from an earlier build do not affect numbering in
				// SetTaskName.
				taskNameHash.Clear();

				AlfaReference baseRef = anObject.BaseReference;

				prjNode = prjMngr.GetProjectStructure(baseRef);

				string sTimeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");

				bShowEnterpriseMilestones = Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");

				bool bShowCapacitiesState = Cntx.GetBoolValue(anObject.ContextReference, "ShowCapacityAssignment");

				// A DateTime.MinValue date means no lower bound: the SQL filters and start-date
				// clipping below are skipped.
				DateTime beginDate = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");

				// Maps the stored capacity type of a request to the text shown after its count in
				// captions and hints.
				Hashtable equivalentCapacityTypesHash = SkillRequest.CreateCapacityTypeHash(Cntx.ModelSource);
				RefHashArray allTaskRefs = new RefHashArray();
				List<Tuple<AlfaGanttDiagramRow, AlfaRefArray>> taskRows = new List<Tuple<AlfaGanttDiagramRow, AlfaRefArray>>();

				// Per skill request: its task row, its Gantt item, its count, its displayed type
				// and its CapacityPlanned flag, read back by the capacity-assignment block.
				Dictionary<AlfaReference, Tuple<AlfaGanttDiagramRow, AlfaGanttItem, double, string, bool>> taskDict = new Dictionary<AlfaReference, Tuple<AlfaGanttDiagramRow, AlfaGanttItem, double, string, bool>>();
				// Keyed by person and task row, so each person gets at most one sub-row under a
				// given task row.
				Dictionary<Tuple<AlfaReference, AlfaGanttDiagramRow>, AlfaGanttDiagramRow> cpRows = new Dictionary<Tuple<AlfaReference, AlfaGanttDiagramRow>, AlfaGanttDiagramRow>();
				// Sum of assigned capacity per skill request, built from the assigned-capacity
				// rows.
				Dictionary<AlfaReference, double> capacityDict = new Dictionary<AlfaReference, double>();

				//
				// Generate an empty Gantt diagram.
				//
				SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, SolTr.Translate("Task Schedule"), sTimeStep, AlfaGanttStyle.DetailedGantt);

				// One row per distinct skill that has requests in the plan, ordered by skill name;
				// with a begin date only requests ending on or after it count.
				AlfaSql sql = new AlfaSql("Skill", "Skill.Name", "Skill.Name");
				sql.Join = "INNERJOIN SkillRequest ON SkillRequest.Skill = Skill.REFSTR";
				sql.Where = $"(AND SkillRequest.Project = '{resourcePlan}' ";
				if (beginDate != DateTime.MinValue)
					sql.Where += $" SkillRequest.EndDate >= {AlfaSql.GetDateSql(beginDate, Cntx.ModelSource.DatabaseDriver)}";
				sql.Where += ")";
				sql.Distinct = true; 
				dataSet = Cntx.GetDataSet(sql);

				SkillManager skillMngr = new SkillManager(Cntx);

				skillMngr.InitColors();

				for (int i = 0; i < dataSet.Count; i++)
				{
					Color backColor = skillMngr.GetSkillBackColor(Cntx, dataSet.GetString(i, "Skill.Name", false));
					Color textColor = skillMngr.GetSkillTextColor(Cntx, dataSet.GetString(i, "Skill.Name", false));

					string skillId = dataSet.GetString(i, "Skill.Name");
					// Records the skill colour by name for the legend.
					skillColors[skillId] = backColor;
					
					AlfaReference skillRef = dataSet[i].Reference;
					AlfaRefImage refImage = new AlfaRefImage(skillRef, skillId);

					AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow(refImage);
					row.Color = backColor;
					row.TextColor = textColor;
					row.Categories.Add("NAV");

					// All requests of this skill in the plan, with the executing organisation unit
					// and person if any; left joins keep requests that have neither.
					sql = new AlfaSql("SkillRequest", "SkillRequest.Name,SkillRequest.StartDate,SkillRequest.EndDate,SkillRequest.Count,SkillRequest.Type,SkillRequest.CapacityPlanned,OrgaUnit.REFSTR,OrgaUnit.Name,Person.REFSTR,Person.Name,Person.FirstName", "SkillRequest.Name");
					sql.Join = "LEFTJOIN OrgaUnit ON SkillRequest.Organization = OrgaUnit.REFSTR\r\n" +
						"LEFTJOIN Person ON SkillRequest.Person = Person.REFSTR";
					sql.Where = $"(AND SkillRequest.Skill = '{skillRef}' SkillRequest.Project = '{resourcePlan}'"; 
					if (beginDate != DateTime.MinValue)
						sql.Where += $" SkillRequest.EndDate >= {AlfaSql.GetDateSql(beginDate, Cntx.ModelSource.DatabaseDriver)}";
					sql.Where += ")";
					AlfaDataSet dataSet2 = Cntx.GetDataSet(sql);

					Hashtable hash = new Hashtable();
					AlfaStrArray names = new AlfaStrArray();

					//
					// Rows nach Person/Organizationseinheit sortieren
					//
					for (int j = 0; j < dataSet2.Count; j++)
					{
						string name = dataSet2.GetString(j, "SkillRequest.Name");
						if (string.IsNullOrEmpty(name))
							name = SolTr.Translate("The name of the task is not known.");

						AlfaReference orgRef  = dataSet2.GetReference(j, "OrgaUnit.REFSTR");
						AlfaReference personRef  = dataSet2.GetReference(j, "Person.REFSTR");

						// The grouping key is the task name plus the person reference, or the
						// organisation reference if there is no person; two requests named "Build"
						// for the same person share one key and so one row, while the same name
						// for two people gives two rows.
						string nameIndex = name;
						if ( !personRef.IsEmpty )
							nameIndex += personRef;
						else if ( !orgRef.IsEmpty )
							nameIndex += orgRef;

						names.Adjoin(nameIndex);
						AlfaIntArray indices = hash[nameIndex] as AlfaIntArray;
						if (indices == null)
						{
							indices = new AlfaIntArray();
							hash[nameIndex] = indices;
						}
						indices.Add(j);
					}

					// Sorting the keys orders the task rows alphabetically by name, then by
					// executor reference.
					names.Sort();

					for (int jj = 0; jj < names.Count; jj++)
					{
						AlfaIntArray indices = hash[names[jj]] as AlfaIntArray;
						if (indices == null)
							continue;

						// The first request of the group supplies the row caption and the executor
						// shown in it.
						int j = indices[0];

						string name = dataSet2.GetString(j, "SkillRequest.Name");
						if (string.IsNullOrEmpty(name))
							name = SolTr.Translate("The name of the task is not known.");

						// The bare name is stored before the executor suffix is appended.
						taskNameHash[name] = name;

						AlfaReference personRef = dataSet2.GetReference(j, "Person.REFSTR");
						AlfaReference orgRef = dataSet2.GetReference(j, "OrgaUnit.REFSTR");

						if (!personRef.IsEmpty)
						{
							string personName = dataSet2.GetString(j, "Person.Name");
							string personFirstName = dataSet2.GetString(j, "Person.FirstName");
							name += "(" + SolTr.Translate("executed by") + " " + personName + " " + personFirstName + ")";
						}
						else if (!orgRef.IsEmpty)
						{
							string orgName = dataSet2.GetString(j, "OrgaUnit.Name");
							if (!string.IsNullOrEmpty(orgName))
								name += "(" + SolTr.Translate("executed by") + " " + orgName + ")";
						}
						
						// Task rows have no object of their own, so they get a synthetic reference
						// with class -1 and a running counter; the counter is shared with the
						// IT-resource rows below so every synthetic reference is distinct.
						refImage = new AlfaRefImage(new AlfaReference(-1, iPrjId++, 0), name);

						AlfaGanttDiagramRow rowCp = row.CreateRow(refImage);
						rowCp.Color = backColor;
						rowCp.TextColor = textColor;

						AlfaRefArray allTaskRefsOfRow = new AlfaRefArray();
						for (int k = 0; k < indices.Count; k++)
						{
							j = indices[k];

							// A request starting before the begin date is drawn from the begin
							// date; for example begin 1 March and a request from 15 February to 30
							// April gives a bar from 1 March to 30 April.
							DateTime startDate = dataSet2.GetDate(j, "SkillRequest.StartDate");
							if (beginDate != DateTime.MinValue && startDate < beginDate)
								startDate = beginDate;
							DateTime endDate = dataSet2.GetDate(j, "SkillRequest.EndDate");

							AlfaReference skillRequestRef = dataSet2[j].Reference;

							refImage = new AlfaRefImage(skillRequestRef, name);

							allTaskRefs.Adjoin(skillRequestRef);
							allTaskRefsOfRow.Add(skillRequestRef);

							AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, refImage, startDate, endDate);
							item.Color = backColor;
							item.TextColor = textColor;

							rowCp.Items.Add(item);
							item.Categories.Add("SPLIT");
							item.Categories.Add("NAV");

							// An empty type stays empty; otherwise it is replaced by the hash
							// entry, and a type missing from the hash becomes null.
							string s = dataSet2.GetString(j, "SkillRequest.Type");
							if (!string.IsNullOrEmpty(s))
								s = (string)equivalentCapacityTypesHash[s];

							// Items with a person or organisation executor are tagged as
							// resources.
							if (!personRef.IsEmpty || !orgRef.IsEmpty)
								item.Categories.Add("RESOURCE");

							bool bCapacityPlanned = dataSet2.GetBool(j, "SkillRequest.CapacityPlanned");
							double dCount = dataSet2.GetReal(j, "SkillRequest.Count");
							// A count of 2.5 with displayed type "PD" gives the caption "2.50 PD";
							// a missing count (double.MinValue) leaves the caption unset.
							if (dCount != double.MinValue)
								item.Caption = dCount.ToString("F2") + " " + s;

							if (!string.IsNullOrEmpty(s) && dCount != double.MinValue)
								item.Hint += " (" + dCount.ToString("F2") + " " + s + ")";

							// Add throws if the same request reference appears twice, which would
							// put the whole build into the error state.
							taskDict.Add(skillRequestRef, new Tuple<AlfaGanttDiagramRow, AlfaGanttItem, double, string, bool>(rowCp, item, dCount, s, bCapacityPlanned));
						}

						taskRows.Add(new Tuple<AlfaGanttDiagramRow, AlfaRefArray>(rowCp, allTaskRefsOfRow));
					}
				}

				// Capacity assignments are loaded only when the view's toggle is on and at least
				// one request was drawn.
				if (bShowCapacitiesState && allTaskRefs.Count > 0)
				{
					// One row per assigned capacity of the drawn requests, with its person;
					// requests without assignments come back with an empty assigned-capacity
					// reference and are skipped.
					AlfaSelectSql selectSql = new AlfaSelectSql("SkillRequest", allTaskRefs.RefArray, "SkillRequestAssignedCapacity.REFSTR,SkillRequestAssignedCapacity.Count,Person.REFSTR,Person.Name,Person.FirstName", "");
					selectSql.Join = " LeftJoin SkillRequestAssignedCapacity ON SkillRequestAssignedCapacity.SkillRequest = SkillRequest.REFSTR";
					selectSql.Join += " LeftJoin Person ON SkillRequestAssignedCapacity.Person = Person.REFSTR";
					AlfaDataSet taskDataSet = Cntx.GetDataSet((AlfaSql)selectSql);

					for (int i = 0; i < taskDataSet.Count; i++)
					{
						AlfaReference skillRequestRef = taskDataSet[i].Reference;
						AlfaReference assCapRef = taskDataSet.GetReference(i, "SkillRequestAssignedCapacity.REFSTR");
						if (assCapRef.IsEmpty)
							continue;

						if (!taskDict.TryGetValue(skillRequestRef, out var tuple))
							continue;

						AlfaGanttDiagramRow cpRow = tuple.Item1;
						AlfaGanttItem taskItem = tuple.Item2;
						string cpType = tuple.Item4;

						double capacity = taskDataSet.GetReal(i, "SkillRequestAssignedCapacity.Count");
						// A missing count is treated as zero so it does not distort the sum below.
						if (capacity == double.MinValue)
							capacity = 0;

						if (!capacityDict.TryGetValue(skillRequestRef, out var currCapacity))
							currCapacity = 0;
						// Accumulates across rows; assignments of 1.5 and 2.0 on the same request
						// give 3.5.
						capacityDict[skillRequestRef] = currCapacity + capacity;

						AlfaReference personRef = taskDataSet.GetReference(i, "Person.REFSTR");
						if (!personRef.IsEmpty)
						{
							string personName = taskDataSet.GetString(i, "Person.Name");
							string firstName = taskDataSet.GetString(i, "Person.FirstName");
							if (!string.IsNullOrWhiteSpace(firstName))
								personName += " " + firstName;

							// The first assignment for a person under this task row creates a
							// sub-row styled for that person; later assignments reuse it.
							if (!cpRows.TryGetValue(new Tuple<AlfaReference, AlfaGanttDiagramRow>(personRef, cpRow), out var personCpRow))
							{
								AlfaRefImage refImage = new AlfaRefImage(personRef, personName);
								personCpRow = cpRow.CreateRow(refImage);
								objectColors.SetGanttRowStyle(personCpRow, personRef);
								cpRows.Add(new Tuple<AlfaReference, AlfaGanttDiagramRow>(personRef, cpRow), personCpRow);
							}

							// The person's item copies the task item's reference image, dates and
							// colours, and shows the assigned count instead of the requested one.
							AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, taskItem.RefImage, taskItem.Begin, taskItem.End);
							item.Color = taskItem.Color;
							item.TextColor = taskItem.TextColor;

							personCpRow.Items.Add(item);
							item.Categories.Add("SPLIT");
							item.Categories.Add("NAV");

							// capacity was already reset to zero above, so this condition always
							// holds here.
							if (capacity != double.MinValue)
								item.Caption = capacity.ToString("F2") + " " + cpType;

							if (!string.IsNullOrEmpty(cpType))
								item.Hint += " (" + capacity.ToString("F2") + " " + cpType + ")";
						}
					}

					// One data set row per task row that has something to report, giving the
					// planned flag, the assigned sum and the unassigned remainder.
					AlfaDataSet dataSet4 = Cntx.CreateDataSet();
					dataSet4.AddColumn("Planned", AlfaValueType.Boolean, false);
					dataSet4.AddColumn("Assigned", AlfaValueType.Real, false);
					dataSet4.AddColumn("Unassigned", AlfaValueType.Real, false);

					dataSet4.Info = new AlfaDataSetInfo();
					dataSet4.Info.CreateColInfo(SolTr.Translate("Capacity Is Planned"), dataSet4.GetColIndex("Planned"));
					dataSet4.Info.CreateColInfo(SolTr.Translate("Assigned Capacity"), dataSet4.GetColIndex("Assigned"));
					dataSet4.Info.CreateColInfo(SolTr.Translate("Unassigned Capacity"), dataSet4.GetColIndex("Unassigned"));

					anObject.DataSet = dataSet4;

					foreach (var taskRow in taskRows)
					{
						AlfaGanttDiagramRow row = taskRow.Item1;
						AlfaRefArray taskRefs = taskRow.Item2;

						double sumCapicity = 0;
						double assignedCapacity = 0;
						// Null until the first request is seen; it then stays true only while
						// every request of the row is planned, and once false it stays false, so
						// flags true, false, true give true, false, false.
						bool? bCapacityPlanned = null;

						foreach (AlfaReference taskRef in taskRefs)
						{
							if (taskDict.TryGetValue(taskRef, out var tuple))
							{
								double cap = tuple.Item3;
								bool planned = tuple.Item5;

								if (cap != double.MinValue)
									sumCapicity += cap;

								if (!bCapacityPlanned.HasValue)
									bCapacityPlanned = planned;
								else if (bCapacityPlanned is true && !planned)
									bCapacityPlanned = false;

								// Requests without any assigned capacity add nothing.
								double ac = capacityDict.ContainsKey(taskRef) ? capacityDict[taskRef] : double.MinValue;
								if (ac != double.MinValue)
									assignedCapacity += ac;
							}
						}

						// Rows with no requested count, no assignment and no fully planned flag
						// get no data row and keep no DSRowIndex.
						if (sumCapicity == 0 && assignedCapacity == 0 && bCapacityPlanned is not true)
							continue;

						dataSet4.AddEmptyRow();
						
						int i = dataSet4.Count - 1;
						// Links the Gantt row to its data row so the columns appear beside it.
						row.DSRowIndex = i; 

						if (bCapacityPlanned == true)
							dataSet4.PutValue(i, "Planned", bCapacityPlanned.Value);

						if (assignedCapacity != 0)
							dataSet4.PutValue(i, "Assigned", assignedCapacity);

						// For requested counts 5 and 3 and assignments totalling 6, Unassigned is
						// 2; an over-assigned row gets a negative value, and a balanced row leaves
						// the cell empty.
						if (sumCapicity - assignedCapacity != 0)
							dataSet4.PutValue(i, "Unassigned", sumCapicity - assignedCapacity);
					}
				}

				// IT resources requested by the plan, ordered by name and, with a begin date,
				// limited to those ending on or after it.
				sql = new AlfaSql("ITResource", "Name,StartDate,EndDate,Count,Provider", "Name");
				sql.Where = $"(AND Requestor = '{resourcePlan}'"; 
				if (beginDate != DateTime.MinValue)
					sql.Where += $" EndDate >= {AlfaSql.GetDateSql(beginDate, Cntx.ModelSource.DatabaseDriver)}";
				sql.Where += ")";
				dataSet = Cntx.GetDataSet(sql);

				// Extra column filled with each provider's name so the row caption can combine it
				// with the resource name.
				dataSet.AddColumn("ProviderName", AlfaValueType.String, false);

				Hashtable hash2 = new Hashtable(); 
				AlfaStrArray names2 = new AlfaStrArray(); 

				for (int i = 0; i < dataSet.Count; i++)
				{
					string name = dataSet.GetString(i, "Name");

					AlfaReference providerRef = dataSet.GetReference(i, "Provider");
					AlfaInstance provider = Cntx.GetInstance(providerRef); 
					if (provider != null)
					{
						string providerName = Cntx.GetStrValue(provider, "Name"); 
						dataSet.PutValue(i, "ProviderName", providerName);
						name += " " + providerName;
					}

					// Groups by name plus provider name plus provider reference, so equal names
					// from different providers give separate rows.
					string nameIndex = name + providerRef; 
					names2.Adjoin(nameIndex); 
					AlfaIntArray indices2 = hash2[nameIndex] as AlfaIntArray; 
					if (indices2 == null)
					{
						indices2 = new AlfaIntArray(); 
						hash2[nameIndex] = indices2; 
					}
					indices2.Add(i);
				}

				names2.Sort();

				for (int ii = 0; ii < names2.Count; ii++)
				{
					AlfaIntArray indices2 = hash2[names2[ii]] as AlfaIntArray;
					if (indices2 == null)
						continue;

					int i = indices2[0];

					// Caption is name and provider name joined by " - ".
					string name = dataSet.GetCombinedString(i, "Name,ProviderName", " - ", true);

					AlfaRefImage refImage = new AlfaRefImage(new AlfaReference(-1, iPrjId++, 0), name);

					AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow(refImage);

					// The row style comes from the resource's reference and stereotype; the
					// resulting colour is recorded per stereotype for the legend.
					Color backColor = objectColors.SetGanttRowStyle(row, dataSet[i].Reference, dataSet[i].Stereotype);
					resourceColors["ITResource:" + dataSet[i].Stereotype.ToString()] = backColor;

					for (int j = 0; j < indices2.Count; j++)
					{
						i = indices2[j];

						AlfaReference reqRef = dataSet[i].Reference;
						double dCount = dataSet.GetReal(i, "Count");

						// The item text is the count with two decimals, or "0" when the count is
						// missing.
						if (dCount != double.MinValue)
							name = dCount.ToString("F2");
						else
							name = "0";

						DateTime startDate = dataSet.GetDate(i, "StartDate"); 
						if (beginDate != DateTime.MinValue && startDate < beginDate)
							startDate = beginDate;
					
						DateTime endDate = dataSet.GetDate(i, "EndDate");


						refImage = new AlfaRefImage(dataSet[i].Reference, name);

						AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, refImage, startDate, endDate);
						item.Color = backColor;
						item.TextColor = row.TextColor;

						row.Items.Add(item);
						item.Categories.Add("SPLIT");
						item.Categories.Add("RESOURCE");

						item.Caption = name;
					}
				}

				SetButtons(anObject);

				AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);

				// If the diagram spans fewer than 10 days it is widened to a year; begin 1 January
				// and end 5 January gives an end of 1 January of the next year.
				TimeSpan ts = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
				if (ts.Days < 10)
					anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);

				//
				// Add milestones of enterprise
				//
				this.milestoneIcons = new AlfaGanttItemArray();
				if (bShowEnterpriseMilestones)
					CreateEnterpriseMilestones(anObject);

				CreateLegend(anObject);

				// All time scales use the same unit width of 100.
				anObject.GanttDiagram.YearUnitSize = 100;
				anObject.GanttDiagram.WeekUnitSize = 100;
				anObject.GanttDiagram.QuarterUnitSize = 100; 
				anObject.GanttDiagram.MonthUnitSize = 100;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Creates the project's ResourcePlan and fills it from the project when no plan row
		/// exists; with an existing plan nothing happens.
		/// </summary>
		private void CheckResourcePlan(AlfaPresentationObject anObject)
		{
			string resourcePlanSql = $"SELECT REFSTR FROM RESOURCEPLAN WHERE PROJECT = '{prjRef}'";

			AlfaDataSet dataSet = Cntx.ModelSource.GetDataSetSql(resourcePlanSql);

			if (dataSet.Count == 0)
			{
				// Creation and copying run in one transaction; an exception leaves bSuccess false
				// so EndTransaction is called with false before the exception propagates to the
				// caller's handler.
				Cntx.StartTransaction();

				bool bSuccess = false; 
				try 
				{ 
					AlfaInstance resourcePlan = Cntx.CreateInstance("ResourcePlan");
					resourcePlan.PutValue("Project", prjRef);

					CopyResourcesFromProject(prjRef, resourcePlan.Reference); 
					bSuccess = true;
				} 
				finally 
				{ 
					Cntx.EndTransaction(bSuccess); 
				} 
			}
		}

		/// <summary>
		/// For new skill requests, attaches them to the current plan and copies the project's
		/// currency when the project has one.
		/// </summary>
		[AlfaMethodAttribute("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{ 
				if ( anInfo.Name == "CreateSkillRequest" ) 
				{
					Cntx.AddRelation(anInfo.Reference, "Project", resourcePlan);

					AlfaReference currencyRef = Cntx.GetRefValue(prjRef, "Currency");
					if (!currencyRef.IsEmpty)
						Cntx.PutValue(anInfo.Reference, "Currency", currencyRef);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}
 
		/// <summary>
		/// Blocks deletion of a skill request that already has a time-tracking value by raising an
		/// error that ends up in the presentation object's error state.
		/// </summary>
		[AlfaMethodAttribute("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) 
		{
			try
			{
				AlfaInstance instance = Cntx.GetInstance(anInfo.Reference);

				if ( instance.Class.Name == "SkillRequest" )
				{
					double dTtValue = Cntx.GetRealValue(instance, "TimetrackValue");
					if ( dTtValue != double.MinValue )
						throw new AlfaSolutionException(SolTr.Translate("The task cannot be deleted. One or more time-tracking entries have already been created for the task."));
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Handles three add actions: creating an IT resource, creating skill requests from a
		/// template, and splitting a request among several persons; any other name does nothing.
		/// </summary>
		[AlfaMethodAttribute("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) 
		{
			try
			{
				// The base handler creates the resource; it is then assigned to the plan as
				// requestor only if no error was recorded.
				if (anInfo.Parameters.Equals("CreateResource"))
				{
					base.OnAddInstance(anObject, anInfo);

					if ( !anObject.ErrorState.IsError && anInfo.Instance != null )
						anInfo.Instance.PutValue("Requestor", resourcePlan);
					return;
				}

				switch (anInfo.Name)
				{
					case "CreateSkillRequestFromTemplate":
					{
						// The template creates requests for the project; they are then moved to
						// the resource plan.
						AlfaInstArray skillRequestInstArray = prjMngr.CreateProjectSkillRequestFromTemplate(prjRef, anInfo.Reference);
						for (int i = 0; i < skillRequestInstArray.Count; i++)
							skillRequestInstArray[i].PutValue("Project", resourcePlan);
						break;
					}
					case "AssignPersons":
					{
						AlfaRefArray selection = anObject.GetSelection();
						// Exactly one selected request and at least one person are needed, and the
						// request's count must be positive.
						if (selection.Count != 1)
							return;
						AlfaReference capacityPlanRef = selection[0];
   
						int iCount = anInfo.RefBlock.Count;
						if (iCount == 0)
							return;

						double dCount = Cntx.GetRealValue(capacityPlanRef, "Count");
						if (dCount == double.MinValue || dCount <= 0)
							return;

						// The count is shared evenly: a count of 6 split among 3 persons gives 2
						// each.
						dCount = dCount / iCount;

						AlfaInstance newInstance;
						// The selected request keeps the first person; each further person gets a
						// copy of it.
						AlfaInstance capacityPlanInstX = Cntx.GetInstanceForUpdate(capacityPlanRef);
						if ( capacityPlanInstX != null )
						{
							capacityPlanInstX.PutValue("Count", dCount);
							capacityPlanInstX.PutValue("Person", anInfo.RefBlock[0]);
						}

						for ( int i = 1; i < anInfo.RefBlock.Count; i++) 
						{
							newInstance = Cntx.CreateInstance("SkillRequest");
							// The new instance's ID is read before copying and written back
							// afterwards, so the copy keeps its own ID instead of the source's.
							string newId = Cntx.GetStrValue(newInstance, "ID"); 

							// The copy is taken from the request as updated above, so it already
							// carries the divided count; Count and Person are then overwritten for
							// the new person.
							Cntx.ModelSource.CopyInstance(capacityPlanInstX, newInstance, ""); 

							newInstance.PutValue("ID", newId); 
							newInstance.PutValue("Count", dCount);
							newInstance.PutValue("Person", anInfo.RefBlock[i]);
						}
						break;
					}
					case "CopyResourcesFromProject":
					{
						// Works on a copy of the selected references so the action info's block is
						// left untouched.
						AlfaRefArray refBlock = new AlfaRefArray(anInfo.RefBlock); 

						int idSkillRequest = Cntx.GetClassId("SkillRequest"); 
						int idITResource = Cntx.GetClassId("ITResource");

						while (refBlock.Count > 0) 
						{
							AlfaRefArray refArray = new AlfaRefArray(); 

							// Each pass takes the references of one class into refArray; a class
							// id of 0 ends the loop.
							int classId = AlfaRefArray.SortReferencesByClass(refBlock, refArray); 
							
							if (classId == 0)
								break; 

							if (classId == idSkillRequest) 
							{
								Dictionary<AlfaReference, AlfaInstance> dict = new Dictionary<AlfaReference, AlfaInstance>(); 
								for (int j = 0; j < refArray.Count; j++) 
								{
									AlfaReference orgRef = refArray[j]; 

									AlfaInstance newInstance = Cntx.CreateInstance("SkillRequest"); 

									// Maps each source request to its copy so CopyCapacities can
									// attach the copied assignments to the right new request.
									dict.Add(orgRef, newInstance);

									string newId = Cntx.GetStrValue(newInstance, "ID"); 

									Cntx.CopyInstance(orgRef, newInstance.Reference, ""); 

									newInstance.PutValue("Project", resourcePlan);

									// Called after Project is set and before the ID is restored;
									// it names the copy only if the copied name is empty.
									SetTaskName(taskNameHash, newInstance, orgRef);
									
									newInstance.PutValue("ID", newId);
								}

								CopyCapacities(refArray, dict);
							}
							else if (classId == idITResource) 
							{ 
								for (int j = 0; j < refArray.Count; j++)
								{
									AlfaReference orgRef = refArray[j]; 

									AlfaInstance newInstance = Cntx.CreateInstance("ITResource"); 

									string newId = Cntx.GetStrValue(newInstance, "ID"); 

									Cntx.CopyInstance(orgRef, newInstance.Reference, ""); 

									newInstance.PutValue("Requestor", resourcePlan);

									newInstance.PutValue("ID", newId);
								}
							}
						}

						break; 
					}
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Gives a task without a name the name of the source request's skill followed by the first
		/// free number: with skill "Java" and "Java 1" in the hash it becomes "Java 2". If numbers
		/// 1 to 999 are all taken the plain skill name is used; a task that already has a name, or
		/// whose source has no skill, is left as is.
		/// </summary>
		private void SetTaskName(Hashtable aTaskNameHash, AlfaInstance aTask, AlfaReference aSkillRequest)
		{
			string name = Cntx.GetStrValue(aTask, "Name");
			if (string.IsNullOrEmpty(name))
			{
				AlfaReference skillRef = Cntx.GetRefValue(aSkillRequest, "Skill"); 
				if (!skillRef.IsEmpty)
				{
					name = Cntx.GetStrValue(skillRef, "Name");
					for (int k = 1; k < 1000; k++)
					{
						string name2 = name + " " + k.ToString();
						if (!aTaskNameHash.ContainsKey(name2))
						{
							name = name2;
							aTaskNameHash[name] = name;
							break;
						}
					}

					aTask.PutValue("Name", name);
				}
			}
		}

		[AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo) 
		{
			try
			{
				switch (anInfo.Name)
				{
					case "ResetPlan":
					{
						// Skill requests that already have a time-tracking value are kept,
						// matching the delete guard above; all other requests and every IT
						// resource of the plan are removed before the plan is refilled from the
						// project.
						AlfaNativeSql deleteSql = new AlfaNativeSql($"DELETE FROM SKILLREQUEST WHERE PROJECT = '{resourcePlan}' AND TIMETRACKVALUE IS NULL");
						Cntx.ModelSource.ExecuteCommandSqlDirect(deleteSql, true);

						deleteSql = new AlfaNativeSql($"DELETE FROM ITRESOURCE WHERE REQUESTOR = '{resourcePlan}'");
						Cntx.ModelSource.ExecuteCommandSqlDirect(deleteSql, true); 

						CopyResourcesFromProject(prjRef, resourcePlan);
						break;
					}
					case "ShowCapacityAssignment":
					{ 
						// Flips the context flag and updates the context instance; SetButtons
						// reads the same flag to set the button's check state.
						bool showCapacityState = Cntx.GetBoolValue(anObject.ContextReference, "ShowCapacityAssignment");
						Cntx.PutValue(anObject.ContextReference, "ShowCapacityAssignment", !showCapacityState);
						anObject.View.UpdateContextInstance();
						break; 
					}
					default:
						base.OnExecuteAction(anObject, anInfo);
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethodAttribute("PresentationObjectHandler", "OnBeforeEdit")]
		public override void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "SplitRequestInTime":
					{
						ProjectManager.PrepareSplitInTimeOperation(Cntx, anInfo);
						break;
					}
					case "GroupEdit":
					{
						// Supplies the grouped edit with a data set of the plan's requests for the
						// current project structure.
						AlfaDataSet requestDataSet = prjMngr.CreateSkillRequestEditDataSet(prjNode, resourcePlan, false, true, bShowResources);
						anObject.Globals["ProjectDataSet"] = requestDataSet;
						break;
					}
					case "AssignCapacity":
					{
						SkillRequest.CheckCapacityWizard(Cntx, anObject, anInfo);
						break;
					}
					default:
						base.OnBeforeEdit(anObject, anInfo);
						break;
				} 
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethodAttribute("PresentationObjectHandler", "OnAfterEdit")]
		public override void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes) 
		{ 
			// Nothing is done when the edit was not confirmed.
			if ( !bRes )
				return;

			try
			{
				if (anInfo.Name == "CreateSkillRequest")
				{
					string name = Cntx.GetStrValue(anInfo.Instance, "Name");

					// A new request saved without a name gets a generated one inside its own
					// transaction; the transaction is committed only if naming succeeds.
					if ( string.IsNullOrEmpty(name) )
					{
						Cntx.StartTransaction();

						bRes = false;
						try
						{
							AlfaInstance instance = Cntx.GetInstanceForUpdate(anInfo.Instance.Reference); 

							SetTaskName(taskNameHash, instance, anInfo.Instance.Reference);
							bRes = true;
						}
						finally
						{
							Cntx.EndTransaction(bRes);
						}
					}
				}
				else
				{
					base.OnAfterEdit(anObject, anInfo, bRes);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethodAttribute("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try 
			{ 
				if ( anInfo.Name == "ResourceUsage" )
				{
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethodAttribute("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{ 
			try
			{
				if (anInfo.Name == "CopyResourcesFromProject")
				{
					AlfaReference projectRef = anObject.BaseReference;
					// Collects the project and the objects reached by following Parent back from
					// it; each with requests becomes a top-level node in the selector tree.
					AlfaRefArray refs = Cntx.GetAllObjectsRecursiveBack(projectRef, "Parent");

					AlfaDataSet projResDataSet = Cntx.CreateDataSet(); 

					projResDataSet.AddColumn("Project", AlfaValueType.String, false); 
					projResDataSet.AddColumn("ResourceType", AlfaValueType.String, false); 
					projResDataSet.AddColumn("Resource", AlfaValueType.String, false);
					
					projResDataSet.AddColumn("Task", AlfaValueType.String, false);
					projResDataSet.AddColumn("Count", AlfaValueType.Real, false);
					projResDataSet.AddColumn("Type", AlfaValueType.String, false);
					projResDataSet.AddColumn("StartDate", AlfaValueType.Date, false);
					projResDataSet.AddColumn("EndDate", AlfaValueType.Date, false);
					
					for (int i = 0; i < refs.Count; i++)
					{
						AlfaSql sql = new AlfaSql("SkillRequest", "Project.Name,SkillRequest.Name,Skill.Name,SkillRequest.Count,SkillRequest.Type,SkillRequest.StartDate,SkillRequest.EndDate", "SkillRequest.Name,Skill.Name");
						sql.Join = "INNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR\r\n" + "INNERJOIN Project ON SkillRequest.Project = Project.REFSTR";
						sql.Where = $"SkillRequest.Project = '{refs[i]}'";

						AlfaDataSet skillRequestDataSet = Cntx.GetDataSet(sql);

						sql = new AlfaSql("ITResource", "Project.Name,ITResource.Name,ITResource.Count,ITResource.StartDate,ITResource.EndDate,ITResource.Provider", "ITResource.Name");
						sql.Join = "INNERJOIN Project ON ITResource.Requestor = Project.REFSTR";
						sql.Where = $"ITResource.Requestor = '{refs[i]}'";

						AlfaDataSet resourceRequestDataSet = Cntx.GetDataSet(sql);

						// Projects without any skill request or IT resource get no node.
						if (!AlfaDataSet.IsNullOrEmpty(skillRequestDataSet) || !AlfaDataSet.IsNullOrEmpty(resourceRequestDataSet))
						{
							AlfaDataSetRow projDsRow = projResDataSet.AddEmptyRow();
							projDsRow.IsExpanded = true;
							if (!AlfaDataSet.IsNullOrEmpty(skillRequestDataSet))
								projResDataSet.PutValue(projResDataSet.Count - 1, "Project", skillRequestDataSet.GetString(0, "Project.Name")); 
							else
								projResDataSet.PutValue(projResDataSet.Count - 1, "Project", resourceRequestDataSet.GetString(0, "Project.Name"));

							if (!AlfaDataSet.IsNullOrEmpty(skillRequestDataSet))
							{
								for (int j = 0; j < skillRequestDataSet.Count; j++)
								{
									AlfaDataSetRow resRow = projDsRow.CreateSubRow();
									resRow.Reference = skillRequestDataSet[j].Reference; 
									// Each sub-row is appended after Rows.Add, so Count - 1
									// addresses it in the PutValue calls that follow.
									projResDataSet.Rows.Add(resRow);

									projResDataSet.PutValue(projResDataSet.Count - 1, "ResourceType", SolTr.Translate("Skill"));
									projResDataSet.PutValue(projResDataSet.Count - 1, "Resource", skillRequestDataSet.GetValue(j, "Skill.Name")); 
									projResDataSet.PutValue(projResDataSet.Count - 1, "Task", skillRequestDataSet.GetValue(j, "SkillRequest.Name")); 
									projResDataSet.PutValue(projResDataSet.Count - 1, "Count", skillRequestDataSet.GetValue(j, "SkillRequest.Count"));
									projResDataSet.PutValue(projResDataSet.Count - 1, "Type", skillRequestDataSet.GetValue(j, "SkillRequest.Type"));
									projResDataSet.PutValue(projResDataSet.Count - 1, "StartDate", skillRequestDataSet.GetValue(j, "SkillRequest.StartDate"));
									projResDataSet.PutValue(projResDataSet.Count - 1, "EndDate", skillRequestDataSet.GetValue(j, "SkillRequest.EndDate"));
								}
							}

							if (!AlfaDataSet.IsNullOrEmpty(resourceRequestDataSet))
							{
								for (int j = 0; j < resourceRequestDataSet.Count; j++)
								{
									AlfaDataSetRow resRow = projDsRow.CreateSubRow();
									resRow.Reference = resourceRequestDataSet[j].Reference;
									projResDataSet.Rows.Add(resRow);

									// An IT resource without a provider instance keeps only its
									// reference; its cells stay empty.
									AlfaInstance provider = Cntx.GetInstance(resourceRequestDataSet.GetReference(j, "ITResource.Provider")); 
									if (provider != null)
									{	
										string resTypeName = provider.Class.Caption;
										// A provider with a stereotype is described by the
										// stereotype's translated caption instead of the class
										// caption.
										if (provider.StereotypeName != "") 
										{ 
											AlfaStereotype stereotype = provider.Class.Stereotypes.Find(provider.StereotypeName); 
											if (stereotype != null) 
												resTypeName = Tr.TranslateMM(stereotype.Caption); 
										}

										projResDataSet.PutValue(projResDataSet.Count - 1, "ResourceType", resTypeName);
										projResDataSet.PutValue(projResDataSet.Count - 1, "Resource", Cntx.ModelSource.GetRefImage(provider).Image);
										projResDataSet.PutValue(projResDataSet.Count - 1, "Task", resourceRequestDataSet.GetValue(j, "ITResource.Name"));
										projResDataSet.PutValue(projResDataSet.Count - 1, "Count", resourceRequestDataSet.GetValue(j, "ITResource.Count"));
										projResDataSet.PutValue(projResDataSet.Count - 1, "StartDate", resourceRequestDataSet.GetValue(j, "ITResource.StartDate"));
										projResDataSet.PutValue(projResDataSet.Count - 1, "EndDate", resourceRequestDataSet.GetValue(j, "ITResource.EndDate"));
									}
								}
							}
						}
					}

					// An empty tree raises an error that ends up in the error state instead of
					// showing an empty selector.
					if (projResDataSet.Count == 0)
						throw new AlfaSolutionException(SolTr.Translate("No skill requests have been defined for the timeframe for the parent project of the selected project."));

					projResDataSet.Info = new AlfaDataSetInfo();
					projResDataSet.IsTree = true;
					// Two levels: projects and their requests, with IT resources and skill
					// requests as the selectable classes.
					projResDataSet.Info.TreeLevel = 2;
					projResDataSet.Info.CreateColInfo(SolTr.Translate("Project"), projResDataSet.GetColIndex("Project")); 
					projResDataSet.Info.CreateColInfo(SolTr.Translate("Resource Type"), projResDataSet.GetColIndex("ResourceType")); 
					projResDataSet.Info.CreateColInfo(SolTr.Translate("Resource"), projResDataSet.GetColIndex("Resource"));
					projResDataSet.Info.CreateColInfo(SolTr.Translate("Task"), projResDataSet.GetColIndex("Task"));
					projResDataSet.Info.CreateColInfo(SolTr.Translate("Count"), projResDataSet.GetColIndex("Count"));
					projResDataSet.Info.CreateColInfo(SolTr.Translate("Capacity Type"), projResDataSet.GetColIndex("Type"));
					projResDataSet.Info.CreateColInfo(SolTr.Translate("Start Date"), projResDataSet.GetColIndex("StartDate")); 
					projResDataSet.Info.CreateColInfo(SolTr.Translate("End Date"), projResDataSet.GetColIndex("EndDate"));

					anInfo.SelectorInfo.DataSet = projResDataSet;
					anInfo.SelectorInfo.SelectableClasses.Clear();
					anInfo.SelectorInfo.SelectableClasses.Add("ITResource");
					anInfo.SelectorInfo.SelectableClasses.Add("SkillRequest");
					anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
				}
				else
				{
					base.OnGetSelector(anObject, anInfo); 
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Copies skill requests, then their assigned capacities, then IT resources into the given
		/// plan, giving each copy a fresh ID and a generated name where its name is empty.
		/// </summary>
		private void CopyResourcesFromProject(AlfaReference aPrjRef, AlfaReference aPlanRef)
		{
			taskNameHash.Clear();

			// The source rows are selected by the prjRef field.
			string sql = $"SELECT REFSTR FROM SKILLREQUEST WHERE PROJECT = '{prjRef}'";

			AlfaDataSet dataSet = Cntx.ModelSource.GetDataSetSql(sql);

			Dictionary<AlfaReference, AlfaInstance> dict = new Dictionary<AlfaReference, AlfaInstance>(); 
			AlfaRefArray skillReqRefArr = new AlfaRefArray(); 
			for (int i = 0; i < dataSet.Count; i++)
			{
				AlfaReference orgRef = dataSet.GetReference(i, "REFSTR"); 
				skillReqRefArr.Add(orgRef); 

				AlfaInstance newInstance = Cntx.CreateInstance("SkillRequest");
				string newId = Cntx.GetStrValue(newInstance, "ID");

				Cntx.CopyInstance(orgRef, newInstance.Reference, "");
				newInstance.PutValue("Project", aPlanRef);
				newInstance.PutValue("ID", newId);

				SetTaskName(taskNameHash, newInstance, orgRef);
				
				// Add throws on a duplicate source reference, which would abort the copy.
				dict.Add(orgRef, newInstance); 
			}

			CopyCapacities(skillReqRefArr, dict);

			sql = $"SELECT REFSTR FROM ITRESOURCE WHERE REQUESTOR = '{prjRef}'";

			dataSet = Cntx.ModelSource.GetDataSetSql(sql);

			for (int i = 0; i < dataSet.Count; i++)
			{
				AlfaInstance newInstance = Cntx.CreateInstance("ITResource");
				string newId = Cntx.GetStrValue(newInstance, "ID");

				Cntx.CopyInstance(dataSet.GetReference(i, "REFSTR"), newInstance.Reference, "");
				newInstance.PutValue("Requestor", aPlanRef);
				newInstance.PutValue("ID", newId);
			}
		}

		/// <summary>
		/// Duplicates the assigned capacities of the source requests onto their copies; assignments
		/// whose request has no entry in srDict are skipped, and an empty source list returns
		/// before any query.
		/// </summary>
		private void CopyCapacities(AlfaRefArray srRefs, Dictionary<AlfaReference, AlfaInstance> srDict)
		{ 
			if (srRefs.Count == 0) 
				return; 

			AlfaSql sel = new AlfaSql("SkillRequestAssignedCapacity", "SkillRequest,Person,Count"); 
			sel.Where = "SkillRequest IN " + srRefs.ToString_AQL();
			AlfaDataSet capacityDataSet = Cntx.GetDataSet(sel); 
			for (int i = 0; i < capacityDataSet.Count; i++) 
			{ 
				AlfaReference srRef = capacityDataSet.GetReference(i, "SkillRequest"); 

				if ( !srDict.TryGetValue(srRef, out var newSrInstance) ) 
					continue;

				AlfaInstance newInstance = Cntx.CreateInstance("SkillRequestAssignedCapacity"); 
				newInstance.PutValue("SkillRequest", newSrInstance.Reference); 
				newInstance.PutValue("Person", capacityDataSet.GetValue(i, "Person")); 
				newInstance.PutValue("Count", capacityDataSet.GetValue(i, "Count")); 
			} 
		}

		/// <summary>
		/// Adds the capacity-assignment toggle state to the base buttons.
		/// </summary>
		protected override void SetButtons(AlfaPresentationObject anObject)
		{
			base.SetButtons(anObject);

			bool bShowCapacitiesState = Cntx.GetBoolValue(anObject.ContextReference, "ShowCapacityAssignment");
			anObject.SetButtonCheckState("ShowCapacityAssignment", bShowCapacitiesState);
		}
	}
}
