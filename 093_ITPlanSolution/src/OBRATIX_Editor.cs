/*
 * Editor handler for milestone records, both template milestones and the AdHocMilestone class. On
 * entry it hides the subprojects page unless the linked object is a Project and loads the
 * milestone templates. It then copies the caption from the matching template milestone, or, for ad
 * hoc milestones, adjusts the plan date controls by the Commited flag. OnGetTemplates later reads
 * the manager loaded on entry. The class and Commited state decide whether OnExitView copies
 * PlanDate to OriginalPlanDate.
 */
using System;
using System.Linq;
using ObdaLix;
using AlfaCore;
using PrideRen;
using QuanoLix;


namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class OBRATIX_Editor : AlfaExecutable
  {
    protected MilestoneManager manager = null;
    protected bool bAdHocMilestoneClass = false;
    protected MilestoneTemplate template = null;
    /// <summary>
    /// Defaults to true, so OnExitView copies nothing unless OnEnterView read an uncommitted ad hoc
    /// milestone.
    /// </summary>
    protected bool bCommited = true;

    public OBRATIX_Editor()
    { }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    virtual public void OnEnterView(IAlfaView aView)
    {
      try
      {
        AlfaReference objectRef = Cntx.GetRefValue(aView.BaseReference, "Object");
        // Subprojects only apply when the linked object is a Project.
        if (Cntx.GetClassName(objectRef) != "Project")      
        {
          IAlfaControl fld = aView.FindControl("SubProjectsPage");
          if (fld != null)
            fld.Visible = false;
        }

        string className = Cntx.GetClassName(aView.BaseReference);
        bAdHocMilestoneClass = className == "AdHocMilestone";
        manager = new MilestoneManager(this.Cntx);
        manager.ReadXml();
        string capMilestoneTemplateName = Cntx.GetStrValue(aView.BaseReference, "Template");
        string milestoneName = Cntx.GetStrValue(aView.BaseReference, "Name");
        template = manager.FindTemplate(capMilestoneTemplateName);
        // Template milestones take their caption from the template definition found by name.
        // Nothing changes if the template or milestone is missing.
        if (!bAdHocMilestoneClass)
        {
          if (template != null)
          {
            MilestoneDef milestoneDef = template.FindMilestone(milestoneName);
            if (milestoneDef != null)
              Cntx.PutValue(aView.BaseReference, "Caption", milestoneDef.Caption);
          }
        }
        else
        { 
          bCommited = Cntx.GetBoolValue(aView.BaseReference, "Commited");
          // Before commit OriginalPlanDate is hidden and PlanDate is edited. After commit PlanDate
          // is locked and OriginalPlanDate stays visible.
          if (!bCommited)
          {
            IAlfaControl planDateCtrl = aView.FindControlByProperty("OriginalPlanDate");
            if(planDateCtrl != null)
              planDateCtrl.Visible = false;
          }
          else
          {
            IAlfaControl planDateCtrl = aView.FindControlByProperty("PlanDate");
            if (planDateCtrl != null)
              planDateCtrl.Enabled = false;
          }
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Cancelled);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetSubProjects(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaReference objectRef = Cntx.GetRefValue(aView.BaseReference, "Object");
        if (objectRef.IsEmpty) return;
        AlfaRefArray subProjRefs = Cntx.GetRefArrayValue(aView.BaseReference, "SubProjects");
        AlfaSql aSql = new AlfaSql("Project", "Name,Number", "Name");
        // Offers projects whose Parent contains the linked object, with the ones already stored in
        // SubProjects checked.
        aSql.Where = "Parent CONTAINS '" + objectRef + "'";
        AlfaDataSet ds = Cntx.GetDataSet(aSql);
        ds.Select(subProjRefs, true);
        aCtrl.DataSet = ds;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Cancelled);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetTemplates(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaStrArray capTemplates = new AlfaStrArray();
        AlfaStrArray apTemplates = new AlfaStrArray();
        // Only templates that allow ad hoc extension are offered, with names and translated
        // captions at matching positions.
        foreach (MilestoneTemplate template in manager.Templates)
        {
          if (template.AllowAdHocExtension)
          {
            capTemplates.Add(template.Name);
            apTemplates.Add(Tr.TranslateMM(template.Caption));
          }
        }

        // With no such template the control keeps whatever data set it had.
        if (capTemplates.Count == 0)
          return;

        AlfaDataSet templateSet = Cntx.CreateStringDataSet(capTemplates, apTemplates, true, true);
        string capMilestoneTemplateName = Cntx.GetStrValue(aView.BaseReference, "Template");
        templateSet.Select(capMilestoneTemplateName, true);
        aCtrl.DataSet = templateSet;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Cancelled);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    virtual public void OnExitView(IAlfaView aView, bool bRes)
    {
      try
      {
        if (!bRes) return;
        // While an ad hoc milestone is uncommitted, every confirmed save copies PlanDate into
        // OriginalPlanDate. It therefore holds the last plan date saved before commit.
        if (!bCommited && bAdHocMilestoneClass)
        {
          DateTime planDate = Cntx.GetDateTimeValue(aView.BaseReference, "PlanDate");
          Cntx.PutValue(aView.BaseReference, "OriginalPlanDate", planDate);
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Cancelled);
      }
    }



  }
}
