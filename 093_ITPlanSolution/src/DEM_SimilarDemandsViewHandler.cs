/*
 * Supplies the controls of a view that looks for demands similar to the current one. One list
 * offers similarity criteria taken from the control definition and shows them with translated
 * class captions. Another lists the IT portfolios configured for Demand and keeps the context's
 * ITPortfolio pointing at one of them. A third gathers the release statuses of every project
 * stereotype. Each list restores the selections already stored in the view context.
 */
using PrideRen;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

#nullable disable
namespace ITPlanSolution;

[AlfaClass("ViewHandler")]
public class DEM_SimilarDemandsViewHandler : AlfaExecutable
{
  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public void OnGetSimilaritySet(IAlfaView aView, IAlfaControl aCtrl)
  {
    try
    {
      string range = aCtrl.ControlDef.Range;
      AlfaStrArray alfaStrArray = new AlfaStrArray(range, ",");
      AlfaDataSet dataSet = this.Cntx.CreateStringDataSet((IEnumerable<string>) alfaStrArray, false, false, false);
      string strValue = this.Cntx.GetStrValue(aView.ContextReference, "SimilaritiesSet");
      // Both the selection and the caption pass are skipped when the Range yields no rows.
      if (dataSet != null && dataSet.Count > 0)
      {
        if (strValue != "")
        {
          AlfaStrArray alfaStrArray1 = new AlfaStrArray();
          alfaStrArray1.SetFromText(strValue);
          // Rows are selected by their raw values before the display captions are set, so the
          // stored set holds untranslated names.
          for (int index = 0; index < alfaStrArray1.Count; ++index)
            dataSet.Select(alfaStrArray1[index], true);
        }
        for (int index = 0; index < dataSet.Count; ++index)
        {
          AlfaCore.AlfaStrValue datum = (AlfaCore.AlfaStrValue) dataSet[index][0];
          if (datum.Defined())
            datum.TranslatedDatum = (object) CommonUtil.GetClassTrCaption(this.Cntx, datum.Datum);
        }
      }
      aCtrl.DataSet = dataSet;
      aCtrl.DataSet = dataSet;
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex);
    }
  }

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public void OnGetPortfolios(IAlfaView aView, IAlfaControl aCtrl)
  {
    try
    {
      string aClassname = "Demand";
      AlfaRefArray confRefArray = new ClassConfigurationManager(this.Cntx).GetConfRefArray(aClassname, "ITPortfolios");
      // When there are no configured portfolios, or none of them produces a row, the stored
      // portfolio is cleared and the control's data set is left unassigned.
      if (((ArrayList) confRefArray).Count == 0)
      {
        this.Cntx.ClearValue(aView.ContextReference, "ITPortfolio");
      }
      else
      {
        AlfaDataSet dataSet = this.Cntx.GetDataSet(confRefArray, "Name", "Name");
        if (dataSet.Count == 0)
        {
          this.Cntx.ClearValue(aView.ContextReference, "ITPortfolio");
        }
        else
        {
          AlfaReference refValue = this.Cntx.GetRefValue(aView.ContextReference, "ITPortfolio");
          // A missing or stale portfolio is replaced by the first row and written back to the
          // context. This keeps the context value and the selection in agreement.
          if (refValue.IsEmpty || dataSet.Rows.IndexOf(refValue) == -1)
          {
            dataSet.Select(0, true);
            this.Cntx.PutValue(aView.ContextReference, "ITPortfolio", dataSet[0].Reference);
          }
          else
            dataSet.Select(refValue, true);
          aCtrl.DataSet = dataSet;
        }
      }
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex);
    }
  }

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public virtual void OnGetStatusesMultiSet(IAlfaView aView, IAlfaControl aCtrl)
  {
    try
    {
      ProjectManager projectManager = new ProjectManager((AlfaCore.IAlfaContext) this.Cntx);
      // Init runs before the stereotypes are read.
      projectManager.Init();
      AlfaStrArray alfaStrArray1 = new AlfaStrArray();
      ProjectStereotypeArray allStereotypes = projectManager.GetAllStereotypes();
      for (int index = 0; index < ((ArrayList) allStereotypes).Count; ++index)
      {
        // Each stereotype has its own status definition, looked up under the key Project: followed
        // by the stereotype name. Stereotypes without a definition are skipped.
        string objectType = "Project:" + allStereotypes[index].Name;
        AlfaReleaseStatusDef releaseStatusDef = this.Cntx.ReleaseStatusManager.GetReleaseStatusDef(objectType);
        if (releaseStatusDef != null)
        {
          AlfaStrArray alfaStrArray2 = new AlfaStrArray(releaseStatusDef.StatusSet, ',');
          if (alfaStrArray2.Count > 0)
            alfaStrArray1.Adjoin(alfaStrArray2);
        }
      }
      AlfaDataSet dataSet = this.Cntx.CreateStringDataSet((IEnumerable<string>) alfaStrArray1, false, false, false);
      CommonUtil.TranslateMMDataSet(dataSet);
      string strValue = this.Cntx.GetStrValue(aView.ContextReference, "Statuses", false);
      if (dataSet != null && strValue != "")
      {
        AlfaStrArray alfaStrArray3 = new AlfaStrArray();
        alfaStrArray3.SetFromText(strValue);
        for (int index = 0; index < alfaStrArray3.Count; ++index)
          dataSet.Select(alfaStrArray3[index].ToString(), true);
      }
      aCtrl.DataSet = dataSet;
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex);
    }
  }
}
