/*
 * Project editor that records values when the view opens and acts on what changed when it is
 * confirmed. OnEnterView stores the start date's fiscal year, the BucketEqualAllocation flag and
 * an optional BaseProject global, then calls the base editor. Two control-data handlers fill a
 * primary-object list and a top-level bucket list, pre-selecting the current values. OnExitView
 * runs the base save first and continues only if it raised no error. It then updates the
 * business-case period if the fiscal year moved, fills a new project from a template or base
 * project, or reallocates buckets if the allocation flag changed.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class PRJ_EditorHandler : ArtifactEditorHandler
  {
    /// <summary>
    /// Fiscal year of the start date at entry; stays -1 for a new instance.
    /// </summary>
    private int iStartYear = -1;
    private MonetaryManagerDef mmDef = null;
    protected bool oldAlloc = false;
    private AlfaReference baseProject = AlfaReference.Empty;

    public PRJ_EditorHandler()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public override void OnEnterView(IAlfaView aView)
    {
      try
      {
        mmDef = MonetaryManagerDef.GetDefinition(Cntx);

        if (!Cntx.IsInstanceNew(aView.BaseReference))
        {
          DateTime startDate = Cntx.GetDateTimeValue(aView.BaseReference, "StartDate");
          iStartYear = mmDef.FiscalYearDef.GetFiscalYear(startDate);
        }

        oldAlloc = Cntx.GetBoolValue(aView.BaseReference, "BucketEqualAllocation");
        // Set only when the BaseProject global holds a reference; otherwise it stays Empty and the
        // base-project paths are skipped.
        if ((aView.Globals["BaseProject"] != null) && (aView.Globals["BaseProject"] is AlfaReference))
          baseProject = aView.Globals["BaseProject"] as AlfaReference;
        base.OnEnterView(aView);
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetPrimaryObject(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaReference rObj = aView.BaseReference;
        AlfaInstance instance = Cntx.GetInstance(rObj);
        string sType = Cntx.GetStrValue(instance, "Type");
        // A new Solution or Scenario takes its element list from the owning project (SolutionOf or
        // ScenarioOwner).
        if (Cntx.IsInstanceNew(rObj))
        {
          if (sType.Equals("Solution"))
            rObj = Cntx.GetRefValue(instance, "SolutionOf");
          else if (sType.Equals("Scenario"))
            rObj = Cntx.GetRefValue(instance, "ScenarioOwner");
        }

        ProjectManager prjMgr = new ProjectManager(Cntx);
        prjMgr.Init();
        AlfaDataSet dsObj = prjMgr.GetArchitectureElementsDataSet(rObj, "ICTObject,Application,StandardPlatform,Component");
        AlfaReference rPrimeObj = Cntx.GetRefValue(aView.BaseReference, "PrimaryObject");
        if (!rPrimeObj.IsEmpty)
        {
          // If no element list was found for a new project based on another one, a one-row list
          // holding only the current primary object is built, so it can still be shown selected.
          if ((dsObj == null) && Cntx.IsInstanceNew(aView.BaseReference) && !baseProject.IsEmpty)
          {
            AlfaRefImage refImage = Cntx.ModelSource.GetRefImage(rPrimeObj);
            dsObj = Cntx.CreateDataSet("Name", "Name");
            dsObj.AddRow(refImage.Image).Reference = rPrimeObj;
          }

          if (dsObj != null)
            dsObj.Select(rPrimeObj, true);
        }
        aCtrl.DataSet = dsObj;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetBucket(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaSql sql = new AlfaSql("Bucket", "Name", "Name");
        // Only buckets with no parent (ConsistsOf empty) are offered.
        sql.Where = "ConsistsOf IS NULL";
        AlfaDataSet dsBuckets = Cntx.GetDataSet(sql);
        AlfaReference rBucket = Cntx.GetRefValue(aView.BaseReference, "Bucket");
        if (!rBucket.IsEmpty)
          dsBuckets.Select(rBucket, true);
        aCtrl.DataSet = dsBuckets;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes)
    {
      if (!bRes)
        return;
      base.OnExitView(aView, bRes);
      if (aView.ErrorState.IsError)
        return;

      try
      {
        DateTime start = Cntx.GetDateTimeValue(aView.BaseReference, "StartDate");
        DateTime end = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");
        // Compares with the fiscal year recorded on entry and passes that old year, so a linked
        // business case can have its period updated.
        if ((mmDef.GetFiscalYear(start) != this.iStartYear) && (!Cntx.GetRefValue(aView.BaseReference, "BusinessCase").IsEmpty))
          BusinessCaseManager.UpdateBusinessCaseObjectPeriod(Cntx, aView.BaseReference, this.iStartYear);

        if (Cntx.IsInstanceNew(aView.BaseReference))
        {
          // A template takes precedence over a base project; with neither, nothing is copied into
          // the new project.
          AlfaReference prjTempl = (AlfaReference)aView.Globals["ProjectTemplate"];
          if (prjTempl != null)
          {
            CopyFromProjectTemplate(aView.BaseReference, prjTempl, start, end);
          }
          else if (!baseProject.IsEmpty)
          {
            ProjectManager prjMgr = new ProjectManager(Cntx);
            prjMgr.CopyProjectStructure(baseProject, aView.BaseReference);
          }
        }
        else
        {
          // Bucket allocation is recomputed only when the flag differs from its value on entry.
          bool bAlloc = Cntx.GetBoolValue(aView.BaseReference, "BucketEqualAllocation");
          if (oldAlloc != bAlloc)
            ProjectManager.UpdateBucketAllocation(Cntx, aView.BaseReference);
        }
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    private void CopyFromProjectTemplate(AlfaReference aPrjRef, AlfaReference aPrjTempl, DateTime aStart, DateTime anEnd)
    {
      // Copying from a template amounts to creating the project's skill requests from it.
      this.CreateSkillRequests(aPrjRef, aPrjTempl);
    }

    private void CreateSkillRequests(AlfaReference aPrjRef, AlfaReference aPrjTempl)
    {
      try
      {
        ProjectManager prjMgr = new ProjectManager(Cntx);
        prjMgr.Init();
        prjMgr.CreateProjectSkillRequestFromTemplate(aPrjRef, aPrjTempl);
      }
      catch (Exception)
      {
        throw;
      }
    }
  }
}
