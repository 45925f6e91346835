/*
 * Handles service product view actions, including the service level agreement that a product links
 * to through its SLA reference. The duplicate actions create a variant, version, copy or SLA
 * through a new ServiceProductManager, passing it the new instance and the source reference.
 * CopySLA, DeleteSLA and OpenSLA work on the SLA of the selected or given product, and unmatched
 * actions go to the base handlers. Errors are stored in the error state of the presentation
 * object.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;


namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CaptureServiceProductsReport : CaptureArtifactReport
    {
        public CaptureServiceProductsReport() { }

        [AlfaMethod("ViewHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "CopySLA")
                {
                    // Exactly one row must be selected. That row and anInfo.Reference go to
                    // CopySLA, and the returned instance becomes the action's instance; any other
                    // selection count returns without change.
                    AlfaRefArray selection = anObject.GetSelection();
                    if (selection.Count != 1)
                    {
                        return;
                    }

                    ServiceProductManager mngr = new ServiceProductManager(Cntx);
                    anInfo.Instance = mngr.CopySLA(selection[0], anInfo.Reference);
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

        [AlfaMethod("ViewHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Names not listed here fall through without effect and do not reach the base
                // handler.
                switch (anInfo.Name)
                {
                    case "CreateVariant":
                        {
                            ServiceProductManager mngr = new ServiceProductManager(Cntx);
                            mngr.CreateProductVariant(anInfo.Instance, aSrcRef);
                            break;
                        }

                    case "CreateVersion":
                        {
                            ServiceProductManager mngr = new ServiceProductManager(Cntx);
                            mngr.CreateProductVersion(anInfo.Instance, aSrcRef);
                            break;
                        }

                    case "Copy":
                        {
                            ServiceProductManager mngr = new ServiceProductManager(Cntx);
                            mngr.CreateProductAsCopy(anInfo.Instance, aSrcRef);
                            break;
                        }

                    case "CreateSLA":
                        {
                            // A product holds at most one SLA here, so creation is refused when
                            // the source already references one.
                            if (!Cntx.GetRefValue(aSrcRef, "SLA").IsEmpty)
                            {
                                throw new AlfaSolutionException(SolTr.Translate("Selected service product already has a service level agreement."));
                            }
                            ServiceProductManager mngr = new ServiceProductManager(Cntx);
                            mngr.CreateSLA(anInfo.Instance, aSrcRef);
                            break;
                        }
                }
            }
            catch (Exception anError)
            {
                anObject.ErrorState.Set(anError);
            }
        }

        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // The cast happens before the try, so a presentation object of another type throws out
            // of the handler instead of being recorded in the error state.
            AlfaPresentationDataSet ds = (AlfaPresentationDataSet)anObject;
            try
            {
                base.OnExecuteAction(anObject, anInfo);

                if (anInfo.Name == "DeleteSLA")
                {
                    // The SLA instance the product references is deleted, and an empty reference
                    // is reported as an error.
                    AlfaReference slaRef = Cntx.GetRefValue(anInfo.Reference, "SLA");
                    if (slaRef.IsEmpty)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Selected service product does not have service level agreement."));
                    }
                    Cntx.DeleteInstance(slaRef);
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception anError)
            {
                ds.ErrorState.Set(anError);
            }
        }

        [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
        public override void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Navigation is redirected from the product to its SLA by replacing
                // anInfo.Reference. Other navigation passes through untouched.
                if (anInfo.Name == "OpenSLA")
                {
                    AlfaReference slaRef = Cntx.GetRefValue(anInfo.Reference, "SLA");
                    if (slaRef.IsEmpty)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Selected service product does not have service level agreement."));
                    }
                    anInfo.Reference = slaRef;
                }
            }
            catch (Exception anError)
            {
                anObject.ErrorState.Set(anError);
            }
        }

    }
}
