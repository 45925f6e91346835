/*
 * Drives a view for choosing the current meta-model tag and adding new ones. OnEnterView must run
 * first: it stores the model source, rescans the model's tag list and copies it into the local
 * tags array that OnGetControlData shows. OnButtonClick checks a typed name and adds it to both
 * lists. When the view is confirmed, OnExitView writes the first selected list row back as the
 * current tag.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;
using Microsoft.Extensions.Configuration;



namespace ZendeLin
{
  [AlfaClass("EditorHandler")]
  public class SetCurrentTag : AlfaExecutable
  {
    protected AlfaCore.AlfaModelSource? ms;
    protected QuanoLix.AlfaStrArray tags;
    protected string currentTag;


    //*********************** Constructor and destructor ***********************

    public SetCurrentTag()
    {
      tags = new QuanoLix.AlfaStrArray();
      currentTag = "";
    }
    //-----------------------------------------------------------------------------------------

    //*********************** "On-events" of View "SetCurrentTag" ***********************

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(PrideRen.IAlfaView aView)
    {
      try
      {
        ms = Cntx.ModelSource;
        currentTag = ms.ExpandManager.Tag;

        ms.ExpandManager.MetaModelTags.Clear();
        AlfaMMDesignManager.RescanTags(ms, ms.ExpandManager.MetaModelTags);

        // A current tag that the rescan did not find is still added, so it stays visible and
        // selectable; Sort keeps the list ordered after the insert.
        if (!string.IsNullOrEmpty(currentTag) && !ms.ExpandManager.MetaModelTags.Contains(currentTag))
        {
          ms.ExpandManager.MetaModelTags.Add(currentTag);
          ms.ExpandManager.MetaModelTags.Sort();
        }

        for (int i = 0; i < ms.ExpandManager.MetaModelTags.Count; i++)
          tags.Add(ms.ExpandManager.MetaModelTags[i]);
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
        AlfaDataSet dataSet = new AlfaDataSet();
        dataSet.AddColumn("Name", AlfaValueType.String, true);
        // The first row is blank, which gives the list an entry for no tag.
        var emptyRow = dataSet.AddRow("");

        for (int i = 0; i < tags.Count; i++)
        {
          emptyRow = dataSet.AddRow(tags[i]);
          // Only the row equal to the current tag is marked selected; the blank row is never
          // marked.
          emptyRow.Tag = tags[i];
          if (currentTag == tags[i])
            emptyRow.IsSelected = true;
        }

        aCtrl.DataSet = dataSet;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Warning);
      }
    }
    //-----------------------------------------------------------------------------------------
    [AlfaMethod("EditorHandler", "OnButtonClick")]
    public virtual void OnButtonClick(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
    {
      try
      {
        var edt = aView.FindControl("edtNewTag");
        //get entered text
        string newTagStr = edt.Data;

        //clear TextBox control "new tag"
        edt.Data = "";


        //check new tag for existence
        string errorStr = "";
        var errTextBox = aView.FindControl("errTxt");

        errTextBox.Data = "";
        errTextBox.Visible = false;


        // A name made only of spaces counts as empty, but the existence check uses the untrimmed
        // text, so a name with outer spaces is compared as typed.
        if (newTagStr.Trim() == "")
        {
          errorStr = Tr.Translate("Please enter tag name.");
        }
        else if (ms!.ExpandManager.MetaModelTags.Contains(newTagStr))
        {
          errorStr = Tr.Translate("Tag already exists");
        }

        if (errorStr != "")
        {
          errTextBox.Data = errorStr;
          errTextBox.Visible = true;
          return;
        }

        //add new tag
        ms.ExpandManager.MetaModelTags.Add(newTagStr);
        // The new tag goes into the model's list here, whether or not the view is later confirmed,
        // and both lists are re-sorted to stay ordered.
        ms.ExpandManager.MetaModelTags.Sort();

        //add new tag in control
        tags.Add(newTagStr);
        // Sorting the local array and setting currentTag below makes the next data fetch list the
        // new tag in order and marked as selected.
        tags.Sort();

        //select new tag
        currentTag = newTagStr;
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
      if (bRes)
      {
        try
        {
          var cntrl = (AlfaControl)aView.FindControl("lstTags");
          AlfaStrArray selectedTags = new AlfaStrArray();

          for (int i = 0; i < cntrl.DataSet.Count; i++)
          {
            if (cntrl.DataSet.Rows[i].IsSelected)
              selectedTags.Add(cntrl.DataSet.Rows[i].ToString(true)!);
          }


          // Only the first selected row is used; with none selected, the expand manager's tag is
          // cleared while IxviDexInfo.CurrentTag keeps its old value.
          if (selectedTags.Count > 0)
          {
            ms!.ExpandManager.Tag = selectedTags[0];
            IxviDexInfo.CurrentTag = selectedTags[0];

          }
          else
            ms!.ExpandManager.Tag = "";
        }
        catch (Exception e)
        {
          aView.ErrorState.Set(e, AppError.Warning);
        }
      }
    }
    //-----------------------------------------------------------------------------------------


  }
}
