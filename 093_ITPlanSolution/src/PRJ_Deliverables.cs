/*
 * Lists the current project's ProjectDeliverable instances, each annotated with name, class and
 * comments from the parent solution's architecture plan, and lets the user add plan items that are
 * not yet deliverables. OnGetData builds both the deliverables dataset and dsPlan; every plan row
 * matched to an existing deliverable is removed from dsPlan, so dsPlan ends up holding only the
 * candidates. OnGetSelector offers dsPlan for selection, and OnAddInstance creates one deliverable
 * per chosen reference through mngr. Both therefore rely on state left by OnGetData. Navigation
 * from a deliverable goes to the plan object it points at.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class PRJ_Deliverables : ObjectRelationDataSet
  {
    /// <summary>
    /// Remaining selectable plan rows, rebuilt on each OnGetData and handed to the selector.
    /// </summary>
    AlfaDataSet dsPlan;
    /// <summary>
    /// Created lazily on the first OnGetData and reused by later calls and by OnAddInstance.
    /// </summary>
    ProjectManager mngr;

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        (anObject as PageableDataSetBasedPO).DataSet = null;

        if (mngr == null)
        {
          mngr = new ProjectManager(Cntx);
          mngr.Init();
        }

        // Disabled up front; it is enabled again only at the end when candidates remain, so any
        // early return leaves it disabled.
        anObject.EnableButton("AddDeliverables", false);

        AlfaReference projRef = anObject.BaseReference;
        AlfaReference solRef = Cntx.GetRefValue(projRef, "Parent");

        // A project without a parent solution shows no table, since the dataset was already
        // cleared above.
        if (solRef.IsEmpty) return;

        ReadDefinition(anObject);

        // Find the projectdeliverable entry in the vx file
        AlfaClassEntry ai = vx.Entries.Find("ProjectDeliverable");
        if (ai == null) return;

        AlfaClass aiClass = Cntx.ModelSource.FindClassByName("ProjectDeliverable");
        AlfaStrArray aiDefaultCols = new AlfaStrArray(ai.ShowProps, ',');
        aiDefaultCols.Adjoin("Comments");	// add the comments since we're going to use this row to store the comments from the plan
        // calculate a validated list if to-be-selected columns
        AlfaStrArray sCols = new AlfaStrArray();
        // Names in ShowProps that are not properties of ProjectDeliverable are dropped, so the
        // query selects only existing columns.
        for (int i = 0; i < aiDefaultCols.Count; i++)
        {
          AlfaProperty p = aiClass.GetProperty(aiDefaultCols[i]);
          if (p != null)
          {
            sCols.Adjoin(p.Name);
          }
        }

        // dataset select command for this project
        AlfaSql sql = new AlfaSql("ProjectDeliverable", "Object," + sCols.ToCommaString()) { Where = "Project CONTAINS '" + projRef + "'" };
        AlfaDataSet ds = Cntx.GetDataSet(sql);
        // use the extra columns for info about the plan items
        ds.InsertColumn(0, "PlanComments", AlfaValueType.String, false);
        ds.InsertColumn(0, "ClassName", AlfaValueType.String, false);
        ds.InsertColumn(0, "ObjectName", AlfaValueType.String, false);

        ds.Info = new AlfaDataSetInfo { FixedColCount = vx.NumberOfFixedColumns };
        ds.Info.CreateColInfo(Tr.TranslateMM("Object"), ds.GetColIndex("ObjectName"), 20);
        ds.Info.CreateColInfo(Tr.TranslateMM("Class"), ds.GetColIndex("ClassName"), 20);
        ds.Info.CreateColInfo(Tr.TranslateMM("Type"), ds.GetColIndex("PlanComments"), 20);
        // The remaining width is shared evenly by integer division; for example, four property
        // columns get 15 each.
        int iAvgWidth = 60 / sCols.Count;
        for (int i = 0; i < sCols.Count; i++)
        {
          AlfaProperty p = aiClass.GetProperty(sCols[i]);
          sCols.Adjoin(p.Name);
          ds.Info.CreateColInfo(Cntx.GetPropertyCaption(aiClass, p, true), ds.GetColIndex(p.Name), iAvgWidth);
        }

        // get the plan list
        dsPlan = ArchitecturePlanManager.GetSolutionArchitectureDataSet(Cntx, solRef);
        dsPlan.Info = new AlfaDataSetInfo();
        dsPlan.Info.CreateColInfo(SolTr.Translate("ID"), dsPlan.Columns.IndexOf("ID"), 10);
        dsPlan.Info.CreateColInfo(SolTr.Translate("Name"), dsPlan.Columns.IndexOf("Name"), 65);
        dsPlan.Info.CreateColInfo(SolTr.Translate("Version"), dsPlan.Columns.IndexOf("Version"), 10);
        dsPlan.Info.CreateColInfo(SolTr.Translate("Comments"), dsPlan.Columns.IndexOf("Comments"), 15);

        // Move column fonts, i.e. column fonts for the dataset
        ds.MoveDisposableFonts(dsPlan);

        // remove refs not byelong to the solution architecture plan
        for (int index = dsPlan.Count - 1; index >= 0; index--)
        {
          // Rows with an empty reference and rows whose class name starts with "Solution" are
          // kept; all other plan objects are removed.
          if (!dsPlan[index].Reference.IsEmpty && !Cntx.GetClassName(dsPlan[index].Reference).StartsWith("Solution"))
          {
            dsPlan.Rows.RemoveAt(index);
          }
        }
        // update our list with names, classes and comments from the plan
        for (int row = 0; row < ds.Count; row++)
        {
          AlfaReference componentRef = ds.GetReference(row, "Object");
          // The plan row is located by the reference held in the deliverable's Object column.
          int index = dsPlan.Rows.IndexOf(componentRef);
          if (index == -1) ds.PutValue(row, "ObjectName", "Unknown"); // not found in the plan
          else
          {
            // The display name joins the plan's Name and Version with " v." between them.
            ds.PutValue(row, "ObjectName", dsPlan.GetCombinedString(index, "Name,Version", " v.", true));
            ds.PutValue(row, "ClassName", Tr.TranslateMM(Cntx.GetClassCaption(componentRef)));
            ds.PutValue(row, "PlanComments", dsPlan.GetString(index, "Comments"));
            // The plan row's RowInfo is copied so the deliverable row is displayed like the plan
            // item.
            ds[row].RowInfo = dsPlan[index].RowInfo;
            // Removing the matched row is what leaves dsPlan with only unused plan items for the
            // selector and the Add button.
            dsPlan.Rows.RemoveAt(index);	// remove this row from the list
          }
        }
        // enable the Add button only if there are objects in the to-be-selected dataset
        if (dsPlan.Count > 0) anObject.EnableButton("AddDeliverables", true);

        (anObject as PageableDataSetBasedPO).DataSet = ds;
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        for (int i = 0; i < anInfo.RefBlock.Count; i++)
        {
          // One ProjectDeliverable is created per selected reference, linked to this project.
          mngr.CreateProjectDeliverable(anObject.BaseReference, anInfo.RefBlock[i]);
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
    public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Detaching deletes the ProjectDeliverable instance itself, not just a link to it.
        Cntx.DeleteInstance(anInfo.Reference);
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
    public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Navigation is redirected from the deliverable to the plan object stored in its Object
        // property.
        AlfaReference r2 = Cntx.GetRefValue(anInfo.Reference, "Object");
        anInfo.Reference = r2;
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
    public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Only plan items not yet used as deliverables are listed, and only the four solution
        // classes below can be picked.
        anInfo.SelectorInfo.DataSet = dsPlan;
        anInfo.SelectorInfo.MultiSelect = true;
        anInfo.SelectorInfo.Caption = "Select Project to Add";
        anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
        anInfo.SelectorInfo.SelectableClasses.Add("SolutionApplication");
        anInfo.SelectorInfo.SelectableClasses.Add("SolutionComponent");
        anInfo.SelectorInfo.SelectableClasses.Add("SolutionInformationFlow");
        anInfo.SelectorInfo.SelectableClasses.Add("SolutionBusinessSupport");
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
