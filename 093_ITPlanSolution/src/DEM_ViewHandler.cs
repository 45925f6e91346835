/*
 * Adapts the shared artifact view handler to demands by setting the class name to Demand and
 * supplying demand-specific search captions and lists. It seeds default date and organization
 * search captions on entering the view. It fills the type and priority selectors from the demand
 * manager's lists. The caption lists are kept in pairs: untranslated keys and their translated
 * texts, added in the same order.
 */
using PrideRen;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections;
using System.Collections.Generic;

#nullable disable
namespace ITPlanSolution;

[AlfaClass("ViewHandler")]
public class DEM_ViewHandler : ArtifactViewHandler
{
  /// <summary>
  /// Created lazily on first access through DEMManager, and then reused for the lifetime of the
  /// handler.
  /// </summary>
  private DemandManager _demMan;

  public DEM_ViewHandler() => this.aClassName = "Demand";

  public DemandManager DEMManager
  {
    get
    {
      if (this._demMan == null)
        this._demMan = SolutionFactory.CreateDemandManager((AlfaCore.IAlfaContext) this.Cntx);
      return this._demMan;
    }
  }

  [AlfaMethod("ViewHandler", "OnEnterView")]
  public override void OnEnterView(IAlfaView aView)
  {
    try
    {
      // The defaults are written only when empty, so captions the user already picked survive
      // re-entry.
      if (this.Cntx.GetStrValue(aView.ContextReference, "DateSrchCapt") == "")
        this.Cntx.PutValue(aView.ContextReference, "DateSrchCapt", "Target date before");
      if (!(this.Cntx.GetStrValue(aView.ContextReference, "SrchOrgaCapt") == ""))
        return;
      this.Cntx.PutValue(aView.ContextReference, "SrchOrgaCapt", "Requesting Organization");
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex);
    }
  }

  protected override void InitDateSrchCaptions()
  {
    // Entry i of dtSrchCapts is the key for the translated text at entry i of dtTrSrchCapts, so
    // the two lists must be kept in the same order.
    this.dtSrchCapts.Add("Target Date Before");
    this.dtSrchCapts.Add("Target Date After");
    this.dtSrchCapts.Add("Creation Date Before");
    this.dtSrchCapts.Add("Creation Date After");
    this.dtTrSrchCapts.Add(SolTr.Translate("Target Date Before"));
    this.dtTrSrchCapts.Add(SolTr.Translate("Target Date After"));
    this.dtTrSrchCapts.Add(SolTr.Translate("Creation Date Before"));
    this.dtTrSrchCapts.Add(SolTr.Translate("Creation Date After"));
  }

  protected override void InitOrgaSrchCaptions()
  {
    this.orgaSrchCapts.Add("Requesting Organization");
    this.orgaSrchCapts.Add("Stakeholder Organization");
    this.orgaTrSrchCapts.Add(SolTr.Translate("Requesting Organization"));
    this.orgaTrSrchCapts.Add(SolTr.Translate("Stakeholder Organization"));
  }

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public void OnGetTypeSet(IAlfaView aView, IAlfaControl aCtrl)
  {
    try
    {
      string parameters = aCtrl.Parameters;
      AlfaStrArray classifications = DemandManager.GetDemandClassifications((AlfaCore.IAlfaContext) this.Cntx);
      // The data set is built with the third flag set to true, and selection below uses list index
      // + 1. For example, the first classification is row 1.
      AlfaDataSet dataSet = this.Cntx.CreateStringDataSet((IEnumerable<string>) classifications, false, true, false);
      string strValue = this.Cntx.GetStrValue(aView.ContextReference, "Type");
      int index = classifications.IndexOf(strValue);
      if (index >= 0)
      {
        int aIndex = index + 1;
        dataSet.Select(aIndex, true);
        aCtrl.Data = strValue;
      }
      else
      {
        dataSet.SelectedIndexes.Clear();
        aCtrl.Data = "";
      }
      aCtrl.DataSet = dataSet;
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex);
    }
  }

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public void OnGetPrioritySet(IAlfaView aView, IAlfaControl aCtrl)
  {
    try
    {
      AlfaStrArray demandPriorities = DemandManager.GetDemandPriorities((AlfaCore.IAlfaContext) this.Cntx);
      AlfaDataSet dataSet = this.Cntx.CreateStringDataSet((IEnumerable<string>) demandPriorities, false, true, false);
      string strValue = this.Cntx.GetStrValue(aView.ContextReference, "Priority");
      int num = demandPriorities.IndexOf(strValue);
      // Unlike the type list, an unmatched priority leaves the selection and the data untouched.
      if (num >= 0)
      {
        int aIndex = num + 1;
        dataSet.Select(aIndex, true);
        aCtrl.Data = strValue;
      }
      aCtrl.DataSet = dataSet;
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex);
    }
  }
}
