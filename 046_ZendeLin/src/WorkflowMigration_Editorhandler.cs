/*
 * Lets a user map each step of a workflow template to a step of a chosen target template, then
 * migrate workflows to that target. OnEnterView takes the template from the view globals and fills
 * two update-info objects: updateInfo, which the editor changes, and updateInfoBkp, which stays as
 * it was on entry. OnGetStepDataSet builds the step grid, and on its first successful run
 * BkpDataSet builds a matching grid from the entry state. ActualizeUpdateInfo writes the grid back
 * into updateInfo and the template; the button runs it and then migrates, and OnExitView runs it
 * only when DataChanged reports a difference from the entry grid.
 */
using System;
using QuanoLix;
using PrideRen;
using MibeNor;
using AlfaCore;

namespace ZendeLin
{
  [AlfaClass("EditorHandler")]
  public class WorkflowMigration_Editorhandler: AlfaExecutable
  {
    /// <summary>
    /// Set in OnEnterView; every later handler reads it without a null check.
    /// </summary>
    protected AlfaWorkflowTemplate source;
    protected AlfaWorkflowTemplateUpdateInfo updateInfo;
    /// <summary>
    /// Entry-time mapping, not edited afterwards; DataChanged compares the current target with its
    /// TargetTemplate.
    /// </summary>
    private AlfaWorkflowTemplateUpdateInfo updateInfoBkp=null;
    /// <summary>
    /// Grid built once by BkpDataSet from the entry mapping; DataChanged compares the current grid
    /// with it row by row.
    /// </summary>
    private AlfaDataSet dsBkp = null;
    private bool bInitialized=false;
    /// <summary>
    /// True when the template had no UpdateInfo on entry; DataChanged then only asks whether a
    /// target has been chosen.
    /// </summary>
    private bool bCreating=false;

    /// <summary>
    /// Grid marker for a source step with no target step; ActualizeUpdateInfo leaves such rows out
    /// of StepMap.
    /// </summary>
    private const string NONE="<NONE>";

