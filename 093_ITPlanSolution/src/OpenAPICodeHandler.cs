/*
 * Imports technical services from an OpenAPI description into the service catalogue the button
 * sits on. It then reports how many services were created and switches the form to edit mode. Any
 * exception is stored on the presentation object's error state instead of propagating.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("ButtonCodeHandler")]
    public class OpenAPICodeHandler : AlfaExecutable
    {
        [AlfaMethod("ButtonCodeHandler", "OnCreateInstance")]
        public void OnCreateServices(AlfaPresentationObject anObject, AlfaActionInfo info)
        {
            try
            {
                var mgr = new OpenAPI.OpenAPIManager();
                AlfaReference aServiceCatalogueRef = anObject.BaseReference;
                int count = mgr.CreateServiceFromOpenAPI(info, this.Cntx, aServiceCatalogueRef);
                info.Message = count.ToString() + " " + SolTr.Translate("technical services have been successfully imported.");
                info.NextOperation = ButtonOperation.Edit;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
