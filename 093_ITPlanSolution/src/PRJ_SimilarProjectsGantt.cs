/*
 * Draws a Gantt diagram of the projects that are similar to the base project, reusing the row,
 * legend and milestone code of PRJ_TimeScheduleGantt. The display options (time step, subprojects,
 * enterprise milestones, similarity set and statuses) are read from the context instance.
 * ProjectSimilarityHelper finds the similar projects using this class's ProjectManager. The base
 * project is drawn as the first row, followed by each similar project once.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class PRJ_SimilarProjectsGantt : PRJ_TimeScheduleGantt
  {
    public PRJ_SimilarProjectsGantt()
    {
    }

    /// <summary>
    /// Registered as the handler for OnGetData.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetGanttData(AlfaPresentationGanttDiagram anObject)
    {
      try
      {
        SetButtons(anObject);
        this.objectColors = new ObjectClassColors(cntx);
        anObject.GanttDiagram = null;
        InitializeLegend(anObject);
        string timeStep = cntx.GetStrValue(anObject.ContextReference, "TimeStep");
        this.bShowSubProjects = cntx.GetBoolValue(anObject.ContextReference, "ShowSubProjects");
        this.bShowEnterpriseMilestones = cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");
        string similaritiesSet = cntx.GetStrValue(anObject.ContextReference, "SimilaritiesSet");
        // Skills are never shown in this diagram, whatever the context instance holds.
        this.bShowSkills = false;
        string statusText = cntx.GetStrValue(anObject.ContextReference, "Statuses", false);
        this.statuses.SetFromText(statusText);
        // The ProjectManager is created and initialised only once and kept in the field. Later
        // refreshes reuse it, and the helper is given this same instance instead of building its
        // own.
        if (this.prjMngr == null)
        {
          this.prjMngr = new ProjectManager(cntx);
          this.prjMngr.Init();
        }
        ProjectSimilarityHelper similarityHelper = new ProjectSimilarityHelper(cntx)
        {
          ProjectManager = this.prjMngr
        };
        AlfaDataSet similarityDataSet = similarityHelper.GetSimilarityDataSet(anObject.BaseReference, similaritiesSet, this.statuses);
        // With no similar projects, the method returns before any diagram is created, so
        // GanttDiagram stays null.
        if (AlfaDataSet.IsNullOrEmpty(similarityDataSet))
        {
            return;
        }
        AlfaRefArray rowsReferences = similarityDataSet.GetRowsReferences();
        // The helper returns one row per matching architecture link, so a project can appear
        // several times. Duplicates are removed, and the base project is moved to the front.
        rowsReferences.RemoveDuplications();
        rowsReferences.Remove(anObject.BaseReference);
        rowsReferences.Insert(0, anObject.BaseReference);
        SolutionCommonUtil.CreateDefaultGanttDiagram(cntx, anObject, SolTr.Translate("Time Schedule"), timeStep, AlfaGanttStyle.DetailedGantt);
        for (int i = 0; i < rowsReferences.Count; i++)
        {
          AlfaReference prjRef = rowsReferences[i];
          // The structure of each project is loaded and stored in prjNode, then the inherited
          // CreateProjectRow draws the row.
          this.prjNode = this.prjMngr.GetProjectStructure(prjRef);
          AlfaRefImage image = new AlfaRefImage(this.prjNode.Reference, this.prjNode.Name);
          AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow(image);
          CreateProjectRow(anObject, this.prjNode, row);
        }
        AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);
        TimeSpan end = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
        // If the whole span is under 10 days, the end is moved to 12 months after the begin.
        // Example: a begin plus 4 days becomes a begin plus 12 months.
        if (end.Days < 10)
        {
          anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);
        }
        // The milestone icons are reset on each load before enterprise milestones are optionally
        // added.
        this.milestoneIcons = new AlfaGanttItemArray();
        if (this.bShowEnterpriseMilestones)
        {
          CreateEnterpriseMilestones(anObject);
        }
        CreateLegend(anObject);
      }
      catch (Exception exception)
      {
        anObject.ErrorState.Set(exception, AppError.Error);
      }
    }
  }
}
