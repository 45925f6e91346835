/*
 * Handles vendor product view actions, and its create and delete overrides are empty, so those
 * actions run no extra code here. Duplication creates a new product version through the static
 * VendorProductManager call. For the vendor product lookup actions, it only checks that the source
 * instance exists and reports a missing one through the error state.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CaptureVendorProductsReport : CaptureTP_ArtifactReport
    {
        public CaptureVendorProductsReport() { }

        [AlfaMethod("ViewHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("ViewHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "CreateNewProductVersion":
                    {
                        // The static call takes the context, the source product and the reference
                        // of the new instance.
                        VendorProductManager.CreateNewVersion(Cntx, aSrcRef, anInfo.Reference);
                        break;
                    }

                    case "CreateFromTechnopedia_HW":
                    case "CreateFromTechnopedia":
                        {
                            AlfaInstance technopediaVendorProduct = Cntx.GetInstance(aSrcRef);
                            if (technopediaVendorProduct == null)
                            {
                                throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                            }
                            break;
                        }
                }
            }
            catch (Exception anError)
            {
                anObject.ErrorState.Set(anError);
            }
        }

        [AlfaMethod("ViewHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }
    }
}
