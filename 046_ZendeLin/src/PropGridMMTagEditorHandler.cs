/*
 * Runs a tag-picking editor view. On entry it rebuilds the model source's meta-model tag list and
 * copies it into `tags`. It then fills the list control with one row per tag, with rows already
 * assigned shown as selected. A button click adds the typed tag to both lists, after checking that
 * it is not blank and not already present. On a confirmed exit the selected rows become the
 * result: they are written to the edited property when a property grid opened the view, and placed
 * in the "MMTagEditor" thread data slot otherwise. `ms` is set only in OnEnterView, and the later
 * handlers read it.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
  [AlfaClass("EditorHandler")]
  public class PropGridMMTagEditorHandler : AlfaExecutable
  {
    /// <summary>
    /// Model source taken from the context in OnEnterView; OnButtonClick reads and extends its
    /// meta-model tag list.
    /// </summary>
    protected AlfaModelSource ms = null;
    /// <summary>
    /// Tag names offered as rows. OnEnterView fills it without clearing it first, and OnButtonClick
    /// adds to it and re-sorts it.
    /// </summary>
    protected AlfaStrArray tags = new AlfaStrArray();
    /// <summary>
    /// Tags that were selected at the last button click; they decide which rows are preselected
    /// when no property grid opened the view.
    /// </summary>
    private AlfaStrArray selectedTags = new AlfaStrArray();

    public PropGridMMTagEditorHandler()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        ms = Cntx.ModelSource;

        if (aView.Activator is AlfaPresentationPropertyGrid)
        {
          AlfaObjDescriptor item = (AlfaObjDescriptor)((AlfaPresentationPropertyGrid)aView.Activator).SelectedObject;
          // Clearing first means the shared list holds only what RescanTags puts into it on this
          // entry.
          ms.ExpandManager.MetaModelTags.Clear();
          AlfaMMDesignManager.RescanTags(ms, ms.ExpandManager.MetaModelTags);
          for (int i = 0; i < ms.ExpandManager.MetaModelTags.Count; i++)
          {
            tags.Add(ms.ExpandManager.MetaModelTags[i]);
          }
        }
        // A data-set activator gets the same rescan; an activator of any other kind leaves `tags`
        // as it was.
        if (aView.Activator is AlfaPresentationDataSet)
        {
          object o = aView.Activator;
          ms.ExpandManager.MetaModelTags.Clear();
          AlfaMMDesignManager.RescanTags(ms, ms.ExpandManager.MetaModelTags);
          for (int i = 0; i < ms.ExpandManager.MetaModelTags.Count; i++)
          {
            tags.Add(ms.ExpandManager.MetaModelTags[i]);
          }
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // A new single-column "Name" dataset replaces the control's data on every call, so
        // repeated refreshes do not stack rows.
        aCtrl.DataSet = Cntx.CreateDataSet("Name", "");

        if (aView.Activator is AlfaPresentationPropertyGrid)
        {
          AlfaPresentationPropertyGrid pg = (AlfaPresentationPropertyGrid)aView.Activator;
          AlfaObjDescriptor item = (AlfaObjDescriptor)pg.SelectedObject;
          // The owner of the property being edited supplies the tags it already carries, and
          // matching rows start out selected.
          IxviDexInfo element = (IxviDexInfo)pg.CurrentEditedProperty.Owner.BaseObject;
          for (int i = 0; i < tags.Count; i++)
          {
            AlfaDataSetRow row = aCtrl.DataSet.AddRow(tags[i]);
            row.Tag = tags[i];
            if (element.Tags.Contains(tags[i]))
              row.IsSelected = true;
          }
        }
        else
        {
          // Without a property grid, preselection comes from `selectedTags`, which stays empty
          // until a button click records the selected rows.
          for (int i = 0; i < tags.Count; i++)
          {
            AlfaDataSetRow row = aCtrl.DataSet.AddRow(tags[i]);
            row.Tag = tags[i];
            if (selectedTags.Contains(tags[i]))
              row.IsSelected = true;
          }
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnButtonClick")]
    public virtual void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // Failures while reading the selected rows are swallowed here, so a missing or broken list
        // does not stop the new tag from being added.
        try
        {
          IAlfaControl list = aView.FindControl("chklstTags");
          selectedTags.Clear();
          if (list != null && list.DataSet != null)
          {
            for (int i = 0; i < list.DataSet.Rows.Count; i++)
            {
              AlfaDataSetRow row = list.DataSet.Rows[i];
              if (row.IsSelected)
                selectedTags.Add((string)row.Tag);
            }
          }
        }
        catch (Exception)
        {
        }

        IAlfaControl newTagCtrl = aView.FindControl("edtNewTag");
        string newTag = newTagCtrl.Data;
        // The edit box is emptied before validation, so a rejected entry is cleared as well.
        newTagCtrl.Data = "";

        string errMsg = "";

        IAlfaControl errTxt = aView.FindControl("errTxt");
        errTxt.Data = "";
        errTxt.Visible = false;

        // A whitespace-only entry such as "   " trims to "" and is rejected. The duplicate check
        // uses the untrimmed text, so " a" and "a" count as different tags.
        if (newTag.Trim() == "")
          errMsg = Tr.Translate("Please enter tag name.");
        else if (ms.ExpandManager.MetaModelTags.Contains(newTag))
          errMsg = Tr.Translate("Tag already exists");

        if (errMsg != "")
        {
          errTxt.Data = errMsg;
          errTxt.Visible = true;
        }
        else
        {
          // Both lists are re-sorted after the addition, so the model's list and the rows offered
          // here keep the same order.
          ms.ExpandManager.MetaModelTags.Add(newTag);
          ms.ExpandManager.MetaModelTags.Sort();
          tags.Add(newTag);
          tags.Sort();
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      // A cancelled view (bRes false) saves nothing.
      if (bRes)
      {
        try
        {
          if (aView.Activator is AlfaPresentationPropertyGrid)
          {
            AlfaPresentationPropertyGrid pg = (AlfaPresentationPropertyGrid)aView.Activator;
            AlfaControl ctrl = (AlfaControl)aView.FindControl("chklstTags");
            AlfaObjDescriptor item = (AlfaObjDescriptor)pg.SelectedObject;
            AlfaStrArray tags = new AlfaStrArray();
            // Each selected row adds its "Name" value, which is the tag text the row was built
            // from.
            for (int i = 0; i < ctrl.DataSet.Count; i++)
            {
              if (ctrl.DataSet.Rows[i].IsSelected)
                tags.Add(ctrl.DataSet.GetString(i, "Name"));
            }
            pg.CurrentMember.SetValue(pg.CurrentEditedProperty, tags);
          }
          else
          {
            AlfaControl ctrl = (AlfaControl)aView.FindControl("chklstTags");
            AlfaStrArray tags = new AlfaStrArray();
            for (int i = 0; i < ctrl.DataSet.Count; i++)
            {
              if (ctrl.DataSet.Rows[i].IsSelected)
                tags.Add(ctrl.DataSet.GetString(i, "Name"));
            }

            object o = aView.Activator;

            try
            {
              // Only code running on this same thread can read the result back from the slot.
              System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("MMTagEditor"), tags);
            }
            catch (Exception ex)
            {
              // To trap the exception "System.ArgumentException: No data slot with that name was found"
              LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
            }
          }
        }
        catch (Exception ex)
        {
          aView.ErrorState.Set(ex, AppError.Error);
        }
      }
    }
  }
}
