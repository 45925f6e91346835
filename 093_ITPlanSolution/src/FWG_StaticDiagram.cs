/*
 * Shows one diagram for the base object, and no navigation state is kept between calls. The
 * diagram is the base object itself when its class derives from USERPROJECT, otherwise the first
 * entry of its Diagrams. The ActivateAggregation action sets a flag that the next OnGetData passes
 * to LoadDiagram and then clears.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class FWG_StaticDiagram : AlfaExecutable
    {
        /// <summary>
        /// One-shot flag: set by ActivateAggregation and reset after the next load.
        /// </summary>
        protected bool bAggregate;

        public FWG_StaticDiagram() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDiagram anObject)
        {
            try
            {
                anObject.Diagram = null;
                AlfaReference dgrmRef = AlfaReference.Empty;
                AlfaClass aClass = Cntx.FindClassById(anObject.BaseReference.ClassId);
                if (aClass != null && aClass.HasParent("USERPROJECT"))
                {
                    dgrmRef = anObject.BaseReference;
                }
                else
                {
                    AlfaRefArray raDiagrams = Cntx.GetRefArrayValue(anObject.BaseReference, "Diagrams");
                    // With no diagrams, the method returns and Diagram stays null.
                    if (raDiagrams.Count == 0) return;
                    dgrmRef = raDiagrams[0];
                }
                AlfaReference refView = Cntx.GetRefValue(anObject.ContextReference, "DiagramView");
                DiagramViewManager mngr = new DiagramViewManager(Cntx);
                AlfaDiagram aDiagram = mngr.LoadDiagram(anObject, dgrmRef, refView, bAggregate);
                // Cleared so that aggregation affects only this one load.
                bAggregate = false;
                anObject.Diagram = aDiagram;
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Every other action name is ignored.
                if (anInfo.Name == "ActivateAggregation")
                {
                    bAggregate = true;
                }
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }
    }
}
