/*
 * Provides the location tree for a device selector. Locations without a BelongsTo value are the
 * roots, and their ConsistsOf children are nested under them.
 */
using PrideRen;
using QuanoLix;
using AlfaCore;
using System;

#nullable disable
namespace ITPlanSolution;

[AlfaClass("ViewHandler")]
public class DeviceSelectorViewHandler : AlfaExecutable
{
  [AlfaMethod("ViewHandler", "OnEnterView")]
  public void OnEnterView(IAlfaView aView)
  {
  }

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public void OnGetLocations(IAlfaView aView, IAlfaControl aCtrl)
  {
    try
    {
      AlfaSql aAlfaSql = new AlfaSql("Location", "Name", "Name");
      aAlfaSql.Where = "(BelongsTo IS NULL)";
      AlfaRefArray rowsReferences = this.Cntx.GetDataSet(aAlfaSql).GetRowsReferences();
      aCtrl.DataSet = CommonUtil.CreateTreeDataSet(this.Cntx, "Location", "ConsistsOf", "Name", "Name", rowsReferences);
      // An empty reference is put in the first row so that the user can choose no location.
      aCtrl.DataSet.InsertRow(0, AlfaReference.Empty);
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex);
    }
  }
}
