/*
 * Supplies two selection lists for the current user's workflows. OnGetUserTemplates lists the
 * workflow templates available to the user, plus the templates behind workflows the user owns or
 * initiated, and marks those referenced in the context's Templates. OnGetUserWorkflows lists the
 * user's owned or initiated workflows by name and marks those named in the context's Workflows
 * text.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("ViewHandler")]
  public class WF_UserWorkflowsViewHandler : AlfaExecutable
  {
    public WF_UserWorkflowsViewHandler()
    {
    }

    [AlfaMethod("ViewHandler","OnGetControlData")]
    public void OnGetUserTemplates(IAlfaView aView, IAlfaControl aCtrl)
    {
      try 
      {
        AlfaRefArray templRefs = Cntx.GetRefArrayValue(aView.ContextReference, "Templates");
        AlfaWorkflowTemplateArray wfTemplates = AlfaWorkflowManager.GetUserWorkflowTemplates(Cntx.ModelSource, Cntx.GetCurrentUser(), MMUseCaseManager.UseCases.Unspecified);
        
        AlfaDataSet dSet = Cntx.CreateDataSet("", "");
        dSet.AddColumn("Name", AlfaValueType.MLString, true);
        
        for (int i = 0; i < wfTemplates.Count; i++) 
        {
          AlfaWorkflowTemplate wfTemplate = wfTemplates[i];
          AlfaDataSetRow row1 = dSet.AddEmptyRow();
          row1.Reference = wfTemplate.Reference;
          row1.Values[dSet.GetColIndex("Name")].Set(Tr.TranslateMM(wfTemplate.Caption));
        }
        dSet.Sort(false);

        AlfaReference currUserRef = Cntx.GetCurrentUser().Reference;
        AlfaSql sql = new AlfaSql("Workflow", "Name,Template,Caption", "Caption");
        // The filter is in prefix form: an OR of Owner CONTAINS user and Initiator CONTAINS user.
        sql.Where = "(OR " + "Owner" + " CONTAINS " + currUserRef.ToSqlString() + " " + "Initiator" + " CONTAINS " + currUserRef.ToSqlString() + ")";

        AlfaDataSet dSet1 = Cntx.GetDataSet(sql);

        for (int i = 0; i < dSet1.Count; i++) 
        {
          AlfaReference wfTemplateRef = dSet1.GetReference(i, "Template");
          // Workflows without a template, or whose template is already listed, are skipped, so
          // each template appears once.
          if( wfTemplateRef.IsEmpty )
            continue;

          if( dSet.Rows.FindRowByReference(wfTemplateRef) != null ) 
          {
            continue;
          }
        
          AlfaDataSetRow row1 = dSet.AddEmptyRow();
          row1.Reference = wfTemplateRef;
          string caption = dSet1.GetString(i, "Caption");
          row1.Values[dSet.GetColIndex("Name")].Set(Tr.TranslateMM(caption));

        }
        // Rows are preselected by matching references against the Templates value.
        dSet.Select(templRefs, true);
        dSet.ExpandAllRows();
        dSet.Sort();

        aCtrl.DataSet = dSet;
      } 
      catch (Exception anException) 
      {
        aView.ErrorState.Set(anException, AppError.Error);
      }
    }

    [AlfaMethod("ViewHandler","OnGetControlData")]
    public void OnGetUserWorkflows(IAlfaView aView, IAlfaControl aCtrl)
    {
      try 
      {
        AlfaReference currUserRef = Cntx.GetCurrentUser().Reference;

        string strValue = Cntx.GetStrValue(aView.ContextReference, "Workflows");
        AlfaStrArray wfStr = new AlfaStrArray();
        wfStr.SetFromText(strValue);
       
        AlfaSql sql = new AlfaSql("Workflow", "Name,Caption", "");
        sql.Distinct = true;
        sql.Where = "(OR " + "Owner" + " CONTAINS " + currUserRef.ToSqlString() + " " + "Initiator" + " CONTAINS " + currUserRef.ToSqlString() + ")";

        AlfaDataSet dSet = Cntx.GetDataSet(sql);
        // Rows with duplicate Name values are dropped. Each remaining row shows its translated
        // Caption as the Name label, and the Caption column is removed afterwards since it only
        // fed that label.
        dSet = dSet.RemoveDuplications("Name");
        for( int i=0; i<dSet.Count; i++ )
        {
          string wfTemplateName = dSet.GetString(i, "Name");
          string caption = dSet.GetString(i, "Caption");
          dSet[i].Values[dSet.GetColIndex("Name")].TranslatedDatum = Tr.TranslateMM(caption);
          if( wfStr.Contains(wfTemplateName) )
            dSet.Select(i,true);
        }
        dSet.RemoveColumn("Caption");
        aCtrl.DataSet = dSet;
      } 
      catch (Exception anException) 
      {
        aView.ErrorState.Set(anException, AppError.Error);
      }
    }
  }
}
