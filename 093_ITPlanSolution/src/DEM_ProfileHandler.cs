/*
 * Controls the project buttons on a demand's profile. OnGetProfileData reads the default demand
 * project stereotype from a freshly initialised ProjectManager and stores it in prjStereotype. It
 * enables CreateProject and AddToProject only when the demand has no AssignedToProject link and
 * that stereotype is set. OnGetSelector later reuses the stored stereotype to restrict the project
 * picker, so it depends on OnGetData having run on the same handler. OnAddInstance links the
 * chosen project.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DEM_ProfileHandler: ObjectProfileHandler_30
    {
        /// <summary>
        /// Empty until OnGetProfileData runs, and it is overwritten on each run.
        /// </summary>
        private string prjStereotype = "";

        public DEM_ProfileHandler()
        {

        }

        [AlfaMethod("PresentationObjectHandler","OnGetData")]
        public override void OnGetProfileData(AlfaPresentationProfile anObject)
        {
            base.OnGetProfileData(anObject);
            AlfaReference refVal = Cntx.GetRefValue(anObject.BaseReference,"AssignedToProject");
            ProjectManager prjMngr = new ProjectManager(Cntx);

            prjMngr.Init();
            prjStereotype = prjMngr.GetDefaultDemandProjectStereotype();

            AlfaButton button = anObject.FindButtonByName("CreateProject");
            AlfaButton button2 = anObject.FindButtonByName("AddToProject");
            if (!refVal.IsEmpty||string.IsNullOrEmpty(prjStereotype))
            {
                if(button != null)
                    button.Enabled = false;
                if(button2 != null)
                    button2.Enabled = false;
            }
            else
            {
                if(button != null)
                {
                    button.Enabled = true;
                    // Points both buttons at the project class with the stereotype, e.g.
                    // stereotype "X" gives "Project:X".
                    button.ClassName = "Project:" + prjStereotype;
                }
                if(button2 != null)
                {
                    button2.Enabled = true;
                    button2.ClassName = "Project:" + prjStereotype;
                }
            }
        }

        [AlfaMethod("PresentationObjectHandler","OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // No try/catch here, so an exception from AddRelation leaves this method.
            switch(anInfo.Name)
            {
                case "AddToProject":
                    Cntx.AddRelation(anObject.BaseReference,"AssignedToProject",anInfo.Reference);
                    break;
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "AddToProject":
                    {
                        // With no stereotype known, Globals is left unchanged and the selector is
                        // not restricted.
                        if (string.IsNullOrEmpty(prjStereotype))
                            break;

                            anObject.Globals["SelectorStereotype"] = prjStereotype;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
