/*
 * Assigns the selected demands to a project. AssignToNewProject in OnCreateInstance targets a
 * project being created, and AssignToExistingProject in OnAddInstance targets an existing one; all
 * other actions go to the base handlers. Both paths use the same two passes: load the selected
 * rows with their current project link, validate every row, then add an AssignedToProject relation
 * from each demand to the reference carried in anInfo. Errors from either pass are stored in the
 * presentation object's error state.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;


namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CaptureDemandsReport : CaptureArtifactReport
    {
        public CaptureDemandsReport() { }

        [AlfaMethod("ViewHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "AssignToNewProject")
                {
                    AlfaRefArray selection = anObject.GetSelection();
                    
                    // The selection is rebuilt from the loaded rows, so index i in selection and
                    // in ds always refer to the same demand.
                    AlfaDataSet ds = Cntx.GetDataSet(selection, "ID,Name,Status,AssignedToProject", "");
                    selection = ds.GetRowsReferences();
                    for (int i = 0; i < selection.Count; i++)
                    {
                        // Every demand is checked before any relation is added, so a rights failure
                        // or an already-assigned demand leaves none of the demands linked.
                        if (!Cntx.RightsManager.HasEditRights(selection[i]))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required for the selected demand and therefore you cannot assign it to a project."));
                        }

                        // An existing project link on any row stops the whole action. The message
                        // names that demand by its ID and Name joined with a space.
                        if (!ds.GetReference(i, "AssignedToProject").IsEmpty)
                        {
                            throw new AlfaSolutionException(string.Format(SolTr.Translate("The demand {0} has already been assigned to a project "), ds.GetCombinedString(i, "ID,Name", " ", true)));
                        }

                    }

                    for (int i = 0; i < selection.Count; i++)
                    {
                        // Each validated demand is linked to anInfo.Reference, the instance being
                        // created by this action.
                        Cntx.AddRelation(selection[i], "AssignedToProject", anInfo.Reference);
                    }
                }
                else
                {
                    base.OnCreateInstance(anObject, anInfo);
                }
            }
            catch (Exception anError)
            {
                anObject.ErrorState.Set(anError);
            }
        }

        [AlfaMethod("ViewHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The checks and linking match OnCreateInstance, except that the target is the
                // existing project held in anInfo.Reference.
                if (anInfo.Name == "AssignToExistingProject")
                {
                    AlfaRefArray selection = anObject.GetSelection();
                    
                    // The rows are reloaded, so the AssignedToProject check uses stored values
                    // rather than what the grid shows.
                    AlfaDataSet ds = Cntx.GetDataSet(selection, "ID,Name,Status,AssignedToProject", "");
                    selection = ds.GetRowsReferences();
                    for (int i = 0; i < selection.Count; i++)
                    {
                        if (!Cntx.RightsManager.HasEditRights(selection[i]))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required for the selected demand and therefore you cannot assign it to a project."));
                        }

                        if (!ds.GetReference(i, "AssignedToProject").IsEmpty)
                        {
                            throw new AlfaSolutionException(string.Format(SolTr.Translate("The demand {0} has already been assigned to a project "), ds.GetCombinedString(i, "ID,Name", " ", true)));
                        }

                    }

                    for (int i = 0; i < selection.Count; i++)
                    {
                        Cntx.AddRelation(selection[i], "AssignedToProject", anInfo.Reference);
                    }
                }
                else
                {
                    base.OnAddInstance(anObject, anInfo);
                }
            }
            catch (Exception anError)
            {
                anObject.ErrorState.Set(anError);
            }
        }
    }
}
