/*
 * Fills the controls of a demand report view and seeds its search context. Entering the view sets
 * default start and end years, and a second entry handler fixes the organization search mode. The
 * OnGetControlData handlers each build a data set for one control and preselect the row that
 * matches the value already stored in the view's context. The status and classification lists are
 * multi-select: their stored text is split into values, and each value is selected in turn. Every
 * handler except the year one catches exceptions and records them in the view's error state.
 */
using PrideRen;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

#nullable disable
namespace ITPlanSolution;

[AlfaClass("ViewHandler")]
public class DEM_ReportViewHandler : AlfaExecutable
{
  [AlfaMethod("ViewHandler", "OnEnterView")]
  public virtual void OnEnterView(IAlfaView aView)
  {
    try
    {
      // SearchFor is cleared on every entry, but the years are filled only while they are empty,
      // so a period the user already chose survives re-entry.
      this.Cntx.ClearValue(aView.ContextReference, "SearchFor");
      DateTime now = DateTime.Now;
      if (this.Cntx.GetStrValue(aView.ContextReference, "EndYear") == "")
        this.Cntx.PutValue(aView.ContextReference, "EndYear", now.Year.ToString());
      // The early return comes after the EndYear step, so EndYear is still defaulted when
      // StartYear is already set. With both empty, the view opens on last year to this year.
      if (this.Cntx.GetStrValue(aView.ContextReference, "StartYear") != "")
        return;
      this.Cntx.PutValue(aView.ContextReference, "StartYear", now.AddYears(-1).Year.ToString());
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex);
    }
  }

  [AlfaMethod("ViewHandler", "OnEnterView")]
  public virtual void OnEnterViewByRequestingOrg(IAlfaView aView)
  {
    try
    {
      // This writes the fixed value RequestingOrganization, not a translated caption, into
      // SearchFor.
      this.Cntx.PutValue(aView.ContextReference, "SearchFor", "RequestingOrganization");
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex);
    }
  }

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public void OnGetStatusSet(IAlfaView aView, IAlfaControl aCtrl)
  {
    try
    {
      // All release statuses defined for Demand become the rows, and they are then translated for
      // display.
      AlfaStrArray objectAllStatuses = this.Cntx.ReleaseStatusManager.GetObjectAllStatuses("Demand");
      AlfaDataSet dataSet = this.Cntx.CreateStringDataSet((IEnumerable<string>) objectAllStatuses, false, false, false);
      CommonUtil.TranslateMMDataSet(dataSet);
      string strValue = this.Cntx.GetStrValue(aView.ContextReference, "StatusSet", false);
      if (dataSet != null && strValue != "")
      {
        AlfaStrArray alfaStrArray = new AlfaStrArray();
        alfaStrArray.SetFromText(strValue);
        // Each stored status is selected by its value, so several rows can end up selected.
        for (int index = 0; index < alfaStrArray.Count; ++index)
          dataSet.Select(alfaStrArray[index], true);
      }
      aCtrl.DataSet = dataSet;
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex);
    }
  }

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public void OnGetClassificationSet(IAlfaView aView, IAlfaControl aCtrl)
  {
    try
    {
      // The classification rows come from the DemandClassification enum, and any stored selection
      // is restored in the same way as the statuses.
      AlfaDataSet enumDataSet = this.Cntx.CreateEnumDataSet("DemandClassification", true, false);
      string strValue = this.Cntx.GetStrValue(aView.ContextReference, "ClassificationSet");
      if (enumDataSet != null && strValue != "")
      {
        AlfaStrArray alfaStrArray = new AlfaStrArray();
        alfaStrArray.SetFromText(strValue);
        for (int index = 0; index < alfaStrArray.Count; ++index)
          enumDataSet.Select(alfaStrArray[index], true);
      }
      aCtrl.DataSet = enumDataSet;
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex);
    }
  }

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public void OnGetMode(IAlfaView aView, IAlfaControl aCtrl)
  {
    try
    {
      string strValue = this.Cntx.GetStrValue(aView.ContextReference, "Mode");
      // The choices come from the control definition's Range split on commas, and the stored Mode
      // is selected and also mirrored into the control's data.
      AlfaStrArray alfaStrArray = new AlfaStrArray(aCtrl.ControlDef.Range, ",");
      aCtrl.DataSet = this.Cntx.CreateStringDataSet((IEnumerable<string>) alfaStrArray, false, false, false);
      aCtrl.DataSet.Select(strValue, true);
      aCtrl.Data = strValue;
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex);
    }
  }

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public void OnGetOrgaSearchProperties(IAlfaView aView, IAlfaControl aCtrl)
  {
    try
    {
      string strValue = this.Cntx.GetStrValue(aView.ContextReference, "SearchFor");
      AlfaStrArray alfaStrArray = new AlfaStrArray();
      alfaStrArray.Add(SolTr.Translate("Requesting Organization"));
      alfaStrArray.Add(SolTr.Translate("Architecture Elements"));
      aCtrl.DataSet = this.Cntx.CreateStringDataSet((IEnumerable<string>) alfaStrArray, false, false, false);
      // Selection is by value, so SearchFor must equal one of the two translated captions for a
      // row to be selected.
      aCtrl.DataSet.Select(strValue, true);
      aCtrl.Data = strValue;
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex);
    }
  }

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
  {
    // The context property is the one the control is bound to, so StartYear and EndYear controls
    // share this handler.
    string strValue = this.Cntx.GetStrValue(aView.ContextReference, aCtrl.PropertyName);
    _ = DateTime.Today.Year;
    DateTime dateTime = DateTime.Today.AddYears(-9);
    aCtrl.DataSet = this.Cntx.CreateDataSet("", "");
    aCtrl.DataSet.AddColumn("Name", AlfaValueType.String);
    bool flag = false;
    // For current year Y, the loop adds ten rows, Y-9 through Y, and selects the row equal to the
    // stored year. Row 8 is Y-1 and row 9 is Y.
    for (int index = 0; index < 10; ++index)
    {
      AlfaDataSetRow row = aCtrl.DataSet.AddEmptyRow();
      string str = dateTime.Year.ToString();
      row[0].Set(str);
      if (strValue == str)
      {
        aCtrl.DataSet.Select(index, true);
        aCtrl.Data = str;
        flag = true;
      }
      dateTime = dateTime.AddYears(1);
    }
    // When nothing matched, for example when the stored year is empty or more than nine years
    // back, a fallback row is selected.
    if (!flag)
    {
      if (aCtrl.PropertyName == "StartYear")
      {
        // After the loop dateTime is one year past the last row, so StartYear steps back two and
        // EndYear one. Both fallback captions therefore match the selected row.
        dateTime = dateTime.AddYears(-2);
        string aStr = dateTime.Year.ToString();
        aCtrl.DataSet.Select(aCtrl.DataSet.Count - 2, true);
        aCtrl.Data = aStr;
      }
      else
      {
        dateTime = dateTime.AddYears(-1);
        string aStr = dateTime.Year.ToString();
        aCtrl.DataSet.Select(aCtrl.DataSet.Count - 1, true);
        aCtrl.Data = aStr;
      }
    }
  }

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public void OnGetYearCaptions(IAlfaView aView, IAlfaControl aCtrl)
  {
    try
    {
      AlfaStrArray alfaStrArray = new AlfaStrArray();
      alfaStrArray.Add(SolTr.Translate("Time Period"));
      alfaStrArray.Add(SolTr.Translate("Time Period Before"));
      alfaStrArray.Add(SolTr.Translate("Time Period After"));
      aCtrl.DataSet = this.Cntx.CreateStringDataSet((IEnumerable<string>) alfaStrArray, false, false, false);
      string strValue = this.Cntx.GetStrValue(aView.ContextReference, "YearComparerCapt");
      // The stored caption is matched against the translated list, so if it is not found the
      // method returns without selecting any row.
      int num = alfaStrArray.IndexOf(strValue);
      if (num <= -1)
        return;
      aCtrl.DataSet.Select(num, true);
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex);
    }
  }
}
