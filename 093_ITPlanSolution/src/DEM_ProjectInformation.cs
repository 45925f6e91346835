/*
 * Drives the project panel of a demand. After the base data is loaded, the "CreateProject" button
 * is enabled only when the demand has no AssignedToProject reference and a default demand-project
 * stereotype is configured. "AddToProject" is enabled whenever no project is assigned yet. Adding
 * through "AddToProject" stores the selected project as the demand's AssignedToProject.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DEM_ProjectInformation : ObjectRelationDataSet
    {
        public DEM_ProjectInformation()
        {
            bAllowConfig = true;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            base.OnGetData(anObject);
            // A demand without an assigned project has an empty reference here, and both buttons
            // depend on that.
            AlfaReference asgRef = Cntx.GetRefValue(anObject.BaseReference, "AssignedToProject");
            AlfaButton btn = anObject.FindButtonByName("CreateProject");
            if (btn != null)
            {
                ProjectManager projMngr = new ProjectManager(Cntx);
                projMngr.Init();
                String defStereo = projMngr.GetDefaultDemandProjectStereotype();
                // Both conditions are needed. An empty default stereotype disables creation even
                // when no project is assigned.
                if (asgRef.IsEmpty && defStereo != "")
                {
                    btn.Enabled = true;
                }
                else
                {
                    btn.Enabled = false;
                }
            }
            btn = anObject.FindButtonByName("AddToProject");
            if (btn != null)
            {
                if (asgRef.IsEmpty)
                {
                    btn.Enabled = true;
                }
                else
                {
                    btn.Enabled = false;
                }
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Other add actions are ignored, and the base add handler is not called.
            if (anInfo.Name == "AddToProject")
            {
                Cntx.AddRelation(anObject.BaseReference, "AssignedToProject", anInfo.Reference);
            }
        }
    }
}
