using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Data set handler for data set v_DOM_AppDiagrams of class DOM_Funktion.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class DOM_AppDiagramsDataSet : ObjectDiagramsDataSet
    {
        /// <summary>
        /// This is create instance.
        /// </summary>
        public DOM_AppDiagramsDataSet()
            : base()
        {
        }

        /// <summary>
        /// Called when the empty data set is fetched and then refreshed.
        /// </summary>
        /// <remarks>The default implementation sets the data set property to null.</remarks>
        /// <param name="anObject">The presentation object that called the method.</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
			try
			{
				// The data set is cleared first so that the view drops the previous content even
				// if the lookup below throws.
				anObject.DataSet = null;
				// Only diagrams of class "DomainApplicationDiagram" related to the base object are
				// listed.
				anObject.DataSet = GetOtherDiagramsDataSet("DomainApplicationDiagram", anObject.BaseReference);
			}
			catch(Exception aExc)
			{
				anObject.ErrorState.Set(aExc, AppError.Error);
			}
        }

        /// <summary>
        /// Called when a new instance is added to the data set.
        /// </summary>
        /// <remarks>Default implementation performs the CREATE action on the new instance.</remarks>
        /// <param name="anObject">The presentation object that called the method.</param>
        /// <param name="anInfo">An action info object containing additional information about the event.</param>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
			try
			{
				
				// The link is made in both directions: the master lists the diagram under
				// "Diagrams" and the diagram points back through "MASTEROBJECT". The lookups in
				// the static diagram handler query "MASTEROBJECT", so it must be set.
				AlfaReference aMasterRef = anObject.BaseReference;
				Cntx.AddRelation(aMasterRef, "Diagrams", anInfo.Reference);
				Cntx.AddRelation(anInfo.Reference, "MASTEROBJECT", aMasterRef);
				// The new diagram is filled with the applications of the master domain before it
				// is first shown.
				CreateDiagramContent(Cntx, anInfo.Reference, aMasterRef);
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
        public void OnOpenDiagram(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
				AlfaReference aDiagramRef = anInfo.Reference;
				// An empty reference leaves the parameters unset, so nothing is opened.
				if(!aDiagramRef.IsEmpty)
					anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, aDiagramRef, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);
            }
            catch (Exception aEx)
            {
                anObject.ErrorState.Set(aEx, AppError.Error);
            }
        }

		/// <summary>
		/// Create primary diagram for the application
		/// </summary>
        internal static AlfaReference CreatePrimaryDiagram(IAlfaContext aCntx, AlfaReference aBaseRef)
		{
			// An empty reference is returned if the instance cannot be created.
			AlfaReference aRef = AlfaReference.Empty;
			bool aCommit = false;
			// All steps run in one transaction, which commits only if every step succeeds; an
			// exception or a null instance rolls it back.
			aCntx.StartTransaction();
			try
			{
				AlfaInstance aInst = aCntx.CreateInstance("DomainApplicationDiagram");
				if(aInst != null)
				{
					aRef = aInst.Reference;
					aCntx.AddRelation(aBaseRef, "Diagrams", aRef);
					aCntx.AddRelation(aRef, "MASTEROBJECT", aBaseRef);
					// The PRIMARY flag is what the static diagram handler filters on ("PRIMARY =
					// 1") when it looks up a domain's diagram.
					aInst.PutValue("PRIMARY", true);
					// The diagram takes the base object's display image as its name.
					string aName = aCntx.GetInstanceImage(aBaseRef);
					aInst.PutValue("NAME", aName);
					CreateDiagramContent(aCntx, aRef, aBaseRef);
					aCommit = true;
				}
			}
			finally{
				aCntx.EndTransaction(aCommit);
			}
			return aRef;
		}

		/// <summary>
		/// Create content for the static diagram for the given application
		/// </summary>
		internal static void CreateDiagramContent(IAlfaContext aCntx, AlfaReference aDiagramRef, AlfaReference aBaseRef)
		{
			AlfaModelSource aSource = aCntx.ModelSource;
			// The stored diagram is loaded, filled, saved and disposed in that order, so the
			// content is kept before the runtime object is released.
			AlfaDiagram aDiagram = aSource.DiagramManager.LoadRuntimeDiagram(aDiagramRef, aSource);
			CreateDiagramContent(aCntx, aDiagram, aBaseRef);
			aSource.DiagramManager.SaveRuntimeDiagram(aDiagram, aSource);
			aDiagram.Dispose();
		}

		/// <summary>
		/// Create diagram content for the given diagram object
		/// </summary>
		internal static void CreateDiagramContent(IAlfaContext aCntx, AlfaDiagram aDiagram, AlfaReference aBaseRef)
		{
			DomainManager aMgr = new DomainManager(aCntx);
			// All domain objects of class "Application" under the base reference are placed on the
			// diagram, starting at point (5, 5).
			AlfaDataSet aDs = aMgr.GetDomainObjectsDataSet(aBaseRef, "Application", true, null, null);
			aDiagram.AddNodes(aDs.GetRowsReferences(), new AlfaDPoint(5, 5), false);
			// The diagram is marked modified so that the new nodes are saved.
			aDiagram.Modified = true;
		}
    }
}
