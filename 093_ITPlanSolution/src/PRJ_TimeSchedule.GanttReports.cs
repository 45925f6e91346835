/*
 * Builds the presentation handlers for project views: two Gantt time schedules, a skill request
 * table for templates, an application lifecycle plan and a business support matrix. The Gantt
 * handlers read view options from the context reference, create a default diagram, and then call a
 * recursive row builder that adds one row per project, with nested rows for skill requests,
 * resources, milestones, indicators and sub-projects. After the rows exist, they adjust the
 * layout, stretch very short ranges to a year, add enterprise milestones and build the legend.
 * Each data handler catches exceptions and records them on the presentation object's error state.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ObdaLix;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;

namespace ITPlanSolution
{
    //---------------------------------------------------------------
    // PRJ_TimeScheduleGantt
    //---------------------------------------------------------------
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_TimeScheduleGantt : PRJ_TimeSchedule
    {
	    public PRJ_TimeScheduleGantt()
	    {
	    }

	    /// <summary>
	    /// Builds the schedule for a single project. It reads the display flags into inherited
	    /// fields, creates the diagram and a top row for the project, and lets CreateProjectRow
	    /// fill that row recursively. Flags, managers and color maps are shared instance state, so
	    /// CreateProjectRow depends on this setup running first.
	    /// </summary>
	    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
	    public virtual void OnGetGanttData(AlfaPresentationGanttDiagram anObject)
	    {
            try
            {
                bLeadingProject = true;

                // Cleared first so that an exception before CreateDefaultGanttDiagram leaves no
                // diagram from an earlier call.
                anObject.GanttDiagram = null;
                InitializeLegend(anObject);

                // Recreated on every call, and InitColors runs before CreateProjectRow asks the
                // manager for skill colors.
                skm = new SkillManager(Cntx);
                skm.InitColors();

                // The project manager is built lazily once per handler instance and reused on
                // later calls.
                if (prjMngr == null)
                {
                    prjMngr = new ProjectManager(Cntx);
                    prjMngr.Init();
                }

                AlfaReference prjRef = anObject.BaseReference;
                prjNode = prjMngr.GetProjectStructure(prjRef);

                string timeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");

                bShowSubProjects = Cntx.GetBoolValue(anObject.ContextReference, "ShowSubProjects");
                bShowSkills = Cntx.GetBoolValue(anObject.ContextReference, "ShowSkillRequests");
                bShowEnterpriseMilestones = Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");
                bShowResources = Cntx.GetBoolValue(anObject.ContextReference, "ShowResources");
                bSortByDate = Cntx.GetBoolValue(anObject.ContextReference, "SortByDate");

                // The resource manager and the resource menu are created only on the first call;
                // later calls reuse the cached manager and keep the existing menu.
                if (resourceMngr == null)
                {
                    resourceMngr = new ResourceManager(Cntx);
                    resourceMngr.ReadXml();

                    CreateResourceMenu(anObject, anObject.BaseReference);
                }

                UpdateMenu(anObject);

                // The Statuses text becomes the status filter used for sub-projects. The empty
                // entry is removed because it would make statuses.Count nonzero, which switches
                // the filter on.
                string statusText = Cntx.GetStrValue(anObject.ContextReference, "Statuses", false);
                statuses.SetFromText(statusText);
                statuses.Remove("");

                // Must come before CreateRow below, which needs anObject.GanttDiagram to exist.
                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, SolTr.Translate("Time Schedule"), timeStep, AlfaGanttStyle.DetailedGantt);

                AlfaRefImage prjImage = new AlfaRefImage(prjNode.Reference, prjNode.Name);
                AlfaGanttDiagramRow prjRow = anObject.GanttDiagram.CreateRow(prjImage);
                // Read-only mode is applied here to the top project row only.
                prjRow.IsReadOnly = anObject.ViewMode == AppViewMode.ReadOnly;

                CreateProjectRow(anObject, prjNode, prjRow);

                SetButtons(anObject);

                AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);

                // A range shorter than 10 whole days is widened to a year from its begin. For
                // example, begin 1 March and end 5 March give diff.Days 4, so End becomes 1 March
                // of the next year.
                TimeSpan diff = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
                if (diff.Days < 10)
                    anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);

                // Reset before the optional enterprise milestones so icons from an earlier call do
                // not remain.
                this.milestoneIcons = new AlfaGanttItemArray();
                if (bShowEnterpriseMilestones)
                    CreateEnterpriseMilestones(anObject);

                CreateLegend(anObject);
            }
            catch (Exception exc)
            {
                // Any failure, including one partway through building rows, is reported through
                // the error state and the partly built diagram is left in place.
                anObject.ErrorState.Set(exc, AppError.Error);
            }
	    }

	    /// <summary>
	    /// Styles the given row for one project node and adds a bar from its Start to its End.
	    /// Depending on the flags, it then adds child rows for skill requests, resources and
	    /// sub-projects. Sub-projects recurse into this method, so the diagram mirrors the project
	    /// tree. The status filter applies only to children, never to the node passed in.
	    /// </summary>
	    protected void CreateProjectRow(AlfaPresentationGanttDiagram anObject, ProjectNode aPrjNode,
                AlfaGanttDiagramRow aGanttRow)
	    {
            AlfaRefImage image = aPrjNode.RefImage;
            objectColors.SetGanttRowStyle(aGanttRow, image.Reference, aPrjNode.Stereotype);

            // Nodes that have a parent are tagged with the CHILD category, while the top project
            // is not.
            if (!aPrjNode.ParentRef.IsEmpty)
                aGanttRow.Categories.Add("CHILD");

            AlfaGanttItem prjItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, image, aPrjNode.Start, aPrjNode.End);
            aGanttRow.Items.Add(prjItem);

            objectColors.SetGanttItemStyle(prjItem, aPrjNode.Reference, aPrjNode.Stereotype);
            // Keyed by stereotype, so when several projects share a stereotype the last row styled
            // sets the stored color.
            prjColors["Project:" + aPrjNode.Stereotype] = aGanttRow.Color;

            if (bShowSkills)
            {
                // Fetches each skill request of this project together with its skill name, ordered
                // by skill name unless re-sorted below.
                AlfaSql sql = new AlfaSql("SkillRequest", "Skill.Name,SkillRequest.Name,SkillRequest.StartDate,SkillRequest.EndDate,SkillRequest.Count,SkillRequest.Type",
                    "Skill.Name");

                sql.Join = "INNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR";
                sql.Where = "SkillRequest.Project CONTAINS '" + aPrjNode.Reference + "'";

                AlfaDataSet skillsDS = Cntx.GetDataSet(sql);

                // The null-or-empty guard lets the date sort be skipped for an empty result.
                if (bSortByDate && !AlfaDataSet.IsNullOrEmpty(skillsDS))
                    skillsDS.SortByColumn("SkillRequest.StartDate");

                for (int i = 0; i < skillsDS.Count; i++)
                {
                    // Skill
                    Color bColor = skm.GetSkillBackColor(Cntx, skillsDS.GetString(i, "Skill.Name", false));
                    // Both colors are looked up by the plain skill name.
                    Color tColor = skm.GetSkillTextColor(Cntx, skillsDS.GetString(i, "Skill.Name", false));

                    string name = skillsDS.GetString(i, "Skill.Name");
                    // Stored under the bare skill name before the request name and type are
                    // appended to the caption. For example, skill Java with request Backend is
                    // keyed Java but captioned "Java (Backend)".
                    skillColors[name] = bColor;

                    string rName = skillsDS.GetString(i, "SkillRequest.Name");
                    if (rName != "")
                        name += " (" + rName + ")";

                    string rType = skillsDS.GetString(i, "SkillRequest.Type");
                    // The raw type code is shown through the inherited typeHash lookup, not as
                    // stored.
                    if (rType != "")
                        name += " (" + typeHash[rType] + ")";

                    DateTime startDate = skillsDS.GetDate(i, "SkillRequest.StartDate");
                    DateTime endDate = skillsDS.GetDate(i, "SkillRequest.EndDate");

                    image = new AlfaRefImage(skillsDS[i].Reference, name);
                    AlfaGanttDiagramRow skillRow = aGanttRow.CreateRow(image);
                    skillRow.Color = bColor;
                    skillRow.TextColor = tColor;

                    AlfaGanttItem skillItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, image, startDate, endDate);
                    // The bar caption is the requested count with two decimals, so 1.5 shows as
                    // 1.50 (the decimal separator follows the current culture).
                    skillItem.Caption = skillsDS.GetReal(i, "SkillRequest.Count").ToString("F2");
                    skillItem.Color = bColor;
                    skillItem.TextColor = tColor;

                    skillRow.Items.Add(skillItem);
                }
            }

            if (bShowResources)
            {
                AlfaStrArray rSA = new AlfaStrArray("Name,StartDate,EndDate,Count", ",");

                // Loads the resources requested by this project with the columns listed in rSA.
                AlfaDataSet resourcesDS = resourceMngr.GetResourceDataSetByRequestor(aPrjNode.Reference, rSA);
                Cntx.FindClassByName("ITResource");
                
                if (bSortByDate && !AlfaDataSet.IsNullOrEmpty(resourcesDS))
                    resourcesDS.SortByColumn("ITResource.StartDate");

                for (int i = 0; i < resourcesDS.Count; i++)
                {
                    string resourceName = resourcesDS.GetString(i, "ITResource.Name");
                    // The caption joins the owning object's name and the resource name. For
                    // example, "Server A" and "CPU" give "Server A/CPU", and an empty resource
                    // name leaves just "Server A".
                    string fullName = resourcesDS.GetString(i, "Object.Name");

                    if (!string.IsNullOrEmpty(resourceName))
                        fullName = fullName + "/" + resourceName;

                    DateTime startDate = resourcesDS.GetDate(i, "ITResource.StartDate");
                    DateTime endDate = resourcesDS.GetDate(i, "ITResource.EndDate");

                    image = new AlfaRefImage(resourcesDS[i].Reference, fullName);
                    AlfaGanttDiagramRow resRow = aGanttRow.CreateRow(image);
                    objectColors.SetGanttRowStyle(resRow, resourcesDS[i].Reference, resourcesDS[i].Stereotype);

                    string name = "ITResource:" + resourcesDS[i].Stereotype;
                    // Keyed by resource stereotype, so the last resource styled for a stereotype
                    // sets its color.
                    resourceColors[name] = resRow.Color;
                    AlfaGanttItem resItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, image, startDate, endDate);
                    resItem.Caption = resourcesDS.GetReal(i, "ITResource.Count").ToString("F2");
                    objectColors.SetGanttItemStyle(resItem, resourcesDS[i].Reference, resourcesDS[i].Stereotype);
                    resRow.Items.Add(resItem);
                }
            }


            if (bShowSubProjects)
            {
                // Children are copied into a new list so that the date sort reorders only this
                // list, not the node's own Children collection.
                List<ProjectNode> subPrjs = new List<ProjectNode>();

                foreach (ProjectNode child in aPrjNode.Children)
                    subPrjs.Add(child);

                if (bSortByDate)
                    subPrjs.Sort((n1, n2) => n1.Start.CompareTo(n2.Start));

                for (int i = 0; i < subPrjs.Count; i++)
                {
                    ProjectNode child = subPrjs[i];

                    string cStatus = child.Status;
                    // A filtered child is skipped together with its whole subtree, because the
                    // recursion never reaches it.
                    if (statuses.Count > 0 && !statuses.Contains(cStatus))
                        continue;

                    image = child.RefImage;
                    // The row is created first so that rows added by the recursive call nest under
                    // it.
                    AlfaGanttDiagramRow childRow = aGanttRow.CreateRow(image);
                    CreateProjectRow(anObject, child, childRow);
                }
            }
	    }

	    //-----------------------------------------------------
	    protected override void ExpandSelectedRow(AlfaPresentationObject anObject)
	    {
		    // The cast throws if the object is not a Gantt diagram presentation. The expanded
		    // index is looked up among the diagram's top-level Rows.
		    AlfaPresentationGanttDiagram anGO = (AlfaPresentationGanttDiagram)anObject;
		    if(anGO.IsRowSelected)
			    anGO.GanttDiagram.ExpandRow(anGO.GanttDiagram.Rows.IndexOf(anGO.SelectedItem));
	    }
        protected void CreateEnterpriseMilestones(AlfaPresentationGanttDiagram anObject)
        {
            // Replaces the icon array with the one built by the milestone manager.
            this.milestoneIcons = MilestoneManager.CreateGanttEnterpriseMilestones(Cntx, anObject);
        }
    }

    //---------------------------------------------------------------
    // PRJ_TimeScheduleReport
    //---------------------------------------------------------------
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_TimeScheduleReport : PRJ_TimeSchedule
    {
        /// <summary>
        /// Milestone templates gathered while rows are built. They are reset on each OnGetGanttData
        /// call and read by CreateLegend to decide on milestone legend groups.
        /// </summary>
        MilestoneTemplateArray   msTemplates;
        MilestoneTemplateArray   ahmsTemplates;

        MilestoneManager         msMngr;
        ProjectEvaluationManager evMngr;

        /// <summary>
        /// Indicator table that has one row per project row. It stays null when evaluation is off
        /// or no indicator types exist, and CreateProjectRow checks this before adding indicators.
        /// </summary>
        AlfaDataSet              dsIndicators;

        /// <summary>
        /// Class of the report's base objects. It decides whether status filtering applies to
        /// top-level projects or to first-level children.
        /// </summary>
        string                   baseClassName = "";

        public PRJ_TimeScheduleReport()
	    {
	    }

	    /// <summary>
	    /// Builds a schedule for one or more projects resolved from the report base objects
	    /// (projects, project groups or buckets). Each resolved project gets a top-level row that
	    /// is filled recursively. Milestones and evaluation indicators can be added per row.
	    /// </summary>
	    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
	    public void OnGetGanttData(AlfaPresentationGanttDiagram anObject)
	    {
            try
            {
                InitializeLegend(anObject);

                anObject.GanttDiagram = null;

                // Object colors are recreated on every call here, unlike in the single-project
                // schedule.
                objectColors = new ObjectClassColors(Cntx);

                msTemplates = new MilestoneTemplateArray();
                ahmsTemplates = new MilestoneTemplateArray();
                dsIndicators = null;

                // All three managers are created together, gated only on prjMngr being null, so
                // they are built once per handler instance.
                if (prjMngr == null)
                {
                    prjMngr = new ProjectManager(Cntx);
                    prjMngr.Init();

                    msMngr = new MilestoneManager(Cntx);
                    msMngr.ReadXml();

                    evMngr = new ProjectEvaluationManager(Cntx);
                }

                ReportBaseObjectsInfo rInfo = ReportUtility.GetReportBaseObjectsInfo(Cntx, anObject, anObject.BaseReference);
                // With no base objects, the method returns before any diagram is created, leaving
                // GanttDiagram null.
                if (rInfo.Refs.Count == 0)
                    return;
                
                AlfaRefArray prjRefs = new AlfaRefArray();

                baseClassName = rInfo.ClassName;
                // A class name other than the three handled leaves prjRefs empty, so the method
                // returns at the count check below.
                switch (baseClassName)
                {
                    case "Project":
                        prjRefs.Add(rInfo.Refs);
                        break;

                    case "ProjectGroup":
                        AlfaSql sql = new AlfaSql("Project", "Name,Number", "Name,Number");
                        // Selects real projects, those of Type Project, that belong to any of the
                        // chosen groups, passed in as a comma list.
                        sql.Where = "(AND Type = 'Project' ProjectGroups CONTAINSOR '" + rInfo.Refs.ToCommaString() + "')";
                        prjRefs = Cntx.GetDataSet(sql).GetRowsReferences();

                        prjRefs.RemoveDuplications();
                        break;

                    case "Bucket":
                        AlfaSql bucketSql = new AlfaSql("Project", "Project.Name", "Project.Name");
                        bucketSql.Join = "INNERJOIN ProjectBucketAllocation ON ProjectBucketAllocation.Project = Project.REFSTR";
                        // The join gives one row per bucket allocation, so a project allocated to
                        // several of the chosen buckets appears several times. RemoveDuplications
                        // keeps a single top-level row for it.
                        bucketSql.Where = string.Format("(AND ProjectBucketAllocation.Bucket IN {0} Project.Type = 'Project')", rInfo.Refs.ToString_AQL());

                        prjRefs = Cntx.GetDataSet(bucketSql).GetRowsReferences();

                        prjRefs.RemoveDuplications();
                        break;
                }

                if (prjRefs.Count == 0)
                    return;

                string timeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");

                bShowSubProjects = Cntx.GetBoolValue(anObject.ContextReference, "ShowSubProjects");
                bShowSkills = Cntx.GetBoolValue(anObject.ContextReference, "ShowSkillRequests");
                bShowMilestones = Cntx.GetBoolValue(anObject.ContextReference, "ShowMilestones");
                bShowEvaluation = Cntx.GetBoolValue(anObject.ContextReference, "ShowEvaluation");
                bShowEnterpriseMilestones = Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");

                string statusText = Cntx.GetStrValue(anObject.ContextReference, "Statuses", false);
                statuses.SetFromText(statusText);
                statuses.Remove("");

                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, SolTr.Translate("Time Schedule"), timeStep, AlfaGanttStyle.DetailedGantt);
                // Must run after the diagram exists and before the rows, because CreateProjectRow
                // appends an indicator row for each project row and stores that row's index.
                CreateIndicatorDataSet(anObject);

                for (int i = 0; i < prjRefs.Count; i++)
                {
                    AlfaReference prjRef = prjRefs[i];
                    prjNode = prjMngr.GetProjectStructure(prjRef);

                    // For group or bucket reports, the status filter applies to the top-level
                    // projects. For a Project base, it applies to the first-level children inside
                    // CreateProjectRow instead.
                    if (baseClassName != "Project")
                    {
                        string pStatus = prjNode.Status;
                        if (statuses.Count > 0 && !statuses.Contains(pStatus))
                            continue;
                    }

                    AlfaRefImage prjImage = new AlfaRefImage(prjNode.Reference, prjNode.Name);
                    AlfaGanttDiagramRow prjRow = anObject.GanttDiagram.CreateRow(prjImage);

                    CreateProjectRow(anObject, prjNode, prjRow);
                }

                SetButtons(anObject);

                AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);

                TimeSpan diff = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
                // Same widening rule as the single-project schedule: a range under 10 days becomes
                // 12 months from Begin.
                if (diff.Days < 10)
                    anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);

                this.milestoneIcons = new AlfaGanttItemArray();
                if (bShowEnterpriseMilestones)
                    CreateEnterpriseMilestones(anObject);

                // The overridden CreateLegend checks the milestone templates passed along while
                // the rows were built, so it runs last.
                CreateLegend(anObject);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
	    }

        /// <summary>
        /// Recursive row builder for the report. It styles the row, adds the project bar and,
        /// optionally, milestone items and one indicator row. It then recurses into all children in
        /// their stored order, without any date sort.
        /// </summary>
        private void CreateProjectRow(AlfaPresentationGanttDiagram anObject, ProjectNode aPrjNode,
                AlfaGanttDiagramRow aGanttRow)
        {
            AlfaRefImage image = aPrjNode.RefImage;
            objectColors.SetGanttRowStyle(aGanttRow, image.Reference, aPrjNode.Stereotype);

            prjColors["Project:" + aPrjNode.Stereotype] = aGanttRow.Color;
            AlfaGanttItem prjItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, image, aPrjNode.Start, aPrjNode.End);
            aGanttRow.Items.Add(prjItem);

            objectColors.SetGanttItemStyle(prjItem, image.Reference, aPrjNode.Stereotype);

            if (bShowMilestones)
                msMngr.CreateAllMilestoneItemsForObject(aGanttRow, aPrjNode.Reference, msTemplates, ahmsTemplates);

            if (dsIndicators != null)
            {
                // An empty indicator row is added for every project row, even when no indicators
                // are returned, so DSRowIndex always matches the row's position. For the third
                // project row, Count is 3 and DSRowIndex is 2.
                dsIndicators.AddEmptyRow();
                evMngr.ComputeIndicators = true;
                AlfaDataSet indDS = evMngr.CreateIndicatorDataSet(aPrjNode.Reference, true, null);
                aGanttRow.DSRowIndex = dsIndicators.Count - 1;
                if (indDS != null && indDS.Count > 0)
                {
                    evMngr.AddPictureColumn(indDS, "RealValue");
                    for (int j = 0; j < indDS.Count; j++)
                    {
                        string msIconName = indDS.GetString(j, "Icon");
                        // The j-th indicator row is written into the j-th column, so the mapping
                        // depends on indDS listing indicators in the same order as the columns
                        // created in CreateIndicatorDataSet.
                        dsIndicators[dsIndicators.Count - 1][j].Set(msIconName);
                    }
                }
            }

            if (bShowSubProjects)
            {
                for (int i = 0; i < aPrjNode.Children.Count; i++)
                {
                    ProjectNode child = aPrjNode.Children[i];

                    // With a Project base, only direct children (Level 1) are filtered by status,
                    // and deeper levels are never filtered. With a group or bucket base, no
                    // children are filtered.
                    if (baseClassName == "Project" && child.Level == 1)
                    {
                        string cStatus = child.Status;
                        if (statuses.Count > 0 && !statuses.Contains(cStatus))
                            continue;
                    }

                    image = child.RefImage;
                    // The row is created before recursing so the grandchildren nest under it.
                    AlfaGanttDiagramRow childRow = aGanttRow.CreateRow(image);
                    CreateProjectRow(anObject, child, childRow);
                }
            }
        }

        /// <summary>
        /// Builds the empty indicator table, with one Picture column per available project
        /// indicator type, and attaches it to the presentation. Rows are added later, one per
        /// project row.
        /// </summary>
        private void CreateIndicatorDataSet(AlfaPresentationGanttDiagram anObject)
        {
            // Both references are cleared first, so when evaluation is off or no types exist, no
            // table from an earlier call remains.
            anObject.DataSet = null;
            dsIndicators = null;
            if (!bShowEvaluation)
                return;

            AlfaDataSet indTypeDS = evMngr.GetAvaliableIndicatorTypes("Project", null);
            if (indTypeDS == null || indTypeDS.Count == 0)
                return;

            dsIndicators = Cntx.CreateDataSet("", "");
            dsIndicators.Info = new AlfaDataSetInfo();

            for (int i = 0; i < indTypeDS.Count; i++)
            {
                string shortName = indTypeDS.GetString(i, "ShortName");
                // The column header falls back to the full Name when ShortName is empty.
                if (shortName == "")
                    shortName = indTypeDS.GetString(i, "Name");

                dsIndicators.AddColumn(shortName, AlfaValueType.Picture, false);
                dsIndicators.Info.CreateColInfo(shortName, i, 4).SubType = AlfaDataSetColSubType.Indicator;
            }

            // Attaching the table shows the indicators alongside the diagram rows through each
            // row's DSRowIndex.
            anObject.DataSet = dsIndicators;
        }

	    //-----------------------------------------------------
	    protected override void ExpandSelectedRow(AlfaPresentationObject anObject)
	    {
		    AlfaPresentationGanttDiagram anGO = (AlfaPresentationGanttDiagram)anObject;
		    if(anGO.IsRowSelected)
			    anGO.GanttDiagram.ExpandRow(anGO.GanttDiagram.Rows.IndexOf(anGO.SelectedItem));
	    }

        protected void CreateEnterpriseMilestones(AlfaPresentationGanttDiagram anObject)
        {
            this.milestoneIcons = MilestoneManager.CreateGanttEnterpriseMilestones(Cntx, anObject);
        }

        /// <summary>
        /// Adds project milestone groups to the base legend, but only when milestones are shown and
        /// at least one template was collected. It creates the legend first if the base did not.
        /// </summary>
        protected override void CreateLegend(AlfaPresentationObject anObject)
        {
            base.CreateLegend(anObject);

            if (bShowMilestones)
            {
                if (msTemplates.Count > 0 || ahmsTemplates.Count > 0)
                {
                    if (anObject.Legend == null)
                        anObject.CreateLegend();

                    MilestoneManager.CreateProjectMilestoneLegendGroups(anObject.Legend, msTemplates, ahmsTemplates);
                }
            }
        }

    }

    //---------------------------------------------------------------
    // PRJ_TMPL_SkillRequests
    //---------------------------------------------------------------
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_TMPL_SkillRequests : ObjectRelationDataSet
    {
	    public PRJ_TMPL_SkillRequests()
	    {
            // Copy and paste through the clipboard is switched off for this table.
            bAllowClipboard = false;
	    }

	    /// <summary>
	    /// Lists the skill requests of a template. The query uses qualified columns, with the skill
	    /// name first, a currency symbol after Rate, and then cost type and organization. The
	    /// result columns are then renamed to short names so that captions can be resolved from
	    /// SkillRequest properties.
	    /// </summary>
	    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
	    public override void OnGetData(AlfaPresentationDataSet anObject)
	    {
            try
            {
                ReadDefinition(anObject);

                // add extra property
                AlfaClassEntry skillEntry = vx.Entries.Find("SkillRequest");
                // When the definition has no SkillRequest entry, the method returns without
                // setting DataSet.
                if (skillEntry == null)
                    return;

                AlfaReference tmplRef = anObject.BaseReference;
                AlfaStrArray ssA = new AlfaStrArray(skillEntry.ShowProps, ',');
                // Example: ShowProps "Name,Rate,Count" becomes
                // "Skill.Name,SkillRequest.Name,SkillRequest.Rate,Currency.Symbol,SkillRequest.Count,CostType.Name,OrgaUnit.Name"
                // after the inserts below.
                ssA.AddPrefix("SkillRequest.");

                ssA.Insert(0, "Skill.Name");
                int rIndex = ssA.IndexOf("SkillRequest.Rate");
                if (rIndex != -1)
                    ssA.Insert(rIndex + 1, "Currency.Symbol");
                ssA.Add("CostType.Name");
                ssA.Add("OrgaUnit.Name");

                AlfaSql sql = new AlfaSql("SkillRequest", ssA.ToCommaString(), "Skill.Name,SkillRequest.Name");
                sql.Join = "LEFTJOIN Skill ON SkillRequest.Skill = Skill.REFSTR\r\n" +
                                   "LEFTJOIN CostType ON SkillRequest.CostType = CostType.REFSTR\r\n" +
                                   "LEFTJOIN OrgaUnit ON SkillRequest.Organization = OrgaUnit.REFSTR";

                // The Currency join is added only when Rate is shown, which matches the
                // Currency.Symbol column inserted above.
                if (rIndex != -1)
                    sql.Join += "\r\nLEFTJOIN Currency ON SkillRequest.Currency = Currency.REFSTR";

                sql.Where = "SkillRequest.Template CONTAINS '" + tmplRef + "'";

                AlfaDataSet reqDS = Cntx.GetDataSet(sql);

                reqDS.SortColumns.Clear();

                // The short names are built with the same inserts in the same order as the query
                // columns, so they line up by position. "Name,Rate,Count" becomes
                // "Skill,Name,Rate,Currency,Count,CostType,Organization".
                reqDS.Columns.Set(new AlfaStrArray(skillEntry.ShowProps, ','));

                reqDS.Columns.Insert(0, "Skill");
                rIndex = reqDS.Columns.IndexOf("Rate");
                if (rIndex != -1)
                    reqDS.Columns.Insert(rIndex + 1, "Currency");
                reqDS.Columns.Add("CostType");
                reqDS.Columns.Add("Organization");
                
                AlfaClass skillClass = Cntx.ModelSource.FindClassByName("SkillRequest");
                reqDS.Info = new AlfaDataSetInfo();
                reqDS.Info.FixedColCount = vx.NumberOfFixedColumns;

                // Caption info is created only for columns that resolve to a SkillRequest
                // property, and each one is given its column index i.
                for (int i = 0; i < reqDS.Columns.Count; i++)
                {
                    AlfaProperty prop = skillClass.GetProperty(reqDS.Columns[i]);
                    if (prop != null)
                        reqDS.Info.CreateColInfo(Cntx.GetPropertyCaption(skillClass, prop, true), i);
                }

                anObject.DataSet = reqDS;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
	    }

	    /// <summary>
	    /// Links each newly created skill request to the template shown, through the Template
	    /// relation.
	    /// </summary>
	    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
	    public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
	    {
            try
            {
                // add to parent relation
                Cntx.AddRelation(anInfo.Reference, "Template", anObject.BaseReference);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
	    }

	    /// <summary>
	    /// Duplicates exactly one selected skill request. Any other selection count throws, and the
	    /// exception is recorded on the error state. The copy is linked to the template first, and
	    /// then the source instance's data is copied into the new instance.
	    /// </summary>
	    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
	    public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
	    {
            try
            {
                if (anObject.GetSelection().Count != 1)
                    throw new AlfaSolutionException(SolTr.Translate("You must select one skill request."));

                // add to parent relation
                Cntx.AddRelation(anInfo.Reference, "Template", anObject.BaseReference);

                // copy the object

                AlfaInstance aSrcInstance = Cntx.GetInstance(aSrcRef);
                AlfaInstance aTrgInstance = anInfo.Instance;

                Cntx.ModelSource.CopyInstance(aSrcInstance, aTrgInstance, "");
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
	    }
    }

    //---------------------------------------------------------------
    // PRJ_ToBeApplicationLifecycle
    //---------------------------------------------------------------
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_ToBeApplicationLifecycle : ObjectTimeStatusPlan
    {
        public PRJ_ToBeApplicationLifecycle()
        {
        }

        /// <summary>
        /// Builds the application lifecycle Gantt for the projects of the report. It reads the view
        /// context and button state, resolves the base objects, optionally replaces them with all
        /// child projects, collects the applications into report data sets, and lets the inherited
        /// FillGantt draw them.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                string timeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");

                ReadGanttContext(anObject);
                SetGanttButtonState(anObject);

                anObject.GanttDiagram = null;

                ReportBaseObjectsInfo rInfo = ReportUtility.GetReportBaseObjectsInfo(Cntx, anObject, anObject.BaseReference);

                //--------- get objects to report -------------
                AlfaRefArray reportObjects = rInfo.Refs;
                // In AggregatedChildren mode, the base projects are replaced by all their child
                // projects. If there are none, the method returns with no diagram.
                if (anObject.ControlParameters == "AggregatedChildren")
                {
                    ProjectManager pMngr = new ProjectManager(Cntx);
                    pMngr.Init();

                    reportObjects = pMngr.GetAllChildProjects(reportObjects, false);

                    if (reportObjects.Count == 0)
                        return;

                    // Written back so that CreateReportDataSets works on the child projects.
                    rInfo.Refs = reportObjects;
                }
                //-------------------------------------------------

                EnableButtons(anObject, rInfo.ClassName);

                CreateReportDataSets(rInfo);

                string caption = "";

                anObject.GanttDiagram = null;

                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, caption, timeStep, AlfaGanttStyle.DetailedGantt);
                FillGantt(anObject.GanttDiagram, false);

                AdjustDiagramBeginEnd(anObject);

                // The schedule is sorted only when enabled, and bSortByDate selects the kind of
                // sort.
                if (bSortSchedule)
                    GanttDiagramManager.SortSchedule(anObject.GanttDiagram, bSortByDate);

                if(bShowEnterpriseMilestones)
                    CreateEnterpriseMilestones(anObject);

                CreateGanttLegend(anObject);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Collects the as-is and to-be applications of every project into one reference array and
        /// loads their name, version, ICT object and dates into dsObjects. dsICT and ds3Level are
        /// created empty.
        /// </summary>
        protected override void CreateReportDataSets(ReportBaseObjectsInfo anInfo)
        {
            dsICT = Cntx.CreateDataSet("", "");
            ds3Level = Cntx.CreateDataSet("", "");

            AlfaRefArray refsForDataSet = new AlfaRefArray();

            for (int i = 0; i < anInfo.Refs.Count; i++)
            {
                AlfaReference prjRef = anInfo.Refs[i];

                // AsIs
                AlfaRefArray appsAsIs = ArchitecturePlanManager.GetAsIsApplications(Cntx, prjRef);
                refsForDataSet.Adjoin(appsAsIs);

                // ToBe
                AlfaRefArray appsToBe = ArchitecturePlanManager.GetToBeApplications(Cntx, prjRef);
                refsForDataSet.Adjoin(appsToBe);
            }

            dsObjects = Cntx.GetDataSet(refsForDataSet, "Name,Version,ICTObject,StartDate,EndDate", "Name,Version");

            // This changes the caller's info object, and it is set before the check so that the
            // error message uses the Project class caption.
            anInfo.ClassName = "Project";

            if (dsObjects == null)
                throw new AlfaSolutionException(CommonUtil.GetClassTrCaption(Cntx, anInfo.ClassName) + ":" +
                    SolTr.Translate("The relevant objects cannot be found for the lifecycle report."));
        }
    }

    //---------------------------------------------------------------
    // PRJ_ToBeBusinessSupportReport
    //---------------------------------------------------------------
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_ToBeBusinessSupportReport : ITMPM_ObjectMatrixReport
    {
        public PRJ_ToBeBusinessSupportReport()
        {
        }

        //----------------------------------------------------------
        protected override ITMap CreateObjectMap(AlfaPresentationObject anObject)
        {
            // Resolves the report's base objects and builds a temporary to-be map from them. It
            // returns null when AggregatedChildren finds no child projects or when no map can be
            // created.
            ReportBaseObjectsInfo rInfo = ReportUtility.GetReportBaseObjectsInfo(Cntx, anObject, anObject.BaseReference);

            //--------- get objects to report -------------
            AlfaRefArray reportObjects = rInfo.Refs;
            // AggregatedChildren swaps in all child projects but leaves rInfo.Refs unchanged, and
            // only reportObjects is passed on.
            if (anObject.ControlParameters == "AggregatedChildren")
            {
                ProjectManager pMngr = new ProjectManager(Cntx);
                pMngr.Init();

                reportObjects = pMngr.GetAllChildProjects(reportObjects, false);

                if (reportObjects.Count == 0)
                    return null;
            }
            //-------------------------------------------------

            string      cellTypeList = anObject.ControlParameters;
            // ControlParameters is passed as the cell type list, so in AggregatedChildren mode
            // that same string is also passed as cellTypeList.
            ProjectToBeMapReport projToBeMapReport = ProjectToBeMapReport.CreateTmpMapFromObjects (Cntx, anObject.ContextReference, reportObjects, rInfo.ClassName,
                            bShowBaseItemOnly, cellTypeList);

            if (projToBeMapReport == null)
                return null;

            // When applications, ICT objects or items are consolidated or joined, time info and
            // services are hidden.
            if (projToBeMapReport.AppConsolidation || projToBeMapReport.ICTConsolidation || projToBeMapReport.JoinItems)
            {
                projToBeMapReport.ShowTimeInfo = false;
                projToBeMapReport.ShowServices = false;
            }

            // The notepad is hidden in every case.
            projToBeMapReport.ShowNotepad = false;

            return projToBeMapReport;
        }
    }
}
