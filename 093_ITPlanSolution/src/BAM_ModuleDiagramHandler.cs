/*
 * Handles module diagrams whose behaviour depends on the base object's Type string, which rescan
 * reads into presType. Unless that type is MapConnections, rescan disables every connection
 * definition and designer start hides the ModuleConnection button. For Map2D, designer start adds
 * an ActualizeMap2D button. Executing it rebuilds the 2D content through BAMPresentation and marks
 * the diagram modified if new objects appeared. OnStartDesigner reads presType as last set by
 * OnRescan. After rescan semantic nodes are locked against group moves, and link creation and
 * selection are passed to DiagramHandlerHelper.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("DiagramHandler")]
    public class BAM_ModuleDiagramHandler : DiagramHandler
    {
        protected AlfaReference modelRef;
        /// <summary>
        /// Stays empty until OnRescan reads the Type value. Empty matches neither MapConnections
        /// nor Map2D, so it takes the non-MapConnections paths.
        /// </summary>
        protected string presType = "";

        public BAM_ModuleDiagramHandler()
        {

        }

        [AlfaMethod("DiagramHandler", "OnEnableAction")]
        public virtual void OnEnableAction(AlfaDiagram aDiagram, AlfaActionInfo anInfo)
        {
            try
            {
                // Buttons with any other name are left untouched.
                if (anInfo.Button.Name == "Test1")
                {
                    anInfo.Button.Enabled = false;
                }
            }
            catch (Exception e)
            {
                aDiagram.ErrorState.Set(e, AppError.Warning);
            }
        }

        //-----------------------------------------------------------------------------------------
        [AlfaMethod("DiagramHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaDiagram aDiagram, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Button.Name == "ActualizeMap2D")
                {
                    BAMPresentation aPresentation = new BAMPresentation(Cntx);
                    aPresentation.Create2DDiagramContent(aDiagram, baseRef,
                        new AlfaRefArray());
                    // Stops at the first object flagged New, since one is enough to mark the
                    // diagram modified. If no object is new, Modified keeps its previous value.
                    for (int i = 0; i < aDiagram.Objects.Count; i++)
                    {
                        if (aDiagram.Objects[i].New == true)
                        {
                            aDiagram.Modified = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                aDiagram.ErrorState.Set(e, AppError.Warning);
            }
        }

        //-----------------------------------------------------------------------------------------
        [AlfaMethod("DiagramHandler", "OnStartDesigner")]
        public virtual void OnStartDesigner(AlfaDiagram aDiagram,
           IAlfaDiagramObjectManager aManager)
        {
            try
            {
                AlfaPresentationObject aPres =
                    (AlfaPresentationObject)aDiagram.Engine.PresentationObject;
                // A null presentation object only skips the hiding step; the Map2D button below is
                // still added.
                if (aPres != null && presType != "MapConnections")
                {
                    AlfaButton aButton = aPres.FindButtonByName("ModuleConnection");
                    if (aButton != null)
                        aButton.Visible = false;
                }

                if (presType == "Map2D")
                {
                    AlfaButtonArray aButtons = aDiagram.Engine.ActionButtons;
                    AlfaButton aButton = null;

                    // A new button is appended each time the designer starts with presType Map2D.
                    // Its Name must match the one OnExecuteAction checks, and its caption goes
                    // through SolTr for translation.
                    aButton = new AlfaButton();
                    aButton.Name = "ActualizeMap2D";
                    aButton.Caption = SolTr.Translate("Update Map Objects");
                    aButtons.Add(aButton);
                }
            }
            catch (Exception e)
            {
                aDiagram.ErrorState.Set(e, AppError.Warning);
            }
        }

        [AlfaMethod("DiagramHandler", "OnRescan")]
        public void OnRescan(AlfaDiagram aDiagram,
           IAlfaDiagramObjectManager aManager)
        {
            try
            {
                Init(aDiagram);
                GetBaseRef(aDiagram);
                // With an empty base reference, modelRef and presType keep their previous values,
                // so the check below uses the last type read.
                if (baseRef.IsEmpty == false)
                {
                    modelRef = Cntx.GetRefValue(baseRef, "Model");
                    presType = Cntx.GetStrValue(baseRef, "Type");
                }
                if (presType != "MapConnections")
                {
                    AlfaDiagramDescription presDef = aDiagram.DiagramDef;
                    // Every connection definition of the diagram is added to the engine's disabled
                    // definitions.
                    for (int i = 0; i < presDef.Connections.Count; i++)
                    {
                        AlfaConnectionDescription linkDef = presDef.Connections[i];
                        aDiagram.Engine.DisabledDefs.Add(linkDef);
                    }
                }
            }
            catch (Exception e)
            {
                aDiagram.ErrorState.Set(e, AppError.Warning);
            }
        }

        [AlfaMethod("DiagramHandler", "OnPostRescan")]
        public void OnPostRescan(IAlfaDiagram aDiagram,
           IAlfaDiagramObjectManager aManager)
        {
            try
            {
                AlfaDiagramObjectArray aNodes = aManager.GetSemanticNodes();
                for (int i = 0; i < aNodes.Count; i++)
                {
                    AlfaDiagramObject aObj = aNodes[i];
                    // Clearing both flags stops users from moving these nodes into or out of
                    // groups.
                    aObj.CanComeInGroup = false;
                    aObj.CanLeaveGroup = false;
                }
            }
            catch (Exception e)
            {
                aDiagram.ErrorState.Set(e, AppError.Warning);
            }
        }

        [AlfaMethod("DiagramHandler", "OnCreateLink")]
        public void OnCreateModuleConnection(IAlfaDiagram aDiagram, IAlfaDiagramLink aLink)
        {
            try
            {
                // Passes the diagram's BaseReference property, not the cached baseRef.
                DiagramHandlerHelper.OnCreateBusinessModuleConnection(Cntx, aLink,
                    aDiagram.BaseReference);
            }
            catch (Exception e)
            {
                aDiagram.ErrorState.Set(e, AppError.Warning);
            }
        }

        [AlfaMethod("DiagramHandler", "OnGetNodeSelector")]
        public void OnGetModuleSelector(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode,
            AlfaActionInfo anInfo)
        {
            try
            {
                // Uses the baseRef cached during OnRescan.
                DiagramHandlerHelper.OnGetBusinessModuleSelector(Cntx, baseRef, anInfo);
            }
            catch (Exception e)
            {
                aDiagram.ErrorState.Set(e, AppError.Warning);
            }
        }
    }
}
