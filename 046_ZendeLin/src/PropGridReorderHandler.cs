/*
 * Lets the user reorder the items of a collection property edited from a property grid.
 * OnGetControlData gets the collection's objects with GetObjectsForCollectionEditor and adds one
 * row per object, labelled by ToString and carrying the object in Tag. On a confirmed exit the
 * objects are read from "reorderCtrl" in row order, converted with SetObjectsFromCollectionEditor,
 * and assigned to the current member. OnEnterView and OnButtonClick do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{

  [AlfaClass("EditorHandler")]
  public class PropGridReorderHandler : AlfaExecutable
	{

    public PropGridReorderHandler()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // A new "Name" dataset replaces the control's rows on every call.
        aCtrl.DataSet = Cntx.CreateDataSet("Name", "");

        AlfaPresentationPropertyGrid pg = aView.Activator as AlfaPresentationPropertyGrid;

        AlfaObjDescriptor pgEdit = (AlfaObjDescriptor)pg.SelectedObject;

        IList refObj = new ArrayList();
        IList lst = pgEdit.GetObjectsForCollectionEditor((AlfaObjPropDescriptor)pg.CurrentMember, refObj);

        // A null or empty collection leaves the control with no rows.
        if (lst != null && lst.Count > 0)
        {
          for (int i = 0; i < lst.Count; i++)
          {
            object o = lst[i];
            AlfaDataSetRow row = aCtrl.DataSet.AddRow(o.ToString());
            // Tag holds the object itself, so two items with the same ToString text stay distinct
            // when they are moved.
            row.Tag = o;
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
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      if (bRes)
      {
        try
        {
          AlfaPresentationPropertyGrid pg = aView.Activator as AlfaPresentationPropertyGrid;
          AlfaControl reorderCtrl = (AlfaControl)aView.FindControl("reorderCtrl");
          AlfaObjDescriptor pgEdit = (AlfaObjDescriptor)pg.SelectedObject;

          IList refObj = new ArrayList();
          IList lst2 = pgEdit.GetObjectsForCollectionEditor((AlfaObjPropDescriptor)pg.CurrentMember, refObj);

          // The row order as displayed becomes the new collection order.
          ArrayList elements = new ArrayList(reorderCtrl.DataSet.Count);
          for (int i = 0; i < reorderCtrl.DataSet.Count; i++)
          {
            AlfaDataSetRow row = reorderCtrl.DataSet[i];
            elements.Add(row.Tag);
          }
          // The converted collection is stored on the selected object through the current member.
          object res = pgEdit.SetObjectsFromCollectionEditor(pg.CurrentEditedProperty, elements);
          pg.CurrentMember.SetValue(pgEdit, res);
        }
        catch (Exception ex)
        {
          aView.ErrorState.Set(ex, AppError.Error);
        }
      }
    }
  }
}
