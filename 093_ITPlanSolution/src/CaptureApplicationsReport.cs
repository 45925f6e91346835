/*
 * Handles the create, duplicate, add and delete actions of an applications view by passing each
 * one to a new ApplicationManager built on the shared context Cntx. Duplication chooses a manager
 * call by action name: a new version, a new variant, or a copy that first loads the full source
 * instance. Every handler catches any exception and stores it in the presentation object's error
 * state, so a failure is reported through the view and does not leave the handler.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;


namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CaptureApplicationsReport : CaptureArtifactReport
    {
        public CaptureApplicationsReport() { }

        [AlfaMethod("ViewHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // A manager is built for each call, so nothing is kept between actions.
                ApplicationManager mngr = new ApplicationManager(Cntx);
                mngr.CreateApplication(anInfo.Instance);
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
                
                // Action names not listed here fall through the switch with no effect.
                switch (anInfo.Name)
                {
                    case "CreateNewVersion": 
                    case "CreateNewVersionSimple":
                        {
                            ApplicationManager mngtr = new ApplicationManager(Cntx);
                            mngtr.CreateNewVersion(aSrcRef, anInfo.Reference);
                            break;
                        }
                    case "CreateNewVariant":
                    case "CreateNewVariantSimple":
                        {
                            ApplicationManager mngtr = new ApplicationManager(Cntx);
                            // The variant call gets the extra literal argument "Var" along with
                            // the source and target references.
                            mngtr.CreateNewVariant(aSrcRef, anInfo.Reference, "Var");
                            break;
                        }
                    case "CreateAsCopy":
                        {
                            // Copying needs the whole source instance, not just its reference, so
                            // a missing source becomes a translated error that the catch below
                            // records.
                            AlfaInstance srcInst = Cntx.GetInstance(aSrcRef);
                            if (srcInst == null) throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));

                            ApplicationManager mngtr = new ApplicationManager(Cntx);
                            mngtr.CreateApplicationAsCopy(srcInst, anInfo.Instance);
                            break;
                        }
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
                // Only CopyFromApplication is handled here; any other name leaves anInfo unchanged
                // and does not reach the base handler.
                if (anInfo.Name == "CopyFromApplication")
                {
                    AlfaRefArray selection = anObject.GetSelection();
                    // With zero or several rows selected, the action ends silently and anInfo is
                    // left as it was.
                    if (selection.Count != 1)
                    {
                        return;
                    }
                    // The target is swapped: the reference the action was about to add is kept in
                    // Globals under MergeWithObject, and the action proceeds with the single
                    // selected row instead.
                    anObject.Globals["MergeWithObject"] = anInfo.Reference;
                    anInfo.Reference = selection[0];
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
            try
            {
                ApplicationManager mngr = new ApplicationManager(Cntx);
                mngr.DeleteApplication(anInfo.Reference);
            }
            catch (Exception anError)
            {
                anObject.ErrorState.Set(anError);
            }
        }
    }
}
