/*
 * Handles chain diagrams. On rescan it resolves the base reference and caches that object's Model
 * and Owner references. After rescan it locks every semantic node against group moves. Link
 * creation and node-selector requests are forwarded to DiagramHandlerHelper. The selector methods
 * read the baseRef field, which OnRescan sets through GetBaseRef, so they depend on a rescan
 * having run first. The action and designer hooks are empty virtual methods, and each active hook
 * records exceptions as warnings on the diagram's error state.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("DiagramHandler")]
    public class BAM_ChainDiagramHandler : DiagramHandler
    {
        /// <summary>
        /// Model reference of the base object, set in OnRescan only when the base reference is not
        /// empty.
        /// </summary>
        protected AlfaReference modelRef;
        /// <summary>
        /// Owner of the base object, filled together with modelRef under the same condition.
        /// </summary>
        protected AlfaReference chainRef;

        public BAM_ChainDiagramHandler()
        {

        }

        [AlfaMethod("DiagramHandler", "OnEnableAction")]
        public virtual void OnEnableAction(AlfaDiagram aDiagram, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("DiagramHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaDiagram aDiagram, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("DiagramHandler", "OnStartDesigner")]
        public virtual void OnStartDesigner(AlfaDiagram aDiagram,
           IAlfaDiagramObjectManager aManager)
        {
        }

        [AlfaMethod("DiagramHandler", "OnRescan")]
        public void OnRescan(AlfaDiagram aDiagram,
           IAlfaDiagramObjectManager aManager)
        {
            try
            {
                Init(aDiagram);
                GetBaseRef(aDiagram);
                // The baseRef field is checked here rather than GetBaseRef's return value. When it
                // is empty, both cached references keep their previous values.
                if (baseRef.IsEmpty == false)
                {
                    modelRef = Cntx.GetRefValue(baseRef, "Model");
                    chainRef = Cntx.GetRefValue(baseRef, "Owner");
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
        public void OnCreateConnection(IAlfaDiagram aDiagram, IAlfaDiagramLink aLink)
        {
            try
            {
                // Passes the diagram's BaseReference property directly, not the cached baseRef.
                DiagramHandlerHelper.OnCreateBAMChainConnection(Cntx, aLink,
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
                // Two methods carry the OnGetNodeSelector binding. This one builds the business
                // module selector, and OnGetChainSupportSelector below builds the chain support
                // selector, both from baseRef.
                DiagramHandlerHelper.OnGetBusinessModuleSelector(Cntx, baseRef, anInfo);
            }
            catch (Exception e)
            {
                aDiagram.ErrorState.Set(e, AppError.Warning);
            }
        }

        [AlfaMethod("DiagramHandler", "OnGetNodeSelector")]
        public virtual void OnGetChainSupportSelector(IAlfaDiagram aDiagram,
            IAlfaDiagramNode aNode, AlfaActionInfo anInfo)
        {
            try
            {
                DiagramHandlerHelper.OnGetBAMChainSupportSelector(Cntx, baseRef, anInfo);
            }
            catch (Exception e)
            {
                aDiagram.ErrorState.Set(e, AppError.Warning);
            }
        }
    }
}
