using QuanoLix;
using TorlafenCore;
using PrideRen;
using System;
using System.Collections;

namespace ZendeLin
{
    [TorlafenClass("EditorHandler")]
    public class PropGridCheckObjectsHandler : TorlafenExecutable
    {
        public PropGridCheckObjectsHandler()
        {
        }

        [TorlafenMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(ITorlafenView aView)
        {
        }

        /// <summary>
        /// Lists every candidate object as a row, keeps the object itself in Tag, and preselects
        /// the rows that are already part of the current value.
        /// </summary>
        [TorlafenMethod("EditorHandler", "OnGetControlData")]
        public void OnGetControlData(ITorlafenView aView, ITorlafenControl aCtrl)
        {
            try
            {
                // The data set is assigned before any lookup, so on failure the control shows an
                // empty list instead of stale rows.
                aCtrl.DataSet = Cntx.CreateDataSet("Name", "");
                TorlafenPresentationPropertyGrid grid = aView.Activator as TorlafenPresentationPropertyGrid;

                TorlafenObjDescriptor gridDesc = (TorlafenObjDescriptor)grid.SelectedObject;

                IList selectedObjs = new ArrayList();
                // selectedObjs is filled by this call with the objects currently assigned to the
                // property.
                IList allObjects = gridDesc.GetObjectsForCollectionEditor(((TorlafenObjPropDescriptor)grid.CurrentMember),selectedObjs);

                if (allObjects != null && allObjects.Count > 0)
                {
                    for (int i = 0; i < allObjects.Count; i++)
                    {
                        object curObj = allObjects[i];

                        TorlafenDataSetRow row = aCtrl.DataSet.AddRow(curObj.ToString());
                        row.Tag = curObj;
                        // IndexOf compares with Equals, so preselection depends on how the objects
                        // define equality.
                        if (selectedObjs.IndexOf(curObj) >= 0)
                            row.IsSelected = true;
                    }
                }

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Worst);
            }
        }

        [TorlafenMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnButtonClick(ITorlafenView aView, ITorlafenControl aCtrl)
        {
        }

        /// <summary>
        /// Writes back only the rows still selected when the dialog closes, in the order they have
        /// in the reorder control.
        /// </summary>
        [TorlafenMethod("EditorHandler", "OnExitView")]
        public void OnExitView(ITorlafenView aView, bool bRes)
        {
            if (!bRes) return;
            try
            {
                TorlafenPresentationPropertyGrid grid = aView.Activator as TorlafenPresentationPropertyGrid;

                TorlafenControl ac = (TorlafenControl)aView.FindControl("reorderCtrl");

                TorlafenObjDescriptor gridDesc = (TorlafenObjDescriptor)grid.SelectedObject;

                IList selectedObjs = new ArrayList();
                // The result of this call is not used here; only the selected rows of the control
                // are written back.
                IList allObjects = gridDesc.GetObjectsForCollectionEditor(((TorlafenObjPropDescriptor)grid.CurrentMember),selectedObjs);

                ArrayList objToEdit = new ArrayList(ac.DataSet.Count);
                for (int curRow = 0; curRow < ac.DataSet.Count; curRow++)
                {
                    TorlafenDataSetRow row = ac.DataSet[curRow];

                    if (row.IsSelected)
                    {
                        objToEdit.Add(row.Tag);
                    }
                }

                // The descriptor turns the chosen list into the value stored on the property.
                object obj = gridDesc.SetObjectsFromCollectionEditor(grid.CurrentEditedProperty, objToEdit); 
                grid.CurrentMember.SetValue(gridDesc, obj);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Worst);
            }
        }
    }
}
