using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Diagram handler for diagram DOM_APP_OtherStaticDiagram of class DOM_Business.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class DOM_APP_OtherStaticDiagram : ObjectNavigationDiagram
    {
		/// <summary>
		/// This holds the "DiagramView" of the context object and is set again on each GetDiagram
		/// call through Init.
		/// </summary>
		AlfaReference diagramViewRef = AlfaReference.Empty;
        /// <summary>
        /// This is create instance.
        /// </summary>
        public DOM_APP_OtherStaticDiagram()
            : base()
        {
        }

		void Init(AlfaPresentationDiagram anObject)
		{
			diagramViewRef = Cntx.GetRefValue(anObject.ContextReference, "DiagramView");
		}

        /// <summary>
        /// Returns a diagram based on the base reference.
        /// </summary>
        /// <remarks>The default implementation returns Prototype diagram based on the base reference or existing diagram if:
        /// If the diagram is Prototype, it is refreshed with new content if the diagram content is modified and pattern is updated with the base object.
        /// If the diagram is not a Prototype, but there are no nodes, the node from current diagram content are recovered.
        /// The diagram context is calculated for every new prototype diagram. 
        /// </remarks>
        /// <param name="anObject">The presentation object that requested the diagram.</param>
        /// <param name="aBaseRef">The base reference of the presentation object and the node used as the navigation start point.</param>
        /// <returns>Prototype diagram or exsiting diagram based if it is prototype and updated.</returns>
        protected override AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
        {
			// Init must run first, because the load below uses diagramViewRef.
			Init(anObject);
			// In this handler the base object is itself the diagram reference.
			AlfaReference aDiagramRef = GetDiagramReference(aBaseRef);

			if(aDiagramRef.IsEmpty)
				return null;

			DiagramViewManager aMgr = new DiagramViewManager(Cntx);
			// The aggregate flag applies to this one load only and is reset afterwards, so later
			// loads do not aggregate.
			AlfaDiagram aDiagram = aMgr.LoadInformationFlowDiagram(anObject, aDiagramRef, anObject.ContextReference, diagramViewRef, bAggregate);
			bAggregate = false;
			return aDiagram;
        }

        /// <summary>
        /// Returns a boolean value indicating if a node is a navigator base object. The base object is always included in the diagram.
        /// </summary>
        /// <remarks>The default implementation always returns true.
        /// </remarks>
        /// <param name="aRef">The reference of the node.</param>
        /// <param name="aNavRef">The reference of the started navigator instance.</param>
        /// <returns>True if the node is must be included in the diagram.</returns>
        protected override bool IsNavigatorObject(AlfaReference aRef, AlfaReference aNavRef)
        {
			// A node counts as a navigator object only when a navigator instance was started; the
			// node itself is not checked.
			return !aNavRef.IsEmpty;
        }

        /// <summary>
        /// Returns the reference to be used when navigating from the specified object.
        /// </summary>
        /// <remarks>The default implementation simply returns the reference.
        /// </remarks>
        /// <param name="anInfoRef">The reference of the object.</param>
        /// <param name="aViewName">The name of the status link view. If the view name is changed, the name of the status will be changed as well.</param>
        /// <returns>The reference of the association used to relate objects in the diagram.</returns>
        protected override AlfaReference GetNavigationReference(AlfaReference anInfoRef, ref string aViewName)
        {
			// Navigation here uses the object's own reference and leaves the view name unchanged.
			AlfaReference aRef = GetDiagramReference(anInfoRef);
			return aRef;
        }

		/// <summary>
		/// This returns the base reference as it is; no diagram instance is looked up.
		/// </summary>
		AlfaReference GetDiagramReference(AlfaReference aBaseRef)
		{
			return aBaseRef;
		}

        /// <summary>
        /// Returns the AlfaDiagramInfo object that will be used to open the diagram of the base object.
        /// </summary>
        /// <param name="anObject">The diagram presentation object that called the method.</param>
        /// <param name="anInfo">An action info object containing relevant extra information.</param>
        [AlfaMethod("PresentationObjectHandler", "OnOpenPresentationDiagram")]
        public void OnOpenDiagram(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
				// An empty base reference gives an empty diagram reference, and nothing is opened.
				AlfaReference aDiagramRef = GetDiagramReference(anObject.BaseReference);
				if(!aDiagramRef.IsEmpty)
					anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, aDiagramRef, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);

			}
            catch (Exception aEx)
            {
                anObject.ErrorState.Set(aEx, AppError.Error);
            }
        }
    }
}
