/*
 * Builds a lifecycle Gantt chart for a base object and its stacks. OnGetData resets the chart and
 * reads its context, creates a default diagram at the context's TimeStep, and adds one parent row
 * for the base object. CreateStackRows then walks the root stacks and their sub-stacks
 * recursively, nesting each one as a child row. Every row is styled through objectColors and
 * filled from a lifecycle hash. Enterprise milestones are added only when
 * bShowEnterpriseMilestones is set, and the legend is added last.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class COM_StacksLifecycle : ObjectsTimeSchedule
  {
    public COM_StacksLifecycle()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationGanttDiagram anObject)
    {
      try
      {
        // TimeStep comes from the context reference and is passed to CreateDefaultGanttDiagram.
        string timeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
        anObject.GanttDiagram = null;
        ReadGanttContext(anObject);
        SetGanttButtonState(anObject);
        AlfaDataSet dsStacks = StackManager.GetObjectRootStacksDataSet(Cntx, anObject.BaseReference);
        SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, "", timeStep, AlfaGanttStyle.DetailedGantt);
        AlfaDataSet ds = Cntx.GetDataSet(anObject.BaseReference, "Name,Version,StartDate,EndDate", "");
        // If the base object yields no row, the default diagram created above stays without rows,
        // milestones or a legend.
        if (ds.Count == 0) return;
        Hashtable table = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, ds.GetRowsReferences());
        // The parent label joins Name and Version with " v.", for example "CRM" and "2" give "CRM
        // v.2"; stack rows use " #" instead.
        AlfaRefImage refImg = ds.GetRefImage(0, "Name,Version", " v.");
        DateTime startDate = ds.GetDate(0, "StartDate");
        DateTime endDate = ds.GetDate(0, "EndDate");
        AlfaGanttDiagramRow parentRow = anObject.GanttDiagram.CreateRow(refImg);
        objectColors.SetGanttRowStyle(parentRow, parentRow.RefImage.Reference);
        // GetLifeCycleDef is called for each row's class before that row is filled.
        GetLifeCycleDef(anObject.BaseReference.ClassId);
        ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, parentRow, refImg.Reference, startDate, endDate, table, true);
        CreateStackRows(parentRow, dsStacks);
        AdjustDiagramBeginEnd(anObject);
        if (bShowEnterpriseMilestones)
          CreateEnterpriseMilestones(anObject);
        CreateGanttLegend(anObject);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    private void CreateStackRows(AlfaGanttDiagramRow aParentRow, AlfaDataSet dsStacks)
    {
      AlfaRefArray refs = dsStacks.GetRowsReferences();
      // The lifecycle hash is fetched once per nesting level, covering every stack at that level.
      Hashtable table = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, refs);
      for (int i = 0; i < dsStacks.Count; i++)
      {
        AlfaRefImage refImg = dsStacks.GetRefImage(i, "Name,Version", " #");
        DateTime startDate = dsStacks.GetDate(i, "StartDate");
        DateTime endDate = dsStacks.GetDate(i, "EndDate");
        AlfaGanttDiagramRow row = aParentRow.CreateRow(refImg);
        objectColors.SetGanttRowStyle(row, refImg.Reference);
        GetLifeCycleDef(refImg.ClassId);
        ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, row, refImg.Reference, startDate, endDate, table, true);
        // Recursion stops at stacks that have no sub-stacks, so the row depth follows the stack
        // nesting.
        AlfaDataSet dsSubStacks = StackManager.GetStackSubStacksDataSet(Cntx, refImg.Reference);
        if (dsSubStacks.Count != 0)
          CreateStackRows(row, dsSubStacks);
      }
    }
  }
}
