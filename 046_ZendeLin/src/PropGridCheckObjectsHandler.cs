/*
 * Fills a selectable list with the objects that the property grid's selected descriptor offers for
 * the current member, and writes the user's choice back when the view closes with a positive
 * result. OnGetControlData and OnExitView each ask the descriptor again through
 * GetObjectsForCollectionEditor, passing a new empty list. The first marks the rows whose object
 * appears in that list. The second gathers the Tag of every selected row of "reorderCtrl" and
 * hands them to SetObjectsFromCollectionEditor, then assigns the result to the current member.
 * Exceptions in either method are recorded on the view's ErrorState instead of propagating.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;

namespace ZendeLin
{
    [AlfaClass("EditorHandler")]
    public class PropGridCheckObjectsHandler : AlfaExecutable
    {
        public PropGridCheckObjectsHandler()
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
                // The fresh single-column data set is assigned before any lookup, so if a later
                // step throws, the control is left with an empty list.
                aCtrl.DataSet = Cntx.CreateDataSet("Name", "");
                AlfaPresentationPropertyGrid grid = aView.Activator as AlfaPresentationPropertyGrid;

                AlfaObjDescriptor gridDesc = (AlfaObjDescriptor)grid.SelectedObject;

                IList selectedObjs = new ArrayList();
                // selectedObjs goes in empty and is only checked for membership afterwards, so
                // this call is relied on to add the currently chosen objects to it.
                IList allObjects = gridDesc.GetObjectsForCollectionEditor(((AlfaObjPropDescriptor)grid.CurrentMember),selectedObjs);

                if (allObjects != null && allObjects.Count > 0)
                {
                    for (int i = 0; i < allObjects.Count; i++)
                    {
                        object curObj = allObjects[i];

                        // Each row shows the object's ToString text, while Tag keeps the object
                        // itself so it can be read back from the row on exit.
                        AlfaDataSetRow row = aCtrl.DataSet.AddRow(curObj.ToString());
                        row.Tag = curObj;
                        // IList.IndexOf matches by Equals, so a candidate counts as selected when
                        // an equal object is in selectedObjs.
                        if (selectedObjs.IndexOf(curObj) >= 0)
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
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes) return;
            try
            {
                AlfaPresentationPropertyGrid grid = aView.Activator as AlfaPresentationPropertyGrid;

                AlfaControl ac = (AlfaControl)aView.FindControl("reorderCtrl");

                AlfaObjDescriptor gridDesc = (AlfaObjDescriptor)grid.SelectedObject;

                IList selectedObjs = new ArrayList();
                IList allObjects = gridDesc.GetObjectsForCollectionEditor(((AlfaObjPropDescriptor)grid.CurrentMember),selectedObjs);

                // Rows are scanned in order, so the objects passed on keep the control's row order
                // and unselected rows are dropped.
                ArrayList objToEdit = new ArrayList(ac.DataSet.Count);
                for (int curRow = 0; curRow < ac.DataSet.Count; curRow++)
                {
                    AlfaDataSetRow row = ac.DataSet[curRow];

                    if (row.IsSelected)
                    {
                        objToEdit.Add(row.Tag);
                    }
                }

                object obj = gridDesc.SetObjectsFromCollectionEditor(grid.CurrentEditedProperty, objToEdit); 
                // SetObjectsFromCollectionEditor turns the list into the property value, which is
                // then set on the descriptor through the current member.
                grid.CurrentMember.SetValue(gridDesc, obj);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
