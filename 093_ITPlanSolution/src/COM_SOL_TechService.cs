/*
 * Drives the page listing technical services for a component, binding the platform's presentation
 * events to service, component and service-registry managers. OnGetData builds a
 * ServiceRegistryManager and keeps it in a field, sets which buttons are visible, then lets the
 * base class load the data. OnExecuteAction runs the button actions on the current object or its
 * selected rows, and it reads that same field in the SynchronizeWithSR case. So on one instance,
 * OnGetData has to run before that action. Errors go into the presentation object's ErrorState and
 * are not rethrown.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public  class COM_SOL_TechService : ObjectRelationDataSet
    {
        /// <summary>
        /// Set on every OnGetData call, and set to null when the factory throws; the
        /// SynchronizeWithSR action calls through it.
        /// </summary>
        protected ServiceRegistryManager srManager;

        public COM_SOL_TechService()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Failing to create the registry manager is treated the same as an inactive registry,
            // so the page still loads.
            try
            {
                srManager = SolutionFactory.CreateServiceRegistryManager(Cntx);
            }
            catch
            {
                srManager = null;
            }
            try
            {
                // With no active registry, GenerateWSDL is shown only to developers, and the two
                // registry buttons are hidden. With an active registry, the visibility of all
                // three is left unchanged here.
                if (srManager == null || !srManager.IsActive)
                {
                    AlfaButton srBut = anObject.FindButtonByName("GenerateWSDL");
                    if (srBut != null)
                        srBut.Visible = Cntx.ModelSource.ExpandManager != null && Cntx.ModelSource.ExpandManager.IsDeveloper;
                    srBut = anObject.FindButtonByName("SynchronizeWithSR");
                    if (srBut != null)
                        srBut.Visible = false;
                    srBut = anObject.FindButtonByName("SRSeparator");
                    if (srBut != null)
                        srBut.Visible = false;
                }
                // CopyServices is shown only when the object has a non-empty Component reference,
                // which is the same source the CopyServices action reads.
                AlfaButton but = anObject.FindButtonByName("CopyServices");
                if (but != null)
                {
                    AlfaReference projRef = Cntx.GetRefValue(anObject.BaseReference, "Component");
                    but.Visible = !(projRef.IsEmpty);
                }
            }
            catch { }
            try
            {
                base.OnGetData(anObject);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }


        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                ServiceManager servMngr = SolutionFactory.CreateServiceManager(Cntx);

                AlfaReference newObj = anObject.BaseReference;
                // The current object is the target, and the reference chosen in the action info is
                // passed on as the WSDL source.
                servMngr.CreateSolutionServiceFromWSDL(newObj, anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The base handler creates anInfo.Instance first; the new instance then takes the
                // Project of the object the page is based on.
                base.OnCreateInstance(anObject, anInfo);
                anInfo.Instance.PutValue("Project",Cntx.GetRefValue(anObject.BaseReference,"Project"));
                
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

     


        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string actionName = anInfo.Name;
                switch (actionName)
                {
                    // If the Component reference is empty, nothing is copied and no message is
                    // set.
                    case "CopyServices":
                        AlfaReference compGroupRef = Cntx.GetRefValue(anObject.BaseReference, "Component");
                        if (compGroupRef.IsEmpty)
                            break;
                        ComponentManager compMngr = SolutionFactory.CreateComponentManager(Cntx);
                        compMngr.CopyTechnicalServices(compGroupRef, anObject.BaseReference);
                        break;

                    case "SynchronizeWithSR":
                        {
                            AlfaRefArray selObjs = ((PageableDataSetBasedPO)anObject).DataSet.Selection;
                            AlfaRefArray failedRefs = srManager.SynchronizeServices(selObjs, anInfo);
                            // The success count is the selection size minus the refs the registry
                            // returned. With 5 selected and 2 returned, the message reports 3
                            // created and 2 updated.
                            anInfo.Message = (selObjs.Count - failedRefs.Count).ToString() + " technical service(s) have been successfully created in the service registry.\r\n"
                                + failedRefs.Count.ToString() + " technical service(s) have been updated in Briritor.";
                            anInfo.NextOperation = ButtonOperation.Refresh;
                        }
                        break;

                    case "GenerateWSDL":
                        {
                           AlfaRefArray generateRefs = ((PageableDataSetBasedPO)anObject).DataSet.Selection;
                            // WSDL is generated for the selected rows, and the returned directory
                            // is shown to the user before a refresh.
                            string dir = ServiceRegistryManager.GenerateWSDL(Cntx, generateRefs);
                            anInfo.Message = "WSDL files have been generated in " + dir;
                            anInfo.NextOperation = ButtonOperation.Refresh;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
