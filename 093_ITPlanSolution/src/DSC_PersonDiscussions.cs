/*
 * Lists the current person's active discussions. Before a "ManageDiscussion" edit, and before any
 * navigation, it swaps the action's reference from the discussion row to the object in that row's
 * "Object" column, so the action opens the discussed object. Each step that cannot resolve the row
 * or the object returns and leaves the reference unchanged.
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
    public class DSC_PersonDiscussions : AlfaExecutable
    {




        [AlfaMethod(AlfaClassNames.PresentationObjectHandler, AlfaMethodNames.ON_GET_DATA)]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaReference personRef = PersonManager.GetCurrentPerson(Cntx);

                // With no current person, no dataset is built.
                if (personRef.IsEmpty)
                    return;

                DiscussionGroupManager discMngr = new DiscussionGroupManager(Cntx);

                // The dataset comes entirely from the manager, and nothing from a base handler is
                // kept.
                anObject.DataSet = discMngr.CreatePersonActiveDiscussionsDataSet(personRef);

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
            try
            {
                if (anObject.DataSet == null)
                    return;

                // Only "ManageDiscussion" is redirected. Other edit actions keep the row
                // reference.
                if (anInfo.Name == "ManageDiscussion")
                {
                    // IndexOf returns -1 when the clicked reference is not a row of this dataset.
                    int row = anObject.DataSet.Rows.IndexOf(anInfo.Reference);
                    if (row == -1)
                        return;

                    AlfaReference discParentRef = anObject.DataSet.GetReference(row, "Object");

                    if (discParentRef.IsEmpty)
                        return;

                    // From here on the edit targets the discussed object instead of the discussion
                    // row.
                    anInfo.Reference = discParentRef;
                }


            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
        //------------------------------------------------------------------------------
        [AlfaMethod(AlfaClassNames.PresentationObjectHandler, AlfaMethodNames.ON_BEFORENAVIGATE)]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anObject.DataSet == null)
                    return;

                // Unlike OnBeforeEdit, navigation is redirected whatever the action name is.
                int row = anObject.DataSet.Rows.IndexOf(anInfo.Reference);
                if (row == -1)
                    return;

                AlfaReference discParentRef = anObject.DataSet.GetReference(row, "Object");

                if (discParentRef.IsEmpty)
                    return;

                // An empty "Object" value keeps navigation on the row itself.
                anInfo.Reference = discParentRef;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }

}
