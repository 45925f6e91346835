/*
 * Three chained selectors. The first lists ICTObject rows. The second lists Application rows tied
 * to the first selection in ComboBox1 and preselects the first of them. The presentation lists
 * LocalComponent rows owned by the first selection in ComboBox2. Errors are stored on the view or
 * the presentation.
 */
using System;
using AlfaCore;

namespace ITPlanSolution;

[AlfaClass("ViewHandler")]
public class TEST_ViewHandler : AlfaExecutable
{

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public virtual void OnGetICTOjects(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
  {
    try
    {
      AlfaSql sql = new AlfaSql("ICTObject", "Name,Version", "Name,Version");

      aCtrl.DataSet = Cntx.GetDataSet(sql);
    }
    catch (Exception exc)
    {
      aView.ErrorState.Set(exc);
    }
  }

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public virtual void OnGetApplications(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
  {
    try
    {
      var objectsSelection = aView.FindControl("ComboBox1").DataSet.Selection;
      // With nothing selected, the control's data set is left untouched.
      if (objectsSelection.Count > 0)
      {
        AlfaSql sql = new AlfaSql("Application", "Name,Version", "Name,Version");
        sql.Where = "ICTObject Contains '" + objectsSelection[0]?.ToString() + "'";
        aCtrl.DataSet = Cntx.GetDataSet(sql);
        // Preselecting row 0 gives the dependent presentation a selection to read.
        if (aCtrl.DataSet.Count > 0)
        {
          aCtrl.DataSet.Select(0, true);
        }
      }
    }
    catch (Exception exc)
    {
      aView.ErrorState.Set(exc);
    }
  }

  [AlfaMethod("ViewHandler", "OnGetPresentationData")]
  public void OnGetDataSet(PrideRen.AlfaPresentationDataSet anObject)
  {
    try
    {
      // Cleared first, so an empty ComboBox2 selection shows no rows.
      anObject.DataSet = null;

      AlfaRefArray applicationSelection = anObject.View.FindControl("ComboBox2").DataSet.Selection;
      if (applicationSelection.Count > 0)
      {
        AlfaSql sql = new AlfaSql("LocalComponent", "Name,Version", "Name,Version");
        sql.Where = "Owner Contains '" + applicationSelection[0]?.ToString() + "'";
        anObject.DataSet = Cntx.GetDataSet(sql);
      }
    }
    catch (Exception exc)
    {
      anObject.ErrorState.Set(exc);
    }
  }

}
