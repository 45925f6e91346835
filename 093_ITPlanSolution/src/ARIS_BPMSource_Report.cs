/*
 * Builds a gap report for the process model linked to the base object through its ARIS_GUID and
 * ARIS_DBCONNECTION properties. Each gap is listed with a criticality icon. OnGetPresentationData
 * imports the model, computes the gaps and keeps both in fields. OnExecuteAction then applies
 * those gaps or builds a new SolutionBusinessProcessModel from them, so it relies on a data load
 * having run first on the same instance. Every ArisApiManager use releases its connection in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

[AlfaClass("ViewHandler")]
public class ARIS_BPMSource_Report : AlfaExecutable
{
  /// <summary>
  /// Loaded once and reused on later refreshes. EnableButtons reads it, so it must be set before
  /// that call.
  /// </summary>
  private ArisApiConfig arisConfig = null;
  /// <summary>
  /// The model and gaps from the last data load, which the actions consume.
  /// </summary>
  private ArisApiDiagram arisDgrm = null;
  private List<ArisApiGap> gaps = null;

  /// <summary>
  /// Re-read from the base object on every data load. connectionRef is reused by the actions.
  /// </summary>
  private string sourceGuid = "";
  private AlfaReference connectionRef = AlfaReference.Empty;

  [AlfaMethod("ViewHandler", "OnGetPresentationData")]
  public void OnGetPresentationData(AlfaPresentationDataSet anObject)
  {
    try
    {
      sourceGuid = Cntx.GetStrValue(anObject.BaseReference, "ARIS_GUID");
      connectionRef = Cntx.GetRefValue(anObject.BaseReference, "ARIS_DBCONNECTION");
      if (arisConfig == null)
      {
        arisConfig = ArisApiConfig.GetConfig( Cntx);
      }

      anObject.DataSet = null;
      AlfaDataSet ds = Cntx.CreateDataSet();
      ds.AddColumn("ICON", AlfaValueType.Picture, false);
      ds.AddColumn("NAME", AlfaValueType.Picture, false);

      ds.Info = new AlfaDataSetInfo();
      ds.Info.CreateColInfo(SolTr.Translate("Info"), ds.GetColIndex("ICON")).SubType = AlfaDataSetColSubType.Icon;
      ds.Info.CreateColInfo(SolTr.Translate("Description"), ds.GetColIndex("NAME"));
      // With the connection inactive, the report holds a single message row and no legend or
      // buttons are set up.
      if (!arisConfig.IsActive)
      {
        ds.AddEmptyRow();
        ds.PutValue(ds.Count - 1, "NAME", SolTr.Translate("Connection to ARIS server is not activated"));
        anObject.DataSet = ds;
        return;
      }

      // A missing GUID produces a message row but still reaches the legend and EnableButtons,
      // which hides both buttons.
      if (string.IsNullOrEmpty(sourceGuid))
      {
        ds.AddEmptyRow(); 
        ds.PutValue(ds.Count - 1, "NAME", SolTr.Translate("ARIS model GUID is undefined"));
      }
      else
      {
        ArisApiManager arisApiManager = new ArisApiManager(Cntx);
        arisApiManager.InitConnection(connectionRef);
        try
        {
            // The mapping is looked up by the base object's class and stereotype name. It steers
            // both the import and the process types used to detect gaps.
            ArisClassMapping mapping = arisApiManager.Connection.FindClassMappingByName(Cntx.ModelSource.GetClassAndStereotypeName(anObject.BaseReference)); 
            arisDgrm = arisApiManager.ImportArisBusinessProcessModel(anObject.BaseReference, sourceGuid, mapping);
          if (arisDgrm != null)
          {
            var arisProcessTypes = arisApiManager.GetProcessArisTypes(arisDgrm, mapping);
            gaps = arisApiManager.CreateBusinessProcessModelGapReport(arisDgrm, arisProcessTypes);
            // Rows get references with class id 999 and descending negative ids: the first gap
            // gets -1, the second -2, and so on, which keeps them distinct.
            int index = -1;
            for (int i = 0; i < gaps.Count; i++)
            {
              var gap = gaps[i];
              ds.AddEmptyRow();
              ds.PutValue(ds.Count - 1, "NAME", gap.Text);
              ds[ds.Count - 1].Reference = new AlfaReference(999, index--);
              if (gap.Criticality == ArisApiGapCriticality.Low)
              {
                ds.PutValue(ds.Count - 1, "ICON", "Icon:WF_Completed2");
              }
              else if (gap.Criticality == ArisApiGapCriticality.Medium)
              {
                ds.PutValue(ds.Count - 1, "ICON", "Icon:WF_ActivityPending");
              }
              else if (gap.Criticality == ArisApiGapCriticality.Heigh)
              {
                  ds.PutValue(ds.Count - 1, "ICON", "Icon:WF_ActivityPending2");
              }
              ds[ds.Count - 1].Tag = gap;
                }             
          }
        }
        finally
        {
          arisApiManager.ReleaseConnection();
        }
      }
                    
      AlfaPOLegendGroup legendGroup = anObject.CreateLegend().CreateGroup();
      legendGroup.CreateIcon("WF_Completed2", AlfaIconType.Unknown, SolTr.Translate("Non-Critical Changes"));
      legendGroup.CreateIcon("WF_ActivityPending", AlfaIconType.Unknown, SolTr.Translate("Critical Changes"));


      anObject.DataSet = ds;
      EnableButtons(anObject);

    }
    catch (Exception exc)
    {
      anObject.ErrorState.Set(exc);
    }
  }

  [AlfaMethod("ViewHandler", "OnExecuteAction")]
  public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
  {
    try
    {
      switch (anInfo.Name)
      {
        case "ApplyChanges":
          // Needs a loaded data set and a model imported by the last OnGetPresentationData;
          // otherwise the action does nothing.
          if (AlfaDataSet.IsNullOrEmpty(anObject.DataSet) || arisDgrm == null)
            return;

          ArisApiManager arisApiManager = new ArisApiManager(Cntx);
          arisApiManager.InitConnection(connectionRef);
          try
          {
            arisApiManager.ApplyGaps(arisDgrm, gaps);
          }
          finally
          {
            arisApiManager.ReleaseConnection();
          }
          break;


        case "CreateSolution":
          if (AlfaDataSet.IsNullOrEmpty(anObject.DataSet) || arisDgrm == null || connectionRef.IsEmpty)
            return;

          AlfaInstance bpmInstance = Cntx.CreateInstance("SolutionBusinessProcessModel");
          // The import time is stamped before the solution model is built, but the Name uses a
          // second DateTime.Now taken afterwards, so the two times can differ.
          bpmInstance.PutValue("ARIS_IMPORT_TIME", DateTime.Now);
          bpmInstance.PutValue("ARIS_GUID", arisDgrm.ArisGuid);
          ArisApiManager arisApiManager2 = new ArisApiManager(Cntx);
          arisApiManager2.InitConnection(connectionRef);
          try
          {
            arisApiManager2.CreateSolutionModel(arisDgrm, bpmInstance.Reference, gaps);
          }
          finally
          {
            arisApiManager2.ReleaseConnection();
          }
          DateTime importTime = DateTime.Now;
          string nameProp = "ARIS Business Process Model " + importTime.ToShortDateString() + " " + importTime.ToShortTimeString();
          bpmInstance.PutValue("Name", nameProp);
          // Tells the caller to open a view after the action and reports the generated name.
          anInfo.NextOperation = ButtonOperation.OpenView;
          anInfo.Message = string.Format(SolTr.Translate("New business process solution {0} has been created."), nameProp);
          break;
      }
    }
    catch (Exception exc)
    {
      anObject.ErrorState.Set(exc);
    }
  }



  /// <summary>
  /// Both buttons share one visibility flag. They are shown only when the connection is active, the
  /// data set is non-empty and a GUID is set. A button that cannot be found is skipped.
  /// </summary>
  private void EnableButtons(AlfaPresentationDataSet anObject)
  {
     var bAppy = anObject.FindButtonByName("ApplyChanges");
     var bsol = anObject.FindButtonByName("CreateSolution"); 

     bool active = true;
     active = arisConfig.IsActive;

     if (AlfaDataSet.IsNullOrEmpty(anObject.DataSet))
        active = false; 

     if (string.IsNullOrEmpty(sourceGuid))
        active = false;

     if (bAppy != null)
      bAppy.Visible = active;
     if (bsol != null)
      bsol.Visible = active;
  }




}
