/*
 * Shows a value stream diagram attached to the base object and lets the user open, delete or
 * aggregate it. OnEnterView looks up the "ValueStreamDiagram" definition into diagramDef.
 * OnGetPresentationData then finds a stored diagram whose MASTEROBJECT is the base reference and
 * loads it. If there is none, it builds a new diagram in memory without storing it. That call
 * records diagramRef and artifactRef, which OnExecuteAction, OnOpenPresentationDiagram and
 * EnableButtons read later, so it has to run first. Opening creates a stored diagram reference
 * when none exists and returns its design-mode open data.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class VST_Diagram: StatusLinkDiagramViewHandler
    {
        /// <summary>
        /// Set by "ActivateAggregation", passed to the next diagram load or update, and then reset
        /// to false, so it affects one build only.
        /// </summary>
        protected bool bAggregate = false;

        private const int pseudoClassId = 19998;
        private string diagramDefName = "";
        /// <summary>
        /// Empty means no stored diagram was found or created for the current base object.
        /// </summary>
        private AlfaReference diagramRef = AlfaReference.Empty;
        /// <summary>
        /// The base reference from the last OnGetPresentationData call. It becomes the
        /// BaseReference of a new diagram.
        /// </summary>
        private AlfaReference artifactRef = AlfaReference.Empty;

        // ------------------------------------------------------------------------
        public VST_Diagram()
        {
        }

        // ------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            // Stops when the base class's OnEnterView already reported an error.
            if (aView.ErrorState.IsError)
                return;
            try
            {
                // establecer la definición de diagrama usada
                diagramDefName = "ValueStreamDiagram";
                // If the lookup leaves diagramDef null, CreateNewDiagram throws its "must be
                // defined" exception.
                diagramDef = Cntx.ModelSource.DiagramManager.DiagramDefs.FindByName(diagramDefName);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        // ------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDiagram anObject)
        {
            try
            {
                // preparar los datos
                anObject.Diagram = null;
                diagramRef = AlfaReference.Empty;
                artifactRef = anObject.BaseReference;
                
                AlfaSql sql = new AlfaSql("ValueStreamDiagram", "", "");
                // When several diagrams share the master object, only the first row is used.
                sql.Where = "MASTEROBJECT = " + anObject.BaseReference.ToSqlString();
            
                AlfaDataSet ds = Cntx.GetDataSet(sql);

                DiagramViewManager vmngr = new DiagramViewManager(Cntx);
                AlfaReference diagramViewRef = Cntx.GetRefValue(anObject.ContextReference, "DiagramView");

                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    diagramRef = ds[0].Reference;
                }

                // Called after diagramRef is settled, so the Delete button reflects whether a
                // stored diagram exists.
                EnableButtons(anObject);

                // aqui llegara los ds de diagramas a crear o editar
                AlfaDiagram diagram;
                if (!diagramRef.IsEmpty)
                {
                    diagram = vmngr.LoadInformationFlowDiagram(anObject, diagramRef, anObject.ContextReference, diagramViewRef, bAggregate);
                }
                else
                {
                    // No stored diagram exists, so one is built and filled in memory and
                    // diagramRef stays empty. Nothing is stored until the user opens the diagram.
                    AlfaDiagramCreateInfo info = GetDiagramCreateInfo();
                    diagram = Cntx.ModelSource.DiagramManager.CreateNewDiagram(info, Cntx.ModelSource);
                    InformationFlowDiagramContext ctx =
                        InformationFlowStaticDiagram.CreateDiagramContext(Cntx, diagram, anObject.ContextReference);
                    vmngr.UpdateInformationFlowDiagram(anObject, diagram, ctx, diagramViewRef, bAggregate);
                }
                bAggregate = false;
                anObject.Diagram = diagram;
            }
            catch (Exception e)
            {
                // Errors go to CaptionBarException instead of ErrorState, and Diagram stays null.
                anObject.CaptionBarException = e;
            }
        }

        // ------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string action = anInfo.Name;
                switch (action)
                {
                    case "DeleteDiagram":
                        if (!diagramRef.IsEmpty)
                        {
                            Cntx.DeleteInstance(diagramRef);
                        }
                        // Cleared in every case, so the next data load searches for a diagram
                        // again.
                        diagramRef = AlfaReference.Empty;
                        break;
                    case "ActivateAggregation":
                        bAggregate = true;
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        // ------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnOpenPresentationDiagram")]
        public void OnOpenPresentationDiagram(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // CreateNewDiagram sets diagramRef. If it is still empty afterwards, an exception
                // is thrown.
                if (diagramRef.IsEmpty)
                    CreateNewDiagram();
                if (diagramRef.IsEmpty)
                    throw new AlfaSolutionException(SolTr.Translate("A new diagram object cannot be created."));
                if (!diagramRef.IsEmpty)
                {
                    anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, diagramRef, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);
                }
                EnableButtons(anObject);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        // ------------------------------------------------------------------------
        protected void EnableButtons(AlfaPresentationObject anObject)
        {
            AlfaButton b = anObject.FindButtonByName("DeleteDiagram");
            if (b != null)
            {
                // Enabled only when a diagram reference exists and differs from the base object's
                // own reference.
                bool blinkExists = (!diagramRef.IsEmpty && !diagramRef.Equals(artifactRef));
                if (blinkExists)
                {
                    //  es el botón de borrar diagrama solo podrá aparecer cuando no sea el diagrama generico
                    b.Enabled = true;
                }
                else
                {
                    //el botón no aparece porque sólo hay un diagrama genérico y no puede ser eliminado
                    b.Enabled = false;
                }
            }
        }

        private void CreateNewDiagram()
        {
            if (diagramDef == null)
                throw new AlfaSolutionException(SolTr.Translate("A diagram definition must be defined for the new diagram."));
            AlfaDiagramCreateInfo info = GetDiagramCreateInfo();
            diagramRef = Cntx.ModelSource.DiagramManager.CreateNewDiagramReference(info, Cntx.ModelSource);
        }

        /// <summary>
        /// Requires diagramDef to be set. The name joins the translated definition caption with the
        /// object's image. For example, "Value Stream" and "Order" give "Value Stream for Order"
        /// when the format stays "{0} for {1}". BackProperty MASTEROBJECT matches the column that
        /// OnGetPresentationData searches.
        /// </summary>
        private AlfaDiagramCreateInfo GetDiagramCreateInfo()
        {
            string caption = Cntx.ModelSource.GetRefImage(artifactRef).Image;
            if (string.IsNullOrEmpty(caption))
                caption = SolTr.Translate("Object");
            string diagramName = string.Format(SolTr.Translate("{0} for {1}"),
                Tr.TranslateMM(diagramDef.Caption), caption);
            AlfaDiagramOperationInfo op = new AlfaDiagramOperationInfo();
            AlfaDiagramCreateInfo info = op.CreateInfo;
            info.DiagramClass = "ValueStreamDiagram";
            info.DiagramName = diagramName;
            info.DiagramDef = diagramDef.Name;
            info.BaseReference = artifactRef;
            info.BaseProperty = "";
            info.BackProperty = "MASTEROBJECT";
            return info;
        }
    }
}
