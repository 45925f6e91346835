/*
 * Builds a resource-usage Gantt diagram with one top row, either for a person, for the person or
 * organization of a skill request, or for the provider of an IT resource. CreateSubRows fills that
 * row. For persons and org units it adds skill-request rows grouped by project and by requestor,
 * plus merged blockout-day bars. For every class other than Person it adds IT resource rows
 * grouped by project. The skill-request methods widen minDate and maxDate, and the blockout query
 * reads them, so the request rows must be built before the blockouts. Colors for the legend are
 * collected into the base class's maps while rows are built, and they are read when CreateLegend
 * runs at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AlfaCore;
using PrideRen;
using QuanoLix;
using System.Drawing;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class PRJ_ResourceUsage : PRJ_TimeScheduleGantt
  {
    /// <summary>
    /// Database driver taken from the model source on each data request; it is used only to format
    /// date literals in the SQL filters.
    /// </summary>
    AlfaDbDriverType dbDriver;
    /// <summary>
    /// Lower bound from the "Date" context value; MinValue means no bound. Bars that start earlier
    /// are clipped to start at this date.
    /// </summary>
    private DateTime calendarStart = DateTime.MinValue;
    /// <summary>
    /// minDate and maxDate hold the earliest clipped start and the latest end of all skill-request
    /// bars added. While either is still MinValue, the blockout query is skipped.
    /// </summary>
    private DateTime minDate = DateTime.MinValue;
    private DateTime maxDate = DateTime.MinValue;

    #region Constructors and destructors

    public PRJ_ResourceUsage()
    {
    }

    #endregion
    #region Methods

    /// <summary>
    /// Entry point for the diagram data. It reads the context settings, creates the default
    /// diagram, picks the top row from the base instance's class, fills it and then adjusts the
    /// time range, milestones and legend. Exceptions go to the object's error state.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetGanttData(AlfaPresentationGanttDiagram anObject)
    {
      try
      {
        // The legend is initialized before any rows are built because the row builders add colors
        // that CreateLegend later reads.
        InitializeLegend(anObject);
        // Clearing the diagram first leaves no stale diagram if creating the new one fails.
        anObject.GanttDiagram = null;
        this.dbDriver = Cntx.ModelSource.DatabaseDriver;
        string aTimeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
        bShowEnterpriseMilestones = Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");
        calendarStart = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");
        string defStatuses = Cntx.GetStrValue(anObject.ContextReference, "Statuses", false);
        statuses.SetFromText(defStatuses);
        // The empty entry is removed so that a blank "Statuses" text does not produce an IN filter
        // with an empty value. If nothing remains, the queries apply no status filter.
        statuses.Remove("");
        // The default diagram must exist before anObject.GanttDiagram.CreateRow is used below.
        SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, SolTr.Translate("Task Schedule"), aTimeStep, AlfaGanttStyle.DetailedGantt);

        AlfaReference objRef = anObject.BaseReference;
        AlfaInstance inst = Cntx.GetInstance(objRef);
        // If the base instance cannot be loaded, the method returns with an empty diagram, and no
        // milestones or legend are created.
        if (inst == null)
          return;

        // InitColors must run before the row builders ask the SkillManager for skill colors.
        skm = new SkillManager(Cntx);
        skm.InitColors();

        AlfaGanttDiagramRow objectRow = null;
        // Classes other than the three cases leave objectRow null, so the diagram stays empty.
        switch (inst.Class.Name)
        {
          case "Person":
            {
              AlfaRefImage instImage = Cntx.ModelSource.GetRefImage(objRef);
              objectRow = anObject.GanttDiagram.CreateRow(instImage);
              break;
            }
          case "SkillRequest":
            {
              // A skill request is shown through its person and falls back to its organization. If
              // both are empty, no row is created.
              AlfaReference inxRef = Cntx.GetRefValue(inst, "Person");
              if (inxRef.IsEmpty)
                inxRef = Cntx.GetRefValue(inst, "Organization");

              if (inxRef.IsEmpty) break;

              AlfaRefImage instImage = Cntx.ModelSource.GetRefImage(inxRef);
              objectRow = anObject.GanttDiagram.CreateRow(instImage);
              break;
            }
          case "ITResource":
            {
              // An IT resource is shown through its provider, and only if the provider is set.
              AlfaReference provRef = Cntx.GetRefValue(inst, "Provider");
              if (!provRef.IsEmpty)
              {
                AlfaRefImage instImage = Cntx.ModelSource.GetRefImage(provRef);
                objectRow = anObject.GanttDiagram.CreateRow(instImage);
              }
              break;
            }
        }
        if (objectRow == null) 
          return;

        // Sub-rows must be added before AdjustLayout so that the layout accounts for all items.
        CreateSubRows(objectRow);
        AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);
        TimeSpan span = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
        // 7 * 20 is 140 days. A diagram spanning, say, 60 whole days is widened to end twelve
        // months after its begin; spans of 140 days or more are left unchanged.
        if (span.Days < 7 * 20)
          anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);

        // The milestone array is reset before CreateEnterpriseMilestones runs, so icons from an
        // earlier call are not reused.
        this.milestoneIcons = new AlfaGanttItemArray();
        if (bShowEnterpriseMilestones)
          CreateEnterpriseMilestones(anObject);

        CreateLegend(anObject);
      }
      catch (System.Exception E)
      {
        anObject.ErrorState.Set(E, AppError.Error);
      }
    }

    /// <summary>
    /// Adds all child rows under the top row, choosing which groups to build from the class of the
    /// row's reference. The row needs a non-empty reference; without one nothing is added.
    /// </summary>
    private void CreateSubRows(AlfaGanttDiagramRow aRow)
    {
      AlfaReference instRef = aRow.RefImage.Reference;
      if (instRef.IsEmpty)
        return;

      string className = Cntx.GetClassName(instRef);
      AlfaSql sql = null;
      AlfaDataSet ds = null;

      if (className == "Person" || className == "OrgaUnit")
      {
        // Both builders update minDate and maxDate, and the blockout block below depends on those
        // values, so it must come after them.
        CreateProjectSkillRequest(aRow, className);
        CreateArtifactSkillRequest(aRow, className);

        // blockouts
        if (className == "Person" && this.minDate != DateTime.MinValue && this.maxDate != DateTime.MinValue)
        {
          // Blockout bars use the back color from the class settings, or red if there are none.
          AlfaClassSettings settings = Cntx.GetClassSettings("BlockoutCalendarItem");
          Color color = Color.Red;
          if (settings != null)
            color = settings.BackColor;

          sql = new AlfaSql("BlockoutCalendarItem", "BlockoutCalendarItem.Date,BlockoutCalendarItem.Name", "BlockoutCalendarItem.Date");
          sql.Join = "INNERJOIN PersonCalendar ON BlockoutCalendarItem.Calendar = PersonCalendar.REFSTR";
          // Reads the blockout days of calendars owned by this person between minDate and maxDate,
          // both inclusive, sorted by date.
          sql.Where = string.Format("(AND PersonCalendar.Owner = '{0}'"
                                    + " BlockoutCalendarItem.Date >= {1}"
                                    + " BlockoutCalendarItem.Date <= {2})", instRef, AlfaSql.GetDateSql(this.minDate, this.dbDriver), AlfaSql.GetDateSql(this.maxDate, this.dbDriver));
          ds = Cntx.GetDataSet(sql);
          for (int i = 0; i < ds.Count; i++)
          {
            string strVal = ds.GetString(i, "BlockoutCalendarItem.Name");
            DateTime dateVal = ds.GetDate(i, "BlockoutCalendarItem.Date");
            AlfaRefImage img = new AlfaRefImage(ds[i].Reference, strVal);
            // Each blockout day is drawn from its date to the following day, so a single day shows
            // as one day wide.
            AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, img, dateVal, dateVal.AddDays(1));
            item.Color = color;
            aRow.Items.Add(item);
            // Merges a run of rows that have the same name and consecutive dates into the bar just
            // created. For example, "Holiday" on days 1, 2 and 3 becomes one bar from day 1 to day
            // 4. Setting i to j makes the outer loop continue after the merged run. The run stops
            // at the first row with a different name or a date that is not exactly one day later.
            for (int j = i + 1; j < ds.Count; j++)
            {
              string strVal2 = ds.GetString(j, "BlockoutCalendarItem.Name");
              DateTime dateVal2 = ds.GetDate(j, "BlockoutCalendarItem.Date");
              if ((strVal != strVal2) || (dateVal2 != dateVal.AddDays(1)))
                break;

              item.End = dateVal2.AddDays(1);
              dateVal = dateVal2;
              i = j;
            }
          }
          // One legend entry covers all blockout bars, using the color of the last settings read.
          skillColors[SolTr.Translate("Person Blockout Days")] = color;
        }
      }

      if (className != "Person")
      {
        // Sorted by name and start date, not by project. A project can therefore recur later in
        // the data after another project, but its project row is created only once.
        sql = new AlfaSql("ITResource", "ITResource.Name,ITResource.StartDate,ITResource.EndDate,ITResource.Count,Project.REFSTR,Project.Name,Project.Status", "ITResource.Name,ITResource.StartDate,ITResource.EndDate");
        sql.Join = "INNERJOIN ResourcePlan ON ITResource.Requestor = ResourcePlan.REFSTR" + "\r\n";
        sql.Join += "INNERJOIN Project ON ResourcePlan.Project = Project.REFSTR";
        // The provider filter opens the AND group; the optional end-date and status conditions are
        // added inside it before it is closed.
        sql.Where = string.Format("(AND ITResource.Provider = '{0}'", instRef);
        if (calendarStart != DateTime.MinValue)
          sql.Where += string.Format(" ITResource.EndDate >= {0}", AlfaSql.GetDateSql(calendarStart, dbDriver));

        if (statuses.Count > 0)
          sql.Where += string.Format(" Project.Status IN {0}", statuses.ToString_NativeSql());

        sql.Where += ")";
        ds = Cntx.GetDataSet(sql);

        // Maps each project reference to the data set indexes of its IT resources, in query order.
        // Each list is therefore sorted by resource name and then start date.
        Hashtable skillRequests = new Hashtable();
        for (int i = 0; i < ds.Count; i++)
        {
          AlfaReference instance = ds.GetReference(i, "Project.REFSTR");
          AlfaIntArray arr = skillRequests[instance] as AlfaIntArray;
          if (arr == null)
          {
            arr = new AlfaIntArray();
            skillRequests[instance] = arr;
          }
          arr.Add((double)i);
        }

        AlfaReference prevProject = AlfaReference.Empty;
        for (int i = 0; i < ds.Count; i++)
        {
          AlfaReference project = ds.GetReference(i, "Project.REFSTR");
          // A project row is created on a project's first occurrence. Removing the key afterwards
          // makes later rows of the same project, appearing after another project, skip the
          // ContainsKey test.
          if (!project.Equals(prevProject) && skillRequests.ContainsKey(project))
          {
            prevProject = project;
            string projName = ds.GetString(i, "Project.Name");
            AlfaRefImage refImage = new AlfaRefImage(project, projName);
            AlfaGanttDiagramRow projectRow = aRow.CreateRow(refImage);
            AlfaIntArray arr = skillRequests[project] as AlfaIntArray;
            skillRequests.Remove(project);
            if (arr != null)
            {
              string skillRequestName = null;
              // iterate through skillrequests of the given project
              AlfaGanttDiagramRow skillrequestRow = null;
              for (int j = 0; j < arr.Count; j++)
              {
                int idx = arr[j];
                string skillRequestNameInternal = ds.GetString(idx, "ITResource.Name");
                // A new resource row starts whenever the name changes. Because the indexes are
                // sorted by name, resources with the same name share one row, with one bar each.
                if (skillRequestName == null || skillRequestNameInternal != skillRequestName)
                {
                  skillRequestName = skillRequestNameInternal;
                  refImage = new AlfaRefImage(AlfaReference.Empty, skillRequestNameInternal);
                  skillrequestRow = projectRow.CreateRow(refImage);
                }

                AlfaReference skillRequestRef = ds[idx].Reference;
                DateTime startDate = ds.GetDate(idx, "ITResource.StartDate");
                // Only the start is clipped. When calendarStart is set, the query already excludes
                // resources that end before it.
                if (startDate < this.calendarStart)
                  startDate = this.calendarStart;

                DateTime endDate = ds.GetDate(idx, "ITResource.EndDate");
                
                refImage = new AlfaRefImage(skillRequestRef, skillRequestNameInternal);
                AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, refImage, startDate, endDate);
                // IT resource bars use fixed colors and add no legend entries.
                item.Color = Color.Blue;
                item.TextColor = Color.Black;
                skillrequestRow.Items.Add(item);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds project rows with their skill-request rows for a person or an org unit. Rows are sorted
    /// by project name, then request name, then start date. A project's row is styled by its
    /// stereotype, and its color is recorded under "Project:" plus the stereotype for the legend.
    /// Each request bar is colored by its skill, is clipped to calendarStart and widens minDate and
    /// maxDate.
    /// </summary>
    private void CreateProjectSkillRequest(AlfaGanttDiagramRow aRow, string aClassName)
    {
      AlfaReference instRef = aRow.RefImage.Reference;

      AlfaSql sql = new AlfaSql("SkillRequest", "SkillRequest.Name,SkillRequest.StartDate,SkillRequest.EndDate,Project.REFSTR,Project.Name,Project.Stereotype,Skill.Name", "Project.Name,SkillRequest.Name,SkillRequest.StartDate");
      sql.Join = "INNERJOIN ResourcePlan ON SkillRequest.Project = ResourcePlan.REFSTR" + "\r\n";
      sql.Join += "INNERJOIN Project ON ResourcePlan.Project = Project.REFSTR" + "\r\n";
      sql.Join += "INNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR";
      // Any class other than Person is matched through the Organization reference.
      if (aClassName == "Person")
        sql.Where = string.Format("(AND SkillRequest.Person = '{0}'", instRef);
      else
        sql.Where = string.Format("(AND SkillRequest.Organization = '{0}'", instRef);
      if (calendarStart != DateTime.MinValue)
        sql.Where += string.Format(" SkillRequest.EndDate >= {0}", AlfaSql.GetDateSql(calendarStart, dbDriver));

      if (statuses.Count > 0)
        sql.Where += string.Format(" Project.Status IN {0}", statuses.ToString_NativeSql());
      
      sql.Where += ")";
      AlfaDataSet ds = Cntx.GetDataSet(sql);

      // Groups data set indexes by project reference, so that requests of a project whose rows are
      // not contiguous still end up under one project row.
      Hashtable skillRequests = new Hashtable();
      for (int i = 0; i < ds.Count; i++)
      {
        AlfaReference instance = ds.GetReference(i, "Project.REFSTR");
        AlfaIntArray arr = skillRequests[instance] as AlfaIntArray;
        if (arr == null)
        {
          arr = new AlfaIntArray();
          skillRequests[instance] = arr;
        }
        arr.Add((double)i);
      }

      AlfaReference prevProject = AlfaReference.Empty;
      for (int i = 0; i < ds.Count; i++)
      {
        AlfaReference project = ds.GetReference(i, "Project.REFSTR");
        if (!project.Equals(prevProject) && skillRequests.ContainsKey(project))
        {
          prevProject = project;
          string projName = ds.GetString(i, "Project.Name");
          string projStereotype = ds.GetString(i, "Project.Stereotype");
          AlfaRefImage refImage = new AlfaRefImage(project, projName);
          AlfaGanttDiagramRow projectRow = aRow.CreateRow(refImage);
          // The row style must be applied before its color is read on the next line.
          objectColors.SetGanttRowStyle(projectRow, refImage.Reference, projStereotype);

          prjColors["Project:" + projStereotype] = projectRow.Color;

          AlfaIntArray arr = skillRequests[project] as AlfaIntArray;
          skillRequests.Remove(project);
          if (arr != null)
          {
            string skillRequestName = null;
            // iterate through skillrequests of the given project
            AlfaGanttDiagramRow skillrequestRow = null;
            for (int j = 0; j < arr.Count; j++)
            {
              int idx = arr[j];

              // color schema
              Color skillBackColor = skm.GetSkillBackColor(Cntx, ds.GetString(idx, "Skill.Name", false));
              Color skillTextColor = skm.GetSkillTextColor(Cntx, ds.GetString(idx, "Skill.Name", false));
              string skillName = ds.GetString(idx, "Skill.Name");
              // Records each skill's back color for the legend; requests with the same skill
              // overwrite the entry with the same lookup result.
              skillColors[skillName] = skillBackColor;

              string skillRequestNameInternal = ds.GetString(idx, "SkillRequest.Name");
              if (skillRequestName == null || skillRequestNameInternal != skillRequestName)
              {
                skillRequestName = skillRequestNameInternal;
                refImage = new AlfaRefImage(AlfaReference.Empty, skillRequestNameInternal);
                skillrequestRow = projectRow.CreateRow(refImage);
                // A request row takes the colors of its first bar; later same-named bars keep
                // their own skill colors.
                skillrequestRow.Color = skillBackColor;
                skillrequestRow.TextColor = skillTextColor;
              }

              AlfaReference skillRequestRef = ds[idx].Reference;
              DateTime startDate = ds.GetDate(idx, "SkillRequest.StartDate");
              if (startDate < this.calendarStart)
                startDate = this.calendarStart;

              DateTime endDate = ds.GetDate(idx, "SkillRequest.EndDate");
              // The clipped start is what widens minDate, so blockouts before calendarStart are
              // not queried.
              if (minDate == DateTime.MinValue || startDate < minDate)
                minDate = startDate;

              if (endDate > maxDate)
                maxDate = endDate;

              refImage = new AlfaRefImage(skillRequestRef, skillRequestNameInternal);
              AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, refImage, startDate, endDate);
              item.Color = skillBackColor;
              item.TextColor = skillTextColor;
              skillrequestRow.Items.Add(item);
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds one row per requestor of skill requests that have one, for a person or an org unit,
    /// with request rows and bars beneath it. Unlike the project variant it applies no status
    /// filter. A requestor whose instance cannot be loaded gets no row, so its requests are not
    /// shown.
    /// </summary>
    private void CreateArtifactSkillRequest(AlfaGanttDiagramRow aRow, string aClassName)
    {
      AlfaReference instRef = aRow.RefImage.Reference;

      // Sorted by name, not by requestor, but each requestor still gets only one row.
      AlfaSql sql = new AlfaSql("SkillRequest", "SkillRequest.Name,SkillRequest.StartDate,SkillRequest.EndDate,Skill.Name,SkillRequest.Requestor", "SkillRequest.Name,SkillRequest.StartDate");
      sql.Join = "INNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR";
      // The trailing space separates the NOT NULL condition from the person or organization
      // condition appended inside the same AND group.
      sql.Where = "(AND SkillRequest.Requestor IS NOT NULL ";
      if (aClassName == "Person")
        sql.Where += string.Format(" SkillRequest.Person = '{0}'", instRef);
      else
        sql.Where += string.Format(" SkillRequest.Organization = '{0}'", instRef);

      if (calendarStart != DateTime.MinValue)
        sql.Where += string.Format(" SkillRequest.EndDate >= {0}", AlfaSql.GetDateSql(calendarStart, dbDriver));

      sql.Where += ")";
      AlfaDataSet ds = Cntx.GetDataSet(sql);

      Hashtable skillRequests = new Hashtable();
      for (int i = 0; i < ds.Count; i++)
      {
        AlfaReference instance = ds.GetReference(i, "SkillRequest.Requestor");
        AlfaIntArray arr = skillRequests[instance] as AlfaIntArray;
        if (arr == null)
        {
          arr = new AlfaIntArray();
          skillRequests[instance] = arr;
        }
        arr.Add((double)i);
      }

      AlfaReference prevInst = AlfaReference.Empty;
      for (int i = 0; i < ds.Count; i++)
      {
        AlfaReference reqor = ds.GetReference(i, "SkillRequest.Requestor");
        if (!reqor.Equals(prevInst) && skillRequests.ContainsKey(reqor))
        {
          prevInst = reqor;
          AlfaInstance inst = Cntx.GetInstance(reqor);
          if (inst != null)
          {
            AlfaRefImage instImage = Cntx.ModelSource.GetRefImage(inst);
            AlfaGanttDiagramRow artifactRow = aRow.CreateRow(instImage);
            objectColors.SetGanttRowStyle(artifactRow, reqor, inst.StereotypeName);
            // The legend key joins the class name and the stereotype index; for example, a
            // requestor of class X with stereotype index 2 gives "X:2".
            string ss = inst.Class.Name + ":" + inst.Class.GetStereotypeIndex(inst.StereotypeName).ToString();
            resourceColors[ss] = artifactRow.Color;

            AlfaIntArray arr = skillRequests[reqor] as AlfaIntArray;
            skillRequests.Remove(reqor);
            if (arr != null)
            {
              string skillRequestName = null;
              // iterate through skillrequests of the given requestor
              AlfaGanttDiagramRow skillrequestRow = null;
              for (int j = 0; j < arr.Count; j++)
              {
                int idx = arr[j];

                Color skillBackColor = skm.GetSkillBackColor(Cntx, ds.GetString(idx, "Skill.Name", false));
                Color skillTextColor = skm.GetSkillTextColor(Cntx, ds.GetString(idx, "Skill.Name", false));
                string skillName = ds.GetString(idx, "Skill.Name");
                skillColors[skillName] = skillBackColor;

                string skillRequestNameInternal = ds.GetString(idx, "SkillRequest.Name");
                if (skillRequestName == null || skillRequestNameInternal != skillRequestName)
                {
                  skillRequestName = skillRequestNameInternal;
                  instImage = new AlfaRefImage(AlfaReference.Empty, skillRequestNameInternal);
                  skillrequestRow = artifactRow.CreateRow(instImage);
                  skillrequestRow.Color = skillBackColor;
                  skillrequestRow.TextColor = skillTextColor;
                }

                AlfaReference skillRequestRef = ds[idx].Reference;
                // Bars here follow the same rules as the project variant: the start is clipped to
                // calendarStart, and minDate and maxDate are widened.
                DateTime startDate = ds.GetDate(idx, "SkillRequest.StartDate");
                if (startDate < this.calendarStart)
                  startDate = this.calendarStart;

                DateTime endDate = ds.GetDate(idx, "SkillRequest.EndDate");
                if (minDate == DateTime.MinValue || startDate < minDate)
                  minDate = startDate;

                if (endDate > maxDate)
                  maxDate = endDate;

                instImage = new AlfaRefImage(skillRequestRef, skillRequestNameInternal);
                AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, instImage, startDate, endDate);
                item.Color = skillBackColor;
                item.TextColor = skillTextColor;
                skillrequestRow.Items.Add(item);
              }
            }
          }
        }
      }
    }
    #endregion
  }
}
