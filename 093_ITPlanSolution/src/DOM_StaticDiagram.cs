/*
 * Shows, creates, copies, opens and deletes the primary diagram tied to a base object inside a
 * navigation diagram view. GetDiagramReference is the shared lookup that every handler goes
 * through. It takes the object itself when its class descends from USERPROJECT. Otherwise it
 * queries for a DomainFunctionDiagram whose MASTEROBJECT holds the object and whose PRIMARY is 1.
 * GetDiagram uses that result to toggle the copy and delete buttons, then either builds a
 * prototype diagram or loads the stored one; the action handlers report failures through the
 * presentation object's error state instead of throwing.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DOM_StaticDiagram : ObjectNavigationDiagram
    {
        /// <summary>
        /// Set by Init from the context's DiagramView property, refreshed on every GetDiagram call
        /// and handed to the view manager on both the build and the load path.
        /// </summary>
        AlfaReference diagramViewRef = AlfaReference.Empty;
        public DOM_StaticDiagram() { }

        private void Init(AlfaPresentationDiagram anObject) 
        {
            diagramViewRef = Cntx.GetRefValue(anObject.ContextReference, "DiagramView");
        }

        protected override AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
        {
            Init(anObject);
            AlfaReference diagramRef = GetDiagramReference(aBaseRef);
            // Copying is offered only while the object has no diagram and deleting only while it
            // has one, so when both buttons exist exactly one of them is enabled.
            AlfaButton btn = anObject.FindButtonByName("CopyDiagram");
            if (btn != null) 
            {
                if (!diagramRef.IsEmpty) btn.Enabled = false;
                else btn.Enabled = true;
            }
            btn = anObject.FindButtonByName("DeleteDiagram");
            if (btn != null)
            {
                if (!diagramRef.IsEmpty) btn.Enabled = true;
                else btn.Enabled = false;
            }

            DiagramViewManager mngr = new DiagramViewManager(Cntx);
            
            if (diagramRef.IsEmpty)
            {
                // With no stored diagram, one is built from a DomainFunctionDiagram prototype and
                // filled from the base object, so the view shows content even though no diagram
                // reference was found.
                AlfaDiagram diagram = anObject.CreatePrototypeDiagram(aBaseRef, 
                    anObject.ContextReference, "DomainFunctionDiagram", false);
                DOM_DiagramsDataSet.CreateDiagramContent(Cntx, diagram, aBaseRef);
                InformationFlowDiagramContext context = 
                    InformationFlowStaticDiagram.CreateDiagramContext(Cntx, diagram, anObject.ContextReference);
                mngr.UpdateInformationFlowDiagram(anObject, diagram, context, this.diagramViewRef, bAggregate);
                // bAggregate is cleared after each use on both paths, so a set flag affects only
                // the next diagram build or load.
                this.bAggregate = false;
                return diagram;

            }
            AlfaDiagram diag = mngr.LoadInformationFlowDiagram(
                anObject, diagramRef, anObject.ContextReference, this.diagramViewRef, bAggregate);
            this.bAggregate = false;
            return diag;
        }

        protected override bool IsNavigatorObject(AlfaReference aRef, AlfaReference aNavRef)
        {
            // Any non-empty navigation reference counts as navigable; aRef is not consulted.
            return !aNavRef.IsEmpty;
        }

        protected override AlfaReference GetNavigationReference(AlfaReference anInfoRef, ref string aViewName)
        {
            // Navigation goes to the object's diagram as resolved by GetDiagramReference;
            // aViewName is left unchanged.
            return GetDiagramReference(anInfoRef);
        }

        private AlfaReference GetDiagramReference(AlfaReference aBaseRef)
        {
            AlfaReference diagramRef = AlfaReference.Empty;
            AlfaClass cl = Cntx.ModelSource.FindClassById(aBaseRef.ClassId);
            // An unknown class yields Empty, which callers treat as "no diagram".
            if (cl == null) return diagramRef;
            // An object whose class descends from USERPROJECT serves as its own diagram, so the
            // query below is skipped.
            if (cl.HasParent("USERPROJECT"))
            {
                diagramRef = aBaseRef;
                
            }
            else
            {
                AlfaSql sql = new AlfaSql("DomainFunctionDiagram", "", "");
                sql.Where = "(AND MASTEROBJECT Contains " + aBaseRef.ToSqlString() + " PRIMARY = 1)";
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                // Only the first matching row is used if several diagrams are marked primary; no
                // match leaves the reference Empty.
                if (ds.Count > 0) diagramRef = ds[0].Reference;
            }
            return diagramRef;
        }
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "CopyDiagram")
                {
                    AlfaReference baseRef = anObject.BaseReference;
                    // Three checks run in order before anything changes: target and source differ,
                    // the target has no diagram yet, and the source (anInfo.Reference) has one.
                    if (baseRef.Equals(anInfo.Reference))
                        throw new AlfaSolutionException(
                            SolTr.Translate("You cannot copy a diagram to itself. You must select a different diagram to copy."));
                        AlfaReference diagramRef = GetDiagramReference(anObject.BaseReference);
                        if (!diagramRef.IsEmpty)
                            throw new AlfaSolutionException(
                                SolTr.Translate("A diagram has already been defined for the object. You must delete the existing diagram before you can create a new one."));
                        diagramRef = GetDiagramReference(anInfo.Reference);
                        if (diagramRef.IsEmpty )
                            throw new AlfaSolutionException(
                                SolTr.Translate("No diagram has been found for the selected object."));
                        string image = Cntx.GetInstanceImage(anObject.BaseReference);
                        // The copy takes the target's instance image and is linked both ways:
                        // listed under the target's Diagrams and pointing back through
                        // MASTEROBJECT, the relation that GetDiagramReference queries.
                        AlfaReference copyRef = DiagramManager.CreateDiagramCopy(
                            Cntx, diagramRef, true, image);
                        Cntx.AddRelation(baseRef, "Diagrams", copyRef);
                        Cntx.AddRelation(copyRef, "MASTEROBJECT", baseRef);
                }                    
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only DeleteDiagram is handled here and every other action name goes to the base
                // handler; when no diagram is found, deletion is skipped without an error.
                if (anInfo.Name == "DeleteDiagram")
                {
                    AlfaReference diagramRef = GetDiagramReference(anObject.BaseReference);
                    if (!diagramRef.IsEmpty)
                        Cntx.DeleteInstance(diagramRef);
                }
                else
                    base.OnExecuteAction(anObject, anInfo); 
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnOpenPresentationDiagram")]
        public void OnOpenDiagram(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
 
            try
            {
                AlfaReference diagramRef = GetDiagramReference(anObject.BaseReference);
                if ( diagramRef.IsEmpty)
                {
                    // A missing diagram does not stop the open: a primary one is created on
                    // demand, and parameters are set only if that yields a non-empty reference.
                    diagramRef = DOM_DiagramsDataSet.CreatePrimaryDiagram(Cntx, anObject.BaseReference);
                }

                if (!diagramRef.IsEmpty)
                    anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, diagramRef, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }
    }
}
