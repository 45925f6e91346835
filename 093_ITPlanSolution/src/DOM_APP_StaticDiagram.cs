using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    /// <summary>
    /// Diagram handler for diagram DOM_APP_StaticDiagram.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class DOM_APP_StaticDiagram : ObjectNavigationDiagram
    {
		/// <summary>
		/// This holds the "DiagramView" of the context object and is set again on each GetDiagram
		/// call through Init.
		/// </summary>
		AlfaReference diagramViewRef = AlfaReference.Empty;
        /// <summary>
        /// This is create instance.
        /// </summary>
        public DOM_APP_StaticDiagram()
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
			// Init must run first, because both branches below use diagramViewRef.
			Init(anObject);
			AlfaReference aDiagramRef = GetDiagramReference(aBaseRef);
			// The buttons are updated before the branch so that, with no stored diagram, copy is
			// enabled and delete is disabled.
			UpdateButtons(anObject, aDiagramRef);
			DiagramViewManager aMgr = new DiagramViewManager(Cntx);
			// When no diagram is stored, a prototype is built in memory from the domain's
			// applications and nothing is saved.
			if(aDiagramRef.IsEmpty)
			{
				AlfaDiagram aDiagram = anObject.CreatePrototypeDiagram(aBaseRef, anObject.ContextReference, "DomainApplicationDiagram", false);
				DOM_AppDiagramsDataSet.CreateDiagramContent(Cntx, aDiagram, aBaseRef);

				InformationFlowDiagramContext aContext = InformationFlowStaticDiagram.CreateDiagramContext(Cntx, aDiagram, anObject.ContextReference);
				aMgr.UpdateInformationFlowDiagram(anObject, aDiagram, aContext, diagramViewRef, bAggregate);
				bAggregate = false;
				return aDiagram;
			}

			// The aggregate flag is used for this load only and then reset.
			AlfaDiagram aDgm = aMgr.LoadInformationFlowDiagram(anObject, aDiagramRef, anObject.ContextReference, diagramViewRef, bAggregate);
			bAggregate = false;
			return aDgm;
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
			AlfaReference aRef = GetDiagramReference(anInfoRef);
			AlfaClass aClass = Cntx.ModelSource.FindClassById(anInfoRef.ClassId);

			// For Application nodes the status link uses the "ApplicationDiagramStatusLink" view;
			// other classes keep the view name passed in.
			if(aClass != null && aClass.Name == "Application")
				aViewName = "ApplicationDiagramStatusLink";

			return aRef;
        }

		/// <summary>
		/// A USERPROJECT-derived object is its own diagram. An Application uses any
		/// ApplicationDiagram whose master it is, and any other class uses only its PRIMARY
		/// DomainApplicationDiagram. An unknown class or no match gives an empty reference.
		/// </summary>
		AlfaReference GetDiagramReference(AlfaReference aBaseRef)
		{
			AlfaReference aRef = AlfaReference.Empty;
			AlfaClass aClass = Cntx.ModelSource.FindClassById(aBaseRef.ClassId);
			if(aClass != null)
			{
				if(aClass.HasParent("USERPROJECT"))
				{
					aRef = aBaseRef;
				}
				else
				{
					AlfaSql aSql = null;
					if(aClass.Name == "Application")
					{
						aSql = new AlfaSql("ApplicationDiagram", "", "");
						aSql.Where = "MASTEROBJECT Contains " + aBaseRef.ToSqlString();
					}
					else
					{
						aSql = new AlfaSql("DomainApplicationDiagram", "", "");
						aSql.Where = "(AND MASTEROBJECT Contains " + aBaseRef.ToSqlString() + " PRIMARY = 1)";
					}

					AlfaDataSet aDS = Cntx.GetDataSet(aSql);
					if(aDS.Count > 0)
					{
						// If several diagrams match, the first row is used.
						aRef = aDS[0].Reference;
					}
				}
			}
			return aRef;
		}

        /// <summary>
        /// Called when an object is selected to be added; the 'CopyDiagram' action copies the diagram of the selected object to the base object.
        /// </summary>
        /// <param name="anObject">The presentation object that called the method.</param>
        /// <param name="anInfo">An information container for the selected objects. Can contain the name of the action, the references of the 
        /// selected nodes and parameters.</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "CopyDiagram")
                {
					AlfaReference aMasterRef = anObject.BaseReference;
					// These checks run in order: no copying onto itself, the target must have no
					// diagram yet, and the source must have one.
					if(aMasterRef.Equals(anInfo.Reference))
						throw new AlfaSolutionException(SolTr.Translate("You cannot copy a diagram to itself. You must select a different diagram to copy."));

					AlfaReference aRef = GetDiagramReference(anObject.BaseReference);
					if(!aRef.IsEmpty)
						throw new AlfaSolutionException(SolTr.Translate("A diagram has already been defined for the object. You must delete the existing diagram before you can create a new one."));

					aRef = GetDiagramReference(anInfo.Reference);
					if(aRef.IsEmpty)
						throw new AlfaSolutionException(SolTr.Translate("No diagram has been found for the selected object."));

					string aImage = Cntx.GetInstanceImage(anObject.BaseReference);
					// The copy is named after the target object's image and then linked in both
					// directions, like a created diagram.
					AlfaReference aNewRef = DiagramManager.CreateDiagramCopy(Cntx, aRef, true, aImage);
					Cntx.AddRelation(aMasterRef, "Diagrams", aNewRef);
					Cntx.AddRelation(aNewRef, "MASTEROBJECT", aMasterRef);
                }
            }
            catch (Exception aEx)
            {
                anObject.ErrorState.Set(aEx, AppError.Error);
            }
        }

        /// <summary>
        /// Called when a user triggers an action.
        /// </summary>
        /// <param name="anObject">The presentation object that called the method.</param>
        /// <param name="anInfo">An action info object containing additional information about the event.</param>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
			try
			{
				if(anInfo.Name == "DeleteDiagram")
				{
					// With no diagram found, the action does nothing.
					AlfaReference aRef = GetDiagramReference(anObject.BaseReference);
					if(!aRef.IsEmpty)
						Cntx.DeleteInstance(aRef);
				}
				else
					base.OnExecuteAction(anObject, anInfo);
			}
			catch(Exception aExc)
			{
				anObject.ErrorState.Set(aExc, AppError.Error);
			}
        }

        /// <summary>
        /// Returns the AlfaDiagramInfo object that will be used to open a diagram or prototype diagram using the specified reference.
        /// </summary>
        /// <remarks>The default implementation uses the reference to read 'Graphic' property and sets AlfaDiagramInfo.Image property with it.
        /// </remarks>
        /// <param name="anObject">The presentation object that called the method.</param>
        /// <param name="anInfo">An action info object containing relevant extra information.</param>
        [AlfaMethod("PresentationObjectHandler", "OnOpenPresentationDiagram")]
        public void OnOpenDiagram(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
				AlfaReference aDiagramRef = GetDiagramReference(anObject.BaseReference);
				// Opening creates and commits a primary diagram when none exists, so afterwards
				// the copy button is disabled.
				if(aDiagramRef.IsEmpty)
					aDiagramRef = DOM_AppDiagramsDataSet.CreatePrimaryDiagram(Cntx, anObject.BaseReference);

				if(!aDiagramRef.IsEmpty)
					anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, aDiagramRef, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);

				UpdateButtons(anObject, aDiagramRef);
			}
            catch (Exception aEx)
            {
                anObject.ErrorState.Set(aEx, AppError.Error);
            }
        }

		/// <summary>
		/// Copy is enabled only when there is no diagram, and delete only when there is one; a
		/// missing button is skipped.
		/// </summary>
		private void UpdateButtons(AlfaPresentationDiagram anObject, AlfaReference aDiagramRef)
		{
			AlfaButton aButton = anObject.FindButtonByName("CopyDiagram");
			if(aButton != null)
			{
				if(!aDiagramRef.IsEmpty)
					aButton.Enabled = false;
				else
					aButton.Enabled = true;
			}
			aButton = anObject.FindButtonByName("DeleteDiagram");
			if(aButton != null)
			{
				if(!aDiagramRef.IsEmpty)
					aButton.Enabled = true;
				else
					aButton.Enabled = false;
			}
		}
    }
}
