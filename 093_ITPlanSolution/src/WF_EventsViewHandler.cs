/*
 * Feeds two selection controls for a workflow's event settings. OnEnterView loads the workflow for
 * the view's base reference and caches it in the view's Globals under Workflow, so later entries
 * reuse it; it also keeps it in a field. OnGetEvents lists workflow event types and marks those
 * stored in the context's Events text. OnGetSteps lists the template's steps and marks those
 * stored in Steps. OnGetSteps reads the field, so OnEnterView must have run on this handler first.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution  
{
  #region Class: WF_Events
  [AlfaClass("ViewHandler")]
  public class WF_EventsViewHandler : AlfaExecutable
  {
    AlfaWorkflow workflow = null;

    #region Constructors

    public WF_EventsViewHandler()
    {
    }
   
    #endregion

    [AlfaMethod("ViewHandler","OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      workflow = (AlfaWorkflow)aView.Globals["Workflow"];
      if(workflow == null)
      {
        workflow = AlfaWorkflow.ReadWorkflow(Cntx, aView.BaseReference);
        aView.Globals["Workflow"] = workflow;
      }
    }

    [AlfaMethod("ViewHandler","OnGetControlData")]
    public void OnGetEvents(IAlfaView aView, IAlfaControl aCtrl)
    {
      try 
      {
        // Events is a text list of event type names; a type is preselected when its name appears
        // there.
        string strValue = Cntx.GetStrValue(aView.ContextReference, "Events");
        AlfaStrArray eventsStr = new AlfaStrArray();
        eventsStr.SetFromText(strValue);

        // Only enum values whose names appear in this list get a row. The repeated None entries
        // add no extra rows, because iteration is driven by the enum values.
        AlfaStrArray eventTypes = new AlfaStrArray();
        eventTypes.Add(AlfaWorkflowEvent.Types.None.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.StepRefused.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.StepConfirmed.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.StepDelegated.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.WorkflowSuspended.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.WorkflowStarted.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.WorkflowWithdrawn.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.StepPerformed.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.WorkflowResumed.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.WorkflowFinished.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.None.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.None.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.None.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.None.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.None.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.None.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.None.ToString());
        eventTypes.Add(AlfaWorkflowEvent.Types.None.ToString());        

        AlfaDataSet dSet = new AlfaDataSet("", "");
        dSet.AddColumn("Name", AlfaValueType.MLString, true);

        // i counts rows actually added, so Select(i) targets the row just created even when enum
        // values are skipped. For example, if the third enum value is not listed, the fourth
        // becomes row 2.
        int i=0;
        foreach(AlfaWorkflowEvent.Types eventType in Enum.GetValues(typeof(AlfaWorkflowEvent.Types))) 
        {
          if(eventTypes.Contains(eventType.ToString()) ) 
          {
            AlfaDataSetRow row = dSet.AddEmptyRow();
            row.Values[0].Set(eventType.ToString());
            // The row value is the enum name, while TranslatedDatum carries the translated label.
            row.Values[0].TranslatedDatum = WF_Events.TranslateEventType(eventType);
            if(eventsStr.Contains(eventType.ToString()) )
              dSet.Select(i,true);
            i++;
          }
        }
        
        aCtrl.DataSet = dSet;
      } 
      catch (Exception anException) 
      {
        aView.ErrorState.Set(anException, AppError.Error);
      }
    }

    [AlfaMethod("ViewHandler","OnGetControlData")]
    public void OnGetSteps(IAlfaView aView, IAlfaControl aCtrl)
    {
      try 
      {
        string strValue = Cntx.GetStrValue(aView.ContextReference, "Steps");
        AlfaStrArray stepsStr = new AlfaStrArray();
        stepsStr.SetFromText(strValue);
       
        AlfaDataSet dSet = new AlfaDataSet("", "");
        dSet.AddColumn("Name", AlfaValueType.MLString, true);
        // Each template step adds exactly one row, so the loop index equals the row index passed
        // to Select.
        for (int i = 0; i < workflow.Template.StepTemplates.Count; i++)
        {
          AlfaWorkflowStepTemplate stepTemplate = workflow.Template.StepTemplates[i];
          AlfaDataSetRow row = dSet.AddEmptyRow();
          row.Values[0].Set(stepTemplate.Name);
          row.Values[0].TranslatedDatum = Tr.TranslateMM(stepTemplate.Caption);
          if(stepsStr.Contains(stepTemplate.Name))
            dSet.Select(i,true);
        }
        aCtrl.DataSet = dSet;
      }
      catch (Exception anException)
      {
        aView.ErrorState.Set(anException, AppError.Error);
      }
    }
  }
  #endregion Class: WF_EventsViewHandler
}
