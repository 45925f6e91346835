/*
 * Declares two presentation handlers that reuse the workflow activity and workflow list behaviour
 * of their base classes, with the inherited admin mode switched on. USER_Workflows also handles a
 * ChangeOwner add-instance action. That action makes the current user owner of the first selected
 * item, choosing the template or workflow variant by its class.
 */
using AlfaCore;
using QuanoLix;
using ObdaLix;
using PrideRen;
using System;
using System.Collections;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class USER_WorkflowActivities : WF_UserWorkflowActivities
    {
        /// <summary>
        /// Standard constructor for layouts
        /// </summary>
        public USER_WorkflowActivities()
        {
            bAdminMode = true;
            // The activity list also turns the inherited filter flag off, while the workflow list
            // keeps its default.
            bUseFilter = false;
        }
    }

    [AlfaClass("PresentationObjectHandler")]
    public class USER_Workflows : WF_UserWorkflows
    {
        /// <summary>
        /// Standard constructor for layouts
        /// </summary>
        public USER_Workflows()
        {
            bAdminMode = true;
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "ChangeOwner")
                {
                    AlfaReference anUserRef = Cntx.GetCurrentUser().Reference;
                    AlfaRefArray selRefs = anObject.GetSelection();

                    // Only the first selected reference is processed, and an empty selection does
                    // nothing.
                    if (((ArrayList)selRefs).Count > 0)
                    {
                        if (Cntx.IsA(selRefs[0], "WorkflowTemplate"))
                        {
                            AlfaWorkflowManager.ChangeTemplateOwner(Cntx.ModelSource, selRefs[0], anUserRef, anInfo.Reference);
                        }
                        else
                        {
                            AlfaWorkflowManager.ChangeWorkflowOwner(Cntx.ModelSource, selRefs[0], anUserRef, anInfo.Reference);
                        }
                    }
                }
            }
            catch (Exception anException)
            {
                // Failures are reported through the presentation's error state rather than thrown
                // or logged.
                anObject.ErrorState.Set(anException);
            }
        }
    }
}
