/*
 * Loads an information-flow diagram for the base object, using the diagram view that the context
 * references. An aggregation flag applies to the next load only. OnExecuteAction sets the flag
 * when ActivateAggregation runs, and the next OnGetData passes it to the diagram manager and then
 * clears it. The flag lives on the handler instance, so it carries from the action to the next
 * load on that same instance.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ApplicationDiagramStatusLink : AlfaExecutable
    {
        /// <summary>
        /// Set by ActivateAggregation and used by the next OnGetData.
        /// </summary>
        protected bool bAggregate = false;
        /// <summary>
        /// Filled by Init from the context's DiagramView on each load, and empty until the first
        /// load.
        /// </summary>
        private AlfaReference diagramViewRef = AlfaReference.Empty;

        public ApplicationDiagramStatusLink()
            : base()
        {
        }

        private void Init(AlfaPresentationDiagram anObject)
        {

            diagramViewRef = Cntx.GetRefValue(anObject.ContextReference, "DiagramView");
        }
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDiagram anObject)
        {
            try
            {
                //Clear
                anObject.Diagram = null;

                //Read diagram view
                Init(anObject);
                DiagramViewManager diagMgr = new DiagramViewManager(this.Cntx);
                AlfaDiagram diag = diagMgr.LoadInformationFlowDiagram(anObject, anObject.BaseReference, anObject.ContextReference, diagramViewRef, bAggregate);
                // Reset right after a load, so aggregation applies to that load only; if the load
                // throws, the reset is skipped and the flag stays set.
                bAggregate = false;
                anObject.Diagram = diag;
            }
            catch (System.Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Any other action name does nothing here.
                if (anInfo.Name == "ActivateAggregation")
                {
                    bAggregate = true;
                }
            }
            catch (System.Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anObject.SelectedArea != null)
                {
                    anObject.Diagram.FindObjectByUniqueId(anObject.SelectedArea.ObjectId);
                }
            }
            catch (System.Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }
    }
}