    #region Handler
    [AlfaMethod("EditorHandler","OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        source=aView.Globals["AlfaWorkflowTemplate"] as AlfaWorkflowTemplate;
        if (source==null) throw new AlfaSolutionException(AlfaCore.Tr.Translate("Workflow template has not been defined."));
        // updateInfo is filled from source.UpdateInfo through Copy; the template's own UpdateInfo
        // is written only in ActualizeUpdateInfo.
        updateInfo=new AlfaWorkflowTemplateUpdateInfo();
        if (source.UpdateInfo!=null)
        {
          XmlSerializableUtils.Copy(source.UpdateInfo, AlfaWorkflowTemplateUpdateInfo.XMLTAG, updateInfo);
        }
        else
        {
          updateInfo.SourceTemplate=source.Name;
        }

        updateInfoBkp = new AlfaWorkflowTemplateUpdateInfo();
        bCreating = false;
        if (source.UpdateInfo != null)
        {
          XmlSerializableUtils.Copy(source.UpdateInfo, AlfaWorkflowTemplateUpdateInfo.XMLTAG, updateInfoBkp);
        }
        else
        {
          bCreating = true;
          updateInfoBkp.SourceTemplate = source.Name;
        }

        // Puts the source template name into the view's base reference as a String value.
        Cntx.PutValue(aView.BaseReference, "String", updateInfo.SourceTemplate);
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler","OnGetControlData")]
    public void OnGetTargetWorkflows(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaDataSet targets=Cntx.CreateDataSet();
        targets.AddColumn("Name", AlfaValueType.String, true);
        // Lists every design-time template and selects the row whose name equals the current
        // target, so an existing target appears preselected.
        for (int i=0;i<Cntx.ModelSource.WorkflowManager.DesignTimeTemplates.Count;i++)
        {
          AlfaDataSetRow aRow=targets.AddRow(Cntx.ModelSource.WorkflowManager.DesignTimeTemplates[i].Name);
          if (Cntx.ModelSource.WorkflowManager.DesignTimeTemplates[i].Name==updateInfo.TargetTemplate)
          {
            aRow.IsSelected=true;
          }
        }
        aCtrl.DataSet=targets;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler","OnGetPresentationData")]
    public void OnGetStepDataSet(AlfaPresentationDataSet anObject)
    {
      try
      {
        string trgTemplateName=anObject.View.GetControlValue("trgTemplate", true);
        AlfaWorkflowTemplate trg=Cntx.ModelSource.WorkflowManager.DesignTimeTemplates.FindByName(trgTemplateName);
        // An unknown or empty target name leaves the grid unset and skips the backup step.
        if (trg==null) return;

        // Step names from another target do not fit this one, so switching the target drops the
        // whole mapping.
        if (updateInfo.TargetTemplate!=trg.Name)
        {
          updateInfo.TargetTemplate=trg.Name;
          updateInfo.StepMap.Clear();
        }

        AlfaStrArray names=trg.StepTemplates.GetNames();
        AlfaDataSet stepsTo=Cntx.CreateStringDataSet(names, false, false, false);
        // NONE is added to the choices offered in each Target cell.
        stepsTo.AddEmptyRow().Values[0].Set(NONE);

        AlfaDataSet dsTrans=new AlfaDataSet("", "");
        dsTrans.AddColumn("Source", AlfaValueType.String, false);
        dsTrans.AddColumn("Target", AlfaValueType.String, false);
        dsTrans.Info=new AlfaDataSetInfo();
        dsTrans.Info.CreateColInfo(Tr.Translate("Source"), 0);
        dsTrans.Info.CreateColInfo(Tr.Translate("Target"), 1);

        for (int i = 0; i < source.StepTemplates.Count; i++)
        {
          AlfaWorkflowStepTemplate step = source.StepTemplates[i];
          AlfaDataSetRow row = dsTrans.AddEmptyRow();
          row.Values[0].Set(step.Name);
        }

        // Target per row: the mapped step if the target template has it, else a same-named step,
        // else NONE. Example: source step A mapped to B shows B; if the target lacks B but has A,
        // it shows A; with neither, NONE.
        for (int i = 0; i < dsTrans.Count; i++)
        {
          AlfaDataSetRow aRow = dsTrans[i];
          string sFrom = aRow.GetString(0, true);
          string sTo = updateInfo.GetTargetStep(sFrom);
          AlfaWorkflowStepTemplate stepTo = null;
          if (!string.IsNullOrEmpty(sTo))
          {
            stepTo=trg.StepTemplates.FindByName(sTo);
          }
          if (stepTo==null)
          {
            stepTo = trg.StepTemplates.FindByName(sFrom);
          }
          if (stepTo!=null)
          {
            aRow.Values[1].Set(stepTo.Name);
          }
          else
          {
            aRow.Values[1].Set(NONE);
          }
          AlfaDataSetCellInfo aCellSteps = aRow.GetCellInfo(1);
          if (aCellSteps == null)
          {
            aCellSteps = aRow.CreateCellInfo(1, false);
          }
          aCellSteps.Range = stepsTo;
        }
        ((PageableDataSetBasedPO)anObject).DataSet = dsTrans;

        // The backup grid is built only once, from the first target found, so later target changes
        // do not move the baseline.
        if (!bInitialized)
        {
          BkpDataSet(trg);
          bInitialized = true;
        }
      }
      catch (Exception ex)
      {
        anObject.View.ErrorState.Set(ex, AppError.Error);
      }
    }

    /// <summary>
    /// Repeats the grid building of OnGetStepDataSet, but from updateInfoBkp into dsBkp, giving the
    /// grid the editor would show for the entry state.
    /// </summary>
    public void BkpDataSet(AlfaWorkflowTemplate trg)
    {
      // As in the live grid, a different target empties the backup map, so its rows fall back to
      // same-named steps.
      if (updateInfoBkp.TargetTemplate != trg.Name)
      {
        updateInfoBkp.StepMap.Clear();
      }

      AlfaStrArray names = trg.StepTemplates.GetNames();
      AlfaDataSet stepsTo = Cntx.CreateStringDataSet(names, false, false, false);
      stepsTo.AddEmptyRow().Values[0].Set(NONE);

      dsBkp = new AlfaDataSet("", "");
      dsBkp.AddColumn("Source", AlfaValueType.String, false);
      dsBkp.AddColumn("Target", AlfaValueType.String, false);
      dsBkp.Info = new AlfaDataSetInfo();
      dsBkp.Info.CreateColInfo(Tr.Translate("Source"), 0);
      dsBkp.Info.CreateColInfo(Tr.Translate("Target"), 1);

      for (int i = 0; i < source.StepTemplates.Count; i++)
      {
        AlfaWorkflowStepTemplate step = source.StepTemplates[i];
        AlfaDataSetRow row = dsBkp.AddEmptyRow();
        row.Values[0].Set(step.Name);
      }

      for (int i = 0; i < dsBkp.Count; i++)
      {
        AlfaDataSetRow aRow = dsBkp[i];
        string sFrom = aRow.GetString(0, true);
        string sTo = updateInfoBkp.GetTargetStep(sFrom);
        AlfaWorkflowStepTemplate stepTo = null;
        if (!string.IsNullOrEmpty(sTo))
        {
          stepTo = trg.StepTemplates.FindByName(sTo);
        }
        if (stepTo == null)
        {
          stepTo = trg.StepTemplates.FindByName(sFrom);
        }
        if (stepTo != null)
        {
          aRow.Values[1].Set(stepTo.Name);
        }
        else
        {
          aRow.Values[1].Set(NONE);
        }
        AlfaDataSetCellInfo aCellSteps = aRow.GetCellInfo(1);
        if (aCellSteps == null)
        {
          aCellSteps = aRow.CreateCellInfo(1, false);
        }
        aCellSteps.Range = stepsTo;
      }
    }

    /// <summary>
    /// Rebuilds updateInfo from the controls: target name, then one StepMap entry per grid row
    /// whose Target is not NONE.
    /// </summary>
    private void ActualizeUpdateInfo(IAlfaView aView)
    {
      string trgTemplateName = aView.GetControlValue("trgTemplate", true);
      updateInfo.TargetTemplate=trgTemplateName;
      updateInfo.StepMap.Clear();
      AlfaDataSet dsSteps = aView.GetControlDataSet("dsSteps");
      // Without a grid the cleared map stays empty and nothing is written to the template.
      if (dsSteps==null) return;
      for (int i = 0; i < dsSteps.Count; i++)
      {
        string sFrom=dsSteps.GetString(i, "Source");
        string sTo=dsSteps.GetString(i, "Target");
        if (sTo!=NONE)
        {
          updateInfo.StepMap.Add(sFrom, sTo);
        }
      }

      // The template gets an UpdateInfo object if it has none, then receives updateInfo's content
      // and is flagged as changed.
      if (source.UpdateInfo==null) source.UpdateInfo=new AlfaWorkflowTemplateUpdateInfo();
      XmlSerializableUtils.Copy(updateInfo, AlfaWorkflowTemplateUpdateInfo.XMLTAG, source.UpdateInfo);

      source.Changed=true;
    }


    [AlfaMethod("EditorHandler","OnButtonClick")]
    public void OnExecuteUpdate(IAlfaView aView, IAlfaControl aBtn)
    {
      try
      {
        ActualizeUpdateInfo(aView);

        // With a server alias set and UpdateWFT enabled, the migration is registered as a job;
        // otherwise it runs here and reports counts.
        if (!string.IsNullOrWhiteSpace(Cntx.ModelSource.Alias.ApplicationServer.ServerAlias)&&
          Cntx.ModelSource.Alias.ApplicationServer.UpdateWFT)
        {
          Cntx.ModelSource.WorkflowManager.RegisterUpdateTemlateJob(source.UpdateInfo);
          lastMsg=AlfaCore.Tr.Translate("Workflow migration will be executed asynchronously");
        }
        else
        {
          AlfaRefArray lstUpdated=new AlfaRefArray();
          AlfaRefArray lstErrors=new AlfaRefArray();
          ErrorState res=Cntx.ModelSource.WorkflowManager.UpdateTemplate(source.UpdateInfo, lstUpdated, lstErrors);
          // Example: 3 migrated and 1 failed gives "3 workflows have been successfully migrated …
          // 1 workflows will continue with the old workflow template …".
          lastMsg=string.Format(AlfaCore.Tr.Translate("{0} workflows have been successfully migrated to the new workflow template {1}. {2} workflows will continue with the old workflow template {3}.")
            , lstUpdated.Count, updateInfo.TargetTemplate
            , lstErrors.Count, updateInfo.SourceTemplate);
          if (res.IsError)
          {
            // The error text from UpdateTemplate is added on a new line after the counts.
            lastMsg+="\r\n"+res.Message;
          }
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    private string lastMsg="";
    [AlfaMethod("EditorHandler","OnGetControlData")]
    public void OnGetLastMessage(IAlfaView aView, IAlfaControl aCntrl)
    {
      try
      {
        // Empty until OnExecuteUpdate has run; shows its latest result.
        aCntrl.Data=lastMsg;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler","OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      // A cancelled view keeps the template unchanged.
      if (!bRes) return;
      try
      {
        // Marking the template through ExpandManager happens only when the grid or target differs
        // from the entry state.
        if (DataChanged(aView))
        {
          ActualizeUpdateInfo(aView);
          Cntx.ModelSource.ExpandManager.SetChanges(source);
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    private bool DataChanged(IAlfaView aView)
    {
      AlfaDataSet dsSteps = aView.GetControlDataSet("dsSteps");
      // For a template that had no mapping, any chosen target counts as a change, whatever the
      // grid holds.
      if (bCreating) { return !string.IsNullOrEmpty(updateInfo.TargetTemplate); }
      if (updateInfoBkp.TargetTemplate!=updateInfo.TargetTemplate) { return true; }
      // Exactly one missing grid counts as a change; both missing counts as none.
      if (dsSteps==null && dsBkp==null) { return false; }
      if (dsSteps==null && dsBkp!=null) { return true; }
      if (dsSteps!=null && dsBkp==null) { return true; }
      // Both grids exist from here on.
      if (dsSteps.Count != dsBkp.Count) { return true; }
      // Rows are compared by position, so the same pairs in a different order count as a change.
      for (int i=0;i<dsSteps.Count;i++)
      {
        string sFrom = dsSteps.GetString(i, "Source");
        string sTo = dsSteps.GetString(i, "Target");
        string sFromBkp=dsBkp.GetString(i, "Source");
        string sToBkp = dsBkp.GetString(i, "Target");
        if (sFrom!=sFromBkp || sTo!=sToBkp)
        {
          return true;
        }
      }
      return false;
    }

    #endregion
  }
}
