/*
 * Builds a Gantt chart for an application group or component group, showing the group's member
 * objects and the projects they are linked to, arranged either by object or by project. OnGetData
 * reads the view settings from the context, resets the diagram and calls CreateObjectGantt or
 * CreatePrjGantt. Each builder merges three joined queries, sorts the result and walks it,
 * building master rows, deduplicated child rows and status-period bars. OnExecuteAction toggles
 * the ProjectOriented and ShowEnterpriseMilestones context values, and SetButtons copies them back
 * into the button check states. The objectColors field is rebuilt on every OnGetData call and is
 * shared by both row builders.
 */
using System;
using System.Collections;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using ObdaLix;


namespace ITPlanSolution
{
	/***************************************************
	 * Architecture Gantt                              *
	 **************************************************/
	[AlfaClass("ViewHandler")]
	public class PRJ_ArchitectureGantt : PRJ_CaptureProjects_ViewHandler
	{
		/// <summary>
		/// Set at the start of each OnGetData call and used by both row builders to style rows and
		/// items. It stays null until OnGetData first runs.
		/// </summary>
		protected ObjectClassColors objectColors;

		public PRJ_ArchitectureGantt() : base()
        {
        }

		/*------------------------------------------------------------------------------
		* View E X E C U T E 
		* --------------------
		* Anpassungen sollten bei allen Timeline-Ansichten gemacht werden
		* --------------- 
		*/		
		/// <summary>
		/// View Execute
		/// </summary>
		/// <category> ViewHandler
		/// <category> Gantt
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
			try
			{
				// Rebuilt on each call, so color settings are read again whenever the view is
				// rebuilt.
				objectColors = new ObjectClassColors(Cntx);

				// Clearing the diagram and caption first means no stale chart or message survives
				// an exception, which is caught below and reported through ErrorState.
				anObject.GanttDiagram = null;
				anObject.CaptionBarString = "";

				string timeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
				string stereotype = Cntx.GetStrValue(anObject.ContextReference, "Stereotype");
				bool projectOriented = Cntx.GetBoolValue(anObject.ContextReference, "ProjectOriented");

				// An unknown stereotype throws here, and the exception is reported by the catch
				// block instead of producing a chart.
				ProjectStereotype ps = mngr.GetStereotype(stereotype);
				if (ps == null)
					throw new AlfaSolutionException(SolTr.Translate("A project stereotype must be defined."));

				SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, SolTr.Translate("Time Schedule"), timeStep, AlfaGanttStyle.DetailedGantt);

				// Zielklasse
				string anObjClass = "";
				string aGroupProp = "";
				// Maps the group class to its member class and to the member property that points
				// back to the group; both builders put these names into their join clauses. Any
				// other base class leaves anObjClass empty, and the method returns after the
				// default diagram is set up, with no rows, buttons or legend.
				switch (Cntx.GetClassName(anObject.BaseReference))
				{
					case "ApplicationGroup":
						anObjClass = "Application";
						aGroupProp = "ApplicationGroups";
						break;
					case "ComponentGroup":
						anObjClass = "Component";
						aGroupProp = "ComponentGroups";
						break;
				}

				if (anObjClass == "")
					return;

				// Both builders can return early with only a caption message when no rows match;
				// the layout steps below still run on the empty diagram.
				if (projectOriented)
				    CreatePrjGantt(anObject, ps, anObjClass, aGroupProp);
				else
					CreateObjectGantt(anObject, ps, anObjClass, aGroupProp);

				anObject.RunTimeSettings.Clear();
				anObject.GanttDiagram.ExpandAllRows();
				AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);

