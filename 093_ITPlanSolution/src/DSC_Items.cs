/*
 * Builds the discussion item list for the base object, as seen by the current person. It grants
 * edit mode when the person has general edit rights on the object or discussion edit rights on it.
 * Otherwise it disables the "ManageDiscussion" and "ContributeDiscussion" buttons. OnBeforeEdit
 * does nothing.
 */
#region

using System;
using System.Web;

using QuanoLix;
using AlfaCore;
using PrideRen;

#endregion

namespace ITPlanSolution
{
    [AlfaClass(AlfaClassNames.PresentationObjectHandler)]
    public class DSC_Items : AlfaExecutable
    {

        /// <summary>
        /// Replaced with a new manager on each OnGetData call and used only within that call.
        /// </summary>
        DiscussionGroupManager dgm;

        //------------------------------------------------------------------------------
        [AlfaMethod(AlfaClassNames.PresentationObjectHandler, AlfaMethodNames.ON_GET_DATA)]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaReference personRef = PersonManager.GetCurrentPerson(Cntx);

                // With no current person, the dataset is left as it is and no rights are applied.
                if (personRef.IsEmpty)
                    return;

                AlfaReference observableRef = anObject.BaseReference;
        
                dgm = new DiscussionGroupManager(Cntx);

                // The base object's discussion data replaces whatever dataset the view held. The
                // item rows then get their references set.
                anObject.DataSet = dgm.CreateDiscussionDataSet(observableRef, personRef, true);
                dgm.SetItemRowReferences(anObject.DataSet, true);

                // Rights
                bool allowEdit = Cntx.RightsManager.HasEditRights(anObject.BaseReference);
                if (allowEdit == false)
                    allowEdit = dgm.HasDiscussionEditRights(anObject.BaseReference, personRef);

                if (allowEdit)
                    anObject.ViewMode = AppViewMode.Edit;
                else
                {
                    // Buttons are looked up by name. A view that lacks one simply skips it.
                    AlfaButton button = anObject.FindButtonByName("ManageDiscussion");
                    if (button != null)
                        button.Enabled = false;

                    button = anObject.FindButtonByName("ContributeDiscussion");
                    if (button != null)
                        button.Enabled = false;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }


        //------------------------------------------------------------------------------
        [AlfaMethod(AlfaClassNames.PresentationObjectHandler, AlfaMethodNames.ON_BEFOREEDIT)]
        public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
      
        }

    }
}
