/*
 * Drives a dialog that lets the user pick one string from a list. Every handler reads the same
 * StringSelectorDialogData object from the activator's Globals under the key stringselectordlg, so
 * the caller must place it there before opening the view. The caption and list come from that
 * object, and the result is written back to it.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ZendeLin
{
  [AlfaClass("EditorHandler")]
  public class StringSelectorDialog : AlfaExecutable
  {
    public StringSelectorDialog()
    {
    }


    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(PrideRen.IAlfaView aView)
    {
      try
      {
        StringSelectorDialogData listDataObj = (StringSelectorDialogData)aView.Activator.Globals["stringselectordlg"];
        aView.Caption = listDataObj.DialogCaption;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Warning);
      }
    }
    //-----------------------------------------------------------------------------------------

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetControlData(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
    {
      try
      {
        StringSelectorDialogData listDataObj = (StringSelectorDialogData)aView.Activator.Globals["stringselectordlg"];

        AlfaDataSet listDataSet = Cntx.CreateDataSet("Name", "");
        // A null Array yields an empty list instead of an error.
        if (listDataObj.Array != null)
        {
          var count = listDataObj.Array.Count;
          for (int i = 0; i < count; i++)
            listDataSet.AddEmptyRow()[0].Set(listDataObj.Array[i]);
        }

        aCtrl.DataSet = listDataSet;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Warning);
      }
    }
    //-----------------------------------------------------------------------------------------

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(PrideRen.IAlfaView aView, bool bRes)
    {
      // On cancel nothing is written, so DialogResult and SelectedIndex keep the values the caller
      // set.
      if (bRes)
      {
        try
        {
          StringSelectorDialogData listDataObj = (StringSelectorDialogData)aView.Activator.Globals["stringselectordlg"];
          listDataObj.DialogResult = bRes;

          var ctrl = aView.FindControl("ComboBox1");
          // With no selection, SelectedIndex is left unchanged; otherwise the first selected index
          // is stored.
          if (ctrl.DataSet.SelectedIndexes.Count > 0)
          {
            listDataObj.SelectedIndex = ctrl.DataSet.SelectedIndexes[0];
          }
        }
        catch (Exception e)
        {
          aView.ErrorState.Set(e, AppError.Warning);
        }
      }
    }
  }
}
