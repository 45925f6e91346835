/*
 * Creates technical services for the service catalogue the button belongs to. It passes the
 * uploaded files, the target reference, the action's class name and "ServiceOperation" to the
 * service manager. It then reports the number of services returned and opens the form in edit
 * mode. Failures are recorded on the object's error state instead of propagating.
 */
using QuanoLix;
using ObdaLix;
using PrideRen;
using AlfaCore;
using System;

namespace ITPlanSolution
{
    [AlfaClass("ButtonCodeHandler")]
    public class WSDLImportCodeHandler : AlfaExecutable
    {
        [AlfaMethod("ButtonCodeHandler", "OnCreateInstance")]
        public void OnCreateServices(AlfaPresentationObject anObject, AlfaActionInfo info)
        {
            try
            {                
                ServiceManager mgr = SolutionFactory.CreateServiceManager(this.Cntx);
                AlfaReference aServiceCatalogueRef = anObject.BaseReference;
                AlfaInstArray theServices = mgr.CreateServiceFromWSDL(aServiceCatalogueRef, info.ResultFiles, info.Reference, info.ClassName, "ServiceOperation");
                info.Message = theServices.Count.ToString() + " " + SolTr.Translate("technical services have been successfully imported.");
                info.NextOperation = ButtonOperation.Edit;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
