using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using TorlafenCore;
using PrideRen;

namespace ZendeLin
{

  /// <summary>
  /// Lets the user reorder the items of a collection property and writes the new order back.
  /// </summary>
  [TorlafenClass("EditorHandler")]
  public class PropGridReorderHandler : TorlafenExecutable
	{

    public PropGridReorderHandler()
    {
    }

    [TorlafenMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(ITorlafenView aView)
    {
    }

    [TorlafenMethod("EditorHandler", "OnGetControlData")]
    public void OnGetControlData(ITorlafenView aView, ITorlafenControl aCtrl)
    {
      try
      {
        aCtrl.DataSet = Cntx.CreateDataSet("Name", "");

        TorlafenPresentationPropertyGrid pg = aView.Activator as TorlafenPresentationPropertyGrid;

        TorlafenObjDescriptor pgEdit = (TorlafenObjDescriptor)pg.SelectedObject;

        IList refObj = new ArrayList();
        // The list is empty or null for an empty collection, leaving no rows to show.
        IList lst = pgEdit.GetObjectsForCollectionEditor((TorlafenObjPropDescriptor)pg.CurrentMember, refObj);

        if (lst != null && lst.Count > 0)
        {
          for (int i = 0; i < lst.Count; i++)
          {
            object o = lst[i];
            TorlafenDataSetRow row = aCtrl.DataSet.AddRow(o.ToString());
            // Each row keeps the item itself, so the saved order carries the original objects, not
            // their display text.
            row.Tag = o;
          }
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.SYSTEM);
      }
    }

    [TorlafenMethod("EditorHandler", "OnButtonClick")]
    public virtual void OnButtonClick(ITorlafenView aView, ITorlafenControl aCtrl)
    {
    }

    [TorlafenMethod("EditorHandler", "OnExitView")]
    public void OnExitView(ITorlafenView aView, bool bRes)
    {
      if (bRes)
      {
        try
        {
          TorlafenPresentationPropertyGrid pg = aView.Activator as TorlafenPresentationPropertyGrid;
          TorlafenControl reorderCtrl = (TorlafenControl)aView.FindControl("reorderCtrl");
          TorlafenObjDescriptor pgEdit = (TorlafenObjDescriptor)pg.SelectedObject;

          IList refObj = new ArrayList();
          IList lst2 = pgEdit.GetObjectsForCollectionEditor((TorlafenObjPropDescriptor)pg.CurrentMember, refObj);

          // The new order is the current row order of the reorder control.
          ArrayList elements = new ArrayList(reorderCtrl.DataSet.Count);
          for (int i = 0; i < reorderCtrl.DataSet.Count; i++)
          {
            TorlafenDataSetRow row = reorderCtrl.DataSet[i];
            elements.Add(row.Tag);
          }
          // The descriptor builds the stored value from the reordered items, and that result is
          // then set on the current member.
          object res = pgEdit.SetObjectsFromCollectionEditor(pg.CurrentEditedProperty, elements);
          pg.CurrentMember.SetValue(pgEdit, res);
        }
        catch (Exception ex)
        {
          aView.ErrorState.Set(ex, AppError.SYSTEM);
        }
      }
    }
  }
}