				// ts.Days counts whole days only. For example, Begin 1 March and End 6 March give
				// 5 days, which is under 10, so End is moved to 1 March of the following year.
				TimeSpan ts = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
				if (ts.Days < 10)
					anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);

				SetButtons(anObject);
				// Runs before the milestones step, so CreateEnterpriseMilestones normally finds a
				// legend already present.
				CreateLegend(anObject, anObjClass);

				if (Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones"))
				{
					CreateEnterpriseMilestones(anObject);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
        }

		/// <summary>
		/// Adds enterprise milestone items and, only when at least one was created, a legend group
		/// for them. If the legend is still null, one is created first.
		/// </summary>
		protected void CreateEnterpriseMilestones(AlfaPresentationGanttDiagram anObject)
        {
			AlfaGanttItemArray gitems = MilestoneManager.CreateGanttEnterpriseMilestones(Cntx, anObject);

			if (gitems.Count > 0)
            {
				AlfaPOLegend lgd = anObject.Legend;
				if (lgd == null)
                {
					lgd = anObject.CreateLegend();
				}

				MilestoneManager.CreateGanttMilestoneLegendGroup(lgd, gitems);
			}
        }

		/// <summary>
		/// Builds the legend group captioned "Lifecycle : " plus the member class caption. It adds
		/// one colored rectangle per lifecycle phase, laid out horizontally in six columns, and
		/// then an icon for the active period.
		/// </summary>
		protected void CreateLegend(AlfaPresentationObject anObject, string anObjClass)
        {
			AlfaClass c = Cntx.ModelSource.FindClassByName(anObjClass);
			ObjectLifeCycle lifeCycle = ObjectLifeCycleManager.GetClassLifeCycle(Cntx, anObjClass);

			string caption = SolTr.Translate("Lifecycle");
			caption = caption + " : " + Tr.TranslateMM(c.Caption);

			AlfaPOLegendGroup groupPhases = anObject.CreateLegend().CreateGroup(caption);
			groupPhases.Layout = AlfaPOLegendLayoutType.Horizontal;
			groupPhases.ColumnCount = 6;

			// The null check in the loop condition means a class with no lifecycle gets a legend
			// group holding only the active-period icon.
			for (int p = 0; lifeCycle != null && p < lifeCycle.Phases.Count; p++)
			{
				ObjectPhase phase = lifeCycle.Phases[p];
				string phaseText = phase.Name;
				Color phaseColor = (Color)phase.Color;
				groupPhases.CreateRectangle(phaseText, phaseColor);
			}

			// Activities
			groupPhases.CreateIcon("GantAnchor", AlfaIconType.Small, SolTr.Translate("Active Period"));
		}

		/// <summary>
		/// Object-oriented mode gives one master row per member object, holding the object's own
		/// date bar and its status periods, and one child row for each linked project.
		/// </summary>
		private void CreateObjectGantt(AlfaPresentationGanttDiagram anObject, ProjectStereotype ps, string anObjClass, string aGroupProp)
        {
			AlfaReference groupRef = anObject.BaseReference;
			string groupClass = Cntx.GetClassName(groupRef);
			// Retired status sets are comma-separated lists. The project set is looked up under
			// "Project:" plus the stereotype name, and the object set under the class name.
			AlfaStrArray abortProjStates = new AlfaStrArray(Cntx.ReleaseStatusManager.GetRetiredStatusSet("Project:" + ps.Name), ',');
			AlfaStrArray abortStates = new AlfaStrArray(Cntx.ReleaseStatusManager.GetRetiredStatusSet(anObjClass), ',');

			// For Application, the field string becomes
			// "Application.Name,Application.Version,Application.REFSTR,Application.StartDate,Application.EndDate,Project.Name,Project.Number,Project.REFSTR,Project.StartDate,Project.EndDate".
			// The same string is reused by all three queries so their results can be merged.
			AlfaStrArray fieldList = new AlfaStrArray("Name,Version,REFSTR,StartDate,EndDate", ',');
			fieldList.AddPrefix(anObjClass + ".");
			fieldList.Add("Project.Name");
			fieldList.Add("Project.Number");
			fieldList.Add("Project.REFSTR");
			fieldList.Add("Project.StartDate");
			fieldList.Add("Project.EndDate");

			string fieldString = fieldList.ToCommaString();

			AlfaSql sql = new AlfaSql(anObjClass, fieldString, fieldString);
			// First source: objects linked to projects directly through ProjectArch, restricted to
			// members of the current group.
			sql.Join = "INNERJOIN ProjectArch ON ProjectArch.Object = " + anObjClass + ".REFSTR\r\n" +
				"INNERJOIN Project ON ProjectArch.Project = Project.REFSTR\r\n" +
				"INNERJOIN " + groupClass + " ON " + anObjClass + "." + aGroupProp + " = " + groupClass + ".REFSTR";

			string sqlWhere = "";

			// The filter uses prefix notation, where "(AND a b c ...)" joins its operands. With
			// retired object states {Retired} it becomes "(AND ... (OR Application.Status IS NULL
			// (AND Application.Status NOT LIKE 'Retired' )))", which keeps objects with no status
			// or any status outside the set.
			sqlWhere = "(AND Project.MANDATEMASK CONTAINS " + Cntx.UserMandateMask.ToString() + " " +
				"Project.Type = 'Project' ";

			sqlWhere = sqlWhere + groupClass + ".REFSTR = '" + groupRef + "' ";
			sqlWhere = sqlWhere + "Project.Stereotype = '" + ps.Name + "' ";

			// An empty retired set adds no status condition, so objects of every status pass.
			if (abortStates.Count != 0)
			{
				sqlWhere = sqlWhere + "(OR " + anObjClass + ".Status IS NULL (AND ";
				for (int i = 0; i < abortStates.Count; i++)
				{
					sqlWhere = sqlWhere + anObjClass + ".Status NOT LIKE '" + abortStates[i] + "' ";
				}
				sqlWhere = sqlWhere + "))";
			}

			if (abortProjStates.Count != 0)
			{
				sqlWhere = sqlWhere + "(OR Project.Status IS NULL (AND ";
				for (int i = 0; i < abortProjStates.Count; i++)
				{
					sqlWhere = sqlWhere + "Project.Status NOT LIKE '" + abortProjStates[i] + "' ";
				}
				sqlWhere = sqlWhere + "))";
			}

			// Closes the outer AND. The two later queries embed this whole string as one operand
			// of their own AND.
			sqlWhere = sqlWhere + ")";

			sql.Where = sqlWhere;
			AlfaDataSet ds1 = Cntx.GetDataSet(sql);

			string solutionClass = GetSolutionClass(anObjClass);
			sql = new AlfaSql(anObjClass, fieldString, fieldString);
			// Second source: solution records that point at the object through InventoryObject,
			// kept only when Deleted is null or 0.
			sql.Join = " INNERJOIN " + solutionClass + " ON " + solutionClass + ".InventoryObject = " + anObjClass + ".REFSTR\r\n" +
				" INNERJOIN Project ON " + solutionClass + ".Project = Project.REFSTR\r\n" +
				" INNERJOIN " + groupClass + " ON " + anObjClass + "." + aGroupProp + " = " + groupClass + ".REFSTR";
			sql.Where = "(AND " + " (OR " + solutionClass + ".Deleted IS NULL " + solutionClass  + ".Deleted = 0)" + sqlWhere + ")";
			AlfaDataSet ds2 = Cntx.GetDataSet(sql);
			// Merging can bring in the same object and project pair from more than one source. The
			// rowRefs table below keeps such duplicates from producing a second project row.
			ds1.AddDataSet(ds2, false);

			sql = new AlfaSql(anObjClass, fieldString, fieldString);
			// Third source: solution records that reach the object through Base, kept only when
			// Updating is 1 and the record is not deleted.
			sql.Join = " INNERJOIN " + solutionClass + " ON " + solutionClass  + ".Base = " + anObjClass + ".REFSTR\r\n" +
				" INNERJOIN Project ON " + solutionClass  + ".Project = Project.REFSTR\r\n" +
				" INNERJOIN " + groupClass + " ON " + anObjClass + "." + aGroupProp + " = " + groupClass + ".REFSTR";
			sql.Where = "(AND " + solutionClass  + ".Updating = 1 " + " (OR " + solutionClass + ".Deleted IS NULL " + solutionClass + ".Deleted = 0)"+ sqlWhere + ")";
			ds2 = Cntx.GetDataSet(sql);
			ds1.AddDataSet(ds2, false);

			if (ds1.Count == 0)
			{
				anObject.CaptionBarString = SolTr.Translate("No objects have been found that are assigned to planned or running projects.");
				return;
			}

			// The loop starts a new master row whenever the row reference changes. Rows for one
			// object must therefore be adjacent after sorting, or that object gets several master
			// rows.
			ds1.Sort();

			ObjectLifeCycle lc = ObjectLifeCycleManager.GetClassLifeCycle(Cntx, anObjClass);
			DateTime beginDate = DateTime.MinValue;
			DateTime endDate = DateTime.MinValue;
			AlfaRefImage imgRef = null;
			AlfaGanttItem item = null;
			AlfaReference actObjRef = AlfaReference.Empty;
			AlfaGanttDiagramRow row = null;
			// Holds the project references already added under the current master row. It is
			// cleared for each new object, so a project can appear under many objects but only
			// once under each.
			Hashtable rowRefs = new Hashtable();

			for (int j = 0; j < ds1.Count; j++)
			{
				AlfaReference ref1 = ds1[j].Reference;

				if (actObjRef.IsEmpty || !actObjRef.Equals(ref1))
				{
					rowRefs.Clear();
					actObjRef = ref1;

					// The label joins name and version with " v.", so for example "Portal" and "3"
					// become "Portal v.3".
					imgRef = ds1.GetRefImage(j, anObjClass + ".Name," + anObjClass + ".Version", " v.");
					AlfaGanttDiagramRow masterRow = anObject.GanttDiagram.CreateRow(imgRef);
					objectColors.SetGanttRowStyle(masterRow, imgRef.Reference);
					row = masterRow;

					beginDate = ds1.GetDate(j, anObjClass + ".StartDate");
					endDate = ds1.GetDate(j, anObjClass + ".EndDate");
					// DateTime.MinValue marks a missing date. The object's own rectangle bar is
					// drawn only when both dates are present.
					if (beginDate != DateTime.MinValue && endDate != DateTime.MinValue)
					{
						item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, new AlfaRefImage(), beginDate, endDate);
						item.ItemType = AlfaGanttItemType.Rectangle;
						item.SetDefaultTimeLineColor(Cntx, null);
						masterRow.Items.Add(item);
					}

					// Status Periods
					sql = new AlfaSql("TimeStatus", "StartDate,EndDate,Status", "StartDate");
					// Each TimeStatus record whose Owner contains the object reference becomes a
					// bar on the master row. This runs one query per distinct object.
					sql.Where = "Owner CONTAINS '" + ref1 + "'";
					AlfaDataSet ds3 = Cntx.GetDataSet(sql);
					for (int n = 0; n < ds3.Count; n++)
					{
						beginDate = ds3.GetDate(n, "StartDate");
						endDate = ds3.GetDate(n, "EndDate");
						// Periods without a start or end date are skipped instead of being drawn
						// open-ended.
						if (beginDate == DateTime.MinValue || endDate == DateTime.MinValue)
							continue;

						string status = ds3.GetString(n, "Status");

						imgRef = new AlfaRefImage(ds3[n].Reference, Tr.TranslateMM(status));
						item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, imgRef, beginDate, endDate);

						// The bar keeps its default color when there is no lifecycle or the status
						// has no definition in it.
						if (lc != null)
						{
							ObjectPhase sdef = lc.GetObjectStatusDef(status);
							if (sdef != null)
								item.Color = sdef.Color;
						}

						masterRow.Items.Add(item);
					}
				}

				AlfaReference prjRef = ds1.GetReference(j, "Project.REFSTR");
				if (rowRefs[prjRef] == null)
				{
					// The project is recorded before its dates are checked, so a project without
					// both dates gets no child row, and its duplicate rows are skipped as well.
					rowRefs.Add(prjRef, prjRef);
					beginDate = ds1.GetDate(j, "Project.StartDate");
					endDate = ds1.GetDate(j, "Project.EndDate");
					if (beginDate != DateTime.MinValue && endDate != DateTime.MinValue)
					{
						// The project label joins name and number with " #", so for example
						// "Rollout" and "12" become "Rollout #12".
						string strProject = ds1.GetCombinedString(j, "Project.Name,Project.Number", " #");
						imgRef = new AlfaRefImage(prjRef, strProject);
						AlfaGanttDiagramRow prjRow = row.CreateRow(imgRef);
						objectColors.SetGanttRowStyle(prjRow, imgRef.Reference);

						item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, imgRef, beginDate, endDate);
						prjRow.Items.Add(item);
						objectColors.SetGanttItemStyle(item, imgRef.Reference);
					}
				}
			}
		}

		/// <summary>
		/// Project-oriented mode mirrors CreateObjectGantt with the roles swapped. Project is the
		/// query base, each master row is a project with its date bar, and each child row is a
		/// member object with its own bar and status periods.
		/// </summary>
		private void CreatePrjGantt(AlfaPresentationGanttDiagram anObject, ProjectStereotype ps, string anObjClass, string aGroupProp)
		{
			AlfaReference groupRef = anObject.BaseReference;
			string groupClass = Cntx.GetClassName(groupRef);
			AlfaStrArray abortProjStates = new AlfaStrArray(Cntx.ReleaseStatusManager.GetRetiredStatusSet("Project:" + ps.Name), ',');
			AlfaStrArray abortStates = new AlfaStrArray(Cntx.ReleaseStatusManager.GetRetiredStatusSet(anObjClass), ',');

			AlfaStrArray fieldListPrj = new AlfaStrArray("Name,Number,REFSTR,StartDate,EndDate", ',');
			fieldListPrj.AddPrefix("Project.");

			AlfaStrArray fieldListObj = new AlfaStrArray("Name,Version,REFSTR,StartDate,EndDate", ',');
			fieldListObj.AddPrefix(anObjClass + ".");

			// Project fields come first and are followed by the object fields, giving the same ten
			// columns as the object-oriented query in a different order.
			fieldListPrj.Add(fieldListObj);
			string fieldString = fieldListPrj.ToCommaString();

			AlfaSql sql = new AlfaSql("Project", fieldString, fieldString);
			sql.Join = "INNERJOIN ProjectArch ON ProjectArch.Project = Project.REFSTR\r\n" +
				"INNERJOIN " + anObjClass + " ON ProjectArch.Object = " + anObjClass + ".REFSTR\r\n" +
				"INNERJOIN " + groupClass + " ON " + anObjClass + "." + aGroupProp + " = " + groupClass + ".REFSTR";

			string sqlWhere = "";

			sqlWhere = "(AND Project.MANDATEMASK CONTAINS " + Cntx.UserMandateMask.ToString() + " " +
				"Project.Type = 'Project' ";

			sqlWhere = sqlWhere + groupClass + ".REFSTR = '" + groupRef + "' ";
			sqlWhere = sqlWhere + "Project.Stereotype = '" + ps.Name + "' ";

			if (abortStates.Count != 0)
			{
				sqlWhere = sqlWhere + "(OR " + anObjClass + ".Status IS NULL (AND ";
				for (int i = 0; i < abortStates.Count; i++)
				{
					sqlWhere = sqlWhere + anObjClass + ".Status NOT LIKE '" + abortStates[i] + "' ";
				}
				sqlWhere = sqlWhere + "))";
			}

			if (abortProjStates.Count != 0)
			{
				sqlWhere = sqlWhere + "(OR Project.Status IS NULL (AND ";
				for (int i = 0; i < abortProjStates.Count; i++)
				{
					sqlWhere = sqlWhere + "Project.Status NOT LIKE '" + abortProjStates[i] + "' ";
				}
				sqlWhere = sqlWhere + "))";
			}

			sqlWhere = sqlWhere + ")";

			sql.Where = sqlWhere;
			AlfaDataSet ds1 = Cntx.GetDataSet(sql);

			string solutionClass = GetSolutionClass(anObjClass);
			sql = new AlfaSql("Project", fieldString, fieldString);
			sql.Join = " INNERJOIN " + solutionClass + " ON " + solutionClass + ".Project = Project.REFSTR\r\n" +
				" INNERJOIN " + anObjClass + " ON " + solutionClass + ".InventoryObject = " + anObjClass + ".REFSTR\r\n" +
				" INNERJOIN " + groupClass + " ON " + anObjClass + "." + aGroupProp + " = " + groupClass + ".REFSTR";
			sql.Where = "(AND " + " (OR " + solutionClass + ".Deleted IS NULL " + solutionClass + ".Deleted = 0)" + sqlWhere + ")";
			AlfaDataSet ds2 = Cntx.GetDataSet(sql);
			ds1.AddDataSet(ds2, false);

			sql = new AlfaSql("Project", fieldString, fieldString);
			sql.Join = " INNERJOIN " + solutionClass + " ON " + solutionClass + ".Project = Project.REFSTR\r\n" +
				" INNERJOIN " + anObjClass + " ON " + solutionClass + ".Base = " + anObjClass + ".REFSTR\r\n" +
				" INNERJOIN " + groupClass + " ON " + anObjClass + "." + aGroupProp + " = " + groupClass + ".REFSTR";
			sql.Where = "(AND " + solutionClass + ".Updating = 1 " + " (OR " + solutionClass + ".Deleted IS NULL " + solutionClass + ".Deleted = 0)" + sqlWhere + ")";
			ds2 = Cntx.GetDataSet(sql);
			ds1.AddDataSet(ds2, false);

			if (ds1.Count == 0)
			{
				anObject.CaptionBarString = SolTr.Translate("No objects have been found that are assigned to planned or running projects.");
				return;
			}

			ds1.Sort();

			ObjectLifeCycle lc = ObjectLifeCycleManager.GetClassLifeCycle(Cntx, anObjClass);
			DateTime beginDate = DateTime.MinValue;
			DateTime endDate = DateTime.MinValue;
			AlfaRefImage imgRef = null;
			AlfaReference actObjRef = AlfaReference.Empty;
			AlfaGanttDiagramRow row = null;
			Hashtable rowRefs = new Hashtable();

			// im Anschluss an die Projekt-Row kommen die Objekt-Projekt-Links
			for (int j = 0; j < ds1.Count; j++)
			{
				// A new master row starts whenever the row reference of this Project-based dataset
				// changes, which again depends on rows for one project being adjacent after
				// sorting.
				if (!actObjRef.Equals(ds1[j].Reference))
				{
					rowRefs.Clear();
					actObjRef = ds1[j].Reference;
					imgRef = ds1.GetRefImage(j, "Project.Name,Project.Number", " #");
					row = anObject.GanttDiagram.CreateRow(imgRef);
					objectColors.SetGanttRowStyle(row, imgRef.Reference);

					beginDate = ds1.GetDate(j, "Project.StartDate");
					endDate = ds1.GetDate(j, "Project.EndDate");
					if (beginDate != DateTime.MinValue && endDate != DateTime.MinValue)
					{
						AlfaGanttItem prjItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, new AlfaRefImage(), beginDate, endDate);
						row.Items.Add(prjItem);
						objectColors.SetGanttItemStyle(prjItem, imgRef.Reference);
					}
				}

				// Object rows are deduplicated per project through rowRefs. Unlike project rows in
				// object mode, the object row is created even when its dates are missing; only the
				// bar is skipped.
				AlfaReference objRef = ds1.GetReference(j, anObjClass + ".REFSTR");
				if (rowRefs[objRef] == null)
				{
					rowRefs.Add(objRef, objRef);
					string strObj = anObjClass + ".Name," + anObjClass + ".Version";
					string strTab = ds1.GetCombinedString(j, strObj, " v.");

					imgRef = new AlfaRefImage(objRef, strTab);
					AlfaGanttDiagramRow objRow = row.CreateRow(imgRef);
					objectColors.SetGanttRowStyle(objRow, imgRef.Reference);

					beginDate = ds1.GetDate(j, anObjClass + ".StartDate");
					endDate = ds1.GetDate(j, anObjClass + ".EndDate");
					if (beginDate != DateTime.MinValue && endDate != DateTime.MinValue)
					{
						AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, new AlfaRefImage(), beginDate, endDate);
						item.ItemType = AlfaGanttItemType.Rectangle;
						item.SetDefaultTimeLineColor(Cntx, null);
						objRow.Items.Add(item);
					}

					// Status Periods
					sql = new AlfaSql("TimeStatus", "StartDate,EndDate,Status", "StartDate");
					// The status-period query runs once for every project an object appears under,
					// because rowRefs is cleared for each project.
					sql.Where = "Owner CONTAINS '" + objRef + "'";
					AlfaDataSet ds3 = Cntx.GetDataSet(sql);
					for (int n = 0; n < ds3.Count; n++)
					{
						beginDate = ds3.GetDate(n, "StartDate");
						endDate = ds3.GetDate(n, "EndDate");
						if (beginDate == DateTime.MinValue || endDate == DateTime.MinValue)
							continue;

						string status = ds3.GetString(n, "Status");

						imgRef = new AlfaRefImage(ds3[n].Reference, Tr.TranslateMM(status));
						AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, imgRef, beginDate, endDate);

						if (lc != null)
						{
							ObjectPhase sdef = lc.GetObjectStatusDef(status);
							if (sdef != null)
								item.Color = sdef.Color;
						}

						objRow.Items.Add(item);
					}
				}
			}
		}

		/*------------------------------------------------------------------------------
		* Action
		* ------- 
		* Control
		*/		
		/// <summary>
		/// View Execute
		/// </summary>
		/// <category> ViewHandler
		/// <category> Gantt		
		[AlfaMethod("ViewHandler", "OnExecuteAction")] 
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
			try
			{
				string actName = anInfo.Name;

				switch (actName)
				{
					case "ObjectOriented":
						Cntx.PutValue(anObject.ContextReference, "ProjectOriented", false);
						anObject.View.UpdateContextInstance();
						break;

					case "ProjectOriented":
						Cntx.PutValue(anObject.ContextReference, "ProjectOriented", true);
						anObject.View.UpdateContextInstance();
						break;
					case "ShowEnterpriseMilestones":
						bool show = Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");
						// Inverts the stored flag, so each click switches milestones on or off.
						Cntx.PutValue(anObject.ContextReference, "ShowEnterpriseMilestones", !show);
						anObject.View.UpdateContextInstance();
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Exactly one of the two orientation buttons ends up checked, and the milestones button
		/// follows its context flag.
		/// </summary>
		protected virtual void SetButtons(AlfaPresentationObject anObject)
        {
			bool projectOriented = Cntx.GetBoolValue(anObject.ContextReference, "ProjectOriented");
			if (projectOriented)
            {
				anObject.SetButtonCheckState("ObjectOriented", false);
				anObject.SetButtonCheckState("ProjectOriented", true);
			}
			else
			{
				anObject.SetButtonCheckState("ObjectOriented", true);
				anObject.SetButtonCheckState("ProjectOriented", false);
			}

			// From here on, the variable holds the milestones flag rather than the orientation.
			projectOriented = Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");
			anObject.SetButtonCheckState("ShowEnterpriseMilestones", projectOriented);
		}

		/// <summary>
		/// Maps an inventory class to the class of its solution records, so "Component" gives
		/// "SolutionComponent". Any name not listed is returned unchanged. This file only passes
		/// Application or Component.
		/// </summary>
		protected string GetSolutionClass(string anObjClassName)
        {
			string solutionClass = anObjClassName;

			switch (anObjClassName)
            {
				case "Application":
					solutionClass = "SolutionApplication";
					break;
				case "Component":
					solutionClass = "SolutionComponent";
					break;
				case "Device":
					solutionClass = "SolutionDevice";
					break;
				case "Peripheral":
					solutionClass = "SolutionPeripheral";
					break;
				case "StandardPlatform":
					solutionClass = "SolutionStandardPlatform";
					break;
			}
			return solutionClass;
		}
    }
}
