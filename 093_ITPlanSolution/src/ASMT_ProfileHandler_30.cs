/*
 * Decides what happens before an assignment is edited. A Notepad action opens a temporary notepad
 * instance tied to the assignment and to its root assignment. Any other action is allowed only for
 * the assigned person or the creator. The view the assigned person gets depends on the
 * assignment's status. Errors, including the permission error, go to anObject.ErrorState. The base
 * OnBeforeEdit is not called from this handler.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ASMT_ProfileHandler_30: ObjectProfileHandler_30
    {
        public ASMT_ProfileHandler_30()
        {
            
        }

        [AlfaMethod("PresentationObjectHandler","OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if(anInfo.Name == "Notepad")
                {
                    // A top-level assignment has no Root relation, so it serves as its own root.
                    AlfaReference rootRef = Cntx.GetRefValue(anObject.BaseReference,"Root");
                    if (rootRef.IsEmpty)
                        rootRef = anObject.BaseReference;
                    AlfaInstance tmpInst = Cntx.CreateTmpInstance("CntxAssignmentNotepad");
                    Cntx.AddRelation(tmpInst.Reference,"BASE",anObject.BaseReference);
                    Cntx.AddRelation(tmpInst.Reference,"RootAssignment",rootRef);
                    anInfo.Instance = tmpInst;
                }
                else
                {
                    
                    // Without a current person the method returns with anInfo untouched, so no
                    // permission check is made.
                    AlfaReference currentPersonRef = PersonManager.GetCurrentPerson( Cntx );
                    if( currentPersonRef.IsEmpty )
                        return;

                    AlfaReference assignedPerson = Cntx.GetRefValue( anObject.BaseReference, "AssignedTo" );
                    AlfaReference creatorPerson = Cntx.GetRefValue( anObject.BaseReference, "Creator" );

                    if( !currentPersonRef.Equals( assignedPerson ) && !currentPersonRef.Equals( creatorPerson ) )
                        throw new AlfaSolutionException( SolTr.Translate( "You do not have the access permissions required to edit the selected assignment." ) );

                    // A creator who is not also the assignee keeps the default view. The assignee
                    // gets ASMT_AssignmentResponsible, or ASMT_AssignmentReturned when Status
                    // equals the private status of the "Assignment" release-status definition.
                    // That status is "Returned" when no definition exists.
                    if( currentPersonRef.Equals( assignedPerson ) )
                    {
                        anInfo.View = "ASMT_AssignmentResponsible";

                        AlfaReleaseStatusDef rsDef  = Cntx.ReleaseStatusManager.GetReleaseStatusDef("Assignment");

                        string curStatus = Cntx.GetStrValue( anObject.BaseReference, "Status" ,false);
                        string privStatus = "Returned";

                        if(rsDef != null)
                            privStatus = rsDef.PrivateStatus;

                        if( curStatus == privStatus)
                            anInfo.View = "ASMT_AssignmentReturned";

                    }
                }
            }
            catch(Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

    }
}
